using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Morph.CSContracts.DataConnectors;

namespace Morph.DataDrivers.RepositoryProviders.CryptoProviders
{
    /// <summary>
    /// The cipher the repository crypto providers share: AES (CBC, PKCS7) under a 256-bit key, a fresh IV
    /// before each cipher text, the whole as Base64. A provider decrypts what a provider of its own type
    /// wrote (CanHandle).
    /// </summary>
    public abstract class RepositoryCryptoProviderBase : IRepositoryCryptoProvider
    {
        private readonly byte[] _key;
        private readonly string _providerType;

        protected RepositoryCryptoProviderBase(byte[] key, string providerType)
        {
            _key = key ?? throw new ArgumentNullException(nameof(key));
            _providerType = providerType;
        }

        string IRepositoryCryptoProvider.ProviderType => _providerType;

        public bool CanHandle(string providerType) => string.Equals(providerType, _providerType, StringComparison.Ordinal);

        public string Encrypt(string input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            using var aes = Aes.Create();
            aes.Key = _key;
            aes.GenerateIV();
            using var output = new MemoryStream();
            output.Write(aes.IV, 0, aes.IV.Length);
            var plain = Encoding.UTF8.GetBytes(input);
            var cipher = aes.EncryptCbc(plain, aes.IV);
            output.Write(cipher, 0, cipher.Length);
            return Convert.ToBase64String(output.ToArray());
        }

        public string Decrypt(string input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            var data = Convert.FromBase64String(input);
            using var aes = Aes.Create();
            aes.Key = _key;
            var ivLength = aes.BlockSize / 8;
            if (data.Length < ivLength)
                throw new CryptographicException("The encrypted input is too short.");
            var iv = data.AsSpan(0, ivLength).ToArray();
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(ivLength).ToArray(), iv));
        }

        /// <summary>
        /// The 256-bit key of a secret and the server's salt (PBKDF2, SHA-256).
        /// </summary>
        protected static byte[] DeriveKey(string secret, byte[] salt) =>
            Rfc2898DeriveBytes.Pbkdf2(secret ?? string.Empty, salt ?? throw new ArgumentNullException(nameof(salt)), 100000, HashAlgorithmName.SHA256, 32);
    }
}
