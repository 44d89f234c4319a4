/*
 * Stores boards as rows of one SQLite table and maps them to and from BoardEntity objects, and
 * holds the schema migrations for that table. Each public method runs its SQL inside
 * _database.WrapInTransaction. Two static dictionaries keyed by column name drive all the mapping:
 * the read side sets the SELECT column list in CreateBoardsSelector and fills entities in
 * ReadEntity, and the write side formats every parameter value through CreateParameter and
 * CreateParameters. Issue numbers come from a per-board counter that CreateNextIssueNumber reads
 * and bumps. Board codes are letter sequences produced by NextBoardCodeOrder and by the
 * migration's local CreateBoardCode.
 */
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Catalog;
using System.Data.SQLite;
using System.Xml.Linq;
using Morph.Server.BusinessLogic.Boards.Serializer;

// ReSharper disable InconsistentNaming
namespace Morph.Server.BusinessLogic.Boards.Repository;

public class BoardsRepository
{
    /// <summary>
    /// Every public method goes through this object, both to open a transaction and to run commands
    /// within it.
    /// </summary>
    private readonly SqliteRepositoryBase _database;

    public BoardsRepository(SqliteRepositoryBase database)
    {
        _database = database;
    }

    /// <summary>
    /// The only table this repository reads or writes in normal use; the migrations also read and
    /// update the Issues table.
    /// </summary>
    public const string BoardsTableName = "Boards";
    /// <summary>
    /// Alias used in every generated SELECT. Where clauses passed to CreateBoardsSelector must
    /// qualify columns with it.
    /// </summary>
    public const string BoardTableAlias = "b";

    /// <summary>
    /// Column names shared by the SQL text, the parameter names (each one "@" plus the column) and
    /// the mapping dictionary keys.
    /// </summary>
    public static class BoardsColumnNames
    {
        public const string Id = "Id";
        public const string Name = "Name";
        public const string Sections = "Sections";
        public const string CreatedUTC = "CreatedUTC";
        public const string UpdatedUTC = "UpdatedUTC";
        public const string SearchLookup = "SearchLookup";
        public const string Code = "Code";
        public const string IssueCounter = "IssueCounter";
        /// <summary>
        /// Not a stored column: CreateBoardsSelector emits it as the alias of the open-issue COUNT,
        /// and ReadEntity handles it apart from the mappings.
        /// </summary>
        public const string TransientOpenIssues = "Transient_OpenIssues";
        public const string TransientMentionedByIssueCounter = "Transient_MentionedByIssues";
    }

    /// <summary>
    /// Returns null when no row has this Id. The throwaway entity exists only so the Id write
    /// mapping formats the Guid as "D" text, matching how Create stores it.
    /// </summary>
    public BoardEntity Get(Guid id)
    {
        return _database.WrapInTransaction(tx =>
        {
            var sql = CreateBoardsSelector($"{BoardTableAlias}.{BoardsColumnNames.Id}=@{BoardsColumnNames.Id}");
            return _database.ExecuteQueryInTransaction(sql, tx, ReadEntities,
                    CreateParameter(new BoardEntity() { Id = id }, BoardsColumnNames.Id,
                        "@" + BoardsColumnNames.Id))
                .FirstOrDefault();
        });
    }

    /// <summary>
    /// Looks a board up by its Name column, which the migration declares UNIQUE, so at most one row
    /// can match.
    /// </summary>
    public BoardEntity Get(string displayName)
    {
        return _database.WrapInTransaction(tx =>
        {
            string sql = CreateBoardsSelector($"{BoardTableAlias}.{BoardsColumnNames.Name}=@{BoardsColumnNames.Name}");
            return _database.ExecuteQueryInTransaction(sql, tx, ReadEntities,
                    CreateParameter(new BoardEntity() { DisplayName = displayName }, BoardsColumnNames.Name,
                        "@" + BoardsColumnNames.Name))
                .FirstOrDefault();
        });
    }

    public BoardEntity Get(string displayName, CancellationToken token)
    {
        return _database.WrapInTransaction(tx =>
        {
            var sql = CreateBoardsSelector($"{BoardTableAlias}.{BoardsColumnNames.Name}=@{BoardsColumnNames.Name}");
            return _database.ExecuteQueryInTransaction(sql, tx, ReadEntities,
                    CreateParameter(new BoardEntity() { DisplayName = displayName }, BoardsColumnNames.Name,
                        "@" + BoardsColumnNames.Name))
                .FirstOrDefault();
        });
    }

