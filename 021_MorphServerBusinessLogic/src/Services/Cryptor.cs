/*
 * Encrypts and decrypts strings with AES and computes HMAC-SHA256 tags, using key material derived
 * once in the constructor from the server's ProductId. Two 16-byte values are derived with PBKDF2
 * over SHA-1. key128 serves as both the AES key and the HMAC key, while sDs is only exposed
 * through Salt. Both are derived from ProductId and fixed salts, so every Cryptor built with the
 * same ProductId produces the same keys, and data encrypted by one instance decrypts in another.
 * Changing ProductId, a salt, an iteration count or an output length makes earlier ciphertexts
 * unreadable and earlier HMACs unmatched.
 */
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Morph.Server.BusinessLogic.Services
{
    public class Cryptor : ICryptor
    {
        private readonly byte[] key128;
        private readonly byte[] sDs;
        private readonly byte[] iv = {
                                        0x00, 0x00, 0x00, 0x00,
                                        0x00, 0x00, 0x00, 0x00,
                                        0x00, 0x00, 0x00, 0x00,
                                        0x00, 0x00, 0x00, 0x00
                                    };

        private readonly byte[] salt = {
                                          0x00, 0x00, 0x00, 0x00,
                                          0x00, 0x00, 0x00, 0x00,
                                          0x00, 0x00, 0x00, 0x00,
                                          0x00, 0x00, 0x00, 0x00
                                      };

        private readonly byte[] salt2 = {
                                            0x00, 0x00, 0x00, 0x00,
                                            0x00, 0x00, 0x00, 0x00,
                                            0x00, 0x00, 0x00, 0x00,
                                            0x00, 0x00, 0x00, 0x00
                                        };

        public Cryptor(IServerSettings serverSettings)
        {
            
            // The iteration count of 10 is passed to the constructor and then set again; a change
            // to either value or to the salt changes key128.
            using (var key = new Rfc2898DeriveBytes(serverSettings.ProductId, salt, 10, HashAlgorithmName.SHA1))
            {
                key.IterationCount = 10;
                key128 = key.GetBytes(16);
            }

            // A different salt and an iteration count of 7 give sDs a value distinct from key128,
            // even though both come from the same ProductId.
            using (var key2 = new Rfc2898DeriveBytes(serverSettings.ProductId, salt2, 7, HashAlgorithmName.SHA1))
            {
                key2.IterationCount = 7;
                sDs = key2.GetBytes(16);
            }
        }

        /// <summary>
        /// Returns the internal array itself, so a caller that writes into it changes the value for
        /// this instance.
        /// </summary>
        public byte[] Salt => sDs;

        /// <summary>
        /// An empty string is rejected the same way as null, with ArgumentNullException, so empty
        /// text can never be encrypted.
        /// </summary>
        public byte[] Encrypt(string plainText)
        {
            // Check arguments. 
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (key128 == null || key128.Length == 0)
                throw new ArgumentNullException("Key");
            if (iv == null || iv.Length == 0)
                throw new ArgumentNullException("IV");
            
            // Create an Aes object 
            // with the specified key and IV. 
            using (Aes aesAlg = CryptographyAlgorithms.CreateAes())
            {
                // The 16-byte key means AES runs with a 128-bit key.
                aesAlg.Key = key128;
                aesAlg.IV = iv;

                // Create an encryptor to perform the stream transform.
                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                {
                    // Create the streams used for encryption. 
                    using (var msEncrypt = new MemoryStream())
                    {
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            // StreamWriter writes UTF-8 by default. Disposing it flushes and
                            // closes the CryptoStream, which writes the final block into
                            // msEncrypt.
                            using (var swEncrypt = new StreamWriter(csEncrypt))
                            {
                                //Write all data to the stream.
                                swEncrypt.Write(plainText);
                            }

                            // This runs only after the writer is disposed, so the array holds the
                            // complete ciphertext; ToArray still works on a closed MemoryStream.
                            return msEncrypt.ToArray();
                        }
                    }
                }
            }
        }

        public byte[] CalculateHmac(string message)
        {
            // Uses the same key as AES and always returns 32 bytes. A null message throws from
            // GetBytes.
            using (var hmac = new HMACSHA256(key128))
            {
                var messageBytes = Encoding.UTF8.GetBytes(message);
                return hmac.ComputeHash(messageBytes);
            }
        }

        
        /// <summary>
        /// Reverses Encrypt with the same key and IV, then reads the decrypted bytes back as text.
        /// </summary>
        public string Decrypt(byte[] cipherText)
        {
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (key128 == null || key128.Length == 0)
                throw new ArgumentNullException("Key");
            if (iv == null || iv.Length == 0)
                throw new ArgumentNullException("IV");

            // Create an Aes object 
            // with the specified key and IV. 
            using (var aesAlg = CryptographyAlgorithms.CreateAes())
            {
                aesAlg.Key = key128;
                aesAlg.IV = iv;

                // Create a decrytor to perform the stream transform.
                using (var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                {
                    using (var msEncrypt = new MemoryStream(cipherText))
                    {
                        using (var csEncrypt = new CryptoStream(msEncrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // StreamReader decodes as UTF-8 by default, which matches the writer
                            // in Encrypt.
                            using (var swDecrypt = new StreamReader(csEncrypt))
                            {
                                return swDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }
    }
}
