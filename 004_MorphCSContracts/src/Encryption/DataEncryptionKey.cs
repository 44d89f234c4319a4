using System;
using System.Security.Cryptography;
using System.Text;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// A data encryption key (DEK): two AES-256 keys of 32 bytes each, CryptKey and AuthKey, that protect one
    /// credential. It is stored only wrapped by a <see cref="KeyEncryptionKey"/> (see <see cref="KeyEncryptionKey.EncryptDek"/>).
    /// </summary>
    public sealed class DataEncryptionKey
    {
        internal const int KeySize = 32;
        const string DataTypeId = "vault-dek-data";

        public byte[] CryptKey { get; }

        public byte[] AuthKey { get; }

        DataEncryptionKey(byte[] cryptKey, byte[] authKey)
        {
            CryptKey = cryptKey;
            AuthKey = authKey;
        }

        public static DataEncryptionKey Generate()
        {
            return new DataEncryptionKey(RandomNumberGenerator.GetBytes(KeySize), RandomNumberGenerator.GetBytes(KeySize));
        }

        /// <summary>
        /// The 64 bytes of the key: CryptKey, then AuthKey.
        /// </summary>
        internal byte[] ToBytes()
        {
            var bytes = new byte[KeySize * 2];
            CryptKey.CopyTo(bytes, 0);
            AuthKey.CopyTo(bytes, KeySize);
            return bytes;
        }

        internal static DataEncryptionKey FromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length != KeySize * 2)
            {
                throw new CryptographicException("The data encryption key has a wrong length.");
            }

            return new DataEncryptionKey(bytes.AsSpan(0, KeySize).ToArray(), bytes.AsSpan(KeySize, KeySize).ToArray());
        }

        /// <summary>
        /// Encrypts the UTF-8 text; the result is a serialized <see cref="EncryptedContainer"/>.
        /// </summary>
        public string ProtectData(string plaintext)
        {
            return EncryptedContainer.EncryptWithKey(DataTypeId, CryptKey, AuthKey, Encoding.UTF8.GetBytes(plaintext ?? string.Empty)).ToBase64String();
        }

        /// <summary>
        /// The text <see cref="ProtectData"/> encrypted; a CryptographicException when the key does not fit or the
        /// data was changed.
        /// </summary>
        public string UnprotectData(string cyphertext)
        {
            return Encoding.UTF8.GetString(EncryptedContainer.FromBase64String(cyphertext).DecryptWithKey(CryptKey, AuthKey));
        }
    }
}
