using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Provides repository encryption: a password-protected symmetric master key (<see cref="ReadAccessMasterKey"/>) for reading,
    /// and an RSA key pair (<see cref="WriteAccessRsaCertificate"/>, private part password-protected) for writing.
    /// Unlocked keys are cached in memory per stored key and password, so the expensive password-based decryption
    /// is performed only once.
    /// </summary>
    public class RepositoryEncryptionService : EncryptionService<IRepositoryEncryptionContainer>
    {
        /// <summary>
        /// Set only after an uncached unlock in GetReadKey, and shared by all repositories this
        /// instance serves, so the last unlocked key wins. While it is null, EnsureReadKeyValid
        /// skips its check.
        /// </summary>
        string thumbprint;

        /// <summary>
        /// Caches keys for reading of objects within a one or more repositories, hashed by <see cref="ComputePasswordHashByteSha256Hmac(string)"/>
        /// </summary>
        readonly ConcurrentDictionary<HashKey, ReadAccessMasterKey> cachedReadKeys = new ConcurrentDictionary<HashKey, ReadAccessMasterKey>();

        /// <summary>
        /// Caches unlocked private write keys per stored key and write password hash.
        /// </summary>
        readonly ConcurrentDictionary<HashKey, WriteAccessRsaCertificate> cachedWriteKeys = new ConcurrentDictionary<HashKey, WriteAccessRsaCertificate>();


        /// <summary>
        /// Retrieves a write key from cache, namely per repository and per write password hash.
        /// </summary>
        /// <param name="repositoryPath"></param>
        /// <param name="writePasswordHash"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        bool TryReadWriteKeyFromMemory(
            string repositoryPath,
            string writePasswordHash,
            out WriteAccessRsaCertificate key)
        {           
           // The first argument is the stored private-key setting text, so the same password on a
           // different stored key gives a separate cache entry.
           return cachedWriteKeys.TryGetValue(ComputePasswordHashByteSha256Hmac(repositoryPath, writePasswordHash), out key);
        }


        /// <summary>
        /// Sets a read key in memory for a particular repository, so that when the specified password is used it may be
        /// retrieved without needing to employ the password-based decryption again (computationally expensive).
        /// </summary>
        /// <param name="repositoryPath"></param>
        /// <param name="passwordBase64"></param>
        /// <param name="key"></param>
        void SetReadKeyInMemory(
            string repositoryPath,
            string passwordBase64,
            ReadAccessMasterKey key)
        {            
            cachedReadKeys.AddOrUpdate(
                ComputePasswordHashByteSha256Hmac(repositoryPath, passwordBase64), 
                key, 
                (_, _) => key
            );
            // Thumbprint of the stored key text; EnsureReadKeyValid later compares it against the
            // current setting.
            thumbprint = CreateThumbprintString(repositoryPath);
        }


        /// <summary>
        /// Returns HMAC-SHA256(key=HmacKeyConstant, data=utf8(s)) as two 64-bit halves in a single allocation and zero GC churn.
        /// </summary>
        static HashKey128Bit ComputePasswordHashByteSha256Hmac(string s)
        {
             if (s == null)
             {
                 // A null password still yields a usable cache key instead of throwing.
                 return default;
             }

             // GetMaxByteCount returns (length + 1) * 3, e.g. 10 chars → 33 bytes. Rent may return
             // a larger array, so only the first n bytes are hashed.
             int max = Encoding.UTF8.GetMaxByteCount(s.Length);
             byte[] pooled = ArrayPool<byte>.Shared.Rent(max);
             try
             {
                int n = Encoding.UTF8.GetBytes(s, 0, s.Length, pooled, 0);

                Span<byte> hash = stackalloc byte[32];
                if (!HMACSHA256.TryHashData(HmacKeyConstant, pooled.AsSpan(0, n), hash, out _))
                {
                    throw new CryptographicException("HMAC-SHA256 computation failed.");
                }

                // Only the first 16 of the 32 HMAC bytes are kept, read as two little-endian
                // ulongs.
                ulong h1 = BinaryPrimitives.ReadUInt64LittleEndian(hash.Slice(0, 8));
                ulong h2 = BinaryPrimitives.ReadUInt64LittleEndian(hash.Slice(8, 8));
                return new HashKey128Bit(h1, h2);
             }
             finally
             {
                 // clearArray keeps password bytes from lingering in the shared pool for the next
                 // renter.
                 ArrayPool<byte>.Shared.Return(pooled, clearArray: true);
             }
        }


        /// <summary>
        /// Retrieves a read key from cache, namely per repository and per read password (or null if no match is found).
        /// </summary>
        /// <param name="repositoryPath"></param>
        /// <param name="passwordBase64"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        bool TryReadReadKeyFromMemory(
            string repositoryPath,
            string passwordBase64,
            out ReadAccessMasterKey key
          )
        {
            return cachedReadKeys.TryGetValue(ComputePasswordHashByteSha256Hmac(repositoryPath, passwordBase64), out key);                      
        }


        /// <summary>
        /// Computes the cache key for path & password (using <see cref="TryReadReadKeyFromMemory(string, string, out ReadAccessMasterKey)"/>).
        /// </summary>
        static HashKey ComputePasswordHashByteSha256Hmac(
            string repositoryPath,
            string passwordBase64
        )
        {
            // Record struct equality compares both fields, so a cache hit needs both the same
            // stored key text and the same password hash.
            return new HashKey(repositoryPath, ComputePasswordHashByteSha256Hmac(passwordBase64));
        }


        /// <summary>
        /// Cache key combining a repository's stored key with a 128-bit HMAC of the password.
        /// </summary>
        record struct HashKey
        {
            /// <summary>
            /// Part of the generated value equality, and therefore of the cache lookup.
            /// </summary>
            string repositoryPath;
            HashKey128Bit passwordBase64;


            public HashKey(string repositoryPath, HashKey128Bit passwordBase64)
            {
                this.repositoryPath = repositoryPath;
                this.passwordBase64 = passwordBase64;
            }
        }


        /// <summary>
        /// 128-bit password hash, kept as two 64-bit halves.
        /// </summary>
        readonly record struct HashKey128Bit
        {
             readonly ulong passwordBase64_0;
             readonly ulong passwordBase64_1;


             public HashKey128Bit(ulong passwordBase64_0, ulong passwordBase64_1)
             {
                 this.passwordBase64_0 = passwordBase64_0;
                 this.passwordBase64_1 = passwordBase64_1;
             }
        }



        /// <summary>
        /// A fresh random HMAC key per process means cache keys match only within one process run
        /// and must not be persisted.
        /// </summary>
        static readonly byte[] HmacKeyConstant = RandomNumberGenerator.GetBytes(32);

        protected override bool HasReadKey(IRepositoryEncryptionContainer container)
        {
            return !string.IsNullOrWhiteSpace(container.GetSetting_Unlocked(MasterPasswordDefaults.MasterKeySettingName));
        }


        /// <summary>
        /// Unlocks the repository's master key with the read password, using the in-memory cache when possible.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="readPassword"></param>
        /// <exception cref="CryptographicException"></exception>
        protected override ReadAccessMasterKey GetReadKey(IRepositoryEncryptionContainer container, string readPassword)
        {
            var setting = container.GetSetting_Unlocked(MasterPasswordDefaults.MasterKeySettingName);
            if (string.IsNullOrEmpty(setting))
            {
                return null;
            }

            // The password is coalesced before the cache lookup and the decrypt, so both see the
            // same value. SetReadKey coalesces the same way when storing.
            readPassword = CoalesceReadPassword(readPassword);

            // A cache hit skips SetReadKeyInMemory, so the instance thumbprint is not refreshed on
            // this path.
            if (TryReadReadKeyFromMemory(setting, readPassword, out var cachedKey))
            {
                return cachedKey;
            }

            // Throws on a wrong type, wrong length or failed decryption. Failures are not cached,
            // so each retry repeats the password work.
            var key = ReadAccessMasterKey.FromBase64EncryptedContainer(setting, readPassword);

            SetReadKeyInMemory(setting, readPassword, key);
            return key;
        }


        protected override WriteAccessRsaCertificate GetPublicWriteKey(
            IRepositoryEncryptionContainer container)
        {
            var setting = container.GetSetting_Unlocked(MasterPasswordDefaults.PublicWriteKeySettingName);
            if (String.IsNullOrEmpty(setting))
            {
                return null;
            }

            return WriteAccessRsaCertificate.ImportPublic(setting);
        }


        protected override WriteAccessRsaCertificate GetPrivateWriteKey(
            IRepositoryEncryptionContainer container,
            string writePasswordHash
        )
        {
            var setting = container.GetSetting_Unlocked(MasterPasswordDefaults.PrivateWriteKeySettingName);
            if (String.IsNullOrEmpty(setting))
            {
                return null;
            }

            // Coalesced before the lookup so the cached entry and ImportPrivate use the same hash.
            writePasswordHash = CoalesceWritePasswordHash(writePasswordHash);

            if (TryReadWriteKeyFromMemory(setting, writePasswordHash, out var key))
            {
                return key;
            }

            var privateKey = WriteAccessRsaCertificate.ImportPrivate(setting, writePasswordHash);

            // Cached only after ImportPrivate succeeds; a wrong password never enters the cache.
            SetWriteKeyInMemory(setting, writePasswordHash, privateKey);
            return privateKey;
        }


        /// <summary>
        /// Sets a write key in memory for a particular repository, so that when the specified password is used it may be
        /// retrieved without needing to employ the password-based decryption again (computationally expensive).
        /// </summary>
        /// <param name="repositoryPath"></param>
        /// <param name="passwordBase64"></param>
        /// <param name="key"></param>
        void SetWriteKeyInMemory(
            string repositoryPath,
            string passwordBase64,
            WriteAccessRsaCertificate key)
        {
            cachedWriteKeys.AddOrUpdate(ComputePasswordHashByteSha256Hmac(repositoryPath, passwordBase64), key, (_, _) => key);
        }


        protected override void SetWriteKeys(
            IRepositoryEncryptionContainer container,
            WriteAccessRsaCertificate writeKey,
            string writePasswordHash
        )
        {
            writePasswordHash = CoalesceWritePasswordHash(writePasswordHash);

            // The providers below are replaced only after this transaction returns. A throwing
            // write leaves the current providers in place.
            container.ExecuteInTransaction(tx =>
                {
                    tx.SetSetting(
                        MasterPasswordDefaults.PrivateWriteKeySettingName,
                        writeKey.ExportPrivate(writePasswordHash)
                    );
                }
            );

            // Both providers return the same certificate object.
            PrivateWriteKeyProvider = () => writeKey;
            PublicWriteKeyProvider = () => writeKey;
        }


        protected override void SetReadKey(
            IRepositoryEncryptionContainer container,
            ReadAccessMasterKey readKey,
            string readPassword
        )
        {
            readPassword = CoalesceReadPassword(readPassword);
            // The key is stored encrypted under the coalesced password, matching what GetReadKey
            // will use to decrypt it.
            container.ExecuteInTransaction(tx =>
                {
                    tx.SetSetting(
                        MasterPasswordDefaults.MasterKeySettingName,
                        readKey.ToBase64EncryptedContainer(readPassword)
                    );
                }
            );

            ReadKeyProvider = () => readKey;
        }


        /// <summary>
        /// Extracts a SHA-1 thumbprint signature of the repository's stored master key, meant to be compared against for equality
        /// to detect tampering with the container.
        /// </summary>
        /// <param name="repositoryPath"></param>
        /// <returns></returns>
        public static string GetThumbprint(string repositoryPath)
        {
            // Static: reads the database file directly and is independent of any instance cache or
            // thumbprint.
            var dc = new SQLiteDataConnector()
            {
                FileName = repositoryPath
            };

            dc.TestUnsafe();

            // LIMIT 1: if the setting is missing, result is null and the method returns null.
            var sql = "SELECT `SettingValue` FROM Settings WHERE `settingName` = @settingName LIMIT 1;";
            var result = dc.ExecuteScalar(sql,
                new[] { new SQLiteParameter("@settingName", MasterPasswordDefaults.MasterKeySettingName) }
            );

            var thumbprintSource = result?.ToString();

            // Uses the same hash as the instance thumbprint, so the two values are directly
            // comparable.
            return CreateThumbprintString(thumbprintSource);
        }

        /// <summary>
        /// Creates a 16-hex-char signature of a provided string (or null, null is returned if string input is null).
        /// </summary>
        /// <param name="str"></param>
        /// <returns>16-hex-char string, representing first eight bytes of SHA-1 hash, or null if input null</returns>
        static string CreateThumbprintString(string str)
        {
            byte[] encoded;

            // Null, empty and whitespace-only input all give null, never a hash.
            if (String.IsNullOrWhiteSpace(str))
            {
                return null;
            }

            using (var hashAlgorithm = SHA1.Create())
            {
                encoded = hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(str));
            }

            // SHA-1 gives 20 bytes (40 hex chars); the first 16 chars cover the first 8 bytes.
            return Convert.ToHexString(encoded).Substring(0, 16);
        }


        protected override void EnsureReadKeyValid(IRepositoryEncryptionContainer container)
        {
            // No check until a read key has been unlocked from storage in this instance.
            if (thumbprint == null)
            {
                return;
            }

            // A stored key that was removed or blanked hashes to null, which differs from a set
            // thumbprint and therefore throws.
            if (!string.Equals(thumbprint, CreateThumbprintString(container.GetSetting_Unlocked(MasterPasswordDefaults.MasterKeySettingName))))
            {
                throw new CryptographicException("The encrypted container's identity & password proof of work are corrupt - this indicates possible tampering with the data container.");                
            }
        }
    }
}
