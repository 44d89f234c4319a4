/*
 * Edits which project table feeds a cross table block and the input mappings of its action's first
 * input, within a WPF detail page. ReloadSourceTables fills the table selector and binds the input
 * panel while isLoading is set, so selection events raised during the refill are ignored. User
 * edits call UpdateButtons, which compares the selector and input panel against the model through
 * CollectChanges. Apply validates, writes the selected table and the mappings back, marks the
 * action edited, logs, registers an undo step and may auto run. FitContentHeight gives the content
 * host whatever height the other rows leave.
 */
namespace Editors
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Util;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    internal sealed partial class SourceTablePage : DetailControl
    {
        /// <summary>
        /// The block being edited, set once in the constructor; every model access goes through it
        /// via GetCrossTable.
        /// </summary>
        private CrossTableBlock context;

        /// <summary>
        /// True only while ReloadSourceTables runs, so TableSelector_SelectionChanged skips
        /// recomputing while the selector is refilled.
        /// </summary>
        private bool isLoading;

        public SourceTablePage(CrossTableBlock context)
        {
            InitializeComponent();
            // Must run before InitHeader, which reads the cross table through this context.
            this.SetContext(context);
            this.InitHeader();
        }

        public CrossTableBlock GetContext()
        {
            return this.context;
        }

        private void SetContext(CrossTableBlock context)
        {
            this.context = context;
        }

        public Morph.CSContracts.CrossTable GetCrossTable()
        {
            // Yields null when no context is set.
            return this.GetContext()?.GetCrossTable();
        }

        private void Page_SizeChanged(object sender, System.Windows.SizeChangedEventArgs args)
        {
            this.FitContentHeight();
        }

        private void InitHeader()
        {
            this.iconImage.Source = ActionInfoProvider.GetIcon(this.GetCrossTable().Action);
            this.descriptionText.Text = ActionInfoProvider.GetDescription(this.GetCrossTable().Action);
            // The title is a localized prefix followed by the cross table's name.
            this.titleText.Text = StringTable.Get(1647229834) + ((Morph.CSContracts.ModelObject)this.GetCrossTable()).Name;
        }

        public void FitContentHeight()
        {
            try
            {
                // An ActualHeight of 0 means the page has no layout yet, so nothing is sized.
                if (this.ActualHeight > 0)
                {
                    System.Windows.FrameworkElement content = this.contentHost.Content as System.Windows.FrameworkElement;
                    if (content == null)
                        return;
                    // Forces a layout pass so DesiredSize reflects the current content.
                    content.UpdateLayout();
                    // Example: a page of 600 with the other rows at 100, 80, 40 and 30 including
                    // margins leaves 350.
                    double available = this.ActualHeight - Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.contentGrid) - Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.noteBox) - Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.analysisPanel) - Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.footerPanel);
                    // With 350 available, a desired 200 gives 202, while a desired 400 gives 402
                    // and is clamped to 350. If the other rows exceed the page, available drops to
                    // 0.
                    double height = content.DesiredSize.Height + 2;
                    if (available < 0)
                        available = 0;
                    if (height > available)
                        height = available;
                    this.contentHost.Height = height;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a resize never throws out of the handler.
                ErrorLogger.Log(ex, null);
            }
        }

        public override void Refresh()
        {
            this.ReloadSourceTables();
            noteBox.Note = ((Morph.CSContracts.ModelObject)GetCrossTable()).Note;
        }

        public void ReloadSourceTables()
        {
            this.isLoading = true;
            this.infoText.Text = StringTable.Get(1647254570) + GetProject().TypeName + StringTable.Get(1647254567);
            // The info text shows only when the project has no tables.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(GetProject().Tables.Count == 0, this.infoText);
            // A stored source table name without a resolved table is passed to the selector as a
            // name, so the selector can still show it.
            if (!string.IsNullOrEmpty(this.GetCrossTable().SourceTableName) && this.GetCrossTable().SourceTable == null)
            {
                this.tableSelector.SetItems(GetProject().Tables, this.GetCrossTable().SourceTableName, null, true, null);
            }
            else
            {
                this.tableSelector.SetItems(GetProject().Tables, this.GetCrossTable().SourceTable, null, null);
            }

            // Binds the panel to the cross table core and the action's first input.
            this.inputPanel.Bind(this.GetCrossTable().Core, ((Morph.CSContracts.Actions.ActionBase)this.GetCrossTable().Action).FirstInput);
            this.isLoading = false;
            // Runs after isLoading is cleared, so the buttons reflect the reloaded state.
            this.UpdateButtons();
        }

        public void NotifyChange(ChangeRequest change)
        {
            this.inputPanel.Notify(change);
        }

        private void AnalysisButton_Click(object sender, System.Windows.RoutedEventArgs args)
        {
            this.StartAnalysis();
        }

        private void ApplyButton_Click(object sender, System.Windows.RoutedEventArgs args)
        {
            this.Apply();
        }

        private void RevertButton_Click(object sender, System.Windows.RoutedEventArgs args)
        {
            this.Revert();
        }

        private void NoteBox_NoteChanged(object sender, ChangedEventArgs args)
        {
            // Undo is registered with the old note before the model is overwritten. Note edits
            // take effect at once rather than through Apply.
            UndoManager.Register(new NoteChange(this.GetCrossTable(), ((Morph.CSContracts.ModelObject)this.GetCrossTable()).Note, this.noteBox.Note));
            ((Morph.CSContracts.ModelObject)this.GetCrossTable()).Note = this.noteBox.Note;
        }

        private void TableSelector_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            if (!this.isLoading)
            {
                this.UpdateButtons();
                // A selected table with a last action supplies that action's first output as
                // source columns. Mappings are updated in either case.
                if (this.GetSelectedTable() != null && ((Morph.CSContracts.ModelObject)this.GetSelectedTable()).LastAction != null)
                    this.inputPanel.SetSourceColumns(((Morph.CSContracts.ModelObject)this.GetSelectedTable()).LastAction.FirstOutput);
                this.inputPanel.UpdateMappings();
            }
        }

        private void InputPanel_Changed(object sender, System.EventArgs args)
        {
            this.UpdateButtons();
        }

        private void StartAnalysis()
        {
            if (!this.IsAnalysisMode())
            {
                bool? result = this.GetHost().TryCommitChanges(false);
                // Analysis mode is entered unless the commit returns false; true and null both
                // proceed.
                if (!(!result.GetValueOrDefault() && result.HasValue))
                    this.GetHost().EnterAnalysisMode();
            }
        }

        private void UpdateButtons()
        {
            ButtonState state = this.CollectChanges();
            this.revertButton.IsEnabled = state.HasChanges();
            this.applyButton.IsEnabled = state.HasChanges();
        }

        private ButtonState CollectChanges()
        {
            ButtonState state = new ButtonState(this.GetCrossTable());
            // The selected and current source tables are compared by reference. A difference is
            // recorded as one labelled change.
            if (this.GetSelectedTable() != this.GetCrossTable().SourceTable)
            {
                state.AddChange(StringTable.Get(1647307015), this.GetCrossTable().SourceTable, this.GetSelectedTable());
            }

            // The input panel adds its own pending changes to the same state.
            this.inputPanel.CollectChanges(state);
            return state;
        }

        public bool CanApply()
        {
            // The selector is validated before the input panel, and the first failure returns
            // false.
            if (!this.tableSelector.ValidateSelection(StringTable.Get(1647307065), null))
                return false;
            if (!this.inputPanel.Validate())
                return false;
            return true;
        }

        public override bool Apply()
        {
            if (!this.CanApply())
                return false;
            ButtonState state = this.CollectChanges();
            // With nothing changed, Apply reports success without touching the model, the undo
            // stack or auto run.
            if (!state.HasChanges())
                return true;
            // The source table is assigned before the panel writes its mappings.
            this.GetCrossTable().SourceTable = this.GetSelectedTable();
            this.inputPanel.ApplyChanges();
            ((Morph.CSContracts.Actions.ActionBase)this.GetCrossTable().Action).IsEdited = true;
            this.GetCrossTable().Invalidate();
            ErrorLogger.LogChanges(this.GetCrossTable(), state);
            // The undo step holds the collected state of old and new values.
            UndoManager.Register(new ApplyCommand(state, (object)this.GetCrossTable()));
            this.GetContext().Refresh();
            // Connectors are rebuilt because the table link may have changed.
            this.GetWorkspace().CreateConnectors();
            if (this.GetProject().AutoRun)
                AutoRunner.Run();
            this.UpdateButtons();
            return true;
        }

        public override void Revert(bool reload = true)
        {
            // With reload false, only the button state is refreshed.
            if (reload)
            {
                this.inputPanel.RevertChanges();
                this.ReloadSourceTables();
            }

            this.UpdateButtons();
        }

        public override bool? AllowSelectionChange(bool cancelable)
        {
            // Null means no pending changes. Otherwise the dialog decides, and cancellation is
            // offered only when cancelable is true.
            if (this.CollectChanges().HasChanges())
                return ApplyRevertDialog.ConfirmChanges(this, cancelable);
            return null;
        }

        public override void OnAnalysisStarted()
        {
            this.UpdateAnalysisPanel();
        }

        public override void OnAnalysisStopped()
        {
            this.UpdateAnalysisPanel();
        }

        private void UpdateAnalysisPanel()
        {
            // The analysis panel is visible only outside analysis mode.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!this.IsAnalysisMode(), this.analysisPanel);
        }

        private Morph.CSContracts.Table GetSelectedTable()
        {
            return this.tableSelector.GetSelected();
        }

        private bool IsAnalysisMode()
        {
            return this.GetWorkspace().AnalysisMode;
        }
    }
}
