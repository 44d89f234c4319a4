/*
 * Drives the column bar above a workspace table. Update reads the table's selected or active
 * column into _columns. It then shows or hides the bar's parts for the no-table, no-column,
 * one-column and several-column cases, and passes the table and columns on to the column finder
 * and the format box. For a single column with auto-profile on, that column is profiled off the UI
 * thread and the result is fed to the indicator controls, followed by a suggestions analysis whose
 * count is shown afterwards. A CancellationTokenSource shared across calls lets each new update
 * abandon the previous profile run, and the buttons open tool windows through the table's work
 * area.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Editors;
using Microsoft.FSharp.Core;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Suggestions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.Controls.ColumnBar
{
    internal partial class ColumnBarControl
    {
        #region Properties and Fields

        /// <summary>
        /// The table the bar currently describes. It is null until Update is given one, and every
        /// button handler reaches the tool windows through it.
        /// </summary>
        private WorkspaceTableControl _tblCtl;

        /// <summary>
        /// When false, the profile indicators stay hidden and no profile or suggestions run
        /// happens. It is changed at runtime through HandleAutoProfileColumnChanged.
        /// </summary>
        public bool AutoProfileColumn { set; get; } = true;

        public ColumnBarControl()
        {
            InitializeComponent();
            // The registration is undone on Unloaded, so the format box does not keep calling this
            // control after it leaves the visual tree.
            ColumnFormatComboBox.AddColumnsChanged(columnFormatComboBox_FormatChanged);
            Unloaded += (s, e) => { ColumnFormatComboBox.RemoveColumnsChanged(columnFormatComboBox_FormatChanged); };
            // Added again when the control is loaded anew; removing first keeps one registration.
            Loaded += (s, e) => { ColumnFormatComboBox.RemoveColumnsChanged(columnFormatComboBox_FormatChanged); ColumnFormatComboBox.AddColumnsChanged(columnFormatComboBox_FormatChanged); };

            // Nothing is set yet, so the bar starts in the no-table layout.
            SetAvailabilityOfControls();
        }

        #endregion

        # region Private Methods

        /// <summary>
        /// Picks one of three layouts. Without a table, only the no-columns text shows, on the
        /// disabled background. With a table but no column, only the column finder shows. With
        /// columns, the format box shows, single-column tools appear for exactly one column, and
        /// the indicators appear only if auto-profile is also on. For example, three selected
        /// columns give "3 selected columns" and hide the finder, values, metadata and lineage
        /// buttons.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            if (!HasColumns)
            {
                if (!HasTable)
                {
                    WpfUtil.SetVisibility(true, tbNoColumns);
                    WpfUtil.SetVisibility(false, tbMultiple, sepAfterMultiple, columnFinder, sepAfterColumnFinder,
                        cboFormat, sepAfterFormat, btnValues, btnMetadata, sepAfterValuesMetadata,
                        btnLineage, sepAfterLineage, errorIndicator, nullIndicator, textIndicator,
                        numberIndicator, aggregationIndicator, suggestionsIndicator);
                    Background = (Brush) FindResource("GradientBrush_ColumnBar_Disabled");
                }
                else
                {
                    WpfUtil.SetVisibility(true, columnFinder, sepAfterColumnFinder);
                    WpfUtil.SetVisibility(false, tbNoColumns, tbMultiple, sepAfterMultiple, cboFormat,
                        sepAfterFormat, btnValues, btnMetadata, sepAfterValuesMetadata, btnLineage, sepAfterLineage,
                        errorIndicator, nullIndicator, textIndicator, numberIndicator, aggregationIndicator,
                        suggestionsIndicator);
                    Background = (Brush) FindResource("GradientBrush_ColumnBar");
                }
            }
            else
            {
                WpfUtil.SetVisibility(false, tbNoColumns);
                WpfUtil.SetVisibility(HasMultipleColumns, tbMultiple, sepAfterMultiple);
                if (HasMultipleColumns)
                    tbMultiple.Text = $"{_columns.Count} selected columns";
                WpfUtil.SetVisibility(true, cboFormat, sepAfterFormat);
                WpfUtil.SetVisibility(HasSingleColumn, columnFinder, sepAfterColumnFinder, btnValues, btnMetadata,
                    sepAfterValuesMetadata, btnLineage);
                WpfUtil.SetVisibility(HasSingleColumn && AutoProfileColumn, sepAfterLineage, errorIndicator,
                    nullIndicator, textIndicator, numberIndicator, aggregationIndicator);
                // The suggestions indicator is hidden here in every case; only
                // ShowAutoProfileAndSuggestions reveals it, once analysis finds suggestions.
                WpfUtil.SetVisibility(false, suggestionsIndicator);
                Background = (Brush) FindResource("GradientBrush_ColumnBar");
                // Format, lineage, values and metadata stay visible but are disabled until the
                // active action's first output has been calculated.
                WpfUtil.EnableControls(MetaDataset.IsCalculated(_tblCtl.ActiveAction.FirstOutput),
                    cboFormat, btnLineage, btnValues, btnMetadata);
            }
        }

        #endregion

        #region External Stuff

        private bool HasTable => _tblCtl != null;
        /// <summary>
        /// An empty list counts as no columns, the same as null.
        /// </summary>
        private bool HasColumns =>
            !CollectionUtil.IsListNullOrEmpty(_columns);

        private bool HasSingleColumn => HasColumns && _columns.Count == 1;

        private bool HasMultipleColumns => HasColumns && _columns.Count > 1;
        /// <summary>
        /// Must be called whenever the table or its selection changes. Selected columns take
        /// priority over the active column, which is wrapped in a one-element list. With neither,
        /// or with no table, _columns becomes null.
        /// </summary>
        public void Update(WorkspaceTableControl tblCtl)
        {
            _tblCtl = tblCtl;
            if (HasTable)
            {
                if (_tblCtl.HasSelectedColumns)
                    _columns = _tblCtl.SelectedTableColumns;
                else if (_tblCtl.ActiveTableColumn != null)
                    _columns = new List<WorkspaceTableColumn> {_tblCtl.ActiveTableColumn};
                else
                    _columns = null;
            }
            else
            {
                _columns = null;
            }

            // _columns must be set before this call, because both the layout and the later profile
            // run read it.
            SetAvailabilityOfControls();
            columnFinder.Refresh(_tblCtl);
            cboFormat.SetTable(_tblCtl);
            cboFormat.Columns = _columns;
            ShowAutoProfileAndSuggestions();
            // The metadata button image shows whether the column's metadata is still the default.
            if (HasSingleColumn)
            {
                btnMetadata.Image = ImageResources.FromResource(_columns[0].HasDefaultMetadata
                    ? "SingleMetadataColumn.layeredimage"
                    : "MultiMetadataColumn.layeredimage");
            }
        }

        /// <summary>
        /// Re-reads the selection from the same table, so the whole bar follows the finder's
        /// choice.
        /// </summary>
        private void columnFinder_SelectedColumnsChanged(object sender, EventArgs e)
        {
            Update(_tblCtl);
        }

        #endregion

        private void btnValues_Click(object sender, RoutedEventArgs e)
        {
            _tblCtl.WorkArea.AppControl.ToolWindowManager.ShowColumnValuesForDisplay();
        }

        private void btnMetadata_Click(object sender, RoutedEventArgs e)
        {
            _tblCtl.WorkArea.AppControl.ToolWindowManager.ShowColumnMetadata();
        }

        private void btnLineage_Click(object sender, RoutedEventArgs e)
        {
            _tblCtl.WorkArea.AppControl.ToolWindowManager.ShowColumnLineage();
        }

        private void suggestionsIndicator_Click(object sender, RoutedEventArgs e)
        {
            _tblCtl.WorkArea.AppControl.ToolWindowManager.ShowSuggestionResults();
        }

        /// <summary>
        /// A format change only refreshes the aggregation indicator, and only when that indicator
        /// is shown, which means one column with auto-profile on.
        /// </summary>
        private void columnFormatComboBox_FormatChanged(object sender, EventArgs e)
        {
            if (AutoProfileColumn && HasSingleColumn)
                aggregationIndicator.SetAggregations(true);
        }

        public AggregationKind AggregationType
        {
            set { aggregationIndicator.AggregationIndicatorSetType(value); }
            get { return aggregationIndicator.AggregationIndicatorGetType(); }
        }

        #region Async call of renderers and auto-profile

        /// <summary>
        /// Shared between runs of ShowAutoProfileAndSuggestions. Cancelling it stops the previous
        /// run's background work and makes that run return without touching the indicators.
        /// </summary>
        private CancellationTokenSource _cts;
        private ColumnProfile _profile;
        private List<WorkspaceTableColumn> _columns;

        /// <summary>
        /// This is async void, so callers continue at the first await and get no exception back.
        /// Any earlier run is cancelled and _profile is cleared before anything else happens.
        /// </summary>
        private async void ShowAutoProfileAndSuggestions()
        {
            _cts?.Cancel();
            _profile = null;
            IField firstSelectedColumn = null;
            IDataset data = null;
            if (AutoProfileColumn && HasSingleColumn)
            {
                // When the override dataset is set, it is profiled directly. Otherwise the active
                // action's first output is used only once it is calculated; an uncalculated output
                // leaves data null, and the indicators are cleared.
                if (_tblCtl.OverrideDataset == null)
                {
                    var ds = _tblCtl.ActiveAction.FirstOutput;
                    if (MetaDataset.IsCalculated(ds))
                    {
                        data = ds.Dataset;
                        // FindField returns an F# option. A missing field leaves
                        // firstSelectedColumn null, which leads to the clearing branch.
                        var fieldOption = data.FindField(_columns[0].Name);
                        if (OptionExt.IsSome(fieldOption))
                            firstSelectedColumn = fieldOption.Value;
                    }
                }
                else
                {
                    data = _tblCtl.OverrideDataset;
                    var fieldOption = data.FindField(_columns[0].Name);
                    if (OptionExt.IsSome(fieldOption))
                        firstSelectedColumn = fieldOption.Value;
                }
            }

            if (data != null && firstSelectedColumn != null && HasSingleColumn)
            {
                errorIndicator.ColumnName = firstSelectedColumn.Name;
                nullIndicator.ColumnName = firstSelectedColumn.Name;
                textIndicator.ColumnName = firstSelectedColumn.Name;
                numberIndicator.ColumnName = firstSelectedColumn.Name;
                // Column names and aggregations are set straight from metadata, before the profile
                // arrives.
                aggregationIndicator.SetAggregations(firstSelectedColumn.MetaColumn);
                _cts = new CancellationTokenSource();
                try
                {
                    // A local copy is captured so the checks after each await test this run's own
                    // token, even after a newer call has replaced _cts.
                    var cts = _cts;
                    var columnName = _columns[0].Name;
                    // Do the autoprofile asynchronously
                    var profileOption = await Task.Run(
                        () => data.GetProfile(columnName, cts.Token), cts.Token);
                    // A newer call cancelled this run during profiling; returning keeps the stale
                    // result off the indicators.
                    if (cts.IsCancellationRequested)
                        return;
                    // Get the data
                    _profile = OptionExt.IsSome(profileOption) ? profileOption.Value : null;
                    errorIndicator.ProfileSetParent(_profile);
                    nullIndicator.ProfileSetParent(_profile);
                    textIndicator.ProfileSetParent(_profile);
                    numberIndicator.ProfileSetParent(_profile);
                    aggregationIndicator.ProfileSetParent(_profile);
                    // Ask for suggestions on this (single) column
                    var suggestionsColumn = firstSelectedColumn as Field;
                    if (suggestionsColumn != null)
                    {
                        await Task.Run(() => SuggestionManager.Analyze(
                            suggestionsColumn, cts.Token, null));
                        if (cts.IsCancellationRequested)
                            return;
                        // Show suggestions completely asynchronously and after the fact
                        if (suggestionsColumn.Column.Suggestions != FSharpOption<SuggestionBase[]>.None &&
                            suggestionsColumn.Column.Suggestions.Value.Length > 0)
                        {
                            suggestionsIndicator.Text = ContractsUtil.QuantityString(
                                suggestionsColumn.Column.Suggestions.Value.Length,
                                "Suggestion");
                            WpfUtil.SetVisibility(true, suggestionsIndicator);
                        }
                        else
                        {
                            suggestionsIndicator.Text = string.Empty;
                            WpfUtil.SetVisibility(false, suggestionsIndicator);
                        }
                    }
                    else
                    {
                        WpfUtil.SetVisibility(false, suggestionsIndicator);
                    }
                }
                catch (AggregateException)
                {
                }
                catch (OperationCanceledException)
                {
                }
            }
            else
            {
                // Without data, a resolved field or a single column, every indicator drops its
                // profile and the suggestions text is cleared.
                errorIndicator.ProfileSetParent(null);
                nullIndicator.ProfileSetParent(null);
                textIndicator.ProfileSetParent(null);
                numberIndicator.ProfileSetParent(null);
                aggregationIndicator.ProfileSetParent(null);
                suggestionsIndicator.Text = string.Empty;
                WpfUtil.SetVisibility(false, suggestionsIndicator);
            }
        }

        /// <summary>
        /// The flag is set first so that both the layout and the profile run see the new value.
        /// Turning it off sends the profile run into its clearing branch.
        /// </summary>
        public void HandleAutoProfileColumnChanged(bool autoProfileColumn)
        {
            AutoProfileColumn = autoProfileColumn;
            SetAvailabilityOfControls();
            ShowAutoProfileAndSuggestions();
        }

        #endregion
    }
}
