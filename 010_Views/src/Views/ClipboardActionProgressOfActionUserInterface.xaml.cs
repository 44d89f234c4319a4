/*
 * Shows a progress window for a running action or project. The private constructor loads the
 * layout, sets the owner window and restores the saved size and position. Each public constructor
 * then hands the action or project to the progress control, starts an elapsed-time clock and keeps
 * the cancellation source. While the work runs, callers push item states and status text into the
 * window. Cancel signals the token source, and closing writes the placement back to the same
 * settings entry that SetLocation read.
 */
using Morph.CSContracts.Util;
using Morph.CSContracts.Transformations;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Morph.CSContracts;

namespace Views
{
    /// <summary>
    /// Interaction logic for ClipboardActionProgressOfActionUserInterface.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    internal sealed partial class ClipboardActionProgressOfActionUserInterface : Window
    {
        private ClipboardActionProgressOfActionUserInterface()
        {
            InitializeComponent();
            Owner = AppServices.GetProgressReportingWindow();
            SetLocation();
        }

        public ClipboardActionProgressOfActionUserInterface(ActionBase action, CancellationTokenSource cancellation) : this()
        {
            progress.SetAction(action);
            StartTimer();
            // The source may be null, in which case Cancel_Click does nothing.
            cancellationTokenSource = cancellation;
        }
        public ClipboardActionProgressOfActionUserInterface(Project project, CancellationTokenSource cancellation, string expression) : this()
        {
            progress.SetProject(project);
            StartTimer();
            cancellationTokenSource = cancellation;
            SetStatusText(expression);
        }

        #region Window event handlers

        private void ProgressOfActionUserInterface_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears any application-wide cursor override once the window is shown, so the pointer
            // is no longer forced over it.
            Mouse.OverrideCursor = null;
            // Without a close button, the user stops the work through Cancel rather than by
            // closing the window.
            WpfUtil.RemoveWindowCloseButton(this);
        }

        #endregion Window event handlers

        private DateTime startTime;
        private CancellationTokenSource cancellationTokenSource;

        private void StartTimer()
        {
            startTime = DateTime.Now;
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (sender, eventArgs) =>
            {
                TimeSpan timeSpan = (DateTime.Now - startTime);
                // Hours are not wrapped at 24, so 1 day 2 h 3 min 4 s gives TotalHours 26.05,
                // floored to 26, and shows "26:03:04".
                this.txtTimeSpan.Text = $"{(int)Math.Floor(timeSpan.TotalHours)}:{timeSpan.Minutes.ToString("00")}:{timeSpan.Seconds.ToString("00")}";
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            // Stopping on Closed keeps the timer from writing to the text box of a window that is
            // gone.
            Closed += (s, a) => dispatcherTimer.Stop();
            dispatcherTimer.Start();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                // Disabling the button lets cancellation be requested only once; the window itself
                // stays open.
                this.btnCancel.IsEnabled = false;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            SaveLocation();
            base.OnClosing(e);
        }

        public void SaveProgressLineItem(ActionBase previousAction, ActionResultSink nextItem)
        {
            progress.SetItemState(previousAction, nextItem);
        }

        public void SetStatusText(string value)
        {
            // Newlines are removed so the status stays on one line, and the tooltip shows the same
            // text for when it is cut off.
            value = StringUtil.RemoveNewLines(value);
            txtStatus1.Text = value;
            txtStatus1.ToolTip = value;
            WpfUtil.Refresh(txtStatus1);
        }

        private void SetLocation()
        {
            WindowPlacement.SetSizeAndLocationFromSettings(this, AppServices.GetSettings().RunProgressWindowLocationAndSize, true);
        }

        private void SaveLocation()
        {
            WindowPlacement.SaveSizeAndLocationToSettings(this, AppServices.GetSettings().RunProgressWindowLocationAndSize);
        }
    }
}
