/*
 * Main window of a WPF launcher that keeps a repository of jobs, shows them in a filterable list,
 * runs each job in its own result tab, drives a scheduler and mirrors activity in a tray icon and
 * status bar. OnInitialized builds everything in a fixed order: context menus, saved window state,
 * the job repository, the scheduler, the job list, the status panel, the server connection, the
 * tray icon and the named commands. User actions arrive as named commands and are routed through
 * Commands_CanExecute and Commands_Executed to the job and tab methods. At most one ProjectRunTab
 * exists per job, and the list's run marks show which jobs have one. Closing the window only hides
 * it to the tray unless ExitApplication has set exitRequested first.
 */
using Microsoft.FSharp.Core;
using Microsoft.Win32;
using Morph.CSContracts;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.FSharp;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.PluralProvider;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.Engine;
using Morph.FSContracts;
using Morph.Launcher;
using Morph.Scheduler;
using Morph.Scheduler.Converter;
using Morph.Scheduler.Util;
using Morph.Wpf.Common.Converters;
using Morph.Wpf.Common.Dialogs;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;
using Morph.Wpf.Common.XamlUtils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Util = Morph.CSContracts.Util.HelperUtil;

namespace App;


/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
internal sealed partial class MainWindow : Window
{
    /// <summary>
    /// InitializeComponent must run first because the handlers and later setup reach the named XAML
    /// elements. The RunRegistry handler refreshes every run mark in the job list whenever runs
    /// change.
    /// </summary>
    public MainWindow()
    {
        this.InitializeComponent();
        Title = AppUtil.GetApplicationProductName(null);

        RunRegistry.AddChangedHandler(this.Runs_Changed);
    }
    /// <summary>
    /// Returns the repository that OnInitialized sets, which is null until then, so every method
    /// that calls this must run after initialization.
    /// </summary>
    public TasksRepository<Job> GetTasks()
    {
        return this.tasks;
    }
    private void SetTasks(TasksRepository<Job> tasks)
    {
        this.tasks = tasks;
    }

    #region Properties

    /// <summary>
    /// Named-command registry: InitializeCommands fills it, attaches it to this window and sets its
    /// two handlers, and OnClosed detaches it.
    /// </summary>
    public CommandBindings Commands = new CommandBindings();

    #endregion Properties

    #region EventHandlers

