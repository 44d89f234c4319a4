using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views {
    /// <summary>
    /// Side panel that hosts exactly one editor (currentEditor) in gridMain, plus an optional
    /// selection list that fills the space right of it, and a drop-zone overlay sharing the grid
    /// cell.
    /// </summary>
    internal sealed class WorkspaceHost : UserControl, IDisposable {
        /// <summary>
        /// The only editor in gridMain. It is null until the first Show* call, which is why most
        /// members check it for null first.
        /// </summary>
        private ProjectPanelBase currentEditor;
        private Control editorSelectionList;
        private ProjectHost model;
        private DockPanel panel;
        private Grid gridMain;
        private StatusCell dragDropDimmer;
        /// <summary>
        /// Whether the editor is pinned to the host's full width. It changes only through
        /// SetExpanded, which returns early when the value is unchanged.
        /// </summary>
        private bool expanded;

        public event EventHandler SelectionChanged;
        public event EventHandler ViewChanged;
        public event EventHandler Expanded;
        public event EventHandler Collapsed;

        public WorkspaceHost() {
            this.AllowDrop = true;
            panel = new DockPanel() { LastChildFill = true, Focusable = false };
            gridMain = new Grid();
            // gridMain is added to the DockPanel before any selection list. With LastChildFill, a
            // list added later takes the remaining space.
            DockPanel.SetDock(gridMain, Dock.Left);
            dragDropDimmer = new StatusCell() { Visibility = Visibility.Collapsed };
            dragDropDimmer.DragEnter += new DragEventHandler(dragDropDimmer_DragEnter);
            // Leaving the overlay only turns off its highlight. Hiding it is left to HideDropZone.
            dragDropDimmer.DragLeave += (sender, e) => {
                SetDropZoneActive(false);
            };
            dragDropDimmer.DragOver += (sender, e) => {
                // The check's result is ignored here. Effects is already set to Move or None, and
                // marking the event handled keeps it from reaching parent elements.
                dragDropDimmer_DragOver(sender, e);
                e.Handled = true;
            };
            dragDropDimmer.Drop += new DragEventHandler(dragDropDimmer_OnDrop);
            // The overlay sits in cell (0,0), the same cell every editor is placed in.
            // ShowDropZone raises its z-order so it draws on top.
            WpfUtil.AddToGrid(dragDropDimmer, gridMain, 0, 0, 1, 1);
            panel.Children.Add(gridMain);
            this.Content = panel;
        }

        public ProjectHost GetModel() {
            return model;
        }

        /// <summary>
        /// Moves the TabsChanged subscription from the previous model to the new one, so each tab
        /// change runs Refresh once.
        /// </summary>
        public void SetModel(ProjectHost value) {
            if (model != null) {
                model.TabsChanged -= new EventHandler(Model_TabsChanged);
            }
            model = value;
            model.TabsChanged += new EventHandler(Model_TabsChanged);
        }

        /// <summary>
        /// The branches run in priority order. While unlocked: selected columns, then several
        /// actions, then the active action, then the table, then the chart, then the start panel.
        /// For example, if columns are selected and a chart is also active, the data view wins.
        /// While locked, a selected report item is shown if there is one, otherwise the initial
        /// view.
        /// </summary>
        public void Refresh() {
            if (!GetModel().IsLocked()) {
                if (GetModel().HasSelectedColumns()) {
                    ShowDataView();
                } else if (GetModel().HasMultipleActionsSelected()) {
                    ShowActionGroupView();
                } else if (GetModel().GetActiveAction() != null && GetModel().IsActionSelected()) {
                    ShowValueView();
                } else if (GetModel().GetActiveTableControl() != null) {
                    ShowActionView(false);
                } else if (GetModel().GetActiveChartControl() != null) {
                    ShowAxisView();
                } else {
                    ShowStartView();
                }
            } else if (GetModel().GetReportPanel() != null && GetModel().GetReportPanel().GetSelectedItem() != null) {
                ShowReportItemView();
            } else {
                ShowInitialView();
            }

            // This is raised after every refresh, including refreshes where the editor was only
            // reloaded and not replaced.
            OnSelectionChanged();
        }

        public ProjectPanelBase GetCurrentView() {
            return currentEditor;
        }

        /// <summary>
        /// The old editor is disposed before it leaves the grid. The new one gets the model, this
        /// host as its context and a change handler, all before OnLoaded runs, so OnLoaded can rely
        /// on them.
        /// </summary>
        private void ShowEditor(ProjectPanelBase editor) {
            if (currentEditor != null) {
                GetCurrentView().Dispose();
                gridMain.Children.Remove(GetCurrentView());
            }

            currentEditor = editor;
            currentEditor.SetProjectHost(GetModel());
            currentEditor.SetPanelContext(this);
            currentEditor.AddChangedHandler(new EventHandler(currentEditor_OnWorkspaceModelChanged));
            WpfUtil.AddToGrid(currentEditor, gridMain, 0, 0, 1, 1);
            // This drops any selection list that belonged to the previous editor and collapses the
            // panel. The collapse sets the width of the editor just installed back to automatic.
            SetCurrentPanel(null);
            currentEditor.OnLoaded();
        }

        public Control GetCurrentPanel() {
            return editorSelectionList;
        }

        /// <summary>
        /// Passing null removes the list and collapses the panel; a non-null list is added last, so
        /// it fills the space right of the editor, and does not change the expanded state.
        /// </summary>
        public void SetCurrentPanel(Control uc) {
            if (editorSelectionList != null) {
                panel.Children.Remove(editorSelectionList);
            }

            editorSelectionList = uc;
            if (editorSelectionList != null) {
                panel.Children.Add(editorSelectionList);
                DockPanel.SetDock(editorSelectionList, Dock.Left);
            } else {
                SetExpanded(false);
            }
        }

        public void ShowPlaceholderView() {
            if (!IsPlaceholderView()) {
                ShowEditor(new PlaceholderView());
            }
        }

        public void ShowDataView() {
            // When the column picker is already showing, it is reused with the current column
            // selection instead of being rebuilt.
            if (IsDataView()) {
                GetDataView().SetColumns(GetModel().GetSelectedColumns());
                GetDataView().OnLoaded();
            } else {
                ShowEditor(new ColumnFormatPicker(GetModel().GetSelectedColumns()));
            }
        }

        public void ShowStartView() {
            if (IsStartView()) {
                GetStartView().OnLoaded();
            } else {
                ShowEditor(new StartPanel());
            }
        }

        /// <summary>
        /// Does nothing without an active table. If the table's active action is selected, it calls
        /// SelectActiveAction and returns without changing the editor.
        /// </summary>
        public void ShowActionView(bool activate) {
            if (GetModel().GetActiveTableControl() == null) {
                return;
            }
            if (GetModel().GetActiveTableControl().IsActiveActionSelected) {
                GetModel().GetActiveTableControl().SelectActiveAction(false, true);
                return;
            }
            // The casts to object force a reference comparison. An ActionView is rebuilt only when
            // it belongs to a different table, and activate matters only when a new view is built.
            if (!IsActionView() || (object)GetActionView().GetTableControl() != (object)GetModel().GetActiveTableControl()) {
                ActionView view = new ActionView(GetModel().GetActiveTableControl());
                if (activate) {
                    view.Activate();
                }
                ShowEditor(view);
            }
        }

        private void ShowActionGroupView() {
            if (!GetModel().HasMultipleActionsSelected()) {
                return;
            }
            if (IsActionGroupView()) {
                GetActionGroupView().OnLoaded();
            } else {
                ShowEditor(new ActionGroupPanel(GetModel().GetActiveTableControl()));
            }
        }

        public void ShowValueView() {
            // The editor is rebuilt when the current one is not a value view or edits a different
            // action. Otherwise the existing editor is reloaded in place.
            if (!IsValueView() || (object)GetValueView().GetEditor().GetAction() != (object)GetModel().GetActiveAction()) {
                Type editorType = ActionIcons.GetEditorType(GetModel().GetActiveAction().GetType());
                ColumnMappingHost host = new ColumnMappingHost();
                // The host is installed, and its OnLoaded runs, before the action editor is
                // created and given to it.
                ShowEditor(host);
                // Activator.CreateInstance needs a public parameterless constructor on the type
                // returned by GetEditorType. The cast throws if that type is not an
                // ActionEditorBase.
                ActionEditorBase editor = (ActionEditorBase)Activator.CreateInstance(editorType);
                editor.SetAction(GetModel().GetActiveAction());
                host.SetEditor(editor);
            } else {
                GetValueView().Reload(true);
            }
        }

        /// <summary>
        /// Always builds a new view, even when a chart view is already shown. Nothing selected
        /// gives the chart page editor. A selected category or series gets its own editor. Any
        /// other element leaves editor null, and null is passed to ShowChart.
        /// </summary>
        public void ShowAxisView() {
            ChartPageView view = new ChartPageView(GetModel().GetActiveChartControl());
            ShowEditor(view);
            CategoryEditorBase editor = null;
            if (GetModel().GetActiveChartControl().GetSelectedElement() == null) {
                editor = new ChartEditorPage();
            } else if (GetModel().GetActiveChartControl().GetSelectedElement() is Morph.CSContracts.Charting.Category) {
                editor = new CategorySortEditor((Morph.CSContracts.Charting.Category)GetModel().GetActiveChartControl().GetSelectedElement());
            } else if (GetModel().GetActiveChartControl().GetSelectedElement() is Morph.CSContracts.Charting.Series) {
                editor = new SeriesEditor((Morph.CSContracts.Charting.Series)GetModel().GetActiveChartControl().GetSelectedElement());
            }
            view.ShowChart(editor);
        }

        public void ShowInitialView() {
            ShowEditor(new InitialView());
        }

        /// <summary>
        /// Same as ShowInitialView, but also calls ShowStartup once the view is installed.
        /// </summary>
        public void ShowStartupView() {
            InitialView view = new InitialView();
            ShowEditor(view);
            view.ShowStartup();
        }

        public void ShowReportItemView() {
            if (GetModel().GetReportPanel().GetSelectedItem() != null) {
                ReportObjectView view = new ReportObjectView();
                ShowEditor(view);
                EditorBase editor = null;
                // The editor is chosen by the report object's runtime type. A type not listed
                // leaves editor null for SetReportItem.
                Morph.CSContracts.Reporting.ReportObject obj = GetModel().GetReportPanel().GetSelectedItem().GetReportObject();
                if (obj is Morph.CSContracts.Reporting.ReportText) {
                    editor = new ReportTextEditor((Morph.CSContracts.Reporting.ReportText)obj);
                } else if (obj is Morph.CSContracts.Reporting.ReportTitle) {
                    editor = new ReportTitleEditor((Morph.CSContracts.Reporting.ReportTitle)obj);
                } else if (obj is Morph.CSContracts.Reporting.ReportImage) {
                    editor = new ReportImageEditor((Morph.CSContracts.Reporting.ReportImage)obj);
                } else if (obj is Morph.CSContracts.Reporting.ReportTable) {
                    editor = new TableItemView((Morph.CSContracts.Reporting.ReportTable)obj);
                } else if (obj is Morph.CSContracts.Reporting.ReportChart) {
                    editor = new ChartItemView((Morph.CSContracts.Reporting.ReportChart)obj);
                }
                view.SetReportItem(editor);
            } else {
                ShowEditor(new InitialView());
            }
        }

        public void ShowSummaryView() {
            ShowEditor(new SummaryView());
        }

        public bool IsExpanded() {
            return expanded;
        }

        /// <summary>
        /// Expanding pins the editor to the host's current ActualWidth. Collapsing removes the
        /// selection list and sets the width back to NaN, which WPF treats as automatic. Either
        /// way, a current editor must exist.
        /// </summary>
        public void SetExpanded(bool value) {
            if (expanded == value) {
                return;
            }
            expanded = value;
            if (expanded) {
                GetCurrentView().Width = ActualWidth;
                OnExpanded();
            } else {
                // SetCurrentPanel(null) calls SetExpanded(false) again. That inner call returns at
                // once because expanded is already false, so the two methods do not recurse.
                SetCurrentPanel(null);
                GetCurrentView().Width = double.NaN;
                OnCollapsed();
            }
        }

        /// <summary>
        /// Returns null when no editor is shown. Otherwise it returns the editor's three-state
        /// answer for bNext.
        /// </summary>
        public Nullable<bool> ConfirmCurrentView(bool bNext) {
            if (GetCurrentView() != null) {
                return GetCurrentView().ValidateOptions(bNext);
            } else {
                return null;
            }
        }

        public bool IsCurrentViewReady() {
            // With no editor there is nothing to validate, so the host counts as ready.
            return GetCurrentView() == null || GetCurrentView().IsValid();
        }

        public void BeginEditCurrentView() {
            if (GetCurrentView() != null) {
                GetCurrentView().OnActiveChanged(true);
            }
        }

        public void CommitCurrentView() {
            if (GetCurrentView() != null) {
                GetCurrentView().OnLoaded();
            }
        }

        public bool IsPlaceholderView() {
            return GetCurrentView() is PlaceholderView;
        }
        public bool IsValueView() {
            return GetCurrentView() is ColumnMappingHost;
        }
        public bool IsAxisView() {
            return GetCurrentView() is ChartPageView;
        }
        public bool IsActionGroupView() {
            return GetCurrentView() is ActionGroupPanel;
        }
        public bool IsActionView() {
            return GetCurrentView() is ActionView;
        }
        public bool IsStartView() {
            return GetCurrentView() is StartPanel;
        }
        /// <summary>
        /// The three start-panel tests are false unless the start panel is showing. Then each
        /// reports which of its tabs is selected.
        /// </summary>
        public bool StartViewHasNext() {
            return IsStartView() && GetStartView().IsConnectionTabSelected();
        }
        public bool StartViewHasPrevious() {
            return IsStartView() && GetStartView().IsRemoteTabSelected();
        }
        public bool StartViewIsFinal() {
            return IsStartView() && GetStartView().IsSummaryTabSelected();
        }
        public bool IsDataView() {
            return GetCurrentView() is ColumnFormatPicker;
        }
        public bool IsReportItemView() {
            return GetCurrentView() is ReportObjectView;
        }
        public bool HasDataConnectors() {
            return GetValueSource() != null && GetValueSource().UsesDataConnectors;
        }
        /// <summary>
        /// Despite the name, this reports whether the current editor has unsaved changes.
        /// </summary>
        public bool CanEdit() {
            return GetCurrentView() != null && GetCurrentView().HasUnsavedChanges();
        }

        /// <summary>
        /// Each typed getter returns null when a different kind of editor is showing, so callers
        /// must check the result.
        /// </summary>
        public StartPanel GetStartView() {
            if (IsStartView()) {
                return (StartPanel)GetCurrentView();
            } else {
                return null;
            }
        }
        public ColumnMappingHost GetValueView() {
            if (IsValueView()) {
                return (ColumnMappingHost)GetCurrentView();
            } else {
                return null;
            }
        }
        public ChartPageView GetAxisView() {
            if (IsAxisView()) {
                return (ChartPageView)GetCurrentView();
            } else {
                return null;
            }
        }
        /// <summary>
        /// The action editor inside the value view, or null when the value view is not showing.
        /// </summary>
        public ActionEditorBase GetValueSource() {
            if (GetValueView() != null) {
                return GetValueView().GetEditor();
            } else {
                return null;
            }
        }
        public ActionGroupPanel GetActionGroupView() {
            if (IsActionGroupView()) {
                return (ActionGroupPanel)GetCurrentView();
            } else {
                return null;
            }
        }
        public ActionView GetActionView() {
            if (IsActionView()) {
                return (ActionView)GetCurrentView();
            } else {
                return null;
            }
        }
        public ColumnFormatPicker GetDataView() {
            if (IsDataView()) {
                return (ColumnFormatPicker)GetCurrentView();
            } else {
                return null;
            }
        }

        /// <summary>
        /// Unsubscribing from the model stops tab changes from refreshing a disposed host. A new
        /// delegate with the same target and method removes the original subscription. The editor
        /// is disposed but stays in the grid.
        /// </summary>
        public void Dispose() {
            if (model != null) {
                model.TabsChanged -= new EventHandler(Model_TabsChanged);
            }
            if (GetCurrentView() != null) {
                GetCurrentView().Dispose();
            }
        }

        public void PrepareCurrentView() {
            if (GetCurrentView() != null) {
                GetCurrentView().OnUnloaded();
            }
        }

        public void ReleaseCurrentView() {
            if (GetCurrentView() != null) {
                GetCurrentView().Refresh();
            }
        }

        public void ShowDropZone(bool useFirstText) {
            // Chooses one of two lookup keys for the overlay text. The overlay starts without its
            // highlight.
            dragDropDimmer.CellText = useFirstText ? StringTable.Lookup(1419650635) : StringTable.Lookup(1419650487);
            dragDropDimmer.SetActive(false);
            WpfUtil.SetVisibility(true, new UIElement[] { dragDropDimmer });
            // Editors keep the default z-index of 0, so 1 is enough to draw the overlay above them
            // in the shared cell.
            Panel.SetZIndex(dragDropDimmer, 1);
        }

        public void HideDropZone() {
            WpfUtil.SetVisibility(false, new UIElement[] { dragDropDimmer });
        }

        private void SetDropZoneActive(bool active) {
            dragDropDimmer.SetActive(active);
        }

        /// <summary>
        /// Shared validation for DragOver, DragEnter and Drop. It accepts only a non-empty
        /// List&lt;ActionBase&gt; whose first action has a Table; the other actions are not
        /// checked. Effects is set to None first, so a rejected drag never shows Move.
        /// </summary>
        private bool dragDropDimmer_DragOver(object sender, DragEventArgs e) {
            e.Effects = DragDropEffects.None;
            if (!(e.Data.GetDataPresent(typeof(List<ActionBase>)))) {
                return false;
            }

            List<ActionBase> fromActions = (List<ActionBase>)e.Data.GetData(typeof(List<ActionBase>));
            if (CollectionUtil.IsListNullOrEmpty(fromActions) || fromActions[0].Table == null) {
                return false;
            }
            e.Effects = DragDropEffects.Move;
            return true;
        }

        private void dragDropDimmer_DragEnter(object sender, DragEventArgs e) {
            if (dragDropDimmer_DragOver(sender, e)) {
                SetDropZoneActive(true);
            }
        }

        private void dragDropDimmer_OnDrop(object sender, DragEventArgs e) {
            // The drop is checked again because the data may differ from what DragEnter saw.
            if (!(dragDropDimmer_DragOver(sender, e))) {
                return;
            }

            // The deletion goes through the model's DeleteActions. The dragged list is used only
            // to decide whether the drop is accepted. Handled is set even when the model refuses
            // to delete.
            if (GetModel().CanDeleteActions()) {
                GetModel().DeleteActions();
            }
            e.Handled = true;
        }

        /// <summary>
        /// The four On* raisers check for null, so an event with no subscribers raises nothing.
        /// </summary>
        protected void OnSelectionChanged() {
            if (SelectionChanged != null) {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        protected void OnViewChanged() {
            if (ViewChanged != null) {
                ViewChanged(this, EventArgs.Empty);
            }
        }

        protected void OnExpanded() {
            if (Expanded != null) {
                Expanded(this, EventArgs.Empty);
            }
        }

        protected void OnCollapsed() {
            if (Collapsed != null) {
                Collapsed(this, EventArgs.Empty);
            }
        }

        private void Model_TabsChanged(object sender, EventArgs e) {
            Refresh();
        }

        /// <summary>
        /// Forwards the editor's change notification as ViewChanged. This is separate from
        /// SelectionChanged, which Refresh raises.
        /// </summary>
        private void currentEditor_OnWorkspaceModelChanged(object sender, EventArgs e) {
            OnViewChanged();
        }
    }
}
