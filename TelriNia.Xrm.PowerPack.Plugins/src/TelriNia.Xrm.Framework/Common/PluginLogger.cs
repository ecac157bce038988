/*
 * Writes log messages as records of a configurable custom entity and echoes them to the plugin
 * tracing service, with the enabled levels read from a settings record at creation. CreateInstance
 * builds one logger per execution, sets its organization and tracing services, then loads the
 * level, so the query in InitializeLogger has a service to use. It also stores the logger in a
 * static slot exposed as Instance, which returns the most recently created logger. Any failure
 * while reading the level or writing an entry is swallowed, so logging never stops the plugin.
 */
using System;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace TelriNia.Xrm.Common
{
    public class PluginLogger
    {
        /// <summary>
        /// Read without a lock by Instance and replaced under syncRoot by CreateInstance.
        /// </summary>
        private static volatile PluginLogger _pluginLogger;

        private IOrganizationService _service;
        private ITracingService _tracingService;
        private PluginLoggerConfig _pluginLoggerConfig;

        private bool _isInfoEnabled;
        private bool _isWarnEnabled;
        private bool _isErrorEnabled;

        private PluginLogger(PluginLoggerConfig pluginLoggerConfig)
        {
            // Changes the passed config in place: a blank plugin name becomes "", and any other
            // name gets " - " appended so it can directly prefix the entry name.
            if (String.IsNullOrWhiteSpace(pluginLoggerConfig.LogPluginName)) pluginLoggerConfig.LogPluginName = "";
            else pluginLoggerConfig.LogPluginName += " - ";

            _pluginLoggerConfig = pluginLoggerConfig;
        }

        private static object syncRoot = new Object();

        public static PluginLogger CreateInstance(PluginLoggerConfig config, IOrganizationService service, ITracingService tracingService)
        {
            // a logger for each execution, with its own configuration, service and tracer
            var pluginLogger = new PluginLogger(config);

            lock (syncRoot)
            {
                _pluginLogger = pluginLogger;
            }

            pluginLogger._service = service;
            pluginLogger._tracingService = tracingService;

            // Must come after the service assignments because InitializeLogger queries through
            // _service.
            pluginLogger.InitializeLogger();

            return pluginLogger;
        }

        public static PluginLogger Instance
        {
            get
            {
                return _pluginLogger;
            }
        }

        public bool IsInfoEnabled
        {
            get
            {
                return _isInfoEnabled;
            }
        }
        public bool IsWarnEnabled
        {
            get
            {
                return _isWarnEnabled;
            }
        }
        public bool IsErrorEnabled
        {
            get
            {
                return _isErrorEnabled;
            }
        }

        public void Info(string message)
        {
            // When the level is disabled, no record is created and nothing is traced.
            if (_isInfoEnabled) LogCustomEntity("Info", message);
        }
        public void Warn(string message)
        {
            if (_isWarnEnabled) LogCustomEntity("Warn", message);
        }
        public void Error(string message)
        {
            if (_isErrorEnabled) LogCustomEntity("Error", message);
        }

        public void Info(string message, Exception ex)
        {
            // The message is passed as a format argument, so braces in it are not parsed; ex must
            // not be null, since ExceptionToString calls GetType on it outside any try.
            if (_isInfoEnabled) LogCustomEntity("Info", "{0}{1}", message, ExceptionToString(ex));
        }
        public void Warn(string message, Exception ex)
        {
            if (_isWarnEnabled) LogCustomEntity("Warn", "{0}{1}", message, ExceptionToString(ex));
        }
        public void Error(string message, Exception ex)
        {
            if (_isErrorEnabled) LogCustomEntity("Error", "{0}{1}", message, ExceptionToString(ex));
        }

        private void InitializeLogger() 
        {
            // Reset first so that a missing record, a missing value or a failing query leaves all
            // levels off.
            _isInfoEnabled = false;
            _isWarnEnabled = false;
            _isErrorEnabled = false;

            try
            {
                var queryLogSetting = new QueryByAttribute(_pluginLoggerConfig.ConfigEntityName);
                queryLogSetting.ColumnSet = new ColumnSet(_pluginLoggerConfig.ConfigValueAttributeName);
                // Looks up the settings record whose primary attribute is "LogLevel" and reads
                // only its value column; if several records match, the first one returned is used.
                queryLogSetting.AddAttributeValue(_pluginLoggerConfig.ConfigPrimaryAttributeName, "LogLevel");
                EntityCollection entityCollection = _service.RetrieveMultiple(queryLogSetting);

                string logLevelValue = null;
                if (entityCollection != null && entityCollection.Entities.Count > 0)
                {
                    Entity logLevel = entityCollection.Entities[0];
                    if (logLevel.Contains(_pluginLoggerConfig.ConfigValueAttributeName))
                    {
                        logLevelValue = logLevel.GetAttributeValue<string>(_pluginLoggerConfig.ConfigValueAttributeName);
                    }
                }

                if (!String.IsNullOrWhiteSpace(logLevelValue))
                {
                    logLevelValue = logLevelValue.ToLower();
                    // Levels nest after lowercasing: "all" or "info" enables all three, "warn"
                    // enables warn and error, "error" enables only error, and any other text
                    // enables none; for example "WARN" turns on warn and error.
                    _isInfoEnabled = (logLevelValue == "all" || logLevelValue == "info");
                    _isWarnEnabled = (logLevelValue == "all" || logLevelValue == "info" || logLevelValue == "warn");
                    _isErrorEnabled = (logLevelValue == "all" || logLevelValue == "info" || logLevelValue == "warn" || logLevelValue == "error");
                }
            }
            catch
            {
                // we don't know if the plugin turned on or off. Just ignore.
            }
        }

        private void LogCustomEntity(String logLevel, String message, params Object[] args) 
        {
            try
            {
                var customEntity = new Entity(_pluginLoggerConfig.LogEntityName);

                // Set the necessary attributes.
                customEntity[_pluginLoggerConfig.LogPrimaryAttributeName] = _pluginLoggerConfig.LogPluginName +
                       DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                customEntity[_pluginLoggerConfig.LogLevelAttributeName] = logLevel;
                // String.Format runs only when args are given, so a plain message containing
                // braces is stored as is.
                customEntity[_pluginLoggerConfig.LogMessageAttributeName] = args.Length > 0 ? String.Format(message, args) : message;

                _service.Create(customEntity);

                // Runs only after Create succeeds; if Create throws, the catch below skips the
                // trace as well.
                _tracingService.Trace("logLevel: {0}, LogMessage: {1}", logLevel, customEntity[_pluginLoggerConfig.LogMessageAttributeName].ToString());
            }
            catch
            {
            }
        }

        private string ExceptionToString(Exception ex) 
        {
            string exceptionString = "";

            // Uses an exact type match, so a subclass of either handled type falls to the generic
            // branch.
            if (ex.GetType().Equals(typeof(System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault>)))
            {
                var fe = (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault>)ex;

                exceptionString += "Exception: ";
                exceptionString += "\nTimeStamp: " + fe.Detail.Timestamp;
                exceptionString += "\nErrorCode: " + fe.Detail.ErrorCode;
                exceptionString += "\nMessage: " + fe.Detail.Message;
                exceptionString += "\n" + "TraceText: " + fe.Detail.TraceText;
                // Only one level of inner fault is written: its message and its trace text.
                exceptionString += "\n" + "Inner Fault: " + (null == fe.Detail.InnerFault ? "No Inner Fault" : fe.Detail.InnerFault.Message + "\n" + fe.Detail.InnerFault.TraceText);
            }
            else if (ex.GetType().Equals(typeof(System.TimeoutException)))
            {
                exceptionString += "Exception: ";
                exceptionString += "\nMessage: " + ex.Message;
                exceptionString += "\n" + "StackTrace: " + ex.StackTrace;
                // The timeout and generic branches recurse into inner exceptions, nesting each
                // one's text under "Inner Fault: ".
                exceptionString += "\n" + "Inner Fault: " + (null == ex.InnerException ? "No Inner Fault" : ExceptionToString(ex.InnerException));
            }
            else
            {
                exceptionString += "Exception: ";
                exceptionString += "\nMessage: " + ex.Message;
                exceptionString += "\n" + "StackTrace: " + ex.StackTrace;
                if (ex.InnerException != null)
                {
                    exceptionString += "\n" + "Inner Fault: " + ExceptionToString(ex.InnerException);
                }
            }


            return exceptionString;
        }
    }
}
