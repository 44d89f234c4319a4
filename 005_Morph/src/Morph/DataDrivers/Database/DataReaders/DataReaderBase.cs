/*
 * Runs SQL against a database through connections made by the connector, and builds the schema,
 * table and column lookups, value lists, DDL commands and savepoint operations of the data drivers
 * on top of that. A path that takes only SQL text opens its own connection and disposes it when
 * done, while the OnConnection and OnTransaction variants use the caller's objects and leave them
 * open. Queries produced by SqlDialect run either through RunQuery, which buffers every row into a
 * DbDataset, or through ExecuteReader, which streams rows to a callback. Non-query commands pass
 * through the RunCommand variants to ExecuteNonQuery. Subclasses supply the schema, table and
 * column listings and may override reader configuration, truncation and column comments.
 */
using Morph.CSContracts.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DbColumn = Morph.CSContracts.Database.DbColumn;
using System.Data.Odbc;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Diag = System.Diagnostics;
using Morph.FSContracts;
using Microsoft.Data.SqlClient;

namespace Morph.DataDrivers.Database.DataReaders
{
    public abstract partial class DataReaderBase : ISchemasListReader, IMetadataReader, ITablesListReader, IColumnsListReader
    {
        /// <summary>
        /// Stores the connector and dialect used by every later call. The database name is captured
        /// once, so a connector name that is null or only whitespace is kept as an empty string
        /// rather than null.
        /// </summary>
        public DataReaderBase(DbDataConnectorBase connector, SqlDialectBase dialect)
        {
            Connector = connector;
            SqlDialect = dialect;
            // For example, a connector name of "  " gives String.Empty, while "sales" is kept
            // exactly as given.
            DatabaseNameUnsafe = !String.IsNullOrWhiteSpace(connector.DatabaseName) ? connector.DatabaseName : String.Empty;
        }

        public DbDataConnectorBase Connector { get; private set; }

        public SqlDialectBase SqlDialect { get; private set; }

        public string DatabaseNameUnsafe { get; private set; }

        /// <summary>
        /// The default of true can be overridden by readers whose driver cannot run several
        /// statements in one command text.
        /// </summary>
        public virtual bool IsMultipleStatementsSupported { get { return true; } }

        /// <summary>
        /// The mode is handed to BufferedDbReader when RunQuery buffers rows, so an override
        /// changes how every buffered result treats DateTimeOffset values.
        /// </summary>
        public virtual DateTimeOffsetConversionMode DateTimeOffsetMode
        {
            get { return DateTimeOffsetConversionMode.None; }
        }

        /// <summary>
        /// Each call yields a new connection from the connector, and the caller owns it: it must
        /// open and dispose it.
        /// </summary>
        public DbConnection CreateConnection() 
            => Connector.CreateConnection();

        /// <summary>
        /// Gives commandAction a configured command on a freshly opened connection. Both the
        /// command and the connection are disposed as soon as the action returns or throws, so the
        /// action must finish all reading before it returns.
        /// </summary>
        private void ExecuteReader(string commandText, DbParameter[] parameters, Action<DbCommand> commandAction, CancellationToken token)
        {
            // The check comes before the connection is opened, so a request that is already
            // cancelled costs no round trip to the server.
            token.ThrowIfCancellationRequested();
            using var connection = CreateConnection();
            connection.Open();
            using var command = CreateCommand(connection, commandText, token, parameters);
            commandAction(command);
        }

