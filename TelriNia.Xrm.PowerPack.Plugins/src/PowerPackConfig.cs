using System;

namespace TelriNia.Xrm.PowerPack
{
    public class PowerPackConfig
    {
        #region Public Properties

        // false when the setting is missing or the check-in failed
        public bool Success { get; set; }
        /// <summary>
        /// Also true when the answer is "Expired", so Expired implies Registered.
        /// </summary>
        public bool Registered { get; set; }
        public bool Expired { get; set; }
        /// <summary>
        /// Message is set only on failure. Exception is set only when something threw.
        /// </summary>
        public string Message { get; set; }
        public Exception Exception { get; set; }

        #endregion Public Properties
    }
}
