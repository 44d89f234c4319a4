using System.Windows.Media;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.CSContracts.Localization;
using Morph.Engine;
using Morph.Workflow.ColumnBar;
using Morph.Workflow.ModuleDiagram;
using Morph.Workflow.Workspace;
using System;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using Morph.Workflow.ModuleBar;
using System.IO;
using Morph.Server.Sdk.Model;
using System.Xml.Linq;
using Morph.Util;
using Morph.DataDrivers;
using Morph.DataServices;
using Morph.Actions;
using Views;


namespace Morph.Workflow.WorkArea
{
    // The drop arguments with the dropped files (ControlFactory.cs), which the FileDropEventHandler delegate
    // takes; the namespace Morph holds another FileDropEventArgs (a single file name)
    using FileDropEventArgs = global::FileDropEventArgs;

  /// <summary>
  /// Interaction logic for WorkAreaControl.xaml
  /// </summary>
  internal partial class WorkAreaControl : UserControl
  {
    #region Fields

    /// <summary>
    /// Backing field of TabControl; its setter is the one place that moves the tab control's event
    /// subscriptions from the old instance to the new one.
    /// </summary>
    private GroupTabControl _tabControl;

    /// <summary>
    /// Used twice by ExpandSideBar: as the column's minimum width, and as its width when no width
    /// was saved by an earlier collapse.
    /// </summary>
    private const int SideBarMinWidth = 360;
    /// <summary>
    /// Width of the side bar column when collapsed, leaving room only for the expander control;
    /// CollapseSideBar sets both MinWidth and Width to this value.
    /// </summary>
    private const int SideBarExpandControlWidth = 9;
    /// <summary>
    /// Written by CollapseSideBar and read back by ExpandSideBar. Null means no saved width, so
    /// expansion falls back to SideBarMinWidth; ReadSettings resets it to null when the
    /// configuration says the side bar starts collapsed.
    /// </summary>
    private GridLength? _savedSideBarWidth;

    /// <summary>
    /// SwitchToAnalysisMode collapses the side bar, so the state before that is kept here.
    /// SwitchFromAnalysisMode re-expands the bar when this is true, and SaveSettings writes this
    /// value instead of the current one while analysis mode is on, so the forced collapse is never
    /// persisted.
    /// </summary>
    private bool _wasSideBarExpandedBeforeAnalysisMode;
    /// <summary>
    /// Set from DiagramMode on entering analysis mode; when true, SwitchFromAnalysisMode asks the
    /// app control to switch back to diagram mode.
    /// </summary>
    private bool _wasSwitchedToAnalysisFromDiagram;
    /// <summary>
    /// Analysis object the maximized table was showing before analysis mode reset its view to the
    /// plain table; it is restored on exit only if the table still contains it.
    /// </summary>
    private AnalysisObject _activeObjectBeforeAnalysisMode;

    /// <summary>
    /// Backing field of DiagramMode; the property setter swaps the container content, so assign
    /// through the property, not this field.
    /// </summary>
    private bool _diagramMode;
    /// <summary>
    /// Backing field of ExtensionsMode; as with the diagram flag, the property setter does the
    /// container swap.
    /// </summary>
    private bool _extensionsMode;

    /// <summary>
    /// Backing field of TableFontSize; the setter pushes the value to every table control and to
    /// the side bar editor.
    /// </summary>
    private FontSizeSetting _tableFontSize;

    #endregion

    #region Construction

    /// <summary>
    /// Created at field initialization, before the constructor body runs, because
    /// InitializeExtensions subscribes to its events from the constructor.
    /// </summary>
    public ReportPagesView ReportTabControl { get; private set; } = new ReportPagesView();

    /// <summary>
    /// Builds the XAML tree, then the module diagram, which is given this control, and finally
    /// wires the report view events.
    /// </summary>
    public WorkAreaControl()
    {
      // Must run first: it creates the named XAML elements (grid columns, side bar, selection
      // bars) that every other member here uses.
      InitializeComponent();

      // The diagram is created once and kept; DiagramMode only swaps it into or out of
      // bdrContainer.
      ModuleDiagram = new ModuleDiagramControl(this);
      ModuleDiagram.SelectionChanged += moduleDiagram_SelectionChanged;

      InitializeExtensions();
    }
    #endregion

    #region Private Event Handlers

    /// <summary>
    /// Forwards the new size to Resize so the side bar column and the analysis row are clamped to
    /// the space now available.
    /// </summary>
    private void control_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Resize(e.NewSize.Width, e.NewSize.Height);
    }

    /// <summary>
    /// A selection in the diagram changes which commands apply and what the side bar shows, so both
    /// are refreshed.
    /// </summary>
    private void moduleDiagram_SelectionChanged(object sender, EventArgs e)
    {
      AppControl.UpdateCommands();
      SideBar.UpdateForSelection();
    }

    #endregion

    /// <summary>
    /// Clamps the side bar column width and, when an analysis layout is shown, the analysis row
    /// height so the fixed parts keep their space. Example: width 1200, splitter 2, tab control
    /// minimum 400 and module bar 200 give 1200 - 2 - 400 - 200 - 20 = 578; a side bar column
    /// currently 700 wide is set to 578.
    /// </summary>
    private void Resize(double width, double height)
    {
      // A zero or negative size occurs before layout or when the control is collapsed; clamping
      // against it would force the columns to zero.
      if (width <= 0 || height <= 0)
        return;

      // Math.Max keeps the limit at zero or above when the window is narrower than the fixed
      // columns plus the 20-pixel margin.
      var maxSideBarWidth = Math.Max(0, width - colSplitter.ActualWidth - colTabControl.MinWidth - colModuleBar.ActualWidth - 20);
      colSideBar.MaxWidth = maxSideBarWidth;
      // MaxWidth alone does not shrink an explicit Width already larger than it, so the width is
      // reset to the limit when it exceeds it.
      if (colSideBar.ActualWidth > maxSideBarWidth)
        colSideBar.Width = new GridLength(maxSideBarWidth);

      // With no analysis layout the analysis row is already collapsed to zero, so there is nothing
      // to clamp.
      if (AnalysisMode && AnalysisViewLayoutMode != AnalysisViewLayoutMode.LayoutNone)
      {
        // Example: height 800, selection bar 40 and workspace row minimum 150 give a limit of 610;
        // an analysis row of 700 is set to 610.
        var maxAnalysisHeight = Math.Max(0, height - SelectionBar.ActualHeight - rowWorkspace.MinHeight);
        rowAnalysis.MaxHeight = maxAnalysisHeight;
        if (rowAnalysis.ActualHeight > maxAnalysisHeight)
          rowAnalysis.Height = new GridLength(maxAnalysisHeight);
      }
    }

    #region Public Methods

    /// <summary>
    /// Draws or hides the line under the splitter and gives the side bar expander a matching
    /// 1-pixel bottom border, so both stay in step with the side bar content.
    /// </summary>
    public void ShowLineUnderSplitter(bool isVisible)
    {
      splitter.SetSecondaryRectangleVisible(isVisible);
      ctlExpandSideBar.BorderThickness = new Thickness(0, 0, 0, isVisible ? 1 : 0);
    }

    /// <summary>
    /// Modifies top selection bar buttons to suit the current mode and selected object
    /// </summary>
    /// <param name="tblCtl"></param>
    public void UpdateSelectionBar(WorkspaceTableControl tblCtl = null)
    {
      // Callers may pass the table control explicitly, for example while it is not yet the
      // selected one; otherwise the selected control is used.
      if (tblCtl == null)
        tblCtl = SelectedTableControl;

      if (tblCtl != null)
      {
        // An active cell means cell-level editing: the cell bar is shown with that cell and its
        // column format, and the column bar is hidden and cleared.
        if (tblCtl.ActiveCell != null)
        {
          WpfUtil.SetVisibility(true, CellBar);
          WpfUtil.SetVisibility(false, ColumnBar);

          CellBar.SetCell(tblCtl.ActiveCell, tblCtl.ActiveColumnFormat);
          ColumnBar.Update(null);
          return;
        }

        // A table without an active cell shows the column bar bound to that table, while the cell
        // bar is hidden and cleared.
        WpfUtil.SetVisibility(false, CellBar);
        WpfUtil.SetVisibility(true, ColumnBar);

        CellBar.SetCell(null, ColumnFormat.None);
        ColumnBar.Update(tblCtl);
        return;
      }

      // With no table control at all both bars are cleared, and the empty column bar stays visible
      // rather than the cell bar.
      CellBar.SetCell(null, ColumnFormat.None);
      ColumnBar.Update(null);
      WpfUtil.SetVisibility(false, CellBar);
      WpfUtil.SetVisibility(true, ColumnBar);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The Application Control
    /// </summary>
    public WorkflowAppControl AppControl { get; set; }

    /// <summary>
    /// The Workflow Project
    /// </summary>
    public Project Project => AppControl?.Project;

    /// <summary>
    /// The currently selected Module in the ModuleBar
    /// </summary>
    public Module Module => Project?.SelectedModule;

    /// <summary>
    /// The TabControl in the Workspace contianing the workspaces for all the Tables in the Project
    /// </summary>
    public GroupTabControl TabControl
    {
      // Returns the backing field as is; null until a tab control has been assigned.
      get { return (this._tabControl); }

      set
      {
        // Unsubscribing the old instance first keeps it from calling back into this control after
        // it has been replaced.
        if (this._tabControl != null)
          UnsubscribeTabControlEvents(this._tabControl);

        this._tabControl = value;

        // In diagram mode the container holds the diagram; leaving diagram mode puts TabControl
        // back, so the new instance only waits here. A null value empties the container outside
        // diagram mode.
        if (!DiagramMode)
          bdrContainer.Child = this._tabControl;

        if (this._tabControl != null)
          SubscribeTabControlEvents(this._tabControl);
      }
    }

    /// <summary>
    /// Routes the tab control's selection events to this control; it must be balanced by
    /// UnsubscribeTabControlEvents with the same instance, which the TabControl setter does.
    /// </summary>
    public void SubscribeTabControlEvents(GroupTabControl tabControl)
    {
      tabControl.SelectionChanging += tabControl_SelectionChanging;
      tabControl.SelectionChanged += tabControl_SelectionChanged;
    }

    /// <summary>
    /// Removes exactly the two handlers added by SubscribeTabControlEvents.
    /// </summary>
    public void UnsubscribeTabControlEvents(GroupTabControl tabControl)
    {
      tabControl.SelectionChanging -= tabControl_SelectionChanging;
      tabControl.SelectionChanged -= tabControl_SelectionChanged;
    }

    /// <summary>
    /// Attaches this control to the workspace inside a tab item: selection changes, the four stages
    /// of table renaming and file drops. Each call must be matched by UnsubscribeTabItemEvents for
    /// the same item, or the handlers run twice.
    /// </summary>
    public void SubscribeTabItemEvents(GroupTabItem tabItem)
    {
      var ws = tabItem.GetWorkspace();
      ws.SelectionChanging += workspace_SelectionChanging;
      ws.SelectionChanged += workspace_SelectionChanged;
      ws.TableStartRenaming += workspace_TableStartRenaming;
      ws.TableRenaming += workspace_TableRenaming;
      ws.TableRenamed += workspace_TableRenamed;
      ws.TableRenamingCanceled += workspace_TableRenamingCanceled;
      ws.FileDrop += workspace_FileDrop;
    }

    /// <summary>
    /// Mirror of SubscribeTabItemEvents; removes the same seven handlers from the item's workspace.
    /// </summary>
    public void UnsubscribeTabItemEvents(GroupTabItem tabItem)
    {
      var ws = tabItem.GetWorkspace();
      ws.SelectionChanging -= workspace_SelectionChanging;
      ws.SelectionChanged -= workspace_SelectionChanged;
      ws.TableStartRenaming -= workspace_TableStartRenaming;
      ws.TableRenaming -= workspace_TableRenaming;
      ws.TableRenamed -= workspace_TableRenamed;
      ws.TableRenamingCanceled -= workspace_TableRenamingCanceled;
      ws.FileDrop -= workspace_FileDrop;
    }

    /// <summary>
    /// Tab switches go through the same side bar check as every other selection change, which can
    /// cancel the switch.
    /// </summary>
    private void tabControl_SelectionChanging(object sender, CancelObjectEventArgs e)
    {
      HandleSelectionChanging(e);
    }

    /// <summary>
    /// After a tab switch, charts in a workspace shown for the first time are refreshed once,
    /// tracked by IsInitiallyShown. The SelectionChanged event is raised only when a tab is
    /// selected, while action properties and the selection bar are refreshed even when no tab is.
    /// </summary>
    private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (TabControl.GetSelectedItem() != null)
      {
        if (!SelectedWorkspace.IsInitiallyShown)
        {
          // ToList copies the matching controls before refreshing, so the enumeration is complete
          // before any refresh runs.
          SelectedWorkspace.WorkspaceTableControls.Where(b => b.ViewControl is ChartViewControl).ToList().ForEach(b => b.Refresh());
          SelectedWorkspace.IsInitiallyShown = true;
        }
        OnSelectionChanged();
      }

      AppControl.ToolWindowManager.UpdateActionProperties();

      UpdateSelectionBar();
    }

    /// <summary>
    /// Selection inside a workspace is vetted by the same side bar check as tab switches.
    /// </summary>
    private void workspace_SelectionChanging(object sender, CancelObjectEventArgs e)
    {
      HandleSelectionChanging(e);
    }

    /// <summary>
    /// Updates the cell/column bar, the analysis panel and the action properties for the new
    /// selection, then raises SelectionChanged for listeners outside this control.
    /// </summary>
    private void workspace_SelectionChanged(object sender, EventArgs e)
    {
      UpdateSelectionBar();
      UpdateAnalysisView();
      AppControl.ToolWindowManager.UpdateActionProperties();
      OnSelectionChanged();
    }

    /// <summary>
    /// Starting an inline rename changes which commands are allowed, so the command states are
    /// re-evaluated.
    /// </summary>
    private void workspace_TableStartRenaming(object sender, EventArgs e)
    {
      AppControl.UpdateCommands();
    }
    
    /// <summary>
    /// The rename is vetoed when HandleTableRenaming returns false: a null table or a failed
    /// rename. A blank new name returns true, so the edit is accepted without any rename.
    /// </summary>
    private void workspace_TableRenaming(object sender, ValueChangingEventArgs e)
    {
      e.Cancel = !HandleTableRenaming(e.Object as Table, e.GetNewValue());
    }

    /// <summary>
    /// Command states are refreshed at each end of an inline rename, whether it finished or was
    /// canceled.
    /// </summary>
    private void workspace_TableRenamed(object sender, EventArgs e)
    {
      AppControl.UpdateCommands();
    }

    private void workspace_TableRenamingCanceled(object sender, EventArgs e)
    {
      AppControl.UpdateCommands();
    }

    /// <summary>
    /// Files dropped on any workspace are re-raised through this control's FileDrop event, so
    /// listeners subscribe once here instead of on each workspace.
    /// </summary>
    private void workspace_FileDrop(object sender, FileDropEventArgs e)
    {
      OnFileDrop(e);
    }

    /// <summary>
    /// Listen to changes in SideBar
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void sideBar_ContentChanged(object sender, EventArgs e)
    {
      // The side bar reports whether its current content draws a bottom line, and the splitter
      // line and expander border follow that.
      ShowLineUnderSplitter(SideBar.HasBottomLine());
    }

    private void sideBar_StatusChanged(object sender, EventArgs e)
    {
      // Side bar status changes are shown by the app control; false is passed to ShowStatus here,
      // as in the other status refreshes that are not edits.
      AppControl.ShowStatus(false);
    }

    /// <summary>
    /// The extender takes over the whole content area: the side bar is removed from its grid, the
    /// main content is removed, and the side bar is added in its place. A WPF element can have only
    /// one parent, so it must be removed from the grid before being added to the panel.
    /// </summary>
    private void sideBar_ExtenderShown(object sender, EventArgs e)
    {
      gridSideBar.Children.Remove(SideBar);
      pnlContent.Children.Remove(gridContent);
      pnlContent.Children.Add(SideBar);

      OnSideBarExtenderShown();
    }

    /// <summary>
    /// Reverses the extender layout: the side bar leaves the content panel, the main content
    /// returns, and the side bar goes back into cell (0,0) of its own grid.
    /// </summary>
    private void sideBar_ExtenderHidden(object sender, EventArgs e)
    {
      pnlContent.Children.Remove(SideBar);
      pnlContent.Children.Add(gridContent);
      WpfUtil.AddToGrid(SideBar, gridSideBar, 0, 0, 1, 1);

      OnSideBarExtenderHidden();
    }

    /// <summary>
    /// UpdateLayout first so the module bar column reports its new ActualWidth, then Resize
    /// recomputes the side bar limit from it.
    /// </summary>
    private void moduleBar_Expanded(object sender, EventArgs e)
    {
      UpdateLayout();
      Resize(ActualWidth, ActualHeight);
    }

    /// <summary>
    /// Same reason as on expand: a collapsed module bar frees width, and the side bar limit must be
    /// recomputed from the updated layout.
    /// </summary>
    private void moduleBar_Collapsed(object sender, EventArgs e)
    {
      UpdateLayout();
      Resize(ActualWidth, ActualHeight);
    }

    #region Commands

    #region Add Action

    /// <summary>
    /// Indicates whether an Action can be added at the moment
    /// </summary>
    public bool CanAddAction
    {
      // An action needs a target: a selected workspace with a group, and in analysis mode a
      // maximized table. Extensions and diagram modes show no table actions, so adding is refused
      // there.
      get
      {
        if (SelectedWorkspace == null || SelectedWorkspace.Group == null)
          return false;
        if (AnalysisMode && MaximizedTableControl == null)
          return false;
        if (ExtensionsMode || DiagramMode)
          return false;
        return true;
      }
    }

    /// <summary>
    /// Adds an Action to the Workflow in a SideBar
    /// </summary>
    /// <param name="flashIfAlreadyShown">Indicates whether to flash the SideBar extender if the Add Action grid is already shown in the SideBar.</param>
    public void AddAction(bool flashIfAlreadyShown = true, string categoryName = "", string tag = "")
    {
      // Silently does nothing when CanAddAction is false, so callers can invoke it from any mode.
      if (!CanAddAction)
        return;

      // The home screen covers the work area; DoEvents lets the dispatcher process the hide before
      // the side bar is populated.
      if (AppControl.IsHomeScreenShown)
      {
        AppControl.HideHomeScreen(true);
        DispatcherUtils.DoEvents();
      }

      // Side bar updates are suspended while the active action is deselected, so the deselection
      // does not redraw the side bar just before it is replaced by the add-action panel.
      SideBar.SetUpdateSuspended(true);
      IsActiveActionSelected = false;
      SideBar.SetUpdateSuspended(false);
      SideBar.ShowAddActionPanel(flashIfAlreadyShown, categoryName, tag);
      // Expanding the side bar last makes sure the panel just prepared is visible even if the side
      // bar was collapsed.
      IsSideBarExpanded = true;
    }
    #endregion

    /// <summary>
    /// Walks every workspace, table control and action button and refreshes each button's overlay
    /// image and note indicator; the cost grows with the total number of actions in the module.
    /// </summary>
    public void UpdateActionOverlays()
    {
      foreach (var workspace in TabControl.GetWorkspaces())
        foreach (var tableCtl in workspace.WorkspaceTableControls)
          foreach (var actionButton in tableCtl.ActionButtons)
          {
            WindowHelper.UpdateOverlayImage(actionButton);
            WindowHelper.UpdateNoteIndicator(actionButton);
          }
    }
    
