/*
 * Wraps AES-256 string encryption behind the crypto interface, checking for 32-byte keys before
 * delegating to a helper. The output is a dot-separated string whose first field names the format.
 * Decryption dispatches on the field count and that prefix: three fields with "A2" or four with
 * "D2"; anything else throws ArgumentException.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Buffers.Binary;

using App.Connectors;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    public class FSCryptoUtil : ICryptoUtil
    {
        /// <summary>Encrypts with the 256-bit key in the "A2" form DecryptAes256StringSalted reads.</summary>
        public string EncryptAes256StringSalted(string originalValue, byte[] key)
        {
            // 256 / 8 = 32, so a 16- or 24-byte key is rejected even though AES accepts those
            // sizes.
            if (key.Length != (256 / 8))
            {
                throw (new ArgumentException("key length expected to be 256 bit", "key"));
            }

            return AesCryptoHelper.Encrypt(key, originalValue);
        }

        /// <summary>Encrypts under the 256-bit key-encryption key in the "D2" form (with its HMAC) DecryptAes256StringSalted reads.</summary>
        public string EncryptAes256StringDek(string plainText, byte[] kek)
        {
            if (kek.Length != (256 / 8))
            {
                throw (new ArgumentException("key length expected to be 256 bit", "kek"));
            }

            return AesCryptoHelper.EncryptWithHmac(kek, plainText);
        }

        public string DecryptAes256StringSalted(string cipherData, byte[] key)
        {
            // Checked before the key, so blank input reports the cipherData error even when the
            // key is also wrong.
            if (string.IsNullOrWhiteSpace(cipherData))
            {
                throw (new ArgumentException("cipherData is empty", "cipherData"));
            }

            if (key.Length != (256 / 8))
            {
                throw (new ArgumentException("key length expected to be 256 bit", "key"));
            }

            string[] arr = cipherData.Split('.');
            // Example: "A2.p.q" splits into three fields and takes the plain path; "D2.p.q.r"
            // splits into four and takes the HMAC path; "A2.p.q.r" throws.
            if (arr.Length == 3)
            {
                switch (arr[0])
                {
                    case "A2":
                        return AesCryptoHelper.Decrypt(key, arr, null);

                    default:
                        throw (new ArgumentException("cipherData has wrong format", "cipherData"));
                }
            }
            else if (arr.Length == 4)
            {
                switch (arr[0])
                {
                    case "D2":
                        return AesCryptoHelper.DecryptWithHmac(key, arr, null);

                    default:
                        throw (new ArgumentException("cipherData has wrong format", "cipherData"));
                }
            }
            else
            {
                throw (new ArgumentException("cipherData has wrong format", "cipherData"));
            }
        }
    }
}
