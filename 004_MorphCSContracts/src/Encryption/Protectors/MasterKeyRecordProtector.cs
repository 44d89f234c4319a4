using System;
using System.Security.Cryptography;

namespace Morph.CSContracts.Encryption.Protectors
{
    /// <summary>
    /// Protects records of the MasterKey scope: each secret gets a data encryption key of its own, which is stored
    /// wrapped by the vault's active master key (a <see cref="KeyEncryptionKey"/>) together with that key's thumbprint.
    /// </summary>
    public class MasterKeyRecordProtector : IVaultRecordProtector
    {
        readonly VaultProtector vaultProtector;

        public MasterKeyRecordProtector(VaultProtector vaultProtector)
        {
            this.vaultProtector = vaultProtector;
        }

        public ProtectedDataRecord Protect(string secret, VaultProtectionScope scope)
        {
            var kek = vaultProtector.GetActiveMasterKey()
                ?? throw new InvalidOperationException("No master key is available to protect the record with.");

            var dek = DataEncryptionKey.Generate();
            var record = new ProtectedDataRecord
            {
                Cyphertext = dek.ProtectData(secret),
                EncryptedDekBase64 = kek.EncryptDek(dek).ToBase64String(),
                KekThumbprint = kek.Thumbprint
            };
            record.Debug_Validate();
            return record;
        }

        /// <summary>
        /// A CryptographicException when the record's master key is not the active one or the record was changed.
        /// </summary>
        public string Unprotect(ProtectedDataRecord record, VaultProtectionScope scope)
        {
            if (string.IsNullOrEmpty(record.EncryptedDekBase64))
            {
                throw new CryptographicException("The record carries no data encryption key.");
            }

            var kek = vaultProtector.GetMasterKey(record.KekThumbprint)
                ?? throw new CryptographicException("The master key '" + record.KekThumbprint + "' of the record is not available.");

            return kek.DecryptDek(record.EncryptedDekBase64).UnprotectData(record.Cyphertext);
        }
    }
}
