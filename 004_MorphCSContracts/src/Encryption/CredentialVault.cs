/*
 * Keeps secrets in an SQLite database with two tables: credential rows and master key rows. Each
 * credential is encrypted through a VaultProtector built from the instance key, and rows are
 * looked up by Id, usage and scope id. When the schema is created, both tables are built and then
 * the migration steps run in order inside that same transaction, each one recorded in _Migrations.
 * After initialization, the stored master keys are loaded into the protector. Records are then
 * saved, read, listed and deleted through the base repository helpers, and master keys can be
 * exported and imported with a password.
 */
using System.Data;
using System.Data.SQLite;
using Morph.CSContracts.Database;
using Morph.CSContracts.Encryption.Protectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Newtonsoft.Json;

using System.Security.Cryptography;

namespace Morph.CSContracts.Encryption;

public abstract partial class CredentialVault : SqliteRepositoryBase
{
    /// <summary>
    /// When true, RunMigrations throws an InvalidOperationException at the first migration step it
    /// finds unapplied, instead of running it.
    /// </summary>
    private bool disallowMigrations = false;
    public bool DisallowMigrations
    {
        get => disallowMigrations;
        set => disallowMigrations = value;
    }
    /// <summary>
    /// Passed to the protector together with the loaded master keys in OnAfterInitialize; what it
    /// permits is decided there.
    /// </summary>
    private bool allowNoMasterKeys = false;
    public bool AllowNoMasterKeys
    {
        get => allowNoMasterKeys;
        set => allowNoMasterKeys = value;
    }
    /// <summary>
    /// Column names spliced by interpolation into the SQL built in this class, so each value must
    /// match the actual column in the Credentials table.
    /// </summary>
    public static class CredentialColumnNames
    {
        public const string TableName = "Credentials";
        public const string Id = "Id";
        public const string CredentialUsage = "Usage";
        public const string Scope = "Scope";
        public const string Entropy = "Entropy";
        public const string Value = "Value";
        public const string LastUsed = "LastUsed";
        public const string KekThumbprint = "KekThumbprint";
        public const string Dek = "DEK";
    }
    /// <summary>
    /// Column names for the MasterKey table; CipherKeyId maps to the column literally named CKI.
    /// </summary>
    public static class MasterKeyColumnNames
    {
        public const string TableName = "MasterKey";
        public const string CipherKeyId = "CKI";
        public const string Thumbprint = "Thumbprint";
        public const string KeyData = "KeyData";
        public const string KeyEntropy = "KeyEntropy";
        public const string KeyType = "KeyType";
        public const string InsertedAt = "InsertedAt";
        public const string KeyCreatedAt = "KeyCreatedAt";
        public const string CreatedBy = "CreatedBy";
        public const string Source = "Source";
    }
    /// <summary>
    /// Values stored in the Usage column; every lookup and delete filters on usage, so equal Ids
    /// under different usages are separate records.
    /// </summary>
    public static class Usage
    {
        public const string SpacePassword = "spacepwd";
        public const string ReadPassword = "readpwd";
        public const string SpaceReadPassword = "space-readpwd";
        public const string WritePassword = "writepwd";
        public const string MorphCmdEmailCreds = "morphcmd-email";
        public const string ServerGatewayKey = "webhook-gateway-key";
        public const string ApiServerCredentials = "api-server-creds";
        public const string DbSignatureCredentials = "db-signature-creds";
        public const string ServerSession = "server-session";
        public const string ServerCredentials = "server-creds";
        public const string IdPCredentials = "idp-creds";
        public const string SftpServerHostKey = "sftp-server-host-key";
    }

    /// <summary>
    /// If this names an existing directory, the database file is VaultDatabase.sqlite inside it;
    /// otherwise it is used as the file path itself (see OnCreateDatabaseFile).
    /// </summary>
    private readonly string directoryOrRepoPath;  // can be file or directory path

    /// <summary>
    /// Performs every protect and unprotect call here and holds the master keys handed over by
    /// OnAfterInitialize and ImportMasterKey.
    /// </summary>
    private readonly VaultProtector protector;

