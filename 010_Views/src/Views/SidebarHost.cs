/*
 * Hosts one swappable side panel for a work area and picks which panel to show from the work
 * area's mode and selection. AttachWorkArea subscribes to selection changes, which run through
 * UpdateForSelection to a Show method. Each Show method either refreshes the panel already shown,
 * when it still matches, or builds a new one and installs it through SetCurrentPanel, which
 * disposes the old one. A separate content control can be docked beside the panel, and the open
 * state sets the panel's width. A drop hint over the panel takes dragged actions and removes the
 * work area's selected actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.PdfReporting;
using Morph.Workflow.ActionCatalog;
using Morph.Workflow.ModuleDiagram;
using Morph.Workflow.WorkArea;
using Morph.Workflow.WorkArea.Sidebar;
using Morph.Workflow.Workspace;
using Morph.Wpf.Common.Utils;

#nullable disable
namespace Views
{
  internal sealed partial class SidebarHost : UserControl, IDisposable
  {
    /// <summary>
    /// When true, UpdateForSelection ignores selection changes until the flag is cleared.
    /// </summary>
    private bool updateSuspended;
    /// <summary>
    /// Panel shown in the grid. It belongs to this host and is disposed when it is replaced or when
    /// the host is disposed.
    /// </summary>
    private WorkAreaPanelBase currentPanel;
    /// <summary>
    /// Extra control docked left in the dock panel beside the grid. It is cleared when the panel
    /// changes or the sidebar closes.
    /// </summary>
    private Control currentContent;
    private WorkAreaControl workArea;
    private readonly DockPanel dockPanel;
    private readonly Grid grid;
    /// <summary>
    /// Changed only through SetSidebarOpen, which raises Opened or Closed on each change.
    /// </summary>
    private bool sidebarOpen;
    /// <summary>
    /// Shares grid cell 0,0 with the current panel and is raised above it while shown.
    /// </summary>
    private TextDisplay dropHint;

    public event EventHandler Opened;

    public event EventHandler Closed;

    public event EventHandler ContentChanged;

    public event EventHandler ContentUpdated;

    public SidebarHost()
    {
      this.AllowDrop = true;
      // The grid holds the drop hint and the current panel in the same cell. Content set later is
      // docked after the grid.
      this.dockPanel = ControlFactory.CreateDockPanel(true, new Thickness?(), null);
      this.grid = new Grid();
      DockPanel.SetDock(this.grid, Dock.Left);
      this.CreateDropHint();
      this.dockPanel.Children.Add(this.grid);
      this.Content = this.dockPanel;
      this.SizeChanged += new SizeChangedEventHandler(this.OnSizeChanged);
    }

    public bool IsUpdateSuspended() => this.updateSuspended;
    public void SetUpdateSuspended(bool value) => this.updateSuspended = value;
    public WorkAreaControl GetWorkArea() => this.workArea;
    /// <summary>
    /// Moves the SelectionChanged subscription from a previous work area to the new one. Must be
    /// called before any Show method, since they read the work area without a null check.
    /// </summary>
    public void AttachWorkArea(WorkAreaControl value)
    {
      if (this.workArea != null)
        this.workArea.SelectionChanged -= new EventHandler(this.OnSelectionChanged);
      this.workArea = value;
      this.workArea.SelectionChanged += new EventHandler(this.OnSelectionChanged);
    }

    /// <summary>
    /// Picks a panel in order of precedence. In extensions mode an attached report beats a selected
    /// page, which beats the report overview. In diagram mode a selected table beats a selected
    /// group, which beats the module overview. Otherwise several selected actions come first, then
    /// the selected table's view mode, and with no selected table the module overview. Example: a
    /// table in Table view whose active action is selected gets the action editor; without a
    /// selected active action it gets the table overview.
    /// </summary>
    public void UpdateForSelection()
    {
            if (this.updateSuspended)
            return;
          if (this.workArea.ExtensionsMode)
          {
            if (this.workArea.ReportTabControl.GetAttachedReport() != null)
            {
              this.ShowReportObject();
              return;
            }
            if (this.workArea.ReportTabControl.GetSelectedPage() != null)
            {
              this.ShowReportPageOverview(this.workArea.ReportTabControl.GetSelectedPage());
              return;
            }
            this.ShowReportOverview();
          }
          else if (this.workArea.DiagramMode)
          {
            if (this.workArea.ModuleDiagram.SelectedTable != null)
              this.ShowTableOverview(false, false, false);
            else if (this.workArea.ModuleDiagram.SelectedGroup != null)
              this.ShowGroupOverview();
            else
              this.ShowModuleOverview();
          }
          else if (this.workArea.HasMultipleSelectedActions)
          {
            this.ShowSelectedActions();
          }
          else
          {
            if (this.workArea.SelectedTableControl != null)
            {
              switch (this.workArea.SelectedTableControl.ViewMode)
              {
                case TableViewMode.Table:
                  if (this.workArea.ActiveAction != null && this.workArea.IsActiveActionSelected)
                  {
                    this.ShowActionEditor();
                    return;
                  }
                  this.ShowTableOverview(true, false, false);
                  return;
                case TableViewMode.Chart:
                  this.ShowChartProperties();
                  return;
                case TableViewMode.CrossTableChart:
                  this.ShowCrossTableProperties();
                  return;
              }
            }
            else
              this.ShowModuleOverview();
          }
    }

    public WorkAreaPanelBase GetCurrentPanel() => this.currentPanel;

    /// <summary>
    /// The order matters. The old panel is disposed and removed before the field changes, and
    /// clearing the content also closes the sidebar, so every panel switch starts closed. The new
    /// panel gets the work area and the change handler before it is added, refreshed and focused.
    /// ContentChanged fires last, even when value is null.
    /// </summary>
    private void SetCurrentPanel(WorkAreaPanelBase value)
    {
      if (this.currentPanel != null)
      {
        this.GetCurrentPanel().Dispose();
        this.grid.Children.Remove(this.GetCurrentPanel());
      }
      this.currentPanel = value;
      this.SetCurrentContent(null);
      if (this.currentPanel != null)
      {
        this.currentPanel.SetWorkArea(this.GetWorkArea());
        // Changes reported by the panel are passed on as ContentUpdated.
        this.currentPanel.AddChangedHandler(new EventHandler(this.OnPanelChanged));
        WpfUtil.AddToGrid(this.currentPanel, this.grid, 0, 0, 1, 1);
        this.currentPanel.Refresh();
        this.currentPanel.SetInitialFocus();
      }
      this.OnContentChanged();
    }

    public Control GetCurrentContent() => this.currentContent;

    /// <summary>
    /// A non-null control is docked left after the grid. Null removes the old one and closes the
    /// sidebar, which gives the panel back its automatic width.
    /// </summary>
    public void SetCurrentContent(Control value)
    {
      if (this.currentContent != null)
        this.dockPanel.Children.Remove(this.currentContent);
      this.currentContent = value;
      if (this.currentContent != null)
      {
        this.dockPanel.Children.Add(this.currentContent);
        DockPanel.SetDock(this.currentContent, Dock.Left);
      }
      else
        this.SetSidebarOpen(false);
    }

    /// <summary>
    /// Reuses an open add-action panel instead of rebuilding it. It selects the category only when
    /// one is named and flashes the panel when selectTab is set. The tutorial tip is tried on every
    /// call, whether or not the panel was rebuilt.
    /// </summary>
    public void ShowAddActionPanel(bool selectTab, string categoryName, string itemSchemaName)
    {
      if (!this.IsAddActionPanelShown())
      {
        this.SetCurrentPanel(new AddActionControl(categoryName, itemSchemaName));
      }
      else
      {
        AddActionControl actionControl = (AddActionControl) this.GetCurrentPanel();
        if (!string.IsNullOrEmpty(categoryName))
          actionControl.SelectCategory(categoryName, itemSchemaName);
        if (selectTab)
          actionControl.Flash();
      }
      QuickTutorialManager.TryShowTip(ActionItem.ActionCatalog, null);
    }

    public void ShowModuleOverview()
    {
      if (this.IsModuleOverviewShown())
        this.GetModuleOverview().Refresh();
      else
        this.SetCurrentPanel(new ModuleOverviewControl());
    }

    /// <summary>
    /// Does nothing outside diagram mode or when no group is selected. An overview of the same
    /// group is only refreshed.
    /// </summary>
    public void ShowGroupOverview()
    {
      if (!this.workArea.DiagramMode)
        return;
      Group selectedGroup = this.workArea.ModuleDiagram.SelectedGroup;
      if (selectedGroup == null)
        return;
      if (this.IsGroupOverviewShown() && this.GetGroupOverview().Group == selectedGroup)
      {
        this.GetGroupOverview().Refresh();
      }
      else
      {
        GroupOverviewControl overviewControl = new GroupOverviewControl(selectedGroup);
        this.SetCurrentPanel(overviewControl);
      }
    }

    /// <summary>
    /// The table comes from the diagram selection in diagram mode and from the selected table
    /// control otherwise; with none, nothing changes. An overview already showing the same control
    /// is kept, so clearActivity and msg only affect a new overview, while chartsTab switches tabs
    /// either way.
    /// </summary>
    public void ShowTableOverview(bool clearActivity, bool msg, bool chartsTab)
    {
      WorkspaceTableControl tableControl = null;
      if (this.workArea.DiagramMode)
      {
        Table selectedTable = this.workArea.ModuleDiagram.SelectedTable;
        if (selectedTable != null)
          tableControl = this.workArea.FindTableControlByTable(selectedTable);
      }
      else
        tableControl = this.workArea.SelectedTableControl;
      if (tableControl == null)
        return;
      if (!this.IsTableOverviewShown() || this.GetTableOverview().TableControl != tableControl)
      {
        TableOverviewControl overviewControl = new TableOverviewControl(tableControl, clearActivity);
        // msg asks for initial focus on the new overview before it is installed.
        if (msg)
          overviewControl.SetInitialFocus();
        this.SetCurrentPanel(overviewControl);
      }
      if (!chartsTab)
        return;
      this.GetTableOverview().SwitchToChartsTab();
    }

    public void ShowTableOverviewWithFocus()
    {
      this.ShowTableOverview(true, true, false);
    }

    private void ShowSelectedActions()
    {
      if (!this.workArea.HasMultipleSelectedActions)
        return;
      if (this.IsSelectedActionsShown())
      {
        this.GetSelectedActions().Refresh();
      }
      else
      {
        SelectedActionsControl selectedActionsControl = new SelectedActionsControl(this.workArea.SelectedTableControl);
        this.SetCurrentPanel(selectedActionsControl);
      }
    }

    /// <summary>
    /// When the action editor already edits the active action, it is only refreshed. Otherwise the
    /// editor control type is looked up in the registry from the action's runtime type.
    /// </summary>
    public void ShowActionEditor()
    {
      if (!this.IsActionEditorShown() || this.GetActionContainer().ContentControl.Action != this.workArea.ActiveAction)
      {
        Type type = ActionRegistry.GetActionControlType(this.workArea.ActiveAction.GetType());
        // For actions with a data connector, the panel is cleared first and the editor waits for
        // the repository to load. The callback shows the editor only if the same action is still
        // active, so a selection made during loading is not overwritten.
        if (this.workArea.ActiveAction is IActionWithDataConnector)
        {
          this.SetCurrentPanel(null);
          ActionBase action = this.workArea.ActiveAction;
          RepositoryProgressController.LoadRepository(() => { if (this.workArea.ActiveAction == action) this.ShowActionContainer(type); }, false, null);
        }
        else
          this.ShowActionContainer(type);
      }
      else
        this.GetActionContainer().Refresh(true);
    }

    public void ShowChartProperties()
    {
      if (this.workArea.SelectedTableControl == null || this.workArea.SelectedTableControl.ViewMode != TableViewMode.Chart)
        return;
      // The rebuild is skipped only when the shown panel has the same chart view and that view
      // still has the same analysis chart.
      if (this.IsChartPropertiesShown() && this.GetChartProperties().ChartView == this.workArea.SelectedTableControl.ChartView && this.GetChartProperties().AnalysisChart == this.workArea.SelectedTableControl.ChartView.AnalysisChart)
        return;
      ChartViewPropertiesControl propertiesControl1 = new ChartViewPropertiesControl(this.workArea.SelectedTableControl);
      // Installed before ShowProperties so the panel already has its work area and has been
      // refreshed.
      this.SetCurrentPanel(propertiesControl1);
      propertiesControl1.ShowProperties();
    }

    public void ShowCrossTableProperties()
    {
      if (this.workArea.SelectedTableControl == null || this.workArea.SelectedTableControl.ViewMode != TableViewMode.CrossTableChart)
        return;
      // Unlike the chart properties panel, this panel is rebuilt on every call.
      CrossTableViewPropertiesControl propertiesControl1 = new CrossTableViewPropertiesControl(this.workArea.SelectedTableControl);
      this.SetCurrentPanel(propertiesControl1);
      propertiesControl1.ShowProperties();
    }

    public void ShowReportOverview()
    {
      ReportOverviewControl overviewControl = new ReportOverviewControl();
      this.SetCurrentPanel(overviewControl);
    }

    public void ShowReportPageOverview(
      ReportPage page)
    {
      this.SetCurrentPanel(new ReportPageOverviewControl(page));
    }

    public void ShowReportObject()
    {
      ReportObject attachedReport = this.workArea.ReportTabControl.GetAttachedReport();
      if (attachedReport != null)
      {
        // The panel is installed first, then given an editor created for the attached report.
        ReportObjectPanel2 editPropertiesControl = new ReportObjectPanel2();
        this.SetCurrentPanel(editPropertiesControl);
        ReportObjectEditor forReportType = ReportObjectEditor.CreatePropertiesControl(attachedReport);
        editPropertiesControl.SetReportPart(forReportType);
      }
      else
        this.SetCurrentPanel(new ReportOverviewControl());
    }

    /// <summary>
    /// If the toolbox is already shown, only its background fades; otherwise a new toolbox replaces
    /// the current panel.
    /// </summary>
    public void ToggleDefaultPanel()
    {
      if (this.GetCurrentPanel() is ReportToolbox)
      {
        WindowHelper.FadeBackground(this.GetCurrentPanel());
      }
      else
      {
        ReportToolbox toolbox = new ReportToolbox();
        this.SetCurrentPanel(toolbox);
      }
    }

    public bool IsSidebarOpen() => this.sidebarOpen;

    /// <summary>
    /// Calling it again with the same value does nothing and raises no events. Opening fixes the
    /// panel to this host's current width. Closing removes the docked content and sets the width to
    /// NaN so WPF sizes the panel automatically.
    /// </summary>
    public void SetSidebarOpen(bool value)
    {
      if (this.sidebarOpen == value)
        return;
      this.sidebarOpen = value;
      if (this.sidebarOpen)
      {
        if (this.GetCurrentPanel() != null)
          this.GetCurrentPanel().Width = this.ActualWidth;
        this.OnOpened();
      }
      else
      {
        if (this.currentContent != null)
        {
          this.dockPanel.Children.Remove(this.currentContent);
          this.currentContent = null;
        }
        if (this.GetCurrentPanel() != null)
          this.GetCurrentPanel().Width = double.NaN;
        this.OnClosed();
      }
    }

    /// <summary>
    /// Returns null when checks are suppressed or no panel is shown; otherwise returns the panel's
    /// own answer.
    /// </summary>
    public bool? CanChangeSelection(bool isFinalCheck) => this.checksSuppressed ? null : this.GetCurrentPanel()?.AllowSelectionChange(isFinalCheck);

    /// <summary>
    /// With no panel there is nothing to apply, so this counts as success.
    /// </summary>
    public bool ApplyPanel() => this.GetCurrentPanel() == null || this.GetCurrentPanel().Apply();

    public void RevertPanel() => this.GetCurrentPanel()?.Revert(true);

    public void RefreshPanel() => this.GetCurrentPanel()?.Refresh();

    public void ClosePanel() => this.SetCurrentPanel(null);

    public bool IsAddActionPanelShown() => this.GetCurrentPanel() is AddActionControl;

    public bool IsActionEditorShown() => this.GetCurrentPanel() is ActionContainer;

    public bool IsCrossTablePropertiesShown() => this.GetCurrentPanel() is CrossTableViewPropertiesControl;

    public bool IsChartPropertiesShown() => this.GetCurrentPanel() is ChartViewPropertiesControl;

    public bool IsSelectedActionsShown() => this.GetCurrentPanel() is SelectedActionsControl;

    public bool IsTableOverviewShown() => this.GetCurrentPanel() is TableOverviewControl;

    public bool IsGroupOverviewShown() => this.GetCurrentPanel() is GroupOverviewControl;

    public bool IsModuleOverviewShown() => this.GetCurrentPanel() is ModuleOverviewControl;

    public bool IsParametersShown()
    {
      return this.IsModuleOverviewShown() && this.GetModuleOverview().IsParametersControlShown;
    }

    public bool IsReportObjectShown() => this.GetCurrentPanel() is ReportObjectPanel2;

    public bool HasBottomLine()
    {
      return this.GetCurrentPanel() != null && this.GetCurrentPanel().HasLineAtBottom;
    }

    /// <summary>
    /// Each typed getter returns null unless the current panel is of that type, so callers must
    /// check for null.
    /// </summary>
    public GroupOverviewControl GetGroupOverview()
    {
      return !this.IsGroupOverviewShown() ? null : (GroupOverviewControl) this.GetCurrentPanel();
    }

    public ModuleOverviewControl GetModuleOverview()
    {
      return !this.IsModuleOverviewShown() ? null : (ModuleOverviewControl) this.GetCurrentPanel();
    }

    public ActionContainer GetActionContainer()
    {
      return !this.IsActionEditorShown() ? null : (ActionContainer) this.GetCurrentPanel();
    }

    public ActionEditorBase GetActionContent()
    {
      return this.GetActionContainer()?.ContentControl;
    }

    public SelectedActionsControl GetSelectedActions()
    {
      return !this.IsSelectedActionsShown() ? null : (SelectedActionsControl) this.GetCurrentPanel();
    }

    public TableOverviewControl GetTableOverview()
    {
      return !this.IsTableOverviewShown() ? null : (TableOverviewControl) this.GetCurrentPanel();
    }

    public ChartViewPropertiesControl GetChartProperties()
    {
      return !this.IsChartPropertiesShown() ? null : (ChartViewPropertiesControl) this.GetCurrentPanel();
    }

    public CrossTableViewPropertiesControl GetCrossTableProperties()
    {
      return !this.IsCrossTablePropertiesShown() ? null : (CrossTableViewPropertiesControl) this.GetCurrentPanel();
    }

    public ReportObjectPanel2 GetReportObject()
    {
      return !this.IsReportObjectShown() ? null : (ReportObjectPanel2) this.GetCurrentPanel();
    }

    /// <summary>
    /// Unsubscribes from selection changes and disposes the current panel; the panel is not removed
    /// from the grid.
    /// </summary>
    public void Dispose()
    {
      if (this.workArea != null)
        this.workArea.SelectionChanged -= new EventHandler(this.OnSelectionChanged);
      this.GetCurrentPanel()?.Dispose();
    }

    public void SwitchToAnalysisMode2()
    {
      this.GetCurrentPanel()?.SwitchToAnalysisMode();
    }

    public void SwitchFromAnalysisMode2()
    {
      this.GetCurrentPanel()?.SwitchFromAnalysisMode();
    }

    private void CreateDropHint()
    {
      this.dropHint = new TextDisplay()
      {
        Visibility = Visibility.Collapsed
      };
      // Highlights only for drags that carry actions CanAcceptDrop accepts.
      this.dropHint.DragEnter += (DragEventHandler) ((sender, e) =>
      {
        if (this.CanAcceptDrop(sender, e))
          this.SetDropHintHighlighted(true);
      });
      this.dropHint.DragLeave += new DragEventHandler(this.OnDropHintDragLeave);
      this.dropHint.DragOver += new DragEventHandler(this.OnDropHintDragOver);
      // The drop removes the work area's currently selected actions, not the dragged list itself,
      // and only when the work area allows removal.
      this.dropHint.Drop += (DragEventHandler) ((sender, e) =>
      {
        if (!this.CanAcceptDrop(sender, e))
          return;
        if (this.GetWorkArea().CanRemoveSelectedActions)
          this.GetWorkArea().RemoveSelectedActions();
        e.Handled = true;
      });
      WpfUtil.AddToGrid(this.dropHint, this.grid, 0, 0, 1, 1);
    }

    /// <summary>
    /// The hint text depends on whether a drag is under way. Highlighting is reset, and the hint is
    /// raised above the panel that shares its cell.
    /// </summary>
    public void ShowDropHint(bool dragging)
    {
      this.dropHint.Text = dragging ? ResourceStrings.ResolveString(548453429) : ResourceStrings.ResolveString(548453385);
      this.dropHint.IsHighlighted = false;
      WpfUtil.SetVisibility(true, this.dropHint);
      Panel.SetZIndex(this.dropHint, 1);
    }

    public void HideDropHint() => WpfUtil.SetVisibility(false, this.dropHint);

    private void SetDropHintHighlighted(bool highlighted)
    {
      this.dropHint.IsHighlighted = highlighted;
    }

    /// <summary>
    /// Effects starts at None so a rejected drag shows no drop effect. Data is accepted only as a
    /// non-empty List&lt;ActionBase&gt; whose first action has a table; only the first item is
    /// checked. Acceptance sets Effects to Move.
    /// </summary>
    private bool CanAcceptDrop(object sender, DragEventArgs e)
    {
      e.Effects = DragDropEffects.None;
      if (!e.Data.GetDataPresent(typeof (List<ActionBase>)))
        return false;
      List<ActionBase> data = (List<ActionBase>) e.Data.GetData(typeof (List<ActionBase>));
      if (CollectionUtil.IsListNullOrEmpty((IList) data) || data[0].Table == null)
        return false;
      e.Effects = DragDropEffects.Move;
      return true;
    }

    private void OnDropHintDragLeave(object sender, DragEventArgs e)
    {
      this.SetDropHintHighlighted(false);
    }

    private void OnDropHintDragOver(object sender, DragEventArgs e)
    {
      // Recomputes Effects on each drag-over and marks the event handled so the effect set here is
      // kept.
      this.CanAcceptDrop(sender, e);
      e.Handled = true;
    }

    /// <summary>
    /// Opening and closing both raise ExtenderShownOrHidden after their own event.
    /// </summary>
    protected void OnOpened()
    {
      this.Opened?.Invoke(this, EventArgs.Empty);
      this.ExtenderShownOrHidden?.Invoke(this, EventArgs.Empty);
    }

    protected void OnClosed()
    {
      this.Closed?.Invoke(this, EventArgs.Empty);
      this.ExtenderShownOrHidden?.Invoke(this, EventArgs.Empty);
    }

    protected void OnContentChanged()
    {
      this.ContentChanged?.Invoke(this, EventArgs.Empty);
    }

    protected void OnContentUpdated()
    {
      this.ContentUpdated?.Invoke(this, EventArgs.Empty);
    }

    private void OnSelectionChanged(object sender, EventArgs e) => this.UpdateForSelection();

    private void OnPanelChanged(object sender, EventArgs e)
    {
      this.OnContentUpdated();
    }

    /// <summary>
    /// The container is installed before its content exists. The editor is created from the
    /// registered type through its parameterless constructor, given the active action, and only
    /// then placed in the container.
    /// </summary>
    private void ShowActionContainer(
      Type controlType)
    {
      ActionContainer actionContainer = new ActionContainer();
      this.SetCurrentPanel(actionContainer);
      ActionEditorBase content = (ActionEditorBase) Activator.CreateInstance(controlType);
      content.Action = this.workArea.ActiveAction;
      actionContainer.ContentControl = content;
    }
  }
}
