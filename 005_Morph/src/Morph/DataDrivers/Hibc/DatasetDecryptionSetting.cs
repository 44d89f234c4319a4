/*
 * Derives decryption keys from one password, one key per salt, using the same PBKDF2 settings as
 * DatasetEncryptionSetting. Derived keys are cached alongside their salts, so later requests for
 * the same salt skip the slow derivation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Morph.DataDrivers.Hibc
{
    public class DatasetDecryptionSetting
    {
        readonly string password;

        /*
         * Because Rfc2898DeriveBytes is so slow, an optimization was added to load
         * each salt only once, then look up the key from a list in subsequent loads.
        */
        readonly List<DerivedKeyEntry> keys = new List<DerivedKeyEntry>();

        public DatasetDecryptionSetting(string password)
        {
            this.password = password;
        }

        public byte[] GetEncryptionKey(byte[] salt)
        {
            // Without a password there is no key, and callers get null instead of the exception
            // the encryption side throws.
            if (string.IsNullOrEmpty(password))
            {
                return null;
            }

            // Salts are compared byte by byte in a linear scan, so a different array holding the
            // same bytes still hits the cache.
            var data = keys.FirstOrDefault(a => a.Salt().SequenceEqual(salt));

            if (data != null)
            {
                return data.Key();
            }

            // KeySize is in bits, so 256 / 8 gives a 32-byte key. The iteration count and hash
            // must match the encryption side, or the keys will differ.
            var key = Rfc2898DeriveBytes.Pbkdf2(password, salt, 1000, HashAlgorithmName.SHA1, DatasetEncryptionSetting.KeySize / 8);
            keys.Add(new DerivedKeyEntry(key, salt));
            return key;
        }

        sealed class DerivedKeyEntry
        {
            readonly byte[] key;
            readonly byte[] salt;

            public DerivedKeyEntry(byte[] key, byte[] salt)
            {
                this.key = key;
                this.salt = salt;
            }

            public byte[] Key()
            {
                return key;
            }

            public byte[] Salt()
            {
                return salt;
            }
        }
    }
}
