/*
 * Hosts the workflow editor's ribbon tabs, home screen and status bar, and routes named ribbon and
 * shortcut commands to the work area, side bar, module bar and dialogs. InitializeCommands binds
 * command names to buttons and key gestures on a shortcut manager, which calls back to decide
 * enablement and visibility and to run ExecuteCommand. That method applies pending side bar edits,
 * checks that the selection may change, then dispatches by name. The Project property holds the
 * open project; the new, open, load and unsaved-copy paths replace it and reset the editor through
 * DoAfterLoadProjectActions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Morph.Catalog;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.ProjectSignatures;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Errors;
using Morph.FSContracts;
using Morph.HomeScreen;
using Morph.Licensing;
using Morph.Parameters;
using Morph.Publish;
using Morph.Purchase;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Workflow.ModuleBar;
using Morph.Workflow.ModuleDiagram;
using Morph.Workflow.WorkArea;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Workspace;
using LicenseManager = Morph.Licensing.LicenseManager;
using Table = Morph.CSContracts.Table;

using Views;

namespace Morph.Workflow
{
    // The drop arguments with the dropped files (ControlFactory.cs), which the FileDropEventHandler delegate
    // takes; the namespace Morph holds another FileDropEventArgs (a single file name)
    using FileDropEventArgs = global::FileDropEventArgs;

 internal partial class WorkflowAppControl : UserControl, HelpHost
 {
  /// <summary>
  /// Wires this control and its work area into the collaborators before anything is shown: the run
  /// controller, undo manager, accelerators, side bar and module bar all receive the same WorkArea
  /// instance. The recent-projects menu is filled here, while command registration waits for Show.
  /// </summary>
  public WorkflowAppControl()
  {
   InitializeComponent();

   // control_Loaded removes itself on its first run and Unloaded then arms control_Reloaded, so
   // the server-link handlers are attached while the control is loaded and detached while it is
   // not.
   Loaded += control_Loaded;
   Unloaded += control_Unloaded;

   ToolWindowManager = new WorkflowWindowManager(this);

   WorkArea.AppControl = this;
   RunController.SetAppControl(this);
   WorkAreaAction.SetWorkArea(WorkArea);
   UndoRedoManager.SetWorkArea(WorkArea);
   ActionAccelerator.WorkArea = WorkArea;
   SideBar.AttachWorkArea(WorkArea);
   ModuleBar.WorkArea = WorkArea;

   InitializeRecentMenus();

   // Every tab change passes through tabCommands_CurrentItemChanging, which can cancel it when the
   // side bar or a title edit refuses to give up.
   tabCommands.Items.CurrentChanging += tabCommands_CurrentItemChanging;

   // Repository and license changes arrive as events; the first refreshes the repository label,
   // the second the license-dependent UI, and RefreshLicenseInfo marshals onto the dispatcher
   // itself.
   DataConnectorRepositoryManager.RepositoryChanged += (s, e) =>
   {
    ShowRepositoryStatus();
   };

   LicenseManager.LicenseInfoUpdated += (s, e) =>
   {
    RefreshLicenseInfo();
   };
  }

  #region Constants
  /// <summary>
  /// These names are the keys shared by InitializeCommands, commandManager_CommandCanExecute,
  /// commandManager_CommandIsVisible and the ExecuteCommand switch. A name missing from a switch
  /// falls to that switch's default (enabled, visible, or no action), so a new command needs an
  /// entry in each place that must treat it specially.
  /// </summary>
  public const string NewCommandName = "New";
  public const string OpenCommandName = "Open";
  public const string OpenFromServerCommandName = "OpenFromServer";
  public const string OpenFromCatalogCommandName = "OpenFromCatalog";
  public const string SaveCommandName = "Save";
  public const string SaveAsCommandName = "SaveAs";
  public const string AutoRunCommandName = "AutoRun";
  public const string RunCommandName = "Run";
  public const string ReloadRunCommandName = "ReloadRun";
  public const string RunActionCommandName = "RunAction";
  public const string EditParametersCommandName = "EditParameters";
  public const string AddRemoveFavoritesCommandName = "AddRemoveFavorites";
  public const string GenerateDocumentationCommandName = "GenerateDocumentation";
  public const string PublishCommandName = "Publish";
  public const string PublishToCatalogCommandName = "PublishToCatalog";
  public const string ScheduleCommandName = "Schedule";
  public const string EmbeddedConnectorsCommandName = "EmbeddedConnectors";
  public const string AddDataCommandName = "AddData";
  public const string DeriveTableCommandName = "DeriveTable";
  public const string DeriveTableInNewGroupCommandName = "DeriveTableInNewGroup";
  public const string DeriveChartCommandName = "DeriveChart";
  public const string RemoveCommandName = "Remove";
  public const string RenameCommandName = "Rename";
  public const string MoveCommandName = "Move";
  public const string MoveToNewGroupCommandName = "MoveToNewGroup";
  public const string FindActionsCommandName = "FindActions";
  public const string FitColumnsCommandName = "FitColumns";
  public const string AddSandBoxCommandName = "AddSandBox";
  public const string AddSandBoxInNewGroupCommandName = "AddSandBoxInNewGroup";
  public const string AddModuleCommandName = "AddModule";
  public const string ImportModuleCommandName = "ImportModule";
  public const string AddActionCommandName = "AddAction";
  public const string RemoveActionsCommandName = "RemoveActions";
  public const string MoveLeftActionsCommandName = "MoveLeftActions";
  public const string MoveRightActionsCommandName = "MoveRightActions";
  public const string SplitActionsCommandName = "SplitActions";
  public const string MergeActionsCommandName = "MergeActions";
  public const string UndoCommandName = "Undo";
  public const string RedoCommandName = "Redo";
  public const string MinimizeAllCommandName = "MinimizeAll";
  public const string RestoreAllCommandName = "RestoreAll";
  public const string GoToRowCommandName = "GoToRow";
  public const string SearchDatasetCommandName = "SearchDataset";
  public const string ExitAnalysisModeCommandName = "ExitAnalysisMode";
  public const string AddGroupCommandName = "AddGroup";
  public const string ExitDiagramModeCommandName = "ExitDiagramMode";
  public const string AddReportTableCommandName = "AddReportTable";
  public const string AddLayoutObjectCommandName = "AddLayoutObject";
  public const string RemoveReportObjectCommandName = "RemoveReportObject";
  public const string PageBordersCommandName = "PageBorders";
  public const string GeneratePdfCommandName = "GeneratePdf";
  public const string BuyLicenseCommandName = "BuyLicense";
  public const string AskCommunityCommandName = "AskCommunity";
  public const string QuickTutorialCommandName = "QuickTutorial";
  public const string AddFiltersCommandName = "AddFilters";
  public const string TableMetadataCommandName = "TableMetadata";
  public const string SendSaveCommandName = "SendSave";
  public const string CopyCommandName = "Copy";
  public const string ManageConnectorsCommandName = "ManageConnectors";
  public const string QueryCommandName = "Query";
  public const string TableFontSizeCommandName = "TableFontSize";
  public const string FiltersPanelCommandName = "FiltersPanel";
  public const string ObjectsPanelCommandName = "ObjectsPanel";
  public const string DependencyModeCommandName = "DependencyMode";
  public const string DiagramZoomCommandName = "DiagramZoom";
  public const string SelectNextGroupCommandName = "SelectNextGroup";
  public const string SelectPreviousGroupCommandName = "SelectPreviousGroup";
  public const string SelectNextTableCommandName = "SelectNextTable";
  public const string SelectNextModuleCommandName = "SelectNextModule";
  public const string SelectPreviousModuleCommandName = "SelectPreviousModule";
  #endregion

  /// <summary>
  /// Backing field for Project; only the property setter assigns it, which keeps the
  /// PropertyChanged subscription on the current project.
  /// </summary>
  private Project? _project;

  /// <summary>
  /// Reset and refilled by InitializeCommands on every Show and cleared by Hide.
  /// </summary>
  public ShortcutManager CommandManager = new ShortcutManager();
  /// <summary>
  /// Milliseconds ShowRunProgressBar waits before showing the progress item, so a run that ends
  /// within this time never shows it.
  /// </summary>
  public const int RunProgressBarDelay = 500;
  /// <summary>
  /// Set by HideRunProgressBar and checked after the delay, so a run that finished during the wait
  /// leaves the bar hidden.
  /// </summary>
  private bool _showRunProgressBarCancelled = false;

  /// <summary>
  /// Side bar, module bar and report tabs belong to WorkArea; these properties forward to it, so
  /// every use depends on WorkArea being present.
  /// </summary>
  public SidebarHost SideBar
  {
   get
   {
    return WorkArea.SideBar;
   }
  }
  public Morph.Workflow.ModuleBar.ModuleBarControl ModuleBar
  {
   get
   {
    return WorkArea.ModuleBar;
   }
  }
  public ReportPagesView ReportTabControl
  {
   get
   {
    return WorkArea.ReportTabControl;
   }
  }

  /// <summary>
  /// Assigned by the owner; UpdateTitle, the open-from-server paths and the home screen methods
  /// dereference it, so it must be set before the control loads.
  /// </summary>
  public MainWindow MainWindow { get; set; }
  public WorkflowWindowManager ToolWindowManager { get; private set; }

  #region Control events

  /// <summary>
  /// Runs once on first load: attaches server-link handlers, sets the title, processes the command
  /// line (which opens a file or creates a new project) and starts the news feed. The unsaved-copy
  /// check comes last and is skipped when ProcessCommandLine has already set
  /// AreUnsavedCopiesChecked or the app is not in workflow editor mode.
  /// </summary>
  private void control_Loaded(object sender, RoutedEventArgs e)
  {
   Loaded -= control_Loaded;

   ServerLinkManager.AddConnectionStateChanged(new EventHandler(serverLinkManager_StatusChanged));
   ServerLinkManager.AddSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);
   ServerLinkManager.AddServerLinksChanged(serverLinkManager_ConfigurationChanged);

   UpdateTitle();
   ctlHomeScreen.Refresh();
   ProcessCommandLine();
   ShowStatus();
   Global.NewsFeed.GetItems().CollectionChanged += newsfeed_Changed;

   if (Global.Configuration.News.ShouldDownloadFeed())
   {
    Global.NewsFeed.StartRefresh();
   }

   if (MainWindow.AppMode == AppMode.WorkflowEditor && !AreUnsavedCopiesChecked)
   {
    CheckUnsavedCopies();
   }
  }

  private void control_Unloaded(object sender, RoutedEventArgs e)
  {
   // The handler is removed with a new delegate. Delegates with the same target and method compare
   // equal, so this removes the one added in control_Loaded or control_Reloaded.
   ServerLinkManager.RemoveConnectionStateChanged(new EventHandler(serverLinkManager_StatusChanged));
   ServerLinkManager.RemoveSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);
   ServerLinkManager.RemoveServerLinksChanged(serverLinkManager_ConfigurationChanged);
   // Removing before adding keeps a single control_Reloaded subscription even when Unloaded fires
   // several times without a Loaded in between.
   Loaded -= control_Reloaded;
   Loaded += control_Reloaded;
  }

  /// <summary>
  /// Re-attaches the server-link handlers on a load that follows an unload, then removes itself
  /// until the next Unloaded arms it again.
  /// </summary>
  private void control_Reloaded(object sender, RoutedEventArgs e)
  {
   Loaded -= control_Reloaded;
   ServerLinkManager.AddConnectionStateChanged(new EventHandler(serverLinkManager_StatusChanged));
   ServerLinkManager.AddSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);
   ServerLinkManager.AddServerLinksChanged(serverLinkManager_ConfigurationChanged);
  }

  /// <summary>
  /// Connection state changes both the repository label and the enablement of opening from server
  /// or catalog, hence the command refresh.
  /// </summary>
  private void serverLinkManager_StatusChanged(object? sender, EventArgs e)
  {
   ShowRepositoryStatus();
   UpdateCommands();
  }

  private void serverLinkManager_SelectedSpaceNameChanged(object? sender, EventArgs e)
  {
   ShowRepositoryStatus();
  }

  /// <summary>
  /// A change to the server link list makes the data connector repository reconnect; the label then
  /// updates through the RepositoryChanged handler wired in the constructor.
  /// </summary>
  private void serverLinkManager_ConfigurationChanged(object? sender, EventArgs e)
  {
   DataConnectorRepositoryManager.Connect();
  }

  /// <summary>
  /// Ends inline edits first, then asks the side bar whether it may lose its selection, then offers
  /// to save. A false answer at either gate keeps the window open; the side bar is disposed only
  /// when closing is confirmed.
  /// </summary>
  public bool CanClose()
  {
   WorkArea.CancelEditingTabName();
   WorkArea.CancelEditingTitle();

   if (SideBar.CanChangeSelection(true) == false)
   {
    return false;
   }

   if (!PromptSaveProject())
   {
    return false;
   }

   SideBar.Dispose();

   return true;
  }

  /// <summary>
  /// With an active action, help opens on that action's category; otherwise the general help opens.
  /// </summary>
  public void OpenHelp()
  {
   if (WorkArea.ActiveAction != null)
   {
    Global.OpenActionHelp(ActionRegistry.GetActionCategory(WorkArea.ActiveAction));
    return;
   }

   Global.OpenHelp();
  }

  /// <summary>
  /// Called when this view becomes active: commands are registered anew, tooltips attached and the
  /// font size, zoom and dependency controls seeded from the work area's current values. The home
  /// screen is shown when there are recent projects; otherwise the editor opens directly.
  /// </summary>
  public void Show()
  {
   InitializeCommands();
   ToolTipHelper.AttachTooltips(tabCommands, CommandManager);
   CommandManager.NotifyShortcut(TableFontSizeCommandName, WorkArea.TableFontSize);
   CommandManager.NotifyShortcut(DiagramZoomCommandName, WorkArea.ModuleDiagram.ZoomLevel);
   CommandManager.NotifyShortcut(DependencyModeCommandName, WorkArea.ModuleDiagram.DependencyMode);
   ctlAbout.ContextMenu.SetEnabled(true);

   if (Global.RecentProjectsManager.HasItems)
   {
    ShowHomeScreen();
   }
   else
   {
    HideHomeScreen();
   }

   UpdateCommands();
  }

  /// <summary>
  /// Inverse of Show: disables the home-screen and about commands, clears the shortcut manager and
  /// detaches the tab tooltips.
  /// </summary>
  public void Hide()
  {
   ctlHomeScreen.CommandManager.SetEnabled(false);
   ctlAbout.ContextMenu.SetEnabled(false);
   CommandManager.Clear3();
   ToolTipHelper.DetachTooltips(tabCommands);
  }

  /// <summary>
  /// Shows the import tip only when the selected module's first table starts with a file or cloud
  /// import action; a null project, module or table, or an empty action list, ends quietly.
  /// </summary>
  public void ShowTipAfterImportFile()
  {
   if (Project == null)
   {
    return;
   }

   var action = Module?.Tables.FirstOrDefault()?.Actions.FirstOrDefault();
   if (action == null)
   {
    return;
   }

   var actionType = action.GetType();
   if (ActionRegistry.IsFileImportType(actionType) || ActionRegistry.IsCloudImportType(actionType))
   {
    QuickTutorialManager.TryShowTip(ActionItem.ImportFile, null);
   }
  }

  /// <summary>
  /// Reset first so repeated Show calls start from an empty set. Several names bind more than one
  /// button (the same command on different tabs) and some have only a key gesture and no button.
  /// </summary>
  private void InitializeCommands()
  {
   CommandManager.Reset();

   // Main commands
   CommandManager.Register(NewCommandName, btnNewProject, new KeyGesture(Key.N, ModifierKeys.Control));
   CommandManager.Register(new ElementHandlerBinder(OpenCommandName, btnOpenProject, new KeyGesture(Key.O, ModifierKeys.Control)));
   CommandManager.Register(OpenFromServerCommandName, btnOpenFromServer);
   CommandManager.Register(OpenFromCatalogCommandName, btnOpenFromCatalog);
   CommandManager.Register(SaveCommandName, [btnSaveProject, btnSaveProjectMain, btnSaveProjectAnalysis, btnSaveProjectExtensions], new KeyGesture(Key.S, ModifierKeys.Control));
   CommandManager.Register(SaveAsCommandName, btnSaveProjectAs);
   CommandManager.Register(AutoRunCommandName, btnAutoRun);
   CommandManager.Register(RunCommandName, btnRun, new KeyGesture(Key.F5));
   CommandManager.Register(ReloadRunCommandName, btnReloadRun, new KeyGesture(Key.F5, ModifierKeys.Control));
   CommandManager.Register(RunActionCommandName, btnRunAction);
   CommandManager.Register(EditParametersCommandName, btnEditParameters, new KeyGesture(Key.F6));
   CommandManager.Register(AddRemoveFavoritesCommandName, btnFavorite);
   CommandManager.Register(GenerateDocumentationCommandName, btnGenerateDocumentation);
   CommandManager.Register(PublishCommandName, btnPublish);
   CommandManager.Register(PublishToCatalogCommandName, btnPublishToCatalog);
   CommandManager.Register(ScheduleCommandName, btnSchedule);
   CommandManager.Register(EmbeddedConnectorsCommandName, btnEmbeddedConnectors);

   // Design commands
   CommandManager.Register(AddDataCommandName, [btnAddData, btnAddDataDesign], new KeyGesture(Key.T, ModifierKeys.Control));
   CommandManager.Register(DeriveTableCommandName, [btnDeriveTable, btnDeriveTableDiagram], new KeyGesture(Key.D, ModifierKeys.Control));
   CommandManager.Register(DeriveTableInNewGroupCommandName, new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift));
   CommandManager.Register(DeriveChartCommandName, btnDeriveChart);
   CommandManager.Register(RemoveCommandName, btnRemove, new KeyGesture(Key.Delete));
   CommandManager.Register(RenameCommandName, btnRename, new KeyGesture(Key.F2));
   CommandManager.Register(MoveCommandName, [btnMove, btnMoveDiagram], new KeyGesture(Key.M, ModifierKeys.Control));
   CommandManager.Register(MoveToNewGroupCommandName, new KeyGesture(Key.M, ModifierKeys.Control | ModifierKeys.Shift));
   CommandManager.Register(FindActionsCommandName, btnFindActions, new KeyGesture(Key.F, ModifierKeys.Alt));
   CommandManager.Register(FitColumnsCommandName, [btnFitColumns, btnFitColumnsAnalysis]);
   CommandManager.Register(AddSandBoxCommandName, new KeyGesture(Key.B, ModifierKeys.Control));
   CommandManager.Register(AddSandBoxInNewGroupCommandName, new KeyGesture(Key.B, ModifierKeys.Control | ModifierKeys.Shift));
   CommandManager.Register(AddModuleCommandName, btnAddModule);
   CommandManager.Register(ImportModuleCommandName, btnImportModule);
   CommandManager.Register(AddActionCommandName, [btnAddAction, btnAddActionDesign, btnAddActionAnalysis], new KeyGesture(Key.Q, ModifierKeys.Control));
   CommandManager.Register(RemoveActionsCommandName, btnRemoveActions);
   CommandManager.Register(MoveLeftActionsCommandName, btnMoveLeftActions);
   CommandManager.Register(MoveRightActionsCommandName, btnMoveRightActions);
   CommandManager.Register(SplitActionsCommandName, btnSplitActions);
   CommandManager.Register(MergeActionsCommandName, btnMergeActions);
   CommandManager.Register(UndoCommandName, [btnUndo, btnUndoAnalysis, btnUndoExtensions], new KeyGesture(Key.Z, ModifierKeys.Control));
   CommandManager.Register(RedoCommandName, [btnRedo, btnRedoAnalysis, btnRedoExtensions], new KeyGesture(Key.Y, ModifierKeys.Control));
   CommandManager.Register(MinimizeAllCommandName, btnMinimizeAll);
   CommandManager.Register(RestoreAllCommandName, btnRestoreAll);
   CommandManager.Register(GoToRowCommandName, [btnGoToRow, btnGoToRowAnalysis], new KeyGesture(Key.G, ModifierKeys.Control));
   CommandManager.Register(SearchDatasetCommandName, [btnSearchDataset, btnSearchDatasetAnalysis], new KeyGesture(Key.F, ModifierKeys.Control));
   CommandManager.Register(ExitAnalysisModeCommandName, btnExitAnalysisMode);

   // Diagram
   CommandManager.Register(ExitDiagramModeCommandName, btnExitDiagramMode);
   CommandManager.Register(AddGroupCommandName, btnAddGroup);

   // Extensions
   CommandManager.Register(AddReportTableCommandName, btnAddReportTable);
   CommandManager.Register(AddLayoutObjectCommandName, btnAddLayoutObject);
   // Remove and RemoveReportObject both use the Delete gesture; their enable checks in
   // commandManager_CommandCanExecute differ, the latter needing extensions mode and a selected
   // report object.
   CommandManager.Register(RemoveReportObjectCommandName, btnRemoveReportObject, new KeyGesture(Key.Delete));
   CommandManager.Register(PageBordersCommandName, btnPageBorders);
   CommandManager.Register(GeneratePdfCommandName, btnGeneratePdf);

   // Help
   CommandManager.Register(BuyLicenseCommandName, btnBuyLicense);
   CommandManager.Register(AskCommunityCommandName, btnAskCommunity, new KeyGesture(Key.F1, ModifierKeys.Shift));
   CommandManager.Register(QuickTutorialCommandName, btnQuickTutorial);

   // Analysis
   CommandManager.Register(AddFiltersCommandName, btnAddFilter);
   CommandManager.Register(TableMetadataCommandName, btnTableMetadata);
   CommandManager.Register(SendSaveCommandName, btnSendSave);

   // Misc
   CommandManager.Register(CopyCommandName, new KeyGesture(Key.C, ModifierKeys.Control));
   CommandManager.Register(ManageConnectorsCommandName, new KeyGesture(Key.F7));
   CommandManager.Register(QueryCommandName, new KeyGesture(Key.F8));

   // These binders carry a value, not just a click: ExecuteCommand casts the data it receives to
   // FontSizeSetting, bool, ModuleDiagramDependencyMode or DiagramDetail, so the value each one
   // passes must be of that type or the cast throws.
   CommandManager.Register(new ReportContainerEditor(TableFontSizeCommandName, ctlTableFontSize));
   CommandManager.Register(new CheckBoxGroupBinder(FiltersPanelCommandName, btnFiltersPanel));
   CommandManager.Register(new CheckBoxGroupBinder(ObjectsPanelCommandName, btnObjectsPanel));
   CommandManager.Register(new EnumComboBoxHandler<ModuleDiagramDependencyMode>(DependencyModeCommandName, cboDependencyMode));
   CommandManager.Register(new DiagramZoomBinding(DiagramZoomCommandName, ctlDiagramZoom));
   CommandManager.Register(SelectNextGroupCommandName, new KeyGesture(Key.Tab, ModifierKeys.Control));
   CommandManager.Register(SelectPreviousGroupCommandName, new KeyGesture(Key.Tab, ModifierKeys.Control | ModifierKeys.Shift));
   CommandManager.Register(SelectNextTableCommandName, new KeyGesture(Key.F2, ModifierKeys.Control));
   CommandManager.Register(SelectNextModuleCommandName, new KeyGesture(Key.PageDown, ModifierKeys.Control));
   CommandManager.Register(SelectPreviousModuleCommandName, new KeyGesture(Key.PageUp, ModifierKeys.Control));

   // Initialize
   CommandManager.SetHostElement(Window.GetWindow(this));
   // The callbacks are attached after every registration and after the host window was looked up
   // just above, so Show must run once the control sits in a window; UpdateCommands then applies
   // the first enablement pass.
   CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
   CommandManager.AddDependencyRequestedHandler(new CommandIsVisibleHandler(commandManager_CommandIsVisible));
   CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));

   UpdateCommands();
  }

  /// <summary>
  /// The main command set is enabled on every tab except Home and the home-screen set only on Home;
  /// RequestAll then asks the handlers again for each command's state. The underscores in the
  /// favorite texts mark WPF access keys.
  /// </summary>
  public void UpdateCommands()
  {
   CommandManager.SetEnabled(tabCommands.SelectedItem != tbiHome);
   ctlHomeScreen.CommandManager.SetEnabled(tabCommands.SelectedItem == tbiHome);
   CommandManager.RequestAll();

   // The && short-circuits, so Project.FilePath is read only when a project with a path exists.
   bool isFavorite = CanAddRemoveFavorite && Global.FavoriteProjectsManager.IsFavorite(Project.FilePath);
   btnFavorite.Image = isFavorite ? ResourceLoader.GetImage(Morph.Assets.ImageResources.AddFavorite) : ResourceLoader.GetImage(Morph.Assets.ImageResources.RemoveFavorite);
   btnFavorite.Text = isFavorite ? "Remo_ve favorite" : "Add to _favorites";

   // The AutoRun image follows the selected module; with no module it keeps its last image.
   if (Module != null)
   {
    btnAutoRun.Image = Module.AutoRun ? ResourceLoader.GetImage(Morph.Assets.ImageResources.AutoRunOn) : ResourceLoader.GetImage(Morph.Assets.ImageResources.AutoRunOff);
   }
  }

  /// <summary>
  /// Answers, for the command name in the event, whether it can run now, from the state of the
  /// project, work area, undo history and server link. Names not listed are always enabled.
  /// </summary>
  private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
  {
   // Holds SideBar.IsSidebarOpen(); used only to block Remove while the side bar is open.
   bool noTableSelected = SideBar.IsSidebarOpen();

   switch (e.GetMessage())
   {
    case AddDataCommandName: e.SetIsHandled(CanAddData); break;
    // Opening from server or catalog needs an active connection; the visibility handler hides
    // these commands under the same condition.
    case OpenFromServerCommandName: e.SetIsHandled(ServerLinkManager.GetConnectionState() == ConnectionState.Connected); break;
    case OpenFromCatalogCommandName: e.SetIsHandled(ServerLinkManager.GetConnectionState() == ConnectionState.Connected); break;
    case SaveCommandName: e.SetIsHandled(Project != null && Project.IsChanged); break;
    case RunCommandName: e.SetIsHandled(WorkArea.CanRun); break;
    case ReloadRunCommandName: e.SetIsHandled(WorkArea.CanReloadRun); break;
    case PublishCommandName: e.SetIsHandled(CanPublishProject); break;
    case GenerateDocumentationCommandName: e.SetIsHandled(CanPublishProject); break;
    case PublishToCatalogCommandName: e.SetIsHandled(CanPublishProject); break;
    case AddRemoveFavoritesCommandName: e.SetIsHandled(CanAddRemoveFavorite); break;
    case ScheduleCommandName: e.SetIsHandled(CanScheduleProject); break;
    case RunActionCommandName: e.SetIsHandled(WorkArea.CanRunAction); break;
    case UndoCommandName: e.SetIsHandled(UndoRedoManager.CanUndo()); break;
    case RedoCommandName: e.SetIsHandled(UndoRedoManager.CanRedo()); break;
    case CopyCommandName: e.SetIsHandled(WorkArea.CanCopy); break;
    case RemoveCommandName: e.SetIsHandled(WorkArea.CanRemoveSelectedTable && !noTableSelected); break;
    case RenameCommandName: e.SetIsHandled(WorkArea.CanStartRenamingTable); break;
    case MoveCommandName: e.SetIsHandled(WorkArea.CanMoveSelectedTableToGroup); break;
    case MoveToNewGroupCommandName: e.SetIsHandled(WorkArea.CanMoveSelectedTableToNewGroup); break;
    case DeriveTableCommandName: e.SetIsHandled(WorkArea.CanDerive); break;
    case DeriveTableInNewGroupCommandName: e.SetIsHandled(WorkArea.CanDerive); break;
    case AddSandBoxCommandName: e.SetIsHandled(WorkArea.CanAddSandBox); break;
    case AddSandBoxInNewGroupCommandName: e.SetIsHandled(WorkArea.CanAddSandBox); break;
    case FindActionsCommandName: e.SetIsHandled(WorkArea.CanFindActions); break;
    case FitColumnsCommandName: e.SetIsHandled(WorkArea.CanFitColumns); break;
    case AddActionCommandName: e.SetIsHandled(WorkArea.CanAddAction); break;
    case RemoveActionsCommandName: e.SetIsHandled(WorkArea.CanRemoveSelectedActions); break;
    case MoveLeftActionsCommandName: e.SetIsHandled(WorkArea.CanMoveLeftSelectedActions); break;
    case MoveRightActionsCommandName: e.SetIsHandled(WorkArea.CanMoveRightSelectedActions); break;
    case SplitActionsCommandName: e.SetIsHandled(WorkArea.CanSplitActions); break;
    case MergeActionsCommandName: e.SetIsHandled(WorkArea.CanMergeActions); break;
    case MinimizeAllCommandName: e.SetIsHandled(WorkArea.CanMinimizeObjects); break;
    case RestoreAllCommandName: e.SetIsHandled(WorkArea.CanRestoreObjects); break;
    case RemoveReportObjectCommandName: e.SetIsHandled(WorkArea.ExtensionsMode && ReportTabControl.HasSelectedObject()); break;
    case GoToRowCommandName: e.SetIsHandled(WorkArea.CanGoToRow); break;
    case SearchDatasetCommandName: e.SetIsHandled(WorkArea.CanSearchDataset); break;
    case ExitAnalysisModeCommandName: e.SetIsHandled(WorkArea.AnalysisMode); break;
    case ExitDiagramModeCommandName: e.SetIsHandled(WorkArea.DiagramMode); break;
    case AddFiltersCommandName: e.SetIsHandled(WorkArea.CanAddFilters); break;
    case TableMetadataCommandName: e.SetIsHandled(WorkArea.CanShowTableMetadata); break;
    // The == true comparison turns a null table control into false.
    case SendSaveCommandName: e.SetIsHandled(WorkArea.SelectedTableControl?.CanSendDataset == true); break;
    case TableFontSizeCommandName: e.SetIsHandled(true); break;
    case FiltersPanelCommandName: e.SetIsHandled(true); break;
    case ObjectsPanelCommandName: e.SetIsHandled(true); break;
    case SelectNextGroupCommandName: e.SetIsHandled(WorkArea.CanSelectNextGroup); break;
    case SelectPreviousGroupCommandName: e.SetIsHandled(WorkArea.CanSelectPreviousGroup); break;
    case SelectNextTableCommandName: e.SetIsHandled(WorkArea.CanSelectNextTableControl); break;
    case SelectNextModuleCommandName: e.SetIsHandled(ModuleBar.CanSelectNextModule); break;
    case SelectPreviousModuleCommandName: e.SetIsHandled(ModuleBar.CanSelectPreviousModule); break;

    default: e.SetIsHandled(true); break;
   }
  }

  /// <summary>
  /// Decides per command whether it is shown. Server and catalog opening appear only while
  /// connected; Buy license appears only outside lease mode and with a free or demo license. Every
  /// other command is visible.
  /// </summary>
  private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
  {
   switch (e.GetMessage())
   {
    case OpenFromServerCommandName:
    case OpenFromCatalogCommandName:
     e.SetProceed(ServerLinkManager.GetConnectionState() == ConnectionState.Connected);
     break;
    case BuyLicenseCommandName:
     e.SetProceed(Global.Configuration.LicenseMode != LicenseMode2.Lease && LicenseManager.IsFreeOrDemoLicense());
     break;
    default:
     e.SetProceed(true);
     break;
   }
  }

  private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
  {
   ExecuteCommand(e.GetName(), e.GetValue());
  }

  /// <summary>
  /// Runs for every triggered command and can be called directly. Before dispatch it commits
  /// pending side bar edits where the command depends on them and asks the side bar whether the
  /// selection may change; any refusal ends the call with nothing done. It then closes the side
  /// bar, dispatches by name and refreshes the status bar.
  /// </summary>
  public void ExecuteCommand(string commandName, Object? data = null)
  {
   // Saving must capture edits still open in the side bar: an action editor is applied, with the
   // module's AutoRun passed along, otherwise the visible panel is applied. A false result
   // abandons the save.
   if (HelperUtil.IsOneOf(commandName, SaveCommandName, SaveAsCommandName))
   {
    if (SideBar.IsActionEditorShown())
    {
     if (!SideBar.GetActionContainer().Apply(false, Module.AutoRun))
     {
      return;
     }
    }
    else
    {
     if (!SideBar.ApplyPanel())
     {
      return;
     }
    }

    // Apply analysis (and modifiers) changes from the current tab when saving a project
    if (WorkArea.AnalysisMode)
    {
     WorkArea.AnalysisPanel.GetAnalysisCollectionControl().ApplyFilters();
    }
   }

   // Runs also commit the editor first, passing false so Apply itself triggers no run. AutoRun
   // counts only when turning it on, since turning it off runs nothing.
   if (HelperUtil.IsOneOf(commandName, RunCommandName, ReloadRunCommandName) ||
       (commandName == AutoRunCommandName && !Module.AutoRun))
   {
    if (SideBar.IsActionEditorShown() && !SideBar.GetActionContainer().Apply(false, false))
    {
     return; // Don't run if parameters are invalid
    }
    if (SideBar.IsParametersShown() && !SideBar.ApplyPanel())
    {
     return;
    }
   }

   // Commands listed here act in place and skip the selection-change check. For the others
   // CanChangeSelection decides, receiving true for the commands in the second list; a false
   // answer stops the command.
   if (!HelperUtil.IsOneOf(commandName, UndoCommandName, RedoCommandName, RemoveCommandName, RemoveActionsCommandName, MinimizeAllCommandName, RestoreAllCommandName, FitColumnsCommandName, AutoRunCommandName))
   {
    bool keepSelection = HelperUtil.IsOneOf(commandName, GenerateDocumentationCommandName, ManageConnectorsCommandName, EditParametersCommandName, PublishCommandName, ExitAnalysisModeCommandName);
    if (SideBar.CanChangeSelection(keepSelection) == false)
    {
     return;
    }
   }

   // The side bar is closed before every command that reaches the switch.
   SideBar.SetSidebarOpen(false);

   switch (commandName)
   {
    case NewCommandName: NewProject(true, true); break;
    case OpenCommandName: OpenProject(); break;
    case OpenFromServerCommandName: OpenProjectFromServer(); break;
    case OpenFromCatalogCommandName: OpenProjectFromCatalog(); break;
    case SaveCommandName: SaveProject(false); break;
    case SaveAsCommandName: SaveProject(true); break;
    case AutoRunCommandName: ToggleAutoRun(); break;
    case RunCommandName: Run(false); break;
    case ReloadRunCommandName: Run(true); break;
    case RunActionCommandName: WorkArea.RunUpToActiveAction(); break;
    case EditParametersCommandName: Parameters.ParametersDialog.ShowParametersDialog(); break;
    case ManageConnectorsCommandName: DataConnectorsDialog.ShowDataConnectorsDialog(); break;
    case EmbeddedConnectorsCommandName: EmbeddedDataConnectorsDialog.ShowEmbeddedConnectorsDialog(); break;
    case AddRemoveFavoritesCommandName: AddRemoveFavorite(); break;
    case GenerateDocumentationCommandName: GenerateDocumentation(); break;
    case PublishCommandName: PublishProject(); break;
    case PublishToCatalogCommandName: PublishProjectToCatalog(); break;
    case ScheduleCommandName: ScheduleProject(); break;
    case RemoveCommandName: WorkArea.RemoveSelectedTable(); break;
    // In diagram mode the diagram derives from its own selection; otherwise the work area derives
    // a file-view table. Both booleans are true only for the new-group variant.
    case DeriveTableCommandName:
     if (WorkArea.DiagramMode) WorkArea.ModuleDiagram.DeriveTable(false, false);
     else WorkArea.DeriveTable(false, false, TableViewMode.File);
     break;
    case DeriveTableInNewGroupCommandName:
     if (WorkArea.DiagramMode) WorkArea.ModuleDiagram.DeriveTable(true, true);
     else WorkArea.DeriveTable(true, true, TableViewMode.File);
     break;
    case DeriveChartCommandName: WorkArea.DeriveTable(false, false, TableViewMode.Chart); break;
    case RenameCommandName: WorkArea.StartRenamingTable(); break;
    // With more than one group the table is moved to an existing group; with a single group there
    // is nowhere else to go, so a new group is created. E.g. Groups.Count 1 calls MoveToNewGroup,
    // Groups.Count 3 calls MoveToGroup.
    case MoveCommandName:
     if (WorkArea.DiagramMode)
     {
      if (Module!.Groups.Count > 1) WorkArea.ModuleDiagram.MoveToGroup();
      else WorkArea.ModuleDiagram.MoveToNewGroup();
     }
     else
     {
      if (Module.Groups.Count > 1) WorkArea.MoveSelectedTableToGroup();
      else WorkArea.MoveSelectedTableToNewGroup(false);
     }
     break;
    case MoveToNewGroupCommandName:
     if (WorkArea.DiagramMode) WorkArea.ModuleDiagram.MoveToNewGroup();
     else WorkArea.MoveSelectedTableToNewGroup(true);
     break;
    case FindActionsCommandName: FindActions(); break;
    case FitColumnsCommandName: WorkArea.SelectedTableControl.FitColumns(); break;
    case AddSandBoxCommandName: WorkArea.AddSandbox(false); break;
    case AddSandBoxInNewGroupCommandName: WorkArea.AddSandbox(true); break;
    case AddDataCommandName: AddData(); break;
    case AddModuleCommandName: ModuleBar.AddModule(true); break;
    case ImportModuleCommandName: ModuleBar.ImportModule(); break;
    case AddActionCommandName: WorkArea.AddAction(true); break;
    case RemoveActionsCommandName: WorkArea.RemoveSelectedActions(); break;
    case MoveLeftActionsCommandName: WorkArea.MoveLeftSelectedActions(); break;
    case MoveRightActionsCommandName: WorkArea.MoveRightSelectedActions(); break;
    case SplitActionsCommandName: WorkArea.SplitActions(); break;
    case MergeActionsCommandName: WorkArea.MergeActions(); break;
    case UndoCommandName: Undo(); break;
    case RedoCommandName: Redo(); break;
    case MinimizeAllCommandName: WorkArea.MinimizeObjects(); break;
    case RestoreAllCommandName: WorkArea.RestoreObjects(); break;
    case AddGroupCommandName: WorkArea.ModuleDiagram.AddGroup(); break;
    case AddReportTableCommandName: ReportTabControl.AddTableAt(null); break;
    case AddLayoutObjectCommandName: SideBar.ToggleDefaultPanel(); break;
    case RemoveReportObjectCommandName: ReportTabControl.DeleteSelectedObject(); break;
    case CopyCommandName: WorkArea.SelectedTableControl!.Copy(); break;
    case PageBordersCommandName: ReportTabControl.TogglePageBorders(); break;
    case GeneratePdfCommandName: ReportPdfExporter.ExportReportToPdf(WorkArea); break;
    case BuyLicenseCommandName: Morph.Purchase.PurchaseWizard.ShowPurchaseWizard(); break;
    case GoToRowCommandName: WorkArea.GoToRow(); break;
    case SearchDatasetCommandName: WorkArea.SearchDataset(); break;
    case ExitAnalysisModeCommandName: WorkArea.SwitchFromAnalysisMode(); break;
    case ExitDiagramModeCommandName: SwitchFromDiagramMode(); break;
    case AddFiltersCommandName: WorkArea.AddFilters(); break;
    case TableMetadataCommandName: WorkArea.ShowTableMetadata(); break;
    case SendSaveCommandName: WorkArea.SelectedTableControl?.ShowSendSaveDialog(); break;
    case QuickTutorialCommandName: QuickTutorialManager.ShowTip(Window.GetWindow(this)); break;
    case AskCommunityCommandName: Global.OpenCommunity(); break;
    case QueryCommandName: ConnectorSourcePage.OpenQuery(string.Empty); break;
    // Value commands: data is the new control value and is cast without checks, so a null or
    // wrongly typed value throws here.
    case TableFontSizeCommandName: this.WorkArea.TableFontSize = (FontSizeSetting)data!; break;
    case FiltersPanelCommandName: ToggleFiltersPanel((bool)data!); break;
    case ObjectsPanelCommandName: ToggleObjectsPanel((bool)data!); break;
    case DependencyModeCommandName: this.WorkArea.ModuleDiagram.SetDependencyMode((ModuleDiagramDependencyMode)data!); break;
    case DiagramZoomCommandName: WorkArea.ModuleDiagram.SetZoomLevel((DiagramDetail)data!); break;
    case SelectNextGroupCommandName: WorkArea.SelectNextGroup(); break;
    case SelectPreviousGroupCommandName: WorkArea.SelectPreviousGroup(); break;
    case SelectNextTableCommandName: WorkArea.SelectNextTableControl(); break;
    case SelectNextModuleCommandName: ModuleBar.SelectNextModule(); break;
    case SelectPreviousModuleCommandName: ModuleBar.SelectPreviousModule(); break;
   }

   // Refreshed after every dispatched command, including those that returned early inside their
   // own method.
   ShowStatus();
  }

  #endregion

  #region WorkArea events

  /// <summary>
  /// Forwards the dropped files and drop location to the shared open path, where a single file
  /// opens by its type and several become one combined action.
  /// </summary>
  private void workArea_FileDrop(object sender, FileDropEventArgs e)
  {
   HandleFilesDrop(e.GetFiles(), e.Location);
  }

  /// <summary>
  /// A selection change affects status texts, command enablement and the cell profiler tool window.
  /// </summary>
  private void workArea_SelectionChanged(object sender, EventArgs e)
  {
   ShowStatus();
   UpdateCommands();
   ToolWindowManager.RefreshCellProfiler();
  }

  private void workArea_SideBarExtenderShown(object sender, EventArgs e)
  {
   ToolWindowManager.HideWindows();
  }

  /// <summary>
  /// Tool windows return only on tabs where they belong; Home, Extensions and Diagram keep them
  /// hidden.
  /// </summary>
  private void workArea_SideBarExtenderHidden(object sender, EventArgs e)
  {
   if (HelperUtil.IsOneOf(tabCommands.SelectedItem, tbiHome, tbiExtensions, tbiDiagram) == false)
   {
    ToolWindowManager.ShowWindows();
   }
  }

  #endregion

  /// <summary>
  /// Only IsChanged matters here, since it drives the enablement of Save.
  /// </summary>
  private void project_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
  {
   if (e.PropertyName == nameof(Project.IsChanged))
   {
    UpdateCommands();
   }
  }

  #region WorkflowAppControl properties

  /// <summary>
  /// Swapping projects moves the PropertyChanged subscription from the old project to the new one,
  /// so only the open project refreshes commands, and hands the new project to the module bar. Null
  /// is allowed and leaves nothing subscribed.
  /// </summary>
  public Project? Project
  {
   get
   {
    return _project;
   }
   set
   {
    if (_project != null)
    {
     _project.PropertyChanged -= project_PropertyChanged;
    }
    _project = value;
    ModuleBar.Project = _project;
    if (_project != null)
    {
     _project.PropertyChanged += project_PropertyChanged;
    }
   }
  }

  /// <summary>
  /// Reads through to the project's selected module and is null with no project. Setting it with no
  /// project, or to the module already selected, does nothing; otherwise the module bar selects it
  /// too.
  /// </summary>
  public Morph.CSContracts.Module? Module
  {
   get
   {
    if (_project == null)
    {
     return null;
    }
    return _project.SelectedModule;
   }
   set
   {
    if (_project != null && _project.SelectedModule != value)
    {
     _project.SelectedModule = value;
     ModuleBar.SelectModule(value);
    }
   }
  }
  #endregion

  #region Project actions

  /// <summary>
  /// The order matters: the save prompt can cancel, the autosave state is marked saved, runs of an
  /// auto-running module are cancelled, and then an unsaved copy may be restored instead. Only when
  /// none is restored does an empty project with the global data-types map replace the current one.
  /// </summary>
  public void NewProject(bool hideHomeScreen, bool checkUnsavedCopies)
  {
   if (!PromptSaveProject())
   {
    return;
   }

   AutoSaveManager.GetInstance().MarkSaved();
   Loggers.App.Debug("Initializing new project");
   if (Module?.AutoRun ?? false)
   {
    RunController.CancelRuns();
   }
   // CheckUnsavedCopies returns true when the user picked a copy, even if loading it failed,
   // because that path installs its own project either way.
   if (checkUnsavedCopies && this.CheckUnsavedCopies())
   {
    return;
   }
   Project = new Project()
   {
    DataTypesMap = Global.DataTypesMap
   };
   DoAfterLoadProjectActions(hideHomeScreen);
  }

  /// <summary>
  /// Returns false when the user cancels the save prompt or the file dialog, otherwise the result
  /// of LoadProject.
  /// </summary>
  public bool OpenProject()
  {
   if (!PromptSaveProject())
   {
    return false;
   }

   string? fileName = FileDialogService.ShowOpenFile(Localize("Open"), Global.ProjectFileExtension, Morph.Properties.Resources.SFILTER_PROJECT_FILE, null, true, Window.GetWindow(this));
   if (fileName != null)
   {
    AutoSaveManager.GetInstance().MarkSaved();
    return LoadProject(fileName);
   }

   return false;
  }

  /// <summary>
  /// Checks run before any file dialog: a free license refuses projects with more than 20 actions
  /// (21 actions shows the upgrade offer and returns false whatever the answer), and an older
  /// project version needs confirmation. Any exception is logged and shown, returns false and
  /// leaves IsChanged as it was.
  /// </summary>
  public bool SaveProject(bool showSaveAsDialog)
  {
   try
   {
    if (LicenseManager.IsFreeVersion() && Project.AllActions.Count > 20)
    {
     if (MessageDialogs.ConfirmYesNo(Localize($"Your license restricts the maximum number of actions to {20}.\r\nDo you want to upgrade your license now?"), this))
     {
      PurchaseWizard.ShowPurchaseWizard();
     }

     return false;
    }

    // Only a numeric OriginalVersion is compared; e.g. OriginalVersion 3 against a current version
    // 4 shows the dialog, while a non-numeric value skips the check.
    if (int.TryParse(Project.OriginalVersion, out int ov))
    {
     int newProjectVersion = int.Parse(ContractsUtil.GetProjectVersion());
     if (ov < newProjectVersion)
     {
      if (!ProjectEarlierVersionDialog.ShowDialog(new Version(Project.AppVersion), AppUtil.GetApplicationVersion(), Window.GetWindow(this)))
      {
       return false;
      }
     }
    }

    // The stored path is reused unless Save As was chosen or the project has never been saved;
    // then the save dialog opens on the current path.
    string? fileName = null;
    if (!showSaveAsDialog && !string.IsNullOrEmpty(Project.FilePath))
    {
     fileName = Project.FilePath;
    }
    else
    {
     fileName = FileDialogService.ShowSaveFile(Localize("Save"), Global.ProjectFileExtension, Morph.Properties.Resources.SFILTER_PROJECT_FILE, Project.FilePath, true, Window.GetWindow(this));
    }

    if (fileName == null)
    {
     return false;
    }

    LogHelpers.LogProjectTables(Project, fileName, showSaveAsDialog);

    // The wait cursor is cleared in both the normal and the catch path; a null OverrideCursor
    // returns to normal cursor handling.
    System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
    Project.SaveFile(fileName);
    Mouse.OverrideCursor = null;
    // Only after SaveFile returned without error is the project marked unchanged, the autosave
    // state reset and the path added to recent projects.
    Project.IsChanged = false;
    AutoSaveManager.GetInstance().MarkSaved();
    Global.RecentProjectsManager.Add(fileName);
    UpdateTitle();
    SideBar.UpdateForSelection();

    return true;
   }
   catch (Exception ex)
   {
    Mouse.OverrideCursor = null;

    Loggers.App.Error(ex, "Failed to save the project");
    MessageDialogs.ShowError(string.Format(Localize("Could not save the project: {0}"), ex.Message), this);
    return false;
   }
  }

  /// <summary>
  /// Returns true to proceed and false to stop. No project or no changes proceeds at once; Yes
  /// proceeds only if saving succeeds; No proceeds and discards the changes; Cancel (null) stops.
  /// </summary>
  private bool PromptSaveProject()
  {
   if (Project == null)
   {
    return true;
   }

   if (Project.IsChanged == false)
   {
    return true;
   }

   bool? result = MessageDialogs.ConfirmYesNoCancel(Localize("This project has unsaved changes\r\n\r\nDo you want to save this project?"), this);
   if (result == true)
   {
    return SaveProject(false);
   }

   if (result == false)
   {
    return true;
   }

   return false;
  }

  /// <summary>
  /// Reads the file into a new Project before touching the current one. Any exception lands in the
  /// catch branch, which installs an empty project and leaves the home screen as it is. With
  /// promptSave false the caller has already dealt with unsaved changes.
  /// </summary>
  public bool LoadProject(string filePath, bool promptSave = false)
  {
   try
   {
    if (promptSave && !PromptSaveProject())
    {
     return false;
    }

    if (Module?.AutoRun ?? false)
    {
     RunController.CancelRuns();
    }

    AutoSaveManager.GetInstance().MarkSaved();
    // The autosave manager can substitute a restore path for the requested one; the substituted
    // path is the one read and added to recent projects.
    filePath = AutoSaveManager.GetInstance().ResolveRestorePath(filePath);

    Mouse.OverrideCursor = Cursors.Wait;
    Loggers.App.Debug("Loading project: {filePath}", filePath);
    var newProject = new Project();
    List<string>? conversionReport = newProject.ReadFile(filePath, true);
    // A signature mismatch blocks opening only for a free license without a server connection; in
    // every other case the project loads.
    if (newProject.VerificationResult is ProjectSignatureVerificationResult.SignatureMismatch)
    {
     // If license is in free version disallow tampered projects, unless are using a
     // pro license from the Server
     if (LicenseManager.IsFreeVersion() && ServerLinkManager.GetConnectionState() != ConnectionState.Connected)
     {
      Mouse.OverrideCursor = null;
      MessageDialogs.ShowError("The project file signature cannot be verified, the project might have been tampered and can only be opened in a pro license.\r\nOpen the project in a pro license to resign it, it is recommended to verify that the project does not contain unintended content.", this);
      Loggers.App.Debug("Toggle path {filePath} to verified path", filePath);
      return false;
     }
    }

    newProject.DataTypesMap = Global.DataTypesMap;
    // Counts outdated actions from the start module so the status bar can show them right after
    // loading.
    newProject.UpdateUncalculatedActionCounter(newProject.StartModule!);

    Project = newProject;
    Global.RecentProjectsManager.Add(filePath);
    DoAfterLoadProjectActions(true);

    Mouse.OverrideCursor = null;
    // Format conversions reported by ReadFile are shown after the editor is reset, and only when
    // the report has entries.
    if (conversionReport?.IsNullOrEmpty() == false)
    {
     ConversionReportWindow.ShowConversionReportWindow(conversionReport, Window.GetWindow(this));
    }

    return true;
   }
   catch (Exception ex)
   {
    Mouse.OverrideCursor = null;

    Loggers.App.Error(ex, "Failed to load the project");
    // Dropping the entry keeps a path that failed to load out of the recent list.
    Global.RecentProjectsManager.Remove(filePath); // Remove it in case it's not valid anymore
    MessageDialogs.ShowError(string.Format(Localize("Could not load the project: {0}"), ex.Message), this);

    Project = new Project() { DataTypesMap = Global.DataTypesMap };
    DoAfterLoadProjectActions(false);

    return false;
   }
  }

  /// <summary>
  /// Resets per-project editor state after Project changes: leaves analysis mode, clears the
  /// diagram and the undo history (so undo cannot reach into the previous project), closes tool
  /// windows and the side bar, and refreshes title, commands, selection bar, status and diagram.
  /// Callers pass false to leave the home screen as it is.
  /// </summary>
  private void DoAfterLoadProjectActions(bool hideHomeScreen)
  {
   if (hideHomeScreen)
   {
    HideHomeScreen();
   }

   WorkArea.SwitchFromAnalysisMode();
   WorkArea.ModuleDiagram.Clear();
   UndoRedoManager.ClearHistory();
   ToolWindowManager.CloseWindows();
   ConnectorSelection.ClearUnsharedName();
   UpdateTitle();
   UpdateCommands();
   WorkArea.UpdateSelectionBar();
   ShowStatus();
   SideBar.SetSidebarOpen(false);
   SideBar.UpdateForSelection();
   WorkArea.RefreshDiagram();
   RecentStringList.Clear();
  }

  /// <summary>
  /// The dialog runs inside LoadRepository's callback. ServerFilePath is set only after a
  /// successful load, because LoadProject replaces Project and an earlier assignment would mark the
  /// old project.
  /// </summary>
  public void OpenProjectFromServer()
  {
   RepositoryProgressController.LoadRepository(() =>
   {
    (string filePath, string remoteFilePath) = OpenProjectFromServerDialog.ShowOpenProjectFromServerDialog(MainWindow);
    if (!string.IsNullOrEmpty(filePath))
    {
     MainWindow.AppMode = AppMode.WorkflowEditor;
     if (LoadProject(filePath, true))
     {
      Project.ServerFilePath = remoteFilePath;
     }
    }
   }, true, null);
  }

  /// <summary>
  /// Same flow for a known server path: the second dialog turns it into a local file path, and the
  /// server path itself is stored on the loaded project.
  /// </summary>
  public void OpenProjectFromServer(string path)
  {
   RepositoryProgressController.LoadRepository(() =>
   {
    string filePath = OpenProjectFromServerDialog2.SelectServerPath(path, MainWindow);
    if (!string.IsNullOrEmpty(filePath))
    {
     MainWindow.AppMode = AppMode.WorkflowEditor;
     if (LoadProject(filePath, true))
     {
      Project.ServerFilePath = path;
     }
    }
   }, true, null);
  }

  /// <summary>
  /// Catalog opening needs no repository load; the remote path returned with the local file becomes
  /// ServerFilePath after a successful load.
  /// </summary>
  public void OpenProjectFromCatalog()
  {
   (string filePath, string remoteFilePath) = OpenProjectFromCatalogDialog.ShowOpenProjectFromCatalogDialog(MainWindow);
   if (!string.IsNullOrEmpty(filePath))
   {
    MainWindow.AppMode = AppMode.WorkflowEditor;
    if (LoadProject(filePath, true))
    {
     Project.ServerFilePath = remoteFilePath;
    }
   }
  }

  /// <summary>
  /// Selects the named module and, given an input state, overrides its parameters; an unknown name
  /// shows an error and changes nothing. Project must be non-null.
  /// </summary>
  public void OpenModule(string moduleName, Morph.CSContracts.InputState.InputState? inputState)
  {
   var module = Project.Modules.FindByKey(moduleName);
   if (module != null)
   {
    ModuleBar.SelectModule(module);
    if (inputState != null)
    {
     OverrideParameters(module, inputState.Parameters);
    }
   }
   else
   {
    MessageDialogs.ShowError(string.Format(Localize("Could not find or load the specified module {0}"), StringUtil.InDoubleQuotes(moduleName)), this);
   }
  }

  public void HandleFilesDrop(string[] fileNames, Point? location = null)
  {
   Loggers.Ui.Debug($"Entering HandleFilesDrop and try to open files: " + StringUtil.JoinStringList(fileNames, Environment.NewLine));
   OpenFilesOrFolder(fileNames, location);
  }

  /// <summary>
  /// Only a whitelisted command line with an input file opens it; otherwise an empty project is
  /// created without the unsaved-copy check, which control_Loaded performs right after. Setting
  /// AreUnsavedCopiesChecked before opening makes control_Loaded skip that check, and
  /// ReadInputState runs only after a project file loads.
  /// </summary>
  private void ProcessCommandLine()
  {
   if (Global.CommandLine.IsWhitelisted() && !string.IsNullOrEmpty(Global.CommandLine.GetInputFile()))
   {
    HideHomeScreen();
    AreUnsavedCopiesChecked = true;
    ShowStatus();
    OpenFileOrFolder(Global.CommandLine.GetInputFile(), true, null, ReadInputState);
   }
   else
   {
    NewProject(false, false);
   }
  }

  /// <summary>
  /// Applies an input state file after a command-line project load: picks a module (the start
  /// module when none is named), optionally a table and an action, then overrides parameters and
  /// deletes the state file. Any exception is logged and shown, and the file is then not deleted.
  /// </summary>
  private void ReadInputState()
  {
   if (!string.IsNullOrEmpty(Global.CommandLine.GetInputStatePath()))
   {
    try
    {
     // Read input state and tries to select a module, table, action and override parameters
     var inputState = new Morph.CSContracts.InputState.InputState();
     inputState.ReadFile(Global.CommandLine.GetInputStatePath());

     Module module = Project.StartModule;
     if (!string.IsNullOrEmpty(inputState.ModuleName))
     {
      module = Project.Modules.FindByKey(inputState.ModuleName);
      if (module == null)
      {
       MessageDialogs.ShowError(string.Format(Localize("Could not find or load the specified module {0}"), StringUtil.InDoubleQuotes(inputState.ModuleName)), this);
       return;
      }
      ModuleBar.SelectModule(module);

      if (!string.IsNullOrEmpty(inputState.TableName))
      {
       // A table name that is not found sets SelectedTable to null and skips the action.
       Table? table = module.FindTableByName(inputState.TableName);
       WorkArea.SelectedTable = table;
       // ActionPosition must index an existing action: with 3 actions, positions 0 to 2 select
       // one, while -1 or 3 leaves only the table selected.
       if (inputState.ActionPosition > -1 && table != null && inputState.ActionPosition >= 0 && inputState.ActionPosition <= table.Actions.Count - 1)
       {
        WorkArea.SetActiveAction(table.Actions[inputState.ActionPosition], true);
       }
      }
     }
     else
     {
      // Without a module name the start module is selected and the table and action names are not
      // looked at.
      ModuleBar.SelectModule(module);
     }

     OverrideParameters(module, inputState.Parameters);

     FileSystemUtil.DeleteTempFileIfExists(Global.CommandLine.GetInputStatePath(), true);
    }
    catch (Exception ex)
    {
     Loggers.App.Error(ex, $"Failed to load input state file");
     MessageDialogs.ShowError(string.Format(Localize("Could not load the input state file: {0}"), ex.Message), this);
    }
   }
  }

  /// <summary>
  /// Applies parameter values from an input state to a module. The values are written to a clone of
  /// the module's parameters. The module receives the clone only through ApplyParametersToModule,
  /// after the overridden-parameters dialog is confirmed or the errors are shown. An empty input collection does nothing,
  /// not even a sidebar refresh.
  /// </summary>
  private void OverrideParameters(Module module, Morph.CSContracts.InputState.InputParameterCollection inputParameters)
  {
   if (inputParameters.Any())
   {
    var parametersClone = module.Parameters.Clone();
    var errorBuilder = new StringBuilder();
    var parametersDisplay = new List<ParameterInfo>();

    foreach (var newParam in inputParameters)
    {
     // Each input parameter yields either a display row or an error line: unknown names,
     // calculated parameters, parameters that are not writeable and missing values each add error
     // text and are skipped.
     var parameter = parametersClone.FindByName(newParam.Name);
     if (parameter == null)
     {
      errorBuilder.AppendLine(string.Format(Localize("- Could not find the parameter: {0}"), ContractsUtil.ParameterName(newParam.Name)));
      continue;
     }
     if (parameter.IsCalculated)
     {
      errorBuilder.AppendLine(string.Format(Localize("- The parameter {0} is calculated and cannot be overriden."), ContractsUtil.ParameterName(newParam.Name)));
      continue;
     }
     if (parameter is IWriteableParameter writeableParam)
     {
      if (newParam.Result != null)
      {
       // The old value is captured before Deconstruct so the dialog row shows before and after; a
       // failed Deconstruct still adds a row with whatever value the parameter then holds, and its
       // message joins the errors.
       string oldValue = parameter.Value;
       try
       {
        writeableParam.Deconstruct(newParam.Result);
       }
       catch (Exception ex)
       {
        errorBuilder.AppendLine(ex.Message);
       }
       parametersDisplay.Add(new ParameterInfo(parameter.Name, oldValue, parameter.Value));
      }
      else
      {
       errorBuilder.AppendLine(string.Format(Localize("Parameter {0} has no value specified"), newParam.Name));
      }
     }
     else
     {
      errorBuilder.AppendLine(string.Format(Localize("- The parameter {0} cannot be overriden as it has no value."), ContractsUtil.ParameterName(newParam.Name)));
     }
    }

    string errors = errorBuilder.ToString();
    // Any error text takes the error branch, which applies the accepted values without the
    // confirmation dialog. The dialog runs only when every input parameter was accepted.
    if (!string.IsNullOrEmpty(errors))
    {
     MessageDialogs.ShowError(string.Format(Localize("The following parameters could not be overriden:\r\n\r\n{0}\r\nBut the rest were applied."), errors), this);
     ModelParameterUpdater.GetInstance().ApplyParametersToModule(module, parametersClone);
    }
    else if (OverriddenParametersDialog.ShowOverriddenParametersDialog(parametersDisplay, module, Window.GetWindow(this)))
    {
     ModelParameterUpdater.GetInstance().ApplyParametersToModule(module, parametersClone);
    }

    // The panel is refreshed even when the dialog was declined and nothing was applied.
    SideBar.RefreshPanel();
   }
  }

  /// <summary>
  /// async void: callers continue before the license dialog or the file import finishes, and
  /// exceptions after an await do not reach them. Project files load here, skipping the save prompt
  /// for the command line; license files open the license setup; anything else is imported as a new
  /// table in the selected workspace.
  /// </summary>
  public async void OpenFileOrFolder(string path, bool fromCommandLine, Point? newTableLocation, Action? afterOpenProjectCallback = null)
  {
   // If it's a shortcut, resolve it and use original target
   path = ShortcutHelper.ResolveShortcut(path);

   // The extension is lower-cased before it is compared with the extension constants, so an
   // upper-case extension in the path still matches a lower-case constant.
   string ext = FileSystemUtil.SafeGetExtension(path).ToLower();
   if (ext == Global.ProjectFileExtension)
   {
    if (fromCommandLine || PromptSaveProject())
    {
     if (LoadProject(path, false))
     {
      afterOpenProjectCallback?.Invoke();
     }
     else if (fromCommandLine)
     {
      // A failed command-line load still leaves an empty project for the editor to show.
      NewProject(true, false);
     }
    }
   }
   else if (ext == Global.LicenseFileExtension)
   {
    if (fromCommandLine)
    {
     NewProject(true, false);
    }

    // StartNew with the synchronization-context scheduler queues the dialog on the UI thread after
    // this method yields, instead of running it inline.
    await Task.Factory.StartNew(() => LicenseSetupDialog.ShowLicenseSetupDialog(path, Window.GetWindow(this)), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
   }
   else
   {
    // Command-line imports first get a fresh project, since ProcessCommandLine creates none on
    // this path.
    if (fromCommandLine)
    {
     NewProject(true, false);
    }

    // The table is added to the work area, so diagram mode is left first.
    SwitchFromDiagramMode();

    (ActionBase? action, AnalysisView? analysisObject, bool isLink) = await Task.Factory.StartNew(() => FileSystemActionHelper.OpenFileOrFolder(path, Project, Module, MainWindow), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
    if (action != null)
    {
     // IsEdited follows isLink from the helper, while the multi-file path always sets it true.
     action.IsEdited = isLink;
     var actions = new List<ActionBase>() { action };
     WorkArea.AddTableToSelectedWorkspace(actions, newTableLocation, Path.GetFileName(path), false, fromCommandLine, analysisObject);
    }
   }
  }

  /// <summary>
  /// A single path uses the per-file logic; several paths become one action created from all the
  /// files and named after the first. No project-file or license handling happens for multiple
  /// paths.
  /// </summary>
  public void OpenFilesOrFolder(string[] paths, Point? newTableLocation, Action? afterOpenProjectCallback = null)
  {
   if (paths.Length == 1)
   {
    OpenFileOrFolder(paths[0], false, newTableLocation, afterOpenProjectCallback);
    return;
   }

   SwitchFromDiagramMode();

   ActionBase? action = FileDropHelper.CreateActionFromFiles(paths, Project, Module, MainWindow);
   if (action != null)
   {
    action.IsEdited = true;
    WorkArea.AddTableToSelectedWorkspace(new List<ActionBase>() { action }, newTableLocation, Path.GetFileName(paths[0]));
   }
  }

  public void UpdateTitle()
  {
   string projectFilePath = String.Empty;
   if (Project != null)
   {
    projectFilePath = (String.IsNullOrEmpty(Project.FileName) ? "New project" : Project.FileName) + " - ";
   }

   string title = LicenseManager.LicenseInfo.GetVersionName();

   MainWindow.Title = projectFilePath + AppUtil.GetApplicationProductName() + (!String.IsNullOrEmpty(title) ? " - " : string.Empty) + title;
  }

  /// <summary>
  /// Flipping AutoRun marks the project changed and updates the button image; turning it off
  /// cancels runs in progress, turning it on starts a run on the main window thread.
  /// </summary>
  private void ToggleAutoRun()
  {
   if (Module!.AutoRun)
   {
    Module.AutoRun = false;
    Project!.IsChanged = true;
    UpdateCommands();
    RunController.CancelRuns();
   }
   else
   {
    Module!.AutoRun = true;
    Project!.IsChanged = true;
    UpdateCommands();
    RunController.RunOnMainWindowThread();
   }
  }

  /// <summary>
  /// Starts a run of the selected module without waiting for it; true invalidates action outputs
  /// first for the reload run. Module must be non-null.
  /// </summary>
  public void Run(bool invalidateActionOutput = false)
  {
   Loggers.Ui.Debug(invalidateActionOutput ? "Invoking reload run ({moduleDisplayName})" : "Invoking run ({moduleDisplayName})", Module!.DisplayName);
   RunController.RunModuleAsync(Module, invalidateActionOutput);
  }

  /// <summary>
  /// A project must exist and have been saved, since favorites are kept by file path.
  /// </summary>
  public bool CanAddRemoveFavorite
  {
   get
   {
    return Project != null && !String.IsNullOrEmpty(Project.FilePath);
   }
  }

  public void AddRemoveFavorite()
  {
   if (CanAddRemoveFavorite)
   {
    if (Global.FavoriteProjectsManager.IsFavorite(Project.FilePath))
    {
     Global.FavoriteProjectsManager.Remove(Project.FilePath);
    }
    else
    {
     Global.FavoriteProjectsManager.Add(Project.FilePath);
    }

    UpdateCommands();
   }
  }

  /// <summary>
  /// Documentation needs a saved, unchanged project; the user can save now or stop. After the
  /// dialog, the path of the generated HTML document is opened through the shell.
  /// DocumentationException messages are shown as they are; other failures are logged and shown
  /// with a generic message.
  /// </summary>
  private void GenerateDocumentation()
  {
   RepositoryProgressController.LoadRepository(() =>
   {
    if (String.IsNullOrEmpty(Project.FilePath) || Project.IsChanged)
    {
     if (!MessageDialogs.ConfirmYesNo(Localize("This project must be saved before generating documentation\r\n\r\nDo you want to save the project now?"), this))
     {
      return;
     }
     if (!SaveProject(false))
     {
      return;
     }
    }

    if (!DocumentationDialog.ShowDocumentationDialog(Project, Window.GetWindow(this)))
    {
     return;
    }

    Loggers.Ui.Debug("Starting the web browser to view the generated documentation");
    try
    {
     System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(DocumentHelper.GenerateHtmlDocument(Project, DataConnectorRepositoryManager.SafeGetDataConnectorCollection())) { UseShellExecute = true });
    }
    catch (DocumentationException ex)
    {
     MessageDialogs.ShowError(ex.Message, this);
    }
    catch (Exception ex)
    {
     Loggers.App.Error(ex, "Could not generate the documentation");
     MessageDialogs.ShowError(string.Format(Localize("Failed to view the files for the documentation due the following error:\r\n{0}\r\n\r\nMake sure you have a web browser installed (e.g. Microsoft Internet Explorer)."), ex.Message), this);
    }
   }, true, null);
  }

  /// <summary>
  /// Publishing, documentation and catalog publishing need a project whose HasTables is true;
  /// CanScheduleProject applies the same test.
  /// </summary>
  private bool CanPublishProject
  {
   get
   {
    return Project != null && Project.HasTables;
   }
  }

  private bool CanScheduleProject
  {
   get
   {
    return Project != null && Project.HasTables;
   }
  }

  /// <summary>
  /// Checked here too, since ExecuteCommand can be called directly without the enablement check.
  /// </summary>
  private void PublishProject()
  {
   if (!CanPublishProject)
   {
    return;
   }

   RepositoryProgressController.LoadRepository(() => PublishProjectDialog.ShowPublishProjectDialog(Project, MainWindow), true, null);
  }

  private void PublishProjectToCatalog()
  {
   if (!CanPublishProject)
   {
    return;
   }

   PublishWindow.Open(Project, MainWindow);
  }

  /// <summary>
  /// After the dialog, UpdateSandbox sends the data to the named sandbox or, with no name, creates
  /// a new one; New imports a dataset action with only a title; other modes import through the
  /// returned connector, passing isLink.
  /// </summary>
  public void ReceiveDatasetFromServer()
  {
   RepositoryProgressController.LoadRepository(() =>
   {
    HideHomeScreen();

    if (SideBar.CanChangeSelection(true) == false)
    {
     return;
    }
    if (ReceiveDatasetFromServerDialog.ShowReceiveDatasetFromServerDialog(Module, out ImportMode mode, out string title, out Dataset? data, out Morph.CSContracts.Analysis.AnalysisView? analysisObject, out string existentSandbox, out DataConnectorDefinition? dataConnector, out var isLink))
    {
     if (mode == ImportMode.UpdateSandbox)
     {
      if (String.IsNullOrEmpty(existentSandbox))
      {
       WorkArea.AddSandbox(data, analysisObject, String.Empty);
      }
      else
      {
       WorkArea.SendToSandbox(existentSandbox, data);
      }
     }
     else
     {
      ActionBase action = mode == ImportMode.New
                          ? new ImportDatasetAction(title)
                          : new ImportDatasetAction(isLink, dataConnector, title);

      action.IsEdited = true;
      WorkArea.AddTableToSelectedWorkspace(new List<ActionBase>() { action }, null, Path.GetFileName(title), true, false, analysisObject);
     }
    }
   }, true, null);
  }

  /// <summary>
  /// The paste dialog starts from the header preference; a null result means cancelled and adds
  /// nothing, while a confirmed paste becomes a new sandbox.
  /// </summary>
  public void PasteData()
  {
   HideHomeScreen();

   if (SideBar.CanChangeSelection(true) == false)
   {
    return;
   }
   var dataset = PasteDataDialog.ShowPasteDataDialog(Global.Configuration.Preferences.HasHeaders(), true, Window.GetWindow(this));
   if (dataset != null)
   {
    HideHomeScreen();
    WorkArea.AddSandbox(dataset, null, string.Empty);
   }
  }

  /// <summary>
  /// Scheduling registers the project's saved file path, so an unsaved or changed project must be
  /// saved first; declining or a failed save stops.
  /// </summary>
  private void ScheduleProject()
  {
   if (String.IsNullOrEmpty(Project.FilePath) || Project.IsChanged)
   {
    if (!MessageDialogs.ConfirmYesNo(Localize("This project must be saved before scheduling\r\n\r\nDo you want to save the project now?"), this))
    {
     return;
    }
    if (!SaveProject(false))
    {
     return;
    }
   }

   LauncherClient.AddJob(Project.FilePath, Window.GetWindow(this));
  }

  /// <summary>
  /// Set by CheckUnsavedCopies and ProcessCommandLine; control_Loaded reads it so the unsaved-copy
  /// prompt is not offered again.
  /// </summary>
  public bool AreUnsavedCopiesChecked { get; private set; } = false;
  /// <summary>
  /// Sets the flag before prompting. Returns true only when a copy was chosen; that copy is then
  /// loaded and replaces the current project.
  /// </summary>
  public bool CheckUnsavedCopies()
  {
   AreUnsavedCopiesChecked = true;

   string unsavedCopiesFilePath = AutoSaveManager.GetInstance().PromptUnsavedCopy();
   if (!String.IsNullOrEmpty(unsavedCopiesFilePath))
   {
    NewProjectFromUnsavedCopy(unsavedCopiesFilePath);
    return true;
   }

   return false;
  }

  /// <summary>
  /// Loads an autosaved copy as a new, unsaved project: FilePath is cleared so Save asks for a
  /// location, the copy file is deleted once read so it is not offered again, and IsChanged is set
  /// last, after DoAfterLoadProjectActions, so the project counts as modified. If reading throws,
  /// the file remains and an empty project is installed.
  /// </summary>
  public bool NewProjectFromUnsavedCopy(string filePath)
  {
   try
   {
    Loggers.App.Debug("Initializing project from unsaved copy: {path}", filePath);
    if (Module?.AutoRun ?? false)
    {
     RunController.CancelRuns();
    }

    Mouse.OverrideCursor = Cursors.Wait;
    var project = new Project()
    {
     DataTypesMap = Global.DataTypesMap,
    };
    var conversionReport = project.ReadFile(filePath, true);
    project.FilePath = String.Empty;
    File.Delete(filePath);

    project.UpdateUncalculatedActionCounter(project.StartModule!);
    Project = project;
    DoAfterLoadProjectActions(true);

    Mouse.OverrideCursor = null;
    if (conversionReport?.IsNullOrEmpty() == false)
    {
     ConversionReportWindow.ShowConversionReportWindow(conversionReport, Window.GetWindow(this));
    }

    Project.IsChanged = true;
    return true;
   }
   catch (Exception ex)
   {
    Mouse.OverrideCursor = null;

    Loggers.App.Error(ex, "Failed to create new project from unsaved copy");
    MessageDialogs.ShowError(string.Format(Localize("Could not load the project: {0}"), ex.Message), this);
    Project = new Project() { DataTypesMap = Global.DataTypesMap };
    DoAfterLoadProjectActions(false);
    return false;
   }
  }

  /// <summary>
  /// Diagram mode hides every other tab and shows only the diagram tab, with the work area flag set
  /// after the tab is selected; tool windows and the side-bar flyout are hidden. Calling it again
  /// does nothing.
  /// </summary>
  public void SwitchToDiagramMode()
  {
   if (WorkArea.DiagramMode)
   {
    return;
   }

   WpfUtil.SetVisibility(false, tbiHome, tbiMain, tbiProject, tbiDesign, tbiAnalysis, tbiExtensions);
   WpfUtil.SetVisibility(true, tbiDiagram);
   tabCommands.SelectedItem = tbiDiagram;
   WorkArea.DiagramMode = true;
   UpdateCommands();
   ShowStatus();
   SideBar.UpdateForSelection();
   ToolWindowManager.HideWindows();
   ExpandSideBarFlyout.Hide();
  }

  /// <summary>
  /// Restores the normal tabs (analysis stays hidden) and returns to the main tab and the tool
  /// windows; outside diagram mode it does nothing.
  /// </summary>
  public void SwitchFromDiagramMode()
  {
   if (!WorkArea.DiagramMode)
   {
    return;
   }

   WorkArea.DiagramMode = false;
   WpfUtil.SetVisibility(true, tbiHome, tbiMain, tbiProject, tbiDesign, tbiExtensions);
   WpfUtil.SetVisibility(false, tbiDiagram);
   tabCommands.SelectedItem = tbiMain;
   UpdateCommands();
   ShowStatus();
   SideBar.UpdateForSelection();

   ToolWindowManager.ShowWindows();
  }

  /// <summary>
  /// Unlike diagram mode, extensions mode keeps every tab visible and only selects the Extensions
  /// tab.
  /// </summary>
  public void SwitchToExtensionsMode()
  {
   if (WorkArea.ExtensionsMode)
   {
    return;
   }

   WorkArea.ExtensionsMode = true;
   tabCommands.SelectedItem = tbiExtensions;
   UpdateCommands();
   ShowStatus();
   SideBar.UpdateForSelection();
   ToolWindowManager.HideWindows();
   ExpandSideBarFlyout.Hide();
  }

  public void SwitchFromExtensionsMode()
  {
   if (!WorkArea.ExtensionsMode)
   {
    return;
   }

   WorkArea.ExtensionsMode = false;
   tabCommands.SelectedItem = tbiMain;
   UpdateCommands();
   ShowStatus();
   SideBar.UpdateForSelection();
   ToolWindowManager.ShowWindows();
  }

  /// <summary>
  /// Hidden with no project. Outside extensions mode the items follow the selected table and active
  /// action: with no table control the module's action count shows; with one, row, input and output
  /// sizes and filter count show when their values exist. In extensions mode only the selected
  /// report object's name, location and size show. Counters are recalculated only when asked.
  /// </summary>
  public void ShowStatus(bool calculateErrorAndUncalculatedActionCounts = false)
  {
   if (Project == null)
   {
    WpfUtil.SetVisibility(false, statusBar);
    return;
   }
   WpfUtil.SetVisibility(true, statusBar);

   string projectFile = String.IsNullOrEmpty(Project.FilePath) ? "New project" : Project.FilePath;

   // The path is trimmed to the text block's maximum width minus 20; when trimming changed it, the
   // full path becomes the tooltip.
   tbProject.Text = WpfUtil.GetTrimmedPath(projectFile, tbProject.MaxWidth - 20, tbProject.FontFamily, tbProject.FontSize, tbProject.Foreground);
   tbProject.ToolTip = tbProject.Text != projectFile ? projectFile : null;

   ShowSelectedModuleStatus();
   ShowRepositoryStatus();

   if (!WorkArea.ExtensionsMode)
   {
    WpfUtil.SetVisibility(false, sbiLocation, sepLocation, sbiSize, sepSize);

    WpfUtil.SetVisibility(false, sbiSelectedObject, sepSelectedObject);
    WpfUtil.SetVisibility(WorkArea.SelectedTableControl == null, sbiActions, sepActions);
    WpfUtil.SetVisibility(WorkArea.SelectedTableControl != null && WorkArea.SelectedTableControl.TableView.DataGrid.GetActiveRow() > -1, sbiRow, sepRow);
    WpfUtil.SetVisibility(WorkArea.ActiveAction != null && WorkArea.ActiveAction.IsFirstInputCalculated, sbiFirstInput, sepFirstInput);
    // The second input item needs a two-input action whose second input is calculated.
    WpfUtil.SetVisibility(WorkArea.ActiveAction != null && WorkArea.ActiveAction.InputCount == 2 && WorkArea.ActiveAction.IsSecondInputCalculated, sbiSecondInput, sepSecondInput);
    WpfUtil.SetVisibility(WorkArea.ActiveAction != null && WorkArea.ActiveAction.IsOutputValid, sbiOutput, sepOutput);
    // The filter item shows only with filters applied and an override dataset present, the same
    // test ShowFilteredDatasetStatus uses.
    WpfUtil.SetVisibility(WorkArea.HasFiltersApplied && WorkArea.OverrideDataset != null, sbiFilter);

    if (WorkArea.SelectedTableControl != null)
    {
     ShowActiveRowStatus();

     tbSelectedObject.Text = WorkArea.SelectedTableControl.Title;

     if (WorkArea.ActiveAction != null)
     {
      if (WorkArea.ActiveAction.IsFirstInputCalculated)
      {
       ShowInputDatasetSizeStatus(tbFirstInput, imgFirstInput, Localize("Input 1"), WorkArea.ActiveAction.FirstInput!.Dataset.Width, WorkArea.ActiveAction.FirstInput!.Dataset.Length);
      }
      if (WorkArea.ActiveAction.SecondInput != null && WorkArea.ActiveAction.IsSecondInputCalculated)
      {
       ShowInputDatasetSizeStatus(tbSecondInput, imgSecondInput, Localize("Input 2"), WorkArea.ActiveAction.SecondInput!.Dataset.Width, WorkArea.ActiveAction.SecondInput!.Dataset.Length);
      }
      ShowOutputDatasetSizeStatus(WorkArea.ActiveAction);
      ShowFilteredDatasetStatus();
     }
    }
    else
    {
     tbActions.Text = Module!.Actions.Count.ToString();
     WpfUtil.SetToolTip(String.Format(Localize("Actions count: {0}"), tbActions.Text), imgActions, tbActions);
    }
   }
   else
   {
    WpfUtil.SetVisibility(false, sbiRow, sepRow);
    WpfUtil.SetVisibility(false, sbiActions, sepActions);
    WpfUtil.SetVisibility(false, sbiFirstInput, sepFirstInput);
    WpfUtil.SetVisibility(false, sbiSecondInput, sepSecondInput);
    WpfUtil.SetVisibility(false, sbiOutput, sepOutput);
    WpfUtil.SetVisibility(ReportTabControl.GetSelectedObject() != null, sbiLocation, sepLocation, sbiSize, sepSize, sbiSelectedObject, sepSelectedObject);
    if (ReportTabControl.GetSelectedObject() != null)
    {
     tbSelectedObject.Text = ReportTabControl.GetSelectedObject().DisplayName;
     tbLocation.Text = $"{ReportTabControl.GetSelectedObject().Left}, {ReportTabControl.GetSelectedObject().Top}";
     tbSize.Text = $"{ReportTabControl.GetSelectedObject().Width} x {ReportTabControl.GetSelectedObject().Height}";
    }
   }

   if (sbiSelectedObject.IsVisible)
   {
    if (WpfUtil.DoesTextFit(tbSelectedObject.Text, tbSelectedObject.MaxWidth, tbSelectedObject.FontFamily, tbSelectedObject.FontSize, tbSelectedObject.Foreground))
    {
     tbSelectedObject.ToolTip = null;
    }
    else
    {
     tbSelectedObject.ToolTip = tbSelectedObject.Text;
    }
   }

   ShowUncalculatedActionStatus(calculateErrorAndUncalculatedActionCounts);
   ShowErrorsAndWarningsStatus(calculateErrorAndUncalculatedActionCounts);
  }

  /// <summary>
  /// Server repositories show the selected space name with the link description as tooltip; file
  /// repositories show the file name with the full path as tooltip; otherwise the label is empty
  /// and the tooltip removed.
  /// </summary>
  private void ShowRepositoryStatus()
  {
   tbRepository.Text = String.Empty;
   string toolTip = String.Empty;

   if (DataConnectorRepositoryManager.UseServerRepository)
   {
    if (ServerLinkManager.GetServerLinks().SelectedServerLink != null)
    {
     tbRepository.Text = ServerLinkManager.GetServerLinks().SelectedServerLink.SelectedSpaceName ?? string.Empty;
     toolTip = ServerLinkManager.GetServerLinks().SelectedServerLink.Description.LowercaseFirst();
    }
   }
   else if (!String.IsNullOrEmpty(DataConnectorRepositoryManager.RepositoryFileName))
   {
    tbRepository.Text = Path.GetFileName(DataConnectorRepositoryManager.RepositoryFileName) ?? string.Empty;
    toolTip = DataConnectorRepositoryManager.RepositoryFileName;
   }

   WpfUtil.SetToolTip(String.IsNullOrEmpty(toolTip) ? null : String.Format(Localize("Connected to: {0}"), toolTip), imgRepository, tbRepository);
  }

  private void ShowSelectedModuleStatus()
  {
   string moduleDisplayName = Project.SelectedModule != null ? Project.SelectedModule.Name : String.Empty;
   tbModule.Text = moduleDisplayName;
   WpfUtil.SetToolTip(String.IsNullOrEmpty(moduleDisplayName) ? null : String.Format(Localize("Selected module: {0}"), moduleDisplayName), imgModule, tbModule);
  }

  /// <summary>
  /// The count is stored on the project and recomputed for the selected module only when
  /// calculateCounts is true; otherwise the last value is shown.
  /// </summary>
  public void ShowUncalculatedActionStatus(bool calculateCounts)
  {
   if (calculateCounts)
   {
    Project.UpdateUncalculatedActionCounter(Module!);
   }

   WpfUtil.SetVisibility(Project.UncalculatedActionCount > 0, sbiInvalidOutput);
   if (Project.UncalculatedActionCount > 0)
   {
    tbInvalidOutput.Text = Project.UncalculatedActionCount.ToString();
    imgInvalidOutput.ToolTip = String.Format(Localize("Some outputs need to be recalculated. Click on an action to view its output when needed or click Run to recalculate all.\r\n\r\nActions outdated: {0}"), ContractsUtil.QuantityString(Project.UncalculatedActionCount, Localize("action")));
   }
  }

  /// <summary>
  /// Builds an engine model of the selected module and collects errors and warnings only when
  /// asked, storing the counts on the project. Texts are updated only for non-zero counts; zero
  /// counts are hidden through visibility instead, and the no-errors text shows whenever ErrorCount
  /// is 0.
  /// </summary>
  public void ShowErrorsAndWarningsStatus(bool calculateCounts)
  {
   if (calculateCounts)
   {
    var model = new Morph.Engine.Model(Module!);
    Error[] errors = Morph.Engine.ModelServices.CollectErrors(model);
    Warning[] warnings = Morph.Engine.ModelServices.CollectWarnings(model);
    Project.ErrorCount = errors.Length;
    Project.WarningCount = warnings.Length;
   }

   if (Project.ErrorCount > 0)
   {
    lnkErrors.LinkText = ContractsUtil.QuantityString(Project.ErrorCount, Localize("error"));
    imgErrors.ToolTip = ContractsUtil.QuantityString(Project.ErrorCount, Localize("Error:"));
   }
   if (Project.WarningCount > 0)
   {
    lnkWarnings.LinkText = ContractsUtil.QuantityWithPlus(Project.WarningCount, 99, Localize("warning"));
    WpfUtil.SetToolTip(ContractsUtil.QuantityString(Project.WarningCount, Localize("warning")), imgWarnings, lnkWarnings);
   }

   WpfUtil.SetVisibility(Project.ErrorCount > 0 || Project.WarningCount > 0, sbiErrors);
   WpfUtil.SetVisibility(Project.ErrorCount == 0, tbNoErrors);
   WpfUtil.SetVisibility(Project.ErrorCount > 0, imgErrors, lnkErrors);
   WpfUtil.SetVisibility(Project.WarningCount > 0, sbiWarnings);
  }

  /// <summary>
  /// The "#,##0" format groups thousands with the current culture's separator; e.g. 12 columns and
  /// 1234567 rows show as "12 x 1,234,567" under an English culture.
  /// </summary>
  private void ShowInputDatasetSizeStatus(TextBlock tb, Image img, string toolTip, int columnCount, int rowCount)
  {
   tb.Text = columnCount.ToString("#,##0") + " x " + rowCount.ToString("#,##0");
   WpfUtil.SetToolTip($"{toolTip}: {ContractsUtil.QuantityString(columnCount, Localize("column"))}, {ContractsUtil.QuantityString(rowCount, Localize("row"))}", img, tb);
  }

  /// <summary>
  /// Only valid outputs are shown. Counts are highlighted when they differ from the first input,
  /// and only for an action after the first in its table whose first input is calculated; e.g. a
  /// 10-column input with an 8-column output highlights the column count.
  /// </summary>
  private void ShowOutputDatasetSizeStatus(ActionBase action)
  {
   if (!action.IsOutputValid)
   {
    return;
   }

   int actionIndex = action.Table!.Actions.IndexOf(action);
   IDataset outputDataset = action.FirstOutput!.Dataset;

   bool columnCountMismatch = false;
   bool rowCountMismatch = false;
   if (action.InputCount > 0 && action.IsFirstInputCalculated)
   {
    columnCountMismatch = actionIndex > 0 && action.FirstInput!.Dataset.Fields.Length != outputDataset.Fields.Length;
    rowCountMismatch = actionIndex > 0 && action.FirstInput!.Dataset.Length != outputDataset.Length;
   }

   runOutputColumns.Text = outputDataset.Fields.Length.ToString("#,##0");
   runOutputColumns.Foreground = columnCountMismatch ? ActionDetailsView.GetHighlightBrush() : ActionDetailsView.GetMutedBrush();
   runOutputRows.Text = outputDataset.Length.ToString("#,##0");
   runOutputRows.Foreground = rowCountMismatch ? ActionDetailsView.GetHighlightBrush() : ActionDetailsView.GetMutedBrush();

   WpfUtil.SetToolTip(string.Format(Localize("Last output: {0}, {1}"), ContractsUtil.QuantityString(outputDataset.Fields.Length, Localize("column")), ContractsUtil.QuantityString(outputDataset.Length, Localize("row"))), imgOutput, tbOutput);

  }

  /// <summary>
  /// The filtered row count is highlighted when it differs from the active action's output row
  /// count; with no valid output it stays muted.
  /// </summary>
  private void ShowFilteredDatasetStatus()
  {
   IDataset? overrideDataset = WorkArea.OverrideDataset;
   if (WorkArea.HasFiltersApplied && overrideDataset != null)
   {
    tbFilter.Text = overrideDataset.Length.ToString("#,##0");
    if (WorkArea.ActiveAction != null && WorkArea.ActiveAction.IsOutputValid)
    {
     int outputRowCount = WorkArea.ActiveAction.FirstOutput!.Dataset.Length;
     tbFilter.Foreground = overrideDataset.Length != outputRowCount ? ActionDetailsView.GetHighlightBrush() : ActionDetailsView.GetMutedBrush();
    }
    else
    {
     tbFilter.Foreground = ActionDetailsView.GetMutedBrush();
    }
    WpfUtil.SetToolTip(string.Format(Localize("Filtered rows: {0}"), ContractsUtil.QuantityString(overrideDataset.Length, Localize("row"))), imgFilter, tbFilter);
   }
  }

  /// <summary>
  /// The grid's active row is zero-based and is shown one-based, e.g. row 0 shows as "1"; -1 means
  /// no active row and leaves the text as it was.
  /// </summary>
  private void ShowActiveRowStatus()
  {
   if (WorkArea.SelectedTableControl != null && WorkArea.SelectedTableControl.TableView.DataGrid.GetActiveRow() > -1)
   {
    string row = (WorkArea.SelectedTableControl.TableView.DataGrid.GetActiveRow() + 1).ToString("#,##0");
    tbRow.Text = row;
    WpfUtil.SetToolTip(string.Format(Localize("Current row: {0}"), row), imgRow, tbRow);
   }
  }

  /// <summary>
  /// Error icon and link open the errors dialog on its errors tab; the warning pair opens it on the
  /// warnings tab.
  /// </summary>
  private void imgErrors_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
   ShowErrorsWindow(false);
  }

  private void lnkErrors_Click(object sender, RoutedEventArgs e)
  {
   ShowErrorsWindow(false);
  }

  private void imgWarnings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
   ShowErrorsWindow(true);
  }

  private void lnkWarnings_Click(object sender, RoutedEventArgs e)
  {
   ShowErrorsWindow(true);
  }

  /// <summary>
  /// async void, so the caller resumes at the await. Skips when the bar is already visible, then
  /// waits RunProgressBarDelay; a HideRunProgressBar during the wait sets the flag and the bar
  /// stays hidden. One session gives the plain text, while e.g. 3 sessions give "Running 3...".
  /// </summary>
  public async void ShowRunProgressBar(int runSessionCount)
  {
   if (sbiRunProgress.IsVisible)
   {
    return;
   }

   _showRunProgressBarCancelled = false;
   await Task.Delay(RunProgressBarDelay);

   tbRunProgress.Text = runSessionCount == 1 ? Localize("Running...") : string.Format(Localize("Running {0}..."), runSessionCount);
   if (!_showRunProgressBarCancelled)
   {
    WpfUtil.SetVisibility(true, sbiRunProgress);
   }
  }

  /// <summary>
  /// The flag covers a ShowRunProgressBar still waiting; the visibility change covers a bar already
  /// shown.
  /// </summary>
  public void HideRunProgressBar()
  {
   _showRunProgressBarCancelled = true;
   WpfUtil.SetVisibility(false, sbiRunProgress);
  }

  #endregion

  #region Recent Projects Menu

  /// <summary>
  /// Recent projects fill the Open button's menu, and their clicks go to
  /// recentProjectsManager_MenuClick.
  /// </summary>
  void InitializeRecentMenus()
  {
   Global.RecentProjectsManager.AddMenu(btnOpenProject.GetMenu().Items);
   Global.RecentProjectsManager.MenuClick += recentProjectsManager_MenuClick;
  }

  void recentProjectsManager_MenuClick(object? sender, ObjectEventArgs<Tuple<MenuItem, string>>? e)
  {
   // Unsaved changes are offered for saving before the side bar and runs are touched.
   if (SideBar.CanChangeSelection(true) == false || !PromptSaveProject())
   {
    return;
   }

   SideBar.SetCurrentContent(null);
   if (WorkArea.Module?.AutoRun ?? false)
   {
    RunController.CancelRuns();
   }
   // Item2 of the menu tuple is the project path; saving was already offered above, so LoadProject
   // does not prompt again.
   LoadProject(e!.Object!.Item2, false);
  }

  #endregion

  #region Undo/Redo

  /// <summary>
  /// Does nothing when there is nothing to undo; after undoing, the side bar panel and status bar
  /// are refreshed, and exceptions go to the global handler.
  /// </summary>
  public void Undo()
  {
   if (!UndoRedoManager.CanUndo())
   {
    return;
   }

   try
   {
    Loggers.Ui.Debug("Undo: {undoDescription}", UndoRedoManager.PeekUndo().Description);
    UndoRedoManager.Undo();
    SideBar.RefreshPanel();
    ShowStatus();
   }
   catch (Exception ex)
   {
    Global.HandleException(ex, Localize("Undo"));
   }
  }

  /// <summary>
  /// Same steps as Undo, over the redo history.
  /// </summary>
  public void Redo()
  {
   if (!UndoRedoManager.CanRedo())
   {
    return;
   }

   try
   {
    Loggers.Ui.Debug("Redo: {redoDescription}", UndoRedoManager.PeekRedo().Description);
    UndoRedoManager.Redo();
    SideBar.RefreshPanel();
    ShowStatus();
   }
   catch (Exception ex)
   {
    Global.HandleException(ex, Localize("Undo"));
   }
  }

  #endregion

  #region Errors

  /// <summary>
  /// Requires a selected module; the errors dialog also receives the project and the temporary
  /// path.
  /// </summary>
  private void ShowErrorsWindow(bool isWarningsTabSelected)
  {
   ErrorsDialog.ShowErrorsDialog(Module!, isWarningsTabSelected, true, Project, Global.TempPath, null, Window.GetWindow(this));
  }

  private void FindActions()
  {
   ToolWindowManager.ShowFindActions(null);
  }

  #endregion HOME

  #region Navigation

  public bool IsHomeScreenShown { get; private set; }

  /// <summary>
  /// The home screen takes the whole height: the commands row gets all the space, the content and
  /// status rows collapse to zero, the app bar shows and the Home tab is selected.
  /// </summary>
  public void ShowHomeScreen()
  {
   IsHomeScreenShown = true;
   rowCommands.Height = new GridLength(1, GridUnitType.Star);
   rowContent.Height = new GridLength(0);
   rowStatus.Height = new GridLength(0);
   MainWindow.ShowAppBar();
   tabCommands.CollapseContent();
   tabCommands.SelectedItem = tbiHome;
  }

  /// <summary>
  /// Gives the commands row a fixed 100 units, the content the rest and the status bar its natural
  /// height. When showMainTab is true the handler is detached while the main tab is selected, so
  /// this selection skips the checks in tabCommands_CurrentItemChanging and cannot re-enter it.
  /// </summary>
  public void HideHomeScreen(bool showMainTab = true)
  {
   IsHomeScreenShown = false;
   rowCommands.Height = new GridLength(100);
   rowContent.Height = new GridLength(1, GridUnitType.Star);
   rowStatus.Height = GridLength.Auto;
   MainWindow.HideAppBar();
   tabCommands.ExpandContent();
   if (showMainTab)
   {
    tabCommands.Items.CurrentChanging -= tabCommands_CurrentItemChanging;
    tabCommands.SelectedItem = tbiMain;
    tabCommands.Items.CurrentChanging += tabCommands_CurrentItemChanging;
   }
  }

  /// <summary>
  /// Dispatcher.Invoke runs the update on the control's thread even when the feed raises the event
  /// from another thread.
  /// </summary>
  public void newsfeed_Changed(object? sender, EventArgs e)
  {
   Dispatcher.Invoke(() => ctlHomeScreen.UpdateNews(Global.NewsFeed));
  }

  /// <summary>
  /// Same marshalling for license updates: the home screen, title and action overlays follow the
  /// license, and the table overview is refreshed only while shown.
  /// </summary>
  public void RefreshLicenseInfo()
  {
   Dispatcher.Invoke(() =>
   {
    ctlHomeScreen.RefreshLicenseInfo();
    UpdateTitle();
    WorkArea.UpdateActionOverlays();
    if (SideBar.IsTableOverviewShown())
    {
     SideBar.GetTableOverview().Refresh();
    }
   });
  }

  /// <summary>
  /// Ignored until the tab containers exist. The tab read from SelectedItem is treated as the one
  /// being entered. If the side bar or a title edit refuses, the change is cancelled and the
  /// current item reselected and focused; otherwise that tab is kept, the home screen shown or
  /// hidden to match, extensions mode set to whether it is the Extensions tab, and tool windows
  /// shown only outside extensions, diagram and home.
  /// </summary>
  private void tabCommands_CurrentItemChanging(object sender, CurrentChangingEventArgs e)
  {
   if (tabCommands.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
   {
    return;
   }

   var oldTabItem = (TabItem)tabCommands.SelectedItem;

   bool? canStopCellEdit = SideBar.CanChangeSelection(true);
   bool canAcceptEditTitle = WorkArea.AcceptEditingTitle();
   if (canStopCellEdit == false || !canAcceptEditTitle)
   {
    e.Cancel = true;
    tabCommands.SelectedItem = tabCommands.Items.CurrentItem;
    tabCommands.Items.Refresh();
    WpfUtil.FocusSelectedItem(tabCommands);
    return;
   }

   tabCommands.SelectedItem = oldTabItem;
   oldTabItem.Focus();

   if (oldTabItem == tbiHome)
   {
    ShowHomeScreen();
   }
   else
   {
    HideHomeScreen(false);
   }

   bool extensionsModeChanged = WorkArea.ExtensionsMode != (oldTabItem == tbiExtensions);
   WorkArea.ExtensionsMode = oldTabItem == tbiExtensions;
   UpdateCommands();
   // A change in extensions mode alters what the status bar and side bar show, so both refresh
   // then.
   if (extensionsModeChanged && Project != null)
   {
    ShowStatus();
    SideBar.UpdateForSelection();
   }

   if (WorkArea.ExtensionsMode || WorkArea.DiagramMode || IsHomeScreenShown)
   {
    ToolWindowManager.HideWindows();
    ExpandSideBarFlyout.Hide();
   }
   else
   {
    ToolWindowManager.ShowWindows();
   }
  }

  #endregion

  #region DESIGN

  /// <summary>
  /// Adding data is allowed outside diagram and extensions modes; AddData leaves analysis mode and
  /// moves to the main tab before opening the dialog.
  /// </summary>
  private bool CanAddData
  {
   get
   {
    return !WorkArea.DiagramMode && !WorkArea.ExtensionsMode;
   }
  }

  private void AddData()
  {
   if (!CanAddData)
   {
    return;
   }

   WorkArea.SwitchFromAnalysisMode();
   tabCommands.SelectedItem = this.tbiMain;

   AddDataCommands.ShowAddDataDialog(Window.GetWindow(this));
  }

  #endregion

  #region ANALYSIS

  /// <summary>
  /// Analysis mode shows only the analysis tab, and its table tools are visible only while a table
  /// control is maximized.
  /// </summary>
  public void SwitchToAnalysisMode()
  {
   WpfUtil.SetVisibility(false, tbiHome, tbiMain, tbiProject, tbiDesign, tbiDiagram, tbiExtensions);
   WpfUtil.SetVisibility(true, tbiAnalysis);
   tabCommands.SelectedItem = tbiAnalysis;
   WpfUtil.SetVisibility(WorkArea.MaximizedTableControl != null, rectSepAnalysis1, rectSepAnalysis2, rectSepAnalysis3,  btnAddActionAnalysis, btnSearchDataset, btnGoToRow, btnFiltersPanel, btnObjectsPanel, btnTableMetadata, btnFitColumnsAnalysis, btnAddFilter, btnSendSave);
  }

  /// <summary>
  /// Restores the normal tabs (the diagram tab stays hidden), selects the main tab and closes the
  /// dataset search window.
  /// </summary>
  public void SwitchFromAnalysisMode()
  {
   WpfUtil.SetVisibility(true, tbiHome, tbiMain, tbiProject, tbiDesign, tbiExtensions);
   WpfUtil.SetVisibility(false, tbiAnalysis);
   tabCommands.SelectedItem = tbiMain;
   this.ToolWindowManager.CloseSearchDatasetWindow();
  }

  /// <summary>
  /// Maps the two panel toggles onto one layout mode: both on gives MultipleObjectsWithFilters,
  /// filters only OnlyFilters, objects only OnlyObjects, neither NoFiltersNoObjects. Turning
  /// filters on focuses the first filter text box only when objects are also shown.
  /// </summary>
  private async void ToggleFiltersPanel(bool isVisible)
  {
   if (isVisible)
   {
    WorkArea.AnalysisViewLayoutMode = btnObjectsPanel.IsChecked ?? false ? AnalysisViewLayoutMode.MultipleObjectsWithFilters : AnalysisViewLayoutMode.OnlyFilters;
    if (WorkArea.AnalysisViewLayoutMode == AnalysisViewLayoutMode.MultipleObjectsWithFilters)
    {
     await WorkArea.AnalysisPanel.GetFiltersPanel().FocusFirstAnalysisTextBoxAsync();
    }
   }
   else
   {
    WorkArea.AnalysisViewLayoutMode = btnObjectsPanel.IsChecked ?? false ? AnalysisViewLayoutMode.OnlyObjects : AnalysisViewLayoutMode.NoFiltersNoObjects;
   }
  }

  /// <summary>
  /// Same mapping seen from the objects toggle; turning it on always focuses the first filter text
  /// box, and the await hands control back to the caller first.
  /// </summary>
  private async void ToggleObjectsPanel(bool isVisible)
  {
   if (isVisible)
   {
    WorkArea.AnalysisViewLayoutMode = btnFiltersPanel.IsChecked ?? false ? AnalysisViewLayoutMode.MultipleObjectsWithFilters : AnalysisViewLayoutMode.OnlyObjects;
    await WorkArea.AnalysisPanel.GetFiltersPanel().FocusFirstAnalysisTextBoxAsync();
   }
   else
   {
    WorkArea.AnalysisViewLayoutMode = btnFiltersPanel.IsChecked ?? false ? AnalysisViewLayoutMode.OnlyFilters : AnalysisViewLayoutMode.NoFiltersNoObjects;
   }
  }

  /// <summary>
  /// Reverse mapping that pushes the current layout mode back to the two toggles, e.g. OnlyObjects
  /// sets filters off and objects on.
  /// </summary>
  public void UpdateAnalysisModeCommands()
  {
   CommandManager.NotifyShortcut(FiltersPanelCommandName, HelperUtil.IsOneOf(WorkArea.AnalysisViewLayoutMode, AnalysisViewLayoutMode.MultipleObjectsWithFilters, AnalysisViewLayoutMode.OnlyFilters));
   CommandManager.NotifyShortcut(ObjectsPanelCommandName, HelperUtil.IsOneOf(WorkArea.AnalysisViewLayoutMode, AnalysisViewLayoutMode.MultipleObjectsWithFilters, AnalysisViewLayoutMode.OnlyObjects));
  }

  #endregion

  #region Settings

  /// <summary>
  /// Home screen settings are read before the work area's, and SaveSettings keeps the same order.
  /// </summary>
  public void ReadSettings()
  {
   ctlHomeScreen.ReadSettings();
   WorkArea.ReadSettings();
  }

  public void SaveSettings()
  {
   ctlHomeScreen.SaveSettings();
   WorkArea.SaveSettings();
  }

  #endregion

  #region Localization

  /// <summary>
  /// Localizes a string in the context of this control.
  /// </summary>
  private string Localize(string str)
  {
   return Localizer.Localize(this, str);
  }

  #endregion
 }
}