    /// <summary>
    /// Compact JSON without type names; null properties are left out of the output.
    /// </summary>
    protected readonly JsonSerializerSettings CredentialSerializerSettings = new JsonSerializerSettings()
    {
        Formatting = Formatting.None,
        TypeNameHandling = TypeNameHandling.None,
        NullValueHandling = NullValueHandling.Ignore
    };

    /// <summary>
    /// Only stores the path and builds the protector; no file is touched until OnCreateDatabaseFile
    /// resolves DatabasePath.
    /// </summary>
    protected CredentialVault(string directoryOrRepoPath, string instanceCryptKeyBase64)
    {
        this.directoryOrRepoPath = directoryOrRepoPath;
        this.protector = new VaultProtector(this, instanceCryptKeyBase64);
    }

    /// <summary>
    /// In-memory form of a credential: Secret holds the decrypted plaintext, and LastUsed is null
    /// when the column is empty or not an integer.
    /// </summary>
    protected class CredentialRecord
    {
        public string? Id { get; set; }
        public string? Secret { get; set; }
        public DateTime? LastUsed { get; set; }

        public static CredentialRecord FromPlaintext(string id, string secret)
        {
            return new CredentialRecord
            {
                Id = id,
                Secret = secret
            };
        }
    }

    // List of Credential Vault Migrations and their Update methods
    // Each migration is run in order until the current latest migration is reached
    // Each migration is run in a transaction, so if it fails, it can be recovered
    internal sealed class MigrationStep
    {
        /// <summary>
        /// Compared as a plain string against the Version column of _Migrations to decide whether
        /// the step has run.
        /// </summary>
        public string Version { get; set; } = null!;
        /// <summary>
        /// Receives the open schema transaction and the vault, so a step can use the vault's
        /// protector and helpers on the same connection.
        /// </summary>
        public Action<SQLiteTransaction, CredentialVault> Migrate { get; set; } = null!;
    }

    /// <summary>
    /// Array order is the run order. The count check in the second step expects exactly one
    /// MasterKey row after its insert, which holds when the table was empty beforehand, as the
    /// first step leaves it.
    /// </summary>
    private static readonly MigrationStep[] Migrations = new MigrationStep[]
    {
        new MigrationStep
        {
            Version = "5840",
            Migrate = ClearMasterKeys
        },
        new MigrationStep
        {
            Version = "5855",
            Migrate = MigrateToDekProtectedCredentials
        }
    };

    /// <summary>
    /// Deletes every master key row inside the migration transaction; credential rows are not
    /// touched.
    /// </summary>
    private static void ClearMasterKeys(SQLiteTransaction tx, CredentialVault self)
    {
        using var cmdClearTable = new SQLiteCommand($"DELETE FROM {MasterKeyColumnNames.TableName}", tx.Connection, tx);
        cmdClearTable.ExecuteScalar();
    }

