/*
 * A WPF tab that loads a job's project, lets the user confirm or edit its parameters, starts a run
 * session for it and shows the resulting dataset or errors next to a running log. The constructor
 * calls PrepareJob, which reads the project and fills the parameter control. RunJobOrPrompt then
 * either enters the prompt state or calls RunJob, which builds the session, subscribes to its
 * Started, StatusUpdated and Stopped events and hands it to Global.RunSessionManager. Those
 * handlers write the log, raise property-change notifications on the Job, and on stop capture the
 * result dataset or the error list before dropping the session. SetVisibilityOfControls and
 * SetAvailabilityOfCommands work out what is shown and enabled from _runSession, _ds and _errors,
 * and a half-second DispatcherTimer raises UpdateStatusRequest while a run is in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Errors;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.Scheduler;
using Morph.Engine.RunSession;
using Morph.CSContracts.DataConnectors;
using Morph.Engine;
using Morph.CSContracts.Util;
using Morph.Util;

namespace Morph.Launcher.Jobs
{
    /// <summary>
    /// TabItem that represents a job that can be run (an app tab, if that makes more sense).
    /// </summary>
    partial class JobTabItem : TabItem
    {
        #region Events

        /// <summary>
        /// Asks the owner to remove this tab; the tab does not remove itself. It is raised from
        /// Close, and from ShowJobResult when CloseOnSuccess is set.
        /// </summary>
        public event EventHandler CloseRequest;
        /// <summary>
        /// Raised on every timer tick and after result display, error display, Clear and Discard,
        /// so the owner can refresh any status it shows for this job.
        /// </summary>
        public event EventHandler UpdateStatusRequest;
        /// <summary>
        /// Carries the status text of a run-session update, but only for updates whose
        /// ShowNotification flag is set.
        /// </summary>
        public event StringEventHandler NotificationRequest;

        protected virtual void OnCloseRequest()
        {
            CloseRequest?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUpdateStatusRequest()
        {
            UpdateStatusRequest?.Invoke(this, EventArgs.Empty);       
        }

        protected virtual void OnNotificationRequest(string value)
        {
            NotificationRequest?.Invoke(this, new StringEventArgs(value));
        }

        #endregion

        #region Fields

        /// <summary>
        /// Null when Job.ProjectPath is empty or the file fails to read; RunJob then returns
        /// without doing anything.
        /// </summary>
        private Project _project;
        /// <summary>
        /// Set by RunJob and set back to null when the Stopped handler finishes or when Close runs.
        /// Every Is* property returns false while it is null.
        /// </summary>
        private RunSession _runSession;
        /// <summary>
        /// Name of the table the result dataset came from; the export helpers receive it along with
        /// the dataset.
        /// </summary>
        private string _resultTableName;
        /// <summary>
        /// Dataset of the last successful run. It stays null when the run produced no table, and
        /// also after Clear, Discard or a close-on-success.
        /// </summary>
        private Dataset _ds;
        /// <summary>
        /// Errors of the last failed run. It is only set when the failure carried a non-empty list,
        /// so an empty list leaves it null.
        /// </summary>
        private List<Error> _errors;
        /// <summary>
        /// Set once the first run stops. It changes the Run button label to "Run again" and makes
        /// RunJob invalidate the module's actions before the next run.
        /// </summary>
        private bool _hasBeenRun = false;
        /// <summary>
        /// StartTimer replaces this instance before starting it, and StopTimer sets the field to
        /// null, so every use checks for null.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Both row heights are stored as fractions of gridRight's height and later used as star
        /// weights. The default of 0.5 each splits the log and results rows evenly.
        /// </summary>
        private double _logHeight = 0.5;
        private double _resultsHeight = 0.5;

        #endregion

        /// <summary>
        /// InitializeComponent must come first because PrepareJob writes into ctlParameters,
        /// tbTitle and the close-on-success checkbox.
        /// </summary>
        public JobTabItem(JobBase job)
        {
            InitializeComponent();

            this.Job = job;
            this.PrepareJob();

            // FindResource throws if no resource with this key can be found.
            btnSave.Menu = (ContextMenu)FindResource("cmnuSave");

            // No session exists yet, so both calls hide the output area and the run controls and
            // enable Run.
            this.SetVisibilityOfControls();
            this.SetAvailabilityOfCommands();
        }
        
        #region Properties

        /// <summary>
        /// Gets the job that is going to be run.
        /// </summary>
        public JobBase Job { get; private set; }

        /// <summary>
        /// Gets the context menu for this tab
        /// </summary>
        public ContextMenu HeaderContextMenu { get; set; }

        /// <summary>
        /// Gets or sets if the tab is prompting parameters to start running the job.
        /// </summary>
        public bool IsPromptingParameters { get; set; }

        /// <summary>
        /// Gets or sets the value for the checkbox "close after"
        /// </summary>
        public bool CloseOnSuccess
        {
            // The cast from bool? requires the checkbox never to be in its null, indeterminate
            // state.
            get { return (bool)chkCloseOnSuccess.IsChecked; }
            set { chkCloseOnSuccess.IsChecked = value; }
        }

        /// <summary>
        /// Returns an empty string when there is no session or the elapsed time is zero, and "&lt;
        /// 1s" under one second. Otherwise hours come from TotalHours, so they pass 24. For
        /// example, 25h 3m 7s gives "25:03:07".
        /// </summary>
        public string ElapsedTime
        {
            get
            {
                if (_runSession == null)
                {
                    return string.Empty;
                }

                // Elapsed is an F# option that FSharpUtil.FromOption unwraps; a zero result is
                // treated the same as no time measured.
                TimeSpan elapsed = FSharpUtil.FromOption(_runSession.Elapsed);
                if (elapsed.Equals(new TimeSpan()))
                {
                    return string.Empty;
                }

                if (elapsed.TotalSeconds < 1)
                {
                    return "< 1s";
                }

                return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)Math.Floor(elapsed.TotalHours), elapsed.Minutes, elapsed.Seconds);
            }
        }

        #endregion

        #region Events Handlers

        #region Tab events

        /// <summary>
        /// The modifier test requires Control alone, so Ctrl+Shift+W does not close the tab.
        /// Close(true) asks for confirmation while a run is in progress.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Ctrl+W or Ctrl+F4 to close tab
            if ((Keyboard.Modifiers == ModifierKeys.Control) && (e.Key.IsOneOf(Key.W, Key.F4)))
            {
                this.Close(true);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Makes the tab under the mouse the selected one before its header menu opens, so the menu
        /// opens on the tab that is now selected.
        /// </summary>
        private void header_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tabControl = WpfUtil.FindParentByType<TabControl>(this);
            if (tabControl.SelectedItem != this)
            {
                tabControl.SelectedItem = this;
            }
            if (HeaderContextMenu != null)
            {
                HeaderContextMenu.IsOpen = true;
            }
        }

        #endregion // Tab events

        #region UI events

        /// <summary>
        /// Stores each row's share of gridRight so SetVisibilityOfControls can restore the split as
        /// star sizes after the output is hidden and shown again. For example, a 300 px results row
        /// in a 600 px grid gives 0.5.
        /// </summary>
        private void splitterOutput_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _resultsHeight = rowResults.ActualHeight / this.gridRight.ActualHeight;
            _logHeight = rowLog.ActualHeight / this.gridRight.ActualHeight;
        }

        protected void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close(true);
        }

        private void btnRun_Click(object sender, RoutedEventArgs e)
        {
            this.RunJob();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.CancelJob();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // Stop and Cancel do the same thing.
            this.CancelJob();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies every column, using indices 0 to FieldNames.Length-1. The button is only
            // enabled when _ds is non-null and non-empty.
            ClipboardExportHelper.CopyColumnValues(_ds, CollectionUtil.IntList(0, _ds.FieldNames.Length-1));
        }

        private void btnFitColumns_Click(object sender, RoutedEventArgs e)
        {
            dataGrid.FitColumns(300);
        }

        private void btnDiscard_Click(object sender, RoutedEventArgs e)
        {
            this.Discard();
        }

        private void ctlErrors_OpenProjectInNewInstanceRequest(object sender, ObjectEventArgs<Tuple<string, string>> e)
        {
            Global.OpenFileInDesktopApp(e.Object.Item1, e.Object.Item2);
        }

        private void ctlErrors_CopyRequest(object sender, StringEventArgs e)
        {
            ClipboardExportHelper.CopyToClipboard(e.Value);
        }

        #endregion

        #endregion

        #region Resizing

        /// <summary>
        /// Caps the left column so the right column keeps its MinWidth, plus the splitter and 20
        /// px. Example: width 1000, splitter 5, right MinWidth 300 gives a cap of 675, so an 800 px
        /// left column shrinks to 675. Math.Max keeps the cap from going below zero in narrow
        /// windows.
        /// </summary>
        public void Resize(double width)
        {
            // during a resize, the splitter height might be funky.
            if (width <= 0)
            {
                return;
            }

            double maxWidth = Math.Max(0, width - colSplitter.ActualWidth - colRight.MinWidth - 20);

            // keep a min width of the right scrollviewer so it's still usable
            colLeft.MaxWidth = maxWidth;

            if (colLeft.ActualWidth > maxWidth)
            {
                colLeft.Width = new GridLength(maxWidth);
            }
        }

        #endregion
             
        #region Timer

        /// <summary>
        /// Each call creates a new timer with a 500 ms interval. A DispatcherTimer ticks on the
        /// dispatcher of the thread that created it, which is why runSession_Started calls this
        /// through Dispatcher.Invoke.
        /// </summary>
        private void StartTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += this.timer_Tick;
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _timer.Start(); 
        }

        /// <summary>
        /// After the first call the field is null, so further calls do nothing.
        /// </summary>
        private void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null; 
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            OnUpdateStatusRequest();
        }

        #endregion

        #region UI handling

        /// <summary>
        /// The output area is shown only while a session exists that has either succeeded with a
        /// dataset or failed with errors. The run controls are shown only while that session is
        /// running or cancelling.
        /// </summary>
        private void SetVisibilityOfControls()
        {
            bool splitterOutputVisibility = false;
            bool controlsVisibility = false;

            if (_runSession != null)
            {
                splitterOutputVisibility = (this.IsSuccess && this.HasDataset) || (this.IsFailure && this.HasErrors);
                controlsVisibility = this.IsRunning || this.IsCancelling;
            }

            #region splitterOutput

            WpfUtil.SetVisibility(splitterOutputVisibility, splitterOutput);

            #endregion // splitterOutput

            #region controls

			WpfUtil.SetVisibility(controlsVisibility, pnlRunControls, btnCancel);
			WpfUtil.SetVisibility(!controlsVisibility, btnClose);

            #endregion // controls

            #region output

            // display or hide the grid showing the output (dataset or errors)
			WpfUtil.SetVisibility(splitterOutputVisibility, gridOutput);
			// The errors control and the grid with its buttons follow the fields alone, but they
			// sit inside gridOutput, whose visibility was set just above.
			WpfUtil.SetVisibility(_errors != null, ctlErrors);
			WpfUtil.SetVisibility(_ds != null, dataGrid,
                btnSave,
                btnCopy,
                btnFitColumns);

            #endregion // output

            #region status

            WpfUtil.SetVisibility((imgStatus.Source != null), imgStatus);

            #endregion // status

            #region prompt

            // Shows either the parameter editor or the "no parameters" text, never both.
            var hasParams = !ctlParameters.JobParameters.IsListNullOrEmpty();
            WpfUtil.SetVisibility( hasParams, ctlParameters);
            WpfUtil.SetVisibility(! hasParams, tbNoParameters);

            #endregion
            
            // With the output hidden, the splitter and results rows collapse to 0 and the log
            // takes a 1* share. With it shown, the stored fractions become star weights and
            // results keep at least 100 px.
            rowSplitter.Height = splitterOutputVisibility ? GridLength.Auto : new GridLength(0);
            rowResults.Height = splitterOutputVisibility ? new GridLength(_resultsHeight, GridUnitType.Star) : new GridLength(0);
            rowLog.Height = splitterOutputVisibility ? new GridLength(_logHeight, GridUnitType.Star) : new GridLength(1, GridUnitType.Star);
            rowResults.MinHeight = splitterOutputVisibility ? 100 : 0;

            // The log gets a 1-unit bottom border only when output or run controls are visible.
            txtLog.BorderThickness = (splitterOutputVisibility || controlsVisibility) ? new Thickness(0, 0, 0, 1) : new Thickness(0);

            this.SetAvailabilityOfCommands();
        }

        private void SetAvailabilityOfCommands()
        {
            // Run and parameter editing stay disabled while a session is running or cancelling.
            // Cancel is enabled only while the session is running, not while it is cancelling.
            btnRun.IsEnabled = !this.IsRunning && !this.IsCancelling;
            btnCancel.IsEnabled = this.IsRunning;
            ctlParameters.IsEnabled = !this.IsRunning && !this.IsCancelling;

            // Save, copy and fit need a non-empty dataset. Discard needs either a dataset or an
            // error list.
            WpfUtil.EnableControls((_ds != null) && (!_ds.IsEmpty), btnSave, btnCopy, btnFitColumns);
            WpfUtil.EnableControls((_ds != null) || (_errors != null), btnDiscard);

            btnRun.Content = _hasBeenRun ? "Run again" : "Run";
        }

        #endregion

        #region Load/prepare project

        /// <summary>
        /// A read failure is logged in the tab rather than thrown, and it leaves _project null,
        /// which is the same result as an empty path.
        /// </summary>
        private void LoadProject(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    _project = new Project();
                    _project.ReadFile(filePath);            
                }
                catch (Exception ex)
                {
                    _project = null;
                    this.ShowLogRecord("Can't load project " + filePath + ". " + ex.Message);
                }
            }
            else
            {
                _project = null;
            }
        }
        #endregion // Load project

        #region Preparing job run

        /// <summary>
        /// LoadProject must run first, because ctlParameters.SetProject receives the resulting
        /// _project, which may be null.
        /// </summary>
        public void PrepareJob()
        {
            LoadProject(Job.ProjectPath);

            ctlParameters.SetProject(_project);
            ctlParameters.JobParameters = Job.Parameters.Clone(); 

            this.CloseOnSuccess = Job.CloseOnSuccess;

            tbTitle.Text = Job.ProjectName;
            tbTitle.ToolTip = Job.ProjectPath;
        }

        /// <summary>
        /// The prompt state is entered only when the job has parameters and either the job asks for
        /// a prompt or the caller overrides. It clears the output, shows the prompt icon and waits
        /// for the user to press Run, which calls RunJob.
        /// </summary>
        public void RunJobOrPrompt(bool overridePromptParameters)
        {
            if ((Job.PromptParameters || overridePromptParameters) && 
                (!Job.Parameters.IsListNullOrEmpty()))
            {
                this.Clear();
                imgStatus.Source = ResourceHelper.GetImageSource("PromptParameters");
                imgStatus.ToolTip = "Enter parameter values to run the task";
                IsPromptingParameters = true;
                this.SetVisibilityOfControls();
            }
            else
            {
                this.RunJob();
            }
        }

        /// <summary>
        /// Returns without doing anything when no project is loaded. Otherwise it clears previous
        /// output, builds the model and config, and creates the session, attaching the handlers
        /// before the session is started.
        /// </summary>
        public void RunJob()
        {
            if (_project == null)
            {
                return;
            }

            this.Clear();
            IsPromptingParameters = false;

            var model = new Model(_project.DefaultModule);
            model.KeepOnlyTables();
            // Repeat runs invalidate the module's actions before building a new session;
            // runSession_Stopped also invalidates them after every run.
            if (_hasBeenRun)
            {
                ModelServices.InvalidateAllActions(_project.DefaultModule);
            }

            // Set up run configuration
            var runConfig = new RunSessionConfig(
                DataConnectorRepositoryManager.DataConnectors.Clone(),   // Clone because I'm worried the RunConfig would alter DataConnector credentials
                DataAccessorsFactory.GetDataTypesMap(),
                EngineClient.Launcher, JobTriggerType.Manual);
            runConfig.ServerLinkType = ServerLinkManager.CreateServerLinkType();
            runConfig.DatasetCacheMode = DatasetCacheMode.OnlyLast;

            // Create, but don't start run session
            _runSession = new RunSession(model, runConfig);
            _runSession.StatusUpdated += this.runSession_StatusUpdated;
            _runSession.Started += this.runSession_Started;
            _runSession.Stopped += this.runSession_Stopped;

            // Parameters are assigned twice: first the job's stored values, then the values
            // currently in ctlParameters. The second call is made last.
            var jobParameters = Job.Parameters.AsEnumerable().Select(x => new Tuple<string, string>(x.Name, x.Value));
            _runSession.AssignParameters(jobParameters);

            // Assign additional parameter overrides; e.g. from cli.
            if (ctlParameters.JobParameters.Count() > 0)
            {
                var jobParams = ctlParameters.JobParameters.Clone().AsEnumerable().Select(
                    x => new Tuple<string, string>(x.Name, x.Value));
                _runSession.AssignParameters(jobParams);
            }
            
            // If ShowResultTable is off, no result table is requested. If it is on with an empty
            // name, the default result table is used; otherwise a table with the job's
            // ResultTableName is used.
            if (Job.ShowResultTable)
            {
                if (string.IsNullOrEmpty(Job.ResultTableName))
                {
                    _runSession.ResultTableName = RunSessionResultTableName.DefaultResultTable;
                }
                else
                {
                    _runSession.ResultTableName = RunSessionResultTableName.NewTableName(Job.ResultTableName);
                }
            }
            else
            {
                _runSession.ResultTableName = RunSessionResultTableName.NoResultTable;
            }

            Job.RunSession = _runSession;

            // Starting happens only here, after the event handlers are attached, so events raised
            // when the run begins reach this tab.
            Global.RunSessionManager.Start(_runSession);
        }

        /// <summary>
        /// Routes the refresh through Dispatcher.Invoke, so callers on any thread can use it.
        /// </summary>
        public void HandleJobStatusChange()
        {
            this.Dispatcher.Invoke(new Action(this.SetVisibilityOfControls));
        }

        #endregion // Preparing job run

        #region Project run session handling

        /// <summary>
        /// Writes each status text to the log, and forwards it as a notification only when the
        /// session flags it for one.
        /// </summary>
        private void runSession_StatusUpdated(object sender, RunProjectStatusEventArgs e)
        {
            // Consumers don't update
            Job.TriggerPropertyChangedEvent("StatusText");
            Job.TriggerPropertyChangedEvent("Status");
            this.ShowLogRecord(e.Status);

            if (e.ShowNotification)
            {
                this.OnNotificationRequest(e.Status);
            }
        }

        /// <summary>
        /// StartTimer goes through the tab's dispatcher so the timer belongs to the UI thread,
        /// whichever thread raises Started. The log then records the trigger, the module and
        /// project, and each parameter override.
        /// </summary>
        private void runSession_Started(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(this.StartTimer));
            
            // Why aren't these automatically firing for consumers?
            Job.TriggerPropertyChangedEvent("StatusText");
            Job.TriggerPropertyChangedEvent("Status");
            Job.TriggerPropertyChangedEvent("IsRunning");
            Job.TriggerPropertyChangedEvent("TaskExecutionDuration");

            if (_runSession.Config.Trigger == JobTriggerType.Schedule)
            {
                this.ShowLogRecord("Task started on schedule: " + Job.Schedule.Description);
            }
            else
            {
                this.ShowLogRecord("Task started manually.");
            }
            this.ShowLogRecord("Running " + _runSession.Model.Module.DisplayName +
                " in project " + (_runSession.Model.Module.Project.FilePath));

            // Only parameters whose ResultOverride holds a value are logged.
            foreach (var param in _runSession.AlteredParameters)
            {
                if (param.ResultOverride.IsSome())
                {
                    this.ShowLogRecord("Parameter " + param.ToString() + "=" + param.ResultOverride.Value.ToString());
                }
            }
        }

        /// <summary>
        /// The result fields are cleared before the state is inspected, so a stop that is neither a
        /// success nor a failure leaves no dataset and no errors. The handlers are detached before
        /// the session reference is dropped.
        /// </summary>
        private void runSession_Stopped(object sender, EventArgs e)
        {
            this.StopTimer();

            // Why aren't these automatically firing for consumers?
            Job.TriggerPropertyChangedEvent("StatusText");
            Job.TriggerPropertyChangedEvent("Status");
            Job.TriggerPropertyChangedEvent("IsRunning");
            Job.TriggerPropertyChangedEvent("TaskExecutionDuration");

            _resultTableName = null;
            _ds = null;
            _errors = null;

            if (_runSession != null)
            {
                _runSession.StatusUpdated -= this.runSession_StatusUpdated;
                _runSession.Started -= this.runSession_Started;
                _runSession.Stopped -= this.runSession_Stopped;

                RunSessionState.Success success = _runSession.State as RunSessionState.Success;
                if (success != null)
                {
                    // F# represents None as null, so either test rejects a success that carries no
                    // table.
                    if ((success.Item != null) && (success.Item != FSharpOption<Table>.None))
                    {
                        var table = success.Item.Value;
                        _resultTableName = table.Name;
                        _ds = table.Output.Dataset;
                    }

                    // Invoke is synchronous, so ShowJobResult runs while _runSession still holds
                    // the Success state and IsSuccess is still true. Setting the field to null
                    // afterwards makes every Is* property false.
                    this.Dispatcher.Invoke(new Action(this.ShowJobResult));
                    this.ShowLogRecord("Task finished successfully.");
                }
                else
                {
                    RunSessionState.Failure failure = _runSession.State as RunSessionState.Failure;
                    if (failure != null)
                    {
                        if ((failure.Item != null) && (!failure.Item.IsListNullOrEmpty()))
                        {
                            _errors = new List<Error>(failure.Item);                           
                        }

                        this.Dispatcher.Invoke(new Action(() => this.ShowJobErrors()));
                        // ErrorCount is 0 here when the failure carried a null or empty list,
                        // because _errors was left null.
                        this.ShowLogRecord(string.Format("Task failed with {0} error(s).", this.ErrorCount));
                    }
                }
                _runSession = null;
            }

            _hasBeenRun = true;
            ModelServices.InvalidateAllActions(_project.DefaultModule);

            // Clears the session reference that RunJob stored on the Job.
            Job.RunSession = FSharpOption<RunSession>.None; 
        }


        #endregion

        #region Job visualization

        /// <summary>
        /// With CloseOnSuccess checked, the dataset is discarded and the owner is asked to close
        /// the tab instead of showing the result.
        /// </summary>
        private void ShowJobResult()
        {
            if (this.CloseOnSuccess)
            {
                _ds = null;
                this.OnCloseRequest();
            }
            else
            {
                lblOutput.Content = "Result";
                dataGrid.SetDataset(_ds);
                this.SetVisibilityOfControls();
                this.OnUpdateStatusRequest();
            }
        }

        /// <summary>
        /// ctlErrors.Refresh receives _errors even when it is null, which happens after a failure
        /// without errors; in that case the status icon and tooltip are cleared.
        /// </summary>
        private void ShowJobErrors()
        {
            lblOutput.Content = "Errors";
            ctlErrors.Project = _project;
            ctlErrors.Refresh(_errors);
            if (!_errors.IsListNullOrEmpty())
            {
                imgStatus.ToolTip = _errors.Count.QuantityString("error");
                imgStatus.Source = ResourceHelper.GetImageSource("Warning");
            }
            else
            {
                imgStatus.ToolTip = null;
                imgStatus.Source = null;
            }
            this.SetVisibilityOfControls();
            this.OnUpdateStatusRequest();
        }

        #endregion // Job visualization

        #region Handling job run

        /// <summary>
        /// Does nothing unless the session is in the Running state, so a second cancel during
        /// Cancelling is ignored. Clear empties the log and output, while the Stopped handler still
        /// fires later.
        /// </summary>
        public void CancelJob()
        {
            if (this.IsRunning)
            {
                _runSession.Cancel();
                Job.TriggerPropertyChangedEvent("Status");
                this.Clear();
            }
        }

        /// <summary>
        /// Guards every export handler and matches the condition that enables the save buttons.
        /// </summary>
        public bool CanSaveDataset
        {
            get { return ((_ds != null) && (!_ds.IsEmpty)); }
        }

        private void mnuSaveTextFile_Click(object sender, RoutedEventArgs e)
        {
            if (this.CanSaveDataset)
            {
                FileExportHelper.ExportToTextFile(_ds, _resultTableName);
            }
        }

        private void mnuSaveExcelSpreadsheet_Click(object sender, RoutedEventArgs e)
        {
            if (this.CanSaveDataset)
            {
                FileExportHelper.ExportExcelSpreadsheet(_ds, _resultTableName);
            }
        }

        private void mnuSaveTableau_Click(object sender, RoutedEventArgs e)
        {
            if (this.CanSaveDataset) 
            { 
                FileExportHelper.ExportToTableau(_ds, _resultTableName);
            }
        }

        private void mnuSaveQlik_Click(object sender, RoutedEventArgs e)
        {
            if (this.CanSaveDataset)
            {
                FileExportHelper.ExportToQlik(_ds, _resultTableName, this.Job.ProjectPath);
            }
        }

        /// <summary>
        /// The confirmation appears only when showMessage is true and a run is in progress;
        /// answering No keeps the tab open. Otherwise the run is cancelled, the session reference
        /// is dropped and the owner is asked to remove the tab.
        /// </summary>
        public void Close(bool showMessage)
        {
            if (showMessage && this.IsRunning)
            {
                if (!MessageBoxHelper.YesNoMessageBox("The task is still running. Do you want to cancel it?"))
                {
                    return;
                }
            }

            this.CancelJob();

            _runSession = null;
            OnCloseRequest();
        }

        private void mnuSaveDataset_Click(object sender, RoutedEventArgs e)
        {
            if (this.CanSaveDataset)
            {
                FileExportHelper.ExportToDatasetFile(_ds, _resultTableName);
            }
        }

        #endregion

        #region Clear and discard

        /// <summary>
        /// Unlike Discard, Clear also empties the log and leaves the Job's errors untouched.
        /// </summary>
        public void Clear()
        {
            this.StopTimer();
            imgStatus.Source = null;
            txtLog.Clear();
            dataGrid.Clear();

            _ds = null;
            _errors = null;

            this.SetVisibilityOfControls();
            this.OnUpdateStatusRequest();
        }

        /// <summary>
        /// Keeps the log, but clears the Job's errors as well as the tab's own output.
        /// </summary>
        private void Discard()
        {
            this.StopTimer();
            Job.ClearErrors();

            imgStatus.Source = null;
            dataGrid.Clear();

            _ds = null;
            _errors = null;

            this.SetVisibilityOfControls();
            this.OnUpdateStatusRequest();
        }
        #endregion

        #region Logging

        /// <summary>
        /// Appends directly without the dispatcher, so it must be called on the UI thread.
        /// </summary>
        private void ShowLogRecord(LogRecord logRecord)
        {            
            txtLog.AppendText(logRecord.TimeStamp + " " + logRecord.Message + "\r\n");
        }

        /// <summary>
        /// Marshals through Dispatcher.Invoke and timestamps the line with the current local time,
        /// so it can be called from session event handlers.
        /// </summary>
        private void ShowLogRecord(string text)
        {
            this.Dispatcher.Invoke(new Action(() => txtLog.AppendText(string.Format("{0} {1}\r\n", DateTime.Now, text))));
        }

        #endregion

        // Convenience properties

        #region Convenience property: HasErrors

        public bool HasErrors
        {
            get
            {
                return _errors != null;
            }
        }
        #endregion // HasErrors

        #region Convenience property: ErrorCount

        /// <summary>
        /// Returns 0 for both a null list and an empty one.
        /// </summary>
        public int ErrorCount
        {
            get 
            {
                if (_errors.IsListNullOrEmpty())
                {
                    return 0;
                }
                return _errors.Count;
            }
        }
        #endregion // ErrorCount

        #region Convenience property: HasDataset

        public bool HasDataset
        {
            get
            {
                return _ds != null;
            }
        }
        #endregion // HasDataset

        #region Convenience property: RowCount

        /// <summary>
        /// Returns 0 when there is no dataset; otherwise it uses Length for rows and Fields.Length
        /// for columns.
        /// </summary>
        public int RowCount
        {
            get
            {
                if (_ds == null)
                {
                    return 0;
                }
                return _ds.Length;
            }
        }
        #endregion // RowCount

        #region Convenience property: ColumnCount

        public int ColumnCount
        {
            get
            {
                if (_ds == null)
                {
                    return 0;
                }
                return _ds.Fields.Length;
            }
        }
        #endregion // ColumnCount

        #region Convenience property: IsRunning

        /// <summary>
        /// Running and Cancelling are compared by equality, while Success and Failure are tested by
        /// type because they carry data in Item.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return (_runSession != null) && (_runSession.State == RunSessionState.Running);
            }
        }
        #endregion // IsRunning

        #region Convenience property: IsCancelling

        public bool IsCancelling
        {
            get
            {
                return (_runSession != null) && (_runSession.State == RunSessionState.Cancelling);
            }
        }
        #endregion // IsCancelling

        #region Convenience property: IsSuccess

        public bool IsSuccess
        {
            get
            {
                return (_runSession != null) && (_runSession.State is RunSessionState.Success);
            }
        }
        #endregion // IsSuccess

        #region Convenience property: IsFailure

        public bool IsFailure
        {
            get
            {
                return (_runSession != null) && (_runSession.State is RunSessionState.Failure);
            }

        }

        #endregion // IsFailure

    }
}
