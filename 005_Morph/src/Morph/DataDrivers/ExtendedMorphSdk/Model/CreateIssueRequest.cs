/*
 * Carries the fields needed to create one issue on a board: its text, type and state, an optional
 * assignee and dates, and lists of attachments and custom properties.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

using System;
using System.Collections.Generic;
using static Morph.CSContracts.Actions.ServerUserDefinition;
using Morph.CSContracts.Boards.Issues;

public class CreateIssueRequest
{
    public string Title { get; set; }

    public string Description { get; set; }

    public Guid BoardId { get; set; }

    public IssueType IssueType { get; set; }

    public IssueState State { get; set; }

    public MaterializedServerUser? Assignee { get; set; }

    public string IdempotencyKey { get; set; }

    public DateTime? AutoArchiveDate { get; set; }

    public DateTime? DueDateLocal { get; set; }

    /// <summary>
    /// Neither list is initialized, so both stay null until a caller assigns them.
    /// </summary>
    public List<SetIssueAttachmentRequest> Attachments { get; set; }

    public List<IssueCustomProperty> CustomProperties { get; set; }
}
