/*
 * Pairs a set of cipher parameters with the SecureRandom a cipher should draw from, and rejects
 * null for either one.
 */
using System;

using Org.BouncyCastle.Security;

namespace Org.BouncyCastle.Crypto.Parameters
{
	public class ParametersWithRandom
		: ICipherParameters
	{
		private readonly ICipherParameters	parameters;
		private readonly SecureRandom		random;

        public ParametersWithRandom(ICipherParameters parameters, SecureRandom random)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            if (random == null)
                throw new ArgumentNullException("random");

            this.parameters = parameters;
            this.random = random;
        }

		/// <summary>
		/// Chains to the two-argument constructor, so each wrapper built this way gets its own new
		/// SecureRandom instance.
		/// </summary>
		public ParametersWithRandom(
			ICipherParameters	parameters)
			: this(parameters, new SecureRandom())
		{
		}

		/// <summary>
		/// Returns the same object as the Random property.
		/// </summary>
		[Obsolete("Use Random property instead")]
		public SecureRandom GetRandom()
		{
			return this.Random;
		}

		public SecureRandom Random
		{
			get { return this.random; }
		}

		public ICipherParameters Parameters
		{
			get { return this.parameters; }
		}
	}
}
