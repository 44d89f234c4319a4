using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors.SqlDialects;
using Morph.CSContracts.Util;

using Morph.FSContracts;

namespace Morph.CSContracts.DataConnectors.DataReaders
{
    /// <summary>
    /// Dispatcher class for <code>DataReaderBase</code>
    /// </summary>
    public class DataReaderDispatcher : IDisposable
    {
        #region cancellation sources

        private CancellationTokenSource getTbls_cancel;
        private CancellationTokenSource getCols_cancel;
        private CancellationTokenSource getExprTypes_cancel;
        private CancellationTokenSource runQry_cancel;
        private CancellationTokenSource getColVals_cancel;
        private CancellationTokenSource getExprVals_cancel;

        #endregion

        #region local data

        private DbDataConnectorBase connector;
        /// <summary>
        /// The data connector object being used
        /// </summary>
        public DbDataConnectorBase Connector { get { return connector; } }
        private void setConnector(DbDataConnectorBase value) { connector = value; }

        private SqlDialectBase sqlDialect;
        /// <summary>
        /// the sql dialect object being used
        /// </summary>
        public SqlDialectBase SqlDialect { get { return sqlDialect; } }
        private void setSqlDialect(SqlDialectBase value) { sqlDialect = value; }

        private DataReaderBase dataReader;
        /// <summary>
        /// The data reader object being used
        /// </summary>
        public DataReaderBase DataReader { get { return dataReader; } }
        private void setDataReader(DataReaderBase value) { dataReader = value; }
        #endregion