    /// <summary>
    /// Counts every row in the table, with no filter.
    /// </summary>
    public int GetTotalCount()
    {
        return _database.WrapInTransaction(tx =>
        {
            var query = "SELECT COUNT(*) FROM " + BoardsTableName;
            return _database.ExecuteScalarInTransaction<int>(query, tx);
        });
    }

    /// <summary>
    /// Reads the stored counter, adds one, writes it back and returns it, all in one transaction.
    /// For example, a stored 41 becomes 42 and 42 is returned. A board Id with no row gives a null
    /// scalar and throws before anything is written.
    /// </summary>
    public int CreateNextIssueNumber(Guid boardId, CancellationToken token)
    {
        return _database.WrapInTransaction(tx =>
        {
            token.ThrowIfCancellationRequested();
            var issueCounter = _database.ExecuteScalarInTransaction<int?>($"SELECT {BoardsColumnNames.IssueCounter} FROM {BoardsTableName} WHERE {BoardsColumnNames.Id}=@Id",
                tx,
                CreateParameter(new BoardEntity() { Id = boardId }, BoardsColumnNames.Id, "@" + BoardsColumnNames.Id));
            if (!issueCounter.HasValue)
            {
                throw new InvalidOperationException("Can't create next issue number for non-existing board");
            }
            var nextIssueCounter = issueCounter.Value + 1;
            // The trailing "SELECT changes()" turns the UPDATE into a scalar, giving the number of
            // rows it touched. Zero means the row vanished between the read and the write.
            var updated = _database.ExecuteScalarInTransaction<int>(
                $"UPDATE {BoardsTableName} SET {BoardsColumnNames.IssueCounter}=@Counter WHERE {BoardsColumnNames.Id}=@Id; SELECT changes();",
                tx,
                CreateParameter(new BoardEntity { Id = boardId, IssueCounter = nextIssueCounter }, BoardsColumnNames.Id, "@" + BoardsColumnNames.Id), 
                CreateParameter(new BoardEntity { Id = boardId, IssueCounter = nextIssueCounter }, BoardsColumnNames.IssueCounter, "@Counter"));
            if (updated == 0)
            {
                throw new InvalidOperationException("Failed to update IssueCounter");
            }
            return nextIssueCounter;
        });
    }

    public BoardEntity GetByCodeOrName(string boardCode, CancellationToken token)
    {
        return _database.WrapInTransaction(tx =>
        {
            var sql = CreateBoardsSelector($"{BoardTableAlias}.{BoardsColumnNames.Code}=@{BoardsColumnNames.Code} OR {BoardTableAlias}.{BoardsColumnNames.Name}=@{BoardsColumnNames.Name}");
            return _database.ExecuteQueryInTransaction(sql, tx, ReadEntities,
                    CreateParameter(new BoardEntity() { Code = boardCode, DisplayName = boardCode },
                        BoardsColumnNames.Code,
                        "@" + BoardsColumnNames.Code),
                    CreateParameter(new BoardEntity() { Code = boardCode, DisplayName = boardCode },
                        BoardsColumnNames.Name,
                        "@" + BoardsColumnNames.Name))
                .FirstOrDefault();
        });
    }

    public BoardEntity GetByCode(string boardCode, CancellationToken token)
    {
        return _database.WrapInTransaction(tx =>
        {
            var sql = CreateBoardsSelector($"{BoardTableAlias}.{BoardsColumnNames.Code}=@{BoardsColumnNames.Code}");
            return _database.ExecuteQueryInTransaction(sql, tx, ReadEntities,
                    CreateParameter(new BoardEntity() { Code = boardCode },
                        BoardsColumnNames.Code,
                        "@" + BoardsColumnNames.Code))
                .FirstOrDefault();
        });
    }

