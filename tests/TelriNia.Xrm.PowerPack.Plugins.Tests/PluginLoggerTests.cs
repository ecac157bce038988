/*
 * Tests PluginLogger built the way CreateLogger builds it. The level comes from a
 * fnd_configsetting row named "LogLevel", and each enabled log call adds a fnd_log row with
 * fnd_level and fnd_message. The tests check level filtering, that each logger keeps its own
 * service and level, and how exceptions are written into messages.
 */
using System;
using System.Linq;
using System.ServiceModel;

using CrmStub;
using Microsoft.Xrm.Sdk;
using TelriNia.Xrm.Common;
using Xunit;

namespace TelriNia.Xrm.PowerPack.Plugins.Tests
{
    public class PluginLoggerTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with an empty
        /// store.
        /// </summary>
        private readonly InMemoryOrganizationService _service = new InMemoryOrganizationService();

        [Fact]
        public void LogLevel_EnablesItsLevelAndTheOnesAbove()
        {
            // With no LogLevel row, every level is disabled.
            var logger = Logger(null);
            Assert.False(logger.IsInfoEnabled || logger.IsWarnEnabled || logger.IsErrorEnabled);

            // Adds a "Warn" row and builds a new logger. The Info call is then dropped, and the
            // message with braces is stored exactly as given.
            logger = Logger("Warn");
            logger.Info("info");
            logger.Warn("warn {track}");
            logger.Error("error");

            // Rows are expected in the order they were written.
            Assert.Equal(new[] { "Warn:warn {track}", "Error:error" }, _service.Records("fnd_log").Select(l => l["fnd_level"] + ":" + l["fnd_message"]));
        }

        [Fact]
        public void CreateInstance_EachLoggerKeepsItsOwnServiceAndLevel()
        {
            var first = Logger("Info");
            var other = new InMemoryOrganizationService();
            // The other service has no LogLevel row, so this logger writes nothing. This shows it
            // does not take the level from the first logger.
            var second = CreateLogger(other);

            first.Info("first");
            second.Error("second");

            Assert.Equal(new object[] { "first" }, _service.Records("fnd_log").Select(l => l["fnd_message"]));
            Assert.Empty(other.Records("fnd_log"));
        }

        [Fact]
        public void ErrorWithException_FormatsTheFaultAndInnerExceptions()
        {
            var logger = Logger("Error");
            // The fault has no inner fault, which the "No Inner Fault" assertion below depends on.
            var fault = new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { ErrorCode = -2147220891, Message = "Access denied" });

            logger.Error("Fault. ", fault);
            logger.Error("Failed. ", new InvalidOperationException("outer", new TimeoutException("late")));

            var messages = _service.Records("fnd_log").Select(l => (string)l["fnd_message"]).ToList();
            // Expected layout: the prefix, then "Exception: ", then "\nName: value\n" lines. An
            // inner exception follows "Inner Fault: " in the same layout, or the text "No Inner
            // Fault" when there is none.
            Assert.StartsWith("Fault. Exception: ", messages[0]);
            Assert.Contains("\nErrorCode: -2147220891\nMessage: Access denied\n", messages[0]);
            Assert.Contains("Inner Fault: No Inner Fault", messages[0]);
            Assert.StartsWith("Failed. Exception: \nMessage: outer\n", messages[1]);
            Assert.Contains("Inner Fault: Exception: \nMessage: late\n", messages[1]);
        }

        private PluginLogger Logger(string level)
        {
            // A null level adds no setting row, which leaves every level disabled.
            if (level != null)
            {
                var setting = new Entity("fnd_configsetting");
                setting["fnd_name"] = "LogLevel";
                setting["fnd_value"] = level;
                _service.Create(setting);
            }

            return CreateLogger(_service);
        }

        // The logger as TrackEmail creates it.
        internal static PluginLogger CreateLogger(InMemoryOrganizationService service)
        {
            // The provider's execution context is null; the logger gets the service both directly
            // and through the provider.
            return PluginLogger.CreateInstance(new PluginLoggerConfig
            {
                ConfigEntityName = "fnd_configsetting",
                ConfigPrimaryAttributeName = "fnd_name",
                ConfigValueAttributeName = "fnd_value",
                LogEntityName = "fnd_log",
                LogPrimaryAttributeName = "fnd_name",
                LogLevelAttributeName = "fnd_level",
                LogMessageAttributeName = "fnd_message"
            }, service, new PluginServiceProvider(null, service));
        }
    }
}
