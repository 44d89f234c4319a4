/*
 * Shows transfer progress in one of four panels: pending status, running, finished and result
 * counts. Each Show method hides the other three panels. ShowStatus and ShowRunning start a 500 ms
 * timer that refreshes the elapsed time of the running item, or else the pending item, from its
 * StartTimestamp. UpdateProgress marshals gauge, percent and size updates onto the application
 * dispatcher, and Cancel and Retry clicks raise events whose handler lists change through
 * compare-and-swap loops.
 */
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Views
{
    internal sealed partial class TransferProgressPanel : UserControl
    {
        /// <summary>
        /// Item whose elapsed time is shown while the running panel is visible; ShowRunning sets
        /// it.
        /// </summary>
        private ComputationItem currentItem;

        /// <summary>
        /// Item whose elapsed time is shown while the pending panel is visible; ShowStatus sets it.
        /// </summary>
        private ComputationItem pendingItem;

        /// <summary>
        /// Calls RefreshElapsed on each tick; the Show and Hide methods start and stop it.
        /// </summary>
        private readonly DispatcherTimer refreshTimer;

        /// <summary>
        /// Delegate behind the Cancelled event, assigned only inside AddCancelled and
        /// RemoveCancelled.
        /// </summary>
        private EventHandler cancelledHandler;

        private EventHandler retriedHandler;

        public TransferProgressPanel()
        {
            InitializeComponent();
            refreshTimer = ControlFactory.CreateTimer(500, false, new EventHandler((object sender, EventArgs args) =>
            {
                RefreshElapsed();
            }));
        }

        public ComputationItem GetCurrentItem()
        {
            return currentItem;
        }

        public void SetCurrentItem(ComputationItem item)
        {
            currentItem = item;
        }

        public ComputationItem GetPendingItem()
        {
            return pendingItem;
        }

        public void SetPendingItem(ComputationItem item)
        {
            pendingItem = item;
        }

        public void ShowStatus(ComputationItem item, string status)
        {
            SetPendingItem(item);
            WpfUtil.SetVisibility(false, new UIElement[]{runningPanel, countsPanel, finishedPanel});
            WpfUtil.SetVisibility(true, new UIElement[]{pendingPanel});
            pendingStatusText.Text = status;
            refreshTimer.Start();
        }

        public void HideStatus()
        {
            WpfUtil.SetVisibility(false, new UIElement[]{pendingPanel});
            refreshTimer.Stop();
        }

        public void ShowRunning(ComputationItem item, DateTime startTime, DateTime? endTime)
        {
            SetCurrentItem(item);
            WpfUtil.SetVisibility(false, new UIElement[]{pendingPanel, countsPanel, finishedPanel});
            WpfUtil.SetVisibility(true, new UIElement[]{runningPanel});
            refreshTimer.Start();
            // The remaining text is written only when an end time is given; otherwise it keeps its
            // last value. For example, a start of 10:00:00 and an end of 10:02:30 pass 150 seconds
            // to FormatDuration.
            if (endTime.HasValue)
            {
                TimeSpan duration = endTime.Value - startTime;
                remainingText.Text = StringTable.GetString(548498737) + ComputationFormatter.FormatDuration(duration.TotalSeconds);
            }
            runningIndicator.StartAnimation();
        }

        public void HideRunning()
        {
            WpfUtil.SetVisibility(false, new UIElement[]{runningPanel});
            refreshTimer.Stop();
            runningIndicator.StopAnimation();
        }

        public void ShowWaiting()
        {
            WpfUtil.SetVisibility(false, new UIElement[]{runningPanel, countsPanel, pendingPanel});
            WpfUtil.SetVisibility(true, new UIElement[]{finishedPanel});
            progressGauge.Value = new System.Nullable<double>(0d);
            refreshTimer.Stop();
        }

        public void HideWaiting()
        {
            WpfUtil.SetVisibility(false, new UIElement[]{finishedPanel});
        }

        public void ShowCounts(int successCount, int failedCount)
        {
            runningIndicator.StopAnimation();
            refreshTimer.Stop();
            WpfUtil.SetVisibility(false, new UIElement[]{runningPanel, finishedPanel, pendingPanel});
            WpfUtil.SetVisibility(true, new UIElement[]{countsPanel});
            // Both texts are always written, but each line is visible only when its count is above
            // zero. With 3 successes and 0 failures, only the success line shows.
            WpfUtil.SetVisibility(successCount > 0, new UIElement[]{successCountText});
            WpfUtil.SetVisibility(failedCount > 0, new UIElement[]{failedCountText});
            successCountText.Text = $"{successCount}{StringTable.GetString(548498295)}";
            failedCountText.Text = $"{failedCount}{StringTable.GetString(548498648)}";
        }

        private void RefreshElapsed()
        {
            // The running item takes priority: while the running panel is visible, the pending
            // text is not refreshed on that tick.
            if (GetCurrentItem() != null && runningPanel.Visibility == Visibility.Visible)
            {
                runningElapsedText.Text = FormatElapsed(DateTime.Now - GetCurrentItem().StartTimestamp);
                return;
            }
            if (GetPendingItem() != null && pendingPanel.Visibility == Visibility.Visible)
            {
                pendingText.Text = FormatElapsed(DateTime.Now - GetPendingItem().StartTimestamp);
            }
        }

        public void UpdateProgress(long transferred, long? total)
        {
            // Invoke runs ApplyUpdate synchronously on the UI thread, so a worker thread can call
            // this, and the call returns only after the controls are updated.
            Application.Current.Dispatcher.Invoke(new Action(() => ApplyUpdate()));

            void ApplyUpdate()
            {
                if (total.HasValue)
                {
                    // Division is done in double, so 999 of 1000 gives 99.9. A total of zero is
                    // shown as complete.
                    double percent = total.Value == 0 ? 100d : transferred * 100d / total.Value;
                    progressGauge.Value = new System.Nullable<double>(percent);
                    percentText.Text = $"{Math.Round(percent)}{StringTable.GetString(548498696)}";
                    sizeText.Text = ContractsUtil.FormatSizeInBytes(transferred) + StringTable.GetString(548498688) + ContractsUtil.FormatSizeInBytes(total.Value);
                    return;
                }
                // Without a total, the gauge is filled to 100 and the percent text is cleared,
                // leaving only the transferred size.
                progressGauge.Value = new System.Nullable<double>(100d);
                percentText.Text = string.Empty;
                sizeText.Text = ContractsUtil.FormatSizeInBytes(transferred);
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            OnCancelled();
        }

        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            OnRetried();
        }

        /// <summary>
        /// The new list is built from the value just read, then stored only if the field still
        /// holds that value. If another thread changed it meanwhile, the loop retries with the
        /// newer value, so no concurrent add or remove is lost.
        /// </summary>
        public void AddCancelled(EventHandler handler)
        {
            EventHandler current = cancelledHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = previous + handler;
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref cancelledHandler, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Same loop using delegate removal. Removing a handler that is not attached leaves the
        /// list unchanged, and removing the last one leaves the field null.
        /// </summary>
        public void RemoveCancelled(EventHandler handler)
        {
            EventHandler current = cancelledHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = previous - handler;
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref cancelledHandler, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Same loop as AddCancelled and RemoveCancelled, applied to the Retry event's delegate.
        /// </summary>
        public void AddRetried(EventHandler handler)
        {
            EventHandler current = retriedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = previous + handler;
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref retriedHandler, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        public void RemoveRetried(EventHandler handler)
        {
            EventHandler current = retriedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = previous - handler;
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref retriedHandler, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        protected void OnCancelled(EventArgs e)
        {
            // The field is read once by the null-conditional call, so a concurrent remove cannot
            // leave it null between the check and the invoke.
            cancelledHandler?.Invoke(this, e);
        }

        protected void OnCancelled()
        {
            OnCancelled(EventArgs.Empty);
        }

        protected void OnRetried(EventArgs e)
        {
            retriedHandler?.Invoke(this, e);
        }

        protected void OnRetried()
        {
            OnRetried(EventArgs.Empty);
        }

        /// <summary>
        /// Hours come from the floored TotalHours, so spans of a day or more keep counting hours.
        /// For 1 day, 2 h, 5 min and 7 s, the values passed are 26, 5 and 7.
        /// </summary>
        internal static string FormatElapsed(TimeSpan elapsed)
        {
            return string.Format(StringTable.GetString(548498616), (int)Math.Floor(elapsed.TotalHours), elapsed.Minutes, elapsed.Seconds);
        }
    }
}
