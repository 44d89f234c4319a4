/*
 * Runs SQL against a database reached through a connector and turns the results into datasets,
 * column types and schema lists, and also runs DDL and other commands. Each public entry point
 * opens its own connection, or uses one or a transaction that the caller supplies. It puts a
 * timeout and cancellation on the command, then either streams rows to a callback or converts
 * every cell into typed proto-columns. Query text comes from the SQL dialect given at
 * construction. Each reader type supplies table, schema and column discovery through the three
 * abstract methods at the end.
 */
namespace Morph.CSContracts.DataConnectors.DataReaders
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.Odbc;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Morph.CSContracts.Conditions;
    using Morph.CSContracts.DataConnectors.DataWriters;
    using Morph.CSContracts.DataConnectors.SqlDialects;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Queries;
    using Morph.CSContracts.Unions;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.DataServices;

    /// <summary>
    /// Provides SQL query execution for database readers
    /// </summary>
    public abstract class DataReaderBase
    {
        /// <summary>
        /// The connector supplies connections, the database name and the SelectTimeout used for
        /// every query command here.
        /// </summary>
        private DbDataConnectorBase _connector;
        /// <summary>
        /// Every SQL string built in this class comes from this dialect, including DDL,
        /// WHERE/HAVING fragments and parameter insertion.
        /// </summary>
        private SqlDialectBase _dialect;
        private string _databaseName;

        /// <summary>
        /// A null connector throws NullReferenceException when its DatabaseName is read; a
        /// connector name that is null or only whitespace is stored as an empty string.
        /// </summary>
        public DataReaderBase(DbDataConnectorBase connector, SqlDialectBase dialect)
        {
            this.SetConnector(connector);
            this.SetDialect(dialect);
            this.SetDatabaseName(!string.IsNullOrWhiteSpace(connector.DatabaseName) ? connector.DatabaseName : string.Empty);
        }

        public DbDataConnectorBase Connector => this._connector;

        private void SetConnector(DbDataConnectorBase connector)
        {
            this._connector = connector;
        }

        public SqlDialectBase SqlDialect => this._dialect;

        private void SetDialect(SqlDialectBase dialect)
        {
            this._dialect = dialect;
        }

        public string DatabaseNameUnsafe => this._databaseName;

        private void SetDatabaseName(string databaseName)
        {
            this._databaseName = databaseName;
        }

        /// <summary>
        /// Every connection is created unopened by the connector; each caller here opens it and
        /// decides who disposes it.
        /// </summary>
        public DbConnection CreateConnection()
        {
            return this.Connector.CreateConnection();
        }

        /// <summary>
        /// Returns an open command whose connection belongs to the caller, who must dispose both.
        /// Cancellation is checked before the connection is opened and again after parameters are
        /// attached. If any step fails, whatever has already been created is disposed before the
        /// exception is rethrown.
        /// </summary>
        private DbCommand CreateSqlCommand(string commandText, CancellationToken token, DbParameter[] parameters)
        {
            token.ThrowIfCancellationRequested();
            DbConnection connection = this.CreateConnection();
            try
            {
                connection.Open();
            }
            catch (Exception)
            {
                // Open failed, so no command exists yet and only the connection is disposed.
                connection.Dispose();
                throw;
            }
            DbCommand command = connection.CreateCommand();
            try
            {
                command.CommandText = commandText;
                command.CommandType = CommandType.Text;
                command.CommandTimeout = this.Connector.SelectTimeout;
                // With an empty parameter array (the params default) the command runs as plain
                // text with no parameters.
                if (parameters.Length > 0)
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        command.Parameters.Add(parameters[i]);
                    }
                }
                token.ThrowIfCancellationRequested();
                return command;
            }
            catch (Exception)
            {
                command.Dispose();
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The caller owns the returned reader and must dispose it. Disposing the command here does
        /// not close the reader, and CommandBehavior.CloseConnection closes the connection when the
        /// reader closes.
        /// </summary>
        public DbDataReader ExecuteReader(string commandText, CancellationToken token, params DbParameter[] parameters)
        {
            using (DbCommand command = this.CreateSqlCommand(commandText, token, parameters))
            {
                return ExecuteReaderClosingOnFailure(command);
            }
        }

        /// <summary>
        /// CloseConnection ties the connection's lifetime to the reader on success. On failure no
        /// reader exists to close it, so the connection is disposed here instead.
        /// </summary>
        private static DbDataReader ExecuteReaderClosingOnFailure(DbCommand command)
        {
            try
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception)
            {
                command.Connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Streams rows to readAction one at a time and returns nothing. The reader and command are
        /// disposed on exit, and that closes the connection through CloseConnection.
        /// </summary>
        public void ExecuteReader(string commandText, CancellationToken token, Action<DbDataReader> readAction, params DbParameter[] parameters)
        {
            using (DbCommand command = this.CreateSqlCommand(commandText, token, parameters))
            {
                using (var reader = ExecuteReaderClosingOnFailure(command))
                {
                    token.ThrowIfCancellationRequested();
                    // With an empty result the callback is never invoked.
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Checked before each row is handed over. Command.Cancel stops the
                            // server-side statement before the OperationCanceledException leaves
                            // the loop and the reader is disposed.
                            if (token.IsCancellationRequested)
                            {
                                command.Cancel();
                                token.ThrowIfCancellationRequested();
                            }
                            readAction(reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the callback overload, but each row is mapped by readFunc and collected. An
        /// empty result gives an empty list, not null.
        /// </summary>
        public List<T> ExecuteReader<T>(string commandText, CancellationToken token, Func<DbDataReader, T> readFunc, params DbParameter[] parameters)
        {
            var result = new List<T>();
            using (DbCommand command = this.CreateSqlCommand(commandText, token, parameters))
            {
                using (var reader = ExecuteReaderClosingOnFailure(command))
                {
                    token.ThrowIfCancellationRequested();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Cancellation seen mid-stream discards the partial list; rows already
                            // mapped are lost with the exception.
                            if (token.IsCancellationRequested)
                            {
                                command.Cancel();
                                token.ThrowIfCancellationRequested();
                            }
                            result.Add(readFunc(reader));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the schema filter the connector itself is configured with.
        /// </summary>
        public List<DbTable> GetFilteredTablesAndViews(CancellationToken token)
        {
            return this._GetTablesAndViews(SchemasFilter.FromConnector(this.Connector), token);
        }

        public List<DbTable> GetFilteredTablesAndViews(SchemasFilter filter, CancellationToken token)
        {
            return this._GetTablesAndViews(filter, token);
        }

        /// <summary>
        /// An empty filter means the abstract lookup is asked for every table and view, without
        /// schema restriction.
        /// </summary>
        public List<DbTable> GetAllTablesAndViews(CancellationToken token)
        {
            return this._GetTablesAndViews(SchemasFilter.CreateEmpty(), token);
        }

        /// <summary>
        /// Cancellation always propagates. Any other failure of the system-table lookup falls back
        /// to deriving schema names from the full table list.
        /// </summary>
        public List<string> GetSchemas(CancellationToken token)
        {
            try
            {
                return this._GetSchemasFromSystemTable(token);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // couldn't get schema names from system table
                // let's try to extract them from parts of table names
                var tables = this.GetAllTablesAndViews(token);
                token.ThrowIfCancellationRequested();
                // Example: tables in schemas "b", "a", "", "a" give ["a", "b"]; blank schemas are
                // dropped and duplicates removed with ordinal-free default string ordering.
                var names =
                    tables
                        .Select(t => t.Schema)
                        .Where(s => !string.IsNullOrWhiteSpace(s))
                        .Distinct()
                        .OrderBy(s => s)
                        .ToList();
                return names;
            }
        }

        /// <summary>
        /// Returns a list of columns for a given table 
        /// </summary>
        public List<DbColumn> GetColumns(DbTable table, CancellationToken token)
        {
            // An empty table descriptor is rejected with the null-argument message, not an
            // ArgumentNullException.
            if (table.IsEmpty)
            {
                throw new Exception(Resources.ExcArgumentCannotBeNull);
            }
            var columns = _GetColumns(table, token);
            // The abstract lookup signals a missing or inaccessible table by returning no columns,
            // so an empty list becomes an exception here.
            if (columns.Count == 0)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.ExcTableDoesNotExistOrNoAccess, table.FullName));
            }
            return columns;
        }

        /// <summary>
        /// Returns no comments by default; reader types that can read column comments override
        /// this.
        /// </summary>
        public virtual List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
        {
            return new List<DbColumnComment>();
        }

        /// <summary>
        /// Returns a list of columns for a table. 
        /// A schema of <paramref name="table" /> may be empty or contain only its unqualified name.
        /// </summary>
        public List<DbColumn> GetColumnsByUnqualifiedTableName(DbTable table, CancellationToken token)
        {
            // With a schema given there is nothing to resolve and the lookup goes straight
            // through.
            if (!string.IsNullOrWhiteSpace(table.Schema))
            {
                return this.GetColumns(table, token);
            }
            // The Where is lazy over the materialized list, so Count and First below re-run the
            // filter without querying the database again.
            var availableTables = this.GetAllTablesAndViews(token).Where(t => t.Name == table.Name);
            var availableCount = availableTables.Count();
            if (availableCount == 0)
            {
                // Falls back to a case-insensitive match, which costs a second full table listing.
                // Example: "orders" with only "Sales.Orders" present fails the exact match and
                // then matches here once.
                availableTables = this.GetAllTablesAndViews(token).Where(t => t.Name.ToUpper() == table.Name.ToUpper());
                availableCount = availableTables.Count();
            }
            if (availableCount == 0)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.ExcSpecificTableNameDoesNotExist, table));
            }
            // An ambiguous name is reported with every matching full name rather than picking one.
            if (availableCount > 1)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.ExcMultipleTablesHaveTheSameName, table, string.Join(", ", availableTables.Select(t => t.FullName))));
            }
            // Only the schema is taken from the match; the caller's spelling of the name is kept,
            // so in the "orders" example the lookup is for Sales.orders.
            var newTable = new DbTable(availableTables.First().Schema, table.Name);
            return this.GetColumns(newTable, token);
        }

        /// <summary>
        /// Learns the result type of each expression by running a one-row SELECT of just the
        /// expressions and reading the reader's field metadata. No row is ever read. Returns an
        /// empty map without touching the database when the model has no expressions.
        /// </summary>
        public Dictionary<string, DbColumnType> GetExpressionTypes(
            SqlQueryModel mainModel,
            ParameterCollection parameters,
            CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var expressions = mainModel.Expressions;
            // Each expression becomes its own select item, so its column in the result carries the
            // expression name and GetOrdinal can find it.
            var selectItems = new SqlSelectItemCollection(expressions.Select(e => e.ToSelectItem()));
            var types = new Dictionary<string, DbColumnType>();
            if (expressions.Count == 0)
            {
                return types;
            }
            // Rows = 1 with SelectAllRows = false limits the probe to one row, keeping the query
            // cheap because only column metadata is needed.
            var model = new SqlQueryModel
            {
                Schema = mainModel.Schema,
                TableName = mainModel.TableName,
                Expressions = expressions,
                SelectItems = selectItems,
                SelectAllRows = false,
                Rows = new TypifiedNumber(1)
            };
            var sql = this.SqlDialect.GenerateSql(parameters, model, true);
            using (DbConnection connection = this.CreateConnection())
            {
                token.ThrowIfCancellationRequested();
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    token.ThrowIfCancellationRequested();
                    command.CommandText = sql;
                    command.CommandTimeout = this.Connector.SelectTimeout;
                    // The registration cancels the command if the token fires while ExecuteReader
                    // is blocked, and disposing it afterwards detaches the callback.
                    using (var cancellationTokenRegistration = this.RegisterCancellation(token, command))
                    {
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            token.ThrowIfCancellationRequested();
                            // Two expressions with the same name make Dictionary.Add throw
                            // ArgumentException; a name missing from the result makes GetOrdinal
                            // throw.
                            foreach (var e in expressions)
                            {
                                int ordinal = reader.GetOrdinal(e.Name);
                                var type = TypeConverter.TypeToDbColumnType(reader.GetFieldType(ordinal));
                                types.Add(e.Name, type);
                            }
                        }
                    }
                }
            }
            return types;
        }

        /// <summary>
        /// Returns column types based on the types of their items computed while parsing (no query is run) 
        /// </summary>
        public static Dictionary<string, DbColumnType> GetAggregatedColumnTypes(SqlQueryModel mainModel)
        {
            if (mainModel == null)
            {
                throw new ArgumentNullException("mainModel");
            }
            // Only aggregated non-column items are included. Example: SUM over a Number expression
            // maps to Number, and COUNT over a Text expression maps to Number. Duplicate names
            // make ToDictionary throw.
            return mainModel.SelectItems
                    .Where(si => si.Type != SqlSelectItemType.Column && si.Aggregation != SqlAggregationType.None)
                    .ToDictionary(si => si.Name, si => DataReaderBase.AggregationReturnType(si.ColumnType, si.Aggregation));
        }

        /// <summary>
        /// Runs on the caller's transaction and connection; only the command is disposed here, so
        /// the connection's state and lifetime stay with the caller.
        /// </summary>
        public virtual DbDataset RunQueryOnTransaction(DbTransaction transaction, string sql, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            // Null or empty SQL returns an empty dataset without creating a command.
            if (string.IsNullOrEmpty(sql))
            {
                return DbDataset.CreateEmpty();
            }
            using (DbCommand command = transaction.Connection.CreateCommand())
            {
                command.Transaction = transaction;
                return RunQuery(command, sql, token);
            }
        }

        /// <summary>
        /// Same as the transaction variant but with no transaction attached; the connection must
        /// already be open.
        /// </summary>
        public virtual DbDataset RunQueryOnConnection(DbConnection connection, string sql, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(sql))
            {
                return DbDataset.CreateEmpty();
            }
            using (DbCommand command = connection.CreateCommand())
            {
                return RunQuery(command, sql, token);
            }
        }

        public DbDataset RunQuery(Query query, ParameterCollection parameters, CancellationToken token)
        {
            // check if the query is valid to some extent
            if (query.QueryType == QueryType.SelectOrView && !query.Model.AreColumnAndExpressionTypesValid)
            {
                var msg = "Query is not valid to the extent that the validator can decide";
                throw new InvalidOperationException(msg);
            }
            // Parameters are inserted into the SQL text itself, so the statement is run with no
            // DbParameter objects.
            var sql = this.SqlDialect.GenerateSql(query, parameters, insertParameters: true);
            return this.RunQuery(sql, token);
        }

        /// <summary>
        /// Opens a dedicated connection for this one query and disposes it, along with the command,
        /// once the dataset is built. All rows are read into memory before returning.
        /// </summary>
        public DbDataset RunQuery(string sql, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(sql))
            {
                return DbDataset.CreateEmpty();
            }
            using (DbConnection connection = this.CreateConnection())
            {
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    return this.RunQuery(command, sql, token);
                }
            }
        }

        /// <summary>
        /// Shared core of every RunQuery overload: sets text and timeout, hooks the token to
        /// Command.Cancel, executes, and converts the full result. The command and its connection
        /// are owned by the caller.
        /// </summary>
        private DbDataset RunQuery(DbCommand command, string sql, CancellationToken token)
        {
            command.CommandText = sql;
            command.CommandTimeout = this.Connector.SelectTimeout;
            using (var cancellationTokenRegistration = this.RegisterCancellation(token, command))
            {
                DbDataReader reader;
                try
                {
                    reader = command.ExecuteReader();
                }
                catch (OdbcException odbcException) when (this is BigQueryDataReader bigQueryReader)
                {
                    throw bigQueryReader.WrapInvalidQueryException(odbcException, encounteredWhenExecutingQuery: true);
                }

                // The reader is declared outside the try so that the exception filter above covers
                // only ExecuteReader, while disposal still covers the conversion.
                using (reader)
                {
                    token.ThrowIfCancellationRequested();
                    DbDataset dataset;
                    try
                    {
                        dataset = this.ConvertReaderResultsToDataset(reader, token);
                    }
                    catch (Exception)
                    {
                        // Any failure during conversion, including cancellation, cancels the
                        // command before the reader is disposed, so the server stops producing the
                        // rest of the result.
                        command.Cancel();
                        throw;
                    }
                    return dataset;
                }
            }
        }

        /// <summary>
        /// Builds one proto-column per result field, then reads every row into them. Column names
        /// and dataset types come from reader metadata before the first Read, so a result with no
        /// rows still yields correctly named, typed empty columns.
        /// </summary>
        private DbDataset ConvertReaderResultsToDataset(DbDataReader reader, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            int j;
            int fieldCount = reader.FieldCount;
            var columns = new ProtoColumn[fieldCount];
            var columnMetas = new KeyValuePair<string, DbColumnType>[fieldCount];
            // GetFieldType is called once per column here rather than once per cell in the row
            // loop.
            var dotnetColumnTypes = new Type[fieldCount]; // let's cache these types for speed
            for (j = 0; j < fieldCount; j++)
            {
                string name = reader.GetName(j);
                Type dotnetType = reader.GetFieldType(j);
                DbColumnType type = TypeConverter.TypeToDbColumnType(dotnetType);
                columns[j] = new ProtoColumn(name);
                dotnetColumnTypes[j] = dotnetType;
                columnMetas[j] = new KeyValuePair<string, DbColumnType>(name, type);
            }
            while (reader.Read())
            {
                // Cancellation is checked once per row, not per cell.
                token.ThrowIfCancellationRequested();
                for (int i = 0; i < fieldCount; i++)
                {
                    try
                    {
                        // For SQLite every cell goes in as an untyped object instead of through
                        // the typed getters below.
                        if (this.SqlDialect is SQLiteDialect)
                        {
                            // we use this ugly hack because SQLite connector driver is seriously flawed
                            columns[i].AddObject(reader.GetValue(i));
                        }
                        else
                        {
                            _AddValueToProtoColumn(columns[i], reader, dotnetColumnTypes[i], i);
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = TypeConverter.CreateErrorMessage(ex, reader, i);
                        columns[i].AddError(message);
                    }
                }
            }
            // Column names and types travel beside the dataset as ordered pairs matching the field
            // order.
            var dataset = DatasetModule.FromProtoColumns(columns);
            return new DbDataset(new Dataset(dataset), columnMetas);
        }

        /// <summary>
        /// Picks a typed getter from the cached .NET field type and appends one value to the
        /// column. emptyStringIsNull is false at the only call in this class, so empty strings are
        /// kept as values.
        /// </summary>
        private static void _AddValueToProtoColumn(ProtoColumn column, DbDataReader reader, Type type, int i, bool emptyStringIsNull = false)
        {
            // Always check for Is_DBNull. Even if DataType==typeof(string) and column is declared as NULL/NOTNULL, types are not reliable as it seems
            // Some sources tend to return nulls for column that is declared as NOT NULL
            // Moreover, Microsoft considers that DbDataReader.IsDBNull() method is hella faster than doing reader[ordinal] == DbNull.Value
            if (reader.IsDBNull(i))
            {
                column.AddNothing();
                return;
            }
            // handle most common cases first
            if (type == typeof(float))
            {
                var val = reader.GetFloat(i);
                column.AddFloat(val);
                return;
            }
            if (type == typeof(double))
            {
                var val = reader.GetDouble(i);
                column.AddDouble(val);
                return;
            }
            if (type == typeof(string))
            {
                var val = reader.GetString(i);
                // Only an exactly empty string counts; whitespace-only strings are kept even when
                // the flag is set.
                if (val == string.Empty && emptyStringIsNull)
                {
                    column.AddNothing();
                    return;
                }
                column.Add(val);
                return;
            }
            if (type == typeof(DateTime))
            {
                column.AddDateTime(reader.GetDateTime(i));
                return;
            }
            if (type == typeof(DateTimeOffset))
            {
                column.AddDateTimeOffset(reader.GetFieldValue<DateTimeOffset>(i));
                return;
            }
            if (type == typeof(int))
            {
                // Integers are stored as decimals; the int to decimal widening is exact for every
                // int and long value.
                column.Add((decimal)reader.GetInt32(i));
                return;
            }
            if (type == typeof(long))
            {
                column.Add((decimal)reader.GetInt64(i));
                return;
            }
            if (type == typeof(decimal))
            {
                column.Add(reader.GetDecimal(i));
                return;
            }
            if (type == typeof(bool))
            {
                column.Add(reader.GetBoolean(i));
                return;
            }
            // unsupported number types (fucking broken piece of crap) - we convert them to decimals to prevent overflow
            // this way the original value is preserved in most cases
            if (type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong))
            {
                // Example: a ulong 18446744073709551615 becomes decimal 18446744073709551615 via
                // Convert.ToDecimal, which holds the full range of each listed type.
                var val = reader.GetValue(i);
                column.Add(Convert.ToDecimal(val));
                return;
            }
            if (type == typeof(byte[]))
            {
                // Binary columns are not converted; each non-null cell becomes an error entry
                // carrying the resource message.
                column.AddError(RestResources.ResRespUnsupportedByteArrays);
                return;
            }
            // convert any unsupported and weird fucked-up types to string
            column.Add(reader.GetValue(i).ToString());
            return;
        }

        /// <summary>
        /// Returns a registration the caller must dispose to unhook Command.Cancel from the token.
        /// An already-cancelled token throws before registering.
        /// </summary>
        private CancellationTokenRegistration RegisterCancellation(CancellationToken token, DbCommand command)
        {
            void Action()
            {
                command.Cancel();
            }
            token.ThrowIfCancellationRequested();
            try
            {
                return token.Register(Action);
            }
            catch (Exception)
            {
                // A failure to register is rethrown as a SystemFailureException, but
                // OperationCanceledException from the check above is not caught here.
                throw new SystemFailureException(Resources.ExcRequestCannotBeCancelled);
            }
        }

        /// <summary>
        /// Lists the distinct values of one column in ascending order with no filters, as a dataset
        /// with a single field.
        /// </summary>
        public Dataset GetColumnValues(DbTable table, string columnName, CancellationToken token)
        {
            var selectItems = new SqlSelectItemCollection { new SqlSelectItem(SqlSelectItemType.Column, name: columnName, sortOrder: SqlSortOrder.Ascending) };
            var model = new SqlQueryModel();
            {
                model.UseDistinct = true;
                model.SelectItems = selectItems;
                model.Schema = table.Schema;
                model.TableName = table.Name;
            };
            var sql = this.GenerateSql(model, new ParameterCollection(), insertParameters: false);
            return this.RunQuery(sql, token).Dataset;
        }

        /// <summary>
        /// Collects the distinct values of the column tested by one condition, ascending, so a
        /// condition editor can offer them. With applyFilters the other WHERE conditions are kept
        /// but the tested one is removed, so the value list is not narrowed by its own condition.
        /// HAVING conditions require the column to be aggregated in the original query.
        /// </summary>
        public Dataset GetConditionValues(
            SqlQueryModel originalModel,
            ConditionToken conditionToken,
            bool applyFilters,
            bool isHavingCondition,
            ParameterCollection parameters,
            CancellationToken token)
        {
            if (originalModel == null)
            {
                throw new ArgumentNullException("originalModel");
            }
            if (conditionToken == null)
            {
                throw new ArgumentNullException("conditionToken");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            var columnName = conditionToken.Column.Name;
            // Expressions stay expressions; the Expressions collection cloned into the model below
            // supplies their definitions.
            var column = new SqlSelectItem { Name = columnName, ColumnType = conditionToken.Column.Type, Type = conditionToken.Column.IsExpression ? SqlSelectItemType.Expression : SqlSelectItemType.Column, SortOrder = SqlSortOrder.Ascending, Aggregation = SqlAggregationType.None };
            if (isHavingCondition)
            {
                // The tested column must exist in the original select list with an aggregation;
                // that aggregation is copied so the value list holds aggregated values.
                var correspondingSelectItem = originalModel.SelectItems.FindByName(columnName);
                if (correspondingSelectItem == null || correspondingSelectItem.Aggregation == SqlAggregationType.None)
                {
                    throw new Exception("For HAVING conditions, the tested column must be aggregated; column " + this.SqlDialect.WrapName(columnName) + " is not aggregated");
                }
                column.Aggregation = correspondingSelectItem.Aggregation;
            }
            var selectItems = new SqlSelectItemCollection { column };
            if (isHavingCondition)
            {
                // For HAVING, the remaining original select items are added after the tested
                // column so the aggregate is computed alongside them; the tested column stays
                // first.
                selectItems.AddRange(originalModel.SelectItems.Where(si => si.Name != columnName));
            }
            var model = new SqlQueryModel
            {
                SelectItems = selectItems,
                UseDistinct = true,
                Schema = originalModel.Schema,
                TableName = originalModel.TableName,
                SelectAllRows = true,
                Expressions = originalModel.Expressions.Clone(),
                KnownDataTypes = originalModel.KnownDataTypes,
                AreColumnAndExpressionTypesValid = originalModel.AreColumnAndExpressionTypesValid
            };
            // For HAVING conditions the WHERE filters are copied even when applyFilters is false,
            // and the full WHERE tree is kept.
            if(applyFilters || isHavingCondition)
            {
                model.WhereConditionType = originalModel.WhereConditionType;
                model.WhereConditionTree = originalModel.WhereConditionTree;
                // Raw conditions have no tree to prune, so a Raw WHERE applies in full, including
                // the tested condition.
                model.Where = originalModel.Where; // needed only for Raw conditions
                if (!isHavingCondition)
                {
                    if (model.WhereConditionType == ConditionTreeType.Tree)
                    {
                        // CloneExcept leaves the original model's tree untouched while dropping
                        // the tested condition from the copy.
                        model.WhereConditionTree = originalModel.WhereConditionTree.CloneExcept(conditionToken);
                    }
                }
                else if (isHavingCondition && applyFilters)
                {
                    // only apply HAVING filters if requested; do not apply WHERE filters, as it does not make sense to filter on having without having HAVING enabled
                    // if applying HAVING filters, replace original area with the current values

                    model.HavingConditionType = originalModel.HavingConditionType;
                    model.HavingConditionTree = originalModel.HavingConditionTree;
                    model.Having = originalModel.Having;

                    if (model.HavingConditionType == ConditionTreeType.Tree)
                    {
                        // As with WHERE, the tested HAVING condition is removed from the cloned
                        // tree; a Raw HAVING is kept whole.
                        model.HavingConditionTree = originalModel.HavingConditionTree.CloneExcept(conditionToken);
                    }
                }
            }
            var sql = this.GenerateSql(model, parameters, insertParameters: true);
            var tempTable = this.RunQuery(sql, token).Dataset;
            // Only the first result column is returned, renamed to the tested column name; any
            // other select items added for HAVING are discarded.
            var lastColumn = tempTable.Fields[0].Column;
            var result = new Dataset(new[] { new Field(columnName, lastColumn) });
            return result;
        }

        /// <summary>
        /// Returns the full result of the original query with the named aggregated column moved to
        /// the front. The original WHERE filters are kept and any HAVING filter is left out, so the
        /// caller sees every aggregated value the HAVING could test.
        /// </summary>
        public Dataset GetColumnAggregatedValues(SqlQueryModel originalModel, string columnName, ParameterCollection parameters, CancellationToken token)
        {
            if (originalModel == null)
            {
                throw new ArgumentNullException("originalModel");
            }
            // Presence is checked before aggregation, so a removed column gets its own message
            // rather than the aggregation one.
            StringUtil.EnsureNonEmptyStringArgument(columnName, "columnName");
            var originalSelectItem = originalModel.SelectItems.FindByName(columnName);
            if (originalSelectItem == null)
            {
                throw new Exception("Cannot retrieve column " + this.SqlDialect.WrapName(columnName) + " from original query as it's no longer present in the query definition");
            }
            if (originalSelectItem.Aggregation == SqlAggregationType.None)
            {
                throw new Exception("For HAVING conditions, the tested column must be aggregated; column " + this.SqlDialect.WrapName(columnName) + " is not aggregated");
            }
            var selectItems = new SqlSelectItemCollection();
            selectItems.Add(new SqlSelectItem(originalSelectItem.Type, name: columnName, constant: 0, sortOrder: SqlSortOrder.Ascending, aggregation: originalSelectItem.Aggregation, columnType: originalSelectItem.ColumnType));
            selectItems.AddRange(originalModel.SelectItems.Where(si => si.Name != columnName));
            var model = new SqlQueryModel
            {
                Schema = originalModel.Schema,
                TableName = originalModel.TableName,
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
            var sql = this.GenerateSql(model, parameters, insertParameters: true);
            return this.RunQuery(sql, token).Dataset;
        }

        /// <summary>
        /// Lists the distinct values of one expression over a table, ascending. The expression is
        /// both defined and selected, and no filters are applied.
        /// </summary>
        public Dataset GetExpressionValues(DbTable table, SqlExpression expression, ParameterCollection parameters, CancellationToken token)
        {
            var selectItems = new SqlSelectItemCollection(new[] { new SqlSelectItem(expression, sortOrder: SqlSortOrder.Ascending, aggregation: SqlAggregationType.None) });
            var expressions = new SqlExpressionCollection(new[] { expression });
            var model = new SqlQueryModel
            {
                UseDistinct = true,
                SelectItems = selectItems,
                Schema = table.Schema,
                TableName = table.Name,
                Expressions = expressions
            };
            var sql = this.GenerateSql(model, parameters, true);
            var tempTable = this.RunQuery(sql, token).Dataset;
            // Expecting exactly one column guards against the generated SQL returning extra
            // fields, which would make Fields[0] ambiguous.
            if (tempTable.Width != 1)
            {
                throw new Exception("Temporary table for expression " + expression.Name + " did not have correct amount of columns");
            }
            var column = tempTable.Fields[0].Column;
            var result = new Dataset(new[] { new Field(expression.Name, column) });
            return result;
        }

        /// <summary>
        /// Turns any failure except cancellation into false; OperationCanceledException still
        /// propagates.
        /// </summary>
        public bool TryRunCommand(string sql, int timeout, CancellationToken cancellationToken)
        {
            try
            {
                this.RunCommand(sql, timeout, ignoreCommandExceptions: false, cancellationToken: cancellationToken);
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
        /// Opens a dedicated connection for the command and disposes it afterwards; the timeout is
        /// passed per call rather than taken from the connector.
        /// </summary>
        public void RunCommand(string sql, int timeout, bool ignoreCommandExceptions, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (DbConnection connection = this.CreateConnection())
            {
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    this.RunCommand(command, sql, timeout, ignoreCommandExceptions, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Runs on the caller's transaction; its connection is neither opened nor disposed here.
        /// </summary>
        public void RunCommandOnTransaction(DbTransaction transaction, string sql, int timeout, bool ignoreCommandExceptions, CancellationToken cancellationToken)
        {
            using (DbCommand command = transaction.Connection.CreateCommand())
            {
                command.Transaction = transaction;
                this.RunCommand(command, sql, timeout, ignoreCommandExceptions, cancellationToken);
            }
        }

        public void RunCommandOnConnection(DbConnection connection, string sql, int timeout, bool ignoreCommandExceptions, CancellationToken cancellationToken)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                this.RunCommand(command, sql, timeout, ignoreCommandExceptions, cancellationToken);
            }
        }

        /// <summary>
        /// Applies the exists-action first (drop or truncate), then issues CREATE. With NoAction or
        /// Truncate, a dialect that supports IF NOT EXISTS gets that clause; otherwise the create
        /// runs with ignoreCommandExceptions set. Example: Truncate on a dialect with the clause
        /// truncates, then runs CREATE ... IF NOT EXISTS with the flag false.
        /// </summary>
        public void CreateTable(DbTableDefinition tableDefinition, SqlCreateTableExistsAction tableExistsAction, int timeout)
        {
            bool ignoreCreationIfExists = this.SqlDialect.IsCreateTableIfNotExistsSupported && (tableExistsAction == SqlCreateTableExistsAction.NoAction || tableExistsAction == SqlCreateTableExistsAction.Truncate);
            bool failIfTableExists = !this.SqlDialect.IsCreateTableIfNotExistsSupported && (tableExistsAction == SqlCreateTableExistsAction.NoAction || tableExistsAction == SqlCreateTableExistsAction.Truncate);
            switch (tableExistsAction)
            {
                case SqlCreateTableExistsAction.Drop:
                    {
                        // NoAction is passed as the missing-table behaviour so a first-time create
                        // does not stop on a table that is not there yet.
                        this.DropTable(tableDefinition.Name, SqlDropTruncateNoTableAction.NoAction, timeout);
                        break;
                    }
                case SqlCreateTableExistsAction.Truncate:
                    {
                        this.TruncateTable(tableDefinition.Name, SqlDropTruncateNoTableAction.NoAction, timeout);
                        break;
                    }
            }
            var sql = this.SqlDialect.GenerateCreateTableCommand(tableDefinition, checkIfNotExists: ignoreCreationIfExists);
            // DDL here runs with CancellationToken.None, so it cannot be cancelled from outside.
            this.RunCommand(sql, timeout, ignoreCommandExceptions: failIfTableExists, cancellationToken: CancellationToken.None);
        }

        public void CreateView(DbTable view, DbTable sourceTable, List<string> columns, int timeout)
        {
            var sql = this.SqlDialect.GenerateCreateViewCommand(view, sourceTable, columns);
            this.RunCommand(sql, timeout, ignoreCommandExceptions: false, cancellationToken: CancellationToken.None);
        }

        /// <summary>
        /// Selects one row of one column; the table is empty exactly when that probe returns no
        /// rows. When a transaction is given, the probe runs inside it and sees that transaction's
        /// uncommitted changes.
        /// </summary>
        public bool IsTableEmpty(DbTable table, DbColumn column, CancellationToken token, DbTransaction transaction = null)
        {
            token.ThrowIfCancellationRequested();
            var queryModel = new SqlQueryModel
            {
                Schema = table.Schema,
                TableName = table.Name,
                SelectItems = new SqlSelectItemCollection(new[] { new SqlSelectItem(column, sortOrder: SqlSortOrder.None, aggregation: SqlAggregationType.None) }),
                SelectAllRows = false,
                Rows = new TypifiedNumber(1)
            };
            var sql = this.SqlDialect.GenerateSql(new ParameterCollection(), queryModel, insertParameters: false);
            var result = transaction == null ? this.RunQuery(sql, token) : this.RunQueryOnTransaction(transaction, sql, token);
            return result.Dataset.Length == 0;
        }

        public void InsertRow(DbTable table, int timeout, params string[] literals)
        {
            var sql = this.SqlDialect.GenerateInsertRowCommand(table, literals);
            this.RunCommand(sql, timeout, ignoreCommandExceptions: false, cancellationToken: CancellationToken.None);
        }

        /// <summary>
        /// The string is split into schema and name by the dialect before delegating.
        /// </summary>
        public void DropTable(string tableName, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            this.DropTable(this.SqlDialect.ParseTableName(tableName), noTableAction, timeout);
        }

        /// <summary>
        /// With NoAction, a dialect that supports DROP ... IF EXISTS gets that clause; one that
        /// does not runs a plain DROP with ignoreCommandExceptions set. Any other action runs a
        /// plain DROP with the flag false.
        /// </summary>
        public void DropTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            bool supportsExistsCheck = noTableAction == SqlDropTruncateNoTableAction.NoAction && this.SqlDialect.IsDropTableIfExistsSupported;
            bool failOnNoTable = noTableAction == SqlDropTruncateNoTableAction.NoAction && !this.SqlDialect.IsDropTableIfExistsSupported;
            var sql = this.SqlDialect.GenerateDropTableCommand(table, supportsExistsCheck);
            this.RunCommand(sql, timeout, ignoreCommandExceptions: failOnNoTable, cancellationToken: CancellationToken.None);
        }

        /// <summary>
        /// Always issues a plain DROP with no exists clause and reports failure as false instead of
        /// throwing.
        /// </summary>
        public bool TryDropTable(DbTable table, int timeout)
        {
            var sql = this.SqlDialect.GenerateDropTableCommand(table, supportsExistsCheck: false);
            return this.TryRunCommand(sql, timeout, CancellationToken.None);
        }

        public void TruncateTable(string tableName, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            this.TruncateTable(this.SqlDialect.ParseTableName(tableName), noTableAction, timeout);
        }

        /// <summary>
        /// With NoAction, a failed truncate is passed on with ignoreCommandExceptions set, since no
        /// exists clause is generated.
        /// </summary>
        public virtual void TruncateTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
        {
            var sql = this.SqlDialect.GenerateTruncateTableCommand(table);
            bool ignoreFailure = noTableAction == SqlDropTruncateNoTableAction.NoAction;
            this.RunCommand(sql, timeout, ignoreCommandExceptions: ignoreFailure, cancellationToken: CancellationToken.None);
        }

        /// <summary>
        /// Same failure rule as truncate, but this is the only DDL-style call here that accepts a
        /// cancellation token.
        /// </summary>
        public virtual void DeleteAllFromTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout, CancellationToken cancellationToken)
        {
            var sql = this.SqlDialect.GenerateDeleteAllCommand(table);
            bool ignoreFailure = noTableAction == SqlDropTruncateNoTableAction.NoAction;
            this.RunCommand(sql, timeout, ignoreCommandExceptions: ignoreFailure, cancellationToken: cancellationToken);
        }

        public void DropView(DbTable view, int timeout)
        {
            var sql = this.SqlDialect.GeneratedDropViewCommand(view);
            this.RunCommand(sql, timeout, ignoreCommandExceptions: false, cancellationToken: CancellationToken.None);
        }

        public void AddCommentsToColumns(DbTable table, Dictionary<string, string> comments, int timeout)
        {
            var sql = this.SqlDialect.GenerateAddCommentsToColumnsCommand(table, comments);
            this.RunCommand(sql, timeout, ignoreCommandExceptions: false, cancellationToken: CancellationToken.None);
        }

        public List<string> GetPredefinedSystemSchemas()
        {
            // Returns a fresh list, so callers may modify it without changing the dialect's set.
            return this.SqlDialect.SystemSchemas.ToList();
        }

        public string GenerateSql(Query query, ParameterCollection parameters, bool insertParameters)
        {
            return this.SqlDialect.GenerateSql(query, parameters, insertParameters);
        }

        public string GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            // The dialect overload takes parameters before the model, unlike this wrapper.
            return this.SqlDialect.GenerateSql(parameters, model, insertParameters);
        }

        public string GenerateWhere(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            // insertHeader false asks for the bare condition text without its leading header
            // keyword.
            return this.SqlDialect.GetWhereConditions(model, parameters, insertParameters, insertHeader: false);
        }

        public string GenerateHaving(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            return this.SqlDialect.GetHavingConditions(model, parameters, insertParameters, insertHeader: false);
        }

        public string InsertParameters(ParameterCollection parameters, string sql)
        {
            return this.SqlDialect.InsertParameters(parameters, sql);
        }

        /// <summary>
        /// COUNT and COUNT DISTINCT always give Number; SUM, MIN, MAX and AVG keep the input type.
        /// Any other aggregation, including None, throws, so callers filter out unaggregated items
        /// first.
        /// </summary>
        internal static DbColumnType AggregationReturnType(DbColumnType type, SqlAggregationType aggregation)
        {
            switch (aggregation)
            {
                case SqlAggregationType.Count:
                case SqlAggregationType.CountDistinct:
                    return DbColumnType.Number;
                case SqlAggregationType.Sum:
                case SqlAggregationType.Min:
                case SqlAggregationType.Max:
                case SqlAggregationType.Avg:
                    return type;
                default:
                    throw new UnsupportedEnumValueException(aggregation);
            }
        }

        /// <summary>
        /// Implementations list tables and views limited by the filter; an empty filter must mean
        /// no schema restriction.
        /// </summary>
        protected abstract List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token);

        /// <summary>
        /// May throw on any failure other than cancellation; GetSchemas then derives schemas from
        /// table names instead.
        /// </summary>
        protected abstract List<string> _GetSchemasFromSystemTable(CancellationToken token);

        /// <summary>
        /// Must return an empty list, not throw, for a table that is missing or not accessible,
        /// because GetColumns reports that case from the empty result.
        /// </summary>
        protected abstract List<DbColumn> _GetColumns(DbTable table, CancellationToken token);
    }
}
