/*
 * Stores querybooks and their ordered queries in two SQLite tables and maps rows to Querybook and
 * QuerybookQuery objects. Static dictionaries built once per type pair each column name with a
 * reader, which sets a property from text, and a writer, which turns a property into text. The
 * SELECT lists, the generated INSERT column lists and the row readers all come from these
 * dictionaries, and AnalysisView, which has no entry, is handled by its own two methods. Every
 * public method runs inside one database.WrapInTransaction call and passes that transaction to the
 * private helpers. Methods that return one querybook reread it through SelectBook, which loads the
 * row and then its queries by OrderIndex, and Create, Clone, Update and every query insert or
 * update rebuild the lowercase SearchLookup text before saving.
 */
using Microsoft.FSharp.Collections;
using Morph.Server.BusinessLogic.Catalog;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Querybooks.Repository;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using static Morph.Server.BusinessLogic.Querybooks.Repository.QuerybookRepository;

namespace Morph.Server.BusinessLogic.Querybooks.Repository
{
    /// <summary>
    /// Repository over the Querybooks and QuerybookQueries tables; it keeps no state besides the
    /// database it was given, and all column mappings are statics shared by every instance.
    /// </summary>
    public class QuerybookRepository
    {
        /// <summary>
        /// Supplies the transaction wrapper and the scalar and query executors used below; the
        /// private helpers expect a transaction opened through it and never open their own.
        /// </summary>
        SqliteRepositoryBase database;

        public QuerybookRepository(SqliteRepositoryBase database)
        {
            this.database = database;
        }

        /// <summary>
        /// Column name to setter for Querybooks. Its keys also form the SELECT list in
        /// CreateBookSelector, and ReadBook throws on any selected column that is neither a key
        /// here nor QueryCount; values arrive as text, or null for SQL NULL.
        /// </summary>
        private static readonly Dictionary<string, Action<Querybook, string>> QuerybookReadMappings = new();
        /// <summary>
        /// Column name to text getter for Querybooks; Create and Clone insert exactly these keys,
        /// so a new column needs an entry here to be stored on insert.
        /// </summary>
        private static readonly Dictionary<string, Func<Querybook, string>> QuerybookWriteMappings = new();

        /// <summary>
        /// Setter per QuerybookQueries column; its keys are the select list of CreateQuerySelector,
        /// so AnalysisView, having no entry, is never loaded into QuerybookQuery and is read only
        /// by GetQueryAnalysisView.
        /// </summary>
        private static readonly Dictionary<string, Action<QuerybookQuery, string>> QueryReadMappings = new();
        /// <summary>
        /// Getter per QuerybookQueries column used by InsertQueryBatch; nine entries, which with
        /// the added QuerybookId make ten parameters per inserted row.
        /// </summary>
        private static readonly Dictionary<string, Func<QuerybookQuery, string>> QueryWriteMappings = new();

        /// <summary>
        /// Table names and aliases are spliced into SQL text, not bound as parameters.
        /// </summary>
        private const string QuerybooksTableName = "Querybooks";
        private const string QuerybookTableAlias = "q";
        private const string QuerybookQueriesTableName = "QuerybookQueries";
        /// <summary>
        /// Alias of the per-book COUNT subquery. It has no read mapping, so ReadBook recognizes it
        /// by name, and sorting by QueryCount works only on statements that include the subquery,
        /// as List does.
        /// </summary>
        private const string QueryCountColumn = "QueryCount";
        // SQLite's default per-statement variable cap is 999; keep a safety margin
        // so a chunk of queries plus the QuerybookId param never exceeds the limit.
        private const int MaxSqliteVariablesPerStatement = 900;

        /// <summary>
        /// Column names of Querybooks shared by the DDL, the generated SQL and the mapping keys.
        /// </summary>
        public static class QuerybookColumnNames
        {
            public const string Id = "Id";
            public const string Name = "Name";
            public const string ConnectorName = "ConnectorName";
            public const string Description = "Description";
            public const string Type = "Type";
            public const string CreatedUTC = "CreatedUTC";
            public const string UpdatedUTC = "UpdatedUTC";
            public const string CreatedBy = "CreatedBy";
            public const string LastEditedBy = "LastEditedBy";
            public const string SearchLookup = "SearchLookup";
        }

        /// <summary>
        /// Column names of QuerybookQueries, shared the same way by DDL, SQL text and mapping keys.
        /// </summary>
        public static class QuerybookQueryColumnNames
        {
            public const string QueryId = "QueryId";
            public const string QuerybookId = "QuerybookId";
            public const string Name = "Name";
            public const string OrderIndex = "OrderIndex";
            public const string SqlText = "SqlText";
            public const string AutoRun = "AutoRun";
            public const string Description = "Description";
            public const string Prompt = "Prompt";
            public const string SelectedTable = "SelectedTable";
            public const string AnalysisView = "AnalysisView";
            public const string SearchLookup = "SearchLookup";
        }

