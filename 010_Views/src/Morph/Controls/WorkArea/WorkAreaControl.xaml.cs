using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Editors;
using Microsoft.FSharp.Core;
using Morph.Actions;
using Morph.Authentication.Controls.Login;
using Morph.Charting;
using Morph.Controls.Charting;
using Morph.Controls.ColumnBar;
using Morph.Controls.ModuleBar;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Dialogs;
using Morph.Dialogs.CrossTable;
using Morph.Dialogs.Export;
using Morph.Dialogs.Report;
using Morph.Engine;
using Morph.FSContracts;
using Morph.ModuleDiagram;
using Morph.Util;
using Morph.Workflow;

namespace Morph.Controls.WorkArea
{
    /// <summary>
    /// Interaction logic for WorkAreaControl.xaml
    /// </summary>
    internal partial class WorkAreaControl : UserControl
    {
        #region Constructor and data members

        /// <summary>
        /// Builds the XAML tree, then creates the module diagram with this control as its owner and
        /// wires the report-tab events. TabControl is not assigned here, so the host must set it
        /// before any member that walks TabControl.Workspaces is called.
        /// </summary>
        public WorkAreaControl()
        {
            // Must run first: ModuleDiagram, InitializeExtensions and every handler below use
            // named elements such as bdrContainer, SideBar and colSideBar, and these are created
            // here.
            InitializeComponent();

            // ModuleDiagram is created once and kept for the lifetime of the control. The
            // DiagramMode setter only swaps it in and out of bdrContainer, so diagram state such
            // as the settings read in ReadSettings survives mode switches.
            ModuleDiagram = new ModuleDiagramControl(this);
            InitializeExtensions();
        }

        /// <summary>
        /// Backing field for TabControl. It stays null until the host assigns the property, and
        /// every assignment goes through the setter so event subscriptions move to the new host.
        /// </summary>
        WorkspaceTabHost _tabControl;

        #endregion

        #region Resize controls
        /// <summary>
        /// Serves two roles: the default width the first time the side bar expands with no saved
        /// width, and the column MinWidth while the bar is expanded.
        /// </summary>
        private const int SideBarMinWidth = 360; // pixels
        /// <summary>
        /// Width of the thin strip left visible when the side bar is collapsed. CollapseSideBar
        /// sets both Width and MinWidth of the column to this value.
        /// </summary>
        private const int SideBarExpandControlWidth = 9; // pixels

        /// <summary>
        /// Holds the side bar width captured in CollapseSideBar so ExpandSideBar can restore it.
        /// Null means no width was saved, and ExpandSideBar then falls back to SideBarMinWidth.
        /// ReadSettings resets it to null when the configuration starts with the bar collapsed.
        /// </summary>
        private GridLength? _savedSideBarWidth;

        /// <summary>
        /// Fires on every size change of this control and passes the new size straight to Resize,
        /// which recomputes the sidebar and analysis limits.
        /// </summary>
        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize(e.NewSize.Width, e.NewSize.Height);
        }

        /// <summary>
        /// Clamps the side bar column and the analysis row so the data area keeps some space.
        /// Besides SizeChanged, this is called after the module bar expands or collapses and from
        /// SetUpAnalysisLayout, so its limits follow layout changes that do not resize the control
        /// itself.
        /// </summary>
        private void Resize(double width, double height)
        {
            // Written as a negated greater-than test so that zero, negative and NaN sizes all
            // return early. NaN fails every comparison, so "width <= 0" would let NaN through.
            if (!(width > 0) || !(height > 0))
                return;

            // Limit the maxium sidebar width so that the data area isn't left with zero width.
            // 20 is pixels for borders and margins.
            var maxSideBarWidth = width - colSplitter.ActualWidth - colTabControl.MinWidth - colModuleBar.ActualWidth - 20;
            // MaxWidth stops the splitter from dragging the bar past the limit. The next check
            // also rewrites Width when the bar is already wider, so the stored Width that
            // CollapseSideBar and SaveSettings read matches the clamped size.
            colSideBar.MaxWidth = maxSideBarWidth;

            if (colSideBar.ActualWidth > maxSideBarWidth)
                colSideBar.Width = new GridLength(maxSideBarWidth);

            // Limit the maximum height of the analysis split panel so that the data area
            // isn't left with zero height.
            if (AnalysisMode && AnalysisViewLayoutMode != AnalysisViewLayoutMode.DisplayOnlyData)
            {
                // Math.Max keeps the limit at zero or above when the control is shorter than the
                // selection bar plus the workspace minimum. For example, a height of 800, a
                // selection bar of 40 and a workspace MinHeight of 150 allow an analysis row of at
                // most 610.
                var maxAnalysisHeight = Math.Max(0, height - SelectionBar.ActualHeight - rowWorkspace.MinHeight);
                // This branch only runs in analysis mode with a visible analysis panel. In the
                // DisplayOnlyData layout, SetUpAnalysisLayout already forces the row to zero
                // height.
                rowAnalysis.MaxHeight = maxAnalysisHeight;

                // Shrinks an existing taller row as well, for the same reason as the side bar: the
                // stored Height should agree with the new maximum.
                if (rowAnalysis.ActualHeight > maxAnalysisHeight)
                    rowAnalysis.Height = new GridLength(maxAnalysisHeight);
            }
        }

        /// <summary>
        /// Created once per control and shown in bdrContainer only in extensions mode.
        /// InitializeExtensions subscribes to its events, and many mutation methods call
        /// RefreshReportTabs on it so reports track model changes.
        /// </summary>
        public ReportTabs ReportTabControl { get; private set; } = new ReportTabs();

        /// <summary>
        /// Draws a one-pixel bottom line on both the splitter and the expand control so the line
        /// under them looks continuous. Passing false removes it from both. sideBar_ContentChanged
        /// calls this with the side bar's expanded state.
        /// </summary>
        public void ShowLineUnderSplitter(bool isVisible)
        {
            splitter.ShowBottomBorder(isVisible);
            ctlExpandSideBar.BorderThickness = new Thickness(0, 0, 0, isVisible ? 1 : 0);
        }

        #endregion

        #region Update selection bar

        /// <summary>
        /// Keeps exactly one of CellBar and ColumnBar visible: the cell bar when the table has an
        /// active cell, otherwise the column bar. When no table control is given it falls back to
        /// SelectedTableControl.
        /// </summary>
        public void UpdateSelectionBar(WorkspaceTableControl tblCtl = null)
        {
            // The parameter lets callers pass a table control that is not yet the selected one,
            // such as the maximized table on entry to analysis mode or a table just recalculated.
            if (tblCtl == null)
                tblCtl = SelectedTableControl;

            if (tblCtl != null)
            {
                CellBar.Update(tblCtl.ActiveCell, tblCtl.ActiveColumnFormat);
                ColumnBar.Update(tblCtl);

                WpfUtil.SetVisibility(tblCtl.ActiveCell != null, CellBar);
                WpfUtil.SetVisibility(tblCtl.ActiveCell == null, ColumnBar);
            }
            else
            {
                // With no table selected, both bars are cleared to an empty, unformatted state and
                // the column bar is left visible as the empty placeholder.
                CellBar.Update(null, ColumnFormat.Unformatted);
                ColumnBar.Update(null);

                WpfUtil.SetVisibility(false, CellBar);
                WpfUtil.SetVisibility(true, ColumnBar);
            }
        }

        #endregion

        #region Model objects

        /// <summary>
        /// Assigned by the host. Project and Module are both read through it, so they are null
        /// until it is set, and many members dereference Module without a null check.
        /// </summary>
        public WorkflowAppControl AppControl { get; set; }

        public Project Project => AppControl?.Project;

        /// <summary>
        /// The module currently selected in the project. ModuleBar.SelectModule calls throughout
        /// this class switch the view to another module before it is changed.
        /// </summary>
        public Module Module => Project?.SelectedModule;

        #endregion

        #region Tab control

        /// <summary>
        /// Replacing the host moves the selection event handlers from the old host to the new one
        /// and shows the new host unless diagram mode owns bdrContainer.
        /// </summary>
        public WorkspaceTabHost TabControl
        {
            get { return _tabControl; }
            set
            {
                // Unsubscribing first means the old host's selection events no longer reach this
                // control once it is replaced.
                if (_tabControl != null)
                    UnsubscribeTabControlEvents(_tabControl);

                _tabControl = value;

                // In diagram mode bdrContainer holds ModuleDiagram. The new host is shown later,
                // when DiagramMode is switched off and puts TabControl back.
                if (!_diagramMode)
                    bdrContainer.Child = _tabControl;

                if (_tabControl != null)
                    SubscribeTabControlEvents(_tabControl);
            }
        }

        /// <summary>
        /// Pairs with UnsubscribeTabControlEvents. The TabControl setter calls both, so direct
        /// callers must avoid subscribing the same host twice, since event += adds a duplicate
        /// handler each time.
        /// </summary>
        public void SubscribeTabControlEvents(WorkspaceTabHost tabControl)
        {
            tabControl.SelectionChanging += tabControl_SelectionChanging;
            // this is raised when the selected tab item changes
            tabControl.SelectionChanged += tabControl_SelectionChanged;
        }

        public void UnsubscribeTabControlEvents(WorkspaceTabHost tabControl)
        {
            tabControl.SelectionChanging -= tabControl_SelectionChanging;
            tabControl.SelectionChanged -= tabControl_SelectionChanged;
        }

        /// <summary>
        /// Routes a tab's workspace events (selection, renaming, file drop) into this control. Each
        /// subscription must be matched by UnsubscribeTabItemEvents on the same item, or a removed
        /// tab's workspace keeps calling these handlers.
        /// </summary>
        public void SubscribeTabItemEvents(WorkspaceTabItem tabItem)
        {
            var ws = tabItem.Workspace;
            ws.SelectionChanging += workspace_SelectionChanging;
            ws.SelectionChanged += workspace_SelectionChanged;
            ws.ObjectRenaming += workspace_ObjectRenaming;
            ws.FileDrop += workspace_FileDrop;
        }

        public void UnsubscribeTabItemEvents(WorkspaceTabItem tabItem)
        {
            var ws = tabItem.Workspace;
            ws.SelectionChanging -= workspace_SelectionChanging;
            ws.SelectionChanged -= workspace_SelectionChanged;
            ws.ObjectRenaming -= workspace_ObjectRenaming;
            ws.FileDrop -= workspace_FileDrop;
        }

        /// <summary>
        /// Tab changes go through the same gatekeeper as object selection, so the side bar can veto
        /// leaving a tab with pending edits.
        /// </summary>
        void tabControl_SelectionChanging(object sender, CancelObjectEventArgs e)
        {
            HandleSelectionChanging(e);
        }

        /// <summary>
        /// Handles both real tab switches and item additions or removals. The tool window and
        /// selection bar updates at the end run even when no tab is left selected.
        /// </summary>
        void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Note: this event is also raised when items are added or removed, so selected item may be null
            if (TabControl.SelectedTabItem != null)
            {
                // Initially render all charts when first selected
                if (!SelectedWorkspace.IsInitiallyShown)
                {
                    // Charts are rendered once on the first visit to a workspace. The flag set
                    // next prevents another full chart refresh on later visits to the same tab.
                    SelectedWorkspace.WorkspaceChartControls.ForEach(d => d.Refresh());
                    SelectedWorkspace.IsInitiallyShown = true;
                }

                OnSelectionChanged();
            }

