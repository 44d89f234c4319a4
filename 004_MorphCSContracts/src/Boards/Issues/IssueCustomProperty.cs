/*
 * A named custom issue field; Text is the only variant defined.
 */
namespace Morph.CSContracts.Boards.Issues;

public abstract class IssueCustomProperty {
    public string? Name { get; set; }

    public class Text : IssueCustomProperty {
        public string? Value { get; set; }
    }
}