    /// <summary>
    /// Checks the code before any database work. The caller's entity is then changed in place: its
    /// Id, both timestamps and SearchLookup are set before the INSERT.
    /// </summary>
    public int Create(Guid id, BoardEntity entity)
    {
        if (string.IsNullOrWhiteSpace(entity.Code))
        {
            throw new ArgumentException("Board Code cannot be empty.");
        }

        return _database.WrapInTransaction(tx =>
        {
            entity.Id = id;
            entity.CreatedUTC = DateTime.UtcNow;
            entity.UpdatedUTC = DateTime.UtcNow;

            BuildSearchLookup(entity);

            // The array is built once so that the column list and the VALUES list below come from
            // the same sequence and stay aligned. Each value is "@" plus its column name.
            var parameters = CreateParameters(entity).ToArray();
            // Returns the count from changes(), which is 1 for the single inserted row.
            return _database.ExecuteScalarInTransaction<int>(
                $@"INSERT INTO {BoardsTableName}
                ({string.Join(", ", parameters.Select(s => s.Item1))})
                VALUES
                ({string.Join(", ", parameters.Select(s => s.Item2.ParameterName))}); SELECT changes();",
                tx,
                parameters.Select(s => s.Item2).ToArray());
        });
    }

    /// <summary>
    /// Takes the largest code by descending text sort as a starting point, then steps forward with
    /// NextBoardCodeOrder until a code has no row. An empty table yields "A". If the top code is
    /// "C", "D" is tried, then "E" if "D" is taken, and so on.
    /// </summary>
    public string GetFreeBoardCode()
    {
        return _database.WrapInTransaction(tx =>
        {
            var maxBoardCode = _database.ExecuteScalarInTransaction<string>(
                $"SELECT b.{BoardsColumnNames.Code} FROM Boards b ORDER BY b.{BoardsColumnNames.Code} DESC LIMIT 1",
                tx);
            if (string.IsNullOrWhiteSpace(maxBoardCode))
            {
                return "A";
            }

            var maxRetries = 0;
            // The post-increment test lets the body run eleven times in all (maxRetries 0 through
            // 10) before giving up with the exception below.
            do
            {
                maxBoardCode = NextBoardCodeOrder(maxBoardCode);

                var count = _database.ExecuteScalarInTransaction<int>(
                    $"SELECT COUNT(*) FROM {BoardsTableName} WHERE {BoardsColumnNames.Code}=@Code",
                    tx,
                    CreateParameter(new BoardEntity { Code = maxBoardCode }, BoardsColumnNames.Code, "@" + BoardsColumnNames.Code));
                if (count == 0)
                {
                    return maxBoardCode;
                }
            } while (maxRetries++ < 10);

            throw new InvalidOperationException("Failed to find a free board code");
        });
    }

    /// <summary>
    /// Changes the entity in place, like Create, but keeps CreatedUTC and IssueCounter out of the
    /// SET list. The stored creation time therefore survives, and the counter stays under the
    /// control of CreateNextIssueNumber.
    /// </summary>
    public int Update(Guid id, BoardEntity entity)
    {
        entity.Id = id;
        entity.UpdatedUTC = DateTime.UtcNow;

        BuildSearchLookup(entity);

        var parameters = CreateParameters(entity)
            .Where(s => s.Item1 != BoardsColumnNames.IssueCounter 
                        && s.Item1 != BoardsColumnNames.CreatedUTC)
            .ToList();
        // A blank code drops the Code column from the SET list, so the stored code is left as it
        // is rather than cleared.
        if (string.IsNullOrWhiteSpace(entity.Code))
        {
            parameters.Remove(parameters.First(s => s.Item1 == BoardsColumnNames.Code));
        }

        return _database.WrapInTransaction(tx =>
        {
            var fieldsClause = string.Join(", ", parameters.Select(s => s.Item1 + "=" + s.Item2.ParameterName));
            // Returns the changes() count, which is 0 when no row has this Id.
            return _database.ExecuteScalarInTransaction<int>(
                $"UPDATE {BoardsTableName} SET {fieldsClause} WHERE {BoardsColumnNames.Id}=@Id; SELECT changes();",
                tx,
                parameters.Select(s => s.Item2).Concat(new[] { CreateParameter(entity, BoardsColumnNames.Id, "@" + BoardsColumnNames.Id) })
                    .ToArray());
        });
    }

    /// <summary>
    /// Returns the number of rows removed: 1, or 0 when the Id is unknown.
    /// </summary>
    public int Delete(Guid id)
    {
        return _database.WrapInTransaction(tx =>
        {
            return _database.ExecuteScalarInTransaction<int>(
                $"DELETE FROM {BoardsTableName} WHERE {BoardsColumnNames.Id}=@Id; SELECT changes();",
                tx,
                CreateParameter(new BoardEntity() { Id = id }, BoardsColumnNames.Id, "@" + BoardsColumnNames.Id));
        });
    }

