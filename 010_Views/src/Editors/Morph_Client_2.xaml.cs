/*
 * Lets the user pick a Morph server task from a combo box that fills the star-width column, next
 * to a loading indicator in the auto-width column that also reloads on click. ReloadTasks first
 * shows the current selection alone (or nothing), then, if the session is connected, fetches the
 * server's task list asynchronously and replaces the items. The chosen task lives in a field that
 * combo selection changes update. One CancellationTokenSource is shared by reloads, SetSession and
 * Dispose, so a newer reload, a session change or unloading makes a pending fetch drop its result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Morph.Server.Sdk.Client;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Commands;

namespace Editors
{
    sealed class TaskSelectorControl : UserControl, IDisposable
    {
        /// <summary>
        /// Supplies the API client and API session; if it is null or not connected, ReloadTasks
        /// only seeds the combo and skips the fetch.
        /// </summary>
        private MorphSession session;
        private MissableComboBox taskComboBox;
        private LoadingIndicator loadingIndicator;
        /// <summary>
        /// Replaced on each connected reload; cancelling it makes the awaiting reload discard its
        /// response silently.
        /// </summary>
        private CancellationTokenSource cancellation;
        /// <summary>
        /// Set from combo selection and read by ReloadTasks so the choice survives replacement of
        /// the items.
        /// </summary>
        private MorphServerTask selectedTask;
        /// <summary>
        /// Passed with the current selection to every SetItems call.
        /// </summary>
        private MorphServerTaskComparer taskComparer = new MorphServerTaskComparer();

        protected void OnRefreshed(EventArgs e)
        {
            this.refreshedHandlers?.Invoke(this, e);
        }

        protected void OnLoadCompleted(EventArgs e)
        {
            this.loadCompletedHandlers?.Invoke(this, e);
        }

        protected void OnErrorOccurred(StringEventArgs e)
        {
            this.errorOccurredHandlers?.Invoke(this, e);
        }
        protected void OnErrorOccurred(string e) { OnErrorOccurred(new StringEventArgs(e)); }

        private EventHandler refreshedHandlers;
        private EventHandler selectionChangedHandlers;
        private EventHandler loadCompletedHandlers;
        private StringEventHandler errorOccurredHandlers;

        public TaskSelectorControl()
        {
            Grid grid = new Grid();
            WpfUtil.AddGridColumns(grid, new GridLength(1.0, GridUnitType.Star), GridLength.Auto);

            this.taskComboBox = new MissableComboBox() { Height = 24 };
            this.taskComboBox.SelectionChanged += this.OnComboSelectionChanged;

            WpfUtil.AddToGrid(this.taskComboBox, grid, 0, 0);

            this.loadingIndicator = new LoadingIndicator() { Focusable = false };
            this.loadingIndicator.Click += this.OnReloadClick;

            // The indicator goes in the second, auto-sized column, so the combo takes the
            // remaining width.
            WpfUtil.AddToGrid(this.loadingIndicator, grid, 1, 0);

            this.Content = grid;
            // Unloading cancels any fetch still in flight, through Dispose.
            this.Unloaded += this.OnUnloaded;
        }

        public MorphServerTask GetSelectedTask() => this.selectedTask;
        public void SetSelectedTask(MorphServerTask task) { this.selectedTask = task; }

        /// <summary>
        /// Only cancels; safe to repeat, and a no-op before the first connected reload creates the
        /// source.
        /// </summary>
        public void Dispose() { this.cancellation?.Cancel(); }
        private void OnUnloaded(object sender, RoutedEventArgs e) { this.Dispose(); }
        /// <summary>
        /// ReloadTasks is async void, so Refreshed fires once it reaches its first await (or
        /// finishes, when disconnected), before the list arrives; LoadCompleted marks the actual
        /// arrival.
        /// </summary>
        private void OnReloadClick(object sender, RoutedEventArgs e)
        {
            this.ReloadTasks(fromRefresh: true);
            OnRefreshed(EventArgs.Empty);
        }

        private void OnComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as-cast yields null for any item that is not a task, which clears the stored
            // selection.
            this.SetSelectedTask(this.taskComboBox.GetSelectedItemValue() as MorphServerTask);
            OnSelectionChanged();
        }

        public bool SelectTask(string taskName)
        {
            // A null or empty name is replaced by a string-table entry before matching; the result
            // is whatever the combo's SelectItem reports.
            if (string.IsNullOrEmpty(taskName)) { taskName = StringTable.Get(1647263530);}
            return this.taskComboBox.SelectItem(taskName, null);
        }

        /// <summary>
        /// Cancels any fetch made with the old session but does not start a new one; callers reload
        /// separately.
        /// </summary>
        public void SetSession(MorphSession session)
        {
            this.session = session;
            this.cancellation?.Cancel();
        }

        public void ResetTaskList() { this.taskComboBox.Reset(); }

        public async void ReloadTasks(bool fromRefresh)
        {
            // Detached while items change so that clearing or replacing them does not run
            // OnComboSelectionChanged, which would overwrite selectedTask and raise
            // SelectionChanged.
            this.taskComboBox.SelectionChanged -= this.OnComboSelectionChanged;
            bool connected = this.session != null && this.session.IsConnected();
            // With no selection the combo is cleared; a refresh while disconnected shows an empty
            // list; otherwise a one-item list keeps the current task visible until the server list
            // replaces it.
            if (MorphServerTask.IsNullOrEmpty(this.GetSelectedTask()))
            {
                this.taskComboBox.ClearSelection();
            }
            else if (fromRefresh && !connected)
            {
                this.taskComboBox.SetItems(new List<MorphServerTask>(), this.GetSelectedTask(), this.taskComparer);
            }
            else
            {
                this.taskComboBox.SetItems(new List<MorphServerTask> { this.GetSelectedTask() }, this.GetSelectedTask(), this.taskComparer);
            }
            if (connected)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    this.loadingIndicator.StartLoading();

                    // Cancelling the previous source means that if two reloads overlap, only the
                    // latest one applies its results.
                    this.cancellation?.Cancel();
                    this.cancellation = new CancellationTokenSource();
                    CancellationToken token = this.cancellation.Token;
                    var response = await ((MorphServerApiClient)this.session.GetApiClient()).GetTasksListAsync(this.session.GetApiSession(), token);
                    // If SetSession, Dispose or a newer reload cancelled while the request was
                    // pending, the response is discarded through the empty catch below.
                    token.ThrowIfCancellationRequested();
                    List<MorphServerTask> items = new List<MorphServerTask>();
                    foreach (var item in response.Items)
                    {
                        // Each server item becomes a task from its id, name and note.
                        MorphServerTask task = new MorphServerTask(item.Id, item.TaskName, item.Note);
                        items.Add(task);
                    }
                    // An empty selection is passed as null.
                    this.taskComboBox.SetItems(items,
                        MorphServerTask.IsNullOrEmpty(this.GetSelectedTask()) ? null : this.GetSelectedTask(),
                        this.taskComparer);
                    this.loadingIndicator.StopLoading();
                    Mouse.OverrideCursor = null;
                    OnLoadCompleted(EventArgs.Empty);
                }
                catch (System.OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // The message is the string-table prefix plus the exception text;
                    // OperationCanceledException is caught first, so cancellation never reaches
                    // this handler.
                    OnErrorOccurred(StringTable.Get(1647260020) + ex.Message);
                }
                finally
                {
                    // Runs after success, cancellation or error, so the wait cursor and indicator
                    // are always reset.
                    this.loadingIndicator.StopLoading();
                    Mouse.OverrideCursor = null;
                }
            }
            // Removing before re-adding leaves a single subscription even when an overlapping
            // reload has already re-attached the handler while this one awaited.
            this.taskComboBox.SelectionChanged -= this.OnComboSelectionChanged;
            this.taskComboBox.SelectionChanged += this.OnComboSelectionChanged;
        }

        /// <summary>
        /// Each accessor reads the current list, builds the combined or reduced delegate, and
        /// stores it only if the field still holds what was read; otherwise it retries, so
        /// concurrent adds and removes are not lost.
        /// </summary>
        public event EventHandler Refreshed
        {
            add
            {
                var comparand = refreshedHandlers;
                EventHandler snapshot;
                do
                {
                    snapshot = comparand;
                    EventHandler value2 = (EventHandler)Delegate.Combine(snapshot, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref refreshedHandlers, value2, snapshot);
                }
                while (comparand != snapshot);
            }
            remove
            {
                var comparand = refreshedHandlers;
                EventHandler snapshot;
                do
                {
                    snapshot = comparand;
                    EventHandler value2 = (EventHandler)Delegate.Remove(snapshot, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref refreshedHandlers, value2, snapshot);
                }
                while (comparand != snapshot);
            }
        }

        /// <summary>
        /// Same compare-exchange loop as the event accessors, exposed as methods instead of an
        /// event.
        /// </summary>
        public void AddSelectionChanged(EventHandler handler)
        {
            var comparand = selectionChangedHandlers;
            EventHandler snapshot;
            do
            {
                snapshot = comparand;
                EventHandler value2 = (EventHandler)Delegate.Combine(snapshot, handler);
                comparand = System.Threading.Interlocked.CompareExchange(ref selectionChangedHandlers, value2, snapshot);
            }
            while (comparand != snapshot);
        }

        public void RemoveSelectionChanged(EventHandler handler)
        {
            var comparand = selectionChangedHandlers;
            EventHandler snapshot;
            do
            {
                snapshot = comparand;
                EventHandler value2 = (EventHandler)Delegate.Remove(snapshot, handler);
                comparand = System.Threading.Interlocked.CompareExchange(ref selectionChangedHandlers, value2, snapshot);
            }
            while (comparand != snapshot);
        }

        /// <summary>
        /// Raised after the user or the combo changes the selection, but not while ReloadTasks has
        /// the handler detached.
        /// </summary>
        protected void OnSelectionChanged(EventArgs e)
        {
            selectionChangedHandlers?.Invoke(this, e);
        }
        protected void OnSelectionChanged() { OnSelectionChanged(EventArgs.Empty); }

        /// <summary>
        /// Raised only after a fetch completes and its items are set, never on cancellation or
        /// error.
        /// </summary>
        public event EventHandler LoadCompleted
        {
            add
            {
                var comparand = loadCompletedHandlers;
                EventHandler snapshot;
                do
                {
                    snapshot = comparand;
                    EventHandler value2 = (EventHandler)Delegate.Combine(snapshot, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref loadCompletedHandlers, value2, snapshot);
                }
                while (comparand != snapshot);
            }
            remove
            {
                var comparand = loadCompletedHandlers;
                EventHandler snapshot;
                do
                {
                    snapshot = comparand;
                    EventHandler value2 = (EventHandler)Delegate.Remove(snapshot, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref loadCompletedHandlers, value2, snapshot);
                }
                while (comparand != snapshot);
            }
        }

        /// <summary>
        /// Receives the error text built in ReloadTasks.
        /// </summary>
        public event StringEventHandler ErrorOccurred
        {
            add
            {
                var comparand = errorOccurredHandlers;
                StringEventHandler snapshot;
                do
                {
                    snapshot = comparand;
                    StringEventHandler value2 = (StringEventHandler)Delegate.Combine(snapshot, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref errorOccurredHandlers, value2, snapshot);
                }
                while (comparand != snapshot);
            }
            remove
            {
                var comparand = errorOccurredHandlers;
                StringEventHandler snapshot;
                do
                {
                    snapshot = comparand;
                    StringEventHandler value2 = (StringEventHandler)Delegate.Remove(snapshot, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref errorOccurredHandlers, value2, snapshot);
                }
                while (comparand != snapshot);
            }
        }
    }
}
