/*
 * A histogram tab that bins one column of an action's first output in the background, lets the
 * user pick a range by dragging or typing bounds, and turns that range into an expression filter
 * action. ShowData stores the dataset and column, cancels any running load, clears the bins and
 * calls HandleDataRequest, which the histogram also calls back when its step width changes. Each
 * request owns a fresh CancellationTokenSource stored in _cts, and only the request that still
 * owns _cts may hide the progress indicator or restore the cursor, so a stale load cannot undo the
 * state of a newer one. The filter button builds the expression, adds it as an action and raises
 * FilterApplied.
 */
using System;
using g = System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Morph.Workflow.FilterProfileColumn
{
    /// <summary>
    /// Interaction logic for HistogramFilterControl.xaml
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    internal partial class HistogramFilterControl : UserControl, IFilterHost
    {
        /// <summary>
        /// Source of the latest data request; it is compared by reference to tell whether a
        /// finishing request is still current.
        /// </summary>
        private CancellationTokenSource _cts;
        private MetaDataset _mds;
        private string _columnName = string.Empty;

        public HistogramFilterControl()
        {
            InitializeComponent();

            // Subscribe to the callbacks that are raised by the histogram control
            ctlHistogram.SetStepChanged(HandleDataRequest);
            // Range changes in the histogram are mirrored into the min and max text boxes.
            ctlHistogram.SetSelectionChanged(HandleRangeChanged);
        }

        #region IFilterHost

        public event EventHandler FilterApplied;

        protected virtual void OnFilterApplied()
        {
            FilterApplied?.Invoke(this, EventArgs.Empty);
        }

        public void ShowData(ActionBase action, string columnName)
        {
            _mds = action.FirstOutput;
            _columnName = columnName;
            ctlHistogram.SetColumnFormat(_mds.GetColumnFormat(_columnName));
            // A running load is cancelled before the bins are cleared, so it cannot refill them
            // with data for the old column.
            Cancel();
            ctlHistogram.ClearBins();
            HandleDataRequest();
        }

        public void Cancel()
        {
            _cts?.Cancel();
            ctlProgress.CancelPending();
        }

        #endregion

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            string filter;
            // When the selected value range is a point for which the upper and the lower bound are equal, Morph's
            // BETWEEN operator will not return a result. In this case, we need to use '>=, <=' instead of 'BETWEEN'.
            if (ctlHistogram.GetLowerSelected() == ctlHistogram.GetUpperSelected())
            {
                // Negative bounds are wrapped in parentheses, so -2.5 becomes (-2.5), and
                // InvariantCulture keeps the decimal point whatever the locale. With both bounds
                // at 3, "within" yields 'col' >= 3 && 'col' <= 3 and "outside" yields 'col' < 3 ||
                // 'col' > 3.
                var price = ctlHistogram.GetLowerSelected() >= 0 ? ctlHistogram.GetLowerSelected().ToString(g::CultureInfo.InvariantCulture) : $"({ctlHistogram.GetLowerSelected().ToString(g::CultureInfo.InvariantCulture)})";
                filter = IsFilterWithinRange
                    ? $"'{_columnName}' >= {price} && '{_columnName}' <= {price}"
                    : $"'{_columnName}' < {price} || '{_columnName}' > {price}";
            }
            else
            {
                var lower = ctlHistogram.GetLowerSelected();
                var upper = ctlHistogram.GetUpperSelected();
                // Bounds are put in ascending order for BETWEEN; a selection of 10 and -4 yields
                // 'col' BETWEEN (-4) AND 10.
                if (lower > upper)
                    HelperUtil.Swap(ref lower, ref upper);
                var priceMin = lower >= 0 ? lower.ToString(g::CultureInfo.InvariantCulture) : $"({lower.ToString(g::CultureInfo.InvariantCulture)})";
                var priceMax = upper >= 0 ? upper.ToString(g::CultureInfo.InvariantCulture) : $"({upper.ToString(g::CultureInfo.InvariantCulture)})";
                filter = IsFilterWithinRange
                    ? $"'{_columnName}' BETWEEN {priceMin} AND {priceMax}"
                    : $"'{_columnName}' NOT BETWEEN {priceMin} AND {priceMax}";
            }

            // FilterApplied is raised after the action is added; the hosting window closes on it.
            ActionAccelerator.AddExpressionFilterAction(filter);
            OnFilterApplied();
        }

        private void rsFilter_SelectionChanged(object sender, StringEventArgs e)
        {
            // rsFilter index 0 means within the range; the histogram is told which side of the
            // selection to highlight.
            ctlHistogram.SetIsSelectionInside(IsFilterWithinRange);
            ctlHistogram.Refresh();
        }

        private async void HandleDataRequest()
        {
            Cancel();

            // Without calculated data, a column name and a nonzero step width nothing is loaded,
            // and the previous request has already been cancelled above.
            if (MetaDataset.IsCalculated(_mds) && !string.IsNullOrEmpty(_columnName) && ctlHistogram.GetStepWidth() != 0)
            {
                var field = _mds.Dataset.FindField(_columnName);
                // FindField returns an F# option; None means the column is not in the dataset, and
                // the request ends silently.
                if (field != FSharpOption<Field>.None)
                {
                    // A local source is captured so that the task and the checks below keep using
                    // this request's token after a newer request replaces _cts.
                    var cts = new CancellationTokenSource();
                    _cts = cts;
                    ctlProgress.ShowAfterDelay(string.Empty, 50, new UIElement[] { lblMessage, rsFilter, tbMin, txtMin, tbMax, txtMax, btnFilter, ctlHistogram }, null);
                    try
                    {
                        SetParentWindowCursor(Cursors.Wait);
                        var histogram = await Task.Run(() => field.Value.GetHistogram(ctlHistogram.GetStepWidth(), cts.Token), cts.Token);
                        // Checked again after the await, because the task can finish after a
                        // cancel was requested.
                        cts.Token.ThrowIfCancellationRequested();

                        var hasBins = !histogram.Bins.IsListNullOrEmpty();
                        if (!hasBins)
                            lblMessage.Text = Localizer.Localize("There are no data to show.");

                        ctlProgress.Hide(true);
                        ctlHistogram.SetBins(histogram.Bins);
                        WpfUtil.SetVisibility(hasBins, ctlHistogram, tbBins);
                        // The range controls are hidden when there are no bins or when there is
                        // only a single value.
                        WpfUtil.SetVisibility(hasBins && !ctlHistogram.IsSingleValue(), rsFilter, tbMin, txtMin, tbMax, txtMax, btnFilter);
                        WpfUtil.SetVisibility(!hasBins, lblMessage);
                        if (hasBins)
                        {
                            ShowRange();
                            tbBins.Text = string.Format(Localizer.Localize("{0:#,##0} bins"), histogram.Bins.Length);
                        }
                        WpfUtil.EnableControls(!ctlHistogram.IsSingleValue(), txtMin, txtMax);
                    }
                    catch (OperationCanceledException)
                    {
                        // Only the current request hides the progress indicator, leaving a newer
                        // request's indicator alone.
                        if (_cts == cts)
                            ctlProgress.Hide(true);
                    }
                    finally
                    {
                        // Restores the cursor on success, cancellation and error alike, unless a newer request has taken over.
                        if (_cts == cts)
                            SetParentWindowCursor(Cursors.Arrow);
                    }
                }
            }
        }

        private void HandleRangeChanged()
        {
            ShowRange();
        }

        private void txtMin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                SetRange();
        }

        private void txtMin_LostFocus(object sender, RoutedEventArgs e)
        {
            SetRange();
        }

        private void txtMax_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                SetRange();
        }

        private void txtMax_LostFocus(object sender, RoutedEventArgs e)
        {
            SetRange();
        }

        #region UI operations

        private bool IsFilterWithinRange
        {
            // Index 0 of rsFilter is "within the range" and index 1 is "outside".
            get => rsFilter.SelectedIndex == 0;
            set => rsFilter.SelectedIndex = value ? 0 : 1;
        }

        private void ShowRange()
        {
            var min = ctlHistogram.GetLowerSelected();
            var max = ctlHistogram.GetUpperSelected();
            if (min > max)
                HelperUtil.Swap(ref min, ref max);
            txtMin.Text = min.ToString(g::CultureInfo.InvariantCulture);
            txtMax.Text = max.ToString(g::CultureInfo.InvariantCulture);
        }

        private void SetRange()
        {
            // Text that is not numeric is reset to the current bound; for example, typing "abc" as
            // the minimum restores the histogram's lower selection.
            if (!NumberUtil.IsTextNumeric(txtMin.Text, true))
                txtMin.Text = ctlHistogram.GetLowerSelected().ToString(g::CultureInfo.InvariantCulture);

            if (!NumberUtil.IsTextNumeric(txtMax.Text, true))
                txtMax.Text = ctlHistogram.GetUpperSelected().ToString(g::CultureInfo.InvariantCulture);

            var rangeMin = NumberUtil.ParseTextToNumber(txtMin.Text);
            var rangeMax = NumberUtil.ParseTextToNumber(txtMax.Text);
            if (rangeMin.HasValue && rangeMax.HasValue)
                ctlHistogram.SetSelection(rangeMin.Value, rangeMax.Value);

            // The boxes are rewritten from the histogram's selection after SetSelection, so they
            // show the bounds in ascending order.
            ShowRange();
        }

        private void SetParentWindowCursor(Cursor cursor)
        {
            // GetWindow returns null while the control is not hosted in a window; the cursor is
            // then left as is.
            var window = Window.GetWindow(this);
            if (window != null)
                window.Cursor = cursor;
        }

        #endregion
    }
}
