/*
 * Describes a filtered, ordered and paged issue search: optional board, type, text, state,
 * assignee and due-date filters, a system-state bit mask, an update-date bound, a sort field and
 * an offset and limit window.
 */
namespace Morph.Server.BusinessLogic.Services;

public class SearchIssueQuery
{
    public enum OrderByField
    {
        LastUpdated,
        CreatedThenId
    }

    /// <summary>
    /// As flags, the values combine, for example Active | Snoozed is 0b101, which is 5, and matches
    /// either state, while All is 0b111, which is 7.
    /// </summary>
    [Flags]
    public enum SystemStateFilter
    {
        Active = 1, // 0b001
        Archived = 1 << 1, // 0b010
        Snoozed = 1 << 2, // 0b100
        All = Active | Archived | Snoozed,
    }

    public required Guid? BoardId { get; set; }
    /// <summary>
    /// The list filters start empty rather than null.
    /// </summary>
    public IReadOnlyList<string> IssueTypeCodes { get; set; } = Array.Empty<string>();
    public required string[]? TextQueries { get; set; }
    public IReadOnlyList<string> IssueStateIds { get; set; } = Array.Empty<string>();
    public IReadOnlyList<string> AssigneeIds { get; set; } = Array.Empty<string>();
    /// <summary>
    /// Defaults to All, so a query that leaves this unset matches issues in every system state.
    /// </summary>
    public SystemStateFilter SystemState { get; set; } = SystemStateFilter.All;
    public required DateTime? DateUpdatedLocal { get; set; }
    public required OrderByField OrderBy { get; set; }
    public required Tuple<DateTime, DateTime>[]? DueDateRanges { get; set; }
    public required bool IncludeNoDueDate { get; set; }
    public required int Offset { get; set; }
    public required int Limit { get; set; }
}
