/*
 * Stores board issues and one issue-space settings row in SQLite, with every column held as text.
 * A static constructor fills paired dictionaries keyed by column name: read setters turn a column
 * string into entity fields, and write getters turn entity fields into a column string. Those
 * dictionaries also drive the SELECT column lists, row decoding in ReadEntity and the parameters
 * for INSERT and UPDATE, so one entry per column keeps the queries and the mapping in step. Most
 * public methods run inside _database.WrapInTransaction and pass the rows they read through
 * HydrateStateAndType, which loads the settings (inserting defaults on first use) to fill in issue
 * states and types. Writes stamp a new ETag and bump LogicalClock for optimistic concurrency, and
 * the static Migration_ methods create and extend the schema.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Extensions.Primitives;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Boards.Serializer;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Model.Pagination;
using Morph.Server.BusinessLogic.Services;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Boards.Repository
{
    /// <summary>
    /// Repository over the Issues and IssueSettings tables; instances hold only the database
    /// wrapper, while the column mappings are static and shared by all instances.
    /// </summary>
    public class IssuesRepository
    {
        /// <summary>
        /// Supplies the transaction wrapper and the query, scalar and reader helpers that every
        /// instance method goes through.
        /// </summary>
        private readonly SqliteRepositoryBase _database;

        /// <summary>
        /// The settings table holds one row, because the write mapping for its Id column always
        /// yields the same constant.
        /// </summary>
        public const string IssueSettingsTableName = "IssueSettings";
        /// <summary>
        /// Alias used to qualify columns in the settings SELECT, for example istn.Body.
        /// </summary>
        public const string IssueSettingsTableAlias = "istn";

        /// <summary>
        /// Column names of the settings table; they are also the keys of the settings read and
        /// write mappings.
        /// </summary>
        public static class IssueSettingsColumnNames
        {
            public const string Id = "Id";
            public const string Body = "Body";
            public const string ETag = "ETag";
        }

        /// <summary>
        /// Name of the table that holds one row per issue.
        /// </summary>
        public const string IssuesTableName = "Issues";

        /// <summary>
        /// Alias used by every generated issue SELECT, so hand-written conditions elsewhere in the
        /// class must also use iss.
        /// </summary>
        public const string IssuesTableAlias = "iss";

        /// <summary>
        /// Most names come from nameof on IssueEntity properties, so renaming a property renames
        /// its column and breaks existing databases; the literal names mark columns that hold a
        /// reduced form of a property.
        /// </summary>
        public static class IssuesColumnNames
        {
            public const string Id = nameof(IssueEntity.Id);
            public const string Slug = nameof(IssueEntity.Slug);
            public const string Title = nameof(IssueEntity.Title);
            public const string Description = nameof(IssueEntity.Description);
            /// <summary>
            /// Stores only the issue type's Id; HydrateStateAndType later swaps in the full type
            /// definition from settings.
            /// </summary>
            public const string IssueTypeCode = "IssueTypeCode";
            public const string BoardId = nameof(IssueEntity.BoardId);
            public const string Attachments = nameof(IssueEntity.Attachments);
            public const string CustomProperties = nameof(IssueEntity.CustomProperties);
            /// <summary>
            /// Holds the string form produced by IssueAssignee.ToUserIdString; SearchForIssues
            /// treats NULL or empty as unassigned.
            /// </summary>
            public const string AssignedToId = "AssignedToId";
            /// <summary>
            /// The constant's name differs from its value: the column itself is called
            /// DueDateLocal.
            /// </summary>
            public const string DueDateLocalTime = nameof(IssueEntity.DueDateLocal);

            /// <summary>
            /// Three columns describe the system state: the state's type name (used in filters), an
            /// optional millisecond date (used for range queries), and the XML payload, which is
            /// the only one read back.
            /// </summary>
            public const string SystemStateName = "SystemStateName";
            public const string SystemStateDate = "SystemStateDate";
            public const string SystemStatePayload = "SystemStatePayload";

            public const string State = nameof(IssueEntity.State);
            public const string CreatedUTC = nameof(IssueEntity.CreatedUTC);
            public const string UpdatedUTC = nameof(IssueEntity.UpdatedUTC);
            public const string SearchLookup = nameof(IssueEntity.SearchLookup);
            public const string ETag = nameof(IssueEntity.ETag);
            public const string LogicalClock = nameof(IssueEntity.LogicalClock);
            public const string IdempotencyKey = nameof(IssueEntity.IdempotencyKey);
        }

        /// <summary>
        /// Setters keyed by column name; the key set is the SELECT column list, and ReadEntity
        /// throws on any returned column that has no entry here.
        /// </summary>
        private static readonly Dictionary<string, Action<IssueEntity, string>> IssuesReadMappings = new();
        /// <summary>
        /// Getters keyed by column name; CreateParameters emits one parameter per entry, so adding
        /// an entry adds that column to every INSERT and to the Update SET list.
        /// </summary>
        private static readonly Dictionary<string, Func<IssueEntity, string>> IssuesWriteMappings = new();

        /// <summary>
        /// Setters for the settings row, used by ReadIssueSettingsEntity; the keys also form the
        /// settings SELECT list.
        /// </summary>
        private static readonly Dictionary<string, Action<IssueSpaceSettingsEntity, string>> IssueSettingsReadMappings = new();
        /// <summary>
        /// Getters for the settings row; CreateParameters(IssueSpaceSettingsEntity) turns every
        /// entry into a column for REPLACE and UPDATE.
        /// </summary>
        private static readonly Dictionary<string, Func<IssueSpaceSettingsEntity, string>> IssueSettingsWriteMappings = new();

        /// <summary>
        /// The database wrapper is stored as given; no other state is kept per instance.
        /// </summary>
        public IssuesRepository(SqliteRepositoryBase database)
        {
            _database = database;
        }


        /// <summary>
        /// Registers read and write lambdas in pairs under the same key. Every value crosses the
        /// boundary as a string or null, so each pair has to round-trip: whatever the getter
        /// writes, the setter must be able to parse.
        /// </summary>
        static IssuesRepository()
        {
            // The stored Id is ignored on read; on write it is always the same constant, which
            // keeps a single settings row that REPLACE INTO overwrites.
            IssueSettingsReadMappings[IssueSettingsColumnNames.Id] =
                (entity, name) => { };
            IssueSettingsWriteMappings[IssueSettingsColumnNames.Id] =
                e => "PerSpace";

            // Body holds XML listing both issue states and issue types; it is parsed on read and
            // rebuilt from the two lists on write.
            IssueSettingsReadMappings[IssueSettingsColumnNames.Body] = (entity, body) =>
                (entity.IssueStates, entity.IssueTypes) = IssueEntitySerializer.DeserializeIssueSpaceSettings(XElement.Parse(body));
            IssueSettingsWriteMappings[IssueSettingsColumnNames.Body] = (entity) =>
                IssueEntitySerializer.SerializeIssueSpaceSettings(entity.IssueStates, entity.IssueTypes).ToString();

            // The ETag column carries the optimistic-concurrency token that SetSettings checks and
            // replaces.
            IssueSettingsReadMappings[IssueSettingsColumnNames.ETag] =
                (entity, etag) => entity.ETag = etag;
            IssueSettingsWriteMappings[IssueSettingsColumnNames.ETag] =
                (entity) => entity.ETag;




            // Ids are written in the "D" format (hyphenated hex) and parsed back with Guid.Parse,
            // so every query that binds an id must use the same format.
            IssuesReadMappings[IssuesColumnNames.Id] = (entity, parentId) =>
                entity.Id = Guid.Parse(parentId);
            IssuesWriteMappings[IssuesColumnNames.Id] = (entity) =>
                entity.Id.ToString("D");

            IssuesReadMappings[IssuesColumnNames.Title] = (entity, title) =>
                entity.Title = title;
            IssuesWriteMappings[IssuesColumnNames.Title] = (entity) =>
                entity.Title;

            IssuesReadMappings[IssuesColumnNames.Slug] = (entity, slug) =>
                entity.Slug = slug;
            IssuesWriteMappings[IssuesColumnNames.Slug] = (entity) =>
                entity.Slug;

            IssuesReadMappings[IssuesColumnNames.Description] = (entity, description) =>
                entity.Description = description;
            IssuesWriteMappings[IssuesColumnNames.Description] = (entity) =>
                entity.Description;

            // On read only the type's Id is known, so a stub is created; the write getter
            // dereferences IssueType and throws when it is null, which CreateParameters reports as
            // a failed IssueTypeCode mapping.
            IssuesReadMappings[IssuesColumnNames.IssueTypeCode] = (entity, typeCode) =>
                entity.IssueType = new IssueTypeEntity { Id = typeCode };
            IssuesWriteMappings[IssuesColumnNames.IssueTypeCode] = (entity) =>
                entity.IssueType.Id;

            // Same stub approach as the type: only the state Id is stored, and a null State makes
            // the write getter throw.
            IssuesReadMappings[IssuesColumnNames.State] = (entity, stateId) =>
                entity.State = new IssueStateEntity { Id = stateId };
            IssuesWriteMappings[IssuesColumnNames.State] = (entity) =>
                entity.State.Id;


            // The name is ignored on read because the payload restores the state. On write it is
            // the runtime type name of SystemState, and the filters in this class compare it with
            // IssueSystemState.ReservedNames values.
            IssuesReadMappings[IssuesColumnNames.SystemStateName] =
                (entity, name) => { };
            IssuesWriteMappings[IssuesColumnNames.SystemStateName] = (entity) =>
                entity.SystemState.GetType().Name;

            // Ignored on read. On write it is the active state's auto-archive date or the snoozed
            // state's revival date, in Unix milliseconds as a decimal string, or null for other
            // states or an unset date; UnsnoozeIssues filters on this value.
            IssuesReadMappings[IssuesColumnNames.SystemStateDate] =
                (entity, name) => { };
            IssuesWriteMappings[IssuesColumnNames.SystemStateDate] = (entity) =>
                entity.SystemState switch
                {
                    IssueSystemState.ActiveState active =>
                        active.AutoArchiveDateUTC == null ? null : active.AutoArchiveDateUTC.Value.ToUnixTimestampMilliseconds().ToString(),
                    IssueSystemState.SnoozedState sleeping =>
                        sleeping.RevivalDateUTC == null ? null : sleeping.RevivalDateUTC.Value.ToUnixTimestampMilliseconds().ToString(),
                    _ => null
                };

            // The XML payload is the only source of SystemState when reading; the name and date
            // columns are derived copies kept for filtering.
            IssuesReadMappings[IssuesColumnNames.SystemStatePayload] = (entity, payload) =>
                entity.SystemState = IssueEntitySerializer.DeserializeSystemState(XElement.Parse(payload));
            IssuesWriteMappings[IssuesColumnNames.SystemStatePayload] = (entity) =>
                IssueEntitySerializer.SerializeSystemState(entity.SystemState).ToString();

            // A row without a BoardId makes ReadEntity throw, which aborts the whole query that
            // read it rather than skipping the row.
            IssuesReadMappings[IssuesColumnNames.BoardId] = (entity, boardId) =>
            {
                if (String.IsNullOrWhiteSpace(boardId))
                {
                    throw new Exception("BoardId is missing in the Issue record");
                }

                entity.BoardId = Guid.Parse(boardId);
            };
            IssuesWriteMappings[IssuesColumnNames.BoardId] = (entity) =>
                entity.BoardId.ToString("D");

            // Attachments round-trip through the serializer's XML form; a NULL column would reach
            // XElement.Parse as null and throw.
            IssuesReadMappings[IssuesColumnNames.Attachments] = (entity, attachments) =>
                entity.Attachments = IssueEntitySerializer.DeserializeAttachments(XElement.Parse(attachments));
            IssuesWriteMappings[IssuesColumnNames.Attachments] = (entity) =>
                IssueEntitySerializer.SerializeAttachments(entity.Attachments).ToString();

            // Kept verbatim; Create treats a non-null key as a deduplication key among active and
            // snoozed issues.
            IssuesReadMappings[IssuesColumnNames.IdempotencyKey] = (entity, idempotencyKey) =>
                entity.IdempotencyKey = idempotencyKey;
            IssuesWriteMappings[IssuesColumnNames.IdempotencyKey] = (entity) =>
                entity.IdempotencyKey;


            // Custom properties are stored as serialized XML, like attachments.
            IssuesReadMappings[IssuesColumnNames.CustomProperties] = (entity, customProperties) =>
                entity.CustomProperties = IssueEntitySerializer.DeserializeCustomProperties(XElement.Parse(customProperties));
            IssuesWriteMappings[IssuesColumnNames.CustomProperties] = (entity) =>
                IssueEntitySerializer.SerializeCustomProperties(entity.CustomProperties).ToString();

            // Conversion both ways goes through IssueAssignee, so the stored string format is
            // whatever its helpers produce.
            IssuesReadMappings[IssuesColumnNames.AssignedToId] = (entity, assignedToId) =>
                entity.AssignedTo = IssueAssignee.FromUserIdString(assignedToId);
            IssuesWriteMappings[IssuesColumnNames.AssignedToId] = (entity) =>
                entity.AssignedTo.ToUserIdString();

            // Stored as Unix milliseconds; a NULL, empty or blank column reads as a null
            // CreatedUTC instead of failing Int64.Parse.
            IssuesReadMappings[IssuesColumnNames.CreatedUTC] = (entity, createdUtc) =>
                entity.CreatedUTC = !String.IsNullOrWhiteSpace(createdUtc)
                    ? DateTimeUtil.FromUnixTimestampMilliseconds(Int64.Parse(createdUtc))
                    : null;
            // A null date is written as an empty string, not SQL NULL, which is why the reader
            // checks for blank text rather than only DBNull.
            IssuesWriteMappings[IssuesColumnNames.CreatedUTC] = (entity) =>
                entity.CreatedUTC == null
                    ? String.Empty
                    : entity.CreatedUTC.Value.ToUnixTimestampMilliseconds().ToString();

            IssuesReadMappings[IssuesColumnNames.UpdatedUTC] = (entity, updatedUtc) =>
                entity.UpdatedUTC = !String.IsNullOrWhiteSpace(updatedUtc)
                    ? DateTimeUtil.FromUnixTimestampMilliseconds(Int64.Parse(updatedUtc))
                    : null;
            // Same encoding as CreatedUTC: milliseconds since the Unix epoch as text, or an empty
            // string when unset.
            IssuesWriteMappings[IssuesColumnNames.UpdatedUTC] = (entity) =>
                entity.UpdatedUTC == null
                    ? String.Empty
                    : entity.UpdatedUTC.Value.ToUnixTimestampMilliseconds().ToString();

            // Due dates are local dates without a time zone, so they are kept as date strings
            // rather than millisecond timestamps.
            IssuesReadMappings[IssuesColumnNames.DueDateLocalTime] = (entity, dueDateLocal) =>
                entity.DueDateLocal = !String.IsNullOrWhiteSpace(dueDateLocal)
                    ? DateTimeUtil.ParseStringAsLocalDate(dueDateLocal)
                    : null;
            // An unset due date becomes an empty string, so SearchForIssues has to test for both
            // '' and NULL.
            IssuesWriteMappings[IssuesColumnNames.DueDateLocalTime] = (entity) =>
                entity.DueDateLocal == null
                    ? String.Empty
                    : entity.DueDateLocal.Value.ToLocalDateString();

            // SearchLookup is rebuilt by BuildSearchLookup on every Create and Update, and
            // SearchForIssues matches words against it.
            IssuesReadMappings[IssuesColumnNames.SearchLookup] = (entity, searchLookup) =>
                entity.SearchLookup = searchLookup;
            IssuesWriteMappings[IssuesColumnNames.SearchLookup] = (entity) =>
                entity.SearchLookup;

            IssuesReadMappings[IssuesColumnNames.ETag] = (entity, etag) =>
                entity.ETag = etag;
            IssuesWriteMappings[IssuesColumnNames.ETag] = (entity) =>
                entity.ETag;

            // Int64.Parse throws on a NULL value; the LogicalClock migration gives the column NOT
            // NULL DEFAULT 1, so migrated rows always have a number.
            IssuesReadMappings[IssuesColumnNames.LogicalClock] = (entity, logicalClock) =>
                entity.LogicalClock = Int64.Parse(logicalClock);
            IssuesWriteMappings[IssuesColumnNames.LogicalClock] = (entity) =>
                entity.LogicalClock.ToString();
        }



        /// <summary>
        /// Looks up one issue by primary key and returns it hydrated, or null when no row matches.
        /// </summary>
        public IssueEntity? Get(Guid id)
        {
            return _database.WrapInTransaction(tx =>
            {
                // The only condition is the id; the alias prefix is required because the selector
                // aliases the table as iss.
                var sql = CreateIssuesSelector($"{IssuesTableAlias}.{IssuesColumnNames.Id}=@Id");
                // The id parameter goes through the Id write mapping, so it is bound in the same
                // "D" text form that was stored.
                var result = _database.ExecuteQueryInTransaction(sql, tx,
                    ReadEntities,
                    CreateParameter(new IssueEntity() { Id = id }, IssuesColumnNames.Id, "@Id")
                );

                // FirstOrDefault gives null on no match, and the single-entity HydrateStateAndType
                // passes null straight through.
                return HydrateStateAndType(result.FirstOrDefault(), tx);
            });
        }



        /// <summary>
        /// Keyset pagination over one board. Next walks towards older issues, ordered CreatedUTC
        /// then Id descending; Previous walks towards newer ones in ascending order and reverses
        /// the page afterwards, so callers always receive newest-first pages. For example, a cursor
        /// at CreatedUTC 5000 with Id "b" and direction Next selects rows with CreatedUTC below
        /// 5000, or equal to 5000 with Id below "b".
        /// </summary>
        public List<IssueEntity> GetIssuesForBoard(
            Guid boardId,
            bool includeActive, bool includeArchived, bool includeSnoozed,
            PaginationCursor? cursor, int limit)
        {
            // The reserved state names are inlined as quoted SQL literals rather than parameters;
            // they come from constants, not from the caller.
            var systemStates = new List<string>();

            if (includeActive)
            {
                systemStates.Add($"'{IssueSystemState.ReservedNames.Active}'");
            }

            if (includeArchived)
            {
                systemStates.Add($"'{IssueSystemState.ReservedNames.Archived}'");
            }

            if (includeSnoozed)
            {
                systemStates.Add($"'{IssueSystemState.ReservedNames.Snoozed}'");
            }

            // When no state is requested the method returns an empty list without opening a
            // transaction.
            if (!systemStates.Any())
                return new List<IssueEntity>();

            return _database.WrapInTransaction(tx =>
            {
                var whereClauses = new List<string>();
                var parameters = new List<SQLiteParameter>();

                // Always include board ID
                whereClauses.Add("iss.BoardId = @BoardId");
                // Guid.ToString() with no argument yields the "D" format, matching what the
                // BoardId write mapping stores.
                parameters.Add(new SQLiteParameter("@BoardId", boardId.ToString()));

                // State filters
                whereClauses.Add($"{IssuesTableAlias}.{IssuesColumnNames.SystemStateName} IN ({string.Join(", ", systemStates)})");

                // Cursor handling
                if (cursor != null && cursor.Timestamp.HasValue)
                {
                    // A cursor with a timestamp but no id adds no condition, so the request
                    // behaves like a first page, ordered by the cursor's direction.
                    if (!string.IsNullOrEmpty(cursor.Id))
                    {
                        if (PaginationCursor.DirectionOrDefault(cursor) == CursorDirection.Next)
                        {
                            whereClauses.Add("(iss.CreatedUTC < @CursorTimestamp OR (iss.CreatedUTC = @CursorTimestamp AND iss.Id < @CursorId))");
                        }
                        else
                        {
                            whereClauses.Add("(iss.CreatedUTC > @CursorTimestamp OR (iss.CreatedUTC = @CursorTimestamp AND iss.Id > @CursorId))");
                        }

                        // The timestamp is converted to the same millisecond string as CreatedUTC,
                        // so the comparison is between text values of the same shape.
                        parameters.Add(new SQLiteParameter("@CursorTimestamp", cursor.Timestamp.Value.ToUnixTimestampMilliseconds().ToString()));
                        parameters.Add(new SQLiteParameter("@CursorId", cursor.Id));
                    }
                }

                // Tie-breaking on Id gives a total order, so issues created in the same
                // millisecond are neither repeated nor skipped across pages.
                string order = PaginationCursor.DirectionOrDefault(cursor) == CursorDirection.Next ?
                   $"iss.{IssuesColumnNames.CreatedUTC} DESC, iss.{IssuesColumnNames.Id} DESC" :
                   $"iss.{IssuesColumnNames.CreatedUTC} ASC, iss.{IssuesColumnNames.Id} ASC";

                // Create the SQL with ordering
                var sql = CreateIssuesSelector(
                    string.Join(" AND ", whereClauses),
                    order,
                    null,
                    "@Limit"
                );

                // Add the limit parameter
                parameters.Add(new SQLiteParameter("@Limit", limit));

                // Execute the query
                var result = _database.ExecuteQueryInTransaction(sql, tx,
                        ReadEntities,
                        parameters.ToArray()
                    );

                // A Previous page was fetched oldest-first; reversing it restores newest-first
                // order to match Next pages.
                if (PaginationCursor.DirectionOrDefault(cursor) == CursorDirection.Previous)
                {
                    result.Reverse();
                }



                // Each entity is hydrated in turn, and each hydration reads the settings again.
                return HydrateStateAndType(result, tx);
            });
        }

        /// <summary>
        /// Counts issues on a board by excluding the unwanted system states instead of listing the
        /// wanted ones. With all three flags true there is no state condition, so every row on the
        /// board is counted whatever its SystemStateName.
        /// </summary>
        public int CountIssuesForBoard(Guid boardId, bool includeActive, bool includeArchived, bool includeSnoozed)
        {
            return _database.WrapInTransaction(tx =>
            {
                // Build WHERE conditions for system states
                var systemStateConditions = new List<string>();
                // Each flag that is off adds one not-equal test; the tests are later joined with
                // AND.
                if (!includeArchived) systemStateConditions.Add($"{IssuesTableAlias}.{IssuesColumnNames.SystemStateName}!='{IssueSystemState.ReservedNames.Archived}'");
                if (!includeSnoozed) systemStateConditions.Add($"{IssuesTableAlias}.{IssuesColumnNames.SystemStateName}!='{IssueSystemState.ReservedNames.Snoozed}'");
                if (!includeActive) systemStateConditions.Add($"{IssuesTableAlias}.{IssuesColumnNames.SystemStateName}!='{IssueSystemState.ReservedNames.Active}'");

                // Combine conditions with AND
                var filterCondition = "iss.BoardId=@BoardId";
                // With no exclusions the filter is only the board id, which avoids emitting an
                // empty pair of brackets.
                if (systemStateConditions.Any())
                {
                    filterCondition += " AND (" + string.Join(" AND ", systemStateConditions) + ")";
                }

                // The count selector reuses the same FROM and WHERE assembly as the row selector,
                // so the iss alias is valid here.
                var sql = CreateCountIssuesSelector(filterCondition);

                // The BoardId parameter is built through the write mapping so it has the stored
                // "D" text form.
                return _database.ExecuteScalarInTransaction<int>(
                    sql, tx,
                    CreateParameter(new IssueEntity() { BoardId = boardId }, IssuesColumnNames.BoardId, "@BoardId")
                );
            });
        }

        /// <summary>
        /// Slug lookup by exact equality. The slug is upper-cased first because Create stores slugs
        /// upper-cased; a null slug binds a null parameter and matches no row.
        /// </summary>
        public IssueEntity? Get(string slug, CancellationToken token)
        {
            return _database.WrapInTransaction(tx =>
            {
                // Plain equality on the slug column, with no collation override, unlike GetBySlug.
                var sql = CreateIssuesSelector($"{IssuesTableAlias}.{IssuesColumnNames.Slug}=@Slug");
                var result = _database.ExecuteQueryInTransaction(sql, tx,
                    ReadEntities,
                    CreateParameter(new IssueEntity() { Slug = slug?.ToUpperInvariant() }, IssuesColumnNames.Slug, "@Slug")
                );
                return HydrateStateAndType(result.FirstOrDefault(), tx);
            });
        }

        /// <summary>
        /// Returns the settings row, creating and saving defaults inside the same transaction when
        /// none exists yet.
        /// </summary>
        public IssueSpaceSettingsEntity GetSettings()
        {
            return _database.WrapInTransaction(GetSettingsCore);
        }

        /// <summary>
        /// Shared by GetSettings and every hydration. Because it may insert defaults, a read can
        /// write to the database on first use.
        /// </summary>
        private IssueSpaceSettingsEntity GetSettingsCore(SQLiteTransaction tx)
        {
            // The column list comes from the settings read-mapping keys, so every selected column
            // has a setter.
            string sql =
$@"SELECT {string.Join(", ", IssueSettingsReadMappings.Keys.Select(col => $"{IssueSettingsTableAlias}.{col}"))} " +
$"FROM {IssueSettingsTableName} {IssueSettingsTableAlias}";
            // Only the first row is used; writes always target the single constant Id, so at most
            // one row exists.
            var settings = _database.ExecuteQueryInTransaction(
                   sql, tx,
                   ReadIssueSettingsEntities
               ).FirstOrDefault();

            if(settings == null)
            {
                settings = SaveDefaultSettings(tx);
            }

            return settings;
        }

        /// <summary>
        /// Persists a freshly built default settings object. REPLACE INTO overwrites any row with
        /// the same Id, and the trailing SELECT changes() returns the affected row count, which
        /// must be positive.
        /// </summary>
        private IssueSpaceSettingsEntity SaveDefaultSettings(SQLiteTransaction tx)
        {
            var entity = CreateDefaultSettings();
            // Materialised once so the column list, the placeholder list and the bound values all
            // come from the same enumeration.
            var parameters = CreateParameters(entity).ToArray();
            string insertSettings = $@"REPLACE INTO {IssueSettingsTableName}
                ({string.Join(", ", parameters.Select(s => s.Item1))})
                VALUES
                ({string.Join(", ", parameters.Select(s => s.Item2.ParameterName))}); SELECT changes();";

            var changes = _database.ExecuteScalarInTransaction<Int32>(insertSettings,
                    tx,
                    parameters.Select(s => s.Item2).ToArray());
            // Zero changes means nothing was written, and the method throws instead of returning
            // settings that are not stored.
            if (changes <= 0)
            {
                throw new Exception("Failed to create default Issue settings");
            }

            return entity;
        }



        /// <summary>
        /// Builds default settings in memory only, with a new random ETag on each call;
        /// SaveDefaultSettings is what persists them.
        /// </summary>
        public IssueSpaceSettingsEntity CreateDefaultSettings()
        {
            return new IssueSpaceSettingsEntity
            {
                ETag = Guid.NewGuid().ToString(),
                IssueTypes = new List<IssueTypeEntity> {
                    new IssueTypeEntity { Id = "AR", Icon = "flag", Label = "Action required"},
                    new IssueTypeEntity { Id = "FYI", Icon = "lightbulb", Label = "FYI"},
                    new IssueTypeEntity { Id = "EVT", Icon = "bell", Label = "Event"},
                    new IssueTypeEntity { Id = "RSK", Icon = "exclamation-triangle", Label = "Risk"},
                    new IssueTypeEntity { Id = "REQ", Icon = "envelope", Label = "Request"},
                    new IssueTypeEntity { Id = "TSK", Icon = "person-fill", Label = "Task"},
                },
                IssueStates = new List<IssueStateEntity> {
                    new IssueStateEntity { Id = "NOA", Label ="No action taken"},
                    new IssueStateEntity { Id ="STA",Label="Started"},
                    new IssueStateEntity { Id ="PRO", Label="In progress"},
                    new IssueStateEntity { Id ="NCP", Label="Nearing completion"},
                    new IssueStateEntity { Id ="DEL", Label="Delayed"},
                    new IssueStateEntity { Id ="DON", Label="Done"},
                    new IssueStateEntity { Id ="ABN", Label="Abandoned"},
                }
            };
        }

        /// <summary>
        /// Optimistic update of the settings row. The caller's ETag is the expected value and a new
        /// one is assigned before writing, so the caller's object already holds the new ETag even
        /// if the update is rejected. It returns false when the stored ETag differs or no row
        /// exists.
        /// </summary>
        public bool SetSettings(IssueSpaceSettingsEntity settings)
        {
            return _database.WrapInTransaction(tx =>
            {
                // Kept so the WHERE clause can match the version the caller read.
                var originalETag = settings.ETag;
                // The new ETag is part of the SET list because it comes through the ETag write
                // mapping like every other column.
                settings.ETag = Guid.NewGuid().ToString();

                var parametersRes = CreateParameters(settings).ToList();

                // Each column is assigned its own @-prefixed parameter, for example "Id=@Id,
                // Body=@Body, ETag=@ETag".
                var setExpr = string.Join(", ", parametersRes.Select(s => s.Item1 + "=" + s.Item2.ParameterName));
                // The expected ETag is appended after the SET expression is built, so it is bound
                // as a parameter but not assigned to any column.
                parametersRes.Add(
                    new ValueTuple<string, SQLiteParameter>("@ExpectedETag",
                    new SQLiteParameter("@ExpectedETag", originalETag))
                );

                // The ETag test is the only WHERE condition; the Id column is set to the same
                // constant it already holds.
                string query = $"UPDATE {IssueSettingsTableName} SET {setExpr} WHERE {IssueSettingsColumnNames.ETag}=@ExpectedETag; SELECT changes();";

                int changes = _database.ExecuteScalarInTransaction<int>(
                        query,
                        tx,
                        parametersRes.Select(s => s.Item2).ToArray()
                    );

                // SELECT changes() reports rows touched by the UPDATE, so 0 means the ETag check
                // failed.
                return changes > 0;
            });
        }

        /// <summary>
        /// Inserts a new issue under the given id after stamping system fields on the caller's
        /// entity. It throws ConstraintException when the slug is blank, or when a non-null
        /// IdempotencyKey already belongs to an active or snoozed issue. It returns the changes()
        /// count, which is 1 after a successful INSERT.
        /// </summary>
        public int Create(Guid id, IssueEntity entity)
        {
            // Validation
            if (String.IsNullOrWhiteSpace(entity.Slug))
            {
                throw new ConstraintException("Slug is required");
            }

            // Set system properties
            entity.Id = id;
            // Creation and update times start out as the current UTC time; Update later changes
            // only UpdatedUTC.
            entity.CreatedUTC = DateTime.UtcNow;
            entity.UpdatedUTC = DateTime.UtcNow;
            entity.ETag = Guid.NewGuid().ToString();
            // Slugs are stored upper-cased, which is why the slug lookups upper-case their input.
            entity.Slug = entity.Slug.ToUpperInvariant();
            // A new issue starts its clock at 1, the same default the LogicalClock migration gives
            // existing rows.
            entity.LogicalClock = 1;

            // Must run before CreateParameters so the freshly built SearchLookup is part of the
            // INSERT.
            BuildSearchLookup(entity);

            // Materialised before WrapInTransaction is called, so a failing write mapping throws
            // before any SQL runs.
            var parameters = CreateParameters(entity).ToArray();
            return _database.WrapInTransaction(tx =>
            {
                // Deduplication applies only when a key is set; issues created with a null key are
                // never checked against each other.
                if (entity.IdempotencyKey != null)
                {
                    // Only active or snoozed issues block a new one, so once the earlier issue is
                    // archived the same key can be used again.
                    if (_database.ExecuteScalarInTransaction<int>($@"SELECT COUNT(*) FROM {IssuesTableName} 
                    WHERE {IssuesColumnNames.IdempotencyKey}=@IdempotencyKey 
                    AND ({IssuesColumnNames.SystemStateName}='{IssueSystemState.ReservedNames.Active}' OR 
                         {IssuesColumnNames.SystemStateName}='{IssueSystemState.ReservedNames.Snoozed}')",
                        tx, CreateParameter(entity, IssuesColumnNames.IdempotencyKey, "@IdempotencyKey")) > 0)
                    {
                        throw new ConstraintException("Another issue created by the same \"Raise issue\" action or with the same deduplication key is still active/snoozed.");
                    }
                }

                // The column and placeholder lists come from the same parameter array, so their
                // order matches; a duplicate Id fails on the table's primary key.
                return _database.ExecuteScalarInTransaction<int>($@"INSERT INTO {IssuesTableName}
                ({string.Join(", ", parameters.Select(s => s.Item1))})
                VALUES
                ({string.Join(", ", parameters.Select(s => s.Item2.ParameterName))}); SELECT changes();",
                    tx, parameters.Select(s => s.Item2).ToArray());
            });
        }

        /// <summary>
        /// One restore instruction: which issue to reactivate, the slug to give it, and an optional
        /// board to move it to.
        /// </summary>
        public class RestoreIssueRequest
        {
            public Guid IssueId { get; set; }
            public Guid? TargetBoardId { get; set; }
            public string Slug { get; set; }
        }

        /// <summary>
        /// Reactivates each requested issue in one transaction: sets an active system state, a new
        /// UpdatedUTC, slug and ETag, optionally moves it to another board, and increments
        /// LogicalClock in SQL. It returns the sum of changes() across requests, so unknown ids
        /// count 0.
        /// </summary>
        public int Restore(IEnumerable<RestoreIssueRequest> restoreIssueRequests)
        {
            return _database.WrapInTransaction(tx => 
            {
                int result = 0;
                foreach(var requestToRestore in restoreIssueRequests)
                {
                    // Each parameter is built from a throwaway entity holding just the one
                    // property its write mapping reads, so unrelated getters never run.
                    var parametersToRestore = new List<(string, SQLiteParameter)>() {
                        (IssuesColumnNames.SystemStateName, CreateParameter(new IssueEntity { SystemState = new IssueSystemState.ActiveState() },
                            IssuesColumnNames.SystemStateName, "@" + IssuesColumnNames.SystemStateName)),
                        (IssuesColumnNames.SystemStatePayload, CreateParameter(new IssueEntity { SystemState = new IssueSystemState.ActiveState() },
                            IssuesColumnNames.SystemStatePayload, "@" + IssuesColumnNames.SystemStatePayload)),
                        (IssuesColumnNames.UpdatedUTC, CreateParameter(
                            new IssueEntity { UpdatedUTC = DateTime.UtcNow }, IssuesColumnNames.UpdatedUTC, "@" + IssuesColumnNames.UpdatedUTC)
                        ),
                        (IssuesColumnNames.Slug, CreateParameter(new IssueEntity() { Slug = requestToRestore.Slug },
                            IssuesColumnNames.Slug, "@" + IssuesColumnNames.Slug)),
                        (IssuesColumnNames.ETag, CreateParameter(new IssueEntity() { ETag = Guid.NewGuid().ToString() },
                            IssuesColumnNames.ETag, "@" + IssuesColumnNames.ETag))
                    };

                    // Without a target board the BoardId column stays out of the SET list and the
                    // issue stays where it is.
                    if (requestToRestore.TargetBoardId.HasValue)
                    {
                        parametersToRestore.Add(
                            (IssuesColumnNames.BoardId, CreateParameter(new IssueEntity() { BoardId = requestToRestore.TargetBoardId.Value },
                            IssuesColumnNames.BoardId, "@" + IssuesColumnNames.BoardId))
                        );
                    }

                    // The id is bound separately because it belongs in the WHERE clause, not in
                    // the SET list.
                    var queryParameters = new List<SQLiteParameter>() {
                        CreateParameter(new IssueEntity { Id = requestToRestore.IssueId },   IssuesColumnNames.Id, "@" + IssuesColumnNames.Id)
                    };

                    // Every SET parameter must also be bound; they are appended after the id
                    // parameter.
                    queryParameters.AddRange(parametersToRestore.Select(s => s.Item2));
                    // Produces assignments such as "SystemStateName=@SystemStateName, Slug=@Slug".
                    var updateExpression = string.Join(", ",
                        parametersToRestore
                        .Select(s => s.Item1 + "=" + s.Item2.ParameterName));

                    // The clock is incremented from its stored value in SQL, unlike Update, which
                    // writes a value computed in memory.
                    result += _database.ExecuteScalarInTransaction<int>(
                        $"UPDATE {IssuesTableName} SET {updateExpression}, {IssuesColumnNames.LogicalClock}={IssuesColumnNames.LogicalClock}+1 WHERE {IssuesColumnNames.Id}=@Id;SELECT changes();",
                        tx, queryParameters.ToArray());
                }
                return result;
            });
        }

        /// <summary>
        /// One move instruction: the issue, its destination board, and the slug it gets on that
        /// board.
        /// </summary>
        public class ForwardIssueRequest {

            public Guid IssueId { get; set; }
            public Guid TargetBoardId { get; set; }
            public string Slug { get; set; }
        }

        /// <summary>
        /// Moves each issue to its target board with a new slug in one transaction and returns the
        /// total changes() count. Only BoardId, Slug and UpdatedUTC change; ETag and LogicalClock
        /// are left as they are.
        /// </summary>
        public int Forward(IEnumerable<ForwardIssueRequest> requests)
        {
            return _database.WrapInTransaction(tx =>
            {
                int totalRowsAffected = 0;


                foreach(var requestToForward in requests)
                {
                    // A partial entity is enough, because only the four columns below go through
                    // their write mappings.
                    var issue = new IssueEntity
                    {
                        Id = requestToForward.IssueId,
                        BoardId = requestToForward.TargetBoardId,
                        Slug = requestToForward.Slug,
                        UpdatedUTC = DateTime.UtcNow
                    };

                    // Parameter names are "@" plus the column name, matching the placeholders
                    // written into the SQL text.
                    var parameters = new[]
                    {
                        CreateParameter(issue, IssuesColumnNames.Id, "@" + IssuesColumnNames.Id),
                        CreateParameter(issue, IssuesColumnNames.BoardId, "@" + IssuesColumnNames.BoardId),
                        CreateParameter(issue, IssuesColumnNames.Slug, "@" + IssuesColumnNames.Slug),
                        CreateParameter(issue, IssuesColumnNames.UpdatedUTC, "@" + IssuesColumnNames.UpdatedUTC)
                    };

                    totalRowsAffected += _database.ExecuteScalarInTransaction<int>(@$"UPDATE {IssuesTableName} 
                    SET {IssuesColumnNames.BoardId}=@{IssuesColumnNames.BoardId}, {IssuesColumnNames.Slug}=@{IssuesColumnNames.Slug}, {IssuesColumnNames.UpdatedUTC}=@{IssuesColumnNames.UpdatedUTC}
                    WHERE {IssuesColumnNames.Id}=@{IssuesColumnNames.Id}; 
                    SELECT changes();",
                         tx, parameters);
                }

                // Ids that match no row add 0, so the total can be lower than the number of
                // requests.
                return totalRowsAffected;
            });
        }

        /// <summary>
        /// Overwrites an issue's stored columns from the entity, apart from CreatedUTC, Slug and
        /// BoardId. With expectedETag set, the row is changed only while its stored ETag still
        /// equals it; with null there is no concurrency check. It returns 0 when nothing matched.
        /// </summary>
        public int Update(Guid id, IssueEntity entity, string? expectedETag)
        {
            entity.Id = id;
            entity.UpdatedUTC = DateTime.UtcNow;
            entity.ETag = Guid.NewGuid().ToString();
            // The written clock is the entity's value plus one, so the caller must pass the clock
            // it loaded; the stored value is not read.
            entity.LogicalClock++;

            // The lookup text is rebuilt from the current title, slug and description before the
            // parameters are made.
            BuildSearchLookup(entity);

            // These three columns are dropped from both the SET list and the bound parameters, so
            // an update cannot change creation time, slug or board.
            var entityParameters = CreateParameters(entity).Where(s=> s.Item1!= IssuesColumnNames.CreatedUTC && s.Item1 != IssuesColumnNames.Slug && s.Item1 != IssuesColumnNames.BoardId).ToList();

            // The expected ETag is bound under its own name so it does not clash with @ETag, which
            // carries the new value.
            var queryParameters = expectedETag != null ?
                   entityParameters.Select(s => s.Item2).Concat(new[] { new SQLiteParameter("@ExpectedETag", expectedETag) }).ToArray() :
                   entityParameters.Select(s => s.Item2).ToArray();

            return _database.WrapInTransaction(tx =>
            {
                var updateExpression = string.Join(", ",
                    entityParameters
                    .Select(s => s.Item1 + "=" + s.Item2.ParameterName));

                // The Id parameter is the entity's own, which remains among the SET parameters, so
                // Id is also assigned to its current value.
                var whereClause = expectedETag != null ? $"{IssuesColumnNames.Id}=@{IssuesColumnNames.Id} AND {IssuesColumnNames.ETag}=@ExpectedETag" : $"{IssuesColumnNames.Id}=@{IssuesColumnNames.Id}";

                // SELECT changes() turns the UPDATE into a row count for the caller.
                return _database.ExecuteScalarInTransaction<int>($"UPDATE {IssuesTableName} SET {updateExpression} WHERE {whereClause}; SELECT changes();",
                    tx, queryParameters);
            });
        }

        /// <summary>
        /// Deletes one issue by id and returns the number of deleted rows, 0 or 1.
        /// </summary>
        public int Delete(Guid id)
        {
            return _database.WrapInTransaction(tx =>
            {
                return _database.ExecuteScalarInTransaction<int>(
                    $"DELETE FROM {IssuesTableName} WHERE {IssuesColumnNames.Id}=@{IssuesColumnNames.Id}; SELECT changes();",
                    tx, CreateParameter(new IssueEntity() { Id = id }, IssuesColumnNames.Id, "@" + IssuesColumnNames.Id));

            });
        }

        public List<IssueEntity> List(int start, int offset)
        {
            return _database.WrapInTransaction(tx =>
            {
                // The third positional argument is the offset placeholder and the fourth the
                // limit; the selector still emits LIMIT before OFFSET.
                var sql = CreateIssuesSelector(whereClause: null, orderBy: $"{IssuesTableAlias}.{IssuesColumnNames.Title} ASC, {IssuesTableAlias}.{IssuesColumnNames.Id} ASC", "@Offset", "@Limit");

                var result = _database.ExecuteQueryInTransaction(sql, tx,
                    ReadEntities,
                    new SQLiteParameter("@Offset", start), new SQLiteParameter("@Limit", offset)
                );
                return HydrateStateAndType(result, tx);
            });
        }

        public List<IssueEntity> GetIssues(Guid[] issueIds)
        {
            var result = new List<IssueEntity>();
            return _database.WrapInTransaction(tx =>
            {
                // Process in batches of 500 to avoid SQLite limitations
                for (int i = 0; i < issueIds.Length; i += 500)
                {
                    // Skip and Take cut the array into consecutive slices; the last slice may be
                    // shorter.
                    var batchIds = issueIds.Skip(i).Take(500).ToArray();

                    // Create parameterized query with IN clause
                    var sql = CreateIssuesSelector(whereClause: $"{IssuesTableAlias}.{IssuesColumnNames.Id} IN ({string.Join(",", batchIds.Select((_, idx) => $"@{IssuesColumnNames.Id}{idx}"))})");

                    // Create parameters for each ID
                    var parameters = batchIds.Select((id, idx) =>
                        CreateParameter(new IssueEntity { Id = id }, IssuesColumnNames.Id, $"@{IssuesColumnNames.Id}{idx}")
                    ).ToArray();

                    // Execute query and materialize results
                    var batchResult = _database.ExecuteQueryInTransaction(sql, tx,
                        ReadEntities, parameters);

                    // Add to results (maintaining order)
                    result.AddRange(batchResult.Select((IssueEntity entity) => HydrateStateAndType(entity, tx)));
                }
                // Entities added in the loop were already hydrated; this pass hydrates the full
                // list again.
                return HydrateStateAndType(result, tx);
            });
        }

        /// <summary>
        /// Builds the lower-cased text that SearchForIssues matches with LIKE. For example, title
        /// "Disk Full", slug "OPS-3" and description "disk is full" give the set {"Disk Full",
        /// "OPS-3", "disk", "is", "full"} and the text "disk full ops-3 disk is full". Duplicates
        /// are removed before lower-casing, so "Disk" and "disk" would both stay.
        /// </summary>
        private void BuildSearchLookup(IssueEntity entity)
        {
            HashSet<string> hashSet = new HashSet<string>();

            // Title and slug go in whole, not split, so a multi-word title stays one entry.
            if(!String.IsNullOrWhiteSpace(entity.Title))
            {
                hashSet.Add(entity.Title);
            }

            if (!String.IsNullOrWhiteSpace(entity.Slug))
            {
                hashSet.Add(entity.Slug);
            }


            if (!String.IsNullOrWhiteSpace(entity.Description))
            {
                // Splits on single spaces only, so tabs or line breaks stay inside a word.
                foreach(var item in entity.Description.Split(' ', StringSplitOptions.RemoveEmptyEntries)) 
                { 
                    hashSet.Add(item);
                }
            }

            // Lower-casing here matches the lower-cased search words in SearchForIssues; the words
            // are joined in the set's enumeration order.
            entity.SearchLookup = string.Join(" ", hashSet).ToLowerInvariant();
        }

        /// <summary>
        /// Fills in full state and type definitions for every entity in the list, in place. A null
        /// or empty list is returned as is, without reading settings.
        /// </summary>
        private List<IssueEntity> HydrateStateAndType(List<IssueEntity> result, SQLiteTransaction tx)
        {
            if(result == null || !result.Any())
            {
                return result;
            }

            foreach(var item in result)
            {
                HydrateStateAndType(item, tx);
            }

            return result;
        }

        /// <summary>
        /// Replaces an entity's stub State and IssueType with the matching definitions from
        /// settings, or with fresh stubs carrying only the id when settings has none. A null entity
        /// gives null; a null State or IssueType makes the id access throw.
        /// </summary>
        private IssueEntity HydrateStateAndType(IssueEntity entity, SQLiteTransaction tx)
        {
            if(entity == null) {
                return null;
            }

            // Settings are read, and created if missing, on every call, so a list of n entities
            // causes n settings reads.
            var settings = GetSettingsCore(tx);

            // Matching is by exact, case-sensitive Id; an issue whose state was removed from
            // settings keeps a stub with only its Id.
            entity.State = settings.IssueStates.FirstOrDefault(s=>s.Id == entity.State.Id) ?? new IssueStateEntity { Id= entity.State.Id};
            entity.IssueType = settings.IssueTypes.FirstOrDefault(t=>t.Id == entity.IssueType.Id) ?? new IssueTypeEntity { Id= entity.IssueType.Id};
            return entity;
        }

        /// <summary>
        /// Slug lookup that upper-cases the input and also makes the comparison case-insensitive.
        /// </summary>
        public IssueEntity? GetBySlug(string slug)
        {
            return _database.WrapInTransaction(tx =>
            {
                // A null slug stays null and binds a null parameter, which matches no row.
                slug = slug?.ToUpperInvariant();
                var sql = CreateIssuesSelector($"{IssuesTableAlias}.{IssuesColumnNames.Slug}=@Slug");
                // Because the selector here ends with the WHERE comparison, the suffix attaches to
                // the @Slug operand and makes the equality use NOCASE.
                sql = sql + " COLLATE NOCASE"; // SQLite specific case-insensitive comparison

                var result = _database.ExecuteQueryInTransaction(sql, tx,
                    ReadEntities,
                    CreateParameter(new IssueEntity() { Slug = slug }, IssuesColumnNames.Slug, "@Slug")
                );

                // Returns the first match hydrated, or null.
                return HydrateStateAndType(result.FirstOrDefault(), tx);
            });
        }

        /// <summary>
        /// Archives every issue on the board regardless of current state and clears the state date.
        /// The trailing changes() returns the number of archived rows.
        /// </summary>
        public int ArchiveIssuesForBoard(Guid boardId)
        {
            // The payload is serialized from a fresh ArchivedState by the write mapping;
            // UpdatedUTC, ETag and LogicalClock are left unchanged.
            return _database.WrapInTransaction(tx =>
            {
                return _database.ExecuteScalarInTransaction<int>(
                    $@"UPDATE {IssuesTableName} 
                    SET {IssuesColumnNames.SystemStateName}='{IssueSystemState.ReservedNames.Archived}',
                        {IssuesColumnNames.SystemStateDate}=NULL,
                        {IssuesColumnNames.SystemStatePayload}=@ArchivePayload
                    WHERE {IssuesColumnNames.BoardId}=@BoardId; SELECT changes();",
                    tx,
                    CreateParameter(new IssueEntity() { BoardId = boardId }, IssuesColumnNames.BoardId, "@BoardId"),
                    CreateParameter(new IssueEntity() { SystemState = new IssueSystemState.ArchivedState() }, IssuesColumnNames.SystemStatePayload, "@ArchivePayload")
                );
            });
        }

        /// <summary>
        /// Searches issues with optional filters that are ANDed together, then orders, limits and
        /// offsets the result. Inside a filter, lists act as OR: any listed type, state, assignee,
        /// due-date range or text query matches. With no filters at all, the query runs without a
        /// WHERE clause.
        /// </summary>
        public List<IssueEntity> SearchForIssues(Guid? filterByBoardId,
            DateTime? filterByDateUpdated,
            SearchIssueQuery.SystemStateFilter querySystemState,
            IReadOnlyList<string>? filterByIssueTypeCodes,
            IReadOnlyList<string>? filterByIssueStateIds,
            Tuple<DateTime, DateTime>[] filterByDueDateRanges,
            bool filterByIncludeNoDueDate,
            IReadOnlyList<string?>? filterByAssigneeIds,
            string[]? filterByTextQueries,
            SearchIssueQuery.OrderByField orderByField,
            int limit, int offset)
        {

            return _database.WrapInTransaction(tx =>
            {
                var conditions = new List<string>();
                var parameters = new List<SQLiteParameter>();
                // A null board id means all boards.
                if (filterByBoardId != null)
                {
                    conditions.Add($"iss.BoardId=@BoardId");

                    // CreateParameter is called only for its formatted value, so an empty
                    // parameter name is harmless; the real name is @BoardId.
                    parameters.Add(new SQLiteParameter("@BoardId", CreateParameter(
                        new IssueEntity() { BoardId = filterByBoardId.Value }, IssuesColumnNames.BoardId, "")
                        .Value));
                }

                if (filterByDateUpdated != null)
                {
                    // The filter covers the whole calendar day: midnight of the given date up to
                    // the next midnight, both converted to UTC and then to the millisecond strings
                    // the column stores. The time of day passed in has no effect.
                    var updatedFrom = ExecuteWriteMappingForProperty<DateTime?>(IssuesColumnNames.UpdatedUTC, ie => ie.UpdatedUTC, filterByDateUpdated.Value.Date.ToUniversalTime());

                    var updatedTo = ExecuteWriteMappingForProperty<DateTime?>(IssuesColumnNames.UpdatedUTC, ie => ie.UpdatedUTC, filterByDateUpdated.Value.Date.AddDays(1).ToUniversalTime());

                    // A half-open window: the start of the day is included and the next midnight
                    // is not.
                    conditions.Add("(iss.UpdatedUTC >= @UpdatedFrom AND iss.UpdatedUTC < @UpdatedTo)");
                    parameters.Add(new SQLiteParameter("@UpdatedFrom", updatedFrom));
                    parameters.Add(new SQLiteParameter("@UpdatedTo", updatedTo));
                }

                // Each query string is split into words, words inside one query are ANDed, and the
                // queries are ORed. For example, ["disk full", "cpu"] becomes ((L0 AND L1) OR
                // (L2)) with @SearchText0 '%disk%', @SearchText1 '%full%' and @SearchText2
                // '%cpu%'.
                if (filterByTextQueries != null && filterByTextQueries.Any())
                {
                    // Track parameter names to ensure uniqueness
                    int paramIndex = 0;

                    // Collection to store each part with OR between them
                    var orParts = new List<string>();

                    foreach (var msg in filterByTextQueries)
                    {
                        // Split by whitespace and escape LIKE special characters
                        var words = msg.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(t => t.ToLowerInvariant().Replace(@"\", @"\\").Replace("%", @"\%").Replace("_", @"\_")).ToList();

                        if (words.Count > 0)
                        {
                            // For each message, words are combined with AND
                            var andPartConditions = new List<string>();

                            foreach (var word in words)
                            {
                                // The counter runs across all queries, so parameter names stay
                                // unique within the statement.
                                string paramName = $"@SearchText{paramIndex}";

                                // Each word is a LIKE condition
                                andPartConditions.Add($"({IssuesTableAlias}.{IssuesColumnNames.SearchLookup} LIKE {paramName} ESCAPE '\\')");

                                parameters.Add(new SQLiteParameter(paramName, $"%{word}%"));
                                paramIndex++;
                            }

                            // Group with AND within this message and add to OR parts
                            orParts.Add("(" + string.Join(" AND ", andPartConditions) + ")");
                        }
                    }

                    // When every query string is blank no text condition is added, rather than a
                    // condition that matches nothing.
                    if (orParts.Count > 0)
                    {
                        // Combine all messages with OR
                        conditions.Add("(" + string.Join(" OR ", orParts) + ")");
                    }
                }

                // Any listed type code matches; codes are compared with the stored IssueTypeCode
                // exactly as given.
                if (filterByIssueTypeCodes != null && filterByIssueTypeCodes.Count > 0)
                {
                    var IssueTypeCodes = filterByIssueTypeCodes;
                    var paramPlaceholders = new List<string>();

                    for (int i = 0; i < IssueTypeCodes.Count; i++)
                    {
                        string paramName = $"@TypeCode{i}";
                        paramPlaceholders.Add(paramName);
                        parameters.Add(new SQLiteParameter(paramName, IssueTypeCodes[i]));
                    }

                    conditions.Add($"{IssuesTableAlias}.{IssuesColumnNames.IssueTypeCode} IN " +
                                  $"({string.Join(", ", paramPlaceholders)})");
                }

                // State ids are matched against the State column, which stores only the id.
                if (filterByIssueStateIds != null && filterByIssueStateIds.Count > 0)
                {
                    var issueStateIds = filterByIssueStateIds;
                    var paramPlaceholders = new List<string>();

                    for (int i = 0; i < issueStateIds.Count; i++)
                    {
                        string paramName = $"@StateId{i}";
                        paramPlaceholders.Add(paramName);
                        parameters.Add(new SQLiteParameter(paramName, issueStateIds[i]));
                    }

                    conditions.Add($"{IssuesTableAlias}.{IssuesColumnNames.State} IN " +
                                   $"({string.Join(", ", paramPlaceholders)})");
                }

                // Builds one OR group from the date ranges and the no-due-date option. With two
                // ranges and includeNoDueDate it becomes (((r0 OR r1) AND not empty and not NULL)
                // OR (NULL or empty)).
                if ((filterByDueDateRanges != null && filterByDueDateRanges.Length > 0) || filterByIncludeNoDueDate)
                {
                    var dueDateConditions = new List<string>();
                    if (filterByDueDateRanges != null && filterByDueDateRanges.Length > 0)
                    {
                        var rangeConditions = new List<string>();

                        for (int i = 0; i < filterByDueDateRanges.Length; i++)
                        {
                            // Range bounds are formatted through the DueDateLocal write mapping,
                            // so they share the stored date-string format; both ends are
                            // inclusive.
                            var dueDateFrom = ExecuteWriteMappingForProperty<DateTime?>(IssuesColumnNames.DueDateLocalTime, ie => ie.DueDateLocal, filterByDueDateRanges[i].Item1);
                            parameters.Add(new SQLiteParameter($"@DueDateFrom{i}", dueDateFrom));

                            var dueDateTill = ExecuteWriteMappingForProperty<DateTime?>(IssuesColumnNames.DueDateLocalTime, ie => ie.DueDateLocal, filterByDueDateRanges[i].Item2);
                            parameters.Add(new SQLiteParameter($"@DueDateTill{i}", dueDateTill));

                            rangeConditions.Add(
                                $"({IssuesTableAlias}.{IssuesColumnNames.DueDateLocalTime} >= @DueDateFrom{i} AND {IssuesTableAlias}.{IssuesColumnNames.DueDateLocalTime} <= @DueDateTill{i})"
                            );
                        }

                        // Empty and NULL due dates are excluded explicitly, because a text
                        // comparison against an empty string could otherwise fall inside a range.
                        dueDateConditions.Add(
                            $"(({string.Join(" OR ", rangeConditions)}) AND {IssuesTableAlias}.{IssuesColumnNames.DueDateLocalTime} <> '' AND {IssuesTableAlias}.{IssuesColumnNames.DueDateLocalTime} IS NOT NULL)"
                        );
                    }

                    // Issues without a due date are added through OR, so they appear alongside the
                    // ranged ones.
                    if (filterByIncludeNoDueDate)
                    {
                        dueDateConditions.Add(
                            $"(iss.{IssuesColumnNames.DueDateLocalTime} IS NULL OR iss.{IssuesColumnNames.DueDateLocalTime} = '')"
                        );
                    }

                    if (dueDateConditions.Count > 0)
                    {
                        conditions.Add("(" + string.Join(" OR ", dueDateConditions) + ")");
                    }
                }

                // A null entry in the list means unassigned and matches NULL or empty
                // AssignedToId; the other entries match through an IN list.
                if (filterByAssigneeIds != null && filterByAssigneeIds.Count > 0)
                {
                    var assigneeIds = filterByAssigneeIds;
                    var paramPlaceholders = new List<string>();

                    // Handle null/empty values differently in SQL
                    var conditions_localList = new List<string>() ;
                    var nonNullIds = assigneeIds.Where(id => id != null).ToList();
                    bool hasNullValue = assigneeIds.Any(id => id == null);

                    // Create parameterized conditions for non-null values
                    if (nonNullIds.Count > 0)
                    {
                        for (int i = 0; i < nonNullIds.Count; i++)
                        {
                            string paramName = $"@AssigneeId{i}";
                            paramPlaceholders.Add(paramName);
                            parameters.Add(new SQLiteParameter(paramName, nonNullIds[i]));
                        }

                        conditions_localList.Add($"{IssuesTableAlias}.{IssuesColumnNames.AssignedToId} IN " +
                                      $"({string.Join(", ", paramPlaceholders)})");
                    }

                    // Handle null/empty values
                    if (hasNullValue)
                    {
                        conditions_localList.Add($"(iss.AssignedToId IS NULL OR iss.AssignedToId = '')");
                    }

                    conditions.Add("(" + string.Join(" OR ", conditions_localList) + ")");
                }


                // Active, Archived and Snoozed each add one equality condition and then jump to
                // All, which builds and runs the query; All adds no state condition, and any other
                // value throws ArgumentOutOfRangeException.
                switch (querySystemState)
                {
                    case SearchIssueQuery.SystemStateFilter.Active:
                        conditions.Add($"{IssuesTableAlias}.{IssuesColumnNames.SystemStateName}='{IssueSystemState.ReservedNames.Active}'");
                        goto case SearchIssueQuery.SystemStateFilter.All;
                    case SearchIssueQuery.SystemStateFilter.Archived:
                        conditions.Add($"{IssuesTableAlias}.{IssuesColumnNames.SystemStateName}='{IssueSystemState.ReservedNames.Archived}'");
                        goto case SearchIssueQuery.SystemStateFilter.All;
                    case SearchIssueQuery.SystemStateFilter.Snoozed:
                        conditions.Add($"{IssuesTableAlias}.{IssuesColumnNames.SystemStateName}='{IssueSystemState.ReservedNames.Snoozed}'");
                        goto case SearchIssueQuery.SystemStateFilter.All;
                    case SearchIssueQuery.SystemStateFilter.All:

                        // CreatedThenId sorts newest-created first with Id as the tie-break; any
                        // other value sorts by UpdatedUTC, newest first.
                        var sql = CreateIssuesSelector(whereClause: String.Join(" AND ", conditions),
                            orderByField == SearchIssueQuery.OrderByField.CreatedThenId ? $"iss.{IssuesColumnNames.CreatedUTC} DESC, iss.{IssuesColumnNames.Id} DESC" : $"iss.{IssuesColumnNames.UpdatedUTC} DESC",
                            "@Offset",
                            "@Limit");

                        // Limit and offset are bound by name, so their position in the parameter
                        // list does not matter.
                        parameters.Add(new SQLiteParameter("@Limit", limit));

                        parameters.Add(new SQLiteParameter("@Offset", offset));

                        // Each returned entity is hydrated on its own, which reads the settings
                        // once per row.
                        return _database.ExecuteQueryInTransaction(sql, tx,
                            ReadEntities, parameters.ToArray()).Select(entity=>HydrateStateAndType(entity, tx)).ToList();
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        /// <summary>
        /// Reactivates every snoozed issue whose revival date is not after till, and returns the
        /// reactivated issues as read back and hydrated. Each one gets a new ActiveState,
        /// UpdatedUTC and ETag and a clock incremented by one, all in one transaction.
        /// </summary>
        public List<IssueEntity> UnsnoozeIssues(DateTime till, CancellationToken token)
        {

            return _database.WrapInTransaction(tx =>
            {
                var result = new List<IssueEntity>();

                // The threshold is formatted through the SystemStateDate write mapping from a
                // SnoozedState, so it is the same millisecond string stored for snoozed issues.
                var tillParameter = ExecuteWriteMappingForProperty<IssueSystemState>(IssuesColumnNames.SystemStateDate, ie => ie.SystemState, new IssueSystemState.SnoozedState
                {
                    RevivalDateUTC = till.ToUniversalTime()
                });

                // The SQL test is a coarse prefilter on the derived date column; rows with a NULL
                // date never match it.
                foreach (var item in _database.ExecuteQueryInTransaction(
                   CreateIssuesSelector($"{IssuesTableAlias}.{IssuesColumnNames.SystemStateName}='{IssueSystemState.ReservedNames.Snoozed}' AND {IssuesTableAlias}.{IssuesColumnNames.SystemStateDate} <= @TillUTC"),
                   tx, ReadEntities,
                   new SQLiteParameter("@TillUTC", tillParameter)))
                {
                    // The payload is re-checked: only rows whose deserialized state really is
                    // snoozed are reactivated.
                    if(item.SystemState is IssueSystemState.SnoozedState state)
                    {
                        // A null revival date makes the comparison false, so the negation
                        // reactivates the issue.
                        if(!(state.RevivalDateUTC > till))
                        {
                            // Setting a new state on the entity lets the write mappings derive the
                            // name, payload and date columns from it.
                            item.SystemState = new IssueSystemState.ActiveState();
                            item.UpdatedUTC = DateTime.UtcNow;
                            item.ETag = Guid.NewGuid().ToString();
                            // The clock advances from the value just read in this transaction.
                            item.LogicalClock++;

                            // Every value is produced by a write mapping from the modified entity,
                            // so the stored columns stay consistent with one another.
                            var updateParams = new SQLiteParameter[] {
                                CreateParameter(item, IssuesColumnNames.SystemStateName, $"@{IssuesColumnNames.SystemStateName}"),
                                CreateParameter(item, IssuesColumnNames.SystemStatePayload, $"@{IssuesColumnNames.SystemStatePayload}"),
                                CreateParameter(item, IssuesColumnNames.SystemStateDate, $"@{IssuesColumnNames.SystemStateDate}"),
                                CreateParameter(item, IssuesColumnNames.UpdatedUTC, $"@{IssuesColumnNames.UpdatedUTC}"),
                                CreateParameter(item, IssuesColumnNames.LogicalClock, $"@{IssuesColumnNames.LogicalClock}"),
                                CreateParameter(item, IssuesColumnNames.ETag, $"@{IssuesColumnNames.ETag}"),
                                CreateParameter(item, IssuesColumnNames.Id, $"@{IssuesColumnNames.Id}"),
                            };

                            // No changes() is requested here; success is judged by the re-read
                            // that follows.
                            _database.ExecuteScalarInTransaction<int>(
                                    $@"UPDATE {IssuesTableName} 
                    SET {IssuesColumnNames.SystemStateName}=@{IssuesColumnNames.SystemStateName}, 
                        {IssuesColumnNames.SystemStatePayload}=@{IssuesColumnNames.SystemStatePayload},
                        {IssuesColumnNames.SystemStateDate}=@{IssuesColumnNames.SystemStateDate},
                        {IssuesColumnNames.UpdatedUTC}=@{IssuesColumnNames.UpdatedUTC},
                        {IssuesColumnNames.LogicalClock}=@{IssuesColumnNames.LogicalClock},
                        {IssuesColumnNames.ETag}=@{IssuesColumnNames.ETag}
                    WHERE {IssuesColumnNames.Id}=@{IssuesColumnNames.Id}",
                                    tx,
                                    updateParams
                            );
                            // The row is read back so the caller gets exactly what was stored.
                            var updated = _database.ExecuteQueryInTransaction(
                                CreateIssuesSelector(
                                    $"iss.{IssuesColumnNames.Id}=@{IssuesColumnNames.Id}"
                                ), tx, ReadEntities,
                                CreateParameter(item, IssuesColumnNames.Id, "@" + IssuesColumnNames.Id)
                            );
                            // A missing row after the update throws, which aborts the whole run.
                            result.Add(updated?.FirstOrDefault() ?? throw new Exception("Failed to fetch updated issue"));
                        }
                    }
                }

                // Hydration runs only on the issues that were reactivated.
                return HydrateStateAndType(result, tx);
            });
        }

        /// <summary>
        /// Counts issues whose slug starts with the upper-cased board code; for example, "ops"
        /// becomes the pattern 'OPS%', so slugs such as OPS-1 and OPS-22 are counted.
        /// </summary>
        public int GetExistingIssueCountForBoardCode(string boardCode)
        {
            return _database.WrapInTransaction(tx =>
            {
                return _database.ExecuteScalarInTransaction<int>(
                    $"SELECT COUNT(*) FROM {IssuesTableName} WHERE {IssuesColumnNames.Slug} LIKE @BoardCode",
                    tx, new SQLiteParameter("@BoardCode", boardCode.ToUpperInvariant() + "%"));
            });
        }

        /// <summary>
        /// Builds one IssueEntity from the current reader row by running the read setter for every
        /// returned column. DBNull becomes null and other values are passed through ToString, so an
        /// INTEGER clock of 3 arrives as "3". A column with no setter makes the method throw.
        /// </summary>
        private IssueEntity? ReadEntity(SQLiteDataReader dataReader)
        {
            var result = new IssueEntity();
            for (int i = 0; i < dataReader.FieldCount; i++)
            {
                var columnName = dataReader.GetName(i);
                var value = dataReader.GetValue(i);

                if (IssuesReadMappings.TryGetValue(columnName, out var setter))
                {
                    setter(result, value == DBNull.Value ? null : value?.ToString());
                }
                else
                {
                    throw new Exception("Unknown column while fetching Issue entitу - " + columnName);
                }
            }
            return result;
        }

        /// <summary>
        /// Same column-driven decoding as ReadEntity, using the settings mappings.
        /// </summary>
        private IssueSpaceSettingsEntity? ReadIssueSettingsEntity(SQLiteDataReader dataReader)
        {
            var result = new IssueSpaceSettingsEntity();
            for (int i = 0; i < dataReader.FieldCount; i++)
            {
                var columnName = dataReader.GetName(i);
                var value = dataReader.GetValue(i);

                if (IssueSettingsReadMappings.TryGetValue(columnName, out var setter))
                {
                    setter(result, value == DBNull.Value ? null : value?.ToString());
                }
                else
                {
                    throw new Exception("Unknown column while fetching Issue settings entitу - " + columnName);
                }
            }
            return result;
        }

        /// <summary>
        /// Drains the reader, decoding each row; an empty result gives an empty list, never null.
        /// </summary>
        private List<IssueEntity> ReadEntities(SQLiteDataReader dataReader)
        {
            var result = new List<IssueEntity>();
            while (dataReader.Read())
            {
                result.Add(ReadEntity(dataReader));
            }
            return result;
        }

        /// <summary>
        /// Drains the reader into settings entities; callers use only the first.
        /// </summary>
        private List<IssueSpaceSettingsEntity> ReadIssueSettingsEntities(SQLiteDataReader dataReader)
        {
            var result = new List<IssueSpaceSettingsEntity>();
            while (dataReader.Read())
            {
                result.Add(ReadIssueSettingsEntity(dataReader));
            }
            return result;
        }

        /// <summary>
        /// Builds one named parameter whose value is the column's write mapping applied to the
        /// entity. An unknown column throws, and a null entity falls to the default branch and
        /// throws.
        /// </summary>
        private SQLiteParameter CreateParameter(IssueEntity entity, string sqliteColName, string parameterName)
        {
            switch (entity)
            {
                case IssueEntity issueEntity:
                    {
                        if (!IssuesWriteMappings.TryGetValue(sqliteColName, out var getter))
                        {
                            throw new Exception("Unknown IssuesWriteMappings " + sqliteColName);
                        }
                        return new SQLiteParameter(parameterName, getter(issueEntity));
                    }
                default:
                    throw new Exception("Don't know how to map entity of type `" + entity?.GetType().Name + "`");
            }
        }

        /// <summary>
        /// Settings counterpart of CreateParameter; it throws when the column has no write mapping.
        /// </summary>
        private SQLiteParameter CreateParameter(IssueSpaceSettingsEntity entity, string sqliteColName, string parameterName)
        {
            if (!IssueSettingsWriteMappings.TryGetValue(sqliteColName, out var getter))
            {
                throw new Exception("Unknown IssueSettingsWriteMappings " + sqliteColName);
            }
            return new SQLiteParameter(parameterName, getter(entity));
        }

        private static String CreateIssuesSelector(String? whereClause = null, String? orderBy = null, String? offsetParameterName = null, String? limitParameterName = null)
        {
            var parts = new[] { "SELECT" }
                .Concat(new[] { String.Join(", ", IssuesReadMappings.Keys.Select(col => $"iss.{col}")) })
                .Concat(CreateIssuesFilterSelector(whereClause, orderBy, offsetParameterName, limitParameterName));
            return String.Join(" ", parts);
        }

        /// <summary>
        /// Counts rows using the same FROM and WHERE assembly as the row selector.
        /// </summary>
        private static String CreateCountIssuesSelector(String whereClause)
        {
            var parts = new[] { "SELECT COUNT(*)" }
                .Concat(CreateIssuesFilterSelector(whereClause));
            return String.Join(" ", parts);
        }

        /// <summary>
        /// Yields clauses in SQLite's required order: FROM, WHERE, ORDER BY, LIMIT, then OFFSET. A
        /// blank argument drops its clause, so callers that pass an offset must also pass a limit,
        /// since SQLite does not accept OFFSET without LIMIT.
        /// </summary>
        private static IEnumerable<String> CreateIssuesFilterSelector(String? whereClause = null, String? orderBy = null, String? offsetParameterName = null, String? limitParameterName = null)
        {
            yield return $"FROM {IssuesTableName} {IssuesTableAlias}";
            if (!String.IsNullOrWhiteSpace(whereClause))
            {
                yield return $"WHERE {whereClause}";
            }

            if (!String.IsNullOrWhiteSpace(orderBy))
            {
                yield return $"ORDER BY {orderBy}";
            }
            if (!String.IsNullOrWhiteSpace(limitParameterName))
            {
                yield return $"LIMIT {limitParameterName}";
            }
            if (!String.IsNullOrWhiteSpace(offsetParameterName))
            {
                yield return $"OFFSET {offsetParameterName}";
            }
        }

        private IEnumerable<(string, SQLiteParameter)> CreateParameters(IssueEntity entity)
        {
            foreach (var mapping in IssuesWriteMappings)
            {
                string? value = null;
                try
                {
                    value = mapping.Value(entity);
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed mapping " + mapping.Key + ": " + ex.Message, ex);
                }

                yield return (mapping.Key, new SQLiteParameter("@" + mapping.Key, value));
            }
        }

        /// <summary>
        /// Settings version of CreateParameters, yielding a pair for each of the settings columns.
        /// </summary>
        private IEnumerable<(string, SQLiteParameter)> CreateParameters(IssueSpaceSettingsEntity entity)
        {
            foreach (var mapping in IssueSettingsWriteMappings)
            {
                string? value = null;
                try
                {
                    value = mapping.Value(entity);
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed mapping `" + mapping.Key + "`: " + ex.Message);
                }

                yield return (mapping.Key, new SQLiteParameter("@" + mapping.Key, value));
            }
        }

        /// <summary>
        /// Formats a loose value exactly as a column stores it. It sets the named property on a
        /// blank IssueEntity by reflection and runs that column's write getter; for example,
        /// UpdatedUTC with a DateTime gives its millisecond string. The lambda must be a direct
        /// property access, or the casts throw.
        /// </summary>
        public static string? ExecuteWriteMappingForProperty<TProperty>(
            string columnName,
            Expression<Func<IssueEntity, TProperty>> propertyToSet,
            TProperty valueToSet)
        {
            if (!IssuesWriteMappings.TryGetValue(columnName, out var getter))
            {
                throw new Exception("Unknown column while fetching Issue entitу - " + columnName);
            }

            // Every other property stays at its default, so the getter must read only the property
            // being set.
            var issue = new IssueEntity();
            ((PropertyInfo)((MemberExpression)propertyToSet.Body).Member).SetValue(issue, valueToSet);

            return getter(issue);
        }

        /// <summary>
        /// Creates both tables if they do not exist. The issue table has neither LogicalClock nor
        /// SystemStateDate; the later migrations add them, so they must run after this one.
        /// </summary>
        internal static void Migration_AddIssues(SQLiteTransaction tx, CatalogRepository repository)
        {
            // Every column is NVARCHAR, matching the string-only mappings; only Id and Slug are
            // NOT NULL.
            using (var cmd = new SQLiteCommand($@"CREATE TABLE IF NOT EXISTS Issues(
                        {IssuesColumnNames.Id} NVARCHAR NOT NULL,
                        {IssuesColumnNames.Slug} NVARCHAR NOT NULL,
                        {IssuesColumnNames.Title} NVARCHAR,
                        {IssuesColumnNames.Description} NVARCHAR,
                        {IssuesColumnNames.IssueTypeCode} NVARCHAR,
                        {IssuesColumnNames.BoardId} NVARCHAR,
                        {IssuesColumnNames.Attachments} NVARCHAR,
                        {IssuesColumnNames.CustomProperties} NVARCHAR,
                        {IssuesColumnNames.AssignedToId} NVARCHAR,
                        {IssuesColumnNames.DueDateLocalTime} NVARCHAR,
                        {IssuesColumnNames.SystemStateName} NVARCHAR,
                        {IssuesColumnNames.SystemStatePayload} NVARCHAR,
                        {IssuesColumnNames.State} NVARCHAR,
                        {IssuesColumnNames.CreatedUTC} NVARCHAR,
                        {IssuesColumnNames.UpdatedUTC} NVARCHAR,
                        {IssuesColumnNames.SearchLookup} NVARCHAR,
                        {IssuesColumnNames.IdempotencyKey} NVARCHAR,
                        {IssuesColumnNames.ETag} NVARCHAR,
                        PRIMARY KEY ({IssuesColumnNames.Id}))", tx.Connection, tx))
            {
                cmd.ExecuteScalar();
            }


            // The settings table is keyed by Id, the constant that the write mapping always
            // supplies.
            using (var cmd = new SQLiteCommand($@"CREATE TABLE IF NOT EXISTS {IssueSettingsTableName}(
                        {IssueSettingsColumnNames.Id} NVARCHAR NOT NULL,
                        {IssueSettingsColumnNames.Body} NVARCHAR NOT NULL,
                        {IssueSettingsColumnNames.ETag} NVARCHAR,
                        PRIMARY KEY ({IssueSettingsColumnNames.Id}))", tx.Connection, tx))
            {
                cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Prepares for a unique index on (Slug, BoardId) by renaming the conflicting rows first,
        /// then creates the indexes. The uniqueness index would fail if duplicates remained.
        /// </summary>
        public static void Migration_AddIssueIndexes(SQLiteTransaction tx, CatalogRepository repo)
        {
            // Step 1: Identify and fix non-unique Slug + BoardId combinations
            using (var duplicateCmd = new SQLiteCommand(
                       $@"SELECT {IssuesColumnNames.Slug}, {IssuesColumnNames.BoardId}, COUNT(*) as Count
                          FROM {IssuesTableName}
                          GROUP BY {IssuesColumnNames.Slug}, {IssuesColumnNames.BoardId}
                          HAVING COUNT(*) > 1", tx.Connection, tx))
            {
                using (var reader = duplicateCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each group row gives the duplicated slug, its board and the number of
                        // issues sharing them.
                        var slug = reader.GetString(0);
                        var boardId = reader.GetString(1);
                        var count = reader.GetInt32(2);

                        // Prefix the duplicated slugs with the issue id to make them unique
                        using (var updateCmd = new SQLiteCommand($@"UPDATE Issues
                                      SET Slug = replace(Id, '-', '') || '_migrated_' || Slug 
                                      WHERE Slug = @Slug AND BoardId = @BoardId", tx.Connection, tx))
                        {
                            updateCmd.Parameters.AddWithValue("@Slug", slug);
                            updateCmd.Parameters.AddWithValue("@BoardId", boardId);
                            updateCmd.ExecuteScalar();
                        }

                        // One log entry per duplicate group, with its size and the original slug
                        // and board.
                        Loggers.App.Information("Migrated {IssueCount} issues with non-unique values for (Slug, BoardId) columns. Slug: {Slug}, BoardId: {BoardId}", count, slug, boardId);
                    }
                }
            }

            // Step 2: Create indexes safely
            using (var indexCmd = new SQLiteCommand(
                       $@"CREATE INDEX IF NOT EXISTS Issues_{IssuesColumnNames.BoardId}_Index ON {IssuesTableName}({IssuesColumnNames.BoardId});
                       CREATE INDEX IF NOT EXISTS Issues_{IssuesColumnNames.SystemStateName}_Index ON {IssuesTableName}({IssuesColumnNames.SystemStateName});
                       CREATE INDEX IF NOT EXISTS Issues_{IssuesColumnNames.AssignedToId}_Index ON {IssuesTableName}({IssuesColumnNames.AssignedToId});
                       CREATE INDEX IF NOT EXISTS Issues_{IssuesColumnNames.IdempotencyKey}_Index ON {IssuesTableName}({IssuesColumnNames.IdempotencyKey});
                       CREATE UNIQUE INDEX IF NOT EXISTS Issues_{IssuesColumnNames.Slug}_{IssuesColumnNames.BoardId}_Index ON {IssuesTableName}({IssuesColumnNames.Slug}, {IssuesColumnNames.BoardId})
                       ", tx.Connection, tx))
            {
                indexCmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Adds the clock column with default 1 for existing rows. SQLite's ADD COLUMN has no IF
        /// NOT EXISTS form, so this must run exactly once per database.
        /// </summary>
        public static void Migration_AddIssueLogicalClock(SQLiteTransaction tx, CatalogRepository repo)
        {
            using (var indexCmd = new SQLiteCommand(
                $@"ALTER TABLE {IssuesTableName} ADD COLUMN LogicalClock INTEGER NOT NULL DEFAULT 1", tx.Connection, tx))
            {
                indexCmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Adds SystemStateDate, indexes it, and fills it for existing rows from each row's
        /// deserialized payload, so the range query in UnsnoozeIssues also works for older issues.
        /// </summary>
        public static void Migration_AddIssueSystemStateDate(SQLiteTransaction tx, CatalogRepository repo)
        {
            // Step 1: Add new column
            using (var issueSelectCmd = new SQLiteCommand($@"ALTER TABLE Issues ADD COLUMN {IssuesColumnNames.SystemStateDate} NVARCHAR", tx.Connection, tx))
            {
                // Must run before the index and the backfill, which both refer to the new column.
                issueSelectCmd.ExecuteScalar();
            }

            // Step 2: Create index on new column
            using (var indexCmd = new SQLiteCommand(
                $@"CREATE INDEX IF NOT EXISTS Issues_{IssuesColumnNames.SystemStateDate}_Index ON {IssuesTableName}({IssuesColumnNames.SystemStateDate})",
                tx.Connection, tx))
            {
                indexCmd.ExecuteScalar();
            }

            // Step 3: Load issues one by one and update new field with content of canonical system state serialized date

            using (var issueSelectCmd = new SQLiteCommand($@"SELECT {IssuesColumnNames.Id}, {IssuesColumnNames.SystemStatePayload}
                   FROM {IssuesTableName}", tx.Connection, tx))
            {
                // Updates are run on the same connection and transaction while this reader is
                // still open.
                using var issueReader = issueSelectCmd.ExecuteReader();
                while (issueReader.Read())
                {
                    var id = issueReader.GetString(0);
                    var sytemStateString = issueReader.GetString(1);

                    // The payload is the canonical state, so the derived date is recomputed from
                    // it rather than from any other column.
                    var stateObj = IssueEntitySerializer.DeserializeSystemState(XElement.Parse(sytemStateString));

                    // Uses the same write mapping as normal saves, so backfilled and newly written
                    // dates share one format.
                    var canonicalDateString = ExecuteWriteMappingForProperty(IssuesColumnNames.SystemStateDate, e => e.SystemState, stateObj);

                    using (var updateCmd = new SQLiteCommand($"UPDATE {IssuesTableName} SET {IssuesColumnNames.SystemStateDate} = @SystemStateDate WHERE {IssuesColumnNames.Id} = @Id; select changes()", tx.Connection, tx))
                    {
                        updateCmd.Parameters.AddWithValue("@SystemStateDate", canonicalDateString);
                        updateCmd.Parameters.AddWithValue("@Id", id);

                        var changed = updateCmd.ExecuteScalar();
                        // A failed row is logged and skipped instead of aborting the migration.
                        if (changed == null || Convert.ToInt32(changed) != 1)
                        {
                            Loggers.App.Error("Failed to update SystemStateDate for issue {Id}", id);
                        }
                    }
                }
            }

        }


    }
}
