/*
 * Main window of a WPF project editor. It owns the current Project and sends every routed command
 * through one CanExecute handler and one Executed handler, both of which switch on the command's
 * Name string. Opening, saving and loading projects all pass through ConfirmSaveChanges,
 * LoadProjectFile and OnProjectLoaded, which reset the workspace and redraw the title, button
 * state and status bar. Tab switching, editor expansion and the filter check boxes detach their
 * own event handlers around programmatic changes, so those changes do not re-enter the handlers.
 * RefreshStatusBar runs after most operations and rebuilds the bar from one of two sources, chosen
 * by whether workspaceController.kxt() is true.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Thumbnails;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace App
{
	internal sealed partial class ProjectWindow : Window, kv
	{
		// PRIVATE FIELDS

		private static readonly string NewProjectCommandName = ComponentUris.anh(-495876891);
		/// <summary>
		/// These resolved names are compared as strings with the executing command's Name in
		/// OnCanExecuteCommand and OnExecuteCommand. Any RoutedCommand whose Name equals one of
		/// them is handled as new, open, save or save-as.
		/// </summary>
		private static readonly string OpenProjectCommandName = ComponentUris.anh(-495963919);
		private static readonly string SaveProjectCommandName = ComponentUris.anh(-495876915);
		private static readonly string SaveProjectAsCommandName = ComponentUris.anh(-495876874);

		/// <summary>
		/// Last tab that OnTabSelectionChanged accepted. It is assigned at the end of that handler
		/// and restored when obx returns false on entering the editor or calculation tab.
		/// </summary>
		private TabItem previousTab;
		/// <summary>
		/// Backing field for CurrentProject. It is written only by SetCurrentProject, so the
		/// navigator is told about every new project.
		/// </summary>
		private Project project;
		/// <summary>
		/// ShowBusyIndicator sets this false before its 500 ms wait, and HideBusyIndicator sets it
		/// true. If Hide runs during the wait, the bar is never shown.
		/// </summary>
		private bool busyIndicatorHidden;
		/// <summary>
		/// While true, OnPreviewKeyDown marks every key as handled. LockInput also clears
		/// IsHitTestVisible, so neither keyboard nor mouse input reaches the window's content.
		/// </summary>
		private bool inputLocked;
		/// <summary>
		/// Mirrors the row layout chosen by ExpandEditor and CollapseEditor. Both return early when
		/// it already matches, so row heights change only on a real transition.
		/// </summary>
		private bool editorExpanded;
		/// <summary>
		/// One ToolTip instance is shared by every control wired in InitializeToolTips.
		/// OnToolTipOpening rewrites its Content just before it opens, for whichever control raised
		/// the event.
		/// </summary>
		private ToolTip commandToolTip = new ToolTip();

		// METHODS

		public ProjectWindow()
		{
			// Must run first: the named XAML elements used below, such as workspaceController and
			// the tab items, exist only after InitializeComponent.
			this.InitializeComponent();
			this.Icon = ModuleContext.emr();
			qf.hfh(false, null);
			this.InitializeAboutInfo();
			// The same workspace controller instance is handed to several helpers, to the command
			// object, to the navigator and back to this window. All later calls share it.
			gr.dei(this.workspaceController);
			si.ifj(this.workspaceController);
			pc.gxh(this.workspaceController);
			this.GetCommands().obe(this.workspaceController);
			this.workspaceController.kqk(this);
			this.GetNavigator().xpz(this.workspaceController);
			this.GetNavigator().xpx(this);
			// Shortcuts go onto the static RoutedCommand objects. The Delete key is not added
			// here: UpdateCommandState moves it between two commands at run time.
			this.RegisterInputGestures();
			// Restores state and bounds before the window is shown, so the first layout already
			// uses the saved placement.
			this.RestoreWindowPlacement();
			this.InitializeRecentFiles();
			// RefreshStatusBar is passed to pp.hcg as a callback, so code outside this window can
			// trigger a status bar redraw.
			pp.hcg(new Action(this.RefreshStatusBar));
			// Both module events and the mp event lead to RefreshSpaceInfo, keeping the space name
			// and its tool tip current when either source changes.
			ModuleEvents.fji(new EventHandler(this.OnSpaceChanged));
			ModuleEvents.fjk(new EventHandler((sender, args) => this.RefreshSpaceInfo()));
			mp.fvd(new EventHandler(this.OnWorkspaceChanged));
			// Runs last. When the first-run screen has not been completed, it hides the main tabs,
			// workspace and status bar that the steps above set up.
			this.ShowStartupScreenIfNeeded();
		}

		/// <summary>
		/// Each command's Name is resolved once, at type initialization, through ComponentUris.anh.
		/// The handlers compare Names rather than object references, so two commands with equal
		/// names would be treated as one.
		/// </summary>
		public static RoutedCommand RunCommand =
			new RoutedCommand(ComponentUris.anh(-495876114), typeof(ProjectWindow));
		public static RoutedCommand RefreshCommand =
			new RoutedCommand(ComponentUris.anh(-495876580), typeof(ProjectWindow));
		public static RoutedCommand RecalculateCommand =
			new RoutedCommand(ComponentUris.anh(-495876602), typeof(ProjectWindow));
		public static RoutedCommand StopCommand =
			new RoutedCommand(ComponentUris.anh(-495876554), typeof(ProjectWindow));
		/// <summary>
		/// Bound to F6. Executing it opens ParametersDialog.ShowParametersDialog.
		/// </summary>
		public static RoutedCommand NextStepCommand =
			new RoutedCommand(ComponentUris.anh(-495876570), typeof(ProjectWindow));
		/// <summary>
		/// Enabled by CanUploadModel. Executing it runs GenerateDocumentation; the AutoRun flag is
		/// toggled by RunCommand.
		/// </summary>
		public static RoutedCommand ToggleAutoRunCommand =
			new RoutedCommand(ComponentUris.anh(-495876515), typeof(ProjectWindow));
		/// <summary>
		/// Enabled by CanUploadModel, and executing it runs UploadModel, which first demands a
		/// saved, unchanged project file.
		/// </summary>
		public static RoutedCommand ImportCommand =
			new RoutedCommand(ComponentUris.anh(-495876495), typeof(ProjectWindow));
		/// <summary>
		/// Enabled by CanExportProject. Executing it runs ShowProjectFile.
		/// </summary>
		public static RoutedCommand ExportCommand =
			new RoutedCommand(ComponentUris.anh(-495876505), typeof(ProjectWindow));
		/// <summary>
		/// Executing this command runs RefreshThumbnail.
		/// </summary>
		public static RoutedCommand PrintCommand =
			new RoutedCommand(ComponentUris.anh(-495876460), typeof(ProjectWindow));
		public static RoutedCommand OpenTabCommand =
			new RoutedCommand(ComponentUris.anh(-495876478), typeof(ProjectWindow));
		public static RoutedCommand DuplicateCommand =
			new RoutedCommand(ComponentUris.anh(-495876432), typeof(ProjectWindow));
		public static RoutedCommand DuplicateAllCommand =
			new RoutedCommand(ComponentUris.anh(-495876446), typeof(ProjectWindow));
		public static RoutedCommand ShareCommand =
			new RoutedCommand(ComponentUris.anh(-495876412), typeof(ProjectWindow));
		public static RoutedCommand DeleteItemCommand =
			new RoutedCommand(ComponentUris.anh(-495938331), typeof(ProjectWindow));
		public static RoutedCommand ClearItemCommand =
			new RoutedCommand(ComponentUris.anh(-495970207), typeof(ProjectWindow));
		public static RoutedCommand MoveUpCommand =
			new RoutedCommand(ComponentUris.anh(-495968976), typeof(ProjectWindow));
		public static RoutedCommand MoveDownCommand =
			new RoutedCommand(ComponentUris.anh(-495876362), typeof(ProjectWindow));
		public static RoutedCommand RenameCommand =
			new RoutedCommand(ComponentUris.anh(-495876381), typeof(ProjectWindow));
		public static RoutedCommand FitColumnsCommand =
			new RoutedCommand(ComponentUris.anh(-495876835), typeof(ProjectWindow));
		public static RoutedCommand ToggleBrowserCommand =
			new RoutedCommand(ComponentUris.anh(-495876852), typeof(ProjectWindow));
		public static RoutedCommand ShowGridCommand =
			new RoutedCommand(ComponentUris.anh(-495876801), typeof(ProjectWindow));
		public static RoutedCommand ShowChartCommand =
			new RoutedCommand(ComponentUris.anh(-495876817), typeof(ProjectWindow));
		public static RoutedCommand QuickFindCommand =
			new RoutedCommand(ComponentUris.anh(-495876776), typeof(ProjectWindow));
		public static RoutedCommand SearchCommand =
			new RoutedCommand(ComponentUris.anh(-495876792), typeof(ProjectWindow));
		public static RoutedCommand ApplyFilterCommand =
			new RoutedCommand(ComponentUris.anh(-495876764), typeof(ProjectWindow));
		public static RoutedCommand ClearFilterCommand =
			new RoutedCommand(ComponentUris.anh(-495876718), typeof(ProjectWindow));
		public static RoutedCommand SortAscCommand =
			new RoutedCommand(ComponentUris.anh(-495876725), typeof(ProjectWindow));
		public static RoutedCommand SortDescCommand =
			new RoutedCommand(ComponentUris.anh(-495876700), typeof(ProjectWindow));
		public static RoutedCommand UndoCommand =
			new RoutedCommand(ComponentUris.anh(-495970892), typeof(ProjectWindow));
		public static RoutedCommand RedoCommand =
			new RoutedCommand(ComponentUris.anh(-495970887), typeof(ProjectWindow));
		public static RoutedCommand MoveLeftCommand =
			new RoutedCommand(ComponentUris.anh(-495876655), typeof(ProjectWindow));
		public static RoutedCommand MoveRightCommand =
			new RoutedCommand(ComponentUris.anh(-495876669), typeof(ProjectWindow));
		public static RoutedCommand HideColumnCommand =
			new RoutedCommand(ComponentUris.anh(-495876622), typeof(ProjectWindow));
		public static RoutedCommand ShowColumnCommand =
			new RoutedCommand(ComponentUris.anh(-495876630), typeof(ProjectWindow));
		public static RoutedCommand DeleteCommand =
			new RoutedCommand(ComponentUris.anh(-495877120), typeof(ProjectWindow));
		public static RoutedCommand PasteSpecialCommand =
			new RoutedCommand(ComponentUris.anh(-495877061), typeof(ProjectWindow));
		public static RoutedCommand PasteCommand =
			new RoutedCommand(ComponentUris.anh(-495877035), typeof(ProjectWindow));
		public static RoutedCommand CutCommand =
			new RoutedCommand(ComponentUris.anh(-495877051), typeof(ProjectWindow));
		public static RoutedCommand CopyItemCommand =
			new RoutedCommand(ComponentUris.anh(-495960633), typeof(ProjectWindow));
		/// <summary>
		/// Executing this command calls ExitService.wrl().
		/// </summary>
		public static RoutedCommand SelectAllCommand =
			new RoutedCommand(ComponentUris.anh(-495877001), typeof(ProjectWindow));
		/// <summary>
		/// Executing this command closes the window through this.Close(), which goes through
		/// OnClosing and its checks.
		/// </summary>
		public static RoutedCommand AddItemCommand =
			new RoutedCommand(ComponentUris.anh(-495877018), typeof(ProjectWindow));
		public static RoutedCommand HelpCommand =
			new RoutedCommand(ComponentUris.anh(-495877013), typeof(ProjectWindow));
		public static RoutedCommand ContextHelpCommand =
			new RoutedCommand(ComponentUris.anh(-495876964), typeof(ProjectWindow));
		/// <summary>
		/// Executing this command runs ReportIssue.
		/// </summary>
		public static RoutedCommand ShowPropertiesCommand =
			new RoutedCommand(ComponentUris.anh(-495876983), typeof(ProjectWindow));
		/// <summary>
		/// Executing this command runs ShowInfoDialog.
		/// </summary>
		public static RoutedCommand ShowLogCommand =
			new RoutedCommand(ComponentUris.anh(-495876934), typeof(ProjectWindow));
		/// <summary>
		/// Executing this command runs ToggleSuperCompression.
		/// </summary>
		public static RoutedCommand ShowModelCommand =
			new RoutedCommand(ComponentUris.anh(-495958809), typeof(ProjectWindow));
		/// <summary>
		/// Bound to F7. Executing it calls WindowService.wmd with a null window.
		/// </summary>
		public static RoutedCommand RunModelCommand =
			new RoutedCommand(ComponentUris.anh(-495876908), typeof(ProjectWindow));
		/// <summary>
		/// Bound to F8. Executing it calls the static lqz method.
		/// </summary>
		public static RoutedCommand RunAllCommand =
			new RoutedCommand(ComponentUris.anh(-495915645), typeof(ProjectWindow));

		/// <summary>
		/// Read from the controller on each call rather than cached, so it always returns the
		/// controller's current kpx.
		/// </summary>
		public dje_zBR9S6ZN5ZXYWRPHDXQQ6XP54R5ZYWAD8XS_ejd GetCommands()
		{
			return this.workspaceController.kpx;
		}

		public ProjectNavigator GetNavigator()
		{
			return this.workspaceController.kqf;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// When ModuleContext.ekg() is true, the save prompts and cleanup below are skipped and
			// only the base handler runs.
			if (!ModuleContext.ekg())
			{
				this.workspaceController.krp();
				this.workspaceController.krq();
				// Either veto below sets Cancel and returns before disposal. A cancelled close
				// therefore leaves the commands object and the saved placement untouched.
				bool? result = this.GetCommands().obx(true);
				if (result == false)
				{
					e.Cancel = true;
					return;
				}
				// ConfirmSaveChanges returns false when the user cancels or the save fails; either
				// way the window stays open.
				if (!this.ConfirmSaveChanges())
				{
					e.Cancel = true;
					return;
				}
				// Runs only after both vetoes have passed, because the commands object is not
				// usable by the window once disposed.
				this.GetCommands().Dispose();
				this.SaveWindowPlacement();
			}
			base.OnClosing(e);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// ExplorerHost is set up before the startup project loads, so the explorer exists when
			// the project's state reaches it.
			this.ExplorerHost.rsy();
			this.InitializeToolTips();
			this.LoadStartupProject();
			this.RefreshStatusBar();
			// Pumps pending dispatcher work so layout settles before the selected tab takes
			// keyboard focus.
			WpfUtil.DoEvents();
			TabItem selectedTab = this.MainTabs.SelectedItem as TabItem;
			if (selectedTab != null)
				selectedTab.Focus();
			ni.gbg();
			// OnActionsChanged marshals through Dispatcher.Invoke, so the redraw works no matter
			// which thread raises CollectionChanged.
			ModuleContext.ekw().awa().CollectionChanged +=
				new NotifyCollectionChangedEventHandler(this.OnActionsChanged);
			// News is requested only when the EnableNews setting is on. Otherwise the explorer
			// news is filled only by later collection changes.
			if (ModuleContext.eka().EnableNews)
				ModuleContext.ekw().awe();
		}

		private void RegisterInputGestures()
		{
			// F5 alone is Refresh and Ctrl+F5 is Recalculate. Ctrl+D is Duplicate and Ctrl+Shift+D
			// is DuplicateAll. Ctrl+M moves up and Ctrl+Shift+M moves down. Shift+F1 is context
			// help and F1 is help.
			OpenTabCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));
			ToggleBrowserCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control));
			RefreshCommand.InputGestures.Add(new KeyGesture(Key.F5));
			RecalculateCommand.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Control));
			NextStepCommand.InputGestures.Add(new KeyGesture(Key.F6));
			UndoCommand.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
			RedoCommand.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));
			CopyItemCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
			DuplicateCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
			DuplicateAllCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift));
			MoveUpCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control));
			MoveDownCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control | ModifierKeys.Shift));
			QuickFindCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
			ContextHelpCommand.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.Shift));
			HelpCommand.InputGestures.Add(new KeyGesture(Key.F1));
			RunModelCommand.InputGestures.Add(new KeyGesture(Key.F7));
			RunAllCommand.InputGestures.Add(new KeyGesture(Key.F8));
		}

		/// <summary>
		/// A single CanExecute handler for all commands, matched by Name. Any name not listed,
		/// including save-as and open, is always enabled once the window is initialized.
		/// </summary>
		private void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			// Commands are not evaluated before the window has been initialized.
			if (!this.IsInitialized)
				return;

			// The obv() result is read once here but only gates DeleteItemCommand. Every other
			// case uses its own workspace controller check.
			bool isRunning = this.GetCommands().obv();
			string commandName = ((RoutedCommand)e.Command).Name;
			// Save is enabled only when a project exists and has unsaved changes. Save-as falls
			// through to the final else and is always enabled.
			if (commandName == SaveProjectCommandName)
				e.CanExecute = this.CurrentProject() != null && this.CurrentProject().IsChanged;
			else if (commandName == RefreshCommand.Name)
				e.CanExecute = this.workspaceController.krv();
			else if (commandName == RecalculateCommand.Name
					|| commandName == ToggleAutoRunCommand.Name
					|| commandName == ImportCommand.Name)
				e.CanExecute = this.CanUploadModel();
			else if (commandName == ExportCommand.Name)
				e.CanExecute = this.CanExportProject();
			else if (commandName == StopCommand.Name)
				e.CanExecute = this.workspaceController.krw();
			else if (commandName == UndoCommand.Name)
				e.CanExecute = si.ifn();
			else if (commandName == RedoCommand.Name)
				e.CanExecute = si.ifo();
			else if (commandName == CopyItemCommand.Name)
				e.CanExecute = this.workspaceController.kww();
			else if (commandName == DeleteItemCommand.Name)
				e.CanExecute = this.workspaceController.ktl() && !isRunning;
			else if (commandName == ClearItemCommand.Name)
				e.CanExecute = this.workspaceController.kug();
			else if (commandName == MoveUpCommand.Name)
				e.CanExecute = this.workspaceController.kui();
			else if (commandName == ToggleBrowserCommand.Name)
				e.CanExecute = this.workspaceController.ktc() != null && this.workspaceController.ktc().IsOutputValid;
			else if (commandName == RenameCommand.Name)
				e.CanExecute = this.workspaceController.krz();
			else if (commandName == FitColumnsCommand.Name)
				e.CanExecute = this.workspaceController.ksa();
			else if (commandName == QuickFindCommand.Name)
				e.CanExecute = this.workspaceController.krc();
			else if (commandName == SearchCommand.Name)
				e.CanExecute = this.workspaceController.kuo();
			else if (commandName == ApplyFilterCommand.Name)
				e.CanExecute = this.workspaceController.kuz();
			else if (commandName == ClearFilterCommand.Name)
				e.CanExecute = this.workspaceController.kva();
			else if (commandName == SortAscCommand.Name)
				e.CanExecute = this.workspaceController.kvg();
			else if (commandName == SortDescCommand.Name)
				e.CanExecute = this.workspaceController.kvi();
			else if (commandName == MoveLeftCommand.Name)
				e.CanExecute = this.workspaceController.kxd();
			else if (commandName == MoveRightCommand.Name)
				e.CanExecute = this.workspaceController.kxe();
			else if (commandName == DeleteCommand.Name)
				e.CanExecute = this.workspaceController.kxy();
			else if (commandName == HideColumnCommand.Name)
				e.CanExecute = this.workspaceController.kxj();
			else
				e.CanExecute = true;
		}

		/// <summary>
		/// A single Executed handler. It runs a chain of gates that can silently drop the command,
		/// then dispatches by Name, then requeries command state.
		/// </summary>
		private void OnExecuteCommand(object sender, ExecutedRoutedEventArgs e)
		{
			string commandName = ((RoutedCommand)e.Command).Name;
			// For save and save-as, when ocd() is true the call on ocn() receives false, false and
			// the module's AutoRun flag. A false return drops the command before anything is
			// saved.
			if (HelperUtil.IsOneOf(commandName, new object[] { SaveProjectCommandName, SaveProjectAsCommandName })
					&& this.GetCommands().ocd()
					&& !this.GetCommands().ocn().__nc822aec6ba2c081d186cacc8(false, false, this.GetSelectedModule().AutoRun))
				return;

			// The && binds tighter than ||, so this covers Refresh, Recalculate, or Run when the
			// selected module is not AutoRun. Run with AutoRun on, for example, skips both checks
			// below.
			if (HelperUtil.IsOneOf(commandName, new object[] { RefreshCommand.Name, RecalculateCommand.Name })
					|| commandName == RunCommand.Name && !this.GetSelectedModule().AutoRun)
			{
				// The same ocn() call as above, but with true, false, false. The second gate drops
				// the command when oci() is true and oby() returns false.
				if (this.GetCommands().ocd() && !this.GetCommands().ocn().__nc822aec6ba2c081d186cacc8(true, false, false))
					return;
				if (this.GetCommands().oci() && !this.GetCommands().oby())
					return;
			}

			// Every command outside this list first goes through obx. Only a false result aborts;
			// true or null continues.
			if (!HelperUtil.IsOneOf(commandName, new object[] {
					AddItemCommand.Name, UndoCommand.Name, RedoCommand.Name, DeleteItemCommand.Name,
					SearchCommand.Name, HelpCommand.Name, MoveLeftCommand.Name, MoveRightCommand.Name,
					FitColumnsCommand.Name, RunCommand.Name }))
			{
				// The obx prompt argument is true only for ToggleAutoRun, RunModel, NextStep and
				// Import.
				bool ask = HelperUtil.IsOneOf(commandName, new object[] {
					ToggleAutoRunCommand.Name, RunModelCommand.Name, NextStepCommand.Name, ImportCommand.Name });
				bool? result = this.GetCommands().obx(ask);
				if (result == false)
					return;
			}

			// Runs for every command that survives the gates, before the command's own work.
			this.GetCommands().obw(false);

			// The branch is chosen by Name. A name matching no branch still reaches the requery
			// and status bar refresh below.
			if (commandName == NewProjectCommandName) this.NewProject(true);
			else if (commandName == OpenProjectCommandName) this.OpenProjectDialog();
			else if (commandName == SaveProjectCommandName) this.SaveProject(false);
			else if (commandName == SaveProjectAsCommandName) this.SaveProject(true);
			else if (commandName == RunCommand.Name) this.ToggleAutoRun();
			else if (commandName == RefreshCommand.Name) this.SetModuleAutoRun(false);
			else if (commandName == RecalculateCommand.Name) this.SetModuleAutoRun(true);
			else if (commandName == StopCommand.Name) this.workspaceController.krx();
			else if (commandName == NextStepCommand.Name) ParametersDialog.ShowParametersDialog();
			else if (commandName == RunModelCommand.Name) WindowService.wmd((Window)null);
			else if (commandName == ToggleAutoRunCommand.Name) this.GenerateDocumentation();
			else if (commandName == ImportCommand.Name) this.UploadModel();
			else if (commandName == ExportCommand.Name) this.ShowProjectFile();
			else if (commandName == PrintCommand.Name) this.RefreshThumbnail();
			else if (commandName == DeleteItemCommand.Name) this.workspaceController.ktm();
			else if (commandName == DuplicateCommand.Name) this.workspaceController.ktz(false, false);
			else if (commandName == DuplicateAllCommand.Name) this.workspaceController.ktz(true, true);
			else if (commandName == ShareCommand.Name) this.workspaceController.ktn(false);
			else if (commandName == ClearItemCommand.Name) this.workspaceController.kuh();
			else if (commandName == MoveUpCommand.Name) this.workspaceController.kuj();
			else if (commandName == MoveDownCommand.Name) this.workspaceController.kuk(true);
			else if (commandName == RenameCommand.Name) this.ExecuteRename();
			else if (commandName == FitColumnsCommand.Name) this.workspaceController.ksv().FitColumns();
			else if (commandName == ToggleBrowserCommand.Name) this.workspaceController.kua(default(Point?));
			else if (commandName == OpenTabCommand.Name) this.OpenActionsTab();
			else if (commandName == QuickFindCommand.Name) this.workspaceController.krd();
			else if (commandName == SearchCommand.Name) this.workspaceController.kup();
			else if (commandName == ApplyFilterCommand.Name) this.workspaceController.kvb();
			else if (commandName == ClearFilterCommand.Name) this.workspaceController.kvc();
			else if (commandName == SortAscCommand.Name) this.workspaceController.kvh();
			else if (commandName == SortDescCommand.Name) this.workspaceController.kvj();
			else if (commandName == ShowGridCommand.Name) this.GetNavigator().xqb(true);
			else if (commandName == ShowChartCommand.Name) this.GetNavigator().xqs();
			else if (commandName == UndoCommand.Name) this.UndoAction();
			else if (commandName == RedoCommand.Name) this.RedoAction();
			else if (commandName == MoveLeftCommand.Name) this.workspaceController.kxf();
			else if (commandName == MoveRightCommand.Name) this.workspaceController.kxg();
			else if (commandName == ShowColumnCommand.Name) this.GetCommands().obu();
			else if (commandName == DeleteCommand.Name) this.workspaceController.kxz();
			else if (commandName == PasteSpecialCommand.Name) this.workspaceController.kxw();
			else if (commandName == PasteCommand.Name) this.workspaceController.kxv();
			else if (commandName == CutCommand.Name) lw.fox(this.workspaceController);
			else if (commandName == CopyItemCommand.Name) this.workspaceController.ksv().Copy();
			else if (commandName == SelectAllCommand.Name) ExitService.wrl();
			else if (commandName == AddItemCommand.Name) this.Close();
			else if (commandName == HelpCommand.Name) ModuleContext.emv();
			else if (commandName == ContextHelpCommand.Name) ModuleContext.end();
			else if (commandName == ShowPropertiesCommand.Name) this.ReportIssue();
			else if (commandName == ShowLogCommand.Name) this.ShowInfoDialog();
			else if (commandName == ShowModelCommand.Name) this.ToggleSuperCompression();
			else if (commandName == HideColumnCommand.Name) this.workspaceController.kxk(false);
			else if (commandName == RunAllCommand.Name) dje_z6Q2BPMKSW8ERLLT6L9GYVA6EWPMA_ejd.lqz();

			// Makes WPF re-ask OnCanExecuteCommand for every command at once, so buttons reflect
			// the state the command just changed.
			CommandManager.InvalidateRequerySuggested();
			this.RefreshStatusBar();
		}

		/// <summary>
		/// Redraws toggle images and moves the Delete key between commands. When kxt() is true,
		/// Delete belongs to DeleteCommand; otherwise it belongs to DeleteItemCommand.
		/// </summary>
		public void UpdateCommandState()
		{
			if (this.GetSelectedModule() != null)
			{
				// One of the same two images is chosen here by AutoRun, and again at the bottom by
				// the SuperCompression setting.
				this.AutoRunButton.Image = this.GetSelectedModule().AutoRun
					? ModuleContext.elz(ComponentUris.anh(-495877351))
					: ModuleContext.elz(ComponentUris.anh(-495876881));
			}
			if (this.workspaceController.kxt())
			{
				// Button text and image follow whether the object from kyd() is a
				// ReportModelObject.
				bool isReport = this.workspaceController.kyd() is ReportModelObject;
				this.SwitchButton.Text = isReport ? ComponentUris.anh(-495877318) : ComponentUris.anh(-495877368);
				this.SwitchButton.Image = isReport
					? ModuleContext.elz(ComponentUris.anh(-495877297))
					: ModuleContext.elz(ComponentUris.anh(-495877334));
				// The count checks make each swap happen once. On entering this branch,
				// DeleteItemCommand's 1 gesture is removed and DeleteCommand's 0 becomes 1; a
				// repeat call finds 0 and 1 and changes nothing.
				if (DeleteItemCommand.InputGestures.Count == 1)
					DeleteItemCommand.InputGestures.RemoveAt(0);
				if (DeleteCommand.InputGestures.Count == 0)
					DeleteCommand.InputGestures.Add(new KeyGesture(Key.Delete));
			}
			else
			{
				if (DeleteCommand.InputGestures.Count == 1)
					DeleteCommand.InputGestures.RemoveAt(0);
				if (DeleteItemCommand.InputGestures.Count == 0)
					DeleteItemCommand.InputGestures.Add(new KeyGesture(Key.Delete));
			}
			this.SuperCompressionButton.Image = ModuleContext.eka().SuperCompression
				? ModuleContext.elz(ComponentUris.anh(-495877351))
				: ModuleContext.elz(ComponentUris.anh(-495876881));
			// HelpButton is visible when either qf.hfu() or qf.hft() is true.
			WpfUtil.SetVisibility(qf.hfu() || qf.hft(), new UIElement[] { this.HelpButton });
		}

		/// <summary>
		/// Returns early when kxt() is already true. Otherwise it selects CalculationTab and then
		/// does the state change itself through kxu(true), refresh and obf.
		/// </summary>
		public void ShowCalculationTab()
		{
			if (this.workspaceController.kxt())
				return;
			this.workspaceController.kxk(false);
			// The handler is detached so this programmatic selection skips the obx prompt and
			// editor layout work in OnTabSelectionChanged. It is re-attached right after.
			this.MainTabs.SelectionChanged -= this.OnTabSelectionChanged;
			this.MainTabs.SelectedItem = this.CalculationTab;
			this.MainTabs.SelectionChanged += this.OnTabSelectionChanged;
			this.workspaceController.kxu(true);
			this.UpdateCommandState();
			this.RefreshStatusBar();
			this.GetCommands().obf();
			sk.igw();
		}

		/// <summary>
		/// Mirror of ShowCalculationTab: returns unless kxt() is true, then selects ModelTab
		/// without the selection handler and calls kxu(false). Unlike its mirror, it does not call
		/// kxk(false).
		/// </summary>
		public void ShowModelTab()
		{
			if (!this.workspaceController.kxt())
				return;
			this.MainTabs.SelectionChanged -= this.OnTabSelectionChanged;
			this.MainTabs.SelectedItem = this.ModelTab;
			this.MainTabs.SelectionChanged += this.OnTabSelectionChanged;
			this.workspaceController.kxu(false);
			this.UpdateCommandState();
			this.RefreshStatusBar();
			this.GetCommands().obf();
			sk.igv();
		}

		/// <summary>
		/// Hides the five main tabs and shows only DetailsTab, selecting it without running
		/// OnTabSelectionChanged.
		/// </summary>
		public void ShowDetailsLayout()
		{
			WpfUtil.SetVisibility(false, new UIElement[] { this.EditorTab, this.ModelTab, this.WorkspaceTab, this.OutputTab, this.CalculationTab });
			WpfUtil.SetVisibility(true, new UIElement[] { this.DetailsTab });
			this.MainTabs.SelectionChanged -= this.OnTabSelectionChanged;
			this.MainTabs.SelectedItem = this.DetailsTab;
			this.MainTabs.SelectionChanged += this.OnTabSelectionChanged;
			// The dividers, extra buttons and filter boxes appear only when kxl() is a
			// WorkspaceTableControl.
			WpfUtil.SetVisibility(this.workspaceController.kxl() is WorkspaceTableControl,
				new UIElement[] { this.DetailsDivider1, this.DetailsDivider2, this.DetailsDivider3, this.ExtraButton,
					this.FilterAllCheckBox, this.FilterSelectedCheckBox, this.DetailsButton });
		}

		/// <summary>
		/// Restores the five tabs, hides DetailsTab, and selects ModelTab without running the
		/// selection handler.
		/// </summary>
		public void ShowTablesLayout()
		{
			WpfUtil.SetVisibility(true, new UIElement[] { this.EditorTab, this.ModelTab, this.WorkspaceTab, this.OutputTab, this.CalculationTab });
			WpfUtil.SetVisibility(false, new UIElement[] { this.DetailsTab });
			this.MainTabs.SelectionChanged -= this.OnTabSelectionChanged;
			this.MainTabs.SelectedItem = this.ModelTab;
			this.MainTabs.SelectionChanged += this.OnTabSelectionChanged;
			// The filter handlers stay attached here. Turning a checked box off raises Unchecked,
			// which calls ScheduleFilterReset.
			this.FilterAllCheckBox.IsChecked = false;
			this.FilterSelectedCheckBox.IsChecked = false;
		}

		/// <summary>
		/// Only acts while kxo() or kxp() is true. It waits 100 ms on a pool thread, then on the UI
		/// thread calls kxs() and resyncs the boxes.
		/// </summary>
		private void ScheduleFilterReset()
		{
			if (this.workspaceController.kxo() || this.workspaceController.kxp())
			{
				ThreadPool.QueueUserWorkItem(state =>
				{
					Thread.Sleep(100);
					this.Dispatcher.Invoke(new Action(() =>
					{
						// If either box has been checked again within those 100 ms, the reset is
						// skipped. Unchecking one box and checking the other therefore ends with
						// the second filter active.
						if (this.FilterAllCheckBox.IsChecked.Value || this.FilterSelectedCheckBox.IsChecked.Value)
							return;
						this.workspaceController.kxs();
						this.SyncFilterCheckBoxes();
					}));
				});
			}
		}

		private void OnFilterAllChecked(object sender, RoutedEventArgs e)
		{
			// After kxm(), the boxes are resynced from the controller state. That can clear the
			// other box without running its Unchecked handler.
			this.workspaceController.kxm();
			this.SyncFilterCheckBoxes();
		}

		private void OnFilterAllUnchecked(object sender, RoutedEventArgs e)
		{
			this.ScheduleFilterReset();
		}

		private void OnFilterSelectedChecked(object sender, RoutedEventArgs e)
		{
			this.workspaceController.kxn();
			this.SyncFilterCheckBoxes();
		}

		private void OnFilterSelectedUnchecked(object sender, RoutedEventArgs e)
		{
			this.ScheduleFilterReset();
		}

		/// <summary>
		/// All four handlers are detached while the boxes are set from kxo() and kxp(), so copying
		/// controller state to the UI does not call kxm, kxn or ScheduleFilterReset again.
		/// </summary>
		private void SyncFilterCheckBoxes()
		{
			this.FilterAllCheckBox.Checked -= this.OnFilterAllChecked;
			this.FilterAllCheckBox.Unchecked -= this.OnFilterAllUnchecked;
			this.FilterSelectedCheckBox.Checked -= this.OnFilterSelectedChecked;
			this.FilterSelectedCheckBox.Unchecked -= this.OnFilterSelectedUnchecked;
			this.FilterAllCheckBox.IsChecked = this.workspaceController.kxo();
			this.FilterSelectedCheckBox.IsChecked = this.workspaceController.kxp();
			this.FilterAllCheckBox.Checked += this.OnFilterAllChecked;
			this.FilterAllCheckBox.Unchecked += this.OnFilterAllUnchecked;
			this.FilterSelectedCheckBox.Checked += this.OnFilterSelectedChecked;
			this.FilterSelectedCheckBox.Unchecked += this.OnFilterSelectedUnchecked;
		}

		private void OnFileDropped(object sender, js e)
		{
			// The event's eim() value is forwarded as the path, together with its drop Location,
			// to the non-startup open path.
			this.OpenFileAt(e.eim(), e.Location);
		}

		private void OnWorkspaceSelectionChanged(object sender, EventArgs e)
		{
			this.RefreshStatusBar();
			this.UpdateCommandState();
			sk.ihc();
		}

		private void OnEditorActivated(object sender, EventArgs e)
		{
			sk.igw();
		}

		private void OnEditorDeactivated(object sender, EventArgs e)
		{
			// sk.igv() is skipped while the Editor or Calculation tab is selected.
			if (!HelperUtil.IsOneOf(this.MainTabs.SelectedItem, new object[] { this.EditorTab, this.CalculationTab }))
				sk.igv();
		}

		private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Entering either tab asks obx first. It passes true only for EditorTab, so entering
			// CalculationTab calls obx with false.
			if (HelperUtil.IsOneOf(this.MainTabs.SelectedItem, new object[] { this.EditorTab, this.CalculationTab }))
			{
				bool ask = this.MainTabs.SelectedItem == this.EditorTab;
				bool? result = this.GetCommands().obx(ask);
				if (result == false)
				{
					// Assigning SelectedItem here raises SelectionChanged again, so the remainder
					// of this handler runs for previousTab in that nested call.
					this.MainTabs.SelectedItem = this.previousTab;
					this.previousTab.Focus();
					return;
				}
			}
			// ExpandEditor and CollapseEditor return early when the layout already matches, so
			// repeated selection events do not rewrite row heights.
			if (this.MainTabs.SelectedItem == this.EditorTab)
				this.ExpandEditor();
			else
				this.CollapseEditor(false);

			// The kxt() value is captured before kxu. The status bar and obf are refreshed only
			// when the value actually flipped and a project exists.
			bool wasCalculation = this.workspaceController.kxt();
			this.workspaceController.kxu(this.MainTabs.SelectedItem == this.CalculationTab);
			this.UpdateCommandState();
			if (this.workspaceController.kxt() != wasCalculation && this.CurrentProject() != null)
			{
				this.RefreshStatusBar();
				this.GetCommands().obf();
			}
			// The sk call is deferred 100 ms on a pool thread and then marshalled back, letting
			// the new tab finish its own selection work first.
			if (this.workspaceController.kxt() || this.IsEditorExpanded())
				ThreadPool.QueueUserWorkItem(this.ActivateEditorDelayed);
			else
				ThreadPool.QueueUserWorkItem(this.DeactivateEditorDelayed);
			// Recorded last, so a vetoed switch above never becomes the fallback tab.
			this.previousTab = (TabItem)this.MainTabs.SelectedItem;
		}

		private void OpenActionsTab()
		{
			this.workspaceController.kxk(false);
			// The handler is attached during this assignment, so OnTabSelectionChanged runs for
			// ModelTab before ActionsHost.tla() is called.
			this.MainTabs.SelectedItem = this.ModelTab;
			this.ActionsHost.tla();
		}

		public Project CurrentProject()
		{
			return this.project;
		}

		public void SetCurrentProject(Project value)
		{
			this.project = value;
			// The navigator receives each new project through xqq. Callers then run
			// OnProjectLoaded to reset the rest of the window.
			this.GetNavigator().xqq(this.project);
		}

		public Module GetSelectedModule()
		{
			return this.project?.SelectedModule;
		}

		public void SetSelectedModule(Module module)
		{
			// Does nothing without a project or when the module is already selected, so the
			// navigator is not told about an unchanged selection.
			if (this.project != null && this.project.SelectedModule != module)
			{
				this.project.SelectedModule = module;
				this.GetNavigator().xqh(module);
			}
		}

		public void NewProject(bool collapseEditor)
		{
			// A cancelled prompt or a failed save leaves the current project in place.
			if (!this.ConfirmSaveChanges())
				return;
			ErrorLogger.ezf();
			// pp.hce() runs first when the outgoing module has AutoRun on.
			if (this.GetSelectedModule() != null && this.GetSelectedModule().AutoRun)
				pp.hce();
			Project newProject = new Project();
			// DataTypesMap is assigned before SetCurrentProject, so the navigator receives a
			// project that already has it.
			newProject.DataTypesMap = ModuleContext.enh();
			this.SetCurrentProject(newProject);
			this.OnProjectLoaded(collapseEditor);
		}

		public bool OpenProjectDialog()
		{
			if (!this.ConfirmSaveChanges())
				return false;
			// A null path means the dialog was cancelled. Loading is called with confirmSave false
			// because the prompt above has already run.
			string filePath = ne.gac(ComponentUris.anh(-495877274), ComponentUris.anh(-495967357),
				ComponentUris.anh(-495967306), null, true, null);
			return filePath != null && this.LoadProjectFile(filePath, false);
		}

		public bool SaveProject(bool saveAs)
		{
			try
			{
				string filePath = null;
				// The dialog is used for save-as and whenever the project has no path yet. For
				// example, saveAs false with an empty FilePath still prompts, seeded with that
				// FilePath.
				if (!saveAs && !string.IsNullOrEmpty(this.CurrentProject().FilePath))
				{
					filePath = this.CurrentProject().FilePath;
				}
				else
				{
					filePath = ne.gad(ComponentUris.anh(-495877229), ComponentUris.anh(-495967357),
						ComponentUris.anh(-495967306), this.CurrentProject().FilePath, true, null);
				}
				// A cancelled dialog returns false with IsChanged untouched, so ConfirmSaveChanges
				// reports that the caller should not proceed.
				if (filePath == null)
					return false;
				ErrorLogger.ezi(this.CurrentProject(), filePath, saveAs);
				Mouse.OverrideCursor = Cursors.Wait;
				this.CurrentProject().SaveFile(filePath);
				Mouse.OverrideCursor = null;
				// Cleared only after SaveFile returned. An exception skips it, and the project
				// stays marked as changed.
				this.CurrentProject().IsChanged = false;
				// The same eki().auz call follows a successful load, so saved and loaded paths are
				// handled alike.
				ModuleContext.eki().auz(filePath);
				this.UpdateTitle();
				this.GetCommands().obf();
				return true;
			}
			catch (Exception ex)
			{
				// The cursor is reset first, because an exception thrown by SaveFile skips the
				// reset in the try block.
				Mouse.OverrideCursor = null;
				ErrorLogger.fcj(ex, null);
				Dialogs.fpl(ComponentUris.anh(-495877239) + ex.Message, this);
				return false;
			}
		}

		/// <summary>
		/// Returns true when the caller may proceed. There is no project or change: true. Yes: the
		/// result of saving. No: true, discarding changes. Null (cancel): false.
		/// </summary>
		private bool ConfirmSaveChanges()
		{
			if (this.CurrentProject() == null)
				return true;
			if (!this.CurrentProject().IsChanged)
				return true;
			bool? answer = Dialogs.fpn(ComponentUris.anh(-495877178), this);
			if (answer == true)
				return this.SaveProject(false);
			if (answer == false)
				return true;
			return false;
		}

		public bool LoadProjectFile(string filePath, bool confirmSave)
		{
			try
			{
				// Callers that already prompted pass false, so the user is not asked twice.
				if (confirmSave && !this.ConfirmSaveChanges())
					return false;
				if (this.GetSelectedModule() != null && this.GetSelectedModule().AutoRun)
					pp.hce();
				Mouse.OverrideCursor = Cursors.Wait;
				ErrorLogger.ezg(filePath);
				Project loadedProject = new Project();
				// ReadFile returns the list of missing files. They are reported after loading
				// completes and the cursor is reset.
				List<string> missingFiles = loadedProject.ReadFile(filePath);
				// DataTypesMap is assigned after ReadFile, so it is set whatever the file
				// contained.
				loadedProject.DataTypesMap = ModuleContext.enh();
				this.SetCurrentProject(loadedProject);
				ModuleContext.eki().auz(filePath);
				this.OnProjectLoaded(true);
				Mouse.OverrideCursor = null;
				// RecentFilesService.pzf is called only for a non-empty list.
				if (!CollectionUtil.IsListNullOrEmpty(missingFiles))
					RecentFilesService.pzf(missingFiles);
				return true;
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				ErrorLogger.fcj(ex, null);
				// On failure, eki().avb is called with the path, instead of the auz call made on
				// success.
				ModuleContext.eki().avb(filePath);
				Dialogs.fpl(ComponentUris.anh(-495967272) + ex.Message, this);
				// The window never keeps the previous project after a failed load. It is replaced
				// by an empty one, and OnProjectLoaded(false) leaves the editor layout unchanged.
				Project emptyProject = new Project();
				emptyProject.DataTypesMap = ModuleContext.enh();
				this.SetCurrentProject(emptyProject);
				this.OnProjectLoaded(false);
				return false;
			}
		}

		private void OnProjectLoaded(bool collapseEditor)
		{
			// Resets workspace and helper state for the new project before the title, command
			// state and status bar are redrawn from it.
			this.workspaceController.kxk(false);
			si.ifp();
			sk.igx();
			rf.hlr();
			this.UpdateTitle();
			this.UpdateCommandState();
			// kqb receives the current ksv() value after the reset above.
			this.workspaceController.kqb.tca(this.workspaceController.ksv());
			this.RefreshStatusBar();
			this.GetCommands().obw(false);
			this.GetCommands().obf();
			// When true, CollapseEditor also selects ModelTab and gives it focus.
			if (collapseEditor)
				this.CollapseEditor(true);
		}

		public void OpenFromServer()
		{
			// The lookup and load run inside im.dyi with true and null. An empty path from phd()
			// loads nothing, and the load prompts to save first.
			im.dyi(new Action(() =>
			{
				string filePath = RemoteProjectLoader.phd();
				if (!string.IsNullOrEmpty(filePath))
					this.LoadProjectFile(filePath, true);
			}), true, null);
		}

		public void OpenModuleByKey(string key, InputState state)
		{
			// Requires a current project. An unknown key shows a message and changes nothing.
			Module module = this.CurrentProject().Modules.FindByKey(key);
			if (module != null)
			{
				this.GetNavigator().xqh(module);
				// With a null state, navigation is the only effect.
				if (state != null)
				{
					this.ApplyInputParameters(module, state.Parameters);
					return;
				}
			}
			else
			{
				Dialogs.fpl(ComponentUris.anh(-495877619) + key, this);
			}
		}

		public void OpenFileAt(string filePath, Point? location)
		{
			// Logs the path, then takes the non-startup path of OpenFileAsync with no completion
			// callback.
			ErrorLogger.fbs(filePath);
			this.OpenFileAsync(filePath, false, location, null);
		}

		private void LoadStartupProject()
		{
			// A startup file is opened only when ekc().bhr() is true and bhh() is non-empty.
			// ApplyStartupInputState then runs after a successful project load.
			if (ModuleContext.ekc().bhr() && !string.IsNullOrEmpty(ModuleContext.ekc().bhh()))
			{
				this.CollapseEditor(true);
				this.OpenFileAsync(ModuleContext.ekc().bhh(), true, null, new Action(this.ApplyStartupInputState));
				return;
			}
			// Without a startup file, an empty project is created. Passing false means the editor
			// layout is left as is.
			this.NewProject(false);
		}

		private void ApplyStartupInputState()
		{
			// ekc().bhz() names an input-state file. Without one there is nothing to apply.
			if (string.IsNullOrEmpty(ModuleContext.ekc().bhz()))
				return;
			try
			{
				InputState state = new InputState();
				state.ReadFile(ModuleContext.ekc().bhz());
				// DefaultModule is used unless the state names a module. A named module that is
				// missing aborts with a message before any parameter is applied.
				Module module = this.CurrentProject().DefaultModule;
				if (!string.IsNullOrEmpty(state.ModuleName))
				{
					module = this.CurrentProject().Modules.FindByKey(state.ModuleName);
					if (module == null)
					{
						Dialogs.fpl(ComponentUris.anh(-495877619) + state.ModuleName, this);
						return;
					}
					this.GetNavigator().xqh(module);
					if (!string.IsNullOrEmpty(state.ModelObjectName))
					{
						ModelObject modelObject = module.ModelObjects.FindByKey(state.ModelObjectName);
						this.workspaceController.kso(modelObject);
						// An ActionPosition of -1 means none. With 3 actions, IsBetween(pos, 0, 2,
						// true, true) accepts 0 to 2, so a position of 3 is ignored.
						if (state.ActionPosition > -1 && modelObject is Table)
						{
							Table table = (Table)modelObject;
							if (NumberUtil.IsBetween(state.ActionPosition, 0, table.Actions.Count - 1, true, true))
								this.workspaceController.ktd(table.Actions[state.ActionPosition]);
						}
					}
				}
				else
				{
					this.GetNavigator().xqh(module);
				}
				this.ApplyInputParameters(module, state.Parameters);
				// The input-state file is deleted only after everything above succeeded. The catch
				// leaves it in place.
				FileSystemUtil.DeleteTempFileIfExists(ModuleContext.ekc().bhz(), true);
			}
			catch (Exception ex)
			{
				ErrorLogger.fcj(ex, null);
				Dialogs.fpl(ComponentUris.anh(-495877596) + ex.Message, this);
			}
		}

		/// <summary>
		/// Builds all changes on a clone of the module's parameters, so the module stays unchanged
		/// unless every input is accepted.
		/// </summary>
		private void ApplyInputParameters(Module module, InputParameterCollection inputs)
		{
			// An empty collection returns before oca(), unlike every other path through this
			// method.
			if (!inputs.Any())
				return;

			ParameterCollection parameters = module.Parameters.Clone();
			StringBuilder errors = new StringBuilder();
			List<qr> changes = new List<qr>();
			foreach (InputParameter input in inputs)
			{
				ParameterBase parameter = parameters.FindByName(input.Name);
				if (parameter == null)
				{
					// Names that are unknown, calculated, or lack a Result each add one error
					// line. A single error blocks the whole apply below.
					errors.AppendLine(ComponentUris.anh(-495943772) + ContractsUtil.ParameterName(input.Name));
				}
				else if (parameter.IsCalculated)
				{
					errors.AppendLine(ComponentUris.anh(-495877508) + ContractsUtil.ParameterName(input.Name));
				}
				else if (input.Result != null)
				{
					string oldValue = parameter.Value;
					try
					{
						// A failed Deconstruct still records a change, pairing the old value with
						// whatever Value holds afterwards.
						parameter.Deconstruct(input.Result);
					}
					catch (Exception ex)
					{
						errors.AppendLine(ex.Message);
					}
					changes.Add(new qr(parameter.Name, oldValue, parameter.Value));
				}
				else
				{
					errors.AppendLine(input.Name + ComponentUris.anh(-495877468));
				}
			}
			string errorText = errors.ToString();
			// For example, inputs A (valid) and B (unknown) produce one error line. The dialog
			// shows it, and A is not applied either.
			if (!string.IsNullOrEmpty(errorText))
				Dialogs.fpl(ComponentUris.anh(-495877428) + errorText);
			else if (ParameterChecker.pim(changes, module))
				ParametersDialog.ApplyParameters(module, parameters);
			// Called whether the parameters were applied, rejected or failed, whenever inputs were
			// present.
			this.GetCommands().oca();
		}

		/// <summary>
		/// Chooses a handler by lower-cased extension, which includes the dot. The first literal is
		/// the same one the file dialogs use for project files.
		/// </summary>
		public async void OpenFileAsync(string filePath, bool isStartup, Point? location, Action onProjectLoaded)
		{
			string extension = Path.GetExtension(filePath).ToLower();
			if (extension == ComponentUris.anh(-495967357))
			{
				if (!isStartup && !this.ConfirmSaveChanges())
					return;
				// On a failed startup load, a fresh project replaces the empty one that the
				// failure left. onProjectLoaded runs only on success.
				if (!this.LoadProjectFile(filePath, false))
				{
					if (isStartup)
						this.NewProject(true);
					return;
				}
				onProjectLoaded?.Invoke();
				return;
			}
			if (extension == ComponentUris.anh(-495867085))
			{
				if (isStartup)
					this.NewProject(true);
				// StartNew with the current synchronization context's scheduler runs xnm on the UI
				// thread, after the current dispatcher work.
				await Task.Factory.StartNew(() => ActionDialogService.xnm(filePath, this),
					CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
				return;
			}
			// Any other extension becomes an action. At startup a new project is created first, so
			// hjl receives a project and module.
			if (isStartup)
				this.NewProject(true);
			ActionBase action = await Task.Factory.StartNew(
				() => qw.hjl(filePath, this.CurrentProject(), this.GetSelectedModule()),
				CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
			// A null action from hjl adds nothing. Otherwise the action is marked edited and
			// placed at the drop location, using the file name as its title.
			if (action != null)
			{
				action.IsEdited = true;
				this.workspaceController.ktx(action, location, Path.GetFileName(filePath), false, isStartup);
			}
		}

		public void UpdateTitle()
		{
			string prefix = string.Empty;
			if (this.CurrentProject() != null)
			{
				// Unsaved projects use a fixed fallback name instead of FileName. For example,
				// FileName "a" with an empty edition gives "a", the separator, then the product
				// name.
				prefix = (string.IsNullOrEmpty(this.CurrentProject().FileName)
					? ComponentUris.anh(-495877857)
					: this.CurrentProject().FileName) + ComponentUris.anh(-495943444);
			}
			string edition = qf.hga();
			// The edition separator is added only when qf.hga() returned a non-empty edition.
			this.Title = prefix + WpfUtil.GetApplicationProductName()
				+ (!string.IsNullOrEmpty(edition) ? ComponentUris.anh(-495919209) : string.Empty) + edition;
		}

		private void ToggleAutoRun()
		{
			// Requires a selected module. The flag is flipped, the project is marked changed, the
			// button image is redrawn, and then pp.hcc or pp.hce runs by the new value.
			this.GetSelectedModule().AutoRun = !this.GetSelectedModule().AutoRun;
			this.CurrentProject().IsChanged = true;
			this.UpdateCommandState();
			if (this.GetSelectedModule().AutoRun)
			{
				pp.hcc();
				return;
			}
			pp.hce();
		}

		public void SetModuleAutoRun(bool value)
		{
			// Refresh passes false and Recalculate passes true. The choice is logged, then handed
			// to pp.hca with the selected module.
			ErrorLogger.fbi(this.GetSelectedModule().DisplayName, value);
			pp.hca(this.GetSelectedModule(), value);
		}

		private void GenerateDocumentation()
		{
			// The same im.dyi wrapper, with true and null, runs upload, send-dataset,
			// data-connector and server-open work.
			im.dyi(new Action(this.GenerateDocumentationCore), true, null);
		}

		public void RefreshThumbnail()
		{
			try
			{
				// The clone taken before editing lets the result be compared, and the pair is
				// recorded through si.ifk before the model is replaced.
				Thumbnail previous = this.CurrentProject().ThumbnailModel.Clone();
				Thumbnail thumbnail = dje_zKR6MFTYE3G9FWHVT4A6GVCFT5H5EHH7WX3_ejd.sgc(this.CurrentProject().ThumbnailModel);
				// A null result or an unchanged thumbnail records nothing and leaves the project
				// untouched.
				if (thumbnail != null && !previous.Equals(thumbnail))
				{
					ErrorLogger.ezj();
					si.ifk(new bp(thumbnail, previous));
					this.CurrentProject().ThumbnailModel = thumbnail;
					this.CurrentProject().Thumbnail = ey.ckh(thumbnail);
				}
			}
			catch (Exception ex)
			{
				ModuleContext.ely(ex, ComponentUris.anh(-495877876));
			}
		}

		private bool CanUploadModel()
		{
			// Both this and CanExportProject require a project that has model objects.
			return this.CurrentProject() != null && this.CurrentProject().HasModelObjects;
		}

		private bool CanExportProject()
		{
			return this.CurrentProject() != null && this.CurrentProject().HasModelObjects;
		}

		private void UploadModel()
		{
			if (!this.CanUploadModel())
				return;
			// Upload requires a saved, unchanged file. The user confirms, the project is saved,
			// and a decline or a failed save stops the upload.
			if (string.IsNullOrEmpty(this.CurrentProject().FilePath) || this.CurrentProject().IsChanged)
			{
				if (!Dialogs.fpm(ComponentUris.anh(-495877829), this))
					return;
				if (!this.SaveProject(false))
					return;
			}
			im.dyi(new Action(this.UploadModelCore), true, null);
		}

		public void SendDataset()
		{
			// Does nothing without a ksv() object or when it reports CanSendDataset as false.
			if (this.workspaceController.ksv() == null || !this.workspaceController.ksv().CanSendDataset)
				return;
			im.dyi(new Action(this.SendDatasetCore), true, null);
		}

		public void ShowDataConnectors()
		{
			im.dyi(new Action(this.ShowDataConnectorsCore), true, null);
		}

		public void ImportDataset()
		{
			// The editor is collapsed before obx runs. A false result aborts, and a null dataset
			// from the picker adds nothing.
			this.CollapseEditor(true);
			bool? result = this.GetCommands().obx(true);
			if (result == false)
				return;
			Dataset dataset = DatasetPicker.svq();
			if (dataset != null)
			{
				this.CollapseEditor(true);
				this.workspaceController.kua(dataset);
			}
		}

		private void ShowProjectFile()
		{
			// Uses the same save gate as UploadModel, then passes ModuleContext.elg().FilePath to
			// ft.cyu.
			if (string.IsNullOrEmpty(this.CurrentProject().FilePath) || this.CurrentProject().IsChanged)
			{
				if (!Dialogs.fpm(ComponentUris.anh(-495877744), this))
					return;
				if (!this.SaveProject(false))
					return;
			}
			ft.cyu(ModuleContext.elg().FilePath);
		}

		private void ReportIssue()
		{
			ErrorLogger.fbr(ComponentUris.anh(-495877687));
			ni.gbl();
		}

		private void ShowInfoDialog()
		{
			dje_zZANUCTY9FQV37HUJ9WQYAL4Q2A2Q_ejd.yml(null);
		}

		private void ToggleSuperCompression()
		{
			// The new value is also written to the SuperCompression setting, which
			// UpdateCommandState reads for the button image.
			CompressionController.Instance.Enabled = !CompressionController.Instance.Enabled;
			ModuleContext.eka().SuperCompression = CompressionController.Instance.Enabled;
			this.UpdateCommandState();
		}

		private void ShowErrorList(bool showWarnings)
		{
			// A non-null pp.hbh() is shown on its own. Otherwise errors are collected from a new
			// Model built on the selected module, and showWarnings is passed along.
			if (pp.hbh() != null)
			{
				ErrorListService.mma(pp.hbh(), this.CurrentProject(), ModuleContext.eln(), true);
				return;
			}
			ErrorListService.mma(
				Morph.Engine.ModelServices.CollectErrors(new Morph.Engine.Model(this.GetSelectedModule())),
				pp.hbj(), pp.hbl(), showWarnings, true, this.CurrentProject(), ModuleContext.eln(), (string)null);
		}

		private void ExecuteRename()
		{
			sk.ihf(null);
		}

		public void RefreshStatusBar()
		{
			// Without a project, the whole bar keeps its previous content.
			if (this.CurrentProject() == null)
				return;

			string filePath = string.IsNullOrEmpty(this.CurrentProject().FilePath)
				? ComponentUris.anh(-495877857)
				: this.CurrentProject().FilePath;
			// The path is trimmed to 20 less than MaxWidth. The full path becomes the tool tip
			// only when trimming changed the text.
			this.ProjectPathText.Text = WpfUtil.GetTrimmedPath(filePath, this.ProjectPathText.MaxWidth - 20d,
				this.ProjectPathText.FontFamily, this.ProjectPathText.FontSize, this.ProjectPathText.Foreground);
			this.ProjectPathText.ToolTip = this.ProjectPathText.Text != filePath ? filePath : null;
			this.RefreshModuleName();
			this.RefreshSpaceInfo();

			// When kxt() is false, the bar shows data about the current action. When it is true,
			// it shows position, size and title of the kyd() object.
			if (!this.workspaceController.kxt())
			{
				WpfUtil.SetVisibility(false, new UIElement[] { this.PositionItem, this.PositionSeparator, this.SizeItem, this.SizeSeparator });
				WpfUtil.SetVisibility(false, new UIElement[] { this.ItemTitleItem, this.ItemTitleSeparator });
				// The action count appears only when there is no ksv() object, and the selected
				// row only when the grid reports a row above -1.
				WpfUtil.SetVisibility(this.workspaceController.ksv() == null,
					new UIElement[] { this.ActionCountItem, this.ActionCountSeparator });
				WpfUtil.SetVisibility(this.workspaceController.ksv() != null && this.workspaceController.ksv().DataGrid.pav() > -1,
					new UIElement[] { this.SelectedRowItem, this.SelectedRowSeparator });
				WpfUtil.SetVisibility(this.workspaceController.ktc() != null && this.workspaceController.ktc().IsFirstInputCalculated,
					new UIElement[] { this.FirstInputItem, this.FirstInputSeparator });
				// The second input item needs an action with exactly two inputs whose second input
				// is calculated.
				WpfUtil.SetVisibility(this.workspaceController.ktc() != null && this.workspaceController.ktc().InputCount == 2
						&& this.workspaceController.ktc().IsSecondInputCalculated,
					new UIElement[] { this.SecondInputItem, this.SecondInputSeparator });
				WpfUtil.SetVisibility(this.workspaceController.ktc() != null && this.workspaceController.ktc().IsOutputValid,
					new UIElement[] { this.OutputItem, this.OutputSeparator });

				if (this.workspaceController.ksv() != null)
				{
					this.RefreshSelectedRow();
					this.ItemTitleText.Text = this.workspaceController.ksv().Title;
					ActionBase action = this.workspaceController.ktc();
					if (action != null)
					{
						if (action.IsFirstInputCalculated)
						{
							this.SetInputInfo(this.FirstInputText, this.FirstInputIcon, ComponentUris.anh(-495877637),
								action.FirstInput.Dataset.Width, action.FirstInput.Dataset.Length);
						}
						if (action.SecondInput != null && action.IsSecondInputCalculated)
						{
							this.SetInputInfo(this.SecondInputText, this.SecondInputIcon, ComponentUris.anh(-495878123),
								action.SecondInput.Dataset.Width, action.SecondInput.Dataset.Length);
						}
						if (action.IsOutputValid)
							this.SetOutputInfo(action);
					}
				}
				else
				{
					// Requires a selected module. Its action count and a tool tip with that count
					// replace the action details.
					this.ActionCountText.Text = this.GetSelectedModule().Actions.Count.ToString();
					WpfUtil.SetToolTip(ComponentUris.anh(-495878138) + this.ActionCountText.Text,
						new FrameworkElement[] { this.ActionCountIcon, this.ActionCountText });
				}
			}
			else
			{
				WpfUtil.SetVisibility(false, new UIElement[] { this.SelectedRowItem, this.SelectedRowSeparator });
				WpfUtil.SetVisibility(false, new UIElement[] { this.ActionCountItem, this.ActionCountSeparator });
				WpfUtil.SetVisibility(false, new UIElement[] { this.FirstInputItem, this.FirstInputSeparator });
				WpfUtil.SetVisibility(false, new UIElement[] { this.SecondInputItem, this.SecondInputSeparator });
				WpfUtil.SetVisibility(false, new UIElement[] { this.OutputItem, this.OutputSeparator });
				WpfUtil.SetVisibility(this.workspaceController.kyd() != null,
					new UIElement[] { this.PositionItem, this.PositionSeparator, this.SizeItem, this.SizeSeparator,
						this.ItemTitleItem, this.ItemTitleSeparator });
				if (this.workspaceController.kyd() != null)
				{
					this.ItemTitleText.Text = this.workspaceController.kyd().DisplayName;
					this.PositionText.Text = string.Format(ComponentUris.anh(-495878104),
						this.workspaceController.kyd().Left, this.workspaceController.kyd().Top);
					this.SizeText.Text = string.Format(ComponentUris.anh(-495878055),
						this.workspaceController.kyd().Width, this.workspaceController.kyd().Height);
				}
			}

			// IsVisible is also false when an ancestor is hidden. The tool tip carries the full
			// title only when DoesTextFit reports that it is cut off.
			if (this.ItemTitleItem.IsVisible)
			{
				if (WpfUtil.DoesTextFit(this.ItemTitleText.Text, this.ItemTitleText.MaxWidth, this.ItemTitleText.FontFamily,
						this.ItemTitleText.FontSize, this.ItemTitleText.Foreground))
					this.ItemTitleText.ToolTip = null;
				else
					this.ItemTitleText.ToolTip = this.ItemTitleText.Text;
			}

			// Null makes each counter recompute its own value.
			this.RefreshErrorCount(null);
			this.RefreshWarningCount(null);
			this.RefreshPendingWarnings();
		}

		private void RefreshSpaceInfo()
		{
			// Cleared first, so a missing server link or workspace path leaves the name empty and
			// the tool tip null.
			this.SpaceNameText.Text = string.Empty;
			string description = string.Empty;
			if (mp.fut())
			{
				if (ModuleEvents.fiu().SelectedServerLink != null)
				{
					this.SpaceNameText.Text = ModuleEvents.fiu().SelectedServerLink.SelectedSpaceName ?? string.Empty;
					description = StringUtil.LowercaseFirst(ModuleEvents.fiu().SelectedServerLink.Description);
				}
			}
			else if (!string.IsNullOrEmpty(mp.fuv()))
			{
				// A workspace path shows only its file name, and the full path goes into the tool
				// tip.
				this.SpaceNameText.Text = Path.GetFileName(mp.fuv()) ?? string.Empty;
				description = mp.fuv();
			}
			WpfUtil.SetToolTip(string.IsNullOrEmpty(description) ? null : ComponentUris.anh(-495878071) + description,
				new FrameworkElement[] { this.SpaceIcon, this.SpaceNameText });
		}

		private void RefreshModuleName()
		{
			// Empty when no module is selected, which also removes the tool tip.
			string moduleName = this.CurrentProject().SelectedModule != null
				? this.CurrentProject().SelectedModule.Name
				: string.Empty;
			this.ModuleNameText.Text = moduleName;
			WpfUtil.SetToolTip(string.IsNullOrEmpty(moduleName) ? null : ComponentUris.anh(-495878046) + moduleName,
				new FrameworkElement[] { this.ModuleIcon, this.ModuleNameText });
		}

		public void RefreshErrorCount(int? count)
		{
			// Null means compute from ParameterNames.bdo on kqm(). A count of 0 hides the item and
			// leaves its old text.
			if (!count.HasValue)
				count = ParameterNames.bdo(this.workspaceController.kqm());
			WpfUtil.SetVisibility(count > 0, new UIElement[] { this.ErrorCountItem });
			if (count > 0)
			{
				this.ErrorCountText.Text = count.ToString();
				this.ErrorCountIcon.ToolTip = ContractsUtil.QuantityString(count.Value, ComponentUris.anh(-495877992))
					+ ComponentUris.anh(-495878001);
			}
		}

		public void RefreshWarningCount(int? count)
		{
			if (!count.HasValue)
			{
				// When pp.hbh() is non-null the count is fixed at 1. Otherwise it is the length of
				// the collected errors for kqm().
				if (pp.hbh() != null)
					count = 1;
				else
					count = Morph.Engine.ModelServices.CollectErrors(new Morph.Engine.Model(this.workspaceController.kqm())).Length;
			}
			if (count > 0)
			{
				this.ErrorLink.LinkText = ContractsUtil.QuantityString(count.Value, ComponentUris.anh(-495854026));
				this.ErrorIcon.ToolTip = ContractsUtil.QuantityString(count.Value, ComponentUris.anh(-495877979));
			}
			// The error item stays visible while pending warnings exist, even at 0 errors.
			// NoErrorsText shows only at exactly 0.
			WpfUtil.SetVisibility(count > 0 || pp.hbl() > 0, new UIElement[] { this.ErrorItem });
			WpfUtil.SetVisibility(count == 0, new UIElement[] { this.NoErrorsText });
			WpfUtil.SetVisibility(count > 0, new UIElement[] { this.ErrorIcon, this.ErrorLink });
		}

		public void RefreshPendingWarnings()
		{
			WpfUtil.SetVisibility(pp.hbl() > 0, new UIElement[] { this.WarningItem });
			if (pp.hbl() > 0)
			{
				// The link passes 99 as the cap to QuantityWithPlus, while the tool tip uses the
				// full count through QuantityString.
				this.WarningLink.LinkText = ContractsUtil.QuantityWithPlus(pp.hbl(), 99, ComponentUris.anh(-495853881));
				WpfUtil.SetToolTip(ContractsUtil.QuantityString(pp.hbl(), ComponentUris.anh(-495853881)),
					new FrameworkElement[] { this.WarningIcon, this.WarningLink });
			}
		}

		private void SetInputInfo(TextBlock text, Image icon, string caption, int width, int length)
		{
			// Width and length use the same numeric format string. The tool tip joins the caption
			// with both quantities.
			text.Text = width.ToString(ComponentUris.anh(-495938472)) + ComponentUris.anh(-495877931)
				+ length.ToString(ComponentUris.anh(-495938472));
			WpfUtil.SetToolTip(caption + ComponentUris.anh(-495947377)
				+ ContractsUtil.QuantityString(width, ComponentUris.anh(-495911510)) + ComponentUris.anh(-495919209)
				+ ContractsUtil.QuantityString(length, ComponentUris.anh(-495966689)),
				new FrameworkElement[] { icon, text });
		}

		private void SetOutputInfo(ActionBase action)
		{
			if (!action.IsOutputValid)
				return;
			// Highlighting needs a calculated first input and an index above 0. For example, at
			// index 2 with 5 input columns and 4 output columns, columns get no.ghn(); index 0
			// always uses no.ghl().
			int index = action.Table.Actions.IndexOf(action);
			Dataset output = action.FirstOutput.Dataset;
			bool columnsChanged = false;
			bool rowsChanged = false;
			if (action.InputCount > 0 && action.IsFirstInputCalculated)
			{
				columnsChanged = index > 0 && action.FirstInput.Dataset.Fields.Length != output.Fields.Length;
				rowsChanged = index > 0 && action.FirstInput.Dataset.Length != output.Length;
			}
			this.OutputColumnsRun.Text = output.Fields.Length.ToString(ComponentUris.anh(-495938472));
			this.OutputColumnsRun.Foreground = columnsChanged ? no.ghn() : no.ghl();
			this.OutputRowsRun.Text = output.Length.ToString(ComponentUris.anh(-495938472));
			this.OutputRowsRun.Foreground = rowsChanged ? no.ghn() : no.ghl();
			WpfUtil.SetToolTip(ComponentUris.anh(-495877923)
				+ ContractsUtil.QuantityString(output.Fields.Length, ComponentUris.anh(-495911510)) + ComponentUris.anh(-495919209)
				+ ContractsUtil.QuantityString(output.Length, ComponentUris.anh(-495966689)),
				new FrameworkElement[] { this.OutputIcon, this.OutputText });
		}

		private void RefreshSelectedRow()
		{
			if (this.workspaceController.ksv() != null && this.workspaceController.ksv().DataGrid.pav() > -1)
			{
				// pav() is zero-based, so the displayed number is pav() + 1. A value of 0 shows
				// "1".
				string rowNumber = (this.workspaceController.ksv().DataGrid.pav() + 1).ToString(ComponentUris.anh(-495938472));
				this.SelectedRowText.Text = rowNumber;
				WpfUtil.SetToolTip(ComponentUris.anh(-495877950) + rowNumber,
					new FrameworkElement[] { this.SelectedRowIcon, this.SelectedRowText });
			}
		}

		private void OnErrorLinkClick(object sender, RoutedEventArgs e)
		{
			// The links and icons use the same pairing: the error side passes false, the warning
			// side passes true.
			this.ShowErrorList(false);
		}

		private void OnWarningLinkClick(object sender, RoutedEventArgs e)
		{
			this.ShowErrorList(true);
		}

		private void OnErrorIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.ShowErrorList(false);
		}

		private void OnWarningIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.ShowErrorList(true);
		}

		public async void ShowBusyIndicator(int count)
		{
			// An already visible bar is left alone. The 500 ms delay keeps short operations from
			// flashing the bar.
			if (this.BusyBar.IsVisible)
				return;
			this.busyIndicatorHidden = false;
			await Task.Delay(500);
			// A count of 1 uses a fixed text, and larger counts use a format string with the
			// count. For example, Show at 0 ms and Hide at 200 ms leaves the bar hidden.
			if (count == 1)
				this.BusyText.Text = ComponentUris.anh(-495876158);
			else
				this.BusyText.Text = string.Format(ComponentUris.anh(-495876109), count);
			if (!this.busyIndicatorHidden)
				WpfUtil.SetVisibility(true, new UIElement[] { this.BusyBar });
		}

		public void HideBusyIndicator()
		{
			// Setting the flag before hiding also stops a ShowBusyIndicator that is still in its
			// delay.
			this.busyIndicatorHidden = true;
			WpfUtil.SetVisibility(false, new UIElement[] { this.BusyBar });
		}

		private void InitializeRecentFiles()
		{
			// Recent-file entries are hosted in the RecentMenuHost menu items, and the handler
			// below runs when one is chosen.
			ModuleContext.eki().avi(this.RecentMenuHost.lpo().Items);
			ModuleContext.eki().avk(new ObjectEventHandler<Tuple<MenuItem, string>>((sender, args) =>
			{
				// A false result or a cancelled save prompt cancels. Otherwise obk(null) runs, and
				// pp.hce() runs for an AutoRun module, before loading.
				bool? result = this.GetCommands().obx(true);
				if (result != false && this.ConfirmSaveChanges())
				{
					this.GetCommands().obk(null);
					if (this.workspaceController.kqm().AutoRun)
						pp.hce();
					// Item2 of the chosen entry is the path. confirmSave is false because
					// ConfirmSaveChanges has already run above.
					this.LoadProjectFile(args.Object.Item2, false);
				}
			}));
		}

		public void UndoAction()
		{
			// Does nothing when si.ifn() is false, the same check that enables the Undo command.
			// The logger records si.ifq() before si.ifl() runs.
			if (!si.ifn())
				return;
			try
			{
				ErrorLogger.fbl(si.ifq());
				si.ifl();
				this.GetCommands().oca();
				this.RefreshStatusBar();
			}
			catch (Exception ex)
			{
				// Failures are reported through ModuleContext.ely with the command name, and the
				// window keeps running.
				ModuleContext.ely(ex, UndoCommand.Name);
			}
		}

		public void RedoAction()
		{
			// Mirror of UndoAction, using si.ifo, si.ifr and si.ifm.
			if (!si.ifo())
				return;
			try
			{
				ErrorLogger.fbm(si.ifr());
				si.ifm();
				this.GetCommands().oca();
				this.RefreshStatusBar();
			}
			catch (Exception ex)
			{
				ModuleContext.ely(ex, RedoCommand.Name);
			}
		}

		public void LockInput()
		{
			// Both members are paired with UnlockInput, which restores hit testing and clears the
			// flag.
			this.IsHitTestVisible = false;
			this.inputLocked = true;
		}

		public void UnlockInput()
		{
			this.IsHitTestVisible = true;
			this.inputLocked = false;
		}

		/// <summary>
		/// Preview runs before child controls see the key. When inputLocked is true, every key is
		/// swallowed here.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (this.inputLocked)
			{
				e.Handled = true;
				return;
			}
			bool control = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
			bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
			if (e.Key == Key.Tab)
			{
				// Ctrl+Tab and Ctrl+Shift+Tab go to ksz and kta when the editor is collapsed,
				// obv() is false and kxj() is false. Plain Tab always passes through.
				if (!this.IsEditorExpanded() && !this.GetCommands().obv() && !this.workspaceController.kxj())
				{
					if (control && shift)
					{
						this.workspaceController.kta();
						e.Handled = true;
					}
					else if (control)
					{
						this.workspaceController.ksz();
						e.Handled = true;
					}
				}
				else if (control)
				{
					// When those conditions fail, Ctrl+Tab is still marked handled, so the
					// TabControl does not switch tabs itself.
					e.Handled = true;
				}
			}
			else if (e.Key == Key.F2)
			{
				if (!this.IsEditorExpanded() && !this.GetCommands().obv())
				{
					// Ctrl+F2 calls ktb when kxj() is false. Otherwise, including Ctrl with kxj()
					// true, F2 starts title editing on ksp() if it is not null.
					if (control && !this.workspaceController.kxj())
					{
						this.workspaceController.ktb();
						e.Handled = true;
					}
					else
					{
						this.workspaceController.ksp()?.StartEditingTitle();
						e.Handled = true;
					}
				}
			}
			else if (e.Key == Key.Next)
			{
				// Ctrl+PageDown and Ctrl+PageUp go to navigator xqi and xqj, except when kxj() is
				// true.
				if (control && !this.workspaceController.kxj())
				{
					this.GetNavigator().xqi();
					e.Handled = true;
				}
			}
			else if (e.Key == Key.Prior)
			{
				if (control && !this.workspaceController.kxj())
				{
					this.GetNavigator().xqj();
					e.Handled = true;
				}
			}
			// The base call is made even for handled keys, so the rest of preview routing still
			// sees e.Handled.
			base.OnPreviewKeyDown(e);
		}

		private void RestoreWindowPlacement()
		{
			WindowState state = ModuleContext.eka().MainWindowState;
			// A window saved while minimized reopens as Normal.
			if (state == WindowState.Minimized)
				state = WindowState.Normal;
			this.WindowState = state;
			// Saved bounds are applied only in the Normal state. A maximized window keeps its
			// default restore bounds.
			if (this.WindowState == WindowState.Normal)
				WindowPlacement.bbk(this, ModuleContext.eka().MainWindowLocationAndSize, false);
			this.workspaceController.kyf();
		}

		private void SaveWindowPlacement()
		{
			ModuleContext.eka().MainWindowState = this.WindowState;
			// Bounds are saved only in the Normal state, so closing while maximized keeps the last
			// normal bounds.
			if (this.WindowState == WindowState.Normal)
				WindowPlacement.bbm(this, ModuleContext.eka().MainWindowLocationAndSize);
			this.workspaceController.kyg();
		}

		private void OnLogoMouseDown(object sender, MouseButtonEventArgs e)
		{
			ModuleContext.emt();
		}

		private void OnFirstLinkMouseDown(object sender, MouseButtonEventArgs e)
		{
			ModuleContext.enb();
		}

		private void OnSecondLinkMouseDown(object sender, MouseButtonEventArgs e)
		{
			ModuleContext.ena();
		}

		private void InitializeAboutInfo()
		{
			this.ProductNameText.Text = WpfUtil.GetApplicationProductName();
			this.CopyrightText.Text = WpfUtil.GetApplicationCopyright();
			this.VersionText.Text = ComponentUris.anh(-495877898) + WpfUtil.GetApplicationVersionString();
		}

		public void RefreshExplorer()
		{
			this.ExplorerHost.rsz();
		}

		private void InitializeToolTips()
		{
			// The children are copied into a list first. Controls whose command name is accepted
			// by ie.dup get the shared tool tip, as do controls whose own Name is accepted.
			foreach (Control control in new List<Control>(WpfUtil.FindLogicalChildren<ButtonBase>(this.MainTabs)))
			{
				RoutedCommand command = (RoutedCommand)((ButtonBase)control).Command;
				if (command != null && ie.dup(command.Name))
				{
					dje_zFV6JM93XSFKD4LTEN5M3RDGJW8RA_ejd parent =
						WpfUtil.FindParentByType<dje_zFV6JM93XSFKD4LTEN5M3RDGJW8RA_ejd>(control);
					// A button inside a dje_zFV6JM93XSFKD4LTEN5M3RDGJW8RA_ejd ancestor gets no
					// tool tip itself; the ancestor gets it instead.
					if (parent == null)
					{
						control.ToolTip = this.commandToolTip;
						control.ToolTipOpening += this.OnToolTipOpening;
					}
					else
					{
						parent.ToolTip = this.commandToolTip;
						parent.ToolTipOpening += this.OnToolTipOpening;
					}
				}
				else if (ie.dup(control.Name))
				{
					control.ToolTip = this.commandToolTip;
					control.ToolTipOpening += this.OnToolTipOpening;
				}
			}
		}

		private void OnToolTipOpening(object sender, ToolTipEventArgs e)
		{
			RoutedCommand command = null;
			// Matches InitializeToolTips: the ancestor exposes its command through
			// dje_zTX9F56VV_ejd, and the button through Command.
			if (sender is dje_zFV6JM93XSFKD4LTEN5M3RDGJW8RA_ejd)
				command = (RoutedCommand)((dje_zFV6JM93XSFKD4LTEN5M3RDGJW8RA_ejd)sender).dje_zTX9F56VV_ejd;
			else
				command = (RoutedCommand)((ButtonBase)sender).Command;

			if (command != null)
			{
				// Only Undo and Redo get a detail string, from si.ifs and si.ift. Controls without
				// a command are described by their Name.
				string detail = string.Empty;
				if (command.Name == UndoCommand.Name)
					detail = si.ifs();
				else if (command.Name == RedoCommand.Name)
					detail = si.ift();
				this.commandToolTip.Content = ie.dur(command.Name, detail);
				return;
			}
			this.commandToolTip.Content = ie.dur(((Control)sender).Name, string.Empty);
		}

		public bool IsEditorExpanded()
		{
			return this.editorExpanded;
		}

		private void SetEditorExpanded(bool value)
		{
			this.editorExpanded = value;
		}

		public void ExpandEditor()
		{
			if (this.IsEditorExpanded())
				return;
			// The flag is set before the selection changes. The SelectionChanged that follows
			// reaches ExpandEditor again, which then returns early.
			this.SetEditorExpanded(true);
			this.editorRow.Height = new GridLength(1d, GridUnitType.Star);
			this.workRow.Height = new GridLength(0d);
			this.statusRow.Height = new GridLength(0d);
			this.MainTabs.SelectedItem = this.EditorTab;
		}

		public void CollapseEditor(bool selectModelTab)
		{
			if (!this.IsEditorExpanded())
				return;
			this.SetEditorExpanded(false);
			// The editor row gets a fixed height of 100 and the work row takes the remaining
			// space. The status row is shown again through Auto, since ExpandEditor set it to 0.
			this.editorRow.Height = new GridLength(100d);
			this.workRow.Height = new GridLength(1d, GridUnitType.Star);
			this.statusRow.Height = GridLength.Auto;
			// Selecting ModelTab raises SelectionChanged, and the nested CollapseEditor(false)
			// call returns early because the flag is already cleared.
			if (selectModelTab)
			{
				this.MainTabs.SelectedItem = this.ModelTab;
				this.ModelTab.Focus();
			}
		}

		private void ShowStartupScreenIfNeeded()
		{
			// When FirstScreenCompleted is false, only StartupScreenHost is shown until
			// OnStartupScreenCompleted reverses this.
			if (!ModuleContext.eka().FirstScreenCompleted)
			{
				WpfUtil.SetVisibility(false, new UIElement[] { this.MainTabs, this.workspaceController, this.StatusBar });
				WpfUtil.SetVisibility(true, new UIElement[] { this.StartupScreenHost });
			}
		}

		private void OnStartupScreenCompleted(object sender, EventArgs e)
		{
			WpfUtil.SetVisibility(false, new UIElement[] { this.StartupScreenHost });
			WpfUtil.SetVisibility(true, new UIElement[] { this.MainTabs, this.workspaceController, this.StatusBar });
			// Completing the first screen leaves the editor expanded. ExplorerHost.rtg runs only
			// when StartupScreenHost.iov() is true.
			this.ExpandEditor();
			if (this.StartupScreenHost.iov())
				this.ExplorerHost.rtg();
		}

		public void OnActionsChanged(object sender, EventArgs e)
		{
			// Invoke runs RefreshNews on the UI thread and blocks the calling thread until it
			// finishes.
			this.Dispatcher.Invoke(new Action(this.RefreshNews));
		}

		private void OnTogglePanelClick(object sender, RoutedEventArgs e)
		{
			// Sets kyq to the opposite of kyp(), so each click flips the panel state.
			this.workspaceController.kyq(!this.workspaceController.kyp());
		}

		private void OnSpaceChanged(object sender, EventArgs e)
		{
			this.RefreshSpaceInfo();
		}

		private void OnWorkspaceChanged(object sender, EventArgs e)
		{
			this.RefreshSpaceInfo();
		}

		private void ActivateEditorDelayed(object state)
		{
			// Runs on a pool thread queued by OnTabSelectionChanged. After the sleep, the sk call
			// is marshalled back to the UI thread.
			Thread.Sleep(100);
			this.Dispatcher.Invoke(new Action(() => sk.igw()));
		}

		private void DeactivateEditorDelayed(object state)
		{
			Thread.Sleep(100);
			this.Dispatcher.Invoke(new Action(() => sk.igv()));
		}

		private void GenerateDocumentationCore()
		{
			// Same save gate as UploadModel. DocumentationChecker.qjn must then pass before the
			// path from om.gqf is opened with Process.Start.
			if (string.IsNullOrEmpty(this.CurrentProject().FilePath) || this.CurrentProject().IsChanged)
			{
				if (!Dialogs.fpm(ComponentUris.anh(-495874292), this))
					return;
				if (!this.SaveProject(false))
					return;
			}
			if (!DocumentationChecker.qjn(this.CurrentProject()))
				return;
			ErrorLogger.fbn();
			try
			{
				System.Diagnostics.Process.Start(om.gqf(this.CurrentProject(), mp.fuh()));
			}
			catch (DocumentationException ex)
			{
				// A DocumentationException message is shown as is. Any other failure is logged and
				// shown with a prefix.
				Dialogs.fpl(ex.Message, this);
			}
			catch (Exception ex)
			{
				ErrorLogger.fcj(ex, null);
				Dialogs.fpl(ComponentUris.anh(-495874197) + ex.Message, this);
			}
		}

		private void UploadModelCore()
		{
			ModelUploader.ugi(this.CurrentProject());
		}

		private void SendDatasetCore()
		{
			// Sends the dataset of the current action's first output, named after ksu().Name.
			// SendDataset checks only ksv(), not ktc().
			DatasetWriter.wdw(this.workspaceController.ktc().FirstOutput.Dataset, this.workspaceController.ksu().Name);
		}

		private void ShowDataConnectorsCore()
		{
			// The editor is collapsed before obx. A false result aborts, and a declined import
			// dialog adds nothing.
			this.CollapseEditor(true);
			bool? result = this.GetCommands().obx(true);
			if (result == false)
				return;

			gx sourceKind;
			string filePath;
			Dataset dataset;
			string datasetName;
			DataConnectorDefinition connector;
			bool useConnector;
			if (ImportDialogService.qng(this.GetSelectedModule(), out sourceKind, out filePath, out dataset,
					out datasetName, out connector, out useConnector))
			{
				if (sourceKind == gx.Dataset)
				{
					// A dataset source with no name goes to kua. A named one goes to kub with its
					// name.
					if (string.IsNullOrEmpty(datasetName))
					{
						this.workspaceController.kua(dataset);
						return;
					}
					this.workspaceController.kub(datasetName, dataset);
					return;
				}
				// File sources use the path-only constructor. Other sources pass useConnector and
				// the connector definition as well.
				ImportDatasetAction action = sourceKind == gx.File
					? new ImportDatasetAction(filePath)
					: new ImportDatasetAction(useConnector, connector, filePath);
				action.IsEdited = true;
				// The action is marked edited and added with the file name as title, passing true
				// and false where OpenFileAsync passes false and isStartup.
				this.workspaceController.ktx(action, null, Path.GetFileName(filePath), true, false);
			}
		}

		private void RefreshNews()
		{
			// Redraws the explorer news from ModuleContext.ekw(), the same object whose collection
			// triggers this method.
			this.ExplorerHost.rte(ModuleContext.ekw());
		}
	}
}
