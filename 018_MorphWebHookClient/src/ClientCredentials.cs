using System;
using System.Collections.Generic;
using Morph.WebHook.ApiModels;

namespace Morph.WebHook.Client
{
	/// <summary>
	/// The client id and the key pairs a signed message client signs with. The primary key signs
	/// every request; the additional keys, by public key hash, are the other pairs of the same
	/// client (kept for payloads that were encrypted for an older key).
	/// </summary>
	public class ClientCredentials
	{
		public ClientCredentials(string clientId, EncryptionKeyWithPrivateKey primaryKey, IReadOnlyDictionary<string, EncryptionKeyWithPrivateKey> additionalKeys = null)
		{
			ClientId = clientId;
			PrimaryKey = primaryKey;
			AdditionalKeys = additionalKeys ?? new Dictionary<string, EncryptionKeyWithPrivateKey>();
		}

		public string ClientId { get; }

		/// <summary>
		/// May be null when no primary key is configured; signing then fails.
		/// </summary>
		public EncryptionKeyWithPrivateKey PrimaryKey { get; }

		public IReadOnlyDictionary<string, EncryptionKeyWithPrivateKey> AdditionalKeys { get; }
	}
}
