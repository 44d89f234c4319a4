namespace Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Catalog;
    using Morph.CSContracts.Catalog.Results;
    using Morph.CSContracts.DataConnectors;
    using Morph.DataDrivers.MorphServer;
    using Morph.Server.Sdk.Client;
    using Morph.Server.Sdk.Model;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    internal sealed partial class ServerTaskEditor : System.Windows.Controls.UserControl
    {
        private IServerConnection connection;

        private CancellationTokenSource cancellation;

        private bool editorVisible;

        private MetaDataset dataset;

        private MorphServerTask task;

        private bool isLoadingFromTask;

        public ServerTaskEditor()
        {
            this.InitializeComponent();
        }

        public event System.EventHandler RefreshRequested;

        public event System.EventHandler ConfigurationChanged;

        public event System.EventHandler ReadyChanged;

        public event Morph.CSContracts.StringEventHandler ErrorOccurred;

        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.CancelLoading();
        }

        private void OnTaskSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Each selection handler acts only for its own task type, so changes in hidden boxes
            // do not alter the task.
            if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.CreateOrUpdateServerTask)
            {
                this.UpdateTaskFromControls();
                this.RaiseConfigurationChanged();
            }
        }

        private void OnParameterSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.ParameterSetting)
            {
                this.UpdateTaskFromControls();
                this.RaiseConfigurationChanged();
            }
        }

        private void OnColumnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.ColumnSetting)
            {
                this.UpdateTaskFromControls();
                this.RaiseConfigurationChanged();
            }
        }

        private void OnRefreshClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The load runs in the background; RefreshRequested is raised at once, without waiting
            // for the list to arrive.
            this.LoadTasksAsync();
            this.RaiseRefreshRequested(System.EventArgs.Empty);
        }

        private void UpdateTaskFromControls()
        {
            // The type is written first because the branches below copy only the field that
            // belongs to the current type; fields of the other types keep their old values.
            this.task.Type = this.GetTaskType();
            if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.CreateOrUpdateServerTask)
            {
                Morph.CSContracts.Actions.MorphServerTask selected = this.taskBox.GetSelectedObject() as Morph.CSContracts.Actions.MorphServerTask;
                if (selected != null)
                {
                    this.task.Id = selected.Id;
                    this.task.Name = selected.Name;
                    this.task.Note = selected.Note;
                }
                else
                {
                    this.task.Id = System.Guid.Empty;
                    this.task.Name = string.Empty;
                    this.task.Note = string.Empty;
                }

                return;
            }

            else
            {
                if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.ParameterSetting)
                {
                    this.task.ParameterName = this.GetParameterName();
                    return;
                }
            }

            if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.ColumnSetting)
            {
                this.task.ColumnName = this.GetColumnName();
            }
        }

        private void OnTaskTypeChanged(object sender, System.EventArgs e)
        {
            if (this.isLoadingFromTask)
            {
                return;
            }
            // Order matters: the task must carry the new type before LoadForTaskType, because
            // LoadTasksAsync checks task.Type rather than the selector.
            this.UpdateTaskFromControls();
            this.LoadForTaskType();
            this.RaiseConfigurationChanged();
        }

        private void UpdateControlsFromTask()
        {
            if (this.task == null)
            {
                return;
            }

            // The type is set before loading columns and the parameter, so LoadForTaskType and
            // UpdateVisibility below see the task's own type.
            this.isLoadingFromTask = true;
            this.SetTaskType(this.task.Type);
            this.isLoadingFromTask = false;
            this.LoadColumnNames();
            this.SetParameterName(this.task.ParameterName);
            this.LoadForTaskType();
            this.UpdateVisibility();
        }

        private void LoadForTaskType()
        {
            if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.CreateOrUpdateServerTask)
            {
                this.LoadTasksAsync();
            }

            else
            {
                // A column setting is accepted only on a calculated dataset; when no dataset is
                // set, ready is raised instead of an error.
                if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.ColumnSetting && this.dataset != null && !Morph.CSContracts.MetaDataset.IsCalculated(this.dataset))
                {
                    this.RaiseErrorOccurred(StringTable.ResolveString(548643831));
                }

                else
                {
                    this.RaiseReadyChanged(System.EventArgs.Empty);
                }
            }

            this.UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.CreateOrUpdateServerTask, new System.Windows.UIElement[] { this.taskBox, this.refreshButton });
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.ParameterSetting, new System.Windows.UIElement[] { this.parameterBox });
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.ColumnSetting, new System.Windows.UIElement[] { this.columnBox });
        }

        public void FocusEditor()
        {
            if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.CreateOrUpdateServerTask)
            {
                this.taskBox.Focus();
                return;
            }

            else
            {
                if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.ParameterSetting)
                {
                    this.parameterBox.Focus();
                    return;
                }
            }

            if (this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.ColumnSetting)
            {
                this.columnBox.Focus();
            }
        }

        /// <summary>
        /// Async void: callers cannot await this, and it returns at once when the task is null or
        /// of a different type. Exceptions other than cancellation are reported through
        /// ErrorOccurred instead of being thrown.
        /// </summary>
        public async void LoadTasksAsync()
        {
            if (this.task == null || this.task.Type != Morph.CSContracts.MorphServerTaskType.CreateOrUpdateServerTask)
            {
                return;
            }

            // The task box handler is detached while items are reloaded so that filling the list
            // does not fire OnTaskSelectionChanged and overwrite the task with a transient
            // selection; it is reattached only at the end, after the finally block, by the most
            // recent load only.
            this.taskBox.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.OnTaskSelectionChanged);
            this.cancellation?.Cancel();
            CancellationTokenSource loadCancellation = this.cancellation = new CancellationTokenSource();
            // Captured before the await so the placeholder list reflects the connection state at
            // entry; a dead connection shows the stored task as a missing item rather than as a
            // live entry.
            bool connectionLost = this.connection != null && !this.connection.IsAlive;
            if (Morph.CSContracts.Actions.MorphServerTask.IsNullOrEmpty(this.task))
            {
                this.taskBox.ClearSelection();
            }
            else if (connectionLost)
            {
                // With the connection lost, the list is empty but the stored task is still passed
                // as the selection, so the user keeps seeing the saved choice instead of a blank
                // box.
                this.taskBox.LoadItemsFromObjects(new System.Collections.Generic.List<Morph.CSContracts.Actions.MorphServerTask>(), this.task, new Morph.CSContracts.Actions.MorphServerTaskComparer());
            }
            else
            {
                // The stored task is shown as the only item until the server list arrives, so the
                // box is never empty during the load.
                this.taskBox.LoadItemsFromObjects(new System.Collections.Generic.List<Morph.CSContracts.Actions.MorphServerTask>() { this.task }, this.task, new Morph.CSContracts.Actions.MorphServerTaskComparer());
            }

            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                this.refreshButton.ActivateIcon();
                // A new source is created on every load, which cancels the earlier one, and
                // SetConnection and CancelLoading cancel only the most recent one.

                if (this.connection == null)
                {
                    // The connection is fetched only when none is set; a connection that exists
                    // but is not alive is reused as is, and nothing is loaded from it.
                    IServerConnection newConnection = await ServerConnector.GetConnectionAsync(loadCancellation.Token);
                    this.connection = newConnection;
                }

                if (this.connection?.IsAlive == true)
                {
                    Morph.Server.Sdk.Model.SpaceTasksList tasksList = await ((IMorphServerApiClient)this.connection.ApiClient).GetTasksListAsync(this.connection.ApiSession, this.connection.SpaceName, cancellationToken: loadCancellation.Token);
                    loadCancellation.Token.ThrowIfCancellationRequested();
                    System.Collections.Generic.List<Morph.CSContracts.Actions.MorphServerTask> tasks = new System.Collections.Generic.List<Morph.CSContracts.Actions.MorphServerTask>();
                    foreach (Morph.Server.Sdk.Model.SpaceTasksListItem item in tasksList.Items)
                    {
                        Morph.CSContracts.Actions.MorphServerTask serverTask = new Morph.CSContracts.Actions.MorphServerTask(item.Id, item.TaskName, item.Note);
                        tasks.Add(serverTask);
                    }

                    // An empty stored task is passed as null so that no placeholder item is
                    // selected in the freshly loaded list.
                    this.taskBox.LoadItemsFromObjects(tasks, Morph.CSContracts.Actions.MorphServerTask.IsNullOrEmpty(this.task) ? null : this.task, new Morph.CSContracts.Actions.MorphServerTaskComparer());
                    this.RaiseReadyChanged(System.EventArgs.Empty);
                }
            }

            catch (System.OperationCanceledException) { }
            catch (System.Exception ex) {
                this.RaiseErrorOccurred(StringTable.ResolveString(548645929) + ex.Message);
            }

            finally {
                this.refreshButton.DeactivateIcon();
                System.Windows.Input.Mouse.OverrideCursor = (System.Windows.Input.Cursor)null;
            }

            if (loadCancellation == this.cancellation)
            {
                this.taskBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnTaskSelectionChanged);
            }
        }

        /// <summary>
        /// Setting a connection cancels any running load, since its results would come from the
        /// previous connection.
        /// </summary>
        public void SetConnection(IServerConnection connection)
        {
            this.connection = connection;
            this.cancellation?.Cancel();
        }

        public void CancelLoading()
        {
            this.cancellation?.Cancel();
        }

        public Morph.CSContracts.MorphServerTaskType GetTaskType()
        {
            // The selector's option index is cast straight to the enum, so option order must match
            // the MorphServerTaskType values.
            return (Morph.CSContracts.MorphServerTaskType)(this.taskTypeSelector.SelectedOptionIndex);
        }

        public void SetTaskType(Morph.CSContracts.MorphServerTaskType taskType)
        {
            this.taskTypeSelector.SelectedOptionIndex = (int)taskType;
        }

        private void LoadColumnNames()
        {
            if (this.task != null && this.dataset != null)
            {
                this.columnBox.LoadItemsFromStrings(Morph.CSContracts.MetaDataset.GetKnownColumnNames(this.dataset, this.task.ColumnName), this.task.ColumnName, false);
            }
        }

        private string GetParameterName()
        {
            return this.parameterBox.SelectedValue;
        }

        private void SetParameterName(string parameterName)
        {
            this.parameterBox.Initialize(parameterName);
        }

        private string GetColumnName()
        {
            return this.columnBox.SelectedValue;
        }

        public bool GetEditorVisible()
        {
            return this.editorVisible;
        }

        public void SetEditorVisible(bool visible)
        {
            this.editorVisible = visible;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.editorVisible, new System.Windows.UIElement[] { this.taskTypeSelector });
        }

        public MetaDataset GetDataset()
        {
            return this.dataset;
        }

        /// <summary>
        /// Reapplies the column check of LoadForTaskType for the new dataset, so ready or error is
        /// raised only for a column-setting task.
        /// </summary>
        public void SetDataset(MetaDataset dataset)
        {
            this.dataset = dataset;
            this.LoadColumnNames();
            if (this.task != null && this.GetTaskType() == Morph.CSContracts.MorphServerTaskType.ColumnSetting)
            {
                if (this.dataset != null && !Morph.CSContracts.MetaDataset.IsCalculated(this.dataset))
                {
                    this.RaiseErrorOccurred(StringTable.ResolveString(548643831));
                }

                else
                {
                    this.RaiseReadyChanged(System.EventArgs.Empty);
                }
            }
        }

        public MorphServerTask GetTask()
        {
            return this.task;
        }

        public void SetTask(MorphServerTask task)
        {
            // Reference check only: passing the same instance does not refresh the controls, even
            // if its fields have changed.
            if (this.task == task)
            {
                return;
            }

            this.task = task;
            this.UpdateControlsFromTask();
        }

        protected void RaiseRefreshRequested(System.EventArgs e)
        {
            this.RefreshRequested?.Invoke(this, e);
        }

        protected void RaiseConfigurationChanged(System.EventArgs e)
        {
            this.ConfigurationChanged?.Invoke(this, e);
        }

        protected void RaiseConfigurationChanged()
        {
            this.RaiseConfigurationChanged(System.EventArgs.Empty);
        }

        protected void RaiseReadyChanged(System.EventArgs e)
        {
            this.ReadyChanged?.Invoke(this, e);
        }

        protected void RaiseErrorOccurred(Morph.CSContracts.StringEventArgs e)
        {
            this.ErrorOccurred?.Invoke(this, e);
        }

        protected void RaiseErrorOccurred(string message)
        {
            this.RaiseErrorOccurred(new Morph.CSContracts.StringEventArgs(message));
        }
    }
}
