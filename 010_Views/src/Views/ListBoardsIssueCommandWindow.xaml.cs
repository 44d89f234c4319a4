/*
 * Editor panel for a list-boards issue command with no editable parameters: every editor hook is
 * empty, and BuildEditor just calls the empty ReleaseEditor.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    /// <summary>
    /// Interaction logic for ListBoardsIssueCommandWindow.xaml
    /// </summary>
    internal sealed partial class IssueBoardsDialog : CommandControlBase
    {
        public IssueBoardsDialog(IssueCommandListBoards issueCommand) : base(issueCommand) { InitializeComponent(); }

        /// <summary>
        /// Hides the base GetCommand with a typed version; the cast throws if the base holds
        /// another command type.
        /// </summary>
        public new IssueCommandListBoards GetCommand() { return (IssueCommandListBoards)base.GetCommand(); }

        public override void BuildEditor() { this.ReleaseEditor(); }

        public override void ApplyParameter(NamedItemCollection changes) { }

        public override void ResetEditor() { }

        public override void OnAttached() { }

        public override void ReleaseEditor() { }
    }
}
