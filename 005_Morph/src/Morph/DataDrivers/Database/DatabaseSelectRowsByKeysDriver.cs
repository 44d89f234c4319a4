using System;
using System.Threading;
using System.Threading.Tasks;
using fsh = Morph.DataDrivers.Fs.Helpers;
using dbu = Morph.DataDrivers.Database.Helpers.DatabaseUtil;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Database.DataReaders;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;

namespace Morph.DataDrivers.Database
{
    /// <summary>
    /// A data driver for action SelectDbRowsAction
    /// </summary>
    public class DatabaseSelectRowsByKeysDriver 
    {
        private readonly DbDataConnectorBase _connector;
        private readonly DataReaderBase _dataReader;
        private readonly SqlDialectBase _sqlDialect;
        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Create a new instance of <see cref="DatabaseSelectRowsByKeysDriver" /> 
        /// </summary>
        /// <param name="dataReader"></param>
        /// <param name="token"></param>
        public DatabaseSelectRowsByKeysDriver(DataReaderBase dataReader, CancellationToken token)
        {
            // Rejected here because the connector, dialect and every query below are taken from
            // the reader; a null reader would fail only later.
            if (dataReader is null)
                throw new ArgumentNullException(nameof(dataReader));

            _dataReader = dataReader;
            _connector = dataReader.Connector;
            _sqlDialect = dataReader.SqlDialect;
            _cancellationToken = token;
        }

        /// <summary>
        /// Gets the connector.
        /// </summary>
        /// <value>
        /// The connector.
        /// </value>
        public DbDataConnectorBase Connector
        {
            get { return _connector; }
        }



        /// <summary>
        /// Gets the data reader.
        /// </summary>
        /// <value>
        /// The data reader.
        /// </value>
        public DataReaderBase DataReader
        {
            get { return _dataReader; }
        }

            /// <summary>
            /// Gets the SQL dialect.
            /// </summary>
            /// <value>
            /// The SQL dialect.
            /// </value>
            public SqlDialectBase SqlDialect
        {
            get { return _sqlDialect; }
        }

        /// <summary>
        /// Gets the cancellation token.
        /// </summary>
        /// <value>
        /// The cancellation token.
        /// </value>
        public CancellationToken CancellationToken
        {
            get { return _cancellationToken; }
        }

        /// <summary>
        /// Runs the select action and return a dataset.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public Task<Morph.CSContracts.Database.DbDataset> RunSelectAsync(SelectDbRowsAction action, ParameterCollection parameters)
        {
            var text = action.TableName.GetTextValue(parameters);
            var tableName = SqlDialect.ParseTableName(text);

            return RunSelectAsync(
                action.FirstInput.Dataset,
                tableName,
                action.DbColumnNames,
                action.MatchingColumns,
                Connector.CommandTimeout);
        }

        /// <summary>
        /// Runs the select action and return a dataset.
        /// </summary>
        /// <param name="dataset">The dataset</param>
        /// <param name="targetTable">The target table.</param>
        /// <param name="selectedColumns">The selected columns.</param>
        /// <param name="matchingColumns">The matching columns.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// </exception>
        /// <exception cref="System.Exception"></exception>
        /// <exception cref="System.AggregateException"></exception>
        public async Task<DbDataset> RunSelectAsync(Morph.FSContracts.Dataset dataset,
            DbTable targetTable, StringCollection selectedColumns, NamePairCollection matchingColumns, int timeout)
        {
            CancellationToken.ThrowIfCancellationRequested();

            // Fails fast for dialects the temp-table matching is not used with, before any columns
            // are read or any table is created.
            dbu.ForbidDialects(
                SqlDialect,
                typeof(AthenaDialect),
                typeof(BigQueryDialect),
                typeof(DenodoDialect),
                typeof(HiveDialect),
                typeof(OtherSqlDialect));

            var tableColumns = DataReader.GetColumns(targetTable, CancellationToken);
            var helper = ParameterBinding.InitFromDataset(dataset, matchingColumns, tableColumns, CancellationToken);
            var dataTable = helper.CreateDataTable();
            var types = helper.GetIndexedColumnTypes();
            var supportsExtended = SqlDialect.IsExtendedDbColumnTypeSupported(DbColumnTypeExtended.Varchar);
            // Checks the key columns' types and nulls before anything is written, so a bad input
            // throws without leaving a temp table to drop.
            TempTableWriter.ValidateDataTableSchema(dataTable, types, SqlDialect.IsNullAllowedInMatching, supportsExtended, CancellationToken);

            //creates a temp table and fills it with data to match
            DbTable cacheTable;
            // Wraps creation failures in a plain message but lets cancellation pass unchanged, so
            // callers can still tell a cancel from an error.
            try
            {
                var columnNamePairs = helper.GetColumnTypeTuples(SqlDialect);
                cacheTable = await dbu.CreateAndFillTempTableAsync(
                    DataReader,
                    targetTable,
                    columnNamePairs,
                    dataTable,
                    timeout,
                    CancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Only the message is kept; the inner exception and its stack trace are not
                // attached.
                throw new Exception($"Create DB temp table failed. {ex.Message}");
            }

            // Checked again after the temp table exists; a cancel here throws before the query and
            // also skips the drop in the finally block below.
            CancellationToken.ThrowIfCancellationRequested();

            //runs the select where
            var selectedColumnsList = DataConnectorHelpers.FilterDbColumns(tableColumns, selectedColumns);
            // Selects target rows with a matching row in the temp table, using the key column
            // pairs; whether null keys match follows the dialect's setting.
            var sql = SqlDialect.GenerateSelectWhereExistsCommand(targetTable, cacheTable, selectedColumnsList, helper.GetIndexedMatchingColumnsTuples(), SqlDialect.IsNullAllowedInMatching);

            // Holds the query failure so the drop step can report both errors together.
            Exception exTryDropTable = null;
            DbDataset result;
            // The temp table is dropped whether the query succeeds or throws, once the query has
            // started.
            try
            {
                result = DataReader.RunQuery(sql, CancellationToken);
            }
            catch (Exception ex2)
            {
                exTryDropTable = ex2;
                throw;
            }
            finally
            {
                // drop table
                if (!DataReader.TryDropTable(cacheTable, timeout))
                {
                    // A drop failure replaces a successful result with an exception; after a query
                    // failure both errors go out in one AggregateException.
                    if (exTryDropTable is null)
                        throw new Exception(string.Format(Defs.Localization.DriverBase_Select_Driver_FailedToDropTempTable, cacheTable.FullName));
                    else
                        throw new AggregateException(
                            new Exception($"Failed to drop a table used for cached data : {cacheTable.FullName}"),
                            exTryDropTable);
                }
            }
            return result;
        }
    }
}
