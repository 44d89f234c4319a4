/*
 * Queues the active dataset for background suggestion profiling when the dialog loads, moves a
 * progress bar as each field reports in, and once the whole dataset is reported builds one list
 * item per field for the left-hand list. Selecting an item fills the suggestion list, or shows an
 * explanatory text when the column has none. The column profiler button closes the dialog and
 * opens the profile for the selected column. Both runner callbacks marshal their UI updates
 * through the Dispatcher. Settings are read in the constructor and written back on closing, after
 * any pending profiling has been cancelled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Workspace;
using Views;

namespace Morph.Workflow.Suggestions {
    
    /// <summary>Dialog used for showing suggestions for data improvements in a dataset.</summary>
    internal partial class SuggestionsDialog : DialogWindowBase {

        #region Class Members
        
        public const int DefaultWidth = 700;
        public const int DefaultHeight = 500;

        /// <summary>
        /// Created in window_Loaded and its token is handed to the runner, so closing the dialog
        /// can stop queued work.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Holds one item per dataset field, including fields without suggestions, and is rebuilt
        /// on every ShowData call; the filtered view shown in the list is a separate list.
        /// </summary>
        private List<SuggestionListItem> _insights = new List<SuggestionListItem>();

        /// <summary>
        /// Set once the whole dataset has been reported; it switches the dialog from the progress
        /// panel to the data grid.
        /// </summary>
        private bool _isCalculated;
        /// <summary>
        /// Counts field callbacks, whatever their calculated flag, and drives the progress
        /// percentage.
        /// </summary>
        private int calculatedCount;
        #endregion


        #region [Constructor

        /// <summary>
        /// The list view columns are added before ReadSettings applies saved column widths to them.
        /// Dataset is not set yet here, because the object initializer in ShowSuggestionsDialog
        /// runs after the constructor.
        /// </summary>
        public SuggestionsDialog() {
            InitializeComponent();
            this.InitializeListView();
            this.ReadSettings();
        }
        #endregion


        #region Properties
        
        public Dataset Dataset { get; private set; }

        public TableViewControl TableViewControl { get; private set; }

        #endregion


        #region Window Events

        /// <summary>
        /// Handles the Initilized event.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e) {
            // Must handle SizeChanged manually. Size to content doesn't work in Resizable windows.
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }


        /// <summary>
        /// Profiling is cancelled first so no callback arrives while settings are saved and the
        /// window closes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            // Cancel data profiling if necessary
            this.Cancel();

            // Save settings
            this.SaveSettings();

            base.OnClosing(e);
        }


        /// <summary>Handles initial controls.</summary>
        private void window_Loaded(object sender, RoutedEventArgs e) {
            // At this point _isCalculated is false and nothing is selected, so only the progress
            // panel shows and the profiler button is disabled.
            this.SetAvailabilityOfControls();

            DatasetCallbacks callbacks = new DatasetCallbacks {
                DatasetChanged = this.HandleAllFieldsCalculated,
                FieldChanged = this.HandleFieldCalculated
            };

            this._cts = new CancellationTokenSource();
            SuggestionRunner.EnqueueDataset(this.Dataset, callbacks, this._cts.Token);
        }


        /// <summary>Called when dialog size changed.</summary>
        private void window_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Keep the columns pane narrow enough that the splitter and the suggestions pane at
            // its MinWidth still fit, with 10 spare for the grid margin. E.g. width 700, splitter
            // 5, MinWidth 200 gives MaxWidth 485. On a very narrow window this stays at 0.
            double maxWidth = System.Math.Max(0, e.NewSize.Width - this.colSplitter.ActualWidth - this.colInsights.MinWidth - 10);
            this.colColumns.MaxWidth = maxWidth;

            // When the current columns pane plus the splitter and the suggestions minimum no
            // longer fit, the columns pane is shrunk to maxWidth. E.g. a width of 600 with columns
            // at 450 gives 450 + 5 + 200 = 655 > 600, so the columns pane becomes 385.
            if (e.NewSize.Width < this.colColumns.ActualWidth + this.colSplitter.ActualWidth + this.colInsights.MinWidth) {
                this.colColumns.Width = new GridLength(maxWidth);
            }
        }

        #endregion


        #region Private Methods

        /// <summary>Called when all fields were profiled.</summary>
        private void HandleAllFieldsCalculated(Dataset ds) {
            // The flag is set before ShowData so that SetAvailabilityOfControls, reached through
            // HandleSelectionChanged, hides the progress panel.
            this._isCalculated = true;
            this.Dispatcher.Invoke(this.ShowData);
        }


        private void HandleFieldCalculated(Dataset ds, Field fld, bool calculated) {
            this.calculatedCount++;
            // Gives a percentage of fields done: 3 of 12 fields gives 25.
            this.Dispatcher.Invoke(() => this.pbProgress.Value = ((double)(this.calculatedCount) / ds.Fields.Length) * 100);
        }


        /// <summary>Initialize listview with its listview columns</summary>
        private void InitializeListView() {
            // Each column gets a header, the bound property name (kept in step with the property
            // through nameof) and a width.
            this.lvwItems.AddColumn(Resources.rst_SuggestionsDialog_ColumnName, nameof(SuggestionListItem.ColumnName), 140);
            this.lvwItems.AddColumn(Resources.rst_Shared_CountColumnHeader, nameof(SuggestionListItem.SuggestionCount), 83);
            this.lvwItems.SetEmptyAction(this.HandleSelectionChanged);
            this.lvwItems.SetItemType(typeof(SuggestionListItem));
        }


        /// <summary>Shows the data in the listview.</summary>
        private void ShowData() {
            if (this.Dataset != null) {
                this._insights = new List<SuggestionListItem>();
                foreach (Field fld in this.Dataset.Fields) {
                    // A field whose suggestions are absent gets a null list, so it can still be
                    // listed when columns without insights are shown.
                    if (fld.Column.Suggestions.IsSome()) {
                        this._insights.Add(new SuggestionListItem(fld, fld.Column.Suggestions.Value));
                    }
                    else {
                        this._insights.Add(new SuggestionListItem(fld, null));
                    }
                }

                if (this.ShowColumnsWithoutInsights) {
                    this.lvwItems.SetItemsSource(this._insights);
                }
                else {
                    // Only columns with at least one suggestion are listed.
                    this.lvwItems.SetItemsSource(this._insights.Where(x => x.SuggestionCount > 0).ToList());
                }

                this.lvwItems.RefreshFocusVisuals();
            }
            else {
                this._insights = null;
                this.lvwItems.SetAutoScrollEnabled(false);
            }

            // The right-hand pane is refreshed because the listed items have just been replaced.
            this.HandleSelectionChanged();
        }


        private void ShowColumnProfiler() {
            SuggestionListItem item = this.lvwItems.GetSelectedItem() as SuggestionListItem;

            if (item != null) {
                // Setting DialogResult closes a dialog opened with ShowDialog, so the profile
                // opens after this dialog goes away.
                this.DialogResult = true;
                // The index is found by matching the item's column name against the dataset's
                // field names.
                int idx = this.Dataset.FieldNames.ToList().IndexOf(item.ColumnName);
                this.TableViewControl.DataGrid.RightClickColumnHandler(idx, -1);
                Global.WorkflowAppControl.ToolWindowManager.ShowColumnProfile(null);
            }
        }


        /// <summary>Cancel data profiling</summary>
        private void Cancel() {
            this._cts?.Cancel();
            // Clearing the field makes a second call, e.g. from a later close, do nothing.
            this._cts = null;
        }

        #endregion


        #region Control Events

        private void btnColumnProfiler_Click(object sender, RoutedEventArgs e) {
            this.ShowColumnProfiler();
        }


        private void ctlList_FilterApplied(object sender, System.EventArgs e) {
            // Applying a filter from the suggestion list closes the dialog with a true result.
            this.DialogResult = true;
        }

        private void chkShowColumnsWithoutInsights_CheckedUnchecked(object sender, RoutedEventArgs e) {
            // Rebuilds the list so the new checkbox state filters it.
            this.ShowData();
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Covers three cases: a column with suggestions fills the list, a column without any
        /// explains that, and no selection asks the user to pick a column.
        /// </summary>
        private void HandleSelectionChanged() {
            if (this.SelectedItem != null) {
                if (this.SelectedItem.SuggestionCount > 0) {
                    this.ctlList.Populate(this.SelectedItem.Suggestions, this.SelectedItem.Field);
                    this.tbNoSuggestions.Text = string.Empty;
                }
                else {
                    this.ctlList.Clear();
                    this.tbNoSuggestions.Text = Resources.rst_SuggestionsDialog_NoInsightsForColumnExplanation1 + ContractsUtil.ColumnName(this.SelectedItem.ColumnName) + Resources.rst_SuggestionsDialog_NoInsightsForColumnExplanation2;
                }
            }
            else {
                this.tbNoSuggestions.Text = Resources.rst_SuggestionsDialog_SelectAColumn;
            }

            this.SetAvailabilityOfControls();
        }

        /// <summary>
        /// Read from the list each time; null when nothing is selected.
        /// </summary>
        private SuggestionListItem SelectedItem => this.lvwItems.GetSelectedItem() as SuggestionListItem;


        /// <summary>Sets availability of the controls.</summary>
        private void SetAvailabilityOfControls() {
            WpfUtil.SetVisibility(!this._isCalculated, this.pnlProgress);
            WpfUtil.SetVisibility(this._isCalculated, this.gridData);
            // The suggestion list and the explanation text are shown in complementary cases, so
            // exactly one of them is visible.
            WpfUtil.SetVisibility(this.SelectedItem != null && this.SelectedItem.SuggestionCount > 0, this.ctlList);
            WpfUtil.SetVisibility(this.SelectedItem == null || this.SelectedItem.SuggestionCount == 0, this.tbNoSuggestions);

            WpfUtil.EnableControls(this.SelectedItem != null, this.btnColumnProfiler);
        }

        #endregion


        #region Settings

        private bool ShowColumnsWithoutInsights {
            // An indeterminate checkbox counts as unchecked.
            get => this.chkShowColumnsWithoutInsights.IsChecked.GetValueOrDefault();
            set => this.chkShowColumnsWithoutInsights.IsChecked = value;
        }


        public string ColumnsAreaWidth {
            // The width is stored as a string through ConfigurationUtil, so it can travel in the
            // layout note setting.
            get => ConfigurationUtil.GridLengthToString(this.colColumns.Width);
            set => ConfigurationUtil.SetGridLengthFromString(value, gridLength => this.colColumns.Width = gridLength);
        }


        /// <summary>Reads and applies the settings.</summary>
        private void ReadSettings() {
            LayoutSettings3 cfgSuggestionsDialog = Global.Configuration.SuggestionsDialogConfiguration;

            // Window
            ConfigurationUtil.ReadWindowLocationAndSize(this, cfgSuggestionsDialog.GetWindowSize());
            ColumnWidthConfiguration.ApplyColumnWidths(lvwItems, cfgSuggestionsDialog.GetIntListSettings());
            // The checkbox state is kept in the IsDocked slot and the pane width in the layout
            // note; SaveSettings writes the same slots back.
            this.ShowColumnsWithoutInsights = cfgSuggestionsDialog.GetIsDocked();
            this.ColumnsAreaWidth = cfgSuggestionsDialog.GetLayoutNote();

        }


        /// <summary>Saves the settings.</summary>
        private void SaveSettings() {
            LayoutSettings3 cfgSuggestionsDialog = Global.Configuration.SuggestionsDialogConfiguration;

            // Window
            ConfigurationUtil.SaveWindowLocationAndSize(this, cfgSuggestionsDialog.GetWindowSize());
            ColumnWidthConfiguration.SaveColumnWidths(lvwItems, cfgSuggestionsDialog.GetIntListSettings());
            cfgSuggestionsDialog.SetIsDocked(this.ShowColumnsWithoutInsights);
            cfgSuggestionsDialog.SetLayoutNote(this.ColumnsAreaWidth);
        }



        /// <summary>Shows the dialog.</summary>
        public static void ShowSuggestionsDialog(TableViewControl tblCtl, Window owner) {
            // Dataset and TableViewControl are set before ShowDialog raises Loaded, which queues
            // Dataset for profiling.
            new SuggestionsDialog {
                TableViewControl = tblCtl,
                Dataset = tblCtl.GetActiveDataset(),
                Owner = owner
            }.ShowDialog();
        }

        #endregion

    }
}
