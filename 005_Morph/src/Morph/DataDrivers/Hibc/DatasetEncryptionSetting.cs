/*
 * Describes how a dataset is encrypted: not at all, fully, or only for named columns, depending on
 * which constructor is used. The salt and key are created lazily on first access from a fresh GUID
 * salt via PBKDF2, then reused for the life of the instance. ToDecryptionSetting passes the same
 * password on to a decryption setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Morph.DataDrivers.Hibc
{
    public class DatasetEncryptionSetting
    {
        readonly string password;
        readonly HashSet<string> columnNames;
        readonly DatasetEncryptionMode mode;

        // These are initialized on-demand.
        // Encrypting without use does no good.
        byte[] salt = null;
        byte[] encryptionKey = null;

        public const int KeySize = 256;

        public DatasetEncryptionSetting(IEnumerable<string> columnNames, string password)
        {
            this.password = password;
            this.columnNames = new HashSet<string>(columnNames);
            mode = DatasetEncryptionMode.Partial;
        }

        public DatasetEncryptionSetting(string password)
        {
            this.password = password;
            columnNames = new HashSet<string>();
            mode = DatasetEncryptionMode.Full;
        }

        public DatasetEncryptionSetting()
        {
            password = string.Empty;
            columnNames = new HashSet<string>();
            mode = DatasetEncryptionMode.None;
        }

        /// <summary>
        /// A shared instance with mode None and an empty password; reading its Salt or
        /// EncryptionKey throws.
        /// </summary>
        static readonly DatasetEncryptionSetting disabled = new DatasetEncryptionSetting();

        public DatasetEncryptionMode Mode => mode;
        public string[] ColumnNames => columnNames.ToArray();
        public string Password => password;
        /// <summary>
        /// Builds a new decryption setting on each access, so their key caches are not shared.
        /// </summary>
        public DatasetDecryptionSetting ToDecryptionSetting =>  new DatasetDecryptionSetting(password);

        public bool ShouldEncryptColumn(string columnName)
        {
            // Partial mode matches names with the HashSet's default string comparison, which is
            // case-sensitive; None encrypts nothing.
            return mode == DatasetEncryptionMode.Full || (mode == DatasetEncryptionMode.Partial && columnNames.Contains(columnName));
        }

        public static DatasetEncryptionSetting Disabled => disabled;

        public byte[] Salt
        {
            get
            {
                if (salt is null)
                {
                    AccessKey();
                }
                return salt;
            }
        }

        public byte[] EncryptionKey
        {
            get
            {
                if (encryptionKey is null)
                {
                    AccessKey();
                }

                return encryptionKey;
            }
        }

        void AccessKey()
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new Exception("Error: Key is not defined.");
            }

            // Setting both fields together keeps the salt and key paired: whichever is read first
            // triggers this call, and the other then returns the matching value.
            salt = Guid.NewGuid().ToByteArray();
            encryptionKey = Rfc2898DeriveBytes.Pbkdf2(password, salt, 1000, HashAlgorithmName.SHA1, KeySize / 8);
        }
    }
}