        /// <summary>
        /// Fills the four mapping dictionaries once, before any member of the class is used. Each
        /// read lambda takes text or null, and each write lambda returns text or null, so inserted
        /// values travel to SQLite as strings; only UpdateQueryRow binds numbers directly.
        /// </summary>
        static QuerybookRepository()
        {
            // Querybooks column mappings
            QuerybookReadMappings[QuerybookColumnNames.Id] = (entity, id) => entity.Id = Guid.Parse(id);
            // Ids are stored in the 36-character hyphenated D format, and every lookup binds the
            // same format so that text comparison on Id matches.
            QuerybookWriteMappings[QuerybookColumnNames.Id] = entity => entity.Id.ToString("D");

            QuerybookReadMappings[QuerybookColumnNames.Name] = (entity, name) => entity.Name = name;
            QuerybookWriteMappings[QuerybookColumnNames.Name] = entity => entity.Name;

            QuerybookReadMappings[QuerybookColumnNames.ConnectorName] = (entity, cn) => entity.ConnectorName = cn;
            QuerybookWriteMappings[QuerybookColumnNames.ConnectorName] = entity => entity.ConnectorName;

            QuerybookReadMappings[QuerybookColumnNames.Description] = (entity, desc) => entity.Description = desc;
            QuerybookWriteMappings[QuerybookColumnNames.Description] = entity => entity.Description;

            // An unknown or null stored type falls back to the enum's default value instead of
            // throwing.
            QuerybookReadMappings[QuerybookColumnNames.Type] = (entity, type) =>
                entity.Type = Enum.TryParse<QuerybookType>(type, ignoreCase: true, out var t) ? t : default;
            QuerybookWriteMappings[QuerybookColumnNames.Type] = entity => entity.Type.ToString();

            // Timestamps are stored as Unix milliseconds in text. A null or blank cell reads as
            // null, and a non-numeric one makes long.Parse throw.
            QuerybookReadMappings[QuerybookColumnNames.CreatedUTC] = (entity, createdUtc) =>
                entity.CreatedUTC = string.IsNullOrWhiteSpace(createdUtc) ? null : DateTimeUtil.FromUnixTimestampMilliseconds(long.Parse(createdUtc));
            // A missing timestamp is written as an empty string rather than NULL, which is why
            // BuildOrderByClause turns '' into NULL before casting.
            QuerybookWriteMappings[QuerybookColumnNames.CreatedUTC] = entity =>
                entity.CreatedUTC.HasValue ? DateTimeUtil.ToUnixTimestampMilliseconds(entity.CreatedUTC.Value).ToString() : string.Empty;

            QuerybookReadMappings[QuerybookColumnNames.UpdatedUTC] = (entity, updatedUtc) =>
                entity.UpdatedUTC = string.IsNullOrWhiteSpace(updatedUtc) ? null : DateTimeUtil.FromUnixTimestampMilliseconds(long.Parse(updatedUtc));
            QuerybookWriteMappings[QuerybookColumnNames.UpdatedUTC] = entity =>
                entity.UpdatedUTC.HasValue ? DateTimeUtil.ToUnixTimestampMilliseconds(entity.UpdatedUTC.Value).ToString() : string.Empty;

            QuerybookReadMappings[QuerybookColumnNames.CreatedBy] = (entity, createdBy) => entity.CreatedBy = createdBy;
            QuerybookWriteMappings[QuerybookColumnNames.CreatedBy] = entity => entity.CreatedBy;

            QuerybookReadMappings[QuerybookColumnNames.LastEditedBy] = (entity, lastEditedBy) => entity.LastEditedBy = lastEditedBy;
            QuerybookWriteMappings[QuerybookColumnNames.LastEditedBy] = entity => entity.LastEditedBy;

            QuerybookReadMappings[QuerybookColumnNames.SearchLookup] = (entity, searchLookup) => entity.SearchLookup = searchLookup;
            QuerybookWriteMappings[QuerybookColumnNames.SearchLookup] = entity => entity.SearchLookup;

            // QuerybookQueries column mappings
            QueryReadMappings[QuerybookQueryColumnNames.QueryId] = (q, v) => q.QueryId = Guid.Parse(v);
            QueryWriteMappings[QuerybookQueryColumnNames.QueryId] = q => q.QueryId.ToString("D");

            QueryReadMappings[QuerybookQueryColumnNames.Name] = (q, v) => q.Name = v;
            QueryWriteMappings[QuerybookQueryColumnNames.Name] = q => q.Name;

            // A null or blank order index reads as 0.
            QueryReadMappings[QuerybookQueryColumnNames.OrderIndex] = (q, v) => q.OrderIndex = string.IsNullOrWhiteSpace(v) ? 0 : int.Parse(v);
            QueryWriteMappings[QuerybookQueryColumnNames.OrderIndex] = q => q.OrderIndex.ToString();

            QueryReadMappings[QuerybookQueryColumnNames.SqlText] = (q, v) => q.SqlText = v;
            QueryWriteMappings[QuerybookQueryColumnNames.SqlText] = q => q.SqlText;

            // Reads accept the integer 1 (seen as text "1") or "true" in any case; anything else,
            // including null, is false. Writes produce "1" or "0".
            QueryReadMappings[QuerybookQueryColumnNames.AutoRun] = (q, v) => q.AutoRun = v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
            QueryWriteMappings[QuerybookQueryColumnNames.AutoRun] = q => q.AutoRun ? "1" : "0";

            QueryReadMappings[QuerybookQueryColumnNames.Description] = (q, v) => q.Description = v;
            QueryWriteMappings[QuerybookQueryColumnNames.Description] = q => q.Description;

            QueryReadMappings[QuerybookQueryColumnNames.Prompt] = (q, v) => q.Prompt = v;
            QueryWriteMappings[QuerybookQueryColumnNames.Prompt] = q => q.Prompt;

            QueryReadMappings[QuerybookQueryColumnNames.SelectedTable] = (q, v) => q.SelectedTable = v;
            QueryWriteMappings[QuerybookQueryColumnNames.SelectedTable] = q => q.SelectedTable;

            QueryReadMappings[QuerybookQueryColumnNames.SearchLookup] = (q, v) => q.SearchLookup = v;
            QueryWriteMappings[QuerybookQueryColumnNames.SearchLookup] = q => q.SearchLookup;
        }

        #region Reading

        /// <summary>
        /// Builds one Querybook from the current reader row by passing each column's text to its
        /// setter. The QueryCount subquery column is converted separately, and a NULL count becomes
        /// 0; any other unmapped column throws, so the select list and the mappings must stay in
        /// step.
        /// </summary>
        private static Querybook ReadBook(SQLiteDataReader dataReader)
        {
            var entity = new Querybook();
            for (int ordinal = 0; ordinal < dataReader.FieldCount; ordinal++)
            {
                var colName = dataReader.GetName(ordinal);
                var value = dataReader.GetValue(ordinal);
                if (QuerybookReadMappings.TryGetValue(colName, out var map))
                {
                    map(entity, value is DBNull ? null : value?.ToString());
                }else if (colName == QueryCountColumn)
                {
                    // COUNT comes back from SQLite as a 64-bit integer, so it is converted rather
                    // than cast.
                    entity.QueryCount = value is DBNull ? 0 : Convert.ToInt32(value);
                }
                else
                {
                    throw new Exception("Unknown column while fetching Querybook entities - " + colName);
                }
            }
            return entity;
        }

        /// <summary>
        /// Drains the reader into a list. An empty result gives an empty list, which SelectBook
        /// turns into null through FirstOrDefault.
        /// </summary>
        private static List<Querybook> ReadBooks(SQLiteDataReader dataReader)
        {
            var result = new List<Querybook>();
            while (dataReader.Read())
            {
                result.Add(ReadBook(dataReader));
            }
            return result;
        }

        /// <summary>
        /// Same dispatch as ReadBook for QuerybookQueries rows, without a count column.
        /// CreateQuerySelector selects only mapped columns, so the throw marks a mismatch between
        /// the two.
        /// </summary>
        private static QuerybookQuery ReadQuery(SQLiteDataReader dataReader)
        {
            var entity = new QuerybookQuery();
            for (int ordinal = 0; ordinal < dataReader.FieldCount; ordinal++)
            {
                var colName = dataReader.GetName(ordinal);
                var value = dataReader.GetValue(ordinal);
                if (QueryReadMappings.TryGetValue(colName, out var map))
                {
                    map(entity, value is DBNull ? null : value?.ToString());
                }
                else
                {
                    throw new Exception("Unknown column while fetching QuerybookQuery entities - " + colName);
                }
            }
            return entity;
        }

