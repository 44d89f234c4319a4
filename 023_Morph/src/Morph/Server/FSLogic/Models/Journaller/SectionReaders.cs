using System;
using System.Data.Common;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Journaller
{
    /// <summary>
    /// Reads the optional sections of a journal record from the current row of a reader holding
    /// the journal table's columns. The mappers call them only when the section's key column
    /// (project_path, scope, worker_guid) is not NULL.
    /// </summary>
    public static class SectionReaders
    {
        private static FSharpOption<string> optionalString(DbDataReader reader, string columnName)
        {
            var ordinal = reader.GetOrdinal(columnName);
            return reader.IsDBNull(ordinal) ? null : FSharpOption<string>.Some(reader.GetString(ordinal));
        }

        private static T required<T>(DbDataReader reader, string columnName, Func<int, T> read) =>
            read(reader.GetOrdinal(columnName));

        public static ProjectDetailsSection ReadProjectDetailsSection(DbDataReader reader, Unit unitVar)
        {
            var timestampOrdinal = reader.GetOrdinal("project_last_edited_timestamp");
            return new ProjectDetailsSection(
                required(reader, "project_path", reader.GetString),
                reader.IsDBNull(timestampOrdinal) ? null : FSharpOption<DateTime>.Some(reader.GetDateTime(timestampOrdinal)));
        }

        public static RunSessionFinishedEventPayloadSection ReadRunSessionFinishedEventPayloadSection(DbDataReader reader, Unit unitVar) =>
            new RunSessionFinishedEventPayloadSection(
                required(reader, "scope", reader.GetString),
                optionalString(reader, "recent_statuses_xml"),
                required(reader, "result", reader.GetString),
                optionalString(reader, "result_detail_xml"),
                optionalString(reader, "parameters_xml"),
                required(reader, "errors_count", reader.GetInt32),
                required(reader, "warnings_count", reader.GetInt32),
                required(reader, "elapsed_milliseconds", reader.GetInt64),
                optionalString(reader, "warnings_xml"),
                required(reader, "start_timestamp", reader.GetDateTime));

        public static WorkerDetailsSection ReadWorkerDetailsSection(DbDataReader reader, Unit unitVar) =>
            new WorkerDetailsSection(
                Guid.Parse(required(reader, "worker_guid", reader.GetString)),
                optionalString(reader, "worker_label") is { } label ? label.Value : "");
    }
}
