/*
 * Keeps one detail control at a time in a grid and picks it from the work area's selection and
 * mode. RefreshDetail runs on every work area selection change and sends each case to a Show
 * method. These reuse the current detail when it already shows the same target and otherwise go
 * through SetCurrentDetail, which disposes the old detail, wires up the new one and raises
 * DetailChanged. A side panel can be docked beside the detail. A hidden drop hint shares the
 * detail's grid cell and removes the selected actions when actions are dropped on it. SetWorkArea
 * must come before any Show or Refresh call, because they dereference the work area.
 */
namespace Editors {
    internal sealed class DetailPaneControl : System.Windows.Controls.UserControl, FilterContext, System.IDisposable {
        /// <summary>
        /// While true, RefreshDetail returns at once, so selection changes leave the current detail
        /// in place.
        /// </summary>
        private bool updateSuppressed;
        
        /// <summary>
        /// The single detail shown in detailGrid; it is replaced only through SetCurrentDetail,
        /// which also disposes the previous one.
        /// </summary>
        private DetailControl currentDetail;
        
        private System.Windows.Controls.Control sidePanel;
        
        private Morph.Controls.WorkArea.WorkAreaControl workArea;
        
        private System.Windows.Controls.DockPanel dockPanel;
        
        private System.Windows.Controls.Grid detailGrid;
        
        /// <summary>
        /// Tracks open state separately from sidePanel: a panel can be docked while this is still
        /// false, and SetSidePanelOpen fires events only when the value changes.
        /// </summary>
        private bool sidePanelOpen;
        
        private DropHintControl dropHint;
        
        /// <summary>
        /// detailGrid is added first and docked left; because LastChildFill is on, any side panel
        /// added later fills the remaining width.
        /// </summary>
        public DetailPaneControl() {
            this.AllowDrop = true;
            this.dockPanel = new System.Windows.Controls.DockPanel();
            this.dockPanel.LastChildFill = true;
            this.dockPanel.Focusable = false;
            this.detailGrid = new System.Windows.Controls.Grid();
            System.Windows.Controls.DockPanel.SetDock(this.detailGrid, System.Windows.Controls.Dock.Left);
            // The drop hint goes into detailGrid before any detail, so it sits in the same cell
            // underneath later details until ShowDropHint raises its z-index.
            this.CreateDropHint();
            this.dockPanel.Children.Add(this.detailGrid);
            this.Content = this.dockPanel;
        }
        
        public bool IsUpdateSuppressed() {
            return this.updateSuppressed;
        }
        
        public void SetUpdateSuppressed(bool e) {
            this.updateSuppressed = e;
        }
        
        public Morph.Controls.WorkArea.WorkAreaControl GetWorkArea() {
            return this.workArea;
        }
        
        public void SetWorkArea(Morph.Controls.WorkArea.WorkAreaControl e) {
            this.workArea = e;
            // Each selection change in the work area rebuilds or refreshes the detail through
            // RefreshDetail.
            this.workArea.SelectionChanged += new System.EventHandler(((object v, System.EventArgs s) => {
                this.RefreshDetail();
            }));
        }
        
