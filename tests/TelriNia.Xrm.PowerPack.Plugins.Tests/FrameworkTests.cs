/*
 * Unit tests for three framework pieces. They check that UrlHelper decoding reverses encoding,
 * that ThreadedSeedGenerator gives the requested seed length in both modes, and how
 * PowerPackRegistration counts active users.
 */
using System;
using System.Reflection;

using CrmStub;
using Microsoft.Xrm.Sdk;
using Org.BouncyCastle.Crypto.Prng;
using TelriNia.Xrm.PowerPack;
using TelriNia.Xrm.PowerPack.PowerEmail;
using Xunit;

namespace TelriNia.Xrm.PowerPack.Plugins.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void UrlHelper_DecodeReversesEncode()
        {
            const string url = "http://www.example.com/offer?id=42&name=Jane Doe#top";

            var encoded = UrlHelper.Encode(url);

            // Dots become %2E and the space becomes %20, while '/', '?', '&', '=' and '#' are left
            // as they are.
            Assert.Equal("http://www%2Eexample%2Ecom/offer?id=42&name=Jane%20Doe#top", encoded);
            Assert.Equal(url, UrlHelper.Decode(encoded));
        }

        [Fact]
        public void ThreadedSeedGenerator_GivesTheAskedLengthInBothModes()
        {
            var generator = new ThreadedSeedGenerator();

            // The second argument picks fast (true) or slow (false) generation; only the length is
            // checked.
            Assert.Equal(16, generator.GenerateSeed(16, true).Length);
            Assert.Equal(4, generator.GenerateSeed(4, false).Length);
        }

        [Fact]
        public void PowerPackRegistration_CountsEnabledUsersWhoseAccessModeIsNot3()
        {
            var service = new InMemoryOrganizationService();
            AddUser(service, false, 0);
            AddUser(service, false, 1);
            AddUser(service, false, 3);
            AddUser(service, true, 0);
            var registration = new PowerPackRegistration("PEC", new PluginExecutionContext(), service);

            // The method is non-public, so it is reached by reflection. After a rename, GetMethod
            // returns null and this line throws.
            var count = typeof(PowerPackRegistration).GetMethod("GetNumberOfActiveUsers", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(registration, new object[] { service });

            // Of the four users, the disabled one and the one with access mode 3 are excluded,
            // leaving modes 0 and 1, so the count is 2.
            Assert.Equal(2, count);
        }

        private static void AddUser(IOrganizationService service, bool disabled, int accessMode)
        {
            var user = new Entity("systemuser");
            user["fullname"] = "User " + accessMode;
            user["isdisabled"] = disabled;
            user["accessmode"] = new OptionSetValue(accessMode);
            service.Create(user);
        }
    }
}