    private static void MigrateToDekProtectedCredentials(SQLiteTransaction tx, CredentialVault repo)
    {
        // Create backup before attempting migration
        string backupDir = Path.GetDirectoryName(repo.DatabasePath) ?? string.Empty;
        // The timestamp plus a fresh GUID makes the name unique per run; the existence check below
        // still refuses to overwrite a file.
        string backupName = $"VaultDatabase-BackupBeforeMigration-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.sqlite";
        string backupPath = Path.Combine(backupDir, backupName);

        if (File.Exists(backupPath))
        {
            Loggers.Persistence.Error("Backup file already exists.");
            throw new Exception("Vault database backup path already exists.");
        }

        // The copy is a plain file operation outside the SQLite transaction, so the backup file
        // remains on disk even if a later statement throws.
        File.Copy(repo.DatabasePath, backupPath);

        // ⬇️⬇️⬇️⬇️ From here down: if anything throws, transaction rolls back
        using (var cmdLegacyAlter = new SQLiteCommand("PRAGMA legacy_alter_table = ON;", tx.Connection, tx))
        {
            // Sets SQLite's legacy ALTER TABLE behaviour for this connection before the column
            // rename below.
            cmdLegacyAlter.ExecuteScalar();
        }

        // Renames the old Key column so it matches MasterKeyColumnNames.KeyData, which
        // InsertMasterKey writes to.
        using (var cmdRenameV3Migration = new SQLiteCommand(
            $@"ALTER TABLE MasterKey RENAME COLUMN Key TO KeyData",
            tx.Connection, tx))
        {
            cmdRenameV3Migration.ExecuteScalar();
        }

        // Rows already present get KeyType 'Rijndael'; keys inserted later by InsertMasterKey are
        // tagged "Dpapi".
        using (var cmdAddKeyType = new SQLiteCommand(
            $@"ALTER TABLE MasterKey ADD COLUMN KeyType TEXT NOT NULL DEFAULT 'Rijndael'",
            tx.Connection, tx))
        {
            cmdAddKeyType.ExecuteScalar();
        }

        // Added without a default, so existing credential rows start with a null thumbprint until
        // the loop below rewrites them.
        using (var cmdAddKekThumbprint = new SQLiteCommand(
            $@"ALTER TABLE {CredentialColumnNames.TableName} ADD COLUMN {CredentialColumnNames.KekThumbprint} TEXT",
            tx.Connection, tx))
        {
            cmdAddKekThumbprint.ExecuteScalar();
        }

        // Holds the KEK-wrapped data key per credential; null for rows not yet upgraded.
        using (var cmdAddDek = new SQLiteCommand(
            $@"ALTER TABLE {CredentialColumnNames.TableName} ADD COLUMN {CredentialColumnNames.Dek} TEXT",
            tx.Connection, tx))
        {
            cmdAddDek.ExecuteScalar();
        }

        // Create DPAPI-Protected KEK entry
        var kek = KeyEncryptionKey.Generate();
        // One KEK is generated for the whole migration and wraps the data key of every credential
        // upgraded below.
        repo.InsertMasterKey(tx, kek);

        using (var cmdValidate = new SQLiteCommand(
            $@"SELECT COUNT(*) FROM {MasterKeyColumnNames.TableName}",
            tx.Connection, tx))
        {
            object? tmp = cmdValidate.ExecuteScalar();
            // COUNT(*) comes back as a 64-bit integer, hence the conversion before comparing with
            // 1.
            int keyCount = Convert.ToInt32(tmp);

            if (keyCount != 1)
            {
                Loggers.Persistence.Error("After migration, MasterKey table count was not 1: ", tmp);
                throw new Exception("Migration failed because MasterKey table count is not 1.");
            }
        }
        Loggers.Persistence.Information("Migration KEKs added...");

        using var cmdGetKeys = new SQLiteCommand(
            $@"SELECT {CredentialColumnNames.Id}, {CredentialColumnNames.KekThumbprint}, {CredentialColumnNames.Value}, {CredentialColumnNames.Entropy} FROM {CredentialColumnNames.TableName}",
            tx.Connection, tx);

        using (var reader = cmdGetKeys.ExecuteReader())
        {
            while (reader.Read())
            {
                var id = reader.GetString(0);

                var kekThumbprint = reader.IsDBNull(1) ? null : reader.GetString(1);
                var encryptedSecret = reader.GetString(2);
                var entropy = reader.GetString(3);

                // Only rows whose thumbprint equals VaultProtector.LegacyThumbprint are upgraded;
                // any other row is logged and left in its old form.
                if (kekThumbprint != VaultProtector.LegacyThumbprint)
                {
                    Loggers.Persistence.Error("Migration KEKs: Invalid KEK thumbprint of: " + kekThumbprint + " for Id: " + id);
                    continue;
                }

                // Decrypts the old format with no data key and no KEK thumbprint, and always with
                // LocalMachine scope; the row's own Scope column is not read here.
                var rawValue = repo.protector.Unprotect(encryptedSecret, null, entropy, null, VaultProtectionScope.LocalMachine);
                // Blank plaintext is not re-encrypted, so that row keeps its old ciphertext and
                // null DEK.
                if (string.IsNullOrWhiteSpace(rawValue))
                {
                    Loggers.Persistence.Error("Migration KEKs: Found empty entry for Id: " + id + ". Skipping.");
                    continue;
                }

                // A fresh data key per credential: the plaintext is encrypted with it, and the
                // data key itself is encrypted with the shared KEK and stored as Base64.
                var dek = DataEncryptionKey.Generate();
                var cypher = dek.ProtectData(rawValue);
                var encryptedNewDek = kek.EncryptDek(dek);

                using var cmdUpdate = new SQLiteCommand(
                    $@"UPDATE {CredentialColumnNames.TableName}
                        SET {CredentialColumnNames.Value} = @ProtectedValue, {CredentialColumnNames.KekThumbprint} = @KekThumbprint, {CredentialColumnNames.Dek} = @DEK
                        WHERE {CredentialColumnNames.Id} = @Id",
                    tx.Connection, tx);

                cmdUpdate.Parameters.AddWithValue("@Id", id);
                cmdUpdate.Parameters.AddWithValue("@ProtectedValue", cypher);
                cmdUpdate.Parameters.AddWithValue("@KekThumbprint", kek.Thumbprint);
                cmdUpdate.Parameters.AddWithValue("@DEK", encryptedNewDek.ToBase64String());

                var updateResult = cmdUpdate.ExecuteNonQuery();
                // The update matches on Id only. A count other than one is logged, but the loop
                // continues and the migration still counts as applied.
                if (updateResult != 1)
                {
                    Loggers.Persistence.Error($"Migration V5.8.5.5: Failed to upgrade credential {id} to a DEK-Protected credential");
                    continue;
                }

                Loggers.Persistence.Information($"Migration V5.8.5.5: Upgraded credential {id} to a DEK-Protected credential");
            }
        }
    }