        /// <summary>
        /// Reads every remaining row; with CreateQuerySelector the rows arrive already ordered by
        /// OrderIndex.
        /// </summary>
        private static List<QuerybookQuery> ReadQueries(SQLiteDataReader dataReader)
        {
            var result = new List<QuerybookQuery>();
            while (dataReader.Read())
            {
                result.Add(ReadQuery(dataReader));
            }
            return result;
        }

        #endregion

        #region Writing

        /// <summary>
        /// Binds one Querybook column under a caller-chosen parameter name, which must match the
        /// placeholder in the caller's SQL. Most callers pass a throwaway Querybook holding only
        /// Id, so only the Id getter matters there.
        /// </summary>
        private static SQLiteParameter CreateBookParameter(Querybook entity, string sqliteColName, string parameterName)
        {
            if (!QuerybookWriteMappings.TryGetValue(sqliteColName, out var getter))
            {
                throw new Exception("Unknown QuerybookWriteMappings " + sqliteColName);
            }
            return new SQLiteParameter(parameterName, getter(entity));
        }

        private static IEnumerable<(string columnName, SQLiteParameter sqliteParameter)> CreateBookParameters(Querybook entity)
        {
            foreach (var map in QuerybookWriteMappings)
            {
                string result;
                try
                {
                    result = map.Value(entity);
                }
                catch (Exception e)
                {
                    throw new Exception("Failed mapping " + map.Key + ": " + e.Message);
                }

                yield return (map.Key, new SQLiteParameter("@" + map.Key, result));
            }
        }

        #endregion

        #region SQL generation

        /// <summary>
        /// Assembles the Querybooks SELECT from optional pieces. Columns are qualified with the
        /// alias q because the optional correlated subquery counts QuerybookQueries rows whose
        /// QuerybookId equals q.Id; for example, a where clause and no paging yield SELECT q.Id,
        /// q.Name, ... FROM Querybooks q WHERE &lt;clause&gt;.
        /// </summary>
        private static string CreateBookSelector(string? whereClause, string? orderBy, string? offsetParameterName, string? limitParameterName, bool includeQueryCount)
        {
            // The where, order and paging strings are inserted verbatim, so callers pass parameter
            // names such as @Offset, not values. LIMIT is placed before OFFSET because SQLite
            // accepts OFFSET only after LIMIT.
            var makeQuery = new string[]
                {
                    "SELECT",
                    string.Join(", ", QuerybookReadMappings.Keys.Select(col => QuerybookTableAlias + "." + col))
                        + (includeQueryCount ? ", (SELECT COUNT(*) FROM " + QuerybookQueriesTableName + " cq WHERE cq.QuerybookId = " + QuerybookTableAlias + ".Id) AS " + QueryCountColumn : ""),
                    "FROM " + QuerybooksTableName + " " + QuerybookTableAlias,
                    !string.IsNullOrWhiteSpace(whereClause) ? "WHERE " + whereClause : null,
                    !string.IsNullOrWhiteSpace(orderBy) ? "ORDER BY " + orderBy : null,
                    !string.IsNullOrWhiteSpace(limitParameterName) ? "LIMIT " + limitParameterName : null,
                    !string.IsNullOrWhiteSpace(offsetParameterName) ? "OFFSET " + offsetParameterName : null
                    };
            // Dropping the null pieces means an absent clause leaves neither an empty keyword nor
            // an extra gap in the SQL.
            return string.Join(" ", makeQuery.Where(part => part != null));
        }

        /// <summary>
        /// Returns the ORDER BY text for List. Text columns sort case-insensitively through COLLATE
        /// NOCASE. UpdatedUTC is millisecond text with '' for missing, so NULLIF turns '' into NULL
        /// and the cast sorts the rest numerically; as text, "999" would sort after "1000". Unknown
        /// sort fields fall back to the name.
        /// </summary>
        private static string BuildOrderByClause(QuerybookSortField sortField, Morph.CSContracts.SortOrder sortOrder)
        {
            var direction = sortOrder == Morph.CSContracts.SortOrder.Descending ? "DESC" : "ASC";
            var column = sortField switch
            {
                QuerybookSortField.Name => QuerybookTableAlias + ".Name COLLATE NOCASE",
                QuerybookSortField.ConnectorName => QuerybookTableAlias + ".ConnectorName COLLATE NOCASE",
                QuerybookSortField.QueryCount => QueryCountColumn,
                QuerybookSortField.UpdatedUtc => "CAST(NULLIF(" + QuerybookTableAlias + ".UpdatedUTC, '') AS INTEGER)",
                _ => QuerybookTableAlias + ".Name COLLATE NOCASE",
            };
            // Id ascending breaks ties, so rows with equal sort keys keep one fixed order across
            // pages; without it OFFSET paging could repeat or skip rows.
            return $"{column} {direction}, {QuerybookTableAlias}.{QuerybookColumnNames.Id} ASC";
        }

        private static string CreateQuerySelector()
        {
            return
                $"SELECT {string.Join(", ", QueryReadMappings.Keys)} " +
                $"FROM {QuerybookQueriesTableName} " +
                $"WHERE {QuerybookQueryColumnNames.QuerybookId}=@QuerybookId " +
                $"ORDER BY {QuerybookQueryColumnNames.OrderIndex} ASC";
        }

        #endregion

        #region Public API

        /// <summary>
        /// Returns the querybook with its queries, or null when no row has the id; the book row and
        /// its query rows are read in the same transaction.
        /// </summary>
        public Querybook Get(Guid id)
        {
            return database.WrapInTransaction(tx =>
            {
                var entity = SelectBook(tx,
                    $"{QuerybookTableAlias}.{QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id}",
                    CreateBookParameter(new Querybook { Id = id }, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));
                return entity;
            });
        }