        /// <summary>
        /// Builds a text command that uses the connector's SelectTimeout and carries the given
        /// parameters. If anything fails before the command is returned, including a cancellation
        /// found at the final check, the command is disposed first so it does not leak.
        /// </summary>
        private DbCommand CreateCommand(DbConnection connection, string commandText, CancellationToken token, DbParameter[] parameters)
        {
            token.ThrowIfCancellationRequested();
            var command = connection.CreateCommand();
            try
            {
                command.CommandText = commandText;
                command.CommandType = CommandType.Text;
                command.CommandTimeout = Connector.SelectTimeout;
                // An empty parameters array skips the loop and leaves the command without
                // parameters. Each DbParameter object is added as given, so the same instance
                // cannot be reused on two live commands.
                if (parameters.Length > 0)
                    for (int i = 0; i < parameters.Length; i++)
                        command.Parameters.Add(parameters[i]);
                // Cancellation is checked a second time because filling the command may take time.
                // The catch below disposes the half-built command.
                token.ThrowIfCancellationRequested();
                return command;
            }
            catch (Exception)
            {
                command.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Executes command and returns reader keeping the connection opened
        /// </summary>
        public DbDataReader ExecuteReaderOnConnection(DbConnection connection, string commandText, CancellationToken token,
            params DbParameter[] parameters)
        {
            // The reader is returned still open on the caller's connection. The caller must
            // dispose the reader and keep the connection open until reading has finished.
            using var command = CreateCommand(connection, commandText, token, parameters);
            var reader = command.ExecuteReader();
            ConfigureDbDataReader(reader);
            return reader;
        }

        /// <summary>
        /// Streams each row to readAction on a private connection. The reader passed to readAction
        /// is only valid during that call, because the reader, command and connection are disposed
        /// when this method returns.
        /// </summary>
        public void ExecuteReader(
            string commandText, 
            CancellationToken token,
            Action<DbDataReader> readAction,
            params DbParameter[] parameters)
        {
            // ExecuteReader runs before the token is checked, so cancellation is noticed only once
            // the server has answered. After that it is checked once per row.
            ExecuteReader(commandText, parameters, command =>
            {
                using var reader = command.ExecuteReader();
                token.ThrowIfCancellationRequested();
                ConfigureDbDataReader(reader);
                if (reader.HasRows)
                    while (reader.Read())
                    {
                        // When cancellation is requested mid-stream, the command is cancelled
                        // first so the server stops sending rows. Only then is
                        // OperationCanceledException thrown.
                        if (token.IsCancellationRequested)
                        {
                            command.Cancel();
                            token.ThrowIfCancellationRequested();
                        }
                        readAction(reader);
                    }

            }, token);
        }

        /// <summary>
        /// Works the same way as the callback overload but keeps each value readFunc returns, in
        /// row order. A query with no rows gives an empty list, not null.
        /// </summary>
        public List<T> ExecuteReader<T>(string commandText, CancellationToken token, Func<DbDataReader, T> readFunc,
            params DbParameter[] parameters)
        {
            var result = new List<T>();
            ExecuteReader(commandText, parameters, command =>
            {
                using var reader = command.ExecuteReader();
                token.ThrowIfCancellationRequested();
                ConfigureDbDataReader(reader);
                if (reader.HasRows)
                    while (reader.Read())
                    {
                        if (token.IsCancellationRequested)
                        {
                            command.Cancel();
                            token.ThrowIfCancellationRequested();
                        }
                        result.Add(readFunc(reader));
                    }
            }, token);
            return result;
        }

        public List<DbTable> GetFilteredAndOrderedTablesAndViews(CancellationToken token)
        {
            // Uses the schema filter configured on the connector. The overload below then sorts
            // the result by schema and then by name.
            return GetFilteredAndOrderedTablesAndViews(SchemasFilter.FromConnector(Connector), token);
        }

        public List<DbTable> GetFilteredAndOrderedTablesAndViews(SchemasFilter filter, CancellationToken token)
        {
            // The ordering is applied here instead of in the subclasses, so _GetTablesAndViews may
            // return tables in any order.
            return _GetTablesAndViews(filter, token)
                .OrderBy(a => a.Schema)
                .ThenBy(a => a.Name).ToList();
        }

        public List<DbTable> GetAllTablesAndViews(CancellationToken token)
        {
            // An empty filter returns tables from every schema. The result is left in whatever
            // order the subclass produces.
            return _GetTablesAndViews(SchemasFilter.CreateEmpty(), token);
        }

        protected abstract List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token);

        public List<string> GetAllSchemas(CancellationToken token)
        {
            return _GetSchemas(SchemasFilter.CreateEmpty(), token);
        }

        public List<string> GetFilteredSchemas(CancellationToken token)
        {
            return _GetSchemas(SchemasFilter.FromConnector(Connector), token);
        }

        public List<string> GetFilteredSchemas(SchemasFilter filter, CancellationToken token) => _GetSchemas(filter, token);

        /// <summary>
        /// Reads schema names from the system catalog. If that query fails for any reason other
        /// than cancellation, the names are derived from the table list instead, and the filter is
        /// applied to either result.
        /// </summary>
        public List<string> _GetSchemas(SchemasFilter filter, CancellationToken token)
        {
            List<string> list;
            try
            {
                list = _GetSchemasFromSystemTable(token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown before the general catch. Otherwise a cancelled request
                // would trigger the slower table-list fallback.
                throw;
            }
            catch (Exception)
            {
                // The fallback lists every table and view, so it can be much slower than the
                // system-table query on large databases.
                List<DbTable> tablesAndViews = GetAllTablesAndViews(token);
                token.ThrowIfCancellationRequested();
                // Tables with a null or empty schema are skipped, and duplicates are collapsed.
                // For example, tables a.t1, a.t2, b.v1 and an unqualified x give ["a", "b"].
                list = tablesAndViews
                    .Select(a => a.Schema).Where(a => !String.IsNullOrEmpty(a))
                    .Distinct()
                    .OrderBy(a => a)
                    .ToList();
            }

            // An inactive filter keeps every name. An active one keeps only the names for which
            // IsAllowed returns true, in the existing order.
            if (filter.IsActive)
            {
                list = list.FindAll(filter.IsAllowed);
            }

            return list;
        }

        protected abstract List<string> _GetSchemasFromSystemTable(CancellationToken token);

        /// <summary>
        /// Returns array of restrictions to use in GetSchema method for the specified table
        /// </summary>
        /// <param name="table"></param>
        public virtual string[] GetColumnsSchemaRestrictions(DbTable table)
        {
            // The array follows the ADO.NET GetSchema restriction order of catalog, schema and
            // table. A null catalog leaves that position unrestricted.
            return new string[] { null, table.Schema, table.Name };
        }

        /// <summary>
        /// Treats both an empty table reference and an empty column list as errors. Callers can
        /// therefore rely on getting at least one column.
        /// </summary>
        public List<DbColumn> GetColumns(DbTable table, CancellationToken token)
        {
            if (table.IsEmpty)
                throw new Exception("Имя таблицы не указано.");
            var cols = _GetColumns(table, token);
            // An empty column list is reported as a single error. The message states that the
            // table has no columns or that access to it is denied, because the two cases cannot be
            // told apart here.
            if (cols.Count == 0)
            {
                throw new Exception(
                    "Таблица " + table.FullName + " не содержит полей, либо отсутствует доступ к таблице.");
            }
            return cols;
        }

        public async Task<DbColumn> GetColumnByNameAsync(DbTable table, string columnName, CancellationToken cancellationToken)
        {
            // SingleOrDefault also throws InvalidOperationException if two columns share the name.
            // An absent name throws an Exception whose message includes the table name wrapped by
            // the dialect.
            return (await GetColumnsAsync(table, cancellationToken)).SingleOrDefault(a => a.Name == columnName)
                    ?? throw new Exception($"Столбец '{columnName}' не найден в таблице {SqlDialect.WrapDbTableName(table)}.");
        }

        protected abstract List<DbColumn> _GetColumns(DbTable table, CancellationToken token);

        /// <summary>
        /// The default implementation always returns an empty list. Override to implement.
        /// </summary>
        public virtual List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
        {
            return new List<DbColumnComment>();
        }

        /// <summary>
        /// Returns column comments ignoring any errors.
        /// </summary>
        public List<DbColumnComment> GetColumnCommentsSafe(DbTable table, CancellationToken token)
        {
            try
            {
                return GetColumnComments(table, token);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                return new List<DbColumnComment>();
            }
        }

        /// <summary>
        /// Takes Query object, converts to SQL and discovers resulting columns.
        /// </summary>
        /// <param name="mainModelWrapper"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Dictionary<string, DbColumnType> GetExpressionTypes(SqlQueryModelWrapper mainModelWrapper, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var mainModel = mainModelWrapper.Model;
            var expressions = mainModel.Expressions;

            // Every expression becomes a plain, unsorted and unaggregated select item. This keeps
            // the generated SQL limited to the expressions themselves.
            var selectItems = new SqlSelectItemCollection(expressions.Select(a => new SqlSelectItem(a, SqlSortOrder.None, SqlAggregationType.None)));
            var with = new Dictionary<string, DbColumnType>();
            // With no expressions, nothing would be selected. The empty map is returned before any
            // SQL is generated or any connection is opened.
            if (expressions.Count == 0)
                return with;

            // SelectAllRows = false together with Rows = 1 limits the query to one row, so type
            // discovery stays cheap even on a large table.
            var model2 = new SqlQueryModel
            {
                TableName = mainModel.TableName,
                Expressions = expressions,
                SelectItems = selectItems,
                SelectAllRows = false,
                Rows = new TypifiedNumber(1)
            };
            // WithSqlQueryModel keeps the wrapper's other settings but swaps in the reduced model,
            // so parameters can still be inserted into the SQL.
            var sql = SqlDialect.GenerateSql(mainModelWrapper.WithSqlQueryModel(model2), true);

            using var connection = CreateConnection();
            token.ThrowIfCancellationRequested();
            connection.Open();
            using var command = connection.CreateCommand();
            token.ThrowIfCancellationRequested();
            command.CommandText = sql;
            command.CommandTimeout = Connector.SelectTimeout;
            // The registration cancels the running command if the token fires during execution.
            // Disposing it at the end of the method removes the callback.
            using var ctReg = RegisterCommandCancellation(token, command);
            using var reader = command.ExecuteReader();
            token.ThrowIfCancellationRequested();
            ConfigureDbDataReader(reader);
            foreach (var expression in expressions)
            {
                // Columns are looked up by expression name, so the generated SQL must alias each
                // expression with its own name. A missing alias makes GetOrdinal fail.
                var i = reader.GetOrdinal(expression.Name);
                var type = TypeConverter.TypeToDbColumnType(reader.GetFieldType(i));
                with.Add(expression.Name, type);
            }
            return with;
        }

        /// <summary>
        /// Returns Expression types for aggregated only
        /// </summary>
        /// <param name="mainModel"></param>
        /// <returns></returns>
        public static Dictionary<string, DbColumnType> GetAggregatedColumnTypes(SqlQueryModel mainModel)
        {
            if (mainModel == null)
                throw new ArgumentNullException(nameof(mainModel));
            return mainModel.SelectItems.Where(a => a.Aggregation != SqlAggregationType.None)
                .ToDictionary(a => a.Name, a => ResolveAggregatedType(a.ColumnType, a.Aggregation));
        }

        /// <summary>
        /// Converts type of column to resulting type (in case of aggregated non-true)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="aggregation"></param>
        /// <returns></returns>
        static internal DbColumnType ResolveAggregatedType(DbColumnType type, SqlAggregationType aggregation)
        {
            switch (aggregation)
            {
                case SqlAggregationType.Count:
                case SqlAggregationType.CountDistinct:
                case SqlAggregationType.Sum:
                case SqlAggregationType.Avg:
                    return DbColumnType.Number;
                case SqlAggregationType.Min:
                case SqlAggregationType.Max:
                case SqlAggregationType.Any:
                case SqlAggregationType.GroupConcatenate:
                case SqlAggregationType.ListDistinct:
                case SqlAggregationType.ListDistinctMax:
                    return type;
                default:
                    // An aggregation value not listed above throws instead of guessing a type. A
                    // newly added aggregation type must therefore be added to one of the two
                    // groups.
                    throw new UnsupportedEnumValueException(aggregation);
            }
        }

        /// <summary>
        /// Executes the specified SQL in the specified ADO.NET transaction object and returns the data set or an empty data set
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="sql"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public virtual DbDataset RunQueryOnTransaction(DbTransaction transaction, string sql, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(sql))
                return DbDataset.CreateEmpty();
            using var command = transaction.Connection.CreateCommand();
            // Most providers reject a command on a connection that has an active transaction
            // unless the command is enlisted in that transaction.
            command.Transaction = transaction;
            return RunQuery(command, sql, token);
        }

