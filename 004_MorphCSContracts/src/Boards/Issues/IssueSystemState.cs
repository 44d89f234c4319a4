/*
 * Lifecycle state of an issue, separate from its workflow state. Each subclass returns a fixed
 * Name, and the active and snoozed ones carry an optional date.
 */
namespace Morph.CSContracts.Boards.Issues;

public abstract class IssueSystemState {
    public abstract string Name { get; }

    public class ActiveState : IssueSystemState {
        public DateTime? AutoArchiveDate { get; set; }

        public override string Name => "Active";
    }

    public class ArchivedState : IssueSystemState {
        public override string Name => "Archived";
    }

    public class SnoozedState : IssueSystemState {
        public DateTime? RevivalDate { get; set; }

        public override string Name => "Snoozed";
    }
}
