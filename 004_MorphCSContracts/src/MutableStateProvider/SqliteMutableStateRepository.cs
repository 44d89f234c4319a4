/*
 * Keeps encrypted state records in a SQLite file, one row per connector id and composite dynamic
 * id, with soft deletes and row versions for optimistic concurrency. Every public operation goes
 * through ExecuteInTransaction: it takes the file lock, opens a new connection, begins a
 * transaction, runs the schema migrations until one commit has succeeded, runs the operation, then
 * commits or rolls back. Reads map rows through WithDataReader into TempRecord values, and
 * ExtractTupleFromReader decrypts them into SqliteMutableRecord results. Writes encrypt the state
 * before storing it. Soft-deleted rows are purged once they are older than the retention time.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.MutableStateProvider
{
    /// <summary>
    /// TContainer is used only to type the EncryptionService that encrypts and decrypts the
    /// StateData column.
    /// </summary>
    public class SqliteMutableStateRepository<TContainer>
    {
        /// <summary>
        /// Every StateData value is encrypted through this service before it is written and
        /// decrypted after it is read; rows in the table never hold plain state.
        /// </summary>
        private readonly EncryptionService<TContainer> _encryptionService;
        /// <summary>
        /// The path after MakeFilenameUsable has checked it, created the file if needed and escaped
        /// it; the connection string and the lock both use this value.
        /// </summary>
        private readonly string                        _databaseFilename;
        /// <summary>
        /// Held for the whole of each transaction in ExecuteInTransaction, so operations on this
        /// instance run one at a time.
        /// </summary>
        private readonly SqliteLock                    _fileLock;
        /// <summary>
        /// Used twice: by DeleteMarkedStates to purge old soft deletes, and by the existence check
        /// in ReplaceMutableStateRecordData, where a recently deleted row still counts as existing.
        /// </summary>
        private          double                        _deletedRecordsRetentionTimeHours = 24.0;
        /// <summary>
        /// Becomes true only after a transaction commits, so migrations and the purge run again on
        /// every transaction until one succeeds.
        /// </summary>
        private          bool                          _schemaCreated;

        public SqliteMutableStateRepository(
            string                        databaseFilename,
            EncryptionService<TContainer> encryptionService)
        {
            _encryptionService = encryptionService;
            // This must come first: a relative path throws before the lock is built, and the file
            // has to exist because the connection string sets FailIfMissing.
            _databaseFilename  = MakeFilenameUsable(databaseFilename);
            _fileLock          = new SqliteLock(() => DatabaseFilename);
        }

        protected string DatabaseFilename => _databaseFilename;

        /// <summary>
        /// Number of hours before a "soft deleted" record gets completely removed from the store
        /// </summary>
        public double DeletedRecordsRetentionTimeHours
        {
            get => _deletedRecordsRetentionTimeHours;
            set => _deletedRecordsRetentionTimeHours = value;
        }

        /// <summary>
        /// Rejects relative paths with an exception, creates an empty file when none exists and
        /// closes it at once, then returns the escaped form of the path.
        /// </summary>
        private static string MakeFilenameUsable(string databaseFilename)
        {
            if (!Path.IsPathRooted(databaseFilename))
                throw new Exception("Expecting absolute path to database file, but received '" + databaseFilename + "'");
            if (!File.Exists(databaseFilename))
                File.Create(databaseFilename).Close();

            return FileSystemUtil.EscapeSqliteDatabasePath(databaseFilename);
        }

        /// <summary>
        /// Runs inside the caller's transaction, so schema changes are rolled back together with a
        /// failed operation. The three migrator steps run in a fixed order: schema, then the
        /// RowVersion column, then the states table. The purge runs after them.
        /// </summary>
        private void EnsureDatabaseMigrations(SQLiteTransaction transaction)
        {
            if (_schemaCreated)
                return;
            var migrator = new SqliteMutableStateMigrator();
            migrator.MaybeCreateSchema(transaction);
            migrator.MaybeAddRowVersionColumn(transaction);
            migrator.MaybeCreateStatesTable(transaction);
            DeleteMarkedStates(transaction);
        }

        /// <summary>
        /// Hard-deletes rows whose soft-delete mark is older than the retention time. Both sides go
        /// through datetime after division by 1000, so the comparison works in whole seconds.
        /// </summary>
        private void DeleteMarkedStates(SQLiteTransaction transaction)
        {
            using var deleteCommand = new SQLiteCommand(@"
                DELETE FROM MutableStates
                WHERE MarkedForDelete IS NOT NULL
                AND datetime(MarkedForDelete / 1000,  'unixepoch') < datetime(@Now / 1000,  'unixepoch')
            ", transaction.Connection, transaction);
            {
                // The cutoff is now minus the retention. With 24 hours and now at T, a row marked
                // at T−25h is deleted, while a row marked at T−23h is kept.
                deleteCommand.Parameters.Add(new SQLiteParameter("@Now", DateTimeUtil.ToUnixTimestampMilliseconds(DateTime
                    .UtcNow.AddHours(-DeletedRecordsRetentionTimeHours))));
                deleteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the live (not soft-deleted) row whose DynamicId equals the full key string. It
        /// returns null when no such row exists or when its StateData is empty.
        /// </summary>
        public async Task<SqliteMutableRecord?> LoadMutableStateRecordData(
            MutableStateCompositeKey key,
            CancellationToken        token)
        {
            TempRecord? dbRecord = null;

            await ExecuteInTransaction(async (transaction, innerToken) =>
            {
                var records = await ExecuteReaderQuery(transaction,
                    "SELECT ConnectorId, DynamicId, StateData, LastUpdated, RowVersion" +
                    " FROM MutableStates" +
                    " WHERE ConnectorId = @ConnectorId " +
                    " AND DynamicId = @DynamicId " +
                    " AND MarkedForDelete IS NULL",
                    WithDataReader,
                    innerToken,
                    new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString()),
                    new SQLiteParameter("@DynamicId", key.ToString()));

                // With no matching row, FirstOrDefault gives a default TempRecord whose StateData
                // is null, so ExtractTupleFromReader still returns null.
                dbRecord = records?.FirstOrDefault();
            }, token);

            return ExtractTupleFromReader(dbRecord);
        }

        /// <summary>
        /// Loads many keys in batches and returns one entry per live row found. Keys with no row
        /// get no entry. Rows with empty StateData get a null record. RowVersion is not selected
        /// here, so the records carry no row version.
        /// </summary>
        public async Task<List<Tuple<string /* dynamic id */, SqliteMutableRecord?>>>
            BulkLoadMutableStateRecordData(List<MutableStateCompositeKey> keys, CancellationToken token)
        {
            var result = new List<Tuple<string, SqliteMutableRecord?>>();
            await ExecuteInTransaction(async (transaction, innerToken) =>
            {
                // Each batch binds up to 900 dynamic-id parameters plus one connector-id
                // parameter, which keeps the size of each IN list bounded.
                foreach (var dynamicIdsSubset in CollectionUtil.Batch(keys, 900))
                {
                    IEnumerable<SQLiteParameter> BatchParameters()
                    {
                        for (var i = 0; i < dynamicIdsSubset.Count; i++)
                            yield return new SQLiteParameter($"@DynamicId{i}", dynamicIdsSubset[i].ToString());
                        // The connector id comes from the first key of the batch, so rows are
                        // found only for keys that belong to that connector.
                        yield return new SQLiteParameter("@ConnectorId", dynamicIdsSubset.First().ConnectorId.ToString());
                    }

                    var records = await ExecuteReaderQuery(transaction,
                        $@"
                    SELECT ConnectorId, DynamicId, StateData, LastUpdated FROM MutableStates
                        WHERE ConnectorId = @ConnectorId
                        AND DynamicId IN ({string.Join(",", dynamicIdsSubset.Select((arg, i) => $"@DynamicId{i}"))})
                        AND MarkedForDelete IS NULL
                    ",
                        WithDataReader,
                        innerToken,
                        BatchParameters().ToArray());

                    // The returned id is read back from the stored row through
                    // MutableStateCompositeKey.FromString, not taken from the requested key.
                    foreach (var r in records)
                    {
                        var dynamicId = MutableStateCompositeKey.FromString(r.ConnectorId, r.DynamicId);

                        result.Add(Tuple.Create(dynamicId.DynamicId, ExtractTupleFromReader(r)));
                    }
                }
            }, token);
            return result;
        }

        public Task<SqliteMutableRecord?> ReplaceMutableStateRecordData(
            MutableStateCompositeKey key,
            string value,
            DateTime stateLastUpdated,
            MutableStateRowVersion checkRowVersion,
            MutableStateRowVersion setRowVersion,
            CancellationToken cancellationToken)
        {
            // Never checks for an existing row and always takes the row-versioned path: an update of
            // the row of the expected version, or an insert when the expected version is empty.
            return ReplaceMutableStateRecordData(key, value,
                stateLastUpdated,
                checkLastUpdated: false,
                enforceRowVersion: true,
                OverwriteBehavior.Overwrite,
                checkRowVersion,
                setRowVersion, cancellationToken);
        }

        /// <summary>
        /// Writes a state inside one transaction. First it tries UndeleteState. Then, if
        /// checkLastUpdated is set, it looks for an existing row that blocks the write. Finally it
        /// inserts or updates according to enforceRowVersion and expectedRowVersion. It returns the
        /// stored record, an existing record, or null.
        /// </summary>
        public async Task<SqliteMutableRecord?> ReplaceMutableStateRecordData(
            MutableStateCompositeKey key,
            string value,
            DateTime lastUpdated,
            bool checkLastUpdated,
            bool enforceRowVersion,
            OverwriteBehavior overwriteBehavior,
            MutableStateRowVersion expectedRowVersion,
            MutableStateRowVersion newRowVersion,
            CancellationToken token)
        {
            SqliteMutableRecord? resultValue = default;
            // Encrypted once here. The result record at the end decrypts this same value again.
            value = _encryptionService.EncryptMutableState(value);
            await ExecuteInTransaction(async (transaction, innerToken) =>
            {
                // ExecuteNonQuery returns the affected-row count as an object, so it is converted
                // to long before the comparison.
                var record = Convert.ToInt64(await ExecuteNonQuery(transaction,
                    StateQuery.UndeleteState,
                    token: innerToken,
                    new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString()),
                    new SQLiteParameter("@DynamicId", key.ToString())));

                // When UndeleteState changes any row, nothing else is written and the method
                // returns null.
                if (record > 0)
                {
                    resultValue = default;
                }
                else
                {
                    // Only this path honours overwriteBehavior. It selects the rows that count as
                    // already existing for the chosen behavior.
                    if (checkLastUpdated)
                    {
                        SQLiteParameter[] parameters = Array.Empty<SQLiteParameter>();
                        string            condition  = string.Empty;
                        switch (overwriteBehavior)
                        {
                            // A live row (or one deleted within the retention time) stops the write: ThrowIfExists refuses it,
                            // IgnoreIfExists keeps it.
                            case OverwriteBehavior.ThrowIfExists:
                            case OverwriteBehavior.IgnoreIfExists:
                                // The retention is measured from lastUpdated, not from the clock.
                                // With 24 hours, @RetentionTime is 86,400,000 ms, so a row marked
                                // at T still counts when lastUpdated is T+10h but not when it is
                                // T+25h.
                                condition = "(MarkedForDelete IS NULL OR MarkedForDelete + @RetentionTime > @Now)";
                                parameters = new[]
                                {
                                    new SQLiteParameter("@DynamicId", key.ToString()),
                                    new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString()),
                                    new SQLiteParameter("@Now", DateTimeUtil.ToUnixTimestampMilliseconds(lastUpdated)),
                                    new SQLiteParameter("@RetentionTime", (long)TimeSpan.FromHours(DeletedRecordsRetentionTimeHours).TotalMilliseconds)
                                };
                                break;
                            case OverwriteBehavior.Overwrite:
                                // Under Overwrite only soft-deleted rows are matched, whatever
                                // their age. A match returns that row and the new value is not
                                // written.
                                condition = "(MarkedForDelete IS NOT NULL)";
                                parameters = new[]
                                {
                                    new SQLiteParameter("@DynamicId", key.ToString()),
                                    new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString()),
                                };
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(overwriteBehavior), overwriteBehavior,
                                    null);
                        }

                        var v = await ExecuteReaderQuery(
                            transaction,
                            @"
                                SELECT ConnectorId, DynamicId, StateData, LastUpdated, RowVersion
                                FROM MutableStates
                                WHERE DynamicId = @DynamicId 
                                  AND ConnectorId = @ConnectorId 
                                  AND " + condition,
                            WithDataReader, innerToken, parameters);
                        // The result is materialised once, so Any and the ordering work on the
                        // same rows.
                        var firstRow = v.ToArray();
                        if (firstRow.Any())
                        {
                            if (overwriteBehavior == OverwriteBehavior.ThrowIfExists)
                                throw new KeyAlreadyExistsException();

                            // When several rows match, the one with the latest LastUpdated is
                            // returned, decrypted, and nothing is written.
                            resultValue = ExtractTupleFromReader(firstRow.OrderByDescending(x => x.LastUpdated).FirstOrDefault());
                            return;
                        }
                    }

                    string command;

                    if (enforceRowVersion && expectedRowVersion.Value == MutableStateRowVersion.Empty.Value)
                    {
                        // The upsert with CAS (IMutableStateProviderWithCas.SetState) of a state not read before (the
                        // empty row version): it is inserted; a row written in the meantime keeps it out (no row changed).
                        command = @"INSERT OR IGNORE INTO MutableStates(ConnectorId, DynamicId, StateData, RowVersion, PrevRowVersion, MarkedForDelete, LastUpdated)
                            VALUES (@ConnectorId, @DynamicId, @StateData, @RowVersion, @PrevRowVersion, @MarkedForDelete, @Now)";
                    }
                    else if (enforceRowVersion)
                    {
                        // A compare-and-set: it matches only when the stored RowVersion equals the
                        // expected one and the stored LastUpdated is not later than the new one.
                        // It leaves MarkedForDelete as it is.
                        command = @"UPDATE MutableStates SET StateData = @StateData, RowVersion = @RowVersion, LastUpdated = @Now
                                                         WHERE ConnectorId = @ConnectorId 
                                                         AND DynamicId = @DynamicId 
                                                         AND RowVersion = @PrevRowVersion
                                                         AND LastUpdated <= @Now";
                    }
                    else
                    {
                        // Without row-version enforcement this is a plain upsert. It replaces data
                        // and versions, clears any soft-delete mark, and sets LastUpdated even if
                        // the stored time is later.
                        command = @"INSERT INTO MutableStates(ConnectorId, DynamicId, StateData, RowVersion, PrevRowVersion, MarkedForDelete, LastUpdated)
                            VALUES (@ConnectorId, @DynamicId, @StateData, @RowVersion, @PrevRowVersion, @MarkedForDelete, @Now)
                            ON CONFLICT (ConnectorId, DynamicId)
                                    DO UPDATE SET StateData = excluded.StateData, RowVersion = excluded.RowVersion, PrevRowVersion = excluded.PrevRowVersion, MarkedForDelete = NULL, LastUpdated = excluded.LastUpdated;";
                    }

                    // @PrevRowVersion is bound for every command. The INSERTs store it in the
                    // PrevRowVersion column, and the UPDATE uses it as the version to match.
                    var rows = await ExecuteNonQuery(transaction,
                        command,
                        token: innerToken,
                        new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString()),
                        new SQLiteParameter("@DynamicId", key.ToString()),
                        new SQLiteParameter("@StateData", value),
                        new SQLiteParameter("@RowVersion", newRowVersion.SerializeToString()),
                        new SQLiteParameter("@PrevRowVersion", expectedRowVersion.SerializeToString()),
                        new SQLiteParameter("@MarkedForDelete", null),
                        new SQLiteParameter("@Now", DateTimeUtil.ToUnixTimestampMilliseconds(lastUpdated))
                    );

                    if (rows is not null)
                    {
                        // Zero changed rows under enforcement means the version or timestamp check
                        // failed, or the INSERT OR IGNORE met an existing row. The exception rolls
                        // the transaction back.
                        if (Convert.ToInt64(rows) == 0 && enforceRowVersion)
                            throw new OptimisticConcurrencyException();

                        // The record reports the caller's lastUpdated and the new row version, not
                        // values read back from the table.
                        resultValue = new SqliteMutableRecord(_encryptionService.DecryptMutableState(value), lastUpdated, newRowVersion.SerializeToString());
                    }
                }
            }, token);
            return resultValue;
        }

        /// <summary>
        /// Hard-deletes every row of the connector, including soft-deleted ones, and returns the
        /// affected-row count, or 0 when none is reported.
        /// </summary>
        public async Task<long> DeleteAllRecordsForId(Guid connectorId, CancellationToken token)
        {
            var deleted = 0L;
            await ExecuteInTransaction(async (transaction, innerToken) =>
            {
                var result = await ExecuteNonQuery(transaction, @"
                    DELETE FROM MutableStates
                    WHERE ConnectorId = @ConnectorId
                ",
                    token: innerToken,
                    new SQLiteParameter("@ConnectorId", connectorId.ToString()),
                    new SQLiteParameter("@Now", DateTimeUtil.ToUnixTimestampMilliseconds(DateTime.UtcNow)));

                if (result is not null)
                {
                    deleted = Convert.ToInt64(result);
                }
            }, token);

            return deleted;
        }

        /// <summary>
        /// Deletes or soft-deletes one row only when its stored RowVersion matches version; 0 means
        /// no row matched. A soft delete of a row already marked gives it a new mark time, which
        /// restarts its retention period.
        /// </summary>
        public async Task<long> DeleteState(MutableStateCompositeKey key, bool softDelete, MutableStateRowVersion version, CancellationToken token)
        {
            var rows = 0L;
            await ExecuteInTransaction(async (transaction, innerToken) =>
            {
                var result =
                    await ExecuteNonQuery(transaction,
                        softDelete
                            ? @"UPDATE MutableStates SET MarkedForDelete = @Now
                                WHERE ConnectorId = @ConnectorId
                                AND DynamicId = @DynamicId
                                AND RowVersion = @PrevRowVersion;
                                SELECT changes();"
                            : @"DELETE FROM MutableStates
                                WHERE ConnectorId = @ConnectorId
                                AND DynamicId = @DynamicId
                                AND RowVersion = @PrevRowVersion;
                                SELECT changes();",
                        token: innerToken,
                        new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString()),
                        new SQLiteParameter("@DynamicId", key.ToString()),
                        new SQLiteParameter("@Now", DateTimeUtil.ToUnixTimestampMilliseconds(DateTime.UtcNow)),
                        new SQLiteParameter("@PrevRowVersion", version.SerializeToString()));

                if (result is not null)
                {
                    rows = Convert.ToInt64(result);
                }
            }, token);
            return rows;
        }

        /// <summary>
        /// Same as the versioned overload but without the RowVersion check, so any row of the key
        /// is deleted or marked.
        /// </summary>
        public async Task<long> DeleteState(MutableStateCompositeKey key, bool softDelete, CancellationToken token)
        {
            var rows = 0L;
            await ExecuteInTransaction(async (transaction, innerToken) =>
            {
                var result =
                    await ExecuteNonQuery(transaction,
                        softDelete
                            ? @"UPDATE MutableStates SET MarkedForDelete = @Now
                                WHERE ConnectorId = @ConnectorId
                                AND DynamicId = @DynamicId;
                                SELECT changes();"
                            : @"DELETE FROM MutableStates
                                WHERE ConnectorId = @ConnectorId
                                AND DynamicId = @DynamicId;
                                SELECT changes();",
                        token: innerToken,
                        new SQLiteParameter("@ConnectorId", key.ConnectorId.ToString()),
                        new SQLiteParameter("@DynamicId", key.ToString()),
                        new SQLiteParameter("@Now", DateTimeUtil.ToUnixTimestampMilliseconds(DateTime.UtcNow)));

                if (result is not null)
                {
                    rows = Convert.ToInt64(result);
                }
            }, token);
            return rows;
        }

        /// <summary>
        /// Returns the live rows of the connector and skips rows whose StateData is empty.
        /// RowVersion is not selected, so the records carry none.
        /// </summary>
        public async Task<List<Tuple<MutableStateCompositeKey, SqliteMutableRecord?>>>
            GetAllRecordsForConnector(Guid connectorId, CancellationToken token)
        {
            var result = new List<Tuple<MutableStateCompositeKey, SqliteMutableRecord?>>();
            await ExecuteInTransaction(async (transaction, innerToken) =>
            {
                var records = await ExecuteReaderQuery(transaction,
                    "SELECT ConnectorId, DynamicId, StateData, LastUpdated" +
                    " FROM MutableStates" +
                    " WHERE ConnectorId = @ConnectorId " +
                    " AND MarkedForDelete IS NULL",
                    WithDataReader,
                    innerToken,
                    new SQLiteParameter("@ConnectorId", connectorId.ToString()));

                foreach (var r in records)
                {
                    // Without this skip, ExtractTupleFromReader would return null for such rows
                    // and the list would hold null records.
                    if (!string.IsNullOrEmpty(r.StateData))
                    {
                        result.Add(Tuple.Create(MutableStateCompositeKey.FromString(r.ConnectorId, r.DynamicId), ExtractTupleFromReader(r)));
                    }
                }
            }, token);
            return result;
        }

        /// <summary>
        /// Lists live rows whose DynamicId starts with the string of a key built from the given
        /// prefixes. maxCount and startOffset become LIMIT and OFFSET.
        /// </summary>
        public async Task<List<Tuple<MutableStateCompositeKey, SqliteMutableRecord?>>>
            ListStates(Guid connectorId, string idPrefix, string dynamicIdPrefix, int maxCount, int startOffset, CancellationToken token)
        {
            var result = new List<Tuple<MutableStateCompositeKey, SqliteMutableRecord?>>();
            var combinedPrefix = new MutableStateCompositeKey(connectorId, idPrefix, dynamicIdPrefix).ToString();
            // Each _ and % gets a backslash before it, and * becomes the % wildcard. A trailing %
            // is then added for prefix matching: "x_y*z" becomes "x\_y%z" and is bound as
            // "x\_y%z%".
            combinedPrefix = combinedPrefix.Replace("_", "\\_").Replace("%", "\\%").Replace("*", "%");
            await ExecuteInTransaction(async (transaction, innerToken) =>
            {
                var records = await ExecuteReaderQuery(transaction,
                    "SELECT ConnectorId, DynamicId, StateData, LastUpdated" +
                    " FROM MutableStates" +
                    " WHERE ConnectorId = @ConnectorId " +
                    " AND DynamicId LIKE @DynamicId " +
                    " AND MarkedForDelete IS NULL" +
                    " LIMIT @Limit OFFSET @Offset",
                    WithDataReader,
                    innerToken,
                    new SQLiteParameter("@ConnectorId", connectorId.ToString()),
                    new SQLiteParameter("@DynamicId", combinedPrefix + "%"),
                    new SQLiteParameter("@Limit", maxCount),
                    new SQLiteParameter("@Offset", startOffset));

                foreach (var r in records)
                {
                    result.Add(Tuple.Create(MutableStateCompositeKey.FromString(r.ConnectorId, r.DynamicId), ExtractTupleFromReader(r)));
                }
            }, token);
            return result;
        }

        /// <summary>
        /// A new connection is opened per transaction and is disposed by ExecuteInTransaction when
        /// the transaction ends.
        /// </summary>
        private SQLiteConnection OpenConnection()
        {
            var connection = new SQLiteConnection(MakeConnectionString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs the query on the transaction's connection and passes the reader to map. The reader
        /// is disposed only after map has read all rows. On any failure the command is cancelled
        /// and the exception rethrown.
        /// </summary>
        private async Task<IEnumerable<T>> ExecuteReaderQuery<T>(SQLiteTransaction transaction,
            string query, Func<SQLiteDataReader, CancellationToken, Task<IEnumerable<T>>> map,
            CancellationToken token,
            params SQLiteParameter[] parameters)
        {
            using var command = new SQLiteCommand(query, transaction.Connection, transaction);
            {
                command.Parameters.AddRange(parameters);
                try
                {
                    using var r = command.ExecuteReader();
                    return await map(r, token);
                }
                catch (Exception)
                {
                    command.Cancel();
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQueryAsync, boxed as object; callers
        /// convert it with Convert.ToInt64.
        /// </summary>
        private async Task<object?> ExecuteNonQuery(SQLiteTransaction collection, string command,
            CancellationToken token,
            params SQLiteParameter[] parameters)
        {
            using var cmd = new SQLiteCommand(command, collection.Connection, collection);
            cmd.Parameters.AddRange(parameters);
            try
            {
                return await cmd.ExecuteNonQueryAsync(token);
            }
            catch (Exception)
            {
                cmd.Cancel();
                throw;
            }
        }

        /// <summary>
        /// Wraps every repository operation. Any exception from function rolls the transaction back
        /// and propagates. Only SQLite errors with the listed result codes are rethrown as a
        /// general Exception carrying the message and error code.
        /// </summary>
        private async Task ExecuteInTransaction(Func<SQLiteTransaction, CancellationToken, Task> function, CancellationToken token)
        {
            // The lock is released when this method returns, after commit or rollback and after
            // the connection is disposed.
            using var _ = await _fileLock.LockAsync(token);
            try
            {
                using var connection = OpenConnection();
                using var transaction = connection.BeginTransaction();
                // Migrations share the operation's transaction, so a failing operation also undoes
                // a migration or purge made in the same call.
                EnsureDatabaseMigrations(transaction);
                try
                {
                    await function(transaction, token);
                    transaction.Commit();
                    // Set only after Commit succeeds, so a failed first transaction leaves the
                    // migrations to be retried.
                    _schemaCreated = true;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
            catch (SQLiteException sqle)
            when (sqle.ResultCode == SQLiteErrorCode.Busy ||
                  (int)sqle.ResultCode == -1 ||
                  sqle.ResultCode == SQLiteErrorCode.ReadOnly ||
                  (int)sqle.ResultCode == 773 ||
                  sqle.ResultCode == SQLiteErrorCode.IoErr
            )
            {
                // The original SQLiteException is not kept as an inner exception; only its message
                // and error code are kept in the text.
                throw new Exception("Failed to access SQLite store (error: " + sqle.Message + ") error-code: " +
                                    sqle.ErrorCode + ".");
            }
        }

        /// <summary>
        /// Maps every row to a TempRecord, still encrypted. StateData and RowVersion are read only
        /// when HasColumn allows it, and are null otherwise.
        /// </summary>
        private async Task<IEnumerable<TempRecord>> WithDataReader(SQLiteDataReader obj,
            CancellationToken token)
        {
            var results = new List<TempRecord>();
            while (await obj.ReadAsync(token))
            {
                DateTime? lastUpdated = null;
                if (Util.SqliteRepositoryBase.HasColumn(obj, "LastUpdated"))
                {
                    var value = obj["LastUpdated"];
                    // LastUpdated is converted only when it is stored as a long in milliseconds;
                    // any other stored type leaves it null.
                    if (value is long longResult)
                    {
                        lastUpdated = Util.DateTimeUtil.FromUnixTimestampMilliseconds(longResult);
                    }
                }

                Guid connectorIdVal;
                // A ConnectorId that fails to parse leaves Guid.Empty in the record, without an
                // error.
                var _ = Guid.TryParse(obj["ConnectorId"]?.ToString(), out connectorIdVal);
                string dynamicIdVal = obj["DynamicId"]?.ToString();
                string stateDataVal = Morph.CSContracts.Util.SqliteRepositoryBase.HasColumn(obj, "StateData") ? obj["StateData"]?.ToString() : null;
                string rowVersionVal = Util.SqliteRepositoryBase.HasColumn(obj, "RowVersion") ? obj["RowVersion"]?.ToString() : null;
                results.Add(new TempRecord(connectorIdVal, dynamicIdVal, stateDataVal, lastUpdated, rowVersionVal));
            }

            return results;
        }

        /// <summary>
        /// FailIfMissing makes opening fail if the file is gone; the constructor creates the file
        /// for this reason.
        /// </summary>
        private string MakeConnectionString()
        {
            var connectionStringBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = DatabaseFilename,
                Version = 3,
                FailIfMissing = true
            };

            return connectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Returns null for a missing record and for null or empty StateData. Otherwise it decrypts
        /// StateData and passes LastUpdated and RowVersion through unchanged.
        /// </summary>
        private SqliteMutableRecord? ExtractTupleFromReader(SqliteMutableStateRepository<TContainer>.TempRecord? dbRecord)
        {
            if (!dbRecord.HasValue || string.IsNullOrEmpty(dbRecord.Value.StateData))
                return null;
            var stateData = _encryptionService.DecryptMutableState(dbRecord?.StateData);
            return new SqliteMutableRecord(stateData, dbRecord?.LastUpdated, dbRecord?.RowVersion);
        }

        /// <summary>
        /// Raw row values as read, before decryption; StateData here is still the encrypted text.
        /// </summary>
        private readonly struct TempRecord
        {
            private readonly Guid          _connectorId;
            private readonly string        _dynamicId;
            private readonly DateTime?     _lastUpdated;
            private readonly string?       _stateData;
            private readonly string?       _rowVersion;

            public TempRecord(Guid connectorId, string dynamicId, string? stateData, DateTime? lastUpdated, string? rowVersion)
            {
                this._connectorId = connectorId;
                this._dynamicId = dynamicId;
                this._stateData = stateData;
                this._lastUpdated = lastUpdated;
                this._rowVersion = rowVersion;
            }

            public Guid ConnectorId => _connectorId;

            public string DynamicId => _dynamicId;

            public DateTime? LastUpdated => _lastUpdated;

            public string? StateData => _stateData;

            public string? RowVersion => _rowVersion;
        }
    }
}
