using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

#pragma warning disable 1591

namespace Editors
{
  // ---------- WORKSPACE VIEW ----------
  internal sealed partial class WorkspaceView : UserControl
  {
    /// <summary>
    /// Main window returned by GetProjectPresenter; most commands call through it without a null
    /// check, so it has to be set with SetProjectPresenter before they run.
    /// </summary>
    MainWindow mainWindow_;
    /// <summary>
    /// Workspace whose sheets and report designers every lookup walks; SetModuleWorkspace moves the
    /// event subscriptions when it is replaced.
    /// </summary>
    ModuleWorkspace moduleWorkspace_;
    /// <summary>
    /// Stays null until HideSideBar stores the column width, so ShowSideBar can restore the user's
    /// width instead of the 360 px default; LoadSettings clears it again when the side bar starts
    /// hidden.
    /// </summary>
    GridLength? _userExpandedSideBarWidth;
    /// <summary>
    /// Sheet that SetEditMode(true) put into edit mode; null whenever edit mode is off, and leaving
    /// edit mode returns early when it is already null.
    /// </summary>
    WorkspaceSheet editingSheet_;
    /// <summary>
    /// Read through IsInEditMode; SetEditMode returns at once when asked for the state it already
    /// has, so repeated SetEditMode(false) calls are cheap no-ops.
    /// </summary>
    bool isInEditMode_;
    /// <summary>
    /// Panel currently placed in PanelHost, or null when none is shown; the Is...Shown checks
    /// compare it by reference with the three panel fields.
    /// </summary>
    UserControl activePanel_;
    /// <summary>
    /// Captured on entering edit mode, which hides the side bar, so leaving it can restore the bar
    /// and SaveSettings can store the visibility the user actually chose.
    /// </summary>
    bool sideBarVisibleBeforeEdit_;
    /// <summary>
    /// Entering edit mode forces report mode off; this remembers the previous state so leaving edit
    /// mode can ask the main window to show the actions view again.
    /// </summary>
    bool reportModeBeforeEdit_;
    /// <summary>
    /// While true, ActionEditorHost holds the action editor instead of the module workspace, and
    /// commands such as MoveItemsUp are sent to the action editor.
    /// </summary>
    bool isReportMode_;
    /// <summary>
    /// Created once in the constructor; SetReportMode swaps it in and out of ActionEditorHost.
    /// </summary>
    ActionEditor actionEditor_;
    /// <summary>
    /// The three panels are created once and reused; ShowPanel and ClosePanel call ResetState on
    /// them when they are swapped out, so no state carries over to the next table.
    /// </summary>
    ChartSettingsPanel chartSettingsPanel_ = new ChartSettingsPanel();
    TableSettingsPanel tableSettingsPanel_ = new TableSettingsPanel();
    MetadataPanel metadataPanel_ = new MetadataPanel();

    /// <summary>
    /// Raised through the protected On... methods at the end of the class.
    /// </summary>
    public event EventHandler ModelChanged;
    public event ObjectActionEventHandler ObjectAction;
    public event EventHandler SheetChanged;
    public event EventHandler LayoutChanged;

    public WorkspaceView()
    {
      InitializeComponent();
      // The action editor is built after InitializeComponent so it is ready before any call to
      // SetReportMode or LoadSettings, both of which dereference it.
      SetActionEditor(new ActionEditor(this));
    }

    // --------------------------------------------------
    // Event handling
    // --------------------------------------------------
    #region --- EVENTS ---

    void _OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Recomputes the size limits of the side bar and bottom panel for every window size change.
      _UpdateGridLayout(e.NewSize.Width, e.NewSize.Height);
    }

    /// <summary>
    /// Caps the side bar width and, in edit mode, the bottom panel height so the workspace keeps
    /// room. Zero or negative sizes, which occur before the first layout pass, are ignored.
    /// Example: width 1200, splitter column 2, RightColumn.MinWidth 300, panel column 0 gives 1200
    /// - 2 - 300 - 0 - 20 = 878, so a side bar 900 px wide is shrunk to 878.
    /// </summary>
    void _UpdateGridLayout(double width, double height)
    {
      // only do this when we have valid dimensions
      if ((width <= 0) || (height <= 0))
        return;

      // side bar
      double maxSideBarWidth =
        width - SplitterColumn.ActualWidth - RightColumn.MinWidth - PanelColumn.ActualWidth - 20;
      // MaxWidth alone stops only later growth; a column already wider than the new cap is also
      // given an explicit width below.
      SideBarColumn.MaxWidth = maxSideBarWidth;
      if (SideBarColumn.ActualWidth > maxSideBarWidth)
      {
        SideBarColumn.Width = new GridLength(maxSideBarWidth);
      }

      // panel
      if (IsInEditMode() && 
          (PanelSplitter.Visibility == Visibility.Visible))
      {
        // Keeps the column bar plus 150 px for the data surface; Math.Max clamps the cap to 0 on
        // tiny windows. Example: height 700 and a column bar of 30 give a panel cap of 520.
        double maxDataSurfaceHeight = Math.Max(0, height - ColumnBar.ActualHeight - 150);
        PanelRow.MaxHeight = maxDataSurfaceHeight;
        if (PanelRow.ActualHeight > maxDataSurfaceHeight)
        {
          PanelRow.Height = new GridLength(maxDataSurfaceHeight);
        }
      }
    }

    /// <summary>
    /// Workspace-level selection requests go through the same commit-or-veto handling as sheet and
    /// report requests.
    /// </summary>
    void OnWorkspaceObjectChanging(object sender, CancelObjectEventArgs e)
    {
      HandleCancelObjectRequest(e);
    }

