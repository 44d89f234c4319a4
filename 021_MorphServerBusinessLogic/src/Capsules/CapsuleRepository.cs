/*
 * Stores credential capsules per connector and user, and the keyed mutable-state blobs that go
 * with them, in one SQLite file, using the transaction helpers inherited from
 * SqliteRepositoryBase. Each public method puts its work inside WrapInTransaction and passes the
 * resulting tx to ExecuteQueryInTransaction or ExecuteScalarInTransaction, so a read that feeds a
 * write, as in Upsert, runs in the same transaction. Connector ids are written and matched as
 * "D"-format Guid strings, and null user ids or key parts become empty strings, so null and ""
 * address the same rows. OnCreateDatabaseFile sets DatabasePath, and GetConnectionString depends
 * on it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// The two tables share UserAccountId and ConnectorId columns, and foreign keys are switched off in
/// the connection string, so nothing cascades between them and the bulk deletes below clear each
/// table explicitly.
/// </summary>
public class CapsuleRepository : SqliteRepositoryBase
{
    /// <summary>
    /// Kept exactly as passed, possibly relative; it is made absolute only when
    /// OnCreateDatabaseFile runs, against the process's current directory at that moment.
    /// </summary>
    private string _databaseFilename;

    public CapsuleRepository(string databaseFilename)
    {
        _databaseFilename = databaseFilename;
    }

    /// <summary>
    /// Schema creation runs before the migrations, and both use the caller's transaction, so the
    /// migrations always follow the schema step inside the same tx.
    /// </summary>
    protected override void OnCreateSchema(SQLiteTransaction tx)
    {
        CapsuleMapping.CreateSchema(tx);
        CapsuleMapping.ExecuteMigrations(tx, this);
    }

    protected override void OnAfterInitialize(SQLiteTransaction tx)
    {
    }

    /// <summary>
    /// Sets DatabasePath and creates a zero-length file if none exists, which SQLite opens as an
    /// empty database; this must happen before connecting, because the connection string reads
    /// DatabasePath and uses FailIfMissing.
    /// </summary>
    protected override void OnCreateDatabaseFile()
    {
        DatabasePath = Path.GetFullPath(_databaseFilename);
        if (!File.Exists(DatabasePath))
            File.Create(DatabasePath).Close();
    }

    /// <summary>
    /// FailIfMissing makes opening fail instead of creating a new file, so a wrong or unset
    /// DatabasePath shows up as an error rather than as a fresh, empty database.
    /// </summary>
    public override string GetConnectionString()
    {
        var sb = new SQLiteConnectionStringBuilder
        {
            ForeignKeys = false,
            DataSource = FileSystemUtil.EscapeSqliteDatabasePath(DatabasePath),
            Version = 3,
            FailIfMissing = true
        };
        return sb.ConnectionString;
    }

    // ----- Capsule CRUD -----
    public CredentialCapsuleRecord? Get(Guid connectorId, string userAccountId)
    {
        return WrapInTransaction(tx => GetCore(tx, connectorId, userAccountId));
    }

    /// <summary>
    /// Shared by Get and Upsert so that Upsert can read the current row inside its own transaction;
    /// returns null when nothing matches and the first row the reader yields otherwise.
    /// </summary>
    private CredentialCapsuleRecord? GetCore(SQLiteTransaction tx, Guid connectorId, string userAccountId)
    {
        const string sql = @"SELECT * FROM CredentialCapsule
                   WHERE ConnectorId = @ConnectorId
                     AND UserAccountId = @UserAccountId";
        var rows = ExecuteQueryInTransaction(sql, tx, CapsuleMapping.ReadCapsuleRecords,
            new SQLiteParameter("@ConnectorId", connectorId.ToString("D")),
            new SQLiteParameter("@UserAccountId", userAccountId ?? string.Empty));
        return rows.Count > 0 ? rows[0] : null;
    }

    public CredentialCapsuleRecord Upsert(CredentialCapsuleRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        return WrapInTransaction(tx =>
        {
            // Reading the existing row first lets the rewrite keep CreatedUtc and raise
            // RowVersion: an existing row at version 4 is written back as 5, while a new pair
            // starts at 1 with CreatedUtc equal to UpdatedUtc.
            var existing = GetCore(tx, record.ConnectorId, record.UserAccountId);

            var now = DateTime.UtcNow;
            record.CreatedUtc = existing?.CreatedUtc ?? now;
            record.UpdatedUtc = now;
            record.RowVersion = (existing?.RowVersion ?? 0L) + 1L;

            // When a row conflicts on a unique key, REPLACE deletes it and inserts the full new
            // row, so every column, CreatedUtc included, has to be supplied; null strings and a
            // null payload are stored as empty values.
            const string sql = @"REPLACE INTO CredentialCapsule
                        (ConnectorId, UserAccountId, CapsuleSchemaVersion,
                         AuthShapeFingerprint, EncryptedPayload, RowVersion, CreatedUtc, UpdatedUtc)
                       VALUES
                        (@ConnectorId, @UserAccountId, @CapsuleSchemaVersion,
                         @AuthShapeFingerprint, @EncryptedPayload, @RowVersion, @CreatedUtc, @UpdatedUtc)";
            ExecuteScalarInTransaction<int>(sql, tx,
                new SQLiteParameter("@ConnectorId", record.ConnectorId.ToString("D")),
                new SQLiteParameter("@UserAccountId", record.UserAccountId ?? string.Empty),
                new SQLiteParameter("@CapsuleSchemaVersion", record.CapsuleSchemaVersion ?? string.Empty),
                new SQLiteParameter("@AuthShapeFingerprint", record.AuthShapeFingerprint ?? string.Empty),
                new SQLiteParameter("@EncryptedPayload", record.EncryptedPayload ?? Array.Empty<byte>()),
                new SQLiteParameter("@RowVersion", record.RowVersion),
                new SQLiteParameter("@CreatedUtc", record.CreatedUtc.ToString("o")),
                new SQLiteParameter("@UpdatedUtc", record.UpdatedUtc.ToString("o")));

            // The caller's own record object is changed and returned, so its timestamps and
            // RowVersion match what was written.
            return record;
        });
    }

    public void Delete(Guid connectorId, string userAccountId)
    {
        WrapInTransaction(tx =>
        {
            const string sql = @"DELETE FROM CredentialCapsule
                       WHERE ConnectorId = @ConnectorId AND UserAccountId = @UserAccountId";
            ExecuteScalarInTransaction<int>(sql, tx,
                new SQLiteParameter("@ConnectorId", connectorId.ToString("D")),
                new SQLiteParameter("@UserAccountId", userAccountId ?? string.Empty));
            return 0;
        });
    }

    public void DeleteAllForConnector(Guid connectorId)
    {
        WrapInTransaction(tx =>
        {
            // Both statements share one command and the same tx, so a connector's capsules and its
            // mutable state are cleared together.
            const string sql = @"DELETE FROM CredentialCapsule WHERE ConnectorId = @ConnectorId;
                       DELETE FROM CapsuleMutableState WHERE ConnectorId = @ConnectorId;";
            ExecuteScalarInTransaction<int>(sql, tx,
                new SQLiteParameter("@ConnectorId", connectorId.ToString("D")));
            return 0;
        });
    }

    public void DeleteAllForUser(string userAccountId)
    {
        WrapInTransaction(tx =>
        {
            // Mirrors DeleteAllForConnector but keyed on the user; a null id clears the rows
            // stored under the empty string.
            const string sql = @"DELETE FROM CredentialCapsule WHERE UserAccountId = @UserAccountId;
                       DELETE FROM CapsuleMutableState WHERE UserAccountId = @UserAccountId;";
            ExecuteScalarInTransaction<int>(sql, tx,
                new SQLiteParameter("@UserAccountId", userAccountId ?? string.Empty));
            return 0;
        });
    }

    public List<Guid> EnumerateConnectorIdsWithCapsules()
    {
        return WrapInTransaction(tx =>
        {
            const string sql = @"SELECT DISTINCT ConnectorId FROM CredentialCapsule";
            return ExecuteQueryInTransaction(sql, tx, r =>
            {
                var list = new List<Guid>();
                while (r.Read())
                {
                    // Values that don't parse as a Guid are skipped rather than failing the
                    // enumeration.
                    if (Guid.TryParse(r.GetString(0), out var g))
                        list.Add(g);
                }
                return list;
            });
        });
    }

    public List<string> EnumerateUserAccountIdsWithCapsules()
    {
        return WrapInTransaction(tx =>
        {
            const string sql = @"SELECT DISTINCT UserAccountId FROM CredentialCapsule";
            return ExecuteQueryInTransaction(sql, tx, r =>
            {
                var list = new List<string>();
                while (r.Read())
                    list.Add(r.GetString(0));
                return list;
            });
        });
    }

    // ----- Mutable state -----
    public byte[]? GetMutableStateRaw(string userAccountId, MutableStateCompositeKey key)
    {
        ArgumentNullException.ThrowIfNull(key);
        return WrapInTransaction(tx =>
        {
            // Matches the full four-part key and returns the first blob found, or null when there
            // is none.
            const string sql = @"SELECT EncryptedValue FROM CapsuleMutableState
                       WHERE UserAccountId = @UserAccountId
                         AND ConnectorId = @ConnectorId
                         AND StaticTypeId = @StaticTypeId
                         AND DynamicId = @DynamicId";
            var rows = ExecuteQueryInTransaction(sql, tx, r =>
            {
                var list = new List<byte[]>();
                while (r.Read())
                    list.Add((byte[])r["EncryptedValue"]);
                return list;
            },
                new SQLiteParameter("@UserAccountId", userAccountId ?? string.Empty),
                new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString("D")),
                new SQLiteParameter("@StaticTypeId", key.StaticTypeId ?? string.Empty),
                new SQLiteParameter("@DynamicId", key.DynamicId ?? string.Empty));
            return rows.Count > 0 ? rows[0] : null;
        });
    }

    public void SetMutableStateRaw(string userAccountId, MutableStateCompositeKey key, byte[] encryptedValue)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(encryptedValue);
        WrapInTransaction(tx =>
        {
            // One timestamp fills both columns; on an update the incoming CreatedUtc is ignored by
            // the DO UPDATE clause.
            var now = DateTime.UtcNow.ToString("o");
            // The ON CONFLICT target needs a unique index on these four columns; an update changes
            // only EncryptedValue, RowVersion and UpdatedUtc, so CreatedUtc keeps its first value,
            // and three writes to a new key leave RowVersion at 3.
            const string sql = @"INSERT INTO CapsuleMutableState
                        (UserAccountId, ConnectorId, StaticTypeId, DynamicId, EncryptedValue, RowVersion, CreatedUtc, UpdatedUtc)
                       VALUES
                        (@UserAccountId, @ConnectorId, @StaticTypeId, @DynamicId, @EncryptedValue, 1, @CreatedUtc, @UpdatedUtc)
                       ON CONFLICT(UserAccountId, ConnectorId, StaticTypeId, DynamicId) DO UPDATE SET
                          EncryptedValue = excluded.EncryptedValue,
                          RowVersion = RowVersion + 1,
                          UpdatedUtc = excluded.UpdatedUtc";
            ExecuteScalarInTransaction<int>(sql, tx,
                new SQLiteParameter("@UserAccountId", userAccountId ?? string.Empty),
                new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString("D")),
                new SQLiteParameter("@StaticTypeId", key.StaticTypeId ?? string.Empty),
                new SQLiteParameter("@DynamicId", key.DynamicId ?? string.Empty),
                new SQLiteParameter("@EncryptedValue", encryptedValue),
                new SQLiteParameter("@CreatedUtc", now),
                new SQLiteParameter("@UpdatedUtc", now));
            return;
        });
    }

    public void DeleteMutableState(string userAccountId, MutableStateCompositeKey key)
    {
        ArgumentNullException.ThrowIfNull(key);
        WrapInTransaction(tx =>
        {
            const string sql = @"DELETE FROM CapsuleMutableState
                       WHERE UserAccountId = @UserAccountId
                         AND ConnectorId = @ConnectorId
                         AND StaticTypeId = @StaticTypeId
                         AND DynamicId = @DynamicId";
            ExecuteScalarInTransaction<int>(sql, tx,
                new SQLiteParameter("@UserAccountId", userAccountId ?? string.Empty),
                new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString("D")),
                new SQLiteParameter("@StaticTypeId", key.StaticTypeId ?? string.Empty),
                new SQLiteParameter("@DynamicId", key.DynamicId ?? string.Empty));
            return 0;
        });
    }

    // Delete and report the number of rows actually removed in the same
    // transaction.
    public long DeleteAllMutableStatesForConnectorUser(Guid connectorId, string userAccountId)
    {
        return WrapInTransaction(tx =>
        {
            // changes() reports the rows affected by the most recent INSERT, UPDATE or DELETE on
            // this connection, which here is the DELETE just before it, so 0 means nothing
            // matched.
            const string sql = @"DELETE FROM CapsuleMutableState
                       WHERE UserAccountId = @UserAccountId
                         AND ConnectorId = @ConnectorId;
                       SELECT changes();";
            return ExecuteScalarInTransaction<long>(sql, tx,
                new SQLiteParameter("@UserAccountId", userAccountId ?? string.Empty),
                new SQLiteParameter("@ConnectorId", connectorId.ToString("D")));
        });
    }

    public long DeleteMutableStateAndReportChanges(string userAccountId, MutableStateCompositeKey key)
    {
        ArgumentNullException.ThrowIfNull(key);
        return WrapInTransaction(tx =>
        {
            // Uses the same changes() count as DeleteAllMutableStatesForConnectorUser, narrowed to
            // one full key, so a result of 0 means the key was not stored.
            const string sql = @"DELETE FROM CapsuleMutableState
                       WHERE UserAccountId = @UserAccountId
                         AND ConnectorId = @ConnectorId
                         AND StaticTypeId = @StaticTypeId
                         AND DynamicId = @DynamicId;
                       SELECT changes();";
            return ExecuteScalarInTransaction<long>(sql, tx,
                new SQLiteParameter("@UserAccountId", userAccountId ?? string.Empty),
                new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString("D")),
                new SQLiteParameter("@StaticTypeId", key.StaticTypeId ?? string.Empty),
                new SQLiteParameter("@DynamicId", key.DynamicId ?? string.Empty));
        });
    }

    public List<CapsuleMutableStateRecord> GetAllMutableStatesForConnector(string userAccountId, Guid connectorId)
    {
        return WrapInTransaction(tx =>
        {
            const string sql = @"SELECT StaticTypeId, DynamicId, EncryptedValue
                       FROM CapsuleMutableState
                       WHERE UserAccountId = @UserAccountId AND ConnectorId = @ConnectorId";
            return ExecuteQueryInTransaction(sql, tx, r =>
            {
                var list = new List<CapsuleMutableStateRecord>();
                while (r.Read())
                {
                    // The key is rebuilt from the connectorId argument instead of the stored
                    // column, which the WHERE clause already fixes to the same value.
                    list.Add(new CapsuleMutableStateRecord
                    {
                        Key = new MutableStateCompositeKey(
                            connectorId,
                            r["StaticTypeId"].ToString()!,
                            r["DynamicId"].ToString()!),
                        EncryptedValue = (byte[])r["EncryptedValue"]
                    });
                }
                return list;
            },
                new SQLiteParameter("@UserAccountId", userAccountId ?? string.Empty),
                new SQLiteParameter("@ConnectorId", connectorId.ToString("D")));
        });
    }

    /// <summary>
    /// Returns one page of a user's mutable state for one connector and static type whose DynamicId
    /// starts with dynamicIdPrefix; ordering by DynamicId keeps successive offset/limit windows
    /// from overlapping, and a null or empty prefix becomes the pattern "%", which matches every
    /// DynamicId.
    /// </summary>
    public List<CapsuleMutableStateRecord> ListMutableStates(string userAccountId, Guid connectorId,
        string staticTypeId, string dynamicIdPrefix, int offset, int limit)
    {
        return WrapInTransaction(tx =>
        {
            // SQLite LIKE wildcards are % and _. To treat the caller's prefix
            // as a literal, escape those characters with the :  ESCAPE ':'
            // clause. See EscapeLikePrefix below.
            const string sql = @"SELECT StaticTypeId, DynamicId, EncryptedValue
                       FROM CapsuleMutableState
                       WHERE UserAccountId = @UserAccountId
                         AND ConnectorId = @ConnectorId
                         AND StaticTypeId = @StaticTypeId
                         AND DynamicId LIKE @DynamicIdPrefix ESCAPE ':'
                       ORDER BY DynamicId
                       LIMIT @Limit OFFSET @Offset";
            return ExecuteQueryInTransaction(sql, tx, r =>
            {
                var list = new List<CapsuleMutableStateRecord>();
                while (r.Read())
                {
                    list.Add(new CapsuleMutableStateRecord
                    {
                        Key = new MutableStateCompositeKey(
                            connectorId,
                            r["StaticTypeId"].ToString()!,
                            r["DynamicId"].ToString()!),
                        EncryptedValue = (byte[])r["EncryptedValue"]
                    });
                }
                return list;
            },
                new SQLiteParameter("@UserAccountId", userAccountId ?? string.Empty),
                new SQLiteParameter("@ConnectorId", connectorId.ToString("D")),
                new SQLiteParameter("@StaticTypeId", staticTypeId ?? string.Empty),
                new SQLiteParameter("@DynamicIdPrefix", EscapeLikePrefix(dynamicIdPrefix ?? string.Empty) + "%"),
                new SQLiteParameter("@Limit", limit),
                new SQLiteParameter("@Offset", offset));
        });
    }

    /// <summary>
    /// ':' is doubled first so the escapes added afterwards for % and _ aren't escaped a second
    /// time; "a:b_c%" becomes "a::b:_c:%", and the caller then appends "%" to make it a prefix
    /// match.
    /// </summary>
    private static string EscapeLikePrefix(string raw)
    {
        return raw
            .Replace(":", "::")
            .Replace("%", ":%")
            .Replace("_", ":_");
    }

    /// <summary>
    /// Row shape returned by the two listing methods; default! skips the null check, so both
    /// properties are non-null only when an initializer sets them, as both readers here do.
    /// </summary>
    public sealed class CapsuleMutableStateRecord
    {
        public MutableStateCompositeKey Key { get; init; } = default!;
        public byte[] EncryptedValue { get; init; } = default!;
    }
}
