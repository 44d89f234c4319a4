/*
 * Shows one cross table of an analysis in WPF, keeps its settings in step with the table control
 * and recomputes its data on a background task. LoadAnalysisTable stores the analysis object,
 * takes a snapshot of its Core and hands that core to crossTableControl. Edits that come back from
 * the control, such as a finished gradient or a changed column menu, are recorded as change
 * notifications and then run Update. Update builds a CrossTableConfig from the current core, runs
 * CrossTable.Execute on a long-running task and pushes either the resulting dataset or an error
 * message into the control. Context-menu items are found in the XAML resource or created on the
 * control in the constructor, then registered with menuCommands on Loaded; the query and execute
 * callbacks all branch on the same localized command strings.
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
using Morph.DataServices;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;
using CrossTableConfig = Morph.FSContracts.CrossTableConfig.CrossTableConfig;
using CrossTableResult = Morph.DataServices.CrossTable.CrossTableResult;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;
using Metric = Morph.FSContracts.CrossTableConfig.Metric;
using RowsSort = Morph.FSContracts.CrossTableConfig.RowsSort;
using SortOrder = Morph.FSContracts.SortTypes.SortOrder;

namespace Views
{
    internal sealed partial class CrossTableView : CrossTableViewBase
    {
        /// <summary>
        /// The analysis table now shown, set only through SetAnalysisTable from LoadAnalysisTable.
        /// Most handlers dereference GetAnalysisTable() directly, so LoadAnalysisTable must run
        /// before they fire.
        /// </summary>
        private AnalysisCrossTable _analysisObject;

        /// <summary>
        /// Snapshot of the core as of the last load or refresh. RefreshTable records it as the
        /// "before" state of a change and then replaces it, so each refresh records only what
        /// changed since the previous one.
        /// </summary>
        private CrossTableCore _crossTableClone;

        /// <summary>
        /// Context menu for the whole table, loaded from resources by LoadTableContextMenu.
        /// </summary>
        private ContextMenu _tableContextMenu;

        /// <summary>
        /// Items found by name inside _tableContextMenu; they stay null until LoadTableContextMenu
        /// runs in the constructor.
        /// </summary>
        private MenuItem _copyTableMenuItem;
        private MenuItem _copyObjectMenuItem;
        private MenuItem _gridActionMenuItem;
        private MenuItem _openInAnalysisViewMenuItem;
        private MenuItem _showInModuleDiagramMenuItem;
        private MenuItem _renameMenuItem;
        private MenuItem _moveToGroupMenuItem;
        private MenuItem _moveToNewGroupMenuItem;
        private MenuItem _removeTableMenuItem;
        /// <summary>
        /// Header filter items, one per header menu of the control, created in AddHeaderMenuItems
        /// and registered together under one command.
        /// </summary>
        private MenuItem _rowsHeaderFilterMenuItem;
        private MenuItem _columnsHeaderFilterMenuItem;
        private MenuItem _metricHeaderFilterMenuItem;
        /// <summary>
        /// Cell menu items created on the control by AddCellMenuItems at fixed positions.
        /// </summary>
        private MenuItem _columnActionMenuItem;
        private MenuItem _columnSecondActionMenuItem;
        private MenuItem _columnSelectionFilterMenuItem;
        private MenuItem _columnExclusionFilterMenuItem;
        private MenuItem _rowSelectionFilterMenuItem;
        private MenuItem _rowExclusionFilterMenuItem;
        private MenuItem _rowSecondActionMenuItem;
        private MenuItem _metricExclusionFilterMenuItem;

        /// <summary>
        /// Token source of the Update in flight. Each Update cancels the previous source through
        /// CancelUpdate before it creates a new one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Maps command strings to menu items. It is filled in InitMenuCommands on Loaded and
        /// passed to jzv on Unloaded.
        /// </summary>
        public ContextMenuCommands menuCommands = new ContextMenuCommands();

        /// <summary>
        /// InitializeComponent must come first, because crossTableControl and the resources that
        /// LoadTableContextMenu looks up exist only after it.
        /// </summary>
        public CrossTableView()
        {
            InitializeComponent();
            LoadTableContextMenu();

            crossTableControl.szi(alfl);
            crossTableControl.szk(alfl);
            crossTableControl.szm(alfl);
            crossTableControl.szo(alfk);
            // Hands IsSafeToRefreshCell to the control as a predicate that takes a row and a
            // column.
            crossTableControl.taz(IsSafeToRefreshCell);

            AddHeaderMenuItems();
            AddCellMenuItems();
        }

        public AnalysisCrossTable GetAnalysisTable()
        {
            return _analysisObject;
        }
        private void SetAnalysisTable(AnalysisCrossTable analysisTable)
        {
            _analysisObject = analysisTable;
        }

        /// <summary>
        /// Reads the core back from the control, not from the analysis object. Update calls this
        /// after syo and clears the control when the result is null.
        /// </summary>
        public CrossTableCore GetCrossTableCore()
        {
            return crossTableControl.syi();
        }

        protected override FrameworkElement ContentControl => rootGrid;

        private void CrossTableView_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitMenuCommands();
        }

        private void CrossTableView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            menuCommands.jzv();
        }

        /// <summary>
        /// Sets the title and clones the core before giving it to the control, so the first
        /// RefreshTable has a baseline to diff against.
        /// </summary>
        public void LoadAnalysisTable(AnalysisCrossTable analysisTable)
        {
            SetAnalysisTable(analysisTable);
            titleControl.Text = analysisTable.Name;
            _crossTableClone = GetAnalysisTable().Core.Clone();
            crossTableControl.syo(analysisTable.Core, GetAnalysisTable());
        }

        /// <summary>
        /// A sort change in the grid marks the project changed and passes the analysis view's table
        /// and this analysis object to the report tab control's jhc.
        /// </summary>
        private void DataGrid_OnSortingChanged(object sender, ObjectEventArgs<int> e)
        {
            alfh().Project.IsChanged = true;
            alfh().ReportTabControl.jhc(GetAnalysisTable().AnalysisView.Table, GetAnalysisTable());
        }

        /// <summary>
        /// The optional alfe callback is consulted only while the table control is not selected. If
        /// alfe() returns null, e.Handled becomes false and the mouse-down proceeds.
        /// </summary>
        private void CrossTableView_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsTableControlSelected)
            {
                e.Handled = alfe()?.Invoke(this) ?? false;
            }
        }

        public CrossTableCellSelection GetCellSelection()
        {
            return crossTableControl.szr();
        }

        public void SetCellSelection(CrossTableCellSelection cellSelection)
        {
            crossTableControl.szs(cellSelection);
        }

        /// <summary>
        /// Exactly one of crossTableControl and stateBorder is visible: the border for PlaceHolder,
        /// the control for every other state.
        /// </summary>
        public override TableState State
        {
            get => base.State;
            set
            {
                base.State = value;

                WpfUtil.SetVisibility(State != TableState.PlaceHolder, crossTableControl);
                WpfUtil.SetVisibility(State == TableState.PlaceHolder, stateBorder);
            }
        }

        /// <summary>
        /// Null in the placeholder state or when tar() is false.
        /// </summary>
        public override int? ConnectorTop
        {
            get
            {
                if (State == TableState.PlaceHolder || !crossTableControl.tar())
                    return null;

                // Half of tas plus tat plus the control's top margin, truncated toward zero by the
                // cast. Example: tas 41, tat 10, margin 5 gives 20.5 + 10 + 5 = 35.5, so 35.
                return (int?)(crossTableControl.tas() / 2d + crossTableControl.tat() + ((FrameworkElement)crossTableControl).Margin.Top);
            }
        }

        public override AnalysisObject AnalysisObject => GetAnalysisTable();

        public override void Focus()
        {
            ((UIElement)crossTableControl).Focus();
        }

        public void SelectCell(int row, int col)
        {
            crossTableControl.syt(row, col);
        }

        /// <summary>
        /// Lifted logic. If the callback returns true the cell is not safe; if it returns false the
        /// cell is safe. If alfe() is null, the negation of null is null and GetValueOrDefault
        /// gives false, so the cell counts as not safe.
        /// </summary>
        private bool IsSafeToRefreshCell(int row, int col)
        {
            return (!alfe()?.Invoke(new Tuple<CrossTableView, int, int>(this, row, col))).GetValueOrDefault();
        }

        /// <summary>
        /// A finished gradient is applied like any other change: it is logged, the sidebar is
        /// collapsed when open, and the data is recomputed.
        /// </summary>
        private void CrossTable_OnGradientDone(object sender, ObjectEventArgs<Tuple<ChangeCollector, bool>> e)
        {
            ApplyChangeAsync(e.Object.Item1, true, false);
        }

        /// <summary>
        /// Does nothing when jev() is false. Otherwise it marks the project changed, optionally
        /// dispatches a notification and logs, reloads the core into the control, collapses the
        /// sidebar if asked, then runs Update. Being async void, it returns to the caller at
        /// Update's first pending await, and callers cannot await it.
        /// </summary>
        public async void ApplyChangeAsync(ChangeCollector change, bool collapseSideBar, bool suppressLog)
        {
            if (!change.jev())
            {
                return;
            }

            alfh().Project.IsChanged = true;

            if (!suppressLog)
            {
                ActionDispatcher.hmd(new ChangeNotification(change, null));
                // The debug line names the analysis table and the view's table between localized
                // fragments.
                string message = $"{LocalizedText.htr(-1439121241)}{GetAnalysisTable().Name}{LocalizedText.htr(-1438967421)}{alew().Table.Name}{LocalizedText.htr(-1438929153)}";
                // Each changed item adds the runtime type name of its qwu() value and its qww()
                // value, and the entries are joined with a localized separator.
                message += StringUtil.JoinStringList(
                    change.Select<CrossTableItem, string>(item => item.qwu().GetType().Name + LocalizedText.htr(-1438937669) + item.qww()),
                    LocalizedText.htr(-1438934159));
                Loggers.Ui.Debug(message);
            }

            // Reloads the changed core into the control before the sidebar is touched and the data
            // is recomputed.
            crossTableControl.syo(GetAnalysisTable().Core, GetAnalysisTable());

            // The sidebar is collapsed only when the caller asks for it and zoy() reports true.
            if (collapseSideBar && alfh().SideBar.zoy())
            {
                alfh().SideBar.zou();
            }

            await Update();
        }

        /// <summary>
        /// Registers every menu item under its command string, then installs three callbacks that
        /// all branch on those same strings. Runs from Loaded, so it runs again each time the view
        /// is loaded again.
        /// </summary>
        private void InitMenuCommands()
        {
            menuCommands.jzu();
            menuCommands.jzs(LocalizedText.htr(-1439157308), _copyTableMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439156546), _copyObjectMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1438956975), _gridActionMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439157212), _openInAnalysisViewMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439157189), _showInModuleDiagramMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1438956780), _renameMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1438945859), _moveToGroupMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439155218), _moveToNewGroupMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1438934638), _removeTableMenuItem, null);
            // One command covers all three header filter items, so HasSelectedColumn governs all
            // of them and GotoDataGridViewMenuItem_OnClick handles a click on any of them.
            menuCommands.jzs(LocalizedText.htr(-1439156599), new UIElement[] { _rowsHeaderFilterMenuItem, _columnsHeaderFilterMenuItem, _metricHeaderFilterMenuItem });
            menuCommands.jzs(LocalizedText.htr(-1439156507), _columnActionMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439156493), _columnSecondActionMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439156532), _columnSelectionFilterMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439156520), _columnExclusionFilterMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439156425), _rowSecondActionMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439156478), _metricExclusionFilterMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439156461), _rowSelectionFilterMenuItem, null);
            menuCommands.jzs(LocalizedText.htr(-1439156370), _rowExclusionFilterMenuItem, null);
            menuCommands.kad(this);

            // Any command not listed below gets true.
            menuCommands.kaj((sender, args) =>
            {
                string command = args.czh();
                if (command == LocalizedText.htr(-1438956975))
                {
                    args.czk(crossTableControl.tau());
                }
                else if (command == LocalizedText.htr(-1439157212))
                {
                    // True only when alfh() is non-null and AnalysisMode is false, because null ==
                    // false evaluates to false.
                    args.czk(alfh()?.AnalysisMode == false);
                }
                else if (command == LocalizedText.htr(-1438945859))
                {
                    // If alfh() is null this falls back to false.
                    args.czk(alfh()?.CanMoveSelectedTableToGroup ?? false);
                }
                else if (command == LocalizedText.htr(-1439155218))
                {
                    args.czk(alfh()?.CanMoveSelectedTableToNewGroup ?? false);
                }
                else if (command == LocalizedText.htr(-1439156599))
                {
                    args.czk(HasSelectedColumn());
                }
                else if (command == LocalizedText.htr(-1439156478))
                {
                    args.czk(HasSelectedCell());
                }
                else
                {
                    args.czk(true);
                }
            });
            // OnContextMenuQuery decides a second flag for each command, and OnExecuteCommand runs
            // the chosen command.
            menuCommands.kal(OnContextMenuQuery);
            menuCommands.kah(OnExecuteCommand);

            // Evaluates every command once, so the menu state is correct before it is first
            // opened.
            RefreshMenu();
        }

        public void RefreshMenu()
        {
            menuCommands.jzt();
        }

        private void OnContextMenuQuery(object sender, ContextMenuQuery args)
        {
            string command = args.eez();
            if (command == LocalizedText.htr(-1439157212))
            {
                args.efc(alfh()?.AnalysisMode == false);
            }
            else if (command == LocalizedText.htr(-1438945859))
            {
                args.efc(alfh()?.CanMoveSelectedTableToGroup ?? false);
            }
            else if (command == LocalizedText.htr(-1439155218))
            {
                args.efc(alfh()?.CanMoveSelectedTableToNewGroup ?? false);
            }
            else if (command == LocalizedText.htr(-1439156478) || command == LocalizedText.htr(-1439156425))
            {
                // Applies to the metric exclusion and row second action commands. Holds only when
                // the selected row index is past the last entry of Rows: with 3 rows, index 3
                // qualifies and 0–2 do not. If syi() is null the lifted comparison is false.
                int selectedRow = crossTableControl.syw();
                args.efc(selectedRow > crossTableControl.syi()?.Rows.Count - 1);
            }
            else if (command == LocalizedText.htr(-1439156461) || command == LocalizedText.htr(-1439156370))
            {
                // The complement for row selection and exclusion filters. With 3 rows, indices up
                // to 2 qualify. A null core again gives false.
                int selectedRow = crossTableControl.syw();
                args.efc(selectedRow <= crossTableControl.syi()?.Rows.Count - 1);
            }
            else
            {
                args.efc(true);
            }
        }

        /// <summary>
        /// Unknown commands fall through and are ignored. The column second action and the row
        /// second action both call tax().
        /// </summary>
        private void OnExecuteCommand(object sender, CommandQuery args)
        {
            string command = args.nls();
            if (command == LocalizedText.htr(-1439157308))
                alfh().CopySelectedTable();
            else if (command == LocalizedText.htr(-1439156546))
                alew().CopyAnalysisObject();
            else if (command == LocalizedText.htr(-1438956975))
                crossTableControl.tav();
            else if (command == LocalizedText.htr(-1439157212))
                alew().OpenInAnalysisView();
            else if (command == LocalizedText.htr(-1439157189))
                alew().ShowInModuleDiagram();
            else if (command == LocalizedText.htr(-1438956780))
                alew().StartEditingTitle();
            else if (command == LocalizedText.htr(-1438945859))
                alfh().MoveSelectedTableToGroup();
            else if (command == LocalizedText.htr(-1439155218))
                alfh().MoveSelectedTableToNewGroup(false);
            else if (command == LocalizedText.htr(-1438934638))
                alfh().RemoveSelectedTable();
            else if (command == LocalizedText.htr(-1439156599))
                GotoDataGridViewMenuItem_OnClick();
            else if (command == LocalizedText.htr(-1439156507))
                crossTableControl.taw();
            else if (command == LocalizedText.htr(-1439156493))
                crossTableControl.tax();
            else if (command == LocalizedText.htr(-1439156532))
                AddSelectionFilterForColumn();
            else if (command == LocalizedText.htr(-1439156520))
                AddExclusionFilterForColumn();
            else if (command == LocalizedText.htr(-1439156425))
                crossTableControl.tax();
            else if (command == LocalizedText.htr(-1439156478))
                AddExclusionFilterForMetric();
            else if (command == LocalizedText.htr(-1439156461))
                AddSelectionFilterForRow();
            else if (command == LocalizedText.htr(-1439156370))
                AddExclusionFilterForRow();
        }

        /// <summary>
        /// FindResource throws if the key is missing. FindLogicalNode returns null for a missing
        /// name, and casting null leaves the field null, while a node that is not a MenuItem throws
        /// InvalidCastException.
        /// </summary>
        private void LoadTableContextMenu()
        {
            _tableContextMenu = (ContextMenu)FindResource(LocalizedText.htr(-1439157225));
            _copyTableMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_tableContextMenu, LocalizedText.htr(-1439157145));
            _copyObjectMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_tableContextMenu, LocalizedText.htr(-1439156356));
            _gridActionMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_tableContextMenu, LocalizedText.htr(-1439157183));
            _openInAnalysisViewMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_tableContextMenu, LocalizedText.htr(-1439157076));
            _showInModuleDiagramMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_tableContextMenu, LocalizedText.htr(-1439157120));
            _renameMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_tableContextMenu, LocalizedText.htr(-1438949088));
            _moveToGroupMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_tableContextMenu, LocalizedText.htr(-1438945749));
            _moveToNewGroupMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_tableContextMenu, LocalizedText.htr(-1439157095));
            _removeTableMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_tableContextMenu, LocalizedText.htr(-1439050237));
            // Hands the loaded menu to alez.
            alez(_tableContextMenu);
        }

        private void TableContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            RefreshMenu();
        }

        /// <summary>
        /// Marks the project changed and calls the optional alfa callback, which is skipped when
        /// alfa() returns null.
        /// </summary>
        private void CrossTable_OnInitDone(object sender, EventArgs e)
        {
            alfh().Project.IsChanged = true;
            alfa()?.Invoke();
        }

        private void TitleControl_OnTextChanged(object sender, EventArgs e)
        {
            alfh().Project.IsChanged = true;
            alfa()?.Invoke();
        }

        /// <summary>
        /// Any change to the column menu is recorded and recomputed through RefreshTable.
        /// </summary>
        private void CrossTable_OnChangeColumnMenu(object sender, ObjectEventArgs<List<DataGridColumn>> e)
        {
            RefreshTable();
        }

        /// <summary>
        /// Syncs the sidebar tab to the selected column only while zoy() is true. The menu is
        /// refreshed because column- and cell-dependent commands depend on the selection.
        /// </summary>
        private void CrossTable_OnSelectionObjChanged(object sender, ObjectEventArgs<CrossTableColumnInfo> e)
        {
            if (alfh().SideBar.zoy())
            {
                alfh().SideBar.zpo().SelectTabByLegendTag(e.Object);
            }
            RefreshMenu();
        }

        /// <summary>
        /// Ignores null elements and tags that are not CrossTableColumnInfo.
        /// </summary>
        public void SelectMenuSourceTable(MenuSourceElement element)
        {
            if (element != null && element.Tag is CrossTableColumnInfo columnInfo)
            {
                crossTableControl.taq(columnInfo);
            }
        }

        /// <summary>
        /// Unlike ApplyChangeAsync, this always dispatches and logs, always collapses an open
        /// sidebar and does not check jev(). It records one item under a localized key with the old
        /// snapshot and the current core.
        /// </summary>
        private async void RefreshTable()
        {
            var changes = new ChangeCollector(GetAnalysisTable());
            changes.jeu(LocalizedText.htr(-1438957358), _crossTableClone.Clone(), GetAnalysisTable().Core.Clone());
            // Re-snapshot after recording, so the next refresh compares against this state.
            _crossTableClone = GetAnalysisTable().Core.Clone();

            Loggers.Ui.Debug(LocalizedText.htr(-1439156654) + GetAnalysisTable().Name + LocalizedText.htr(-1438967421) + Table.Name);
            ActionDispatcher.hmd(new ChangeNotification(changes, null));

            if (alfh().SideBar.zoy())
            {
                alfh().SideBar.zou();
            }

            await Update();
        }

        /// <summary>
        /// Each header menu gets its filter item at position 0 and an element added at position 1
        /// by tah, taj or tal.
        /// </summary>
        private void AddHeaderMenuItems()
        {
            _rowsHeaderFilterMenuItem = crossTableControl.taf(0, LocalizedText.htr(-1439157270), null);
            crossTableControl.tah(1);
            _columnsHeaderFilterMenuItem = crossTableControl.tai(0, LocalizedText.htr(-1439157270), null);
            crossTableControl.taj(1);
            _metricHeaderFilterMenuItem = crossTableControl.tak(0, LocalizedText.htr(-1439157270), null);
            crossTableControl.tal(1);
        }

        private bool HasSelectedColumn()
        {
            return !string.IsNullOrEmpty(GetSelectedColumnName());
        }

        /// <summary>
        /// Opens the selected column by name through the tool window manager. Nothing happens when
        /// no column is selected.
        /// </summary>
        private void GotoDataGridViewMenuItem_OnClick()
        {
            if (HasSelectedColumn())
            {
                alfh().AppControl.ToolWindowManager.pmj(GetSelectedColumnName());
            }
        }

        public CrossTableColumnInfo GetSelectedColumnInfo()
        {
            return crossTableControl.syz();
        }

        /// <summary>
        /// Returns null when no column info is selected.
        /// </summary>
        public string GetSelectedColumnName()
        {
            var columnInfo = GetSelectedColumnInfo();
            return columnInfo?.ColumnName;
        }

        /// <summary>
        /// The column menu gets items at positions 0, 1, 3 and 4, with tad filling position 2. The
        /// row menu is built the same way through taa, with tae at position 3.
        /// </summary>
        private void AddCellMenuItems()
        {
            _columnActionMenuItem = crossTableControl.szz(0, LocalizedText.htr(-1438957264), null);
            _columnSecondActionMenuItem = crossTableControl.szz(1, LocalizedText.htr(-1438957307), null);
            crossTableControl.tad(2);
            _columnSelectionFilterMenuItem = crossTableControl.szz(3, LocalizedText.htr(-1439156396), null);
            _columnExclusionFilterMenuItem = crossTableControl.szz(4, LocalizedText.htr(-1439156319), null);

            _rowSecondActionMenuItem = crossTableControl.taa(2, LocalizedText.htr(-1438957293), null);
            crossTableControl.tae(3);
            _metricExclusionFilterMenuItem = crossTableControl.taa(4, LocalizedText.htr(-1439156319), null);
            _rowSelectionFilterMenuItem = crossTableControl.taa(4, LocalizedText.htr(-1439156396), null);
            _rowExclusionFilterMenuItem = crossTableControl.taa(5, LocalizedText.htr(-1439156319), null);
        }

        private void CrossTable_OnContextMenuOpening(object sender, RoutedEventArgs e)
        {
            RefreshMenu();
        }

        /// <summary>
        /// Takes the row dimension's name at the selected row index together with the selected cell
        /// value; true adds a selection filter and false an exclusion filter. The index must be
        /// within Rows, which OnContextMenuQuery enables only for indices up to Count - 1.
        /// </summary>
        public void AddSelectionFilterForRow()
        {
            ActionAccelerator.AddSelectionFilterAction(crossTableControl.syi().Rows[crossTableControl.syw()].Name, crossTableControl.syy(), true);
        }

        public void AddExclusionFilterForRow()
        {
            ActionAccelerator.AddSelectionFilterAction(crossTableControl.syi().Rows[crossTableControl.syw()].Name, crossTableControl.syy(), false);
        }

        /// <summary>
        /// Filters on the core's column dimension using the value from syx() wrapped by Cell.New.
        /// </summary>
        public void AddSelectionFilterForColumn()
        {
            ActionAccelerator.AddSelectionFilterAction(crossTableControl.syi().Column, Cell.New(crossTableControl.syx()), true);
        }

        public void AddExclusionFilterForColumn()
        {
            ActionAccelerator.AddSelectionFilterAction(crossTableControl.syi().Column, Cell.New(crossTableControl.syx()), false);
        }

        /// <summary>
        /// A selected cell must be non-null and not IsEmpty.
        /// </summary>
        public bool HasSelectedCell()
        {
            return crossTableControl.syy() != null && !crossTableControl.syy().IsEmpty;
        }

        /// <summary>
        /// Unlike the row and column filters, this one checks for a selected cell itself and does
        /// nothing without one.
        /// </summary>
        public void AddExclusionFilterForMetric()
        {
            if (HasSelectedCell())
            {
                ActionAccelerator.AddSelectionFilterAction(crossTableControl.syi().Metric.ColumnName, crossTableControl.syy(), false);
            }
        }

        public bool CanToggleTotals()
        {
            return crossTableControl.tba();
        }

        public void ToggleTotals()
        {
            crossTableControl.tbb();
        }

        /// <summary>
        /// Cancels any running computation, reloads the core and, if there is no core or alfg() is
        /// null, clears the control with syr and returns before alfm runs. Otherwise alfm runs, and
        /// alfn is called in finally on success, cancel or error.
        /// </summary>
        public override async Task Update()
        {
            CancelUpdate();

            crossTableControl.syo(GetAnalysisTable().Core, GetAnalysisTable());

            if (GetCrossTableCore() == null || alfg() == null)
            {
                crossTableControl.syr();
                return;
            }

            try
            {
                alfm();

                // Row sorting becomes Some only when SortRows is set; its order and aggregation
                // are converted by SortConverter.
                var rowsSort = GetCrossTableCore().SortRows
                                    ? FSharpOption<RowsSort>.Some(new RowsSort(
                                        SortConverter.hyr(GetCrossTableCore().RowsSortOrder),
                                        GetCrossTableCore().RowsSortColumn,
                                        SortConverter.hyq(GetCrossTableCore().RowsSortAggregation)))
                                    : FSharpOption<RowsSort>.None;
                var colsOrder =
                    GetCrossTableCore().SortColumns
                        ? FSharpOption<SortOrder>.Some(SortConverter.hyr(GetCrossTableCore().ColumnsSortOrder))
                        : FSharpOption<SortOrder>.None;
                // A null or empty Column becomes None.
                var column = !string.IsNullOrEmpty(GetCrossTableCore().Column)
                                        ? FSharpOption<string>.Some(GetCrossTableCore().Column)
                                        : FSharpOption<string>.None;
                // With no Metric the config gets None; otherwise it gets the metric column and its
                // converted aggregation.
                var metric =
                    GetCrossTableCore().Metric is null
                        ? FSharpOption<Metric>.None
                        : FSharpOption<Metric>.Some(new Metric(GetCrossTableCore().Metric.ColumnName,
                            SortConverter.hyq(GetCrossTableCore().Metric.Aggregation)));
                // Row dimensions are passed in the order of Rows.Names.
                var tableConfig = new CrossTableConfig(alfg(), GetCrossTableCore().Rows.Names.ToArray(),
                    column, metric, colsOrder, rowsSort, GetCrossTableCore().AddRowWithColumnTotals, GetCrossTableCore().AddColumnWithRowTotals);

                // The token is copied to a local, so the task keeps this call's token even if a
                // later Update replaces the field.
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;
                // LongRunning asks the default scheduler for a dedicated thread. If the token is
                // cancelled before the task starts, awaiting it throws TaskCanceledException,
                // which is an OperationCanceledException.
                CrossTableResult result =
                    await new TaskFactory(_cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskContinuationOptions.None, TaskScheduler.Default)
                        .StartNew(() => CrossTable.Execute(tableConfig, token), token);

                var ds = new Dataset(result.Dataset);
                // The computed gradient is stored on the core's metric only when a metric exists.
                if (GetCrossTableCore().Metric != null)
                {
                    GetCrossTableCore().Metric.GradientInfo = result.Gradient;
                }

                crossTableControl.syq(ds);
            }
            catch (OperationCanceledException)
            {
            }
            catch (AggregateException agg)
            {
                // An AggregateException whose first inner exception is a cancellation is treated
                // as silently as a direct cancel. Any other shape clears the data and shows the
                // message.
                if (agg.InnerExceptions.Count <= 0 || !(agg.InnerExceptions[0] is OperationCanceledException))
                {
                    crossTableControl.syq(null);
                    crossTableControl.syv(agg.Message);
                }
            }
            catch (Exception ex)
            {
                // Any other failure clears the data and shows the exception message in the
                // control.
                crossTableControl.syq(null);
                crossTableControl.syv(ex.Message);
            }
            finally
            {
                // Runs on every path once alfm has run: szx gets alfg(), then syp, then alfn.
                crossTableControl.szx(alfg());
                crossTableControl.syp();
                alfn();
            }
        }

        /// <summary>
        /// Has no effect before the first Update. Cancellation reaches CrossTable.Execute only
        /// through the token given to it.
        /// </summary>
        public void CancelUpdate()
        {
            _cancellationTokenSource?.Cancel();
        }
    }
}
