using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.Controls.Workspace;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;


namespace App.Views
{
    internal sealed partial class WorkspaceView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The MainView through which the project, presenter, status bar and mode switches are
        /// reached. It stays null until SetProjectHost runs, and until then GetProject and
        /// GetModule return null.
        /// </summary>
        private MainView projectHost;
        /// <summary>
        /// The canvas whose pages supply every lookup in this class. SetModuleCanvas moves the
        /// event subscriptions when it is replaced, and nearly every page walk dereferences it
        /// without a null check.
        /// </summary>
        private ModuleCanvas moduleCanvas;
        /// <summary>
        /// The width captured by HideSideBar and restored by ShowSideBar. LoadSideBarSettings
        /// clears it when the side bar starts hidden, and ShowSideBar then falls back to 360
        /// pixels.
        /// </summary>
        private System.Nullable<System.Windows.GridLength> savedSideBarWidth;
        /// <summary>
        /// Page-edit mode flag. SetEditingPage sets it before doing any other work, so calls made
        /// while entering or leaving the mode already see the new value.
        /// </summary>
        private bool isEditingPage;
        /// <summary>
        /// The page that was active when page editing began. GetEditingControl reads from this page
        /// rather than from the current selection, so the edited control stays fixed even if the
        /// selected page changes.
        /// </summary>
        private WorkspacePage editedPage;
        /// <summary>
        /// Side bar visibility at the moment page editing began. Entering edit mode hides the side
        /// bar; leaving restores it from this flag, and SaveSideBarSettings saves this flag instead
        /// of the current, forced-hidden state.
        /// </summary>
        private bool sideBarWasShown;
        /// <summary>
        /// Module editor state at the moment page editing began. Entering edit mode closes the
        /// editor, and leaving calls EnterEditMode on the host again when this flag is set.
        /// </summary>
        private bool moduleEditorWasOpen;
        private bool isModuleEditorOpen;
        /// <summary>
        /// Created once in the constructor and never replaced. SetModuleEditorOpen swaps it into
        /// and out of contentBorder.
        /// </summary>
        private ModuleEditor moduleEditor;
        private bool isReportOpen;
        /// <summary>
        /// Backing delegate for the side-bar-shown notification. AddSideBarShownHandler and
        /// RemoveSideBarShownHandler update it, and RaiseSideBarShown invokes it.
        /// </summary>
        private System.EventHandler sideBarShown;
        /// <summary>
        /// Backing delegate for the side-bar-hidden notification, kept the same way as sideBarShown
        /// through its own add and remove methods.
        /// </summary>
        private System.EventHandler sideBarHidden;
        /// <summary>
        /// The report view, created at field initialisation so SubscribeReport in the constructor
        /// can attach to it before any host or canvas exists.
        /// </summary>
        private DataService report = new DataService();

        /// <summary>
        /// InitializeComponent must run first so the named XAML parts (columns, panels, bars)
        /// exist. The module editor receives this view, and the report handlers are attached
        /// exactly once here. The canvas and project host are supplied later by their setters.
        /// </summary>
        public WorkspaceView()
            : base()
        {
            this.InitializeComponent();
            this.SetModuleEditor(new ModuleEditor(this));
            this.SubscribeReport();
        }

