using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau;

namespace Views
{
    /// <summary>
    /// Interaction logic for TableauExtractRefreshTaskUC.xaml
    /// </summary>
    internal sealed partial class TableauExtractRefreshTaskUC : RefreshPageBase
    {
        private CancellationTokenSource _cancellationSource;

        public TableauExtractRefreshTaskUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The underlying command being edited
        /// </summary>
        /// <returns></returns>
        public TableauCommandRefresh GetTableauCommandRefresh()
        {
            return (TableauCommandRefresh) this.GetCSharedCommand();
        }

        /// <summary>
        /// Update UI from underlying model values
        /// </summary>
        public override void FromModel()
        {
            LoadRefreshTasks();
        }

        /// <summary>
        /// Record a change of the selected Refresh Task.
        /// </summary>
        /// <param name="e"></param>
        public override void RecordChanges(PropertyChangeList e)
        {
            // A change is recorded only when a task is selected and it differs from the saved one;
            // an empty selection records nothing.
            if (GetRefreshTask() != null &&
                !GetRefreshTask().Equals(GetTableauCommandRefresh().Task)) {
                e.Changed(GetTableauCommandRefresh(),
                    ResourceStrings.Lookup(1419654918),
                    GetTableauCommandRefresh().Task,
                    GetRefreshTask());
            }
        }

        /// <summary>
        /// Save the selected Refresh Task into the model underneath.
        /// </summary>
        public override void ToModel()
        {
            GetTableauCommandRefresh().Task = GetRefreshTask();
        }

        /// <summary>
        /// Validate the data entered in the UI is valid
        /// </summary>
        /// <returns></returns>
        public override bool Validate()
        {
            if (!cb_tablRefreshTask.Validate(ResourceStrings.Lookup(1419654918), null))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Releases control
        /// </summary>
        public override void Dispose()
        {
            // Disposing cancels a pending load, which then exits through the cancellation path.
            StopAllTasks();
        }

        private void CloseTaskPane()
        {
            // The error panel is shown only when a message is set; clearing the message here hides
            // any error from the previous load.
            WpfUtil.SetVisibility(
                !string.IsNullOrEmpty(stpError.ErrorMessage),
                stpError);
            GetContainer().RefreshLayout();
        }

        private void OpenPleaseWaitPane()
        {
            // Each load gets a fresh token; StopAllTasks cancels only the latest one, which is the
            // one the running awaits were given.
            _cancellationSource = new CancellationTokenSource();
            panePleaseWait.Open();
            stpError.ErrorMessage = string.Empty;
            CloseTaskPane();
        }

        private void ClosePleaseWaitPane()
        {
            panePleaseWait.Close();
            CloseTaskPane();
        }

        /// <summary>
        /// Stop the inner thread
        /// </summary>
        private void StopAllTasks()
        {
            _cancellationSource?.Cancel();
        }

        /// <summary>
        /// The Refresh Task currently selected in the UI
        /// </summary>
        public TableauTask GetRefreshTask()
        {
            return this.cb_tablRefreshTask.GetRefreshTask();
        }

        /// <summary>
        /// Re-get the Refresh Tasks at the press of a Refresh button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdRefreshTasks_Click(object sender, RoutedEventArgs e)
        {
            LoadRefreshTasks();
        }

        /// <summary>
        /// Show only the current Refresh Task
        /// </summary>
        private void RefreshTasks()
        {
            var currentRefreshTask = GetRefreshTask();
            if (currentRefreshTask == null)
            {
                currentRefreshTask = GetTableauCommandRefresh().Task;
            }
            // A task without a name is treated as no selection and the list is left empty.
            if (currentRefreshTask != null &&
                !string.IsNullOrEmpty(currentRefreshTask.Name))
            {
                this.cb_tablRefreshTask.InsertSorted(
                    new List<TableauTask>() { currentRefreshTask },
                    currentRefreshTask);
            }
            else
            {
                this.cb_tablRefreshTask.InsertSorted(
                    new List<TableauTask>(),
                    null);
            }
        }

        /// <summary>
        /// Re-query the Refresh Tasks from the server
        /// </summary>
        private async void LoadRefreshTasks()
        {
            // Cancels any load still running before starting a new one, so repeated Refresh clicks
            // never let an older query fill the list after a newer one.
            StopAllTasks();
            // Before the server answers, the list holds only the current selection, or the
            // command's saved task when nothing is selected, so the choice stays visible and is
            // not lost if the load fails or there is no connection.
            RefreshTasks();
            if (GetConnection() == null)
            {
                return;
            }
            CancellationTokenSource cancellationSource = null;
            try
            {
                OpenPleaseWaitPane();
                cancellationSource = _cancellationSource;
                var driver = await TableauServerMetadataDriver.ResolveVersionAndCreateAsync(
                    GetConnection(), cancellationSource.Token);
                var refreshTasks = await driver.GetExtractRefreshTasksAsync(cancellationSource.Token);
                cancellationSource.Token.ThrowIfCancellationRequested();
                // The current selection, or else the command's saved task, is passed as the one
                // to select, so after the load an unsaved pick stays selected.
                this.cb_tablRefreshTask.InsertSorted(
                    refreshTasks,
                    GetRefreshTask() ?? GetTableauCommandRefresh().Task);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                stpError.ShowError(ex, null);
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the wait pane never stays
                // open, unless a newer load has started and still needs it.
                if (cancellationSource == null || cancellationSource == _cancellationSource)
                    ClosePleaseWaitPane();
            }
        }
    }
}
