using System;
using System.Security.Cryptography;
using System.Text;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Hashing and comparison helpers.
    /// </summary>
    public static class CryptoUtil
    {
        /// <summary>
        /// The SHA-256 hash of the text's UTF-8 bytes, as lowercase hexadecimal.
        /// </summary>
        public static string ComputeSha256Hash(string text)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// Compares two byte arrays in a time that does not depend on where they differ (for hashes and secrets).
        /// Null equals only null.
        /// </summary>
        public static bool ConstantTimeArrayEquals(byte[] a, byte[] b)
        {
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            return CryptographicOperations.FixedTimeEquals(a, b);
        }

        /// <summary>
        /// Disposes a crypto stream whose final block may be missing (a cancelled or failed transfer), ignoring
        /// the padding error that disposing it then raises.
        /// </summary>
        public static void SilentlyDisposeCryptoStream(this CryptoStream stream)
        {
            try
            {
                stream?.Dispose();
            }
            catch (CryptographicException)
            {
            }
        }
    }
}
