/*
 * Runs a WPF main window that lists scheduled jobs and shows a side list of per-job run panels
 * (JobGroupItem), with a tag filter panel, a status bar and a tray icon. OnInitialized restores
 * the saved layout, builds the job space, loads its jobs, creates a scheduler and attaches the
 * space to it, then starts the scheduler and fills the list. Job property changes and scheduled
 * starts are passed to the window's dispatcher and end in OnJobUpdated or EnsureJobCommandsUI,
 * which refresh the menus, the list markers, the run panels, the status bar and the tray icon.
 * Routed commands are matched by name in HandleCommandCanExecute and HandleCommandExecuted.
 * Closing only hides the window unless Exit has set the closing flag first; a confirmed close then
 * disposes the tray icon, saves the layout and stops the scheduler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.FSharp.Control;
using Morph.CSContracts;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.PluralProvider;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Launcher;
using Morph.Scheduler;

namespace JobViews
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml.
  /// </summary>
  internal sealed partial class MainWindow : Window
  {
    #region Fields

    /// <summary>
    /// Job space created in OnInitialized and returned by GetJobSpace; it stays null until then,
    /// and also if initialization throws before SetJobSpace.
    /// </summary>
    private SpaceBase<SchedulerJob> scheduler;
    /// <summary>
    /// Set to true only by Exit. While it is false, OnClosing turns every close request into hiding
    /// the window. Once it is true, DoRestoreWindow no longer shows the window.
    /// </summary>
    private bool closing;
    /// <summary>
    /// Context menu for rows of the job list, loaded from window resources; SetupJobCommandMenus
    /// looks up its items by name to set their visibility and enabled state.
    /// </summary>
    private readonly ContextMenu jobCommandsContextMenu;
    /// <summary>
    /// Context menu shared by every JobGroupItem and opened by a right click on the group panel;
    /// SetupJobsMenus sets which remove actions it offers.
    /// </summary>
    private readonly ContextMenu jobColumnsContextMenu;
    /// <summary>
    /// Last known width of the tags column. HideTagsPanel stores it before collapsing the column to
    /// zero, so ToggleTagsPanel and EditTags can show the panel again at the same width. It is null
    /// until the panel is first shown or hidden.
    /// </summary>
    private GridLength? tagsColumnWidth;
    /// <summary>
    /// Created at the end of OnInitialized, so it is null before then or when initialization failed
    /// earlier; every use checks for null.
    /// </summary>
    private TrayIcon trayIcon;
    /// <summary>
    /// Name of the icon the tray currently shows; UpdateTrayIcon compares against it and loads a
    /// new icon only when the name changes.
    /// </summary>
    private string notifyIcon = string.Empty;

    #endregion

    #region Constructors and destructors

    public MainWindow()
    {
      // Must run first: FindResource and jobList need the tree built from XAML. The casts below
      // throw if a resource is not a ContextMenu.
      this.InitializeComponent();

      this.Title = WpfUtil.GetApplicationProductName();

      this.jobCommandsContextMenu = (ContextMenu)this.FindResource(Strings.Get(-659327463));
      this.jobColumnsContextMenu = (ContextMenu)this.FindResource(Strings.Get(-659327481));

      this.jobList.AddColumnContextMenu(this.jobCommandsContextMenu);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Each routed command is identified by its Name. HandleCommandCanExecute and
    /// HandleCommandExecuted compare against the same Strings.Get lookups, so renaming a command
    /// here means changing the matching branch there as well.
    /// </summary>
    public static RoutedCommand EditJobCommand = new RoutedCommand(Strings.Get(-659330571), typeof(MainWindow));
    public static RoutedCommand OpenProjectCommand = new RoutedCommand(Strings.Get(-659330562), typeof(MainWindow));
    public static RoutedCommand DuplicateJobCommand = new RoutedCommand(Strings.Get(-659330577), typeof(MainWindow));
    public static RoutedCommand RunJobCommand = new RoutedCommand(Strings.Get(-659325249), typeof(MainWindow));
    public static RoutedCommand RunJobNowCommand = new RoutedCommand(Strings.Get(-659330597), typeof(MainWindow));
    public static RoutedCommand RunWithPromptCommand = new RoutedCommand(Strings.Get(-659325271), typeof(MainWindow));
    public static RoutedCommand StopJobCommand = new RoutedCommand(Strings.Get(-659327982), typeof(MainWindow));
    public static RoutedCommand OpenInEditorCommand = new RoutedCommand(Strings.Get(-659330611), typeof(MainWindow));
    public static RoutedCommand EditTagsCommand = new RoutedCommand(Strings.Get(-659330625), typeof(MainWindow));
    public static RoutedCommand ToggleTagsPanelCommand = new RoutedCommand(Strings.Get(-659330642), typeof(MainWindow));
    public static RoutedCommand RefreshCommand = new RoutedCommand(Strings.Get(-659330688), typeof(MainWindow));
    public static RoutedCommand ExitCommand = new RoutedCommand(Strings.Get(-659330695), typeof(MainWindow));

    #endregion

    #region Properties

    public SpaceBase<SchedulerJob> GetJobSpace()
    {
      return this.scheduler;
    }

    private void SetJobSpace(SpaceBase<SchedulerJob> space)
    {
      this.scheduler = space;
    }

    /// <summary>
    /// Returns a job only when exactly one row is selected and that row is a SchedulerJob. With
    /// zero or several rows selected it returns null, and every single-job command checks for that.
    /// </summary>
    private SchedulerJob SelectedJob
    {
      get
      {
        if (this.jobList.SelectedItems.Count != 1)
        {
          return null;
        }

        return this.jobList.SelectedItem as SchedulerJob;
      }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// The order below matters: the layout is restored before any jobs exist; the collection
    /// handler is attached before LoadTasks so jobs added while loading get property-change
    /// handlers; the scheduler is attached to the space before RunScheduler starts it. Any
    /// exception goes to AppContext.HandleError, and the steps after the failing one, including the
    /// tray icon, are skipped.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);

      try
      {
        this.LoadMainWindowState();

        // Storage settings come from the application configuration and use the real file system.
        var storageConfig = new SpaceStorageConfiguration(AppContext.GetConfiguration(), new System.IO.Abstractions.FileSystem());
        this.SetJobSpace(new SpaceBase<SchedulerJob>(Strings.Get(-659330718), storageConfig, null));
        this.GetJobSpace().SetSpaceSettings(new SpaceSettingBase(AppContext.GetSpaceFile().GetPath()));
        this.GetJobSpace().SpaceTasks.OnJobsCollectionChanged += this.OnJobsCollectionChanged;
        this.GetJobSpace().SpaceTasks.LoadTasks();
        // Set only after LoadTasks has finished, so the space runs no tasks while it is still
        // loading.
        this.GetJobSpace().CanExecuteTasks = true;
        AppContext.SetScheduler(new Scheduler<SchedulerJob>());
        AppContext.GetScheduler().AttachSpace(this.GetJobSpace());
        // The scheduler raises an F# event, so the handler is wrapped in FSharpHandler rather than
        // attached as a plain .NET delegate.
        AppContext.GetScheduler().OnScheduledStart += new FSharpHandler<ScheduledStartEventArgs<SchedulerJob>>(this.JobSpace_OnScheduledStart);

        // Starts the scheduler only if it is enabled; the job list is filled after this.
        this.RunScheduler();
        this.ReloadJobList();
        this.tagsPanel.AddCheckedTagsChangedHandler(this.TagsChangedHandler);
        this.UpdateConfigurationStatsUI();
        this.RefreshGlobalErrorUI();
        this.SetStatusText(string.Empty);
        this.CreateTrayIcon();
      }
      catch (Exception exception)
      {
        AppContext.HandleError(exception, Strings.Get(-659330736), null);
      }
    }

    /// <summary>
    /// A close without the closing flag (for example, the title-bar close button) is cancelled and
    /// the window hides to the tray. With the flag set, the user must confirm. Declining clears the
    /// flag so a later Exit can try again. Accepting disposes the tray icon, saves the layout
    /// unless the app is already shutting down, and stops the scheduler. The base method runs on
    /// every path.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      if (!this.closing)
      {
        e.Cancel = true;
        this.Hide();
      }
      else
      {
        if (!MessageService.Confirm(this.GetLocalized(Strings.Get(-659330737)), this))
        {
          this.closing = false;
          e.Cancel = true;
        }
        else
        {
          if (this.trayIcon != null)
          {
            this.trayIcon.Dispose();
          }

          if (!AppContext.IsShuttingDown())
          {
            this.SaveState();
          }

          AppContext.GetScheduler().Stop();
        }
      }

      base.OnClosing(e);
    }

    private void HandleWindowLoadedEvent(object sender, RoutedEventArgs e)
    {
      // Runs on Loaded and removes the window's minimize button; only the tray and Exit hide or
      // end the window.
      WpfUtil.RemoveWindowMinimizeButton(this);
    }

    /// <summary>
    /// Caps the tags column for the new width and passes the width to each run panel so its
    /// commands can fit.
    /// </summary>
    private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.UpdateTagsWidthConstraint(e.NewSize.Width);

      foreach (var jobsCommands in this.GetAllJobCommandUIs())
      {
        jobsCommands.SetWidthLimit(e.NewSize.Width);
      }
    }

    /// <summary>
    /// Limits the tags column so the job list keeps its minimum width. Example: window 1000,
    /// splitter 3, job list minimum 400 gives 1000 − 3 − 400 − 20 = 577. A tags column that is 600
    /// wide shrinks to 577. Math.Max keeps the limit at zero for very narrow windows, and a width
    /// of zero or less is ignored.
    /// </summary>
    private void UpdateTagsWidthConstraint(double windowWidth)
    {
      if (windowWidth <= 0)
      {
        return;
      }

      var maxWidth = Math.Max(0, windowWidth
                     - this.splitterColumn.ActualWidth
                     - this.jobListColumn.MinWidth - 20);

      this.tagsPanelColumn.MaxWidth = maxWidth;

      if (this.tagsPanelColumn.ActualWidth > maxWidth)
      {
        this.tagsPanelColumn.Width = new GridLength(maxWidth);
      }
    }

    private void HandleMainTabSelected(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged can fire while the XAML is still being built, so the status bar refreshes
      // only after the window has loaded.
      if (this.IsLoaded)
      {
        this.UpdateConfigurationStatsUI();
      }
    }

    /// <summary>
    /// A right click first selects the group tab, so the menu acts on all run panels. The menu
    /// opens only if at least one remove action would be enabled.
    /// </summary>
    private void HandleStackPanelMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (this.groupList.SelectedItem != this.groupTab)
      {
        this.groupList.SelectedItem = this.groupTab;
      }

      if (this.AreJobsTagControlApplicable()
          || this.AreOtherGroupsRemovable()
          || this.AreFinishedGroupsRemovable())
      {
        this.jobColumnsContextMenu.IsOpen = true;
      }
    }

    #endregion

    #region Job space events

    /// <summary>
    /// Keeps a PropertyChangedEventManager subscription on each job in the space. Added jobs are
    /// subscribed and removed jobs unsubscribed, filtered to a single property name. NewItems or
    /// OldItems can be null depending on the change action, so an empty sequence is used instead.
    /// OfType skips items that do not implement INotifyPropertyChanged.
    /// </summary>
    private void OnJobsCollectionChanged(
      object sender,
      NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
    {
      var notifyPropertyChangedItemAdded = notifyCollectionChangedEventArgs.NewItems;
      foreach (var newJobPlain in notifyPropertyChangedItemAdded != null
                                    ? notifyPropertyChangedItemAdded.OfType<INotifyPropertyChanged>()
                                    : Enumerable.Empty<INotifyPropertyChanged>())
      {
        PropertyChangedEventManager.AddHandler(newJobPlain, this.HandleJobPropertyChangedRaised, Strings.Get(-659327999));
      }

      var notifyPropertyChangedItemRemoved = notifyCollectionChangedEventArgs.OldItems;
      foreach (var removedJobPlain in notifyPropertyChangedItemRemoved != null
                                        ? notifyPropertyChangedItemRemoved.OfType<INotifyPropertyChanged>()
                                        : Enumerable.Empty<INotifyPropertyChanged>())
      {
        PropertyChangedEventManager.RemoveHandler(removedJobPlain, this.HandleJobPropertyChangedRaised, Strings.Get(-659327999));
      }
    }

    /// <summary>
    /// Property changes can come from any thread. Items that are not SchedulerJobs are ignored.
    /// Dispatcher.Invoke blocks the raising thread until OnJobUpdated has run on the UI thread.
    /// </summary>
    private void HandleJobPropertyChangedRaised(object sender, PropertyChangedEventArgs e)
    {
      var job = sender as SchedulerJob;

      if (job == null)
      {
        return;
      }

      this.Dispatcher.Invoke(() => this.OnJobUpdated(job));
    }

    /// <summary>
    /// A scheduled start makes sure a run panel exists for the job; this is done on the UI thread
    /// because it changes groupList.
    /// </summary>
    private void JobSpace_OnScheduledStart(object sender, ScheduledStartEventArgs<SchedulerJob> e)
    {
      this.Dispatcher.Invoke(() => this.EnsureJobCommandsUI(e.Job));
    }

    /// <summary>
    /// Safe to call repeatedly: it starts the scheduler only when it is enabled and not already
    /// running.
    /// </summary>
    private void RunScheduler()
    {
      if (AppContext.IsSchedulerEnabled() && !AppContext.GetScheduler().IsRunning)
      {
        AppContext.GetScheduler().Start();
      }
    }

    /// <summary>
    /// Refreshes everything that depends on a job's state: both context menus, the job's marker in
    /// the list, its run panel, the status bar and the tray icon.
    /// </summary>
    public void OnJobUpdated(SchedulerJob job)
    {
      this.SetupJobCommandMenus();
      this.SetupJobsMenus();
      this.UpdateJobMarker(job);
      this.RefreshJobCommandsUI(job);
      this.UpdateConfigurationStatsUI();
      this.UpdateTrayIcon();
    }

    #endregion

    #region Menus

    /// <summary>
    /// Items are found by name in the job commands menu. Copy, open and properties are visible only
    /// for one selected job that is not running. The note item is visible only while the selected
    /// job runs. Properties is enabled only when the job has parameters.
    /// </summary>
    private void SetupJobCommandMenus()
    {
      var miCopy = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobCommandsContextMenu, Strings.Get(-659330922));
      var miOpen = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobCommandsContextMenu, Strings.Get(-659330939));
      var miProperties = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobCommandsContextMenu, Strings.Get(-659330952));
      var miNote = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobCommandsContextMenu, Strings.Get(-659330962));

      WpfUtil.SetVisibility(
        this.SelectedJob != null && !this.AreJobStopCommandApplicable(),
        miCopy,
        miOpen,
        miProperties);

      WpfUtil.SetVisibility(
        this.AreJobStopCommandApplicable(),
        miNote);

      WpfUtil.EnableControls(
        this.SelectedJob != null && !CollectionUtil.IsListNullOrEmpty(this.SelectedJob.Parameters),
        miProperties);
    }

    /// <summary>
    /// Remove and remove-others are visible only when a run panel, not the group tab, is selected.
    /// The enabled state of each remove action comes from the predicates below, which the
    /// right-click handler also uses.
    /// </summary>
    private void SetupJobsMenus()
    {
      var miRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobColumnsContextMenu, Strings.Get(-659330420));
      var miRemoveAll = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobColumnsContextMenu, Strings.Get(-659330435));
      var miRemoveOthers = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobColumnsContextMenu, Strings.Get(-659330449));
      var miRemoveFinished = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.jobColumnsContextMenu, Strings.Get(-659330486));

      WpfUtil.SetVisibility(
        this.GetSelectedJobCommandUI() != null,
        miRemove,
        miRemoveOthers);

      WpfUtil.EnableControls(this.AreJobsTagControlApplicable(), miRemoveAll);
      WpfUtil.EnableControls(this.AreOtherGroupsRemovable(), miRemoveOthers);
      WpfUtil.EnableControls(this.AreFinishedGroupsRemovable(), miRemoveFinished);
    }

    private bool AreJobsTagControlApplicable()
    {
      return !CollectionUtil.IsListNullOrEmpty(this.GetAllJobCommandUIs());
    }

    /// <summary>
    /// Needs a selected run panel and at least two panels in total. Example: a single panel that is
    /// selected gives false, because there is nothing else to remove.
    /// </summary>
    private bool AreOtherGroupsRemovable()
    {
      return this.GetSelectedJobCommandUI() != null
             && !CollectionUtil.IsListNullOrEmpty(this.GetAllJobCommandUIs())
             && this.GetAllJobCommandUIs().Count > 1;
    }

    /// <summary>
    /// A panel counts as finished when it is not running; this includes panels that ended with
    /// errors.
    /// </summary>
    private bool AreFinishedGroupsRemovable()
    {
      return !CollectionUtil.IsListNullOrEmpty(this.GetAllFinishedJobCommandUIs());
    }

    private void HandleGroupMenuOpened(object sender, RoutedEventArgs e)
    {
      this.SetupJobsMenus();
    }

    private void HandleRemoveGroupClick(object sender, RoutedEventArgs e)
    {
      if (this.GetSelectedJobCommandUI() != null)
      {
        this.GetSelectedJobCommandUI().RequestRemove(false);
      }
    }

    /// <summary>
    /// The user is asked only if some panel is running. Declining cancels all removals, not just
    /// those of the running panels.
    /// </summary>
    private void HandleRemoveAllGroupsClick(object sender, RoutedEventArgs e)
    {
      if (this.AreJobsTagControlApplicable())
      {
        if (this.IsAnyJobRunning() && !MessageService.Confirm(this.GetLocalized(Strings.Get(-659330523)), this))
        {
          return;
        }

        foreach (var jobCommandsUI in this.GetAllJobCommandUIs())
        {
          jobCommandsUI.RequestRemove(false);
        }
      }
    }

    /// <summary>
    /// Asks only when a running panel other than the selected one would be removed. Example: one
    /// running panel that is the selected one gives no prompt; two running panels, or one running
    /// panel that is not selected, give a prompt. The loop runs over a list built by
    /// GetAllJobCommandUIs, so panels leaving groupList during RequestRemove do not change what it
    /// visits.
    /// </summary>
    private void HandleRemoveOtherGroupsClick(object sender, RoutedEventArgs e)
    {
      if (this.AreOtherGroupsRemovable())
      {
        var runningJobCommandUIs = this.GetAllRunningJobCommandUIs();
        if (ListHelpers.HasItems(runningJobCommandUIs))
        {
          if (runningJobCommandUIs.Count > 1 || runningJobCommandUIs[0] != this.GetSelectedJobCommandUI())
          {
            if (!MessageService.Confirm(this.GetLocalized(Strings.Get(-659330523)), null))
            {
              return;
            }
          }
        }

        foreach (var jobCommandsUI in this.GetAllJobCommandUIs().Except(new[] { this.GetSelectedJobCommandUI() }))
        {
          jobCommandsUI.RequestRemove(false);
        }
      }
    }

    private void HandleRemoveFinishedGroupsClick(object sender, RoutedEventArgs e)
    {
      if (this.AreFinishedGroupsRemovable())
      {
        foreach (var jobCommandsUI in this.GetAllFinishedJobCommandUIs())
        {
          jobCommandsUI.RequestRemove(false);
        }
      }
    }

    #endregion

    #region Window state

    /// <summary>
    /// Sets the closing flag so OnClosing asks for confirmation instead of hiding. The guard
    /// ignores a second Exit while a close is in progress.
    /// </summary>
    private void Exit()
    {
      if (!this.closing)
      {
        this.closing = true;
        this.Close();
      }
    }

    /// <summary>
    /// Public entry point used by the tray icon and by CreateJobFromPath; it marshals to the UI
    /// thread.
    /// </summary>
    public void RestoreWindow()
    {
      this.Dispatcher.Invoke(this.DoRestoreWindow);
    }

    /// <summary>
    /// Does nothing once closing has begun, so a pending restore cannot reshow a window that is
    /// being shut down.
    /// </summary>
    private void DoRestoreWindow()
    {
      if (!this.closing)
      {
        this.WindowState = WindowState.Normal;
        this.Show();
        this.Activate();
      }
    }

    /// <summary>
    /// Marks a modal dialog as shown for LauncherController while the panel settings dialog is
    /// open. Only an accepted dialog shows or hides the panel, according to the saved HideTagsPanel
    /// setting.
    /// </summary>
    private void ToggleTagsPanel()
    {
      LauncherController.IsModalDialogShown = true;

      if (PanelSettings.Edit())
      {
        if (AppContext.GetSettings().HideTagsPanel)
        {
          this.HideTagsPanel();
        }
        else
        {
          this.ShowTagsPanel(this.tagsColumnWidth);
        }
      }

      LauncherController.IsModalDialogShown = false;
    }

    /// <summary>
    /// Reloads the space file and resets the cached state only if the file still exists afterwards;
    /// a wait cursor is shown during the work.
    /// </summary>
    public void ReloadSpace()
    {
      Mouse.OverrideCursor = Cursors.Wait;

      AppContext.GetSpaceFile().Reload();

      if (AppContext.GetSpaceFile().Exists())
      {
        this.ResetSpaceState();
      }

      Mouse.OverrideCursor = null;
    }

    private string GetLocalized(string obj)
    {
      return Localizer.Localize(this, obj);
    }

    /// <summary>
    /// A saved Minimized state is restored as Normal. Saved location and size apply only in Normal
    /// state; a maximized window keeps WPF's own bounds. The tags panel is then shown at its saved
    /// width, or hidden.
    /// </summary>
    private void LoadMainWindowState()
    {
      var windowState = AppContext.GetSettings().MainWindowState;

      if (windowState == WindowState.Minimized)
      {
        windowState = WindowState.Normal;
      }

      this.WindowState = windowState;

      if (this.WindowState == WindowState.Normal)
      {
        ConfigurationUtil.ReadWindowLocationAndSize(
          this,
          AppContext.GetSettings().MainWindowLocationAndSize);
      }

      ListViewColumns.RestoreWidths(this.jobList, AppContext.GetSettings().JobListColumnWidths);

      if (AppContext.GetSettings().HideTagsPanel)
      {
        this.HideTagsPanel();
      }
      else
      {
        this.ShowTagsPanel(ConfigurationUtil.GridLengthFromString(AppContext.GetSettings().TagsPanelWidth));
      }

      this.tagsPanel.RestoreState();
    }

    /// <summary>
    /// Mirrors LoadMainWindowState. The tags width is saved only while the panel is visible,
    /// because a hidden column has width zero and would overwrite the remembered width.
    /// </summary>
    private void SaveState()
    {
      AppContext.GetSettings().MainWindowState = this.WindowState;

      if (this.WindowState == WindowState.Normal)
      {
        ConfigurationUtil.SaveWindowLocationAndSize(
          this,
          AppContext.GetSettings().MainWindowLocationAndSize);
      }

      ListViewColumns.SaveWidths(
        this.jobList,
        AppContext.GetSettings().JobListColumnWidths);

      if (!AppContext.GetSettings().HideTagsPanel)
      {
        AppContext.GetSettings().TagsPanelWidth =
          ConfigurationUtil.GridLengthToString(this.tagsPanelColumn.Width);
      }

      this.tagsPanel.SaveState();
    }

    #endregion

    #region Commands

    private void HandleCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Before initialization CanExecute keeps its default of false, so no command is enabled
      // early.
      if (!this.IsInitialized)
      {
        return;
      }

      // Commands without a branch here, such as exit, refresh, tag editing and panel toggle, are
      // always enabled. The delete branch matches a name that has no static command in this class.
      string commandName = ((RoutedCommand)e.Command).Name;

      if (commandName == Strings.Get(-659330571))
      {
        e.CanExecute = this.AreJobEditCommandApplicable();
      }
      else if (commandName == Strings.Get(-659330562))
      {
        e.CanExecute = this.AreJobOpenCommandApplicable();
      }
      else if (commandName == Strings.Get(-659330577))
      {
        e.CanExecute = this.AreJobDuplicateCommandApplicable();
      }
      else if (commandName == Strings.Get(-659330978))
      {
        e.CanExecute = this.AreJobDeleteCommandApplicable();
      }
      else if (commandName == Strings.Get(-659325249) || commandName == Strings.Get(-659330597))
      {
        e.CanExecute = this.AreJobRunCommandApplicable();
      }
      else if (commandName == Strings.Get(-659325271))
      {
        e.CanExecute = this.AreRunWithPromptCommandApplicable();
      }
      else if (commandName == Strings.Get(-659327982))
      {
        e.CanExecute = this.AreJobStopCommandApplicable();
      }
      else if (commandName == Strings.Get(-659330611))
      {
        e.CanExecute = this.AreOpenInEditorCommandApplicable();
      }
      else
      {
        e.CanExecute = true;
      }
    }

    /// <summary>
    /// Unknown command names do nothing. The three run branches differ only in their flags: run
    /// normally, run now (runNow activates the run panel), and run with prompt (prompt forces the
    /// parameter prompt).
    /// </summary>
    private void HandleCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      string commandName = ((RoutedCommand)e.Command).Name;

      if (commandName == Strings.Get(-659325383))
      {
        this.CreateNewJob(string.Empty);
      }
      else if (commandName == Strings.Get(-659330571))
      {
        this.DoEditCommand();
      }
      else if (commandName == Strings.Get(-659330562))
      {
        this.DoShowReportCommand();
      }
      else if (commandName == Strings.Get(-659330577))
      {
        this.DoCreateTaskCommand();
      }
      else if (commandName == Strings.Get(-659330978))
      {
        this.DoDisableCommand();
      }
      else if (commandName == Strings.Get(-659330695))
      {
        this.Exit();
      }
      else if (commandName == Strings.Get(-659325249))
      {
        this.DoRunCommand(this.SelectedJob, false, false, false, null);
      }
      else if (commandName == Strings.Get(-659330597))
      {
        this.DoRunCommand(this.SelectedJob, true, false, false, null);
      }
      else if (commandName == Strings.Get(-659325271))
      {
        this.DoRunCommand(this.SelectedJob, false, true, false, null);
      }
      else if (commandName == Strings.Get(-659327982))
      {
        this.DoStopCommand(this.SelectedJob);
      }
      else if (commandName == Strings.Get(-659330611))
      {
        this.DoOpenCommand(this.SelectedJob);
      }
      else if (commandName == Strings.Get(-659330625))
      {
        this.EditTags(null);
      }
      else if (commandName == Strings.Get(-659330642))
      {
        this.ToggleTagsPanel();
      }
      else if (commandName == Strings.Get(-659330688))
      {
        this.ResetSpaceState();
      }

      // Asks WPF to re-evaluate CanExecute after every command, because a command can change the
      // selection or a job's status.
      CommandManager.InvalidateRequerySuggested();
    }

    private bool AreJobEditCommandApplicable()
    {
      return this.jobList.SelectedItems.Count == 1;
    }

    private bool AreJobOpenCommandApplicable()
    {
      return this.jobList.SelectedItems.Count == 1;
    }

    private bool AreJobDuplicateCommandApplicable()
    {
      return this.jobList.SelectedItems.Count == 1;
    }

    private bool AreJobDeleteCommandApplicable()
    {
      return this.jobList.SelectedItems.Count > 0;
    }

    /// <summary>
    /// True only for one selected job whose status is neither Running nor Disabled.
    /// </summary>
    private bool AreJobRunCommandApplicable()
    {
      if (this.SelectedJob == null)
      {
        return false;
      }

      return !HelperUtil.IsOneOf(this.SelectedJob.Status, new object[] { JobStatus.Running, JobStatus.Disabled });
    }

    /// <summary>
    /// Adds one condition to the run check: the job must have parameters to prompt for.
    /// </summary>
    private bool AreRunWithPromptCommandApplicable()
    {
      if (!this.AreJobRunCommandApplicable())
      {
        return false;
      }

      return !CollectionUtil.IsListNullOrEmpty(this.SelectedJob.Parameters);
    }

    /// <summary>
    /// True only for one selected job that is currently running.
    /// </summary>
    private bool AreJobStopCommandApplicable()
    {
      if (this.SelectedJob == null)
      {
        return false;
      }

      return this.SelectedJob.Status == JobStatus.Running;
    }

    private bool AreOpenInEditorCommandApplicable()
    {
      return this.jobList.SelectedItems.Count == 1;
    }

    #endregion

    #region Job group items

    private bool IsAnyJobRunning()
    {
      return ListHelpers.HasItems(this.GetAllRunningJobCommandUIs());
    }

    private bool IsAnyJobFailed()
    {
      return ListHelpers.HasItems(this.GetAllFailedJobCommandUIs());
    }

    /// <summary>
    /// Each of these helpers builds a new list from groupList.Items on every call, so the results
    /// reflect the panels as they are at that moment.
    /// </summary>
    private List<JobGroupItem> GetAllRunningJobCommandUIs()
    {
      return this.GetAllJobCommandUIs().Where(item => item.IsRunning()).ToList();
    }

    private List<JobGroupItem> GetAllFailedJobCommandUIs()
    {
      return this.GetAllJobCommandUIs().Where(item => item.HasErrors()).ToList();
    }

    private JobGroupItem GetSelectedJobCommandUI()
    {
      return this.groupList.SelectedItem as JobGroupItem;
    }

    private List<JobGroupItem> GetAllJobCommandUIs()
    {
      return this.groupList.Items.OfType<JobGroupItem>().ToList();
    }

    private List<JobGroupItem> GetAllFinishedJobCommandUIs()
    {
      return this.GetAllJobCommandUIs().Where(item => !item.IsRunning()).ToList();
    }

    /// <summary>
    /// Finds the run panel that shows this job. SingleOrDefault throws if two panels share a job;
    /// the callers that create panels do so only when none is found, which keeps at most one panel
    /// per job.
    /// </summary>
    private JobGroupItem TryToGetJobCommandsUI(SchedulerJob job)
    {
      return this.groupList.Items.OfType<JobGroupItem>()
                 .SingleOrDefault(jobUI => jobUI.GetJob() == job);
    }

    /// <summary>
    /// Only running jobs get a panel here. A new panel is activated; an existing one is left as it
    /// is.
    /// </summary>
    private void EnsureJobCommandsUI(SchedulerJob job)
    {
      if (job.Status != JobStatus.Running)
      {
        return;
      }

      if (this.TryToGetJobCommandsUI(job) == null)
      {
        this.ScheduleJobCommandsUI(job, null).Activate(true);
      }
    }

    /// <summary>
    /// Creates a panel and subscribes five handlers that RemoveJobCommandUI must unsubscribe as the
    /// same set. scheduledParameters may be null.
    /// </summary>
    private JobGroupItem ScheduleJobCommandsUI(SchedulerJob job, JobParameterCollection scheduledParameters)
    {
      JobGroupItem jobCommandUI = new JobGroupItem(job, this.GetJobSpace(), scheduledParameters);
      jobCommandUI.SetContextMenu(this.jobColumnsContextMenu);
      jobCommandUI.AddJobChangedHandler(this.HandleJobChangedRaised);
      jobCommandUI.AddRemoveRequestedHandler(this.HandleJobCommandRemoveRequest);
      jobCommandUI.AddStatusChangedHandler(this.HandleJobCommandStatusChanged);
      jobCommandUI.AddMessageHandler(this.HandleJobCommandMessage);
      jobCommandUI.AddRunRequestedHandler(this.HandleJobCommandRunRequest);

      this.groupList.Items.Add(jobCommandUI);
      return jobCommandUI;
    }

    private void RefreshJobCommandsUI(SchedulerJob job)
    {
      var jobCommandsUI = this.TryToGetJobCommandsUI(job);
      if (jobCommandsUI != null)
      {
        jobCommandsUI.Refresh();
      }
    }

    /// <summary>
    /// Unsubscribes the handlers added in ScheduleJobCommandsUI, removes the panel, then clears the
    /// job's list marker (no panel is left for it) and updates the tray icon.
    /// </summary>
    private void RemoveJobCommandUI(JobGroupItem e)
    {
      e.RemoveJobChangedHandler(this.HandleJobChangedRaised);
      e.RemoveRemoveRequestedHandler(this.HandleJobCommandRemoveRequest);
      e.RemoveStatusChangedHandler(this.HandleJobCommandStatusChanged);
      e.RemoveMessageHandler(this.HandleJobCommandMessage);
      e.RemoveRunRequestedHandler(this.HandleJobCommandRunRequest);
      this.groupList.Items.Remove(e);
      this.UpdateJobMarker(e.GetJob());
      this.UpdateTrayIcon();
    }

    private void HandleJobChangedRaised(object sender, ObjectEventArgs<SchedulerJob> e)
    {
      this.OnJobUpdated(e.Object);
    }

    private void HandleJobCommandRemoveRequest(object sender, EventArgs e)
    {
      this.RemoveJobCommandUI((JobGroupItem)sender);
    }

    private void HandleJobCommandStatusChanged(object sender, EventArgs e)
    {
      this.UpdateConfigurationStatsUI();
    }

    private void HandleJobCommandMessage(object sender, StringEventArgs e)
    {
      this.ShowInformation(e.Value);
    }

    private void HandleJobCommandRunRequest(object sender, ObjectEventArgs<ScriptSource> e)
    {
      this.RunJobFromScript(e.Object);
    }

    #endregion

    #region Job list

    /// <summary>
    /// The view-changed handler is detached while the list is rebuilt, so Clear and Add do not
    /// trigger marker updates; it is attached again at the end. With no tags checked all jobs are
    /// shown; otherwise only jobs matching the checked tags.
    /// </summary>
    private void ReloadJobList()
    {
      this.jobList.RemoveViewChangedHandler(this.HandleJobListViewChanged);

      var jobs = !this.tagsPanel.HasCheckedTags()
                   ? this.GetJobSpace().SpaceTasks.Items.ToList()
                   : this.GetJobSpace().SpaceTasks.Items.Where(this.MatchesCheckedTags).ToList();

      this.jobList.Items.Clear();
      foreach (SchedulerJob job in jobs)
      {
        this.jobList.Items.Add(job);
      }

      this.UpdateJobMarkers();
      this.tagsPanel.UpdateTags(this.jobList.GetJobs());
      this.jobList.AddViewChangedHandler(this.HandleJobListViewChanged);
    }

    private bool MatchesCheckedTags(SchedulerJob job)
    {
      return this.tagsPanel.MatchesCheckedTags(job);
    }

    /// <summary>
    /// Shows the task <paramref name="job"/> in the list and selects it.
    /// </summary>
    /// <param name="job">
    /// The job.
    /// </param>
    private void SelectListViewJob(SchedulerJob job)
    {
      // A new job that does not match the checked tags would stay hidden, so all tags are
      // unchecked to lift the filter. A matching job is added straight to the already filtered
      // list.
      if (!this.tagsPanel.MatchesCheckedTags(job))
      {
        this.tagsPanel.UncheckAll();
      }
      else
      {
        this.jobList.Items.Add(job);
        this.tagsPanel.UpdateTags(this.jobList.GetJobs());
      }

      this.jobList.SelectedItem = job;
      this.jobList.ScrollIntoView(job);
      WpfUtil.FocusListViewItem(this.jobList, job);

      // Marks the job if it already has a run panel, then refreshes the counts in the status bar.
      this.UpdateJobMarker(job);

      this.UpdateConfigurationStatsUI();
    }

    private void UpdateJobMarkers()
    {
      foreach (SchedulerJob job in this.jobList.Items)
      {
        this.UpdateJobMarker(job);
      }
    }

    /// <summary>
    /// A job is marked in the list exactly when a run panel exists for it.
    /// </summary>
    private void UpdateJobMarker(SchedulerJob job)
    {
      this.jobList.MarkJob(job, this.TryToGetJobCommandsUI(job) != null);
    }

    private void HandleJobListViewChanged(object sender, EventArgs e)
    {
      this.UpdateJobMarkers();
    }

    private void TagsChangedHandler(object sender, EventArgs e)
    {
      this.ReloadJobList();
    }

    /// <summary>
    /// A run/stop button on a row stops a running job; otherwise it runs the job, and holding Ctrl
    /// runs it now.
    /// </summary>
    private void HandleCommandRunStopRequested(object sender, ObjectEventArgs e)
    {
      var job = (SchedulerJob)e.Object;
      if (job.Status == JobStatus.Running)
      {
        this.DoStopCommand(job);
        return;
      }

      var ctrlIsPressed = Keyboard.Modifiers == ModifierKeys.Control;
      this.DoRunCommand(job, ctrlIsPressed, false, false, null);
    }

    /// <summary>
    /// Selects the job's run panel, if one exists, when its run status is clicked.
    /// </summary>
    private void HandleCommandRunStatusChanged(object sender, ObjectEventArgs e)
    {
      var job = (SchedulerJob)e.Object;
      var jobCommandsUI = this.TryToGetJobCommandsUI(job);

      if (jobCommandsUI != null)
      {
        this.groupList.SelectedItem = jobCommandsUI;
      }
    }

    private void HandleCommandSettingsRequested(object sender, ObjectEventArgs e)
    {
      this.DoEditCommand();
    }

    private void HandleJobListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.SetupJobCommandMenus();
    }

    private void HandleJobListKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        // Marked as handled so the list's default Return handling does not also run.
        e.Handled = true;
        this.DoEditCommand();
      }
    }

    private void HandleJobListFileDropped(object sender, StringEventArgs e)
    {
      this.CreateNewJob(e.Value);
    }

    #endregion

    #region Job operations

    /// <summary>
    /// With an empty path a file dialog is shown; a cancelled dialog leaves the path empty and
    /// nothing is added. The new job takes the currently checked tags, so it stays visible under
    /// the filter. It is added to the space only if JobValidator.Edit is accepted, with the modal
    /// flag set while that dialog is open.
    /// </summary>
    public void CreateNewJob(string projectPath)
    {
      var job = this.GetJobSpace().SpaceTasks.BuildEmptyJob();

      if (string.IsNullOrEmpty(projectPath))
      {
        projectPath = DialogService.SelectFile(
          this.GetLocalized(Strings.Get(-659337376)),
          Strings.Get(-659325415),
          this.GetLocalized(Strings.Get(-659330995)) + Strings.Get(-659331036),
          null,
          true,
          this);
      }

      if (!string.IsNullOrEmpty(projectPath))
      {
        job.ProjectPath = projectPath;
        if (this.tagsPanel.HasCheckedTags())
        {
          job.Tags = new Morph.CSContracts.StringCollection(this.tagsPanel.GetCheckedTags()) { ElementName = Strings.Get(-659339306) };
        }

        LauncherController.IsModalDialogShown = true;

        if (JobValidator.Edit(job))
        {
          this.GetJobSpace().SpaceTasks.AddNewJob(job);
          this.SelectListViewJob(job);
        }

        LauncherController.IsModalDialogShown = false;
      }
    }

    /// <summary>
    /// Adds and loads a new task from a file.
    /// </summary>
    /// <param name="projectPath">
    /// The project Path.
    /// </param>
    public void CreateJobFromPath(string projectPath)
    {
      // The modal flag is set before the window is restored, so the launcher treats the window as
      // busy from the start.
      LauncherController.IsModalDialogShown = true;

      this.RestoreWindow();

      var job = this.GetJobSpace().SpaceTasks.BuildEmptyJob();
      job.ProjectPath = projectPath;
      if (this.tagsPanel.HasCheckedTags())
      {
        job.Tags = new Morph.CSContracts.StringCollection(this.tagsPanel.GetCheckedTags()) { ElementName = Strings.Get(-659339306) };
      }

      if (JobValidator.Edit(job))
      {
        this.GetJobSpace().SpaceTasks.AddNewJob(job);
        this.SelectListViewJob(job);

        // For a job with a schedule, the user is told its next scheduled time after it is added.
        if (!(job.Schedule is NoSchedule))
        {
          MessageService.ShowInformation(
            string.Format(this.GetLocalized(Strings.Get(-659331041)), job.ScheduledTime),
            this);
        }
      }

      LauncherController.IsModalDialogShown = false;
    }

    /// <summary>
    /// Edits the one selected job and saves an accepted edit through UpdateJob. If the edited tags
    /// no longer match the filter, all tags are unchecked and the job is selected and scrolled into
    /// view again. Otherwise only its row and the tag list are refreshed.
    /// </summary>
    private void DoEditCommand()
    {
      if (!this.AreJobEditCommandApplicable())
      {
        return;
      }

      var job = (SchedulerJob)this.jobList.SelectedItem;

      LauncherController.IsModalDialogShown = true;

      if (JobValidator.Edit(job))
      {
        this.GetJobSpace().SpaceTasks.UpdateJob(job);

        if (!this.tagsPanel.MatchesCheckedTags(job))
        {
          this.tagsPanel.UncheckAll();
          this.jobList.SelectedItem = job;
          this.jobList.ScrollIntoView(job);
          WpfUtil.FocusListViewItem(this.jobList, job);
        }
        else
        {
          this.jobList.RefreshItem(job);
          this.tagsPanel.UpdateTags(this.jobList.GetJobs());
        }

        this.UpdateJobMarker(job);
      }

      LauncherController.IsModalDialogShown = false;
    }

    /// <summary>
    /// Shows the report for the selected job. After JobReportDialog.Show returns, the job's run
    /// panel, if any, reloads its report.
    /// </summary>
    private void DoShowReportCommand()
    {
      if (!this.AreJobOpenCommandApplicable())
      {
        return;
      }

      var job = (SchedulerJob)this.jobList.SelectedItem;
      JobReportDialog.Show(job, this.GetJobSpace(), null, this);

      var jobCommandsUI = this.TryToGetJobCommandsUI(job);
      if (jobCommandsUI != null)
      {
        jobCommandsUI.RefreshReport();
      }
    }

    /// <summary>
    /// Duplicates the selected job into a new job. Schedule, parameters and tags go through Clone;
    /// the other settings are assigned directly. The copy is enabled or disabled like the original,
    /// then added and selected.
    /// </summary>
    private void DoCreateTaskCommand()
    {
      if (!this.AreJobDuplicateCommandApplicable())
      {
        return;
      }

      var originalJob = (SchedulerJob)this.jobList.SelectedItem;
      var job = this.GetJobSpace().SpaceTasks.BuildEmptyJob();
      job.Schedule = originalJob.Schedule.Clone();
      job.Parameters = originalJob.Parameters.Clone();
      job.PromptParameters = originalJob.PromptParameters;
      job.ProjectPath = originalJob.ProjectPath;
      job.Note = originalJob.Note;
      job.ShowResultTable = originalJob.ShowResultTable;
      job.ResultTableName = originalJob.ResultTableName;
      job.CloseOnSuccess = originalJob.CloseOnSuccess;
      job.Tags = originalJob.Tags.Clone();

      if (originalJob.IsDisabled)
      {
        job.Disable();
      }
      else
      {
        job.Enable();
      }

      this.GetJobSpace().SpaceTasks.AddNewJob(job);
      this.SelectListViewJob(job);
    }

    /// <summary>
    /// Removes all selected jobs from the space and the list after one confirmation. The message
    /// uses the project name for one job and the count for several. The selection is copied to a
    /// list first, because removing rows from jobList changes SelectedItems.
    /// </summary>
    private void DoDisableCommand()
    {
      if (!this.AreJobDeleteCommandApplicable())
      {
        return;
      }

      if (!MessageService.Confirm(
          this.jobList.SelectedItems.Count == 1
            ? string.Format(
              this.GetLocalized(Strings.Get(-659330130)),
              ((SchedulerJob)this.jobList.SelectedItem).ProjectName)
            : string.Format(this.GetLocalized(Strings.Get(-659330107)), this.jobList.SelectedItems.Count),
          this))
      {
        return;
      }

      foreach (SchedulerJob job in this.jobList.SelectedItems.Cast<SchedulerJob>().ToList())
      {
        this.GetJobSpace().SpaceTasks.RemoveJob(job);
        this.jobList.Items.Remove(job);
      }

      this.tagsPanel.UpdateTags(this.jobList.GetJobs());
    }

    /// <summary>
    /// Disabled and already running jobs are ignored. Otherwise the job's run panel is reused or
    /// created, and parameterForDataCache replaces its parameters (null for ordinary runs). If
    /// parameters will be prompted, the panel is selected so the prompt is visible. prompt and
    /// runOption are passed on to Run.
    /// </summary>
    private void DoRunCommand(SchedulerJob job, bool runNow, bool prompt, bool runOption, JobParameterCollection parameterForDataCache)
    {
      if (job.Status == JobStatus.Disabled)
      {
        return;
      }

      if (job.Status != JobStatus.Running)
      {
        JobGroupItem jobCommandsUI = this.TryToGetJobCommandsUI(job);

        if (jobCommandsUI == null)
        {
          jobCommandsUI = this.ScheduleJobCommandsUI(job, parameterForDataCache);
        }
        else
        {
          jobCommandsUI.SetParameters(parameterForDataCache);
        }

        if (runNow)
        {
          jobCommandsUI.Activate(true);
        }

        if ((job.PromptParameters || prompt) && !CollectionUtil.IsListNullOrEmpty(job.Parameters))
        {
          this.groupList.SelectedItem = jobCommandsUI;
        }

        jobCommandsUI.Run(prompt, runOption);
      }
    }

    /// <summary>
    /// Only a running job is cancelled; for any other status this does nothing.
    /// </summary>
    private void DoStopCommand(SchedulerJob job)
    {
      if (job.Status == JobStatus.Running)
      {
        job.CancelJobExternally();
      }
    }

    private void DoOpenCommand(SchedulerJob job)
    {
      AppContext.OpenInEditor(job.ProjectPath, null);
    }

    /// <summary>
    /// Runs the job whose project path matches the script's command. If no job matches, or the job
    /// is busy in its panel or is preparing or running, the user is warned and nothing runs.
    /// SingleOrDefault throws if two jobs share the path. The project is read only to evaluate
    /// parameters; a read failure becomes a warning. Script values go into a clone of the job's
    /// parameters, and the job runs now when CloseOnSuccess is set.
    /// </summary>
    private void RunJobFromScript(ScriptSource script)
    {
      var job = this.GetJobSpace().SpaceTasks.Items.SingleOrDefault(j => j.ProjectPath == script.GetCommand().GetProjectPath());
      if (job == null)
      {
        MessageService.ShowWarning(Strings.Get(-659330178) + StringUtil.InDoubleQuotes(script.GetCommand().GetProjectPath()) + Strings.Get(-659335503));
        return;
      }

      var jobCommandsUI = this.TryToGetJobCommandsUI(job);
      if (jobCommandsUI != null)
      {
        if (jobCommandsUI.IsRunning() ||
            job.IsPreparingOrRunning)
        {
          MessageService.ShowWarning(Strings.Get(-659330213));
          return;
        }
      }

      Project project = null;
      try
      {
        project = new Project();
        project.ReadFile(job.ProjectPath, true);
      }
      catch (Exception error)
      {
        MessageService.ShowWarning(Strings.Get(-659328232) + job.ProjectPath + Strings.Get(-659330301) + error.Message);
        return;
      }

      var parameterForDataCache = job.Parameters.Clone();
      this.ApplyScriptParameters(script, project, parameterForDataCache);

      this.DoRunCommand(job, job.CloseOnSuccess, job.PromptParameters, false, parameterForDataCache);
    }

    /// <summary>
    /// Works in two passes. First, each command parameter sets the matching project parameter from
    /// a dataset field, a parameter of the source job, or a constant; lookups that fail mark the
    /// job parameter with an empty value and an error message. Then the start module is evaluated
    /// once, and each applied value is copied back into jobParameters, or its default plus the
    /// runtime error message when evaluation failed.
    /// </summary>
    private void ApplyScriptParameters(ScriptSource script, Project project, JobParameterCollection jobParameters)
    {
      var appliedParameters = new List<ParameterBase>();

      foreach (CommandParameter commandParameter in script.GetCommand().GetParameters())
      {
        var jobParameter = jobParameters.SingleOrDefault(p => p.Name == commandParameter.Name);
        var parameter = project.StartModule.Parameters.FindByName(jobParameter.Name);

        if (commandParameter.Value.Type == CommandParameterValueType.Reference)
        {
          var field = script.GetDataset().FindField(commandParameter.Value.Value);
          if (!OptionExt.IsSome(field))
          {
            jobParameter.Value = string.Empty;
            jobParameter.ErrorMessage = Strings.Get(-659330291) + commandParameter.Value.Value + Strings.Get(-659335503);
          }
          else
          {
            // Example: a field at index 2 with record index 5 reads the cell at (2, 5). A cell is
            // read only for spreadsheet commands; for other commands a found field sets nothing.
            int fieldIndex = script.GetDataset().Fields.ToList().IndexOf(field.Value);
            if (script.GetCommand() is SpreadsheetCommand)
            {
              var cell = ContractsUtil.GetCell(script.GetDataset(), fieldIndex, script.GetRecordIndex());
              if (cell != null)
              {
                parameter.Value = cell.ToString();
                appliedParameters.Add(parameter);
              }
              else
              {
                jobParameter.Value = string.Empty;
                jobParameter.ErrorMessage = string.Format(Strings.Get(-659330332), script.GetRecordIndex(), fieldIndex);
              }
            }
          }
        }
        else if (commandParameter.Value.Type == CommandParameterValueType.CommandParameterReference)
        {
          var referencedParameter = script.GetSourceJob().Parameters.SingleOrDefault(p => p.Name == commandParameter.Value.Value);
          if (referencedParameter != null)
          {
            parameter.Value = referencedParameter.Value;
            appliedParameters.Add(parameter);
          }
          else
          {
            jobParameter.Value = string.Empty;
            jobParameter.ErrorMessage = Strings.Get(-659330380) + commandParameter.Value.Value + Strings.Get(-659330416);
          }
        }
        else if (commandParameter.Value.Type == CommandParameterValueType.ConstantValue)
        {
          parameter.Value = commandParameter.Value.Value;
          appliedParameters.Add(parameter);
        }
      }

      // Runs after all values have been assigned, so the evaluation sees the whole set of new
      // values together.
      Morph.Engine.Parameters.EvaluateInModule(project.StartModule);

      foreach (var parameterValue in appliedParameters)
      {
        var jobParameter = jobParameters.SingleOrDefault(p => p.Name == parameterValue.Name);
        if (OptionExt.IsSome(parameterValue.Error))
        {
          jobParameter.Value = parameterValue.DefaultValue;
          jobParameter.ErrorMessage = ((RuntimeEvent)parameterValue.Error.Value).Message;
        }
        else
        {
          jobParameter.Value = parameterValue.Value;
        }
      }
    }

    #endregion

    #region Tags

    /// <summary>
    /// Remembers the current width, then collapses both the panel and the splitter to zero. Checked
    /// tags are cleared so that a filter no one can see does not keep hiding jobs.
    /// </summary>
    private void HideTagsPanel()
    {
      this.tagsColumnWidth = this.tagsPanelColumn.Width;
      WpfUtil.SetVisibility(false, this.tagsSplitter, this.tagsPanel);
      this.tagsPanelColumn.MinWidth = 0;
      this.tagsPanelColumn.Width = new GridLength(0);
      this.splitterColumn.Width = new GridLength(0);

      if (this.tagsPanel.HasCheckedTags())
      {
        this.tagsPanel.UncheckAll();
      }
    }

    /// <summary>
    /// With no tags defined the panel is hidden instead. Otherwise it gets a 200 minimum width, the
    /// given width or 200 if none is given, and a 3 pixel splitter; the resulting width is
    /// remembered.
    /// </summary>
    private void ShowTagsPanel(GridLength? gridLength)
    {
      if (CollectionUtil.IsListNullOrEmpty(AppContext.GetSettings().Tags))
      {
        this.HideTagsPanel();
        return;
      }

      WpfUtil.SetVisibility(true, this.tagsSplitter, this.tagsPanel);

      this.tagsPanelColumn.MinWidth = 200;
      this.tagsPanelColumn.Width = gridLength ?? new GridLength(200);
      this.splitterColumn.Width = new GridLength(3);
      this.tagsColumnWidth = this.tagsPanelColumn.Width;
    }

    /// <summary>
    /// Edits a clone of the tag list, so cancelling leaves the settings unchanged. An accepted edit
    /// is saved, the panel is reshown (ShowTagsPanel hides it if no tags remain) and the list is
    /// reloaded against the new tags. A null owner uses this window. Returns whether the dialog was
    /// accepted.
    /// </summary>
    public bool EditTags(Window owner)
    {
      LauncherController.IsModalDialogShown = true;

      var tags = AppContext.GetSettings().Tags.Clone();

      var result = TagsDialog.Show(tags, owner ?? this);

      if (result)
      {
        AppContext.GetSettings().Tags = tags;
        AppContext.SaveSettings();

        if (!AppContext.GetSettings().HideTagsPanel)
        {
          this.ShowTagsPanel(this.tagsColumnWidth);
        }

        this.tagsPanel.RefreshTags();
        this.tagsPanel.UpdateTags(this.jobList.GetJobs());
        this.ReloadJobList();
      }

      LauncherController.IsModalDialogShown = false;

      return result;
    }

    #endregion

    #region Status bar

    /// <summary>
    /// Has two modes. With a run panel selected it shows that job's path, its note if any, and
    /// either progress or error count. Otherwise it shows the job total and the counts of enabled
    /// and disabled jobs; for example, 5 jobs with 2 disabled show 3 and 2, and a panel is hidden
    /// when its count is 0.
    /// </summary>
    private void UpdateConfigurationStatsUI()
    {
      if (this.groupList.SelectedItem is JobGroupItem)
      {
        WpfUtil.SetVisibility(false, this.summaryStatusItem, this.statusSeparator);
        WpfUtil.SetVisibility(true, this.itemNoteItem, this.itemStatusItem);
        WpfUtil.SetVisibility(false, this.jobCountItem, this.jobCountSummaryItem);

        var jobCommandsUI = (JobGroupItem)this.groupList.SelectedItem;
        var job = jobCommandsUI.GetJob();
        this.summaryText.Text = string.Format(this.GetLocalized(Strings.Get(-659329553)), job.ProjectPath);

        var hasNote = !string.IsNullOrEmpty(jobCommandsUI.GetNote());
        WpfUtil.SetVisibility(hasNote, this.itemNoteItem);
        if (hasNote)
        {
          this.itemNoteText.Text = string.Format(this.GetLocalized(Strings.Get(-659329600)), jobCommandsUI.GetNote());
        }

        // The icon panel appears only when the job is in progress or has errors; progress is
        // checked first and wins when both apply.
        WpfUtil.SetVisibility(jobCommandsUI.IsInProgress() || jobCommandsUI.HasErrors(), this.itemIconPanel);

        if (jobCommandsUI.IsInProgress())
        {
          this.itemIcon.Source = IconLoader.Load(Strings.Get(-659329611));
          // Shows processed and total counts in the same number format; the tooltip gives the
          // plural forms of both counts for the current culture.
          this.itemStatusText.Text = jobCommandsUI.GetProcessedCount().ToString(Strings.Get(-659329622))
                                     + Strings.Get(-659329643)
                                     + jobCommandsUI.GetTotalCount().ToString(Strings.Get(-659329622));
          this.itemStatusText.ToolTip =
            PluralHelper.GetPlural(LocalizationSource.GetCulture(), Strings.Get(-659334507), jobCommandsUI.GetProcessedCount())
            + Strings.Get(-659334249)
            + PluralHelper.GetPlural(LocalizationSource.GetCulture(), Strings.Get(-659325607), jobCommandsUI.GetTotalCount());
        }
        else if (jobCommandsUI.HasErrors())
        {
          this.itemIcon.Source = IconLoader.Load(Strings.Get(-659335428));
          this.itemStatusText.Text = PluralHelper.GetPlural(LocalizationSource.GetCulture(), Strings.Get(-659328163), jobCommandsUI.GetErrorCount());
          this.itemStatusText.ToolTip = this.itemStatusText.Text;
        }

        this.itemIcon.ToolTip = this.itemStatusText.ToolTip;
        return;
      }

      WpfUtil.SetVisibility(false, this.itemNoteItem, this.itemStatusItem);
      WpfUtil.SetVisibility(true, this.jobCountItem, this.jobCountSummaryItem, this.summaryStatusItem, this.statusSeparator);

      this.summaryText.Text = string.Format(
        this.GetLocalized(Strings.Get(-659329635)),
        this.GetJobSpace().SpaceTasks.Items.Count);

      var enabledCount = this.GetJobSpace().SpaceTasks.Items.Count(j => !j.IsDisabled);
      var disabledCount = this.GetJobSpace().SpaceTasks.Items.Count(j => j.IsDisabled);

      this.runningJobsText.Text = string.Format(this.GetLocalized(Strings.Get(-659329652)), enabledCount);
      this.failedJobsText.Text = string.Format(this.GetLocalized(Strings.Get(-659329695)), disabledCount);

      WpfUtil.SetVisibility(enabledCount > 0, this.runningJobsPanel);
      WpfUtil.SetVisibility(disabledCount > 0, this.failedJobsPanel);

      this.UpdateServerStatusUI();
    }

    /// <summary>
    /// Sets the server label and builds a tooltip from the space file path and the server revision.
    /// With the default server link and an existing space file, the active server is shown. With a
    /// path but no file, the file name is shown and the full path goes in the tooltip. The tooltip
    /// is removed when nothing was collected.
    /// </summary>
    private void UpdateServerStatusUI()
    {
      this.serverText.Text = string.Empty;
      string output = string.Empty;

      if (AppContext.GetSettings().UseDefaultServerLink)
      {
        if (AppContext.GetSpaceFile().Exists())
        {
          this.serverText.Text =
            ServerInfo.GetActiveServer() != null
              ? ServerInfo.GetActiveServer().Description
              : this.GetLocalized(Strings.Get(-659329709));
        }
        else if (!string.IsNullOrEmpty(AppContext.GetSpaceFile().GetPath()))
        {
          this.serverText.Text = System.IO.Path.GetFileName(AppContext.GetSpaceFile().GetPath()) ?? string.Empty;
          output = AppContext.GetSpaceFile().GetPath();
        }
        else
        {
          this.serverText.Text = this.GetLocalized(Strings.Get(-659329709));
        }
      }
      else
      {
        this.serverText.Text =
          ServerInfo.GetActiveServer() != null
            ? ServerInfo.GetActiveServer().Description
            : this.GetLocalized(Strings.Get(-659329709));
      }

      if (ErrorState.GetServerRevision().HasValue)
      {
        output = StringUtil.AppendIfNotEmpty(output, Strings.Get(-659335079));
        output += string.Format(this.GetLocalized(Strings.Get(-659329722)), ErrorState.GetServerRevision().ToString());
      }

      WpfUtil.SetToolTip(string.IsNullOrEmpty(output) ? null : string.Format(this.GetLocalized(Strings.Get(-659329734)), output), this.serverIcon, this.serverText);
    }

    /// <summary>
    /// The error banner is visible exactly when ErrorState holds an error, and shows the flattened
    /// exception message.
    /// </summary>
    private void RefreshGlobalErrorUI()
    {
      WpfUtil.SetVisibility(ErrorState.GetError() != null, this.errorBanner);
      if (ErrorState.GetError() != null)
      {
        this.errorBanner.Message = HelperUtil.FlattenException(ErrorState.GetError(), null).Message;
      }
    }

    /// <summary>
    /// Clears the space file cache and the global error, then redraws the status bar and the error
    /// banner under a wait cursor.
    /// </summary>
    public void ResetSpaceState()
    {
      Mouse.OverrideCursor = Cursors.Wait;
      AppContext.GetSpaceFile().ClearCache();
      ErrorState.Clear();
      this.UpdateConfigurationStatsUI();
      this.RefreshGlobalErrorUI();
      Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Can be called from any thread because both branches go through the dispatcher. With the
    /// scheduler disabled, the info banner shows the message, or a default text when the message is
    /// empty; with the scheduler enabled, the banner is hidden.
    /// </summary>
    public void SetStatusText(string message)
    {
      if (!AppContext.IsSchedulerEnabled())
      {
        if (string.IsNullOrEmpty(message))
        {
          message = this.GetLocalized(Strings.Get(-659329769));
        }

        this.Dispatcher.Invoke(() =>
          {
            this.infoBanner.Message = message;
            WpfUtil.SetVisibility(true, this.infoBanner);
          });
        return;
      }

      this.Dispatcher.Invoke(() => WpfUtil.SetVisibility(false, this.infoBanner));
    }

    /// <summary>
    /// Synchronizes the space file, waits for the sync task, then starts the scheduler if it is
    /// enabled or stops it if it is disabled but still running. It is async void, so callers cannot
    /// await it.
    /// </summary>
    public async void StartSchedulerAsync()
    {
      AppContext.GetSpaceFile().Synchronize();

      await AppContext.GetSyncTask();

      if (AppContext.IsSchedulerEnabled())
      {
        this.RunScheduler();
      }
      else if (AppContext.GetScheduler().IsRunning)
      {
        AppContext.GetScheduler().Stop();
      }
    }

    #endregion

    #region Tray icon

    /// <summary>
    /// Clicking the icon or choosing its first menu item restores the window; the last item calls
    /// Exit. cmTrayIcon_Opened runs when the menu opens.
    /// </summary>
    private void CreateTrayIcon()
    {
      this.trayIcon = new TrayIcon(
        IconLoader.Load(Strings.Get(-659326832), Strings.Get(-659329880)),
        WpfUtil.GetApplicationProductName(),
        this.RestoreWindow,
        this.cmTrayIcon_Opened);
      this.trayIcon.AddMenu(this.GetLocalized(Strings.Get(-659329891)), this.RestoreWindow);
      this.trayIcon.AddMenuSeparator();
      this.trayIcon.AddMenu(this.GetLocalized(Strings.Get(-659330695)), this.Exit);
    }

    /// <summary>
    /// Picks the running icon when any panel runs, else the failed icon when any panel has errors,
    /// else the default icon. The icon is reloaded only when the chosen name differs from
    /// notifyIcon.
    /// </summary>
    private void UpdateTrayIcon()
    {
      if (this.trayIcon != null)
      {
        string iconName = Strings.Get(-659326832);
        if (this.IsAnyJobRunning())
        {
          iconName = Strings.Get(-659329909);
        }
        else if (this.IsAnyJobFailed())
        {
          iconName = Strings.Get(-659328163);
        }

        if (this.notifyIcon != iconName)
        {
          this.notifyIcon = iconName;
          this.trayIcon.SetIcon(IconLoader.Load(iconName, Strings.Get(-659329880)));
        }
      }
    }

    /// <summary>
    /// Messages from run panels appear as tray notifications; before the tray icon exists they are
    /// dropped.
    /// </summary>
    private void ShowInformation(string message)
    {
      if (this.trayIcon != null)
      {
        this.trayIcon.ShowInformation(message, WpfUtil.GetApplicationProductName());
      }
    }

    /// <summary>
    /// Exit is enabled only while no message box, dialog or license check is open.
    /// </summary>
    private void cmTrayIcon_Opened()
    {
      if (this.trayIcon != null)
      {
        this.trayIcon.EnableMenuItem(
          this.GetLocalized(Strings.Get(-659330695)),
          !MessageService.IsMessageShown() &&
          !DialogService.IsDialogShown() &&
          !LicenseChecker.IsChecking());
      }
    }

    #endregion
  }
}
