/*
 * Asks to put several issues, given by id, into one system state, noting who initiated the change.
 */
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services;

public class SetIssueSystemStateRequest
{
    public Guid[] IssueIds { get; set; }
    public IssueSystemState SystemState { get; set; }
    public InitiatorContext InitiatorContext { get; set; }
}
