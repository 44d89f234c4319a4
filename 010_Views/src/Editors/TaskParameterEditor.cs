using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.Controls;

namespace Editors
{
    /// <summary>
    /// This template contains the job parameters dialog
    /// </summary>
    internal sealed partial class TaskParameterEditor : UserControl, IDisposable
    {
        private ActionEditorControl host = null;

        /// <summary>
        /// Action to retrieve parameter descriptions from
        /// </summary>
        /// <value>(Optional) the Morph Server action that this dialog's parameters can be passed to</value>
        public MorphServerCommandAction Action { get; set; }

        /// <summary>
        /// Server connection to use to retrieve parameter descriptions
        /// </summary>
        private MorphSession session;

        /// <summary>
        /// Task whose parameter descriptions should be displayed (or null)
        /// </summary>
        private SpaceTask spaceTask;

        /// <summary>
        /// Whether parameters are allowed to be added, removed, and changed or not
        /// </summary>
        private bool canAddRemoveParams;

        /// <summary>
        /// Token to use for long-running server calls
        /// </summary>
        private CancellationTokenSource cancellation;

        /// <summary>
        /// Raised whenever the dialog receives significant changes
        /// </summary>
        private EventHandler changed;

        /// <summary>
        /// Raised when the parameter descriptions of a task were loaded
        /// </summary>
        public event EventHandler TaskLoaded;

        /// <summary>
        /// Raised whenever the dialog encounters a fatal error
        /// </summary>
        public event StringEventHandler ErrorRaised;

        /// <summary>
        /// This template contains the job parameters dialog
        /// </summary>
        public TaskParameterEditor()
        {
            this.InitializeComponent();

            // Name combo boxes and value controls can only be filled once their item containers
            // exist, so the setup waits for the generator status change and does not happen when
            // ItemsSource is assigned.
            this.ParametersList.ItemContainerGenerator.StatusChanged += new EventHandler(this.OnItemContainerStatusChanged);
            ((System.Collections.Specialized.INotifyCollectionChanged)this.ParametersList.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnItemsCollectionChanged);
        }

        /// <summary>
        /// This dialog's parent view model
        /// </summary>
        /// <value>the view model in which this dialog is contained</value>
        public ActionEditorControl GetHost()
        {
            return this.host;
        }

        /// <summary>
        /// This dialog's parent view model
        /// </summary>
        /// <param name="value">the view model in which this dialog is contained</param>
        public void SetHost(ActionEditorControl value)
        {
            this.host = value;
        }

        /// <summary>
        /// Subscribes a handler to significant changes of the dialog
        /// </summary>
        /// <param name="handler">the handler to subscribe</param>
        public void AddChanged(EventHandler handler)
        {
            this.changed += handler;
        }

        /// <summary>
        /// Unsubscribes a handler from significant changes of the dialog
        /// </summary>
        /// <param name="handler">the handler to unsubscribe</param>
        public void RemoveChanged(EventHandler handler)
        {
            this.changed -= handler;
        }

#region Event Handling

        private void OnParameterNameSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo_box = (MissableComboBox)sender;

            // Update the right overridden parameter control

            var parameter = (MorphServerTaskParameter)combo_box.Tag;
            var param_item_control = WpfUtil.FindItemControl<ParameterValueControl>(
                this.ParametersList,
                parameter,
                "PART_ParameterItemControl",
                true);

            if (param_item_control != null)
            {
                param_item_control.ChosenValue = combo_box.SelectedValue;
            }

            this.UpdateParameterNote(combo_box);
            this.OnChanged(EventArgs.Empty);
        }

        private void OnParameterValueChanged(object sender, EventArgs e)
        {
            this.OnChanged(EventArgs.Empty);
        }

