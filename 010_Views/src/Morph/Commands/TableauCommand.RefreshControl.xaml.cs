using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Commands
{
    /// <summary>
    /// Logique d'interaction pour TableauCommand.xaml
    /// </summary>
    internal partial class TableauCommandRefreshControl : PropertiesControlBase
        , System.Windows.Markup.IComponentConnector
    {
        private CancellationTokenSource _cts;

        public TableauCommandRefreshControl(TableauCommandRefresh command)
            : base(command)
        {
            InitializeComponent();
        }

        public TableauCommandRefresh CastedCommand => (TableauCommandRefresh)GetCommand();

        #region Public

        public override void ShowProperties()
        {
            ShowTasks();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // No change is recorded when nothing is selected or the selection equals the stored
            // task.
            if ((Task != null) && !Task.Equals(CastedCommand.Task))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.Task), CastedCommand.Task, Task);
            }
        }

        public override void Apply()
        {
            // No validation requested
            this.CastedCommand.Task = Task ?? new TableauTask();
        }

        #endregion

        #region IDisposable members

        public override void Dispose()
        {
            // Disposing cancels any load still in progress so it does not keep running against a
            // closed panel.
            CancelAsyncOperation();
        }

        #endregion

        #region Event Handling

        private void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblServerMessage.Text), lblServerMessage);
            Container.Resize();
        }

        private void StartAsyncOperation()
        {
            // A new token source is created for each load, so cancelling only ever reaches the
            // most recent one.
            _cts = new CancellationTokenSource();
            btnRefresh.ActivateIcon();
            lblServerMessage.Text = string.Empty;
            SetVisibilityOfControls();
        }

        private void StopAsyncOperation()
        {
            btnRefresh.DeactivateIcon();
            SetVisibilityOfControls();
        }

        private void CancelAsyncOperation()
        {
            _cts?.Cancel();
        }

        public TableauTask Task => ctlTask.GetSelectedTask();

        private void btnRefresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowTasks();
        }

        /// <summary>
        /// Initiating the task before all the async stuff gone wrong in the refresh
        /// </summary>
        private void InitializeTaskControlBeforeAsyncOperation()
        {
            // The current selection wins over the stored task so a refresh keeps what the user
            // picked; a task without a name is treated as no task.
            TableauTask task = Task ?? CastedCommand.Task;
            if ((task != null) && (!string.IsNullOrEmpty(task.Name)))
            {
                // A Task has been specified
                ctlTask.SortTasks(new List<TableauTask>() { task }, task);
            }
            else
            {
                ctlTask.SortTasks(new List<TableauTask>(), null);
            }
        }

        /// <summary>
        /// Showing the tableau tasks
        /// </summary>
        private async void ShowTasks()
        {
            // Canceling the async operation if any
            CancelAsyncOperation();

            // Initializing the taskcontrol
            InitializeTaskControlBeforeAsyncOperation();

            if (DataConnector != null)
            {
                try
                {
                    StartAsyncOperation();

                    // Creating the server meta-data driver
                    using (var serverDriver = await Morph.DataDrivers.Tableau.TableauServerMetadataDriver.CreateAsync(
                        DataConnector, _cts.Token))
                    {
                        // Retrieving the data
                        var tasks = await serverDriver.GetExtractRefreshTasksAsync(_cts.Token);

                        // The list is rebuilt from the server result; an empty task means
                        // no preselection, so the current selection, or else the stored task,
                        // is only passed when it holds a value.
                        TableauTask selected = Task ?? CastedCommand.Task;
                        ctlTask.SortTasks(tasks, ((selected == null) || selected.IsEmpty)
                            ? null : selected);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Ignoring operation canceled, we know it happens
                }
                catch (Exception Exn)
                {
                    // Server errors are shown in the message label instead of being thrown, and
                    // the label becomes visible because its text is no longer empty.
                    lblServerMessage.ShowMessageInError(Exn, null, string.Empty);
                }
                finally
                {
                    // Runs after success, cancellation or error, so the refresh icon is always
                    // switched off and the message visibility updated.
                    StopAsyncOperation();
                }
            }
        }
        #endregion
    }
}
