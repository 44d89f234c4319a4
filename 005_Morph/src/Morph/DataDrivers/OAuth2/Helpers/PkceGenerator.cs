using System;
using System.Security.Cryptography;
using System.Text;
using Morph.DataDrivers.OAuth2.Model;

namespace Morph.DataDrivers.OAuth2.Helpers
{
	/// <summary>
	/// Makes the random values of one sign-in: the PKCE verifier with its S256 challenge (RFC 7636), and
	/// state and nonce values. All are base64url text of cryptographically random bytes.
	/// </summary>
	public sealed class PkceGenerator
	{
		/// <summary>32 random bytes give a 43-character verifier, the least RFC 7636 allows.</summary>
		public string CreateVerifier()
		{
			return Base64Url(RandomNumberGenerator.GetBytes(32));
		}

		public string CreateNonce()
		{
			return Base64Url(RandomNumberGenerator.GetBytes(16));
		}

		/// <summary>The challenge is BASE64URL(SHA256(ASCII(verifier))), sent with code_challenge_method S256.</summary>
		public PKCEData CreatePkceData()
		{
			var verifier = CreateVerifier();
			return new PKCEData
			{
				CodeVerifier = verifier,
				CodeChallenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))
			};
		}

		private static string Base64Url(byte[] bytes)
		{
			return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}
	}
}
