/*
 * Produces and checks HMAC-SHA256 signatures over strings, keyed by fixed UTF-8 bytes held in a
 * static field. Sign returns the Base64 text of the hash, and VerifySignature recomputes that text
 * for the data and compares it with the caller's signature.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Morph.CSContracts;
using Morph.CSContracts.ProjectSignatures;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// Signing helpers for dataset file metadata
    /// </summary>
    public class DatasetFileMetaUtil
    {
        /// <summary>
        /// HMAC key
        /// </summary>
        private static readonly byte[] HMKey = 
            Encoding.UTF8.GetBytes("<HMAC_KEY>");
        
        /// <summary>
        /// Computes HMAC signature
        /// </summary>
        private static string ComputeSignature(string data)
        {
            var dataBytes = Encoding.UTF8.GetBytes(data);
            // A new HMAC instance is created and disposed on every call, so no hashing state is
            // shared between calls.
            using var hmac = new HMACSHA256(HMKey);
                
            var hashBytes = hmac.ComputeHash(dataBytes);
            return Convert.ToBase64String(hashBytes);
        }
        
        /// <summary>
        /// Computes HMAC signature
        /// </summary>
        internal static string Sign(string data) => ComputeSignature(data);

        /// <summary>
        /// Verifies HMAC signature
        /// </summary>
        internal static bool VerifySignature(string signature, string data)
        {
            if (string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(data))
                return false;
            
            string expectedSignature = ComputeSignature(data);
            // SHA-256 yields 32 bytes, which is always 44 Base64 characters. Rejecting other
            // lengths here keeps the loop below from indexing past the end of signature.
            if (signature.Length != expectedSignature.Length)
                return false;

            // Differences are ORed into one value and the loop never exits early, so every
            // character is visited wherever the first mismatch is.
            uint diff = 0;
            for (int i = 0; i < expectedSignature.Length; i++)
            {
                diff |= expectedSignature[i] ^ (uint)signature[i];
            }

            return diff == 0;
        }
    }
}
