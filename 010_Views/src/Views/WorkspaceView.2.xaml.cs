/*
 * Turns user commands on tabs, tables, charts, series, transformations, report objects and the
 * clipboard into changes to the loaded Project, and keeps the tab strip, the per-tab workspaces
 * and the report pages in step with the model. Each project tab is shown as a ReportModel item in
 * TabList that owns a TabWorkspaceControl and a ReportCanvasView. Most public commands run in the
 * same order: log through ErrorLogger, push an undo action built with this view onto the
 * ProjectViewModel, change the model through NameGenerator or ModelServices and the controls, call
 * MarkChanged, and then call ModelRunner.RunAll if the project's AutoRun is set. Lower-level
 * helpers such as AddTableObject, RemoveTransformations, ReplaceTable and MergeTableInto change
 * the model and controls without pushing undo entries. All selection lookups start from
 * TabList.SelectedItem, so nothing is selected when no tab is.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Controls;
using Morph.Controls.Transformations;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.Engine;
using Morph.FSContracts;

namespace Views
{

    /// <summary>
    /// Shows the tabs of a project with their tables, charts and report pages.
    /// </summary>
    internal sealed partial class WorkspaceView : UserControl
    {

        /// <summary>
        /// Undo stack for the current project. It is replaced by a fresh instance on every
        /// LoadProject, and PushUndoAction dereferences it without a null check.
        /// </summary>
        private ProjectViewModel viewModel;
        /// <summary>
        /// Host of the editor panels. LoadTabs and many commands call into it, so it must be set
        /// through SetWorkspaceHost before LoadProject runs.
        /// </summary>
        private WorkspaceHost workspaceHost;
        private Project project;
        /// <summary>
        /// Report-editing flag. SetEditingMode pushes it to every tab item, and
        /// GetSelectedReportPage returns null while it is false.
        /// </summary>
        private bool isEditingMode;
        /// <summary>
        /// Transformation that was selected just before the last transformation was added or
        /// changed. RestoreScrollOffset uses it as the key into lastTableControl's saved scroll
        /// offsets.
        /// </summary>
        private TransformationBase lastTransformation;
        /// <summary>
        /// Table control that was selected together with lastTransformation. Both fields are set
        /// only by AddEditedTransformation and ApplyTransformationChange.
        /// </summary>
        private WorkspaceTableControl lastTableControl;

        /// <summary>
        /// Raised, with a cancelable argument, before the selection moves in the tab strip, a
        /// workspace or a report page. Every source goes through RaiseSelectionChanging.
        /// </summary>
        public event EditorEventHandler SelectionChanging;
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Raised from OnTabAdding before TabList adds a tab, so outside listeners can cancel the
        /// new tab.
        /// </summary>
        public event EditorEventHandler TabAdding;
        /// <summary>
        /// Raised from OnTabRemoving. When a listener sets Cancel, no undo entry is recorded for
        /// the removal.
        /// </summary>
        public event EditorEventHandler TabRemoving;
        public event FileDroppedHandler FileDropped;
        /// <summary>
        /// Raised after a report page renders. OnReportRendering marks the project changed before
        /// forwarding the event.
        /// </summary>
        public event RenderHandler Rendering;

        #region Constructors

        public WorkspaceView()
        {
            this.InitializeComponent();

            // Registers RestoreScrollOffset as a run-completion callback, so after each model run
            // the selected table can return to the scroll position it had before the last edit.
            ModelRunner.AddRunCompleted(new Action(RestoreScrollOffset));
        }

        #endregion

        public ProjectViewModel GetViewModel()
        {
            return viewModel;
        }

        private void SetViewModel(ProjectViewModel value)
        {
            viewModel = value;
        }

        public WorkspaceHost GetWorkspaceHost()
        {
            return workspaceHost;
        }

        public void SetWorkspaceHost(WorkspaceHost value)
        {
            workspaceHost = value;
        }

        public Project GetProject()
        {
            return project;
        }

        /// <summary>
        /// The project is stored first because LoadTabs reads it through GetProject. The view model
        /// is created after the tabs are built, so the new undo stack starts empty. Any shared
        /// filter-profile window left over from the previous project is closed.
        /// </summary>
        public void LoadProject(Project value)
        {
            project = value;
            LoadTabs();
            SetViewModel(new ProjectViewModel(project));
            FilterProfileColumnWindow.CloseSharedWindow();
        }

        /// <summary>
        /// Fills e.Value with a tab name that NameGenerator derives from the current project, when
        /// TabList asks for a default name for a new tab.
        /// </summary>
        private void OnNewTabNameRequested(object sender, ErrorEventArgs e)
        {
            e.Value = NameGenerator.GetNewTabName(GetProject());
        }

        private void OnTabAdding(object sender, CancelableEventArgs e)
        {
            RaiseTabAdding(e);
        }

        /// <summary>
        /// e.GetData() is the ReportModel that TabList has just added. A matching Tab is created
        /// from its header and appended to the project (index -1), and the item is linked back to
        /// the tab and to this view. After the workspace events are wired, the undo entry is
        /// pushed, so it refers to a tab that already exists.
        /// </summary>
        private void OnTabAdded(object sender, RenderEventArgs e)
        {
            ReportModel item = (ReportModel)e.GetData();
            item.SetContextMenu((ContextMenu)this.FindResource(ResourceStrings.GetString(-891055900)));
            Tab tab = new Tab(item.GetHeader());
            NameGenerator.InsertTab(GetProject(), tab, -1);
            item.SetTab(tab);
            item.SetView(this);
            item.SetEditingMode(IsEditingMode());
            ErrorLogger.LogTabAdded(tab);
            AttachTab(item, tab);
            PushUndoAction(new AddTabAction(this, tab));
            MarkChanged();
        }

        /// <summary>
        /// The undo entry is built only if no listener cancelled. The index is read now, while the
        /// item is still in TabList.Items; after removal IndexOf would return -1.
        /// </summary>
        private void OnTabRemoving(object sender, CancelableEventArgs e)
        {
            RaiseTabRemoving(e);
            if (!e.Cancel)
            {
                ReportModel item = (ReportModel)e.GetItem();
                PushUndoAction(new RemoveTabAction(this, item.GetTab(), TabList.Items.IndexOf(item)));
            }
        }

        /// <summary>
        /// Runs after TabList removes the item. The context menu is detached, the tab leaves the
        /// project, the remaining workspaces are refreshed, and the model is rerun under AutoRun
        /// because objects on other tabs may have used the removed tab's tables.
        /// </summary>
        private void OnTabRemoved(object sender, RenderEventArgs e)
        {
            ReportModel item = (ReportModel)e.GetData();
            item.SetContextMenu(null);
            Tab tab = item.GetTab();
            ErrorLogger.LogTabRemoved(tab);
            NameGenerator.RemoveTab(GetProject(), tab);
            RefreshTableTransformations();
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Any exception thrown while renaming is logged and shown, and e.Cancel is set so that
        /// TabList keeps the old name. The undo push comes after RenameTab, so a failed rename
        /// leaves no undo entry.
        /// </summary>
        private void OnTabRenaming(object sender, ItemEventArgs e)
        {
            try
            {
                Tab tab = ((ReportModel)e.GetItem()).GetTab();
                RenameTab(tab, e.GetNewName());
                ErrorLogger.LogTabRenamed(e.GetOldName(), e.GetNewName());
                PushUndoAction(new RenameTabAction(this, tab, e.GetOldName(), e.GetNewName()));
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, null);
                e.Cancel = true;
                MessageService.ShowError(ex.Message, null);
            }
        }

        private void OnTabRenamed(object sender, RenderEventArgs e)
        {
            MarkChanged();
        }

        /// <summary>
        /// e.GetData() is a tuple of the item, its old index and its new index. Only the project's
        /// tab order and the undo stack are updated here; TabList is not moved again.
        /// </summary>
        private void OnTabMoved(object sender, RenderEventArgs e)
        {
            Tuple<ReportModel, int, int> move = (Tuple<ReportModel, int, int>)e.GetData();
            Tab tab = move.Item1.GetTab();
            int oldIndex = move.Item2;
            int newIndex = move.Item3;
            ErrorLogger.LogTabMoved(tab, oldIndex, newIndex);
            NameGenerator.MoveTab(GetProject(), tab, newIndex);
            PushUndoAction(new MoveTabAction(this, tab, oldIndex, newIndex));
            MarkChanged();
        }

        private void OnTabSelectionChanging(object sender, CancelableEventArgs e)
        {
            RaiseSelectionChanging(e);
        }

        /// <summary>
        /// Selections that are not ReportModel items are ignored. The project's SelectedTab is
        /// looked up by the item's header. The first time a tab is shown its charts are refreshed,
        /// and then the workspace is pinned, so later visits skip that chart refresh.
        /// </summary>
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabList.SelectedItem == null || !(TabList.SelectedItem is ReportModel))
            {
                return;
            }
            ReportModel item = (ReportModel)TabList.SelectedItem;
            GetProject().SelectedTab = GetProject().Tabs.FindByKey(item.GetHeader());
            // Clears any object selection left in the newly shown workspace before listeners are
            // told that the selection changed.
            GetSelectedTabWorkspace().SelectObject(null);
            if (!GetSelectedTabWorkspace().GetIsPinned())
            {
                GetSelectedTabWorkspace().GetCharts().ForEach(chartView => chartView.Refresh());
                GetSelectedTabWorkspace().SetIsPinned(true);
            }
            RaiseSelectionChanged();
        }

        private void OnWorkspaceSelectionChanging(object sender, CancelableEventArgs e)
        {
            RaiseSelectionChanging(e);
        }

        /// <summary>
        /// Workspace, report page and tab-strip notifications are all forwarded to the single
        /// SelectionChanging/SelectionChanged pair, so outside listeners never need to know which
        /// control started the change.
        /// </summary>
        private void OnWorkspaceSelectionChanged(object sender, EventArgs e)
        {
            RaiseSelectionChanged();
        }

        private void OnWorkspaceObjectRenaming(object sender, ItemEventArgs e)
        {
            try
            {
                WorkspaceObjectControl control = (WorkspaceObjectControl)sender;
                string oldName = control.ModelObject.Name;
                RenameModelObject(control.ModelObject, e.GetNewName());
                ErrorLogger.LogObjectRenamed(oldName, e.GetNewName());
                PushUndoAction(new RenameObjectAction(this, control.ModelObject, oldName, e.GetNewName()));
                if (GetProject().AutoRun)
                {
                    ModelRunner.RunAll();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, null);
                e.Cancel = true;
                MessageService.ShowError(ex.Message, null);
            }
        }

        private void OnWorkspaceObjectRenamed(object sender, EventArgs e)
        {
            MarkChanged();
            if (GetWorkspaceHost().IsEditorOpen())
            {
                GetWorkspaceHost().GetEditorWindow().UpdateTitle();
            }
        }

        private void OnWorkspaceFileDropped(object sender, FileDropEventArgs e)
        {
            RaiseFileDropped(e);
        }

        private void OnReportSelectionChanging(object sender, CancelableEventArgs e)
        {
            RaiseSelectionChanging(e);
        }

        /// <summary>
        /// A report page change is forwarded as a selection change without marking the project
        /// changed. Only OnReportRendering calls MarkChanged.
        /// </summary>
        private void OnReportChanged(object sender, EventArgs e)
        {
            RaiseSelectionChanged();
        }

        private void OnReportRendering(object sender, RenderEventArgs e)
        {
            MarkChanged();
            RaiseRendering(e);
        }

        /// <summary>
        /// Subscribes this view to the workspace's and report page's events, then fills the
        /// workspace with the tab's existing tables and charts (passing false as the second
        /// argument to AddTable and AddChart). AddTabToWorkspace unsubscribes with newly built
        /// delegates; that works because delegates over the same method and target compare equal.
        /// </summary>
        private void AttachTab(ReportModel item, Tab tab)
        {
            TabWorkspaceControl workspace = item.GetWorkspace();
            workspace.AddSelectionChangingHandler(new EditorEventHandler(OnWorkspaceSelectionChanging));
            workspace.AddSelectionChangedHandler(new EventHandler(OnWorkspaceSelectionChanged));
            workspace.AddRenamingHandler(new RenamingHandler(OnWorkspaceObjectRenaming));
            workspace.AddRenamedHandler(new EventHandler(OnWorkspaceObjectRenamed));
            workspace.AddFileDroppedHandler(new FileDroppedHandler(OnWorkspaceFileDropped));
            foreach (Table table in tab.Tables)
            {
                workspace.AddTable(table, false);
            }
            foreach (Chart chart in tab.Charts)
            {
                workspace.AddChart(chart, false);
            }
            ReportCanvasView reportPage = item.GetReportPage();
            reportPage.AddSelectionChanged(new EditorEventHandler(OnReportSelectionChanging));
            reportPage.AddChanged(new EventHandler(OnReportChanged));
            reportPage.AddRendering(new RenderHandler(OnReportRendering));
        }

        /// <summary>
        /// Rebuilds the tab strip from the project. Each item is created with editing mode off,
        /// every tab gets the shared context menu resource, and all workspace events are wired
        /// through AttachTab. The saved SelectedTab is reselected by name, or the first tab is
        /// selected if none was saved.
        /// </summary>
        private void LoadTabs()
        {
            TabList.ClearTabs();
            foreach (Tab tab in GetProject().Tabs)
            {
                ReportModel item = new ReportModel(this, tab, false);
                item.SetContextMenu((ContextMenu)this.FindResource(ResourceStrings.GetString(-891055900)));
                TabList.InsertTab(item, -1, true);
                AttachTab(item, tab);
            }
            if (GetProject().SelectedTab != null)
            {
                TabList.SelectTabByName(GetProject().SelectedTab.Name);
            }
            else
            {
                TabList.SelectedIndex = 0;
            }
            SelectObjectControl(null);
            // Resets the remembered indices of the editor tab window and the column list to 0, so
            // that state from a previously loaded project is not reused.
            TabbedEditorWindow.SetLastSelectedTab(0);
            ColumnListWindow.SetLastSelectedIndex(0);
            GetWorkspaceHost().RefreshEditor();
            RefreshObjects();
            RefreshTableTransformations();
            RefreshResultFlags();
            // Building the view is not an edit, so the changed flag is cleared last, after all the
            // refresh calls.
            GetProject().IsChanged = false;
        }

        /// <summary>
        /// Toggles the result table and records the previous one for undo. Example: if A is the
        /// result, calling this with A clears it (undo holds null, A); calling it with B sets B
        /// (undo holds B, A). The previous value is null when the project's option is None.
        /// </summary>
        public void ShowResultTable(Table table)
        {
            Table previous = GetProject().ResultTable == FSharpOption<Table>.None ? null : GetProject().ResultTable.Value;
            if (GetProject().IsResultTable(table))
            {
                ClearResultTable();
                PushUndoAction(new SetResultTableAction(this, null, previous));
                return;
            }
            SetResultTable(table);
            PushUndoAction(new SetResultTableAction(this, table, previous));
        }

        /// <summary>
        /// Sets the result table without an undo entry and updates the flag shown on every table
        /// control. ShowResultTable adds the undo entry around this method.
        /// </summary>
        public void SetResultTable(Table table)
        {
            GetProject().ResultTable = new FSharpOption<Table>(table);
            MarkChanged();
            RefreshResultFlags();
        }

        public void ClearResultTable()
        {
            GetProject().ResultTable = FSharpOption<Table>.None;
            MarkChanged();
            RefreshResultFlags();
        }

        /// <summary>
        /// True only outside report-editing mode and only while some workspace object is selected.
        /// </summary>
        public bool CanAddTable()
        {
            return !IsEditingMode() && GetSelectedObjectControl() != null;
        }

        /// <summary>
        /// Acts on the selected object by its type: a table goes to DeleteTable and a chart goes to
        /// RefreshChart. Any other selection, or none, does nothing.
        /// </summary>
        public void AddItemFromSelection()
        {
            if (GetSelectedObjectControl() is WorkspaceTableControl)
            {
                DeleteTable();
                return;
            }
            if (GetSelectedObjectControl() is ChartView)
            {
                RefreshChart();
            }
        }

        /// <summary>
        /// Source table is the selected table, or the only table in the project when exactly one
        /// exists. The chart is placed at that table's top-right edge. Example: a table with Left
        /// 100, Width 250 and Top 40 gives the point (350, 40). With no source the chart has no
        /// SourceTable and no placement hint.
        /// </summary>
        public void AddChartOnTable()
        {
            Table table = GetSelectedTable();
            if (table == null && GetProject().Tables.Count == 1)
            {
                table = GetProject().Tables[0];
            }
            Point? nextTo = null;
            if (table != null)
            {
                nextTo = new Point(table.Left + table.Width, table.Top);
            }
            Chart chart = ChildrenBinder.CreateChart(GetSelectedTabWorkspace(), null, null, ResourceStrings.GetString(-891079982), nextTo);
            chart.SourceTable = table;
            ErrorLogger.LogChartAdded(chart, table);
            NameGenerator.AddChart(GetSelectedTab(), chart);
            GetSelectedTabWorkspace().AddChart(chart, true);
            RefreshTableTransformations();
            PushUndoAction(new AddChartAction(this, chart));
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Removes the selected chart. The undo entry is built before DeleteChartObject detaches
        /// the chart, so it captures the chart while it is still on its tab. A chart must be
        /// selected; otherwise GetSelectedChartControl returns null and the first line throws.
        /// </summary>
        public void RefreshChart()
        {
            Chart chart = GetSelectedChartControl().GetChart();
            ErrorLogger.LogChartDeleted(chart);
            PushUndoAction(new DeleteChartAction(this, chart));
            DeleteChartObject(chart);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Builds a single new series with color, chart type and state defaults taken from the
        /// selected chart, and appends it (index -1) without changing the chart's source table. A
        /// chart must be selected.
        /// </summary>
        public Series CreateSeries()
        {
            Series series = new Series();
            SeriesDefaults.AssignColor(series, GetSelectedChartControl().GetChart());
            SeriesDefaults.AssignChartType(series, GetSelectedChartControl().GetChart());
            SeriesDefaults.ApplyState(series, GetSelectedChartControl().GetChartState());
            InsertSeries(GetSelectedChartControl(), new List<Series> { series }, -1, null);
            return series;
        }

        /// <summary>
        /// The undo entry is pushed first with the index and source table as given. A null
        /// sourceTable leaves the chart's current source in place. Each series gets the chart's
        /// defaults before the list is inserted. The chart's transformation is marked edited, and
        /// the first series is selected afterwards, so the list must not be empty.
        /// </summary>
        public void InsertSeries(ChartView chartView, List<Series> series, int index, Table sourceTable)
        {
            Chart chart = chartView.GetChart();
            PushUndoAction(new AddSeriesAction(this, chart, series, sourceTable, index));
            if (sourceTable != null)
            {
                chart.SourceTable = sourceTable;
            }
            foreach (Series item in series)
            {
                SeriesDefaults.AssignColor(item, chart);
                SeriesDefaults.AssignChartType(item, chart);
                SeriesDefaults.ApplyState(item, chartView.GetChartState());
            }
            chart.Series.InsertMultiple(series, index);
            ErrorLogger.LogSeriesAdded(chart);
            chart.Transformation.IsEdited = true;
            chart.Invalidate();
            chartView.Refresh();
            GetWorkspaceHost().RefreshEditor();
            chartView.SetSelectedObject(series[0]);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Does nothing unless a chart is selected and its selected item is a series. The old index
        /// is read before ChangeIndex so that undo can move the series back.
        /// </summary>
        public void MoveSeries(int index)
        {
            ChartView chartView = GetSelectedChartControl();
            if (chartView == null || !(chartView.chartBody.GetSelectedItem() is Series))
            {
                return;
            }
            Series series = (Series)chartView.chartBody.GetSelectedItem();
            int oldIndex = chartView.GetChart().Series.IndexOf(series);
            ErrorLogger.LogSeriesMoved(series, oldIndex, index);
            PushUndoAction(new MoveSeriesAction(this, series, oldIndex, index));
            chartView.GetChart().Series.ChangeIndex(series, index);
            chartView.GetChart().Invalidate();
            chartView.Refresh();
            MarkChanged();
            CommandManager.InvalidateRequerySuggested();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// The series' index is captured before removal so that undo can put it back at the same
        /// position. A chart must be selected.
        /// </summary>
        public void DeleteSeries(Series series)
        {
            ChartView chartView = GetSelectedChartControl();
            int index = chartView.GetChart().Series.IndexOf(series);
            PushUndoAction(new DeleteSeriesAction(this, chartView.GetChart(), series, index));
            ErrorLogger.LogSeriesDeleted(chartView.GetChart());
            RemoveSeriesFromChart(chartView.GetChart(), series);
            chartView.SetSelectedObject(null);
            chartView.Refresh();
            MarkChanged();
            GetWorkspaceHost().RefreshEditor();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Besides removing the series, clears the sort on every category that sorted by this
        /// series (the sort series becomes null and SortType becomes None), so no category keeps a
        /// reference to a series the chart no longer has. No undo entry is made here.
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
        }

        /// <summary>
        /// Points the chart's first category at the column, and also switches the chart's source
        /// table when the column belongs to another table. Both changes go into one ChangeLog, so a
        /// single ApplyCommand undoes them together. The chart must have at least one category.
        /// </summary>
        public void SetChartSourceColumn(ChartView chartView, Column column)
        {
            Chart chart = (Chart)chartView.ModelObject;
            ChangeLog changes = new ChangeLog();
            changes.SetChart(chart);
            changes.AddObjectChange(chart.Categories[0], ResourceStrings.GetString(-891079613), chart.Categories[0].ColumnName, column.Name);
            chart.Categories[0].ColumnName = column.Name;
            if (chart.SourceTable != column.Table)
            {
                changes.AddObjectChange(chart, ResourceStrings.GetString(-891080061), chart.SourceTable, column.Table);
                chart.SourceTable = column.Table;
            }
            PushUndoAction(new ApplyCommand(this, changes, chart));
            ErrorLogger.LogChange(changes);
            MarkChanged();
            chart.Transformation.IsEdited = true;
            chart.Invalidate();
            chartView.Refresh();
            RefreshTableTransformations();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Makes the series' column the chart's first category and drops the series. The old
        /// category column, sort type, sort column and sort series are stored in the undo entry
        /// before they are overwritten. The sort settings are reset because they described the
        /// category that is being replaced.
        /// </summary>
        public void ResetChartSeriesColumn(ChartView chartView, Series series)
        {
            Chart chart = (Chart)chartView.ModelObject;
            Category category = chart.Categories[0];
            int index = chart.Series.IndexOf(series);
            PushUndoAction(new ResetSeriesColumnAction(this, series, index, category.ColumnName, category.SortType, category.SortColumnName, category.SortSeries));
            ErrorLogger.LogSeriesResetToCategory(series);
            chart.Series.Remove(series);
            category.ColumnName = series.ColumnName;
            category.SortType = CategorySortType.None;
            category.SortColumnName = string.Empty;
            category.SortSeries = null;
            MarkChanged();
            chart.Transformation.IsEdited = true;
            chart.Invalidate();
            chartView.SetSelectedObject(null);
            chartView.Refresh();
            RefreshTableTransformations();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Reverse of ResetChartSeriesColumn: the first category's column becomes a new series and
        /// the category column is emptied. An empty category column makes this a no-op. Index -1
        /// appends the series, and any other value inserts it at that position.
        /// </summary>
        public void AddSeriesFromCategory(ChartView chartView, int index)
        {
            Chart chart = (Chart)chartView.ModelObject;
            string columnName = chart.Categories[0].ColumnName;
            if (string.IsNullOrEmpty(columnName))
            {
                return;
            }
            chart.Categories[0].ColumnName = string.Empty;
            Series series = new Series { ColumnName = columnName };
            if (index == -1)
            {
                chart.Series.Add(series);
            }
            else
            {
                chart.Series.Insert(index, series);
            }
            PushUndoAction(new AddSeriesFromCategoryAction(this, columnName, series, index));
            ErrorLogger.LogSeriesAddedFromCategory(chart, columnName);
            MarkChanged();
            chart.Transformation.IsEdited = true;
            chart.Invalidate();
            chartView.SetSelectedObject(null);
            chartView.Refresh();
            RefreshTableTransformations();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// An empty name is replaced by one of two default names, chosen by whether the
        /// transformation is an import. The new table starts minimized if ActionIconResolver says
        /// so for this transformation, and the transformation is added at the end with the table
        /// showing it as selected.
        /// </summary>
        public void AddTransformationTable(TransformationBase transformation, Point? position, string name, bool makeNameUnique, bool runImmediately, bool validate)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = ContractsUtil.IsImportTransformation(transformation) ? ResourceStrings.GetString(-891055879) : ResourceStrings.GetString(-891085410);
            }
            Table table = ChildrenBinder.CreateTable(GetSelectedTabWorkspace(), position, null, name, makeNameUnique, null);
            ErrorLogger.LogTableAdded(table, GetSelectedTab());
            table.IsMinimized = ActionIconResolver.IsMinimizedByDefault(transformation);
            NameGenerator.AddTable(GetSelectedTab(), table);
            NameGenerator.AddTransformation(table, transformation, -1, validate);
            GetSelectedTabWorkspace().AddTable(table, true).IsTransformationSelected = true;
            PushUndoAction(new AddTransformationTableAction(this, table));
            MarkChanged();
            // runImmediately runs only the new transformation and returns early, so AutoRun's
            // RunAll is skipped in that case.
            if (runImmediately)
            {
                ModelRunner.Run(transformation);
                return;
            }
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Requires a selected table control. The undo entry is pushed before DeleteTableObject
        /// removes the table, so it captures the table while it is still in the project.
        /// </summary>
        public void DeleteTable()
        {
            Table table = GetSelectedTableControl().Table;
            ErrorLogger.LogTableDeleted(table);
            PushUndoAction(new DeleteTableAction(this, table));
            DeleteTableObject(table);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Source selection and placement follow AddChartOnTable: the selected table, or the
        /// project's only table. The new table gets a DeriveTableTransformation reading from that
        /// source, and the source's columns are copied so the new table shows them before any run.
        /// A minimized source produces a minimized derived table.
        /// </summary>
        public void DeriveTable()
        {
            Table source = GetSelectedTable();
            if (source == null && GetProject().Tables.Count == 1)
            {
                source = GetProject().Tables[0];
            }
            Point? nextTo = null;
            if (source != null)
            {
                nextTo = new Point(source.Left + source.Width, source.Top);
            }
            Table table = ChildrenBinder.CreateTable(GetSelectedTabWorkspace(), null, null, ResourceStrings.GetString(-891085410), true, nextTo);
            ErrorLogger.LogTableDerived(source, table);
            WorkspaceTableControl tableControl = GetSelectedTabWorkspace().AddTable(table, true);
            NameGenerator.AddTable(GetSelectedTabWorkspace().GetTab(), table);
            DeriveTableTransformation derive = new DeriveTableTransformation { SourceTable = source };
            NameGenerator.AddTransformation(tableControl.Table, derive, -1, true);
            if (source != null)
            {
                derive.Table.Columns = source.Columns.Clone();
            }
            tableControl.AddTransformation(derive, -1, null);
            if (source != null && source.IsMinimized)
            {
                tableControl.IsMinimized = true;
            }
            RefreshTableTransformations();
            PushUndoAction(new DeriveTableAction(this, table));
            MarkChanged();
            // Under AutoRun the whole model is run and the method returns; otherwise only the new
            // derive transformation is run.
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
                return;
            }
            ModelRunner.Run(derive);
        }

        /// <summary>
        /// Creates a sandbox table. When a transformation is selected, the new table takes its
        /// table's size and columns. The sandbox takes the selected transformation's first output
        /// dataset only if MetaDataset reports that output as calculated.
        /// </summary>
        public void AddSandboxTable(Point? position)
        {
            TransformationBase selected = GetSelectedTransformation();
            Size? size = null;
            if (selected != null)
            {
                size = new Size(selected.Table.Width, selected.Table.Height);
            }
            Table table = ChildrenBinder.CreateTable(GetSelectedTabWorkspace(), position, size, ResourceStrings.GetString(-891055930), true, null);
            ErrorLogger.LogSandboxAdded(table, selected);
            WorkspaceTableControl tableControl = GetSelectedTabWorkspace().AddTable(table, true);
            NameGenerator.AddTable(GetSelectedTabWorkspace().GetTab(), table);
            SandboxTransformation sandbox = new SandboxTransformation();
            if (selected != null && MetaDataset.IsCalculated(selected.FirstOutput))
            {
                sandbox.Dataset = selected.FirstOutput.Dataset;
            }
            NameGenerator.AddTransformation(tableControl.Table, sandbox, -1, true);
            if (selected != null)
            {
                table.Columns = selected.Table.Columns.Clone();
            }
            tableControl.AddTransformation(sandbox, -1, null);
            RefreshTableTransformations();
            PushUndoAction(new AddSandboxTableAction(this, table));
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
                return;
            }
            ModelRunner.Run(sandbox);
        }

        /// <summary>
        /// Same sandbox path as AddSandboxTable, but the sandbox starts from the given dataset and
        /// the table keeps the default size and its own columns. PasteDatasetAsync uses it for
        /// parsed clipboard text.
        /// </summary>
        public void ImportDatasetTable(Dataset dataset)
        {
            Table table = ChildrenBinder.CreateTable(GetSelectedTabWorkspace(), null, null, ResourceStrings.GetString(-891055930), true, null);
            ErrorLogger.LogSandboxAdded(table, null);
            WorkspaceTableControl tableControl = GetSelectedTabWorkspace().AddTable(table, true);
            NameGenerator.AddTable(GetSelectedTabWorkspace().GetTab(), table);
            SandboxTransformation sandbox = new SandboxTransformation { Dataset = dataset };
            NameGenerator.AddTransformation(tableControl.Table, sandbox, -1, true);
            tableControl.AddTransformation(sandbox, -1, null);
            RefreshTableTransformations();
            PushUndoAction(new AddSandboxTableAction(this, table));
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
                return;
            }
            ModelRunner.Run(sandbox);
        }

        /// <summary>
        /// Only for tables whose source transformation is a sandbox, and only while a
        /// transformation is selected. The sandbox takes the selected transformation's first output
        /// and columns, and everything that depends on the sandbox is invalidated. No undo entry is
        /// pushed.
        /// </summary>
        public void UpdateSandboxDataset(Table table)
        {
            SandboxTransformation sandbox = table.SourceTransformation as SandboxTransformation;
            if (sandbox == null)
            {
                return;
            }
            TransformationBase selected = GetSelectedTransformation();
            if (selected == null)
            {
                return;
            }
            ErrorLogger.LogSandboxUpdated(table, selected);
            sandbox.Dataset = selected.FirstOutput.Dataset;
            table.Columns = selected.Table.Columns.Clone();
            ModelServices.InvalidateDependentTransformations(GetProject(), table.SourceTransformation);
            RefreshTransformationButtons();
            RefreshObjects();
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
                return;
            }
            ModelRunner.Run(sandbox);
        }

        /// <summary>
        /// True only when the selected transformation sits in a sandbox table, is not at index 0
        /// (the sandbox itself), and has valid output that can be stored in the sandbox.
        /// </summary>
        public bool CanCollapseSandbox()
        {
            return GetSelectedTransformation() != null && GetSelectedTransformation().Table.IsSandbox && GetSelectedTransformation().Table.SelectedTransformationIndex > 0 && GetSelectedTransformation().IsOutputValid;
        }

        /// <summary>
        /// Folds the transformations from index 1 up to the selected one into the sandbox. Example:
        /// with the selection at index 3, steps 1 to 3 are removed, the sandbox holds the output of
        /// step 3, and steps 4 and later read from the sandbox. invalidate is false because that
        /// stored output stays valid.
        /// </summary>
        public void CollapseSandbox()
        {
            if (!CanCollapseSandbox())
            {
                return;
            }
            int index = GetSelectedTable().SelectedTransformationIndex;
            List<TransformationBase> removed = DetachTransformations(GetSelectedTable(), index, false);
            ErrorLogger.LogSandboxCollapsed(GetSelectedTable());
            PushUndoAction(new CollapseSandboxAction(this, GetSelectedTable(), removed, index));
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// The output of the transformation at index is stored as the sandbox's dataset, or an
        /// empty Dataset if that output is null. Index 0 is skipped in the loop because it is the
        /// sandbox itself. The table's source transformation is cast to SandboxTransformation, so
        /// any other source throws InvalidCastException. The removed list is returned in table
        /// order.
        /// </summary>
        public List<TransformationBase> DetachTransformations(Table table, int index, bool invalidate)
        {
            WorkspaceTableControl tableControl = FindTableControl(table).FindTableControl(table);
            Dataset dataset = table.Transformations[index].FirstOutput.Dataset;
            if (dataset == null)
            {
                dataset = new Dataset();
            }
            List<TransformationBase> removed = new List<TransformationBase>();
            for (int i = 1; i <= index; i++)
            {
                removed.Add(table.Transformations[i]);
            }
            NameGenerator.RemoveTransformations(GetProject(), removed, true);
            tableControl.RemoveTransformations(removed);
            SandboxTransformation sandbox = (SandboxTransformation)table.SourceTransformation;
            sandbox.Dataset = dataset;
            // With invalidate set, the sandbox's and the removed transformations' outputs are
            // marked invalid instead of being kept.
            if (invalidate)
            {
                sandbox.InvalidateOutput();
                removed.ForEach(transformation => transformation.InvalidateOutput());
            }
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetWorkspaceHost().IsEditorOpen())
            {
                GetWorkspaceHost().RefreshEditor();
            }
            RefreshTableTransformations();
            return removed;
        }

        /// <summary>
        /// Re-inserts the transformations at indices 1, 2, 3… in list order, which restores the
        /// order that DetachTransformations returned. The sandbox's dataset is not changed here.
        /// </summary>
        public void ReattachTransformations(Table table, List<TransformationBase> transformations)
        {
            WorkspaceTableControl tableControl = FindTableControl(table).FindTableControl(table);
            int index = 1;
            foreach (TransformationBase transformation in transformations)
            {
                NameGenerator.AddTransformation(table, transformation, index, true);
                tableControl.AddTransformation(transformation, index, null);
                index++;
            }
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetWorkspaceHost().IsEditorOpen())
            {
                GetWorkspaceHost().RefreshEditor();
            }
            RefreshTableTransformations();
        }

        /// <summary>
        /// Empty clipboard text counts as no text. Any exception from clipboard access is reported
        /// as no text rather than passed to the caller.
        /// </summary>
        public bool HasClipboardText()
        {
            try
            {
                bool hasText = Clipboard.ContainsText();
                if (hasText)
                {
                    hasText = !string.IsNullOrEmpty(Clipboard.GetText());
                }
                return hasText;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This is async void, so exceptions cannot reach the caller and all of them are handled
        /// here. The text is parsed off the UI thread as tab-separated with a dot decimal
        /// separator, and execution resumes on the UI thread before ImportDatasetTable touches
        /// controls. The wait cursor is cleared on both the success and the error path.
        /// </summary>
        public async void PasteDatasetAsync()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                string text = Clipboard.GetText();
                if (!string.IsNullOrEmpty(text))
                {
                    BusyIndicator.Show(ResourceStrings.GetString(-891062801), 500);
                    Dataset dataset = await Task.Run(() => ClipboardTextImportDriver.ParseDataset(text, false, new TextSeparator(TextSeparatorType.Tab), DecimalSeparator.Dot));
                    BusyIndicator.Hide();
                    ImportDatasetTable(dataset);
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                ErrorLogger.LogError(ex, ResourceStrings.GetString(-891056128));
                MessageService.ShowError(ResourceStrings.GetString(-891083977) + ex.Message, null);
            }
        }

        public bool CanEditTitle()
        {
            return GetSelectedTableControl() != null && !GetSelectedTableControl().IsEditingTitle;
        }

        public void EditTitle()
        {
            if (CanEditTitle())
            {
                GetSelectedTableControl().StartEditingTitle();
            }
        }

        /// <summary>
        /// Moving needs a selected object and at least two tabs, so that another tab exists to
        /// receive it.
        /// </summary>
        public bool CanMoveTab()
        {
            return GetSelectedObjectControl() != null && GetProject() != null && GetProject().HasMultipleTabs;
        }

        /// <summary>
        /// Offers every tab except the object's current one, with the first of them preselected.
        /// Closing the picker without confirming leaves everything unchanged. The undo entry stores
        /// the source tab before MoveObjectToTab changes modelObject.Tab.
        /// </summary>
        public void MoveTabToOther()
        {
            if (CanMoveTab())
            {
                ModelObject modelObject = GetSelectedObjectControl().ModelObject;
                List<Tab> tabs = GetProject().Tabs.Except(new[] { modelObject.Tab }).ToList();
                object selected = tabs[0];
                if (!ItemPickerDialog.ShowPicker(tabs, ref selected, ResourceStrings.GetString(-891077147), ResourceStrings.GetString(-891055916) + modelObject.GetType().Name + ResourceStrings.GetString(-891055960)))
                {
                    return;
                }
                Tab target = (Tab)selected;
                ErrorLogger.LogObjectMoved(modelObject, target);
                PushUndoAction(new MoveObjectToTabAction(this, modelObject, modelObject.Tab, target));
                MoveObjectToTab(modelObject, target);
                MarkChanged();
            }
        }

        /// <summary>
        /// Inserts into the selected table at the given index. With no table selected, null is
        /// passed on to InsertTransformation.
        /// </summary>
        public void AddTransformationAtSelection(TransformationBase transformation, int index)
        {
            InsertTransformation(GetSelectedTable(), transformation, index);
        }

        /// <summary>
        /// Inserts one transformation with selection and validation turned on. The undo entry is
        /// pushed before the insert, and under AutoRun the whole model is rerun.
        /// </summary>
        public void InsertTransformation(Table table, TransformationBase transformation, int index)
        {
            ErrorLogger.LogTransformationAdded(transformation, table);
            PushUndoAction(new InsertTransformationAction(this, transformation, index));
            AddTransformations(table, new List<TransformationBase> { transformation }, index, true, true);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        public bool HasSelectedTransformation()
        {
            return GetSelectedTransformation() != null;
        }

        /// <summary>
        /// When the selected transformation is the only one in its table, the whole table is
        /// deleted instead, so a table is never left with no transformations. Otherwise the undo
        /// entry records the selected index before removal.
        /// </summary>
        public void DeleteTransformation()
        {
            if (!HasSelectedTransformation())
            {
                return;
            }
            if (GetSelectedTransformation().Table.Transformations.Count == 1)
            {
                DeleteTable();
                return;
            }
            ErrorLogger.LogTransformationDeleted(GetSelectedTransformation());
            PushUndoAction(new DeleteTransformationsAction(this, GetSelectedTransformation(), GetSelectedTransformation().Table.SelectedTransformationIndex));
            RemoveTransformations(new List<TransformationBase> { GetSelectedTransformation() });
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Removes the selected transformation and every one after it. Example: with five
        /// transformations and index 2 selected, entries 2, 3 and 4 are removed and 0 and 1 stay.
        /// </summary>
        public void DeleteTransformationsFromSelection()
        {
            if (!HasSelectedTransformation())
            {
                return;
            }
            Table table = GetSelectedTransformation().Table;
            List<TransformationBase> removed = new List<TransformationBase>();
            for (int i = table.Transformations.IndexOf(GetSelectedTransformation()); i <= table.Transformations.Count - 1; i++)
            {
                removed.Add(table.Transformations[i]);
            }
            ErrorLogger.LogTransformationsDeleted(GetSelectedTransformation());
            PushUndoAction(new DeleteTransformationsAction(this, removed, GetSelectedTransformation().Table.SelectedTransformationIndex));
            RemoveTransformations(removed);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Splitting needs at least two transformations, so the source table keeps at least one.
        /// </summary>
        public bool CanSplitTransformation()
        {
            return GetSelectedTransformation() != null && GetSelectedTransformation().Table.Transformations.Count > 1;
        }

        /// <summary>
        /// Moves the selected transformation into a new table at the given position. The new table
        /// starts minimized if the transformation type asks for it. The source index is captured
        /// before ReplaceTransformation removes the transformation, so undo can put it back there.
        /// </summary>
        public void SplitTransformation(Point? position)
        {
            if (!CanSplitTransformation())
            {
                return;
            }
            TransformationBase transformation = GetSelectedTransformation();
            Table sourceTable = transformation.Table;
            int index = sourceTable.SelectedTransformationIndex;
            Table table = ChildrenBinder.CreateTable(GetSelectedTabWorkspace(), position, null, ResourceStrings.GetString(-891085410), true, null);
            table.IsMinimized = ActionIconResolver.IsMinimizedByDefault(transformation);
            ErrorLogger.LogTransformationSplit(transformation, sourceTable, table);
            ReplaceTransformation(transformation, table, false);
            PushUndoAction(new SplitTransformationAction(this, transformation, table, sourceTable, index));
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Merging needs a selected table and at least one other table to pick as the source.
        /// </summary>
        public bool CanMergeTable()
        {
            return GetSelectedTable() != null && GetProject().Tables.Count > 1;
        }

        /// <summary>
        /// If the selected table already starts with a DeriveTableTransformation, its source is
        /// preselected in the picker and changed in place. Otherwise a new derive is inserted at
        /// index 0, so the table starts reading from the chosen source.
        /// </summary>
        public void MergeTable()
        {
            if (!CanMergeTable())
            {
                return;
            }
            Table source = null;
            DeriveTableTransformation derive = GetSelectedTable().Transformations[0] as DeriveTableTransformation;
            if (derive != null)
            {
                source = derive.SourceTable;
            }
            // The tab name given to the picker is normally the selected table's tab. It is emptied
            // when the current source lives on another tab, or when there is no derive and the
            // selected table is the only one on its tab.
            string tabName = GetSelectedTable().Tab.Name;
            if (source != null && source.Tab != GetSelectedTable().Tab)
            {
                tabName = string.Empty;
            }
            if (source == null && GetSelectedTab().Tables.Count() == 1)
            {
                tabName = string.Empty;
            }
            if (!TableSelectionDialog.ShowTablePicker(GetProject().Tables.Except(new[] { GetSelectedTable() }).ToList(), ref source, tabName, null))
            {
                return;
            }
            // InputValidator gets the last word on whether the chosen table may feed the selected
            // one; a refusal leaves everything unchanged.
            if (source != null && !InputValidator.CanUseAsSource(GetSelectedTable(), source, null, ResourceStrings.GetString(-891071009)))
            {
                return;
            }
            // Picking the same source again changes nothing and pushes no undo entry. A different
            // source is recorded as a ChangeLog entry on the derive, and everything downstream of
            // it is invalidated.
            if (derive != null)
            {
                if (source == derive.SourceTable)
                {
                    return;
                }
                Table oldSource = derive.SourceTable;
                derive.SourceTable = source;
                ChangeLog changes = new ChangeLog();
                changes.SetTransformation(derive);
                changes.AddChange(ResourceStrings.GetString(-891080061), oldSource, source);
                PushUndoAction(new MergeTableAction(this, changes));
                InvalidateDependents(derive);
            }
            else
            {
                derive = new DeriveTableTransformation { SourceTable = source };
                AddTransformations(GetSelectedTable(), new List<TransformationBase> { derive }, 0, true, false);
                PushUndoAction(new MergeTableAction(this, derive, 0));
            }
            MarkChanged();
            if (GetWorkspaceHost().IsEditorOpen())
            {
                GetWorkspaceHost().RefreshEditor();
            }
            if (GetWorkspaceHost().IsTransformationEditorOpen() && GetWorkspaceHost().GetTransformationEditorControl() is DeriveTableTransformationControl)
            {
                GetWorkspaceHost().RefreshEditor();
            }
            AppContext.RefreshNavigator();
            RefreshObjects();
            RefreshTableTransformations();
            RefreshTransformationButtons();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Logs enable or disable according to the flag, pushes the undo entry, and applies the
        /// state through SetTransformationDisabledState, which refuses derive transformations.
        /// </summary>
        public void SetTransformationDisabled(bool disabled)
        {
            if (GetSelectedTransformation() == null)
            {
                return;
            }
            if (disabled)
            {
                ErrorLogger.LogTransformationDisabled(GetSelectedTransformation());
            }
            else
            {
                ErrorLogger.LogTransformationEnabled(GetSelectedTransformation());
            }
            PushUndoAction(new DisableTransformationAction(this, GetSelectedTransformation(), disabled));
            SetTransformationDisabledState(GetSelectedTransformation(), disabled);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Index 0 cannot move left. Index 1 cannot move left when the table's source is a
        /// DeriveTableTransformation, because that would push the derive off the first position.
        /// </summary>
        public bool CanMoveLeft()
        {
            if (GetSelectedTransformation() == null)
            {
                return false;
            }
            int index = GetSelectedTransformation().Table.SelectedTransformationIndex;
            if (index == 0)
            {
                return false;
            }
            if (index == 1 && GetSelectedTransformation().Table.SourceTransformation is DeriveTableTransformation)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The last transformation cannot move right, and a derive transformation never moves, so
        /// it stays at index 0.
        /// </summary>
        public bool CanMoveRight()
        {
            if (GetSelectedTransformation() == null)
            {
                return false;
            }
            if (GetSelectedTransformation().Table.SelectedTransformationIndex == GetSelectedTransformation().Table.Transformations.Count - 1)
            {
                return false;
            }
            if (GetSelectedTransformation() is DeriveTableTransformation)
            {
                return false;
            }
            return true;
        }

        public void MoveTransformationLeft()
        {
            if (!CanMoveLeft())
            {
                return;
            }
            ErrorLogger.LogTransformationMovedLeft(GetSelectedTransformation());
            PushUndoAction(new MoveTransformationLeftAction(this, GetSelectedTransformation()));
            MoveLeftTransformation2(GetSelectedTransformation());
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        public void MoveTransformationRight()
        {
            if (!CanMoveRight())
            {
                return;
            }
            ErrorLogger.LogTransformationMovedRight(GetSelectedTransformation());
            PushUndoAction(new MoveTransformationRightAction(this, GetSelectedTransformation()));
            MoveRightTransformation2(GetSelectedTransformation());
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// The old index is read from the selected table control before MoveTransformationIndex
        /// changes it, so undo can move the transformation back. A table must be selected.
        /// </summary>
        public void MoveTransformation2(int index)
        {
            int oldIndex = GetSelectedTableControl().Table.SelectedTransformationIndex;
            ErrorLogger.LogTransformationMoved(GetSelectedTransformation(), oldIndex, index);
            PushUndoAction(new MoveTransformationAction(this, GetSelectedTransformation(), oldIndex, index));
            MoveTransformationIndex(GetSelectedTransformation(), index);
            MarkChanged();
            CommandManager.InvalidateRequerySuggested();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Moves the selected transformation into target at index and then selects the target
        /// table, so the moved step stays in view. The source index is kept for undo.
        /// </summary>
        public void MoveTransformationToTable(WorkspaceTableControl target, int index)
        {
            int oldIndex = GetSelectedTableControl().Table.SelectedTransformationIndex;
            ErrorLogger.LogTransformationMovedToTable(GetSelectedTransformation(), target.Table, index);
            PushUndoAction(new MoveTransformationToTableAction(this, GetSelectedTransformation(), oldIndex, target.Table, index));
            MoveTransformationBetweenTables(GetSelectedTransformation(), target.Table, index);
            SelectObjectControl(target);
            MarkChanged();
            CommandManager.InvalidateRequerySuggested();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// The undo entry is pushed after the copy exists, because CopyTransformationBetweenTables
        /// creates the object that undo has to remove.
        /// </summary>
        public void CopyTransformationToTable(WorkspaceTableControl target, int index)
        {
            ErrorLogger.LogTransformationCopiedToTable(GetSelectedTransformation(), target.Table, index);
            TransformationBase copy = CopyTransformationBetweenTables(GetSelectedTransformation(), target.Table, index);
            PushUndoAction(new CopyTransformationToTableAction(this, copy, index));
            SelectObjectControl(target);
            MarkChanged();
            CommandManager.InvalidateRequerySuggested();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// The last transformation cannot be duplicated, because nothing after it would move into
        /// the new table.
        /// </summary>
        public bool CanDuplicateTransformation()
        {
            return GetSelectedTableControl() != null && GetSelectedTableControl().SelectedTransformation != null && GetSelectedTableControl().SelectedTransformation != GetSelectedTableControl().Table.Transformations.Last();
        }

        /// <summary>
        /// Splits the selected table after the selected transformation. A new table, placed at the
        /// old table's right edge, reads from the old table through a derive, and ReplaceTable
        /// moves the later steps and the name over to it. Example: "Sales" with steps 0 to 4 and
        /// step 2 selected keeps steps 0 to 2 under a generated name, while the new table takes the
        /// name "Sales" and holds the derive followed by steps 3 and 4.
        /// </summary>
        public void DuplicateTransformation()
        {
            if (!CanDuplicateTransformation())
            {
                return;
            }
            WorkspaceTableControl tableControl = GetSelectedTableControl();
            int index = tableControl.Table.SelectedTransformationIndex;
            Table table = ChildrenBinder.CreateTable(GetSelectedTabWorkspace(), null, null, ResourceStrings.GetString(-891085410), true, new Point(tableControl.Table.Left + tableControl.Table.Width, tableControl.Table.Top));
            DeriveTableTransformation derive = new DeriveTableTransformation { SourceTable = tableControl.Table };
            ErrorLogger.LogTransformationDuplicated(tableControl.Table, table, index);
            PushUndoAction(new DuplicateTransformationAction(this, tableControl.Table, table, derive, index));
            ReplaceTable(tableControl.Table, table, derive, index, null);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Allowed only when exactly one table derives from the selected table, no chart uses it,
        /// and no transformation in another table references it, so that merging cannot leave any
        /// of those pointing at a removed table.
        /// </summary>
        public bool CanDeleteTable()
        {
            if (GetProject() == null || GetSelectedTableControl() == null)
            {
                return false;
            }
            List<Table> derivedTables = NameGenerator.GetDerivedTables(GetProject(), GetSelectedTableControl().Table);
            List<Chart> charts = NameGenerator.GetDependentCharts(GetProject(), GetSelectedTableControl().Table);
            if (derivedTables.Count != 1 || charts.Count > 0)
            {
                return false;
            }
            if (CollectionChecks.HasItems(NameGenerator.GetReferencingTables(GetProject(), GetSelectedTableControl().Table)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Folds the single derived table's steps (except its derive) into the selected table. The
        /// selected table then takes the derived table's name and the derived table is removed. The
        /// undo entry stores the derive and the original step count, so the merged steps can be
        /// separated again.
        /// </summary>
        public void DeleteTableAndMerge()
        {
            if (!CanDeleteTable())
            {
                return;
            }
            Table table = GetSelectedTableControl().Table;
            List<Table> derivedTables = NameGenerator.GetDerivedTables(GetProject(), table);
            ErrorLogger.LogTableMerged(table, derivedTables[0]);
            PushUndoAction(new DeleteTableAndMergeAction(this, table, derivedTables[0], (DeriveTableTransformation)derivedTables[0].SourceTransformation, table.Transformations.Count));
            MergeTableInto(table, derivedTables[0]);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        public bool CanCopyCell()
        {
            return GetSelectedTableControl() != null && GetSelectedTableControl().CanCopyCell;
        }

        /// <summary>
        /// Saving needs a loaded project with at least one transformation and a host that is not
        /// busy.
        /// </summary>
        public bool CanSaveModel()
        {
            return GetProject() != null && CollectionChecks.HasItems(GetProject().Transformations) && !GetWorkspaceHost().IsBusy();
        }

        public bool CanFitColumns()
        {
            return GetSelectedTableControl() != null && GetSelectedTableControl().CanFitColumns;
        }

        public bool CanUseTableOutput()
        {
            return GetSelectedTabWorkspace() != null && GetSelectedTabWorkspace().GetTab() != null;
        }

        public bool CanMoveTabLeft()
        {
            return TabList.SelectedIndex > 0;
        }

        public bool CanMoveTabRight()
        {
            return TabList.SelectedIndex < TabList.GetTabs().Count - 1;
        }

        /// <summary>
        /// Moves the selected tab one position left, pushes the undo entry, and reselects the same
        /// item so the selection follows the moved tab. CanMoveTabLeft should be true first, or the
        /// new index is -1.
        /// </summary>
        public void MoveTabLeft()
        {
            ReportModel item = TabList.GetSelectedTab();
            Tab tab = item.GetTab();
            ErrorLogger.LogTabMovedLeft(tab);
            int oldIndex = TabList.SelectedIndex;
            int newIndex = TabList.SelectedIndex - 1;
            MoveTabToPosition(tab, newIndex);
            PushUndoAction(new MoveTabPositionAction(this, tab, oldIndex, newIndex));
            MarkChanged();
            SelectTabItem(item);
        }

        public void MoveTabRight()
        {
            ReportModel item = TabList.GetSelectedTab();
            Tab tab = item.GetTab();
            ErrorLogger.LogTabMovedRight(tab);
            int oldIndex = TabList.SelectedIndex;
            int newIndex = TabList.SelectedIndex + 1;
            MoveTabToPosition(tab, newIndex);
            PushUndoAction(new MoveTabPositionAction(this, tab, oldIndex, newIndex));
            MarkChanged();
            SelectTabItem(item);
        }

        /// <summary>
        /// A tab can be removed only when another one remains, so the project always keeps at least
        /// one tab.
        /// </summary>
        public bool CanRemoveTab()
        {
            return TabList.GetSelectedTab() != null && TabList.GetTabs().Count > 1;
        }

        public bool CanUndo()
        {
            return GetViewModel() != null && GetViewModel().CanUndo();
        }

        public bool CanRedo()
        {
            return GetViewModel() != null && GetViewModel().CanRedo();
        }

        /// <summary>
        /// Requires a loaded project, because the view model is created only in LoadProject.
        /// </summary>
        public void PushUndoAction(UndoAction action)
        {
            GetViewModel().Push(action);
        }

        /// <summary>
        /// Besides setting the project's changed flag, asks WPF's CommandManager to re-query
        /// CanExecute, so command states such as undo refresh at once.
        /// </summary>
        public void MarkChanged()
        {
            GetProject().IsChanged = true;
            CommandManager.InvalidateRequerySuggested();
        }

        public void RefreshTableTransformations()
        {
            foreach (TabWorkspaceControl workspace in GetTabWorkspaces())
            {
                workspace.RefreshOnVisible();
            }
        }

        /// <summary>
        /// Adds the connector path to the selected tab's workspace only.
        /// </summary>
        public void ApplyTableStyle(ConnectorPath path)
        {
            GetSelectedTabWorkspace().AddConnectorPath(path);
        }

        /// <summary>
        /// Applies the flag to every workspace, not only the selected one.
        /// </summary>
        public void SetTableShowResults(bool value)
        {
            foreach (TabWorkspaceControl workspace in GetTabWorkspaces())
            {
                workspace.ClearTables(value);
            }
        }

        public void RefreshResultFlags()
        {
            foreach (TabWorkspaceControl workspace in GetTabWorkspaces())
            {
                foreach (WorkspaceTableControl tableControl in workspace.GetTables())
                {
                    tableControl.ShowResultTableFlag = GetProject().IsResultTable(tableControl.Table);
                }
            }
        }

        public void RefreshSelectedTransformation()
        {
            RefreshTransformationOutput(GetSelectedTransformation());
        }

        /// <summary>
        /// A null transformation is ignored. Dependents are invalidated only when the current
        /// output is valid; the transformation is then always rerun, even if InvalidateDependents
        /// has already started RunAll under AutoRun.
        /// </summary>
        public void RefreshTransformationOutput(TransformationBase transformation)
        {
            if (transformation == null)
            {
                return;
            }
            if (transformation.IsOutputValid)
            {
                InvalidateDependents(transformation);
            }
            ModelRunner.Run(transformation);
        }

        public void InvalidateSelectedTransformation()
        {
            InvalidateDependents(GetSelectedTransformation());
        }

        /// <summary>
        /// Besides invalidating downstream transformations, clears the row and column counts shown
        /// by the main window (by passing null), because they may describe output that is now
        /// stale.
        /// </summary>
        public void InvalidateDependents(TransformationBase transformation)
        {
            if (transformation == null)
            {
                return;
            }
            ModelServices.InvalidateDependentTransformations(GetProject(), transformation);
            RefreshObjects();
            RefreshTransformationButtons();
            AppContext.GetMainWindow().UpdateRowCount(null);
            AppContext.GetMainWindow().UpdateColumnCount(null);
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        public void RefreshTransformationButtons()
        {
            foreach (TabWorkspaceControl workspace in GetTabWorkspaces())
            {
                foreach (WorkspaceTableControl tableControl in workspace.GetTables())
                {
                    foreach (TransformationButton button in tableControl.TransformationButtons)
                    {
                        ChildrenBinder.UpdateButtonState(button);
                        ChildrenBinder.UpdateButtonTooltip(button);
                    }
                }
            }
        }

        /// <summary>
        /// For a chart transformation, refreshes the first chart view in each workspace that shows
        /// it, and the chart editor if it is editing that chart. For any other transformation,
        /// updates its button in the first table of each workspace that has one, and then refreshes
        /// whatever depends on it.
        /// </summary>
        public void OnTransformationChanged(TransformationBase transformation, bool reload)
        {
            if (transformation is ChartTransformation)
            {
                foreach (TabWorkspaceControl workspace in GetTabWorkspaces())
                {
                    foreach (ChartView chartView in workspace.GetCharts())
                    {
                        if (chartView.GetChart().Transformation == transformation)
                        {
                            chartView.Refresh();
                            break;
                        }
                    }
                }
                if (GetWorkspaceHost().IsChartEditorOpen() && GetWorkspaceHost().GetChartEditor().GetChart() == ((ChartTransformation)transformation).Chart)
                {
                    GetWorkspaceHost().RefreshEditor();
                }
            }
            else
            {
                foreach (TabWorkspaceControl workspace in GetTabWorkspaces())
                {
                    foreach (WorkspaceTableControl tableControl in workspace.GetTables())
                    {
                        TransformationButton button = tableControl.FindTransformationButton(transformation);
                        if (button != null)
                        {
                            ChildrenBinder.UpdateButtonState(button);
                            ChildrenBinder.UpdateButtonTooltip(button);
                            if (ActionIconResolver.HasDynamicIcon(transformation))
                            {
                                button.Image = ActionIconResolver.GetIcon(transformation);
                            }
                            // When the changed transformation is the one selected in its table,
                            // the grid is refreshed and AppContext receives the new active cell
                            // and selection. The break stops the scan of this workspace at the
                            // first table that has a button.
                            if (tableControl.SelectedTransformation == transformation)
                            {
                                tableControl.Refresh();
                                AppContext.UpdateActiveCell(tableControl.ActiveCell, tableControl.ActiveColumnFormat);
                                AppContext.UpdateSelection(tableControl.Table, tableControl.SelectedTransformation, tableControl.SelectedColumnName);
                                break;
                            }
                            // An unselected change refreshes the table only when the table's
                            // selected transformation has side effects and depends on the changed
                            // one. Such a refresh updates the active cell but not the selection.
                            if (!tableControl.SelectedTransformation.CausesSideEffects || !NameGenerator.DependsOn(transformation, tableControl.SelectedTransformation))
                            {
                                break;
                            }
                            tableControl.Refresh();
                            AppContext.UpdateActiveCell(tableControl.ActiveCell, tableControl.ActiveColumnFormat);
                            break;
                        }
                    }
                }
                if (GetWorkspaceHost().IsTransformationEditorOpen())
                {
                    if (GetWorkspaceHost().GetTransformationEditor().GetTransformation() == transformation)
                    {
                        GetWorkspaceHost().GetTransformationEditor().Refresh(reload);
                    }
                    // The editor is refreshed when it shows the changed transformation, and again
                    // when it shows a side-effecting transformation that depends on it, so both
                    // cases can trigger in one call.
                    if (GetWorkspaceHost().GetTransformationEditor().GetTransformation().CausesSideEffects && NameGenerator.DependsOn(transformation, GetWorkspaceHost().GetTransformationEditor().GetTransformation()))
                    {
                        GetWorkspaceHost().GetTransformationEditor().Refresh(reload);
                    }
                }
            }
            // In report-editing mode, only a change to its parent's LastTransformation updates the
            // parent's report item. transformation.Parent must be non-null here.
            if (IsEditingMode() && transformation == transformation.Parent.LastTransformation)
            {
                ReportItemControl reportItem = FindReportPageForObject(transformation.Parent);
                if (reportItem != null)
                {
                    reportItem.UpdateContent();
                }
            }
        }

        public void RefreshObjects()
        {
            foreach (TabWorkspaceControl workspace in GetTabWorkspaces())
            {
                foreach (WorkspaceObjectControl control in workspace.GetObjects())
                {
                    control.Refresh();
                }
            }
        }

        /// <summary>
        /// Report pages are relaid out only in editing mode.
        /// </summary>
        public void RefreshReports()
        {
            if (IsEditingMode())
            {
                foreach (ReportCanvasView reportPage in GetReportPages())
                {
                    reportPage.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// SingleOrDefault returns null when no item shows the tab and throws
        /// InvalidOperationException if two do, so each tab must have at most one item.
        /// </summary>
        public ReportModel FindTabItem(Tab tab)
        {
            return GetTabItems().SingleOrDefault(item => item.GetTab() == tab);
        }

        /// <summary>
        /// Returns the workspace that contains the object, not the object's control. Callers chain
        /// its own FindTableControl to reach the table control.
        /// </summary>
        public TabWorkspaceControl FindTableControl(ModelObject modelObject)
        {
            foreach (TabWorkspaceControl workspace in GetTabWorkspaces())
            {
                if (workspace.GetObjects().Any(control => control.ModelObject == modelObject))
                {
                    return workspace;
                }
            }
            return null;
        }

        public TabWorkspaceControl FindTabWorkspaceControl(Tab tab)
        {
            return GetTabWorkspaces().SingleOrDefault(workspace => workspace.GetTab() == tab);
        }

        public WorkspaceTableControl FindTableWorkspaceControl(Table table)
        {
            return FindObjectControl(table) as WorkspaceTableControl;
        }

        /// <summary>
        /// Searches workspaces in tab order and stops at the first one with a match. Within a
        /// workspace, SingleOrDefault throws if two controls show the same object.
        /// </summary>
        public WorkspaceObjectControl FindObjectControl(ModelObject modelObject)
        {
            WorkspaceObjectControl result = null;
            foreach (TabWorkspaceControl workspace in GetTabWorkspaces())
            {
                result = workspace.GetObjects().SingleOrDefault(control => control.ModelObject == modelObject);
                if (result != null)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Collects, across all workspaces, the chart views whose chart uses the table as its
        /// source. The result is empty when there are none.
        /// </summary>
        public List<ChartView> GetChartsForTable(Table table)
        {
            List<ChartView> result = new List<ChartView>();
            foreach (TabWorkspaceControl workspace in GetTabWorkspaces())
            {
                IEnumerable<ChartView> charts = workspace.GetCharts().Where(chartView => chartView.GetChart().SourceTable == table);
                if (charts.Any())
                {
                    result.AddRange(charts);
                }
            }
            return result;
        }

        public ReportCanvasView FindReportPage(Tab tab)
        {
            return GetReportPages().SingleOrDefault(reportPage => reportPage.GetTab() == tab);
        }

        /// <summary>
        /// Looks only on the report page of the object's own tab, and returns null when that page
        /// or the item is missing.
        /// </summary>
        public ReportItemControl FindReportPageForObject(ModelObject modelObject)
        {
            ReportCanvasView reportPage = FindReportPage(modelObject.Tab);
            if (reportPage != null)
            {
                return reportPage.FindModelItem(modelObject);
            }
            return null;
        }

        public ReportItemControl FindReportObjectPage(ReportObject reportObject)
        {
            ReportCanvasView reportPage = FindReportPage(reportObject.Tab);
            if (reportPage != null)
            {
                return reportPage.FindItem(reportObject);
            }
            return null;
        }

        public Cell GetActiveCell()
        {
            if (GetSelectedTableControl() != null)
            {
                return GetSelectedTableControl().ActiveCell;
            }
            return null;
        }

        /// <summary>
        /// Returns default(ColumnFormat) when no table is selected.
        /// </summary>
        public ColumnFormat GetActiveColumnFormat()
        {
            if (GetSelectedTableControl() != null)
            {
                return GetSelectedTableControl().ActiveColumnFormat;
            }
            return default(ColumnFormat);
        }

        public Table GetSelectedTable()
        {
            return GetSelectedModelObject() as Table;
        }

        public ModelObject GetSelectedModelObject()
        {
            if (GetSelectedObjectControl() == null)
            {
                return null;
            }
            return GetSelectedObjectControl().ModelObject;
        }

        public WorkspaceObjectControl GetSelectedObjectControl()
        {
            if (GetSelectedTabWorkspace() != null)
            {
                return GetSelectedTabWorkspace().GetSelectedObject();
            }
            return null;
        }

        /// <summary>
        /// The control's own workspace is brought to the front first, so the selection is applied
        /// in the workspace that actually holds the control. A null control clears the selection in
        /// the current workspace.
        /// </summary>
        public void SelectObjectControl(WorkspaceObjectControl control)
        {
            if (control != null)
            {
                SelectWorkspace(control.Workspace);
            }
            if (GetSelectedTabWorkspace() != null)
            {
                GetSelectedTabWorkspace().SelectObject(control);
            }
        }

        public WorkspaceTableControl GetSelectedTableControl()
        {
            return GetSelectedObjectControl() as WorkspaceTableControl;
        }

        public ChartView GetSelectedChartControl()
        {
            return GetSelectedObjectControl() as ChartView;
        }

        /// <summary>
        /// Every selection getter in this view goes through this method, so they all return null
        /// when the tab strip has no ReportModel selected.
        /// </summary>
        public TabWorkspaceControl GetSelectedTabWorkspace()
        {
            if (TabList.SelectedItem != null && TabList.SelectedItem is ReportModel)
            {
                return ((ReportModel)TabList.SelectedItem).GetWorkspace();
            }
            return null;
        }

        /// <summary>
        /// Selects the tab that owns the workspace. A workspace that no tab owns passes null on,
        /// which clears the tab selection.
        /// </summary>
        public void SelectWorkspace(TabWorkspaceControl workspace)
        {
            SelectTabItem(TabList.GetTabs().SingleOrDefault(item => item.GetWorkspace() == workspace));
        }

        public Tab GetSelectedTab()
        {
            if (GetSelectedTabItem() != null)
            {
                return GetSelectedTabItem().GetTab();
            }
            return null;
        }

        public void SelectTab(Tab tab)
        {
            SelectTabItem(FindTabItem(tab));
        }

        /// <summary>
        /// A direct cast: a null selection stays null, and a non-ReportModel selection would throw.
        /// </summary>
        public ReportModel GetSelectedTabItem()
        {
            return (ReportModel)TabList.SelectedItem;
        }

        /// <summary>
        /// Returns early when the item is already selected, so the selection is not set again.
        /// </summary>
        public void SelectTabItem(ReportModel item)
        {
            if (TabList.SelectedItem == item)
            {
                return;
            }
            TabList.SelectedItem = item;
        }

        /// <summary>
        /// ConfirmCloseEditor returns a nullable bool: only an explicit false stops the removal,
        /// while true and null both let it go ahead.
        /// </summary>
        public void TryRemoveTab()
        {
            if (!TabList.CanRemoveSelectedTab())
            {
                return;
            }
            bool? result = GetWorkspaceHost().ConfirmCloseEditor(false);
            if (result == false)
            {
                return;
            }
            TabList.RemoveSelectedTab();
        }

        public void TryRestoreTab()
        {
            if (!TabList.CanRestoreTab())
            {
                return;
            }
            bool? result = GetWorkspaceHost().ConfirmCloseEditor(false);
            if (result == false)
            {
                return;
            }
            TabList.RestoreTab();
        }

        public bool IsTransformationSelected()
        {
            return GetSelectedTableControl() != null && GetSelectedTableControl().IsTransformationSelected;
        }

        public void SetTransformationSelected(bool value)
        {
            if (GetSelectedTableControl() != null)
            {
                GetSelectedTableControl().IsTransformationSelected = value;
            }
        }

        public TransformationBase GetSelectedTransformation()
        {
            if (GetSelectedTableControl() != null)
            {
                return GetSelectedTableControl().SelectedTransformation;
            }
            return null;
        }

        /// <summary>
        /// A transformation without a table is ignored. Otherwise its table control is selected
        /// first, so that SelectedTransformation is set on the right control.
        /// </summary>
        public void SelectTransformation(TransformationBase transformation)
        {
            if (transformation.Table != null)
            {
                SelectObjectControl(FindObjectControl(transformation.Table));
                if (GetSelectedTableControl() != null)
                {
                    GetSelectedTableControl().SelectedTransformation = transformation;
                }
            }
        }

        public bool HasSelectedColumns()
        {
            return GetSelectedTableControl() != null && GetSelectedTableControl().HasSelectedColumns;
        }

        public List<Column> GetSelectedColumns()
        {
            if (GetSelectedTableControl() != null)
            {
                return GetSelectedTableControl().SelectedColumns;
            }
            return null;
        }

        public List<TabWorkspaceControl> GetTabWorkspaces()
        {
            return TabList.GetTabs().Select(item => item.GetWorkspace()).ToList();
        }

        public List<ReportCanvasView> GetReportPages()
        {
            return TabList.GetTabs().Select(item => item.GetReportPage()).ToList();
        }

        public List<ReportModel> GetTabItems()
        {
            return TabList.GetTabs().Cast<ReportModel>().ToList();
        }

        /// <summary>
        /// Scrolls to the selected transformation button if it is visible; otherwise brings the
        /// whole table control into view.
        /// </summary>
        private void BringSelectionIntoView()
        {
            if (GetSelectedTableControl() != null && GetSelectedTableControl().SelectedTransformationButton != null)
            {
                if (GetSelectedTableControl().SelectedTransformationButton.IsVisible)
                {
                    GetSelectedTableControl().SelectedTransformationButton.BringIntoView();
                    return;
                }
                GetSelectedTableControl().BringIntoView();
            }
        }

        /// <summary>
        /// Pending report edits are committed first. Reselecting the current transformation only
        /// scrolls, and a chart transformation whose chart is already selected needs nothing. Any
        /// other change asks the host to close the editor and stops on an explicit false. A chart
        /// transformation selects its chart; any other selects the transformation and its button.
        /// </summary>
        public bool SelectTransformationObject(TransformationBase transformation)
        {
            if (transformation == null)
            {
                return false;
            }
            if (IsEditingMode())
            {
                AppContext.GetMainWindow().CommitPendingEdits();
            }
            if (GetSelectedTransformation() == transformation && IsTransformationSelected())
            {
                BringSelectionIntoView();
                return true;
            }
            if (transformation is ChartTransformation && GetSelectedModelObject() == ((ChartTransformation)transformation).Chart)
            {
                return true;
            }
            bool? result = GetWorkspaceHost().ConfirmCloseEditor(true);
            if (result == false)
            {
                return false;
            }
            if (transformation is ChartTransformation)
            {
                SelectObjectControl(FindObjectControl(((ChartTransformation)transformation).Chart));
                GetSelectedObjectControl().BringIntoView();
            }
            else
            {
                SelectTransformation(transformation);
                SetTransformationSelected(true);
                BringSelectionIntoView();
            }
            return true;
        }

        /// <summary>
        /// Commits pending report edits, returns at once when the object is already selected, and
        /// otherwise selects it only after the open editor agrees to close.
        /// </summary>
        public bool SelectModelObject(ModelObject modelObject)
        {
            if (IsEditingMode())
            {
                AppContext.GetMainWindow().CommitPendingEdits();
            }
            if (GetSelectedModelObject() == modelObject)
            {
                return true;
            }
            bool? result = GetWorkspaceHost().ConfirmCloseEditor(true);
            if (result == false)
            {
                return false;
            }
            SelectObjectControl(FindObjectControl(modelObject));
            return true;
        }

        public void ScrollTabsToSelection()
        {
            TabList.ScrollSelectedIntoView();
        }

        /// <summary>
        /// Only cancels any title editing in progress on the selected workspace.
        /// </summary>
        public void ZoomWorkspace()
        {
            if (GetSelectedTabWorkspace() != null)
            {
                GetSelectedTabWorkspace().CancelAllTitleEditing();
            }
        }

        /// <summary>
        /// The selected object is serialized under an element named after its runtime type.
        /// PasteTableFromClipboard reads that root name back to create the same type.
        /// </summary>
        public void CopyTableToClipboard()
        {
            if (GetSelectedModelObject() == null)
            {
                return;
            }
            try
            {
                XDocument document = new XDocument();
                document.Add(GetSelectedModelObject().Save(GetSelectedModelObject().GetType().Name));
                string xml = document.ToString();
                ChildrenBinder.SetClipboardData(ResourceStrings.GetString(-891055938), xml);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, ResourceStrings.GetString(-891055997));
                MessageService.ShowError(ResourceStrings.GetString(-891083977) + ex.Message, null);
            }
        }

        public bool HasTableInClipboard()
        {
            return Clipboard.ContainsData(ResourceStrings.GetString(-891055938));
        }

        /// <summary>
        /// Rebuilds the copied table or chart from XML, gives it a name that is unique among the
        /// project's objects, places it at the given point on the selected tab, and then relinks
        /// its references by name.
        /// </summary>
        public void PasteTableFromClipboard(Point position)
        {
            if (!HasTableInClipboard())
            {
                return;
            }
            try
            {
                XDocument document = XDocument.Parse(Clipboard.GetData(ResourceStrings.GetString(-891055938)).ToString());
                ModelObject modelObject = ModelObject.Create(document.Root.Name.LocalName);
                if (modelObject != null)
                {
                    modelObject.Read(document.Root);
                    modelObject.Name = NameGenerator.GetUniqueName(modelObject.Name, GetProject().ModelObjects.Select(item => item.Name));
                    modelObject.Left = position.X;
                    modelObject.Top = position.Y;
                    modelObject.Tab = GetSelectedTabWorkspace().GetTab();
                    ErrorLogger.LogObjectPasted(modelObject, GetSelectedTabWorkspace().GetTab());
                    // Cross-object references are restored by name against the current project: a
                    // derive's source table, a chart's source table and category sort series, and
                    // a two-input transformation's second table. A name that is not found leaves
                    // the reference as Read produced it.
                    foreach (TransformationBase transformation in modelObject.Transformations)
                    {
                        if (transformation is DeriveTableTransformation)
                        {
                            DeriveTableTransformation derive = (DeriveTableTransformation)transformation;
                            Table source = GetProject().ModelObjects.FindTableByKey(derive.SourceTableName);
                            if (source != null)
                            {
                                derive.SourceTable = source;
                            }
                        }
                        else if (transformation is ChartTransformation)
                        {
                            ChartTransformation chartTransformation = (ChartTransformation)transformation;
                            Table source = GetProject().ModelObjects.FindTableByKey(chartTransformation.Chart.SourceTableName);
                            if (source != null)
                            {
                                chartTransformation.Chart.SourceTable = source;
                            }
                            foreach (Category category in chartTransformation.Chart.Categories)
                            {
                                category.ReadSortSeriesReference();
                            }
                        }
                        else if (transformation.InputCount == 2)
                        {
                            Table secondTable = GetProject().ModelObjects.FindTableByKey(transformation.SecondTableName);
                            if (secondTable != null)
                            {
                                transformation.SecondTable = secondTable;
                            }
                        }
                    }
                    // Anything that is not a Table is cast to Chart. Both kinds are added with
                    // restore false, and the undo entry is pushed once the object is in place.
                    if (modelObject is Table)
                    {
                        Table table = (Table)modelObject;
                        AddTableObject(table, false);
                        PushUndoAction(new PasteTableAction(this, table));
                    }
                    else
                    {
                        Chart chart = (Chart)modelObject;
                        AddChartObject(chart, false);
                        PushUndoAction(new PasteChartAction(this, chart));
                    }
                    MarkChanged();
                    if (GetProject().AutoRun)
                    {
                        ModelRunner.RunAll();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, null);
                MessageService.ShowError(ResourceStrings.GetString(-891052187) + ex.Message, null);
            }
        }

        public bool CanCopyTransformation()
        {
            // Derive and sandbox transformations cannot be copied; every other selected
            // transformation can.
            return GetSelectedTransformation() != null && !(GetSelectedTransformation() is DeriveTableTransformation) && !(GetSelectedTransformation() is SandboxTransformation);
        }

        public void CopyTransformationToClipboard()
        {
            if (!CanCopyTransformation())
            {
                return;
            }
            try
            {
                XDocument document = new XDocument();
                document.Add(GetSelectedTransformation().Save(GetSelectedTransformation().GetType().Name));
                string xml = document.ToString();
                ChildrenBinder.SetClipboardData(ResourceStrings.GetString(-891052222), xml);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, ResourceStrings.GetString(-891052255));
                MessageService.ShowError(ResourceStrings.GetString(-891083977) + ex.Message, null);
            }
        }

        /// <summary>
        /// Pasting a transformation also needs a selected table to receive it.
        /// </summary>
        public bool HasTransformationInClipboard()
        {
            return GetSelectedTable() != null && Clipboard.ContainsData(ResourceStrings.GetString(-891052222));
        }

        /// <summary>
        /// Index -1 appends at the end. Any other index is the position of a reference
        /// transformation, and the paste goes right after it: given 2, the copy lands at 3.
        /// </summary>
        public void PasteTransformation(int index)
        {
            if (!HasTransformationInClipboard())
            {
                return;
            }
            try
            {
                XElement root = XDocument.Parse(Clipboard.GetData(ResourceStrings.GetString(-891052222)).ToString()).Root;
                TransformationBase transformation = TransformationBase.Create(root.Name.ToString());
                transformation.Read(root);
                if (transformation != null)
                {
                    if (index == -1)
                    {
                        index = GetSelectedTable().Transformations.Count;
                    }
                    else
                    {
                        index++;
                    }
                    ErrorLogger.LogTransformationPasted(transformation, GetSelectedTable(), index);
                    // A second input table that is the target table itself, or that would make the
                    // tables depend on each other in a cycle, is dropped: its reference is set to
                    // null and its name to empty.
                    if (transformation.InputCount == 2)
                    {
                        Table secondTable = GetProject().ModelObjects.FindTableByKey(transformation.SecondTableName);
                        if (secondTable != null)
                        {
                            if (GetSelectedTable() == secondTable || MorphUtil.IsTableCyclicallyDependent(GetSelectedTable(), secondTable))
                            {
                                transformation.SecondTable = null;
                                transformation.SecondTableName = string.Empty;
                            }
                            else
                            {
                                transformation.SecondTable = secondTable;
                            }
                        }
                    }
                    AddTransformations(GetSelectedTable(), new List<TransformationBase> { transformation }, index, true, false);
                }
                PushUndoAction(new PasteTransformationAction(this, transformation, index));
                MarkChanged();
                if (GetProject().AutoRun)
                {
                    ModelRunner.RunAll();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, null);
                MessageService.ShowError(ResourceStrings.GetString(-891052277) + ex.Message, null);
            }
        }

        /// <summary>
        /// Images on the tab's report are stored as Base64 text in SerializedImage, so they survive
        /// the XML round trip that PasteTab reverses.
        /// </summary>
        public void CopyTabToClipboard()
        {
            if (GetSelectedTab() == null)
            {
                return;
            }
            try
            {
                foreach (ReportImage image in GetSelectedTab().ReportObjects.OfType<ReportImage>())
                {
                    if (image.Image != null)
                    {
                        image.SerializedImage = Convert.ToBase64String(WpfUtil.BitmapToByteArray(image.Image));
                    }
                }
                XDocument document = new XDocument();
                document.Add(GetSelectedTab().Save(ResourceStrings.GetString(-891066873)));
                string xml = document.ToString();
                ChildrenBinder.SetClipboardData(ResourceStrings.GetString(-891052064), xml);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, ResourceStrings.GetString(-891052084));
                MessageService.ShowError(ResourceStrings.GetString(-891083977) + ex.Message, null);
            }
        }

        public bool HasTabInClipboard()
        {
            return Clipboard.ContainsData(ResourceStrings.GetString(-891052064));
        }

        /// <summary>
        /// Rebuilds the copied tab with a unique tab name and gives every pasted object a name
        /// unique in the project. Because each new name is added to the list, pasted objects cannot
        /// collide with each other either.
        /// </summary>
        public void PasteTab(Tab position)
        {
            if (!HasTabInClipboard())
            {
                return;
            }
            try
            {
                XDocument document = XDocument.Parse(Clipboard.GetData(ResourceStrings.GetString(-891052064)).ToString());
                Tab tab = new Tab();
                tab.Read(document.Root);
                tab.Name = NameGenerator.GetUniqueName(tab.Name, GetProject().Tabs.Select(item => item.Name));
                Dictionary<string, ModelObject> pastedObjects = new Dictionary<string, ModelObject>();
                List<string> names = GetProject().ModelObjects.Select(item => item.Name).ToList();
                foreach (ModelObject modelObject in tab.ModelObjects)
                {
                    string uniqueName = NameGenerator.GetUniqueName(modelObject.Name, names);
                    // The map is keyed by the object's original name. Two pasted objects sharing
                    // an original name would make Dictionary.Add throw, and the catch below
                    // reports it.
                    pastedObjects.Add(modelObject.Name, modelObject);
                    modelObject.Name = uniqueName;
                    names.Add(uniqueName);
                }
                // References are resolved first against the pasted objects, by the names stored in
                // the XML, and then against the project. A chart or derive copied together with
                // its source table points at the new copy rather than at the original.
                foreach (ModelObject modelObject in tab.ModelObjects)
                {
                    foreach (TransformationBase transformation in modelObject.Transformations)
                    {
                        if (transformation is DeriveTableTransformation)
                        {
                            DeriveTableTransformation derive = (DeriveTableTransformation)transformation;
                            if (pastedObjects.ContainsKey(derive.SourceTableName))
                            {
                                derive.SourceTable = (Table)pastedObjects[derive.SourceTableName];
                            }
                            else
                            {
                                derive.SourceTable = GetProject().ModelObjects.FindTableByKey(derive.SourceTableName);
                            }
                        }
                        else if (transformation is ChartTransformation)
                        {
                            ChartTransformation chartTransformation = (ChartTransformation)transformation;
                            if (pastedObjects.ContainsKey(chartTransformation.Chart.SourceTableName))
                            {
                                chartTransformation.Chart.SourceTable = (Table)pastedObjects[chartTransformation.Chart.SourceTableName];
                            }
                            else
                            {
                                chartTransformation.Chart.SourceTable = GetProject().ModelObjects.FindTableByKey(chartTransformation.Chart.SourceTableName);
                            }
                            foreach (Category category in chartTransformation.Chart.Categories)
                            {
                                category.ReadSortSeriesReference();
                            }
                        }
                        else if (transformation.InputCount == 2)
                        {
                            if (pastedObjects.ContainsKey(transformation.SecondTableName))
                            {
                                transformation.SecondTable = (Table)pastedObjects[transformation.SecondTableName];
                            }
                            else
                            {
                                transformation.SecondTable = GetProject().ModelObjects.FindTableByKey(transformation.SecondTableName);
                            }
                        }
                    }
                }
                // Each report item is linked to its model object the same way, and the object is
                // given the back-reference to its report item.
                foreach (ReportModelObject reportObject in tab.ReportModelObjects)
                {
                    if (pastedObjects.ContainsKey(reportObject.ModelObjectName))
                    {
                        reportObject.ModelObject = pastedObjects[reportObject.ModelObjectName];
                    }
                    else
                    {
                        reportObject.ModelObject = GetProject().ModelObjects.FindByKey(reportObject.ModelObjectName);
                    }
                    reportObject.ModelObject.ReportObject = reportObject;
                }
                foreach (ReportImage image in tab.ReportObjects.OfType<ReportImage>())
                {
                    if (!string.IsNullOrEmpty(image.SerializedImage))
                    {
                        image.Image = WpfUtil.ByteArrayToBitmap(Convert.FromBase64String(image.SerializedImage));
                    }
                }
                // Inserts at the index of the given tab's item; IndexOf returns -1 when that tab
                // has no item. The pasted tab is then selected.
                InsertTab(tab, TabList.Items.IndexOf(FindTabItem(position)));
                PushUndoAction(new PasteTabAction(this, tab));
                SelectTab(tab);
                ErrorLogger.LogTabPasted(tab);
                MarkChanged();
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, null);
                MessageService.ShowError(ResourceStrings.GetString(-891052187) + ex.Message, null);
            }
        }

        public bool IsEditingMode()
        {
            return isEditingMode;
        }

        /// <summary>
        /// Setting the same value again does nothing. Otherwise the flag is applied to every tab
        /// item through ApplyEditingMode.
        /// </summary>
        public void SetEditingMode(bool value)
        {
            if (isEditingMode == value)
            {
                return;
            }
            isEditingMode = value;
            GetTabItems().ForEach(ApplyEditingMode);
        }

        /// <summary>
        /// A clone is taken before the dialog, so the project is marked changed only if the
        /// confirmed settings actually differ. Reports are relaid out whenever the dialog is
        /// confirmed. No undo entry is recorded.
        /// </summary>
        public void EditPageSetup()
        {
            PageSetup previous = GetProject().PageSetup.Clone();
            if (PageSetupHelper.ShowDialog(GetProject().PageSetup))
            {
                if (!previous.Equals(GetProject().PageSetup))
                {
                    MarkChanged();
                }
                RefreshReports();
            }
        }

        public void TogglePageBorders()
        {
            GetProject().ShowPageBorders = !GetProject().ShowPageBorders;
            MarkChanged();
            RefreshReports();
        }

        /// <summary>
        /// Works only when a report page is selected, which requires editing mode, and the object
        /// is not null. A given position overrides the object's own Left and Top.
        /// </summary>
        public void AddReportObject(ReportObject reportObject, Point? position, bool select)
        {
            if (GetSelectedReportPage() != null && reportObject != null)
            {
                ErrorLogger.LogReportObjectAdded(reportObject, GetSelectedTabItem().GetTab());
                PushUndoAction(new AddReportObjectAction(this, reportObject));
                if (position.HasValue)
                {
                    reportObject.Left = position.Value.X;
                    reportObject.Top = position.Value.Y;
                }
                AddReportObjectToTab(reportObject, GetSelectedTabItem().GetTab(), select);
                MarkChanged();
            }
        }

        public bool HasSelectedReportObject()
        {
            return GetSelectedReportObject() != null;
        }

        public void RemoveSelectedReportObject()
        {
            RemoveReportObject(GetSelectedReportObject());
        }

        /// <summary>
        /// For a report item that shows a model object, the object is flagged as removed from the
        /// report, so later restores of that object do not put the item back.
        /// </summary>
        public void RemoveReportObject(ReportObject reportObject)
        {
            if (reportObject != null)
            {
                ErrorLogger.LogReportObjectRemoved(reportObject);
                PushUndoAction(new RemoveReportObjectAction(this, reportObject));
                if (reportObject is ReportModelObject)
                {
                    ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved = true;
                }
                RemoveReportObjectFromTab(reportObject);
                MarkChanged();
            }
        }

        /// <summary>
        /// Returns null outside editing mode, so every report-object command here does nothing
        /// then.
        /// </summary>
        internal ReportCanvasView GetSelectedReportPage()
        {
            if (IsEditingMode() && TabList.SelectedItem != null && TabList.SelectedItem is ReportModel)
            {
                return ((ReportModel)TabList.SelectedItem).GetReportPage();
            }
            return null;
        }

        /// <summary>
        /// In editing mode, selects the tab whose report page is the one given.
        /// </summary>
        internal void SelectReportObject(ReportCanvasView reportPage)
        {
            if (IsEditingMode())
            {
                SelectTabItem(TabList.GetTabs().SingleOrDefault(item => item.GetReportPage() == reportPage));
            }
        }

        internal ReportObject GetSelectedReportObject()
        {
            if (GetSelectedReportPage() != null)
            {
                return GetSelectedReportPage().GetSelectedReportObject();
            }
            return null;
        }

        internal void SetSelectedReportObject(ReportObject reportObject)
        {
            if (GetSelectedReportPage() != null)
            {
                GetSelectedReportPage().SelectReportObject(reportObject);
            }
        }

        private void OnTabContextMenuOpened(object sender, RoutedEventArgs e)
        {
            // Enables the tab menu entries, found by their logical names, from the same checks the
            // commands use.
            ContextMenu menu = (ContextMenu)sender;
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.GetString(-891052093))).IsEnabled = CanMoveTabLeft();
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.GetString(-891052120))).IsEnabled = CanMoveTabRight();
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.GetString(-891052106))).IsEnabled = HasTabInClipboard();
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.GetString(-891052160))).IsEnabled = CanRemoveTab();
        }

        private void OnNewTabClick(object sender, RoutedEventArgs e)
        {
            TabList.AddNewTab();
        }

        private void OnMoveTabLeftClick(object sender, RoutedEventArgs e)
        {
            MoveTabLeft();
        }

        private void OnMoveTabRightClick(object sender, RoutedEventArgs e)
        {
            MoveTabRight();
        }

        private void OnCopyTabClick(object sender, RoutedEventArgs e)
        {
            CopyTabToClipboard();
        }

        private void OnPasteTabClick(object sender, RoutedEventArgs e)
        {
            // Pastes at the position of the currently selected tab.
            PasteTab(GetSelectedTab());
        }

        private void OnRemoveTabClick(object sender, RoutedEventArgs e)
        {
            // Closing goes through TabList, which raises the TabRemoving and TabRemoved events
            // handled above.
            TabList.CloseSelectedTab();
        }

        /// <summary>
        /// True when the selected workspace has at least one visible table.
        /// </summary>
        public bool CanCopyCellValue()
        {
            return GetSelectedTabWorkspace() != null && GetSelectedTabWorkspace().HasVisibleTables();
        }

        public bool CanFitColumnsValue()
        {
            return GetSelectedTabWorkspace() != null && GetSelectedTabWorkspace().HasMinimizedTables();
        }

        /// <summary>
        /// Minimizes every object on the selected tab and marks the project changed. No undo entry
        /// is made.
        /// </summary>
        public void FitColumns()
        {
            GetSelectedTabWorkspace().MinimizeAllObjects();
            MarkChanged();
        }

        public void AutoFitColumns()
        {
            GetSelectedTabWorkspace().RestoreAllObjects();
            MarkChanged();
        }

        /// <summary>
        /// Adds the table to its own tab, not necessarily the selected one, and selects it there.
        /// With restore set, everything downstream of its source is invalidated, and a report item
        /// it had (and that was not removed) goes back on the page; the method then returns before
        /// the editing-mode reload.
        /// </summary>
        public void AddTableObject(Table table, bool restore)
        {
            ReportModel item = FindTabItem(table.Tab);
            WorkspaceTableControl tableControl = item.GetWorkspace().AddTable(table, true);
            NameGenerator.AddTable(table.Tab, table);
            tableControl.UpdateLayout();
            RefreshTableTransformations();
            AppContext.RefreshNavigator();
            if (restore)
            {
                ModelServices.InvalidateDependentTransformations(GetProject(), table.SourceTransformation);
            }
            RefreshTransformationButtons();
            item.GetWorkspace().SelectTable(tableControl);
            if (restore && !table.IsReportObjectRemoved && table.ReportObject != null)
            {
                item.GetReportPage().AddReportObject(table.ReportObject, true);
                return;
            }
            if (IsEditingMode())
            {
                item.GetReportPage().Reload();
            }
        }

        /// <summary>
        /// Detaches the control, removes its report item unless that was already removed, and drops
        /// the table from the project. If objects remain on the tab, the last one is selected so
        /// the workspace is not left without a selection.
        /// </summary>
        public void DeleteTableObject(Table table)
        {
            ReportModel item = FindTabItem(table.Tab);
            WorkspaceObjectControl control = item.GetWorkspace().FindObjectControl(table);
            item.GetWorkspace().DetachObject(control);
            if (!table.IsReportObjectRemoved && table.ReportObject != null)
            {
                item.GetReportPage().RemoveReportObject(table.ReportObject);
            }
            NameGenerator.RemoveTable(GetProject(), table);
            RefreshTransformationButtons();
            RefreshObjects();
            RefreshTableTransformations();
            AppContext.RefreshNavigator();
            if (CollectionChecks.HasItems(item.GetWorkspace().GetObjects()))
            {
                item.GetWorkspace().SelectObject(item.GetWorkspace().GetObjects().Last());
            }
            AppContext.GetMainWindow().RefreshCommands();
        }

        /// <summary>
        /// Chart counterpart of AddTableObject, including the restore handling of the report item.
        /// The chart is refreshed after it is selected.
        /// </summary>
        public void AddChartObject(Chart chart, bool restore)
        {
            ReportModel item = FindTabItem(chart.Tab);
            ChartView chartView = item.GetWorkspace().AddChart(chart, true);
            NameGenerator.AddChart(chart.Tab, chart);
            chartView.UpdateLayout();
            RefreshTableTransformations();
            item.GetWorkspace().SelectObject(chartView);
            chartView.Refresh();
            if (restore && !chart.IsReportObjectRemoved && chart.ReportObject != null)
            {
                item.GetReportPage().AddReportObject(chart.ReportObject, true);
                return;
            }
            if (IsEditingMode())
            {
                item.GetReportPage().Reload();
            }
        }

        /// <summary>
        /// Chart counterpart of DeleteTableObject; the last remaining object on the tab is selected
        /// afterwards.
        /// </summary>
        public void DeleteChartObject(Chart chart)
        {
            ReportModel item = FindTabItem(chart.Tab);
            WorkspaceObjectControl control = item.GetWorkspace().FindObjectControl(chart);
            item.GetWorkspace().DetachObject(control);
            if (!chart.IsReportObjectRemoved && chart.ReportObject != null)
            {
                item.GetReportPage().RemoveReportObject(chart.ReportObject);
            }
            NameGenerator.RemoveChart(GetProject(), chart);
            RefreshTableTransformations();
            if (CollectionChecks.HasItems(item.GetWorkspace().GetObjects()))
            {
                item.GetWorkspace().SelectObject(item.GetWorkspace().GetObjects().Last());
            }
        }

        /// <summary>
        /// The same control is moved: it is detached from the source workspace and attached to the
        /// target one, not recreated. The report item is removed from the source page, and the
        /// target page picks it up only through the editing-mode reload.
        /// </summary>
        public void MoveObjectToTab(ModelObject modelObject, Tab tab)
        {
            ReportModel sourceItem = FindTabItem(modelObject.Tab);
            ReportModel targetItem = FindTabItem(tab);
            WorkspaceObjectControl control = FindObjectControl(modelObject);
            sourceItem.GetWorkspace().DetachObject(control);
            if (!modelObject.IsReportObjectRemoved && modelObject.ReportObject != null)
            {
                sourceItem.GetReportPage().RemoveReportObject(modelObject.ReportObject);
            }
            NameGenerator.MoveObjectToTab(modelObject, tab);
            targetItem.GetWorkspace().AttachObject(control);
            RefreshTableTransformations();
            SelectObjectControl(control);
            if (IsEditingMode())
            {
                targetItem.GetReportPage().Reload();
            }
        }

        /// <summary>
        /// The same index is used for the project and for TabList, and the new item takes the
        /// current editing mode.
        /// </summary>
        public void InsertTab(Tab tab, int index)
        {
            NameGenerator.InsertTab(GetProject(), tab, index);
            ReportModel item = new ReportModel(this, tab, IsEditingMode());
            item.SetContextMenu((ContextMenu)this.FindResource(ResourceStrings.GetString(-891055900)));
            TabList.InsertTab(item, index, true);
            AttachTab(item, tab);
            RefreshTableTransformations();
            AppContext.RefreshNavigator();
            if (IsEditingMode())
            {
                item.GetReportPage().UpdateLayout();
            }
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
        }

        /// <summary>
        /// Detaches the tab: unsubscribes every handler that AttachTab added, then removes the item
        /// from TabList and the tab from the project.
        /// </summary>
        public void AddTabToWorkspace(Tab tab)
        {
            ReportModel item = FindTabItem(tab);
            TabWorkspaceControl workspace = item.GetWorkspace();
            workspace.RemoveSelectionChangingHandler(new EditorEventHandler(OnWorkspaceSelectionChanging));
            workspace.RemoveSelectionChangedHandler(new EventHandler(OnWorkspaceSelectionChanged));
            workspace.RemoveRenamingHandler(new RenamingHandler(OnWorkspaceObjectRenaming));
            workspace.RemoveRenamedHandler(new EventHandler(OnWorkspaceObjectRenamed));
            workspace.RemoveFileDroppedHandler(new FileDroppedHandler(OnWorkspaceFileDropped));
            ReportCanvasView reportPage = item.GetReportPage();
            reportPage.RemoveSelectionChanged(new EditorEventHandler(OnReportSelectionChanging));
            reportPage.RemoveChanged(new EventHandler(OnReportChanged));
            reportPage.RemoveRendering(new RenderHandler(OnReportRendering));
            TabList.RemoveTab(item, true);
            NameGenerator.RemoveTab(GetProject(), tab);
            RefreshTableTransformations();
            AppContext.RefreshNavigator();
        }

        /// <summary>
        /// Reorders the project first and then TabList, with the same index.
        /// </summary>
        public void MoveTabToPosition(Tab tab, int index)
        {
            NameGenerator.MoveTab(GetProject(), tab, index);
            ReportModel item = FindTabItem(tab);
            TabList.MoveTab(item, index);
        }

        public void RenameTab(Tab tab, string name)
        {
            NameGenerator.RenameTab(GetProject(), tab, name);
            FindTabItem(tab).SetHeader(name);
            RefreshTableTransformations();
        }

        /// <summary>
        /// Renames in the project, then updates the control title, the report item text, the
        /// transformation buttons and the navigator, so every view shows the new name.
        /// </summary>
        public void RenameModelObject(ModelObject modelObject, string name)
        {
            NameGenerator.RenameObject(GetProject(), modelObject, name);
            FindObjectControl(modelObject).Title = name;
            ReportItemControl reportItem = FindReportPageForObject(modelObject);
            if (reportItem != null)
            {
                reportItem.UpdateContent();
            }
            RefreshTransformationButtons();
            RefreshTableTransformations();
            AppContext.RefreshNavigator();
        }

        /// <summary>
        /// Closes popups, clears the transformation selection on the selected table, and hides the
        /// editor.
        /// </summary>
        public void ClearSelection()
        {
            AppContext.GetMainWindow().ClosePopups(true);
            SetTransformationSelected(false);
            GetWorkspaceHost().HideEditor();
        }

        /// <summary>
        /// An index equal to the current count is turned into -1 before being passed on. Example:
        /// with four transformations, index 4 becomes -1, the same as appending.
        /// </summary>
        public void AddTransformations(Table table, List<TransformationBase> transformations, int index, bool? select, bool validate)
        {
            WorkspaceTableControl tableControl = FindTableWorkspaceControl(table);
            if (index == table.Transformations.Count)
            {
                index = -1;
            }
            NameGenerator.AddTransformations(table, transformations, index, true, validate);
            tableControl.AddTransformations(transformations, index, select);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetWorkspaceHost().IsEditorOpen())
            {
                GetWorkspaceHost().RefreshEditor();
            }
            RefreshTableTransformations();
            AppContext.RefreshNavigator();
        }

        /// <summary>
        /// All transformations must belong to the table of the first one, and the list must not be
        /// empty. Whether the table's last step is among them is checked before removal, because
        /// LastTransformation changes afterwards.
        /// </summary>
        public void RemoveTransformations(List<TransformationBase> transformations)
        {
            WorkspaceTableControl tableControl = FindTableWorkspaceControl(transformations[0].Table);
            bool removesLast = transformations.Any(transformation => transformation == transformation.Table.LastTransformation);
            NameGenerator.RemoveTransformations(GetProject(), transformations, true);
            tableControl.RemoveTransformations(transformations);
            RefreshTransformationButtons();
            // When the last step was removed and the table has a report item, totals are
            // recalculated for the new last transformation.
            if (removesLast && tableControl.Table.ReportObject != null)
            {
                Totals.Calculate(tableControl.Table.LastTransformation);
            }
            RefreshObjects();
            if (GetWorkspaceHost().IsEditorOpen())
            {
                GetWorkspaceHost().RefreshEditor();
            }
            RefreshTableTransformations();
            AppContext.RefreshNavigator();
        }

        /// <summary>
        /// Removes the transformation from its current table and makes it the only step of the
        /// given table, which is added to its tab with the transformation selected. The restore
        /// handling of the report item follows AddTableObject.
        /// </summary>
        public void ReplaceTransformation(TransformationBase transformation, Table table, bool restore)
        {
            RemoveTransformations(new List<TransformationBase> { transformation });
            NameGenerator.AddTable(table.Tab, table);
            NameGenerator.AddTransformation(table, transformation, -1, true);
            ReportModel item = FindTabItem(table.Tab);
            item.GetWorkspace().AddTable(table, true).IsTransformationSelected = true;
            if (restore && !table.IsReportObjectRemoved && table.ReportObject != null)
            {
                item.GetReportPage().AddReportObject(table.ReportObject, true);
                return;
            }
            if (IsEditingMode())
            {
                item.GetReportPage().Reload();
            }
        }

        /// <summary>
        /// Derive transformations can never be disabled; null counts as not disableable.
        /// </summary>
        public bool CanDisableTransformation(TransformationBase transformation)
        {
            return transformation != null && !(transformation is DeriveTableTransformation);
        }

        /// <summary>
        /// Applies the state without an undo entry or change flag, invalidates everything
        /// downstream, and clears the row and column counts shown by the main window.
        /// </summary>
        public void SetTransformationDisabledState(TransformationBase transformation, bool disabled)
        {
            if (!CanDisableTransformation(transformation))
            {
                return;
            }
            transformation.IsDisabled = disabled;
            ModelServices.InvalidateDependentTransformations(GetProject(), transformation);
            RefreshObjects();
            RefreshTransformationButtons();
            AppContext.GetMainWindow().UpdateRowCount(null);
            AppContext.GetMainWindow().UpdateColumnCount(null);
        }

        /// <summary>
        /// Does nothing when both lists are empty. With isUndo set, the undo entry, logging,
        /// MarkChanged, editor refresh and RunAll are all skipped. Enabled items are processed
        /// before disabled ones, so a transformation in both lists ends up disabled.
        /// </summary>
        public void SetTransformationsDisabled(List<TransformationBase> disabled, List<TransformationBase> enabled, bool isUndo)
        {
            if (!CollectionChecks.HasItems(enabled) && !CollectionChecks.HasItems(disabled))
            {
                return;
            }
            if (!isUndo)
            {
                PushUndoAction(new SetTransformationsDisabledAction(this, disabled, enabled));
            }
            foreach (TransformationBase transformation in enabled)
            {
                if (CanDisableTransformation(transformation))
                {
                    transformation.IsDisabled = false;
                    ModelServices.InvalidateDependentTransformations(GetProject(), transformation);
                    if (!isUndo)
                    {
                        ErrorLogger.LogTransformationEnabled(transformation);
                    }
                }
            }
            foreach (TransformationBase transformation in disabled)
            {
                if (CanDisableTransformation(transformation))
                {
                    transformation.IsDisabled = true;
                    ModelServices.InvalidateDependentTransformations(GetProject(), transformation);
                    if (!isUndo)
                    {
                        ErrorLogger.LogTransformationDisabled(transformation);
                    }
                }
            }
            RefreshObjects();
            RefreshTransformationButtons();
            AppContext.GetMainWindow().UpdateRowCount(null);
            AppContext.GetMainWindow().UpdateColumnCount(null);
            if (!isUndo)
            {
                MarkChanged();
                GetWorkspaceHost().RefreshEditor();
                if (AppContext.GetProject().AutoRun)
                {
                    ModelRunner.RunAll();
                }
            }
        }

        /// <summary>
        /// The table control is updated before NameGenerator moves the step in the model. Only the
        /// owning workspace is refreshed.
        /// </summary>
        public void MoveLeftTransformation2(TransformationBase transformation)
        {
            TabWorkspaceControl workspace = FindTableControl(transformation.Table);
            workspace.FindTableControl(transformation.Table).MoveLeftTransformation(transformation);
            NameGenerator.MoveTransformationLeft(GetProject(), transformation);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetWorkspaceHost().IsEditorOpen() || GetWorkspaceHost().IsTransformationEditorOpen())
            {
                GetWorkspaceHost().RefreshEditor();
            }
            workspace.RefreshOnVisible();
            AppContext.RefreshNavigator();
        }

        public void MoveRightTransformation2(TransformationBase transformation)
        {
            TabWorkspaceControl workspace = FindTableControl(transformation.Table);
            workspace.FindTableControl(transformation.Table).MoveRightTransformation(transformation);
            NameGenerator.MoveTransformationRight(GetProject(), transformation);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetWorkspaceHost().IsEditorOpen() || GetWorkspaceHost().IsTransformationEditorOpen())
            {
                GetWorkspaceHost().RefreshEditor();
            }
            workspace.RefreshOnVisible();
            AppContext.RefreshNavigator();
        }

        /// <summary>
        /// Unlike the left/right moves, the model reorder here goes through ModelServices. Commands
        /// are refreshed at the end because the move may change which moves are allowed.
        /// </summary>
        public void MoveTransformationIndex(TransformationBase transformation, int index)
        {
            TabWorkspaceControl workspace = FindTableControl(transformation.Table);
            workspace.FindTableControl(transformation.Table).MoveTransformation(transformation, index);
            ModelServices.MoveTransformation(GetProject(), transformation, index);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetWorkspaceHost().IsEditorOpen() || GetWorkspaceHost().IsTransformationEditorOpen())
            {
                GetWorkspaceHost().RefreshEditor();
            }
            workspace.RefreshOnVisible();
            AppContext.RefreshNavigator();
            AppContext.GetMainWindow().RefreshCommands();
        }

        /// <summary>
        /// The step is removed from the source control before the target index is normalized, so an
        /// index equal to the target's count means append. The target workspace is refreshed
        /// separately only when it differs from the source.
        /// </summary>
        public void MoveTransformationBetweenTables(TransformationBase transformation, Table table, int index)
        {
            TabWorkspaceControl sourceWorkspace = FindTableControl(transformation.Table);
            sourceWorkspace.FindTableControl(transformation.Table).RemoveTransformation(transformation);
            TabWorkspaceControl targetWorkspace = FindTableControl(table);
            WorkspaceTableControl targetControl = targetWorkspace.FindTableControl(table);
            if (index == table.Transformations.Count)
            {
                index = -1;
            }
            targetControl.AddTransformation(transformation, index, true);
            NameGenerator.MoveTransformationToTable(GetProject(), transformation, table, index);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetWorkspaceHost().IsEditorOpen() || GetWorkspaceHost().IsTransformationEditorOpen())
            {
                GetWorkspaceHost().RefreshEditor();
            }
            sourceWorkspace.RefreshOnVisible();
            if (targetWorkspace != sourceWorkspace)
            {
                targetWorkspace.RefreshOnVisible();
            }
            AppContext.RefreshNavigator();
            AppContext.GetMainWindow().RefreshCommands();
        }

        /// <summary>
        /// NameGenerator creates the copy in the model; it is then shown in the target control and
        /// returned so the caller can record it for undo.
        /// </summary>
        public TransformationBase CopyTransformationBetweenTables(TransformationBase transformation, Table table, int index)
        {
            TabWorkspaceControl targetWorkspace = FindTableControl(table);
            WorkspaceTableControl targetControl = targetWorkspace.FindTableControl(table);
            if (index == table.Transformations.Count)
            {
                index = -1;
            }
            TransformationBase copy = NameGenerator.CopyTransformationToTable(GetProject(), transformation, table, index);
            targetControl.AddTransformation(copy, index, true);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetWorkspaceHost().IsEditorOpen() || GetWorkspaceHost().IsTransformationEditorOpen())
            {
                GetWorkspaceHost().RefreshEditor();
            }
            targetWorkspace.RefreshOnVisible();
            AppContext.RefreshNavigator();
            AppContext.GetMainWindow().RefreshCommands();
            return copy;
        }

        /// <summary>
        /// Splits a table at index: newTable takes the old table's name and columns, and the old
        /// table is renamed to newName or to a generated name. newTable reads from the old table
        /// through derive, and every derived table other than newTable, dependent chart and
        /// referencing transformation is repointed to newTable.
        /// </summary>
        public void ReplaceTable(Table table, Table newTable, DeriveTableTransformation derive, int index, string newName)
        {
            newTable.Name = table.Name;
            WorkspaceTableControl tableControl = FindTableWorkspaceControl(table);
            if (string.IsNullOrEmpty(newName))
            {
                newName = NameGenerator.GetNewTableName(GetProject(), ResourceStrings.GetString(-891085410), true);
            }
            NameGenerator.RenameObject(GetProject(), table, newName);
            tableControl.Title = table.Name;
            WorkspaceTableControl newTableControl = FindTabWorkspaceControl(newTable.Tab).AddTable(newTable, true);
            NameGenerator.AddTable(newTable.Tab, newTable);
            NameGenerator.AddTransformation(newTable, derive, -1, true);
            newTableControl.AddTransformation(derive, -1, null);
            newTable.Columns = table.Columns.Clone();
            foreach (Table derivedTable in NameGenerator.GetDerivedTables(GetProject(), table))
            {
                if (derivedTable != newTable)
                {
                    ((DeriveTableTransformation)derivedTable.SourceTransformation).SourceTable = newTable;
                }
            }
            foreach (Chart chart in NameGenerator.GetDependentCharts(GetProject(), table))
            {
                chart.SourceTable = newTable;
            }
            foreach (TransformationBase transformation in NameGenerator.GetReferencingTransformations(table))
            {
                transformation.SecondTable = newTable;
            }
            // Steps after index leave the old table. Example: with five steps and index 2, steps 3
            // and 4 move. The derive is run synchronously before they are appended, so the new
            // table has derive output for them to read.
            List<TransformationBase> moved = new List<TransformationBase>();
            for (int i = index + 1; i <= table.Transformations.Count - 1; i++)
            {
                moved.Add(table.Transformations[i]);
            }
            if (!CollectionUtil.IsListNullOrEmpty(moved))
            {
                NameGenerator.RemoveTransformations(GetProject(), moved, false);
                tableControl.RemoveTransformations(moved);
            }
            ModelRunner.RunSynchronously(derive);
            foreach (TransformationBase transformation in moved)
            {
                NameGenerator.AddTransformation(newTable, transformation, -1, false);
                newTableControl.AddTransformation(transformation, -1, null);
            }
            if (table.IsMinimized)
            {
                newTableControl.IsMinimized = true;
            }
            // The report item is re-added only when the old table was not minimized and the item
            // was not removed. If the old table was the result table, newTable takes over that
            // role.
            if (!table.IsMinimized && !newTable.IsReportObjectRemoved && newTable.ReportObject != null)
            {
                FindReportPage(newTable.Tab).AddReportObject(newTable.ReportObject, true);
            }
            if (GetProject().IsResultTable(table))
            {
                GetProject().ResultTable = new FSharpOption<Table>(newTable);
                RefreshResultFlags();
            }
            RefreshTransformationButtons();
            RefreshObjects();
            RefreshTableTransformations();
            AppContext.RefreshNavigator();
        }

        /// <summary>
        /// The derived table is removed from the project first. Its steps after index 0 (its
        /// derive) are appended to table, and its columns are added to table's when the name is
        /// missing there. Its dependents and its result-table role move to table, its control and
        /// report item are removed, and table takes its name.
        /// </summary>
        public void MergeTableInto(Table table, Table derivedTable)
        {
            WorkspaceTableControl tableControl = FindTableWorkspaceControl(table);
            WorkspaceTableControl derivedControl = FindTableWorkspaceControl(derivedTable);
            NameGenerator.RemoveTable(GetProject(), derivedTable);
            for (int i = 1; i < derivedTable.Transformations.Count; i++)
            {
                TransformationBase transformation = derivedTable.Transformations[i];
                NameGenerator.AddTransformation(table, transformation, -1, false);
                tableControl.AddTransformation(transformation, -1, null);
            }
            derivedTable.Transformations.Clear();
            foreach (Column column in derivedTable.Columns)
            {
                if (!table.Columns.KeyExists(column.Name))
                {
                    table.Columns.Add(column);
                }
            }
            foreach (Table dependentTable in NameGenerator.GetDerivedTables(GetProject(), derivedTable))
            {
                ((DeriveTableTransformation)dependentTable.SourceTransformation).SourceTable = table;
            }
            foreach (Chart chart in NameGenerator.GetDependentCharts(GetProject(), derivedTable))
            {
                chart.SourceTable = table;
            }
            foreach (TransformationBase transformation in NameGenerator.GetReferencingTransformations(derivedTable))
            {
                transformation.SecondTable = table;
            }
            if (GetProject().IsResultTable(derivedTable))
            {
                GetProject().ResultTable = new FSharpOption<Table>(table);
            }
            derivedControl.Workspace.DetachObject(derivedControl);
            if (!derivedTable.IsReportObjectRemoved && derivedTable.ReportObject != null)
            {
                FindReportPage(derivedTable.Tab).RemoveReportObject(derivedTable.ReportObject);
            }
            NameGenerator.RenameObject(GetProject(), table, derivedTable.Name);
            tableControl.Title = table.Name;
            if (GetProject().IsResultTable(table))
            {
                RefreshResultFlags();
            }
            RefreshTransformationButtons();
            RefreshObjects();
            RefreshTableTransformations();
            AppContext.RefreshNavigator();
        }

        /// <summary>
        /// Adds the object to the tab's collection and page, and clears the removed flag on a
        /// model-backed item.
        /// </summary>
        public void AddReportObjectToTab(ReportObject reportObject, Tab tab, bool select)
        {
            tab.ReportObjects.Add(reportObject);
            FindReportPage(tab).AddReportObject(reportObject, select);
            if (reportObject is ReportModelObject)
            {
                ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved = false;
            }
        }

        /// <summary>
        /// Mirror of AddReportObjectToTab: removes the item from its tab and page, and sets the
        /// removed flag on a model-backed item.
        /// </summary>
        public void RemoveReportObjectFromTab(ReportObject reportObject)
        {
            reportObject.Tab.ReportObjects.Remove(reportObject);
            FindReportPage(reportObject.Tab).RemoveReportObject(reportObject);
            if (reportObject is ReportModelObject)
            {
                ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved = true;
            }
        }

        /// <summary>
        /// Runs after each model run. Nothing happens until an edit has recorded lastTableControl
        /// and lastTransformation, or when no offset was saved for that transformation.
        /// </summary>
        private void RestoreScrollOffset()
        {
            if (lastTableControl == null || lastTransformation == null)
            {
                return;
            }
            if (lastTableControl.TransformationScrollOffsets.ContainsKey(lastTransformation))
            {
                lastTableControl.SetScrollOffset(lastTableControl.TransformationScrollOffsets[lastTransformation]);
            }
        }

        /// <summary>
        /// Inserts the transformation right after the selected one and marks it edited.
        /// InsertTransformation already runs everything under AutoRun, so the new step is run on
        /// its own only when AutoRun is off.
        /// </summary>
        public void AddTransformationToSelection(TransformationBase transformation)
        {
            if (GetSelectedTable() == null)
            {
                return;
            }
            AddEditedTransformation(transformation, GetSelectedTable().SelectedTransformationIndex + 1, true);
            if (!GetProject().AutoRun)
            {
                ModelRunner.Run(transformation);
            }
        }

        /// <summary>
        /// The current selection is saved before the insert moves it, so RestoreScrollOffset can
        /// return to the same scroll position after the next run.
        /// </summary>
        private void AddEditedTransformation(TransformationBase transformation, int index, bool markEdited)
        {
            if (markEdited)
            {
                transformation.IsEdited = true;
            }
            lastTransformation = GetSelectedTransformation();
            lastTableControl = GetSelectedTableControl();
            AddTransformationAtSelection(transformation, index);
        }

        /// <summary>
        /// Records an ApplyCommand for undo and validates the transformation's properties against
        /// the project. After invalidating dependents, it reruns everything under AutoRun or only
        /// this transformation otherwise. With reselect, the transformation is selected again if it
        /// still is the selected one.
        /// </summary>
        public void ApplyTransformationChange(TransformationBase transformation, ChangeLog changes, bool reselect)
        {
            ErrorLogger.LogTransformationChanged(transformation, changes);
            PushUndoAction(new ApplyCommand(this, changes, null));
            transformation.ValidateProperties(GetProject());
            ModelServices.InvalidateDependentTransformations(GetProject(), transformation);
            MarkChanged();
            lastTransformation = GetSelectedTransformation();
            lastTableControl = GetSelectedTableControl();
            if (GetProject().AutoRun)
            {
                ModelRunner.RunAll();
            }
            else
            {
                ModelRunner.Run(transformation);
            }
            if (reselect && GetSelectedTransformation() == transformation)
            {
                SetTransformationSelected(true);
            }
        }

        /// <summary>
        /// Adds as many new columns as were given. Their names come from one default base name,
        /// made unique against the current output fields and the names already generated; with
        /// invalid output the names stay empty. The first entry reuses the column the
        /// transformation already has.
        /// </summary>
        public void AddColumns(List<string> columns)
        {
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return;
            }
            AddColumnsTransformation transformation = new AddColumnsTransformation();
            List<string> names = new List<string>();
            if (GetSelectedTransformation().IsOutputValid)
            {
                names = GetSelectedTransformation().FirstOutput.Dataset.FieldNames.ToList();
            }
            for (int i = 0; i < columns.Count; i++)
            {
                string name = string.Empty;
                if (GetSelectedTransformation().IsOutputValid)
                {
                    name = MorphUtil.SanitizeColumnName(ResourceStrings.GetString(-891087486), names);
                    names.Add(name);
                }
                if (i == 0)
                {
                    transformation.Columns[0].Name = name;
                }
                else
                {
                    transformation.Columns.Add(new NameExpressionPair(name, (string)null, TypifiedExpressionType.Expression));
                }
            }
            // The new columns go last when the last given column is also the last output field,
            // and otherwise right after it. Example: given [A, B] with fields [X, A, B] they go
            // last; with fields [A, B, C] they go after B.
            string lastColumn = columns[columns.Count - 1];
            if (GetSelectedTransformation().IsOutputValid && GetSelectedTransformation().FirstOutput.Dataset.Fields.Length != 0 && GetSelectedTransformation().FirstOutput.Dataset.Fields[GetSelectedTransformation().FirstOutput.Dataset.Fields.Length - 1].Name == lastColumn)
            {
                transformation.InsertPosition = new ColumnPositionRule { Position = ColumnPosition.Last };
            }
            else
            {
                transformation.InsertPosition = new ColumnPositionRule { Position = ColumnPosition.After, AfterColumnName = lastColumn };
            }
            AddTransformationToSelection(transformation);
        }

        /// <summary>
        /// Adds one new column per given column, with the expression being the bracketed source
        /// column name and the new name made unique from that column's name. The caller decides
        /// where they are placed.
        /// </summary>
        public void AddColumnsAtPosition(List<string> columns, ColumnPositionRule position)
        {
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return;
            }
            AddColumnsTransformation transformation = new AddColumnsTransformation();
            List<string> names = new List<string>();
            if (GetSelectedTransformation().IsOutputValid)
            {
                names = GetSelectedTransformation().FirstOutput.Dataset.FieldNames.ToList();
            }
            for (int i = 0; i < columns.Count; i++)
            {
                string name = string.Empty;
                if (GetSelectedTransformation().IsOutputValid)
                {
                    name = MorphUtil.SanitizeColumnName(columns[i], names);
                    names.Add(name);
                }
                string expression = StringUtil.InBrackets(columns[i]);
                if (i == 0)
                {
                    transformation.Columns[0].Name = name;
                    transformation.Columns[0].Expression = new TypifiedExpression(expression, TypifiedExpressionType.Expression);
                }
                else
                {
                    transformation.Columns.Add(new NameExpressionPair(name, expression, TypifiedExpressionType.Expression));
                }
            }
            transformation.InsertPosition = position;
            AddTransformationToSelection(transformation);
        }

        public void SelectColumns(List<string> columns)
        {
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return;
            }
            SelectColumnsTransformation transformation = new SelectColumnsTransformation();
            columns.ForEach(column => transformation.ColumnNames.Add(column));
            AddTransformationToSelection(transformation);
        }

        /// <summary>
        /// An empty expression is ignored. The filter is added after the selected step through
        /// AddTransformationAtSelection, so it is neither marked edited nor run on its own.
        /// </summary>
        public void FilterSelection(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return;
            }
            SelectionFilterTransformation transformation = new SelectionFilterTransformation(expression);
            AddTransformationAtSelection(transformation, GetSelectedTable().SelectedTransformationIndex + 1);
        }

        /// <summary>
        /// Wraps a single cell in a CellSet and goes through FilterByCellSet.
        /// </summary>
        public void FilterByCell(string columnName, Cell cell, bool removeSelected)
        {
            if (string.IsNullOrEmpty(columnName) || cell == null)
            {
                return;
            }
            FilterByCellSet(columnName, new CellSet(new Cell[] { cell }), removeSelected);
        }

        public void FilterByCellSet(string columnName, CellSet values, bool removeSelected)
        {
            if (string.IsNullOrEmpty(columnName) || values == null)
            {
                return;
            }
            SelectionFilterTransformation transformation = new SelectionFilterTransformation { ColumnName = columnName, Values = values, RemoveSelectedValues = removeSelected };
            AddTransformationToSelection(transformation);
        }

        public void FilterBySearch(string columnName, string searchText, bool removeMatching)
        {
            if (string.IsNullOrEmpty(columnName) || string.IsNullOrEmpty(searchText))
            {
                return;
            }
            SearchFilterTransformation transformation = new SearchFilterTransformation { ColumnName = columnName, SearchString = new TypifiedText(searchText, TypifiedTextType.Text), RemoveMatching = removeMatching };
            AddTransformationToSelection(transformation);
        }

        /// <summary>
        /// Unlike the other filters, this one adds the expression without checking it for empty.
        /// </summary>
        public void FilterByExpression(string expression)
        {
            ExpressionFilterTransformation transformation = new ExpressionFilterTransformation(expression);
            AddTransformationToSelection(transformation);
        }

        /// <summary>
        /// Creates one replacement per column. A non-empty format is applied with {0} filled by the
        /// column reference that ContractsUtil builds from the name; without one, the expressions
        /// stay null. The transformation is added marked edited.
        /// </summary>
        public void ReplaceColumns(List<string> columns, string format)
        {
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return;
            }
            NameExpressionPairCollection pairs = new NameExpressionPairCollection();
            columns.ForEach(column => pairs.Add(new NameExpressionPair(column, (string)null, TypifiedExpressionType.Expression)));
            if (!string.IsNullOrEmpty(format))
            {
                foreach (NameExpressionPair pair in pairs)
                {
                    pair.Expression.Value = string.Format(format, ContractsUtil.ColumnName(pair.Name));
                }
            }
            ReplaceColumnsTransformation transformation = new ReplaceColumnsTransformation(pairs);
            AddEditedTransformation(transformation, GetSelectedTable().SelectedTransformationIndex + 1, true);
        }

        /// <summary>
        /// Prepares a rule that overwrites the existing column, and adds it without marking it
        /// edited.
        /// </summary>
        public void ReplaceColumn(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                return;
            }
            RuleTransformation transformation = new RuleTransformation();
            transformation.AddReplaceColumn.ColumnName = columnName;
            transformation.AddReplaceColumn.IsNewColumn = false;
            AddEditedTransformation(transformation, GetSelectedTable().SelectedTransformationIndex + 1, false);
        }

        /// <summary>
        /// If the selected step is already a rename and none of its Name2 values is among the given
        /// columns, the columns are appended to it as a recorded change. Otherwise a new rename
        /// step with empty target names is added.
        /// </summary>
        public void RenameColumns(List<string> columns)
        {
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return;
            }
            RenameColumnsTransformation rename = null;
            if (GetSelectedTransformation() is RenameColumnsTransformation)
            {
                rename = (RenameColumnsTransformation)GetSelectedTransformation();
                if (!rename.Names.Select(pair => pair.Name2).Intersect(columns).Any())
                {
                    NamePairCollection oldNames = rename.Names.Clone();
                    columns.ForEach(column => rename.Names.Add(new NamePair(column, (string)null)));
                    ChangeLog changes = new ChangeLog();
                    changes.SetTransformation(rename);
                    changes.AddChange(ResourceStrings.GetString(-891050649), oldNames, rename.Names);
                    ApplyTransformationChange(rename, changes, true);
                    return;
                }
            }
            NamePairCollection names = new NamePairCollection();
            columns.ForEach(column => names.Add(new NamePair(column, (string)null)));
            rename = new RenameColumnsTransformation(names);
            AddEditedTransformation(rename, GetSelectedTable().SelectedTransformationIndex + 1, false);
        }

        /// <summary>
        /// A selected reorder step is extended in place. The rules are cloned twice so that the old
        /// set stays intact for the ChangeLog.
        /// </summary>
        public void ReorderColumns(List<string> columns, string anchorColumn, ColumnPosition position)
        {
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return;
            }
            ReorderColumnsTransformation reorder = null;
            if (GetSelectedTransformation() is ReorderColumnsTransformation)
            {
                reorder = (ReorderColumnsTransformation)GetSelectedTransformation();
                ColumnPositionRuleCollection oldRules = reorder.PositionRules.Clone();
                ColumnPositionRuleCollection newRules = reorder.PositionRules.Clone();
                AddPositionRules(newRules, columns, anchorColumn, position);
                reorder.PositionRules = newRules;
                ChangeLog changes = new ChangeLog();
                changes.SetTransformation(reorder);
                changes.AddChange(ResourceStrings.GetString(-891050610), oldRules, reorder.PositionRules);
                ApplyTransformationChange(reorder, changes, true);
                return;
            }
            ColumnPositionRuleCollection rules = new ColumnPositionRuleCollection();
            AddPositionRules(rules, columns, anchorColumn, position);
            reorder = new ReorderColumnsTransformation(rules);
            AddEditedTransformation(reorder, GetSelectedTable().SelectedTransformationIndex + 1, true);
        }

        /// <summary>
        /// Chains the columns after one another. Example: columns [C, D, E] with anchor A and
        /// position Before give (Before, C, A), (After, D, C), (After, E, D).
        /// </summary>
        private void AddPositionRules(ColumnPositionRuleCollection rules, List<string> columns, string anchorColumn, ColumnPosition position)
        {
            for (int i = 0; i <= columns.Count - 1; i++)
            {
                ColumnPosition rulePosition = i == 0 ? position : ColumnPosition.After;
                string ruleAnchor = i == 0 ? anchorColumn : columns[i - 1];
                rules.Add(new ColumnPositionRule(rulePosition, columns[i], ruleAnchor));
            }
        }

        public void SortColumns(List<string> columns, SortOrder sortOrder)
        {
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return;
            }
            SortColumnCollection sortColumns = new SortColumnCollection();
            columns.ForEach(column => sortColumns.Add(new SortColumn(column, sortOrder)));
            SortTransformation transformation = new SortTransformation(sortColumns);
            AddTransformationToSelection(transformation);
        }

        /// <summary>
        /// filterType is compared with fixed resource strings. One value chooses KeepDuplicates or
        /// Deduplicate, three values choose a FilterByType on errors, text or numbers, and any
        /// other value builds one condition per column from a format string. An unknown value
        /// throws only when it reaches the per-column branch.
        /// </summary>
        private void FilterDuplicates(List<string> columns, string filterType, bool keep)
        {
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return;
            }
            TransformationBase filter;
            List<string> conditions = new List<string>();
            StringCollection columnNames = new StringCollection(columns);
            if (filterType == ResourceStrings.GetString(-891052141))
            {
                if (keep)
                {
                    filter = new KeepDuplicatesTransformation(columnNames);
                }
                else
                {
                    filter = new DeduplicateTransformation(columnNames);
                }
            }
            else if (filterType == ResourceStrings.GetString(-891052420))
            {
                filter = new FilterByTypeTransformation { ColumnNames = columnNames, FilterAllColumns = false, FilterError = true, RemoveSelectedValues = !keep };
            }
            else if (filterType == ResourceStrings.GetString(-891052431))
            {
                filter = new FilterByTypeTransformation { ColumnNames = columnNames, FilterAllColumns = false, FilterText = true, RemoveSelectedValues = !keep };
            }
            else if (filterType == ResourceStrings.GetString(-891052480))
            {
                filter = new FilterByTypeTransformation { ColumnNames = columnNames, FilterAllColumns = false, FilterNumber = true, RemoveSelectedValues = !keep };
            }
            else
            {
                foreach (string column in columns)
                {
                    string format;
                    if (filterType == ResourceStrings.GetString(-891052463))
                    {
                        format = ResourceStrings.GetString(-891052677);
                    }
                    else if (filterType == ResourceStrings.GetString(-891052484))
                    {
                        format = ResourceStrings.GetString(-891052767);
                    }
                    else if (filterType == ResourceStrings.GetString(-891052533))
                    {
                        format = ResourceStrings.GetString(-891052568);
                    }
                    else if (filterType == ResourceStrings.GetString(-891052305))
                    {
                        format = ResourceStrings.GetString(-891052625);
                    }
                    else if (filterType == ResourceStrings.GetString(-891052290))
                    {
                        format = ResourceStrings.GetString(-891052643);
                    }
                    else if (filterType == ResourceStrings.GetString(-891052339))
                    {
                        format = ResourceStrings.GetString(-891052941);
                    }
                    else if (filterType == ResourceStrings.GetString(-891052349))
                    {
                        format = ResourceStrings.GetString(-891053001);
                    }
                    else if (filterType == ResourceStrings.GetString(-891052371))
                    {
                        format = ResourceStrings.GetString(-891052812);
                    }
                    else if (filterType == ResourceStrings.GetString(-891052363))
                    {
                        format = ResourceStrings.GetString(-891052923);
                    }
                    else if (filterType == ResourceStrings.GetString(-891052396))
                    {
                        format = ResourceStrings.GetString(-891053254);
                    }
                    else
                    {
                        throw new Exception(ResourceStrings.GetString(-891053144));
                    }
                    conditions.Add(string.Format(format, column));
                }
                // keep joins the conditions with a line break and one connector. Otherwise they
                // are joined with another connector and wrapped in a fixed prefix and suffix.
                if (keep)
                {
                    filter = new ExpressionFilterTransformation(string.Join(Environment.NewLine + ResourceStrings.GetString(-891053178), conditions));
                }
                else
                {
                    filter = new ExpressionFilterTransformation(ResourceStrings.GetString(-891053160) + string.Join(Environment.NewLine + ResourceStrings.GetString(-891053460), conditions) + ResourceStrings.GetString(-891053465));
                }
            }
            AddTransformationToSelection(filter);
        }

        public void KeepDuplicates(List<string> columns, string filterType)
        {
            FilterDuplicates(columns, filterType, true);
        }

        public void RemoveDuplicates(List<string> columns, string filterType)
        {
            FilterDuplicates(columns, filterType, false);
        }

        public void RemoveColumns(List<string> columns)
        {
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return;
            }
            // If the selected step already removes columns, the new names are appended to it as a
            // recorded change instead of adding another step.
            if (GetSelectedTransformation() is RemoveColumnsTransformation)
            {
                RemoveColumnsTransformation existing = (RemoveColumnsTransformation)GetSelectedTransformation();
                StringCollection oldColumns = existing.ColumnNames.Clone();
                columns.ForEach(column => existing.ColumnNames.Add(column));
                ChangeLog changes = new ChangeLog();
                changes.SetTransformation(existing);
                changes.AddChange(ResourceStrings.GetString(-891065766), oldColumns, existing.ColumnNames);
                ApplyTransformationChange(existing, changes, true);
                return;
            }
            RemoveColumnsTransformation transformation = new RemoveColumnsTransformation();
            columns.ForEach(column => transformation.ColumnNames.Add(column));
            AddTransformationToSelection(transformation);
        }

        /// <summary>
        /// A single column is aggregated, and for Count or CountDistinct it is also grouped by
        /// itself. With several columns, those detected as text become groups and the rest are
        /// aggregated; a column missing from the output is skipped. Example: [Region(text), Sales,
        /// Qty] with Sum groups by Region and sums Sales and Qty.
        /// </summary>
        public void AggregateColumns(List<string> columns, Aggregation aggregation)
        {
            if (CollectionUtil.IsListNullOrEmpty(columns))
            {
                return;
            }
            AggregateColumnCollection aggregates = new AggregateColumnCollection();
            StringCollection groupColumns = new StringCollection();
            if (columns.Count == 1)
            {
                aggregates.Add(new AggregateColumn(columns[0], aggregation));
                if (HelperUtil.IsOneOf(aggregation, new object[] { Aggregation.Count, Aggregation.CountDistinct }))
                {
                    groupColumns.Add(columns[0]);
                }
            }
            else
            {
                foreach (string column in columns)
                {
                    FSharpOption<Field> field = GetSelectedTransformation().FirstOutput.Dataset.FindField(column);
                    if (field != null && field != FSharpOption<Field>.None)
                    {
                        if (TypeDetector.SuggestColumnType(field.Value) == ColumnType.Text)
                        {
                            groupColumns.Add(column);
                        }
                        else
                        {
                            aggregates.Add(new AggregateColumn(column, aggregation));
                        }
                    }
                }
            }
            AggregateTransformation transformation = new AggregateTransformation(aggregates, groupColumns);
            AddEditedTransformation(transformation, GetSelectedTable().SelectedTransformationIndex + 1, true);
        }

        /// <summary>
        /// Does nothing unless the selected step has valid output to inspect.
        /// </summary>
        public void ConvertDataTypes(List<string> columns, DataTypeConversion conversion, ColumnFormat numberFormat)
        {
            if (!GetSelectedTransformation().IsOutputValid)
            {
                return;
            }
            switch (conversion)
            {
                case DataTypeConversion.ToDate:
                    {
                        // When a date format is detected, the conversion is added with that format
                        // and run. Otherwise a warning is shown and the conversion is appended at
                        // the end of the table (index -1), marked edited and without a format.
                        Tuple<bool, string> detected = Morph.Engine.ConvertDataTypes.detectFormats(GetSelectedTransformation().FirstOutput.Dataset, columns, conversion);
                        if (detected.Item1)
                        {
                            AddTransformationToSelection(new ConvertDataTypesTransformation(columns, conversion) { Format = detected.Item2 });
                            return;
                        }
                        MessageService.ShowWarning(ResourceStrings.GetString(-891053441), null);
                        AddEditedTransformation(new ConvertDataTypesTransformation(columns, conversion), -1, true);
                        return;
                    }
                case DataTypeConversion.ToNumber:
                    {
                        // The decimal separator follows the current culture: Comma when its
                        // separator equals the resource string, and Dot otherwise.
                        DecimalSeparator separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ResourceStrings.GetString(-891068424) ? DecimalSeparator.Comma : DecimalSeparator.Dot;
                        AddEditedTransformation(new ConvertDataTypesTransformation(columns, conversion) { DecimalSeparator = separator }, -1, true);
                        return;
                    }
                case DataTypeConversion.ToText:
                    AddTransformationToSelection(new ConvertDataTypesTransformation(columns, conversion) { NumberFormat = numberFormat });
                    return;
            }
        }

        /// <summary>
        /// Row count and direction go to the trim step unchecked.
        /// </summary>
        public void TrimTable(int rowCount, bool processBottomRows, bool removeRows)
        {
            TrimTableTransformation transformation = new TrimTableTransformation { RowCount = new TypifiedNumber(rowCount), ProcessBottomRows = processBottomRows, RemoveRows = removeRows };
            AddTransformationToSelection(transformation);
        }

        public void TrimByCondition(Column column, Cell cell, bool deleteRowsBelow)
        {
            if (column == null || cell == null)
            {
                return;
            }
            // The condition is the bracketed column name, a fixed operator string, and the cell
            // value formatted for that column.
            TrimByConditionTransformation transformation = new TrimByConditionTransformation { Condition = StringUtil.InBrackets(column.Name) + ResourceStrings.GetString(-891077755) + ChildrenBinder.FormatCellExpression(cell, column), DeleteRowsBelow = deleteRowsBelow };
            AddTransformationToSelection(transformation);
        }

        /// <summary>
        /// A supplied dataset becomes the import's first output, and the step is then not marked
        /// edited. Without one it is marked edited. The table is placed at a free spot on the
        /// selected tab and is not run at once.
        /// </summary>
        public void ImportSql(Query query, string name, Dataset dataset)
        {
            AppContext.GetMainWindow().ClosePopups(true);
            ImportSqlTransformation transformation = new ImportSqlTransformation(query);
            if (dataset != null)
            {
                transformation.FirstOutput.Dataset = dataset;
            }
            transformation.IsEdited = dataset == null;
            AddTransformationTable(transformation, ChildrenBinder.GetFreePosition(GetSelectedTabWorkspace(), null), name, true, false, false);
        }

        /// <summary>
        /// Cleans up the one cell's value in the column; removeSelected chooses between removing
        /// the selected value and the others.
        /// </summary>
        public void CleanUpValues(string columnName, Cell cell, bool removeSelected)
        {
            if (string.IsNullOrEmpty(columnName) || cell == null)
            {
                return;
            }
            CleanUpTransformation transformation = new CleanUpTransformation();
            transformation.ColumnName = columnName;
            transformation.Values = new CellSet(new Cell[] { cell });
            transformation.RemoveParticularValues = true;
            transformation.RemoveSelectedParticularValues = removeSelected;
            AddTransformationToSelection(transformation);
        }

        public void FilterByType(string columnName, bool filterText, bool filterNumber, bool filterBoolean, bool filterError, bool filterEmpty)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                return;
            }
            FilterByTypeTransformation transformation = new FilterByTypeTransformation { ColumnNames = new StringCollection(columnName), FilterAllColumns = false, FilterText = filterText, FilterNumber = filterNumber, FilterBoolean = filterBoolean, FilterError = filterError, FilterEmpty = filterEmpty };
            AddTransformationToSelection(transformation);
        }

        /// <summary>
        /// The event is copied to a local first, so a handler unsubscribing on another thread
        /// cannot leave a null delegate between the check and the call. The other Raise methods
        /// follow the same pattern.
        /// </summary>
        private void RaiseSelectionChanging(CancelableEventArgs e)
        {
            EditorEventHandler handler = SelectionChanging;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void RaiseSelectionChanged()
        {
            EventHandler handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseTabAdding(CancelableEventArgs e)
        {
            EditorEventHandler handler = TabAdding;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void RaiseTabRemoving(CancelableEventArgs e)
        {
            EditorEventHandler handler = TabRemoving;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void RaiseFileDropped(FileDropEventArgs e)
        {
            FileDroppedHandler handler = FileDropped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void RaiseRendering(RenderEventArgs e)
        {
            RenderHandler handler = Rendering;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Used by SetEditingMode to push the current flag to each tab item.
        /// </summary>
        private void ApplyEditingMode(ReportModel item)
        {
            item.SetEditingMode(isEditingMode);
        }

    }
}
