using System;

namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// 
    /// IRegistration
    /// 
    /// Implemented by the PowerPack that a PowerPackRegistration registers: it names the PowerPack
    /// and hears how the registration goes
    /// 
    /// </summary>
    public interface IRegistration
    {
        /// <summary>
        /// Sent to the licensing service to name the PowerPack.
        /// </summary>
        string PowerPackCode { get; }
        ConfigurationEntity ConfigKey { get; }

        /// <summary>
        /// Receives progress text while a request runs, and its final message.
        /// </summary>
        void RegistrationMessage(string message);
        void RegistrationResponse(Boolean success, string message);

        void RetrieveRegistration();
        void Submit();
        void Unsubscribe();
    }
}
