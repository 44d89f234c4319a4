/*
 * Defines the per-space capsule SQLite schema and the helpers that act on it. CreateSchema creates
 * three tables inside the caller's transaction: capsules keyed by connector and user, mutable
 * states keyed by user, connector, static type id and dynamic id, and a migration history.
 * ExecuteMigrations reads and writes that history table, so it depends on the schema already
 * existing. It runs each listed migration at most once, under an exclusive-access helper and in
 * the same transaction. ReadCapsuleRecords lazily turns reader rows into capsule records.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using Morph.CSContracts.Database;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Capsules;

internal static class CapsuleMapping
{
    /// <summary>
    /// A migration's id is its de-duplication key in MigrationHistory; Apply receives the open
    /// transaction so its changes commit or roll back with the history insert.
    /// </summary>
    private class Migration
    {
        public string? MigrationId { get; set; }
        public Action<SQLiteTransaction, CapsuleRepository>? Apply { get; set; }
    }
    /// <summary>
    /// The array is empty, so ExecuteMigrations still takes exclusive access but its loop runs zero
    /// times.
    /// </summary>
    private static readonly Migration[] Migrations =
    {
        // No post-bootstrap migrations yet.
    };
    /// <summary>
    /// These names match the CredentialCapsule columns created in CreateSchema; ReadCapsuleRecords
    /// looks columns up with the same text as literals.
    /// </summary>
    public static class CapsuleColumnNames
    {
        public const string ConnectorId = "ConnectorId";
        public const string UserAccountId = "UserAccountId";
        public const string CapsuleSchemaVersion = "CapsuleSchemaVersion";
        public const string AuthShapeFingerprint = "AuthShapeFingerprint";
        public const string EncryptedPayload = "EncryptedPayload";
        public const string RowVersion = "RowVersion";
        public const string CreatedUtc = "CreatedUtc";
        public const string UpdatedUtc = "UpdatedUtc";
    }
    public const string CapsuleTableName = "CredentialCapsule";
    public const string CapsuleMutableStateTableName = "CapsuleMutableState";
    /// <summary>
    /// Holds exclusive access to the database file for up to 15 seconds across the whole loop. Each
    /// migration is skipped if its id is already recorded; otherwise it is applied and then
    /// recorded with the program version. Any exception is logged and rethrown, so later migrations
    /// are not tried and the caller's transaction decides whether anything is kept.
    /// </summary>
    internal static void ExecuteMigrations(SQLiteTransaction tx, CapsuleRepository repository)
    {
        using (new SqliteExclusiveAccessHelper(repository.DatabasePath, TimeSpan.FromSeconds(15)))
        {
            foreach (Migration m in Migrations)
            {
                try
                {
                    Loggers.WebConsole.Information("Applying Capsule migration {migrationId}", m.MigrationId);
                    int count = repository.ExecuteScalarInTransaction<int>(
                        "SELECT COUNT(*) FROM MigrationHistory WHERE MigrationId = @MigrationId",
                        tx,
                        new SQLiteParameter("@MigrationId", m.MigrationId));
                    // A recorded id means the migration already ran against this file, which makes
                    // reruns at startup harmless.
                    if (count > 0)
                    {
                        continue;
                    }
                    m.Apply!(tx, repository);
                    // The changes() result is only read to finish the statement and is not used.
                    repository.ExecuteScalarInTransaction<int>(
                        @"INSERT OR REPLACE INTO MigrationHistory (MigrationId, ProgramVersion)
                              VALUES (@MigrationId, @ProgramVersion);
                              select changes();",
                        tx,
                        new SQLiteParameter("@MigrationId", m.MigrationId),
                        new SQLiteParameter("@ProgramVersion", ContractsUtil.GetVersion().ToString()));
                    Loggers.WebConsole.Information("Capsule migration {migrationId} applied", m.MigrationId);
                }
                catch (Exception ex)
                {
                    Loggers.WebConsole.Error(ex, "Capsule migration {MigrationMigrationId} failed", m.MigrationId);
                    throw;
                }
            }
        }
    }
    /// <summary>
    /// Every statement uses IF NOT EXISTS, so repeated calls are harmless, but an existing table
    /// with other columns is left as it is. The primary keys allow one capsule per connector and
    /// user, and one mutable-state row per user, connector, static type id and dynamic id. All
    /// columns are NOT NULL.
    /// </summary>
    public static void CreateSchema(SQLiteTransaction tx)
    {
        using (SQLiteCommand cmd = new SQLiteCommand(
            @"CREATE TABLE IF NOT EXISTS CredentialCapsule (
                            ConnectorId          NVARCHAR NOT NULL,
                            UserAccountId        NVARCHAR NOT NULL,
                            CapsuleSchemaVersion NVARCHAR NOT NULL,
                            AuthShapeFingerprint NVARCHAR NOT NULL,
                            EncryptedPayload     BLOB     NOT NULL,
                            RowVersion           INTEGER  NOT NULL,
                            CreatedUtc           NVARCHAR NOT NULL,
                            UpdatedUtc           NVARCHAR NOT NULL,
                            PRIMARY KEY (ConnectorId, UserAccountId))",
            tx.Connection,
            tx))
        {
            cmd.ExecuteNonQuery();
        }
        // One command carries two CREATE INDEX statements, giving indexes for queries that filter
        // on ConnectorId or on UserAccountId alone.
        using (SQLiteCommand cmd = new SQLiteCommand(
            "CREATE INDEX IF NOT EXISTS CredentialCapsule_ConnectorId_Index ON CredentialCapsule (ConnectorId);" +
            "CREATE INDEX IF NOT EXISTS CredentialCapsule_UserAccountId_Index ON CredentialCapsule (UserAccountId);",
            tx.Connection,
            tx))
        {
            cmd.ExecuteNonQuery();
        }
        using (SQLiteCommand cmd = new SQLiteCommand(
            @"CREATE TABLE IF NOT EXISTS CapsuleMutableState (
                            UserAccountId  NVARCHAR NOT NULL,
                            ConnectorId    NVARCHAR NOT NULL,
                            StaticTypeId   NVARCHAR NOT NULL,
                            DynamicId      NVARCHAR NOT NULL,
                            EncryptedValue BLOB     NOT NULL,
                            RowVersion     INTEGER  NOT NULL,
                            CreatedUtc     NVARCHAR NOT NULL,
                            UpdatedUtc     NVARCHAR NOT NULL,
                            PRIMARY KEY (UserAccountId, ConnectorId, StaticTypeId, DynamicId))",
            tx.Connection,
            tx))
        {
            cmd.ExecuteNonQuery();
        }
        using (SQLiteCommand cmd = new SQLiteCommand(
            "CREATE INDEX IF NOT EXISTS CapsuleMutableState_ConnectorId_Index ON CapsuleMutableState (ConnectorId);" +
            "CREATE INDEX IF NOT EXISTS CapsuleMutableState_UserAccountId_Index ON CapsuleMutableState (UserAccountId);",
            tx.Connection,
            tx))
        {
            cmd.ExecuteNonQuery();
        }
        using (SQLiteCommand cmd = new SQLiteCommand(
           @"CREATE TABLE IF NOT EXISTS MigrationHistory (
                            MigrationId NVARCHAR NOT NULL,
                            ProgramVersion NVARCHAR NOT NULL,
                            PRIMARY KEY (MigrationId))",
           tx.Connection,
           tx))
        {
            cmd.ExecuteNonQuery();
        }
    }
    /// <summary>
    /// Iterator: rows are read only as the caller enumerates, so the reader must stay open until
    /// enumeration ends. A malformed ConnectorId or date text throws during enumeration. A
    /// non-byte-array payload becomes an empty array. Dates keep the kind recorded in their text,
    /// so a trailing Z parses as Utc.
    /// </summary>
    internal static IEnumerable<CredentialCapsuleRecord> ReadCapsuleRecords(SQLiteDataReader reader)
    {
        while (reader.Read())
        {
            CredentialCapsuleRecord rec = new CredentialCapsuleRecord
            {
                ConnectorId = Guid.Parse(reader["ConnectorId"].ToString()!),
                UserAccountId = reader["UserAccountId"].ToString()!,
                CapsuleSchemaVersion = reader["CapsuleSchemaVersion"].ToString()!,
                AuthShapeFingerprint = reader["AuthShapeFingerprint"].ToString()!,
                EncryptedPayload = reader["EncryptedPayload"] as byte[] ?? Array.Empty<byte>(),
                RowVersion = Convert.ToInt64(reader["RowVersion"]),
                CreatedUtc = DateTime.Parse(reader["CreatedUtc"].ToString()!, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                UpdatedUtc = DateTime.Parse(reader["UpdatedUtc"].ToString()!, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
            };
            yield return rec;
        }
    }
}