        private void OnItemContainerStatusChanged(object sender, EventArgs e)
        {
            // The generator raises this for other states as well; only ContainersGenerated means
            // the template parts can be found.
            if (this.ParametersList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                foreach (var parameter_item in this.ParametersList.Items)
                {
                    var parameter = (MorphServerTaskParameter)parameter_item;

                    // Set the selectable parameter names
                    var param_item_control = WpfUtil.FindItemControl<MissableComboBox>(
                        this.ParametersList, parameter, "PART_ParameterName", true);

                    // If there are no param descriptions and the task is allowed to add params, then show the param as user-editable
                    if (this.spaceTask == null)
                    {
                        if (this.canAddRemoveParams)
                        {
                            param_item_control.SetItems((IEnumerable<string>)null, parameter.Name, false);
                        }
                        else
                        {
                            param_item_control.SetItems(new[] { parameter.Name }, parameter.Name, false);
                        }
                    }
                    else
                    {
                        param_item_control.SetItems(spaceTask.TaskParameters.Select(p => p.Name), parameter.Name, false);
                    }

                    var overridden_param = WpfUtil.FindItemControl<ParameterValueControl>(
                        this.ParametersList,
                        parameter,
                        "PART_ParameterItemControl",
                        true);
                    // The value control is reset and given the action's first input each time the
                    // containers are regenerated, so stale state from recycled containers does not
                    // carry over.
                    overridden_param.Reset();
                    overridden_param.SetInput(this.Action?.FirstInput);
                }
            }
        }

        private void OnItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only adding or removing items changes the count that UpdateAddButtonState compares;
            // other collection actions are ignored here.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add
                                             || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                this.UpdateAddButtonState();
                this.OnChanged(EventArgs.Empty);
            }
        }

        private void UpdateAddButtonState()
        {
            // Adding stays disabled until a task is loaded, and once the list holds as many
            // entries as the task has parameters. For example, a task with 3 parameters and 3 rows
            // disables it.
            this.AddParameterButton.IsEnabled = this.spaceTask != null && this.ParametersList.Items.Count < this.spaceTask.TaskParameters.Count;
        }

        private void OnAddParameterClick(object sender, RoutedEventArgs e)
        {
            // The new, empty parameter reaches the list through the collection's change
            // notification, which also triggers OnItemsCollectionChanged.
            this.GetParameters().Add(new MorphServerTaskParameter());
            this.GetHost()?.RefreshLayout();
        }

        private void OnRemoveParameterClick(object sender, RoutedEventArgs e)
        {
            ImageButton btn = (ImageButton)sender;
            this.GetParameters().Remove((MorphServerTaskParameter)btn.Tag);
            this.GetHost()?.RefreshLayout();
        }

        private void OnChanged(EventArgs e)
        {
            this.changed?.Invoke(this, e);
        }

        private void OnTaskLoaded(EventArgs e)
        {
            this.TaskLoaded?.Invoke(this, e);
        }

        private void OnError(StringEventArgs e)
        {
            this.ErrorRaised?.Invoke(this, e);
        }

        private void OnError(string message)
        {
            this.OnError(new StringEventArgs(message));
        }

#endregion

