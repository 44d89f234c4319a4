/*
 * Flat summary of a board with an issue count and no sections.
 */
namespace Morph.CSContracts.Boards;

public class BoardListItem {
    public Guid Id { get; set; }
    public string BoardCode { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public int ActiveIssuesCount { get; set; }
}
