/*
 * Edits a bound list of name and value parameters, offering names from a task fetched from a
 * server. Callers set a host and a server first. LoadTaskAsync then fetches the task, cancelling
 * any earlier fetch through a shared token source. LoadFromTask or SetParameters fill the list.
 * Once the list has built its rows, each row's name combo gets its choices. Name and value edits,
 * added or removed rows, and changed notes raise the changed event or notify the host, and
 * Validate checks every row's name before anything else.
 */
namespace Views
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using Morph.Controls;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Util;
    using Morph.Server.Sdk.Exceptions;
    using Morph.Server.Sdk.Model;

    /// <summary>
    /// Interaction logic for TaskParametersControl.xaml
    /// </summary>
    internal sealed partial class TaskParametersControl : UserControl, IDisposable
    {
        /// <summary>
        /// Host to notify on edits; callers reach it through ?. because it may be unset.
        /// </summary>
        private CommandExecutionContext _mHost;
        private ConnectionHelper _mServer;
        /// <summary>
        /// Task stored by LoadTaskAsync; null when no fetch was made or the fetch failed. While it
        /// is null, the add button stays disabled and no note is shown.
        /// </summary>
        private SpaceTask _mTask;
        /// <summary>
        /// Set by SetParameters; only consulted when no task is loaded, to choose between no choice
        /// list and a list holding just the row's own name.
        /// </summary>
        private bool _mIsGeneric;
        /// <summary>
        /// Shared by LoadTaskAsync, SetServer and Dispose so that any of them can cancel a fetch
        /// still in flight.
        /// </summary>
        private CancellationTokenSource _mCancellationTokenSource;
        /// <summary>
        /// Backing delegates for the changed, task-selected and message events, each updated by a
        /// compare-exchange loop.
        /// </summary>
        private EventHandler _mParametersChanged;
        private EventHandler _mTaskSelected;
        private SelectionChangedHandler _mOnParameterError;
        
        public TaskParametersControl()
        {
            this.InitializeComponent();
            // WPF builds row containers asynchronously, so row controls can only be found once the
            // generator reports ContainersGenerated; this runs again on every rebuild, such as
            // after SetParameters swaps the source.
            this.parameterList.ItemContainerGenerator.StatusChanged += delegate
                {
                    if (this.parameterList.ItemContainerGenerator.Status ==
                        GeneratorStatus.ContainersGenerated)
                    {
                        foreach (MorphServerTaskParameter ace in this.parameterList.Items)
                        {
                            MissableComboBox missableComboBox = WpfUtil
                                .FindItemControl<MissableComboBox>(
                                    this.parameterList, ace, "NameCmb", true);
                            // With a loaded task every row may pick any name the task declares;
                            // without one the choices depend on the generic flag.
                            if (this._mTask == null)
                            {
                                if (this._mIsGeneric)
                                {
                                    missableComboBox.Initialize(null, ace.Name);
                                }
                                else
                                {
                                    missableComboBox.Initialize(new string[] { ace.Name }, ace.Name);
                                }
                            }
                            else
                            {
                                missableComboBox.Initialize(
                                    from ds in this._mTask.TaskParameters
                                    select ds.Name, ace.Name);
                            }

                            // After its combo is set up, each row's editor selects its parameter
                            // label.
                            WpfUtil
                                .FindItemControl<TypifiedParameterEditor>(
                                    parameterList, ace, "Viewer", true)
                                .SelectParameterLabel();
                        }
                    }
                };
            ((INotifyCollectionChanged)this.parameterList.Items).CollectionChanged +=
                delegate(object e, NotifyCollectionChangedEventArgs v)
                {
                    // Only additions and removals change the row count, so only they re-check the
                    // add button and raise the changed event; a reset from SetParameters is
                    // handled there directly.
                    if (v.Action == NotifyCollectionChangedAction.Add ||
                        v.Action == NotifyCollectionChangedAction.Remove)
                    {
                        this.OnWorkerParametersSizeChanged();
                        this.OnChanged(EventArgs.Empty);
                    }
                };
        }

        public CommandExecutionContext GetHost()
        {
            return this._mHost;
        }

        public void SetHost(CommandExecutionContext e)
        {
            this._mHost = e;
        }

        /// <summary>
        /// ItemsSource is only set by SetParameters, so this returns null until that has run;
        /// adding, deleting and validating rely on it.
        /// </summary>
        public MorphServerTaskParameterCollection GetParameters()
        {
            return (MorphServerTaskParameterCollection)this.parameterList.ItemsSource;
        }

        public void SetParameters(
            MorphServerTaskParameterCollection e, bool v)
        {
            this._mIsGeneric = v;
            // Clearing first makes the list rebuild its rows even when the same collection is
            // passed again.
            this.parameterList.ItemsSource = null;
            this.parameterList.ItemsSource = e;
            this.OnWorkerParametersSizeChanged();
            this.GetHost()?.NotifyChanged();
        }

        public event EventHandler TaskSelected
        {
            add
            {
                // Retries Delegate.Combine until no other thread replaced the delegate between the
                // read and the compare-exchange, so concurrent subscriptions are not lost.
                EventHandler eventHandler = this._mTaskSelected;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 =
                        (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(
                        ref this._mTaskSelected, value2, eventHandler2);
                }

                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = this._mTaskSelected;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 =
                        (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(
                        ref this._mTaskSelected, value2, eventHandler2);
                }

                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Same lock-free loop as the event accessors, exposed as methods for the
        /// parameters-changed delegate.
        /// </summary>
        public void AddChangedHandler(EventHandler e)
        {
            EventHandler eventHandler = this._mParametersChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 =
                    (EventHandler)Delegate.Combine(eventHandler2, e);
                eventHandler = Interlocked.CompareExchange(
                    ref this._mParametersChanged, value2, eventHandler2);
            }

            while ((object)eventHandler != eventHandler2);
        }

        /// <summary>
        /// Removing a handler that was never added leaves the delegate unchanged and the loop exits
        /// after one pass.
        /// </summary>
        public void RemoveChangedHandler(EventHandler e)
        {
            EventHandler eventHandler = this._mParametersChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 =
                    (EventHandler)Delegate.Remove(eventHandler2, e);
                eventHandler = Interlocked.CompareExchange(
                    ref this._mParametersChanged, value2, eventHandler2);
            }

            while ((object)eventHandler != eventHandler2);
        }

        public event SelectionChangedHandler MessageRaised
        {
            add
            {
                SelectionChangedHandler handler = this._mOnParameterError;
                SelectionChangedHandler handler2;
                do
                {
                    handler2 = handler;
                    SelectionChangedHandler value2 =
                        (SelectionChangedHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(
                        ref this._mOnParameterError, value2, handler2);
                }

                while ((object)handler != handler2);
            }
            remove
            {
                SelectionChangedHandler handler = this._mOnParameterError;
                SelectionChangedHandler handler2;
                do
                {
                    handler2 = handler;
                    SelectionChangedHandler value2 =
                        (SelectionChangedHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(
                        ref this._mOnParameterError, value2, handler2);
                }

                while ((object)handler != handler2);
            }
        }

        protected void OnChanged(EventArgs e)
        {
            // The ?. reads the field once, so a handler removed meanwhile cannot cause a call on
            // null.
            this._mParametersChanged?.Invoke(this, e);
        }

        protected void OnTaskLoaded(EventArgs e)
        {
            this._mTaskSelected?.Invoke(this, e);
        }

        protected void OnMessageRaised(ConnectorErrorEventArgs e)
        {
            this._mOnParameterError?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps plain text so callers can report errors through MessageRaised.
        /// </summary>
        protected void OnErrorMessage(string e)
        {
            this.OnMessageRaised(new ConnectorErrorEventArgs(e));
        }

        private void NameCmb_SelectionChanged(
            object e, SelectionChangedEventArgs v)
        {
            // Each combo's Tag holds its row's parameter, which locates that row's editor.
            MissableComboBox missableComboBox = (MissableComboBox)e;
            MorphServerTaskParameter morphServerTaskParameter =
                (MorphServerTaskParameter)missableComboBox.Tag;
            TypifiedParameterEditor editor =
                WpfUtil.FindItemControl<TypifiedParameterEditor>(
                    this.parameterList, morphServerTaskParameter, "Viewer", true);
            // The editor may not be found, so the name is only pushed when one exists.
            if (editor != null)
            {
                editor.ParameterName = missableComboBox.SelectedValue;
            }

            this.SetParameterNote(missableComboBox);
            this.OnChanged(EventArgs.Empty);
        }

        private void ParameterValueCmb_SelectionChanged(
            object sender, EventArgs e)
        {
            this.OnChanged(EventArgs.Empty);
        }

        private void OnWorkerParametersSizeChanged()
        {
            // Add is enabled only while a task is loaded and rows are fewer than its parameters;
            // e.g. 3 task parameters and 2 rows enable it, 3 rows disable it.
            this.addButton.IsEnabled = this._mTask != null &&
                                       this.parameterList.Items.Count < this._mTask.TaskParameters.Count;
        }

        private void AddWorkerParamster_Click(object e, RoutedEventArgs v)
        {
            // The host is notified here; the add button and the changed event are updated from the
            // Items CollectionChanged handler.
            this.GetParameters().Add(new MorphServerTaskParameter());
            this.GetHost()?.NotifyChanged();
        }

        private void DeleteWorkerParameter_Click(object e, RoutedEventArgs v)
        {
            ImageButton imageButton = (ImageButton)e;
            // The delete button's Tag carries the row's parameter to remove.
            this.GetParameters().Remove((MorphServerTaskParameter)imageButton.Tag);
            this.GetHost()?.NotifyChanged();
        }

        public void SetServer(ConnectionHelper e)
        {
            this._mServer = e;
            // A new server cancels any fetch still running against the previous one.
            this._mCancellationTokenSource?.Cancel();
        }

        public async Task LoadTaskAsync(MorphServerTask e)
        {
            // Without a configured server or with an empty task, the stored task is cleared, no
            // request is made and TaskSelected is not raised.
            if (this._mServer == null || !this._mServer.IsConfigured() ||
                MorphServerTask.IsNullOrEmpty(e))
            {
                this._mTask = null;
            }
            else
            {
                try
                {
                    // The wait cursor is reset on every path, cancellation included.
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Cancelling before replacing the source stops an earlier request that is
                    // still running.
                    this._mCancellationTokenSource?.Cancel();
                    this._mCancellationTokenSource = new CancellationTokenSource();
                    // The new source's token is passed, so a later load, SetServer or Dispose ends
                    // this request with OperationCanceledException.
                    SpaceTask spaceTask = await this._mServer.GetApiClient().GetTaskAsync(
                        this._mServer.GetSpace(), e.Id, this._mCancellationTokenSource.Token);
                    this._mTask = spaceTask;
                    Mouse.OverrideCursor = null;
                    // TaskSelected is raised only after a successful fetch, once the new task is
                    // stored.
                    this.OnTaskLoaded(EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                    // A cancelled fetch keeps whatever task is currently stored and reports
                    // nothing.
                    Mouse.OverrideCursor = null;
                }
                catch (MorphApiNotFoundException)
                {
                    // A task the server cannot find is cleared without any message.
                    this._mTask = null;
                    Mouse.OverrideCursor = null;
                }
                catch (Exception ex)
                {
                    // Any other failure clears the task and reports the exception text through
                    // MessageRaised.
                    this._mTask = null;
                    Mouse.OverrideCursor = null;
                    this.OnErrorMessage("Error when retrieving task: " + ex.Message);
                }
            }
        }

        public void LoadFromTask()
        {
            // Needs a loaded task, since it reads _mTask.TaskParameters; copies each name and
            // value into a new collection and marks it generic.
            MorphServerTaskParameterCollection v = new MorphServerTaskParameterCollection();
            foreach (TaskParameterBase taskParameterBase in this._mTask.TaskParameters)
            {
                v.Add(new MorphServerTaskParameter(taskParameterBase.Name, taskParameterBase.Value));
            }

            this.SetParameters(v, true);
        }

        private Control ParameterErrorCheck(string e)
        {
            string text = e;
            // Maps a name reported by ValidationHelper to its row; First throws if no row has that
            // name, and with duplicate names the first row wins.
            MorphServerTaskParameter item = this.GetParameters().First(delegate(MorphServerTaskParameter by)
            {
                return by.Name == text;
            });
            // The combo returned is the control marked for a failing name.
            return WpfUtil.FindItemControl<MissableComboBox>(this.parameterList, item, "NameCmb", false);
        }

        private void SetParameterNote(MissableComboBox e)
        {
            MorphServerTaskParameter mp2 = (MorphServerTaskParameter)e.Tag;
            NoteTextBlock control =
                WpfUtil.FindItemControl<NoteTextBlock>(parameterList, mp2, ResourceStrings.Lookup(1419657168), true);
            // Without a note control the host is still notified.
            if (control == null)
            {
                GetHost()?.NotifyChanged();
                return;
            }

            // Cleared first, so a name with no match in the task, or no task at all, leaves the
            // note empty and hidden.
            control.Note = string.Empty;
            if (_mTask != null)
            {
                // SingleOrDefault throws if the task declares two parameters with the same name.
                var p = _mTask.TaskParameters.SingleOrDefault(x => x.Name == mp2.Name);
                if (p != null)
                {
                    control.Note = p.Note;
                }
            }

            // The note is shown only when non-empty.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(control.Note), control);
            GetHost()?.NotifyChanged();
        }

        public bool Validate()
        {
            foreach (MorphServerTaskParameter mp in this.GetParameters())
            {
                // The first row with a blank name is highlighted and stops validation with an
                // error.
                if (string.IsNullOrWhiteSpace(mp.Name))
                {
                    ItemHighlighter.Highlight(
                        this.parameterList, mp, "NameCmb");
                    global::MessageService.ShowError("Please select a parameter", null);
                    return false;
                }
            }

            // After every row has a name, the names are checked together, with ParameterErrorCheck
            // supplying the control for any failing name.
            if (!ValidationHelper.ValidateAll(
                    this.GetParameters().Names, new Func<string, Control>(this.ParameterErrorCheck),
                    "These parameters' values are not possible.", null))
            {
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            // Disposal only cancels a pending task fetch.
            this._mCancellationTokenSource?.Cancel();
        }
    }
}
