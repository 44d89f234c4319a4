/*
 * Edits a ZendeskCommandUpdateTicket through a form. ShowProperties copies the command's values
 * into the controls, GetPropertyChanges records each control that differs from the command, and
 * Apply writes all control values back. Comment, status, priority, due date and agent each have a
 * toggle that enables their editor, while the ticket id has none. OnLoaded syncs those enabled
 * states. It runs at the end of ShowProperties and again on every toggle click.
 */
using System.Windows;

using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class ZendeskUpdateTicketControl : ZendeskCommandControl
    {
        public ZendeskUpdateTicketControl(ZendeskCommandUpdateTicket command) : base(command)
        {
            // Must run before the field calls below, since it creates the named controls.
            InitializeComponent();
            TicketIdField.HideListOption();
            AgentField.HideListOption();
        }

        /// <summary>
        /// Hides the base GetCommand with a typed version by casting the base result.
        /// </summary>
        public new ZendeskCommandUpdateTicket GetCommand()
        {
            return (ZendeskCommandUpdateTicket)base.GetCommand();
        }

        public override void ShowProperties()
        {
            var command = GetCommand();
            // The typified values are cloned so edits in the form do not touch the command until
            // Apply.
            SetTicketId(command.TicketId.Clone());
            SetComment(command.Comment);
            SetUseComment(command.UseComment);
            SetTicketStatus(command.TicketStatus);
            SetUseTicketStatus(command.UseTicketStatus);
            SetTicketPriority(command.TicketPriority);
            SetUseTicketPriority(command.UseTicketPriority);
            SetDueDate(command.DueDate.Clone());
            SetUseDueDate(command.UseDueDate);
            SetAgent(command.Agent.Clone());
            SetUseAgent(command.UseAgent);
            // Called after every toggle has been set, so the editors' enabled state matches the
            // loaded values.
            OnLoaded();
        }

        /// <summary>
        /// Each property is compared with Equals, and only a difference is added, with the
        /// command's old value and the form's new value under the property name from nameof. For
        /// example, if only the agent toggle went from off to on, exactly one item for UseAgent is
        /// added.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            var command = GetCommand();

            if (!GetTicketId().Equals(command.TicketId))
            {
                changes.AddItem(command, nameof(command.TicketId), command.TicketId, GetTicketId());
            }
            if (!GetComment().Equals(command.Comment))
            {
                changes.AddItem(command, nameof(command.Comment), command.Comment, GetComment());
            }
            if (!GetUseComment().Equals(command.UseComment))
            {
                changes.AddItem(command, nameof(command.UseComment), command.UseComment, GetUseComment());
            }
            if (!GetTicketStatus().Equals(command.TicketStatus))
            {
                changes.AddItem(command, nameof(command.TicketStatus), command.TicketStatus, GetTicketStatus());
            }
            if (!GetUseTicketStatus().Equals(command.UseTicketStatus))
            {
                changes.AddItem(command, nameof(command.UseTicketStatus), command.UseTicketStatus, GetUseTicketStatus());
            }
            if (!GetTicketPriority().Equals(command.TicketPriority))
            {
                changes.AddItem(command, nameof(command.TicketPriority), command.TicketPriority, GetTicketPriority());
            }
            if (!GetUseTicketPriority().Equals(command.UseTicketPriority))
            {
                changes.AddItem(command, nameof(command.UseTicketPriority), command.UseTicketPriority, GetUseTicketPriority());
            }
            if (!GetDueDate().Equals(command.DueDate))
            {
                changes.AddItem(command, nameof(command.DueDate), command.DueDate, GetDueDate());
            }
            if (!GetUseDueDate().Equals(command.UseDueDate))
            {
                changes.AddItem(command, nameof(command.UseDueDate), command.UseDueDate, GetUseDueDate());
            }
            if (!GetAgent().Equals(command.Agent))
            {
                changes.AddItem(command, nameof(command.Agent), command.Agent, GetAgent());
            }
            if (!GetUseAgent().Equals(command.UseAgent))
            {
                changes.AddItem(command, nameof(command.UseAgent), command.UseAgent, GetUseAgent());
            }
        }

        /// <summary>
        /// Writes every value, including those whose toggle is off, so a disabled field keeps its
        /// edited value on the command.
        /// </summary>
        public override void Apply()
        {
            var command = GetCommand();
            command.TicketId = GetTicketId();
            command.Comment = GetComment();
            command.UseComment = GetUseComment();
            command.TicketStatus = GetTicketStatus();
            command.UseTicketStatus = GetUseTicketStatus();
            command.TicketPriority = GetTicketPriority();
            command.UseTicketPriority = GetUseTicketPriority();
            command.DueDate = GetDueDate();
            command.UseDueDate = GetUseDueDate();
            command.Agent = GetAgent();
            command.UseAgent = GetUseAgent();
        }

        public override void OnLoaded()
        {
            // The base step runs first, then each editor is enabled only while its toggle is
            // checked. Disabling leaves the editor's value untouched.
            base.OnLoaded();
            WpfUtil.EnableControls(GetUseComment(), CommentTextBox);
            WpfUtil.EnableControls(GetUseTicketStatus(), TicketStatusCombo);
            WpfUtil.EnableControls(GetUseTicketPriority(), TicketPriorityCombo);
            WpfUtil.EnableControls(GetUseDueDate(), DueDateEditor);
            WpfUtil.EnableControls(GetUseAgent(), AgentField);
        }

        public override void Refresh()
        {
        }

        private TypifiedText GetTicketId()
        {
            return TicketIdField.TypifiedText;
        }
        private void SetTicketId(TypifiedText value)
        {
            // Passes GetFirstInput() with the value, and the due date and agent setters do the
            // same.
            TicketIdField.SetValueWithColumns(value, GetFirstInput());
        }

        private string GetComment()
        {
            return CommentTextBox.Text;
        }
        private void SetComment(string value)
        {
            CommentTextBox.Text = value;
        }

        private bool GetUseComment()
        {
            // GetValueOrDefault turns a null toggle state into false, so an indeterminate toggle
            // counts as off.
            return CommentToggle.IsChecked.GetValueOrDefault();
        }
        private void SetUseComment(bool value)
        {
            CommentToggle.IsChecked = value;
        }

        private ZendeskTicketStatus GetTicketStatus()
        {
            return TicketStatusCombo.SelectedEnumValue<ZendeskTicketStatus>();
        }
        private void SetTicketStatus(ZendeskTicketStatus value)
        {
            // The second argument passed is null.
            TicketStatusCombo.Initialize<ZendeskTicketStatus>(value, null);
        }

        private bool GetUseTicketStatus()
        {
            return TicketStatusToggle.IsChecked.GetValueOrDefault();
        }
        private void SetUseTicketStatus(bool value)
        {
            TicketStatusToggle.IsChecked = value;
        }

        private ZendeskTicketPriority GetTicketPriority()
        {
            return TicketPriorityCombo.SelectedEnumValue<ZendeskTicketPriority>();
        }
        private void SetTicketPriority(ZendeskTicketPriority value)
        {
            TicketPriorityCombo.Initialize<ZendeskTicketPriority>(value, null);
        }

        private bool GetUseTicketPriority()
        {
            return TicketPriorityToggle.IsChecked.GetValueOrDefault();
        }
        private void SetUseTicketPriority(bool value)
        {
            TicketPriorityToggle.IsChecked = value;
        }

        private TypifiedDate GetDueDate()
        {
            return DueDateEditor.TypifiedDate;
        }
        private void SetDueDate(TypifiedDate value)
        {
            DueDateEditor.SetDateAndColumns(value, GetFirstInput());
        }

        private bool GetUseDueDate()
        {
            return DueDateToggle.IsChecked.GetValueOrDefault();
        }
        private void SetUseDueDate(bool value)
        {
            DueDateToggle.IsChecked = value;
        }

        private TypifiedText GetAgent()
        {
            return AgentField.TypifiedText;
        }
        private void SetAgent(TypifiedText value)
        {
            AgentField.SetValueWithColumns(value, GetFirstInput());
        }

        private bool GetUseAgent()
        {
            return AgentToggle.IsChecked.GetValueOrDefault();
        }
        private void SetUseAgent(bool value)
        {
            AgentToggle.IsChecked = value;
        }

        private void OptionToggle_Click(object sender, RoutedEventArgs e)
        {
            // Re-running OnLoaded after any toggle click re-applies all five enabled states at
            // once, and it calls base.OnLoaded again each time.
            OnLoaded();
        }
    }
}
