/*
 * Main window of a job launcher. It loads scheduled jobs from a tasks repository into JobListView,
 * filters them by the tags panel, runs them in run-session tabs added to the JobList tab control,
 * and shows job, tab and server state in the status bar and the tray icon. OnInitialized wires
 * everything in a fixed order: context menus, layout, repository, scheduler, filter, server state,
 * then command bindings. Commands travel by name through ShortcutManager into three handlers: an
 * enabled check, a state query and an execute dispatch. Job property changes and scheduler starts
 * are passed to the UI thread through Dispatcher.Invoke. Closing the window hides it to the tray
 * unless a shutdown was requested and confirmed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.PluralProvider;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;
using StringCollection = Morph.CSContracts.StringCollection;

namespace App.Controls
{
    internal sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Command names are resource strings. OnCommandCanExecute, OnCommandQueryState and
        /// OnCommandExecuted match an incoming name against these fields by string equality in
        /// if/else chains. If two fields ever held the same text, only the first matching branch
        /// would run.
        /// </summary>
        private static readonly string NewJobCommand = ResourceStrings.Get(-1182729612);
        private static readonly string NewProjectJobCommand = ResourceStrings.Get(-1182729661);
        private static readonly string NewPythonJobCommand = ResourceStrings.Get(-1182729643);
        private static readonly string EditJobCommand = ResourceStrings.Get(-1182729562);
        private static readonly string CopyJobCommand = ResourceStrings.Get(-1182729549);
        private static readonly string DeleteJobCommand = ResourceStrings.Get(-1182729537);
        private static readonly string EditTagsCommand = ResourceStrings.Get(-1182729590);
        private static readonly string ServerLinkCommand = ResourceStrings.Get(-1182729571);
        private static readonly string RefreshServerCommand = ResourceStrings.Get(-1182729489);
        private static readonly string OpenProjectCommand = ResourceStrings.Get(-1182729532);
        private static readonly string OpenScriptCommand = ResourceStrings.Get(-1182729514);
        private static readonly string RunJobCommand = ResourceStrings.Get(-1182734038);
        private static readonly string RunAndCloseCommand = ResourceStrings.Get(-1182729935);
        private static readonly string RunWithParametersCommand = ResourceStrings.Get(-1182734028);
        private static readonly string CancelJobCommand = ResourceStrings.Get(-1182730483);
        private static readonly string EditJobCommandsCommand = ResourceStrings.Get(-1182729981);
        private static readonly string ExitCommand = ResourceStrings.Get(-1182729968);
        private static readonly string CloseTabCommand = ResourceStrings.Get(-1182730472);
        private static readonly string CloseAllTabsCommand = ResourceStrings.Get(-1182729955);
        private static readonly string CloseOtherTabsCommand = ResourceStrings.Get(-1182729874);
        private static readonly string CloseFinishedTabsCommand = ResourceStrings.Get(-1182729912);

        /// <summary>
        /// Assigned once in OnInitialized through SetTaskRepository and null before that. Every
        /// method that reads it, such as UpdateJobListView, the job creation methods and the
        /// filter, must therefore run after initialization.
        /// </summary>
        private TasksRepository<ScheduledJob> _taskRepository;

        /// <summary>
        /// Set only by RequestShutdown. OnClosing reads it to choose between hiding to the tray and
        /// really closing, and resets it when the user declines the confirmation. RestoreWindow
        /// refuses to show the window while it is set.
        /// </summary>
        bool isShutdownRequested;
        //context menus
        ContextMenu jobListViewContextMenu;
        /// <summary>
        /// The menus and the menu item fields below are filled by PopulateContextMenus and stay
        /// null until it runs. InitializeCommands registers these items, so PopulateContextMenus
        /// must run first.
        /// </summary>
        ContextMenu newJobContextMenu;
        ContextMenu tabItemContextMenu;
        //job list context menu items
        MenuItem jobListViewContextMenuItemRun = null;
        MenuItem jobListViewContextMenuItemRunAndClose = null;
        MenuItem jobListViewContextMenuItemRunWithParameters = null;
        MenuItem jobListViewContextMenuItemCancel = null;
        MenuItem jobListViewContextMenuItemOpenProject = null;
        MenuItem jobListViewContextMenuItemOpenScript = null;
        MenuItem jobListViewContextMenuItemEdit = null;
        MenuItem jobListViewContextMenuItemEditCommands = null;
        MenuItem jobListViewContextMenuItemCopy = null;
        MenuItem jobListViewContextMenuItemDelete = null;
        //new job context menu items
        MenuItem newJobContextMenuItemProject = null;
        MenuItem newJobContextMenuItemPython = null;
        //tab item context menu items
        MenuItem tabItemContextMenuItemClose = null;
        MenuItem tabItemContextMenuItemCloseAll = null;
        MenuItem tabItemContextMenuItemCloseAllButThis = null;
        MenuItem tabItemContextMenuItemCloseFinished = null;
        //private fields
        GridLength? tagsPanelWidth;
        //window controls
        TrayIcon trayIcon;

        /// <summary>
        /// Holds every command registration made in InitializeCommands and is cleared in OnClosed.
        /// </summary>
        public ShortcutManager KeyBindings = new ShortcutManager();

        /// <summary>
        /// The icon resource name last given to the tray. UpdateTrayIcon compares the newly chosen
        /// name with it and reloads the icon only when the two differ.
        /// </summary>
        private string oldtrayIconPath = string.Empty;

        public MainWindow()
        {
            // InitializeComponent creates the named controls that OnInitialized and the handlers
            // use.
            InitializeComponent();
            Title = AppUtil.GetApplicationProductName(null);

            // Each day change re-runs RefreshRunStates over the jobs currently shown in the list.
            DayChangeWatcher.AddDayChangedHandler(new EventHandler(DayChangeWatcher_DayChanged));
        }

        public TasksRepository<ScheduledJob> GetTasksRepository()
        {
            // Returns null until OnInitialized has created the repository.
            return this._taskRepository;
        }

        private void SetTaskRepository(TasksRepository<ScheduledJob> value)
        {
            this._taskRepository = value;
        }


        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Initialized"/> event.
        /// </summary>
        /// <param name="e"><see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            // The base call runs first, so the Initialized event is raised before the setup below.
            base.OnInitialized(e);

            // The steps run in sequence inside one try. If one throws, every later step is
            // skipped: for example, a failing LoadTasks leaves the scheduler, tray icon and
            // command bindings uncreated. Only the exception dialog, shown with no owner, remains.
            try
            {
                // Must come before InitializeCommands, which registers these menu items.
                // RestoreWindowLocationAndSizeFromConfiguration may clear the tag selection while
                // hiding the panel, and this happens before the selection handler is attached
                // further down, so no filter runs while the repository is still null.
                PopulateContextMenus();
                RestoreWindowLocationAndSizeFromConfiguration();

                // The repository stores tasks in AppState's tasks folder through the real file
                // system.
                SpaceStorageConfiguration tasksRepoConfig = new SpaceStorageConfiguration(AppState.GetTasksFolder(), new System.IO.Abstractions.FileSystem());

                this.SetTaskRepository(
                    new TasksRepository<ScheduledJob>(ResourceStrings.Get(-1182729165), tasksRepoConfig, new DefaultJobCollectionFactory<ScheduledJob>(), new LauncherJobConvertationPipeline()));

                // Subscribing before LoadTasks lets any collection change raised while loading
                // reach JobList_CollectionChanged, which attaches the property-change handlers for
                // the loaded jobs.
                this.GetTasksRepository().SpaceTasks.OnJobsCollectionChanged += new JobCollectionChangedHandler(JobList_CollectionChanged);
                this.GetTasksRepository().SpaceTasks.LoadTasks();

                // The scheduler is only created here. StartSchedulerService starts it, and only
                // when the server is available.
                AppState.SetScheduler(new Scheduler<ScheduledJob>());
                AppState.GetScheduler().OnScheduledStart += Schduler_OnScheduledStart;

                // Fills JobListView from the repository before UpdateJobListView computes its
                // counts.
                ImplementFilterPannel();

                // Attached only after the repository exists, because ImplementFilter rebuilds the
                // list from it.
                this.TagsPanelView.AddSelectionChangedHandler(ImplementFilter);

                UpdateJobListView();
                UpdateServerWarning();
                RefreshServer();
                // After RefreshServer, which reads the link and asks the server's status that IsServerAvailable reads.
                ShowStatusMessage(string.Empty);
                // Runs after RefreshServer, because its availability check reads the refreshed
                // server state.
                StartSchedulerService();
                InitializeTrayIcon();
                // Command setup comes last and ends with UpdateCommands, which sets the initial
                // command states from the now-populated list.
                InitializeCommands();
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowException(ex, ResourceStrings.Get(-1182729215), (Window)null);
            }
        }


        /// <summary>
        /// There are three outcomes. A plain close, such as the title bar button, is cancelled and
        /// the window only hides to the tray. A requested shutdown that the user declines is
        /// cancelled and the flag is reset, so the next plain close hides again. A confirmed
        /// shutdown disposes the tray icon, saves the layout unless the configuration is read-only,
        /// and stops the scheduler.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!isShutdownRequested)
            {
                e.Cancel = true;
                Hide();
            }
            else if (!MessageDialogs.ConfirmYesNo(Localize(ResourceStrings.Get(-1182729188)), this))
            {
                isShutdownRequested = false;
                e.Cancel = true;
            }
            else
            {
                trayIcon?.Dispose();

                if (!AppState.IsConfigurationReadOnly())
                {
                    SaveWindowLocationAndSizeToConfiguration();
                }

                AppState.GetScheduler().Stop();
            }

            // Called in all three cases, with e.Cancel already settled.
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            KeyBindings.Clear3();
            base.OnClosed(e);
        }


        /// <summary>
        /// Removes "Smallest" button for Main Window at load time
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs at load time because it acts on the shown window.
            WpfUtil.RemoveWindowMinimizeButton(this);
        }

        /// <summary>
        /// Fires when <see cref="Window.SizeChanged" />.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window width limits the tags column and is also passed to each run tab's left
            // column.
            SetTagColumnMaxWidth(e.NewSize.Width);
            foreach (RunSessionTabItem runTab in GetRunTabs())
            {
                runTab.ResizeLeftColumn(e.NewSize.Width);
            }
        }

        private void SetTagColumnMaxWidth(double windowWidth)
        {
            // Non-positive widths are ignored and leave MaxWidth unchanged.
            if (windowWidth <= 0) return;

            // Reserves room for the splitter, the list column's minimum and a 20-pixel margin,
            // floored at 0. Example: window 1000, splitter 3, list minimum 300 gives 677. A tags
            // column currently 700 wide is then shrunk to 677.
            double MaxWidth = Math.Max(0, windowWidth - SplitterColumn.ActualWidth - ListColumn.MinWidth - 20);
            TagsColumn.MaxWidth = MaxWidth;
            if (TagsColumn.ActualWidth > MaxWidth)
            {
                TagsColumn.Width = new GridLength(MaxWidth);
            }
        }

        /// <summary>
        /// Fires when <see cref="TabControl.SelectionChanged"/>  
        /// </summary>
        /// <param name="sender"><see cref="ScrollingTabControl"/></param>
        /// <param name="e"><see cref="SelectionChangedEventArgs"/></param>
        private void LauncherTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The IsLoaded guard skips selection changes raised during loading. Shortcut enabling
            // follows whether JobTab, the job list tab, is the selected tab.
            if (this.IsLoaded)
            {
                UpdateJobListView();
                KeyBindings.SetEnabled(JobList.SelectedItem == JobTab);
            }
        }

        /// <summary>
        /// Handles the right mouse button down event of the job list tab header.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void JobListTabItemStackpanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse press on the job list tab header first selects that tab. The tab context
            // menu then opens only if at least one of the close-all, close-others or
            // close-finished commands applies; otherwise no menu appears.
            if (JobList.SelectedItem != JobTab)
            {
                JobList.SelectedItem = JobTab;
            }

            if (CanCloseAllTabs() || CanCloseOtherTabs() || CanCloseFinishedTabs())
            {
                tabItemContextMenu.IsOpen = true;
            }
        }


        private void JobList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems and OldItems can be null, for example on a reset. Each is replaced by an
            // empty array, and items not implementing INotifyPropertyChanged are skipped.
            IList newItems = e.NewItems;

            var newItemObjects = (newItems ?? Array.Empty<object>()).OfType<INotifyPropertyChanged>();
            foreach (var item in newItemObjects)
            {
                // PropertyChangedEventManager is WPF's weak event manager. The empty property name
                // subscribes to changes of every property of the job.
                PropertyChangedEventManager.AddHandler(item, OnJobListViewItemPropertyChanged, "");
            }

            IList oldItems = e.OldItems;
            var oldItemObjects = (oldItems ?? Array.Empty<object>()).OfType<INotifyPropertyChanged>();
            foreach (var item in oldItemObjects)
            {
                // Removes the same handler for jobs leaving the collection, so removed jobs stop
                // triggering RefreshJobState.
                PropertyChangedEventManager.RemoveHandler(item, OnJobListViewItemPropertyChanged, "");
            }
        }

        private void OnJobListViewItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ScheduledJob job = sender as ScheduledJob;
            // Senders that are not ScheduledJob are ignored.
            if (job is null) { return; }
            // Dispatcher.Invoke is synchronous. The thread raising the property change waits until
            // RefreshJobState has finished on the UI thread.
            Dispatcher.Invoke(new Action(() => RefreshJobState(job)));
        }


        private void Schduler_OnScheduledStart(object sender, ScheduledStartEventArgs<ScheduledJob> e)
        {
            //scheduler runs in its own thread. It should be dispatched to UI thread
            this.Dispatcher.Invoke(new Action(() => AttachRunTab(e.SchedulableItem)));
        }

        internal void StartSchedulerService()
        {
            // Does nothing without an available server. The IsRunning check keeps repeated calls,
            // such as the one from ToggleSchedulerAsync, from attaching the repository a second
            // time to a scheduler that is already running.
            if (AppState.IsServerAvailable() && !AppState.GetScheduler().IsRunning)
            {
                // The scheduler receives the repository's jobs through SchedulableItemAdapter.
                AppState.GetScheduler().AttachSchedulableItems(new SchedulableItemAdapter(this.GetTasksRepository()));
                AppState.GetScheduler().Start();
            }
        }

        /// <summary>
        /// Order of updates: command states, the list row's run-tab marker, the job's tab, the
        /// status bar, then the tray icon, which reads the running and failed tabs.
        /// </summary>
        public void RefreshJobState(ScheduledJob job)
        {
            UpdateCommands();
            UpdateJobRunState(job);
            RefreshRunTab(job);
            UpdateJobListView();
            UpdateTrayIcon();
        }

        /// <summary>
        /// Close raises OnClosing. With the flag set, OnClosing asks for confirmation instead of
        /// hiding. Calls made while a request is already pending are ignored.
        /// </summary>
        private void RequestShutdown()
        {
            if (!isShutdownRequested)
            {
                isShutdownRequested = true;
                Close();
            }
        }

        public void ShowWindow()
        {
            // Marshals RestoreWindow onto the UI thread, so the tray and other callers can use it
            // from any thread.
            Dispatcher.Invoke(new Action(RestoreWindow));
        }

        private void ShowServerLinkSettings()
        {
            // The modal flag brackets the dialog. The tags panel is re-applied from the
            // configuration only when the dialog returns true.
            LauncherService.SetModalDialogOpen(true);
            if (ServerLinkDialog.ShowServerLinkDialog())
            {
                if (AppState.GetConfiguration().HideTagsPanel)
                {
                    HideTagsPanel();
                }
                else
                {
                    ShowTagsPanel(tagsPanelWidth);
                }
            }
            LauncherService.SetModalDialogOpen(false);
        }

        public async void RefreshServerAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Clears the server link cache first. The full RefreshServer runs only in server mode;
            // reconnecting and ConnectAsync follow in both modes.
            AppState.GetServerLink().ResetCache();
            if (AppState.GetServerLink().IsServerMode())
            {
                RefreshServer();
            }
            AppState.GetServerLink().Reconnect();
            await AppState.ConnectAsync();
            // The override cursor is cleared only after ConnectAsync has finished.
            Mouse.OverrideCursor = null;
        }

        public async void SyncServerAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Reconnects without clearing the cache or reloading the link, unlike
            // RefreshServerAsync.
            AppState.GetServerLink().Reconnect();
            await AppState.ConnectAsync();
            Mouse.OverrideCursor = null;
        }

        private void DayChangeWatcher_DayChanged(object sender, EventArgs e)
        {
            RefreshRunStates();
        }

        private void JobListContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            UpdateCommands();
        }

        private string Localize(string key)
        {
            // Localization uses this window as its context.
            return Localizer.Localize(this, key);
        }

        private void PopulateContextMenus()
        {
            // Menus come from the window's resources by key, and their items are found by name in
            // each menu's logical tree. FindResource throws when a key is missing. FindLogicalNode
            // returns null for a missing name, which leaves that field null.
            jobListViewContextMenu = (ContextMenu)FindResource(ResourceStrings.Get(-1182729017));
            jobListViewContextMenuItemRun = (MenuItem)LogicalTreeHelper.FindLogicalNode(jobListViewContextMenu, ResourceStrings.Get(-1182729003));
            jobListViewContextMenuItemRunAndClose = (MenuItem)LogicalTreeHelper.FindLogicalNode(jobListViewContextMenu, ResourceStrings.Get(-1182729440));
            jobListViewContextMenuItemRunWithParameters = (MenuItem)LogicalTreeHelper.FindLogicalNode(jobListViewContextMenu, ResourceStrings.Get(-1182729417));
            jobListViewContextMenuItemCancel = (MenuItem)LogicalTreeHelper.FindLogicalNode(jobListViewContextMenu, ResourceStrings.Get(-1182729459));
            jobListViewContextMenuItemOpenProject = (MenuItem)LogicalTreeHelper.FindLogicalNode(jobListViewContextMenu, ResourceStrings.Get(-1182729443));
            jobListViewContextMenuItemOpenScript = (MenuItem)LogicalTreeHelper.FindLogicalNode(jobListViewContextMenu, ResourceStrings.Get(-1182729360));
            jobListViewContextMenuItemEdit = (MenuItem)LogicalTreeHelper.FindLogicalNode(jobListViewContextMenu, ResourceStrings.Get(-1182729396));
            jobListViewContextMenuItemEditCommands = (MenuItem)LogicalTreeHelper.FindLogicalNode(jobListViewContextMenu, ResourceStrings.Get(-1182729382));
            jobListViewContextMenuItemCopy = (MenuItem)LogicalTreeHelper.FindLogicalNode(jobListViewContextMenu, ResourceStrings.Get(-1182729300));
            jobListViewContextMenuItemDelete = (MenuItem)LogicalTreeHelper.FindLogicalNode(jobListViewContextMenu, ResourceStrings.Get(-1182729283));
            // The job menu is the menu of the job list's rows (the older launcher: list.ItemContextMenu).
            JobListView.ContextMenu = jobListViewContextMenu;

            newJobContextMenu = (ContextMenu)FindResource(ResourceStrings.Get(-1182729331));
            newJobContextMenuItemProject = (MenuItem)LogicalTreeHelper.FindLogicalNode(newJobContextMenu, ResourceStrings.Get(-1182729313));
            newJobContextMenuItemPython = (MenuItem)LogicalTreeHelper.FindLogicalNode(newJobContextMenu, ResourceStrings.Get(-1182729233));
            // The new job menu drops down from the new job split button, whose own click adds a project job (its command).
            ShortcutHost.Menu = newJobContextMenu;
            // The empty path makes CreateProjectJob open a file dialog.
            ShortcutHost.AddClick((sender, e) => CreateProjectJob(string.Empty));

            tabItemContextMenu = (ContextMenu)FindResource(ResourceStrings.Get(-1182729275));
            tabItemContextMenuItemClose = (MenuItem)LogicalTreeHelper.FindLogicalNode(tabItemContextMenu, ResourceStrings.Get(-1182729261));
            tabItemContextMenuItemCloseAll = (MenuItem)LogicalTreeHelper.FindLogicalNode(tabItemContextMenu, ResourceStrings.Get(-1182729691));
            tabItemContextMenuItemCloseAllButThis = (MenuItem)LogicalTreeHelper.FindLogicalNode(tabItemContextMenu, ResourceStrings.Get(-1182729672));
            tabItemContextMenuItemCloseFinished = (MenuItem)LogicalTreeHelper.FindLogicalNode(tabItemContextMenu, ResourceStrings.Get(-1182729704));
        }

        private void InitializeCommands()
        {
            // Each command name is bound to one or more UI elements and an optional key gesture.
            // The gestures are Ctrl+N for a new job, Delete to delete jobs, Alt+F4 to exit, and
            // Ctrl+F4 or Ctrl+W to close the selected tab.
            KeyBindings.Register(NewJobCommand, ShortcutHost, new KeyGesture(Key.N, ModifierKeys.Control));
            KeyBindings.Register(NewProjectJobCommand, newJobContextMenuItemProject, null);
            KeyBindings.Register(NewPythonJobCommand, new UIElement[] { RunToolbarButton, newJobContextMenuItemPython });
            KeyBindings.Register(EditJobCommand, new UIElement[] { StopToolbarButton, jobListViewContextMenuItemEdit });
            KeyBindings.Register(CopyJobCommand, new UIElement[] { DuplicateToolbarButton, jobListViewContextMenuItemCopy });
            KeyBindings.Register(DeleteJobCommand, new UIElement[] { MoveUpToolbarButton, jobListViewContextMenuItemDelete }, new KeyGesture(Key.Delete));
            KeyBindings.Register(EditTagsCommand, OpenToolbarButton, null);
            KeyBindings.Register(ServerLinkCommand, EditToolbarButton, null);
            KeyBindings.Register(RefreshServerCommand, DeleteToolbarButton, null);
            KeyBindings.Register(OpenProjectCommand, jobListViewContextMenuItemOpenProject, null);
            KeyBindings.Register(OpenScriptCommand, jobListViewContextMenuItemOpenScript, null);
            KeyBindings.Register(RunJobCommand, jobListViewContextMenuItemRun, null);
            KeyBindings.Register(RunAndCloseCommand, jobListViewContextMenuItemRunAndClose, null);
            KeyBindings.Register(RunWithParametersCommand, jobListViewContextMenuItemRunWithParameters, null);
            KeyBindings.Register(CancelJobCommand, jobListViewContextMenuItemCancel, null);
            KeyBindings.Register(EditJobCommandsCommand, jobListViewContextMenuItemEditCommands, null);
            // Alt+F4 goes through ExitCommand to RequestShutdown, so it shows the shutdown
            // confirmation rather than just hiding the window.
            KeyBindings.Register(ExitCommand, ViewToolbarButton, new KeyGesture(Key.F4, ModifierKeys.Alt));
            KeyBindings.Register(CloseTabCommand, new UIElement[] { tabItemContextMenuItemClose },
                new KeyGesture[] { new KeyGesture(Key.F4, ModifierKeys.Control), new KeyGesture(Key.W, ModifierKeys.Control) });
            KeyBindings.Register(CloseAllTabsCommand, tabItemContextMenuItemCloseAll, null);
            KeyBindings.Register(CloseOtherTabsCommand, tabItemContextMenuItemCloseAllButThis, null);
            KeyBindings.Register(CloseFinishedTabsCommand, tabItemContextMenuItemCloseFinished, null);
            // The host element and the three handlers are set after every command is registered.
            KeyBindings.SetHostElement(this);
            KeyBindings.AddDiagramRequestedHandler(new CanExecuteHandler(OnCommandCanExecute));
            KeyBindings.AddDependencyRequestedHandler(new CommandIsVisibleHandler(OnCommandQueryState));
            KeyBindings.AddTriggeredHandler(new CommandExecutedHandler(OnCommandExecuted));
            // Sets the initial states now that the list and tabs exist.
            UpdateCommands();
        }

        private void UpdateCommands()
        {
            // Every state refresh in this window goes through here: after job list selection
            // changes, when a context menu opens, and from RefreshJobState.
            KeyBindings.RequestAll();
        }

        /// <summary>
        /// Answers per command with the matching Can* check. Run and Run and Close share CanRunJob.
        /// Commands not listed here, such as new job, exit, edit tags, server link and refresh,
        /// always get true.
        /// </summary>
        private void OnCommandCanExecute(object sender, StatusEventArgs e)
        {
            string command = e.GetMessage();
            if (command == EditJobCommand)
            {
                e.SetIsHandled(CanEditJob());
            }
            else if (command == EditJobCommandsCommand)
            {
                e.SetIsHandled(CanEditJobCommands());
            }
            else if (command == CopyJobCommand)
            {
                e.SetIsHandled(CanCopyJob());
            }
            else if (command == DeleteJobCommand)
            {
                e.SetIsHandled(CanDeleteJobs());
            }
            else if (command == RunJobCommand || command == RunAndCloseCommand)
            {
                e.SetIsHandled(CanRunJob());
            }
            else if (command == RunWithParametersCommand)
            {
                e.SetIsHandled(CanRunJobWithParameters());
            }
            else if (command == CancelJobCommand)
            {
                e.SetIsHandled(CanCancelJob());
            }
            else if (command == OpenProjectCommand)
            {
                e.SetIsHandled(CanOpenProject());
            }
            else if (command == OpenScriptCommand)
            {
                e.SetIsHandled(CanOpenScript());
            }
            else if (command == CloseTabCommand)
            {
                e.SetIsHandled(CanCloseTab());
            }
            else if (command == CloseAllTabsCommand)
            {
                e.SetIsHandled(CanCloseAllTabs());
            }
            else if (command == CloseOtherTabsCommand)
            {
                e.SetIsHandled(CanCloseOtherTabs());
            }
            else if (command == CloseFinishedTabsCommand)
            {
                e.SetIsHandled(CanCloseFinishedTabs());
            }
            else
            {
                e.SetIsHandled(true);
            }
        }

        /// <summary>
        /// A second per-command answer. Only Open Project and Open Script depend on the selected
        /// job's task type; every other command gets true.
        /// </summary>
        private void OnCommandQueryState(object sender, MessageEventArgs2 e)
        {
            string command = e.GetMessage();
            if (command == OpenProjectCommand)
            {
                e.SetProceed(CanOpenProject());
            }
            else if (command == OpenScriptCommand)
            {
                e.SetProceed(CanOpenScript());
            }
            else
            {
                e.SetProceed(true);
            }
        }

        private void OnCommandExecuted(object sender, NamedValueEventArgs e)
        {
            // Dispatches on the command name. Commands that act on one job take it from
            // GetSelectedJob, which returns null unless exactly one row is selected.
            string command = e.GetName();
            if (command == NewJobCommand || command == NewProjectJobCommand)
            {
                CreateProjectJob(string.Empty);
            }
            else if (command == NewPythonJobCommand)
            {
                CreatePythonJob(string.Empty);
            }
            else if (command == EditJobCommand)
            {
                EditSelectedJob();
            }
            else if (command == EditJobCommandsCommand)
            {
                EditSelectedJobCommands();
            }
            else if (command == CopyJobCommand)
            {
                CopySelectedJob();
            }
            else if (command == DeleteJobCommand)
            {
                DeleteSelectedJobs();
            }
            else if (command == ExitCommand)
            {
                RequestShutdown();
            }
            else if (command == RunJobCommand)
            {
                // The RunJob flags are closeOnSuccess, promptParameters and silent. Run sets none
                // of them, Run and Close sets closeOnSuccess, and Run with Parameters sets
                // promptParameters.
                RunJob(GetSelectedJob(), false, false, false, null);
            }
            else if (command == RunAndCloseCommand)
            {
                RunJob(GetSelectedJob(), true, false, false, null);
            }
            else if (command == RunWithParametersCommand)
            {
                RunJob(GetSelectedJob(), false, true, false, null);
            }
            else if (command == CancelJobCommand)
            {
                CancelJob(GetSelectedJob());
            }
            else if (command == OpenProjectCommand)
            {
                OpenProjectInDesigner(GetSelectedJob());
            }
            else if (command == OpenScriptCommand)
            {
                OpenScriptInEditor(GetSelectedJob());
            }
            else if (command == EditTagsCommand)
            {
                // A null owner makes EditTags use this window.
                EditTags(null);
            }
            else if (command == ServerLinkCommand)
            {
                ShowServerLinkSettings();
            }
            else if (command == RefreshServerCommand)
            {
                RefreshServer();
            }
            else if (command == CloseTabCommand)
            {
                CloseSelectedTab();
            }
            else if (command == CloseAllTabsCommand)
            {
                CloseAllTabs();
            }
            else if (command == CloseOtherTabsCommand)
            {
                CloseOtherTabs();
            }
            else if (command == CloseFinishedTabsCommand)
            {
                CloseFinishedTabs();
            }
        }

        private bool HasRunningTabs()
        {
            return GetRunningTabs().Count > 0;
        }

        private bool HasFailedTabs()
        {
            return GetFailedTabs().Count > 0;
        }

        private List<RunSessionTabItem> GetRunningTabs()
        {
            // A tab counts as running while its job is preparing or running. GetFinishedTabs is
            // the exact complement.
            return GetRunTabs().Where(tab => tab.GetTaskItem().IsPreparingOrRunning).ToList();
        }

        private List<RunSessionTabItem> GetFailedTabs()
        {
            // HasFailedTabs uses this list, and UpdateTrayIcon reads it through HasFailedTabs.
            return GetRunTabs().Where(tab => tab.HasError()).ToList();
        }

        private RunSessionTabItem GetSelectedTab()
        {
            return JobList.SelectedItem as RunSessionTabItem;
        }

        private List<RunSessionTabItem> GetRunTabs()
        {
            // Filtering by type leaves out JobTab, the job list tab, so only run-session tabs are
            // counted and closed.
            return JobList.Items.OfType<RunSessionTabItem>().ToList();
        }

        private List<RunSessionTabItem> GetFinishedTabs()
        {
            return GetRunTabs().Where(tab => !tab.GetTaskItem().IsPreparingOrRunning).ToList();
        }

        private RunSessionTabItem FindRunTab(ScheduledJob job)
        {
            // SingleOrDefault throws InvalidOperationException if two tabs hold the same job.
            // RunJob and AttachRunTab keep at most one tab per job by calling this before
            // CreateRunTab.
            return JobList.Items.OfType<RunSessionTabItem>().SingleOrDefault(tab => tab.GetTaskItem() == job);
        }

        /// <summary>
        /// Called on the UI thread when the scheduler starts a job. The scheduler only raises the
        /// start, so a job not yet running is run here, as scheduled, in its tab; a running job
        /// gets a tab only if it has none yet. Scheduled runs close their tab on success.
        /// </summary>
        private void AttachRunTab(ScheduledJob job)
        {
            // A job that is not yet running is run here with closeOnSuccess and silent set, and
            // without prompting. RunJob reuses an existing tab or creates one.
            if (job.Status != JobStatus.Running)
            {
                RunJob(job, true, false, true, null);
                return;
            }

            if (FindRunTab(job) == null)
            {
                // A job already running without a tab gets a new tab that closes on success.
                CreateRunTab(job, null).SetCloseOnSuccess(true);
            }
        }

        private RunSessionTabItem CreateRunTab(ScheduledJob job, JobParameterList parameters)
        {
            RunSessionTabItem runTab = null;
            // Only project and Python script jobs get a tab. Any other task type returns null and
            // adds nothing to JobList.
            if (job.TaskType == ScriptKind.Project)
            {
                ProjectRunTask projectTab = new ProjectRunTask(job, this.GetTasksRepository(), parameters);
                projectTab.SetContextMenu(tabItemContextMenu);
                runTab = projectTab;
            }
            else if (job.TaskType == ScriptKind.PythonScript)
            {
                ScriptResultTask scriptTab = new ScriptResultTask(job, this.GetTasksRepository(), parameters);
                scriptTab.SetContextMenu(tabItemContextMenu);
                runTab = scriptTab;
            }

            if (runTab != null)
            {
                // These five subscriptions mirror the unsubscriptions in RemoveRunTab.
                // Unsubscribing works because .NET delegates built from the same method and target
                // compare equal.
                runTab.SubscribeItemStateChanged(new ObjectEventHandler<ScheduledJob>(RunTab_ItemStateChanged));
                runTab.SubscribeReset(new EventHandler(RunTab_Reset));
                runTab.SubscribeRefreshed(new EventHandler(RunTab_Refreshed));
                runTab.SubscribeMessage(new StringEventHandler(RunTab_Message));
                runTab.SubscribeCommandRequested(new ObjectEventHandler<DatasetJobContext>(RunTab_CommandRequested));
                // Adding the tab to JobList is what makes FindRunTab, GetRunTabs and the row
                // markers see it.
                JobList.Items.Add(runTab);
            }

            return runTab;
        }

        private void RefreshRunTab(ScheduledJob job)
        {
            FindRunTab(job)?.RefreshUi();
        }

        private void RemoveRunTab(RunSessionTabItem runTab)
        {
            // Detaches every handler before removal so the tab no longer calls back into the
            // window.
            runTab.UnsubscribeItemStateChanged(new ObjectEventHandler<ScheduledJob>(RunTab_ItemStateChanged));
            runTab.UnsubscribeReset(new EventHandler(RunTab_Reset));
            runTab.UnsubscribeRefreshed(new EventHandler(RunTab_Refreshed));
            runTab.UnsubscribeMessage(new StringEventHandler(RunTab_Message));
            runTab.UnsubscribeCommandRequested(new ObjectEventHandler<DatasetJobContext>(RunTab_CommandRequested));
            JobList.Items.Remove(runTab);
            // Runs after the removal, so FindRunTab no longer finds the tab and the job's row
            // marker is cleared. The tray icon is then recomputed without this tab.
            UpdateJobRunState(runTab.GetTaskItem());
            UpdateTrayIcon();
        }

        private void RunTab_ItemStateChanged(object sender, ObjectEventArgs<ScheduledJob> e)
        {
            RefreshJobState(e.Object);
        }

        private void RunTab_Reset(object sender, EventArgs e)
        {
            // Close commands call ResetRun on tabs; a tab leaves JobList only through this
            // handler.
            RemoveRunTab((RunSessionTabItem)sender);
        }

        private void RunTab_Refreshed(object sender, EventArgs e)
        {
            UpdateJobListView();
        }

        private void RunTab_Message(object sender, StringEventArgs e)
        {
            ShowTrayInformation(e.Value);
        }

        private void RunTab_CommandRequested(object sender, ObjectEventArgs<DatasetJobContext> e)
        {
            // A tab's command request runs another job with values taken from this tab's context.
            RunCommandJob(e.Object);
        }

        private void ImplementFilterPannel()
        {
            // The handler is detached while the list is rebuilt, so clearing and refilling Items
            // does not trigger RefreshRunStates for every change. It is re-attached at the end,
            // and removing it first also avoids a second subscription on repeated calls.
            JobListView.RemoveItemsRefreshedHandler(new EventHandler(JobListView_ItemsRefreshed));

            // With no tag selected every job is shown; otherwise only jobs for which
            // MatchesSelectedTags returns true.
            List<ScheduledJob> jobs = !TagsPanelView.HasSelection()
                ? this.GetTasksRepository().SpaceTasks.Items.ToList()
                : this.GetTasksRepository().SpaceTasks.Items.Where(TagsPanelView.MatchesSelectedTags).ToList();

            JobListView.Items.Clear();
            foreach (ScheduledJob job in jobs)
            {
                JobListView.Items.Add(job);
            }

            // The markers are recomputed once for the rebuilt list, then the active tags are
            // recomputed from the jobs now shown.
            RefreshRunStates();
            TagsPanelView.UpdateActiveTags(JobListView.GetJobs());
            JobListView.AddItemsRefreshedHandler(new EventHandler(JobListView_ItemsRefreshed));
        }

        private void AddJobToList(ScheduledJob job)
        {
            // Callers add the job to the repository before this. A job that does not match the
            // current tags is not added directly; clearing the tag selection instead raises the
            // selection handler, which rebuilds the unfiltered list including the new job.
            if (!TagsPanelView.MatchesSelectedTags(job))
            {
                TagsPanelView.ClearSelection();
            }
            else
            {
                JobListView.Items.Add(job);
                TagsPanelView.UpdateActiveTags(JobListView.GetJobs());
            }

            // Selection, scrolling and focus then move to the new job in either case.
            JobListView.SelectedItem = job;
            JobListView.ScrollIntoView(job);
            WpfUtil.FocusListViewItem(JobListView, job);
            UpdateJobRunState(job);
            UpdateJobListView();
        }

        private void RefreshRunStates()
        {
            // Covers only the jobs currently shown, not hidden filtered ones.
            foreach (ScheduledJob job in JobListView.Items)
            {
                UpdateJobRunState(job);
            }
        }

        private void UpdateJobRunState(ScheduledJob job)
        {
            // A job's row is marked when a run tab exists for it.
            JobListView.SetHasRunTab(job, FindRunTab(job) != null);
        }

        private void JobListView_ItemsRefreshed(object sender, EventArgs e)
        {
            RefreshRunStates();
        }

        private void JobListView_RunRequested(object sender, ObjectEventArgs e)
        {
            ScheduledJob job = (ScheduledJob)e.Object;
            // Clicking run on a running job cancels it instead.
            if (job.Status == JobStatus.Running)
            {
                CancelJob(job);
                return;
            }

            // Holding Ctrl while requesting a run makes the tab close on success. A plain click
            // keeps the tab open.
            bool closeOnSuccess = Keyboard.Modifiers == ModifierKeys.Control;
            RunJob(job, closeOnSuccess, false, false, null);
        }

        private void JobListView_ShowRunRequested(object sender, ObjectEventArgs e)
        {
            ScheduledJob job = (ScheduledJob)e.Object;
            RunSessionTabItem runTab = FindRunTab(job);
            // Selects the job's run tab if one exists; otherwise nothing happens.
            if (runTab != null)
            {
                JobList.SelectedItem = runTab;
            }
        }

        private void JobListView_EditRequested(object sender, ObjectEventArgs e)
        {
            EditSelectedJob();
        }

        private void JobListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCommands();
        }

        private void JobListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marked handled so the list's own Enter handling does not also run.
                e.Handled = true;
                EditSelectedJob();
            }
        }

        private void JobListView_FileDropped(object sender, StringEventArgs e)
        {
            // Project files are checked first. A file that is neither a project nor a Python
            // script is ignored.
            if (Morph.Workflow.FileSystemActionHelper.IsProjectFile(e.Value))
            {
                CreateProjectJob(e.Value);
                return;
            }

            if (PathHelper.IsPythonFile(e.Value))
            {
                CreatePythonJob(e.Value);
            }
        }

        private ScheduledJob GetSelectedJob()
        {
            // Returns null for zero or several selected rows. The run, cancel and open checks
            // build on it.
            if (JobListView.SelectedItems.Count == 1)
            {
                return JobListView.SelectedItem as ScheduledJob;
            }
            return null;
        }

        private bool CanEditJob()
        {
            return JobListView.SelectedItems.Count == 1;
        }

        private bool CanEditJobCommands()
        {
            return JobListView.SelectedItems.Count == 1;
        }

        private bool CanCopyJob()
        {
            return JobListView.SelectedItems.Count == 1;
        }

        private bool CanDeleteJobs()
        {
            // Unlike the other checks, delete accepts any non-empty selection.
            return JobListView.SelectedItems.Count > 0;
        }

        private bool CanRunJob()
        {
            // Example: one selected job with status Failed can run; Running or Disabled cannot.
            return GetSelectedJob() != null && !HelperUtil.IsOneOf(GetSelectedJob().Status, JobStatus.Running, JobStatus.Disabled);
        }

        private bool CanRunJobWithParameters()
        {
            // Also needs the job to have at least one parameter.
            return CanRunJob() && !CollectionUtil.IsListNullOrEmpty(GetSelectedJob().Parameters);
        }

        private bool CanCancelJob()
        {
            return GetSelectedJob() != null && GetSelectedJob().Status == JobStatus.Running;
        }

        private bool CanOpenProject()
        {
            return GetSelectedJob() != null && GetSelectedJob().TaskType == ScriptKind.Project;
        }

        private bool CanOpenScript()
        {
            return GetSelectedJob() != null && GetSelectedJob().TaskType == ScriptKind.PythonScript;
        }

        public void CreateProjectJob(string projectPath)
        {
            // The empty job is built before the dialogs and simply dropped if the user cancels.
            ScheduledJob job = this.GetTasksRepository().SpaceTasks.BuildEmptyJob();
            job.TaskType = ScriptKind.Project;
            // An empty path opens the file dialog. A cancelled dialog returns an empty path, and
            // the method then does nothing.
            if (string.IsNullOrEmpty(projectPath))
            {
                projectPath = Morph.FileDialogHelper.ShowOpenFileDialog(Localize(ResourceStrings.Get(-1182737235)), ResourceStrings.Get(-1182728771),
                    Localize(ResourceStrings.Get(-1182729822)) + ResourceStrings.Get(-1182729795), null, true, this);
            }

            if (!string.IsNullOrEmpty(projectPath))
            {
                job.ProjectTaskDefinition.ProjectPath = projectPath;
                // The new job takes the currently selected tags, so it matches the active filter
                // and AddJobToList adds it directly.
                if (TagsPanelView.HasSelection())
                {
                    job.Tags = new StringCollection(TagsPanelView.GetSelectedTags()) { ElementName = ResourceStrings.Get(-1182734706) };
                }

                LauncherService.SetModalDialogOpen(true);
                // The job reaches the repository and the list only if the dialog returns true.
                if (ProjectJobDialog.ShowJobDialog(job, this))
                {
                    this.GetTasksRepository().SpaceTasks.AddNewJob(job);
                    AddJobToList(job);
                }
                LauncherService.SetModalDialogOpen(false);
            }
        }

        public void CreatePythonJob(string scriptPath)
        {
            // Same flow as CreateProjectJob, with a Python script path and PythonJobDialog.
            ScheduledJob job = this.GetTasksRepository().SpaceTasks.BuildEmptyJob();
            job.TaskType = ScriptKind.PythonScript;
            if (string.IsNullOrEmpty(scriptPath))
            {
                scriptPath = Morph.FileDialogHelper.ShowOpenFileDialog(Localize(ResourceStrings.Get(-1182729836)), ResourceStrings.Get(-1182728824),
                    Localize(ResourceStrings.Get(-1182729745)) + ResourceStrings.Get(-1182729790), null, true, this);
            }

            if (!string.IsNullOrEmpty(scriptPath))
            {
                job.PythonTaskDefinition.ScriptPath = scriptPath;
                if (TagsPanelView.HasSelection())
                {
                    job.Tags = new StringCollection(TagsPanelView.GetSelectedTags()) { ElementName = ResourceStrings.Get(-1182734706) };
                }

                LauncherService.SetModalDialogOpen(true);
                if (PythonJobDialog.EditTask(job, this))
                {
                    this.GetTasksRepository().SpaceTasks.AddNewJob(job);
                    AddJobToList(job);
                }
                LauncherService.SetModalDialogOpen(false);
            }
        }

        /// <summary>
        /// Used with an already known project path, so no file dialog is shown. The modal flag is
        /// set before the window is restored so the dialog opens over a visible window.
        /// </summary>
        public void OpenProjectJob(string projectPath)
        {
            LauncherService.SetModalDialogOpen(true);
            ShowWindow();

            ScheduledJob job = this.GetTasksRepository().SpaceTasks.BuildEmptyJob();
            job.TaskType = ScriptKind.Project;
            job.ProjectTaskDefinition.ProjectPath = projectPath;
            if (TagsPanelView.HasSelection())
            {
                job.Tags = new StringCollection(TagsPanelView.GetSelectedTags()) { ElementName = ResourceStrings.Get(-1182734706) };
            }

            if (ProjectJobDialog.ShowJobDialog(job, this))
            {
                this.GetTasksRepository().SpaceTasks.AddNewJob(job);
                AddJobToList(job);
                // After saving a job that has a schedule, the user is told its ScheduledTime. Jobs
                // with NoSchedule skip the message.
                if (!(job.Schedule is NoSchedule))
                {
                    MessageDialogs.ShowInformation(string.Format(Localize(ResourceStrings.Get(-1182729769)), job.ScheduledTime), this);
                }
            }
            LauncherService.SetModalDialogOpen(false);
        }

        private void EditSelectedJob()
        {
            // Returns unless exactly one row is selected.
            if (!CanEditJob())
            {
                return;
            }

            ScheduledJob job = (ScheduledJob)JobListView.SelectedItem;
            LauncherService.SetModalDialogOpen(true);
            // The repository is updated only when the dialog for the job's type returns true.
            // Other task types open no dialog.
            if (job.TaskType == ScriptKind.Project)
            {
                if (ProjectJobDialog.ShowJobDialog(job, this))
                {
                    this.GetTasksRepository().SpaceTasks.UpdateJob(job);
                }
            }
            else if (job.TaskType == ScriptKind.PythonScript && PythonJobDialog.EditTask(job, this))
            {
                this.GetTasksRepository().SpaceTasks.UpdateJob(job);
            }

            // This check runs whether or not the dialog was accepted. If the job's tags no longer
            // match the filter, the tag selection is cleared, which shows every job, and the job
            // is selected again. Otherwise only its row and the active tags are refreshed.
            if (!TagsPanelView.MatchesSelectedTags(job))
            {
                TagsPanelView.ClearSelection();
                JobListView.SelectedItem = job;
                JobListView.ScrollIntoView(job);
                WpfUtil.FocusListViewItem(JobListView, job);
            }
            else
            {
                JobListView.RefreshItem(job);
                TagsPanelView.UpdateActiveTags(JobListView.GetJobs());
            }

            UpdateJobRunState(job);
            LauncherService.SetModalDialogOpen(false);
        }

        private void EditSelectedJobCommands()
        {
            if (!CanEditJobCommands())
            {
                return;
            }

            ScheduledJob job = (ScheduledJob)JobListView.SelectedItem;
            // The dialog result is not checked. An open run tab for the job always reloads its
            // items afterwards.
            JobCommandsDialog.Show(job, this.GetTasksRepository(), null, this);
            RunSessionTabItem runTab = FindRunTab(job);
            if (runTab != null)
            {
                runTab.RefreshItems();
            }
        }

        private void CopySelectedJob()
        {
            if (!CanCopyJob())
            {
                return;
            }

            ScheduledJob job = (ScheduledJob)JobListView.SelectedItem;
            // BuildEmptyJob supplies the copy's own identity. Schedule, tags and task definition
            // are cloned, parameters come from Copy, and the other settings are assigned.
            ScheduledJob copy = this.GetTasksRepository().SpaceTasks.BuildEmptyJob();
            copy.Schedule = job.Schedule.Clone();
            copy.Parameters = job.Parameters.Copy();
            copy.PromptParameters = job.PromptParameters;
            copy.TaskType = job.TaskType;
            // CloneForJob is given the copy, so the cloned definition belongs to the new job.
            copy.TaskDefinition = job.TaskDefinition.CloneForJob(copy);
            copy.Note = job.Note;
            copy.ShowResultTable = job.ShowResultTable;
            copy.CloseOnSuccess = job.CloseOnSuccess;
            copy.Tags = job.Tags.Clone();
            // The copy keeps the source's enabled or disabled state.
            if (job.IsDisabled)
            {
                copy.Disable();
            }
            else
            {
                copy.Enable();
            }

            this.GetTasksRepository().SpaceTasks.AddNewJob(copy);
            AddJobToList(copy);
        }

        private void DeleteSelectedJobs()
        {
            if (!CanDeleteJobs())
            {
                return;
            }

            // One selected job gets a message naming it. Several get a message with their count,
            // for example 3.
            string message = JobListView.SelectedItems.Count == 1
                ? string.Format(Localize(ResourceStrings.Get(-1182730170)), ((ScheduledJob)JobListView.SelectedItem).DisplayName)
                : string.Format(Localize(ResourceStrings.Get(-1182730211)), JobListView.SelectedItems.Count);

            if (MessageDialogs.ConfirmYesNo(message, this))
            {
                // ToList takes a snapshot first. Removing from JobListView.Items changes
                // SelectedItems, and enumerating it directly while it changes would throw.
                foreach (ScheduledJob job in JobListView.SelectedItems.Cast<ScheduledJob>().ToList())
                {
                    this.GetTasksRepository().SpaceTasks.RemoveJob(job);
                    JobListView.Items.Remove(job);
                }
                // The active tags are recomputed once after all removals.
                TagsPanelView.UpdateActiveTags(JobListView.GetJobs());
            }
        }

        private void RunJob(ScheduledJob job, bool closeOnSuccess, bool promptParameters, bool silent, JobParameterList parameters)
        {
            // Disabled jobs return without any message.
            if (job.Status == JobStatus.Disabled)
            {
                return;
            }

            // Python jobs need an available server; without one the user sees an error and nothing
            // runs.
            if (job.TaskType == ScriptKind.PythonScript && !AppState.IsServerAvailable())
            {
                MessageDialogs.ShowError(Localize(ResourceStrings.Get(-1182730058)), this);
                return;
            }

            // A job that is already running is left alone.
            if (job.Status != JobStatus.Running)
            {
                RunSessionTabItem runTab = FindRunTab(job);
                if (runTab == null)
                {
                    runTab = CreateRunTab(job, parameters);
                }
                else
                {
                    // An existing tab is reloaded with the given parameters; otherwise a new tab
                    // is created with them.
                    runTab.LoadItem(parameters);
                }

                if (closeOnSuccess)
                {
                    runTab.SetCloseOnSuccess(true);
                }

                // When parameters will be prompted and the job has any, its tab is selected so the
                // prompt is visible.
                if ((job.PromptParameters || promptParameters) && !CollectionUtil.IsListNullOrEmpty(job.Parameters))
                {
                    JobList.SelectedItem = runTab;
                }

                // silent is true only from AttachRunTab, the scheduler path.
                runTab.RunOrPrompt(promptParameters, silent);
            }
        }

        private void CancelJob(ScheduledJob job)
        {
            // Only running jobs are cancelled; any other status is a no-op.
            if (job.Status == JobStatus.Running)
            {
                job.Cancel();
            }
        }

        private void OpenProjectInDesigner(ScheduledJob job)
        {
            // Open Project applies only to project jobs, and Open Script only to Python script
            // jobs.
            if (job.TaskType == ScriptKind.Project)
            {
                AppState.OpenProject(job.ProjectTaskDefinition.ProjectPath, null, null);
            }
        }

        private void OpenScriptInEditor(ScheduledJob job)
        {
            if (job.TaskType == ScriptKind.PythonScript)
            {
                PathHelper.OpenFile(job.PythonTaskDefinition.ScriptPath);
            }
        }

        private void RunCommandJob(DatasetJobContext context)
        {
            // The target is found by display name with SingleOrDefault, so two jobs with the same
            // name throw. A missing job shows an error naming it.
            ScheduledJob job = this.GetTasksRepository().SpaceTasks.Items.SingleOrDefault(j => j.DisplayName == context.GetCommand().JobName);
            if (job == null)
            {
                MessageDialogs.ShowError(ResourceStrings.Get(-1182730047) + StringUtil.InDoubleQuotes(context.GetCommand().JobName) + ResourceStrings.Get(-1182738545), this);
                return;
            }

            RunSessionTabItem runTab = FindRunTab(job);
            if (runTab != null)
            {
                // Refuses to start while the target's tab is waiting for parameters or the job is
                // preparing or running.
                if (runTab.IsAwaitingParameters() || job.IsPreparingOrRunning)
                {
                    MessageDialogs.ShowError(ResourceStrings.Get(-1182730022), this);
                    return;
                }
            }

            Project project;
            // A failure to load the project is shown with the job's path and the exception
            // message, and nothing runs.
            try
            {
                project = job.TaskDefinition.GetProject();
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError(ResourceStrings.Get(-1182730294) + job.DisplayPath + ResourceStrings.Get(-1182759067) + ex.Message, this);
                return;
            }

            // Values are applied to the list returned by Copy rather than to job.Parameters
            // directly. The job then runs with its own CloseOnSuccess and PromptParameters
            // settings.
            JobParameterList parameters = job.Parameters.Copy();
            ApplyCommandParameters(context, project, parameters);
            RunJob(job, job.CloseOnSuccess, job.PromptParameters, false, parameters);
        }

        /// <summary>
        /// Works in two passes. The first sets each project start-module parameter from a dataset
        /// column, a source job parameter or literal text, and collects the ones it assigned.
        /// Failures clear the run list item and set an error on it. After the module is evaluated,
        /// the second pass copies each assigned parameter's result back into the list.
        /// </summary>
        private static void ApplyCommandParameters(DatasetJobContext context, Project project, JobParameterList parameters)
        {
            List<ParameterBase> assignedParameters = new List<ParameterBase>();
            foreach (CommandParameter commandParameter in context.GetCommand().Parameters)
            {
                // The run list item and the project parameter are both looked up by the command
                // parameter's name.
                NameValueSetting item = parameters.SingleOrDefault(p => p.Name == commandParameter.ParameterName);
                ParameterBase parameter = project.StartModule.Parameters.FindByName(item.Name);

                if (commandParameter.Value.Type == CommandParameterValueType.Column)
                {
                    // Column values name a dataset field. A field that is not found clears the
                    // item and records an error naming the column.
                    FSharpOption<Field> field = context.GetDataset().FindField(commandParameter.Value.Value);
                    if (!OptionExt.IsSome(field))
                    {
                        item.Value = string.Empty;
                        item.SetError(ResourceStrings.Get(-1182759057) + commandParameter.Value.Value + ResourceStrings.Get(-1182738545));
                    }
                    else
                    {
                        // The field's position in the dataset's Fields, used with the context's
                        // row index to read the cell.
                        int fieldIndex = context.GetDataset().Fields.ToList().IndexOf(field.Value);
                        if (context.GetCommand() is NullParameterEditor)
                        {
                            Cell cell = ContractsUtil.GetCell(context.GetDataset(), fieldIndex, context.GetRowIndex());
                            if (cell != null)
                            {
                                parameter.Value = cell.ToString();
                                assignedParameters.Add(parameter);
                            }
                            else
                            {
                                item.Value = string.Empty;
                                item.SetError(ResourceStrings.Get(-1182759098) + context.GetRowIndex() + ResourceStrings.Get(-1182759002) + fieldIndex + ResourceStrings.Get(-1182738545));
                            }
                        }
                    }
                }
                else if (commandParameter.Value.Type == CommandParameterValueType.Parameter)
                {
                    // Parameter values name a parameter of the source job. A missing one clears
                    // the item and records an error naming it.
                    NameValueSetting sourceItem = context.GetSourceJob().Parameters.SingleOrDefault(p => p.Name == commandParameter.Value.Value);
                    if (sourceItem != null)
                    {
                        parameter.Value = sourceItem.Value;
                        assignedParameters.Add(parameter);
                    }
                    else
                    {
                        item.Value = string.Empty;
                        item.SetError(ResourceStrings.Get(-1182758986) + commandParameter.Value.Value + ResourceStrings.Get(-1182759022));
                    }
                }
                else if (commandParameter.Value.Type == CommandParameterValueType.Text)
                {
                    // Example: a text value of 10 is assigned as is and checked by the evaluation
                    // below.
                    parameter.Value = commandParameter.Value.Value;
                    assignedParameters.Add(parameter);
                }
            }

            // Evaluation runs once, after every value is assigned, so parameters are evaluated
            // together.
            Morph.Engine.Parameters.EvaluateInModule(project.StartModule);

            foreach (ParameterBase parameter in assignedParameters)
            {
                NameValueSetting item = parameters.SingleOrDefault(p => p.Name == parameter.Name);
                // An evaluation error puts the parameter's DefaultValue and the error message on
                // the item. Otherwise the item takes the evaluated value.
                if (OptionExt.IsSome(parameter.Error))
                {
                    item.Value = parameter.DefaultValue;
                    item.SetError(parameter.Error.Value.Message);
                }
                else
                {
                    item.Value = parameter.Value;
                }
            }
        }

        private void ImplementFilter(object sender, EventArgs e)
        {
            ImplementFilterPannel();
        }

        private void HideTagsPanel()
        {
            // The width is saved before the column is collapsed to 0, so ShowTagsPanel can restore
            // it.
            tagsPanelWidth = TagsColumn.Width;
            WpfUtil.SetVisibility(false, TagsSplitter, TagsPanelView);
            TagsColumn.MinWidth = 0;
            TagsColumn.Width = new GridLength(0);
            SplitterColumn.Width = new GridLength(0);
            // Clears any tag selection so hidden tags no longer filter the list.
            if (TagsPanelView.HasSelection())
            {
                TagsPanelView.ClearSelection();
            }
        }

        private void ShowTagsPanel(GridLength? width)
        {
            // With no tags configured the panel is hidden instead of shown.
            if (CollectionUtil.IsListNullOrEmpty(AppState.GetConfiguration().Tags))
            {
                HideTagsPanel();
                return;
            }

            WpfUtil.SetVisibility(true, TagsSplitter, TagsPanelView);
            TagsColumn.MinWidth = 200;
            // A null width falls back to 200, which also equals the minimum. The splitter column
            // gets 3.
            TagsColumn.Width = width ?? new GridLength(200);
            SplitterColumn.Width = new GridLength(3);
            tagsPanelWidth = TagsColumn.Width;
        }

        public bool EditTags(Window owner)
        {
            LauncherService.SetModalDialogOpen(true);
            // The dialog edits a clone, so cancelling leaves the configuration unchanged.
            StringCollection tags = AppState.GetConfiguration().Tags.Clone();
            bool result = StringCollectionDialog.Edit(tags, owner ?? this);
            if (result)
            {
                // On OK the tags are saved, the panel is shown unless configured hidden, the tags
                // are reloaded, and the list is filtered again.
                AppState.GetConfiguration().Tags = tags;
                AppState.SaveConfiguration();
                if (!AppState.GetConfiguration().HideTagsPanel)
                {
                    ShowTagsPanel(tagsPanelWidth);
                }
                TagsPanelView.LoadTags();
                TagsPanelView.UpdateActiveTags(JobListView.GetJobs());
                ImplementFilterPannel();
            }
            LauncherService.SetModalDialogOpen(false);
            return result;
        }

        private void TabItemContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            UpdateCommands();
        }

        private bool CanCloseTab()
        {
            return GetSelectedTab() != null;
        }

        private bool CanCloseAllTabs()
        {
            return !CollectionUtil.IsListNullOrEmpty(GetRunTabs());
        }

        private bool CanCloseOtherTabs()
        {
            // Needs a selected run tab and at least two run tabs in total.
            return GetSelectedTab() != null && !CollectionUtil.IsListNullOrEmpty(GetRunTabs()) && GetRunTabs().Count > 1;
        }

        private bool CanCloseFinishedTabs()
        {
            return !CollectionUtil.IsListNullOrEmpty(GetFinishedTabs());
        }

        private void CloseSelectedTab()
        {
            if (CanCloseTab())
            {
                GetSelectedTab().ResetRun(false);
            }
        }

        private void CloseAllTabs()
        {
            if (CanCloseAllTabs())
            {
                // Confirmation is asked only when a tab is still running. Declining closes
                // nothing.
                if (HasRunningTabs() && !MessageDialogs.ConfirmYesNo(Localize(ResourceStrings.Get(-1182758930)), this))
                {
                    return;
                }

                // GetRunTabs returns a new list, so tabs leaving JobList during the loop do not
                // disturb it.
                foreach (RunSessionTabItem runTab in GetRunTabs())
                {
                    runTab.ResetRun(false);
                }
            }
        }

        private void CloseOtherTabs()
        {
            if (CanCloseOtherTabs())
            {
                List<RunSessionTabItem> runningTabs = GetRunningTabs();
                if (runningTabs.Count > 0)
                {
                    // Confirmation is skipped only when the single running tab is the selected
                    // one, which stays open. Example: running tabs {A} with A selected gives no
                    // prompt; running tab {B} with A selected gives a prompt.
                    if (runningTabs.Count > 1 || runningTabs[0] != GetSelectedTab())
                    {
                        if (!MessageDialogs.ConfirmYesNo(Localize(ResourceStrings.Get(-1182758930)), (Window)null))
                        {
                            return;
                        }
                    }
                }

                // Every run tab except the selected one is reset.
                foreach (RunSessionTabItem runTab in GetRunTabs().Except(new SingleItemList<RunSessionTabItem>(GetSelectedTab())))
                {
                    runTab.ResetRun(false);
                }
            }
        }

        private void CloseFinishedTabs()
        {
            if (CanCloseFinishedTabs())
            {
                // Finished tabs have nothing running, so no confirmation is asked.
                foreach (RunSessionTabItem runTab in GetFinishedTabs())
                {
                    runTab.ResetRun(false);
                }
            }
        }

        private void UpdateJobListView()
        {
            // The status bar has two modes. With a run tab selected it shows that job's path,
            // elapsed time and result; otherwise it shows totals for all jobs and the server
            // status.
            RunSessionTabItem runTab = JobList.SelectedItem as RunSessionTabItem;
            if (runTab != null)
            {
                WpfUtil.SetVisibility(false, SelectionStatusItem, StatusSeparator);
                WpfUtil.SetVisibility(true, SelectedInfoItem, SelectedResultItem);
                WpfUtil.SetVisibility(false, CountStatusItem, WaitingStatusItem);

                ScheduledJob job = runTab.GetTaskItem();
                StatusText.Text = string.Format(Localize(ResourceStrings.Get(-1182759368)), job.DisplayPath);

                bool hasElapsedText = !string.IsNullOrEmpty(runTab.GetElapsedText());
                // The elapsed-time item is shown only when the tab has elapsed text.
                WpfUtil.SetVisibility(hasElapsedText, SelectedInfoItem);
                if (hasElapsedText)
                {
                    SelectedNoteText.Text = string.Format(Localize(ResourceStrings.Get(-1182759411)), runTab.GetElapsedText());
                }

                // The result panel is shown when the tab has a dataset or run errors. A dataset
                // takes precedence over errors.
                WpfUtil.SetVisibility(runTab.HasDataset() || runTab.HasRunErrors(), ResultStatusPanel);
                if (runTab.HasDataset())
                {
                    ResultStatusIcon.Source = IconLoader.GetImage(ResourceStrings.Get(-1182759394));
                    // Shows the field and row counts, with pluralized forms in the tooltip.
                    ResultStatusText.Text = runTab.GetFieldCount().ToString(ResourceStrings.Get(-1182759305)) + ResourceStrings.Get(-1182759298)
                        + runTab.GetRowCount().ToString(ResourceStrings.Get(-1182759305));
                    ResultStatusText.ToolTip = PluralHelper.GetPlural(LocalizedStrings.GetLanguage(), ResourceStrings.Get(-1182743367), runTab.GetFieldCount())
                        + ResourceStrings.Get(-1182743288)
                        + PluralHelper.GetPlural(LocalizedStrings.GetLanguage(), ResourceStrings.Get(-1182733098), runTab.GetRowCount());
                }
                else if (runTab.HasRunErrors())
                {
                    ResultStatusIcon.Source = IconLoader.GetImage(ResourceStrings.Get(-1182738598));
                    ResultStatusText.Text = PluralHelper.GetPlural(LocalizedStrings.GetLanguage(), ResourceStrings.Get(-1182734114), runTab.GetErrorCount());
                    ResultStatusText.ToolTip = ResultStatusText.Text;
                }
                // The icon always shows the same tooltip as the text.
                ResultStatusIcon.ToolTip = ResultStatusText.ToolTip;
                return;
            }

            WpfUtil.SetVisibility(false, SelectedInfoItem, SelectedResultItem);
            WpfUtil.SetVisibility(true, CountStatusItem, WaitingStatusItem, SelectionStatusItem, StatusSeparator);
            // Counts cover every job in the repository, not just the filtered list. Example: 12
            // jobs with 2 running and none failed show the running panel and hide the failed one.
            StatusText.Text = string.Format(Localize(ResourceStrings.Get(-1182759354)), this.GetTasksRepository().SpaceTasks.Items.Count);

            int runningCount = this.GetTasksRepository().SpaceTasks.Items.Count(job => job.IsPreparingOrRunning);
            int failedCount = this.GetTasksRepository().SpaceTasks.Items.Count(job => job.Status == JobStatus.Failed);
            RunningCountText.Text = string.Format(Localize(ResourceStrings.Get(-1182759335)), runningCount);
            FailedCountText.Text = string.Format(Localize(ResourceStrings.Get(-1182759254)), failedCount);
            WpfUtil.SetVisibility(runningCount > 0, RunningCountPanel);
            WpfUtil.SetVisibility(failedCount > 0, FailedCountPanel);
            UpdateServerStatus();
        }

        private void UpdateServerStatus()
        {
            ServerText.Text = string.Empty;
            string toolTip = string.Empty;
            // With the default link: in server mode the current server's description is shown, or
            // a fallback text when there is none; otherwise the link file's name is shown with its
            // full path as tooltip, or the fallback text when there is no path. Without the
            // default link, the server description or the fallback text is shown.
            if (AppState.GetConfiguration().UseDefaultServerLink)
            {
                if (AppState.GetServerLink().IsServerMode())
                {
                    ServerText.Text = ConnectionRequest.GetCurrentServer() != null ? ConnectionRequest.GetCurrentServer().Description : Localize(ResourceStrings.Get(-1182759236));
                }
                else if (!string.IsNullOrEmpty(AppState.GetServerLink().GetLinkFilePath()))
                {
                    ServerText.Text = Path.GetFileName(AppState.GetServerLink().GetLinkFilePath()) ?? string.Empty;
                    toolTip = AppState.GetServerLink().GetLinkFilePath();
                }
                else
                {
                    ServerText.Text = Localize(ResourceStrings.Get(-1182759236));
                }
            }
            else
            {
                ServerText.Text = ConnectionRequest.GetCurrentServer() != null ? ConnectionRequest.GetCurrentServer().Description : Localize(ResourceStrings.Get(-1182759236));
            }

            // A known server version is appended to the tooltip.
            if (ApplicationState.GetServerVersion().HasValue)
            {
                toolTip = StringUtil.AppendIfNotEmpty(toolTip, ResourceStrings.Get(-1182744412));
                toolTip += string.Format(Localize(ResourceStrings.Get(-1182759277)), ApplicationState.GetServerVersion().ToString());
            }

            // An empty tooltip removes the tooltip from both the icon and the text.
            WpfUtil.SetToolTip(string.IsNullOrEmpty(toolTip) ? null : string.Format(Localize(ResourceStrings.Get(-1182759193)), toolTip), ServerIcon, ServerText);
        }

        private void UpdateErrorText()
        {
            // Hidden when there is no last error; otherwise it shows the flattened exception's
            // message.
            WpfUtil.SetVisibility(ApplicationState.GetLastError() != null, ErrorTextBlock);
            if (ApplicationState.GetLastError() != null)
            {
                ErrorTextBlock.Text = HelperUtil.FlattenException(ApplicationState.GetLastError(), null).Message;
            }
        }

        private void UpdateServerWarning()
        {
            // The warning is visible only with the default link, in server mode, and while the
            // server is unreachable.
            WpfUtil.SetVisibility(AppState.GetConfiguration().UseDefaultServerLink && AppState.GetServerLink().IsServerMode() && !AppState.GetServerLink().IsServerReachable(), ServerWarningTextBlock);
            ServerWarningTextBlock.Text = Localize(ResourceStrings.Get(-1182759227));
        }

        public void RefreshServer()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The link is reloaded and its status refreshed before the application state and the
            // UI updates that read them.
            AppState.GetServerLink().ReloadLink();
            AppState.GetServerLink().RefreshStatus();
            ApplicationState.RefreshState();
            UpdateJobListView();
            UpdateErrorText();
            UpdateServerWarning();
            Mouse.OverrideCursor = null;
        }

        public void ShowStatusMessage(string message)
        {
            // Without a server the toolbar message is always visible, and an empty message gets a
            // default text. With a server it is shown only when non-empty, so an empty message
            // hides it.
            if (!AppState.IsServerAvailable())
            {
                if (string.IsNullOrEmpty(message))
                {
                    message = Localize(ResourceStrings.Get(-1182759600));
                }
                // Invoked on the dispatcher so callers on other threads can use it.
                Dispatcher.Invoke(new Action(() =>
                {
                    ToolbarTextHostField.Text = message;
                    WpfUtil.SetVisibility(true, ToolbarTextHostField);
                }));
                return;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                ToolbarTextHostField.Text = message;
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(message), ToolbarTextHostField);
            }));
        }

        public async void ToggleSchedulerAsync()
        {
            // After switching mode and applying it, the scheduler is started if a server is
            // available and stopped if not.
            AppState.GetServerLink().SwitchMode();
            await AppState.ApplyServerModeAsync();
            if (AppState.IsServerAvailable())
            {
                StartSchedulerService();
            }
            else if (AppState.GetScheduler().IsRunning)
            {
                AppState.GetScheduler().Stop();
            }
        }

        private void RestoreWindowLocationAndSizeFromConfiguration()
        {
            WindowState state = AppState.GetConfiguration().MainWindowState;
            // A saved minimized state opens as normal.
            if (state == WindowState.Minimized)
            {
                state = WindowState.Normal;
            }
            WindowState = state;

            // Bounds are read only in the normal state, and
            // SaveWindowLocationAndSizeToConfiguration writes them only in that state. A maximized
            // window therefore keeps its earlier normal bounds.
            if (WindowState == WindowState.Normal)
            {
                ConfigurationUtil.ReadWindowLocationAndSize(this, AppState.GetConfiguration().MainWindowLocationAndSize);
            }

            ColumnStore.RestoreColumnWidths(JobListView, AppState.GetConfiguration().JobListColumnWidths);

            if (AppState.GetConfiguration().HideTagsPanel)
            {
                HideTagsPanel();
            }
            else
            {
                ShowTagsPanel(ConfigurationUtil.GridLengthFromString(AppState.GetConfiguration().TagsPanelWidth));
            }

            TagsPanelView.ReloadTags();
        }

        private void SaveWindowLocationAndSizeToConfiguration()
        {
            AppState.GetConfiguration().MainWindowState = WindowState;
            if (WindowState == WindowState.Normal)
            {
                ConfigurationUtil.SaveWindowLocationAndSize(this, AppState.GetConfiguration().MainWindowLocationAndSize);
            }

            ColumnStore.SaveColumnWidths(JobListView, AppState.GetConfiguration().JobListColumnWidths);

            // The width is saved only while the panel is shown, because a hidden panel's column is
            // 0 wide.
            if (!AppState.GetConfiguration().HideTagsPanel)
            {
                AppState.GetConfiguration().TagsPanelWidth = ConfigurationUtil.GridLengthToString(TagsColumn.Width);
            }

            TagsPanelView.SaveSelectedTags();
        }

        private void InitializeTrayIcon()
        {
            // Showing the window is the icon's main action, and UpdateTrayMenu is its update
            // callback.
            trayIcon = new TrayIcon(ResourceLoader.LoadIcon(ResourceStrings.Get(-1182732496), ResourceStrings.Get(-1182759483)),
                AppUtil.GetApplicationProductName(null), new Action(ShowWindow), new Action(UpdateTrayMenu));

            trayIcon.AddMenu(Localize(ResourceStrings.Get(-1182759466)), new Action(ShowWindow));
            trayIcon.AddMenuSeparator();
            // The exit item is added under the localized ExitCommand text, and UpdateTrayMenu
            // enables or disables it by that same text.
            trayIcon.AddMenu(Localize(ExitCommand), new Action(RequestShutdown));
        }

        private void UpdateTrayIcon()
        {
            if (trayIcon != null)
            {
                string iconName = ResourceStrings.Get(-1182732496);
                // Running tabs take precedence over failed ones, and the default icon is used when
                // there are neither.
                if (HasRunningTabs())
                {
                    iconName = ResourceStrings.Get(-1182731103);
                }
                else if (HasFailedTabs())
                {
                    iconName = ResourceStrings.Get(-1182734114);
                }

                // The icon is loaded only when the chosen name differs from the last one set.
                if (oldtrayIconPath != iconName)
                {
                    oldtrayIconPath = iconName;
                    trayIcon.SetIcon(ResourceLoader.LoadIcon(iconName, ResourceStrings.Get(-1182759483)));
                }
            }
        }

        /// <summary>
        /// Shows balloon.
        /// </summary>
        /// <param name="message"></param>
        private void ShowTrayInformation(string message)
        {
            trayIcon?.ShowInformation(message, AppUtil.GetApplicationProductName(null));
        }

        private void ShowTrayWarning(string warningMessage)
        {
            trayIcon?.ShowWarning(warningMessage, AppUtil.GetApplicationProductName(null));
        }

        private void UpdateTrayMenu()
        {
            // Exit is disabled while a message dialog, a file dialog or another dialog is shown.
            trayIcon?.EnableMenuItem(Localize(ExitCommand), !MessageDialogs.GetDialogOpen() && !Morph.FileDialogHelper.IsFileDialogShown && !MainWindowState.IsDialogShown());
        }

        /// <summary>
        /// Brings the window back from the tray.
        /// </summary>
        private void RestoreWindow()
        {
            // Does nothing while a shutdown is requested. Otherwise the window is set to normal,
            // shown and brought to the front.
            if (!isShutdownRequested)
            {
                WindowState = WindowState.Normal;
                Show();
                Activate();
            }
        }
    }
}