    public List<BoardEntity> List(int start, int offset)
    {
        return _database.WrapInTransaction(tx =>
        {
            var sql = CreateBoardsSelector(null, "b.Name ASC, b.Id ASC", "@Offset", "@Limit", true);
            return _database.ExecuteQueryInTransaction(sql,
                tx,
                ReadEntities,
                new SQLiteParameter("@Offset", start),
                new SQLiteParameter("@Limit", offset));
        });
    }

    private void BuildSearchLookup(BoardEntity entity)
    {
        var parts = new HashSet<string>();
        if (!string.IsNullOrWhiteSpace(entity.DisplayName))
        {
            parts.Add(entity.DisplayName);
        }
        if (!string.IsNullOrWhiteSpace(entity.Code))
        {
            parts.Add(entity.Code);
        }

        foreach (var section in entity.Sections)
        {
            if (section != null)
            {
                parts.Add(section.DisplayName);
            }
        }


        entity.SearchLookup = string.Join(" ", parts).ToLowerInvariant();
    }

    /// <summary>
    /// Column name to setter, fed the cell as text (null for DBNull). Its keys also form the SELECT
    /// column list, so a column added here is fetched by every query.
    /// </summary>
    private static readonly Dictionary<string, Action<BoardEntity, string>> BoardsReadMappings = new();

    /// <summary>
    /// Column name to text formatter. Its keys are the columns written by Create and, minus the
    /// filtered ones, by Update. They are also the only names CreateParameter accepts.
    /// </summary>
    private static readonly Dictionary<string, Func<BoardEntity, string>> BoardsWriteMappings = new();

    static BoardsRepository()
    {
        // Ids are stored as Guid text, so reading parses them back.
        BoardsReadMappings[BoardsColumnNames.Id] = (entity, parentId) => entity.Id = Guid.Parse(parentId);

        BoardsWriteMappings[BoardsColumnNames.Id] = (entity) => entity.Id.ToString("D");

        BoardsReadMappings[BoardsColumnNames.Name] = (entity, name) => entity.DisplayName = name;

        BoardsWriteMappings[BoardsColumnNames.Name] = (entity) => entity.DisplayName;

        // Sections are stored as XML text: reading parses it with XElement.Parse and the
        // serializer, and writing serializes it back to a string.
        BoardsReadMappings[BoardsColumnNames.Sections] = (entity, sections) =>
            entity.Sections = BoardEntitySerializer.DeserializeSections(XElement.Parse(sections)).ToList();

        BoardsWriteMappings[BoardsColumnNames.Sections] = (entity) =>
            BoardEntitySerializer.SerializeSections(entity.Sections).ToString();

        // Timestamps are stored as Unix milliseconds in text. A blank cell reads as null, and a
        // null timestamp is written as an empty string.
        BoardsReadMappings[BoardsColumnNames.CreatedUTC] = (entity, createdUtc) =>
            entity.CreatedUTC = string.IsNullOrWhiteSpace(createdUtc)
                ? null
                : DateTimeUtil.FromUnixTimestampMilliseconds(long.Parse(createdUtc));

        BoardsWriteMappings[BoardsColumnNames.CreatedUTC] = (entity) => entity.CreatedUTC == null
            ? string.Empty
            : DateTimeUtil.ToUnixTimestampMilliseconds(entity.CreatedUTC.Value).ToString();

        BoardsReadMappings[BoardsColumnNames.UpdatedUTC] = (entity, updatedUtc) =>
            entity.UpdatedUTC = string.IsNullOrWhiteSpace(updatedUtc)
                ? null
                : DateTimeUtil.FromUnixTimestampMilliseconds(long.Parse(updatedUtc));

        BoardsWriteMappings[BoardsColumnNames.UpdatedUTC] = (entity) => entity.UpdatedUTC == null
            ? string.Empty
            : DateTimeUtil.ToUnixTimestampMilliseconds(entity.UpdatedUTC.Value).ToString();

        BoardsReadMappings[BoardsColumnNames.SearchLookup] = (entity, searchLookup) => entity.SearchLookup = searchLookup;

        BoardsWriteMappings[BoardsColumnNames.SearchLookup] = (entity) => entity.SearchLookup;

        BoardsReadMappings[BoardsColumnNames.Code] = (entity, code) => entity.Code = code;

        BoardsWriteMappings[BoardsColumnNames.Code] = (entity) => entity.Code;

        // Text that does not parse as an int, including null, reads as 0.
        BoardsReadMappings[BoardsColumnNames.IssueCounter] =
            (entity, code) => entity.IssueCounter = int.TryParse(code ?? string.Empty, out var num) ? num : 0;

        BoardsWriteMappings[BoardsColumnNames.IssueCounter] = (entity) => entity.IssueCounter.ToString();
    }

