/*
 * Lets the user pick the Tableau extract-refresh task for the command this view edits. On load or
 * on a refresh click, any earlier load is cancelled and the selector first shows just the current
 * or saved task. If a connection exists, the view then loads the server's task list asynchronously
 * and repopulates the selector, keeping that task preselected. Validation asks the selector
 * through ShowUI, collection records a changed task and apply writes the selection back. The field
 * _source ties each load to Cancel and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau;

namespace Views
{
    internal sealed partial class ExtractRefreshView : ViewBase
    {
        /// <summary>
        /// Token source of the newest load: Start replaces it, and Cancel and Dispose signal it.
        /// </summary>
        private CancellationTokenSource _source;

        public ExtractRefreshView()
        {
            InitializeComponent();
        }

        public TableauCommandRefresh GetCommand()
        {
            return (TableauCommandRefresh)CommandUntyped();
        }

        public override void OnLoaded()
        {
            RefershView();
        }

        public override void OnCollectValues(ChangeList e)
        {
            // A change is recorded only for a non-null selection that differs from the saved task.
            if (GetSelectedTask() != null && !GetSelectedTask().Equals(GetCommand().Task))
            {
                e.AddChange(GetCommand(), "DataFireTableau_objectName", GetCommand().Task, GetSelectedTask());
            }
        }

        public override void OnApplyValues()
        {
            GetCommand().Task = GetSelectedTask();
        }

        public override bool OnValidate()
        {
            if (!taskSelection.ShowUI("DataFireTableau_objectName", null))
            {
                return false;
            }

            return true;
        }

        public override void Dispose()
        {
            Cancel();
        }

        private void ShowMessageRowAsNeeded()
        {
            // The status row is shown only when there is message text; the owner is then notified.
            WpfUtil.SetVisibility(!String.IsNullOrEmpty(statusText.Text), new UIElement[] { statusText });
            Owner().NotifyChanged();
        }

        private void Start()
        {
            // A fresh source per load means cancelling an older load never affects this one.
            _source = new CancellationTokenSource();
            busyIndicator.Start();
            statusText.Text = string.Empty;
            ShowMessageRowAsNeeded();
        }

        private void End()
        {
            busyIndicator.End();
            ShowMessageRowAsNeeded();
        }

        private void Cancel()
        {
            // Null until the first load has started.
            if (_source != null)
                _source.Cancel();
        }

        public TableauTask GetSelectedTask()
        {
            return taskSelection.GetCurrentSelectedTask();
        }

        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            RefershView();
        }

        private void updateTasksComboBox()
        {
            // Until the server list arrives, the selector holds at most this one task, so the
            // current choice stays visible.
            TableauTask _selectedTask = GetSelectedTask();
            if (_selectedTask == null)
            {
                _selectedTask = GetCommand().Task;
            }
            if (_selectedTask != null && !String.IsNullOrEmpty(_selectedTask.Name))
            {
                taskSelection.SetCurrentSelectedTask(new List<TableauTask> { _selectedTask }, _selectedTask);
            }
            else
            {
                taskSelection.SetCurrentSelectedTask(new List<TableauTask> { }, null);
            }
        }

        /// <summary>
        /// Exceptions are handled inside, since an async void method has no caller to receive them.
        /// </summary>
        private async void RefershView()
        {
            Cancel();
            updateTasksComboBox();
            if (Connection() == null)
                return;

            CancellationTokenSource source = null;
            try
            {
                Start();
                // Keeps this run's source, because a newer load may replace _source during the
                // awaits.
                source = _source;
                TableauServerMetadataDriver driver = await TableauServerMetadataDriver.ResolveVersionAndCreateAsync(Connection(), source.Token);
                List<TableauTask> result = await driver.GetExtractRefreshTasksAsync(source.Token);
                // A load superseded after the last await stops here instead of overwriting the
                // newer list.
                source.Token.ThrowIfCancellationRequested();
                TableauTask selectedTask = null;
                // As in updateTasksComboBox, the user's current pick wins over the saved task.
                TableauTask commandTask = GetSelectedTask() ?? GetCommand().Task;
                // Without a named task nothing is preselected, even if the list has entries.
                if (commandTask != null && !String.IsNullOrEmpty(commandTask.Name))
                {
                    // SingleOrDefault throws if more than one loaded task equals that task;
                    // the general catch below turns that into the status message.
                    selectedTask = result.SingleOrDefault(IsCommandTask);
                }

                taskSelection.SetCurrentSelectedTask(result, selectedTask);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Server or lookup errors become the status message rather than escaping.
                statusText.Text = ex.Message;
            }
            finally
            {
                // Only the newest load, or one that failed before taking its source, stops the
                // busy indicator; a superseded run leaves it to the newer one.
                if (source == null || source == _source)
                    End();
            }
        }

        private bool IsCommandTask(TableauTask task)
        {
            return task.Equals(GetSelectedTask() ?? GetCommand().Task);
        }
    }
}
