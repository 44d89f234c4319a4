using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;


namespace Editors
{

    /// <summary>
    /// Stat's etc. of a run while it is running
    /// Window for WPF as we need something that appears on the windows task bar.
    /// </summary>
    internal sealed partial class RunProgressWindow : Window
    {
        /// <summary>
        /// Parameterless constructor, shared by the public constructors
        /// </summary>
        private RunProgressWindow()
        {
            this.InitializeComponent();
            // Owner is set before the stored location is read, so placement can be resolved
            // against the main window and the window stays above it.
            this.Owner = (Window)AppHost.GetMainWindow();
            // Restores size and position before the window is shown; the true flag is passed
            // through to the settings reader unchanged.
            this.LoadWindowLocationAndSize();
            // The timer starts here, before RunRun is assigned by the public constructors, so the
            // tick handler must tolerate a null session.
            this.DoTimer();
        }

        /// <summary>
        /// The run session we are showing stats for
        /// </summary>
        private Morph.Engine.RunSession.RunSession RunRun;

        /// <summary>
        /// Timer on a 1 second tick to refresh the 'elapsed' time display
        /// </summary>
        private DispatcherTimer RunTimer;

        /// <summary>
        /// Constructor called when we are showing stats for a module
        /// </summary>
        public RunProgressWindow(Module module, Morph.Engine.RunSession.RunSession runSession, string bestDescription)
            : this()
        {
            this.ViewModel.SetModule(module);
            this.RunRun = runSession;
            this.SetTitle(bestDescription);
        }

        /// <summary>
        /// Constructor called when we are showing stats for an action
        /// </summary>
        public RunProgressWindow(ActionBase actionBase, Morph.Engine.RunSession.RunSession runSession, string bestDescription)
            : this()
        {
            this.ViewModel.SetAction(actionBase);
            this.RunRun = runSession;
            this.SetTitle(bestDescription);
        }

        /// <inheritdoc />
        protected override void OnClosed(EventArgs e)
        {
            // RunTimer is only null if construction failed before DoTimer; stopping it keeps the
            // tick from touching a closed window.
            if (this.RunTimer != null)
            {
                this.RunTimer.Stop();
            }
            base.OnClosed(e);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears any wait cursor set by the caller while it was opening this window.
            Mouse.OverrideCursor = null; // Return mouse as no longer wait

            // With no close button, the user's way to end a run is the cancel button.
            WpfUtil.RemoveWindowCloseButton(this);
        }


        /// <summary>
        /// Set up a timer to update the read-only 'elapsed' display
        /// </summary>
        private void DoTimer()
        {
            this.RunTimer = ControlFactory.CreateTimer(1000, true, (object sender, EventArgs e) =>
            {
                // Elapsed is an F# option; both a null reference and None mean no time is known
                // yet, and the display keeps its last text.
                if (this.RunRun != null && this.RunRun.Elapsed != null && this.RunRun.Elapsed != FSharpOption<TimeSpan>.None)
                {
                    TimeSpan elapsed = this.RunRun.Elapsed.Value;
                    // Hours are floored from TotalHours so runs over a day keep counting, e.g. 26h
                    // 5m 3s shows 26 hours, not 2.
                    this.ElapsedBlock.Text = string.Format(StringTable.Get(1647149243), (int)Math.Floor(elapsed.TotalHours), elapsed.Minutes, elapsed.Seconds);
                }
            });
        }

        /// <summary>
        /// User clicked the cancel button, so tell the session
        /// </summary>
        private void UserControl_Cancel(object sender, RoutedEventArgs e)
        {
            if (this.RunRun != null)
            {
                this.RunRun.Cancel();
                // Disabled after one click so Cancel is not sent to the session again; it stays
                // enabled when there is no session.
                this.CancelButton.IsEnabled = false;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Saved on closing rather than closed, while the window's size and position can still
            // be read.
            this.SaveWindowLocationAndSize();
            base.OnClosing(e);
        }

        /// <summary>
        /// Show in this window an action and the context it runs in
        /// </summary>
        /// <param name="actionBase"></param>
        /// <param name="context"></param>
        public void SetAction(ActionBase actionBase, ExecutionContext context)
        {
            this.ViewModel.SetActionContext(actionBase, context);
        }

        /// <summary>
        /// Update in this window the action and the totalWork
        /// </summary>
        /// <param name="actionBase"></param>
        /// <param name="totalWork"></param>
        public void UpdateActionCount(ActionBase actionBase, int totalWork)
        {
            if (actionBase != null)
            {
                this.ViewModel.UpdateAction(actionBase);
            }
            // The count panel is hidden when there is no work, including zero or negative totals.
            WpfUtil.SetVisibility(totalWork > 0, this.ProgressPanel);

            if (totalWork > 0)
            {
                // Counts above 99 are shown in the capped form produced by FormatNumberWithPlus,
                // while the tooltip gives the full quantity.
                this.CountBlock.Text = ContractsUtil.FormatNumberWithPlus(totalWork, 99);
                WpfUtil.SetToolTip(ContractsUtil.QuantityString(totalWork, StringTable.Get(1647214124)), this.BadgeImage, this.CountBlock);
            }
        }

        /// <summary>
        /// Best description for a module or action in running mode
        /// </summary>
        public void SetTitle(string bestDescription)
        {
            // Newlines are stripped so a multi-line description fits the single-line title; the
            // tooltip gets the same flattened text.
            bestDescription = StringUtil.RemoveNewLines(bestDescription);
            this.TitleBlock.Text = bestDescription;
            this.TitleBlock.ToolTip = bestDescription;
        }

        /// <summary>
        /// Read the size and location stored for the run progress window
        /// </summary>
        private void LoadWindowLocationAndSize()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppHost.GetSettings().RunProgressWindowLocationAndSize, true);
        }

        private void SaveWindowLocationAndSize()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppHost.GetSettings().RunProgressWindowLocationAndSize);
        }

    }

}
