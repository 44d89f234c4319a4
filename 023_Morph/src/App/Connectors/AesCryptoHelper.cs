using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.FSharp.Core;

namespace App.Connectors
{
    /// <summary>
    /// The AES-256 text encryption of the crypto utility (FSCryptoUtil), as dot-separated Base64
    /// parts after a format tag: "A2.iv.cipher" (AES-256-CBC with a fresh IV, PKCS7) and
    /// "D2.iv.cipher.mac" (the same under a key derived from the key-encryption key, with an
    /// HMAC-SHA256 of the IV and cipher under a second derived key, checked before decrypting).
    /// </summary>
    internal static class AesCryptoHelper
    {
        internal static string Encrypt(byte[] key, string plainText)
        {
            var (iv, cipher) = EncryptCore(key, plainText);
            return "A2." + Convert.ToBase64String(iv) + "." + Convert.ToBase64String(cipher);
        }

        internal static string Decrypt(byte[] key, string[] parts, Unit unitVar) =>
            DecryptCore(key, Convert.FromBase64String(parts[1]), Convert.FromBase64String(parts[2]));

        internal static string EncryptWithHmac(byte[] kek, string plainText)
        {
            var (iv, cipher) = EncryptCore(Derive(kek, "enc"), plainText);
            return "D2." + Convert.ToBase64String(iv) + "." + Convert.ToBase64String(cipher) + "." + Convert.ToBase64String(Mac(kek, iv, cipher));
        }

        internal static string DecryptWithHmac(byte[] kek, string[] parts, Unit unitVar)
        {
            var iv = Convert.FromBase64String(parts[1]);
            var cipher = Convert.FromBase64String(parts[2]);
            if (!CryptographicOperations.FixedTimeEquals(Mac(kek, iv, cipher), Convert.FromBase64String(parts[3])))
            {
                throw new CryptographicException("cipherData signature mismatch");
            }

            return DecryptCore(Derive(kek, "enc"), iv, cipher);
        }

        private static byte[] Derive(byte[] kek, string label) => HMACSHA256.HashData(kek, Encoding.UTF8.GetBytes(label));

        private static byte[] Mac(byte[] kek, byte[] iv, byte[] cipher)
        {
            var data = new byte[iv.Length + cipher.Length];
            iv.CopyTo(data, 0);
            cipher.CopyTo(data, iv.Length);
            return HMACSHA256.HashData(Derive(kek, "mac"), data);
        }

        private static (byte[] iv, byte[] cipher) EncryptCore(byte[] key, string plainText)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            aes.GenerateIV();
            return (aes.IV, aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText ?? string.Empty), aes.IV, PaddingMode.PKCS7));
        }

        private static string DecryptCore(byte[] key, byte[] iv, byte[] cipher)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, iv, PaddingMode.PKCS7));
        }
    }
}
