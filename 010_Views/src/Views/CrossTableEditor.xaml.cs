/*
 * Shows one AnalysisCrossTable in an editable cross-table grid inside a report view and keeps the
 * analysis result in step with the grid. LoadTable binds the table's core to TableGrid and keeps a
 * clone of it. Later grid events mark the project as changed, and a config change logs the old and
 * new cores before calling Update. Update builds an F# CrossTableConfig from the bound core, runs
 * CrossTable.Execute on a cancellable background task, and binds the resulting dataset or an error
 * text to the grid. A context menu taken from the XAML resources is wired through
 * ContextMenuBuilder on each Loaded and detached on Unloaded, and its commands are dispatched by
 * name.
 */
using Microsoft.FSharp.Core;
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.Logging;
using Morph.FSContracts;
using Morph.FSContracts.CrossTableConfig;
using Morph.FSContracts.SortTypes;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Morph.CSContracts.Logging.Loggers;

namespace Views
{
    internal sealed partial class CrossTableEditor : TableControlBase
    {
        #region Fields

        /// <summary>
        /// Resource key of the context menu. InitContextMenu looks it up with FindResource, so it
        /// must match the key used in the XAML resources.
        /// </summary>
        public static readonly string ContextMenuKey = ResourceStrings.Get(-1197561623);

        /// <summary>
        /// Names of the MenuItem elements inside that context menu. Each one is found by
        /// LogicalTreeHelper.FindLogicalNode, which returns null when no node has the name, leaving
        /// the matching field null.
        /// </summary>
        public static readonly string CopyTableItemName = ResourceStrings.Get(-1197561639);
        public static readonly string CopyObjectItemName = ResourceStrings.Get(-1197562533);
        public static readonly string RefreshItemName = ResourceStrings.Get(-1197561693);
        public static readonly string OpenInAnalysisViewItemName = ResourceStrings.Get(-1197561722);
        public static readonly string ShowInDiagramItemName = ResourceStrings.Get(-1197562014);
        public static readonly string RenameItemName = ResourceStrings.Get(-1197562021);
        public static readonly string MoveToGroupItemName = ResourceStrings.Get(-1197518704);
        public static readonly string MoveToNewGroupItemName = ResourceStrings.Get(-1197562037);
        public static readonly string RemoveItemName = ResourceStrings.Get(-1197490257);

        /// <summary>
        /// Command names registered with MenuBuilder. The enabled, checked and command handlers
        /// compare the event's command name against these strings to pick a branch, and the first
        /// equal string wins.
        /// </summary>
        private static readonly string CopyTableCommand = ResourceStrings.Get(-1197561794);
        private static readonly string CopyObjectCommand = ResourceStrings.Get(-1197562528);
        private static readonly string RefreshCommand = ResourceStrings.Get(-1197668595);
        private static readonly string OpenInAnalysisViewCommand = ResourceStrings.Get(-1197561826);
        private static readonly string ShowInDiagramCommand = ResourceStrings.Get(-1197561611);
        private static readonly string RenameCommand = ResourceStrings.Get(-1197668827);
        private static readonly string MoveToGroupCommand = ResourceStrings.Get(-1197693009);
        private static readonly string MoveToNewGroupCommand = ResourceStrings.Get(-1197567919);
        private static readonly string RemoveCommand = ResourceStrings.Get(-1197648657);

        private AnalysisCrossTable _analysisTable;

        /// <summary>
        /// Baseline core for the activity log. ApplyConfigChange logs a clone of it as the before
        /// value and the current core as the after value, then replaces it with a new clone, so
        /// every entry covers only the latest change.
        /// </summary>
        private CrossTableCore _savedCore;

        private ContextMenu _contextMenu;
        private MenuItem _copyTableItem;
        private MenuItem _copyObjectItem;
        private MenuItem _refreshItem;
        private MenuItem _openInAnalysisViewItem;
        private MenuItem _showInDiagramItem;
        private MenuItem _renameItem;
        private MenuItem _moveToGroupItem;
        private MenuItem _moveToNewGroupItem;
        private MenuItem _removeItem;

        /// <summary>
        /// Belongs to the running Update. CancelUpdate cancels it, and each Update that reaches the
        /// query creates a new one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public ContextMenuBuilder MenuBuilder = new ContextMenuBuilder();

        #endregion Fields

