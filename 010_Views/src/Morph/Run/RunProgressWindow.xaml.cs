/*
 * Shows a run session's progress in a window owned by the main window, displaying either a module
 * or an action. A one-second timer shows the session's elapsed time, and Stop cancels the session.
 * Callers push status text, action outcomes and warning counts through the Notify methods. The
 * window's location and size are restored on construction and saved when it closes.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine.RunSession;
using Morph.Wpf.Common.Utils;
using Module = Morph.CSContracts.Module;



namespace Morph.Run
{
   internal partial class RunProgressWindow
   {
      private RunProgressWindow()
      {
         InitializeComponent();

         // Settings are read here, in the constructor before the window is shown, so the restored
         // location and size apply from the first display.
         Owner = Global.MainWindow;

         ReadSettings();
         StartTimer();
      }

      public RunProgressWindow(Module module, RunSession runSession, string status) : this()
      {
         // _runSession is set only after the chained constructor has already started the timer,
         // which is why timer_Tick checks it for null.
         ctlModel.ShowModule(module);
         _runSession = runSession;

         NotifyStatusChanged(status);
      }

      public RunProgressWindow(ActionBase action, RunSession runSession, string status) : this()
      {
         ctlModel.ShowAction(action);
         _runSession = runSession;

         NotifyStatusChanged(status);
      }

      protected override void OnClosed(EventArgs e)
      {
         // The timer is stopped so that it no longer ticks after the window has closed.
         _timer?.Stop();

         Owner?.Activate();
         base.OnClosed(e);
      }

      private void window_Loaded(object sender, RoutedEventArgs e)
      {
         // Clears any cursor override that was set application-wide while the run was starting.
         Mouse.OverrideCursor = null;

         WpfUtil.RemoveWindowCloseButton(this);
      }

      private void StartTimer()
      {
         _timer = ControlFactory.CreateTimer(1000, true, timer_Tick);
      }

      private void timer_Tick(object sender, EventArgs e)
      {
         // this callback is invoked on the UI thread

         if (_runSession != null && _runSession.Elapsed != null && _runSession.Elapsed != FSharpOption<TimeSpan>.None)
         {
            var elapsed = _runSession.Elapsed.Value;
            // Hours come from TotalHours, so they don't wrap at a day: 26 h 5 min 3 s shows as 26,
            // 5, 3, where elapsed.Hours would give 2.
            tbTimer.Text = string.Format(Properties.Resources.FormattedTimeSpan, (int) Math.Floor(elapsed.TotalHours),
               elapsed.Minutes, elapsed.Seconds);
         }
      }

      private void btnStop_Clicked(object sender, RoutedEventArgs e)
      {
         if (_runSession != null)
         {
            _runSession.Cancel();
            // Disabled after the first click so that Cancel is requested only once.
            btnStop.IsEnabled = false;
         }
      }

      protected override void OnClosing(CancelEventArgs e)
      {
         SaveSettings();

         base.OnClosing(e);
      }

      public void NotifyActionStatusChanged(ActionBase action, ActionStatus status)
      {
         ctlModel.UpdateActionOutcome(action, status);
      }

      public void NotifyWarning(ActionBase action, int warningCount)
      {
         // A null action only updates the warning display.
         if (action != null)
            ctlModel.QueueAction(action);

         // The warning panel is hidden when the count is zero; the text and tooltip are updated
         // only when there are warnings.
         WpfUtil.SetVisibility(warningCount > 0, pnlWarnings);
         if (warningCount > 0)
         {
            tbWarnings.Text = ContractsUtil.FormatNumberWithPlus(warningCount, 99);
            WpfUtil.SetToolTip(ContractsUtil.QuantityString(warningCount, Properties.Resources.WarningAbbreviationOnly),
               imgWarnings, tbWarnings);
         }
      }

      public void NotifyStatusChanged(string status)
      {
         // Newlines are removed so the status stays on one line; the tooltip shows the same text
         // when it is cut off.
         status = StringUtil.RemoveNewLines(status);

         tbStatus.Text = status;
         tbStatus.ToolTip = status;
      }

      private void ReadSettings()
      {
         ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.RunProgressWindowLocationAndSize);
      }

      private void SaveSettings()
      {
         ConfigurationUtil.SaveWindowLocationAndSize(this,  Global.Configuration.RunProgressWindowLocationAndSize);
      }

      private RunSession _runSession;
      private DispatcherTimer _timer;
   }
}
