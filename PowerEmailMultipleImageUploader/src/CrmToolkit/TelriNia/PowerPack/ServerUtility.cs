using System;
using System.Json;
using System.Windows.Browser;

namespace TelriNia.Xrm.PowerPack
{
    public class ServerUtility
    {
        /// <summary>
        /// Reads the organisation of the CRM page through CrmODataService.
        /// When crmLoginRequired, an organisation that can't be read is an error; else an empty one is returned.
        /// </summary>
        public static OrganizationData GetOrganizationData(bool crmLoginRequired)
        {
            try
            {
                ScriptObject result = CrmODataService.RetrieveMultipleSync("OrganizationSet?$select=OrganizationId,Name");
                // A failed OData call reports resultCode false instead of throwing; turning it
                // into an exception sends it to the catch, which applies the crmLoginRequired
                // rule.
                if (!(bool)result.GetProperty("resultCode"))
                {
                    throw new InvalidOperationException("The organisation could not be read: " + (string)result.GetProperty("exception"));
                }

                // Takes the first row of "d.results"; an empty set throws here and so takes the
                // same path.
                JsonValue organization = JsonValue.Parse((string)result.GetProperty("results"))["d"]["results"][0];
                return new OrganizationData { Id = new Guid((string)organization["OrganizationId"]), Name = (string)organization["Name"] };
            }
            catch (Exception)
            {
                if (crmLoginRequired) throw;
                return new OrganizationData { Id = Guid.Empty, Name = string.Empty };
            }
        }
    }
}
