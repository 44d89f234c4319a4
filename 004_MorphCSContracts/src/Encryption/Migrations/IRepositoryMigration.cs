/*
 * Upgrades a SQLite repository file one schema step at a time. There is one class per step from
 * version 1 to 5, and each reports its source and target version, read barrier and required
 * capabilities through the same interface. The 1→2, 2→3 and 4→5 steps hold an exclusive-access
 * helper for the whole run. They do their writes in one serializable transaction, which ends by
 * writing the new number to the DataConnectorVersion key in _Metadata and rolls back and rethrows
 * on any failure. The 1→2 and 4→5 steps read every _DataConnectors row into a list before updating
 * rows from it. The 4→5 step also unlocks the stored read and write keys before changing anything,
 * backs up the file and re-encrypts each connector into a new CUX column.
 */
using System;

namespace Morph.CSContracts.Encryption.Migrations
{
    /// <summary>
    /// Migrates the repository from schema version 1 to 2.
    /// </summary>
    public sealed class RepositoryMigration_1_to_2 : Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration
    {
        /// <summary>
        /// Wait limit handed to the exclusive-access helper in Migrate.
        /// </summary>
        private readonly TimeSpan lockTimeout = TimeSpan.FromSeconds (15);

        // --- IRepositoryMigration --------------------------------------
        public int FromVersion { get { return 1; } }
        public int ToVersion   { get { return 2; } }
        /// <summary>
        /// Hard read barrier, as for the 2→3 and 3→4 steps; only the 4→5 step reports Soft.
        /// </summary>
        public Morph.CSContracts.Encryption.Migrations.Orchestration.ReadBarrier Barrier { get { return Morph.CSContracts.Encryption.Migrations.Orchestration.ReadBarrier.Hard; } }

        public Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationCapabilities RequiredCapabilities {
            // Needs only database access and no crypto paths, since the v1 XDC is parsed directly
            // as XML text.
            get { return Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationCapabilities.Db; }
        }

