/*
 * Board section holding issues directly, plus an optional snoozed count.
 */
namespace Morph.CSContracts.Boards.Issues;

public class IssuesSection : BoardSection {
    public List<Issue> Issues { get; set; } = [];
    public int? SnoozedCount { get; set; }
}