    /// <summary>
    /// Both tables are created from resource SQL inside the caller's transaction, and the
    /// migrations then run in that same transaction, so a new database is migrated before first
    /// use.
    /// </summary>
    protected override void OnCreateSchema(SQLiteTransaction sqliteTransaction)
    {
        using var cmdCreateMasterKeyTable = new SQLiteCommand(Morph.CSContracts.Properties.Resources.SqliteStatements.CredentialVault.CreateMasterKeySchema, sqliteTransaction.Connection, sqliteTransaction);
        cmdCreateMasterKeyTable.ExecuteNonQuery();

        using var cmdCreateCredentialTable = new SQLiteCommand(Morph.CSContracts.Properties.Resources.SqliteStatements.CredentialVault.CreateCredentialsSchema, sqliteTransaction.Connection, sqliteTransaction);
        cmdCreateCredentialTable.ExecuteNonQuery();

        this.RunMigrations(sqliteTransaction);
    }

    /// <summary>
    /// Looks for a file named VaultRepository.LegacyRepositoryFileName next to databasePath. If
    /// VaultDatabase.sqlite already exists there, the legacy file is renamed to a timestamped
    /// archive name; otherwise it becomes VaultDatabase.sqlite. The active name is fixed, whatever
    /// file name databasePath has. Every exception is swallowed, so a failed move leaves the files
    /// as they were and startup continues.
    /// </summary>
    private void MoveLegacyDatabaseFile(string databasePath)
    {
        try
        {
            var directory = Path.GetDirectoryName(databasePath);
            // A null directory (a root path) also fails Directory.Exists and returns here.
            if (!Directory.Exists(directory))
            {
                return;
            }

            var legacyPath = Path.Combine(directory, VaultRepository.LegacyRepositoryFileName);
            var activePath = Path.Combine(directory, "VaultDatabase.sqlite");

            if (!File.Exists(legacyPath))
            {
                return;
            }

            if (File.Exists(activePath))
            {
                File.Move(
                    legacyPath,
                    Path.Combine(directory, $"VaultDatabase-Archived-{DateTime.Now:yyyyMMdd-HHmmss}.sqlite"));
            }
            else
            {
                File.Move(legacyPath, activePath);
            }
        }
        catch (Exception)
        {
        }
    }

