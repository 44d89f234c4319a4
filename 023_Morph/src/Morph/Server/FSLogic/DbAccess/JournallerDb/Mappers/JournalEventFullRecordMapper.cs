/*
 * Converts journal event records between database rows and JournalEventFullRecord values, and
 * defines the events table layout both directions rely on. GetEventsTableColumns gives the schema
 * as ordered name/type pairs for a given SQL dialect. Each mapper instance derives its column
 * names and its bracketed column list from that schema once, using the SQLite dialect. Map reads
 * one reader row into a record, and builds an optional section only when that section's key column
 * is not NULL. MapToParameters goes the other way: it adds one parameter per column in the same
 * order as the schema array, so the schema, the reader code and the parameter code must change
 * together.
 */
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Database.SqlDialects;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Journaller;
using Newtonsoft.Json;
using System;
using System.Data.Common;
using System.Linq;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers
{
    using IJournalEventFullRecordMapper = IJournallerEventsMapper<JournalEventFullRecord>;

    /// <summary>
    /// Mapping a data reader to a <see cref="JournalEventFullRecord"/>.
    /// </summary>
    [Serializable]
    public partial class JournalEventFullRecordMapper : IJournalEventFullRecordMapper
    {
        /// <summary>
        /// Built once per instance when it is constructed. Only the names are taken, and they are
        /// literal strings, so the dialect used to build the schema doesn't affect them.
        /// </summary>
        internal string[] ColumnNameArray = GetEventsTableColumnNames();

        /// <summary>
        /// Each name is wrapped in square brackets and joined with ", ", giving text such as
        /// "[space_name], [id], [event_name], ..." in schema order.
        /// </summary>
        internal string ColumnListText = GetEventsTableColumns(new SQLiteDialect())
                .Select(x => $"[{x.Item1}]")
                .StringJoin(", ");


        public string[] ColumnNames => ColumnNameArray;

        public string ColumnList => ColumnListText;


        /// <summary>
        /// The explicit interface members return the same fields as the public properties, so
        /// callers see identical values through either route.
        /// </summary>
        string[] IJournalEventFullRecordMapper.ColumnNames => ColumnNameArray;


        string IJournalEventFullRecordMapper.ColumnList => ColumnListText;


        /// <summary>
        /// Wraps the instance Map method as an F# function for F# callers. Each read of this
        /// property creates a new wrapper around the same instance.
        /// </summary>
        FSharpFunc<DbDataReader, JournalEventFullRecord> IJournalEventFullRecordMapper.Map =>
            FSharpFunc<DbDataReader, JournalEventFullRecord>.FromConverter(dataReader => Map(dataReader));


        /// <summary>
        /// Expects the reader to be positioned on a row. Columns are found by name through
        /// GetOrdinal, so the SELECT order doesn't matter, but every named column must be present.
        /// Non-optional columns read with GetString, GetInt64 and similar methods throw if the
        /// value is DBNull.
        /// </summary>
        public JournalEventFullRecord Map(DbDataReader dataReader)
        {

            // Turns a nullable text column into an F# option: DBNull becomes null, which is how F#
            // represents None, and any other value becomes Some of the string.
            var nullableValFor = new Func<string, FSharpOption<string>>(columnName =>
            {
                var columnOrdinal = dataReader.GetOrdinal(columnName);
                var value = dataReader.IsDBNull(columnOrdinal)
                    ? null
                    : FSharpOption<string>.Some(dataReader.GetString(columnOrdinal));
                return value;
            });

            var spaceName = nullableValFor("space_name");

            // All five metadata columns are treated as required: id as a 64-bit integer, the
            // schema version as a 32-bit integer, and the timestamp as a DateTime.
            var metadataSection = new EventMetadataSection
            (
                    dataReader.GetInt64(dataReader.GetOrdinal("id")),
                    dataReader.GetString(dataReader.GetOrdinal("event_name")),
                    dataReader.GetString(dataReader.GetOrdinal("event_category")),
                    dataReader.GetInt32(dataReader.GetOrdinal("event_schema_version")),
                    dataReader.GetDateTime(dataReader.GetOrdinal("timestamp"))
            );

            var initiatorType = dataReader.GetString(dataReader.GetOrdinal("initiator_type"));
            var initiatorSubType = dataReader.GetString(dataReader.GetOrdinal("initiator_subtype"));
            var initiatorDetail = dataReader.GetString(dataReader.GetOrdinal("initiator_detail"));
            // The IP address and user role are the only initiator fields allowed to be NULL. The
            // other four are read directly and must hold values.
            var initiatorIpAddr = nullableValFor("initiator_ip_addr");
            var authenticationType = dataReader.GetString(dataReader.GetOrdinal("authentication_type"));
            var initiatorUserRole = nullableValFor("user_role");

            var serializedInitiatorContextSection = new SerializedInitiatorContextSection(initiatorType,
                initiatorSubType, initiatorDetail, initiatorIpAddr, authenticationType, initiatorUserRole);

            var sourceType = dataReader.GetString(dataReader.GetOrdinal("source_type"));
            var sourceDetail = dataReader.GetString(dataReader.GetOrdinal("source_detail"));

            var serializedEventSourceSection =
                new SerializedEventSourceSection(sourceType, sourceDetail);


            // Only project_path decides whether the project section exists. When it is not NULL,
            // SectionReaders reads the rest of the section from the same row.
            var projectDetailsSection = dataReader.IsDBNull(dataReader.GetOrdinal("project_path"))
                ? null
                : FSharpOption<ProjectDetailsSection>.Some(SectionReaders.ReadProjectDetailsSection(dataReader, null));

            // Only scope decides whether the run-session-finished payload exists. A row without a
            // scope gets None for the whole payload, even if other payload columns hold values.
            var runSessionFinishedEventPayloadSection = dataReader.IsDBNull(dataReader.GetOrdinal("scope"))
                ? null
                : FSharpOption<RunSessionFinishedEventPayloadSection>.Some(SectionReaders.ReadRunSessionFinishedEventPayloadSection(dataReader, null));

            // Only worker_guid decides whether the worker section exists.
            var workerDetailsSection = dataReader.IsDBNull(dataReader.GetOrdinal("worker_guid"))
                ? null
                : FSharpOption<WorkerDetailsSection>.Some(SectionReaders.ReadWorkerDetailsSection(dataReader, null));

            var journalEventFullRecord = new JournalEventFullRecord(spaceName: spaceName,
                metadataSection: metadataSection,
                serializedInitiatorContextSection: serializedInitiatorContextSection,
                serializedEventSourceSection: serializedEventSourceSection,
                projectDetailsSection: projectDetailsSection,
                runSessionFinishedEventPayloadSection: runSessionFinishedEventPayloadSection,
                workerDetailsSection: workerDetailsSection);

            return journalEventFullRecord;
        }


        /// <summary>
        /// Returns a new mapper on every access, not a shared one, so each call rebuilds the column
        /// name array and the column list text.
        /// </summary>
        public static JournalEventFullRecordMapper Instance => new JournalEventFullRecordMapper();


        /// <summary>
        /// Get a list of key value pairs representing the journal events table schema.
        /// </summary>
        public static Tuple<string, string>[] GetEventsTableColumns(SqlDialectBase dialect)
        {
            // SQLite does not allow us to specify physical offset ordering.
            // (SqlDialect, the SQL Server dialect, is named by its type name: it is not built here.)
            var clusteredIndexDeclarationClause = dialect.GetType().Name == "SqlDialect" ? "PRIMARY KEY CLUSTERED" :
                dialect is SQLiteDialect ? "PRIMARY KEY NOT NULL" : "PRIMARY KEY";


            // On SQLite the id column becomes "INTEGER PRIMARY KEY NOT NULL". In SQLite, an
            // INTEGER PRIMARY KEY column is an alias for the rowid. Other dialects get their
            // BIGINT type followed by the key clause chosen above.
            var bigintType = dialect is SQLiteDialect ? "INTEGER" : dialect.GetExtendedColumnType(DbColumnTypeExtended.BIGINT);
            // This array's order is the table's column order. ColumnNames, ColumnList and the
            // sequence of parameters in MapToParameters all follow it. Only id carries a key
            // clause, and the column lengths here bound what the table accepts.
            var columns = new[]
            {
                    new Tuple<string,string>("space_name",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 50)),
                    // makeshift clustered index using monotonically increasing integers to add data to the bottom of the B-tree.
                    new Tuple<string,string>("id", bigintType + " " + clusteredIndexDeclarationClause),
                    new Tuple<string,string>("event_name",dialect.GetExtendedColumnType(DbColumnTypeExtended.NVARCHAR, charMaxLength: 100)),
                    new Tuple<string,string>("event_category",dialect.GetExtendedColumnType(DbColumnTypeExtended.NVARCHAR, charMaxLength: 30)),
                    new Tuple<string,string>("event_schema_version",dialect.GetExtendedColumnType(DbColumnTypeExtended.INT)),
                    new Tuple<string,string>("timestamp",dialect.GetExtendedColumnType(DbColumnTypeExtended.DATETIME)),
                    new Tuple<string,string>("initiator_type",dialect.GetExtendedColumnType(DbColumnTypeExtended.NVARCHAR, charMaxLength: 20)),
                    new Tuple<string,string>("initiator_subtype",dialect.GetExtendedColumnType(DbColumnTypeExtended.NVARCHAR, charMaxLength: 200)),
                    new Tuple<string,string>("initiator_detail",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 200)),
                    new Tuple<string,string>("initiator_ip_addr",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 45)),
                    new Tuple<string,string>("authentication_type",dialect.GetExtendedColumnType(DbColumnTypeExtended.NVARCHAR, charMaxLength: 20)),
                    new Tuple<string,string>("user_role",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 20)),
                    new Tuple<string,string>("source_type",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 20)),
                    new Tuple<string,string>("source_detail",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 260)),
                    new Tuple<string,string>("project_path",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 260)),
                    new Tuple<string,string>("project_last_edited_timestamp",dialect.GetExtendedColumnType(DbColumnTypeExtended.DATETIME)),
                    new Tuple<string,string>("scope",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 20)),
                    new Tuple<string,string>("recent_statuses_xml",dialect.GetExtendedColumnType(DbColumnTypeExtended.NTEXT)),
                    new Tuple<string,string>("result",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 20)),
                    new Tuple<string,string>("result_detail_xml",dialect.GetExtendedColumnType(DbColumnTypeExtended.NTEXT)),
                    new Tuple<string,string>("parameters_xml",dialect.GetExtendedColumnType(DbColumnTypeExtended.NTEXT)),
                    new Tuple<string,string>("errors_count",dialect.GetExtendedColumnType(DbColumnTypeExtended.INT)),
                    new Tuple<string,string>("warnings_count",dialect.GetExtendedColumnType(DbColumnTypeExtended.INT)),
                    new Tuple<string,string>("elapsed_milliseconds",dialect.GetExtendedColumnType(DbColumnTypeExtended.BIGINT)),
                    new Tuple<string,string>("warnings_xml",dialect.GetExtendedColumnType(DbColumnTypeExtended.NTEXT)),
                    new Tuple<string,string>("start_timestamp",dialect.GetExtendedColumnType(DbColumnTypeExtended.DATETIME)),
                    new Tuple<string,string>("worker_guid",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 36)),
                    new Tuple<string,string>("worker_label",dialect.GetExtendedColumnType(DbColumnTypeExtended.VARCHAR, charMaxLength: 50))
                };
            return columns;
        }

        /// <summary>
        /// Builds the schema with the SQLite dialect only to extract names. The dialect changes the
        /// column types, never the names.
        /// </summary>
        public static string[] GetEventsTableColumnNames()
        {
            var columnNamesIntoArray = GetEventsTableColumns(new SQLiteDialect())
                                        .Select(x => x.Item1).ToArray();
            return columnNamesIntoArray;
        }


        /// <summary>
        /// Truncate the fractional seconds of a datetime value.
        /// <para><u>For example,</u> will truncate a value like <c>1/26/2021 3:41:51.2344848</c> into <c>1/26/2021 3:41:51</c>.</para>
        /// </summary>
        public static DateTime TruncateFractionalSeconds(DateTime dt)
        {
            // Ticks % TicksPerSecond is the part below one second, and subtracting it leaves a
            // whole second. For 3:41:51.2344848, the remainder is 2,344,848 ticks, with 10,000,000
            // ticks per second, so the result is 3:41:51.0000000. AddTicks keeps the DateTime's
            // Kind.
            return dt.AddTicks(-(dt.Ticks % TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Adds 28 parameters to the builder in schema order, one per column from space_name to
        /// worker_label. Optional values go through the AddOptional* helpers, and required strings
        /// are sized to their own length.
        /// </summary>
        public static void MapToParameters(ParametersBuilder builder, JournalEventFullRecord record)
        {
            // The whole mapping sits in one try block. Any failure, such as a required string
            // being null so that .Length throws, is rethrown with the record attached as JSON.
            try
            {
                // spaceName
                builder.AddOptionalStringParameter(record.spaceName);

                // Metadata section
                var metadataSection = record.metadataSection;
                builder.addParameter(System.Data.DbType.Int64, metadataSection.id);
                // The size passed is the actual string length, not the column's maximum. For
                // example, a 12-character event name gets size 12.
                builder.addParameterWithSize(System.Data.DbType.String, metadataSection.eventName, metadataSection.eventName.Length);
                builder.addParameterWithSize(System.Data.DbType.String, metadataSection.eventCategory, metadataSection.eventCategory.Length);
                builder.addParameter(System.Data.DbType.Int32, metadataSection.eventSchemaVersion);
                // Stored timestamps are cut to whole seconds, so a record read back through Map
                // can differ from the one written by the fractional part.
                builder.addParameter(System.Data.DbType.DateTime, TruncateFractionalSeconds(metadataSection.timestamp));


                // Initiator Context Section 
                var serializedInitiatorContextSection = record.serializedInitiatorContextSection;
                builder.addParameterWithSize(System.Data.DbType.String, serializedInitiatorContextSection.initiatorType, serializedInitiatorContextSection.initiatorType.Length);
                builder.addParameterWithSize(System.Data.DbType.String, serializedInitiatorContextSection.initiatorSubtype, serializedInitiatorContextSection.initiatorSubtype.Length);
                builder.addParameterWithSize(System.Data.DbType.String, serializedInitiatorContextSection.initiatorDetail, serializedInitiatorContextSection.initiatorDetail.Length);
                // The IP address is passed as an option, matching the nullable column that Map
                // reads back with nullableValFor.
                builder.AddOptionalStringParameter(serializedInitiatorContextSection.initiatorIp);
                builder.addParameterWithSize(System.Data.DbType.String,
                    serializedInitiatorContextSection.authenticationType, serializedInitiatorContextSection.authenticationType.Length);
                builder.AddOptionalStringParameter(serializedInitiatorContextSection.authenticationUserRole);


                // Event Source section
                var serializedEventSourceSection = record.serializedEventSourceSection;
                // Both source fields are required. A null in either one makes .Length throw and
                // leads to the wrapped exception below.
                builder.addParameterWithSize(System.Data.DbType.String,
                    serializedEventSourceSection.sourceType, serializedEventSourceSection.sourceType.Length);
                builder.addParameterWithSize(System.Data.DbType.String,
                    serializedEventSourceSection.sourceDetail, serializedEventSourceSection.sourceDetail.Length);




                // Project details section
                var projectDetailsSection = record.projectDetailsSection?.Value;
                // An absent section has a null option, so ?.Value gives null. Both project columns
                // then receive None, which leaves project_path NULL, and Map uses exactly that to
                // skip the section on read.
                builder.AddOptionalStringParameter(projectDetailsSection == null ? null :
                    FSharpOption<string>.Some(projectDetailsSection.projectPath));
                // Null when there is no project section, and then None is passed. Otherwise the
                // edit timestamp is truncated to whole seconds, like the other stored times.
                var projectLastEditedTimestamp = projectDetailsSection?.projectLastEditedTimestamp;
                builder.AddOptionalDateTimeParameter(projectLastEditedTimestamp == null ? null :
                    FSharpOption<DateTime>.Some(TruncateFractionalSeconds(projectLastEditedTimestamp.Value)));


                // RunSessionFinished
                var runSessionFinishedEventPayloadSection = record.runSessionFinishedEventPayloadSection?.Value;
                // Without a payload, every run-session column gets None. With one, scope and
                // result are wrapped in Some, while the XML fields are already options and are
                // passed through as they are, so they can stay None inside a present payload.
                builder.AddOptionalStringParameter(runSessionFinishedEventPayloadSection == null ? null :
                    FSharpOption<string>.Some(runSessionFinishedEventPayloadSection.scope));
                builder.AddOptionalStringParameter(runSessionFinishedEventPayloadSection?.recentStatusesXml);
                builder.AddOptionalStringParameter(runSessionFinishedEventPayloadSection == null ? null :
                    FSharpOption<string>.Some(runSessionFinishedEventPayloadSection.result));
                builder.AddOptionalStringParameter(runSessionFinishedEventPayloadSection?.resultDetailXml);
                builder.AddOptionalStringParameter(runSessionFinishedEventPayloadSection?.parametersXml);

                // The counts and the elapsed time are wrapped only when the payload exists. A
                // present payload with zero errors still writes 0, not NULL.
                builder.AddOptionalIntParameter(runSessionFinishedEventPayloadSection == null ? null :
                    FSharpOption<int>.Some(runSessionFinishedEventPayloadSection.errorsCount));
                builder.AddOptionalIntParameter(runSessionFinishedEventPayloadSection == null ? null :
                    FSharpOption<int>.Some(runSessionFinishedEventPayloadSection.warningsCount));
                builder.AddOptionalInt64Parameter(runSessionFinishedEventPayloadSection == null ? null :
                    FSharpOption<long>.Some(runSessionFinishedEventPayloadSection.elapsedMilsecs));
                builder.AddOptionalStringParameter(runSessionFinishedEventPayloadSection?.warningsXml);

                // The start timestamp is truncated like the other timestamps. It is written only
                // when the payload exists.
                builder.AddOptionalDateTimeParameter(runSessionFinishedEventPayloadSection == null ? null :
                    FSharpOption<DateTime>.Some(TruncateFractionalSeconds(runSessionFinishedEventPayloadSection.startTimestamp)));



                // Worker details section
                var workerDetailsSection = record.workerDetailsSection?.Value;
                // The worker id is stored as its ToString text in worker_guid. That column is the
                // one Map checks to decide whether a worker section exists.
                builder.AddOptionalStringParameter(workerDetailsSection == null ? null : FSharpOption<string>.Some(workerDetailsSection.workerGuid.ToString())
                    );
                builder.AddOptionalStringParameter(workerDetailsSection == null ? null :
                    FSharpOption<string>.Some(workerDetailsSection.workerLabel));
            }
            catch (Exception ex)
            {
                // The record is serialized to JSON so the message shows which event failed, and
                // the original exception is kept as the inner exception. If serializing the record
                // also throws, that exception escapes instead.
                var asJSON = JsonConvert.SerializeObject(record);
                throw new Exception($"An exception occurred while mapping to DB parameters the following event record: {asJSON}", ex);
            }

            return;
        }
    }
}