        /// <summary>
        /// Finds the owning querybook id from the query row, then loads that book as Get does. An
        /// unknown query id returns null without running the second lookup.
        /// </summary>
        public Querybook GetByQueryId(Guid queryId)
        {
            return database.WrapInTransaction(tx =>
            {
                var bookIdStr = database.ExecuteScalarInTransaction<string>(
                    $"SELECT {QuerybookQueryColumnNames.QuerybookId} FROM {QuerybookQueriesTableName} WHERE {QuerybookQueryColumnNames.QueryId}=@QueryId",
                    tx,
                    [new SQLiteParameter("@QueryId", queryId.ToString("D"))]);

                if (string.IsNullOrEmpty(bookIdStr)) return null;

                var entity = SelectBook(tx,
                    $"{QuerybookTableAlias}.{QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id}",
                    CreateBookParameter(new Querybook { Id = Guid.Parse(bookIdStr) }, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));
                return entity;
            });
        }

        /// <summary>
        /// The analysis view a user saved on a query (AnalysisViewService), kept in the query's row; null when none is.
        /// </summary>
        public string GetQueryAnalysisView(Guid queryId)
        {
            return database.WrapInTransaction(tx => database.ExecuteScalarInTransaction<string>(
                $"SELECT {QuerybookQueryColumnNames.AnalysisView} FROM {QuerybookQueriesTableName} WHERE {QuerybookQueryColumnNames.QueryId}=@QueryId",
                tx,
                [new SQLiteParameter("@QueryId", queryId.ToString("D"))]));
        }

        /// <summary>
        /// Keeps the analysis view saved on a query; false when no query has the id.
        /// </summary>
        public bool SetQueryAnalysisView(Guid queryId, string analysisViewXml)
        {
            // changes() reports how many rows the UPDATE touched, so the result is true only when
            // a query row had the id; QueryId is the primary key, so that count is at most one.
            return database.WrapInTransaction(tx => database.ExecuteScalarInTransaction<int>(
                $"UPDATE {QuerybookQueriesTableName} SET {QuerybookQueryColumnNames.AnalysisView}=@AnalysisView WHERE {QuerybookQueryColumnNames.QueryId}=@QueryId; select changes();",
                tx,
                [new SQLiteParameter("@AnalysisView", analysisViewXml), new SQLiteParameter("@QueryId", queryId.ToString("D"))]) == 1);
        }

        /// <summary>
        /// Returns one page of querybooks with QueryCount filled and Queries not loaded. For
        /// example, offset 20 and limit 10 return rows 21 to 30 of the sorted order.
        /// </summary>
        public List<Querybook> List(int offset, int limit, QuerybookSortField sortField, Morph.CSContracts.SortOrder sortOrder)
        {
            return database.WrapInTransaction(tx =>
            {
                var sql = CreateBookSelector(null, BuildOrderByClause(sortField, sortOrder), "@Offset", "@Limit", includeQueryCount: true);
                return database.ExecuteQueryInTransaction(sql, tx, ReadBooks,
                    new SQLiteParameter("@Offset", offset),
                    new SQLiteParameter("@Limit", limit));
            });
        }

        /// <summary>
        /// Counts all querybooks, giving the total that goes with List's pages.
        /// </summary>
        public int GetTotalCount()
        {
            return database.WrapInTransaction(tx =>
                database.ExecuteScalarInTransaction<int>("SELECT COUNT(*) FROM " + QuerybooksTableName, tx));
        }

        /// <summary>
        /// Inserts a new querybook with a fresh id, both timestamps set to the same moment, and the
        /// caller as creator and last editor; Type stays at its default value. Initial queries keep
        /// the OrderIndex values they carry, and any empty QueryId is replaced. Name is UNIQUE in
        /// the schema, so a repeated name makes the INSERT fail.
        /// </summary>
        public Querybook Create(string name, string connectorName, string userIdentity, List<QuerybookQuery>? initialQueries = null)
        {
            return database.WrapInTransaction(tx =>
            {
                var now = DateTime.UtcNow;
                var entity = new Querybook
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    ConnectorName = connectorName,
                    Description = string.Empty,
                    CreatedUTC = now,
                    UpdatedUTC = now,
                    CreatedBy = userIdentity,
                    LastEditedBy = userIdentity,
                };
                // SearchLookup must be set before the parameters are built, because
                // CreateBookParameters reads it.
                BuildSearchLookup(entity);
                var parameters = CreateBookParameters(entity).ToArray();

                // Column names and placeholders are both drawn from the same parameters array, so
                // they line up whatever order the mapping dictionary yields.
                database.ExecuteScalarInTransaction<int>(
                    $"INSERT INTO {QuerybooksTableName}\r\n" +
                    $"                    ({string.Join(", ", parameters.Select(s => s.columnName))})\r\n" +
                    $"                    VALUES\r\n" +
                    $"                    ({string.Join(", ", parameters.Select(s => s.sqliteParameter.ParameterName))});",
                    tx,
                    parameters.Select(s => s.sqliteParameter).ToArray());

                if (initialQueries != null)
                {
                    InsertQueries(tx, entity.Id, initialQueries);
                }

                // Rereads the saved row, including the queries just inserted, so the caller gets
                // the values as stored.
                return SelectBook(tx,
                    $"{QuerybookTableAlias}.{QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id}",
                    CreateBookParameter(entity, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));
            });
        }

        // Duplicates a querybook's metadata plus its queries under a new identity.
        public Querybook Clone(Guid sourceId, string newName, string userIdentity)
        {
            return database.WrapInTransaction(tx =>
            {
                var source = SelectBook(tx,
                    $"{QuerybookTableAlias}.{QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id}",
                    CreateBookParameter(new Querybook { Id = sourceId }, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));
                if (source == null) return null;

                var newId = Guid.NewGuid();
                var now = DateTime.UtcNow;
                // The copy keeps the connector, type, description and each query's name, order,
                // SQL, AutoRun, description, prompt and selected table. It gets new ids for the
                // book and every query, fresh timestamps and the caller as author. A query's
                // AnalysisView is not part of QuerybookQuery reads, so it is not carried over, and
                // InsertQueryBatch rebuilds each query's SearchLookup.
                var entity = new Querybook
                {
                    Id = newId,
                    Name = newName,
                    ConnectorName = source.ConnectorName,
                    Type = source.Type,
                    Description = source.Description,
                    CreatedUTC = now,
                    UpdatedUTC = now,
                    CreatedBy = userIdentity,
                    LastEditedBy = userIdentity,
                    Queries = GetQueries(tx, sourceId)
                        .Select(q => new QuerybookQuery
                        {
                            QueryId = Guid.NewGuid(),
                            Name = q.Name,
                            OrderIndex = q.OrderIndex,
                            SqlText = q.SqlText,
                            AutoRun = q.AutoRun,
                            Description = q.Description,
                            Prompt = q.Prompt,
                            SelectedTable = q.SelectedTable,
                        })
                        .ToList(),
                };
                // As in Create, SearchLookup is built from the new name, the connector and the
                // copied description before binding.
                BuildSearchLookup(entity);
                var parameters = CreateBookParameters(entity).ToArray();

                database.ExecuteScalarInTransaction<int>(
                    $"INSERT INTO {QuerybooksTableName}\r\n" +
                    $"                    ({string.Join(", ", parameters.Select(s => s.columnName))})\r\n" +
                    $"                    VALUES\r\n" +
                    $"                    ({string.Join(", ", parameters.Select(s => s.sqliteParameter.ParameterName))});",
                    tx,
                    parameters.Select(s => s.sqliteParameter).ToArray());

                // Queries are inserted only after the book row exists, because their QuerybookId
                // references Querybooks.Id.
                InsertQueries(tx, newId, entity.Queries);

                return SelectBook(tx,
                    $"{QuerybookTableAlias}.{QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id}",
                    CreateBookParameter(entity, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));
            });
        }

