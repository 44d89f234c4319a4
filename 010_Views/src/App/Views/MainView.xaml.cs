/*
 * Hosts the main editing screen: the project, its modules, the tab strip, the status bar and the
 * application's routed commands. Commands reach ExecuteCommandByName through OnCommandCanExecute
 * and OnCommandExecuted, where the name string is the dispatch key. Before dispatching, it commits
 * pending edits and asks the workspace service for leave confirmation, then refreshes command
 * state and the status bar afterwards. Project lifecycle methods (NewProject, LoadProjectFile,
 * SaveProject) all go through ConfirmSaveChanges and end in InitializeProject or a title refresh.
 * Most members read the shared project field without a null check, so OnLoaded must install a
 * project (startup file or NewProject) before they run.
 */
namespace App.Views
{
  using Morph.CSContracts;
  using Morph.CSContracts.Actions;
  using Morph.CSContracts.Analysis;
  using Morph.CSContracts.DataConnectors;
  using Morph.CSContracts.InputState;
  using Morph.CSContracts.Parameters;
  using Morph.CSContracts.Thumbnails;
  using Morph.CSContracts.Util;
  using Morph.Engine;
  using Morph.FSContracts;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;

  internal sealed partial class MainView : UserControl, ICommandBindingsSource
  {
    /// <summary>
    /// Commands are told apart only by their Name, which comes from StringLookup.
    /// OnCommandCanExecute and ExecuteCommandByName compare these names, so two commands built from
    /// the same looked-up name could not be told apart. The fields are static, so the gestures that
    /// RegisterGestures and UpdateToolbar add to them are shared by every MainView instance.
    /// </summary>
    public static RoutedCommand ToggleAutoRunCommand = new RoutedCommand(StringLookup.Get(-1811321289), typeof(MainView));
    public static RoutedCommand RunCommand = new RoutedCommand(StringLookup.Get(-1811157621), typeof(MainView));
    public static RoutedCommand RunAllCommand = new RoutedCommand(StringLookup.Get(-1811345598), typeof(MainView));
    public static RoutedCommand ResetCommand = new RoutedCommand(StringLookup.Get(-1811347219), typeof(MainView));
    public static RoutedCommand RefreshConfigurationCommand = new RoutedCommand(StringLookup.Get(-1811347333), typeof(MainView));
    public static RoutedCommand OpenDocumentationCommand = new RoutedCommand(StringLookup.Get(-1811346990), typeof(MainView));
    public static RoutedCommand PublishCommand = new RoutedCommand(StringLookup.Get(-1811345857), typeof(MainView));
    public static RoutedCommand OpenFolderCommand = new RoutedCommand(StringLookup.Get(-1811345810), typeof(MainView));
    public static RoutedCommand ThumbnailCommand = new RoutedCommand(StringLookup.Get(-1811347124), typeof(MainView));
    public static RoutedCommand ShowWorkspaceCommand = new RoutedCommand(StringLookup.Get(-1811340958), typeof(MainView));
    public static RoutedCommand DuplicateCommand = new RoutedCommand(StringLookup.Get(-1811346814), typeof(MainView));
    public static RoutedCommand DuplicateAllCommand = new RoutedCommand(StringLookup.Get(-1811340656), typeof(MainView));
    public static RoutedCommand ToggleTabCommand = new RoutedCommand(StringLookup.Get(-1811346855), typeof(MainView));
    public static RoutedCommand RemoveActionCommand = new RoutedCommand(StringLookup.Get(-1811204096), typeof(MainView));
    public static RoutedCommand ToggleFilterCommand = new RoutedCommand(StringLookup.Get(-1811159636), typeof(MainView));
    public static RoutedCommand MarkCommand = new RoutedCommand(StringLookup.Get(-1811283501), typeof(MainView));
    public static RoutedCommand SortCommand = new RoutedCommand(StringLookup.Get(-1811340620), typeof(MainView));
    public static RoutedCommand FindCommand = new RoutedCommand(StringLookup.Get(-1811346565), typeof(MainView));
    public static RoutedCommand FitColumnsCommand = new RoutedCommand(StringLookup.Get(-1811321307), typeof(MainView));
    public static RoutedCommand BrowseCommand = new RoutedCommand(StringLookup.Get(-1811340639), typeof(MainView));
    public static RoutedCommand BrowseAllCommand = new RoutedCommand(StringLookup.Get(-1811340590), typeof(MainView));
    public static RoutedCommand ToggleLayoutCommand = new RoutedCommand(StringLookup.Get(-1811343647), typeof(MainView));
    public static RoutedCommand MapCommand = new RoutedCommand(StringLookup.Get(-1811343832), typeof(MainView));
    public static RoutedCommand ShowQueryCommand = new RoutedCommand(StringLookup.Get(-1811344354), typeof(MainView));
    public static RoutedCommand ShowResultsCommand = new RoutedCommand(StringLookup.Get(-1811344315), typeof(MainView));
    public static RoutedCommand ShowLogCommand = new RoutedCommand(StringLookup.Get(-1811343997), typeof(MainView));
    public static RoutedCommand ShowSummaryCommand = new RoutedCommand(StringLookup.Get(-1811343926), typeof(MainView));
    public static RoutedCommand ShowChartCommand = new RoutedCommand(StringLookup.Get(-1811344109), typeof(MainView));
    public static RoutedCommand ShowMapCommand = new RoutedCommand(StringLookup.Get(-1811343714), typeof(MainView));
    public static RoutedCommand UndoCommand = new RoutedCommand(StringLookup.Get(-1811252679), typeof(MainView));
    public static RoutedCommand RedoCommand = new RoutedCommand(StringLookup.Get(-1811252692), typeof(MainView));
    public static RoutedCommand ShowDetailCommand = new RoutedCommand(StringLookup.Get(-1811343380), typeof(MainView));
    public static RoutedCommand ShowHelpCommand = new RoutedCommand(StringLookup.Get(-1811343577), typeof(MainView));
    public static RoutedCommand OpenDataGridCommand = new RoutedCommand(StringLookup.Get(-1811341891), typeof(MainView));
    public static RoutedCommand SearchCommand = new RoutedCommand(StringLookup.Get(-1811342317), typeof(MainView));
    public static RoutedCommand ShowFiltersCommand = new RoutedCommand(StringLookup.Get(-1811345249), typeof(MainView));
    public static RoutedCommand ShowInputCommand = new RoutedCommand(StringLookup.Get(-1811345215), typeof(MainView));
    public static RoutedCommand ShowPropertiesCommand = new RoutedCommand(StringLookup.Get(-1811345353), typeof(MainView));
    public static RoutedCommand ShowErrorsCommand = new RoutedCommand(StringLookup.Get(-1811345168), typeof(MainView));
    public static RoutedCommand RemoveObjectCommand = new RoutedCommand(StringLookup.Get(-1811344997), typeof(MainView));
    public static RoutedCommand ShowTableCommand = new RoutedCommand(StringLookup.Get(-1811344986), typeof(MainView));
    public static RoutedCommand ShowSettingsCommand = new RoutedCommand(StringLookup.Get(-1811345142), typeof(MainView));
    public static RoutedCommand ShowAboutCommand = new RoutedCommand(StringLookup.Get(-1811345081), typeof(MainView));
    public static RoutedCommand CloseWindowCommand = new RoutedCommand(StringLookup.Get(-1811344710), typeof(MainView));
    /// <summary>
    /// This command is registered with SideBarControl as its owner type. Dispatch in this class
    /// only compares its Name, so the owner type does not affect how it is handled here.
    /// </summary>
    public static RoutedCommand ShowLicenseCommand = new RoutedCommand(StringLookup.Get(-1811237197), typeof(SideBarControl));
    public static RoutedCommand ShowStatusCommand = new RoutedCommand(StringLookup.Get(-1811344519), typeof(MainView));
    public static RoutedCommand CopyCommand = new RoutedCommand(StringLookup.Get(-1811159803), typeof(MainView));
    public static RoutedCommand ValidateCommand = new RoutedCommand(StringLookup.Get(-1811347067), typeof(MainView));
    public static RoutedCommand ShowTraceCommand = new RoutedCommand(StringLookup.Get(-1811195121), typeof(MainView));

    /// <summary>
    /// Window set from outside through SetSidePanelHost and null until then. ShowFullSidebar,
    /// ShowSplitLayout and CloseWindowCommand dereference it. OnLoaded can reach ShowSplitLayout
    /// through OpenStartupFile, so the host has to be set before the control is loaded.
    /// </summary>
    private MainWindow sidePanelHost;
    private Presenter presenter;
    /// <summary>
    /// Current project, null until OnLoaded runs OpenStartupFile. It is replaced as a whole by
    /// NewProject and LoadProjectFile, always through SetProject so the module bar receives the
    /// same instance.
    /// </summary>
    private Project project;
    /// <summary>
    /// Set by HideStatusMessage and cleared at the start of FlashStatusMessage. It lets a hide that
    /// arrives during the flash delay stop the pending message from appearing.
    /// </summary>
    private bool statusMessageHidden;
    /// <summary>
    /// True while ShowFullSidebar's layout is active and false after ShowSplitLayout.
    /// OnPreviewKeyDown and OnTabChanging read it to decide key handling and focus mode.
    /// </summary>
    private bool sidePanelCollapsed;
    /// <summary>
    /// One ToolTip instance shared by every button that AttachToolTips wires up. OnToolTipOpening
    /// rewrites its Content each time any of them opens, so the text always reflects the button
    /// being hovered.
    /// </summary>
    private ToolTip commandToolTip = new ToolTip();

