using System;

namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// The organisation of the CRM page.
    /// </summary>
    public class OrganizationData
    {
        /// <summary>
        /// Guid.Empty, with an empty Name, when ServerUtility could not read the organisation and
        /// no login was required.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