        /// <summary>
        /// Overwrites the name, connector, UpdatedUTC, LastEditedBy and SearchLookup of an existing
        /// row, leaving Description, Type, CreatedUTC and CreatedBy as stored. Returns null when no
        /// row has the id, because the UPDATE matches nothing and SelectBook then finds nothing.
        /// </summary>
        public Querybook Update(Guid id, string name, string connectorName, string userIdentity)
        {
            return database.WrapInTransaction(tx =>
            {
                // Description is set to empty so that BuildSearchLookup leaves it out. It is not
                // bound in the UPDATE, so the stored description stays but is not part of the new
                // lookup text.
                var entity = new Querybook
                {
                    Id = id,
                    Name = name,
                    ConnectorName = connectorName,
                    Description = string.Empty,
                    UpdatedUTC = DateTime.UtcNow,
                    LastEditedBy = userIdentity,
                };
                BuildSearchLookup(entity);

                database.ExecuteScalarInTransaction<int>(
                    $"UPDATE {QuerybooksTableName}\r\n" +
                    $"                    SET {QuerybookColumnNames.Name}=@{QuerybookColumnNames.Name},\r\n" +
                    $"                        {QuerybookColumnNames.ConnectorName}=@{QuerybookColumnNames.ConnectorName},\r\n" +
                    $"                        {QuerybookColumnNames.UpdatedUTC}=@{QuerybookColumnNames.UpdatedUTC},\r\n" +
                    $"                        {QuerybookColumnNames.LastEditedBy}=@{QuerybookColumnNames.LastEditedBy},\r\n" +
                    $"                        {QuerybookColumnNames.SearchLookup}=@{QuerybookColumnNames.SearchLookup}\r\n" +
                    $"                    WHERE {QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id};",
                    tx,
                    CreateBookParameter(entity, QuerybookColumnNames.Name, "@" + QuerybookColumnNames.Name),
                    CreateBookParameter(entity, QuerybookColumnNames.ConnectorName, "@" + QuerybookColumnNames.ConnectorName),
                    CreateBookParameter(entity, QuerybookColumnNames.UpdatedUTC, "@" + QuerybookColumnNames.UpdatedUTC),
                    CreateBookParameter(entity, QuerybookColumnNames.LastEditedBy, "@" + QuerybookColumnNames.LastEditedBy),
                    CreateBookParameter(entity, QuerybookColumnNames.SearchLookup, "@" + QuerybookColumnNames.SearchLookup),
                    CreateBookParameter(entity, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));

                return SelectBook(tx,
                    $"{QuerybookTableAlias}.{QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id}",
                    CreateBookParameter(entity, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));
            });
        }

        // Replaces the query set for an existing querybook. Unless `overwrite` is set, the
        // supplied UpdatedUTC is compared against the stored row before any write; an older
        // value means another user saved in between, so a conflict is raised instead of
        // silently clobbering their edits.
        public Querybook UpdateQueries(Guid querybookId, List<QuerybookQuery> incoming, string userIdentity, DateTime? expectedUpdatedUtc, bool overwrite)
        {
            // A null list is treated as empty, which removes every existing query of the book.
            if (incoming == null) incoming = [];
            return database.WrapInTransaction(tx =>
            {
                // A missing querybook yields null.
                if (!BookExists(tx, querybookId)) return null;

                // The stale check runs before any query row changes, so a conflict leaves the rows
                // as they were. It is skipped with overwrite or when no expected time is given.
                if (!overwrite && expectedUpdatedUtc.HasValue)
                {
                    EnsureNotStale(tx, querybookId, expectedUpdatedUtc.Value);
                }

                // Ids currently stored for this book; any of them not sent back in incoming ends
                // up in toDelete.
                var existing = GetQueries(tx, querybookId).Select(q => q.QueryId).ToHashSet();
                var keptIds = new HashSet<Guid>();
                var toInsert = new List<QuerybookQuery>();

                // Positions are renumbered from 0 in list order, overwriting whatever OrderIndex
                // the caller sent. For example, three incoming queries get 0, 1 and 2 even if they
                // arrived as 5, 9 and 2.
                int currentIndex = 0;
                foreach (var query in incoming)
                {
                    query.OrderIndex = currentIndex++;
                    // An id already stored for this book updates that row in place. An empty id,
                    // or one not stored for this book, is inserted, and a non-empty caller id is
                    // kept; since QueryId is the primary key, an id already used in another
                    // querybook makes that insert fail.
                    if (query.QueryId != Guid.Empty && existing.Contains(query.QueryId))
                    {
                        UpdateQueryRow(tx, querybookId, query);
                        keptIds.Add(query.QueryId);
                    }
                    else
                    {
                        if (query.QueryId == Guid.Empty) query.QueryId = Guid.NewGuid();
                        toInsert.Add(query);
                    }
                }

                // Updates and inserts run before the deletions, all in the same transaction.
                InsertQueries(tx, querybookId, toInsert);

                // For example, stored {A, B, C} with incoming A, new X, C updates A and C, inserts
                // X and deletes B.
                var toDelete = existing.Where(id => !keptIds.Contains(id)).ToList();
                DeleteQueries(tx, querybookId, toDelete);

                // Bumps UpdatedUTC and LastEditedBy even when the query set did not change, so a
                // later EnsureNotStale call carrying the older timestamp reports a conflict.
                TouchBook(tx, querybookId, userIdentity);

                return SelectBook(tx,
                    $"{QuerybookTableAlias}.{QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id}",
                    CreateBookParameter(new Querybook { Id = querybookId }, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));
            });
        }

