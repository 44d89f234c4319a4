/*
 * Holds the code behind a workspace user control. It routes selection events from the explorer,
 * the sheet workspaces and the report workspaces, and carries out edits on tables, charts, series,
 * actions, groups and report objects. Most public commands follow one order: notify ChangeApplier,
 * push a command object onto CommandHistory, apply the change through a public auxiliary method
 * that updates both the model and its controls, and then call AutoRunService.fcs when the module's
 * AutoRun is set. Selection is not stored here; each call reads it from the explorer's current
 * host, that host's WorkspaceView2 and its selected control. Two view modes, module mode and
 * module bar mode, are tracked in fields and swap the layout and panels. Leaving module mode
 * restores the side bar, module tree and module bar states saved on entry.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using Morph.Controls.Workspace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using Morph.FSContracts;
using Morph.Engine;
using Morph.DataServices;
using Microsoft.FSharp.Core;

namespace Workbench
{
    /// <summary>
    /// Interaction logic for WorkspaceView.xaml
    /// </summary>
    internal sealed partial class WorkspaceView : UserControl
    {
        #region " initialization "

        /// <summary>
        /// Controller set from outside through SetController. GetProject and GetModule reach the
        /// model only through it, so calling them before SetController throws a
        /// NullReferenceException.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Current explorer. Every workspace lookup in this class goes through it via
        /// GetSheetWorkspace, and SetExplorer keeps its event subscriptions in step with this
        /// field.
        /// </summary>
        private ExplorerControl explorer = null;
        /// <summary>
        /// Width remembered by HideSideBar and reapplied by ShowSideBar. Null makes ShowSideBar
        /// fall back to 360, and LoadLayoutSettings clears it when the side bar starts hidden.
        /// </summary>
        private GridLength? savedSideBarWidth;
        /// <summary>
        /// Workspace maximized while module mode is on. It is set when module mode is entered and
        /// cleared when it is left, and CurrentWorkspaceObjectControl reads its moving control.
        /// </summary>
        private WorkspaceView2 moduleWorkspace = null;
        private bool isModuleMode;
        /// <summary>
        /// Panel currently placed in row 1 of moduleTreeGrid, or null. ShowPanel and HidePanel are
        /// the only places that add or remove it.
        /// </summary>
        private UserControl bottomPanel;
        /// <summary>
        /// These three flags capture state on entry to module mode. Leaving the mode restores them,
        /// and SaveLayoutSettings saves them while the mode hides the real values.
        /// </summary>
        private bool sideBarShownBeforeModuleMode;
        private bool moduleTreeShownBeforeModuleMode;
        private bool moduleBarModeBeforeModuleMode;
        /// <summary>
        /// While set, mainBorder shows the module bar instead of the explorer, and SetExplorer
        /// leaves mainBorder untouched.
        /// </summary>
        private bool isModuleBarMode;
        private ModuleBarControl moduleBar;
        /// <summary>
        /// One join panel and one union panel are created once and reused by every show call.
        /// IsJoinPanelShown and IsUnionPanelShown compare bottomPanel with these instances by
        /// reference.
        /// </summary>
        private JoinControl joinControl = new JoinControl();
        private UnionControl unionControl = new UnionControl();

        #endregion

        /// <summary>
        /// Builds the XAML tree first, so the named elements exist. It then creates the module bar
        /// with this view as its owner. The explorer and the controller are not set here; they
        /// arrive later through SetExplorer and SetController.
        /// </summary>
        public WorkspaceView()
        {
            InitializeComponent();
            SetModuleBar(new ModuleBarControl(this));
        }

        /// <summary>
        /// Recomputes the side bar cap on every resize, so the side bar cannot squeeze the main
        /// content below its minimum column width.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustSideBarMaxWidth(e.NewSize.Width);
        }

        /// <summary>
        /// Computes the widest the side bar column may be: the total width minus the splitter, the
        /// minimum width column, the side column and a 20 pixel margin, clamped at 0. For example,
        /// a width of 1000 with a 2 pixel splitter, a 600 pixel minimum and a 40 pixel side column
        /// gives 1000 - 2 - 600 - 40 - 20 = 338. A zero or negative width is ignored entirely.
        /// </summary>
        private void AdjustSideBarMaxWidth(double width)
        {
            if (0 < width)
            {
                double maxWidth = Math.Max(0, width - splitterColumn.ActualWidth - minWidthColumn.MinWidth - sideColumn.ActualWidth - 20);
                sideBarColumn.MaxWidth = maxWidth;

                // Setting MaxWidth alone is not relied on to shrink a column that is already
                // wider. An explicit Width is written whenever the current width exceeds the new
                // cap.
                if (sideBarColumn.ActualWidth > maxWidth)
                {
                    sideBarColumn.Width = new GridLength(maxWidth);
                }
            }
        }

        public MainWindow GetController() { return (mainWindow); }

        public void SetController(MainWindow controller) { mainWindow = (controller); }

        /// <summary>
        /// Goes through the controller field, so it needs SetController to have run.
        /// </summary>
        public Project GetProject() { return GetController().GetProject(); }

        /// <summary>
        /// Returns null when no project is open. The many commands below that read
        /// GetModule().AutoRun assume a module is present.
        /// </summary>
        public Module GetModule() { return GetProject()?.SelectedModule; }

        #region " ModuleNavigator "

        public ExplorerControl GetSheetWorkspace() { return (explorer); }

        /// <summary>
        /// Swaps the explorer and moves the event subscriptions from the old one to the new one, so
        /// handlers do not fire for a detached explorer. In module bar mode mainBorder keeps
        /// showing the module bar; SetModuleBarMode(false) later puts the explorer back. Passing
        /// null unhooks the old explorer and, outside module bar mode, empties mainBorder.
        /// </summary>
        public void SetExplorer(ExplorerControl value)
        {
            if (explorer != null) { UnhookExplorer(explorer); }

            explorer = value;

            if (!isModuleBarMode) { mainBorder.Child = (System.Windows.UIElement)explorer; }

            if (explorer != null) { HookExplorer(explorer); }
        }

        /// <summary>
        /// Subscribes the before-selection and selection-changed handlers. UnhookExplorer must
        /// mirror these calls with the same methods, or the old explorer keeps calling into this
        /// view.
        /// </summary>
        public void HookExplorer(ExplorerControl control)
        {
            control.bfv(CB_Moduleobject_OnBeforeObjectSelected);
            control.SelectionChanged += new SelectionChangedEventHandler(CB_ModuleObject_OnSelectionChanged);
        }

        public void UnhookExplorer(ExplorerControl control)
        {
            control.bfw(CB_Moduleobject_OnBeforeObjectSelected);
            // Removing with a new delegate instance still detaches the handler added in
            // HookExplorer, because delegate equality compares the target and the method.
            control.SelectionChanged -= new SelectionChangedEventHandler(CB_ModuleObject_OnSelectionChanged);
        }

        /// <summary>
        /// Wires one host's sheet workspace and report workspace into this view. Before-selection
        /// handlers funnel into OnObjectCancelling, selection-changed handlers end in
        /// OnSelectionChangedRaised, and renames go through RenameObject. The report delete request
        /// only refreshes the status bar. UnhookWorkspace must remove exactly the same set.
        /// </summary>
        public void HookWorkspace(WorkspaceHost host)
        {
            WorkspaceView2 workspace = host.dll();

            workspace.AddSelectionChangingHandler(CB_workspace_OnBeforeModuleObjectSelected);
            workspace.AddSelectionChangedHandler(CB_workspace_OnSelectionChanged);
            workspace.AddRenamingHandler(CB_workspace_OnModuleObjectRenaming);
            workspace.AddFileDropHandler(CB_workspace_OnDeletingRequest);

            ReportWorkspace reportWorkspace = host.dln();

            reportWorkspace.ztd(CB_ZReportingWorkspace_OnBeforeObjectSelected);
            reportWorkspace.ztf(CB_ZReportingWorkspace_OnSelectionChanged);
            reportWorkspace.zth(CB_ZReportingWorkspace_OnRequestDelete);
        }

        /// <summary>
        /// Mirror of HookWorkspace. It detaches from the same two workspaces obtained through dll
        /// and dln, so the pair must stay in step when a handler is added.
        /// </summary>
        public void UnhookWorkspace(WorkspaceHost host)
        {
            WorkspaceView2 workspace = host.dll();

            workspace.RemoveSelectionChangingHandler(CB_workspace_OnBeforeModuleObjectSelected);
            workspace.RemoveSelectionChangedHandler(CB_workspace_OnSelectionChanged);
            workspace.RemoveRenamingHandler(CB_workspace_OnModuleObjectRenaming);
            workspace.RemoveFileDropHandler(CB_workspace_OnDeletingRequest);

            ReportWorkspace reportWorkspace = host.dln();

            reportWorkspace.zte(CB_ZReportingWorkspace_OnBeforeObjectSelected);
            reportWorkspace.ztg(CB_ZReportingWorkspace_OnSelectionChanged);
            reportWorkspace.zti(CB_ZReportingWorkspace_OnRequestDelete);
        }

        private void CB_Moduleobject_OnBeforeObjectSelected(object sender, CancelObjectEventArgs e)
        {
            OnObjectCancelling(e);
        }

        /// <summary>
        /// Runs only when the explorer has a current host. If the current workspace is not busy,
        /// every chart in it is refreshed once and the workspace is then marked busy, so later
        /// selection changes skip the chart refresh while the flag stays set. Opened is raised
        /// afterwards. The column bar is always pointed at the current table control, which is null
        /// when a chart or nothing is selected.
        /// </summary>
        private void CB_ModuleObject_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GetSheetWorkspace().iye() != null)
            {
                if (!CurrentWorkspace().GetIsBusy())
                {
                    CurrentWorkspace().GetCharts().ForEach((ChartItemView v) =>
                    {
                        v.Refresh();
                    });
                    CurrentWorkspace().SetIsBusy(true);
                }
                OnSelectionChangedRaised();
            }

            hr.dob();
            columnBarPanel.kbc(CurrentTableControl());
        }

        private void CB_workspace_OnBeforeModuleObjectSelected(object sender, CancelObjectEventArgs e)
        {
            OnObjectCancelling(e);
        }

        private void CB_workspace_OnSelectionChanged(object sender, EventArgs e)
        {
            columnBarPanel.kbc(CurrentTableControl());
            OnSelectionChangedRaised();
        }

        /// <summary>
        /// Cancels the rename when RenameObject returns false, so the title editor keeps the old
        /// name. A target that is not a ModelObject becomes null through the as cast and also
        /// fails.
        /// </summary>
        private void CB_workspace_OnModuleObjectRenaming(object sender, NoteChangedArgs e)
        {
            e.Cancel = (!RenameObject(e.Object as Morph.CSContracts.ModelObject, e.bpn()));
        }

        /// <summary>
        /// Forwards the file drop arguments to OnObjectSelected, which raises ObjectSelected with
        /// them.
        /// </summary>
        private void CB_workspace_OnDeletingRequest(object sender, FileDropArgs e)
        {
            OnObjectSelected(e);
        }

        private void CB_ZReportingWorkspace_OnBeforeObjectSelected(object sender, CancelObjectEventArgs e)
        {
            OnObjectCancelling(e);
        }

        private void CB_ZReportingWorkspace_OnSelectionChanged(object sender, EventArgs e)
        {
            OnSelectionChangedRaised();
        }

        /// <summary>
        /// The report workspace's delete request leads only to a status bar refresh here; the
        /// removal itself happens elsewhere.
        /// </summary>
        private void CB_ZReportingWorkspace_OnRequestDelete(object sender, ObjectEventArgs e)
        {
            GetController().RefreshStatusBar();
        }

        #endregion

        #region " FilterPanel "

        /// <summary>
        /// On each change of the selected column, shows or hides the splitter separator and the
        /// column bar's bottom border according to actionPane.wye.
        /// </summary>
        private void CB_ColumnBar_OnSelectedColumnChanged(object sender, EventArgs e)
        {
            SetSideBarSeparatorVisible(actionPane.wye());
        }

        private void CB_ColumnBar_OnSelectionProfileChanged(object sender, EventArgs e)
        {
            GetController().RefreshStatusBar();
        }

        /// <summary>
        /// Moves the action pane out of contentGrid and docks it directly in RootDock in place of
        /// MainGrid, then raises ReportChanged. CB_ZReportingWorkspace_OnModuleChanged undoes
        /// exactly these steps, so the two handlers must stay inverse to each other.
        /// </summary>
        private void CB_workspace_OnModuleChanged(object sender, EventArgs e)
        {
            this.contentGrid.Children.Remove(this.actionPane);
            this.RootDock.Children.Remove(this.MainGrid);
            this.RootDock.Children.Add(this.actionPane);

            OnModuleBarShown();
        }

        /// <summary>
        /// Reverses CB_workspace_OnModuleChanged. MainGrid returns to RootDock and the action pane
        /// goes back into cell (0,0) of contentGrid, then LayoutChanged is raised. The pane is
        /// removed from RootDock first because a WPF element can have only one logical parent.
        /// </summary>
        private void CB_ZReportingWorkspace_OnModuleChanged(object sender, EventArgs e)
        {
            // Display Z-Reporting Bar
            this.RootDock.Children.Remove(this.actionPane);
            this.RootDock.Children.Add(this.MainGrid);

            WpfUtil.AddToGrid(this.actionPane, this.contentGrid, 0, 0, 1, 1);

            OnLayoutChanged();
        }

        #endregion

        #region " Misc "

        /// <summary>
        /// UpdateLayout forces a synchronous layout pass. This makes ActualWidth and the column
        /// widths used by AdjustSideBarMaxWidth reflect the column bar's new content.
        /// </summary>
        private void CB_ColumnBar_RefreshCompleted(object sender, EventArgs e)
        {
            this.UpdateLayout();
            AdjustSideBarMaxWidth(ActualWidth);
        }

        private void CB_ColumnBar_ColumnFilterStateChanged(object sender, EventArgs e)
        {
            this.UpdateLayout();
            AdjustSideBarMaxWidth(ActualWidth);
        }

        #endregion

        #region " considering "

        /// <summary>
        /// Actions can run only when there is a current workspace that has a group. In module mode,
        /// a chart as the maximized workspace's moving control also blocks running.
        /// </summary>
        public bool CanRunAction()
        {
            if (CurrentWorkspace() == null || CurrentWorkspace().GetGroup() == null)
            {
                return false;
            }
            if (IsModuleMode() && CurrentWorkspaceObjectControl() is ChartItemView)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the controller's bottom panel and deselects the current action before passing the
        /// value to the action pane. It then shows the side bar so the pane can be seen.
        /// </summary>
        public void ShowAction(bool value)
        {
            GetController().CloseBottomPanel(true);
            SelectCurrentAction(false);
            actionPane.wxe(value);
            SetSideBarShown(true);
        }

        /// <summary>
        /// Walks every action button of every table control in every sheet workspace and passes
        /// each button to GridMath.fqy and GridMath.fqz. Almost every model change here calls it,
        /// so its cost grows with the total number of actions across all groups.
        /// </summary>
        public void ResetActionButtons()
        {
            foreach (WorkspaceView2 workspace in GetSheetWorkspace().iyh())
            {
                foreach (WorkspaceTableControl by in workspace.GetTables())
                {
                    foreach (ActionButton btn in by.ActionButtons)
                    {
                        GridMath.fqy(btn);
                        GridMath.fqz(btn);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes whatever displays the given action after its state changes. For a chart action
        /// it refreshes the chart view owning the action, and the action pane when that pane shows
        /// the action's chart. For other actions it refreshes the first table holding a button for
        /// the action, together with its button image, and also refreshes the table when the action
        /// is active there or is linked by kd.exs to an active action with side effects. In both
        /// cases report items and the bottom panel are refreshed last.
        /// </summary>
        public void RefreshActionState(ActionBase action, bool value)
        {
            if (action is ChartAction)
            {
                foreach (WorkspaceView2 wsp in GetSheetWorkspace().iyh())
                {
                    foreach (ChartItemView wsc in wsp.GetCharts())
                    {
                        if (wsc.pvl().Action == action)
                        {
                            wsc.Refresh();
                            // Breaks only the inner loop; the remaining workspaces are still
                            // scanned.
                            break;
                        }
                    }
                }

                if (actionPane.wxx() && actionPane.wyh().npd() == ((ChartAction)action).Chart)
                {
                    actionPane.wxt();
                }
            }
            else
            {
                foreach (WorkspaceView2 wsp in GetSheetWorkspace().iyh())
                {
                    foreach (WorkspaceTableControl wst in wsp.GetTables())
                    {
                        ActionButton btn = wst.FindActionButton(action);
                        if (btn != null)
                        {
                            GridMath.fqy(btn);

                            if (ActionCatalog.clh(action))
                            {
                                btn.Image = ActionCatalog.cli(action);
                            }

                            if (action == wst.ActiveAction)
                            {
                                wst.Refresh();

                                // hr.dob and hr.doa run only when the refreshed table is the
                                // selected one in the current workspace, so background tables
                                // leave them alone.
                                if ((wsp == CurrentWorkspace()) && (wst == CurrentTableControl()))
                                {
                                    hr.dob();
                                    hr.doa();
                                }
                            }
                            else if (wst.ActiveAction.CausesSideEffects)
                            {
                                if (kd.exs(action, wst.ActiveAction))
                                {
                                    wst.Refresh();

                                    if ((wsp == CurrentWorkspace()) && (wst == CurrentTableControl()))
                                    {
                                        hr.doa();
                                    }
                                }
                            }

                            // Stops at the first table that owns a button for the action; the
                            // outer workspace loop still continues.
                            break;
                        }
                    }
                }

                // When the action pane shows an action, the value is passed to it if that is the
                // changed action. It is passed again if the pane's action has side effects and
                // kd.exs links the two. Both tests can pass, which makes the call run twice.
                if (actionPane.wxw())
                {
                    if (actionPane.wyg().tuu() == action)
                    {
                        actionPane.wyg().__n17600f39433f23597faf05da(value);
                    }

                    if (actionPane.wyg().tuu().CausesSideEffects)
                    {
                        if (kd.exs(action, actionPane.wyg().tuu()))
                        {
                            actionPane.wyg().__n17600f39433f23597faf05da(value);
                        }
                    }
                }
            }

            {
                // In report mode, only a change to a table's last action refreshes that table's
                // report item.
                if (IsReportMode() && action == action.Parent.LastAction)
                {
                    ObjectControl zwi = FindReportItem(action.Parent);
                    if (zwi != null)
                    {
                        zwi.__n17600f39433f23597faf05da();
                    }
                }

                if (CurrentAction() == action)
                {
                    RefreshPanel();
                }
            }
        }

        /// <summary>
        /// Skipped in module mode, where only the maximized workspace is in use.
        /// </summary>
        public void RefreshSideBars()
        {
            if (!IsModuleMode())
            {
                foreach (WorkspaceView2 workspace in GetSheetWorkspace().iyh())
                {
                    workspace.RequestRefresh();
                }
            }
        }

        public void RefreshObjects()
        {
            foreach (WorkspaceView2 workspace in GetSheetWorkspace().iyh())
            {
                foreach (WorkspaceObjectControl v in workspace.GetObjectControls())
                {
                    v.Refresh();
                }
            }
        }

        public void RefreshReportSideBar()
        {
            if (IsReportMode())
            {
                foreach (ReportWorkspace reportWorkspace in GetSheetWorkspace().iyi())
                {
                    reportWorkspace.zsw();
                }
            }
        }

        /// <summary>
        /// First collects into a set every object control that uses any of the given meta columns,
        /// so a control matching several columns is refreshed only once. Table controls then
        /// refresh only their data grid through xiw; other controls get a full Refresh. An empty
        /// sequence refreshes nothing.
        /// </summary>
        public void RefreshMetaColumns(IEnumerable<MetaColumn> metaColumns)
        {
            HashSet<WorkspaceObjectControl> voc = new HashSet<WorkspaceObjectControl>();

            foreach (WorkspaceView2 wos in GetSheetWorkspace().iyh())
            {
                foreach (WorkspaceObjectControl opc in wos.GetObjectControls())
                {
                    foreach (MetaColumn metaColumn in metaColumns)
                    {
                        if (opc.UsesMetaColumn(metaColumn) && !voc.Contains(opc))
                        {
                            voc.Add(opc);
                        }
                    }
                }
            }

            foreach (WorkspaceObjectControl woc in voc)
            {
                if (woc is WorkspaceTableControl)
                {
                    ((WorkspaceTableControl)woc).DataGrid.xiw();
                }
                else
                {
                    woc.Refresh();
                }
            }
        }

        /// <summary>
        /// In module mode, a join panel shown at the bottom is also refreshed through jnr.
        /// </summary>
        public void RefreshMetaColumnsAndPanel(IEnumerable<MetaColumn> metaColumns)
        {
            RefreshMetaColumns(metaColumns);

            if (IsModuleMode() && bottomPanel is JoinControl)
            {
                ((JoinControl)bottomPanel).jnr();
            }
        }

        /// <summary>
        /// Resizes the column in every sheet table and every report item that uses it, then passes
        /// it to hr.doc, whether or not any match was found.
        /// </summary>
        public void ResizeMetaColumn(MetaColumn metaColumn)
        {
            foreach (WorkspaceView2 wos in GetSheetWorkspace().iyh())
            {
                foreach (WorkspaceTableControl wtc in wos.GetTables())
                {
                    if (wtc.UsesMetaColumn(metaColumn))
                    {
                        wtc.ResizeColumn(metaColumn);
                    }
                }
            }

            foreach (ReportWorkspace wos in GetSheetWorkspace().iyi())
            {
                foreach (ReportItem ortc in wos.zsd())
                {
                    if (ortc.iqm(metaColumn))
                    {
                        ortc.iql(metaColumn);
                    }
                }
            }

            hr.doc(metaColumn);
        }

        public void ClearAllTables()
        {
            foreach (WorkspaceView2 workspace in GetSheetWorkspace().iyh())
            {
                workspace.ClearTables();
            }
        }

        /// <summary>
        /// Invalidates the action and its dependents in the model. It then refreshes the controls,
        /// the action buttons, the controller's action and error counts and the bottom panel. A
        /// null action does nothing.
        /// </summary>
        public void InvalidateAction(ActionBase action)
        {
            if (action == null) { return; }

            ModelServices.InvalidateDependentActions(action.Module, action);
            RefreshObjects();
            ResetActionButtons();

            GetController().RefreshActionCount(true);
            GetController().RefreshErrorCount(true);
            RefreshPanel();
        }

        /// <summary>
        /// Same as InvalidateAction, but also calls AutoRunService.fcs when AutoRun is on.
        /// GetModule must not be null here.
        /// </summary>
        public void RunAction(ActionBase action)
        {
            InvalidateAction(action);

            if (GetModule().AutoRun)
            {
                AutoRunService.fcs();
            }
        }

        public void ClearSelection() { GetSheetWorkspace().beo(); }

        /// <summary>
        /// Only cancels pending title edits in the current workspace; selection and model are
        /// untouched.
        /// </summary>
        public void ClearWorkspace()
        {
            if (CurrentWorkspace() != null) { CurrentWorkspace().CancelAllTitleEdits(); }
        }

        public void ApplyActionHit(ActionHitResult hit) { CurrentWorkspace().ApplyActionHit(hit); }

        /// <summary>
        /// Scrolls the active action button into view when it is visible, and otherwise the whole
        /// table control. Nothing happens without a table control or an active button.
        /// </summary>
        private void BringActiveActionIntoView()
        {
            if (CurrentTableControl() != null && CurrentTableControl().ActiveActionButton != null)
            {
                if (CurrentTableControl().ActiveActionButton.IsVisible)
                {
                    CurrentTableControl().ActiveActionButton.BringIntoView();
                }
                else
                {
                    CurrentTableControl().BringIntoView();
                }
            }
        }

        /// <summary>
        /// Navigates to an action anywhere in the project. An action from another project shows a
        /// message and returns false. Otherwise the method selects the module in the tree, leaves
        /// report mode, and drops module mode when the maximized object is not the action's table
        /// or chart. An action that is already current and selected is only scrolled to. The action
        /// pane can veto through wxq. Chart actions then select their chart control; other actions
        /// become the active action and are selected. Any exception is reported and gives false.
        /// </summary>
        public bool SelectAction(ActionBase action)
        {
            if (action == null) { return false; }

            try
            {
                if (!MorphUtil.ActionBelongsToModel(action, GetProject()))
                {
                    AccessGuard.axv(StringUtil.AppendIfNotEndsWith("The object to find does not belong to the currently selected project or module. TableName: " + action.LongDisplayName, ".", false));

                    return false;
                }

                moduleTree.kqh(action.Module);

                if (IsReportMode()) { GetController().SwitchFromTable(); }

                if (IsModuleMode())
                {
                    if (action is ChartAction && CurrentModelObject() != ((ChartAction)action).Chart)
                    {
                        SetModuleMode(false);
                    }
                    else if (!(action is ChartAction) && CurrentModelObject() != action.Table)
                    {
                        SetModuleMode(false);
                    }
                }

                if ((CurrentAction() == action) && IsCurrentActionSelected())
                {
                    BringActiveActionIntoView();
                    return true;
                }

                // A chart action whose chart is already current needs nothing more, so the pane is
                // not consulted.
                if (action is ChartAction && CurrentModelObject() == ((ChartAction)action).Chart)
                {
                    return true;
                }

                // wxq returns a nullable bool, and only an explicit false stops navigation here.
                // Null and true both let it continue.
                bool? cweRet = actionPane.wxq(true);
                if (cweRet != null && !cweRet.Value)
                {
                    return false;
                }

                if (action is ChartAction)
                {
                    SetCurrentControl(FindObjectControl(((ChartAction)action).Chart));
                    CurrentControl().BringIntoView();
                }
                else
                {
                    SetCurrentAction(action);
                    SelectCurrentAction(true);
                    BringActiveActionIntoView();
                }

                return true;
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error finding action.");
                return false;
            }
        }

        /// <summary>
        /// Selects a model object's control after leaving report mode. It returns true without
        /// doing anything when the object is already current, and false when the action pane vetoes
        /// through wxq. If the object has no control, the selection is cleared, because
        /// SetCurrentControl(null) selects null in the current workspace.
        /// </summary>
        public bool SelectModelObject(ModelObject modelObject)
        {
            if (IsReportMode()) { GetController().SwitchFromTable(); }

            if (CurrentModelObject() == modelObject) { return true; }

            {
                bool? cweRet = actionPane.wxq(true);
                if (cweRet != null && !cweRet.Value)
                {
                    return false;
                }
            }

            SetCurrentControl(FindObjectControl(modelObject));

            return true;
        }

        /// <summary>
        /// True when a module is open and not all of its actions are calculated; false when there
        /// is no module.
        /// </summary>
        public bool HasUncalculatedActions()
        {
            return (GetModule() != null && (!GetModule().AllActionsCalculated));
        }

        public bool CanCalculateAction()
        {
            return CurrentAction() != null && !CurrentAction().IsDisabled;
        }

        public void CalculateCurrentAction()
        {
            CalculateAction(CurrentAction());
        }

        /// <summary>
        /// Skips null and disabled actions. The action is reported to ChangeApplier. If its output
        /// is already valid, it and its dependents are invalidated and the views refreshed before
        /// AutoRunService.fcr is called with it. An action without valid output goes straight to
        /// fcr.
        /// </summary>
        public void CalculateAction(ActionBase action)
        {
            if (action == null || action.IsDisabled) { return; }

            ChangeApplier.cxq(action);

            if (action.IsOutputValid)
            {
                InvalidateAction(action);
            }

            AutoRunService.fcr(action);
        }

        /// <summary>
        /// Needs an open module, a true result from CollectionChecks.aow over its actions, and a
        /// false result from the action pane's wxo.
        /// </summary>
        public bool CanCalculateAll()
        {
            return (GetModule() != null && CollectionChecks.aow<ActionBase>(GetModule().Actions) && !actionPane.wxo());
        }

        public bool CanFitColumns()
        {
            return CurrentTableControl() != null && CurrentTableControl().CanFitColumns;
        }

        /// <summary>
        /// Searches each sheet workspace in order and returns the first control whose ModelObject
        /// is the given object, or null. SingleOrDefault throws InvalidOperationException if one
        /// workspace holds two controls for the same object, so an object may appear at most once
        /// per workspace.
        /// </summary>
        public WorkspaceObjectControl FindObjectControl(ModelObject modelObject)
        {
            ModelObject mo = modelObject;
            WorkspaceObjectControl woc = null;

            foreach (WorkspaceView2 ws in GetSheetWorkspace().iyh())
            {
                woc = ws.GetObjectControls().SingleOrDefault(opc => opc.ModelObject == mo);

                if (woc != null) { break; }
            }

            return woc;
        }

        public WorkspaceTableControl FindTableControl(Table table) { return (FindObjectControl(table) as WorkspaceTableControl); }

        /// <summary>
        /// Looks only in the report workspace of the object's group and returns null when that
        /// group has none. modelObject must not be null, because its Group is read first.
        /// </summary>
        public ObjectControl FindReportItem(ModelObject modelObject)
        {
            ReportWorkspace rws = FindSideBar(modelObject.Group);
            return (rws != null ? rws.zrz(modelObject) : null);
        }

        public ObjectControl FindReportObjectItem(Morph.CSContracts.Reporting.ReportObject reportObject)
        {
            ReportWorkspace rws = FindSideBar(reportObject.Group);
            return (rws != null ? rws.zry(reportObject) : null);
        }

        /// <summary>
        /// SingleOrDefault allows at most one report workspace per group; a second match throws.
        /// </summary>
        public ReportWorkspace FindSideBar(Group group)
        {
            return GetSheetWorkspace().iyi().SingleOrDefault(rws => rws.zrq() == group);
        }

        /// <summary>
        /// Unlike FindWorkspace, this scans the controls, so it finds the workspace that actually
        /// shows the object rather than relying on its Group.
        /// </summary>
        public WorkspaceView2 FindWorkspaceOf(ModelObject modelObject)
        {
            return GetSheetWorkspace().iyh().FirstOrDefault(ws => ws.GetObjectControls().Any(woc => woc.ModelObject == modelObject));
        }

        public WorkspaceView2 FindWorkspace(Group group) { return GetSheetWorkspace().iyh().SingleOrDefault(ws => ws.GetGroup() == group); }

        /// <summary>
        /// Gathers the chart views in all workspaces whose chart has the given table as
        /// SourceTable. It always returns a list, which is empty when nothing matches.
        /// </summary>
        public List<ChartItemView> FindChartsOf(Table table)
        {
            Table t = table;
            List<ChartItemView> charts = new List<ChartItemView>();
            IEnumerable<ChartItemView> queried;

            foreach (WorkspaceView2 ws in GetSheetWorkspace().iyh())
            {
                queried = ws.GetCharts().Where(cwc => cwc.pvl().SourceTable == t);
                if (queried.Any())
                {
                    charts.AddRange(queried);
                }
            }

            return charts;
        }

        public WorkspaceHost GetCurrentHost() { return (GetSheetWorkspace().iye()); }

        public void SetCurrentHost(WorkspaceHost host) { GetSheetWorkspace().iyf(host); }

        /// <summary>
        /// Derived from the explorer on each call: null when there is no explorer or no current
        /// host, otherwise the host's sheet workspace. The getters below build on it, so before an
        /// explorer is set they return null or a default.
        /// </summary>
        public WorkspaceView2 CurrentWorkspace()
        {
            return GetSheetWorkspace() != null && GetSheetWorkspace().iye() != null ? GetSheetWorkspace().iye().dll() : null;
        }

        /// <summary>
        /// Makes current the host that owns the workspace. An unknown workspace makes the current
        /// host null, because SingleOrDefault finds nothing.
        /// </summary>
        public void SetCurrentWorkspace(WorkspaceView2 workspace)
        {
            SetCurrentHost(GetSheetWorkspace().iyg().SingleOrDefault(host => host.dll() == workspace));
        }

        public ModelObject CurrentModelObject() { return CurrentControl() != null ? CurrentControl().ModelObject : null; }

        public void SetCurrentModelObject(ModelObject modelObject)
        {
            if (modelObject != null) { SetCurrentControl(FindObjectControl(modelObject)); } else { SetCurrentControl(null); }
        }

        public WorkspaceObjectControl CurrentControl() { return CurrentWorkspace() != null ? CurrentWorkspace().GetSelectedControl() : null; }

        /// <summary>
        /// First switches to the control's own workspace, so SelectControl runs on the workspace
        /// that holds the control. With null, the current workspace stays and its selection is
        /// cleared.
        /// </summary>
        public void SetCurrentControl(WorkspaceObjectControl control)
        {
            if (control != null)
            {
                SetCurrentWorkspace(control.Workspace);
            }
            if (CurrentWorkspace() != null)
            {
                CurrentWorkspace().SelectControl(control);
            }
        }

        public Cell CurrentCell() { return CurrentTableControl() != null ? CurrentTableControl().ActiveCell : null; }

        /// <summary>
        /// Returns an empty string rather than null when no table is selected. CurrentColumnFormat
        /// likewise falls back to ColumnFormat.Auto.
        /// </summary>
        public string CurrentColumnName() { return (CurrentTableControl() != null ? CurrentTableControl().ActiveColumnName : string.Empty); }

        public ColumnFormat CurrentColumnFormat() { return CurrentTableControl() != null ? CurrentTableControl().ActiveColumnFormat : ColumnFormat.Auto; }

        public Table CurrentTable() { return CurrentModelObject() as Table; }

        public WorkspaceTableControl CurrentTableControl() { return (CurrentControl() as WorkspaceTableControl); }

        public ChartItemView CurrentChartControl() { return (CurrentControl() as ChartItemView); }

        public Group CurrentGroup() { return (GetSheetWorkspace().iyc()); }

        public void SetCurrentGroup(Group group) { GetSheetWorkspace().iyd(group); }

        /// <summary>
        /// In module bar mode, navigation goes to the module bar; otherwise it goes to the
        /// explorer. SelectNextItem and StartRename split the same way.
        /// </summary>
        public void SelectPreviousItem()
        {
            if (IsModuleBarMode())
            {
                ModuleBar().qpc();
            }
            else
            {
                GetSheetWorkspace().iyl();
            }
        }

        public void SelectNextItem()
        {
            if (IsModuleBarMode())
            {
                ModuleBar().qpd();
            }
            else
            {
                GetSheetWorkspace().iym();
            }
        }

        public void SelectNextObject()
        {
            if (IsModuleBarMode())
            {
                ModuleBar().qpb();
            }
            else if (CurrentWorkspace() != null)
            {
                CurrentWorkspace().SelectNextObject();
            }
        }

        public void StartRename()
        {
            if (IsModuleBarMode())
            {
                ModuleBar().qpw();
            }
            else
            {
                if (CurrentControl() != null)
                {
                    CurrentControl().StartEditingTitle();
                }
            }
        }

        public ActionBase CurrentAction()
        {
            return CurrentTableControl() != null ? CurrentTableControl().ActiveAction : null;
        }

        /// <summary>
        /// Selects the table control of the action's table, then sets the action active on it. An
        /// action with a null Table changes nothing, and a null action throws.
        /// </summary>
        public void SetCurrentAction(ActionBase action)
        {
            if (action.Table != null)
            {
                SetCurrentControl(FindObjectControl(action.Table));

                if (CurrentTableControl() != null)
                {
                    CurrentTableControl().ActiveAction = action;
                }
            }
        }

        public bool IsCurrentActionSelected() { return (CurrentTableControl() != null ? CurrentTableControl().IsActiveActionSelected : false); }

        public void SelectCurrentAction(bool value)
        {
            if (CurrentTableControl() != null) { CurrentTableControl().SelectActiveAction(value, true); }
        }

        /// <summary>
        /// Returns null when no table is selected. Commands below copy this list into a new List
        /// before changing the model, so their later steps do not depend on the control's
        /// selection.
        /// </summary>
        public List<ActionBase> SelectedActions()
        {
            if (CurrentTableControl() != null) { return (CurrentTableControl().SelectedActions); }
            return null;
        }

        public bool HasSelectedActions()
        {
            return (CurrentTableControl() != null ? CurrentTableControl().HasSelectedActions : false);
        }

        /// <summary>
        /// True only when more than one action is selected. CanSplitTable uses this to refuse a
        /// split.
        /// </summary>
        public bool HasMultipleSelectedActions()
        {
            return (CurrentTableControl() != null ? (CurrentTableControl().HasSelectedActions && CurrentTableControl().SelectedActions.Count > 1) : false);
        }

        /// <summary>
        /// Central veto point for all selection sources. ChangeApplier.cvr sees the target first,
        /// then the action pane's wxq decides. Null lets the selection proceed unchanged, while any
        /// non-null value cancels the event. With true, the cancelled selection is applied here
        /// instead, chosen by the target's runtime type; with false it is simply dropped. The flag
        /// passed to wxq is true when the target is the current host, or when the target is null
        /// and actionPane.wya is true.
        /// </summary>
        public void OnObjectCancelling(CancelObjectEventArgs e)
        {
            bool isSelected = true;
            ChangeApplier.cvr(e.Object);

            bool shouldRefreshWorkspaceControls = ((e.Object is WorkspaceHost) && (GetCurrentHost() == e.Object)) || ((e.Object == null) && actionPane.wya());
            bool? abortSelChange = actionPane.wxq(shouldRefreshWorkspaceControls);
            e.Cancel = abortSelChange != null;
            // Comparing the bool? with true gives false for both null and false, so only an
            // explicit true enters this branch.
            if (abortSelChange == isSelected)
            {
                if (e.Object is ActionBase) { SetCurrentAction((ActionBase)e.Object); SelectCurrentAction(true); }
                else if (e.Object is WorkspaceTableControl) { SetCurrentControl((WorkspaceTableControl)e.Object); SelectCurrentAction(false); }
                else if (e.Object is ChartItemView) { SetCurrentControl((ChartItemView)e.Object); }
                else if (e.Object is WorkspaceHost) { SetCurrentHost((WorkspaceHost)e.Object); }
                else if (e.Object is ActionHitResult) { ApplyActionHit((ActionHitResult)e.Object); }
                else if (e.Object is Tuple<WorkspaceTableControl, int, int>)
                {
                    // A tuple target carries a table control and two integers. The control is
                    // selected first, then the integers go to its grid's xjs.
                    Tuple<WorkspaceTableControl, int, int> t = (Tuple<WorkspaceTableControl, int, int>)e.Object;
                    SetCurrentControl(t.Item1);
                    t.Item1.DataGrid.xjs(t.Item2, t.Item3);
                }
                else if (e.Object is Chart)
                {
                    // Chart, series and category targets are all looked up in the current
                    // workspace. pvv is then called on the current chart control with null, with
                    // the series, or with the category.
                    Chart c = (Chart)e.Object;
                    SetCurrentControl(CurrentWorkspace().FindControl(c));
                    CurrentChartControl().pvv(null);
                }
                else if (e.Object is Series)
                {
                    Series s = (Series)e.Object;
                    SetCurrentControl(CurrentWorkspace().FindControl(s.Chart));
                    CurrentChartControl().pvv(s);
                }
                else if(e.Object is Category)
                {
                    Category cat = (Category)e.Object;
                    SetCurrentControl(CurrentWorkspace().FindControl(cat.Chart));
                    CurrentChartControl().pvv(cat);
                }
                else if (e.Object == null)
                {
                    SetCurrentControl(null);
                }
            }
        }

        /// <summary>
        /// Renames through RenameObjectInternal, then notifies ChangeApplier.cxb and records a qx
        /// command with the old and new names. A failure is reported with its message and returns
        /// false, which cancels the title edit in CB_workspace_OnModuleObjectRenaming. A null
        /// object returns false without any message.
        /// </summary>
        public bool RenameObject(ModelObject modelObject, string newName)
        {
            if (modelObject == null) { return false; }

            try
            {
                string oldModelObjectName = modelObject.Name;

                RenameObjectInternal(modelObject, newName);

                ChangeApplier.cxb(oldModelObjectName, newName, GetModule().DisplayName);
                CommandHistory.czx(new qx(modelObject, oldModelObjectName, newName));

                if (GetModule().AutoRun) { AutoRunService.fcs(); }

                return true;
            }
            catch (System.Exception ex)
            {
                ChangeApplier.cys(ex, null);
                AccessGuard.axv(ex.Message);
                return false;
            }
        }

        public bool CanDeleteObject() { return !IsReportMode() && CurrentControl() != null; }

        /// <summary>
        /// Only table and chart controls are deleted. Any other control, and the case with no
        /// selection, is ignored.
        /// </summary>
        public void DeleteSelectedObject()
        {
            if (CurrentControl() is WorkspaceTableControl)
            {
                DeleteTable();
            }
            else if (CurrentControl() is ChartItemView)
            {
                DeleteObject();
            }
        }

        /// <summary>
        /// Builds a chart through GridMath.fqx. Its source is the selected table, or the module's
        /// only table when nothing is selected, or null otherwise. With pivot, a new group named in
        /// a dialog is inserted at the end and made current first; cancelling the dialog stops
        /// before any change. The chart is then given its source, reported, added as a control and
        /// recorded with the new group.
        /// </summary>
        public void CreateTable(bool pivot)
        {
            try
            {
                // Derive from either the selected table or the only table in the module
                Table sourceTable = CurrentTable();
                if (sourceTable == null && GetModule().Tables.Count == 1)
                {
                    sourceTable = GetModule().Tables[0];
                }

                Group newGroup = null;

                if (pivot)
                {
                    string name = kd.exf(GetModule());

                    if (!NameDialog.ved(ref name, "Enter the new group name", 0, true, false, "You are creating a new group while pivoting by table (this may take a while)",
                        "Group definition", Window.GetWindow(this))) { return; }

                    // The typed name and the module's existing group names both go to kd.ext
                    // before the Group is constructed.
                    newGroup = new Group(kd.ext(name, GetModule().Groups.Names, false));
                    GetSheetWorkspace().iyq(newGroup, -1);
                    SetCurrentGroup(newGroup);
                    // UpdateLayout makes the new group's workspace finish layout before the chart
                    // is added to it.
                    CurrentWorkspace().UpdateLayout();
                }

                Point? newChartPos = null;
                if (sourceTable != null && !pivot)
                {
                    // For example, a source table at Left 100, Top 40 with Width 300 places the
                    // chart at (400, 40), beside the table's right edge.
                    newChartPos = new Point(sourceTable.Left + sourceTable.Width, sourceTable.Top);
                }
                Chart chart = GridMath.fqx(CurrentWorkspace(), null, null, "Q", newChartPos);
                chart.SourceTable = sourceTable;

                ChangeApplier.cwr(chart, sourceTable, newGroup);

                AddChartControl(chart, false);

                CommandHistory.czx(new ne(chart, newGroup));

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "An error occurred in the appropriation of a pivot table");
            }
        }

        /// <summary>
        /// ChangeApplier and the bd history command both get the chart before RemoveChart detaches
        /// it from its workspace and the model.
        /// </summary>
        public void DeleteObject()
        {
            try
            {
                ChangeApplier.cwp(CurrentChartControl().pvl());
                CommandHistory.czx(new bd(CurrentChartControl().pvl()));
                RemoveChart(CurrentChartControl().pvl());

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155876208));
            }
        }

        /// <summary>
        /// Creates one series for the current chart and passes it through qc.hll, qc.hlm and qc.hln
        /// with the chart and with pvw. It is then appended through AddChartSeries with index -1
        /// and no source table, which runs the same qc calls again.
        /// </summary>
        public Series CreateChart()
        {
            Series series = new Series();
            qc.hll(series, CurrentChartControl().pvl());
            qc.hlm(series, CurrentChartControl().pvl());
            qc.hln(series, CurrentChartControl().pvw());
            AddChartSeries(CurrentChartControl(), new List<Series> { series }, -1, null);
            return series;
        }

        /// <summary>
        /// Inserts several series at index in one step. History is recorded first, an optional
        /// source table replaces the chart's, each series is prepared through qc, and the chart's
        /// action is flagged edited before the chart is invalidated. After the view and the action
        /// pane are redrawn, the first series becomes the view's pvv target, so seriesList must not
        /// be empty.
        /// </summary>
        public void AddChartSeries(ChartItemView chartView, List<Series> seriesList, int index, Table sourceTable)
        {
            try
            {
                CommandHistory.czx(new tg(chartView.pvl(), seriesList, sourceTable, index));

                if (sourceTable != null)
                {
                    chartView.pvl().SourceTable = sourceTable;
                }

                foreach (Series series in seriesList)
                {
                    qc.hll(series, chartView.pvl());
                    qc.hlm(series, chartView.pvl());
                    qc.hln(series, chartView.pvw());
                }

                chartView.pvl().Series.InsertMultiple(seriesList, index);
                ChangeApplier.cye(chartView.pvl());
                chartView.pvl().Action.IsEdited = true;
                chartView.pvl().Invalidate();
                chartView.Refresh();
                actionPane.wxt();
                chartView.pvv(seriesList[0]);

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155876204));
            }
        }

        /// <summary>
        /// Moves the series targeted by the current chart's pvj to newIndex. Nothing happens unless
        /// a chart is current and its target is a Series. The old index is read before ChangeIndex,
        /// so the history command holds both positions. CommandManager.InvalidateRequerySuggested
        /// makes WPF re-query its commands' CanExecute.
        /// </summary>
        public void MoveSeries(int newIndex)
        {
            try
            {
                if (CurrentChartControl() == null || !(CurrentChartControl().pvj.zzv() is Series)) { return; }

                Series series = (Series)CurrentChartControl().pvj.zzv();
                int oldIndex = CurrentChartControl().pvl().Series.IndexOf(series);

                ChangeApplier.cyg(series, oldIndex, newIndex);
                CommandHistory.czx(new ej(series, oldIndex, newIndex));

                CurrentChartControl().pvl().Series.ChangeIndex(series, newIndex);
                CurrentChartControl().pvl().Invalidate();
                CurrentChartControl().Refresh();
                CommandManager.InvalidateRequerySuggested();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155876102));
            }
        }

        /// <summary>
        /// Removes a series from the current chart. Its index is read first and stored in the rk
        /// history command. The view's pvv target is cleared afterwards because the removed series
        /// may have been it.
        /// </summary>
        public void RemoveSeries(Series series)
        {
            try
            {
                int index = CurrentChartControl().pvl().Series.IndexOf(series);

                ChangeApplier.cyf(CurrentChartControl().pvl());
                CommandHistory.czx(new rk(CurrentChartControl().pvl(), series, index));

                RemoveSeriesFromChart(CurrentChartControl().pvl(), series);
                CurrentChartControl().pvv(null);
                CurrentChartControl().Refresh();
                actionPane.wxt();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155876131));
            }
        }

        /// <summary>
        /// Besides removing the series, clears every category sort that used it and resets that
        /// category's SortType to None, so no category keeps pointing at the removed series. Module
        /// mode is left unless the chart is collapsed.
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
                        category.SortType = CategorySortType.None;
                    }
                }
            }

            chart.Invalidate();

            if (chart.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }
        }

        /// <summary>
        /// Sets the first category's column, and the chart's source table when it differs. Both old
        /// and new values go into one ChangeRecord tagged with the chart, so a single ChangeCommand
        /// covers them. The chart must have at least one category; an empty Categories list throws,
        /// and the catch reports it.
        /// </summary>
        public void SetChartCategory(ChartItemView chartView, string columnName, Table sourceTable)
        {
            try
            {
                Chart chart = (Chart)chartView.ModelObject;

                ChangeRecord change = new ChangeRecord();
                change.Tag = chart;
                change.der(chart.Categories[0], Strings.apm(155881987), chart.Categories[0].ColumnName, columnName);
                chart.Categories[0].ColumnName = columnName;

                if (chart.SourceTable != sourceTable)
                {
                    change.der(chart, Strings.apm(155881256), chart.SourceTable, sourceTable);
                    chart.SourceTable = sourceTable;
                }

                ChangeApplier.cvt(change);
                CommandHistory.czx(new ChangeCommand(change, chart));

                chart.Action.IsEdited = true;
                chart.Invalidate();
                chartView.Refresh();
                RefreshSideBars();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155876288));
            }
        }

        /// <summary>
        /// Turns a series into the chart's category. The series is removed, its column becomes the
        /// first category's column, and the category's sorting is reset. The df history command
        /// keeps the series index and the category's previous column and sort settings, so all of
        /// them are on record.
        /// </summary>
        public void MakeSeriesCategory(ChartItemView chartView, Series series)
        {
            try
            {
                Chart chart = (Chart)chartView.ModelObject;
                int index = chart.Series.IndexOf(series);

                ChangeApplier.cyi(series);
                CommandHistory.czx(new df(series, index, chart.Categories[0].ColumnName, chart.Categories[0].SortType, chart.Categories[0].SortColumnName, chart.Categories[0].SortSeries));

                chart.Series.Remove(series);
                chart.Categories[0].ColumnName = series.ColumnName;
                chart.Categories[0].SortType = CategorySortType.None;
                chart.Categories[0].SortColumnName = string.Empty;
                chart.Categories[0].SortSeries = null;

                chart.Action.IsEdited = true;
                chart.Invalidate();
                chartView.pvv(null);
                chartView.Refresh();
                RefreshSideBars();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155876323));
            }
        }

        /// <summary>
        /// Reverse of MakeSeriesCategory. The first category's column becomes a new series,
        /// appended when index is -1 and inserted at index otherwise, and the category column is
        /// emptied. An empty category column returns before any change. Here ChangeApplier and
        /// history run after the model has changed.
        /// </summary>
        public void MakeCategorySeries(ChartItemView chartView, int index)
        {
            try
            {
                Chart chart = (Chart)chartView.ModelObject;
                string columnName = chart.Categories[0].ColumnName;

                if (string.IsNullOrEmpty(columnName)) { return; }

                chart.Categories[0].ColumnName = string.Empty;

                Series series = new Series();
                series.ColumnName = columnName;

                if (index == -1)
                {
                    chart.Series.Add(series);
                }
                else
                {
                    chart.Series.Insert(index, series);
                }

                ChangeApplier.cyh(chart, columnName);
                CommandHistory.czx(new ch(columnName, series, index));

                chart.Action.IsEdited = true;
                chart.Invalidate();
                chartView.pvv(null);
                chartView.Refresh();
                RefreshSideBars();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155876225));
            }
        }

        /// <summary>
        /// Builds a new table in the current workspace and group from the given actions. Without a
        /// name, it is named from Strings.apm when the first action is an import, and 'Sandbox'
        /// otherwise. Module mode is left before the control is added with its active action
        /// selected. With calculate, the last action goes to AutoRunService.fcr; otherwise AutoRun
        /// applies as usual. A null or empty list does nothing.
        /// </summary>
        public void CreateTableFromActions(List<ActionBase> actions, Point? position, string name, bool ensureUnique, bool calculate)
        {
            try
            {
                if (CollectionUtil.IsListNullOrEmpty(actions)) { return; }

                if (string.IsNullOrEmpty(name))
                {
                    name = ContractsUtil.IsImportAction(actions[0]) ? Strings.apm(155876287) : "Sandbox";
                }

                Table tbl = GridMath.fqw(CurrentWorkspace(), position, null, name, ensureUnique, null);

                ChangeApplier.cwl(tbl, CurrentGroup());
                kd.exw(CurrentGroup(), tbl);
                kd.exz(tbl, actions, -1, false, false);

                SetModuleMode(false);
                CurrentWorkspace().AddTable(tbl, true).SelectActiveAction(true, true);

                CommandHistory.czx(new ai(tbl));

                if (calculate)
                {
                    AutoRunService.fcr(actions[actions.Count - 1]);
                }
                else if (GetModule().AutoRun)
                {
                    AutoRunService.fcs();
                }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155875922));
            }
        }

        public void CreateTableFromActions(ActionBase action, Point? position, string name, bool ensureUnique, bool calculate)
        {
            CreateTableFromActions(new List<ActionBase> { action }, position, name, ensureUnique, calculate);
        }

        /// <summary>
        /// Deletes the current table. ChangeApplier and history see it before RemoveTable detaches
        /// it, and the status bar is refreshed afterwards.
        /// </summary>
        public void DeleteTable()
        {
            try
            {
                ChangeApplier.cwm(CurrentTableControl().Table);
                CommandHistory.czx(new lf(CurrentTableControl().Table));
                RemoveTable(CurrentTableControl().Table);
                GetController().RefreshStatusBar();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155875906));
            }
        }

        /// <summary>
        /// Creates a table whose first action is a DeriveTableAction with the selected table as
        /// source, or the only table when nothing is selected, or no source when neither exists.
        /// The new table sits to the right of its source unless pivoting; pivot creates a new group
        /// first, and silent skips the name dialog. The new control is marked Draft when the source
        /// is Draft. Without AutoRun, AutoRunService.fcg is still called with the new action.
        /// </summary>
        public void DeriveNewTable(bool pivot, bool silent)
        {
            try
            {
                // Derive from either the selected table or the only table in the module
                Table sourceTable = CurrentTable();
                if (sourceTable == null && GetModule().Tables.Count == 1)
                {
                    sourceTable = GetModule().Tables[0];
                }

                Group originalGroup = CurrentGroup();
                Group newGroup = null;
                if (pivot)
                {
                    string name = kd.exf(GetModule());

                    if (!silent && !NameDialog.ved(ref name, "Enter the new group name", 0, true, false, "You are creating a new group while pivoting by table (this may take a while)", "Group definition", Window.GetWindow(this)))
                    {
                        return;
                    }

                    newGroup = new Group(kd.ext(name, GetModule().Groups.Names, false));
                    GetSheetWorkspace().iyq(newGroup, -1);
                    SetCurrentGroup(newGroup);
                    CurrentWorkspace().UpdateLayout();
                }

                Point? newTablePos = null;
                if (sourceTable != null && !pivot)
                {
                    newTablePos = new Point(sourceTable.Left + sourceTable.Width, sourceTable.Top);
                }

                Table tbl = null;

                if (sourceTable != null)
                {
                    // Cleanse, and ensure uniqueness of table name
                    string newTableName = kd.ext(sourceTable.Name, GetModule().ModelObjects.Names, true);
                    tbl = GridMath.fqw(CurrentWorkspace(), null, null, newTableName, false, newTablePos);
                }
                else
                {
                    tbl = GridMath.fqw(CurrentWorkspace(), null, null, "Sandbox", true, newTablePos);
                }

                ChangeApplier.cwq(sourceTable, tbl, newGroup);

                DeriveTableAction action = new DeriveTableAction();
                action.SourceTable = sourceTable;
                kd.exy(tbl, action, -1, true);

                WorkspaceTableControl wst = AddTableControl(tbl, false);

                if (sourceTable != null)
                {
                    if (sourceTable.State == ModelObjectState.Draft)
                    {
                        wst.State = ModelObjectState.Draft;
                    }
                }

                CommandHistory.czx(new my(tbl, originalGroup, newGroup));

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
                else { AutoRunService.fcg(action); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155875959));
            }
        }

        /// <summary>
        /// Creates a sandbox table. The current action, if any, serves as a template: the new table
        /// takes the size of the template's table, and the sandbox dataset is taken from its first
        /// output when MetaDataset.IsCalculated approves it. createNewGroup asks for a new group
        /// first, and silent skips that dialog. The groups before and after go into history.
        /// </summary>
        public void CreateSandbox(Point? pos, bool createNewGroup, bool silent)
        {
            try
            {
                // Template from selected action (if any)
                ActionBase template = CurrentAction() != null ? CurrentAction() : null;

                Group originalGroup = CurrentGroup();
                Group newGroup = null;

                if (createNewGroup)
                {
                    string title = kd.exf(GetModule());

                    if (!silent && !NameDialog.ved(ref title, "Enter the new group name", 0, true, false,
                        "Error appropriating sandbox", "Group definition", Window.GetWindow(this))) { return; }

                    newGroup = new Group(kd.ext(title, GetModule().Groups.Names, false));
                    GetSheetWorkspace().iyq(newGroup, -1);
                    SetCurrentGroup(newGroup);
                    CurrentWorkspace().UpdateLayout();
                }

                Size? size = null;
                if (template != null)
                {
                    size = new Size(template.Table.Width, template.Table.Height);
                }
                Table tbl = GridMath.fqw(CurrentWorkspace(), pos, size, "Sandbox", true, null);

                ChangeApplier.cws(tbl, template, newGroup);

                SandboxAction action = new SandboxAction();
                if (template != null && MetaDataset.IsCalculated(template.FirstOutput))
                {
                    action.Dataset = template.FirstOutput.Dataset;
                }
                kd.exy(tbl, action, -1, true);

                AddTableControl(tbl, false);
                CommandHistory.czx(new ra(tbl, originalGroup, newGroup));

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
                else { AutoRunService.fcg(action); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error appropriating sandbox");
            }
        }

        /// <summary>
        /// Same creation without a template or a new group; the sandbox is seeded directly with the
        /// given dataset.
        /// </summary>
        public void CreateSandbox(Dataset dataset)
        {
            try
            {
                Table tbl = GridMath.fqw(CurrentWorkspace(), null, null, "Sandbox", true, null);

                ChangeApplier.cws(tbl, null, null);

                SandboxAction action = new SandboxAction();
                action.Dataset = dataset;
                kd.exy(tbl, action, -1, true);

                AddTableControl(tbl, false);
                CommandHistory.czx(new ra(tbl, null, null));

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
                else { AutoRunService.fcg(action); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error appropriating sandbox");
            }
        }

        /// <summary>
        /// Points a sandbox table at the current action's first output dataset. It returns without
        /// change when the table's source action is not a SandboxAction or when no action is
        /// current. Dependents of the sandbox action are invalidated so they pick up the new data.
        /// </summary>
        public void ResetSandbox(Table table)
        {
            try
            {
                var action = table.SourceAction as SandboxAction;
                if (action == null) { return; }

                // Template from selected table (if any)
                ActionBase template = CurrentAction() != null ? CurrentAction() : null;
                if (template == null) { return; }

                ChangeApplier.cwt(table, template);

                action.Dataset = template.FirstOutput.Dataset;
                ModelServices.InvalidateDependentActions(table.Module, action);

                ResetActionButtons();
                if (table.State != ModelObjectState.Collapsed)
                {
                    SetModuleMode(false);
                }
                RefreshObjects();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
                else { AutoRunService.fcg(action); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error resetting sandbox with other table");
            }
        }

        /// <summary>
        /// Looks the table up by name in the module. SingleOrDefault throws for duplicate names,
        /// and the catch reports that. After the dataset swap, the table becomes the selected
        /// object.
        /// </summary>
        public void ResetSandbox(string modelObjectName, Dataset newDataset)
        {
            try
            {
                Table table = GetModule().Tables.SingleOrDefault(t => t.Name == modelObjectName);

                if (table == null) { return; }

                var action = table.SourceAction as SandboxAction;
                if (action == null) { return; }

                ChangeApplier.cwt(table);
                action.Dataset = newDataset;
                ModelServices.InvalidateDependentActions(table.Module, table.SourceAction);

                ResetActionButtons();
                if (table.State != ModelObjectState.Collapsed)
                {
                    SetModuleMode(false);
                }
                RefreshObjects();

                SetCurrentModelObject(table);

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
                else { AutoRunService.fcg(action); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error setting sandbox dataset");
            }
        }

        #endregion

        #region "Row number"

        /// <summary>
        /// Allowed only for a sandbox table whose active action lies past index 0 and has valid
        /// output, because that output becomes the sandbox's new base data.
        /// </summary>
        public bool CanClearSandbox()
        {
            return CurrentAction() != null && CurrentAction().Table.IsSandbox && CurrentAction().Table.ActiveActionIndex > 0 && CurrentAction().IsOutputValid;
        }

        /// <summary>
        /// Folds actions 1 through the active index into the sandbox's dataset via
        /// RemoveLeadingActions. The removed actions and the index are then recorded in an et
        /// command. For example, with index 2 active, Actions[1] and Actions[2] are removed and the
        /// sandbox starts from Actions[2]'s output. The model change here happens before
        /// ChangeApplier and history are called.
        /// </summary>
        public void ClearSandbox()
        {
            try
            {
                if (!CanClearSandbox()) { return; }

                int rowNumberActionIndex = CurrentTable().ActiveActionIndex;

                // Copy the actions to be removed for the event
                List<ActionBase> removedActions = RemoveLeadingActions(CurrentTable(), rowNumberActionIndex, false);

                ChangeApplier.cwu(CurrentTable());
                CommandHistory.czx(new et(CurrentTable(), removedActions, rowNumberActionIndex));


                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error removing row number");
            }
        }

        #endregion

        #region "Vacate"

        #region "Calculate table"

        /// <summary>
        /// Feeds the current action's first output dataset into every InputAction of every table in
        /// the given module and invalidates each one's dependents. Without AutoRun, each input
        /// action is queued through AutoRunService.fcg; with AutoRun, one fcs runs at the end.
        /// Module mode is left when a touched table is not collapsed. GetModule, not the module
        /// argument, decides AutoRun.
        /// </summary>
        public void ApplyDatasetToModule(Module module)
        {
            try
            {
                ActionBase selectedAction = CurrentAction();
                if (selectedAction == null) { return; }

                ChangeApplier.cwv(module, selectedAction);
                moduleTree.kqh(module);

                // Perform dataset update for all tables in module
                foreach (Table t in module.Tables)
                {
                    foreach (InputAction ia in t.Actions.OfType<InputAction>())
                    {
                        ia.Dataset = selectedAction.FirstOutput.Dataset;
                        ModelServices.InvalidateDependentActions(ia.Module, ia);

                        if (IsModuleMode() && ia.Table.State != ModelObjectState.Collapsed)
                        {
                            SetModuleMode(false);
                        }
                        if (!GetModule().AutoRun)
                        {
                            AutoRunService.fcg(ia);
                        }
                    }
                }

                ResetActionButtons();
                RefreshObjects();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "An error occurred while calculating other tables with selected dataset");
            }
        }

        #endregion

        #region "Copy selected objects"

        /// <summary>
        /// Checks only that the clipboard holds text, not its format.
        /// </summary>
        public bool CanPaste() { return WpfUtil.ClipboardContainsText(); }

        #endregion

        #region "Rename selected table"

        /// <summary>
        /// Refused while a title edit is already running on the current table.
        /// </summary>
        public bool CanRenameTable() { return CurrentTableControl() != null && !CurrentTableControl().IsEditingTitle; }

        public void RenameTable()
        {
            if (CanRenameTable()) { CurrentTableControl().StartEditingTitle(); }
        }

        #endregion

        #region "Move selected table to other group"

        /// <summary>
        /// Needs at least two groups, so there is a target besides the object's own. In module bar
        /// mode it checks the module bar's qoo; otherwise it checks the current model object.
        /// </summary>
        public bool CanMoveObjectToGroup()
        {
            if (GetModule() == null || GetModule().Groups.Count < 2) { return false; }

            if (IsModuleBarMode())
            {
                return ModuleBar().qoo() != null;
            }

            return CurrentModelObject() != null;
        }

        /// <summary>
        /// Offers every group except the object's own, defaults to the first of them, and passes a
        /// name from kd.exf for a possible new group. The dialog returns the chosen or typed name
        /// through defaultGroupName and says whether a new group is wanted. An existing group is
        /// matched by name; a new one is named through kd.ext and appended. History stores the
        /// object's group before MoveObjectToGroupInternal changes it.
        /// </summary>
        public void MoveObjectToGroup()
        {
            try
            {
                if (!CanMoveObjectToGroup()) { return; }

                ModelObject m = CurrentControl().ModelObject;

                // Get a list of available groups
                List<Group> availableGroups = GetModule().Groups.Except(new Group[] { m.Group }).ToList();
                IEnumerable<string> availableGroupNames = availableGroups.Select(g => g.Name);

                // Default to the first available group
                string defaultGroupName = availableGroups[0].Name;

                string groupName = kd.exf(GetModule()); // Get an available group name

                bool createNewGroup;

                if (!GroupNameDialog.yry(availableGroupNames, groupName, ref defaultGroupName, out createNewGroup, "Move selected " + m.GetType().Name.ToLower() + " to an existing group, or create a new one"))
                {
                    return;
                }

                Group newGroup = null;
                if (!createNewGroup)
                {
                    newGroup = availableGroups.SingleOrDefault(g => g.Name == defaultGroupName);
                }
                else
                {
                    newGroup = new Group(kd.ext(defaultGroupName, GetModule().Groups.Names, false));
                    GetSheetWorkspace().iyq(newGroup, -1);
                }

                ChangeApplier.cxa(m, newGroup);
                CommandHistory.czx(new nj(m, m.Group, newGroup, createNewGroup));

                // Relocate
                MoveObjectToGroupInternal(m, newGroup);
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "An error occurred while moving the selected object to another group");
            }
        }

        #endregion

        #region "Move selected table to new group"

        /// <summary>
        /// Moves the selected object into a new group appended at the end. Nothing happens without
        /// a selection or when the dialog is cancelled; silent skips the dialog and keeps kd.exf's
        /// name.
        /// </summary>
        public void CreateGroup(bool silent)
        {
            try
            {
                if (CurrentControl() != null)
                {
                    ModelObject mo = CurrentControl().ModelObject;

                    string name = kd.exf(GetModule());

                    if (!silent && !NameDialog.ved(ref name, "Enter the new group name", 0, true, false, "You are creating a new group to move the selected table or chart to", "Group definition", Window.GetWindow(this)))
                    {
                        return;
                    }

                    Group newGroup = new Group(kd.ext(name, GetModule().Groups.Names, false));
                    GetSheetWorkspace().iyq(newGroup, -1);

                    ChangeApplier.cxa(mo, newGroup);
                    CommandHistory.czx(new nj(mo, mo.Group, newGroup, true));

                    // Relocate
                    MoveObjectToGroupInternal(mo, newGroup);
                }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "An error occurred while moving the selected object to another group");
            }
        }

        #endregion

        #region "Move objects left"

        /// <summary>
        /// Reorders actions within the current table by passing it as the target table.
        /// </summary>
        public void MoveActions(List<ActionBase> actions, int newIndex) { MoveActionsToTable(CurrentTable(), actions, newIndex); }

        /// <summary>
        /// Adds the actions to the given table at newIndex through AddActions, with setActiveAction
        /// true and isReorder true. ChangeApplier and the si command see them before they move.
        /// </summary>
        public void MoveActionsToTable(Table oldTable, List<ActionBase> actions, int newIndex)
        {
            try
            {
                ChangeApplier.cxe(actions, oldTable);
                CommandHistory.czx(new si(actions, newIndex));

                AddActions(oldTable, actions, newIndex, true, true);

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error while moving objects");
            }
        }

        /// <summary>
        /// Chooses where the action goes in the target table: after the last selected action, else
        /// after the active action, else -1 to append. For example, with actions 0..4 and the last
        /// selected at 2, the action lands at index 3.
        /// </summary>
        public void MoveActionToTable(WorkspaceTableControl newTable, ActionBase action)
        {
            try
            {
                int index = -1;
                if (newTable.SelectedActions != null && newTable.SelectedActions.Any())
                {
                    index = newTable.Table.Actions.IndexOf(newTable.SelectedActions.Last()) + 1;
                }
                else if (newTable.ActiveAction != null)
                {
                    index = newTable.Table.ActiveActionIndex + 1;
                }

                MoveActionsToTable(newTable.Table, new List<ActionBase> { action }, index);
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error while copying moving action to new table");
            }
        }

        #endregion

        #region "Split objects off"

        public bool CanDeleteSelectedActions()
        {
            return HasSelectedActions();
        }

        /// <summary>
        /// When every action of the table is selected, the whole table is deleted instead.
        /// Otherwise the selection is copied, the index of its first action is recorded with the
        /// copy in an fi command, and RemoveActions takes the actions out.
        /// </summary>
        public void DeleteSelectedActions()
        {
            try
            {
                if (!(CanDeleteSelectedActions())) { return; }

                // If the same number of actions are selected as in the module, then quick split the module
                if (SelectedActions().Count == CurrentTable().Actions.Count)
                {
                    DeleteTable();
                }
                else
                {
                    ChangeApplier.cxf(SelectedActions());

                    List<ActionBase> actionsCopy = new List<ActionBase>(SelectedActions());
                    int newIndex = CurrentTable().Actions.IndexOf(actionsCopy[0]);

                    CommandHistory.czx(new fi(actionsCopy, newIndex));

                    RemoveActions(actionsCopy);

                    if (GetModule().AutoRun) { AutoRunService.fcs(); }
                }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error splitting objects off");
            }
        }

        #endregion

        #region "Split copy objects off"

        public bool CanDeleteFollowingActions()
        {
            // True only when an action is current and at least one action follows it.
            return CurrentAction() != null && CurrentTable().ActiveActionIndex < CurrentTable().Actions.Count - 1;
        }

        /// <summary>
        /// Removes every action after the active one. For example, with five actions and index 2
        /// active, indexes 3 and 4 are removed and 3 is recorded as the start index.
        /// </summary>
        public void DeleteFollowingActions()
        {
            try
            {
                if (!(CanDeleteFollowingActions())) { return; }

                ActionBase selectedAction = CurrentAction();
                Table oldTable = selectedAction.Table;

                // Build a list of remaining actions
                List<ActionBase> actionsCopy = new List<ActionBase>();
                int newIndex = oldTable.ActiveActionIndex + 1;
                for (int i = newIndex; i <= oldTable.Actions.Count - 1; i++)
                {
                    actionsCopy.Add(oldTable.Actions[i]);
                }

                ChangeApplier.cxg(CurrentAction());
                CommandHistory.czx(new fi(actionsCopy, newIndex));

                RemoveActions(actionsCopy);

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error splitting objects off");
            }
        }

        #endregion

        #region "Split derive objects off"

        /// <summary>
        /// Moving needs a selection that leaves at least one action behind in the old table.
        /// </summary>
        public bool CanMoveSelectedActions()
        {
            return HasSelectedActions() && SelectedActions().Count < CurrentTable().Actions.Count;
        }

        /// <summary>
        /// Moves the selected actions into a new sandbox table. RestoreActions removes them from
        /// the old table, appends them to the new one and adds the new table's control. The old
        /// table and the first action's index go into the jg history command.
        /// </summary>
        public void MoveSelectedActionsToNewTable(Point? newPosition)
        {
            try
            {
                if (!(CanMoveSelectedActions())) { return; }

                List<ActionBase> selectedActionsCopy = new List<ActionBase>(SelectedActions());

                Table oldTable = selectedActionsCopy[0].Table;

                int startIndex = oldTable.Actions.IndexOf(selectedActionsCopy[0]);

                Table newTable = GridMath.fqw(CurrentWorkspace(), newPosition, null, "Sandbox", true, null);

                ChangeApplier.cxh(selectedActionsCopy, oldTable, newTable);

                RestoreActions(selectedActionsCopy, newTable, false);

                CommandHistory.czx(new jg(selectedActionsCopy, newTable, oldTable, startIndex));

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error splitting derive objects off");
            }
        }

        #endregion

        #region "Split copy derive objects off"

        public bool CanCopySelectedActions()
        {
            return HasSelectedActions();
        }

        /// <summary>
        /// Copies each selected action, marks each copy edited, and builds a new uniquely named
        /// table from the copies without calculating it. The selected actions themselves stay where
        /// they were.
        /// </summary>
        public void CopySelectedActions(Point? newPosition)
        {
            try
            {
                if (!(CanCopySelectedActions())) { return; }

                List<ActionBase> actions = new List<ActionBase>(SelectedActions());

                // Clone the selected actions
                List<ActionBase> actionsCopy = new List<ActionBase>();
                foreach (ActionBase act in actions)
                {
                    ActionBase a1 = act.Copy();
                    a1.IsEdited = true;
                    actionsCopy.Add(a1);
                }

                CreateTableFromActions(actionsCopy, newPosition, null, true, false);
            }
            catch (Exception ex)
            {
                AppContext.hfe(ex, "Error splitting copy derive objects off");
            }
        }

        #endregion

        #region "Derive table"

        /// <summary>
        /// Deriving needs a current table and at least one other table to derive from.
        /// </summary>
        public bool CanDeriveTable()
        {
            return (CurrentTable() != null && GetModule().Tables.Count > 1);
        }

        /// <summary>
        /// Lets the user pick another source table for the current table. If the first action is
        /// already a DeriveTableAction, it is repointed and the change recorded; choosing the same
        /// source does nothing. Otherwise a new DeriveTableAction is inserted at index 0. The
        /// dialog excludes the current table, and ci.bmv must approve the pair. The group hint is
        /// cleared when the existing source is in another group, or when there is no source and the
        /// current group has one table.
        /// </summary>
        public void DeriveTable()
        {
            try
            {
                if (!CanDeriveTable())
                {
                    return;
                }

                // Retrieve the proposed source table
                Table proposedSourceTable = null;
                DeriveTableAction derivativeTableAction = CurrentTable().Actions[0] as DeriveTableAction;
                if (derivativeTableAction != null)
                {
                    proposedSourceTable = derivativeTableAction.SourceTable;
                }

                // No source table, or it doesn't belong to the current group, discard it
                string group = CurrentTable().Group.Name;
                if (proposedSourceTable != null && proposedSourceTable.Group != CurrentTable().Group)
                {
                    group = string.Empty;
                }

                if (proposedSourceTable == null && (CurrentGroup().Tables.Count() == 1))
                {
                    group = string.Empty;
                }

                // Select which table to derive from
                bool ok = TableSelectionDialog.kgv(GetModule().Tables.Except(new Table[] { CurrentTable() }).ToList(), ref proposedSourceTable, GetModule().Groups, group, null);
                if (!ok) { return; }

                if (proposedSourceTable != null && !ci.bmv(CurrentTable(), proposedSourceTable, (Control)null, Strings.apm(155881376)))
                {
                    return;
                }

                // First table action of the current table
                if (derivativeTableAction != null)
                {
                    // Same action - no op
                    if (proposedSourceTable == derivativeTableAction.SourceTable)
                    {
                        return;
                    }

                    // The old source is kept for the ChangeRecord before the action is repointed.
                    Table oldSourceTable = derivativeTableAction.SourceTable;

                    // Relocate source table
                    derivativeTableAction.SourceTable = proposedSourceTable;

                    ChangeRecord change = new ChangeRecord();
                    change.deq(derivativeTableAction);
                    change.der(Strings.apm(155881256), oldSourceTable, proposedSourceTable);
                    CommandHistory.czx(new fl(change));

                    // Refresh model
                    InvalidateAction(derivativeTableAction);

                    // Module requires recalculation
                    derivativeTableAction.Module.CallersRequireRecalculation = true;
                }
                // If the action is first, create a new derivative action
                else
                {
                    derivativeTableAction = new DeriveTableAction();
                    derivativeTableAction.SourceTable = proposedSourceTable;
                    AddActions(CurrentTable(), new List<ActionBase> { derivativeTableAction }, 0, true, false);

                    CommandHistory.czx(new fl(derivativeTableAction, 0));
                }

                // Refresh Action options
                if (actionPane.wxz()) { actionPane.wxt(); }

                // The action pane is also redrawn when it shows a DeriveTableActionControl, so
                // that control reflects the new source.
                if (actionPane.wxw() && actionPane.wyi() is Morph.Actions.DeriveTableActionControl) { actionPane.wxt(); }

                hr.dnz();

                RefreshObjects();
                RefreshSideBars();
                ResetActionButtons();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155870652));
            }
        }

        #endregion

        #region "Turn derivative action derive into base action"

        /// <summary>
        /// togive true disables the current action and false enables it; ChangeApplier gets cxj or
        /// cxi accordingly before history and SetActionDisabled. SetActionDisabled ignores
        /// DeriveTableActions and requests that change nothing, but the history entry is pushed in
        /// every case.
        /// </summary>
        public void SetCurrentActionDisabled(bool togive)
        {
            try
            {
                if (CurrentAction() == null) { return; }

                if (togive)
                {
                    ChangeApplier.cxj(CurrentAction());
                }
                else
                {
                    ChangeApplier.cxi(CurrentAction());
                }

                CommandHistory.czx(new ad(CurrentAction(), togive));
                SetActionDisabled(CurrentAction(), togive);

                actionPane.wxt();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error toggle derivative to base action");
            }
        }

        #endregion

        #region "Switch colors"

        /// <summary>
        /// Moving left is refused at index 0, and at index 1 when kd.eyi is true for the table's
        /// source action. The first selected action is taken as the leftmost.
        /// </summary>
        public bool CanMoveActionsLeft()
        {
            if (!HasSelectedActions())
            {
                return false;
            }

            int indexFirstAction = CurrentTable().Actions.IndexOf(SelectedActions()[0]);

            if (indexFirstAction == 0)
            {
                return false;
            }

            if (indexFirstAction == 1)
            {
                if (kd.eyi(CurrentTable().SourceAction))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Moving right is refused when the last selected action is already last, or when kd.eyi
        /// holds for any selected action.
        /// </summary>
        public bool CanMoveActionsRight()
        {
            if (!HasSelectedActions())
            {
                return false;
            }

            int indexLastAction = CurrentTable().Actions.IndexOf(SelectedActions()[SelectedActions().Count - 1]);

            if (indexLastAction == CurrentTable().Actions.Count - 1)
            {
                return false;
            }

            if (SelectedActions().Any(action => kd.eyi(action)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the selection before ChangeApplier and the os command see it, so what is recorded
        /// does not follow later changes to the table's selection.
        /// </summary>
        public void MoveActionsLeft()
        {
            try
            {
                if (!(CanMoveActionsLeft())) { return; }

                List<ActionBase> selectedActionsCopy = new List<ActionBase>(SelectedActions());

                ChangeApplier.cxk(selectedActionsCopy);
                CommandHistory.czx(new os(selectedActionsCopy));

                MoveActionsLeftInternal(selectedActionsCopy);

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error switching colors with previous");
            }
        }

        public void MoveActionsRight()
        {
            try
            {
                if (!(CanMoveActionsRight())) { return; }

                List<ActionBase> selectedActionsCopy = new List<ActionBase>(SelectedActions());

                ChangeApplier.cxl(selectedActionsCopy);
                CommandHistory.czx(new fy(selectedActionsCopy));

                MoveActionsRightInternal(selectedActionsCopy);

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error switching colors with next");
            }
        }

        #endregion

        #region "Color selected objects"

        /// <summary>
        /// Moves the selected actions to newIndex within their table. ChangeApplier is given the
        /// live selection, while history and the move get the copy. No Can check guards this
        /// method, so callers must make sure that actions are selected.
        /// </summary>
        public void MoveSelectedActions(int newIndex)
        {
            try
            {
                List<ActionBase> actionsCopy = new List<ActionBase>(SelectedActions());

                ChangeApplier.cxm(SelectedActions(), newIndex);

                CommandHistory.czx(new nm(actionsCopy, newIndex));
                MoveActionsInternal(actionsCopy, newIndex);
                GetController().RefreshStatusBar();
                CommandManager.InvalidateRequerySuggested();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155870259));
            }
        }

        #endregion

        #region "Copy Paste Columns"

        /// <summary>
        /// Moves the selection into another table control at newIndex. If that takes every action
        /// of the old table, MoveActionsBetweenTables removes the old table. The old start index is
        /// recorded for history, and the target table becomes the selected control.
        /// </summary>
        public void MoveSelectedActionsTo(WorkspaceTableControl newTable, int newIndex)
        {
            try
            {
                List<ActionBase> actionsCopy = new List<ActionBase>(SelectedActions());

                int oldIndex = CurrentTable().Actions.IndexOf(actionsCopy[0]);

                ChangeApplier.cxn(actionsCopy, newTable.Table, newIndex);

                CommandHistory.czx(new dg(actionsCopy, oldIndex, newTable.Table, newIndex));

                MoveActionsBetweenTables(actionsCopy, newTable.Table, newIndex);

                GetController().RefreshStatusBar();
                SetCurrentControl(newTable);
                CommandManager.InvalidateRequerySuggested();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, Strings.apm(155870244));
            }
        }

        /// <summary>
        /// Copies rather than moves. CopyActionsToTable returns the inserted copies, and those
        /// copies, not the selected actions, are what the gu command records.
        /// </summary>
        public void CopySelectedActionsTo(WorkspaceTableControl newTable, int newIndex)
        {
            try
            {
                List<ActionBase> actions = new List<ActionBase>(SelectedActions());

                ChangeApplier.cxo(actions, newTable.Table, newIndex);

                CommandHistory.czx(new gu(CopyActionsToTable(actions, newTable.Table, newIndex), newIndex));

                SetCurrentControl(newTable);

                GetController().RefreshStatusBar();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error copying actions");
            }
        }

        #endregion

        #region "Duplicate selected table"

        /// <summary>
        /// Splitting needs an active action that is not the table's last action, and at most one
        /// selected action.
        /// </summary>
        public bool CanSplitTable()
        {
            return (CurrentAction() != null) && (CurrentAction() != CurrentAction().Table.LastAction) && (!HasMultipleSelectedActions());
        }

        /// <summary>
        /// Splits the current table after its active action. A new sandbox table is placed to the
        /// right of the old one and starts with a DeriveTableAction reading the old table; the
        /// actions after the active index move to it. The active index is recorded with both tables
        /// and the action in an ov command.
        /// </summary>
        public void SplitTable()
        {
            try
            {
                if (!CanSplitTable()) { return; }

                WorkspaceTableControl wtc = CurrentTableControl();
                Table oldTable = wtc.Table;

                int ainPriorIndex = wtc.Table.ActiveActionIndex;

                Table newTable = GridMath.fqw(CurrentWorkspace(), null,
                    null, "Sandbox", true,
                    new Point(oldTable.Left + oldTable.Width, oldTable.Top));

                DeriveTableAction action = new DeriveTableAction();
                action.SourceTable = wtc.Table;

                ChangeApplier.cxc(wtc.Table, newTable, ainPriorIndex);

                CommandHistory.czx(new ov(wtc.Table, newTable, action, ainPriorIndex));

                SplitTable(wtc.Table, newTable, action, ainPriorIndex, null);

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error table duplication");
            }
        }

        #endregion

        #region "Cut table in half"

        /// <summary>
        /// Merging is allowed only when kd.exo lists exactly one table for the current table,
        /// kd.exp lists no charts, and CollectionChecks.aow over kd.exm is false.
        /// </summary>
        public bool CanMergeTable() 
        {
            if (GetProject() == null || CurrentTableControl() == null) { return false; }

            List<Table> refTablesAffected = kd.exo(CurrentTableControl().Table);
            List<Chart> refCharts = kd.exp(CurrentTableControl().Table);

            if (refTablesAffected.Count != 1 || refCharts.Count > 0) { return false; }

            if (CollectionChecks.aow<Table>(kd.exm(CurrentTableControl().Table))) { return false; }

            return true;
        }

        /// <summary>
        /// Merges the single table listed by kd.exo into the current table. That table's source
        /// action is cast to DeriveTableAction for history, so it must be one. The current table's
        /// action count is recorded before MergeTable appends to it.
        /// </summary>
        public void MergeTable()
        {
            try
            {
                if (!CanMergeTable()) { return; }

                List<Table> refTablesAffected = kd.exo(CurrentTableControl().Table);

                ChangeApplier.cxd(CurrentTableControl().Table, refTablesAffected[0]);

                // Data carrier for undo/redo
                CommandHistory.czx(new ia(
                    CurrentTableControl().Table, 
                    refTablesAffected[0], 
                    (DeriveTableAction)refTablesAffected[0].SourceAction, 
                    CurrentTableControl().Table.Actions.Count));

                // Call auxiliary method
                MergeTable(CurrentTableControl().Table, refTablesAffected[0]);

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }
            catch (System.Exception ex)
            {
                AppContext.hfe(ex, "Error while cutting the table in half");
            }
        }

        #endregion

        #region "Rebuild auxiliary methods"

        /// <summary>
        /// Inserts the group into the explorer at position, then resets the action buttons and
        /// refreshes the object controls.
        /// </summary>
        public void InsertGroup(Group group, int position)
        {
            moduleTree.kqh(group.Module);

            GetSheetWorkspace().iyq(group, position);
            ResetActionButtons();
            RefreshObjects();
        }

        public void RemoveGroup(Group group)
        {
            moduleTree.kqh(group.Module);

            GetSheetWorkspace().iyu(group);
        }

        public void MoveGroup(Group group, int position)
        {
            moduleTree.kqh(group.Module);

            GetSheetWorkspace().iza(group, position);
        }

        public void RenameGroup(Group group, string name)
        {
            moduleTree.kqh(group.Module);

            GetSheetWorkspace().iyv(group, name);
        }

        /// <summary>
        /// Adds a control for the table to its group's workspace and selects it. With
        /// needSyncBetweenModelAndReport, the table's source action and its dependents are
        /// invalidated, callers are flagged, and a report object not marked removed is added to the
        /// report workspace and selected. Otherwise, in report mode, the report workspace is only
        /// refreshed. Module mode is always left.
        /// </summary>
        public WorkspaceTableControl AddTableControl(Table table, bool needSyncBetweenModelAndReport)
        {
            moduleTree.kqh(table.Module);

            // iyk returns the host for the table's group; the steps below use both the sheet and
            // the report workspace of that host.
            WorkspaceHost rrws = GetSheetWorkspace().iyk(table.Group);

            WorkspaceTableControl ctable = rrws.dll().AddTable(table, true);

            kd.exw(table.Group, table);
            hr.dnz();
            ctable.UpdateLayout();
            RefreshSideBars();
            SetModuleMode(false);

            if (needSyncBetweenModelAndReport)
            {
                // Recalculation of table action
                ModelServices.InvalidateDependentActions(table.Module, table.SourceAction);
                table.Module.CallersRequireRecalculation = true;
            }

            ResetActionButtons();

            rrws.dll().SelectTable(ctable);

            if (needSyncBetweenModelAndReport && !table.IsReportObjectRemoved && table.ReportObject != null)
            {
                rrws.dln().zsf(table.ReportObject, true);
            }
            else if (IsReportMode())
            {
                rrws.dln().zsh();
            }

            return ctable;
        }

        /// <summary>
        /// Detaches the table's control and removes its report item unless the report object was
        /// already marked removed. kd.exx then takes the table out of the model. Finally the last
        /// remaining control in that workspace is selected when CollectionChecks.aow reports any.
        /// </summary>
        public void RemoveTable(Table table)
        {
            moduleTree.kqh(table.Module);

            WorkspaceHost rrws = GetSheetWorkspace().iyk(table.Group);

            WorkspaceObjectControl wobjectc = rrws.dll().FindControl(table);
            rrws.dll().DetachControl(wobjectc);

            if (!table.IsReportObjectRemoved && table.ReportObject != null)
            {
                rrws.dln().zse(table.ReportObject);
            }

            kd.exx(table);

            table.Module.CallersRequireRecalculation = true;
            ResetActionButtons();
            RefreshObjects();

            hr.dnz();
            RefreshSideBars();
            SetModuleMode(false);

            // Change the selected item
            if (CollectionChecks.aow<WorkspaceObjectControl>(rrws.dll().GetObjectControls())) { rrws.dll().SelectControl(rrws.dll().GetObjectControls().Last()); }
        }

        /// <summary>
        /// Chart counterpart of AddTableControl. It also refreshes the chart after selecting it,
        /// and it invalidates no actions.
        /// </summary>
        public void AddChartControl(Chart chart, bool needSyncBetweenModelAndReport)
        {
            moduleTree.kqh(chart.Module);

            WorkspaceHost rrws = GetSheetWorkspace().iyk(chart.Group);

            ChartItemView cchart = rrws.dll().AddChart(chart, true);

            kd.exu(chart.Group, chart);
            cchart.UpdateLayout();
            RefreshSideBars();
            SetModuleMode(false);

            rrws.dll().SelectControl(cchart);

            cchart.Refresh();

            if (needSyncBetweenModelAndReport && !chart.IsReportObjectRemoved && chart.ReportObject != null)
            {
                rrws.dln().zsf(chart.ReportObject, true);
            }
            else if (IsReportMode())
            {
                rrws.dln().zsh();
            }
        }

        /// <summary>
        /// Chart counterpart of RemoveTable, without the recalculation flag and the action refresh.
        /// </summary>
        public void RemoveChart(Chart chart)
        {
            moduleTree.kqh(chart.Module);

            WorkspaceHost rrws = GetSheetWorkspace().iyk(chart.Group);

            WorkspaceObjectControl wobjectc = rrws.dll().FindControl(chart);

            rrws.dll().DetachControl(wobjectc);

            if (!chart.IsReportObjectRemoved && chart.ReportObject != null)
            {
                rrws.dln().zse(chart.ReportObject);
            }

            kd.exv(chart);

            RefreshSideBars();
            SetModuleMode(false);

            if (CollectionChecks.aow<WorkspaceObjectControl>(rrws.dll().GetObjectControls()))
            {
                rrws.dll().SelectControl(rrws.dll().GetObjectControls().Last());
            }
        }

        /// <summary>
        /// Moves an object between groups without rebuilding its control: the same control is
        /// detached from the source workspace and attached to the destination one. The object's
        /// report object leaves the old group's list, and the old report workspace when not marked
        /// removed. Throws when source and destination are the same group; the callers' catch
        /// blocks report that.
        /// </summary>
        public void MoveObjectToGroupInternal(ModelObject mo, Group destinationGroup)
        {
            if (mo.Group == destinationGroup)
            {
                throw new System.Exception("The target group is the same as the source group");
            }

            moduleTree.kqh(mo.Module);

            // Retrieve model WS and report WS
            WorkspaceHost orwsSource = GetSheetWorkspace().iyk(mo.Group);
            WorkspaceHost orwsDest = GetSheetWorkspace().iyk(destinationGroup);

            // Remove
            WorkspaceObjectControl toc = FindObjectControl(mo);
            mo.Group.ModelObjects.Remove(mo);
            orwsSource.dll().DetachControl(toc);
            if (mo.ReportObject != null)
            {
                mo.Group.ReportObjects.Remove(mo.ReportObject);
                if (!mo.IsReportObjectRemoved)
                {
                    orwsSource.dln().zse(mo.ReportObject);
                }
            }

            // Rebuild
            destinationGroup.ModelObjects.Add(mo);
            orwsDest.dll().AttachControl(toc);

            SetModuleMode(false);
            SetCurrentControl(toc);
            RefreshSideBars();

            if (IsReportMode())
            {
                orwsDest.dln().zsh();
            }
        }

        /// <summary>
        /// Renames in the model through kd.exh, flags callers for recalculation, and updates the
        /// control title and report item. FindObjectControl must find a control for the object, or
        /// setting Title throws. When actionPane.wxz is true, the pane's wyk also gets flc.
        /// </summary>
        public void RenameObjectInternal(ModelObject modelObject, string newName)
        {
            moduleTree.kqh(modelObject.Module);
            kd.exh(modelObject, newName);

            modelObject.Module.CallersRequireRecalculation = true;

            FindObjectControl(modelObject).Title = newName;
            ObjectControl rwi = FindReportItem(modelObject);
            if (rwi != null)
            {
                rwi.__n17600f39433f23597faf05da();
            }

            ResetActionButtons();

            hr.dnz();
            RefreshSideBars();

            if (actionPane.wxz())
            {
                actionPane.wyk().flc();
            }

            if (modelObject.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }

            RefreshPanel();
        }

        /// <summary>
        /// Inserts actions into a table in both the model and the control. A newIndex equal to the
        /// action count becomes -1, so a position just past the end and appending behave the same.
        /// isReorder is passed on to kd.exz.
        /// </summary>
        public void AddActions(Table table, List<ActionBase> actions, int newIndex, bool? setActiveAction, bool isReorder)
        {
            bool allMoveToEnd = true;
            moduleTree.kqh(table.Module);

            WorkspaceTableControl wtc = FindTableControl(table);

            if (newIndex == table.Actions.Count) { newIndex = -1; }

            kd.exz(table, actions, newIndex, true, isReorder);

            // allMoveToEnd is always true here, so this compares the nullable setActiveAction with
            // true: only true selects the table, while null and false leave the selection alone.
            if (setActiveAction == allMoveToEnd) { SetCurrentControl(wtc); }

            wtc.AddActions(actions, newIndex, setActiveAction);

            ResetActionButtons();
            RefreshObjects();

            if (actionPane.wxz()) { actionPane.wxt(); }

            // Refresh the operations list workspace
            hr.dnz();
            RefreshSideBars();

            if (table.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }

            RefreshPanel();
        }

        /// <summary>
        /// Removes actions that all belong to the first action's table; an empty list throws. When
        /// the table's last action is among them and the table has a report object, Totals are
        /// calculated for the new last action. Callers are flagged for recalculation.
        /// </summary>
        public void RemoveActions(List<ActionBase> actions)
        {
            Table table = actions[0].Table;

            moduleTree.kqh(table.Module);

            WorkspaceTableControl wtc = FindTableControl(table);

            // Checked before the removal, because LastAction changes once the actions are gone.
            bool allMoveToEnd = actions.Any(a => (a == table.LastAction));

            wtc.RemoveActions(actions);
            kd.eya(actions, true);

            // Synchronization between model and report
            table.Module.CallersRequireRecalculation = true;
            ResetActionButtons();
            if (allMoveToEnd && table.ReportObject != null)
            {
                Totals.Calculate(table.LastAction);
            }
            RefreshObjects();

            if (actionPane.wxz()) { actionPane.wxt(); }

            // Refresh the operations list workspace
            hr.dnz();
            RefreshSideBars();

            if (table.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }

            RefreshPanel();
        }

        /// <summary>
        /// Takes the actions out of their current table and appends them to tableCmd. tableCmd is
        /// registered in its group and given a new control with its active action selected.
        /// RemoveActions runs first, so the actions have already left the old table when kd.exz
        /// appends them.
        /// </summary>
        public void RestoreActions(List<ActionBase> actions, Table tableCmd, bool needSyncBetweenModelAndReport)
        {
            RemoveActions(actions);

            // Insert in the new table
            kd.exw(tableCmd.Group, tableCmd);
            kd.exz(tableCmd, actions, -1, true, false);

            WorkspaceHost orws = GetSheetWorkspace().iyk(tableCmd.Group);

            orws.dll().AddTable(tableCmd, true).SelectActiveAction(true, true);

            if (needSyncBetweenModelAndReport && !tableCmd.IsReportObjectRemoved && tableCmd.ReportObject != null)
            {
                orws.dln().zsf(tableCmd.ReportObject, true);
            }
            else if (IsReportMode())
            {
                orws.dln().zsh();
            }

            SetModuleMode(false);
        }

        /// <summary>
        /// A DeriveTableAction is never disabled, and null is refused as well.
        /// </summary>
        public bool CanDisableAction(ActionBase actionAux)
        {
            return actionAux != null && !(actionAux is DeriveTableAction);
        }

        /// <summary>
        /// Changes the flag only when it actually differs. It then invalidates dependents, flags
        /// callers for recalculation and refreshes counts and views.
        /// </summary>
        public void SetActionDisabled(ActionBase action, bool disabled)
        {
            if (!CanDisableAction(action))
            {
                return;
            }
            if (action.IsDisabled == disabled)
            {
                return;
            }

            moduleTree.kqh(action.Module);

            action.IsDisabled = disabled;
            ModelServices.InvalidateDependentActions(action.Module, action);
            action.Module.CallersRequireRecalculation = true;

            RefreshObjects();
            ResetActionButtons();
            GetController().RefreshActionCount(true);
            GetController().RefreshErrorCount(true);

            if (action.Table != null && action.Table.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }

            RefreshPanel();
        }

        /// <summary>
        /// Applies a batch of enable and disable requests and returns false only when both lists
        /// are null or empty. Non-silent calls record history up front, report each real change to
        /// ChangeApplier, redraw the action pane and honour AutoRun; silent calls skip all of that.
        /// Actions already in the requested state, and DeriveTableActions, are left alone. Enabling
        /// runs before disabling, so an action in both lists ends up disabled.
        /// </summary>
        public bool SetActionsDisabled(List<ActionBase> disableList, List<ActionBase> enableList, bool silent)
        {
            bool existsActionsToEnable = !CollectionUtil.IsListNullOrEmpty(enableList);
            bool existsActionsToDisable = !CollectionUtil.IsListNullOrEmpty(disableList);

            if (!existsActionsToEnable && !existsActionsToDisable) { return false; }

            if (!silent) { CommandHistory.czx(new th(disableList, enableList)); }

            if (existsActionsToEnable)
            {
                foreach (ActionBase a in enableList)
                {
                    if (CanDisableAction(a))
                    {
                        if (a.IsDisabled)
                        {
                            a.IsDisabled = false;
                            ModelServices.InvalidateDependentActions(a.Module, a);

                            if (!silent)
                            {
                                ChangeApplier.cxi(a);
                            }
                        }
                    }
                }
            }

            if (existsActionsToDisable)
            {
                foreach (ActionBase a in disableList)
                {
                    if (CanDisableAction(a))
                    {
                        if (!a.IsDisabled)
                        {
                            a.IsDisabled = true;
                            ModelServices.InvalidateDependentActions(a.Module, a);

                            if (!silent)
                            {
                                ChangeApplier.cxj(a);
                            }
                        }
                    }
                }
            }

            // Set module flag
            Table tableAffected = existsActionsToDisable ? disableList[0].Table : null;

            // Catch from the enable list
            if (tableAffected == null) { tableAffected = existsActionsToEnable ? enableList[0].Table : null; }

            if (tableAffected != null)
            {
                tableAffected.Module.CallersRequireRecalculation = true;

                moduleTree.kqh(tableAffected.Module);
            }

            // If all affected actions belong to the same table
            bool sameTable = tableAffected != null;
            // Module mode is kept only when all affected actions are in one table and that table
            // is collapsed. Actions spread over several tables always leave it.
            if (sameTable && existsActionsToDisable)
            {
                sameTable = disableList.All(a => a.Table == tableAffected);
            }
            if (sameTable && existsActionsToEnable)
            {
                sameTable = enableList.All(a => a.Table == tableAffected);
            }

            if (sameTable)
            {
                if (tableAffected.State != ModelObjectState.Collapsed)
                {
                    SetModuleMode(false);
                }
            }
            else
            {
                SetModuleMode(false);
            }

            RefreshObjects();
            ResetActionButtons();
            GetController().RefreshActionCount(true);
            GetController().RefreshErrorCount(true);

            if (!silent)
            {
                actionPane.wxt();

                if (GetModule().AutoRun) { AutoRunService.fcs(); }
            }

            RefreshPanel();

            return true;
        }

        /// <summary>
        /// Moves the given actions left through the control's MoveLeftActions and kd.eyb; the table
        /// is the first action's table. MoveActionsLeft calls it after history is recorded.
        /// </summary>
        public void MoveActionsLeftInternal(List<ActionBase> actionsAux)
        {
            Table table = actionsAux[0].Table;
            moduleTree.kqh(table.Module);

            WorkspaceView2 wsAux = FindWorkspaceOf(table);
            wsAux.FindTable(table).MoveLeftActions(actionsAux);

            kd.eyb(actionsAux);

            ResetActionButtons();
            RefreshObjects();

            if (actionPane.wxz() || actionPane.wxw()) { actionPane.wxt(); }

            wsAux.RequestRefresh();
            hr.dnz();

            if (table.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }

            RefreshPanel();
        }

        /// <summary>
        /// Right-hand twin of MoveActionsLeftInternal, through MoveRightActions and kd.eyc.
        /// </summary>
        public void MoveActionsRightInternal(List<ActionBase> actionsAux)
        {
            Table table = actionsAux[0].Table;
            moduleTree.kqh(table.Module);

            WorkspaceView2 wsAux = FindWorkspaceOf(table);
            wsAux.FindTable(table).MoveRightActions(actionsAux);

            kd.eyc(actionsAux);

            ResetActionButtons();
            RefreshObjects();

            if (actionPane.wxz() || actionPane.wxw()) { actionPane.wxt(); }

            wsAux.RequestRefresh();
            hr.dnz();

            if (table.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }

            RefreshPanel();
        }

        /// <summary>
        /// Moves the actions to indexAux within their table through the control and kd.eyd, then
        /// refreshes as the left and right moves do.
        /// </summary>
        public void MoveActionsInternal(List<ActionBase> actionsAux, int indexAux)
        {
            Table table = actionsAux[0].Table;
            moduleTree.kqh(table.Module);

            WorkspaceView2 wsAux = FindWorkspaceOf(table);
            wsAux.FindTable(table).MoveActions(actionsAux, indexAux);

            kd.eyd(actionsAux, indexAux);

            ResetActionButtons();
            RefreshObjects();

            if (actionPane.wxz() || actionPane.wxw()) { actionPane.wxt(); }

            wsAux.RequestRefresh();
            hr.dnz();

            if (table.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }

            RefreshPanel();
        }

        /// <summary>
        /// Moves actions into another table. If they make up the whole old table, RemoveTable drops
        /// the old table and its control instead of removing the actions one by one. The target
        /// index follows the same rule as in AddActions, where the count means append. Both
        /// workspaces are refreshed, only once when they are the same.
        /// </summary>
        public void MoveActionsBetweenTables(List<ActionBase> actions, Table newtable, int newIndex)
        {
            // The old table is read from the first action before anything moves, so all actions
            // must share it.
            Table oldTable = actions[0].Table;

            moduleTree.kqh(oldTable.Module);

            WorkspaceView2 ws = FindWorkspaceOf(oldTable);
            WorkspaceTableControl wt = ws.FindTable(oldTable);

            // Remove the old table if all its actions are moved
            if (actions.Count == oldTable.Actions.Count)
            {
                RemoveTable(oldTable);
            }
            else
            {
                wt.RemoveActions(actions);
            }

            WorkspaceView2 wsAux = FindWorkspaceOf(newtable);
            WorkspaceTableControl wtAux = wsAux.FindTable(newtable);

            if (newIndex == newtable.Actions.Count)
            {
                newIndex = -1;
            }
            wtAux.AddActions(actions, newIndex, true);

            kd.eye(actions, newtable, newIndex);

            ResetActionButtons();
            RefreshObjects();
            if (actionPane.wxz() || actionPane.wxw()) { actionPane.wxt(); }

            ws.RequestRefresh();

            if (wsAux != ws) { wsAux.RequestRefresh(); }

            hr.dnz();

            SetModuleMode(false);
        }

        /// <summary>
        /// Copies the actions through kd.eyf into the target table at indexCmd, again turning the
        /// count into -1, and adds the copies to the control. The returned list holds the copies.
        /// </summary>
        public List<ActionBase> CopyActionsToTable(List<ActionBase> actions, Table tableCmd, int indexCmd)
        {
            moduleTree.kqh(tableCmd.Module);

            WorkspaceView2 workspaceAux = FindWorkspaceOf(tableCmd);
            WorkspaceTableControl workspaceTableControl = workspaceAux.FindTable(tableCmd);

            if (indexCmd == tableCmd.Actions.Count) { indexCmd = -1; }

            List<ActionBase> actionsCopy = kd.eyf(actions, tableCmd, indexCmd);
            workspaceTableControl.AddActions(actionsCopy, indexCmd, true);
            ResetActionButtons();
            RefreshObjects();
            if (actionPane.wxz() || actionPane.wxw()) { actionPane.wxt(); }
            workspaceAux.RequestRefresh();
            hr.dnz();
            if (tableCmd.State != ModelObjectState.Collapsed) { SetModuleMode(false); }

            RefreshPanel();
            return actionsCopy;
        }

        /// <summary>
        /// Splits oldTable after index nAux into newTable. newTable takes oldTable's name, and
        /// oldTable is renamed to strAux, or to kd.exe's name based on 'Sandbox' when strAux is
        /// empty. Tables, charts and second-table references that used oldTable are repointed to
        /// newTable. deriveTableAction becomes newTable's first action, then actions nAux+1 onward
        /// move over. For example, with seven actions and nAux 3, actions 4, 5 and 6 move.
        /// </summary>
        public void SplitTable(Table oldTable, Table newTable, DeriveTableAction deriveTableAction, int nAux, string strAux)
        {
            moduleTree.kqh(oldTable.Module);

            // Change name to the new table so it is not declared twice
            newTable.Name = oldTable.Name;

            WorkspaceTableControl wt = FindTableControl(oldTable);

            // Rename the old table to base's name + a number
            if (string.IsNullOrEmpty(strAux))
            {
                strAux = kd.exe(oldTable.Module, "Sandbox", true);
            }
            kd.exh(oldTable, strAux);

            wt.Title = oldTable.Name;

            // Set the new action at the level and update the InputTables and OutputTables of the new table
            WorkspaceTableControl wtNew = FindWorkspace(newTable.Group).AddTable(newTable, true);
            kd.exw(newTable.Group, newTable);
            // Runs after the rename, so the derive action is handed oldTable's new name.
            deriveTableAction.HandleSourceTableRename(oldTable, oldTable.Name);
            kd.exy(newTable, deriveTableAction, -1, true);
            wtNew.AddAction(deriveTableAction, -1, null);

            // Update tables and charts relationship
            foreach (Table t in kd.exo(oldTable))
            {
                // Skips newTable, whose derive action has to keep oldTable as its source.
                if (t != newTable)
                {
                    ((DeriveTableAction)t.SourceAction).SourceTable = newTable;
                }
            }
            foreach (Chart c in kd.exp(oldTable))
            {
                c.SourceTable = newTable;
            }
            foreach (ActionBase actionAux in kd.exn(oldTable))
            {
                actionAux.SecondTable = newTable;
            }

            // Moves the remaining actions to the new table
            List<ActionBase> actions = new List<ActionBase>();
            // Collects the actions after nAux in order. They leave the model and the old control
            // first, and are appended to newTable one by one after the derive action's trigger.
            for (int i = nAux + 1; i <= oldTable.Actions.Count - 1; i++)
            {
                actions.Add(oldTable.Actions[i]);
            }

            if (!CollectionUtil.IsListNullOrEmpty(actions))
            {
                kd.eya(actions, false);
                wt.RemoveActions(actions);
            }

            // New action trigger
            AutoRunService.fcg(deriveTableAction);

            foreach (ActionBase a in actions)
            {
                kd.exy(newTable, a, -1, false);
                wtNew.AddAction(a, -1, null);
            }

            // A Draft old table makes the new control Draft as well.
            if (oldTable.State == ModelObjectState.Draft)
            {
                wtNew.State = ModelObjectState.Draft;
            }

            // Inherits the ReportObject, if the old one was not a draft
            if (oldTable.State != ModelObjectState.Draft && !newTable.IsReportObjectRemoved
                && newTable.ReportObject != null)
            {
                // Only a non-Draft old table hands its report item to the new table's report
                // workspace.
                ReportWorkspace rpwsNew = FindSideBar(newTable.Group);
                rpwsNew.zsf(newTable.ReportObject, true);

            }

            // Fix if the old table is the model result table
            if (GetModule().IsResultTable(oldTable))
            {
                // newTable now carries the old name and the end of the action chain, so it also
                // takes over as the module's result table.
                GetModule().ResultTable = new FSharpOption<Table>(newTable);
                RefreshResultTableFlags();
            }

            ResetActionButtons();
            RefreshObjects();

            hr.dnz();

            wtNew.UpdateLayout();
            RefreshSideBars();
            SetModuleMode(false);
        }

        /// <summary>
        /// Inverse of SplitTable. cutTable's dependents are repointed to mergeTable, the result
        /// table moves over if it was cutTable, cutTable leaves the model through kd.exx, and its
        /// actions from index 1 on are appended to mergeTable. Index 0 is skipped because it is
        /// cutTable's derive action reading mergeTable. Finally mergeTable takes cutTable's name.
        /// </summary>
        public void MergeTable(Table mergeTable, Table cutTable)
        {
            moduleTree.kqh(mergeTable.Module);

            int nAux;
            WorkspaceTableControl wtAux = FindTableControl(mergeTable);
            WorkspaceTableControl wtAux2 = FindTableControl(cutTable);

            foreach (Table t in kd.exo(cutTable))
            {
                ((DeriveTableAction)t.SourceAction).SourceTable = mergeTable;
            }
            foreach (Chart c in kd.exp(cutTable))
            {
                c.SourceTable = mergeTable;
            }
            foreach (ActionBase actionAux in kd.exn(cutTable))
            {
                actionAux.SecondTable = mergeTable;
            }

            if (GetModule().IsResultTable(cutTable))
            {
                GetModule().ResultTable = new FSharpOption<Table>(mergeTable);
            }

            kd.exx(cutTable);

            // For example, a cutTable with actions [derive, A, B] appends A and then B to
            // mergeTable.
            for (nAux = 1; nAux < cutTable.Actions.Count; nAux++)
            {
                ActionBase actionAux = cutTable.Actions[nAux];

                kd.exy(mergeTable, actionAux, -1, false);
                wtAux.AddAction(actionAux, -1, null);
            }

            // Afterwards cutTable holds no actions, so none of them is listed in both tables.
            cutTable.Actions.Clear();

            wtAux2.Workspace.DetachControl(wtAux2);

            if (!cutTable.IsReportObjectRemoved && cutTable.ReportObject != null)
            {
                FindSideBar(cutTable.Group).zse(cutTable.ReportObject);
            }

            // mergeTable gets cutTable's name only after cutTable has gone through kd.exx and lost
            // its control.
            kd.exh(mergeTable, cutTable.Name);
            wtAux.Title = mergeTable.Name;
            if (GetModule().IsResultTable(mergeTable)) { RefreshResultTableFlags(); }

            ResetActionButtons();
            RefreshObjects();

            hr.dnz();

            wtAux.UpdateLayout();
            RefreshSideBars();
            SetModuleMode(false);
        }

        /// <summary>
        /// Removes actions 1 through actionIndexCmd from a sandbox table. The output dataset of the
        /// action at actionIndexCmd, read before anything is removed, becomes the sandbox's data;
        /// DatasetModule.empty is used when that dataset is null. The source action at index 0 must
        /// be a SandboxAction, or the cast throws. With moreRows, the sandbox and the removed
        /// actions have their outputs invalidated. Returns the removed actions in their former
        /// order.
        /// </summary>
        public List<ActionBase> RemoveLeadingActions(Table tableCmd, int actionIndexCmd, bool moreRows)
        {
            moduleTree.kqh(tableCmd.Module);

            WorkspaceView2 workspaceAux = FindWorkspaceOf(tableCmd);
            WorkspaceTableControl workspaceTableControl = workspaceAux.FindTable(tableCmd);

            // Fix the dataset of the newly active table
            Dataset newDataset = tableCmd.Actions[actionIndexCmd].FirstOutput.Dataset ?? DatasetModule.empty;

            // Copies the necessary actions and deletes them from above
            List<ActionBase> actions = new List<ActionBase>();
            // Starts at 1, so the source action at index 0 stays, and the upper bound is
            // inclusive. For actionIndexCmd 2 this collects Actions[1] and Actions[2].
            for (int i = 1; i <= actionIndexCmd; i++)
            {
                actions.Add(tableCmd.Actions[i]);
            }

            kd.eya(actions, true);

            workspaceTableControl.RemoveActions(actions);

            SandboxAction sbAux = (SandboxAction)tableCmd.SourceAction;
            sbAux.Dataset = newDataset;

            if (moreRows)
            {
                sbAux.InvalidateOutput();
                actions.ForEach(a => a.InvalidateOutput());
            }

            tableCmd.Module.CallersRequireRecalculation = true;

            ResetActionButtons();
            RefreshObjects();

            if (actionPane.wxz()) { actionPane.wxt(); }

            RefreshSideBars();

            if (tableCmd.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }

            RefreshPanel();

            return actions;
        }

        /// <summary>
        /// Reinserts actions directly after the source action, at indexes 1, 2 and onward in list
        /// order, which are the positions RemoveLeadingActions takes them from. The sandbox dataset
        /// is not touched here.
        /// </summary>
        public void InsertLeadingActions(Table table, List<ActionBase> actions)
        {
            moduleTree.kqh(table.Module);

            WorkspaceView2 orwsAux = FindWorkspaceOf(table);
            WorkspaceTableControl wtAux = orwsAux.FindTable(table);

            int secondaryIndex = 1;

            foreach (ActionBase actionAux in actions)
            {
                kd.exy(table, actionAux, secondaryIndex, true);
                wtAux.AddAction(actionAux, secondaryIndex, null);

                secondaryIndex++;
            }

            ResetActionButtons();
            RefreshObjects();

            if (actionPane.wxz()) { actionPane.wxt(); }

            RefreshSideBars();

            if (table.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }

            RefreshPanel();
        }

        /// <summary>
        /// Adds a report object to the group and its report workspace. It clears
        /// IsReportObjectRemoved on a ReportModelObject, so AddTableControl and the other methods
        /// here treat the object's report item as present again.
        /// </summary>
        public void AddReportObjectInternal(ReportObject reportObject, Group group, bool select)
        {
            moduleTree.kqh(group.Module);

            group.ReportObjects.Add(reportObject);
            FindSideBar(group).zsf(reportObject, select);

            // Keep the removed flag as false
            ReportModelObject rmo = reportObject as ReportModelObject;
            if (rmo != null)
            {
                rmo.ModelObject.IsReportObjectRemoved = false;
            }

            SetModuleMode(false);
        }

        /// <summary>
        /// Mirror of AddReportObjectInternal. Setting IsReportObjectRemoved makes AddTableControl,
        /// RemoveTable and the other methods here skip this report object from then on.
        /// </summary>
        public void RemoveReportObject(ReportObject reportObject)
        {
            moduleTree.kqh(reportObject.Group.Module);

            reportObject.Group.ReportObjects.Remove(reportObject);
            FindSideBar(reportObject.Group).zse(reportObject);

            // Controls if the ReportObject was removed using the interface
            ReportModelObject rom = reportObject as ReportModelObject;
            if (rom != null)
            {
                rom.ModelObject.IsReportObjectRemoved = true;
            }

            SetModuleMode(false);
        }

        /// <summary>
        /// Toggles whether the table is the module's result table. The previous result table, or
        /// null, is captured first and stored in a dk command along with the new one, which is null
        /// when the flag is being cleared.
        /// </summary>
        public void ToggleResultTable(Table tableCmd)
        {
            // Store the previous result table
            Table prevResultTable = tableCmd.Module.ResultTable == FSharpOption<Table>.None ? null : tableCmd.Module.ResultTable.Value;

            // If it is the result table, we remove the importance flag
            if (tableCmd.Module.IsResultTable(tableCmd))
            {
                ChangeApplier.cwo(tableCmd);

                this.ClearResultTable(tableCmd.Module);

                // Changes to the previous resultTable
                CommandHistory.czx(new dk(tableCmd.Module, null, prevResultTable));
            }
            // Mark the table as the new module's new result table
            else
            {
                ChangeApplier.cwn(tableCmd);

                this.SetResultTable(tableCmd.Module, tableCmd);

                // Changes to the previous resultTable
                CommandHistory.czx(new dk(tableCmd.Module, tableCmd, prevResultTable));
            }
        }

        /// <summary>
        /// ResultTable is an F# option, so the table is wrapped in FSharpOption. Every table
        /// control's flag is then recomputed.
        /// </summary>
        public void SetResultTable(Module module, Table table)
        {
            moduleTree.kqh(module);
            module.ResultTable = new FSharpOption<Table>(table);

            module.CallersRequireRecalculation = true;
            if (table.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }
            this.RefreshResultTableFlags();
        }

        /// <summary>
        /// Reads the old result table before clearing it, so module mode is left only when that
        /// table was not collapsed.
        /// </summary>
        public void ClearResultTable(Module module)
        {
            moduleTree.kqh(module);

            Table prevResultTable = module.ResultTable == FSharpOption<Table>.None ? null : module.ResultTable.Value;
            module.ResultTable = FSharpOption<Table>.None;

            module.CallersRequireRecalculation = true;
            if (prevResultTable != null && prevResultTable.State != ModelObjectState.Collapsed)
            {
                SetModuleMode(false);
            }
            this.RefreshResultTableFlags();
        }

        /// <summary>
        /// Updates the result table flag in all the tables
        /// </summary>
        public void RefreshResultTableFlags()
        {
            // Each workspace asks its own module, not GetModule, whether a table is the result
            // table.
            foreach (WorkspaceView2 ws in GetSheetWorkspace().iyh())
            {
                foreach (WorkspaceTableControl wt in ws.GetTables())
                {
                    wt.ShowResultTableFlag = ws.GetModule().IsResultTable(wt.Table);
                }
            }
        }

        #endregion

        #region "Copy Paste Charts"

        /// <summary>
        /// Serializes the current model object to XML under an element named after its runtime
        /// type. The text goes to GridMath.frj with the 'QMChart' format, tables included.
        /// PasteObjectFromClipboard relies on that element name to rebuild the object.
        /// </summary>
        public void CopyObjectToClipboard()
        {
            if (CurrentModelObject() == null) { return; }

            try
            {
                XDocument modelXML = new XDocument();
                modelXML.Add(CurrentModelObject().Save(CurrentModelObject().GetType().Name));
                string tag = modelXML.ToString();

                GridMath.frj("QMChart", tag, null);
            }
            catch (System.Exception ex)
            {
                ChangeApplier.cys(ex, "Error copying chart");
                AccessGuard.axv(Strings.apm(155889405) + ex.Message);
            }
        }

        public bool CanPasteObject() { return Clipboard.ContainsData("QMChart"); }

        /// <summary>
        /// Rebuilds a table or chart from 'QMChart' clipboard XML at pos in the current group. Its
        /// name goes through kd.ext with all module object names. Table references inside its
        /// actions are resolved by key: derive sources, chart sources with their category
        /// references, and second tables of two-input actions. A table that is not found leaves
        /// that reference as it was. Each action then validates its properties, and any object that
        /// is not a Table is cast to Chart.
        /// </summary>
        public void PasteObjectFromClipboard(Point pos)
        {
            if (!(CanPasteObject())) { return; }

            try
            {
                XDocument chartXML = XDocument.Parse(Clipboard.GetData("QMChart").ToString());

                ModelObject mo;
                // The root element name chooses the model type. An unknown name gives no object,
                // and the paste is skipped.
                mo = ModelObject.Create(chartXML.Root.Name.LocalName);

                if (mo != null)
                {
                    mo.Read(chartXML.Root);
                    mo.Name = kd.ext(mo.Name,
                        GetModule().ModelObjects.Select(m => m.Name), false);
                    mo.Left = pos.X;
                    mo.Top = pos.Y;
                    mo.Group = CurrentWorkspace().GetGroup();

                    ChangeApplier.cww(mo, CurrentWorkspace().GetGroup());

                    // Restore possible references to other tables
                    foreach (ActionBase action in mo.Actions)
                    {
                        if (action is DeriveTableAction)
                        {
                            DeriveTableAction dv = (DeriveTableAction)action;

                            Table t = GetModule().ModelObjects.FindTableByKey(dv.SourceTableName);
                            if (t != null)
                            {
                                dv.SourceTable = t;
                            }
                        }
                        else if (action is ChartAction)
                        {
                            ChartAction ca = (ChartAction)action;

                            Table t = GetModule().ModelObjects.FindTableByKey(ca.Chart.SourceTableName);
                            if (t != null)
                            {
                                ca.Chart.SourceTable = t;
                            }

                            foreach (Category c in ca.Chart.Categories)
                            {
                                c.ReadReferences();
                            }
                        }
                        else if (action.InputCount == 2)
                        {
                            Table t = GetModule().ModelObjects.FindTableByKey(action.SecondTableName);

                            if (t != null)
                            {
                                action.SecondTable = t;
                            }
                        }

                        action.ValidateProperties();
                    }

                    if (mo is Table)
                    {
                        Table lt = (Table)mo;
                        AddTableControl(lt, false);
                        CommandHistory.czx(new cs(lt));
                    }
                    else
                    {
                        Chart mch = (Chart)mo;
                        AddChartControl((Chart)mo, false);
                        CommandHistory.czx(new rq(mch));
                    }

                    if (GetModule().AutoRun) { AutoRunService.fcs(); }
                }
            }
            catch (Exception ex)
            {
                ChangeApplier.cys(ex, null);
                AccessGuard.axv("Error pasting: " + ex.Message);
            }
        }

        #endregion

        #region "Copy Paste Actions"

        public bool CanCopyActions()
        {
            return (!CollectionUtil.IsListNullOrEmpty(SelectedActions()));
        }

        /// <summary>
        /// Writes the selected actions under an 'Actions' root, one element per action named after
        /// its type, in selection order.
        /// </summary>
        public void CopyActionsToClipboard()
        {
            if (!CanCopyActions()) { return; }

            try
            {
                XDocument actionsXml = new XDocument();

                XElement root = new XElement("Actions");

                actionsXml.Add(root);

                foreach (ActionBase action in SelectedActions())
                {
                    root.Add(action.Save(action.GetType().Name));
                }

                string tag = actionsXml.ToString();

                GridMath.frj("QMActions", tag, null);
            }
            catch (Exception ex)
            {
                ChangeApplier.cys(ex, "Error copying actions to table");
                AccessGuard.axv(Strings.apm(155889405) + ex.Message);
            }
        }

        /// <summary>
        /// If there is an action on the clipboard and a table is selected
        /// </summary>
        public bool CanPasteActions() { return ((CurrentTable() != null) && (Clipboard.ContainsData("QMActions"))); }

        /// <summary>
        /// Paste actions in the model
        /// <param name="index">If -1, the actions go last,
        /// otherwise after the given index.</param>
        /// </summary>
        public void PasteActionsFromClipboard(int index)
        {
            // Derive and sandbox actions are dropped, and a message explains this only when
            // nothing else was pasted. A second table that is the current table, or one that
            // MorphUtil.IsTableCyclicallyDependent flags, is cleared rather than kept. A table
            // that is not found leaves the second table reference as read.
            if (!(CanPasteActions())) { return; }

            try
            {
                XElement root = XDocument.Parse(Clipboard.GetData("QMActions").ToString()).Element("Actions");

                ActionBase action;

                List<ActionBase> actions = new List<ActionBase>();

                Table lt;

                bool derivationCheck = false;
                bool sandboxCheck = false;

                foreach (XElement e in root.Elements())
                {
                    action = ActionBase.Create(e.Name.ToString());
                    action.Read(e);

                    if (action is DeriveTableAction)
                    {
                        derivationCheck = true;
                    }
                    else if (action is SandboxAction)
                    {
                        sandboxCheck = true;
                    }
                    else
                    {
                        actions.Add(action);

                        if (action.InputCount == 2)
                        {
                            lt = GetModule().ModelObjects.FindTableByKey(action.SecondTableName);

                            if (lt != null)
                            {
                                if (CurrentTable() == lt || MorphUtil.IsTableCyclicallyDependent(CurrentTable(), lt))
                                {
                                    action.SecondTable = null;
                                    action.SecondTableName = string.Empty;
                                }
                                else
                                {
                                    action.SecondTable = lt;
                                }
                            }
                        }
                    }
                }

                if (CollectionUtil.IsListNullOrEmpty(actions))
                {
                    if (derivationCheck)
                    {
                        AccessGuard.axv("An action of type derivation could not be pasted, please use it from the table it was created from.");
                    }
                    else if (sandboxCheck)
                    {
                        AccessGuard.axv("It is not possible to create a sandbox table, please use it from the table it was created from.");
                    }
                }
                else
                {
                    // Turns the caller's index into an insert position: -1 appends at the count,
                    // and any other index puts the actions right after that action. For example,
                    // index 2 inserts at 3. AddActions then turns a position equal to the count
                    // into -1.
                    if (index == -1)
                    {
                        index = CurrentTable().Actions.Count;
                    }
                    else
                    {
                        index += 1;
                    }

                    ChangeApplier.cwx(actions, CurrentTable(), index);

                    AddActions(CurrentTable(), actions, index, true, false);
                    CommandHistory.czx(new te(actions, index));

                    if (GetModule().AutoRun) { AutoRunService.fcs(); }
                }

            }
            catch (Exception ex)
            {
                ChangeApplier.cys(ex, null);
                AccessGuard.axv("Error pasting actions: " + ex.Message);
            }
        }

        #endregion

        #region "Copy Paste Tables"

        /// <summary>
        /// Needs a current workspace and 'QMActions' data. Unlike CanPasteActions, no table has to
        /// be selected.
        /// </summary>
        public bool CanPasteTables()
        {
            return (CurrentWorkspace() != null && Clipboard.ContainsData("QMActions"));
        }

        /// <summary>
        /// Builds a new sandbox table from 'QMActions' clipboard data. Unlike
        /// PasteActionsFromClipboard, it keeps derive and sandbox actions. References are resolved
        /// by key, all actions are attached through kd.exy before the control is added, and
        /// ChangeApplier is told after the control exists. Nothing is built when the clipboard
        /// holds no action elements.
        /// </summary>
        public void PasteTablesFromClipboard()
        {
            if (!CanPasteTables()) { return; }

            try
            {
                XElement root = XDocument.Parse(Clipboard.GetData("QMActions").ToString()).Element("Actions");

                ActionBase action;

                List<ActionBase> actions = new List<ActionBase>();

                // Get the actions
                foreach (XElement e in root.Elements())
                {
                    action = ActionBase.Create(e.Name.ToString());
                    action.Read(e);

                    actions.Add(action);

                    //...and fix the references they may have
                    if (action.InputCount == 2)
                    {
                        Table t = GetModule().ModelObjects.FindTableByKey(action.SecondTableName);

                        if (t != null)
                        {
                            action.SecondTable = t;
                        }
                    }
                    else if (action is DeriveTableAction)
                    {
                        DeriveTableAction dv = (DeriveTableAction)action;

                        Table t = GetModule().ModelObjects.FindTableByKey(dv.SourceTableName);

                        if (t != null)
                        {
                            dv.SourceTable = t;
                        }

                    }
                }

                // If you have actions, build the table
                if (CollectionUtil.IsListNullOrEmpty(actions)) { return; }

                Table newTable = GridMath.fqw(CurrentWorkspace(), null, null, "Sandbox", true, null);

                foreach (var pastedAction in actions)
                {
                    kd.exy(newTable, pastedAction, -1, true);
                }

                AddTableControl(newTable, false);

                ChangeApplier.cwy(newTable);
                CommandHistory.czx(new mw(newTable));

                if (GetModule().AutoRun) { AutoRunService.fcs(); }

            }
            catch (System.Exception ex)
            {
                ChangeApplier.cys(ex, null);
                AccessGuard.axv("Error pasting actions in a new table: " + ex.Message);
            }
        }

        #endregion

        #endregion

        #region " Layout "

        public bool CanCopy()
        {
            return CurrentTableControl() != null && CurrentTableControl().CanCopy;
        }

        /// <summary>
        /// Finds the separator by a template part name from Strings.apm. If the template has no
        /// such part, only the border thickness changes.
        /// </summary>
        private void SetSideBarSeparatorVisible(bool visible)
        {
            Rectangle separator = columnSplitter.Template.FindName(Strings.apm(155870753), columnSplitter) as Rectangle;
            if (separator != null)
            {
                WpfUtil.SetVisibility(visible, new UIElement[] { separator });
            }

            columnBar.BorderThickness = new Thickness(0, 0, 0, visible ? 1 : 0);
        }

        /// <summary>
        /// Same template lookup for the splitter grid. A missing part leaves the background
        /// unchanged.
        /// </summary>
        private void SetSplitterBackground(Brush brush)
        {
            Grid splitterGrid = columnSplitter.Template.FindName(Strings.apm(155870937), columnSplitter) as Grid;
            if (splitterGrid != null)
            {
                splitterGrid.Background = brush;
            }
        }

        /// <summary>
        /// Swaps the splitter background to a named brush resource on hover, and back on leave.
        /// FindResource throws if the key is missing.
        /// </summary>
        private void OnSplitterMouseEnter(object sender, MouseEventArgs e)
        {
            SetSplitterBackground((Brush)this.FindResource(Strings.apm(155868635)));
        }

        private void OnSplitterMouseLeave(object sender, MouseEventArgs e)
        {
            SetSplitterBackground((Brush)this.FindResource(Strings.apm(155886643)));
        }

        private void OnShowSideBarRequested(object sender, EventArgs e)
        {
            ShowSideBar();
        }

        private void OnHideSideBarRequested(object sender, EventArgs e)
        {
            HideSideBar();
        }

        public bool IsSideBarShown()
        {
            return columnBar.nps();
        }

        public void SetSideBarShown(bool shown)
        {
            columnBar.npt(shown);
        }

        /// <summary>
        /// Makes the pane and splitter visible and gives the splitter 2 pixels. The side bar column
        /// takes its saved width, or 360 by default, with 360 as its minimum.
        /// </summary>
        public void ShowSideBar()
        {
            WpfUtil.SetVisibility(true, new UIElement[] { actionPane, columnSplitter });
            splitterColumn.Width = new GridLength(2);

            if (savedSideBarWidth.HasValue)
            {
                sideBarColumn.Width = savedSideBarWidth.Value;
            }
            else
            {
                sideBarColumn.Width = new GridLength(360);
            }

            sideBarColumn.MinWidth = 360;
        }

        /// <summary>
        /// Saves the current width for ShowSideBar, hides the pane and splitter, and shrinks the
        /// column to a 9 pixel strip. MinWidth is lowered to 9 first, so the minimum of 360 set by
        /// ShowSideBar does not hold the new width up.
        /// </summary>
        public void HideSideBar()
        {
            savedSideBarWidth = sideBarColumn.Width;
            WpfUtil.SetVisibility(false, new UIElement[] { actionPane, columnSplitter });
            splitterColumn.Width = new GridLength(0);
            sideBarColumn.MinWidth = 9;
            sideBarColumn.Width = new GridLength(9);
        }

        public bool CanCollapseAll()
        {
            return CurrentWorkspace() != null && CurrentWorkspace().HasExpandedObjects();
        }

        public bool CanExpandAll()
        {
            return CurrentWorkspace() != null && CurrentWorkspace().HasCollapsedObjects();
        }

        /// <summary>
        /// Does nothing when no object is expanded; otherwise collapses all objects and marks the
        /// project changed. ExpandAll mirrors this.
        /// </summary>
        public void CollapseAll()
        {
            if (!CanCollapseAll()) { return; }

            CurrentWorkspace().CollapseAll();
            GetProject().IsChanged = true;
        }

        public void ExpandAll()
        {
            if (!CanExpandAll()) { return; }

            CurrentWorkspace().ExpandAll();
            GetProject().IsChanged = true;
        }

        public WorkspaceView2 GetModuleWorkspace()
        {
            return moduleWorkspace;
        }

        private void SetModuleWorkspace(WorkspaceView2 workspace)
        {
            moduleWorkspace = workspace;
        }

        public bool IsModuleMode()
        {
            return isModuleMode;
        }

        /// <summary>
        /// Entering module mode maximizes the current workspace and hides the side bar and the
        /// module tree, and turns module bar mode off; each state is remembered first. Leaving
        /// restores them and hides the bottom panel. A call with the current value returns at once,
        /// so the many SetModuleMode(false) calls elsewhere do nothing when module mode is already
        /// off.
        /// </summary>
        public void SetModuleMode(bool value)
        {
            if (isModuleMode == value) { return; }

            isModuleMode = value;

            if (isModuleMode)
            {
                ChangeApplier.cyo();
                moduleBarModeBeforeModuleMode = IsModuleBarMode();
                SetModuleBarMode(false);
                GetSheetWorkspace().beq();
                // The workspace current at entry is the one maximized, and it stays the module
                // workspace even if the selection later moves.
                SetModuleWorkspace(CurrentWorkspace());
                GetModuleWorkspace().SetMaximized(true);
                actionPane.wyl();
                sideBarShownBeforeModuleMode = IsSideBarShown();
                SetSideBarShown(false);
                moduleTreeShownBeforeModuleMode = moduleTree.krb();
                moduleTree.krc(false);
                GetController().ShowDatasetView();
                return;
            }

            // Without a stored module workspace, leaving stops here after the flag is cleared and
            // skips the restore steps.
            if (GetModuleWorkspace() == null) { return; }

            ChangeApplier.cyp();
            GetSheetWorkspace().ber();
            GetModuleWorkspace().SetMaximized(false);
            SetModuleWorkspace(null);
            HidePanel();
            actionPane.wym();

            if (sideBarShownBeforeModuleMode)
            {
                SetSideBarShown(true);
            }

            if (moduleTreeShownBeforeModuleMode)
            {
                moduleTree.krc(true);
            }

            // The module bar mode saved on entry is restored through the controller's
            // SwitchToActions rather than by calling SetModuleBarMode directly.
            GetController().ShowWorkspaceView();

            if (moduleBarModeBeforeModuleMode)
            {
                GetController().SwitchToActions();
            }
        }

        /// <summary>
        /// Returns null outside module mode. The join and union panels are bound to this control
        /// cast to a table control, which gives null for a chart.
        /// </summary>
        public WorkspaceObjectControl CurrentWorkspaceObjectControl()
        {
            return GetModuleWorkspace() != null ? GetModuleWorkspace().GetMovingControl() : null;
        }

        public void ShowJoinPanel()
        {
            joinControl.jnq(CurrentWorkspaceObjectControl() as WorkspaceTableControl);
            ShowPanel(joinControl);
        }

        public void ShowUnionPanel()
        {
            unionControl.uud(CurrentWorkspaceObjectControl() as WorkspaceTableControl);
            ShowPanel(unionControl);
        }

        public bool IsJoinPanelShown()
        {
            return bottomPanel == joinControl;
        }

        public bool IsUnionPanelShown()
        {
            return bottomPanel == unionControl;
        }

        /// <summary>
        /// Replaces any existing bottom panel. An nt panel first gets the same call that HidePanel
        /// makes, then it is removed. The new panel goes into row 1, column 0 of moduleTreeGrid,
        /// and the border around it is shown.
        /// </summary>
        private void ShowPanel(UserControl panel)
        {
            if (bottomPanel != null)
            {
                if (bottomPanel is nt)
                {
                    ((nt)bottomPanel).__n785462a4f73fbe0d8ea487c2();
                }

                moduleTreeGrid.Children.Remove(bottomPanel);
            }

            bottomPanel = panel;
            WpfUtil.AddToGrid(bottomPanel, moduleTreeGrid, 1, 0, 1, 1);
            WpfUtil.SetVisibility(true, new UIElement[] { moduleTreeBorder });
        }

        /// <summary>
        /// Refreshes the bottom panel only in module mode, and only when it is an nt panel. Many
        /// model edits above end with this call.
        /// </summary>
        public void RefreshPanel()
        {
            if (!IsModuleMode() || bottomPanel == null) { return; }

            if (bottomPanel is nt)
            {
                ((nt)bottomPanel).__n74b4a8ec7cfed70c392c6eb5();
            }
        }

        public void HidePanel()
        {
            if (bottomPanel != null)
            {
                if (bottomPanel is nt)
                {
                    ((nt)bottomPanel).__n785462a4f73fbe0d8ea487c2();
                }

                moduleTreeGrid.Children.Remove(bottomPanel);
                WpfUtil.SetVisibility(false, new UIElement[] { moduleTreeBorder });
                bottomPanel = null;
            }
        }

        /// <summary>
        /// After hiding the panel, the controller's SyncToggleStates runs.
        /// </summary>
        private void OnPanelCloseClick(object sender, RoutedEventArgs e)
        {
            HidePanel();
            GetController().SyncToggleStates();
        }

        #endregion

        #region " Reporting "

        /// <summary>
        /// False before an explorer exists; otherwise the explorer's iyn decides.
        /// </summary>
        public bool IsReportMode()
        {
            if (GetSheetWorkspace() == null) { return false; }

            return GetSheetWorkspace().iyn();
        }

        /// <summary>
        /// Turning report mode on also turns module mode and module bar mode off. The column bar
        /// panel is visible exactly when report mode is off.
        /// </summary>
        public void SetReportMode(bool value)
        {
            if (GetSheetWorkspace() != null)
            {
                GetSheetWorkspace().iyo(value);
            }

            if (value)
            {
                SetModuleMode(false);
                SetModuleBarMode(false);
            }

            WpfUtil.SetVisibility(!value, new UIElement[] { columnBarPanel });
        }

        /// <summary>
        /// Clones the page setup before the dialog. The project is marked changed only when the
        /// dialog confirms and the setup then differs from the clone; the report side bar is
        /// refreshed whenever the dialog confirms.
        /// </summary>
        public void EditPageSetup()
        {
            PageSetup previousSetup = GetProject().PageSetup.Clone();

            if (PageSetupHelper.scs(GetProject().PageSetup))
            {
                if (!previousSetup.Equals(GetProject().PageSetup))
                {
                    GetProject().IsChanged = true;
                }

                RefreshReportSideBar();
            }
        }

        public void TogglePageBorders()
        {
            GetProject().ShowPageBorders = !GetProject().ShowPageBorders;
            GetProject().IsChanged = true;
            RefreshReportSideBar();
        }

        /// <summary>
        /// Adds the object to the group of the selected report workspace and places it at position
        /// when one is given. Without a selected report workspace, or with a null object, nothing
        /// happens.
        /// </summary>
        public void AddReportObject(ReportObject reportObject, Point? position, bool select)
        {
            if (SelectedReportWorkspace() != null && reportObject != null)
            {
                Group group = SelectedReportWorkspace().zrq();

                ChangeApplier.cyj(reportObject, group);
                CommandHistory.czx(new oj(reportObject));

                if (position.HasValue)
                {
                    reportObject.Left = position.Value.X;
                    reportObject.Top = position.Value.Y;
                }

                AddReportObjectInternal(reportObject, group, select);
            }
        }

        public bool CanDeleteReportObject()
        {
            return SelectedReportObject() != null;
        }

        public void DeleteSelectedReportObject()
        {
            DeleteReportObject(SelectedReportObject());
        }

        /// <summary>
        /// Sets IsReportObjectRemoved before RemoveReportObject, which sets the same flag again.
        /// </summary>
        public void DeleteReportObject(ReportObject reportObject)
        {
            if (reportObject != null)
            {
                ChangeApplier.cyk(reportObject);
                CommandHistory.czx(new nq(reportObject));

                if (reportObject is ReportModelObject)
                {
                    ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved = true;
                }

                RemoveReportObject(reportObject);
            }
        }

        /// <summary>
        /// Non-null only in report mode while a WorkspaceHost is selected in the explorer.
        /// </summary>
        internal ReportWorkspace SelectedReportWorkspace()
        {
            if (IsReportMode() && GetSheetWorkspace().SelectedItem != null && GetSheetWorkspace().SelectedItem is WorkspaceHost)
            {
                return ((WorkspaceHost)GetSheetWorkspace().SelectedItem).dln();
            }

            return null;
        }

        internal void SetSelectedReportWorkspace(ReportWorkspace reportWorkspace)
        {
            if (IsReportMode())
            {
                SetCurrentHost(GetSheetWorkspace().iyg().SingleOrDefault(host => host.dln() == reportWorkspace));
            }
        }

        internal ReportObject SelectedReportObject()
        {
            return SelectedReportWorkspace() != null ? SelectedReportWorkspace().zru() : null;
        }

        internal void SetSelectedReportObject(ReportObject reportObject)
        {
            if (SelectedReportWorkspace() != null)
            {
                SelectedReportWorkspace().zrv(reportObject);
            }
        }

        #endregion

        #region " Settings "

        /// <summary>
        /// Reads the layout from AppContext.hde: side bar visibility and width, module tree
        /// visibility, and the column bar profile and aggregation type. When the side bar starts
        /// hidden, the saved width is dropped, so a later show uses 360.
        /// </summary>
        public void LoadLayoutSettings()
        {
            SetSideBarShown(AppContext.hde().ShowSideBar);

            if (IsSideBarShown())
            {
                sideBarColumn.Width = pw.hko(AppContext.hde().SideBarWidth);
            }
            else
            {
                savedSideBarWidth = null;
            }

            moduleTree.krc(AppContext.hde().ShowModuleBar);
            columnBarPanel.kbg(AppContext.hde().ColumnBarAutoProfile);
            columnBarPanel.kbi(AppContext.hde().ColumnBarAggregationType);
            ModuleBar().qpy();
        }

        /// <summary>
        /// In module mode, the side bar and module tree are hidden by the mode itself, so the
        /// states captured on entry are saved instead of the current ones. The side bar width is
        /// saved only while the side bar is shown.
        /// </summary>
        public void SaveLayoutSettings()
        {
            if (IsModuleMode())
            {
                AppContext.hde().ShowSideBar = sideBarShownBeforeModuleMode;
            }
            else
            {
                AppContext.hde().ShowSideBar = IsSideBarShown();
            }

            if (IsSideBarShown())
            {
                AppContext.hde().SideBarWidth = pw.hkp(sideBarColumn.Width);
            }

            if (IsModuleMode())
            {
                AppContext.hde().ShowModuleBar = moduleTreeShownBeforeModuleMode;
            }
            else
            {
                AppContext.hde().ShowModuleBar = moduleTree.krb();
            }

            AppContext.hde().ColumnBarAutoProfile = columnBarPanel.kbf();
            AppContext.hde().ColumnBarAggregationType = columnBarPanel.kbh();
            ModuleBar().qpz();
        }

        #endregion

        #region " Events "

        /// <summary>
        /// Raised by OnSelectionChangedRaised for every selection change that arrives from the
        /// explorer, a sheet workspace or a report workspace.
        /// </summary>
        public event EventHandler Opened;

        /// <summary>
        /// Raised with the FileDropArgs passed through from the sheet workspace's file drop
        /// handler.
        /// </summary>
        public event ActionEventHandler ObjectSelected;

        /// <summary>
        /// Raised after CB_workspace_OnModuleChanged docks the action pane into RootDock.
        /// </summary>
        public event EventHandler ReportChanged;

        public event EventHandler LayoutChanged;

        protected void OnSelectionChangedRaised()
        {
            Opened?.Invoke(this, EventArgs.Empty);
        }

        protected void OnObjectSelected(FileDropArgs e)
        {
            ObjectSelected?.Invoke(this, e);
        }

        protected void OnModuleBarShown()
        {
            ReportChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnLayoutChanged()
        {
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region " Module bar "

        public ModuleBarControl ModuleBar()
        {
            return moduleBar;
        }

        private void SetModuleBar(ModuleBarControl value)
        {
            moduleBar = value;
        }

        public bool IsModuleBarMode()
        {
            return isModuleBarMode;
        }

        /// <summary>
        /// Entering module bar mode puts the module bar into mainBorder, hides the column bar panel
        /// and calls qoi. Leaving moves every object control back to its model's Left and Top,
        /// refreshes the side bars and puts the explorer back into mainBorder. A call with the
        /// current value returns at once.
        /// </summary>
        public void SetModuleBarMode(bool value)
        {
            if (isModuleBarMode == value) { return; }

            isModuleBarMode = value;

            if (isModuleBarMode)
            {
                ChangeApplier.cyq(GetModule());
                mainBorder.Child = (System.Windows.UIElement)ModuleBar();
                WpfUtil.SetVisibility(false, new UIElement[] { columnBarPanel });
                ModuleBar().qoi();
                return;
            }

            ChangeApplier.cyr(GetModule());

            foreach (WorkspaceView2 workspace in GetSheetWorkspace().iyh())
            {
                foreach (WorkspaceObjectControl control in workspace.GetObjectControls())
                {
                    // Canvas positions come from the model's Left and Top, so the model decides
                    // where each control sits after module bar mode.
                    Canvas.SetLeft(control, control.ModelObject.Left);
                    Canvas.SetTop(control, control.ModelObject.Top);
                }
            }

            RefreshSideBars();
            mainBorder.Child = (System.Windows.UIElement)GetSheetWorkspace();
            WpfUtil.SetVisibility(true, new UIElement[] { columnBarPanel });
        }

        /// <summary>
        /// Redraws the module bar only while it is the shown content.
        /// </summary>
        public void RefreshModuleBar()
        {
            if (IsModuleBarMode())
            {
                ModuleBar().qoi();
            }
        }

        #endregion
    }
}