        /// <summary>
        /// InitContextMenu must run after InitializeComponent, because FindResource needs the XAML
        /// resources to be loaded already.
        /// </summary>
        public CrossTableEditor()
        {
            InitializeComponent();
            InitContextMenu();

            // The rows, columns and metrics panels share one drop predicate, CanDropColumns, and
            // DropColumns handles every drop.
            TableGrid.SetCanDropToColumnsPanel(CanDropColumns);
            TableGrid.SetCanDropToRowsPanel(CanDropColumns);
            TableGrid.SetCanDropToMetricsPanel(CanDropColumns);
            TableGrid.SetDropColumnsCallback(DropColumns);
            TableGrid.SetCanSelectCell(CanSelectCell);

            InitPanelMenus();
        }

        public AnalysisCrossTable GetAnalysisTable()
        {
            return _analysisTable;
        }

        private void SetAnalysisTable(AnalysisCrossTable table)
        {
            _analysisTable = table;
        }

        public CrossTableCore GetCrossTableCore()
        {
            return TableGrid.CrossTable();
        }

        protected override FrameworkElement ContentControl
        {
            get { return ContentGrid; }
        }

        /// <summary>
        /// The menu is rebuilt on every Loaded. BuildContextMenu clears the builder first, so
        /// loading again does not add the items twice.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BuildContextMenu();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            MenuBuilder.Detach();
        }

        /// <summary>
        /// The clone is taken before the core is bound to the grid. The first config change is then
        /// logged against the core exactly as it was loaded.
        /// </summary>
        public void LoadTable(AnalysisCrossTable table)
        {
            SetAnalysisTable(table);
            TitleText.Text = table.Name;
            _savedCore = GetAnalysisTable().Core.Clone();
            TableGrid.BindCrossTable(table.Core);
        }

        /// <summary>
        /// A column width change marks the project dirty and asks the report tab control to redraw
        /// this table inside its analysis view's table.
        /// </summary>
        private void TableGrid_ColumnWidthChanged(object sender, ObjectEventArgs<int> e)
        {
            GetReportView().Project.IsChanged = true;
            GetReportView().ReportTabControl.RefreshTable(GetAnalysisTable().AnalysisView.Table, GetAnalysisTable());
        }

