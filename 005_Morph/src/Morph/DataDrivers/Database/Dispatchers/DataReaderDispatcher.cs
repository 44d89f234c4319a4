/*
 * Runs database metadata reads, expression-type lookups, condition-value lookups and query imports
 * as cancellable tasks over one data reader, and passes SQL generation straight through to it.
 * Each async method first cancels the earlier call of its own kind, then stores a new
 * CancellationTokenSource in that kind's field and hands its token to
 * TaskUtil.AddCancellationAndRun. The call's finally block clears the field only if it still holds
 * that call's source. Cancelling tables can cascade to columns and then to the query run, and
 * cancelling expression types can cascade to the query run. A field that is not null is what the
 * in-progress checks report as running work.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.DataReaders;
using Morph.FSContracts;

namespace Morph.DataDrivers.Database.Dispatchers {
    /// <summary>
    /// This class is a normative link between our Logic on DataSourceModel and CSharpLogic on Connectors and DataReaders!
    /// Each kind of asynchronous operation can be cancelled; starting a new one cancels the previous one of the same kind.
    /// </summary>
    public class DataReaderDispatcher : ITablesListReaderDispatcher, IDisposable, IColumnsListReaderDispatcher {
        /// <summary>
        /// Each field holds the source of the pending call of one kind, or null when none is
        /// tracked; it is set when a call starts and cleared either by that call's finally block or
        /// by the matching Cancel method.
        /// </summary>
        private CancellationTokenSource getTablesCancellation;
        private CancellationTokenSource getColumnsCancellation;
        private CancellationTokenSource getExpressionTypesCancellation;
        private CancellationTokenSource runQueryCancellation;
        private CancellationTokenSource getConditionValuesCancellation;

        /// <summary>
        /// Lets the factory choose the reader for the connector, so callers need not pick a reader
        /// type themselves.
        /// </summary>
        public DataReaderDispatcher(DbDataConnectorBase connector) : this(DataAccessorsFactory.CreateReader(connector)) {

        }

        /// <summary>
        /// A null reader is rejected here because every operation and both cached properties read
        /// through it.
        /// </summary>
        public DataReaderDispatcher(DataReaderBase dataReader) {
            if (dataReader == null) {
                throw new ArgumentNullException("dataReader");
            }
            DataReader = dataReader;
            // Connector and SqlDialect are copied once from the reader, so they show the reader's
            // values at construction time.
            Connector = DataReader.Connector;
            SqlDialect = DataReader.SqlDialect;
        }

        public DbDataConnectorBase Connector { get; private set; }
        public SqlDialectBase SqlDialect { get; private set; }
        public DataReaderBase DataReader { get; private set; }

        /// <summary>
        /// Only cancels the pending work; each source is still disposed by the using block of the
        /// call that created it.
        /// </summary>
        public void Dispose() {
            CancelAll();
        }

        #region ETL Async 

        /// <summary>
        /// Interface overload: no cascade and no start delay.
        /// </summary>
        public Task<List<DbTable>> GetTablesAndViewsAsync() {
            return GetTablesAndViewsAsync(false);
        }

        /// <summary>
        /// Passing cancelDepending as true also cancels the pending columns read and query run,
        /// because their results depend on the table list; delay is handed to TaskUtil as the start
        /// delay in milliseconds.
        /// </summary>
        public async Task<List<DbTable>> GetTablesAndViewsAsync(bool cancelDepending = false, int delay = 0) {
            //TaskCreationOptions.None - default Value
            //TaskCreationOptions.LongRunning - Creates new Thread (no thread pool is used) - it's useless
            CancelGetTablesAndViews(cancelDepending);
            // The field and the local cts hold the same source, and the finally block compares the
            // two to learn whether a newer call has replaced it.
            using (var cts = getTablesCancellation = new CancellationTokenSource()) {
                try {
                    var token = getTablesCancellation.Token;

                    return await TaskUtil.AddCancellationAndRun(
                        func: () => DataReader.GetFilteredAndOrderedTablesAndViews(token),
                        token: token,
                        creationOptions: TaskCreationOptions.None,
                        millisecondsDelay: delay
                    );
                } finally {
                    // Clearing the field here, before the using block disposes the source, keeps
                    // Cancel calls from reaching a disposed source; a newer call's source that has
                    // already replaced the field is left in place.
                    if (getTablesCancellation == cts) getTablesCancellation = null;
                }
            }
        }

        public Task<List<DbColumn>> GetColumnsAsync(DbTable table) {
            return GetColumnsAsync(table, false);
        }

        /// <summary>
        /// With cancelDepending set, a new columns read also cancels the pending query run.
        /// </summary>
        public async Task<List<DbColumn>> GetColumnsAsync(DbTable table, bool cancelDepending = false, int delay = 0) {
            CancelGetColumns(cancelDepending);
            using (var cts = getColumnsCancellation = new CancellationTokenSource()) {
                try {
                    var token = getColumnsCancellation.Token;
                    return await TaskUtil.AddCancellationAndRun(
                        func: () => DataReader.GetColumns(table, token),
                        token: token,
                        creationOptions: TaskCreationOptions.None,
                        millisecondsDelay: delay
                    );
                } finally {
                    // Trace: call A stores source sA, and call B cancels sA, nulls the field and
                    // stores sB; when A ends, the field holds sB, not sA, so A leaves it and B
                    // stays tracked.
                    if (getColumnsCancellation == cts) getColumnsCancellation = null;
                }
            }
        }

        /// <summary>
        /// With cancelDepending set, a new expression-type lookup also cancels the pending query
        /// run.
        /// </summary>
        public async Task<Dictionary<string, DbColumnType>> GetExpressionTypesAsync(SqlQueryModel model, ParameterCollection parameters, bool cancelDepending = false, int delay = 0) {
            CancelGetExpressionTypes(cancelDepending);
            using (var cts = getExpressionTypesCancellation = new CancellationTokenSource()) {
                try {
                    var token = getExpressionTypesCancellation.Token;
                    // The wrapper gets null as its metadata argument, unlike the condition-values
                    // wrapper, which carries the caller's metaDataset.
                    var sqlQueryModelWrapper = new SqlQueryModelWrapper(model, parameters, null);
                    return await TaskUtil.AddCancellationAndRun(
                        func: () => DataReader.GetExpressionTypes(sqlQueryModelWrapper, token),
                        token: token,
                        creationOptions: TaskCreationOptions.None,
                        millisecondsDelay: delay
                    );
                } finally {
                    if (getExpressionTypesCancellation == cts) getExpressionTypesCancellation = null;
                }
            }
        }

        /// <summary>
        /// This kind has no cascade flag, because nothing is cancelled downstream of a query run.
        /// </summary>
        public async Task<DbDataset> RunQueryAsync(Query query, ParameterCollection parameters, MetaDataset metaDataset, int delay = 0) {
            CancelRunQuery();
            using (var cts = runQueryCancellation = new CancellationTokenSource()) {
                try {
                    var token = runQueryCancellation.Token;
                    return await TaskUtil.AddCancellationAndRun(
                        func: () => {
                            // The options and import driver are built inside the delegate, so they
                            // are created only when TaskUtil invokes it, and the delegate returns
                            // the import's own task, which receives the same token.
                            var options = DatabaseImportDriverOptions.Create(query, parameters, metaDataset);
                            var importDriver = new DatabaseImportDriver(DataReader, options);
                            return importDriver.RunImportAsync(token);
                        },
                        token: token,
                        creationOptions: TaskCreationOptions.None,
                        millisecondsDelay: delay
                    );
                } finally {
                    if (runQueryCancellation == cts) runQueryCancellation = null;
                }
            }
        }


        public async Task<Dataset> GetConditionValuesAsync(SqlQueryModel sqlQueryModel, ConditionToken conditionToken, bool applyFilters, bool isHavingCondition, ParameterCollection parameters,
            MetaDataset metaDataset
        ) {
            // Condition values have no caller-supplied delay, so they always start with zero
            // delay.
            const int delay = 0;
            CancelGetConditionValues();
            using (var cts = getConditionValuesCancellation = new CancellationTokenSource()) {
                try {
                    var token = getConditionValuesCancellation.Token;
                    var sqlQueryModelWrapper = new SqlQueryModelWrapper(sqlQueryModel, parameters, metaDataset);
                    return await TaskUtil.AddCancellationAndRun(
                        func: () => DataReader.GetConditionValues(sqlQueryModelWrapper, conditionToken, applyFilters, isHavingCondition, token),
                        token: token,
                        creationOptions: TaskCreationOptions.None,
                        millisecondsDelay: delay
                    );
                } finally {
                    if (getConditionValuesCancellation == cts) getConditionValuesCancellation = null;
                }
            }
        }

        #endregion

        #region Cancelllation and Diagnostics

        /// <summary>
        /// Cascade with cancelDepending true: tables, then columns (called with true), then the
        /// query run. Expression types and condition values stay untouched.
        /// </summary>
        public void CancelGetTablesAndViews(bool cancelDepending = false) {
            if (getTablesCancellation != null) {
                // Cancel can throw, for example on a source its call has already disposed or when
                // a registered callback throws, and that is ignored so the field is still cleared
                // and any cascade still runs.
                try {
                    getTablesCancellation.Cancel();
                } catch {
                }
                // Nulling the field drops this dispatcher's link to the cancelled call, so a later
                // request starts with a fresh source and the call's own finally block leaves the
                // field alone.
                getTablesCancellation = null;

            }
            if (cancelDepending) CancelGetColumns(true);
        }

        /// <summary>
        /// With cancelDepending true, this also cancels the query run but stops there.
        /// </summary>
        public void CancelGetColumns(bool cancelDepending = false) {
            if (getColumnsCancellation != null) {
                try {
                    getColumnsCancellation.Cancel();
                } catch {
                }
                getColumnsCancellation = null;
            }
            if (cancelDepending) CancelRunQuery();
        }

        /// <summary>
        /// This shares the query-run cascade with columns but is not itself reached from the tables
        /// cascade.
        /// </summary>
        public void CancelGetExpressionTypes(bool cancelDepending = false) {
            if (getExpressionTypesCancellation != null) {
                try {
                    getExpressionTypesCancellation.Cancel();
                } catch {
                }
                getExpressionTypesCancellation = null;
            }
            if (cancelDepending) CancelRunQuery();
        }

        /// <summary>
        /// The end of both cascades, so it takes no flag.
        /// </summary>
        public void CancelRunQuery() {
            if (runQueryCancellation != null) {
                try {
                    runQueryCancellation.Cancel();
                } catch {
                }
                runQueryCancellation = null;
            }
        }

        /// <summary>
        /// This is reached only directly or through CancelAll and never through a cascade.
        /// </summary>
        public void CancelGetConditionValues() {
            if (getConditionValuesCancellation != null) {
                try {
                    getConditionValuesCancellation.Cancel();
                } catch {
                }
                getConditionValuesCancellation = null;
            }
        }

        // ReSharper disable once UnusedMethodReturnValue.Local
        private int GetShortId(CancellationTokenSource cancellationTokenSource) {
            try {
                return cancellationTokenSource.GetHashCode() % 10000;
            } catch (Exception)  {
                return -1;
            }
        }

        // ReSharper disable once UnusedMethodReturnValue.Local
        private int GetShortId(CancellationToken cancellationToken) {
            return cancellationToken.GetHashCode() % 10000;
        }


        /// <summary>
        /// CancelAll cancels tables with cascade, which reaches columns and the import run, and
        /// then condition values and expression types, which are not part of the cascade.
        /// </summary>
        public void CancelAll() {
            CancelGetTablesAndViews(true);
            CancelGetConditionValues();
            CancelGetExpressionTypes();
        }

        /// <summary>
        /// These checks report whether a source is tracked, not whether a task is still running:
        /// right after a Cancel call the field is null even if the cancelled task has not yet
        /// finished.
        /// </summary>
        public bool IsGetTablesInProgress() {
            return getTablesCancellation != null;
        }

        public bool IsGetColumnsInProgress() {
            return getColumnsCancellation != null;
        }

        public bool IsGetExpressionTypesInProgress() {
            return getExpressionTypesCancellation != null;
        }

        public bool IsRunQueryInProgress() {
            return runQueryCancellation != null;
        }

        public bool IsGetConditionValuesInProgress() {
            return getConditionValuesCancellation != null;
        }
        /// <summary>
        /// True if any of the five kinds has a tracked source.
        /// </summary>
        public bool IsAsyncOperationInProgress() {
            return IsGetTablesInProgress() ||
                   IsGetColumnsInProgress() ||
                   IsGetExpressionTypesInProgress() ||
                   IsRunQueryInProgress() ||
                   IsGetConditionValuesInProgress();
        }

        #endregion

        /// <summary>
        /// SQL generation runs synchronously on the calling thread with no cancellation source.
        /// </summary>
        public string GenerateSql(Query query, ParameterCollection parameters, MetaDataset metadataset, bool insertParameters) {
            return DataReader.GenerateSql(query, parameters, metadataset, insertParameters);
        }

        /// <summary>
        /// The model, parameters and metadata are wrapped afresh on each call before going to the
        /// reader.
        /// </summary>
        public string GenerateWhere(SqlQueryModel model, ParameterCollection parameters, MetaDataset metadataset, bool insertParameters) {
            return DataReader.GenerateWhere(
                modelWrapper: new SqlQueryModelWrapper(model, parameters, metadataset),
                insertParameters: insertParameters
            );
        }

        public string GenerateHaving(SqlQueryModel model, ParameterCollection parameters, MetaDataset metadataset, bool insertParameters) {
            return DataReader.GenerateHaving(
                modelWrapper: new SqlQueryModelWrapper(model, parameters, metadataset),
                insertParameters: insertParameters
            );
        }

        public Dictionary<string, DbColumnType> GetAggregatedColumnTypes(SqlQueryModel mainModel) {
            // This is a static call on DataReaderBase, so the result depends only on the model and
            // not on this dispatcher's reader.
            return DataReaderBase.GetAggregatedColumnTypes(mainModel);
        }

        public bool IsColumnAggregationSupported() {
            // Reads the dialect through DataReader rather than the SqlDialect property, although
            // the constructor sets both from the same reader.
            return DataReader.SqlDialect.IsColumnAliasMayBeEqualToColumnName;
        }
    }
}
