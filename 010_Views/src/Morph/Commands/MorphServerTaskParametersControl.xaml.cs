/*
 * Edits the list of parameters passed to a server task: a WPF user control binds a
 * MorphServerTaskParameterCollection to an items control and fills each row's name combo box,
 * value control and note. It keeps a pooled session and a task description fetched from the
 * server. SetServerSession stores the session, GetServerApiTask loads the task asynchronously, and
 * InitializeTaskParameters copies that task's parameters into a fresh collection shown through
 * SetTaskParameters. Adding or removing rows and choosing names raise PropertyChanged, and
 * Validate rejects blank or repeated names.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CharInput;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.Actions;
using Morph.Controls;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Exceptions;

namespace Morph.Commands
{
    internal partial class MorphServerTaskParametersControl : UserControl, IDisposable
    {
        /// <summary>
        /// Set only by SetServerSession; when it is null or disconnected, GetServerApiTask clears
        /// _task without calling the server.
        /// </summary>
        private IPooledSession _session;
        /// <summary>
        /// Task description from the server; null disables Add, leaves notes empty and limits each
        /// name list to the row's own name or nothing.
        /// </summary>
        private Server.Sdk.Model.SpaceTask _task;
        /// <summary>
        /// One source per fetch; a new fetch, a session change or Dispose cancels it, so an
        /// outdated await ends in OperationCanceledException.
        /// </summary>
        private CancellationTokenSource _cts;

        public MorphServerTaskParametersControl()
        {
            InitializeComponent();

            // Row controls exist only after the generator reports ContainersGenerated, so the
            // combo boxes are filled from that event rather than when ItemsSource is set.
            ctlParameters.ItemContainerGenerator.StatusChanged += ctlParameters_ItemContainerGenerator_StatusChanged;
            ((INotifyCollectionChanged)ctlParameters.Items).CollectionChanged += ctlParameters_CollectionChanged;
        }

        public ActionContainer Container { get; set; }
        public MorphServerCommandAction Action { get; set; }
        public MetaDataset MetaDataset { get; set; }

        /// <summary>
        /// Null until SetTaskParameters has assigned a collection.
        /// </summary>
        public MorphServerTaskParameterCollection TaskParameters => (MorphServerTaskParameterCollection)ctlParameters.ItemsSource;

        public event EventHandler PropertyChanged;

        public event EventHandler ShowParametersSuccess;
        public event StringEventHandler ShowParametersError;

        private void cboName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cboName = (ParameterNameComboBox)sender;
            // Each name combo box carries its row's parameter in Tag, which is used to find the
            // other controls of the same row.
            var par = (MorphServerTaskParameter)cboName.Tag;

            var valueControl = ctlParameters.FindItemControl<ParameterValueControl>(par);
            if (valueControl != null)
                valueControl.PresentedValue = cboName.SelectedValue;

            ShowNote(cboName);
            OnPropertyChanged(EventArgs.Empty);
        }

        private void ctlValue_ValueOrTypeChanged(object sender, EventArgs e)
            => OnPropertyChanged(EventArgs.Empty);

        private void ctlParameters_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ctlParameters.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                foreach (MorphServerTaskParameter par in ctlParameters.Items)
                {
                    var cboName = ctlParameters.FindItemControl<ParameterNameComboBox>(par);

                    // Without a task, a disconnected session gets an empty list, and otherwise
                    // only the current name is offered; with a task, every server parameter name
                    // is offered.
                    if (_task == null)
                    {
                        if (_session != null && !_session.IsConnected)
                            cboName.SetItemsSource(null, par.Name, false);
                        else
                            cboName.SetItemsSource(new[] { par.Name }, par.Name, false);
                    }
                    else
                        cboName.SetItemsSource(_task.TaskParameters.Select(d => d.Name), par.Name, false);

                    var valueControl = ctlParameters.FindItemControl<ParameterValueControl>(par);
                    valueControl.UpdateComboBoxDataSource();
                    // Action may be null, in which case null is passed.
                    valueControl.SetMetadataSetFields(Action?.FirstInput);
                }
            }
        }

        private void ctlParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove change the row count that the Add button depends on; a Reset
            // from replacing ItemsSource is covered by SetTaskParameters itself.
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Remove)
            {
                SetAvailabilityOfControls();
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        private void SetAvailabilityOfControls()
        {
            // For example, with 3 server parameters and 2 rows, Add is enabled, and with 3 rows it
            // is disabled.
            btnAdd.IsEnabled = (_task != null && ctlParameters.Items.Count < _task.TaskParameters.Count);
        }

        // Additional methods

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new row has no name, so Validate fails until one is chosen.
            TaskParameters.Add(new MorphServerTaskParameter());
            Container?.Resize();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var ctlRemove = (ImageButton)sender;

            TaskParameters.Remove((MorphServerTaskParameter)ctlRemove.Tag);
            Container?.Resize();
        }

        // Public methods

        public void SetServerSession(IPooledSession session)
        {
            _session = session;
            // Cancelling makes a pending GetServerApiTask end through OperationCanceledException,
            // which leaves _task as it was and resets the wait cursor.
            _cts?.Cancel();
        }

        public async Task GetServerApiTask(MorphServerTask task)
        {
            // No fetch is made in this case, and neither event is raised.
            if (_session == null || !_session.IsConnected || MorphServerTask.IsNullOrEmpty(task))
                _task = null;
            else
            {
                try
                {
                    // The wait cursor is reset in every branch below.
                    Mouse.OverrideCursor = Cursors.Wait;
                    var taskId = task.GetTaskId(Global.Module.Parameters, MetaDataset);
                    // Cancelling the earlier fetch ensures that only the latest request can assign
                    // _task.
                    _cts?.Cancel();
                    _cts = new CancellationTokenSource();
                    _task = await ((MorphServerApiClient)_session.ApiClient).GetTaskAsync(_session.Session, taskId, _cts.Token);
                    Mouse.OverrideCursor = null;

                    OnShowParametersSuccess(EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation keeps the previous _task and raises no event.
                    Mouse.OverrideCursor = null;
                }
                catch (MorphApiNotFoundException)
                {
                    // A task the server does not find clears _task silently, with no error event.
                    _task = null;
                    Mouse.OverrideCursor = null;
                }
                catch (Exception ex)
                {
                    _task = null;
                    Mouse.OverrideCursor = null;
                    // Any other failure clears _task and reports the message through
                    // ShowParametersError.
                    OnShowParametersError("Fail to get task: " + ex.Message);
                }
            }
        }

        public void InitializeTaskParameters()
        {
            // Only name and value are copied into new objects, so editing rows does not alter
            // _task; with no task, the list is empty.
            var pars = new MorphServerTaskParameterCollection();
            if (_task != null)
            {
                foreach (var par in _task.TaskParameters)
                {
                    pars.Add(new MorphServerTaskParameter(par.Name, par.Value));                    
                }
            }
            SetTaskParameters(pars);
        }

        private Control GetFirstParameterNameComboBox(string parameterName)
        {
            // Called from Validate with names taken from this collection, so First finds a match.
            var par = TaskParameters.First(d => d.Name == parameterName);
            return ctlParameters.FindItemControl<ParameterNameComboBox>(par);
        }

        private void ShowNote(ParameterNameComboBox cboName)
        {
            var par = (MorphServerTaskParameter)cboName.Tag;
            var txtNote = ctlParameters.FindItemControl<ParameterNoteBlock>(par);

            // Cleared first, so a name the server does not list leaves an empty, hidden note.
            txtNote.Note = string.Empty;
            if (_task != null)
            {
                var source = _task.TaskParameters.SingleOrDefault(d => d.Name == par.Name);
                if (source != null)
                {
                    txtNote.Note = source.Note;
                }
            }

            WpfUtil.SetVisibility(!String.IsNullOrEmpty(txtNote.Note), txtNote);
            // Showing or hiding the note changes the row height, so the host is resized.
            Container?.Resize();
        }

        public bool Validate()
        {
            foreach (var par in TaskParameters)
            {
                // Stops at the first blank name, bringing its item into view before the message.
                if (String.IsNullOrWhiteSpace(par.Name))
                {
                    ctlParameters.EnsureSelectedTabItem(par);
                    MessageHelper.Error("Please fill in all the parameters.", this);
                    return false;
                }
            }

            // Duplicates are checked by Names.Validate, given the message format and a lookup from
            // a name to its first row's name combo box.
            if (!TaskParameters.Names.Validate(GetFirstParameterNameComboBox, "More than one parameter named {0} by the same name.", "Name"))
                return false;

            return true;
        }

        public void Dispose()
        {
            // Cancels a pending fetch so that it cannot update a discarded control.
            _cts?.Cancel();
        }

        protected virtual void OnPropertyChanged(EventArgs e)
            => PropertyChanged?.Invoke(this, e);

        public void SetTaskParameters(MorphServerTaskParameterCollection taskParameters)
        {
            // Clearing first forces a rebind even when the same collection instance is passed
            // again.
            ctlParameters.ItemsSource = null;
            ctlParameters.ItemsSource = taskParameters;

            SetAvailabilityOfControls();
            Container?.Resize();
        }

        protected virtual void OnShowParametersSuccess(EventArgs e)
            => ShowParametersSuccess?.Invoke(this, e);

        protected virtual void OnShowParametersError(StringEventArgs e)
            => ShowParametersError?.Invoke(this, e);

        /// <summary>
        /// Wraps the text in StringEventArgs for the event.
        /// </summary>
        protected virtual void OnShowParametersError(string error)
            => OnShowParametersError(new StringEventArgs(error));
    }
}
