/*
 * Runs the TrackEmail plug-in once outside CRM, with InMemoryOrganizationService holding the
 * records. The settings must exist before Execute, because the plug-in reads them during the call.
 * The printed subject and body are read from the same Entity object that was passed in as Target.
 */
using System;
using System.Collections.Generic;

using CrmStub;
using Microsoft.Xrm.Sdk;
using TelriNia.Xrm.PowerPack.PowerEmail;

namespace TrackEmailExample
{
    /// <summary>
    /// Does CRM's part for TrackEmail: the fnd_configsetting rows, an e-mail Target and the Create message,
    /// then prints the resulting subject and body and the fnd_log rows.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // Command-line words, joined with spaces, become the body. With no arguments, the
            // default body contains the {track} token and one link, matching the trkToken and
            // trkTrackLinks settings below.
            string body = args.Length > 0 ? String.Join(" ", args) : "Hello {track}, see <a href=\"http://www.example.com\">our offer</a>.";

            var service = new InMemoryOrganizationService();
            // Each setting is a fnd_configsetting row, keyed by fnd_name, with its value in
            // fnd_value.
            AddSetting(service, "trackEmail", "TelriNia");
            AddSetting(service, "trkToken", "{track}");
            AddSetting(service, "trkTrackOpens", "true");
            AddSetting(service, "trkTrackLinks", "true");
            AddSetting(service, "trkImageText", "TelriNia tracking");
            AddSetting(service, "trkRegardingObject", "Regarding");
            AddSetting(service, "trkRegardingText", "Open the record");
            // With level Info, the logger writes its Info, Warn and Error rows, so all of them are
            // printed below.
            AddSetting(service, "LogLevel", "Info");

            var email = new Entity("email", Guid.NewGuid());
            // The activity id is set to the entity's own Id.
            email["activityid"] = email.Id;
            email["subject"] = "PowerEmail example";
            email["description"] = body;
            var to = new Entity("activityparty");
            to["partyid"] = new EntityReference("contact", Guid.NewGuid());
            // One recipient: an activity party for a contact.
            email["to"] = new EntityCollection(new List<Entity> { to });

            var context = new PluginExecutionContext
            {
                MessageName = "Create",
                PrimaryEntityName = "email",
                OrganizationId = Guid.NewGuid(),
                OrganizationName = "TelriNia",
                UserId = Guid.NewGuid()
            };
            // Target holds a reference to email, so any change the plug-in makes to Target shows
            // in the prints below.
            context.InputParameters["Target"] = email;

            // The provider hands the plug-in this context and, for any user id, the same service
            // instance.
            new TrackEmail().Execute(new PluginServiceProvider(context, service));

            Console.WriteLine("subject: " + email["subject"]);
            Console.WriteLine("body: " + email["description"]);
            // Prints the rows the plug-in's logger wrote during Execute.
            foreach (var log in service.Records("fnd_log"))
            {
                Console.WriteLine("fnd_log " + log["fnd_level"] + ": " + log["fnd_message"]);
            }
        }

        private static void AddSetting(IOrganizationService service, string name, string value)
        {
            var setting = new Entity("fnd_configsetting");
            setting["fnd_name"] = name;
            setting["fnd_value"] = value;
            service.Create(setting);
        }
    }
}
