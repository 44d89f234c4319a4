using System;
using System.Security.Cryptography;
using System.Text;
using Morph.CSContracts.ProjectSignatures;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// A set of utility crypto-related helper functions used globally in the application.
    /// </summary>
    public static class CryptoHelper
    {
        /// <summary>
        /// Generates a random hexadecimal string made out of the given number of bytes
        /// (string length is twice the bytes number)
        /// </summary>
        /// <param name="bytes">A number of bytes to generate a cryptorandom string of</param>
        public static string GenerateRandomHexString(int bytes)
        {
            // Zero or negative sizes are rejected. For example, 32 bytes gives a 64-character hex
            // string.
            if (bytes <= 0)
            {
                throw new ArgumentException("bytes");
            }

            return ContractsUtil.ByteArrayToHexString(RandomNumberGenerator.GetBytes(bytes));
        }

        /// <summary>
        /// Computes PBKDF2 hash (SHA1)
        /// </summary>
        public static byte[] GetPbkdf2Bytes(string password, byte[] salt, int iterations, int outputBytes)
        {
            // The 1000 passed here is replaced on the next line, so the caller's iterations value
            // is the count actually used. Output is PBKDF2 with HMAC-SHA1.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 1000, HashAlgorithmName.SHA1))
            {
                pbkdf2.IterationCount = iterations;
                return pbkdf2.GetBytes(outputBytes);
            }
        }

        /// <summary>
        /// For example, 32 random bytes give 43 URL-safe characters once the single '=' is trimmed.
        /// Zero gives an empty string.
        /// </summary>
        public static string GenerateBase64UrlCryptoString(int bytes)
        {
            return ConvertHelper.ToBase64StringUrlSafe(RandomNumberGenerator.GetBytes(bytes));
        }

        /// <summary>
        /// Computes a salted SHA256 checksum of a string (UTF8)
        /// </summary>
        public static string CalculateSaltedSha256(string content, string salt)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            // The hashed input is salt + "|" + content, and the extra 1 in the capacity is for the
            // separator. The separator keeps pairs such as ("a","bc") and ("ab","c") from hashing
            // alike.
            var sb = new StringBuilder(content.Length + salt.Length + 1);
            sb.Append(salt);
            sb.Append("|");
            sb.Append(content);
            return HashHelper.ComputeSha256Hash(sb.ToString());
        }

        /// <summary>
        /// Creates a security token 
        /// </summary>
        public static string CreateState()
        {
            // 32 random bytes, returned as 64 hex characters.
            return CryptoHelper.GenerateRandomHexString(32);
        }
    }
}