    protected override void OnCreateDatabaseFile()
    {
        // Example: an existing directory "D:\vault" gives "D:\vault\VaultDatabase.sqlite", while
        // "D:\vault\custom.db" is used unchanged.
        this.DatabasePath = Directory.Exists(this.directoryOrRepoPath)
            ? Path.Combine(this.directoryOrRepoPath, "VaultDatabase.sqlite")
            : this.directoryOrRepoPath;

        // Runs before the existence check, so a legacy file renamed to the active name is opened
        // instead of a new empty file being created.
        this.MoveLegacyDatabaseFile(this.DatabasePath);

        if (!File.Exists(this.DatabasePath))
        {
            // Close releases the handle at once so SQLite can open the empty file afterwards.
            File.Create(this.DatabasePath).Close();
        }
    }

    /// <summary>
    /// Null when the protector has no active master key.
    /// </summary>
    public string? GetActiveMasterKeyThumbprint() => this.protector.GetActiveMasterKey()?.Thumbprint;

    public virtual void Touch()
    {
        // Reads the schema version and discards it; the only effect is a round trip to the
        // database through the base helper.
        this.ExecuteScalar<int>("PRAGMA schema_version;");
    }

    protected override void OnAfterInitialize(SQLiteTransaction tx)
    {
        // Loads every MasterKey row within the initialization transaction and hands the list, plus
        // the AllowNoMasterKeys flag, to the protector.
        this.protector.UseMasterKeys(this.LoadMasterKeys(tx), AllowNoMasterKeys);
    }

    private List<DpapiProtectedKek> LoadMasterKeys(SQLiteTransaction tx)
    {
        // Every row of MasterKey is mapped by ReadMasterKeys into DPAPI-wrapped KEK objects.
        return this.ExecuteQueryInTransaction<DpapiProtectedKek>("SELECT * FROM MasterKey", tx, this.ReadMasterKeys);
    }

    // Export the Active Master Key as a portable, password-protected data structure
    // This can later be imported to this or another vault
    public ExportedKeyEncryptionKey ExportActiveMasterKey(string password)
    {
        // Export produces the password-protected form; if there is no active key, or Export
        // returns null, an InvalidOperationException is thrown.
        var kekOrNull = this.protector.GetActiveMasterKey();
        var kek = kekOrNull?.Export(password);

        return kek ?? throw new InvalidOperationException("No active encyrption key could be found.");
    }

    // Import a KEK to a vault by exported KEK and import password
    public string ImportMasterKey(ExportedKeyEncryptionKey key, string password)
    {
        // Import runs before the transaction opens, so if it throws, the database is not touched.
        var kek = KeyEncryptionKey.Import(key, password);

        return this.WrapInTransaction(tx =>
        {
            // The insert ignores a duplicate thumbprint but still returns the CKI, so an
            // already-present key is added to the protector's cache again and its thumbprint is
            // returned.
            var id = this.InsertMasterKey(tx, kek);
            if (id != null)
            {
                this.protector.AddMasterKeyCacheEntry(kek);
            }

            return kek.Thumbprint;
        });
    }

    protected CredentialRecord? LoadRecord(string recordId, string usageId, VaultProtectionScope dataProtectionScope)
    {
        // Rows that fail to decrypt are dropped by ReadCredentialRecords, so a null result means
        // the record is missing, blank or could not be unprotected.
        var results = this.ExecuteQuery<CredentialRecord>(
                        "SELECT * FROM Credentials WHERE Id = @Id AND Usage = @Usage AND Scope = @Scope",
                        ReadCredentialRecords,

                        new SQLiteParameter("@Id", recordId),
                        new SQLiteParameter("@Usage", usageId),
                        new SQLiteParameter("@Scope", this.protector.GetScopeId(dataProtectionScope)));
        if (results == null)
        {
            return null;
        }

        return results.FirstOrDefault();
    }

    protected CredentialRecord[]? ListRecords(string usageId, VaultProtectionScope dataProtectionScope)
    {
        // Returns every record in the given usage and scope that decrypts; null only if
        // ExecuteQuery returns null.
        return this.ExecuteQuery<CredentialRecord>(
                        "SELECT * FROM Credentials WHERE Usage = @Usage AND Scope = @Scope",
                        ReadCredentialRecords,

                        new SQLiteParameter("@Usage", usageId),
                        new SQLiteParameter("@Scope", this.protector.GetScopeId(dataProtectionScope)))?.ToArray();
    }


