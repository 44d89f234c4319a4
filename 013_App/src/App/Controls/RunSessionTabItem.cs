/*
 * Hosts one scheduled job as a WPF tab. It loads the job's project and parameter values, builds a
 * run session on a worker thread, runs it, and then shows either the result dataset in a grid or
 * the list of errors, with status lines and warnings added to a log box. The state fields
 * resultDataset, runErrors, runSession and warningsShown are shared by the run path, the clear and
 * reset methods, and the predicates such as HasDataset and IsBusy. Those predicates decide both
 * which commands are enabled, through the ShortcutManager status handler, and which elements
 * UpdateLayoutState shows. Steps from the job that match result field names are indexed per
 * column, offered in the grid's row context menu, and turned into RunRequested events when chosen.
 * Derived classes supply the action button setup, a session-changed hook, the pre-run hook that
 * LoadProject depends on, and the expected result kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.FSharp.Core;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Network;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Launcher;
using Morph.Scheduler;
using Morph.Wpf.Common.Utils;
using RunSession = Morph.Engine.RunSession.RunSession;

namespace App.Controls
{
    internal abstract partial class RunSessionTabItem : TabItem
    {
        #region Fields

        /// <summary>
        /// Upper limit on warning lines logged per run. Past it, one overflow line is written
        /// instead. The count is kept in warningsShown, which ClearResults, ClearSession and
        /// CompleteRun set back to zero.
        /// </summary>
        private const int MaxWarningsShown = 99;

        /// <summary>
        /// Brush applied by AddCommandItems to command menu items, but only to those that are
        /// enabled.
        /// </summary>
        private static readonly Brush commandForeground;

        private ScheduledJob taskItem;

        private TasksRepository<ScheduledJob> taskRepository;

        private ContextMenu contextMenu;

        /// <summary>
        /// This class only ever sets the field to null: when the job has no DisplayPath, or when
        /// OnBeforeRun throws. Any other value must come from a derived class. CanRun, RunOrPrompt
        /// and StartRun all refuse to run while it is null.
        /// </summary>
        protected Project project;

        /// <summary>
        /// Set when RunSessionFactory succeeds, and cleared by CompleteRun and ResetRun.
        /// GetElapsedText returns an empty string while it is null.
        /// </summary>
        private RunSession runSession;

        /// <summary>
        /// Kept after the session is created, so CancelRun can still cancel the command during the
        /// creation phase, before a session exists.
        /// </summary>
        private CreateRunSessionCommand runCommand;

        /// <summary>
        /// Name of the result table from a TableResult. The export methods pass it to the file
        /// helpers.
        /// </summary>
        private string tableName;

        /// <summary>
        /// A non-null value is what HasDataset tests. CanExport, CanViewResults and CanOpenTable
        /// additionally require it to be non-empty.
        /// </summary>
        private Dataset resultDataset;

        /// <summary>
        /// Errors from a failed session creation, kept in their returned order, or from a Failure
        /// state, stored in reverse. Null and empty both count as no errors.
        /// </summary>
        private List<Error> runErrors;

        private int warningsShown;

        /// <summary>
        /// Exists only while a run is active. LogRunStart creates it, and StopRefreshTimer stops it
        /// and drops the reference.
        /// </summary>
        private DispatcherTimer refreshTimer;

        /// <summary>
        /// Set by CompleteRun after the first run. From then on the run button shows its other
        /// caption.
        /// </summary>
        private bool hasRunOnce;

        private bool awaitingParameters;

        private bool hasError;

        /// <summary>
        /// One slot per field of resultDataset, in field order. A slot stays null when no step of
        /// the job matches that field's name.
        /// </summary>
        private List<NullParameterEditor>[] stepsByField;

        /// <summary>
        /// The top and bottom ratios are star weights restored by UpdateLayoutState. A splitter
        /// drag overwrites both. The defaults split the space evenly.
        /// </summary>
        private double topRowRatio = 0.5;

        private double bottomRowRatio = 0.5;

        public ShortcutManager commandBinder = new ShortcutManager();

        // The result grid is the 010 dataset grid, set into its host on the page (the page cannot name a type of the
        // namespace Views). That grid gives the focused row by GetCurrentColumn and the focused column by
        // GetCurrentRow, so the calls below ask it crosswise.
        private readonly global::Views.DatasetGridControl actionSelector = new global::Views.DatasetGridControl();

        #endregion

        #region Events

        private event ObjectEventHandler<ScheduledJob> ItemStateChanged;

        private event EventHandler Reset;

        private event EventHandler Refreshed;

        private event StringEventHandler MessageRaised;

        private event ObjectEventHandler<DatasetJobContext> RunRequested;

        /// <summary>
        /// The events are private, so outside code attaches and detaches through these Subscribe
        /// and Unsubscribe pairs.
        /// </summary>
        public void SubscribeItemStateChanged(ObjectEventHandler<ScheduledJob> handler)
        {
            ItemStateChanged += handler;
        }

        public void UnsubscribeItemStateChanged(ObjectEventHandler<ScheduledJob> handler)
        {
            ItemStateChanged -= handler;
        }

        public void SubscribeReset(EventHandler handler)
        {
            Reset += handler;
        }

        public void UnsubscribeReset(EventHandler handler)
        {
            Reset -= handler;
        }

        public void SubscribeRefreshed(EventHandler handler)
        {
            Refreshed += handler;
        }

        public void UnsubscribeRefreshed(EventHandler handler)
        {
            Refreshed -= handler;
        }

        public void SubscribeMessage(StringEventHandler handler)
        {
            MessageRaised += handler;
        }

        public void UnsubscribeMessage(StringEventHandler handler)
        {
            MessageRaised -= handler;
        }

        public void SubscribeCommandRequested(ObjectEventHandler<DatasetJobContext> handler)
        {
            RunRequested += handler;
        }

        public void UnsubscribeCommandRequested(ObjectEventHandler<DatasetJobContext> handler)
        {
            RunRequested -= handler;
        }

        /// <summary>
        /// The On* raisers use a null-conditional invoke, so raising an event with no subscribers
        /// does nothing.
        /// </summary>
        protected virtual void OnItemStateChanged(ScheduledJob job)
        {
            ItemStateChanged?.Invoke(this, new ObjectEventArgs<ScheduledJob>(job));
        }

        protected virtual void OnReset()
        {
            Reset?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnRefreshed()
        {
            Refreshed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnMessage(string message)
        {
            MessageRaised?.Invoke(this, new StringEventArgs(message));
        }

        protected virtual void OnRunRequested(DatasetJobContext context)
        {
            RunRequested?.Invoke(this, new ObjectEventArgs<DatasetJobContext>(context));
        }

        #endregion

        #region Constructor

        public RunSessionTabItem(ScheduledJob job, TasksRepository<ScheduledJob> repository, JobParameterList entries = null)
        {
            // Must run first, because every named element used below exists only after
            // InitializeComponent.
            InitializeComponent();
            actionSelectorHost.Content = actionSelector;
            // The job and the repository must be set before LoadItem, which reads both.
            SetTaskItem(job);
            SetTaskRepository(repository);
            LoadItem(entries);
            // Lets the grid ask, for each cell, whether copying is allowed there. The rule is in
            // HasCommandsAt.
            actionSelector.SetCanCopyCellProvider(HasCommandsAt);
            // The menu is rebuilt every time it opens, so its items always match the cell focused
            // at that moment.
            actionSelector.GetRowContextMenu().Opened += (sender, e) => RebuildActionMenu();
            InitializeActionButton(exportQlikButton);
            // Fills the parameter list with the job's linked jobs, without a separator.
            // UpdateLayoutState later decides whether the list is visible.
            AddCommandItems(parameterList.ItemsList.Items, GetTaskItem().LinkedJobs, false);
            // Registered after the items and the layout inputs exist, because RegisterCommands
            // ends by asking every command for its status.
            RegisterCommands();
            UpdateLayoutState();
        }

        #endregion

        #region Properties

        public ScheduledJob GetTaskItem()
        {
            return taskItem;
        }

        private void SetTaskItem(ScheduledJob job)
        {
            taskItem = job;
        }

        public TasksRepository<ScheduledJob> GetTaskRepository()
        {
            return taskRepository;
        }

        private void SetTaskRepository(TasksRepository<ScheduledJob> repository)
        {
            taskRepository = repository;
        }

        public ContextMenu GetContextMenu()
        {
            return contextMenu;
        }

        public void SetContextMenu(ContextMenu menu)
        {
            contextMenu = menu;
        }

        public bool IsAwaitingParameters()
        {
            return awaitingParameters;
        }

        public void SetAwaitingParameters(bool value)
        {
            awaitingParameters = value;
        }

        public bool HasError()
        {
            return hasError;
        }

        public void SetHasError(bool value)
        {
            hasError = value;
        }

        #endregion

        #region Overridables

        /// <summary>
        /// Lets the derived class configure the extra toolbar button. The same button is also bound
        /// to the "-P4" command and is visible only when errors exist.
        /// </summary>
        protected abstract void InitializeActionButton(IconTextControl button);

        protected abstract void OnSessionChanged();

        /// <summary>
        /// LoadProject calls this hook and treats any exception from it as a failed project load.
        /// </summary>
        protected virtual void OnBeforeRun()
        {
        }

        /// <summary>
        /// Passed to CreateRunCommand as the kind of result the session should produce. The base
        /// class asks for no result.
        /// </summary>
        protected virtual RunSessionExpectedResult GetExpectedResult()
        {
            return RunSessionExpectedResult.NoResult;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Binds each command key to one or more UI elements, attaches the status and execute
        /// handlers, and then requests status for all commands, so every element starts with the
        /// correct enabled state.
        /// </summary>
        private void RegisterCommands()
        {
            commandBinder.Register("-P0", runButton, null);
            commandBinder.Register("-P1PV", stopButton, null);
            commandBinder.Register("-P2ShiR", new UIElement[] { closeButton, toolbarButton });
            commandBinder.Register("-P3Excel-CSV", viewDataButton, null);
            commandBinder.Register("-P3CSV", openDatasetButton, null);
            commandBinder.Register("-P3SURL", saveDatasetButton, null);
            commandBinder.Register("-P3PHB", previewButton, null);
            commandBinder.Register("-P4", exportQlikButton, null);
            commandBinder.Register("-P3SavedData", exportTextMenuItem, null);
            commandBinder.Register("-P9CtrlC-P9CtrlV-P9CtrlX", exportExcelMenuItem, null);
            commandBinder.Register("-P3Downloads", exportTableauMenuItem, null);
            commandBinder.Register("-P3Tableau", exportQlikMenuItem, null);
            commandBinder.Register("-P2Space", exportDatasetMenuItem, null);
            commandBinder.SetHostElement(this);
            commandBinder.AddDiagramRequestedHandler(new CanExecuteHandler(OnCommandStatus));
            commandBinder.AddTriggeredHandler(new CommandExecutedHandler(OnCommandExecuted));
            UpdateCommands();
        }

        private void UpdateCommands()
        {
            commandBinder.RequestAll();
        }

        /// <summary>
        /// The flag passed to SetIsHandled is the command's availability. For example, "-P0" is
        /// available only when CanRun is true, meaning a project is loaded and the job is not busy.
        /// Keys not listed leave the event untouched.
        /// </summary>
        private void OnCommandStatus(object sender, StatusEventArgs e)
        {
            switch (e.GetMessage())
            {
                case "-P0":
                    e.SetIsHandled(CanRun());
                    break;
                case "-P1PV":
                    e.SetIsHandled(IsRunning());
                    break;
                case "-P2ShiR":
                    e.SetIsHandled(true);
                    break;
                case "-P3Excel-CSV":
                    e.SetIsHandled(true);
                    break;
                case "-P3CSV":
                    e.SetIsHandled(CanViewResults());
                    break;
                case "-P3SURL":
                    e.SetIsHandled(CanOpenTable());
                    break;
                case "-P3PHB":
                    e.SetIsHandled(HasAnyOutcome());
                    break;
                case "-P4":
                    e.SetIsHandled(ShowErrorPanel());
                    break;
                // All five export keys share one availability rule: a result dataset that exists
                // and is not empty.
                case "-P3SavedData":
                case "-P9CtrlC-P9CtrlV-P9CtrlX":
                case "-P3Downloads":
                case "-P3Tableau":
                case "-P2Space":
                    e.SetIsHandled(CanExport());
                    break;
            }
        }

        /// <summary>
        /// The "-P0" key starts a run without the schedule text in the log. RunOrPrompt is the path
        /// that can pass true instead.
        /// </summary>
        private void OnCommandExecuted(object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                case "-P0":
                    StartRun(false);
                    break;
                case "-P1PV":
                    CancelRun();
                    break;
                case "-P2ShiR":
                    ResetRun(true);
                    break;
                case "-P3Excel-CSV":
                    EditCommands();
                    break;
                case "-P3CSV":
                    CopyResultsToClipboard();
                    break;
                case "-P3SURL":
                    JumpToRow();
                    break;
                case "-P3PHB":
                    ClearSession();
                    break;
                case "-P4":
                    OnSessionChanged();
                    break;
                case "-P3SavedData":
                    ExportToText();
                    break;
                case "-P9CtrlC-P9CtrlV-P9CtrlX":
                    ExportToExcel();
                    break;
                case "-P3Downloads":
                    ExportToDatasetFile();
                    break;
                case "-P3Tableau":
                    ExportToTableau();
                    break;
                case "-P2Space":
                    ExportToQlik();
                    break;
            }
        }

        #endregion

        #region Refresh Timer

        private void StartRefreshTimer()
        {
            // Each tick raises Refreshed, so listeners can read live values such as GetElapsedText
            // while the run is in progress.
            refreshTimer = ControlFactory.CreateTimer(500, true, OnRefreshTimerTick);
        }

        private void StopRefreshTimer()
        {
            if (refreshTimer != null)
            {
                refreshTimer.Stop();
                refreshTimer = null;
            }
        }

        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            OnRefreshed();
        }

        #endregion

        #region WPF Events

        /// <summary>
        /// Selects this tab before opening its context menu, so the menu's actions apply to the tab
        /// that was clicked.
        /// </summary>
        private void OnHeaderPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TabControl tabControl = WpfUtil.FindParentByType<TabControl>(this);
            if (tabControl.SelectedItem != this)
            {
                tabControl.SelectedItem = this;
            }
            if (GetContextMenu() != null)
            {
                GetContextMenu().IsOpen = true;
            }
        }

        private void OnRowSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Heights are stored as fractions of the grid's height. For example, a 200 px bottom
            // row in a 600 px grid gives about 0.33, which UpdateLayoutState reuses as a star
            // weight.
            bottomRowRatio = bottomRow.ActualHeight / splitGrid.ActualHeight;
            topRowRatio = topRow.ActualHeight / splitGrid.ActualHeight;
        }

        private void OnShowMessageRequested(object sender, ObjectEventArgs<Tuple<string, string>> e)
        {
            AppState.OpenProject(e.Object.Item1, e.Object.Item2, null);
        }

        public void ResizeLeftColumn(double width)
        {
            if (width <= 0.0)
            {
                return;
            }
            // The left column may take the width left after the splitter, the right column's
            // minimum and a 20 px margin, clamped at zero. For example, width 900 with splitter 5
            // and a right minimum of 300 gives 575.
            double maxWidth = Math.Max(0.0, width - splitterColumn.ActualWidth - rightColumn.MinWidth - 20.0);
            leftColumn.MaxWidth = maxWidth;
            // Only a column that is wider than the new cap is shrunk. Narrower columns keep their
            // width.
            if (leftColumn.ActualWidth > maxWidth)
            {
                leftColumn.Width = new GridLength(maxWidth);
            }
        }

        #endregion

        #region Layout

        private void UpdateLayoutState()
        {
            // Any outcome, whether a dataset or errors, opens the lower half of the split. Without
            // one, the lower rows collapse to zero height and the top row takes all the space.
            bool hasOutcome = HasDataset() || HasRunErrors();
            WpfUtil.SetVisibility(hasOutcome, new UIElement[] { rowSplitter });
            // While the job is preparing, running or cancelling, the stop button and button panel
            // are shown in place of the close button.
            WpfUtil.SetVisibility(IsBusy(), new UIElement[] { buttonPanel, stopButton });
            WpfUtil.SetVisibility(!IsBusy(), new UIElement[] { closeButton });
            WpfUtil.SetVisibility(hasOutcome, new UIElement[] { errorGrid });
            WpfUtil.SetVisibility(HasRunErrors(), new UIElement[] { errorList, exportQlikButton });
            WpfUtil.SetVisibility(HasDataset(), new UIElement[] { actionSelector, datasetFieldList, openDatasetButton, saveDatasetButton, viewDataButton, datasetIndicator });
            WpfUtil.SetVisibility(statusImage.Source != null, new UIElement[] { statusImage });
            // When the editor has no entries, a message replaces the parameter editor.
            bool hasEntries = !CollectionUtil.IsListNullOrEmpty(parameterEditor.GetEntries());
            WpfUtil.SetVisibility(hasEntries, new UIElement[] { parameterEditor });
            WpfUtil.SetVisibility(!hasEntries, new UIElement[] { emptyMessageText });
            headerRow.Height = hasOutcome ? GridLength.Auto : new GridLength(0.0);
            bottomRow.Height = hasOutcome ? new GridLength(bottomRowRatio, GridUnitType.Star) : new GridLength(0.0);
            topRow.Height = hasOutcome ? new GridLength(topRowRatio, GridUnitType.Star) : new GridLength(1.0, GridUnitType.Star);
            bottomRow.MinHeight = hasOutcome ? 100 : 0;
            // The message box gets a bottom border only when something sits below it or a run is
            // active.
            messageBox.BorderThickness = hasOutcome || IsBusy() ? new Thickness(0.0, 0.0, 0.0, 1.0) : new Thickness(0.0);
            parameterEditor.IsEnabled = !IsBusy();
            runButton.Content = hasRunOnce ? "- Key Value Search" : "+ Key Value Search";
            // The linked-job list appears only when a dataset exists and the job has at least one
            // linked job.
            WpfUtil.SetVisibility(HasDataset() && !CollectionUtil.IsListNullOrEmpty(GetTaskItem().LinkedJobs), new UIElement[] { parameterList });
            WpfUtil.EnableControls(CanExport(), new UIElement[] { datasetFieldList });
        }

        public void RefreshUi()
        {
            // Dispatcher.Invoke makes the method callable from worker threads. It blocks until the
            // UI thread has done the update.
            Dispatcher.Invoke(() =>
            {
                UpdateLayoutState();
                UpdateCommands();
            });
        }

        #endregion

        #region Project

        protected void LoadProject()
        {
            // An empty DisplayPath means there is no project to load. Such a job can never run,
            // because project stays null.
            if (!string.IsNullOrEmpty(GetTaskItem().DisplayPath))
            {
                try
                {
                    OnBeforeRun();
                }
                catch (Exception ex)
                {
                    // A failed load leaves project null. It also writes the reason to the log and
                    // marks the tab with the warning icon and the error flag.
                    project = null;
                    ShowErrorMessage("Failed to load project " + GetTaskItem().DisplayPath + ": " + ex.Message);
                    statusImage.ToolTip = "Job failed";
                    statusImage.Source = IconLoader.Load("Warning");
                    SetHasError(true);
                }
            }
            else
            {
                project = null;
            }
        }

        public void LoadItem(JobParameterList entries)
        {
            LoadProject();
            // The job is refreshed from the repository before its parameters, close-on-success
            // flag and name are read below.
            GetTaskItem().Refresh(GetTaskRepository());
            parameterEditor.SetProject(project);
            // Entries passed by the caller take priority. Otherwise the editor starts from the
            // result of Copy() on the job's stored Parameters.
            parameterEditor.SetEntries(entries ?? GetTaskItem().Parameters.Copy());
            SetCloseOnSuccess(GetTaskItem().CloseOnSuccess);
            titleText.Text = GetTaskItem().DisplayName;
            titleText.ToolTip = GetTaskItem().DisplayName;
        }

        public void ReloadDataset()
        {
            LoadProject();
            // The entries are captured before SetProject and put back after it, so values typed
            // into the editor survive the reload. When the editor had no entries, whatever
            // SetProject leaves stays in place.
            JobParameterList entries = !CollectionUtil.IsListNullOrEmpty(parameterEditor.GetEntries()) ? parameterEditor.GetEntries().Copy() : null;
            parameterEditor.SetProject(project);
            if (entries != null)
            {
                parameterEditor.SetEntries(entries);
            }
        }

        #endregion

        #region Run

        public void RunOrPrompt(bool forcePrompt, bool showSchedule)
        {
            if (project == null)
            {
                return;
            }
            if (!CollectionUtil.IsListNullOrEmpty(GetTaskItem().Parameters))
            {
                // A prompt is needed when the job asks for it, when the caller forces it, or when
                // any stored value is null or empty. In that case the tab waits for the user to
                // press run instead of starting.
                if (GetTaskItem().PromptParameters | forcePrompt || GetTaskItem().Parameters.Any(p => string.IsNullOrEmpty(p.Value)))
                {
                    ClearResults();
                    statusImage.Source = IconLoader.Load("Parameters");
                    statusImage.ToolTip = "Parameter values required";
                    SetAwaitingParameters(true);
                    UpdateLayoutState();
                    UpdateCommands();
                    return;
                }
            }
            StartRun(showSchedule);
        }

        private CreateRunSessionCommand CreateRunCommand(Model model, DataConnectorCollection connectors, AssignedParameter[] parameters, RunSessionExpectedResult expectedResult, ISharedMemoryShim sharedMemory, MutableStateProviderBase stateProvider, ISslCertificateValidator certificateValidator)
        {
            // Each run gets a new launcher over shared memory from the state provider, the data
            // type map, and no input container builder.
            CreateRunSessionCommand command = CreateRunSessionCommandModule.createDefault(model, connectors, DataTypesMapStorage.GetDataTypesMap(), EngineClient.NewLauncher(new RunEnv(sharedMemory)), ConnectionRequest.CreateDefault(), stateProvider, certificateValidator, FSharpOption<IRunSessionInputContainerBuilder>.None);
            command.DatasetCacheMode = DatasetCacheMode.NoCache;
            command.AssignedParameters = parameters;
            command.ExpectedResult = expectedResult;
            command.UploadedFiles = UploadRunSessionContext.Empty;
            // Progress<T> captures the current synchronization context when it is constructed.
            // Created here on the UI thread, its callbacks are posted back to that thread.
            command.ProgressProviders.OnStatusUpdated = FSharpOption<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>>.Some(new Progress<RunSessionProgress<RunProjectStatusEventArgs>>(OnStatusUpdated));
            command.ProgressProviders.OnActionCompleted = FSharpOption<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>>.Some(new Progress<RunSessionProgress<RunActionCompletedEventArgs>>(OnActionCompleted));
            return command;
        }

        public async void StartRun(bool showSchedule)
        {
            // The project is reloaded before each run, so edits to the project file are picked up.
            // A failed reload ends the run here.
            ReloadDataset();
            if (project == null)
            {
                return;
            }
            try
            {
                // Invalid parameter input stops the run before any state changes. The finally
                // block still refreshes the layout.
                if (!parameterEditor.Validate())
                {
                    return;
                }
                SetAwaitingParameters(false);
                ClearResults();
                GetTaskItem().IsPreparingOrRunning = true;
                OnItemStateChanged(GetTaskItem());
                UpdateCommands();
                // Job values come first and editor entries override them by name. For example, job
                // {A=1, B=2} with editor entry B=5 gives A=1, B=5. Duplicate names in the job's
                // Parameters make ToDictionary throw, which sends control to the catch block.
                Dictionary<string, string> values = GetTaskItem().Parameters.ToDictionary(p => p.Name, p => p.Value);
                if (parameterEditor.GetEntries().Count > 0)
                {
                    foreach (NameValueSetting entry in parameterEditor.GetEntries().Copy())
                    {
                        values[entry.Name] = entry.Value;
                    }
                }
                AssignedParameter[] assignedParameters = values.Select(pair => new AssignedParameter(pair.Key, pair.Value)).ToArray();
                RunSessionExpectedResult expectedResult = GetExpectedResult();
                runCommand = CreateRunCommand(new Model(project.StartModule), ApplicationState.GetDataConnectors().Clone(), assignedParameters, expectedResult, LauncherServerConnectionProvider.CreateSharedMemory(ApplicationState.GetStateProvider()), ApplicationState.GetStateProvider(), SslManager.Instance);
                // Session creation runs on the thread pool, off the UI thread. Warnings it returns
                // are logged whether creation succeeded or failed.
                var (result, warnings) = await Task.Run(() => RunSessionFactory.create(runCommand));
                AppendWarnings(warnings);
                if (result.IsOk)
                {
                    runSession = result.ResultValue;
                    GetTaskItem().Session = runSession;
                    LogRunStart(showSchedule);
                    SessionRunner.AddWarningHandler(OnRunWarning);
                    // CompleteRun does its UI work through Dispatcher.Invoke, so it does not
                    // depend on which thread the continuation uses. If RunAsync faults,
                    // task.Result throws inside the continuation, and the await sends control to
                    // the catch block.
                    await SessionRunner.RunAsync(runSession).ContinueWith(task => CompleteRun(task.Result));
                    SessionRunner.RemoveWarningHandler(OnRunWarning);
                }
                else
                {
                    // Creation errors keep their returned order. Errors from a Failure state, in
                    // contrast, are reversed in CompleteRun.
                    runErrors = result.ErrorValue.ToList();
                    Dispatcher.Invoke(new Action(ShowErrors));
                    AppendLog(string.Format("{0} errors returned when running.", runErrors.Count));
                    SetHasError(true);
                }
            }
            catch (Exception ex)
            {
                AppendLog(ex.Message);
                statusImage.ToolTip = "Job failed";
                statusImage.Source = IconLoader.Load("Warning");
                SetHasError(true);
            }
            finally
            {
                // Whatever the outcome, the job leaves the busy state and listeners hear about it.
                GetTaskItem().IsPreparingOrRunning = false;
                UpdateLayoutState();
                UpdateCommands();
                OnItemStateChanged(GetTaskItem());
            }
        }

        private void OnRunWarning(object sender, ObjectEventArgs<Warning> e)
        {
            AppendWarnings(new Warning[] { e.Object });
        }

        private void AppendWarnings(Warning[] warnings)
        {
            if (CollectionUtil.IsListNullOrEmpty(warnings))
            {
                return;
            }
            // The counter grows by the whole batch before the check. A batch that crosses the
            // limit is therefore not logged line by line.
            warningsShown += warnings.Length;
            if (warningsShown <= MaxWarningsShown)
            {
                foreach (Warning warning in warnings)
                {
                    string location = warning.Location != null ? "Location: " + warning.Location.Description : string.Empty;
                    string line = "- " + location + "\r " + warning.Message;
                    AppendLog(line);
                }
                return;
            }
            // Only the batch that first crosses the limit writes the overflow line. For example,
            // at 97 a batch of 3 reaches 100, and because 97 is within the limit, the notice is
            // logged. Later batches stay silent.
            if (warningsShown - warnings.Length <= MaxWarningsShown)
            {
                AppendLog($"More than {MaxWarningsShown} warnings  encountered.");
            }
        }

        private void LogRunStart(bool showSchedule)
        {
            // The timer is created through the dispatcher, so it belongs to the UI thread even
            // when this runs elsewhere.
            Dispatcher.Invoke(new Action(StartRefreshTimer));
            GetTaskItem().IsPreparingOrRunning = true;
            GetTaskItem().NotifyStateChanged();
            if (showSchedule)
            {
                AppendLog("Project running: " + GetTaskItem().Schedule.Description);
            }
            else
            {
                AppendLog("Project running ");
            }
            AppendLog("Starting module: " + runSession.Model.Module.DisplayName + " in project: " + runSession.Model.Module.Project.FilePath);
            // Only parameters with a value in ResultOverride are logged. Each one gets its own
            // indented line.
            foreach (ParameterBase parameter in runSession.AlteredParameters)
            {
                if (OptionExt.IsSome(parameter.ResultOverride))
                {
                    AppendLog($"     + CLI: {parameter}, Value: {parameter.ResultOverride.Value}");
                }
            }
        }

        private void OnStatusUpdated(RunSessionProgress<RunProjectStatusEventArgs> progress)
        {
            GetTaskItem().NotifyStateChanged();
            AppendLog(progress.ProgressValue.Status);
            // Status lines always go to the log. They are raised as messages only when the
            // progress asks for a notification.
            if (progress.ProgressValue.ShowNotification)
            {
                OnMessage(progress.ProgressValue.Status);
            }
        }

        private void OnActionCompleted(RunSessionProgress<RunActionCompletedEventArgs> progress)
        {
            ActionBase action = progress.ProgressValue.Action;
            AppendWarnings(action.RunWarnings);
        }

        private void CompleteRun(RunSessionState state)
        {
            // Outcome state is cleared first, so a state that is neither Success nor Failure
            // leaves the tab with no dataset and no errors.
            StopRefreshTimer();
            GetTaskItem().IsPreparingOrRunning = false;
            GetTaskItem().NotifyStateChanged();
            tableName = null;
            resultDataset = null;
            runErrors = null;
            warningsShown = 0;
            SetHasError(false);
            if (runSession != null)
            {
                if (state is RunSessionState.Success success)
                {
                    // Only a table result yields a dataset. A success of any other kind still
                    // calls ShowResults, but with no dataset.
                    if (success.Item is RunSessionSuccessResult.TableResult tableResult)
                    {
                        var table = tableResult.Item.Table;
                        tableName = table.Name;
                        resultDataset = table.Output.Dataset;
                    }
                    Dispatcher.Invoke(new Action(ShowResults));
                    AppendLog("Project ran successfully");
                }
                else if (state is RunSessionState.Failure failure)
                {
                    runErrors = failure.Item.ToList();
                    runErrors.Reverse();
                    Dispatcher.Invoke(new Action(ShowErrors));
                    AppendLog(string.Format("{0} errors returned when running.", runErrors.Count));
                    SetHasError(true);
                }
                runSession = null;
            }
            // Set on every completion, whatever the outcome. It switches the run button caption.
            hasRunOnce = true;
            ModelServices.InvalidateAllActions(project.StartModule);
            GetTaskItem().Session = null;
        }

        private void ShowResults()
        {
            // With close-on-success checked, a successful run resets the tab instead of showing
            // the results, and no confirmation is asked.
            if (IsCloseOnSuccessChecked())
            {
                ResetRun(false);
                return;
            }
            statusLabel.Content = "Results";
            actionSelector.LoadDataset(resultDataset);
            // The step index must be rebuilt for the new dataset's fields before the context menu
            // or the copy rule asks for it.
            BuildStepIndex();
            UpdateLayoutState();
            OnRefreshed();
        }

        private void ShowErrors()
        {
            statusLabel.Content = "Errors";
            errorList.SetProject(project);
            errorList.SetContextText(AppState.GetEnvironment());
            errorList.ShowEvents(runErrors);
            // ShowErrors also runs with an empty list. In that case it removes the status icon
            // instead of showing a count of zero.
            if (HasRunErrors())
            {
                statusImage.ToolTip = ContractsUtil.QuantityString(runErrors.Count, "error");
                statusImage.Source = IconLoader.Load("Warning");
            }
            else
            {
                statusImage.ToolTip = null;
                statusImage.Source = null;
            }
            UpdateLayoutState();
            OnRefreshed();
        }

        public void CancelRun()
        {
            // The command is cancelled even when no session exists yet. The session is cancelled,
            // and the results cleared, only while the job is marked as running.
            runCommand?.Cancel();
            if (GetTaskItem().IsPreparingOrRunning)
            {
                runSession?.Cancel();
                GetTaskItem().IsPreparingOrRunning = false;
                GetTaskItem().NotifyStateChanged();
                ClearResults();
            }
        }

        public void ResetRun(bool confirm)
        {
            // Confirmation is asked only when the caller requests it and the job is still running.
            // Answering no leaves everything as it is.
            if (confirm && GetTaskItem().IsPreparingOrRunning && !MessageDialogs.ConfirmYesNo(Localizer.Localize("The job is still running. Stop it?"), this))
            {
                return;
            }
            CancelRun();
            OnReset();
            resultDataset = null;
            runSession = null;
            commandBinder.Reset();
            OnReset();
        }

        public void ClearResults()
        {
            // Clears the log, the grid and the outcome state, and resets the error flag, leaving
            // the tab ready for a new run.
            StopRefreshTimer();
            statusImage.Source = null;
            statusImage.ToolTip = null;
            messageBox.Clear();
            actionSelector.ClearGrid();
            resultDataset = null;
            runErrors = null;
            warningsShown = 0;
            SetHasError(false);
            UpdateLayoutState();
            UpdateCommands();
            OnRefreshed();
        }

        /// <summary>
        /// Unlike ClearResults, this keeps the log text and the error flag, and refreshes the job
        /// from its own state rather than from the repository.
        /// </summary>
        private void ClearSession()
        {
            StopRefreshTimer();
            GetTaskItem().Refresh();
            statusImage.Source = null;
            actionSelector.ClearGrid();
            resultDataset = null;
            runErrors = null;
            warningsShown = 0;
            UpdateLayoutState();
            UpdateCommands();
            OnRefreshed();
        }

        private async void CopyResultsToClipboard()
        {
            // The guard ensures a non-empty dataset, so the field count used for the columns below
            // is safe to read.
            if (CanViewResults())
            {
                await ClipboardActions.CopyRowsAsync(actionSelector.Grid, true, CollectionUtil.IntList(0, resultDataset.FieldNames.Length - 1, 1));
            }
        }

        private void JumpToRow()
        {
            actionSelector.SetCurrentRow(1000);
        }

        #endregion

        #region Messages

        public void AppendLog(string message)
        {
            // Marshalled through the dispatcher, so worker threads and progress callbacks can log
            // directly. The call waits until the text is appended.
            Dispatcher.Invoke(() => messageBox.AppendText(message + Environment.NewLine));
        }

        private void ShowErrorMessage(string text)
        {
            Dispatcher.Invoke(() => messageBox.AppendText(text + Environment.NewLine));
        }

        #endregion

        #region State

        public bool IsCloseOnSuccessChecked()
        {
            return keepOpenToggle.IsChecked.Value;
        }

        public void SetCloseOnSuccess(bool value)
        {
            keepOpenToggle.IsChecked = value;
        }

        /// <summary>
        /// Formats the session's elapsed time as hours:minutes:seconds, with hours taken from the
        /// whole span. For example, 3725 s gives "1:02:05" and 90000 s gives "25:00:00". Zero gives
        /// an empty string, and anything under a second gives "&lt; 1 sec".
        /// </summary>
        public string GetElapsedText()
        {
            if (runSession == null)
            {
                return string.Empty;
            }
            TimeSpan elapsed = FSharpUtil.FromOption(runSession.Elapsed);
            if (elapsed == TimeSpan.Zero)
            {
                return string.Empty;
            }
            if (elapsed.TotalSeconds < 1.0)
            {
                return "< 1 sec";
            }
            return string.Format("{0}:{1:00}:{2:00}", (int)Math.Floor(elapsed.TotalHours), elapsed.Minutes, elapsed.Seconds);
        }

        /// <summary>
        /// Cancelling counts as busy, so run and close stay unavailable until cancelling ends.
        /// </summary>
        public bool IsBusy()
        {
            return GetTaskItem().IsPreparingOrRunning || GetTaskItem().IsCancelling;
        }

        public bool CanRun()
        {
            return project != null && !IsBusy();
        }

        public bool IsRunning()
        {
            return GetTaskItem().IsPreparingOrRunning;
        }

        /// <summary>
        /// CanViewResults, CanOpenTable and CanExport apply the same test: the dataset exists and
        /// is not empty.
        /// </summary>
        public bool CanViewResults()
        {
            return HasDataset() && !resultDataset.IsEmpty;
        }

        public bool CanOpenTable()
        {
            return HasDataset() && !resultDataset.IsEmpty;
        }

        public bool HasAnyOutcome()
        {
            return HasDataset() || HasRunErrors();
        }

        public bool ShowErrorPanel()
        {
            return HasRunErrors();
        }

        public bool HasRunErrors()
        {
            return !CollectionUtil.IsListNullOrEmpty(runErrors);
        }

        /// <summary>
        /// A null error list and an empty one both give zero.
        /// </summary>
        public int GetErrorCount()
        {
            if (!HasRunErrors())
            {
                return 0;
            }
            return runErrors.Count;
        }

        public bool HasDataset()
        {
            return resultDataset != null;
        }

        public int GetRowCount()
        {
            if (resultDataset != null)
            {
                return resultDataset.Length;
            }
            return 0;
        }

        public int GetFieldCount()
        {
            if (resultDataset != null)
            {
                return resultDataset.Fields.Length;
            }
            return 0;
        }

        public bool CanExport()
        {
            return HasDataset() && !resultDataset.IsEmpty;
        }

        #endregion

        #region Export

        private void ExportToText()
        {
            if (CanExport())
            {
                // Every export method re-checks CanExport and passes the table name and the owning
                // window to the helper.
                FileExportHelper.ExportToTextFile(resultDataset, tableName, Window.GetWindow(this));
            }
        }

        private void ExportToExcel()
        {
            if (CanExport())
            {
                FileExportHelper.ExportExcelSpreadsheet(resultDataset, tableName, Window.GetWindow(this));
            }
        }

        private void ExportToTableau()
        {
            if (CanExport())
            {
                FileExportHelper.ExportToTableau(resultDataset, tableName, Window.GetWindow(this));
            }
        }

        private void ExportToQlik()
        {
            if (CanExport())
            {
                // The last export method also passes the job's DisplayPath to the helper.
                FileExportHelper.ExportToQlik(resultDataset, tableName, GetTaskItem().DisplayPath, Window.GetWindow(this));
            }
        }

        private void ExportToDatasetFile()
        {
            if (CanExport())
            {
                FileExportHelper.ExportToDatasetFile(resultDataset, null, tableName, Window.GetWindow(this));
            }
        }

        #endregion

        #region Command Menus

        private List<NullParameterEditor> GetStepsForField(int index)
        {
            // The range check includes both ends, 0 to Length - 1. Any index outside it, or a
            // missing index, yields null instead of throwing.
            if (!CollectionUtil.IsListNullOrEmpty(stepsByField) && NumberUtil.IsBetween(index, 0, stepsByField.Length - 1, true, true))
            {
                return stepsByField[index];
            }
            return null;
        }

        private void BuildStepIndex()
        {
            if (resultDataset != null)
            {
                // A step is listed under each field whose name it matches. For example, with
                // fields [Id, Email] and one step matching Email, the result is [null, [step]].
                stepsByField = new List<NullParameterEditor>[resultDataset.Fields.Length];
                for (int i = 0; i <= resultDataset.Fields.Length - 1; i++)
                {
                    foreach (NullParameterEditor step in GetTaskItem().Steps)
                    {
                        if (step.Matches(resultDataset.Fields[i].Name))
                        {
                            if (stepsByField[i] == null)
                            {
                                stepsByField[i] = new List<NullParameterEditor>();
                            }
                            stepsByField[i].Add(step);
                        }
                    }
                }
                return;
            }
            stepsByField = null;
        }

        private void EditCommands()
        {
            // The job is looked up by ID first, so the dialog is never opened for a job that has
            // been removed from the repository.
            if (GetTaskRepository().SpaceTasks.GetJobById(GetTaskItem().ID) == null)
            {
                MessageDialogs.ShowError(string.Format("Job {0} was not found.", StringUtil.InDoubleQuotes(GetTaskItem().DisplayName)), this);
                return;
            }
            // Field names are passed only when a dataset exists. Otherwise null is passed. The
            // items are refreshed afterwards, because the dialog may have changed the job's steps
            // and linked jobs.
            JobCommandsDialog.Show(GetTaskItem(), GetTaskRepository(), resultDataset?.FieldNames, Window.GetWindow(this));
            RefreshItems();
        }

        public void RefreshItems()
        {
            AddCommandItems(parameterList.ItemsList.Items, GetTaskItem().LinkedJobs, false);
            UpdateCommands();
            BuildStepIndex();
            // Redrawing the grid makes it re-ask HasCommandsAt with the new step index.
            actionSelector.RefreshGrid();
        }

        private bool HasCommandsAt(int column, int row)
        {
            // Through the crosswise getter, copying is allowed only in the focused row and only in
            // columns that have at least one matching step.
            return actionSelector.GetCurrentColumn() == row && !CollectionUtil.IsListNullOrEmpty(GetStepsForField(column));
        }

        protected void RebuildActionMenu()
        {
            // The crosswise getter returns the focused column here, so the menu offers the steps
            // that matched that column's field.
            List<NullParameterEditor> steps = GetStepsForField(actionSelector.GetCurrentRow());
            if (GetTaskItem() != null && !CollectionUtil.IsListNullOrEmpty(steps))
            {
                AddCommandItems(actionSelector.GetRowContextMenu().Items, new ElementCollection<NullParameterEditor>(steps), true);
                return;
            }
            RemoveCommandItems(actionSelector.GetRowContextMenu().Items);
        }

        private void AddCommandItems<TCommand>(ItemCollection items, ElementCollection<TCommand> commands, bool withSeparator) where TCommand : CommandBase, new()
        {
            // Earlier command items are removed first, so repeated calls replace the items instead
            // of adding more.
            RemoveCommandItems(items);
            if (withSeparator)
            {
                // The separator is given a name so that RemoveCommandItems can find and remove it
                // later.
                items.Add(new Separator { Name = "CommandSeparator" });
            }
            if (!CollectionUtil.IsListNullOrEmpty(commands))
            {
                foreach (TCommand command in commands)
                {
                    // The context is built at click time, so it carries the dataset current at the
                    // click and the focused row index from the crosswise getter.
                    IconMenuItem menuItem = ControlFactory.CreateAppIconMenuItem(command.Name, command.Image, null, command, (sender, e) => OnRunRequested(new DatasetJobContext(GetTaskItem(), command, resultDataset, actionSelector.GetCurrentColumn())));
                    // Items are enabled only when the application allows commands to run. The
                    // special foreground is applied only to enabled items.
                    menuItem.IsEnabled = AppState.CanExecuteCommands();
                    if (menuItem.IsEnabled)
                    {
                        menuItem.Foreground = commandForeground;
                    }
                    items.Add(menuItem);
                }
            }
        }

        public static void RemoveCommandItems(ItemCollection items)
        {
            // Walks backwards, so each RemoveAt leaves the indexes still to be visited unchanged.
            // Only menu items tagged with a CommandBase and the named separator are removed. All
            // other items stay.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i] is MenuItem menuItem)
                {
                    if (menuItem.Tag is CommandBase)
                    {
                        items.RemoveAt(i);
                    }
                }
                else if (items[i] is Separator separator && separator.Name == "CommandSeparator")
                {
                    items.RemoveAt(i);
                }
            }
        }

        #endregion
    }
}