        /// <summary>
        /// Executes the specified SQL on the specified database connection and returns the data set or an empty data set
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="sql"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public virtual DbDataset RunQueryOnConnection(DbConnection connection, string sql, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(sql))
                return DbDataset.CreateEmpty();
            using var command = connection.CreateCommand();
            return RunQuery(command, sql, token);
        }

        /// <summary>
        /// Executes the specified QUERY object and returns the data set by invoking RunQuery(sql)
        /// </summary>
        /// <param name="query"></param>
        /// <param name="parameters"></param>
        /// <param name="metaDataset"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public DbDataset RunQuery(Query query, ParameterCollection parameters, MetaDataset metaDataset, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            // QueryBuilder queries are refused until their column and expression types are marked
            // valid, because SQL generation depends on those types. Text queries skip this check.
            if (query.QueryType == SqlQueryType.QueryBuilder && !query.Model.AreColumnAndExpressionTypesValid)
                throw new InvalidOperationException("Для запроса SELECT типы данных столбцов и выражений м.б. не инициализированы.");
            var sql = SqlDialect.GenerateSql(query, parameters, metaDataset, true);
            return RunQuery(sql, token);
        }

        /// <summary>
        /// Executes the specified SQL and returns resulting DataSet or a default empty dataset
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public DbDataset RunQuery(string sql, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(sql))
                return DbDataset.CreateEmpty();
            using var connection = CreateConnection();
            connection.Open();
            using var command = connection.CreateCommand();
            return RunQuery(command, sql, token);
        }

        /// <summary>
        /// The shared core of every RunQuery overload. It executes the SQL, reads all rows into a
        /// BufferedDbReader and builds the dataset, with the token wired to cancel the command
        /// while it runs.
        /// </summary>
        private DbDataset RunQuery(DbCommand command, string sql, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            command.CommandText = sql;
            command.CommandTimeout = Connector.SelectTimeout;
            DbDataReader reader;
            // The registration is disposed last, after the reader, so a cancellation during
            // buffering can still reach the command.
            using var ctReg = RegisterCommandCancellation(token, command);

            try
            {
                reader = command.ExecuteReader();
                ConfigureDbDataReader(reader);
            }
            catch (OdbcException ex) when (this is BigQueryDataReader bqReader)
            {
                throw bqReader.WrapInvalidQueryException(ex, true);
            }
            // The reader is taken into a using scope only after execution succeeds. A failed
            // ExecuteReader leaves nothing to dispose.
            using var readerl = reader;
            token.ThrowIfCancellationRequested();
            try
            {
                // Every row is copied into memory here, so very large results are held in full
                // before the dataset is returned.
                using var builder2 = new BufferedDbReader(reader, DateTimeOffsetMode);
                builder2.AppendRows(SqlDialect, reader, token);
                return builder2.BuildDbDataset(token);
            }
            catch (Exception)
            {
                // On any failure while buffering, the command is cancelled before the reader is
                // disposed, so the server stops producing the rest of the rows. The exception is
                // then rethrown unchanged.
                command.Cancel();
                throw;
            }
        }

        /// <summary>
        /// Configures data reaser before using. Default implementation doies nothing.
        /// </summary>
        /// <param name="reader"></param>
        protected virtual void ConfigureDbDataReader(DbDataReader reader)
        {

        }

        /// <summary>
        /// Registers SQL command cancellation on the specified cancellation token
        /// </summary>
        /// <param name="token"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        CancellationTokenRegistration RegisterCommandCancellation(CancellationToken token, DbCommand command)
        {
            // Exceptions from Cancel are swallowed because the callback runs inside whoever calls
            // Cancel on the token source, and a throw there would escape into that caller.
            Action cancelAction = () => { if (command != null) try { command.Cancel(); } catch (Exception) { } };
            // Checked before registering, because Register on an already-cancelled token runs the
            // callback at once, on this thread.
            token.ThrowIfCancellationRequested();
            try
            {
                return token.Register(cancelAction);
            }
            catch (Exception)
            {
                // A registration failure, for example on a disposed token source, is reported as a
                // SystemFailureException instead of being rethrown as it is.
                throw new SystemFailureException($"Не удалось зарегистрировать обработчик отмены выполнения SQL команды.");
            } 
        }

        /// <summary>
        /// Returns the distinct values of one column in ascending order. The column name is taken
        /// as it stands, and no parameter insertion is done.
        /// </summary>
        public Dataset GetColumnValues(DbTable table, string columnName, CancellationToken token)
        {
            var selectItems = new SqlSelectItemCollection();
            selectItems.Add(new SqlSelectItem(SqlSelectItemType.Column, columnName, SqlSortOrder.Ascending));
            var model = new SqlQueryModel
            {
                UseDistinct = true,
                SelectItems = selectItems,
                TableName = new TypifiedText(table.FullName)
            };
            var sql = GenerateSql(new SqlQueryModelWrapper(model), false);
            return RunQuery(sql, token).Dataset;
        }

        /// <summary>
        /// Returns parameter value set for the specific condition
        /// </summary>
        /// <param name="originalModelWrapper">Must not be NULL</param>
        /// <param name="conditionToken">Must not be NULL</param>
        /// <param name="applyFilters"></param>
        /// <param name="isHavingCondition"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Dataset GetConditionValues(SqlQueryModelWrapper originalModelWrapper, ConditionToken conditionToken,
            bool applyFilters, bool isHavingCondition, CancellationToken token)
        {
            if (originalModelWrapper == null)
                throw new ArgumentNullException(nameof(originalModelWrapper));
            if (conditionToken == null)
                throw new ArgumentNullException(nameof(conditionToken));

            string fieldName = conditionToken.Column.Name;

            var sourceModel = originalModelWrapper.Model;

            var selectItem = new SqlSelectItem();
            selectItem.Name = fieldName;
            selectItem.ColumnType = conditionToken.Column.Type;
            selectItem.Type = conditionToken.Column.IsExpression ? SqlSelectItemType.Expression : SqlSelectItemType.Column;
            selectItem.SortOrder = SqlSortOrder.Ascending;
            selectItem.Aggregation = SqlAggregationType.None;
            // A HAVING condition works on an aggregated result, so the source must already select
            // this column with an aggregation. That aggregation is copied onto the new select
            // item.
            if (isHavingCondition)
            {
                var sourceSelectItem = sourceModel.SelectItems.FindByName(fieldName);
                if (sourceSelectItem == null || sourceSelectItem.Aggregation == SqlAggregationType.None)
                {
                    throw new Exception("Столбец " + SqlDialect.WrapName(fieldName) +
                                        " не является агрегированным. Получение значений для столбца невозможно.");
                }
                selectItem.Aggregation = sourceSelectItem.Aggregation;
            }

            var items = new SqlSelectItemCollection
            {
                selectItem
            };
            // For a HAVING list, the other source select items are kept so the grouping stays the
            // same and the aggregate is computed per group, as it is in the original query.
            if (isHavingCondition)
            {
                items.AddRange(sourceModel.SelectItems.Where(a => a.Name != selectItem.Name));
            }

            var model = new SqlQueryModel();
            model.SelectItems = items;
            model.UseDistinct = true;
            model.TableName = sourceModel.TableName.Clone();
            model.SelectAllRows = true;
            model.Expressions = sourceModel.Expressions.Clone();
            model.KnownDataTypes = sourceModel.KnownDataTypes;
            model.AreColumnAndExpressionTypesValid = sourceModel.AreColumnAndExpressionTypesValid;
            // Without applyFilters, a WHERE list ignores every filter and simply lists all
            // distinct column values. A HAVING list always keeps the WHERE clause, because its
            // groups depend on it.
            if (applyFilters || isHavingCondition)
            {
                model.WhereConditionType = sourceModel.WhereConditionType;
                model.WhereConditionTree = sourceModel.WhereConditionTree;
                model.Where = sourceModel.Where;
                if (!isHavingCondition)
                {
                    // When filters apply to a WHERE list, this condition is removed from the
                    // condition tree so the list is not narrowed by the very condition being
                    // edited. A free-text WHERE is kept whole.
                    if (model.WhereConditionType == QueryConditionType.ConditionBuilder)
                    {
                        model.WhereConditionTree = sourceModel.WhereConditionTree.CloneExcept(conditionToken);
                    }
                }
                else
                {
                    // HAVING filters are copied only when applyFilters is set. A ConditionBuilder
                    // tree again drops this condition so the list is not narrowed by itself.
                    if (isHavingCondition && applyFilters)
                    {
                        model.HavingConditionType = sourceModel.HavingConditionType;
                        model.HavingConditionTree = sourceModel.HavingConditionTree;
                        model.Having = sourceModel.Having;
                        if (model.HavingConditionType == QueryConditionType.ConditionBuilder)
                        {
                            model.HavingConditionTree = sourceModel.HavingConditionTree.CloneExcept(conditionToken);
                        }
                    }
                }
            }

            var sql = GenerateSql(originalModelWrapper.WithSqlQueryModel(model), true);
            // Only the first result column is kept. In a HAVING list it is the aggregated item,
            // because that item was placed first in the select list.
            var column = RunQuery(sql, token).Dataset.Fields[0].Column;
            return new Dataset(new Field[]
            {
                new Field(fieldName, column)
            });
        }

        /// <summary>
        /// Lists the distinct results of an aggregated column of a query, grouped the same way as
        /// the query. The column must exist in the query and carry an aggregation.
        /// </summary>
        public Dataset GetColumnAggregatedValues(SqlQueryModelWrapper originalModelWrapper, string columnName, CancellationToken token)
        {
            if (originalModelWrapper == null)
                throw new ArgumentNullException(nameof(originalModelWrapper));
            StringUtil.EnsureNonEmptyStringArgument(columnName, nameof(columnName));
            var originalModel = originalModelWrapper.Model;
            var originalSelectItem = originalModel.SelectItems.FindByName(columnName);
            if (originalSelectItem == null)
                throw new Exception($"Столбец {SqlDialect.WrapName(columnName)} не найден в запросе.");
            if (originalSelectItem.Aggregation == SqlAggregationType.None)
                throw new Exception("Столбец " + SqlDialect.WrapName(columnName) +
                                    " не является агрегированным. Получение значений для столбца невозможно.");

            var selectItems = new SqlSelectItemCollection();
            selectItems.Add(
                new SqlSelectItem(
                    originalSelectItem.Type, 
                    columnName, 
                    0,
                    SqlSortOrder.Ascending, 
                    originalSelectItem.Aggregation, 
                    originalSelectItem.ColumnType));

            // The aggregated column comes first, followed by every non-aggregated item, which act
            // as the grouping columns. Other aggregated items are left out.
            selectItems.AddRange(originalModel.SelectItems.Where(a => a.Aggregation == SqlAggregationType.None));

            // WHERE settings, expressions and known types are carried over from the original
            // model. HAVING settings are not copied, so they do not narrow the values listed.
            var model = new SqlQueryModel()
            {
                TableName = originalModel.TableName.Clone(),
                WhereConditionType = originalModel.WhereConditionType,
                WhereConditionTree = originalModel.WhereConditionTree.Clone(),
                Where = originalModel.Where,
                SelectAllRows = true,
                UseDistinct = originalModel.UseDistinct,
                Expressions = originalModel.Expressions.Clone(),
                KnownDataTypes = originalModel.KnownDataTypes.Clone(),
                AreColumnAndExpressionTypesValid = originalModel.AreColumnAndExpressionTypesValid,
                SelectItems = selectItems
            };

            var sql = GenerateSql(originalModelWrapper.WithSqlQueryModel(model), true);
            return RunQuery(sql, token).Dataset;
        }

        /// <summary>
        /// Returns values of the specified expression in the specified table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="expression">expression to us (clone of original expression object)</param>
        /// <param name="parameters">parameters collection (clone of original collection)</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Dataset GetExpressionValues(DbTable table, SqlExpression expression, ParameterCollection parameters, CancellationToken token)
        {
            var selectItems = new SqlSelectItemCollection(new SqlSelectItem[] { new SqlSelectItem(expression, SqlSortOrder.Ascending, SqlAggregationType.None) });
            var expressions = new SqlExpressionCollection(new SqlExpression[] { expression });
            var model = new SqlQueryModel
            {
                UseDistinct = true,
                SelectItems = selectItems,
                TableName = new TypifiedText(table.FullName),
                Expressions = expressions
            };
            var sql = GenerateSql(new SqlQueryModelWrapper(model, parameters, null), true);
            var result = RunQuery(sql, token).Dataset;
            // The query selects exactly one item, so any other result width is treated as an error
            // instead of picking a column.
            if (result.Width != 1)
                throw new Exception("Размер результата получения значений для выражения '" + expression.Name + "' некорректен.");
            var column = result.Fields[0].Column;
            return new Dataset(new Field[]
            {
                new Field(expression.Name, column)
            });
        }

        /// <summary>
        /// Runs the dialect's row-count query and reads cell (0,0) as a Number cell.
        /// Convert.ToInt32 throws OverflowException for counts above int.MaxValue.
        /// </summary>
        public int GetRowsCount(DbTable table, CancellationToken cancellationToken)
        {
            return Convert.ToInt32(
                (RunQuery(SqlDialect.GenerateRowsCountQuery(table), cancellationToken).Dataset.RefCell(0, 0) as Morph.FSContracts.Cell.Number
                ).Item);
        }

        /// <summary>
        /// Returns MAX of a column across the whole table, or null when the table is empty or every
        /// value is NULL, because the database returns a single NULL row in those cases.
        /// </summary>
        public object GetColumnMaxValue(DbTable table, DbColumn column, CancellationToken cancellationToken)
        {
            var query = new Query
            {
                QueryType = SqlQueryType.QueryBuilder,
                Model = new SqlQueryModel
                {
                    TableName = new TypifiedText(table.FullName, TypifiedTextType.Text),
                    SelectItems = new SqlSelectItemCollection()
                }
            };

            // Some dialects cannot alias MAX(col) with the column's own name. In that case the
            // column is wrapped in an expression named "new_column" so the result gets a different
            // alias.
            if (SqlDialect.IsColumnAliasMayBeEqualToColumnName)
            {
                query.Model.SelectItems.Add(new SqlSelectItem(column, SqlSortOrder.None, SqlAggregationType.Max));
            }
            else
            {
                var expression = new SqlExpression("new_column", SqlDialect.WrapColumnName(column));
                query.Model.Expressions.Add(expression);
                query.Model.SelectItems.Add(new SqlSelectItem(expression, SqlSortOrder.None, SqlAggregationType.Max));
            }

            var sql = SqlDialect.GenerateSql(query, new ParameterCollection(), null, false);
            // The value comes from ExecuteReader, not RunQuery, so it is returned as the
            // provider's raw CLR object and not converted by the dataset layer.
            var result = ExecuteReader(sql,
                cancellationToken,
                reader => reader.IsDBNull(0) ? null : reader.GetValue(0));

            // An aggregate without GROUP BY yields exactly one row. Any other count is reported as
            // a SystemFailureException that includes the actual number of rows.
            if (result.Count == 1)
                return result[0];
            else
                throw new SystemFailureException($"Ошибка при получении максимального значения {SqlDialect.WrapColumnName(column)}. Ожидается 1 строка, возвращено строк: {result.Count}.");
        }

        /// <summary>
        /// Executes a command and ignores any failures.
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="timeout"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>True if command executed successfully, False otherwise</returns>
        public bool TryRunCommand(string sql, int timeout, CancellationToken cancellationToken)
        {
            try
            {
                RunCommand(sql, timeout, false, cancellationToken);
                return true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Executes non-query command specified as SQL string.
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="timeout"></param>
        /// <param name="ignoreCommandExceptions"></param>
        public void RunCommand(string sql, int timeout, bool ignoreCommandExceptions, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var connection = CreateConnection();
            connection.Open();
            using var command = connection.CreateCommand();
            ExecuteNonQuery(command, sql, timeout, ignoreCommandExceptions, cancellationToken);
        }

        /// <summary>
        /// Executes non-query command specified as SQL string using specified transaction object.
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="sql"></param>
        /// <param name="timeout"></param>
        /// <param name="ignoreCommandExceptions"></param>
        /// <param name="cancellationToken"></param>
        public void RunCommandOnTransaction(DbTransaction transaction, string sql, int timeout, bool ignoreCommandExceptions, 
            CancellationToken cancellationToken)
        {
            using var command = transaction.Connection.CreateCommand();
            command.Transaction = transaction;
            ExecuteNonQuery(command, sql, timeout, ignoreCommandExceptions, cancellationToken);
        }

        /// <summary>
        /// Executes non-query command specified as SQL string using specified existing database connection object.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="sql"></param>
        /// <param name="timeout"></param>
        /// <param name="ignoreCommandExceptions"></param>
        /// <param name="cancellationToken"></param>
        public void RunCommandOnConnection(DbConnection connection, string sql, int timeout, bool ignoreCommandExceptions,
            CancellationToken cancellationToken)
        {
            using var command = connection.CreateCommand();
            ExecuteNonQuery(command, sql, timeout, ignoreCommandExceptions, cancellationToken);
        }

        /// <summary>
        /// Combines the requested "table exists" action with dialect support. For NoAction or
        /// Truncate, a dialect with IF NOT EXISTS gets that clause. A dialect without it runs a
        /// plain CREATE whose failure is ignored, so an existing table is left in place.
        /// </summary>
        public void CreateTable(DbTableDefinition tableDefinition, SqlCreateTableExistsAction tableExistsAction, int timeout)
        {
            bool useIfNotExists =
                SqlDialect.IsCreateTableIfNotExistsSupported &&
                (tableExistsAction == SqlCreateTableExistsAction.NoAction ||
                 tableExistsAction == SqlCreateTableExistsAction.Truncate);
            bool ignoreFailure =
                !SqlDialect.IsCreateTableIfNotExistsSupported &&
                (tableExistsAction == SqlCreateTableExistsAction.NoAction ||
                 tableExistsAction == SqlCreateTableExistsAction.Truncate);
            // Drop removes the table first, ignoring a missing table, and then creates it fresh.
            // Truncate empties the table first, ignoring errors, and then creates it if absent.
            // NoAction does no preparation.
            switch (tableExistsAction)
            {
                case SqlCreateTableExistsAction.Drop:
                    DropTable(tableDefinition.Name, SqlDropTruncateNoTableAction.NoAction, timeout);
                    break;
                case SqlCreateTableExistsAction.Truncate:
                    TruncateTable(tableDefinition.Name, SqlDropTruncateNoTableAction.NoAction, timeout);
                    break;
            }
            var command = SqlDialect.GenerateCreateTableCommand(tableDefinition, useIfNotExists, false);
            // DDL runs without a cancellation token, so it cannot be cancelled once started.
            RunCommand(command, timeout, ignoreFailure, CancellationToken.None);
        }

        /// <summary>
        /// Creates a view over the listed columns of the source table, on a private connection,
        /// with no way to cancel it.
        /// </summary>
        public void CreateView(DbTable view, DbTable sourceTable, List<string> columns, int timeout)
        {
            var command = SqlDialect.GenerateCreateViewCommand(view, sourceTable, columns);
            RunCommand(command, timeout, false, CancellationToken.None);
        }

        /// <summary>
        /// Returns true if specified table contains no data, false otherwise.
        /// </summary>
        /// <param name="table"></param>
        public bool IsTableEmpty(DbTable table, DbColumn column, CancellationToken token, DbTransaction transaction = null)
        {
            token.ThrowIfCancellationRequested();
            var model = new SqlQueryModel
            {
                TableName = new TypifiedText(table.FullName),
                SelectItems = new SqlSelectItemCollection(new SqlSelectItem[]
                {
                    new SqlSelectItem(column, SqlSortOrder.None, SqlAggregationType.None)
                }),
                SelectAllRows = false,
                Rows = new TypifiedNumber(1)
            };
            var sql = SqlDialect.GenerateSql(new SqlQueryModelWrapper(model), false);
            var dataset = transaction != null ? RunQueryOnTransaction(transaction, sql, token) : RunQuery(sql, token);
            return dataset.Dataset.Length == 0;
        }

        /// <summary>
        /// The literals are passed to the dialect as already formatted SQL values, in the table's
        /// column order.
        /// </summary>
        public void InsertRow(DbTable table, int timeout, params string[] literals)
        {
            var command = SqlDialect.GenerateInsertRowCommand(table, literals);
            RunCommand(command, timeout, false, CancellationToken.None);
        }

        /// <summary>
        /// Drops (deletes) database table
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <param name="noTableAction"></param>
        /// <param name="timeout">Timeout.</param>
        public void DropTable(string tableName, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            DropTable(SqlDialect.ParseTableName(tableName), noTableAction, timeout);
        }

        /// <summary>
        /// Drops (deletes) database table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="noTableAction"></param>
        /// <param name="timeout">Timeout.</param>
        public void DropTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            bool nativeDropIfExists = noTableAction == SqlDropTruncateNoTableAction.NoAction && SqlDialect.IsDropTableIfExistsSupported;
            bool ignoreFailure = noTableAction == SqlDropTruncateNoTableAction.NoAction && !SqlDialect.IsDropTableIfExistsSupported;
            var command = SqlDialect.GenerateDropTableCommand(table, nativeDropIfExists);
            RunCommand(command, timeout, ignoreFailure, CancellationToken.None);
        }

        public bool TryDropTable(DbTable table, int timeout)
        {
            // A plain DROP with no IF EXISTS, so a missing table is reported as false instead of
            // an exception.
            var command = SqlDialect.GenerateDropTableCommand(table, false);
            return TryRunCommand(command, timeout, CancellationToken.None);
        }

        public void TruncateTable(string tableName, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            TruncateTable(SqlDialect.ParseTableName(tableName), noTableAction, timeout);
        }

        /// <summary>
        /// Truncates database table
        /// </summary>
        /// <param name="table">Schema qualified table object</param>
        /// <param name="noTableAction"></param>
        /// <param name="timeout">Timeout.</param>
        public virtual void TruncateTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            var command = SqlDialect.GenerateTruncateTableCommand(table);
            bool ignoreCommandErrors = (noTableAction == SqlDropTruncateNoTableAction.NoAction);
            RunCommand(command, timeout, ignoreCommandErrors, CancellationToken.None);
        }

        /// <summary>
        /// Deletes all rows from the table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="noTableAction"></param>
        /// <param name="timeout">Timeout.</param>
        public virtual void DeleteAllFromTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout, CancellationToken cancellationToken)
        {
            var command = SqlDialect.GenerateDeleteAllCommand(table);
            bool ignoreCommandErrors = (noTableAction == SqlDropTruncateNoTableAction.NoAction);
            RunCommand(command, timeout, ignoreCommandErrors, cancellationToken);
        }

        /// <summary>
        /// Drops (deletes) database view
        /// </summary>
        /// <param name="view"></param>
        /// <param name="timeout">Timeout.</param>
        public void DropView(DbTable view, int timeout)
        {
            string sql = SqlDialect.GenerateDropViewCommand(view);
            RunCommand(sql, timeout, false, CancellationToken.None);
        }

        /// <summary>
        /// Sets comments to the columns of a database table
        /// </summary>
        public void AddCommentsToColumns(DbTable table, Dictionary<string, string> comments, bool isMultipleStatementsSupported, int timeout)
        {
            if (isMultipleStatementsSupported)
            {
                var sql = SqlDialect.GenerateAddCommentsToColumnsCommand(table, comments);
                RunCommand(sql, timeout, false, CancellationToken.None);
            }
            else
            {
                foreach (var kvp in comments)
                {
                    var command = SqlDialect.GenerateAddCommentToColumnCommand(table, kvp.Key, kvp.Value);
                    RunCommand(command, timeout, false, CancellationToken.None);
                }
            }
        }
        
        /// <summary>
        /// Creates a savepoint in the specified existing transaction
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="saveponitName"></param>
        /// <param name="cancellationToken"></param>
        public void CreateSavepoint(DbTransaction transaction, string saveponitName, CancellationToken cancellationToken)
        {
            RunCommandOnTransaction(transaction, SqlDialect.GenerateSavepointCommand(saveponitName),
                Connector.CommandTimeout, false, cancellationToken);
        }

        /// <summary>
        /// Rolls back to the specified savepoint in the specified existing transaction
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="saveponitName"></param>
        /// <param name="cancellationToken"></param>
        public void RollbackToSavepoint(DbTransaction transaction, string saveponitName, CancellationToken cancellationToken)
        {
            RunCommandOnTransaction(transaction, SqlDialect.GenerateRollbackToSavepointCommand(saveponitName),
                Connector.CommandTimeout, false, cancellationToken);
        }

        /// <summary>
        /// Releases the specified savepoint in the specified existing transaction
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="saveponitName"></param>
        /// <param name="cancellationToken"></param>
        public void ReleaseSavepoint(DbTransaction transaction, string saveponitName, CancellationToken cancellationToken)
        {
            RunCommandOnTransaction(transaction, SqlDialect.GenerateReleaseSavepointCommand(saveponitName), 
                Connector.CommandTimeout, false, cancellationToken);
        }

        /// <summary>
        /// Copies the dialect's system schema names into a new list, so the caller may change it
        /// freely.
        /// </summary>
        public List<string> GetPredefinedSystemSchemas()
        {
            return SqlDialect.SystemSchemas.ToList();
        }

        public string GenerateSql(Query query, ParameterCollection parameters, MetaDataset metaDataset = null, bool insertParameters = true)
        {
            return SqlDialect.GenerateSql(query, parameters, metaDataset, insertParameters);
        }

        /// <summary>
		/// Generates SELECT SQl from SqlModel
		/// </summary>
		/// <returns></returns>
		public string GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            return SqlDialect.GenerateSql(modelWrapper, insertParameters);
        }

        /// <summary>
        /// Generates WHERE statement
        /// </summary>
        public string GenerateWhere(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            // The third argument is false here, as it is in GenerateHaving below.
            return SqlDialect.GetWhereConditions(modelWrapper, insertParameters, false);
        }

        /// <summary>
        /// Generates HAVING statement
        /// </summary>
        public string GenerateHaving(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            return SqlDialect.GetHavingConditions(modelWrapper, insertParameters, false);
        }

        /// <summary>
        /// Inserts parameter values in the specified SQL
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string InsertParameters(ParameterCollection parameters, string sql)
        {
            return SqlDialect.InsertParameters(parameters, sql);
        }

        /// <summary>
        /// Async proxy
        /// </summary>
        public Task<List<string>> GetAllSchemasAsync(CancellationToken token) => Task.FromResult(GetAllSchemas(token));
        public Task<List<string>> GetFilteredSchemasAsync(CancellationToken token) => Task.FromResult(GetFilteredSchemas(token));
        public Task<List<DbTable>> GetAllTablesAndViewsAsync(CancellationToken token) => Task.FromResult(GetAllTablesAndViews(token));
        public Task<List<DbTable>> GetFilteredAndOrderedTablesAndViewsAsync(CancellationToken token) 
            => Task.FromResult(GetFilteredAndOrderedTablesAndViews(token));
        /// <summary>
        /// GetColumnByNameAsync awaits this task, so it also runs synchronously, with the same
        /// empty-table and no-column checks as GetColumns.
        /// </summary>
        public Task<List<DbColumn>> GetColumnsAsync(DbTable table, CancellationToken token) => Task.FromResult(GetColumns(table, token));
    }
}