    /// <summary>
    /// The order matters: the menu items must exist before InitializeCommands registers them, and
    /// the scheduler must be set in AppHost before StartScheduler and ConnectToServer use it. An
    /// exception at any step goes to AppHost.HandleException and skips the remaining steps, so
    /// later fields such as trayIcon can stay null.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        try
        {
            // Setup context menus
            this.InitializeContextMenus();

            // Read configuration
            this.RestoreWindowState();

            // Load and create jobs repo
            var storage = new SpaceStorageConfiguration(AppHost.GetStoragePath(), new FileSystem());
            // The repository is built from a key string, file-system storage under the AppHost
            // storage path, a collection factory and a conversion pipeline, and it replaces any
            // previous repository.
            this.SetTasks(new TasksRepository<Job>(ResourceStrings.Get(1453157112), storage, new DefaultJobCollectionFactory<Job>(), new LauncherJobConvertationPipeline()));
            // Subscribing before LoadTasks lets any collection change raised while loading reach
            // Jobs_CollectionChanged, which is what attaches the per-job property handler.
            GetTasks().SpaceTasks.OnJobsCollectionChanged += this.Jobs_CollectionChanged;
            GetTasks().SpaceTasks.LoadTasks();

            // The scheduler lives in AppHost so other code can reach it, and its start event is
            // handled on the UI thread in Scheduler_ScheduledStart.
            AppHost.SetScheduler(new Scheduler<Job>());
            AppHost.GetScheduler().OnScheduledStart += this.Scheduler_ScheduledStart;

            // Start scheduler
            this.StartScheduler();

            // Job list
            this.LoadJobList();

            // Tags filter
            this.TagsPanel.AddFilterChangedHandler(this.TagsPanel_FilterChanged);

            // Status panel
            this.UpdateStatusPanel();

            // Server connection
            this.UpdateServerError();
            // Error and warning banners are set from the current settings before any connection
            // attempt.
            this.UpdateServerWarning();

            // With an empty tag, ConnectToServer either sets a localized default tooltip
            // (scheduler disabled) or connects and starts the scheduler asynchronously (scheduler
            // enabled).
            this.ConnectToServer(string.Empty);

            // Before this runs trayIcon is null, which is why the tray helpers check for null.
            this.CreateTrayIcon();

            // Runs last because it registers buttons and the menu items found by
            // InitializeContextMenus, then does a first Refresh.
            this.InitializeCommands();
        }
        catch (Exception ex)
        {
            // Catches failures from any setup step, so a failing step leaves the window open with
            // only part of its setup done.
            AppHost.HandleException(ex, ResourceStrings.Get(1453157002), (string)null);
        }
    }

    /// <summary>
    /// A plain close cancels and hides the window to the tray. Only after ExitApplication has set
    /// exitRequested is the user asked to confirm. Declining clears the flag so the next close
    /// hides again. Confirming disposes the tray icon, saves window state unless the app is
    /// read-only, and stops the scheduler.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        if (!this.exitRequested)
        {
            e.Cancel = true;
            this.Hide();
        }
        else
        {
            if (!MessageBoxHelper.Confirm(this.Localize(ResourceStrings.Get(1453157039)), this))
            {
                this.exitRequested = false;
                e.Cancel = true;
            }
            else
            {
                this.trayIcon?.Dispose();
                if (!AppHost.IsReadOnly())
                {
                    this.SaveWindowState();
                }

                AppHost.GetScheduler().Stop();
            }
        }

        // The base handler runs in every branch and sees the Cancel value set above.
        base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        // Detaches the command bindings that InitializeCommands attached to this window.
        this.Commands.Detach();

        base.OnClosed(e);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs once the window is loaded, because the minimize button can only be removed from a
        // window that already exists.
        WpfUtil.RemoveWindowMinimizeButton(this);
    }

    /// <summary>
    /// Clamps the job column to the new window width, then passes the same width to each open tab
    /// for its parameters area.
    /// </summary>
    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        this.UpdateJobsColumnMaxWidth(e.NewSize.Width);

        foreach (ProjectRunTab tab in this.GetTabs())
        {
            tab.SetParametersWidth(e.NewSize.Width);
        }
    }

    /// <summary>
    /// The column limit keeps room for the splitter, the minimum tags width and a 20-pixel margin.
    /// For example, width 1000, splitter 3 and tags minimum 150 give 1000 - 3 - 150 - 20 = 827. A
    /// non-positive width is ignored and a negative result is raised to 0.
    /// </summary>
    private void UpdateJobsColumnMaxWidth(double width)
    {
        if (width <= 0) return;

        double maxWidth = Math.Max(0, width - this.SplitterColumn.ActualWidth - this.TagsColumn.MinWidth - 20);

        this.JobsColumn.MaxWidth = maxWidth;
        // The width is set only when the column is already wider than the new limit, so a narrower
        // user-chosen width is kept.
        if (this.JobsColumn.ActualWidth > maxWidth)
        {
            this.JobsColumn.Width = new GridLength(maxWidth); // Ensure columns are proportionate when width is changed
        }
    }

    private void RunTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes raised during XAML loading would reach status controls that are not
        // ready yet.
        if (!this.IsLoaded)
        {
            return; // Prevent NullReferenceException when initialized
        }

        this.UpdateStatusPanel();
        // Keyboard gestures act only while the jobs tab is selected, so shortcuts such as Ctrl+N
        // are off while a result tab is shown.
        this.Commands.SetGesturesEnabled(this.RunTabs.SelectedItem == this.JobsTab);
    }

    /// <summary>
    /// A right-click on the jobs tab header first selects that tab. The tab menu opens only if at
    /// least one of the bulk-close commands would do something.
    /// </summary>
    private void JobsTabHeader_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (this.RunTabs.SelectedItem != this.JobsTab)
        {
            this.RunTabs.SelectedItem = this.JobsTab;
        }

        if (this.CanCloseAllTabs() || this.CanCloseOtherTabs() || this.CanCloseFinishedTabs())
        {
            this.tabContextMenu.IsOpen = true;    // Only show context menu if tab already selected
        }
    }

    /// <summary>
    /// Uses the weak PropertyChangedEventManager, so the window does not hold jobs alive. NewItems
    /// or OldItems can be null (for example on a reset), and the empty-array fallback turns that
    /// case into a no-op. Handlers are added for new items and removed for old ones, filtered to
    /// one property name.
    /// </summary>
    private void Jobs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        var newItems = e.NewItems;
        foreach (var item in newItems?.OfType<INotifyPropertyChanged>() ?? Array.Empty<INotifyPropertyChanged>())
        {
            PropertyChangedEventManager.AddHandler(item, this.Job_PropertyChanged, ResourceStrings.Get(1453157710));
        }

        var oldItems = e.OldItems;
        foreach (var item in oldItems?.OfType<INotifyPropertyChanged>() ?? Array.Empty<INotifyPropertyChanged>())
        {
            PropertyChangedEventManager.RemoveHandler(item, this.Job_PropertyChanged, ResourceStrings.Get(1453157710));
        }
    }

    /// <summary>
    /// Senders that are not a Job are ignored. Dispatcher.Invoke runs OnJobUpdated on the window's
    /// thread and blocks the raising thread until it returns, so the UI is touched only on its own
    /// thread whichever thread changed the job.
    /// </summary>
    private void Job_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        var job = sender as Job;

        if (job == null)
        {
            return;
        }

        Dispatcher.Invoke(delegate
        {
            this.OnJobUpdated(job);
        });
    }

    /**
     * Handle any exceptions during execution and report our exception handler.
     */
    private void Scheduler_ScheduledStart(object sender, ScheduledStartEventArgs<Job> e)
    {
        // Scheduler events are marshalled to the UI thread. After the usual refresh, a start
        // without an exception shows a tray balloon with the project name. A start with an
        // exception shows a tray warning and passes the exception to AppHost.HandleException.
        Dispatcher.Invoke(delegate
        {
            this.OnJobUpdated(e.Project);

            if (e.Exception is null)
            {
                this.ShowTrayInformation(string.Format(this.Localize(ResourceStrings.Get(1453153034)), (object)e.Project.ProjectName));
            }
            else
            {
                this.ShowTrayWarning(string.Format(this.Localize(ResourceStrings.Get(1453153074)), (object)e.Project.ProjectName));
                AppHost.HandleException(e.Exception, null, null);
            }
        });
    }

    /// <summary>
    /// Does nothing when the scheduler is disabled or already running, so the repeated calls from
    /// OnInitialized and ConnectAndStartAsync attach the jobs and start the scheduler only once.
    /// </summary>
    private void StartScheduler()
    {
        if (!AppHost.IsSchedulerEnabled())
            return;

        if (!AppHost.GetScheduler().IsRunning)
        {
            AppHost.GetScheduler().AttachSchedulableItems(new SchedulableJobs(this.GetTasks()));
            AppHost.GetScheduler().Start();
        }
    }

    /// <summary>
    /// Single refresh point for any job change: command states, that job's run mark, its tab, the
    /// status bar and the tray icon, in that order.
    /// </summary>
    public void OnJobUpdated(Job job)
    {
        this.UpdateCommands();
        this.RefreshRunMark(job);
        this.InvalidateTab(job);
        this.UpdateStatusPanel();
        this.UpdateTrayIcon();
    }

    /// <summary>
    /// Setting the flag before Close sends OnClosing down the confirm-and-exit path instead of
    /// hiding. The guard stops a second request while a close is already in progress.
    /// </summary>
    private void ExitApplication()
    {
        if (!this.exitRequested)
        {
            this.exitRequested = true;
            this.Close();
        }
    }

    /// <summary>
    /// Goes through the Dispatcher so tray callbacks and other threads can call it. RestoreFromTray
    /// does nothing once an exit has been requested.
    /// </summary>
    public void ShowFromTray()
    {
        Dispatcher.Invoke(new Action(this.RestoreFromTray));
    }

    /// <summary>
    /// IsModalDialogShown stays true for as long as the dialog is open. When the options are
    /// accepted, the tags panel is hidden or shown again to match the setting, reusing the last
    /// remembered width.
    /// </summary>
    private void EditOptions()
    {
        LauncherController.IsModalDialogShown = true;
        if (OptionsDialog.ShowModal())
        {
            if (AppHost.GetSettings().HideTagsPanel)
            {
                this.HideTagsPanel();
            }
            else
            {
                this.ShowTagsPanel(this.tagsPanelWidth);
            }
        }

        LauncherController.IsModalDialogShown = false;
    }

    /// <summary>
    /// async void: the caller cannot await or catch it. The server link is reset, the server is
    /// reloaded only in server mode, the cache is cleared and a reconnect is awaited, with the wait
    /// cursor shown until the connect completes.
    /// </summary>
    public async void RefreshAsync()
    {
        Mouse.OverrideCursor = Cursors.Wait;

        AppHost.GetServerLink().Reset();
        if (AppHost.GetServerLink().IsServerMode())
        {
            this.ReloadServer();
        }

        AppHost.GetServerLink().ClearCache();
        await AppHost.ConnectAsync();
        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Clears the server link cache and awaits a full server reload behind the wait cursor. As
    /// async void, the caller cannot await it.
    /// </summary>
    public async void RunBusyAsync()
    {
        Mouse.OverrideCursor = Cursors.Wait;

        AppHost.GetServerLink().ClearCache();
        await AppHost.ReloadServerAsync();
        Mouse.OverrideCursor = null;
    }

    private void Runs_Changed(object sender, EventArgs e)
    {
        this.RefreshRunMarks();
    }

    private void JobContextMenu_Opened(object sender, RoutedEventArgs e)
    {
        this.UpdateCommands();
    }

    /// <summary>
    /// Localizes text in the context of this window.
    /// </summary>
    private string Localize(string text)
    {
        return Localizer.Localize(this, text);
    }

    #endregion EventHandlers

    #region State

    /// <summary>
    /// Job repository, set once in OnInitialized and shared with every tab and with the scheduler's
    /// SchedulableJobs.
    /// </summary>
    private TasksRepository<Job> tasks;
    /// <summary>
    /// True only between ExitApplication and the end of OnClosing. It separates a real exit from
    /// hide-to-tray, and it blocks RestoreFromTray.
    /// </summary>
    private bool exitRequested;
    /// <summary>
    /// Last JobsColumn width while the tags panel was shown. It stays null until ShowTagsPanel or
    /// HideTagsPanel sets it, and ShowTagsPanel then falls back to 200.
    /// </summary>
    private GridLength? tagsPanelWidth;
    /// <summary>
    /// Null until CreateTrayIcon runs, and disposed in OnClosing on a confirmed exit.
    /// </summary>
    private TrayIcon trayIcon;

    /// <summary>
    /// Name of the tray image last applied, so UpdateTrayIcon reloads the image only when the name
    /// changes.
    /// </summary>
    string trayIconName = string.Empty;

    #endregion State

    #region CxMenus

    /// <summary>
    /// Context menus and their items come from window resources at startup, not from XAML fields,
    /// so they are kept here for command registration and for opening by code.
    /// </summary>
    private ContextMenu jobContextMenu;
    private ContextMenu jobListContextMenu;
    private ContextMenu tabContextMenu;

    private MenuItem runMenuItem;
    private MenuItem runAndCloseMenuItem;
    private MenuItem runWithPromptMenuItem;
    private MenuItem cancelMenuItem;
    private MenuItem openProjectMenuItem;
    private MenuItem editMenuItem;
    private MenuItem commandsMenuItem;
    private MenuItem duplicateMenuItem;
    private MenuItem deleteMenuItem;
    private MenuItem newMenuItem;
    private MenuItem closeTabMenuItem;
    private MenuItem closeAllTabsMenuItem;
    private MenuItem closeOtherTabsMenuItem;
    private MenuItem closeFinishedTabsMenuItem;

    /// <summary>
    /// FindResource throws if a key is missing, and FindLogicalNode returns null for a name it
    /// cannot find, which leaves that field null. Must run before InitializeCommands, which
    /// registers these items.
    /// </summary>
    private void InitializeContextMenus()
    {
        this.jobContextMenu = (ContextMenu)this.FindResource(ResourceStrings.Get(1453157332));
        this.runMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobContextMenu, ResourceStrings.Get(1453157350));
        this.runAndCloseMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobContextMenu, ResourceStrings.Get(1453157355));
        this.runWithPromptMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobContextMenu, ResourceStrings.Get(1453157252));
        this.cancelMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobContextMenu, ResourceStrings.Get(1453157278));
        this.openProjectMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobContextMenu, ResourceStrings.Get(1453157294));
        this.editMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobContextMenu, ResourceStrings.Get(1453157307));
        this.commandsMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobContextMenu, ResourceStrings.Get(1453156429));
        this.duplicateMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobContextMenu, ResourceStrings.Get(1453156443));
        this.deleteMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobContextMenu, ResourceStrings.Get(1453156458));

        this.jobListContextMenu = (ContextMenu)this.FindResource(ResourceStrings.Get(1453156474));
        this.newMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobListContextMenu, ResourceStrings.Get(1453156360));

        this.tabContextMenu = (ContextMenu)this.FindResource(ResourceStrings.Get(1453156381));
        this.closeTabMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.tabContextMenu, ResourceStrings.Get(1453156399));
        this.closeAllTabsMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.tabContextMenu, ResourceStrings.Get(1453156413));
        this.closeOtherTabsMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.tabContextMenu, ResourceStrings.Get(1453156566));
        this.closeFinishedTabsMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.tabContextMenu, ResourceStrings.Get(1453156598));
    }

    /// <summary>
    /// Each command name is bound to its button and/or menu item plus optional key gestures.
    /// Close-tab has two gestures (Ctrl+F4 and Ctrl+W). The names used here must match the ones
    /// compared in Commands_CanExecute and Commands_Executed, or a command silently stays always
    /// enabled or does nothing.
    /// </summary>
    private void InitializeCommands()
    {
        this.Commands.Register(ResourceStrings.Get(1453159125), new UIElement[] { this.NewJobButton, this.newMenuItem },
            new KeyGesture(Key.N, ModifierKeys.Control));
        this.Commands.Register(ResourceStrings.Get(1453156490), new UIElement[] { this.EditButton, this.editMenuItem });
        this.Commands.Register(ResourceStrings.Get(1453156497), new UIElement[] { this.DuplicateButton, this.duplicateMenuItem });
        this.Commands.Register(ResourceStrings.Get(1453156517), new UIElement[] { this.DeleteButton, this.deleteMenuItem });

        this.Commands.Register(ResourceStrings.Get(1453156534), this.ExportButton);
        this.Commands.Register(ResourceStrings.Get(1453156679), this.ClearButton);
        this.Commands.Register(ResourceStrings.Get(1453156693), this.RefreshButton);
        this.Commands.Register(ResourceStrings.Get(1453158861), this.openProjectMenuItem);

        this.Commands.Register(ResourceStrings.Get(1453159007), this.runMenuItem);
        this.Commands.Register(ResourceStrings.Get(1453156716), this.runAndCloseMenuItem);
        this.Commands.Register(ResourceStrings.Get(1453159013), this.runWithPromptMenuItem);
        this.Commands.Register(ResourceStrings.Get(1453158779), this.cancelMenuItem);
        this.Commands.Register(ResourceStrings.Get(1453156730), this.commandsMenuItem);

        // The close button and Alt+F4 go to ExitApplication (see Commands_Executed), so they start
        // a real, confirmed exit instead of hiding to the tray.
        this.Commands.Register(ResourceStrings.Get(1453156621), this.CloseButton, new KeyGesture(Key.F4, ModifierKeys.Alt));
        this.Commands.Register(ResourceStrings.Get(1453158668), new[] { this.closeTabMenuItem }, new[] { new KeyGesture(Key.F4, ModifierKeys.Control), new KeyGesture(Key.W, ModifierKeys.Control) });
        this.Commands.Register(ResourceStrings.Get(1453156624), this.closeAllTabsMenuItem);
        this.Commands.Register(ResourceStrings.Get(1453156655), this.closeOtherTabsMenuItem);
        this.Commands.Register(ResourceStrings.Get(1453156805), this.closeFinishedTabsMenuItem);

        // Handlers are set after the registrations, and the closing Refresh gives the controls
        // their first enabled states.
        this.Commands.AttachTo(this);
        this.Commands.SetCanExecuteHandler(new KeyHandler(this.Commands_CanExecute));
        this.Commands.SetExecutedHandler(new MouseHandler(this.Commands_Executed));

        this.UpdateCommands();
    }

    /// <summary>
    /// Called after selection, job or tab changes so buttons and menu items track the current
    /// state.
    /// </summary>
    private void UpdateCommands()
    {
        this.Commands.Refresh();
    }

    /// <summary>
    /// Matches the command name against each known name in turn. Any name not listed, such as new
    /// job, close, or the commands on the export, clear and refresh buttons, is always enabled. Run
    /// and run-and-close share the CanRun check.
    /// </summary>
    private void Commands_CanExecute(object sender, MenuClickArgs e)
    {
        var command = e.GetCommandName();

        if (command == ResourceStrings.Get(1453156490))
            e.SetCanExecute(this.CanEdit());
        else if (command == ResourceStrings.Get(1453156730))
            e.SetCanExecute(this.CanEditCommands());
        else if (command == ResourceStrings.Get(1453156497))
            e.SetCanExecute(this.CanDuplicate());
        else if (command == ResourceStrings.Get(1453156517))
            e.SetCanExecute(this.CanDelete());

        else if (command == ResourceStrings.Get(1453159007))
            e.SetCanExecute(this.CanRun());
        else if (command == ResourceStrings.Get(1453156716))
            e.SetCanExecute(this.CanRun());
        else if (command == ResourceStrings.Get(1453159013))
            e.SetCanExecute(this.CanRunWithPrompt());
        else if (command == ResourceStrings.Get(1453158779))
            e.SetCanExecute(this.CanCancel());
        else if (command == ResourceStrings.Get(1453158861))
            e.SetCanExecute(this.CanOpenProject());

        else if (command == ResourceStrings.Get(1453158668))
            e.SetCanExecute(this.CanCloseTab());
        else if (command == ResourceStrings.Get(1453156624))
            e.SetCanExecute(this.CanCloseAllTabs());
        else if (command == ResourceStrings.Get(1453156655))
            e.SetCanExecute(this.CanCloseOtherTabs());
        else if (command == ResourceStrings.Get(1453156805))
            e.SetCanExecute(this.CanCloseFinishedTabs());
        else
            e.SetCanExecute(true);
    }

    /// <summary>
    /// Dispatches by the same names. The three run variants differ only in their flags: run passes
    /// none, run-and-close sets closeOnSuccess and run-with-prompt sets promptParameters. Going by
    /// the code, the export-button command opens the tag editor, the clear-button command opens
    /// options and the refresh-button command reloads the server. An unknown name does nothing.
    /// </summary>
    private void Commands_Executed(object sender, ContextClickArgs e)
    {
        var command = e.GetCommandName();

        if (command == ResourceStrings.Get(1453159125))
            this.AddJob(string.Empty);
        else if (command == ResourceStrings.Get(1453156490))
            this.EditJob();
        else if (command == ResourceStrings.Get(1453156730))
            this.EditJobCommands();
        else if (command == ResourceStrings.Get(1453156497))
            this.DuplicateJob();
        else if (command == ResourceStrings.Get(1453156517))
            this.DeleteJobs();

        else if (command == ResourceStrings.Get(1453156621))
            this.ExitApplication();
        else if (command == ResourceStrings.Get(1453159007))
            this.RunJob(this.GetSelectedJob(), false, false, false, null);
        else if (command == ResourceStrings.Get(1453156716))
            this.RunJob(this.GetSelectedJob(), true, false, false, null);
        else if (command == ResourceStrings.Get(1453159013))
            this.RunJob(this.GetSelectedJob(), false, true, false, null);
        else if (command == ResourceStrings.Get(1453158779))
            this.CancelJob(this.GetSelectedJob());
        else if (command == ResourceStrings.Get(1453158861))
            this.OpenJobProject(this.GetSelectedJob());

        else if (command == ResourceStrings.Get(1453156534))
            this.EditTags(null);
        else if (command == ResourceStrings.Get(1453156679))
            this.EditOptions();
        else if (command == ResourceStrings.Get(1453156693))
            this.ReloadServer();

        else if (command == ResourceStrings.Get(1453158668))
            this.CloseCurrentTab();
        else if (command == ResourceStrings.Get(1453156624))
            this.CloseAllTabs();
        else if (command == ResourceStrings.Get(1453156655))
            this.CloseOtherTabs();
        else if (command == ResourceStrings.Get(1453156805))
            this.CloseFinishedTabs();
    }

    private bool HasRunningTabs()
    {
        return CollectionHelper.HasItems(this.GetRunningTabs());
    }

    private bool HasScheduledTabs()
    {
        return CollectionHelper.HasItems(this.GetScheduledTabs());
    }

    /// <summary>
    /// Builds a fresh list of tabs that pass IsRunning, so the count can be checked and the first
    /// item compared.
    /// </summary>
    private List<ProjectRunTab> GetRunningTabs()
    {
        return this.GetTabs().Where(tab => IsRunning(tab)).ToList();
    }

    private List<ProjectRunTab> GetScheduledTabs()
    {
        return this.GetTabs().Where(tab => IsScheduled(tab)).ToList();
    }

    /// <summary>
    /// Null when the jobs tab, or nothing, is selected, because only result tabs are ProjectRunTab.
    /// </summary>
    private ProjectRunTab GetSelectedTab()
    {
        return this.RunTabs.SelectedItem as ProjectRunTab;
    }

    /// <summary>
    /// Returns a copied list, so loops that close tabs are not enumerating RunTabs.Items while
    /// Tab_SessionChanged removes from it.
    /// </summary>
    private List<ProjectRunTab> GetTabs()
    {
        return this.RunTabs.Items.OfType<ProjectRunTab>().ToList();
    }

    private List<ProjectRunTab> GetFinishedTabs()
    {
        return this.GetTabs().Where(tab => IsFinished(tab)).ToList();
    }

    /// <summary>
    /// SingleOrDefault throws if two tabs hold the same job, so callers keep at most one tab per
    /// job by checking this before AddTab.
    /// </summary>
    private ProjectRunTab FindTab(Job job)
    {
        return this.RunTabs.Items.OfType<ProjectRunTab>().SingleOrDefault(tab => tab.GetCurrentJob() == job);
    }

    private void ShowRunningJob(Job job)
    {
        if (job.Status != JobStatus.Running)
        {
            return;
        }

        if (this.FindTab(job) == null)
        {
            this.AddTab(job, null).SetShowResultTable(true);
        }
    }

    /// <summary>
    /// Every tab shares tabContextMenu and reports back through five handlers. These must be
    /// mirrored exactly in RemoveTab or the window keeps receiving events from a removed tab.
    /// </summary>
    private ProjectRunTab AddTab(Job job, JobParameterCollection parameters)
    {
        ProjectRunTab newTab = new ProjectRunTab(job, this.GetTasks(), parameters);
        newTab.SetContextMenu(this.tabContextMenu);

        var tab = newTab;
        tab.AddCommandInvokedHandler(new ObjectEventHandler<Job>(this.Tab_JobChanged));
        tab.AddSessionChangedHandler(this.Tab_SessionChanged);
        tab.AddStatusRefreshedHandler(this.Tab_StatusRefreshed);
        tab.AddStatusMessageHandler(this.Tab_StatusMessage);
        // The same AddCommandInvokedHandler name takes a Job-typed delegate above and a
        // CommandArgs-typed one here, and the delegate type decides which event each handler
        // serves.
        tab.AddCommandInvokedHandler(new ObjectEventHandler<CommandArgs>(this.Tab_CommandInvoked));

        this.RunTabs.Items.Add(tab);

        return tab;
    }

    private void InvalidateTab(Job job)
    {
        var tab = this.FindTab(job);
        tab?.InvalidateUi();
    }

    /// <summary>
    /// New delegate instances still unsubscribe because delegate removal compares target and
    /// method. The run mark is refreshed after removal, so FindTab no longer finds the tab and the
    /// mark clears.
    /// </summary>
    private void RemoveTab(ProjectRunTab tab)
    {
        tab.RemoveCommandInvokedHandler(new ObjectEventHandler<Job>(this.Tab_JobChanged));
        tab.RemoveSessionChangedHandler(this.Tab_SessionChanged);
        tab.RemoveStatusRefreshedHandler(this.Tab_StatusRefreshed);
        tab.RemoveStatusMessageHandler(this.Tab_StatusMessage);
        tab.RemoveCommandInvokedHandler(new ObjectEventHandler<CommandArgs>(this.Tab_CommandInvoked));

        this.RunTabs.Items.Remove(tab);
        this.RefreshRunMark(tab.GetCurrentJob());
        this.UpdateTrayIcon();
    }

    private void Tab_JobChanged(object sender, ObjectEventArgs<Job> e)
    {
        this.OnJobUpdated(e.Object);
    }

    /// <summary>
    /// A session change on a tab removes that tab. CloseCurrentTab and the bulk closes only reset
    /// sessions and rely on this handler to remove the tab.
    /// </summary>
    private void Tab_SessionChanged(object sender, EventArgs e)
    {
        this.RemoveTab((ProjectRunTab)sender);
    }

    private void Tab_StatusRefreshed(object sender, EventArgs e)
    {
        this.UpdateStatusPanel();
    }

    private void Tab_StatusMessage(object sender, StringEventArgs e)
    {
        this.ShowTrayInformation(e.Value);
    }

    private void Tab_CommandInvoked(object sender, ObjectEventArgs<CommandArgs> e)
    {
        this.RunCommand(e.Object);
    }

    #endregion CxMenus

    #region TasksListView

    /// <summary>
    /// The ItemsChanged handler is detached while the list is rebuilt, so clearing and adding items
    /// does not trigger RefreshRunMarks on each change. One full refresh and a tag-count update
    /// follow, and the handler is attached again at the end.
    /// </summary>
    private void LoadJobList()
    {
        this.JobList.RemoveItemsChangedHandler(this.JobList_ItemsChanged);

        var jobs = this.TagsPanel.IsFiltering()
            ? this.GetTasks().SpaceTasks.Items.Where(this.MatchesFilter).ToList()
            : this.GetTasks().SpaceTasks.Items.ToList();

        this.JobList.Items.Clear();
        foreach (var job in jobs)
        {
            this.JobList.Items.Add(job);
        }

        this.RefreshRunMarks();

        this.TagsPanel.UpdateCounts(this.JobList.GetJobs());

        this.JobList.AddItemsChangedHandler(this.JobList_ItemsChanged);
    }

    private bool MatchesFilter(Job job)
    {
        return this.TagsPanel.Matches(job);
    }

    /// <summary>
    /// If the new job matches the current filter it is added straight to the visible list.
    /// Otherwise this method clears the filter and does not add the job itself. Either way the job
    /// is then selected, scrolled to and focused, and its run mark and the status bar are updated.
    /// </summary>
    private void SelectNewJob(Job job)
    {
        if (!this.TagsPanel.Matches(job))
        {
            this.TagsPanel.ClearFilter();
        }
        else
        {
            this.JobList.Items.Add(job);
            this.TagsPanel.UpdateCounts(this.JobList.GetJobs());
        }
        this.JobList.SelectedItem = job;
        this.JobList.ScrollIntoView(job);
        WpfUtil.FocusListViewItem(this.JobList, job);

        // Required when adding new jobs
        this.RefreshRunMark(job);
        this.UpdateStatusPanel();
    }

    private void RefreshRunMarks()
    {
        foreach (Job job in this.JobList.Items)
        {
            this.RefreshRunMark(job);
        }
    }

    /// <summary>
    /// The mark is on exactly when a result tab exists for the job.
    /// </summary>
    private void RefreshRunMark(Job job)
    {
        this.JobList.SetOpenMark(job, this.FindTab(job) != null);
    }

    private void JobList_ItemsChanged(object sender, EventArgs e)
    {
        this.RefreshRunMarks();
    }

    /// <summary>
    /// Acts as a toggle: a running job is cancelled. Any other job is run, and holding Ctrl (alone)
    /// sets closeOnSuccess.
    /// </summary>
    private void JobList_RunRequested(object sender, ObjectEventArgs e)
    {
        var job = (Job)e.Object;

        if (job.Status == JobStatus.Running)
        {
            this.CancelJob(job);
            return;
        }

        var closeOnSuccess = Keyboard.Modifiers == ModifierKeys.Control;

        this.RunJob(job, closeOnSuccess, false, false, null);
    }

    /// <summary>
    /// Switches to the job's result tab if it has one, and otherwise does nothing.
    /// </summary>
    private void JobList_ShowRunRequested(object sender, ObjectEventArgs e)
    {
        var job = (Job)e.Object;

        var tab = this.FindTab(job);
        if (tab != null)
        {
            this.RunTabs.SelectedItem = tab;
        }
    }

    private void JobList_EditRequested(object sender, ObjectEventArgs e)
    {
        this.EditJob();
    }

    private void JobList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        this.UpdateCommands();
    }

    /// <summary>
    /// Enter opens the editor, and Handled stops the list from also processing the key.
    /// </summary>
    private void JobList_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            e.Handled = true;
            this.EditJob();
        }
    }

    /// <summary>
    /// A dropped file's path is passed in, so AddJob skips its file dialog.
    /// </summary>
    private void JobList_FileDropped(object sender, StringEventArgs e)
    {
        this.AddJob(e.Value);
    }

    /// <summary>
    /// Used by run, cancel and open-project, which act on one job only, so a multi-selection yields
    /// null and those commands stay disabled.
    /// </summary>
    private Job GetSelectedJob()
    {
        // Return selected project or null if two or more selected
        return this.JobList.SelectedItems.Count == 1 ? this.JobList.SelectedItem as Job : null;
    }

    private bool CanEdit()
    {
        return this.JobList.SelectedItems.Count == 1;
    }

    private bool CanEditCommands()
    {
        return this.JobList.SelectedItems.Count == 1;
    }

    private bool CanDuplicate()
    {
        return this.JobList.SelectedItems.Count == 1;
    }

    private bool CanDelete()
    {
        return this.JobList.SelectedItems.Count > 0;
    }

    /// <summary>
    /// Needs exactly one selected job whose status is neither Running nor Disabled.
    /// </summary>
    private bool CanRun()
    {
        var project = this.GetSelectedJob();
        return project != null && !Util.IsOneOf(project.Status, JobStatus.Running, JobStatus.Disabled);
    }

    /// <summary>
    /// CanRun has already ensured a selected job, so GetSelectedJob is not null here. The prompt
    /// also needs at least one parameter.
    /// </summary>
    private bool CanRunWithPrompt()
    {
        return this.CanRun() && !CollectionUtil.IsListNullOrEmpty(this.GetSelectedJob().Parameters);
    }

    private bool CanCancel()
    {
        var project = this.GetSelectedJob();
        return project != null && project.Status == JobStatus.Running;
    }

    private bool CanOpenProject()
    {
        return this.JobList.SelectedItems.Count == 1;
    }

    /// <summary>
    /// An empty path opens a file dialog, and cancelling it (an empty result) ends the method
    /// without changes. While a tag filter is active the new job gets the selected tags, so it
    /// stays visible. The job is added to the repository only if the editor is accepted.
    /// </summary>
    public void AddJob(string path)
    {
        var job = this.GetTasks().SpaceTasks.BuildEmptyJob();

        if (string.IsNullOrEmpty(path))
        {
            path = FileDialogFactory.OpenFile(this.Localize(ResourceStrings.Get(1453147966)), ResourceStrings.Get(1453159157), this.Localize(ResourceStrings.Get(1453156827)) + ResourceStrings.Get(1453156848), null, true, this);
        }

        if (!string.IsNullOrEmpty(path))
        {
            job.ProjectPath = path;
            if (this.TagsPanel.IsFiltering())
            {
                job.Tags = new Morph.CSContracts.StringCollection(this.TagsPanel.GetSelectedTags()) { ElementName = ResourceStrings.Get(1453146582), };

            }

            LauncherController.IsModalDialogShown = true;
            if (JobEditorDialog.ShowModal(job))
            {
                this.GetTasks().SpaceTasks.AddNewJob(job);
                this.SelectNewJob(job);
            }

            LauncherController.IsModalDialogShown = false;
        }
    }

    /// <summary>
    /// Unlike AddJob the path is given, so there is no file dialog, and the window is first brought
    /// back from the tray. After the job is added, a job with a schedule other than NoSchedule gets
    /// a message showing its scheduled time.
    /// </summary>
    public void AddJobFromProject(string path)
    {
        LauncherController.IsModalDialogShown = true;

        // Make screen friendly
        this.ShowFromTray();

        // Proceed
        var job = this.GetTasks().SpaceTasks.BuildEmptyJob();
        job.ProjectPath = path;

        if (this.TagsPanel.IsFiltering())
        {
            job.Tags = new Morph.CSContracts.StringCollection(this.TagsPanel.GetSelectedTags()) { ElementName = ResourceStrings.Get(1453146582), };
        }

        if (JobEditorDialog.ShowModal(job))
        {
            this.GetTasks().SpaceTasks.AddNewJob(job);
            this.SelectNewJob(job);

            if (!(job.Schedule is NoSchedule))
            {
                MessageBoxHelper.ShowInformation(string.Format(this.Localize(ResourceStrings.Get(1453156745)), (object)job.ScheduledTime), this);
            }
        }

        LauncherController.IsModalDialogShown = false;
    }

    /// <summary>
    /// Accepted edits are saved through UpdateJob. If the edit moved the job out of the current
    /// filter, the filter is cleared and the job reselected. Otherwise only its row and the tag
    /// counts are refreshed.
    /// </summary>
    private void EditJob()
    {
        if (!this.CanEdit())
        {
            return;
        }

        var project = (Job)this.JobList.SelectedItem;

        LauncherController.IsModalDialogShown = true;

        if (JobEditorDialog.ShowModal(project))
        {
            this.GetTasks().SpaceTasks.UpdateJob(project);
            if (!this.TagsPanel.Matches(project))
            {
                this.TagsPanel.ClearFilter();
                // Force refresh
                this.JobList.SelectedItem = project;
                this.JobList.ScrollIntoView(project);
                WpfUtil.FocusListViewItem(this.JobList, project);
            }
            else
            {
                this.JobList.RefreshItem(project);
                this.TagsPanel.UpdateCounts(this.JobList.GetJobs());
            }

            this.RefreshRunMark(project);
        }

        LauncherController.IsModalDialogShown = false;
    }

    /// <summary>
    /// After the commands dialog closes, an open tab for the job reloads its field list so the
    /// edits show there.
    /// </summary>
    private void EditJobCommands()
    {
        if (!this.CanEditCommands())
        {
            return;
        }

        var project = (Job)this.JobList.SelectedItem;
        JobCommandsDialog.OpenDialog(project, this.GetTasks(), null, this);

        var tab = this.FindTab(project);
        tab?.RefreshFieldList();
    }

    /// <summary>
    /// Builds a new job and copies the source's settings into it. Schedule, Parameters and Tags are
    /// cloned so later edits to either job do not touch the other, and the remaining fields are
    /// assigned directly. The enabled or disabled state is copied through Disable or Enable.
    /// </summary>
    private void DuplicateJob()
    {
        if (!this.CanDuplicate())
        {
            return;
        }

        var selected = (Job)this.JobList.SelectedItem;
        var job = this.GetTasks().SpaceTasks.BuildEmptyJob();
        job.Schedule = selected.Schedule.Clone();
        job.Parameters = selected.Parameters.Clone();
        job.PromptParameters = selected.PromptParameters;
        job.ProjectPath = selected.ProjectPath;
        job.Note = selected.Note;
        job.ShowResultTable = selected.ShowResultTable;
        job.ResultTableName = selected.ResultTableName;
        job.CloseOnSuccess = selected.CloseOnSuccess;
        job.Tags = selected.Tags.Clone();

        if (selected.IsDisabled)
        {
            job.Disable();
        }
        else
        {
            job.Enable();
        }

        this.GetTasks().SpaceTasks.AddNewJob(job);
        this.SelectNewJob(job);
    }

    /// <summary>
    /// The prompt names the job when one is selected and gives the count otherwise.
    /// </summary>
    private void DeleteJobs()
    {
        if (!this.CanDelete())
        {
            return;
        }

        var prompt = this.JobList.SelectedItems.Count == 1
            ? string.Format(this.Localize(ResourceStrings.Get(1453155846)), ((Job)this.JobList.SelectedItem).ProjectName)
            : string.Format(this.Localize(ResourceStrings.Get(1453155923)), this.JobList.SelectedItems.Count);

        var response = MessageBoxHelper.Confirm(prompt, this);

        if (response)
        {
            // SelectedItems shrinks as rows are removed, so the selection is copied with ToList
            // before the loop.
            foreach (Job job in this.JobList.SelectedItems.Cast<Job>().ToList())
            {
                this.GetTasks().SpaceTasks.RemoveJob(job);
                this.JobList.Items.Remove(job);
            }
            this.TagsPanel.UpdateCounts(this.JobList.GetJobs());
        }
    }

    /// <summary>
    /// Disabled or already running jobs are ignored. An existing tab is reloaded with the given
    /// parameters (null when called from the list or a command), and otherwise a new tab is added.
    /// </summary>
    private void RunJob(Job job, bool closeOnSuccess, bool promptParameters, bool doNotWaitForCompletion, JobParameterCollection parameters)
    {
        if (job.Status == JobStatus.Disabled)
        {
            return;
        }

        if (job.Status != JobStatus.Running)
        {
            var tab = this.FindTab(job);
            if (tab == null)
            {
                tab = this.AddTab(job, parameters);
            }
            else
            {
                tab.LoadFromJob(parameters);
            }

            if (closeOnSuccess)
            {
                tab.SetShowResultTable(true);
            }

            // When a prompt is due, the tab is brought forward only if the job has parameters to
            // ask for.
            if (job.PromptParameters || promptParameters)
            {
                if (CollectionUtil.IsListNullOrEmpty(job.Parameters) == false)
                {
                    this.RunTabs.SelectedItem = tab;
                }
            }

            tab.RequestRun(promptParameters, doNotWaitForCompletion);
        }
    }

    /// <summary>
    /// Only a running job is cancelled, and any other status is ignored.
    /// </summary>
    private void CancelJob(Job job)
    {
        if (job.Status == JobStatus.Running)
            job.Cancel();
    }

    private void OpenJobProject(Job job)
    {
        AppHost.OpenProject(job.ProjectPath, null, null);
    }

    #endregion TasksListView

    #region ServerLink

    /// <summary>
    /// Finds the target job by exact project path, and SingleOrDefault throws if two jobs share a
    /// path. It refuses to start when the target's tab has a pending prompt or the job is preparing
    /// or running. The project file must load, and its message is shown on failure. Parameters are
    /// cloned, so the job's stored values are not changed, then filled from the command and run
    /// with the job's own close and prompt settings.
    /// </summary>
    private void RunCommand(CommandArgs e)
    {
        var project = this.GetTasks().SpaceTasks.Items.SingleOrDefault(p => p.ProjectPath == e.GetCommand().GetProjectPath());
        if (project == null)
        {
            MessageBoxHelper.ShowError(ResourceStrings.Get(1453155894) + StringUtil.InDoubleQuotes(e.GetCommand().GetProjectPath()) + ResourceStrings.Get(1453150642));
            return;
        }

        var run = this.FindTab(project);
        if (run != null)
        {
            if (run.IsPromptPending() || project.IsPreparingOrRunning)
            {
                MessageBoxHelper.ShowError(ResourceStrings.Get(1453156045));
                return;
            }
        }

        Project document = null;

        try
        {
            document = new Project();
            document.ReadFile(project.ProjectPath, true);
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(ResourceStrings.Get(1453157960) + project.ProjectPath + ResourceStrings.Get(1453155989) + ex.Message);
            return;
        }

        var parameters = project.Parameters.Clone();

        this.ApplyCommandParameters(e, document, parameters);

        this.RunJob(project, project.CloseOnSuccess, project.PromptParameters, false, parameters);
    }

    /// <summary>
    /// Each command parameter is matched by name to a job parameter and to the start module's
    /// parameter. Values come from a dataset field, a named parameter of the source job, or literal
    /// text. A missing field or source parameter clears the job value and sets an error message.
    /// Filled module parameters are collected, the module is evaluated once, and the results are
    /// copied back to the job parameters.
    /// </summary>
    private void ApplyCommandParameters(CommandArgs e, Project project, JobParameterCollection parameters)
    {
        List<ParameterBase> evaluated = new();
        foreach (CommandParameter k in e.GetCommand().GetParameters())
        {
            var parameter = parameters.SingleOrDefault(j => j.Name == k.Name);
            var processorParameter = project.StartModule.Parameters.FindByName(parameter.Name);
            if (k.Value.Type == CommandParameterValueType.DatasetFieldRelative)
            {
                var fieldOption = e.GetDataset().FindField(k.Value.Value);
                if (!OptionExt.IsSome(fieldOption))
                {
                    parameter.Value = string.Empty;
                    parameter.ErrorMessage = ResourceStrings.Get(1453155995) + k.Value.Value + ResourceStrings.Get(1453150642);
                    continue;
                }
                // The field's position among the dataset fields is the column index used to read
                // the cell.
                int fieldIndex = e.GetDataset().Fields.ToList().IndexOf(fieldOption.Value);
                // Only FieldFilter commands read a cell at the command's row. For other commands a
                // found field is skipped, leaving both the job and module parameters unchanged.
                if (e.GetCommand() is FieldFilter)
                {
                    var cell = ContractsUtil.GetCell((IDataset)e.GetDataset(), fieldIndex, e.GetRowIndex());
                    if (cell != null)
                    {
                        processorParameter.Value = cell.ToString();
                        evaluated.Add(processorParameter);
                    }
                    else
                    {
                        parameter.Value = string.Empty;
                        // A null cell clears the job value and records the row and field index in
                        // the error message.
                        parameter.ErrorMessage = string.Format(ResourceStrings.Get(1453156016), e.GetRowIndex(), fieldIndex);
                    }
                }
                continue;
            }
            if (k.Value.Type == CommandParameterValueType.Runtime)
            {
                // Runtime values are copied from the source job's parameter whose name equals the
                // command value.
                var key = e.GetSourceJob().Parameters.SingleOrDefault(j => j.Name == k.Value.Value);
                if (key != null)
                {
                    processorParameter.Value = key.Value;
                    evaluated.Add(processorParameter);
                    continue;
                }
                parameter.Value = string.Empty;
                parameter.ErrorMessage = ResourceStrings.Get(1453156192) + k.Value.Value + ResourceStrings.Get(1453156100);
                continue;
            }
            if (k.Value.Type == CommandParameterValueType.FromText)
            {
                processorParameter.Value = k.Value.Value;
                evaluated.Add(processorParameter);
            }
        }
        // Evaluation runs once, after every command value has been written into the start module.
        Parameters.EvaluateInModule(project.StartModule);
        // Worked case: a parameter set from text to 5 is evaluated. With no error the job
        // parameter gets the evaluated value, and with an error it falls back to the module
        // default and carries the runtime message.
        foreach (ParameterBase item in evaluated)
        {
            JobParameter jobParameter = parameters.SingleOrDefault(j => j.Name == item.Name);
            if (OptionExt.IsSome(item.Error))
            {
                jobParameter.Value = item.DefaultValue;
                jobParameter.ErrorMessage = ((RuntimeEvent)item.Error.Value).Message;
                continue;
            }
            jobParameter.Value = item.Value;
        }
    }

    /// <summary>
    /// Any change to the tag filter rebuilds the visible job list.
    /// </summary>
    private void TagsPanel_FilterChanged(object sender, EventArgs e)
    {
        this.LoadJobList();
    }

    #endregion ServerLink

    #region TabsPanel

    /// <summary>
    /// The current width is kept first so ShowTagsPanel can restore it. The panel, splitter and
    /// column are then collapsed, and any active filter is cleared so a hidden filter cannot hide
    /// jobs.
    /// </summary>
    private void HideTagsPanel()
    {
        this.tagsPanelWidth = this.JobsColumn.Width; // Save current width before hiding
        WpfUtil.SetVisibility(false, this.TagsSplitter, this.TagsPanel);
        this.JobsColumn.MinWidth = 0;
        this.JobsColumn.Width = new GridLength(0);
        this.SplitterColumn.Width = new GridLength(0);

        if (this.TagsPanel.IsFiltering())
        {
            this.TagsPanel.ClearFilter();
        }
    }

    /// <summary>
    /// Without configured tags the panel is hidden instead. Otherwise it gets a 200-pixel minimum,
    /// the given width or 200, and a 3-pixel splitter, and the width actually applied is
    /// remembered.
    /// </summary>
    private void ShowTagsPanel(GridLength? width)
    {
        if (CollectionUtil.IsListNullOrEmpty(AppHost.GetSettings().Tags))
        {
            this.HideTagsPanel();
        }
        else
        {
            WpfUtil.SetVisibility(true, this.TagsSplitter, this.TagsPanel);
            this.JobsColumn.MinWidth = 200;
            this.JobsColumn.Width = width ?? new GridLength(200);
            this.SplitterColumn.Width = new GridLength(3);

            this.tagsPanelWidth = this.JobsColumn.Width; // Ensure always updated only when shown
        }
    }

    /// <summary>
    /// The dialog edits a clone, so cancelling leaves the settings untouched. On OK the tags are
    /// saved, the panel is shown again unless hidden by setting, and the tag list, counts and job
    /// list are reloaded. Returns the dialog result, and a null owner means this window.
    /// </summary>
    public bool EditTags(Window owner)
    {
        LauncherController.IsModalDialogShown = true;
        var tags = AppHost.GetSettings().Tags.Clone();
        var result = StringListDialog.ShowModal(tags, owner ?? this);
        if (result)
        {
            AppHost.GetSettings().Tags = tags;
            AppHost.SaveSettings();
            if (AppHost.GetSettings().HideTagsPanel == false)
            {
                this.ShowTagsPanel(this.tagsPanelWidth);
            }

            // Refresh tags filter list
            this.TagsPanel.ReloadTags();

            //Refresh tags filter
            this.TagsPanel.UpdateCounts(this.JobList.GetJobs());

            // Refresh the listview
            this.LoadJobList();
        }

        LauncherController.IsModalDialogShown = false;

        return result;
    }

    private void TabContextMenu_Opened(object sender, RoutedEventArgs e)
    {
        this.UpdateCommands();
    }

    #endregion TabsPanel

    #region ResultsPanel

    private bool CanCloseTab()
    {
        return this.GetSelectedTab() != null;
    }

    private bool CanCloseAllTabs()
    {
        return !CollectionUtil.IsListNullOrEmpty(this.GetTabs());
    }

    private bool CanCloseOtherTabs()
    {
        // Needs a selected result tab and at least two tabs, so that some other tab exists.
        return this.GetSelectedTab() != null && !CollectionUtil.IsListNullOrEmpty(this.GetTabs()) && this.GetTabs().Count > 1;
    }

    private bool CanCloseFinishedTabs()
    {
        return !CollectionUtil.IsListNullOrEmpty(this.GetFinishedTabs());
    }

    /// <summary>
    /// Resetting the session makes the tab raise its session change, and Tab_SessionChanged then
    /// removes it.
    /// </summary>
    private void CloseCurrentTab()
    {
        if (this.CanCloseTab())
        {
            this.GetSelectedTab().ResetSession(false);
        }
    }

    /// <summary>
    /// Asks for confirmation only when at least one tab is running, then resets every tab's
    /// session.
    /// </summary>
    private void CloseAllTabs()
    {
        if (this.CanCloseAllTabs() == false)
        {
            return;
        }

        if (this.HasRunningTabs())
        {
            if (!MessageBoxHelper.Confirm(this.Localize(ResourceStrings.Get(1453156120)), this))
            {
                return;
            }
        }

        foreach (ProjectRunTab item in this.GetTabs())
        {
            item.ResetSession(false);
        }
    }

    /// <summary>
    /// Confirms only when a running tab would actually be closed. For example, if only the selected
    /// tab is running there is no prompt, but if another tab is running, or two are, the user is
    /// asked. Here the confirm box gets no owner window.
    /// </summary>
    private void CloseOtherTabs()
    {
        if (this.CanCloseOtherTabs() == false)
        {
            return;
        }

        {
            var runningTabs = this.GetRunningTabs();
            if (CollectionHelper.HasItems(runningTabs))
            {
                if (runningTabs.Count() > 1 || runningTabs[0] != this.GetSelectedTab())
                {
                    if (!MessageBoxHelper.Confirm(this.Localize(ResourceStrings.Get(1453156120)), null))
                    {
                        return;
                    }
                }
            }
        }

        // Every tab except the selected one is reset.
        foreach (ProjectRunTab item in this.GetTabs().Except(new[] { this.GetSelectedTab() }))
        {
            item.ResetSession(false);
        }
    }

    /// <summary>
    /// Resets only the tabs that pass IsFinished, with no confirmation.
    /// </summary>
    private void CloseFinishedTabs()
    {
        if (this.CanCloseFinishedTabs() == false)
        {
            return;
        }

        foreach (ProjectRunTab item in this.GetFinishedTabs())
        {
            item.ResetSession(false);
        }
    }

    #endregion ResultsPanel

    #region StatusPanel

    /// <summary>
    /// Two modes. With a result tab selected, the bar shows that job's path, the elapsed time when
    /// there is any, and either dataset sizes or an error count. With the jobs tab selected, it
    /// shows the total, running and scheduled job counts (panels hidden at zero) and the server
    /// status.
    /// </summary>
    private void UpdateStatusPanel()
    {
        var tab = this.RunTabs.SelectedItem as ProjectRunTab;
        if (tab != null)
        {
            // Server
            WpfUtil.SetVisibility(false, this.SelectionStatusItem, this.StatusSeparator);

            // Selected job
            WpfUtil.SetVisibility(true, this.ResultStatusItem, this.ResultSummaryItem);
            WpfUtil.SetVisibility(false, this.TotalStatusItem, this.ScheduledStatusItem);

            var job = tab.GetCurrentJob();

            this.SummaryText.Text = string.Format(this.Localize(ResourceStrings.Get(1453156334)), job.ProjectPath);

            bool hasElapsed = !string.IsNullOrEmpty(tab.GetElapsedText());
            WpfUtil.SetVisibility(hasElapsed, this.ResultStatusItem);
            if (hasElapsed)
            {
                this.ResultText.Text = string.Format(this.Localize(ResourceStrings.Get(1453156349)), tab.GetElapsedText());
            }

            WpfUtil.SetVisibility(tab.HasDataset() || tab.HasRunErrors(), this.ProgressPanel);
            if (tab.HasDataset())
            {
                this.ProgressIcon.Source = ImageResources.GetImage(ResourceStrings.Get(1453156232));
                // Field and row counts are formatted with one format string and joined by a
                // separator, and the tooltip spells both out with localized plurals.
                this.ProgressText.Text = tab.GetFieldCount().ToString(ResourceStrings.Get(1453156259)) + ResourceStrings.Get(1453156264) + tab.GetRowCount().ToString(ResourceStrings.Get(1453156259));
                this.ProgressText.ToolTip = PluralHelper.GetPlural(UiLanguage.GetCurrent(), ResourceStrings.Get(1453153633), tab.GetFieldCount()) + ResourceStrings.Get(1453153391) + PluralHelper.GetPlural(UiLanguage.GetCurrent(), ResourceStrings.Get(1453160424), tab.GetRowCount());
            }
            else if (tab.HasRunErrors())
            {
                this.ProgressIcon.Source = ImageResources.GetImage(ResourceStrings.Get(1453150599));
                this.ProgressText.Text = PluralHelper.GetPlural(UiLanguage.GetCurrent(), ResourceStrings.Get(1453158742), tab.GetErrorCount());
                this.ProgressText.ToolTip = this.ProgressText.Text;
            }

            // The icon shares the text's tooltip. When there is neither a dataset nor an error,
            // the panel is hidden and both keep their earlier values.
            this.ProgressIcon.ToolTip = this.ProgressText.ToolTip;
        }
        else
        {
            // Selected job
            WpfUtil.SetVisibility(false, this.ResultStatusItem, this.ResultSummaryItem);

            // Totals and server
            WpfUtil.SetVisibility(true, this.TotalStatusItem, this.ScheduledStatusItem, this.SelectionStatusItem, this.StatusSeparator);

            this.SummaryText.Text = string.Format(this.Localize(ResourceStrings.Get(1453156272)), this.GetTasks().SpaceTasks.Items.Count);

            var runningCount = this.GetTasks().SpaceTasks.Items.Count(job => IsRunning(job));
            var scheduledCount = this.GetTasks().SpaceTasks.Items.Count(job => IsScheduled(job));

            this.RunningText.Text = string.Format(this.Localize(ResourceStrings.Get(1453155393)), runningCount);
            this.ScheduledText.Text = string.Format(this.Localize(ResourceStrings.Get(1453155420)), scheduledCount);

            WpfUtil.SetVisibility(runningCount > 0, this.RunningPanel);
            WpfUtil.SetVisibility(scheduledCount > 0, this.ScheduledPanel);

            this.UpdateServerStatus();
        }
    }

    /// <summary>
    /// With the default server link, the text is the default server description in server mode, the
    /// bare file name of a link file when one is set, and a localized fallback otherwise. Without
    /// the default link, the default server description or the fallback is used. The link file's
    /// full path goes into the tooltip.
    /// </summary>
    private void UpdateServerStatus()
    {
        this.ServerText.Text = string.Empty;
        string toolTip = string.Empty;
        if (AppHost.GetSettings().UseDefaultServerLink)
        {
            if (AppHost.GetServerLink().IsServerMode())
            {
                this.ServerText.Text = EngineDefaults.GetDefaultServer() != null
                    ? EngineDefaults.GetDefaultServer().Description
                    : this.Localize(ResourceStrings.Get(1453155434));
            }
            else if (!string.IsNullOrEmpty(AppHost.GetServerLink().GetLinkFilePath()))
            {
                // Display name of file only - no path
                this.ServerText.Text = Path.GetFileName(AppHost.GetServerLink().GetLinkFilePath()) ?? string.Empty;
                toolTip = AppHost.GetServerLink().GetLinkFilePath();
            }
            else
            {
                this.ServerText.Text = this.Localize(ResourceStrings.Get(1453155434));
            }
        }
        else
        {
            this.ServerText.Text = EngineDefaults.GetDefaultServer() != null
                ? EngineDefaults.GetDefaultServer().Description
                : this.Localize(ResourceStrings.Get(1453155434));
        }

        // An active server override is appended to the tooltip after a separator.
        if (AppSettings.GetServerOverride().HasValue)
        {
            toolTip = StringUtil.AppendIfNotEmpty(toolTip, ResourceStrings.Get(1453152594));
            toolTip += string.Format(this.Localize(ResourceStrings.Get(1453155335)), AppSettings.GetServerOverride().ToString());
        }

        // An empty tooltip is passed as null, which removes the tooltip from both the icon and the
        // text.
        WpfUtil.SetToolTip(
                String.IsNullOrEmpty(toolTip)
                ? null
                : string.Format(this.Localize(ResourceStrings.Get(1453155347)), toolTip),
            this.ServerIcon, this.ServerText);
    }

    /// <summary>
    /// The banner is visible only while a server error is stored, and it shows the message of the
    /// flattened exception.
    /// </summary>
    private void UpdateServerError()
    {
        // Prioritise server errors
        WpfUtil.SetVisibility(AppSettings.GetServerError() != null, this.ErrorBanner);
        if (AppSettings.GetServerError() != null)
        {
            this.ErrorBanner.Text = Util.FlattenException(AppSettings.GetServerError(), null).Message;
        }
    }

    /// <summary>
    /// The warning is visible only when the default link is used, the link is in server mode and it
    /// is not connected.
    /// </summary>
    private void UpdateServerWarning()
    {
        WpfUtil.SetVisibility(AppHost.GetSettings().UseDefaultServerLink && AppHost.GetServerLink().IsServerMode() && !AppHost.GetServerLink().IsConnected(), this.ServerWarningText);
        this.ServerWarningText.Text = this.Localize(ResourceStrings.Get(1453155382));
    }

    /// <summary>
    /// Runs synchronously on the caller's thread. Link settings are reloaded and reconnected before
    /// AppSettings is reloaded, and the status, error and warning views are refreshed last so they
    /// read the new state.
    /// </summary>
    public void ReloadServer()
    {
        Mouse.OverrideCursor = Cursors.Wait;

        AppHost.GetServerLink().ReloadSettings();
        AppHost.GetServerLink().Reconnect();

        AppSettings.Reload();
        this.UpdateStatusPanel();

        this.UpdateServerError();
        this.UpdateServerWarning();

        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// With the scheduler disabled, the given tag (or a localized default when empty) only becomes
    /// the progress panel tooltip. With it enabled, the async connect and start runs through the
    /// Dispatcher.
    /// </summary>
    public void ConnectToServer(string tag)
    {
        if (!AppHost.IsSchedulerEnabled())
        {
            if (string.IsNullOrEmpty(tag))
            {
                tag = this.Localize(ResourceStrings.Get(1453155654));
            }

            Dispatcher.Invoke(delegate
            {
                this.ProgressPanel.ToolTip = tag;
            });
        }
        else
        {
            Dispatcher.Invoke(this.ConnectAndStartAsync);
        }
    }

    /// <summary>
    /// After the awaited connect, the enabled flag is checked again, and the scheduler is started
    /// or a running one stopped to match.
    /// </summary>
    public async void ConnectAndStartAsync()
    {
        Mouse.OverrideCursor = Cursors.Wait;

        AppHost.GetServerLink().Prepare();
        await AppHost.ConnectAsync();
        if (AppHost.IsSchedulerEnabled())
            this.StartScheduler();
        else
        {
            if (AppHost.GetScheduler().IsRunning)
            {
                AppHost.GetScheduler().Stop();
            }
        }

        Mouse.OverrideCursor = null;
    }
    #endregion StatusPanel
    #region Settings

    /// <summary>
    /// A saved minimized state is restored as Normal so the window does not open minimized.
    /// Location and size apply only in the Normal state. The tags panel is hidden or shown with its
    /// saved width, and the list columns and tag panel state are reloaded.
    /// </summary>
    private void RestoreWindowState()
    {
        var state = AppHost.GetSettings().MainWindowState;
        if (state == WindowState.Minimized)
        {
            state = WindowState.Normal;
        }

        this.WindowState = state;
        if (this.WindowState == WindowState.Normal)
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppHost.GetSettings().MainWindowLocationAndSize);
        }

        ListViewColumns.LoadWidths(this.JobList, AppHost.GetSettings().JobListColumnWidths);
        if (AppHost.GetSettings().HideTagsPanel)
        {
            this.HideTagsPanel();
        }
        else
        {
            this.ShowTagsPanel(ConfigurationUtil.GridLengthFromString(AppHost.GetSettings().TagsPanelWidth));
        }

        this.TagsPanel.LoadState();
    }

    /// <summary>
    /// Mirrors RestoreWindowState. Location and size are saved only in the Normal state, and the
    /// tags width only while the panel is shown, so a collapsed 0 width is never stored.
    /// </summary>
    private void SaveWindowState()
    {
        AppHost.GetSettings().MainWindowState = this.WindowState;
        if (this.WindowState == WindowState.Normal)
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppHost.GetSettings().MainWindowLocationAndSize);
        }

        ListViewColumns.SaveWidths(this.JobList, AppHost.GetSettings().JobListColumnWidths);
        if (!AppHost.GetSettings().HideTagsPanel)
        {
            AppHost.GetSettings().TagsPanelWidth = ConfigurationUtil.GridLengthToString(this.JobsColumn.Width);
        }

        this.TagsPanel.SaveState();
    }
    #endregion Settings
    #region TrayIcon
    /// <summary>
    /// ShowFromTray is the tray's activation action, and UpdateTrayMenu lets the icon refresh its
    /// menu state. The menu holds a show item, a separator and an exit item that uses the same
    /// localized text as the close command and starts a real exit.
    /// </summary>
    private void CreateTrayIcon()
    {
        this.trayIcon = new TrayIcon(ImageResources.GetImage(ResourceStrings.Get(1453161395), ResourceStrings.Get(1453155637)),
            AppUtil.GetApplicationProductName(null),
            this.ShowFromTray,
            this.UpdateTrayMenu);

        this.trayIcon.AddMenu(this.Localize(ResourceStrings.Get(1453155776)), this.ShowFromTray);
        this.trayIcon.AddMenuSeparator();
        this.trayIcon.AddMenu(this.Localize(ResourceStrings.Get(1453156621)), this.ExitApplication);
    }

    /// <summary>
    /// Priority is running tabs, then scheduled tabs, then the default image. The image is reloaded
    /// only when its name differs from the cached one.
    /// </summary>
    private void UpdateTrayIcon()
    {
        if (this.trayIcon != null)
        {
            var iconName = ResourceStrings.Get(1453161395);
            if (this.HasRunningTabs())
            {
                iconName = ResourceStrings.Get(1453155794);
            }
            else if (this.HasScheduledTabs())
            {
                iconName = ResourceStrings.Get(1453158742);
            }

            if (this.trayIconName != iconName)
            {
                this.trayIconName = iconName;
                this.trayIcon.SetIcon(ImageResources.GetImage(iconName, ResourceStrings.Get(1453155637)));
            }
        }
    }

    private void ShowTrayInformation(string message)
    {
        this.trayIcon?.ShowInformation(message, AppUtil.GetApplicationProductName(null));
    }

    private void ShowTrayWarning(string message)
    {
        this.trayIcon?.ShowWarning(message, AppUtil.GetApplicationProductName(null));
    }

    /// <summary>
    /// The exit item is disabled while a message box, a file dialog or the busy indicator is
    /// showing.
    /// </summary>
    private void UpdateTrayMenu()
    {
        this.trayIcon?.EnableMenuItem(this.Localize(ResourceStrings.Get(1453156621)), !MessageBoxHelper.IsShowing() && !FileDialogFactory.IsShowing() && !BusyIndicator.IsBusy());
    }

    /// <summary>
    /// Does nothing once an exit has been requested. Otherwise the window is returned to Normal,
    /// shown and activated.
    /// </summary>
    private void RestoreFromTray()
    {
        if (!this.exitRequested)
        {
            this.WindowState = WindowState.Normal;
            this.Show();
            this.Activate();
        }
    }
    #endregion TrayIcon
}
