using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Conditions;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Reperesentation of events journal events
/// Writing access
/// </summary>
public interface IJournallerEventsRepository
{
    /// <summary>
    /// Tries to add multiple events within a single database transaction
    /// </summary>
    Task<UnitResult<JournalDbCommandError>> AddEventsAsync(CancellationToken cancellationToken, JournalEventFullRecord[] laterEvents);

    /// <summary>
    /// Attempts to delete event by id
    /// </summary>
    Task<UnitResult<JournalDbCommandError>> DeleteEventByIdAsync(CancellationToken cancellationToken, long eventId);
    /// <summary>
    /// Attempts to get event by id
    /// </summary>
    Task<FSharpOption<T>> GetEventByIdAsync<T>(CancellationToken cancellationToken, IJournallerEventsMapper<T> mapper, long eventId);
    /// <summary>
    /// Reads one page of the events that match the filter (the journal's read side)
    /// </summary>
    Task<T[]> GetEventsAsync<T>(CancellationToken cancellationToken, IJournallerEventsMapper<T> mapper, IJournallerEventsFilter filter, JournalPaging paging);
}

/// <summary>
/// Builds SQL request to read from the journal
/// <para>we assume that events will grow in number, so there are no functions in filtering logic</para>
/// </summary>
public interface IJournallerEventsFilter
{
    /// <summary>
    /// Returns a condition tree description
    /// </summary>
    ConditionTree ToConditionsTree();
}

/// <summary>
/// Maps records from db
/// </summary>
/// <typeparam name="TRecord"></typeparam>
public interface IJournallerEventsMapper<TRecord>
{
    /// <summary>
    /// Column names read by Map, in order.
    /// </summary>
    string[] ColumnNames { get; }
    /// <summary>
    /// Same columns as ColumnNames, joined into a select list.
    /// </summary>
    string ColumnList { get; }
    /// <summary>
    /// Builds one record from the current row of the reader.
    /// </summary>
    FSharpFunc<DbDataReader, TRecord> Map { get; }
}
