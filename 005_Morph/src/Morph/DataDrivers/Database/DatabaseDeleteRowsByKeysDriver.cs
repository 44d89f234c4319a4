/*
 * Deletes rows from a database table by comparing key columns with keys taken from an input
 * dataset, removing either the rows whose keys match or those whose keys do not. The driver caches
 * the reader's connector, dialect and a cancellation token when it is constructed. RunDeleteAsync
 * rejects a set of dialects, resolves the table and its columns, builds the matched key data and
 * then picks a path. The matching path validates the keys and deletes in batches inside one
 * transaction. The not-matching path uploads the keys to a temporary table, deletes the rows that
 * have no counterpart there, and then tries to drop the temporary table whatever the outcome.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.Database.Helpers;
using Morph.FSContracts;


namespace Morph.DataDrivers.Database
{
    /// <summary>
    /// Команда "Delete database table rows by keys"
    /// </summary>
    public class DatabaseDeleteRowsByKeysDriver
    {
        /// <summary>
        /// These are taken from the reader in the constructor and are readonly, so they stay tied
        /// to _dataReader for the driver's lifetime.
        /// </summary>
        private readonly DbDataConnectorBase _connector;
        private readonly DataReaderBase _dataReader;
        private readonly SqlDialectBase _sqlDialect;
        /// <summary>
        /// A single token for the whole driver; RunDeleteAsync passes it down to each step.
        /// </summary>
        private readonly CancellationToken _token;

        public DatabaseDeleteRowsByKeysDriver(DataReaderBase dataReader, CancellationToken token)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException(nameof(dataReader));
            }

            _dataReader = dataReader;
            _connector = dataReader.Connector;
            _sqlDialect = dataReader.SqlDialect;
            _token = token;
        }

        public DbDataConnectorBase Connector => _connector;
        public DataReaderBase DataReader => _dataReader;
        public SqlDialectBase SqlDialect => _sqlDialect;
        public CancellationToken CancellationToken => _token;

        public async Task RunDeleteAsync(DeleteDbRowsByKeysAction tran, ParameterCollection parameters)
        {
            _token.ThrowIfCancellationRequested();

            // These dialects are rejected up front, before the table name is parsed or any column
            // is read.
            DatabaseUtil.ForbidDialects(_sqlDialect,
                typeof(AthenaDialect),
                typeof(BigQueryDialect),
                typeof(DatabricksDialect),
                typeof(DenodoDialect),
                typeof(HiveDialect),
                typeof(OtherSqlDialect));

            string tableName = tran.TableName.GetTextValue(parameters, null);
            DbTable table = _sqlDialect.ParseTableName(tableName);

            var dbColumns = DataReader.GetColumns(table, CancellationToken);
            // MatchedKeysData pairs the action's key columns with the table's columns; both delete
            // paths take their keys, types and matching columns from it.
            var data = MatchedKeysData.Create(tran, dbColumns, CancellationToken);
            // Both paths use the connector's command timeout, not a timeout from the action.
            int timeout = Connector.CommandTimeout;

            // DeleteNotMatching selects the temp-table path; otherwise the rows whose keys match
            // are deleted directly.
            if (tran.DeleteNotMatching)
            {
                await DeleteNotMatchingAsync(table, data, tran.DisableWhenNothingMatched, timeout, CancellationToken);
            }
            else
            {
                DeleteMatching(table, data, timeout, CancellationToken);
            }
        }

        private void DeleteMatching(DbTable table, MatchedKeysData matchedKeys, int timeout, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            SqlDialect.WrapDbTableName(table);

            var keys = matchedKeys.Keys; _ = matchedKeys.DbColumns;
            var dbDataTypes = matchedKeys.DbColumnTypes;
            {
                // Keys are validated against the database column types before the transaction
                // opens. Null key values are permitted on this path, and whether nulls may take
                // part in matching depends on the dialect.
                bool isNullableInMatching = SqlDialect.IsNullAllowedInMatching;
                bool canUseNullKeyValues = true;
                DbColumnValueValidator.ValidateDataset(keys, dbDataTypes, isNullableInMatching, canUseNullKeyValues, cancellationToken);
            }

            DbTransactionUtil.ExecuteInTransaction(Connector,
                transaction =>
            {
                // The batch size is derived from the dialect and the number of key columns; each
                // batch is an (offset, length) slice of the key rows.
                int maxPlaceholders = DatabaseUtil.CalculateBatchSize(SqlDialect, keys.Width);

                foreach (var batch in DatabaseUtil.GenerateBatches(keys.Length, maxPlaceholders))
                {
                    // Cancellation is checked between batches, so a cancelled run stops before it
                    // sends the next statement.
                    cancellationToken.ThrowIfCancellationRequested();

                    int offset = batch.Item1;
                    int length = batch.Item2;

                    string query;
                    // A single key column uses a WHERE ... IN query over that one field, and
                    // several key columns use the general WHERE form over all of them.
                    if (matchedKeys.MatchingColumns.Length == 1)
                    {
                        query = SqlDialect.GenerateDeleteMatchingRowsWithWhereInQuery(
                            table, keys.Fields[0], offset, length, matchedKeys.DbColumns[0]);
                    }
                    else
                    {
                        query = SqlDialect.GenerateDeleteMatchingRowsWithWhereQuery(
                            table, keys, offset, length, matchedKeys.DbColumns);
                    }

                    // Command exceptions are not ignored, so a failing batch surfaces through the
                    // transaction call.
                    DataReader.RunCommandOnTransaction(transaction, query, Connector.CommandTimeout, ignoreCommandExceptions: false, CancellationToken);
                }
                return true;
            },
            "DeleteMatched");
        }

        private async Task DeleteNotMatchingAsync(DbTable table, MatchedKeysData matchedKeys, bool disableWhenNothingMatched, int timeout, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Dataset keys = matchedKeys.Keys;

            {
                var dbDataTypes = matchedKeys.DbColumnTypes;
                bool isNullAllowedInMatching = SqlDialect.IsNullAllowedInMatching;
                // Unlike the matching path, null key values are accepted here only when the
                // dialect supports the MERGE extended column type.
                bool isMergeTypesSupported = SqlDialect.IsExtendedDbColumnTypeSupported(DbColumnTypeExtended.MERGE);
                DbColumnValueValidator.ValidateDataset(keys, dbDataTypes, isNullAllowedInMatching, isMergeTypesSupported, cancellationToken);
            }

            DbTable tempTable;
            try
            {
                ValueTuple<string, string>[] columnsInfo = matchedKeys.CreateColumnsArrayForTempTable(SqlDialect);
                // If the upload fails, the method throws here, before any delete is attempted.
                tempTable = await DatabaseUtil.CreateAndFillTempTableAsync(DataReader, table, columnsInfo, keys, timeout, 100, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // don't use a wrapper for cancellation
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("Error uploading data to temp table: " + ex.Message, ex);
            }
            cancellationToken.ThrowIfCancellationRequested();

            // notExists: true makes the command delete the target rows that have no matching key
            // row in the temp table, using the dialect's rule for matching nulls.
            string cmd = SqlDialect.GenerateDeleteWhereExistsCommand(table, tempTable, matchedKeys.MatchingColumnsDict, SqlDialect.IsNullAllowedInMatching, notExists: true);
            Exception ee = null;
            try
            {
                DbTransactionUtil.ExecuteInTransaction(Connector, transaction =>
                {
                    DataReader.RunCommandOnTransaction(transaction, cmd, timeout, ignoreCommandExceptions: false, cancellationToken);
                    if (disableWhenNothingMatched)
                    {
                        // The emptiness check runs on the same transaction after the delete, so it
                        // sees the table as the delete left it. Throwing here turns an emptied
                        // table into a failure of the transaction call.
                        bool tableIsEmpty = DataReader.IsTableEmpty(table, matchedKeys.MatchingColumns[0].DbColumn, cancellationToken, transaction);
                        if (tableIsEmpty)
                        {
                            throw new Exception("Deletion disabled, table is empty");
                        }
                    }

                    return true;
                }, null);
            }
            catch (Exception ex)
            {
                // The failure is recorded so that the finally block can report it together with a
                // failure to drop the temp table.
                ee = ex;
                throw;
            }
            finally
            {
                // The drop is attempted on success and on failure alike. tempTable is always set
                // by this point, because an upload failure leaves the method before this try.
                bool tableDroppedNotInFinallyBlock = DataReader.TryDropTable(tempTable, timeout);
                if (!tableDroppedNotInFinallyBlock)
                {
                    // An exception thrown in finally replaces the one already in flight. With no
                    // earlier error the drop failure is reported alone, and with any other error
                    // both go into an AggregateException. After a cancellation the cancellation
                    // propagates and the drop failure is not reported.
                    if (ee == null)
                    {
                        throw new Exception($"Failed to drop temp table {tempTable.FullName}");
                    }
                    else if (!(ee is OperationCanceledException))
                    {
                        throw new AggregateException(
                            new Exception("Failed to drop temp table " + tempTable.FullName),
                            ee);
                    }
                }
            }
        }
    }
}
