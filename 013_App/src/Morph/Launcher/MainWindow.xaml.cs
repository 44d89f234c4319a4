/*
 * Hosts the launcher's main window: it loads a job space from the application data folder,
 * attaches a scheduler to it, lists the jobs filtered by the tag panel, and runs each job inside
 * its own tab. OnInitialized wires everything in a fixed order. Settings and license are read
 * first, then the space is built, its events are hooked and its tasks are loaded, then the
 * scheduler, the job list, the status bar and the tray icon are set up. Job status changes come
 * back through space_OnJobPropertyChanged and are marshalled to the UI thread, which then
 * refreshes menus, list rows, tabs, the status bar and the tray icon. Routed commands are
 * dispatched by name in command_CanExecute and command_Executed.
 * LauncherController.IsModalDialogShown is raised around every dialog shown from here.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Launcher.Jobs;
using Morph.Launcher.Tags;
using Morph.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Scheduler;

namespace Morph.Launcher
{
	internal partial class MainWindow: Window
	{
		#region Fields

		/// <summary>
		/// The single job space, created in OnInitialized and null before then; FilterJobs,
		/// ShowStatus and the job commands all read it.
		/// </summary>
		SpaceBase<JobBase> _space;
		/// <summary>
		/// Tells a real exit apart from a close-to-tray. Exit sets it, and OnClosing clears it
		/// again if the user declines the shutdown prompt.
		/// </summary>
		bool _isFullExit;
		/// <summary>
		/// Taken from window resources once in the constructor and reused: the job menu goes to the
		/// list, the tab menu to every job tab header.
		/// </summary>
		ContextMenu _cmnuJob;
		ContextMenu _cmnuTab;

		/// <summary>
		/// These strings are what the command switches compare against RoutedCommand.Name. New and
		/// Delete have no RoutedCommand field here, so they match any routed command with that
		/// exact name; the built-in ApplicationCommands.New and Delete use these names.
		/// </summary>
		public const string NewCommandName = "New";
		public const string EditCommandName = "Edit";
		public const string CloneCommandName = "Clone";
		public const string DeleteCommandName = "Delete";
		public const string RunCommandName = "Run";
		public const string RunAndCloseCommandName = "RunAndClose";
		public const string PromptAndRunCommandName = "PromptAndRun";
		public const string CancelCommandName = "Cancel";
		public const string OpenProjectCommandName = "OpenProject";
		public const string ManageTagsCommandName = "ManageTags";
		public const string PreferencesCommandName = "Preferences";
		public const string ReloadConnectorsCommandName = "ReloadConnectors";
		public const string ExitCommandName = "Exit";

		/// <summary>
		/// Each command is created with its matching name constant, so renaming a constant changes
		/// which switch case handles that command.
		/// </summary>
		public static RoutedCommand EditCommand = new RoutedCommand(EditCommandName, typeof(MainWindow));
		public static RoutedCommand CloneCommand = new RoutedCommand(CloneCommandName, typeof(MainWindow));
		public static RoutedCommand RunCommand = new RoutedCommand(RunCommandName, typeof(MainWindow));
		public static RoutedCommand RunAndCloseCommand = new RoutedCommand(RunAndCloseCommandName, typeof(MainWindow));
		public static RoutedCommand PromptAndRunCommand = new RoutedCommand(PromptAndRunCommandName, typeof(MainWindow));
		public static RoutedCommand CancelCommand = new RoutedCommand(CancelCommandName, typeof(MainWindow));
		public static RoutedCommand OpenProjectCommand = new RoutedCommand(OpenProjectCommandName, typeof(MainWindow));
		public static RoutedCommand ManageTagsCommand = new RoutedCommand(ManageTagsCommandName, typeof(MainWindow));
		public static RoutedCommand PreferencesCommand = new RoutedCommand(PreferencesCommandName, typeof(MainWindow));
		public static RoutedCommand ReloadConnectorsCommand = new RoutedCommand(ReloadConnectorsCommandName, typeof(MainWindow));
		public static RoutedCommand ExitCommand = new RoutedCommand(ExitCommandName, typeof(MainWindow));

		#endregion

		#region Constructors

		public MainWindow()
			: base()
		{
			// InitializeComponent must run first, because FindResource and the list control below
			// only exist after the XAML is loaded.
			InitializeComponent();
			Title = WpfUtil.GetApplicationProductName();
			_cmnuJob = (ContextMenu)FindResource("cmnuJob");
			_cmnuTab = (ContextMenu)FindResource("cmnuTab");
			list.ItemContextMenu = _cmnuJob;
		}

		#endregion

		#region Overriden methods

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			try
			{
				// The license is read before the scheduler is created because StartScheduler
				// checks _isLicensed. ReadSettings runs while _space is still null, which is safe
				// only because the tag selection handler is hooked later.
				ReadSettings();
				ReadLicenseInformation();
				var storageConfigurationBase = new SpaceStorageConfiguration(Global.AppDataPath, Global.LogsPath, new System.IO.Abstractions.FileSystem());
				_space = new SpaceBase<JobBase>("Default", storageConfigurationBase, null);
				_space.SetSpaceSettings(new SpaceSettingBase(Global.DesktopConfiguration.DataConnectorRepositoryFileName));
				// The handlers are hooked before LoadTasks, so any notification raised while
				// loading already reaches them.
				_space.SpaceTasks.OnJobsCollectionChanged += space_OnJobsCollectionChanged;
				_space.SpaceTasks.OnJobPropertyChanged += space_OnJobPropertyChanged;
				// Execution is switched on only after the tasks are loaded.
				_space.SpaceTasks.LoadTasks();
				_space.CanExecuteTasks = true;
				// Init scheduler
				Global.Scheduler = new Scheduler<JobBase>();
				Global.Scheduler.AttachSpace(_space);
				Global.Scheduler.OnScheduledStart += scheduler_OnScheduledStart;
				// Register spaces
				Global.SpacesCollection = new LauncherSpacesCollection(new[] { _space });
				// Enable compression if enabled in preferences
				Morph.FSContracts.CompressionController.Instance.Enabled = Global.Configuration.SuperCompression;
				// Start scheduler if applicable
				StartScheduler();
				// Build jobs list
				FilterJobs();
				// Filter jobs when the tag selection changes
				ctlTags.SelectionChanged += ctlTags_SelectionChanged;
				// Update UI
				ShowStatus();
				// ctlTags.SelectionChanged is hooked only after the first FilterJobs. Tag
				// selections restored earlier by ctlTags.ReadSettings therefore cannot call
				// FilterJobs while _space is still null.
				ShowDataConnectorRepositoryError();
				// Initialize tray icon
				InitializeTrayIcon();
			}
			catch (Exception ex)
			{
				// Any failure during setup lands here and the window stays open. It may be half
				// initialized, for example with _space or the tray icon still null.
				Global.HandleException(ex, "initialize Main window");
			}
		}

		/// <summary>
		/// An ordinary close only hides the window to the tray. A close started by Exit asks for
		/// confirmation, then disposes the tray icon, saves settings unless this is an error
		/// shutdown, and stops the scheduler.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (!_isFullExit)
			{
				// hide window, but not exit
				e.Cancel = true;
				Hide();
			}
			else
			{
				// confirm exit
				if (MessageBoxHelper.YesNoMessageBox(
					"Shutting down TordaNix Launcher will cancel all running tasks (if any) and stop the task scheduler. No scheduled tasks will be executed. Do you want to continue?"))
				{
					if (_trayIcon != null)
						_trayIcon.Dispose();
					if (!Global.IsErrorShutdown)
						SaveSettings();
					Global.Scheduler.Stop();
				}
				else
				{
					// On "No" the flag is cleared and the close is cancelled, so the window stays
					// open and a later Exit can prompt again.
					_isFullExit = false;
					e.Cancel = true;
				}
			}
			base.OnClosing(e);
		}

		#endregion

		#region Event handlers

		void window_Loaded(object sender, RoutedEventArgs e)
		{
			// This runs on Loaded. Because the window may have no minimize button, ReadSettings
			// restores a saved Minimized state as Normal.
			WpfUtil.RemoveWindowMinimizeButton(this);
		}

		void window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The new window width is pushed to the tags column and to each open job tab.
			Resize(e.NewSize.Width);
			foreach (var tab in AllJobTabItems)
			{
				tab.Resize(e.NewSize.Width);
			}
		}

		/// <summary>
		/// Caps the tags column so the list keeps at least its minimum width. For example, width
		/// 800, splitter 3 and list minimum 300 give 800 - 3 - 300 - 20 = 477, and a wider tags
		/// column shrinks to 477. Math.Max stops a very narrow window from producing a negative
		/// limit.
		/// </summary>
		void Resize(double width)
		{
			if (width <= 0)
				return;
			var maxWidth = Math.Max(0, width - colSplitter.ActualWidth - colList.MinWidth - 20);
			colTags.MaxWidth = maxWidth;
			if (colTags.ActualWidth > maxWidth)
				colTags.Width = new GridLength(maxWidth);
		}

		#region tabControl

		void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selection can change while the window is still being built; ShowStatus is skipped
			// until the controls are loaded.
			if (IsLoaded)
				ShowStatus();
		}

		/// <summary>
		/// A right-click on the main tab first selects it. The tab menu then opens only if at least
		/// one of its close commands would be enabled.
		/// </summary>
		void tabMain_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (tabControl.SelectedItem != tabMain)
				tabControl.SelectedItem = tabMain;
			if (CanCloseAll || CanCloseAllButSelected || CanCloseSuccessful)
				_cmnuTab.IsOpen = true;
		}
		#endregion

		#region space
		private void space_OnJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Only Status changes are handled. Dispatcher.Invoke runs the refresh synchronously on the
		/// UI thread, because the event may be raised from another thread, such as a running job or
		/// the scheduler.
		/// </summary>
		private void space_OnJobPropertyChanged(object sender, JobPropertyChangedEventArgs<JobBase> e)
		{
			if (e.PropertyName == "Status")
			{
				Dispatcher.Invoke(
					() =>
						{
							SetAvailabilityOfControls();
							SetAvailabilityOfTabMenuCommands();
							UpdateJobItem(e.Job);
							UpdateTabItem(e.Job);
							ShowStatus();
							UpdateTrayIcon();

							// A job that starts without a tab, for example from the scheduler,
							// gets one that closes itself on success.
							if (e.Job.Status == JobStatus.Running)
								OpenTabForRunningJob(e.Job);

							// The tray warning is shown only while the window is hidden; a visible
							// window already shows the failure in the list and tabs.
							if (!IsVisible && e.Job.Status == JobStatus.Failed)
								NotifyError("Task " + e.Job.ProjectName.InDoubleQuotes() + " failed.");
						}
				    );
			}
		}
		#endregion

		#region scheduler
		private void scheduler_OnScheduledStart(object sender, ScheduledStartEventArgs<JobBase> e)
		{
			// Scheduled runs close their tab on success, never force the parameter prompt, and are
			// tagged with the Schedule trigger.
			Dispatcher.Invoke(
				() => RunJob(e.Job, true, false, Morph.Engine.JobTriggerType.Schedule)
			);
		}
		#endregion

		#endregion

		#region Methods

		#region controls
		void StartScheduler()
		{
			// Called at startup and after the license is reloaded. It starts the scheduler only
			// when the license grants the desktop scheduler and the scheduler is not already
			// running.
			if (_isLicensed && !Global.Scheduler.IsRunning)
				Global.Scheduler.Start();
		}

		private void SetAvailabilityOfControls()
		{
			// The job menu is looked up by its resource key and its items by name each time, so
			// the XAML names must stay in step with these strings.
			var menu = (ContextMenu)FindResource("cmnuJob");
			MenuItem mnuRun = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "mnuRun");
			MenuItem mnuCloseAndRun = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "mnuCloseAndRun");
			MenuItem mnuPromptAndRun = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "mnuPromptAndRun");
			MenuItem mnuCancel = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "mnuCancel");

			// The three Run items show only for a single selected job that is not running, and
			// Cancel takes their place while it runs. PromptAndRun is also disabled when the job
			// has no parameters.
			WpfUtil.SetVisibility(SelectedJob != null && !CanCancelJob, mnuRun, mnuCloseAndRun, mnuPromptAndRun);
			WpfUtil.SetVisibility(CanCancelJob, mnuCancel);
			WpfUtil.EnableControls(SelectedJob != null && !SelectedJob.Parameters.IsListNullOrEmpty(), mnuPromptAndRun);
		}
		#endregion

		#region common

		void Exit()
		{
			// The guard keeps a second Exit from re-entering Close while the confirmation is
			// pending. OnClosing clears the flag again if the user declines.
			if (!_isFullExit)
			{
				_isFullExit = true;
				Close();
			}
		}

		void Restore()
		{
			// Used by the tray icon and the controller. It is ignored once a full exit is under
			// way, so a closing window is not shown again.
			if (!_isFullExit)
			{
				WindowState = WindowState.Normal;
				Show();
				Activate();
			}
		}
		#endregion

		#region preferences

		void ShowPreferencesDialog()
		{
			LauncherController.IsModalDialogShown = true;
			// The tags panel layout is applied again only when the dialog is accepted. It is
			// hidden or re-shown at its last saved width, depending on the preference.
			if (PreferencesDialog.ShowPreferencesDialog())
			{

				if (Global.Configuration.HideTagsPanel)
					HideTagsPanel();
				else
					AutoShowTagsPanel(_savedTagsPanelWidth);
			}
			LauncherController.IsModalDialogShown = false;
		}

		public void ReloadServerLinks()
		{
			// A wait cursor covers the reload. Server links are always reread, but the data
			// connectors are reloaded only when the server repository is in use.
			Mouse.OverrideCursor = Cursors.Wait;
			Global.DesktopConfiguration.ReadServerLinks();
			if (Global.DesktopConfiguration.UseServerRepository)
				ReloadDataConnectors();
			Mouse.OverrideCursor = null;
		}
		#endregion

		#region commands

		void command_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// if event comes while designer mode, ignore
			if (!IsInitialized)
				return;
			// set command availability
			switch (((RoutedCommand)e.Command).Name)
			{
				case EditCommandName:
					e.CanExecute = CanEditJob;
					break;
				case CloneCommandName:
					e.CanExecute = CanCloneJob;
					break;
				case DeleteCommandName:
					e.CanExecute = CanDeleteJobs;
					break;
				case RunCommandName:
				case RunAndCloseCommandName:
					e.CanExecute = CanRunJob;
					break;
				case PromptAndRunCommandName:
					e.CanExecute = CanPromptAndRun;
					break;
				case CancelCommandName:
					e.CanExecute = CanCancelJob;
					break;
				case OpenProjectCommandName:
					e.CanExecute = CanOpenProject;
					break;
				// Commands with no case, such as New, Exit, ManageTags, Preferences and
				// ReloadConnectors, are always enabled.
				default:
					e.CanExecute = true;
					break;
			}
		}

		void command_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// carry out command
			switch (((RoutedCommand)e.Command).Name)
			{
				case NewCommandName:
					NewJob();
					break;
				case EditCommandName:
					EditJob();
					break;
				case CloneCommandName:
					CloneJob();
					break;
				case DeleteCommandName:
					DeleteJobs();
					break;
				case ExitCommandName:
					Exit();
					break;
				case RunCommandName:
					// The three run commands differ only in the flags: RunAndClose sets
					// closeOnSuccess, and PromptAndRun forces the parameter prompt.
					RunJob(SelectedJob, false, false, Morph.Engine.JobTriggerType.Manual);
					break;
				case RunAndCloseCommandName:
					RunJob(SelectedJob, true, false, Morph.Engine.JobTriggerType.Manual);
					break;
				case PromptAndRunCommandName:
					RunJob(SelectedJob, false, true, Morph.Engine.JobTriggerType.Manual);
					break;
				case CancelCommandName:
					CancelJob(SelectedJob);
					break;
				case OpenProjectCommandName:
					OpenProject(SelectedJob);
					break;
				case ManageTagsCommandName:
					ShowTagsDialog();
					break;
				case PreferencesCommandName:
					ShowPreferencesDialog();
					break;
				case ReloadConnectorsCommandName:
					ReloadDataConnectors();
					break;
			}
			// Executing a command can change the selection or a job's status. Requerying makes WPF
			// call command_CanExecute again right away rather than waiting for the next input
			// event.
			CommandManager.InvalidateRequerySuggested();
		}

		private void InitializeKeyboardShortcuts()
		{
			// Binds Alt+F4 to ExitCommand, so that key does a full exit through command_Executed
			// rather than the hide-to-tray close.
			ExitCommand.InputGestures.Add(
				new KeyGesture(Key.F4, ModifierKeys.Alt)
			);
		}

		#endregion

		#region tabs handling

		bool HasRunningJobs
		{
			// Counts running jobs among the open tabs only. Jobs running without a tab are not
			// seen here, and UpdateTrayIcon relies on this value.
			get { return TabsWithRunningJobs.Any(); }
		}

		List<JobTabItem> TabsWithRunningJobs
		{
			get
			{
				return AllJobTabItems.Where(
					tab => tab.Job.Status == JobStatus.Running)
					.ToList();
			}
		}

		JobTabItem SelectedJobTabItem
		{
			get { return tabControl.SelectedItem as JobTabItem; }
		}

		/// <summary>
		/// Main tab items are skipped because only JobTabItem instances are kept. Each call builds
		/// a new list, so it is safe to close tabs while looping over the result.
		/// </summary>
		List<JobTabItem> AllJobTabItems
		{
			get { return tabControl.Items.OfType<JobTabItem>().ToList(); }
		}

		List<JobTabItem> SuccessfulJobTabItems
		{
			get
			{
				// "Successful" here means any status other than Running or Failed, such as a
				// finished or cancelled job, as long as the tab is not waiting for parameter
				// input.
				return AllJobTabItems.Where(
					tab => tab.Job.Status != JobStatus.Running &&
					tab.Job.Status != JobStatus.Failed &&
					!tab.IsPromptingParameters)
					.ToList();
			}
		}

		JobTabItem FindJobTabItem(JobBase job)
		{
			// SingleOrDefault throws if two tabs share a job. AddTabItem is only called after
			// FindJobTabItem returns null, which keeps it to one tab per job.
			return tabControl.Items
				.OfType<JobTabItem>()
				.SingleOrDefault(tab => tab.Job == job);
		}

		void OpenTabForRunningJob(JobBase job)
		{
			if (job.Status != JobStatus.Running)
				return;
			if (FindJobTabItem(job) == null)
				AddTabItem(job).CloseOnSuccess = true;
		}

		/// <summary>
		/// The three tab events are wired here and must be unhooked again in CloseTabItem, or a
		/// closed tab would keep calling back into the window.
		/// </summary>
		JobTabItem AddTabItem(JobBase job)
		{
			var tab = new JobTabItem(job);
			tab.HeaderContextMenu = _cmnuTab;
			tab.CloseRequest += tab_CloseRequest;
			tab.UpdateStatusRequest += tab_UpdateStatusRequest;
			tab.NotificationRequest += tab_NotificationRequest;
			tabControl.Items.Add(tab);
			return tab;
		}

		void UpdateTabItem(JobBase job)
		{
			var tab = FindJobTabItem(job);
			if (tab != null)
				tab.HandleJobStatusChange();
		}

		void CloseTabItem(JobTabItem tab)
		{
			tab.CloseRequest -= tab_CloseRequest;
			tab.UpdateStatusRequest -= tab_UpdateStatusRequest;
			tab.NotificationRequest -= tab_NotificationRequest;
			tabControl.Items.Remove(tab);
			// The list row is refreshed after the tab is gone, so it no longer reports an open
			// tab.
			UpdateJobItem(tab.Job);
		}

		void tab_CloseRequest(object sender, EventArgs e)
		{
			CloseTabItem((JobTabItem)sender);
		}

		void tab_UpdateStatusRequest(object sender, EventArgs e)
		{
			ShowStatus();
		}

		void tab_NotificationRequest(object sender, StringEventArgs e)
		{
			NotifyStatus(e.Value);
		}
		#endregion

		#region jobs
		void FilterJobs()
		{
			// must disable this event or else the ListView handles it
			// by doing a 2nd refresh of all the items
			list.ItemsGenerated -= list_ItemsGenerated;

			List<JobBase> jobs = null;
			if (!ctlTags.HasSelectedTags)
			{
				// With no tag selected every job is shown; otherwise only jobs matching the
				// selection are. The rows are then refreshed by hand because the generation event
				// is switched off.
				jobs = _space.SpaceTasks.Items.ToList();
			}
			else
			{
				jobs = _space.SpaceTasks.Items.Where(obj => ctlTags.MatchesSelection(obj)).ToList();
			}
			list.Items.Clear();
			foreach (var job in jobs)
				list.Items.Add(job);
			UpdateJobItems();
			// Tag counts are recomputed from the jobs now shown in the list.
			ctlTags.Update(list.Jobs);

			list.ItemsGenerated += list_ItemsGenerated;
		}

		void AddJobItem(JobBase job)
		{
			// A new job outside the current tag filter is not added to list.Items here; the tag
			// selection is cleared instead. The selection and scroll lines that follow expect the
			// job to be in the list by then.
			if (!ctlTags.MatchesSelection(job))
			{
				ctlTags.UnselectAll();
			}
			else
			{
				list.Items.Add(job);
				ctlTags.Update(list.Jobs);
			}
			list.SelectedItem = job;
			list.ScrollIntoView(job);
			WpfUtil.FocusListViewItem(list, job);
			UpdateJobItem(job);
			ShowStatus();
		}

		void UpdateJobItems()
		{
			foreach (JobBase job in list.Items)
				UpdateJobItem(job);
		}

		void UpdateJobItem(JobBase job)
		{
			// The second argument tells the row whether the job has an open tab.
			list.UpdateJobItem(job, FindJobTabItem(job) != null);
		}

		void list_ItemsGenerated(object sender, EventArgs e)
		{
			UpdateJobItems();
		}

		void list_ButtonClick(object sender, ObjectEventArgs e)
		{
			// The row button works as a toggle: it cancels a running job and otherwise starts it.
			// Holding Ctrl marks the run to close its tab on success.
			var job = (JobBase)e.Object;
			if (job.Status == JobStatus.Running)
			{
				CancelJob(job);
			}
			else
			{
				var closeOnSuccess = Keyboard.Modifiers == ModifierKeys.Control;
				RunJob(job, closeOnSuccess, false, Morph.Engine.JobTriggerType.Manual);
			}
		}

		void list_StatusLinkClick(object sender, ObjectEventArgs e)
		{
			var job = (JobBase)e.Object;
			// The status link jumps to the job's tab if one is open and does nothing otherwise.
			var tab = FindJobTabItem(job);
			if (tab != null)
				tabControl.SelectedItem = tab;
		}

		void list_ItemDoubleClick(object sender, ObjectEventArgs e)
		{
			EditJob();
		}

		void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetAvailabilityOfControls();
		}

		void list_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Marking the key handled keeps Enter from reaching the list's default handling
				// after the edit dialog opens.
				e.Handled = true;
				EditJob();
			}
		}

		void list_NewJobRequest(object sender, StringEventArgs e)
		{
			NewJob(e.Value);
		}

		JobBase SelectedJob
		{
			get
			{
				// Returns null unless exactly one job is selected. With two rows selected, for
				// example, every Run and Cancel check fails.
				if (list.SelectedItems.Count != 1)
					return null;
				return (JobBase)list.SelectedItem;
			}
		}

		bool CanEditJob
		{
			get { return list.SelectedItems.Count == 1; }
		}

		bool CanCloneJob
		{
			get { return list.SelectedItems.Count == 1; }
		}

		bool CanDeleteJobs
		{
			get { return list.SelectedItems.Count > 0; }
		}

		bool CanRunJob
		{
			get
			{
				if (SelectedJob == null)
					return false;
				// Running and Disabled jobs cannot be started; every other status can.
				return !(SelectedJob.Status == JobStatus.Running ||
					SelectedJob.Status == JobStatus.Disabled);
			}
		}

		bool CanPromptAndRun
		{
			get
			{
				if (!CanRunJob)
					return false;
				// Prompting only makes sense when the job has parameters to ask for.
				return !SelectedJob.Parameters.IsListNullOrEmpty();
			}
		}

		bool CanCancelJob
		{
			get
			{
				if (SelectedJob == null)
					return false;
				return SelectedJob.Status == JobStatus.Running;
			}
		}

		bool CanOpenProject
		{
			get { return list.SelectedItems.Count == 1; }
		}

		public void NewJob(string projectPath = "")
		{
			var job = _space.SpaceTasks.BuildEmptyJob();
			// An empty path opens a file picker. If the picker is cancelled the path stays empty
			// and nothing is created.
			if (string.IsNullOrEmpty(projectPath))
				projectPath = FileDialogHelper.ShowOpenFileDialog("Open", ".morph", "TordaNix projects (*.morph)|*.morph", null, true, this);
			if (!string.IsNullOrEmpty(projectPath))
			{
				job.ProjectPath = projectPath;
				if (ctlTags.HasSelectedTags)
					job.Tags = new Morph.CSContracts.StringCollection(ctlTags.SelectedTags) { ElementName = "Tag" };
				LauncherController.IsModalDialogShown = true;
				if (JobDialog.ShowJobDialog(job))
				{
					// The job is added to the space only after the dialog is accepted; a cancelled
					// dialog discards it.
					_space.SpaceTasks.AddNewJob(job);
					AddJobItem(job);
				}
				LauncherController.IsModalDialogShown = false;
			}
		}

		/// <summary>
		/// Adds new job to scheduler for the project by its project path
		/// Focuses Main window and shows the Project Scheduling dialog
		/// </summary>
		public void NewJobFromController(string projectPath)
		{
			// The modal flag is raised before Restore, so the window comes to the front already
			// marked as showing a dialog.
			LauncherController.IsModalDialogShown = true;
			Restore();
			JobBase job = _space.SpaceTasks.BuildEmptyJob();
			job.ProjectPath = projectPath;
			if (ctlTags.HasSelectedTags)
				job.Tags = new Morph.CSContracts.StringCollection(ctlTags.SelectedTags) { ElementName = "Tag" };
			if (JobDialog.ShowJobDialog(job))
			{
				_space.SpaceTasks.AddNewJob(job);
				AddJobItem(job);
				// The confirmation with the next run time appears only when the dialog set a real
				// schedule.
				if (!(job.Schedule is NoSchedule))
					MessageBoxHelper.InformationMessageBox(
						$"The project has been successfully scheduled. Next run is on {job.ScheduledTime}");
			}
			LauncherController.IsModalDialogShown = false;
		}

		void EditJob()
		{
			if (!CanEditJob)
				return;
			var job = (JobBase)list.SelectedItem;
			LauncherController.IsModalDialogShown = true;
			// The dialog edits the selected job in place, and UpdateJob then stores the change in
			// the space.
			if (JobDialog.ShowJobDialog(job))
			{
				_space.SpaceTasks.UpdateJob(job);
				// If the edited tags no longer match the filter, the filter is cleared and the job
				// is selected again. Otherwise only its row and the tag counts are refreshed.
				if (!ctlTags.MatchesSelection(job))
				{
					ctlTags.UnselectAll();
					list.SelectedItem = job;
					list.ScrollIntoView(job);
					WpfUtil.FocusListViewItem(list, job);
				}
				else
				{
					list.RefreshItem(job);
					ctlTags.Update(list.Jobs);
				}
				UpdateJobItem(job);
			}
			LauncherController.IsModalDialogShown = false;
		}

		void CloneJob()
		{
			if (!CanCloneJob)
				return;
			var job = (JobBase)list.SelectedItem;
			var newJob = _space.SpaceTasks.BuildEmptyJob();
			// Schedule, Parameters and Tags are cloned so the two jobs do not share them. The
			// other fields are plain assignments.
			newJob.Schedule = job.Schedule.Clone();
			newJob.Parameters = job.Parameters.Clone();
			newJob.PromptParameters = job.PromptParameters;
			newJob.ProjectPath = job.ProjectPath;
			newJob.Note = job.Note;
			newJob.ShowResultTable = job.ShowResultTable;
			newJob.ResultTableName = job.ResultTableName;
			newJob.CloseOnSuccess = job.CloseOnSuccess;
			newJob.Tags = job.Tags.Clone();
			// The enabled or disabled state is copied through Enable and Disable rather than by
			// setting a status value.
			if (job.IsDisabled)
				newJob.Disable();
			else
				newJob.Enable();
			_space.SpaceTasks.AddNewJob(newJob);
			AddJobItem(newJob);
		}

		void DeleteJobs()
		{
			if (!CanDeleteJobs)
				return;
			// The prompt wording depends on the count. One job is named in quotes; three selected
			// jobs give "3 tasks will be removed. Continue?".
			if (!MessageBoxHelper.YesNoMessageBox(
				list.SelectedItems.Count == 1 ?
				"The " + ((JobBase)list.SelectedItem).ProjectName.InDoubleQuotes() + " task will be removed. Continue?" :
				string.Format("{0} tasks will be removed. Continue?", list.SelectedItems.Count)))
			{
				return;
			}
			// ToList takes a snapshot, because removing rows from list.Items also changes
			// SelectedItems during the loop.
			foreach (var job in list.SelectedItems.Cast<JobBase>().ToList())
			{
				_space.SpaceTasks.RemoveJob(job);
				list.Items.Remove(job);
			}
			ctlTags.Update(list.Jobs);
		}

		/// <summary>
		/// Returns quietly for disabled or already running jobs. An existing tab is reused after
		/// PrepareJob; otherwise a new tab is added.
		/// </summary>
		void RunJob(JobBase job, bool closeOnSuccess, bool overridePromptParameters, Morph.Engine.JobTriggerType jobTriggerType)
		{
			if (job.Status == JobStatus.Disabled)
				return;
			if (job.Status != JobStatus.Running)
			{
				// Get existing tab
				var tab = FindJobTabItem(job);
				// If no tab, create one
				if (tab == null) tab = AddTabItem(job); else tab.PrepareJob();
				// If requested, set closes on success
				if (closeOnSuccess) tab.CloseOnSuccess = true;
				// If job requires parameters, focus the tab
				if ((job.PromptParameters | overridePromptParameters) && !job.Parameters.IsListNullOrEmpty())
					tabControl.SelectedItem = tab;
				// Run the job or prompt for parameters
				tab.RunJobOrPrompt(overridePromptParameters);
			}
		}

		void CancelJob(JobBase job)
		{
			if (job.Status == JobStatus.Running)
			{
				// A job that is not running is left untouched.
				job.Cancel();
			}
		}

		void OpenProject(JobBase job)
		{
			// Opens the job's project file in the desktop app.
			Global.OpenFileInDesktopApp(job.ProjectPath, null);
		}

		void ctlTags_SelectionChanged(object sender, EventArgs e)
		{
			FilterJobs();
		}
		#endregion

		#region tags
		void HideTagsPanel()
		{
			// The current width is saved first so AutoShowTagsPanel can restore it. The tag
			// selection is then cleared so a hidden filter cannot keep jobs out of the list.
			_savedTagsPanelWidth = colTags.Width;
			WpfUtil.SetVisibility(false, splitter, ctlTags);
			colTags.MinWidth = 0;
			colTags.Width = new GridLength(0);
			colSplitter.Width = new GridLength(0);
			if (ctlTags.HasSelectedTags)
				ctlTags.UnselectAll();
		}

		void AutoShowTagsPanel(GridLength? width)
		{
			// With no tags configured the panel is hidden rather than shown empty.
			if (Global.Configuration.Tags.IsListNullOrEmpty())
			{
				HideTagsPanel();
				return;
			}
			WpfUtil.SetVisibility(true, splitter, ctlTags);
			colTags.MinWidth = 200;
			// Falls back to 200 when no saved width exists; the column also has a minimum of 200
			// while visible.
			colTags.Width = width.HasValue ? width.Value : new GridLength(200);
			colSplitter.Width = new GridLength(3);
			_savedTagsPanelWidth = colTags.Width;
		}

		public bool ShowTagsDialog(Window owner = null)
		{
			LauncherController.IsModalDialogShown = true;
			// The dialog edits a clone, so a cancelled dialog leaves the configuration unchanged.
			var tags = Global.Configuration.Tags.Clone();
			var res = TagsDialog.ShowTagsDialog(tags, owner ?? this);
			if (res)
			{
				// Only on accept: the tags are stored and saved, the panel is re-shown unless the
				// user hid it, and the tag control and job filter are rebuilt.
				Global.Configuration.Tags = tags;
				Global.SaveConfiguration();
				if (!Global.Configuration.HideTagsPanel)
					AutoShowTagsPanel(_savedTagsPanelWidth);
				ctlTags.Initialize();
				ctlTags.Update(list.Jobs);
				FilterJobs();
			}
			LauncherController.IsModalDialogShown = false;
			return res;
		}
		#endregion

		#region tab menu
		void SetAvailabilityOfTabMenuCommands()
		{
			var mnuClose = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuTab, "mnuClose");
			var mnuCloseAll = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuTab, "mnuCloseAll");
			var mnuCloseAllButSelected = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuTab, "mnuCloseAllButSelected");
			var mnuCloseSuccessful = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuTab, "mnuCloseSuccessful");
			// Close and Close All But Selected are hidden unless a job tab is selected. The other
			// items are only enabled or disabled.
			WpfUtil.SetVisibility(SelectedJobTabItem != null, mnuClose, mnuCloseAllButSelected);
			WpfUtil.EnableControls(CanCloseAll, mnuCloseAll);
			WpfUtil.EnableControls(CanCloseAllButSelected, mnuCloseAllButSelected);
			WpfUtil.EnableControls(CanCloseSuccessful, mnuCloseSuccessful);
		}

		bool CanCloseAll
		{
			get { return !AllJobTabItems.IsListNullOrEmpty(); }
		}

		bool CanCloseAllButSelected
		{
			get
			{
				// Needs a selected job tab plus at least one other job tab to close.
				return SelectedJobTabItem != null && !AllJobTabItems.IsListNullOrEmpty() && AllJobTabItems.Count > 1;
			}
		}

		bool CanCloseSuccessful
		{
			get { return !SuccessfulJobTabItems.IsListNullOrEmpty(); }
		}

		void cmnuTab_Opened(object sender, RoutedEventArgs e)
		{
			SetAvailabilityOfTabMenuCommands();
		}

		void mnuClose_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedJobTabItem != null)
				SelectedJobTabItem.Close();
		}

		void mnuCloseAll_Click(object sender, RoutedEventArgs e)
		{
			if (!CanCloseAll)
				return;
			// The user is asked once if any tab still has a running job. Declining leaves every
			// tab open.
			if (HasRunningJobs)
			{
				if (!MessageBoxHelper.YesNoMessageBox("There are tasks that are still running. Do you want to cancel them?"))
					return;
			}
			foreach (var tab in AllJobTabItems)
				tab.Close();
		}

		void mnuCloseAllButSelected_Click(object sender, RoutedEventArgs e)
		{
			if (!CanCloseAllButSelected)
				return;
			var runningJobTabItems = TabsWithRunningJobs;
			if (runningJobTabItems.Any())
			{
				// No prompt appears when the only running job is the selected tab that stays open.
				// For example, with A selected and running and B finished, B closes without
				// asking.
				if (!(runningJobTabItems.Count == 1 && runningJobTabItems[0] == SelectedJobTabItem))
				{
					if (!MessageBoxHelper.YesNoMessageBox("There are tasks that are still running. Do you want to cancel them?"))
						return;
				}
			}
			foreach (var tab in AllJobTabItems.Except(new[] { SelectedJobTabItem }))
				tab.Close();
		}

		void mnuCloseSuccessful_Click(object sender, RoutedEventArgs e)
		{
			if (!CanCloseSuccessful)
				return;
			// Only finished, non-failed tabs close; running, failed and prompting tabs stay.
			foreach (var tab in SuccessfulJobTabItems)
				tab.Close();
		}
		#endregion

		#region common

		void ShowStatus()
		{
			// A selected job tab shows that job's project, elapsed time and results. The main tab
			// shows totals for the space and the repository status.
			if (tabControl.SelectedItem is JobTabItem)
			{
				WpfUtil.SetVisibility(false, sbiRepository, sepAfterInfo);
				WpfUtil.SetVisibility(true, sbiElapsed, sbiResults);
				WpfUtil.SetVisibility(false, sbiRunning, sbiFailed);
				var tab = (JobTabItem)tabControl.SelectedItem;
				var job = tab.Job;
				tbInfo.Text = "Project: " + job.ProjectPath;
				var elapsedTime = tab.ElapsedTime;
				var hasElapsedTime = !string.IsNullOrEmpty(elapsedTime);
				WpfUtil.SetVisibility(hasElapsedTime, sbiElapsed);
				if (hasElapsedTime)
					tbElapsed.Text = "Elapsed: " + elapsedTime;
				var hasDataset = tab.HasDataset;
				var hasErrors = tab.HasErrors;
				WpfUtil.SetVisibility(hasDataset || hasErrors, pnlResults);
				if (hasDataset)
				{
					imgResults.Source = ResourceHelper.GetImageSource("StatusBar/Output");
					// N0 adds group separators. 12 columns and 1500 rows display as "12×1,500".
					tbResults.Text = tab.ColumnCount.ToString("N0") + "×" + tab.RowCount.ToString("N0");
					tbResults.ToolTip = tab.ColumnCount.QuantityString("column") + " " + tab.RowCount.QuantityString("row");
				}
				else if (hasErrors)
				{
					imgResults.Source = ResourceHelper.GetImageSource("Warning");
					tbResults.Text = tab.ErrorCount.QuantityString("error");
					tbResults.ToolTip = tbResults.Text;
				}
				imgResults.ToolTip = tbResults.ToolTip;
			}
			else
			{
				// Hide elapsed/result info...
				WpfUtil.SetVisibility(false, sbiElapsed, sbiResults);
				// ... and show other item
				WpfUtil.SetVisibility(true, sbiRunning, sbiFailed, sbiRepository, sepAfterInfo);
				// These totals count every job in the space, not only the rows the tag filter
				// shows.
				tbInfo.Text = $"Tasks: {_space.SpaceTasks.Items.Count}";
				var numRunning = _space.SpaceTasks.Items.Count(obj => obj.Status == JobStatus.Running);
				var numFailed = _space.SpaceTasks.Items.Count(obj => obj.Status == JobStatus.Failed);
				tbRunning.Text = $"Running: {numRunning}";
				tbFailed.Text = $"Failed: {numFailed}";
				WpfUtil.SetVisibility(numRunning > 0, pnlRunning);
				WpfUtil.SetVisibility(numFailed > 0, pnlFailed);
				// Show server or default repository info
				ShowDataConnectorRepositoryStatus();
			}
		}

		/// <summary>
		/// The local variable tab holds the tooltip text. It gets the full repository file path,
		/// then the load time on a new line, and the tooltip is removed when it stays empty.
		/// </summary>
		void ShowDataConnectorRepositoryStatus()
		{
			tbRepository.Text = string.Empty;
			string tab = string.Empty;
			// With the default server link, a server repository shows the link description and a
			// file repository shows its file name. Without the default link, the current server
			// link is always described.
			if (Global.Configuration.UseDefaultServerLink)
			{
				if (Global.DesktopConfiguration.UseServerRepository)
				{
					tbRepository.Text = ServerLinkManager.ServerLink == null ? "Not configured" : ServerLinkManager.ServerLink.Description;
				}
				else if (!string.IsNullOrEmpty(Global.DesktopConfiguration.DataConnectorRepositoryFileName))
				{
					tbRepository.Text = System.IO.Path.GetFileName(Global.DesktopConfiguration.DataConnectorRepositoryFileName) ?? "";
					tab = Global.DesktopConfiguration.DataConnectorRepositoryFileName;
				}
				else
				{
					tbRepository.Text = "Not configured";
				}
			}
			else
			{
				tbRepository.Text = ServerLinkManager.ServerLink == null ? "Not configured" : ServerLinkManager.ServerLink.Description;
			}
			if (DataConnectorRepositoryManager.DateTimeLoaded != null)
			{
				tab = tab.AppendIfNotEmpty("\r\n");
				tab = tab + ("Loaded on " + DataConnectorRepositoryManager.DateTimeLoaded);
			}
			WpfUtil.SetToolTip(string.IsNullOrEmpty(tab) ? null : "Current repository: " + tab, imgRepository, tbRepository);
		}

		void ShowDataConnectorRepositoryError()
		{
			// The label appears only while the repository manager holds an exception and shows its
			// flattened message.
			WpfUtil.SetVisibility(DataConnectorRepositoryManager.Exception != null, lblRepositoryError);
			if (DataConnectorRepositoryManager.Exception != null)
				lblRepositoryError.Text = HelperUtil.FlattenException(DataConnectorRepositoryManager.Exception).Message;
		}

		public void ReloadDataConnectors()
		{
			Mouse.OverrideCursor = Cursors.Wait;
			// Settings are reread before the manager is initialized so it loads the current
			// repository. The status and error label are then redrawn.
			Global.DesktopConfiguration.ReadRepositorySettings();
			DataConnectorRepositoryManager.Initialize();
			ShowStatus();
			ShowDataConnectorRepositoryError();
			Mouse.OverrideCursor = null;
		}

		public void ReadLicenseInformation()
		{
			var licenseResult = Morph.Engine.Licensing.LicenseContextStorage.UpdateLicenseContext(LicensingUtil.GetDesktopLicenseContext(Global.DesktopConfiguration.LicenseKeyFilePath));
			// An error result marks the app unlicensed and reports the reason. A license result
			// enables the scheduler only if it includes the DesktopScheduler feature. Any other
			// result leaves _isLicensed as it was.
			if (licenseResult is Morph.Engine.Licensing.LicenseResultForClients.Error)
			{
				_isLicensed = false;
				var error = (Morph.Engine.Licensing.LicenseResultForClients.Error)licenseResult;
				MessageBoxHelper.ErrorMessageBox("Unable to read license information:\r\n" + Morph.Engine.Licensing.LicensingHelpers.GetErrorMessage(error.Item));
			}
			else
			{
				if (licenseResult is Morph.Engine.Licensing.LicenseResultForClients.License ok)
					_isLicensed = ok.Item.LicenseFeatures.DesktopScheduler;
			}
			WpfUtil.SetVisibility(!_isLicensed, lblLicenseWarning);
		}

		public void ReloadLicenseInformation()
		{
			Global.DesktopConfiguration.ReadLicenseSettings();
			// The read goes through the dispatcher because it shows a message box and touches
			// controls, and the caller may be on another thread.
			this.Dispatcher.Invoke(() => ReadLicenseInformation());
			StartScheduler();
		}

		#endregion

		#region settings

		void ReadSettings()
		{
			WindowState ws = Global.Configuration.MainWindowState;
			// minimized state is restored as normal because there may be no minimize button
			if (ws == WindowState.Minimized)
				ws = WindowState.Normal;
			// Location and size are restored only for a Normal window, since a maximized window
			// ignores them.
			WindowState = ws;
			if (WindowState == WindowState.Normal)
				Configuration.ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.MainWindowLocationAndSize);
			Configuration.ListViewConfigurationUtil.ReadListViewColumnWidths(list, Global.Configuration.JobListColumnWidths);
			// The panel width is restored from its stored string form when the panel is not
			// hidden.
			if (Global.Configuration.HideTagsPanel)
				HideTagsPanel();
			else
				AutoShowTagsPanel(Configuration.ConfigurationUtil.GridLengthFromString(Global.Configuration.TagsPanelWidth));
			ctlTags.ReadSettings();
		}

		void SaveSettings()
		{
			Global.Configuration.MainWindowState = WindowState;
			// Location and size are saved only for a Normal window, so a maximized window does not
			// overwrite the stored normal bounds.
			if (WindowState == WindowState.Normal)
				Configuration.ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.MainWindowLocationAndSize);
			Configuration.ListViewConfigurationUtil.SaveListViewColumnWidths(list, Global.Configuration.JobListColumnWidths);
			// The tags width is saved only while the panel is visible. A hidden panel's width of 0
			// therefore never replaces the stored value.
			if (!Global.Configuration.HideTagsPanel)
				Global.Configuration.TagsPanelWidth = Configuration.ConfigurationUtil.GridLengthToString(colTags.Width);
			ctlTags.SaveSettings();
		}

		#endregion

		#region tray icon

		void InitializeTrayIcon()
		{
			// The tray icon receives Restore and the availability check as callbacks. The Exit
			// item is keyed by ExitCommandName, the same name SetAvaiabilityOfTrayIconCommands
			// uses to enable it.
			_trayIcon = new TrayIcon(ResourceHelper.GetDrawingIcon(StrIcon), WpfUtil.GetApplicationProductName(),
				Restore, SetAvaiabilityOfTrayIconCommands);
			_trayIcon.AddMenu("Restore", Restore);
			_trayIcon.AddMenuSeparator();
			_trayIcon.AddMenu(ExitCommandName, Exit);
		}

		void UpdateTrayIcon()
		{
			if (_trayIcon != null)
			{
				// The running icon shows while any open tab has a running job.
				var iconName = HasRunningJobs ? StrRunningIcon : StrIcon;
				_trayIcon.SetIcon(ResourceHelper.GetDrawingIcon(iconName));
			}
		}

		/// <summary>
		/// The tray calls do nothing until InitializeTrayIcon has run and after a failed startup.
		/// </summary>
		void NotifyStatus(string msg)
		{
			if (_trayIcon != null)
				_trayIcon.ShowInformation(msg, WpfUtil.GetApplicationProductName());
		}

		void NotifyError(string msg)
		{
			if (_trayIcon != null)
				_trayIcon.ShowWarning(msg, WpfUtil.GetApplicationProductName());
		}

		/// <summary>
		/// Exit from the tray is disabled while a message box, file dialog or progress operation is
		/// active.
		/// </summary>
		void SetAvaiabilityOfTrayIconCommands()
		{
			if (_trayIcon != null)
				_trayIcon.EnableMenuItem(ExitCommandName, !MessageBoxHelper.IsMessageBoxShown &&
					!FileDialogHelper.IsFileDialogShown && !Progress.ProgressManager.IsInProgress);
		}

		/// <summary>
		/// Resource names passed to ResourceHelper.GetDrawingIcon.
		/// </summary>
		const string StrRunningIcon = "Running";
		const string StrIcon = "Icon";
		#endregion

		#endregion

		#region Private fields
		/// <summary>
		/// Null until the panel is first hidden or shown; AutoShowTagsPanel then falls back to 200.
		/// </summary>
		Nullable<GridLength> _savedTagsPanelWidth;
		/// <summary>
		/// Stays false until ReadLicenseInformation finds a license with the DesktopScheduler
		/// feature.
		/// </summary>
		bool _isLicensed;
		/// <summary>
		/// Null until InitializeTrayIcon runs, so each tray helper checks it first.
		/// </summary>
		TrayIcon _trayIcon;
		#endregion
	}
}