    void OnWorkspaceSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Charts are refreshed lazily the first time their sheet is selected; the per-sheet flag
      // stops later selections from refreshing them again.
      if (GetModuleWorkspace().GetSelectedLayout() != null)
      {
        if (!GetActiveSheet().IsChartsRefreshed())
        {
          GetActiveSheet().GetChartControls().ForEach(chartControl => chartControl.Refresh());
          GetActiveSheet().SetChartsRefreshed(true);
        }
        OnModelChanged();
      }
      // Column dialogs and the column bar belong to the previously active table, so they are
      // closed and retargeted on every selection change, even when no layout is selected.
      ColumnDialogs.CloseAll();
      ColumnBar.SetTableControl(GetActiveTableControl());
    }

    void OnSheetObjectChanging(object sender, CancelObjectEventArgs e)
    {
      HandleCancelObjectRequest(e);
    }

    void OnSheetLayoutChanged(object sender, EventArgs e)
    {
      // A layout change can change which table control is active, so the column bar is retargeted
      // before the edit panel and listeners are told.
      ColumnBar.SetTableControl(GetActiveTableControl());
      NotifyEditingChanged();
      OnModelChanged();
    }

    void OnSheetObjectRenaming(object sender, NoteEventArgs e)
    {
      // The rename is cancelled whenever RenameModelObject returns false, which includes the case
      // where the object is not a ModelObject, because the cast yields null.
      e.Cancel = !RenameModelObject(e.Object as ModelObject, e.GetNewName());
    }

    void OnSheetObjectAction(object sender, ObjectActionEventArgs e)
    {
      OnObjectAction(e);
    }

    void OnReportObjectChanging(object sender, CancelObjectEventArgs e)
    {
      HandleCancelObjectRequest(e);
    }

    void OnReportLayoutChanged(object sender, EventArgs e)
    {
      OnModelChanged();
    }

    void OnReportObjectModified(object sender, ObjectEventArgs e)
    {
      GetProjectPresenter().RefreshStatusBar(false);
    }

    void OnDetailsModifiedChanged(object sender, EventArgs e)
    {
      // The splitter grip and the bottom border of the side bar are shown only while the details
      // content holds unsaved modifications.
      _SetSideSplitterGripVisible(DetailsPanel.IsContentModified());
    }

    void OnDetailsContentChanged(object sender, EventArgs e)
    {
      GetProjectPresenter().RefreshStatusBar(false);
    }

    /// <summary>
    /// Maximizing moves DetailsPanel out of the canvas grid into MainDock in place of the workspace
    /// grid. It is removed from its old parent first because a WPF element can have only one
    /// logical parent.
    /// </summary>
    void OnDetailsMaximized(object sender, EventArgs e)
    {
      CanvasGrid.Children.Remove(DetailsPanel);
      MainDock.Children.Remove(WorkspaceGrid);
      MainDock.Children.Add(DetailsPanel);
      OnSheetChanged();
    }

    void OnDetailsRestored(object sender, EventArgs e)
    {
      // Reverses the maximize swap and puts the panel back into cell 0,0 of the canvas grid with a
      // span of one row and one column.
      MainDock.Children.Remove(DetailsPanel);
      MainDock.Children.Add(WorkspaceGrid);
      WpfUtil.AddToGrid(DetailsPanel, CanvasGrid, 0, 0, 1, 1);
      OnLayoutChanged();
    }

    void OnModuleBarExpanded(object sender, EventArgs e)
    {
      // UpdateLayout forces a measure and arrange pass so ActualWidth and the column widths
      // reflect the expanded bar before the caps are recomputed.
      UpdateLayout();
      _UpdateGridLayout(ActualWidth, ActualHeight);
    }

    void OnModuleBarCollapsed(object sender, EventArgs e)
    {
      // Same forced layout pass as on expand, so the caps use the sizes after the bar has
      // collapsed.
      UpdateLayout();
      _UpdateGridLayout(ActualWidth, ActualHeight);
    }

    void _OnToolMouseMove(object sender, MouseEventArgs e)
    {
      // FindResource throws when the key is missing, so both brush resources must exist in the
      // control's resource scope.
      _SetToolGroupBackgroundToNormalBrush((Brush)FindResource("ActiveOrSelectedBackgroundBrush"));
    }
    
    void _OnToolMouseLeave(object sender, MouseEventArgs e)
    {
      _SetToolGroupBackgroundToNormalBrush((Brush)FindResource("HighlightedBackgroundBrush"));
    }

    void _OnShowSideBarClicked(object sender, EventArgs e)
    {
      ShowSideBar();
    }

    void _OnHideSideBarClicked(object sender, EventArgs e)
    {
      HideSideBar();
    }

    void OnMetadataDatasetChanged(object sender, EventArgs e)
    {
      GetProjectPresenter().RefreshStatusBar(false);
    }

    #endregion

    // --------------------------------------------------
    // Accessors
    // --------------------------------------------------
    #region --- ACCESSORS ---

    public MainWindow GetProjectPresenter()
    {
      return mainWindow_;
    }

    public void SetProjectPresenter(MainWindow window)
    {
      mainWindow_ = window;
    }

    public Project GetCurrentProject()
    {
      // Returns null when there is no main window or no open project, so callers can test one
      // value.
      MainWindow mainWindow = GetProjectPresenter();
      return (mainWindow == null) ? null : mainWindow.GetCurrentProject();
    }

    public Module GetCurrentModule()
    {
      Project project = GetCurrentProject();
      // Null when no project is open; many commands below call GetCurrentModule().AutoRun directly
      // and rely on a module being present.
      return (project == null) ? null : project.SelectedModule;
    }

    public ModuleWorkspace GetModuleWorkspace()
    {
      return moduleWorkspace_;
    }

    public void SetModuleWorkspace(ModuleWorkspace workspace)
    {
      // Handlers are removed from the old workspace before it is replaced, so a discarded
      // workspace cannot keep calling into this view.
      if (moduleWorkspace_ != null)
      {
        UnsubscribeWorkspace(moduleWorkspace_);
      }
      moduleWorkspace_ = workspace;
      // In report mode the host keeps showing the action editor; SetReportMode(false) puts the
      // workspace back into the host later.
      if (!isReportMode_)
      {
        ActionEditorHost.Child = moduleWorkspace_;
      }
      // Null is accepted and leaves the view detached from any workspace.
      if (moduleWorkspace_ != null)
      {
        SubscribeWorkspace(moduleWorkspace_);
      }
    }

    public void SubscribeWorkspace(ModuleWorkspace workspace)
    {
      // Must be paired with UnsubscribeWorkspace, which removes the same two handlers.
      workspace.AddObjectChanging(OnWorkspaceObjectChanging);
      workspace.SelectionChanged += OnWorkspaceSelectionChanged;
    }

    public void UnsubscribeWorkspace(ModuleWorkspace workspace)
    {
      workspace.RemoveObjectChanging(OnWorkspaceObjectChanging);
      workspace.SelectionChanged -= OnWorkspaceSelectionChanged;
    }

    public void SubscribeSheet(ReportLayout layout)
    {
      // Hooks both halves of a layout, its sheet and its report designer; UnsubscribeSheet removes
      // exactly the same seven handlers.
      WorkspaceSheet sheet = layout.GetSheet();
      sheet.AddObjectChanging(OnSheetObjectChanging);
      sheet.AddLayoutChanged(OnSheetLayoutChanged);
      sheet.AddObjectRenaming(OnSheetObjectRenaming);
      sheet.AddObjectAction(OnSheetObjectAction);
      ReportDesignerControl designer = layout.GetReportDesigner();
      designer.AddObjectChanging(OnReportObjectChanging);
      designer.AddLayoutChanged(OnReportLayoutChanged);
      designer.AddObjectModified(OnReportObjectModified);
    }

    public void UnsubscribeSheet(ReportLayout layout)
    {
      // Mirror of SubscribeSheet, run before a layout is discarded.
      WorkspaceSheet sheet = layout.GetSheet();
      sheet.RemoveObjectChanging(OnSheetObjectChanging);
      sheet.RemoveLayoutChanged(OnSheetLayoutChanged);
      sheet.RemoveObjectRenaming(OnSheetObjectRenaming);
      sheet.RemoveObjectAction(OnSheetObjectAction);
      ReportDesignerControl designer = layout.GetReportDesigner();
      designer.RemoveObjectChanging(OnReportObjectChanging);
      designer.RemoveLayoutChanged(OnReportLayoutChanged);
      designer.RemoveObjectModified(OnReportObjectModified);
    }

    #endregion

    // --------------------------------------------------
    // Methods - refreshing
    // --------------------------------------------------
    #region --- REFRESH METHODS ---

    public bool CanShowSheet()
    {
      // A sheet can be shown only when one is selected and bound to a group.
      if (GetActiveSheet() == null || GetActiveSheet().GetGroup() == null)
      {
        return false;
      }

      // While a chart control is being edited the sheet view is not offered.
      if (IsInEditMode() && (GetEditingObject() is ChartControl))
      {
        return false;
      }

      return true;
    }

    public void ApplyTableEdit(bool showBlank)
    {
      // Refresh is suppressed while the active action is deselected so DetailsPanel does not
      // rebuild for that intermediate state, then the blank pane is shown or not as requested and
      // the side bar made visible.
      GetProjectPresenter().CollapseEditor(true);
      DetailsPanel.SetRefreshSuppressed(true);
      SetActiveActionSelected(false);
      DetailsPanel.SetRefreshSuppressed(false);
      DetailsPanel.ShowBlank(showBlank);
      SetSideBarVisible(true);
    }

    public void RefreshActionButtons()
    {
      // Walks every sheet, table control and action button to re-render images and tooltips, so
      // the cost grows with the total number of actions in the module.
      foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
      {
        foreach (WorkspaceTableControl tableControl in sheet.GetTableControls())
        {
          foreach (ActionPopup actionButton in tableControl.ActionButtons)
          {
            GridMath.RefreshImage(actionButton);
            GridMath.RefreshToolTip(actionButton);
          }
        }
      }
    }

    /// <summary>
    /// Brings every view of one action up to date after it changed. Chart actions refresh the chart
    /// control that owns them and an open chart editor; other actions refresh their table's button,
    /// the table and column dialogs when the action is active or feeds the active action, open
    /// menus and popups, and the details action host. Report elements and the edit panel are then
    /// updated.
    /// </summary>
    public void RefreshActionState(ActionBase action, bool refreshEditor)
    {
      ChartAction chartAction = action as ChartAction;
      if (chartAction != null)
      {
        foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
        {
          foreach (ChartControl chartControl in sheet.GetChartControls())
          {
            // Charts are matched through their action; the break stops at the first match in each
            // sheet, but the outer loop keeps searching the remaining sheets.
            if (chartControl.GetChart().Action == action)
            {
              chartControl.Refresh();
              break;
            }
          }
        }
        if (DetailsPanel.IsChartEditor() && DetailsPanel.GetChartEditor().GetChart() == chartAction.Chart)
        {
          DetailsPanel.RefreshContent();
        }
      }
      else
      {
        WorkspaceTableControl tableControl = FindTableControl(action.Table);
        if (tableControl != null)
        {
          ActionPopup actionButton = tableControl.FindActionButton(action);
          if (actionButton != null)
          {
            GridMath.RefreshImage(actionButton);
            // A custom image is applied after RefreshImage so it replaces the generated one;
            // swapping the two calls would lose the custom image.
            if (OptionLists.HasCustomImage(action))
            {
              actionButton.Image = OptionLists.GetImage(action);
            }
            // The table displays its active action's output, so that output is refreshed; column
            // dialogs are closed and refreshed only when this table is the one being shown.
            if (action == tableControl.ActiveAction)
            {
              tableControl.Refresh();
              if (tableControl == GetActiveTableControl())
              {
                ColumnDialogs.CloseAll();
                ColumnDialogs.RefreshActive();
              }
            }
            else if (tableControl.ActiveAction.CausesSideEffects && ReportRefresher.IsUpstreamOf(action, tableControl.ActiveAction))
            {
              // Reached when the table's active action causes side effects and the changed action
              // lies upstream of it, so the displayed output may be stale too; open column dialogs
              // are refreshed but left open here.
              tableControl.Refresh();
              if (tableControl == GetActiveTableControl())
              {
                ColumnDialogs.RefreshActive();
              }
            }
            // An open action menu showing this action is refreshed in place rather than closed.
            ActionMenu actionMenu = ActionPopup.GetOpenMenu();
            if (actionMenu != null && actionMenu.IsOpen && actionMenu.GetAction() == action)
            {
              actionMenu.RefreshContent();
            }
          }
          // In report mode a table's content appears through the popup host, and that popup only
          // reflects the table's last action, so it is refreshed only for that action and only
          // when it is open on this table.
          if (IsReportMode())
          {
            if (action == action.Table.LastAction
              && GetActionEditor().FindTableItem(action.Table) != null
              && ActionPopupHost.GetCurrent() != null
              && ActionPopupHost.GetCurrent().IsOpen
              && ActionPopupHost.GetCurrent().ModelObject == action.Table)
            {
              ActionPopupHost.GetCurrent().RefreshContent();
            }
          }
          else if (TablePopup.GetCurrent() != null
            && TablePopup.GetCurrent().IsOpen
            && TablePopup.GetCurrent().ModelObject == action.Table)
          {
            TablePopup.GetCurrent().RefreshContent();
          }
        }
        // The details host is refreshed when it shows this action, and again when it shows a
        // side-effecting action downstream of it; both conditions can hold, in which case
        // RefreshAction runs twice.
        if (DetailsPanel.IsActionHost())
        {
          if (DetailsPanel.GetActionHost().GetAction() == action)
          {
            DetailsPanel.GetActionHost().RefreshAction(refreshEditor);
          }
          if (DetailsPanel.GetActionHost().GetAction().CausesSideEffects
            && ReportRefresher.IsUpstreamOf(action, DetailsPanel.GetActionHost().GetAction()))
          {
            DetailsPanel.GetActionHost().RefreshAction(refreshEditor);
          }
        }
      }

      // A shown report element displays its parent's last action, so only a change to that action
      // needs the element redrawn.
      if (IsReportShown() && action == action.Parent.LastAction)
      {
        ReportElement element = FindObjectPopup(action.Parent);
        if (element != null)
        {
          element.RefreshElement();
        }
      }
      // Edit-panel messages depend on the active action, so they are refreshed when that action
      // changed.
      if (GetActiveAction() == action)
      {
        NotifyEditingChanged();
      }
    }

    public void RefreshSheetLayouts()
    {
      // Sheet layouts are left untouched while in edit mode; only the non-editing state refreshes
      // them.
      if (!IsInEditMode())
      {
        foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
        {
          sheet.RefreshLayout();
        }
      }
    }

    public void RefreshObjectControls()
    {
      foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
      {
        foreach (WorkspaceObjectControl objectControl in sheet.GetObjectControls())
        {
          objectControl.Refresh();
        }
      }
    }

    public void RefreshReportViews()
    {
      if (IsReportShown())
      {
        foreach (ReportDesignerControl designer in GetModuleWorkspace().GetReportDesigners())
        {
          designer.UpdatePageLayout();
        }
      }
    }

    /// <summary>
    /// Collects the object controls that use any of the given meta columns into a set, so a control
    /// using several changed columns is refreshed once. Example: a table using columns A and B,
    /// both changed, is added once and its columns rebuilt once. Table controls rebuild their grid
    /// columns only; other controls get a full Refresh.
    /// </summary>
    public void RefreshMetaColumnUsers(IEnumerable<MetaColumn> metaColumns)
    {
      HashSet<WorkspaceObjectControl> users = new HashSet<WorkspaceObjectControl>();
      foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
      {
        foreach (WorkspaceObjectControl objectControl in sheet.GetObjectControls())
        {
          foreach (MetaColumn metaColumn in metaColumns)
          {
            if (objectControl.UsesMetaColumn(metaColumn) && !users.Contains(objectControl))
            {
              users.Add(objectControl);
            }
          }
        }
      }
      foreach (WorkspaceObjectControl user in users)
      {
        WorkspaceTableControl tableControl = user as WorkspaceTableControl;
        if (tableControl != null)
        {
          tableControl.DataGrid.RefreshColumns();
        }
        else
        {
          user.Refresh();
        }
      }
    }

    public void ApplyMetaColumnChange(IEnumerable<MetaColumn> metaColumns)
    {
      RefreshMetaColumnUsers(metaColumns);
      // The chart settings panel is only open in edit mode, so its column list is refreshed only
      // then.
      if (IsInEditMode())
      {
        ChartSettingsPanel chartSettings = activePanel_ as ChartSettingsPanel;
        if (chartSettings != null)
        {
          chartSettings.RefreshColumns();
        }
      }
    }

    /// <summary>
    /// Applies a column width change everywhere the meta column is drawn: sheet table controls,
    /// table elements in every report designer, and open column dialogs.
    /// </summary>
    public void ResizeMetaColumn(MetaColumn mc)
    {
      foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
      {
        foreach (WorkspaceTableControl tableControl in sheet.GetTableControls())
        {
          if (tableControl.UsesMetaColumn(mc))
          {
            tableControl.ResizeColumn(mc);
          }
        }
      }

      foreach (ReportDesignerControl designer in GetModuleWorkspace().GetReportDesigners())
      {
        foreach (TableElement element in designer.GetTableElements())
        {
          if (element.UsesMetaColumn(mc))
          {
            element.ResizeColumn(mc);
          }
        }
      }

      ColumnDialogs.ResizeColumn(mc);
    }

    public void RefreshSheetHeaders()
    {
      foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
      {
        sheet.RefreshHeaders();
      }
    }

    public void RecalculateAction(ActionBase action)
    {
      // Null is ignored so callers can pass the active action without checking.
      if (action == null)
      {
        return;
      }
      // Invalidates the action and everything that depends on it; nothing runs here, the controls
      // and status only show the stale state. RecalculateAndRun adds the run step.
      ModelServices.InvalidateDependentActions(action.Module, action);
      RefreshObjectControls();
      RefreshActionButtons();
      GetProjectPresenter().RefreshActionCountStatus(true);
      GetProjectPresenter().RefreshErrorStatus(true);
      NotifyEditingChanged();
    }

    public void RecalculateAndRun(ActionBase action)
    {
      RecalculateAction(action);
      // With AutoRun on, the invalidated actions are run immediately; otherwise they wait for a
      // manual run.
      if (GetCurrentModule().AutoRun)
      {
        AutoRunner.RunPending();
      }
    }

    public void RunModule()
    {
      GetModuleWorkspace().RunModule();
    }

    public void ClearSheetSelection()
    {
      // Null-conditional, so this is a no-op when no sheet is selected.
      GetActiveSheet()?.ClearSelection();
    }

    public void AddSheetObject(TablePopup popup)
    {
      GetActiveSheet().AddObject(popup);
    }

    void BringActiveActionIntoView()
    {
      // Scrolls to the active action's button when it is visible, otherwise to the whole table
      // control; without an active table or button nothing happens.
      if (GetActiveTableControl() != null && GetActiveTableControl().ActiveActionButton != null)
      {
        if (GetActiveTableControl().ActiveActionButton.IsVisible)
        {
          GetActiveTableControl().ActiveActionButton.BringIntoView();
          return;
        }
        GetActiveTableControl().BringIntoView();
      }
    }

    #endregion

    // --------------------------------------------------
    // Methods - selection
    // --------------------------------------------------
    #region --- SELECTION METHODS ---

    /// <summary>
    /// Selects the sheet and table which contain the supplied action
    /// </summary>
    /// <param name="action">The action.</param>
    public bool SelectAction(ActionBase action)
    {
      // Returns true when the action ended up selected or was already being shown, false when it
      // was rejected, the details panel refused to save, or an exception occurred.
      if (action == null)
        return false;

      try
      {
        // the action must belong to the selected project
        if (!MorphUtil.ActionBelongsToModel(action, GetCurrentProject()))
        {
          // The error is shown and false returned without touching the current selection.
          MessageService.ShowError(StringUtil.AppendIfNotEndsWith("Selected action does not belong to " +
            "currently opened model \"" + action.LongDisplayName,
            "\", check for errors in the module configuration.", false),
            this);
          return false;
        }

        // Table actions are shown on sheets, so the actions view and results view are hidden and
        // the action's module selected before anything is located.
        if (IsReportMode())
        {
          GetProjectPresenter().HideActionsView();
        }
        ModuleBar.SelectModule(action.Module);
        if (IsReportShown())
        {
          GetProjectPresenter().HideResultsView();
        }

        // Edit mode is left when the object being edited is not the one that holds the action: for
        // chart actions the chart, for other actions the table.
        if (IsInEditMode())
        {
          ChartAction chartAction = action as ChartAction;
          if ((chartAction != null) && (GetActiveModelObject() != chartAction.Chart))
          {
            SetEditMode(false);
          }
          else if ((chartAction == null) && (GetActiveModelObject() != action.Table))
          {
            SetEditMode(false);
          }
        }

        // if this is the active action of the active table, we're done
        if ((GetActiveAction() == action) && (IsActiveActionSelected()))
        {
          // Already selected: the view is only scrolled to the action and the details panel
          // switched to the data connector action.
          BringActiveActionIntoView();
          DetailsPanel.ShowDataConnectorAction();
          return true;
        }

        // nothing to do, we are looking at the target chart
        ChartAction chartAction2 = action as ChartAction;
        if (chartAction2 != null && GetActiveModelObject() == chartAction2.Chart)
        {
          return true;
        }

        // save changes if possible
        bool? saveSucceeded = DetailsPanel.ApplyContentState(true);
        if (saveSucceeded == false)
          return false;

        ChartAction chartAction3 = action as ChartAction;
        if (chartAction3 != null)
        {
          // Chart actions activate their chart control; other actions activate their table, select
          // the action with its active range, and scroll to its button.
          SetActiveObjectControl(FindObjectControl(chartAction3.Chart));
          GetActiveObjectControl().BringIntoView();
        }
        else
        {
          SetActiveObjectControl(FindTableControl(action.Table));
          SelectActiveAction(action, true);
          BringActiveActionIntoView();
        }

        return true;
      }
      catch (Exception ex)
      {
        // Any failure during selection is reported and treated as not selected.
        CommandContext.ShowError(ex, ResourceLookup.GetString(167642443));
        return false;
      }
    }

    /// <summary>
    /// Selects the sheet which contains the supplied object
    /// </summary>
    /// <param name="modelObject">The model object.</param>
    public bool SelectModelObject(ModelObject modelObject)
    {
      // The results view is hidden first, even when the object is already active.
      if (IsReportShown())
      {
        GetProjectPresenter().HideResultsView();
      }
      
      if (GetActiveModelObject() == modelObject)
      {
        return true;
      }

      // save changes if possible
      bool? saveSucceeded = DetailsPanel.ApplyContentState(true);
      if (saveSucceeded == false)
        return false;

      // When no control shows the object, FindObjectControl returns null and the active control of
      // the current sheet is cleared.
      SetActiveObjectControl(FindObjectControl(modelObject));

      return true;
    }

    public bool HasUncalculatedActions()
    {
      // False when no module is loaded, so the command is disabled rather than failing.
      return (
        GetCurrentModule() != null
        &&
        !GetCurrentModule().AllActionsCalculated);
    }

    public bool CanRunActiveAction()
    {
      return (GetActiveAction() != null
        &&
        !GetActiveAction().IsDisabled);
    }

    public void RunActiveAction()
    {
      RunAction(GetActiveAction());
    }

    public void RunAction(ActionBase actionBase)
    {
      // Null and disabled actions are ignored.
      if (actionBase == null || actionBase.IsDisabled)
      {
        return;
      }
      // An action whose output is still valid is invalidated together with its dependents first,
      // so AutoRunner computes it again instead of keeping the old result.
      HistoryRecorder.RecordRun(actionBase);
      if (actionBase.IsOutputValid)
      {
        RecalculateAction(actionBase);
      }
      AutoRunner.RunAction(actionBase);
    }

    public bool CanRecalculateActions()
    {
      // Requires a module that has actions and a details panel whose width is not fixed.
      return GetCurrentModule() != null
        && ListHelper.HasItems(GetCurrentModule().Actions)
        && !DetailsPanel.IsWidthFixed();
    }

    public bool CanFitActiveColumns()
    {
      return GetActiveTableControl() != null && GetActiveTableControl().CanFitColumns;
    }

    public WorkspaceObjectControl FindObjectControl(ModelObject modelObject)
    {
      // Sheets are searched in order and the first sheet with a match wins; SingleOrDefault throws
      // if one sheet holds two controls for the same object. Returns null when no sheet shows it.
      WorkspaceObjectControl objectControl = null;
      foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
      {
        objectControl = sheet.GetObjectControls().SingleOrDefault(control => control.ModelObject == modelObject);
        if (objectControl != null)
        {
          break;
        }
      }
      return objectControl;
    }

    public WorkspaceTableControl FindTableControl(Table table)
    {
      // Null both when the object has no control and when its control is not a table control.
      return FindObjectControl(table) as WorkspaceTableControl;
    }

    public ReportElement FindObjectPopup(ModelObject modelObject)
    {
      // The designer is found through the object's group; null when that group has no report
      // designer.
      ReportDesignerControl designer = FindReportSheet(modelObject.Group);
      if (designer != null)
      {
        return designer.FindElementForModel(modelObject);
      }
      return null;
    }

    public ReportElement FindReportPopup(ReportObject reportObject)
    {
      ReportDesignerControl designer = FindReportSheet(reportObject.Group);
      if (designer != null)
      {
        return designer.FindElement(reportObject);
      }
      return null;
    }

    public ReportDesignerControl FindReportSheet(Group group)
    {
      // Throws if two report designers are bound to the same group.
      return GetModuleWorkspace().GetReportDesigners().SingleOrDefault(designer => designer.GetGroup() == group);
    }

    public WorkspaceSheet FindSheetForObject(ModelObject modelObject)
    {
      // Returns the first sheet holding a control for the object, or null.
      WorkspaceSheet result = null;
      foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
      {
        if (sheet.GetObjectControls().Any(control => control.ModelObject == modelObject))
        {
          result = sheet;
          break;
        }
      }
      return result;
    }

    public WorkspaceSheet FindSheetByGroup(Group group)
    {
      // Throws if two sheets are bound to the same group.
      return GetModuleWorkspace().GetSheets().SingleOrDefault(sheet => sheet.GetGroup() == group);
    }

    public List<ChartControl> FindChartsForTable(Table table)
    {
      // Gathers charts fed by the table from every sheet; an empty list, not null, when there are
      // none.
      List<ChartControl> result = new List<ChartControl>();
      foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
      {
        IEnumerable<ChartControl> charts = sheet.GetChartControls().Where(chartControl => chartControl.GetChart().SourceTable == table);
        if (charts.Any())
        {
          result.AddRange(charts);
        }
      }
      return result;
    }

    public ReportLayout GetSelectedSheetItem()
    {
      return GetModuleWorkspace().GetSelectedLayout();
    }

    public void SetSelectedSheetItem(ReportLayout layout)
    {
      GetModuleWorkspace().SetSelectedLayout(layout);
    }

    public WorkspaceSheet GetActiveSheet()
    {
      // Null when there is no workspace or no selected layout; most null-conditional accessors
      // below rely on this.
      if (GetModuleWorkspace() != null && GetModuleWorkspace().GetSelectedLayout() != null)
      {
        return GetModuleWorkspace().GetSelectedLayout().GetSheet();
      }
      return null;
    }

    public void SetActiveSheet(WorkspaceSheet sheet)
    {
      // Maps a sheet to its layout; a sheet without a layout selects null.
      SetSelectedSheetItem(GetModuleWorkspace().GetLayouts().SingleOrDefault(layout => layout.GetSheet() == sheet));
    }

    public ModelObject GetActiveModelObject()
    {
      // Null when there is no active sheet or no active control on it.
      return GetActiveObjectControl()?.ModelObject;
    }

    public void SetActiveModelObject(ModelObject modelObject)
    {
      // Null clears the active control instead of searching for it.
      if (modelObject != null)
      {
        SetActiveObjectControl(FindObjectControl(modelObject));
        return;
      }
      SetActiveObjectControl(null);
    }

    public WorkspaceObjectControl GetActiveObjectControl()
    {
      return GetActiveSheet()?.GetActiveObjectControl();
    }

    public void SetActiveObjectControl(WorkspaceObjectControl objectControl)
    {
      // The control's own sheet is selected first so it is activated on the sheet that owns it;
      // null only clears the active control of the current sheet.
      if (objectControl != null)
      {
        SetActiveSheet(objectControl.Workspace);
      }
      if (GetActiveSheet() != null)
      {
        GetActiveSheet().SetActiveObjectControl(objectControl);
      }
    }

    public Cell GetActiveCell()
    {
      return GetActiveTableControl()?.ActiveCell;
    }

    public string GetActiveColumnName()
    {
      if (GetActiveTableControl() != null)
      {
        return GetActiveTableControl().ActiveColumnName;
      }
      // An empty string, not null, when no table is active.
      return string.Empty;
    }

    public ColumnFormat GetActiveColumnFormat()
    {
      if (GetActiveTableControl() != null)
      {
        return GetActiveTableControl().ActiveColumnFormat;
      }
      // The default ColumnFormat value when no table is active.
      return default(ColumnFormat);
    }

    public Table GetActiveTable()
    {
      // Null when the active object is a chart or nothing is active.
      return GetActiveModelObject() as Table;
    }

    public WorkspaceTableControl GetActiveTableControl()
    {
      return GetActiveObjectControl() as WorkspaceTableControl;
    }

    public ChartControl GetActiveChartControl()
    {
      return GetActiveObjectControl() as ChartControl;
    }

    public Group GetCurrentGroup()
    {
      return GetModuleWorkspace().GetCurrentGroup();
    }

    public void SetCurrentGroup(Group group)
    {
      GetModuleWorkspace().SetCurrentGroup(group);
    }

    public void MoveItemsUp()
    {
      // In report mode the action editor owns the ordering of items; otherwise the workspace does.
      // MoveItemsDown, RefreshSheetSelection and StartEditingTitle2 route the same way.
      if (IsReportMode())
      {
        GetActionEditor().MoveItemsUp();
        return;
      }
      GetModuleWorkspace().MoveItemsUp();
    }

    public void MoveItemsDown()
    {
      if (IsReportMode())
      {
        GetActionEditor().MoveItemsDown();
        return;
      }
      GetModuleWorkspace().MoveItemsDown();
    }

    public void RefreshSheetSelection()
    {
      if (IsReportMode())
      {
        GetActionEditor().RefreshSelection();
        return;
      }
      GetActiveSheet()?.RefreshSelection();
    }

    public void StartEditingTitle2()
    {
      if (IsReportMode())
      {
        GetActionEditor().StartEditingTitle();
        return;
      }
      GetActiveObjectControl()?.StartEditingTitle();
    }

    /// <summary>
    /// Gets the active action of the active table
    /// </summary>
    public ActionBase GetActiveAction()
    {
      return GetActiveTableControl()?.ActiveAction;
    }

    public void SelectActiveAction(ActionBase action, bool? activeRange)
    {
      // Activates the action's table first when another table, or no table, is active.
      if ((GetActiveTableControl() == null) || (GetActiveTableControl().Table != action.Table))
      {
        SetActiveObjectControl(FindTableControl(action.Table));
      }

      // Null-conditional because the action's table may have no control, in which case nothing is
      // selected.
      GetActiveTableControl()?.SetActiveAction(action, activeRange);
    }
    
    public bool IsActiveActionSelected()
    {
      return ((GetActiveTableControl() != null) && (GetActiveTableControl().IsActiveActionSelected));
    }

    public void SetActiveActionSelected(bool isActiveActionSelected)
    {
      if (GetActiveTableControl() != null)
      {
        // Ignored when no table is active.
        GetActiveTableControl().IsActiveActionSelected = isActiveActionSelected;
      }
    }

    public List<ActionBase> GetSelectedActions()
    {
      if (GetActiveTableControl() != null)
      {
        // Null rather than an empty list when no table is active; HasCopiedActions copes with both
        // through IsListNullOrEmpty.
        return GetActiveTableControl().SelectedActions;
      }
      return null;
    }

    public bool HasSelectedActions()
    {
      return ((GetActiveTableControl() != null) && (GetActiveTableControl().HasSelectedActions));
    }

    public bool HasMultipleSelectedActions()
    {
      // True only for a selection of two or more actions.
      return GetActiveTableControl() != null
        && (GetActiveTableControl().HasSelectedActions && GetActiveTableControl().SelectedActions.Count > 1);
    }

    /// <summary>
    /// Lets the details panel commit or refuse its pending edits before a selection request is
    /// honoured. ApplyContentState returns null when the request may go ahead unchanged, false to
    /// block it, and true when this method must apply it. In the last two cases e.Cancel is set, so
    /// the originator never applies the change itself, and with true the selection is performed
    /// here by the object's type.
    /// </summary>
    public void HandleCancelObjectRequest(CancelObjectEventArgs e)
    {
      // The selection request is recorded before it is accepted or refused.
      HistoryRecorder.RecordSelection(e.Object);

      bool commitChanges;
      // Reselecting the current layout or picking a single cell commits pending edits; the cell
      // arrives as a tuple of its table control and the two indices later passed to SelectCell.
      if ((e.Object is ReportLayout && GetSelectedSheetItem() == e.Object)
        || e.Object is Tuple<WorkspaceTableControl, int, int>)
      {
        commitChanges = true;
      }
      else if (e.Object == null)
      {
        // A request to clear the selection commits only when the details panel shows its fallback
        // pane.
        commitChanges = DetailsPanel.IsFallbackPane();
      }
      else
      {
        commitChanges = false;
      }

      bool? result = DetailsPanel.ApplyContentState(commitChanges);
      // Cancelled whenever the panel returned true or false, so the original control does not act
      // on top of what happens here.
      e.Cancel = result.HasValue;
      if (result != true)
      {
        return;
      }

      // The type checks run in order and the first match applies the selection and returns.
      ActionBase action = e.Object as ActionBase;
      if (action != null)
      {
        SelectActiveAction(action, true);
        return;
      }
      WorkspaceTableControl tableControl = e.Object as WorkspaceTableControl;
      if (tableControl != null)
      {
        SetActiveObjectControl(tableControl);
        // Selecting the table control itself deselects its active action, so the table rather than
        // an action is shown in the details panel.
        SetActiveActionSelected(false);
        return;
      }
      ChartControl chartControl = e.Object as ChartControl;
      if (chartControl != null)
      {
        SetActiveObjectControl(chartControl);
        return;
      }
      ReportLayout layout = e.Object as ReportLayout;
      if (layout != null)
      {
        SetSelectedSheetItem(layout);
        return;
      }
      TablePopup popup = e.Object as TablePopup;
      if (popup != null)
      {
        AddSheetObject(popup);
        return;
      }
      Tuple<WorkspaceTableControl, int, int> cell = e.Object as Tuple<WorkspaceTableControl, int, int>;
      if (cell != null)
      {
        SetActiveObjectControl(cell.Item1);
        cell.Item1.DataGrid.SelectCell(cell.Item2, cell.Item3);
        return;
      }
      Chart chart = e.Object as Chart;
      if (chart != null)
      {
        // Charts, series and categories are looked up on the active sheet only, and the chart
        // element selection is cleared or set to the series or category.
        SetActiveObjectControl(GetActiveSheet().FindObjectControl(chart));
        GetActiveChartControl().SelectChartElement(null);
        return;
      }
      Series series = e.Object as Series;
      if (series != null)
      {
        SetActiveObjectControl(GetActiveSheet().FindObjectControl(series.Chart));
        GetActiveChartControl().SelectChartElement(series);
        return;
      }
      Category category = e.Object as Category;
      if (category != null)
      {
        SetActiveObjectControl(GetActiveSheet().FindObjectControl(category.Chart));
        GetActiveChartControl().SelectChartElement(category);
        return;
      }
      // A null object clears the active control on the current sheet.
      if (e.Object == null)
      {
        SetActiveObjectControl(null);
      }
    }

    #endregion

    // --------------------------------------------------
    // Methods - editing commands
    // --------------------------------------------------
    #region --- EDITING COMMANDS ---

    public bool RenameModelObject(ModelObject modelObject, string newName)
    {
      // Returns false for null or on failure; OnSheetObjectRenaming uses the result to cancel the
      // title edit.
      if (modelObject == null)
      {
        return false;
      }
      try
      {
        // The old name is read before RenameObject changes it, so the history and the published
        // change carry both names.
        string oldName = modelObject.Name;
        RenameObject(modelObject, newName);
        HistoryRecorder.RecordRename(oldName, newName, GetCurrentModule().DisplayName);
        ChangeNotifier.Publish(new ObjectRenamedChange(modelObject, oldName, newName));
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
        return true;
      }
      catch (Exception ex)
      {
        // Failures are written to the history log and shown, and the title edit is cancelled
        // through the false result.
        HistoryRecorder.RecordError(ex, null);
        MessageService.ShowError(ex.Message, this);
        return false;
      }
    }

    public bool CanEditTitle()
    {
      // Titles are not editable while the report is shown.
      return !IsReportShown() && GetActiveObjectControl() != null;
    }

    public void EditActiveTitle()
    {
      if (GetActiveObjectControl() is WorkspaceTableControl)
      {
        RemoveActiveTable();
        return;
      }
      if (GetActiveObjectControl() is ChartControl)
      {
        RemoveActiveChart();
      }
    }

    public void AddTable(bool inNewGroup)
    {
      try
      {
        Table sourceTable = GetActiveTable();
        // Without an active table, a module's only table is used as the source.
        if (sourceTable == null && GetCurrentModule().Tables.Count == 1)
        {
          sourceTable = GetCurrentModule().Tables[0];
        }
        Group newGroup = null;
        if (inNewGroup)
        {
          // Prompting for a group name; cancelling the dialog returns before anything is created.
          // The name is made unique among the module's groups, the group appended at the end (-1)
          // and made current, and its sheet laid out so it can receive the new object.
          string groupName = ReportRefresher.GetNewGroupName(GetCurrentModule());
          if (!InputDialog.Show(ref groupName, ResourceLookup.GetString(167643826), 0, true, false,
            ResourceLookup.GetString(167643813), ResourceLookup.GetString(167643792), Window.GetWindow(this)))
          {
            return;
          }
          newGroup = new Group(ReportRefresher.MakeUniqueName(groupName, GetCurrentModule().Groups.Names, false));
          GetModuleWorkspace().InsertGroup(newGroup, -1);
          SetCurrentGroup(newGroup);
          GetActiveSheet().UpdateLayout();
        }
        Point? anchor = null;
        if (sourceTable != null && !inNewGroup)
        {
          // The anchor sits right of the source table, aligned with its top. Example: Left 100,
          // Width 300, Top 40 gives (400, 40). No anchor is used in a new group.
          anchor = new Point(sourceTable.Left + sourceTable.Width, sourceTable.Top);
        }
        Chart chart = GridMath.CreateChart(GetActiveSheet(), null, null, ResourceLookup.GetString(167745249), anchor);
        chart.SourceTable = sourceTable;
        HistoryRecorder.RecordAddChart(chart, sourceTable, newGroup);
        AddChartControl(chart, false);
        ChangeNotifier.Publish(new ChartAddedChange(chart, newGroup));
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643881));
      }
    }

    public void RemoveActiveChart()
    {
      try
      {
        // Undo and change data are taken from the active chart before RemoveChart, which
        // afterwards activates another control, so the chart cannot be read from the active
        // control again later.
        HistoryRecorder.RecordRemoveChart(GetActiveChartControl().GetChart());
        ChangeNotifier.Publish(new ChartRemovedChange(GetActiveChartControl().GetChart()));
        RemoveChart(GetActiveChartControl().GetChart());
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643870));
      }
    }

    public Series AddChart()
    {
      // A new series is given the active chart's defaults, next color and style, then appended
      // (-1) through AddSeries.
      Series series = new Series();
      ImageHelper.ApplyDefaults(series, GetActiveChartControl().GetChart());
      ImageHelper.AssignColor(series, GetActiveChartControl().GetChart());
      ImageHelper.ApplyStyle(series, GetActiveChartControl().GetStyle());
      AddSeries(GetActiveChartControl(), new List<Series> { series }, -1, null);
      return series;
    }

    public void AddSeries(ChartControl chartControl, List<Series> seriesList, int index, Table sourceTable)
    {
      try
      {
        // The change is published before the chart is modified. The source table is replaced only
        // when one is given, and every series is styled before the whole list is inserted at the
        // index.
        ChangeNotifier.Publish(new SeriesAddedChange(chartControl.GetChart(), seriesList, sourceTable, index));
        if (sourceTable != null)
        {
          chartControl.GetChart().SourceTable = sourceTable;
        }
        foreach (Series series in seriesList)
        {
          ImageHelper.ApplyDefaults(series, chartControl.GetChart());
          ImageHelper.AssignColor(series, chartControl.GetChart());
          ImageHelper.ApplyStyle(series, chartControl.GetStyle());
        }
        chartControl.GetChart().Series.InsertMultiple(seriesList, index);
        HistoryRecorder.RecordAddSeries(chartControl.GetChart());
        // Marking the chart action edited and invalidating the chart forces it to be recomputed
        // and redrawn.
        chartControl.GetChart().Action.IsEdited = true;
        chartControl.GetChart().Invalidate();
        chartControl.Refresh();
        DetailsPanel.RefreshContent();
        // The first new series is selected; an empty list fails here and ends in the catch block.
        chartControl.SelectChartElement(seriesList[0]);
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643706));
      }
    }

    public void MoveSeries(int newIndex)
    {
      try
      {
        Series series = null;
        if (GetActiveChartControl() != null)
        {
          // Only the series selected in the legend is moved; with no chart or no selected series
          // nothing happens.
          series = GetActiveChartControl().Legend.GetSelectedItem() as Series;
        }
        if (series == null)
        {
          return;
        }
        // The old index is read before ChangeIndex so undo and the published change can move it
        // back.
        int oldIndex = GetActiveChartControl().GetChart().Series.IndexOf(series);
        HistoryRecorder.RecordMoveSeries(series, oldIndex, newIndex);
        ChangeNotifier.Publish(new SeriesMovedChange(series, oldIndex, newIndex));
        GetActiveChartControl().GetChart().Series.ChangeIndex(series, newIndex);
        GetActiveChartControl().GetChart().Invalidate();
        GetActiveChartControl().Refresh();
        // Command availability, such as moving the series further, depends on its new position, so
        // WPF is asked to requery CanExecute.
        CommandManager.InvalidateRequerySuggested();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643680));
      }
    }

    public void RemoveSeries(Series series)
    {
      try
      {
        // The index is taken before removal so the published change can reinsert the series at the
        // same place.
        int index = GetActiveChartControl().GetChart().Series.IndexOf(series);
        HistoryRecorder.RecordRemoveSeries(GetActiveChartControl().GetChart());
        ChangeNotifier.Publish(new SeriesRemovedChange(GetActiveChartControl().GetChart(), series, index));
        RemoveSeriesFromChart(GetActiveChartControl().GetChart(), series);
        GetActiveChartControl().SelectChartElement(null);
        GetActiveChartControl().Refresh();
        DetailsPanel.RefreshContent();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643661));
      }
    }

    /// <summary>
    /// Removes a series and clears every category sort that used it, resetting the sort type to its
    /// default, so no category is left sorting by a series the chart no longer has. Edit mode is
    /// left unless the chart is maximized.
    /// </summary>
    public void RemoveSeriesFromChart(Chart chart, Series series)
    {
      chart.Series.Remove(series);
      if (!CollectionUtil.IsListNullOrEmpty(chart.Categories))
      {
        foreach (Category category in chart.Categories)
        {
          if (category.SortSeries == series)
          {
            category.SortSeries = null;
            category.SortType = default(CategorySortType);
          }
        }
      }
      chart.Invalidate();
      if (chart.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
    }

    public void AddCategoryColumn(ChartControl chartControl, string columnName, Table sourceTable)
    {
      try
      {
        // Only the first category is edited; the change log tagged with the chart collects every
        // change for a single undo step.
        Chart chart = (Chart)chartControl.ModelObject;
        Category category = chart.Categories[0];
        ChangeLog changeLog = new ChangeLog();
        changeLog.Tag = chart;
        // A new column is appended and selected, both logged; the old list is cloned before Add so
        // the log keeps the previous value. Example: columns [A, B], adding C selects index 2.
        if (!category.ColumnNames.Contains(columnName))
        {
          StringCollection oldColumnNames = category.ColumnNames.Clone();
          category.ColumnNames.Add(columnName);
          changeLog.Add(category, ResourceLookup.GetString(167708414), oldColumnNames, category.ColumnNames);
          changeLog.Add(category, ResourceLookup.GetString(167643758), category.SelectedColumnIndex, category.ColumnNames.Count - 1);
          category.SelectedColumnIndex = category.ColumnNames.Count - 1;
        }
        else
        {
          // An existing column is only selected again, at its current index.
          int columnIndex = category.ColumnNames.IndexOf(columnName);
          changeLog.Add(category, ResourceLookup.GetString(167643758), category.SelectedColumnIndex, columnIndex);
          category.SelectedColumnIndex = columnIndex;
        }
        // The chart's source table changes only when the column comes from another table, and that
        // change joins the same log.
        if (chart.SourceTable != sourceTable)
        {
          changeLog.Add(chart, ResourceLookup.GetString(167714223), chart.SourceTable, sourceTable);
          chart.SourceTable = sourceTable;
        }
        HistoryRecorder.RecordChange(changeLog);
        ChangeNotifier.Publish(new ActionChangedArgs(changeLog, chart));
        chart.Action.IsEdited = true;
        chart.Invalidate();
        chartControl.Refresh();
        RefreshSheetLayouts();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643732));
      }
    }

    public void RemoveSeriesIntoCategory(ChartControl chartControl, Series series)
    {
      try
      {
        Chart chart = (Chart)chartControl.ModelObject;
        // The category's current column and sort settings are published before they are
        // overwritten so the change can be reversed. The series is removed, its column becomes the
        // category column, and sorting is reset.
        int index = chart.Series.IndexOf(series);
        HistoryRecorder.RecordSeriesToCategory(series);
        ChangeNotifier.Publish(new SeriesToCategoryChange(series, index,
          chart.Categories[0].ColumnName,
          chart.Categories[0].SortType,
          chart.Categories[0].SortColumnName,
          chart.Categories[0].SortSeries));
        chart.Series.Remove(series);
        chart.Categories[0].ColumnName = series.ColumnName;
        chart.Categories[0].SortType = default(CategorySortType);
        chart.Categories[0].SortColumnName = string.Empty;
        chart.Categories[0].SortSeries = null;
        chart.Action.IsEdited = true;
        chart.Invalidate();
        chartControl.SelectChartElement(null);
        chartControl.Refresh();
        RefreshSheetLayouts();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167644075));
      }
    }

    public void AddSeriesFromCategory(ChartControl chartControl, int index)
    {
      try
      {
        Chart chart = (Chart)chartControl.ModelObject;
        string columnName = chart.Categories[0].ColumnName;
        // With no category column there is nothing to turn into a series.
        if (string.IsNullOrEmpty(columnName))
        {
          return;
        }
        // The category column is cleared and moved into a new series, appended for -1 or inserted
        // at the index otherwise.
        chart.Categories[0].ColumnName = string.Empty;
        Series series = new Series(columnName);
        if (index == -1)
        {
          chart.Series.Add(series);
        }
        else
        {
          chart.Series.Insert(index, series);
        }
        HistoryRecorder.RecordCategoryToSeries(chart, columnName);
        ChangeNotifier.Publish(new CategoryToSeriesChange(columnName, series, index));
        chart.Action.IsEdited = true;
        chart.Invalidate();
        chartControl.SelectChartElement(null);
        chartControl.Refresh();
        RefreshSheetLayouts();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167644053));
      }
    }

    public void AddActions(List<ActionBase> actions, Point? position, string tableName, bool uniqueName, bool runLast)
    {
      try
      {
        // A null or empty list does nothing.
        if (CollectionUtil.IsListNullOrEmpty(actions))
        {
          return;
        }
        if (string.IsNullOrEmpty(tableName))
        {
          // Without a name, the default table name depends on whether the first action is an
          // import action.
          tableName = ContractsUtil.IsImportAction(actions[0]) ? ResourceLookup.GetString(167644151) : ResourceLookup.GetString(167721272);
        }
        // A new table is created on the active sheet, added to the current group, filled with the
        // actions, and its control added with the active action selected.
        Table table = GridMath.CreateTable(GetActiveSheet(), position, null, tableName, uniqueName, null);
        HistoryRecorder.RecordAddTable(table, GetCurrentGroup());
        ReportRefresher.AddTableToGroup(GetCurrentGroup(), table);
        ReportRefresher.InsertActions(table, actions, -1, false, false);
        SetEditMode(false);
        GetActiveSheet().AddTableControl(table, true).IsActiveActionSelected = true;
        ChangeNotifier.Publish(new TableAddedChange(table));
        // With runLast the last action is run directly, regardless of AutoRun; otherwise pending
        // actions run only when AutoRun is on.
        if (runLast)
        {
          AutoRunner.RunAction(actions[actions.Count - 1]);
        }
        else if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167644122));
      }
    }

    public void AddAction(ActionBase action, Point? position, string tableName, bool uniqueName, bool runLast)
    {
      AddActions(new List<ActionBase> { action }, position, tableName, uniqueName, runLast);
    }

    public void RemoveActiveTable()
    {
      try
      {
        // The table is read from the active control before RemoveTable deletes that control and
        // activates another.
        HistoryRecorder.RecordRemoveTable(GetActiveTableControl().Table);
        ChangeNotifier.Publish(new TableRemovedChange(GetActiveTableControl().Table));
        RemoveTable(GetActiveTableControl().Table);
        GetProjectPresenter().RefreshStatusBar(true);
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167644106));
      }
    }

    public void DeriveTable(bool inNewGroup, bool skipPrompt)
    {
      try
      {
        Table sourceTable = GetActiveTable();
        // Without an active table, a module's only table becomes the source; with none at all, a
        // table with no source and the default name is created.
        if (sourceTable == null && GetCurrentModule().Tables.Count == 1)
        {
          sourceTable = GetCurrentModule().Tables[0];
        }
        Group oldGroup = GetCurrentGroup();
        Group newGroup = null;
        if (inNewGroup)
        {
          // Same group creation as above, except skipPrompt uses the generated name without
          // asking.
          string groupName = ReportRefresher.GetNewGroupName(GetCurrentModule());
          if (!skipPrompt && !InputDialog.Show(ref groupName, ResourceLookup.GetString(167643826), 0, true, false,
            ResourceLookup.GetString(167643813), ResourceLookup.GetString(167643792), Window.GetWindow(this)))
          {
            return;
          }
          newGroup = new Group(ReportRefresher.MakeUniqueName(groupName, GetCurrentModule().Groups.Names, false));
          GetModuleWorkspace().InsertGroup(newGroup, -1);
          SetCurrentGroup(newGroup);
          GetActiveSheet().UpdateLayout();
        }
        Point? anchor = null;
        if (sourceTable != null && !inNewGroup)
        {
          // Example: source at Left 100, Width 300, Top 40 anchors the new table at (400, 40); in
          // a new group no anchor is used.
          anchor = new Point(sourceTable.Left + sourceTable.Width, sourceTable.Top);
        }
        Table table;
        if (sourceTable != null)
        {
          // The new table's name is derived from the source table's name and made unique among all
          // model objects.
          string tableName = ReportRefresher.MakeUniqueName(sourceTable.Name, GetCurrentModule().ModelObjects.Names, true);
          table = GridMath.CreateTable(GetActiveSheet(), null, null, tableName, false, anchor);
        }
        else
        {
          table = GridMath.CreateTable(GetActiveSheet(), null, null, ResourceLookup.GetString(167721272), true, anchor);
        }
        HistoryRecorder.RecordDeriveTable(sourceTable, table, newGroup);
        // The derive action becomes the table's first action and reads from the source table.
        DeriveTableAction deriveAction = new DeriveTableAction { SourceTable = sourceTable };
        ReportRefresher.InsertAction(table, deriveAction, -1, true);
        WorkspaceTableControl tableControl = AddTableControl(table, false);
        // A minimized source keeps its derived table minimized as well.
        if (sourceTable != null && sourceTable.State == ModelObjectState.Minimized)
        {
          tableControl.State = ModelObjectState.Minimized;
        }
        ChangeNotifier.Publish(new TableDerivedChange(table, oldGroup, newGroup));
        // Without AutoRun the derive action is queued for a later run instead of running now.
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
        else
        {
          AutoRunner.Enqueue(deriveAction);
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643967));
      }
    }

    public void AddSandbox(Point? position, bool inNewGroup, bool skipPrompt)
    {
      try
      {
        // The active action is read first because creating a new group changes the active sheet.
        ActionBase activeAction = GetActiveAction();
        Group oldGroup = GetCurrentGroup();
        Group newGroup = null;
        if (inNewGroup)
        {
          string groupName = ReportRefresher.GetNewGroupName(GetCurrentModule());
          if (!skipPrompt && !InputDialog.Show(ref groupName, ResourceLookup.GetString(167643826), 0, true, false,
            ResourceLookup.GetString(167643948), ResourceLookup.GetString(167643792), Window.GetWindow(this)))
          {
            return;
          }
          newGroup = new Group(ReportRefresher.MakeUniqueName(groupName, GetCurrentModule().Groups.Names, false));
          GetModuleWorkspace().InsertGroup(newGroup, -1);
          SetCurrentGroup(newGroup);
          GetActiveSheet().UpdateLayout();
        }
        // The sandbox takes the size of the active action's table; without an active action the
        // default size applies.
        Size? size = null;
        if (activeAction != null)
        {
          size = new Size(activeAction.Table.Width, activeAction.Table.Height);
        }
        Table table = GridMath.CreateTable(GetActiveSheet(), position, size, ResourceLookup.GetString(167643922), true, null);
        HistoryRecorder.RecordAddSandbox(table, activeAction, newGroup);
        SandboxAction sandboxAction = new SandboxAction();
        // The active action's output dataset is copied into the sandbox only when it has been
        // calculated; otherwise the sandbox starts without one.
        if (activeAction != null && MetaDataset.IsCalculated(activeAction.FirstOutput))
        {
          sandboxAction.Dataset = activeAction.FirstOutput.Dataset;
        }
        ReportRefresher.InsertAction(table, sandboxAction, -1, true);
        AddTableControl(table, false);
        ChangeNotifier.Publish(new SandboxAddedChange(table, oldGroup, newGroup));
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
        else
        {
          AutoRunner.Enqueue(sandboxAction);
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643948));
      }
    }

    public void AddSandboxFromDataset(Dataset dataset)
    {
      try
      {
        // Same as AddSandbox but with a given dataset, no group change and default placement and
        // size.
        Table table = GridMath.CreateTable(GetActiveSheet(), null, null, ResourceLookup.GetString(167643922), true, null);
        HistoryRecorder.RecordAddSandbox(table, null, null);
        SandboxAction sandboxAction = new SandboxAction { Dataset = dataset };
        ReportRefresher.InsertAction(table, sandboxAction, -1, true);
        AddTableControl(table, false);
        ChangeNotifier.Publish(new SandboxAddedChange(table, null, null));
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
        else
        {
          AutoRunner.Enqueue(sandboxAction);
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643948));
      }
    }

    public void ResetSandboxTable(Table table)
    {
      try
      {
        // Only tables whose source action is a sandbox can be reset, and only while an action is
        // active.
        SandboxAction sandboxAction = table.SourceAction as SandboxAction;
        if (sandboxAction == null)
        {
          return;
        }
        ActionBase activeAction = GetActiveAction();
        if (activeAction == null)
        {
          return;
        }
        HistoryRecorder.RecordResetSandbox(table, activeAction);
        // The sandbox takes the active action's current output, and everything depending on the
        // sandbox is invalidated so it is recomputed from the new data.
        sandboxAction.Dataset = activeAction.FirstOutput.Dataset;
        ModelServices.InvalidateDependentActions(table.Module, sandboxAction);
        RefreshActionButtons();
        if (table.State != ModelObjectState.Maximized)
        {
          SetEditMode(false);
        }
        RefreshObjectControls();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
        else
        {
          AutoRunner.Enqueue(sandboxAction);
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643916));
      }
    }

    public void ReplaceSandboxDataset(string tableName, Dataset dataset)
    {
      try
      {
        // The table is found by exact name; SingleOrDefault throws if two tables share the name.
        // Missing tables and non-sandbox tables are ignored.
        Table table = GetCurrentModule().Tables.SingleOrDefault(t => t.Name == tableName);
        if (table == null)
        {
          return;
        }
        SandboxAction sandboxAction = table.SourceAction as SandboxAction;
        if (sandboxAction == null)
        {
          return;
        }
        HistoryRecorder.RecordResetSandbox(table);
        sandboxAction.Dataset = dataset;
        ModelServices.InvalidateDependentActions(table.Module, table.SourceAction);
        RefreshActionButtons();
        if (table.State != ModelObjectState.Maximized)
        {
          SetEditMode(false);
        }
        RefreshObjectControls();
        // The updated table becomes the active object so the user sees the replaced data.
        SetActiveModelObject(table);
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
        else
        {
          AutoRunner.Enqueue(sandboxAction);
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167644022));
      }
    }

    public bool CanTruncateSandbox()
    {
      // Needs an active action in a sandbox table that is past the sandbox action at index 0 and
      // has a valid output to fold into the sandbox.
      return (GetActiveAction() != null
        &&
        GetActiveAction().Table.IsSandbox
        &&
        GetActiveAction().Table.ActiveActionIndex > 0
        &&
        GetActiveAction().IsOutputValid);
    }

    public void TruncateSandbox()
    {
      try
      {
        if (!CanTruncateSandbox())
        {
          return;
        }

        int actionIndex = GetActiveTable().ActiveActionIndex;
        // Actions 1 through the active index are removed and the active action's output becomes
        // the sandbox dataset. Example: active index 3 removes actions 1, 2 and 3, and later
        // actions now follow the sandbox directly.
        List<ActionBase> removedActions = TruncateSandboxActions(GetActiveTable(), actionIndex, false);

        // record the operation for undo
        HistoryRecorder.RecordTruncateSandbox(GetActiveTable());
        // The removed actions and the index are published so the truncation can be reversed.
        ChangeNotifier.Publish(new SandboxTruncatedChange(GetActiveTable(), removedActions, actionIndex));

        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643984));
      }
    }

    public void ApplyInputDataset(Module module)
    {
      try
      {
        // The active action's first output is the dataset fed into the module's inputs; nothing
        // happens without an active action.
        ActionBase action = GetActiveAction();
        if (action == null)
        {
          return;
        }

        // record the module state for undo
        HistoryRecorder.RecordApplyInput(module, action);

        // The target module is selected before its tables are changed.
        ModuleBar.SelectModule(module);

        foreach (Table table in module.Tables)
        {
          foreach (InputAction inputAction in table.Actions.OfType<InputAction>())
          {
            // Every input action in every table of the module receives the same dataset and has
            // its dependents invalidated.
            inputAction.Dataset = action.FirstOutput.Dataset;
            ModelServices.InvalidateDependentActions(inputAction.Module, inputAction);
            // Edit mode is left for the first non-maximized input table; later calls do nothing
            // because SetEditMode returns on an unchanged state.
            if (IsInEditMode() && inputAction.Table.State != ModelObjectState.Maximized)
            {
              SetEditMode(false);
            }
            // Without AutoRun each input action is queued; with AutoRun all pending actions run
            // once after the loop.
            if (!GetCurrentModule().AutoRun)
            {
              AutoRunner.Enqueue(inputAction);
            }
          }
        }

        RefreshActionButtons();
        RefreshObjectControls();

        // run the actions
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643321));
      }
    }

    public bool ClipboardHasText()
    {
      return WpfUtil.ClipboardContainsText();
    }
    
    /// <summary>
    /// Determines whether the title of the active table can be edited.
    /// </summary>
    public bool CanStartTitleEdit()
    {
      return ((GetActiveTableControl() != null) && (!GetActiveTableControl().IsEditingTitle));
    }

    /// <summary>
    /// Starts editing the title of the active table.
    /// </summary>
    public void StartTitleEdit()
    {
      if (CanStartTitleEdit())
      {
        GetActiveTableControl().StartEditingTitle();
      }
    }

    /// <summary>
    /// Determines whether the active object can be moved to another group.
    /// This is possible when there are at least 2 groups
    /// </summary>
    public bool CanMoveObjectToGroup()
    {
      // Moving requires at least two groups, so there is another group to move to.
      if (GetCurrentModule() == null || GetCurrentModule().Groups.Count < 2)
      {
        return false;
      }
      if (IsReportMode())
      {
        // In report mode the action editor's selection counts instead of the active sheet object.
        return GetActionEditor().GetSelectedObject() != null;
      }
      return GetActiveModelObject() != null;
    }

    /// <summary>
    /// Moves the active object to a group chosen by the user.
    /// </summary>
    public void MoveObjectToGroup()
    {
      try
      {
        if (CanMoveObjectToGroup())
        {
          var modelObject = GetActiveObjectControl().ModelObject;
          // The current group is excluded from the choices, and the first remaining group is
          // preselected.
          var groups = GetCurrentModule().Groups.Except(new Group[] {modelObject.Group}).ToList();
          var names = groups.Select(group => group.Name);
          var result1 = groups[0].Name;
          var newGroupName = ReportRefresher.GetNewGroupName(GetCurrentModule());
          bool createNew;
          if (!GroupNameDialog.Show(names, newGroupName, ref result1, out createNew, "Select the new group for the selected " + modelObject.TypeName + "."))
          {
            return;
          }
          Group newGroup = null;
          // The dialog either returns an existing group name, matched here, or a name for a new
          // group, which is made unique and appended.
          if (!createNew)
          {
            newGroup = groups.SingleOrDefault(e => e.Name == result1);
          }
          else
          {
            newGroup = new Group(ReportRefresher.MakeUniqueName(result1, GetCurrentModule().Groups.Names, false));
            GetModuleWorkspace().InsertGroup(newGroup, -1);
          }

          HistoryRecorder.RecordMoveToGroup(modelObject, newGroup);
          // createNew is published so reversing the change can also remove the new group.
          ChangeNotifier.Publish(new ObjectMovedChange(modelObject, modelObject.Group, newGroup, createNew));

          MoveModelObjectToGroup(modelObject, newGroup);
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643272));
      }
    }

    public void MoveObjectToNewGroup(bool skipPrompt)
    {
      try
      {
        if (GetActiveObjectControl() != null)
        {
          ModelObject modelObject = GetActiveObjectControl().ModelObject;
          // Same as MoveObjectToGroup, but the target is always a new group whose default name can
          // be accepted without prompting.
          string groupName = ReportRefresher.GetNewGroupName(GetCurrentModule());
          if (!skipPrompt && !InputDialog.Show(ref groupName, ResourceLookup.GetString(167643826), 0, true, false,
            ResourceLookup.GetString(167643381), ResourceLookup.GetString(167643792), Window.GetWindow(this)))
          {
            return;
          }
          Group newGroup = new Group(ReportRefresher.MakeUniqueName(groupName, GetCurrentModule().Groups.Names, false));
          GetModuleWorkspace().InsertGroup(newGroup, -1);
          HistoryRecorder.RecordMoveToGroup(modelObject, newGroup);
          ChangeNotifier.Publish(new ObjectMovedChange(modelObject, modelObject.Group, newGroup, true));
          MoveModelObjectToGroup(modelObject, newGroup);
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643362));
      }
    }

    public void AddActionsAt(List<ActionBase> actions, int index)
    {
      // Inserts into the active table.
      InsertActions(GetActiveTable(), actions, index);
    }

    public void InsertActions(Table table, List<ActionBase> actions, int index)
    {
      try
      {
        // Recorded and published before the insert; actions become the active range and are marked
        // edited.
        HistoryRecorder.RecordInsertActions(actions, table);
        ChangeNotifier.Publish(new ActionsInsertedChange(actions, index));
        InsertActionsIntoTable(table, actions, index, true, true);
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643331));
      }
    }

    public void InsertAction(WorkspaceTableControl tableControl, ActionBase action)
    {
      try
      {
        // The action is inserted after the last selected action, otherwise after the active
        // action, and appended (-1) when neither exists. Example: with the last selected action at
        // index 4 it goes to index 5.
        int index = -1;
        if (!CollectionUtil.IsListNullOrEmpty(tableControl.SelectedActions))
        {
          index = tableControl.Table.Actions.IndexOf(tableControl.SelectedActions.Last()) + 1;
        }
        else if (tableControl.ActiveAction != null)
        {
          index = tableControl.Table.ActiveActionIndex + 1;
        }
        InsertActions(tableControl.Table, new List<ActionBase> { action }, index);
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643176));
      }
    }

    public bool CanCutActions()
    {
      return HasSelectedActions();
    }

    public void CutActions()
    {
      try
      {
        if (!CanCutActions())
        {
          return;
        }
        // Cutting every action of a table removes the whole table instead of leaving it empty.
        if (GetSelectedActions().Count == GetActiveTable().Actions.Count)
        {
          RemoveActiveTable();
        }
        else
        {
          HistoryRecorder.RecordCutActions(GetSelectedActions());
          // The selection is copied before RemoveActions changes it, and the index of the first
          // action is kept so undo can reinsert them.
          List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
          int index = GetActiveTable().Actions.IndexOf(actions[0]);
          ChangeNotifier.Publish(new ActionsRemovedChange(actions, index));
          RemoveActions(actions);
          GetProjectPresenter().RefreshStatusBar(true);
          if (GetCurrentModule().AutoRun)
          {
            AutoRunner.RunPending();
          }
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643158));
      }
    }

    public bool HasActionsAfterActive()
    {
      // Example: five actions with the active one at index 2 gives 2 < 4, so true.
      return GetActiveAction() != null
        && GetActiveTable().ActiveActionIndex < GetActiveTable().Actions.Count - 1;
    }

    public void RemoveActionsAfterActive()
    {
      try
      {
        if (!HasActionsAfterActive())
        {
          return;
        }
        Table table = GetActiveAction().Table;
        List<ActionBase> actions = new List<ActionBase>();
        // Collects every action after the active one. Example: active index 2 in five actions
        // removes indexes 3 and 4, and the removal is published with start index 3.
        int startIndex = table.ActiveActionIndex + 1;
        for (int i = startIndex; i <= table.Actions.Count - 1; i++)
        {
          actions.Add(table.Actions[i]);
        }
        HistoryRecorder.RecordRemoveActionsAfter(GetActiveAction());
        ChangeNotifier.Publish(new ActionsRemovedChange(actions, startIndex));
        RemoveActions(actions);
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643254));
      }
    }

    public bool HasUnselectedActions()
    {
      // True only when some, but not all, actions are selected, so the source table is not
      // emptied.
      return HasSelectedActions() && GetSelectedActions().Count < GetActiveTable().Actions.Count;
    }

    public void MoveActionsToNewTable(Point? position)
    {
      try
      {
        if (!HasUnselectedActions())
        {
          return;
        }
        // The selection is copied before the actions leave the source table; the source and first
        // index are kept for undo and the published change.
        List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
        Table sourceTable = actions[0].Table;
        int index = sourceTable.Actions.IndexOf(actions[0]);
        Table newTable = GridMath.CreateTable(GetActiveSheet(), position, null, ResourceLookup.GetString(167721272), true, null);
        HistoryRecorder.RecordMoveActionsToNewTable(actions, sourceTable, newTable);
        ReassignActions(actions, newTable, false);
        ChangeNotifier.Publish(new ActionsExtractedChange(actions, newTable, sourceTable, index));
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643570));
      }
    }

    public bool CanCopyActions()
    {
      return HasSelectedActions();
    }

    public void DuplicateActions(Point? position)
    {
      try
      {
        if (!CanCopyActions())
        {
          return;
        }
        // Each selected action is copied and marked edited, and the copies go into a new table
        // with a unique name without running the last one.
        List<ActionBase> selectedActions = new List<ActionBase>(GetSelectedActions());
        List<ActionBase> copies = new List<ActionBase>();
        foreach (ActionBase action in selectedActions)
        {
          ActionBase copy = action.Copy();
          copy.IsEdited = true;
          copies.Add(copy);
        }
        AddActions(copies, position, null, true, false);
        GetActiveSheet().RefreshLayout();
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643536));
      }
    }

    public bool CanDeriveTable()
    {
      // Another table must exist to act as the source.
      return GetActiveTable() != null && GetCurrentModule().Tables.Count > 1;
    }

    public void ChangeSourceTable()
    {
      try
      {
        if (!CanDeriveTable())
        {
          return;
        }
        Table sourceTable = null;
        // An existing first derive action supplies the current source table.
        DeriveTableAction deriveAction = GetActiveTable().Actions[0] as DeriveTableAction;
        if (deriveAction != null)
        {
          sourceTable = deriveAction.SourceTable;
        }
        // The dialog's group preselection is the active table's group, cleared when the current
        // source sits in another group, or when there is no source and the current group holds one
        // table.
        string groupName = GetActiveTable().Group.Name;
        if (sourceTable != null && sourceTable.Group != GetActiveTable().Group)
        {
          groupName = string.Empty;
        }
        if (sourceTable == null && GetCurrentGroup().Tables.Count() == 1)
        {
          groupName = string.Empty;
        }
        // The active table is left out of the candidates so it cannot derive from itself.
        if (!SourceTableDialog.Show(GetCurrentModule().Tables.Except(new Table[] { GetActiveTable() }).ToList(),
          ref sourceTable, GetCurrentModule().Groups, groupName, null))
        {
          return;
        }
        // A chosen source must pass ValidationHelper's check before anything changes.
        if (sourceTable != null && !ValidationHelper.ValidateSourceTable(GetActiveTable(), sourceTable, null, ResourceLookup.GetString(167714103)))
        {
          return;
        }
        if (deriveAction != null)
        {
          // Choosing the same source again does nothing.
          if (sourceTable == deriveAction.SourceTable)
          {
            return;
          }
          Table oldSourceTable = deriveAction.SourceTable;
          // The existing derive action is repointed and the change logged with old and new source;
          // recalculation follows and the module's callers are flagged for recalculation.
          deriveAction.SourceTable = sourceTable;
          ChangeLog changeLog = new ChangeLog();
          changeLog.SetTarget(deriveAction);
          changeLog.Add(ResourceLookup.GetString(167714223), oldSourceTable, sourceTable);
          ChangeNotifier.Publish(new SourceTableChange(changeLog));
          RecalculateAction(deriveAction);
          deriveAction.Module.CallersRequireRecalculation = true;
        }
        else
        {
          // A table without a derive action gets a new one inserted at index 0 as its active
          // range, without the edited mark.
          deriveAction = new DeriveTableAction { SourceTable = sourceTable };
          InsertActionsIntoTable(GetActiveTable(), new List<ActionBase> { deriveAction }, 0, true, false);
          ChangeNotifier.Publish(new SourceTableChange(deriveAction, 0));
        }
        // The details panel is refreshed when it shows the table pane or the derive action's
        // editor, both of which display the source.
        if (DetailsPanel.IsTablePane())
        {
          DetailsPanel.RefreshContent();
        }
        if (DetailsPanel.IsActionHost() && DetailsPanel.GetActionEditor() is Morph.Actions.DeriveTableActionControl)
        {
          DetailsPanel.RefreshContent();
        }
        ColumnDialogs.RefreshAll();
        RefreshObjectControls();
        RefreshSheetLayouts();
        RefreshActionButtons();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643632));
      }
    }

    public void SetActionDisabled(bool disabled)
    {
      try
      {
        // Works on the active action only; disabled and enabled states are recorded separately in
        // the history.
        if (GetActiveAction() == null)
        {
          return;
        }
        if (disabled)
        {
          HistoryRecorder.RecordDisable(GetActiveAction());
        }
        else
        {
          HistoryRecorder.RecordEnable(GetActiveAction());
        }
        ChangeNotifier.Publish(new ActionDisabledChange(GetActiveAction(), disabled));
        // SetActionDisabledState ignores derive actions and actions already in the requested
        // state.
        SetActionDisabledState(GetActiveAction(), disabled);
        DetailsPanel.RefreshContent();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643592));
      }
    }

    public bool CanMoveActionsUp()
    {
      if (!HasSelectedActions())
      {
        return false;
      }
      // The first selected action decides: it cannot move up from index 0, nor to index 0 when the
      // table's source action must stay first. Example: with a fixed first source action, a
      // selection starting at index 1 stays put.
      int index = GetActiveTable().Actions.IndexOf(GetSelectedActions()[0]);
      if (index == 0)
      {
        return false;
      }
      if (index == 1 && ReportRefresher.IsFixedFirstAction(GetActiveTable().SourceAction))
      {
        return false;
      }
      return true;
    }

    public bool CanMoveActionsDown()
    {
      if (!HasSelectedActions())
      {
        return false;
      }
      // Blocked when the last selected action is already last, or when the selection contains a
      // fixed-first action, which must not leave index 0.
      if (GetActiveTable().Actions.IndexOf(GetSelectedActions()[GetSelectedActions().Count - 1]) == GetActiveTable().Actions.Count - 1)
      {
        return false;
      }
      if (GetSelectedActions().Any(action => ReportRefresher.IsFixedFirstAction(action)))
      {
        return false;
      }
      return true;
    }

    public void MoveActionsUp()
    {
      try
      {
        if (!CanMoveActionsUp())
        {
          return;
        }
        // The selection is copied before moving because the move changes the table control's
        // selection.
        List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
        HistoryRecorder.RecordMoveActionsUp(actions);
        ChangeNotifier.Publish(new ActionsMovedUpChange(actions));
        MoveLeftActions2(actions);
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643444));
      }
    }

    public void MoveActionsDown()
    {
      try
      {
        if (!CanMoveActionsDown())
        {
          return;
        }
        // Same copy-then-move order as MoveActionsUp.
        List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
        HistoryRecorder.RecordMoveActionsDown(actions);
        ChangeNotifier.Publish(new ActionsMovedDownChange(actions));
        MoveRightActions2(actions);
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643420));
      }
    }

    public void MoveSelectedActions(WorkspaceTableControl tableControl, int index)
    {
      try
      {
        // The published change uses a copy of the selection; the move then runs and command states
        // are requeried.
        List<ActionBase> actions = new List<ActionBase>(tableControl.SelectedActions);
        HistoryRecorder.RecordMoveActions(tableControl.SelectedActions, index);
        ChangeNotifier.Publish(new ActionsMovedChange(actions, index));
        MoveActionsToIndex(actions, index);
        GetProjectPresenter().RefreshStatusBar(false);
        CommandManager.InvalidateRequerySuggested();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643515));
      }
    }

    public void MoveActionsToTable(WorkspaceTableControl sourceControl, WorkspaceTableControl targetControl, int index)
    {
      try
      {
        // The old index and the actions are captured before the move, and the target table is
        // activated afterwards.
        List<ActionBase> actions = new List<ActionBase>(sourceControl.SelectedActions);
        int oldIndex = GetActiveTable().Actions.IndexOf(actions[0]);
        HistoryRecorder.RecordMoveActionsToTable(actions, targetControl.Table, index);
        ChangeNotifier.Publish(new ActionsTransferredChange(actions, oldIndex, targetControl.Table, index));
        MoveActionsBetweenTables(actions, targetControl.Table, index);
        GetProjectPresenter().RefreshStatusBar(false);
        SetActiveObjectControl(targetControl);
        CommandManager.InvalidateRequerySuggested();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643496));
      }
    }

    public void CopyActionsToTable(WorkspaceTableControl sourceControl, WorkspaceTableControl targetControl, int index)
    {
      try
      {
        List<ActionBase> actions = new List<ActionBase>(sourceControl.SelectedActions);
        HistoryRecorder.RecordCopyActionsToTable(actions, targetControl.Table, index);
        // CopyActionsToTableAt runs while the change is being built, so the published change
        // carries the created copies.
        ChangeNotifier.Publish(new ActionsCopiedChange(CopyActionsToTableAt(actions, targetControl.Table, index), index));
        SetActiveObjectControl(targetControl);
        GetProjectPresenter().RefreshStatusBar(false);
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167643476));
      }
    }

    public bool CanSplitTable()
    {
      if (GetActiveAction() == null)
      {
        return false;
      }

      // Splitting after the last action would leave nothing to move; a selection of several
      // actions also prevents the split.
      bool activeActionNotLastAction = !(GetActiveAction() == GetActiveAction().Table.LastAction);

      return activeActionNotLastAction && !HasMultipleSelectedActions();
    }

    public void SplitTable()
    {
      try
      {
        if (!CanSplitTable())
        {
          return;
        }
        WorkspaceTableControl tableControl = GetActiveTableControl();
        // The split happens at the active action: it stays in the old table and everything after
        // it moves. The new table is placed right of the old one and starts with a derive action
        // reading from it.
        int splitIndex = tableControl.Table.ActiveActionIndex;
        Table newTable = GridMath.CreateTable(GetActiveSheet(), null, null, ResourceLookup.GetString(167721272), true,
          new Point(tableControl.Table.Left + tableControl.Table.Width, tableControl.Table.Top));
        DeriveTableAction deriveAction = new DeriveTableAction { SourceTable = tableControl.Table };
        HistoryRecorder.RecordSplitTable(tableControl.Table, newTable, splitIndex);
        ChangeNotifier.Publish(new TableSplitChange(tableControl.Table, newTable, deriveAction, splitIndex));
        SplitTableAt(tableControl.Table, newTable, deriveAction, splitIndex, null);
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167644848));
      }
    }

    public bool CanMergeTable()
    {
      if (GetCurrentProject() == null || GetActiveTableControl() == null)
      {
        return false;
      }
      // Merging requires exactly one table derived from this one, no charts on this table and no
      // secondary users, so only that derived table references it.
      List<Table> derivedTables = ReportRefresher.GetDerivedTables(GetActiveTableControl().Table);
      List<Chart> charts = ReportRefresher.GetCharts(GetActiveTableControl().Table);
      if (derivedTables.Count != 1 || charts.Count > 0)
      {
        return false;
      }
      if (ListHelper.HasItems(ReportRefresher.GetSecondaryUsers(GetActiveTableControl().Table)))
      {
        return false;
      }
      return true;
    }

    public void MergeTable()
    {
      try
      {
        if (!CanMergeTable())
        {
          return;
        }
        List<Table> derivedTables = ReportRefresher.GetDerivedTables(GetActiveTableControl().Table);
        HistoryRecorder.RecordMergeTable(GetActiveTableControl().Table, derivedTables[0]);
        // The derived table, its derive action and this table's current action count are published
        // so the merge can be split back.
        ChangeNotifier.Publish(new TableMergedChange(GetActiveTableControl().Table, derivedTables[0],
          (DeriveTableAction)derivedTables[0].SourceAction, GetActiveTableControl().Table.Actions.Count));
        MergeTableInto(GetActiveTableControl().Table, derivedTables[0]);
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      catch (Exception ex)
      {
        CommandContext.ShowError(ex, ResourceLookup.GetString(167644836));
      }
    }

    #endregion

    // --------------------------------------------------
    // Methods - model changes
    // --------------------------------------------------
    #region --- MODEL CHANGE METHODS ---

    public void InsertGroup(Group group, int index)
    {
      // Each model-change method first selects the object's module so its workspace is the one
      // being changed.
      ModuleBar.SelectModule(group.Module);
      GetModuleWorkspace().InsertGroup(group, index);
      // A new group can change which actions and controls are shown, so both are refreshed.
      RefreshActionButtons();
      RefreshObjectControls();
    }

    public void RemoveGroup(Group group)
    {
      ModuleBar.SelectModule(group.Module);
      GetModuleWorkspace().RemoveGroup(group);
    }

    public void MoveGroup(Group group, int index)
    {
      ModuleBar.SelectModule(group.Module);
      GetModuleWorkspace().MoveGroup(group, index);
    }

    public void RenameGroup(Group group, string name)
    {
      ModuleBar.SelectModule(group.Module);
      GetModuleWorkspace().RenameGroup(group, name);
    }

    /// <summary>
    /// Adds a control for a table that is already in the model, and returns it. When restoring, the
    /// table's dependents are invalidated and its report object is re-added if it has not been
    /// removed; otherwise a shown report is reset.
    /// </summary>
    public WorkspaceTableControl AddTableControl(Table table, bool restoring)
    {
      ModuleBar.SelectModule(table.Module);
      // The layout is found through the table's group, so the table must already belong to a group
      // that has a layout.
      ReportLayout layout = GetModuleWorkspace().FindLayout(table.Group);
      WorkspaceTableControl tableControl = layout.GetSheet().AddTableControl(table, true);
      ReportRefresher.AddTableToGroup(table.Group, table);
      ColumnDialogs.RefreshAll();
      tableControl.UpdateLayout();
      RefreshSheetLayouts();
      SetEditMode(false);
      if (restoring)
      {
        ModelServices.InvalidateDependentActions(table.Module, table.SourceAction);
        table.Module.CallersRequireRecalculation = true;
      }
      RefreshActionButtons();
      // The sheet scrolls to the new control.
      layout.GetSheet().ScrollToControl(tableControl);
      if (restoring && !table.IsReportObjectRemoved && table.ReportObject != null)
      {
        layout.GetReportDesigner().AddReportObject(table.ReportObject, true);
      }
      else if (IsReportShown())
      {
        layout.GetReportDesigner().ResetReport();
      }
      return tableControl;
    }

    /// <summary>
    /// Removes a table's control, its report object if present, and the table itself, then flags
    /// callers for recalculation.
    /// </summary>
    public void RemoveTable(Table table)
    {
      ModuleBar.SelectModule(table.Module);
      // Edit mode is left before the control disappears, so no control that no longer exists is
      // left being edited.
      SetEditMode(false);
      ReportLayout layout = GetModuleWorkspace().FindLayout(table.Group);
      WorkspaceObjectControl objectControl = layout.GetSheet().FindObjectControl(table);
      layout.GetSheet().RemoveObjectControl(objectControl);
      if (!table.IsReportObjectRemoved && table.ReportObject != null)
      {
        layout.GetReportDesigner().RemoveReportObject(table.ReportObject);
      }
      ReportRefresher.RemoveTableFromModel(table);
      table.Module.CallersRequireRecalculation = true;
      RefreshActionButtons();
      RefreshObjectControls();
      ColumnDialogs.RefreshAll();
      RefreshSheetLayouts();
      // The last remaining control on the sheet becomes active so the sheet keeps an active
      // object.
      if (ListHelper.HasItems(layout.GetSheet().GetObjectControls()))
      {
        layout.GetSheet().SetActiveObjectControl(layout.GetSheet().GetObjectControls().Last());
      }
    }

    /// <summary>
    /// Chart counterpart of AddTableControl: the new chart control is made active and refreshed.
    /// When restoring, its report object is re-added and the method returns; otherwise a shown
    /// report is reset.
    /// </summary>
    public void AddChartControl(Chart chart, bool restoring)
    {
      ModuleBar.SelectModule(chart.Module);
      ReportLayout layout = GetModuleWorkspace().FindLayout(chart.Group);
      ChartControl chartControl = layout.GetSheet().AddChartControl(chart, true);
      ReportRefresher.AddChartToGroup(chart.Group, chart);
      chartControl.UpdateLayout();
      RefreshSheetLayouts();
      SetEditMode(false);
      layout.GetSheet().SetActiveObjectControl(chartControl);
      chartControl.Refresh();
      if (restoring && !chart.IsReportObjectRemoved && chart.ReportObject != null)
      {
        layout.GetReportDesigner().AddReportObject(chart.ReportObject, true);
        return;
      }
      if (IsReportShown())
      {
        layout.GetReportDesigner().ResetReport();
      }
    }

    /// <summary>
    /// Chart counterpart of RemoveTable, activating the last remaining control afterwards.
    /// </summary>
    public void RemoveChart(Chart chart)
    {
      ModuleBar.SelectModule(chart.Module);
      ReportLayout layout = GetModuleWorkspace().FindLayout(chart.Group);
      WorkspaceObjectControl objectControl = layout.GetSheet().FindObjectControl(chart);
      layout.GetSheet().RemoveObjectControl(objectControl);
      if (!chart.IsReportObjectRemoved && chart.ReportObject != null)
      {
        layout.GetReportDesigner().RemoveReportObject(chart.ReportObject);
      }
      ReportRefresher.RemoveChartFromModel(chart);
      RefreshSheetLayouts();
      SetEditMode(false);
      if (ListHelper.HasItems(layout.GetSheet().GetObjectControls()))
      {
        layout.GetSheet().SetActiveObjectControl(layout.GetSheet().GetObjectControls().Last());
      }
    }

    public void MoveModelObjectToGroup(ModelObject modelObject, Group group)
    {
      // Moving to the current group is rejected with an exception.
      if (modelObject.Group == group)
      {
        throw new Exception(ResourceLookup.GetString(167644808));
      }
      ModuleBar.SelectModule(modelObject.Module);
      // Both layouts and the control are looked up while the object still belongs to its old
      // group.
      ReportLayout oldLayout = GetModuleWorkspace().FindLayout(modelObject.Group);
      ReportLayout newLayout = GetModuleWorkspace().FindLayout(group);
      WorkspaceObjectControl objectControl = FindObjectControl(modelObject);
      // The existing control is moved rather than recreated: removed from the old sheet and added
      // to the new one.
      modelObject.Group.ModelObjects.Remove(modelObject);
      oldLayout.GetSheet().RemoveObjectControl(objectControl);
      // The report object is dropped from the old group's list, and from the old designer unless
      // it had already been removed there.
      if (modelObject.ReportObject != null)
      {
        modelObject.Group.ReportObjects.Remove(modelObject.ReportObject);
        if (!modelObject.IsReportObjectRemoved)
        {
          oldLayout.GetReportDesigner().RemoveReportObject(modelObject.ReportObject);
        }
      }
      group.ModelObjects.Add(modelObject);
      newLayout.GetSheet().AddObjectControl(objectControl);
      SetEditMode(false);
      SetActiveObjectControl(objectControl);
      RefreshSheetLayouts();
      // A shown report for the new group is reset so it reflects the moved object.
      if (IsReportShown())
      {
        newLayout.GetReportDesigner().ResetReport();
      }
    }

    public void RenameObject(ModelObject modelObject, string newName)
    {
      ModuleBar.SelectModule(modelObject.Module);
      // ReportRefresher renames the object in the model and callers are flagged for recalculation;
      // the control title, report element, buttons, column dialogs and layouts are then updated.
      ReportRefresher.RenameObject(modelObject, newName);
      modelObject.Module.CallersRequireRecalculation = true;
      FindObjectControl(modelObject).Title = newName;
      ReportElement element = FindObjectPopup(modelObject);
      if (element != null)
      {
        element.RefreshElement();
      }
      RefreshActionButtons();
      ColumnDialogs.RefreshAll();
      RefreshSheetLayouts();
      if (DetailsPanel.IsTablePane())
      {
        DetailsPanel.GetTablePane().RefreshTitle();
      }
      // Edit mode is left unless the object is maximized.
      if (modelObject.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      NotifyEditingChanged();
    }

    public void InsertActionsIntoTable(Table table, List<ActionBase> actions, int index, bool? activeRange, bool markEdited)
    {
      ModuleBar.SelectModule(table.Module);
      WorkspaceTableControl tableControl = FindTableControl(table);
      // An index equal to the action count is turned into -1, the append position. Example: four
      // actions and index 4 becomes -1.
      if (index == table.Actions.Count)
      {
        index = -1;
      }
      ReportRefresher.InsertActions(table, actions, index, true, markEdited);
      // Only when the actions become the active range is their table activated.
      if (activeRange == true)
      {
        SetActiveObjectControl(tableControl);
      }
      tableControl.AddActions(actions, index, activeRange);
      RefreshActionButtons();
      RefreshObjectControls();
      if (DetailsPanel.IsTablePane())
      {
        DetailsPanel.RefreshContent();
      }
      ColumnDialogs.RefreshAll();
      RefreshSheetLayouts();
      if (table.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      NotifyEditingChanged();
    }

    public void RemoveActions(List<ActionBase> actions)
    {
      // All actions are taken to belong to the first action's table.
      Table table = actions[0].Table;
      ModuleBar.SelectModule(table.Module);
      WorkspaceTableControl tableControl = FindTableControl(table);
      // Whether the table's last action is removed is decided before removal, since LastAction
      // changes afterwards.
      bool removesLastAction = actions.Any(action => action == table.LastAction);
      tableControl.RemoveActions(actions);
      ReportRefresher.RemoveActions(actions, true);
      table.Module.CallersRequireRecalculation = true;
      RefreshActionButtons();
      // A table shown in the report has its totals recalculated for its new last action.
      if (removesLastAction && table.ReportObject != null)
      {
        Totals.Calculate(table.LastAction);
      }
      RefreshObjectControls();
      if (DetailsPanel.IsTablePane())
      {
        DetailsPanel.RefreshContent();
      }
      ColumnDialogs.RefreshAll();
      RefreshSheetLayouts();
      if (table.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      NotifyEditingChanged();
    }

    public void ReassignActions(List<ActionBase> actions, Table table, bool restoring)
    {
      // Actions leave their old table before they are added to the target table, whose control is
      // then created with the first moved action active.
      RemoveActions(actions);
      ReportRefresher.AddTableToGroup(table.Group, table);
      ReportRefresher.InsertActions(table, actions, -1, true, false);
      ReportLayout layout = GetModuleWorkspace().FindLayout(table.Group);
      layout.GetSheet().AddTableControl(table, true).SetActiveAction(actions[0], true);
      // When restoring, the report object comes back if it had not been removed; otherwise a shown
      // report is reset.
      if (restoring && !table.IsReportObjectRemoved && table.ReportObject != null)
      {
        layout.GetReportDesigner().AddReportObject(table.ReportObject, true);
      }
      else if (IsReportShown())
      {
        layout.GetReportDesigner().ResetReport();
      }
      SetEditMode(false);
      RefreshSheetLayouts();
    }

    public bool IsUserAction(ActionBase action)
    {
      // Derive actions are not user actions, so they cannot be enabled or disabled.
      return action != null && !(action is DeriveTableAction);
    }

    public void SetActionDisabledState(ActionBase action, bool disabled)
    {
      if (!IsUserAction(action))
      {
        return;
      }
      // An unchanged state does nothing, so no invalidation or refresh happens.
      if (action.IsDisabled == disabled)
      {
        return;
      }
      ModuleBar.SelectModule(action.Module);
      action.IsDisabled = disabled;
      // Disabling or enabling changes the results downstream, so dependents are invalidated and
      // the module's callers flagged.
      ModelServices.InvalidateDependentActions(action.Module, action);
      action.Module.CallersRequireRecalculation = true;
      RefreshObjectControls();
      RefreshActionButtons();
      GetProjectPresenter().RefreshActionCountStatus(true);
      GetProjectPresenter().RefreshErrorStatus(true);
      if (action.Table != null && action.Table.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      NotifyEditingChanged();
    }

    /// <summary>
    /// Enables and disables whole lists of actions in one step; returns false when both lists are
    /// empty. With replaying set, publishing, history records, details refresh and running pending
    /// actions are all skipped, while the model and views are still updated.
    /// </summary>
    public bool ApplyDisabledState(List<ActionBase> actionsToDisable, List<ActionBase> actionsToEnable, bool replaying)
    {
      bool hasEnabled = !CollectionUtil.IsListNullOrEmpty(actionsToEnable);
      bool hasDisabled = !CollectionUtil.IsListNullOrEmpty(actionsToDisable);
      if (!hasEnabled && !hasDisabled)
      {
        return false;
      }
      if (!replaying)
      {
        ChangeNotifier.Publish(new ActionsToggledChange(actionsToDisable, actionsToEnable));
      }
      if (hasEnabled)
      {
        foreach (ActionBase action in actionsToEnable)
        {
          // Only user actions whose state actually changes are flipped and invalidated.
          if (IsUserAction(action) && action.IsDisabled)
          {
            action.IsDisabled = false;
            ModelServices.InvalidateDependentActions(action.Module, action);
            if (!replaying)
            {
              HistoryRecorder.RecordEnable(action);
            }
          }
        }
      }
      if (hasDisabled)
      {
        foreach (ActionBase action in actionsToDisable)
        {
          if (IsUserAction(action) && !action.IsDisabled)
          {
            action.IsDisabled = true;
            ModelServices.InvalidateDependentActions(action.Module, action);
            if (!replaying)
            {
              HistoryRecorder.RecordDisable(action);
            }
          }
        }
      }
      // The table is taken from the first disabled action, otherwise from the first enabled one,
      // and its module selected.
      Table table = hasDisabled ? actionsToDisable[0].Table : null;
      if (table == null)
      {
        table = hasEnabled ? actionsToEnable[0].Table : null;
      }
      if (table != null)
      {
        table.Module.CallersRequireRecalculation = true;
        ModuleBar.SelectModule(table.Module);
      }

      // Edit mode is kept only when every action in both lists belongs to that table and the table
      // is maximized; actions from several tables always leave edit mode.
      bool sameTable = table != null;
      if (sameTable && hasDisabled)
      {
        sameTable = actionsToDisable.All(action => action.Table == table);
      }
      if (sameTable && hasEnabled)
      {
        sameTable = actionsToEnable.All(action => action.Table == table);
      }
      if (sameTable)
      {
        if (table.State != ModelObjectState.Maximized)
        {
          SetEditMode(false);
        }
      }
      else
      {
        SetEditMode(false);
      }
      RefreshObjectControls();
      RefreshActionButtons();
      GetProjectPresenter().RefreshActionCountStatus(true);
      GetProjectPresenter().RefreshErrorStatus(true);
      if (!replaying)
      {
        DetailsPanel.RefreshContent();
        if (GetCurrentModule().AutoRun)
        {
          AutoRunner.RunPending();
        }
      }
      NotifyEditingChanged();
      return true;
    }

    public void MoveLeftActions2(List<ActionBase> actions)
    {
      // All actions are taken from one table. The table control is moved first, then the model,
      // then the views are refreshed; MoveRightActions2 and MoveActionsToIndex follow the same
      // order.
      Table table = actions[0].Table;
      ModuleBar.SelectModule(table.Module);
      WorkspaceSheet sheet = FindSheetForObject(table);
      sheet.FindTableControl(table).MoveLeftActions(actions);
      ReportRefresher.MoveActionsLeft(actions);
      RefreshActionButtons();
      RefreshObjectControls();
      if (DetailsPanel.IsTablePane() || DetailsPanel.IsActionHost())
      {
        DetailsPanel.RefreshContent();
      }
      sheet.RefreshLayout();
      ColumnDialogs.RefreshAll();
      if (table.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      NotifyEditingChanged();
    }

    public void MoveRightActions2(List<ActionBase> actions)
    {
      Table table = actions[0].Table;
      ModuleBar.SelectModule(table.Module);
      WorkspaceSheet sheet = FindSheetForObject(table);
      sheet.FindTableControl(table).MoveRightActions(actions);
      ReportRefresher.MoveActionsRight(actions);
      RefreshActionButtons();
      RefreshObjectControls();
      if (DetailsPanel.IsTablePane() || DetailsPanel.IsActionHost())
      {
        DetailsPanel.RefreshContent();
      }
      sheet.RefreshLayout();
      ColumnDialogs.RefreshAll();
      if (table.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      NotifyEditingChanged();
    }

    public void MoveActionsToIndex(List<ActionBase> actions, int index)
    {
      Table table = actions[0].Table;
      ModuleBar.SelectModule(table.Module);
      WorkspaceSheet sheet = FindSheetForObject(table);
      sheet.FindTableControl(table).MoveActions(actions, index);
      ReportRefresher.MoveActions(actions, index);
      RefreshActionButtons();
      RefreshObjectControls();
      if (DetailsPanel.IsTablePane() || DetailsPanel.IsActionHost())
      {
        DetailsPanel.RefreshContent();
      }
      sheet.RefreshLayout();
      ColumnDialogs.RefreshAll();
      if (table.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      NotifyEditingChanged();
      // In report mode the action editor lists actions too, so its items are rebuilt.
      if (IsReportMode())
      {
        GetActionEditor().RefreshItems();
      }
    }

    public void MoveActionsBetweenTables(List<ActionBase> actions, Table targetTable, int index)
    {
      Table sourceTable = actions[0].Table;
      ModuleBar.SelectModule(sourceTable.Module);
      WorkspaceSheet sourceSheet = FindSheetForObject(sourceTable);
      WorkspaceTableControl sourceControl = sourceSheet.FindTableControl(sourceTable);
      // Moving every action of the source table removes that table; otherwise only the actions
      // leave its control.
      if (actions.Count == sourceTable.Actions.Count)
      {
        RemoveTable(sourceTable);
      }
      else
      {
        sourceControl.RemoveActions(actions);
      }
      WorkspaceSheet targetSheet = FindSheetForObject(targetTable);
      WorkspaceTableControl targetControl = targetSheet.FindTableControl(targetTable);
      // The end index becomes -1 so the actions are appended.
      if (index == targetTable.Actions.Count)
      {
        index = -1;
      }
      targetControl.AddActions(actions, index, true);
      ReportRefresher.MoveActionsToTable(actions, targetTable, index);
      RefreshActionButtons();
      RefreshObjectControls();
      if (DetailsPanel.IsTablePane() || DetailsPanel.IsActionHost())
      {
        DetailsPanel.RefreshContent();
      }
      sourceSheet.RefreshLayout();
      // When both tables are on one sheet it is laid out once.
      if (targetSheet != sourceSheet)
      {
        targetSheet.RefreshLayout();
      }
      ColumnDialogs.RefreshAll();
      SetEditMode(false);
    }

    public List<ActionBase> CopyActionsToTableAt(List<ActionBase> actions, Table targetTable, int index)
    {
      ModuleBar.SelectModule(targetTable.Module);
      WorkspaceSheet sheet = FindSheetForObject(targetTable);
      WorkspaceTableControl tableControl = sheet.FindTableControl(targetTable);
      // The end index becomes -1, as in InsertActionsIntoTable.
      if (index == targetTable.Actions.Count)
      {
        index = -1;
      }
      // ReportRefresher creates the copies in the model; the control then shows them and they are
      // returned to the caller.
      List<ActionBase> copies = ReportRefresher.CopyActionsToTable(actions, targetTable, index);
      tableControl.AddActions(copies, index, true);
      RefreshActionButtons();
      RefreshObjectControls();
      if (DetailsPanel.IsTablePane() || DetailsPanel.IsActionHost())
      {
        DetailsPanel.RefreshContent();
      }
      sheet.RefreshLayout();
      ColumnDialogs.RefreshAll();
      if (targetTable.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      NotifyEditingChanged();
      if (IsReportMode())
      {
        GetActionEditor().RefreshItems();
      }
      return copies;
    }

    /// <summary>
    /// The new table takes over the original name while the old table is renamed to newName or a
    /// unique default name. Derived tables, charts and second-table users are repointed to the new
    /// table, so everything keeps reading the final output under the same name.
    /// </summary>
    public void SplitTableAt(Table table, Table newTable, DeriveTableAction deriveAction, int splitIndex, string newName)
    {
      ModuleBar.SelectModule(table.Module);
      newTable.Name = table.Name;
      WorkspaceTableControl tableControl = FindTableControl(table);
      if (string.IsNullOrEmpty(newName))
      {
        newName = ReportRefresher.MakeUniqueTableName(table.Module, ResourceLookup.GetString(167721272), true);
      }
      ReportRefresher.RenameObject(table, newName);
      tableControl.Title = table.Name;
      WorkspaceTableControl newTableControl = FindSheetByGroup(newTable.Group).AddTableControl(newTable, true);
      ReportRefresher.AddTableToGroup(newTable.Group, newTable);
      // The derive action is told about the rename so it keeps referring to the old table.
      deriveAction.HandleSourceTableRename(table, table.Name);
      ReportRefresher.InsertAction(newTable, deriveAction, -1, true);
      newTableControl.AddAction(deriveAction, -1, null);
      foreach (Table derivedTable in ReportRefresher.GetDerivedTables(table))
      {
        if (derivedTable != newTable)
        {
          ((DeriveTableAction)derivedTable.SourceAction).SourceTable = newTable;
        }
      }
      foreach (Chart chart in ReportRefresher.GetCharts(table))
      {
        chart.SourceTable = newTable;
      }
      foreach (ActionBase action in ReportRefresher.GetActionsUsingTable(table))
      {
        action.SecondTable = newTable;
      }
      List<ActionBase> movedActions = new List<ActionBase>();
      // Actions after the split index move to the new table. Example: six actions split at 2 moves
      // indexes 3, 4 and 5 behind the derive action.
      for (int i = splitIndex + 1; i <= table.Actions.Count - 1; i++)
      {
        movedActions.Add(table.Actions[i]);
      }
      if (!CollectionUtil.IsListNullOrEmpty(movedActions))
      {
        ReportRefresher.RemoveActions(movedActions, false);
        tableControl.RemoveActions(movedActions);
      }
      // The derive action is queued before the moved actions are added.
      AutoRunner.Enqueue(deriveAction);
      foreach (ActionBase action in movedActions)
      {
        ReportRefresher.InsertAction(newTable, action, -1, true);
        newTableControl.AddAction(action, -1, null);
      }
      if (table.State == ModelObjectState.Minimized)
      {
        newTableControl.State = ModelObjectState.Minimized;
      }
      // The new table's report object is added to its designer only when the table is not
      // minimized and the report object exists and was not removed.
      if (table.State != ModelObjectState.Minimized && !newTable.IsReportObjectRemoved && newTable.ReportObject != null)
      {
        FindReportSheet(newTable.Group).AddReportObject(newTable.ReportObject, true);
      }
      // When the old table was the result table, the result moves to the new table, which now
      // holds the final output.
      if (GetCurrentModule().IsResultTable(table))
      {
        GetCurrentModule().ResultTable = new FSharpOption<Table>(newTable);
        RefreshResultTableFlags();
      }
      RefreshActionButtons();
      RefreshObjectControls();
      ColumnDialogs.RefreshAll();
      newTableControl.UpdateLayout();
      RefreshSheetLayouts();
      SetEditMode(false);
    }

    /// <summary>
    /// Reverse of SplitTableAt: everything that used the derived table now uses this table, which
    /// also takes over the result-table role and the derived table's name.
    /// </summary>
    public void MergeTableInto(Table table, Table derivedTable)
    {
      ModuleBar.SelectModule(table.Module);
      WorkspaceTableControl tableControl = FindTableControl(table);
      WorkspaceTableControl derivedControl = FindTableControl(derivedTable);
      foreach (Table dependentTable in ReportRefresher.GetDerivedTables(derivedTable))
      {
        ((DeriveTableAction)dependentTable.SourceAction).SourceTable = table;
      }
      foreach (Chart chart in ReportRefresher.GetCharts(derivedTable))
      {
        chart.SourceTable = table;
      }
      foreach (ActionBase action in ReportRefresher.GetActionsUsingTable(derivedTable))
      {
        action.SecondTable = table;
      }
      if (GetCurrentModule().IsResultTable(derivedTable))
      {
        GetCurrentModule().ResultTable = new FSharpOption<Table>(table);
      }
      ReportRefresher.RemoveTableFromModel(derivedTable);
      // The loop starts at index 1, skipping the derived table's derive action, and appends the
      // remaining actions to this table.
      for (int i = 1; i < derivedTable.Actions.Count; i++)
      {
        ActionBase action = derivedTable.Actions[i];
        ReportRefresher.InsertAction(table, action, -1, false);
        tableControl.AddAction(action, -1, null);
      }
      // The derived table's action list is emptied and its control and report object removed.
      derivedTable.Actions.Clear();
      derivedControl.Workspace.RemoveObjectControl(derivedControl);
      if (!derivedTable.IsReportObjectRemoved && derivedTable.ReportObject != null)
      {
        FindReportSheet(derivedTable.Group).RemoveReportObject(derivedTable.ReportObject);
      }
      ReportRefresher.RenameObject(table, derivedTable.Name);
      tableControl.Title = table.Name;
      if (GetCurrentModule().IsResultTable(table))
      {
        RefreshResultTableFlags();
      }
      RefreshActionButtons();
      RefreshObjectControls();
      ColumnDialogs.RefreshAll();
      tableControl.UpdateLayout();
      RefreshSheetLayouts();
      SetEditMode(false);
    }

    public List<ActionBase> TruncateSandboxActions(Table table, int activeIndex, bool invalidate)
    {
      ModuleBar.SelectModule(table.Module);
      WorkspaceTableControl tableControl = FindSheetForObject(table).FindTableControl(table);
      // The active action's output, or an empty dataset when it has none, becomes the sandbox
      // dataset.
      Dataset dataset = table.Actions[activeIndex].FirstOutput.Dataset ?? DatasetModule.empty;
      List<ActionBase> removedActions = new List<ActionBase>();
      // Actions 1 through activeIndex are removed while the sandbox action at 0 stays. Example:
      // activeIndex 2 removes actions 1 and 2.
      for (int i = 1; i <= activeIndex; i++)
      {
        removedActions.Add(table.Actions[i]);
      }
      ReportRefresher.RemoveActions(removedActions, true);
      tableControl.RemoveActions(removedActions);
      SandboxAction sandboxAction = (SandboxAction)table.SourceAction;
      sandboxAction.Dataset = dataset;
      // When invalidate is set, the sandbox and the removed actions have their outputs
      // invalidated.
      if (invalidate)
      {
        sandboxAction.InvalidateOutput();
        removedActions.ForEach(action => action.InvalidateOutput());
      }
      table.Module.CallersRequireRecalculation = true;
      RefreshActionButtons();
      RefreshObjectControls();
      if (DetailsPanel.IsTablePane())
      {
        DetailsPanel.RefreshContent();
      }
      RefreshSheetLayouts();
      if (table.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      NotifyEditingChanged();
      return removedActions;
    }

    public void AppendActions(Table table, List<ActionBase> actions)
    {
      ModuleBar.SelectModule(table.Module);
      WorkspaceTableControl tableControl = FindSheetForObject(table).FindTableControl(table);
      // Actions are inserted in their given order starting at index 1, right after the source
      // action. Example: [X, Y] go to indexes 1 and 2.
      int index = 1;
      foreach (ActionBase action in actions)
      {
        ReportRefresher.InsertAction(table, action, index, true);
        tableControl.AddAction(action, index, null);
        index++;
      }
      RefreshActionButtons();
      RefreshObjectControls();
      if (DetailsPanel.IsTablePane())
      {
        DetailsPanel.RefreshContent();
      }
      RefreshSheetLayouts();
      if (table.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      NotifyEditingChanged();
    }

    public void AddReportObject(ReportObject reportObject, Group group, bool select)
    {
      ModuleBar.SelectModule(group.Module);
      // The report object is added to the group's list and designer, and a report object wrapping
      // a model object clears that object's removed flag.
      group.ReportObjects.Add(reportObject);
      FindReportSheet(group).AddReportObject(reportObject, select);
      ReportModelObject reportModelObject = reportObject as ReportModelObject;
      if (reportModelObject != null)
      {
        reportModelObject.ModelObject.IsReportObjectRemoved = false;
      }
      SetEditMode(false);
    }

    public void RemoveReportObject(ReportObject reportObject)
    {
      ModuleBar.SelectModule(reportObject.Group.Module);
      // Counterpart of AddReportObject, setting the removed flag instead.
      reportObject.Group.ReportObjects.Remove(reportObject);
      FindReportSheet(reportObject.Group).RemoveReportObject(reportObject);
      ReportModelObject reportModelObject = reportObject as ReportModelObject;
      if (reportModelObject != null)
      {
        reportModelObject.ModelObject.IsReportObjectRemoved = true;
      }
      SetEditMode(false);
    }

    public void ToggleResultTable(Table table)
    {
      // The previous result table, or null when there is none, is kept for the published change.
      Table oldResultTable = table.Module.ResultTable == FSharpOption<Table>.None ? null : table.Module.ResultTable.Value;
      // Toggling the current result table clears it; any other table becomes the result.
      if (table.Module.IsResultTable(table))
      {
        HistoryRecorder.RecordClearResultTable(table);
        ClearResultTable(table.Module);
        ChangeNotifier.Publish(new ResultTableChange(table.Module, null, oldResultTable));
        return;
      }
      HistoryRecorder.RecordSetResultTable(table);
      SetResultTable(table.Module, table);
      ChangeNotifier.Publish(new ResultTableChange(table.Module, table, oldResultTable));
    }

    public void SetResultTable(Module module, Table table)
    {
      ModuleBar.SelectModule(module);
      // Callers are flagged because the module's result table changed.
      module.ResultTable = new FSharpOption<Table>(table);
      module.CallersRequireRecalculation = true;
      if (table.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      RefreshResultTableFlags();
    }

    public void ClearResultTable(Module module)
    {
      ModuleBar.SelectModule(module);
      // Edit mode is left only when a previous result table existed and is not maximized.
      Table oldResultTable = module.ResultTable == FSharpOption<Table>.None ? null : module.ResultTable.Value;
      module.ResultTable = FSharpOption<Table>.None;
      module.CallersRequireRecalculation = true;
      if (oldResultTable != null && oldResultTable.State != ModelObjectState.Maximized)
      {
        SetEditMode(false);
      }
      RefreshResultTableFlags();
    }

    public void RefreshResultTableFlags()
    {
      foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
      {
        foreach (WorkspaceTableControl tableControl in sheet.GetTableControls())
        {
          // The flag follows each sheet's own module's result table.
          tableControl.ShowResultTableFlag = sheet.GetModule().IsResultTable(tableControl.Table);
        }
      }
    }

    #endregion

    // --------------------------------------------------
    // Methods - clipboard
    // --------------------------------------------------
    #region --- CLIPBOARD METHODS ---

    public void CopyTableToClipboard()
    {
      if (GetActiveModelObject() == null)
      {
        return;
      }
      try
      {
        XDocument document = new XDocument();
        // The active object is saved as XML under its runtime type name, which PasteTable uses to
        // recreate the object.
        document.Add(GetActiveModelObject().Save(GetActiveModelObject().GetType().Name));
        string text = document.ToString();
        GridMath.SetClipboardData(ResourceLookup.GetString(167644877), text, null);
      }
      catch (Exception ex)
      {
        HistoryRecorder.RecordError(ex, ResourceLookup.GetString(167644712));
        MessageService.ShowError(ResourceLookup.GetString(167724913) + ex.Message, this);
      }
    }

    public bool ClipboardHasTable()
    {
      // Checks for the same custom clipboard format key used by CopyTableToClipboard.
      return Clipboard.ContainsData(ResourceLookup.GetString(167644877));
    }

    public void PasteTable(Point position)
    {
      if (!ClipboardHasTable())
      {
        return;
      }
      try
      {
        XDocument document = XDocument.Parse(Clipboard.GetData(ResourceLookup.GetString(167644877)).ToString());
        // The root element name selects the object type to create before its content is read.
        ModelObject modelObject = ModelObject.Create(document.Root.Name.LocalName);
        modelObject.Read(document.Root);
        if (modelObject != null)
        {
          // The pasted object gets a unique name among the module's objects and is placed at the
          // given point on the active sheet's group.
          modelObject.Name = ReportRefresher.MakeUniqueName(modelObject.Name, GetCurrentModule().ModelObjects.Select(o => o.Name), false);
          modelObject.Left = position.X;
          modelObject.Top = position.Y;
          modelObject.Group = GetActiveSheet().GetGroup();
          HistoryRecorder.RecordPasteObject(modelObject, GetActiveSheet().GetGroup());
          foreach (ActionBase action in modelObject.Actions)
          {
            DeriveTableAction deriveAction = action as DeriveTableAction;
            if (deriveAction != null)
            {
              // Source and second tables are resolved by the keys stored in the XML against the
              // current module; when none is found the value read from the XML stays.
              Table sourceTable = GetCurrentModule().ModelObjects.FindTableByKey(deriveAction.SourceTableName);
              if (sourceTable != null)
              {
                deriveAction.SourceTable = sourceTable;
              }
            }
            else
            {
              ChartAction chartAction = action as ChartAction;
              if (chartAction != null)
              {
                Table sourceTable = GetCurrentModule().ModelObjects.FindTableByKey(chartAction.Chart.SourceTableName);
                if (sourceTable != null)
                {
                  chartAction.Chart.SourceTable = sourceTable;
                }
                foreach (Category category in chartAction.Chart.Categories)
                {
                  // Category references are read again after the source table is set.
                  category.ReadReferences();
                }
              }
              else if (action.InputCount == 2)
              {
                Table secondTable = GetCurrentModule().ModelObjects.FindTableByKey(action.SecondTableName);
                if (secondTable != null)
                {
                  action.SecondTable = secondTable;
                }
              }
            }
            // Each action's properties are validated after its references are resolved.
            action.ValidateProperties();
          }
          // A table or a chart gets its control; other types are not shown.
          Table table = modelObject as Table;
          if (table != null)
          {
            AddTableControl(table, false);
            ChangeNotifier.Publish(new TablePastedChange(table));
          }
          else
          {
            Chart chart = modelObject as Chart;
            if (chart != null)
            {
              AddChartControl(chart, false);
              ChangeNotifier.Publish(new ChartPastedChange(chart));
            }
          }
          if (GetCurrentModule().AutoRun)
          {
            AutoRunner.RunPending();
          }
        }
      }
      catch (Exception ex)
      {
        HistoryRecorder.RecordError(ex, null);
        MessageService.ShowError(ResourceLookup.GetString(167644694) + ex.Message, this);
      }
    }

    public bool HasCopiedActions()
    {
      return !CollectionUtil.IsListNullOrEmpty(GetSelectedActions());
    }

    public void CopyActionsToClipboard()
    {
      if (!HasCopiedActions())
      {
        return;
      }
      try
      {
        XDocument document = new XDocument();
        // All selected actions are saved under one root element, each under its runtime type name.
        XElement root = new XElement(ResourceLookup.GetString(167644777));
        document.Add(root);
        foreach (ActionBase action in GetSelectedActions())
        {
          root.Add(action.Save(action.GetType().Name));
        }
        string text = document.ToString();
        GridMath.SetClipboardData(ResourceLookup.GetString(167644763), text, null);
      }
      catch (Exception ex)
      {
        HistoryRecorder.RecordError(ex, ResourceLookup.GetString(167644748));
        MessageService.ShowError(ResourceLookup.GetString(167724913) + ex.Message, this);
      }
    }

    public bool ClipboardHasActions()
    {
      // Pasting actions needs an active table to receive them.
      return GetActiveTable() != null && Clipboard.ContainsData(ResourceLookup.GetString(167644763));
    }

    public void PasteActions(int index)
    {
      if (!ClipboardHasActions())
      {
        return;
      }
      try
      {
        XElement root = XDocument.Parse(Clipboard.GetData(ResourceLookup.GetString(167644763)).ToString())
          .Element(ResourceLookup.GetString(167644777));
        List<ActionBase> actions = new List<ActionBase>();
        bool hasDeriveAction = false;
        bool hasSandboxAction = false;
        foreach (XElement element in root.Elements())
        {
          ActionBase action = ActionBase.Create(element.Name.ToString());
          action.Read(element);
          // Derive and sandbox actions are dropped because they cannot be pasted into an existing
          // table.
          if (action is DeriveTableAction)
          {
            hasDeriveAction = true;
          }
          else if (action is SandboxAction)
          {
            hasSandboxAction = true;
          }
          else
          {
            actions.Add(action);
            if (action.InputCount == 2)
            {
              Table secondTable = GetCurrentModule().ModelObjects.FindTableByKey(action.SecondTableName);
              if (secondTable != null)
              {
                // A second table that is the target itself, or would create a cyclic dependency,
                // is cleared from the pasted action.
                if (GetActiveTable() == secondTable || MorphUtil.IsTableCyclicallyDependent(GetActiveTable(), secondTable))
                {
                  action.SecondTable = null;
                  action.SecondTableName = string.Empty;
                }
                else
                {
                  action.SecondTable = secondTable;
                }
              }
            }
          }
        }
        if (ListHelper.HasItems(actions))
        {
          // -1 appends after the last action; any other index pastes after that position. Example:
          // index 2 inserts at 3.
          if (index == -1)
          {
            index = GetActiveTable().Actions.Count;
          }
          else
          {
            index++;
          }
          HistoryRecorder.RecordPasteActions(actions, GetActiveTable(), index);
          InsertActionsIntoTable(GetActiveTable(), actions, index, true, false);
          ChangeNotifier.Publish(new ActionsPastedChange(actions, index));
          if (GetCurrentModule().AutoRun)
          {
            AutoRunner.RunPending();
          }
        }
        else if (hasDeriveAction)
        {
          MessageService.ShowError(ResourceLookup.GetString(167645111), this);
        }
        else if (hasSandboxAction)
        {
          MessageService.ShowError(ResourceLookup.GetString(167645170), this);
        }
      }
      catch (Exception ex)
      {
        HistoryRecorder.RecordError(ex, null);
        MessageService.ShowError(ResourceLookup.GetString(167644986) + ex.Message, this);
      }
    }

    public bool CanPasteActionsAsTable()
    {
      return GetActiveSheet() != null && Clipboard.ContainsData(ResourceLookup.GetString(167644763));
    }

    public void PasteActionsAsTable()
    {
      if (!CanPasteActionsAsTable())
      {
        return;
      }
      try
      {
        XElement root = XDocument.Parse(Clipboard.GetData(ResourceLookup.GetString(167644763)).ToString())
          .Element(ResourceLookup.GetString(167644777));
        List<ActionBase> actions = new List<ActionBase>();
        foreach (XElement element in root.Elements())
        {
          ActionBase action = ActionBase.Create(element.Name.ToString());
          action.Read(element);
          actions.Add(action);
          // Here derive actions are kept, with their source table resolved by key, because they
          // can start a new table.
          if (action.InputCount == 2)
          {
            Table secondTable = GetCurrentModule().ModelObjects.FindTableByKey(action.SecondTableName);
            if (secondTable != null)
            {
              action.SecondTable = secondTable;
            }
          }
          else
          {
            DeriveTableAction deriveAction = action as DeriveTableAction;
            if (deriveAction != null)
            {
              Table sourceTable = GetCurrentModule().ModelObjects.FindTableByKey(deriveAction.SourceTableName);
              if (sourceTable != null)
              {
                deriveAction.SourceTable = sourceTable;
              }
            }
          }
        }
        if (ListHelper.HasItems(actions))
        {
          // A new table with the default name is created and all actions appended before its
          // control is added.
          Table table = GridMath.CreateTable(GetActiveSheet(), null, null, ResourceLookup.GetString(167721272), true, null);
          foreach (ActionBase action in actions)
          {
            ReportRefresher.InsertAction(table, action, -1, true);
          }
          AddTableControl(table, false);
          HistoryRecorder.RecordPasteAsTable(table);
          ChangeNotifier.Publish(new ActionsPastedAsTableChange(table));
          if (GetCurrentModule().AutoRun)
          {
            AutoRunner.RunPending();
          }
        }
      }
      catch (Exception ex)
      {
        HistoryRecorder.RecordError(ex, null);
        MessageService.ShowError(ResourceLookup.GetString(167644954) + ex.Message, this);
      }
    }

    public bool CanCopySelection()
    {
      return GetActiveTableControl() != null && GetActiveTableControl().CanCopy;
    }

    #endregion

    // --------------------------------------------------
    // Methods - main window layout
    // --------------------------------------------------
    #region --- WINDOW LAYOUT METHODS ---

    void _SetSideSplitterGripVisible(bool visible)
    {
      // The grip rectangle is a named part of the splitter's template and is null until the
      // template is applied, in which case only the border changes.
      System.Windows.Shapes.Rectangle gripRectangle = SideSplitter.Template.FindName("XResizeRectangle", SideSplitter) as System.Windows.Shapes.Rectangle;
      if (gripRectangle != null)
      {
        WpfUtil.SetVisibility(visible, gripRectangle);
      }
      // A 1 px bottom border is drawn on the side bar host whenever the grip is visible.
      SideBarHost.BorderThickness = new Thickness(0, 0, 0, visible ? 1 : 0);
    }

    void _SetToolGroupBackgroundToNormalBrush(Brush brush)
    {
      // Same template lookup, for the splitter's grip panel background.
      Grid grid = SideSplitter.Template.FindName("ColumnGripPanel", SideSplitter) as Grid;
      if (grid != null)
      {
        grid.Background = brush;
      }
    }

    public bool IsSideBarVisible()
    {
      return SideBarHost.IsSideBarVisible();
    }

    public void SetSideBarVisible(bool visible)
    {
      SideBarHost.SetSideBarVisible(visible);
    }

    public void ShowSideBar()
    {
      // make it visible
      WpfUtil.SetVisibility(true, DetailsPanel, SideSplitter);

      // side bar column
      SplitterColumn.Width = new GridLength(2);
      // The width saved by HideSideBar is restored; otherwise the 360 px default is used, which is
      // also the minimum.
      if (_userExpandedSideBarWidth != null)
      {
        SideBarColumn.Width = (GridLength)_userExpandedSideBarWidth;
      }
      else
      {
        SideBarColumn.Width = new GridLength(360);
      }
      SideBarColumn.MinWidth = 360;
    }

    public void HideSideBar()
    {
      // save the width if the user expanded it
      _userExpandedSideBarWidth = SideBarColumn.Width;

      WpfUtil.SetVisibility(false, DetailsPanel, SideSplitter);

      // side bar column
      SplitterColumn.Width = new GridLength(0);
      // A 9 px strip stays visible after hiding.
      SideBarColumn.MinWidth = 9;
      SideBarColumn.Width = new GridLength(9);
    }

    public bool CanUndo()
    {
      return GetActiveSheet() != null && GetActiveSheet().CanUndo();
    }

    public bool CanRedo()
    {
      return GetActiveSheet() != null && GetActiveSheet().CanRedo();
    }

    public void Undo()
    {
      if (!CanUndo())
      {
        return;
      }
      GetActiveSheet().Undo();
      // Undo and redo mark the project as changed.
      GetCurrentProject().IsChanged = true;
    }

    public void Redo()
    {
      if (!CanRedo())
      {
        return;
      }
      GetActiveSheet().Redo();
      GetCurrentProject().IsChanged = true;
    }

    #endregion

    // --------------------------------------------------
    // Methods - edit mode and panels
    // --------------------------------------------------
    #region --- EDIT MODE METHODS ---

    public WorkspaceSheet GetEditingSheet()
    {
      return editingSheet_;
    }

    void SetEditingSheet(WorkspaceSheet sheet)
    {
      editingSheet_ = sheet;
    }

    public MetadataPanel GetMetadataPanel()
    {
      return metadataPanel_;
    }

    public bool IsInEditMode()
    {
      return isInEditMode_;
    }

    public void SetEditMode(bool editMode)
    {
      if (isInEditMode_ == editMode)
      {
        return;
      }
      // Entering edit mode: report mode is remembered and switched off, the active sheet becomes
      // the editing sheet, pending details edits are committed, and the side bar and module bar
      // are hidden.
      isInEditMode_ = editMode;
      if (isInEditMode_)
      {
        HistoryRecorder.RecordEnterEditMode();
        // Read before SetReportMode(false), otherwise the previous mode would be lost.
        reportModeBeforeEdit_ = IsReportMode();
        SetReportMode(false);
        GetModuleWorkspace().BeginEditMode();
        SetEditingSheet(GetActiveSheet());
        GetEditingSheet().SetEditMode(true);
        DetailsPanel.CommitEdits();
        sideBarVisibleBeforeEdit_ = IsSideBarVisible();
        SetSideBarVisible(false);
        WpfUtil.SetVisibility(false, ModuleBar);
        GetProjectPresenter().ShowExplorerTab();
        // The column bar follows the object being edited, and for tables whose filters are not
        // hidden the metadata panel opens.
        ColumnBar.SetTableControl(GetEditingSheet().GetEditingObject() as WorkspaceTableControl);
        WorkspaceTableControl tableControl = GetEditingObject() as WorkspaceTableControl;
        if (tableControl != null && !tableControl.Table.HideFilters)
        {
          ShowMetadataPanel();
          GetProjectPresenter().SyncViewToggles();
        }
      }
      else
      {
        // Nothing was being edited, so only the flag changes.
        if (GetEditingSheet() == null)
        {
          return;
        }
        HistoryRecorder.RecordLeaveEditMode();
        WorkspaceTableControl tableControl = GetEditingObject() as WorkspaceTableControl;
        if (tableControl != null)
        {
          // Read before ClosePanel clears the active panel; afterwards IsMetadataShown would
          // always be false and the filters would be hidden.
          tableControl.Table.HideFilters = !IsMetadataShown();
        }
        GetModuleWorkspace().EndEditMode();
        GetEditingSheet().SetEditMode(false);
        SetEditingSheet(null);
        ClosePanel();
        // Leaving discards uncommitted details edits, then restores the side bar, module bar, home
        // tab and column bar, and the actions view if report mode was on before.
        DetailsPanel.RevertEdits();
        if (sideBarVisibleBeforeEdit_)
        {
          SetSideBarVisible(true);
        }
        WpfUtil.SetVisibility(true, ModuleBar);
        GetProjectPresenter().ShowHomeTab();
        ColumnBar.SetTableControl(GetActiveTableControl());
        if (reportModeBeforeEdit_)
        {
          GetProjectPresenter().ShowActionsView();
        }
      }
    }

    public WorkspaceObjectControl GetEditingObject()
    {
      // Null when no sheet is being edited.
      if (GetEditingSheet() != null)
      {
        return GetEditingSheet().GetEditingObject();
      }
      return null;
    }

    public void ShowChartSettings()
    {
      chartSettingsPanel_.SetTableControl(GetEditingObject() as WorkspaceTableControl);
      ShowPanel(chartSettingsPanel_);
    }

    public void ShowTableSettings()
    {
      tableSettingsPanel_.SetWorkspaceTable(GetEditingObject() as WorkspaceTableControl);
      ShowPanel(tableSettingsPanel_);
    }

    public void ShowMetadataPanel()
    {
      metadataPanel_.SetTableControl(GetEditingObject() as WorkspaceTableControl);
      // Removing before adding keeps a single subscription when the panel is shown repeatedly; a
      // new delegate for the same method and target compares equal, so the removal matches.
      metadataPanel_.RemoveDatasetChanged(new ObjectEventHandler<IDataset>(OnMetadataDatasetChanged));
      metadataPanel_.AddDatasetChanged(new ObjectEventHandler<IDataset>(OnMetadataDatasetChanged));
      ShowPanel(metadataPanel_);
    }

    public bool IsChartSettingsShown()
    {
      return activePanel_ == chartSettingsPanel_;
    }

    public bool IsTableSettingsShown()
    {
      return activePanel_ == tableSettingsPanel_;
    }

    public bool IsMetadataShown()
    {
      return activePanel_ == metadataPanel_;
    }

    void ShowPanel(UserControl panel)
    {
      // The previous panel is reset and detached, and the row sizing cleared before the new panel
      // is placed.
      if (activePanel_ != null)
      {
        IDialogContent previousContent = activePanel_ as IDialogContent;
        if (previousContent != null)
        {
          previousContent.ResetState();
        }
        PanelHost.Child = null;
        PanelRow.MinHeight = 0;
        PanelRow.Height = GridLength.Auto;
      }
      activePanel_ = panel;
      PanelHost.Child = activePanel_;
      WpfUtil.SetVisibility(true, PanelHost);
      // Panels implementing IDialogContent size the panel row from their own values, choose
      // whether the splitter shows, and have the grid caps reapplied.
      IDialogContent content = activePanel_ as IDialogContent;
      if (content != null)
      {
        if (content.GetMinimumWidth().HasValue)
        {
          PanelRow.Height = new GridLength(content.GetMinimumWidth().Value);
        }
        else
        {
          PanelRow.Height = GridLength.Auto;
        }
        if (content.GetMaximumWidth().HasValue)
        {
          PanelRow.MinHeight = content.GetMaximumWidth().Value;
        }
        else
        {
          PanelRow.MinHeight = 0;
        }
        WpfUtil.SetVisibility(content.IsLoaded(), PanelSplitter);
        _UpdateGridLayout(ActualWidth, ActualHeight);
      }
      GetProjectPresenter().RefreshStatusBar(false);
    }

    public void NotifyEditingChanged()
    {
      // Only an open panel in edit mode is told that the edited object changed.
      if (!IsInEditMode() || activePanel_ == null)
      {
        return;
      }
      IDialogContent content = activePanel_ as IDialogContent;
      if (content != null)
      {
        content.UpdateMessages();
      }
    }

    public void ClosePanel()
    {
      if (activePanel_ != null)
      {
        // The metadata panel's dataset handler is removed so a closed panel cannot refresh the
        // status bar.
        if (activePanel_ is MetadataPanel)
        {
          metadataPanel_.RemoveDatasetChanged(new ObjectEventHandler<IDataset>(OnMetadataDatasetChanged));
        }
        IDialogContent content = activePanel_ as IDialogContent;
        if (content != null)
        {
          content.ResetState();
        }
        PanelHost.Child = null;
        WpfUtil.SetVisibility(false, PanelHost, PanelSplitter);
        activePanel_ = null;
        PanelRow.Height = GridLength.Auto;
        PanelRow.MinHeight = 0;
        GetProjectPresenter().RefreshStatusBar(false);
      }
    }

    public bool CanShowMetadata()
    {
      // The open metadata panel handles the command; otherwise the active table control does.
      if (IsMetadataShown())
      {
        return metadataPanel_.CanShowMetadata();
      }
      return GetActiveTableControl() != null && GetActiveTableControl().CanShowTableMetadata;
    }

    public void ShowMetadata()
    {
      if (IsMetadataShown())
      {
        metadataPanel_.ShowMetadata();
        return;
      }
      if (GetActiveTableControl() != null)
      {
        GetActiveTableControl().ShowTableMetadata();
      }
    }

    public bool HasMetadataChanges()
    {
      return IsMetadataShown() && metadataPanel_.HasChanges();
    }

    public bool ValidateMetadataCell(string columnName, Cell cell)
    {
      return metadataPanel_.ValidateCell(columnName, cell);
    }

    public void SetMetadataRange(string columnName, int start, int end)
    {
      // The last argument distinguishes setting the range from applying it.
      metadataPanel_.SetRange(columnName, start, end, false);
    }

    public void ApplyMetadataRange(string columnName, int start, int end)
    {
      metadataPanel_.SetRange(columnName, start, end, true);
    }

    public IDataset GetOverrideDataset()
    {
      return GetActiveTableControl()?.OverrideDataset;
    }

    #endregion

    // --------------------------------------------------
    // Methods - report mode
    // --------------------------------------------------
    #region --- REPORT MODE METHODS ---

    public ActionEditor GetActionEditor()
    {
      return actionEditor_;
    }

    void SetActionEditor(ActionEditor editor)
    {
      actionEditor_ = editor;
    }

    public bool IsReportMode()
    {
      return isReportMode_;
    }

    public void SetReportMode(bool reportMode)
    {
      if (isReportMode_ == reportMode)
      {
        return;
      }
      isReportMode_ = reportMode;
      // Entering report mode puts the action editor into the host, hides the column bar and clears
      // the editor's active item.
      if (isReportMode_)
      {
        HistoryRecorder.RecordEnterReportMode(GetCurrentModule());
        ActionEditorHost.Child = GetActionEditor();
        WpfUtil.SetVisibility(false, ColumnBar);
        GetActionEditor().SetActiveItem(null);
        GetActionEditor().RefreshItems();
        return;
      }
      HistoryRecorder.RecordLeaveReportMode(GetCurrentModule());
      // Leaving report mode moves every control back to the position stored on its model object
      // before the sheets are laid out and the workspace returned to the host.
      foreach (WorkspaceSheet sheet in GetModuleWorkspace().GetSheets())
      {
        foreach (WorkspaceObjectControl objectControl in sheet.GetObjectControls())
        {
          Canvas.SetLeft(objectControl, objectControl.ModelObject.Left);
          Canvas.SetTop(objectControl, objectControl.ModelObject.Top);
        }
      }
      RefreshSheetLayouts();
      ActionEditorHost.Child = GetModuleWorkspace();
      WpfUtil.SetVisibility(true, ColumnBar);
    }

    public void RefreshActionEditor()
    {
      if (IsReportMode())
      {
        GetActionEditor().RefreshItems();
      }
    }

    public bool IsReportShown()
    {
      // False when no workspace is set.
      if (GetModuleWorkspace() == null)
      {
        return false;
      }
      return GetModuleWorkspace().IsReportShown();
    }

    public void SetReportShown(bool shown)
    {
      if (GetModuleWorkspace() != null)
      {
        GetModuleWorkspace().SetReportShown(shown);
      }
      // Showing the report leaves edit mode and report mode; the column bar is visible only while
      // the report is hidden.
      if (shown)
      {
        SetEditMode(false);
        SetReportMode(false);
      }
      WpfUtil.SetVisibility(!shown, ColumnBar);
    }

    public void EditPageSetup()
    {
      // The page setup is cloned before editing so the project is marked changed only when the
      // values actually differ; report views refresh after any accepted dialog.
      PageSetup oldPageSetup = GetCurrentProject().PageSetup.Clone();
      if (PageSetupWindow.EditPageSetup(GetCurrentProject().PageSetup))
      {
        if (!oldPageSetup.Equals(GetCurrentProject().PageSetup))
        {
          GetCurrentProject().IsChanged = true;
        }
        RefreshReportViews();
      }
    }

    public void TogglePageBorders()
    {
      GetCurrentProject().ShowPageBorders = !GetCurrentProject().ShowPageBorders;
      GetCurrentProject().IsChanged = true;
      RefreshReportViews();
    }

    public void AddReportObjectAt(ReportObject reportObject, Point? position, bool select)
    {
      // Needs a shown report sheet and an object; a given position overrides the object's own
      // coordinates.
      if (GetReportSheet() != null && reportObject != null)
      {
        Group group = GetReportSheet().GetGroup();
        HistoryRecorder.RecordAddReportObject(reportObject, group);
        ChangeNotifier.Publish(new ReportObjectAddedChange(reportObject));
        if (position.HasValue)
        {
          reportObject.Left = position.Value.X;
          reportObject.Top = position.Value.Y;
        }
        AddReportObject(reportObject, group, select);
      }
    }

    public bool HasSelectedReportObject()
    {
      return GetSelectedReportObject() != null;
    }

    public void DeleteSelectedReportObject()
    {
      DeleteReportObject(GetSelectedReportObject());
    }

    public void DeleteReportObject(ReportObject reportObject)
    {
      // Null is ignored; a report object wrapping a model object marks that object's report object
      // as removed.
      if (reportObject != null)
      {
        HistoryRecorder.RecordRemoveReportObject(reportObject);
        ChangeNotifier.Publish(new ReportObjectRemovedChange(reportObject));
        ReportModelObject reportModelObject = reportObject as ReportModelObject;
        if (reportModelObject != null)
        {
          reportModelObject.ModelObject.IsReportObjectRemoved = true;
        }
        RemoveReportObject(reportObject);
      }
    }

    internal ReportDesignerControl GetReportSheet()
    {
      // Null unless the report is shown and the selected item is a ReportLayout.
      if (IsReportShown() && GetModuleWorkspace().SelectedItem != null)
      {
        ReportLayout layout = GetModuleWorkspace().SelectedItem as ReportLayout;
        if (layout != null)
        {
          return layout.GetReportDesigner();
        }
      }
      return null;
    }

    internal void SetReportSheet(ReportDesignerControl designer)
    {
      // Does nothing while the report is hidden.
      if (IsReportShown())
      {
        SetSelectedSheetItem(GetModuleWorkspace().GetLayouts().SingleOrDefault(layout => layout.GetReportDesigner() == designer));
      }
    }

    internal ReportObject GetSelectedReportObject()
    {
      if (GetReportSheet() != null)
      {
        return GetReportSheet().GetSelectedReportObject();
      }
      return null;
    }

    internal void SetSelectedReportObject(ReportObject reportObject)
    {
      if (GetReportSheet() != null)
      {
        GetReportSheet().SelectReportObject(reportObject);
      }
    }

    #endregion

    // --------------------------------------------------
    // Methods - settings
    // --------------------------------------------------
    #region --- SETTINGS METHODS ---

    public void LoadSettings()
    {
      SetSideBarVisible(CommandContext.GetSettings().ShowSideBar);
      // The stored width applies only when the side bar starts visible; otherwise the remembered
      // width is cleared so ShowSideBar falls back to 360 px.
      if (IsSideBarVisible())
      {
        SideBarColumn.Width = SettingsConverter.ToGridLength(CommandContext.GetSettings().SideBarWidth);
      }
      else
      {
        _userExpandedSideBarWidth = null;
      }
      ModuleBar.SetBarVisible(CommandContext.GetSettings().ShowModuleBar);
      ColumnBar.SetAutoProfile(CommandContext.GetSettings().ColumnBarAutoProfile);
      ColumnBar.SetAggregationType(CommandContext.GetSettings().ColumnBarAggregationType);
      GetActionEditor().LoadSettings();
    }

    public void SaveSettings()
    {
      // Edit mode hides the side bar, so the visibility from before edit mode is saved instead of
      // the current one.
      if (IsInEditMode())
      {
        CommandContext.GetSettings().ShowSideBar = sideBarVisibleBeforeEdit_;
      }
      else
      {
        CommandContext.GetSettings().ShowSideBar = IsSideBarVisible();
      }
      // The width is saved only while the side bar is visible, since a hidden bar reports its 9 px
      // strip.
      if (IsSideBarVisible())
      {
        CommandContext.GetSettings().SideBarWidth = SettingsConverter.FromGridLength(SideBarColumn.Width);
      }
      CommandContext.GetSettings().ShowModuleBar = ModuleBar.IsBarVisible();
      CommandContext.GetSettings().ColumnBarAutoProfile = ColumnBar.GetAutoProfile();
      CommandContext.GetSettings().ColumnBarAggregationType = ColumnBar.GetAggregationType();
      GetActionEditor().SaveSettings();
    }

    #endregion

    // --------------------------------------------------
    // Event raising
    // --------------------------------------------------
    #region --- EVENT RAISING ---

    protected void OnModelChanged()
    {
      // Listeners are optional; the null-conditional call skips raising when none are attached.
      ModelChanged?.Invoke(this, EventArgs.Empty);
    }

    protected void OnObjectAction(ObjectActionEventArgs e)
    {
      ObjectAction?.Invoke(this, e);
    }

    protected void OnSheetChanged()
    {
      SheetChanged?.Invoke(this, EventArgs.Empty);
    }

    protected void OnLayoutChanged()
    {
      LayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    #endregion
  }
}