        /// <summary>
        /// Deletes the book row and returns changes(): 1 when the id existed, 0 otherwise. Its
        /// query rows fall under the foreign key's ON DELETE CASCADE, and SQLite's changes() does
        /// not count rows removed by such foreign key actions.
        /// </summary>
        public int Delete(Guid id)
        {
            return database.WrapInTransaction(tx =>
            {
                return database.ExecuteScalarInTransaction<int>(
                    $"DELETE FROM {QuerybooksTableName} WHERE {QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id}; SELECT changes();",
                    tx,
                    CreateBookParameter(new Querybook { Id = id }, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));
            });
        }

        #endregion

        #region Internals

        /// <summary>
        /// Runs the non-counting selector with the given where clause and single parameter, takes
        /// the first row, and loads its queries in a second statement on the same transaction.
        /// Returns null when no row matches, and QueryCount stays unset because the count subquery
        /// is left out.
        /// </summary>
        private Querybook SelectBook(SQLiteTransaction tx, string whereClause, SQLiteParameter parameter)
        {
            var selector = CreateBookSelector(whereClause, null, null, null, includeQueryCount: false);
            var book = database.ExecuteQueryInTransaction(selector, tx, ReadBooks, parameter).FirstOrDefault();
            if (book != null)
            {
                book.Queries = GetQueries(tx, book.Id);
            }
            return book;
        }

        /// <summary>
        /// All queries of one book in OrderIndex order; an unknown book id gives an empty list.
        /// </summary>
        private List<QuerybookQuery> GetQueries(SQLiteTransaction tx, Guid querybookId)
        {
            return database.ExecuteQueryInTransaction(CreateQuerySelector(), tx, ReadQueries,
                new SQLiteParameter("@" + QuerybookQueryColumnNames.QuerybookId, querybookId.ToString("D")));
        }

        /// <summary>
        /// Inserts queries through multi-row INSERT statements. For example, 200 queries with ten
        /// columns each get 900 / 10 = 90 per chunk, so three statements of 90, 90 and 20 rows, the
        /// largest binding 900 parameters.
        /// </summary>
        private void InsertQueries(SQLiteTransaction tx, Guid querybookId, List<QuerybookQuery> queries)
        {
            if (queries == null || queries.Count == 0) return;

            // This column order fixes both the INSERT column list and the placeholder order in
            // every row group.
            var columns = QueryWriteMappings.Keys.ToList();
            columns.Add(QuerybookQueryColumnNames.QuerybookId);

            // SQLite has a per-statement variable cap (SQLITE_MAX_VARIABLE_NUMBER, default 999).
            // Chunk so a single INSERT can never ship more parameters than that — otherwise large
            // querybooks fail to save with "too many SQL variables".
            var queriesPerChunk = Math.Max(1, MaxSqliteVariablesPerStatement / columns.Count);
            // Chunks keep the list order, so rows are inserted in the order given.
            foreach (var chunk in queries.Chunk(queriesPerChunk))
            {
                InsertQueryBatch(tx, querybookId, columns, chunk);
            }
        }

        private void InsertQueryBatch(SQLiteTransaction tx, Guid querybookId, List<string> columns, QuerybookQuery[] batch)
        {
            var valueGroups = new List<string>();
            var allParams = new List<SQLiteParameter>();

            for (int q = 0; q < batch.Length; q++)
            {
                var query = batch[q];
                if (query.QueryId == Guid.Empty) query.QueryId = Guid.NewGuid();
                BuildQuerySearchLookup(query);

                var placeholders = new List<string>();
                foreach (var col in columns)
                {
                    var paramName = $"@{col}_{q}";
                    placeholders.Add(paramName);
                    // QuerybookId is not among the write mappings and is taken from the argument,
                    // so every row in the batch is attached to the target book.
                    var val = col == QuerybookQueryColumnNames.QuerybookId
                        ? querybookId.ToString("D")
                        : QueryWriteMappings[col](query);
                    allParams.Add(new SQLiteParameter(paramName, val));
                }
                valueGroups.Add("(" + string.Join(", ", placeholders) + ")");
            }

            database.ExecuteScalarInTransaction<int>(
                $"INSERT INTO {QuerybookQueriesTableName}\r\n" +
                $"                ({string.Join(", ", columns)})\r\n" +
                $"                VALUES\r\n" +
                $"                {string.Join(", ", valueGroups)};",
                tx,
                allParams.ToArray());
        }

        /// <summary>
        /// Updates one existing query row, matching on both book and query id so only a row of this
        /// book can change. Unlike the insert path, it binds AutoRun and OrderIndex as integers and
        /// null strings as DBNull. AnalysisView is not in the SET list, so a saved view survives
        /// edits to the query.
        /// </summary>
        private void UpdateQueryRow(SQLiteTransaction tx, Guid querybookId, QuerybookQuery query)
        {
            BuildQuerySearchLookup(query);
            database.ExecuteScalarInTransaction<int>(
                $"UPDATE {QuerybookQueriesTableName}\r\n" +
                $"                SET {QuerybookQueryColumnNames.Name}=@{QuerybookQueryColumnNames.Name},\r\n" +
                $"                    {QuerybookQueryColumnNames.SqlText}=@{QuerybookQueryColumnNames.SqlText},\r\n" +
                $"                    {QuerybookQueryColumnNames.AutoRun}=@{QuerybookQueryColumnNames.AutoRun},\r\n" +
                $"                    {QuerybookQueryColumnNames.Description}=@{QuerybookQueryColumnNames.Description},\r\n" +
                $"                    {QuerybookQueryColumnNames.Prompt}=@{QuerybookQueryColumnNames.Prompt},\r\n" +
                $"                    {QuerybookQueryColumnNames.SelectedTable}=@{QuerybookQueryColumnNames.SelectedTable},\r\n" +
                $"                    {QuerybookQueryColumnNames.OrderIndex}=@{QuerybookQueryColumnNames.OrderIndex},\r\n" +
                $"                    {QuerybookQueryColumnNames.SearchLookup}=@{QuerybookQueryColumnNames.SearchLookup}\r\n" +
                $"                WHERE {QuerybookQueryColumnNames.QuerybookId}=@{QuerybookQueryColumnNames.QuerybookId}\r\n" +
                $"                  AND {QuerybookQueryColumnNames.QueryId}=@{QuerybookQueryColumnNames.QueryId};",
                tx,
                new SQLiteParameter("@" + QuerybookQueryColumnNames.Name, query.Name ?? (object)DBNull.Value),
                new SQLiteParameter("@" + QuerybookQueryColumnNames.SqlText, query.SqlText ?? (object)DBNull.Value),
                new SQLiteParameter("@" + QuerybookQueryColumnNames.AutoRun, query.AutoRun ? 1 : 0),
                new SQLiteParameter("@" + QuerybookQueryColumnNames.Description, query.Description ?? (object)DBNull.Value),
                new SQLiteParameter("@" + QuerybookQueryColumnNames.Prompt, query.Prompt ?? (object)DBNull.Value),
                new SQLiteParameter("@" + QuerybookQueryColumnNames.SelectedTable, query.SelectedTable ?? (object)DBNull.Value),
                new SQLiteParameter("@" + QuerybookQueryColumnNames.OrderIndex, query.OrderIndex),
                new SQLiteParameter("@" + QuerybookQueryColumnNames.SearchLookup, query.SearchLookup ?? (object)DBNull.Value),
                new SQLiteParameter("@" + QuerybookQueryColumnNames.QuerybookId, querybookId.ToString("D")),
                new SQLiteParameter("@" + QuerybookQueryColumnNames.QueryId, query.QueryId.ToString("D")));
        }