        public void RefreshDetail() {
            if (this.IsUpdateSuppressed()) {
                return;
            }
            // Checks run in priority order and the first match wins. Extensions mode shows the
            // report object, else the report page, else an empty detail. Diagram mode shows a
            // selected table, then a chart or cross table, then a group, then the module overview.
            // Otherwise it shows several actions, the active action, a table, a chart, a cross
            // table, and finally the overview. Example: with an active, selected action and a
            // selected table control, the action editor wins because it is tested first.
            if (this.GetWorkArea().ExtensionsMode) {
                if ((null != this.GetWorkArea().ReportTabControl.lfu())) {
                    this.ShowReportObject();
                }
                else {
                    if ((null != this.GetWorkArea().ReportTabControl.lfs())) {
                        this.ShowReportPage(this.GetWorkArea().ReportTabControl.lfs());
                    }
                    else {
                        this.ShowEmptyDetail();
                    }
                }
            }
            else {
                if (this.GetWorkArea().DiagramMode) {
                    if ((this.GetWorkArea().ModuleDiagram.SelectedObject is Morph.CSContracts.Table)) {
                        this.ShowTableDetail(false, false);
                    }
                    else {
                        if (((this.GetWorkArea().ModuleDiagram.SelectedObject is Morph.CSContracts.Chart) 
                                    || (this.GetWorkArea().ModuleDiagram.SelectedObject is Morph.CSContracts.CrossTable))) {
                            // Charts and cross tables picked on the diagram always get a new
                            // SelectedObjectContext, with no reuse check.
                            this.SetCurrentDetail(new SelectedObjectContext(this.GetWorkArea(), this.GetWorkArea().ModuleDiagram.SelectedObject));
                        }
                        else {
                            if ((null != this.GetWorkArea().ModuleDiagram.SelectedGroup)) {
                                this.ShowGroupDetail();
                            }
                            else {
                                this.ShowModuleOverview();
                            }
                        }
                    }
                }
                else {
                    if (this.GetWorkArea().HasMultipleSelectedActions) {
                        this.ShowMultipleActions();
                    }
                    else {
                        if (((null != this.GetWorkArea().ActiveAction) 
                                    && this.GetWorkArea().IsActiveActionSelected)) {
                            this.ShowActiveAction();
                        }
                        else {
                            if ((null != this.GetWorkArea().SelectedTableControl)) {
                                this.ShowTableDetail(true, false);
                            }
                            else {
                                if ((null != this.GetWorkArea().SelectedChartControl)) {
                                    this.ShowChartDetail();
                                }
                                else {
                                    if ((null != this.GetWorkArea().SelectedCrossTableControl)) {
                                        this.ShowCrossTableDetail();
                                    }
                                    else {
                                        this.ShowModuleOverview();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        public DetailControl GetCurrentDetail() {
            return this.currentDetail;
        }
        
        /// <summary>
        /// Passing null just clears the pane. The old detail is disposed and taken out of the grid
        /// before the field changes, so only one detail is ever in the grid. Setting the side panel
        /// to null also closes it, which resets the widths. The new detail receives the work area
        /// and a refresh handler before it is added and refreshed. DetailChanged fires last, even
        /// for null, so listeners see the final state.
        /// </summary>
        private void SetCurrentDetail(DetailControl e) {
            if ((null != this.currentDetail)) {
                this.GetCurrentDetail().Dispose();
                this.detailGrid.Children.Remove(this.GetCurrentDetail());
            }
            this.currentDetail = e;
            this.SetSidePanel(null);
            if ((null != this.currentDetail)) {
                this.currentDetail.abeu(this.GetWorkArea());
                this.currentDetail.abfg(new System.EventHandler(this.OnDetailRefreshRequested));
                // Cell 0,0 is the same cell the drop hint occupies.
                Morph.CSContracts.Util.WpfUtil.AddToGrid(this.currentDetail, this.detailGrid, 0, 0, 1, 1);
                this.currentDetail.Refresh();
            }
            this.RaiseDetailChanged();
        }
        
        public System.Windows.Controls.Control GetSidePanel() {
            return this.sidePanel;
        }
        
        /// <summary>
        /// Setting a new panel replaces the old one but does not mark it open. Setting null also
        /// closes the panel, which raises SidePanelClosed if it had been open.
        /// </summary>
        public void SetSidePanel(System.Windows.Controls.Control e) {
            if ((null != this.sidePanel)) {
                this.dockPanel.Children.Remove(this.sidePanel);
            }
            this.sidePanel = e;
            if ((null != this.sidePanel)) {
                this.dockPanel.Children.Add(this.sidePanel);
                System.Windows.Controls.DockPanel.SetDock(this.sidePanel, System.Windows.Controls.Dock.Left);
            }
            else {
                this.SetSidePanelOpen(false);
            }
        }
        
        /// <summary>
        /// When the add-action panel is already shown, it is not rebuilt; a true argument only
        /// makes it flash.
        /// </summary>
        public void ShowAddActionPanel(bool e) {
            if ((false == this.IsAddActionShown())) {
                this.SetCurrentDetail(new Morph.ActionCatalog.AddActionControl());
            }
            else {
                if (e) {
                    ((Morph.ActionCatalog.AddActionControl)(this.GetCurrentDetail())).Flash();
                }
            }
        }
        
        public void ShowModuleOverview() {
            if ((false == this.IsModuleOverviewShown())) {
                this.SetCurrentDetail(new Morph.Controls.ModuleOverviewControl());
            }
            else {
                this.GetModuleOverview().Refresh();
            }
        }
        
        public void ShowGroupDetail() {
            if (this.GetWorkArea().DiagramMode) {
                Morph.CSContracts.Group group = this.GetWorkArea().ModuleDiagram.SelectedGroup;
                if ((null != group)) {
                    // A new page is built only when a different group is selected; the same group
                    // just gets refreshed.
                    if ((false == (this.IsGroupShown() 
                                && (this.GetGroupDetail().GetGroup() == group)))) {
                        this.SetCurrentDetail(new GroupDetailsPage(group));
                    }
                    else {
                        this.GetGroupDetail().Refresh();
                    }
                }
            }
        }
        
        /// <summary>
        /// The first flag goes to the TableEditorView constructor; the second makes the new view
        /// focus its initial control. If no table control is found, the current detail stays as it
        /// was. If the same table control is already shown, nothing happens, not even a refresh.
        /// </summary>
        public void ShowTableDetail(bool e, bool s) {
            Morph.Controls.Workspace.WorkspaceTableControl tableControl = null;
            if (this.GetWorkArea().DiagramMode) {
                Morph.CSContracts.Table table = (this.GetWorkArea().ModuleDiagram.SelectedObject as Morph.CSContracts.Table);
                if ((null != table)) {
                    tableControl = this.GetWorkArea().FindTableControlByTable(table);
                }
            }
            else {
                tableControl = this.GetWorkArea().SelectedTableControl;
            }
            if ((null == tableControl)) {
                return;
            }
            if ((false == (this.IsTableShown() 
                        && (this.GetTableDetail().GetTableControl() == tableControl)))) {
                TableEditorView view = new TableEditorView(tableControl, e);
                if (s) {
                    view.FocusInitialControl();
                }
                this.SetCurrentDetail(view);
            }
        }
        
        public void ShowTableDetailForEdit() {
            this.ShowTableDetail(true, true);
        }
        
        private void ShowMultipleActions() {
            // Guards direct calls; RefreshDetail already checks this before calling.
            if ((false == this.GetWorkArea().HasMultipleSelectedActions)) {
                return;
            }
            if ((false == this.IsMultipleActionsShown())) {
                this.SetCurrentDetail(new SelectedActionsView(this.GetWorkArea().SelectedTableControl));
            }
            else {
                this.GetMultipleActions().Refresh();
            }
        }
        
        public void ShowActiveAction() {
            // A new editor is made when none is shown or when the shown editor's action is no
            // longer the active action; otherwise the existing editor gets qok(true). The editor
            // type comes from ActionInfoProvider.fxf applied to the action's runtime type.
            if (((false == this.IsActionEditorShown()) 
                        || (this.GetActionEditor().qod().Action != this.GetWorkArea().ActiveAction))) {
                ActionEditorRequest request = new ActionEditorRequest();
                request.Owner = this;
                request.ActionType = ActionInfoProvider.fxf(((object)(this.GetWorkArea().ActiveAction)).GetType());
                if ((this.GetWorkArea().ActiveAction is Morph.CSContracts.Actions.IActionWithDataConnector)) {
                    // For actions with a data connector, the pane is cleared first. Creating the
                    // editor is then posted through UiDispatcher.jnw, with the request object
                    // carrying the owner and type to the later call.
                    this.SetCurrentDetail(null);
                    UiDispatcher.jnw(new System.Action(request.ShowActionEditorOnUiThread), false, null);
                }
                else {
                    this.ShowActionEditor(request.ActionType);
                }
            }
            else {
                this.GetActionEditor().qok(true);
            }
        }
        
        public void ShowChartDetail() {
            if ((null == this.GetWorkArea().SelectedChartControl)) {
                return;
            }
            // Unlike tables and groups, a chart detail is rebuilt on every call; nay runs only
            // after the control is in the grid and refreshed.
            ChartDetailControl chartDetail = new ChartDetailControl(this.GetWorkArea().SelectedChartControl);
            this.SetCurrentDetail(chartDetail);
            chartDetail.nay();
        }
        
        public void ShowCrossTableDetail() {
            if ((null == this.GetWorkArea().SelectedCrossTableControl)) {
                return;
            }
            SourceTablePage page = new SourceTablePage(this.GetWorkArea().SelectedCrossTableControl);
            this.SetCurrentDetail(page);
            // NotifyChange is called after SetCurrentDetail, so the page is already initialized
            // with the work area when it receives rxf's value.
            page.NotifyChange(this.GetWorkArea().SelectedCrossTableControl.rxf());
        }
        
        public void ShowReportDetail(AnalysisContext e) {
            AnalysisDetailsPage page = new AnalysisDetailsPage(e);
            this.SetCurrentDetail(page);
        }
        
        public void ShowCrossTableProperties(CrossTableContext e) {
            CrossTablePropertiesPage page = new CrossTablePropertiesPage(e);
            this.SetCurrentDetail(page);
            page.ApplyChange(e.gws());
        }
        
        public void ShowEmptyDetail() {
            this.SetCurrentDetail(new EmptyDetailControl());
        }
        
        public void ShowReportPage(Morph.CSContracts.PdfReporting.ReportPage e) {
            this.SetCurrentDetail(new Morph.PdfReporting.ReportPageOverviewControl(e));
        }
        
        public void ShowReportObject() {
            Morph.CSContracts.PdfReporting.ReportObject reportObject = this.GetWorkArea().ReportTabControl.lfu();
            if ((null != reportObject)) {
                ReportObjectDetailControl detail = new ReportObjectDetailControl();
                this.SetCurrentDetail(detail);
                // The detail is placed before its editor is created and passed in through vum.
                ReportEditorBase editor = ReportEditorBase.gup(reportObject);
                detail.vum(editor);
            }
            else {
                this.SetCurrentDetail(new EmptyDetailControl());
            }
        }
        
        public void ShowContentEditor() {
            // An existing content editor is handed to ColumnValues.kkn instead of being replaced.
            if ((this.GetCurrentDetail() is ContentEditorControl)) {
                ColumnValues.kkn(((System.Windows.Controls.Control)(this.GetCurrentDetail())));
            }
            else {
                this.SetCurrentDetail(new ContentEditorControl());
            }
        }
        
        public bool IsSidePanelOpen() {
            return this.sidePanelOpen;
        }
        
        /// <summary>
        /// Opening pins the detail's width to the pane's current ActualWidth, so the side panel
        /// takes only the space beside it. Closing removes the panel and sets the width back to
        /// NaN, which means automatic sizing. The early return makes opened and closed events fire
        /// only on real transitions.
        /// </summary>
        public void SetSidePanelOpen(bool e) {
            if ((this.sidePanelOpen == e)) {
                return;
            }
            this.sidePanelOpen = e;
            if (this.sidePanelOpen) {
                if ((null != this.GetCurrentDetail())) {
                    this.GetCurrentDetail().Width = this.ActualWidth;
                }
                this.RaiseSidePanelOpened();
            }
            else {
                if ((null != this.sidePanel)) {
                    this.dockPanel.Children.Remove(this.sidePanel);
                    this.sidePanel = null;
                }
                if ((null != this.GetCurrentDetail())) {
                    this.GetCurrentDetail().Width = double.NaN;
                }
                this.RaiseSidePanelClosed();
            }
        }
        
        /// <summary>
        /// Returns null when no detail is shown, so callers can tell there was no answer apart from
        /// an explicit yes or no.
        /// </summary>
        public System.Nullable<bool> AllowSelectionChange(bool e) {
            if ((null != this.GetCurrentDetail())) {
                return this.GetCurrentDetail().AllowSelectionChange(e);
            }
            return default(System.Nullable<bool>);
        }
        
        /// <summary>
        /// With no detail there is nothing to apply, so the result is true; otherwise it is the
        /// detail's own Apply result.
        /// </summary>
        public bool ApplyCurrentDetail() {
            return ((null == this.GetCurrentDetail()) 
                        || this.GetCurrentDetail().Apply());
        }
        
        public void RevertCurrentDetail() {
            if ((null != this.GetCurrentDetail())) {
                this.GetCurrentDetail().Revert(true);
            }
        }
        
        public void RefreshCurrentDetail() {
            if ((null != this.GetCurrentDetail())) {
                this.GetCurrentDetail().Refresh();
            }
        }
        
        public void ClearDetail() {
            this.SetCurrentDetail(null);
        }
        
        public bool IsAddActionShown() {
            return (this.GetCurrentDetail() is Morph.ActionCatalog.AddActionControl);
        }
        
        public bool IsActionEditorShown() {
            return (this.GetCurrentDetail() is ActionEditorControl);
        }
        
        public bool IsChartShown() {
            return (this.GetCurrentDetail() is ChartDetailControl);
        }
        
        public bool IsMultipleActionsShown() {
            return (this.GetCurrentDetail() is SelectedActionsView);
        }
        
        public bool IsTableShown() {
            return (this.GetCurrentDetail() is TableEditorView);
        }
        
        public bool IsGroupShown() {
            return (this.GetCurrentDetail() is GroupDetailsPage);
        }
        
        public bool IsModuleOverviewShown() {
            return (this.GetCurrentDetail() is Morph.Controls.ModuleOverviewControl);
        }
        
        public bool IsParametersShown() {
            return (this.IsModuleOverviewShown() && this.GetModuleOverview().IsParametersControlShown);
        }
        
        public bool IsReportObjectShown() {
            return (this.GetCurrentDetail() is ReportObjectDetailControl);
        }
        
        public bool IsCrossTableShown() {
            return (this.GetCurrentDetail() is SourceTablePage);
        }
        
        public bool IsReportDetailShown() {
            return (this.GetCurrentDetail() is AnalysisDetailsPage);
        }
        
        public bool IsItemShown() {
            return (this.GetCurrentDetail() is CrossTablePropertiesPage);
        }
        
        public bool IsTextShown() {
            // Any detail that implements IEditablePage counts, whatever its concrete type.
            return (this.GetCurrentDetail() is IEditablePage);
        }
        
        public bool HasLineAtBottom() {
            return ((null != this.GetCurrentDetail()) 
                        && this.GetCurrentDetail().HasLineAtBottom);
        }
        
        /// <summary>
        /// The typed getters cast only when the matching Is check passes and return null for any
        /// other detail type or an empty pane.
        /// </summary>
        public GroupDetailsPage GetGroupDetail() {
            if (this.IsGroupShown()) {
                return ((GroupDetailsPage)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        public Morph.Controls.ModuleOverviewControl GetModuleOverview() {
            if (this.IsModuleOverviewShown()) {
                return ((Morph.Controls.ModuleOverviewControl)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        public ActionEditorControl GetActionEditor() {
            if (this.IsActionEditorShown()) {
                return ((ActionEditorControl)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        public ActionEditorBase GetActionViewModel() {
            if ((null != this.GetActionEditor())) {
                return this.GetActionEditor().qod();
            }
            return null;
        }
        
        public SelectedActionsView GetMultipleActions() {
            if (this.IsMultipleActionsShown()) {
                return ((SelectedActionsView)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        public TableEditorView GetTableDetail() {
            if (this.IsTableShown()) {
                return ((TableEditorView)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        public ChartDetailControl GetChartDetail() {
            if (this.IsChartShown()) {
                return ((ChartDetailControl)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        public SourceTablePage GetCrossTableDetail() {
            if (this.IsCrossTableShown()) {
                return ((SourceTablePage)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        public CrossTablePropertiesPage GetItemDetail() {
            if (this.IsItemShown()) {
                return ((CrossTablePropertiesPage)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        public AnalysisDetailsPage GetReportDetail() {
            if (this.IsReportDetailShown()) {
                return ((AnalysisDetailsPage)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        public IEditablePage GetTextDetail() {
            if (this.IsTextShown()) {
                return ((IEditablePage)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        public ReportObjectDetailControl GetReportObjectDetail() {
            if (this.IsReportObjectShown()) {
                return ((ReportObjectDetailControl)(this.GetCurrentDetail()));
            }
            return null;
        }
        
        /// <summary>
        /// Disposes the shown detail but keeps the reference, so it stays in currentDetail and in
        /// the grid afterward.
        /// </summary>
        public void Dispose() {
            if ((null != this.GetCurrentDetail())) {
                this.GetCurrentDetail().Dispose();
            }
        }
        
        public void CloseDetail() {
            if ((null != this.GetCurrentDetail())) {
                this.GetCurrentDetail().__n2c9f4149dd200ed06a5e79ed();
            }
        }
        
        public void ActivateDetail() {
            if ((null != this.GetCurrentDetail())) {
                this.GetCurrentDetail().__n400fbad1022100cfc8a05959();
            }
        }
        
        private void CreateDropHint() {
            this.dropHint = new DropHintControl();
            this.dropHint.Visibility = System.Windows.Visibility.Hidden;
            // DragEnter highlights the hint only for acceptable data. DragOver re-runs the check
            // on each move so Effects stays correct, and marks the event handled.
            this.dropHint.DragEnter += new System.Windows.DragEventHandler(((object e, System.Windows.DragEventArgs s) => {
                if (this.CanDropActions(e, s)) {
                    this.SetDropHintHighlighted(true);
                }
            }));
            this.dropHint.DragLeave += new System.Windows.DragEventHandler(((object e, System.Windows.DragEventArgs s) => {
                this.SetDropHintHighlighted(false);
            }));
            this.dropHint.DragOver += new System.Windows.DragEventHandler(((object e, System.Windows.DragEventArgs s) => {
                this.CanDropActions(e, s);
                s.Handled = true;
            }));
            this.dropHint.Drop += new System.Windows.DragEventHandler(((object e, System.Windows.DragEventArgs s) => {
                if ((false == this.CanDropActions(e, s))) {
                    return;
                }
                // A drop removes the work area's currently selected actions, not the list carried
                // in the drag data, and only when the work area allows removal.
                if (this.GetWorkArea().CanRemoveSelectedActions) {
                    this.GetWorkArea().RemoveSelectedActions();
                }
                s.Handled = true;
            }));
            Morph.CSContracts.Util.WpfUtil.AddToGrid(this.dropHint, this.detailGrid, 0, 0, 1, 1);
        }
        
        public void ShowDropHint(bool e) {
            if (e) {
                // The flag only chooses the hint text. The highlight is reset so a previous drag's
                // highlight does not carry over.
                this.dropHint.Text = StringTable.bgw(1647219730);
            }
            else {
                this.dropHint.Text = StringTable.bgw(1647219726);
            }
            this.dropHint.wqu(false);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(true, new System.Windows.UIElement[] {
                        this.dropHint});
            // A z-index of 1 lifts the hint above the detail that shares its grid cell.
            System.Windows.Controls.Panel.SetZIndex(this.dropHint, 1);
        }
        
        public void HideDropHint() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new System.Windows.UIElement[] {
                        this.dropHint});
        }
        
        private void SetDropHintHighlighted(bool e) {
            this.dropHint.wqu(e);
        }
        
        private bool CanDropActions(object e, System.Windows.DragEventArgs s) {
            // Effects is set to None first so every rejected case ends with no drop allowed. Only
            // the first action's Table is checked; a non-empty list whose first action has a table
            // allows Move.
            s.Effects = System.Windows.DragDropEffects.None;
            if ((false == s.Data.GetDataPresent(typeof(System.Collections.Generic.List<Morph.CSContracts.Actions.ActionBase>)))) {
                return false;
            }
            System.Collections.Generic.List<Morph.CSContracts.Actions.ActionBase> actions = ((System.Collections.Generic.List<Morph.CSContracts.Actions.ActionBase>)(s.Data.GetData(typeof(System.Collections.Generic.List<Morph.CSContracts.Actions.ActionBase>))));
            if ((Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(((System.Collections.IList)(actions))) 
                        || (null == actions[0].Table))) {
                return false;
            }
            s.Effects = System.Windows.DragDropEffects.Move;
            return true;
        }
        
        public event System.EventHandler SidePanelOpened;
        
        public event System.EventHandler SidePanelClosed;
        
        public event System.EventHandler DetailChanged;
        
        public event System.EventHandler DetailRefreshRequested;
        
        /// <summary>
        /// Each Raise method checks for subscribers before invoking and always passes this pane as
        /// the sender with empty arguments.
        /// </summary>
        protected void RaiseSidePanelOpened() {
            if ((null != this.SidePanelOpened)) {
                this.SidePanelOpened(this, System.EventArgs.Empty);
            }
        }
        
        protected void RaiseSidePanelClosed() {
            if ((null != this.SidePanelClosed)) {
                this.SidePanelClosed(this, System.EventArgs.Empty);
            }
        }
        
        protected void RaiseDetailChanged() {
            if ((null != this.DetailChanged)) {
                this.DetailChanged(this, System.EventArgs.Empty);
            }
        }
        
        protected void RaiseDetailRefreshRequested() {
            if ((null != this.DetailRefreshRequested)) {
                this.DetailRefreshRequested(this, System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Forwards a refresh request from the current detail, so listeners subscribe once on the
        /// pane instead of on each detail.
        /// </summary>
        private void OnDetailRefreshRequested(object e, System.EventArgs s) {
            this.RaiseDetailRefreshRequested();
        }
        
        /// <summary>
        /// The control is placed in the pane before the editor exists. The type must derive from
        /// ActionEditorBase and have a parameterless constructor, or the creation or cast throws.
        /// The editor receives the active action before being passed to the control through qoe.
        /// </summary>
        private void ShowActionEditor(System.Type e) {
            ActionEditorControl editorControl = new ActionEditorControl();
            this.SetCurrentDetail(editorControl);
            ActionEditorBase editor = ((ActionEditorBase)(System.Activator.CreateInstance(e)));
            editor.Action = this.GetWorkArea().ActiveAction;
            editorControl.qoe(editor);
        }
        
        /// <summary>
        /// Holds the action type and owning pane so the deferred dispatcher call can create the
        /// editor later.
        /// </summary>
        private sealed class ActionEditorRequest {
            public System.Type ActionType;
            
            public DetailPaneControl Owner;
            
            internal void ShowActionEditorOnUiThread() {
                this.Owner.ShowActionEditor(this.ActionType);
            }
        }
    }
}
