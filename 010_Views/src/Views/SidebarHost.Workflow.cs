using System;
using System.Windows;
using Morph.Actions;
using Morph.CSContracts.PdfReporting;
using Morph.PdfReporting;
using Morph.Workflow.WorkArea.Sidebar;

#nullable disable
namespace Views
{
  /// <summary>
  /// The side bar members that the work area, the diagram, the module bar, the report designer and
  /// the side bar panels call. The extender is the open state of the side bar (SetSidebarOpen), in
  /// which it fills the work area with its extra content beside the panel.
  /// </summary>
  internal sealed partial class SidebarHost
  {
    private bool checksSuppressed;
    private ActionContainer currentActionContainer;

    /// <summary>Raised when the extender is shown or hidden (with Opened and Closed).</summary>
    public event EventHandler ExtenderShownOrHidden;

    /// <summary>Raised when the side bar changes its width while the extender is shown.</summary>
    public event EventHandler ExtenderWidthChanged;

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (this.sidebarOpen && e.WidthChanged)
        this.ExtenderWidthChanged?.Invoke(this, EventArgs.Empty);
    }

    public bool IsExtenderShown() => this.IsSidebarOpen();

    public void SetExtenderShown(bool value) => this.SetSidebarOpen(value);

    /// <summary>
    /// Null when no extender is shown; false when the panel declines to be left, which keeps the
    /// extender; true once it is hidden.
    /// </summary>
    public bool? HideExtenderIfAny(bool isFinalCheck)
    {
      if (!this.IsExtenderShown())
        return null;
      if (this.CanChangeSelection(isFinalCheck) == false)
        return false;
      this.SetExtenderShown(false);
      return true;
    }

    /// <summary>
    /// The action container whose extender content is shown; clearing it drops that content.
    /// </summary>
    public void SetCurrentActionContainer(ActionContainer value)
    {
      this.currentActionContainer = value;
      if (value == null)
        this.SetCurrentContent(null);
    }

    /// <summary>Back from the action editor: the table overview with its actions.</summary>
    public void ShowToolSelector(bool clearActivity, bool msg, bool chartsTab) => this.OpenTableControl(clearActivity, msg, chartsTab);

    public void OpenTableControl(bool clearActivity, bool msg, bool chartsTab)
    {
      if (this.workArea.SelectedTableControl != null || this.workArea.DiagramMode)
        this.ShowTableOverview(clearActivity, msg, chartsTab);
      else
        this.ShowModuleOverview();
    }

    public void OpenDesktopControl() => this.ShowModuleOverview();

    /// <summary>Back from a side view: the overview of the selected table (or the module).</summary>
    public void UpdateContent(bool clearActivity, bool msg, bool chartsTab) => this.OpenTableControl(clearActivity, msg, chartsTab);

    /// <summary>The add-action panel (the table actions' add button).</summary>
    public void ShowDownloadNewWizard(bool selectTab, string categoryName, string itemSchemaName)
    {
      this.ShowAddActionPanel(selectTab, categoryName, itemSchemaName);
    }

    /// <summary>Shows the panel that the work area's selection calls for.</summary>
    public void ShowDefaultPanel() => this.UpdateForSelection();

    /// <summary>
    /// The overview panels read their static SelectedTabIndex when they are built, so the panel is
    /// built anew for the selection.
    /// </summary>
    public void SelectDefaultTab()
    {
      this.ClosePanel();
      this.UpdateForSelection();
    }

    /// <summary>True while the extender is open: the side bar is editing.</summary>
    public bool GetEditingFromModuleMode() => this.IsExtenderShown();

    /// <summary>
    /// Leaves the editing mode before another module is selected: false (the panel declines)
    /// keeps it; null or true close the extender.
    /// </summary>
    public bool? EnsureDefaultModuleMode(bool isFinalCheck)
    {
      bool? result = this.CanChangeSelection(isFinalCheck);
      if (result != false)
        this.SetExtenderShown(false);
      return result;
    }

    /// <summary>Pending changes of the panel are applied or declined by the panel itself.</summary>
    public bool? CommitPendingChanges(bool isFinalCheck) => this.CanChangeSelection(isFinalCheck);

    public bool? CommitChanges(bool force) => this.CanChangeSelection(force);

    public bool? TryApplyChanges(bool isFinalCheck) => this.CanChangeSelection(isFinalCheck);

    public bool? AllowSelectionChange(bool isFinalCheck) => this.CanChangeSelection(isFinalCheck);

    public bool? VisibleInToolbox(bool isFinalCheck) => this.CanChangeSelection(isFinalCheck);

    /// <summary>
    /// Null when no panel is shown; false when the panel declines; true once its changes are
    /// reverted.
    /// </summary>
    public bool? RevertPropertyChanges(bool isFinalCheck)
    {
      WorkAreaPanelBase panel = this.GetCurrentPanel();
      if (panel == null)
        return null;
      if (panel.AllowSelectionChange(isFinalCheck) == false)
        return false;
      panel.Revert(true);
      return true;
    }

    /// <summary>
    /// Between a true and a false call the selection changes: the panel's pending changes are
    /// reverted and the side bar waits; with false it follows the new selection.
    /// </summary>
    public void DiscardPropertyChanges(bool discard)
    {
      if (discard)
      {
        this.RevertPanel();
        this.SetUpdateSuspended(true);
      }
      else
      {
        this.SetUpdateSuspended(false);
        this.UpdateForSelection();
      }
    }

