/*
 * Lists the available issue types and states, with an eTag string alongside.
 */
namespace Morph.CSContracts.Boards.Issues;

public class IssueSpaceSettings {
    public List<IssueType> IssueTypes { get; set; } = [];
    public List<IssueState> IssueStates { get; set; } = [];
    public string? eTag { get; set; }
}
