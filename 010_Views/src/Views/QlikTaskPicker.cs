/*
 * Lets the user pick a Qlik task from a list filled through a data connector, with a refresh
 * button beside it that reloads the list. LoadTasks first shows the current selection or a
 * preselected entry. If DataConnector is set, it then fetches all tasks asynchronously and refills
 * the list with that selection kept, raising LoadCompleted, or raises LoadFailed with a wrapped
 * exception. A selection the user makes updates the stored task and notifies the handlers added
 * through AddChangedHandler. Unloading the control calls Dispose, which cancels the latest pending
 * fetch through the shared cancellation source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Wpf.Common.Utils;
using Morph.DataDrivers.Qlik;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;

namespace Views
{
    internal sealed class QlikTaskPicker : UserControl, IDisposable
    {
        private readonly QlikTaskList qlikTaskPickerBox;
        private readonly IconImageButton refreshButton;
        /// <summary>
        /// Stays null until a fetch starts, and each fetch replaces it, so Dispose can cancel only
        /// the most recent load.
        /// </summary>
        private CancellationTokenSource taskLoaderStop;
        /// <summary>
        /// The task last stored; LoadTasks uses it to decide what stays selected after a refill.
        /// </summary>
        private QlikTask selectedQlikTask;
        private QlikServerDataConnector dataConnector;

        /// <summary>
        /// Delegate lists behind the changed, LoadCompleted and LoadFailed notifications, replaced
        /// atomically by the add and remove code below.
        /// </summary>
        private EventHandler taskSelectionChanged;
        private EventHandler tasksReloaded;
        private ErrorOccurredHandler taskLoadError;

        public QlikTaskPicker()
        {
            var grid = new Grid();
            // The star column gives the list all spare width; the auto column fits the refresh
            // button.
            WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);

            qlikTaskPickerBox = new QlikTaskList { Height = 24 };
            qlikTaskPickerBox.SelectedItemChanged += QlikTaskPickerBoxSelectionChanged;
            WpfUtil.AddToGrid(qlikTaskPickerBox, grid, 0, 0, 1, 1);

            // Not focusable, so clicking refresh leaves keyboard focus where it was.
            refreshButton = new IconImageButton { Focusable = false };
            refreshButton.Click += QlikTaskPickerRefreshButtonClick;
            WpfUtil.AddToGrid(refreshButton, grid, 1, 0, 1, 1);
            Content = grid;

            // Unloading requests cancellation of a load still in progress.
            Unloaded += QlikTaskPickerControlUnloaded;
        }

        public QlikTask GetSelectedTask()
        {
            return selectedQlikTask;
        }

        public void SetSelectedTask(QlikTask value)
        {
            // Only stores the task; the list shows it on the next LoadTasks call.
            selectedQlikTask = value;
        }

        public QlikServerDataConnector DataConnector
        {
            get { return dataConnector; }
            set { dataConnector = value; }
        }

        public void Dispose()
        {
            // Null when no fetch has started; a second Cancel on an already cancelled source has
            // no further effect.
            if (taskLoaderStop != null) 
                taskLoaderStop.Cancel();
        }

        private void QlikTaskPickerControlUnloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        private void QlikTaskPickerRefreshButtonClick(object sender, RoutedEventArgs e)
        {
            LoadTasks();
        }

        private void QlikTaskPickerBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the user's choice and notifies changed handlers; refills in LoadTasks run
            // with this handler detached, so they notify nobody.
            SetSelectedTask(qlikTaskPickerBox.SelectedQlikTask());
            OnChanged();
        }

        public void ClearSelection()
        {
            // Empties the list's items and leaves the stored selected task unchanged.
            qlikTaskPickerBox.ClearItems();
        }
        public async void LoadTasks()
        {
            // Detached for the whole method so preselection and refills are not taken for user
            // choices; every exit path attaches it again.
            qlikTaskPickerBox.SelectedItemChanged -= QlikTaskPickerBoxSelectionChanged;
            // With no current task the list preselects an entry; otherwise it shows just that
            // task, so the task is visible while the full list loads.
            if (QlikTask.IsNullOrEmpty(GetSelectedTask()))
            {
                qlikTaskPickerBox.PreselectItem();
            }
            else
            {
                qlikTaskPickerBox.RefillItems(new List<QlikTask> { GetSelectedTask() }, GetSelectedTask());
            }

            // Without a connector nothing can be fetched, so the method stops here after attaching
            // the handler again.
            if (DataConnector == null)
            {
                qlikTaskPickerBox.SelectedItemChanged += QlikTaskPickerBoxSelectionChanged;
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                refreshButton.ActivateIcon();
                // Each fetch gets a new source, so Dispose and Unloaded cancel this fetch rather
                // than an earlier one.
                taskLoaderStop = new CancellationTokenSource();
                var allTasks = await QlikSenseCommandDriver.Create(DataConnector)
                    .GetAllTasksAsync(taskLoaderStop.Token);

                // Keeps the current task selected if there is one; passing null selects nothing.
                qlikTaskPickerBox.RefillItems(allTasks, QlikTask.IsNullOrEmpty(GetSelectedTask())
                    ? null : GetSelectedTask());
                refreshButton.DeactivateIcon();
                Mouse.OverrideCursor = null;
                // LoadCompleted is raised only after a successful fetch, not after a cancellation
                // or an error.
                OnTasksReloaded(EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // The message is prefixed and the failure itself is kept as the inner exception.
                OnLoadFailed(new Exception("Unable to load Qlik tasks: " + ex.Message, ex));
            }
            finally
            {
                // Runs after success, cancellation or error, so the busy icon and the wait cursor
                // are always turned off.
                refreshButton.DeactivateIcon();
                Mouse.OverrideCursor = null;
            }
            // Both catch blocks swallow their exception, so this is reached after every fetch
            // attempt.
            qlikTaskPickerBox.SelectedItemChanged += QlikTaskPickerBoxSelectionChanged;
        }

        public void AddChangedHandler(EventHandler value)
        {
            // Lock-free add: reads the current list, builds the combined list and stores it only
            // if the field still holds what was read; otherwise CompareExchange returns the newer
            // list and the loop retries with it.
            EventHandler handler = taskSelectionChanged;
            EventHandler comparand;
            do
            {
                comparand = handler;
                var newValue = (EventHandler)Delegate.Combine(comparand, value);
                handler = System.Threading.Interlocked.CompareExchange(ref taskSelectionChanged, newValue, comparand);
            }
            while (handler != comparand);
        }

        public void RemoveChangedHandler(EventHandler value)
        {
            EventHandler handler = taskSelectionChanged;
            EventHandler comparand;
            do
            {
                comparand = handler;
                // Removing a handler that is not subscribed leaves the list unchanged; removing
                // the last one leaves the field null.
                var newValue = (EventHandler)Delegate.Remove(comparand, value);
                handler = System.Threading.Interlocked.CompareExchange(ref taskSelectionChanged, newValue, comparand);
            }
            while (handler != comparand);
        }

        /// <summary>
        /// Same compare-and-swap loop as the changed handlers, here for the reload notification.
        /// </summary>
        public event EventHandler LoadCompleted
        {
            add
            {
                EventHandler handler = tasksReloaded;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    var newValue = (EventHandler)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref tasksReloaded, newValue, comparand);
                }
                while (handler != comparand);
            }

            remove
            {
                EventHandler handler = tasksReloaded;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    var newValue = (EventHandler)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref tasksReloaded, newValue, comparand);
                }
                while (handler != comparand);
            }
        }

        /// <summary>
        /// Same compare-and-swap loop for the failure notification; subscribers receive the
        /// exception inside ExceptionEventArgs.
        /// </summary>
        public event ErrorOccurredHandler LoadFailed
        {
            add
            {
                ErrorOccurredHandler handler = taskLoadError;
                ErrorOccurredHandler comparand;
                do
                {
                    comparand = handler;
                    var newValue = (ErrorOccurredHandler)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref taskLoadError, newValue, comparand);
                }
                while (handler != comparand);
            }

            remove
            {
                ErrorOccurredHandler handler = taskLoadError;
                ErrorOccurredHandler comparand;
                do
                {
                    comparand = handler;
                    var newValue = (ErrorOccurredHandler)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref taskLoadError, newValue, comparand);
                }
                while (handler != comparand);
            }
        }

        protected void OnChanged(EventArgs e)
        {
            // The field is read once, so a removal on another thread cannot null it between the
            // check and the call; with no handlers nothing runs.
            taskSelectionChanged?.Invoke(this, e);
        }

        protected void OnChanged()
        {
            OnChanged(EventArgs.Empty);
        }

        protected void OnTasksReloaded(EventArgs e)
        {
            tasksReloaded?.Invoke(this, e);
        }

        protected void OnLoadFailed(ExceptionEventArgs e)
        {
            taskLoadError?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the exception in event args before raising LoadFailed.
        /// </summary>
        protected void OnLoadFailed(Exception exc)
        {
            OnLoadFailed(new ExceptionEventArgs(exc));
        }
    }
}
