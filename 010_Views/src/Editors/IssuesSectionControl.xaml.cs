/*
 * Lists the issues of the control's board and drives the open, edit, bulk-edit and add actions on
 * them through modal dialogs. Each dialog-driven action that gets a positive result back reloads
 * the list through LoadIssuesAsync. LoadIssuesAsync fetches issues by the board's Id, wraps each
 * one in an IssueViewModel and then refreshes the button states. Button enablement follows the
 * list selection, and UpdateButtonStates re-reads it whenever the selection changes.
 */
using Morph.CSContracts;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    internal sealed partial class IssuesSectionControl
    {
        //---------------------------------------------------------------------------------------------
        public IssuesSectionControl()
        {
            this.InitializeComponent();
        }
        //---------------------------------------------------------------------------------------------
        public IssuesSectionControl(IssuesSection section, Board board)
        {
            this.InitializeComponent();

            this.Setup(board);
            this.InitModel(section);
        }
        //---------------------------------------------------------------------------------------------
        public override async void LoadIssuesAsync()
        {
            // Being async void, this cannot be awaited, so every handler that calls it returns
            // before the reload finishes. A new IssueService is created for each load.
            var issueService = new IssueService();
            // Failure comes back in the tuple's exception slot. When it is non-null, ItemsSource
            // is left as it was, so the list keeps showing the previous issues.
            var (issues, exception) = await issueService.GetByBoardAsync(this.GetBoard().Id);
            // Select is lazy: the view models are built when the list enumerates ItemsSource, not
            // at this line.
            if (exception == null) { this.IssuesList.ItemsSource = issues.Select(d => new IssueViewModel(d)); }
            // Runs on success and on failure, because a new item source can drop the selection
            // that the button rules read.
            this.UpdateButtonStates();
        }
        //---------------------------------------------------------------------------------------------
        public override void OnRefreshed()
        {
        }
        //---------------------------------------------------------------------------------------------
        protected override void UpdateButtonStates()
        {
            // Edit is enabled by the bulk check CanEditSelectedIssues (any selection), matching
            // the Edit button's handler, which opens the bulk dialog. The single-item check is
            // used only by the change events.
            WpfUtil.EnableControls(this.CanOpenSelectedIssues(), this.OpenButton);
            WpfUtil.EnableControls(this.CanEditSelectedIssues(), this.EditButton);
            WpfUtil.EnableControls(this.CanDeleteSelectedIssue(), this.RemoveButton);
        }
        //---------------------------------------------------------------------------------------------
        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.UpdateButtonStates();
        }
        //---------------------------------------------------------------------------------------------
        private void OnIssueChanged(object sender, ObjectEventArgs<Issue> e)
        {
            // Opens the single-issue editor, which does nothing unless exactly one issue is
            // selected.
            this.EditSelectedIssue();
        }
        //---------------------------------------------------------------------------------------------
        void OnAddNewIssue_Click(object sender, RoutedEventArgs e)
        {
            // ShowIssueDialog is called here with only the board Id and owner window. A null
            // return skips the reload.
            if (IssueEditDialog.ShowIssueDialog(this.GetBoard().Id, Window.GetWindow(this)) != null)
            {
                this.LoadIssuesAsync();
            }
        }
        //---------------------------------------------------------------------------------------------
        private void OnEditIssue_Click(object sender, RoutedEventArgs e)
        {
            this.EditSelectedIssues();
        }
        //---------------------------------------------------------------------------------------------
        private void OnDeleteIssue_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteSelectedIssue();
        }
        //---------------------------------------------------------------------------------------------
        private void OnOpenIssues_Click(object sender, RoutedEventArgs e)
        {
            this.OpenSelectedIssues();
        }
        //---------------------------------------------------------------------------------------------
        private void OnItemChanged(object sender, ObjectEventArgs e)
        {
            this.EditSelectedIssue();
        }
        //---------------------------------------------------------------------------------------------
        bool CanOpenSelectedIssues()
        {
            return this.IssuesList.HasSelection();
        }
        //---------------------------------------------------------------------------------------------
        private void OpenSelectedIssues()
        {
            // The && short-circuits, so the board selection dialog opens only when something is
            // selected. Its true result triggers a reload.
            if (this.CanOpenSelectedIssues() && BoardSelectionDialog.ShowBoardSelection(this.IssuesList.GetSelectedIssues(), this.GetBoard(), Window.GetWindow(this)))
            {
                this.LoadIssuesAsync();
            }
        }
        //---------------------------------------------------------------------------------------------
        bool CanEditSelectedIssue()
        {
            return this.IssuesList.HasSingleSelection();
        }
        //---------------------------------------------------------------------------------------------
        private void EditSelectedIssue()
        {
            // Passes the one selected issue plus the board Id. A non-null result from the dialog
            // triggers a reload.
            if (this.CanEditSelectedIssue() && IssueEditDialog.ShowIssueDialog(this.IssuesList.SelectedIssue(), this.GetBoard().Id, Window.GetWindow(this)) != null)
            {
                this.LoadIssuesAsync();
            }
        }
        //---------------------------------------------------------------------------------------------
        bool CanDeleteSelectedIssue()
        {
            return this.IssuesList.HasSelection();
        }
        //---------------------------------------------------------------------------------------------
        private void DeleteSelectedIssue()
        {
            this.CanDeleteSelectedIssue();
        }
        //---------------------------------------------------------------------------------------------
        bool CanEditSelectedIssues()
        {
            return this.IssuesList.HasSelection();
        }
        //---------------------------------------------------------------------------------------------
        private void EditSelectedIssues()
        {
            // IssueBulkEditDialog receives every selected issue. The list reloads only when
            // ShowModal returns true.
            if (this.CanEditSelectedIssues() && IssueBulkEditDialog.ShowModal(this.IssuesList.GetSelectedIssues(), Window.GetWindow(this)))
            {
                this.LoadIssuesAsync();
            }
        }
        //---------------------------------------------------------------------------------------------
    }
}
