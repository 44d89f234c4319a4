/*
 * Shows a cross table inside a workspace, binds its menu items to named commands and recomputes
 * the table off the UI thread. It keeps the analysis table plus a cloned snapshot of its core,
 * which is the "before" state recorded in undo entries. Commands are registered on Loaded and
 * cleared on Unloaded. Each refresh asks the enable and visibility handlers about every command
 * name, and execution dispatches on the same names. Edits arrive through RunTableOperation or
 * ReloadColumns, which mark the project changed, push an undo entry and await Update. Update
 * cancels any earlier run, builds an F# config from the core, computes on a long-running task, and
 * only the latest run refreshes the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Config = Morph.FSContracts.CrossTableConfig;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;
using SortOrder = Morph.FSContracts.SortTypes.SortOrder;

namespace Views
{
    //----------------------------------------------------------------------------------------------
    /// <summary>
    ///   Workspace view of a cross table: context menu commands, cell selection filters
    ///   and the table update lifecycle.
    /// </summary>
    internal sealed partial class CrossTableControl2 : WorkspaceTableViewBase
    {
        //------------------------------------------------------------------------------------------
        private AnalysisCrossTable analysisTable; private CrossTableCore savedCore;
        //------------------------------------------------------------------------------------------
        private ContextMenu contextMenu;
        /// <summary>
        /// Context menu items looked up by name in InitializeContextMenu. RegisterCommands then
        /// binds each one to a command name on CommandRouter.
        /// </summary>
        private MenuItem copyTableItem, copyObjectItem, legendItem, openAnalysisItem, showInDiagramItem, renameItem, moveToGroupItem, moveToNewGroupItem, removeItem;
        /// <summary>
        /// Info items on the rows, columns and metrics axis menus of the grid. All three share one
        /// command name, so a single enable check and a single handler serve them.
        /// </summary>
        private MenuItem rowsColumnInfoItem, columnsColumnInfoItem, metricsColumnInfoItem;
        /// <summary>
        /// Header menu items returned by the grid in AddHeaderFooterMenuItems, kept here so
        /// RegisterCommands can bind them to command names.
        /// </summary>
        private MenuItem clearSelectionItem, resetSelectionItem, includeColumnItem, excludeColumnItem;
        /// <summary>
        /// Footer menu items. OnIsVisible shows or hides them depending on whether the selected row
        /// lies inside or past the table's rows.
        /// </summary>
        private MenuItem resetRowSelectionItem, excludeMetricItem, includeRowItem, excludeRowItem;
        /// <summary>
        /// Source for the latest Update run. Each run replaces it, and in finally a run compares
        /// its own local source against it, so a superseded run leaves the view refresh to the
        /// newer one.
        /// </summary>
        private CancellationTokenSource loadCancellation;

        //------------------------------------------------------------------------------------------
        internal static string ContextMenuKey => ResourceStrings.ResolveString(548439988);
        /// <summary>
        /// Names used to find each menu item in the context menu's logical tree. Each one is
        /// resolved by id every time the property is read.
        /// </summary>
        internal static string CopyTableItemName => ResourceStrings.ResolveString(548439972);
        internal static string CopyObjectItemName => ResourceStrings.ResolveString(548439113);
        internal static string LegendItemName => ResourceStrings.ResolveString(548439934);
        internal static string OpenAnalysisItemName => ResourceStrings.ResolveString(548439833);
        internal static string ShowInDiagramItemName => ResourceStrings.ResolveString(548439869);
        internal static string RenameItemName => ResourceStrings.ResolveString(548655832);
        internal static string MoveToGroupItemName => ResourceStrings.ResolveString(548658643);
        internal static string MoveToNewGroupItemName => ResourceStrings.ResolveString(548439846);
        internal static string RemoveItemName => ResourceStrings.ResolveString(548496891);

        //------------------------------------------------------------------------------------------
        public ShortcutManager CommandRouter = new ShortcutManager();
        /// <summary>
        /// Builds the view by loading the XAML, binding the context menu fields, setting drop rules
        /// and cell filtering on the grid, and adding the axis, header and footer menu items.
        /// Commands are registered later, on Loaded, not here.
        /// </summary>
        public CrossTableControl2()
        {
            // InitializeComponent must come first, because the later calls use tableGrid and
            // FindResource, which need the XAML content and resources.
            this.InitializeComponent();
            this.InitializeContextMenu();
            // The same predicate gates drops on columns, rows and metrics. Only column drops get a
            // callback.
            this.tableGrid.SetCanDropToColumns(HasTableForColumns);
            this.tableGrid.SetCanDropToRows(HasTableForColumns);
            this.tableGrid.SetCanDropToMetrics(HasTableForColumns);
            this.tableGrid.SetDropColumnsCallback(SelectTableForColumns);
            // A cell is filtered only when the row filter returns false. With no row filter the
            // null-conditional gives null, null == false is false, and no cell is filtered.
            this.tableGrid.SetCellFilter((row, column) =>
                GetRowFilter()?.Invoke(new Tuple<CrossTableControl2, int, int>(this, row, column)) == false);
            // These only add items to the grid's menus. RegisterCommands binds the returned items
            // to command names later.
            this.AddAxisMenuItems();
            this.AddHeaderFooterMenuItems();
        }
        //------------------------------------------------------------------------------------------
        public AnalysisCrossTable GetAnalysisTable() => analysisTable;
        private void SetAnalysisTable(AnalysisCrossTable table) => analysisTable = table;
        /// <summary>
        /// Reads the core back from the grid, which Initialize feeds from the analysis table.
        /// Update treats a null result as nothing to show.
        /// </summary>
        public CrossTableCore GetCrossTableCore() => tableGrid.GetCrossTable();
        //------------------------------------------------------------------------------------------
        protected override FrameworkElement ContentControl => rootGrid;
        //------------------------------------------------------------------------------------------
        private void OnLoaded(object sender, RoutedEventArgs e) { RegisterCommands(); }

        /// <summary>
        /// Drops the commands registered on Loaded. Loaded can fire again later, which is why
        /// RegisterCommands starts with Reset.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e) { CommandRouter.Clear3(); }

        /// <summary>
        /// Entry point for showing a table. It stores the table, sets the title, takes the
        /// savedCore snapshot and initializes the grid. It does not compute data: no Update runs
        /// here.
        /// </summary>
        public void LoadAnalysisTable(AnalysisCrossTable table) {
            SetAnalysisTable(table); 
            titleBox.Text = table.Name; 
            // This snapshot is the "before" side of the first undo entry that ReloadColumns
            // records.
            savedCore = GetAnalysisTable().Core.Clone(); 
            tableGrid.Initialize(table.Core, GetAnalysisTable()); 
        }
        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Raised when the table type has changed so the tab showing the table is refreshed.
        /// </summary>
        private void OnTableTypeChanged(object sender, ObjectEventArgs<int> e) {
            // A table type change marks the project as modified before the tab is rebuilt from the
            // analysis view's table.
            GetWorkArea().Project.IsChanged=true;
            GetWorkArea().ReportTabControl.RefreshTable(GetAnalysisTable().AnalysisView.Table,GetAnalysisTable());
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The row filter may consume the right click only while the table control is not
            // selected. A missing filter leaves the event unhandled.
            if (!this.IsTableControlSelected) e.Handled = GetRowFilter()?.Invoke(this) ?? false;
        }
        //------------------------------------------------------------------------------------------
        public FontSizeSetting GetSelection() { return tableGrid.GetStyle(); }
        //------------------------------------------------------------------------------------------
        public void SetSelection(FontSizeSetting value) { tableGrid.SetStyle(value); }
        //------------------------------------------------------------------------------------------
        public override TableState State { 
            get=>base.State; 
            set
            { 
                // The base keeps the value. The two calls below keep exactly one of grid and
                // placeholder visible, with the placeholder shown only when collapsed.
                base.State = value;
                WpfUtil.SetVisibility(base.State != TableState.Collapsed, new UIElement[] { tableGrid });
                WpfUtil.SetVisibility(base.State == TableState.Collapsed, new UIElement[] { placeholderBorder });
            }
        }
        //------------------------------------------------------------------------------------------
        public override int? ConnectorTop => State == TableState.Collapsed || !tableGrid.IsLegendVisible()?null:(int?)(tableGrid.GetLegendHeight()/2d+tableGrid.GetLegendMarginTop()+tableGrid.Margin.Top);
        //------------------------------------------------------------------------------------------
        public override AnalysisObject AnalysisObject => GetAnalysisTable();
        //------------------------------------------------------------------------------------------
        public override void Focus() { this.tableGrid.Focus(); }
        //------------------------------------------------------------------------------------------
        public void SelectCellAt(int column, int row) { tableGrid.SetSelection(column,row); }
        //------------------------------------------------------------------------------------------
        private void OnPropertiesChanged(object sender, ObjectEventArgs<Tuple<NamedItemCollection, bool>> e) { RunTableOperation(e.Object.Item1,true,false); }
        //------------------------------------------------------------------------------------------
        public async void RunTableOperation(
            NamedItemCollection operation,
            bool refreshSideBar,
            bool suppressLog
        )
        {
            // An empty operation does nothing: the project stays unchanged, no undo entry is
            // pushed and no update runs.
            if (!operation.HasItems()) return;

            GetWorkArea().Project.IsChanged=true;
            // The snapshot is taken from the current core, so a following ReloadColumns records
            // this state as its "before" value.
            savedCore = GetAnalysisTable().Core.Clone();

            // suppressLog skips both the undo entry and the debug log line. The grid is still
            // re-initialized and Update still runs.
            if (!suppressLog)
            {
                UndoRedoManager.Push(new NavigationCommand(operation, null));
                var message =
                    ResourceStrings.ResolveString(548434783) + GetAnalysisTable().Name +
                    ResourceStrings.ResolveString(548645499) + GetTableControl().Table.Name +
                    ResourceStrings.ResolveString(548609287);
                // Each binding contributes its target type name and property name. The pieces are
                // joined with a separator string onto the message prefix.
                message += StringUtil.JoinStringList(
                    operation.Select(binding =>
                        binding.GetTarget().GetType().Name + ResourceStrings.ResolveString(548617795) + binding.GetPropertyName()),
                    ResourceStrings.ResolveString(548612233));
                Loggers.Ui.Debug(message);
            }

            // Re-initializes the grid from the edited core. Update repeats this step itself before
            // computing.
            tableGrid.Initialize(GetAnalysisTable().Core,GetAnalysisTable());

            // The sidebar is synced only when refreshSideBar is set and the sidebar is visible.
            // OnPropertiesChanged always passes true.
            if(refreshSideBar && GetWorkArea().SideBar.Visible())
                GetWorkArea().SideBar.Sync();

            // Callers cannot await this method. Update handles its own computation errors by
            // showing the message in the grid.
            await Update();
        }
        //------------------------------------------------------------------------------------------
        private void RegisterCommands()
        {
            // Reset clears earlier registrations before the items are bound again, since Loaded
            // can fire more than once.
            CommandRouter.Reset();
            CommandRouter.Register(ResourceStrings.ResolveString(548440001), copyTableItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548439307), copyObjectItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548663721), legendItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548440033), openAnalysisItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548439944), showInDiagramItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548663532), renameItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548658757), moveToGroupItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548442075), moveToNewGroupItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548612714), removeItem, null);
            // One command name covers the info items of all three axis menus.
            CommandRouter.Register(ResourceStrings.ResolveString(548439350), new UIElement[] { rowsColumnInfoItem, columnsColumnInfoItem, metricsColumnInfoItem });
            CommandRouter.Register(ResourceStrings.ResolveString(548439330), clearSelectionItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548439248), resetSelectionItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548439289), includeColumnItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548439269), excludeColumnItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548439188), resetRowSelectionItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548439231), excludeMetricItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548439216), includeRowItem, null);
            CommandRouter.Register(ResourceStrings.ResolveString(548439131), excludeRowItem, null);
            // After the items are registered, the host element and three handlers are attached:
            // enable state, visibility and execution, each keyed by command name.
            CommandRouter.SetHostElement(this);
            CommandRouter.AddDiagramRequestedHandler(new CanExecuteHandler(OnCanExecute));
            CommandRouter.AddDependencyRequestedHandler(new CommandIsVisibleHandler(OnIsVisible));
            CommandRouter.AddTriggeredHandler(new CommandExecutedHandler(OnCommandExecuted));
            // Evaluates every command once, so the items start with the correct enabled and
            // visible state.
            RefreshCommands();
        }
        //------------------------------------------------------------------------------------------
        private void OnCommandExecuted(object sender, NamedValueEventArgs e)
        {
            var name = e.GetName();
            // Dispatch compares the command name with resolved strings. A null name or an
            // unmatched name does nothing.
            if (name == null) return;

            // The first matching name wins. Two different command names, one from the header menu
            // and one from the footer menu, both call ResetGridSelection.
            if (name == ResourceStrings.ResolveString(548440001)) GetWorkArea().CopySelectedTable();
            else if (name == ResourceStrings.ResolveString(548439307)) GetTableControl().CopyAnalysisObject();
            else if (name == ResourceStrings.ResolveString(548663721)) tableGrid.PromptLegendAsync();
            else if (name == ResourceStrings.ResolveString(548440033)) GetTableControl().OpenInAnalysisView();
            else if (name == ResourceStrings.ResolveString(548439944)) GetTableControl().ShowInModuleDiagram();
            else if (name == ResourceStrings.ResolveString(548663532)) GetTableControl().StartEditingTitle();
            else if (name == ResourceStrings.ResolveString(548658757)) GetWorkArea().MoveSelectedTableToGroup();
            else if (name == ResourceStrings.ResolveString(548442075)) GetWorkArea().MoveSelectedTableToNewGroup(false);
            else if (name == ResourceStrings.ResolveString(548612714)) GetWorkArea().RemoveSelectedTable();
            else if (name == ResourceStrings.ResolveString(548439350)) ShowSelectedColumnInfo();
            else if (name == ResourceStrings.ResolveString(548439330)) tableGrid.ClearSelection();
            else if (name == ResourceStrings.ResolveString(548439248)) tableGrid.ResetGridSelection();
            else if (name == ResourceStrings.ResolveString(548439289)) IncludeSelectedColumn();
            else if (name == ResourceStrings.ResolveString(548439269)) ExcludeSelectedColumn();
            else if (name == ResourceStrings.ResolveString(548439188)) tableGrid.ResetGridSelection();
            else if (name == ResourceStrings.ResolveString(548439231)) ExcludeSelectedMetric();
            else if (name == ResourceStrings.ResolveString(548439216)) IncludeSelectedRow();
            else if (name == ResourceStrings.ResolveString(548439131)) ExcludeSelectedRow();
        }
        //------------------------------------------------------------------------------------------
        public void RefreshCommands() { CommandRouter.RequestAll(); }

        //------------------------------------------------------------------------------------------
        #region Context menu handling

        private void OnCanExecute(object sender, StatusEventArgs e)
        {
            var name = e.GetMessage();
            // SetIsHandled carries the enabled state. A null name is enabled, and so is any name
            // not tested below, such as the include and exclude commands.
            if (name == null) { e.SetIsHandled(true); return; }

            // Legend needs field names in the grid. Opening the analysis needs a work area that is
            // not in analysis mode; a missing work area gives null, which is not false, so the
            // item is disabled. Group moves follow the work area flags, or false when there is
            // none. Column info and metric exclusion need a selection.
            if (name == ResourceStrings.ResolveString(548440001)) e.SetIsHandled(true);
            else if (name == ResourceStrings.ResolveString(548439307)) e.SetIsHandled(true);
            else if (name == ResourceStrings.ResolveString(548663721)) e.SetIsHandled(tableGrid.HasFieldNames());
            else if (name == ResourceStrings.ResolveString(548440033)) e.SetIsHandled(GetWorkArea()?.AnalysisMode == false);
            else if (name == ResourceStrings.ResolveString(548439944)) e.SetIsHandled(true);
            else if (name == ResourceStrings.ResolveString(548663532)) e.SetIsHandled(true);
            else if (name == ResourceStrings.ResolveString(548658757)) e.SetIsHandled(GetWorkArea()?.CanMoveSelectedTableToGroup ?? false);
            else if (name == ResourceStrings.ResolveString(548442075)) e.SetIsHandled(GetWorkArea()?.CanMoveSelectedTableToNewGroup ?? false);
            else if (name == ResourceStrings.ResolveString(548612714)) e.SetIsHandled(true);
            else if (name == ResourceStrings.ResolveString(548439350)) e.SetIsHandled(HasSelectedColumnName());
            else if (name == ResourceStrings.ResolveString(548439231)) e.SetIsHandled(HasSelectedCell());
            else e.SetIsHandled(true);
        }
        //------------------------------------------------------------------------------------------
        private void OnIsVisible(object sender, MessageEventArgs2 e)
        {
            var name = e.GetMessage();
            // Visibility works like the enable check: null and unlisted names stay visible.
            if (name == null) { e.SetProceed(true); return; }

            // These three follow the same work area conditions as their enable checks, so an item
            // that cannot run is also hidden.
            if (name == ResourceStrings.ResolveString(548440033))
                e.SetProceed(GetWorkArea()?.AnalysisMode == false);
            else if (name == ResourceStrings.ResolveString(548658757))
                e.SetProceed(GetWorkArea()?.CanMoveSelectedTableToGroup ?? false);
            else if (name == ResourceStrings.ResolveString(548442075))
                e.SetProceed(GetWorkArea()?.CanMoveSelectedTableToNewGroup ?? false);
            else if (name == ResourceStrings.ResolveString(548439188) || name == ResourceStrings.ResolveString(548439231))
            {
                var selectedRow = tableGrid.GetSelectedRow();
                // These two items show only past the last row. With 3 rows lastRow is 2, so
                // selected row 3 shows them. With no cross table lastRow is null, the lifted
                // comparison is false, and they stay hidden.
                var lastRow = tableGrid.GetCrossTable()?.Rows.Count - 1;
                e.SetProceed(selectedRow > lastRow);
            }
            else if (name == ResourceStrings.ResolveString(548439216) || name == ResourceStrings.ResolveString(548439131))
            {
                var selectedRow = tableGrid.GetSelectedRow();
                // This is the complement of the rule above: the items show for selected rows up to
                // lastRow, and are hidden past it or when there is no cross table.
                var lastRow = tableGrid.GetCrossTable()?.Rows.Count - 1;
                e.SetProceed(selectedRow <= lastRow);
            }
            else e.SetProceed(true);
        }
        //------------------------------------------------------------------------------------------
        private void InitializeContextMenu(){
            // The menu comes from resources, and each item is found by name in its logical tree. A
            // name that is not found leaves its field null. A found element that is not a MenuItem
            // makes the cast throw.
            contextMenu = (ContextMenu)FindResource(ContextMenuKey);
            copyTableItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu,CopyTableItemName);
            copyObjectItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu,CopyObjectItemName);
            legendItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu,LegendItemName);
            openAnalysisItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu,OpenAnalysisItemName);
            showInDiagramItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu,ShowInDiagramItemName);
            renameItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu,RenameItemName);
            moveToGroupItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu,MoveToGroupItemName);
            moveToNewGroupItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu,MoveToNewGroupItemName);
            removeItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu,RemoveItemName);
            // The menu is attached after all fields are set, so RegisterCommands on Loaded finds
            // them filled.
            SetContextMenu(contextMenu);
        }
        //------------------------------------------------------------------------------------------
        #endregion

        //------------------------------------------------------------------------------------------
        private void OnContextMenuOpened(object sender, RoutedEventArgs e) { RefreshCommands(); }
        //------------------------------------------------------------------------------------------
        private void OnColumnWidthsChanged(object sender, EventArgs e) { GetWorkArea().Project.IsChanged=true; GetSelectAction()?.Invoke();}
        //------------------------------------------------------------------------------------------
        private void OnSortingChanged(object sender, EventArgs e) { GetWorkArea().Project.IsChanged=true; GetSelectAction()?.Invoke(); }
        //------------------------------------------------------------------------------------------
        private void OnColumnsChanged(object sender, ObjectEventArgs<List<DataGridColumn>> e) { ReloadColumns(); }
        //------------------------------------------------------------------------------------------
        private void OnLegendTagSelected(object sender, ObjectEventArgs<ColumnBinding> e)
        {   
            if(GetWorkArea().SideBar.Visible()) 
                GetWorkArea().SideBar.GetLegendsView().SelectTabByLegendTag(e.Object);
            // The legend tab is synced only while the sidebar is visible. Command state is
            // refreshed in both cases.
            RefreshCommands();
        }
        //------------------------------------------------------------------------------------------
        public void ApplyLegendTag(ItemChipControl chip)
        {
            // A null chip is ignored. Only chips whose Tag is a ColumnBinding remove anything from
            // the legend.
            if(chip==null) return;
            if(chip.Tag is ColumnBinding binding) this.tableGrid.RemoveFromLegend(binding);
        }
        //------------------------------------------------------------------------------------------
        private async void ReloadColumns()
        {
            var operation = new NamedItemCollection(GetAnalysisTable());
            // The undo entry pairs a Clone of the previous snapshot (before) with a Clone of the
            // current core (after).
            operation.AddItem(ResourceStrings.ResolveString(548664106), savedCore.Clone(), GetAnalysisTable().Core.Clone());
            // The snapshot moves forward to the current core, so the next change is recorded from
            // here.
            savedCore = GetAnalysisTable().Core.Clone();

            Loggers.Ui.Debug(ResourceStrings.ResolveString(548439407) + GetAnalysisTable().Name + ResourceStrings.ResolveString(548645499) + Table.Name);
            // Unlike RunTableOperation, this path has no suppressLog switch: every column change
            // is logged and pushed.
            UndoRedoManager.Push(new NavigationCommand(operation, null));

            // The sidebar is synced only while it is visible, then the table is recomputed.
            if(GetWorkArea().SideBar.Visible())
                GetWorkArea().SideBar.Sync();

            await Update();
        }
        //------------------------------------------------------------------------------------------
        private void AddAxisMenuItems()
        {
            // Each axis menu gets its info item at position 0 and a separator at position 1, which
            // places the info item at the top.
            rowsColumnInfoItem = tableGrid.AddRowsMenuItem(0, ResourceStrings.ResolveString(548440023), null);
            tableGrid.AddRowsMenuSeparator(1);
            columnsColumnInfoItem = tableGrid.AddColumnsMenuItem(0, ResourceStrings.ResolveString(548440023), null);
            tableGrid.AddColumnsMenuSeparator(1);
            metricsColumnInfoItem = tableGrid.AddMetricsMenuItem(0, ResourceStrings.ResolveString(548440023), null);
            tableGrid.AddMetricsMenuSeparator(1);
        }
        //------------------------------------------------------------------------------------------
        private bool HasSelectedColumnName() => !string.IsNullOrEmpty(GetSelectedColumnName());
        //------------------------------------------------------------------------------------------
        private void ShowSelectedColumnInfo()
        {
            // The name is checked first so an empty selection never opens the tool window.
            if (HasSelectedColumnName())
                GetWorkArea().AppControl.ToolWindowManager.ShowColumnInfo(GetSelectedColumnName());
        }
        //------------------------------------------------------------------------------------------
        public ColumnBinding GetSelectedColumn() => tableGrid.GetSelectedTag();
        //------------------------------------------------------------------------------------------
        public string GetSelectedColumnName() => GetSelectedColumn()?.ColumnName;
        //------------------------------------------------------------------------------------------
        private void AddHeaderFooterMenuItems()
        {
            // Positions are indices passed to the grid, so the call order matters here. A removal
            // sits between the additions, and two footer items both use index 4.
            clearSelectionItem = tableGrid.AddHeaderMenuItem(0, ResourceStrings.ResolveString(548664008), null);
            resetSelectionItem = tableGrid.AddHeaderMenuItem(1, ResourceStrings.ResolveString(548664061), null);
            tableGrid.RemoveHeaderMenuItem(2);
            includeColumnItem = tableGrid.AddHeaderMenuItem(3, ResourceStrings.ResolveString(548439153), null);
            excludeColumnItem = tableGrid.AddHeaderMenuItem(4, ResourceStrings.ResolveString(548439070), null);
            resetRowSelectionItem = tableGrid.AddFooterMenuItem(2, ResourceStrings.ResolveString(548664043), null);
            tableGrid.RemoveFooterMenuItem(3);
            excludeMetricItem = tableGrid.AddFooterMenuItem(4, ResourceStrings.ResolveString(548439070), null);
            includeRowItem = tableGrid.AddFooterMenuItem(4, ResourceStrings.ResolveString(548439153), null);
            excludeRowItem = tableGrid.AddFooterMenuItem(5, ResourceStrings.ResolveString(548439070), null);
        }
        //------------------------------------------------------------------------------------------
        private void OnSelectionChanged(object sender, RoutedEventArgs e) { RefreshCommands(); }
        //------------------------------------------------------------------------------------------
        public void IncludeSelectedRow() {
            // A selected row at or past the row count has no row name, so nothing is added. An
            // in-range row adds an include filter built from the row's name and the selected cell.
            if (tableGrid.GetSelectedRow() >= tableGrid.GetCrossTable().Rows.Count) return;
            Morph.Workflow.ActionAccelerator.AddSelectionFilterAction(tableGrid.GetCrossTable().Rows[tableGrid.GetSelectedRow()].Name,tableGrid.GetSelectedCell(), true);
        }

        public void ExcludeSelectedRow() {
            // Same bounds rule as IncludeSelectedRow. The final false turns the filter into an
            // exclusion.
            if (tableGrid.GetSelectedRow() >= tableGrid.GetCrossTable().Rows.Count) return;
            Morph.Workflow.ActionAccelerator.AddSelectionFilterAction(tableGrid.GetCrossTable().Rows[tableGrid.GetSelectedRow()].Name,tableGrid.GetSelectedCell(), false);
        }

        public void IncludeSelectedColumn() {
            // Column filters use the table's column field name and wrap the selected column value
            // in a Cell. The final flag chooses include.
            Morph.Workflow.ActionAccelerator.AddSelectionFilterAction(tableGrid.GetCrossTable().Column,Cell.New(tableGrid.GetSelectedColumn()), true);
        }

        public void ExcludeSelectedColumn() {
            // Same column filter as IncludeSelectedColumn, but the final flag is false, which
            // makes it an exclusion.
            Morph.Workflow.ActionAccelerator.AddSelectionFilterAction(tableGrid.GetCrossTable().Column,Cell.New(tableGrid.GetSelectedColumn()), false);
        }

        public bool HasSelectedCell() {
            // A selected cell counts only when it is non-null and not empty.
            return tableGrid.GetSelectedCell()!=null && !tableGrid.GetSelectedCell().IsEmpty;
        }

        public void ExcludeSelectedMetric() {
            // Filters on the metric's column name with the selected cell's value, and only when a
            // cell is selected.
            if(HasSelectedCell())
                Morph.Workflow.ActionAccelerator.AddSelectionFilterAction(tableGrid.GetCrossTable().Metric.ColumnName,tableGrid.GetSelectedCell(),false);
        }

        public bool HasActiveFilter() => tableGrid.HasColumns();
        public void ClearActiveFilter() => tableGrid.SetRefreshDelay();

        //------------------------------------------------------------------------------------------
        /// <summary>
        /// Update table.
        /// </summary>
        public override async Task Update()
        {
            // Cancelling stops an earlier run. Once this run stores its own source, the earlier
            // run's finally sees a different loadCancellation and skips the refresh.
            CancelLoading();
            tableGrid.Initialize(GetAnalysisTable().Core, GetAnalysisTable());

            // With no core or no dataset, the grid is reset and the method returns before the try,
            // so neither the finally refresh nor ShowContent runs.
            if (GetCrossTableCore() == null || ResolveDataset() == null)
            {
                tableGrid.ResetView();
                return;
            }

            // cts stays null if an exception occurs before the source is created. The finally then
            // treats this run as current.
            CancellationTokenSource cts = null;
            try
            {
                try
                {
                    // The placeholder is requested before the work starts. ShowContent in finally
                    // is the matching step.
                    ShowPlaceholderDelayed();

                    // Each optional setting becomes an F# option. A disabled sort flag gives None,
                    // and an enabled one carries order, column and aggregation converted by
                    // CrossTableAnalysisControl.
                    var rowsSort = GetCrossTableCore().SortRows
                        ? FSharpOption<Config.RowsSort>.Some(new Config.RowsSort(
                            CrossTableAnalysisControl.ToSortOrder(GetCrossTableCore().RowsSortOrder),
                            GetCrossTableCore().RowsSortColumn,
                            CrossTableAnalysisControl.ToMetricAggregation(GetCrossTableCore().RowsSortAggregation)))
                        : FSharpOption<Config.RowsSort>.None;

                    // Column sorting carries only an order. It is None when SortColumns is off.
                    var columnsSort = GetCrossTableCore().SortColumns
                        ? FSharpOption<SortOrder>.Some(CrossTableAnalysisControl.ToSortOrder(GetCrossTableCore().ColumnsSortOrder))
                        : FSharpOption<SortOrder>.None;

                    // A null or empty column name gives None rather than Some of an empty string.
                    var column = !string.IsNullOrEmpty(GetCrossTableCore().Column)
                        ? FSharpOption<string>.Some(GetCrossTableCore().Column)
                        : FSharpOption<string>.None;

                    // Without a metric the option is None. Otherwise the metric's column name and
                    // converted aggregation are carried over.
                    var metric = GetCrossTableCore().Metric == null
                        ? FSharpOption<Config.Metric>.None
                        : new FSharpOption<Config.Metric>(new Config.Metric(
                            GetCrossTableCore().Metric.ColumnName,
                            CrossTableAnalysisControl.ToMetricAggregation(GetCrossTableCore().Metric.Aggregation)));

                    // Row names are copied into an array. The two totals flags pass through
                    // unchanged.
                    var config = new Config.CrossTableConfig(
                        ResolveDataset(),
                        GetCrossTableCore().Rows.Names.ToArray(),
                        column,
                        metric,
                        columnsSort,
                        rowsSort,
                        GetCrossTableCore().AddRowWithColumnTotals,
                        GetCrossTableCore().AddColumnWithRowTotals);

                    // The field and the local point at the same source. The local lets finally
                    // tell whether a newer run has replaced the field.
                    loadCancellation = cts = new CancellationTokenSource();

                    // Runs the computation as a long-running task on the default scheduler, off
                    // the UI thread. If the token is cancelled before the task starts, awaiting it
                    // throws an OperationCanceledException, which the catch below ignores.
                    var result = await new TaskFactory(
                        loadCancellation.Token,
                        TaskCreationOptions.LongRunning,
                        TaskContinuationOptions.None,
                        TaskScheduler.Default).StartNew(() =>
                        Morph.DataServices.CrossTable.Execute(config, cts.Token),
                        loadCancellation.Token);
                    // A run cancelled during computation may still return a result. This throw
                    // discards it, so stale data never reaches the grid.
                    cts.Token.ThrowIfCancellationRequested();

                    // Wraps the raw result dataset in the Dataset type that the grid takes.
                    var dataset = new Dataset(result.Dataset);

                    // Gradient info from the result is stored on the metric only when a metric
                    // exists.
                    if (GetCrossTableCore().Metric != null)
                        GetCrossTableCore().Metric.GradientInfo = result.Gradient;

                    tableGrid.UpdateDataset(dataset);
                }
                catch (OperationCanceledException)
                {
                    // This is not an error when cancellation was requested
                }
                catch (AggregateException e)
                {
                    // An AggregateException whose first inner exception is a cancellation is
                    // ignored, like a direct cancellation. Anything else, including an empty inner
                    // list, clears the dataset and shows the message.
                    if (e.InnerExceptions.Count <= 0 || !(e.InnerExceptions[0] is OperationCanceledException))
                    {
                        tableGrid.UpdateDataset(null);
                        tableGrid.SetSelectedText(e.Message);
                    }
                }
                catch (Exception e)
                {
                    // Any other failure clears the dataset and shows the exception message in the
                    // grid.
                    tableGrid.UpdateDataset(null);
                    tableGrid.SetSelectedText(e.Message);
                }
            }
            finally
            {
                // The finally steps run after success, cancellation or error. The view is
                // refreshed and the placeholder removed, unless a newer run owns them.
                if (cts == null || loadCancellation == cts)
                {
                    // Only the current run does this: it sets the metric dataset from the resolved
                    // dataset, refreshes the grid, then shows the content.
                    tableGrid.SetMetricDataset(ResolveDataset());
                    tableGrid.Refresh();
                    ShowContent();
                }
            }
        }
        //------------------------------------------------------------------------------------------
        public void CancelLoading() { loadCancellation?.Cancel(); }
    }
}
