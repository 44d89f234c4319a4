/*
 * Request model for updating an issue, holding its slug, text, type, state, assignee, due date,
 * system state, attachments and custom properties.
 */
using System;
using Morph.CSContracts.Boards.Issues;
using static Morph.CSContracts.Actions.ServerUserDefinition;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public class UpdateIssueRequest
{
	public string Slug { get; set; }
	public string Title { get; set; }
	public string Description { get; set; }
	public IssueType Type { get; set; }
	public IssueState State { get; set; }
	public MaterializedServerUser Assignee { get; set; }
	/// <summary>
	/// Nullable, so an issue can have no due date.
	/// </summary>
	public DateTime? DueDateLocal { get; set; }
	public IssueSystemState SystemState { get; set; }
	/// <summary>
	/// Both lists start empty rather than null.
	/// </summary>
	public System.Collections.Generic.List<SetIssueAttachmentRequest> Attachments { get; set; } = new System.Collections.Generic.List<SetIssueAttachmentRequest>();
	public System.Collections.Generic.List<IssueCustomProperty> CustomProperties { get; set; } = new System.Collections.Generic.List<IssueCustomProperty>();
}
