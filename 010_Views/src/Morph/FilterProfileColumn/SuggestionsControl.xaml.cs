/*
 * Shows suggestions for one column of an action's output dataset, taking them from the column's
 * cache when present and otherwise computing them on a background worker. ShowData picks the
 * dataset and column, cancels any running analysis, resolves the field, and then either shows
 * cached suggestions or calls Start. Start clears the column's cache and hands the field and a
 * fresh token source to worker_DoWork, which runs SuggestionManager.Analyze off the UI thread and
 * reports progress back through the dispatcher. worker_RunWorkerCompleted runs on the UI thread,
 * stores the result and shows the list. The fields _analysisState and _hasSuggestions drive every
 * visibility decision, so SetAvailabilityOfControls is called after each change to them.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Suggestions;
using Morph.CSContracts.Util;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.Localization;
using Morph.FSContracts;

namespace Morph.FilterProfileColumn
{
    /// <summary>
    /// Interaction logic for SuggestionsControl.xaml
    /// </summary>
    internal partial class SuggestionsControl : UserControl, IFilterControl
    {
        private CancellationTokenSource? _cts; 

        private Field? _field;
        private MetaDataset? _mds;
        private string _columnName = string.Empty;
        private AnalysisState _analysisState;
        private bool _hasSuggestions;
        private int _progress;

        private BackgroundWorker? _worker;
        private SuggestionBase[]? _suggestions;

        public SuggestionsControl()
        {
            InitializeComponent();
            
            SetAvailabilityOfControls();
        }

        public void ShowData(ActionBase action, string columnName)
        {
            // The same column of the same output object is left as shown; a new output object for
            // the same column still restarts the analysis.
            if (_columnName == columnName && ReferenceEquals(_mds, action.FirstOutput) ) // ReferenceEquals as we don't have common IEquatable<MetaDataset>
                return;

            // Cancel before replacing _mds and _field, so a running worker's completion finds the
            // state no longer Started and is ignored.
            CancelAsync();
            _mds = action.FirstOutput;
            _columnName = columnName;
            
            _field = null;
            // With _worker cleared, the completion of any earlier worker fails the sender check in
            // worker_RunWorkerCompleted and is dropped.
            _worker = null;

            // The field is only resolved for a calculated dataset and a non-empty column name;
            // otherwise _field stays null and Start ends at Complete with "No suggestions found."
            if (MetaDataset.IsCalculated(_mds) &&
                !string.IsNullOrEmpty(_columnName))
            {   
                var dsField = _mds.Dataset.FindField(_columnName);
                
                if (dsField != FSharpOption<Field>.None)
                {
                    _field = dsField.Value;                    
                }
            }

            if (!ShowSuggestions())
                Start();
            else
                SetAvailabilityOfControls();
        }

        /// <summary>
        /// Attempt to show suggestions from field.Column.Suggestions.
        /// </summary>
        /// <returns>true for success, false for failure</returns>
        private bool ShowSuggestions()
        {
            // A cached empty array still counts as a hit: it returns true with _hasSuggestions
            // false, so no analysis runs.
            if (_field != null && _field.Column.Suggestions != FSharpOption<SuggestionBase[]>.None)
            {
                _suggestions = _field.Column.Suggestions.Value;
                ctlList.SetData(_suggestions, _field);
                _analysisState = AnalysisState.Complete;
                _hasSuggestions = !CollectionUtil.IsListNullOrEmpty(_suggestions);
                return true;
            }

            return false;
        }

        private void Start()
        {
            CancelAsync();

            // Initialize state and UI
            _analysisState = _field != null ? AnalysisState.Started : AnalysisState.Complete;
            _hasSuggestions = false;
            _progress = 0;
            ctlProgress.Value = 0;

            if (_field != null)
            {
                _cts = new CancellationTokenSource();
                // Clearing the cache means the worker's read after Analyze returns reflects only
                // this run.
                _field.Column.Suggestions = FSharpOption<SuggestionBase[]>.None;
                RunWorker();
            }

            SetAvailabilityOfControls();
        }

        private void UpdateProgress()
        {
            Interlocked.Add(ref _progress, 1);
            // Each callback adds one step; with a SuggestionTypeCount of 4, the third callback
            // gives 3 * 100.0 / 4 = 75 percent.
            double percentage = _progress * 100.0 / SuggestionManager.SuggestionTypeCount;
            try
            {
                // Runs on the worker thread and waits for the UI thread at Background priority;
                // cancelling the token ends the wait with OperationCanceledException, which is
                // swallowed.
                ctlProgress.Dispatcher.Invoke(new Action(() =>
                                {
                                    ctlProgress.Value = percentage;
                                    WpfUtil.Refresh(ctlProgress);
                                }), DispatcherPriority.Background, _cts!.Token);
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
        }

        private void RunWorker()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += worker_DoWork;
            _worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // The field and token source travel as the worker argument, so the run keeps the ones
            // it started with even if ShowData later replaces the fields.
            _worker.RunWorkerAsync(Tuple.Create(_field!, _cts!));
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it touches no UI element. The result it sets is read
        /// on the UI thread when the run completes.
        /// </summary>
        private void worker_DoWork(object? sender, DoWorkEventArgs e)
        {
            var args = (Tuple<Field, CancellationTokenSource>)e.Argument!;
            var field = args.Item1;
            SuggestionManager.Analyze(field, args.Item2.Token, () =>
            {
                // Progress stops being reported once cancellation has been requested.
                if (!args.Item2.IsCancellationRequested) UpdateProgress();
            });

            SuggestionBase[]? suggestions = null;
            if (field.Column.Suggestions != FSharpOption<SuggestionBase[]>.None)
            {
                suggestions = field.Column.Suggestions.Value;
            }
            
            e.Result = suggestions;
        }

        private void worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            // A worker that was stopped or replaced no longer owns the shown state.
            if (!ReferenceEquals(sender, _worker) || _analysisState != AnalysisState.Started)
                return;

            // Results are stored only when DoWork threw nothing; a null result (no cached
            // suggestions after Analyze) counts as no suggestions.
            if (e.Error == null)
            {
                _suggestions = e.Result as SuggestionBase[];
                _hasSuggestions = !CollectionUtil.IsListNullOrEmpty(_suggestions);
                _analysisState = AnalysisState.Complete;
            }

            WpfUtil.Refresh(ctlProgress);
            if (_hasSuggestions)
            {
                ctlList.SetData(_suggestions, _field);
            }

            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            // Started and None (after CancelAsync) both count as not done, so the title, progress
            // bar and start/stop panel stay visible.
            bool done = _analysisState.IsOneOf(AnalysisState.Complete, AnalysisState.Canceled);
            WpfUtil.SetVisibility(!done, tbTitle, ctlProgress, pnlStartStop);            
            WpfUtil.SetVisibility(done && !_hasSuggestions, gridInfo);
            // The list shows only for a completed run with results; otherwise gridInfo shows the
            // message set by ShowStatusInfo.
            WpfUtil.SetVisibility(_analysisState == AnalysisState.Complete && _hasSuggestions, bdrList);
            WpfUtil.SetVisibility(done, btnRestart);
                        
            btnStart.IsEnabled = _analysisState != AnalysisState.Started;
            btnStop.IsEnabled = _analysisState == AnalysisState.Started;
            // The list row collapses to zero height when there is nothing to show.
            rowList.Height = _hasSuggestions ? 
                                    new GridLength(1, GridUnitType.Star) : 
                                    new GridLength(0);

            ShowStatusInfo();
        }

        /// <summary>
        /// The text only matters while gridInfo is visible, that is, when done without suggestions;
        /// in None or Started the previous image and text are left as they were.
        /// </summary>
        private void ShowStatusInfo()
        {
            if (_analysisState == AnalysisState.Complete)
            {
                imgInfo.Source = Global.GetImageSource("FilterStatus_16x16.png");
                txtInfo.Text = Localizer.Localize("No suggestions found.");
            }
            else if (_analysisState == AnalysisState.Canceled)
            {
                imgInfo.Source = Global.GetImageSource("Stop_16x16.png");
                txtInfo.Text = Localizer.Localize("Analysis canceled.");
            }
        }

        private void btnStart_Click(object? sender, RoutedEventArgs? e)
        {
            Start();
        }

        private void btnStop_Click(object? sender, RoutedEventArgs? e)
        {
            Stop();
        }

        private void btnRestart_Click(object? sender, RoutedEventArgs? e)
        {
            Start();
        }

        private void ctlList_FilterApplied(object? sender, EventArgs? e)
        {
            OnFilterApplied(e);
        }

        public void Clear()
        {
            ctlList.Clear();
        }

        /// <summary>
        /// Unlike CancelAsync, this leaves the state at Canceled, so the restart button and
        /// "Analysis canceled." are shown.
        /// </summary>
        private void Stop()
        {
            // Once cancelled, the worker's completion finds the state not Started and its result
            // is discarded.
            _cts?.Cancel();

            _analysisState = AnalysisState.Canceled;
            _progress = 0;
            ctlProgress.Value = 0;
            _hasSuggestions = false;
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Acts only on a running analysis, returning the state to None rather than Canceled;
        /// ShowData and Start call it before switching to new work.
        /// </summary>
        public void CancelAsync()
        { 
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
        /// Raised when a suggestion action is applied (custom event name since we've overriden OnApplyFilter()).
        /// </summary>
        public event EventHandler FilterApplied;
        /// <summary>
        /// Raised when ctlList_FilterApplied forwards the list's event, with this control as
        /// sender.
        /// </summary>
        protected virtual void OnFilterApplied(EventArgs e)
        {
            FilterApplied?.Invoke(this, e);
        }
    }
}
