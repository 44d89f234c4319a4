/*
 * Computes a histogram of one column of an action's first output on a background task, shows it in
 * ctlHistogram, and turns the interval the user picks into a filter expression added as a new
 * action, after which it raises FilterApplied. Two cancellation sources run side by side: _cts
 * stops the histogram computation and _ctsProgress stops the delayed progress indicator, and each
 * new request cancels both and replaces them. ctlHistogram calls back into HandleDataRequest and
 * HandleRangeChanged, and the min and max text boxes push typed bounds back into the histogram
 * through SetRange.
 */
using System;
using System.Globalization;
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

namespace Morph.FilterProfileColumn {
    /// <summary>
    /// HistogramFilterControl enables filtering based on a histogram.
    /// </summary>
    internal partial class HistogramFilterControl : UserControl, IFilterControl {
        #region Fields

        private string _columnName = string.Empty;
        /// <summary>
        /// Both are replaced on each data request; the local copy kept in HandleDataRequest lets an
        /// older request tell that it has been superseded.
        /// </summary>
        private CancellationTokenSource _cts = null, _ctsProgress = null;
        /// <summary>
        /// The first output of the last action passed to ShowData; nothing loads unless it is
        /// calculated.
        /// </summary>
        private MetaDataset _mds;

        #endregion

        #region Constructor

        public HistogramFilterControl() {
            InitializeComponent();
            // The histogram asks for data through HandleDataRequest and reports interval changes
            // through HandleRangeChanged.
            this.ctlHistogram.RequestData = this.HandleDataRequest;
            this.ctlHistogram.RangeChanged = this.HandleRangeChanged;
        }

        #endregion

        #region IFilterControl implementation

        public event EventHandler FilterApplied;

        public void ShowData(ActionBase action, string columnName) {
            _mds = action.FirstOutput;
            _columnName = columnName;
            // The column format is set before the clear and reload, so the new bins are shown with
            // it.
            this.ctlHistogram.ColumnFormat = ContractsUtil.GetColumnFormat(_mds, _columnName);

            this.CancelAsync();
            this.ctlHistogram.Clear();
            this.HandleDataRequest();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The 50 ms delay means a load that finishes sooner never shows the indicator:
        /// HideProgressIndicator cancels the token, Task.Delay throws, and nothing becomes visible.
        /// </summary>
        private async void ShowProgressIndicator(CancellationToken token) {
            // Show the progress indicator
            // It'll be dismissed later when histogram is returned
            try { 
                await Task.Delay(50, token);
                if (!token.IsCancellationRequested) {
                    WpfUtil.SetVisibility(true, this.ctlProgress);
                    WpfUtil.SetVisibility(false, this.lblMessage, this.rsFilter, this.tbMin, this.txtMin, this.tbMax, this.txtMax, this.btnFilter, this.ctlHistogram);
                }
            } catch (OperationCanceledException) {
                // just exit gracefully
            }
        }

        private void HideProgressIndicator() {
            // Cancelling here also stops a show that is still waiting in its delay.
            _ctsProgress?.Cancel();
            WpfUtil.SetVisibility(false, this.ctlProgress);
        }

        /// <summary>
        /// Cancels both the computation and the pending indicator; neither source is disposed, and
        /// the visible controls are left unchanged.
        /// </summary>
        public void CancelAsync() {
            _cts?.Cancel();
            _ctsProgress?.Cancel();
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e) {
            // Example with column Price: bounds 10 and 20 give "[Price] >= 10 AND [Price] < 20",
            // or "[Price] < 10 OR [Price] >= 20" when filtering outside; a bound of -5 is written
            // "(-5)". Invariant culture keeps the decimal point a point.
            string filterExpression;

            // Equal bounds select one value, so an equality or inequality test is built instead of
            // a half-open range.
            if (this.ctlHistogram.IntervalMin == this.ctlHistogram.IntervalMax) {
                var val = (this.ctlHistogram.IntervalMin >= 0m ? this.ctlHistogram.IntervalMin.ToString(CultureInfo.InvariantCulture) : "(" + this.ctlHistogram.IntervalMin.ToString(CultureInfo.InvariantCulture) + ")");
                filterExpression = this.IsFilterWithinRange ? $"[{_columnName}] = {val}" : $"[{_columnName}] != {val}";
            } else {
                var intervalMin = this.ctlHistogram.IntervalMin;
                var intervalMax = this.ctlHistogram.IntervalMax;
                // The bounds are put in order, so an interval picked from right to left still
                // gives a lower bound first.
                if (intervalMin > intervalMax) {
                    HelperUtil.Swap(ref intervalMin, ref intervalMax);
                }
                var valMin = (intervalMin >= 0m ? intervalMin.ToString(CultureInfo.InvariantCulture) : "(" + intervalMin.ToString(CultureInfo.InvariantCulture) + ")");
                var valMax = (intervalMax >= 0m ? intervalMax.ToString(CultureInfo.InvariantCulture) : "(" + intervalMax.ToString(CultureInfo.InvariantCulture) + ")");
                filterExpression = this.IsFilterWithinRange ? $"[{_columnName}] >= {valMin} AND [{_columnName}] < {valMax}" : $"[{_columnName}] < {valMin} OR [{_columnName}] >= {valMax}";
            }

            ActionAccelerator.AddExpressionFilterAction(filterExpression);
            // The window hosting this control closes on this event.
            this.OnFilterApplied();
        }

        private void rsFilter_SelectionChanged(object sender, StringEventArgs e) {
            // Passes the inside-or-outside choice to the histogram and redraws it.
            this.ctlHistogram.IsFilterWithinRange = this.IsFilterWithinRange;
            this.ctlHistogram.RefreshConfiguration();
        }

        private async void HandleDataRequest() {
            this.CancelAsync();

            // Each early return leaves the histogram as it was and starts no new progress
            // indicator.
            if (!MetaDataset.IsCalculated(_mds)) {
                return;
            }

            if (string.IsNullOrEmpty(_columnName)) {
                return;
            }

            if (ctlHistogram.NumBins == 0) {
                return;
            }

            var fieldOpt = _mds.Dataset.FindField(_columnName);
            if (fieldOpt == FSharpOption<Field>.None) {
                return;
            }

            // The local cts is captured so that the task, the cancellation check and the finally
            // block all refer to this request's own source even after a newer request replaces
            // _cts.
            var cts = new CancellationTokenSource();
            _cts = cts;
            _ctsProgress = new CancellationTokenSource();
            this.ShowProgressIndicator(_ctsProgress.Token);

            try {
                this.SetParentWindowCursor(Cursors.Wait);

                var fld = fieldOpt.Value;
                var hg = await Task.Run(() => fld.GetHistogram(this.ctlHistogram.NumBins, cts.Token), cts.Token);
                // A request cancelled after the computation finished still stops here, so a stale
                // histogram is never shown.
                cts.Token.ThrowIfCancellationRequested();

                // Null or empty bins mean that the column could not be binned, and the message
                // replaces the chart.
                bool shouldShow = !CollectionUtil.IsListNullOrEmpty(hg.Bins);
                if (!shouldShow) {
                    lblMessage.Text = Localizer.Localize("Column data is not numeric or has no minimum or maximum.");
                }

                this.HideProgressIndicator();
                this.ctlHistogram.SetData(hg.Bins);
                WpfUtil.SetVisibility(shouldShow, this.ctlHistogram, this.tbBins);
                // The range and filter controls appear only when the histogram is not using its
                // default settings; the text boxes are disabled in the same case below.
                WpfUtil.SetVisibility(shouldShow && !this.ctlHistogram.UseDefaultSettings, this.rsFilter, this.tbMin, this.txtMin, this.tbMax, this.txtMax, this.btnFilter);
                WpfUtil.SetVisibility(!shouldShow, this.lblMessage);

                if (shouldShow) {
                    this.ShowRange();
                    this.tbBins.Text = string.Format(Localizer.Localize("Num bins: {0}"), hg.Bins.Length);
                }

                WpfUtil.EnableControls(!this.ctlHistogram.UseDefaultSettings, this.txtMin, this.txtMax);
            } catch (OperationCanceledException) {
                // swallow the exception; the indicator is hidden unless a newer request is loading
                if (_ctsProgress.IsCancellationRequested) {
                    this.HideProgressIndicator();
                }
            } finally {
                // The cursor is restored in finally, so a cancelled request or an error cannot
                // leave the wait cursor showing, unless a newer request has taken over.
                if (_cts == cts) {
                    this.SetParentWindowCursor(Cursors.Arrow);
                }
            }
        }

        private void HandleRangeChanged() {
            this.ShowRange();
        }

        private void txtMin_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                this.SetRange();
            }
        }