    /// <summary>
    /// Lists all credential records in the given usage and scope whose IDs start with a specified prefix.
    /// </summary>
    /// <param name="idPrefix"></param>
    /// <param name="usageId"></param>
    /// <param name="dataProtectionScope"></param>
    /// <returns></returns>
    protected CredentialRecord[]? ListRecordsStartingWith(string idPrefix, string usageId, VaultProtectionScope dataProtectionScope)
    {
        // Escape SQL LIKE wildcards
        idPrefix = idPrefix.Replace("^", "^^").Replace("_", "^_").Replace("%", "^%");

        // The caret is doubled first so that the carets added for _ and % are not escaped again;
        // e.g. "a_b%" becomes "a^_b^%", and the search pattern becomes "a^_b^%%".
        return this.ExecuteQuery<CredentialRecord>(
                        "SELECT * FROM Credentials WHERE Usage = @Usage AND Id LIKE @IdPrefixSearch ESCAPE '^' AND Scope = @Scope",
                        ReadCredentialRecords,

                        new SQLiteParameter("@Usage", usageId),
                        new SQLiteParameter("@IdPrefixSearch", $"{idPrefix}%"),
                        new SQLiteParameter("@Scope", this.protector.GetScopeId(dataProtectionScope)))?.ToArray();
    }

    protected void SaveRecord(CredentialRecord record, string usageId, VaultProtectionScope dataProtectionScope)
    {
        // A null record or a null Id is ignored without error.
        if (record?.Id == null)
        {
            return;
        }

        // An empty secret means "no value": the stored record is deleted instead of an empty
        // ciphertext being written.
        if (string.IsNullOrEmpty(record?.Secret))
        {
            this.DeleteRecord(record.Id, usageId, dataProtectionScope);
            return;
        }

        // The protector returns the ciphertext, the encrypted entropy container, the KEK
        // thumbprint and the wrapped data key, which all go into the same row.
        var protectedData = this.protector.Protect(record.Secret, dataProtectionScope);

        // Does not change the "Creation"/Insertion date, only the "Last access" date
        this.ExecuteScalar<int>(
                        "INSERT OR REPLACE INTO Credentials (Id, Usage, Entropy, LastUsed, Value, Scope, KekThumbprint, DEK) VALUES (@Id, @Usage, @EntropyContainer, @LastUsed, @ProtectedValue, @Scope, @KekThumbprint, @DEK)",

                        new SQLiteParameter("@Id", record.Id),
                        new SQLiteParameter("@Usage", usageId),
                        new SQLiteParameter("@EntropyContainer", protectedData.EncryptedEntropyContainerSerialized),
                        new SQLiteParameter("@LastUsed", record.LastUsed?.ToUnixTimestampMilliseconds()),
                        new SQLiteParameter("@ProtectedValue", protectedData.Cyphertext),
                        new SQLiteParameter("@Scope", this.protector.GetScopeId(dataProtectionScope)),
                        new SQLiteParameter("@KekThumbprint", protectedData.KekThumbprint),
                        new SQLiteParameter("@DEK", protectedData.EncryptedDekBase64));
    }

    protected void DeleteRecord(string recordId, string usageId, VaultProtectionScope dataProtectionScope)
    {
        // Matches the same Id, usage and scope id triple that LoadRecord uses.
        this.ExecuteScalar<int>(
                        "DELETE FROM Credentials WHERE Id = @Id AND Usage = @Usage AND Scope = @Scope",
                        new SQLiteParameter("@Id", recordId),
                        new SQLiteParameter("@Usage", usageId),
                        new SQLiteParameter("@Scope", this.protector.GetScopeId(dataProtectionScope)));
    }

