/*
 * Implements the application's main window. Its static routed commands pass through
 * OnCanExecuteCommand and OnExecuteCommand, which identify each command by its Strings.apm name
 * and hand the work to Workspace, to the action pane from GetProjectController, to the module tree
 * from GetNavigator, or to this class's project methods. The window holds the current Project in
 * one field and replaces it through NewProject and LoadProjectFile, which both end in SetProject
 * and InitializeProjectView; ConfirmSaveChanges and SaveProject decide whether unsaved edits allow
 * the switch. OnTabSelectionChanged, the Switch and view methods and the bottom-panel methods keep
 * MainTabs, the workspace modes and the row layout in step. The status bar, title and toolbar are
 * recomputed from project and workspace state after each dispatched command and in the
 * mode-switching methods, while OnClosing cancels the close when the action pane or the save
 * prompt declines.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;

namespace Workbench
{
	internal sealed partial class MainWindow : System.Windows.Window, IMainHost
	{
		/// <summary>
		/// The last tab OnTabSelectionChanged accepted. It is written at the end of each accepted
		/// change and put back when wxq refuses a switch to DataTab, TableTab or ActionsTab.
		/// </summary>
		private System.Windows.Controls.TabItem previousTab;
		/// <summary>
		/// The open project, null until NewProject or LoadProjectFile calls SetProject. Most
		/// readers go through GetProject, and RefreshStatusBar and ConfirmSaveChanges return early
		/// when it is null.
		/// </summary>
		private Morph.CSContracts.Project project = null;
		/// <summary>
		/// Set by HideProgress so that a ShowProgressAsync call still waiting out its 500 ms delay
		/// does not reveal the progress item afterwards.
		/// </summary>
		private bool progressHidden = false;
		/// <summary>
		/// Set by BlockInput together with IsHitTestVisible = false. Hit testing only stops mouse
		/// input, so OnPreviewKeyDown checks this flag to swallow keys as well.
		/// </summary>
		private bool inputBlocked = false;
		/// <summary>
		/// One ToolTip instance shared by every control AttachCommandToolTips wires up. Its Content
		/// is rewritten in OnCommandToolTipOpening just before each display.
		/// </summary>
		private System.Windows.Controls.ToolTip commandToolTip = new System.Windows.Controls.ToolTip();
		/// <summary>
		/// Records which row layout OpenBottomPanel and CloseBottomPanel last applied. Both set it
		/// before touching MainTabs, so the selection change they may cause re-enters them and
		/// returns at once.
		/// </summary>
		private bool bottomPanelOpen = false;

		/// <summary>
		/// InitializeComponent must run first because every later call uses named elements such as
		/// Workspace, ToolboxView and CanvasView. Workspace is then passed to the helpers, and its
		/// controller is set to this window before the module bar, navigator and gestures are
		/// wired. The saved window layout is restored and the recent-files menu hooked up before
		/// the window is shown. The three callbacks registered near the end all refresh the server
		/// part of the status bar, and ShowWelcomeIfNeeded runs last so it can hide controls the
		/// earlier steps prepared.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			Icon = AppContext.hfx();
			sa.ifq(false, null);
			SetProductInfo();
			ps.hia(Workspace);
			CommandHistory.czw(Workspace);
			DataGridColumnWriter.cdi(Workspace);
			GetProjectController().wwy(Workspace);
			Workspace.SetController(this);
			Workspace.ModuleBar().qpn(ToolboxView);
			Workspace.ModuleBar().qpi(CanvasView);
			GetNavigator().kpz(Workspace);
			GetNavigator().kpx(this);
			RegisterInputGestures();
			RestoreWindowLayout();
			InitializeRecentFiles();
			jh.err(OnServerLinkChanged);
			jh.ert(OnServerSpaceChanged);
			ConnectorRegistry.gfz(OnConnectorsChanged);
			ShowWelcomeIfNeeded();
		}

		/// <summary>
		/// Commands are static and shared by all windows, and each name comes from Strings.apm with
		/// a numeric key. OnCanExecuteCommand, OnExecuteCommand and the tooltip code identify a
		/// command only by comparing its Name with Strings.apm of the same key. Gestures are added
		/// later by RegisterInputGestures, and the Delete gesture moves between
		/// DeleteSelectionCommand and DeleteReportObjectCommand in UpdateToolbarState.
		/// </summary>
		public static RoutedCommand ToggleAutoRunCommand = new RoutedCommand(Strings.apm(155970663), typeof(MainWindow));
		public static RoutedCommand CalculateCommand = new RoutedCommand(Strings.apm(155970581), typeof(MainWindow));
		public static RoutedCommand CalculateAllCommand = new RoutedCommand(Strings.apm(155970591), typeof(MainWindow));
		public static RoutedCommand ResetModelCommand = new RoutedCommand(Strings.apm(155970575), typeof(MainWindow));
		public static RoutedCommand ShowOptionsCommand = new RoutedCommand(Strings.apm(155970623), typeof(MainWindow));
		public static RoutedCommand GenerateDocumentationCommand = new RoutedCommand(Strings.apm(155970770), typeof(MainWindow));
		public static RoutedCommand PublishProjectCommand = new RoutedCommand(Strings.apm(155970766), typeof(MainWindow));
		public static RoutedCommand OpenProjectFolderCommand = new RoutedCommand(Strings.apm(155970812), typeof(MainWindow));
		public static RoutedCommand RefreshThumbnailCommand = new RoutedCommand(Strings.apm(155970797), typeof(MainWindow));
		public static RoutedCommand OpenSourceTabCommand = new RoutedCommand(Strings.apm(155970691), typeof(MainWindow));
		public static RoutedCommand DuplicateActionCommand = new RoutedCommand(Strings.apm(155970737), typeof(MainWindow));
		public static RoutedCommand DuplicateAllActionsCommand = new RoutedCommand(Strings.apm(155970723), typeof(MainWindow));
		public static RoutedCommand ToggleCalculatedCommand = new RoutedCommand(Strings.apm(155971423), typeof(MainWindow));
		public static RoutedCommand DeleteSelectionCommand = new RoutedCommand(Strings.apm(155906378), typeof(MainWindow));
		public static RoutedCommand ResetViewCommand = new RoutedCommand(Strings.apm(155869246), typeof(MainWindow));
		public static RoutedCommand AddMarkerCommand = new RoutedCommand(Strings.apm(155876001), typeof(MainWindow));
		public static RoutedCommand AddMultipleCommand = new RoutedCommand(Strings.apm(155971441), typeof(MainWindow));
		public static RoutedCommand AddDataSourceCommand = new RoutedCommand(Strings.apm(155971428), typeof(MainWindow));
		public static RoutedCommand FitColumnsCommand = new RoutedCommand(Strings.apm(155971350), typeof(MainWindow));
		public static RoutedCommand ShowBrowserCommand = new RoutedCommand(Strings.apm(155971337), typeof(MainWindow));
		public static RoutedCommand ShowFullBrowserCommand = new RoutedCommand(Strings.apm(155971384), typeof(MainWindow));
		public static RoutedCommand ExpandTreeCommand = new RoutedCommand(Strings.apm(155971541), typeof(MainWindow));
		public static RoutedCommand CollapseTreeCommand = new RoutedCommand(Strings.apm(155971525), typeof(MainWindow));
		public static RoutedCommand ToggleQuickViewCommand = new RoutedCommand(Strings.apm(155971574), typeof(MainWindow));
		public static RoutedCommand AdvanceStepCommand = new RoutedCommand(Strings.apm(155971558), typeof(MainWindow));
		public static RoutedCommand InsertRowCommand = new RoutedCommand(Strings.apm(155971482), typeof(MainWindow));
		public static RoutedCommand MoveRightCommand = new RoutedCommand(Strings.apm(155971504), typeof(MainWindow));
		public static RoutedCommand RenameFieldCommand = new RoutedCommand(Strings.apm(155971497), typeof(MainWindow));
		public static RoutedCommand SortAscendingCommand = new RoutedCommand(Strings.apm(155971162), typeof(MainWindow));
		public static RoutedCommand UndoCommand = new RoutedCommand(Strings.apm(155876796), typeof(MainWindow));
		public static RoutedCommand RedoCommand = new RoutedCommand(Strings.apm(155876777), typeof(MainWindow));
		public static RoutedCommand ApplyFilterCommand = new RoutedCommand(Strings.apm(155971151), typeof(MainWindow));
		public static RoutedCommand ClearFiltersCommand = new RoutedCommand(Strings.apm(155971169), typeof(MainWindow));
		public static RoutedCommand ClearSelectionCommand = new RoutedCommand(Strings.apm(155971088), typeof(MainWindow));
		public static RoutedCommand ResetZoomCommand = new RoutedCommand(Strings.apm(155971080), typeof(MainWindow));
		public static RoutedCommand RefreshCatalogCommand = new RoutedCommand(Strings.apm(155971129), typeof(MainWindow));
		public static RoutedCommand DeleteReportObjectCommand = new RoutedCommand(Strings.apm(155971119), typeof(MainWindow));
		public static RoutedCommand MoveUpCommand = new RoutedCommand(Strings.apm(155971270), typeof(MainWindow));
		public static RoutedCommand MoveDownCommand = new RoutedCommand(Strings.apm(155971320), typeof(MainWindow));
		public static RoutedCommand PasteFormatCommand = new RoutedCommand(Strings.apm(155971304), typeof(MainWindow));
		public static RoutedCommand CopyDataCommand = new RoutedCommand(Strings.apm(155867185), typeof(MainWindow));
		public static RoutedCommand ShowProductInfoCommand = new RoutedCommand(Strings.apm(155971226), typeof(MainWindow));
		public static RoutedCommand CloseWindowCommand = new RoutedCommand(Strings.apm(155971213), typeof(MainWindow));
		public static RoutedCommand ShowHelpCommand = new RoutedCommand(Strings.apm(155971254), typeof(MainWindow));
		public static RoutedCommand ShowContextHelpCommand = new RoutedCommand(Strings.apm(155971235), typeof(MainWindow));
		public static RoutedCommand ShowReleaseNotesCommand = new RoutedCommand(Strings.apm(155854106), typeof(MainWindow));
		public static RoutedCommand OpenManagerCommand = new RoutedCommand(Strings.apm(155969876), typeof(MainWindow));
		public static RoutedCommand ShowDialogsCommand = new RoutedCommand(Strings.apm(155969862), typeof(MainWindow));
		public static RoutedCommand ShowTutorialCommand = new RoutedCommand(Strings.apm(155880546), typeof(MainWindow));

		/// <summary>
		/// The action pane that sits on Workspace. Most gating calls in this class, such as wxq,
		/// wxo and wwz, go through it.
		/// </summary>
		public ActionPaneControl GetProjectController()
		{
			return Workspace.actionPane;
		}

		/// <summary>
		/// The module tree hosted by Workspace, used for module selection, for Ctrl+PageDown/PageUp
		/// and for the expand and collapse commands.
		/// </summary>
		public ModuleTreeControl GetNavigator()
		{
			return Workspace.moduleTree;
		}

		/// <summary>
		/// Cleanup only runs when AppContext.hdk() is false; otherwise the close goes straight to
		/// the base class. The workspace is cleared before the two checks, and either a false from
		/// wxq(true) or a declined or failed save in ConfirmSaveChanges cancels the close. Only
		/// after both pass is the controller disposed and the window layout stored, so a cancelled
		/// close keeps the controller alive.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (false == AppContext.hdk())
			{
				Workspace.ClearSelection();
				Workspace.ClearWorkspace();
				if (GetProjectController().wxq(true) == false)
				{
					e.Cancel = true;
					return;
				}
				if (ConfirmSaveChanges() == false)
				{
					e.Cancel = true;
					return;
				}
				GetProjectController().Dispose();
				StoreWindowLayout();
			}
			base.OnClosing(e);
		}

		/// <summary>
		/// Handles Ctrl+Tab, Ctrl+Shift+Tab, F2 and Ctrl+PageDown/PageUp before child controls see
		/// them. While input is blocked the event is marked handled and the key checks below are
		/// skipped.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Marking the preview event handled also makes the paired bubbling KeyDown arrive
			// already handled, so controls below the window do not act on the key.
			if (inputBlocked == true)
			{
				e.Handled = true;
				base.OnPreviewKeyDown(e);
				return;
			}
			bool isCtrl = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
			bool isShift = ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
			if (e.Key == Key.Tab)
			{
				// Tab switching only acts when the bottom panel is closed, the action pane reports
				// wxo() false and Workspace.mmp() is false. Ctrl+Shift is tested before Ctrl alone
				// because Ctrl is also set when Shift is held. Ctrl+Shift+Tab goes to mif,
				// Ctrl+Tab goes to mie, and plain Tab is left for normal focus movement.
				if (false == IsBottomPanelOpen() && GetProjectController().wxo() == false && Workspace.mmp() == false)
				{
					if (isCtrl & isShift)
					{
						Workspace.mif();
						e.Handled = true;
					}
					else if (isCtrl)
					{
						Workspace.mie();
						e.Handled = true;
					}
				}
				else
				{
					// In any other state Ctrl+Tab and Ctrl+Shift+Tab are still marked handled, so
					// MainTabs does not cycle its tabs on these keys.
					if (isCtrl || (isCtrl & isShift))
					{
						e.Handled = true;
					}
				}
			}
			else if (e.Key == Key.F2)
			{
				// F2 needs the panel closed and wxo() false. Ctrl+F2 goes to mig only while mmp()
				// is false; plain F2, and Ctrl+F2 while mmp() is true, both fall through to mih.
				// For example, Ctrl+F2 with mmp() true calls mih, not mig.
				if (IsBottomPanelOpen() == false && GetProjectController().wxo() == false)
				{
					if (isCtrl && Workspace.mmp() == false)
					{
						Workspace.mig();
						e.Handled = true;
					}
					else
					{
						Workspace.mih();
						e.Handled = true;
					}
				}
			}
			else if (e.Key == Key.Next)
			{
				// Key.Next and Key.Prior are WPF's names for PageDown and PageUp. With Ctrl held
				// and mmp() false they step the module tree through kqi and kqj; without Ctrl they
				// pass through untouched.
				if (isCtrl && Workspace.mmp() == false)
				{
					GetNavigator().kqi();
					e.Handled = true;
				}
			}
			else if (e.Key == Key.Prior)
			{
				if (isCtrl && Workspace.mmp() == false)
				{
					GetNavigator().kqj();
					e.Handled = true;
				}
			}
			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// Runs once the window's tree is built. The startup file is opened before the status bar
		/// refresh so the bar reflects whatever project results, and WpfUtil.DoEvents lets queued
		/// dispatcher work run before focus goes to the selected tab. The history collection's
		/// CollectionChanged is then hooked to OnHistoryChanged, and hhq is called only when the
		/// EnableNews setting is true.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			StartView.lra();
			AttachCommandToolTips();
			OpenStartupFile();
			RefreshStatusBar();
			Morph.CSContracts.Util.WpfUtil.DoEvents();
			TabItem selecteditem = MainTabs.SelectedItem as TabItem;
			if (selecteditem != null)
			{
				selecteditem.Focus();
			}
			AppContext.hec().ckd();
			AppContext.hea().hhm().CollectionChanged += new NotifyCollectionChangedEventHandler(OnHistoryChanged);
			if (AppContext.hde().EnableNews == true)
			{
				AppContext.hea().hhq();
			}
		}

		/// <summary>
		/// Adds keyboard shortcuts to the static commands: for example, F5 for CalculateCommand,
		/// Ctrl+F5 for CalculateAllCommand and Ctrl+Shift+B for ShowFullBrowserCommand. The Delete
		/// key is not added here; UpdateToolbarState assigns it depending on Workspace.mmz().
		/// </summary>
		private void RegisterInputGestures()
		{
			OpenSourceTabCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));
			ShowBrowserCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control));
			ShowFullBrowserCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control | ModifierKeys.Shift));
			CalculateCommand.InputGestures.Add(new KeyGesture(Key.F5));
			CalculateAllCommand.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Control));
			ShowOptionsCommand.InputGestures.Add(new KeyGesture(Key.F6));
			UndoCommand.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
			RedoCommand.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));
			CopyDataCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
			DuplicateActionCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
			DuplicateAllActionsCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift));
			AddMarkerCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control));
			AddMultipleCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control | ModifierKeys.Shift));
			ToggleQuickViewCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
			ShowContextHelpCommand.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.Shift));
			ShowHelpCommand.InputGestures.Add(new KeyGesture(Key.F1));
			ShowDialogsCommand.InputGestures.Add(new KeyGesture(Key.F7));
			ShowTutorialCommand.InputGestures.Add(new KeyGesture(Key.F8));
		}

		/// <summary>
		/// Answers CanExecute by comparing the command's Name with Strings.apm of each command's
		/// key, so a command matches the branch whose key equals the one used to create it. Before
		/// IsInitialized becomes true the method returns without setting CanExecute, which WPF
		/// treats as disabled. Names with no branch, such as CloseWindowCommand or ShowHelpCommand,
		/// fall through to true.
		/// </summary>
		private void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			if (IsInitialized == false)
			{
				return;
			}
			// Only the DeleteSelectionCommand branch uses this: deletion is disabled while the
			// action pane reports wxo() true, even if Workspace.mir() allows it.
			bool isBusy = GetProjectController().wxo();
			string name = ((RoutedCommand)e.Command).Name;
			// Key 155969919 is the command OnExecuteCommand handles with SaveProject(false). It is
			// enabled only when a project exists and has unsaved changes.
			if (name == Strings.apm(155969919))
			{
				e.CanExecute = (GetProject() != null) && GetProject().IsChanged;
				return;
			}
			if (name == Strings.apm(155970581))
			{
				e.CanExecute = Workspace.mha();
				return;
			}
			// CalculateAllCommand, GenerateDocumentationCommand and PublishProjectCommand share
			// one rule: the project must contain model objects.
			if (name == Strings.apm(155970591) || name == Strings.apm(155970770) || name == Strings.apm(155970766))
			{
				e.CanExecute = HasModelObjects();
				return;
			}
			if (name == Strings.apm(155970812))
			{
				e.CanExecute = CanOpenProjectFolder();
				return;
			}
			if (name == Strings.apm(155970575))
			{
				e.CanExecute = Workspace.mhb();
				return;
			}
			if (name == Strings.apm(155876796))
			{
				e.CanExecute = CommandHistory.daa();
				return;
			}
			if (name == Strings.apm(155876777))
			{
				e.CanExecute = CommandHistory.dab();
				return;
			}
			if (name == Strings.apm(155867185))
			{
				e.CanExecute = Workspace.mmc();
				return;
			}
			if (name == Strings.apm(155906378))
			{
				e.CanExecute = Workspace.mir() && (false == isBusy);
				return;
			}
			if (name == Strings.apm(155869246))
			{
				e.CanExecute = Workspace.mjm();
				return;
			}
			if (name == Strings.apm(155876001))
			{
				e.CanExecute = Workspace.mjo();
				return;
			}
			// ShowBrowserCommand and ShowFullBrowserCommand both need a current action whose
			// output is valid. A null action short-circuits before IsOutputValid is read.
			if (name == Strings.apm(155971337) || name == Strings.apm(155971384))
			{
				e.CanExecute = (Workspace.CurrentAction() != null) && Workspace.CurrentAction().IsOutputValid;
				return;
			}
			if (name == Strings.apm(155971428))
			{
				e.CanExecute = Workspace.mhe();
				return;
			}
			if (name == Strings.apm(155971350))
			{
				e.CanExecute = Workspace.mhf();
				return;
			}
			if (name == Strings.apm(155971574))
			{
				e.CanExecute = Workspace.CanRunAction();
				return;
			}
			if (name == Strings.apm(155971558))
			{
				e.CanExecute = Workspace.mju();
				return;
			}
			if (name == Strings.apm(155971482))
			{
				e.CanExecute = Workspace.mkf();
				return;
			}
			if (name == Strings.apm(155971504))
			{
				e.CanExecute = Workspace.mkg();
				return;
			}
			if (name == Strings.apm(155971497))
			{
				e.CanExecute = Workspace.mkm();
				return;
			}
			if (name == Strings.apm(155971162))
			{
				e.CanExecute = Workspace.mko();
				return;
			}
			if (name == Strings.apm(155971151))
			{
				e.CanExecute = Workspace.mmj();
				return;
			}
			if (name == Strings.apm(155971169))
			{
				e.CanExecute = Workspace.mmk();
				return;
			}
			if (name == Strings.apm(155971119))
			{
				e.CanExecute = Workspace.mne();
				return;
			}
			if (name == Strings.apm(155971088))
			{
				e.CanExecute = Workspace.mmp();
				return;
			}
			e.CanExecute = true;
		}

		/// <summary>
		/// Runs every command through three guarded stages before dispatching by name. First, save
		/// and calculation commands may be vetoed by the object from wyg() when wxw() is true, and
		/// calculation is also stopped when wyb() is true and wxr() is false. Second, most commands
		/// must pass wxq. Third, wxp(false) is called and the branch matching the name key runs.
		/// Any stage that returns early skips the final requery and status bar refresh.
		/// </summary>
		private void OnExecuteCommand(object sender, ExecutedRoutedEventArgs e)
		{
			string name = ((RoutedCommand)e.Command).Name;
			// Keys 155969919 and 155969896 are the SaveProject(false) and SaveProject(true)
			// branches below. The veto call receives the selected module's AutoRun flag as its
			// third argument.
			if (Morph.CSContracts.Util.HelperUtil.IsOneOf(name, Strings.apm(155969919), Strings.apm(155969896)))
			{
				if (GetProjectController().wxw() == true)
				{
					if (GetProjectController().wyg().__n70d6968040afff894c45e556(false, false, GetSelectedModule().AutoRun) == false)
					{
						return;
					}
				}
			}
			// ToggleAutoRunCommand joins CalculateCommand and CalculateAllCommand here only when
			// AutoRun is currently off, that is, when the toggle is about to turn it on and call
			// AutoRunService.fcs(). Turning it off skips both checks.
			if (Morph.CSContracts.Util.HelperUtil.IsOneOf(name, Strings.apm(155970581), Strings.apm(155970591)) || (name == Strings.apm(155970663) && GetSelectedModule().AutoRun == false))
			{
				if (GetProjectController().wxw() == true)
				{
					if (GetProjectController().wyg().__n70d6968040afff894c45e556(true, false, false) == false)
					{
						return;
					}
				}
				if (GetProjectController().wyb() && false == GetProjectController().wxr())
				{
					return;
				}
			}
			// Every command except the ten listed here must pass wxq first. The ten are close,
			// undo, redo, delete selection, AdvanceStep, help, apply filter, clear filters, fit
			// columns and the auto-run toggle. allowTemporary is true only for documentation,
			// publish, dialogs and options.
			if (false == Morph.CSContracts.Util.HelperUtil.IsOneOf(name, Strings.apm(155971213), Strings.apm(155876796), Strings.apm(155876777), Strings.apm(155906378), Strings.apm(155971558), Strings.apm(155971254), Strings.apm(155971151), Strings.apm(155971169), Strings.apm(155971350), Strings.apm(155970663)))
			{
				bool allowTemporary = Morph.CSContracts.Util.HelperUtil.IsOneOf(name, Strings.apm(155970770), Strings.apm(155969862), Strings.apm(155970623), Strings.apm(155970766));
				if (GetProjectController().wxq(allowTemporary) == false)
				{
					return;
				}
			}
			// Reached only after every guard has passed; InitializeProjectView makes the same
			// wxp(false) call.
			GetProjectController().wxp(false);
			// The branch is chosen by key alone, so what a command does is decided here rather
			// than by its field name. For example, AdvanceStepCommand's key runs
			// Workspace.DeleteSelectedActions, InsertRowCommand's runs MoveActionsLeft and
			// MoveDownCommand's runs Workspace.EditPageSetup. Keys 155969815 and 155869044 lead to
			// NewProject(true) and OpenProjectDialog().
			if (name == Strings.apm(155969815))
			{
				NewProject(true);
			}
			else if (name == Strings.apm(155869044))
			{
				OpenProjectDialog();
			}
			else if (name == Strings.apm(155969919))
			{
				SaveProject(false);
			}
			else if (name == Strings.apm(155969896))
			{
				SaveProject(true);
			}
			else if (name == Strings.apm(155970663))
			{
				ToggleAutoRun();
			}
			else if (name == Strings.apm(155970581))
			{
				SetAutoRunState(false);
			}
			else if (name == Strings.apm(155970591))
			{
				SetAutoRunState(true);
			}
			else if (name == Strings.apm(155970575))
			{
				Workspace.mhc();
			}
			else if (name == Strings.apm(155970623))
			{
				FileCommands.wpn();
			}
			else if (name == Strings.apm(155969862))
			{
				ShellDialogs.ozu(null);
			}
			else if (name == Strings.apm(155970770))
			{
				RequestDocumentation();
			}
			else if (name == Strings.apm(155970766))
			{
				OpenProjectDocumenter();
			}
			else if (name == Strings.apm(155970812))
			{
				OpenProjectFolder();
			}
			else if (name == Strings.apm(155970797))
			{
				UpdateThumbnail();
			}
			else if (name == Strings.apm(155906378))
			{
				Workspace.mis();
			}
			else if (name == Strings.apm(155970737))
			{
				// While Workspace.mnx() is true, duplication is delegated to the module bar.
				// Otherwise the workspace duplicates with both flags false, while
				// DuplicateAllActionsCommand below passes true for both.
				if (Workspace.mnx() == true)
				{
					Workspace.ModuleBar().qps(false);
				}
				else
				{
					Workspace.mjf(false, false);
				}
			}
			else if (name == Strings.apm(155970723))
			{
				Workspace.mjf(true, true);
			}
			else if (name == Strings.apm(155971423))
			{
				Workspace.CreateTable(false);
			}
			else if (name == Strings.apm(155869246))
			{
				Workspace.mjn();
			}
			else if (name == Strings.apm(155876001))
			{
				// AddMarkerCommand follows the same mnx() split as duplication: the module bar's
				// qpt() in that mode, MoveObjectToGroup otherwise.
				if (Workspace.mnx() == true)
				{
					Workspace.ModuleBar().qpt();
				}
				else
				{
					Workspace.MoveObjectToGroup();
				}
			}
			else if (name == Strings.apm(155971441))
			{
				Workspace.CreateGroup(true);
			}
			else if (name == Strings.apm(155971428))
			{
				AddDataSource();
			}
			else if (name == Strings.apm(155971350))
			{
				Workspace.CurrentTableControl().FitColumns();
			}
			else if (name == Strings.apm(155971337))
			{
				Workspace.mjg(null, false, false);
			}
			else if (name == Strings.apm(155971384))
			{
				Workspace.mjg(null, true, true);
			}
			else if (name == Strings.apm(155970691))
			{
				OpenSourceTab();
			}
			else if (name == Strings.apm(155971574))
			{
				Workspace.ShowAction(true);
			}
			else if (name == Strings.apm(155971558))
			{
				Workspace.DeleteSelectedActions();
			}
			else if (name == Strings.apm(155971482))
			{
				Workspace.MoveActionsLeft();
			}
			else if (name == Strings.apm(155971504))
			{
				Workspace.MoveActionsRight();
			}
			else if (name == Strings.apm(155971497))
			{
				Workspace.mkn();
			}
			else if (name == Strings.apm(155971162))
			{
				Workspace.mkp();
			}
			else if (name == Strings.apm(155971541))
			{
				GetNavigator().kqb(true);
			}
			else if (name == Strings.apm(155971525))
			{
				GetNavigator().kqs();
			}
			else if (name == Strings.apm(155876796))
			{
				UndoEdit();
			}
			else if (name == Strings.apm(155876777))
			{
				RedoEdit();
			}
			else if (name == Strings.apm(155971151))
			{
				Workspace.mml();
			}
			else if (name == Strings.apm(155971169))
			{
				Workspace.mmm();
			}
			else if (name == Strings.apm(155971080))
			{
				Workspace.ModuleBar().qpr(null);
			}
			else if (name == Strings.apm(155971129))
			{
				GetProjectController().wxn();
			}
			else if (name == Strings.apm(155971119))
			{
				Workspace.mnf();
			}
			else if (name == Strings.apm(155971270))
			{
				Workspace.mnc();
			}
			else if (name == Strings.apm(155971320))
			{
				Workspace.EditPageSetup();
			}
			else if (name == Strings.apm(155971304))
			{
				rv.huq(Workspace);
			}
			else if (name == Strings.apm(155867185))
			{
				Workspace.CurrentTableControl().Copy();
			}
			else if (name == Strings.apm(155971226))
			{
				dje_zWM9XR7AU95BL5Q2BN9XKKFNVFPCA_ejd.ylf();
			}
			else if (name == Strings.apm(155971213))
			{
				Close();
			}
			else if (name == Strings.apm(155971254))
			{
				AppContext.hgb();
			}
			else if (name == Strings.apm(155971235))
			{
				AppContext.hgk();
			}
			else if (name == Strings.apm(155854106))
			{
				ShowReleaseNotes();
			}
			else if (name == Strings.apm(155969876))
			{
				ShowManager();
			}
			else if (name == Strings.apm(155971088))
			{
				Workspace.SetModuleMode(false);
			}
			else if (name == Strings.apm(155880546))
			{
				ExportActionsPanel.OpenConnectorManager();
			}
			// InvalidateRequerySuggested makes WPF call OnCanExecuteCommand again for the
			// commands, because the branches above change the state those checks read.
			// RefreshStatusBar then redraws the bar from the same state.
			CommandManager.InvalidateRequerySuggested();
			RefreshStatusBar();
		}

		/// <summary>
		/// Brings the toolbar in line with current state. The auto-run icon follows the selected
		/// module, and the object label changes when the selected report object is a
		/// ReportModelObject. The Delete gesture goes to DeleteReportObjectCommand while
		/// Workspace.mmz() is true and to DeleteSelectionCommand otherwise. The Count checks make
		/// repeated calls harmless: a gesture is removed only when one is present and added only
		/// when none is, so two calls in the same mode change nothing.
		/// </summary>
		public void UpdateToolbarState()
		{
			if (GetSelectedModule() != null)
			{
				AutoRunIcon.Image = (GetSelectedModule().AutoRun) ? AppContext.hff(Strings.apm(155969843)) : AppContext.hff(Strings.apm(155969793));
			}
			if (Workspace.mmz())
			{
				bool isreportdo = (Workspace.SelectedReportObject() is ReportModelObject);
				ObjectLabel.Text = (isreportdo) ? Strings.apm(155970004) : Strings.apm(155969826);
				ObjectLabel.Image = (isreportdo) ? AppContext.hff(Strings.apm(155970017)) : AppContext.hff(Strings.apm(155969988));
				if (DeleteSelectionCommand.InputGestures.Count == 1)
				{
					DeleteSelectionCommand.InputGestures.RemoveAt(0);
				}
				if (DeleteReportObjectCommand.InputGestures.Count == 0)
				{
					DeleteReportObjectCommand.InputGestures.Add(new KeyGesture(Key.Delete));
				}
			}
			else
			{
				if (DeleteReportObjectCommand.InputGestures.Count == 1)
				{
					DeleteReportObjectCommand.InputGestures.RemoveAt(0);
				}
				if (DeleteSelectionCommand.InputGestures.Count == 0)
				{
					DeleteSelectionCommand.InputGestures.Add(new KeyGesture(Key.Delete));
				}
			}
			Morph.CSContracts.Util.WpfUtil.SetVisibility(sa.igd() || sa.igc(), ImportBar);
		}

		/// <summary>
		/// Selects ActionsTab with OnTabSelectionChanged detached, so that handler's wxq check,
		/// bottom-panel change and delayed suspend are skipped. This method applies the module-bar
		/// mode and calls hr.dnu() itself instead. It returns at once when Workspace.mnx() already
		/// reports that mode.
		/// </summary>
		public void SwitchToActions()
		{
			if (Workspace.mnx())
			{
				return;
			}
			MainTabs.SelectionChanged -= OnTabSelectionChanged;
			MainTabs.SelectedItem = ActionsTab;
			MainTabs.SelectionChanged += OnTabSelectionChanged;
			Workspace.SetModuleBarMode(true);
			UpdateToolbarState();
			RefreshStatusBar();
			GetProjectController().wwz();
			hr.dnu();
		}

		/// <summary>
		/// Reverse of SwitchToActions: the mode is turned off before WorkspaceTab is selected,
		/// again with the selection handler detached. It then calls hr.dnt(), the same call
		/// ResumeDelayed makes, and does nothing when mnx() is already false.
		/// </summary>
		public void SwitchToWorkspace()
		{
			if (Workspace.mnx() == false)
			{
				return;
			}
			Workspace.SetModuleBarMode(false);
			MainTabs.SelectionChanged -= OnTabSelectionChanged;
			MainTabs.SelectedItem = WorkspaceTab;
			MainTabs.SelectionChanged += OnTabSelectionChanged;
			UpdateToolbarState();
			RefreshStatusBar();
			GetProjectController().wwz();
			hr.dnt();
		}

		/// <summary>
		/// Same pattern for TableTab, driven by Workspace.mna and mmz(). It returns when mmz() is
		/// already true; otherwise it selects the tab without the handler, then sets mna(true) and
		/// calls hr.dnu().
		/// </summary>
		public void SwitchToTable()
		{
			if (Workspace.mmz())
			{
				return;
			}
			MainTabs.SelectionChanged -= OnTabSelectionChanged;
			MainTabs.SelectedItem = TableTab;
			MainTabs.SelectionChanged += OnTabSelectionChanged;
			Workspace.mna(true);
			UpdateToolbarState();
			RefreshStatusBar();
			GetProjectController().wwz();
			hr.dnu();
		}

		/// <summary>
		/// Undoes SwitchToTable: mna(false) comes first, then WorkspaceTab is selected without the
		/// handler, ending with hr.dnt(). It returns when mmz() is already false.
		/// </summary>
		public void SwitchFromTable()
		{
			if (Workspace.mmz() == false)
			{
				return;
			}
			Workspace.mna(false);
			MainTabs.SelectionChanged -= OnTabSelectionChanged;
			MainTabs.SelectedItem = WorkspaceTab;
			MainTabs.SelectionChanged += OnTabSelectionChanged;
			UpdateToolbarState();
			RefreshStatusBar();
			GetProjectController().wwz();
			hr.dnt();
		}

		/// <summary>
		/// Hides the six ordinary tabs and shows only DatasetTab, selecting it without
		/// OnTabSelectionChanged. The separator bars, header, dataset panels and both toggles
		/// appear only when the current workspace object control is a WorkspaceTableControl;
		/// otherwise they are hidden.
		/// </summary>
		public void ShowDatasetView()
		{
			Morph.CSContracts.Util.WpfUtil.SetVisibility(false, DataTab, WorkspaceTab, ModelTab, ReportTab, ActionsTab, TableTab);
			Morph.CSContracts.Util.WpfUtil.SetVisibility(true, DatasetTab);
			MainTabs.SelectionChanged -= OnTabSelectionChanged;
			MainTabs.SelectedItem = DatasetTab;
			MainTabs.SelectionChanged += OnTabSelectionChanged;
			Morph.CSContracts.Util.WpfUtil.SetVisibility(Workspace.CurrentWorkspaceObjectControl() is global::Morph.Controls.Workspace.WorkspaceTableControl, LeftSeparatorBar, RightSeparatorBar, HeaderBar, DatasetPanel, ShowAllToggle, ShowSelectedToggle, DatasetDetailPanel);
		}

		/// <summary>
		/// Restores the six tabs and selects WorkspaceTab without the selection handler. The toggle
		/// handlers stay attached, so unchecking a toggle that was checked raises its Unchecked
		/// event and queues HidePanelDelayed.
		/// </summary>
		public void ShowWorkspaceView()
		{
			Morph.CSContracts.Util.WpfUtil.SetVisibility(true, DataTab, WorkspaceTab, ModelTab, ReportTab, ActionsTab, TableTab);
			Morph.CSContracts.Util.WpfUtil.SetVisibility(false, DatasetTab);
			MainTabs.SelectionChanged -= OnTabSelectionChanged;
			MainTabs.SelectedItem = WorkspaceTab;
			MainTabs.SelectionChanged += OnTabSelectionChanged;
			ShowAllToggle.IsChecked = false;
			ShowSelectedToggle.IsChecked = false;
		}

		/// <summary>
		/// Hides the panel after a short wait, and only if Workspace.mmu() or mmv() reports one
		/// shown. The wait runs on a pool thread, then Dispatcher.Invoke switches back to the UI
		/// thread. If either toggle is checked by then, the panel is left open. For example,
		/// unchecking one toggle and checking the other within 100 ms keeps the panel instead of
		/// hiding it.
		/// </summary>
		private void HidePanelDelayed()
		{
			if (Workspace.mmu() || Workspace.mmv())
			{
				ThreadPool.QueueUserWorkItem(delegate(object state)
				{
					Thread.Sleep(100);
					Dispatcher.Invoke(new System.Action(
					delegate()
					{
						if (ShowAllToggle.IsChecked.Value || ShowSelectedToggle.IsChecked.Value)
						{
							return;
						}
						Workspace.HidePanel();
						SyncToggleStates();
					}));
				});
			}
		}

		/// <summary>
		/// Checking a toggle shows the panel through Workspace.mms() or mmt(). SyncToggleStates
		/// then copies the workspace's mmu() and mmv() state back onto both toggles, which can
		/// clear the other toggle without re-entering these handlers.
		/// </summary>
		private void OnShowAllChecked(object sender, RoutedEventArgs e)
		{
			Workspace.mms();
			SyncToggleStates();
		}

		private void OnShowAllUnchecked(object sender, RoutedEventArgs e)
		{
			HidePanelDelayed();
		}

		private void OnShowSelectedChecked(object sender, RoutedEventArgs e)
		{
			Workspace.mmt();
			SyncToggleStates();
		}

		private void OnShowSelectedUnchecked(object sender, RoutedEventArgs e)
		{
			HidePanelDelayed();
		}

		/// <summary>
		/// Handlers are detached while IsChecked is written so that mirroring workspace state onto
		/// the toggles does not itself show or hide panels. They are reattached in the same order
		/// afterwards.
		/// </summary>
		public void SyncToggleStates()
		{
			ShowAllToggle.Checked -= OnShowAllChecked;
			ShowAllToggle.Unchecked -= OnShowAllUnchecked;
			ShowSelectedToggle.Checked -= OnShowSelectedChecked;
			ShowSelectedToggle.Unchecked -= OnShowSelectedUnchecked;
			ShowAllToggle.IsChecked = Workspace.mmu();
			ShowSelectedToggle.IsChecked = Workspace.mmv();
			ShowAllToggle.Checked += OnShowAllChecked;
			ShowAllToggle.Unchecked += OnShowAllUnchecked;
			ShowSelectedToggle.Checked += OnShowSelectedChecked;
			ShowSelectedToggle.Unchecked += OnShowSelectedUnchecked;
		}

		/// <summary>
		/// s.aqq() gives the path and s.Location the drop point, which OpenFileAsync later passes
		/// to Workspace.mjd for files that are not projects.
		/// </summary>
		private void OnFileDropped(object sender, FileDropArgs s)
		{
			OpenFileAt(s.aqq(), s.Location);
		}

		private void OnWorkspaceStateChanged(object sender, EventArgs e)
		{
			RefreshStatusBar();
			UpdateToolbarState();
			hr.doa();
		}

		private void OnEditorOpened(object sender, EventArgs e)
		{
			hr.dnu();
		}

		/// <summary>
		/// Opening an editor calls hr.dnu(). Closing one calls hr.dnt() only when the selected tab
		/// is neither DataTab nor TableTab.
		/// </summary>
		private void OnEditorClosed(object sender, EventArgs e)
		{
			if (MainTabs.SelectedItem.IsOneOf(DataTab, TableTab) == false)
			{
				hr.dnt();
			}
		}

		/// <summary>
		/// Central handler for tab changes. DataTab, TableTab and ActionsTab first need wxq to
		/// agree, with the temporary flag true only for DataTab. A refusal puts previousTab back,
		/// which re-enters this handler for that tab, and the current call then stops. After that
		/// the bottom panel is opened for DataTab and closed otherwise, the workspace modes are set
		/// from the selected tab, and a delayed hr call is queued.
		/// </summary>
		private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (MainTabs.SelectedItem.IsOneOf(DataTab, TableTab, ActionsTab))
			{
				bool tempOpen = (MainTabs.SelectedItem == DataTab);
				if (GetProjectController().wxq(tempOpen) == false)
				{
					MainTabs.SelectedItem = previousTab;
					previousTab.Focus();
					return;
				}
			}
			if (MainTabs.SelectedItem == DataTab)
			{
				OpenBottomPanel();
			}
			else
			{
				CloseBottomPanel(false);
			}
			// mmz() and mnx() are sampled before mna and SetModuleBarMode, so the refresh below
			// runs only when a mode actually changed and a project is loaded. For example, moving
			// from TableTab to WorkspaceTab flips mmz() from true to false and triggers the
			// refresh; moving from ModelTab to ReportTab does not.
			bool origInCompare = Workspace.mmz();
			Workspace.mna(MainTabs.SelectedItem == TableTab);
			bool origInMon = Workspace.mnx();
			Workspace.SetModuleBarMode(MainTabs.SelectedItem == ActionsTab);
			UpdateToolbarState();
			if ((Workspace.mmz() != origInCompare || Workspace.mnx() != origInMon) && GetProject() != null)
			{
				RefreshStatusBar();
				GetProjectController().wwz();
			}
			// Table mode, module-bar mode or an open bottom panel queue SuspendDelayed; anything
			// else queues ResumeDelayed.
			if (Workspace.mmz() || Workspace.mnx() | IsBottomPanelOpen())
			{
				ThreadPool.QueueUserWorkItem(SuspendDelayed);
			}
			else
			{
				ThreadPool.QueueUserWorkItem(ResumeDelayed);
			}
			// Recorded only for accepted changes, so the next refusal returns to this tab.
			previousTab = (TabItem)MainTabs.SelectedItem;
		}

		/// <summary>
		/// Unlike the Switch methods, this selects WorkspaceTab with OnTabSelectionChanged still
		/// attached. The handler's panel, mode and resume logic therefore run before
		/// SourceView.nsg() is called.
		/// </summary>
		private void OpenSourceTab()
		{
			Workspace.SetModuleMode(false);
			MainTabs.SelectedItem = WorkspaceTab;
			SourceView.nsg();
		}

		public Morph.CSContracts.Project GetProject()
		{
			return project;
		}

		/// <summary>
		/// The navigator is told about each new project through kqq. NewProject and LoadProjectFile
		/// then rebuild the view with InitializeProjectView.
		/// </summary>
		public void SetProject(Morph.CSContracts.Project project)
		{
			this.project = project;
			GetNavigator().kqq(this.project);
		}

		/// <summary>
		/// Returns null when no project is loaded. Callers that read AutoRun or Actions from the
		/// result assume a project exists.
		/// </summary>
		public Morph.CSContracts.Module GetSelectedModule()
		{
			return (project != null) ? project.SelectedModule : null;
		}

		/// <summary>
		/// Does nothing without a project or when the module is already selected, so the
		/// navigator's kqh is called only on a real change.
		/// </summary>
		public void SetSelectedModule(Morph.CSContracts.Module module)
		{
			if (project != null && project.SelectedModule != module)
			{
				project.SelectedModule = module;
				GetNavigator().kqh(module);
			}
		}

		/// <summary>
		/// ConfirmSaveChanges comes first, so a cancelled prompt leaves everything unchanged.
		/// Auto-run of the outgoing module is stopped before the project is replaced, because after
		/// SetProject GetSelectedModule no longer reaches it. The flag is passed on as
		/// InitializeProjectView's skipoutputs, which closes the bottom panel when true.
		/// </summary>
		public void NewProject(bool skipjobsettings)
		{
			if (ConfirmSaveChanges() == false)
			{
				return;
			}
			ChangeApplier.cvm();
			if ((GetSelectedModule() != null) && GetSelectedModule().AutoRun)
			{
				AutoRunService.fcu();
			}
			Morph.CSContracts.Project project = new Morph.CSContracts.Project();
			project.DataTypesMap = AppContext.hgo();
			SetProject(project);
			InitializeProjectView(skipjobsettings);
		}

		/// <summary>
		/// Returns false when the save prompt is cancelled or the picker returns null. The prompt
		/// is answered here, so LoadProjectFile is called with doYesNoSavePrompt false to avoid
		/// asking twice. The extension key 155861571 passed to the picker is the same one
		/// OpenFileAsync uses to recognise project files.
		/// </summary>
		public bool OpenProjectDialog()
		{
			if (ConfirmSaveChanges() == false)
			{
				return false;
			}
			string filepath = FolderPicker.ckq(Strings.apm(155969944), Strings.apm(155861571), Strings.apm(155861582), null, true, null);
			if (filepath != null)
			{
				return LoadProjectFile(filepath.ToString(), false);
			}
			return false;
		}

		/// <summary>
		/// Writes the project to disk, asking for a path through FolderPicker.ckr for Save As or
		/// when the project has no FilePath yet. A null path means the dialog was cancelled and
		/// returns false. On success IsChanged is cleared, the path goes to hdm().boc as after a
		/// load, the title is rebuilt and wwz() is called. Any exception restores the cursor, is
		/// logged with ChangeApplier.cys, is shown to the user and becomes false, which
		/// ConfirmSaveChanges passes on.
		/// </summary>
		public bool SaveProject(bool isSaveAs)
		{
			try
			{
				string filepath = null;
				if ((false == isSaveAs) && (false == string.IsNullOrEmpty(GetProject().FilePath)))
				{
					filepath = GetProject().FilePath;
				}
				else
				{
					filepath = FolderPicker.ckr(Strings.apm(155969933), Strings.apm(155861571), Strings.apm(155861582), GetProject().FilePath, true, null);
				}
				if (filepath == null)
				{
					return false;
				}
				ChangeApplier.cvp(GetProject(), filepath, isSaveAs);
				// The wait cursor covers only SaveFile. The catch block resets it too, so a failed
				// write does not leave it in place.
				Mouse.OverrideCursor = Cursors.Wait;
				GetProject().SaveFile(filepath.ToString());
				Mouse.OverrideCursor = null;
				GetProject().IsChanged = false;
				AppContext.hdm().boc(filepath);
				UpdateTitle();
				GetProjectController().wwz();
				return true;
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				ChangeApplier.cys(ex, null);
				AccessGuard.axv(Strings.apm(155969955) + ex.Message, this);
				return false;
			}
		}

		/// <summary>
		/// Gate used before replacing or leaving the project; true means the caller may proceed.
		/// With no project, or no changes, it returns true without asking. AccessGuard.axx gives a
		/// three-way answer: true saves and returns the save result, false discards the changes and
		/// returns true, and null returns false. A failed save therefore counts the same as a
		/// cancel.
		/// </summary>
		private bool ConfirmSaveChanges()
		{
			if (GetProject() == null)
			{
				return true;
			}
			if (GetProject().IsChanged == false)
			{
				return true;
			}
			bool? ret = AccessGuard.axx(Strings.apm(155969656), this);
			if (ret == true)
			{
				return SaveProject(false);
			}
			else if (ret == false)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Loads a project file and makes it current. With doYesNoSavePrompt true the user is asked
		/// first, and a cancel returns false. Auto-run of the current module is stopped before
		/// loading. The uncalculated action counter is built for the default module before
		/// SetProject. InitializeProjectView's status refresh calls RefreshActionCount(false)
		/// without rebuilding, so the count is already correct there. Warnings from ReadFile are
		/// reported only after the wait cursor is cleared.
		/// </summary>
		public bool LoadProjectFile(string filepath, bool doYesNoSavePrompt)
		{
			try
			{
				if (doYesNoSavePrompt)
				{
					if (ConfirmSaveChanges() == false)
					{
						return false;
					}
				}
				if ((GetSelectedModule() != null) && GetSelectedModule().AutoRun)
				{
					AutoRunService.fcu();
				}
				Mouse.OverrideCursor = Cursors.Wait;
				ChangeApplier.cvn(filepath);
				Morph.CSContracts.Project project = new Morph.CSContracts.Project();
				List<string> warnings = project.ReadFile(filepath, true);
				project.DataTypesMap = AppContext.hgo();
				project.UpdateUncalculatedActionCounter(project.DefaultModule);
				SetProject(project);
				AppContext.hdm().boc(filepath);
				InitializeProjectView(true);
				Mouse.OverrideCursor = null;
				if (false == warnings.IsListNullOrEmpty())
				{
					ImportWarningReporter.ree(warnings);
				}
				return true;
			}
			catch (Exception ex)
			{
				// On failure the path goes to hdm().boe, and the window is left with a fresh empty
				// project carrying the data types map, replacing whatever was loaded before.
				// InitializeProjectView(false) leaves the bottom panel as it is.
				Mouse.OverrideCursor = null;
				ChangeApplier.cys(ex, null);
				AppContext.hdm().boe(filepath);
				AccessGuard.axv(Strings.apm(155861528) + ex.Message, this);
				SetProject(new Morph.CSContracts.Project { DataTypesMap = AppContext.hgo() });
				InitializeProjectView(false);
				return false;
			}
		}

		/// <summary>
		/// Called after each project replacement in this class so the view matches the new project.
		/// The status bar refresh here reads counters the caller has already prepared. When
		/// skipoutputs is true and the panel is open, CloseBottomPanel(true) also selects and
		/// focuses WorkspaceTab.
		/// </summary>
		private void InitializeProjectView(bool skipoutputs)
		{
			Workspace.SetModuleMode(false);
			CommandHistory.dac();
			hr.dnv();
			qz.hqv();
			UpdateTitle();
			UpdateToolbarState();
			Workspace.columnBarPanel.kbc(Workspace.CurrentTableControl());
			RefreshStatusBar();
			GetProjectController().wxp(false);
			GetProjectController().wwz();
			if (skipoutputs == true)
			{
				CloseBottomPanel(true);
			}
		}

		/// <summary>
		/// UiDispatcher.dvt is the helper this class uses to run OpenRecentFile,
		/// CreateDocumentation, ShowProjectDocumenter, ExportDataset and the file-import delegate.
		/// </summary>
		public void OpenFromStartup()
		{
			UiDispatcher.dvt(OpenRecentFile, true, null);
		}

		/// <summary>
		/// Selects the named module in the navigator and applies any input parameters to it. An
		/// unknown name is reported with the name appended to the message, and nothing else
		/// happens.
		/// </summary>
		public void OpenModuleInput(string moduleName, Morph.CSContracts.InputState.InputState inputState)
		{
			Morph.CSContracts.Module module = GetProject().Modules.FindByKey(moduleName);
			if (module != null)
			{
				GetNavigator().kqh(module);
				if (inputState != null)
				{
					ApplyInputParameters(module, inputState.Parameters);
				}
			}
			else
			{
				AccessGuard.axv(Strings.apm(155969599) + moduleName, this);
			}
		}

		/// <summary>
		/// Entry point for dropped files. ChangeApplier.cxz receives the path, then OpenFileAsync
		/// runs with doYesNoSavePrompt false, so a project file still goes through
		/// ConfirmSaveChanges, and no follow-up action is given.
		/// </summary>
		public void OpenFileAt(string filepath, System.Windows.Point? pixelLocation)
		{
			ChangeApplier.cxz(filepath);
			OpenFileAsync(filepath, false, pixelLocation, null);
		}

		/// <summary>
		/// When hdg().csq() is true and csg() gives a path, that file opens with doYesNoSavePrompt
		/// true, which skips ConfirmSaveChanges and falls back to NewProject(true) on failure.
		/// ApplyStartupInputState runs only after a successful project load. Otherwise an empty
		/// project is created with NewProject(false).
		/// </summary>
		private void OpenStartupFile()
		{
			if (AppContext.hdg().csq() && !string.IsNullOrEmpty(AppContext.hdg().csg()))
			{
				CloseBottomPanel(true);
				OpenFileAsync(AppContext.hdg().csg(), true, null, ApplyStartupInputState);
			}
			else
			{
				NewProject(false);
			}
		}

		/// <summary>
		/// Applies the startup input-state file named by hdg().csy(), if there is one. Without a
		/// ModuleName the default module is selected; with one, the module must exist. A named
		/// model object is selected with mht, and for a Table the ActionPosition is used only when
		/// it lies between 0 and Count-1 inclusive: with three actions, positions 0 to 2 are
		/// selected and 3 is ignored. The temp file is deleted only when every step before it
		/// succeeded, so an unknown module or an exception leaves it in place.
		/// </summary>
		private void ApplyStartupInputState()
		{
			if (false == string.IsNullOrEmpty(AppContext.hdg().csy()))
			{
				try
				{
					Morph.CSContracts.InputState.InputState state = new Morph.CSContracts.InputState.InputState();
					state.ReadFile(AppContext.hdg().csy());
					Morph.CSContracts.Module module = GetProject().DefaultModule;
					if (false == string.IsNullOrEmpty(state.ModuleName))
					{
						// FindByKey may return null for an unknown module, which is reported as
						// in OpenModuleInput.
						module = GetProject().Modules.FindByKey(state.ModuleName);
						if (module == null)
						{
							AccessGuard.axv(Strings.apm(155969599) + state.ModuleName, this);
							return;
						}
						GetNavigator().kqh(module);
						if (false == string.IsNullOrEmpty(state.ModelObjectName))
						{
							ModelObject modelobject = module.ModelObjects.FindByKey(state.ModelObjectName);
							Workspace.mht(modelobject);
							// Values of -1 or below skip action selection.
							if ((state.ActionPosition > -1) && modelobject is Morph.CSContracts.Table)
							{
								var table = (Morph.CSContracts.Table)modelobject;
								if (state.ActionPosition.IsBetween(0, table.Actions.Count - 1, true, true))
								{
									Workspace.mij(table.Actions[state.ActionPosition]);
								}
							}
						}
					}
					else
					{
						GetNavigator().kqh(module);
					}
					ApplyInputParameters(module, state.Parameters);
					FileSystemUtil.DeleteTempFileIfExists(AppContext.hdg().csy(), true);
				}
				catch (Exception ex)
				{
					ChangeApplier.cys(ex, null);
					AccessGuard.axv(Strings.apm(155969750) + ex.Message, this);
				}
			}
		}

		private void ApplyInputParameters(Morph.CSContracts.Module module, Morph.CSContracts.InputState.InputParameterCollection parametersfile)
		{
			// When the input holds no parameters, nothing runs, not even the wxt() call at the
			// end.
			if (parametersfile.Any())
			{
				// Edits go to a clone of the module's parameters, so nothing reaches the module
				// unless every input parameter was accepted. Each problem adds a line to sb: an
				// unknown name, a calculated parameter, a missing Result or an exception from
				// Deconstruct. Any line at all shows the full list and discards the clone. For
				// example, with one unknown and one valid parameter the user sees one error line
				// and neither change is applied.
				Morph.CSContracts.Parameters.ParameterCollection parameters = module.Parameters.Clone();
				var sb = new StringBuilder();
				List<td> changes = new List<td>();
				foreach (Morph.CSContracts.InputState.InputParameter param in parametersfile)
				{
					Morph.CSContracts.Parameters.ParameterBase paramreal = parameters.FindByName(param.Name);
					if (paramreal == null)
					{
						sb.AppendLine(Strings.apm(155969774) + param.Name.ParameterName());
					}
					else if (paramreal.IsCalculated == true)
					{
						sb.AppendLine(Strings.apm(155969713) + param.Name.ParameterName());
					}
					else if (param.Result != null)
					{
						// origval is captured before Deconstruct so the change record holds the
						// old and new values. The record is added even when Deconstruct throws,
						// but the thrown message also blocks applying.
						string origval = paramreal.Value;
						try
						{
							paramreal.Deconstruct(param.Result);
						}
						catch (Exception ex)
						{
							sb.AppendLine(ex.Message);
						}
						changes.Add(new td(paramreal.Name, origval, paramreal.Value));
					}
					else
					{
						sb.AppendLine(param.Name + Strings.apm(155970425));
					}
				}
				string errmsg = sb.ToString();
				if (false == string.IsNullOrEmpty(errmsg))
				{
					AccessGuard.axv(Strings.apm(155970305) + errmsg);
				}
				else
				{
					// With no errors, ParameterResolver.xio decides from the change list whether
					// FileCommands.wpo writes the cloned parameters to the module.
					if (ParameterResolver.xio(changes, module))
					{
						FileCommands.wpo(module, parameters);
					}
				}
				GetProjectController().wxt();
			}
		}

		/// <summary>
		/// Declared async void, so callers resume at the first await and exceptions are not
		/// returned to them. The lowercased extension picks one of three paths: project files;
		/// files whose extension equals Strings.apm(155971956); and anything else, which is turned
		/// into an action. For the last two paths, doYesNoSavePrompt true first replaces the
		/// project with a new empty one.
		/// </summary>
		async public void OpenFileAsync(string filepath, bool doYesNoSavePrompt, System.Windows.Point? pixelLocation, System.Action doNextInHistory)
		{
			string ext = Path.GetExtension(filepath).ToLower();
			if (ext == Strings.apm(155861571))
			{
				// Because of the || short-circuit, ConfirmSaveChanges runs only when
				// doYesNoSavePrompt is false. A failed load falls back to NewProject(true) only
				// when the flag is true; otherwise LoadProjectFile's own empty project stays.
				// doNextInHistory runs only after a successful load.
				if (doYesNoSavePrompt || ConfirmSaveChanges())
				{
					if (false == LoadProjectFile(filepath, false))
					{
						if (doYesNoSavePrompt)
						{
							NewProject(true);
						}
					}
					else
					{
						doNextInHistory?.Invoke();
					}
				}
			}
			else if (ext == Strings.apm(155971956))
			{
				if (doYesNoSavePrompt)
				{
					NewProject(true);
				}
				// TaskScheduler.FromCurrentSynchronizationContext queues the delegate to the UI
				// dispatcher, so the dialog is shown on the UI thread once this method yields at
				// the await.
				Task busy = Task.Factory.StartNew(delegate()
				{
					dje_zW4GWRCNAEEL7KXGG33MWSDDALW5V7SSHAS_ejd.Show(filepath, this);
				},
				CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
				await busy;
			}
			else
			{
				if (doYesNoSavePrompt)
				{
					NewProject(true);
				}
				// ActionBinder.bhf runs on the UI thread in the same way. A null result adds
				// nothing; a non-null action is marked edited and handed to Workspace.mjd with the
				// drop point and the file name.
				Task<Morph.CSContracts.Actions.ActionBase> busy = Task.Factory.StartNew<Morph.CSContracts.Actions.ActionBase>(delegate()
				{
					return ActionBinder.bhf(filepath, GetProject(), GetSelectedModule());
				},
				CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
				Morph.CSContracts.Actions.ActionBase action = await busy;
				if (action != null)
				{
					action.IsEdited = true;
					Workspace.mjd(action, pixelLocation, Path.GetFileName(filepath), false, doYesNoSavePrompt);
				}
			}
		}

		/// <summary>
		/// The title is the file part, then the product name, then a separator and sa.igj() only
		/// when that suffix is non-empty. The file part is the project's FileName, or the 155970512
		/// text when FileName is empty, followed by the 155905517 separator. With no project, the
		/// title starts directly at the product name.
		/// </summary>
		public void UpdateTitle()
		{
			string filer = string.Empty;
			if (GetProject() != null)
			{
				filer = (string.IsNullOrEmpty(GetProject().FileName) ? Strings.apm(155970512) : GetProject().FileName) + Strings.apm(155905517);
			}
			string application = Morph.CSContracts.Util.WpfUtil.GetApplicationProductName();
			string suffix = sa.igj();
			Title = filer + application + (!string.IsNullOrEmpty(suffix) ? Strings.apm(155890680) : string.Empty) + suffix;
		}

		/// <summary>
		/// Requires a project with a selected module. Flipping AutoRun marks the project changed,
		/// so ConfirmSaveChanges will ask before it is replaced. AutoRunService.fcs or fcu is then
		/// called according to the new value.
		/// </summary>
		private void ToggleAutoRun()
		{
			GetSelectedModule().AutoRun = (false == GetSelectedModule().AutoRun);
			GetProject().IsChanged = true;
			UpdateToolbarState();
			if (GetSelectedModule().AutoRun)
			{
				AutoRunService.fcs();
			}
			else
			{
				AutoRunService.fcu();
			}
		}

		/// <summary>
		/// CalculateCommand passes false and CalculateAllCommand passes true. The flag goes to
		/// ChangeApplier.cxp with the module's display name, then to AutoRunService.fcq.
		/// </summary>
		public void SetAutoRunState(bool isDescriptionClick)
		{
			ChangeApplier.cxp(GetSelectedModule().DisplayName, isDescriptionClick);
			AutoRunService.fcq(GetSelectedModule(), isDescriptionClick);
		}

		private void RequestDocumentation()
		{
			UiDispatcher.dvt(CreateDocumentation, true, null);
		}

		/// <summary>
		/// The original model is cloned before the editor runs so the result can be compared
		/// afterwards. Nothing changes when ydv returns null or an equal model. Otherwise tc(new,
		/// original) is pushed to CommandHistory before the project is updated, and Thumbnail is
		/// regenerated from the new model with hq.dnd. Failures go to AppContext.hfe.
		/// </summary>
		public void UpdateThumbnail()
		{
			try
			{
				Morph.CSContracts.Thumbnails.Thumbnail origtm = GetProject().ThumbnailModel.Clone();
				Morph.CSContracts.Thumbnails.Thumbnail newtm = ThumbnailEditor.ydv(GetProject().ThumbnailModel);
				if (newtm != null && false == origtm.Equals(newtm))
				{
					ChangeApplier.cvq();
					CommandHistory.czx(new tc(newtm, origtm));
					GetProject().ThumbnailModel = newtm;
					GetProject().Thumbnail = hq.dnd(newtm);
				}
			}
			catch (Exception ex)
			{
				AppContext.hfe(ex, Strings.apm(155970497));
			}
		}

		private bool HasModelObjects()
		{
			return (GetProject() != null) && GetProject().HasModelObjects;
		}

		/// <summary>
		/// Uses the same test as HasModelObjects, but for OpenProjectFolderCommand.
		/// </summary>
		private bool CanOpenProjectFolder()
		{
			return (GetProject() != null) && GetProject().HasModelObjects;
		}

		/// <summary>
		/// Needs model objects and a saved, unchanged project. When FilePath is empty or IsChanged
		/// is set, the user is asked with axw and the project is saved; a refusal or a failed save
		/// stops here. The documenter then runs through UiDispatcher.dvt. OpenProjectFolder and
		/// CreateDocumentation use the same save gate with their own message keys.
		/// </summary>
		private void OpenProjectDocumenter()
		{
			if (HasModelObjects() == false)
			{
				return;
			}
			if (string.IsNullOrEmpty(GetProject().FilePath) || GetProject().IsChanged)
			{
				if (false == AccessGuard.axw(Strings.apm(155970548), this))
				{
					return;
				}
				if (false == SaveProject(false))
				{
					return;
				}
			}
			UiDispatcher.dvt(ShowProjectDocumenter, true, null);
		}

		/// <summary>
		/// Returns without doing anything unless a current table control exists and reports
		/// CanSendDataset. ExportDataset then reads the current action's first output.
		/// </summary>
		public void RequestDatasetExport()
		{
			if (Workspace.CurrentTableControl() == null || false == Workspace.CurrentTableControl().CanSendDataset)
			{
				return;
			}
			UiDispatcher.dvt(ExportDataset, true, null);
		}

		/// <summary>
		/// The whole import runs through UiDispatcher.dvt. After the bottom panel is closed and
		/// wxq(true) passes, ImportWizard.mth supplies the import type and its inputs, and a false
		/// return ends the import. A MemoryDataSet result goes straight to the workspace, through
		/// mjh when a default entity name is given and mjg otherwise. Other types become an
		/// ImportDatasetAction: the path-only constructor for FileSystem, the connector constructor
		/// for the rest.
		/// </summary>
		public void ImportDatasetFromFile()
		{
			UiDispatcher.dvt(delegate()
			{
				CloseBottomPanel(true);
				if (GetProjectController().wxq(true) == false)
				{
					return;
				}
				if (ImportWizard.mth(GetSelectedModule(), out gf imptyp, out string filepath, out Morph.FSContracts.Dataset memdataset, out string defentityname, out DataConnectorDefinition datcon, out bool ignfirstform))
				{
					if (imptyp == gf.MemoryDataSet)
					{
						if (string.IsNullOrEmpty(defentityname))
						{
							Workspace.mjg(memdataset);
						}
						else
						{
							Workspace.mjh(defentityname, memdataset);
						}
						return;
					}
					Morph.CSContracts.Actions.ImportDatasetAction action = (imptyp == gf.FileSystem) ? new Morph.CSContracts.Actions.ImportDatasetAction(filepath) : new Morph.CSContracts.Actions.ImportDatasetAction(ignfirstform, datcon, filepath);
					action.IsEdited = true;
					Workspace.mjd(action, null, Path.GetFileName(filepath), true, false);
				}
			}, true, null);
		}

		/// <summary>
		/// Same gating as ImportDatasetFromFile, but the dataset comes from DatasetPicker.xpu(),
		/// and a null result ends the import with nothing changed.
		/// </summary>
		public void ImportDatasetFromSource()
		{
			CloseBottomPanel(true);
			if (GetProjectController().wxq(true) == false)
			{
				return;
			}
			Morph.FSContracts.Dataset memdataset = DatasetPicker.xpu();
			if (memdataset != null)
			{
				CloseBottomPanel(true);
				Workspace.mjg(memdataset);
			}
		}

		/// <summary>
		/// After the save gate, ig.efj receives AppContext.hem().FilePath.
		/// </summary>
		private void OpenProjectFolder()
		{
			if (string.IsNullOrEmpty(GetProject().FilePath) || GetProject().IsChanged)
			{
				if (false == AccessGuard.axw(Strings.apm(155970477), this))
				{
					return;
				}
				if (false == SaveProject(false))
				{
					return;
				}
			}
			ig.efj(AppContext.hem().FilePath);
		}

		private void ShowReleaseNotes()
		{
			ChangeApplier.cxy(Strings.apm(155970050));
			AppContext.hec().ckh();
		}

		private void ShowManager()
		{
			dje_zW52CXRR5VTY4SYJTEP5HAUK27EDQ_ejd.Show(null);
		}

		/// <summary>
		/// Builds a Model for the selected module and collects errors and warnings fresh each time,
		/// separately from the counters RefreshErrorCount stores. showWarnings is false from the
		/// error link and true from the warning link.
		/// </summary>
		private void ShowProblems(bool showWarnings)
		{
			Morph.Engine.Model model = new global::Morph.Engine.Model(GetSelectedModule());
			global::Morph.CSContracts.Errors.Error[] errors = global::Morph.Engine.ModelServices.CollectErrors(model);
			global::Morph.CSContracts.Errors.Warning[] warnings = global::Morph.Engine.ModelServices.CollectWarnings(model);
			dje_zXGG96L2NS3XWJM8BWZ96TCF9FYPA_ejd.ytu(errors, warnings, showWarnings, true, GetProject(), AppContext.het(), null);
		}

		private void AddDataSource()
		{
			hr.dod(null);
		}

		/// <summary>
		/// Rebuilds the status bar from project and workspace state, and returns at once without a
		/// project. The file path is trimmed to MaxWidth less 20 px, with the full path as tooltip
		/// only when trimming changed it. While Workspace.mmz() is false, the bar shows dataset,
		/// row, input and output details for the current table control, or the module's action
		/// count. While mmz() is true, it shows the position and size of the selected report
		/// object. The counts at the end reuse stored counters without rebuilding.
		/// </summary>
		public void RefreshStatusBar()
		{
			if ((object)GetProject() == null)
			{
				return;
			}
			string path = (string.IsNullOrEmpty(GetProject().FilePath)) ? (Strings.apm(155970512)) : GetProject().FilePath;
			FilePathText.Text = Morph.CSContracts.Util.WpfUtil.GetTrimmedPath(path, FilePathText.MaxWidth - 20, FilePathText.FontFamily, FilePathText.FontSize, FilePathText.Foreground);
			FilePathText.ToolTip = (FilePathText.Text != path) ? path : null;
			RefreshModuleStatus();
			RefreshServerStatus();
			if (Workspace.mmz() == false)
			{
				Morph.CSContracts.Util.WpfUtil.SetVisibility(false, PositionStatusItem, PositionSeparator, SizeStatusItem, SizeSeparator);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(false, ActionStatusItem, ActionSeparator);
				// The dataset item appears only when there is no current table control, and the
				// row item only when the grid's xjk() is above -1.
				Morph.CSContracts.Util.WpfUtil.SetVisibility(Workspace.CurrentTableControl() == null, DatasetStatusItem, DatasetSeparator);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(Workspace.CurrentTableControl() != null && Workspace.CurrentTableControl().DataGrid.xjk() > -1, RowStatusItem, RowSeparator);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(Workspace.CurrentAction() != null && Workspace.CurrentAction().IsFirstInputCalculated, InputOneStatusItem, InputOneSeparator);
				// The second input is shown only for two-input actions whose second input is
				// calculated.
				Morph.CSContracts.Util.WpfUtil.SetVisibility(Workspace.CurrentAction() != null && Workspace.CurrentAction().InputCount == 2 && Workspace.CurrentAction().IsSecondInputCalculated, InputTwoStatusItem, InputTwoSeparator);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(Workspace.CurrentAction() != null && Workspace.CurrentAction().IsOutputValid, OutputStatusItem, OutputSeparator);
				if (Workspace.CurrentTableControl() != null)
				{
					RefreshRowNumber();
					ActionNameText.Text = Workspace.CurrentTableControl().Title;
					if (Workspace.CurrentAction() != null)
					{
						if (Workspace.CurrentAction().IsFirstInputCalculated)
						{
							SetDatasetSize(InputOneText, InputOneIcon, Strings.apm(155970100), Workspace.CurrentAction().FirstInput.Dataset.Width, Workspace.CurrentAction().FirstInput.Dataset.Length);
						}
						if (Workspace.CurrentAction().SecondInput != null && Workspace.CurrentAction().IsSecondInputCalculated)
						{
							SetDatasetSize(InputTwoText, InputTwoIcon, Strings.apm(155970086), Workspace.CurrentAction().SecondInput.Dataset.Width, Workspace.CurrentAction().SecondInput.Dataset.Length);
						}
						if (Workspace.CurrentAction().IsOutputValid)
						{
							SetOutputSize(Workspace.CurrentAction());
						}
					}
				}
				else
				{
					// Without a table control, the selected module's action count is shown, which
					// needs a selected module.
					ActionCountText.Text = GetSelectedModule().Actions.Count.ToString();
					Morph.CSContracts.Util.WpfUtil.SetToolTip(Strings.apm(155970267) + ActionCountText.Text, ActionCountIcon, ActionCountText);
				}
			}
			else
			{
				Morph.CSContracts.Util.WpfUtil.SetVisibility(false, RowStatusItem, RowSeparator);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(false, DatasetStatusItem, DatasetSeparator);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(false, InputOneStatusItem, InputOneSeparator);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(false, InputTwoStatusItem, InputTwoSeparator);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(false, OutputStatusItem, OutputSeparator);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(Workspace.SelectedReportObject() != null, PositionStatusItem, PositionSeparator, SizeStatusItem, SizeSeparator, ActionStatusItem, ActionSeparator);
				if (Workspace.SelectedReportObject() != null)
				{
					ActionNameText.Text = Workspace.SelectedReportObject().DisplayName;
					PositionText.Text = string.Format(Strings.apm(155970277), Workspace.SelectedReportObject().Left, Workspace.SelectedReportObject().Top);
					SizeText.Text = string.Format(Strings.apm(155970194), Workspace.SelectedReportObject().Width, Workspace.SelectedReportObject().Height);
				}
			}
			// ActionStatusItem can only be visible after the mmz() branch. Its name gets a tooltip
			// only when the text does not fit MaxWidth.
			if (ActionStatusItem.IsVisible)
			{
				if (Morph.CSContracts.Util.WpfUtil.DoesTextFit(ActionNameText.Text, ActionNameText.MaxWidth, ActionNameText.FontFamily, ActionNameText.FontSize, ActionNameText.Foreground))
				{
					ActionNameText.ToolTip = null;
				}
				else
				{
					ActionNameText.ToolTip = ActionNameText.Text;
				}
			}
			RefreshActionCount(false);
			RefreshErrorCount(false);
		}

		/// <summary>
		/// Name and tooltip are cleared first so a stale server does not stay on screen. When
		/// ConnectorRegistry.gfp() is true, the selected server link supplies the space name and a
		/// description with its first letter lowercased. Otherwise a non-empty gfr() value shows
		/// its file name, with the full value as tooltip. The tooltip prefix is added only when
		/// there is something to show.
		/// </summary>
		private void RefreshServerStatus()
		{
			ServerNameText.Text = string.Empty;
			string tooltip = string.Empty;

			if (ConnectorRegistry.gfp())
			{
				if (jh.erd().SelectedServerLink != null)
				{
					ServerNameText.Text = jh.erd().SelectedServerLink.SelectedSpaceName ?? string.Empty;
					tooltip = jh.erd().SelectedServerLink.Description.LowercaseFirst();
				}
			}
			else if (!string.IsNullOrEmpty(ConnectorRegistry.gfr()))
			{
				ServerNameText.Text = Path.GetFileName(ConnectorRegistry.gfr()) ?? string.Empty;
				tooltip = ConnectorRegistry.gfr();
			}
			Morph.CSContracts.Util.WpfUtil.SetToolTip(string.IsNullOrEmpty(tooltip) ? null : (Strings.apm(155970178) + tooltip), ServerIcon, ServerNameText);
		}

		/// <summary>
		/// An empty module name clears the tooltip instead of showing the prefix alone.
		/// </summary>
		private void RefreshModuleStatus()
		{
			string name = (GetProject().SelectedModule != null) ? GetProject().SelectedModule.Name : string.Empty;
			ModuleNameText.Text = name;
			Morph.CSContracts.Util.WpfUtil.SetToolTip(string.IsNullOrEmpty(name) ? null : (Strings.apm(155970239) + name), ModuleIcon, ModuleNameText);
		}

		/// <summary>
		/// The counter is rebuilt for the selected module only when asked. Text and tooltip are
		/// updated only when the count is above zero, so the hidden item keeps its last values.
		/// </summary>
		public void RefreshActionCount(bool rebuildcounter)
		{
			if (rebuildcounter)
			{
				GetProject().UpdateUncalculatedActionCounter(GetSelectedModule());
			}
			Morph.CSContracts.Util.WpfUtil.SetVisibility(GetProject().UncalculatedActionCount > 0, UncalculatedStatusItem);
			if (GetProject().UncalculatedActionCount > 0)
			{
				UncalculatedText.Text = GetProject().UncalculatedActionCount.ToString();
				UncalculatedIcon.ToolTip = GetProject().UncalculatedActionCount.QuantityString(Strings.apm(155915605)) + Strings.apm(155915584);
			}
		}

		/// <summary>
		/// With rebuild true, the counts are recomputed from a new Model of the selected module and
		/// stored on the project; false reuses the stored counts. Labels are updated only for
		/// non-zero counts. For 0 errors and 3 warnings, the problems item, NoProblemsText and the
		/// warning item show, while the error icon and link stay hidden: NoProblemsText depends on
		/// errors alone.
		/// </summary>
		public void RefreshErrorCount(bool rebuilderrorwarningcounter)
		{
			if (rebuilderrorwarningcounter == true)
			{
				Morph.Engine.Model model = new global::Morph.Engine.Model(GetSelectedModule());
				global::Morph.CSContracts.Errors.Error[] errors = global::Morph.Engine.ModelServices.CollectErrors(model);
				global::Morph.CSContracts.Errors.Warning[] warnings = global::Morph.Engine.ModelServices.CollectWarnings(model);
				GetProject().ErrorCount = errors.Length;
				GetProject().WarningCount = warnings.Length;
			}
			if (GetProject().ErrorCount > 0)
			{
				ErrorLink.LinkText = GetProject().ErrorCount.QuantityString(Strings.apm(155952213));
				ErrorIcon.ToolTip = GetProject().ErrorCount.QuantityString(Strings.apm(155915638));
			}
			if (GetProject().WarningCount > 0)
			{
				WarningLink.LinkText = GetProject().WarningCount.QuantityWithPlus(99, Strings.apm(155952170));
				Morph.CSContracts.Util.WpfUtil.SetToolTip(GetProject().WarningCount.QuantityString(Strings.apm(155952170)), WarningIcon, WarningLink);
			}
			Morph.CSContracts.Util.WpfUtil.SetVisibility(GetProject().ErrorCount > 0 || GetProject().WarningCount > 0, ProblemsStatusItem);
			Morph.CSContracts.Util.WpfUtil.SetVisibility(GetProject().ErrorCount == 0, NoProblemsText);
			Morph.CSContracts.Util.WpfUtil.SetVisibility(GetProject().ErrorCount > 0, ErrorIcon, ErrorLink);
			Morph.CSContracts.Util.WpfUtil.SetVisibility(GetProject().WarningCount > 0, WarningStatusItem);
		}

		/// <summary>
		/// Both numbers use the 155907625 format key, and the tooltip spells them out with
		/// QuantityString.
		/// </summary>
		private void SetDatasetSize(System.Windows.Controls.TextBlock textblock, System.Windows.Controls.Image image, string name, int width, int length)
		{
			textblock.Text = width.ToString(Strings.apm(155907625)) + Strings.apm(155915622) + length.ToString(Strings.apm(155907625));
			Morph.CSContracts.Util.WpfUtil.SetToolTip(name + Strings.apm(155851952) + width.QuantityString(Strings.apm(155885090)) + Strings.apm(155890680) + length.QuantityString(Strings.apm(155862571)), image, textblock);
		}

		/// <summary>
		/// Colours the output counts against the first input. Differences are flagged only for
		/// actions after the first in their table (index &gt; 0) whose first input is calculated.
		/// For example, an action at index 2 with 10 input fields and 8 output fields shows its
		/// field count with pb.gyr(), and its row count with pb.gyp() if the row counts match. The
		/// first action is never flagged.
		/// </summary>
		private void SetOutputSize(Morph.CSContracts.Actions.ActionBase action)
		{
			if (action.IsOutputValid == false)
			{
				return;
			}
			int index = action.Table.Actions.IndexOf(action);
			Morph.FSContracts.Dataset outputset = action.FirstOutput.Dataset;
			bool hasdifferingwidth = false;
			bool hasdifferinglength = false;
			if (action.InputCount > 0 && action.IsFirstInputCalculated)
			{
				hasdifferingwidth = (index > 0) && (false == (action.FirstInput.Dataset.Fields.Length == outputset.Fields.Length));
				hasdifferinglength = (index > 0) && (false == (action.FirstInput.Dataset.Length == outputset.Length));
			}
			OutputFieldCountRun.Text = outputset.Fields.Length.ToString(Strings.apm(155907625));
			OutputFieldCountRun.Foreground = (hasdifferingwidth) ? pb.gyr() : pb.gyp();
			OutputRowCountRun.Text = outputset.Length.ToString(Strings.apm(155907625));
			OutputRowCountRun.Foreground = (hasdifferinglength) ? pb.gyr() : pb.gyp();
			Morph.CSContracts.Util.WpfUtil.SetToolTip(Strings.apm(155915630) + (outputset.Fields.Length).QuantityString(Strings.apm(155885090)) + Strings.apm(155890680) + (outputset.Length).QuantityString(Strings.apm(155862571)), OutputIcon, OutputText);
		}

		/// <summary>
		/// The displayed number is xjk() + 1, so 0 shows as 1. Nothing is written when xjk() is -1
		/// or below, and RefreshStatusBar hides the row item in that case.
		/// </summary>
		private void RefreshRowNumber()
		{
			if (Workspace.CurrentTableControl() != null && Workspace.CurrentTableControl().DataGrid.xjk() > -1)
			{
				string rowtxt = (Workspace.CurrentTableControl().DataGrid.xjk() + 1).ToString(Strings.apm(155907625));
				RowNumberText.Text = rowtxt;
				Morph.CSContracts.Util.WpfUtil.SetToolTip(Strings.apm(155915551) + rowtxt, RowIcon, RowNumberText);
			}
		}

		private void OnErrorsClick(object sender, RoutedEventArgs e)
		{
			ShowProblems(false);
		}

		private void OnWarningsClick(object sender, RoutedEventArgs e)
		{
			ShowProblems(true);
		}

		/// <summary>
		/// Shows the progress item after a 500 ms delay, and only if it is not already visible.
		/// progressHidden is cleared first and checked after the delay, so a HideProgress call in
		/// between keeps the item hidden: a change that ends within 200 ms never shows it. The
		/// await resumes on the UI thread. A changetotal of 1 uses a fixed message, and any other
		/// count uses the formatted one.
		/// </summary>
		async public void ShowProgressAsync(int changetotal)
		{
			if (false == ProgressStatusItem.IsVisible)
			{
				progressHidden = false;
				await System.Threading.Tasks.Task.Delay(500);
				if (changetotal == 1)
				{
					ProgressText.Text = Strings.apm(155970627);
				}
				else
				{
					ProgressText.Text = string.Format(Strings.apm(155970672), changetotal);
				}
				if (false == progressHidden)
				{
					Morph.CSContracts.Util.WpfUtil.SetVisibility(true, ProgressStatusItem);
				}
			}
		}

		/// <summary>
		/// Hides the item immediately and sets the flag that a pending ShowProgressAsync checks
		/// after its delay.
		/// </summary>
		public void HideProgress()
		{
			progressHidden = true;
			Morph.CSContracts.Util.WpfUtil.SetVisibility(false, ProgressStatusItem);
		}

		/// <summary>
		/// hdm() receives the recent-files menu's item collection and the OnRecentFileClicked
		/// handler.
		/// </summary>
		private void InitializeRecentFiles()
		{
			AppContext.hdm().bol(RecentMenu.ngo().Items);
			AppContext.hdm().bon(OnRecentFileClicked);
		}

		/// <summary>
		/// A null answer from wxq counts the same as true here, unlike the strict == false checks
		/// elsewhere. Saving changes is asked before the selection is reset and auto-run stopped.
		/// </summary>
		private void OnRecentFileClicked(object sender, Morph.CSContracts.ObjectEventArgs<System.Tuple<MenuItem, string>> e)
		{
			System.Nullable<bool> ans = GetProjectController().wxq(true);
			if ((false == ans.HasValue || ans == true) && ConfirmSaveChanges())
			{
				// After both checks pass, wxd(null) is called and auto-run of the workspace module
				// is stopped. The clicked path, Item2, is then loaded without a second prompt.
				GetProjectController().wxd(null);
				if (Workspace.GetModule().AutoRun)
				{
					AutoRunService.fcu();
				}
				LoadProjectFile(e.Object.Item2, false);
			}
		}

		/// <summary>
		/// Does nothing when CommandHistory.daa() is false, the same test that enables UndoCommand.
		/// dad() is evaluated before czy() is called, and failures are reported with the undo
		/// command's key.
		/// </summary>
		public void UndoEdit()
		{
			if (false == CommandHistory.daa())
			{
				return;
			}
			try
			{
				ChangeApplier.cxs(CommandHistory.dad());
				CommandHistory.czy();
				GetProjectController().wxt();
				RefreshStatusBar();
			}
			catch (Exception ex)
			{
				AppContext.hfe(ex, Strings.apm(155876796));
			}
		}

		/// <summary>
		/// Mirror of UndoEdit, using dab, dae, czz and the redo key.
		/// </summary>
		public void RedoEdit()
		{
			if (false == CommandHistory.dab())
			{
				return;
			}
			try
			{
				ChangeApplier.cxt(CommandHistory.dae());
				CommandHistory.czz();
				GetProjectController().wxt();
				RefreshStatusBar();
			}
			catch (Exception ex)
			{
				AppContext.hfe(ex, Strings.apm(155876777));
			}
		}

		/// <summary>
		/// BlockInput and UnblockInput always change both settings together; keyboard blocking
		/// relies only on the flag.
		/// </summary>
		public void BlockInput()
		{
			IsHitTestVisible = false;
			inputBlocked = true;
		}

		public void UnblockInput()
		{
			IsHitTestVisible = true;
			inputBlocked = false;
		}

		/// <summary>
		/// A saved Minimized state is changed to Normal so the window does not open minimized.
		/// Saved bounds are applied through pw.hkl only in the Normal state, and then the workspace
		/// layout is loaded.
		/// </summary>
		private void RestoreWindowLayout()
		{
			WindowState windowstate = AppContext.hde().MainWindowState;
			if (windowstate == WindowState.Minimized)
			{
				windowstate = WindowState.Normal;
			}
			WindowState = windowstate;
			if (WindowState == WindowState.Normal)
			{
				pw.hkl(this, AppContext.hde().MainWindowLocationAndSize, false);
			}
			Workspace.LoadLayoutSettings();
		}

		/// <summary>
		/// Bounds are stored only while the window is Normal, so closing it maximized keeps the
		/// bounds last saved in the Normal state.
		/// </summary>
		private void StoreWindowLayout()
		{
			AppContext.hde().MainWindowState = WindowState;
			if (WindowState == WindowState.Normal)
			{
				pw.hkn(this, AppContext.hde().MainWindowLocationAndSize);
			}
			Workspace.SaveLayoutSettings();
		}

		private void OnLogoMouseDown(object sender, MouseButtonEventArgs e)
		{
			AppContext.hfz();
		}

		private void OnFirstLinkMouseDown(object sender, MouseButtonEventArgs e)
		{
			AppContext.hgh();
		}

		private void OnSecondLinkMouseDown(object sender, MouseButtonEventArgs e)
		{
			AppContext.hgg();
		}

		private void SetProductInfo()
		{
			ProductNameText.Text = Morph.CSContracts.Util.WpfUtil.GetApplicationProductName();
			CopyrightText.Text = Morph.CSContracts.Util.WpfUtil.GetApplicationCopyright();
			VersionText.Text = Strings.apm(155915531) + Morph.CSContracts.Util.WpfUtil.GetApplicationVersionString();
		}

		public void ReloadStartPage()
		{
			StartView.lrb();
		}

		/// <summary>
		/// Walks a snapshot of every ButtonBase in MainTabs' logical tree. A button whose command
		/// name mb.fmn accepts shares commandToolTip, placed on its enclosing ToolbarHost when
		/// there is one and on the button otherwise. A button without such a command gets the
		/// tooltip only when mb.fmn accepts the control's own Name.
		/// </summary>
		private void AttachCommandToolTips()
		{
			foreach (System.Windows.Controls.Control item in Morph.CSContracts.Util.WpfUtil.FindLogicalChildren<ButtonBase>(MainTabs).ToList())
			{
				System.Windows.Input.RoutedCommand tempCommand = null;
				tempCommand = (System.Windows.Input.RoutedCommand)((ButtonBase)item).Command;
				if (tempCommand != null && mb.fmn(tempCommand.Name))
				{
					ToolbarHost source = Morph.CSContracts.Util.WpfUtil.FindParentByType<ToolbarHost>(item);
					if (source == null)
					{
						item.ToolTip = commandToolTip;
						item.ToolTipOpening += OnCommandToolTipOpening;
					}
					else
					{
						source.ToolTip = commandToolTip;
						source.ToolTipOpening += OnCommandToolTipOpening;
					}
				}
				else if (mb.fmn(item.Name))
				{
					item.ToolTip = commandToolTip;
					item.ToolTipOpening += OnCommandToolTipOpening;
				}
			}
		}

		/// <summary>
		/// The sender is either a ToolbarHost or a button, matching where AttachCommandToolTips put
		/// the tooltip. Undo and redo add a parameter from CommandHistory.daf() or dag(), and other
		/// commands get an empty one. With no command, the text is looked up by the control's Name
		/// instead.
		/// </summary>
		private void OnCommandToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
		{
			System.Windows.Input.RoutedCommand command = null;
			if (sender is ToolbarHost)
			{
				command = (System.Windows.Input.RoutedCommand)((ToolbarHost)sender).dje_zHZGD85UW_ejd;
			}
			else
			{
				command = (System.Windows.Input.RoutedCommand)((ButtonBase)sender).Command;
			}
			if (command != null)
			{
				string param = string.Empty;
				if (command.Name == Strings.apm(155876796))
				{
					param = CommandHistory.daf();
				}
				else if (command.Name == Strings.apm(155876777))
				{
					param = CommandHistory.dag();
				}
				commandToolTip.Content = mb.fmp(command.Name, param);
				return;
			}
			commandToolTip.Content = mb.fmp(((System.Windows.Controls.Control)sender).Name, string.Empty);
		}

		public bool IsBottomPanelOpen()
		{
			return bottomPanelOpen;
		}

		private void SetBottomPanelOpen(bool maximize)
		{
			bottomPanelOpen = maximize;
		}

		/// <summary>
		/// In the open state WorkspaceRow takes all the height, while PanelRow and StatusRow
		/// collapse to zero. The flag is set before DataTab is selected, so the
		/// OnTabSelectionChanged call that the selection may raise finds the panel open and returns
		/// from this method at once.
		/// </summary>
		public void OpenBottomPanel()
		{
			if (IsBottomPanelOpen())
			{
				return;
			}
			SetBottomPanelOpen(true);
			WorkspaceRow.Height = new System.Windows.GridLength(1, GridUnitType.Star);
			PanelRow.Height = new System.Windows.GridLength(0);
			StatusRow.Height = new System.Windows.GridLength(0);
			MainTabs.SelectedItem = DataTab;
		}

		/// <summary>
		/// Closing gives WorkspaceRow a fixed 100 units, PanelRow the remaining height and
		/// StatusRow its content height. With firsttimewithoutprevious true, WorkspaceTab is
		/// selected and focused, and because the flag is already cleared the resulting selection
		/// change does not close again. When the panel is already closed, nothing happens,
		/// including the tab selection.
		/// </summary>
		public void CloseBottomPanel(bool firsttimewithoutprevious)
		{
			if (false == IsBottomPanelOpen())
			{
				return;
			}
			SetBottomPanelOpen(false);
			WorkspaceRow.Height = new System.Windows.GridLength(100);
			PanelRow.Height = new System.Windows.GridLength(1, GridUnitType.Star);
			StatusRow.Height = System.Windows.GridLength.Auto;
			if (firsttimewithoutprevious)
			{
				MainTabs.SelectedItem = WorkspaceTab;
				WorkspaceTab.Focus();
			}
		}

		/// <summary>
		/// Until the FirstScreenCompleted setting is true, only WelcomeView is visible;
		/// OnWelcomeCompleted brings the main controls back.
		/// </summary>
		private void ShowWelcomeIfNeeded()
		{
			if (false == AppContext.hde().FirstScreenCompleted)
			{
				Morph.CSContracts.Util.WpfUtil.SetVisibility(false, MainTabs, Workspace, MainStatusBar);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(true, WelcomeView);
			}
		}

		/// <summary>
		/// The main controls return and the bottom panel opens on DataTab. StartView.lri() runs
		/// only when WelcomeView.ulc() is true.
		/// </summary>
		private void OnWelcomeCompleted(object sender, EventArgs e)
		{
			Morph.CSContracts.Util.WpfUtil.SetVisibility(false, WelcomeView);
			Morph.CSContracts.Util.WpfUtil.SetVisibility(true, MainTabs, Workspace, MainStatusBar);
			OpenBottomPanel();
			if (WelcomeView.ulc())
			{
				StartView.lri();
			}
		}

		/// <summary>
		/// Dispatcher.Invoke runs RefreshNewsFeed on the window's thread and blocks the caller
		/// until it has finished.
		/// </summary>
		public void OnHistoryChanged(object sender, EventArgs e)
		{
			Dispatcher.Invoke(RefreshNewsFeed);
		}

		/// <summary>
		/// The three change callbacks registered in the constructor refresh only the server part of
		/// the status bar.
		/// </summary>
		private void OnServerLinkChanged(object sender, EventArgs e)
		{
			RefreshServerStatus();
		}

		private void OnServerSpaceChanged(object sender, EventArgs e)
		{
			RefreshServerStatus();
		}

		private void OnConnectorsChanged(object sender, EventArgs e)
		{
			RefreshServerStatus();
		}

		/// <summary>
		/// Runs on a thread-pool thread queued by OnTabSelectionChanged, and after 100 ms calls
		/// hr.dnu() on the UI thread. ResumeDelayed does the same for hr.dnt().
		/// </summary>
		private void SuspendDelayed(object state)
		{
			Thread.Sleep(100);
			Dispatcher.Invoke(
			delegate()
			{
				hr.dnu();
			});
		}

		private void ResumeDelayed(object state)
		{
			Thread.Sleep(100);
			Dispatcher.Invoke(new System.Action(
			delegate()
			{
				hr.dnt();
			}));
		}

		/// <summary>
		/// An empty or null choice does nothing; otherwise the file loads with the save prompt
		/// enabled.
		/// </summary>
		private void OpenRecentFile()
		{
			string filepath = RecentFilePicker.kkl();
			if (string.IsNullOrEmpty(filepath) == false)
			{
				LoadProjectFile(filepath, true);
			}
		}

		/// <summary>
		/// Uses the same save gate as OpenProjectDocumenter, then stops if
		/// DocumentationValidator.vdg rejects the project. The result of eq.cjd is started with
		/// Process.Start. A DocumentationException shows only its message, while any other
		/// exception is also logged through ChangeApplier.cys and shown with a prefix.
		/// </summary>
		private void CreateDocumentation()
		{
			if (string.IsNullOrEmpty(GetProject().FilePath) || GetProject().IsChanged)
			{
				if (false == AccessGuard.axw(Strings.apm(155915713), this))
				{
					return;
				}
				if (false == SaveProject(false))
				{
					return;
				}
			}
			if (DocumentationValidator.vdg(GetProject()) == false)
			{
				return;
			}
			ChangeApplier.cxu();
			try
			{
				Process.Start(eq.cjd(GetProject(), ConnectorRegistry.gfd()));
			}
			catch (DocumentationException ex1)
			{
				AccessGuard.axv(ex1.Message, this);
				return;
			}
			catch (Exception ex)
			{
				ChangeApplier.cys(ex, null);
				AccessGuard.axv(Strings.apm(155915684) + ex.Message, this);
			}
		}

		private void ShowProjectDocumenter()
		{
			ProjectDocumenter.yvs(GetProject());
		}

		/// <summary>
		/// Reads the current action's first output dataset and Workspace.mhz().Name;
		/// RequestDatasetExport checks the table control before this runs.
		/// </summary>
		private void ExportDataset()
		{
			DatasetExporter.qrv(Workspace.CurrentAction().FirstOutput.Dataset, Workspace.mhz().Name);
		}

		private void RefreshNewsFeed()
		{
			StartView.lrg(AppContext.hea());
		}
	}
}
