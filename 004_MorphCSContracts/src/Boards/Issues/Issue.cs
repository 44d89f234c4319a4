/*
 * Data contract for one issue, tied to its board by BoardId and carrying its type, workflow state,
 * lifecycle state, typed attachments and custom properties. DisplayName joins Slug and Title with
 * a space, so a null slug with title "Fix" yields " Fix". The due date is kept as local time,
 * unlike the UTC timestamps.
 */
namespace Morph.CSContracts.Boards.Issues;

public class Issue {
    public Guid Id { get; set; }
    public string? Slug { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public IssueType? IssueType { get; set; }
    public IssueState? State { get; set; }
    public IssueSystemState? SystemState { get; set; }
    public Guid BoardId { get; set; }
    public List<IssueAttachment> Attachments { get; set; } = [];
    public List<IssueCustomProperty> CustomProperties { get; set; } = [];

    // Assignment
    public string? AssignedToId { get; set; }
    public string? AssignedToName { get; set; }

    // Idempotency
    public string? IdempotencyKey { get; set; }

    // Due date (stored as local time)
    public DateTime? DueDateLocal { get; set; }

    // Metadata
    public DateTime? CreatedUTC { get; set; }
    public DateTime? UpdatedUTC { get; set; }

    // Convenience property
    public string? DisplayName => Slug + " " + Title;
}
