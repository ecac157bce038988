using System;

namespace Org.BouncyCastle.Security
{
	/// <remarks>A class for Invalid Security Key Exceptions.</remarks>
	[Serializable]
	public class InvalidKeyException
		: KeyException
	{
		/// <remarks>Base Constructor.</remarks>
		public InvalidKeyException()
			: base()
		{
		}

		/// <remarks>
		/// Create an Exception with the given message.
		/// </remarks>
		/// <param name="message">the message to be carried with the exception.</param>
		public InvalidKeyException(string message)
			: base(message)
		{
		}

		/// <remarks>
		/// Create an InvalidParameter with a message and an embedded exception.
		/// </remarks>
		/// <param name="message">the message to be carried with the exception.</param>
		/// <param name="exception">the underlying exception.</param>
		public InvalidKeyException(string message, Exception exception)
			: base(message, exception)
		{
		}
	}
}
