/*
 * Tests the TrackEmail plugin against an in-memory organization service seeded with
 * fnd_configsetting rows. Each test builds an email whose "to" list holds one party per given
 * type. It then either runs Execute end to end, or uses reflection to reach the private
 * processStringTag overloads behind the licence check. The Create and Update helpers pass the text
 * by ref and read the rewritten string back out of the argument array. Invoke sets the static
 * _Logger field before each call, because the steps use it the way Execute would set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using CrmStub;
using Microsoft.Xrm.Sdk;
using TelriNia.Xrm.PowerPack.PowerEmail;
using Xunit;

namespace TelriNia.Xrm.PowerPack.Plugins.Tests
{
    public class TrackEmailTests
    {
        /// <summary>
        /// Expected prefix of the tracking image tag. Tests append the email id and the closing
        /// attributes. When trkTrackHost is absent the default host is localhost:31330, and the
        /// trackEmail value "Org Key" appears URL-encoded as Org%20Key.
        /// </summary>
        private const string Image = "<img src=\"http://localhost:31330/Bananaville.aspx?dt=Org%20Key&id=";

        private readonly InMemoryOrganizationService _service = new InMemoryOrganizationService();
        private readonly TrackEmail _plugin = new TrackEmail();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with these settings.
        /// "{track}" is the token to replace, trkImageText becomes the alt text, and the two
        /// Regarding settings become the link title and the link text.
        /// </summary>
        public TrackEmailTests()
        {
            AddSetting("trackEmail", "Org Key");
            AddSetting("trkToken", "{track}");
            AddSetting("trkTrackOpens", "true");
            AddSetting("trkTrackLinks", "true");
            AddSetting("trkImageText", "TRACKED");
            AddSetting("trkRegardingObject", "Regarding");
            AddSetting("trkRegardingText", "Open");
        }

        #region From the start, behind the licence check

        [Fact]
        public void Execute_RefusedLicence_WritesRefusalIntoSubject()
        {
            // In this setup the licence check refuses. The subject keeps its unreplaced token, and
            // the refusal text is appended after a newline without any image.
            var email = Email("Hello {track}", "contact");

            Execute(email);

            var subject = (string)email["subject"];
            Assert.StartsWith("Hello {track}" + Environment.NewLine, subject);
            Assert.Contains("could not check in with the licensing service", subject);
            Assert.DoesNotContain("<img", subject);
        }

        [Fact]
        public void Execute_WithoutTrackEmailSetting_WritesMissingSettingMessage()
        {
            // A fresh service with no settings, so the trackEmail lookup finds nothing and only
            // the missing-setting message is appended.
            var service = new InMemoryOrganizationService();
            var email = Email("Hello", "contact");
            var context = new PluginExecutionContext { MessageName = "Create", OrganizationName = "Org" };
            context.InputParameters["Target"] = email;

            _plugin.Execute(new PluginServiceProvider(context, service));

            Assert.Equal("Hello" + Environment.NewLine + "The setting trackEmail is missing in fnd_configsetting.", email["subject"]);
        }

        #endregion

        #region Create

        [Fact]
        public void Create_ReplacesTokenOrAppendsImage()
        {
            var withToken = Email("Hi {track} there", "contact");
            // With the token, the image replaces it in place and the surrounding text stays where
            // it was.
            Assert.StartsWith("Hi " + Image + withToken.Id + "\" alt=\"TRACKED\" /> there", Create(withToken, "Hi {track} there"));

            // With no token but fnd_imctracking true, the image is appended after a "<br />". With
            // neither, the text comes back unchanged.
            var flagged = Email("Hi", "contact");
            flagged["fnd_imctracking"] = true;
            Assert.Equal("Hi<br />" + Image + flagged.Id + "\" alt=\"TRACKED\" />", Create(flagged, "Hi"));

            Assert.Equal("Hi", Create(Email("Hi", "contact"), "Hi"));
        }

        [Fact]
        public void Create_PointsTheLinksAtTheTrackHostSetting()
        {
            // The trkTrackHost setting replaces the default host in both the image source and the
            // redirect links.
            AddSetting("trkTrackHost", "http://track.example");
            var email = Email("{track}", "contact");

            var body = Create(email, "{track}<a href=\"http://example.com/a\">a</a>");

            Assert.StartsWith("<img src=\"http://track.example/Bananaville.aspx?dt=", body);
            Assert.Contains("<a href=\"http://track.example/Redirect.aspx?dt=", body);
        }

        [Fact]
        public void Create_WrapsLinksThroughRedirectButNotMailto()
        {
            var email = Email("{track}", "contact");

            var subject = Create(email, "{track}<a href=\"http://example.com/a\">a</a><a href='mailto:x@example.com'>m</a>");

            // Inside hrefs the query separators are written as "&amp;", unlike in the image src,
            // and the target URL goes through UrlHelper.Encode. A single-quoted mailto link is
            // kept exactly as it was.
            Assert.Contains("<a href=\"http://localhost:31330/Redirect.aspx?dt=Org%20Key&amp;id=" + email.Id + "&amp;url=" + UrlHelper.Encode("http://example.com/a") + "\">a</a>", subject);
            Assert.Contains("<a href='mailto:x@example.com'>m</a>", subject);
        }

        [Fact]
        public void Create_AddsRegardingLinkOnlyForLeadOpportunityAndIncident()
        {
            var lead = Email("{track}", "contact");
            lead["regardingobjectid"] = new EntityReference("lead", Guid.NewGuid());
            // A lead regarding object adds a link to Regarding.aspx with t=regarding after a "<br
            // />". An account regarding object adds none.
            Assert.EndsWith("<br /><a title=\"Regarding\" href=\"http://localhost:31330/Regarding.aspx?dt=Org%20Key&id=" + lead.Id + "&t=regarding\">Open</a>", Create(lead, "{track}"));

            var account = Email("{track}", "contact");
            account["regardingobjectid"] = new EntityReference("account", Guid.NewGuid());
            Assert.DoesNotContain("Regarding.aspx", Create(account, "{track}"));
        }

        [Fact]
        public void Create_RefusesSeveralRecipientsOrAWrongPartyType()
        {
            // Two recipients, or a single recipient of type queue, both make the step throw
            // InvalidPluginExecutionException with a fixed message.
            var two = Email("{track}", "contact", "lead");
            Assert.Equal("Only one recipient can be tracked.", Assert.Throws<InvalidPluginExecutionException>(() => Create(two, "{track}")).Message);

            var queue = Email("{track}", "queue");
            Assert.Equal("Tracked emails can only be sent to contacts, leads, accounts or users.", Assert.Throws<InvalidPluginExecutionException>(() => Create(queue, "{track}")).Message);
        }

        #endregion

        #region Update

        [Fact]
        public void Update_AddsNoSecondImageOrLinkWrapToTheBodyAndLeavesThisHrefAlone()
        {
            // The pre-image carries the tracking flag. Each post body below must come back without
            // a second image or a second round of wrapping.
            var pre = Email("Offer", "contact");
            pre["fnd_imctracking"] = true;
            var post = new Entity("email", pre.Id);
            post["activityid"] = pre.Id;

            post["description"] = "Hi<br />" + Image + pre.Id + "\" alt=\"TRACKED\" />";
            Assert.Equal((string)post["description"], Update(pre, post));

            // A javascript: href is not wrapped through Redirect.aspx.
            post["description"] = "<a href=\"javascript:window.open(this.href)\">x</a><br />" + Image + pre.Id + "\" alt=\"TRACKED\" />";
            Assert.Equal((string)post["description"], Update(pre, post));

            post["description"] = "<a href=\"http://example.com/a\">a</a>";
            // The first pass wraps the link. Running again on that output returns it unchanged,
            // and the period in the target comes out as %2E.
            post["description"] = Update(pre, post);
            Assert.Equal((string)post["description"], Update(pre, post));
            Assert.Contains("<a href=\"http://localhost:31330/Redirect.aspx?dt=Org%20Key&amp;id=" + pre.Id + "&amp;url=http://example%2Ecom/a\">a</a>", (string)post["description"]);
        }

        #endregion

        #region Helpers

        private void AddSetting(string name, string value)
        {
            var setting = new Entity("fnd_configsetting");
            setting["fnd_name"] = name;
            setting["fnd_value"] = value;
            _service.Create(setting);
        }

        /// <summary>
        /// Each party type yields one activityparty with a fresh reference, so the count and the
        /// types of the parameters decide which recipient checks apply. activityid mirrors Id
        /// because the expected URLs use that id.
        /// </summary>
        private static Entity Email(string subject, params string[] partyTypes)
        {
            var email = new Entity("email", Guid.NewGuid());
            email["activityid"] = email.Id;
            email["subject"] = subject;
            email["to"] = new EntityCollection(partyTypes.Select(t =>
            {
                var party = new Entity("activityparty");
                party["partyid"] = new EntityReference(t, Guid.NewGuid());
                return party;
            }).ToList());
            return email;
        }

        private void Execute(Entity email)
        {
            // Runs the plugin as a Create message with the shared, seeded service.
            var context = new PluginExecutionContext { MessageName = "Create", OrganizationName = "Org" };
            context.InputParameters["Target"] = email;
            _plugin.Execute(new PluginServiceProvider(context, _service));
        }

        // The tracking steps sit behind the licence check: they are called as Execute calls them, with its logger.
        private string Create(Entity email, string subject)
        {
            // Arguments follow the overload's order: entity, subject by ref, then two name strings
            // and the service. Reflection writes the ref result back into args[1].
            var args = new object[] { email, subject, "org", "Org", _service };
            Invoke(new[] { typeof(Entity), typeof(string).MakeByRefType(), typeof(string), typeof(string), typeof(IOrganizationService) }, args);
            return (string)args[1];
        }

        private string Update(Entity preImage, Entity postImage)
        {
            // The empty string fills the by-ref body slot, and the rewritten body is read from
            // args[2].
            var args = new object[] { preImage, postImage, "", "org", "Org", _service };
            Invoke(new[] { typeof(Entity), typeof(Entity), typeof(string).MakeByRefType(), typeof(string), typeof(string), typeof(IOrganizationService) }, args);
            return (string)args[2];
        }

        private void Invoke(Type[] signature, object[] args)
        {
            var logger = PluginLoggerTests.CreateLogger(_service);
            // The field is static, so the logger stays set on the type for later calls too.
            typeof(TrackEmail).GetField("_Logger", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, logger);

            // The overload is chosen by its exact parameter types, including the by-ref string.
            var method = typeof(TrackEmail).GetMethod("processStringTag", BindingFlags.NonPublic | BindingFlags.Instance, null, signature, null);
            try
            {
                method.Invoke(_plugin, args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwrapping lets Assert.Throws see the plugin's own
                // InvalidPluginExecutionException instead of the reflection wrapper.
                throw ex.InnerException;
            }
        }

        #endregion
    }
}
