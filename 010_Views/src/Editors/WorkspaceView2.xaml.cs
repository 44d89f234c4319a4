/*
 * Hosts the project's tab strip and turns user edits into changes on the project model, its
 * on-screen controls and the undo history; each tab pairs a table-and-chart workspace with a
 * report designer. Most editing methods follow one path: log the edit, push an undo command to the
 * presenter, change the model through MorphUtil or ModelServices and mirror that in the workspace
 * controls, call MarkChanged, then call AutoRunService.RunAll when the project has AutoRun set.
 * SetPropertiesPane has to be called before SetProject, because loading tabs already ends editing
 * in that pane. SetProject must come before any edit, because PushAction uses the presenter
 * without a null check. Workspaces and report designers report back through handlers wired in
 * AttachTab, and this view forwards those reports to its own public events. The two scroll fields
 * are written before a transformation is inserted or changed, and the auto-run completion callback
 * reads them back.
 */
namespace Editors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Linq;
    using Microsoft.FSharp.Core;
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Charting;
    using Morph.CSContracts.Queries;
    using Morph.CSContracts.Reporting;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.Text;
    using Morph.Engine;
    using Morph.FSContracts;

    public sealed partial class WorkspaceView2 : UserControl
    {
        /// <summary>
        /// Holds the undo/redo history of the current project; it stays null until SetProject runs
        /// and is replaced with a fresh instance for each project loaded.
        /// </summary>
        private ProjectPresenter presenter;
        /// <summary>
        /// Supplied from outside through SetPropertiesPane; most methods here dereference it
        /// without a null check, so it must be set before a project is loaded.
        /// </summary>
        private DesignHostControl propertiesPane;
        private Project currentProject;
        /// <summary>
        /// Read by IsReportMode and changed only through SetReportMode, which pushes the new value
        /// to every tab container.
        /// </summary>
        private bool isReportMode;
        /// <summary>
        /// The transformation that was selected when a transformation was last inserted or changed;
        /// RestoreScrollOffset uses it as the key into the table control's stored scroll offsets.
        /// </summary>
        private TransformationBase scrollTransformation;
        /// <summary>
        /// The table control that was active at the same moment scrollTransformation was captured;
        /// both fields stay set after use, so later auto-run completions reapply the same offset.
        /// </summary>
        private WorkspaceTableControl scrollTableControl;

        /// <summary>
        /// Raised when a tab, workspace object or report object is about to change selection;
        /// listeners receive the same args object that the child control raised.
        /// </summary>
        public event SelectionChangingHandler ItemCommandRaised;
        public event EventHandler ContentChanged;
        /// <summary>
        /// Raised with the args of a tab that is about to be added, before OnTabAdded creates its
        /// model tab.
        /// </summary>
        public event SelectionChangingHandler ItemActionRaised;
        /// <summary>
        /// Raised before a tab is removed; a listener that sets Cancel on the args stops the undo
        /// command in OnTabRemoving from being pushed.
        /// </summary>
        public event SelectionChangingHandler ItemRemoving;
        /// <summary>
        /// Carries drop events from any workspace, such as files dropped onto a table area.
        /// </summary>
        public event ItemDroppedHandler PanelEventRaised;
        public event ItemEventHandler ObjectEventRaised;

        /// <summary>
        /// Builds the XAML content and registers RestoreScrollOffset as the callback that
        /// AutoRunService invokes when a run completes, so the edited table returns to its earlier
        /// scroll position after recalculation.
        /// </summary>
        public WorkspaceView2()
        {
            InitializeComponent();
            AutoRunService.SetCompletedCallback(new Action(RestoreScrollOffset));
        }

        #region Project

        internal ProjectPresenter GetPresenter()
        {
            return presenter;
        }

        /// <summary>
        /// Private setter; SetProject is its only caller here.
        /// </summary>
        private void SetPresenter(ProjectPresenter value)
        {
            presenter = value;
        }

        internal DesignHostControl GetPropertiesPane()
        {
            return propertiesPane;
        }

        /// <summary>
        /// Must be called before SetProject, since LoadTabs already calls EndEditing on this pane.
        /// </summary>
        internal void SetPropertiesPane(DesignHostControl value)
        {
            propertiesPane = value;
        }

        public Project GetProject()
        {
            return currentProject;
        }

        /// <summary>
        /// Loads a project into the view: the project is stored first because LoadTabs reads it
        /// through GetProject, then a new presenter starts an empty undo history for this project,
        /// then the shared filter dialog instance is closed.
        /// </summary>
        public void SetProject(Project project)
        {
            currentProject = project;
            LoadTabs();
            SetPresenter(new ProjectPresenter(currentProject));
            FilterDialog.CloseInstance();
        }

        /// <summary>
        /// Rebuilds the whole tab strip from the model: clears the old tabs, creates a container
        /// per model tab, wires it, restores the saved tab selection, resets the editors and
        /// selection, refreshes all controls and finally clears IsChanged, so loading a project
        /// does not count as an edit.
        /// </summary>
        private void LoadTabs()
        {
            tabStrip.ClearTabs();
            foreach (Tab tab in GetProject().Tabs)
            {
                // Containers made here start with report mode off, whatever the current mode;
                // InsertTab instead passes IsReportMode().
                TabContainer tabItem = new TabContainer(this, tab, false);
                tabItem.SetContextMenu((ContextMenu)FindResource("TabContextMenu"));
                // -1 is the value this file passes wherever an item goes at the end of a list.
                tabStrip.InsertTab(tabItem, -1, true);
                AttachTab(tabItem, tab);
            }
            // The saved selection is looked up by tab name; a project without a saved selection
            // opens on the first tab.
            if (GetProject().SelectedTab != null)
            {
                tabStrip.SelectTab(GetProject().SelectedTab.Name);
            }
            else
            {
                tabStrip.SelectedIndex = 0;
            }
            // Selecting null clears any object selection left in the newly active workspace, so no
            // stale object is shown in the properties pane.
            SelectObjectControl(null);
            TransformationListEditor.Reset(0);
            NothingSelectedEditor.Reset(0);
            GetPropertiesPane().EndEditing();
            RefreshObjects();
            RefreshAllTables();
            UpdateResultFlags();
            // Cleared after all the refreshes above, so nothing they touch leaves the freshly
            // loaded project marked as changed.
            GetProject().IsChanged = false;
        }

        /// <summary>
        /// Makes the given table the project's result table, or clears the result if it already is,
        /// and records an undo command carrying both the new and the previous result. Example:
        /// result A, toggle B gives result B and command (B, A); toggle A while A is the result
        /// gives no result and command (null, A).
        /// </summary>
        public void ToggleResultTable(Table table)
        {
            // ResultTable is an F# option; None is mapped to null here so the undo command can
            // hold a plain reference.
            Table oldResult = GetProject().ResultTable == FSharpOption<Table>.None ? null : GetProject().ResultTable.Value;
            if (GetProject().IsResultTable(table))
            {
                ClearResultTable();
                PushAction(new SetResultTableCommand(this, null, oldResult));
                return;
            }
            SetResultTable(table);
            PushAction(new SetResultTableCommand(this, table, oldResult));
        }

        /// <summary>
        /// Sets the result without recording undo; ToggleResultTable pushes its own command.
        /// UpdateResultFlags then moves the on-screen result marker to this table.
        /// </summary>
        public void SetResultTable(Table table)
        {
            GetProject().ResultTable = new FSharpOption<Table>(table);
            MarkChanged();
            UpdateResultFlags();
        }

        /// <summary>
        /// Counterpart of SetResultTable; also records no undo step.
        /// </summary>
        public void ClearResultTable()
        {
            GetProject().ResultTable = FSharpOption<Table>.None;
            MarkChanged();
            UpdateResultFlags();
        }

        /// <summary>
        /// The presenter is null until a project is loaded, so both undo and redo report false in
        /// that state.
        /// </summary>
        public bool CanUndoAction()
        {
            return GetPresenter() != null && GetPresenter().CanUndo();
        }

        public bool CanRedoAction()
        {
            return GetPresenter() != null && GetPresenter().CanRedo();
        }

        /// <summary>
        /// Assumes a project has been loaded; with no presenter this dereferences null.
        /// </summary>
        internal void PushAction(IChangeCommand command)
        {
            GetPresenter().Push(command);
        }

        /// <summary>
        /// Flags the project as modified and asks WPF to re-query every command's CanExecute, so
        /// toolbar and menu states such as undo and save update immediately.
        /// </summary>
        public void MarkChanged()
        {
            GetProject().IsChanged = true;
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region Tab strip handlers

        /// <summary>
        /// The tab strip asks for a name for a new tab; the name is generated from the project's
        /// existing tabs and returned through e.Value.
        /// </summary>
        private void OnNewTabNameRequested(object sender, FormatChangedEventArgs e)
        {
            e.Value = MorphUtil.GetNewTabName(GetProject());
        }

        /// <summary>
        /// Forwarded unchanged, so listeners of ItemActionRaised see the tab strip's own args.
        /// </summary>
        private void OnTabAdding(object sender, SelectionChangingArgs e)
        {
            OnItemActionRaised(e);
        }

        /// <summary>
        /// Runs after the tab strip has created a new container: a model tab named after the
        /// container is appended to the project, the container is bound to it, given the context
        /// menu and the current report mode, its workspace is wired, and an undo step is recorded.
        /// </summary>
        private void OnTabAdded(object sender, ItemEventArgs e)
        {
            TabContainer tabItem = (TabContainer)e.GetItem();
            tabItem.SetContextMenu((ContextMenu)FindResource("TabContextMenu"));
            Tab tab = new Tab(tabItem.GetTabName());
            MorphUtil.AddTab(GetProject(), tab, -1);
            tabItem.SetTab(tab);
            tabItem.SetOwner(this);
            tabItem.SetReportMode(IsReportMode());
            ErrorLogger.Log(tab);
            AttachTab(tabItem, tab);
            PushAction(new AddTabCommand(this, tab));
            MarkChanged();
        }

        /// <summary>
        /// ItemRemoving listeners are asked first; only when none cancels is the undo command
        /// recorded. The tab's index is read now, while the container is still in the strip, so
        /// undo can put it back at the same place.
        /// </summary>
        private void OnTabRemoving(object sender, SelectionChangingArgs e)
        {
            OnItemRemoving(e);
            if (!e.Cancel)
            {
                TabContainer tabItem = (TabContainer)e.GetItem();
                PushAction(new RemoveTabCommand(this, tabItem.GetTab(), tabStrip.Items.IndexOf(tabItem)));
            }
        }

        /// <summary>
        /// Runs after the container has left the strip: the model tab is removed from the project,
        /// remaining workspaces are refreshed, and auto-run recalculates anything that depended on
        /// objects in the removed tab.
        /// </summary>
        private void OnTabRemoved(object sender, ItemEventArgs e)
        {
            TabContainer tabItem = (TabContainer)e.GetItem();
            tabItem.SetContextMenu(null);
            Tab tab = tabItem.GetTab();
            ErrorLogger.LogUpdate(tab);
            MorphUtil.RemoveTab(GetProject(), tab);
            RefreshAllTables();
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Renames the model tab and its title through RenameTab. If that throws, the rename is
        /// logged, cancelled so the strip keeps the old name, and reported; the undo step is pushed
        /// only after a successful rename.
        /// </summary>
        private void OnTabRenaming(object sender, RenamingEventArgs e)
        {
            try
            {
                Tab tab = ((TabContainer)e.GetItem()).GetTab();
                RenameTab(tab, e.GetNewName());
                ErrorLogger.Log(e.GetOldName(), e.GetNewName());
                PushAction(new RenameTabCommand(this, tab, e.GetOldName(), e.GetNewName()));
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, (string)null);
                e.Cancel = true;
                MessageBoxUtil.ErrorMessageBox(ex.Message, null);
            }
        }

        private void OnTabChanged(object sender, ItemEventArgs e)
        {
            MarkChanged();
        }

        /// <summary>
        /// The strip has already moved the container; the item carries (container, old index, new
        /// index), and only the model order is updated here to match.
        /// </summary>
        private void OnTabMoved(object sender, ItemEventArgs e)
        {
            Tuple<TabContainer, int, int> move = (Tuple<TabContainer, int, int>)e.GetItem();
            Tab tab = move.Item1.GetTab();
            int oldIndex = move.Item2;
            int newIndex = move.Item3;
            ErrorLogger.Log(tab, oldIndex, newIndex);
            MorphUtil.MoveTab(GetProject(), tab, newIndex);
            PushAction(new MoveTabCommand(this, tab, oldIndex, newIndex));
            MarkChanged();
        }

        /// <summary>
        /// Forwarded unchanged to ItemCommandRaised listeners.
        /// </summary>
        private void OnTabSelectionChanging(object sender, SelectionChangingArgs e)
        {
            OnItemCommandRaised(e);
        }

        /// <summary>
        /// Syncs the model with the strip's selection; non-container items, including null during a
        /// clear, are ignored.
        /// </summary>
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabStrip.SelectedItem == null || !(tabStrip.SelectedItem is TabContainer))
            {
                return;
            }
            TabContainer tabItem = (TabContainer)tabStrip.SelectedItem;
            // The project's selected tab is found by the container's tab name, so the saved
            // selection survives reloads.
            GetProject().SelectedTab = GetProject().Tabs.FindByKey(tabItem.GetTabName());
            GetActiveWorkspace().SelectControl(null);
            // Charts of a workspace are refreshed only the first time its tab is activated; the
            // activated flag stops later switches from redrawing them again.
            if (!GetActiveWorkspace().GetIsActivated())
            {
                GetActiveWorkspace().GetCharts().ForEach(RefreshChartControl);
                GetActiveWorkspace().SetIsActivated(true);
            }
            OnContentChanged();
        }

        #endregion

        #region Workspace handlers

        /// <summary>
        /// Workspace selection changes reach listeners through the same ItemCommandRaised event as
        /// tab and report selection changes.
        /// </summary>
        private void OnWorkspaceSelectionChanging(object sender, SelectionChangingArgs e)
        {
            OnItemCommandRaised(e);
        }

        private void OnWorkspaceChanged(object sender, EventArgs e)
        {
            OnContentChanged();
        }

        /// <summary>
        /// Renames the object behind the sending control through RenameObject. On failure the
        /// rename is logged, cancelled and reported; on success an undo step holding old and new
        /// names is pushed and auto-run recalculates, since other objects may refer to this one by
        /// name.
        /// </summary>
        private void OnObjectRenaming(object sender, RenamingEventArgs e)
        {
            try
            {
                WorkspaceObjectControl control = (WorkspaceObjectControl)sender;
                // Captured before RenameObject, which changes the model object's Name.
                string oldName = control.ModelObject.Name;
                RenameObject(control.ModelObject, e.GetNewName());
                ErrorLogger.LogUpdate(oldName, e.GetNewName());
                PushAction(new RenameObjectCommand(this, control.ModelObject, oldName, e.GetNewName()));
                if (GetProject().AutoRun)
                {
                    AutoRunService.RunAll();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, (string)null);
                e.Cancel = true;
                MessageBoxUtil.ErrorMessageBox(ex.Message, null);
            }
        }

        /// <summary>
        /// A table details view open in the properties pane may show the old name, so it is
        /// reloaded.
        /// </summary>
        private void OnObjectRenamed(object sender, EventArgs e)
        {
            MarkChanged();
            if (GetPropertiesPane().IsTableDetailsShown())
            {
                GetPropertiesPane().GetTableDetails().Reload();
            }
        }

        private void OnItemDropped(object sender, FileDroppedArgs e)
        {
            OnPanelEventRaised(e);
        }

        private void OnReportSelectionChanging(object sender, SelectionChangingArgs e)
        {
            OnItemCommandRaised(e);
        }

        private void OnReportChanged(object sender, EventArgs e)
        {
            OnContentChanged();
        }

        /// <summary>
        /// Report item events mark the project changed before being forwarded to ObjectEventRaised
        /// listeners.
        /// </summary>
        private void OnReportItemEvent(object sender, ItemEventArgs e)
        {
            MarkChanged();
            OnObjectEventRaised(e);
        }

        /// <summary>
        /// Wires one tab's workspace and report designer to this view's handlers and fills the
        /// workspace with controls for the tab's existing tables and charts. The false argument
        /// adds them without selecting them. RemoveTab detaches exactly these handlers.
        /// </summary>
        private void AttachTab(TabContainer tabItem, Tab tab)
        {
            WorkspaceView workspace = tabItem.GetWorkspace();
            workspace.AddSelectionChangingHandler(new SelectionChangingHandler(OnWorkspaceSelectionChanging));
            workspace.AddChangedHandler(new EventHandler(OnWorkspaceChanged));
            workspace.AddRenamingHandler(new RenamingHandler(OnObjectRenaming));
            workspace.AddRenamedHandler(new EventHandler(OnObjectRenamed));
            workspace.AddItemDroppedHandler(new ItemDroppedHandler(OnItemDropped));
            foreach (Table table in tab.Tables)
            {
                workspace.AddTable(table, false);
            }
            foreach (Chart chart in tab.Charts)
            {
                workspace.AddChart(chart, false);
            }
            PdfTabExporter reportDesigner = tabItem.GetReportDesigner();
            reportDesigner.AddSelectionChangingHandler(new SelectionChangingHandler(OnReportSelectionChanging));
            reportDesigner.AddChangedHandler(new EventHandler(OnReportChanged));
            reportDesigner.AddItemHandler(new ItemEventHandler(OnReportItemEvent));
        }

        #endregion

        #region Charts

        /// <summary>
        /// Report mode hides the workspace, so no workspace object counts as active there.
        /// </summary>
        public bool HasActiveWorkspaceObject()
        {
            return !IsReportMode() && GetActiveObjectControl() != null;
        }

        /// <summary>
        /// Dispatches on the active control's type: a table control goes to DuplicateTable and a
        /// chart control to ShowChartProperties; any other control, or none, does nothing.
        /// </summary>
        public void EditActiveObject()
        {
            if (GetActiveObjectControl() is WorkspaceTableControl)
            {
                DuplicateTable();
                return;
            }
            if (GetActiveObjectControl() is WorkspaceChartControl)
            {
                ShowChartProperties();
            }
        }

        /// <summary>
        /// Creates a chart fed by the active table, or by the project's only table when no table is
        /// active and exactly one exists; otherwise the chart has no source table. The chart is
        /// placed to the right of its source. Example: source Left 100, Width 300, Top 50 gives the
        /// point (400, 50).
        /// </summary>
        public void AddChart()
        {
            Table table = GetActiveTable();
            if (table == null && GetProject().Tables.Count == 1)
            {
                table = GetProject().Tables[0];
            }
            Point? nearPoint = null;
            if (table != null)
            {
                nearPoint = new Point(table.Left + table.Width, table.Top);
            }
            Chart chart = ConversionHelper.CreateChart(GetActiveWorkspace(), null, null, ResourceStrings.Get(-272419199), nearPoint);
            chart.SourceTable = table;
            ErrorLogger.Log(chart, table);
            // The chart joins the active tab's model before its control is added and selected
            // (true).
            MorphUtil.AddChart(GetActiveTab(), chart);
            GetActiveWorkspace().AddChart(chart, true);
            RefreshAllTables();
            PushAction(new AddChartCommand(this, chart));
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Records a RemoveChartCommand for the active chart and then removes that chart from its
        /// workspace, report designer and the project; it needs an active chart control.
        /// </summary>
        public void ShowChartProperties()
        {
            ErrorLogger.Log(GetActiveChartControl().GetChart());
            PushAction(new RemoveChartCommand(this, GetActiveChartControl().GetChart()));
            RemoveChartFromWorkspace(GetActiveChartControl().GetChart());
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Builds a new series with defaults taken from the active chart and its style and appends
        /// it to that chart through InsertSeries (index -1); the returned series is the one now in
        /// the chart.
        /// </summary>
        public Series CreateChartSeries()
        {
            Series series = new Series();
            SeriesDefaults.ApplyFrom(series, GetActiveChartControl().GetChart());
            SeriesDefaults.ApplyColor(series, GetActiveChartControl().GetChart());
            SeriesDefaults.ApplyFrom(series, GetActiveChartControl().GetStyle());
            InsertSeries(GetActiveChartControl(), new List<Series> { series }, -1, null);
            return series;
        }

        /// <summary>
        /// Inserts the given series into a chart at index (-1 appends), optionally switching the
        /// chart's source table, and selects the first inserted series. seriesList must hold at
        /// least one item, since seriesList[0] is read for the selection.
        /// </summary>
        public void InsertSeries(WorkspaceChartControl chartControl, List<Series> seriesList, int index, Table sourceTable)
        {
            // Pushed before any change, so the command is built while the chart still has its old
            // series and source table.
            PushAction(new InsertSeriesCommand(this, chartControl.GetChart(), seriesList, sourceTable, index));
            // A null sourceTable keeps the chart's current source.
            if (sourceTable != null)
            {
                chartControl.GetChart().SourceTable = sourceTable;
            }
            // Each series gets chart defaults, then a chart color, then the control's style, in
            // that order, so later steps can override earlier ones.
            foreach (Series series in seriesList)
            {
                SeriesDefaults.ApplyFrom(series, chartControl.GetChart());
                SeriesDefaults.ApplyColor(series, chartControl.GetChart());
                SeriesDefaults.ApplyFrom(series, chartControl.GetStyle());
            }
            chartControl.GetChart().Series.InsertMultiple(seriesList, index);
            ErrorLogger.LogUpdate(chartControl.GetChart());
            // Marking the chart transformation edited and invalidating the chart forces it to be
            // recalculated and redrawn with the new series.
            chartControl.GetChart().Transformation.IsEdited = true;
            chartControl.GetChart().Invalidate();
            chartControl.Refresh();
            // Ends any properties editing so the pane does not keep showing state from before the
            // insert.
            GetPropertiesPane().EndEditing();
            chartControl.SetSelectedItem(seriesList[0]);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Moves the series selected in the active chart's series selector to newIndex; it does
        /// nothing unless a chart is active and its selection is a Series.
        /// </summary>
        public void MoveSeries(int newIndex)
        {
            if (GetActiveChartControl() == null || !(GetActiveChartControl().SeriesSelector.GetSelectedItem() is Series))
            {
                return;
            }
            Series series = (Series)GetActiveChartControl().SeriesSelector.GetSelectedItem();
            // The old index is read before ChangeIndex so the undo command can move the series
            // back.
            int oldIndex = GetActiveChartControl().GetChart().Series.IndexOf(series);
            ErrorLogger.Log(series, oldIndex, newIndex);
            PushAction(new MoveSeriesCommand(this, series, oldIndex, newIndex));
            GetActiveChartControl().GetChart().Series.ChangeIndex(series, newIndex);
            GetActiveChartControl().GetChart().Invalidate();
            GetActiveChartControl().Refresh();
            MarkChanged();
            CommandManager.InvalidateRequerySuggested();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Removes a series from the active chart; its index is captured first so undo can reinsert
        /// it at the same position. Selection is cleared and properties editing ended, since both
        /// may refer to the removed series.
        /// </summary>
        public void RemoveSeries(Series series)
        {
            int index = GetActiveChartControl().GetChart().Series.IndexOf(series);
            PushAction(new RemoveSeriesCommand(this, GetActiveChartControl().GetChart(), series, index));
            ErrorLogger.LogBackward(GetActiveChartControl().GetChart());
            DetachSeries(GetActiveChartControl().GetChart(), series);
            GetActiveChartControl().SetSelectedItem(null);
            GetActiveChartControl().Refresh();
            MarkChanged();
            GetPropertiesPane().EndEditing();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Removes a series from a chart and clears every category sort that pointed at it,
        /// resetting its sort type to the enum default, so no category keeps sorting by a series
        /// the chart no longer has.
        /// </summary>
        public void DetachSeries(Chart chart, Series series)
        {
            chart.Series.Remove(series);
            // Categories may be null or empty, in which case only the removal and invalidation
            // happen.
            if (!CollectionUtil.IsListNullOrEmpty(chart.Categories))
            {
                foreach (Category category in chart.Categories)
                {
                    if (category.SortSeries == series)
                    {
                        category.SortSeries = null;
                        category.SortType = default(CategorySortType);
                    }
                }
            }
            chart.Invalidate();
        }

        /// <summary>
        /// Makes column the chart's category column, and also the chart's source table when the
        /// column belongs to another table. Every change is first written to a DifferenceSink as
        /// (object, property label, old value, new value), and that sink becomes the undo record.
        /// The chart must already have a first category.
        /// </summary>
        public void SetChartCategoryColumn(WorkspaceChartControl chartControl, Column column)
        {
            Chart chart = (Chart)chartControl.ModelObject;
            DifferenceSink changes = new DifferenceSink();
            // Tracking the chart ties the recorded differences to it before any entry is added.
            changes.Track(chart);
            changes.Add(chart.Categories[0], ResourceStrings.Get(-272420741), chart.Categories[0].ColumnName, column.Name);
            chart.Categories[0].ColumnName = column.Name;
            // Switching to a column of a different table also moves the chart's source, recorded
            // as a second difference.
            if (chart.SourceTable != column.Table)
            {
                changes.Add(chart, ResourceStrings.Get(-272419502), chart.SourceTable, column.Table);
                chart.SourceTable = column.Table;
            }
            PushAction(new TransformationObject(this, changes, chart));
            ErrorLogger.Log(changes);
            MarkChanged();
            chart.Transformation.IsEdited = true;
            chart.Invalidate();
            chartControl.Refresh();
            RefreshAllTables();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Turns a series into the chart's category: the series is removed and the first category
        /// takes its column, with sorting reset. The undo command first stores the series index and
        /// the category's old column and sort settings so both can be restored.
        /// </summary>
        public void ResetCategoryForSeries(WorkspaceChartControl chartControl, Series series)
        {
            Chart chart = (Chart)chartControl.ModelObject;
            int index = chart.Series.IndexOf(series);
            PushAction(new ResetCategoryCommand(this, series, index, chart.Categories[0].ColumnName, chart.Categories[0].SortType, chart.Categories[0].SortColumnName, chart.Categories[0].SortSeries));
            ErrorLogger.Log(series);
            chart.Series.Remove(series);
            chart.Categories[0].ColumnName = series.ColumnName;
            chart.Categories[0].SortType = default(CategorySortType);
            chart.Categories[0].SortColumnName = string.Empty;
            chart.Categories[0].SortSeries = null;
            MarkChanged();
            chart.Transformation.IsEdited = true;
            chart.Invalidate();
            chartControl.SetSelectedItem(null);
            chartControl.Refresh();
            RefreshAllTables();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Reverse of ResetCategoryForSeries: the first category's column becomes a new series and
        /// the category column is emptied. index -1 appends the series; any other value inserts it
        /// there. With no category column nothing happens. Here the undo command is pushed after
        /// the model has changed.
        /// </summary>
        public void AddSeriesFromCategory(WorkspaceChartControl chartControl, int index)
        {
            Chart chart = (Chart)chartControl.ModelObject;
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
            PushAction(new AddSeriesFromCategoryCommand(this, columnName, series, index));
            ErrorLogger.Log(chart, columnName);
            MarkChanged();
            chart.Transformation.IsEdited = true;
            chart.Invalidate();
            chartControl.SetSelectedItem(null);
            chartControl.Refresh();
            RefreshAllTables();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        #endregion

        #region Tables

        /// <summary>
        /// Creates a table whose first transformation is given, places it on the active tab and
        /// selects it. An empty name is replaced by one of two default names, chosen by whether the
        /// transformation imports data.
        /// </summary>
        public void AddTableFromTransformation(TransformationBase transformation, Point? position, string name, bool uniqueName, bool runImmediately, bool updateTable)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = ContractsUtil.IsImportTransformation(transformation) ? ResourceStrings.Get(-272389094) : ResourceStrings.Get(-272425129);
            }
            // The name is passed with uniqueName, so ConversionHelper decides whether it must be
            // made unique in the project.
            Table table = ConversionHelper.CreateTable(GetActiveWorkspace(), position, null, name, uniqueName, null);
            ErrorLogger.Log(table, GetActiveTab());
            MorphUtil.AddTable(GetActiveTab(), table);
            // updateTable is passed on to MorphUtil.AddTransformation unchanged; the
            // transformation goes at the end (-1).
            MorphUtil.AddTransformation(table, transformation, -1, updateTable);
            // The control is added selected, with its transformation selected, so the properties
            // pane shows the new table's first step.
            GetActiveWorkspace().AddTable(table, true).IsTransformationSelected = true;
            PushAction(new AddTableCommand(this, table));
            MarkChanged();
            // runImmediately runs only this transformation and returns, skipping RunAll even when
            // the project has AutoRun set.
            if (runImmediately)
            {
                AutoRunService.Run(transformation);
                return;
            }
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Records a RemoveTableCommand for the active table, then removes that table from its
        /// workspace, its report designer and the project; it requires an active table control.
        /// </summary>
        public void DuplicateTable()
        {
            ErrorLogger.Log(GetActiveTableControl().Table);
            PushAction(new RemoveTableCommand(this, GetActiveTableControl().Table));
            RemoveTableFromWorkspace(GetActiveTableControl().Table);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Creates a table that derives from another one: the active table, or the project's only
        /// table when none is active. The new table is placed to its right, copies its columns and
        /// its minimized state, and is selected.
        /// </summary>
        public void AddDerivedTable()
        {
            Table sourceTable = GetActiveTable();
            if (sourceTable == null && GetProject().Tables.Count == 1)
            {
                sourceTable = GetProject().Tables[0];
            }
            Point? nearPoint = null;
            if (sourceTable != null)
            {
                nearPoint = new Point(sourceTable.Left + sourceTable.Width, sourceTable.Top);
            }
            // A fresh default name is requested with uniqueness on; nearPoint may be null when
            // there is no source table.
            Table table = ConversionHelper.CreateTable(GetActiveWorkspace(), null, null, ResourceStrings.Get(-272425129), true, nearPoint);
            ErrorLogger.Log(sourceTable, table);
            WorkspaceTableControl tableControl = GetActiveWorkspace().AddTable(table, true);
            MorphUtil.AddTable(GetActiveWorkspace().GetActiveTab(), table);
            // SourceTable may be null here, leaving a derive step without a source when the
            // project has no suitable table.
            DeriveTableTransformation transformation = new DeriveTableTransformation { SourceTable = sourceTable };
            MorphUtil.AddTransformation(tableControl.Table, transformation, -1, true);
            if (sourceTable != null)
            {
                // Columns are copied onto the table that owns the new transformation, so the
                // derived table shows the source layout before it has run.
                transformation.Table.Columns = sourceTable.Columns.Clone();
            }
            tableControl.AddTransformation(transformation, -1, null);
            if (sourceTable != null && sourceTable.IsMinimized)
            {
                tableControl.IsMinimized = true;
            }
            RefreshAllTables();
            PushAction(new AddDerivedTableCommand(this, table));
            MarkChanged();
            // With AutoRun on, RunAll includes the new table; otherwise only its derive step is
            // run, so the table has content either way.
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
                return;
            }
            AutoRunService.Run(transformation);
        }

        /// <summary>
        /// Creates a sandbox table, a table that starts from a fixed dataset, seeded from the
        /// currently selected transformation when there is one, and optionally appends
        /// transformation after the sandbox step.
        /// </summary>
        public void AddSandboxTableAt(TransformationBase transformation, Point? position)
        {
            TransformationBase selected = GetSelectedTransformation();
            Size? size = null;
            // The new table takes the selected table's size so the snapshot looks like its source.
            if (selected != null)
            {
                size = new Size(selected.Table.Width, selected.Table.Height);
            }
            Table table = ConversionHelper.CreateTable(GetActiveWorkspace(), position, size, ResourceStrings.Get(-272389065), true, null);
            ErrorLogger.Log(table, selected);
            WorkspaceTableControl tableControl = GetActiveWorkspace().AddTable(table, true);
            MorphUtil.AddTable(GetActiveWorkspace().GetActiveTab(), table);
            SandboxTransformation sandbox = new SandboxTransformation();
            // The dataset is copied only when the selected step's first output is calculated;
            // otherwise the sandbox starts without data but still gets the column layout below.
            if (selected != null && MetaDataset.IsCalculated(selected.FirstOutput))
            {
                sandbox.Dataset = selected.FirstOutput.Dataset;
            }
            MorphUtil.AddTransformation(tableControl.Table, sandbox, -1, true);
            if (selected != null)
            {
                table.Columns = selected.Table.Columns.Clone();
            }
            tableControl.AddTransformation(sandbox, -1, null);
            // The optional transformation is registered in the model and then shown in the table
            // control, after the sandbox step.
            if (transformation != null)
            {
                MorphUtil.AddTransformation(tableControl.Table, transformation, -1, true);
                tableControl.AddTransformation(transformation, -1, null);
            }
            RefreshAllTables();
            PushAction(new AddSandboxTableCommand(this, table));
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
                return;
            }
            AutoRunService.Run(sandbox);
        }

        /// <summary>
        /// Creates a sandbox table holding the given dataset, as used after parsing clipboard text.
        /// No columns are copied, since there is no source table.
        /// </summary>
        public void AddSandboxTable(Dataset dataset)
        {
            Table table = ConversionHelper.CreateTable(GetActiveWorkspace(), null, null, ResourceStrings.Get(-272389065), true, null);
            ErrorLogger.Log(table, (TransformationBase)null);
            WorkspaceTableControl tableControl = GetActiveWorkspace().AddTable(table, true);
            MorphUtil.AddTable(GetActiveWorkspace().GetActiveTab(), table);
            SandboxTransformation sandbox = new SandboxTransformation { Dataset = dataset };
            MorphUtil.AddTransformation(tableControl.Table, sandbox, -1, true);
            tableControl.AddTransformation(sandbox, -1, null);
            RefreshAllTables();
            PushAction(new AddSandboxTableCommand(this, table));
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
                return;
            }
            AutoRunService.Run(sandbox);
        }

        /// <summary>
        /// Refills a sandbox table from the currently selected transformation: its output dataset
        /// and columns are copied into the sandbox step. Tables not sourced by a sandbox, or calls
        /// without a selected transformation, do nothing.
        /// </summary>
        public void RefreshSandboxFromTransformation(Table table)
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
            ErrorLogger.LogUpdate(table, selected);
            sandbox.Dataset = selected.FirstOutput.Dataset;
            if (selected != null)
            {
                table.Columns = selected.Table.Columns.Clone();
            }
            // Everything computed from the sandbox is invalidated so it recalculates from the new
            // snapshot.
            ModelServices.InvalidateDependentTransformations(GetProject(), table.SourceTransformation);
            RefreshTransformationButtons();
            RefreshObjects();
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
                return;
            }
            AutoRunService.Run(sandbox);
        }

        /// <summary>
        /// True only when the selected step is in a sandbox table, is not the sandbox step itself
        /// (index above 0), and has valid output, because ClearPreviousSteps turns that output into
        /// the new sandbox data.
        /// </summary>
        public bool CanClearPreviousSteps()
        {
            return GetSelectedTransformation() != null && GetSelectedTransformation().Table.IsSandbox && GetSelectedTransformation().Table.SelectedTransformationIndex > 0 && GetSelectedTransformation().IsOutputValid;
        }

        /// <summary>
        /// Makes the selected step's output the sandbox data and removes every step from index 1 up
        /// to and including the selected one. Example: [sandbox, A, B, C] with B selected (index 2)
        /// removes A and B, leaving [sandbox, C], with the sandbox holding B's output.
        /// </summary>
        public void ClearPreviousSteps()
        {
            if (!CanClearPreviousSteps())
            {
                return;
            }
            int index = GetActiveTable().SelectedTransformationIndex;
            // false leaves the sandbox output valid, since it now equals the removed steps' final
            // result.
            List<TransformationBase> removed = RemoveTransformationsFrom(GetActiveTable(), index, false);
            ErrorLogger.LogUpdate(GetActiveTable());
            PushAction(new ClearPreviousStepsCommand(this, GetActiveTable(), removed, index));
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Removes the steps from index 1 through index of a sandbox table, moves the output
        /// dataset of step index into the sandbox step and returns the removed steps in order. A
        /// null output becomes an empty Dataset. The table's source step must be a
        /// SandboxTransformation, or the cast throws.
        /// </summary>
        public List<TransformationBase> RemoveTransformationsFrom(Table table, int index, bool invalidate)
        {
            WorkspaceTableControl tableControl = FindWorkspaceForObject(table).FindTableControl(table);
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
            MorphUtil.RemoveTransformations(GetProject(), removed, true);
            tableControl.RemoveTransformations(removed);
            SandboxTransformation sandbox = (SandboxTransformation)table.SourceTransformation;
            sandbox.Dataset = dataset;
            // With invalidate set, the sandbox output is marked invalid and each removed step
            // passes through ResetTransformation.
            if (invalidate)
            {
                sandbox.InvalidateOutput();
                removed.ForEach(ResetTransformation);
            }
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetPropertiesPane().IsTableDetailsShown())
            {
                GetPropertiesPane().EndEditing();
            }
            RefreshAllTables();
            return removed;
        }

        /// <summary>
        /// Puts transformations back right after the source step, keeping their order, as the
        /// inverse of RemoveTransformationsFrom. Example: [S, C] with [A, B] becomes [S, A, B, C].
        /// </summary>
        public void InsertTransformations(Table table, List<TransformationBase> transformations)
        {
            WorkspaceTableControl tableControl = FindWorkspaceForObject(table).FindTableControl(table);
            int index = 1;
            foreach (TransformationBase transformation in transformations)
            {
                MorphUtil.AddTransformation(table, transformation, index, true);
                tableControl.AddTransformation(transformation, index, null);
                index++;
            }
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetPropertiesPane().IsTableDetailsShown())
            {
                GetPropertiesPane().EndEditing();
            }
            RefreshAllTables();
        }

        /// <summary>
        /// Returns whether the clipboard holds non-empty text. Clipboard calls can throw, for
        /// instance when another process holds the clipboard open, so any exception counts as no
        /// text.
        /// </summary>
        public bool ClipboardHasText()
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
        /// async void, so every exception must be caught here. The clipboard text is parsed on a
        /// pool thread as tab-separated data with a dot decimal separator. The await resumes on the
        /// UI thread, where the sandbox table is created. Empty text only resets the cursor.
        /// </summary>
        public async void PasteTextAsDataset()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                string clipboardText = Clipboard.GetText();
                if (!string.IsNullOrEmpty(clipboardText))
                {
                    // The busy indicator is shown before the parse starts and hidden as soon as it
                    // completes; the catch block hides it too.
                    BusyIndicator.Show(ResourceStrings.Get(-272402536), 500);
                    Dataset dataset = await Task.Run(() => ClipboardTextImportDriver.ParseDataset(clipboardText, false, new TextSeparator(TextSeparatorType.Tab), DecimalSeparator.Dot));
                    BusyIndicator.Hide();
                    AddSandboxTable(dataset);
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                ErrorLogger.Log(ex, ResourceStrings.Get(-272389007));
                MessageBoxUtil.ErrorMessageBox("Error copying objects to clipboard.\n\nDetails: " + ex.Message, null);
            }
        }

        /// <summary>
        /// False while the title is already being edited, so StartTitleEdit never restarts an edit
        /// in progress.
        /// </summary>
        public bool CanEditTableTitle()
        {
            return GetActiveTableControl() != null && !GetActiveTableControl().IsEditingTitle;
        }

        public void StartTitleEdit()
        {
            if (CanEditTableTitle())
            {
                GetActiveTableControl().StartEditingTitle();
            }
        }

        /// <summary>
        /// Needs an active object and more than one tab, since the object is moved to a tab other
        /// than its own.
        /// </summary>
        public bool CanMergeTabs()
        {
            return GetActiveObjectControl() != null
                   && GetProject() != null
                   && GetProject().HasMultipleTabs;
        }

        /// <summary>
        /// Lets the user pick another tab for the active table or chart and moves it there.
        /// Cancelling the dialog changes nothing; otherwise the undo command records source and
        /// target tabs before the move.
        /// </summary>
        public void MergeTabs()
        {
            if (CanMergeTabs())
            {
                ModelObject modelObject = GetActiveObjectControl().ModelObject;
                List<Tab> tabs = GetProject().Tabs.Except(new Tab[] { modelObject.Tab }).ToList();
                // The first candidate tab is the dialog's preselected item.
                object picked = tabs[0];
                if (!SelectionDialog.PickItem(tabs, ref picked, "Move object to tab", "Select tab to which the " + modelObject.GetType().Name + " will be moved"))
                {
                    return;
                }
                Tab tab = (Tab)picked;
                ErrorLogger.LogUpdate(modelObject, tab);
                PushAction(new MoveObjectToTabCommand(this, modelObject, modelObject.Tab, tab));
                MoveObjectToTab(modelObject, tab);
            }
        }

        /// <summary>
        /// The selected step must not be the table's last one, since deriving moves the steps after
        /// it into a new table.
        /// </summary>
        public bool CanDeriveFromTransformation()
        {
            return GetActiveTableControl() != null
                   && GetActiveTableControl().SelectedTransformation != null
                   && GetActiveTableControl().SelectedTransformation != GetActiveTableControl().Table.Transformations.Last();
        }

        /// <summary>
        /// Splits the active table after the selected step: a new table to its right takes over the
        /// later steps and the table's name, as done in ReplaceWithDerivedTable. The undo command
        /// gets both tables, the new derive step and the split index.
        /// </summary>
        public void DeriveTableFromTransformation()
        {
            if (!CanDeriveFromTransformation())
            {
                return;
            }
            WorkspaceTableControl tableControl = GetActiveTableControl();
            int index = tableControl.Table.SelectedTransformationIndex;
            Table derivedTable = ConversionHelper.CreateTable(GetActiveWorkspace(), null, null, ResourceStrings.Get(-272425129), true, new Point(tableControl.Table.Left + tableControl.Table.Width, tableControl.Table.Top));
            DeriveTableTransformation transformation = new DeriveTableTransformation { SourceTable = tableControl.Table };
            ErrorLogger.Log(tableControl.Table, derivedTable, index);
            PushAction(new DeriveTableCommand(this, tableControl.Table, derivedTable, transformation, index));
            ReplaceWithDerivedTable(tableControl.Table, derivedTable, transformation, index, null);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Collapsing is allowed only when exactly one table derives from the active table and no
        /// transformation uses the active table as a second input, so merging cannot break another
        /// reference.
        /// </summary>
        public bool CanCollapseDerivedTable()
        {
            if (GetProject() == null || GetActiveTableControl() == null)
            {
                return false;
            }
            if (MorphUtil.FindDerivedTables(GetProject(), GetActiveTableControl().Table).Count != 1)
            {
                return false;
            }
            if (ListHelper.HasItems(MorphUtil.FindTablesWithTransformationInputFromTable(GetProject(), GetActiveTableControl().Table)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Merges the one table derived from the active table back into it. The undo command
        /// records the active table's step count before the merge so the split point can be
        /// restored.
        /// </summary>
        public void CollapseDerivedTable()
        {
            if (!CanCollapseDerivedTable())
            {
                return;
            }
            List<Table> derivedTables = MorphUtil.FindDerivedTables(GetProject(), GetActiveTableControl().Table);
            ErrorLogger.LogUpdate(GetActiveTableControl().Table, derivedTables[0]);
            PushAction(new CollapseDerivedTableCommand(this, GetActiveTableControl().Table, derivedTables[0], (DeriveTableTransformation)derivedTables[0].SourceTransformation, GetActiveTableControl().Table.Transformations.Count));
            MergeTables(GetActiveTableControl().Table, derivedTables[0]);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        public bool CanCopyCell()
        {
            return GetActiveTableControl() != null && GetActiveTableControl().CanCopyCell;
        }

        public bool CanPasteTransformations()
        {
            // Needs a project with transformations and a properties pane that is not expanded.
            return GetProject() != null && ListHelper.HasItems(GetProject().Transformations) && !GetPropertiesPane().GetExpanded();
        }

        public bool CanFitColumns()
        {
            return GetActiveTableControl() != null && GetActiveTableControl().CanFitColumns;
        }

        /// <summary>
        /// Checks each link of the chain, so it is false rather than throwing when no tab is
        /// selected or the tab has no table list.
        /// </summary>
        public bool HasTables()
        {
            return GetActiveWorkspace() != null
                   && GetActiveWorkspace().GetActiveTab() != null
                   && GetActiveWorkspace().GetActiveTab().Tables != null
                   && GetActiveWorkspace().GetActiveTab().Tables.Any();
        }

        #endregion

        #region Transformations

        /// <summary>
        /// Inserts one transformation into the active table at index. It is selected (true) and
        /// validated (true) on insert, and the undo step is recorded first.
        /// </summary>
        public void InsertTransformation(TransformationBase transformation, int index)
        {
            ErrorLogger.Log(transformation, GetActiveTableControl().Table);
            PushAction(new InsertTransformationCommand(this, transformation, index));
            AddTransformationsToTable(GetActiveTableControl().Table, new List<TransformationBase> { transformation }, index, true, true);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// A table's source step cannot be edited by these commands; only the steps after it can.
        /// </summary>
        public bool IsSelectedTransformationEditable()
        {
            return GetSelectedTransformation() != null && GetSelectedTransformation() != GetSelectedTransformation().Table.SourceTransformation;
        }

        /// <summary>
        /// Deletes the selected step, recording its index so undo can reinsert it.
        /// </summary>
        public void DeleteSelectedTransformation()
        {
            if (!IsSelectedTransformationEditable())
            {
                return;
            }
            ErrorLogger.Log(GetSelectedTransformation());
            PushAction(new DeleteTransformationsCommand(this, GetSelectedTransformation(), GetSelectedTransformation().Table.SelectedTransformationIndex));
            RemoveTransformations(new List<TransformationBase> { GetSelectedTransformation() });
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Deletes the selected step and every step after it. Example: [S, A, B, C] with A selected
        /// removes A, B and C, leaving [S].
        /// </summary>
        public void DeleteTransformationsFromSelected()
        {
            if (!IsSelectedTransformationEditable())
            {
                return;
            }
            Table table = GetSelectedTransformation().Table;
            List<TransformationBase> removed = new List<TransformationBase>();
            for (int index = table.Transformations.IndexOf(GetSelectedTransformation()); index <= table.Transformations.Count - 1; index++)
            {
                removed.Add(table.Transformations[index]);
            }
            ErrorLogger.LogUpdate(GetSelectedTransformation());
            PushAction(new DeleteTransformationsCommand(this, removed, GetSelectedTransformation().Table.SelectedTransformationIndex));
            RemoveTransformations(removed);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Enables or disables the selected step and recalculates what depends on it;
        /// SetTransformationDisabledState ignores the table's source step.
        /// </summary>
        public void SetTransformationDisabled(bool disabled)
        {
            if (GetSelectedTransformation() == null)
            {
                return;
            }
            if (disabled)
            {
                ErrorLogger.LogForward(GetSelectedTransformation());
            }
            else
            {
                ErrorLogger.LogBackward(GetSelectedTransformation());
            }
            PushAction(new DisableTransformationCommand(this, GetSelectedTransformation(), disabled));
            SetTransformationDisabledState(GetSelectedTransformation(), disabled);
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Index 0 is the source step, so a step can move left only from index 2 or above; moving
        /// the step at 1 would displace the source.
        /// </summary>
        public bool CanMoveTransformationLeft()
        {
            return GetSelectedTransformation() != null && GetSelectedTransformation().Table.SelectedTransformationIndex > 1;
        }

        /// <summary>
        /// The source step (index 0) and the last step cannot move right.
        /// </summary>
        public bool CanMoveTransformationRight()
        {
            if (GetSelectedTransformation() == null)
            {
                return false;
            }
            int index = GetSelectedTransformation().Table.SelectedTransformationIndex;
            return index > 0 && index < GetSelectedTransformation().Table.Transformations.Count - 1;
        }

        public void MoveTransformationLeft()
        {
            if (!CanMoveTransformationLeft())
            {
                return;
            }
            ErrorLogger.LogMoveLeft(GetSelectedTransformation());
            PushAction(new MoveTransformationLeftCommand(this, GetSelectedTransformation()));
            ShiftTransformationLeft(GetSelectedTransformation());
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        public void MoveTransformationRight()
        {
            if (!CanMoveTransformationRight())
            {
                return;
            }
            ErrorLogger.LogMoveRight(GetSelectedTransformation());
            PushAction(new MoveTransformationRightCommand(this, GetSelectedTransformation()));
            ShiftTransformationRight(GetSelectedTransformation());
            MarkChanged();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Moves the selected step of the active table to newIndex; the old index is taken from the
        /// active table control, so one must be active.
        /// </summary>
        public void ReorderTransformation(int newIndex)
        {
            int oldIndex = GetActiveTableControl().Table.SelectedTransformationIndex;
            ErrorLogger.Log(GetSelectedTransformation(), oldIndex, newIndex);
            PushAction(new ReorderTransformationCommand(this, GetSelectedTransformation(), oldIndex, newIndex));
            ReorderTransformation(GetSelectedTransformation(), newIndex);
            MarkChanged();
            CommandManager.InvalidateRequerySuggested();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Moves the selected step into another table at index, then selects that table. The old
        /// index is captured before the move so undo can return the step.
        /// </summary>
        public void MoveTransformationToTable(WorkspaceTableControl target, int index)
        {
            int oldIndex = GetActiveTableControl().Table.SelectedTransformationIndex;
            ErrorLogger.LogUpdate(GetSelectedTransformation(), target.Table, index);
            PushAction(new MoveTransformationToTableCommand(this, GetSelectedTransformation(), oldIndex, target.Table, index));
            TransferTransformationToTable(GetSelectedTransformation(), target.Table, index);
            SelectObjectControl(target);
            MarkChanged();
            CommandManager.InvalidateRequerySuggested();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Copies the selected step into another table; the undo command is pushed after the copy
        /// exists, since it holds the copy.
        /// </summary>
        public void CopyTransformationToTable(WorkspaceTableControl target, int index)
        {
            ErrorLogger.LogBackward(GetSelectedTransformation(), target.Table, index);
            TransformationBase copy = CopyTransformationToTableAt(GetSelectedTransformation(), target.Table, index);
            PushAction(new CopyTransformationToTableCommand(this, copy, index));
            SelectObjectControl(target);
            MarkChanged();
            CommandManager.InvalidateRequerySuggested();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Recalculates the selected step and everything downstream; with no selection nothing
        /// happens.
        /// </summary>
        public void ReapplyTransformation()
        {
            InvalidateTransformation(GetSelectedTransformation());
        }

        /// <summary>
        /// Invalidates transformation and its dependents, refreshes every object and step button,
        /// and clears row and column selection, which may refer to the old results. A null
        /// transformation is ignored.
        /// </summary>
        public void InvalidateTransformation(TransformationBase transformation)
        {
            if (transformation == null)
            {
                return;
            }
            ModelServices.InvalidateDependentTransformations(GetProject(), transformation);
            RefreshObjects();
            RefreshTransformationButtons();
            AppActions.GetCurrent().ResetRowSelection(null);
            AppActions.GetCurrent().ResetColumnSelection(null);
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Redraws the step buttons of every table in every tab, since button content may depend on
        /// other objects, such as their names.
        /// </summary>
        public void RefreshTransformationButtons()
        {
            foreach (WorkspaceView workspace in GetWorkspaces())
            {
                foreach (WorkspaceTableControl tableControl in workspace.GetTables())
                {
                    foreach (SeriesPicker button in tableControl.TransformationButtons)
                    {
                        ConversionHelper.RefreshButton(button);
                        ConversionHelper.RefreshButtonTooltip(button);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the display in line after transformation changed. A chart step refreshes its
        /// chart and closes a chart editor showing that chart. Any other step refreshes its button,
        /// plus the grid when that step is selected or is an earlier step feeding a selected step
        /// with side effects, and reloads matching properties. In report mode a table's last step
        /// also refreshes its report content.
        /// </summary>
        public void RefreshTransformationView(TransformationBase transformation, bool reload)
        {
            if (transformation is ChartTransformation)
            {
                foreach (WorkspaceView workspace in GetWorkspaces())
                {
                    foreach (WorkspaceChartControl chartControl in workspace.GetCharts())
                    {
                        if (chartControl.GetChart().Transformation == transformation)
                        {
                            chartControl.Refresh();
                            // Only one chart control per workspace owns the transformation, so the
                            // scan of that workspace stops at the first match.
                            break;
                        }
                    }
                }
                if (GetPropertiesPane().IsChartElementShown() && GetPropertiesPane().GetChartElement().GetChart() == ((ChartTransformation)transformation).Chart)
                {
                    GetPropertiesPane().EndEditing();
                }
            }
            else
            {
                foreach (WorkspaceView workspace in GetWorkspaces())
                {
                    foreach (WorkspaceTableControl tableControl in workspace.GetTables())
                    {
                        SeriesPicker button = tableControl.FindTransformationButton(transformation);
                        // Once a table holding the button is found, each branch below ends the
                        // scan of that workspace.
                        if (button != null)
                        {
                            ConversionHelper.RefreshButton(button);
                            ConversionHelper.RefreshButtonTooltip(button);
                            if (ImageProvider.HasImage(transformation))
                            {
                                button.Icon = ImageProvider.GetImage(transformation);
                                button.DefaultIcon = button.Icon;
                            }
                            if (tableControl.SelectedTransformation == transformation)
                            {
                                tableControl.Refresh();
                                AppActions.UpdateActiveCell(tableControl.ActiveCell, tableControl.ActiveColumnFormat);
                                break;
                            }
                            // A step that is not selected changes the grid only when the selected
                            // step has side effects and comes after it.
                            if (!tableControl.SelectedTransformation.CausesSideEffects || !MorphUtil.IsPreviousTransformation(transformation, tableControl.SelectedTransformation))
                            {
                                break;
                            }
                            tableControl.Refresh();
                            AppActions.UpdateActiveCell(tableControl.ActiveCell, tableControl.ActiveColumnFormat);
                            break;
                        }
                    }
                }
                if (GetPropertiesPane().IsTransformationPropertiesShown())
                {
                    if (GetPropertiesPane().GetTransformationProperties().GetTransformation() == transformation)
                    {
                        GetPropertiesPane().GetTransformationProperties().Reload(reload);
                    }
                    // The pane is also reloaded when it shows a later step with side effects that
                    // follows this one.
                    if (GetPropertiesPane().GetTransformationProperties().GetTransformation().CausesSideEffects && MorphUtil.IsPreviousTransformation(transformation, GetPropertiesPane().GetTransformationProperties().GetTransformation()))
                    {
                        GetPropertiesPane().GetTransformationProperties().Reload(reload);
                    }
                }
            }
            // transformation.Parent is read here without a null check when in report mode.
            if (IsReportMode() && transformation == transformation.Parent.LastTransformation)
            {
                ReportObjectDesigner designer = FindReportDesignerForObject(transformation.Parent);
                if (designer != null)
                {
                    designer.RefreshContent();
                }
            }
        }

        public bool IsTransformationSelected()
        {
            return GetActiveTableControl() != null && GetActiveTableControl().IsTransformationSelected;
        }

        public void SetTransformationSelected(bool selected)
        {
            if (GetActiveTableControl() != null)
            {
                GetActiveTableControl().IsTransformationSelected = selected;
            }
        }

        /// <summary>
        /// The selection lives in the active table control, so it is null whenever the active
        /// object is not a table.
        /// </summary>
        public TransformationBase GetSelectedTransformation()
        {
            if (GetActiveTableControl() != null)
            {
                return GetActiveTableControl().SelectedTransformation;
            }
            return null;
        }

        /// <summary>
        /// Switches to the table that owns transformation and selects the step there; a
        /// transformation with no table is ignored.
        /// </summary>
        public void SelectTransformation(TransformationBase transformation)
        {
            if (transformation.Table != null)
            {
                SelectObjectControl(FindObjectControl(transformation.Table));
                if (GetActiveTableControl() != null)
                {
                    GetActiveTableControl().SelectedTransformation = transformation;
                }
            }
        }

        /// <summary>
        /// Makes transformation the active selection and returns false only when the properties
        /// pane refuses to commit pending edits. A step already selected, or a chart step whose
        /// chart is already active, returns true at once.
        /// </summary>
        public bool ActivateTransformation(TransformationBase transformation)
        {
            if (IsReportMode())
            {
                AppActions.GetCurrent().ResetColumnSelection();
            }
            if (GetSelectedTransformation() == transformation && IsTransformationSelected())
            {
                return true;
            }
            if (transformation is ChartTransformation && GetActiveModelObject() == ((ChartTransformation)transformation).Chart)
            {
                return true;
            }
            // CommitEditing returns a nullable bool; only an explicit false blocks the switch,
            // while true or null let it go ahead.
            bool? committed = GetPropertiesPane().CommitEditing(true);
            if (committed == false)
            {
                return false;
            }
            if (transformation is ChartTransformation)
            {
                SelectObjectControl(FindObjectControl(((ChartTransformation)transformation).Chart));
            }
            else
            {
                SelectTransformation(transformation);
                SetTransformationSelected(true);
            }
            return true;
        }

        /// <summary>
        /// Adds transformations to table in model and view, then refreshes buttons, objects and
        /// layout. An index equal to the step count is turned into -1, the append value. Example:
        /// with 4 steps, index 4 becomes -1. select and validate are passed on unchanged.
        /// </summary>
        public void AddTransformationsToTable(Table table, List<TransformationBase> transformations, int index, bool? select, bool validate)
        {
            WorkspaceTableControl tableControl = FindTableControl(table);
            if (index == table.Transformations.Count)
            {
                index = -1;
            }
            MorphUtil.AddTransformations(table, transformations, index, true, validate);
            tableControl.AddTransformations(transformations, index, select);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetPropertiesPane().IsTableDetailsShown())
            {
                GetPropertiesPane().EndEditing();
            }
            RefreshAllTables();
            AppActions.RefreshLayout();
        }

        /// <summary>
        /// Removes a list of steps that all belong to the first step's table; the list must not be
        /// empty. When a removed step affected totals and the table has a report object, totals are
        /// recalculated from the last remaining step.
        /// </summary>
        public void RemoveTransformations(List<TransformationBase> transformations)
        {
            WorkspaceTableControl tableControl = FindTableControl(transformations[0].Table);
            // Checked before removal, while the steps are still part of their table.
            bool affectsTotals = transformations.Any(AffectsTotals);
            MorphUtil.RemoveTransformations(GetProject(), transformations, true);
            tableControl.RemoveTransformations(transformations);
            RefreshTransformationButtons();
            if (affectsTotals && tableControl.Table.ReportObject != null)
            {
                Totals.Calculate(tableControl.Table.LastTransformation);
            }
            RefreshObjects();
            if (GetPropertiesPane().IsTableDetailsShown())
            {
                GetPropertiesPane().EndEditing();
            }
            RefreshAllTables();
            AppActions.RefreshLayout();
        }

        /// <summary>
        /// Sets the disabled flag and recalculates dependents. Nothing happens when no step is
        /// selected, or when transformation is its table's source step, which cannot be disabled.
        /// </summary>
        public void SetTransformationDisabledState(TransformationBase transformation, bool disabled)
        {
            if (GetSelectedTransformation() == null)
            {
                return;
            }
            if (transformation.Table != null && transformation == transformation.Table.SourceTransformation)
            {
                return;
            }
            transformation.IsDisabled = disabled;
            ModelServices.InvalidateDependentTransformations(GetProject(), transformation);
            RefreshObjects();
            RefreshTransformationButtons();
            AppActions.GetCurrent().ResetRowSelection(null);
            AppActions.GetCurrent().ResetColumnSelection(null);
        }

        /// <summary>
        /// Moves transformation one place left, first in its table control and then in the model,
        /// then refreshes the workspace so the grid shows the new order.
        /// </summary>
        public void ShiftTransformationLeft(TransformationBase transformation)
        {
            WorkspaceView workspace = FindWorkspaceForObject(transformation.Table);
            workspace.FindTableControl(transformation.Table).MoveLeftTransformation(transformation);
            MorphUtil.MoveLeftTransformation(GetProject(), transformation);
            RefreshTransformationButtons();
            RefreshObjects();
            // An open table details or step properties view may show the old order, so editing is
            // ended.
            if (GetPropertiesPane().IsTableDetailsShown() || GetPropertiesPane().IsTransformationPropertiesShown())
            {
                GetPropertiesPane().EndEditing();
            }
            workspace.OnBecomeVisible();
            AppActions.RefreshLayout();
        }

        /// <summary>
        /// Mirror of ShiftTransformationLeft for one place right.
        /// </summary>
        public void ShiftTransformationRight(TransformationBase transformation)
        {
            WorkspaceView workspace = FindWorkspaceForObject(transformation.Table);
            workspace.FindTableControl(transformation.Table).MoveRightTransformation(transformation);
            MorphUtil.MoveRightTransformation(GetProject(), transformation);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetPropertiesPane().IsTableDetailsShown() || GetPropertiesPane().IsTransformationPropertiesShown())
            {
                GetPropertiesPane().EndEditing();
            }
            workspace.OnBecomeVisible();
            AppActions.RefreshLayout();
        }

        /// <summary>
        /// Moves transformation to index in view and model and refreshes the workspace, layout and
        /// command states.
        /// </summary>
        public void ReorderTransformation(TransformationBase transformation, int index)
        {
            WorkspaceView workspace = FindWorkspaceForObject(transformation.Table);
            workspace.FindTableControl(transformation.Table).MoveTransformation(transformation, index);
            ModelServices.MoveTransformation(GetProject(), transformation, index);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetPropertiesPane().IsTableDetailsShown() || GetPropertiesPane().IsTransformationPropertiesShown())
            {
                GetPropertiesPane().EndEditing();
            }
            workspace.OnBecomeVisible();
            AppActions.RefreshLayout();
            AppActions.GetCurrent().RefreshCommands();
        }

        /// <summary>
        /// Moves a step to another table: it leaves the source control first, then joins the target
        /// control and the model at index, with index equal to the target's step count turned into
        /// -1 (append). Both workspaces are refreshed, the target only when it differs from the
        /// source.
        /// </summary>
        public void TransferTransformationToTable(TransformationBase transformation, Table table, int index)
        {
            WorkspaceView sourceWorkspace = FindWorkspaceForObject(transformation.Table);
            sourceWorkspace.FindTableControl(transformation.Table).RemoveTransformation(transformation);
            WorkspaceView targetWorkspace = FindWorkspaceForObject(table);
            WorkspaceTableControl targetControl = targetWorkspace.FindTableControl(table);
            if (index == table.Transformations.Count)
            {
                index = -1;
            }
            targetControl.AddTransformation(transformation, index, true);
            MorphUtil.MoveTransformationToTable(GetProject(), transformation, table, index);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetPropertiesPane().IsTableDetailsShown() || GetPropertiesPane().IsTransformationPropertiesShown())
            {
                GetPropertiesPane().EndEditing();
            }
            sourceWorkspace.OnBecomeVisible();
            if (targetWorkspace != sourceWorkspace)
            {
                targetWorkspace.OnBecomeVisible();
            }
            AppActions.RefreshLayout();
            AppActions.GetCurrent().RefreshCommands();
        }

        /// <summary>
        /// Creates a copy of transformation in table at index through the model, shows it in the
        /// target control and returns the copy. Index equal to the step count appends.
        /// </summary>
        public TransformationBase CopyTransformationToTableAt(TransformationBase transformation, Table table, int index)
        {
            WorkspaceView targetWorkspace = FindWorkspaceForObject(table);
            WorkspaceTableControl targetControl = targetWorkspace.FindTableControl(table);
            if (index == table.Transformations.Count)
            {
                index = -1;
            }
            TransformationBase copy = MorphUtil.CopyTransformationToTable(GetProject(), transformation, table, index);
            targetControl.AddTransformation(copy, index, true);
            RefreshTransformationButtons();
            RefreshObjects();
            if (GetPropertiesPane().IsTableDetailsShown() || GetPropertiesPane().IsTransformationPropertiesShown())
            {
                GetPropertiesPane().EndEditing();
            }
            targetWorkspace.OnBecomeVisible();
            AppActions.RefreshLayout();
            AppActions.GetCurrent().RefreshCommands();
            return copy;
        }

        /// <summary>
        /// Splits table after step index into a new derivedTable. The derived table takes the
        /// original's name, and the original is renamed to newName or a fresh default name.
        /// Example: "Sales" [S, A, B, C] split at index 1 gives derived "Sales" [Derive, B, C] and
        /// a renamed original [S, A]. Derived tables, charts and two-input steps that used the
        /// original are pointed at the derived table, so they still read the end of the pipeline.
        /// </summary>
        public void ReplaceWithDerivedTable(Table table, Table derivedTable, DeriveTableTransformation transformation, int index, string newName)
        {
            // The name is taken before the original is renamed, so the derived table carries the
            // name others know.
            derivedTable.Name = table.Name;
            List<TransformationBase> movedTransformations;
            WorkspaceTableControl derivedControl;
            WorkspaceTableControl tableControl = FindTableControl(table);
            if (string.IsNullOrEmpty(newName))
            {
                newName = MorphUtil.GetNewObjectName(GetProject(), ResourceStrings.Get(-272425129), true);
            }
            MorphUtil.RenameModelObject(GetProject(), table, newName);
            tableControl.Title = table.Name;
            derivedControl = FindWorkspaceForTab(derivedTable.Tab).AddTable(derivedTable, true);
            MorphUtil.AddTable(derivedTable.Tab, derivedTable);
            MorphUtil.AddTransformation(derivedTable, transformation, -1, true);
            derivedControl.AddTransformation(transformation, -1, null);
            derivedTable.Columns = table.Columns.Clone();
            foreach (Table dependentTable in MorphUtil.FindDerivedTables(GetProject(), table))
            {
                // The new derived table also derives from table and would otherwise be pointed at
                // itself.
                if (dependentTable != derivedTable)
                {
                    ((DeriveTableTransformation)dependentTable.SourceTransformation).SourceTable = derivedTable;
                }
            }
            foreach (Chart chart in MorphUtil.FindDerivedCharts(GetProject(), table))
            {
                chart.SourceTable = derivedTable;
            }
            foreach (TransformationBase dependent in MorphUtil.FindTransformationsWithInputFromTable(table))
            {
                dependent.SecondTable = derivedTable;
            }
            movedTransformations = new List<TransformationBase>();
            // Collects every step after index; these leave the original and follow the derive step
            // in the new table.
            for (int i = index + 1; i <= table.Transformations.Count - 1; i++)
            {
                movedTransformations.Add(table.Transformations[i]);
            }
            if (!CollectionUtil.IsListNullOrEmpty(movedTransformations))
            {
                MorphUtil.RemoveTransformations(GetProject(), movedTransformations, false);
                tableControl.RemoveTransformations(movedTransformations);
            }
            // The derive step runs by itself before the moved steps are appended to the new table.
            AutoRunService.RunWithoutDependents(transformation);
            foreach (TransformationBase moved in movedTransformations)
            {
                MorphUtil.AddTransformation(derivedTable, moved, -1, false);
                derivedControl.AddTransformation(moved, -1, null);
            }
            if (table.IsMinimized)
            {
                derivedControl.IsMinimized = true;
            }
            if (!table.IsMinimized && !derivedTable.IsReportObjectRemoved && derivedTable.ReportObject != null)
            {
                FindReportWorkspace(derivedTable.Tab).AddReportObject((ReportObject)derivedTable.ReportObject, true);
            }
            // The result role follows the name to the derived table.
            if (GetProject().IsResultTable(table))
            {
                GetProject().ResultTable = new FSharpOption<Table>(derivedTable);
                UpdateResultFlags();
            }
            RefreshTransformationButtons();
            RefreshObjects();
            RefreshAllTables();
            AppActions.RefreshLayout();
        }

        /// <summary>
        /// Inverse of ReplaceWithDerivedTable: appends derivedTable's steps after its derive step
        /// to table, adds columns whose names table lacks, points everything that read derivedTable
        /// back at table, removes derivedTable from view, report and model, and gives table the
        /// derived table's name.
        /// </summary>
        public void MergeTables(Table table, Table derivedTable)
        {
            WorkspaceTableControl tableControl = FindTableControl(table);
            WorkspaceTableControl derivedControl = FindTableControl(derivedTable);
            // Starts at 1 to skip the derive step, which only linked the two tables.
            for (int index = 1; index < derivedTable.Transformations.Count; index++)
            {
                TransformationBase transformation = derivedTable.Transformations[index];
                MorphUtil.AddTransformation(table, transformation, -1, false);
                tableControl.AddTransformation(transformation, -1, null);
            }
            foreach (Column column in derivedTable.Columns)
            {
                if (!table.Columns.KeyExists(column.Name))
                {
                    table.Columns.Add(column);
                }
            }
            foreach (Table dependentTable in MorphUtil.FindDerivedTables(GetProject(), derivedTable))
            {
                ((DeriveTableTransformation)dependentTable.SourceTransformation).SourceTable = table;
            }
            foreach (Chart chart in MorphUtil.FindDerivedCharts(GetProject(), derivedTable))
            {
                chart.SourceTable = table;
            }
            foreach (TransformationBase dependent in MorphUtil.FindTransformationsWithInputFromTable(derivedTable))
            {
                dependent.SecondTable = table;
            }
            if (GetProject().IsResultTable(derivedTable))
            {
                GetProject().ResultTable = new FSharpOption<Table>(table);
            }
            derivedControl.Workspace.RemoveControl(derivedControl);
            if (!derivedTable.IsReportObjectRemoved && derivedTable.ReportObject != null)
            {
                FindReportWorkspace(derivedTable.Tab).RemoveReportObject((ReportObject)derivedTable.ReportObject);
            }
            MorphUtil.RemoveTable(GetProject(), derivedTable);
            // The steps now belong to table, so the removed derived table keeps none.
            derivedTable.Transformations.Clear();
            MorphUtil.RenameModelObject(GetProject(), table, derivedTable.Name);
            tableControl.Title = table.Name;
            if (GetProject().IsResultTable(table))
            {
                UpdateResultFlags();
            }
            RefreshTransformationButtons();
            RefreshObjects();
            RefreshAllTables();
            AppActions.RefreshLayout();
        }

        /// <summary>
        /// Called by AutoRunService when a run completes. It reapplies the scroll offset stored for
        /// the captured step in the captured table control; with nothing captured, or no offset
        /// stored for that step, it does nothing.
        /// </summary>
        private void RestoreScrollOffset()
        {
            if (scrollTableControl == null || scrollTransformation == null)
            {
                return;
            }
            if (scrollTableControl.TransformationScrollOffsets.ContainsKey(scrollTransformation))
            {
                scrollTableControl.SetScrollOffset(scrollTableControl.TransformationScrollOffsets[scrollTransformation]);
            }
        }

        /// <summary>
        /// Inserts right after the selected step. When AutoRun is off only the new step is run;
        /// when it is on, InsertTransformation already called RunAll.
        /// </summary>
        private void InsertAfterSelected(TransformationBase transformation)
        {
            InsertEditedTransformation(transformation, GetActiveTable().SelectedTransformationIndex + 1, true);
            if (!GetProject().AutoRun)
            {
                AutoRunService.Run(transformation);
            }
        }

        /// <summary>
        /// Remembers the current step and table control for scroll restoring before inserting,
        /// since insertion changes the selection.
        /// </summary>
        private void InsertEditedTransformation(TransformationBase transformation, int index, bool markEdited)
        {
            if (markEdited)
            {
                transformation.IsEdited = true;
            }
            scrollTransformation = GetSelectedTransformation();
            scrollTableControl = GetActiveTableControl();
            InsertTransformation(transformation, index);
        }

        /// <summary>
        /// Applies an in-place edit of an existing step whose differences are already recorded in
        /// changes: the sink becomes the undo record, the step's properties are validated,
        /// dependents are invalidated, and either everything or only this step is run. With select
        /// set, the step is re-marked as selected when it is still the selected one.
        /// </summary>
        internal void ApplyTransformationChange(TransformationBase transformation, DifferenceSink changes, bool select)
        {
            ErrorLogger.Log(transformation, changes);
            PushAction(new TransformationObject(this, changes, null));
            transformation.ValidateProperties(GetProject());
            ModelServices.InvalidateDependentTransformations(GetProject(), transformation);
            MarkChanged();
            scrollTransformation = GetSelectedTransformation();
            scrollTableControl = GetActiveTableControl();
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
            else
            {
                AutoRunService.Run(transformation);
            }
            if (select && GetSelectedTransformation() == transformation)
            {
                SetTransformationSelected(true);
            }
        }

        #endregion

        #region Columns

        /// <summary>
        /// Adds one new computed column per entry, placed after the last listed column. Only the
        /// count and the last name of columnNames are used. New names come from a default name made
        /// unique against the selected output's fields and the names already generated; when that
        /// output is invalid the names are left empty.
        /// </summary>
        public void AddColumns(List<string> columnNames)
        {
            if (CollectionUtil.IsListNullOrEmpty(columnNames))
            {
                return;
            }
            AddColumnsTransformation transformation = new AddColumnsTransformation();
            List<string> existingNames = new List<string>();
            if (GetSelectedTransformation().IsOutputValid)
            {
                existingNames = GetSelectedTransformation().FirstOutput.Dataset.FieldNames.ToList();
            }
            for (int index = 0; index < columnNames.Count; index++)
            {
                string name = string.Empty;
                if (GetSelectedTransformation().IsOutputValid)
                {
                    name = MorphUtil.SanitizeColumnName(ResourceStrings.Get(-272428386), existingNames);
                    existingNames.Add(name);
                }
                if (index == 0)
                {
                    // A new AddColumnsTransformation already holds one column entry, which is
                    // filled instead of adding a second one.
                    transformation.Columns[0].Name = name;
                }
                else
                {
                    transformation.Columns.Add(new NameExpressionPair(name, null, default(TypifiedExpressionType)));
                }
            }
            transformation.InsertPosition = new ColumnPositionRule { Position = ColumnPosition.FirstAfterOtherColumn, AfterColumnName = columnNames[columnNames.Count - 1] };
            InsertAfterSelected(transformation);
        }

        /// <summary>
        /// Adds a copy of each listed column at insertPosition. Each copy's expression is the
        /// source column name in brackets, and its name is the source name made unique against the
        /// selected output's fields and the names chosen so far; it is empty when that output is
        /// invalid.
        /// </summary>
        public void AddColumnsAt(List<string> columnNames, ColumnPositionRule insertPosition)
        {
            if (CollectionUtil.IsListNullOrEmpty(columnNames))
            {
                return;
            }
            AddColumnsTransformation transformation = new AddColumnsTransformation();
            List<string> existingNames = new List<string>();
            if (GetSelectedTransformation().IsOutputValid)
            {
                existingNames = GetSelectedTransformation().FirstOutput.Dataset.FieldNames.ToList();
            }
            for (int index = 0; index < columnNames.Count; index++)
            {
                string name = string.Empty;
                if (GetSelectedTransformation().IsOutputValid)
                {
                    name = MorphUtil.SanitizeColumnName(columnNames[index], existingNames);
                    existingNames.Add(name);
                }
                string expression = StringUtil.InBrackets(columnNames[index]);
                if (index == 0)
                {
                    transformation.Columns[0].Name = name;
                    transformation.Columns[0].Expression = new TypifiedExpression(expression, default(TypifiedExpressionType));
                }
                else
                {
                    transformation.Columns.Add(new NameExpressionPair(name, expression, default(TypifiedExpressionType)));
                }
            }
            transformation.InsertPosition = insertPosition;
            InsertAfterSelected(transformation);
        }

        /// <summary>
        /// Inserts a step that keeps only the listed columns, right after the selected one.
        /// </summary>
        public void SelectColumns(List<string> columnNames)
        {
            if (CollectionUtil.IsListNullOrEmpty(columnNames))
            {
                return;
            }
            SelectColumnsTransformation transformation = new SelectColumnsTransformation();
            columnNames.ForEach(name => transformation.ColumnNames.Add(name));
            InsertAfterSelected(transformation);
        }

        /// <summary>
        /// Uses InsertTransformation directly, so no scroll state is captured and the step is not
        /// run on its own when AutoRun is off.
        /// </summary>
        public void FilterBySelection(string condition)
        {
            if (string.IsNullOrEmpty(condition)) return;
            SelectionFilterTransformation transform = new SelectionFilterTransformation(condition);
            InsertTransformation(transform, GetActiveTable().SelectedTransformationIndex + 1);
        }

        /// <summary>
        /// Wraps the single cell in a set and filters by it; a missing column name or cell does
        /// nothing.
        /// </summary>
        public void FilterByCellValue(string columnName, Cell cell, bool removeSelected)
        {
            if (string.IsNullOrEmpty(columnName) || cell == null)
            {
                return;
            }
            FilterByValues(columnName, new CellSet(new Cell[] { cell }), removeSelected);
        }

        /// <summary>
        /// removeSelected decides whether rows with these values are dropped rather than kept.
        /// </summary>
        public void FilterByValues(string columnName, CellSet values, bool removeSelected)
        {
            if (string.IsNullOrEmpty(columnName) || values == null)
            {
                return;
            }
            SelectionFilterTransformation transform = new SelectionFilterTransformation { ColumnName = columnName, Values = values, RemoveSelectedValues = removeSelected };
            InsertAfterSelected(transform);
        }

        /// <summary>
        /// The search text is passed as plain text; empty column or text does nothing.
        /// </summary>
        public void FilterBySearch(string columnName, string searchText, bool removeMatching)
        {
            if (string.IsNullOrEmpty(columnName) || string.IsNullOrEmpty(searchText))
            {
                return;
            }
            SearchFilterTransformation transform = new SearchFilterTransformation { ColumnName = columnName, SearchString = new TypifiedText(searchText, TypifiedTextType.Text), RemoveMatching = removeMatching };
            InsertAfterSelected(transform);
        }

        /// <summary>
        /// The expression is used as given, without an empty check.
        /// </summary>
        public void FilterByExpression(string expression)
        {
            ExpressionFilterTransformation transform = new ExpressionFilterTransformation(expression);
            InsertAfterSelected(transform);
        }

        /// <summary>
        /// Inserts a step that replaces the listed columns. With functionName, each column's
        /// expression becomes functionName followed by the column reference in parentheses; without
        /// it the expressions stay empty. The step is marked edited.
        /// </summary>
        public void ReplaceColumns(List<string> columnNames, string functionName)
        {
            if (CollectionUtil.IsListNullOrEmpty(columnNames))
            {
                return;
            }
            NameExpressionPairCollection names = new NameExpressionPairCollection();
            columnNames.ForEach(name => names.Add(new NameExpressionPair(name, null, default(TypifiedExpressionType))));
            ReplaceColumnsTransformation transform;
            if (!string.IsNullOrEmpty(functionName))
            {
                foreach (NameExpressionPair pair in names)
                {
                    pair.Expression.Value = functionName + StringUtil.InParentheses(ContractsUtil.ColumnName(pair.Name));
                }
            }
            transform = new ReplaceColumnsTransformation(names);
            InsertEditedTransformation(transform, GetActiveTable().SelectedTransformationIndex + 1, true);
        }

        /// <summary>
        /// Inserts a rule step that replaces an existing column (IsNewColumn false), not marked
        /// edited.
        /// </summary>
        public void AddReplaceColumnRule(string columnName)
        {
            if (string.IsNullOrEmpty(columnName)) return;
            RuleTransformation transform = new RuleTransformation();
            transform.AddReplaceColumn.ColumnName = columnName;
            transform.AddReplaceColumn.IsNewColumn = false;
            InsertEditedTransformation(transform, GetActiveTable().SelectedTransformationIndex + 1, false);
        }

        /// <summary>
        /// When the selected step already renames columns and none of its existing names is among
        /// columnNames, the new names are added to it in place with an undo record; otherwise a new
        /// rename step is inserted after the selection.
        /// </summary>
        public void RenameColumns(List<string> columnNames)
        {
            if (CollectionUtil.IsListNullOrEmpty(columnNames))
            {
                return;
            }
            RenameColumnsTransformation transform = null;
            if (GetSelectedTransformation() is RenameColumnsTransformation)
            {
                transform = (RenameColumnsTransformation)GetSelectedTransformation();
                if (!transform.Names.Select(GetExistingName).Intersect(columnNames).Any())
                {
                    // A clone of the names from before the change becomes the old value in the
                    // undo record.
                    NamePairCollection oldNames = transform.Names.Clone();
                    columnNames.ForEach(name => transform.Names.Add(new NamePair(name, null)));
                    DifferenceSink changes = new DifferenceSink { transform };
                    changes.Add(ResourceStrings.Get(-272385754), oldNames, transform.Names);
                    ApplyTransformationChange(transform, changes, true);
                    return;
                }
            }
            NamePairCollection names = new NamePairCollection();
            columnNames.ForEach(name => names.Add(new NamePair(name, null)));
            transform = new RenameColumnsTransformation(names);
            InsertEditedTransformation(transform, GetActiveTable().SelectedTransformationIndex + 1, false);
        }

        /// <summary>
        /// Places the listed columns after afterColumnName. A selected reorder step is extended in
        /// place; the old rules are cloned for undo and a new rule collection replaces the old one.
        /// Otherwise a new reorder step is inserted after the selection.
        /// </summary>
        public void ReorderColumns(List<string> columnNames, string afterColumnName, ColumnPosition position)
        {
            if (CollectionUtil.IsListNullOrEmpty(columnNames))
            {
                return;
            }
            ReorderColumnsTransformation transform = null;
            if (GetSelectedTransformation() is ReorderColumnsTransformation)
            {
                transform = (ReorderColumnsTransformation)GetSelectedTransformation();
                ColumnPositionRuleCollection oldRules = transform.PositionRules.Clone();
                ColumnPositionRuleCollection rules = transform.PositionRules.Clone();
                AddNewPositionRulesToRuleCollection(rules, columnNames, afterColumnName, position);
                transform.PositionRules = rules;
                DifferenceSink changes = new DifferenceSink { transform };
                changes.Add(ResourceStrings.Get(-272385971), oldRules, transform.PositionRules);
                ApplyTransformationChange(transform, changes, true);
                return;
            }
            ColumnPositionRuleCollection newRules = new ColumnPositionRuleCollection();
            AddNewPositionRulesToRuleCollection(newRules, columnNames, afterColumnName, position);
            transform = new ReorderColumnsTransformation(newRules);
            InsertEditedTransformation(transform, GetActiveTable().SelectedTransformationIndex + 1, true);
        }

        /// <summary>
        /// Appends a chain of position rules: the first column is placed by position relative to
        /// last_name, and each later column directly after the previous listed one. Example: [C,
        /// D], last_name A, position P gives (P, C, A) then (FirstAfterOtherColumn, D, C).
        /// </summary>
        private void AddNewPositionRulesToRuleCollection(ColumnPositionRuleCollection old_rule, List<string> list, string last_name, ColumnPosition position)
        {
            for (int index = 0; index <= list.Count - 1; index++)
            {
                ColumnPosition current_position = index == 0 ? position : ColumnPosition.FirstAfterOtherColumn;
                string old_name;
                if (index == 0)
                {
                    old_name = last_name;
                }
                else
                {
                    old_name = list[index - 1];
                }
                old_rule.Add(new ColumnPositionRule(current_position, list[index], old_name));
            }
        }

        /// <summary>
        /// Every listed column sorts with the same order.
        /// </summary>
        public void SortByColumns(List<string> list, SortOrder selector)
        {
            if (CollectionUtil.IsListNullOrEmpty(list)) return;
            SortColumnCollection col = new SortColumnCollection();
            list.ForEach(name => col.Add(new SortColumn(name, selector)));
            SortTransformation s = new SortTransformation(col);
            InsertAfterSelected(s);
        }

        /// <summary>
        /// Maps the three negated selector texts to LIKE condition templates, where {0} receives
        /// the bracketed column name and the ##sv## token is kept as written. Any other selector
        /// throws.
        /// </summary>
        private string GetConditionFormat(string selector)
        {
            switch (selector)
            {
                case "Does not start with":
                    return "NOT {0} LIKE '##sv##%'";
                case "Do not end with":
                    return @"NOT {0} LIKE '%##sv##'";
                case "Does not contain":
                    return "NOT {0} LIKE '%##sv##%'";
                default:
                    throw new Exception("kselect wrong");
            }
        }

        /// <summary>
        /// "Is keyword" keeps duplicates over the listed columns. Any other selector builds one
        /// negated LIKE condition per column and joins them with OR into an expression filter. An
        /// unknown selector throws from GetConditionFormat, uncaught here.
        /// </summary>
        public void FilterDuplicates(List<string> list, string s)
        {
            if (CollectionUtil.IsListNullOrEmpty(list)) return;
            TransformationBase transform;
            List<string> l = new List<string>();
            if (s == "Is keyword")
            {
                transform = new KeepDuplicatesTransformation(new StringCollection(list));
            }
            else
            {
                foreach (string l1 in list)
                {
                    l.Add(string.Format(GetConditionFormat(s), StringUtil.InBrackets(l1)));
                }

                transform = new ExpressionFilterTransformation(string.Join(" OR ", l));
            }

            InsertAfterSelected(transform);
        }

        /// <summary>
        /// Like FilterDuplicates, but "Is keyword" removes duplicate rows, and the joined condition
        /// is wrapped in NOT(...), so rows matching any per-column condition are dropped.
        /// </summary>
        public void DeduplicateRows(List<string> list, string s)
        {
            if (CollectionUtil.IsListNullOrEmpty(list)) return;
            TransformationBase transform;
            List<string> l = new List<string>();
            if (s == "Is keyword")
            {
                transform = new DeduplicateTransformation(new StringCollection(list));
            }
            else
            {
                foreach (string l1 in list)
                {
                    l.Add(string.Format(GetConditionFormat(s), StringUtil.InBrackets(l1)));
                }

                transform = new ExpressionFilterTransformation("NOT(" + string.Join(" OR ", l) + ")");
            }

            InsertAfterSelected(transform);
        }

        /// <summary>
        /// A selected remove-columns step is extended in place with an undo record; otherwise a new
        /// one is inserted after the selection.
        /// </summary>
        public void RemoveColumns(List<string> columnNames)
        {
            if (CollectionUtil.IsListNullOrEmpty(columnNames))
            {
                return;
            }
            if (GetSelectedTransformation() is RemoveColumnsTransformation)
            {
                RemoveColumnsTransformation transform = (RemoveColumnsTransformation)GetSelectedTransformation();
                StringCollection oldNames = transform.ColumnNames.Clone();
                columnNames.ForEach(name => transform.ColumnNames.Add(name));
                DifferenceSink changes = new DifferenceSink { transform };
                changes.Add(ResourceStrings.Get(-272406321), oldNames, transform.ColumnNames);
                ApplyTransformationChange(transform, changes, true);
                return;
            }
            RemoveColumnsTransformation newTransform = new RemoveColumnsTransformation();
            columnNames.ForEach(name => newTransform.ColumnNames.Add(name));
            InsertAfterSelected(newTransform);
        }

        /// <summary>
        /// With one column it is aggregated with k, and for the two unique-count kinds it is also
        /// kept in the remaining columns. With several columns each is looked up in the selected
        /// output: text columns are kept as remaining and the others aggregated, while columns not
        /// found are skipped. The step is inserted after the selection and marked edited.
        /// </summary>
        public void AggregateColumns(List<string> list, Aggregation k)
        {
            if (CollectionUtil.IsListNullOrEmpty(list)) return;

            AggregateColumnCollection colcollection = new AggregateColumnCollection();
            StringCollection remainings = new StringCollection();
            if (list.Count == 1)
            {
                colcollection.Add(new AggregateColumn(list[0], k));
                if (HelperUtil.IsOneOf(k,
                                   Aggregation.CountUnique,
                                   Aggregation.CountUniqueMissing))
                    remainings.Add(list[0]);
            }
            else
            {
                foreach (string s in list)
                {
                    FSharpOption<Field> field = GetSelectedTransformation().FirstOutput.Dataset.FindField(s);

                    // An F# None option is null at runtime, so both comparisons are made before
                    // .Value is read.
                    if (field != null && field != FSharpOption<Field>.None)
                    {
                        var columntype = TypeDetector.SuggestColumnType(field.Value);
                        if (columntype == ColumnType.Text)
                            remainings.Add(s);
                        else
                            colcollection.Add(new AggregateColumn(s, k));
                    }
                }
            }

            {
                AggregateTransformation transform = new AggregateTransformation(colcollection, remainings);
                InsertEditedTransformation(transform, GetActiveTable().SelectedTransformationIndex + 1, true);
            }
        }

        /// <summary>
        /// Does nothing unless the selected step has valid output. Auto uses the detected format
        /// when detection succeeds; otherwise it informs the user and appends an edited step
        /// without a format. Decimal takes the separator from the current culture and appends an
        /// edited step. Date uses the given format. Other kinds add nothing.
        /// </summary>
        public void ConvertColumnDataTypes(List<string> list, DataTypeConversion k, ColumnFormat s)
        {
            if (GetSelectedTransformation().IsOutputValid)
            {
                switch (k)
                {
                    case DataTypeConversion.Auto:
                        Tuple<bool, string> dataset_format = ConvertDataTypes.detectFormats(
                                GetSelectedTransformation().FirstOutput.Dataset, list, k);

                        if (dataset_format.Item1)
                        {
                            ConvertDataTypesTransformation tmpTransform = new ConvertDataTypesTransformation(list, k);
                            tmpTransform.Format = dataset_format.Item2;
                            InsertAfterSelected(tmpTransform);
                        }
                        else
                        {
                            MessageBoxUtil.InformationMessageBox("AutoDetect didn't suceed. Manual rules are:\n DateDMY, DateMDY, DateYMD, DateYDM, Decimal, Money, Integer", null);
                            // Index -1 appends at the table's end rather than after the selection,
                            // and when AutoRun is off the step is not run by itself.
                            InsertEditedTransformation(new ConvertDataTypesTransformation(list, k), -1, true);
                        }

                        break;
                    case DataTypeConversion.Decimal:
                        // A culture whose decimal separator is "," gets Comma; every other culture
                        // gets Dot.
                        DecimalSeparator separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == "," ? DecimalSeparator.Comma : DecimalSeparator.Dot;
                        ConvertDataTypesTransformation transform = new ConvertDataTypesTransformation(list, k);
                        transform.DecimalSeparator = separator;
                        InsertEditedTransformation(transform, -1, true);
                        break;
                    case DataTypeConversion.Date:
                        ConvertDataTypesTransformation transform2;
                        transform2 = new ConvertDataTypesTransformation(list, k);
                        transform2.NumberFormat = s;
                        InsertAfterSelected(transform2);
                        break;
                }
            }
        }

        /// <summary>
        /// k becomes the row count, l selects the bottom rows instead of the top, and m removes
        /// those rows.
        /// </summary>
        public void TrimTableRows(int k, bool l, bool m)
        {
            TrimTableTransformation transform = new TrimTableTransformation();
            transform.RowCount = new TypifiedNumber(k);
            transform.ProcessBottomRows = l;
            transform.RemoveRows = m;
            InsertAfterSelected(transform);
        }

        /// <summary>
        /// Builds a "[column] = literal" condition from the column and the cell's formatted value;
        /// m sets DeleteRowsBelow.
        /// </summary>
        public void TrimRowsByCondition(Column k, Cell l, bool m)
        {
            if (k == null || l == null) return;
            TrimByConditionTransformation transform = new TrimByConditionTransformation();
            transform.Condition = StringUtil.InBrackets(k.Name) + " = " + ConversionHelper.FormatCellLiteral(l, k);
            transform.DeleteRowsBelow = m;
            InsertAfterSelected(transform);
        }

        /// <summary>
        /// Adds a table sourced by a SQL import. A supplied dataset becomes its first output and
        /// the step counts as unedited; without one it is marked edited. The table is placed at a
        /// free position, made unique, and not run immediately.
        /// </summary>
        public void ImportSqlQuery(Query query, string name, Dataset dataset)
        {
            AppActions.GetCurrent().ResetColumnSelection(true);
            ImportSqlTransformation transformation = new ImportSqlTransformation(query);
            if (dataset != null)
            {
                transformation.FirstOutput.Dataset = dataset;
            }
            transformation.IsEdited = dataset == null;
            AddTableFromTransformation(transformation, ConversionHelper.GetFreePosition(GetActiveWorkspace(), null), name, true, false, false);
        }

        /// <summary>
        /// Inserts a clean-up step that removes the one given value from the column; removeSelected
        /// is passed as RemoveSelectedParticularValues.
        /// </summary>
        public void CleanUpValue(string columnName, Cell cell, bool removeSelected)
        {
            if (string.IsNullOrEmpty(columnName) || cell == null)
            {
                return;
            }
            CleanUpTransformation transform;
            CleanUpTransformation cleanUp = new CleanUpTransformation();
            cleanUp.ColumnName = columnName;
            cleanUp.Values = new CellSet(new Cell[] { cell });
            cleanUp.RemoveParticularValues = true;
            cleanUp.RemoveSelectedParticularValues = removeSelected;
            transform = cleanUp;
            InsertAfterSelected(transform);
        }

        #endregion

        #region Tabs and lookup

        /// <summary>
        /// Based on the strip's selected index; the first tab cannot move left.
        /// </summary>
        public bool CanMoveTabLeft()
        {
            return tabStrip.SelectedIndex > 0;
        }

        public bool CanMoveTabRight()
        {
            return tabStrip.SelectedIndex < tabStrip.GetTabs().Count - 1;
        }

        /// <summary>
        /// Moves the selected tab one place left in model and strip, records the move, then
        /// reselects the same container, so the moved tab stays selected.
        /// </summary>
        public void MoveTabLeft()
        {
            TabContainer tabItem = tabStrip.GetSelectedTab();
            Tab tab = tabItem.GetTab();
            ErrorLogger.LogBackward(tab);
            int oldIndex = tabStrip.SelectedIndex;
            int newIndex = tabStrip.SelectedIndex - 1;
            MoveTab(tab, newIndex);
            PushAction(new ShiftTabCommand(this, tab, oldIndex, newIndex));
            MarkChanged();
            SelectTabItem(tabItem);
        }

        public void MoveTabRight()
        {
            TabContainer tabItem = tabStrip.GetSelectedTab();
            Tab tab = tabItem.GetTab();
            ErrorLogger.LogForward(tab);
            int oldIndex = tabStrip.SelectedIndex;
            int newIndex = tabStrip.SelectedIndex + 1;
            MoveTab(tab, newIndex);
            PushAction(new ShiftTabCommand(this, tab, oldIndex, newIndex));
            MarkChanged();
            SelectTabItem(tabItem);
        }

        /// <summary>
        /// At least one tab must remain after removal.
        /// </summary>
        public bool CanRemoveTab()
        {
            return tabStrip.GetSelectedTab() != null && tabStrip.GetTabs().Count > 1;
        }

        /// <summary>
        /// Every workspace is refreshed, not only the visible one, since edits can affect objects
        /// in other tabs.
        /// </summary>
        public void RefreshAllTables()
        {
            foreach (WorkspaceView workspace in GetWorkspaces())
            {
                workspace.OnBecomeVisible();
            }
        }

        internal void AddWorkspaceItem(ChartObjectControl item)
        {
            GetActiveWorkspace().AddShape(item);
        }

        /// <summary>
        /// Passes value to ClearTableContents of every workspace.
        /// </summary>
        public void SetTableSelectionAll(bool value)
        {
            foreach (WorkspaceView workspace in GetWorkspaces())
            {
                workspace.ClearTableContents(value);
            }
        }

        /// <summary>
        /// Shows the result flag exactly on the table controls whose table is the project's result
        /// table.
        /// </summary>
        public void UpdateResultFlags()
        {
            foreach (WorkspaceView workspace in GetWorkspaces())
            {
                foreach (WorkspaceTableControl tableControl in workspace.GetTables())
                {
                    tableControl.ShowResultTableFlag = GetProject().IsResultTable(tableControl.Table);
                }
            }
        }

        public void RefreshObjects()
        {
            foreach (WorkspaceView workspace in GetWorkspaces())
            {
                foreach (WorkspaceObjectControl control in workspace.GetControls())
                {
                    control.Refresh();
                }
            }
        }

        public void RefreshReportStates()
        {
            if (IsReportMode())
            {
                foreach (PdfTabExporter reportDesigner in GetReportDesigners())
                {
                    reportDesigner.RefreshLayout();
                }
            }
        }

        /// <summary>
        /// SingleOrDefault returns null when no container matches and throws when more than one
        /// does.
        /// </summary>
        internal TabContainer FindTabItem(Tab tab)
        {
            return GetTabItems().SingleOrDefault(item => IsTabItemFor(item, tab));
        }

        /// <summary>
        /// Returns the first workspace holding a control for modelObject, or null; several callers
        /// dereference the result directly.
        /// </summary>
        internal WorkspaceView FindWorkspaceForObject(ModelObject modelObject)
        {
            WorkspaceView result = null;
            foreach (WorkspaceView workspace in GetWorkspaces())
            {
                List<WorkspaceObjectControl> controls = workspace.GetControls();
                if (controls.Any(control => IsControlFor(control, modelObject)))
                {
                    result = workspace;
                    break;
                }
            }
            return result;
        }

        internal WorkspaceView FindWorkspaceForTab(Tab tab)
        {
            return GetWorkspaces().SingleOrDefault(workspace => IsWorkspaceFor(workspace, tab));
        }

        internal WorkspaceTableControl FindTableControl(Table table)
        {
            return FindObjectControl(table) as WorkspaceTableControl;
        }

        /// <summary>
        /// Searches each workspace in turn; the first workspace with a matching control wins, and
        /// null means no control was found.
        /// </summary>
        internal WorkspaceObjectControl FindObjectControl(ModelObject modelObject)
        {
            WorkspaceObjectControl control = null;
            foreach (WorkspaceView workspace in GetWorkspaces())
            {
                control = workspace.GetControls().SingleOrDefault(c => IsControlFor(c, modelObject));
                if (control != null)
                {
                    break;
                }
            }
            return control;
        }

        /// <summary>
        /// Collects chart controls for table from every workspace, not just the active one.
        /// </summary>
        internal List<WorkspaceChartControl> FindChartsForTable(Table table)
        {
            List<WorkspaceChartControl> charts = new List<WorkspaceChartControl>();
            foreach (WorkspaceView workspace in GetWorkspaces())
            {
                IEnumerable<WorkspaceChartControl> matching = workspace.GetCharts().Where(chartControl => IsChartFor(chartControl, table));
                if (matching.Any())
                {
                    charts.AddRange(matching);
                }
            }
            return charts;
        }

        internal PdfTabExporter FindReportWorkspace(Tab tab)
        {
            return GetReportDesigners().SingleOrDefault(reportDesigner => IsReportDesignerFor(reportDesigner, tab));
        }

        /// <summary>
        /// Null when the object's tab has no report designer or the designer has no entry for the
        /// object.
        /// </summary>
        internal ReportObjectDesigner FindReportDesignerForObject(ModelObject modelObject)
        {
            ReportObjectDesigner designer = null;
            PdfTabExporter reportDesigner = FindReportWorkspace(modelObject.Tab);
            if (reportDesigner != null)
            {
                return reportDesigner.FindDesigner(modelObject);
            }
            return designer;
        }

        internal ReportObjectDesigner FindReportObjectDesigner(ReportObject reportObject)
        {
            PdfTabExporter reportDesigner = FindReportWorkspace(reportObject.Tab);
            if (reportDesigner != null)
            {
                return reportDesigner.FindObjectDesigner(reportObject);
            }
            return null;
        }

        public Cell GetActiveCell()
        {
            if (GetActiveTableControl() != null)
            {
                return GetActiveTableControl().ActiveCell;
            }
            return null;
        }

        public ColumnFormat GetActiveColumnFormat()
        {
            if (GetActiveTableControl() != null)
            {
                return GetActiveTableControl().ActiveColumnFormat;
            }
            // With no active table, the default value of ColumnFormat is returned.
            return default(ColumnFormat);
        }

        public Table GetActiveTable()
        {
            return GetActiveModelObject() as Table;
        }

        public ModelObject GetActiveModelObject()
        {
            if (GetActiveObjectControl() == null) return null;
            return GetActiveObjectControl().ModelObject;
        }

        public WorkspaceObjectControl GetActiveObjectControl()
        {
            if (GetActiveWorkspace() != null)
            {
                return GetActiveWorkspace().GetSelectedControl();
            }
            return null;
        }

        /// <summary>
        /// Switches to the tab that owns control's workspace before selecting it there. A null
        /// control only clears the selection in the active workspace.
        /// </summary>
        public void SelectObjectControl(WorkspaceObjectControl control)
        {
            if (control != null)
            {
                SelectWorkspace(control.Workspace);
            }
            if (GetActiveWorkspace() != null)
            {
                GetActiveWorkspace().SelectControl(control);
            }
        }

        public WorkspaceTableControl GetActiveTableControl()
        {
            return GetActiveObjectControl() as WorkspaceTableControl;
        }

        public WorkspaceChartControl GetActiveChartControl()
        {
            return GetActiveObjectControl() as WorkspaceChartControl;
        }

        /// <summary>
        /// Null when nothing, or something other than a tab container, is selected in the strip.
        /// </summary>
        internal WorkspaceView GetActiveWorkspace()
        {
            if (tabStrip.SelectedItem != null && tabStrip.SelectedItem is TabContainer)
            {
                return ((TabContainer)tabStrip.SelectedItem).GetWorkspace();
            }
            return null;
        }

        /// <summary>
        /// When no tab owns the workspace, SingleOrDefault yields null and the strip's selection is
        /// set to null.
        /// </summary>
        internal void SelectWorkspace(WorkspaceView workspace)
        {
            SelectTabItem(tabStrip.GetTabs().SingleOrDefault(item => item.GetWorkspace() == workspace));
        }

        internal Tab GetActiveTab()
        {
            if (GetSelectedTabItem() != null)
            {
                return GetSelectedTabItem().GetTab();
            }
            return null;
        }

        internal void SelectTab(Tab tab)
        {
            SelectTabItem(FindTabItem(tab));
        }

        /// <summary>
        /// Direct cast: a selected item that is not a TabContainer throws InvalidCastException,
        /// while null passes through.
        /// </summary>
        internal TabContainer GetSelectedTabItem()
        {
            return (TabContainer)tabStrip.SelectedItem;
        }

        /// <summary>
        /// Skips the assignment when already selected, so no selection-changed handling runs again.
        /// </summary>
        internal void SelectTabItem(TabContainer tabItem)
        {
            if (tabStrip.SelectedItem == tabItem)
            {
                return;
            }
            tabStrip.SelectedItem = tabItem;
        }

        /// <summary>
        /// Selects the previous tab once the properties pane agrees to commit its edits; an
        /// explicit false keeps the current tab.
        /// </summary>
        public void NavigateTabBack()
        {
            if (!tabStrip.CanSelectPrevious())
            {
                return;
            }
            bool? committed = GetPropertiesPane().CommitEditing(false);
            if (committed == false)
            {
                return;
            }
            tabStrip.SelectPrevious();
        }

        public void NavigateTabForward()
        {
            if (!tabStrip.CanSelectNext())
            {
                return;
            }
            bool? committed = GetPropertiesPane().CommitEditing(false);
            if (committed == false)
            {
                return;
            }
            tabStrip.SelectNext();
        }

        public bool HasSelectedColumns()
        {
            return GetActiveTableControl() != null && GetActiveTableControl().HasSelectedColumns;
        }

        public List<Column> GetSelectedColumns()
        {
            if (GetActiveTableControl() != null)
            {
                return GetActiveTableControl().SelectedColumns;
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each call, so callers get a snapshot that later tab changes do not
        /// alter.
        /// </summary>
        internal List<WorkspaceView> GetWorkspaces()
        {
            return tabStrip.GetTabs().Select(item => item.GetWorkspace()).ToList();
        }

        internal List<PdfTabExporter> GetReportDesigners()
        {
            return tabStrip.GetTabs().Select(item => item.GetReportDesigner()).ToList();
        }

        internal List<TabContainer> GetTabItems()
        {
            return tabStrip.GetTabs().Cast<TabContainer>().ToList();
        }

        /// <summary>
        /// Selects the control for modelObject and returns false only when pending property edits
        /// cannot be committed; an object that is already active returns true at once.
        /// </summary>
        public bool ActivateObject(ModelObject modelObject)
        {
            if (IsReportMode())
            {
                AppActions.GetCurrent().ResetColumnSelection();
            }
            if (GetActiveModelObject() == modelObject)
            {
                return true;
            }
            bool? committed = GetPropertiesPane().CommitEditing(true);
            if (committed == false)
            {
                return false;
            }
            SelectObjectControl(FindObjectControl(modelObject));
            return true;
        }

        public void ClearTabs()
        {
            tabStrip.CloseAllTabs();
        }

        public void DeselectWorkspaceObject()
        {
            if (GetActiveWorkspace() != null)
            {
                GetActiveWorkspace().ResetControlState();
            }
        }

        /// <summary>
        /// Left needs any tables in the active workspace, while right needs valid ones.
        /// </summary>
        public bool CanScrollWorkspaceLeft()
        {
            return GetActiveWorkspace() != null && GetActiveWorkspace().HasTables();
        }

        public bool CanScrollWorkspaceRight()
        {
            return GetActiveWorkspace() != null && GetActiveWorkspace().HasValidTables();
        }

        /// <summary>
        /// Calls RefreshControls on the active workspace and marks the project changed; it assumes
        /// a workspace is active.
        /// </summary>
        public void ScrollWorkspaceLeft()
        {
            GetActiveWorkspace().RefreshControls();
            MarkChanged();
        }

        /// <summary>
        /// Calls ApplyControlLayout on the active workspace and marks the project changed.
        /// </summary>
        public void ScrollWorkspaceRight()
        {
            GetActiveWorkspace().ApplyControlLayout();
            MarkChanged();
        }

        /// <summary>
        /// Adds table to its own tab's workspace and the model, then selects it. With restore set,
        /// dependents are invalidated, and a report object the table still has and that was not
        /// removed is put back into the designer. That path returns before the report-mode page
        /// refresh.
        /// </summary>
        public void AddTableToWorkspace(Table table, bool restore)
        {
            TabContainer tabItem = FindTabItem(table.Tab);
            WorkspaceTableControl tableControl = tabItem.GetWorkspace().AddTable(table, true);
            MorphUtil.AddTable(table.Tab, table);
            tableControl.UpdateLayout();
            RefreshAllTables();
            AppActions.RefreshLayout();
            if (restore)
            {
                ModelServices.InvalidateDependentTransformations(GetProject(), table.SourceTransformation);
            }
            RefreshTransformationButtons();
            tabItem.GetWorkspace().SelectTable(tableControl);
            if (restore && !table.IsReportObjectRemoved && table.ReportObject != null)
            {
                tabItem.GetReportDesigner().AddReportObject((ReportObject)table.ReportObject, true);
                return;
            }
            if (IsReportMode())
            {
                tabItem.GetReportDesigner().RefreshPages();
            }
        }

        /// <summary>
        /// Removes table's control, its live report object and the model entry, refreshes
        /// everything, and then selects the last remaining control in that workspace, if any.
        /// </summary>
        public void RemoveTableFromWorkspace(Table table)
        {
            TabContainer tabItem = FindTabItem(table.Tab);
            WorkspaceObjectControl control = tabItem.GetWorkspace().FindControl(table);
            tabItem.GetWorkspace().RemoveControl(control);
            if (!table.IsReportObjectRemoved && table.ReportObject != null)
            {
                tabItem.GetReportDesigner().RemoveReportObject((ReportObject)table.ReportObject);
            }
            MorphUtil.RemoveTable(GetProject(), table);
            RefreshTransformationButtons();
            RefreshObjects();
            RefreshAllTables();
            AppActions.RefreshLayout();
            if (ListHelper.HasItems(tabItem.GetWorkspace().GetControls()))
            {
                tabItem.GetWorkspace().SelectControl(tabItem.GetWorkspace().GetControls().Last());
            }
            AppActions.GetCurrent().RefreshCommands();
        }

        /// <summary>
        /// Chart counterpart of AddTableToWorkspace, without invalidating dependents on restore.
        /// </summary>
        public void AddChartToWorkspace(Chart chart, bool restore)
        {
            TabContainer tabItem = FindTabItem(chart.Tab);
            WorkspaceChartControl chartControl = tabItem.GetWorkspace().AddChart(chart, true);
            MorphUtil.AddChart(chart.Tab, chart);
            chartControl.UpdateLayout();
            RefreshAllTables();
            tabItem.GetWorkspace().SelectControl(chartControl);
            chartControl.Refresh();
            if (restore && !chart.IsReportObjectRemoved && chart.ReportObject != null)
            {
                tabItem.GetReportDesigner().AddReportObject((ReportObject)chart.ReportObject, true);
                return;
            }
            if (IsReportMode())
            {
                tabItem.GetReportDesigner().RefreshPages();
            }
        }

        /// <summary>
        /// Chart counterpart of RemoveTableFromWorkspace.
        /// </summary>
        public void RemoveChartFromWorkspace(Chart chart)
        {
            TabContainer tabItem = FindTabItem(chart.Tab);
            WorkspaceObjectControl control = tabItem.GetWorkspace().FindControl(chart);
            tabItem.GetWorkspace().RemoveControl(control);
            if (!chart.IsReportObjectRemoved && chart.ReportObject != null)
            {
                tabItem.GetReportDesigner().RemoveReportObject((ReportObject)chart.ReportObject);
            }
            MorphUtil.RemoveChart(GetProject(), chart);
            RefreshAllTables();
            if (ListHelper.HasItems(tabItem.GetWorkspace().GetControls()))
            {
                tabItem.GetWorkspace().SelectControl(tabItem.GetWorkspace().GetControls().Last());
            }
        }

        /// <summary>
        /// Moves an object and its existing control to another tab. Source and target containers
        /// are looked up before MorphUtil.MoveToTab changes the object's tab, and the same control
        /// instance is removed from one workspace and added to the other.
        /// </summary>
        public void MoveObjectToTab(ModelObject modelObject, Tab tab)
        {
            TabContainer sourceItem = FindTabItem(modelObject.Tab);
            TabContainer targetItem = FindTabItem(tab);
            WorkspaceObjectControl control = FindObjectControl(modelObject);
            sourceItem.GetWorkspace().RemoveControl(control);
            if (!modelObject.IsReportObjectRemoved && modelObject.ReportObject != null)
            {
                sourceItem.GetReportDesigner().RemoveReportObject((ReportObject)modelObject.ReportObject);
            }
            MorphUtil.MoveToTab(modelObject, tab);
            targetItem.GetWorkspace().AddControl(control);
            RefreshAllTables();
            SelectObjectControl(control);
            if (IsReportMode())
            {
                targetItem.GetReportDesigner().RefreshPages();
            }
        }

        /// <summary>
        /// Adds a model tab at index and a matching container in the current report mode, then
        /// wires it. index -1 appends.
        /// </summary>
        public void InsertTab(Tab tab, int index)
        {
            MorphUtil.AddTab(GetProject(), tab, index);
            TabContainer tabItem = new TabContainer(this, tab, IsReportMode());
            tabItem.SetContextMenu((ContextMenu)FindResource("TabContextMenu"));
            tabStrip.InsertTab(tabItem, index, true);
            AttachTab(tabItem, tab);
            RefreshAllTables();
            AppActions.RefreshLayout();
            if (IsReportMode())
            {
                tabItem.GetReportDesigner().RefreshLayout();
            }
            if (GetProject().AutoRun)
            {
                AutoRunService.RunAll();
            }
        }

        /// <summary>
        /// Detaches the handlers that AttachTab wired before removing the container and the model
        /// tab. The new delegates match the attached ones because delegates with the same target
        /// and method compare equal.
        /// </summary>
        public void RemoveTab(Tab tab)
        {
            TabContainer tabItem = FindTabItem(tab);
            WorkspaceView workspace = tabItem.GetWorkspace();
            workspace.RemoveSelectionChangingHandler(new SelectionChangingHandler(OnWorkspaceSelectionChanging));
            workspace.RemoveChangedHandler(new EventHandler(OnWorkspaceChanged));
            workspace.RemoveRenamingHandler(new RenamingHandler(OnObjectRenaming));
            workspace.RemoveRenamedHandler(new EventHandler(OnObjectRenamed));
            workspace.RemoveItemDroppedHandler(new ItemDroppedHandler(OnItemDropped));
            PdfTabExporter reportDesigner = tabItem.GetReportDesigner();
            reportDesigner.RemoveSelectionChangingHandler(new SelectionChangingHandler(OnReportSelectionChanging));
            reportDesigner.RemoveChangedHandler(new EventHandler(OnReportChanged));
            reportDesigner.RemoveItemHandler(new ItemEventHandler(OnReportItemEvent));
            tabStrip.RemoveTab(tabItem, true);
            MorphUtil.RemoveTab(GetProject(), tab);
            RefreshAllTables();
            AppActions.RefreshLayout();
        }

        /// <summary>
        /// Model order changes first, then the strip's.
        /// </summary>
        public void MoveTab(Tab tab, int index)
        {
            MorphUtil.MoveTab(GetProject(), tab, index);
            TabContainer tabItem = FindTabItem(tab);
            tabStrip.MoveTab(tabItem, index);
        }

        /// <summary>
        /// The model rename runs first; if it throws, the tab title is left unchanged.
        /// </summary>
        public void RenameTab(Tab tab, string name)
        {
            MorphUtil.RenameTab(GetProject(), tab, name);
            FindTabItem(tab).SetTitle(name);
            RefreshAllTables();
        }

        /// <summary>
        /// Renames in the model, then updates the control title, the report content and the step
        /// buttons, which may show the names of referenced tables.
        /// </summary>
        public void RenameObject(ModelObject modelObject, string name)
        {
            MorphUtil.RenameModelObject(GetProject(), modelObject, name);
            FindObjectControl(modelObject).Title = name;
            ReportObjectDesigner designer = FindReportDesignerForObject(modelObject);
            if (designer != null)
            {
                designer.RefreshContent();
            }
            RefreshTransformationButtons();
            RefreshAllTables();
            AppActions.RefreshLayout();
        }

        /// <summary>
        /// Drops the step selection and switches the properties pane to table selection.
        /// </summary>
        public void ResetPropertiesState()
        {
            SetTransformationSelected(false);
            GetPropertiesPane().ShowTableSelection();
        }

        #endregion

        #region Clipboard

        /// <summary>
        /// Serializes the active table or chart to XML under an element named after its runtime
        /// type, which PasteObjectFromClipboard passes to ModelObject.Create, and places it on the
        /// clipboard under a private format. Failures are logged and reported.
        /// </summary>
        public void CopyObjectToClipboard()
        {
            if (GetActiveModelObject() == null)
            {
                return;
            }
            try
            {
                XDocument document = new XDocument();
                document.Add(GetActiveModelObject().Save(GetActiveModelObject().GetType().Name));
                string info = document.ToString();
                ConversionHelper.SetClipboardData(ResourceStrings.Get(-272388897), info);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, "Error copying objects to clipboard.");
                MessageBoxUtil.ErrorMessageBox("Error copying objects to clipboard.\n\nDetails: " + e.Message, null);
            }
        }

        public bool ClipboardHasObject()
        {
            return Clipboard.ContainsData(ResourceStrings.Get(-272388897));
        }

        /// <summary>
        /// Recreates a copied table or chart at pos on the active tab, under a name unique in the
        /// project. References to source or second tables are matched by name against existing
        /// tables, and names with no match keep whatever reference was read from the XML. Anything
        /// that is not a Table is treated as a Chart.
        /// </summary>
        public void PasteObjectFromClipboard(Point pos)
        {
            if (!ClipboardHasObject()) return;

            try
            {
                XDocument document = XDocument.Parse(Clipboard.GetData(ResourceStrings.Get(-272388897)).ToString());

                ModelObject modelObject = ModelObject.Create(document.Root.Name.LocalName);

                modelObject.Read(document.Root);

                if (modelObject != null)
                {
                    modelObject.Name = MorphUtil.GetUniqueName(modelObject.Name, GetProject().ModelObjects.Select(o => o.Name));
                    modelObject.Left = pos.X;
                    modelObject.Top = pos.Y;
                    modelObject.Tab = GetActiveWorkspace().GetActiveTab();
                    ErrorLogger.Log(modelObject, GetActiveWorkspace().GetActiveTab());

                    // Derive steps, chart steps and two-input steps are the kinds that refer to
                    // another table by name.
                    foreach (TransformationBase transformation in modelObject.Transformations)
                    {
                        if (transformation is DeriveTableTransformation)
                        {
                            DeriveTableTransformation deriveTransformation = (DeriveTableTransformation)transformation;
                            Table sourceTable = GetProject().ModelObjects.FindTableByKey(deriveTransformation.SourceTableName);
                            if (sourceTable != null)
                            {
                                deriveTransformation.SourceTable = sourceTable;
                            }
                        }
                        else if (transformation is ChartTransformation)
                        {
                            ChartTransformation chartTransformation = (ChartTransformation)transformation;
                            Table sourceTable = GetProject().ModelObjects.FindTableByKey(chartTransformation.Chart.SourceTableName);
                            if (sourceTable != null)
                            {
                                chartTransformation.Chart.SourceTable = sourceTable;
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

                    if (modelObject is Table)
                    {
                        Table table = (Table)modelObject;
                        AddTableToWorkspace(table, false);
                        PushAction(new PasteTableCommand(this, table));
                    }
                    else
                    {
                        Chart chart = (Chart)modelObject;
                        AddChartToWorkspace(chart, false);
                        PushAction(new PasteChartCommand(this, chart));
                    }

                    MarkChanged();

                    if (GetProject().AutoRun)
                    {
                        AutoRunService.RunAll();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, (string)null);
                MessageBoxUtil.ErrorMessageBox("Error parsing object from clipboard.\n\nDetails: " + ex.Message, null);
            }
        }

        /// <summary>
        /// A non-null selection implies an active table control, so GetActiveTable() is not null
        /// here; the source step cannot be copied.
        /// </summary>
        public bool CanCopyTransformation()
        {
            return GetSelectedTransformation() != null && GetSelectedTransformation() != GetActiveTable().SourceTransformation;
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
                string info = document.ToString();
                ConversionHelper.SetClipboardData(ResourceStrings.Get(-272388941), info);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, ResourceStrings.Get(-272395438));
                MessageBoxUtil.ErrorMessageBox("Error copying objects to clipboard.\n\nDetails: " + e.Message, null);
            }
        }

        public bool ClipboardHasTransformation()
        {
            return GetActiveTable() != null && Clipboard.ContainsData(ResourceStrings.Get(-272388941));
        }

        /// <summary>
        /// Pastes a copied step into the active table. index -1 appends after the last step; any
        /// other index inserts after that position. Example: index 2 inserts at 3. The step is
        /// added without validation and then recorded for undo.
        /// </summary>
        public void PasteTransformation(int index)
        {
            if (!ClipboardHasTransformation())
            {
                return;
            }
            try
            {
                XElement element = XDocument.Parse(Clipboard.GetData(ResourceStrings.Get(-272388941)).ToString()).Root;
                TransformationBase transformation = TransformationBase.Create(element.Name.ToString());
                transformation.Read(element);
                if (transformation != null)
                {
                    if (index == -1)
                    {
                        index = GetActiveTable().Transformations.Count;
                    }
                    else
                    {
                        index++;
                    }
                    ErrorLogger.Log(transformation, GetActiveTable(), index);
                    if (transformation.InputCount == 2)
                    {
                        Table secondTable = GetProject().ModelObjects.FindTableByKey(transformation.SecondTableName);
                        if (secondTable != null)
                        {
                            // A second input that is the target table itself, or that would create
                            // a cycle, is dropped and its name cleared instead of linked.
                            if (GetActiveTable() == secondTable || MorphUtil.IsTableCyclicallyDependent(GetActiveTable(), secondTable))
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
                    AddTransformationsToTable(GetActiveTable(), new List<TransformationBase> { transformation }, index, true, false);
                }
                PushAction(new PasteTransformationCommand(this, transformation, index));
                MarkChanged();
                if (GetProject().AutoRun)
                {
                    AutoRunService.RunAll();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, (string)null);
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.Get(-272395404) + ex.Message, null);
            }
        }

        /// <summary>
        /// Serializes the whole active tab. Report images are first stored as Base64 text so they
        /// survive the XML round trip; an image that is not a BitmapImage makes the cast throw, and
        /// the catch block reports it.
        /// </summary>
        public void CopyTableToClipboard()
        {
            if (GetActiveTab() == null)
            {
                return;
            }
            try
            {
                string info;
                foreach (ReportImage image in GetActiveTab().ReportObjects.OfType<ReportImage>())
                {
                    if (image.Image != null)
                    {
                        image.SerializedImage = Convert.ToBase64String(ReportImage.ConvertToBytes((BitmapImage)image.Image));
                    }
                }
                XDocument document = new XDocument();
                document.Add(GetActiveTab().Save(ResourceStrings.Get(-272401252)));
                info = document.ToString();
                ConversionHelper.SetClipboardData(ResourceStrings.Get(-272395503), info);
            }
            catch (Exception e)
            {
                ErrorLogger.Log(e, ResourceStrings.Get(-272395507));
                MessageBoxUtil.ErrorMessageBox("Error copying objects to clipboard.\n\nDetails: " + e.Message, null);
            }
        }

        public bool ClipboardHasTable()
        {
            return Clipboard.ContainsData(ResourceStrings.Get(-272395503));
        }

        /// <summary>
        /// Pastes a copied tab in front of the tab position. The tab and each object get names
        /// unique in the project, and references inside the pasted tab resolve to the pasted copies
        /// first and to existing project objects otherwise. Report images are decoded from Base64
        /// before the tab is inserted and selected.
        /// </summary>
        public void PasteTableFromClipboard(Tab position)
        {
            if (!ClipboardHasTable())
            {
                return;
            }
            try
            {
                XDocument document = XDocument.Parse(Clipboard.GetData(ResourceStrings.Get(-272395503)).ToString());
                Tab tab = new Tab();
                tab.Read(document.Root);
                tab.Name = MorphUtil.GetUniqueName(tab.Name, GetProject().Tabs.Select(t => t.Name));
                // Keyed by each object's original name, since the pasted XML refers to other
                // objects by those names.
                Dictionary<string, ModelObject> pastedObjects = new Dictionary<string, ModelObject>();
                List<string> names = GetProject().ModelObjects.Select(o => o.Name).ToList();
                foreach (ModelObject modelObject in tab.ModelObjects)
                {
                    string uniqueName = MorphUtil.GetUniqueName(modelObject.Name, names);
                    pastedObjects.Add(modelObject.Name, modelObject);
                    modelObject.Name = uniqueName;
                    // Names assigned in this paste join the list, so two pasted objects cannot get
                    // the same new name.
                    names.Add(uniqueName);
                }
                foreach (ModelObject modelObject in tab.ModelObjects)
                {
                    foreach (TransformationBase transformation in modelObject.Transformations)
                    {
                        if (transformation is DeriveTableTransformation)
                        {
                            DeriveTableTransformation deriveTransformation = (DeriveTableTransformation)transformation;
                            if (pastedObjects.ContainsKey(deriveTransformation.SourceTableName))
                            {
                                deriveTransformation.SourceTable = (Table)pastedObjects[deriveTransformation.SourceTableName];
                            }
                            else
                            {
                                deriveTransformation.SourceTable = GetProject().ModelObjects.FindTableByKey(deriveTransformation.SourceTableName);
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
                    // The model object is linked back to its report object, so both sides agree.
                    reportObject.ModelObject.ReportObject = reportObject;
                }
                foreach (ReportImage image in tab.ReportObjects.OfType<ReportImage>())
                {
                    if (!string.IsNullOrEmpty(image.SerializedImage))
                    {
                        image.Image = (ImageSource)image.ToImage(Convert.FromBase64String(image.SerializedImage));
                    }
                }
                // When position has no container, IndexOf returns -1 and the tab is appended.
                InsertTab(tab, tabStrip.Items.IndexOf(FindTabItem(position)));
                PushAction(new PasteTabCommand(this, tab));
                SelectTab(tab);
                ErrorLogger.LogMoveLeft(tab);
                MarkChanged();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, (string)null);
                MessageBoxUtil.ErrorMessageBox("Error parsing object from clipboard.\n\nDetails: " + ex.Message, null);
            }
        }

        #endregion

        #region Reports

        public bool IsReportMode()
        {
            return isReportMode;
        }

        /// <summary>
        /// Setting the current value again does nothing; otherwise every tab container switches
        /// mode.
        /// </summary>
        public void SetReportMode(bool value)
        {
            if (isReportMode == value)
            {
                return;
            }
            isReportMode = value;
            GetTabItems().ForEach(new Action<TabContainer>(ApplyReportMode));
        }

        private void ApplyReportMode(TabContainer tabItem)
        {
            tabItem.SetReportMode(isReportMode);
        }

        /// <summary>
        /// The dialog edits the project's page setup in place, so a clone taken beforehand tells
        /// whether anything changed; report views refresh whenever the dialog is confirmed, but the
        /// project is marked changed only on a real difference.
        /// </summary>
        public void EditPageSetup()
        {
            PageSetup pageSetup = GetProject().PageSetup.Clone();
            if (PageSetupDialog.EditPageSetup(GetProject().PageSetup))
            {
                if (!pageSetup.Equals(GetProject().PageSetup))
                {
                    MarkChanged();
                }
                RefreshReportStates();
            }
        }

        public void TogglePageBorders()
        {
            GetProject().ShowPageBorders = !GetProject().ShowPageBorders;
            MarkChanged();
            RefreshReportStates();
        }

        /// <summary>
        /// Adds a report object to the selected tab only in report mode with an active designer; a
        /// given position overrides the object's own coordinates after the undo command has been
        /// pushed.
        /// </summary>
        public void AddReportObject(ReportObject reportObject, Point? position, bool select)
        {
            if (GetActiveReportDesigner() != null && reportObject != null)
            {
                ErrorLogger.Log(reportObject, GetSelectedTabItem().GetTab());
                PushAction(new AddReportObjectCommand(this, reportObject));
                if (position.HasValue)
                {
                    reportObject.Left = position.Value.X;
                    reportObject.Top = position.Value.Y;
                }
                AddReportObjectToTab(reportObject, GetSelectedTabItem().GetTab(), select);
                MarkChanged();
            }
        }

        public bool HasReportObject()
        {
            return GetSelectedReportObject() != null;
        }

        public void RemoveSelectedReportObject()
        {
            RemoveReportObject(GetSelectedReportObject());
        }

        /// <summary>
        /// Records removal for undo, flags the linked model object as removed from the report, and
        /// removes the report object from its tab and designer. A null object does nothing.
        /// </summary>
        public void RemoveReportObject(ReportObject reportObject)
        {
            if (reportObject != null)
            {
                ErrorLogger.Log(reportObject);
                PushAction(new RemoveReportObjectCommand(this, reportObject));
                if (reportObject is ReportModelObject)
                {
                    ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved = true;
                }
                RemoveReportObjectFromTab(reportObject);
                MarkChanged();
            }
        }

        /// <summary>
        /// Null outside report mode, so every report-object method here does nothing in workspace
        /// mode.
        /// </summary>
        internal PdfTabExporter GetActiveReportDesigner()
        {
            if (IsReportMode() && tabStrip.SelectedItem != null && tabStrip.SelectedItem is TabContainer)
            {
                return ((TabContainer)tabStrip.SelectedItem).GetReportDesigner();
            }
            return null;
        }

        internal void SelectReportDesigner(PdfTabExporter reportDesigner)
        {
            if (IsReportMode())
            {
                SelectTabItem(tabStrip.GetTabs().SingleOrDefault(item => item.GetReportDesigner() == reportDesigner));
            }
        }

        internal ReportObject GetSelectedReportObject()
        {
            if (GetActiveReportDesigner() != null)
            {
                return GetActiveReportDesigner().GetSelectedReportObject();
            }
            return null;
        }

        internal void SelectReportObject(ReportObject reportObject)
        {
            if (GetActiveReportDesigner() != null)
            {
                GetActiveReportDesigner().SelectReportObject(reportObject);
            }
        }

        /// <summary>
        /// Adds to the model tab and its designer, and clears the linked model object's removed
        /// flag, so later restores add it again.
        /// </summary>
        public void AddReportObjectToTab(ReportObject reportObject, Tab tab, bool select)
        {
            tab.ReportObjects.Add(reportObject);
            FindReportWorkspace(tab).AddReportObject(reportObject, select);
            if (reportObject is ReportModelObject)
            {
                ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved = false;
            }
        }

        /// <summary>
        /// Sets the removed flag, which AddTableToWorkspace, AddChartToWorkspace and the derive and
        /// merge code check before re-adding report objects.
        /// </summary>
        public void RemoveReportObjectFromTab(ReportObject reportObject)
        {
            reportObject.Tab.ReportObjects.Remove(reportObject);
            FindReportWorkspace(reportObject.Tab).RemoveReportObject(reportObject);
            if (reportObject is ReportModelObject)
            {
                ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved = true;
            }
        }

        #endregion

        #region Context menu

        private void OnTabContextMenuOpened(object sender, RoutedEventArgs e)
        {
            // Enables the menu entries from the current state each time the menu opens: the two
            // move entries, the paste entry from the clipboard check, and the import entry from
            // CanRemoveTab.
            ContextMenu cm = (ContextMenu)sender;
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(cm, "MoveSelectedTabLeftMenuItem")).IsEnabled = CanMoveTabLeft();
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(cm, "MoveSelectedTabRightMenuItem")).IsEnabled = CanMoveTabRight();
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(cm, "PasteObjectFromClipboard")).IsEnabled = ClipboardHasTable();
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(cm, "ImportTabFromClipboardMenuItem")).IsEnabled = CanRemoveTab();
        }

        private void OnAddTabClick(object sender, RoutedEventArgs e)
        {
            tabStrip.AddNewTab();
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
            CopyTableToClipboard();
        }

        private void OnPasteTabClick(object sender, RoutedEventArgs e)
        {
            // The pasted tab goes in at the active tab's position.
            PasteTableFromClipboard(GetActiveTab());
        }

        private void OnRemoveTabClick(object sender, RoutedEventArgs e)
        {
            tabStrip.RemoveSelectedTab();
        }

        #endregion

        #region Events

        protected void OnItemCommandRaised(SelectionChangingArgs e)
        {
            // The null-conditional invoke skips raising when nothing is subscribed.
            ItemCommandRaised?.Invoke(this, e);
        }

        protected void OnContentChanged()
        {
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnItemActionRaised(SelectionChangingArgs e)
        {
            ItemActionRaised?.Invoke(this, e);
        }

        protected void OnItemRemoving(SelectionChangingArgs e)
        {
            ItemRemoving?.Invoke(this, e);
        }

        protected void OnPanelEventRaised(FileDroppedArgs e)
        {
            PanelEventRaised?.Invoke(this, e);
        }

        protected void OnObjectEventRaised(ItemEventArgs e)
        {
            ObjectEventRaised?.Invoke(this, e);
        }

        #endregion
    }
}