        private void txtMin_LostFocus(object sender, RoutedEventArgs e) {
            this.SetRange();
        }

        private void txtMax_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                this.SetRange();
            }
        }

        private void txtMax_LostFocus(object sender, RoutedEventArgs e) {
            this.SetRange();
        }

        private bool IsFilterWithinRange {
            // Index 0 keeps values inside the interval and index 1 keeps values outside it.
            get {
                // filter option is AS-IS otherwise if radio button selection changes, use NOT
                return this.rsFilter.SelectedIndex == 0;
            }
            set {
                this.rsFilter.SelectedIndex = (value ? 0 : 1);
            }
        }

        /// <summary>
        /// Shows the bounds in ascending order using the current culture, unlike the
        /// invariant-culture filter expression.
        /// </summary>
        private void ShowRange() {
            var intervalMin = this.ctlHistogram.IntervalMin;
            var intervalMax = this.ctlHistogram.IntervalMax;
            if (intervalMin > intervalMax) {
                HelperUtil.Swap(ref intervalMin, ref intervalMax);
            }

            this.txtMin.Text = intervalMin.ToString();
            this.txtMax.Text = intervalMax.ToString();
        }

        private void SetRange() {
            // Text that is not numeric is replaced by the histogram's current bound before
            // parsing.
            if (!NumberUtil.IsTextNumeric(this.txtMin.Text, true)) {
                this.txtMin.Text = this.ctlHistogram.IntervalMin.ToString();
            }
            if (!NumberUtil.IsTextNumeric(this.txtMax.Text, true)) {
                this.txtMax.Text = this.ctlHistogram.IntervalMax.ToString();
            }
            var newMin = Decimal.Parse(this.txtMin.Text);
            var newMax = Decimal.Parse(this.txtMax.Text);
            this.ctlHistogram.SetIntervalMinIntervalMax(newMin, newMax);

            // Shows what the histogram now holds, in ascending order.
            this.ShowRange();
        }

        private void SetParentWindowCursor(Cursor cursor) {
            // GetWindow gives null when the control is not inside a window, and then the cursor is
            // left alone.
            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null) {
                parentWindow.Cursor = cursor;
            }
        }

        protected virtual void OnFilterApplied() {
            this.FilterApplied?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
