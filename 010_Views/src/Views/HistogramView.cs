/*
 * Shows a histogram of one dataset column and turns a selected value range into filter text.
 * LoadColumn stores the table, dataset and column, then calls ClHistogramDisplay_DataChanged,
 * which the slider also calls when its bin step changes. That method computes the histogram on a
 * background task. A second cancellation token controls a loading overlay that appears only if the
 * work takes longer than 50 ms. The min and max text boxes and the slider selection update each
 * other. ApplyFilter_Click formats the selection as an include or exclude filter, posts it through
 * AppServices and raises Changed.
 */
#pragma warning disable 1591

namespace Views {
    using System;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers;
    
    
    /// <summary>
    /// HistogramView
    /// </summary>
    internal sealed partial class HistogramView
    {
        /// <summary>
        /// Cancels the running histogram computation; a new source replaces it on each recompute.
        /// </summary>
        private CancellationTokenSource clMyCancelTokenSource = null;
        /// <summary>
        /// Cancels the delayed loading overlay, either when results arrive or when a newer request
        /// starts.
        /// </summary>
        private CancellationTokenSource clCancelLoadingTokenSource = null;

        private Table clTable;
        private MetaDataset clDataset;
        /// <summary>
        /// Stays empty until LoadColumn runs, and an empty name stops any computation.
        /// </summary>
        private string clColumnName = string.Empty;

        public HistogramView()
        {
            InitializeComponent();
            // Changing the bin step recomputes the histogram, and changing the selection refreshes
            // the bound text boxes.
            rangeSlider.SetBinStepChanged(ClHistogramDisplay_DataChanged);
            rangeSlider.SetSelectionChanged(clHistogramDisplay_SelectedRangeChanged);
        }

        public event EventHandler Changed;

        protected void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Waits 50 ms before showing the overlay, so a fast computation cancels the token first
        /// and the overlay never appears. A cancelled delay throws OperationCanceledException,
        /// which is caught here. The explicit check covers a cancel that arrives just as the delay
        /// completes.
        /// </summary>
        async void ClShowLoadingDelayed(CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(50, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                    return;
                WpfUtil.SetVisibility(true, loadingOverlay);
                WpfUtil.SetVisibility(false, noticePanel, modeSelector, minLabel, minTextBox,
                    maxLabel, maxTextBox, rangeInputPanel, rangeSlider);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void cl_CancelCurrentLoading()
        {
            // Hides the overlay if the delay had already shown it.
            clCancelLoadingTokenSource?.Cancel();
            WpfUtil.SetVisibility(false, loadingOverlay);
        }

        public void LoadColumn(Table table, MetaDataset dataset, string columnName)
        {
            clTable = table;
            clDataset = dataset;
            clColumnName = columnName;
            var column = clTable.Columns.FindByKey(clColumnName);
            // A column missing from the table falls back to the FirstAppeared format.
            rangeSlider.SetColumnFormat(column?.Format ??
                                            Morph.FSContracts.ColumnFormat.FirstAppeared);
            CancelCalculations();
            // Clearing the bins keeps the previous column's bins from showing while the new
            // histogram is computed.
            rangeSlider.ClearBins();
            ClHistogramDisplay_DataChanged();
        }

        public void CancelCalculations()
        {
            clMyCancelTokenSource?.Cancel();
            clCancelLoadingTokenSource?.Cancel();
        }

        public void Noop()
        {
        }

        public bool AlwaysValid()
        {
            return true;
        }

        /// <summary>
        /// Post the filter for the selected range
        /// </summary>
        private void ApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            string filter = string.Empty;
            // When both ends of the selection are equal, the filter names a single value instead
            // of an interval.
            if (rangeSlider.GetSelectedMin() == rangeSlider.GetSelectedMax())
            {
                // Values use the invariant culture, so the decimal separator is always a period.
                // Negative values are wrapped in parentheses, so -3.5 becomes "(-3.5)".
                string amount = rangeSlider.GetSelectedMin() >= decimal.Zero ?
                    rangeSlider.GetSelectedMin().ToString(CultureInfo.InvariantCulture) :
                    "(" + rangeSlider.GetSelectedMin().ToString(CultureInfo.InvariantCulture) + ")";
                filter = cl_IsInclude() ?
                    string.Format(Resource.FilterIncludeInterval, clColumnName, amount) :
                    string.Format(Resource.FilterExcludeInterval, clColumnName, amount);
            }
            else
            {
                var start = rangeSlider.GetSelectedMin();
                var end = rangeSlider.GetSelectedMax();
                // A reversed selection is put in order, so a minimum of 10 and a maximum of 2
                // become the interval 2 to 10.
                if (start > end) HelperUtil.Swap(ref start, ref end);
                string startStr = start >= decimal.Zero ?
                    start.ToString(CultureInfo.InvariantCulture) :
                    "(" + start.ToString(CultureInfo.InvariantCulture) + ")";
                string endStr = end >= decimal.Zero ?
                    end.ToString(CultureInfo.InvariantCulture) :
                    "(" + end.ToString(CultureInfo.InvariantCulture) + ")";
                if (cl_IsInclude())
                {
                    filter = string.Format(Resource.FilterIncludeIntervalToInterval, clColumnName, startStr, endStr);
                }
                else
                {
                    filter = string.Format(Resource.FilterExcludeIntervalToInterval, clColumnName, startStr, endStr);
                }
            }
            AppServices.GetInstance().PostText(filter);
            OnChanged();
        }

        private void ModeSelector_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The include or exclude mode tells the slider which side of the selection to
            // highlight.
            rangeSlider.SetSelectInside(cl_IsInclude());
            rangeSlider.Refresh();
        }