    /// <summary>
    /// Maps one row by column name, so the order of columns does not matter. Any column that is
    /// neither a mapped column nor the transient open-issue alias throws, which keeps SELECTs and
    /// mappings in step.
    /// </summary>
    private static BoardEntity ReadEntity(SQLiteDataReader dataReader)
    {
        var entity = new BoardEntity();
        for (var i = 0; i < dataReader.FieldCount; i++)
        {
            var columnName = dataReader.GetName(i);
            var value = dataReader.GetValue(i);

            if (BoardsReadMappings.TryGetValue(columnName, out var mapping))
            {
                mapping(entity, value is DBNull ? null : value?.ToString());
            }
            else if (columnName == BoardsColumnNames.TransientOpenIssues)
            {
                // Set only when the query was built with countOpenIssues; otherwise the column is
                // absent and OpenIssueCount is left as it was.
                entity.OpenIssueCount = value is DBNull ? null : int.Parse(value.ToString());
            }
            else
            {
                throw new Exception("Unknown column while fetching Board entities - " + columnName);
            }
        }

        return entity;
    }

    /// <summary>
    /// Reads every row the reader yields, giving an empty list when there are none. The callers
    /// above then take FirstOrDefault.
    /// </summary>
    private static List<BoardEntity> ReadEntities(SQLiteDataReader dataReader)
    {
        var result = new List<BoardEntity>();
        while (dataReader.Read())
        {
            result.Add(ReadEntity(dataReader));
        }

        return result;
    }

    /// <summary>
    /// Formats one column of the entity through its write mapping into a named parameter. A null
    /// entity fails the type pattern and reaches the final throw.
    /// </summary>
    private static SQLiteParameter CreateParameter(BoardEntity entity, string sqliteColName, string parameterName)
    {
        if (entity is BoardEntity s)
        {
            if (!BoardsWriteMappings.TryGetValue(sqliteColName, out var func))
            {
                throw new Exception("Unknown BoardsWriteMappings " + sqliteColName);
            }

            return new SQLiteParameter(parameterName, func(s));
        }

        throw new Exception("Don't know how to map entity of type `" + entity?.GetType().Name + "`");
    }

    /// <summary>
    /// Joins the clauses with spaces in fixed order: SELECT list, FROM, optional join and GROUP BY,
    /// WHERE, ORDER BY, LIMIT, OFFSET. Column names are qualified with the board alias.
    /// </summary>
    private static string CreateBoardsSelector(string whereClause, string orderBy = null, string offsetParameterName = null, string limitParameterName = null, bool countOpenIssues = false)
    {
        IEnumerable<string> CreateElements()
        {
            yield return "SELECT";
            yield return string.Join(", ", BoardsReadMappings.Keys.Select(col => BoardTableAlias + "." + col));
            if (countOpenIssues)
            {
                // COUNT over the issue Id counts only joined rows, so a board with no matching
                // issues gets 0 instead of null.
                yield return $", COUNT({IssuesRepository.IssuesTableAlias}.{IssuesRepository.IssuesColumnNames.Id}) as {BoardsColumnNames.TransientOpenIssues}";
            }

            yield return "FROM " + BoardsTableName + " " + BoardTableAlias;
            if (countOpenIssues)
            {
                // The state filter sits in the ON clause rather than in WHERE, so boards without
                // active issues still appear thanks to the LEFT JOIN.
                yield return $"LEFT JOIN {IssuesRepository.IssuesTableName} {IssuesRepository.IssuesTableAlias} ON {IssuesRepository.IssuesTableAlias}.{IssuesRepository.IssuesColumnNames.BoardId} = {BoardTableAlias}.{BoardsColumnNames.Id} AND {IssuesRepository.IssuesTableAlias}.{IssuesRepository.IssuesColumnNames.SystemStateName} = '{IssueSystemState.ReservedNames.Active}'";
                // Groups by board so the COUNT above is per board.
                yield return "GROUP BY b.Id";
            }

            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                yield return "WHERE " + whereClause;
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                yield return "ORDER BY " + orderBy;
            }

            if (!string.IsNullOrWhiteSpace(limitParameterName))
            {
                yield return "LIMIT " + limitParameterName;
            }

            if (!string.IsNullOrWhiteSpace(offsetParameterName))
            {
                yield return "OFFSET " + offsetParameterName;
            }
        }

