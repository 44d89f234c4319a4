/*
 * Hosts one editor at a time for the chart, category or series picked in the analysis navigator,
 * and wires that editor into the surrounding page. RefreshContent picks the editor from the
 * navigator selection and hands it to SetContent. SetContent unhooks the old editor's events, sets
 * up and loads the new one, hooks its events, and then refreshes layout, icon, name and move
 * buttons. Editor events come back through the editor_ handlers: a recorded change re-runs
 * activation and marks the project changed, while size, icon and state events refresh only their
 * own part of the panel. The apply, cancel, unload and read-only paths all act on whichever editor
 * is hosted at the time.
 */
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for AnalysisDetailPanel.xaml
    /// </summary>
    internal sealed partial class AnalysisDetailPanel : DockPanelPageBase, IAnalysisView
    {
        #region Private methods

        /// <summary>
        /// Default constructor
        /// </summary>
        public AnalysisDetailPanel(AnalysisViewModel viewModel)
        {
            InitializeComponent();

            setViewModel(viewModel);

            // Re-fitting on every size change keeps the hosted editor inside the height left over
            // after the fixed sections.
            SizeChanged += (object sender, SizeChangedEventArgs e) =>
            {
                ResizeContent();
            };
        }

        /// <summary>
        /// Set only by the constructor. RefreshContent, SetContent, Validate and the handlers call
        /// through it with no null check, so they need it to be set.
        /// </summary>
        AnalysisViewModel viewModel = null;
        public AnalysisViewModel GetViewModel() {
            return this.viewModel;
        }
        void setViewModel(AnalysisViewModel viewModel) {
            this.viewModel = viewModel;
        }

        /// <summary>
        /// The chart we are showing
        /// </summary>
        public AnalysisChart GetAnalysis()
        {
            return this.GetViewModel()?.Analysis();
        }

        /// <summary>
        /// Current chart
        /// </summary>
        public ChartCore GetChart()
        {
            return this.GetViewModel()?.Chart();
        }
    
        /// <summary>
        /// Create control for current tree view item on the left
        /// </summary>
        public void RefreshContent()
        {
            AnalysisEditor newChartControl = null;
            // A null selection means the chart itself. Any other selection must be a Category or a
            // Series, otherwise the shown editor stays.
            if (GetViewModel().analysisNavigator().SelectedItem() == null) 
            {
                // This chart is selected in a treeview
                newChartControl = new ChartStyleEditor(GetChart());
            } 
            else
            {
                Category category = GetViewModel().analysisNavigator().SelectedItem() as Category;
                if (category != null)
                {
                    // A Category is selected in treeview
                    newChartControl = new CategoryEditor(category);
                }
                else
                {
                    Series series = GetViewModel().analysisNavigator().SelectedItem() as Series;
                    if (series != null)
                    {
                        // A Series is selected in treeview
                        newChartControl = new SeriesEditor(series, GetChart());
                    }
                }
            }
            if (newChartControl != null)
            {
                SetContent(newChartControl);
            }
        }

        /// <summary>
        /// Current control shown in a child window of this usercontrol. ChartStyleEditor, CategoryEditor or SeriesEditor
        /// </summary>
        public AnalysisEditor GetCurrentContent()
        {
            // An empty host yields null, which several callers test for. The cast throws if the
            // host holds anything other than an AnalysisEditor.
            return (AnalysisEditor)objectHost.Content;
        }
        /// <summary>
        /// Flip page to another control
        /// </summary>
        public void SetContent(AnalysisEditor chartControl)
        {
            // The Remove calls pass new delegates over the same methods and instance as the Add
            // calls below. Such delegates compare equal, so they match the ones attached when this
            // editor was shown.
            if (GetCurrentContent() != null)
            {
                GetCurrentContent().RemoveChangeRecorded(new ObjectEventHandler<ChangeRecorder>(editor_ChangeRecorded));
                GetCurrentContent().RemoveStateChanged(new EventHandler(editor_StateChanged));
                GetCurrentContent().RemoveSizeChanged(new EventHandler(editor_SizeChanged));
                GetCurrentContent().RemoveIconChanged(new EventHandler(editor_IconChanged));
                GetCurrentContent().RemoveEditorRequested(new ObjectEventHandler<AnalysisEditor>(editor_EditorRequested));
            }
            // The new editor goes into the host first, so GetCurrentContent already returns it for
            // ResizeContent, RefreshThumbnail, RefreshName and UpdateMoveButtons below.
            objectHost.Content = chartControl;
            chartControl.SetWorkspace(GetViewModel().Workspace());
            chartControl.SetAnalysisNavigator(GetViewModel().analysisNavigator());
            helpText.Text = chartControl.MiniHelp;
            noteTextBox.Text = chartControl.GetTitle();
            // The notes panel shows only while the editor reports a locked style, and
            // ResizeContent subtracts its height under the same condition. The note editor shows
            // only for the chart-level editor.
            WpfUtil.SetVisibility(chartControl.IsStyleLocked(), notesPanel);
            WpfUtil.SetVisibility(chartControl is ChartStyleEditor, noteEditor);
            // Values load after the workspace and navigator are set and before the handlers are
            // attached, so events raised while loading do not reach this panel.
            chartControl.LoadValues();
            chartControl.AddChangeRecorded(new ObjectEventHandler<ChangeRecorder>(editor_ChangeRecorded));
            chartControl.AddStateChanged(new EventHandler(editor_StateChanged));
            chartControl.AddSizeChanged(new EventHandler(editor_SizeChanged));
            chartControl.AddIconChanged(new EventHandler(editor_IconChanged));
            chartControl.AddEditorRequested(new ObjectEventHandler<AnalysisEditor>(editor_EditorRequested));
            ResizeContent();
            RefreshThumbnail();
            RefreshName();
            UpdateMoveButtons();
        }

        /// <summary>
        /// Page became active
        /// </summary>
        public override void OnActivated()
        {
            RefreshContent();
            LoadNote();
        }

        /// <summary>
        /// update layout
        /// </summary>
        public void ResizeContent()
        {
            if (this.ActualHeight > 0 && GetCurrentContent() != null)
            {
                GetCurrentContent().UpdateLayout();
                // Available height is the panel height minus the fixed sections. For example, 600
                // - 100 - 30 - 70 - 50 (locked) = 350; a desired height of 200 gives 202, while
                // 400 gives 402, which is capped to 350.
                double nettoHeight = this.ActualHeight - WpfUtil.ActualHeightWithMargins(this.contentGrid) -
                    WpfUtil.ActualHeightWithMargins(this.noteTextBox) - WpfUtil.ActualHeightWithMargins(this.noteEditor) -
                    (GetCurrentContent().IsStyleLocked() ? WpfUtil.ActualHeightWithMargins(this.notesPanel) : 0); // subtract all sections in this form;
                double newChartHeight = GetCurrentContent().DesiredSize.Height + 2;
                if (nettoHeight < 0)
                    nettoHeight = 0;
                if (newChartHeight > nettoHeight)
                    newChartHeight = nettoHeight;
                objectHost.Height = newChartHeight;
            }
        }

        /// <summary>
        /// Something happened to the entity within the editor
        /// </summary>
        void editor_ChangeRecorded(object sender, ObjectEventArgs<ChangeRecorder> e)
        {
            // Re-running activation rebuilds the editor for the current selection and reloads the
            // note, so both reflect the recorded change before the view model is notified.
            OnActivated();
            ResizeContent();
            GetViewModel().NotifyChanged();
            // Chart setting has changed. Remember to enable saving
            GetProject().IsChanged = true;
        }

        /// <summary>
        /// Editor state changed
        /// </summary>
        private void editor_StateChanged(object sender, EventArgs e)
        {
            UpdateMoveButtons();
        }

        /// <summary>
        /// Editor icon changed
        /// </summary>
        private void editor_IconChanged(object sender, EventArgs e)
        {
            RefreshThumbnail();
        }

        /// <summary>
        /// Editor size changed
        /// </summary>
        private void editor_SizeChanged(object sender, EventArgs e)
        {
            ResizeContent();
        }

        /// <summary>
        /// Editor asks to show another editor
        /// </summary>
        void editor_EditorRequested(object sender, ObjectEventArgs<AnalysisEditor> e)
        {
            // Asking for the chart editor also clears the navigator selection, matching
            // RefreshContent, where a null selection means the chart itself.
            if (e.Object is ChartStyleEditor)
                GetViewModel().SelectItem(null);
            SetContent(e.Object);
        }

        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            // AskSaveChanges returns null when nothing is pending, so only an explicit false skips
            // the commit; null and true both commit.
            bool? save = AskSaveChanges(false);
            if (save == false)
                return;
            CommitChanges();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            if (Validate())
                CommitChanges();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the panel's SetReadOnly, this neither reloads values, disables the move
            // buttons nor resizes.
            GetCurrentContent().SetReadOnly();
        }

        void CommitChanges()
        {
            // Standalone editors are never committed to the data source.
            if (GetCurrentContent().IsStandalone())
                return;
            GetDataSource().Commit(true, true);
        }

        void UpdateMoveButtons()
        {
            // The move buttons are enabled exactly while the hosted editor has unsaved changes.
            SetMoveButtonsEnabled(IsContentLocked());
        }

        void SetMoveButtonsEnabled(bool enabled)
        {
            moveDownControl.IsEnabled = enabled;
            moveUpControl.IsEnabled = enabled;
        }

        public override bool Validate()
        {
            // Invalid input blocks the apply. With no pending changes, validation succeeds and
            // nothing is applied.
            if (!GetCurrentContent().IsValid())
                return false;
            if (!GetCurrentContent().HasChanges())
                return true;
            // Pending edits become a ChangeRecorder that is applied through the view model, and
            // the selection resets to the chart.
            ChangeRecorder change = GetCurrentContent().CreateSeries();
            GetViewModel().ApplyChange(change, false);
            GetViewModel().SelectItem(null);
            return true;
        }

        public bool IsContentLocked()
        {
            return GetCurrentContent() != null && GetCurrentContent().HasChanges();
        }

        public override bool? AskSaveChanges(bool cancelAllowed)
        {
            // Returns the dialog's answer when there are pending changes; otherwise null, meaning
            // there is nothing to save.
            if (IsContentLocked())
                return DialogHelper.ConfirmSaveChanges(this, cancelAllowed);
            return null;
        }

        public override void SetReadOnly(bool reload = true)
        {
            if (GetCurrentContent() != null)
            {
                GetCurrentContent().SetReadOnly();
                // With reload, the editor's values are reloaded, dropping any unsaved edits shown
                // in it.
                if (reload)
                    GetCurrentContent().LoadValues();
                SetMoveButtonsEnabled(false);
                ResizeContent();
            }
        }

        private void noteEditor_NoteChanged(object sender, NoteEventArgs e)
        {
            // The note is written straight to the analysis, and the project is flagged so it can
            // be saved.
            GetAnalysis().Note = noteEditor.Note;
            GetProject().IsChanged = true;
        }

        public void RefreshThumbnail()
        {
            if (GetCurrentContent() != null)
                thumbnailImage.Source = GetCurrentContent().GetIcon();
        }

        public void RefreshName()
        {
            if (GetCurrentContent() != null)
            {
                // The editor gets the analysis name before its full display name is read, so the
                // shown name uses it.
                GetCurrentContent().SetName(GetAnalysis().Name);
                nameText.Text = GetCurrentContent().GetFullDisplayName();
            }
        }

        public void LoadNote()
        {
            if (GetAnalysis() != null)
                noteEditor.Note = GetAnalysis().Note;
        }

        public override bool HasUnsavedChanges => false;
        #endregion
    }
}