    /// <summary>
    /// Wiring order matters here. The presenter is created first, then the helpers and services are
    /// attached to Workspace before gestures and recent files are set up. Tab changes are
    /// intercepted through the Items view's CurrentChanging event so OnTabChanging can cancel them.
    /// The license and connector subscriptions keep the server label and news panel current.
    /// </summary>
    public MainView()
    {
      InitializeComponent();
      this.SetPresenter(new Presenter(this));
      this.Workspace.SetProjectHost(this);
      LayoutHelper.Attach(this.Workspace);
      HistoryHelper.Attach(this.Workspace);
      ColumnFilterService.Attach(this.Workspace);
      this.GetWorkspaceService().Attach(this.Workspace);
      this.Workspace.GetModuleEditor().SetObjectFilter(this.ObjectFilterBox);
      this.Workspace.GetModuleEditor().SetViewModeBox(this.ViewModeBox);
      this.GetProjectService().Attach(this.Workspace);
      this.GetProjectService().SetOwner(this);
      this.RegisterGestures();
      this.InitRecentFiles();
      this.MainTabs.Items.CurrentChanging += this.OnTabChanging;
      LicenseEvents.SubscribeServerChanged(new EventHandler(this.OnServerChanged));
      LicenseEvents.SubscribeSpaceChanged(new EventHandler(this.OnSpaceChanged));
      LicenseEvents.SubscribeUpdate(delegate(object e, EventArgs s)
      {
        // The fetch task is started and not awaited, so ConnectorCatalog.Refresh runs right away
        // rather than after the fetch completes.
        ComputationService.FetchAsync(LicenseEvents.GetNotificationSource(), CancellationToken.None).ConfigureAwait(false);
        ConnectorCatalog.Refresh();
      });
      ConnectorCatalog.SubscribeChanged(delegate(object e, EventArgs s)
      {
        this.RefreshServerInfo();
      });
      LicenseService2.SubscribeLicenseChanged(delegate(object e, LicenseResult s)
      {
        this.OnNewsRefreshed();
      });
    }
    /// <summary>
    /// These getters hand out workspace sub-objects. WorkspaceService is Workspace.actionPanel,
    /// ModuleBarView is Workspace.moduleBar and DataService is the workspace report. Callers across
    /// this class use them in place of the fields.
    /// </summary>
    public WorkspaceService GetWorkspaceService()
    {
      return this.Workspace.actionPanel;
    }
    public ModuleBarView GetProjectService()
    {
      return this.Workspace.moduleBar;
    }
    public DataService GetDataService()
    {
      return this.Workspace.GetReport();
    }
    public MainWindow GetSidePanelHost()
    {
      return this.sidePanelHost;
    }
    public void SetSidePanelHost(MainWindow e)
    {
      this.sidePanelHost = e;
    }
    public Presenter GetPresenter()
    {
      return this.presenter;
    }
    private void SetPresenter(Presenter e)
    {
      this.presenter = e;
    }
    /// <summary>
    /// OpenStartupFile runs before RefreshStatusBar because RefreshStatusBar returns early while no
    /// project exists. Tooltips are attached here, after the tab content has been built, so
    /// AttachToolTips can find the buttons.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.NewsPanelView.RefreshAsync();
      this.AttachToolTips();
      this.OpenStartupFile();
      this.RefreshStatusBar(false);
      TabItem selectedTab = this.MainTabs.SelectedItem as TabItem;
      if (selectedTab != null)
      {
        selectedTab.Focus();
      }
      // The handler is subscribed before Load so that items added by loading raise OnNewsChanged
      // and reach the news panel.
      AppShell.GetNewsFeed().GetItems().CollectionChanged += this.OnNewsChanged;
      if (AppShell.GetSettings().EnableNews)
      {
        AppShell.GetNewsFeed().Load();
      }
    }
    /// <summary>
    /// Runs in the preview phase, before child controls see the key. With the side panel expanded,
    /// the workspace not busy and no page being edited, Ctrl+Shift+Tab calls MoveSelectedForward
    /// and Ctrl+Tab calls MoveSelectedBack. In any other state Ctrl+Tab is only swallowed, and a
    /// plain Tab always passes through.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
      bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
      if (e.Key == Key.Tab)
      {
        if (!this.IsSidePanelCollapsed() && !this.GetWorkspaceService().IsBusy() && !this.Workspace.IsEditingPage())
        {
          if (ctrl && shift)
          {
            this.Workspace.MoveSelectedForward();
            e.Handled = true;
          }
          else if (ctrl)
          {
            this.Workspace.MoveSelectedBack();
            e.Handled = true;
          }
        }
        else if (ctrl)
        {
          e.Handled = true;
        }
      }
      else if (e.Key == Key.F2)
      {
        // F2 needs an expanded side panel and an idle workspace. Ctrl+F2 opens page settings
        // unless a page is being edited. Every other F2 in this state, including Ctrl+F2 while
        // editing, starts a title edit.
        if (!this.IsSidePanelCollapsed() && !this.GetWorkspaceService().IsBusy())
        {
          if (ctrl && !this.Workspace.IsEditingPage())
          {
            this.Workspace.ShowPageSettings();
            e.Handled = true;
          }
          else
          {
            this.Workspace.StartTitleEdit();
            e.Handled = true;
          }
        }
      }
      else if (e.Key == Key.Next)
      {
        if (ctrl && !this.Workspace.IsEditingPage())
        {
          this.GetProjectService().SelectNextModule();
          e.Handled = true;
        }
      }
      else if (e.Key == Key.Prior)
      {
        if (ctrl && !this.Workspace.IsEditingPage())
        {
          this.GetProjectService().SelectPreviousModule();
          e.Handled = true;
        }
      }
      // The base handler is called even when the key was handled. Setting Handled is what keeps
      // the key from travelling further.
      base.OnPreviewKeyDown(e);
    }
    /// <summary>
    /// The workspace is reloaded and its page selection cleared before asking, so the leave check
    /// sees a settled state. Only an explicit false from ConfirmLeave cancels; a null answer
    /// proceeds. The workspace service is disposed only after both confirmations succeed, so
    /// returning false leaves everything usable.
    /// </summary>
    public bool TryClose()
    {
      this.Workspace.ReloadWorkspace();
      this.Workspace.ClearPageSelection();
      bool? v = this.GetWorkspaceService().ConfirmLeave(true);
      // `!v.GetValueOrDefault() && v != null` is true only when v is false.
      if (!v.GetValueOrDefault() && v != null)
      {
        return false;
      }
      if (!this.ConfirmSaveChanges())
      {
        return false;
      }
      this.GetWorkspaceService().Dispose();
      return true;
    }
    public void DoNothing()
    {
    }
    /// <summary>
    /// Passes this control as the localization context together with the key string.
    /// </summary>
    private string Localize(string e)
    {
      return Morph.CSContracts.Localization.Localizer.Localize(this, e);
    }
    /// <summary>
    /// Key bindings for the static commands. Ctrl+F goes to SearchCommand and Alt+F to FindCommand.
    /// The Delete key is not bound here: UpdateToolbar moves it between RemoveActionCommand and
    /// RemoveObjectCommand depending on whether the report is open.
    /// </summary>
    private void RegisterGestures()
    {
      ShowWorkspaceCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));
      BrowseCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control));
      BrowseAllCommand.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control | ModifierKeys.Shift));
      RunCommand.InputGestures.Add(new KeyGesture(Key.F5));
      RunAllCommand.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Control));
      RefreshConfigurationCommand.InputGestures.Add(new KeyGesture(Key.F6));
      UndoCommand.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
      RedoCommand.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));
      DuplicateCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
      DuplicateAllCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift));
      MarkCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control));
      SortCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control | ModifierKeys.Shift));
      ShowQueryCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
      CopyCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
      ValidateCommand.InputGestures.Add(new KeyGesture(Key.F7));
      ShowTraceCommand.InputGestures.Add(new KeyGesture(Key.F8));
      OpenDataGridCommand.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control));
      SearchCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));
      FindCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Alt));
      ShowLicenseCommand.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.Shift));
    }
    /// <summary>
    /// Before initialization the handler returns without setting CanExecute, which stays at its
    /// default of false. Each branch asks the workspace, project or history about the same
    /// operation that ExecuteCommandByName runs for that name. For example, ShowDetailCommand is
    /// gated here by Workspace.CanUndo and runs Workspace.Undo. The busy flag only affects
    /// RemoveActionCommand.
    /// </summary>
    private void OnCommandCanExecute(object e, CanExecuteRoutedEventArgs s)
    {
      if (!this.IsInitialized)
      {
        return;
      }
      bool busy = this.GetWorkspaceService().IsBusy();
      string name = ((RoutedCommand)s.Command).Name;
      if (name == ShowWorkspaceCommand.Name)
      {
        s.CanExecute = this.IsTabViewActive();
      }
      else if (name == StringLookup.Get(-1811320954))
      {
        s.CanExecute = this.GetProject() != null && this.GetProject().IsChanged;
      }
      else if (name == RunCommand.Name)
      {
        s.CanExecute = this.Workspace.IsCalculatingActions();
      }
      else if (name == RunAllCommand.Name || name == OpenDocumentationCommand.Name || name == PublishCommand.Name)
      {
        s.CanExecute = this.HasModelObjects();
      }
      else if (name == OpenFolderCommand.Name)
      {
        s.CanExecute = this.CanOpenFolder();
      }
      else if (name == ResetCommand.Name)
      {
        s.CanExecute = this.Workspace.CanRunSelectedAction();
      }
      else if (name == UndoCommand.Name)
      {
        s.CanExecute = HistoryHelper.CanUndo();
      }
      else if (name == RedoCommand.Name)
      {
        s.CanExecute = HistoryHelper.CanRedo();
      }
      else if (name == CopyCommand.Name)
      {
        s.CanExecute = this.Workspace.CanCopyTable();
      }
      else if (name == RemoveActionCommand.Name)
      {
        s.CanExecute = this.Workspace.HasSelectedControl() && !busy;
      }
      else if (name == ToggleFilterCommand.Name)
      {
        s.CanExecute = this.Workspace.CanEditTitle();
      }
      else if (name == MarkCommand.Name)
      {
        s.CanExecute = this.Workspace.CanMoveToGroup();
      }
      else if (name == SortCommand.Name)
      {
        s.CanExecute = this.Workspace.CanCreateGroup();
      }
      else if (name == DuplicateCommand.Name || name == DuplicateAllCommand.Name)
      {
        s.CanExecute = this.Workspace.IsWorkspaceMode();
      }
      else if (name == BrowseCommand.Name || name == BrowseAllCommand.Name)
      {
        s.CanExecute = this.Workspace.IsSelectedActionValid();
      }
      else if (name == FindCommand.Name)
      {
        s.CanExecute = this.Workspace.CanShowActionDetails();
      }
      else if (name == FitColumnsCommand.Name)
      {
        s.CanExecute = this.Workspace.CanFitActionColumns();
      }
      else if (name == ShowQueryCommand.Name)
      {
        s.CanExecute = this.Workspace.CanEditCurrentPage();
      }
      else if (name == ShowResultsCommand.Name)
      {
        s.CanExecute = this.Workspace.CanCutSelectedActions();
      }
      else if (name == ShowLogCommand.Name)
      {
        s.CanExecute = this.Workspace.CanMoveActionUp();
      }
      else if (name == ShowSummaryCommand.Name)
      {
        s.CanExecute = this.Workspace.CanMoveActionDown();
      }
      else if (name == ShowChartCommand.Name)
      {
        s.CanExecute = this.Workspace.CanDeriveFromAction();
      }
      else if (name == ShowMapCommand.Name)
      {
        s.CanExecute = this.Workspace.CanFlattenTable();
      }
      else if (name == ShowDetailCommand.Name)
      {
        s.CanExecute = this.Workspace.CanUndo();
      }
      else if (name == ShowHelpCommand.Name)
      {
        s.CanExecute = this.Workspace.CanRedo();
      }
      else if (name == RemoveObjectCommand.Name)
      {
        s.CanExecute = this.GetDataService().CanRemoveElement();
      }
      else if (name == OpenDataGridCommand.Name)
      {
        s.CanExecute = this.Workspace.HasDataGridRows();
      }
      else if (name == SearchCommand.Name)
      {
        s.CanExecute = this.Workspace.CanCopyDataGridRows();
      }
      else if (name == ShowFiltersCommand.Name)
      {
        s.CanExecute = this.Workspace.IsEditingPage();
      }
      else if (name == ShowStatusCommand.Name)
      {
        s.CanExecute = this.Workspace.CanShowTableMetadata();
      }
      else
      {
        // Any command without its own branch (for example ThumbnailCommand, ToggleAutoRunCommand
        // or ShowLicenseCommand) is always enabled.
        s.CanExecute = true;
      }
    }
    /// <summary>
    /// Only the command name is forwarded. Any caller that knows a name string can run the same
    /// path directly through ExecuteCommandByName.
    /// </summary>
    private void OnCommandExecuted(object e, ExecutedRoutedEventArgs s)
    {
      string v = ((RoutedCommand)s.Command).Name;
      this.ExecuteCommandByName(v);
    }
    /// <summary>
    /// The method runs in four phases: save names commit pending edits, run commands commit edits,
    /// most commands pass a leave confirmation, and then a single branch of the dispatch chain
    /// runs. Any failed commit or a false confirmation returns before ResetEditState, so nothing is
    /// dispatched. Every command that reaches the end refreshes command state and the status bar.
    /// </summary>
    public void ExecuteCommandByName(string e)
    {
      // There is no return after closing the side panel host. The name continues into the checks
      // below and reaches the later CloseWindowCommand branch as well.
      if (e == CloseWindowCommand.Name)
      {
        this.GetSidePanelHost().Close();
      }
      // For the two save names, an open cell editor is committed and the selected module's AutoRun
      // value is passed along; otherwise pending edits are applied. If either step fails, the save
      // is abandoned.
      if (HelperUtil.IsOneOf(e, new object[]
      {
        StringLookup.Get(-1811320954),
        StringLookup.Get(-1811320903)
      }))
      {
        if (this.GetWorkspaceService().HasPendingEdit())
        {
          if (!this.GetWorkspaceService().GetPendingEditor().TryCommit(false, false, this.GetSelectedModule().AutoRun))
          {
            return;
          }
        }
        else if (!this.GetWorkspaceService().TryApplyEdits())
        {
          return;
        }
      }
      // Run and RunAll, and ToggleAutoRun only while AutoRun is currently off, must first commit
      // the open editor and then apply unsaved edits. Turning auto-run off skips this step.
      if (HelperUtil.IsOneOf(e, new object[]
      {
        RunCommand.Name,
        RunAllCommand.Name
      }) || (e == ToggleAutoRunCommand.Name && !this.GetSelectedModule().AutoRun))
      {
        if (this.GetWorkspaceService().HasPendingEdit() && !this.GetWorkspaceService().GetPendingEditor().TryCommit(true, false, false))
        {
          return;
        }
        if (this.GetWorkspaceService().HasUnsavedChanges() && !this.GetWorkspaceService().TryApplyEdits())
        {
          return;
        }
      }
      // Commands in this list skip leave confirmation. For all other commands, the flag passed to
      // ConfirmLeave is true only for the documentation, validate, refresh-configuration, publish
      // and show-filters group. Only an explicit false answer stops the command.
      if (!HelperUtil.IsOneOf(e, new object[]
      {
        CloseWindowCommand.Name,
        UndoCommand.Name,
        RedoCommand.Name,
        RemoveActionCommand.Name,
        ShowResultsCommand.Name,
        ShowDetailCommand.Name,
        ShowHelpCommand.Name,
        FitColumnsCommand.Name,
        ToggleAutoRunCommand.Name
      }))
      {
        bool s = HelperUtil.IsOneOf(e, new object[]
        {
          OpenDocumentationCommand.Name,
          ValidateCommand.Name,
          RefreshConfigurationCommand.Name,
          PublishCommand.Name,
          ShowFiltersCommand.Name
        });
        bool? v = this.GetWorkspaceService().ConfirmLeave(s);
        if (!v.GetValueOrDefault() && v != null)
        {
          return;
        }
      }
      // Runs for every command that got past the checks, before its own action.
      this.GetWorkspaceService().ResetEditState(false);
      // Each name matches exactly one branch; a name with no branch does nothing beyond the
      // surrounding refreshes.
      if (e == StringLookup.Get(-1811320948))
      {
        this.NewProject(true);
      }
      else if (e == StringLookup.Get(-1811257961))
      {
        this.OpenProject();
      }
      else if (e == StringLookup.Get(-1811320954))
      {
        this.SaveProject(false);
      }
      else if (e == StringLookup.Get(-1811320903))
      {
        this.SaveProject(true);
      }
      else if (e == ToggleAutoRunCommand.Name)
      {
        this.ToggleAutoRun();
      }
      else if (e == RunCommand.Name)
      {
        this.SetModuleAutoRun(false);
      }
      else if (e == RunAllCommand.Name)
      {
        this.SetModuleAutoRun(true);
      }
      else if (e == ResetCommand.Name)
      {
        this.Workspace.RunSelectedAction();
      }
      else if (e == RefreshConfigurationCommand.Name)
      {
        ConfigurationRefresher.Show(null);
      }
      else if (e == ValidateCommand.Name)
      {
        WindowManager.Show((Window)null);
      }
      else if (e == OpenDocumentationCommand.Name)
      {
        this.ShowDocumentation();
      }
      else if (e == PublishCommand.Name)
      {
        this.Publish();
      }
      else if (e == OpenFolderCommand.Name)
      {
        this.OpenFolder();
      }
      else if (e == ThumbnailCommand.Name)
      {
        this.EditThumbnail();
      }
      else if (e == RemoveActionCommand.Name)
      {
        this.Workspace.EditSelectedObject();
      }
      else if (e == DuplicateCommand.Name)
      {
        // With the module editor open, duplication happens inside the editor; otherwise a derived
        // table is created. DuplicateCommand passes false for both flags and DuplicateAllCommand
        // passes true for both.
        if (this.Workspace.IsModuleEditorOpen())
        {
          this.Workspace.GetModuleEditor().Duplicate(false, false);
        }
        else
        {
          this.Workspace.CreateDerivedTable(false, false);
        }
      }
      else if (e == DuplicateAllCommand.Name)
      {
        if (this.Workspace.IsModuleEditorOpen())
        {
          this.Workspace.GetModuleEditor().Duplicate(true, true);
        }
        else
        {
          this.Workspace.CreateDerivedTable(true, true);
        }
      }
      else if (e == ToggleTabCommand.Name)
      {
        this.Workspace.CreateTable(false);
      }
      else if (e == ToggleFilterCommand.Name)
      {
        this.Workspace.EditTitle();
      }
      else if (e == MarkCommand.Name)
      {
        if (this.Workspace.IsModuleEditorOpen())
        {
          this.Workspace.GetModuleEditor().MoveToGroup();
        }
        else
        {
          this.Workspace.MoveToGroup();
        }
      }
      else if (e == SortCommand.Name)
      {
        if (this.Workspace.IsModuleEditorOpen())
        {
          this.Workspace.GetModuleEditor().CreateGroup();
        }
        else
        {
          this.Workspace.CreateGroup(true);
        }
      }
      else if (e == FindCommand.Name)
      {
        this.ShowFind();
      }
      else if (e == FitColumnsCommand.Name)
      {
        this.Workspace.GetSelectedTableControl().FitColumns();
      }
      else if (e == BrowseCommand.Name)
      {
        this.Workspace.CreateSandbox(null, false, false);
      }
      else if (e == BrowseAllCommand.Name)
      {
        this.Workspace.CreateSandbox(null, true, true);
      }
      else if (e == ShowWorkspaceCommand.Name)
      {
        this.ShowWorkspaceTab();
      }
      else if (e == ShowQueryCommand.Name)
      {
        this.Workspace.BeginActionEdit(true);
      }
      else if (e == ShowResultsCommand.Name)
      {
        this.Workspace.CutSelectedActions();
      }
      else if (e == ShowLogCommand.Name)
      {
        this.Workspace.MoveActionUp();
      }
      else if (e == ShowSummaryCommand.Name)
      {
        this.Workspace.MoveActionDown();
      }
      else if (e == ShowChartCommand.Name)
      {
        this.Workspace.DeriveTableFromAction();
      }
      else if (e == ShowMapCommand.Name)
      {
        this.Workspace.FlattenTable();
      }
      else if (e == ToggleLayoutCommand.Name)
      {
        this.GetProjectService().ToggleLayout(true);
      }
      else if (e == MapCommand.Name)
      {
        this.GetProjectService().ShowMap();
      }
      else if (e == UndoCommand.Name)
      {
        this.UndoAction();
      }
      else if (e == RedoCommand.Name)
      {
        this.RedoAction();
      }
      else if (e == ShowDetailCommand.Name)
      {
        this.Workspace.Undo();
      }
      else if (e == ShowHelpCommand.Name)
      {
        this.Workspace.Redo();
      }
      else if (e == ShowInputCommand.Name)
      {
        this.Workspace.GetModuleEditor().AddInput(null);
      }
      else if (e == ShowPropertiesCommand.Name)
      {
        this.GetDataService().AddElement(null);
      }
      else if (e == ShowErrorsCommand.Name)
      {
        this.GetWorkspaceService().ShowErrors();
      }
      else if (e == RemoveObjectCommand.Name)
      {
        this.GetDataService().RemoveElement();
      }
      else if (e == ShowTableCommand.Name)
      {
        this.GetDataService().ShowElementTable();
      }
      else if (e == ShowSettingsCommand.Name)
      {
        FormatHelper.ShowSettings(this.Workspace);
      }
      else if (e == CopyCommand.Name)
      {
        this.Workspace.GetSelectedTableControl().Copy();
      }
      else if (e == ShowAboutCommand.Name)
      {
        AboutService.Show();
      }
      else if (e == CloseWindowCommand.Name)
      {
        AppShell.GetMainWindow().Close();
      }
      else if (e == OpenDataGridCommand.Name)
      {
        this.Workspace.OpenDataGridDialog();
      }
      else if (e == SearchCommand.Name)
      {
        this.Workspace.CopyDataGridRows();
      }
      else if (e == ShowFiltersCommand.Name)
      {
        this.Workspace.SetEditingPage(false);
      }
      else if (e == ShowStatusCommand.Name)
      {
        this.Workspace.ShowTableMetadata2();
      }
      else if (e == ShowTraceCommand.Name)
      {
        ActionsPanel.ShowManager();
      }
      else if (e == ShowLicenseCommand.Name)
      {
        AppShell.ShowLicense();
      }
      // Command availability depends on state the command may have just changed, so WPF is asked
      // to re-run CanExecute for all commands. The status bar is refreshed without recounting
      // actions or errors.
      System.Windows.Input.CommandManager.InvalidateRequerySuggested();
      this.RefreshStatusBar(false);
    }
    /// <summary>
    /// The auto-run icon reflects the selected module's AutoRun value. The Delete gesture is moved
    /// between RemoveObjectCommand while the report is open and RemoveActionCommand otherwise. The
    /// count checks keep at most one gesture on each and make repeated calls leave the lists
    /// unchanged. The license badge appears only outside Lease mode, for a trial or restricted
    /// license.
    /// </summary>
    public void UpdateToolbar()
    {
      if (this.GetSelectedModule() != null)
      {
        this.AutoRunIcon.Image = (this.GetSelectedModule().AutoRun ? ImageLoader.Load(StringLookup.Get(-1811322495)) : ImageLoader.Load(StringLookup.Get(-1811322473)));
      }
      if (this.Workspace.IsReportOpen())
      {
        if (RemoveActionCommand.InputGestures.Count == 1)
        {
          RemoveActionCommand.InputGestures.RemoveAt(0);
        }
        if (RemoveObjectCommand.InputGestures.Count == 0)
        {
          RemoveObjectCommand.InputGestures.Add(new KeyGesture(Key.Delete));
        }
      }
      else
      {
        if (RemoveObjectCommand.InputGestures.Count == 1)
        {
          RemoveObjectCommand.InputGestures.RemoveAt(0);
        }
        if (RemoveActionCommand.InputGestures.Count == 0)
        {
          RemoveActionCommand.InputGestures.Add(new KeyGesture(Key.Delete));
        }
      }
      WpfUtil.SetVisibility(AppShell.GetSettings().LicenseMode != LicenseMode.Lease && (LicenseService2.GetCurrent().IsTrial() || LicenseService2.GetCurrent().IsRestricted()), new UIElement[]
      {
        this.LicenseBadge
      });
    }
    /// <summary>
    /// The drop point is passed on so OpenFileAsync can place a table created from a data file at
    /// that position.
    /// </summary>
    private void OnFileDropped(object e, ActionEventArgs s)
    {
      this.OpenFile(s.GetPath(), new Point?(s.Location));
    }
    /// <summary>
    /// Status bar, toolbar and presenter are refreshed in that order whenever the workspace reports
    /// a state change.
    /// </summary>
    private void OnWorkspaceStateChanged(object e, EventArgs s)
    {
      this.RefreshStatusBar(false);
      this.UpdateToolbar();
      this.GetPresenter().RefreshState();
    }
    private void OnPanelActivated(object e, EventArgs s)
    {
      this.GetPresenter().EnterFocusMode();
    }
    /// <summary>
    /// Focus mode is kept while the Overview, Preview or Input tab is selected. These are the same
    /// tabs for which OnTabChanging enters focus mode (collapsed side panel, report open, module
    /// editor open).
    /// </summary>
    private void OnPanelDeactivated(object e, EventArgs s)
    {
      if (!HelperUtil.IsOneOf(this.MainTabs.SelectedItem, new object[]
      {
        this.OverviewTab,
        this.PreviewTab,
        this.InputTab
      }))
      {
        this.GetPresenter().ExitFocusMode();
      }
    }
    public Project GetProject()
    {
      return this.project;
    }
    /// <summary>
    /// Only stores the project and passes it to the module bar; the UI is not refreshed. Callers
    /// follow with InitializeProject.
    /// </summary>
    public void SetProject(Project e)
    {
      this.project = e;
      this.GetProjectService().SetProject(this.project);
    }
    /// <summary>
    /// Null when there is no project; the project's SelectedModule can itself be null.
    /// </summary>
    public Module GetSelectedModule()
    {
      return (this.project == null) ? null : this.project.SelectedModule;
    }
    /// <summary>
    /// Does nothing without a project or when the module is already selected, so the module bar is
    /// only notified of real changes.
    /// </summary>
    public void SetSelectedModule(Module e)
    {
      if (this.project != null && this.project.SelectedModule != e)
      {
        this.project.SelectedModule = e;
        this.GetProjectService().SelectModule(e);
      }
    }
    /// <summary>
    /// Returns without changes if the user cancels the save prompt. Auto-run for the current module
    /// is stopped before the project is replaced. The new project gets the application's data types
    /// map, and e is passed to InitializeProject, where true switches to the split layout with the
    /// workspace tab.
    /// </summary>
    public void NewProject(bool e)
    {
      if (!this.ConfirmSaveChanges())
      {
        return;
      }
      ErrorLogger.LogNewProject();
      if (this.GetSelectedModule() != null && this.GetSelectedModule().AutoRun)
      {
        AutoRunService.Stop();
      }
      Project v = new Project();
      v.DataTypesMap = AppShell.GetDataTypesMap();
      this.SetProject(v);
      this.InitializeProject(e);
    }
    /// <summary>
    /// Save confirmation happens here, so LoadProjectFile is called with s false and does not ask
    /// again. A cancelled dialog (null path) returns false.
    /// </summary>
    public bool OpenProject()
    {
      if (!this.ConfirmSaveChanges())
      {
        return false;
      }
      string e = FileDialogService.ShowOpenDialog(this.Localize(StringLookup.Get(-1811340555)), StringLookup.Get(-1811156131), StringLookup.Get(-1811257163), null, true, Window.GetWindow(this));
      return e != null && this.LoadProjectFile(e, false);
    }
    /// <summary>
    /// When e is true, the save dialog is always shown; otherwise the existing file path is reused
    /// when there is one. Returns true only when the file was written. Any exception, including one
    /// from parsing the version, is logged, shown and turned into false.
    /// </summary>
    public bool SaveProject(bool e)
    {
      bool result;
      try
      {
        int currentVersion;
        int originalVersion;
        // The version check runs only when OriginalVersion parses as an integer. For example,
        // original 3 with current 5 shows the update dialog, and declining it returns false
        // without writing anything; original 5 with current 5 skips the dialog.
        if (int.TryParse(this.GetProject().OriginalVersion, out originalVersion))
        {
          currentVersion = int.Parse(ContractsUtil.GetProjectVersion());
          if (originalVersion < currentVersion && !VersionDialog.ShowUpdateDialog(new System.Version(this.GetProject().AppVersion), WpfUtil.GetApplicationVersion(), Window.GetWindow(this)))
          {
            result = false;
            return result;
          }
        }
        string path = null;
        if (!e && !string.IsNullOrEmpty(this.GetProject().FilePath))
        {
          path = this.GetProject().FilePath;
        }
        else
        {
          path = FileDialogService.ShowSaveDialog(StringLookup.Get(-1811340576), StringLookup.Get(-1811156131), StringLookup.Get(-1811257163), this.GetProject().FilePath, true, Window.GetWindow(this));
        }
        // A cancelled save dialog returns false and leaves IsChanged untouched.
        if (path == null)
        {
          result = false;
        }
        else
        {
          ErrorLogger.LogSaveProject(this.GetProject(), path, e);
          // The wait cursor covers only SaveFile. If SaveFile throws, the catch block resets the
          // cursor.
          Mouse.OverrideCursor = Cursors.Wait;
          this.GetProject().SaveFile(path);
          Mouse.OverrideCursor = null;
          // The changed flag is cleared only after a successful write. The path is then added to
          // recent files and both the title and the workspace are refreshed.
          this.GetProject().IsChanged = false;
          AppShell.GetRecentFiles().Add(path);
          this.UpdateTitle();
          this.GetWorkspaceService().Refresh();
          result = true;
        }
      }
      catch (System.Exception ex)
      {
        Mouse.OverrideCursor = null;
        ErrorLogger.LogException(ex, null);
        ErrorReporter.ShowError(string.Format(this.Localize(StringLookup.Get(-1811340786)), ex.Message), this);
        result = false;
      }
      return result;
    }
    /// <summary>
    /// Returns true when the caller may go on. That happens when there is no project, nothing has
    /// changed, or the user chose not to save. Choosing to save returns SaveProject's result, and a
    /// null answer (dismissed prompt) returns false.
    /// </summary>
    private bool ConfirmSaveChanges()
    {
      if (this.GetProject() == null)
      {
        return true;
      }
      if (!this.GetProject().IsChanged)
      {
        return true;
      }
      bool? e = ErrorReporter.AskSaveChanges(this.Localize(StringLookup.Get(-1811340720)), this);
      if (e == true)
      {
        return this.SaveProject(false);
      }
      if (e == false)
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// e is the file path and s asks for save confirmation first. Auto-run of the old module is
    /// stopped before the old project is replaced. The uncalculated-action count is computed for
    /// the start module before SetProject, so the status bar shows it right away. Any messages
    /// returned by ReadFile are shown in a list window after loading.
    /// </summary>
    public bool LoadProjectFile(string e, bool s)
    {
      bool result;
      try
      {
        if (s && !this.ConfirmSaveChanges())
        {
          result = false;
        }
        else
        {
          if (this.GetSelectedModule() != null && this.GetSelectedModule().AutoRun)
          {
            AutoRunService.Stop();
          }
          Mouse.OverrideCursor = Cursors.Wait;
          ErrorLogger.LogOpenProject(e);
          Project v = new Project();
          System.Collections.Generic.List<string> collections = v.ReadFile(e, true);
          v.DataTypesMap = AppShell.GetDataTypesMap();
          v.UpdateUncalculatedActionCounter(v.StartModule);
          this.SetProject(v);
          AppShell.GetRecentFiles().Add(e);
          this.InitializeProject(true);
          Mouse.OverrideCursor = null;
          if (!CollectionUtil.IsListNullOrEmpty(collections))
          {
            StringListWindow.Show(collections, Window.GetWindow(this));
          }
          result = true;
        }
      }
      catch (System.Exception ex)
      {
        Mouse.OverrideCursor = null;
        ErrorLogger.LogException(ex, null);
        AppShell.GetRecentFiles().Remove(e);
        ErrorReporter.ShowError(string.Format(this.Localize(StringLookup.Get(-1811340403)), ex.Message), this);
        Project blank = new Project();
        blank.DataTypesMap = AppShell.GetDataTypesMap();
        this.SetProject(blank);
        this.InitializeProject(false);
        result = false;
      }
      return result;
    }
    /// <summary>
    /// Resets all per-project state: editing page, module editor, undo history, presenter and
    /// shared connector registry. Undo entries from the old project therefore cannot be applied to
    /// the new one. It then refreshes title, toolbar, column bar binding and status bar, and
    /// reloads the module editor if it is open. e switches to the split layout on the workspace
    /// tab.
    /// </summary>
    private void InitializeProject(bool e)
    {
      this.Workspace.SetEditingPage(false);
      this.Workspace.GetModuleEditor().Reset();
      HistoryHelper.Clear();
      this.GetPresenter().Reset();
      SharedConnectorRegistry.Clear();
      this.UpdateTitle();
      this.UpdateToolbar();
      this.Workspace.columnBar.Bind(this.Workspace.GetSelectedTableControl());
      this.RefreshStatusBar(false);
      this.GetWorkspaceService().ResetEditState(false);
      this.GetWorkspaceService().Refresh();
      if (this.Workspace.IsModuleEditorOpen())
      {
        this.Workspace.GetModuleEditor().Reload();
      }
      if (e)
      {
        this.ShowSplitLayout(true);
      }
    }
    /// <summary>
    /// Item1 of the checkout result is loaded as a local file, with save confirmation. Item2 is
    /// stored as the project's ServerFilePath only when that load succeeded.
    /// </summary>
    public void OpenServerProject()
    {
      BackgroundRunner.Run(delegate
      {
        Tuple<string, string> s = ServerPathResolver.CheckOut(this.GetSidePanelHost());
        if (!string.IsNullOrEmpty(s.Item1) && this.LoadProjectFile(s.Item1, true))
        {
          this.GetProject().ServerFilePath = s.Item2;
        }
      }, true, null);
    }
    /// <summary>
    /// Selects the module through the module bar and applies the input parameters when an input
    /// state is given. An unknown key shows an error naming the key in double quotes. A project
    /// must already exist.
    /// </summary>
    public void OpenModuleInput(string e, InputState s)
    {
      Module module = this.GetProject().Modules.FindByKey(e);
      if (module != null)
      {
        this.GetProjectService().SelectModule(module);
        if (s != null)
        {
          this.ApplyInputParameters(module, s.Parameters);
        }
      }
      else
      {
        ErrorReporter.ShowError(string.Format(this.Localize(StringLookup.Get(-1811340336)), StringUtil.InDoubleQuotes(e)), this);
      }
    }
    /// <summary>
    /// Logs the file and opens it as a non-startup file, with no completion callback.
    /// </summary>
    public void OpenFile(string e, Point? s)
    {
      ErrorLogger.LogOpenFile(e);
      this.OpenFileAsync(e, false, s, null);
    }
    /// <summary>
    /// With a startup file, the split layout is shown and the file is opened;
    /// ApplyStartupInputState runs only after a successful project load. Without one, an empty
    /// project is created without changing the layout.
    /// </summary>
    private void OpenStartupFile()
    {
      if (AppShell.GetCommandLine().HasStartupFile() && !string.IsNullOrEmpty(AppShell.GetCommandLine().GetStartupFile()))
      {
        this.ShowSplitLayout(true);
        this.OpenFileAsync(AppShell.GetCommandLine().GetStartupFile(), true, null, new Action(this.ApplyStartupInputState));
        return;
      }
      this.NewProject(false);
    }
    /// <summary>
    /// Does nothing when no input-state file was given on the command line. The start module is
    /// used unless the state names a module. An unknown module name shows an error and returns, and
    /// the temp file is then kept. The temp file is deleted only after the parameters were applied,
    /// and any exception is logged and shown.
    /// </summary>
    private void ApplyStartupInputState()
    {
      if (!string.IsNullOrEmpty(AppShell.GetCommandLine().GetInputStateFile()))
      {
        try
        {
          InputState inputState = new InputState();
          inputState.ReadFile(AppShell.GetCommandLine().GetInputStateFile());
          Module module = this.GetProject().StartModule;
          if (!string.IsNullOrEmpty(inputState.ModuleName))
          {
            module = this.GetProject().Modules.FindByKey(inputState.ModuleName);
            if (module == null)
            {
              ErrorReporter.ShowError(string.Format(this.Localize(StringLookup.Get(-1811340336)), StringUtil.InDoubleQuotes(inputState.ModuleName)), this);
              return;
            }
            this.GetProjectService().SelectModule(module);
            if (!string.IsNullOrEmpty(inputState.ModelObjectName))
            {
              ModelObject modelObject = module.ModelObjects.FindByKey(inputState.ModelObjectName);
              this.Workspace.SelectModelObject(modelObject);
              // An ActionPosition of -1 means no action. The position must lie within 0 to Count-1
              // inclusive: with 3 actions, 0, 1 and 2 select an action and 3 is ignored. A model
              // object that is not found or is not a Table skips action selection.
              if (inputState.ActionPosition > -1)
              {
                Table tableObject = modelObject as Table;
                if (tableObject != null && NumberUtil.IsBetween<int>(inputState.ActionPosition, 0, tableObject.Actions.Count - 1, true, true))
                {
                  this.Workspace.SelectAction(tableObject.Actions[inputState.ActionPosition], new bool?(true));
                }
              }
            }
          }
          else
          {
            this.GetProjectService().SelectModule(module);
          }
          this.ApplyInputParameters(module, inputState.Parameters);
          FileSystemUtil.DeleteTempFileIfExists(AppShell.GetCommandLine().GetInputStateFile(), true);
        }
        catch (System.Exception ex)
        {
          ErrorLogger.LogException(ex, null);
          ErrorReporter.ShowError(string.Format(this.Localize(StringLookup.Get(-1811340300)), ex.Message), this);
        }
      }
    }
    /// <summary>
    /// Values are written into a clone of the module's parameters, so the module stays untouched
    /// unless the user confirms. Any problem (unknown name, calculated parameter, missing result or
    /// failed conversion) is collected, and one error listing all of them replaces the
    /// confirmation. In that case nothing is applied. RefreshAll runs whenever the input collection
    /// is non-empty.
    /// </summary>
    private void ApplyInputParameters(Module e, InputParameterCollection s)
    {
      if (s.Any<InputParameter>())
      {
        ParameterCollection parameterCollection = e.Parameters.Clone();
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        List<ParameterChange> changedParameters = new List<ParameterChange>();
        foreach (InputParameter current in s)
        {
          ParameterBase parameterBase = parameterCollection.FindByName(current.Name);
          if (parameterBase == null)
          {
            stringBuilder.AppendLine(string.Format(this.Localize(StringLookup.Get(-1811340481)), ContractsUtil.ParameterName(current.Name)));
          }
          else if (parameterBase.IsCalculated)
          {
            stringBuilder.AppendLine(string.Format(this.Localize(StringLookup.Get(-1811340453)), ContractsUtil.ParameterName(current.Name)));
          }
          else if (current.Result != null)
          {
            string value = parameterBase.Value;
            try
            {
              parameterBase.Deconstruct(current.Result);
            }
            catch (System.Exception ex)
            {
              stringBuilder.AppendLine(ex.Message);
            }
            // The change is recorded even when Deconstruct threw. Such a change is never applied,
            // because the exception message makes the error text non-empty.
            changedParameters.Add(new ParameterChange(parameterBase.Name, value, parameterBase.Value));
          }
          else
          {
            stringBuilder.AppendLine(string.Format(this.Localize(StringLookup.Get(-1811338098)), current.Name));
          }
        }
        string text = stringBuilder.ToString();
        if (!string.IsNullOrEmpty(text))
        {
          ErrorReporter.ShowError(string.Format(this.Localize(StringLookup.Get(-1811338079)), text), this);
        }
        else if (ParameterDialog.Confirm(changedParameters, e, Window.GetWindow(this)))
        {
          ConnectorParameterProvider.GetCurrent().ApplyParameters(e, parameterCollection);
        }
        this.GetWorkspaceService().RefreshAll();
      }
    }
    public async void OpenFileAsync(string e, bool s, Point? v, Action @as)
    {
      string extension = Path.GetExtension(e).ToLower();
      if (extension == StringLookup.Get(-1811156131))
      {
        if (!s && !this.ConfirmSaveChanges())
        {
          return;
        }
        if (!this.LoadProjectFile(e, false))
        {
          // At startup a failed load is followed by NewProject(true). LoadProjectFile has already
          // installed a blank, unchanged project, so the save prompt is skipped and the split
          // layout is shown.
          if (s)
          {
            this.NewProject(true);
          }
        }
        else if (@as != null)
        {
          @as();
        }
      }
      else if (extension == StringLookup.Get(-1811246635))
      {
        if (s)
        {
          this.NewProject(true);
        }
        await Task.Factory.StartNew(delegate
        {
          LicenseKeyDialog.Show(e, Window.GetWindow(this));
        }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
      }
      else
      {
        if (s)
        {
          this.NewProject(true);
        }
        this.ExitEditMode();
        ActionBase result = await Task.Factory.StartNew<ActionBase>(() => ActionFactory.CreateFromFile(e, this.GetProject(), this.GetSelectedModule()), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        if (result != null)
        {
          result.IsEdited = true;
          this.Workspace.CreateAnalysisTable(result, v, Path.GetFileName(e), false, s, (AnalysisView)null);
        }
      }
    }
    /// <summary>
    /// The title is the file name (or a placeholder when unsaved) plus a separator, then the
    /// product name, then the license suffix. The suffix's separator is added only when the suffix
    /// is non-empty. Without a project the leading part is empty.
    /// </summary>
    public void UpdateTitle()
    {
      string text = string.Empty;
      if (this.GetProject() != null)
      {
        text = (string.IsNullOrEmpty(this.GetProject().FileName) ? StringLookup.Get(-1811322764) : this.GetProject().FileName) + StringLookup.Get(-1811162475);
      }
      string text2 = LicenseService2.GetCurrent().GetTitleSuffix();
      AppShell.GetMainWindow().Title = text + WpfUtil.GetApplicationProductName() + (string.IsNullOrEmpty(text2) ? string.Empty : StringLookup.Get(-1811190822)) + text2;
    }
    /// <summary>
    /// Marks the project changed so the new AutoRun value is saved, updates the icon, then starts
    /// or stops the auto-run service to match. Assumes a selected module exists.
    /// </summary>
    private void ToggleAutoRun()
    {
      this.GetSelectedModule().AutoRun = !this.GetSelectedModule().AutoRun;
      this.GetProject().IsChanged = true;
      this.UpdateToolbar();
      if (this.GetSelectedModule().AutoRun)
      {
        AutoRunService.Start();
        return;
      }
      AutoRunService.Stop();
    }
    /// <summary>
    /// Logs and asks the auto-run service to run the selected module. RunCommand passes false and
    /// RunAllCommand passes true.
    /// </summary>
    public void SetModuleAutoRun(bool e)
    {
      ErrorLogger.LogRun(this.GetSelectedModule().DisplayName, e);
      AutoRunService.Run(this.GetSelectedModule(), e);
    }
    /// <summary>
    /// Runs inside BackgroundRunner. An unsaved or changed project must first be confirmed and
    /// saved, and declining either step aborts. A documentation error is shown as-is, while any
    /// other exception is also logged and wrapped in a localized message.
    /// </summary>
    private void ShowDocumentation()
    {
      BackgroundRunner.Run(delegate
      {
        if (string.IsNullOrEmpty(this.GetProject().FilePath) || this.GetProject().IsChanged)
        {
          if (!ErrorReporter.Confirm(this.Localize(StringLookup.Get(-1811337696)), this))
          {
            return;
          }
          if (!this.SaveProject(false))
          {
            return;
          }
        }
        if (!ExportDialog.Confirm(this.GetProject(), Window.GetWindow(this)))
        {
          return;
        }
        ErrorLogger.LogDocumentation();
        try
        {
          Process.Start(DocumentationLocator.GetDocumentationPath(this.GetProject(), ConnectorCatalog.GetDocumentationFormat()));
        }
        catch (Morph.CSContracts.Documentation.DocumentationException ex)
        {
          ErrorReporter.ShowError(ex.Message, this);
        }
        catch (System.Exception ex2)
        {
          ErrorLogger.LogException(ex2, null);
          ErrorReporter.ShowError(string.Format(this.Localize(StringLookup.Get(-1811337283)), ex2.Message), this);
        }
      }, true, null);
    }
    /// <summary>
    /// The clone taken before the dialog is the undo state; the dialog receives the live model. A
    /// null result (cancel) or an unchanged thumbnail records nothing. Otherwise a history entry is
    /// added and both the model and its byte form are replaced, so the two stay in step.
    /// </summary>
    public void EditThumbnail()
    {
      try
      {
        Thumbnail thumbnailModel = this.GetProject().ThumbnailModel.Clone();
        Thumbnail thumbnail = ThumbnailDialog.Show(this.GetProject().ThumbnailModel, Window.GetWindow(this));
        if (thumbnail != null && !thumbnailModel.Equals(thumbnail))
        {
          ErrorLogger.LogThumbnailChanged();
          HistoryHelper.Add(new ThumbnailChange(thumbnail, thumbnailModel));
          this.GetProject().ThumbnailModel = thumbnail;
          this.GetProject().Thumbnail = ThumbnailConverter.ToBytes(thumbnail);
        }
      }
      catch (System.Exception innerException)
      {
        AppShell.ReportError(innerException, this.Localize(StringLookup.Get(-1811338003)));
      }
    }
    /// <summary>
    /// Both checks require a project with model objects. The first gates RunAll, documentation and
    /// publish, and the second gates OpenFolder.
    /// </summary>
    private bool HasModelObjects()
    {
      return this.GetProject() != null && this.GetProject().HasModelObjects;
    }
    private bool CanOpenFolder()
    {
      return this.GetProject() != null && this.GetProject().HasModelObjects;
    }
    /// <summary>
    /// Checks HasModelObjects again because Publish can be reached without CanExecute. An unsaved
    /// or changed project must be confirmed and saved first, and publishing then runs through
    /// BackgroundRunner.
    /// </summary>
    private void Publish()
    {
      if (!this.HasModelObjects())
      {
        return;
      }
      if (string.IsNullOrEmpty(this.GetProject().FilePath) || this.GetProject().IsChanged)
      {
        if (!ErrorReporter.Confirm(this.Localize(StringLookup.Get(-1811338214)), this))
        {
          return;
        }
        if (!this.SaveProject(false))
        {
          return;
        }
      }
      BackgroundRunner.Run(new Action(this.PublishProject), true, null);
    }
    /// <summary>
    /// The wizard returns the import kind and its details through out parameters. A clipboard table
    /// with no server path opens a new sandbox; with a path, it refreshes that sandbox table. A
    /// file import or connector import (which also carries the connector definition and
    /// empty-last-row flag) becomes an edited analysis table named after the file.
    /// </summary>
    public void ImportDataset()
    {
      BackgroundRunner.Run(delegate
      {
        this.ShowSplitLayout(true);
        bool? v = this.GetWorkspaceService().ConfirmLeave(true);
        if (!v.GetValueOrDefault() && v != null)
        {
          return;
        }
        ImportKind num;
        string fileName;
        Dataset clipboardDataset;
        string tableDiffServerFilePath;
        DataConnectorDefinition dataConnectorDefinition;
        bool skipEmptyLastRow;
        bool flag = DataImportService.ShowWizard(this.GetSelectedModule(), out num, out fileName, out clipboardDataset, out tableDiffServerFilePath, out dataConnectorDefinition, out skipEmptyLastRow);
        if (flag)
        {
          if (num == ImportKind.ClipboardTable)
          {
            if (string.IsNullOrEmpty(tableDiffServerFilePath))
            {
              this.Workspace.CreateSandbox(clipboardDataset, (AnalysisView)null);
              return;
            }
            this.Workspace.RefreshSandboxTable(tableDiffServerFilePath, clipboardDataset);
            return;
          }
          else
          {
            ImportDatasetAction importDatasetAction = (num == ImportKind.File) ? new ImportDatasetAction(fileName) : new ImportDatasetAction(skipEmptyLastRow, dataConnectorDefinition, fileName);
            importDatasetAction.IsEdited = true;
            string fileName2 = Path.GetFileName(fileName);
            this.Workspace.CreateAnalysisTable(importDatasetAction, null, fileName2, true, false, (AnalysisView)null);
          }
        }
      }, true, null);
    }
    /// <summary>
    /// Confirms leaving the current edit, then shows the clipboard import dialog. A null dataset
    /// (cancel) does nothing; otherwise the split layout is shown again after the dialog and a
    /// sandbox is created from the dataset.
    /// </summary>
    public void PickDataset()
    {
      this.ShowSplitLayout(true);
      bool? v = this.GetWorkspaceService().ConfirmLeave(true);
      if (!v.GetValueOrDefault() && v != null)
      {
        return;
      }
      Dataset dataset = ClipboardImportDialog.ShowImportDialog(Window.GetWindow(this));
      if (dataset != null)
      {
        this.ShowSplitLayout(true);
        this.Workspace.CreateSandbox(dataset, (AnalysisView)null);
      }
    }
    /// <summary>
    /// Saves first when the project has no file or has changes, and aborts if the user declines or
    /// saving fails. The folder opened comes from the application's working file, not from the
    /// project object.
    /// </summary>
    private void OpenFolder()
    {
      if (string.IsNullOrEmpty(this.GetProject().FilePath) || this.GetProject().IsChanged)
      {
        if (!ErrorReporter.Confirm(this.Localize(StringLookup.Get(-1811338175)), this))
        {
          return;
        }
        if (!this.SaveProject(false))
        {
          return;
        }
      }
      ApplicationRefresher.OpenFolder(AppShell.GetWorkingFile().FilePath);
    }
    /// <summary>
    /// The early return makes repeated calls do nothing. The Exit and Preview variants below follow
    /// the same pattern: set the mode flag and tab, refresh toolbar, status bar and workspace, then
    /// enter or leave the presenter's focus mode.
    /// </summary>
    public void EnterEditMode()
    {
      if (this.Workspace.IsModuleEditorOpen())
      {
        return;
      }
      this.MainTabs.SelectedItem = this.InputTab;
      this.Workspace.SetModuleEditorOpen(true);
      this.UpdateToolbar();
      this.RefreshStatusBar(false);
      this.GetWorkspaceService().Refresh();
      this.GetPresenter().EnterFocusMode();
    }
    public void ExitEditMode()
    {
      if (!this.Workspace.IsModuleEditorOpen())
      {
        return;
      }
      this.Workspace.SetModuleEditorOpen(false);
      this.MainTabs.SelectedItem = this.WorkspaceTab;
      this.UpdateToolbar();
      this.RefreshStatusBar(false);
      this.GetWorkspaceService().Refresh();
      this.GetPresenter().ExitFocusMode();
    }
    public void EnterPreviewMode()
    {
      if (this.Workspace.IsReportOpen())
      {
        return;
      }
      this.Workspace.SetReportOpen(true);
      this.MainTabs.SelectedItem = this.PreviewTab;
      this.UpdateToolbar();
      this.RefreshStatusBar(false);
      this.GetWorkspaceService().Refresh();
      this.GetPresenter().EnterFocusMode();
    }
    public void ExitPreviewMode()
    {
      if (!this.Workspace.IsReportOpen())
      {
        return;
      }
      this.Workspace.SetReportOpen(false);
      this.MainTabs.SelectedItem = this.WorkspaceTab;
      this.UpdateToolbar();
      this.RefreshStatusBar(false);
      this.GetWorkspaceService().Refresh();
      this.GetPresenter().ExitFocusMode();
    }
    /// <summary>
    /// e forces the action and error counters to be recomputed. Otherwise the counts cached on the
    /// project are shown. Returns with no project. The bar has two layouts: table and action
    /// details outside the report, and element position and size while the report is open.
    /// </summary>
    public void RefreshStatusBar(bool e)
    {
      if (this.GetProject() == null)
      {
        return;
      }
      string text = string.IsNullOrEmpty(this.GetProject().FilePath) ? StringLookup.Get(-1811322764) : this.GetProject().FilePath;
      // The path is trimmed to 20 pixels less than the text's MaxWidth. The tooltip carries the
      // full path only when trimming changed it.
      this.FilePathText.Text = WpfUtil.GetTrimmedPath(text, this.FilePathText.MaxWidth - 20.0, this.FilePathText.FontFamily, this.FilePathText.FontSize, this.FilePathText.Foreground);
      this.FilePathText.ToolTip = ((this.FilePathText.Text != text) ? text : null);
      this.RefreshModuleInfo();
      this.RefreshServerInfo();
      if (!this.Workspace.IsReportOpen())
      {
        WpfUtil.SetVisibility(false, new UIElement[]
        {
          this.PositionItem,
          this.RowSeparator,
          this.SizeItem,
          this.PositionSeparator
        });
        WpfUtil.SetVisibility(false, new UIElement[]
        {
          this.ObjectItem,
          this.ModuleSeparator
        });
        // The action-count item shows only when no table control is selected. The row item needs a
        // current row, with index -1 meaning none. The second input item also needs an action with
        // exactly two inputs.
        WpfUtil.SetVisibility(this.Workspace.GetSelectedTableControl() == null, new UIElement[]
        {
          this.ObjectDetailsItem,
          this.ObjectSeparator
        });
        WpfUtil.SetVisibility(this.Workspace.GetSelectedTableControl() != null && this.Workspace.GetSelectedTableControl().DataGrid.GetCurrentRowIndex() > -1, new UIElement[]
        {
          this.RowItem,
          this.PreviewSeparator
        });
        WpfUtil.SetVisibility(this.Workspace.GetActiveAction() != null && this.Workspace.GetActiveAction().IsFirstInputCalculated, new UIElement[]
        {
          this.InputOneItem,
          this.InputOneSeparator
        });
        WpfUtil.SetVisibility(this.Workspace.GetActiveAction() != null && this.Workspace.GetActiveAction().InputCount == 2 && this.Workspace.GetActiveAction().IsSecondInputCalculated, new UIElement[]
        {
          this.InputTwoItem,
          this.InputTwoSeparator
        });
        WpfUtil.SetVisibility(this.Workspace.GetActiveAction() != null && this.Workspace.GetActiveAction().IsOutputValid, new UIElement[]
        {
          this.OutputItem,
          this.OutputSeparator
        });
        WpfUtil.SetVisibility(this.Workspace.HasMetadataChanges() && this.Workspace.GetOverrideDataset() != null, new UIElement[]
        {
          this.PreviewItem
        });
        if (this.Workspace.GetSelectedTableControl() != null)
        {
          this.ShowRowNumber();
          this.ObjectNameText.Text = this.Workspace.GetSelectedTableControl().Title;
          if (this.Workspace.GetActiveAction() != null)
          {
            if (this.Workspace.GetActiveAction().IsFirstInputCalculated)
            {
              this.ShowInputSize(this.InputOneSizeText, this.InputOneIcon, this.Localize(StringLookup.Get(-1811337816)), this.Workspace.GetActiveAction().FirstInput.Dataset.Width, this.Workspace.GetActiveAction().FirstInput.Dataset.Length);
            }
            if (this.Workspace.GetActiveAction().SecondInput != null && this.Workspace.GetActiveAction().IsSecondInputCalculated)
            {
              this.ShowInputSize(this.InputTwoSizeText, this.InputTwoIcon, this.Localize(StringLookup.Get(-1811337766)), this.Workspace.GetActiveAction().SecondInput.Dataset.Width, this.Workspace.GetActiveAction().SecondInput.Dataset.Length);
            }
            this.ShowOutputSize(this.Workspace.GetActiveAction());
            this.ShowPreviewSize();
          }
        }
        else
        {
          // Without a selected table, the action count of the selected module is shown; this
          // assumes a selected module exists.
          this.ActionCountText.Text = this.GetSelectedModule().Actions.Count.ToString();
          WpfUtil.SetToolTip(string.Format(this.Localize(StringLookup.Get(-1811337787)), this.ActionCountText.Text), new FrameworkElement[]
          {
            this.ObjectIcon,
            this.ActionCountText
          });
        }
      }
      else
      {
        WpfUtil.SetVisibility(false, new UIElement[]
        {
          this.RowItem,
          this.PreviewSeparator
        });
        WpfUtil.SetVisibility(false, new UIElement[]
        {
          this.ObjectDetailsItem,
          this.ObjectSeparator
        });
        WpfUtil.SetVisibility(false, new UIElement[]
        {
          this.InputOneItem,
          this.InputOneSeparator
        });
        WpfUtil.SetVisibility(false, new UIElement[]
        {
          this.InputTwoItem,
          this.InputTwoSeparator
        });
        WpfUtil.SetVisibility(false, new UIElement[]
        {
          this.OutputItem,
          this.OutputSeparator
        });
        // In report mode all table-related items are hidden. Position, size and name appear only
        // while a report element is selected.
        WpfUtil.SetVisibility(this.GetDataService().GetSelectedElement() != null, new UIElement[]
        {
          this.PositionItem,
          this.RowSeparator,
          this.SizeItem,
          this.PositionSeparator,
          this.ObjectItem,
          this.ModuleSeparator
        });
        if (this.GetDataService().GetSelectedElement() != null)
        {
          this.ObjectNameText.Text = this.GetDataService().GetSelectedElement().DisplayName;
          this.PositionText.Text = string.Format(StringLookup.Get(-1811337958), this.GetDataService().GetSelectedElement().Left, this.GetDataService().GetSelectedElement().Top);
          this.SizeText.Text = string.Format(StringLookup.Get(-1811337975), this.GetDataService().GetSelectedElement().Width, this.GetDataService().GetSelectedElement().Height);
        }
      }
      // The object name gets a tooltip only when it does not fit its MaxWidth, so a name that fits
      // shows no tooltip.
      if (this.ObjectItem.IsVisible)
      {
        if (WpfUtil.DoesTextFit(this.ObjectNameText.Text, this.ObjectNameText.MaxWidth, this.ObjectNameText.FontFamily, this.ObjectNameText.FontSize, this.ObjectNameText.Foreground))
        {
          this.ObjectNameText.ToolTip = null;
        }
        else
        {
          this.ObjectNameText.ToolTip = this.ObjectNameText.Text;
        }
      }
      this.RefreshActionCounter(e);
      this.RefreshErrorCounts(e);
    }
    /// <summary>
    /// In server mode the selected space name is shown, with the link description as tooltip.
    /// Otherwise a repository path shows its last segment, with the full path as tooltip; for
    /// example, C:\repo\models shows models. With neither, the label is empty and the tooltip is
    /// removed.
    /// </summary>
    private void RefreshServerInfo()
    {
      this.ServerNameText.Text = string.Empty;
      string text = string.Empty;
      if (ConnectorCatalog.IsServerMode())
      {
        if (LicenseEvents.GetServerState().SelectedServerLink != null)
        {
          this.ServerNameText.Text = (LicenseEvents.GetServerState().SelectedServerLink.SelectedSpaceName ?? string.Empty);
          text = StringUtil.LowercaseFirst(LicenseEvents.GetServerState().SelectedServerLink.Description);
        }
      }
      else if (!string.IsNullOrEmpty(ConnectorCatalog.GetRepositoryPath()))
      {
        this.ServerNameText.Text = (Path.GetFileName(ConnectorCatalog.GetRepositoryPath()) ?? string.Empty);
        text = ConnectorCatalog.GetRepositoryPath();
      }
      WpfUtil.SetToolTip(string.IsNullOrEmpty(text) ? null : string.Format(this.Localize(StringLookup.Get(-1811337927)), text), new FrameworkElement[]
      {
        this.ServerIcon,
        this.ServerNameText
      });
    }
    /// <summary>
    /// Reads the project without a null check; RefreshStatusBar has already checked it.
    /// </summary>
    private void RefreshModuleInfo()
    {
      string text = (this.GetProject().SelectedModule != null) ? this.GetProject().SelectedModule.Name : string.Empty;
      this.ModuleNameText.Text = text;
      WpfUtil.SetToolTip(string.IsNullOrEmpty(text) ? null : string.Format(this.Localize(StringLookup.Get(-1811337889)), text), new FrameworkElement[]
      {
        this.ModuleIcon,
        this.ModuleNameText
      });
    }
    /// <summary>
    /// e recomputes the count for the selected module before reading it. The item is hidden when
    /// the count is zero, and the text and tooltip are updated only when it is positive.
    /// </summary>
    public void RefreshActionCounter(bool e)
    {
      if (e)
      {
        this.GetProject().UpdateUncalculatedActionCounter(this.GetSelectedModule());
      }
      WpfUtil.SetVisibility(this.GetProject().UncalculatedActionCount > 0, new UIElement[]
      {
        this.UncalculatedItem
      });
      if (this.GetProject().UncalculatedActionCount > 0)
      {
        this.UncalculatedText.Text = this.GetProject().UncalculatedActionCount.ToString();
        this.UncalculatedIcon.ToolTip = string.Format(this.Localize(StringLookup.Get(-1811337920)), ContractsUtil.QuantityString(this.GetProject().UncalculatedActionCount, this.Localize(StringLookup.Get(-1811341349))));
      }
    }
    /// <summary>
    /// e rebuilds a model from the selected module and stores fresh error and warning counts on the
    /// project. Link texts are only rewritten when their count is positive; at zero the old text
    /// stays but is hidden. NoErrorsText shows whenever there are no errors, even if warnings
    /// exist.
    /// </summary>
    public void RefreshErrorCounts(bool e)
    {
      if (e)
      {
        Model model = new Model(this.GetSelectedModule());
        Morph.CSContracts.Errors.Error[] array = ModelServices.CollectErrors(model);
        Morph.CSContracts.Errors.Warning[] array2 = ModelServices.CollectWarnings(model);
        this.GetProject().ErrorCount = array.Length;
        this.GetProject().WarningCount = array2.Length;
      }
      if (this.GetProject().ErrorCount > 0)
      {
        this.ErrorLink.LinkText = ContractsUtil.QuantityString(this.GetProject().ErrorCount, this.Localize(StringLookup.Get(-1811228182)));
        this.ErrorIcon.ToolTip = ContractsUtil.QuantityString(this.GetProject().ErrorCount, this.Localize(StringLookup.Get(-1811337879)));
      }
      if (this.GetProject().WarningCount > 0)
      {
        // The warning link text is built with 99 passed as the limit, while the tooltip always
        // uses the exact count.
        this.WarningLink.LinkText = ContractsUtil.QuantityWithPlus(this.GetProject().WarningCount, 99, this.Localize(StringLookup.Get(-1811228303)));
        WpfUtil.SetToolTip(ContractsUtil.QuantityString(this.GetProject().WarningCount, this.Localize(StringLookup.Get(-1811228303))), new FrameworkElement[]
        {
          this.WarningIcon,
          this.WarningLink
        });
      }
      WpfUtil.SetVisibility(this.GetProject().ErrorCount > 0 || this.GetProject().WarningCount > 0, new UIElement[]
      {
        this.ErrorsItem
      });
      WpfUtil.SetVisibility(this.GetProject().ErrorCount == 0, new UIElement[]
      {
        this.NoErrorsText
      });
      WpfUtil.SetVisibility(this.GetProject().ErrorCount > 0, new UIElement[]
      {
        this.ErrorIcon,
        this.ErrorLink
      });
      WpfUtil.SetVisibility(this.GetProject().WarningCount > 0, new UIElement[]
      {
        this.WarningsItem
      });
    }
    /// <summary>
    /// Shows width then length with the shared number format, for example width 12 and length 300
    /// as the two numbers around the separator. The tooltip combines the label with both
    /// quantities.
    /// </summary>
    private void ShowInputSize(TextBlock e, Image s, string v, int @as, int by)
    {
      e.Text = @as.ToString(StringLookup.Get(-1811203921)) + StringLookup.Get(-1811158538) + by.ToString(StringLookup.Get(-1811203921));
      WpfUtil.SetToolTip(v + StringLookup.Get(-1811158546) + ContractsUtil.QuantityString(@as, this.Localize(StringLookup.Get(-1811196923))) + StringLookup.Get(-1811190822) + ContractsUtil.QuantityString(by, this.Localize(StringLookup.Get(-1811158553))), new FrameworkElement[]
      {
        s,
        e
      });
    }
    /// <summary>
    /// Field and row counts are highlighted when they differ from the first input. This applies
    /// only to an action that is not first in its table and whose first input is calculated. For
    /// example, at index 2 an input with 10 fields and an output with 8 highlights fields; equal
    /// row counts keep the default brush. An action at index 0 is never highlighted.
    /// </summary>
    private void ShowOutputSize(ActionBase e)
    {
      if (!e.IsOutputValid)
      {
        return;
      }
      int num = e.Table.Actions.IndexOf(e);
      Dataset dataset = e.FirstOutput.Dataset;
      bool flag = false;
      bool flag2 = false;
      if (e.InputCount > 0 && e.IsFirstInputCalculated)
      {
        flag = (num > 0 && e.FirstInput.Dataset.Fields.Length != dataset.Fields.Length);
        flag2 = (num > 0 && e.FirstInput.Dataset.Length != dataset.Length);
      }
      this.OutputFieldsRun.Text = dataset.Fields.Length.ToString(StringLookup.Get(-1811203921));
      this.OutputFieldsRun.Foreground = (flag ? ActionPopup.GetHighlightBrush() : ActionPopup.GetDefaultBrush());
      this.OutputRowsRun.Text = dataset.Length.ToString(StringLookup.Get(-1811203921));
      this.OutputRowsRun.Foreground = (flag2 ? ActionPopup.GetHighlightBrush() : ActionPopup.GetDefaultBrush());
      WpfUtil.SetToolTip(string.Format(this.Localize(StringLookup.Get(-1811337575)), ContractsUtil.QuantityString(dataset.Fields.Length, this.Localize(StringLookup.Get(-1811196923))), ContractsUtil.QuantityString(dataset.Length, this.Localize(StringLookup.Get(-1811158553)))), new FrameworkElement[]
      {
        this.OutputIcon,
        this.OutputSizeText
      });
    }
    /// <summary>
    /// Shown only when there are metadata changes and an override dataset. The preview length is
    /// highlighted when it differs from the active action's output length, and keeps the default
    /// brush when there is no valid output.
    /// </summary>
    private void ShowPreviewSize()
    {
      IDataset idataset = this.Workspace.GetOverrideDataset();
      if (this.Workspace.HasMetadataChanges() && idataset != null)
      {
        this.PreviewLengthText.Text = idataset.Length.ToString(StringLookup.Get(-1811203921));
        if (this.Workspace.GetActiveAction() != null && this.Workspace.GetActiveAction().IsOutputValid)
        {
          int length = this.Workspace.GetActiveAction().FirstOutput.Dataset.Length;
          this.PreviewLengthText.Foreground = ((idataset.Length != length) ? ActionPopup.GetHighlightBrush() : ActionPopup.GetDefaultBrush());
        }
        else
        {
          this.PreviewLengthText.Foreground = ActionPopup.GetDefaultBrush();
        }
        WpfUtil.SetToolTip(string.Format(this.Localize(StringLookup.Get(-1811337593)), ContractsUtil.QuantityString(idataset.Length, this.Localize(StringLookup.Get(-1811158553)))), new FrameworkElement[]
        {
          this.PreviewIcon,
          this.PreviewLengthText
        });
      }
    }
    /// <summary>
    /// The grid index is zero-based and is shown one-based: index 4 displays as 5.
    /// </summary>
    private void ShowRowNumber()
    {
      if (this.Workspace.GetSelectedTableControl() != null && this.Workspace.GetSelectedTableControl().DataGrid.GetCurrentRowIndex() > -1)
      {
        string text = (this.Workspace.GetSelectedTableControl().DataGrid.GetCurrentRowIndex() + 1).ToString(StringLookup.Get(-1811203921));
        this.RowNumberText.Text = text;
        WpfUtil.SetToolTip(string.Format(this.Localize(StringLookup.Get(-1811337549)), text), new FrameworkElement[]
        {
          this.RowIcon,
          this.RowNumberText
        });
      }
    }
    /// <summary>
    /// The error icon and link open the problems window with false; the warning handlers below pass
    /// true.
    /// </summary>
    private void OnErrorIconClick(object e, MouseButtonEventArgs s)
    {
      this.ShowProblems(false);
    }
    private void OnErrorLinkClick(object e, RoutedEventArgs s)
    {
      this.ShowProblems(false);
    }
    private void OnWarningIconClick(object e, MouseButtonEventArgs s)
    {
      this.ShowProblems(true);
    }
    private void OnWarningLinkClick(object e, RoutedEventArgs s)
    {
      this.ShowProblems(true);
    }
    /// <summary>
    /// async void. Does nothing while the progress item is already visible. The message appears
    /// only after a 500 ms delay, so a HideStatusMessage during that delay keeps it hidden. A count
    /// of 1 uses its own text, and other counts are formatted into a second text.
    /// </summary>
    public async void FlashStatusMessage(int e)
    {
      if (this.ProgressItem.IsVisible)
      {
        return;
      }
      this.statusMessageHidden = false;
      await Task.Delay(500);
      if (e == 1)
      {
        this.ProgressText.Text = this.Localize(StringLookup.Get(-1811340986));
      }
      else
      {
        this.ProgressText.Text = string.Format(this.Localize(StringLookup.Get(-1811340939)), e);
      }
      if (!this.statusMessageHidden)
      {
        WpfUtil.SetVisibility(true, new UIElement[]
        {
          this.ProgressItem
        });
      }
    }
    /// <summary>
    /// The flag is set before hiding so a FlashStatusMessage still in its delay sees it and stays
    /// hidden.
    /// </summary>
    public void HideStatusMessage()
    {
      this.statusMessageHidden = true;
      WpfUtil.SetVisibility(false, new UIElement[]
      {
        this.ProgressItem
      });
    }
    /// <summary>
    /// Binds the recent-files list to the menu. A selection proceeds unless ConfirmLeave returns
    /// false, and then only if the save prompt allows it. Selection is cleared and auto-run stopped
    /// before loading, and loading skips a second save prompt. Load failures are handled inside
    /// LoadProjectFile.
    /// </summary>
    private void InitRecentFiles()
    {
      AppShell.GetRecentFiles().Bind(this.RecentFilesMenu.GetContextMenu().Items);
      AppShell.GetRecentFiles().SubscribeSelected(delegate(object e, ObjectEventArgs<Tuple<MenuItem, string>> s)
      {
        bool? v = this.GetWorkspaceService().ConfirmLeave(true);
        if (v != false && this.ConfirmSaveChanges())
        {
          this.GetWorkspaceService().SetSelection(null);
          if (this.Workspace.GetModule().AutoRun)
          {
            AutoRunService.Stop();
          }
          this.LoadProjectFile(s.Object.Item2, false);
        }
      });
    }
    /// <summary>
    /// Does nothing without an undo entry. The description is logged before the undo runs, then all
    /// workspace views and the status bar are refreshed. Exceptions are reported instead of
    /// propagating. RedoAction mirrors this with the redo entry.
    /// </summary>
    public void UndoAction()
    {
      if (!HistoryHelper.CanUndo())
      {
        return;
      }
      try
      {
        ErrorLogger.LogUndo(HistoryHelper.GetUndoDescription());
        HistoryHelper.Undo();
        this.GetWorkspaceService().RefreshAll();
        this.RefreshStatusBar(false);
      }
      catch (System.Exception innerException)
      {
        AppShell.ReportError(innerException, this.Localize(StringLookup.Get(-1811252679)));
      }
    }
    public void RedoAction()
    {
      if (!HistoryHelper.CanRedo())
      {
        return;
      }
      try
      {
        ErrorLogger.LogRedo(HistoryHelper.GetRedoDescription());
        HistoryHelper.Redo();
        this.GetWorkspaceService().RefreshAll();
        this.RefreshStatusBar(false);
      }
      catch (System.Exception innerException)
      {
        AppShell.ReportError(innerException, this.Localize(StringLookup.Get(-1811252679)));
      }
    }
    public bool IsSidePanelCollapsed()
    {
      return this.sidePanelCollapsed;
    }
    private void SetSidePanelCollapsed(bool e)
    {
      this.sidePanelCollapsed = e;
    }
    /// <summary>
    /// Sets the collapsed flag. The top grid row takes all height, the middle and bottom rows drop
    /// to zero, the host expands its content column and the Overview tab is selected.
    /// </summary>
    public void ShowFullSidebar()
    {
      this.SetSidePanelCollapsed(true);
      this.TopRow.Height = new GridLength(1.0, GridUnitType.Star);
      this.MiddleRow.Height = new GridLength(0.0, GridUnitType.Pixel);
      this.BottomRow.Height = new GridLength(0.0, GridUnitType.Pixel);
      this.GetSidePanelHost().ExpandContentColumn();
      this.MainTabs.CollapseSidebar();
      this.MainTabs.SelectedItem = this.OverviewTab;
    }
    /// <summary>
    /// The top row is fixed at 100 pixels, the middle row takes the remaining height and the bottom
    /// row sizes to content. e also selects and focuses the workspace tab; OnTabChanging passes
    /// false because it is already selecting a tab.
    /// </summary>
    public void ShowSplitLayout(bool e)
    {
      this.SetSidePanelCollapsed(false);
      this.TopRow.Height = new GridLength(100.0);
      this.MiddleRow.Height = new GridLength(1.0, GridUnitType.Star);
      this.BottomRow.Height = GridLength.Auto;
      this.GetSidePanelHost().CollapseContentColumn();
      this.MainTabs.ExpandSidebar();
      if (e)
      {
        this.MainTabs.SelectedItem = this.WorkspaceTab;
        this.WorkspaceTab.Focus();
      }
    }
    public void RefreshNewsPanel()
    {
      this.NewsPanelView.RefreshFeeds();
    }
    /// <summary>
    /// Dispatcher.Invoke runs ShowNews on the UI thread and blocks the caller until it finishes,
    /// since the collection can change from a non-UI context. OnNewsRefreshed below does the same
    /// for license changes.
    /// </summary>
    public void OnNewsChanged(object e, EventArgs s)
    {
      base.Dispatcher.Invoke(new Action(this.ShowNews));
    }
    public void OnNewsRefreshed()
    {
      base.Dispatcher.Invoke(delegate
      {
        this.NewsPanelView.LoadNews();
      });
    }
    /// <summary>
    /// Ignored until the tab containers exist. SelectedItem is read as the requested tab. If
    /// leaving is refused or the page cannot close, the change is cancelled and selection goes back
    /// to the view's current item. Otherwise layout, report mode and editor mode follow the new
    /// tab: Preview opens the report and Input opens the module editor.
    /// </summary>
    private void OnTabChanging(object e, CurrentChangingEventArgs s)
    {
      if (this.MainTabs.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
      {
        return;
      }
      TabItem tabItem = (TabItem)this.MainTabs.SelectedItem;
      bool? v = this.GetWorkspaceService().ConfirmLeave(true);
      bool flag = this.Workspace.CanClosePage();
      if (v == false || !flag)
      {
        s.Cancel = true;
        this.MainTabs.SelectedItem = this.MainTabs.Items.CurrentItem;
        this.MainTabs.Items.Refresh();
        WpfUtil.FocusSelectedItem(this.MainTabs);
        return;
      }
      this.MainTabs.SelectedItem = tabItem;
      tabItem.Focus();
      if (tabItem == this.OverviewTab)
      {
        this.ShowFullSidebar();
      }
      else
      {
        this.ShowSplitLayout(false);
      }
      bool flag2 = this.Workspace.IsReportOpen();
      this.Workspace.SetReportOpen(tabItem == this.PreviewTab);
      bool flag3 = this.Workspace.IsModuleEditorOpen();
      this.Workspace.SetModuleEditorOpen(tabItem == this.InputTab);
      this.UpdateToolbar();
      // Refreshes only when a mode actually changed. For example, Workspace to Input flips the
      // editor flag and refreshes, while Workspace to Report flips neither flag and does not
      // refresh.
      if ((this.Workspace.IsModuleEditorOpen() != flag3 || this.Workspace.IsReportOpen() != flag2) && this.GetProject() != null)
      {
        this.RefreshStatusBar(false);
        this.GetWorkspaceService().Refresh();
      }
      if (this.Workspace.IsReportOpen() || this.Workspace.IsModuleEditorOpen() || this.IsSidePanelCollapsed())
      {
        this.GetPresenter().EnterFocusMode();
      }
      else
      {
        this.GetPresenter().ExitFocusMode();
      }
    }
    /// <summary>
    /// True when neither the module editor nor the report is open; ShowWorkspaceCommand is enabled
    /// only then.
    /// </summary>
    private bool IsTabViewActive()
    {
      return !this.Workspace.IsModuleEditorOpen() && !this.Workspace.IsReportOpen();
    }
    private void ShowWorkspaceTab()
    {
      if (!this.IsTabViewActive())
      {
        return;
      }
      this.Workspace.SetEditingPage(false);
      this.MainTabs.SelectedItem = this.WorkspaceTab;
      this.EditorView.Activate();
    }
    /// <summary>
    /// Hides the six regular tabs and shows and selects StartTab. The edge and view buttons appear
    /// only when the editing control is a WorkspaceTableControl. ShowTabView reverses the tab
    /// visibility and asks the presenter to restore its layout.
    /// </summary>
    public void ShowWorkspaceView()
    {
      WpfUtil.SetVisibility(false, new UIElement[]
      {
        this.OverviewTab,
        this.WorkspaceTab,
        this.ReportTab,
        this.ChartTab,
        this.InputTab,
        this.PreviewTab
      });
      WpfUtil.SetVisibility(true, new UIElement[]
      {
        this.StartTab
      });
      this.MainTabs.SelectedItem = this.StartTab;
      WpfUtil.SetVisibility(this.Workspace.GetEditingControl() is Morph.Controls.Workspace.WorkspaceTableControl, new UIElement[]
      {
        this.LeftEdge,
        this.RightEdge,
        this.TopEdge,
        this.WorkspaceButton,
        this.TableButton,
        this.ChartButton,
        this.ObjectsToggle,
        this.MapButton,
        this.GraphButton
      });
    }
    public void ShowTabView()
    {
      WpfUtil.SetVisibility(true, new UIElement[]
      {
        this.OverviewTab,
        this.WorkspaceTab,
        this.ReportTab,
        this.ChartTab,
        this.InputTab,
        this.PreviewTab
      });
      WpfUtil.SetVisibility(false, new UIElement[]
      {
        this.StartTab
      });
      this.MainTabs.SelectedItem = this.WorkspaceTab;
      this.GetPresenter().RestoreLayout();
    }
    /// <summary>
    /// The two toggles map to a panel mode: both checked gives FiltersAndObjects, filters only
    /// gives FiltersOnly, objects only gives ObjectsOnly and neither gives None. The filter panel
    /// is refreshed whenever objects become visible.
    /// </summary>
    private void OnDataFilterChecked(object e, RoutedEventArgs s)
    {
      this.Workspace.SetPanelMode(this.ObjectsToggle.IsChecked.Value ? ViewMode.FiltersAndObjects : ViewMode.FiltersOnly);
      if (this.Workspace.GetPanelMode() == ViewMode.FiltersAndObjects)
      {
        this.Workspace.filterBar.GetFilterPanel().Refresh();
      }
    }
    private void OnDataFilterUnchecked(object e, RoutedEventArgs s)
    {
      this.Workspace.SetPanelMode(this.ObjectsToggle.IsChecked.Value ? ViewMode.ObjectsOnly : ViewMode.None);
    }
    private void OnObjectsChecked(object e, RoutedEventArgs s)
    {
      // With a restricted license the objects toggle is reset to unchecked. That fires
      // OnObjectsUnchecked, which also returns early under the same license, so the panel mode is
      // left unchanged.
      if (LicenseService2.GetCurrent().IsRestricted())
      {
        this.ObjectsToggle.IsChecked = new bool?(false);
        ErrorReporter.ShowInfo(this.Localize(StringLookup.Get(-1811337566)), this);
        return;
      }
      this.Workspace.SetPanelMode(this.DataFilterToggle.IsChecked.Value ? ViewMode.FiltersAndObjects : ViewMode.ObjectsOnly);
      this.Workspace.filterBar.GetFilterPanel().Refresh();
    }
    private void OnObjectsUnchecked(object e, RoutedEventArgs s)
    {
      if (LicenseService2.GetCurrent().IsRestricted())
      {
        return;
      }
      this.Workspace.SetPanelMode(this.DataFilterToggle.IsChecked.Value ? ViewMode.FiltersOnly : ViewMode.None);
    }
    /// <summary>
    /// Handlers are detached while the toggles are set so the sync does not feed back into
    /// SetPanelMode or the license check. For example, ObjectsOnly leaves the filter toggle
    /// unchecked and the objects toggle checked.
    /// </summary>
    public void SyncFilterToggles()
    {
      this.DataFilterToggle.Checked -= this.OnDataFilterChecked;
      this.DataFilterToggle.Unchecked -= this.OnDataFilterUnchecked;
      this.ObjectsToggle.Checked -= this.OnObjectsChecked;
      this.ObjectsToggle.Unchecked -= this.OnObjectsUnchecked;
      this.DataFilterToggle.IsChecked = new bool?(HelperUtil.IsOneOf(this.Workspace.GetPanelMode(), new object[]
      {
        ViewMode.FiltersAndObjects,
        ViewMode.FiltersOnly
      }));
      this.ObjectsToggle.IsChecked = new bool?(HelperUtil.IsOneOf(this.Workspace.GetPanelMode(), new object[]
      {
        ViewMode.FiltersAndObjects,
        ViewMode.ObjectsOnly
      }));
      this.DataFilterToggle.Checked += this.OnDataFilterChecked;
      this.DataFilterToggle.Unchecked += this.OnDataFilterUnchecked;
      this.ObjectsToggle.Checked += this.OnObjectsChecked;
      this.ObjectsToggle.Unchecked += this.OnObjectsUnchecked;
    }
    /// <summary>
    /// e selects the warnings view (true) or errors view (false).
    /// </summary>
    private void ShowProblems(bool e)
    {
      ProblemsWindow.Show(this.GetSelectedModule(), e, true, this.GetProject(), AppShell.GetErrorContext(), (string)null);
    }
    private void ShowFind()
    {
      this.GetPresenter().ShowFind(null);
    }
    /// <summary>
    /// Buttons inside MainTabs get the shared tooltip when their command name, or their control
    /// name when there is no command, has tooltip text. For a button inside a CommandButton, the
    /// tooltip is attached to the CommandButton instead.
    /// </summary>
    private void AttachToolTips()
    {
      foreach (Control item in WpfUtil.FindLogicalChildren<ButtonBase>(this.MainTabs))
      {
        RoutedCommand routedCommand = ((ButtonBase)item).Command as RoutedCommand;
        if (routedCommand != null && ToolTipProvider.HasToolTip(routedCommand.Name))
        {
          CommandButton commandButton = WpfUtil.FindParentByType<CommandButton>(item);
          if (commandButton == null)
          {
            item.ToolTip = this.commandToolTip;
            item.ToolTipOpening += this.OnToolTipOpening;
          }
          else
          {
            commandButton.ToolTip = this.commandToolTip;
            commandButton.ToolTipOpening += this.OnToolTipOpening;
          }
        }
        else if (ToolTipProvider.HasToolTip(item.Name))
        {
          item.ToolTip = this.commandToolTip;
          item.ToolTipOpening += this.OnToolTipOpening;
        }
      }
    }
    /// <summary>
    /// The sender is either a CommandButton, read through ButtonCommand, or a plain button, read
    /// through Command. Undo and Redo add text from the history for the entry they would act on. A
    /// sender without a command is looked up by its control name.
    /// </summary>
    private void OnToolTipOpening(object e, ToolTipEventArgs s)
    {
      RoutedCommand routedCommand = null;
      if (e is CommandButton)
      {
        routedCommand = (((CommandButton)e).ButtonCommand as RoutedCommand);
      }
      else
      {
        routedCommand = (((ButtonBase)e).Command as RoutedCommand);
      }
      if (routedCommand != null)
      {
        string s2 = string.Empty;
        if (routedCommand.Name == UndoCommand.Name)
        {
          s2 = HistoryHelper.GetUndoToolTip();
        }
        else if (routedCommand.Name == RedoCommand.Name)
        {
          s2 = HistoryHelper.GetRedoToolTip();
        }
        this.commandToolTip.Content = ToolTipProvider.GetToolTip(routedCommand.Name, s2);
        return;
      }
      this.commandToolTip.Content = ToolTipProvider.GetToolTip(((Control)e).Name, string.Empty);
    }
    /// <summary>
    /// ZoomIn loads and ZoomOut saves the workspace side-bar settings.
    /// </summary>
    public void ZoomIn()
    {
      this.Workspace.LoadSideBarSettings();
    }
    public void ZoomOut()
    {
      this.Workspace.SaveSideBarSettings();
    }
    /// <summary>
    /// Explicit interface implementation that exposes this control's CommandBindings to consumers
    /// of ICommandBindingsSource.
    /// </summary>
    System.Windows.Input.CommandBindingCollection ICommandBindingsSource.CommandBindings
    {
      get
      {
        return base.CommandBindings;
      }
    }
    /// <summary>
    /// Server and space changes both rebuild the server label and tooltip, as connector catalog
    /// changes do in the constructor.
    /// </summary>
    private void OnServerChanged(object e, EventArgs s)
    {
      this.RefreshServerInfo();
    }
    private void OnSpaceChanged(object e, EventArgs s)
    {
      this.RefreshServerInfo();
    }
    /// <summary>
    /// Run through BackgroundRunner by Publish once the project is saved.
    /// </summary>
    private void PublishProject()
    {
      PublishService.Publish(this.GetProject());
    }
    /// <summary>
    /// Reached only through OnNewsChanged, which marshals it onto the UI thread.
    /// </summary>
    private void ShowNews()
    {
      this.NewsPanelView.ShowNewsItem(AppShell.GetNewsFeed());
    }
  }
}