        return string.Join(" ", CreateElements());
    }

    /// <summary>
    /// Pairs each write-mapped column with its parameter. Because this is an iterator, the mappings
    /// run only when the sequence is enumerated; Create and Update do that at once with ToArray or
    /// ToList. A failing mapping is rethrown with the column name added.
    /// </summary>
    private IEnumerable<(string, SQLiteParameter)> CreateParameters(BoardEntity entity)
    {
        foreach (var kvp in BoardsWriteMappings)
        {
            string value = null;
            try
            {
                value = kvp.Value(entity);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed mapping " + kvp.Key + ": " + ex.FlattenExceptionMessage());
            }
            yield return (kvp.Key, new SQLiteParameter("@" + kvp.Key, value));
        }
    }

    /// <summary>
    /// Creates the base table if it is absent, with Id as the primary key and Name unique. Code and
    /// IssueCounter are added by later migrations.
    /// </summary>
    internal static void Migration_AddBoards(SQLiteTransaction tx, CatalogRepository repository)
    {
        using (var cmd = new SQLiteCommand($"CREATE TABLE IF NOT EXISTS {BoardsTableName}(\r\n" +
                                           $"                        {BoardsColumnNames.Id} NVARCHAR NOT NULL,\r\n" +
                                           $"                        {BoardsColumnNames.Name} NVARCHAR NOT NULL UNIQUE,\r\n" +
                                           $"                        {BoardsColumnNames.SearchLookup} NVARCHAR,\r\n" +
                                           $"                        {BoardsColumnNames.Sections} NVARCHAR NOT NULL,\r\n" +
                                           $"                        {BoardsColumnNames.CreatedUTC} NVARCHAR,\r\n" +
                                           $"                        {BoardsColumnNames.UpdatedUTC} NVARCHAR,\r\n" +
                                           $"                        PRIMARY KEY ({BoardsColumnNames.Id}))", tx.Connection, tx))
        {
            cmd.ExecuteScalar();
        }
    }

    /// <summary>
    /// Adds the Code column, gives every row that lacks one a random 32-character hex value, and
    /// only then builds the unique index on Code.
    /// </summary>
    internal static void Migration_AddBoardCode(SQLiteTransaction tx, CatalogRepository repository)
    {
        using (var cmd = new SQLiteCommand($"ALTER TABLE {BoardsTableName} ADD COLUMN {BoardsColumnNames.Code} NVARCHAR", tx.Connection, tx))
        {
            cmd.ExecuteScalar();
        }

        // Set for all rows
        using (var cmd = new SQLiteCommand($"UPDATE {BoardsTableName} SET {BoardsColumnNames.Code} = REPLACE(HEX(RANDOMBLOB(16)), '-', '') WHERE {BoardsColumnNames.Code} IS NULL", tx.Connection, tx))
        {
            cmd.ExecuteScalar();
        }

        using (var cmd = new SQLiteCommand($"CREATE UNIQUE INDEX IF NOT EXISTS {BoardsTableName}_UniqueCode_Index ON {BoardsTableName}({BoardsColumnNames.Code})", tx.Connection, tx))
        {
            cmd.ExecuteScalar();
        }
    }
    
    /// <summary>
    /// Adds IssueCounter, defaulting to 0, then sets each board's counter from the highest number
    /// found in its issues' slugs. Boards whose issues have no numeric slug keep 0.
    /// </summary>
    internal static void Migration_AddIssueCounters(SQLiteTransaction tx, CatalogRepository repository)
    {
        using (var cmd = new SQLiteCommand($"ALTER TABLE {BoardsTableName} ADD COLUMN {BoardsColumnNames.IssueCounter} NVARCHAR NOT NULL DEFAULT 0", tx.Connection, tx))
        {
            cmd.ExecuteScalar();
        }

        using (var cmd = new SQLiteCommand($"SELECT {IssuesRepository.IssuesColumnNames.BoardId}, {IssuesRepository.IssuesColumnNames.Slug}\r\n" +
                                           $"                          FROM {IssuesRepository.IssuesTableName}", tx.Connection, tx))
        {
            var boardIdToNumberMapping = new Dictionary<string, int>();
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var boardId = reader.GetString(0);
                    var slug = reader.GetString(1);
                    // The number is taken as the text after the last '-'. For example, "AB-17"
                    // gives 17, and a slug without a dash is parsed whole.
                    var number = slug?.Split('-').LastOrDefault();
                    if (number == null)
                    {
                        number = string.Empty;
                    }
                    if (int.TryParse(number, out var num))
                    {
                        // Keeps the largest number seen per board. For example, slugs "B-3", "B-9"
                        // and "B-5" leave 9.
                        if (!boardIdToNumberMapping.TryGetValue(boardId, out var boardNumber)
                            || num > boardNumber)
                        {
                            boardIdToNumberMapping[boardId] = num;
                        }
                    }
                }
            }

            foreach (var kvp in boardIdToNumberMapping)
            {
                using (var updateBoardCmd = new SQLiteCommand($@"UPDATE {BoardsTableName} SET {BoardsColumnNames.IssueCounter} = @Counter WHERE {BoardsColumnNames.Id} = @BoardId", tx.Connection, tx))
                {
                    updateBoardCmd.Parameters.AddWithValue("@BoardId", kvp.Key);
                    updateBoardCmd.Parameters.AddWithValue("@Counter", kvp.Value);
                    updateBoardCmd.ExecuteScalar();
                }
            }
        }
    }

    /// <summary>
    /// Gives every board a sequential letter code and renumbers every issue slug as that code, a
    /// dash and a per-board sequence number. Each board's IssueCounter is then set to its last
    /// number.
    /// </summary>
    internal static void Migration_RebuildBoardIssueCodes(SQLiteTransaction tx, CatalogRepository repository)
    {
        // Maps each board Id to its current code. It holds the temporary codes after the first
        // pass and the final codes after the second.
        var boardIdToDefaultBoardCode = new Dictionary<string, string>();
        using (var getBoardsCmd = new SQLiteCommand($"SELECT Id FROM Boards \r\n" + 
                                         $"                                     ORDER BY UpdatedUTC ASC", tx.Connection, tx))
        {
            using (var boardReader = getBoardsCmd.ExecuteReader())
            {
                while (boardReader.Read())
                {
                    var boardId = boardReader.GetString(0);
                    // Each board first gets a unique throwaway GUID code. As a result, when the
                    // second pass assigns "B" to one board, no other board can still hold "B",
                    // which the unique index on Code would reject.
                    var boardCode = Guid.NewGuid().ToString("N");
                    using (var updateBoardCodeCmd = new SQLiteCommand($"UPDATE {BoardsTableName} SET {BoardsColumnNames.Code} = @Code WHERE Id = @Id", tx.Connection, tx))
                    {
                        updateBoardCodeCmd.Parameters.AddWithValue("@Id", boardId);
                        updateBoardCodeCmd.Parameters.AddWithValue("@Code", boardCode);
                        // An UPDATE returns no result set, so ExecuteScalar gives null; anything
                        // else is treated as a failure.
                        if (updateBoardCodeCmd.ExecuteScalar() != null)
                        {
                            throw new Exception("Failed to update board code for board " + boardId);
                        }
                        boardIdToDefaultBoardCode[boardId] = boardCode;
                    }
                }
            }

            var boardCodeOffset = 0;
            // Iterates over a copy of the keys because the loop body reassigns entries in the same
            // dictionary.
            foreach (var boardId in boardIdToDefaultBoardCode.Keys.ToList())
            {
                // Successive offsets 0, 1, 2 and so on give the codes "A", "B", "C" and so on.
                var boardCode = CreateBoardCode(boardCodeOffset);
                using (var updateBoardCodeCmd = new SQLiteCommand($"UPDATE {BoardsTableName} SET {BoardsColumnNames.Code} = @Code WHERE Id = @Id", tx.Connection, tx))
                {
                    updateBoardCodeCmd.Parameters.AddWithValue("@Id", boardId);
                    updateBoardCodeCmd.Parameters.AddWithValue("@Code", boardCode);
                    if (updateBoardCodeCmd.ExecuteScalar() != null)
                    {
                        throw new Exception("Failed to update board code for board " + boardId);
                    }
                    boardIdToDefaultBoardCode[boardId] = boardCode;
                }

                boardCodeOffset++;
            }
        }

        var boardIdToIssueCounter = new Dictionary<string, int>();
        using (var getIssuesCmd = new SQLiteCommand($"SELECT Id, BoardId\r\n" +
                                         $"                          FROM Issues\r\n" +
                                         $"                          ORDER BY BoardId ASC, CreatedUTC ASC", tx.Connection, tx))
        {
            using (var issueReader = getIssuesCmd.ExecuteReader())
            {
                // Issues arrive sorted by board, then creation time, so numbering restarts at 1
                // whenever the board Id changes. A board's oldest issue becomes, for example,
                // "B-1", the next "B-2".
                var nextNumber = 1;
                string lastBoardId = null;
                while (issueReader.Read())
                {
                    var issueId = issueReader.GetString(0);
                    var boardId = issueReader.GetString(1);

                    if (lastBoardId != boardId)
                    {
                        lastBoardId = boardId;
                        nextNumber = 1;
                    }

                    // An issue whose board was not read in the first pass has no code, so the
                    // whole migration fails rather than writing a partial slug.
                    if (!boardIdToDefaultBoardCode.TryGetValue(boardId, out var defaultBoardCode))
                    {
                        throw new Exception($"Board code not found for board " + boardId);
                    }
                    var newSlug = $"{defaultBoardCode}-{nextNumber}";

                    Loggers.App.Information("Resetting slug for issue {IssueId} to {Slug}", issueId, newSlug);
                    using (var resetIssuePrefixCmd = new SQLiteCommand($"UPDATE {IssuesRepository.IssuesTableName} SET {IssuesRepository.IssuesColumnNames.Slug} = @Slug WHERE Id = @Id", tx.Connection, tx))
                    {
                        resetIssuePrefixCmd.Parameters.AddWithValue("@Id", issueId);
                        resetIssuePrefixCmd.Parameters.AddWithValue("@Slug", newSlug);
                        if (resetIssuePrefixCmd.ExecuteScalar() != null)
                        {
                            throw new Exception("Failed to update slug for issue " + issueId);
                        }
                    }

                    // Overwritten on each issue, so it ends as the board's last, and highest,
                    // number.
                    boardIdToIssueCounter[boardId] = nextNumber;
                    nextNumber++;
                }
            }

            // Only boards that have at least one issue are updated; the others keep their current
            // counter.
            foreach (var kvp in boardIdToIssueCounter)
            {
                using (var updateBoardCmd = new SQLiteCommand($@"UPDATE {BoardsTableName} SET {BoardsColumnNames.IssueCounter} = @Counter WHERE {BoardsColumnNames.Id} = @BoardId", tx.Connection, tx))
                {
                    updateBoardCmd.Parameters.AddWithValue("@BoardId", kvp.Key);
                    updateBoardCmd.Parameters.AddWithValue("@Counter", kvp.Value);
                    updateBoardCmd.ExecuteScalar();
                }
            }
        }

        // Turns an offset into letters the way spreadsheet columns run. 0 gives "A", 25 gives "Z",
        // 26 gives "AA" (26%26 is 0 for "A", then order becomes 0 and adds another "A"), and 27
        // gives "AB".
        string CreateBoardCode(int order)
        {
            var boardCode = string.Empty;
            while (order >= 0)
            {
                char item = (char)('A' + (order % 26));
                boardCode = item + boardCode;
                // Subtracting 1 after the division shifts each higher digit so that "A" counts as
                // one rather than zero; this is what lets 26 become "AA" instead of "BA".
                order = (order / 26) - 1;
            }

            return boardCode;
        }
    }

    /// <summary>
    /// Increments a code from its last character, carrying left. 'Z' wraps to 'A' and '9' wraps to
    /// '0', while any other character becomes the next char value. For example, "AZ" gives "BA" and
    /// "A9" gives "B0".
    /// </summary>
    internal static string NextBoardCodeOrder(string code)
    {
        var chars = code.ToCharArray();

        for (int i = chars.Length - 1; i >= 0; i--)
        {
            if (chars[i] == 'Z')
            {
                chars[i] = 'A';
            }
            else if (chars[i] == '9')
            {
                chars[i] = '0';
            }
            else
            {
                chars[i]++;
                return new string(chars);
            }
        }

        // Reached only when every character wrapped, so one more position is added. For example,
        // "ZZ" gives "AAA", and an empty code gives "A".
        return "A" + new string(chars);
    }
}
