/*
 * Maps catalog entities, their metadata entries and their item commands to and from SQLite rows,
 * builds the SELECT and COUNT statements that read them, creates the base schema and applies
 * ordered schema migrations. A static constructor fills paired read and write dictionaries keyed
 * by column name. Those keys decide which columns are selected, which "@column" parameters are
 * built for writes and how each result column is routed when rows are read back. Joined metadata
 * and command columns are aliased with the meta_ and cmd_ prefixes so ReadEntity can tell them
 * apart from entity columns, while result details, command options and parameter mappings are
 * stored as XML strings. CreateSchema has to run before ExecuteMigrations, which reads and writes
 * the MigrationHistory table that CreateSchema creates.
 */
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using System.Xml.Linq;
using Morph.CSContracts.Queries;
using Morph.Converters.Query;
using Morph.Server.BusinessLogic.Boards.Repository;
using Morph.Server.BusinessLogic.Querybooks.Repository;

namespace Morph.Server.BusinessLogic.Catalog
{
   /// <summary>
   /// All state is static: the mapping dictionaries are filled once by the static constructor and
   /// are only read afterwards by the methods below.
   /// </summary>
   internal static class CatalogMapping
   {
      #region Migrations
      /// <summary>
      /// Pairs a migration's history key with the schema change it applies; the history check, the
      /// change and the history insert all run on the caller's transaction.
      /// </summary>
      private class Migration
      {
         /// <summary>
         /// Compared as an exact string with MigrationHistory.MigrationId, so editing the text of
         /// an entry that is already recorded in a database makes ExecuteMigrations treat it as new
         /// and run it again there.
         /// </summary>
         public string MigrationId { get; set; }
         /// <summary>
         /// Runs inside the transaction passed to ExecuteMigrations and has to use that
         /// transaction's connection, as Migration_AddEntityCommands does, so its changes commit or
         /// roll back together with the history row.
         /// </summary>
         public Action<SQLiteTransaction, CatalogRepository> Apply { get; set; }
      }

      /// <summary>
      /// Applied strictly in array order, front to back, so a new migration goes at the end and any
      /// migration that builds on objects from another must sit after it. Several entries delegate
      /// to BoardsRepository, IssuesRepository and QuerybookRepository, so their schema changes
      /// also run through this list and its history table.
      /// </summary>
      private static readonly Migration[] Migrations = new Migration[] {
                   new Migration{ 
                                 // Adds the Configuration column that the entity read and write
                                 // mappings expect; CreateSchema does not create it, so entity
                                 // reads that select every mapped column need this migration
                                 // applied first.
                                 MigrationId = "2022-05-10T17:33:00 Add Configuration column",
                                 Apply = Migration_AddConfigColumn,
                              }
                   ,new Migration {
                                 MigrationId = "2022-08-19T14:51:00 Add Catalog Entity Commands",
                                 Apply = Migration_AddEntityCommands,                                 
                   }
                   , new Migration
                   {
                        MigrationId = "2023-12-06T12:21:00 Add Boards",
                        Apply = BoardsRepository.Migration_AddBoards,
                    }
                   , new Migration
                    {
                        MigrationId = "2024-01-11T17:33:00 Add Board Code",
                        Apply = BoardsRepository.Migration_AddBoardCode,
                    }
                   ,
                   new Migration
                    {
                        MigrationId = "2024-01-11T17:43:00 Add Issues",
                        Apply = IssuesRepository.Migration_AddIssues,
                    }
                   , new Migration
                    {
                        MigrationId = "2024-06-06T12:56:00 Add Issue Indexes",
                        Apply = IssuesRepository.Migration_AddIssueIndexes,
                    }
                   ,
                   new Migration
                    {
                        MigrationId = "2024-06-19T17:00:00 Add Issue Counters",
                        Apply = BoardsRepository.Migration_AddIssueCounters,
                    }
                   ,new Migration
                    {
                        MigrationId = "2024-07-04T21:00:00 Rebuild board codes and Issue slugs",
                        Apply = BoardsRepository.Migration_RebuildBoardIssueCodes,
                    }
                   ,
                   new Migration
                    {
                        MigrationId = "2024-07-10T11:58:00 Add Issue SystemStateDate column",
                        Apply = IssuesRepository.Migration_AddIssueSystemStateDate,
                    }
                   , new Migration
                    {
                        MigrationId = "2024-09-05T13:35:00 Add LogicalClock",
                        Apply = IssuesRepository.Migration_AddIssueLogicalClock,
                    },
                   new Migration
                    {
                        MigrationId = "2026-06-03T12:00:00 Add Querybooks",
                        Apply = QuerybookRepository.Migration_AddQuerybooks,
                    },
                   new Migration
                    {
                        MigrationId = "2026-07-29T12:00:00 Add QuerybookQueries.SelectedTable",
                        Apply = QuerybookRepository.Migration_AddQuerySelectedTable,
                    },
                   new Migration
                    {
                        MigrationId = "Add QuerybookQueries.AnalysisView",
                        Apply = QuerybookRepository.Migration_AddQueryAnalysisView,
                    },
         };

      /// <summary>
      /// Walks Migrations in order and, for each one, counts its id in MigrationHistory, skips it
      /// when a row exists, otherwise runs it and then records the id with the current program
      /// version. Everything goes through the supplied transaction, so committing or rolling back
      /// is up to the caller. A failure stops the loop at that migration. Requires the
      /// MigrationHistory table from CreateSchema to exist already.
      /// </summary>
      internal static void ExecuteMigrations(SQLiteTransaction tx, CatalogRepository catalogRepository)
      {
         // Held by the using declaration until the method returns, so every history check and
         // schema change below runs while this helper is alive; it is built from the repository's
         // database path with a 15-second timeout.
         using var exclusive = new SqliteExclusiveAccessHelper(catalogRepository.DatabasePath, TimeSpan.FromSeconds(15));

         foreach (var migration in Migrations)
         {
            try
            {
               // Logged before the history check, so a migration that is then skipped still
               // produces this line, while only an applied one produces the "applied" line further
               // down.
               Loggers.WebConsole.Information("Applying Catalog migration {migrationId}", migration.MigrationId);

               // Counts matching history rows; because MigrationId is the primary key of
               // MigrationHistory the result is 0 or 1.
               int rowsAffected = catalogRepository.ExecuteScalarInTransaction<int>(
                     "SELECT COUNT(*) FROM MigrationHistory WHERE MigrationId = @MigrationId", tx,
                  new SQLiteParameter("@MigrationId", migration.MigrationId));

               if (rowsAffected > 0)
               {
                  // skip if the migration exists.
                  continue;
               }

               // apply the migration
               migration.Apply(tx, catalogRepository);

               // record that we have applied this
               catalogRepository.ExecuteScalarInTransaction<int>(@"INSERT OR REPLACE INTO MigrationHistory (MigrationId, ProgramVersion)
                    VALUES (@MigrationId, @ProgramVersion);
                    select changes();", tx, new SQLiteParameter("@MigrationId", migration.MigrationId),
                     new SQLiteParameter("@ProgramVersion", ContractsUtil.GetVersion().ToString()));

               Loggers.WebConsole.Information("Catalog migration {migrationId} applied", migration.MigrationId);
            }
            catch (Exception ex)
            {
               // Logs the failing migration's id before rethrowing; later migrations in the array
               // are not attempted, and the statements already executed on the transaction are
               // left for the caller to commit or roll back.
               Loggers.WebConsole.Error(ex, $"Migration {migration.MigrationId} failed");
               // A bare throw keeps the original exception and its stack trace for the caller.
               throw;
            }
         }
      }

      // migration implementations

