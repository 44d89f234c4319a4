/*
 * Editor control for a Jira delete-issue command, holding the issue key or id and the
 * delete-subtasks flag. ReadCommand loads the command's values into the two controls.
 * GetPropertyChanges reports each control that differs from the command to the change tracker,
 * with the old and new value. ApplyChanges writes the controls back. ReadCommand must run before
 * the others, since they compare against the values it loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Actions;

namespace Editors
{
    /// <summary>
    /// Interaction logic for JiraDeleteIssueEditor.xaml
    /// </summary>
    internal sealed partial class JiraDeleteIssueEditor : CommandEditorBase2
    {
        public JiraDeleteIssueEditor(JiraCommandDeleteIssue d) : base(d)
        {
            InitializeComponent();

            this.IssueKeyBox.InitSetSupportPathSnippets();
        }

        #region Properties

        public JiraCommandDeleteIssue GetCommand() { return (JiraCommandDeleteIssue)GetEditedCommand(); }

        #endregion

        #region UserControl methods

        public override void ReadCommand()
        {
            IssueKeyOrId = GetCommand().IssueKeyOrId.Clone();
            DeleteSubTasks = GetCommand().DeleteSubTasks;
            OnCommandRead();
        }
        public override void GetPropertyChanges(ChangeTracker d)
        {
            // Each member is recorded only when it differs, so an editor left unchanged adds no
            // edits.
            if (!IssueKeyOrId.Equals(GetCommand().IssueKeyOrId))
                d.AddCommandMemberEdit(GetCommand(), PackageResources.JiraCommandIssueKeyProperty, GetCommand().IssueKeyOrId, IssueKeyOrId);
            if (DeleteSubTasks != GetCommand().DeleteSubTasks)
                d.AddCommandMemberEdit(GetCommand(), PackageResources.JiraCommandDeleteSubtasksProperty, GetCommand().DeleteSubTasks, DeleteSubTasks);
        }
        public override void ApplyChanges()
        {
            GetCommand().IssueKeyOrId = IssueKeyOrId;
            GetCommand().DeleteSubTasks = DeleteSubTasks;
        }

        public override void ShowProperties()
        {
        }

        /// <summary>
        /// Fails only when the issue key box rejects its content, using the mandatory-parameter
        /// message; the checkbox is not checked.
        /// </summary>
        public override bool Validate()
        {
            if (!IssueKeyBox.Validate(PackageResources.JiraCommandMandatoryParameterMessage, null))
                return false;

            return true;
        }

        #endregion

        #region Implementation

        private TypifiedText IssueKeyOrId
        {
            get { return this.IssueKeyBox.TypifiedText; }
            set { this.IssueKeyBox.SetTypifiedText(value, GetMetaDataset()); }
        }

        private bool DeleteSubTasks
        {
            // IsChecked is a nullable bool, so a null state reads as false.
            get { return this.DeleteSubTasksBox.IsChecked == true; }
            set { this.DeleteSubTasksBox.IsChecked = value; }
        }

        #endregion
    }
}
