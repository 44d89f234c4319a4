using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Morph.Workflow.Suggestions
{
  /// <summary>
  /// Interaction logic for SuggestionsControl.xaml
  /// </summary>
  internal partial class SuggestionsControl : UserControl, IFilterHost
  {
    private CancellationTokenSource? _cts;
    private string _columnName = string.Empty;
    private Field? _field;
    private MetaDataset? _mds;
    private AnalysisState _analysisState;
    private bool _hasSuggestions;
    private int _progress;
    private BackgroundWorker? _worker;
    private SuggestionBase[]? _suggestions;

    /// <summary>
    /// Initializes a new instance of the <see cref="SuggestionsControl"/> class.
    /// </summary>
    public SuggestionsControl()
    {
      InitializeComponent();
      SetAvailabilityOfControls();
    }

    /// <summary>
    /// Shows the suggestions for a column of the action's first output.
    /// </summary>
    /// <param name="action"></param>
    /// <param name="columnName"></param>
    public void ShowData(ActionBase action, string columnName)
    {
      // Skips the reload only when both the column name and the output dataset are unchanged, so
      // switching either one re-reads the field.
      if (_columnName == columnName && _mds == action.FirstOutput) return;

      Cancel();
      _mds = action.FirstOutput;
      _columnName = columnName;
      _field = null;
      _worker = null;

      // A field is looked up only for a calculated dataset and a non-empty column name; otherwise
      // _field stays null and Start shows no running analysis.
      if (MetaDataset.IsCalculated(_mds) && !string.IsNullOrEmpty(_columnName))
      {
        var fieldOpt = _mds.Dataset.FindField(_columnName);
        if (fieldOpt != FSharpOption<Field>.None)
        {
          _field = fieldOpt.Value!;
        }
      }

      // Stored suggestions, even an empty array, are shown as a completed result; the analysis
      // only runs when the column has none stored yet.
      if (!ShowSuggestions())
      {
        Start();
      }
      else
      {
        SetAvailabilityOfControls();
      }
    }

    /// <summary>
    /// Shows the suggestions already stored in the column.
    /// </summary>
    /// <returns>True if suggestions are present</returns>
    private bool ShowSuggestions()
    {
      if (_field != null)
      {
        // None means the column was never analysed, while an empty array means it was analysed and
        // nothing was found.
        if (_field.Column.Suggestions != FSharpOption<SuggestionBase[]>.None)
        {
          _suggestions = _field.Column.Suggestions.Value!;
          ctlList.Populate(_suggestions, _field);
          _analysisState = AnalysisState.Complete;
          _hasSuggestions = !CollectionUtil.IsListNullOrEmpty(_suggestions);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Starts the analysis.
    /// </summary>
    private void Start()
    {
      // Cancels any run still in progress before resetting, so an old worker's token is cancelled
      // and its progress calls stop reaching the bar.
      Cancel();
      _analysisState = _field != null ? AnalysisState.Started : AnalysisState.Complete;
      _hasSuggestions = false;
      _progress = 0;
      ctlProgress.Value = 0;

      if (_field != null)
      {
        _cts = new CancellationTokenSource();
        // Clears stored suggestions so that after the run, only a result written by this run is
        // read back.
        _field.Column.Suggestions = FSharpOption<SuggestionBase[]>.None;
        RunWorker();
      }

      SetAvailabilityOfControls();
    }

    /// <summary>
    /// Advances the progress bar.
    /// </summary>
    private void UpdateProgress()
    {
      // Called from the worker thread, so the counter is raised atomically.
      Interlocked.Add(ref _progress, 1);
      // Percentage of factories done, e.g. 3 of 12 factories gives 25.
      var p = (double)_progress * 100 / SuggestionRunner.GetFactoryCount();

      try
      {
        // Marshals to the UI thread at background priority; the token lets a cancelled run give up
        // waiting instead of blocking the worker.
        ctlProgress.Dispatcher.Invoke(new Action(() =>
        {
          ctlProgress.Value = p;
          WpfUtil.Refresh(ctlProgress);
        }), DispatcherPriority.Background, _cts!.Token);
      }
      catch (OperationCanceledException)
      {
      }
    }

    /// <summary>
    /// Runs the analysis in a background worker.
    /// </summary>
    private void RunWorker()
    {
      _worker = new BackgroundWorker();
      _worker.DoWork += new DoWorkEventHandler(worker_DoWork);
      _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
      _worker.RunWorkerAsync(Tuple.Create(_field!, _cts!));
    }

    /// <summary>
    /// Handles the DoWork event of the worker control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
    private void worker_DoWork(object? sender, DoWorkEventArgs e)
    {
      var args = (Tuple<Field, CancellationTokenSource>)e.Argument!;
      var field = args.Item1;
      // Runs on a worker thread; results come back through the column, not a return value.
      SuggestionRunner.GetSuggestions(field, args.Item2.Token, () =>
      {
        if (!args.Item2.IsCancellationRequested) UpdateProgress();
      });

      SuggestionBase[]? suggestions = null;
      if (field.Column.Suggestions != FSharpOption<SuggestionBase[]>.None)
      {
        suggestions = field.Column.Suggestions.Value!;
      }

      // The result is read once the worker reports completion, which marks the run complete
      // unless it was stopped or replaced.
      e.Result = suggestions;
    }

    /// <summary>
    /// Runs only once after worker is done and returns to GUI thread!
    /// </summary>
    private void worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
      // A worker that was stopped or replaced no longer owns the shown state.
      if (!ReferenceEquals(sender, _worker) || _analysisState != AnalysisState.Started)
        return;

      if (e.Error == null)
      {
        _suggestions = e.Result as SuggestionBase[];
        _hasSuggestions = !CollectionUtil.IsListNullOrEmpty(_suggestions);
        _analysisState = AnalysisState.Complete;
      }

      WpfUtil.Refresh(ctlProgress);

      // The list is populated on the UI thread here, since DoWork must not touch controls.
      if (_hasSuggestions)
      {
        ctlList.Populate(_suggestions!, _field!);
      }

      SetAvailabilityOfControls();
    }

    private void SetAvailabilityOfControls()
    {
      // Complete and Canceled both count as finished for layout; only Complete with results shows
      // the list.
      var isDone = HelperUtil.IsOneOf(_analysisState, AnalysisState.Complete, AnalysisState.Canceled);
      WpfUtil.SetVisibility(!isDone, tbTitle, ctlProgress, pnlStartStop);
      WpfUtil.SetVisibility(isDone && !_hasSuggestions, gridInfo);
      WpfUtil.SetVisibility(_analysisState == AnalysisState.Complete && _hasSuggestions, bdrList);
      WpfUtil.SetVisibility(isDone, btnRestart);
      btnStart.IsEnabled = _analysisState != AnalysisState.Started;
      btnStop.IsEnabled = _analysisState == AnalysisState.Started;
      // Collapses the list row when there is nothing to show, so the info area takes the space.
      rowList.Height = _hasSuggestions ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
      ShowStatusInfo();
    }

    private void ShowStatusInfo()
    {
      // The info area is only visible when nothing was found, so Complete here means an empty
      // result.
      if (_analysisState == AnalysisState.Complete)
      {
        imgInfo.Source = Global.GetImageSource("boolean-icon");
        txtInfo.Text = Localizer.Localize("NoData");
      }
      else if (_analysisState == AnalysisState.Canceled)
      {
        imgInfo.Source = Global.GetImageSource("canceled-icon");
        txtInfo.Text = Localizer.Localize("SoLongEverybody");
      }
    }

    private void btnStart_Click(object sender, RoutedEventArgs e)
    {
      Start();
    }

    private void btnStop_Click(object sender, RoutedEventArgs e)
    {
      Stop();
    }

    private void btnRestart_Click(object sender, RoutedEventArgs e)
    {
      Start();
    }

    private void ctlList_FilterApplied(object sender, EventArgs e)
    {
      OnFilterApplied(e);
    }

    /// <summary>
    /// Clears the suggestion list.
    /// </summary>
    public void Clear()
    {
      ctlList.Clear();
    }

    /// <summary>
    /// Stops the analysis on user request.
    /// </summary>
    private void Stop()
    {
      _cts?.Cancel();
      _analysisState = AnalysisState.Canceled;
      _progress = 0;
      ctlProgress.Value = 0;
      _hasSuggestions = false;
      SetAvailabilityOfControls();
    }

    /// <summary>
    /// Cancels a running analysis.
    /// </summary>
    public void Cancel()
    {
      // Only acts while running; the state returns to None rather than Canceled, so no
      // cancellation notice is shown.
      if (_analysisState == AnalysisState.Started)
      {
        _cts?.Cancel();
        _analysisState = AnalysisState.None;
        _hasSuggestions = false;
        _progress = 0;
        ctlProgress.Value = 0;
        SetAvailabilityOfControls();
      }
    }

    /// <summary>
    /// Occurs when a filter has been applied.
    /// </summary>
    public event EventHandler? FilterApplied;

    /// <summary>
    /// On filter has been applied. Fired in the UI thread.
    /// </summary>
    protected virtual void OnFilterApplied(EventArgs e)
    {
      FilterApplied?.Invoke(this, e);
    }
  }
}