      private static void Migration_AddEntityCommands(SQLiteTransaction tx, CatalogRepository repository)
      {
         // Uses IF NOT EXISTS, so on a database that already has the table it leaves that table as
         // it is. Commands belong to a DataCatalogEntity row through ContainerId; the cascade
         // deletes them with it, and DEFERRABLE INITIALLY DEFERRED moves the foreign-key check to
         // commit, so a command may be inserted before its container within one transaction. In
         // SQLite, NULLs in a UNIQUE constraint count as distinct, so rows with a NULL ParentDirId
         // never collide on (Name, ParentDirId, ContainerId).
         using (var table = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS CatalogCommands(
                        Id NVARCHAR NOT NULL,
                        ParentDirId NVARCHAR,
                        EntityType NVARCHAR,
                        
                        Name NVARCHAR NOT NULL,
                        ContainerId NVARCHAR NOT NULL,
                        Target NVARCHAR,
                        TargetType NVARCHAR,
                        Action NVARCHAR,
                        CommandType NVARCHAR,
                        Label NVARCHAR,
                        ParameterMapping NVARCHAR,
                        Options NVARCHAR,
                        CreatedUTC NVARCHAR,
                        UpdatedUTC NVARCHAR,
                        SearchLookup NVARCHAR,
                        PRIMARY KEY (Id),
                        UNIQUE (Name, ParentDirId, ContainerId),
                        FOREIGN KEY (ContainerId) references DataCatalogEntity(Id) ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED)", tx.Connection, tx))
         {
            table.ExecuteScalar();
         }

         // One command text carries several CREATE INDEX statements that System.Data.SQLite runs
         // in turn; IF NOT EXISTS lets an index that is already present pass without error.
         using (var indexes = new SQLiteCommand(@"CREATE INDEX IF NOT EXISTS CatalogCommands_Name_Index ON CatalogCommands (Name);
                    CREATE INDEX IF NOT EXISTS CatalogCommands_Label_Index ON CatalogCommands(Label);
                    CREATE INDEX IF NOT EXISTS CatalogCommands_Target_Index ON CatalogCommands(Target);
                    CREATE INDEX IF NOT EXISTS CatalogCommands_SearchLookup_Index ON CatalogCommands(SearchLookup);
                    CREATE INDEX IF NOT EXISTS CatalogCommands_ParentItemId_Index ON CatalogCommands(ParentDirId);
                    ", tx.Connection, tx))
         {
            indexes.ExecuteNonQuery();
         }

      }

      /// <summary>
      /// SQLite has no IF NOT EXISTS form for ADD COLUMN, so this statement fails on a table that
      /// already has Configuration; it depends on the MigrationHistory check in ExecuteMigrations
      /// to run at most once per database.
      /// </summary>
      private static void Migration_AddConfigColumn(SQLiteTransaction tx, CatalogRepository repository)
      {
         using (var table = new SQLiteCommand(
                   @"ALTER TABLE DataCatalogEntity ADD COLUMN Configuration NVARCHAR", tx.Connection, tx))
         {
            table.ExecuteScalar();
         }
      }
      #endregion

      #region Entity mappings

      /// <summary>
      /// Entity column name to setter: each setter receives the column's value as a string, or null
      /// for a database NULL, and converts it onto the entity. The key set also decides which
      /// entity columns CreateCatalogSelector lists.
      /// </summary>
      private static readonly Dictionary<string, Action<CatalogEntity, string>> CatalogEntityReadMappings = new ();
      /// <summary>
      /// Entity column name to getter producing the string stored in that column; CreateParameters
      /// turns each pair into an "@"-prefixed parameter, so the keys must equal the SQL column
      /// names. The static constructor registers every key in both this and the read dictionary.
      /// </summary>
      private static readonly Dictionary<string, Func<CatalogEntity, string>> CatalogEntityWriteMappings = new ();

      /// <summary>
      /// Metadata column name to setter; the keys are selected as meta_&lt;column&gt; and
      /// ReadEntity strips the prefix before looking them up here.
      /// </summary>
      private static readonly Dictionary<string, Action<CatalogMetadataEntity, string>> CatalogMetadataReadMappings = new ();
      /// <summary>
      /// Metadata write getters, registered under the same keys as the metadata read dictionary.
      /// </summary>
      private static readonly Dictionary<string, Func<CatalogMetadataEntity, string>> CatalogMetadataWriteMappings = new ();

      /// <summary>
      /// Command column setters; the keys come back from the join as cmd_&lt;column&gt; and are
      /// looked up here once the prefix is stripped.
      /// </summary>
      private static readonly Dictionary<string, Action<CatalogItemCommandEntity, string>> CatalogCommandReadMappings = new ();
      /// <summary>
      /// Command write getters, registered under the same keys as the command read dictionary.
      /// </summary>
      private static readonly Dictionary<string, Func<CatalogItemCommandEntity, string>> CatalogCommandWriteMappings = new ();

      public static string CreateCatalogSelector(
         string whereClause, string metaWhereClause, string orderBy,
         CatalogRetrievalOptions options, string offsetParameterName, string limitParameterName)
      {

         // The local iterator yields the clauses in SQL order and this join puts one space between
         // them; nothing is generated until the join enumerates it.
         return string.Join(" ", Internal());

         IEnumerable<string> Internal()
         {
            yield return "SELECT";

            // Passes the literal alias "c", which has to stay equal to CatalogTableAlias used in
            // the FROM clause below.
            IEnumerable<string> selectors = GetCatalogEntityColumnSelelectors("c", options);

            // Metadata columns get the meta_ alias prefix because MetadataEntity shares names such
            // as Name, ContainerId, CreatedUTC and SearchLookup with the other tables; the same
            // prefix is what ReadEntity routes them by.
            if (options.IncludeMetadata)
            {
               selectors = selectors.Concat(GetCatalogRelatedItemsColumnSelelectors(
                  CatalogMetadataReadMappings.Keys, MetaTableAlias, CatalogMapping.MetaPrefix));
            }

            // Command columns get the cmd_ prefix for the same reason, since CatalogCommands
            // repeats Id, Name and the timestamp columns.
            if (options.IncludeCommands)
            {
               selectors = selectors.Concat(GetCatalogRelatedItemsColumnSelelectors(
                   CatalogCommandReadMappings.Keys, CatalogMapping.CommandTableAlias, CatalogMapping.CommandPrefix));
            }
            yield return string.Join(", ", selectors);

            yield return $"FROM {MainTableName} {CatalogTableAlias}";

            if (options.IncludeMetadata)
            {
               // A metadata filter goes into the ON condition rather than WHERE, so it narrows
               // which metadata rows join while entities with no matching metadata still come
               // back, with NULL meta_ columns that ReadEntity treats as absent.
               yield return
                  string.IsNullOrWhiteSpace(metaWhereClause)
                  ? $"LEFT JOIN {MetaTableName} {MetaTableAlias} ON {MetaTableAlias}.{CatalogMapping.MetadataColumnNames.ContainerId} = {CatalogTableAlias}.{CatalogMapping.EntityColumnNames.Id}"
                  : $"LEFT JOIN {MetaTableName} {MetaTableAlias} ON {MetaTableAlias}.{CatalogMapping.MetadataColumnNames.ContainerId} = {CatalogTableAlias}.{CatalogMapping.EntityColumnNames.Id} AND ({metaWhereClause})";
            }

            if (options.IncludeCommands)
            {
               // With both joins on, an entity with 3 metadata rows and 2 commands produces 3 × 2
               // = 6 rows; ReadEntities folds these back into one entity, which is why the order
               // of the rows matters there.
               yield return $"LEFT JOIN CatalogCommands {CommandTableAlias} ON {CommandTableAlias}.{CatalogMapping.CommandColumnNames.ContainerId} = {CatalogTableAlias}.{CatalogMapping.EntityColumnNames.Id}";
            }

            // whereClause and orderBy can refer to the m or cmd alias only when the matching
            // option adds that join.
            if (!string.IsNullOrWhiteSpace(whereClause))
            {
               yield return "WHERE " + whereClause;
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
               yield return "ORDER BY " + orderBy;
            }

            // LIMIT comes before OFFSET because SQLite only accepts OFFSET as part of a LIMIT
            // clause, so an offset parameter needs a limit parameter as well. Both count result
            // rows after the joins, not distinct entities.
            if (!string.IsNullOrWhiteSpace(limitParameterName))
            {
               yield return "LIMIT " + limitParameterName;
            }

            if (!string.IsNullOrWhiteSpace(offsetParameterName))
            {
               yield return "OFFSET " + offsetParameterName;
            }
         }
      }

      /// <summary>
      /// Builds a COUNT query with the same FROM, joins and WHERE shape as CreateCatalogSelector
      /// but without ordering or paging. With no GROUP BY it returns one row whose first column is
      /// COUNT(*) over the joined rows, so in the 3 × 2 example above one entity adds 6. There is
      /// no metadata filter, so the metadata join takes every metadata row of each entity.
      /// ReadEntity has no mapping for the COUNT(*) column, so this result must not be passed to
      /// ReadEntities.
      /// </summary>
      public static string CreateCatalogCountSelector(string whereClause, CatalogRetrievalOptions options)
      {
         return string.Join(" ", Internal());

         IEnumerable<string> Internal()
         {
            // COUNT(*) goes in first so the count is column 0, ahead of any joined columns
            // appended below.
            List<string> selectors = new List<string> { "COUNT(*)" };

            yield return "SELECT";

            if (options.IncludeMetadata)
            {
               selectors.AddRange(GetCatalogRelatedItemsColumnSelelectors(
                  CatalogMetadataReadMappings.Keys, MetaTableAlias, CatalogMapping.MetaPrefix));
            }

            if (options.IncludeCommands)
            {
               selectors.AddRange(GetCatalogRelatedItemsColumnSelelectors(
                  CatalogCommandReadMappings.Keys, CatalogMapping.CommandTableAlias, CatalogMapping.CommandPrefix));
            }
            yield return string.Join(", ", selectors);

            yield return $"FROM {MainTableName} {CatalogTableAlias}";

            if (options.IncludeMetadata)
            {
               yield return $"LEFT JOIN {MetaTableName} {MetaTableAlias} ON {MetaTableAlias}.{CatalogMapping.MetadataColumnNames.ContainerId} = {CatalogTableAlias}.{CatalogMapping.EntityColumnNames.Id}";
            }

            if (options.IncludeCommands)
            {
               yield return $"LEFT JOIN CatalogCommands {CommandTableAlias} ON {CommandTableAlias}.{CatalogMapping.CommandColumnNames.ContainerId} = {CatalogTableAlias}.{CatalogMapping.EntityColumnNames.Id}";

            }

            if (!string.IsNullOrWhiteSpace(whereClause))
            {
               yield return "WHERE " + whereClause;
            }

         }
      }

      /// <summary>
      /// Lists entity columns as "alias.column", starting from every key of the entity read
      /// dictionary. SearchLookup is always left out, PreviewData unless IncludePreviewData is set,
      /// and AnalysisView_XML unless IncludeAnalysisView is set, so those properties stay unset on
      /// entities read through this selector. With both options false and alias "c", the list holds
      /// every other key, each written like "c.Id".
      /// </summary>
      private static string[] GetCatalogEntityColumnSelelectors(string tableAlias, CatalogRetrievalOptions options)
      {
         HashSet<string> excludedColumnNames = !options.IncludePreviewData ? new HashSet<string> { EntityColumnNames.PreviewData, EntityColumnNames.SearchLookup }
            : new HashSet<string> { EntityColumnNames.SearchLookup };

         if (!options.IncludeAnalysisView)
         {
            excludedColumnNames.Add(EntityColumnNames.AnalysisView_XML);
         }

         return CatalogMapping.CatalogEntityReadMappings.Keys.Where(key => !excludedColumnNames.Contains(key))
                                                             .Select(colname => tableAlias + "." + colname)
                                                             .ToArray();
      }

      /// <summary>
      /// With a prefix each key becomes "alias.column as prefixcolumn", e.g. "m.Name as meta_Name";
      /// without one the bare column name is returned, with no table qualifier. Every caller in
      /// this class passes a prefix.
      /// </summary>
      private static string[] GetCatalogRelatedItemsColumnSelelectors(IEnumerable<string> keys, string tableAlias, string prefix = null)
      {
         return keys.Select(colname => prefix != null ? $"{tableAlias}.{colname} as {prefix}{colname}" : colname).ToArray();
      }

      /// <summary>
      /// Turns a reader over the CreateCatalogSelector query into one CatalogEntity per Id,
      /// attaching the metadata entry and command found on each row. Grouping only compares a row's
      /// Id with the previous entity, so all rows of one entity must be consecutive; otherwise the
      /// same Id yields several entities. An empty reader gives an empty list.
      /// </summary>
      public static List<CatalogEntity> ReadEntities(SQLiteDataReader dataReader)
      {
         List<CatalogEntity> results = new List<CatalogEntity>();
         // The entity that later rows with the same Id are merged into; the results list holds
         // this same object, so the merges show up there.
         CatalogEntity lastResult = null;
         // Set once the commands of the current entity start to repeat; from then on the commands
         // on its remaining rows are ignored.
         bool isDoneWithCommands = false;

         while (dataReader.Read())
         {
            // Each row is parsed into a fresh entity; when it belongs to the entity in progress
            // only its metadata and command are used and the rest is dropped.
            var (entity, metadataEntity, command) = ReadEntity(new CatalogEntity(), dataReader);

            var item = lastResult != null && lastResult.Id == entity.Id
                        ? lastResult
                        : entity;

            // Metadata is deduplicated against the last entry added, so each metadata value is
            // expected on consecutive rows; commands are compared with the first one collected, to
            // see when the sequence starts over. With rows (m1,c1), (m1,c2), (m2,c1), (m2,c2) and
            // IsSame matching only the same command: m1 and c1 are added, then c2, then m2 while
            // c1 matches the first command and sets the flag, and the last row adds nothing,
            // giving [m1, m2] and [c1, c2].
            var lastMetadata = item.Metadata?.LastOrDefault();
            var lastCommand = item.Commands?.FirstOrDefault();

            // A new Id clears any flag left by the previous entity before this row's command is
            // checked.
            if (item == entity)
            {
               isDoneWithCommands = false;
            }

            if (command?.IsSame(lastCommand) == true)
            {
               isDoneWithCommands = true;
            }

            if (metadataEntity != null && !string.IsNullOrWhiteSpace(metadataEntity.Name) // if the first metadata entry has all null columns it doesn't exist at all
                && !metadataEntity.IsSame(lastMetadata))
            {
               if (item.Metadata == null)
               {
                  item.Metadata = new List<CatalogMetadataEntity>();
               }
               item.Metadata.Add(metadataEntity);
            }

            if (command != null && !string.IsNullOrWhiteSpace(command.Name) // if the first command entry has all null columns it doesn't exist at all
               && !isDoneWithCommands)
            {
               if (item.Commands == null)
               {
                  item.Commands = new List<CatalogItemCommandEntity>();
               }
               item.Commands.Add(command);
            }


            // we are done with the previous item so we can add it to the result
            if ((lastResult != null && lastResult.Id != entity.Id)
               || lastResult == null)
            {
               // Reached only on the first row of each Id; the entity enters the results at once
               // and the later rows of that Id keep filling it through lastResult.
               isDoneWithCommands = false;
               results.Add(entity);
               lastResult = entity;
               
            }
         }

         return results;
      }

      public static IEnumerable<(string, SQLiteParameter)> CreateParameters(object entity)
      {
         switch (entity)
         {
            case CatalogEntity catalogEntity:
               foreach (var map in CatalogEntityWriteMappings)
               {
                  string value = null;
                  try
                  {
                     value = map.Value(catalogEntity);
                  }
                  catch (Exception ex)
                  {
                     throw new Exception("Failed mapping " + map.Key + ": " + ex.Message);
                  }
                  yield return (map.Key, new SQLiteParameter("@" + map.Key, value));
               }
               break;
            case CatalogMetadataEntity metadataEntity:
               foreach (var map in CatalogMetadataWriteMappings)
               {
                  yield return (map.Key, new SQLiteParameter("@" + map.Key, map.Value(metadataEntity)));
               }
               break;
            case CatalogItemCommandEntity command:
               foreach (var map in CatalogCommandWriteMappings)
               {
                  yield return (map.Key, new SQLiteParameter("@" + map.Key, map.Value(command)));
               }
               break;
            default:
               // A null entity also ends here; its type name then prints as empty, so the message
               // shows empty backticks.
               throw new Exception("Don't know how to map entity of type `" + entity?.GetType().Name + "`");
         }
      }

      public static SQLiteParameter CreateParameter(object entity, string sqliteColName, string parameterName)
      {
         switch (entity)
         {
            case CatalogEntity catalogEntity:
               if (!CatalogEntityWriteMappings.TryGetValue(sqliteColName, out var getter))
               {
                  throw new Exception("Unknown CatalogEntityWriteMapping " + sqliteColName);
               }
               return new SQLiteParameter(parameterName, getter(catalogEntity));

            case CatalogMetadataEntity metadataEntity:
               if (!CatalogMetadataWriteMappings.TryGetValue(sqliteColName, out var getterm))
               {
                  throw new Exception("Unknown CatalogMetadataWriteMapping " + sqliteColName);
               }
               return new SQLiteParameter(parameterName, getterm(metadataEntity));

            default:
               throw new Exception("Don't know how to map entity of type `" + entity?.GetType().Name + "`");
         }
      }

      /// <summary>
      /// Reads one row column by column, routing each by name: an exact entity column name sets the
      /// entity, a meta_ name fills a metadata entry, a cmd_ name fills a command, and anything
      /// else throws. Entity names are checked first, so no entity column may start with either
      /// prefix. DB NULL reaches the setters as null, other values as their ToString() text.
      /// Returns the source plus the metadata entry and command, each null when its columns were
      /// absent or its marker column was NULL.
      /// </summary>
      private static (CatalogEntity, CatalogMetadataEntity, CatalogItemCommandEntity) ReadEntity(CatalogEntity source, SQLiteDataReader dataReader)
      {
         CatalogMetadataEntity metadata = null;
         CatalogItemCommandEntity command = null;

         // Once a group's marker column is NULL its remaining columns are skipped; a column of
         // that group read before the marker would already have created the entry, so the marker
         // has to come first among that group's selected columns.
         bool isDoneWithMeta = false;
         bool isDoneWithComamnd = false;

         for (int i = 0; i < dataReader.FieldCount; i++)
         {
            var name = dataReader.GetName(i);
            var value = dataReader.GetValue(i);
            if (CatalogEntityReadMappings.TryGetValue(name, out var mapping))
            {
               // Setters such as Id's parse their input, so a NULL or malformed value in such a
               // column makes the whole read throw.
               mapping(source, value is System.DBNull ? null : value?.ToString());
               continue;
            }

            if (name.StartsWith(MetaPrefix))
            {
               if (isDoneWithMeta)
               {
                  continue;
               }

               // Replace removes every occurrence of the prefix, not only the leading one; the
               // current column names contain it nowhere else.
               string cleanName = name.Replace(MetaPrefix, string.Empty);
               // meta_Name is the marker: MetadataEntity.Name is NOT NULL, so a NULL here can only
               // come from an entity row the join found no metadata for.
               if (cleanName == MetadataColumnNames.KeyName && value is DBNull)
               {
                  // ignore the mapping from the LEFT JOIN with no match
                  isDoneWithMeta = true;
                  continue;
               }

               if (metadata == null)
               {
                  metadata = new CatalogMetadataEntity();
               }

               if (CatalogMetadataReadMappings.TryGetValue(cleanName, out var mappingm))
               {
                  mappingm(metadata, value is System.DBNull ? null : value?.ToString());
                  continue;
               }

               // A prefixed column without a mapping is an error rather than being skipped, so
               // every column the selectors add needs a read mapping.
               throw new Exception("Unknown metadata column while fetching Metadata entities - " + cleanName);
            }

            if (name.StartsWith(CommandPrefix))
            {
               if (isDoneWithComamnd)
               {
                  continue;
               }

               string cleanName = name.Replace(CommandPrefix, string.Empty);
               // cmd_Id plays the same marker role; CatalogCommands.Id is NOT NULL, so only an
               // unmatched join row gives NULL.
               if (cleanName == CommandColumnNames.Id && value is DBNull)
               {
                  // ignore the mapping from the LEFT JOIN with no match
                  isDoneWithComamnd = true;
                  continue;
               }

               if (command == null)
               {
                  command = new CatalogItemCommandEntity();
               }

               if (CatalogCommandReadMappings.TryGetValue(cleanName, out var mappingm))
               {
                  mappingm(command, value is System.DBNull ? null : value?.ToString());
                  continue;
               }

               throw new Exception("Unknown catalog command column while fetching Command entities - " + cleanName);
            }

            // Any other unprefixed column throws, which is why a COUNT(*) result or an extra
            // hand-written column cannot be read through here.
            throw new Exception("Unknown column while fetching Catalog entities - " + name);
         }

         return (source, metadata, command);
      }

      /// <summary>
      /// Runs once before the class is first used and registers a read setter and a write getter
      /// under every column name. Shared conventions: GUIDs are written in "D" form (hyphenated, no
      /// braces), timestamps as the decimal text of the number from
      /// DateTimeUtil.ToUnixTimestampMilliseconds, and a missing timestamp as an empty string that
      /// the readers map back to null because they test for blank input.
      /// </summary>
      static CatalogMapping()
      {
         // Guid.Parse throws on NULL or malformed text; the NOT NULL Id column keeps NULL out.
         CatalogEntityReadMappings[EntityColumnNames.Id] = (entity, id) => entity.Id = Guid.Parse(id);
         CatalogEntityWriteMappings[EntityColumnNames.Id] = (entity) => entity.Id.ToString("D");

         // A root entity has Guid.Empty as ParentId and is stored as NULL: NULL or blank reads
         // back as default and default writes NULL, so the two round-trip.
         CatalogEntityReadMappings[EntityColumnNames.ParentId] = (entity, id) => entity.ParentId = !string.IsNullOrWhiteSpace(id) ? Guid.Parse(id) : default;
         CatalogEntityWriteMappings[EntityColumnNames.ParentId] = (entity) => entity.ParentId != default ? entity.ParentId.ToString("D") : null;

         CatalogEntityReadMappings[EntityColumnNames.DisplayName] = (entity, name) => entity.DisplayName = name;
         CatalogEntityWriteMappings[EntityColumnNames.DisplayName] = (entity) => entity.DisplayName;

         // Parsed case-insensitively from the enum name the getter writes; a NULL or unknown name
         // throws.
         CatalogEntityReadMappings[EntityColumnNames.Type] = (entity, type) => entity.Type = (CatalogEntityType)Enum.Parse(typeof(CatalogEntityType), type, true);
         CatalogEntityWriteMappings[EntityColumnNames.Type] = (entity) => entity.Type.ToString();

         // Holds the XML text from SerializeResultDetail; a blank column gives a null ResultDetail
         // and a null ResultDetail writes NULL.
         CatalogEntityReadMappings[EntityColumnNames.ResultDetail] = (entity, detail) => entity.ResultDetail = DeserializeResultDetail(detail);
         CatalogEntityWriteMappings[EntityColumnNames.ResultDetail] = (entity) => SerializeResultDetail(entity.ResultDetail);

         CatalogEntityReadMappings[EntityColumnNames.FullPath] = (entity, fullPath) => entity.FullPath = fullPath;
         CatalogEntityWriteMappings[EntityColumnNames.FullPath] = (entity) => entity.FullPath;

         CatalogEntityReadMappings[EntityColumnNames.Icon] = (entity, icon) => entity.Icon = icon;
         CatalogEntityWriteMappings[EntityColumnNames.Icon] = (entity) => entity.Icon;

         CatalogEntityReadMappings[EntityColumnNames.ProjectPath] = (entity, uri) => entity.ProjectPath = uri;
         CatalogEntityWriteMappings[EntityColumnNames.ProjectPath] = (entity) => entity.ProjectPath;

         CatalogEntityReadMappings[EntityColumnNames.PreviewData] = (entity, previewData) => entity.PreviewData = previewData;
         CatalogEntityWriteMappings[EntityColumnNames.PreviewData] = (entity) => entity.PreviewData;

         CatalogEntityReadMappings[EntityColumnNames.PreviewType] = (entity, previewType) => entity.PreviewType = previewType;
         CatalogEntityWriteMappings[EntityColumnNames.PreviewType] = (entity) => entity.PreviewType;

         // Names are joined with "|" by StringUtil.JoinAndEscape and split back by
         // SplitAndUnescape; NULL or whitespace reads as an empty array.
         CatalogEntityReadMappings[EntityColumnNames.ParameterNames] = (entity, parameterNames) => entity.ParameterNames = string.IsNullOrWhiteSpace(parameterNames) ? Array.Empty<string>() : StringUtil.SplitAndUnescape(parameterNames, '|').ToArray();
         CatalogEntityWriteMappings[EntityColumnNames.ParameterNames] = (entity) => StringUtil.JoinAndEscape('|', entity.ParameterNames);

         CatalogEntityReadMappings[EntityColumnNames.AnalysisView_XML] = (entity, analysisViewXml) => entity.AnalysisViewXML = analysisViewXml;
         CatalogEntityWriteMappings[EntityColumnNames.AnalysisView_XML] = (entity) => entity.AnalysisViewXML;

         CatalogEntityReadMappings[EntityColumnNames.LongDescription] = (entity, longDescription) => entity.LongDescription = longDescription;
         CatalogEntityWriteMappings[EntityColumnNames.LongDescription] = (entity) => entity.LongDescription;

         CatalogEntityReadMappings[EntityColumnNames.ShortDescription] = (entity, shortDescription) => entity.ShortDescription = shortDescription;
         CatalogEntityWriteMappings[EntityColumnNames.ShortDescription] = (entity) => entity.ShortDescription;

         // Tags are comma-separated with escaping; an empty or missing value gives an empty array.
         CatalogEntityReadMappings[EntityColumnNames.Tags] = (entity, tagsRaw) => entity.Tags = string.IsNullOrEmpty(tagsRaw) ? Array.Empty<string>() : StringUtil.SplitAndUnescape(tagsRaw, ',').ToArray();
         // A null Tags array is written as the join of an empty array rather than NULL.
         CatalogEntityWriteMappings[EntityColumnNames.Tags] = (entity) => StringUtil.JoinAndEscape(',', entity.Tags ?? Array.Empty<string>());


         // The three certification columns share one Certification object, created by whichever
         // column first has a non-blank value; a blank value only clears its own field and creates
         // nothing, so with all three blank the entity keeps its Certification as it was.
         CatalogEntityReadMappings[EntityColumnNames.CertifiedBy] = (entity, certifiedBy) =>
         {
            if (string.IsNullOrWhiteSpace(certifiedBy))
            {
               if (entity.Certification != null) entity.Certification.CertifiedBy = null;
               return;
            }
            if (entity.Certification == null) entity.Certification = new();
            entity.Certification.CertifiedBy = certifiedBy;
         };
         CatalogEntityWriteMappings[EntityColumnNames.CertifiedBy] = (entity) => entity.Certification?.CertifiedBy;

         CatalogEntityReadMappings[EntityColumnNames.Signature] = (entity, signature) =>
         {
            if (string.IsNullOrWhiteSpace(signature))
            {
               if (entity.Certification != null) entity.Certification.Signature = null;
               return;
            }
            if (entity.Certification == null) entity.Certification = new();
            entity.Certification.Signature = signature;
         };
         CatalogEntityWriteMappings[EntityColumnNames.Signature] = (entity) => entity.Certification?.Signature;

         CatalogEntityReadMappings[EntityColumnNames.CertExpiresUTC] = (entity, expiresUtc) =>
         {
            if (string.IsNullOrWhiteSpace(expiresUtc))
            {
               if (entity.Certification != null) entity.Certification.ExpiresUTC = null;
               return;
            }
            if (entity.Certification == null) entity.Certification = new();

            // long.Parse throws on non-numeric text, so this column has to hold the number written
            // by the getter below.
            entity.Certification.ExpiresUTC = DateTimeUtil.FromUnixTimestampMilliseconds(long.Parse(expiresUtc));
         };
         // No expiry is stored as an empty string, not NULL; the blank check in the setter turns
         // it back into null.
         CatalogEntityWriteMappings[EntityColumnNames.CertExpiresUTC] = (entity) =>
            entity.Certification?.ExpiresUTC != null
            ? DateTimeUtil.ToUnixTimestampMilliseconds(entity.Certification.ExpiresUTC.Value).ToString()
            : string.Empty;


         CatalogEntityReadMappings[EntityColumnNames.CreatedUTC] = (entity, createdUtc) => entity.CreatedUTC = !string.IsNullOrWhiteSpace(createdUtc) ? DateTimeUtil.FromUnixTimestampMilliseconds(long.Parse(createdUtc)) : null;
         CatalogEntityWriteMappings[EntityColumnNames.CreatedUTC] = (entity) => entity.CreatedUTC != null ? DateTimeUtil.ToUnixTimestampMilliseconds(entity.CreatedUTC.Value).ToString() : string.Empty;

         CatalogEntityReadMappings[EntityColumnNames.UpdatedUTC] = (entity, updatedUtc) => entity.UpdatedUTC = !string.IsNullOrWhiteSpace(updatedUtc) ? DateTimeUtil.FromUnixTimestampMilliseconds(long.Parse(updatedUtc)) : null;
         CatalogEntityWriteMappings[EntityColumnNames.UpdatedUTC] = (entity) => entity.UpdatedUTC != null ? DateTimeUtil.ToUnixTimestampMilliseconds(entity.UpdatedUTC.Value).ToString() : string.Empty;

         CatalogEntityReadMappings[EntityColumnNames.CreatedBy] = (entity, createdBy) => entity.CreatedBy = createdBy;
         CatalogEntityWriteMappings[EntityColumnNames.CreatedBy] = (entity) => entity.CreatedBy;

         CatalogEntityReadMappings[EntityColumnNames.LastEditedBy] = (entity, lastEditedBy) => entity.LastEditedBy = lastEditedBy;
         CatalogEntityWriteMappings[EntityColumnNames.LastEditedBy] = (entity) => entity.LastEditedBy;

         // Related ids are a comma-separated list of GUID strings; one malformed entry makes
         // Guid.Parse throw and fails the whole row.
         CatalogEntityReadMappings[EntityColumnNames.Related] = (entity, relatedRaw) => entity.RelatedEntities = string.IsNullOrEmpty(relatedRaw) ? Array.Empty<Guid>() : StringUtil.SplitAndUnescape(relatedRaw, ',').Select(Guid.Parse).ToArray();
         CatalogEntityWriteMappings[EntityColumnNames.Related] = (entity) => StringUtil.JoinAndEscape(',', (entity.RelatedEntities ?? Array.Empty<Guid>()).Select(id => id.ToString()).ToArray());

         // The column holds the string form of the XML returned by Configuration.Save(); a null
         // Configuration writes NULL.
         CatalogEntityReadMappings[EntityColumnNames.Configuration] = (entity, rawXml) => entity.Configuration = CatalogEntityConfiguration.Parse(rawXml);
         CatalogEntityWriteMappings[EntityColumnNames.Configuration] = (entity) => entity.Configuration?.Save()?.ToString();

         // GetCatalogEntityColumnSelelectors always leaves SearchLookup out, so reads through
         // CreateCatalogSelector never reach this setter, while CreateParameters still writes the
         // column.
         CatalogEntityReadMappings[EntityColumnNames.SearchLookup] = (entity, searchLookup) => entity.SearchLookup = searchLookup;
         CatalogEntityWriteMappings[EntityColumnNames.SearchLookup] = (entity) => entity.SearchLookup;

         // metadata mappings
         CatalogMetadataReadMappings[MetadataColumnNames.KeyName] = (entity, name) => entity.Name = name;
         // Name also serves as the marker ReadEntity checks for an unmatched metadata join.
         CatalogMetadataWriteMappings[MetadataColumnNames.KeyName] = (entity) => entity.Name;

         CatalogMetadataReadMappings[MetadataColumnNames.ContainerId] = (entity, containerId) => entity.Container = Guid.Parse(containerId);
         CatalogMetadataWriteMappings[MetadataColumnNames.ContainerId] = (entity) => entity.Container.ToString("D");

         CatalogMetadataReadMappings[MetadataColumnNames.Description] = (entity, description) => entity.Description = description;
         CatalogMetadataWriteMappings[MetadataColumnNames.Description] = (entity) => entity.Description;

         CatalogMetadataReadMappings[MetadataColumnNames.DataType] = (entity, dataType) => entity.DataType = dataType;
         CatalogMetadataWriteMappings[MetadataColumnNames.DataType] = (entity) => entity.DataType;

         CatalogMetadataReadMappings[MetadataColumnNames.DataRole] = (entity, dataRole) => entity.DataRole = dataRole;
         CatalogMetadataWriteMappings[MetadataColumnNames.DataRole] = (entity) => entity.DataRole;

         // bool.ToString() writes "True" or "False" and the reader compares with "true" ignoring
         // case; NULL or any other text reads as false.
         CatalogMetadataReadMappings[MetadataColumnNames.IsOptional] = (entity, isOptional) => entity.IsOptional = string.Equals(isOptional, "true", StringComparison.OrdinalIgnoreCase);
         CatalogMetadataWriteMappings[MetadataColumnNames.IsOptional] = (entity) => entity.IsOptional.ToString();

         CatalogMetadataReadMappings[MetadataColumnNames.CreatedUTC] = (entity, createdUtc) => entity.CreatedUTC = !string.IsNullOrWhiteSpace(createdUtc) ? DateTimeUtil.FromUnixTimestampMilliseconds(long.Parse(createdUtc)) : null;
         CatalogMetadataWriteMappings[MetadataColumnNames.CreatedUTC] = (entity) => entity.CreatedUTC != null ? DateTimeUtil.ToUnixTimestampMilliseconds(entity.CreatedUTC.Value).ToString() : string.Empty;

         CatalogMetadataReadMappings[MetadataColumnNames.SearchLookup] = (entity, searchLookup) => entity.SearchLookup = searchLookup;
         CatalogMetadataWriteMappings[MetadataColumnNames.SearchLookup] = (entity) => entity.SearchLookup;

         // command mappings
         CatalogCommandReadMappings[CommandColumnNames.Id] = (entity, parentId) => entity.Id = Guid.Parse(parentId);
         // Id is the primary key and, selected as cmd_Id, the marker for an unmatched command
         // join.
         CatalogCommandWriteMappings[CommandColumnNames.Id] = (entity) => entity.Id.ToString("D");

         // ParentDirId is nullable: blank reads as null and null writes NULL.
         CatalogCommandReadMappings[CommandColumnNames.ParentDirId] = (entity, parentId) => entity.ParentDirId = !string.IsNullOrWhiteSpace(parentId) ? Guid.Parse(parentId) : null;
         CatalogCommandWriteMappings[CommandColumnNames.ParentDirId] = (entity) => entity.ParentDirId != null ? entity.ParentDirId.Value.ToString("D") : null;

         // A blank EntityType reads as Command; other values are parsed case-insensitively and an
         // unknown name throws.
         CatalogCommandReadMappings[CommandColumnNames.EntityType] = (entity, entityType) => entity.EntityType = string.IsNullOrWhiteSpace(entityType) ? CatalogItemCommandEntityType.Command : (CatalogItemCommandEntityType)Enum.Parse(typeof(CatalogItemCommandEntityType), entityType, true);
         CatalogCommandWriteMappings[CommandColumnNames.EntityType] = (entity) => entity.EntityType.ToString();

         CatalogCommandReadMappings[CommandColumnNames.Name] = (entity, name) => entity.Name = name;
         CatalogCommandWriteMappings[CommandColumnNames.Name] = (entity) => entity.Name;

         // The ContainerId column maps to the ParentItemId property and is the foreign key to
         // DataCatalogEntity.Id.
         CatalogCommandReadMappings[CommandColumnNames.ContainerId] = (entity, parentId) => entity.ParentItemId = Guid.Parse(parentId);
         CatalogCommandWriteMappings[CommandColumnNames.ContainerId] = (entity) => entity.ParentItemId.ToString("D");

         CatalogCommandReadMappings[CommandColumnNames.Target] = (entity, target) => entity.Target = target;
         CatalogCommandWriteMappings[CommandColumnNames.Target] = (entity) => entity.Target;

         // TargetType, CommandType and Action have no blank fallback, so a NULL in any of them
         // makes Enum.Parse throw during the read.
         CatalogCommandReadMappings[CommandColumnNames.TargetType] = (entity, targetType) => entity.TargetType = (CatalogItemCommandTargetType)Enum.Parse(typeof(CatalogItemCommandTargetType), targetType, true);
         CatalogCommandWriteMappings[CommandColumnNames.TargetType] = (entity) => entity.TargetType.ToString();

         CatalogCommandReadMappings[CommandColumnNames.CommandType] = (entity, type) => entity.ItemCommandType = (CatalogItemCommandType)Enum.Parse(typeof(CatalogItemCommandType), type, true);
         CatalogCommandWriteMappings[CommandColumnNames.CommandType] = (entity) => entity.ItemCommandType.ToString();

         // The ExecutedAction constant names the "Action" column of CatalogCommands.
         CatalogCommandReadMappings[CommandColumnNames.ExecutedAction] = (entity, type) => entity.Action = (CatalogItemCommandActionType)Enum.Parse(typeof(CatalogItemCommandActionType), type, true);
         CatalogCommandWriteMappings[CommandColumnNames.ExecutedAction] = (entity) => entity.Action.ToString();

         CatalogCommandReadMappings[CommandColumnNames.Label] = (entity, label) => entity.Label = label;
         CatalogCommandWriteMappings[CommandColumnNames.Label] = (entity) => entity.Label;

         // Holds the XML from SerializeCommandParameters; blank reads as a null dictionary rather
         // than an empty one.
         CatalogCommandReadMappings[CommandColumnNames.ParameterMapping] = (entity, optionsSerialized) => entity.ParameterMapping = DeserializeCommandParameters(optionsSerialized);
         CatalogCommandWriteMappings[CommandColumnNames.ParameterMapping] = (entity) => SerializeCommandParameters(entity?.ParameterMapping);

         // Holds the XML from SerializeCommandOptions; blank reads as null options.
         CatalogCommandReadMappings[CommandColumnNames.Options] = (entity, optionsSerialized) => entity.Options = DeserializeCommandOptions(optionsSerialized);
         CatalogCommandWriteMappings[CommandColumnNames.Options] = (entity) => SerializeCommandOptions(entity?.Options);

         CatalogCommandReadMappings[CommandColumnNames.CreatedUTC] = (entity, createdUtc) => entity.CreatedUTC = !string.IsNullOrWhiteSpace(createdUtc) ? DateTimeUtil.FromUnixTimestampMilliseconds(long.Parse(createdUtc)) : null;
         CatalogCommandWriteMappings[CommandColumnNames.CreatedUTC] = (entity) => entity.CreatedUTC != null ? DateTimeUtil.ToUnixTimestampMilliseconds(entity.CreatedUTC.Value).ToString() : string.Empty;

         CatalogCommandReadMappings[CommandColumnNames.UpdatedUTC] = (entity, updatedUtc) => entity.UpdatedUTC = !string.IsNullOrWhiteSpace(updatedUtc) ? DateTimeUtil.FromUnixTimestampMilliseconds(long.Parse(updatedUtc)) : null;
         CatalogCommandWriteMappings[CommandColumnNames.UpdatedUTC] = (entity) => entity.UpdatedUTC != null ? DateTimeUtil.ToUnixTimestampMilliseconds(entity.UpdatedUTC.Value).ToString() : string.Empty;

         CatalogCommandReadMappings[CommandColumnNames.SearchLookup] = (entity, searchLookup) => entity.SearchLookup = searchLookup;
         CatalogCommandWriteMappings[CommandColumnNames.SearchLookup] = (entity) => entity.SearchLookup;
      }

      #endregion Entity mappings

      // schema definition
      public static void CreateSchema(SQLiteTransaction tx)
      {
         // Creates the base tables and indexes with IF NOT EXISTS, so on an existing database the
         // present tables stay unchanged; it adds no later columns such as Configuration, which
         // come from the migrations. FullPath is UNIQUE, so two entities cannot share a path.
         using (var table = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS DataCatalogEntity (
                        Id NVARCHAR NOT NULL, 
                        ParentId NVARCHAR, 
                        DisplayName NVARCHAR NOT NULL, 
                        Type NVARCHAR NOT NULL, 
                        ResultDetail NVARCHAR, 
                        FullPath NVARCHAR NOT NULL UNIQUE, 
                        Icon NVARCHAR,
                        ProjectPath NVARCHAR,
                        PreviewData NVARCHAR,
                        PreviewType NVARCHAR,
                        AnalysisView_XML NVARCHAR,
                        LongDescription NVARCHAR,
                        ShortDescription NVARCHAR,
                        ParameterNames NVARCHAR,
                        Tags NVARCHAR,
                        CertifiedBy NVARCHAR,
                        Signature NVARCHAR,
                        CertExpiresUTC NVARCHAR,
                        CreatedUTC NVARCHAR,
                        UpdatedUTC NVARCHAR,
                        LastEditedBy NVARCHAR,
                        CreatedBy NVARCHAR,
                        Related NVARCHAR,
                        SearchLookup NVARCHAR,
                        PRIMARY KEY (Id))", tx.Connection, tx))
         {

            table.ExecuteNonQuery();
         }

         // Indexes on the display name, path, parent and search lookup columns; one command runs
         // all four statements.
         using (var table = new SQLiteCommand(@"CREATE INDEX IF NOT EXISTS DataCatalogEntity_DisplayName_Index ON DataCatalogEntity (DisplayName);
                  CREATE INDEX IF NOT EXISTS DataCatalogEntity_FullPath_Index ON DataCatalogEntity (FullPath);
                  CREATE INDEX IF NOT EXISTS DataCatalogEntity_Parent_Index ON DataCatalogEntity (ParentId);
                  CREATE INDEX IF NOT EXISTS DataCatalogEntity_SearchLookup_Index ON DataCatalogEntity (SearchLookup);", tx.Connection, tx))
         {
            table.ExecuteNonQuery();
         }

         // The composite primary key (Name, ContainerId) lets each entity hold a given metadata
         // name only once. The cascade removes metadata together with its entity, which in SQLite
         // takes effect only on connections that have foreign keys enabled.
         using (var table = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS MetadataEntity (
                        Name NVARCHAR NOT NULL,
                        ContainerId NVARCHAR NOT NULL,
                        Description NVARCHAR,
                        DataType NVARCHAR,
                        DataRole NVARCHAR,
                        CreatedUTC NVARCHAR,
                        IsOptional NVARCHAR,
                        SearchLookup NVARCHAR,
                        PRIMARY KEY (Name, ContainerId),
                        FOREIGN KEY (ContainerId) references DataCatalogEntity(Id) ON DELETE CASCADE)", tx.Connection, tx))
         {
            table.ExecuteNonQuery();
         }

         using (var table = new SQLiteCommand(@"CREATE INDEX IF NOT EXISTS MetadataEntity_Container_Index ON MetadataEntity (ContainerId);
                   CREATE INDEX IF NOT EXISTS MetadataEntity_SearchLookup_Index ON MetadataEntity (SearchLookup);", tx.Connection, tx))
         {
            table.ExecuteNonQuery();
         }

         // Keyed by MigrationId, so the INSERT OR REPLACE in ExecuteMigrations overwrites an
         // existing id rather than adding a second row.
         using (var table = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS MigrationHistory (
                        MigrationId NVARCHAR NOT NULL,
                        ProgramVersion NVARCHAR NOT NULL,
                        PRIMARY KEY (MigrationId))", tx.Connection, tx))
         {

            table.ExecuteNonQuery();
         }

      }

      #region Column names
      /// <summary>
      /// These values are the SQL column names, the dictionary keys and the parameter suffixes at
      /// once, so a change here has to match the CREATE TABLE and migration statements.
      /// </summary>
      public static class EntityColumnNames
      {
         public const string Id = "Id";
         public const string ParentId = "ParentId";
         public const string DisplayName = "DisplayName";
         public const string Type = "Type";
         public const string ResultDetail = "ResultDetail";
         public const string FullPath = "FullPath";
         public const string Icon = "Icon";
         public const string ProjectPath = "ProjectPath";
         public const string PreviewData = "PreviewData";
         public const string PreviewType = "PreviewType";
         public const string ParameterNames = "ParameterNames";
         public const string AnalysisView_XML = "AnalysisView_XML";
         public const string LongDescription = "LongDescription";
         public const string ShortDescription = "ShortDescription";
         public const string Tags = "Tags";
         public const string CertifiedBy = "CertifiedBy";
         public const string Signature = "Signature";
         public const string CertExpiresUTC = "CertExpiresUTC";
         public const string CreatedUTC = "CreatedUTC";
         public const string UpdatedUTC = "UpdatedUTC";
         public const string CreatedBy = "CreatedBy";
         public const string LastEditedBy = "LastEditedBy";
         public const string Configuration = "Configuration";
         public const string Related = "Related";
         public const string SearchLookup = "SearchLookup";
         
      }
      /// <summary>
      /// Column names of MetadataEntity; the selectors return them with the meta_ prefix, and
      /// KeyName is the "Name" column.
      /// </summary>
      public static class MetadataColumnNames
      {
         public const string KeyName = "Name";
         public const string ContainerId = "ContainerId";
         public const string Description = "Description";
         public const string DataType = "DataType";
         public const string DataRole = "DataRole";
         public const string IsOptional = "IsOptional";
         public const string CreatedUTC = "CreatedUTC";
         public const string SearchLookup = "SearchLookup";
      }

      /// <summary>
      /// Column names of CatalogCommands; the selectors return them with the cmd_ prefix.
      /// </summary>
      public static class CommandColumnNames
      {
         public const string Id = "Id";
         public const string ParentDirId = "ParentDirId";
         public const string EntityType = "EntityType";
         
         public const string Name = "Name";
         public const string ContainerId = "ContainerId";
         public const string Target = "Target";
         public const string TargetType = "TargetType";
         public const string CommandType = "CommandType";

         public const string ExecutedAction = "Action";
         public const string Label = "Label";
         public const string ParameterMapping = "ParameterMapping";
         public const string Options = "Options";

         public const string CreatedUTC = "CreatedUTC";
         public const string UpdatedUTC = "UpdatedUTC";
         public const string SearchLookup = "SearchLookup";
      }

      /// <summary>
      /// The selectors write "CatalogCommands" directly in their join text rather than using this
      /// constant, so renaming the table means changing both.
      /// </summary>
      public const string CommandsTableName = "CatalogCommands";
      public const string MainTableName = "DataCatalogEntity";
      public const string MetaTableName = "MetadataEntity";

      /// <summary>
      /// Aliases used in the generated SQL; callers' WHERE and ORDER BY fragments refer to them,
      /// e.g. "c.FullPath".
      /// </summary>
      public const string CatalogTableAlias = "c";
      public const string MetaTableAlias = "m";
      public const string CommandTableAlias = "cmd";
      /// <summary>
      /// ReadEntity routes result columns by these prefixes, so no entity column name may start
      /// with either.
      /// </summary>
      public const string MetaPrefix = "meta_";
      public const string CommandPrefix = "cmd_";

      #endregion

      #region Result detail mapping
      /// <summary>
      /// Delegate pair per result type: one turns a result into an XML element, the other rebuilds
      /// the result from the element DeserializeResultDetail found.
      /// </summary>
      private delegate XElement ResultDetailSerializer<in TResult>(TResult result) where TResult : CatalogEntityResult;
      private delegate TResult ResultDetailDeserializer<out TResult>(XElement element) where TResult : CatalogEntityResult;

      /// <summary>
      /// Non-generic base so mappers for different result types can share one array; XmlElementName
      /// is the child element under the &lt;rd&gt; root that identifies the result type.
      /// </summary>
      private abstract class DetailMapperBase
      {
         public string XmlElementName { get; protected set; }
         public abstract XElement Serialize(CatalogEntityResult result);

         public abstract CatalogEntityResult Deserialize(XElement element);
      }

      /// <summary>
      /// Binds one CatalogEntityResult type to its element name and its serializer and
      /// deserializer.
      /// </summary>
      private class DetailMapper<TResult> : DetailMapperBase
         where TResult : CatalogEntityResult
      {
         public DetailMapper(string xmlElementName,
              ResultDetailSerializer<TResult> serializer,
              ResultDetailDeserializer<TResult> deserializer)
         {
            XmlElementName = xmlElementName;
            Serializer = serializer;
            Deserializer = deserializer;
         }

         private ResultDetailSerializer<TResult> Serializer { get; }
         private ResultDetailDeserializer<TResult> Deserializer { get; }

         /// <summary>
         /// Returns null when the result is not a TResult, which tells SerializeResultDetail to try
         /// the next mapper. The is test also accepts subclasses, so a mapper for a derived type
         /// has to come before any mapper for its base type.
         /// </summary>
         public override XElement Serialize(CatalogEntityResult result)
         {
            if (!(result is TResult converted)) return null;
            try
            {
               XElement toSave = Serializer(converted);
               // The element is renamed to XmlElementName whatever the serializer called it, so
               // the read side finds it under that name.
               toSave.Name = XmlElementName;
               return toSave;
            }
            catch (Exception ex)
            {
               // Serializer failures, including an XAttribute built from a null value, are
               // rethrown with the result type in the message and the original as inner exception.
               throw new Exception($"Failed to serialize Catalog Result of type `{typeof(TResult)}`", ex);
            }
         }

         /// <summary>
         /// Deserializer exceptions pass through without wrapping.
         /// </summary>
         public override CatalogEntityResult Deserialize(XElement element)
         {
            return Deserializer(element);
         }
      }

      /// <summary>
      /// Tried in this order both ways: SerializeResultDetail uses the first mapper whose type
      /// matches, DeserializeResultDetail the first whose element name appears under the root. A
      /// database query result with RawQuery "select 1" is stored as &lt;rd&gt;&lt;databaseQuery
      /// body="select 1" /&gt;&lt;/rd&gt;. Attributes such as body, file, path and uri have no null
      /// fallback and XAttribute rejects a null value, so those properties must be set before
      /// saving.
      /// </summary>
      private static readonly DetailMapperBase[] ResultDetailMappers = {
            new DetailMapper<CatalogDatabaseQueryResult>(
              xmlElementName: "databaseQuery",
              serializer: result => new XElement("databaseQuery", new XAttribute("body", result.RawQuery)),
              deserializer: element => new CatalogDatabaseQueryResult
              {
                  RawQuery = element.Attribute("body")?.Value
               }),
            new DetailMapper<CatalogComputedDatasetResult>(
              xmlElementName: "computedDataset",
              serializer: result => new XElement("computedDataset"),
              deserializer: element => new CatalogComputedDatasetResult()
            ), new DetailMapper<CatalogTransformerResult>(
              xmlElementName: "catalogTransformer",
              serializer: result => new XElement("catalogTransformer"),
              deserializer: element => new CatalogTransformerResult()
            ), new DetailMapper<CatalogWorkflowResult>(
              xmlElementName: "catalogWorkflow",
              serializer: result => new XElement("catalogWorkflow"),
              deserializer: element => new CatalogWorkflowResult()
            ),new DetailMapper<CatalogExporterResult>(
              xmlElementName: "catalogExporter",
              serializer: result => new XElement("catalogExporter"),
              deserializer: element => new CatalogExporterResult()
            ), new DetailMapper<CatalogComputedServerFileResult>(
              xmlElementName: "computedServerFile",
              serializer: result => new XElement("computedServerFile"),
              deserializer: element => new CatalogComputedServerFileResult()
            ),new DetailMapper<CatalogStaticDatasetResult>(
              xmlElementName: "staticDataset",
              serializer: result => new XElement("staticDataset", new XAttribute("file", result.ServerFilePath)),
              deserializer: element => new CatalogStaticDatasetResult
              {
                  ServerFilePath = element.Attribute("file")?.Value,
              }),
            new DetailMapper<CatalogStaticServerFileResult>(
              xmlElementName: "staticFile",
              serializer: result => new XElement("staticFile",
                  new XAttribute("file", result.ServerFilePath),
                  new XAttribute("connector", result.ConnectorName ?? string.Empty),
                  new XAttribute("src", result.FileSource)),
              deserializer: element => new CatalogStaticServerFileResult
              {
                  ServerFilePath = element.Attribute("file")?.Value,
                  ConnectorName = element.Attribute("connector")?.Value,
                  FileSource = element.GetXAttributeEnumValue<CatalogStaticServerFileResult.Source>("src",defaultValue: CatalogStaticServerFileResult.Source.Server)
               }),
            new DetailMapper<CatalogFolderResult>(
              xmlElementName: "remoteFolder",
              serializer: result => new XElement("remoteFolder",
                  new XAttribute("path", result.FolderPath),
                  new XAttribute("connector", result.ConnectorName ?? string.Empty),
                  new XAttribute("src", result.FolderSource)),
              deserializer: element => new CatalogFolderResult
              {
                  FolderPath = element.Attribute("path")?.Value,
                  ConnectorName = element.Attribute("connector")?.Value,
                  FolderSource = element.GetXAttributeEnumValue<CatalogFolderResult.Source>("src",defaultValue: CatalogFolderResult.Source.Server)
               }),
            new DetailMapper<CatalogPowerBiAssetResult>(
              xmlElementName: "powerBiAsset",
              serializer: result => new XElement("powerBiAsset",
                  new XAttribute("connector", result.ConnectorName ?? string.Empty),
                  new XAttribute("targetType", result.TargetType),
                  new XAttribute("reportId", result.ReportId ?? string.Empty),
                  new XAttribute("reportName",result.ReportName ?? string.Empty),
                  new XAttribute("dashboardId", result.DashboardId ?? string.Empty),
                  new XAttribute("dashboardName",result.DashboardName ?? string.Empty),
                  new XAttribute("useWorkspace", result.UseWorkspace),
                  new XAttribute("workspaceId",  result.WorkspaceId ?? string.Empty),
                  new XAttribute("workspaceName", result.WorkspaceName ?? string.Empty),
                  new XElement("filters",result.Filters.Select(
                     filter => new XElement("filter",
                        new XAttribute("name", filter.Name ?? string.Empty),
                        new XAttribute("value", filter.Value ?? string.Empty),
                        new XAttribute("multiple", filter.MultipleValues),
                        new XAttribute("separator", filter.Separator??string.Empty)))
                  )),
              deserializer: DeserializePowerBiAssetResult),
            new DetailMapper<CatalogTableauAssetResult>(
              xmlElementName: "tableauAsset",
              serializer: result => new XElement("tableauAsset",
                  new XAttribute("connector", result.ConnectorName ?? string.Empty),                  
                  new XAttribute("projectId", result.ProjectId ?? string.Empty),
                  new XAttribute("projectName",result.ProjectName ?? string.Empty),
                  new XAttribute("workbookId", result.WorkbookId ?? string.Empty),
                  new XAttribute("workbookName", result.WorkbookName ?? string.Empty),
                  new XAttribute("viewId",  result.ViewId ?? string.Empty),
                  new XAttribute("viewName", result.ViewName ?? string.Empty),
                  new XElement("filters",result.Filters.Select(
                     filter => new XElement("filter",
                        new XAttribute("value", filter.Value ?? string.Empty),
                        new XAttribute("name", filter.Name ?? string.Empty),
                        new XAttribute("multiple", filter.MultipleValues),
                        new XAttribute("separator", filter.Separator??string.Empty),
                        new XAttribute("typeHint", filter.TypeHint)))
                  )),
              deserializer: (element) => new CatalogTableauAssetResult
              {
                  ConnectorName = element.Attribute("connector")?.Value,
                  ProjectId = element.Attribute("projectId")?.Value,
                  ProjectName = element.Attribute("projectName")?.Value,
                  WorkbookId = element.Attribute("workbookId")?.Value,
                  WorkbookName = element.Attribute("workbookName")?.Value,
                  ViewId = element.Attribute("viewId")?.Value,
                  ViewName = element.Attribute("viewName")?.Value,
                  Filters = element.Element("filters")?.Elements("filter")
                     .Select(filter => new TableauFilter
                     {
                        Name = filter.Attribute("name")?.Value,
                        Value = filter.Attribute("value")?.Value,
                        MultipleValues = filter.GetXAttributeBoolValue("multiple"),
                        Separator = filter.Attribute("separator")?.Value,
                        TypeHint = filter.GetXAttributeEnumValue("typeHint", TableauFilter.FilterTypeHint.TextOrNumber)
                     }).ToArray() ?? Array.Empty<TableauFilter>()
              }),
            new DetailMapper<CatalogStaticUriResult>(
              xmlElementName: "staticUri",
              serializer: result => new XElement("staticUri", new XAttribute("uri", result.URL)),
              deserializer: element => new CatalogStaticUriResult
              {
                  URL = element.Attribute("uri")?.Value
               }),
            new DetailMapper<CatalogStateResult>(
              xmlElementName: "state",
              serializer: result =>
              {
                  // ValuePath falls back to an empty attribute, so a state result without a path
                  // still serializes.
                  var detailElem = new XElement("state", new XAttribute("ValuePath", result.ValuePath ?? string.Empty));
                  var rulesElem = new XElement("rules");
                  // A null Rules array writes an empty <rules/> element, which the deserializer
                  // below reads as an empty array.
                  foreach (var rule in result.Rules ?? Array.Empty<CatalogStateRule>())
                  {
                     // The predicate enum is written by name, and the deserializer reads it back
                     // with Equals as the default it passes.
                     rulesElem.Add(new XElement("rule",
                        new XAttribute("predicate", rule.Predicate),
                        new XAttribute("value", rule.Value?? string.Empty),
                        new XAttribute("meaningKey", rule.MeaningKey??string.Empty)
                     ));
                  }

                  detailElem.Add(rulesElem);
                  return detailElem;
              },
              deserializer: element =>
                  new CatalogStateResult
                  {
                      ValuePath = element.GetXAttributeValue("ValuePath", allowEmptyStrings: false),
                      Rules = element.Element("rules")?.Elements("rule")
                          .Select(rule =>
                              new CatalogStateRule
                              {
                                  Predicate = rule.GetXAttributeEnumValue<CatalogStatePredicateType>("predicate",defaultValue: CatalogStatePredicateType.Equals),
                                  Value = rule.GetXAttributeValue("value", allowEmptyStrings: false),
                                  MeaningKey = rule.GetXAttributeValue("meaningKey", allowEmptyStrings: false),
                              }).ToArray() ?? Array.Empty<CatalogStateRule>()
                  }),
            new DetailMapper<CatalogMetricResult>(
              xmlElementName: "metric",
              serializer: result =>
              {
                  // Unlike the state mapper, ValuePath has no empty-string fallback here, so a
                  // metric with a null ValuePath cannot be serialized.
                  var detailElem = new XElement("metric", new XAttribute("ValuePath", result.ValuePath));
                  var zoneElem = new XElement("zones");
                  // Only each zone's type is stored.
                  foreach (var zone in result.Zones ?? Array.Empty<CatalogMetricZone>())
                  {
                     zoneElem.Add(new XElement("zone",
                        new XAttribute("type", zone.Type)
                     ));
                  }

                  detailElem.Add(zoneElem);

                  var thresholdsElem = new XElement("thresholds");
                  foreach (var threshold in result.Thresholds ?? Array.Empty<CatalogMetricThreshold>())
                  {
                     // Thresholds are polymorphic, so the type attribute records the subclass for
                     // the deserializer; a Fixed threshold of 10.5 becomes <threshold type="Fixed"
                     // Value="10.5" />.
                     XElement elem = new XElement("threshold");
                     switch (threshold)
                     {
                        case CatalogMetricThreshold.SharedMemory s:
                           elem.Add(new XAttribute("type", "SharedMemory"),
                                    new XAttribute("ValuePath", s.ValuePath));
                           break;
                        case CatalogMetricThreshold.Fixed f:
                           elem.Add(new XAttribute("type", "Fixed"),
                                    new XAttribute("Value", f.Value));
                           break;
                        default:
                           // A new threshold subclass needs a case here and a matching case in the
                           // deserializer below, or saving throws.
                           throw new Exception($"Unsupported Catalog metric threshold type `{threshold.GetType()}`");
                     }

                     thresholdsElem.Add(elem);
                  }

                  detailElem.Add(thresholdsElem);

                  // Added under the default element name "formatting", the name the deserializer
                  // looks up.
                  var formatElem = SerializeMetricFormat(result.Format);
                  detailElem.Add(formatElem);
                  return detailElem;
              },
              deserializer: (XElement element) =>
              {
                  var result = new CatalogMetricResult
                  {
                      ValuePath = element.GetXAttributeValue("ValuePath", allowEmptyStrings: false),
                  };

                  var zones = new List<CatalogMetricZone>();
                  // A missing <zones> element gives an empty array, not null; every child element
                  // is read, whatever its name.
                  foreach (var elem in element.Element("zones")?.Elements() ?? Array.Empty<XElement>())
                  {
                     zones.Add(new CatalogMetricZone { Type = elem.GetXAttributeValue("type", allowEmptyStrings: false) });
                  }
                  result.Zones = zones.ToArray();

                  var thresholds = new List<CatalogMetricThreshold>();
                  // Every child of <thresholds> is read regardless of its element name; the type
                  // attribute alone picks the subclass, and any other value throws.
                  foreach (var elem in element.Element("thresholds")?.Elements() ?? Array.Empty<XElement>())
                  {
                     var type = elem.GetXAttributeValue("type", allowEmptyStrings: false);
                     switch (type)
                     {
                        case "SharedMemory":
                           thresholds.Add(new CatalogMetricThreshold.SharedMemory
                           {
                              ValuePath = elem.GetXAttributeValue("ValuePath", allowEmptyStrings: false),
                           });
                           break;
                        case "Fixed":
                           thresholds.Add(new CatalogMetricThreshold.Fixed
                           {
                              Value = elem.GetXAttributeDecimalValue("Value", defaultValue: decimal.Zero)
                           });
                           break;
                        default:
                           throw new Exception($"Unsupported Catalog metric threshold type `{type}`");
                     }
                  }
                  result.Thresholds = thresholds.ToArray();

                  var formatElem = element.Element("formatting");
                  result.Format = DeserializeMetricFormat(formatElem);

                  return result;
              }),
            new DetailMapper<CatalogComputedUriResult>(
              xmlElementName: "computedUri",
              serializer: result => new XElement("computedUri"),
              deserializer: (element) => new CatalogComputedUriResult()
            ),
         };

      /// <summary>
      /// Rebuilds the format settings from the attributes SerializeMetricFormat writes, with a
      /// default per attribute: no formatting and no scaling, dot decimal separator, 2 decimal
      /// places, comma thousands separator, minus sign for negatives, K, M and B scaling prefixes
      /// and empty custom prefix and postfix.
      /// </summary>
      public static CatalogMetricFormat DeserializeMetricFormat(XElement formatting)
      {
         return new CatalogMetricFormat()
         {
            NoFormatting = formatting.GetXAttributeBoolValue("NoFormatting", defaultValue: true),
            DecimalSeparator = formatting.GetXAttributeEnumValue<DecimalSeparator>("DecimalSeparator",defaultValue: DecimalSeparator.Dot),
            DecimalPlaces = formatting.GetXAttributeIntValue("DecimalPlaces", defaultValue: 2),
            ThousandSeparator = formatting.GetXAttributeEnumValue<ThousandSeparator>("ThousandSeparator",defaultValue: ThousandSeparator.Comma),
            NegativeNumberFormat = formatting.GetXAttributeEnumValue<NegativeNumberFormat>("NegativeNumberFormat",defaultValue: NegativeNumberFormat.Minus),
            NoScaling = formatting.GetXAttributeBoolValue("NoScaling", defaultValue: true),
            ThousandsScalingPrefix = formatting.GetXAttributeValue("ThousandsScalingPrefix", defaultValue: "K"),
            MillionsScalingPrefix = formatting.GetXAttributeValue("MillionsScalingPrefix", defaultValue: "M"),
            BillionsScalingPrefix = formatting.GetXAttributeValue("BillionsScalingPrefix", defaultValue: "B"),
            NumberCustomPrefix = formatting.GetXAttributeValue("NumberCustomPrefix", defaultValue: string.Empty),
            NumberCustomPostfix = formatting.GetXAttributeValue("NumberCustomPostfix", defaultValue: string.Empty),
         };
      }

      /// <summary>
      /// Writes every format setting as an attribute; enums go out by name and booleans as "true"
      /// or "false". The custom prefix and postfix fall back to empty, but the three scaling
      /// prefixes do not, so they must be non-null. elementName only changes the element's name;
      /// DeserializeMetricFormat reads the attributes of whatever element it is given.
      /// </summary>
      public static XElement SerializeMetricFormat(CatalogMetricFormat format, string elementName = "formatting")
      {
         return new XElement(elementName, new[]
         {
            new XAttribute("NoFormatting", format.NoFormatting),
            new XAttribute("DecimalSeparator", format.DecimalSeparator),
            new XAttribute("DecimalPlaces", format.DecimalPlaces),
            new XAttribute("ThousandSeparator", format.ThousandSeparator),
            new XAttribute("NegativeNumberFormat", format.NegativeNumberFormat),
            new XAttribute("NoScaling", format.NoScaling),
            new XAttribute("ThousandsScalingPrefix", format.ThousandsScalingPrefix),
            new XAttribute("MillionsScalingPrefix", format.MillionsScalingPrefix),
            new XAttribute("BillionsScalingPrefix", format.BillionsScalingPrefix),
            new XAttribute("NumberCustomPrefix", format.NumberCustomPrefix ?? string.Empty),
            new XAttribute("NumberCustomPostfix", format.NumberCustomPostfix ?? string.Empty),
         });
      }

      /// <summary>
      /// Wraps the first matching mapper's element in an &lt;rd&gt; root and returns its text; a
      /// null result gives NULL in the column. If no mapper matches, the text is an empty &lt;rd
      /// /&gt; that DeserializeResultDetail rejects on read.
      /// </summary>
      private static string SerializeResultDetail(CatalogEntityResult result)
      {
         if (result == null)
         {
            return null;
         }

         XElement toSave = new XElement("rd");
         foreach (DetailMapperBase map in ResultDetailMappers)
         {
            var mappedElem = map.Serialize(result);
            if (mappedElem == null)
            {
               continue;
            }
            toSave.Add(mappedElem);
            break;
         }

         return toSave.ToString();
      }

      /// <summary>
      /// Parses the stored text and hands the first child matching a mapper's element name to that
      /// mapper; the root's own name is not checked. Blank input gives null, malformed XML throws
      /// from XElement.Parse, and a root with no known child throws with the raw text in the
      /// message.
      /// </summary>
      public static CatalogEntityResult DeserializeResultDetail(string source)
      {
         if (string.IsNullOrWhiteSpace(source))
         {
            return null;
         }

         XElement rawDetail = XElement.Parse(source);
         foreach (DetailMapperBase map in ResultDetailMappers)
         {
            XElement elem = rawDetail.Element(map.XmlElementName);
            if (elem != null)
            {
               return map.Deserialize(elem);
            }
         }
         throw new Exception("Unsupported Catalog result detail `" + source + "`");
      }

      /// <summary>
      /// Reads one filter element; a missing name, value or separator attribute becomes null.
      /// </summary>
      private static PowerBiFilter DeserializePowerBiFilter(XElement filter)
      {
         return new PowerBiFilter
         {
            Name = filter.Attribute("name")?.Value,
            Value = filter.Attribute("value")?.Value,
            MultipleValues = filter.GetXAttributeBoolValue("multiple"),
            Separator = filter.Attribute("separator")?.Value
         };
      }

      /// <summary>
      /// Rebuilds the asset result written by its serializer above; the target type defaults to
      /// Report and a missing &lt;filters&gt; element gives an empty list.
      /// </summary>
      private static CatalogPowerBiAssetResult DeserializePowerBiAssetResult(XElement element)
      {
         return new CatalogPowerBiAssetResult
         {
            ConnectorName = element.Attribute("connector")?.Value,
            TargetType = element.GetXAttributeEnumValue<CatalogPowerBiAssetResult.AssetTargetType>("targetType",defaultValue: CatalogPowerBiAssetResult.AssetTargetType.Report),
            ReportId = element.Attribute("reportId")?.Value,
            ReportName = element.Attribute("reportName")?.Value,
            DashboardId = element.Attribute("dashboardId")?.Value,
            DashboardName = element.Attribute("dashboardName")?.Value,
            UseWorkspace = element.GetXAttributeBoolValue("useWorkspace"),
            WorkspaceId = element.Attribute("workspaceId")?.Value,
            WorkspaceName = element.Attribute("workspaceName")?.Value,
            Filters = element.Element("filters")?.Elements("filter")
                     .Select(DeserializePowerBiFilter).ToList()
                     ?? new List<PowerBiFilter>()
         };
      }
      #endregion Result detail mapping

      #region Command mappings

      /// <summary>
      /// Parses stored query XML, converts it to the current query version with QueryConverter and
      /// loads it into a new Query. Only null is rejected up front; empty or malformed text fails
      /// inside the try, where every exception is rethrown as a new one carrying the original
      /// message.
      /// </summary>
      public static Query ParseAndUpconvertQuery(string rawQuery)
      {
         if (rawQuery is null)
         {
            throw new ArgumentNullException(nameof(rawQuery), "Query can't be null or empty");
         }

         try
         {
            Query query = new Query();
            var queryElem = XElement.Parse(rawQuery);
            // The target version is ContractsUtil.GetQueryVersion() converted to int, so the
            // element Query.Read receives is already in that version.
            queryElem = QueryConverter.Convert(queryElem, Convert.ToInt32(ContractsUtil.GetQueryVersion()), new ());

            query.Read(queryElem);
            return query;
         }
         catch (Exception ex)
         {
            throw new Exception("Failed parsing Query item: " + ex.Message);
         }
      }

      /// <summary>
      /// Writes the options as a &lt;co&gt; root with one child named after the options type:
      /// "column" with prompt, autorun and separator, or "row" or "item" with prompt and autorun.
      /// Column options with prompting on, reload off and separator ";" give &lt;co&gt;&lt;column
      /// prompt="true" autorun="false" separator=";" /&gt;&lt;/co&gt;. Null options give NULL; any
      /// other options type throws ArgumentOutOfRangeException.
      /// </summary>
      private static string SerializeCommandOptions(CatalogItemCommandOptionsBase options)
      {
         if (options == null)
         {
            return null;
         }

         XElement el = new XElement("co");

         switch (options)
         {
            case CatalogItemColumnCommandOptions columnOptions:
               el.Add(new XElement("column",
                  new XAttribute("prompt", columnOptions.AlwaysPromptForParameters),
                  new XAttribute("autorun", columnOptions.ReloadOnCompletion),
                  new XAttribute("separator", columnOptions.ColumnValueSeparator ?? string.Empty)
                  ));
               break;
            case CatalogItemRowCommandOptions rowOptions:
               el.Add(new XElement("row",
                  new XAttribute("prompt", rowOptions.AlwaysPromptForParameters),
                  new XAttribute("autorun", rowOptions.ReloadOnCompletion)
                  ));
               break;
            case CatalogItemGeneralCommandOptions generalOptions:
               el.Add(new XElement("item",
                     new XAttribute("autorun", generalOptions.ReloadOnCompletion),
                     new XAttribute("prompt", generalOptions.AlwaysPromptForParameters)
                  )
                  );
               break;
            default:
               throw new ArgumentOutOfRangeException(nameof(options));
         }

         return el.ToString();
      }

      /// <summary>
      /// Reads the &lt;co&gt; text back, checking for column, then row, then item, so if several
      /// children are present the earlier one in that order wins. Missing boolean attributes
      /// default to false and a missing column separator to ",". Blank input gives null; a root
      /// with none of the three children throws.
      /// </summary>
      private static CatalogItemCommandOptionsBase DeserializeCommandOptions(string optionsSerialized)
      {
         if (string.IsNullOrWhiteSpace(optionsSerialized))
         {
            return null;
         }

         var root = XElement.Parse(optionsSerialized);
         var colEl = root.Element("column");
         var rowEl = root.Element("row");
         var itmEl = root.Element("item");

         if (colEl != null)
         {
            return new CatalogItemColumnCommandOptions
            {
               AlwaysPromptForParameters = colEl.GetXAttributeBoolValue("prompt", false),
               ColumnValueSeparator = colEl.GetXAttributeValue("separator", ","),
               ReloadOnCompletion = colEl.GetXAttributeBoolValue("autorun", false),
            };
         }

         if (rowEl != null)
         {
            return new CatalogItemRowCommandOptions
            {
               AlwaysPromptForParameters = rowEl.GetXAttributeBoolValue("prompt", false),
               ReloadOnCompletion = rowEl.GetXAttributeBoolValue("autorun", false)
            };
         }

         if (itmEl != null)
         {
            return new CatalogItemGeneralCommandOptions
            {
               AlwaysPromptForParameters = itmEl.GetXAttributeBoolValue("prompt", false),
               ReloadOnCompletion = itmEl.GetXAttributeBoolValue("autorun", false)
            };
         }

         throw new Exception("Unsupported Catalog command options `" + optionsSerialized + "`");
      }

      /// <summary>
      /// Rebuilds the dictionary from every child element of the root, whatever its name, keyed by
      /// the param attribute, with Column as the default source. Two children with the same param
      /// make Dictionary.Add throw. Blank input gives null, while the text of an empty dictionary,
      /// &lt;parameters /&gt;, gives an empty one.
      /// </summary>
      private static Dictionary<string, CatalogItemCommandParameterMapping> DeserializeCommandParameters(string optionsSerialized)
      {
         if (string.IsNullOrWhiteSpace(optionsSerialized))
         {
            return null;
         }

         var root = XElement.Parse(optionsSerialized);

         var result = new Dictionary<string, CatalogItemCommandParameterMapping>();
         foreach (var param in root.Elements())
         {
            var name = param.GetXAttributeValue("param", allowEmptyStrings: false);
            var value = param.GetXAttributeValue("value", allowEmptyStrings: false);
            var source = param.GetXAttributeEnumValue("source", CatalogItemCommandParameterSource.Column);

            result.Add(name, new CatalogItemCommandParameterMapping
            {
               Value = value,
               Source = source
            });
         }

         return result;
      }

      private static string SerializeCommandParameters(Dictionary<string, CatalogItemCommandParameterMapping> entityParameterMapping)
      {
         if (entityParameterMapping == null)
         {
            return null;
         }

         XElement el = new XElement("parameters");
         foreach (var param in entityParameterMapping)
         {
            el.Add(new XElement("parameter",
               new XAttribute("param", param.Key),
               new XAttribute("value", param.Value?.Value ?? string.Empty),
               new XAttribute("source", param.Value?.Source ?? CatalogItemCommandParameterSource.Column)));
         }
         return el.ToString();
      }
      #endregion
   }
}
