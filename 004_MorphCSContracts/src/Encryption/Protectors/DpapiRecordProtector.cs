using System;
using System.Security.Cryptography;
using System.Text;

namespace Morph.CSContracts.Encryption.Protectors
{
    /// <summary>
    /// Protects records of the LocalMachine and CurrentUser scopes with DPAPI, each under a random entropy of its
    /// own. The entropy is stored encrypted with the vault instance's key (derived from the instance key the vault
    /// was made with) as an <see cref="EncryptedContainer"/>; without an instance key it is stored as plain Base64.
    /// DPAPI exists on Windows only; elsewhere protecting and unprotecting throw PlatformNotSupportedException.
    /// </summary>
    public class DpapiRecordProtector : IVaultRecordProtector
    {
        const int EntropySize = 16;
        const string EntropyTypeId = "vault-entropy";

        readonly byte[] instanceCryptKey;
        readonly byte[] instanceAuthKey;

        public DpapiRecordProtector(string optionalInstanceCryptKeyBase64)
        {
            if (string.IsNullOrEmpty(optionalInstanceCryptKeyBase64))
            {
                return;
            }

            // The instance key is taken as Base64 when it is, else as its UTF-8 text; the two 32-byte keys are
            // derived from it.
            byte[] keyMaterial;
            try
            {
                keyMaterial = Convert.FromBase64String(optionalInstanceCryptKeyBase64);
            }
            catch (FormatException)
            {
                keyMaterial = Encoding.UTF8.GetBytes(optionalInstanceCryptKeyBase64);
            }

            var keys = HKDF.DeriveKey(HashAlgorithmName.SHA256, keyMaterial, 64, null, Encoding.UTF8.GetBytes(EntropyTypeId));
            instanceCryptKey = keys.AsSpan(0, 32).ToArray();
            instanceAuthKey = keys.AsSpan(32, 32).ToArray();
        }

        public ProtectedDataRecord Protect(string secret, VaultProtectionScope scope)
        {
            var entropy = RandomNumberGenerator.GetBytes(EntropySize);
#pragma warning disable CA1416 // DPAPI is Windows-only; elsewhere it throws PlatformNotSupportedException
            var cypher = ProtectedData.Protect(Encoding.UTF8.GetBytes(secret ?? string.Empty), entropy, ToDpapiScope(scope));
#pragma warning restore CA1416

            var record = new ProtectedDataRecord
            {
                Cyphertext = Convert.ToBase64String(cypher),
                EncryptedEntropyContainerSerialized = instanceCryptKey == null
                    ? Convert.ToBase64String(entropy)
                    : EncryptedContainer.EncryptWithKey(EntropyTypeId, instanceCryptKey, instanceAuthKey, entropy).ToBase64String()
            };
            record.Debug_Validate();
            return record;
        }

        /// <summary>
        /// A CryptographicException when the record was protected for another user or machine, or under a master key.
        /// </summary>
        public string Unprotect(ProtectedDataRecord record, VaultProtectionScope scope)
        {
            if (!string.IsNullOrEmpty(record.EncryptedDekBase64) || !string.IsNullOrEmpty(record.KekThumbprint))
            {
                throw new CryptographicException("The record is protected under a master key, not with DPAPI.");
            }

            var entropy = ReadEntropy(record.EncryptedEntropyContainerSerialized);
#pragma warning disable CA1416
            var plain = ProtectedData.Unprotect(Convert.FromBase64String(record.Cyphertext), entropy, ToDpapiScope(scope));
#pragma warning restore CA1416
            return Encoding.UTF8.GetString(plain);
        }

        byte[] ReadEntropy(string stored)
        {
            if (string.IsNullOrEmpty(stored))
            {
                return null;
            }

            if (instanceCryptKey != null)
            {
                try
                {
                    return EncryptedContainer.FromBase64String(stored).DecryptWithKey(instanceCryptKey, instanceAuthKey);
                }
                catch (CryptographicException)
                {
                    // Not a container: an entropy stored as plain Base64.
                }
            }

            return Convert.FromBase64String(stored);
        }

        static DataProtectionScope ToDpapiScope(VaultProtectionScope scope)
        {
            return scope == VaultProtectionScope.CurrentUser ? DataProtectionScope.CurrentUser : DataProtectionScope.LocalMachine;
        }
    }
}
