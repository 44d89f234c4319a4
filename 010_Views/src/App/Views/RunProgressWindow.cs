/*
 * Shows a window owned by the main window that tracks a RunSession for a module or an action. It
 * shows elapsed time, the current action, a count badge and a one-line description. Each public
 * constructor chains to the private one, which restores the saved placement and starts a
 * one-second timer, and then sets the summary, the session and the description. The timer reads
 * the session's F# option Elapsed on every tick. The timer stops when the window closes. Placement
 * is saved in OnClosing. Cancel forwards to the session and disables itself.
 */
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
using Morph.Engine.RunSession;


namespace App.Views
{
    internal sealed partial class RunProgressWindow : Window
    {
        #region Fields (2) 

        /// <summary>
        /// Stays null until a public constructor sets it, and the timer and Cancel skip their work
        /// while it is null.
        /// </summary>
        private RunSession session = null;
        private DispatcherTimer timer;


        #endregion Fields 

        #region Constructors (3) 

        /// <summary>
        /// The timer starts here, before a public constructor assigns the session, so early ticks
        /// find it null.
        /// </summary>
        private RunProgressWindow()
        {
            InitializeComponent();            
            Owner = AppServices.GetMainWindow();
            RestoreWindowPlacement();
            StartTimer();
        }

        


        public RunProgressWindow(Module module, RunSession runSession, string description) : this()
        {
            ActionSummary.SetModule(module);            
            this.session = runSession;
            SetDescription(description);
        }

        public RunProgressWindow(ActionBase action, RunSession runSession, string description) : this()
        {
            ActionSummary.SetAction(action);            
            this.session = runSession;
            SetDescription(description);
        }

        #endregion Constructors 

        #region Methods 

        protected override void OnClosed(EventArgs e)
        {
            // Stopping the timer ends further ticks after the window has closed.
            if (timer != null)
            {
                timer.Stop();
            }
            base.OnClosed(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            Mouse.OverrideCursor = null;
            // The close button is removed, so the user stops the run through Cancel.
            WpfUtil.RemoveWindowCloseButton(this);            
        }

        private void StartTimer()
        {
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += (sender, args) =>
            {
                if (session != null)
                {
                    if (session.Elapsed != null)
                    {
                        // Elapsed is an F# option, and the text changes only when it holds a
                        // value.
                        if (session.Elapsed != FSharpOption<TimeSpan>.None)
                        {
                            var elapsed = session.Elapsed.Value;
                            // Hours come from the floored TotalHours, so they can go past 23. For
                            // example, 25h 3m 7s gives 25, 3 and 7.
                            ElapsedText.Text = String.Format(StringLookup.Get(1634044206), (int)Math.Floor(elapsed.TotalHours), elapsed.Minutes, elapsed.Seconds);
                        }
                    }
                }
            };
            timer.Start();
        }

        private void OnCancelClick(object sender, RoutedEventArgs args)
        {
            if (session != null)
            {
                session.Cancel();
                // Disabled after the first click so the session is cancelled only once from here.
                CancelArea.IsEnabled = false;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            SaveWindowPlacement();
            base.OnClosing(e);
        }

        public void ShowAction(ActionBase action, ActionContext context)
        {
            ActionSummary.ShowActionState(action, context);
        }

        public void ShowCount(ActionBase action, int count)
        {
            if (action != null)
            {
                ActionSummary.ShowCurrentAction(action);                
            }

            // The badge shows only for a positive count. At zero or below it is hidden and the old
            // text stays.
            WpfUtil.SetVisibility(count > 0, BadgePanel);
            if (count > 0)
            {
                // 99 is passed as the limit argument to FormatNumberWithPlus.
                CountText.Text = ContractsUtil.FormatNumberWithPlus(count, 99);
                WpfUtil.SetToolTip(ContractsUtil.QuantityString(count, StringLookup.Get(1634132241)), BadgeImage, CountText);
            }
        }

        public void SetDescription(string description)
        {
            // Newlines are removed so the description shows on one line, and the tooltip carries
            // the same text.
            description = StringUtil.RemoveNewLines(description);
            DescriptionText.Text = description;            
            DescriptionText.ToolTip = description;
        }

        private void RestoreWindowPlacement()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppServices.GetSettings().RunProgressWindowLocationAndSize, true);
        }

        private void SaveWindowPlacement()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppServices.GetSettings().RunProgressWindowLocationAndSize);
        }

        #endregion Methods 


  
    }
}
