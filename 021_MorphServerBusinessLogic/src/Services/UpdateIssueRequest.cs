/*
 * Carries changes to an existing issue, which is named by an optional slug. Most fields are
 * nullable. Type and State each come with a flag that records whether the value was changed,
 * because a null value alone would not show that.
 */
using System;
using System.Collections.Generic;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.BusinessLogic.Services;

public class UpdateIssueRequest
{
    public string? Slug { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public List<SetIssueAttachmentRequest> Attachments { get; set; } = new();
    public string? Type { get; set; }
    /// <summary>
    /// Set alongside Type, so that leaving Type as null is not read as a change.
    /// </summary>
    public bool TypeWasModified { get; set; }
    public string? State { get; set; }
    /// <summary>
    /// Plays the same role for State that TypeWasModified plays for Type.
    /// </summary>
    public bool StateWasModified { get; set; }
    public string? UserName;
    public InitiatorContext? InitiatorContext;
    public List<IssueCustomPropertyEntity> CustomProperties { get; set; } = new();
    public ResolvableUser? Assignee { get; set; }
    public DateTime? DueDateLocal { get; set; }
    public IssueSystemState SystemState { get; set; }
    public string? ExpectedETag { get; set; }

}
