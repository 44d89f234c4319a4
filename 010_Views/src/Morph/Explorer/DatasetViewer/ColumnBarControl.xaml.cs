/*
 * Drives the bar above a dataset grid that shows tools and profile statistics for the selected
 * column. Update stores the grid, shows or hides controls based on the current selection, points
 * the column finder and format box at the grid, and then starts ShowAutoProfile. Profiling runs on
 * a background task guarded by a cancellation source shared between calls, so each new call
 * cancels the previous one and only the latest result reaches the four count indicators and the
 * aggregation indicator. The selection checks read the grid afresh each time they are evaluated.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Views;
using OperationCanceledException = System.OperationCanceledException;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Morph.Explorer.DatasetViewer
{
    /// <summary>
    /// Interaction logic for ColumnBarControl.xaml
    /// </summary>
    internal partial class ColumnBarControl : UserControl
    {
        /// <summary>
        /// Determines if columns are automatically profiled or not. Defaults to true.
        /// If set to true, the column profiling is only visible if just a single column is selected.
        /// If set to false, the full profile statistics for a column are never shown.
        /// </summary>
        public bool AutoProfileColumn { get; set; } = true;

        public ColumnBarControl()
        {
            InitializeComponent();

            // Called before any profile has been assigned, so the indicators start in their count
            // display mode.
            errorIndicator.ShowErrorCounts();
            nullIndicator.ShowNullCounts();
            textIndicator.ShowTextCounts();
            numberIndicator.ShowNumberCounts();
        }

        private DatasetGridControl? _datasetGrid = null;

        /// <summary>
        /// Cancellation source of the profile run in progress; replaced on every run and cancelled
        /// at the start of the next.
        /// </summary>
        private CancellationTokenSource? _cts = null;

        /// <summary>
        /// Latest profile result, or null while none is available or after it has been cleared.
        /// </summary>
        private ColumnProfile? _profile = null;

        private async void ShowAutoProfile()
        {
            // Cancelling first means an earlier run either stops or, if its task finishes anyway,
            // throws at the cancellation check after the await, so its result never overwrites
            // newer state.
            _cts?.Cancel();
            _profile = null;

            // If dataset has exactly one column we check if it has a data type.
            // If we have data type of the column we can send this along to the aggregation indicator as well.
            // It will then adapt the type of aggregations to perform based on the column type and provide a better
            // summary aggregation.

            IField? field = null;
            ClearIndicators();
            if (AutoProfileColumn && HasSingleColumn && Dataset != null)
            {
                // The field is looked up by the grid's current cell text; if no field matches,
                // field stays null and the else branch sets every indicator's profile to null.
                FSharpOption<IField> fieldOpt = Dataset.FindField(_datasetGrid!.GetCurrentCellText());
                if (fieldOpt.IsSome())
                {
                    field = fieldOpt.Value;
                }
            }

            if (field != null && HasSingleColumn)
            {
                aggregationIndicator.SetCurrentColumn(field.MetaColumn);

                // Cancellation, whether from the task or from the explicit check, is swallowed,
                // leaving the indicators as the newer call set them.
                try
                {
                    // Use asynchronous task to compute the profile because it can take quite long.
                    _cts = new CancellationTokenSource();
                    var token = _cts.Token;
                    // GetProfile runs on a thread-pool thread because it can take long; the token
                    // is passed both to the task and into GetProfile itself.
                    var profileTask = Task.Run(() => Dataset!.GetProfile(_datasetGrid!.GetCurrentCellText(), token), token);
                    // The continuation resumes on the UI synchronization context, which the
                    // indicator calls below require.
                    var profileOpt = await profileTask;
                    // Checked again after the await because the task may complete normally even
                    // though a newer call cancelled it in the meantime.
                    token.ThrowIfCancellationRequested();
                    // A None option is stored as null.
                    _profile = (profileOpt.IsSome() ? profileOpt.Value : null);

                    errorIndicator.SetProfile(_profile);
                    nullIndicator.SetProfile(_profile);
                    textIndicator.SetProfile(_profile);
                    numberIndicator.SetProfile(_profile);
                    errorIndicator.ShowErrorCounts();
                    nullIndicator.ShowNullCounts();
                    textIndicator.ShowTextCounts();
                    numberIndicator.ShowNumberCounts();

                    // Give the aggregation profile to make a direct aggregation option available.
                    aggregationIndicator.SetCurrentProfile(_profile);
                }
                catch (OperationCanceledException) { }
            }
            else
            {
                errorIndicator.SetProfile(null);
                nullIndicator.SetProfile(null);
                textIndicator.SetProfile(null);
                numberIndicator.SetProfile(null);
                aggregationIndicator.SetCurrentProfile(null);
            }
        }

        private void ClearIndicators()
        {
            errorIndicator.ClearProfile();
            nullIndicator.ClearProfile();
            textIndicator.ClearProfile();
            numberIndicator.ClearProfile();
            aggregationIndicator.Reset();
        }

        private bool HasTable
        {
            get
            {
                return _datasetGrid != null;
            }
        }

        private bool HasColumns
        {
            get
            {
                // True only with a grid, a non-empty selection of indices and GetCurrentColumn
                // returning -1.
                return HasTable && !CollectionUtil.IsEnumerableNullOrEmpty(_datasetGrid!.GetSelectedIndices()) && _datasetGrid.GetCurrentColumn() == -1;
            }
        }
        private bool HasSingleColumn
        {
            get
            {
                // Requires exactly one selected index plus non-empty current cell text, the same
                // text passed to FindField and GetProfile.
                return HasColumns && _datasetGrid!.GetSelectedIndices().Count == 1 && !string.IsNullOrEmpty(_datasetGrid.GetCurrentCellText());
            }
        }
        private bool HasMultipleColumns
        {
            get
            {
                return HasColumns && _datasetGrid!.GetSelectedIndices().Count > 1;
            }
        }
        private IDataset? Dataset
        {
            get
            {
                return _datasetGrid?.GetDataset();
            }
        }



        public ColumnStatistic AggregationType
        {
            get
            {
                return aggregationIndicator.GetSelectedStatistic();
            }
            set
            {
                aggregationIndicator.SetSelectedStatistic(value);
            }
        }




        private void columnFinder_SelectedColumnsChanged(object sender, EventArgs e)
        {
            Update(_datasetGrid);
        }


        private void cboFormat_FormatChanged(object sender, ObjectEventArgs<IEnumerable<MetaColumn>> e)
        {
            // Only a single auto-profiled column has a visible summary to refresh; the event is
            // raised to listeners in every case.
            if (AutoProfileColumn && HasSingleColumn)
            {
                aggregationIndicator.RefreshSummary(true);
            }

            OnFormatChanged(e);
        }

        public event ObjectEventHandler<IEnumerable<MetaColumn>>? FormatChanged;

        protected virtual void OnFormatChanged(ObjectEventArgs<IEnumerable<MetaColumn>> e)
        {
            FormatChanged?.Invoke(this, e);
        }


        /// <summary>
        /// Passing null puts the bar in its inactive state, and ShowAutoProfile then finds no
        /// dataset and sets every profile to null.
        /// </summary>
        public void Update(DatasetGridControl? datasetGrid)
        {
            _datasetGrid = datasetGrid;

            SetAvailabilityOfControls();

            columnFinder.SetSource(_datasetGrid);
            cboFormat.SetColumnSource(_datasetGrid);
            ShowAutoProfile();
        }

        /// <summary>
        /// Worked cases: with no grid, only tbNoColumns shows, on the inactive background. With a
        /// grid but no selection, only the column finder shows. With three selected indices,
        /// tbMultiple reads "3 columns selected" and the format box shows, while the finder and
        /// indicators stay hidden. With one selected index and empty cell text, only the format box
        /// shows. With one selected index and non-empty text, the finder and format box show, plus
        /// the indicators when AutoProfileColumn is true.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            if (!HasColumns)
            {
                if (!HasTable)
                {
                    WpfUtil.SetVisibility(true, tbNoColumns);
                    WpfUtil.SetVisibility(false, tbMultiple, sepAfterMultiple, columnFinder, sepAfterColumnFinder, cboFormat, sepAfterFormat, errorIndicator, nullIndicator, textIndicator, numberIndicator, aggregationIndicator);

                    this.Background = (Brush)FindResource("TableViewerBarInactiveBrushKey");
                }
                else
                {
                    WpfUtil.SetVisibility(true, columnFinder, sepAfterColumnFinder);
                    WpfUtil.SetVisibility(false, tbNoColumns, tbMultiple, sepAfterMultiple, cboFormat, sepAfterFormat, errorIndicator, nullIndicator, textIndicator, numberIndicator, aggregationIndicator);

                    this.Background = (Brush)FindResource("TableViewerBarBrushKey");
                }
            }
            else
            {
                WpfUtil.SetVisibility(false, tbNoColumns);
                WpfUtil.SetVisibility(HasMultipleColumns, tbMultiple, sepAfterMultiple);
                WpfUtil.SetVisibility(true, cboFormat, sepAfterFormat);

                if (HasMultipleColumns)
                {
                    tbMultiple.Text = $"{_datasetGrid!.GetSelectedIndices().Count} columns selected";
                }

                WpfUtil.SetVisibility(HasSingleColumn, columnFinder, sepAfterColumnFinder);
                WpfUtil.SetVisibility(HasSingleColumn && AutoProfileColumn, errorIndicator, nullIndicator, textIndicator, numberIndicator, aggregationIndicator);

                this.Background = (Brush)FindResource("TableViewerBarBrushKey");
            }
        }


        public void HandleAutoProfileColumnChanged(bool autoProfileColumn)
        {
            // Visibility is recomputed before profiling so that turning the flag off hides the
            // indicators at once; the new ShowAutoProfile call also cancels any pending run.
            AutoProfileColumn = autoProfileColumn;
            SetAvailabilityOfControls();

            ShowAutoProfile();
        }
    }

}