        /// <summary>
        /// While this table is not selected, a mouse press goes to the click handler first. The
        /// event is marked handled only when the handler returns true, so a missing handler lets
        /// the press through.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsTableControlSelected)
            {
                e.Handled = GetClickHandler()?.Invoke(this) == true;
            }
        }

        public ColumnCollection GetColumns()
        {
            return TableGrid.GetLayout();
        }

        public void SetColumns(ColumnCollection columns)
        {
            TableGrid.SetLayout(columns);
        }

        /// <summary>
        /// Exactly one of the grid and the placeholder is visible. The grid shows in every state
        /// except Collapsed, and the placeholder shows only when Collapsed.
        /// </summary>
        public override TableState State
        {
            get { return base.State; }
            set
            {
                base.State = value;
                WpfUtil.SetVisibility(base.State != TableState.Collapsed, new UIElement[] { TableGrid });
                WpfUtil.SetVisibility(base.State == TableState.Collapsed, new UIElement[] { PlaceholderBorder });
            }
        }

        /// <summary>
        /// Vertical centre of the legend, used to attach a connector. It is null when the table is
        /// collapsed or the legend is hidden.
        /// </summary>
        public override int? ConnectorTop
        {
            get
            {
                if (State == TableState.Collapsed || !TableGrid.IsLegendVisible())
                    return null;

                // Example: legend height 40, legend top margin 6 and grid top margin 10 give 20 +
                // 6 + 10 = 36. The cast drops any fraction, so a height of 41 also gives 36.
                return (int)(TableGrid.GetLegendHeight() / 2d + TableGrid.GetLegendMarginTop() + TableGrid.Margin.Top);
            }
        }

        public override AnalysisObject AnalysisObject
        {
            get { return GetAnalysisTable(); }
        }

        public override void Focus()
        {
            TableGrid.Focus();
        }

        public void SetGridSize(int rows, int columns)
        {
            TableGrid.SetCellSpan(rows, columns);
        }

        /// <summary>
        /// A cell can be selected only when the click handler, given this editor and the cell's row
        /// and column, returns false. A missing handler, or any other result, blocks the selection.
        /// </summary>
        private bool CanSelectCell(int row, int column)
        {
            return GetClickHandler()?.Invoke(new Tuple<CrossTableEditor, int, int>(this, row, column)) == false;
        }

        /// <summary>
        /// Pairs each command name with its menu item, attaches the builder to this control, and
        /// installs the enabled, checked and command handlers. The command handler sends each
        /// command to either the report view or the analysis commands.
        /// </summary>
        private void BuildContextMenu()
        {
            MenuBuilder.Clear();
            MenuBuilder.AddItem(CopyTableCommand, _copyTableItem, null);
            MenuBuilder.AddItem(CopyObjectCommand, _copyObjectItem, null);
            MenuBuilder.AddItem(RefreshCommand, _refreshItem, null);
            MenuBuilder.AddItem(OpenInAnalysisViewCommand, _openInAnalysisViewItem, null);
            MenuBuilder.AddItem(ShowInDiagramCommand, _showInDiagramItem, null);
            MenuBuilder.AddItem(RenameCommand, _renameItem, null);
            MenuBuilder.AddItem(MoveToGroupCommand, _moveToGroupItem, null);
            MenuBuilder.AddItem(MoveToNewGroupCommand, _moveToNewGroupItem, null);
            MenuBuilder.AddItem(RemoveCommand, _removeItem, null);
            MenuBuilder.Attach(this);
            MenuBuilder.SetEnabledHandler(new MenuEnabledHandler(OnMenuCommandEnabled));
            MenuBuilder.SetCheckedHandler(new MenuCheckedHandler(OnMenuCommandChecked));
            MenuBuilder.SetCommandHandler(new MenuCommandHandler((sender, e) =>
            {
                string command = e.GetCommandName();

                if (command == CopyTableCommand)
                    GetReportView().CopySelectedTable();
                else if (command == CopyObjectCommand)
                    GetAnalysisCommands().CopyAnalysisObject();
                else if (command == RefreshCommand)
                    TableGrid.RefreshAsync();
                else if (command == OpenInAnalysisViewCommand)
                    GetAnalysisCommands().OpenInAnalysisView();
                else if (command == ShowInDiagramCommand)
                    GetAnalysisCommands().ShowInModuleDiagram();
                else if (command == RenameCommand)
                    GetAnalysisCommands().StartEditingTitle();
                else if (command == MoveToGroupCommand)
                    GetReportView().MoveSelectedTableToGroup();
                else if (command == MoveToNewGroupCommand)
                    GetReportView().MoveSelectedTableToNewGroup(false);
                else if (command == RemoveCommand)
                    GetReportView().RemoveSelectedTable();
            }));

            // Refreshed here so the menu's enabled and checked states match the report view at the
            // moment the menu is built.
            RefreshMenu();
        }

        public void RefreshMenu()
        {
            MenuBuilder.UpdateItems();
        }

        /// <summary>
        /// Refresh needs field names in the grid. Open in analysis view needs a report view that is
        /// not in analysis mode. When a report view exists, exactly one of the two move commands is
        /// enabled, depending on CanMoveSelectedTableToGroup; with no report view, both are
        /// disabled. Every other command is always enabled.
        /// </summary>
        private void OnMenuCommandEnabled(object sender, MenuEnableArgs e)
        {
            string command = e.GetCommandName();

            if (command == RefreshCommand)
                e.SetEnabled(TableGrid.HasFieldNames());
            else if (command == OpenInAnalysisViewCommand)
                e.SetEnabled(GetReportView()?.AnalysisMode == false);
            else if (command == MoveToGroupCommand)
                e.SetEnabled(GetReportView()?.CanMoveSelectedTableToGroup ?? false);
            else if (command == MoveToNewGroupCommand)
                e.SetEnabled(GetReportView()?.CanMoveSelectedTableToGroup == false);
            else
                e.SetEnabled(true);
        }

        /// <summary>
        /// Uses the same conditions as OnMenuCommandEnabled for the analysis-view and move
        /// commands, and every other command is reported as checked.
        /// </summary>
        private void OnMenuCommandChecked(object sender, MenuCheckArgs e)
        {
            string command = e.GetCommandName();

            if (command == OpenInAnalysisViewCommand)
                e.SetChecked(GetReportView()?.AnalysisMode == false);
            else if (command == MoveToGroupCommand)
                e.SetChecked(GetReportView()?.CanMoveSelectedTableToGroup ?? false);
            else if (command == MoveToNewGroupCommand)
                e.SetChecked(GetReportView()?.CanMoveSelectedTableToGroup == false);
            else
                e.SetChecked(true);
        }

        /// <summary>
        /// Looks up the menu and its items once, then attaches the menu to the table control.
        /// </summary>
        private void InitContextMenu()
        {
            _contextMenu = (ContextMenu)FindResource(ContextMenuKey);
            _copyTableItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, CopyTableItemName);
            _copyObjectItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, CopyObjectItemName);
            _refreshItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, RefreshItemName);
            _openInAnalysisViewItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, OpenInAnalysisViewItemName);
            _showInDiagramItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, ShowInDiagramItemName);
            _renameItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, RenameItemName);
            _moveToGroupItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, MoveToGroupItemName);
            _moveToNewGroupItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, MoveToNewGroupItemName);
            _removeItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, RemoveItemName);
            AttachContextMenu(_contextMenu);
        }

        /// <summary>
        /// Refreshed on every opening, so item states reflect the report view at that moment rather
        /// than when the menu was built.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            RefreshMenu();
        }

        /// <summary>
        /// Layout and sort changes only mark the project dirty and notify the changed callback.
        /// Neither one rebuilds the grid data.
        /// </summary>
        private void TableGrid_LayoutChanged(object sender, EventArgs e)
        {
            GetReportView().Project.IsChanged = true;
            GetChangedCallback()?.Invoke();
        }

        private void TableGrid_SortChanged(object sender, EventArgs e)
        {
            GetReportView().Project.IsChanged = true;
            GetChangedCallback()?.Invoke();
        }

        /// <summary>
        /// A configuration change from the grid is handled in ApplyConfigChange; the changed
        /// columns in the event are passed along.
        /// </summary>
        private void TableGrid_ConfigChanged(object sender, ObjectEventArgs<List<DataGridColumn>> e)
        {
            ApplyConfigChange(e.Object);
        }

        /// <summary>
        /// A legend click selects the matching tab in the side bar only when the legend tab is
        /// already active.
        /// </summary>
        private void TableGrid_LegendItemClick(object sender, ObjectEventArgs<LegendItemTag> e)
        {
            if (GetReportView().SideBar.IsLegendTabActive())
                GetReportView().SideBar.GetLegendPanel().SelectTabByLegendTag(e.Object);
        }

        /// <summary>
        /// Removes the grid's legend entry for the item's tag. It does nothing when the item is
        /// null or its Tag is not a LegendItemTag.
        /// </summary>
        public void HandleLegendClick(LegendItem item)
        {
            if (item != null && item.Tag is LegendItemTag tag)
                TableGrid.RemoveLegendItem(tag);
        }

        /// <summary>
        /// The baseline is replaced before Update runs, so a later change is logged against this
        /// state even if the update fails or is cancelled. The legend panel is refreshed only while
        /// its tab is active.
        /// </summary>
        private async void ApplyConfigChange(List<DataGridColumn> columns)
        {
            var entry = new ActivityLogEntry(GetAnalysisTable());
            entry.AddChange(ResourceStrings.Get(-1197684813), _savedCore.Clone(), GetAnalysisTable().Core.Clone());
            _savedCore = GetAnalysisTable().Core.Clone();

            Ui.Debug(ResourceStrings.Get(-1197562212) + GetAnalysisTable().Name + ResourceStrings.Get(-1197624371) + Table.Name);

            ActivityLog.Record(new ActivityRecord(entry, null));

            if (GetReportView().SideBar.IsLegendTabActive())
                GetReportView().SideBar.RefreshLegend();

            await Update();
        }

        /// <summary>
        /// Each of the three panel menus gets the same tool-window entry at index 0 and a separator
        /// at index 1.
        /// </summary>
        private void InitPanelMenus()
        {
            TableGrid.AddRowsMenu(0, ResourceStrings.Get(-1197561788), ShowToolWindow);
            TableGrid.AddRowsMenuSeparator(1);
            TableGrid.AddColumnsMenu(0, ResourceStrings.Get(-1197561788), ShowToolWindow);
            TableGrid.AddColumnsMenuSeparator(1);
            TableGrid.AddMetricsMenu(0, ResourceStrings.Get(-1197561788), ShowToolWindow);
            TableGrid.AddMetricsMenuSeparator(1);
        }

        public LegendItemTag GetSelectedLegend()
        {
            return TableGrid.GetSelectedTag();
        }

        public bool IsGridReady()
        {
            return TableGrid.HasColumns();
        }

        public void ResetGrid()
        {
            TableGrid.SetColumnLimit();
        }

        /// <summary>
        /// Any earlier query is cancelled first, so its late result is not bound over this one. If
        /// there is no core or no source dataset, the selection is reset and the method returns
        /// before the try, so the finally steps do not run.
        /// </summary>
        public override async Task Update()
        {
            CancelUpdate();
            TableGrid.BindCrossTable(GetAnalysisTable().Core);

            if (GetCrossTableCore() == null || GetSourceDataset() == null)
            {
                TableGrid.ResetSelection();
                return;
            }

            try
            {
                ShowProgress();

                // Row sorting is passed only when SortRows is set, and carries the order, the sort
                // column and the aggregation, each converted by CrossTableConverters.
                FSharpOption<RowsSort> rowsSort = GetCrossTableCore().SortRows
                    ? FSharpOption<RowsSort>.Some(new RowsSort(
                        CrossTableConverters.ToSortOrder(GetCrossTableCore().RowsSortOrder),
                        GetCrossTableCore().RowsSortColumn,
                        CrossTableConverters.ToAggregation(GetCrossTableCore().RowsSortAggregation)))
                    : FSharpOption<RowsSort>.None;

                FSharpOption<SortOrder> columnsSort = GetCrossTableCore().SortColumns
                    ? FSharpOption<SortOrder>.Some(CrossTableConverters.ToSortOrder(GetCrossTableCore().ColumnsSortOrder))
                    : FSharpOption<SortOrder>.None;

                // A null or empty Column becomes None rather than Some of an empty string.
                FSharpOption<string> column = !string.IsNullOrEmpty(GetCrossTableCore().Column)
                    ? FSharpOption<string>.Some(GetCrossTableCore().Column)
                    : FSharpOption<string>.None;

                // The metric pairs its column name with the converted aggregation, and it is None
                // when the core has no metric.
                FSharpOption<Morph.FSContracts.CrossTableConfig.Metric> metric = GetCrossTableCore().Metric == null
                    ? FSharpOption<Morph.FSContracts.CrossTableConfig.Metric>.None
                    : new FSharpOption<Morph.FSContracts.CrossTableConfig.Metric>(
                        new Morph.FSContracts.CrossTableConfig.Metric(
                            GetCrossTableCore().Metric.ColumnName,
                            CrossTableConverters.ToAggregation(GetCrossTableCore().Metric.Aggregation)));

                var config = new CrossTableConfig(
                    GetSourceDataset(),
                    GetCrossTableCore().Rows.Names.ToArray(),
                    column,
                    metric,
                    columnsSort,
                    rowsSort,
                    GetCrossTableCore().AddRowWithColumnTotals,
                    GetCrossTableCore().AddColumnWithRowTotals);

                // The token is copied into a local, so the task's delegate keeps this run's token
                // even after a later Update replaces the field.
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // LongRunning on the default scheduler runs the query away from the UI thread. If
                // the token is cancelled before the task starts, the task ends cancelled and the
                // await throws OperationCanceledException.
                var result = await new TaskFactory(_cancellationTokenSource.Token,
                                                   TaskCreationOptions.LongRunning,
                                                   TaskContinuationOptions.None,
                                                   TaskScheduler.Default)
                    .StartNew(() => Morph.DataServices.CrossTable.Execute(config, token),
                              _cancellationTokenSource.Token);

                var dataset = new Dataset((IEnumerable<Field>)result.Dataset);

                // The gradient from the result is stored on the core's metric, so it stays with
                // the table's configuration.
                if (GetCrossTableCore().Metric != null)
                    GetCrossTableCore().Metric.GradientInfo = result.Gradient;

                TableGrid.BindDataset(dataset);
            }
            catch (OperationCanceledException)
            {
            }
            catch (AggregateException ex)
            {
                // An AggregateException whose first inner exception is a cancellation is treated
                // like a plain cancellation and leaves the grid unchanged. Any other
                // AggregateException clears the dataset and shows the message.
                if (ex.InnerExceptions.Count <= 0 || !(ex.InnerExceptions[0] is OperationCanceledException))
                {
                    TableGrid.BindDataset(null);
                    TableGrid.SetDisplayText(ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Any other failure clears the grid's dataset and shows the exception message in
                // its place.
                TableGrid.BindDataset(null);
                TableGrid.SetDisplayText(ex.Message);
            }
            finally
            {
                // These steps run after success, failure and cancellation alike, so the progress
                // indicator is always hidden once the query has started.
                TableGrid.SetMetricDataset(GetSourceDataset());
                TableGrid.RefreshView();
                HideProgress();
            }
        }

        /// <summary>
        /// Does nothing when no update has created a token source yet.
        /// </summary>
        public void CancelUpdate()
        {
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Receives the tool window name given to the panel menus in InitPanelMenus.
        /// </summary>
        private void ShowToolWindow(string name)
        {
            GetReportView().AppControl.ToolWindowManager.ShowToolWindow(name);
        }
    }
}
