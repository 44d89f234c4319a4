using System;
using System.Security.Cryptography;
using System.Text;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Encrypts a text (a password or token stored in a project, connector or settings file) with a key text, so
    /// that only the holder of the key can read it back. The result is Base64 of: a version byte, a random salt, a
    /// random IV, the AES-256-CBC cipher text and an HMAC-SHA256 over all of these. The AES and HMAC keys are
    /// derived from the key text and the salt with PBKDF2 (SHA-256). Decrypt throws a CryptographicException for a
    /// wrong key or a changed text, and a FormatException for text that is not Base64.
    /// </summary>
    public static class StringProtector
    {
        private const byte Version = 1;
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int MacSize = 32;
        private const int KeySize = 32;
        private const int Iterations = 10000;

        public static string Encrypt(string plainText, string key)
        {
            if (plainText == null)
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] iv = RandomNumberGenerator.GetBytes(IvSize);
            DeriveKeys(key, salt, out byte[] encryptionKey, out byte[] macKey);

            byte[] cipher;
            using (Aes aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), iv, PaddingMode.PKCS7);
            }

            byte[] result = new byte[1 + SaltSize + IvSize + cipher.Length + MacSize];
            result[0] = Version;
            Buffer.BlockCopy(salt, 0, result, 1, SaltSize);
            Buffer.BlockCopy(iv, 0, result, 1 + SaltSize, IvSize);
            Buffer.BlockCopy(cipher, 0, result, 1 + SaltSize + IvSize, cipher.Length);

            byte[] mac = HMACSHA256.HashData(macKey, result.AsSpan(0, result.Length - MacSize));
            Buffer.BlockCopy(mac, 0, result, result.Length - MacSize, MacSize);

            return Convert.ToBase64String(result);
        }

        public static string Decrypt(string protectedText, string key)
        {
            if (protectedText == null)
            {
                throw new ArgumentNullException(nameof(protectedText));
            }

            byte[] data = Convert.FromBase64String(protectedText);
            if (data.Length < 1 + SaltSize + IvSize + MacSize + 16 || data[0] != Version)
            {
                throw new CryptographicException("The text is not a protected text.");
            }

            byte[] salt = data.AsSpan(1, SaltSize).ToArray();
            byte[] iv = data.AsSpan(1 + SaltSize, IvSize).ToArray();
            DeriveKeys(key, salt, out byte[] encryptionKey, out byte[] macKey);

            byte[] expectedMac = HMACSHA256.HashData(macKey, data.AsSpan(0, data.Length - MacSize));
            if (!CryptographicOperations.FixedTimeEquals(expectedMac, data.AsSpan(data.Length - MacSize, MacSize)))
            {
                throw new CryptographicException("The protected text was changed or the key is wrong.");
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                byte[] plain = aes.DecryptCbc(data.AsSpan(1 + SaltSize + IvSize, data.Length - 1 - SaltSize - IvSize - MacSize), iv, PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(plain);
            }
        }

        /// <summary>
        /// Reads back a text protected for the current user with the Windows data protection API and the given
        /// entropy (the licence token cache keeps its tokens so: the entropy travels beside the protected Base64
        /// text). Where that API does not exist (Linux, macOS) it throws PlatformNotSupportedException.
        /// </summary>
        public static string Decrypt(string protectedText, byte[] entropy)
        {
            if (protectedText == null)
            {
                throw new ArgumentNullException(nameof(protectedText));
            }

            byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(protectedText), entropy, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }

        /// <summary>
        /// The scope of the current flow in which Save writes secrets in the legacy V1 form that older clients read
        /// (024 SharedConnectorsSp2WireCompat re-saves shared connectors so for clients that cannot read the current
        /// form). What the V1 form is, no caller shows: opening the scope fails, and the caller keeps the text it
        /// was given (its own failure path).
        /// </summary>
        public static IDisposable UseLegacyV1EncryptionForCurrentFlow()
        {
            throw new NotSupportedException("The legacy V1 encryption of connector secrets is not known here: the text keeps its current encryption.");
        }

        private static void DeriveKeys(string key, byte[] salt, out byte[] encryptionKey, out byte[] macKey)
        {
            byte[] keys = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(key ?? string.Empty), salt, Iterations, HashAlgorithmName.SHA256, 2 * KeySize);
            encryptionKey = keys.AsSpan(0, KeySize).ToArray();
            macKey = keys.AsSpan(KeySize, KeySize).ToArray();
        }
    }
}