    public void SetPaneFocus() => this.GetCurrentPanel()?.SetInitialFocus();

    /// <summary>While the work area selects programmatically, the side bar does not follow.</summary>
    public bool IsSelecting
    {
      get => this.IsUpdateSuspended();
      set => this.SetUpdateSuspended(value);
    }

    public void SetSuspended(bool value) => this.SetUpdateSuspended(value);

    /// <summary>The add-action panel lists (and searches) the actions and assets.</summary>
    public bool IsSearching => this.IsAddActionPanelShown();

    public void Search() => this.RefreshPanel();

    /// <summary>
    /// While set (an active action switched by a drop or a drag), the side bar asks its panel
    /// nothing before the selection changes.
    /// </summary>
    public void SuppressSideBarChecksOnActiveActionChanges(bool value) => this.checksSuppressed = value;

    public void SetActionDragging(bool value) => this.checksSuppressed = value;

    public void ShowActionHoverButtons(bool multiple) => this.ShowDropHint(multiple);

    public void HideActionHoverButtons() => this.HideDropHint();

    /// <summary>In the actions-only view a click on the table puts the focus on the editor's Apply.</summary>
    public void ShowAbandonAndApplyButtons() => this.GetActionContainer()?.SetFocusOnApply();

    public void ExpandContainer(bool expand, bool focus)
    {
      this.SetExtenderShown(expand);
      if (focus)
        this.SetPaneFocus();
    }

    public bool IsOpen => this.GetCurrentPanel() != null;

    public WorkAreaPanelBase CurrentSideView => this.GetCurrentPanel();

    /// <summary>The chart view asks it before it hands a selection to the chart's properties (GetSelectedItem).</summary>
    public bool IsShown() => this.IsChartPropertiesShown();

    /// <summary>The cross table asks it before it hands a legend tag to the cross table's properties (GetLegendsView).</summary>
    public bool Visible() => this.IsCrossTablePropertiesShown();

    public void RefreshContent() => this.RefreshPanel();

    public void Sync() => this.RefreshPanel();

    /// <summary>The side view of the old table view is closed when the table switches its view.</summary>
    public void CloseCurrentSideViewNow() => this.ClosePanel();

    public ActionEditorBase ActionEditor => this.GetActionContent();

    public ActionContainer ActionProperty => this.GetActionContainer();

    public bool ActionVisible => this.IsActionEditorShown();

    public ChartViewPropertiesControl GetSelectedItem() => this.GetChartProperties();

    public CrossTableViewPropertiesControl GetLegendsView() => this.GetCrossTableProperties();

    /// <summary>
    /// The object selected in the report designer (in the report mode) or in the selected table's chart view.
    /// </summary>
    public void SetSelectedObject(object value)
    {
      if (this.workArea.ExtensionsMode)
      {
        this.workArea.ReportTabControl.SetSelectedObject(value as ReportObject);
        return;
      }
      var chartView = this.workArea.SelectedTableControl?.ChartView;
      if (chartView != null)
        chartView.SelectedObject = value;
    }

    /// <summary>Back from the chart properties: the table overview on its charts tab.</summary>
    public void ShowSummary(object selectedObject)
    {
      this.SetSelectedObject(selectedObject);
      this.OpenTableControl(false, false, true);
    }

    /// <summary>
    /// The selected chart is computed anew from its (reverted) properties, which lays out its axes;
    /// which parts the flags spare cannot be told from the callers, so the chart is updated whole.
    /// </summary>
    public void UpdateAxes(bool updateDimensions, bool updateSeriesSort, bool updateBinSize)
    {
      var chartView = this.workArea.SelectedTableControl?.ChartView;
      if (chartView != null)
        _ = chartView.Update();
    }

    /// <summary>In the report mode: the layout object selector (the toolbox) or the attributes.</summary>
    public void ActivateLayoutObjectSelector()
    {
      if (!(this.GetCurrentPanel() is ReportToolbox))
        this.SetCurrentPanel(new ReportToolbox());
    }

    public bool IsAttributeSelectorActivated() => this.IsReportObjectShown();

    public void ActivateAttributes() => this.ShowReportObject();

    /// <summary>
    /// After a run the run controller opens the action panel unless an action editor, a table overview (the data)
    /// or the notes and help area is shown; the action panel is the one the selection calls for.
    /// </summary>
    public bool IsActionPanelOpen() => this.IsActionEditorShown();

    public bool IsDataPanelOpen() => this.IsTableOverviewShown();

    public bool IsHelpPanelOpen() => this.GetCurrentPanel() is NotesAndHelpAreaControl;

    public void OpenActionPanel() => this.UpdateForSelection();

    /// <summary>The report object panel's show-page button calls these under the names alhy, alhi and alht.</summary>
    public bool? alhy(bool isFinalCheck) => this.CanChangeSelection(isFinalCheck);

    public void alhi(object value) => this.SetSelectedObject(value);

    public void alht(ReportPage page) => this.ShowReportPageOverview(page);

    /// <summary>
    /// The report toolbox's new button: a new page in the report the report tabs show, added as the tabs' own
    /// new-page step adds it (nothing happens for no report or another one).
    /// </summary>
    public void CreateNewDocument(Report report)
    {
      ReportPagesView tabs = this.GetWorkArea()?.ReportTabControl;
      if (report != null && tabs != null && tabs.GetReport() == report)
        tabs.AddNewPage();
    }
  }
}