#region Methods

        /// <summary>
        /// Sets the data that this dialog will consume
        /// </summary>
        /// <param name="connection">server connection to use</param>
        public void SetServerContext(MorphSession connection)
        {
            this.session = connection;

            // A new connection cancels any load still running on the old one, so its result is
            // dropped through the OperationCanceledException path.
            if (this.cancellation != null)
            {
                this.cancellation.Cancel();
            }
        }

        /// <summary>
        /// Changes the dialog so it displays the parameter descriptions for the provided task
        /// </summary>
        /// <param name="task">task whose parameter descriptions should be displayed</param>
        public async Task LoadTaskAsync(MorphServerTask task)
        {
            // With no connected session or no task, descriptions are cleared and TaskLoaded is not
            // raised.
            if (session == null || !session.IsConnected() || MorphServerTask.IsNullOrEmpty(task))
            {
                this.spaceTask = null;
            }
            else
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    // A fresh token source is created for each load; SetServerContext and Dispose
                    // cancel only the latest one.
                    this.cancellation?.Cancel();
                    this.cancellation = new CancellationTokenSource();
                    this.spaceTask = await ((MorphServerApiClient)session.GetApiClient()).GetTaskAsync(session.GetApiSession(), task.Id, this.cancellation.Token);

                    Mouse.OverrideCursor = null;
                    this.OnTaskLoaded(EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                    Mouse.OverrideCursor = null;
                }
                catch (MorphApiNotFoundException)
                {
                    this.spaceTask = null;
                    Mouse.OverrideCursor = null;
                }
                catch (Exception ex)
                {
                    this.spaceTask = null;
                    Mouse.OverrideCursor = null;
                    this.OnError("Failed to fetch task parameters: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Replaces the parameters in this dialog with the ones of the loaded task and their default values
        /// </summary>
        public void ResetParameters()
        {
            var parameters = new MorphServerTaskParameterCollection();
            if (this.spaceTask != null)
            {
                foreach (var task_param in this.spaceTask.TaskParameters)
                {
                    // Each row starts with the task's own name and default value.
                    parameters.Add(new MorphServerTaskParameter(task_param.Name, task_param.Value));
                }
            }

            this.SetParameters(parameters, true);
        }

        /// <summary>
        /// Returns the parameters that were chosen in this dialog
        /// </summary>
        /// <returns>the parameters that were chosen in this dialog</returns>
        public MorphServerTaskParameterCollection GetParameters()
        {
            return (MorphServerTaskParameterCollection)this.ParametersList.ItemsSource;
        }

        /// <summary>
        /// Sets the parameters in this dialog to the provided ones
        /// </summary>
        /// <param name="parameters">parameters to display in this dialog</param>
        /// <param name="canAddRemoveNewParams">whether parameters are allowed to be added, removed, and changed or not</param>
        public void SetParameters(MorphServerTaskParameterCollection parameters, bool canAddRemoveNewParams)
        {
            this.canAddRemoveParams = canAddRemoveNewParams;
            // ItemsSource is set to null first so that assigning the same collection instance
            // again still regenerates the containers and raises the generator events.
            this.ParametersList.ItemsSource = null;
            this.ParametersList.ItemsSource = parameters;
            this.UpdateAddButtonState();

            this.GetHost()?.RefreshLayout();
        }

        /// <summary>
        /// Shows the note of the parameter chosen in the provided combo box
        /// </summary>
        private void UpdateParameterNote(MissableComboBox combo_box)
        {
            var parameter = (MorphServerTaskParameter)combo_box.Tag;
            var note_panel = WpfUtil.FindItemControl<NoteLinkPanel>(
                this.ParametersList,
                parameter,
                StringTable.Get(1647303840),
                true);

            // The note is cleared first so that a name with no description does not keep the note
            // of the previously chosen name.
            note_panel.Note = String.Empty;

            if (spaceTask != null)
            {
                // SingleOrDefault throws if the task has more than one parameter with the same
                // name.
                TaskParameterBase task_param = spaceTask.TaskParameters.SingleOrDefault(p => p.Name == parameter.Name);
                if (task_param != null)
                {
                    note_panel.Note = task_param.Note;
                }
            }

            WpfUtil.SetVisibility(!String.IsNullOrEmpty(note_panel.Note), new UIElement[] { note_panel });
            this.GetHost()?.RefreshLayout();
        }

        /// <summary>
        /// Returns <c>true</c> if the parameters in this job were filled in correctly in the dialog
        /// </summary>
        /// <returns><c>true</c> if the parameters in this job were filled in correctly in the dialog</returns>
        public bool ValidateParameters()
        {
            foreach (var parameter in this.GetParameters())
            {
                // Blank names are checked first; the first blank row gets focus and validation
                // stops there.
                if (String.IsNullOrWhiteSpace(parameter.Name))
                {
                    PointProximity.FocusItemControl(this.ParametersList, parameter, "PART_ParameterName");
                    MessageBoxService.ShowError("ErrorText_InvalidParameters", this);
                    return false;
                }
            }

            // The lookup finds the first parameter with a duplicated name so the validator can
            // point at its combo box.
            bool names_are_unique = SeparatorValidator.ValidateUnique(this.GetParameters().Names, name =>
            {
                var param = this.GetParameters().First(p => p.Name == name);
                return WpfUtil.FindItemControl<MissableComboBox>(this.ParametersList, param, "PART_ParameterName", false);
            }, StringTable.Get(1647259944), StringTable.Get(1647304050), null);

            if (!names_are_unique)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cancels any running server task
        /// </summary>
        public void Dispose()
        {
            if (this.cancellation != null)
            {
                this.cancellation.Cancel();
            }
        }

#endregion
    }
}