        async void ClHistogramDisplay_DataChanged()
        {
            // Cancels any earlier computation and its overlay before the guards below, so a
            // request that returns early still stops stale work.
            CancelCalculations();
            if (!MetaDataset.IsCalculated(clDataset) || string.IsNullOrEmpty(clColumnName))
                return;
            // A tick step of zero gives no bin width, so nothing is computed.
            if (rangeSlider.GetTickStep() == 0)
                return;
            var field = clDataset.Dataset.FindField(clColumnName);
            if (field == Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.Field>.None)
                return;
            clMyCancelTokenSource = new CancellationTokenSource();
            clCancelLoadingTokenSource = new CancellationTokenSource();
            // The token is captured here, so a newer call cancels this run through the old source
            // even after the field holds a new one.
            var token = clMyCancelTokenSource.Token;
            ClShowLoadingDelayed(clCancelLoadingTokenSource.Token);
            try
            {
                try
                {
                    clSetWaitCursor(Cursors.Wait);
                    var f = field.Value;
                    // The histogram runs on the thread pool with the token, so the UI stays
                    // responsive and a cancelled run stops early.
                    var histogram = await Task.Run(() => f.GetHistogram(rangeSlider.GetTickStep(), token), token);
                    // A run that finished after a newer request cancelled it throws here, so its
                    // stale bins never replace the newer ones.
                    token.ThrowIfCancellationRequested();
                    var hasData = !CollectionUtil.IsListNullOrEmpty(histogram.Bins);
                    if (!hasData)
                        noticePanel.Text = Resource.NoSampleFound;
                    // Cancels and hides the overlay before the results are shown.
                    cl_CancelCurrentLoading();

                    rangeSlider.SetBins(histogram.Bins);
                    WpfUtil.SetVisibility(hasData, rangeSlider, binCountLabel);
                    // The range inputs are hidden when there is only one bin. IsSingleBin is read
                    // after SetBins, so it reflects the new bins.
                    WpfUtil.SetVisibility(hasData && !rangeSlider.IsSingleBin(), modeSelector, minLabel, minTextBox, maxLabel,
                        maxTextBox, rangeInputPanel);
                    WpfUtil.SetVisibility(!hasData, noticePanel);
                    if (hasData)
                    {
                        cl_ResetTextBoxBounds();
                        binCountLabel.Text = string.Format(Resource.SampleCount, histogram.Bins.Length);
                    }
                    // With a single bin there is no range to type, so the bound boxes are
                    // disabled.
                    WpfUtil.EnableControls(!rangeSlider.IsSingleBin(), minTextBox, maxTextBox);
                }
                catch (OperationCanceledException)
                {
                    // task was cancelled; the overlay is hidden unless a newer request is loading
                    if (clCancelLoadingTokenSource.IsCancellationRequested)
                        WpfUtil.SetVisibility(false, loadingOverlay);
                }
            }
            finally
            {
                // The arrow cursor is restored on every path, including cancellation and errors.
                clSetWaitCursor(Cursors.Arrow);
            }
        }

