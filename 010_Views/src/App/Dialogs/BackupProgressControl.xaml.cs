/*
 * Shows a backup computation's progress in one of four panels: running, timed, percent or failure.
 * Each Show method hides the other panels before showing its own. ShowRunning and ShowTimed also
 * store the item whose StartTimestamp the timer reads and start the timer, while the other Show
 * and Hide methods stop it. ReportProgress can be called from any thread and updates the percent
 * panel on the application dispatcher. The Update and Done buttons raise handler lists that
 * callers register through the Add and Remove methods.
 */
#nullable disable
namespace App.Dialogs
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Threading;
  using Morph.CSContracts.Computations;
  using Morph.CSContracts.Util;

  internal sealed partial class BackupProgressControl : UserControl
  {
    /// <summary>
    /// Item whose start time feeds the timed panel's elapsed text; set by ShowTimed.
    /// </summary>
    private ComputationItem _primaryItem;
    /// <summary>
    /// Item whose start time feeds the running panel's elapsed text; set by ShowRunning.
    /// </summary>
    private ComputationItem _secondaryItem;
    private readonly DispatcherTimer _timer;
    private EventHandler _updated;
    private EventHandler _completed;

    public BackupProgressControl()
    {
      this.InitializeComponent();
      // Created here but not started; the Show methods start it, and HideRunning,
      // ShowTimedStopped, ShowPercentProgress and ShowFailures stop it.
      _timer = ControlFactory.CreateTimer(500, false, this.handleTimerTick);
    }

    // ***************************************************************
    // Accessor/Mutator method region
    // ***************************************************************

    public ComputationItem GetPrimaryItem()
    {
      return _primaryItem;
    }

    public void SetPrimaryItem(ComputationItem item)
    {
      _primaryItem = item;
    }

    public ComputationItem GetSecondaryItem()
    {
      return _secondaryItem;
    }

    public void SetSecondaryItem(ComputationItem item)
    {
      _secondaryItem = item;
    }

    // ***************************************************************
    // Public method region
    // ***************************************************************

    public void ShowRunning(ComputationItem item, string message)
    {
      SetSecondaryItem(item);
      WpfUtil.SetVisibility(false, this.TimedPanel, this.FailurePanel, this.PercentPanel);
      WpfUtil.SetVisibility(true, this.RunningPanel);
      this.RunningMessageText.Text = message;
      // Starting the timer makes handleTimerTick refresh RunningElapsedText while this panel is
      // visible.
      _timer.Start();
    }

    public void HideRunning()
    {
      WpfUtil.SetVisibility(false, this.RunningPanel);
      _timer.Stop();
    }

    public void ShowTimed(ComputationItem item, DateTime started, DateTime? estimatedEnd)
    {
      SetPrimaryItem(item);
      WpfUtil.SetVisibility(false, this.RunningPanel, this.FailurePanel, this.PercentPanel);
      WpfUtil.SetVisibility(true, this.TimedPanel);
      _timer.Start();

      // When no end time is given, TimedEstimateText keeps whatever text it had before.
      if (estimatedEnd.HasValue)
      {
        // For example, a start at 10:00 and an end at 10:05 give 300 seconds, which are passed to
        // FormatSeconds.
        TimeSpan estimate = estimatedEnd.Value - started;
        this.TimedEstimateText.Text = "Estimated: " + TimeFormatter.FormatSeconds(estimate.TotalSeconds);
      }

      this.TimedProgressPanel.StartRotation();
    }

    public void ShowTimedStopped()
    {
      WpfUtil.SetVisibility(false, this.TimedPanel);
      _timer.Stop();
      this.TimedProgressPanel.StopRotation();
    }

    public void ShowPercentProgress()
    {
      WpfUtil.SetVisibility(false, this.TimedPanel, this.FailurePanel, this.RunningPanel);
      WpfUtil.SetVisibility(true, this.PercentPanel);
      this.PercentProgressBar.Value = 0d;
      _timer.Stop();
    }

    public void HidePercentProgress()
    {
      WpfUtil.SetVisibility(false, this.PercentPanel);
    }

    public void ShowFailures(int failedCount, int detailCount)
    {
      this.TimedProgressPanel.StopRotation();
      _timer.Stop();
      WpfUtil.SetVisibility(false, this.TimedPanel, this.PercentPanel, this.RunningPanel);
      WpfUtil.SetVisibility(true, this.FailurePanel);
      // A count of zero hides its line, but the text below is still set either way.
      WpfUtil.SetVisibility(failedCount > 0, this.FailureCountText);
      WpfUtil.SetVisibility(detailCount > 0, this.FailureDetailText);
      this.FailureCountText.Text = string.Format("Errors: {0}", failedCount);
      this.FailureDetailText.Text = string.Format("Warnings: {0}", detailCount);
    }

    public void ReportProgress(long bytesDone, long? totalBytes)
    {
      // Invoke is synchronous, so a worker thread waits here until the controls have been updated.
      Application.Current.Dispatcher.Invoke(new Action(() => ApplyProgress(bytesDone, totalBytes)));
    }

    public void AddUpdated(EventHandler handler)
    {
      _updated += handler;
    }

    public void RemoveUpdated(EventHandler handler)
    {
      _updated -= handler;
    }

    public void AddCompleted(EventHandler handler)
    {
      _completed += handler;
    }

    public void RemoveCompleted(EventHandler handler)
    {
      _completed -= handler;
    }

    internal static string FormatElapsed(TimeSpan elapsed)
    {
      // Hours come from the floored TotalHours, so durations of a day or more do not wrap: 26 h 5
      // min 7 s gives "26:05:07".
      return string.Format("{0}:{1:00}:{2:00}", (int)Math.Floor(elapsed.TotalHours), elapsed.Minutes, elapsed.Seconds);
    }

    // ***************************************************************
    // Protected method region
    // ***************************************************************

    protected void RaiseUpdated(EventArgs e)
    {
      _updated?.Invoke(this, e);
    }

    protected void RaiseUpdated()
    {
      RaiseUpdated(EventArgs.Empty);
    }

    protected void RaiseCompleted(EventArgs e)
    {
      _completed?.Invoke(this, e);
    }

    protected void RaiseCompleted()
    {
      RaiseCompleted(EventArgs.Empty);
    }

    // ***************************************************************
    // Private method region
    // ***************************************************************

    private void handleTimerTick(object sender, System.EventArgs e)
    {
      this.UpdateProgressElapsedTime();
    }

    private void UpdateProgressElapsedTime()
    {
      // The timed panel is checked first and returns, so each tick updates at most one elapsed
      // label.
      if (GetPrimaryItem() != null && this.TimedPanel.Visibility == Visibility.Visible)
      {
        this.TimedElapsedText.Text = FormatElapsed(DateTime.Now - GetPrimaryItem().StartTimestamp);
        return;
      }

      if (GetSecondaryItem() != null && this.RunningPanel.Visibility == Visibility.Visible)
      {
        this.RunningElapsedText.Text = FormatElapsed(DateTime.Now - GetSecondaryItem().StartTimestamp);
      }
    }

    private void ApplyProgress(long bytesDone, long? totalBytes)
    {
      if (totalBytes.HasValue)
      {
        // Division is done in double: 1,999 of 4,000 bytes gives 49.975. A total of zero is shown
        // as complete.
        double percent = totalBytes.Value == 0 ? 100d : bytesDone * 100d / totalBytes.Value;
        this.PercentProgressBar.Value = percent;
        // Math.Round uses banker's rounding by default, so 49.975 shows "50%" and 50.5 shows
        // "50%".
        this.PercentText.Text = string.Format("{0}%", Math.Round(percent));
        this.PercentSizeText.Text = ContractsUtil.FormatSizeInBytes(bytesDone) + " / " + ContractsUtil.FormatSizeInBytes(totalBytes.Value);
        return;
      }

      // With an unknown total the bar is shown full, the percentage text is cleared and only the
      // bytes done are listed.
      this.PercentProgressBar.Value = 100d;
      this.PercentText.Text = string.Empty;
      this.PercentSizeText.Text = ContractsUtil.FormatSizeInBytes(bytesDone);
    }

    private void UpdateButton_Click(object sender, RoutedEventArgs e)
    {
      RaiseUpdated();
    }

    private void DoneButton_Click(object sender, RoutedEventArgs e)
    {
      RaiseCompleted();
    }
  }
}