        /// <summary>
        /// Deletes the given query ids of one book in chunks of up to 899 ids, each making at most
        /// 900 parameters with QuerybookId. For example, 1000 ids run as two statements of 899 and
        /// 101.
        /// </summary>
        private void DeleteQueries(SQLiteTransaction tx, Guid querybookId, ICollection<Guid> queryIds)
        {
            if (queryIds == null || queryIds.Count == 0) return;

            // Each query id costs a parameter and the QuerybookId param reserves another, so leave
            // headroom under SQLite's variable cap by chunking the id list.
            var idsPerChunk = Math.Max(1, MaxSqliteVariablesPerStatement - 1);
            foreach (var chunk in queryIds.Chunk(idsPerChunk))
            {
                DeleteQueryBatch(tx, querybookId, chunk);
            }
        }

        private void DeleteQueryBatch(SQLiteTransaction tx, Guid querybookId, Guid[] batch)
        {
            var idParams = batch.Select((id, i) => new SQLiteParameter($"@{QuerybookQueryColumnNames.QueryId}_{i}", id.ToString("D"))).ToList();
            var selectParams = new List<SQLiteParameter>(idParams);
            selectParams.Add(new SQLiteParameter("@" + QuerybookQueryColumnNames.QuerybookId, querybookId.ToString("D")));

            database.ExecuteScalarInTransaction<int>(
                $"DELETE FROM {QuerybookQueriesTableName}\r\n" +
                $"                WHERE {QuerybookQueryColumnNames.QuerybookId}=@{QuerybookQueryColumnNames.QuerybookId}\r\n" +
                $"                  AND {QuerybookQueryColumnNames.QueryId} IN ({string.Join(", ", idParams.Select(p => p.ParameterName))});",
                tx,
                selectParams.ToArray());
        }

        /// <summary>
        /// EXISTS yields 1 or 0, so the comparison gives a plain true or false.
        /// </summary>
        private bool BookExists(SQLiteTransaction tx, Guid querybookId)
        {
            var count = database.ExecuteScalarInTransaction<int>(
                "SELECT EXISTS(SELECT 1 FROM Querybooks WHERE Id=@Id)",
                tx,
                CreateBookParameter(new Querybook { Id = querybookId }, "Id", "@Id"));
            return count == 1;
        }

        /// <summary>
        /// Compares the client's last-seen UpdatedUTC with the stored one in milliseconds and
        /// throws QuerybookConcurrencyConflictException when the client's value is older; an equal
        /// or later value passes. For example, stored 5000 and expected 4000 throws, while expected
        /// 5000 passes.
        /// </summary>
        private void EnsureNotStale(SQLiteTransaction tx, Guid querybookId, DateTime expectedUpdatedUtc)
        {
            var storedRaw = database.ExecuteScalarInTransaction<string>(
                $"SELECT {QuerybookColumnNames.UpdatedUTC} FROM Querybooks WHERE {QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id}",
                tx,
                CreateBookParameter(new Querybook { Id = querybookId }, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));

            if (string.IsNullOrWhiteSpace(storedRaw) || !long.TryParse(storedRaw, out var storedMs))
            {
                // Storage missing or unreadable — treat as no conflict.
                return;
            }

            // The expected time is normalized first so that a local time is converted before it is
            // compared with the stored UTC milliseconds.
            var expectedMs = DateTimeUtil.ToUnixTimestampMilliseconds(NormalizeToUtc(expectedUpdatedUtc));
            // An earlier value than the persisted one means the client is editing an outdated
            // view of the querybook and would otherwise clobber a concurrent edit.
            if (expectedMs < storedMs)
            {
                throw new QuerybookConcurrencyConflictException(
                    "The querybook was modified by someone else after you opened it. Reload to get the latest version, or resend the update with overwrite=true to replace those changes.");
            }
        }

        /// <summary>
        /// Utc is kept, Local is converted, and Unspecified is relabeled as UTC without shifting
        /// its clock value, so an unspecified time is taken to be UTC already.
        /// </summary>
        private static DateTime NormalizeToUtc(DateTime dateTime) => dateTime.Kind switch
        {
            DateTimeKind.Utc => dateTime,
            DateTimeKind.Local => dateTime.ToUniversalTime(),
            _ => DateTime.SpecifyKind(dateTime, DateTimeKind.Utc),
        };

        /// <summary>
        /// Records who edited last and when, without touching other columns; UpdateQueries calls it
        /// so the book's UpdatedUTC also reflects changes to its queries.
        /// </summary>
        private void TouchBook(SQLiteTransaction tx, Guid querybookId, string userIdentity)
        {
            var entity = new Querybook { Id = querybookId, UpdatedUTC = DateTime.UtcNow, LastEditedBy = userIdentity };
            database.ExecuteScalarInTransaction<int>(
                $"UPDATE {QuerybooksTableName} SET {QuerybookColumnNames.UpdatedUTC}=@{QuerybookColumnNames.UpdatedUTC}, {QuerybookColumnNames.LastEditedBy}=@{QuerybookColumnNames.LastEditedBy} WHERE {QuerybookColumnNames.Id}=@{QuerybookColumnNames.Id};",
                tx,
                CreateBookParameter(entity, QuerybookColumnNames.UpdatedUTC, "@" + QuerybookColumnNames.UpdatedUTC),
                CreateBookParameter(entity, QuerybookColumnNames.LastEditedBy, "@" + QuerybookColumnNames.LastEditedBy),
                CreateBookParameter(entity, QuerybookColumnNames.Id, "@" + QuerybookColumnNames.Id));
        }