        private void clHistogramDisplay_SelectedRangeChanged()
        {
            cl_ResetTextBoxBounds();
        }

        /// <summary>
        /// Wait cursor when control is busy calculating histogram.
        /// </summary>
        /// <param name="cursor"></param>
        private void clSetWaitCursor(System.Windows.Input.Cursor cursor)
        {
            // The wait cursor is set on the containing window; when the control is not hosted in a
            // Window, nothing changes.
            var window = WpfUtil.FindParentByType<Window>(this);
            if (window != null)
            {
                window.Cursor = cursor;
            }
        }

        private void clTbLeft_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter commits the typed bounds without leaving the box.
            if (e.Key == Key.Return)
            {
                cl_NewBoundsGiven();
            }
        }

        private void clTbRight_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                cl_NewBoundsGiven();
            }
        }

        /// <summary>
        /// Leaving either box also commits its bounds.
        /// </summary>
        private void clTbLeft_LostFocus(object sender, RoutedEventArgs e)
        {
            cl_NewBoundsGiven();
        }

        private void clTbRight_LostFocus(object sender, RoutedEventArgs e)
        {
            cl_NewBoundsGiven();
        }

        private bool cl_IsInclude()
        {
            // Position 0 means include and position 1 means exclude.
            return modeSelector.SelectedIndex == 0;
        }

        private void cl_SetInclude(bool include)
        {
            modeSelector.SelectedIndex = include ? 0 : 1;
        }

        /// <summary>
        /// Set the text boxes of the bounding text boxes to lower bound and upper bound.
        /// </summary>
        private void cl_ResetTextBoxBounds()
        {
            var lower = rangeSlider.GetSelectedMin();
            var upper = rangeSlider.GetSelectedMax();
            // The boxes always show the smaller value as the minimum, even if the slider reports
            // its ends reversed.
            if (lower > upper) HelperUtil.Swap(ref lower, ref upper);

            // These use the current culture, unlike the invariant format used for the filter text.
            minTextBox.Text = lower.ToString();
            maxTextBox.Text = upper.ToString();
        }

        private void cl_NewBoundsGiven()
        {
            // Text that is not numeric is replaced with the slider's current value before parsing.
            // For example, typing "abc" into the minimum box while the slider minimum is 5 resets
            // the box to "5".
            if (!NumberUtil.IsTextNumeric(minTextBox.Text))
                minTextBox.Text = rangeSlider.GetSelectedMin().ToString();
            if (!NumberUtil.IsTextNumeric(maxTextBox.Text))
                maxTextBox.Text = rangeSlider.GetSelectedMax().ToString();
            var lower = decimal.Parse(minTextBox.Text);
            var upper = decimal.Parse(maxTextBox.Text);
            rangeSlider.SetSelection(lower, upper);
            // After the slider takes the new selection, the boxes are rewritten from it, so they
            // show the ordered bounds the slider actually holds.
            cl_ResetTextBoxBounds();
        }
    }
}

#pragma warning restore 1591
