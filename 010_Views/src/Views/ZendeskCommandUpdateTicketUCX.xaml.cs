/*
 * Edits an update-ticket command in a panel. The panel holds a ticket id plus a comment, status,
 * priority, due date and agent, and each of those five is paired with a use toggle.
 * LoadFromCommand copies the command's values into the controls, and CollectChanges compares each
 * control with the command and records one modified-variable entry for each difference.
 * ApplyToCommand writes all eleven values back. UpdateControlStates enables each optional editor
 * only while its toggle is checked. The private Variable_ properties are the single path between
 * the command's fields and the controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.DataServices;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Engine.Utils;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed partial class ZendeskUpdateTicketPanel : CommandEditorBase2
    {
        // ----------------------------------------------------------------------------------------------------
        #region Construction/Initialization methods

        public ZendeskUpdateTicketPanel(ZendeskCommandUpdateTicket command)
            : base(command)
        {
            InitializeComponent();

            // Prepares the two typed text boxes for the id and the agent. The comment editor is
            // read as plain text and gets no such setup.
            this.TicketIdEditor.InitializeTypedTextBox();
            this.AgentEditor.InitializeTypedTextBox();
        }

        /// <summary>
        /// Typed access to the base Command. Every load, compare and apply step below goes through
        /// this method.
        /// </summary>
        public ZendeskCommandUpdateTicket GetCommand()
        {
            return (ZendeskCommandUpdateTicket)Command;
        }

        #endregion
        // ----------------------------------------------------------------------------------------------------
        #region Variables refreshing methods

        public override void LoadFromCommand()
        {
            // The ticket id, due date and agent are cloned before loading, so the editors receive
            // copies. The strings, flags and enum values are assigned directly.
            this.Variable_TicketId = GetCommand().TicketId.Clone();
            this.Variable_Comment = GetCommand().Comment;
            this.Variable_UseComment = GetCommand().UseComment;
            this.Variable_TicketStatus = GetCommand().TicketStatus;
            this.Variable_UseTicketStatus = GetCommand().UseTicketStatus;
            this.Variable_TicketPriority = GetCommand().TicketPriority;
            this.Variable_UseTicketPriority = GetCommand().UseTicketPriority;
            this.Variable_DueDate = GetCommand().DueDate.Clone();
            this.Variable_UseDueDate = GetCommand().UseDueDate;
            this.Variable_Agent = GetCommand().Agent.Clone();
            this.Variable_UseAgent = GetCommand().UseAgent;
            
            // Brings the editors' enabled states in line with the toggles just loaded.
            UpdateControlStates();
        }
        
        /// <summary>
        /// Reads the command but never writes to it, so it can describe what ApplyToCommand would
        /// change. Each field is compared with the command's value, and only differences are
        /// recorded, old value first. For example, if only the priority changed, exactly one entry
        /// is added under PnTicketPriority.
        /// </summary>
        public override void CollectChanges(ChangeCollector resultBuilder)
        {
            if (!this.Variable_TicketId.Equals(GetCommand().TicketId))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnTicketId, GetCommand().TicketId, Variable_TicketId);
            if (!this.Variable_Comment.Equals(GetCommand().Comment))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnComment, GetCommand().Comment, Variable_Comment);
            if (!this.Variable_UseComment.Equals(GetCommand().UseComment))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnUseComment, GetCommand().UseComment, Variable_UseComment);
            if (!this.Variable_TicketStatus.Equals(GetCommand().TicketStatus))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnTicketStatus, GetCommand().TicketStatus, 
                    Variable_TicketStatus);
            if (!this.Variable_UseTicketStatus.Equals(GetCommand().UseTicketStatus))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnUseTicketStatus, GetCommand().UseTicketStatus, 
                    Variable_UseTicketStatus);
            if (!this.Variable_TicketPriority.Equals(GetCommand().TicketPriority))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnTicketPriority, GetCommand().TicketPriority, 
                    Variable_TicketPriority);
            if (!this.Variable_UseTicketPriority.Equals(GetCommand().UseTicketPriority))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnUseTicketPriority, GetCommand().UseTicketPriority, 
                    Variable_UseTicketPriority);
            if (!this.Variable_DueDate.Equals(GetCommand().DueDate))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnDueDate, GetCommand().DueDate, Variable_DueDate);
            if (!this.Variable_UseDueDate.Equals(GetCommand().UseDueDate))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnUseDueDate, GetCommand().UseDueDate, Variable_UseDueDate);
            if (!this.Variable_Agent.Equals(GetCommand().Agent))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnAgent, GetCommand().Agent, Variable_Agent);
            if (!this.Variable_UseAgent.Equals(GetCommand().UseAgent))
                resultBuilder.AddModifiedVariable(GetCommand(), 
                    ZendeskCommandUpdateTicket.PnUseAgent, GetCommand().UseAgent, Variable_UseAgent);
        }

        /// <summary>
        /// Writes every control value back, whether or not it changed. A field whose toggle is off
        /// is still written, so its last value stays on the command next to the false flag.
        /// </summary>
        public override void ApplyToCommand()
        {
            GetCommand().TicketId = this.Variable_TicketId;
            GetCommand().Comment = this.Variable_Comment;
            GetCommand().UseComment = this.Variable_UseComment;
            GetCommand().TicketStatus = this.Variable_TicketStatus;
            GetCommand().UseTicketStatus = this.Variable_UseTicketStatus;
            GetCommand().TicketPriority = this.Variable_TicketPriority;
            GetCommand().UseTicketPriority = this.Variable_UseTicketPriority;
            GetCommand().DueDate = this.Variable_DueDate;
            GetCommand().UseDueDate = this.Variable_UseDueDate;
            GetCommand().Agent = this.Variable_Agent;
            GetCommand().UseAgent = this.Variable_UseAgent;
        }

        public override void UpdateControlStates()
        {
            // The base state is set first. The ticket id editor has no toggle and is not touched
            // here.
            base.UpdateControlStates();
            WpfUtil.EnableControls(this.Variable_UseComment, CommentEditor);
            WpfUtil.EnableControls(this.Variable_UseTicketStatus, TicketStatusComboBox);
            WpfUtil.EnableControls(this.Variable_UseTicketPriority, TicketPriorityComboBox);
            WpfUtil.EnableControls(this.Variable_UseDueDate, DueDateEditor);
            WpfUtil.EnableControls(this.Variable_UseAgent, AgentEditor);
        }

        /// <summary>
        /// Empty override: this panel moves focus to no control.
        /// </summary>
        public override void FocusDefaultControl()
        {
        }

        #endregion
        // ----------------------------------------------------------------------------------------------------
        #region Get/Set user interface methods

        private TypifiedText Variable_TicketId
        {
            // The getter returns the editor's current typed text. The setter loads the value
            // together with the base's UpdatableVariables.
            get { return TicketIdEditor.TypifiedText; }
            set { TicketIdEditor.LoadText(value, UpdatableVariables); }
        }
        
        private string Variable_Comment
        {
            get { return CommentEditor.Text; }
            set { CommentEditor.Text = value; }
        }

        private bool Variable_UseComment
        {
            // IsChecked is a nullable bool, so an indeterminate toggle reads as false, meaning the
            // field is not used.
            get { return UseCommentToggle.IsChecked.GetValueOrDefault(); }
            set { UseCommentToggle.IsChecked = value; }
        }

        private ZendeskTicketStatus Variable_TicketStatus
        {
            // The getter converts the combo box's selected entry back to the enum value.
            get { return TicketStatusComboBox.SelectedEnumValue<ZendeskTicketStatus>(); }
            set { TicketStatusComboBox.Initialize(value); }
        }
        
        private bool Variable_UseTicketStatus
        {
            get { return UseTicketStatusToggle.IsChecked.GetValueOrDefault(); }
            set { UseTicketStatusToggle.IsChecked = value; }
        }

        private ZendeskTicketPriority Variable_TicketPriority
        {
            get { return TicketPriorityComboBox.SelectedEnumValue<ZendeskTicketPriority>(); }
            set { TicketPriorityComboBox.Initialize(value); }
        }
        
        private bool Variable_UseTicketPriority
        {
            get { return UseTicketPriorityToggle.IsChecked.GetValueOrDefault(); }
            set { UseTicketPriorityToggle.IsChecked = value; }
        }

        private TypifiedDate Variable_DueDate
        {
            get { return DueDateEditor.TypifiedDate; }
            // Same load pattern as the ticket id, but through the date editor.
            set { DueDateEditor.LoadDate(value, UpdatableVariables); }
        }
        
        private bool Variable_UseDueDate
        {
            get { return UseDueDateToggle.IsChecked.GetValueOrDefault(); }
            set { UseDueDateToggle.IsChecked = value; }
        }

        private TypifiedText Variable_Agent
        {
            get { return AgentEditor.TypifiedText; }
            set { AgentEditor.LoadText(value, UpdatableVariables); }
        }
        
        private bool Variable_UseAgent
        {
            get { return UseAgentToggle.IsChecked.GetValueOrDefault(); }
            set { UseAgentToggle.IsChecked = value; }
        }

        /// <summary>
        /// Routed-event handler. It re-derives the enabled state of all five optional editors from
        /// their toggles.
        /// </summary>
        private void HandleModifiedEnabledState(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }

        #endregion
        // ----------------------------------------------------------------------------------------------------
    }
}