        /// <summary>
        /// Specifies the DbDataReader object used for operations
        /// </summary>
        /// <param name="dataReader"></param>
        public DataReaderDispatcher(DataReaderBase dataReader)
        {
            // Both the connector and the dialect are read from this reader, so a null reader is
            // rejected before any of them are set.
            if (dataReader == null) { throw (new ArgumentNullException("DataReaderDispatcher.DataReader")); }

            // The reader is stored first because the next two lines read from it through the
            // DataReader property.
            this.setDataReader(dataReader);
            // The connector and dialect are copied once here. There is no setter outside this
            // class, so they stay tied to this reader for the life of the dispatcher.
            this.setConnector(DataReader.Connector);
            this.setSqlDialect(DataReader.SqlDialect);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the current <code>DataReaderObject</code>
        /// </summary>
        public void Dispose() { this.CancelAll(); }

        #endregion


        #region async methods

        /// <summary>
        /// Asynchronous wrapper method for the DbDataReader.GetTablesAndViews method.
        /// </summary>
        /// <returns>A list of table objects</returns>
        public async Task<List<DbTable>> GetTablesAndViewsAsync() { return await this.GetTablesAndViewsAsync(false); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetTablesAndViews method. Waits until
        /// operation is complete or cancelled.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        /// <param name="cancelDepending">Specifies whether dependent operations should also be cancelled</param>
        /// <returns>A list of table objects</returns>
        public async Task<List<DbTable>> GetTablesAndViewsAsync(bool cancelDepending) { return await this.GetTablesAndViewsAsync(cancelDepending, 0); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetTablesAndViews method. Waits until
        /// operation is complete or cancelled or times out.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        /// <param name="timeout">Timeout value</param>
        /// <returns>A list of table objects</returns>
        public async Task<List<DbTable>> GetTablesAndViewsAsync(int timeout) { return await this.GetTablesAndViewsAsync(false, timeout); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetTablesAndViews method. Waits until
        /// operation is complete or cancelled or times out.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        /// <param name="cancelDepending">Specifies whether dependent operations should also be cancelled</param>
        /// <param name="delay">Timeout value</param>
        /// <returns>A list of table objects</returns>
        public async Task<List<DbTable>> GetTablesAndViewsAsync(bool cancelDepending, int delay)
        {
            // The earlier run of this kind is cancelled and its field cleared before a new source
            // is created, so at most one source of each kind is stored at a time. With
            // cancelDepending true, the cascade goes through CancelGetColumns(true) and so also
            // reaches the running query.
            this.CancelGetTablesAndViews(cancelDepending);

            // The using block disposes this source when the call ends, whether it completes, fails
            // or is cancelled. A later CancelGetTablesAndViews may still call Cancel on the
            // disposed source; that call is wrapped in a catch for this reason.
            using (var cts = (this.getTbls_cancel = new CancellationTokenSource()))
            {
                try
                {
                    // The token is copied to a local so the lambda keeps the token of this run
                    // even after the field is replaced or set to null by another call.
                    var cancelToken = getTbls_cancel.Token;
                    // delay is the timeout handed to TaskUtil. The shorter overloads pass 0 when
                    // no timeout is given.
                    return await TaskUtil.AddCancellationAndRun<List<DbTable>>(() =>
                    {
                        return DataReader.GetTablesAndViews(cancelToken);
                    }, cancelToken: cancelToken, delay: delay);
                }
                finally { if (this.getTbls_cancel == cts) { this.getTbls_cancel = null; } }
            }
        }


        /// <summary>
        /// Asynchronous wrapper method for the DbDataReader.GetColumns method.
        /// </summary>
        /// <param name="table">Reference to a table or view object</param>
        /// <returns>A list of columns for the supplied table or view</returns>
        public async Task<List<DbColumn>> GetColumnsAsync(DbTable table) { return await this.GetColumnsAsync(table, false); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetColumns method. Waits until
        /// operation is complete or cancelled.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        public async Task<List<DbColumn>> GetColumnsAsync(DbTable table, bool cancelDepending) { return await this.GetColumnsAsync(table, cancelDepending, 0); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetColumns method. Waits until
        /// operation is complete or cancelled or times out.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        /// <param name="delay">Timeout value</param>
        public async Task<List<DbColumn>> GetColumnsAsync(DbTable table, int delay) { return await this.GetColumnsAsync(table, false, delay); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetColumns method. Waits until
        /// operation is complete or cancelled or times out.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        /// <param name="cancelDepending">Specifies whether dependent operations should also be cancelled</param>
        /// <param name="delay">Timeout value</param>
        public async Task<List<DbColumn>> GetColumnsAsync(DbTable table, bool cancelDepending, int delay)
        {
            // The earlier column read is cancelled before a new source is created. With
            // cancelDepending true, the running query is cancelled as well.
            this.CancelGetColumns(cancelDepending);

            // Disposed when this call ends. The token is read into a local below so that later
            // changes to the field do not reach this run.
            using (var cts = (this.getCols_cancel = new CancellationTokenSource()))
            {
                try
                {
                    var cancelToken = getCols_cancel.Token;
                    return await TaskUtil.AddCancellationAndRun<List<DbColumn>>(() =>
                    {
                        return DataReader.GetColumns(table: table, cancelToken: cancelToken);
                    }, cancelToken: cancelToken, delay: delay);
                }
                finally { if (this.getCols_cancel == cts) { this.getCols_cancel = null; } }
            }
        }


        /// <summary>
        /// Asynchronous wrapper method for the DbDataReader.GetExpressionTypes method.
        /// </summary>
        /// <param name="model">Reference to a query tree object</param>
        /// <param name="parameters">Parameter collection object</param>
        /// <returns>A dictionary of expression texts and result types</returns>
        public async Task<Dictionary<string, DbColumnType>> GetExpressionTypesAsync(SqlQueryModel model, ParameterCollection parameters) { return await this.GetExpressionTypesAsync(model, parameters, false); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetExpressionTypes method. Waits until
        /// operation is complete or cancelled.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        public async Task<Dictionary<string, DbColumnType>> GetExpressionTypesAsync(SqlQueryModel model, ParameterCollection parameters, bool cancelDepending) { return await this.GetExpressionTypesAsync(model, parameters, cancelDepending, 0); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetExpressionTypes method. Waits until
        /// operation is complete or cancelled or times out.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        /// <param name="timeout">Timeout value</param>
        public async Task<Dictionary<string, DbColumnType>> GetExpressionTypesAsync(SqlQueryModel model, ParameterCollection parameters, int timeout) { return await this.GetExpressionTypesAsync(model, parameters, false, timeout); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetExpressionTypes method. Waits until
        /// operation is complete or cancelled or times out.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        /// <param name="cancelDepending">Specifies whether dependent operations should also be cancelled</param>
        /// <param name="delay">Timeout value</param>
        public async Task<Dictionary<string, DbColumnType>> GetExpressionTypesAsync(SqlQueryModel model, ParameterCollection parameters, bool cancelDepending, int delay)
        {
            // The earlier expression-type read is cancelled first. With cancelDepending true, the
            // running query is cancelled too.
            this.CancelGetExpressionTypes(cancelDepending);

            // Disposed when this call ends. The token is read into a local below so that the field
            // can be replaced safely by a later call.
            using (var cts = (this.getExprTypes_cancel = new CancellationTokenSource()))
            {
                try
                {
                    var cancelToken = getExprTypes_cancel.Token;
                    return await TaskUtil.AddCancellationAndRun<Dictionary<string, DbColumnType>>(() =>
                    {
                        return DataReader.GetExpressionTypes(model: model, parameters: parameters, cancelToken: cancelToken);
                    }, cancelToken: cancelToken, delay: delay);
                }
                finally { if (this.getExprTypes_cancel == cts) { this.getExprTypes_cancel = null; } }
            }
        }


        /// <summary>
        /// Asynchronous wrapper method for the DbDataReader.RunQuery method.
        /// </summary>
        /// <param name="query">Reference to a query tree object</param>
        /// <param name="parameters">Collection of query parameters</param>
        /// <returns>A dataset of rows from the data reader's connection</returns>
        public async Task<DbDataset> RunQueryAsync(Query query, ParameterCollection parameters) { return await this.RunQueryAsync(query, parameters, 0); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.RunQuery method. Waits until
        /// operation is complete or cancelled or times out.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        /// <param name="delay">Timeout value</param>
        public async Task<DbDataset> RunQueryAsync(Query query, ParameterCollection parameters, int delay)
        {
            // RunQuery has no cancelDepending flag because no other cancel method is chained from
            // CancelRunQuery.
            this.CancelRunQuery();

            // Disposed when the call ends. The field stays non-null while the query runs, which is
            // what IsRunQueryInProgress reports.
            using (var cts = (this.runQry_cancel = new CancellationTokenSource()))
            {
                try
                {
                    var cancelToken = runQry_cancel.Token;
                    return await TaskUtil.AddCancellationAndRun<DbDataset>(() =>
                    {
                        return DataReader.RunQuery(query, parameters, cancelToken);
                    }, cancelToken: cancelToken, delay: delay);
                }
                finally { if (this.runQry_cancel == cts) { this.runQry_cancel = null; } }
            }
        }


        /// <summary>
        /// Asynchronous wrapper method for the DbDataReader.GetColumnValues method.
        /// </summary>
        /// <param name="table">Reference to a table or view object</param>
        /// <param name="columnName">Name of the column to sample from</param>
        /// <returns>Column of values</returns>
        public async Task<Dataset> GetColumnValuesAsync(DbTable table, string columnName) { return await this.GetColumnValuesAsync(table, columnName, 0); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetColumnValues method. Waits until
        /// operation is complete or cancelled or times out.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        /// <param name="delay">Timeout value</param>
        public async Task<Dataset> GetColumnValuesAsync(DbTable table, string columnName, int delay)
        {
            // Only the earlier column-value read is cancelled. This kind is not part of the table,
            // column or expression-type cascades; only CancelAll reaches it directly.
            this.CancelGetColumnValues();

            // Disposed when the call ends. The token is kept in a local because the field may be
            // cleared while the read is still running.
            using (var cts = (this.getColVals_cancel = new CancellationTokenSource()))
            {
                try
                {
                    var cancelToken = getColVals_cancel.Token;
                    return await TaskUtil.AddCancellationAndRun<Dataset>(() =>
                    {
                        return DataReader.GetColumnValues(table: table, columnName: columnName, cancelToken: cancelToken);
                    }, cancelToken: cancelToken, delay: delay);
                }
                finally { if (this.getColVals_cancel == cts) { this.getColVals_cancel = null; } }
            }
        }


        /// <summary>
        /// Asynchronous wrapper method for the DbDataReader.GetExpressionValues method.
        /// </summary>
        /// <param name="table">Reference to a table or view object</param>
        /// <param name="expression">Reference to a sql expression tree object</param>
        /// <param name="parameters">Collection of query parameters</param>
        /// <returns>Column of values</returns>
        public async Task<Dataset> GetExpressionValuesAsync(DbTable table, SqlExpression expression, ParameterCollection parameters) { return await this.GetExpressionValuesAsync(table, expression, parameters, 0); }

        /// <summary>
        /// Asynchronousyl spawns a thread and makes a call to the DbDataReader.GetExpressionValues method. Waits until
        /// operation is complete or cancelled or times out.
        /// 
        /// If another instance of this type of asynch operation is currently in progress it will be cancelled.
        /// </summary>
        /// <param name="delay">Timeout value</param>
        public async Task<Dataset> GetExpressionValuesAsync(DbTable table, SqlExpression expression, ParameterCollection parameters, int delay)
        {
            // Only the earlier expression-value read is cancelled. No cascade reaches this kind;
            // only CancelAll does.
            this.CancelGetExpressionValues();

            // Disposed when the call ends. The token is kept in a local because the field may be
            // cleared while the read is still running.
            using (var cts = (this.getExprVals_cancel = new CancellationTokenSource()))
            {
                try
                {
                    var cancelToken = getExprVals_cancel.Token;
                    return await TaskUtil.AddCancellationAndRun<Dataset>(() =>
                    {
                        return DataReader.GetExpressionValues(table: table, expression: expression, parameters: parameters, cancelToken: cancelToken);
                    }, cancelToken: cancelToken, delay: delay);
                }
                finally { if (this.getExprVals_cancel == cts) { this.getExprVals_cancel = null; } }
            }
        }

        #endregion


        #region cancel methods

        /// <summary>
        /// Cancels an instance of the async GetTablesAndViews operation if in progress
        /// </summary>
        /// <param name="cancelDepending">Specifies whether dependent operations should also be cancelled</param>
        public void CancelGetTablesAndViews(bool cancelDepending = false)
        {
            // A null field means no run of this kind is tracked, so the call does nothing except
            // the optional cascade.
            if (this.getTbls_cancel != null)
            {
                // Cancel can throw if the source was already disposed by the using block of a
                // finished run. The exception is swallowed, and the field is still cleared.
                try { this.getTbls_cancel.Cancel(); }
                catch { /* ignore - just to prevent crash in debug mode */ }
                // Clearing the field makes IsGetTablesInProgress return false right away, before
                // the cancelled task has actually finished.
                this.getTbls_cancel = null;
            }

            // The cascade continues through CancelGetColumns(true), which also cancels RunQuery,
            // so a single call clears tables, columns and the query.
            if (cancelDepending) { this.CancelGetColumns(true); }
        }


        /// <summary>
        /// Cancels an instance of the async GetColumns operation if in progress
        /// </summary>
        /// <param name="cancelDepending">Specifies whether dependent operations should also be cancelled</param>
        public void CancelGetColumns(bool cancelDepending = false)
        {
            // A null field means no column read is tracked.
            if (this.getCols_cancel != null)
            {
                // Any exception from Cancel on a disposed source is swallowed here, and the field
                // is still cleared afterwards.
                try { this.getCols_cancel.Cancel(); }
                catch { /* ignore - just to prevent crash in debug mode */ }
                this.getCols_cancel = null;
            }

            // Query results depend on the columns, so the cascade continues to the query.
            if (cancelDepending) { this.CancelRunQuery(); }
        }


        /// <summary>
        /// Cancels an instance of the async CancelGetExpressionTypes operation if in progress
        /// </summary>
        /// <param name="cancelDepending">Specifies whether dependent operations should also be cancelled</param>
        public void CancelGetExpressionTypes(bool cancelDepending = false)
        {
            // A null field means no expression-type read is tracked.
            if (this.getExprTypes_cancel != null)
            {
                // Any exception from Cancel on a disposed source is swallowed here, and the field
                // is still cleared afterwards.
                try { this.getExprTypes_cancel.Cancel(); }
                catch { /* ignore - just to prevent crash in debug mode */ }
                this.getExprTypes_cancel = null;
            }

            // Query results depend on expression types, so the cascade continues to the query. The
            // expression-value read is not cancelled here.
            if (cancelDepending) { this.CancelRunQuery(); }

        }


        /// <summary>
        /// Cancels an instance of the async RunQuery operation if in progress
        /// </summary>
        public void CancelRunQuery()
        {
            // End of every cascade; nothing further is cancelled from here.
            if (this.runQry_cancel != null)
            {
                // Any exception from Cancel on a disposed source is swallowed here, and the field
                // is still cleared afterwards.
                try { this.runQry_cancel.Cancel(); }
                catch { /* ignore - just to prevent crash in debug mode */ }
                this.runQry_cancel = null;
            }
        }


        /// <summary>
        /// Cancels an instance of the async GetColumnValues operation if in progress
        /// </summary>
        public void CancelGetColumnValues()
        {
            // Not reached by any cascade, only by direct calls and CancelAll.
            if (this.getColVals_cancel != null)
            {
                // Any exception from Cancel on a disposed source is swallowed here, and the field
                // is still cleared afterwards.
                try { this.getColVals_cancel.Cancel(); }
                catch { /* ignore - just to prevent crash in debug mode */ }
                this.getColVals_cancel = null;
            }
        }


        /// <summary>
        /// Cancels an instance of the async CancelGetExpressionValues operation if in progress
        /// </summary>
        public void CancelGetExpressionValues()
        {
            // Not reached by any cascade, only by direct calls and CancelAll.
            if (this.getExprVals_cancel != null)
            {
                // Any exception from Cancel on a disposed source is swallowed here, and the field
                // is still cleared afterwards.
                try { this.getExprVals_cancel.Cancel(); }
                catch { /* ignore - just to prevent crash in debug mode */ }
                this.getExprVals_cancel = null;
            }
        }


        /// <summary>
        /// Cancels all instances of async methods currently in progress
        /// </summary>
        public void CancelAll()
        {
            // this causes a cascade of cancellations
            this.CancelGetTablesAndViews(true);

            // The table cascade covers tables, columns and the query; column values, expression
            // types and expression values are added here, so Dispose cancels them too.
            this.CancelGetColumnValues();
            this.CancelGetExpressionTypes();
            this.CancelGetExpressionValues();
        }

        #endregion


        #region progress status methods
        /// <summary>
        /// Determines whether an instance of the async GetTablesAndViews operation is in progress
        /// </summary>
        public bool IsGetTablesInProgress() { return this.getTbls_cancel != null; }


        /// <summary>
        /// Determines whether an instance of the async GetColumns operation is in progress
        /// </summary>
        public bool IsGetColumnsInProgress() { return this.getCols_cancel != null; }


        /// <summary>
        /// Determines whether an instance of the async GetExpressionTypes operation is in progress
        /// </summary>
        public bool IsGetExpressionTypesInProgress() { return this.getExprTypes_cancel != null; }


        /// <summary>
        /// Determines whether an instance of the async RunQuery operation is in progress
        /// </summary>
        public bool IsRunQueryInProgress() { return this.runQry_cancel != null; }


        /// <summary>
        /// Determines whether an instance of the async GetColumnValues operation is in progress
        /// </summary>
        public bool IsGetColumnValuesInProgress() { return this.getColVals_cancel != null; }


        /// <summary>
        /// Determines whether an instance of the async CancelGetExpressionValues operation is in progress
        /// </summary>
        public bool IsGetExpressionValuesInProgress() { return this.getExprVals_cancel != null; }


        /// <summary>
        /// Determines whether any async operations are in progress
        /// </summary>
        public bool IsAsyncOperationInProgress()
        {
            // This reports true while any of the six fields is non-null. A field is cleared either
            // by the cancel methods or by the finally block of its own run.
            return (this.IsGetTablesInProgress()
                || this.IsGetColumnsInProgress()
                || this.IsGetExpressionTypesInProgress()
                || this.IsRunQueryInProgress()
                || this.IsGetColumnValuesInProgress()
                || this.IsGetExpressionValuesInProgress()
                );
        }
        #endregion

        #region sql generation methods

        /// <summary>
        /// Generates a SELECT SQL statement based on the supplied query tree. Depending on whether the <paramref name="insertParameters"/> flag is true or false, generates
        /// different types of SQL statements.
        /// 
        /// If no WHERE conditions are specified, no WHERE clause is generated.
        /// </summary>
        /// <param name="query">Query tree to use for building the SELECT statement</param>
        /// <param name="parameters">The parameter collection specified by the user</param>
        /// <param name="insertParameters">Whether generated SQL statement should contain parameter code or actual values in place of parameter code</param>
        /// <returns></returns>
        public string GenerateSql(Query query, ParameterCollection parameters, bool insertParameters) { return this.DataReader.GenerateSql(query, parameters, insertParameters); }

        /// <summary>
        /// Generates a SQL where clause based on the supplied condition tree. Depending on whether the <paramref name="insertParameters"/> flag is true or false, generates
        /// different types of where clauses.
        /// 
        /// The "WHERE" keyword is not included. Only the conditions of the WHERE clause are generated.
        /// </summary>
        /// <param name="tree">Condition tree to use for buidling the WHERE clause</param>
        /// <param name="parameters">The parameter collection specified by the user</param>
        /// <param name="insertParameters">Whether generated WHERE clause should contain parameter code or actual values in place of parameter code</param>
        /// <returns></returns>
        public string GenerateWhere(ConditionTree tree, ParameterCollection parameters, bool insertParameters)
        {
            // The condition type is set to ConditionBuilder so that the reader takes the
            // conditions from the supplied tree. Only these two properties are set on the new
            // model.
            SqlQueryModel model =
            new SqlQueryModel
            {
                ConditionType = QueryConditionType.ConditionBuilder,
                ConditionTree = tree
            };
            // Only the conditions are returned, without the WHERE keyword, as stated in the
            // summary above.
            return this.DataReader.GenerateWhere(model, parameters, insertParameters);
        }

        /// <summary>
        /// This overload uses the caller's model as it is, including its own ConditionType.
        /// </summary>
        public string GenerateWhere(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            return this.DataReader.GenerateWhere(model, parameters, insertParameters);
        }
        #endregion
    }
}