    /// <summary>
    /// Clears suggestions on every table control in all workspaces, not only the selected one.
    /// </summary>
    public void ClearSuggestions()
    {
      foreach (var workspace in TabControl.GetWorkspaces())
        foreach (var tableCtl in workspace.WorkspaceTableControls)
          tableCtl.ClearSuggestions();
    }

    /// <summary>
    /// Only the selected table control recomputes suggestions; nothing happens when no table is
    /// selected.
    /// </summary>
    public void UpdateSuggestions()
    {
      SelectedTableControl?.UpdateSuggestions();
    }
    

    /// <summary>
    /// Updates every piece of UI that shows the calculated action. It is async void: the caller
    /// continues at the first await, and the steps after it run later on the dispatcher.
    /// checkPropertyChanges decides whether the side bar action editor is refreshed, and
    /// refreshActionContainer is passed on to that refresh.
    /// </summary>
    public async void UpdateActionAfterCalculation(ActionBase action, bool checkPropertyChanges, bool refreshActionContainer)
    {
      var tblCtl = FindTableControlByTable(action.Table);
      if (tblCtl != null)
      {
        // The button exists only if the action's table has a control; without one, the button,
        // popup and tool-tip steps are skipped, but the side bar, report and analysis steps still
        // run.
        var actionButton = tblCtl.FindActionButton(action);
        if (actionButton != null)
        {
          WindowHelper.UpdateOverlayImage(actionButton);
          // A disabled action keeps its current image; only enabled actions get the image for
          // their new state.
          if (ActionRegistry.IsActionEnabled(action))
            actionButton.Image = ActionRegistry.GetActionImage(action);
          // If the calculated action is the active one, its output is what the table shows, so the
          // table is refreshed, and for the selected table also the properties, warnings,
          // selection bar and commands. Otherwise, if the active action has side effects and the
          // calculated action is directly before it, the table is refreshed too, since the active
          // action's view depends on that input.
          if (action == tblCtl.ActiveAction)
          {
            tblCtl.Refresh();
            if (tblCtl == SelectedTableControl)
            {
              AppControl.ToolWindowManager.UpdateActionProperties();
              AppControl.ToolWindowManager.UpdateActionWarnings();
              UpdateSelectionBar(tblCtl);
              tblCtl.UpdateCommands();
            }
          }
          else if (tblCtl.ActiveAction.CausesSideEffects && TableActions.IsImmediatelyBefore(action, tblCtl.ActiveAction))
          {
            tblCtl.Refresh();
            if (tblCtl == SelectedTableControl)
            {
              AppControl.ToolWindowManager.UpdateActionWarnings();
              UpdateSelectionBar(tblCtl);
            }
          }
          
          // The shared action-details popup refreshes only when it is open and bound to this very
          // action.
          var actionDetails = SelectableImageTile.GetSharedPopup();
          if (actionDetails != null && actionDetails.IsOpen && actionDetails.Action == action)
            actionDetails.RefreshDisplay();
        }

        // In diagram mode the shared table tool tip is hidden when it is open for this table and
        // the calculated action is the table's last one.
        if (DiagramMode)
        {
          if (action == action.Table.LastAction)
          {
            var tableControl = ModuleDiagram.FindTableControl(action.Table);
            if (tableControl != null && TableControl.TableToolTip != null && TableControl.TableToolTip.IsOpen && TableControl.TableToolTip.Table == action.Table)
              TableControl.TableToolTip.HideTableToolTip();
          }
        }
        else
        {
          // Outside diagram mode the connector tool-tip host is closed instead when it shows this
          // table, so no stale values stay on screen.
          if (ConnectorSelectorBase.GetActiveHost() != null && ConnectorSelectorBase.GetActiveHost().IsOpen && ConnectorSelectorBase.GetActiveHost().Table == action.Table)
            ConnectorSelectorBase.GetActiveHost().HideTableToolTip();
        }

        // Chart and cross-table views are redrawn from the new data; the side bar properties panel
        // is refreshed only if it edits the analysis object this table is showing.
        if (tblCtl.ViewMode == TableViewMode.Chart)
        {
          await tblCtl.ChartView.Update();
          if (SideBar.IsChartPropertiesShown() && SideBar.GetChartProperties().AnalysisChart == tblCtl.Table.ActiveAnalysisObject)
            SideBar.RefreshPanel();
        }
        else if (tblCtl.ViewMode == TableViewMode.CrossTable)
        {
          await tblCtl.CrossTableView.Update();
          if (SideBar.IsCrossTablePropertiesShown() && SideBar.GetCrossTableProperties().AnalysisCrossTable == tblCtl.Table.ActiveAnalysisObject)
            SideBar.RefreshPanel();
        }
      }

      // When asked to check properties, the action editor is refreshed for the action itself, and
      // also when the edited action has side effects and directly follows the calculated one.
      if (SideBar.IsActionEditorShown() && checkPropertyChanges)
      {
        if (SideBar.GetActionContainer().Action == action)
          SideBar.GetActionContainer().Refresh(refreshActionContainer);
        if (SideBar.GetActionContainer().Action.CausesSideEffects && TableActions.IsImmediatelyBefore(action, SideBar.GetActionContainer().Action))
          SideBar.GetActionContainer().Refresh(refreshActionContainer);
      }

      // The report view only needs the table's final output, so it is refreshed when the
      // calculated action is the table's last.
      if (ExtensionsMode && action == action.Table.LastAction)
        ReportTabControl.RefreshTableAnalysis(action.Table, null);
      
      // Update analysis panel if action is current active action
      if (ActiveAction == action)
        UpdateAnalysisView();
    }

    /// <summary>
    /// Connectors are not created in analysis mode, where only the maximized table is shown; the
    /// workspaces rebuild theirs when this is called outside it.
    /// </summary>
    public void CreateConnectors()
    {
      if (!AnalysisMode)
      {
        foreach (var clip in TabControl.GetWorkspaces())
          clip.CreateConnectors();
      }
    }

    /// <summary>
    /// Refreshes every table control of every workspace; most model mutators here call this after
    /// changing actions.
    /// </summary>
    public void RefreshTableControls()
    {
      foreach (var workspace in TabControl.GetWorkspaces())
        foreach (var tableCtl in workspace.WorkspaceTableControls)
          tableCtl.Refresh();
    }
    
    /// <summary>
    /// The report view is rebuilt only while it is the visible content.
    /// </summary>
    public void RefreshExtensions()
    {
      if (ExtensionsMode)
        ReportTabControl.RefreshView();
    }

    /// <summary>
    /// Hides the expand button in the title bar of every table control.
    /// </summary>
    public void HideTipButtons()
    {
      foreach (var workspace in TabControl.GetWorkspaces())
        foreach (var tableCtl in workspace.WorkspaceTableControls)
          tableCtl.titleBar.HideExpandButton();
    }

    /// <summary>
    /// Collects the affected controls in a set first, so a control using several of the given
    /// columns is refreshed once. Example: columns A and B, with one table using both and another
    /// using only B, gives two refreshes, not three.
    /// </summary>
    public void UpdateTableControlsThatUseMetaColumns(IEnumerable<MetaColumn> metaColumns)
    {
      var tblcntlsToRefresh = new HashSet<WorkspaceTableControl>();
      foreach (var ws in TabControl.GetWorkspaces())
        foreach (var tblCtl in ws.WorkspaceTableControls)
          foreach (var mc in metaColumns)
          {
            if (tblCtl.UsesMetaColumn(mc))
              tblcntlsToRefresh.Add(tblCtl);
          }

      foreach (var tblCtl in tblcntlsToRefresh)
        tblCtl.Refresh();

      // In analysis mode the filter panel also shows column values, so it is told about the format
      // change.
      if (AnalysisMode)
        AnalysisPanel.GetFiltersPanel().HandleColumnFormatChanged(metaColumns);
    }

    /// <summary>
    /// A format change refreshes the tables showing the columns, then all tool windows, which may
    /// display the same metadata.
    /// </summary>
    public void HandleColumnFormatChanged(IEnumerable<MetaColumn> metaColumns)
    {
      UpdateTableControlsThatUseMetaColumns(metaColumns);

      AppControl.ToolWindowManager.RefreshToolWindows();
    }

    /// <summary>
    /// Column widths are shared per meta column, so the tab control resizes every matching column,
    /// and the metadata tool window gets the new width.
    /// </summary>
    public void HandleTableColumnResized(MetaColumn metaColumn)
    {
      TabControl.ResizeColumnsForMetaColumn(metaColumn);

      AppControl.ToolWindowManager.UpdateColumnMetadata(metaColumn);
    }

    /// <summary>
    /// Each workspace refreshes its own controls whose data is invalid.
    /// </summary>
    public void RefreshTableControlsWithInvalidData()
    {
      foreach (var ws in TabControl.GetWorkspaces())
        ws.RefreshTableControlsWithInvalidData();
    }

    /// <summary>
    /// Only an enabled action with valid output has anything to invalidate; null returns false.
    /// </summary>
    public bool CanInvalidateAction(ActionBase action)
    {
      return action != null && !action.IsDisabled && action.IsOutputValid;
    }

    /// <summary>
    /// Marks the action and its dependents as needing calculation, then refreshes overlays, status,
    /// the analysis view and the report view. With clearSandboxes the variant including the input
    /// is used; otherwise only the dependents are invalidated. Null is ignored.
    /// </summary>
    public void InvalidateAction(ActionBase action, bool clearSandboxes = false)
    {
      if (action == null)
        return;

      if (clearSandboxes)
        ModelServices.InvalidateDependentActionsIncludingInput(action.Module, action);
      else
        ModelServices.InvalidateDependentActions(action.Module, action);
      RefreshTableControls();

      UpdateActionOverlays();
      AppControl.ShowUncalculatedActionStatus(true);
      AppControl.ShowErrorsAndWarningsStatus(true);

      UpdateAnalysisView();

      if (ExtensionsMode)
        ReportTabControl.RefreshView();
    }

    /// <summary>
    /// Invalidates including the input, then recalculates the whole module at once when the
    /// selected module has AutoRun; otherwise the action stays uncalculated until run.
    /// </summary>
    public void InvalidateActionAndAutoRun(ActionBase action)
    {
      InvalidateAction(action, true);
      if (Module.AutoRun)
        RunController.RunOnMainWindowThread();
    }


    /// <summary>
    /// Cancels pending tab-name edits in both the workflow tabs and the report tabs.
    /// </summary>
    public void CancelEditingTabName()
    {
      TabControl.CancelEditingTabName();
      ReportTabControl.CancelEditingTabName();
    }

    public void CancelEditingTitle()
    {
      SelectedWorkspace?.CancelEditingTitle();
    }

    public bool AcceptEditingTitle()
    {
      // Returns true when there is no workspace, so callers treat 'nothing to accept' as success.
      return SelectedWorkspace == null || SelectedWorkspace.AcceptEditingTitle();
    }

    /// <summary>
    /// Navigation to a connector's target is handled by the selected workspace, which must exist.
    /// </summary>
    public void Navigate(ConnectorSelectorBase connector)
    {
      SelectedWorkspace.Navigate(connector);
    }

    /// <summary>
    /// Switches a chart or cross-table view back to the plain table (SetView(null)) before
    /// scrolling, since the action button row only shows in table view.
    /// </summary>
    private void ScrollToActiveAction()
    {
      if (SelectedTableControl != null && SelectedTableControl.ActiveActionButton != null)
      {
        if (SelectedTableControl.ViewMode != TableViewMode.Table)
          SelectedTableControl.SetView(null);
        SelectedTableControl.BringIntoView();
      }
    }