    /// <summary>  Deletes all credential records in the given usage whose IDs start with a specified prefix.  </summary>
    /// <param name="idPrefix">The prefix that the IDs of the records to be deleted must start with.</param>
    /// <param name="usageId">The usage of the records to be deleted.</param>
    protected int DeleteRecordsStartingWith(string idPrefix, string usageId)
    {
        // Escape SQL LIKE wildcards
        idPrefix = idPrefix.Replace("^", "^^").Replace("_", "^_").Replace("%", "^%");

        // Unlike the list method, this filter has no scope, so matching records in every scope are
        // deleted; the prefix is escaped in the same way.
        return this.ExecuteScalar<int>(
                        "DELETE FROM Credentials WHERE Usage = @Usage AND Id LIKE @IdPrefixSearch ESCAPE '^'",
                        new SQLiteParameter("@Usage", usageId),
                        new SQLiteParameter("@IdPrefixSearch", $"{idPrefix}%"));
    }

    protected int UpdateRecordLastUsed(string id, string usageId, DateTime? lastUsed, VaultProtectionScope scope)
    {
        // A null lastUsed writes NULL to the column; otherwise the value is stored as Unix
        // milliseconds, as in SaveRecord.
        return this.ExecuteScalar<int>(
            "UPDATE Credentials SET LastUsed = @LastUsed WHERE Id = @Id AND Usage = @Usage AND Scope = @Scope",
            new SQLiteParameter("@Id", id),
            new SQLiteParameter("@Usage", usageId),
            new SQLiteParameter("@Scope", this.protector.GetScopeId(scope)),
            new SQLiteParameter("@LastUsed", lastUsed?.ToUnixTimestampMilliseconds()));
    }

    /// <summary>
    /// Reads every row and decrypts each one through the protector. Rows with a blank value, a null
    /// result from Unprotect, or a CryptographicException are left out of the list; any other
    /// exception propagates to the caller.
    /// </summary>
    private List<CredentialRecord> ReadCredentialRecords(SQLiteDataReader reader)
    {
        var list = new List<CredentialRecord>();
        while (reader.Read())
        {
            var id = reader[nameof(CredentialRecord.Id)]?.ToString();
            var protectedValue = reader[CredentialColumnNames.Value]?.ToString();
            var entropy = reader["Entropy"]?.ToString();

            // The stored scope id is turned back into a VaultProtectionScope so that decryption
            // uses the scope the row was saved under.
            var scope = this.protector.ParseScopeId(reader["Scope"]?.ToString());
            var kekThumbprint = reader["KekThumbprint"]?.ToString();
            var dek = reader["DEK"]?.ToString();

            // Empty string means no value is set to this credential (i.e. the 0-length cypher text is an empty string)
            if (!string.IsNullOrWhiteSpace(protectedValue))
            {
                DateTime? dtLastUsed = null;
                // LastUsed is read only when the query returns that column and the value is stored
                // as an integer; otherwise it stays null.
                if (HasColumn(reader, nameof(CredentialRecord.LastUsed)))
                {
                    if (reader[nameof(CredentialRecord.LastUsed)] is long ts)
                    {
                        dtLastUsed = ts.FromUnixTimestampMilliseconds();
                    }
                }

                try
                {
                    var value = this.protector.Unprotect(protectedValue, dek, entropy, kekThumbprint, scope);
                    if (value == null)
                    {
                        Loggers.Persistence.Warning("Credential Vault: Could not unprotect {CredentialId} in scope {Scope}", id, scope);
                        continue;
                    }

                    list.Add(new CredentialRecord() { Id = id, Secret = value, LastUsed = dtLastUsed });
                }
                catch (CryptographicException) { } // Otherwise just means there's no password for this space
            }
        }
        return list;
    }
    /// <summary>
    /// Wraps the KEK with DPAPI under KeyProtection and inserts it with KeyType "Dpapi" and
    /// Unix-millisecond timestamps: KeyCreatedAt comes from the key's metadata and InsertedAt is
    /// the current UTC time. A row with the same Thumbprint makes the insert a silent no-op, yet
    /// the new CKI is still returned.
    /// </summary>
    private string? InsertMasterKey(SQLiteTransaction tx, KeyEncryptionKey kek)
    {
        var protectedKek = DpapiProtectedKek.FromKey(kek, this.KeyProtection);

        using var cmdInsert = new SQLiteCommand(
            $@"INSERT INTO {MasterKeyColumnNames.TableName} ({MasterKeyColumnNames.CipherKeyId}, {MasterKeyColumnNames.Thumbprint}, {MasterKeyColumnNames.KeyData}, {MasterKeyColumnNames.KeyEntropy}, {MasterKeyColumnNames.KeyType}, {MasterKeyColumnNames.InsertedAt}, {MasterKeyColumnNames.KeyCreatedAt}, {MasterKeyColumnNames.CreatedBy}, {MasterKeyColumnNames.Source})
                VALUES (@id, @thumbprint, @key, @entropy, @keyType, @inserted, @created, @createdBy, @source)
                ON CONFLICT({MasterKeyColumnNames.Thumbprint}) DO NOTHING",
            tx.Connection, tx);

        cmdInsert.Parameters.Add(new SQLiteParameter("@id", protectedKek.CKI));
        cmdInsert.Parameters.Add(new SQLiteParameter("@thumbprint", protectedKek.Thumbprint));
        cmdInsert.Parameters.Add(new SQLiteParameter("@key", protectedKek.Payload));
        cmdInsert.Parameters.Add(new SQLiteParameter("@entropy", protectedKek.EncryptedEntropy));
        cmdInsert.Parameters.Add(new SQLiteParameter("@keyType", "Dpapi"));
        cmdInsert.Parameters.Add(new SQLiteParameter("@created", kek.Metadata.CreatedAt.ToUnixTimestampMilliseconds()));
        cmdInsert.Parameters.Add(new SQLiteParameter("@inserted", DateTime.UtcNow.ToUnixTimestampMilliseconds()));
        cmdInsert.Parameters.Add(new SQLiteParameter("@createdBy", kek.Metadata.CreatedBy));
        cmdInsert.Parameters.Add(new SQLiteParameter("@source", kek.Metadata.Source));

        cmdInsert.ExecuteNonQuery();
        return protectedKek.CKI;
    }

