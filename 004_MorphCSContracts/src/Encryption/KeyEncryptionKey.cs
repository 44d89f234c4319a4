using System;
using System.Security.Cryptography;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Where and when a key encryption key was made; stored beside the key in the vault's MasterKey table.
    /// </summary>
    public sealed class KeyEncryptionKeyMetadata
    {
        public DateTime CreatedAt { get; set; }

        public string CreatedBy { get; set; }

        public string Source { get; set; }
    }

    /// <summary>
    /// A key encryption key (KEK), the vault's master key: two AES-256 keys of 32 bytes each that wrap the data
    /// encryption keys of the credentials. Its thumbprint (derived from the key bytes) names it in every record it
    /// protects. It is stored DPAPI-protected (<see cref="DpapiProtectedKek"/>) or exported under a password
    /// (<see cref="ExportedKeyEncryptionKey"/>).
    /// </summary>
    public sealed class KeyEncryptionKey
    {
        const int KeySize = DataEncryptionKey.KeySize;
        const string DekTypeId = "vault-dek";
        const string ExportTypeId = "vault-kek-export";

        readonly byte[] cryptKey;
        readonly byte[] authKey;

        public string Thumbprint { get; }

        public KeyEncryptionKeyMetadata Metadata { get; }

        KeyEncryptionKey(byte[] cryptKey, byte[] authKey, KeyEncryptionKeyMetadata metadata)
        {
            this.cryptKey = cryptKey;
            this.authKey = authKey;
            Metadata = metadata ?? new KeyEncryptionKeyMetadata();
            Thumbprint = ComputeThumbprint(ToBytes());
        }

        /// <summary>
        /// A new key from the random number generator, made now by the current user on this machine.
        /// </summary>
        public static KeyEncryptionKey Generate()
        {
            return new KeyEncryptionKey(
                RandomNumberGenerator.GetBytes(KeySize),
                RandomNumberGenerator.GetBytes(KeySize),
                new KeyEncryptionKeyMetadata
                {
                    CreatedAt = DateTime.UtcNow,
                    CreatedBy = Environment.UserDomainName + "\\" + Environment.UserName,
                    Source = Environment.MachineName
                });
        }

        /// <summary>
        /// Wraps a data encryption key under this key.
        /// </summary>
        public EncryptedContainer EncryptDek(DataEncryptionKey dek)
        {
            return EncryptedContainer.EncryptWithKey(DekTypeId, cryptKey, authKey, dek.ToBytes());
        }

        /// <summary>
        /// Unwraps a data encryption key stored by <see cref="EncryptDek"/> (serialized); a CryptographicException
        /// when it was wrapped by another key.
        /// </summary>
        public DataEncryptionKey DecryptDek(string encryptedDekBase64)
        {
            return DataEncryptionKey.FromBytes(EncryptedContainer.FromBase64String(encryptedDekBase64).DecryptWithKey(cryptKey, authKey));
        }

        /// <summary>
        /// The key in a portable form, encrypted under the password.
        /// </summary>
        public ExportedKeyEncryptionKey Export(string password)
        {
            return new ExportedKeyEncryptionKey
            {
                Thumbprint = Thumbprint,
                Key = EncryptedContainer.EncryptWithPassword(ExportTypeId, password, ToBytes()).ToBase64String(),
                CreatedAt = Metadata.CreatedAt,
                CreatedBy = Metadata.CreatedBy,
                Source = Metadata.Source
            };
        }

        /// <summary>
        /// Reads an exported key with its password; a CryptographicException when the password is wrong or the
        /// key does not match the thumbprint it was exported with.
        /// </summary>
        public static KeyEncryptionKey Import(ExportedKeyEncryptionKey exported, string password)
        {
            ArgumentNullException.ThrowIfNull(exported);
            var key = FromBytes(
                EncryptedContainer.FromBase64String(exported.Key).DecryptWithPassword(password),
                new KeyEncryptionKeyMetadata { CreatedAt = exported.CreatedAt, CreatedBy = exported.CreatedBy, Source = exported.Source });

            if (!string.IsNullOrEmpty(exported.Thumbprint) && !string.Equals(exported.Thumbprint, key.Thumbprint, StringComparison.Ordinal))
            {
                throw new CryptographicException("The imported key does not match its thumbprint.");
            }

            return key;
        }

        internal byte[] ToBytes()
        {
            var bytes = new byte[KeySize * 2];
            cryptKey.CopyTo(bytes, 0);
            authKey.CopyTo(bytes, KeySize);
            return bytes;
        }

        internal static KeyEncryptionKey FromBytes(byte[] bytes, KeyEncryptionKeyMetadata metadata)
        {
            if (bytes == null || bytes.Length != KeySize * 2)
            {
                throw new CryptographicException("The key encryption key has a wrong length.");
            }

            return new KeyEncryptionKey(bytes.AsSpan(0, KeySize).ToArray(), bytes.AsSpan(KeySize, KeySize).ToArray(), metadata);
        }

        /// <summary>
        /// 40 hex characters: the first 20 bytes of the SHA-256 hash of the key bytes.
        /// </summary>
        static string ComputeThumbprint(byte[] keyBytes)
        {
            return Convert.ToHexString(SHA256.HashData(keyBytes), 0, 20);
        }
    }
}