    /// <summary>
    /// Brings the action into view and selects it, leaving diagram, extensions or analysis mode as
    /// needed. Returns false for null, for an action outside the project, when the side bar refuses
    /// the selection change, or on any exception, which is reported rather than rethrown.
    /// </summary>
    public bool NavigateToAction(ActionBase action)
    {
      if (action == null)
        return false;

      try
      {
        if (!MorphUtil.ActionBelongsToModel(action, Project))
        {
          // StringUtil.AppendIfNotEndsWith ends the message with the dot constant unless it
          // already ends with one.
          MessageDialogs.ShowError(StringUtil.AppendIfNotEndsWith(MessageBoxTitle.ActionNotPresent + action.LongDisplayName, Constants.Dot, false), this);
          return false;
        }

        // Diagram mode is left before the module is selected, so the selection lands on the tab
        // control rather than the diagram.
        if (DiagramMode)
          AppControl.SwitchFromDiagramMode();

        ModuleBar.SelectModule(action.Module);

        if (ExtensionsMode)
          AppControl.SwitchFromExtensionsMode();

        // Analysis mode is left only when the action is in a different table; an action of the
        // maximized table can be shown without leaving.
        if (AnalysisMode && SelectedTable != action.Table)
          SwitchFromAnalysisMode();

        // An action already active and selected needs no selection change: the view scrolls to it
        // and the editor opens.
        if (ActiveAction == action && IsActiveActionSelected)
        {
          ScrollToActiveAction();
          SideBar.ShowActionEditor();
          return true;
        }

        // Only an explicit false from the side bar stops navigation; null and true both let it
        // continue.
        var result = SideBar.CanChangeSelection(true);
        if (result != null && !result.Value)
          return false;

        // Selecting the table control also selects its workspace, through the SelectedTableControl
        // setter.
        SelectedTableControl = FindTableControlByTable(action.Table);
        SetActiveAction(action, true);
        ScrollToActiveAction();

        return true;
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.GoToAction);
        return false;
      }
    }

    /// <summary>
    /// Leaves extensions and diagram mode unconditionally, selects the module and table, then shows
    /// aObj in it (null shows the plain table). Returns false when no control exists for the table,
    /// for a null table, or after a handled exception.
    /// </summary>
    public bool NavigateToTable(Table table, AnalysisObject aObj = null)
    {
      if (table == null)
        return false;

      try
      {
        AppControl.SwitchFromExtensionsMode();
        AppControl.SwitchFromDiagramMode();
        ModuleBar.SelectModule(table.Module);
        SelectedTableControl = FindTableControlByTable(table);
        if (SelectedTableControl != null)
        {
          SelectedTableControl.SetView(aObj);
          return true;
        }
        
        return false;
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.GoToAction);
        return false;
      }
    }

    #region Run Actions

    /// <summary>
    /// Indicates whether Model can be run in its entirety (not for a single action)
    /// </summary>
    public bool CanRun => Module != null && !Module.AllActionsCalculated;
    
    /// <summary>
    /// Indicates whether the active action can be run
    /// </summary>
    public bool CanRunAction => ActiveAction != null && !ActiveAction.IsDisabled;
    
    /// <summary>
    /// Indicates whether Model can be reloaded and re-run
    /// </summary>
    public bool CanReloadRun => Project != null && Project.HasTables;
    
    /// <summary>
    /// Runs the Model up to the currently selected action
    /// </summary>
    public void RunUpToActiveAction()
    {
       // Delegates to RunUpToAction, which ignores a null active action.
       RunUpToAction(ActiveAction);
    }
    
    /// <summary>
    /// Runs the Model up to the specified Action
    /// </summary>
    /// <param name="action"></param>
    public void RunUpToAction(ActionBase action)
    {
      // Null or disabled actions are ignored.
      if (action == null || action.IsDisabled)
        return;

      Loggers.Ui.Debug(Constants.LogStartRunUpToAction, action.DisplayNameAndLocation, action.Module.DisplayName);
      // An action whose output is still valid would not be recalculated, so it is invalidated
      // first; this forces the run to recompute it.
      if (action.IsOutputValid)
        InvalidateAction(action);

      // Started asynchronously; the method returns before the run finishes.
      RunController.RunSingleActionAsync(action);
    }

    #endregion

    #region Table Commands

    /// <summary>
    /// Indicates whether find actions command is available
    /// </summary>
    public bool CanFindActions => Module != null && Module.Actions.Count > 0 && !SideBar.IsSidebarOpen() && !ExtensionsMode && !DiagramMode;

    /// <summary>
    /// Needs a selected table whose control reports it can fit columns.
    /// </summary>
    public bool CanFitColumns => SelectedTableControl != null && SelectedTableControl.CanFitColumns;

    /// <summary>
    /// With no selected table the lifted comparison null &gt; 0 is false, so the property is false
    /// without a null check.
    /// </summary>
    public bool CanGoToRow => SelectedTableControl?.TableView.DataGrid.GetRowCount() > 0;

    /// <summary>
    /// Shows GoToRow dialog
    /// </summary>
    public void GoToRow()
    {
      // The dialog is shown only when the grid has at least one row.
      if (!CanGoToRow)
        return;

      // If the active action is not calculated, the grid shows the last calculated result, and the
      // dialog is told so with a localized note; otherwise the note is empty.
      var message = (ActiveAction != null && !ActiveAction.IsOutputValid) ? Localizer.Localize(Constants.MessageShowingLastCalculatedAction) : string.Empty;
      GoToRowDialog.ShowDialog(SelectedTableControl.TableView.DataGrid, message, Window.GetWindow(this));
    }

    /// <summary>
    /// Indicates whether search dataset command is available
    /// </summary>
    public bool CanSearchDataset => SelectedTableControl?.TableView.DataGrid.GetRowCount() > 0;

    /// <summary>
    /// Shows the text search for the selected table
    /// </summary>
    public void SearchDataset()
    {
      // Same rule as GoToRow: at least one row in the selected table's grid.
      if (!CanSearchDataset)
        return;

      // The text search is a tool window bound to the selected table control.
      AppControl.ToolWindowManager.ShowTextSearch(SelectedTableControl);
    }
    #endregion

    #endregion
    
    #region Search Methods

    /// <summary>
    /// Finds a TableControl in the Workspace by its underlying Table
    /// </summary>
    /// <param name="tbl">The Table to search by</param>
    /// <returns></returns>
    public WorkspaceTableControl FindTableControlByTable(Table tbl)
    {
      // Returns the first workspace's control for the table, or null. SingleOrDefault throws if
      // one workspace holds two controls for the same table, so one control per table per
      // workspace is assumed.
      WorkspaceTableControl tblCtlFound = null;
      foreach (var workspace in TabControl.GetWorkspaces())
      {
        tblCtlFound = workspace.WorkspaceTableControls.SingleOrDefault(b => b.Table == tbl);
        if (tblCtlFound != null)
          break;
      }

      return tblCtlFound;
    }

    /// <summary>
    /// Gets the Workspace in which a Table is located
    /// </summary>
    /// <param name="tbl"></param>
    /// <returns></returns>
    public WorkspaceControl FindWorkspaceByTable(Table tbl)
    {
      // Returns the first workspace holding a control for the table, or null; unlike
      // FindTableControlByTable, duplicates do not throw here.
      var table = tbl;
      WorkspaceControl found = null;
      foreach (var aWorkspace in TabControl.GetWorkspaces())
      {
        if (aWorkspace.WorkspaceTableControls.Any(b => b.Table == table))
        {
          found = aWorkspace;
          break;
        }
      }

      return found;
    }

    /// <summary>
    /// Finds a Workspace from a specified Group
    /// </summary>
    /// <param name="group"></param>
    /// <returns></returns>
    public WorkspaceControl FindWorkspaceByGroup(Group group)
    {
      // SingleOrDefault: null when no workspace shows the group, and an exception when two do.
      var grp = group;
      return TabControl.GetWorkspaces().SingleOrDefault(b => b.Group == grp);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets and set the selected TabItem in the TabControl
    /// </summary>
    public GroupTabItem SelectedTabItem
    {
      // Reads and writes through the tab control, so the usual tab selection events fire on set.
      get { return (TabControl.GetSelectedItem()); }
      set { TabControl.SelectItem(value); }
    }

    /// <summary>
    /// The selected Workspace
    /// </summary>
    public WorkspaceControl SelectedWorkspace
    {
      get
      {
        // Null when no tab control has been assigned yet or no tab is selected.
        if (TabControl == null || TabControl.GetSelectedItem() == null)
          return null;
        return TabControl.GetSelectedItem().GetWorkspace();
      }

      set
      {
        // Selects the tab whose group matches the given workspace's group; value must not be null.
        // If no tab matches, null is passed to SelectItem.
        SelectedTabItem = TabControl.GetItems().SingleOrDefault(b => b.GetGroup() == value.Group);
      }
    }

    /// <summary>
    /// Gets and sets the selected Table in the selected Workspace
    /// </summary>
    public Table SelectedTable
    {
      get { return (SelectedTableControl?.Table); }
      // Setting null clears the selection; a table without a control also ends up clearing it,
      // since the lookup returns null.
      set { SelectedTableControl = value != null ? FindTableControlByTable(value) : null; }
    }

    /// <summary>
    /// Gets and sets the selected Table in the selected Workspace
    /// </summary>
    public WorkspaceTableControl SelectedTableControl
    {
      // Delegates to the selected workspace, so it is null whenever no workspace is selected.
      get { return (SelectedWorkspace == null ? null : SelectedWorkspace.SelectedTableControl); }

      set
      {
        // The control's own workspace is selected first, so the next step sets the selection in
        // the workspace that actually contains the control.
        if (value != null)
          SelectedWorkspace = value.Workspace;
        // For null, the selection is cleared in whatever workspace is current.
        if (SelectedWorkspace != null)
          SelectedWorkspace.SelectedTableControl = value;
      }
    }

    /// <summary>
    /// Gets selected cell
    /// </summary>
    public Cell ActiveCell => SelectedTableControl?.ActiveCell;

    /// <summary>
    /// gets the Column Name of the active column
    /// </summary>
    public string ActiveColumnName
    {
      // Empty string, not null, when no table is selected.
      get { return SelectedTableControl == null ? string.Empty : SelectedTableControl.ActiveColumnName; }
    }

    public ColumnFormat ActiveColumnFormat
    {
      // ColumnFormat.None when no table is selected.
      get { return SelectedTableControl?.ActiveColumnFormat ?? ColumnFormat.None; }
    }

    /// <summary>
    /// Gets and sets the currently selected Group in the model selection bar
    /// </summary>
    public Group SelectedGroup
    {
      // Group selection is delegated to the tab control, which switches tabs accordingly.
      get { return (TabControl.GetSelectedGroup()); }
      set { TabControl.SelectGroup(value); }
    }

    /// <summary>
    /// Indicates whether the selected Group can be changed to the next one
    /// </summary>
    public bool CanSelectNextGroup => !SideBar.IsSidebarOpen() && !AnalysisMode && !ExtensionsMode;

    /// <summary>
    /// Selects the next Group in the selected Model
    /// </summary>
    public void SelectNextGroup()
    {
      // In diagram mode the diagram moves to the next group; otherwise TryAddGroup is called on
      // the tab control.
      if (!CanSelectNextGroup)
        return;

      if (DiagramMode)
        ModuleDiagram.SelectNextGroup();
      else
        TabControl.TryAddGroup();
    }

    /// <summary>
    /// Indicates whether the selected Group can be changed to the previous one
    /// </summary>
    public bool CanSelectPreviousGroup => !SideBar.IsSidebarOpen() && !AnalysisMode && !ExtensionsMode;

    /// <summary>
    /// Selects the previous Group in the selected Model
    /// </summary>
    public void SelectPreviousGroup()
    {
      // Mirror of SelectNextGroup: the diagram moves back, or TryInsertGroup is called on the tab
      // control.
      if (!CanSelectPreviousGroup)
        return;

      if (DiagramMode)
        ModuleDiagram.SelectPreviousGroup();
      else
        TabControl.TryInsertGroup();
    }

    /// <summary>
    /// Indicates whether the next available Table can be selected
    /// </summary>
    public bool CanSelectNextTableControl => !SideBar.IsSidebarOpen() && !AnalysisMode && !ExtensionsMode;

    /// <summary>
    /// Selects the next available Table in the selected Workspace
    /// </summary>
    public void SelectNextTableControl()
    {
      // Dispatches to the diagram or the selected workspace; this method does not check
      // CanSelectNextTableControl itself.
      if (DiagramMode)
        ModuleDiagram.SelectNextTable();
      else
        SelectedWorkspace?.SelectNextTableControl();
    }

    /// <summary>
    /// Indicates whether the rename Table process can be started at the moment
    /// </summary>
    public bool CanStartRenamingTable
    {
      get
      {
        // Renaming is refused while the side bar is open, and in analysis and extensions modes.
        if (SideBar.IsSidebarOpen() || AnalysisMode || ExtensionsMode)
          return false;

        // In diagram mode a table selected in the diagram is enough; otherwise the selected table
        // must not already be in title editing.
        if (DiagramMode)
          return ModuleDiagram.SelectedTableControl != null;

        return SelectedTableControl != null && !SelectedTableControl.IsEditingTitle;
      }
    }

    /// <summary>
    /// Starts the process of real-time title renaming for the selected Table
    /// </summary>
    public void StartRenamingTable()
    {
      // The diagram renames its selected table itself; in table mode the inline title editor opens
      // and command states are refreshed.
      if (!CanStartRenamingTable)
        return;

      if (DiagramMode)
      {
        ModuleDiagram.RenameSelectedTable();
      }
      else
      {
        SelectedTableControl?.StartEditingTitle();
        AppControl.UpdateCommands();
      }
    }

    #region Active Action Stuff

    /// <summary>
    /// The active action of the selected table control, or null when no table is selected.
    /// </summary>
    public ActionBase ActiveAction
    {
      get { return SelectedTableControl == null ? null : SelectedTableControl.ActiveAction; }
    }

    /// <summary>
    /// Sets the active action
    /// </summary>
    /// <param name="action">ActionBase</param>
    /// <param name="isSelected"></param>
    public void SetActiveAction(ActionBase action, bool? isSelected)
    {
      // The action must not be null. If the selected table is not the action's table, that table's
      // control is selected first.
      if (SelectedTableControl == null || SelectedTableControl.Table != action.Table)
        SelectedTableControl = FindTableControlByTable(action.Table);

      // If the action's table has no control, nothing is made active.
      if (SelectedTableControl != null)
        SelectedTableControl.SetActiveAction(action, isSelected);
    }

    /// <summary>
    /// False when no table is selected; setting it then has no effect.
    /// </summary>
    public bool IsActiveActionSelected
    {
      get { return SelectedTableControl != null && SelectedTableControl.IsActiveActionSelected; }
      set
      {
        if (SelectedTableControl != null)
          SelectedTableControl.IsActiveActionSelected = value;
      }
    }

    #endregion

    #region Selected Actions Stuff

    /// <summary>
    /// returns a copy of the selected actions
    /// </summary>
    public List<ActionBase> SelectedActions => SelectedTableControl?.SelectedActions;

    /// <summary>
    /// Indicates whether selected Actions exist
    /// </summary>
    public bool HasSelectedActions => SelectedTableControl?.HasSelectedActions ?? false;

    /// <summary>
    /// Indicates whether multiple selected Actions exist
    /// </summary>
    public bool HasMultipleSelectedActions => SelectedTableControl != null && (SelectedTableControl.HasSelectedActions && SelectedTableControl.SelectedActions.Count > 1);
    #endregion

    #endregion

    #region Changing Selection

    /// <summary>
    /// Handles all selection changingn requests. Called from Table controls and property sheets.
    /// Indicates that the current selection is about to change from one table item to another. Allows
    /// the client to cancel the change.
    /// </summary>
    public void HandleSelectionChanging(CancelObjectEventArgs e)
    {
      // Central gate for selection changes. The side bar may refuse, and when it answers with a
      // value this method applies the selection itself, so e.Cancel tells the sender not to apply
      // it too. The object's type decides what is selected: a table view, cross table, chart, tab,
      // connector, cell tuple, chart-object tuple, or null, which clears the selection.
      LogHelpers.LogSelectionSource(e.Object);

      bool isNull;
      // Reselecting the current tab and selecting a cell are passed to the side bar with the flag
      // set to true. Otherwise the flag is true only for a null object while the module overview
      // is shown.
      if ((e.Object is GroupTabItem && SelectedTabItem == e.Object) || 
        e.Object is Tuple<TableViewControl, int, int> || 
        e.Object is Tuple<CrossTableControl2, int, int>)
      {
        isNull = true;
      }
      else
      {
        isNull = e.Object == null && SideBar.IsModuleOverviewShown();
      }

      var result = SideBar.CanChangeSelection(isNull);
      // The sender is canceled whenever the side bar returned any value, true or false; null lets
      // the sender carry on.
      e.Cancel = result != null;
      // An explicit refusal stops here, and so does an action object, whose selection is left to
      // its sender.
      if ((result.HasValue && !result.Value) || e.Object is ActionBase)
        return;

      var workspace = e.Object as TableViewControl;
      if (workspace != null)
      {
        // A table view selects its owning table control and deselects the active action, so the
        // table itself, not an action, is the selection.
        SelectedTableControl = workspace.GetTableControl();
        IsActiveActionSelected = false;
        return;
      }

      var tblCtlCrossTab = e.Object as CrossTableControl2;
      if (tblCtlCrossTab != null)
      {
        SelectedTableControl = tblCtlCrossTab.GetTableControl();
        return;
      }

      var tableCtlChart = e.Object as ChartViewControl;
      if (tableCtlChart != null)
      {
        // Selecting the chart as a whole clears any selected object inside it.
        SelectedTableControl = tableCtlChart.GetTableControl();
        tableCtlChart.SelectedObject = null;
        return;
      }

      var tabItem = e.Object as GroupTabItem;
      if (tabItem != null)
      {
        SelectedTabItem = tabItem;
        return;
      }

      var conn = e.Object as ConnectorSelectorBase;
      if (conn != null)
      {
        Navigate(conn);
        return;        
      }

      // Cell tuples hold the view, the column and the row. They are applied only when the side bar
      // gave an answer, since only then was the sender told to cancel its own handling.
      Tuple<TableViewControl, int, int> cell = e.Object as Tuple<TableViewControl, int, int>;
      if (cell != null)
      {
        if (result.HasValue)
        {
          SelectedTableControl = cell.Item1.GetTableControl();
          cell.Item1.ActivateColumnAndRow(cell.Item2, cell.Item3);
        }
        return;
      }

      Tuple<CrossTableControl2, int, int> crossTab = e.Object as Tuple<CrossTableControl2, int, int>;
      if (crossTab != null)
      {
        if (result.HasValue)
        {
          SelectedTableControl = crossTab.Item1.GetTableControl();
          crossTab.Item1.SelectCellAt(crossTab.Item2, crossTab.Item3);
        }
        return;
      }

      // A chart tuple selects the chart's table and then the given object inside the chart.
      var obj = e.Object as Tuple<ChartViewControl, object>;
      if (obj != null)
      {
        SelectedTableControl = obj.Item1.GetTableControl();
        obj.Item1.SelectedObject = obj.Item2;
        return;
      }

      // Null clears the table selection; any other unrecognized object leaves the selection
      // unchanged.
      if (e.Object == null)
        SelectedTableControl = null;
    }

    #endregion

    #region Renaming

    /// <summary>
    /// Handles Table renaming requests
    /// </summary>
    /// <param name="tbl"></param>
    /// <param name="newName"></param>
    /// <returns></returns>
    public bool HandleTableRenaming(Table tbl, string newName)
    {
      // A null table returns false, which cancels the inline edit.
      if(tbl == null) return false;

      // Returning true for a blank name accepts the edit without renaming, so the old name stays.
      if (string.IsNullOrWhiteSpace(newName))
        return true;

      try
      {
        // The old name is captured before the rename, for both the log entry and the undo record.
        var oldName = tbl.Name;

        RenameTable(tbl, newName);
        Loggers.Ui.Debug(Constants.LogStartRenameTable, oldName, newName, Module.DisplayName);
        // The undo record is pushed only after RenameTable succeeded; a failure goes to the catch
        // block and leaves the undo stack unchanged.
        UndoRedoManager.Push(new TableRenameCommand(tbl, oldName, newName));
        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();

        return true;
      }
      catch (Exception ex)
      {
        // Errors are logged and shown; returning false cancels the inline edit so the title
        // reverts.
        Loggers.Ui.Error(ex, Constants.LogFailedRenameTable);
        MessageDialogs.ShowError(ex.Message, this);
        return false;
      }
    }
    #endregion

    #region Table Methods

    /// <summary>
    /// Adds a table to the selected workspace
    /// </summary>
    /// <param name="actions"></param>
    /// <param name="location"></param>
    /// <param name="tableName"></param>
    /// <param name="startWith1"></param>
    /// <param name="forceRun"></param>
    /// <param name="analysisView"></param>
    public void AddTableToSelectedWorkspace(List<ActionBase> actions, Point? location = null, string tableName = null, bool startWith1 = true, bool forceRun = false, AnalysisView analysisView = null)
    {
      // Creates a table in the selected group holding the given actions, selects it with its
      // active action selected, records undo, then runs it. A null or empty list does nothing, and
      // all failures are reported through Global.HandleException.
      try
      {
        if (CollectionUtil.IsListNullOrEmpty(actions))
          return;

        // With no name given, a table starting with an import action gets the load name and any
        // other table the generic new-table name.
        if (string.IsNullOrEmpty(tableName))
          tableName = ContractsUtil.IsImportAction(actions[0]) ? Constants.NewLoadActionName : Constants.NewTableName;

        var newTable = WindowHelper.CreateTableAt(SelectedWorkspace, location, null, tableName, startWith1, null);

        if (analysisView != null)
          newTable.AnalysisView = analysisView;

        // Logged before the model changes, so the entry is written even if adding fails.
        Loggers.Ui.Debug(Constants.LogStartAddingTable, newTable.Name, SelectedGroup.Name, newTable.Module.DisplayName);

        // The table is added to the group's model before its actions are inserted; index -1
        // appends them in list order.
        TableActions.AddTable(SelectedGroup, newTable);
        TableActions.InsertActions(newTable, actions, -1, false, false);
        // Only the flag is cleared here; the layout restoration that SwitchFromAnalysisMode
        // performs is not run.
        AnalysisMode = false;
        SelectedWorkspace.AddTable(newTable, true).IsActiveActionSelected = true;
        UndoRedoManager.Push(new TableGroupAction(newTable));
        AppControl.ShowTipAfterImportFile();

        // forceRun runs up to the last inserted action whatever the AutoRun setting; otherwise the
        // whole module runs only if AutoRun is on.
        if (forceRun)
          RunController.RunSingleActionAsync(actions[actions.Count - 1]);
        else if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.AddingTable);
      }
    }

    #region Remove Selected Table

    /// <summary>
    /// Indicates whether the selected Table can be removed
    /// </summary>
    public bool CanRemoveSelectedTable => !ExtensionsMode && SelectedTableControl != null;

    /// <summary>
    /// Removes the selected Table
    /// </summary>
    public void RemoveSelectedTable()
    {
      // Removes the selected table along with the state files of its actions that keep external
      // state, after pushing an undo record built from the table.
      try
      {
        if (!CanRemoveSelectedTable)
          return;

        Loggers.Ui.Debug(Constants.LogStartRemoveTable, SelectedTableControl.Table.Name, SelectedTableControl.Table.Group.Name, SelectedTableControl.Table.Module.DisplayName);

        // The undo record is pushed while the table is still intact, so it can capture its full
        // contents.
        UndoRedoManager.Push(new TableWorkspaceAction(SelectedTableControl.Table));

        // External state files are deleted for each such action before the table leaves the model.
        foreach (var action in SelectedTableControl.Table.Actions)
          if (action is IActionWithExternalState)
            TableActions.DeleteStateFile(action);

        RemoveTable(SelectedTableControl.Table);
        AppControl.ShowStatus(true);

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.RemovingTable);
      }
    }
    #endregion

    #region Derive Table

    /// <summary>
    /// Indicates whether a Table can be derived
    /// </summary>
    public bool CanDerive => !ExtensionsMode;

    /// <summary>
    /// Derives a new Table from the selected table
    /// </summary>
    /// <param name="inNewGroup"></param>
    /// <param name="useDefaultGroupName"></param>
    public void DeriveTable(bool inNewGroup = false, bool useDefaultGroupName = false, TableViewMode viewMode = TableViewMode.Table)
    {
      try
      {
        if (!CanDerive)
          return;

        // With nothing selected and exactly one table in the module, that table becomes the
        // source. With none selected and zero or several tables, the source stays null and a plain
        // new table is created with a derive action that has no source.
        var srcTable = SelectedTable;
        if (srcTable == null && Module.Tables.Count == 1)
          srcTable = Module.Tables[0];

        var selGroup = SelectedGroup;
        Group newGroup = null;

        // For a new group the user can rename it first; canceling the dialog returns before
        // anything in the model has changed.
        if (inNewGroup)
        {
          var groupName = Module.GetNewGroupName();

          if (!useDefaultGroupName && !InputDialog.ShowDialog(ref groupName, Constants.DialogTitleGroupName, isSingleLine: true, hasRemoveButton: false,
            okButtonText: Constants.ButtonOK, owner: Window.GetWindow(this)))
            return;
          
          // GetUniqueName makes the group name distinct from existing group names before the group
          // is inserted as a new last tab.
          newGroup = new Group(ContractsUtil.GetUniqueName(groupName, Module.Groups.Names, false));
          TabControl.InsertGroup(newGroup, -1);
          SelectedGroup = newGroup;
          // UpdateLayout lays out the new workspace so the table is positioned in it correctly.
          SelectedWorkspace.UpdateLayout();
        }

        // In the same group the new table goes right of its source. Example: source Left 100,
        // Width 250, Top 40 gives (350, 40). In a new group the position is left to CreateTableAt.
        Point? location = null;
        if (srcTable != null && !inNewGroup)
          location = new Point(srcTable.Left + srcTable.Width, srcTable.Top);

        Table newTable = null;
        if (srcTable != null)
        {
          // The new table starts from the source's name made unique among the module's tables.
          var srcName = ContractsUtil.GetUniqueName(srcTable.Name, Module.Tables.Names, true);
          newTable = WindowHelper.CreateTableAt(SelectedWorkspace, null, null, srcName, false, location);
        }
        else
        {
          newTable = WindowHelper.CreateTableAt(SelectedWorkspace, null, null, Constants.NewTableName, true, location);
        }
        
        LogHelpers.LogTableMove(srcTable, newTable, newGroup);
        // The derive action, inserted as the table's first action, is what makes the table read
        // the source's output.
        var action = new DeriveTableAction(srcTable);
        TableActions.InsertAction(newTable, action, -1, true);
        var tableCtl = AddTable(newTable, false);

        // A chart or cross table requested by the caller is added to the new table's analysis
        // objects and shown.
        if (viewMode == TableViewMode.Chart)
        {
          var newView = newTable.AnalysisView.AnalysisObjects.AddChart();
          tableCtl.SetView(newView);
        }
        else if (viewMode == TableViewMode.CrossTable)
        {
          var newView = newTable.AnalysisView.AnalysisObjects.AddCrossTable();
          tableCtl.SetView(newView);
        }

        // A new table derived from a hidden table is hidden too.
        if (srcTable != null && srcTable.State == TableState.Hidden)
          tableCtl.SetState(TableState.Hidden);

        UndoRedoManager.Push(new TableGroupRelation(newTable, selGroup, newGroup));
        QuickTutorialManager.TryShowTip(ActionItem.DeriveTable, null);

        // With AutoRun the whole module runs; otherwise only the new derive action is started, so
        // the table shows data anyway.
        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
        else
          RunController.StartRunActionAsync(action);
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.DeriveTable);
      }
    }
    #endregion

    #region Add Sandbox to Workspace

    /// <summary>
    /// Indicates whether AddSandbox functionality is currently available
    /// </summary>
    public bool CanAddSandBox => ActiveAction != null && ActiveAction.IsOutputValid && !ExtensionsMode && !DiagramMode;

    /// <summary>
    /// Adds a new sandbox table with the specified name to Workflow
    /// </summary>
    /// <param name="inNewGroup">indicates whetther to add the sandbox to a new group or in the selected group</param>
    public void AddSandbox(bool inNewGroup)
    {
      // Creates a sandbox table seeded with the active action's calculated output, in the selected
      // group or a new one, and runs it. Extensions and analysis modes are left first, since the
      // table is added to the tab workspaces.
      try
      {
        AppControl.SwitchFromExtensionsMode();
        SwitchFromAnalysisMode();

        // The active action is captured once; it may be null, in which case the sandbox starts
        // empty and keeps its default size.
        var ac = ActiveAction ?? ((ActionBase)null);

        var selGroup = SelectedGroup;
        Group newGroup = null;

        if (inNewGroup)
        {
          newGroup = new Group(ContractsUtil.GetUniqueName(Module.GetNewGroupName(), Module.Groups.Names, false));
          TabControl.InsertGroup(newGroup, -1);
          SelectedGroup = newGroup;
          SelectedWorkspace.UpdateLayout();
        }

        Size? sz = null;
        // The sandbox copies the size of the active action's table so both display alike.
        if (ac != null)
          sz = new Size(ac.Table.Width, ac.Table.Height);

        var newTable = WindowHelper.CreateTableAt(SelectedWorkspace, null, sz, Constants.NewSandboxActionName, true, null);
        
        LogHelpers.LogActionMove(newTable, ac, newGroup);
        var action = new SandboxAction();

        // The dataset is copied only when the first output is calculated; otherwise the sandbox
        // stays empty until data is sent to it.
        if (ac != null && MetaDataset.IsCalculated(ac.FirstOutput))
          action.Dataset = ac.FirstOutput.Dataset;

        TableActions.InsertAction(newTable, action, -1, false);
        AddTable(newTable, false);

        UndoRedoManager.Push(new GroupTransferDescription(newTable, selGroup, newGroup));

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
        else
          RunController.StartRunActionAsync(action);
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.AddingSandbox);
      }
    }

    /// <summary>
    /// Creates a sandbox table holding the given dataset, with an optional analysis view, and
    /// returns its action, or null after a handled failure. A non-empty newGroupName puts it in a
    /// new group named uniquely from it.
    /// </summary>
    public SandboxAction AddSandbox(Dataset ds, AnalysisView analysisView = null, string newGroupName ="")
    {
      try
      {
        AppControl.SwitchFromExtensionsMode();
        SwitchFromAnalysisMode();

        Group selGroup = SelectedGroup;
        Group newGroup = null;

        if (!string.IsNullOrEmpty(newGroupName))
        {
          newGroup = new Group(ContractsUtil.GetUniqueName(newGroupName, Module.Groups.Names, false));
          TabControl.InsertGroup(newGroup, -1);
          SelectedGroup = newGroup;
          SelectedWorkspace.UpdateLayout();
        }

        Table newTable = WindowHelper.CreateTableAt(SelectedWorkspace, null, null, Constants.NewSandboxActionName, true, null);
        if (analysisView != null)
          newTable.AnalysisView = analysisView;

        LogHelpers.LogActionMove(newTable, null, null);
        var action = new SandboxAction(ds);
        TableActions.InsertAction(newTable, action, -1, false);
        AddTable(newTable, false);
        UndoRedoManager.Push(new GroupTransferDescription(newTable, selGroup, newGroup));
        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
        else
          RunController.StartRunActionAsync(action);

        return action;

      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.AddingSandbox);
        return null;
      }
    }

    #endregion

    #region Send to Sandbox

    /// <summary>
    /// Replaces a sandbox's data with the active action's first output, then invalidates the
    /// sandbox's dependents and runs. It returns without change when the table's source action is
    /// not a sandbox or no action is active.
    /// </summary>
    public void SendToSandbox(Table sandboxTable)
    {
      try
      {
        AppControl.SwitchFromExtensionsMode();
        SwitchFromAnalysisMode();

        var action = sandboxTable.SourceAction as SandboxAction;
        if (action == null)
          return;

        var ac = ActiveAction;
        if (ac == null)
          return;

        Loggers.Ui.Debug(Constants.LogStartSendToSandbox, new object[] { ac.DisplayName, ac.Table.Name, sandboxTable.Name, ac.Module.DisplayName });

        // The dataset reference is taken as it is, even if the output is uncalculated.
        action.Dataset = ac.FirstOutput.Dataset;
        ModelServices.InvalidateDependentActions(sandboxTable.Module, action);
        UpdateActionOverlays();

        // Leaving analysis mode is needed only when the sandbox is not the selected table; only
        // the flag is cleared here.
        if (sandboxTable.State != TableState.Selected)
          AnalysisMode = false;

        RefreshTableControls();

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
        else
          RunController.StartRunActionAsync(action);
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.SendingToSandbox);
      }
    }

    /// <summary>
    /// Same as the other overload but with an explicit dataset and a table found by name; returns
    /// the table, or null when no table has the name or its source is not a sandbox. Two tables
    /// with the same name make SingleOrDefault throw, which the catch turns into an error and null.
    /// </summary>
    public Table SendToSandbox(string sandboxName, Dataset ds)
    {
      try
      {
        AppControl.SwitchFromExtensionsMode();
        SwitchFromAnalysisMode();

        var table = Module.Tables.SingleOrDefault(b => b.Name == sandboxName);
        if (table == null)
          return null;

        var action = table.SourceAction as SandboxAction;
        if (action == null)
          return null;

        Loggers.Ui.Debug(Constants.LogStartSendToSandbox1, table.Name, table.Module.DisplayName);

        action.Dataset = ds;
        ModelServices.InvalidateDependentActions(table.Module, table.SourceAction);
        UpdateActionOverlays();

        if (table.State != TableState.Selected)
          AnalysisMode = false;

        RefreshTableControls();
        // Unlike the other overload, this one also selects the sandbox table.
        SelectedTable = table;

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
        else
          RunController.StartRunActionAsync(action);

        return table;
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, StringUtil.RemoveNewLines(MessageBoxTitle.AddingSandbox));
        return null;
      }
    }

    #endregion

    #region Collapse Sanbox

    /// <summary>
    /// Determines whether selected sandbox can be collapsed
    /// </summary>
    public bool CanCollapseSelectedSandbox => ActiveAction != null && ActiveAction.Table.IsSandbox &&
      ActiveAction.Table.ActiveActionIndex > 0 && ActiveAction.IsOutputValid;

    /// <summary>
    /// Collapses a sandbox at a specific row index
    /// </summary>
    public void CollapseSelectedSandbox()
    {
      // Folds the actions up to the active one into the sandbox's data. CollapseSandbox returns
      // the removed actions, which go into the undo record with the index so an undo can put them
      // back.
      try
      {
        if (!CanCollapseSelectedSandbox)
          return;

        // Captured before collapsing, since the collapse changes the table's action indices.
        int idx = SelectedTable.ActiveActionIndex;
        var actions = CollapseSandbox(SelectedTable, idx, false);
        Loggers.Ui.Debug(Constants.LogStartCollapseSandbox, SelectedTable.Name, SelectedTable.Module.DisplayName);
        UndoRedoManager.Push(new ActionGroupCollapseExpandCommand(SelectedTable, actions, idx));
        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.CollapsingSandbox);
      }
    }
    #endregion

    #region Send To

    /// <summary>
    /// Send an IDataset object to arbitrary module
    /// </summary>
    /// <param name="ds"></param>
    /// <param name="module"></param>
    /// <returns>the created input action</returns>
    public InputAction SendToModule(Module module, Dataset ds)
    {
      // Sends a dataset into the first input action of another module, navigating to it first. A
      // module without an input action throws, which is reported, and the result is null.
      try
      {
        Loggers.Ui.Debug(Constants.LogStartAddToModule, module.Name);
        InputAction ia = module.Actions.OfType<InputAction>().FirstOrDefault();
        if (ia == null)
          throw (new Exception(MessageBoxTitle.MustStartWithInputActionError + ContractsUtil.ModuleName(module.Name)));

        // Navigation selects the target module; the dataset is set even if navigation returned
        // false.
        NavigateToAction(ia);
        ia.Dataset = ds;

        ModelServices.InvalidateDependentActions(ia.Module, ia);

        if (AnalysisMode && ia.Table.State != TableState.Selected)
          AnalysisMode = false;

        // Without AutoRun on the target module, only the input action is started; with it, the
        // whole selected module runs below.
        if (!ia.Module.AutoRun)
          RunController.StartRunActionAsync(ia);

        UpdateActionOverlays();
        RefreshTableControls();

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();

        return ia;
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.SendingTo);
        return null;
      }
    }

    #endregion

    #region Paste Data

    /// <summary>
    /// Determines whether the user can paste data form Clipboard
    /// </summary>
    public bool CanPasteData => WpfUtil.ClipboardContainsText();

    #endregion

    #region Move To Group

    /// <summary>
    /// Determines whether the move to group command is available
    /// </summary>
    public bool CanMoveSelectedTableToGroup
    {
      get
      {
        // Moving needs at least two groups, one to leave and one to go to, and is not offered in
        // extensions mode.
        if (Module == null)
          return false;
        if (Module.Groups.Count < 2)
          return false;
        if (ExtensionsMode)
          return false;

        // In diagram mode the diagram's selection counts; elsewhere the selected table does.
        if (DiagramMode)
          return ModuleDiagram.SelectedTable != null;

        return SelectedTable != null;
      }
    }

    /// <summary>
    /// Moves a Table to a group - creates a new group if necessary
    /// </summary>
    public void MoveSelectedTableToGroup()
    {
      try
      {
        if (!CanMoveSelectedTableToGroup)
          return;

        Table tbl = SelectedTableControl.Table;

        //let the user pick which group
        var sg = Module.Groups.Except(new[] {tbl.Group}).ToList();
        var names = sg.Select(b => b.Name);
        string defaultGroupName = sg[0].Name;
        string newGroupName = Module.GetNewGroupName();

        bool createNew;
        // The dialog returns the chosen or typed name in defaultGroupName, and createNew tells
        // whether it names a new group; canceling returns without change.
        if (!MoveObjectDialog.ShowDialog(names, newGroupName, ref defaultGroupName, out createNew, Constants.MessageBoxTitleMoveToGroup, Constants.CommandMoveGroup, Window.GetWindow(this)))
          return;

        //find or create the group
        Group newGroup = null;
        // An existing group is found by exact name; a new one gets a unique name and is inserted
        // as the last tab before the move.
        if (!createNew)
          newGroup = sg.SingleOrDefault(b => b.Name == defaultGroupName);
        else
        {
          newGroup = new Group(ContractsUtil.GetUniqueName(defaultGroupName, Module.Groups.Names, false));
          TabControl.InsertGroup(newGroup, -1);
        }

        Loggers.Ui.Debug(Constants.LogStartMoveTableToGroup, new object[] { tbl.Name, tbl.Group.Name, newGroup.Name, newGroup.Module.DisplayName });

        //Register do/undo action
        UndoRedoManager.Push(new MoveGroupCommand(tbl, tbl.Group, newGroup, createNew));

        //Move the Table
        MoveToGroup(tbl, newGroup);
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, Constants.MessageBoxTitleMoveToGroup);
      }
    }

    /// <summary>
    /// Determines whether the move to group command is available
    /// </summary>
    public bool CanMoveSelectedTableToNewGroup
    {
      // In table mode this is offered only when the module has a single group, so there is no
      // existing group to move to; diagram mode only needs a selected diagram table. Example: one
      // group gives true, three give false.
      get
      {
        if (Module == null)
          return false;
        if (ExtensionsMode)
          return false;

        if (DiagramMode)
          return ModuleDiagram.SelectedTable != null;

        if (Module.Groups.Count > 1)
          return false;
        return SelectedTable != null;
      }
    }
    /// <summary>
    /// Moves a Table to a group - creates a new group if necessary
    /// </summary>
    public void MoveSelectedTableToNewGroup(bool useDefaultName = false)
    {
      try
      {
        if (!CanMoveSelectedTableToNewGroup)
          return;

        var tbl = SelectedTableControl.Table;

        // The proposed name is accepted as is when useDefaultName is set; otherwise the user can
        // edit it or cancel.
        var groupName = Module.GetNewGroupName();

        if (!useDefaultName && !InputDialog.ShowDialog(ref groupName, Constants.DialogTitleGroupName, isSingleLine: true, hasRemoveButton: false,
          okButtonText: Constants.ButtonOK, owner: Window.GetWindow(this)))
          return;

        var newGroup = new Group(ContractsUtil.GetUniqueName(groupName, Module.Groups.Names, false));
        TabControl.InsertGroup(newGroup, -1);

        Loggers.Ui.Debug(Constants.LogStartMoveTableToGroup, new object[] { tbl.Name, tbl.Group.Name, newGroup.Name, newGroup.Module.DisplayName });

        //Register do/undo action
        UndoRedoManager.Push(new MoveGroupCommand(tbl, tbl.Group, newGroup, true));

        //Move the Table
        MoveToGroup(tbl, newGroup);
      }
      catch (Exception ex)
      {
        Global.HandleException(ex,  Constants.CommandMoveToNewModel);
      }
    }

    #endregion

    #region Actions

    /// <summary>
    /// Adds to the selected table; index -1 appends.
    /// </summary>
    public void AddActionsToSelectedTable(List<ActionBase> actions, int index = -1)
    {
      AddActionsToTable(SelectedTable, actions, index);
    }

    /// <summary>
    /// Pushes undo, inserts the actions selected and with their properties initialized, then runs
    /// the module if AutoRun is set.
    /// </summary>
    public void AddActionsToTable(Table table, List<ActionBase> actions, int index = -1)
    {
      try
      {
        LogHelpers.LogActionsOnTable(actions, table);

        UndoRedoManager.Push(new ActionsCommand(actions, index));
        AddActions(table, actions, index, true, true);

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.AddingActions);
      }
    }

    /// <summary>
    /// Inserts after the last entry of the control's selection list, else after the active action,
    /// else at the end. Example: last selected action at index 4 gives 5; no selection with active
    /// index 2 gives 3.
    /// </summary>
    public void AddActionToTable(WorkspaceTableControl tblCtl, ActionBase action)
    {
      try
      {
        int idx = -1;
        if (!CollectionUtil.IsListNullOrEmpty(tblCtl.SelectedActions))
          idx = tblCtl.Table.Actions.IndexOf(tblCtl.SelectedActions.Last()) + 1;
        else if (tblCtl.ActiveAction != null)
          idx = tblCtl.Table.ActiveActionIndex + 1;
        AddActionsToTable(tblCtl.Table, new List<ActionBase>(1) { action }, idx);
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.AddingActions);
      }
    }

    /// <summary>
    /// Indicates whether you can remove the selected Actions
    /// </summary>
    public bool CanRemoveSelectedActions => HasSelectedActions;

    /// <summary>
    /// Removes the selected actions from the disgnosis system
    /// </summary>
    public void RemoveSelectedActions()
    {
      if (!CanRemoveSelectedActions)
        return;

      // Takes a snapshot list of the selection, since removing the actions changes the selection
      // while the removal is in progress.
      RemoveActionsFromSelectedTable(SelectedActions.ToList());
    }

    public void RemoveActionsFromSelectedTable(List<ActionBase> actions)
    {
      try
      {
        if (CollectionUtil.IsListNullOrEmpty(actions))
          return;

        // Removing every action empties the table, so the table itself is removed instead.
        // Example: 3 selected out of 3 removes the table.
        if (actions.Count == SelectedTable.Actions.Count)
          RemoveSelectedTable();
        else
        {
          LogHelpers.LogActionSelection(actions);

          // The index of the first listed action is kept in the undo record as the place to
          // reinsert.
          var idx = SelectedTable.Actions.IndexOf(actions[0]);
          UndoRedoManager.Push(new TableActionsChange(actions, idx));
          foreach (var action in actions)
            if (action is IActionWithExternalState)
              TableActions.DeleteStateFile(action);

          RemoveActions(actions);
          AppControl.ShowStatus(true);

          if (Module.AutoRun)
            RunController.RunOnMainWindowThread();
        }
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.RemovingActions);
      }
    }

    /// <summary>
    /// Determines whether all Actions beginning with the selected up to and including the last action can be removed
    /// </summary>
    public bool CanRemoveFromActiveAction => ActiveAction != null && SelectedTable.ActiveActionIndex < SelectedTable.Actions.Count - 1;

    /// <summary>
    /// Removes every action after the active one. Example: 5 actions, active index 1, gives indices
    /// 2, 3 and 4, with 2 recorded for undo.
    /// </summary>
    public void RemoveFromActiveAction()
    {
      try
      {
        if (!CanRemoveFromActiveAction)
          return;

        var tbl = ActiveAction.Table;

        var actions = new List<ActionBase>();
        // CanRemoveFromActiveAction guarantees at least one action after the active one, so the
        // list is never empty.
        var idx = tbl.ActiveActionIndex + 1;
        for (var i = idx; i <= tbl.Actions.Count - 1; i++)
          actions.Add(tbl.Actions[i]);

        Loggers.Ui.Debug(Constants.LogStartRemoveDown, ActiveAction.Table.Name, ActiveAction.DisplayName, ActiveAction.Module.DisplayName);
        UndoRedoManager.Push(new TableActionsChange(actions, idx));
        RemoveActions(actions);

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.RemovingActions);
      }
    }

    /// <summary>
    /// Determines whether the selected action can move out of the table
    /// </summary>
    public bool CanMoveOutSelectedActions => HasSelectedActions && SelectedActions.Count < SelectedTable.Actions.Count;

    /// <summary>
    /// Moves the selected actions into a new table at an optional location. At least one action
    /// must stay behind, which CanMoveOutSelectedActions checks.
    /// </summary>
    public void MoveOutSelectedActions(Point? location = null)
    {
      try
      {
        if (!CanMoveOutSelectedActions)
          return;

        var actions = SelectedActions.ToList();

        var table = actions[0].Table;
        // The original index of the first action is captured before the move, for the undo record.
        var idx = table.Actions.IndexOf(actions[0]);

        var newTable = WindowHelper.CreateTableAt(SelectedWorkspace, location, null, Constants.NewTableName, true, null);
        LogHelpers.LogActionsTableMove(actions, table, newTable);
        MoveOutActions(actions, newTable);
        UndoRedoManager.Push(new ActionMoveCommand(actions, newTable, table, idx));

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.MovingTableControlOut);
      }
    }

    public bool CanCopyOutSelectedActions => HasSelectedActions;

    /// <summary>
    /// Copies the selected actions into a new table; AddTableToSelectedWorkspace handles undo and
    /// running. The copies are flagged as edited before insertion.
    /// </summary>
    public void CopyOutSelectedActions(Point? location = null)
    {
      try
      {
        if (!CanCopyOutSelectedActions)
          return;

        var actions = SelectedActions.ToList();

        List<ActionBase> newActions = new List<ActionBase>();
        foreach (var action in actions)
        {
          var newAction = action.Copy();
          newAction.IsEdited = true;
          newActions.Add(newAction);
        }

        AddTableToSelectedWorkspace(newActions, location);
        // Connectors are rebuilt so links from the copied actions to other tables are drawn.
        SelectedWorkspace.CreateConnectors();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.CopyingTableControlOut);
      }
    }

    /// <summary>
    /// Derives the selected Table from another one
    /// </summary>
    public bool CanDeriveSelectedTableFrom
    {
      get
      {
        // Deriving needs another table in the module to derive from.
        return SelectedTable != null && Module.Tables.Count > 1;
      }
    }
    /// <summary>
    /// Lets the user pick a new source for the selected table. An existing derive action gets its
    /// source swapped; otherwise a derive action is inserted first and a sandbox source action, if
    /// any, is removed.
    /// </summary>
    public void DeriveSelectedTableFrom()
    {
      try
      {
        if (!CanDeriveSelectedTableFrom)
          return;

        Table srcTable = null;
        // The table's first action is a derive action or not; its source, if any, preselects the
        // dialog.
        var deriveAction = SelectedTable.Actions[0] as DeriveTableAction;
        if (deriveAction != null)
          srcTable = deriveAction.SourceTable;

        string groupName = SelectedTable.Group.Name;
        // The group name is cleared when the current source lies in another group, or when there
        // is no source and the table is alone in its group; the cleared value goes to the dialog.
        if (srcTable != null && srcTable.Group != SelectedTable.Group)
          groupName = string.Empty;

        if (srcTable == null && SelectedGroup.Tables.Count == 1)
          groupName = string.Empty;

        if (!DeriveFromDialog.ShowDialog(Module.Tables.Except(new[] {SelectedTable}).ToList(), ref srcTable, Module.Groups, groupName, null))
          return;

        // A dependency that would be circular is rejected by the validation helper, and nothing is
        // changed.
        if (srcTable != null && !ValidationHelper.ValidateTableDependency(SelectedTable, srcTable, null, Constants.DeriveTable))
          return;

        if (deriveAction != null)
        {
          // Picking the current source again changes nothing.
          if (srcTable == deriveAction.SourceTable)
            return;

          var oldTable = deriveAction.SourceTable;
          deriveAction.SourceTable = srcTable;
          var changes = new NamedItemCollection();
          changes.SetSource(deriveAction);
          // Records the old and new source of the property for undo before invalidating the
          // action.
          changes.AddItem(nameof(deriveAction.SourceTable), oldTable, srcTable);
          UndoRedoManager.Push(new CompositeAction(changes));
          InvalidateAction(deriveAction);
          deriveAction.Module.CallersRequireRecalculation = true;
        }
        else
        {
          deriveAction = new DeriveTableAction(srcTable);
          
          var sbAction = SelectedTable.SourceAction as SandboxAction;
          AddActions(SelectedTable, new List<ActionBase>(1) { deriveAction }, 0, true, false);
          if (sbAction != null)
            RemoveActions(new List<ActionBase> { sbAction });
          // The composite undo record holds both the inserted derive action and the removed
          // sandbox action, which may be null, at position 0.
          UndoRedoManager.Push(new CompositeAction(deriveAction, sbAction, 0));
        }

        if (SideBar.IsTableOverviewShown())
          SideBar.RefreshPanel();

        AppControl.ToolWindowManager.UpdateTableMetadata();
        RefreshTableControls();
        CreateConnectors();
        UpdateActionOverlays();

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.DerivingFromTable);
      }
    }


    /// <summary>
    /// Indicates whether the selected actions can be moved left
    /// </summary>
    public bool CanMoveLeftSelectedActions
    {
      get
      {
        // A single index check decides this: the first selected action must not be at 0, and not
        // at 1 when the table starts with a sandbox or derive action, which must stay first.
        if (!HasSelectedActions)
          return false;
        var actions = SelectedActions;

        int idx = SelectedTable.Actions.IndexOf(actions[0]);

        if (idx == 0)
          return false;
        if (idx == 1 && TableActions.IsSandboxOrDerive(SelectedTable.SourceAction))
          return false;
        return true;
      }
    }

    /// <summary>
    /// Moves selected action left if possible
    /// </summary>
    public void MoveLeftSelectedActions()
    {
      try
      {
        if (!CanMoveLeftSelectedActions)
          return;

        var actions = SelectedActions.ToList();
        LogHelpers.LogActionDisplayNames(actions);
        // Undo is recorded before the move so it captures the original positions.
        UndoRedoManager.Push(new MultiActionItem(actions));
        MoveLeftActions(actions);

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.MovingActionsLeft);
      }
    }

    /// <summary>
    /// Indicates whether the selected actions can be moved right
    /// </summary>
    public bool CanMoveRightSelectedActions
    {
      get
      {
        // The last selected action must not be the table's last, and no selected action may be a
        // sandbox or derive action, which are pinned to the front.
        if (!HasSelectedActions)
          return false;

        var table = SelectedTable;
        var actions = SelectedActions;
        if (table.Actions.IndexOf(actions[actions.Count - 1]) == SelectedTable.Actions.Count - 1)
          return false;
        if (SelectedActions.Any(TableActions.IsSandboxOrDerive))
          return false;
        return true;
      }
    }

    /// <summary>
    /// Moves selectd actions right if possible
    /// </summary>
    public void MoveRightSelectedActions()
    {
      try
      {
        if (!CanMoveRightSelectedActions)
          return;

        var actions = SelectedActions.ToList();
        LogHelpers.LogActionLocations(actions);
        UndoRedoManager.Push(new MoveActionsCommand(actions));
        MoveRightActions(actions);

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.MovingActionsRight);
      }
    }

    /// <summary>
    /// Moves actions in a table to a new position
    /// </summary>
    /// <param name="actions"></param>
    /// <param name="newIndex"></param>
    public void MoveActionsInTable(List<ActionBase> actions, int newIndex)
    {
      // Moves actions to an index in the same table; undo is recorded first, and status is
      // refreshed after any run has started.
      try
      {
        LogHelpers.LogActionIndex(actions.ToList(), newIndex);
        UndoRedoManager.Push(new MoveActionsToIndexCommand(actions, newIndex));
        MoveActions(actions, newIndex);

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();

        AppControl.ShowStatus(true);
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.MovingActions);
      }
    }

    /// <summary>
    /// Moves actions between tables
    /// </summary>
    /// <param name="actions"></param>
    /// <param name="toTblCtl"></param>
    /// <param name="newIndex"></param>
    public void MoveActionsToTable(List<ActionBase> actions, WorkspaceTableControl toTblCtl, int newIndex)
    {
      try
      {
        // The source index is read before the move, as the undo record needs it.
        var oldIndex = actions[0].Table.Actions.IndexOf(actions[0]);
        LogHelpers.LogActionIndexInTable(actions, toTblCtl.Table, newIndex);
        UndoRedoManager.Push(new MoveActionsToTableAction(actions.ToList(), oldIndex, toTblCtl.Table, newIndex));
        // Separate ToList copies give the undo record and the move their own lists, so one cannot
        // alter the other.
        MoveActionsToTable(actions.ToList(), toTblCtl.Table, newIndex);
        AppControl.ShowStatus(false);
        SelectedTableControl = toTblCtl;

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.MovingActionsDown);
      }
    }

    /// <summary>
    /// Copies actions between tables
    /// </summary>
    /// <param name="actions"></param>
    /// <param name="toTblCtl"></param>
    /// <param name="newIndex"></param>
    public void CopyActionsToTable(List<ActionBase> actions, WorkspaceTableControl toTblCtl, int newIndex)
    {
      try
      {
        LogHelpers.LogActionPosition(actions, toTblCtl.Table, newIndex);
        // The copy runs inside the undo constructor call; the undo record keeps the new action
        // instances that CopyActionsToTable returns.
        UndoRedoManager.Push(new MultiActionDescription(CopyActionsToTable(actions, toTblCtl.Table, newIndex), newIndex));
        SelectedTableControl = toTblCtl;
        AppControl.ShowStatus(false);

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.MovingActionsDown);
      }
    }

    /// <summary>
    /// Indicates whether the selected action can be split
    /// </summary>
    public bool CanSplitActions => ActiveAction != null && ActiveAction != ActiveAction.Table.LastAction && !HasMultipleSelectedActions;

    /// <summary>
    /// Splits a table to the selected action
    /// </summary>
    public void SplitActions()
    {
      // Splits the selected table after its active action: a new table placed right of the source
      // receives the later actions, reading the source through a new derive action.
      try
      {
        if (!CanSplitActions)
          return;

        var tblCtlSrc = SelectedTableControl;
        var idx = tblCtlSrc.Table.ActiveActionIndex;
        // The new table goes right of the source. Example: Left 100, Width 250, Top 40 gives (350,
        // 40).
        var tblDeriv = WindowHelper.CreateTableAt(SelectedWorkspace, null, null, Constants.NewTableName, true, new Point(tblCtlSrc.Table.Left + tblCtlSrc.Table.Width, tblCtlSrc.Table.Top));
        var action = new DeriveTableAction(tblCtlSrc.Table);

        Loggers.Ui.Debug(Constants.LogStartSplitActions, new object[] { tblCtlSrc.Table.Name, tblDeriv.Name, idx, tblCtlSrc.Table.Actions[idx].DisplayName, tblCtlSrc.Table.Module.DisplayName });

        // Undo is recorded before SplitActions renames tables and moves the actions.
        UndoRedoManager.Push(new TableActionRunner(tblCtlSrc.Table, tblDeriv, action, idx));
        SplitActions(tblCtlSrc.Table, tblDeriv, action, idx);

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.ErrorSplittingATable);
      }
    }

    /// <summary>
    /// Indicates whether the selected action can be merged with iys prioris action
    /// </summary>
    public bool CanMergeActions
    {
      get
      {
        // Merging needs exactly one table derived from the selected one, and no other tables
        // depending on it.
        if (Project == null || SelectedTableControl == null)
          return false;
        if (TableActions.GetDerivedTables(SelectedTableControl.Table).Count != 1)
          return false;
        if (TableActions.GetDependentTables(SelectedTableControl.Table).Count > 0)
          return false;
        return true;
      }
    }
    /// <summary>
    /// Merges a table to the higher priority related table
    /// </summary>
    public void MergeActions()
    {
      try
      {
        if (!CanMergeActions)
          return;

        // The single derived table is merged back into the selected table.
        var deps = TableActions.GetDerivedTables(SelectedTableControl.Table);
        var targetTable = deps[0];
        Loggers.Ui.Debug(Constants.LogStartMergeActions, targetTable.Name, SelectedTableControl.Table.Name, SelectedTableControl.Table.Module.DisplayName);

        UndoRedoManager.Push(new TableSplitMergeCommand(SelectedTableControl.Table, deps[0]));
        MergeActions(SelectedTableControl.Table, deps[0]);

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.MergingActions);
      }
    }

    /// <summary>
    /// True when at least one action has a non-empty note; a null list is false.
    /// </summary>
    public bool CanRemoveAnnotations(List<ActionBase> actions)
    {
      return actions != null && actions.Any(b => !string.IsNullOrEmpty(b.Note)); 
    }

    public void RemoveAnnotations(List<ActionBase> actions)
    {
      try
      {
        if (!CanRemoveAnnotations(actions))
          return;

        Loggers.Ui.Debug(Constants.LogStartRemoveAnnotations, actions.Count);

        // Undo is recorded before any note is cleared so it keeps the texts.
        UndoRedoManager.Push(new NoteActionGroup(actions));

        foreach (var action in actions)
          if (!string.IsNullOrEmpty(action.Note))
          {
            action.Note = string.Empty;
            // A Pristine action becomes Modified; other states are left as they are.
            if (action.ModificationState == ModificationState.Pristine)
              action.ModificationState = ModificationState.Modified;
          }

        // Update action properties.
        if (SideBar.IsActionEditorShown() && actions.Contains(SideBar.GetActionContainer().Action))
          SideBar.GetActionContainer().ShowNote();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, MessageBoxTitle.RemovingAnnotations);
      }
    }

    public void AddGroup(Group group, int index = -1)
    {
      // Each group operation selects the group's module first, so the tab control being changed is
      // that module's.
      ModuleBar.SelectModule(group.Module);
      TabControl.InsertGroup(group, index);
      UpdateActionOverlays();
      RefreshTableControls();
    }

    public void RemoveGroup(Group group)
    {
      ModuleBar.SelectModule(group.Module);
      TabControl.RemoveGroup(group);
    }

    public void MoveGroup(Group group, int index)
    {
      ModuleBar.SelectModule(group.Module);
      TabControl.MoveGroup(group, index);
    }

    public void RenameGroup(Group group, string newName)
    {
      ModuleBar.SelectModule(group.Module);
      TabControl.RenameGroup(group, newName);
    }

    /// <summary>
    /// Adds a Table to the workspace of its group
    /// </summary>
    public WorkspaceTableControl AddTable(Table table, bool onUndo = false)
    {
      // Adds a table and its control, then selects it. Extensions and analysis modes are left and
      // the module selected before the model changes, so the control goes into the visible tab
      // workspace.
      AppControl.SwitchFromExtensionsMode();
      SwitchFromAnalysisMode();
      ModuleBar.SelectModule(table.Module);

      // The model gets the table before the control is created for it.
      TableActions.AddTable(table.Group, table);
      var tabItem = TabControl.FindItem(table.Group);
      var tblCtl = tabItem.GetWorkspace().AddTable(table, true);
      AppControl.ToolWindowManager.UpdateTableMetadata();
      // Laid out before connectors are created so they attach at the new control's actual
      // position.
      tblCtl.UpdateLayout();
      CreateConnectors();
      AnalysisMode = false;

      // When the table returns through undo, its dependents are invalidated and calling modules
      // marked for recalculation, as its output may differ from before.
      if (onUndo)
      {
        ModelServices.InvalidateDependentActions(table.Module, table.SourceAction);
        table.Module.CallersRequireRecalculation = true;
      }

      UpdateActionOverlays();
      tabItem.GetWorkspace().SelectedTableControl = tblCtl;
      return tblCtl;
    }

    /// <summary>
    /// Removes a Table from its workspace
    /// </summary>
    public void RemoveTable(Table table)
    {
      // Removes the table and its control, then selects the last remaining table in that workspace
      // and re-reads the report's references.
      AppControl.SwitchFromExtensionsMode();
      SwitchFromAnalysisMode();
      ModuleBar.SelectModule(table.Module);
      AnalysisMode = false;

      var tabItem = TabControl.FindItem(table.Group);
      var tblCtl = tabItem.GetWorkspace().FindTableControlByTable(table);
      // The control is removed before the model entry so it no longer shows the removed table.
      tabItem.GetWorkspace().RemoveTableControl(tblCtl);
      TableActions.RemoveTable(table);
      table.Module.CallersRequireRecalculation = true;

      UpdateActionOverlays();
      RefreshTableControls();
      AppControl.ToolWindowManager.UpdateTableMetadata();
      CreateConnectors();

      // The last remaining control is selected; an empty workspace keeps no selection.
      if (tabItem.GetWorkspace().WorkspaceTableControls.Count > 0)
        tabItem.GetWorkspace().SelectedTableControl = tabItem.GetWorkspace().WorkspaceTableControls.Last();

      // The report may reference the removed table, so references are re-read and the report view
      // rebuilt.
      Module.Report.ReadReferences(true);
      ReportTabControl.RefreshView();
    }

    /// <summary>
    /// Moves a Table to another group
    /// </summary>
    public void MoveToGroup(Table tbl, Group group)
    {
      // Moving a table into its own group throws; callers offer only other groups.
      if (tbl.Group == group)
        throw new Exception(ResourceStrings.ResolveString(548451805));

      ModuleBar.SelectModule(tbl.Module);

      var oldTabItem = TabControl.FindItem(tbl.Group);
      var newTabItem = TabControl.FindItem(group);
      var tblCtl = FindTableControlByTable(tbl);

      // The same control object leaves the old workspace and joins the new one, keeping its state;
      // model and UI are updated in pairs.
      tbl.Group.Tables.Remove(tbl);
      oldTabItem.GetWorkspace().RemoveTableControl(tblCtl);
      group.Tables.Add(tbl);
      newTabItem.GetWorkspace().AddTableControl(tblCtl);

      AnalysisMode = false;
      SelectedTableControl = tblCtl;
      CreateConnectors();
    }

    /// <summary>
    /// Renames a Table
    /// </summary>
    public void RenameTable(Table tbl, string newName)
    {
      // An empty name is ignored; HandleTableRenaming handles blank names before calling this.
      if (string.IsNullOrEmpty(newName))
        return;

      ModuleBar.SelectModule(tbl.Module);
      TableActions.RenameTable(tbl, newName);
      tbl.Module.CallersRequireRecalculation = true;

      var tblCtl = FindTableControlByTable(tbl);
      // The table's control must exist here, since its title is set without a null check.
      tblCtl.Title = newName;

      UpdateActionOverlays();
      AppControl.ToolWindowManager.UpdateTableMetadata();
      CreateConnectors();

      if (SideBar.IsTableOverviewShown())
        SideBar.GetTableOverview().UpdateTitle();

      // Only the flag is cleared, and only when the renamed table is not the selected one.
      if (tblCtl.State != TableState.Selected)
        AnalysisMode = false;

      UpdateAnalysisView();
      // Report views that show the table's name update it.
      ReportTabControl.UpdateTableNames(tbl);
    }

    /// <summary>
    /// Adds actions to a Table at the specified index
    /// </summary>
    public void AddActions(Table table, List<ActionBase> actions, int index = -1, bool? isSelected = null, bool initializeProperties = false)
    {
      // Inserts actions into a table's model and its control, then refreshes dependent UI.
      // isSelected true also selects the table and is passed to the control; initializeProperties
      // is passed to TableActions.
      ModuleBar.SelectModule(table.Module);

      var tblCtl = FindTableControlByTable(table);
      // An index equal to the action count means append, written as -1. Example: 4 actions with
      // index 4 gives -1.
      if (index == table.Actions.Count)
        index = -1;

      TableActions.InsertActions(table, actions, index, true, initializeProperties);
      if (isSelected == true)
        SelectedTableControl = tblCtl;

      tblCtl.AddActions(actions, index, isSelected);

      UpdateActionOverlays();
      RefreshTableControls();
      if (SideBar.IsTableOverviewShown())
        SideBar.RefreshPanel();

      AppControl.ToolWindowManager.UpdateTableMetadata();
      CreateConnectors();
      if (table.State != TableState.Selected)
        AnalysisMode = false;

      UpdateAnalysisView();

      if (ExtensionsMode)
        ReportTabControl.RefreshView();
    }

    /// <summary>
    /// Removes actions from their Table
    /// </summary>
    public void RemoveActions(List<ActionBase> actions)
    {
      // All actions are taken to belong to the first one's table, and the list must not be empty.
      var table = actions[0].Table;
      ModuleBar.SelectModule(table.Module);

      var tblCtl = FindTableControlByTable(table);
      // Checked before removal, since LastAction changes afterwards.
      var removesLastAction = actions.Any(b => b == table.LastAction);
      tblCtl.RemoveActions(actions);
      TableActions.RemoveActions(actions, true);
      table.Module.CallersRequireRecalculation = true;

      UpdateActionOverlays();
      // If the last action went and the table has PDF report tables, totals are recalculated for
      // the new last action.
      if (removesLastAction && MorphUtil.ModelTableHasPdfReportTables(table))
        Totals.Calculate(table.LastAction);

      RefreshTableControls();
      if (SideBar.IsTableOverviewShown())
        SideBar.RefreshPanel();

      AppControl.ToolWindowManager.UpdateTableMetadata();
      CreateConnectors();
      if (table.State != TableState.Selected)
        AnalysisMode = false;

      UpdateAnalysisView();

      if (ExtensionsMode)
        ReportTabControl.RefreshView();
    }

    /// <summary>
    /// Moves actions out of their Table into a new Table
    /// </summary>
    public void MoveOutActions(List<ActionBase> actions, Table newTable)
    {
      // RemoveActions detaches the actions from their table first, so they can be inserted into
      // the new table, where the first moved action becomes active.
      RemoveActions(actions);
      TableActions.AddTable(newTable.Group, newTable);
      TableActions.InsertActions(newTable, actions, -1, true, false);
      TabControl.FindItem(newTable.Group).GetWorkspace().AddTable(newTable, true).SetActiveAction(actions[0], true);
      AnalysisMode = false;
      CreateConnectors();
    }

    /// <summary>
    /// Indicates whether it is possible to disable actions in selection at the moment 
    /// </summary>
    public static bool CanDisableActions(List<ActionBase> actions)
    {
      // Disabling is allowed when the list is non-empty, contains no null or derive action, and
      // each action is Enabled, Temporary or Invalid. Example: one Disabled action makes it false.
      return !CollectionUtil.IsListNullOrEmpty(actions) &&
        (!actions.Any(b => b == null || b is DeriveTableAction)) &&
       actions.All(b => b.EnabledState == ActionEnabledState.Enabled || b.EnabledState == ActionEnabledState.Temporary || b.EnabledState == ActionEnabledState.Invalid);
    }
    /// <summary>
    /// Indicates whether it is possible to enable actions in selection at the moment 
    /// </summary>
    public static bool CanEnableActions(List<ActionBase> actions)
    {
      // Mirror of CanDisableActions: each action must be Disabled, Temporary or Invalid.
      return !CollectionUtil.IsListNullOrEmpty(actions) &&
        (!actions.Any(b => b == null || b is DeriveTableAction)) &&
        actions.All(b => b.EnabledState == ActionEnabledState.Disabled || b.EnabledState == ActionEnabledState.Temporary || b.EnabledState == ActionEnabledState.Invalid);
    }

    /// <summary>
    /// Indicates whether it is possible to disable actions temporarily in selection at the moment 
    /// </summary>
    public static bool CanDisableActionsTemporarily(List<ActionBase> actions)
    {
      // Temporary disabling needs each action to be fully Enabled.
      return !CollectionUtil.IsListNullOrEmpty(actions) &&
        (!actions.Any(b => b == null || b is DeriveTableAction)) &&
        actions.All(b => b.EnabledState == ActionEnabledState.Enabled);
    }
    /// <summary>
    /// Indicates whether it is possible to enable actions temporarily in selection at the moment 
    /// </summary>
    public static bool CanEnableActionsTemporarily(List<ActionBase> actions)
    {
      // Temporary enabling needs each action to be Disabled.
      return !CollectionUtil.IsListNullOrEmpty(actions) &&
        (!actions.Any(b => b == null || b is DeriveTableAction)) &&
        actions.All(b => b.EnabledState == ActionEnabledState.Disabled);
    }

    public static bool CanDisableAllActions(Table table)
    {
      // True if any non-derive action is not Disabled; a table holding only a derive action gives
      // false.
      return !CollectionUtil.IsListNullOrEmpty(table.Actions) && table.Actions.Where(b => !(b is DeriveTableAction)).Any(b => b.EnabledState != ActionEnabledState.Disabled);
    }

    public static bool CanEnableAllActions(Table table)
    {
      // True if any non-derive action is not Enabled.
      return !CollectionUtil.IsListNullOrEmpty(table.Actions) && (table.Actions.Where(b => !(b is DeriveTableAction))).Any(b => b.EnabledState != ActionEnabledState.Enabled);
    }
    
    public static bool CanDisableAllActionsTemporarily(Table table)
    {
      // All over an empty sequence is true in LINQ, so a table holding only a derive action gives
      // true here.
      return !CollectionUtil.IsListNullOrEmpty(table.Actions) && table.Actions.Where(b => !(b is DeriveTableAction)).All(b => b.EnabledState == ActionEnabledState.Enabled);
    }

    public static bool CanEnableAllActionsTemporarily(Table table)
    {
      // Same empty-sequence rule as CanDisableAllActionsTemporarily: with only a derive action the
      // result is true.
      return !CollectionUtil.IsListNullOrEmpty(table.Actions) && ((table.Actions.Where(b => !(b is DeriveTableAction)))).All(b => b.EnabledState == ActionEnabledState.Disabled);
    }

    /// <summary>
    /// Changes enabled state of all actions in selection
    /// </summary>
    public bool DisableEnableActions(List<ActionBase> actions, ActionEnabledState enabledState)
    {
      // Sets the enabled state on each non-derive action, invalidates the dependents of those
      // changed and refreshes the UI. Returns false only for an empty list or one of derive
      // actions alone; after a handled exception it still returns true.
      try
      {
        if (CollectionUtil.IsListNullOrEmpty(actions) || actions.All(b => b is DeriveTableAction))
          return false;

        UndoRedoManager.Push(new ActionStateChange(actions, enabledState));
        foreach (var action in actions)
        {
          if (!(action is DeriveTableAction))
          {
            // Actions already in the target state are skipped, so they are neither marked modified
            // nor invalidated.
            if (action.EnabledState != enabledState)
            {
              action.EnabledState = enabledState;
              if (action.ModificationState == ModificationState.Pristine)
                action.ModificationState = ModificationState.Modified;
              ModelServices.InvalidateDependentActions(action.Module, action);
              Loggers.Ui.Debug(Constants.LogEnableDisable, new object[] { enabledState, action.DisplayName, action.Table.Name, action.Module.DisplayName });
            }
          }
        }

        var tbl = actions[0].Table;
        tbl.Module.CallersRequireRecalculation = true;

        ModuleBar.SelectModule(tbl.Module);
        // When all actions share one table, its workspace is selected, and analysis mode is
        // cleared only if that table is not selected; actions from several tables clear it
        // directly.
        var singleTableSelected = tbl != null && actions.All(b => b.Table == tbl);
        if (singleTableSelected)
        {
          if (tbl.State != TableState.Selected)
            AnalysisMode = false;
        }
        else
          AnalysisMode = false;

        if (singleTableSelected)
          SelectedWorkspace = FindWorkspaceByGroup(tbl.Group);

        RefreshTableControls();
        UpdateActionOverlays();

        AppControl.ShowUncalculatedActionStatus(true);
        AppControl.ShowErrorsAndWarningsStatus(true);

        SideBar.RefreshPanel();

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();

        UpdateAnalysisView();

        if (ExtensionsMode)
          ReportTabControl.RefreshView();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex);
      }
      return true;
    }

    /// <summary>
    /// Moves specified actions left
    /// </summary>
    public void MoveLeftActions(List<ActionBase> actions)
    {
      // Moves the actions one place left, first in the table control, then in the model through
      // TableActions.MoveActionsUp.
      var tbl = actions[0].Table;
      ModuleBar.SelectModule(tbl.Module);

      var ws = FindWorkspaceByTable(tbl);
      var tblCtl = ws.FindTableControlByTable(tbl);
      tblCtl.MoveLeftActions(actions);
      TableActions.MoveActionsUp(actions);

      UpdateActionOverlays();
      RefreshTableControls();
      if (SideBar.IsTableOverviewShown() || SideBar.IsActionEditorShown())
        SideBar.RefreshPanel();

      ws.CreateConnectors();
      AppControl.ToolWindowManager.UpdateTableMetadata();
      if (tbl.State != TableState.Selected)
        AnalysisMode = false;

      UpdateAnalysisView();

      if (ExtensionsMode)
        ReportTabControl.RefreshView();
    }
    /// <summary>
    /// Moves specified actions right
    /// </summary>
    public void MoveRightActions(List<ActionBase> actions)
    {
      // Mirror of MoveLeftActions using TableActions.MoveActionsDown.
      var tbl = actions[0].Table;
      ModuleBar.SelectModule(tbl.Module);

      var ws = FindWorkspaceByTable(tbl);
      ws.FindTableControlByTable(tbl).MoveRightActions(actions);
      TableActions.MoveActionsDown(actions);

      UpdateActionOverlays();
      RefreshTableControls();
      if (SideBar.IsTableOverviewShown() || SideBar.IsActionEditorShown())
        SideBar.RefreshPanel();

      ws.CreateConnectors();
      AppControl.ToolWindowManager.UpdateTableMetadata();
      if (tbl.State != TableState.Selected)
        AnalysisMode = false;

      UpdateAnalysisView();

      if (ExtensionsMode)
        ReportTabControl.RefreshView();
    }

    /// <summary>
    /// Moves specified actions up or down
    /// </summary>
    public void MoveActions(List<ActionBase> actions, int newIndex)
    {
      // Moves actions to a given index in their table; unlike the left and right moves it also
      // refreshes the diagram.
      var tbl = actions[0].Table;

      ModuleBar.SelectModule(tbl.Module);


      var ws = FindWorkspaceByTable(tbl);
      ws.FindTableControlByTable(tbl).MoveActions(actions, newIndex);
      TableActions.MoveActions(actions, newIndex);

      UpdateActionOverlays();
      RefreshTableControls();
      if (SideBar.IsTableOverviewShown() || SideBar.IsActionEditorShown())
        SideBar.RefreshPanel();

      ws.CreateConnectors();
      AppControl.ToolWindowManager.UpdateTableMetadata();
      if (tbl.State != TableState.Selected)
        AnalysisMode = false;

      UpdateAnalysisView();

      RefreshDiagram();

      if (ExtensionsMode)
        ReportTabControl.RefreshView();
    }

    /// <summary>
    /// Moves specified actions between tables
    /// </summary>
    public void MoveActionsToTable(List<ActionBase> actions, Table table, int newIndex)
    {
      // Moves actions from their table to another. If all of the source's actions are moved, the
      // whole source table is removed instead of being emptied.
      var srcTable = actions[0].Table;

      ModuleBar.SelectModule(srcTable.Module);

      var ws = FindWorkspaceByTable(srcTable);
      var tblCtl = ws.FindTableControlByTable(srcTable);

      if (actions.Count == srcTable.Actions.Count)
        RemoveTable(srcTable);
      else
        tblCtl.RemoveActions(actions);

      var ws1 = FindWorkspaceByTable(table);
      var tblCtl1 = ws1.FindTableControlByTable(table);
      
      // An index equal to the count means append (-1), as in AddActions.
      if (newIndex == table.Actions.Count)
        newIndex = -1;

      // The target control adds the actions before the model moves them.
      tblCtl1.AddActions(actions, newIndex, true);
      TableActions.MoveActionsToTable(actions, table, newIndex);
    
      UpdateActionOverlays();
      RefreshTableControls();
      if (SideBar.IsTableOverviewShown() || SideBar.IsActionEditorShown())
        SideBar.RefreshPanel();

      ws.CreateConnectors();
      // Connectors are rebuilt in both workspaces when the tables are in different groups.
      if (ws != ws1)
        ws1.CreateConnectors();

      AppControl.ToolWindowManager.UpdateTableMetadata();
      AnalysisMode = false;
    }
    
    /// <summary>
    /// Copies specified actions between tables
    /// </summary>
    public List<ActionBase> CopyActionsToTable(List<ActionBase> actions, Table table, int newIndex)
    {
      // Copies actions into a table through TableActions.CopyActions and returns the new
      // instances, which the undo record keeps.
      ModuleBar.SelectModule(table.Module);

      var ws = FindWorkspaceByTable(table);
      var tblCtl = ws.FindTableControlByTable(table);

      if (newIndex == table.Actions.Count)
        newIndex = -1;

      var newActionList = TableActions.CopyActions(actions, table, newIndex);

      tblCtl.AddActions(newActionList, newIndex, true);

      UpdateActionOverlays();
      RefreshTableControls();
      if (SideBar.IsTableOverviewShown() || SideBar.IsActionEditorShown())
        SideBar.RefreshPanel();

      ws.CreateConnectors();
      AppControl.ToolWindowManager.UpdateTableMetadata();
      // Unlike most mutators here, this calls SwitchFromAnalysisMode, restoring the layout, rather
      // than only clearing the flag.
      if (table.State != TableState.Selected)
        SwitchFromAnalysisMode();

      UpdateAnalysisView();

      RefreshDiagram();

      if (ExtensionsMode)
        ReportTabControl.RefreshView();

      return newActionList;
    }

    /// <summary>
    /// Splits the selected table
    /// </summary>
    public void SplitActions(Table sourceTable, Table derivedTable, DeriveTableAction actionDerive, int selectedActionIndex, string sourceTableName = null, int? originalAnalysisObjectsCount = null)
    {
      // Splits sourceTable after selectedActionIndex: derivedTable takes the source's name and its
      // later actions, while the source gets sourceTableName or a fresh name. Example: 6 actions
      // at index 2 move indices 3, 4 and 5. Tables deriving from the source and actions using it
      // as second table are re-pointed to derivedTable.
      ModuleBar.SelectModule(sourceTable.Module);

      derivedTable.Name = sourceTable.Name; // so that actions in derived table will find it as source

      // Adjust names and add to workspace
      var tblCtlSrc = FindTableControlByTable(sourceTable);
      // Without a given name, a fresh name numbered from 1 is generated.
      if (string.IsNullOrEmpty(sourceTableName))
        sourceTableName = Module.GetNewTableName(Constants.NewTableName, startWith1: true);
      TableActions.RenameTable(sourceTable, sourceTableName);
      tblCtlSrc.Title = sourceTable.Name;

      // Add Table Control
      var tblCtlDeriv = FindWorkspaceByGroup(derivedTable.Group).AddTable(derivedTable, true);
      TableActions.AddTable(derivedTable.Group, derivedTable);
      // The derive action is told the source's new name before being inserted as the derived
      // table's first action.
      actionDerive.HandleSourceTableRename(sourceTable, sourceTable.Name);
      TableActions.InsertAction(derivedTable, actionDerive, -1, true);
      tblCtlDeriv.AddActions(new List<ActionBase>(1) { actionDerive }, -1, null);
      // Other derived tables and second-table references now point to derivedTable, which carries
      // the old name and the later actions.
      foreach (var tbl in TableActions.GetDerivedTables(sourceTable))
        if (tbl != derivedTable)
          ((DeriveTableAction)tbl.SourceAction).SourceTable = derivedTable;

      foreach (var action in TableActions.GetActionsReferencingTable(sourceTable))
        action.SecondTable = derivedTable;

      // Get Actions to move to the derived table
      var actionsToMove = new List<ActionBase>();
      // Collected before removal, since indices change once actions are removed.
      for (var i = selectedActionIndex + 1; i <= sourceTable.Actions.Count - 1; i++)
        actionsToMove.Add(sourceTable.Actions[i]);

      if (!CollectionUtil.IsListNullOrEmpty(actionsToMove))
      {
        TableActions.RemoveActions(actionsToMove, false);
        tblCtlSrc.RemoveActions(actionsToMove);
      }

      // The derive action starts calculating before the moved actions are inserted after it.
      RunController.StartRunActionAsync(actionDerive);

      // Add Actions to the new Table
      foreach (var action in actionsToMove)
      {
        TableActions.InsertAction(derivedTable, action, -1, true);
        tblCtlDeriv.AddActions(new List<ActionBase>(1) { action }, -1, null);
      }

      // move state from one to another
      if (sourceTable.State == TableState.Hidden)
        tblCtlDeriv.SetState(TableState.Hidden);

      // The result-table flag moves to derivedTable, which now holds the table's final actions.
      if (Module.IsResultTable(sourceTable))
      {
        Module.ResultTable = FSharpOption<Table>.Some(derivedTable);
        ShowResultTableFlag();
      }

      // Trims analysis objects added after the given count, from the end. Example: count 2 with 4
      // present removes indices 3 and 2.
      if (originalAnalysisObjectsCount != null && sourceTable.AnalysisView.AnalysisObjects.Count != originalAnalysisObjectsCount.Value)
      {
        // analysis objects were add, remove it(them)
        for (var i = sourceTable.AnalysisView.AnalysisObjects.Count - 1; i >= originalAnalysisObjectsCount.Value; i--)
          sourceTable.AnalysisView.AnalysisObjects.RemoveAt(i);
      }

      UpdateActionOverlays();
      RefreshTableControls();
      AppControl.ToolWindowManager.UpdateTableMetadata();

      tblCtlDeriv.UpdateLayout();
      CreateConnectors();

      SwitchFromAnalysisMode();
    }

    /// <summary>
    /// Merges the actions of a derived Table into its underlying Table
    /// </summary>
    /// <param name="sourceTable"></param>
    /// <param name="derivedTable"></param>
    public void MergeActions(Table sourceTable, Table derivedTable)
    {
      // Reverse of SplitActions: derivedTable's actions after its derive action move back into
      // sourceTable, references are re-pointed, the derived table is removed, and sourceTable
      // takes the derived table's name.
      ModuleBar.SelectModule(sourceTable.Module);

      // Adjust references in underlying teables
      foreach (var tbl in TableActions.GetDerivedTables(derivedTable))
        ((DeriveTableAction)tbl.SourceAction).SourceTable = sourceTable;

      foreach (var action in TableActions.GetActionsReferencingTable(derivedTable))
        action.SecondTable = sourceTable;

      // if derived table is result table turn result table flag onto source 
      if (Module.IsResultTable(derivedTable))
        Module.ResultTable = FSharpOption<Table>.Some(sourceTable);

      // Remove Derived Table
      TableActions.RemoveTable(derivedTable);

      // Move the Actions to the underlying table, skipping the first action, since it is the derive action
      var tblCtlSrc = FindTableControlByTable(sourceTable);
      
      for (var i = 1; i < derivedTable.Actions.Count; i++)
      {
        var action = derivedTable.Actions[i];
        TableActions.InsertAction(sourceTable, action, -1, false);
        tblCtlSrc.AddActions(new List<ActionBase>(1) { action }, -1, null);
      }

      // If derived table has any analysis objects copy them to underlying table
      derivedTable.Actions.Clear();
      // Analysis objects of the derived table are cloned into the source under names made unique
      // there.
      for (int i = 0; i < derivedTable.AnalysisView.AnalysisObjects.Count; i++)
      {
        var obj = derivedTable.AnalysisView.AnalysisObjects[i].Clone();
        obj.Name = ContractsUtil.GetUniqueName(obj.Name, sourceTable.AnalysisView.AnalysisObjects.Names, false);
        sourceTable.AnalysisView.AnalysisObjects.Add(obj);
      }
      SwitchFromAnalysisMode();

      // Change Table's name and remove the Derived Table-Control
      var derivedTableCtl = FindTableControlByTable(derivedTable);
      // The derived control is removed, and the source takes the derived table's name, as
      // SplitActions gave the derived table the source's name.
      derivedTableCtl.Workspace.RemoveTableControl(derivedTableCtl);
      TableActions.RenameTable(sourceTable, derivedTable.Name);
      tblCtlSrc.Title = sourceTable.Name;

      if (Module.IsResultTable(sourceTable))
        ShowResultTableFlag();

      UpdateActionOverlays();
      RefreshTableControls();
      AppControl.ToolWindowManager.UpdateTableMetadata();

      tblCtlSrc.UpdateLayout();
      CreateConnectors();
    }

    /// <summary>
    /// Collapses a Tables's sandbox actions at a given index
    /// </summary>
    public List<ActionBase> CollapseSandbox(Table table, int index, bool invalidateOutput = false)
    {
      // Removes actions 1 to index and stores the output of the action at index in the sandbox, so
      // the table's final data stays the same. Example: index 3 removes 1, 2 and 3. Returns the
      // removed actions in order for undo and ExpandSandbox.
      ModuleBar.SelectModule(table.Module);

      var tblCtl = FindTableControlByTable(table);
      // Get actions to remove
      Dataset newDataset = table.Actions[index].FirstOutput.Dataset ?? DatasetModule.empty;

      var actions = new List<ActionBase>();
      for (int i = 1; i <= index; i++)
        actions.Add(table.Actions[i]);

      TableActions.RemoveActions(actions, true);
      tblCtl.RemoveActions(actions);
      
      // Adjust sandbox
      var sa = (SandboxAction)table.SourceAction;
      sa.Dataset = newDataset;
      // invalidateOutput also invalidates the sandbox and the removed actions, so the data is
      // recalculated.
      if (invalidateOutput)
      {
        sa.InvalidateOutput();
        actions.ForEach(b => b.InvalidateOutput());
      }

      table.Module.CallersRequireRecalculation = true;

      UpdateActionOverlays();
      RefreshTableControls();
      if (SideBar.IsTableOverviewShown())
        SideBar.RefreshPanel();
      CreateConnectors();

      if (table.State != TableState.Selected)
        SwitchFromAnalysisMode();

      UpdateAnalysisView();


      if (ExtensionsMode)
        ReportTabControl.RefreshView();
      
      return actions;
    }

    /// <summary>
    /// Expands a sandbox with specifed actions
    /// </summary>
    /// <param name="table"></param>
    /// <param name="actions"></param>
    public void ExpandSandbox(Table table, List<ActionBase> actions)
    {
      // Inverse of CollapseSandbox: inserts the actions in order at indices 1, 2, and so on, right
      // after the sandbox action.
      ModuleBar.SelectModule(table.Module);

      var tblCtl = FindTableControlByTable(table);
      int i = 1;
      foreach (var action in actions)
      {
        TableActions.InsertAction(table, action, i, true);
        tblCtl.AddActions(new List<ActionBase>(1) { action }, i, null);
        i++;
      }

      UpdateActionOverlays();
      RefreshTableControls();
      if (SideBar.IsTableOverviewShown())
        SideBar.RefreshPanel();
      CreateConnectors();

      if (table.State != TableState.Selected)
        SwitchFromAnalysisMode();

      UpdateAnalysisView();

      if (ExtensionsMode)
        ReportTabControl.RefreshView();
    }

    /// <summary>
    /// Toggles the result flag on a Table in the Module
    /// </summary>
    /// <param name="table"></param>
    public void ToggleResultTableFlag(Table table)
    {
      // The previous result table, or null, is captured for the undo record before toggling.
      var oldResultTable = (table.Module.ResultTable == FSharpOption<Table>.None) ? null : table.Module.ResultTable.Value;
      if (table.Module.IsResultTable(table))
      {
        Loggers.Ui.Debug(Constants.LogResultTableRemoved, table.Name, table.Module.Name);
        RemoveResultTableFlag(table.Module);
        UndoRedoManager.Push(new ModuleResultTableAction(table.Module, null, oldResultTable));
      }
      else
      {
        Loggers.Ui.Debug(Constants.LogSetResultTable, table.Module.Name, table.Name);
        SetResultTableFlag(table.Module, table);
        UndoRedoManager.Push(new ModuleResultTableAction(table.Module, table, oldResultTable));
      }
    }

    /// <summary>
    /// Sets result table from a specified Module
    /// </summary>
    /// <param name="module"></param>
    /// <param name="table"></param>
    public void SetResultTableFlag(Module module, Table table)
    {
      // Marks the table as the module's result, flags calling modules for recalculation and
      // redraws the flags.
      ModuleBar.SelectModule(module);
      module.ResultTable = FSharpOption<Table>.Some(table);
      module.CallersRequireRecalculation = true;

      if (table.State != TableState.Selected)
        AnalysisMode = false;
      ShowResultTableFlag();
    }

    /// <summary>
    /// Clears result table from a specified module
    /// </summary>
    /// <param name="module"></param>
    public void RemoveResultTableFlag(Module module)
    {
      // Clears the module's result table; analysis mode is cleared only if the old result table
      // existed and was not selected.
      ModuleBar.SelectModule(module);

      var tbl = (module.ResultTable == FSharpOption<Table>.None) ? null : module.ResultTable.Value;
      module.ResultTable = FSharpOption<Table>.None;
      module.CallersRequireRecalculation = true;

      if (tbl != null && tbl.State != TableState.Selected)
        AnalysisMode = false;
      ShowResultTableFlag();
    }

    /// <summary>
    /// Shows result table flag on any tables that are resultant tables
    /// </summary>
    public void ShowResultTableFlag()
    {
      // Each control shows the flag exactly when its table is its module's result table.
      foreach (var ws in TabControl.GetWorkspaces())
        foreach (var tableCtl in ws.WorkspaceTableControls)
          tableCtl.ShowResultTableFlag = ws.Module.IsResultTable(tableCtl.Table);
    }

    /// <summary>
    /// Copies selected Table
    /// </summary>
    public void CopySelectedTable()
    {
      // Saves the selected table as XML under the new-table element name and puts it on the
      // clipboard in the table data format; errors are logged and shown.
      if (SelectedTable == null)
        return;
      try
      {
        var doc = new XDocument();
        doc.Add(SelectedTable.Save(Constants.NewTableName));
        var str = doc.ToString();
        ClipboardHelper.Copy(Constants.PasteDataFormatOne, str, this);
      }
      catch (Exception ex)
      {
        Loggers.App.Error(ex, Constants.LogCopyingTable);
        MessageDialogs.ShowError(Constants.MessageBoxTemplateErrorCopyingTable + ex.Message, this);
      }
    }

    /// <summary>
    /// Indicates whether a Table can be pasted into a Module
    /// </summary>
    public bool CanPasteTable => Clipboard.ContainsData(Constants.PasteDataFormatOne);

    /// <summary>
    /// Pastes a Table that was copied in the Workflow editir into the Disgnosis Manager
    /// </summary>
    public void PasteTableToSelectedWorkspace(Point pt)
    {
      // Reads a table from the clipboard XML, gives it a unique name, places it at pt in the
      // selected group, rebinds references to this module's tables, then adds it with undo and
      // AutoRun.
      if (!CanPasteTable)
        return;

      try
      {
        var doc = XDocument.Parse(Clipboard.GetData(Constants.PasteDataFormatOne).ToString());
        var tbl = new Table();
        tbl.Read(doc.Root);

        // Rename Table so that it does not clash with existing tables
        tbl.Name = ContractsUtil.GetUniqueName(tbl.Name, Module.Tables.Names, false);
        tbl.Left = pt.X;
        tbl.Top = pt.Y;
        tbl.Group = SelectedWorkspace.Group;

        Loggers.Ui.Debug(Constants.LogPastingTableToWorkspace, tbl.Name, SelectedWorkspace.Group.Name, SelectedWorkspace.Group.Module.DisplayName);

        //Make sure that Tables in DeriveTabkeActions and Second Tables are from current Module
        foreach (var action in tbl.Actions)
        {
          var deriveAction = action as DeriveTableAction;
          if (deriveAction != null)
          {
            // References are resolved by name in this module; names not found leave the reference
            // as it was read.
            var srcTbl = Module.Tables.FindByKey(deriveAction.SourceTableName);
            if (srcTbl != null)
              deriveAction.SourceTable = srcTbl;
          }
          else if (action.InputCount == 2)
          {
            var secondTable = Module.Tables.FindByKey(action.SecondTableName);
            if (secondTable != null)
              action.SecondTable = secondTable;
          }

          var reAction = action as IActionWithExternalState;
          // Resetting the state id keeps the pasted action from sharing external state with the
          // copied one.
          if (reAction != null)
            reAction.ResetStateId();
          
          //Reload properties and Validate
          action.ValidateProperties();
        }

        // Added through the normal path rather than as an undo, so dependents are not invalidated
        // here.
        AddTable(tbl);
        UndoRedoManager.Push(new TableDescriptor(tbl));

        if (Module.AutoRun)
          RunController.RunOnMainWindowThread();
      }

      catch (Exception ex)
      {
        Loggers.App.Error(ex, Constants.LogPasteTableNotWorking);
        MessageDialogs.ShowError(Constants.MessageBoxTemplateErrorPastingTable + ex.Message, this);
      }
    }
    /// <summary>
    /// Indicates whether any actions are currently selected in the selected Workspace
    /// </summary>
    public bool CanCopySelectedActions => !CollectionUtil.IsListNullOrEmpty(SelectedActions);

    /// <summary>
    /// Copies selected Actions in the selected Table
    /// </summary>
    public void CopySelectedActions()
    {
      // Saves each selected action as an element named after its type; pasting recreates actions
      // from these element names.
      if (!CanCopySelectedActions)
        return;

      try
      {
        var doc = new XDocument();
        var rootElement = new XElement(Constants.ActionsLabel);

        doc.Add(rootElement);
        foreach (var action in SelectedActions)
          rootElement.Add(action.Save(action.GetType().Name));

        var str = doc.ToString();
        ClipboardHelper.Copy(Constants.PasteDataFormatMany, str, this);
      }

      catch (Exception ex)
      {
        Loggers.App.Error(ex, Constants.LogCopyingActions);
        MessageDialogs.ShowError(Constants.MessageBoxTemplateErrorCopyingTable + ex.Message, this);
      }
    }
    
    /// <summary>
    /// Indicates whether the selected actions can be pasted into the selected Table
    /// </summary>
    public bool CanPasteActionsToSelectedTable => SelectedTable != null && Clipboard.ContainsData(Constants.PasteDataFormatMany);

    /// <summary>
    /// Pastes the actions form the clipboard to the selected Table
    /// </summary>
    public void PasteActionsToSelectedTable(int index = -1)
    {
      // Pastes clipboard actions into the selected table. Derive and sandbox actions are dropped,
      // since they can only be a table's first action. An error appears only if nothing else
      // remained to paste.
      if (!CanPasteActionsToSelectedTable)
        return;

      try
      {
        var doc = XDocument.Parse(Clipboard.GetData(Constants.PasteDataFormatMany).ToString());
        var rootEl = doc.Element(Constants.ActionsLabel);

        var actions = new List<ActionBase>();
        Table tbl;
        var hadDeriveTable = false;
        var hadSandbox = false;
        foreach (var el in rootEl.Elements())
        {
          var action = ActionBase.Create(el.Name.ToString());
          action.Read(el);

          var actionWithExState = action as IActionWithExternalState;
          if (actionWithExState != null)
            actionWithExState.ResetStateId();
          
          if (action is DeriveTableAction)
            hadDeriveTable = true;
          else if (action is SandboxAction)
            hadSandbox = true;
          else
          {
            actions.Add(action);
            if (action.InputCount == 2)
            {
              tbl = Module.Tables.FindByKey(action.SecondTableName);
              if (tbl != null)
              {
                // A second table equal to the target, or cyclically dependent on it, would create
                // a loop, so the reference is dropped.
                if (SelectedTable == tbl || MorphUtil.IsTableCyclicallyDependent(SelectedTable, tbl))
                {
                  // Actions that have cylic references or target table to copy to cannot have second tables
                  action.SecondTable = null;
                  action.SecondTableName = string.Empty;
                }
                else
                  action.SecondTable = tbl;
              }
            }
          }
        }

        if (actions.Count > 0)
        {
          // -1 appends at the count, which AddActions turns back into -1; another index inserts
          // after that position. Example: index 2 gives 3.
          if (index == -1)
            index = SelectedTable.Actions.Count;
          else
            index++;

          LogHelpers.LogActionsForTable(actions, SelectedTable, index);
          AddActions(SelectedTable, actions, index, true);
          UndoRedoManager.Push(new SelectionDescription(actions, index));

          if (Module.AutoRun)
            RunController.RunOnMainWindowThread();
        }
        else if (hadDeriveTable)
          MessageDialogs.ShowError(Constants.MessageBoxMessagePasteDeriveAction, this);
        else if (hadSandbox)
          MessageDialogs.ShowError(Constants.MessageBoxMessagePasteSandboxAction, this);
      }
      catch (Exception ex)
      {
        Loggers.Ui.Error(ex, Constants.LogPasteTableNotWorking);
        MessageDialogs.ShowError(Constants.MessageBoxTemplatePastingActions + ex.Message, this);
      }
    }

    /// <summary>
    /// Indicates whether the selected actions can be pasted into a new Table
    /// </summary>
    public bool CanPasteActionsToNewTable => SelectedWorkspace != null && Clipboard.ContainsData(Constants.PasteDataFormatMany);

    /// <summary>
    /// Pastes the actions form the clipboard to the selected Table
    /// </summary>
    public void PasteActionsToNewTable()
    {
      // Pastes clipboard actions into a new table in the selected workspace. Unlike pasting into
      // an existing table, derive actions are kept and rebound to their source by name.
      if (!CanPasteActionsToNewTable)
        return;

      try
      {
        var doc = XDocument.Parse(Clipboard.GetData(Constants.PasteDataFormatMany).ToString());
        var rootEl = doc.Element(Constants.ActionsLabel);

        var actions = new List<ActionBase>();
        foreach (var el in rootEl.Elements())
        {
          var action = ActionBase.Create(el.Name.ToString());
          action.Read(el);

          var actionWithExState = action as IActionWithExternalState;
          if (actionWithExState != null)
            actionWithExState.ResetStateId();

          actions.Add(action);
          if (action.InputCount == 2)
          {
            var secondTbl = Module.Tables.FindByKey(action.SecondTableName);
            if (secondTbl != null)
            {
              action.SecondTable = secondTbl;
            }
          }
          else
          {
            var da = action as DeriveTableAction;
            if (da != null)
            {
              var srcTbl = Module.Tables.FindByKey(da.SourceTableName);
              if (srcTbl != null)
              {
                da.SourceTable = srcTbl;
              }
            }
          }
        }

        if (actions.Count > 0)
        {
          // Actions are inserted into the new table's model before AddTable creates its control.
          var table = WindowHelper.CreateTableAt(SelectedWorkspace, null, null, Constants.NewTableName, true, null);
          foreach (var action in actions)
            TableActions.InsertAction(table, action, -1, true);
          AddTable(table);
          LogHelpers.LogTableActionCount(table);

          UndoRedoManager.Push(new TableActionDescriptor(table));
          if (Module.AutoRun)
            RunController.RunOnMainWindowThread();
        }
      }
      catch (Exception ex)
      {
        Loggers.Ui.Error(ex, Constants.LogPasteTableNotWorking);
        MessageDialogs.ShowError(Constants.MessageBoxTemplatePastingActionsToNewTable + ex.Message, this);
      }
    }

    /// <summary>
    /// Indicates whether editing of the active table is possible at the moment
    /// </summary>
    public bool CanCopy => SelectedTableControl != null && SelectedTableControl.CanCopy && !(Keyboard.FocusedElement is TextBox);

    /// <summary>
    /// Cloning needs an active action and exactly one selected action.
    /// </summary>
    public bool CanCloneSelectedAction => ActiveAction != null && SelectedActions?.Count == 1;

    /// <summary>
    /// Clones the selected action and places it directly after the selected one
    /// </summary>
    public void CloneSelectedAction()
    {
      if (!CanCloneSelectedAction)
        return;

      // The clone goes right after the active action through AddActionsToSelectedTable, which
      // records undo.
      var clone = ActiveAction.Clone();
      var idx = SelectedTableControl.Table.ActiveActionIndex + 1;
      AddActionsToSelectedTable(new List<ActionBase>{ clone }, idx);
    }

    #endregion

    #region Sidebar Expanding Events

    private void ctlExpandSideBar_MouseEnter(object sender, MouseEventArgs e)
    {
      // The splitter is highlighted with the accent border brush while the mouse is over the
      // expander.
      splitter.SetBackgroundBrush((Brush)FindResource(Constants.BrushControlBorderAccentName));
    }

    private void ctlExpandSideBar_MouseLeave(object sender, MouseEventArgs e)
    {
      splitter.SetBackgroundBrush((Brush)FindResource(Constants.BrushControlBorderName));
    }

    /// <summary>
    /// The expander's own events drive the actual column changes.
    /// </summary>
    private void ctlExpandSideBar_Expanded(object sender, EventArgs e)
    {
      ExpandSideBar();
    }

    private void ctlExpandSideBar_Collapsed(object sender, EventArgs e)
    {
      CollapseSideBar();
    }

    /// <summary>
    /// Gets or sets a value that indicates whether the side bar is expanded
    /// </summary>
    public bool IsSideBarExpanded
    {
      // Reads and writes the expander's state; setting it raises the expand or collapse handlers.
      get { return (ctlExpandSideBar.IsExpanded); }

      set { ctlExpandSideBar.IsExpanded = value; }
    }

    /// <summary>
    /// Expands the action pane
    /// </summary>
    public void ExpandSideBar()
    {
      // Shows the side bar and a 2-pixel splitter, restoring the width saved at collapse, or the
      // minimum width when none was saved.
      WpfUtil.SetVisibility(true, SideBar, splitter);
      colSplitter.Width = new GridLength(2); // Restore the width of the splitter.
      if (_savedSideBarWidth != null)
        colSideBar.Width = _savedSideBarWidth.Value;
      else
        colSideBar.Width = new GridLength(SideBarMinWidth);           // Restore the width of the action area.

      colSideBar.MinWidth = SideBarMinWidth;

      OnSideBarExpanded();
    }

    /// <summary>
    /// Collapses the action pane
    /// </summary>
    public void CollapseSideBar()
    {
      // The width is saved before the column shrinks, so the next expansion restores it.
      _savedSideBarWidth = colSideBar.Width;
      WpfUtil.SetVisibility(false, SideBar, splitter);
      colSplitter.Width = new GridLength(0);
      // MinWidth is lowered before Width, since the column could not go below the 360 minimum set
      // by expansion.
      colSideBar.MinWidth = SideBarExpandControlWidth;
      colSideBar.Width = new GridLength(SideBarExpandControlWidth);

      OnSideBarCollapsed();
    }

    #endregion

    #region Object Minimization

    /// <summary>
    /// Indicates whether there are resizable objects on the current workspace
    /// </summary>
    public bool CanMinimizeObjects => SelectedWorkspace != null && SelectedWorkspace.CanMinimizeObjects;

    /// <summary>
    /// Indicates whether there are resizable objects on the current workspace
    /// </summary>
    public bool CanRestoreObjects => SelectedWorkspace != null && SelectedWorkspace.CanRestoreObjects;

    /// <summary>
    /// Minimizes resizable objects on the current workspace
    /// </summary>
    public void MinimizeObjects()
    {
      // Objects are minimized in the selected workspace, and the project is marked changed, as
      // object sizes are saved.
      if (!CanMinimizeObjects)
        return;

      SelectedWorkspace.MinimizeObjects();
      Project.IsChanged = true;
    }

    /// <summary>
    /// Restores normal size of all objects on the current workspace
    /// </summary>
    public void RestoreObjects()
    {
      // Same as MinimizeObjects: restoring sizes changes the project.
      if (!CanRestoreObjects)
        return;
      SelectedWorkspace.RestoreObjects();
      Project.IsChanged = true;
    }
    #endregion


    #region Analysis mode handling


    /// <summary>
    /// The workspace that entered analysis mode; set on entry and cleared on exit, and the source
    /// of MaximizedTableControl.
    /// </summary>
    public WorkspaceControl AnalysisWorkspace { get; private set; }
    /// <summary>
    /// A plain flag with no side effects. Many mutators here set it false directly; the layout
    /// changes happen only in SwitchToAnalysisMode and SwitchFromAnalysisMode.
    /// </summary>
    public bool AnalysisMode { get; set; }

    /// <summary>
    /// Switches to analysis mode, changing the Workspace UI.
    /// </summary>
    public async Task SwitchToAnalysisMode()
    {
      // Entering twice has no effect. The flag is set first, then diagram mode is remembered and
      // left, and the selected workspace is kept as AnalysisWorkspace.
      if (AnalysisMode)
        return;

      AnalysisMode = true;
      Loggers.Ui.Debug(Constants.LogEntereingAnalysisMode);
      _wasSwitchedToAnalysisFromDiagram = DiagramMode;
      DiagramMode = false;

      // The selected workspace is kept as AnalysisWorkspace until the switch back.
      AnalysisWorkspace = SelectedWorkspace;
      AnalysisWorkspace.AnalysisMode = true;

      // Side Bar
      SideBar.SwitchToAnalysisMode2();

      // Recorded before the side bar is hidden, for SwitchFromAnalysisMode and SaveSettings.
      _wasSideBarExpandedBeforeAnalysisMode = IsSideBarExpanded;

      // Hide SideBar
      IsSideBarExpanded = false;
      WpfUtil.SetVisibility(false, ModuleBar);

      AppControl.SwitchToAnalysisMode();

      // With a maximized table, its active analysis object is saved, the table view reset to
      // plain, and the analysis panel initialized for it before the layout mode is applied.
      var tblCtl = MaximizedTableControl;
      if (tblCtl != null)
      {
        _activeObjectBeforeAnalysisMode = tblCtl.Table.ActiveAnalysisObject;
        tblCtl.SetView(null);
        await AnalysisPanel.InitializeWorkspaceAsync(tblCtl);
        AnalysisViewLayoutMode = AnalysisPanel.AnalysisView.LayoutMode;
        WpfUtil.SetVisibility(true, SelectionBar);
        UpdateSelectionBar(tblCtl);
      }
      else
      {
        // Without a maximized table, the analysis row collapses to zero and the selection bar is
        // hidden.
        rowAnalysis.Height = new GridLength(0, GridUnitType.Pixel);
        rowAnalysis.MinHeight = 0;

        WpfUtil.SetVisibility(false, SelectionBar);
        UpdateSelectionBar();
      }

      AppControl.UpdateAnalysisModeCommands();
      SideBar.UpdateForSelection();
      AppControl.ShowStatus(false);
    }

    /// <summary>
    /// Switches from Analysis mode to Tables mode, restoring the Workspace
    /// </summary>
    public void SwitchFromAnalysisMode()
    {
      // The flag is the guard: once it is false, this method does nothing, whatever
      // AnalysisWorkspace holds.
      if (!AnalysisMode)
        return;

      // The flag is cleared before the null check, so even without an analysis workspace the mode
      // ends.
      AnalysisMode = false;
      if (AnalysisWorkspace == null)
        return;

      Loggers.Ui.Debug(Constants.LogSwitchingFromAnalysisMode);
      
      var tblCtl = MaximizedTableControl;
      if (tblCtl != null)
      {
        // Closes the analysis panel and hides it with its splitter; Auto row height lets the row
        // shrink to its now hidden content.
        AnalysisPanel.CloseAll();
        WpfUtil.SetVisibility(false, bdrAnalysis, splitterAnalysis);
        rowAnalysis.Height = GridLength.Auto;
        rowAnalysis.MinHeight = 0;

        // The object shown before analysis mode is restored only if the table still holds it.
        if (_activeObjectBeforeAnalysisMode != null && tblCtl.Table.AnalysisView.AnalysisObjects.Contains(_activeObjectBeforeAnalysisMode))
          tblCtl.SetView(_activeObjectBeforeAnalysisMode);

        tblCtl.UpdateTitleBar();
      }

      AnalysisWorkspace.AnalysisMode = false;
      AnalysisWorkspace = null;

      SideBar.SwitchFromAnalysisMode2();
      // The side bar is re-expanded only if it was expanded before; a collapsed one stays
      // collapsed.
      if (_wasSideBarExpandedBeforeAnalysisMode)
        IsSideBarExpanded = true;

      WpfUtil.SetVisibility(true, ModuleBar, SelectionBar);
      AppControl.SwitchFromAnalysisMode();
      UpdateSelectionBar();

      // Returning to diagram mode goes through the app control, which was the route used to enter
      // it.
      if (_wasSwitchedToAnalysisFromDiagram)
        AppControl.SwitchToDiagramMode();
      SideBar.UpdateForSelection();
      AppControl.ShowStatus(false);
    }

    /// <summary>
    /// Null outside analysis mode, or when the analysis workspace has no maximized table.
    /// </summary>
    public WorkspaceTableControl MaximizedTableControl => AnalysisWorkspace?.MaximizedTableControl;
    #endregion

    /// <summary>
    /// Instructs Analysis Panel to update
    /// </summary>
    public async void UpdateAnalysisView()
    {
      // Async void: the caller does not wait for the panel to finish initializing, and nothing
      // happens outside analysis mode.
      if (AnalysisMode)
        await AnalysisPanel.InitializeAsync();
    }

    /// <summary>
    /// In analysis mode the analysis panel decides, otherwise the selected table control.
    /// </summary>
    public bool CanShowTableMetadata => AnalysisMode ? AnalysisPanel.CanShowTableMetadata() : (SelectedTableControl != null && SelectedTableControl.CanShowTableMetadata);

    public void ShowTableMetadata()
    {
      if (!CanShowTableMetadata) return;
      if (AnalysisMode)
        AnalysisPanel.ShowTableMetadata2();
      else
        SelectedTableControl?.ShowTableMetadata();
    }

    public bool CanShowSuggestions => SelectedTableControl?.CanShowSuggestionsDialog ?? false;

    public void ShowSuggestions()
    {
      if (!CanShowSuggestions) return;
      SelectedTableControl?.ShowSuggestionsDialog();
    }

    /// <summary>
    /// Filters can be added only in analysis mode and when the analysis panel allows it.
    /// </summary>
    public bool CanAddFilters => AnalysisMode && AnalysisPanel.CanAddFilters(); 
    public async void AddFilters()
    {
      if (!CanAddFilters) return;
      await AnalysisPanel.AddFiltersAsync();
    }
    
    public bool HasFiltersApplied => AnalysisMode && AnalysisPanel.HasFilters;

    public bool CanUnselectFilterValue(string columnName, Cell cell)
    {
      return AnalysisPanel.CanUnselectFilterValue(columnName, cell);
    }

    /// <summary>
    /// Both filter methods call UpdateFilterValue; the last argument false adds or selects the
    /// value, true unselects it.
    /// </summary>
    public async Task AddOrSelectFilterValue(string columnName, int column, int row)
    {
      await AnalysisPanel.UpdateFilterValue(columnName, column, row, false);
    }

    public async Task UnselectFilterValue(string columnName, int column, int row)
    {
      await AnalysisPanel.UpdateFilterValue(columnName, column, row, true);
    }

    public IDataset OverrideDataset => SelectedTableControl?.OverrideDataset;

    /// <summary>
    /// The panel holds the layout mode; the setter also resizes the grid rows and refreshes
    /// analysis commands.
    /// </summary>
    public AnalysisViewLayoutMode AnalysisViewLayoutMode
    {
      get { return AnalysisPanel.GetLayoutMode(); }
      set
      {
        AnalysisPanel.SetLayoutMode(value);
        SetUpAnalysisLayout(value);
        AppControl.UpdateAnalysisModeCommands();
      }
    }

    /// <summary>
    /// None hides the analysis panel and gives its rows zero height. Otherwise the workspace keeps
    /// at least 150 pixels and the analysis row gets the panel's height, capped. Example:
    /// ActualHeight 700 and LayoutHeight 600 give 700 - 150 = 550.
    /// </summary>
    private void SetUpAnalysisLayout(AnalysisViewLayoutMode layoutMode)
    {
      WpfUtil.SetVisibility(layoutMode != AnalysisViewLayoutMode.LayoutNone, bdrAnalysis, splitterAnalysis);
      if (layoutMode == AnalysisViewLayoutMode.LayoutNone)
      {
        rowAnalysis.Height = new GridLength(0);
        rowAnalysis.MinHeight = 0;
        rowSplitter.Height = new GridLength(0);
        return;
      }

      rowWorkspace.MinHeight = 150;
      if (AnalysisPanel.LayoutHeight > ActualHeight - rowWorkspace.MinHeight)
        rowAnalysis.Height = new GridLength(ActualHeight - rowWorkspace.MinHeight);
      else
        rowAnalysis.Height = new GridLength(AnalysisPanel.LayoutHeight);
      // The analysis row cannot be dragged below 200 pixels.
      rowAnalysis.MinHeight = 200;
      rowSplitter.Height = GridLength.Auto;

      // Resize re-clamps against the new row limits.
      Resize(ActualWidth, ActualHeight);
    }

    private void AnalysisPanel_DataChanged(object sender, ObjectEventArgs<IDataset> e)
    {
      AppControl.ShowStatus(false);
    }

    private void splitterAnalysis_DragCompleted(object sender, DragCompletedEventArgs e)
    {
      // After the splitter drag, the panel checks its size against the new height.
      AnalysisPanel.CheckSize();
    }

    /// <summary>
    /// Shows the analysis objects panel
    /// </summary>
    public void ShowAnalysisObjectsPanel()
    {
      // Filters alone becomes the combined layout and None becomes the chart layout; other modes
      // are left as they are.
      if (AnalysisViewLayoutMode == AnalysisViewLayoutMode.LayoutFilters)
        AnalysisViewLayoutMode = AnalysisViewLayoutMode.LayoutAnalysis;
      else if (AnalysisViewLayoutMode == AnalysisViewLayoutMode.LayoutNone)
        AnalysisViewLayoutMode = AnalysisViewLayoutMode.LayoutChart;
    }

    /// <summary>
    /// Shows the filters panel
    /// </summary>
    public void ShowFiltersPanel()
    {
      // Mirror of ShowAnalysisObjectsPanel: chart alone becomes the combined layout and None the
      // filters layout.
      if (AnalysisViewLayoutMode == AnalysisViewLayoutMode.LayoutChart)
        AnalysisViewLayoutMode = AnalysisViewLayoutMode.LayoutAnalysis;
      else if (AnalysisViewLayoutMode == AnalysisViewLayoutMode.LayoutNone)
        AnalysisViewLayoutMode = AnalysisViewLayoutMode.LayoutFilters;
    }


    #region Diagram

    public ModuleDiagramControl ModuleDiagram { get; private set; }

    /// <summary>
    /// Setting the same value does nothing. Entering puts the diagram in the container and hides
    /// the selection bar; leaving puts each table control back at its model position, re-places
    /// derive pins, rebuilds connectors and restores the tab control.
    /// </summary>
    public bool DiagramMode
    {
      get { return _diagramMode; }
      set
      {
        if (_diagramMode == value)
          return;

        _diagramMode = value;
        if (_diagramMode)
        {
          Loggers.Ui.Debug(Constants.LogEnterDiagramMode, Module.DisplayName);
          bdrContainer.Child = ModuleDiagram;
          WpfUtil.SetVisibility(false, SelectionBar);
          // Clearing the selected group control makes the diagram pick up the current group.
          ModuleDiagram.SelectedGroupControl = null; // To update selected group
          ModuleDiagram.Refresh();
        }
        else
        {
          Loggers.Ui.Debug(Constants.LogSwitchFromDiagramMode, Module.DisplayName);
          foreach (var ws in TabControl.GetWorkspaces())
          {
            foreach (var tableCtl in ws.WorkspaceTableControls)
            {
              // Controls return to the Left and Top stored in the table model.
              Canvas.SetLeft(tableCtl, tableCtl.Table.Left);
              Canvas.SetTop(tableCtl, tableCtl.Table.Top);
            }

            ws.DerivePinManager.SetConnectorLocations();
          }

          CreateConnectors();
          bdrContainer.Child = TabControl;
          WpfUtil.SetVisibility(true, SelectionBar);
        }
      }
    }

    public void RefreshDiagram()
    {
      if (DiagramMode)
        ModuleDiagram.Refresh();
    }
    #endregion

    #region Extensions

    /// <summary>
    /// Called once from the constructor; the report view raises selection events for tabs and for
    /// objects inside a report, and each goes through the same handlers as the workflow.
    /// </summary>
    private void InitializeExtensions()
    {
      ReportTabControl.SelectionChanged += reportTabControl_SelectionChanged;
      ReportTabControl.SelectionChanging += reportTabControl_SelectionChanging;
      ReportTabControl.AddSelectionChanging(reportTabControl_SelectedObjectChanging);
      ReportTabControl.AddSelectionChanged(reportTabControl_SelectedObjectChanged);
      ReportTabControl.AddObjectLocationSizeChanged(reportTabControl_ObjectLocationSizeChanged);
    }

    /// <summary>
    /// Report tab and object changes are vetted by the same side bar check as workflow selections.
    /// </summary>
    private void reportTabControl_SelectionChanging(object sender, CancelObjectEventArgs e)
    {
      HandleSelectionChanging(e);
    }

    private void reportTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      OnSelectionChanged();
    }

    private void reportTabControl_SelectedObjectChanging(object sender, CancelObjectEventArgs e)
    {
      HandleSelectionChanging(e);
    }

    private void reportTabControl_SelectedObjectChanged(object sender, EventArgs e)
    {
      OnSelectionChanged();
    }

    /// <summary>
    /// A moved or resized report object updates the status display.
    /// </summary>
    private void reportTabControl_ObjectLocationSizeChanged(object sender, ObjectEventArgs e)
    {
      AppControl.ShowStatus(false);
    }

    /// <summary>
    /// Setting the same value does nothing. Entering clears the analysis flag and diagram mode,
    /// shows the report view in the container and loads the module's report; leaving restores the
    /// tab control and selection bar.
    /// </summary>
    public bool ExtensionsMode
    {
      get { return _extensionsMode; }
      set
      {
        if (_extensionsMode == value)
          return;

        _extensionsMode = value;
        if (_extensionsMode)
        {
          Loggers.Ui.Debug(Constants.LogEnterExtensionsMode, Module.DisplayName);

          // Force off analysis mode
          AnalysisMode = false;
          // Set before the container is changed, so leaving diagram mode has already put the tab
          // control in the container when it is replaced here.
          DiagramMode = false;
          bdrContainer.Child = ReportTabControl;
          WpfUtil.SetVisibility(false, SelectionBar);
          SideBar.UpdateForSelection();

          ReportTabControl.ShowReport(Module.Report);
        }
        else
        {
          Loggers.Ui.Debug(Constants.LogSwitchFromExtensionsMode, Module.DisplayName);
          bdrContainer.Child = TabControl;
          WpfUtil.SetVisibility(true, SelectionBar);
        }
      }
    }

    /// <summary>
    /// Stores the size and pushes it to every table control, and to the side bar's current editor
    /// when the side bar is expanded and shows an action editor.
    /// </summary>
    public FontSizeSetting TableFontSize
    {
      get { return _tableFontSize; }
      set
      {
        _tableFontSize = value;
        // Skipped when no tab control exists yet or it has no workspaces.
        if (!CollectionUtil.IsListNullOrEmpty(TabControl?.GetWorkspaces()))
          foreach (var ws in TabControl.GetWorkspaces())
            foreach (var wtc in ws.WorkspaceTableControls)
              wtc.TableFontSize = _tableFontSize;

        if (IsSideBarExpanded)
        {
          var tableView = SideBar.GetCurrentContent() as IActionEditor;
          if (tableView != null)
            tableView.TableFontSize = _tableFontSize;
        }
      }
    } 

    #endregion

    #region Settings

    /// <summary>
    /// Restores layout from configuration. The side bar width is applied only when it starts
    /// expanded; otherwise the saved width is cleared so the next expansion uses the minimum width.
    /// </summary>
    public void ReadSettings()
    {
      IsSideBarExpanded = Global.Configuration.WorkflowEditorConfiguration.SideBarExpanded;
      if (IsSideBarExpanded)
        ConfigurationUtil.SetGridLengthFromString(Global.Configuration.WorkflowEditorConfiguration.SideBarWidth, gridLength => colSideBar.Width = gridLength);
      else
        _savedSideBarWidth = null;

      ModuleBar.IsExpanded = Global.Configuration.WorkflowEditorConfiguration.ModelBarExpanded;
      ColumnBar.AggregationType = Global.Configuration.ColumnBarAggregationType;
      ColumnBar.AutoProfileColumn = Global.Configuration.Preferences.AutoProfileColumnChecked;
      ModuleDiagram.ReadSettings();
      TableFontSize = Global.Configuration.WorkflowEditorConfiguration.TableFontSize;
    }

    /// <summary>
    /// Writes the layout back. In analysis mode the side bar state from before entering is saved,
    /// and the width is written only while the side bar is expanded.
    /// </summary>
    public void SaveSettings()
    {
      if (AnalysisMode)
        Global.Configuration.WorkflowEditorConfiguration.SideBarExpanded = _wasSideBarExpandedBeforeAnalysisMode;
      else
        Global.Configuration.WorkflowEditorConfiguration.SideBarExpanded = IsSideBarExpanded;
      if (IsSideBarExpanded)
        Global.Configuration.WorkflowEditorConfiguration.SideBarWidth = ConfigurationUtil.GridLengthToString(colSideBar.Width);
      Global.Configuration.WorkflowEditorConfiguration.ModelBarExpanded = ModuleBar.IsExpanded;
      Global.Configuration.ColumnBarAggregationType = ColumnBar.AggregationType;
      ModuleDiagram.SaveSettings();
      Global.Configuration.WorkflowEditorConfiguration.TableFontSize = TableFontSize;
    }
    #endregion

    #endregion

    #endregion

    #region Events

    /// <summary>
    /// Raised after selection changes in tabs, workspaces and the report view.
    /// </summary>
    public event EventHandler SelectionChanged;
    /// <summary>
    /// Raised for files dropped on any workspace.
    /// </summary>
    public event FileDropEventHandler FileDrop;
    public event EventHandler SideBarExpanded;
    public event EventHandler SideBarCollapsed;
    public event EventHandler SideBarExtenderShown;
    public event EventHandler SideBarExtenderHidden;
    
    /// <summary>
    /// Invoked through the null-conditional operator, so raising it with no subscribers does
    /// nothing.
    /// </summary>
    protected virtual void OnSelectionChanged()
    {
      SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnFileDrop(FileDropEventArgs e)
    {
      FileDrop?.Invoke(this, e);
    }

    protected virtual void OnSideBarExpanded()
    {
      SideBarExpanded?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnSideBarCollapsed()
    {
      SideBarCollapsed?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnSideBarExtenderShown()
    {
      SideBarExtenderShown?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnSideBarExtenderHidden()
    {
      SideBarExtenderHidden?.Invoke(this, EventArgs.Empty);
    }

    #endregion
  }
}