        /// <summary>
        /// Any size change re-clamps the side bar and the table row to the new size.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.LimitPanelSizes(e.NewSize.Width, e.NewSize.Height);
        }

        /// <summary>
        /// Caps the side bar so the fixed columns keep their space, and while a page is edited with
        /// a visible panel, caps the table row as well. For example, with width 1200, a splitter of
        /// 2, minimumColumn.MinWidth of 300 and a side column of 40, the side bar may be at most
        /// 1200 - 2 - 300 - 40 - 20 = 838 wide; a side bar currently 900 wide is cut to 838.
        /// </summary>
        private void LimitPanelSizes(double width, double height)
        {
            // Zero or negative sizes occur before the first layout pass. Clamping then would force
            // the side bar and table row down to zero, so the method does nothing.
            if ((width <= 0) || (height <= 0))
            {
                return;
            }
            // Math.Max keeps the limit at zero when the window is narrower than the fixed columns
            // plus the 20-pixel margin.
            double maxSideBarWidth = Math.Max(0, width - this.splitterColumn.ActualWidth - this.minimumColumn.MinWidth - this.sideColumn.ActualWidth - 20);
            this.sideBarColumn.MaxWidth = maxSideBarWidth;
            if (this.sideBarColumn.ActualWidth > maxSideBarWidth)
            {
                // The explicit Width is lowered to match the new MaxWidth, so the stored width
                // that SaveSideBarSettings later writes out never exceeds the limit.
                this.sideBarColumn.Width = new System.Windows.GridLength(maxSideBarWidth);
            }
            // The table row matters only while a page is edited with a metadata panel mode other
            // than None. Outside that case the row is either collapsed or auto-sized.
            if (this.IsEditingPage())
            {
                if (this.GetPanelMode() != ViewMode.None)
                {
                    // Leaves 150 pixels plus the column bar height for the rest of the view. With
                    // height 800 and a column bar 30 high, the table row is capped at 620.
                    double maxTableHeight = Math.Max(0, height - this.columnBar.ActualHeight - 150);
                    this.tableRow.MaxHeight = maxTableHeight;
                    if (this.tableRow.ActualHeight > maxTableHeight)
                    {
                        this.tableRow.Height = new System.Windows.GridLength(maxTableHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Draws only a bottom border on the side bar, 1 pixel or none, and passes the same flag to
        /// resizeHandle.vzr so the handle and the bar stay consistent.
        /// </summary>
        public void SetSideBarBorder(bool hasBorder)
        {
            this.resizeHandle.vzr(hasBorder);
            this.sideBar.BorderThickness = new System.Windows.Thickness(0, 0, 0, hasBorder ? 1 : 0);
        }

        public MainView GetProjectHost()
        {
            return this.projectHost;
        }

        /// <summary>
        /// Must be called before most public members, since they reach the project, presenter and
        /// status bar through this host without null checks.
        /// </summary>
        public void SetProjectHost(MainView host)
        {
            this.projectHost = host;
        }

        /// <summary>
        /// Returns null when no host is set or the host has no project, so GetModule and
        /// IsCalculatingActions can test for null safely.
        /// </summary>
        public global::Morph.CSContracts.Project GetProject()
        {
            return this.GetProjectHost()?.GetProject();
        }

        /// <summary>
        /// Returns the project's SelectedModule, or null. Many edit methods read
        /// GetModule().AutoRun directly, so those paths need a selected module.
        /// </summary>
        public global::Morph.CSContracts.Module GetModule()
        {
            return this.GetProject()?.SelectedModule;
        }

        public ModuleCanvas GetModuleCanvas()
        {
            return this.moduleCanvas;
        }

        /// <summary>
        /// Removes the handlers from the old canvas before replacing it, so the old canvas no
        /// longer drives selection here. The new canvas goes into contentBorder only when the
        /// module editor is closed, because the editor occupies that slot;
        /// SetModuleEditorOpen(false) puts the canvas back later. A null canvas is accepted and
        /// simply leaves no subscriptions.
        /// </summary>
        public void SetModuleCanvas(ModuleCanvas canvas)
        {
            if (this.moduleCanvas != null)
            {
                this.UnsubscribeCanvas(this.moduleCanvas);
            }
            this.moduleCanvas = canvas;
            if (!this.isModuleEditorOpen)
            {
                this.contentBorder.Child = this.moduleCanvas;
            }
            if (this.moduleCanvas != null)
            {
                this.SubscribeCanvas(this.moduleCanvas);
            }
        }

        /// <summary>
        /// Paired with UnsubscribeCanvas: hsl registers the object-selecting handler and hsm
        /// removes it, so the two must be called on the same canvas instance.
        /// </summary>
        public void SubscribeCanvas(ModuleCanvas canvas)
        {
            canvas.hsl(this.OnCanvasObjectSelecting);
            canvas.SelectionChanged += this.OnCanvasSelectionChanged;
        }

        public void UnsubscribeCanvas(ModuleCanvas canvas)
        {
            canvas.hsm(this.OnCanvasObjectSelecting);
            canvas.SelectionChanged -= this.OnCanvasSelectionChanged;
        }

        /// <summary>
        /// Attaches four handlers to the WorkspacePage returned by host.lae(): object selecting,
        /// selection changed, renaming and action requests. UnsubscribePage removes the same four
        /// with agfi, agfk, agfm and agfq, and must be given the same host.
        /// </summary>
        public void SubscribePage(GroupHost host)
        {
            WorkspacePage page = host.lae();
            page.agfh(this.OnPageObjectSelecting);
            page.agfj(this.OnPageSelectionChanged);
            page.agfl(this.OnObjectRenaming);
            page.agfp(this.OnPageActionRequested);
        }

        public void UnsubscribePage(GroupHost host)
        {
            WorkspacePage page = host.lae();
            page.agfi(this.OnPageObjectSelecting);
            page.agfk(this.OnPageSelectionChanged);
            page.agfm(this.OnObjectRenaming);
            page.agfq(this.OnPageActionRequested);
        }

        /// <summary>
        /// Canvas, page and report selection requests all go to ResolveObjectSelection, so the
        /// action panel is consulted the same way whatever the source.
        /// </summary>
        private void OnCanvasObjectSelecting(object sender, CancelObjectEventArgs e)
        {
            this.ResolveObjectSelection(e);
        }

        /// <summary>
        /// When the canvas has a selected page host (ijq is not null), the active page's charts are
        /// refreshed once and agci(true) is called; whenever agch returns true the chart refresh is
        /// skipped. Content-changed is raised only in that case, while the presenter call dnj and
        /// the column bar update run on every selection change, even with no page selected.
        /// </summary>
        private void OnCanvasSelectionChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.GetModuleCanvas().ijq() != null)
            {
                if (!this.GetActivePage().agch())
                {
                    this.GetActivePage().agdv().ForEach(chart => chart.Refresh());
                    this.GetActivePage().agci(true);
                }
                this.RaiseContentChanged();
            }
            this.GetProjectHost().GetPresenter().dnj();
            this.columnBar.usb(this.GetSelectedTableControl());
        }

        private void OnPageObjectSelecting(object sender, CancelObjectEventArgs e)
        {
            this.ResolveObjectSelection(e);
        }

        /// <summary>
        /// A selection change inside a page rebinds the column bar to the now-selected table
        /// control (or to null), updates the metadata panel when a page is being edited, and
        /// notifies ContentChanged listeners.
        /// </summary>
        private void OnPageSelectionChanged(object sender, global::System.EventArgs e)
        {
            this.columnBar.usb(this.GetSelectedTableControl());
            this.RefreshMetadataPanel();
            this.RaiseContentChanged();
        }

        /// <summary>
        /// Sets Cancel when ApplyModelObjectName returns false, that is for a null model object or
        /// a failed rename. A blank new name returns true, so the rename is not cancelled, although
        /// ApplyModelObjectName applies no change for it.
        /// </summary>
        private void OnObjectRenaming(object sender, NoteEventArgs e)
        {
            e.Cancel = !this.ApplyModelObjectName(e.Object as ModelObject, e.gcv());
        }

        /// <summary>
        /// Passes the page's action request unchanged to this view's ActionRequested listeners.
        /// </summary>
        private void OnPageActionRequested(object sender, ActionEventArgs e)
        {
            RaiseActionRequested(e);
        }

        /// <summary>
        /// Keeps the side bar's bottom border in step with the action panel's layout, as reported
        /// by actionPanel.xat().
        /// </summary>
        void OnActionPanelLayoutChanged(object sender, global::System.EventArgs e)
        {
            SetSideBarBorder(actionPanel.xat());
        }

        /// <summary>
        /// Only the status bar depends on the panel state here; false is passed to
        /// RefreshStatusBar.
        /// </summary>
        void OnActionPanelStateChanged(object sender, global::System.EventArgs e)
        {
            GetProjectHost().RefreshStatusBar(false);
        }

        /// <summary>
        /// Docking moves the action panel out of contentGrid into mainPanel, where it takes the
        /// place of canvasGrid. OnActionPanelUndockRequested reverses this, so the two must
        /// alternate to keep each element in exactly one parent.
        /// </summary>
        void OnActionPanelDockRequested(object sender, global::System.EventArgs e)
        {
            contentGrid.Children.Remove(actionPanel);
            mainPanel.Children.Remove(canvasGrid);
            mainPanel.Children.Add(actionPanel);
            RaiseActionPanelDocked();
        }

        /// <summary>
        /// Restores canvasGrid to mainPanel and puts the action panel back into contentGrid at row
        /// 0, column 0, spanning one cell.
        /// </summary>
        void OnActionPanelUndockRequested(object sender, global::System.EventArgs e)
        {
            mainPanel.Children.Remove(actionPanel);
            mainPanel.Children.Add(canvasGrid);
            WpfUtil.AddToGrid(actionPanel, contentGrid, 0, 0, 1, 1);
            RaiseActionPanelUndocked();
        }

        /// <summary>
        /// UpdateLayout forces a measure and arrange pass, so the ActualWidth values that
        /// LimitPanelSizes subtracts already reflect the new side bar size.
        /// </summary>
        void OnSideBarResized(object sender, global::System.EventArgs e)
        {
            this.UpdateLayout();
            this.LimitPanelSizes(this.ActualWidth, this.ActualHeight);
        }

        /// <summary>
        /// Same as OnSideBarResized: the layout pass makes columnBar.ActualHeight current before
        /// the table row limit is computed from it.
        /// </summary>
        void OnColumnBarResized(object sender, global::System.EventArgs e)
        {
            this.UpdateLayout();
            this.LimitPanelSizes(this.ActualWidth, this.ActualHeight);
        }

        /// <summary>
        /// Editing needs an active page whose agcj() is not null. While a page is already being
        /// edited, only a table control qualifies, and the report and module editor modes block
        /// editing entirely.
        /// </summary>
        public bool CanEditCurrentPage()
        {
            if (this.GetActivePage() == null || this.GetActivePage().agcj() == null)
            {
                return false;
            }
            if (this.IsEditingPage() && !(this.GetEditingControl() is WorkspaceTableControl))
            {
                return false;
            }
            if (this.IsReportOpen() || this.IsModuleEditorOpen())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the split layout when the host's side panel is collapsed, so the action panel has
        /// room. The action selection is cleared between actionPanel.wzk(true) and wzk(false); then
        /// wzs receives the start flag and the side bar is shown. Nothing happens when
        /// CanEditCurrentPage is false.
        /// </summary>
        public void BeginActionEdit(bool start)
        {
            if (this.CanEditCurrentPage())
            {
                if (this.GetProjectHost().IsSidePanelCollapsed())
                {
                    this.GetProjectHost().ShowSplitLayout(true);
                }
                this.actionPanel.wzk(true);
                this.SetActionSelected(false);
                this.actionPanel.wzk(false);
                this.actionPanel.wzs(start);
                this.SetSideBarShown(true);
            }
        }

        /// <summary>
        /// Walks every page (ijt), every table control on it (agdu) and every action button of
        /// those controls, applying ActionValueFormatter.cfo and cfp to each. Its cost grows with
        /// the total number of buttons, and most edit methods call it after changing actions.
        /// </summary>
        public void RefreshActionButtons()
        {
            foreach (WorkspacePage page in this.GetModuleCanvas().ijt())
            {
                foreach (WorkspaceTableControl tableControl in page.agdu())
                {
                    foreach (ActionButton button in tableControl.ActionButtons)
                    {
                        ActionValueFormatter.cfo(button);
                        ActionValueFormatter.cfp(button);
                    }
                }
            }
        }

        /// <summary>
        /// Updates every view of one changed action. Chart and cross-table actions refresh their
        /// object's control and the action panel when the panel shows that object. Other actions
        /// update their button, refresh the table when the action is active or related to an active
        /// side-effecting action, refresh open popups and the action panel. Afterwards, for all
        /// kinds, the report is refreshed when the action is its parent's last action, and the
        /// metadata panel when the action is the active one.
        /// </summary>
        public void OnActionChanged(ActionBase action, bool refreshPanel, bool updatePanel)
        {
            ChartAction chartAction = action as ChartAction;
            if (chartAction != null)
            {
                this.FindControlFor(chartAction.Chart)?.Refresh();
                // The panel is refreshed only when actionPanel.xal() is true and the chart
                // returned by xba().agwg() is this action's chart.
                if ((this.actionPanel.xal() && (this.actionPanel.xba().agwg() == chartAction.Chart)))
                {
                    this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
                }
            }
            else
            {
                CrossTableAction crossTableAction = action as CrossTableAction;
                if (crossTableAction != null)
                {
                    this.FindControlFor(crossTableAction.CrossTable)?.Refresh();
                    // Same check for cross tables, using xas() and the cross table returned by
                    // xbb().mtz().
                    if ((this.actionPanel.xas() && (this.actionPanel.xbb().mtz() == crossTableAction.CrossTable)))
                    {
                        this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
                    }
                }
                else
                {
                    // The table may have no control on the canvas; in that case the button and
                    // popup updates are skipped and only the action panel step below runs.
                    WorkspaceTableControl tableControl = this.FindTableControl(action.Table);
                    if (tableControl != null)
                    {
                        ActionButton button = tableControl.FindActionButton(action);
                        if (button != null)
                        {
                            ActionValueFormatter.cfo(button);
                            // The button image is replaced only when ActionImageProvider.jej
                            // accepts the action; otherwise the current image stays.
                            if (ActionImageProvider.jej(action))
                            {
                                button.Image = ActionImageProvider.jem(action);
                            }
                            // Changing the active action refreshes its table. When that table is
                            // also the selected one, the presenter's dnj and dni are called as
                            // well.
                            if (action == tableControl.ActiveAction)
                            {
                                tableControl.Refresh();
                                if (tableControl == this.GetSelectedTableControl())
                                {
                                    this.GetProjectHost().GetPresenter().dnj();
                                    this.GetProjectHost().GetPresenter().dni();
                                }
                            }
                            else
                            {
                                // A non-active action still forces a refresh when the table's
                                // active action has CausesSideEffects and ModelOperations.lfo
                                // holds for the pair. Only dni is called on the presenter in this
                                // case.
                                if ((tableControl.ActiveAction.CausesSideEffects && ModelOperations.lfo(action, tableControl.ActiveAction)))
                                {
                                    tableControl.Refresh();
                                    if (tableControl == this.GetSelectedTableControl())
                                    {
                                        this.GetProjectHost().GetPresenter().dni();
                                    }
                                }
                            }
                            // A single popup is shared by all action buttons, so it is refreshed
                            // only when it is open and showing this very action.
                            ActionPopup popup = ActionButton.GetSharedPopup();
                            if ((popup != null && (popup.IsOpen && (popup.Action == action))))
                            {
                                popup.eeb();
                            }
                        }
                        // The module editor uses DerivePopup and the workspace uses EditorPopup.
                        // The derive popup is refreshed only for the table's LastAction, when the
                        // editor's afuk finds the table and the popup is open on that table.
                        if (this.IsModuleEditorOpen())
                        {
                            if ((action == ((ModelObject)action.Table).LastAction && (this.GetModuleEditor().afuk(action.Table) != null && (DerivePopup.rtb() != null && (DerivePopup.rtb().IsOpen && (DerivePopup.rtb().ModelObject == action.Table))))))
                            {
                                DerivePopup.rtb().heq();
                            }
                        }
                        else
                        {
                            if (((EditorPopup.ixs() != null) && EditorPopup.ixs().IsOpen && (EditorPopup.ixs().ModelObject == action.Table)))
                            {
                                EditorPopup.ixs().heq();
                            }
                        }
                    }
                    // updatePanel gates the action panel update, and refreshPanel is passed
                    // through to it. When the panel shows this action and also a side-effecting
                    // action that lfo relates to it, the refresh call runs twice.
                    if ((this.actionPanel.xak() && updatePanel))
                    {
                        if (this.actionPanel.xaw().Action == action)
                        {
                            this.actionPanel.xaw().__nbfc3efa37ac63ac08b12aea8(refreshPanel);
                        }
                        if ((this.actionPanel.xaw().Action.CausesSideEffects && ModelOperations.lfo(action, this.actionPanel.xaw().Action)))
                        {
                            this.actionPanel.xaw().__nbfc3efa37ac63ac08b12aea8(refreshPanel);
                        }
                    }
                }
            }
            // The report is updated only for the last action of the action's Parent, which must
            // not be null here; dva receives that parent.
            if (this.IsReportOpen() && action == action.Parent.LastAction)
            {
                this.GetReport().dva(action.Parent);
            }
            // RefreshMetadataPanel itself does nothing outside page-edit mode, so this matters
            // only while a page is being edited.
            if (this.GetActiveAction() == action)
            {
                this.RefreshMetadataPanel();
            }
        }

        /// <summary>
        /// While a page is being edited the pages are left as they are; every page's agfd runs only
        /// in the normal workspace state.
        /// </summary>
        public void RefreshPages()
        {
            if (!this.IsEditingPage())
            {
                foreach (WorkspacePage page in this.GetModuleCanvas().ijt())
                {
                    page.agfd();
                }
            }
        }

        /// <summary>
        /// Calls Refresh on every workspace object control (agdx) of every page, which makes it the
        /// broadest refresh used after model changes.
        /// </summary>
        public void RefreshWorkspaceObjects()
        {
            foreach (WorkspacePage page in this.GetModuleCanvas().ijt())
            {
                foreach (WorkspaceObjectControl control in page.agdx())
                {
                    control.Refresh();
                }
            }
        }

        /// <summary>
        /// dub is called on the report only while it is open; the closed report is left untouched.
        /// </summary>
        public void RefreshReport()
        {
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
        }

        /// <summary>
        /// First collects each control that uses any of the given meta columns, then refreshes each
        /// control once. For example, with three meta columns and a control using two of them, the
        /// control is added once and refreshed once. Table controls get DataGrid.ajgh() instead of
        /// a full Refresh. metaColumns is enumerated again for every control, so a lazy sequence is
        /// re-evaluated each time.
        /// </summary>
        public void RefreshMetaColumns(IEnumerable<MetaColumn> metaColumns)
        {
            HashSet<WorkspaceObjectControl> affected = new HashSet<WorkspaceObjectControl>();
            foreach (WorkspacePage page in this.GetModuleCanvas().ijt())
            {
                foreach (WorkspaceObjectControl control in page.agdx())
                {
                    foreach (MetaColumn metaColumn in metaColumns)
                    {
                        if ((control.UsesMetaColumn(metaColumn) && !affected.Contains(control)))
                        {
                            affected.Add(control);
                        }
                    }
                }
            }
            foreach (WorkspaceObjectControl control in affected)
            {
                WorkspaceTableControl tableControl = control as WorkspaceTableControl;
                if (tableControl != null)
                {
                    tableControl.DataGrid.ajgh();
                }
                else
                {
                    control.Refresh();
                }
            }
        }

        /// <summary>
        /// After the controls, the presenter's dmq() result, when not null, gets adha().
        /// </summary>
        public void RefreshMetaColumnsAndReport(IEnumerable<MetaColumn> metaColumns)
        {
            this.RefreshMetaColumns(metaColumns);
            this.GetProjectHost().GetPresenter().dmq()?.adha();
        }

        /// <summary>
        /// The canvas receives the meta column through ijy, and the presenter is informed through
        /// dnk.
        /// </summary>
        public void AddMetaColumn(MetaColumn metaColumn)
        {
            this.GetModuleCanvas().ijy(metaColumn);
            this.GetProjectHost().GetPresenter().dnk(metaColumn);
        }

        /// <summary>
        /// Calls agea on every page of the canvas.
        /// </summary>
        public void ResetPages()
        {
            foreach (WorkspacePage page in this.GetModuleCanvas().ijt())
            {
                page.agea();
            }
        }

        /// <summary>
        /// A null action is ignored. Otherwise the actions that depend on this one in its module
        /// are invalidated, then the object controls, buttons, the host's action and error
        /// counters, the metadata panel and an open report are refreshed. Nothing is run here;
        /// RunActionWithAutoRun and RunValidAction add the run step.
        /// </summary>
        public void InvalidateAction(ActionBase action)
        {
            if (action == null)
            {
                return;
            }
            ModelServices.InvalidateDependentActions(action.Module, action);
            this.RefreshWorkspaceObjects();
            this.RefreshActionButtons();
            this.GetProjectHost().RefreshActionCounter(true);
            this.GetProjectHost().RefreshErrorCounts(true);
            this.RefreshMetadataPanel();
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
        }

        /// <summary>
        /// Invalidates, then starts a run with btf only when the selected module has AutoRun set;
        /// GetModule must not be null here.
        /// </summary>
        public void RunActionWithAutoRun(ActionBase action)
        {
            this.InvalidateAction(action);
            if (this.GetModule().AutoRun)
            {
                AutoRunService.btf();
            }
        }

        /// <summary>
        /// Calls hre on both the canvas and the report, so both need to exist.
        /// </summary>
        public void ReloadWorkspace()
        {
            this.GetModuleCanvas().hre();
            this.GetReport().hre();
        }

        public void ClearPageSelection()
        {
            this.GetActivePage()?.ageb();
        }

        /// <summary>
        /// With no active page there is nothing to close, so the answer is true; otherwise the
        /// page's agec decides.
        /// </summary>
        public bool CanClosePage()
        {
            return this.GetActivePage() == null || this.GetActivePage().agec();
        }

        /// <summary>
        /// Needs an active page; ResolveObjectSelection reaches this when the selection target is
        /// an EditorPopup.
        /// </summary>
        public void AddPopupToPage(EditorPopup popup)
        {
            this.GetActivePage().agfg(popup);
        }

        /// <summary>
        /// Scrolls to the active action's button when it is visible. When the button is not
        /// visible, the whole table control is brought into view instead. Nothing happens without a
        /// selected table control or active button.
        /// </summary>
        private void BringActiveActionIntoView()
        {
            if ((this.GetSelectedTableControl() != null && this.GetSelectedTableControl().ActiveActionButton != null))
            {
                if (this.GetSelectedTableControl().ActiveActionButton.IsVisible)
                {
                    this.GetSelectedTableControl().ActiveActionButton.BringIntoView();
                }
                else
                {
                    this.GetSelectedTableControl().BringIntoView();
                }
            }
        }

        /// <summary>
        /// Navigates to an action. Actions outside the project produce a message and false.
        /// Otherwise the module editor and report preview are left, the module bar switches to the
        /// action's module, and page editing ends when it is on another object. When the action is
        /// already shown the method returns early; otherwise the action panel may veto with an
        /// explicit false, and the owning chart, cross table or table is selected. Any exception is
        /// reported through AppShell.ktc and gives false.
        /// </summary>
        public bool TryShowAction(ActionBase action)
        {
            if (action == null)
            {
                return false;
            }
            try
            {
                if (!MorphUtil.ActionBelongsToModel(action, this.GetProject()))
                {
                    // The message joins a looked-up prefix with the action's LongDisplayName and
                    // adds a looked-up suffix only when the text does not already end with it.
                    ErrorReporter.jqt(StringUtil.AppendIfNotEndsWith(StringLookup.beh(-1811282113) + action.LongDisplayName, StringLookup.beh(-1811197370), false), this);
                    return false;
                }
                if (this.IsModuleEditorOpen())
                {
                    this.GetProjectHost().ExitEditMode();
                }
                this.moduleBar.mae(action.Module);
                if (this.IsReportOpen())
                {
                    this.GetProjectHost().ExitPreviewMode();
                }
                // Page editing continues only when the selected model object is the action's own
                // chart, cross table or table. For example, while table A is being edited, showing
                // an action of table B calls SetEditingPage(false).
                if (this.IsEditingPage())
                {
                    ChartAction editedChartAction = action as ChartAction;
                    if (editedChartAction != null && this.GetSelectedModelObject() != editedChartAction.Chart)
                    {
                        this.SetEditingPage(false);
                    }
                    else
                    {
                        CrossTableAction editedCrossTableAction = action as CrossTableAction;
                        if (editedCrossTableAction != null && this.GetSelectedModelObject() != editedCrossTableAction.CrossTable)
                        {
                            this.SetEditingPage(false);
                        }
                        else if (editedChartAction == null && editedCrossTableAction == null && this.GetSelectedModelObject() != action.Table)
                        {
                            this.SetEditingPage(false);
                        }
                    }
                }
                // When the action is already active and selected, the view only scrolls to it and
                // calls actionPanel.wzx, without asking the panel for permission.
                if (this.GetActiveAction() == action && this.IsActionSelected())
                {
                    this.BringActiveActionIntoView();
                    this.actionPanel.wzx();
                    return true;
                }
                // Chart and cross-table actions have no per-action selection; selecting their
                // object is enough, so an already selected object means the action is shown.
                ChartAction chartAction = action as ChartAction;
                if (chartAction != null && this.GetSelectedModelObject() == chartAction.Chart)
                {
                    return true;
                }
                CrossTableAction crossTableAction = action as CrossTableAction;
                if (crossTableAction != null && this.GetSelectedModelObject() == crossTableAction.CrossTable)
                {
                    return true;
                }
                // The panel's answer is a nullable bool, and only an explicit false stops the
                // navigation; null and true both continue.
                if (this.actionPanel.__n538fefac94d543018aac3e1f(true) == false)
                {
                    return false;
                }
                if (chartAction != null)
                {
                    this.SelectControl(this.FindControlFor(chartAction.Chart));
                    this.GetSelectedControl().BringIntoView();
                }
                else if (crossTableAction != null)
                {
                    this.SelectControl(this.FindControlFor(crossTableAction.CrossTable));
                    this.GetSelectedControl().BringIntoView();
                }
                else
                {
                    // Table actions need two steps: the table control is selected first, then the
                    // action is made active with select true and scrolled into view.
                    this.SelectControl(this.FindTableControl(action.Table));
                    this.SelectAction(action, true);
                    this.BringActiveActionIntoView();
                }
                return true;
            }
            catch (global::System.Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811282144));
                return false;
            }
        }

        /// <summary>
        /// Leaves report preview first. An object that is already selected returns true without
        /// consulting the action panel. When FindControlFor finds no control, SelectControl
        /// receives null and only clears the selection on the current page.
        /// </summary>
        public bool TryShowModelObject(ModelObject modelObject)
        {
            if (this.IsReportOpen())
            {
                this.GetProjectHost().ExitPreviewMode();
            }
            if (this.GetSelectedModelObject() == modelObject)
            {
                return true;
            }
            if (this.actionPanel.__n538fefac94d543018aac3e1f(true) == false)
            {
                return false;
            }
            this.SelectControl(this.FindControlFor(modelObject));
            return true;
        }

        /// <summary>
        /// True while the selected module has actions whose results are not all calculated; false
        /// when there is no module.
        /// </summary>
        public bool IsCalculatingActions()
        {
            return (this.GetModule() != null && !this.GetModule().AllActionsCalculated);
        }

        public bool CanRunSelectedAction()
        {
            return (this.GetActiveAction() != null && !this.GetActiveAction().IsDisabled);
        }

        public void RunSelectedAction()
        {
            this.RunValidAction(this.GetActiveAction());
        }

        /// <summary>
        /// Null and disabled actions are ignored. An action whose output is already valid is first
        /// invalidated together with its dependents, then handed to AutoRunService.bte.
        /// </summary>
        public void RunValidAction(ActionBase action)
        {
            if ((action == null || action.IsDisabled))
            {
                return;
            }
            ErrorLogger.kdn(action);
            if (action.IsOutputValid)
            {
                this.InvalidateAction(action);
            }
            AutoRunService.bte(action);
        }

        /// <summary>
        /// Needs a module with at least one action (CollectionTools.bdu), actionPanel.xae() false,
        /// and neither the report nor the module editor open.
        /// </summary>
        public bool CanShowActionDetails()
        {
            return (this.GetModule() != null && CollectionTools.bdu(this.GetModule().Actions) && (!(this.actionPanel.xae()) && (!(this.IsReportOpen()) && !(this.IsModuleEditorOpen()))));
        }

        public bool CanFitActionColumns()
        {
            return (this.GetSelectedTableControl() != null && this.GetSelectedTableControl().CanFitColumns);
        }

        /// <summary>
        /// Returns the control from the first page that has one for the object, or null.
        /// SingleOrDefault throws when a single page holds two controls for the same object.
        /// </summary>
        public WorkspaceObjectControl FindControlFor(ModelObject modelObject)
        {
            WorkspaceObjectControl found = null;
            foreach (WorkspacePage page in this.GetModuleCanvas().ijt())
            {
                found = page.agdx().SingleOrDefault(control => control.ModelObject == modelObject);
                if (found != null)
                {
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Returns null both when the object has no control and when its control is not a
        /// WorkspaceTableControl.
        /// </summary>
        public WorkspaceTableControl FindTableControl(Table table)
        {
            return this.FindControlFor(table) as WorkspaceTableControl;
        }

        /// <summary>
        /// Returns the first page holding a control for the object, or null. Several move methods
        /// dereference the result directly, so the object must be on the canvas.
        /// </summary>
        public WorkspacePage FindPageFor(ModelObject modelObject)
        {
            WorkspacePage found = null;
            foreach (WorkspacePage page in this.GetModuleCanvas().ijt())
            {
                if (page.agdx().Any(control => control.ModelObject == modelObject))
                {
                    found = page;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// SingleOrDefault returns null for a group with no page and throws if two pages report the
        /// same group through agcj.
        /// </summary>
        public WorkspacePage FindPageForGroup(global::Morph.CSContracts.Group group)
        {
            return this.GetModuleCanvas().ijt().SingleOrDefault(page => page.agcj() == group);
        }

        /// <summary>
        /// Collects, page by page, the chart views whose aboq() chart uses the table as
        /// SourceTable. The result follows page order and is empty, not null, when no chart
        /// matches.
        /// </summary>
        public List<ChartView> FindChartsFromTable(Table table)
        {
            List<ChartView> charts = new List<ChartView>();
            foreach (WorkspacePage page in this.GetModuleCanvas().ijt())
            {
                IEnumerable<ChartView> matching = page.agdv().Where(chart => chart.aboq().SourceTable == table);
                if (matching.Any())
                {
                    charts.AddRange(matching);
                }
            }
            return charts;
        }

        public GroupHost GetSelectedPage()
        {
            return this.GetModuleCanvas().ijq();
        }

        public void SetSelectedPage(GroupHost host)
        {
            this.GetModuleCanvas().ijr(host);
        }

        /// <summary>
        /// Null when there is no canvas or the canvas has no selected page host; many callers
        /// dereference the result only after such a check.
        /// </summary>
        public WorkspacePage GetActivePage()
        {
            if (this.GetModuleCanvas() != null && this.GetModuleCanvas().ijq() != null)
            {
                return this.GetModuleCanvas().ijq().lae();
            }
            return null;
        }

        /// <summary>
        /// Looks up the host (ijs) whose lae() is the given page. A page without a host yields
        /// null, and SetSelectedPage(null) is then called.
        /// </summary>
        public void SetActivePage(WorkspacePage page)
        {
            this.SetSelectedPage(this.GetModuleCanvas().ijs().SingleOrDefault(host => host.lae() == page));
        }

        public ModelObject GetSelectedModelObject()
        {
            return this.GetSelectedControl()?.ModelObject;
        }

        /// <summary>
        /// A null object clears the selection. For an object without a control, FindControlFor
        /// yields null and the effect is the same.
        /// </summary>
        public void SelectModelObject(ModelObject modelObject)
        {
            if (modelObject != null)
            {
                this.SelectControl(this.FindControlFor(modelObject));
                return;
            }
            this.SelectControl(null);
        }

        public WorkspaceObjectControl GetSelectedControl()
        {
            return this.GetActivePage()?.agdm();
        }

        /// <summary>
        /// Switches to the control's own page (control.Workspace) first, so agdn is applied on the
        /// page that holds the control. A null control keeps the current page and passes null to
        /// its agdn.
        /// </summary>
        public void SelectControl(WorkspaceObjectControl control)
        {
            if (control != null)
            {
                this.SetActivePage(control.Workspace);
            }
            if (this.GetActivePage() != null)
            {
                this.GetActivePage().agdn(control);
            }
        }

        public Cell GetActiveCell()
        {
            return this.GetSelectedTableControl()?.ActiveCell;
        }

        /// <summary>
        /// Falls back to an empty string, not null, when no table control is selected.
        /// </summary>
        public string GetActiveColumnName()
        {
            if (this.GetSelectedTableControl() != null)
            {
                return this.GetSelectedTableControl().ActiveColumnName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Falls back to default(ColumnFormat) when no table control is selected.
        /// </summary>
        public ColumnFormat GetActiveColumnFormat()
        {
            if (this.GetSelectedTableControl() != null)
            {
                return this.GetSelectedTableControl().ActiveColumnFormat;
            }
            return default(ColumnFormat);
        }

        public Table GetSelectedTable()
        {
            return this.GetSelectedModelObject() as Table;
        }

        public WorkspaceTableControl GetSelectedTableControl()
        {
            return this.GetSelectedControl() as WorkspaceTableControl;
        }

        public ChartView GetSelectedChartControl()
        {
            return this.GetSelectedControl() as ChartView;
        }

        public CrossTableView GetSelectedCrossTableControl()
        {
            return this.GetSelectedControl() as CrossTableView;
        }

        public global::Morph.CSContracts.Group GetSelectedGroup()
        {
            return this.GetModuleCanvas().ijo();
        }

        public void SetSelectedGroup(global::Morph.CSContracts.Group group)
        {
            this.GetModuleCanvas().ijp(group);
        }

        /// <summary>
        /// While the module editor is open the command goes to the editor's afuw; otherwise the
        /// canvas handles it with ijw. MoveSelectedForward, ShowPageSettings and StartTitleEdit use
        /// the same split.
        /// </summary>
        public void MoveSelectedBack()
        {
            if (this.IsModuleEditorOpen())
            {
                this.GetModuleEditor().afuw();
                return;
            }
            this.GetModuleCanvas().ijw();
        }

        public void MoveSelectedForward()
        {
            if (this.IsModuleEditorOpen())
            {
                this.GetModuleEditor().afux();
                return;
            }
            this.GetModuleCanvas().ijx();
        }

        public void ShowPageSettings()
        {
            if (this.IsModuleEditorOpen())
            {
                this.GetModuleEditor().afuv();
                return;
            }
            this.GetActivePage()?.aged();
        }

        public void StartTitleEdit()
        {
            if (this.IsModuleEditorOpen())
            {
                this.GetModuleEditor().afvr();
                return;
            }
            this.GetSelectedControl()?.StartEditingTitle();
        }

        public ActionBase GetActiveAction()
        {
            return this.GetSelectedTableControl()?.ActiveAction;
        }

        /// <summary>
        /// Reselects the table control when the selected one does not own the action, so the active
        /// action is always set on the owning table. action must not be null, and select is passed
        /// through unchanged, including null.
        /// </summary>
        public void SelectAction(ActionBase action, System.Nullable<bool> select)
        {
            if (this.GetSelectedTableControl() == null || this.GetSelectedTableControl().Table != action.Table)
            {
                this.SelectControl(this.FindTableControl(action.Table));
            }
            this.GetSelectedTableControl()?.SetActiveAction(action, select);
        }

        public bool IsActionSelected()
        {
            return (this.GetSelectedTableControl() != null && this.GetSelectedTableControl().IsActiveActionSelected);
        }

        public void SetActionSelected(bool selected)
        {
            if (this.GetSelectedTableControl() != null)
            {
                this.GetSelectedTableControl().IsActiveActionSelected = selected;
            }
        }

        /// <summary>
        /// Returns the selected table control's SelectedActions list or null. Callers that change
        /// the tables first wrap it in a new List, so the work runs on a fixed snapshot.
        /// </summary>
        public List<ActionBase> GetSelectedActions()
        {
            if (this.GetSelectedTableControl() != null)
            {
                return this.GetSelectedTableControl().SelectedActions;
            }
            return null;
        }

        public bool HasSelectedActions()
        {
            return (this.GetSelectedTableControl() != null && this.GetSelectedTableControl().HasSelectedActions);
        }

        /// <summary>
        /// More than one selected action is required; CanDeriveFromAction uses this to refuse
        /// splitting a multi-selection.
        /// </summary>
        public bool HasMultipleSelectedActions()
        {
            return (this.GetSelectedTableControl() != null && (this.GetSelectedTableControl().HasSelectedActions && (this.GetSelectedTableControl().SelectedActions.Count > 1)));
        }

        /// <summary>
        /// Decides how a selection request from the canvas, a page or the report is handled. A
        /// force flag is set for reselecting the current page host, clicking the already selected
        /// cross-table view, any table-cell tuple, or a null target while actionPanel.xap() is
        /// true. The panel's reply sets e.Cancel whenever it has a value, true or false; only null
        /// leaves Cancel false. An explicit false ends the method; otherwise the target's type
        /// decides what is selected here.
        /// </summary>
        public void ResolveObjectSelection(CancelObjectEventArgs e)
        {
            ErrorLogger.kbk(e.Object);
            // For example, a click on a table cell (a Tuple of control, row and column) always
            // sets force, whether or not that table is selected.
            bool force = (e.Object is GroupHost && this.GetSelectedPage() == e.Object) || e.Object is CrossTableView && this.GetSelectedControl() == e.Object || e.Object is Tuple<WorkspaceTableControl, int, int> || (e.Object == null && this.actionPanel.xap());
            bool? result = this.actionPanel.__n538fefac94d543018aac3e1f(force);
            e.Cancel = result.HasValue;
            if (result != false)
            {
                ActionBase action = e.Object as ActionBase;
                if (action != null)
                {
                    // The action is made active with select true; SelectAction also switches to
                    // the owning table control when needed.
                    this.SelectAction(action, true);
                }
                else
                {
                    WorkspaceTableControl tableControl = e.Object as WorkspaceTableControl;
                    if (tableControl != null)
                    {
                        this.SelectControl(tableControl);
                        // Selecting a table control as a whole clears its action selection, so the
                        // control, not one of its actions, is what the user selected.
                        this.SetActionSelected(false);
                    }
                    else
                    {
                        ChartView chartView = e.Object as ChartView;
                        if (chartView != null)
                        {
                            this.SelectControl(chartView);
                        }
                        else
                        {
                            CrossTableView crossTableView = e.Object as CrossTableView;
                            if (crossTableView != null)
                            {
                                this.SelectControl(crossTableView);
                            }
                            else
                            {
                                GroupHost host = e.Object as GroupHost;
                                if (host != null)
                                {
                                    this.SetSelectedPage(host);
                                }
                                else
                                {
                                    EditorPopup popup = e.Object as EditorPopup;
                                    if (popup != null)
                                    {
                                        // An EditorPopup target is attached to the active page
                                        // rather than selected.
                                        this.AddPopupToPage(popup);
                                    }
                                    else
                                    {
                                        Tuple<WorkspaceTableControl, int, int> tableCell = e.Object as Tuple<WorkspaceTableControl, int, int>;
                                        if (tableCell != null)
                                        {
                                            // A table cell is selected here only when the panel
                                            // returned a value; with a null reply the event is not
                                            // cancelled and the cell selection is left to the
                                            // sender. When it runs, the owning table is selected
                                            // and DataGrid.ajhe receives the row and column.
                                            if (result.HasValue)
                                            {
                                                this.SelectControl(tableCell.Item1);
                                                tableCell.Item1.DataGrid.ajhe(tableCell.Item2, tableCell.Item3);
                                            }
                                        }
                                        else
                                        {
                                            Tuple<CrossTableView, int, int> crossTableCell = e.Object as Tuple<CrossTableView, int, int>;
                                            if (crossTableCell != null)
                                            {
                                                this.SelectControl(crossTableCell.Item1);
                                                // Cross-table cells are selected whatever the panel
                                                // replied, with row and column passed to abdj.
                                                crossTableCell.Item1.abdj(crossTableCell.Item2, crossTableCell.Item3);
                                            }
                                            else
                                            {
                                                Chart chart = e.Object as Chart;
                                                if (chart != null)
                                                {
                                                    // A bare Chart selects its view on the active page
                                                    // (agdz) and passes null to abpi. A chart from
                                                    // another page is looked up only on the active page.
                                                    this.SelectControl(this.GetActivePage().agdz(chart));
                                                    this.GetSelectedChartControl().abpi(null);
                                                }
                                                else
                                                {
                                                    Tuple<Chart, object> chartPart = e.Object as Tuple<Chart, object>;
                                                    if (chartPart != null)
                                                    {
                                                        // A chart part tuple selects the chart view and
                                                        // passes the Series or Category to abpi; any other
                                                        // part type does nothing.
                                                        Series series = chartPart.Item2 as Series;
                                                        if (series != null)
                                                        {
                                                            this.SelectControl(this.GetActivePage().agdz(chartPart.Item1));
                                                            this.GetSelectedChartControl().abpi(series);
                                                        }
                                                        else
                                                        {
                                                            Category category = chartPart.Item2 as Category;
                                                            if (category != null)
                                                            {
                                                                this.SelectControl(this.GetActivePage().agdz(chartPart.Item1));
                                                                this.GetSelectedChartControl().abpi(category);
                                                            }
                                                        }
                                                    }
                                                    else if (e.Object == null)
                                                    {
                                                        // A null target clears the selection; other unknown
                                                        // target types are ignored.
                                                        this.SelectControl(null);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only for a null object or a failed rename, which makes OnObjectRenaming
        /// cancel the edit. A blank or whitespace name returns true without any change. A
        /// successful rename passes the old name, the new name and the module display name to
        /// ErrorLogger.kcy, hands a RenameObjectChange to HistoryHelper.elf and starts AutoRun when
        /// enabled. Exceptions are passed to ErrorLogger.kex and shown through ErrorReporter, then
        /// false is returned.
        /// </summary>
        public bool ApplyModelObjectName(ModelObject modelObject, string newName)
        {
            if (modelObject == null)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(newName))
            {
                return true;
            }
            try
            {
                string oldName = modelObject.Name;
                this.RenameModelObject(modelObject, newName);
                ErrorLogger.kcy(oldName, newName, this.GetModule().DisplayName);
                HistoryHelper.elf(new RenameObjectChange(modelObject, oldName, newName));
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLogger.kex(ex, null);
                ErrorReporter.jqt(ex.Message, this);
                return false;
            }
        }

        public bool HasSelectedControl()
        {
            return this.GetSelectedControl() != null;
        }

        /// <summary>
        /// Dispatches on the selected control's type: a table control goes to DeleteTable, a chart
        /// view to CreateChart (which removes the selected chart) and a cross-table view to
        /// DeleteCrossTable. Other control types and no selection do nothing.
        /// </summary>
        public void EditSelectedObject()
        {
            WorkspaceObjectControl control = this.GetSelectedControl();
            if (control is WorkspaceTableControl || control is ChartView || control is CrossTableView)
            {
                if (control is WorkspaceTableControl)
                {
                    this.DeleteTable();
                    return;
                }
                else if (control is ChartView)
                {
                    this.CreateChart();
                    return;
                }
                else
                {
                    this.DeleteCrossTable();
                }
            }
        }

        /// <summary>
        /// Builds a Chart through ActionValueFormatter.cfl on the active page, binds its
        /// SourceTable, adds it with AddChart and hands an AddChartChange to HistoryHelper.elf. The
        /// source is the selected table, or the module's only table when it has exactly one;
        /// otherwise it stays null. Nothing happens while the report is open, a cancelled group
        /// dialog ends the method, and exceptions are reported through AppShell.ktc.
        /// </summary>
        public void CreateTable(bool inNewGroup)
        {
            try
            {
                // IsWorkspaceMode checks only the report; an open module editor does not block
                // this.
                if (!this.IsWorkspaceMode())
                {
                    return;
                }
                Table sourceTable = this.GetSelectedTable();
                if ((sourceTable == null && this.GetModule().Tables.Count == 1))
                {
                    sourceTable = this.GetModule().Tables[0];
                }
                global::Morph.CSContracts.Group newGroup = null;
                if (inNewGroup)
                {
                    // The group name starts from lez's proposal. After the dialog it is made
                    // unique against the existing group names with lfp, and the group is added at
                    // the end (index -1) and selected.
                    string groupName = ModelOperations.lez(this.GetModule());
                    if (!NameDialog.req(ref groupName, StringLookup.beh(-1811282103), 0, true, false, StringLookup.beh(-1811282058), StringLookup.beh(-1811282069), Window.GetWindow(this)))
                    {
                        return;
                    }
                    newGroup = new global::Morph.CSContracts.Group(ModelOperations.lfp(groupName, this.GetModule().Groups.Names, false));
                    this.GetModuleCanvas().ijz(newGroup, -1);
                    this.SetSelectedGroup(newGroup);
                    // The page that became active for the new group gets a layout pass before the
                    // chart is placed on it.
                    this.GetActivePage().UpdateLayout();
                }
                Point? position = null;
                if ((sourceTable != null && inNewGroup == false))
                {
                    // The new object is placed just right of the source table at the same top. For
                    // example, a table at Left 100, Width 250, Top 40 puts it at (350, 40). Inside
                    // a new group no position is passed.
                    position = new Point(sourceTable.Left + sourceTable.Width, sourceTable.Top);
                }
                Chart chart = ActionValueFormatter.cfl(this.GetActivePage(), null, null, StringLookup.beh(-1811160043), position);
                chart.SourceTable = sourceTable;
                ErrorLogger.kcm(chart, sourceTable, newGroup);
                this.AddChart(chart, false);
                HistoryHelper.elf(new AddChartChange(chart, newGroup));
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283838));
            }
        }

        /// <summary>
        /// Removes the chart of the selected chart view (aboq). DeleteChartChange is created before
        /// RemoveChart runs. Without a selected chart view the first call throws, and AppShell.ktc
        /// reports it.
        /// </summary>
        public void CreateChart()
        {
            try
            {
                ErrorLogger.kck(this.GetSelectedChartControl().aboq());
                HistoryHelper.elf(new DeleteChartChange(this.GetSelectedChartControl().aboq()));
                this.RemoveChart(this.GetSelectedChartControl().aboq());
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283795));
            }
        }

        /// <summary>
        /// Creates a table on the active page and fills it with the given actions. A null or empty
        /// list does nothing. A missing name is chosen by whether the first action is an import
        /// action. The table joins the selected group, the actions are appended, page editing ends,
        /// and the new control's active action is marked selected. runLastAction hands the last
        /// action to bte; otherwise btf runs only with AutoRun.
        /// </summary>
        public void CreateAnalysisTable(List<ActionBase> actions, System.Nullable<System.Windows.Point> position, string name, bool uniqueName, bool runLastAction, global::Morph.CSContracts.Analysis.AnalysisView analysisView)
        {
            try
            {
                if (CollectionUtil.IsListNullOrEmpty(actions))
                {
                    return;
                }
                if (string.IsNullOrEmpty(name))
                {
                    name = ContractsUtil.IsImportAction(actions[0]) ? StringLookup.beh(-1811283759) : StringLookup.beh(-1811186721);
                }
                Table table = ActionValueFormatter.cfk(this.GetActivePage(), position, null, name, uniqueName, null);
                if (analysisView != null)
                {
                    table.AnalysisView = analysisView;
                }
                ErrorLogger.kcg(table, this.GetSelectedGroup());
                ModelOperations.lfs(this.GetSelectedGroup(), table);
                // Actions are appended (index -1) in list order; the first action ends up at the
                // table's start.
                ModelOperations.lfx(table, actions, -1, false, false);
                this.SetEditingPage(false);
                // agdd builds the control for the table, and its active action is marked selected
                // at once.
                this.GetActivePage().agdd(table, true).IsActiveActionSelected = true;
                HistoryHelper.elf(new AddTableChange(table));
                if (runLastAction)
                {
                    AutoRunService.bte(actions[actions.Count - 1]);
                }
                else
                {
                    if (this.GetModule().AutoRun)
                    {
                        AutoRunService.btf();
                    }
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283714));
            }
        }

        /// <summary>
        /// Wraps the single action in a one-element list, so the empty-list guard never applies
        /// here.
        /// </summary>
        public void CreateAnalysisTable(ActionBase action, System.Nullable<System.Windows.Point> position, string name, bool uniqueName, bool runLastAction, global::Morph.CSContracts.Analysis.AnalysisView analysisView)
        {
            this.CreateAnalysisTable(new List<ActionBase>
            {
                action
            }, position, name, uniqueName, runLastAction, analysisView);
        }

        /// <summary>
        /// Needs a selected table control; without one the first call throws and AppShell.ktc
        /// reports it. DeleteTableChange is created before RemoveTable removes the table, and the
        /// status bar is refreshed with true.
        /// </summary>
        public void DeleteTable()
        {
            try
            {
                ErrorLogger.kch(this.GetSelectedTableControl().Table);
                HistoryHelper.elf(new DeleteTableChange(this.GetSelectedTableControl().Table));
                this.RemoveTable(this.GetSelectedTableControl().Table);
                this.GetProjectHost().RefreshStatusBar(true);
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283730));
            }
        }

        /// <summary>
        /// Only the report blocks workspace commands; the module editor and page editing do not
        /// count here.
        /// </summary>
        public bool IsWorkspaceMode()
        {
            return !(this.IsReportOpen());
        }

        /// <summary>
        /// Creates a table whose first action is a DeriveTableAction pointing at the source table.
        /// The source is chosen as in CreateTable, and skipPrompt keeps lez's group name without a
        /// dialog. With a source, the name derives from the source name through lfp and an Unlocked
        /// source state is copied to the new control. AutoRun starts a full run, otherwise the
        /// derive action alone goes to AutoRunService.bss.
        /// </summary>
        public void CreateDerivedTable(bool inNewGroup, bool skipPrompt)
        {
            try
            {
                if (!this.IsWorkspaceMode())
                {
                    return;
                }
                Table sourceTable = this.GetSelectedTable();
                if ((sourceTable == null && this.GetModule().Tables.Count == 1))
                {
                    sourceTable = this.GetModule().Tables[0];
                }
                Table derivedTable = null;
                // The group selected before any new group is created is passed to
                // DeriveTableChange, together with the new group when one was made.
                global::Morph.CSContracts.Group oldGroup = this.GetSelectedGroup();
                global::Morph.CSContracts.Group newGroup = null;
                if (inNewGroup)
                {
                    string groupName = ModelOperations.lez(this.GetModule());
                    if (!skipPrompt && !NameDialog.req(ref groupName, StringLookup.beh(-1811282103), 0, true, false, StringLookup.beh(-1811282058), StringLookup.beh(-1811282069), Window.GetWindow(this)))
                    {
                        return;
                    }
                    newGroup = new global::Morph.CSContracts.Group(ModelOperations.lfp(groupName, this.GetModule().Groups.Names, false));
                    this.GetModuleCanvas().ijz(newGroup, -1);
                    this.SetSelectedGroup(newGroup);
                    this.GetActivePage().UpdateLayout();
                }
                Point? position = null;
                if ((sourceTable != null && inNewGroup == false))
                {
                    position = new Point(sourceTable.Left + sourceTable.Width, sourceTable.Top);
                }
                if (sourceTable != null)
                {
                    // lfp receives the source name, all model object names and true; the result is
                    // passed to cfk with uniqueName false. Without a source, a looked-up default
                    // name is passed with uniqueName true.
                    string tableName = ModelOperations.lfp(sourceTable.Name, this.GetModule().ModelObjects.Names, true);
                    derivedTable = ActionValueFormatter.cfk(this.GetActivePage(), null, null, tableName, false, position);
                }
                else
                {
                    derivedTable = ActionValueFormatter.cfk(this.GetActivePage(), null, null, StringLookup.beh(-1811186721), true, position);
                }
                ErrorLogger.kcl(sourceTable, derivedTable, newGroup);
                DeriveTableAction deriveAction = new DeriveTableAction();
                deriveAction.SourceTable = sourceTable;
                ModelOperations.lfw(derivedTable, deriveAction, -1, true);
                // invalidate is false because the derive action was just added and has not
                // produced output yet.
                WorkspaceTableControl tableControl = this.AddTableControl(derivedTable, false);
                if (sourceTable != null && sourceTable.State == ModelObjectState.Unlocked)
                {
                    tableControl.State = ModelObjectState.Unlocked;
                }
                HistoryHelper.elf(new DeriveTableChange(derivedTable, oldGroup, newGroup));
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
                else
                {
                    AutoRunService.bss(deriveAction);
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283943));
            }
        }

        /// <summary>
        /// True only when the active action has valid output and neither the report nor the module
        /// editor is open.
        /// </summary>
        public bool IsSelectedActionValid()
        {
            return (this.GetActiveAction() != null && (this.GetActiveAction().IsOutputValid && (!(this.IsReportOpen()) && !(this.IsModuleEditorOpen()))));
        }

        /// <summary>
        /// Creates a sandbox table seeded from the active action, when there is one. The table
        /// copies the size of the active action's table. Its SandboxAction takes the active
        /// action's first output dataset only when MetaDataset.IsCalculated accepts that output.
        /// Group handling and the run step match CreateDerivedTable.
        /// </summary>
        public void CreateSandbox(System.Nullable<System.Windows.Point> position, bool inNewGroup, bool skipPrompt)
        {
            try
            {
                ActionBase sourceAction = (this.GetActiveAction() != null ? this.GetActiveAction() : null);
                global::Morph.CSContracts.Group oldGroup = this.GetSelectedGroup();
                global::Morph.CSContracts.Group newGroup = null;
                if (inNewGroup)
                {
                    string groupName = ModelOperations.lez(this.GetModule());
                    if (!skipPrompt && !NameDialog.req(ref groupName, StringLookup.beh(-1811282103), 0, true, false, StringLookup.beh(-1811283964), StringLookup.beh(-1811282069), Window.GetWindow(this)))
                    {
                        return;
                    }
                    newGroup = new global::Morph.CSContracts.Group(ModelOperations.lfp(groupName, this.GetModule().Groups.Names, false));
                    this.GetModuleCanvas().ijz(newGroup, -1);
                    this.SetSelectedGroup(newGroup);
                    this.GetActivePage().UpdateLayout();
                }
                System.Nullable<System.Windows.Size> size = null;
                if ((sourceAction != null))
                {
                    size = new Size(sourceAction.Table.Width, sourceAction.Table.Height);
                }
                Table sandboxTable = ActionValueFormatter.cfk(this.GetActivePage(), position, size, StringLookup.beh(-1811283914), true, null);
                ErrorLogger.kcp(sandboxTable, sourceAction, newGroup);
                SandboxAction sandboxAction = new SandboxAction();
                if ((sourceAction != null && MetaDataset.IsCalculated(sourceAction.FirstOutput)))
                {
                    sandboxAction.Dataset = sourceAction.FirstOutput.Dataset;
                }
                ModelOperations.lfw(sandboxTable, sandboxAction, -1, true);
                this.AddTableControl(sandboxTable, false);
                HistoryHelper.elf(new AddSandboxChange(sandboxTable, oldGroup, newGroup));
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
                else
                {
                    AutoRunService.bss(sandboxAction);
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283964));
            }
        }

        /// <summary>
        /// Creates a sandbox table around a dataset supplied by the caller, with no group handling
        /// and no source action. Returns the new SandboxAction, or null after an exception is
        /// reported.
        /// </summary>
        public SandboxAction CreateSandbox(Dataset dataset, global::Morph.CSContracts.Analysis.AnalysisView analysisView)
        {
            try
            {
                Table sandboxTable = ActionValueFormatter.cfk(this.GetActivePage(), null, null, StringLookup.beh(-1811283914), true, null);
                if (analysisView != null)
                {
                    sandboxTable.AnalysisView = analysisView;
                }
                ErrorLogger.kcp(sandboxTable, null, null);
                SandboxAction sandboxAction = new SandboxAction();
                sandboxAction.Dataset = dataset;
                ModelOperations.lfw(sandboxTable, sandboxAction, -1, true);
                this.AddTableControl(sandboxTable, false);
                HistoryHelper.elf(new AddSandboxChange(sandboxTable, null, null));
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
                else
                {
                    AutoRunService.bss(sandboxAction);
                }
                return sandboxAction;
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283964));
                return null;
            }
        }

        /// <summary>
        /// Replaces a sandbox table's dataset with the active action's first output. Tables whose
        /// SourceAction is not a SandboxAction, or calls without an active action, do nothing.
        /// Dependents of the sandbox action are invalidated, page editing ends unless the table is
        /// Latent, and then either AutoRun or bss on the sandbox action runs.
        /// </summary>
        public void RefreshSandboxTable(Table table)
        {
            try
            {
                SandboxAction sandboxAction = table.SourceAction as SandboxAction;
                if (sandboxAction == null)
                {
                    return;
                }
                ActionBase activeAction = this.GetActiveAction();
                if (activeAction == null)
                {
                    return;
                }
                ErrorLogger.kcq(table, activeAction);
                sandboxAction.Dataset = activeAction.FirstOutput.Dataset;
                ModelServices.InvalidateDependentActions(table.Module, sandboxAction);
                this.RefreshActionButtons();
                if (table.State != ModelObjectState.Latent)
                {
                    this.SetEditingPage(false);
                }
                this.RefreshWorkspaceObjects();
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
                else
                {
                    AutoRunService.bss(sandboxAction);
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283932));
            }
        }

        /// <summary>
        /// Same update, with the table found by name and the dataset passed in. Returns null when
        /// no table has that name or it is not a sandbox. SingleOrDefault throws on duplicate
        /// names, which the catch turns into null. On success the table is also selected.
        /// </summary>
        public Table RefreshSandboxTable(string tableName, Dataset dataset)
        {
            try
            {
                Table table = this.GetModule().Tables.SingleOrDefault(candidate => candidate.Name == tableName);
                if (table == null)
                {
                    return null;
                }
                SandboxAction sandboxAction = table.SourceAction as SandboxAction;
                if (sandboxAction == null)
                {
                    return null;
                }
                ErrorLogger.kcq(table);
                sandboxAction.Dataset = dataset;
                ModelServices.InvalidateDependentActions(table.Module, table.SourceAction);
                this.RefreshActionButtons();
                if (table.State != ModelObjectState.Latent)
                {
                    this.SetEditingPage(false);
                }
                this.RefreshWorkspaceObjects();
                this.SelectModelObject(table);
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
                else
                {
                    AutoRunService.bss(sandboxAction);
                }
                return table;
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283886));
                return null;
            }
        }

        /// <summary>
        /// Needs an active action on a sandbox table, at an index above 0 (index 0 holds the
        /// sandbox source) and with valid output.
        /// </summary>
        public bool CanTruncateSandbox()
        {
            return (this.GetActiveAction() != null && (this.GetActiveAction().Table.IsSandbox && (this.GetActiveAction().Table.ActiveActionIndex > 0 && this.GetActiveAction().IsOutputValid)));
        }

        /// <summary>
        /// Folds the actions up to the active one into the sandbox's dataset. For example, with
        /// actions [S, A, B, C] and B active at index 2, RemoveActionsUpTo removes A and B, S takes
        /// B's first output dataset, and C remains after S. TruncateSandboxChange receives the
        /// removed actions and the old index.
        /// </summary>
        public void TruncateSandbox()
        {
            try
            {
                if (!this.CanTruncateSandbox())
                {
                    return;
                }
                int activeIndex = this.GetSelectedTable().ActiveActionIndex;
                List<ActionBase> removed = this.RemoveActionsUpTo(this.GetSelectedTable(), activeIndex, false);
                ErrorLogger.kcr(this.GetSelectedTable());
                HistoryHelper.elf(new TruncateSandboxChange(this.GetSelectedTable(), removed, activeIndex));
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283856));
            }
        }

        /// <summary>
        /// Gives every InputAction in every table of the given module the active action's first
        /// output dataset and invalidates its dependents. Without AutoRun each input action is
        /// passed to bss as it is updated; with AutoRun a single btf runs at the end. The AutoRun
        /// flag is read from GetModule(), not from the parameter.
        /// </summary>
        public void ApplyDatasetToInputs(global::Morph.CSContracts.Module module)
        {
            try
            {
                ActionBase activeAction = this.GetActiveAction();
                if (activeAction == null)
                {
                    return;
                }
                ErrorLogger.kcs(module, activeAction);
                this.moduleBar.mae(module);
                foreach (Table table in module.Tables)
                {
                    foreach (InputAction action in table.Actions.OfType<InputAction>())
                    {
                        action.Dataset = activeAction.FirstOutput.Dataset;
                        ModelServices.InvalidateDependentActions(action.Module, action);
                        // Page editing ends when an input action sits in a table that is not
                        // Latent.
                        if (this.IsEditingPage() && action.Table.State != ModelObjectState.Latent)
                        {
                            this.SetEditingPage(false);
                        }
                        if (!(this.GetModule().AutoRun))
                        {
                            AutoRunService.bss(action);
                        }
                    }
                }
                this.RefreshActionButtons();
                this.RefreshWorkspaceObjects();
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283553));
            }
        }

        public bool ClipboardHasText()
        {
            return WpfUtil.ClipboardContainsText();
        }

        public bool CanEditTitle()
        {
            return (this.GetSelectedTableControl() != null && !(this.GetSelectedTableControl().IsEditingTitle));
        }

        public void EditTitle()
        {
            if (this.CanEditTitle())
            {
                this.GetSelectedTableControl().StartEditingTitle();
            }
        }

        /// <summary>
        /// Moving needs at least two groups and no report. With the module editor open the editor's
        /// afug must be set; otherwise a model object must be selected.
        /// </summary>
        public bool CanMoveToGroup()
        {
            if (this.GetModule() == null || this.GetModule().Groups.Count < 2)
            {
                return false;
            }
            if (this.IsReportOpen())
            {
                return false;
            }
            if (this.IsModuleEditorOpen())
            {
                return this.GetModuleEditor().afug() != null;
            }
            return this.GetSelectedModelObject() != null;
        }

        /// <summary>
        /// Offers every group except the object's current one in a picker, preselecting the first
        /// of them and proposing lez's name for a new group. An existing group is found by name; a
        /// new one is made unique with lfp and added at the end. MoveToGroupChange is created
        /// before the move, with the old group and the new-group flag.
        /// </summary>
        public void MoveToGroup()
        {
            try
            {
                if (!(this.CanMoveToGroup()))
                {
                    return;
                }
                ModelObject modelObject = this.GetSelectedControl().ModelObject;
                List<global::Morph.CSContracts.Group> otherGroups = this.GetModule().Groups.Except(new global::Morph.CSContracts.Group[] { modelObject.Group }).ToList();
                IEnumerable<string> groupNames = otherGroups.Select(group => group.Name);
                string groupName = otherGroups[0].Name;
                string newGroupName = ModelOperations.lez(this.GetModule());
                bool isNewGroup;
                if (!ItemPickerDialog.ShowPicker(groupNames, newGroupName, ref groupName, out isNewGroup, StringLookup.beh(-1811283580) + modelObject.TypeName + StringLookup.beh(-1811283528), StringLookup.beh(-1811255665), Window.GetWindow(this)))
                {
                    return;
                }
                global::Morph.CSContracts.Group targetGroup = null;
                if (!(isNewGroup))
                {
                    targetGroup = otherGroups.SingleOrDefault(group => group.Name == groupName);
                }
                else
                {
                    targetGroup = new global::Morph.CSContracts.Group(ModelOperations.lfp(groupName, this.GetModule().Groups.Names, false));
                    this.GetModuleCanvas().ijz(targetGroup, -1);
                }
                ErrorLogger.kcx(modelObject, targetGroup);
                HistoryHelper.elf(new MoveToGroupChange(modelObject, modelObject.Group, targetGroup, isNewGroup));
                this.MoveModelObjectToGroup(modelObject, targetGroup);
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283544));
            }
        }

        /// <summary>
        /// Like CanMoveToGroup, but a single group is enough, since the object moves into a freshly
        /// created group.
        /// </summary>
        public bool CanCreateGroup()
        {
            if (this.GetModule() == null)
            {
                return false;
            }
            if (this.IsReportOpen())
            {
                return false;
            }
            if (this.IsModuleEditorOpen())
            {
                return this.GetModuleEditor().afug() != null;
            }
            return this.GetSelectedModelObject() != null;
        }

        /// <summary>
        /// Creates a uniquely named group at the end and moves the selected object into it.
        /// skipPrompt skips the name dialog and keeps lez's proposal.
        /// </summary>
        public void CreateGroup(bool skipPrompt)
        {
            try
            {
                if (!(this.CanCreateGroup()))
                {
                    return;
                }
                ModelObject modelObject = this.GetSelectedControl().ModelObject;
                string groupName = ModelOperations.lez(this.GetModule());
                if (!skipPrompt && !NameDialog.req(ref groupName, StringLookup.beh(-1811282103), 0, true, false, StringLookup.beh(-1811283501), StringLookup.beh(-1811282069), Window.GetWindow(this)))
                {
                    return;
                }
                global::Morph.CSContracts.Group newGroup = new global::Morph.CSContracts.Group(ModelOperations.lfp(groupName, this.GetModule().Groups.Names, false));
                this.GetModuleCanvas().ijz(newGroup, -1);
                ErrorLogger.kcx(modelObject, newGroup);
                HistoryHelper.elf(new MoveToGroupChange(modelObject, modelObject.Group, newGroup, true));
                this.MoveModelObjectToGroup(modelObject, newGroup);
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283514));
            }
        }

        /// <summary>
        /// Inserts into the selected table; InsertActionsIntoTable dereferences its control, so a
        /// table must be selected.
        /// </summary>
        public void InsertActions(List<ActionBase> actions, int index)
        {
            this.InsertActionsAt(this.GetSelectedTable(), actions, index);
        }

        /// <summary>
        /// InsertActionsChange receives the actions and index before insertion. The actions are
        /// selected (select true) and marked edited (markEdited true).
        /// </summary>
        public void InsertActionsAt(Table table, List<ActionBase> actions, int index)
        {
            try
            {
                ErrorLogger.kdb(actions, table);
                HistoryHelper.elf(new InsertActionsChange(actions, index));
                this.InsertActionsIntoTable(table, actions, index, true, true);
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283483));
            }
        }

        /// <summary>
        /// Inserts just after the last entry of SelectedActions, else just after the active action,
        /// else appends (-1). For example, when the last selected action is at index 4, the new
        /// action goes in at 5. The position follows SelectedActions order, not the highest index.
        /// </summary>
        public void InsertActionAfterSelection(WorkspaceTableControl tableControl, ActionBase action)
        {
            try
            {
                int index = -1;
                if (!CollectionUtil.IsListNullOrEmpty(tableControl.SelectedActions))
                {
                    index = tableControl.Table.Actions.IndexOf(tableControl.SelectedActions.Last()) + 1;
                }
                else if (tableControl.ActiveAction != null)
                {
                    index = tableControl.Table.ActiveActionIndex + 1;
                }
                this.InsertActionsAt(tableControl.Table, new List<ActionBase>
                {
                    action
                }, index);
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283704));
            }
        }

        public bool CanCutSelectedActions()
        {
            return this.HasSelectedActions();
        }

        /// <summary>
        /// Cutting every action of the table deletes the whole table through DeleteTable. Otherwise
        /// the selection is copied into a new list, RemoveActionsChange gets the first action's
        /// index, and the actions are removed.
        /// </summary>
        public void CutSelectedActions()
        {
            try
            {
                if (!(this.CanCutSelectedActions()))
                {
                    return;
                }
                if (this.GetSelectedActions().Count == this.GetSelectedTable().Actions.Count)
                {
                    this.DeleteTable();
                }
                else
                {
                    ErrorLogger.kdc(this.GetSelectedActions());
                    List<ActionBase> actions = new List<ActionBase>(this.GetSelectedActions());
                    int index = this.GetSelectedTable().Actions.IndexOf(actions[0]);
                    HistoryHelper.elf(new RemoveActionsChange(actions, index));
                    this.RemoveActions(actions);
                    this.GetProjectHost().RefreshStatusBar(true);
                    if (this.GetModule().AutoRun)
                    {
                        AutoRunService.btf();
                    }
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283662));
            }
        }

        /// <summary>
        /// True when an active action exists and the selected table has at least one action after
        /// the active index.
        /// </summary>
        public bool CanRemoveLaterActions()
        {
            return (this.GetActiveAction() != null && this.GetSelectedTable().ActiveActionIndex < this.GetSelectedTable().Actions.Count - 1);
        }

        /// <summary>
        /// Removes everything after the active action. For example, with 5 actions and index 1
        /// active, firstIndex is 2 and actions 2, 3 and 4 are removed. RemoveActionsChange receives
        /// firstIndex so the block can be placed back there.
        /// </summary>
        public void RemoveLaterActions()
        {
            try
            {
                if (!(this.CanRemoveLaterActions()))
                {
                    return;
                }
                Table table = this.GetActiveAction().Table;
                List<ActionBase> actions = new List<ActionBase>();
                int firstIndex = table.ActiveActionIndex + 1;
                for (int i = firstIndex; (i <= (table.Actions.Count - 1)); i = (i + 1))
                {
                    actions.Add(table.Actions[i]);
                }
                ErrorLogger.kdd(this.GetActiveAction());
                HistoryHelper.elf(new RemoveActionsChange(actions, firstIndex));
                this.RemoveActions(actions);
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283630));
            }
        }

        /// <summary>
        /// At least one action has to stay in the source table; moving all of them is refused.
        /// </summary>
        public bool CanMoveSelectedToNewTable()
        {
            return (this.HasSelectedActions() && this.GetSelectedActions().Count < this.GetSelectedTable().Actions.Count);
        }

        /// <summary>
        /// Creates a table with a default unique name at the given position and moves the selected
        /// actions into it with MoveActions2. MoveToNewTableChange receives the source table and
        /// the first action's original index.
        /// </summary>
        public void MoveSelectedToNewTable(System.Nullable<System.Windows.Point> position)
        {
            try
            {
                if (!(this.CanMoveSelectedToNewTable()))
                {
                    return;
                }
                List<ActionBase> actions = new List<ActionBase>(this.GetSelectedActions());
                Table sourceTable = actions[0].Table;
                int index = sourceTable.Actions.IndexOf(actions[0]);
                Table newTable = ActionValueFormatter.cfk(this.GetActivePage(), position, null, StringLookup.beh(-1811186721), true, null);
                ErrorLogger.kde(actions, sourceTable, newTable);
                this.MoveActions2(actions, newTable, false);
                HistoryHelper.elf(new MoveToNewTableChange(actions, newTable, sourceTable, index));
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283306));
            }
        }

        public bool CanCopySelectedActions()
        {
            return this.HasSelectedActions();
        }

        /// <summary>
        /// Each selected action is copied and marked IsEdited; the copies form a new analysis table
        /// with a default unique name and no run of the last action. The active page's agfd runs
        /// afterwards.
        /// </summary>
        public void CopySelectedActions(System.Nullable<System.Windows.Point> position)
        {
            try
            {
                if (!(this.CanCopySelectedActions()))
                {
                    return;
                }
                List<ActionBase> selected = new List<ActionBase>(this.GetSelectedActions());
                List<ActionBase> copies = new List<ActionBase>();
                foreach (ActionBase item in selected)
                {
                    ActionBase copy = item.Copy();
                    copy.IsEdited = true;
                    copies.Add(copy);
                }
                this.CreateAnalysisTable(copies, position, null, true, false, null);
                this.GetActivePage().agfd();
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283280));
            }
        }

        /// <summary>
        /// A selected table and at least one other table to choose from are required.
        /// </summary>
        public bool CanChangeSourceTable()
        {
            return (this.GetSelectedTable() != null && this.GetModule().Tables.Count > 1);
        }

        /// <summary>
        /// Lets the user pick a new source table through DerivedTableDialog. The current source
        /// comes from a DeriveTableAction at index 0, if any. An existing derive action is
        /// repointed, recorded through ChangeRecorder, invalidated, and the module's callers are
        /// flagged for recalculation; choosing the same table changes nothing. A table without one
        /// gets a new DeriveTableAction inserted at index 0. Panels, presenter, pages and buttons
        /// are refreshed afterwards.
        /// </summary>
        public void ChangeSourceTable()
        {
            try
            {
                if (!(this.CanChangeSourceTable()))
                {
                    return;
                }
                Table sourceTable = null;
                DeriveTableAction deriveAction = this.GetSelectedTable().Actions[0] as DeriveTableAction;
                if (deriveAction != null)
                {
                    sourceTable = deriveAction.SourceTable;
                }
                string groupName = this.GetSelectedTable().Group.Name;
                // The group name handed to the dialog is cleared when the source lies in another
                // group, or when there is no source and the selected group holds only this table.
                if ((sourceTable != null && sourceTable.Group != this.GetSelectedTable().Group))
                {
                    groupName = string.Empty;
                }
                if ((sourceTable == null && this.GetSelectedGroup().Tables.Count() == 1))
                {
                    groupName = string.Empty;
                }
                if (!DerivedTableDialog.afgf(this.GetModule().Tables.Except(new Table[] { this.GetSelectedTable() }).ToList(), ref sourceTable, this.GetModule().Groups, groupName, null))
                {
                    return;
                }
                // A chosen source must pass ValidationHelper.drm for the selected table; otherwise
                // the method stops without changes.
                if ((sourceTable != null && !ValidationHelper.drm(this.GetSelectedTable(), sourceTable, null, StringLookup.beh(-1811192434))))
                {
                    return;
                }
                if (deriveAction != null)
                {
                    if (sourceTable == deriveAction.SourceTable)
                    {
                        return;
                    }
                    Table oldSourceTable = deriveAction.SourceTable;
                    deriveAction.SourceTable = sourceTable;
                    ChangeRecorder recorder = new ChangeRecorder();
                    recorder.bzj(deriveAction);
                    recorder.bzm(StringLookup.beh(-1811192763), oldSourceTable, sourceTable);
                    HistoryHelper.elf(new SourceTableChange(recorder));
                    this.InvalidateAction(deriveAction);
                    deriveAction.Module.CallersRequireRecalculation = true;
                }
                else
                {
                    deriveAction = new DeriveTableAction();
                    deriveAction.SourceTable = sourceTable;
                    this.InsertActionsIntoTable(this.GetSelectedTable(), new List<ActionBase>
                    {
                        deriveAction
                    }, 0, true, false);
                    HistoryHelper.elf(new SourceTableChange(deriveAction, 0));
                }
                if (this.actionPanel.xan())
                {
                    this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
                }
                // The action panel is refreshed both for xan() and when xak() holds with a
                // DeriveTableActionControl as xax().
                if ((this.actionPanel.xak() && (this.actionPanel.xax() is DeriveTableActionControl)))
                {
                    this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
                }
                this.GetProjectHost().GetPresenter().dnh();
                this.RefreshWorkspaceObjects();
                this.RefreshPages();
                this.RefreshActionButtons();
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283248));
            }
        }

        /// <summary>
        /// Toggles the active action. ErrorLogger.kdg is called when disabling and kdf when
        /// enabling. The DisableActionChange is created before SetActionDisabledState, which itself
        /// does nothing for derive actions or an unchanged flag.
        /// </summary>
        public void SetActionDisabled(bool disabled)
        {
            try
            {
                if (this.GetActiveAction() == null)
                {
                    return;
                }
                if (disabled)
                {
                    ErrorLogger.kdg(this.GetActiveAction());
                }
                else
                {
                    ErrorLogger.kdf(this.GetActiveAction());
                }
                HistoryHelper.elf(new DisableActionChange(this.GetActiveAction(), disabled));
                this.SetActionDisabledState(this.GetActiveAction(), disabled);
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283224));
            }
        }

        /// <summary>
        /// The first selected action must not be at index 0. It also must not be at index 1 when
        /// ModelOperations.lgg holds for the table's SourceAction. For example, with that source
        /// action at 0, an action at index 1 cannot move up.
        /// </summary>
        public bool CanMoveActionUp()
        {
            if (!(this.HasSelectedActions()))
            {
                return false;
            }
            int firstIndex = this.GetSelectedTable().Actions.IndexOf(this.GetSelectedActions()[0]);
            if (firstIndex == 0)
            {
                return false;
            }
            if ((firstIndex == 1 && ModelOperations.lgg(this.GetSelectedTable().SourceAction)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The last selected action must not be the table's last action, and no selected action may
        /// satisfy lgg. Both checks take the selection's first and last entries as its positional
        /// bounds.
        /// </summary>
        public bool CanMoveActionDown()
        {
            if (!(this.HasSelectedActions()))
            {
                return false;
            }
            if (this.GetSelectedTable().Actions.IndexOf(this.GetSelectedActions()[this.GetSelectedActions().Count - 1]) == (this.GetSelectedTable().Actions.Count - 1))
            {
                return false;
            }
            if (this.GetSelectedActions().Any(action => ModelOperations.lgg(action)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Snapshots the selection, creates MoveActionsUpChange and then shifts the actions one
        /// step left with MoveActionsLeft.
        /// </summary>
        public void MoveActionUp()
        {
            try
            {
                if (!(this.CanMoveActionUp()))
                {
                    return;
                }
                List<ActionBase> actions = new List<ActionBase>(this.GetSelectedActions());
                ErrorLogger.kdh(actions);
                HistoryHelper.elf(new MoveActionsUpChange(actions));
                this.MoveActionsLeft(actions);
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283444));
            }
        }

        /// <summary>
        /// Mirrors MoveActionUp, using MoveActionsDownChange and MoveActionsRight.
        /// </summary>
        public void MoveActionDown()
        {
            try
            {
                if (!(this.CanMoveActionDown()))
                {
                    return;
                }
                List<ActionBase> actions = new List<ActionBase>(this.GetSelectedActions());
                ErrorLogger.kdi(actions);
                HistoryHelper.elf(new MoveActionsDownChange(actions));
                this.MoveActionsRight(actions);
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283404));
            }
        }

        /// <summary>
        /// Reorders the control's selected actions to index within their table.
        /// CommandManager.InvalidateRequerySuggested makes WPF re-query command CanExecute states,
        /// since move and cut availability depend on the new order.
        /// </summary>
        public void MoveSelectedActions(WorkspaceTableControl tableControl, int index)
        {
            try
            {
                List<ActionBase> actions = new List<ActionBase>(tableControl.SelectedActions);
                ErrorLogger.kdj(tableControl.SelectedActions, index);
                HistoryHelper.elf(new ReorderActionsChange(actions, index));
                this.MoveActionsToIndex(actions, index);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
                this.GetProjectHost().RefreshStatusBar(true);
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283363));
            }
        }

        /// <summary>
        /// Moves the source control's selected actions into another table at index. oldIndex is
        /// looked up in the currently selected table's action list. The target control is selected
        /// afterwards and WPF commands are re-queried.
        /// </summary>
        public void MoveSelectedToTable(WorkspaceTableControl sourceControl, WorkspaceTableControl targetControl, int index)
        {
            try
            {
                List<ActionBase> actions = new List<ActionBase>(sourceControl.SelectedActions);
                int oldIndex = this.GetSelectedTable().Actions.IndexOf(actions[0]);
                ErrorLogger.kdk(actions, targetControl.Table, index);
                HistoryHelper.elf(new MoveActionsToTableChange(actions, oldIndex, targetControl.Table, index));
                this.MoveActionsToTable(actions, targetControl.Table, index);
                this.GetProjectHost().RefreshStatusBar(false);
                this.SelectControl(targetControl);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283384));
            }
        }

        /// <summary>
        /// CopyActionsToTable returns the copies it inserted, and those copies, not the originals,
        /// go into CopyActionsToTableChange.
        /// </summary>
        public void CopySelectedToTable(WorkspaceTableControl sourceControl, WorkspaceTableControl targetControl, int index)
        {
            try
            {
                List<ActionBase> actions = new List<ActionBase>(sourceControl.SelectedActions);
                ErrorLogger.kdl(actions, targetControl.Table, index);
                HistoryHelper.elf(new CopyActionsToTableChange(this.CopyActionsToTable(actions, targetControl.Table, index), index));
                this.SelectControl(targetControl);
                this.GetProjectHost().RefreshStatusBar(false);
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283348));
            }
        }

        /// <summary>
        /// Splitting needs an active action that is not its table's last action, and a selection of
        /// at most one action.
        /// </summary>
        public bool CanDeriveFromAction()
        {
            return (this.GetActiveAction() != null && (this.GetActiveAction() != this.GetActiveAction().Table.LastAction && !(this.HasMultipleSelectedActions())));
        }

        /// <summary>
        /// Splits the selected table after the active action. For example, with actions [D, A, B,
        /// C] and A active at index 1, the original table keeps D and A under a new name, while the
        /// new table takes the old name and holds a DeriveTableAction on the original followed by B
        /// and C. The new table is placed right of the original.
        /// </summary>
        public void DeriveTableFromAction()
        {
            try
            {
                if (!(this.CanDeriveFromAction()))
                {
                    return;
                }
                WorkspaceTableControl tableControl = this.GetSelectedTableControl();
                int activeIndex = tableControl.Table.ActiveActionIndex;
                WorkspacePage page = this.GetActivePage();
                Point? position = new Point(tableControl.Table.Left + tableControl.Table.Width, tableControl.Table.Top);
                Table newTable = ActionValueFormatter.cfk(page, null, null, StringLookup.beh(-1811186721), true, position);
                DeriveTableAction deriveAction = new DeriveTableAction();
                deriveAction.SourceTable = tableControl.Table;
                ErrorLogger.kcz(tableControl.Table, newTable, activeIndex);
                HistoryHelper.elf(new SplitTableChange(tableControl.Table, newTable, deriveAction, activeIndex));
                this.SplitTableAtAction(tableControl.Table, newTable, deriveAction, activeIndex, null);
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283056));
            }
        }

        /// <summary>
        /// Flattening needs exactly one table in ModelOperations.lfj's list for the selected table,
        /// and empty lfk and lfl lists. lfh's list must also be empty (CollectionTools.bdu false).
        /// </summary>
        public bool CanFlattenTable()
        {
            if ((this.GetProject() == null || this.GetSelectedTableControl() == null))
            {
                return false;
            }
            List<Table> derivedTables = ModelOperations.lfj(this.GetSelectedTableControl().Table);
            List<Chart> charts = ModelOperations.lfk(this.GetSelectedTableControl().Table);
            List<CrossTable> crossTables = ModelOperations.lfl(this.GetSelectedTableControl().Table);
            if ((derivedTables.Count != 1 || charts.Count > 0 || crossTables.Count > 0))
            {
                return false;
            }
            if (CollectionTools.bdu(ModelOperations.lfh(this.GetSelectedTableControl().Table)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Merges the one derived table into the selected table. MergeTablesChange receives the
        /// selected table's action count before the merge, the position where the derived table's
        /// actions begin.
        /// </summary>
        public void FlattenTable()
        {
            try
            {
                if (!(this.CanFlattenTable()))
                {
                    return;
                }
                List<Table> derivedTables = ModelOperations.lfj(this.GetSelectedTableControl().Table);
                ErrorLogger.kda(this.GetSelectedTableControl().Table, derivedTables[0]);
                HistoryHelper.elf(new MergeTablesChange(this.GetSelectedTableControl().Table, derivedTables[0], (DeriveTableAction)derivedTables[0].SourceAction, this.GetSelectedTableControl().Table.Actions.Count));
                this.MergeTables(this.GetSelectedTableControl().Table, derivedTables[0]);
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283012));
            }
        }

        /// <summary>
        /// Follows CreateTable's steps, but builds a CrossTable through ActionValueFormatter.cfm
        /// and adds it with AddCrossTable and AddCrossTableChange.
        /// </summary>
        public void CreateCrossTable(bool inNewGroup)
        {
            try
            {
                if (!(this.IsWorkspaceMode()))
                {
                    return;
                }
                Table sourceTable = this.GetSelectedTable();
                if ((sourceTable == null && this.GetModule().Tables.Count == 1))
                {
                    sourceTable = this.GetModule().Tables[0];
                }
                global::Morph.CSContracts.Group newGroup = null;
                if (inNewGroup)
                {
                    string groupName = ModelOperations.lez(this.GetModule());
                    if (!NameDialog.req(ref groupName, StringLookup.beh(-1811282103), 0, true, false, StringLookup.beh(-1811282058), StringLookup.beh(-1811282069), Window.GetWindow(this)))
                    {
                        return;
                    }
                    newGroup = new global::Morph.CSContracts.Group(ModelOperations.lfp(groupName, this.GetModule().Groups.Names, false));
                    this.GetModuleCanvas().ijz(newGroup, -1);
                    this.SetSelectedGroup(newGroup);
                    this.GetActivePage().UpdateLayout();
                }
                Point? position = null;
                if ((sourceTable != null && inNewGroup == false))
                {
                    position = new Point(sourceTable.Left + sourceTable.Width, sourceTable.Top);
                }
                CrossTable crossTable = ActionValueFormatter.cfm(this.GetActivePage(), null, null, StringLookup.beh(-1811159829), position);
                crossTable.SourceTable = sourceTable;
                ErrorLogger.kcn(crossTable, sourceTable, newGroup);
                this.AddCrossTable(crossTable, false);
                HistoryHelper.elf(new AddCrossTableChange(crossTable, newGroup));
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811283032));
            }
        }

        /// <summary>
        /// Needs a selected cross-table view; its abdg() object is removed after
        /// DeleteCrossTableChange is created.
        /// </summary>
        public void DeleteCrossTable()
        {
            try
            {
                ErrorLogger.kco(this.GetSelectedCrossTableControl().abdg());
                HistoryHelper.elf(new DeleteCrossTableChange(this.GetSelectedCrossTableControl().abdg()));
                this.RemoveCrossTable(this.GetSelectedCrossTableControl().abdg());
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            catch (Exception ex)
            {
                AppShell.ktc(ex, StringLookup.beh(-1811282991));
            }
        }

        /// <summary>
        /// The module bar switches to the group's module before the canvas changes. Adding a group
        /// also refreshes buttons and controls, since objects may appear on the new page.
        /// </summary>
        public void AddGroup(global::Morph.CSContracts.Group group, int index)
        {
            this.moduleBar.mae(group.Module);
            this.GetModuleCanvas().ijz(group, index);
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
        }

        public void RemoveGroup(global::Morph.CSContracts.Group group)
        {
            this.moduleBar.mae(group.Module);
            this.GetModuleCanvas().ikc(group);
        }

        public void MoveGroup(global::Morph.CSContracts.Group group, int index)
        {
            this.moduleBar.mae(group.Module);
            this.GetModuleCanvas().ikg(group, index);
        }

        public void RenameGroup(global::Morph.CSContracts.Group group, string name)
        {
            this.moduleBar.mae(group.Module);
            this.GetModuleCanvas().ikd(group, name);
        }

        /// <summary>
        /// Puts a table into its group and onto its page. Preview is left and the module bar
        /// switched first. lfs adds the table to the group model, ijv finds the group's host, and
        /// agdd creates the control, which gets a layout pass. Page editing ends. With invalidate,
        /// dependents of the table's SourceAction are invalidated and the module's callers flagged.
        /// agdp receives the new control at the end.
        /// </summary>
        public WorkspaceTableControl AddTableControl(Table table, bool invalidate)
        {
            this.GetProjectHost().ExitPreviewMode();
            this.moduleBar.mae(table.Module);
            ModelOperations.lfs(table.Group, table);
            GroupHost host = this.GetModuleCanvas().ijv(table.Group);
            WorkspaceTableControl tableControl = host.lae().agdd(table, true);
            this.GetProjectHost().GetPresenter().dnh();
            tableControl.UpdateLayout();
            this.RefreshPages();
            this.SetEditingPage(false);
            if (invalidate)
            {
                ModelServices.InvalidateDependentActions(table.Module, table.SourceAction);
                table.Module.CallersRequireRecalculation = true;
            }
            this.RefreshActionButtons();
            host.lae().agdp(tableControl);
            return tableControl;
        }

        /// <summary>
        /// The control leaves its page (agdh) before ModelOperations.lft removes the table from the
        /// model. When controls remain on the page, the last one is selected through agdn. The
        /// report's object references are updated and dub runs even when the report is closed.
        /// </summary>
        public void RemoveTable(Table table)
        {
            this.GetProjectHost().ExitPreviewMode();
            this.moduleBar.mae(table.Module);
            this.SetEditingPage(false);
            GroupHost host = this.GetModuleCanvas().ijv(table.Group);
            WorkspaceObjectControl control = host.lae().agdz(table);
            host.lae().agdh(control);
            ModelOperations.lft(table);
            table.Module.CallersRequireRecalculation = true;
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            this.GetProjectHost().GetPresenter().dnh();
            this.RefreshPages();
            if (CollectionTools.bdu(host.lae().agdx()))
            {
                host.lae().agdn(host.lae().agdx().Last());
            }
            this.GetModule().Report.UpdateModelObjectReferences();
            this.GetReport().dub();
        }

        /// <summary>
        /// Adds the chart to its group with lfq, creates its view with agde and selects it through
        /// agdn. The invalidate argument is not read on this path.
        /// </summary>
        public void AddChart(Chart chart, bool invalidate)
        {
            this.moduleBar.mae(chart.Module);
            ModelOperations.lfq(chart.Group, chart);
            GroupHost host = this.GetModuleCanvas().ijv(chart.Group);
            ChartView chartView = host.lae().agde(chart, true);
            chartView.UpdateLayout();
            this.RefreshPages();
            this.SetEditingPage(false);
            host.lae().agdn(chartView);
            chartView.Refresh();
        }

        /// <summary>
        /// Mirrors RemoveTable for charts: the view leaves the page, lfr removes the chart from the
        /// model, the last remaining control is selected, and the report references and report are
        /// refreshed.
        /// </summary>
        public void RemoveChart(Chart chart)
        {
            this.moduleBar.mae(chart.Module);
            GroupHost host = this.GetModuleCanvas().ijv(chart.Group);
            WorkspaceObjectControl control = host.lae().agdz(chart);
            host.lae().agdh(control);
            ModelOperations.lfr(chart);
            this.RefreshPages();
            this.SetEditingPage(false);
            if (CollectionTools.bdu(host.lae().agdx()))
            {
                host.lae().agdn(host.lae().agdx().Last());
            }
            this.GetModule().Report.UpdateModelObjectReferences();
            this.GetReport().dub();
        }

        /// <summary>
        /// Same sequence as AddChart, with lfu and agdf for the cross table and its view.
        /// </summary>
        public void AddCrossTable(CrossTable crossTable, bool invalidate)
        {
            this.moduleBar.mae(crossTable.Module);
            ModelOperations.lfu(crossTable.Group, crossTable);
            GroupHost host = this.GetModuleCanvas().ijv(crossTable.Group);
            CrossTableView crossTableView = host.lae().agdf(crossTable, true);
            crossTableView.UpdateLayout();
            this.RefreshPages();
            this.SetEditingPage(false);
            host.lae().agdn(crossTableView);
            crossTableView.Refresh();
        }

        /// <summary>
        /// Same sequence as RemoveChart, with lfv removing the cross table from the model.
        /// </summary>
        public void RemoveCrossTable(CrossTable crossTable)
        {
            this.moduleBar.mae(crossTable.Module);
            GroupHost host = this.GetModuleCanvas().ijv(crossTable.Group);
            WorkspaceObjectControl control = host.lae().agdz(crossTable);
            host.lae().agdh(control);
            ModelOperations.lfv(crossTable);
            this.RefreshPages();
            this.SetEditingPage(false);
            if (CollectionTools.bdu(host.lae().agdx()))
            {
                host.lae().agdn(host.lae().agdx().Last());
            }
            this.GetModule().Report.UpdateModelObjectReferences();
            this.GetReport().dub();
        }

        /// <summary>
        /// Throws when the object is already in the target group; MoveToGroup never offers the
        /// current group, so only direct callers reach the exception. The control is found while
        /// the object is still in its old group, then model and view move in pairs: out of the old
        /// group and page, into the target group and page (agdg). The moved control is selected
        /// afterwards.
        /// </summary>
        public void MoveModelObjectToGroup(ModelObject modelObject, global::Morph.CSContracts.Group targetGroup)
        {
            if (modelObject.Group == targetGroup)
            {
                throw new Exception(StringLookup.beh(-1811282957));
            }
            this.moduleBar.mae(modelObject.Module);
            GroupHost sourceHost = this.GetModuleCanvas().ijv(modelObject.Group);
            GroupHost targetHost = this.GetModuleCanvas().ijv(targetGroup);
            WorkspaceObjectControl control = this.FindControlFor(modelObject);
            modelObject.Group.ModelObjects.Remove(modelObject);
            sourceHost.lae().agdh(control);
            targetGroup.ModelObjects.Add(modelObject);
            targetHost.lae().agdg(control);
            this.SetEditingPage(false);
            this.SelectControl(control);
            this.RefreshPages();
        }

        /// <summary>
        /// Empty names are ignored. lfd applies the name, the module's callers are flagged for
        /// recalculation, and the control's title is set. FindControlFor must find a control here.
        /// The report receives the object through dvb.
        /// </summary>
        public void RenameModelObject(ModelObject modelObject, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            this.moduleBar.mae(modelObject.Module);
            ModelOperations.lfd(modelObject, name);
            modelObject.Module.CallersRequireRecalculation = true;
            this.FindControlFor(modelObject).Title = name;
            this.RefreshActionButtons();
            this.GetProjectHost().GetPresenter().dnh();
            this.RefreshPages();
            if (this.actionPanel.xan())
            {
                this.actionPanel.xaz().aeae();
            }
            if (modelObject.State != ModelObjectState.Latent)
            {
                this.SetEditingPage(false);
            }
            this.RefreshMetadataPanel();
            this.GetReport().dvb(modelObject);
        }

        /// <summary>
        /// An index equal to the action count is turned into -1 (append), so the model and the
        /// control agree on the position. For example, with 4 actions index 4 becomes -1. The model
        /// is updated by lfx before the control adds the actions. Only select == true changes the
        /// selected control; null and false leave it.
        /// </summary>
        public void InsertActionsIntoTable(Table table, List<ActionBase> actions, int index, System.Nullable<bool> select, bool markEdited)
        {
            this.moduleBar.mae(table.Module);
            WorkspaceTableControl tableControl = this.FindTableControl(table);
            if (index == table.Actions.Count)
            {
                index = -1;
            }
            ModelOperations.lfx(table, actions, index, true, markEdited);
            if (select == true)
            {
                this.SelectControl(tableControl);
            }
            tableControl.AddActions(actions, index, select);
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            if (this.actionPanel.xan())
            {
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
            }
            this.GetProjectHost().GetPresenter().dnh();
            this.RefreshPages();
            if (table.State != ModelObjectState.Latent)
            {
                this.SetEditingPage(false);
            }
            this.RefreshMetadataPanel();
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
        }

        /// <summary>
        /// All actions are taken to belong to the table of the first one. removesLastAction is
        /// computed before removal, while table.LastAction still names the old last action. The
        /// control drops the actions before the model does (lfy).
        /// </summary>
        public void RemoveActions(List<ActionBase> actions)
        {
            Table table = actions[0].Table;
            this.moduleBar.mae(table.Module);
            WorkspaceTableControl tableControl = this.FindTableControl(table);
            bool removesLastAction = actions.Any(action => action == table.LastAction);
            tableControl.RemoveActions(actions);
            ModelOperations.lfy(actions, true);
            table.Module.CallersRequireRecalculation = true;
            this.RefreshActionButtons();
            // When the old last action was removed and MorphUtil.ModelTableHasPdfReportTables
            // holds for the table, Totals.Calculate runs on the new last action.
            if (removesLastAction && Morph.CSContracts.Util.MorphUtil.ModelTableHasPdfReportTables(table))
            {
                Morph.Engine.Totals.Calculate(table.LastAction);
            }
            this.RefreshWorkspaceObjects();
            if (this.actionPanel.xan())
            {
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
            }
            this.GetProjectHost().GetPresenter().dnh();
            this.RefreshPages();
            if (table.State != ModelObjectState.Latent)
            {
                this.SetEditingPage(false);
            }
            this.RefreshMetadataPanel();
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
        }

        /// <summary>
        /// Takes the actions out of their table through RemoveActions, including its refreshes,
        /// then adds the target table to its group and appends the actions. The target's control is
        /// created with agdd, with the first moved action set active and selected.
        /// </summary>
        public void MoveActions2(List<ActionBase> actions, Table targetTable, bool unused)
        {
            this.RemoveActions(actions);
            ModelOperations.lfs(targetTable.Group, targetTable);
            ModelOperations.lfx(targetTable, actions, -1, true, false);
            this.GetModuleCanvas().ijv(targetTable.Group).lae().agdd(targetTable, true).SetActiveAction(actions[0], true);
            this.SetEditingPage(false);
            this.RefreshPages();
        }

        /// <summary>
        /// Derive actions can never be disabled, and null counts as not disablable.
        /// </summary>
        public bool IsDisablableAction(ActionBase action)
        {
            return (action != null && !(action is DeriveTableAction));
        }

        /// <summary>
        /// Does nothing for actions that cannot be disabled or already have the requested state.
        /// Otherwise the flag changes, dependents are invalidated, the module's callers are
        /// flagged, counters and panels are refreshed, and page editing ends unless the table is
        /// Latent.
        /// </summary>
        public void SetActionDisabledState(ActionBase action, bool disabled)
        {
            if (!(this.IsDisablableAction(action)))
            {
                return;
            }
            if ((action.IsDisabled == disabled))
            {
                return;
            }
            this.moduleBar.mae(action.Module);
            action.IsDisabled = disabled;
            ModelServices.InvalidateDependentActions(action.Module, action);
            action.Module.CallersRequireRecalculation = true;
            this.RefreshWorkspaceObjects();
            this.RefreshActionButtons();
            this.GetProjectHost().RefreshActionCounter(true);
            this.GetProjectHost().RefreshErrorCounts(true);
            if ((action.Table != null && action.Table.State != ModelObjectState.Latent))
            {
                this.SetEditingPage(false);
            }
            this.RefreshMetadataPanel();
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
        }

        /// <summary>
        /// Applies a batch of disable and enable changes; false means both lists were empty. isUndo
        /// suppresses the change object, the per-action ErrorLogger calls, the panel refresh and
        /// AutoRun. Only actions whose flag actually differs are changed and invalidated. Editing
        /// ends when the actions span several tables or their single table is not Latent. For
        /// example, disabling an action of T1 while enabling one of T2 always ends page editing.
        /// </summary>
        public bool ApplyDisabledChange(List<ActionBase> toDisable, List<ActionBase> toEnable, bool isUndo)
        {
            bool hasEnable = !CollectionUtil.IsListNullOrEmpty(toEnable);
            bool hasDisable = !CollectionUtil.IsListNullOrEmpty(toDisable);
            if ((!(hasEnable) && !(hasDisable)))
            {
                return false;
            }
            if (!(isUndo))
            {
                HistoryHelper.elf(new ToggleActionsDisabledChange(toDisable, toEnable));
            }
            if (hasEnable)
            {
                foreach (ActionBase action in toEnable)
                {
                    if ((this.IsDisablableAction(action) && action.IsDisabled))
                    {
                        action.IsDisabled = false;
                        ModelServices.InvalidateDependentActions(action.Module, action);
                        if (!(isUndo))
                        {
                            ErrorLogger.kdf(action);
                        }
                    }
                }
            }
            if (hasDisable)
            {
                foreach (ActionBase action in toDisable)
                {
                    if ((this.IsDisablableAction(action) && !(action.IsDisabled)))
                    {
                        action.IsDisabled = true;
                        ModelServices.InvalidateDependentActions(action.Module, action);
                        if (!(isUndo))
                        {
                            ErrorLogger.kdg(action);
                        }
                    }
                }
            }
            // The reference table is the first disabled action's table, otherwise the first
            // enabled action's table.
            Table table = (hasDisable ? toDisable[0].Table : null);
            if ((table == null))
            {
                table = (hasEnable ? toEnable[0].Table : null);
            }
            table.Module.CallersRequireRecalculation = true;
            this.moduleBar.mae(table.Module);
            bool sameTable = (table != null) && (hasDisable ? toDisable.All(action => action.Table == table) : true) && (hasEnable ? toEnable.All(action => action.Table == table) : true);
            if (sameTable)
            {
                if ((table.State != ModelObjectState.Latent))
                {
                    this.SetEditingPage(false);
                }
            }
            else
            {
                this.SetEditingPage(false);
            }
            this.RefreshWorkspaceObjects();
            this.RefreshActionButtons();
            this.GetProjectHost().RefreshActionCounter(true);
            this.GetProjectHost().RefreshErrorCounts(true);
            if (!(isUndo))
            {
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
                if (this.GetModule().AutoRun)
                {
                    AutoRunService.btf();
                }
            }
            this.RefreshMetadataPanel();
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
            return true;
        }

        /// <summary>
        /// Shifts the actions one place left, with the control (MoveLeftActions) updated before the
        /// model (lfz). The action panel is refreshed when xan() or xak() holds, and the page
        /// through agfd. FindPageFor must find the table.
        /// </summary>
        public void MoveActionsLeft(List<ActionBase> actions)
        {
            Table table = actions[0].Table;
            this.moduleBar.mae(table.Module);
            WorkspacePage page = this.FindPageFor(table);
            page.agdy(table).MoveLeftActions(actions);
            ModelOperations.lfz(actions);
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            if (this.actionPanel.xan() || this.actionPanel.xak())
            {
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
            }
            page.agfd();
            this.GetProjectHost().GetPresenter().dnh();
            if (table.State != ModelObjectState.Latent)
            {
                this.SetEditingPage(false);
            }
            this.RefreshMetadataPanel();
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
        }

        /// <summary>
        /// Right-hand counterpart of MoveActionsLeft, using MoveRightActions and lga.
        /// </summary>
        public void MoveActionsRight(List<ActionBase> actions)
        {
            Table table = actions[0].Table;
            this.moduleBar.mae(table.Module);
            WorkspacePage page = this.FindPageFor(table);
            page.agdy(table).MoveRightActions(actions);
            ModelOperations.lga(actions);
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            if (this.actionPanel.xan() || this.actionPanel.xak())
            {
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
            }
            page.agfd();
            this.GetProjectHost().GetPresenter().dnh();
            if (table.State != ModelObjectState.Latent)
            {
                this.SetEditingPage(false);
            }
            this.RefreshMetadataPanel();
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
        }

        /// <summary>
        /// Moves the actions to index in their own table, with the control updated before the model
        /// (lgb). Unlike the one-step moves it also refreshes an open module editor through aftz.
        /// </summary>
        public void MoveActionsToIndex(List<ActionBase> actions, int index)
        {
            Table table = actions[0].Table;
            this.moduleBar.mae(table.Module);
            WorkspacePage page = this.FindPageFor(table);
            page.agdy(table).MoveActions(actions, index);
            ModelOperations.lgb(actions, index);
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            if (this.actionPanel.xan() || this.actionPanel.xak())
            {
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
            }
            page.agfd();
            this.GetProjectHost().GetPresenter().dnh();
            if (table.State != ModelObjectState.Latent)
            {
                this.SetEditingPage(false);
            }
            this.RefreshMetadataPanel();
            if (this.IsModuleEditorOpen())
            {
                this.GetModuleEditor().aftz();
            }
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
        }

        /// <summary>
        /// Moving every action of the source table removes the whole source table through
        /// RemoveTable; otherwise the actions only leave the source control. An index equal to the
        /// target's count becomes -1 (append). The target control receives the actions before the
        /// model moves them (lgc). The target page's agfd runs only when it differs from the source
        /// page.
        /// </summary>
        public void MoveActionsToTable(List<ActionBase> actions, Table targetTable, int index)
        {
            Table sourceTable = actions[0].Table;
            this.moduleBar.mae(sourceTable.Module);
            WorkspacePage sourcePage = this.FindPageFor(sourceTable);
            WorkspaceTableControl sourceControl = sourcePage.agdy(sourceTable);
            if (actions.Count == sourceTable.Actions.Count)
            {
                this.RemoveTable(sourceTable);
            }
            else
            {
                sourceControl.RemoveActions(actions);
            }
            WorkspacePage targetPage = this.FindPageFor(targetTable);
            WorkspaceTableControl targetControl = targetPage.agdy(targetTable);
            if (index == targetTable.Actions.Count)
            {
                index = -1;
            }
            targetControl.AddActions(actions, index, true);
            ModelOperations.lgc(actions, targetTable, index);
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            if (this.actionPanel.xan() || this.actionPanel.xak())
            {
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
            }
            sourcePage.agfd();
            if (targetPage != sourcePage)
            {
                targetPage.agfd();
            }
            this.GetProjectHost().GetPresenter().dnh();
            this.SetEditingPage(false);
        }

        /// <summary>
        /// ModelOperations.lgd creates the copies in the target table, and the control shows those
        /// copies. The list is returned so callers can record exactly what was inserted.
        /// </summary>
        public List<ActionBase> CopyActionsToTable(List<ActionBase> actions, Table targetTable, int index)
        {
            this.moduleBar.mae(targetTable.Module);
            WorkspacePage page = this.FindPageFor(targetTable);
            WorkspaceTableControl targetControl = page.agdy(targetTable);
            if (index == targetTable.Actions.Count)
            {
                index = -1;
            }
            List<ActionBase> copies = ModelOperations.lgd(actions, targetTable, index);
            targetControl.AddActions(copies, index, true);
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            if (this.actionPanel.xan() || this.actionPanel.xak())
            {
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
            }
            page.agfd();
            this.GetProjectHost().GetPresenter().dnh();
            if (targetTable.State != ModelObjectState.Latent)
            {
                this.SetEditingPage(false);
            }
            this.RefreshMetadataPanel();
            if (this.IsModuleEditorOpen())
            {
                this.GetModuleEditor().aftz();
            }
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
            return copies;
        }

        /// <summary>
        /// Splits sourceTable after splitIndex. newTable takes the source's name and starts with
        /// deriveAction, while the source gets sourceName or a fresh name from ley. Derived tables,
        /// charts, cross tables and second-table actions of the source are repointed to newTable,
        /// and the actions after splitIndex move over. Unlocked state and the result-table role
        /// pass to newTable.
        /// </summary>
        public void SplitTableAtAction(Table sourceTable, Table newTable, DeriveTableAction deriveAction, int splitIndex, string sourceName)
        {
            this.moduleBar.mae(sourceTable.Module);
            newTable.Name = sourceTable.Name;
            WorkspaceTableControl sourceControl = this.FindTableControl(sourceTable);
            if (string.IsNullOrEmpty(sourceName))
            {
                sourceName = ModelOperations.ley(sourceTable.Module, StringLookup.beh(-1811186721), true);
            }
            ModelOperations.lfd(sourceTable, sourceName);
            sourceControl.Title = sourceTable.Name;
            WorkspacePage page = this.FindPageForGroup(newTable.Group);
            WorkspaceTableControl newControl = page.agdd(newTable, true);
            ModelOperations.lfs(newTable.Group, newTable);
            // The derive action is told about the rename, so its stored source name matches the
            // renamed source table.
            deriveAction.HandleSourceTableRename(sourceTable, sourceTable.Name);
            ModelOperations.lfw(newTable, deriveAction, -1, true);
            newControl.AddAction(deriveAction, -1, null);
            foreach (Table derivedTable in ModelOperations.lfj(sourceTable))
            {
                // By this point lfw has attached deriveAction to newTable with the source as its
                // SourceTable, so lfj's list includes newTable itself. It is skipped, or it would
                // derive from itself.
                if (derivedTable != newTable)
                {
                    ((DeriveTableAction)derivedTable.SourceAction).SourceTable = newTable;
                }
            }
            foreach (Chart chart in ModelOperations.lfk(sourceTable))
            {
                chart.SourceTable = newTable;
            }
            foreach (CrossTable crossTable in ModelOperations.lfl(sourceTable))
            {
                crossTable.SourceTable = newTable;
            }
            foreach (ActionBase dependentAction in ModelOperations.lfi(sourceTable))
            {
                dependentAction.SecondTable = newTable;
            }
            List<ActionBase> movedActions = new List<ActionBase>();
            // For example, with 6 actions and splitIndex 2, actions 3, 4 and 5 are moved.
            for (int i = splitIndex + 1; (i <= (sourceTable.Actions.Count - 1)); i = (i + 1))
            {
                movedActions.Add(sourceTable.Actions[i]);
            }
            if (!CollectionUtil.IsListNullOrEmpty(movedActions))
            {
                ModelOperations.lfy(movedActions, false);
                sourceControl.RemoveActions(movedActions);
            }
            // deriveAction goes to bss after the moved actions leave the source and before they
            // are added to newTable.
            AutoRunService.bss(deriveAction);
            foreach (ActionBase movedAction in movedActions)
            {
                ModelOperations.lfw(newTable, movedAction, -1, true);
                newControl.AddAction(movedAction, -1, null);
            }
            if (sourceTable.State == ModelObjectState.Unlocked)
            {
                newControl.State = ModelObjectState.Unlocked;
            }
            if (this.GetModule().IsResultTable(sourceTable))
            {
                this.GetModule().ResultTable = new FSharpOption<Table>(newTable);
                this.RefreshResultFlags();
            }
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            this.GetProjectHost().GetPresenter().dnh();
            newControl.UpdateLayout();
            this.RefreshPages();
            this.SetEditingPage(false);
        }

        /// <summary>
        /// Merges mergedTable into targetTable, the inverse of SplitTableAtAction. Dependents and
        /// the result-table role move to the target, and the merged table's actions from index 1
        /// are appended; index 0 is its DeriveTableAction and is dropped. The target takes the
        /// merged table's name. For example, target [D0, A] and merged [Derive, B, C] become target
        /// [D0, A, B, C].
        /// </summary>
        public void MergeTables(Table targetTable, Table mergedTable)
        {
            this.moduleBar.mae(targetTable.Module);
            WorkspaceTableControl targetControl = this.FindTableControl(targetTable);
            WorkspaceTableControl mergedControl = this.FindTableControl(mergedTable);
            foreach (Table derivedTable in ModelOperations.lfj(mergedTable))
            {
                ((DeriveTableAction)derivedTable.SourceAction).SourceTable = targetTable;
            }
            foreach (Chart chart in ModelOperations.lfk(mergedTable))
            {
                chart.SourceTable = targetTable;
            }
            foreach (CrossTable crossTable in ModelOperations.lfl(mergedTable))
            {
                crossTable.SourceTable = targetTable;
            }
            foreach (ActionBase dependentAction in ModelOperations.lfi(mergedTable))
            {
                dependentAction.SecondTable = targetTable;
            }
            if (this.GetModule().IsResultTable(mergedTable))
            {
                this.GetModule().ResultTable = new FSharpOption<Table>(targetTable);
            }
            // The merged table leaves the model (lft) before its actions are moved, while the
            // Actions list is still intact for the loop below.
            ModelOperations.lft(mergedTable);
            for (int i = 1; (i < mergedTable.Actions.Count); i = (i + 1))
            {
                ActionBase action = mergedTable.Actions[i];
                ModelOperations.lfw(targetTable, action, -1, false);
                targetControl.AddAction(action, -1, null);
            }
            // The merged table's action list is cleared after the moved actions are attached to
            // the target, and its control is then removed from its page.
            mergedTable.Actions.Clear();
            mergedControl.Workspace.agdh(mergedControl);
            ModelOperations.lfd(targetTable, mergedTable.Name);
            targetControl.Title = targetTable.Name;
            if (this.GetModule().IsResultTable(targetTable))
            {
                this.RefreshResultFlags();
            }
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            this.GetProjectHost().GetPresenter().dnh();
            targetControl.UpdateLayout();
            this.RefreshPages();
            this.SetEditingPage(false);
        }

        /// <summary>
        /// Removes actions 1 through lastIndex of a sandbox table and keeps action 0. The sandbox
        /// action takes the removed block's output: the dataset of the action at lastIndex, or
        /// DatasetModule.empty when that output has none. The cast to SandboxAction throws for
        /// tables not headed by one. With invalidate, the sandbox and removed outputs are
        /// invalidated. Returns the removed actions in order.
        /// </summary>
        public List<ActionBase> RemoveActionsUpTo(Table table, int lastIndex, bool invalidate)
        {
            this.moduleBar.mae(table.Module);
            WorkspaceTableControl tableControl = this.FindPageFor(table).agdy(table);
            Dataset remainingDataset = (table.Actions[lastIndex].FirstOutput.Dataset ?? DatasetModule.empty);
            List<ActionBase> removed = new List<ActionBase>();
            for (int i = 1; (i <= lastIndex); i = (i + 1))
            {
                removed.Add(table.Actions[i]);
            }
            ModelOperations.lfy(removed, true);
            tableControl.RemoveActions(removed);
            SandboxAction sandboxAction = (SandboxAction)table.SourceAction;
            sandboxAction.Dataset = remainingDataset;
            if (invalidate)
            {
                sandboxAction.InvalidateOutput();
                removed.ForEach(action => action.InvalidateOutput());
            }
            table.Module.CallersRequireRecalculation = true;
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            if (this.actionPanel.xan())
            {
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
            }
            this.RefreshPages();
            if (table.State != ModelObjectState.Latent)
            {
                this.SetEditingPage(false);
            }
            this.RefreshMetadataPanel();
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
            return removed;
        }

        /// <summary>
        /// Inserts the actions right after the source action at index 0, in list order. For
        /// example, adding [a, b, c] to [S, X] gives [S, a, b, c, X].
        /// </summary>
        public void AddActionsToTable(Table table, List<ActionBase> actions)
        {
            this.moduleBar.mae(table.Module);
            WorkspaceTableControl tableControl = this.FindPageFor(table).agdy(table);
            int index = 1;
            foreach (ActionBase action in actions)
            {
                ModelOperations.lfw(table, action, index, true);
                tableControl.AddAction(action, index, null);
                index = (index + 1);
            }
            this.RefreshActionButtons();
            this.RefreshWorkspaceObjects();
            if (this.actionPanel.xan())
            {
                this.actionPanel.__nbfc3efa37ac63ac08b12aea8();
            }
            this.RefreshPages();
            if (table.State != ModelObjectState.Latent)
            {
                this.SetEditingPage(false);
            }
            this.RefreshMetadataPanel();
            if (this.IsReportOpen())
            {
                this.GetReport().dub();
            }
        }

        /// <summary>
        /// A table that is already the result table is cleared, and any other table becomes the
        /// result table. ResultTableChange receives the new value (null when clearing) and the
        /// previous result, with FSharpOption None read as null.
        /// </summary>
        public void ToggleResultTable(Table table)
        {
            Table previousResult = (table.Module.ResultTable == FSharpOption<Table>.None ? null : table.Module.ResultTable.Value);
            if (table.Module.IsResultTable(table))
            {
                ErrorLogger.kcj(table);
                this.ClearResultTable(table.Module);
                HistoryHelper.elf(new ResultTableChange(table.Module, null, previousResult));
                return;
            }
            ErrorLogger.kci(table);
            this.SetResultTable(table.Module, table);
            HistoryHelper.elf(new ResultTableChange(table.Module, table, previousResult));
        }

        /// <summary>
        /// Flags the module's callers for recalculation and ends page editing unless the table is
        /// Latent, then updates every table control's result flag.
        /// </summary>
        public void SetResultTable(Morph.CSContracts.Module module, Table table)
        {
            this.moduleBar.mae(module);
            module.ResultTable = new FSharpOption<Table>(table);
            module.CallersRequireRecalculation = true;
            if (table.State != ModelObjectState.Latent)
            {
                this.SetEditingPage(false);
            }
            this.RefreshResultFlags();
        }

        /// <summary>
        /// The previous result is read before clearing, because page editing ends only when that
        /// table was not Latent.
        /// </summary>
        public void ClearResultTable(Morph.CSContracts.Module module)
        {
            this.moduleBar.mae(module);
            Table previousResult = (module.ResultTable == FSharpOption<Table>.None ? null : module.ResultTable.Value);
            module.ResultTable = FSharpOption<Table>.None;
            module.CallersRequireRecalculation = true;
            if ((previousResult != null && previousResult.State != ModelObjectState.Latent))
            {
                this.SetEditingPage(false);
            }
            this.RefreshResultFlags();
        }

        /// <summary>
        /// Each table control's ShowResultTableFlag follows IsResultTable on its page's agei(), so
        /// at most the module's one result table shows the flag.
        /// </summary>
        public void RefreshResultFlags()
        {
            foreach (WorkspacePage page in this.GetModuleCanvas().ijt())
            {
                foreach (WorkspaceTableControl tableControl in page.agdu())
                {
                    tableControl.ShowResultTableFlag = page.agei().IsResultTable(tableControl.Table);
                }
            }
        }

        /// <summary>
        /// Serialises the selected object to XML with its runtime type name as the root element and
        /// passes the text to ActionValueFormatter.cfy under a looked-up clipboard format.
        /// PasteObject rebuilds the object from that same root element name. Failures are passed to
        /// ErrorLogger.kex and shown through ErrorReporter.
        /// </summary>
        public void CopySelectedObjectToClipboard()
        {
            if (this.GetSelectedModelObject() == null)
            {
                return;
            }
            try
            {
                XDocument document = new XDocument();
                document.Add(this.GetSelectedModelObject().Save(this.GetSelectedModelObject().GetType().Name));
                string text = document.ToString();
                ActionValueFormatter.cfy(StringLookup.beh(-1811283154), text, null);
            }
            catch (Exception ex)
            {
                ErrorLogger.kex(ex, StringLookup.beh(-1811283117));
                ErrorReporter.jqt(StringLookup.beh(-1811159380) + ex.Message, this);
            }
        }

        public bool ClipboardHasObject()
        {
            return Clipboard.ContainsData(StringLookup.beh(-1811283154));
        }

        /// <summary>
        /// Recreates an object from the clipboard XML. ModelObject.Create uses the root element's
        /// local name, and a null result ends the paste quietly. The copy gets a unique name, the
        /// given position and the active page's group. Table references are resolved from stored
        /// key names and every action runs ValidateProperties. The object is added as a table,
        /// chart or cross table with its matching change object, and AutoRun starts when enabled.
        /// </summary>
        public void PasteObject(System.Windows.Point position)
        {
            if (!(this.ClipboardHasObject()))
            {
                return;
            }
            try
            {
                XDocument document = XDocument.Parse(Clipboard.GetData(StringLookup.beh(-1811283154)).ToString());
                ModelObject modelObject = ModelObject.Create(document.Root.Name.LocalName);
                if (modelObject != null)
                {
                    modelObject.Read(document.Root);
                    modelObject.Name = ModelOperations.lfp(modelObject.Name, this.GetModule().ModelObjects.Names, false);
                    modelObject.Left = position.X;
                    modelObject.Top = position.Y;
                    modelObject.Group = this.GetActivePage().agcj();
                    ErrorLogger.kct(modelObject, this.GetActivePage().agcj());
                    // Each reference is resolved by key against the current module. When the key
                    // is not found, the value set by Read stays as it is.
                    foreach (ActionBase action in modelObject.Actions)
                    {
                        if (action is DeriveTableAction)
                        {
                            Table sourceTable = this.GetModule().ModelObjects.FindTableByKey((action as DeriveTableAction).SourceTableName);
                            if (sourceTable != null)
                            {
                                (action as DeriveTableAction).SourceTable = sourceTable;
                            }
                        }
                        else if (action is ChartAction)
                        {
                            Table sourceTable = this.GetModule().ModelObjects.FindTableByKey((action as ChartAction).Chart.SourceTableName);
                            if (sourceTable != null)
                            {
                                (action as ChartAction).Chart.SourceTable = sourceTable;
                            }
                            foreach (Category category in (action as ChartAction).Chart.Core.Categories)
                            {
                                // Chart categories also re-read their references after the chart's
                                // source table is set.
                                category.ReadReferences();
                            }
                        }
                        else if (action is CrossTableAction)
                        {
                            Table sourceTable = this.GetModule().ModelObjects.FindTableByKey((action as CrossTableAction).CrossTable.SourceTableName);
                            if (sourceTable != null)
                            {
                                (action as CrossTableAction).CrossTable.SourceTable = sourceTable;
                            }
                        }
                        else if (action.InputCount == 2)
                        {
                            Table secondTable = this.GetModule().ModelObjects.FindTableByKey(action.SecondTableName);
                            if (secondTable != null)
                            {
                                action.SecondTable = secondTable;
                            }
                        }
                        action.ValidateProperties();
                    }
                    if (modelObject is Table)
                    {
                        this.AddTableControl((Table)modelObject, false);
                        HistoryHelper.elf(new PasteTableChange((Table)modelObject));
                    }
                    else if (modelObject is Chart)
                    {
                        this.AddChart((Chart)modelObject, false);
                        HistoryHelper.elf(new PasteChartChange((Chart)modelObject));
                    }
                    else if (modelObject is CrossTable)
                    {
                        this.AddCrossTable((CrossTable)modelObject, false);
                        HistoryHelper.elf(new PasteCrossTableChange((CrossTable)modelObject));
                    }
                    if (this.GetModule().AutoRun)
                    {
                        AutoRunService.btf();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.kex(ex, null);
                ErrorReporter.jqt(StringLookup.beh(-1811283082) + ex.Message, this);
            }
        }

        public bool HasCopyableActions()
        {
            return !CollectionUtil.IsListNullOrEmpty(this.GetSelectedActions());
        }

        /// <summary>
        /// Writes every selected action under one root element, each named after its runtime type.
        /// PasteActions and PasteTables read the same format and root name.
        /// </summary>
        public void CopyActionsToClipboard()
        {
            if (!(this.HasCopyableActions()))
            {
                return;
            }
            try
            {
                XDocument document = new XDocument();
                XElement root = new XElement(StringLookup.beh(-1811280767));
                document.Add(root);
                foreach (ActionBase action in this.GetSelectedActions())
                {
                    root.Add(action.Save(action.GetType().Name));
                }
                string text = document.ToString();
                ActionValueFormatter.cfy(StringLookup.beh(-1811280713), text, null);
            }
            catch (Exception ex)
            {
                ErrorLogger.kex(ex, StringLookup.beh(-1811280674));
                ErrorReporter.jqt(StringLookup.beh(-1811159380) + ex.Message, this);
            }
        }

        public bool CanPasteActions()
        {
            return (this.GetSelectedTable() != null && Clipboard.ContainsData(StringLookup.beh(-1811280713)));
        }

        /// <summary>
        /// Pastes clipboard actions into the selected table. Derive and sandbox actions are
        /// dropped. A second-table link is cleared when it points at the target table itself or
        /// MorphUtil.IsTableCyclicallyDependent holds. index -1 appends; any other index inserts
        /// after it (index + 1). When nothing is left to paste, a message names the dropped kind,
        /// derive checked first. For example, clipboard [Derive, Filter] pastes only Filter.
        /// </summary>
        public void PasteActions(int index)
        {
            if (!(this.CanPasteActions()))
            {
                return;
            }
            try
            {
                XElement root = XDocument.Parse(Clipboard.GetData(StringLookup.beh(-1811280713)).ToString()).Element(StringLookup.beh(-1811280767));
                List<ActionBase> actions = new List<ActionBase>();
                bool hasDeriveAction = false;
                bool hasSandboxAction = false;
                foreach (XElement element in root.Elements())
                {
                    ActionBase action = ActionBase.Create(element.Name.ToString());
                    action.Read(element);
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
                            Table secondTable = this.GetModule().ModelObjects.FindTableByKey(action.SecondTableName);
                            if (secondTable != null)
                            {
                                if (this.GetSelectedTable() == secondTable || MorphUtil.IsTableCyclicallyDependent(this.GetSelectedTable(), secondTable))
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
                if (CollectionTools.bdu(actions))
                {
                    if (index == -1)
                    {
                        index = this.GetSelectedTable().Actions.Count;
                    }
                    else
                    {
                        index = (index + 1);
                    }
                    ErrorLogger.kcu(actions, this.GetSelectedTable(), index);
                    this.InsertActionsIntoTable(this.GetSelectedTable(), actions, index, true, false);
                    HistoryHelper.elf(new PasteActionsChange(actions, index));
                    if (this.GetModule().AutoRun)
                    {
                        AutoRunService.btf();
                    }
                }
                else if (hasDeriveAction)
                {
                    ErrorReporter.jqt(StringLookup.beh(-1811280693), this);
                }
                else if (hasSandboxAction)
                {
                    ErrorReporter.jqt(StringLookup.beh(-1811280888), this);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.kex(ex, null);
                ErrorReporter.jqt(StringLookup.beh(-1811280816) + ex.Message, this);
            }
        }

        /// <summary>
        /// A paste into a new table needs only an active page and the actions clipboard format.
        /// </summary>
        public bool CanPasteTables()
        {
            return (this.GetActivePage() != null && Clipboard.ContainsData(StringLookup.beh(-1811280713)));
        }

        /// <summary>
        /// Builds one new table from all clipboard actions in order, derive actions included.
        /// Second tables and derive sources are resolved by key where found, without the self or
        /// cycle checks that PasteActions applies. An empty list creates no table.
        /// </summary>
        public void PasteTables()
        {
            if (!(this.CanPasteTables()))
            {
                return;
            }
            try
            {
                XElement root = XDocument.Parse(Clipboard.GetData(StringLookup.beh(-1811280713)).ToString()).Element(StringLookup.beh(-1811280767));
                List<ActionBase> actions = new List<ActionBase>();
                foreach (XElement element in root.Elements())
                {
                    ActionBase action = ActionBase.Create(element.Name.ToString());
                    action.Read(element);
                    actions.Add(action);
                    if (action.InputCount == 2)
                    {
                        Table secondTable = this.GetModule().ModelObjects.FindTableByKey(action.SecondTableName);
                        if (secondTable != null)
                        {
                            action.SecondTable = secondTable;
                        }
                    }
                    else if (action is DeriveTableAction)
                    {
                        Table sourceTable = this.GetModule().ModelObjects.FindTableByKey((action as DeriveTableAction).SourceTableName);
                        if (sourceTable != null)
                        {
                            (action as DeriveTableAction).SourceTable = sourceTable;
                        }
                    }
                }
                if (CollectionTools.bdu(actions))
                {
                    Table table = ActionValueFormatter.cfk(this.GetActivePage(), null, null, StringLookup.beh(-1811186721), true, null);
                    foreach (ActionBase action in actions)
                    {
                        ModelOperations.lfw(table, action, -1, true);
                    }
                    this.AddTableControl(table, false);
                    ErrorLogger.kcv(table);
                    HistoryHelper.elf(new PasteTablesChange(table));
                    if (this.GetModule().AutoRun)
                    {
                        AutoRunService.btf();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.kex(ex, null);
                ErrorReporter.jqt(StringLookup.beh(-1811280784) + ex.Message, this);
            }
        }

        public bool CanCopyTable()
        {
            return (this.GetSelectedTableControl() != null && this.GetSelectedTableControl().CanCopy);
        }

        /// <summary>
        /// Enter and leave swap the resize handle's brush between two looked-up resources.
        /// </summary>
        private void OnResizeHandleMouseEnter(object sender, MouseEventArgs e)
        {
            resizeHandle.vzs((System.Windows.Media.Brush)FindResource(StringLookup.beh(-1811158708)));
        }

        private void OnResizeHandleMouseLeave(object sender, MouseEventArgs e)
        {
            resizeHandle.vzs((System.Windows.Media.Brush)FindResource(StringLookup.beh(-1811185738)));
        }

        private void OnShowSideBarRequested(object sender, global::System.EventArgs e)
        {
            this.ShowSideBar();
        }

        private void OnHideSideBarRequested(object sender, global::System.EventArgs e)
        {
            this.HideSideBar();
        }

        public bool IsSideBarShown()
        {
            return this.sideBar.yst();
        }

        public void SetSideBarShown(bool shown)
        {
            this.sideBar.ysu(shown);
        }

        /// <summary>
        /// Shows the action panel and resize handle, sets the splitter to 2 pixels and restores the
        /// saved width, or 360 when none was saved. MinWidth 360 also raises any saved width below
        /// that.
        /// </summary>
        public void ShowSideBar()
        {
            WpfUtil.SetVisibility(true, new UIElement[]
            {
                this.actionPanel,
                this.resizeHandle
            });
            this.splitterColumn.Width = new GridLength(2);
            if (this.savedSideBarWidth != null)
            {
                this.sideBarColumn.Width = this.savedSideBarWidth.Value;
            }
            else
            {
                this.sideBarColumn.Width = new GridLength(360);
            }
            this.sideBarColumn.MinWidth = 360;
            this.RaiseSideBarShown();
        }

        /// <summary>
        /// Saves the current width for ShowSideBar, then collapses the column to a 9-pixel strip
        /// with a zero-width splitter.
        /// </summary>
        public void HideSideBar()
        {
            this.savedSideBarWidth = new System.Nullable<System.Windows.GridLength>(this.sideBarColumn.Width);
            WpfUtil.SetVisibility(false, new UIElement[]
            {
                this.actionPanel,
                this.resizeHandle
            });
            this.splitterColumn.Width = new GridLength(0);
            this.sideBarColumn.MinWidth = 9;
            this.sideBarColumn.Width = new GridLength(9);
            this.RaiseSideBarHidden();
        }

        public bool CanUndo()
        {
            return this.GetActivePage() != null && this.GetActivePage().ages();
        }

        public bool CanRedo()
        {
            return this.GetActivePage() != null && this.GetActivePage().aget();
        }

        /// <summary>
        /// Undo goes to the active page's ageu and always marks the project as changed afterwards;
        /// Redo does the same through agev.
        /// </summary>
        public void Undo()
        {
            if (!(this.CanUndo()))
            {
                return;
            }
            this.GetActivePage().ageu();
            this.GetProject().IsChanged = true;
        }

        public void Redo()
        {
            if (!(this.CanRedo()))
            {
                return;
            }
            this.GetActivePage().agev();
            this.GetProject().IsChanged = true;
        }

        public WorkspacePage GetWorkspacePage()
        {
            return this.editedPage;
        }

        private void SetWorkspacePage(WorkspacePage page)
        {
            this.editedPage = page;
        }

        public bool IsEditingPage()
        {
            return this.isEditingPage;
        }

        /// <summary>
        /// Switches page-edit mode; a repeated value does nothing. Entering remembers and closes
        /// the module editor, captures the active page, remembers and hides the side bar, hides the
        /// module bar and shows the workspace view. A table control gets the column bar and
        /// metadata panel; other controls collapse the table row. Leaving undoes this in reverse.
        /// Both paths end by calling actionPanel.wzn and refreshing the status bar.
        /// </summary>
        public void SetEditingPage(bool editing)
        {
            if (this.isEditingPage == editing)
            {
                return;
            }
            this.isEditingPage = editing;
            if (this.isEditingPage == true)
            {
                ErrorLogger.ker();
                this.moduleEditorWasOpen = this.IsModuleEditorOpen();
                this.SetModuleEditorOpen(false);
                this.GetModuleCanvas().hrg();
                // The page has to be captured before GetEditingControl is used, because that
                // control is read from the captured page.
                this.SetWorkspacePage(this.GetActivePage());
                this.GetWorkspacePage().ager(true);
                this.actionPanel.xbd();
                this.sideBarWasShown = this.IsSideBarShown();
                this.SetSideBarShown(false);
                WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this.moduleBar
                });
                this.GetProjectHost().ShowWorkspaceView();
                if ((this.GetEditingControl() is WorkspaceTableControl))
                {
                    var tableControl = (WorkspaceTableControl)this.GetEditingControl();
                    WpfUtil.SetVisibility(true, new UIElement[]
                    {
                        this.columnBar
                    });
                    this.columnBar.usb(tableControl);
                    this.ApplyPanelMode(this.GetPanelMode());
                    this.metadataPanel.adqk(tableControl);
                }
                else
                {
                    this.tableRow.Height = new GridLength(0, GridUnitType.Pixel);
                    this.tableRow.MinHeight = 0;
                    WpfUtil.SetVisibility(false, new UIElement[]
                    {
                        this.columnBar
                    });
                    this.columnBar.usb(null);
                }
                this.RefreshMetadataPanel();
                this.GetProjectHost().SyncFilterToggles();
            }
            else
            {
                // Leaving without a captured page returns at once, skipping the panel and status
                // bar refresh, although the flag is already false.
                if (this.GetWorkspacePage() == null)
                {
                    return;
                }
                ErrorLogger.kes();
                if ((this.GetEditingControl() is WorkspaceTableControl))
                {
                    var tableControl = (WorkspaceTableControl)this.GetEditingControl();
                    this.metadataPanel.__n38b2902d744fbe08767e6647();
                    WpfUtil.SetVisibility(false, new UIElement[]
                    {
                        this.topBorder,
                        this.splitter
                    });
                    // The table row returns to automatic height once the metadata panel closes.
                    this.tableRow.Height = System.Windows.GridLength.Auto;
                    this.tableRow.MinHeight = 0;
                    tableControl.UpdateTitleBar();
                }
                this.GetModuleCanvas().hrh();
                this.GetWorkspacePage().ager(false);
                this.SetWorkspacePage(null);
                this.actionPanel.xbe();
                if (this.sideBarWasShown)
                {
                    this.SetSideBarShown(true);
                }
                WpfUtil.SetVisibility(true, new UIElement[]
                {
                    this.moduleBar,
                    this.columnBar
                });
                this.GetProjectHost().ShowTabView();
                this.columnBar.usb(this.GetSelectedTableControl());
                // The module editor reopens only when it was open before page editing began.
                if (this.moduleEditorWasOpen)
                {
                    this.GetProjectHost().EnterEditMode();
                }
            }
            this.actionPanel.wzn();
            this.GetProjectHost().RefreshStatusBar(false);
        }

        /// <summary>
        /// Null outside page editing, since editedPage is cleared when editing ends.
        /// </summary>
        public WorkspaceObjectControl GetEditingControl()
        {
            return this.GetWorkspacePage()?.ageo();
        }

        public void RefreshMetadataPanel()
        {
            if (!(this.IsEditingPage()))
            {
                return;
            }
            this.metadataPanel.__n8241bf6e5249ee35ed93290d();
        }

        /// <summary>
        /// True only while a table control is being edited and its grid's ajgu() count is above
        /// zero; CanCopyDataGridRows applies the same test.
        /// </summary>
        public bool HasDataGridRows()
        {
            if (this.IsEditingPage())
            {
                WorkspaceTableControl tableControl = this.GetEditingControl() as WorkspaceTableControl;
                if ((tableControl != null))
                {
                    return tableControl.DataGrid.ajgu() > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the data grid dialog for the edited table. The presenter's dnl then receives the
        /// selected table control.
        /// </summary>
        public void OpenDataGridDialog()
        {
            if (!(this.HasDataGridRows()))
            {
                return;
            }
            WorkspaceTableControl tableControl = this.GetEditingControl() as WorkspaceTableControl;
            if ((tableControl != null))
            {
                DataGridDialog.rds(tableControl, Window.GetWindow(this));
            }
            this.GetProjectHost().GetPresenter().dnl(this.GetSelectedTableControl());
        }

        public bool CanCopyDataGridRows()
        {
            if (this.IsEditingPage())
            {
                WorkspaceTableControl tableControl = this.GetEditingControl() as WorkspaceTableControl;
                if ((tableControl != null))
                {
                    return tableControl.DataGrid.ajgu() > 0;
                }
            }
            return false;
        }

        public void CopyDataGridRows()
        {
            if (!(this.CanCopyDataGridRows()))
            {
                return;
            }
            WorkspaceTableControl tableControl = this.GetEditingControl() as WorkspaceTableControl;
            if ((tableControl != null))
            {
                this.GetProjectHost().GetPresenter().dng(tableControl);
            }
        }

        /// <summary>
        /// While editing, the metadata panel decides; otherwise the selected table control's
        /// CanShowTableMetadata does.
        /// </summary>
        public bool CanShowTableMetadata()
        {
            if (this.IsEditingPage())
            {
                return this.metadataPanel.adql();
            }
            return (this.GetSelectedTableControl() != null && this.GetSelectedTableControl().CanShowTableMetadata);
        }

        public void ShowTableMetadata2()
        {
            if (this.IsEditingPage())
            {
                this.metadataPanel.adqm();
                return;
            }
            if ((this.GetSelectedTableControl() != null))
            {
                this.GetSelectedTableControl().ShowTableMetadata();
            }
        }

        public bool HasMetadataChanges()
        {
            return (this.IsEditingPage() && this.metadataPanel.fcr());
        }

        public bool TryEditMetadata(string columnName, Cell cell)
        {
            return this.metadataPanel.fcp(columnName, cell);
        }

        public void SelectMetadataCell(string columnName, int row, int column)
        {
            this.metadataPanel.fcq(columnName, row, column, false);
        }

        public void EditMetadataCell(string columnName, int row, int column)
        {
            this.metadataPanel.fcq(columnName, row, column, true);
        }

        public IDataset GetOverrideDataset()
        {
            return this.GetSelectedTableControl()?.OverrideDataset;
        }

        public ViewMode GetPanelMode()
        {
            return this.metadataPanel.__n5d5d27c2fc2d3b1f640a2caf();
        }

        /// <summary>
        /// Applies the row layout first, then passes the mode to the metadata panel.
        /// </summary>
        public void SetPanelMode(ViewMode mode)
        {
            this.ApplyPanelMode(mode);
            this.metadataPanel.__n6e07bcfbeac90070ba176a10(mode);
        }

        /// <summary>
        /// None hides the top border and splitter and collapses the table and chart rows. Any other
        /// mode restores the table row to the height from metadataPanel.adqn(), with a 200-pixel
        /// minimum for the table and bottom rows, and lets the chart row size itself.
        /// </summary>
        private void ApplyPanelMode(ViewMode mode)
        {
            WpfUtil.SetVisibility(mode != ViewMode.None, new UIElement[]
            {
                this.topBorder,
                this.splitter
            });
            if ((mode == ViewMode.None))
            {
                this.tableRow.Height = new GridLength(0);
                this.tableRow.MinHeight = 0;
                this.chartRow.Height = new GridLength(0);
            }
            else
            {
                this.bottomRow.MinHeight = 200;
                this.tableRow.Height = new GridLength(this.metadataPanel.adqn());
                this.tableRow.MinHeight = 200;
                this.chartRow.Height = System.Windows.GridLength.Auto;
            }
        }

        private void OnOverrideDatasetChanged(object sender, global::Morph.CSContracts.ObjectEventArgs<global::Morph.FSContracts.IDataset> e)
        {
            this.GetProjectHost().RefreshStatusBar(false);
        }

        public ModuleEditor GetModuleEditor()
        {
            return this.moduleEditor;
        }

        private void SetModuleEditor(ModuleEditor editor)
        {
            this.moduleEditor = editor;
        }

        public bool IsModuleEditorOpen()
        {
            return this.isModuleEditorOpen;
        }

        /// <summary>
        /// Opening puts the editor into contentBorder, hides the column bar and resets the editor
        /// with afun(null) and aftz. Closing copies each model object's Left and Top onto its
        /// control on the canvas, refreshes the pages and shows the canvas and column bar again. A
        /// repeated value does nothing.
        /// </summary>
        public void SetModuleEditorOpen(bool open)
        {
            if (this.isModuleEditorOpen == open)
            {
                return;
            }
            this.isModuleEditorOpen = open;
            if (this.isModuleEditorOpen == true)
            {
                ErrorLogger.ket(this.GetModule());
                this.contentBorder.Child = this.GetModuleEditor();
                WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this.columnBar
                });
                this.GetModuleEditor().afun(null);
                this.GetModuleEditor().aftz();
            }
            else
            {
                ErrorLogger.keu(this.GetModule());
                foreach (WorkspacePage page in this.GetModuleCanvas().ijt())
                {
                    foreach (WorkspaceObjectControl control in page.agdx())
                    {
                        Canvas.SetLeft(control, control.ModelObject.Left);
                        Canvas.SetTop(control, control.ModelObject.Top);
                    }
                }
                this.RefreshPages();
                this.contentBorder.Child = this.GetModuleCanvas();
                WpfUtil.SetVisibility(true, new UIElement[]
                {
                    this.columnBar
                });
            }
        }

        public void RefreshModuleEditor()
        {
            if (this.IsModuleEditorOpen())
            {
                this.GetModuleEditor().aftz();
            }
        }

        public DataService GetReport()
        {
            return this.report;
        }

        private void SetReport(DataService reportView)
        {
            this.report = reportView;
        }

        /// <summary>
        /// Subscribed once in the constructor. The report's selecting and activating events both go
        /// to ResolveObjectSelection, like canvas and page selection. The lambdas cannot be
        /// detached, so these handlers last as long as the report.
        /// </summary>
        private void SubscribeReport()
        {
            this.GetReport().SelectionChanged += (sender, e) => this.RaiseContentChanged();
            this.GetReport().hsl(OnReportObjectSelecting);
            this.GetReport().dwc(OnReportObjectActivating);
            this.GetReport().dwe(OnReportContentChanged);
            this.GetReport().dwg((sender, e) => this.GetProjectHost().RefreshStatusBar(false));
        }

        private void OnReportObjectSelecting(object sender, CancelObjectEventArgs e)
        {
            this.ResolveObjectSelection(e);
        }

        private void OnReportObjectActivating(object sender, CancelObjectEventArgs e)
        {
            this.ResolveObjectSelection(e);
        }

        private void OnReportContentChanged(object sender, global::System.EventArgs e)
        {
            this.RaiseContentChanged();
        }

        public bool IsReportOpen()
        {
            return this.isReportOpen;
        }

        /// <summary>
        /// Opening ends page editing and closes the module editor first; their teardown puts the
        /// canvas back into contentBorder, and the report then replaces it. The column bar is
        /// hidden and the module's Report is loaded with dua. Closing shows the canvas and column
        /// bar again but does not reopen the module editor.
        /// </summary>
        public void SetReportOpen(bool open)
        {
            if (this.isReportOpen == open)
            {
                return;
            }
            this.isReportOpen = open;
            if (this.isReportOpen == true)
            {
                ErrorLogger.kev(this.GetModule());
                this.SetEditingPage(false);
                this.SetModuleEditorOpen(false);
                WpfUtil.SetVisibility(!open, new UIElement[]
                {
                    this.columnBar
                });
                this.contentBorder.Child = this.GetReport();
                WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this.columnBar
                });
                this.actionPanel.wzn();
                this.GetReport().dua(this.GetModule().Report);
            }
            else
            {
                ErrorLogger.kew(this.GetModule());
                this.contentBorder.Child = this.GetModuleCanvas();
                WpfUtil.SetVisibility(true, new UIElement[]
                {
                    this.columnBar
                });
            }
        }

        /// <summary>
        /// Reads the side bar, module bar, column bar and module editor settings from
        /// AppShell.kqv(). The stored width is applied only when the side bar starts visible,
        /// through the SetSideBarWidth callback; otherwise the saved width is cleared so
        /// ShowSideBar uses 360.
        /// </summary>
        public void LoadSideBarSettings()
        {
            this.SetSideBarShown(AppShell.kqv().ShowSideBar);
            if (this.IsSideBarShown())
            {
                ConfigurationUtil.SetGridLengthFromString(AppShell.kqv().SideBarWidth, this.SetSideBarWidth);
            }
            else
            {
                this.savedSideBarWidth = null;
            }
            this.moduleBar.maz(AppShell.kqv().ShowModuleBar);
            this.columnBar.use(AppShell.kqv().ColumnBarAggregationType);
            this.GetModuleEditor().afvv();
        }

        /// <summary>
        /// While a page is edited, the side bar is forced hidden, so the visibility saved is the
        /// one remembered on entering. The width is saved only while the side bar is shown, so a
        /// hidden one keeps the previously saved width.
        /// </summary>
        public void SaveSideBarSettings()
        {
            if (this.IsEditingPage())
            {
                AppShell.kqv().ShowSideBar = this.sideBarWasShown;
            }
            else
            {
                AppShell.kqv().ShowSideBar = this.IsSideBarShown();
            }
            if (this.IsSideBarShown())
            {
                AppShell.kqv().SideBarWidth = ConfigurationUtil.GridLengthToString(this.sideBarColumn.Width);
            }
            AppShell.kqv().ShowModuleBar = this.moduleBar.may();
            AppShell.kqv().ColumnBarAggregationType = this.columnBar.usd();
            this.GetModuleEditor().afvw();
        }

        public event global::System.EventHandler ContentChanged;

        public event ActionEventHandler ActionRequested;

        /// <summary>
        /// Adds a handler without a lock. Delegate.Combine builds a new delegate, and
        /// Interlocked.CompareExchange stores it only if the field still holds the value read;
        /// otherwise the loop retries with the newer value. For example, if another thread adds a
        /// handler between the read and the exchange, the first attempt fails and the second
        /// combines with both.
        /// </summary>
        public void AddSideBarShownHandler(global::System.EventHandler handler)
        {
            global::System.EventHandler original;
            global::System.EventHandler current = this.sideBarShown;
            do
            {
                original = current;
                global::System.EventHandler combined = (global::System.EventHandler)global::System.Delegate.Combine(original, handler);
                current = global::System.Threading.Interlocked.CompareExchange(ref this.sideBarShown, combined, original);
            } while ((object)current != (object)original);
        }

        /// <summary>
        /// Removes a handler the same way as the add loop. Removing a handler that is not present
        /// leaves the delegate as it was.
        /// </summary>
        public void RemoveSideBarShownHandler(global::System.EventHandler handler)
        {
            global::System.EventHandler original;
            global::System.EventHandler current = this.sideBarShown;
            do
            {
                original = current;
                global::System.EventHandler remaining = (global::System.EventHandler)global::System.Delegate.Remove(original, handler);
                current = global::System.Threading.Interlocked.CompareExchange(ref this.sideBarShown, remaining, original);
            } while ((object)current != (object)original);
        }

        public void AddSideBarHiddenHandler(global::System.EventHandler handler)
        {
            global::System.EventHandler original;
            global::System.EventHandler current = this.sideBarHidden;
            do
            {
                original = current;
                global::System.EventHandler combined = (global::System.EventHandler)global::System.Delegate.Combine(original, handler);
                current = global::System.Threading.Interlocked.CompareExchange(ref this.sideBarHidden, combined, original);
            } while ((object)current != (object)original);
        }

        public void RemoveSideBarHiddenHandler(global::System.EventHandler handler)
        {
            global::System.EventHandler original;
            global::System.EventHandler current = this.sideBarHidden;
            do
            {
                original = current;
                global::System.EventHandler remaining = (global::System.EventHandler)global::System.Delegate.Remove(original, handler);
                current = global::System.Threading.Interlocked.CompareExchange(ref this.sideBarHidden, remaining, original);
            } while ((object)current != (object)original);
        }

        public event global::System.EventHandler ActionPanelDocked;

        public event global::System.EventHandler ActionPanelUndocked;

        /// <summary>
        /// Each Raise method invokes its event with this view as sender; with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        protected void RaiseContentChanged()
        {
            this.ContentChanged?.Invoke(this, global::System.EventArgs.Empty);
        }

        protected void RaiseActionRequested(ActionEventArgs e)
        {
            this.ActionRequested?.Invoke(this, e);
        }

        protected void RaiseSideBarShown()
        {
            this.sideBarShown?.Invoke(this, global::System.EventArgs.Empty);
        }

        protected void RaiseSideBarHidden()
        {
            this.sideBarHidden?.Invoke(this, global::System.EventArgs.Empty);
        }

        protected void RaiseActionPanelDocked()
        {
            this.ActionPanelDocked?.Invoke(this, global::System.EventArgs.Empty);
        }

        protected void RaiseActionPanelUndocked()
        {
            this.ActionPanelUndocked?.Invoke(this, global::System.EventArgs.Empty);
        }

        /// <summary>
        /// Callback for ConfigurationUtil.SetGridLengthFromString in LoadSideBarSettings, which
        /// supplies the parsed width.
        /// </summary>
        private void SetSideBarWidth(global::System.Windows.GridLength width)
        {
            this.sideBarColumn.Width = width;
        }
    }
}
