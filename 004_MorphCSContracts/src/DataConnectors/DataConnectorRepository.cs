using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.Util;

// The newest file format the repository migrations lead to (RepositoryMigration_4_to_5).
[assembly: DataConnectorRepositoryVersion("5")]

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// A SQLite file of shared data connectors, in the format the repository migrations lead to (version 5):
    /// table `_DataConnectors` (one row per connector, keyed by ID; the connector's XDC lies in CUX, encrypted with
    /// the read key and signed with the private write key), table `_Metadata` (KEY, VALUE: the format version and
    /// the keys, the read key under the read password and the private write key under the write password hash) and
    /// table `_UpdateStamps` (the program version and time of the last change).
    /// </summary>
    public class DataConnectorRepository
    {
        /// <summary>
        /// The read password of a repository made without one (as the v4 to v5 migration unlocks such a file).
        /// </summary>
        const string DefaultReadPassword = "<default-read-password>";

        /// <summary>
        /// The write password of a repository made without one (as the v4 to v5 migration unlocks such a file).
        /// </summary>
        const string DefaultWritePassword = "<default-write-password>";

        const string VersionKey = "DataConnectorVersion";

        ReadAccessMasterKey _readKey;

        WriteAccessRsaCertificate _publicWriteKey;

        /// <summary>
        /// The repository file, set by Create or Open.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// The file format version this build reads and writes (the assembly's DataConnectorRepositoryVersion).
        /// </summary>
        public static int CurrentVersion =>
            int.Parse(typeof(DataConnectorRepository).Assembly.GetCustomAttribute<DataConnectorRepositoryVersionAttribute>().Version, CultureInfo.InvariantCulture);

        /// <summary>
        /// Creates a new repository file with fresh keys, the read key under the read password and the private write
        /// key under the hash of the write password, and opens it. An existing file is not overwritten.
        /// The legacy crypto provider only served files older than version 4; a new file does not use it.
        /// </summary>
        public void Create(string fileName, string readPassword, string writePassword = null, FSharpOption<IRepositoryCryptoProvider> cryptoProvider = null)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("The repository file name is empty.", nameof(fileName));
            if (File.Exists(fileName))
                throw new IOException("The repository file '" + fileName + "' already exists.");

            var readKey = ReadAccessMasterKey.Generate();
            var writeKey = WriteAccessRsaCertificate.GenerateNew();

            SQLiteConnection.CreateFile(fileName);
            try
            {
                using var cx = OpenConnection(fileName);
                using var tx = cx.BeginTransaction();
                Execute(tx, @"CREATE TABLE `_Metadata` (`KEY` TEXT NOT NULL PRIMARY KEY, `VALUE` TEXT NOT NULL DEFAULT '')");
                Execute(tx, @"CREATE TABLE `_DataConnectors` (`ID` TEXT NOT NULL PRIMARY KEY, `NAME` TEXT NOT NULL DEFAULT '', `XDC` TEXT NOT NULL DEFAULT '', `LAST_UPDATE` TEXT NOT NULL DEFAULT '', `STAMP_PROGRAM_VERSION` TEXT NOT NULL DEFAULT '0.0.0.0', `CUX` TEXT NOT NULL DEFAULT '')");
                Execute(tx, @"CREATE TABLE IF NOT EXISTS `_UpdateStamps` (`PROGRAM_VERSION` TEXT NOT NULL DEFAULT '0.0.0.0',`LAST_UPDATE` TEXT NOT NULL DEFAULT '')");
                Execute(tx, @"INSERT OR IGNORE INTO `_UpdateStamps` (`PROGRAM_VERSION`,`LAST_UPDATE`) VALUES ('0.0.0.0', '')");
                InsertMetadata(tx, VersionKey, CurrentVersion.ToString(CultureInfo.InvariantCulture));
                InsertMetadata(tx, MasterPasswordDefaults.MasterKeySettingName, readKey.ToBase64EncryptedContainer(CoalesceReadPassword(readPassword)));
                InsertMetadata(tx, MasterPasswordDefaults.PrivateWriteKeySettingName, writeKey.ExportPrivate(CoalesceWritePasswordHash(string.IsNullOrEmpty(writePassword) ? null : StringUtil.GetPasswordHash(writePassword))));
                InsertMetadata(tx, MasterPasswordDefaults.PublicWriteKeySettingName, writeKey.ExportPublic());
                Stamp(tx);
                tx.Commit();
            }
            catch
            {
                SQLiteConnection.ClearAllPools();
                File.Delete(fileName);
                throw;
            }

            FileName = fileName;
            _readKey = readKey;
            _publicWriteKey = writeKey.CloneAsPublic();
        }

        /// <summary>
        /// Opens an existing repository with its read password. Throws when the file is missing, when its format
        /// version is not this build's, and (CryptographicException) when the read password is wrong; the
        /// repository then stays as it was.
        /// </summary>
        public void Open(string fileName, string readPassword)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("The repository file '" + fileName + "' does not exist.", fileName);

            using var cx = OpenConnection(fileName);
            using var tx = cx.BeginTransaction();
            var versionText = ReadMetadata(tx, VersionKey);
            if (!int.TryParse(versionText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var version) || version < 1)
                throw new Exception("The repository file '" + fileName + "' has no valid format version.");
            if (version > CurrentVersion)
                throw new Exception("The repository file '" + fileName + "' has format version " + version + ", newer than this program reads (" + CurrentVersion + ").");
            if (version < CurrentVersion)
                throw new Exception("The repository file '" + fileName + "' has format version " + version + " and must first be migrated to version " + CurrentVersion + ".");

            var readSetting = ReadMetadata(tx, MasterPasswordDefaults.MasterKeySettingName);
            if (string.IsNullOrWhiteSpace(readSetting))
                throw new Exception("The repository file '" + fileName + "' has no read key.");
            var readKey = ReadAccessMasterKey.FromBase64EncryptedContainer(readSetting, CoalesceReadPassword(readPassword));
            var publicSetting = ReadMetadata(tx, MasterPasswordDefaults.PublicWriteKeySettingName);

            FileName = fileName;
            _readKey = readKey;
            _publicWriteKey = string.IsNullOrWhiteSpace(publicSetting) ? null : WriteAccessRsaCertificate.ImportPublic(publicSetting);
        }

        /// <summary>
        /// Stores a connector under its Id, encrypted with the read key and signed with the private write key, which
        /// the write password hash must unlock. With replaceExisting a stored connector of the same Id is replaced;
        /// without it, a second one of that Id fails on the table's key (see IsConstraintViolationException).
        /// </summary>
        public void Insert(DataConnectorBase connector, string writePasswordHash, bool replaceExisting)
        {
            ArgumentNullException.ThrowIfNull(connector);
            EnsureOpen();

            using var cx = OpenConnection(FileName);
            using var tx = cx.BeginTransaction();
            var privateKey = UnlockWriteKey(tx, writePasswordHash);
            var xdc = new XDocument(connector.Save(connector.GetType().Name)).ToString();
            var cipher = EncryptionService<IRepositoryEncryptionContainer>.EncryptConnectorWithCustomKeys(xdc, _readKey, privateKey);

            var sql = (replaceExisting ? "INSERT OR REPLACE" : "INSERT") +
                      @" INTO `_DataConnectors` (`ID`, `LAST_UPDATE`, `STAMP_PROGRAM_VERSION`, `CUX`) VALUES (@id, @lastUpdate, @stampVersion, @cux)";
            using (var cmd = new SQLiteCommand(sql, cx, tx))
            {
                cmd.Parameters.Add(new SQLiteParameter("@id", connector.Id.ToString()));
                cmd.Parameters.Add(new SQLiteParameter("@lastUpdate", Schema_v1_v2_Now(DateTime.UtcNow).Item1));
                cmd.Parameters.Add(new SQLiteParameter("@stampVersion", ProgramVersion()));
                cmd.Parameters.Add(new SQLiteParameter("@cux", cipher));
                cmd.ExecuteNonQuery();
            }

            Stamp(tx);
            tx.Commit();
        }

        /// <summary>
        /// The stored connector of that Id, or null when there is none.
        /// </summary>
        public DataConnectorBase Select(Guid id)
        {
            EnsureOpen();
            using var cx = OpenConnection(FileName);
            using var cmd = new SQLiteCommand(@"SELECT `ID`, `CUX` FROM `_DataConnectors` WHERE `ID` = @id", cx);
            cmd.Parameters.Add(new SQLiteParameter("@id", id.ToString()));
            using var rdr = cmd.ExecuteReader();
            return rdr.Read() ? ReadConnector(rdr) : null;
        }

        /// <summary>
        /// Every stored connector.
        /// </summary>
        public List<DataConnectorBase> Select()
        {
            EnsureOpen();
            var result = new List<DataConnectorBase>();
            using var cx = OpenConnection(FileName);
            using var cmd = new SQLiteCommand(@"SELECT `ID`, `CUX` FROM `_DataConnectors`", cx);
            using var rdr = cmd.ExecuteReader();
            while (rdr.Read())
                result.Add(ReadConnector(rdr));
            return result;
        }

        /// <summary>
        /// Removes a connector once the write password hash unlocks the private write key.
        /// </summary>
        public void Delete(DataConnectorBase connector, string writePasswordHash)
        {
            ArgumentNullException.ThrowIfNull(connector);
            EnsureOpen();
            using var cx = OpenConnection(FileName);
            using var tx = cx.BeginTransaction();
            UnlockWriteKey(tx, writePasswordHash);
            DeleteRow(tx, connector.Id);
            tx.Commit();
        }

        /// <summary>
        /// Removes a connector without asking for the write password.
        /// </summary>
        public void DeleteDirect(DataConnectorBase connector)
        {
            ArgumentNullException.ThrowIfNull(connector);
            EnsureOpen();
            using var cx = OpenConnection(FileName);
            using var tx = cx.BeginTransaction();
            DeleteRow(tx, connector.Id);
            tx.Commit();
        }

        /// <summary>
        /// When each stored connector was last written (the LAST_UPDATE of its row), by Id.
        /// </summary>
        public Dictionary<Guid, DateTime> SelectLastUpdates()
        {
            EnsureOpen();
            var result = new Dictionary<Guid, DateTime>();
            using var cx = OpenConnection(FileName);
            using var cmd = new SQLiteCommand(@"SELECT `ID`, `LAST_UPDATE` FROM `_DataConnectors`", cx);
            using var rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                DateTime.TryParseExact(rdr["LAST_UPDATE"] as string, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var lastUpdate);
                result[Guid.Parse((string)rdr["ID"])] = DateTime.SpecifyKind(lastUpdate, DateTimeKind.Utc);
            }
            return result;
        }

        /// <summary>
        /// Whether the write password hash unlocks the private write key (a repository made without a write
        /// password is unlocked by none).
        /// </summary>
        public bool IsWritePasswordValid(string writePasswordHash)
        {
            EnsureOpen();
            using var cx = OpenConnection(FileName);
            using var tx = cx.BeginTransaction();
            try
            {
                UnlockWriteKey(tx, writePasswordHash);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the private write key under a new write password hash, once the old hash unlocks it
        /// (CryptographicException when it does not; the repository then stays as it was).
        /// </summary>
        public void ChangeWritePassword(string oldWritePasswordHash, string newWritePasswordHash)
        {
            EnsureOpen();
            using var cx = OpenConnection(FileName);
            using var tx = cx.BeginTransaction();
            var privateKey = UnlockWriteKey(tx, oldWritePasswordHash);
            using (var cmd = new SQLiteCommand(@"UPDATE `_Metadata` SET `VALUE` = @val WHERE `KEY` = @key", cx, tx))
            {
                cmd.Parameters.Add(new SQLiteParameter("@key", MasterPasswordDefaults.PrivateWriteKeySettingName));
                cmd.Parameters.Add(new SQLiteParameter("@val", privateKey.ExportPrivate(CoalesceWritePasswordHash(newWritePasswordHash))));
                cmd.ExecuteNonQuery();
            }
            Stamp(tx);
            tx.Commit();
        }

        /// <summary>
        /// The encryption of the mutable states kept beside the connectors in this file (LocalMutableStateProvider.
        /// ForSqliteRepository): it encrypts and decrypts them with the read key of the open repository.
        /// </summary>
        public RepositoryEncryptionService CreateMutableStateEncryption()
        {
            EnsureOpen();
            return new OpenRepositoryEncryption(_readKey);
        }

        sealed class OpenRepositoryEncryption : RepositoryEncryptionService
        {
            public OpenRepositoryEncryption(ReadAccessMasterKey readKey) => ReadKeyProvider = () => readKey;
        }

        /// <summary>
        /// True when the exception, or one it wraps, is SQLite refusing to write a read-only file.
        /// </summary>
        public static bool IsAttemptWriteReadOnlyException(Exception ex) => HasSqliteError(ex, SQLiteErrorCode.ReadOnly);

        /// <summary>
        /// True when the exception, or one it wraps, is a broken table constraint (a second row of one key).
        /// </summary>
        public static bool IsConstraintViolationException(Exception ex) => HasSqliteError(ex, SQLiteErrorCode.Constraint);

        /// <summary>
        /// The LAST_UPDATE text the repository writes for a UTC time (since the v1 to v2 migration), and the time it
        /// stands for.
        /// </summary>
        public static Tuple<string, DateTime> Schema_v1_v2_Now(DateTime utcNow)
        {
            var utc = DateTime.SpecifyKind(utcNow.ToUniversalTime(), DateTimeKind.Utc);
            var text = utc.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            return Tuple.Create(text, DateTime.SpecifyKind(DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), DateTimeKind.Utc));
        }

        DataConnectorBase ReadConnector(SQLiteDataReader rdr)
        {
            var id = rdr["ID"] as string ?? throw new Exception("Found a data connector with no ID in the repository.");
            var idGuid = Guid.Parse(id);
            var cipherText = rdr["CUX"] as string;
            if (string.IsNullOrEmpty(cipherText))
                throw new Exception("The repository's data connector '" + id + "' has no content.");

            var container = EncryptedContainer.FromBase64String(cipherText);
            if (!string.Equals(container.TypeID, EncryptionService<IRepositoryEncryptionContainer>.ConnectorTypeId, StringComparison.InvariantCulture))
                throw new CryptographicException("The repository's data connector '" + id + "' has the wrong container type.");
            if (_publicWriteKey is not null && !(container.VerifySignature(_publicWriteKey) ?? false))
                throw new CryptographicException("The signature of the repository's data connector '" + id + "' does not match its write key.");
            var plainText = Encoding.UTF8.GetString(_readKey.DecryptData(container));

            // As the v4 to v5 migration reads a connector: a root of an unknown type, or one that can't be read, is
            // kept as an UnknownDataConnector holding the XDC.
            var root = XDocument.Parse(plainText).Root;
            var typeName = root?.Name.ToString();
            DataConnectorBase connector = DataConnectorBase.CanCreate(typeName)
                ? DataConnectorBase.Create(typeName, idGuid)
                : new UnknownDataConnector(id, plainText, idGuid);
            try
            {
                connector.Read(root);
            }
            catch
            {
                connector = new UnknownDataConnector(id, plainText, idGuid);
            }
            return connector;
        }

        WriteAccessRsaCertificate UnlockWriteKey(SQLiteTransaction tx, string writePasswordHash)
        {
            var setting = ReadMetadata(tx, MasterPasswordDefaults.PrivateWriteKeySettingName);
            if (string.IsNullOrWhiteSpace(setting))
                throw new Exception("The repository file '" + FileName + "' has no write key.");
            try
            {
                return WriteAccessRsaCertificate.ImportPrivate(setting, CoalesceWritePasswordHash(writePasswordHash));
            }
            catch (CryptographicException e)
            {
                throw new CryptographicException("Unable to decode the repository's private key with the supplied write password. The value may be incorrect.", e);
            }
        }

        void DeleteRow(SQLiteTransaction tx, Guid id)
        {
            using (var cmd = new SQLiteCommand(@"DELETE FROM `_DataConnectors` WHERE `ID` = @id", tx.Connection, tx))
            {
                cmd.Parameters.Add(new SQLiteParameter("@id", id.ToString()));
                cmd.ExecuteNonQuery();
            }
            Stamp(tx);
        }

        static void Stamp(SQLiteTransaction tx)
        {
            using var cmd = new SQLiteCommand(@"UPDATE `_UpdateStamps` SET `PROGRAM_VERSION` = @version, `LAST_UPDATE` = @lastUpdate", tx.Connection, tx);
            cmd.Parameters.Add(new SQLiteParameter("@version", ProgramVersion()));
            cmd.Parameters.Add(new SQLiteParameter("@lastUpdate", Schema_v1_v2_Now(DateTime.UtcNow).Item1));
            cmd.ExecuteNonQuery();
        }

        static string ProgramVersion() => ContractsUtil.GetVersion()?.ToString() ?? "0.0.0.0";

        static string CoalesceReadPassword(string readPassword) =>
            string.IsNullOrWhiteSpace(readPassword) ? DefaultReadPassword : readPassword;

        static string CoalesceWritePasswordHash(string writePasswordHash) =>
            string.IsNullOrWhiteSpace(writePasswordHash) ? StringUtil.GetPasswordHash(DefaultWritePassword) : writePasswordHash;

        static void InsertMetadata(SQLiteTransaction tx, string key, string value)
        {
            using var cmd = new SQLiteCommand(@"INSERT INTO `_Metadata` (`KEY`, `VALUE`) VALUES (@key, @val)", tx.Connection, tx);
            cmd.Parameters.Add(new SQLiteParameter("@key", key));
            cmd.Parameters.Add(new SQLiteParameter("@val", value));
            cmd.ExecuteNonQuery();
        }

        static string ReadMetadata(SQLiteTransaction tx, string key)
        {
            using var cmd = new SQLiteCommand(@"SELECT VALUE FROM `_Metadata` WHERE KEY = @key LIMIT 1", tx.Connection, tx);
            cmd.Parameters.Add(new SQLiteParameter("@key", key));
            return cmd.ExecuteScalar() as string;
        }

        static void Execute(SQLiteTransaction tx, string sql)
        {
            using var cmd = new SQLiteCommand(sql, tx.Connection, tx);
            cmd.ExecuteNonQuery();
        }

        static SQLiteConnection OpenConnection(string fileName)
        {
            var cx = new SQLiteConnection(new SQLiteConnectionStringBuilder
            {
                DataSource = FileSystemUtil.EscapeSqliteDatabasePath(fileName),
                Version = 3,
                FailIfMissing = true
            }.ConnectionString);
            cx.Open();
            return cx;
        }

        void EnsureOpen()
        {
            if (FileName == null || _readKey == null)
                throw new InvalidOperationException("The data connector repository is not open.");
        }

        static bool HasSqliteError(Exception ex, SQLiteErrorCode code)
        {
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e is SQLiteException se && ((int)se.ResultCode & 0xff) == (int)code)
                    return true;
            }
            return false;
        }
    }
}