        /// <summary>
        /// Builds the lowercase search text from name, connector and description, skipping blank
        /// ones. The HashSet drops an exactly repeated value, so Name "Sales" with ConnectorName
        /// "Sales" gives "sales"; values differing only in case are both kept and then both
        /// lowercased.
        /// </summary>
        private static void BuildSearchLookup(Querybook entity)
        {
            var tokens = new HashSet<string>();
            if (!string.IsNullOrWhiteSpace(entity.Name)) tokens.Add(entity.Name);
            if (!string.IsNullOrWhiteSpace(entity.ConnectorName)) tokens.Add(entity.ConnectorName);
            if (!string.IsNullOrWhiteSpace(entity.Description)) tokens.Add(entity.Description);
            entity.SearchLookup = string.Join(" ", tokens).ToLowerInvariant();
        }

        /// <summary>
        /// Same for a query, built from name, SQL text, description and prompt; SelectedTable is
        /// not included.
        /// </summary>
        private static void BuildQuerySearchLookup(QuerybookQuery query)
        {
            var tokens = new HashSet<string>();
            if (!string.IsNullOrWhiteSpace(query.Name)) tokens.Add(query.Name);
            if (!string.IsNullOrWhiteSpace(query.SqlText)) tokens.Add(query.SqlText);
            if (!string.IsNullOrWhiteSpace(query.Description)) tokens.Add(query.Description);
            if (!string.IsNullOrWhiteSpace(query.Prompt)) tokens.Add(query.Prompt);
            query.SearchLookup = string.Join(" ", tokens).ToLowerInvariant();
        }

        #endregion

        /// <summary>
        /// Creates both tables and the QuerybookId index, using IF NOT EXISTS so that a rerun does
        /// nothing. Querybooks.Name is UNIQUE and Type is NOT NULL, and each query row references
        /// its book with ON DELETE CASCADE. SelectedTable and AnalysisView are absent here and come
        /// from later migrations, which need these tables first.
        /// </summary>
        internal static void Migration_AddQuerybooks(SQLiteTransaction tx, CatalogRepository repository)
        {
            // Raw DDL runs directly on the transaction.
            using (var command = new SQLiteCommand(
                $"CREATE TABLE IF NOT EXISTS Querybooks(\r\n" +
                $"                    {QuerybookColumnNames.Id}            NVARCHAR NOT NULL,\r\n" +
                $"                    {QuerybookColumnNames.Name}          NVARCHAR NOT NULL UNIQUE,\r\n" +
                $"                    {QuerybookColumnNames.ConnectorName} NVARCHAR NOT NULL,\r\n" +
                $"                    {QuerybookColumnNames.Description}   NVARCHAR,\r\n" +
                $"                    {QuerybookColumnNames.Type}          NVARCHAR NOT NULL,\r\n" +
                $"                    {QuerybookColumnNames.CreatedUTC}    NVARCHAR,\r\n" +
                $"                    {QuerybookColumnNames.UpdatedUTC}    NVARCHAR,\r\n" +
                $"                    {QuerybookColumnNames.CreatedBy}     NVARCHAR,\r\n" +
                $"                    {QuerybookColumnNames.LastEditedBy}  NVARCHAR,\r\n" +
                $"                    {QuerybookColumnNames.SearchLookup}  NVARCHAR,\r\n" +
                $"                    PRIMARY KEY ({QuerybookColumnNames.Id}))",
                tx.Connection, tx))
            {
                command.ExecuteNonQuery();
            }

            using (var command = new SQLiteCommand(
                $"CREATE TABLE IF NOT EXISTS QuerybookQueries(\r\n" +
                $"                    {QuerybookQueryColumnNames.QueryId}     NVARCHAR NOT NULL,\r\n" +
                $"                    {QuerybookQueryColumnNames.QuerybookId} NVARCHAR NOT NULL,\r\n" +
                $"                    {QuerybookQueryColumnNames.Name}              NVARCHAR,\r\n" +
                $"                    {QuerybookQueryColumnNames.OrderIndex}        INTEGER NOT NULL DEFAULT 0,\r\n" +
                $"                    {QuerybookQueryColumnNames.SqlText}           NVARCHAR,\r\n" +
                $"                    {QuerybookQueryColumnNames.AutoRun}           INTEGER NOT NULL DEFAULT 0,\r\n" +
                $"                    {QuerybookQueryColumnNames.Description}       NVARCHAR,\r\n" +
                $"                    {QuerybookQueryColumnNames.Prompt}            NVARCHAR,\r\n" +
                $"                    {QuerybookQueryColumnNames.SearchLookup}      NVARCHAR,\r\n" +
                $"                    PRIMARY KEY ({QuerybookQueryColumnNames.QueryId}),\r\n" +
                $"                    FOREIGN KEY ({QuerybookQueryColumnNames.QuerybookId})\r\n" +
                $"                        REFERENCES {QuerybooksTableName}({QuerybookColumnNames.Id}) ON DELETE CASCADE)",
                tx.Connection, tx))
            {
                command.ExecuteNonQuery();
            }

            // The index serves the per-book lookups: GetQueries, the count subquery, and the
            // book-scoped updates and deletes.
            using (var command = new SQLiteCommand(
                $"CREATE INDEX IF NOT EXISTS QuerybookQueries_QuerybookId_Index\r\n" +
                $"                    ON QuerybookQueries({QuerybookQueryColumnNames.QuerybookId})",
                tx.Connection, tx))
            {
                command.ExecuteNonQuery();
            }
        }

        // Adds the per-query selected target table column.
        internal static void Migration_AddQuerySelectedTable(SQLiteTransaction tx, CatalogRepository repository)
        {
            // SQLite's ALTER TABLE ADD COLUMN has no IF NOT EXISTS form and fails when the column
            // already exists, so this runs once per database; existing rows get NULL.
            using (var command = new SQLiteCommand(
                $"ALTER TABLE {QuerybookQueriesTableName} ADD COLUMN {QuerybookQueryColumnNames.SelectedTable} NVARCHAR",
                tx.Connection, tx))
            {
                command.ExecuteNonQuery();
            }
        }
    
        // Adds the per-query saved analysis view column (AnalysisViewService keeps a query's view there); existing rows get
        // NULL, a query without a saved view.
        internal static void Migration_AddQueryAnalysisView(SQLiteTransaction tx, CatalogRepository repository)
        {
            // Like the SelectedTable migration, this can succeed only once per database, since
            // adding an existing column fails.
            using (var command = new SQLiteCommand(
                $"ALTER TABLE {QuerybookQueriesTableName} ADD COLUMN {QuerybookQueryColumnNames.AnalysisView} NVARCHAR",
                tx.Connection, tx))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
