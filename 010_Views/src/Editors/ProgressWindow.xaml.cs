/*
 * Shows progress for a running project or transformation, with an elapsed-time counter and a
 * Cancel button. Both public constructors chain to the private one, which sets the owner and calls
 * LoadWindowPosition. They then pass their subject to ProgressControl, start the timer and keep
 * the caller's CancellationTokenSource. OnClosing saves the window position again, and later
 * progress is pushed in through ShowTransformation and SetMessage.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    internal sealed partial class RunProgressWindow : Window
    {
        /// <summary>
        /// OnTimerTick measures from this value, so assigning a new one changes the elapsed time
        /// shown from the next tick on.
        /// </summary>
        internal DateTime StartTime { get; set; }

        #region Variables

        // Variables
        private readonly System.Threading.CancellationTokenSource
            cancellationSource;

        #endregion

        #region Constructor
        private RunProgressWindow()
        {
            InitializeComponent();
            this.Owner = AppActions.iif();

            LoadWindowPosition();
        }

        public RunProgressWindow(
            Project lProject,
            System.Threading.CancellationTokenSource cancellationTokenSource, string lWEF)
            : this()
        {
            ProgressControl.SetProject(lProject);
            StartTimer();

            cancellationSource = cancellationTokenSource;
            SetMessage(lWEF);
        }

        public RunProgressWindow(
            TransformationBase lTransformation,
            System.Threading.CancellationTokenSource cancellationTokenSource)
            : this()
        {
            ProgressControl.SetTransformation(lTransformation);
            StartTimer();

            cancellationSource = cancellationTokenSource;
        }

        #endregion

        #region Event handling

        private void OnLoaded(object o, RoutedEventArgs RoutedEventArgs)
        {
            // Clearing the cursor override returns the mouse to the normal cursor while this
            // window is shown.
            Mouse.OverrideCursor = null;
            WpfUtil.RemoveWindowCloseButton(this);
        }

        /// <summary>
        /// The timer ticks once per second. It is a local variable and is stopped when the window
        /// closes.
        /// </summary>
        private void StartTimer()
        {
            StartTime = DateTime.Now;
            var timer = new DispatcherTimer();
            timer.Tick += new EventHandler(OnTimerTick);
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Start();
            Closed += (s, e) => timer.Stop();
        }

        private void OnTimerTick(object o, EventArgs eventArgs)
        {
            // Hours come from TotalHours rounded down, so they do not wrap at 24. For example, a
            // run of 1 day, 2 hours, 5 minutes and 7 seconds gives 26, 5 and 7.
            var elapsedTime = DateTime.Now - StartTime;
            ElapsedText.Text = string.Format(
                ResourceStrings.ade(-272490444),
                (int) Math.Floor(elapsedTime.TotalHours),
                elapsedTime.Minutes,
                elapsedTime.Seconds);
        }

        private void OnCancelClick(
            object o,
            RoutedEventArgs routedEventArgs)
        {
            // Cancel only signals the token and leaves the window open. Disabling the button
            // prevents repeated requests, and without a token source the click does nothing.
            if (cancellationSource != null)
            {
                cancellationSource.Cancel();
                CancelButton.IsEnabled = false;
            }
        }

        protected override void OnClosing(
            System.ComponentModel.CancelEventArgs e)
        {
            SaveWindowPosition();
            base.OnClosing(e);
        }

        #endregion

        #region Public methods

        public void ShowTransformation(
            TransformationBase lTransformation,
            ItemState lState)
        {
            ProgressControl.ApplyValue(lTransformation, lState);
        }

        public void SetMessage(string lPath)
        {
            // New lines are removed so the message stays on one line, and the same text is also
            // put in the tooltip.
            lPath = lPath.RemoveNewLines();

            MessageText.Text = lPath;
            MessageText.ToolTip = lPath;
            MessageText.Refresh();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Called from the constructor before the window is shown and paired with
        /// SaveWindowPosition in OnClosing. Both use the same RunProgressWindowLocationAndSize
        /// setting; only the load call passes the extra true argument.
        /// </summary>
        private void LoadWindowPosition()
        {
            WindowPlacement.car(
                this, AppActions.alg().RunProgressWindowLocationAndSize, true);
        }

        private void SaveWindowPosition()
        {
            WindowPlacement.car(
                this, AppActions.alg().RunProgressWindowLocationAndSize);
        }
        #endregion
    }
}
