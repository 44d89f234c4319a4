/*
 * Drives a toolbar for the current column selection of a plain-mode workspace table: a "N columns
 * selected" caption, a column finder that can add a column it does not find, buttons for format,
 * values, metadata and lineage, and, for one column, profile and suggestion indicators. Update is
 * the entry point: it stores the table control, works out the column list, recomputes visibility
 * through SetAvailabilityOfControls, passes the table and columns to the finder and format box,
 * and then awaits ShowAutoProfileAndSuggestions. That method cancels any earlier run through the
 * two shared CancellationTokenSource fields. It profiles the single column on a worker thread,
 * then fetches suggestions, and drops any result whose own token was cancelled in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Workflow.ColumnBar
{
    /// <summary>
    /// ColumnBar User Control
    /// </summary>
    internal partial class ColumnBarControl : UserControl
    {
        #region const

        /// <summary>
        /// Caption that IndicateNoSuggestions writes to the suggestions indicator, also used as its
        /// reset state at the start of every profile run.
        /// </summary>
        private const string StrNoInsights = "No insights";

        #endregion

        #region fields

        /// <summary>
        /// Table control from the last Update call; null before the first call, which is why every
        /// button handler reaches it through "?.".
        /// </summary>
        private Workspace.WorkspaceTableControl _tblCtl;
        /// <summary>
        /// Null when there is no usable table or nothing is selected; otherwise the selected
        /// columns, or a one-item list holding the active column.
        /// </summary>
        private List<Workspace.WorkspaceTableColumn> _columns;
        /// <summary>
        /// Profile of the single column from the last run that completed; set to null at the start
        /// of each run.
        /// </summary>
        private ColumnProfile _profile;

        /// <summary>
        /// Replaced by each run of ShowAutoProfileAndSuggestions after the previous source is
        /// cancelled; runs check a local copy, so a stale run stops after its await even though the
        /// field now holds a newer source.
        /// </summary>
        private CancellationTokenSource _ctsProfile;
        private CancellationTokenSource _ctsSuggestions;

        #endregion

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ColumnBarControl()
        {
            InitializeComponent();

            UseLayoutRounding = false;

            // ColumnFormatTable is a type here, so this registration is static and holds a
            // delegate to this instance. control_Unloaded removes it again, and the next Loaded
            // adds it back.
            ColumnFormatTable.AddFormatChangedListener(columnFormatComboBox_FormatChanged);
            // Runs before any Update, so _tblCtl and _columns are null and the last branch
            // applies: only the "no columns" text shows, on the disabled background.
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Removing control_Reloaded before adding it again keeps one subscription even if Unloaded
        /// fires more than once before the next Loaded.
        /// </summary>
        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            ColumnFormatTable.RemoveFormatChangedListener(columnFormatComboBox_FormatChanged);
            Loaded -= control_Reloaded;
            Loaded += control_Reloaded;
        }

        /// <summary>
        /// Unsubscribes itself first, so the listener is added back once per unload and not on
        /// every later Loaded.
        /// </summary>
        private void control_Reloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= control_Reloaded;
            ColumnFormatTable.AddFormatChangedListener(columnFormatComboBox_FormatChanged);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Set the availability of controls.
        /// Controls that do not have applicability for the active table view mode are disabled.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // Three cases in order: columns selected, a table with no columns selected, or no
            // usable table at all.
            if (HasColumns)
            {
                WpfUtil.SetVisibility(false, tbNoColumns);
                // With 3 columns the caption reads "3 columns selected"; with one column the
                // caption and its separator are hidden.
                WpfUtil.SetVisibility(HasMultipleColumns, tbMultiple, sepAfterMultiple);
                if (HasMultipleColumns)
                {
                    tbMultiple.Text = _columns.Count + " columns selected";
                }

                // When the finder text matches no column, only the Add button replaces the column
                // panel, and the early return leaves format, indicators and background as they
                // were.
                if (columnFinder.HasNoMatch())
                {
                    WpfUtil.SetVisibility(true, btnAddColumn);
                    WpfUtil.SetVisibility(false, pnlExistingColumn);
                    return;
                }
                else
                {
                    WpfUtil.SetVisibility(true, pnlExistingColumn);
                    WpfUtil.SetVisibility(false, btnAddColumn);
                    WpfUtil.SetVisibility(true, cboFormat, sepAfterFormat);

                    WpfUtil.SetVisibility(HasSingleColumn, columnFinder, sepAfterColumnFinder,
                        btnValues, btnMetadata, btnLineage, sepAfterLineage);

                    // sepAfterLineage is also set by the previous call; this later call wins, so
                    // with one column but auto-profiling off the separator is hidden along with
                    // the indicators.
                    WpfUtil.SetVisibility(HasSingleColumn && AutoProfileColumn,
                        sepAfterLineage, suggestionsIndicator, sepAfterSuggestions,
                        errorIndicator, nullIndicator, textIndicator, numberIndicator, aggregationIndicator);
                    // Resets the suggestions indicator; a later profile run enables it again if it
                    // finds suggestions.
                    IndicateNoSuggestions();
                    Background = (Brush)FindResource(UtilTableV2.PlainTableColumnHandleBackgroundEnableKey);
                    // These buttons only work on calculated output, so they are disabled until the
                    // active action's first output has been calculated.
                    WpfUtil.EnableControls(_tblCtl.ActiveAction.FirstOutput.IsCalculated(),
                        cboFormat, btnLineage, btnValues, btnMetadata);
                }
            }
            else if (HasTable)
            {
                // A table with no selection shows just the finder, plus the Add button when the
                // typed text names no existing column.
                WpfUtil.SetVisibility(true, columnFinder, sepAfterColumnFinder);
                WpfUtil.SetVisibility(false, tbNoColumns, tbMultiple, sepAfterMultiple, pnlExistingColumn);
                WpfUtil.SetVisibility(columnFinder.HasNoMatch(), btnAddColumn);
            }
            else
            {
                WpfUtil.SetVisibility(true, tbNoColumns);
                WpfUtil.SetVisibility(false, tbMultiple, sepAfterMultiple, columnFinder, sepAfterColumnFinder,
                    btnAddColumn, pnlExistingColumn);
                Background = (Brush)FindResource(UtilTableV2.PlainTableColumnHandleBackgroundDisableKey);
            }
        }

        /// <summary>
        /// A table counts only in Plain view mode and once it has left the Initialised state; in
        /// any other case Update clears the column list.
        /// </summary>
        private bool HasTable => _tblCtl != null
                                && _tblCtl.ViewMode == TableViewMode.Plain
                                && _tblCtl.State != TableState.Initialised;
        private bool HasColumns => !CollectionUtil.IsListNullOrEmpty(_columns);
        private bool HasSingleColumn => (HasColumns && _columns.Count == 1);
        private bool HasMultipleColumns => (HasColumns && _columns.Count > 1);
        #region public methods

        /// <summary>
        /// Update the control for a new table control.
        /// </summary>
        /// <param name="tblCtl">A table control.</param>
        public async void Update(Workspace.WorkspaceTableControl tblCtl)
        {
            _tblCtl = tblCtl;
            if (HasTable)
            {
                // An explicit selection takes precedence over the active column, which is used
                // only when nothing is selected.
                if (_tblCtl.HasSelectedColumns)
                {
                    _columns = _tblCtl.SelectedTableColumns;
                }
                else if (_tblCtl.ActiveTableColumn != null)
                {
                    _columns = new List<Workspace.WorkspaceTableColumn>(1) { _tblCtl.ActiveTableColumn };
                }
                else
                {
                    _columns = null;
                }
            }
            else
            {
                _columns = null;
            }
            SetAvailabilityOfControls();
            columnFinder.SetTableControl(_tblCtl);
            cboFormat.SetWorkspaceTable(_tblCtl);
            cboFormat.Columns = _columns;  // Must be after SetWorkspaceTable

            if (HasSingleColumn)
            {
                // The metadata button icon shows whether the single column still has its default
                // metadata.
                btnMetadata.Image = ResourceLoader.GetImage(_columns[0].HasDefaultMetadata ?
                        "col_metadata_none_detail_16" : "col_metadata_auto_16");
            }
            // Each Update starts a fresh profile run, which cancels the run started by the
            // previous Update.
            await ShowAutoProfileAndSuggestions();
        }

        #endregion

        #region event handlers

        private void columnFinder_ExistingColumnEntered(object sender, StringEventArgs e)
        {
            SetAvailabilityOfControls();
            btnAddColumn.Text = string.Empty;
        }

        private void columnFinder_NonExistentColumnEntered(object sender, StringEventArgs e)
        {
            SetAvailabilityOfControls();
            // The Add button caption is built from the typed text passed through
            // ContractsUtil.ColumnName.
            btnAddColumn.Text = "Add " + ContractsUtil.ColumnName(e.Value);
        }

        private void columnFinder_SelectedColumnsChanged(object sender, EventArgs e)
        {
            // Re-runs the whole Update with the same table, so the column list, visibility and
            // profile follow the new selection.
            Update(_tblCtl);
        }

        private void btnAddColumn_Click(object sender, RoutedEventArgs e)
        {
            AddColumn();
        }

        private void btnValues_Click(object sender, RoutedEventArgs e)
        {
            _tblCtl?.WorkArea.AppControl.ToolWindowManager.ShowDataProfiler();
        }

        private void btnMetadata_Click(object sender, RoutedEventArgs e)
        {
            _tblCtl?.WorkArea.AppControl.ToolWindowManager.ShowMetadataEditor();
        }

        private void btnLineage_Click(object sender, RoutedEventArgs e)
        {
            _tblCtl?.WorkArea.AppControl.ToolWindowManager.ShowLineage();
        }

        private void suggestionsIndicator_Click(object sender, RoutedEventArgs e)
        {
            _tblCtl?.WorkArea.AppControl.ToolWindowManager.ShowSuggestions();
        }

        private void columnFormatComboBox_FormatChanged(object sender, EventArgs e)
        {
            // Update aggregation indicator
            if (AutoProfileColumn && HasSingleColumn)
            {
                // Recomputes the aggregation summary so it reflects the new format; the indicator
                // is only shown for a single auto-profiled column.
                aggregationIndicator.RefreshSummary(true);
            }
        }

        #endregion

        #endregion

        #region properties

        /// <summary>
        /// Automatically profile column and set suggestion indicators.
        /// </summary>
        public bool AutoProfileColumn { get; set; } = true;

        /// <summary>
        /// Type of aggregation to use for numeric columns
        /// </summary>
        public ColumnStatistic AggregationType
        {
            get => aggregationIndicator.GetSelectedStatistic();
            set => aggregationIndicator.SetSelectedStatistic(value);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Add a Column AccAction.
        /// </summary>
        private void AddColumn()
        {
            // Same condition that shows the Add button: a table exists and the finder text matches
            // no column.
            if (_tblCtl != null && columnFinder.HasNoMatch())
            {
                // The new column is placed after the table's active column, using the finder text
                // as its name.
                ActionAccelerator.AddAddColumnsAction(columnFinder.Text,
                    new ColumnPositionRule(ColumnPosition.After, String.Empty, _tblCtl.ActiveColumnName));
                // Clearing the text and hiding the button stops a second click from adding the
                // same column again.
                columnFinder.Text = string.Empty;
                WpfUtil.SetVisibility(false, btnAddColumn);
            }
        }

        private async Task ShowAutoProfileAndSuggestions()
        {
            // Cancelling before anything is reset makes a run that is still awaiting see its own
            // token cancelled and return without overwriting the indicators.
            _ctsProfile?.Cancel();
            _ctsSuggestions?.Cancel();
            _profile = null;
            IField field = null;
            IDataset dataset = null;
            ClearIndicators();

            if (HasTable && HasColumns)
            {
                if (AutoProfileColumn && HasSingleColumn)
                {
                    // Get dataset
                    if (_tblCtl.OverrideDataset == null)
                    {
                        var opt = _tblCtl.ActiveAction.FirstOutput;
                        if (opt.IsCalculated())
                        {
                            dataset = opt.Dataset;

                            // Find field
                            var fieldOpt = dataset.FindField(_columns[0].Name);
                            if (fieldOpt.IsSome())
                            {
                                field = fieldOpt.Value;
                            }
                        }
                    }
                    else
                    {
                        dataset = _tblCtl.OverrideDataset;
                        var fieldOpt = dataset.FindField(_columns[0].Name);
                        if (fieldOpt.IsSome())
                        {
                            field = fieldOpt.Value;
                        }
                    }
                }
                if (dataset != null && field != null && HasSingleColumn)
                {
                    errorIndicator.ColumnName = field.Name;
                    nullIndicator.ColumnName = field.Name;
                    textIndicator.ColumnName = field.Name;
                    numberIndicator.ColumnName = field.Name;

                    // Set the column aggregation indicator
                    aggregationIndicator.SetCurrentColumn(field.MetaColumn);

                    try
                    {
                        _ctsProfile = new CancellationTokenSource();
                        // Local copy, so the check after the await tests this run's source even if
                        // a newer run has already replaced the field.
                        var ctsProfile = _ctsProfile;
                        var columnName = _columns[0].Name;
                        // The profile is computed on the thread pool; the token is passed both to
                        // Task.Run and to GetProfile, so cancellation can arrive as an exception
                        // or as a flag.
                        var t = Task.Run(() => dataset.GetProfile(columnName, ctsProfile.Token), ctsProfile.Token);
                        var pOpt = await t;
                        // Covers cancellation that finished without throwing; the newer run owns
                        // the indicators.
                        if (ctsProfile.IsCancellationRequested)
                        {
                            return;
                        }
                        // A profile result of None becomes null, which the indicators receive in
                        // the same way as the no-field case.
                        _profile = pOpt.IsSome() ? pOpt.Value : null;

                        // Update indicators
                        errorIndicator.Update(_profile);
                        nullIndicator.Update(_profile);
                        textIndicator.Update(_profile);
                        numberIndicator.Update(_profile);
                        aggregationIndicator.SetCurrentProfile(_profile);
                    }
                    catch (OperationCanceledException)
                    {
                        // A newer selection has taken over and shows its own profile and
                        // suggestions.
                        return;
                    }
                }
                else
                {
                    // No dataset, no matching field, or not exactly one column: every indicator is
                    // given a null profile.
                    errorIndicator.Update(null);
                    nullIndicator.Update(null);
                    textIndicator.Update(null);
                    numberIndicator.Update(null);
                    aggregationIndicator.SetCurrentProfile(null);
                }

                // Get suggestions
                var sField = field as Field;
                // A non-null sField means the profile branch above ran, so _ctsProfile was just
                // created there; suggestions are skipped if that profile run was cancelled.
                if (sField != null && HasSingleColumn && _ctsProfile.IsCancellationRequested == false)
                {
                    try
                    {
                        _ctsSuggestions = new CancellationTokenSource();
                        var ctsSuggestions = _ctsSuggestions;
                        // After the run, the indicator reads sField.Column.Suggestions: for
                        // example, two entries give a caption built by QuantityString with "
                        // suggestion" and enable the indicator.
                        var t = Task.Run(() => SuggestionRunner.GetSuggestions(sField, ctsSuggestions.Token, null));
                        var tOpt = await t;
                        // A newer run has started, so this run leaves the suggestions indicator to
                        // it.
                        if (ctsSuggestions.IsCancellationRequested)
                        {
                            return;
                        }

                        if (OptionExt.IsSome(sField.Column.Suggestions) && sField.Column.Suggestions.Value.Length > 0)
                        {
                            suggestionsIndicator.Text = sField.Column.Suggestions.Value.Length.QuantityString(" suggestion");
                            suggestionsIndicator.SetIconVisible(true);
                            WpfUtil.EnableControls(true, suggestionsIndicator);
                        }
                        else
                        {
                            IndicateNoSuggestions();
                        }
                    }
                    catch (AggregateException)
                    {
                        // Just pass
                    }
                    catch (OperationCanceledException)
                    {
                        // Just pass
                    }
                }
                else
                {
                    IndicateNoSuggestions();
                }
            }
        }

        /// <summary>
        /// Puts every indicator back to its empty state before a new run, so values from the
        /// previous column never stay on screen.
        /// </summary>
        private void ClearIndicators()
        {
            errorIndicator.Clear();
            nullIndicator.Clear();
            textIndicator.Clear();
            numberIndicator.Clear();
            aggregationIndicator.Reset();
            IndicateNoSuggestions();
        }

        private void IndicateNoSuggestions()
        {
            suggestionsIndicator.Text = StrNoInsights;
            suggestionsIndicator.SetIconVisible(false);
            WpfUtil.EnableControls(false, suggestionsIndicator);
        }

        /// <summary>
        /// Turning auto-profiling on or off changes which indicators are visible and restarts the
        /// profile run under the new setting.
        /// </summary>
        public async void HandleAutoProfileColumnChanged(bool autoProfileColumn)
        {
            AutoProfileColumn = autoProfileColumn;
            SetAvailabilityOfControls();
            await ShowAutoProfileAndSuggestions();
        }

        #endregion
    }
}
