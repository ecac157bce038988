using System;

namespace Org.BouncyCastle.Security
{
    /// <remarks>General class for key exceptions in the Security package.</remarks>
    [Serializable]
    public class KeyException
        : GeneralSecurityException
    {
        /// <remarks>Base constructor.</remarks>
        public KeyException()
            : base()
        {
        }

        /// <remarks>
        /// Create a KeyException with the given message.
        /// </remarks>
        /// <param name="message">the message to be carried with the exception.</param>
        public KeyException(string message)
            : base(message)
        {
        }

        /// <remarks>
        /// Create a key exception with a message, and another exception.
        /// </remarks>
        /// <param name="message">the message to be carried with the exception.</param>
        /// <param name="exception">the exception that caused this one to be thrown.</param>
        public KeyException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
