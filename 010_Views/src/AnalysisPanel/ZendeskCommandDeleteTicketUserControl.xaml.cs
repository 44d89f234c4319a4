/*
 * Editor for the Zendesk delete command. LoadFromCommand copies TicketId and IssueNotExistOption
 * from the command into the controls, then calls RefreshFromCommand. CollectChanges records only
 * values that differ from the command, and ApplyChanges writes both values back. Validation checks
 * only the ID box.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace AnalysisPanel
{
    /// <summary>
    /// Interaction logic for ZendeskCommandDeleteTicketUserControl.xaml
    /// </summary>
    internal sealed partial class ZendeskDeleteTicketEditor : ZendeskCommandEditorBase
    {
        public ZendeskDeleteTicketEditor(ZendeskCommandDeleteTicket command)
            : base(command)
        {
            this.InitializeComponent();
            this.TicketIdBox.SetPrompt();
            // The combo is filled from the ZendeskIssueNotExistOption values. The getter and
            // setter below map between its SelectedIndex and those values.
            this.IssueOptionList.FillCombo<ZendeskIssueNotExistOption>(null);
        }

        public ZendeskCommandDeleteTicket GetCommand() => (ZendeskCommandDeleteTicket)this.Command;

        public override void LoadFromCommand()
        {
            // A Clone() of the command's TicketId is loaded, not the command's own object.
            this.SetTicketId(this.GetCommand().TicketId.Clone());
            this.SetIssueNotExistOption(this.GetCommand().IssueNotExistOption);
            this.RefreshFromCommand();
        }

        public override void CollectChanges(PropertyChangeList storage)
        {
            if (!this.TicketId.Equals(this.GetCommand().TicketId))
            {
                storage.AddPropertyChange(this.GetCommand(), "TicketId", this.GetCommand().TicketId, this.TicketId);
            }

            // The option is an enum, so the values are compared directly rather than with Equals.
            if (this.IssueNotExistOption != this.GetCommand().IssueNotExistOption)
            {
                storage.AddPropertyChange(this.GetCommand(), "IssueNotExistOption", this.GetCommand().IssueNotExistOption, this.IssueNotExistOption);
            }
        }

        public override void ApplyChanges()
        {
            this.GetCommand().TicketId = this.TicketId;
            this.GetCommand().IssueNotExistOption = this.IssueNotExistOption;
        }

        /// <summary>
        /// This editor has no state of its own to reset.
        /// </summary>
        public override void ResetState()
        {
        }

        public override bool ValidateTicketId()
        {
            if (!this.TicketIdBox.Validate("Ticket ID", null))
            {
                return false;
            }

            return true;
        }

        /// <summary>Get the value of the ticket ID box.</summary>
        private TypifiedText TicketId => this.TicketIdBox.TypifiedText;

        /// <summary>Set the value of the ticket ID box.</summary>
        private void SetTicketId(TypifiedText value)
        {
            this.TicketIdBox.SetLiteralWithControls(value, this.DetermineNextWorkspaceItemID());
        }

        /// <summary>
        /// Casts SelectedIndex straight to the enum, so index n maps to the option with numeric
        /// value n. For example, index 1 gives the option whose value is 1.
        /// </summary>
        private ZendeskIssueNotExistOption IssueNotExistOption => (ZendeskIssueNotExistOption)this.IssueOptionList.SelectedIndex;

        private void SetIssueNotExistOption(ZendeskIssueNotExistOption value)
        {
            // Selects the entry whose index equals the option's numeric value.
            this.IssueOptionList.SelectedIndex = (int)value;
        }
    }
}