            // Runs whether or not a tab is selected, so settings panels and the selection bar are
            // reset when the last tab goes away.
            AppControl.ToolWindowManager.UpdateSettingsControls();
            UpdateSelectionBar();
        }

        void workspace_SelectionChanging(object sender, CancelObjectEventArgs e)
        {
            HandleSelectionChanging(e);
        }

        /// <summary>
        /// The selection bar and analysis view are refreshed before SelectionChanged is raised, so
        /// outside listeners see the updated bars.
        /// </summary>
        void workspace_SelectionChanged(object sender, EventArgs e)
        {
            UpdateSelectionBar();
            UpdateAnalysisView();
            OnSelectionChanged();
        }

        void workspace_ObjectRenaming(object sender, ObjectRenamingEventArgs e)
        {
            // HandleModelObjectRenaming returns false for a null object or a failed rename, and
            // that cancels the edit. A blank name returns true, so the edit is not cancelled, but
            // no rename or undo event happens.
            e.Cancel = !HandleModelObjectRenaming(e.Object as ModelObject, e.NewName);
        }

        private void workspace_FileDrop(object sender, FileDropEventArgs e)
        {
            // Raises this control's own FileDrop event, so listeners can subscribe once here
            // instead of on every workspace.
            OnFileDrop(e);
        }

        #endregion

        #region Sidebar

        void sideBar_ContentChanged(object sender, EventArgs e)
        {
            // The line under the splitter is shown only while the side bar is expanded, so it
            // disappears along with the bar.
            ShowLineUnderSplitter(SideBar.IsExpanded);
        }

        void sideBar_StatusChanged(object sender, EventArgs e)
        {
            AppControl.ShowStatus(false);
        }

        /// <summary>
        /// Moves the side bar into pnlContent in place of gridContent, so it fills the main content
        /// area. It is removed from gridSideBar first because a WPF element can have only one
        /// parent at a time.
        /// </summary>
        void sideBar_ExtenderShown(object sender, EventArgs e)
        {
            gridSideBar.Children.Remove(SideBar);
            pnlContent.Children.Remove(gridContent);

            pnlContent.Children.Add(SideBar);

            OnSideBarExtenderShown();
        }

        /// <summary>
        /// Reverses sideBar_ExtenderShown: gridContent goes back into pnlContent and the side bar
        /// returns to its grid, in the same remove-before-add order.
        /// </summary>
        void sideBar_ExtenderHidden(object sender, EventArgs e)
        {
            pnlContent.Children.Remove(SideBar);
            pnlContent.Children.Add(gridContent);

            WpfUtil.AddToGrid(SideBar, gridSideBar);

            OnSideBarExtenderHidden();
        }

        #endregion

        #region Util bar

        /// <summary>
        /// The module bar column changes width on expand or collapse without this control's size
        /// changing, so SizeChanged does not fire and Resize is called by hand.
        /// </summary>
        void moduleBar_Expanded(object sender, EventArgs e)
        {
            // The control may not have been resized yet, if we don't call UpdateLayout()
            this.UpdateLayout();
            Resize(this.ActualWidth, this.ActualHeight);
        }

        void moduleBar_Collapsed(object sender, EventArgs e)
        {
            // Same as moduleBar_Expanded: force layout first so colModuleBar.ActualWidth reflects
            // the collapsed width before the side bar limit is recomputed.
            this.UpdateLayout();
            Resize(this.ActualWidth, this.ActualHeight);
        }

        #endregion

        #region Actions

        /// <summary>
        /// Adding an action needs a selected workspace with a group, a maximized table view when in
        /// analysis mode, and neither the extensions nor the diagram view.
        /// </summary>
        public bool CanAddAction
        {
            get
            {
                if (SelectedWorkspace == null || SelectedWorkspace.Group == null)
                    return false;

                // If in analysis mode, but not looking at a data view, don't allow a new action to be added
                if (AnalysisMode && !(MaximizedObjectControl is WorkspaceTableControl))
                    return false;

                if (ExtensionsMode || DiagramMode)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Opens the action picker in the side bar for the current table and expands the bar. It
        /// does nothing when CanAddAction is false.
        /// </summary>
        public void AddAction(bool flashIfAlreadyShown = true, string categoryName = "", string tag = "")
        {
            if (!CanAddAction)
                return;

            // Hides the start screen if it is up, so the side bar picker is visible.
            if (AppControl.IsStartScreenShown)
                AppControl.HideStartScreen(true);

            // Clearing IsActiveActionSelected is wrapped in UpdateExpandedSizes(true) and then
            // (false). Both calls must stay in this order around the assignment.
            SideBar.UpdateExpandedSizes(true);
            IsActiveActionSelected = false;
            SideBar.UpdateExpandedSizes(false);

            // categoryName and tag are passed through to the side bar unchanged. Their empty
            // defaults show the picker without a preset category.
            SideBar.ShowActions(flashIfAlreadyShown, categoryName, tag);

            // Setting this raises the expand control's Expanded event, which runs ExpandSideBar to
            // restore the saved width and raise SideBarExpanded.
            IsSideBarExpanded = true;
        }

        /// <summary>
        /// Walks every action button of every table control in every workspace and removes both the
        /// invalid-action and progress animations. Many mutation methods call this after changing
        /// actions.
        /// </summary>
        public void UpdateActionOverlays()
        {
            foreach (WorkspaceControl ws in TabControl.Workspaces)
            {
                foreach (WorkspaceTableControl tblCtl in ws.WorkspaceTableControls)
                {
                    foreach (ActionButton butt in tblCtl.ActionButtons)
                    {
                        // Remove any old animations
                        ObjectFactory.RemoveInvalidActionButtonAnimation(butt);
                        ObjectFactory.RemoveActionProgressAnimation(butt);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes whatever shows the result of one action after it was calculated. Chart actions
        /// refresh their chart, cross-table actions their cross table, and other actions refresh
        /// the table's button, grid, tool tips and side bar. Report tabs and the analysis view are
        /// then updated for every kind of action.
        /// </summary>
        public void UpdateActionAfterCalculation(ActionBase action, bool checkPropertyChanges, bool refreshActionContainer)
        {
            var chartAction = action as ChartAction;
            if (chartAction != null)
            {
                // FindObjectControlByModelObject returns null when no workspace shows the chart,
                // and the null-conditional skips the refresh in that case.
                FindObjectControlByModelObject(chartAction.Chart)?.Refresh();

                // Closes the side bar's chart action panel only when it is showing this very
                // chart, so it reopens with the recalculated state.
                if (SideBar.IsShowingChartActions
                    && SideBar.ChartActionContainer.ModelChart == chartAction.Chart)
                    SideBar.HideSelectedControl();
            }
            else
            {
                var crossTableAction = action as CrossTableAction;
                if (crossTableAction != null)
                {
                    FindObjectControlByModelObject(crossTableAction.CrossTable)?.Refresh();

                    if (SideBar.IsShowingCrossTableActions
                        && SideBar.CrossTableActionContainer.CrossTable == crossTableAction.CrossTable)
                        SideBar.HideSelectedControl();
                }
                else
                {
                    // A null table control means the action's table is not on any workspace tab,
                    // and the button and diagram tool-tip updates are skipped.
                    var tblCtl = FindTableControlByTable(action.Table);
                    if (tblCtl != null)
                    {
                        var butt = tblCtl.FindActionButton(action);
                        if (butt != null)
                        {
                            // The calculation finished, so the button loses its invalid animation
                            // whatever the outcome.
                            ObjectFactory.RemoveInvalidActionButtonAnimation(butt);

                            // Actions still not calculated (for example, after an error) get a
                            // background overlay image chosen by ActionImageHelper for the action.
                            if (ActionImageHelper.IsNotCalculated(action))
                                butt.Image = ActionImageHelper.GetBackgroundOverlay(action);

                            // The grid shows the active action's output, so the table and, for the
                            // selected table, the settings, stats and selection bar are refreshed.
                            if (action == tblCtl.ActiveAction)
                            {
                                tblCtl.Refresh();

                                // If the active action was changed, then refresh the side bar and columnBar
                                if (tblCtl == SelectedTableControl)
                                {
                                    AppControl.ToolWindowManager.UpdateSettingsControls();
                                    AppControl.ToolWindowManager.UpdateStatsControl();
                                    UpdateSelectionBar(tblCtl);
                                }
                            }
                            else
                            {
                                // Refresh the table if the selected action output was changed by another
                                // action's side effects
                                if (tblCtl.ActiveAction.CausesSideEffects && ActionModelService.IsTransformationOrExchangeAction(action, tblCtl.ActiveAction))
                                {
                                    tblCtl.Refresh();

                                    if (tblCtl == SelectedTableControl)
                                    {
                                        AppControl.ToolWindowManager.UpdateStatsControl();
                                        UpdateSelectionBar(tblCtl);
                                    }
                                }
                            }

                            // Update tool tip
                            var tip = ActionButton.ToolTip;
                            if (tip != null && tip.IsOpen && tip.Action == action)
                                tip.Refresh();
                        }

                        // In diagram mode the table's tool tip is refreshed only after its last
                        // action is calculated, because the diagram describes a table by its final
                        // output.
                        if (DiagramMode)
                        {
                            if (action == action.Table.LastAction)
                            {
                                var moc = ModuleDiagram.FindObjectControl(action.Table);
                                if ((moc != null) && (ModelObjectControl.ModelObjectToolTip != null)
                                    && ModelObjectControl.ModelObjectToolTip.IsOpen
                                    && ModelObjectControl.ModelObjectToolTip.ModelObject == action.Table)
                                    ModelObjectControl.ModelObjectToolTip.Refresh();
                            }
                        }
                        else if (ConnectorTarget.ModelObjectToolTip != null
                            && ConnectorTarget.ModelObjectToolTip.IsOpen
                            && ConnectorTarget.ModelObjectToolTip.ModelObject == action.Table)
                            ConnectorTarget.ModelObjectToolTip.Refresh();
                    }

                    // refreshActionContainer lets callers skip side-bar refreshes.
                    // checkPropertyChanges is passed through to the container's Refresh.
                    if (SideBar.IsShowingActions && refreshActionContainer)
                    {
                        var sideBarActionCtl = SideBar.ActionContainer;
                        if (sideBarActionCtl.Action == action)
                            sideBarActionCtl.Refresh(checkPropertyChanges);

                        // Same side-effect rule as for the grid: an open action editor is
                        // refreshed when this action altered its output through
                        // IsTransformationOrExchangeAction.
                        if (SideBar.ActionContainer.Action.CausesSideEffects && ActionModelService.IsTransformationOrExchangeAction(action, SideBar.ActionContainer.Action))
                            SideBar.ActionContainer.Refresh(checkPropertyChanges);
                    }
                }

            }

            // The report table for a table is refreshed only once the table's last action is
            // calculated, since reports use that final output.
            if (ExtensionsMode && action == action.Parent.LastAction)
                ReportTabControl.RefreshReportTable(action.Parent);

            // The analysis panel is refreshed only when it shows the active action.
            // UpdateAnalysisView does nothing outside analysis mode.
            if (ActiveAction == action)
                UpdateAnalysisView();
        }

        #endregion

        #region Updates

        /// <summary>
        /// Connectors are not drawn in analysis mode, where one maximized object fills the
        /// workspace. Leaving analysis mode redraws them through the callers of this method.
        /// </summary>
        public void CreateConnectors()
        {
            if (AnalysisMode)
                return;

            foreach (WorkspaceControl ws in TabControl.Workspaces)
                ws.CreateConnectors();
        }

        /// <summary>
        /// Refreshes every object control in every workspace, including tabs not currently shown.
        /// </summary>
        public void RefreshObjectControls()
        {
            foreach (WorkspaceControl ws in TabControl.Workspaces)
                foreach (WorkspaceObjectControl ctl in ws.WorkspaceObjectControls)
                    ctl.Refresh();
        }

        public void RefreshExtensions()
        {
            if(ExtensionsMode)
                ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Only controls that use one of the given metadata columns are touched. The set holds each
        /// control once even when it uses several of the columns.
        /// </summary>
        public void UpdateObjectControlsThatUseMetaColumns(IEnumerable<MetaColumn> metaColumns)
        {
            var cIds = new HashSet<WorkspaceObjectControl>();
            foreach (WorkspaceControl ws in TabControl.Workspaces)
                foreach (WorkspaceObjectControl ctl in ws.WorkspaceObjectControls)
                    foreach (MetaColumn mCol in metaColumns)
                        if (ctl.UsesMetaColumn(mCol) && !cIds.Contains(ctl))
                            cIds.Add(ctl);

            foreach (WorkspaceObjectControl ctl in cIds)
            {
                var tCtl = ctl as WorkspaceTableControl;
                // A table control updates only the affected grid columns. Charts and cross tables
                // get a full refresh.
                if (tCtl != null)
                    tCtl.DataGrid.UpdateColumnsThatUseMetaColumns();
                else
                    ctl.Refresh();
            }

            // The analysis panel's data view is refreshed only if two-dimensional;
            // RefreshIfTwoDimensional decides that from the same columns.
            if (AnalysisMode)
                AnalysisPanel.DataView.RefreshIfTwoDimensional(metaColumns);
        }

        /// <summary>
        /// A format change affects every control that displays those columns and also the chart
        /// settings tool window, which refreshes only when its data changed.
        /// </summary>
        public void HandleColumnFormatChanged(IEnumerable<MetaColumn> metaColumns)
        {
            UpdateObjectControlsThatUseMetaColumns(metaColumns);
            AppControl.ToolWindowManager.ChartSettingsControl?.RefreshIfDataChanged();
        }

        /// <summary>
        /// Keeps the column width in step between the workspace grids and the tool windows that
        /// show the same column.
        /// </summary>
        public void HandleTableColumnResized(MetaColumn metaColumn)
        {
            TabControl.UpdateColumnWidth(metaColumn);
            AppControl.ToolWindowManager.SetColumnWidth(metaColumn);
        }

        /// <summary>
        /// Each workspace decides which of its controls hold invalid data. This method only fans
        /// the call out to every workspace.
        /// </summary>
        public void RefreshModelObjectControlsWithInvalidData()
        {
            foreach (WorkspaceControl ws in TabControl.Workspaces)
                ws.RefreshModelObjectControlsWithInvalidData();
        }

        /// <summary>
        /// Invalidates a particular action, refreshes the workspace objects, and
        /// resets the action action backgrounds. Does NOT update the side bar.
        /// Note: used by actions that manipulate the action variables.
        /// </summary>
        public void InvalidateAction(ActionBase action, bool clearSandboxes = false)
        {
            // A null action is ignored, so callers may pass ActiveAction without checking it
            // first.
            if (action == null)
                return;

            // clearSandboxes picks the invalidation variant that includes input, which
            // InvalidateActionAndAutoRun always requests.
            if (clearSandboxes)
                ModelServices.InvalidateDependentActionsIncludingInput(action.Module, action);
            else
                ModelServices.InvalidateDependentActions(action.Module, action);

            // After invalidation, the controls, button overlays, uncalculated and error status,
            // analysis view and (in extensions mode) report tabs are all redrawn.
            RefreshObjectControls();
            UpdateActionOverlays();
            AppControl.ShowUncalculatedActionStatus(true);
            AppControl.ShowErrorsAndWarningsStatus(true);
            UpdateAnalysisView();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();

        }

        /// <summary>
        /// Invalidates with sandbox inputs included and then, only with AutoRun on, recalculates up
        /// to the active action, which may differ from the action passed in.
        /// </summary>
        public void InvalidateActionAndAutoRun(ActionBase action)
        {
            InvalidateAction(action, true);

            if (Module.AutoRun)
                ModelRunner.RunUpToActiveAction();
        }

        #endregion

        #region Editing names

        /// <summary>
        /// Cancels a pending title edit on both the workspace tabs and the report tabs, since
        /// either may have an edit open.
        /// </summary>
        public void CancelEditingTabName()
        {
            TabControl.CancelEditingTitle();
            ReportTabControl.CancelEditingTitle();
        }

        public void CancelEditingTitle()
        {
            SelectedWorkspace?.CancelEditingTitle();
        }

        /// <summary>
        /// Returns true when no workspace is selected, so callers treat "nothing to accept" as
        /// success. Otherwise the workspace's result is returned.
        /// </summary>
        public bool AcceptEditingTitle()
        {
            return (SelectedWorkspace == null) || SelectedWorkspace.AcceptEditingTitle();
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Delegates to the selected workspace, which is expected to exist when a connector is
        /// clicked.
        /// </summary>
        public void Navigate(ConnectorTarget connector)
        {
            SelectedWorkspace.Navigate(connector);
        }

        /// <summary>
        /// Shows the active action's button if it is visible. Otherwise the whole table control is
        /// brought into view, for example when the button is hidden.
        /// </summary>
        void ScrollToActiveAction()
        {
            if (SelectedTableControl != null && SelectedTableControl.ActiveActionButton != null)
            {
                if (SelectedTableControl.ActiveActionButton.IsVisible)
                    SelectedTableControl.ActiveActionButton.BringIntoView();
                else
                    SelectedTableControl.BringIntoView();
            }
        }

        /// <summary>
        /// Makes an action visible and active. It leaves diagram and extensions views, switches
        /// module, and leaves analysis mode when the action belongs to a different object. It then
        /// selects the table and action, or the chart or cross table. Returns false when the action
        /// is not in this project, the side bar refuses the change, or an exception is caught.
        /// </summary>
        public bool NavigateToAction(ActionBase action)
        {
            if (action == null)
                return false;

            try
            {
                // If action being navigated to doesn't belong to current model
                // don't search for the related TableControl because it won't exist!
                if (!MorphUtil.ActionBelongsToModel(action, Project))
                {
                    // Example: an action whose LongDisplayName is "Filter on Sales" produces
                    // "Can't find the selected action Filter on Sales." The period is added only
                    // if the text does not already end with one.
                    MessageDialogs.Show(StringUtil.AppendIfNotEndsWith("Can't find the selected action " + action.LongDisplayName, ".", false), this);
                    return false;
                }

                // Diagram mode is left before the module switch, so the selection below happens in
                // the tab view.
                if (DiagramMode)
                    AppControl.SwitchFromDiagramMode();

                // Select correct module
                ModuleBar.SelectModule(action.Module);

                if (ExtensionsMode)
                    AppControl.SwitchFromExtensionsMode();

                // Need to switch out of analysis mode if action's table not selected
                if (AnalysisMode)
                {
                    var chartAction = action as ChartAction;
                    var crossTableAction = action as CrossTableAction;
                    if (chartAction != null && !ReferenceEquals(SelectedObject, chartAction.Chart))
                        AnalysisMode = false;
                    else if (crossTableAction != null && !ReferenceEquals(SelectedObject, crossTableAction.CrossTable))
                        AnalysisMode = false;
                    else if (chartAction == null && crossTableAction == null && !ReferenceEquals(SelectedObject, action.Table))
                        AnalysisMode = false;
                }

                // Already on the active action with it selected: only scroll and reopen it in the
                // side bar, without changing the selection.
                if (ReferenceEquals(ActiveAction, action) && IsActiveActionSelected)
                {
                    ScrollToActiveAction();
                    SideBar.ShowActiveAction();
                    return true;
                }

                // For chart and cross-table actions, being on the owning object is enough. They
                // have no per-action selection in a table, so nothing else is done.
                var chartAction1 = action as ChartAction;
                if (chartAction1 != null && ReferenceEquals(SelectedObject, chartAction1.Chart))
                    return true;

                var crosstabAction = action as CrossTableAction;
                if (crosstabAction != null && ReferenceEquals(SelectedObject, crosstabAction.CrossTable))
                    return true;

                // Only an explicit false from the side bar stops navigation. A null result lets it
                // proceed.
                if (SideBar.SafeCanChange(true) == false)
                    return false;

                var chartAction2 = action as ChartAction;
                if (chartAction2 != null)
                {
                    // FindObjectControlByModelObject returns null when no workspace shows the
                    // chart, and BringIntoView then throws. The catch turns that into a handled
                    // exception and a false return.
                    SelectedObjectControl = FindObjectControlByModelObject(chartAction2.Chart);
                    SelectedObjectControl.BringIntoView();
                }
                else
                {
                    var crosstabAction1 = action as CrossTableAction;
                    if (crosstabAction1 != null)
                    {
                        SelectedObjectControl = FindObjectControlByModelObject(crosstabAction1.CrossTable);
                        SelectedObjectControl.BringIntoView();
                    }
                    else
                    {
                        // Selecting the table control first makes SetActiveAction act on the right
                        // table. Scrolling after it brings the newly active button into view.
                        SelectedObjectControl = FindTableControlByTable(action.Table);
                        SetActiveAction(action, true);
                        ScrollToActiveAction();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "can't navigate to the selected action");
                return false;
            }
        }

        /// <summary>
        /// Returns true without changes when the object is already selected. Otherwise the side bar
        /// is asked (an explicit false stops it) before the object's control is selected. Unlike
        /// NavigateToAction, it does not leave diagram or analysis mode.
        /// </summary>
        public bool NavigateToModelObject(ModelObject modelObject)
        {
            if (ExtensionsMode)
                AppControl.SwitchFromExtensionsMode();

            if (ReferenceEquals(SelectedObject, modelObject))
                return true;

            if (SideBar.SafeCanChange(true) == false)
                return false;

            SelectedObjectControl = FindObjectControlByModelObject(modelObject);
            return true;
        }

        #endregion

        #region Run actions

        public bool CanRun
        {
            // Run is offered only while the current module has at least one action that is not
            // calculated.
            get { return Module != null && !Module.AllActionsCalculated; }
        }

        public bool CanRunAction
        {
            // A disabled active action cannot be run, matching the early return in RunUpToAction.
            get { return ActiveAction != null && !ActiveAction.IsDisabled; }
        }

        public void RunUpToActiveAction()
        {
            RunUpToAction(ActiveAction);
        }

        /// <summary>
        /// Calculates the model up to the given action. A null or disabled action is ignored.
        /// </summary>
        public void RunUpToAction(ActionBase action)
        {
            if (action == null || action.IsDisabled)
                return;

            Loggers.Ui.Debug("Run Up To Action requested. Active action: {0}; Module: {1}", action.DisplayNameAndLocation, action.Module.DisplayName);

            // An already valid output is invalidated first, so CalculateUpToAction recalculates
            // the action and what depends on it instead of finding it up to date.
            if (action.IsOutputValid)
                InvalidateAction(action);

            ModelRunner.CalculateUpToAction(action);
        }

        #endregion

        #region Find/Fit stuff

        public bool CanFindActions
        {
            // Find is offered only when the module has actions, the action list is not already
            // open in the side bar, and the tab view is showing.
            get { return Module != null && CollectionChecks.HasItems(Module.Actions) && !SideBar.IsShowingActionList && !ExtensionsMode && !DiagramMode; }
        }

        public bool CanFitColumns
        {
            get { return SelectedTableControl != null && SelectedTableControl.CanFitColumns; }
        }

        #endregion

        #region Selection

        /// <summary>
        /// Searches workspaces in tab order and returns the first control whose ModelObject is the
        /// same instance. SingleOrDefault throws InvalidOperationException if one workspace holds
        /// two controls for the same object.
        /// </summary>
        public WorkspaceObjectControl FindObjectControlByModelObject(ModelObject obj)
        {
            // The local copy is the variable captured by the lambda inside the loop.
            ModelObject obj1 = obj;
            WorkspaceObjectControl objCtl = null;
            foreach (WorkspaceControl ws in TabControl.Workspaces)
            {
                objCtl = ws.WorkspaceObjectControls.SingleOrDefault(d => ReferenceEquals(d.ModelObject, obj1));
                if (objCtl != null)
                    break;
            }
            return objCtl;
        }

        /// <summary>
        /// Returns null both when no control shows the table and when the control found is not a
        /// table control.
        /// </summary>
        public WorkspaceTableControl FindTableControlByTable(Table table)
        {
            return FindObjectControlByModelObject(table) as WorkspaceTableControl;
        }

        /// <summary>
        /// Returns the first workspace in tab order that has any control for the object, or null if
        /// none has one.
        /// </summary>
        public WorkspaceControl FindWorkspaceByObject(ModelObject obj)
        {
            WorkspaceControl ws = null;
            foreach (WorkspaceControl workspace in TabControl.Workspaces)
                if (workspace.WorkspaceObjectControls.Any(d => ReferenceEquals(d.ModelObject, obj)))
                {
                    ws = workspace;
                    break;
                }
            return ws;
        }

        public WorkspaceControl FindWorkspaceByGroup(Group group)
        {
            Group group1 = group;
            // Throws InvalidOperationException if two workspaces share the same group instance,
            // and returns null if none has it.
            WorkspaceControl ws = TabControl.Workspaces.SingleOrDefault(d => ReferenceEquals(d.Group, group1));
            return ws;
        }

        /// <summary>
        /// Collects chart controls from every workspace whose chart uses this table as its source.
        /// Returns an empty list, not null, when none do.
        /// </summary>
        public List<ChartControl> FindChartControlsBySourceTable(Table table)
        {
            Table table1 = table;
            var chartCtls = new List<ChartControl>();

            foreach (WorkspaceControl ws in TabControl.Workspaces)
            {
                var chartCtls1 =
                    from d in ws.WorkspaceChartControls
                    where d.Chart.SourceTable == table1
                    select d;
                if (chartCtls1.Any())
                    chartCtls.AddRange(chartCtls1);
            }
            return chartCtls;
        }

        public WorkspaceTabItem SelectedTabItem
        {
            get { return TabControl.SelectedTabItem; }
            set { TabControl.SelectedTabItem = value; }
        }

        /// <summary>
        /// Null-safe: returns null while TabControl is unset or no tab is selected. The setter
        /// selects the tab that holds the given workspace. A null or unknown workspace matches no
        /// tab, and SelectedTabItem becomes null.
        /// </summary>
        public WorkspaceControl SelectedWorkspace
        {
            get { return (TabControl == null || TabControl.SelectedTabItem == null) ? null : TabControl.SelectedTabItem.Workspace; }
            set
            {
                WorkspaceControl ws = value;
                SelectedTabItem = TabControl.TabItems.SingleOrDefault(d => ReferenceEquals(d.Workspace, ws));
            }
        }

        /// <summary>
        /// The setter finds the control for the object across all workspaces. If none is found it
        /// passes null, which clears the selection in the current workspace.
        /// </summary>
        public ModelObject SelectedObject
        {
            get { return SelectedObjectControl?.ModelObject; }
            set
            {
                if (value != null)
                    SelectedObjectControl = FindObjectControlByModelObject(value);
                else
                    SelectedObjectControl = null;
            }
        }

        /// <summary>
        /// The selection lives in each workspace. Setting a control first switches to the tab that
        /// owns it, so setting a control on another tab also changes the visible tab.
        /// </summary>
        public WorkspaceObjectControl SelectedObjectControl
        {
            get { return SelectedWorkspace?.SelectedObjectControl; }
            set
            {
                // A null value does not change the tab. It only clears the selection in the
                // workspace already shown.
                if (value != null)
                    SelectedWorkspace = value.Workspace;

                if (SelectedWorkspace != null)
                    SelectedWorkspace.SelectedObjectControl = value;
            }
        }

        public Cell ActiveCell
        {
            get { return SelectedTableControl?.ActiveCell; }
        }

        public string ActiveColumnName
        {
            get
            {
                // Returns an empty string rather than null when no table is selected, so callers
                // can use the result as a name without checking it.
                if (SelectedTableControl == null)
                    return string.Empty;

                return SelectedTableControl.ActiveColumnName;
            }
        }

        public ColumnFormat ActiveColumnFormat
        {
            get
            {
                // ColumnFormat.Unformatted is the fallback when no table is selected, the same
                // value UpdateSelectionBar passes to the cell bar.
                if (SelectedTableControl == null)
                    return ColumnFormat.Unformatted;

                return SelectedTableControl.ActiveColumnFormat;
            }
        }

        /// <summary>
        /// SelectedTable, SelectedTableControl, SelectedChartControl and SelectedCrossTableControl
        /// are typed views of the one selection. At most one of the three control views is non-null
        /// at a time.
        /// </summary>
        public Table SelectedTable
        {
            get { return SelectedObject as Table; }
        }

        public WorkspaceTableControl SelectedTableControl
        {
            get { return SelectedObjectControl as WorkspaceTableControl; }
        }

        public ChartControl SelectedChartControl
        {
            get { return SelectedObjectControl as ChartControl; }
        }

        public CrossTableControl SelectedCrossTableControl
        {
            get { return SelectedObjectControl as CrossTableControl; }
        }

        /// <summary>
        /// Group selection is held by the tab host. Setting it switches tabs there, which raises
        /// the host's selection events handled above.
        /// </summary>
        public Group SelectedGroup
        {
            get { return TabControl.SelectedGroup; }
            set { TabControl.SelectedGroup = value; }
        }


        #endregion

        #region Navigation working with_Selection

        /// <summary>
        /// In diagram mode, group and object navigation, and renaming, act on the diagram instead
        /// of the tabs. Each method below returns right after delegating.
        /// </summary>
        public void SelectNextGroup()
        {
            if (DiagramMode)
            {
                ModuleDiagram.SelectNextGroup();
                return;
            }

            // Cyclic: moving past the last tab goes back to the first. SelectPreviousGroup wraps
            // the other way.
            TabControl.SelectNextTabCyclic();
        }

        public void SelectPreviousGroup()
        {
            if (DiagramMode)
            {
                ModuleDiagram.SelectPreviousGroup();
                return;
            }

            TabControl.SelectPreviousTabCyclic();
        }

        public void SelectNextObjectControl()
        {
            if (DiagramMode)
            {
                ModuleDiagram.SelectNextObject();
                return;
            }

            // With no selected workspace this does nothing instead of throwing.
            SelectedWorkspace?.SelectNextObjectControl();
        }

        public void StartRenamingObject()
        {
            if (DiagramMode)
            {
                ModuleDiagram.RenameSelectedObject();
                return;
            }

            // Starts an inline title edit on the selected object, and does nothing when nothing is
            // selected.
            SelectedObjectControl?.StartEditingTitle();
        }

        #endregion

        #region Selection giving knowing_Actions

        /// <summary>
        /// Only table controls have an active action, so this is null whenever a chart, cross table
        /// or nothing is selected.
        /// </summary>
        public ActionBase ActiveAction
        {
            get
            {
                return SelectedTableControl?.ActiveAction;
            }
        }

        /// <summary>
        /// Makes the action active on its table, first selecting that table's control if another
        /// object or table is selected. The action must not be null, since its Table is read before
        /// any check.
        /// </summary>
        public void SetActiveAction(ActionBase action, bool? isSelected)
        {
            if (SelectedTableControl == null || ! ReferenceEquals(SelectedTableControl.Table, action.Table))
                SelectedObjectControl = FindTableControlByTable(action.Table);

            // The null-conditional covers the case where the action's table has no control in any
            // workspace. The lookup above then yields null and the call is skipped.
            SelectedTableControl?.SetActiveAction(action, isSelected);
        }

        /// <summary>
        /// Whether the active action's button is selected, as opposed to merely being the action
        /// whose output is shown. Reads false and ignores writes when no table is selected.
        /// </summary>
        public bool IsActiveActionSelected
        {
            get
            {
                if (SelectedTableControl == null)
                    return false;

                return SelectedTableControl.IsActiveActionSelected;
            }
            set
            {
                if (SelectedTableControl != null)
                    SelectedTableControl.IsActiveActionSelected = value;
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when no table is selected.
        /// CollectionUtil.IsListNullOrEmpty in CanCopySelectedActions handles both.
        /// </summary>
        public List<ActionBase> SelectedActions
        {
            get
            {
                if (SelectedTableControl == null)
                    return null;

                return SelectedTableControl.SelectedActions;
            }
        }

        public bool HasSelectedActions
        {
            get
            {
                if (SelectedTableControl == null)
                    return false;

                return SelectedTableControl.HasSelectedActions;
            }
        }

        public bool HasMultipleSelectedActions
        {
            get
            {
                // Example: two selected actions give true; one selected action or none gives
                // false.
                return SelectedTableControl != null && (SelectedTableControl.HasSelectedActions && SelectedTableControl.SelectedActions.Count > 1);
            }
        }

        /// <summary>
        /// Gatekeeper for every selection change from tabs, workspaces and report tabs. It asks the
        /// side bar whether it can change, passing whether the selection stays the same, and then
        /// applies the selection itself according to the runtime type of e.Object.
        /// </summary>
        public void HandleSelectionChanging(CancelObjectEventArgs e)
        {
            ModelChangeLogger.LogSelectionChanging(e.Object);

            // Tells the side bar whether the selection is actually staying the same
            bool isSameSelection;
            // These cases count as keeping the same selection: reselecting the current tab,
            // clicking the already selected cross table, or any grid cell tuple. A cell tuple is
            // treated as "same" even when it points at another table, so the side bar does not
            // treat a cell click as leaving its object.
            if ((e.Object is WorkspaceTabItem && ReferenceEquals(SelectedTabItem, e.Object))
                || (e.Object is CrossTableControl && ReferenceEquals(SelectedObjectControl, e.Object))
                || e.Object is Tuple<WorkspaceTableControl, int, int>)
            {
                isSameSelection = true;
            }
            else if (e.Object == null)
            {
                // A null object means clearing the selection. The side bar decides whether its
                // open panel can survive having nothing selected.
                isSameSelection = SideBar.StaysOpenWithoutSelection;
            }
            else
            {
                isSameSelection = false;
            }

            // The side bar may ask the user or refuse. A non-null result, true or false, sets
            // Cancel on the event. An explicit false stops here, while true and null both go on to
            // apply the selection below.
            var canChange = SideBar.SafeCanChange(isSameSelection);
            e.Cancel = canChange.HasValue;
            if (canChange == false) return;

            var action = e.Object as ActionBase;
            if (action != null)
            {
                // An action selects its table, if needed, and makes the action active with its
                // button selected.
                SetActiveAction(action, true);
                return;
            }

            var tblCtl = e.Object as WorkspaceTableControl;
            if (tblCtl != null)
            {
                // Clicking a table itself, rather than one of its actions, selects the table and
                // clears the action button selection.
                SelectedObjectControl = tblCtl;
                IsActiveActionSelected = false;
                return;
            }

            var chart = e.Object as ChartControl;
            if (chart != null)
            {
                SelectedObjectControl = chart;
                return;
            }

            var crosstab = e.Object as CrossTableControl;
            if (crosstab != null)
            {
                SelectedObjectControl = crosstab;
                return;
            }

            var tabItem = e.Object as WorkspaceTabItem;
            if (tabItem != null)
            {
                SelectedTabItem = tabItem;
                return;
            }

            var sourceConnector = e.Object as ConnectorTarget;
            if (sourceConnector != null)
            {
                Navigate(sourceConnector);
                return;
            }

            // A workspace grid cell arrives as (table control, Item2, Item3) and is applied only
            // when the side bar returned a value, which at this point can only be true.
            var indexCellPair = e.Object as Tuple<WorkspaceTableControl, int, int>;
            if (indexCellPair != null)
            {
                if (canChange.HasValue)
                {
                    SelectedObjectControl = indexCellPair.Item1;
                    // Item2 and Item3 are passed to SetActiveCell in that order.
                    indexCellPair.Item1.DataGrid.SetActiveCell(indexCellPair.Item2, indexCellPair.Item3);
                }
                return;
            }

            var crosstab2 = e.Object as Tuple<CrossTableControl, int, int>;
            if (crosstab2 != null)
            {
                SelectedObjectControl = crosstab2.Item1;
                // Cross-table cell selections are applied without the canChange check that grid
                // cells use.
                crosstab2.Item1.ApplySelection(crosstab2.Item2, crosstab2.Item3);
                return;
            }

            var chartInfo = e.Object as Chart;
            if (chartInfo != null)
            {
                // A bare chart is looked up only in the selected workspace. SetActiveInfo(null)
                // then clears any series or category highlight on it.
                SelectedObjectControl = SelectedWorkspace.FindObjectControlByModelObject(chartInfo);
                SelectedChartControl.SetActiveInfo(null);
                return;
            }

            var chartInfo2 = e.Object as Tuple<Chart, object>;
            if (chartInfo2 != null)
            {
                // A (chart, series) or (chart, category) pair selects the chart and highlights
                // that item. A second item of any other type falls through to the null check at
                // the end.
                if (chartInfo2.Item2 is Series)
                {
                    var series = (Series)chartInfo2.Item2;
                    SelectedObjectControl = SelectedWorkspace.FindObjectControlByModelObject(chartInfo2.Item1);
                    SelectedChartControl.SetActiveInfo(series);
                    return;
                }

                if (chartInfo2.Item2 is Category)
                {
                    var cat = (Category)chartInfo2.Item2;
                    SelectedObjectControl = SelectedWorkspace.FindObjectControlByModelObject(chartInfo2.Item1);
                    SelectedChartControl.SetActiveInfo(cat);
                    return;
                }
            }

            // Before or while switching modules, Object will be null so just set active action to null
            if (e.Object != null) return;
            // Reached only for a null object, which clears the selection in the current workspace.
            SelectedObjectControl = null;
        }

        #endregion

        #region Renaming_ModelObject

        /// <summary>
        /// Renames an object from an inline title edit, records an undo event and runs AutoRun.
        /// Returns false for a null object or when the rename throws (the error is shown to the
        /// user), and true otherwise.
        /// </summary>
        public bool HandleModelObjectRenaming(ModelObject obj, string newName)
        {
            if (obj == null) return false;

            if (string.IsNullOrWhiteSpace(newName))
                return true; // rename was blank so just cancel and don't add a RenameModelObjectEvent

            try
            {
                // The old name is captured before the rename, for both the log line and the undo
                // event.
                var oldName = obj.Name;
                RenameModelObject(obj, newName);
                Loggers.Ui.Debug("User renamed {0} to {1} for {2}", oldName, newName, Module.DisplayName);

                // The undo event is added only after RenameModelObject returns without throwing. A
                // failed rename goes to the catch with nothing on the undo stack.
                UndoStack.AddEvent(new RenameModelObjectEvent(obj, oldName, newName));
                if (Module.AutoRun) ModelRunner.RunUpToActiveAction();
                return true;
            }
            catch (Exception e)
            {
                Loggers.Ui.Error(e, "Rename ModelObject");
                MessageDialogs.Show(e.Message, this);
                return false;
            }
        }

        #endregion

        #region RemoveSelectedObject and Chart/Table dervive

        public bool CanRemoveSelectedObject
        {
            get { return SelectedObjectControl != null; }
        }

        /// <summary>
        /// Dispatches on the control type to the table, chart or cross-table removal. With nothing
        /// selected, or an unknown control type, it does nothing.
        /// </summary>
        public void RemoveSelectedObject()
        {
            var selCtl = SelectedObjectControl;

            var selTblCtl = selCtl as WorkspaceTableControl;
            if (selTblCtl != null)
            {
                RemoveSelectedTable();
                return;
            }

            if (selCtl is ChartControl)
            {
                RemoveSelectedChart();
                return;
            }

            var selCrossTabCtl = selCtl as CrossTableControl;
            if (selCrossTabCtl == null) return;

            RemoveSelectedCrossTable();
        }

        /// <summary>
        /// Creates a chart from the selected table, or from the module's only table, optionally in
        /// a new named group. The chart is placed to the right of its source, registered for undo,
        /// and calculated when AutoRun is on.
        /// </summary>
        public void DeriveChart(bool inNewGroup = false)
        {
            try
            {
                if (!CanDerive)
                    return;

                // If selected ModelObject isn't a Table, then this is called from Ctrl+C, but
                // there is only one table, so use that as the source table.
                var table = SelectedTable; // Only true for Ctrl+C
                // Example: with no table selected in a module holding exactly one table, that
                // table becomes the source. With two or more tables and none selected, the chart
                // is created with a null source table.
                if (table == null && Module.Tables.Count == 1)
                    table = Module.Tables[0];

                Group group = null;
                if (inNewGroup)
                {
                    var groupName = Module.GetNewGroupName();
                    // Cancelling the group name dialog returns before anything is created.
                    if (!InputDialog.ShowDialog(ref groupName, "Derive Chart In New Group", 0, true, false, "New group name:", "Derive", Window.GetWindow(this)))
                        return;

                    // GetUniqueName adjusts the typed name against existing group names, so a
                    // duplicate name does not produce two groups with the same name.
                    group = new Group(ContractsUtil.GetUniqueName(groupName, Module.Groups.Names, false));
                    TabControl.AddGroup(group, -1);

                    // The new group is selected and laid out before the chart is created, because
                    // CreateChart places it in SelectedWorkspace.
                    SelectedGroup = group;
                    SelectedWorkspace.UpdateLayout();
                }

                Point? loc = null;
                // Example: a source table at Left 100 with Width 300 and Top 50 puts the chart at
                // (400, 50), just right of the table. In a new group, loc stays null and the
                // factory picks the position.
                if (table != null && !inNewGroup)
                    loc = new Point(table.Left + table.Width, table.Top);

                var chart = ObjectFactory.CreateChart(SelectedWorkspace, null, null, ProductInfo.LabChartName, loc);
                chart.SourceTable = table;
                ModelChangeLogger.LogDeriveChart(chart, table, group);

                // AddChart adds the chart to its group and workspace, redraws connectors, leaves
                // analysis mode and selects the new chart control.
                AddChart(chart);

                UndoStack.AddEvent(new DeriveChartEvent(chart, group));
                if (Module.AutoRun) ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't derive chart");
            }
        }

        public void RemoveSelectedChart()
        {
            try
            {
                Loggers.Ui.Debug("User removed chart '{0}' in group '{1}' in module '{2}'", SelectedChartControl.Chart.Name, SelectedChartControl.Chart.Group.Name, SelectedChartControl.Chart.Module.DisplayName);

                // The undo event is built while the chart still belongs to its group, before
                // RemoveChart detaches it.
                UndoStack.AddEvent(new RemoveChartEvent(SelectedChartControl.Chart));
                RemoveChart(SelectedChartControl.Chart);

                if (Module.AutoRun) ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't remove chart");
            }
        }

        /// <summary>
        /// Creates one table holding the given actions in the selected workspace, selects its
        /// active action and records an AddTableEvent. A null or empty list does nothing.
        /// </summary>
        public void AddTableToSelectedWorkspace(List<ActionBase> actions, Point? location = null, string tableName = null, bool startWith1 = true, bool forceRun = false, AnalysisView analysisView = null)
        {
            try
            {
                if (CollectionUtil.IsListNullOrEmpty(actions))
                    return;

                // An empty name picks a default based on whether the first action is an import
                // action.
                if (string.IsNullOrEmpty(tableName))
                    tableName = (ContractsUtil.IsImportAction(actions[0]) ? ProductInfo.ImportedTableName : ProductInfo.TableName);

                var table = ObjectFactory.CreateTable(SelectedWorkspace, location, null, tableName, startWith1, null);

                if (analysisView != null)
                    table.AnalysisView = analysisView;

                Loggers.Ui.Debug("User added table '{0}' to group '{1}' in module '{2}'", table.Name, SelectedGroup.Name, table.Module.DisplayName);

                // Unlike the AddTable method below, this path adds the table and actions to the
                // model directly and places the control in SelectedWorkspace without switching
                // module or mode first.
                ActionModelService.AddTableToGroup(SelectedGroup, table);
                ActionModelService.AddActions(table, actions, -1, false, false);  // Needs to be before AddTable() since the latter selects the first action
                // Analysis mode is left before the table control is added, so the new table
                // appears in the normal workspace view.
                AnalysisMode = false;
                SelectedWorkspace.AddTable(table, true).IsActiveActionSelected = true;
                UndoStack.AddEvent(new AddTableEvent(table));

                // forceRun calculates up to the last added action even when AutoRun is off.
                // Otherwise AutoRun, when on, runs up to the active action.
                if (forceRun)
                    ModelRunner.CalculateUpToAction(actions[actions.Count - 1]);
                else if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();

            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't add table to workspace");
            }
        }

        /// <summary>
        /// Convenience overload that wraps a single action in a list and forwards every other
        /// argument unchanged.
        /// </summary>
        public void AddTableToSelectedWorkspace(ActionBase action, Point? location = null, string tableName = null, bool startWith1 = true, bool forceRun = false, AnalysisView analysisView = null)
        {
            AddTableToSelectedWorkspace(new List<ActionBase> { action }, location, tableName, startWith1, forceRun, analysisView);
        }

        public void RemoveSelectedTable()
        {
            try
            {
                Loggers.Ui.Debug("User removed table '{0}' in group '{1}' in module '{2}'", SelectedTableControl.Table.Name, SelectedTableControl.Table.Group.Name, SelectedTableControl.Table.Module.DisplayName);

                // As with charts, the undo event is built before RemoveTable detaches the table
                // from its group.
                UndoStack.AddEvent(new RemoveTableEvent(SelectedTableControl.Table));
                RemoveTable(SelectedTableControl.Table);
                // Passes true to ShowStatus after the table removal.
                AppControl.ShowStatus(true);
                if (Module.AutoRun) ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't remove table");
            }
        }

        public bool CanDerive
        {
            // Deriving is blocked only in extensions mode. The Derive methods check this
            // themselves, so menu commands can call them directly.
            get { return !ExtensionsMode; }
        }

        /// <summary>
        /// Creates a new table whose first action derives from the selected table, or from the
        /// module's only table. Optionally the new table goes into a new group, which the user
        /// names unless useDefaultGroupName is set.
        /// </summary>
        public void DeriveTable(bool inNewGroup = false, bool useDefaultGroupName = false)
        {
            try
            {
                if (!CanDerive) return;

                // If selected ModelObject isn't a Table, then this is called from Ctrl+T, but
                // there is only one table, so use that as the source table.
                var table = SelectedTable; // Only true for Ctrl+T
                // The same single-table fallback as DeriveChart. With several tables and none
                // selected, the derive action gets a null SourceTable.
                if (table == null && Module.Tables.Count == 1)
                    table = Module.Tables[0];

                var origGroup = SelectedGroup;
                Group newGroup = null;

                if (inNewGroup)
                {
                    var groupName = Module.GetNewGroupName();
                    if (!useDefaultGroupName && !InputDialog.ShowDialog(ref groupName, "Derive Table In New Group", 0, true, false, "New group name:", "Derive", Window.GetWindow(this)))
                        return;

                    newGroup = new Group(ContractsUtil.GetUniqueName(groupName, Module.Groups.Names, false));
                    TabControl.AddGroup(newGroup, -1);

                    SelectedGroup = newGroup;
                    SelectedWorkspace.UpdateLayout();
                }

                Point? loc = null;
                if (table != null && !inNewGroup)
                    loc = new Point(table.Left + table.Width, table.Top);

                Table newTable;
                if (table != null)
                {
                    // The derived table's name is based on its source's name and made unique among
                    // all model objects in the module.
                    string newName = ContractsUtil.GetUniqueName(table.Name, Module.ModelObjects.Names, true);
                    newTable = ObjectFactory.CreateTable(SelectedWorkspace, null, null, newName, false, loc);
                }
                else
                    newTable = ObjectFactory.CreateTable(SelectedWorkspace, null, null, ProductInfo.TableName, true, loc);

                ModelChangeLogger.LogDeriveTable(table, newTable, newGroup);

                var action = new DeriveTableAction { SourceTable = table };
                // The derive action is added to the model before AddTable creates the control, so
                // the control is built with its first action already present.
                ActionModelService.AddAction(newTable, action, -1, true);

                var tableCtl = AddTable(newTable);
                // An Optional source makes the derived table control Optional too.
                if (table != null && table.State == ModelObjectState.Optional)
                    tableCtl.State = ModelObjectState.Optional;

                // Both the original and new group are recorded, so undo can restore the previous
                // tab as well as remove the table.
                UndoStack.AddEvent(new DeriveTableEvent(newTable, origGroup, newGroup));

                // Without AutoRun, objects depending on the new derive action are marked invalid
                // instead of being calculated.
                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
                else
                    ModelRunner.InvalidateModelObjectsDependentOnAction(action);
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't derive table");
            }
        }

        #endregion

        #region Sandbox

        public bool CanAddSandBox
        {
            // A sandbox copies the active action's output, so it needs a calculated active action
            // in the tab view.
            get { return ActiveAction != null && ActiveAction.IsOutputValid && !ExtensionsMode && !DiagramMode; }
        }

        /// <summary>
        /// Creates a sandbox table at pt, optionally in a new group, holding a SandboxAction. It is
        /// sized like the active action's table and seeded with that action's output dataset when
        /// the output is calculated.
        /// </summary>
        public void AddSandbox(Point? pt = null, bool inNewGroup = false, bool useDefaultGroupName = false)
        {
            try
            {
                var actionToCopy = ActiveAction != null ? ActiveAction : null;
                var origGroup = SelectedGroup;
                Group newGroup = null;
                if (inNewGroup)
                {
                    var groupName = Module.GetNewGroupName();
                    if (!useDefaultGroupName && !InputDialog.ShowDialog(ref groupName, "Create Table In New Group", 0, true, false, "New group name:", "Create", Window.GetWindow(this)))
                        return;

                    newGroup = new Group(ContractsUtil.GetUniqueName(groupName, Module.Groups.Names, false));
                    TabControl.AddGroup(newGroup, -1);

                    SelectedGroup = newGroup;
                    SelectedWorkspace.UpdateLayout();
                }

                // Work out the dimensions of the new table
                Size? size = null;
                // Example: an active table of 400 by 250 gives a sandbox of 400 by 250. With no
                // active action, size stays null and the factory picks a size.
                if (actionToCopy != null)
                    size = new Size(actionToCopy.Table.Width, actionToCopy.Table.Height);

                var tbl = ObjectFactory.CreateTable(SelectedWorkspace, pt, size, ProductInfo.SandboxName, true, null);
                ModelChangeLogger.LogCreateSandbox(tbl, actionToCopy, newGroup);

                // Create new action
                var sbAction = new SandboxAction();

                // Use the dataset of the action being copied if it is calculated
                if (actionToCopy != null && MetaDataset.IsCalculated(actionToCopy.FirstOutput))
                    sbAction.Dataset = actionToCopy.FirstOutput.Dataset;

                // Added to the model before AddTable builds the control, as in DeriveTable.
                ActionModelService.AddAction(tbl, sbAction, -1, false);
                AddTable(tbl);
                UndoStack.AddEvent(new CreateTableEvent(tbl, origGroup, newGroup));

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
                else
                    ModelRunner.InvalidateModelObjectsDependentOnAction(sbAction);
            }
            catch (Exception e) { Global.HandleException(e, "can't create table"); }
        }

        /// <summary>
        /// Creates a sandbox table holding the given dataset and returns its SandboxAction, or null
        /// after handling an exception. The table is placed in SelectedWorkspace with the factory's
        /// default position and size.
        /// </summary>
        public SandboxAction AddSandbox(Dataset ds, AnalysisView analysisView = null)
        {
            try
            {
                const string nameBase = ProductInfo.SandboxName;
                var tbl = ObjectFactory.CreateTable(SelectedWorkspace, null, null, nameBase, true, null);

                if (analysisView != null)
                    tbl.AnalysisView = analysisView;

                ModelChangeLogger.LogCreateSandbox(tbl, null, null);
                var sbAction = new SandboxAction { Dataset = ds };
                ActionModelService.AddAction(tbl, sbAction, -1, false);

                AddTable(tbl);
                UndoStack.AddEvent(new CreateTableEvent(tbl, null, null));

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
                else
                    ModelRunner.InvalidateModelObjectsDependentOnAction(sbAction);

                return sbAction;
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't create table");
                return null;
            }
        }

        /// <summary>
        /// Replaces a sandbox table's data with the active action's output and invalidates
        /// everything downstream of the sandbox. Returns early if the target is not a sandbox (its
        /// source action is not a SandboxAction) or if there is no active action.
        /// </summary>
        public void SendToSandbox(Table sandboxTable)
        {
            try
            {
                var sbAction = sandboxTable.SourceAction as SandboxAction;
                if (sbAction == null)
                    return;

                var actionSandboxedFrom = ActiveAction;
                if (actionSandboxedFrom == null)
                    return;

                Loggers.Ui.Debug("Sending from '{0}' on '{1}' to Sandbox table '{2}' in module '{3}'", actionSandboxedFrom.DisplayName, actionSandboxedFrom.Table.Name, sandboxTable.Name, actionSandboxedFrom.Module.DisplayName);

                // Update the sandbox data with that from the selected action output
                sbAction.Dataset = actionSandboxedFrom.FirstOutput.Dataset;

                // Invalidate the sandbox and downstream actions
                ModelServices.InvalidateDependentActions(sandboxTable.Module, sbAction);
                UpdateActionOverlays();

                // A Disabled sandbox table leaves analysis mode as it is. Any other state switches
                // analysis mode off.
                if (sandboxTable.State != ModelObjectState.Disabled)
                    AnalysisMode = false;

                // Update the workspace table and side bar controls
                RefreshObjectControls();

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
                else
                    ModelRunner.InvalidateModelObjectsDependentOnAction(sbAction);
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't send to sandbox");
            }
        }

        /// <summary>
        /// Finds a sandbox by name in the current module, replaces its dataset and selects it.
        /// Returns the table, or null when no table has that name, the table is not a sandbox, or
        /// an exception is caught.
        /// </summary>
        public Table SendToSandbox(string sandboxName, Dataset ds)
        {
            try
            {
                // SingleOrDefault throws if two tables share the name. The catch below turns that
                // into a handled exception and a null return.
                var sbTable = Module.Tables.SingleOrDefault(d => d.Name == sandboxName);
                if (sbTable == null)
                    return null;

                var action = sbTable.SourceAction as SandboxAction;
                if (action == null)
                    return null;

                Loggers.Ui.Debug("Sending to Sandbox table '{0}' in module '{1}'", sbTable.Name, sbTable.Module.DisplayName);

                // Update the sandbox data with the passed dataset
                action.Dataset = ds;

                // Invalidate the sandbox and downstream actions
                ModelServices.InvalidateDependentActions(sbTable.Module, sbTable.SourceAction);
                UpdateActionOverlays();

                if (sbTable.State != ModelObjectState.Disabled)
                    AnalysisMode = false;

                RefreshObjectControls();
                // The sandbox is selected after RefreshObjectControls, so its refreshed control is
                // the one selected.
                SelectedObject = sbTable;

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
                else
                    ModelRunner.InvalidateModelObjectsDependentOnAction(action);

                return sbTable;
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't send to sandbox");
                return null;
            }
        }

        public bool CanCollapseSelectedSandbox
        {
            get
            {
                // Index 0 of a sandbox table is its SandboxAction, which CollapseSandbox keeps. An
                // active index above 0 means at least one action can be folded into the sandbox
                // data.
                return ActiveAction != null
                    && ActiveAction.Table.IsSandbox
                    && ActiveAction.Table.ActiveActionIndex > 0
                    && ActiveAction.IsOutputValid;
            }
        }

        public void CollapseSelectedSandbox()
        {
            try
            {
                if (!CanCollapseSelectedSandbox) return;
                // The index is read before collapsing, because CollapseSandbox removes actions and
                // changes the table's active index. The same number goes into the undo event so
                // ExpandSandbox can put the actions back.
                var actionIndex = SelectedTable.ActiveActionIndex;
                var removedActions = CollapseSandbox(SelectedTable, actionIndex);

                Loggers.Ui.Debug("Collapsed sandbox '{0}' in module '{1}'", SelectedTable.Name, SelectedTable.Module.DisplayName);

                UndoStack.AddEvent(new CollapseSandboxEvent(SelectedTable, removedActions, actionIndex));
                if (Module.AutoRun) ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't undo sandbox");
            }
        }

        #endregion

        #region SendToModule

        /// <summary>
        /// Switches to the given module and copies the active action's output dataset into every
        /// InputAction of every table there. Each input and its dependents are invalidated, and the
        /// module runs once at the end if AutoRun is on.
        /// </summary>
        public void SendToModule(Module module)
        {
            try
            {
                // The active action is captured before ModuleBar.SelectModule, which changes the
                // selection to the target module.
                var selAction = ActiveAction;
                if (selAction == null) return;

                Loggers.Ui.Debug("Sending {0} in table '{1}' to Input tables in module '{2}'", selAction.DisplayName, selAction.Table.Name, module.Name);

                // Switch to passed module
                ModuleBar.SelectModule(module);

                // For each table in module, find any input actions
                foreach (var table in module.Tables)
                    foreach (var action in table.Actions.OfType<InputAction>())
                    {
                        // Update the input data with that from the selected action output
                        action.Dataset = selAction.FirstOutput.Dataset;

                        // Invalidate the input table and downstream actions
                        ModelServices.InvalidateDependentActions(action.Module, action);

                        // Analysis mode is turned off the first time an input on a non-disabled
                        // table is updated. Later inputs find it already off.
                        if (AnalysisMode && action.Table.State != ModelObjectState.Disabled)
                            AnalysisMode = false;

                        // Without AutoRun each updated input marks its dependents invalid. With
                        // AutoRun, the single run after the loop takes care of them.
                        if (!Module.AutoRun)
                            ModelRunner.InvalidateModelObjectsDependentOnAction(action);
                    }

                UpdateActionOverlays();
                RefreshObjectControls();

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't send to module");
            }
        }

        public bool CanPasteData
        {
            // Only checks that the clipboard has text. Whether the text parses as data is decided
            // where it is pasted.
            get { return WpfUtil.ClipboardContainsText(); }
        }

        #endregion

        #region Rename stuff

        public bool CanRenameSelectedTable
        {
            // Renaming is offered only for a selected table not already being edited, so
            // StartEditingTitle is not started twice.
            get { return SelectedTableControl != null && !SelectedTableControl.IsEditingTitle; }
        }

        public void RenameSelectedTable()
        {
            if (!CanRenameSelectedTable)
                return;

            SelectedTableControl.StartEditingTitle();
        }

        #endregion

        #region Moving ModelObjects to a group

        public bool CanMoveSelectedModelObjectToGroup
        {
            get
            {
                // Moving needs a destination other than the current group, so one group or none is
                // not enough.
                if (Module == null || Module.Groups.Count < 2)
                    return false;

                if (ExtensionsMode)
                    return false;

                // In diagram mode the diagram's own selection decides, not the workspace
                // selection.
                if (DiagramMode)
                    return ModuleDiagram.SelectedObject != null;

                return SelectedObject != null;
            }
        }

        /// <summary>
        /// Asks the user for an existing group other than the object's own, or a new group name,
        /// and moves the selected object there with an undo event.
        /// </summary>
        public void MoveSelectedModelObjectToGroup()
        {
            try
            {
                if (!CanMoveSelectedModelObjectToGroup) return;
                var obj = SelectedObjectControl.ModelObject;

                // Except removes the object's own group, so the dialog cannot offer a move to the
                // same group, which MoveToGroup would reject by throwing.
                var groupsExceptCurrent = Module.Groups.Except(new[] { obj.Group }).ToList();
                var groupNames = groupsExceptCurrent.Select(d => d.Name);
                // The first other group is the preselected choice.
                // CanMoveSelectedModelObjectToGroup requires two or more groups, so this list has
                // at least one entry.
                var groupName = groupsExceptCurrent[0].Name;

                var newGroupName = Module.GetNewGroupName();
                bool isNewGroup;

                // The dialog returns the chosen name through groupName and reports through
                // isNewGroup whether the user typed a new group rather than picking an existing
                // one.
                if (!MoveObjectDialog.ShowDialog(groupNames, newGroupName, ref groupName, out isNewGroup,
                    "Move " + obj.TypeName + " to Selected Group",
                    string.Empty, Window.GetWindow(this))) return;

                Group group;
                if (!isNewGroup)
                    // Find exisiting group
                    group = groupsExceptCurrent.SingleOrDefault(d => d.Name == groupName);
                else
                {
                    // Create and add a new group
                    group = new Group(ContractsUtil.GetUniqueName(groupName, Module.Groups.Names, false));
                    TabControl.AddGroup(group, -1);
                }

                Loggers.Ui.Debug("Moving model object '{0}' from group '{1}' to group '{2}' in module '{3}'", obj.Name, obj.Group.Name, group.Name, group.Module.DisplayName);

                // The undo event records the old group, new group and whether the group was
                // created, so undo can move the object back and drop the new group.
                UndoStack.AddEvent(new MoveModelObjectToGroupEvent(obj, obj.Group, group, isNewGroup));
                MoveToGroup(obj, group);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "can't move to group");
            }
        }

        public bool CanMoveSelectedModelObjectToNewGroup
        {
            get
            {
                if (Module == null)
                    return false;

                if (ExtensionsMode)
                    return false;

                if (DiagramMode)
                    return ModuleDiagram.SelectedObject != null;

                return SelectedObject != null;
            }
        }

        /// <summary>
        /// Moves the selected object into a freshly created group. The user names it unless
        /// useDefaultName is set, in which case GetNewGroupName is used as is.
        /// </summary>
        public void MoveSelectedModelObjectToNewGroup(bool useDefaultName = false)
        {
            try
            {
                if (!CanMoveSelectedModelObjectToNewGroup) return;
                var modelObject = SelectedObjectControl.ModelObject;

                var groupName = Module.GetNewGroupName();
                // Cancelling the dialog returns before any group is created.
                if (!useDefaultName && !InputDialog.ShowDialog(ref groupName, "Move To Group", 0, true, false, "New group name:", "OK", Window.GetWindow(this)))
                    return;

                // Create a new group
                var group = new Group(ContractsUtil.GetUniqueName(groupName, Module.Groups.Names, false));
                TabControl.AddGroup(group, -1);

                Loggers.Ui.Debug("Moving model object '{0}' from group '{1}' to group '{2}' in module '{3}'", modelObject.Name, modelObject.Group.Name, group.Name, group.Module.DisplayName);

                UndoStack.AddEvent(new MoveModelObjectToGroupEvent(modelObject, modelObject.Group, group, true));
                MoveToGroup(modelObject, group);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "can't move to group");
            }
        }

        #endregion

        #region Copy/paste/move/remove Actions in a table

        public void AddActionsToSelectedTable(List<ActionBase> actions, int index = -1)
        {
            AddActionsToTable(SelectedTable, actions, index);
        }

        /// <summary>
        /// Inserts actions into a table at index (-1 appends) as one undoable step. The undo event
        /// is recorded before the actions are added.
        /// </summary>
        public void AddActionsToTable(Table table, List<ActionBase> actions, int index = -1)
        {
            try
            {
                ModelChangeLogger.LogAddActions(actions, table);
                UndoStack.AddEvent(new AddActionEvent(actions, index));
                AddActions(table, actions, index, true, true);

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't add actions");
            }
        }

        /// <summary>
        /// Inserts one action after the last selected action, or after the active action when
        /// nothing is selected, or at the end when the table has neither.
        /// </summary>
        public void AddActionToTable(WorkspaceTableControl tblCtl, ActionBase action)
        {
            try
            {
                int index = -1;
                // Example: selected actions at positions 2 and 4 give index 5. No selection with
                // the active action at 1 gives 2. Neither leaves -1, which appends.
                if (!CollectionUtil.IsListNullOrEmpty(tblCtl.SelectedActions))
                    index = tblCtl.Table.Actions.IndexOf(tblCtl.SelectedActions.Last()) + 1;
                else if (tblCtl.ActiveAction != null)
                    index = tblCtl.Table.ActiveActionIndex + 1;

                AddActionsToTable(tblCtl.Table, new List<ActionBase>() { action }, index);
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't add action");
            }
        }

        public bool CanRemoveSelectedActions
        {
            get { return HasSelectedActions; }
        }

        public void RemoveSelectedActions()
        {
            try
            {
                // Removing every action of a table removes the table instead, because a table is
                // not left without actions.
                if (!CanRemoveSelectedActions) return;

                if (SelectedActions.Count == SelectedTable.Actions.Count)
                    RemoveSelectedTable();
                else
                {
                    ModelChangeLogger.LogRemoveActions(SelectedActions);

                    // The selection is copied because RemoveActions changes the table's selection
                    // while it runs.
                    var actions = new List<ActionBase>(SelectedActions);
                    // The position of the first removed action goes into the undo event so undo
                    // can reinsert the block there.
                    int index = SelectedTable.Actions.IndexOf(actions.First());

                    UndoStack.AddEvent(new RemoveActionEvent(actions, index));
                    RemoveActions(actions);

                    AppControl.ShowStatus(true);

                    if (Module.AutoRun)
                        ModelRunner.RunUpToActiveAction();
                }
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't remove actions");
            }
        }

        public bool CanRemoveFromActiveAction
        {
            // Offered only when at least one action follows the active one. Example: with 5
            // actions and the active one at index 2, indexes 3 and 4 would be removed.
            get { return ActiveAction != null && (SelectedTable.ActiveActionIndex < SelectedTable.Actions.Count - 1); }
        }

        public void RemoveFromActiveAction()
        {
            try
            {
                if (!CanRemoveFromActiveAction) return;

                var table = ActiveAction.Table;

                var actions = new List<ActionBase>();
                int index = table.ActiveActionIndex + 1;
                // Collects every action after the active one, up to the last index.
                for (int i = index; i <= table.Actions.Count - 1; i++)
                    actions.Add(table.Actions[i]);

                Loggers.Ui.Debug("Removing from '{0}' on '{1}' in module '{2}'", ActiveAction.Table.Name, ActiveAction.DisplayName, ActiveAction.Module.DisplayName);

                UndoStack.AddEvent(new RemoveActionEvent(actions, index));

                RemoveActions(actions);

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't remove");
            }
        }

        public bool CanMoveOutSelectedActions
        {
            // Moving out every action is not offered, since the source table would be left empty.
            get { return HasSelectedActions && SelectedActions.Count < SelectedTable.Actions.Count; }
        }

        public void MoveOutSelectedActions(Point? location = null)
        {
            try
            {
                if (!CanMoveOutSelectedActions) return;

                // actions[0] is the first selected action. Its table is the source, and its
                // position is kept for the undo event.
                var actions = new List<ActionBase>(SelectedActions);
                var fromTable = actions[0].Table;
                int index = fromTable.Actions.IndexOf(actions[0]);

                // Create a new table from the selected actions
                var newTable = ObjectFactory.CreateTable(SelectedWorkspace, location, null, ProductInfo.TableName, true, null);
                ModelChangeLogger.LogMoveOutActions(actions, fromTable, newTable);

                // MoveOutActions removes the actions from the source table and builds the new
                // table in the model and workspace. The undo event is recorded after it succeeds.
                MoveOutActions(actions, newTable, false);
                UndoStack.AddEvent(new MoveOutActionEvent(actions, newTable, fromTable, index));

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't move out actions");
            }
        }

        public bool CanCopyOutSelectedActions
        {
            get { return HasSelectedActions; }
        }

        /// <summary>
        /// Copies the selected actions into a new table at location, marking each copy as edited.
        /// The originals stay in their table.
        /// </summary>
        public void CopyOutSelectedActions(Point? location = null)
        {
            try
            {
                if (!CanCopyOutSelectedActions) return;

                var actions = new List<ActionBase>(SelectedActions);
                var newActions = new List<ActionBase>();
                foreach (var action in actions)
                {
                    var newAction = action.Copy();
                    newAction.IsEdited = true;
                    newActions.Add(newAction);
                }

                AddTableToSelectedWorkspace(newActions, location);
                // Connectors are redrawn so links such as second-table inputs of the copied
                // actions show up.
                SelectedWorkspace.CreateConnectors();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't copy out actions");
            }
        }

        public bool CanDeriveSelectedTableFrom
        {
            // Rederiving needs a selected table and at least one other table in the module to
            // derive from.
            get { return SelectedTable != null && Module.Tables.Count > 1; }
        }

        /// <summary>
        /// Lets the user choose, or change, the table the selected table derives from. An existing
        /// derive action has its SourceTable changed with a property-change undo event; otherwise a
        /// new derive action is inserted at position 0.
        /// </summary>
        public void DeriveSelectedTableFrom()
        {
            try
            {
                if (!CanDeriveSelectedTableFrom) return;

                Table sourceTable = null;
                // Only a DeriveTableAction in the first position counts as the current source. Any
                // other first action leaves sourceTable null.
                var action = SelectedTable.Actions[0] as DeriveTableAction;
                if (action != null)
                    sourceTable = action.SourceTable;

                var group = SelectedTable.Group.Name;
                // The group name passed to the dialog is cleared when the current source lives in
                // a different group, and also when the table has no source and is alone in its
                // group.
                if (sourceTable != null && sourceTable.Group != SelectedTable.Group)
                    group = string.Empty;

                if (sourceTable == null && SelectedGroup.Tables.Count() == 1)
                    group = string.Empty;

                if (!DeriveFromDialog.ShowDialog(Module.Tables.Except(new[] { SelectedTable }).ToList(), ref sourceTable, Module.Groups, group, null))
                    return;

                // With a source chosen, the dependency validator checks the table's dependent
                // input tables against the new source and may stop the change.
                if (sourceTable != null && !TableDependencyValidator.ProceedAfterCheckingDependentInputTables(SelectedTable, sourceTable, null, "Derive Table From"))
                    return;

                if (action != null)
                {
                    if (ReferenceEquals(sourceTable, action.SourceTable))
                        return; // no change so don't add an event and don't update sidebar control since sidebar already reflects the current state

                    // Change DeriveTable's SourceTable
                    var oldSourceTable = action.SourceTable;
                    action.SourceTable = sourceTable;
                    // The recorder captures the old and new SourceTable of this action, so undo
                    // can restore the previous source.
                    var @event = new ChangeRecorder();
                    @event.SetTarget(action);
                    @event.AddChildEvent("Change the derive table's Source Table", oldSourceTable, sourceTable);

                    UndoStack.AddEvent(new PropertyValueChangedEvent(@event));
                    // Invalidating the derive action also invalidates the table's later actions
                    // and whatever depends on them.
                    InvalidateAction(action);
                    action.Module.CallersRequireRecalculation = true;
                }
                else
                {
                    action = new DeriveTableAction { SourceTable = sourceTable };
                    // Position 0 puts the new derive action before every existing action, making
                    // it the table's first action.
                    AddActions(SelectedTable, new List<ActionBase> { action }, 0, true);

                    UndoStack.AddEvent(new PropertyValueChangedEvent(action, 0));
                }

                // Side bar panels showing table settings or a derive action editor are closed,
                // since they may show the old source.
                if (SideBar.IsShowingSettings)
                    SideBar.HideSelectedControl();

                if (SideBar.IsShowingActions && SideBar.ExpandedControl is DeriveTableActionControl)
                    SideBar.HideSelectedControl();

                AppControl.ToolWindowManager.UpdateSandboxesControl();
                RefreshObjectControls();
                CreateConnectors();
                UpdateActionOverlays();

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();

            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't derive table from");
            }
        }

        #endregion

        #region Enable/disable and move in a table

        /// <summary>
        /// Disables or enables the active action as one undoable step. The event is recorded here
        /// and DisableEnableActions is called with undo set to true, so it neither records a second
        /// event nor does the side bar and AutoRun steps, which follow here.
        /// </summary>
        public void DisableEnableSelectedAction(bool isDisabled)
        {
            try
            {
                if (ActiveAction == null) return;

                if (isDisabled)
                {
                    Loggers.Ui.Debug("Disabling '{0}' on '{1}' in module '{2}'", ActiveAction.DisplayName, ActiveAction.Table.Name, ActiveAction.Module.DisplayName);
                    UndoStack.AddEvent(new DisableEnableActionEvent(new List<ActionBase> { ActiveAction }, null));
                    DisableEnableActions(new List<ActionBase> { ActiveAction }, null, true);
                }
                else
                {
                    Loggers.Ui.Debug("Enabling '{0}' on '{1}' in module '{2}'", ActiveAction.DisplayName, ActiveAction.Table.Name, ActiveAction.Module.DisplayName);
                    UndoStack.AddEvent(new DisableEnableActionEvent(null, new List<ActionBase> { ActiveAction }));
                    DisableEnableActions(null, new List<ActionBase> { ActiveAction }, true);
                }

                // A previously unmodified action is marked Edited, whichever way it was toggled.
                if (ActiveAction.ModificationState == ModificationState.Unmodified)
                    ActiveAction.ModificationState = ModificationState.Edited;

                SideBar.HideSelectedControl();

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't disable/enable");
            }
        }

        public bool CanMoveLeftSelectedActions
        {
            get
            {
                if (!HasSelectedActions)
                    return false;

                // The test uses the first selected action's position. Example: positions 1 and 2
                // selected gives index 1, which can move left unless the table's source action at
                // 0 is protected.
                int index = SelectedTable.Actions.IndexOf(SelectedActions[0]);
                if (index == 0)
                    return false;

                if (index == 1 && ActionModelService.IsProtectedAction(SelectedTable.SourceAction))
                    return false;

                return true;
            }
        }

        public bool CanMoveRightSelectedActions
        {
            get
            {
                if (!HasSelectedActions)
                    return false;

                // The last selected action is compared to the table's last index, and a block that
                // already ends the table cannot move right. Protected actions are never moved
                // right either.
                if (SelectedTable.Actions.IndexOf(SelectedActions[SelectedActions.Count - 1]) == SelectedTable.Actions.Count - 1)
                    return false;


                if (SelectedActions.Any(d => ActionModelService.IsProtectedAction(d)))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Moves the selected block one step left as one undoable step. The undo event is added
        /// before the move, and the list is copied so the selection change during the move does not
        /// alter it.
        /// </summary>
        public void MoveLeftSelectedActions()
        {
            try
            {
                if (!CanMoveLeftSelectedActions) return;

                var actions = new List<ActionBase>(SelectedActions);

                ModelChangeLogger.LogMoveActionsLeft(actions);

                UndoStack.AddEvent(new MoveActionLeftEvent(actions));
                MoveLeftActions(actions);

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't move action left");
            }
        }

        public void MoveRightSelectedActions()
        {
            try
            {
                if (!CanMoveRightSelectedActions) return;

                var actions = new List<ActionBase>(SelectedActions);

                ModelChangeLogger.LogMoveActionsRight(actions);

                UndoStack.AddEvent(new MoveActionRightEvent(actions));
                MoveRightActions(actions);

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't move action right");
            }
        }

        /// <summary>
        /// Moves the table control's selected actions to newIndex within their own table, typically
        /// after a drag inside the table.
        /// </summary>
        public void MoveSelectedActions(WorkspaceTableControl tblCtl, int newIndex)
        {
            try
            {
                var actions = new List<ActionBase>(tblCtl.SelectedActions);
                ModelChangeLogger.LogMoveActions(tblCtl.SelectedActions, newIndex);

                UndoStack.AddEvent(new MoveActionEvent(actions, newIndex));
                MoveActions(actions, newIndex);

                // Makes WPF re-run command CanExecute checks, so menu items that depend on the new
                // action order update right away.
                CommandManager.InvalidateRequerySuggested();
                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();

                AppControl.ShowStatus(true);
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't move actions");
            }
        }

        /// <summary>
        /// Moves a block of actions from one table control to another at newIndex and selects the
        /// destination table.
        /// </summary>
        public void MoveSelectedActionsToTable(WorkspaceTableControl fromTblCtl, WorkspaceTableControl toTblCtl, int newIndex)
        {
            try
            {
                var actions = new List<ActionBase>(fromTblCtl.SelectedActions);
                // The old index is taken from SelectedTable, so the source of the drag is expected
                // to be the selected table.
                int oldIndex = SelectedTable.Actions.IndexOf(actions[0]);

                ModelChangeLogger.LogMoveActionsToTable(actions, toTblCtl.Table, newIndex);
                UndoStack.AddEvent(new MoveActionToTableEvent(actions, oldIndex, toTblCtl.Table, newIndex));
                MoveActionsToTable(actions, toTblCtl.Table, newIndex);

                AppControl.ShowStatus(false);
                SelectedObjectControl = toTblCtl;
                CommandManager.InvalidateRequerySuggested();

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't move actions");
            }
        }

        public void CopySelectedActionsToTable(WorkspaceTableControl fromTblCtl, WorkspaceTableControl toTblCtl, int newIndex)
        {
            try
            {
                // The actions are copied into a new list before the destination table changes.
                var actions = new List<ActionBase>(fromTblCtl.SelectedActions);
                ModelChangeLogger.LogCopyActionsToTable(actions, toTblCtl.Table, newIndex);
                // CopyActionsToTable returns the new copies, and these, not the originals, go into
                // the undo event.
                UndoStack.AddEvent(new CopyActionToTableEvent(CopyActionsToTable(actions, toTblCtl.Table, newIndex), newIndex));

                SelectedObjectControl = toTblCtl;
                AppControl.ShowStatus(false);

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't copy actions");
            }
        }

        #endregion

        #region Split/Merge Actions

        public bool CanSplitActions
        {
            // Splitting needs an active action that is not the table's last one, and only a single
            // selected action, because the split point is the active action.
            get { return ActiveAction != null && !ReferenceEquals(ActiveAction, ActiveAction.Table.LastAction) && !HasMultipleSelectedActions; }
        }

        /// <summary>
        /// Splits the selected table after its active action: a new table derived from it takes the
        /// rest of the actions and is placed just to its right.
        /// </summary>
        public void SplitActions()
        {
            try
            {
                if (!CanSplitActions) return;

                var tblCtl = SelectedTableControl;
                var oldIndex = tblCtl.Table.ActiveActionIndex;
                var workspace = SelectedWorkspace;

                // The new table's location is right of the source table, using the same Left plus
                // Width rule as the Derive methods.
                var newLoc = new Point(tblCtl.Table.Left + tblCtl.Table.Width, tblCtl.Table.Top);
                var newTbl = ObjectFactory.CreateTable(workspace, null, null, ProductInfo.TableName, true, newLoc);
                var deriveAction = new DeriveTableAction { SourceTable = tblCtl.Table };

                Loggers.Ui.Debug("Splitting Table '{0}' to new Table '{1}' after Action {2} '{3}' in module '{4}'", tblCtl.Table.Name, newTbl.Name, oldIndex, tblCtl.Table.Actions[oldIndex].DisplayName, tblCtl.Table.Module.DisplayName);

                // The undo event is recorded before splitting and stores the split index so undo
                // can merge the tables back.
                UndoStack.AddEvent(new SplitActionEvent(tblCtl.Table, newTbl, deriveAction, oldIndex));
                SplitActions(tblCtl.Table, newTbl, deriveAction, oldIndex, null);

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't split actions");
            }
        }

        public bool CanMergeActions
        {
            get
            {
                if (Project == null || SelectedTableControl == null) return false;

                // Merging is allowed only when exactly one table derives from the selected table
                // and no chart or cross table uses it as a source. Otherwise the merged actions
                // would leave those dependants without a source.
                var derivedFromMeTables = ActionModelService.DerivedFromMeTables(SelectedTableControl.Table);
                var dependentCharts = ActionModelService.DependentCharts(SelectedTableControl.Table);
                var dependentCrossTables = ActionModelService.DependentCrossTables(SelectedTableControl.Table);
                if (derivedFromMeTables.Count != 1 || dependentCharts.Count > 0 || dependentCrossTables.Count > 0)
                    return false;

                // Tables that feed anchor-group tables are also excluded from merging.
                if (CollectionChecks.HasItems(ActionModelService.OutputsToAnchorGroupTables(SelectedTableControl.Table)))
                    return false;

                return true;
            }
        }

        public void MergeActions()
        {
            try
            {
                if (!CanMergeActions) return;

                // CanMergeActions guaranteed exactly one table, so index 0 is the single derived
                // table.
                var derivedFromMeTables = ActionModelService.DerivedFromMeTables(SelectedTableControl.Table);
                var derivedFromMeTable = derivedFromMeTables[0];

                Loggers.Ui.Debug("Merging Table '{0}' in to Table '{1}' in module '{2}'", derivedFromMeTable.Name, SelectedTableControl.Table.Name, SelectedTableControl.Table.Module.DisplayName);

                // The source table's current action count is recorded because merging appends the
                // derived actions there, so the first merged action lands at that index.
                UndoStack.AddEvent(new MergeActionEvent(SelectedTableControl.Table, derivedFromMeTables[0], (DeriveTableAction)derivedFromMeTables[0].SourceAction, SelectedTableControl.Table.Actions.Count));
                MergeActions(SelectedTableControl.Table, derivedFromMeTables[0]);

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();

            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't merge actions");
            }
        }

        #endregion

        #region Deriving CrossTable

        /// <summary>
        /// Same flow as DeriveChart, but creates a cross table: the source is the selected table or
        /// the module's only table, and a new group is optional.
        /// </summary>
        public void DeriveCrossTable(bool inNewGroup = false)
        {
            try
            {
                if (!CanDerive)
                    return;

                // If selected ModelObject isn't a Table, then this is called from Ctrl+C, but
                // there is only one table, so use that as the source table.
                var table = SelectedTable; // Only true for Ctrl+C
                // With several tables and none selected, the cross table is created with a null
                // source table.
                if (table == null && Module.Tables.Count == 1)
                    table = Module.Tables[0];

                Group group = null;
                if (inNewGroup)
                {
                    var groupName = Module.GetNewGroupName();
                    if (!InputDialog.ShowDialog(ref groupName, "Derive CrossTable In New Group", 0, true, false, "New group name:", "Derive", Window.GetWindow(this)))
                        return;

                    group = new Group(ContractsUtil.GetUniqueName(groupName, Module.Groups.Names, false));
                    TabControl.AddGroup(group, -1);

                    SelectedGroup = group;
                    SelectedWorkspace.UpdateLayout();
                }

                Point? loc = null;
                if (table != null && !inNewGroup)
                    loc = new Point(table.Left + table.Width, table.Top);

                var crosstab = ObjectFactory.CreateCrossTable(SelectedWorkspace, null, null, ProductInfo.CrossTableName, loc);
                crosstab.SourceTable = table;
                ModelChangeLogger.LogDeriveCrossTable(crosstab, table, group);

                AddCrossTable(crosstab);

                UndoStack.AddEvent(new DeriveCrossTableEvent(crosstab, group));
                if (Module.AutoRun) ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't derive cross table");
            }
        }

        public void RemoveSelectedCrossTable()
        {
            try
            {
                Loggers.Ui.Debug("User removed CrossTable '{0}' in group '{1}' in module '{2}'", SelectedCrossTableControl.GetCrossTable().Name, SelectedCrossTableControl.GetCrossTable().Group.Name, SelectedCrossTableControl.GetCrossTable().Module.DisplayName);

                // As with tables and charts, the undo event is built before the cross table is
                // detached from its group.
                UndoStack.AddEvent(new RemoveCrossTableEvent(SelectedCrossTableControl.GetCrossTable()));
                RemoveCrossTable(SelectedCrossTableControl.GetCrossTable());

                if (Module.AutoRun) ModelRunner.RunUpToActiveAction();
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't remove cross table");
            }
        }

        #endregion

        #region HideRunTime

        public bool CanRemoveAnnotations(List<ActionBase> actions)
        {
            // True only when the list is non-null and at least one action has a non-empty note.
            return (actions != null) && actions.Any(d => !string.IsNullOrEmpty(d.Note));
        }

        /// <summary>
        /// Clears the notes of all given actions as one undoable step. Actions without a note are
        /// skipped, and an unmodified action whose note was cleared is marked Edited.
        /// </summary>
        public void RemoveAnnotations(List<ActionBase> actions)
        {
            try
            {
                if (!CanRemoveAnnotations(actions)) return;
                Loggers.Ui.Debug("Removing {0} annotations from Actions", actions.Count);
                UndoStack.AddEvent(new RemoveActionAnnotationEvent(actions));
                foreach (var action in actions)
                {
                    if (!string.IsNullOrEmpty(action.Note))
                    {
                        action.Note = string.Empty;

                        if (action.ModificationState == ModificationState.Unmodified)
                            action.ModificationState = ModificationState.Edited;
                    }
                }
            }
            catch (Exception e)
            {
                Global.HandleException(e, "can't remove note");
            }
        }

        #endregion

        #region Add/Remove/Rename Groups/Tables and moving things around

        /// <summary>
        /// Group operations first switch to the group's module, so the tab host acts on that
        /// module's tabs.
        /// </summary>
        public void AddGroup(Group group, int index = -1)
        {
            ModuleBar.SelectModule(group.Module);
            TabControl.AddGroup(group, index);
            UpdateActionOverlays();
            RefreshObjectControls();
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
        /// Adds a table to its group and shows it. It leaves extensions and analysis mode, switches
        /// to the table's module, redraws connectors and selects the new control. With undo set,
        /// the table's dependents are also invalidated.
        /// </summary>
        public WorkspaceTableControl AddTable(Table table, bool undo = false)
        {
            // Unlike AddChart, table additions always leave the extensions view so the new table
            // is visible.
            AppControl.SwitchFromExtensionsMode();

            ModuleBar.SelectModule(table.Module);

            ActionModelService.AddTableToGroup(table.Group, table);

            // The tab is found by the table's own Group, which callers set when creating the
            // table.
            var item = TabControl.FindTabByGroup(table.Group);
            var tabCtl = item.Workspace.AddTable(table, true);
            AppControl.ToolWindowManager.UpdateSandboxesControl();
            tabCtl.UpdateLayout();

            CreateConnectors();

            AnalysisMode = false;

            // When the undo flag is set, dependents of the table's source action are invalidated
            // and callers of the module are flagged for recalculation.
            if (undo)
            {
                ModelServices.InvalidateDependentActions(table.Module, table.SourceAction);
                table.Module.CallersRequireRecalculation = true;
            }

            UpdateActionOverlays();
            item.Workspace.SelectedTableControl = tabCtl;

            return tabCtl;
        }

        /// <summary>
        /// Removes a table's control and detaches the table from its group. Afterwards it redraws
        /// connectors, selects the last remaining object in that workspace and rereads report
        /// references.
        /// </summary>
        public void RemoveTable(Table table)
        {
            AppControl.SwitchFromExtensionsMode();

            ModuleBar.SelectModule(table.Module);
            // Analysis mode is left before the control is removed, since the removed table may be
            // the maximized one.
            AnalysisMode = false;

            var item = TabControl.FindTabByGroup(table.Group);
            var objCtl = item.Workspace.FindObjectControlByModelObject(table);
            item.Workspace.RemoveObjectControl(objCtl);

            ActionModelService.RemoveTableFromGroup(table);
            table.Module.CallersRequireRecalculation = true;
            UpdateActionOverlays();
            RefreshObjectControls();
            AppControl.ToolWindowManager.UpdateSandboxesControl();
            CreateConnectors();

            // Selecting the last remaining control keeps something selected in the workspace. An
            // empty workspace keeps no selection.
            if (CollectionChecks.HasItems(item.Workspace.WorkspaceObjectControls))
                item.Workspace.SelectedObjectControl = item.Workspace.WorkspaceObjectControls.Last();

            // Reports are re-read and refreshed because they may refer to the removed table.
            Module.Report.ReadModelObjectReferences();
            ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Adds a chart to its group and workspace, lays it out, redraws connectors, leaves
        /// analysis mode, selects the chart and refreshes it.
        /// </summary>
        public void AddChart(Chart chart, bool undo = false)
        {
            ModuleBar.SelectModule(chart.Module);

            ActionModelService.AddChartToGroup(chart.Group, chart);

            var item = TabControl.FindTabByGroup(chart.Group);
            var objCtl = item.Workspace.AddChart(chart, true);
            objCtl.UpdateLayout();

            CreateConnectors();

            AnalysisMode = false;

            item.Workspace.SelectedObjectControl = objCtl;
            objCtl.Refresh();
        }

        /// <summary>
        /// Mirrors RemoveTable for charts: the control and group membership are removed, the last
        /// remaining object is selected, and report references are reread.
        /// </summary>
        public void RemoveChart(Chart chart)
        {
            ModuleBar.SelectModule(chart.Module);

            var item = TabControl.FindTabByGroup(chart.Group);
            var objCtl = item.Workspace.FindObjectControlByModelObject(chart);
            item.Workspace.RemoveObjectControl(objCtl);

            ActionModelService.RemoveChartFromGroup(chart);

            CreateConnectors();
            AnalysisMode = false;

            if (CollectionChecks.HasItems(item.Workspace.WorkspaceObjectControls))
                item.Workspace.SelectedObjectControl = item.Workspace.WorkspaceObjectControls.Last();

            Module.Report.ReadModelObjectReferences();
            ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Mirrors AddChart for cross tables.
        /// </summary>
        public void AddCrossTable(CrossTable crossTable, bool undo = false)
        {
            ModuleBar.SelectModule(crossTable.Module);

            ActionModelService.AddCrossTableToGroup(crossTable.Group, crossTable);

            var item = TabControl.FindTabByGroup(crossTable.Group);
            var objCtl = item.Workspace.AddCrossTable(crossTable, true);
            objCtl.UpdateLayout();

            CreateConnectors();

            AnalysisMode = false;

            item.Workspace.SelectedObjectControl = objCtl;
            objCtl.Refresh();
        }

        /// <summary>
        /// Mirrors RemoveChart for cross tables.
        /// </summary>
        public void RemoveCrossTable(CrossTable crossTable)
        {
            ModuleBar.SelectModule(crossTable.Module);

            var item = TabControl.FindTabByGroup(crossTable.Group);
            var objCtl = item.Workspace.FindObjectControlByModelObject(crossTable);
            item.Workspace.RemoveObjectControl(objCtl);

            ActionModelService.RemoveCrossTableFromGroup(crossTable);

            CreateConnectors();
            AnalysisMode = false;

            if (CollectionChecks.HasItems(item.Workspace.WorkspaceObjectControls))
                item.Workspace.SelectedObjectControl = item.Workspace.WorkspaceObjectControls.Last();

            Module.Report.ReadModelObjectReferences();
            ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Moves an object and its existing control to another group's workspace. The same control
        /// instance is moved, not rebuilt.
        /// </summary>
        public void MoveToGroup(ModelObject obj, Group group)
        {
            // Throws when the target is the object's current group.
            if (ReferenceEquals(obj.Group, group))
                throw new Exception("Can't move to the same group");

            ModuleBar.SelectModule(obj.Module);

            var tabFrom = TabControl.FindTabByGroup(obj.Group);
            var tabTo = TabControl.FindTabByGroup(group);

            // The control is looked up before the object leaves its group, while it is still in
            // the old workspace.
            var objCtl = FindObjectControlByModelObject(obj);

            obj.Group.ModelObjects.Remove(obj);
            // The control is taken out of the old workspace before it is added to the new one,
            // because a WPF element can have only one parent.
            tabFrom.Workspace.RemoveObjectControl(objCtl);

            group.ModelObjects.Add(obj);

            tabTo.Workspace.AddObjectControl(objCtl);

            AnalysisMode = false;

            SelectedObjectControl = objCtl;
            CreateConnectors();
        }

        /// <summary>
        /// Renames an object in the model and updates its title, overlays, sandboxes tool window,
        /// connectors and any open side bar title. An empty or null name is ignored without any
        /// change.
        /// </summary>
        public void RenameModelObject(ModelObject obj, string newName)
        {
            if (string.IsNullOrEmpty(newName))
                return;

            ModuleBar.SelectModule(obj.Module);

            ActionModelService.RenameModelObject(obj, newName);
            obj.Module.CallersRequireRecalculation = true;
            // The object must have a control in some workspace, since the control is dereferenced
            // without a null check.
            FindObjectControlByModelObject(obj).Title = newName;
            UpdateActionOverlays();
            AppControl.ToolWindowManager.UpdateSandboxesControl();
            CreateConnectors();

            // Only the side bar panel currently shown has its title updated.
            if (SideBar.IsShowingSettings)
                SideBar.SettingsContainer.UpdateTitle();
            else if (SideBar.IsShowingChartActions)
                SideBar.ChartActionContainer.UpdateTitle();
            else if (SideBar.IsShowingCrossTableActions)
                SideBar.CrossTableActionContainer.UpdateTitle();

            if (obj.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            UpdateAnalysisView();
            ReportTabControl.RefreshReportTableFor(obj);
        }

        /// <summary>
        /// Adds actions at index in the model first and then to the table control. It selects the
        /// table when isSelected is true, then redraws overlays, connectors and the analysis and
        /// report views.
        /// </summary>
        public void AddActions(Table table, List<ActionBase> actions, int index = -1, bool? isSelected = null, bool initializeProperties = false)
        {
            ModuleBar.SelectModule(table.Module);

            var tblCtl = FindTableControlByTable(table);
            // Example: with 4 actions, index 4 means "after the last" and becomes -1, the append
            // marker used by ActionModelService and the control.
            if (index == table.Actions.Count)
                index = -1; // This will add actions to the end.

            ActionModelService.AddActions(table, actions, index, true, initializeProperties);

            // Only an explicit true selects the table first. False and null leave the current
            // selection.
            if (isSelected == true)
                SelectedObjectControl = tblCtl;

            tblCtl.AddActions(actions, index, isSelected);

            UpdateActionOverlays();
            RefreshObjectControls();

            if (SideBar.IsShowingSettings)
                SideBar.HideSelectedControl();

            AppControl.ToolWindowManager.UpdateSandboxesControl();
            CreateConnectors();

            if (table.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            UpdateAnalysisView();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Removes actions from both the control and the model. Every action is treated as
        /// belonging to the table of the first one.
        /// </summary>
        public void RemoveActions(List<ActionBase> actions)
        {
            Table table = actions[0].Table;
            ModuleBar.SelectModule(table.Module);
            var tblCtl = FindTableControlByTable(table);

            // If last actions are being removed, need to check for PDF reports that need totals to be hidden after calculation
            bool containsLastAction = actions.Any(d => ReferenceEquals(d, table.LastAction));

            // The control drops the actions before the model does.
            tblCtl.RemoveActions(actions);
            ActionModelService.RemoveActions(actions, true);
            table.Module.CallersRequireRecalculation = true;
            UpdateActionOverlays();

            // If the table's old last action was removed and the table has PDF report tables,
            // totals are recalculated for the new last action.
            if (containsLastAction && MorphUtil.ModelTableHasPdfReportTables(table))
                Totals.Calculate(table.LastAction);

            RefreshObjectControls();

            if (SideBar.IsShowingSettings)
                SideBar.HideSelectedControl();

            AppControl.ToolWindowManager.UpdateSandboxesControl();
            CreateConnectors();

            if (table.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            UpdateAnalysisView();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Takes actions out of their table and builds newTable from them. The new table is added
        /// to the model and its workspace, and the first moved action is made active.
        /// </summary>
        public void MoveOutActions(List<ActionBase> actions, Table newTable, bool undo = false)
        {
            // RemoveActions updates the old table's control and model first, so the actions no
            // longer belong to it when they are added to newTable.
            RemoveActions(actions);

            // Add new table
            ActionModelService.AddTableToGroup(newTable.Group, newTable);
            ActionModelService.AddActions(newTable, actions, -1, true, false);  // Has to be before AddTable since that selects the first action

            var tabItem = TabControl.FindTabByGroup(newTable.Group);
            tabItem.Workspace.AddTable(newTable, true).SetActiveAction(actions[0], true);

            AnalysisMode = false;
            CreateConnectors();
        }

        public bool CanDisableEnableAction(ActionBase action)
        {
            // Derive actions cannot be disabled or enabled. A null action is rejected too.
            return (action != null) && !(action is DeriveTableAction);
        }

        /// <summary>
        /// Sets one action's disabled state and refreshes the dependent views. It does nothing when
        /// the action cannot be toggled or is already in the requested state.
        /// </summary>
        public void DisableEnableAction(ActionBase action, bool isDisabled)
        {
            if (!CanDisableEnableAction(action)) return;
            if (action.IsDisabled == isDisabled) return;

            ModuleBar.SelectModule(action.Module);
            action.IsDisabled = isDisabled;
            ModelServices.InvalidateDependentActions(action.Module, action);
            action.Module.CallersRequireRecalculation = true;

            RefreshObjectControls();
            UpdateActionOverlays();
            AppControl.ShowUncalculatedActionStatus(true);
            AppControl.ShowErrorsAndWarningsStatus(true);

            if (action.Table != null && action.Table.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            UpdateAnalysisView();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Disables one list and enables another in one pass. Returns false only when both lists
        /// are null or empty. With undo set to false it records the undo event, logs each change,
        /// closes the side bar panel and runs AutoRun. With true those steps are skipped.
        /// </summary>
        public bool DisableEnableActions(List<ActionBase> disableActions, List<ActionBase> enableActions, bool undo)
        {
            var someEnabled = !CollectionUtil.IsListNullOrEmpty(enableActions);
            var someDisabled = !CollectionUtil.IsListNullOrEmpty(disableActions);

            if (!someEnabled && !someDisabled)
                return false;

            if (!undo)
                UndoStack.AddEvent(new DisableEnableActionEvent(disableActions, enableActions));

            if (someEnabled)
            {
                foreach (var action in enableActions)
                {
                    // Only actions currently in the opposite state are changed, so repeated calls
                    // do not invalidate or mark actions edited again.
                    if (CanDisableEnableAction(action) && action.IsDisabled)
                    {
                        action.IsDisabled = false;

                        if (action.ModificationState == ModificationState.Unmodified)
                            action.ModificationState = ModificationState.Edited;

                        ModelServices.InvalidateDependentActions(action.Module, action);

                        if (!undo)
                            Loggers.Ui.Debug("Enabling '{0}' on '{1}' in module '{2}'", action.DisplayName, action.Table.Name, action.Module.DisplayName);
                    }
                }
            }

            if (someDisabled)
            {
                foreach (var action in disableActions)
                {
                    if (CanDisableEnableAction(action) && !action.IsDisabled)
                    {
                        action.IsDisabled = true;

                        ModelServices.InvalidateDependentActions(action.Module, action);

                        if (!undo)
                            Loggers.Ui.Debug("Disabling '{0}' on '{1}' in module '{2}'", action.DisplayName, action.Table.Name, action.Module.DisplayName);
                    }
                }
            }

            // The table used for module selection and tab switching is the first disabled action's
            // table, or else the first enabled action's table.
            Table table = someDisabled ? disableActions[0].Table : null;
            if (table == null)
                table = someEnabled ? enableActions[0].Table : null;

            table.Module.CallersRequireRecalculation = true;

            ModuleBar.SelectModule(table.Module);

            // enabled here means "every changed action is on that one table". Example: disabling
            // two actions on table A gives true, while one on A and one on B gives false.
            bool enabled = table != null;
            if (enabled && someDisabled)
                enabled = disableActions.All(d => ReferenceEquals(d.Table, table));
            if (enabled && someEnabled)
                enabled = enableActions.All(d => ReferenceEquals(d.Table, table));

            // For a single table, analysis mode is left only when the table is not disabled.
            // Changes that span tables always leave analysis mode.
            if (enabled)
            {
                if (table.State != ModelObjectState.Disabled)
                    AnalysisMode = false;
            }
            else
                AnalysisMode = false;

            // Show proper table
            if (enabled)
                SelectedWorkspace = FindWorkspaceByGroup(table.Group);

            RefreshObjectControls();
            UpdateActionOverlays();
            AppControl.ShowUncalculatedActionStatus(true);
            AppControl.ShowErrorsAndWarningsStatus(true);

            if (!undo)
            {
                SideBar.HideSelectedControl();

                if (Module.AutoRun)
                    ModelRunner.RunUpToActiveAction();
            }

            UpdateAnalysisView();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();

            return true;
        }

        /// <summary>
        /// Moves a block of actions one step left in both the table control and the model, then
        /// refreshes dependent views. The table is taken from the first action.
        /// </summary>
        public void MoveLeftActions(List<ActionBase> actions)
        {
            var table = actions[0].Table;
            ModuleBar.SelectModule(table.Module);

            var ws = FindWorkspaceByObject(table);
            ws.FindTableControlByTable(table).MoveLeftActions(actions);

            ActionModelService.MoveActionsLeft(actions);
            UpdateActionOverlays();
            RefreshObjectControls();

            // Settings and action panels in the side bar are closed because their positional
            // context changed.
            if (SideBar.IsShowingSettings || SideBar.IsShowingActions)
                SideBar.HideSelectedControl();

            // Only the table's own workspace redraws connectors, since moving actions within a
            // table does not change which workspace holds it.
            ws.CreateConnectors();
            AppControl.ToolWindowManager.UpdateSandboxesControl();

            if (table.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            UpdateAnalysisView();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Mirror of MoveLeftActions, moving the block one step right.
        /// </summary>
        public void MoveRightActions(List<ActionBase> actions)
        {
            var table = actions[0].Table;
            ModuleBar.SelectModule(table.Module);

            var ws = FindWorkspaceByObject(table);
            ws.FindTableControlByTable(table).MoveRightActions(actions);

            ActionModelService.MoveActionsRight(actions);
            UpdateActionOverlays();
            RefreshObjectControls();

            if (SideBar.IsShowingSettings || SideBar.IsShowingActions)
                SideBar.HideSelectedControl();

            ws.CreateConnectors();
            AppControl.ToolWindowManager.UpdateSandboxesControl();

            if (table.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            UpdateAnalysisView();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Moves a block of actions to newIndex inside their own table and also refreshes the
        /// diagram, which MoveLeftActions and MoveRightActions do not do.
        /// </summary>
        public void MoveActions(List<ActionBase> actions, int newIndex)
        {
            var table = actions[0].Table;
            ModuleBar.SelectModule(table.Module);

            var ws = FindWorkspaceByObject(table);
            ws.FindTableControlByTable(table).MoveActions(actions, newIndex);
            ActionModelService.MoveActions(actions, newIndex);
            UpdateActionOverlays();
            RefreshObjectControls();

            if (SideBar.IsShowingSettings || SideBar.IsShowingActions)
                SideBar.HideSelectedControl();

            ws.CreateConnectors();
            AppControl.ToolWindowManager.UpdateSandboxesControl();

            if (table.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            UpdateAnalysisView();
            RefreshDiagram();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Moves actions from their table into another table at newIndex. If every action of the
        /// source table is moved, the source table is removed entirely.
        /// </summary>
        public void MoveActionsToTable(List<ActionBase> actions, Table table, int newIndex)
        {
            var fromTable = actions[0].Table;
            ModuleBar.SelectModule(fromTable.Module);

            var fromWs = FindWorkspaceByObject(fromTable);
            var fromTblCtl = fromWs.FindTableControlByTable(fromTable);

            // When every action moves, RemoveTable drops the source table. Otherwise only the
            // control loses the moved actions, and the model change follows through
            // MoveActionsToTable below.
            if (actions.Count == fromTable.Actions.Count)
                RemoveTable(fromTable);
            else
                fromTblCtl.RemoveActions(actions);

            var toWs = FindWorkspaceByObject(table);
            var toTblCtl = toWs.FindTableControlByTable(table);

            // Example: with 3 actions in the target table, newIndex 3 means append and is
            // converted to -1.
            if (newIndex == table.Actions.Count)
                newIndex = -1;

            // The destination control is updated before ActionModelService moves the actions in
            // the model.
            toTblCtl.AddActions(actions, newIndex, true);
            ActionModelService.MoveActionsToTable(actions, table, newIndex);

            UpdateActionOverlays();
            RefreshObjectControls();

            if (SideBar.IsShowingSettings || SideBar.IsShowingActions)
                SideBar.HideSelectedControl();

            fromWs.CreateConnectors();
            // Connectors are redrawn in both workspaces, and only once when source and target
            // share one.
            if (!ReferenceEquals(toWs, fromWs))
                toWs.CreateConnectors();

            AppControl.ToolWindowManager.UpdateSandboxesControl();
            AnalysisMode = false;
        }

        /// <summary>
        /// Copies actions into a table at newIndex. The model creates the copies first and the
        /// control then shows those copies. Returns the copies so the caller can record them for
        /// undo.
        /// </summary>
        public List<ActionBase> CopyActionsToTable(List<ActionBase> actions, Table table, int newIndex)
        {
            ModuleBar.SelectModule(table.Module);

            var ws = FindWorkspaceByObject(table);
            var tblCtld = ws.FindTableControlByTable(table);

            // Same append rule as AddActions: an index equal to the action count becomes -1.
            if (newIndex == table.Actions.Count)
                newIndex = -1;

            var pasted = ActionModelService.CopyActionsToTable(actions, table, newIndex);
            tblCtld.AddActions(pasted, newIndex, true);

            UpdateActionOverlays();
            RefreshObjectControls();

            if (SideBar.IsShowingSettings || SideBar.IsShowingActions)
                SideBar.HideSelectedControl();

            ws.CreateConnectors();
            AppControl.ToolWindowManager.UpdateSandboxesControl();

            if (table.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            UpdateAnalysisView();
            RefreshDiagram();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();

            return pasted;
        }

        /// <summary>
        /// Splits sourceTable after selectedActionIndex. derivedTable gets the source's name, a
        /// derive action and the later actions, while the source is renamed. Every object that
        /// depended on the source is rerouted to derivedTable, so downstream results keep their
        /// input.
        /// </summary>
        public void SplitActions(Table sourceTable, Table derivedTable, DeriveTableAction actionDerive, int selectedActionIndex, string sourceTableName = null)
        {
            ModuleBar.SelectModule(sourceTable.Module);

            // The derived table takes over the source's name, so by name it stands where the
            // source stood. The source is then renamed, to sourceTableName if given or to a fresh
            // name from GetNewModelObjectName.
            derivedTable.Name = sourceTable.Name;

            // Rename old
            var srcTblCtrl = FindTableControlByTable(sourceTable);
            if (string.IsNullOrEmpty(sourceTableName))
                sourceTableName = Module.GetNewModelObjectName(ProductInfo.TableName, true);

            ActionModelService.RenameModelObject(sourceTable, sourceTableName);
            srcTblCtrl.Title = sourceTable.Name;

            // Add new
            var newGroupCtl = FindWorkspaceByGroup(derivedTable.Group);
            // The derived table's control is created in its group's workspace before the table is
            // added to the group in the model.
            var newTblCtl = newGroupCtl.AddTable(derivedTable, true);
            ActionModelService.AddTableToGroup(derivedTable.Group, derivedTable);
            // The derive action is told about the source's new name, so it keeps pointing at the
            // renamed source after the rename above.
            actionDerive.HandleSourceTableRename(sourceTable, sourceTable.Name);
            ActionModelService.AddAction(derivedTable, actionDerive, -1, true);
            newTblCtl.AddAction(actionDerive);

            // Reroute SourceTable in all tables dependent on new action
            foreach (var table in ActionModelService.DerivedFromMeTables(sourceTable))
                if (!ReferenceEquals(table, derivedTable))
                    ((DeriveTableAction)table.SourceAction).SourceTable = derivedTable;

            // Reroute SourceTable on all charts dependent on new action
            foreach (var chart in ActionModelService.DependentCharts(sourceTable))
                chart.SourceTable = derivedTable;

            // Reroute SourceTable on all crosstabs dependent on new action
            foreach (var crosstab in ActionModelService.DependentCrossTables(sourceTable))
                crosstab.SourceTable = derivedTable;

            // Reroute SecondTable in other tables
            foreach (var action in ActionModelService.DependentOnMeActions(sourceTable))
                action.SecondTable = derivedTable;

            // Example: with 6 actions and selectedActionIndex 2, the slice holds indexes 3, 4 and
            // 5, and the source keeps indexes 0 to 2.
            var slice = new List<ActionBase>();
            for (int i = selectedActionIndex + 1; i <= sourceTable.Actions.Count - 1; i++)
                slice.Add(sourceTable.Actions[i]);

            // An empty slice cannot happen through CanSplitActions, but the check makes the
            // removal safe to skip if it does.
            if (!CollectionUtil.IsListNullOrEmpty(slice))
            {
                ActionModelService.RemoveActions(slice, false);
                srcTblCtrl.RemoveActions(slice);
            }

            // Objects depending on the new derive action are invalidated before the sliced actions
            // are appended to the derived table.
            ModelRunner.InvalidateModelObjectsDependentOnAction(actionDerive);

            // Each sliced action is appended after the derive action at index 0, keeping its
            // original order.
            foreach (var action in slice)
            {
                ActionModelService.AddAction(derivedTable, action, -1, true);
                newTblCtl.AddAction(action);
            }

            // An Optional source makes the derived table Optional too, as DeriveTable does.
            if (sourceTable.State == ModelObjectState.Optional)
                newTblCtl.State = ModelObjectState.Optional;

            // If the source was the module's result table, the result flag moves to the derived
            // table, which now holds the final actions.
            if (Module.IsResultTable(sourceTable))
            {
                Module.ResultTable = FSharpOption<Table>.Some(derivedTable);
                ShowResultTableFlag();
            }

            UpdateActionOverlays();
            RefreshObjectControls(); // To update #Actions message in new table
            AppControl.ToolWindowManager.UpdateSandboxesControl();

            newTblCtl.UpdateLayout();
            CreateConnectors();
            AnalysisMode = false;
        }

        /// <summary>
        /// Reverses a split: every dependant of derivedTable is rerouted back to sourceTable, its
        /// actions after the derive action are appended to the source, the derived table is
        /// removed, and the source gets back its name.
        /// </summary>
        public void MergeActions(Table sourceTable, Table derivedTable)
        {
            ModuleBar.SelectModule(sourceTable.Module);

            var srcTblCtrl = FindTableControlByTable(sourceTable);
            var derTblCtrl = FindTableControlByTable(derivedTable);

            // Reroute SourceTable in all tables dependent on derived table
            foreach (var table in ActionModelService.DerivedFromMeTables(derivedTable))
                ((DeriveTableAction)table.SourceAction).SourceTable = sourceTable;

            // Reroute SourceTable on all charts dependent on derived table
            foreach (var chart in ActionModelService.DependentCharts(derivedTable))
                chart.SourceTable = sourceTable;

            // Reroute SourceTable on all crosstabs dependent on derived table
            foreach (var crosstab in ActionModelService.DependentCrossTables(derivedTable))
                crosstab.SourceTable = sourceTable;

            // Reroute SecondTable in other tables
            foreach (var action in ActionModelService.DependentOnMeActions(derivedTable))
                action.SecondTable = sourceTable;

            // Handle ResultTable changes
            if (Module.IsResultTable(derivedTable))
                Module.ResultTable = FSharpOption<Table>.Some(sourceTable);

            // The derived table leaves its group before its actions are moved, so they are no
            // longer reached through that group.
            ActionModelService.RemoveTableFromGroup(derivedTable);

            // Add the new actions to the source table tableControl
            for (int i = 1; i < derivedTable.Actions.Count; i++)
            {
                var action = derivedTable.Actions[i];
                ActionModelService.AddAction(sourceTable, action, -1, false);
                srcTblCtrl.AddAction(action);
            }

            // Clearing the derived table's actions after the copy loop leaves the actions owned
            // only by the source table.
            derivedTable.Actions.Clear();

            // Remove the derived table
            derTblCtrl.Workspace.RemoveObjectControl(derTblCtrl);

            // Rename back, restore result table label and refresh
            ActionModelService.RenameModelObject(sourceTable, derivedTable.Name);
            srcTblCtrl.Title = sourceTable.Name;

            if (Module.IsResultTable(sourceTable))
                ShowResultTableFlag();

            UpdateActionOverlays();
            RefreshObjectControls(); // To update #Actions message in new table
            AppControl.ToolWindowManager.UpdateSandboxesControl();

            srcTblCtrl.UpdateLayout();
            CreateConnectors();
            AnalysisMode = false;
        }

        /// <summary>
        /// Folds actions 1 to index of a sandbox table into its data. The sandbox action takes the
        /// output of action index, and those actions are removed. Returns the removed actions so
        /// ExpandSandbox can restore them.
        /// </summary>
        public List<ActionBase> CollapseSandbox(Table table, int index, bool invalidateOutput = false)
        {
            ModuleBar.SelectModule(table.Module);

            var tblCtl = FindWorkspaceByObject(table).FindTableControlByTable(table);

            // The output is read before any action is removed. A null dataset is replaced by
            // DatasetModule.empty, so the sandbox is given a dataset object either way.
            var dataset = table.Actions[index].FirstOutput.Dataset ?? DatasetModule.empty;

            // Remove the redundant actions up to and including the specified index
            var removedActions = new List<ActionBase>();
            // Example: index 3 removes actions 1, 2 and 3. Action 0, the SandboxAction, stays and
            // receives the output that action 3 had.
            for (int i = 1; i <= index; i++)
                removedActions.Add(table.Actions[i]);

            ActionModelService.RemoveActions(removedActions, true);
            tblCtl.RemoveActions(removedActions);

            // Update the dataset from the sandbox point selected
            var sandboxAction = (SandboxAction)table.SourceAction;
            sandboxAction.Dataset = dataset;

            // invalidateOutput also invalidates the sandbox action and the removed actions, so all
            // of them will be recalculated.
            if (invalidateOutput)
            {
                sandboxAction.InvalidateOutput();
                removedActions.ForEach(d => d.InvalidateOutput());
            }

            table.Module.CallersRequireRecalculation = true;

            UpdateActionOverlays();
            RefreshObjectControls();

            if (SideBar.IsShowingSettings)
                SideBar.HideSelectedControl();

            CreateConnectors();

            if (table.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            UpdateAnalysisView();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();

            return removedActions;
        }

        /// <summary>
        /// Reverses CollapseSandbox: reinserts the actions right after the SandboxAction, from
        /// index 1 up, in list order.
        /// </summary>
        public void ExpandSandbox(Table table, List<ActionBase> actions)
        {
            ModuleBar.SelectModule(table.Module);

            var tblCtl = FindWorkspaceByObject(table).FindTableControlByTable(table);

            // Add the actions after the sandbox action
            int index = 1;
            foreach (var action in actions)
            {
                ActionModelService.AddAction(table, action, index, true);
                tblCtl.AddAction(action, index);
                index++;
            }

            UpdateActionOverlays();
            RefreshObjectControls();

            if (SideBar.IsShowingSettings)
                SideBar.HideSelectedControl();

            CreateConnectors();

            if (table.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            UpdateAnalysisView();

            if (ExtensionsMode)
                ReportTabControl.RefreshReportTabs();
        }

        /// <summary>
        /// Toggles the result flag on a table as one undoable step. The previous result table is
        /// recorded, so undo can restore it.
        /// </summary>
        public void ToggleResultTableFlag(Table table)
        {
            // An F# option of None means no result table, which is stored as null for the undo
            // event.
            var oldTable = table.Module.ResultTable == FSharpOption<Table>.None ? null : table.Module.ResultTable.Value;
            if (table.Module.IsResultTable(table))
            {
                Loggers.Ui.Debug("Removing result table flag from table '{0}' in module '{1}'", table.Name, table.Module.Name);
                RemoveResultTableFlag(table.Module);
                UndoStack.AddEvent(new ToggleResultTableFlagEvent(table.Module, null, oldTable));
            }
            else
            {
                Loggers.Ui.Debug("Adding result table flag to module '{0}' on table '{1}'", table.Module.Name, table.Name);
                SetResultTableFlag(table.Module, table);
                UndoStack.AddEvent(new ToggleResultTableFlagEvent(table.Module, table, oldTable));
            }
        }

        /// <summary>
        /// Sets the module's result table, flags callers for recalculation and redraws the flag on
        /// all table controls. Analysis mode is left unless the table is disabled.
        /// </summary>
        public void SetResultTableFlag(Module module, Table table)
        {
            ModuleBar.SelectModule(module);

            module.ResultTable = FSharpOption<Table>.Some(table);
            module.CallersRequireRecalculation = true;

            if (table.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            ShowResultTableFlag();
        }

        public void RemoveResultTableFlag(Module module)
        {
            ModuleBar.SelectModule(module);

            // The old result table is read before clearing, so the analysis mode rule can look at
            // its state.
            var oldTable = module.ResultTable == FSharpOption<Table>.None ? null : module.ResultTable.Value;

            module.ResultTable = FSharpOption<Table>.None;
            module.CallersRequireRecalculation = true;

            if (oldTable != null && oldTable.State != ModelObjectState.Disabled)
                AnalysisMode = false;

            ShowResultTableFlag();
        }

        /// <summary>
        /// Sets the flag on every table control in every workspace, so setting one table as result
        /// also clears the flag shown on the previous one.
        /// </summary>
        public void ShowResultTableFlag()
        {
            foreach (var ws in TabControl.Workspaces)
                foreach (var tblCtl in ws.WorkspaceTableControls)
                    tblCtl.ShowResultTableFlag = ws.Module.IsResultTable(tblCtl.Table);
        }

        #endregion

        #region Copy/paste Model Objects

        /// <summary>
        /// Places the selected object on the clipboard as XML in a private format. The root element
        /// is named after the object's runtime type name, and PasteObjectToSelectedWorkspace uses
        /// that name to recreate the object.
        /// </summary>
        public void CopySelectedObject()
        {
            if (SelectedObject == null) return;

            try
            {
                var doc = new XDocument();
                doc.Add(SelectedObject.Save(SelectedObject.GetType().Name));

                string xml = doc.ToString();
                ClipboardHelper.Copy(MainMenu.CopyPasteObjectFormat, xml, this);
            }
            catch (Exception e)
            {
                // This isn't a user friendly message to display, but the possiblity of it occuring should be very low.
                Loggers.App.Error(e, "Copy Object");
                MessageDialogs.Show("Error copying: " + e.Message, this);
            }
        }

        public bool CanPasteObject
        {
            get { return Clipboard.ContainsData(MainMenu.CopyPasteObjectFormat); }
        }

        /// <summary>
        /// Recreates a copied object from the clipboard at pt in the selected workspace. It gives
        /// the object a unique name, relinks its source and second tables by name within the
        /// current module, and adds it as a table, chart or cross table with an undo event.
        /// </summary>
        public void PasteObjectToSelectedWorkspace(Point pt)
        {
            if (!CanPasteObject) return;

            try
            {
                var doc = XDocument.Parse(Clipboard.GetData(MainMenu.CopyPasteObjectFormat).ToString());

                // The object type comes from the root element name written in CopySelectedObject.
                // A null result means the element named no known type, and nothing is pasted.
                var obj = ModelObject.Create(doc.Root.Name.LocalName);

                if (obj != null)
                {
                    obj.Read(doc.Root);
                    // Update properties
                    obj.Name = ContractsUtil.GetUniqueName(obj.Name, Module.ModelObjects.Names, false);
                    obj.Left = pt.X;
                    obj.Top = pt.Y;
                    obj.Group = SelectedWorkspace.Group;

                    Loggers.Ui.Debug("User pasted object: '{0}' into group '{1}' in module '{2}'", obj.Name, SelectedWorkspace.Group.Name, SelectedWorkspace.Group.Module.DisplayName);

                    // Update action properties
                    foreach (var action in obj.Actions)
                    {
                        var derAction = action as DeriveTableAction;
                        if (derAction != null)
                        {
                            var sourceTable = Module.ModelObjects.FindTableByKey(derAction.SourceTableName);
                            if (sourceTable != null)
                                derAction.SourceTable = sourceTable;
                        }
                        else
                        {
                            var chartAction = action as ChartAction;
                            if (chartAction != null)
                            {
                                var sourceTable = Module.ModelObjects.FindTableByKey(chartAction.Chart.SourceTableName);
                                if (sourceTable != null)
                                    chartAction.Chart.SourceTable = sourceTable;

                                // Category references are re-read after the chart's source table
                                // is relinked.
                                foreach (var cat in chartAction.Chart.Core.Categories)
                                    cat.ReadReferences();
                            }
                            else
                            {
                                var crosstabAction = action as CrossTableAction;
                                if (crosstabAction != null)
                                {
                                    var sourceTable = Module.ModelObjects.FindTableByKey(crosstabAction.CrossTable.SourceTableName);
                                    if (sourceTable != null)
                                        crosstabAction.CrossTable.SourceTable = sourceTable;
                                }
                                else
                                {
                                    // Only actions with two inputs carry a second-table name to
                                    // relink.
                                    if (action.InputCount == 2)
                                    {
                                        var secondTable = Module.ModelObjects.FindTableByKey(action.SecondTableName);
                                        if (secondTable != null)
                                            action.SecondTable = secondTable;
                                    }
                                }
                            }
                        }

                        // Every pasted action's properties are validated after relinking.
                        action.ValidateProperties();
                    }

                    // The object's concrete type selects which Add method and undo event are used.
                    // Other types are read but not added.
                    var tbl = obj as Table;
                    if (tbl != null)
                    {
                        AddTable(tbl);
                        UndoStack.AddEvent(new PasteTableEvent(tbl));
                    }
                    else
                    {
                        var chart = obj as Chart;
                        if (chart != null)
                        {
                            AddChart(chart);
                            UndoStack.AddEvent(new AddChartEvent(chart));
                        }
                        else
                        {
                            var crosstab = obj as CrossTable;
                            if (crosstab != null)
                            {
                                AddCrossTable(crosstab);
                                UndoStack.AddEvent(new AddCrossTableEvent(crosstab));
                            }
                        }
                    }

                    if (Module.AutoRun)
                        ModelRunner.RunUpToActiveAction();
                }
            }
            catch (Exception e)
            {
                // This isn't a user friendly message to display, but the possiblity of it occuring should be very low.
                Loggers.App.Error(e, "Paste Object");
                MessageDialogs.Show("Error pasting: " + e.Message, this);
            }
        }
        #endregion

        #region Copy/paste Actions

        public bool CanCopySelectedActions
        {
            get { return !CollectionUtil.IsListNullOrEmpty(SelectedActions); }
        }

        /// <summary>
        /// Writes the selected actions as one Actions element with a child per action, each named
        /// after its runtime type, under the actions clipboard format.
        /// </summary>
        public void CopySelectedActions()
        {
            if (!CanCopySelectedActions) return;

            try
            {
                var doc = new XDocument();
                var actions = new XElement("Actions");
                doc.Add(actions);

                foreach (ActionBase action in SelectedActions)
                    actions.Add(action.Save(action.GetType().Name));

                string xml = doc.ToString();
                ClipboardHelper.Copy(MainMenu.CopyPasteActionsFormat, xml, this);
            }
            catch (Exception e)
            {
                // This isn't a user friendly message to display, but the possiblity of it occuring should be very low.
                Loggers.App.Error(e, "Copy Actions");
                MessageDialogs.Show("Error copying: " + e.Message, this);
            }
        }

        public bool CanPasteActionsToSelectedTable
        {
            get { return SelectedTable != null && Clipboard.ContainsData(MainMenu.CopyPasteActionsFormat); }
        }

        /// <summary>
        /// Pastes clipboard actions into the selected table after index, or at the end when index
        /// is -1. Derive and sandbox actions are skipped, since they only belong at a table's
        /// start.
        /// </summary>
        public void PasteActionsToSelectedTable(int index = -1)
        {
            if (!CanPasteActionsToSelectedTable) return;

            try
            {
                var doc = XDocument.Parse(Clipboard.GetData(MainMenu.CopyPasteActionsFormat).ToString());

                bool hasDerive = false;
                bool hasSandbox = false;
                var actions = new List<ActionBase>();
                foreach (var ae in doc.Element("Actions").Elements())
                {
                    // The action type comes from the element name written by CopySelectedActions.
                    var action = ActionBase.Create(ae.Name.ToString());
                    action.Read(ae);

                    if (action is DeriveTableAction)
                        hasDerive = true;
                    else if (action is SandboxAction)
                        hasSandbox = true;
                    else
                    {
                        actions.Add(action);
                        if (action.InputCount == 2)
                        {
                            var table = Module.ModelObjects.FindTableByKey(action.SecondTableName);
                            if (table != null)
                            {
                                // A second-table link is dropped when it would point at the target
                                // table itself or make the tables depend on each other in a cycle.
                                if (ReferenceEquals(SelectedTable, table) || MorphUtil.IsTableCyclicallyDependent(SelectedTable, table))
                                {
                                    action.SecondTable = null;
                                    action.SecondTableName = string.Empty;
                                }
                                else
                                    action.SecondTable = table;
                            }
                        }
                    }
                }

                if (CollectionChecks.HasItems(actions))
                {
                    // Example: index -1 on a 4-action table becomes 4, which AddActions then turns
                    // into append. Index 2 becomes 3, inserting just after the given action.
                    if (index == -1)
                        index = SelectedTable.Actions.Count;
                    else
                        index++;

                    ModelChangeLogger.LogPasteActions(actions, SelectedTable, index);
                    // Passing true as isSelected selects the table before the actions are added.
                    AddActions(SelectedTable, actions, index, true);
                    UndoStack.AddEvent(new PasteActionEvent(actions, index));

                    if (Module.AutoRun)
                        ModelRunner.RunUpToActiveAction();
                }
                else if (hasDerive)
                    MessageDialogs.Show("The clipboard only contains a derive action. This can't be pasted to an existing table. Use Paste To New Table instead.", this);
                else if (hasSandbox)
                    MessageDialogs.Show("The clipboard only contains sandbox actions. Sandbox tables can't be pasted. Please copy actions from a regular table instead.", this);

            }
            catch (Exception e)
            {
                // This isn't a user friendly message to display, but the possiblity of it occuring should be very low.
                Loggers.Ui.Error(e, "Paste Actions");
                MessageDialogs.Show("Error pasting: " + e.Message, this);
            }
        }

        public bool CanPasteActionsToNewTable
        {
            get { return SelectedWorkspace != null && Clipboard.ContainsData(MainMenu.CopyPasteActionsFormat); }
        }

        /// <summary>
        /// Pastes the clipboard actions into a new table in the selected workspace. Unlike pasting
        /// into an existing table, derive actions are kept and relinked to their source tables by
        /// name.
        /// </summary>
        public void PasteActionsToNewTable()
        {
            if (!CanPasteActionsToNewTable) return;

            try
            {
                var doc = XDocument.Parse(Clipboard.GetData(MainMenu.CopyPasteActionsFormat).ToString());

                var actions = new List<ActionBase>();
                foreach (var ae in doc.Element("Actions").Elements())
                {
                    var action = ActionBase.Create(ae.Name.ToString());
                    action.Read(ae);

                    actions.Add(action);
                    if (action.InputCount == 2)
                    {
                        var table = Module.ModelObjects.FindTableByKey(action.SecondTableName);
                        if (table != null)
                            action.SecondTable = table;
                    }
                    else
                    {
                        var derAct = action as DeriveTableAction;
                        if (derAct != null)
                        {
                            var table = Module.ModelObjects.FindTableByKey(derAct.SourceTableName);
                            if (table != null)
                                derAct.SourceTable = table;
                        }
                    }
                }

                if (CollectionChecks.HasItems(actions))
                {
                    var newTable = ObjectFactory.CreateTable(SelectedWorkspace, null, null, ProductInfo.TableName, true, null);
                    // Actions are added to the model before AddTable builds the control, as in
                    // DeriveTable and AddSandbox.
                    foreach (ActionBase action in actions)
                        ActionModelService.AddAction(newTable, action, -1, true);

                    AddTable(newTable);
                    ModelChangeLogger.LogPasteActionsToNewTable(newTable);
                    UndoStack.AddEvent(new PasteActionsToNewTableEvent(newTable));

                    if (Module.AutoRun)
                        ModelRunner.RunUpToActiveAction();
                }
            }
            catch (Exception e)
            {
                // This isn't a user friendly message to display, but the possiblity of it occuring should be very low.
                Loggers.Ui.Error(e, "Paste Actions To New Table");
                MessageDialogs.Show("Error pasting: " + e.Message, this);
            }
        }

        #endregion

        #region WorkArea stuff

        public bool CanCopy
        {
            // Copy is offered only when the selected table control reports it can copy.
            get { return SelectedTableControl != null && SelectedTableControl.CanCopy; }
        }

        #endregion

        #region Expand/Collapse sidebar

        void ctlExpandSideBar_MouseEnter(object sender, MouseEventArgs e)
        {
            // The splitter takes the highlight brush while the pointer is over the expand control
            // and goes back to the window brush on leave.
            splitter.SetHighlightBrush((Brush)this.FindResource("PanelButtonHighlighted"));
        }

        void ctlExpandSideBar_MouseLeave(object sender, MouseEventArgs e)
        {
            splitter.SetHighlightBrush((Brush)this.FindResource("Window"));
        }

        /// <summary>
        /// The expand control's state drives the column layout through these handlers, so setting
        /// IsSideBarExpanded reaches ExpandSideBar or CollapseSideBar.
        /// </summary>
        void ctlExpandSideBar_Expanded(object sender, EventArgs e)
        {
            ExpandSideBar();
        }

        void ctlExpandSideBar_Collapsed(object sender, EventArgs e)
        {
            CollapseSideBar();
        }

        /// <summary>
        /// Reads and writes the expand control, which raises Expanded or Collapsed. Those events
        /// run ExpandSideBar or CollapseSideBar.
        /// </summary>
        public bool IsSideBarExpanded
        {
            get { return ctlExpandSideBar.IsExpanded; }
            set { ctlExpandSideBar.IsExpanded = value; }
        }

        /// <summary>
        /// Shows the bar and splitter, restores the saved width or falls back to SideBarMinWidth,
        /// sets the column minimum, and raises SideBarExpanded.
        /// </summary>
        public void ExpandSideBar()
        {
            WpfUtil.SetVisibility(true, SideBar, splitter);

            // The splitter column gets a fixed 2-pixel width while expanded and 0 while collapsed.
            colSplitter.Width = new GridLength(2);

            if (_savedSideBarWidth.HasValue)
                colSideBar.Width = _savedSideBarWidth.Value;
            else
                colSideBar.Width = new GridLength(SideBarMinWidth);

            // MinWidth is raised only after Width is set, so the column, lowered to the 9-pixel
            // strip while collapsed, becomes resizable again with a 360-pixel floor.
            colSideBar.MinWidth = SideBarMinWidth;

            OnSideBarExpanded();
        }

        public void CollapseSideBar()
        {
            // The current width is saved before the column shrinks, so ExpandSideBar can restore
            // what the user had.
            _savedSideBarWidth = colSideBar.Width;
            WpfUtil.SetVisibility(false, SideBar, splitter);

            colSplitter.Width = new GridLength(0);

            // Both MinWidth and Width drop to the expand strip's width, leaving only the control
            // used to reopen the bar.
            colSideBar.MinWidth = SideBarExpandControlWidth;
            colSideBar.Width = new GridLength(SideBarExpandControlWidth);

            OnSideBarCollapsed();
        }

        public event EventHandler SelectionChanged;
        public event FileDropHandler FileDrop;

        /// <summary>
        /// Raised after tab and workspace selection changes and report selection changes, once this
        /// control has updated its own bars.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnFileDrop(FileDropEventArgs e)
        {
            FileDrop?.Invoke(this, e);
        }

        #endregion

        #region Analysis Panel

        /// <summary>
        /// Mode and restore state. The three mode flags back AnalysisMode, DiagramMode and
        /// ExtensionsMode. The two "was" flags remember the side bar and diagram state on entering
        /// analysis mode, so leaving it can put them back.
        /// </summary>
        private bool _analysisMode;
        private bool _wasSideBarExpandedBeforeAnalysisMode;
        private bool _wasSwitchedToAnalysisFromDiagram;
        private bool _diagramMode;
        private bool _extensionsMode;

        public bool CanMinimizeObjects
        {
            get { return SelectedWorkspace != null && SelectedWorkspace.CanMinimizeObjects; }
        }

        public bool CanRestoreObjects
        {
            get { return SelectedWorkspace != null && SelectedWorkspace.CanRestoreObjects; }
        }

        /// <summary>
        /// Minimizing or restoring objects marks the project as changed, so the new layout counts
        /// as an unsaved change.
        /// </summary>
        public void MinimizeObjects()
        {
            if (!CanMinimizeObjects) return;

            SelectedWorkspace.MinimizeObjects();

            Project.IsChanged = true;
        }

        public void RestoreObjects()
        {
            if (!CanRestoreObjects) return;

            SelectedWorkspace.RestoreObjects();

            Project.IsChanged = true;
        }

        /// <summary>
        /// Set only while analysis mode is on. It is the workspace that was selected on entry, and
        /// MaximizedObjectControl reads from it.
        /// </summary>
        public WorkspaceControl AnalysisWorkspace { get; private set; }

        /// <summary>
        /// Turning analysis mode on hides the diagram, side bar and module bar and shows the
        /// maximized object with the analysis panel. Turning it off restores them. Setting the
        /// current value does nothing.
        /// </summary>
        public bool AnalysisMode
        {
            get { return _analysisMode; }
            set
            {
                if (_analysisMode == value)
                    return;

                _analysisMode = value;
                if (_analysisMode)
                {
                    Loggers.Ui.Debug("Switching to analysis mode");
                    // Diagram mode is remembered here and switched off, and leaving analysis mode
                    // switches back to the diagram if it was on.
                    _wasSwitchedToAnalysisFromDiagram = DiagramMode;
                    DiagramMode = false;

                    TabControl.DisableDragging();

                    // AnalysisWorkspace must be set here before MaximizedObjectControl is read
                    // below, since that property reads it.
                    AnalysisWorkspace = SelectedWorkspace;
                    AnalysisWorkspace.AnalysisMode = true;

                    SideBar.HideControls();

                    // The side bar's state is remembered before it is hidden, so leaving analysis
                    // mode, and SaveSettings during it, can use the state the user had.
                    _wasSideBarExpandedBeforeAnalysisMode = IsSideBarExpanded;
                    IsSideBarExpanded = false;

                    WpfUtil.SetVisibility(false, ModuleBar);

                    AppControl.SwitchToAnalysisMode();

                    // For a maximized table the selection bar and analysis panel are filled from
                    // it. For other objects the analysis row is collapsed to zero and the
                    // selection bar is hidden.
                    var tableCtl = MaximizedObjectControl as WorkspaceTableControl;
                    if (tableCtl != null)
                    {
                        WpfUtil.SetVisibility(true, SelectionBar);
                        UpdateSelectionBar(tableCtl);
                        AnalysisPanel.SetData(tableCtl);
                        // Assigning the layout mode runs SetUpAnalysisLayout, which shows or hides
                        // the analysis row and resizes it.
                        AnalysisViewLayoutMode = AnalysisPanel.Settings.LayoutMode;
                    }
                    else
                    {
                        rowAnalysis.Height = new GridLength(0, GridUnitType.Pixel);
                        rowAnalysis.MinHeight = 0;
                        WpfUtil.SetVisibility(false, SelectionBar);
                        UpdateSelectionBar();
                    }

                    UpdateAnalysisView();
                    AppControl.UpdateAnalysisModeButtons();

                }
                else
                {
                    // With no analysis workspace there is nothing to restore. The flag has already
                    // been set to false above.
                    if (AnalysisWorkspace == null)
                        return;

                    Loggers.Ui.Debug("Switching off analysis mode");

                    var tableCtl = MaximizedObjectControl as WorkspaceTableControl;
                    if (tableCtl != null)
                    {
                        // The panel is cleared and hidden, and the analysis row goes back to
                        // automatic height, before the workspace leaves analysis mode.
                        AnalysisPanel.ClearData();
                        WpfUtil.SetVisibility(false, bdrAnalysis, splitterAnalysis);

                        rowAnalysis.Height = GridLength.Auto;
                        rowAnalysis.MinHeight = 0;
                        tableCtl.UpdateTitleBar();
                    }

                    TabControl.EnableDragging();

                    AnalysisWorkspace.AnalysisMode = false;
                    AnalysisWorkspace = null;

                    SideBar.UpdateChanged();

                    // The side bar is re-expanded only if it was expanded before analysis mode. A
                    // bar that was collapsed stays collapsed.
                    if (_wasSideBarExpandedBeforeAnalysisMode)
                        IsSideBarExpanded = true;

                    WpfUtil.SetVisibility(true, ModuleBar, SelectionBar);

                    AppControl.SwitchFromAnalysisMode();
                    UpdateSelectionBar();

                    // Switching back to diagram mode is done last, after the tab view has been
                    // restored.
                    if (_wasSwitchedToAnalysisFromDiagram)
                        AppControl.SwitchToDiagramMode();
                }

                // Both directions end by updating the side bar's visibility and the status
                // display.
                SideBar.UpdateVisibility();
                AppControl.ShowStatus(false);
            }
        }

        /// <summary>
        /// Null outside analysis mode, because AnalysisWorkspace is then null.
        /// </summary>
        public WorkspaceObjectControl MaximizedObjectControl { get { return AnalysisWorkspace?.MaximizedObjectControl; } }

        /// <summary>
        /// Refreshes the analysis panel only in analysis mode, and only when its data changed.
        /// Callers invoke it freely after model changes.
        /// </summary>
        public void UpdateAnalysisView()
        {
            if (!AnalysisMode)
                return;

            AnalysisPanel.RefreshIfDataChanged();
        }

        public bool CanGoToRow
        {
            get
            {
                if (!AnalysisMode) return false;
                var tableCtl = MaximizedObjectControl as WorkspaceTableControl;
                // The null-conditional makes the comparison false, not an error, when the
                // maximized object is not a table.
                return tableCtl?.DataGrid.RowCountIncludingTotalsRow > 0;
            }
        }

        public void GoToRow()
        {
            if (!CanGoToRow) return;
            var tableCtl = MaximizedObjectControl as WorkspaceTableControl;
            if (tableCtl != null)
            {
                // An invalid active action cannot be shown, so the dialog gets a localized note
                // that the last action is shown instead. Otherwise the note is empty.
                var tableMessage = (tableCtl.ActiveAction != null && !tableCtl.ActiveAction.IsOutputValid)
                    ? Localizer.Localize("This table is invalid. Displaying the selected action is not possible. Showing the last action instead.")
                    : string.Empty;

                GoToRowDialog.ShowDialog(tableCtl.DataGrid, tableMessage, Window.GetWindow(this));
            }
        }

        public bool CanSearchDataset
        {
            get
            {
                if (!AnalysisMode) return false;
                var tableCtl = MaximizedObjectControl as WorkspaceTableControl;
                return tableCtl?.DataGrid.RowCountIncludingTotalsRow > 0;
            }
        }

        public void SearchDataset()
        {
            if (!CanSearchDataset) return;
            var tableCtl = MaximizedObjectControl as WorkspaceTableControl;
            // Search opens in the find-value tool window for the maximized table.
            if (tableCtl != null)
                AppControl.ToolWindowManager.UpdateFindValueControl(tableCtl);
        }

        public bool CanShowTableMetadata
        {
            get
            {
                // In analysis mode this command opens the dashboard pad. Outside it, it shows the
                // selected table's metadata.
                if (AnalysisMode)
                    return AnalysisPanel.CanShowDashboardPad;
                return SelectedTableControl != null && SelectedTableControl.CanShowTableMetadata;
            }
        }

        public void ShowTableMetadata()
        {
            if (AnalysisMode)
            {
                AnalysisPanel.ShowDashboardPad();
                return;
            }

            if (SelectedTableControl != null)
                SelectedTableControl.ShowTableMetadata();
        }

        public bool CanAddFilters
        {
            get { return AnalysisMode && AnalysisPanel.CanAddFilters; }
        }

        public void AddFilters()
        {
            if (CanAddFilters)
                AnalysisPanel.AddFilters();
        }

        public bool HasFiltersApplied
        {
            get { return AnalysisMode && AnalysisPanel.HasFiltersApplied(); }
        }

        /// <summary>
        /// Filter calls go straight to the analysis panel. UnselectFilterValue is the same call as
        /// AddOrSelectFilterValue with its last argument set to true.
        /// </summary>
        public bool CanUnselectFilterValue(string columnName, Cell cell)
        {
            return AnalysisPanel.CanUnselectFilterValue(columnName, cell);
        }

        public void AddOrSelectFilterValue(string columnName, int column, int row)
        {
            AnalysisPanel.AddOrSelectFilterValue(columnName, column, row, false);
        }

        public void UnselectFilterValue(string columnName, int column, int row)
        {
            AnalysisPanel.AddOrSelectFilterValue(columnName, column, row, true);
        }

        public IDataset OverrideDataset => SelectedTableControl?.OverrideDataset;

        /// <summary>
        /// The panel stores the mode. The setter also rebuilds the row layout and updates the app's
        /// analysis mode buttons.
        /// </summary>
        public AnalysisViewLayoutMode AnalysisViewLayoutMode
        {
            get { return AnalysisPanel.LayoutMode; }
            set
            {
                AnalysisPanel.LayoutMode = value;
                SetUpAnalysisLayout(value);
                AppControl.UpdateAnalysisModeButtons();
            }
        }

        /// <summary>
        /// Shows or hides the analysis panel row. DisplayOnlyData collapses it and its splitter to
        /// zero. Other modes give the workspace row at least 150 pixels and the panel at least 200,
        /// sized to the panel's saved height where it fits.
        /// </summary>
        private void SetUpAnalysisLayout(AnalysisViewLayoutMode layoutMode)
        {
            WpfUtil.SetVisibility(layoutMode != AnalysisViewLayoutMode.DisplayOnlyData, bdrAnalysis, splitterAnalysis);

            if (layoutMode == AnalysisViewLayoutMode.DisplayOnlyData)
            {
                rowAnalysis.Height = new GridLength(0);
                rowAnalysis.MinHeight = 0;
                rowSplitter.Height = new GridLength(0);
            }
            else
            {
                rowWorkspace.MinHeight = 150;

                // Example: ActualHeight 700, workspace minimum 150 and panel height 600 give 600 >
                // 550, so the row is set to 550. A panel height of 400 is used as is.
                if (AnalysisPanel.PanelHeight > this.ActualHeight - rowWorkspace.MinHeight)
                    rowAnalysis.Height = new GridLength(this.ActualHeight - rowWorkspace.MinHeight);
                else
                    rowAnalysis.Height = new GridLength(AnalysisPanel.PanelHeight);

                rowAnalysis.MinHeight = 200;

                rowSplitter.Height = GridLength.Auto;

                //Rather than rely on layout update events occuring, call Resize() directly.
                Resize(this.ActualWidth, this.ActualHeight);
            }
        }

        void AnalysisPanel_DataChanged(object sender, ObjectEventArgs<IDataset> e)
        {
            AppControl.ShowStatus(false);
        }

        void splitterAnalysis_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Pie charts in the panel are redrawn once a splitter drag ends, not on every drag
            // step.
            AnalysisPanel.RefreshPieCharts();
        }

        #endregion

        #region Diagram stuff

        public ModuleDiagramControl ModuleDiagram { get; private set; }

        /// <summary>
        /// Turning diagram mode on shows ModuleDiagram in bdrContainer and hides the selection bar.
        /// Turning it off puts the tab host back, with each control's canvas position reset from
        /// its model object. Setting the current value does nothing.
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
                    Loggers.Ui.Debug("Switching to diagram mode for {0}", Module.DisplayName);
                    bdrContainer.Child = ModuleDiagram;
                    WpfUtil.SetVisibility(false, SelectionBar);
                    // The diagram's group selection is cleared before it refreshes on entry.
                    ModuleDiagram.SelectedGroupControl = null;
                    ModuleDiagram.Refresh();
                }
                else
                {
                    Loggers.Ui.Debug("Switching off diagram mode for {0}", Module.DisplayName);
                    foreach (WorkspaceControl ws in TabControl.Workspaces)
                        foreach (WorkspaceObjectControl objCtl in ws.WorkspaceObjectControls)
                        {
                            // The diagram may have changed the model positions, so every control's
                            // Canvas.Left and Canvas.Top are reset from its model object before
                            // connectors are redrawn.
                            objCtl.SetValue(Canvas.LeftProperty, objCtl.ModelObject.Left);
                            objCtl.SetValue(Canvas.TopProperty, objCtl.ModelObject.Top);
                        }
                    CreateConnectors();
                    bdrContainer.Child = TabControl;
                    WpfUtil.SetVisibility(true, SelectionBar);
                }
            }
        }

        /// <summary>
        /// Refreshes the diagram only while it is shown.
        /// </summary>
        public void RefreshDiagram()
        {
            if (DiagramMode)
                ModuleDiagram.Refresh();
        }

        #endregion

        #region ReportTable stuff

        /// <summary>
        /// Routes report-tab selection changes through the same gatekeeper and SelectionChanged
        /// event as the workspace tabs, and updates status when report objects move or resize.
        /// </summary>
        void InitializeExtensions()
        {
            ReportTabControl.SelectionChanged += reportTabControl_SelectionChanged;
            ReportTabControl.SelectionChanging += reportTabControl_SelectionChanging;
            ReportTabControl.SelectedObjectChanging += reportTabControl_SelectedObjectChanging;
            ReportTabControl.SelectedObjectChanged += reportTabControl_SelectedObjectChanged;
            ReportTabControl.ObjectLocationSizeChanged += reportTabControl_ObjectLocationSizeChanged;
        }

        void reportTabControl_SelectionChanging(object sender, CancelObjectEventArgs e)
        {
            HandleSelectionChanging(e);
        }

        void reportTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionChanged();
        }

        void reportTabControl_SelectedObjectChanging(object sender, CancelObjectEventArgs e)
        {
            HandleSelectionChanging(e);
        }

        void reportTabControl_SelectedObjectChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        void reportTabControl_ObjectLocationSizeChanged(object sender, ObjectEventArgs e)
        {
            AppControl.ShowStatus(false);
        }

        /// <summary>
        /// Turning extensions mode on leaves analysis and diagram mode, shows the report tabs and
        /// loads them from the current module's report. Turning it off puts the tab host back.
        /// Setting the current value does nothing.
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
                    Loggers.Ui.Debug("Switching to extensions mode for {0}", Module.DisplayName);
                    // Analysis mode is switched off first, while it can still restore the tab
                    // view, and then diagram mode, before report tabs take over bdrContainer.
                    AnalysisMode = false;
                    DiagramMode = false;
                    bdrContainer.Child = ReportTabControl;
                    WpfUtil.SetVisibility(false, SelectionBar);
                    SideBar.UpdateVisibility();

                    ReportTabControl.InitializeReportTabs(Module.Report);
                }
                else
                {
                    Loggers.Ui.Debug("Switching off extensions mode for {0}", Module.DisplayName);
                    bdrContainer.Child = TabControl;
                    WpfUtil.SetVisibility(true, SelectionBar);
                }
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Applies saved settings: side bar state and width, module bar state, column bar options
        /// and the diagram's own settings.
        /// </summary>
        public void ReadSettings()
        {
            IsSideBarExpanded = Global.Configuration.ShowSideBar;
            if (IsSideBarExpanded)
            {
                // The saved width string is converted to a GridLength and applied only while the
                // bar starts expanded.
                ConfigurationUtil.SetGridLengthFromString(Global.Configuration.SideBarWidth, gridLength => colSideBar.Width = gridLength);
            }
            else
            {
                // A bar that starts collapsed forgets any saved width, so its next expansion uses
                // SideBarMinWidth.
                _savedSideBarWidth = null;
            }

            ModuleBar.IsExpanded = Global.Configuration.ShowModuleBar;

            ColumnBar.AggregationType = Global.Configuration.ColumnBarAggregationType;
            ColumnBar.AutoProfileColumn = Global.Configuration.Preferences.AutoProfileColumn;
            ModuleDiagram.ReadSettings();
        }

        public void SaveSettings()
        {
            // In analysis mode the bar is force-collapsed, so the state from before analysis mode
            // is saved instead of the current one.
            Global.Configuration.ShowSideBar = AnalysisMode ? _wasSideBarExpandedBeforeAnalysisMode : IsSideBarExpanded;
            // The width is saved only while expanded. A collapsed column holds the 9-pixel strip
            // width, which would be a wrong width to restore.
            if (IsSideBarExpanded)
                Global.Configuration.SideBarWidth = ConfigurationUtil.GridLengthToString(colSideBar.Width);

            Global.Configuration.ShowModuleBar = ModuleBar.IsExpanded;

            Global.Configuration.ColumnBarAggregationType = ColumnBar.AggregationType;
            ModuleDiagram.SaveSettings();
        }

        #endregion

        /// <summary>
        /// Raised by ExpandSideBar after the column is restored, for listeners outside this
        /// control.
        /// </summary>
        public event EventHandler SideBarExpanded;
        protected virtual void OnSideBarExpanded()
        {
            SideBarExpanded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by CollapseSideBar after the column is shrunk to the strip.
        /// </summary>
        public event EventHandler SideBarCollapsed;
        protected virtual void OnSideBarCollapsed()
        {
            SideBarCollapsed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised after the side bar has moved into the content panel in sideBar_ExtenderShown.
        /// </summary>
        public event EventHandler SideBarExtenderShown;
        protected virtual void OnSideBarExtenderShown()
        {
            SideBarExtenderShown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised after the side bar has returned to its own grid in sideBar_ExtenderHidden.
        /// </summary>
        public event EventHandler SideBarExtenderHidden;
        protected virtual void OnSideBarExtenderHidden()
        {
            SideBarExtenderHidden?.Invoke(this, EventArgs.Empty);
        }
    }
}
