/*
 * Carries everything needed to create one issue on a board: a required title, description and type
 * code, plus an optional state, archive and due dates, an assignee, attachments, custom
 * properties, an idempotency key and initiator details.
 */
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.BusinessLogic.Services;

public class CreateIssueRequest
{
    public required string Title { get; set; }
    public required string Description { get; set; }
    public Guid BoardId { get; set; }
    public required string IssueTypeCode { get; set; }
    public string? StateId { get; set; }
    public DateTime? AutoArchiveDate { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add attachments without creating one first.
    /// </summary>
    public List<SetIssueAttachmentRequest> Attachments { get; set; } = new();
    public string? UserName;
    public InitiatorContext? InitiatorContext;
    public List<IssueCustomPropertyEntity> CustomProperties { get; set; } = new();
    public ResolvableUser? Assignee { get; set; }
    public DateTime? DueDateLocal { get; set; }
    public string? IdempotencyKey { get; set; }
}
