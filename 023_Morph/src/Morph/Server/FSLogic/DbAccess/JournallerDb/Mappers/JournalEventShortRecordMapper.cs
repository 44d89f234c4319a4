/*
 * Turns one row of a journal-event query result into a JournalEventFullRecord by reading columns
 * by name. Map builds metadata, initiator and source sections from required columns. It adds
 * optional space, project, run-result and worker sections, each present only when its marker
 * column is not NULL. The explicit interface members expose Map as an F# function, along with
 * column name and column list fields.
 */
using System;
using System.Data.Common;
using App.Connectors;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;

/// <summary>
/// An implementation of <see cref="IJournallerEventsMapper{T1}"/> interface
/// to extract journal events from Journaller's database
/// and convert these events into <see cref="JournalEventFullRecord"/> records.
/// </summary>
[Serializable]
public class JournalEventShortRecordMapper:IJournallerEventsMapper<JournalEventFullRecord>
{
    /// <summary>
    /// Each read builds a new mapper, so values put in columnNames or columnList on one instance
    /// are not seen through another.
    /// </summary>
    public static JournalEventShortRecordMapper Instance {
        get { return new JournalEventShortRecordMapper(); }
    }
    
    /// <summary>
    /// Expects the reader to be positioned on a row. Every column read by name must exist in the
    /// result set, or GetOrdinal throws.
    /// </summary>
    public JournalEventFullRecord Map(DbDataReader dataReader) {
        var ordinal = dataReader.GetOrdinal("space_name");
        // A NULL space becomes a null FSharpOption, which F# code sees as None.
        var space  = dataReader.IsDBNull(ordinal) ?
            null : Microsoft.FSharp.Core.FSharpOption<string>.Some(dataReader.GetString(ordinal));
        // load data
        var jEvent = new EventMetadataSection(
            id: dataReader.GetInt64(dataReader.GetOrdinal("id")),
            name: dataReader.GetString(dataReader.GetOrdinal("event_name")),
            category: dataReader.GetString(dataReader.GetOrdinal("event_category")),
            version: dataReader.GetInt32(dataReader.GetOrdinal("event_schema_version")),
            timestamp: dataReader.GetDateTime(dataReader.GetOrdinal("timestamp"))
        );
        // Initiator type, subtype and detail are read without a NULL check, so a NULL in any of
        // them makes GetString throw rather than give an empty value.
        var initType    = dataReader.GetString(dataReader.GetOrdinal("initiator_type"));
        var initSubtype = dataReader.GetString(dataReader.GetOrdinal("initiator_subtype"));
        var initDetail  = dataReader.GetString(dataReader.GetOrdinal("initiator_detail"));
        ordinal  = dataReader.GetOrdinal("initiator_ip_addr");
        // Address and role are the only optional initiator fields; the other four must be
        // non-NULL.
        var initAddr    = dataReader.IsDBNull(ordinal) ?
            null : Microsoft.FSharp.Core.FSharpOption<string>.Some(dataReader.GetString(ordinal));
        var initAuth    = dataReader.GetString(dataReader.GetOrdinal("authentication_type"));
        ordinal = dataReader.GetOrdinal("user_role");
        var initRole    = dataReader.IsDBNull(ordinal) ?
            null : Microsoft.FSharp.Core.FSharpOption<string>.Some(dataReader.GetString(ordinal));
        var initiator = new SerializedInitiatorContextSection(
            type: initType,subtype: initSubtype,
            detail: initDetail,address: initAddr,
            authentication: initAuth,userRole: initRole);
        var source = new SerializedEventSourceSection(
            type: dataReader.GetString(dataReader.GetOrdinal("source_type")),
            detail: dataReader.GetString(dataReader.GetOrdinal("source_detail"))
        );
        // project_path acts as a presence marker: when it is NULL the helper is not called and
        // Project is None.
        ordinal = dataReader.GetOrdinal("project_path");
        var project = dataReader.IsDBNull(ordinal) ? null : 
            Microsoft.FSharp.Core.FSharpOption<ProjectDetailsSection>.Some(
                JournalEventsHelper.ReadProjectDetailsSection(dataReader, null));
        // The scope column likewise decides whether a run-session-finished result is read from the
        // same row.
        ordinal = dataReader.GetOrdinal("scope");
        var result = dataReader.IsDBNull(ordinal) ? null :
            Microsoft.FSharp.Core.FSharpOption<RunSessionFinishedEventPayloadSection>.Some(
            JournalEventsHelper.ReadRunSessionFinishedEventPayloadSection(dataReader, null)
            );
        // A NULL worker_guid skips reading the worker section, so a row without a worker yields
        // Worker = None.
        ordinal = dataReader.GetOrdinal("worker_guid");
        var worker = dataReader.IsDBNull(ordinal) ? null : 
            Microsoft.FSharp.Core.FSharpOption<WorkerDetailsSection>.Some(
                JournalEventsHelper.ReadWorkerDetailsSection(dataReader, null)
            );
        // The record mixes plain sections with option-wrapped ones. Consumers must test Space,
        // Project, ScopeResult and Worker before use.
        return new JournalEventFullRecord(
            Space: space,
            EventMetadata: jEvent,
            InitiatorContext: initiator,
            Source: source,
            Project: project,
            ScopeResult: result,
            Worker: worker
        );
    }
    /// <summary>
    /// Stores the column names in the underlying data reader
    /// expected by this mapper.
    /// </summary>
    internal string[] columnNames;
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    string[] IJournallerEventsMapper<JournalEventFullRecord>.ColumnNames => columnNames;
    /// <summary>
    /// Stores the string with columns names to use within SELECT queries.
    /// </summary>
    internal string columnList;
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    string IJournallerEventsMapper<JournalEventFullRecord>.ColumnList => columnList;
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    Microsoft.FSharp.Core.FSharpFunc<DbDataReader, JournalEventFullRecord>
        IJournallerEventsMapper<JournalEventFullRecord>.Map =>
        Microsoft.FSharp.Core.FSharpFunc<DbDataReader, JournalEventFullRecord>.FromConverter(Map);
}