        public void Migrate (Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationContext ctx) {
            // The using blocks dispose in reverse order, so the connection closes before the guard
            // is released; the guard spans the whole read, convert and write run.
            using (var guard = new Morph.CSContracts.Database.SqliteExclusiveAccessHelper (ctx.ConnectionString, this.lockTimeout))
            using (var connV2 = new System.Data.SQLite.SQLiteConnection (ctx.ConnectionString)) {
                connV2.Open();

                // Every read, every update and the version stamp commit or roll back together, so
                // a failure leaves the file at version 1 and the step can run again.
                using (var txV2 = connV2.BeginTransaction (System.Data.IsolationLevel.Serializable)) {
                    try {
                        // Converted rows are buffered so the reader is finished before any UPDATE
                        // runs on the same connection and transaction.
                        var payloads = new System.Collections.Generic.List<ConversionResult>();

                        // Read every stored XDC and run it through the
                        // DataConnectorConverter.
                        using (var cmd = new System.Data.SQLite.SQLiteCommand (@"SELECT ID, NAME, XDC FROM `_DataConnectors`", connV2, txV2))
                        using (var rdr = cmd.ExecuteReader()) {
                            while (rdr.Read()) {
                                // ID is read as an object and turned into a string. A DBNull gives
                                // an empty string and a null gives null, and both make the next
                                // check throw.
                                var id = rdr["ID"]?.ToString();
                                var name = rdr["NAME"] as string ?? string.Empty;
                                var currentXdc = rdr["XDC"] as string ?? string.Empty;
                                if (string.IsNullOrWhiteSpace (id))
                                    throw new Exception ("Repository migration v1 -> v2 found a data connector row with no ID.");
                                // Rows with an empty or blank XDC get no entry in the list, so the
                                // update loop neither rewrites nor stamps them.
                                if (string.IsNullOrWhiteSpace (currentXdc)) continue;

                                // Malformed XML throws here, which aborts and rolls back the whole
                                // step.
                                var converted = System.Xml.Linq.XDocument.Parse (currentXdc);
                                var warnings     = new System.Collections.Generic.List<string>();
                                // Converts the document from version 1 to 2; the warnings list is
                                // local to this row and is dropped afterwards.
                                var handled      = Morph.Converters.DataConnector.DataConnectorConverter.Convert (converted, this.FromVersion, this.ToVersion, warnings);
                                var rewrittenXdc = handled.ToString();

                                // The stored name comes from the NAME attribute on the converted
                                // root element. When that is blank, the row's existing NAME column
                                // is kept; for example, a missing attribute and a column value of
                                // 'Sales' gives 'Sales'.
                                var rootName = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue (handled.Root, "NAME", true, false);
                                if (string.IsNullOrWhiteSpace (rootName)) rootName = name;

                                payloads.Add (new ConversionResult (id, rootName, rewrittenXdc));
                            }
                        }

                        // Computed once, so every row rewritten in this step gets the same
                        // LAST_UPDATE value; only Item1 of the returned tuple is stored.
                        var canonicalV2Utc = Morph.CSContracts.DataConnectors.DataConnectorRepository.Schema_v1_v2_Now (System.DateTime.UtcNow).Item1;

                        // Stamp every data-connector row with the converted
                        // XDC, its name, the program version, the user and
                        // the update time.
                        foreach (var p in payloads) {
                            using (var cmd = new System.Data.SQLite.SQLiteCommand (@"UPDATE `_DataConnectors` SET XDC = @xdc, NAME = @name, LAST_UPDATE = @lastUpdate, STAMP_PROGRAM_VERSION = @stampVersion WHERE ID = @id", connV2, txV2)) {
                                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@id",           p.id));
                                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@name",         p.newName));
                                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@xdc",          p.convertedXml));
                                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@stampVersion", Morph.CSContracts.Util.ContractsUtil.GetProjectVersion()));
                                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@stampUser",    System.Environment.UserName));
                                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@lastUpdate",   canonicalV2Utc));
                                // Zero affected rows means the ID read earlier no longer matches a
                                // row. Throwing sends control to the catch, which rolls back every
                                // change.
                                if (cmd.ExecuteNonQuery() < 1)
                                    throw new Exception ("Repository migration v1 -> v2 could not stamp data connector '" + p.id + "'.");
                            }
                        }

                        // Stamp the file schema version last.
                        UpdateMetadata ("DataConnectorVersion", this.ToVersion.ToString(), txV2);
                        // Nothing is persisted before this commit, which runs only after every row
                        // and the version key are written.
                        txV2.Commit();
                    }
                    catch (System.Exception) {
                        // Rolls back, then rethrows so the caller still sees the original
                        // exception.
                        txV2.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Updates an existing _Metadata row by KEY inside the caller's transaction. It inserts
        /// nothing, so a missing key leaves the table unchanged without an error. Callers ignore
        /// the returned value.
        /// </summary>
        private static object? UpdateMetadata (string key, string value, System.Data.SQLite.SQLiteTransaction tx) {
            using (var cmd = new System.Data.SQLite.SQLiteCommand (@"UPDATE `_Metadata` SET VALUE = @val WHERE KEY = @key", tx.Connection, tx)) {
                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@key", key));
                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@val", value));
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Carries one converted row from the read loop to the update loop: the ID as read, the
        /// name to store and the rewritten XDC.
        /// </summary>
        private readonly struct ConversionResult {
            public readonly string id;
            public readonly string newName;
            public readonly string convertedXml;

            public ConversionResult (string id, string newName, string convertedXml) {
                this.id           = id;
                this.newName      = newName;
                this.convertedXml = convertedXml;
            }
        }
    }

    /// <summary>
    /// Adds the _UpdateStamps table with one seeded row and moves the version key to 3;
    /// _DataConnectors is not touched.
    /// </summary>
    public sealed class RepositoryMigration_2_to_3 : Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration
    {
        private readonly TimeSpan lockTimeout = TimeSpan.FromSeconds (15);

        // --- IRepositoryMigration --------------------------------------
        public int FromVersion { get { return 2; } }
        public int ToVersion   { get { return 3; } }
        public Morph.CSContracts.Encryption.Migrations.Orchestration.ReadBarrier Barrier { get { return Morph.CSContracts.Encryption.Migrations.Orchestration.ReadBarrier.Hard; } }

        public Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationCapabilities RequiredCapabilities {
            get { return Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationCapabilities.Db; }
        }

        public void Migrate (Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationContext ctx) {
            using (var guard = new Morph.CSContracts.Database.SqliteExclusiveAccessHelper (ctx.ConnectionString, this.lockTimeout)) {
                using (var cx = new System.Data.SQLite.SQLiteConnection (ctx.ConnectionString)) {
                    cx.Open();
                    using (var tx = cx.BeginTransaction (System.Data.IsolationLevel.Serializable)) {
                        try {
                            // IF NOT EXISTS lets this statement succeed on a file where the table
                            // is already present.
                            using (var cmd = new System.Data.SQLite.SQLiteCommand (@"CREATE TABLE IF NOT EXISTS `_UpdateStamps` (`PROGRAM_VERSION` TEXT NOT NULL DEFAULT '0.0.0.0',`LAST_UPDATE` TEXT NOT NULL DEFAULT '')", cx, tx)) {
                                cmd.ExecuteNonQuery();
                            }
                            using (var cmd = new System.Data.SQLite.SQLiteCommand (@"INSERT OR IGNORE INTO `_UpdateStamps` (`PROGRAM_VERSION`,`LAST_UPDATE`) VALUES ('0.0.0.0', '')", cx, tx)) {
                                cmd.ExecuteNonQuery();
                            }
                            // The version key is written in the same transaction as the table
                            // creation, so a rollback leaves both as they were.
                            UpdateMetadata ("DataConnectorVersion", this.ToVersion.ToString(), tx);
                            tx.Commit();
                        }
                        catch (System.Exception) {
                            tx.Rollback();
                            throw;
                        }
                    }
                }
            }
        }

        private static object? UpdateMetadata (string key, string value, System.Data.SQLite.SQLiteTransaction tx) {
            using (var cmd = new System.Data.SQLite.SQLiteCommand (@"UPDATE `_Metadata` SET VALUE = @val WHERE KEY = @key", tx.Connection, tx)) {
                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@key", key));
                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@val", value));
                return cmd.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// Hands all work to RepositoryV4Migration, passing the connection string and the context's
    /// legacy crypto provider resolver. This class adds no lock, transaction or version check of
    /// its own.
    /// </summary>
    public sealed class RepositoryMigration_3_to_4 : Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration
    {
        // --- IRepositoryMigration --------------------------------------
        public int FromVersion { get { return 3; } }
        public int ToVersion   { get { return 4; } }
        public Morph.CSContracts.Encryption.Migrations.Orchestration.ReadBarrier Barrier { get { return Morph.CSContracts.Encryption.Migrations.Orchestration.ReadBarrier.Hard; } }

        public Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationCapabilities RequiredCapabilities {
            get { return Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationCapabilities.Db; }
        }

        public void Migrate (Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationContext ctx) {
            var migration = new RepositoryV4Migration();
            migration.MigrateUp (ctx.ConnectionString, ctx.LegacyCryptoProviderResolver);
        }
    }

    /// <summary>
    /// Re-encrypts every data connector into the new CUX column. The v4 ciphertext is read from the
    /// NAME column, and the read master key and write RSA key pair stored in _Metadata are used.
    /// </summary>
    public sealed class RepositoryMigration_4_to_5 : Morph.CSContracts.Encryption.Migrations.Orchestration.IRepositoryMigration
    {
        private readonly TimeSpan lockTimeout = TimeSpan.FromSeconds (15);

        // --- IRepositoryMigration --------------------------------------
        public int FromVersion { get { return 4; } }
        public int ToVersion   { get { return 5; } }
        /// <summary>
        /// Soft barrier, unlike the three earlier steps, which report Hard.
        /// </summary>
        public Morph.CSContracts.Encryption.Migrations.Orchestration.ReadBarrier Barrier { get { return Morph.CSContracts.Encryption.Migrations.Orchestration.ReadBarrier.Soft; } }

        public Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationCapabilities RequiredCapabilities {
            get {
                // Three flags combined: the step needs database access plus both crypto paths,
                // since it decrypts with the read key and encrypts with the read key and the write
                // private key.
                return Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationCapabilities.Db
                    |  Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationCapabilities.ReadCrypto
                    |  Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationCapabilities.WriteCrypto;
            }
        }

        public void Migrate (Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationContext ctx) {
            // The guard is held across both passes of MigrateCore.
            using (var guard = new Morph.CSContracts.Database.SqliteExclusiveAccessHelper (ctx.ConnectionString, this.lockTimeout)) {
                this.MigrateCore (ctx);
            }
        }

        /// <summary>
        /// Runs two passes on separate connections: a read-only check of version and keys, then the
        /// pass that alters and rewrites. It returns without throwing and without changes when the
        /// version key is not 4.
        /// </summary>
        private void MigrateCore (Morph.CSContracts.Encryption.Migrations.Orchestration.RepositoryMigrationContext ctx) {
            // First pass: confirm the file is sitting on v4 and that both
            // master keys unpack with the supplied passwords. Nothing in this
            // pass modifies the file.
            using (var conn = new System.Data.SQLite.SQLiteConnection (ctx.ConnectionString)) {
                conn.Open();

                // ReadCommitted is enough because this pass only reads; it commits with nothing
                // written.
                using (var tx = conn.BeginTransaction (System.Data.IsolationLevel.ReadCommitted)) {
                    // Not on version 4 (for example, key '5', missing or not a number): leave the
                    // file as is and return normally.
                    if (! this.ConnContainsDataConnectorVersion (tx)) return;

                    WriteAccessRsaCertificate? writePrivate;
                    WriteAccessRsaCertificate? writePublic;
                    // Both unpack calls throw on a wrong password or a missing metadata value, so
                    // a bad password stops the step here, before the CUX column is added.
                    UnpackWritePassword (tx, ctx.WritePasswordHash, out writePrivate, out writePublic);
                    UnpackReadPassword (tx, ctx.ReadPassword);
                    tx.Commit();
                }
            }

            // Second pass: add the CUX column, unpack the master keys, back
            // up the file and re-encrypt every data connector row.
            using (var cx = new System.Data.SQLite.SQLiteConnection (ctx.ConnectionString)) {
                cx.Open();

                // The ALTER runs outside the transaction, so it is not undone by the rollback
                // below. A second run on the same file skips it, because the column already
                // exists.
                using (var chk = new System.Data.SQLite.SQLiteCommand (@"SELECT COUNT(*) FROM pragma_table_info('_DataConnectors') WHERE name = 'CUX'", cx)) {
                    if (System.Convert.ToInt32 (chk.ExecuteScalar()) == 0) {
                        using (var ddl = new System.Data.SQLite.SQLiteCommand (@"ALTER TABLE `_DataConnectors` ADD COLUMN `CUX` TEXT NOT NULL DEFAULT ''", cx)) {
                            ddl.ExecuteNonQuery();
                        }
                    }
                }

                // The version is checked again inside this serializable transaction before any row
                // is changed.
                using (var tx = cx.BeginTransaction (System.Data.IsolationLevel.Serializable)) {
                    try {
                        // An early return here disposes the transaction uncommitted, so only the
                        // added column remains.
                        if (! this.ConnContainsDataConnectorVersion (tx)) return;

                        WriteAccessRsaCertificate? writePrivate;
                        WriteAccessRsaCertificate? writePublic;
                        // Keys are unpacked again because the first-pass results went out of scope
                        // with that block.
                        UnpackWritePassword (tx, ctx.WritePasswordHash, out writePrivate, out writePublic);
                        var readWrapper    = UnpackReadPassword (tx, ctx.ReadPassword);

                        // Backup only after both v4 master keys have peeled; a
                        // wrong-password unlock must not pile up stale .bak files.
                        var src = cx.FileName;
                        // The backup name is the database file name plus '-v4.bak' and 14
                        // local-time digits in yyyyMMddHHmmss form. Copying with overwrite off
                        // throws if that name already exists within the same second.
                        var dst = cx.FileName + @"-v4.bak" + System.DateTime.Now.ToString ("yyyyMMddHHmmss");
                        // The copy is a plain file operation and stays on disk even if the
                        // transaction later rolls back.
                        System.IO.File.Copy (src, dst, false);

                        var pending = new System.Collections.Generic.List<ConversionResult>();
                        using (var cmd = new System.Data.SQLite.SQLiteCommand (@"SELECT ID, CUX, NAME FROM `_DataConnectors`", cx, tx)) {
                            using (var rdr = cmd.ExecuteReader()) {
                                while (rdr.Read()) {
                                    // A null or non-string ID throws and aborts the step.
                                    var id    = rdr["ID"]  as string
                                                ?? throw new Exception ("Found a data connector with no ID in repository v4 -> v5 migration.");
                                    // This throws if ID is not a GUID string, which aborts and
                                    // rolls back the migration.
                                    var idGuid = System.Guid.Parse (id);

                                    // In v4 the encrypted XDC is read from the NAME column.
                                    var cypherText = rdr["NAME"] as string;
                                    if (cypherText is null)
                                        throw new Exception ("Repository v4 -> v5 migration failed while converting data connector '" + id + "': cipher text is null.");
                                    // Strings shorter than 3 characters are rejected before any
                                    // Base64 decoding.
                                    if (cypherText.Length < 3)
                                        throw new Exception ("Repository v4 -> v5 migration failed while converting data connector '" + id + "': cipher text is invalid.");

                                    var plainText = UnpackCipherText (cypherText, readWrapper, writePublic);
                                    // The decrypted text must parse as XML with a root element;
                                    // otherwise the step aborts.
                                    if (! IsWellFormedXml (plainText))
                                        throw new Exception ("Repository v4 -> v5 migration failed while converting data connector '" + id + "': cipher text is malformed.");

                                    // Yields a connector of the type named by the root element.
                                    // When the type is unknown or reading fails, it yields an
                                    // UnknownDataConnector holding the decrypted text.
                                    var connector = this.DeserializeDataConnector (plainText, id, idGuid);
                                    if (connector is null) continue;

                                    var xdc = SerializeDataConnector (connector);
                                    pending.Add (new ConversionResult (idGuid, xdc));
                                }
                            }
                        }

                        foreach (var item in pending) {
                            var ci     = item;
                            // Encrypts with the read master key and the write private key,
                            // producing the value stored in CUX.
                            var cipher = EncryptionService<IRepositoryEncryptionContainer>.EncryptConnectorWithCustomKeys (
                                ci.xdc, readWrapper, writePrivate);
                            // The timestamp is taken per row, so rows may differ in LAST_UPDATE,
                            // unlike the 1→2 step.
                            var now    = Morph.CSContracts.DataConnectors.DataConnectorRepository.Schema_v1_v2_Now (System.DateTime.UtcNow);

                            using (var cmd = new System.Data.SQLite.SQLiteCommand (@"UPDATE `_DataConnectors` SET CUX = @cux, LAST_UPDATE = @lastUpdate, STAMP_PROGRAM_VERSION = @stampVersion WHERE ID = @id", cx, tx)) {
                                // Guid.ToString() writes the lower-case hyphenated form. The WHERE
                                // clause therefore matches only IDs stored in that form; any other
                                // form updates no row and throws below.
                                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@id",              ci.id.ToString()));
                                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@cux",             cipher));
                                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@stampVersion",    Morph.CSContracts.Util.ContractsUtil.GetProjectVersion()));
                                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@lastUpdate",      now.Item1));
                                if (cmd.ExecuteNonQuery() < 1)
                                    throw new Exception ("Repository v4 -> v5 migration could not rewrite data connector '" + ci.id + "'.");
                            }
                        }

                        // Version key written last, inside the same transaction as the row
                        // rewrites.
                        UpdateMetadata ("DataConnectorVersion", this.ToVersion.ToString(), tx);
                        tx.Commit();
                    }
                    catch (System.Exception) {
                        tx.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the encrypted read master key container from _Metadata and opens it with the
        /// caller's read password, or with a built-in default when that password is null or blank.
        /// </summary>
        private static ReadAccessMasterKey? UnpackReadPassword (System.Data.SQLite.SQLiteTransaction tx, string? readPassword) {
            var str = ReadMetadataValue ("DataConnectorReadPassword", tx);
            if (string.IsNullOrWhiteSpace (str))
                throw new Exception ("Repository v4 -> v5 migration could not decode the read password field in _Metadata.");
            var pwd = string.IsNullOrWhiteSpace (readPassword) ? "<default-read-password>" : readPassword;
            return ReadAccessMasterKey.FromBase64EncryptedContainer (str, pwd);
        }

        /// <summary>
        /// Imports the write RSA private key, which must be present, and the public key, which may
        /// be missing. With no stored public key, writePublic stays null and UnpackCipherText skips
        /// signature checks.
        /// </summary>
        private static void UnpackWritePassword (System.Data.SQLite.SQLiteTransaction tx, string? writePasswordHash, out WriteAccessRsaCertificate? writePrivate, out WriteAccessRsaCertificate? writePublic) {
            writePrivate = null;
            writePublic  = null;
            var pCert = ReadMetadataValue ("DataConnectorPrivateKey", tx);
            if (string.IsNullOrWhiteSpace (pCert))
                throw new Exception ("Repository v4 -> v5 migration could not decode the private key field in _Metadata.");
            var pCertPublic = ReadMetadataValue ("DataConnectorPublicKey", tx);
            // A blank supplied hash is replaced by the hash of a built-in default password, so
            // ImportPrivate always receives a hashed value.
            var pWd = string.IsNullOrWhiteSpace (writePasswordHash) ? Morph.CSContracts.Util.StringUtil.GetPasswordHash ("<default-write-password>") : writePasswordHash;
            try {
                writePrivate = WriteAccessRsaCertificate.ImportPrivate (pCert, pWd);
            } catch (System.Security.Cryptography.CryptographicException e) {
                // Re-wrap with a message the caller can show to the user.
                throw new System.Security.Cryptography.CryptographicException (
                    "Unable to decode the repository's private key with the supplied write password. The value may be incorrect.", e);
            }
            writePublic  = string.IsNullOrWhiteSpace (pCertPublic) ? null : WriteAccessRsaCertificate.ImportPublic (pCertPublic);
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise the method decodes the Base64
        /// container, checks its type ID and, when a public key exists, its signature, then
        /// decrypts with the read key and returns UTF-8 text.
        /// </summary>
        private static string? UnpackCipherText (string cipherText, ReadAccessMasterKey? readWrapper, WriteAccessRsaCertificate? writePublic) {
            if (string.IsNullOrEmpty (cipherText)) return cipherText;

            var container = EncryptedContainer.FromBase64String (cipherText);
            if (! string.Equals (container.TypeID, "REPOSITORY_XDC", StringComparison.InvariantCulture))
                throw new Exception ("Read password container has wrong type ID.");
            // A null result from VerifySignature counts as a failed check.
            if (writePublic is not null && ! (container.VerifySignature (writePublic) ?? false))
                throw new System.Security.Cryptography.CryptographicException ("Container signature verification failed with supplied write certificate.");
            var plainTextBytes = readWrapper!.DecryptData (container);
            return System.Text.Encoding.UTF8.GetString (plainTextBytes);
        }

        /// <summary>
        /// True only when the stored version parses as an integer in [FromVersion, ToVersion),
        /// which is exactly 4 here. For example, '4' gives true, while '5', an empty string or 'x'
        /// give false.
        /// </summary>
        private bool ConnContainsDataConnectorVersion (System.Data.SQLite.SQLiteTransaction tx) {
            var s = ReadMetadataValue ("DataConnectorVersion", tx);
            int st;
            if (! int.TryParse (s, out st)) return false;
            return st >= this.FromVersion && st < this.ToVersion;
        }

        /// <summary>
        /// Returns the first VALUE for the key, or null when no row exists or the value is not a
        /// string.
        /// </summary>
        private static string? ReadMetadataValue (string key, System.Data.SQLite.SQLiteTransaction tx) {
            using (var cmd = new System.Data.SQLite.SQLiteCommand (@"SELECT VALUE FROM `_Metadata` WHERE KEY = @key LIMIT 1", tx.Connection, tx)) {
                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@key", key));
                return cmd.ExecuteScalar() as string;
            }
        }

        private static object? UpdateMetadata (string key, string value, System.Data.SQLite.SQLiteTransaction tx) {
            using (var cmd = new System.Data.SQLite.SQLiteCommand (@"UPDATE `_Metadata` SET VALUE = @val WHERE KEY = @key", tx.Connection, tx)) {
                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@key", key));
                cmd.Parameters.Add (new System.Data.SQLite.SQLiteParameter ("@val", value));
                return cmd.ExecuteScalar();
            }
        }

        private Morph.CSContracts.DataConnectors.DataConnectorBase? DeserializeDataConnector (
            string plainText, string id, System.Guid idGuid) {
            // Run the stored XDC through the DataConnectorConverter before
            // binding it to a connector.
            var converted = System.Xml.Linq.XDocument.Parse (plainText);
            var warnings  = new System.Collections.Generic.List<string>();
            // Upgrades the XML from 4 to 5 before it is bound to a connector.
            converted = Morph.Converters.DataConnector.DataConnectorConverter.Convert (converted, this.FromVersion, this.ToVersion, warnings);

            Morph.CSContracts.DataConnectors.DataConnectorBase? connector = null;
            var connName = converted.Root?.Name.ToString();
            connector = Morph.CSContracts.DataConnectors.DataConnectorBase.CanCreate (connName)
                ? Morph.CSContracts.DataConnectors.DataConnectorBase.Create (connName, idGuid)
                : new Morph.CSContracts.DataConnectors.UnknownDataConnector (id, plainText, idGuid);
            try {
                connector.Read (converted.Root);
            }
            catch {
                connector = null;
            }

            if (connector is null) {
                connector = new Morph.CSContracts.DataConnectors.UnknownDataConnector (id, plainText, idGuid);
            }
            return connector;
        }

        private static string SerializeDataConnector (Morph.CSContracts.DataConnectors.DataConnectorBase connector) {
            // Save is given the connector's runtime type name as the element name.
            var newXdc = connector.Save (connector.GetType().Name);
            return new System.Xml.Linq.XDocument (newXdc).ToString();
        }

        private static bool IsWellFormedXml (string xml) {
            // Parse errors are swallowed and reported as false.
            try   { return System.Xml.Linq.XDocument.Parse (xml).Root != null; }
            catch (System.Exception) { return false; }
        }

        /// <summary>
        /// Carries the parsed GUID and the re-serialized XDC from the read loop to the
        /// encrypt-and-update loop.
        /// </summary>
        private readonly struct ConversionResult {
            public readonly System.Guid    id;
            public readonly string xdc;

            public ConversionResult (System.Guid id, string xdc) {
                this.id  = id;
                this.xdc = xdc;
            }
        }
    }
}