    /// <summary>
    /// Migrate the Vault Database to the latest database version
    /// </summary>
    private void RunMigrations(SQLiteTransaction tx)
    {
        // Add exclusive access lock for the database
        // Used to prevent mid-migration accesses from other processes (e.g. system-wide servers)
        var helper = new SqliteExclusiveAccessHelper(this.DatabasePath, TimeSpan.FromSeconds(15));

        // The exclusive access helper is taken for 15 seconds and is released in the finally block
        // whether the steps succeed or throw.
        try
        {
            foreach (var step in Migrations)
            {
                var version = step.Version;

                // Each step checks _Migrations on its own, so steps already applied are skipped
                // and only the missing ones run.
                var already = this.ExecuteScalarInTransaction<int>(
                    @"SELECT COUNT(*) FROM _Migrations WHERE Version = @Version",
                    tx,
                    new SQLiteParameter("@Version", version)
                );

                if (already > 0)
                {
                    continue;
                }

                // Raised only when an unapplied step is found; a fully migrated database opens
                // normally even with migrations disabled.
                if (DisallowMigrations)
                {
                    throw new InvalidOperationException("Vault database requires migration but migrations are disabled.");
                }

                try
                {
                    step.Migrate(tx, this);

                    // InstalledAt records the product version string, not a time; INSERT OR IGNORE
                    // makes recording an existing version harmless.
                    this.ExecuteScalarInTransaction<int>(
                        @"INSERT OR IGNORE INTO _Migrations (Version, InstalledAt)
                          VALUES (@Version, @InstalledAt)",
                        tx,
                        new SQLiteParameter("@Version", version),
                        new SQLiteParameter("@InstalledAt", ContractsUtil.GetVersion().ToString())
                    );
                }
                catch (Exception ex)
                {
                    Loggers.Persistence.Error(ex, "Vault database migration error. Could not update vault database migrations. Migration: {Migration}", version);
                    // Rethrowing stops the loop, so later steps are not attempted and the failed
                    // version is not recorded.
                    throw;
                }
            }
        }
        finally
        {
            helper.Dispose();
        }
    }
}
