using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Controls;
using Morph.Controls.Transformations;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Thumbnails;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.FSContracts;

namespace Views
{
  /// <summary>
  /// Interaction logic for MorphApp.xaml
  /// </summary>
  internal sealed partial class MorphApp : UserControl
  {
    /// <summary>
    /// Replaced in LoadProject by a new view model for the loaded project. PushCommand, CanUndo and
    /// CanRedo all go through it, and PushCommand uses it without a null check.
    /// </summary>
    private ProjectViewModel viewModel;
    /// <summary>
    /// Set from outside through SetSidePanel; tab loading, selection, and most edit paths call into
    /// it without checking for null.
    /// </summary>
    private WorkspaceHost sidePanel;
    /// <summary>
    /// Set from outside through SetTableToolbar; used for status bar, warning and error counts,
    /// panel activation and split layout.
    /// </summary>
    private MainWindow tableToolbar;
    private Project project;
    /// <summary>
    /// The workspace view that SetDetailMode maximizes on entering detail mode; cleared back to
    /// null on leaving, so it is non-null only while detail mode is on.
    /// </summary>
    private WorkspaceView editingPanel;
    /// <summary>
    /// Detail mode is kept only while the affected object stays maximized: many methods below call
    /// SetDetailMode(false) unless the table or chart they touch has state Maximized.
    /// </summary>
    private bool detailMode;
    /// <summary>
    /// While true, every tab item is locked and report editors are active: GetReportPanel,
    /// RefreshPages and the report-layout refreshes in the add and remove paths only act in this
    /// state.
    /// </summary>
    private bool locked;
    /// <summary>
    /// Captured, together with lastTableControl, just before an action is inserted or edited, so
    /// the run-finished callback in the constructor can restore that control's scroll offset for
    /// that action.
    /// </summary>
    private ActionBase lastAction;
    private WorkspaceTableControl lastTableControl;

    #region Events
    /// <summary>
    /// Cancelable; raised when the tab list, a workspace view's selection or a report editor's
    /// object is about to change, so a subscriber can set Cancel to stop the change.
    /// </summary>
    public event CancelObjectEventHandler TabChanging;

    /// <summary>
    /// Raised after a tab is selected, a workspace selection changes or a report editor reports a
    /// change.
    /// </summary>
    public event EventHandler TabsChanged;

    /// <summary>
    /// Cancelable; raised when the tab list starts copying a tab.
    /// </summary>
    public event CancelObjectEventHandler ObjectCopying;

    /// <summary>
    /// Cancelable; raised before a tab is deleted, and a cancel here also keeps the remove command
    /// off the undo history.
    /// </summary>
    public event CancelObjectEventHandler ObjectDeleting;

    /// <summary>
    /// Raised when content is dropped on a workspace view; the drop's pointer arguments are passed
    /// on unchanged.
    /// </summary>
    public event ContentDroppedEventHandler TabCommandRequested;

    /// <summary>
    /// Raised after a report editor paints an object, right after the project is marked changed.
    /// </summary>
    public event ObjectEventHandler ObjectSelected;
    #endregion

    public MorphApp()
    {
      InitializeComponent();

      // After every run, puts the table control that was active before the last insert or edit
      // back to the scroll offset it had recorded for that action.
      AutoRunController.RegisterRunFinished(new System.Action(() =>
      {
        // Nothing was inserted or edited yet, so there is no position to restore.
        if (lastTableControl == null || lastAction == null)
          return;
        // Only actions the control has stored an offset for are restored; an action with no entry
        // leaves the scroll position as the run left it.
        if (lastTableControl.ActionScrollOffsets.ContainsKey(lastAction))
          lastTableControl.SetScrollOffset(lastTableControl.ActionScrollOffsets[lastAction]);
      }));
    }

    public ProjectViewModel GetViewModel()
    {
      return viewModel;
    }

    private void SetViewModel(ProjectViewModel value)
    {
      viewModel = value;
    }

    public WorkspaceHost GetSidePanel()
    {
      return sidePanel;
    }

    public void SetSidePanel(WorkspaceHost value)
    {
      sidePanel = value;
    }

    public MainWindow GetTableToolbar()
    {
      return tableToolbar;
    }

    public void SetTableToolbar(MainWindow value)
    {
      tableToolbar = value;
    }

    public Project GetProject()
    {
      return project;
    }

    /// <summary>
    /// The project is assigned first because LoadTabs reads it through GetProject, and the new view
    /// model is built only after the tabs are loaded.
    /// </summary>
    public void LoadProject(Project value)
    {
      project = value;
      LoadTabs();
      SetViewModel(new ProjectViewModel(project));
      // Windows detached from the previous project are closed once the new project is in place.
      DetachedWindows.CloseExisting();
    }

    #region Tab list handlers

    /// <summary>
    /// Fills the requested name for a new tab from the project's existing tabs.
    /// </summary>
    private void TabListBox_NewTabNameRequested(object sender, ValueChangedEventArgs e)
    {
      e.Value = UniqueNameGenerator.NewTabName(GetProject());
    }

    private void TabListBox_TabCopying(object sender, CancelObjectEventArgs e)
    {
      OnObjectCopying(e);
    }

    /// <summary>
    /// The tab list has already created the sheet item; here a model Tab is built from the item's
    /// name, added to the project at index -1 (the end), and bound to the item before the sheet's
    /// handlers are hooked.
    /// </summary>
    private void TabListBox_TabAdded(object sender, ObjectEventArgs e)
    {
      try
      {
        SheetObject item = (SheetObject)e.Object;
        // Each sheet item gets the same shared context menu resource that LoadTabs and InsertTab
        // use.
        item.SetContextMenu((ContextMenu)FindResource("TabListViewContextMenu"));
        Tab tab = new Tab(item.GetName());
        UniqueNameGenerator.AddTab(GetProject(), tab, -1);
        item.SetTab(tab);
        item.SetOwner(this);
        // New items follow the current locked state so that they match the tab items already
        // present.
        item.SetLocked(IsLocked());
        ActivityLog.TabAdded(tab);
        // InitializeSheet reads tab.Tables and tab.Charts, so it must run after the tab is bound
        // to the item.
        InitializeSheet(item, tab);
        PushCommand(new AddTabCommand(this, tab));
        MarkChanged();
      }
      catch (Exception ex)
      {
        // Any failure while adding is reported through HandleError with a fixed message, and the
        // steps done so far are not rolled back.
        AppServices.HandleError(ex, StringTable.Lookup(1419689777));
      }
    }

    private void TabListBox_TabDeleting(object sender, CancelObjectEventArgs e)
    {
      // Subscribers of ObjectDeleting may cancel; in that case no command is pushed and the
      // deletion stops.
      OnObjectDeleting(e);
      if (e.Cancel)
        return;
      SheetObject item = (SheetObject)e.Object;
      // The index is taken while the item is still in the list, so the remove command knows where
      // the tab sat.
      PushCommand(new RemoveTabCommand(this, item.GetTab(), tabListBox.Items.IndexOf(item)));
    }

    private void TabListBox_TabDeleted(object sender, ObjectEventArgs e)
    {
      try
      {
        SheetObject item = (SheetObject)e.Object;
        // Detaching the shared context menu from the removed item.
        item.SetContextMenu(null);
        Tab tab = item.GetTab();
        ActivityLog.TabRemoved(tab);
        UniqueNameGenerator.RemoveTab(GetProject(), tab);
        UpdateTableViews();
        MarkChanged();
        // Removing a tab can change what the remaining objects compute, so with AutoRun on the
        // whole project runs again.
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419689923));
      }
    }

    /// <summary>
    /// Renames both model and tab item through RenameTab; if that throws, the rename is cancelled
    /// through e.Cancel and the error is shown, so the tab keeps its old name.
    /// </summary>
    private void TabListBox_TabRenaming(object sender, ActionArgs e)
    {
      try
      {
        Tab tab = ((SheetObject)e.Object).GetTab();
        RenameTab(tab, e.GetNewName());
        ActivityLog.TabRenamed(e.GetOldName(), e.GetNewName());
        // The command gets both old and new names so it can switch between them.
        PushCommand(new RenameTabCommand(this, tab, e.GetOldName(), e.GetNewName()));
      }
      catch (Exception ex)
      {
        ActivityLog.LogError(ex, null);
        e.Cancel = true;
        MessageService.ShowError(ex.Message, null);
      }
    }

    /// <summary>
    /// Marking changed happens here, after the tab list confirms the rename, not in the renaming
    /// handler.
    /// </summary>
    private void TabListBox_TabRenamed(object sender, ObjectEventArgs e)
    {
      MarkChanged();
    }

    /// <summary>
    /// The tab list packs the move as a tuple of the sheet item, the index it came from and the
    /// index it went to.
    /// </summary>
    private void TabListBox_TabMoved(object sender, ObjectEventArgs e)
    {
      try
      {
        Tuple<SheetObject, int, int> move = (Tuple<SheetObject, int, int>)e.Object;
        Tab tab = move.Item1.GetTab();
        int fromIndex = move.Item2;
        int toIndex = move.Item3;
        ActivityLog.TabMoved(tab, fromIndex, toIndex);
        // Only the project's tab order is updated here; the tab list has already moved the item.
        UniqueNameGenerator.MoveTab(GetProject(), tab, toIndex);
        PushCommand(new MoveTabCommand(this, tab, fromIndex, toIndex));
        MarkChanged();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419689938));
      }
    }

    private void TabListBox_TabChanging(object sender, CancelObjectEventArgs e)
    {
      OnTabChanging(e);
    }

    /// <summary>
    /// Keeps the project's SelectedTab in step with the tab list, clears the object selection in
    /// the newly shown panel, and refreshes its charts once.
    /// </summary>
    private void TabListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Nothing else may be selected, or a non-sheet item, so those cases are ignored.
      if (tabListBox.SelectedItem == null || !(tabListBox.SelectedItem is SheetObject))
        return;
      SheetObject item = (SheetObject)tabListBox.SelectedItem;
      // The project tab is looked up by the item's name as key, so names must stay unique across
      // tabs.
      GetProject().SelectedTab = GetProject().Tabs.FindByKey(item.GetName());
      GetActivePanel().SetSelectedObject(null);
      // Charts are refreshed only when the panel is not already dirty, and the panel is then
      // flagged dirty, so a second selection without an intermediate reset skips the refresh.
      if (!GetActivePanel().GetIsDirty())
      {
        GetActivePanel().GetCharts().ForEach(chartWindow => chartWindow.Refresh());
        GetActivePanel().SetIsDirty(true);
      }
      OnTabsChanged();
    }

    #endregion

    #region Workspace handlers

    /// <summary>
    /// Selection changes in a workspace view pass through the same cancelable TabChanging event as
    /// tab changes.
    /// </summary>
    private void WorkspaceView_SelectionChanging(object sender, CancelObjectEventArgs e)
    {
      OnTabChanging(e);
    }

    private void WorkspaceView_SelectionChanged(object sender, EventArgs e)
    {
      OnTabsChanged();
    }

    /// <summary>
    /// Renames a table or chart from its title editor; sender is the object control whose title was
    /// edited.
    /// </summary>
    private void WorkspaceView_Renaming(object sender, ActionArgs e)
    {
      try
      {
        WorkspaceObjectControl control = (WorkspaceObjectControl)sender;
        // The old name is read before RenameObject changes it, since both the log and the undo
        // command need it.
        string oldName = control.ModelObject.Name;
        RenameObject(control.ModelObject, e.GetNewName());
        ActivityLog.ObjectRenamed(oldName, e.GetNewName());
        PushCommand(new RenameObjectCommand(this, control.ModelObject, oldName, e.GetNewName()));
        // Names can be referenced by other actions, so with AutoRun on the project runs again
        // after a rename.
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        ActivityLog.LogError(ex, null);
        e.Cancel = true;
        // A failed rename is cancelled and its message shown, leaving the old title in place.
        MessageService.ShowError(ex.Message, null);
      }
    }

    private void WorkspaceView_Renamed(object sender, EventArgs e)
    {
      MarkChanged();
      // The action view shows object names, so it is reloaded if it is the side panel's current
      // view.
      if (GetSidePanel().IsActionView())
        GetSidePanel().GetActionView().Reload();
    }

    private void WorkspaceView_ContentDropped(object sender, PointerEventArgs e)
    {
      OnTabCommandRequested(e);
    }

    private void ReportEditor_ObjectChanging(object sender, CancelObjectEventArgs e)
    {
      OnTabChanging(e);
    }

    private void ReportEditor_Changed(object sender, EventArgs e)
    {
      OnTabsChanged();
    }

    private void ReportEditor_ObjectPainted(object sender, ObjectEventArgs e)
    {
      MarkChanged();
      OnObjectSelected(e);
    }

    /// <summary>
    /// Hooks this control's workspace and report-editor handlers to a sheet item, then fills its
    /// workspace view with the tab's existing tables and charts. RegisterTab removes the same
    /// handlers.
    /// </summary>
    private void InitializeSheet(SheetObject item, Tab tab)
    {
      WorkspaceView view = item.GetWorkspaceView();
      view.AddSelectionChangingHandler(new CancelObjectEventHandler(WorkspaceView_SelectionChanging));
      view.AddSelectionChangedHandler(new EventHandler(WorkspaceView_SelectionChanged));
      view.AddRenamingHandler(new EditingEventHandler(WorkspaceView_Renaming));
      view.AddRenamedHandler(new EventHandler(WorkspaceView_Renamed));
      view.AddContentDroppedHandler(new ContentDroppedEventHandler(WorkspaceView_ContentDropped));
      // Existing objects are added with the flag false, unlike the true that AddTableControl and
      // AddChartControl pass for newly created objects.
      foreach (Table table in tab.Tables)
        view.AddTable(table, false);
      foreach (Chart chart in tab.Charts)
        view.AddChart(chart, false);
      ReportPageEditor editor = item.GetReportEditor();
      editor.AddObjectChanging(new CancelObjectEventHandler(ReportEditor_ObjectChanging));
      editor.AddChanged(new EventHandler(ReportEditor_Changed));
      editor.AddObjectPainted(new ObjectEventHandler(ReportEditor_ObjectPainted));
    }

    /// <summary>
    /// Rebuilds the whole tab list from the project, restores the saved tab selection and resets
    /// selection, toolbox, initial view and side panel before refreshing every panel.
    /// </summary>
    private void LoadTabs()
    {
      tabListBox.ClearTabs();
      foreach (Tab tab in GetProject().Tabs)
      {
        // Items are created unlocked here; InsertTab instead passes the current locked state.
        SheetObject item = new SheetObject(this, tab, false);
        item.SetContextMenu((ContextMenu)FindResource("TabListViewContextMenu"));
        tabListBox.InsertTab(item, -1, true);
        InitializeSheet(item, tab);
      }
      // A project with no saved selected tab opens on the first tab.
      if (GetProject().SelectedTab != null)
        tabListBox.SelectTab(GetProject().SelectedTab.Name);
      else
        tabListBox.SelectedIndex = 0;
      SelectObjectControl(null);
      ToolboxPanel.SetSelectedTab(0);
      InitialView.SetSelectedIndex(0);
      GetSidePanel().CommitCurrentView();
      RefreshObjects();
      UpdateTableViews();
      UpdateResultFlags();
      // Cleared last, after all the view setup above, so that loading does not leave the project
      // flagged as changed.
      GetProject().IsChanged = false;
    }

    #endregion

    /// <summary>
    /// Restores the toolbar's split layout, unselects the active action and puts the side panel
    /// back to its placeholder view.
    /// </summary>
    public void ResetActiveAction()
    {
      GetTableToolbar().RestoreSplitLayout(true);
      SetActionSelected(false);
      GetSidePanel().ShowPlaceholderView();
    }

    /// <summary>
    /// Sets or clears the project's result table and records one undo command holding the new value
    /// (null when cleared) and the previous one.
    /// </summary>
    public void ToggleResultTable(Table table)
    {
      // ResultTable is an F# option; None is turned into null so that the command can hold a plain
      // reference.
      Table previous = GetProject().ResultTable == FSharpOption<Table>.None ? null : GetProject().ResultTable.Value;
      if (GetProject().IsResultTable(table))
      {
        ClearResultTable();
        PushCommand(new ResultTableCommand(this, null, previous));
      }
      else
      {
        SetResultTable(table);
        PushCommand(new ResultTableCommand(this, table, previous));
      }
      MarkChanged();
    }

    /// <summary>
    /// Stores the table as the result, leaves detail mode unless the table is maximized, and
    /// updates the result flag on every table control.
    /// </summary>
    public void SetResultTable(Table table)
    {
      GetProject().ResultTable = new FSharpOption<Table>(table);
      if (table.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      UpdateResultFlags();
    }

    /// <summary>
    /// Clears the result; detail mode is left only when a result table existed and is not
    /// maximized.
    /// </summary>
    public void ClearResultTable()
    {
      Table table = GetProject().ResultTable == FSharpOption<Table>.None ? null : GetProject().ResultTable.Value;
      if (table != null && table.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetProject().ResultTable = FSharpOption<Table>.None;
      UpdateResultFlags();
    }

    /// <summary>
    /// Opens the thumbnail editor on the project's thumbnail model and, when the user returns a
    /// changed model, records it, stores it and re-renders the thumbnail image.
    /// </summary>
    public void UpdateThumbnail()
    {
      try
      {
        // The clone keeps the state from before the dialog, in case the dialog changes the model
        // in place, so the comparison and the undo command see the old value.
        Thumbnail original = GetProject().ThumbnailModel.Clone();
        Thumbnail edited = ThumbnailEditorDialog.EditThumbnail(GetProject().ThumbnailModel);
        // A null result means the dialog was dismissed; an unchanged result adds nothing to the
        // undo history.
        if (edited != null && !original.Equals(edited))
        {
          ActivityLog.ThumbnailEdited();
          PushCommand(new ThumbnailCommand(this, edited, original));
          GetProject().ThumbnailModel = edited;
          GetProject().Thumbnail = ThumbnailRenderer.Render(edited);
          MarkChanged();
        }
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419689955));
      }
    }

    /// <summary>
    /// Objects can be inserted only while not locked and when some object in the active panel is
    /// selected.
    /// </summary>
    public bool CanInsertObject()
    {
      return !IsLocked() && GetActiveObjectControl() != null;
    }

    /// <summary>
    /// Acts on the selected object by type: a selected table goes through RemoveTable, a selected
    /// chart through RefreshChart, and anything else is ignored.
    /// </summary>
    public void EditSelectedObject()
    {
      if (GetActiveObjectControl() is WorkspaceTableControl)
      {
        RemoveTable();
        return;
      }
      if (GetActiveObjectControl() is ChartWindow)
        RefreshChart();
    }

    /// <summary>
    /// Creates a chart on the active panel, bound to the active table or, when no table is active
    /// and the project has just one table, to that table.
    /// </summary>
    public void AddChart()
    {
      try
      {
        Table table = GetActiveTable();
        // With several tables and none active, the chart starts without a source table.
        if (table == null && GetProject().Tables.Count == 1)
          table = GetProject().Tables[0];
        Point? position = null;
        // The chart is placed to the right of its source table at the same top; for example a
        // table at Left 100, Width 300, Top 50 puts the chart at (400, 50). With no source,
        // position stays null.
        if (table != null)
          position = new Point(table.Left + table.Width, table.Top);
        Chart chart = ActionStyles.CreateChart(GetActivePanel(), null, null, StringTable.Lookup(1419673577), position);
        chart.SourceTable = table;
        ActivityLog.ChartAdded(chart, table);
        AddChartControl(chart, false);
        PushCommand(new AddChartCommand(this, chart));
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419689974));
      }
    }

    /// <summary>
    /// Removes the active chart: logs it, pushes a RemoveChartCommand for it, then detaches its
    /// control and model through RemoveChartControl.
    /// </summary>
    public void RefreshChart()
    {
      try
      {
        ActivityLog.ChartRemoved(GetActiveChartControl().GetChart());
        PushCommand(new RemoveChartCommand(this, GetActiveChartControl().GetChart()));
        RemoveChartControl(GetActiveChartControl().GetChart());
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419689867));
      }
    }

    /// <summary>
    /// Builds one new series for the active chart with default color, type and action state, and
    /// adds it at the end through AddSeries, which also selects it.
    /// </summary>
    public Series CreateSeries()
    {
      Series series = new Series();
      ChartMath.SetDefaultColor(series, GetActiveChartControl().GetChart());
      ChartMath.SetDefaultType(series, GetActiveChartControl().GetChart());
      ChartMath.ApplyActionState(series, GetActiveChartControl().GetActionState());
      // Index -1 and a null source table make AddSeries append without changing the chart's
      // source.
      AddSeries(GetActiveChartControl(), new List<Series> { series }, -1, null);
      return series;
    }

    /// <summary>
    /// Inserts the series at index (-1 as passed by CreateSeries), optionally rebinding the chart
    /// to sourceTable, and selects the first inserted series; the list must hold at least one
    /// series.
    /// </summary>
    public void AddSeries(ChartWindow chartWindow, List<Series> series, int index, Table sourceTable)
    {
      try
      {
        Chart chart = chartWindow.GetChart();
        // The command is pushed before the chart is changed, with the list, source table and index
        // it needs.
        PushCommand(new AddSeriesCommand(this, chart, series, sourceTable, index));
        if (sourceTable != null)
          chart.SourceTable = sourceTable;
        foreach (Series item in series)
        {
          ChartMath.SetDefaultColor(item, chart);
          ChartMath.SetDefaultType(item, chart);
          ChartMath.ApplyActionState(item, chartWindow.GetActionState());
        }
        // The defaults are applied to every series before the insert, so each series already has
        // color, type and action state when the chart is redrawn.
        chart.Series.InsertMultiple(series, index);
        ActivityLog.SeriesAdded(chart);
        ((ActionBase)chart.Action).IsEdited = true;
        chart.Invalidate();
        chartWindow.Refresh();
        GetSidePanel().CommitCurrentView();
        // series[0] is selected, which makes an empty list throw here, after the insert.
        chartWindow.SetSelectedObject(series[0]);
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419689895));
      }
    }

    /// <summary>
    /// Moves the selected series of the active chart to a new index; without an active chart or a
    /// selected series nothing happens.
    /// </summary>
    public void MoveSeries(int index)
    {
      try
      {
        if (GetActiveChartControl() == null || !(GetActiveChartControl().ContentView.GetSelectedObject() is Series))
          return;
        Series series = (Series)GetActiveChartControl().ContentView.GetSelectedObject();
        Chart chart = GetActiveChartControl().GetChart();
        // The old index is read before ChangeIndex so both positions can go to the log and the
        // command.
        int oldIndex = chart.Series.IndexOf(series);
        ActivityLog.SeriesMoved(series, oldIndex, index);
        PushCommand(new MoveSeriesCommand(this, series, oldIndex, index));
        chart.Series.ChangeIndex(series, index);
        chart.Invalidate();
        GetActiveChartControl().Refresh();
        MarkChanged();
        // Asks WPF to re-query command states, since the series order affects move commands.
        CommandManager.InvalidateRequerySuggested();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419689917));
      }
    }

    /// <summary>
    /// Removes a series from the active chart; the index is captured before removal so the command
    /// can put it back at the same position.
    /// </summary>
    public void RemoveSeries(Series series)
    {
      try
      {
        Chart chart = GetActiveChartControl().GetChart();
        int index = chart.Series.IndexOf(series);
        PushCommand(new RemoveSeriesCommand(this, chart, series, index));
        ActivityLog.SeriesRemoved(chart);
        DetachSeries(chart, series);
        GetActiveChartControl().SetSelectedObject(null);
        GetActiveChartControl().Refresh();
        MarkChanged();
        GetSidePanel().CommitCurrentView();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419685978));
      }
    }

    /// <summary>
    /// Removes a series from a chart model and drops any category sorting that referred to it.
    /// </summary>
    public void DetachSeries(Chart chart, Series series)
    {
      chart.Series.Remove(series);
      // A category sorted by the removed series would point at a series no longer in the chart, so
      // its sort is reset to none.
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
      // Detail mode is left unless the chart is maximized.
      if (chart.State != ModelObjectState.Maximized)
        SetDetailMode(false);
    }

    /// <summary>
    /// Makes column the chart's first category column and, if the column belongs to another table,
    /// rebinds the chart to that table; both edits go into one change record.
    /// </summary>
    public void RenameCategoryColumn(ChartWindow chartWindow, Column column)
    {
      try
      {
        Chart chart = (Chart)chartWindow.ModelObject;
        ChangeRecorder changes = new ChangeRecorder();
        changes.SetChart(chart);
        // Only the first category is used; each change is recorded with old and new values before
        // the model field is set.
        changes.AddObjectChange(chart.Categories[0], StringTable.Lookup(1419672912), chart.Categories[0].ColumnName, column.Name);
        chart.Categories[0].ColumnName = column.Name;
        // The source-table change is recorded only when the column's table differs from the
        // chart's current source.
        if (chart.SourceTable != column.Table)
        {
          changes.AddObjectChange(chart, StringTable.Lookup(1419673496), chart.SourceTable, column.Table);
          chart.SourceTable = column.Table;
        }
        PushCommand(new ChartUndoCommand(this, changes, chart));
        ActivityLog.ChangeRecorded(changes);
        MarkChanged();
        ((ActionBase)chart.Action).IsEdited = true;
        chart.Invalidate();
        chartWindow.Refresh();
        UpdateTableViews();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686011));
      }
    }

    /// <summary>
    /// Turns a series back into the chart's category: the series is removed, its column becomes the
    /// first category's column, and any category sorting is cleared.
    /// </summary>
    public void ResetCategorySort(ChartWindow chartWindow, Series series)
    {
      try
      {
        Chart chart = (Chart)chartWindow.ModelObject;
        int index = chart.Series.IndexOf(series);
        Category category = chart.Categories[0];
        // The command receives the series, its index and the whole old category state before any
        // of it is overwritten.
        PushCommand(new SeriesToCategoryCommand(this, series, index, category.ColumnName, category.SortType, category.SortColumnName, category.SortSeries));
        ActivityLog.CategoryReset(series);
        chart.Series.Remove(series);
        category.ColumnName = series.ColumnName;
        category.SortType = CategorySortType.None;
        category.SortColumnName = string.Empty;
        category.SortSeries = null;
        MarkChanged();
        ((ActionBase)chart.Action).IsEdited = true;
        chart.Invalidate();
        chartWindow.SetSelectedObject(null);
        chartWindow.Refresh();
        UpdateTableViews();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419685914));
      }
    }

    /// <summary>
    /// Turns the chart's first category column into a new series, inserted at index or appended
    /// when index is -1, and leaves the category column empty.
    /// </summary>
    public void AddSeriesFromColumn(ChartWindow chartWindow, int index)
    {
      try
      {
        Chart chart = (Chart)chartWindow.ModelObject;
        string columnName = chart.Categories[0].ColumnName;
        // A chart with no category column has nothing to convert.
        if (string.IsNullOrEmpty(columnName))
          return;
        chart.Categories[0].ColumnName = string.Empty;
        Series series = new Series { ColumnName = columnName };
        if (index == -1)
          chart.Series.Add(series);
        else
          chart.Series.Insert(index, series);
        PushCommand(new CategoryToSeriesCommand(this, columnName, series, index));
        ActivityLog.SeriesFromColumnAdded(chart, columnName);
        MarkChanged();
        ((ActionBase)chart.Action).IsEdited = true;
        chart.Invalidate();
        chartWindow.SetSelectedObject(null);
        chartWindow.Refresh();
        UpdateTableViews();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419685940));
      }
    }

    /// <summary>
    /// Creates one new table on the active tab that holds all given actions in order, selects it,
    /// records one command and runs either to the last action or the whole project.
    /// </summary>
    public void AddTransformations(List<ActionBase> actions, Point? position, string name, bool uniqueName, bool runToLast, bool edited)
    {
      try
      {
        // An empty or null list adds no table.
        if (CollectionUtil.IsListNullOrEmpty(actions))
          return;
        // With no name given, the default depends on whether the first action is an import action.
        if (string.IsNullOrEmpty(name))
          name = ContractsUtil.IsImportAction(actions[0]) ? StringTable.Lookup(1419686102) : StringTable.Lookup(1419660225);
        Table table = ActionStyles.CreateTable(GetActivePanel(), position, null, name, uniqueName, null);
        ActivityLog.TableAdded(table, GetActiveTab());
        UniqueNameGenerator.AddTableToTab(GetActiveTab(), table);
        // Actions are appended with index -1; edited is passed on as is.
        UniqueNameGenerator.AddActions(table, actions, -1, edited, false);
        SetDetailMode(false);
        // Detail mode is left first so the new table control is added to the normal layout, and
        // its active action is then selected.
        GetActivePanel().AddTable(table, true).SelectActiveAction(true, true);
        PushCommand(new AddTableCommand(this, table));
        MarkChanged();
        // runToLast runs up to the last action even if AutoRun is off; otherwise the project runs
        // only when AutoRun is set.
        if (runToLast)
          AutoRunController.RunTo(actions[actions.Count - 1]);
        else if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686121));
      }
    }

    /// <summary>
    /// Single-action form of AddTransformations.
    /// </summary>
    public void AddTransformation(ActionBase action, Point? position, string name, bool uniqueName, bool runToLast, bool edited)
    {
      AddTransformations(new List<ActionBase> { action }, position, name, uniqueName, runToLast, edited);
    }

    /// <summary>
    /// Removes the active table control and table; the command is pushed before removal so it holds
    /// the still-attached table.
    /// </summary>
    public void RemoveTable()
    {
      try
      {
        ActivityLog.TableRemoved(GetActiveTableControl().Table);
        PushCommand(new RemoveTableCommand(this, GetActiveTableControl().Table));
        RemoveTableControl(GetActiveTableControl().Table);
        GetTableToolbar().UpdateStatusBar();
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686137));
      }
    }

    /// <summary>
    /// Creates a table whose first action derives from the active table or, when none is active and
    /// the project has one table, from that table, and places it to the right of its source.
    /// </summary>
    public void DeriveTable()
    {
      try
      {
        Table source = GetActiveTable();
        // With several tables and none active, the derive action starts without a source.
        if (source == null && GetProject().Tables.Count == 1)
          source = GetProject().Tables[0];
        Point? position = null;
        if (source != null)
          position = new Point(source.Left + source.Width, source.Top);
        Table table = ActionStyles.CreateTable(GetActivePanel(), null, null, StringTable.Lookup(1419660225), true, position);
        ActivityLog.TableDerived(source, table);
        DeriveTableTransformation derive = new DeriveTableTransformation { SourceTable = source };
        UniqueNameGenerator.AddAction(table, derive, -1, true);
        // The derived table starts with a clone of the source's columns, so it shows the same
        // column layout before it runs.
        if (source != null)
          derive.Table.Columns = source.Columns.Clone();
        WorkspaceTableControl control = AddTableControl(table, false);
        // A minimized source yields a minimized derived table.
        if (source != null && source.State == ModelObjectState.Minimized)
          control.State = ModelObjectState.Minimized;
        PushCommand(new DeriveTableCommand(this, table));
        MarkChanged();
        // Either way something runs: the whole project under AutoRun, otherwise just up to the new
        // derive action.
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
        else
          AutoRunController.RunTo(derive);
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686030));
      }
    }

    /// <summary>
    /// Creates a sandbox table at position, sized like the active action's table, seeded with that
    /// action's calculated output and its columns when available.
    /// </summary>
    public void AddSandboxTableAt(Point? position)
    {
      try
      {
        ActionBase action = GetActiveAction();
        // With no active action, size stays null and the sandbox starts empty.
        Size? size = null;
        if (action != null)
          size = new Size(action.Table.Width, action.Table.Height);
        Table table = ActionStyles.CreateTable(GetActivePanel(), position, size, StringTable.Lookup(1419686051), true, null);
        ActivityLog.SandboxAdded(table, action);
        SandboxTransformation sandbox = new SandboxTransformation();
        // The dataset is copied only when the output is calculated; otherwise the sandbox starts
        // without one.
        if (action != null && MetaDataset.IsCalculated(action.FirstOutput))
          sandbox.Dataset = action.FirstOutput.Dataset;
        UniqueNameGenerator.AddAction(table, sandbox, -1, true);
        // Columns are cloned so edits in the sandbox do not change the source table's column list.
        if (action != null)
          table.Columns = action.Table.Columns.Clone();
        AddTableControl(table, false);
        PushCommand(new AddSandboxCommand(this, table));
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
        else
          AutoRunController.RunTo(sandbox);
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686061));
      }
    }

    /// <summary>
    /// Creates a sandbox table filled with a dataset that arrives from outside, with no source
    /// table.
    /// </summary>
    public void AddSandboxFromDataset(Dataset dataset)
    {
      try
      {
        Table table = ActionStyles.CreateTable(GetActivePanel(), null, null, StringTable.Lookup(1419686051), true, null);
        ActivityLog.SandboxAdded(table, null);
        SandboxTransformation sandbox = new SandboxTransformation { Dataset = dataset };
        UniqueNameGenerator.AddAction(table, sandbox, -1, true);
        AddTableControl(table, false);
        PushCommand(new AddSandboxCommand(this, table));
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
        else
          AutoRunController.RunTo(sandbox);
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686061));
      }
    }

    /// <summary>
    /// Refills an existing sandbox table from the active action's output and columns, then
    /// invalidates everything that depends on the sandbox.
    /// </summary>
    public void UpdateSandboxFromAction(Table table)
    {
      try
      {
        // Only tables whose source action is a sandbox are updated.
        SandboxTransformation sandbox = table.SourceAction as SandboxTransformation;
        if (sandbox == null)
          return;
        ActionBase action = GetActiveAction();
        // The active action supplies the new data, so without one nothing happens.
        if (action == null)
          return;
        ActivityLog.SandboxUpdated(table, action);
        sandbox.Dataset = action.FirstOutput.Dataset;
        table.Columns = action.Table.Columns.Clone();
        // Actions that depend on the sandbox are invalidated so they recompute from the new data.
        ModelServices.InvalidateDependentTransformations(GetProject(), sandbox);
        RefreshActionButtons();
        if (table.State != ModelObjectState.Maximized)
          SetDetailMode(false);
        RefreshObjects();
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
        else
          AutoRunController.RunTo(sandbox);
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686211));
      }
    }

    /// <summary>
    /// Replaces the dataset of the sandbox table named tableName; unknown names or non-sandbox
    /// tables are ignored.
    /// </summary>
    public void ReplaceSandboxDataset(string tableName, Dataset dataset)
    {
      try
      {
        // SingleOrDefault throws when more than one table has the name, and that failure lands in
        // the catch below.
        Table table = GetProject().Tables.SingleOrDefault(item => item.Name == tableName);
        if (table == null)
          return;
        SandboxTransformation sandbox = table.SourceAction as SandboxTransformation;
        if (sandbox == null)
          return;
        ActivityLog.SandboxDatasetReplaced(tableName);
        sandbox.Dataset = dataset;
        ModelServices.InvalidateDependentTransformations(GetProject(), table.SourceAction);
        RefreshActionButtons();
        if (table.State != ModelObjectState.Maximized)
          SetDetailMode(false);
        RefreshObjects();
        MarkChanged();
        // The updated table is selected after the refresh so it becomes visible.
        SelectObject(table);
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
        else
          AutoRunController.RunTo(sandbox);
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686229));
      }
    }

    /// <summary>
    /// Extraction needs an active action in a sandbox table, positioned after the sandbox itself
    /// (index above 0), with valid output.
    /// </summary>
    public bool CanExtractActions()
    {
      return GetActiveAction() != null && GetActiveAction().Table.IsSandbox && GetActiveAction().Table.ActiveActionIndex > 0 && GetActiveAction().IsOutputValid;
    }

    /// <summary>
    /// Removes the sandbox table's actions up to the active one and makes their last output the
    /// sandbox's data; the removed actions and index go into the command.
    /// </summary>
    public void ExtractActions()
    {
      try
      {
        if (!CanExtractActions())
          return;
        int index = GetActiveTable().ActiveActionIndex;
        // invalidate is false, so the removed actions and the sandbox keep their outputs.
        List<ActionBase> actions = ExtractSandboxActions(GetActiveTable(), index, false);
        ActivityLog.ActionsExtracted(GetActiveTable());
        PushCommand(new ExtractActionsCommand(this, GetActiveTable(), actions, index));
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686263));
      }
    }

    /// <summary>
    /// Reports whether the clipboard holds non-empty text.
    /// </summary>
    public bool ClipboardHasText()
    {
      try
      {
        // Both a text format and a non-empty string are required; an empty text entry counts as no
        // text.
        bool result = Clipboard.ContainsText();
        if (result)
          result = !string.IsNullOrEmpty(Clipboard.GetText());
        return result;
      }
      catch
      {
        // Clipboard access can throw, and any failure is read as no text.
        return false;
      }
    }

    /// <summary>
    /// A title edit can start only on an active table control that is not already editing its
    /// title.
    /// </summary>
    public bool CanEditTitle()
    {
      return GetActiveTableControl() != null && !GetActiveTableControl().IsEditingTitle;
    }

    public void StartTitleEdit()
    {
      if (CanEditTitle())
        GetActiveTableControl().StartEditingTitle();
    }

    /// <summary>
    /// Moving needs a selected object and a project with more than one tab.
    /// </summary>
    public bool CanMoveToTab()
    {
      return GetActiveObjectControl() != null && GetProject() != null && GetProject().HasMultipleTabs;
    }

    /// <summary>
    /// Asks for a target tab among the other tabs and moves the selected object there; dismissing
    /// the dialog leaves it in place.
    /// </summary>
    public void MoveToTab()
    {
      try
      {
        if (CanMoveToTab())
        {
          ModelObject modelObject = GetActiveObjectControl().ModelObject;
          // The object's own tab is excluded; CanMoveToTab guarantees at least one other tab, so
          // otherTabs[0] exists.
          List<Tab> otherTabs = GetProject().Tabs.Except(new[] { modelObject.Tab }).ToList();
          object selected = otherTabs[0];
          // The dialog's text is built from fixed entries around the object's type name.
          if (!SelectionDialog.PickItem(otherTabs, ref selected, StringTable.Lookup(1419670717), StringTable.Lookup(1419686152) + modelObject.GetType().Name + StringTable.Lookup(1419686164)))
            return;
          Tab newTab = (Tab)selected;
          ActivityLog.ObjectMovedToTab(modelObject, newTab);
          PushCommand(new MoveObjectToTabCommand(this, modelObject, modelObject.Tab, newTab));
          MoveObjectToTab(modelObject, newTab);
          MarkChanged();
        }
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686182));
      }
    }

    /// <summary>
    /// Inserts into the active table at index; a null active table is passed on as is.
    /// </summary>
    public void InsertActions(List<ActionBase> actions, int index)
    {
      InsertActionsAt(GetActiveTable(), actions, index);
    }

    /// <summary>
    /// Adds actions to table at index, selecting them, and records one command.
    /// </summary>
    public void InsertActionsAt(Table table, List<ActionBase> actions, int index)
    {
      try
      {
        ActivityLog.ActionsInserted(actions, table);
        // The command is pushed before the actions are added.
        PushCommand(new InsertActionsCommand(this, actions, index));
        AddActionsToTable(table, actions, index, true, true);
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686205));
      }
    }

    public void InsertAction(Table table, ActionBase action, int index)
    {
      InsertActionsAt(table, new List<ActionBase> { action }, index);
    }

    /// <summary>
    /// Deleting needs at least one selected action in the active table control.
    /// </summary>
    public bool CanDeleteActions()
    {
      return HasSelectedActions();
    }

    /// <summary>
    /// Deletes the selected actions; when the selection covers every action of the table, the whole
    /// table is removed instead.
    /// </summary>
    public void DeleteActions()
    {
      try
      {
        if (!CanDeleteActions())
          return;
        // Equal counts mean all actions are selected, which would leave an empty table.
        if (GetSelectedActions().Count == GetActiveTable().Actions.Count)
        {
          RemoveTable();
        }
        else
        {
          ActivityLog.ActionsDeleted(GetSelectedActions());
          // A copy of the selection is taken, since the control's selected list changes when the
          // actions are removed.
          List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
          // The index of the first selected action tells the command where to put the actions
          // back.
          int index = GetActiveTable().Actions.IndexOf(actions[0]);
          PushCommand(new DeleteActionsCommand(this, actions, index));
          RemoveActions2(actions);
          MarkChanged();
          if (GetProject().AutoRun)
            AutoRunController.RunProject();
        }
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686362));
      }
    }

    /// <summary>
    /// Requires an active action that is not the table's last one and not its source action.
    /// </summary>
    public bool CanCopyActionsToEnd()
    {
      return GetActiveAction() != null && GetActiveTable().ActiveActionIndex < GetActiveTable().Actions.Count - 1 && GetActiveAction() != GetActiveTable().SourceAction;
    }

    /// <summary>
    /// Removes the active action and every action after it as one deletion.
    /// </summary>
    public void CopyActionsToEnd()
    {
      try
      {
        if (!CanCopyActionsToEnd())
          return;
        Table table = GetActiveAction().Table;
        List<ActionBase> actions = new List<ActionBase>();
        // Collects from the active action to the last; for 5 actions with the active one at index
        // 2 this yields indices 2, 3 and 4.
        for (int i = table.Actions.IndexOf(GetActiveAction()); i <= table.Actions.Count - 1; i++)
          actions.Add(table.Actions[i]);
        ActivityLog.FollowingActionsDeleted(GetActiveAction());
        PushCommand(new DeleteActionsCommand(this, actions, GetActiveAction().Table.ActiveActionIndex));
        RemoveActions2(actions);
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686394));
      }
    }

    /// <summary>
    /// At least one action must stay in the source table, so selecting all actions rules this out.
    /// </summary>
    public bool CanMoveActionsToNewTable()
    {
      return HasSelectedActions() && GetSelectedActions().Count < GetActiveTable().Actions.Count;
    }

    /// <summary>
    /// Moves the selected actions out of their table into a new table at position.
    /// </summary>
    public void MoveActionsToNewTable(Point? position)
    {
      try
      {
        if (!CanMoveActionsToNewTable())
          return;
        List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
        Table source = actions[0].Table;
        // The source's active index is captured before the move so the command can restore it.
        int activeIndex = source.ActiveActionIndex;
        Table table = ActionStyles.CreateTable(GetActivePanel(), position, null, StringTable.Lookup(1419660225), true, null);
        ActivityLog.ActionsMovedToNewTable(actions, source, table);
        // ReattachActions removes them from the source and appends them to the new table.
        ReattachActions(actions, table, false);
        PushCommand(new MoveActionsToNewTableCommand(this, actions, table, source, activeIndex));
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686326));
      }
    }

    /// <summary>
    /// Deriving needs an active table and at least one other table to derive from.
    /// </summary>
    public bool CanDeriveTable()
    {
      return GetActiveTable() != null && GetProject().Tables.Count > 1;
    }

    /// <summary>
    /// Lets the user choose the table the active table derives from, either changing the source of
    /// its existing derive action or inserting a new derive action at the front.
    /// </summary>
    public void SetSourceTable()
    {
      try
      {
        if (!CanDeriveTable())
          return;
        Table source = null;
        // An existing derive action can only be the first action; any other first action means
        // there is none yet.
        DeriveTableTransformation derive = GetActiveTable().Actions[0] as DeriveTableTransformation;
        if (derive != null)
          source = derive.SourceTable;
        // The dialog's preset text is the active tab's name, blanked when the current source is on
        // another tab or when there is no source and the active tab holds only this table.
        string selectedText = GetActiveTable().Tab.Name;
        if (source != null && source.Tab != GetActiveTable().Tab)
          selectedText = string.Empty;
        if (source == null && GetActiveTab().Tables.Count() == 1)
          selectedText = string.Empty;
        // The active table itself is left out of the choices; a cancelled dialog changes nothing.
        if (!TableSelectionDialog.ChooseTable(GetProject().Tables.Except(new[] { GetActiveTable() }).ToList(), ref source, selectedText, null))
          return;
        // A source that already depends on the active table would form a cycle, so the check can
        // stop the change.
        if (source != null && !ColumnNameValidator.CheckCyclicDependency(GetActiveTable(), source, null, StringTable.Lookup(1419641078)))
          return;
        if (derive != null)
        {
          // Picking the same source again records nothing.
          if (source == derive.SourceTable)
            return;
          Table oldSource = derive.SourceTable;
          derive.SourceTable = source;
          ChangeRecorder changes = new ChangeRecorder();
          changes.SetAction(derive);
          changes.AddChange(StringTable.Lookup(1419673496), oldSource, source);
          PushCommand(new SetSourceTableCommand(this, changes));
          RefreshAction(derive);
        }
        else
        {
          // Without a derive action, one is created and inserted at index 0 so it becomes the
          // table's source action, and the command records that insertion.
          derive = new DeriveTableTransformation { SourceTable = source };
          AddActionsToTable(GetActiveTable(), new List<ActionBase> { derive }, 0, true, false);
          PushCommand(new SetSourceTableCommand(this, derive, 0));
        }
        MarkChanged();
        // The side panel is committed when it shows actions, or values coming from a derive
        // action's control, since both show the source.
        if (GetSidePanel().IsActionView())
          GetSidePanel().CommitCurrentView();
        if (GetSidePanel().IsValueView() && GetSidePanel().GetValueSource() is DeriveTableTransformationControl)
          GetSidePanel().CommitCurrentView();
        AppServices.RefreshCommands();
        RefreshObjects();
        UpdateTableViews();
        RefreshActionButtons();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686484));
      }
    }

    /// <summary>
    /// Disables or enables the active action, logging the direction, then pushes a command and
    /// applies the state.
    /// </summary>
    public void SetActionDisabled(bool disabled)
    {
      try
      {
        if (GetActiveAction() == null)
          return;
        if (disabled)
          ActivityLog.ActionDisabled(GetActiveAction());
        else
          ActivityLog.ActionEnabled(GetActiveAction());
        PushCommand(new DisableActionCommand(this, GetActiveAction(), disabled));
        // SetActionDisabledState ignores derive actions and actions already in the requested
        // state, but the command has already been pushed by then.
        SetActionDisabledState(GetActiveAction(), disabled);
        MarkChanged();
        GetSidePanel().CommitCurrentView();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686524));
      }
    }

    /// <summary>
    /// Moving up needs a selection whose first action is not at index 0 and, at index 1, a source
    /// action that is not pinned.
    /// </summary>
    public bool CanMoveActionsUp()
    {
      if (!HasSelectedActions())
        return false;
      int index = GetActiveTable().Actions.IndexOf(GetSelectedActions()[0]);
      if (index == 0)
        return false;
      // A pinned source action at index 0 must stay first, so nothing may move above it.
      if (index == 1 && UniqueNameGenerator.IsPinnedAction(GetActiveTable().SourceAction))
        return false;
      return true;
    }

    /// <summary>
    /// Moving down is refused when the last selected action is already last or when any selected
    /// action is pinned.
    /// </summary>
    public bool CanMoveActionsDown()
    {
      if (!HasSelectedActions())
        return false;
      if (GetActiveTable().Actions.IndexOf(GetSelectedActions()[GetSelectedActions().Count - 1]) == GetActiveTable().Actions.Count - 1)
        return false;
      if (GetSelectedActions().Any(action => UniqueNameGenerator.IsPinnedAction(action)))
        return false;
      return true;
    }

    /// <summary>
    /// Shifts the selected actions one step towards the start of the table.
    /// </summary>
    public void MoveActionsUp()
    {
      try
      {
        if (!CanMoveActionsUp())
          return;
        // A copy of the selection is passed on, since moving changes the control's selected list.
        List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
        ActivityLog.ActionsMovedUp(actions);
        PushCommand(new MoveActionsUpCommand(this, actions));
        MoveActionsLeft(actions);
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686424));
      }
    }

    /// <summary>
    /// Shifts the selected actions one step towards the end of the table.
    /// </summary>
    public void MoveActionsDown()
    {
      try
      {
        if (!CanMoveActionsDown())
          return;
        List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
        ActivityLog.ActionsMovedDown(actions);
        PushCommand(new MoveActionsDownCommand(this, actions));
        MoveActionsRight(actions);
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686448));
      }
    }

    /// <summary>
    /// Moves the selected actions to index within their own table.
    /// </summary>
    public void MoveSelectedActionsTo(int index)
    {
      try
      {
        List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
        ActivityLog.ActionsMoved(GetSelectedActions(), index);
        PushCommand(new MoveActionsCommand(this, actions, index));
        MoveActionsTo(actions, index);
        GetTableToolbar().UpdateStatusBar();
        MarkChanged();
        CommandManager.InvalidateRequerySuggested();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686607));
      }
    }

    /// <summary>
    /// Moves the selected actions of the active table into the target table at index and selects
    /// the target.
    /// </summary>
    public void MoveActionsToTable(WorkspaceTableControl target, int index)
    {
      try
      {
        List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
        // The source index is read before the move so the command can return the actions there.
        int oldIndex = GetActiveTable().Actions.IndexOf(actions[0]);
        ActivityLog.ActionsMovedToTable(actions, target.Table, index);
        PushCommand(new MoveActionsToTableCommand(this, actions, oldIndex, target.Table, index));
        MoveActionsToTableControl(actions, target.Table, index);
        GetTableToolbar().UpdateStatusBar();
        SelectObjectControl(target);
        MarkChanged();
        CommandManager.InvalidateRequerySuggested();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686620));
      }
    }

    /// <summary>
    /// Copies the selected actions into the target table at index; only the copies are recorded, so
    /// undoing them leaves the originals untouched.
    /// </summary>
    public void CopyActionsToTable(WorkspaceTableControl target, int index)
    {
      try
      {
        List<ActionBase> actions = new List<ActionBase>(GetSelectedActions());
        ActivityLog.ActionsCopiedToTable(actions, target.Table, index);
        List<ActionBase> copies = CopyActionsToTableList(actions, target.Table, index);
        PushCommand(new CopyActionsToTableCommand(this, copies, index));
        SelectObjectControl(target);
        GetTableToolbar().UpdateStatusBar();
        MarkChanged();
        CommandManager.InvalidateRequerySuggested();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686648));
      }
    }

    /// <summary>
    /// Duplicating needs a single selected action that is not its table's last action.
    /// </summary>
    public bool CanDuplicateAction()
    {
      return GetActiveAction() != null && GetActiveAction() != GetActiveAction().Table.LastAction && !HasMultipleActionsSelected();
    }

    /// <summary>
    /// Splits the active table at the active action: a new table placed to the right derives from
    /// it and takes over the actions that follow.
    /// </summary>
    public void DuplicateActionToNewTable()
    {
      try
      {
        if (!CanDuplicateAction())
          return;
        WorkspaceTableControl control = GetActiveTableControl();
        int index = control.Table.ActiveActionIndex;
        // The new table sits at the same top as the active table, starting at its right edge.
        Table table = ActionStyles.CreateTable(GetActivePanel(), null, null, StringTable.Lookup(1419660225), true, new Point(control.Table.Left + control.Table.Width, control.Table.Top));
        DeriveTableTransformation derive = new DeriveTableTransformation { SourceTable = control.Table };
        ActivityLog.ActionDuplicated(control.Table, table, index);
        PushCommand(new DuplicateActionCommand(this, control.Table, table, derive, index));
        // A null name makes ReplaceTableWithDerived generate a new name for the original table.
        ReplaceTableWithDerived(control.Table, table, derive, index, null);
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686548));
      }
    }

    /// <summary>
    /// Folding needs exactly one table derived from the active table, no charts depending on it and
    /// no tables joined to it.
    /// </summary>
    public bool CanFoldTable()
    {
      if (GetProject() == null || GetActiveTableControl() == null)
        return false;
      List<Table> derivedTables = UniqueNameGenerator.GetDerivedTables(GetProject(), GetActiveTableControl().Table);
      List<Chart> charts = UniqueNameGenerator.GetDependentCharts(GetProject(), GetActiveTableControl().Table);
      if (derivedTables.Count != 1 || charts.Count > 0)
        return false;
      if (CollectionChecks.IsNotEmpty(UniqueNameGenerator.GetJoinedTables(GetProject(), GetActiveTableControl().Table)))
        return false;
      return true;
    }

    /// <summary>
    /// Merges the active table with the single table derived from it, recording both tables, the
    /// derive action and the current action count.
    /// </summary>
    public void FoldTable()
    {
      try
      {
        if (!CanFoldTable())
          return;
        Table table = GetActiveTableControl().Table;
        List<Table> derivedTables = UniqueNameGenerator.GetDerivedTables(GetProject(), table);
        ActivityLog.TableFolded(table, derivedTables[0]);
        // The action count is recorded before the merge, so it marks where the derived table's
        // actions start in the merged table.
        PushCommand(new FoldTableCommand(this, table, derivedTables[0], (DeriveTableTransformation)derivedTables[0].SourceAction, table.Actions.Count));
        MergeTables(table, derivedTables[0]);
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686568));
      }
    }

    public bool CanCopyCell()
    {
      return GetActiveTableControl() != null && GetActiveTableControl().CanCopyCell;
    }

    /// <summary>
    /// Pasting actions needs a project that holds actions and a side panel that is not expanded.
    /// </summary>
    public bool CanPasteActions()
    {
      return GetProject() != null && CollectionChecks.IsNotEmpty(GetProject().Actions) && !GetSidePanel().IsExpanded();
    }

    public bool CanFitColumns()
    {
      return GetActiveTableControl() != null && GetActiveTableControl().CanFitColumns;
    }

    /// <summary>
    /// Objects can be pasted only into an active panel bound to a tab, and not while a chart is
    /// being edited in detail mode.
    /// </summary>
    public bool CanPasteObject()
    {
      if (GetActivePanel() == null || GetActivePanel().GetTab() == null)
        return false;
      if (IsInDetailMode() && GetEditingObjectControl() is ChartWindow)
        return false;
      return true;
    }

    /// <summary>
    /// The first tab cannot move further left.
    /// </summary>
    public bool CanMoveTabLeft()
    {
      return tabListBox.SelectedIndex > 0;
    }

    /// <summary>
    /// The last tab cannot move further right; with 3 tabs, index 2 gives false.
    /// </summary>
    public bool CanMoveTabRight()
    {
      return tabListBox.SelectedIndex < tabListBox.GetTabs().Count - 1;
    }

    /// <summary>
    /// Moves the selected tab one place to the left, then selects it again.
    /// </summary>
    public void MoveTabLeft()
    {
      try
      {
        SheetObject item = tabListBox.GetSelectedTab();
        Tab tab = item.GetTab();
        ActivityLog.TabMovedLeft(tab);
        int fromIndex = tabListBox.SelectedIndex;
        // Both indices are read before MoveTab, which changes SelectedIndex.
        int toIndex = tabListBox.SelectedIndex - 1;
        MoveTab(tab, toIndex);
        PushCommand(new ShiftTabCommand(this, tab, fromIndex, toIndex));
        MarkChanged();
        // Moving the item can change the selection, so the same item is selected again.
        SelectTabItem(item);
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686588));
      }
    }

    public void MoveTabRight()
    {
      try
      {
        SheetObject item = tabListBox.GetSelectedTab();
        Tab tab = item.GetTab();
        ActivityLog.TabMovedRight(tab);
        int fromIndex = tabListBox.SelectedIndex;
        int toIndex = tabListBox.SelectedIndex + 1;
        MoveTab(tab, toIndex);
        PushCommand(new ShiftTabCommand(this, tab, fromIndex, toIndex));
        MarkChanged();
        SelectTabItem(item);
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686736));
      }
    }

    /// <summary>
    /// The last remaining tab cannot be deleted.
    /// </summary>
    public bool CanDeleteTab()
    {
      return tabListBox.GetSelectedTab() != null && tabListBox.GetTabs().Count > 1;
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
    /// Every undoable edit here ends up in the view model's Push; calling this before LoadProject
    /// fails, since the view model is then null.
    /// </summary>
    public void PushCommand(UndoCommand command)
    {
      GetViewModel().Push(command);
    }

    /// <summary>
    /// Flags the project as changed and asks WPF to re-query command states, so enabled states such
    /// as undo follow the edit.
    /// </summary>
    public void MarkChanged()
    {
      GetProject().IsChanged = true;
      CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Layouts are not refreshed in detail mode, where one panel is maximized.
    /// </summary>
    public void UpdateTableViews()
    {
      if (!IsInDetailMode())
      {
        foreach (WorkspaceView panel in GetTabPanels())
          panel.RefreshLayout();
      }
    }

    /// <summary>
    /// Passes the item to the active panel's AddAction.
    /// </summary>
    public void ApplyZoom(ModelObjectItem item)
    {
      GetActivePanel().AddAction(item);
    }

    /// <summary>
    /// Passes show to ClearTables on every tab's panel.
    /// </summary>
    public void ToggleRowNumbers(bool show)
    {
      foreach (WorkspaceView panel in GetTabPanels())
        panel.ClearTables(show);
    }

    /// <summary>
    /// Sets each table control's result flag from the project, so at most the current result table
    /// shows it.
    /// </summary>
    public void UpdateResultFlags()
    {
      foreach (WorkspaceView panel in GetTabPanels())
      {
        foreach (WorkspaceTableControl control in panel.GetTables())
          control.ShowResultTableFlag = GetProject().IsResultTable(control.Table);
      }
    }

    /// <summary>
    /// Running needs an active action that is enabled while no run is in progress.
    /// </summary>
    public bool CanRunAction()
    {
      return GetActiveAction() != null && !GetActiveAction().IsDisabled && !AutoRunController.IsRunning();
    }

    public void RunActiveAction()
    {
      RunAction(GetActiveAction());
    }

    /// <summary>
    /// Runs up to action; disabled actions and calls during a run are ignored.
    /// </summary>
    public void RunAction(ActionBase action)
    {
      if (action == null || action.IsDisabled || AutoRunController.IsRunning())
        return;
      // A valid output is first invalidated through RefreshAction so the run recomputes it; when
      // AutoRun is on, that refresh also starts a project run before RunTo.
      if (action.IsOutputValid)
        RefreshAction(action);
      AutoRunController.RunTo(action);
    }

    public void RefreshActiveAction()
    {
      RefreshAction(GetActiveAction());
    }

    /// <summary>
    /// Invalidates action and everything depending on it, refreshes objects, buttons and counts,
    /// and runs the project when AutoRun is set.
    /// </summary>
    public void RefreshAction(ActionBase action)
    {
      if (action == null)
        return;
      ModelServices.InvalidateDependentTransformations(GetProject(), action);
      RefreshObjects();
      RefreshActionButtons();
      GetTableToolbar().UpdateWarningCount(null);
      GetTableToolbar().UpdateErrorCount(null);
      GetTableToolbar().ActivatePanel();
      if (GetProject().AutoRun)
        AutoRunController.RunProject();
    }

    /// <summary>
    /// Reapplies state and tooltip to every action button of every table control on every tab.
    /// </summary>
    public void RefreshActionButtons()
    {
      foreach (WorkspaceView panel in GetTabPanels())
      {
        foreach (WorkspaceTableControl control in panel.GetTables())
        {
          foreach (ActionButton button in control.ActionButtons)
          {
            ActionStyles.ApplyState(button);
            ActionStyles.ApplyTooltip(button);
          }
        }
      }
    }

    /// <summary>
    /// Updates whatever shows the action after its state changed: chart windows for chart actions,
    /// otherwise the buttons, table controls and value view, then report and toolbar views.
    /// </summary>
    public void RefreshActionState(ActionBase action, bool force)
    {
      if (action is ChartTransformation)
      {
        foreach (WorkspaceView panel in GetTabPanels())
        {
          foreach (ChartWindow chartWindow in panel.GetCharts())
          {
            if (chartWindow.GetChart().Action == action)
            {
              chartWindow.Refresh();
              // Only the first chart window per panel with that action is refreshed.
              break;
            }
          }
        }
        // The axis view is committed when it shows the chart of this chart action.
        if (GetSidePanel().IsAxisView() && GetSidePanel().GetAxisView().GetChart() == ((ChartTransformation)action).Chart)
          GetSidePanel().CommitCurrentView();
      }
      else
      {
        foreach (WorkspaceView panel in GetTabPanels())
        {
          foreach (WorkspaceTableControl control in panel.GetTables())
          {
            // Table controls without a button for the action are skipped.
            ActionButton button = control.FindActionButton(action);
            if (button == null)
              continue;
            ActionStyles.ApplyState(button);
            ActionStyles.ApplyTooltip(button);
            if (ActionIcons.HasImage(action))
              button.Image = ActionIcons.GetImage(action);
            // The control showing this action as active is refreshed along with the cell info, and
            // the column info too when it is the active control of the active panel.
            if (control.ActiveAction == action)
            {
              control.Refresh();
              AppServices.ShowCellInfo(control.ActiveCell, control.ActiveColumnFormat);
              if (panel == GetActivePanel() && control == GetActiveTableControl())
                AppServices.ShowColumnInfo(control.Table, control.ActiveAction, control.SelectedColumnName);
              break;
            }
            // A control whose active action has side effects and sits downstream of the changed
            // action is refreshed as well.
            if (control.ActiveAction.CausesSideEffects && UniqueNameGenerator.IsUpstreamOf(action, control.ActiveAction))
            {
              control.Refresh();
              AppServices.ShowCellInfo(control.ActiveCell, control.ActiveColumnFormat);
            }
            // After the first control that holds a button for the action, the rest of that panel's
            // controls are skipped.
            break;
          }
        }
        // The value view reloads for the same action or for a downstream action with side effects;
        // when both hold it reloads twice.
        if (GetSidePanel().IsValueView())
        {
          if (GetSidePanel().GetValueView().GetAction() == action)
            GetSidePanel().GetValueView().Reload(force);
          if (GetSidePanel().GetValueView().GetAction().CausesSideEffects && UniqueNameGenerator.IsUpstreamOf(action, GetSidePanel().GetValueView().GetAction()))
            GetSidePanel().GetValueView().Reload(force);
        }
      }
      // In locked mode the report view of the action's parent is redrawn only when the action is
      // the parent's last action.
      if (IsLocked() && action == action.Parent.LastAction)
      {
        ReportObjectView view = FindReportControl(action.Parent);
        if (view != null)
          view.Redraw();
      }
      if (GetActiveAction() == action)
        GetTableToolbar().ActivatePanel();
    }

    /// <summary>
    /// Refreshes every object control on every tab.
    /// </summary>
    public void RefreshObjects()
    {
      foreach (WorkspaceView panel in GetTabPanels())
      {
        foreach (WorkspaceObjectControl control in panel.GetObjects())
          control.Refresh();
      }
    }

    /// <summary>
    /// Page layouts are only updated in locked mode.
    /// </summary>
    public void RefreshPages()
    {
      if (IsLocked())
      {
        foreach (ReportPageEditor editor in GetChartPanels())
          editor.UpdatePageLayout();
      }
    }

    /// <summary>
    /// SingleOrDefault returns null when no item holds the tab and throws when more than one does.
    /// </summary>
    public SheetObject FindTabItem(Tab tab)
    {
      return GetTabItems().SingleOrDefault(item => item.GetTab() == tab);
    }

    /// <summary>
    /// Returns the first tab panel holding a control for the model object, or null.
    /// </summary>
    public WorkspaceView FindPanelForObject(ModelObject modelObject)
    {
      foreach (WorkspaceView panel in GetTabPanels())
      {
        if (panel.GetObjects().Any(control => control.ModelObject == modelObject))
          return panel;
      }
      return null;
    }

    public WorkspaceView FindPanelForTab(Tab tab)
    {
      return GetTabPanels().SingleOrDefault(panel => panel.GetTab() == tab);
    }

    public WorkspaceTableControl FindTableControl(Table table)
    {
      return FindObjectControl(table) as WorkspaceTableControl;
    }

    /// <summary>
    /// Searches tab by tab and stops at the first panel that has a control for the object; within a
    /// panel a duplicate control would throw.
    /// </summary>
    public WorkspaceObjectControl FindObjectControl(ModelObject modelObject)
    {
      WorkspaceObjectControl result = null;
      foreach (WorkspaceView panel in GetTabPanels())
      {
        result = panel.GetObjects().SingleOrDefault(control => control.ModelObject == modelObject);
        if (result != null)
          break;
      }
      return result;
    }

    /// <summary>
    /// Collects chart windows across every tab whose chart uses table as source.
    /// </summary>
    public List<ChartWindow> FindChartsForTable(Table table)
    {
      List<ChartWindow> result = new List<ChartWindow>();
      foreach (WorkspaceView panel in GetTabPanels())
      {
        IEnumerable<ChartWindow> charts = panel.GetCharts().Where(chartWindow => chartWindow.GetChart().SourceTable == table);
        if (charts.Any())
          result.AddRange(charts);
      }
      return result;
    }

    /// <summary>
    /// Report editors are matched by the tab returned from GetReport.
    /// </summary>
    public ReportPageEditor FindChartPanelForTab(Tab tab)
    {
      return GetChartPanels().SingleOrDefault(editor => editor.GetReport() == tab);
    }

    /// <summary>
    /// Looks up the report view for a model object in the report editor of the object's tab, or
    /// null.
    /// </summary>
    public ReportObjectView FindReportControl(ModelObject modelObject)
    {
      ReportPageEditor editor = FindChartPanelForTab(modelObject.Tab);
      if (editor != null)
        return editor.FindModelObjectView(modelObject);
      return null;
    }

    public ReportObjectView FindReportControlFor(ReportObject reportObject)
    {
      ReportPageEditor editor = FindChartPanelForTab(reportObject.Tab);
      if (editor != null)
        return editor.FindObjectView(reportObject);
      return null;
    }

    public Cell GetActiveCell()
    {
      if (GetActiveTableControl() != null)
        return GetActiveTableControl().ActiveCell;
      return null;
    }

    /// <summary>
    /// Without an active table control the format's default value is returned.
    /// </summary>
    public ColumnFormat GetActiveColumnFormat()
    {
      if (GetActiveTableControl() != null)
        return GetActiveTableControl().ActiveColumnFormat;
      return default(ColumnFormat);
    }

    /// <summary>
    /// Null when nothing is selected or when the selected object is not a table.
    /// </summary>
    public Table GetActiveTable()
    {
      return GetActiveObject() as Table;
    }

    public ModelObject GetActiveObject()
    {
      if (GetActiveObjectControl() == null)
        return null;
      return GetActiveObjectControl().ModelObject;
    }

    public void SelectObject(ModelObject modelObject)
    {
      if (modelObject != null)
        SelectObjectControl(FindObjectControl(modelObject));
    }

    public WorkspaceObjectControl GetActiveObjectControl()
    {
      if (GetActivePanel() != null)
        return GetActivePanel().GetSelectedObject();
      return null;
    }

    /// <summary>
    /// The control's own tab is activated first, so the panel that receives the selection is the
    /// one holding the control; a null control clears the active panel's selection.
    /// </summary>
    public void SelectObjectControl(WorkspaceObjectControl control)
    {
      if (control != null)
        ActivateTab(control.Workspace);
      if (GetActivePanel() != null)
        GetActivePanel().SetSelectedObject(control);
    }

    public WorkspaceTableControl GetActiveTableControl()
    {
      return GetActiveObjectControl() as WorkspaceTableControl;
    }

    public ChartWindow GetActiveChartControl()
    {
      return GetActiveObjectControl() as ChartWindow;
    }

    /// <summary>
    /// Everything "active" here starts from the tab list's selected item; a missing or non-sheet
    /// item means there is no active panel.
    /// </summary>
    public WorkspaceView GetActivePanel()
    {
      if (tabListBox.SelectedItem != null && tabListBox.SelectedItem is SheetObject)
        return ((SheetObject)tabListBox.SelectedItem).GetWorkspaceView();
      return null;
    }

    /// <summary>
    /// Selects the tab item whose workspace view is the given view.
    /// </summary>
    public void ActivateTab(WorkspaceView view)
    {
      SelectTabItem(tabListBox.GetTabs().Cast<SheetObject>().SingleOrDefault(item => item.GetWorkspaceView() == view));
    }

    public Tab GetActiveTab()
    {
      if (GetSelectedTabItem() != null)
        return GetSelectedTabItem().GetTab();
      return null;
    }

    public void SelectTab(Tab tab)
    {
      SelectTabItem(FindTabItem(tab));
    }

    public SheetObject GetSelectedTabItem()
    {
      return (SheetObject)tabListBox.SelectedItem;
    }

    /// <summary>
    /// Returns early when the item is already selected, so no assignment is made.
    /// </summary>
    public void SelectTabItem(SheetObject item)
    {
      if (tabListBox.SelectedItem == item)
        return;
      tabListBox.SelectedItem = item;
    }

    /// <summary>
    /// Closing is skipped when the tab list refuses it or the side panel's confirmation returns
    /// false; a null answer lets the close go ahead.
    /// </summary>
    public void TryCloseTab()
    {
      if (!tabListBox.CanCloseTab())
        return;
      bool? confirmed = GetSidePanel().ConfirmCurrentView(false);
      if (confirmed == false)
        return;
      tabListBox.CloseTab();
    }

    public void TryReopenTab()
    {
      if (!tabListBox.CanReopenTab())
        return;
      bool? confirmed = GetSidePanel().ConfirmCurrentView(false);
      if (confirmed == false)
        return;
      tabListBox.ReopenTab();
    }

    /// <summary>
    /// Cycles through the active tab's objects: with none selected the first is taken, and after
    /// the last it wraps to the first.
    /// </summary>
    public void SelectNextObject()
    {
      if (GetActiveTab() == null)
        return;
      if (GetActiveObject() == null)
      {
        if (GetActiveTab().ModelObjects.Count > 0)
          SelectObject(GetActiveTab().ModelObjects[0]);
      }
      else if (GetActiveTab().ModelObjects.Count > 1)
      {
        // For 3 objects with index 2 active, the index is not below 2, so selection wraps to
        // object 0.
        int index = GetActiveTab().ModelObjects.IndexOf(GetActiveObject());
        if (index < GetActiveTab().ModelObjects.Count - 1)
        {
          SelectObject(GetActiveTab().ModelObjects[index + 1]);
          return;
        }
        SelectObject(GetActiveTab().ModelObjects[0]);
      }
    }

    public ActionBase GetActiveAction()
    {
      if (GetActiveTableControl() != null)
        return GetActiveTableControl().ActiveAction;
      return null;
    }

    /// <summary>
    /// Selects the action's table control, then makes the action its active action; actions without
    /// a table are ignored.
    /// </summary>
    public void SelectAction(ActionBase action)
    {
      if (action.Table != null)
      {
        SelectObjectControl(FindObjectControl(action.Table));
        if (GetActiveTableControl() != null)
          GetActiveTableControl().ActiveAction = action;
      }
    }

    public bool IsActionSelected()
    {
      return GetActiveTableControl() != null && GetActiveTableControl().IsActiveActionSelected;
    }

    public void SetActionSelected(bool selected)
    {
      if (GetActiveTableControl() != null)
        GetActiveTableControl().SelectActiveAction(selected, true);
    }

    /// <summary>
    /// Null, not empty, when no table control is active.
    /// </summary>
    public List<ActionBase> GetSelectedActions()
    {
      if (GetActiveTableControl() != null)
        return GetActiveTableControl().SelectedActions;
      return null;
    }

    public bool HasSelectedActions()
    {
      return GetActiveTableControl() != null && GetActiveTableControl().HasSelectedActions;
    }

    public bool HasMultipleActionsSelected()
    {
      return GetActiveTableControl() != null && GetActiveTableControl().HasSelectedActions && GetActiveTableControl().SelectedActions.Count > 1;
    }

    public bool HasSelectedColumns()
    {
      return GetActiveTableControl() != null && GetActiveTableControl().HasSelectedColumns;
    }

    public List<Column> GetSelectedColumns()
    {
      if (GetActiveTableControl() != null)
        return GetActiveTableControl().SelectedColumns;
      return null;
    }

    /// <summary>
    /// Builds a new list of workspace views on every call, in tab order.
    /// </summary>
    public List<WorkspaceView> GetTabPanels()
    {
      return tabListBox.GetTabs().Cast<SheetObject>().Select(item => item.GetWorkspaceView()).ToList();
    }

    /// <summary>
    /// Builds a new list of every tab's report editor.
    /// </summary>
    public List<ReportPageEditor> GetChartPanels()
    {
      return tabListBox.GetTabs().Cast<SheetObject>().Select(item => item.GetReportEditor()).ToList();
    }

    public List<SheetObject> GetTabItems()
    {
      return tabListBox.GetTabs().Cast<SheetObject>().ToList();
    }

    /// <summary>
    /// Scrolls to the active action's button when it is visible, otherwise to its table control.
    /// </summary>
    private void BringActiveActionIntoView()
    {
      if (GetActiveTableControl() != null && GetActiveTableControl().ActiveActionButton != null)
      {
        if (GetActiveTableControl().ActiveActionButton.IsVisible)
        {
          GetActiveTableControl().ActiveActionButton.BringIntoView();
          return;
        }
        GetActiveTableControl().BringIntoView();
      }
    }

    /// <summary>
    /// Selects action for the user, leaving report view and detail mode as needed, and returns
    /// false when the side panel's view refuses or an error occurs.
    /// </summary>
    public bool TrySelectAction(ActionBase action)
    {
      if (action == null)
        return false;
      try
      {
        // In locked mode the workspace tab is shown first, since actions are only shown there.
        if (IsLocked())
          GetTableToolbar().ShowWorkspaceTab();
        // Detail mode is left when it shows an object other than the action's chart or table.
        if (IsInDetailMode())
        {
          if (action is ChartTransformation && GetActiveObject() != ((ChartTransformation)action).Chart)
            SetDetailMode(false);
          else if (!(action is ChartTransformation) && GetActiveObject() != action.Table)
            SetDetailMode(false);
        }
        // An already active and selected action just needs scrolling into view.
        if (GetActiveAction() == action && IsActionSelected())
        {
          BringActiveActionIntoView();
          return true;
        }
        if (action is ChartTransformation && GetActiveObject() == ((ChartTransformation)action).Chart)
          return true;
        // Only an explicit false from the side panel cancels; a null answer continues.
        bool? confirmed = GetSidePanel().ConfirmCurrentView(true);
        if (confirmed == false)
          return false;
        // Chart actions select their chart window; other actions select the action button in their
        // table.
        if (action is ChartTransformation)
        {
          SelectObjectControl(FindObjectControl(((ChartTransformation)action).Chart));
          GetActiveObjectControl().BringIntoView();
        }
        else
        {
          SelectAction(action);
          SetActionSelected(true);
          BringActiveActionIntoView();
        }
        return true;
      }
      catch (Exception ex)
      {
        AppServices.HandleError(ex, StringTable.Lookup(1419686763));
        return false;
      }
    }

    /// <summary>
    /// Selects the object's control unless it is already active; the side panel may cancel with
    /// false.
    /// </summary>
    public bool TrySelectObject(ModelObject modelObject)
    {
      if (IsLocked())
        GetTableToolbar().ShowWorkspaceTab();
      if (GetActiveObject() == modelObject)
        return true;
      bool? confirmed = GetSidePanel().ConfirmCurrentView(true);
      if (confirmed == false)
        return false;
      SelectObjectControl(FindObjectControl(modelObject));
      return true;
    }

    public void ResetTabs()
    {
      tabListBox.ResetTabs();
    }

    /// <summary>
    /// Cancels any title edits still open in the active panel.
    /// </summary>
    public void ApplyTabFormatting()
    {
      if (GetActivePanel() != null)
        GetActivePanel().CancelAllTitleEdits();
    }

    /// <summary>
    /// Opens the publish dialog with the active action's dataset and the table name when the active
    /// control allows sending.
    /// </summary>
    public void SendDatasetToConnector()
    {
      if (GetActiveTableControl() == null || !GetActiveTableControl().CanSendDataset)
        return;
      PublishDatasetWindow.ShowPublishDialog(GetActiveAction().FirstOutput.Dataset, GetActiveTable().Name);
    }

    /// <summary>
    /// Asks for a dataset to receive and routes it by mode: sandbox imports create or replace a
    /// sandbox table, other modes add an import action as a new table.
    /// </summary>
    public void ImportDataset()
    {
      ImportMode mode;
      string path;
      Dataset dataset;
      string tableName;
      DataConnectorDefinition connector;
      if (ReceiveDatasetWindow.TryReceiveDataset(GetProject(), out mode, out path, out dataset, out tableName, out connector))
      {
        // In sandbox mode an empty table name means a new sandbox table, otherwise the named
        // sandbox is refilled.
        if (mode == ImportMode.Sandbox)
        {
          if (string.IsNullOrEmpty(tableName))
          {
            AddSandboxFromDataset(dataset);
            return;
          }
          ReplaceSandboxDataset(tableName, dataset);
          return;
        }
        // File mode builds the import from the path alone; other modes also pass the connector.
        ImportDatasetTransformation import = mode == ImportMode.File ? new ImportDatasetTransformation(path) : new ImportDatasetTransformation(connector, path);
        import.IsEdited = true;
        // The new table is named after the file name part of path and gets a unique name.
        AddTransformation(import, null, System.IO.Path.GetFileName(path), true, false, true);
      }
    }

    /// <summary>
    /// Serializes the selected object to XML under its type name and puts it on the clipboard in a
    /// custom format.
    /// </summary>
    public void CopyObject()
    {
      if (GetActiveObject() == null)
        return;
      try
      {
        XDocument document = new XDocument();
        document.Add(GetActiveObject().Save(GetActiveObject().GetType().Name));
        string xml = document.ToString();
        ActionStyles.SetClipboardData(StringTable.Lookup(1419686658), xml, null);
      }
      catch (Exception ex)
      {
        ActivityLog.LogError(ex, StringTable.Lookup(1419686685));
        MessageService.ShowError(StringTable.Lookup(1419669236) + ex.Message, null);
      }
    }

    /// <summary>
    /// Checks for the custom clipboard format that CopyObject writes.
    /// </summary>
    public bool ClipboardHasObject()
    {
      return Clipboard.ContainsData(StringTable.Lookup(1419686658));
    }

    /// <summary>
    /// Reads an object from the clipboard XML, gives it a unique name, places it at position on the
    /// active tab, rebinds its table references by name and adds it with an undo command.
    /// </summary>
    public void PasteObject(Point position)
    {
      if (!ClipboardHasObject())
        return;
      try
      {
        XDocument document = XDocument.Parse(Clipboard.GetData(StringTable.Lookup(1419686658)).ToString());
        // The root element name picks the type to create; a null result leaves the paste doing
        // nothing.
        ModelObject modelObject = ModelObject.Create(document.Root.Name.LocalName);
        if (modelObject != null)
        {
          modelObject.Read(document.Root);
          // The name is made unique against every model object name in the project.
          modelObject.Name = UniqueNameGenerator.UniqueName(modelObject.Name, GetProject().ModelObjects.Select(item => item.Name));
          modelObject.Left = position.X;
          modelObject.Top = position.Y;
          modelObject.Tab = GetActivePanel().GetTab();
          ActivityLog.ObjectPasted(modelObject, GetActivePanel().GetTab());
          // References are stored by name in the XML, so each one is looked up again in this
          // project; names with no match leave the reference unset.
          foreach (ActionBase action in modelObject.Actions)
          {
            if (action is DeriveTableTransformation)
            {
              DeriveTableTransformation derive = (DeriveTableTransformation)action;
              Table table = GetProject().ModelObjects.FindTableByKey(derive.SourceTableName);
              if (table != null)
                derive.SourceTable = table;
            }
            else if (action is ChartTransformation)
            {
              ChartTransformation chartTransformation = (ChartTransformation)action;
              Table table = GetProject().ModelObjects.FindTableByKey(chartTransformation.Chart.SourceTableName);
              if (table != null)
                chartTransformation.Chart.SourceTable = table;
              // Sort-series references of categories are read back after the chart's series are
              // present.
              foreach (Category category in chartTransformation.Chart.Categories)
                category.ReadSortSeriesReference();
            }
            else if (action.InputCount == 2)
            {
              Table table = GetProject().ModelObjects.FindTableByKey(action.SecondTableName);
              if (table != null)
                action.SecondTable = table;
            }
            // Properties are validated against this project after references are rebound.
            action.ValidateProperties(GetProject());
          }
          // Anything that is not a table is treated as a chart.
          if (modelObject is Table)
          {
            Table table = (Table)modelObject;
            AddTableControl(table, false);
            PushCommand(new PasteTableCommand(this, table));
          }
          else
          {
            Chart chart = (Chart)modelObject;
            AddChartControl(chart, false);
            PushCommand(new PasteChartCommand(this, chart));
          }
          MarkChanged();
          if (GetProject().AutoRun)
            AutoRunController.RunProject();
        }
      }
      catch (Exception ex)
      {
        ActivityLog.LogError(ex, null);
        MessageService.ShowError(StringTable.Lookup(1419686715) + ex.Message, null);
      }
    }

    public bool HasCopyableActions()
    {
      return CollectionChecks.IsNotEmpty(GetSelectedActions());
    }

    /// <summary>
    /// Serializes the selected actions, each under its type name, inside one wrapping root element
    /// and puts the document on the clipboard in a custom format.
    /// </summary>
    public void CopyActions()
    {
      if (!HasCopyableActions())
        return;
      try
      {
        XDocument document = new XDocument();
        XElement root = new XElement(StringTable.Lookup(1419686878));
        document.Add(root);
        foreach (ActionBase action in GetSelectedActions())
          root.Add(action.Save(action.GetType().Name));
        string xml = document.ToString();
        ActionStyles.SetClipboardData(StringTable.Lookup(1419686888), xml, null);
      }
      catch (Exception ex)
      {
        ActivityLog.LogError(ex, StringTable.Lookup(1419686785));
        MessageService.ShowError(StringTable.Lookup(1419669236) + ex.Message, null);
      }
    }

    public bool ClipboardHasActions()
    {
      return GetActiveTable() != null && Clipboard.ContainsData(StringTable.Lookup(1419686888));
    }

    /// <summary>
    /// Reads actions from the clipboard and inserts them into the active table after index, or at
    /// the end when index is -1.
    /// </summary>
    public void PasteActions(int index)
    {
      if (!ClipboardHasActions())
        return;
      try
      {
        XElement root = XDocument.Parse(Clipboard.GetData(StringTable.Lookup(1419686888)).ToString()).Element(StringTable.Lookup(1419686878));
        List<ActionBase> actions = new List<ActionBase>();
        bool hasDerive = false;
        bool hasSandbox = false;
        foreach (XElement element in root.Elements())
        {
          ActionBase action = ActionBase.Create(element.Name.ToString());
          action.Read(element);
          // Derive and sandbox actions cannot be pasted into an existing table; they are skipped
          // and only remembered for the message below.
          if (action is DeriveTableTransformation)
          {
            hasDerive = true;
          }
          else if (action is SandboxTransformation)
          {
            hasSandbox = true;
          }
          else
          {
            actions.Add(action);
            // A two-input action keeps its second table only when it is another table that does
            // not depend on the active table; otherwise the reference is cleared.
            if (action.InputCount == 2)
            {
              Table table = GetProject().ModelObjects.FindTableByKey(action.SecondTableName);
              if (table != null)
              {
                if (GetActiveTable() == table || MorphUtil.IsTableCyclicallyDependent(GetActiveTable(), table))
                {
                  action.SecondTable = null;
                  action.SecondTableName = string.Empty;
                }
                else
                {
                  action.SecondTable = table;
                }
              }
            }
          }
        }
        // Error messages are shown only when nothing was pasted, derive actions taking precedence
        // over sandbox actions.
        if (CollectionChecks.IsNotEmpty(actions))
        {
          // -1 becomes the current count (append), any other index moves one past it so the paste
          // lands after that action; for example 2 becomes 3.
          if (index == -1)
            index = GetActiveTable().Actions.Count;
          else
            index++;
          ActivityLog.ActionsPasted(actions, GetActiveTable(), index);
          AddActionsToTable(GetActiveTable(), actions, index, true, false);
          PushCommand(new PasteActionsCommand(this, actions, index));
          MarkChanged();
          if (GetProject().AutoRun)
            AutoRunController.RunProject();
        }
        else if (hasDerive)
        {
          MessageService.ShowError(StringTable.Lookup(1419686804), null);
        }
        else if (hasSandbox)
        {
          MessageService.ShowError(StringTable.Lookup(1419686999), null);
        }
      }
      catch (Exception ex)
      {
        ActivityLog.LogError(ex, null);
        MessageService.ShowError(StringTable.Lookup(1419686927) + ex.Message, null);
      }
    }

    public bool CanPasteIntoTab()
    {
      return GetActivePanel() != null && Clipboard.ContainsData(StringTable.Lookup(1419686888));
    }

    /// <summary>
    /// Pastes the clipboard actions as a new table on the active tab; unlike PasteActions, derive
    /// actions are kept and rebound.
    /// </summary>
    public void PasteActionsIntoTab()
    {
      if (!CanPasteIntoTab())
        return;
      try
      {
        XElement root = XDocument.Parse(Clipboard.GetData(StringTable.Lookup(1419686888)).ToString()).Element(StringTable.Lookup(1419686878));
        List<ActionBase> actions = new List<ActionBase>();
        foreach (XElement element in root.Elements())
        {
          ActionBase action = ActionBase.Create(element.Name.ToString());
          action.Read(element);
          actions.Add(action);
          // Second tables and derive sources are relinked by name; names with no match leave the
          // reference unset.
          if (action.InputCount == 2)
          {
            Table table = GetProject().ModelObjects.FindTableByKey(action.SecondTableName);
            if (table != null)
              action.SecondTable = table;
          }
          else if (action is DeriveTableTransformation)
          {
            DeriveTableTransformation derive = (DeriveTableTransformation)action;
            Table table = GetProject().ModelObjects.FindTableByKey(derive.SourceTableName);
            if (table != null)
              derive.SourceTable = table;
          }
        }
        if (CollectionChecks.IsNotEmpty(actions))
        {
          // The new table gets a unique default name and the actions are appended in clipboard
          // order.
          Table table = ActionStyles.CreateTable(GetActivePanel(), null, null, StringTable.Lookup(1419660225), true, null);
          foreach (ActionBase action in actions)
            UniqueNameGenerator.AddAction(table, action, -1, true);
          AddTableControl(table, false);
          ActivityLog.ActionsPastedAsTable(table);
          PushCommand(new PasteActionsAsTableCommand(this, table));
          MarkChanged();
          if (GetProject().AutoRun)
            AutoRunController.RunProject();
        }
      }
      catch (Exception ex)
      {
        ActivityLog.LogError(ex, null);
        MessageService.ShowError(StringTable.Lookup(1419686959) + ex.Message, null);
      }
    }

    /// <summary>
    /// Serializes the whole active tab to XML under a fixed element name and puts it on the
    /// clipboard in a custom format.
    /// </summary>
    public void CopyTable()
    {
      if (GetActiveTab() == null)
        return;
      try
      {
        // Images are stored as Base64 text before saving, so they travel inside the XML.
        foreach (ReportImage image in GetActiveTab().ReportObjects.OfType<ReportImage>())
        {
          if (image.Image != null)
            image.SerializedImage = Convert.ToBase64String(WpfUtil.BitmapToByteArray(image.Image));
        }
        XDocument document = new XDocument();
        document.Add(GetActiveTab().Save(StringTable.Lookup(1419648851)));
        string xml = document.ToString();
        ActionStyles.SetClipboardData(StringTable.Lookup(1419687130), xml, null);
      }
      catch (Exception ex)
      {
        ActivityLog.LogError(ex, StringTable.Lookup(1419687150));
        MessageService.ShowError(StringTable.Lookup(1419669236) + ex.Message, null);
      }
    }

    public bool ClipboardHasTable()
    {
      return Clipboard.ContainsData(StringTable.Lookup(1419687130));
    }

    /// <summary>
    /// Pastes a tab from the clipboard before insertBefore, giving the tab and each of its objects
    /// unique names and relinking references to the pasted copies first.
    /// </summary>
    public void PasteTable(Tab insertBefore)
    {
      if (!ClipboardHasTable())
        return;
      try
      {
        XDocument document = XDocument.Parse(Clipboard.GetData(StringTable.Lookup(1419687130)).ToString());
        Tab tab = new Tab();
        tab.Read(document.Root);
        // The tab name is made unique against existing tab names.
        tab.Name = UniqueNameGenerator.UniqueName(tab.Name, GetProject().Tabs.Select(item => item.Name));
        Dictionary<string, ModelObject> pastedObjects = new Dictionary<string, ModelObject>();
        // New names are added to this list as they are made, so two pasted objects cannot end up
        // with the same name.
        List<string> names = GetProject().ModelObjects.Select(item => item.Name).ToList();
        foreach (ModelObject modelObject in tab.ModelObjects)
        {
          string uniqueName = UniqueNameGenerator.UniqueName(modelObject.Name, names);
          // The map is keyed by the name from the clipboard, before renaming; a duplicate name
          // inside the pasted tab throws here.
          pastedObjects.Add(modelObject.Name, modelObject);
          modelObject.Name = uniqueName;
          names.Add(uniqueName);
        }
        // References are resolved against the pasted objects first and the project second; if the
        // project holds Table1 and so does the pasted tab, a derive pointing at Table1 links to
        // the pasted copy under its new name.
        foreach (ModelObject modelObject in tab.ModelObjects)
        {
          foreach (ActionBase action in modelObject.Actions)
          {
            if (action is DeriveTableTransformation)
            {
              DeriveTableTransformation derive = (DeriveTableTransformation)action;
              if (pastedObjects.ContainsKey(derive.SourceTableName))
                derive.SourceTable = (Table)pastedObjects[derive.SourceTableName];
              else
                derive.SourceTable = GetProject().ModelObjects.FindTableByKey(derive.SourceTableName);
            }
            else if (action is ChartTransformation)
            {
              ChartTransformation chartTransformation = (ChartTransformation)action;
              if (pastedObjects.ContainsKey(chartTransformation.Chart.SourceTableName))
                chartTransformation.Chart.SourceTable = (Table)pastedObjects[chartTransformation.Chart.SourceTableName];
              else
                chartTransformation.Chart.SourceTable = GetProject().ModelObjects.FindTableByKey(chartTransformation.Chart.SourceTableName);
              foreach (Category category in chartTransformation.Chart.Categories)
                category.ReadSortSeriesReference();
            }
            else if (action.InputCount == 2)
            {
              if (pastedObjects.ContainsKey(action.SecondTableName))
                action.SecondTable = (Table)pastedObjects[action.SecondTableName];
              else
                action.SecondTable = GetProject().ModelObjects.FindTableByKey(action.SecondTableName);
            }
          }
        }
        // Report objects are relinked the same way, and each model object gets its report object
        // back.
        foreach (ReportModelObject reportObject in tab.ReportModelObjects)
        {
          if (pastedObjects.ContainsKey(reportObject.ModelObjectName))
            reportObject.ModelObject = pastedObjects[reportObject.ModelObjectName];
          else
            reportObject.ModelObject = GetProject().ModelObjects.FindByKey(reportObject.ModelObjectName);
          reportObject.ModelObject.ReportObject = reportObject;
        }
        // Images stored as Base64 by CopyTable are decoded back into bitmaps.
        foreach (ReportImage image in tab.ReportObjects.OfType<ReportImage>())
        {
          if (!string.IsNullOrEmpty(image.SerializedImage))
            image.Image = WpfUtil.ByteArrayToBitmap(Convert.FromBase64String(image.SerializedImage));
        }
        // Insert position is the index of insertBefore's item; when no item matches, IndexOf gives
        // -1.
        InsertTab(tab, tabListBox.Items.IndexOf(FindTabItem(insertBefore)));
        // Validation runs after the tab is inserted, once every object is part of the project.
        foreach (ModelObject modelObject in tab.ModelObjects)
        {
          foreach (ActionBase action in modelObject.Actions)
            action.ValidateProperties(GetProject());
        }
        PushCommand(new PasteTabCommand(this, tab));
        SelectTab(tab);
        ActivityLog.TabPasted(tab);
        MarkChanged();
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      catch (Exception ex)
      {
        ActivityLog.LogError(ex, null);
        MessageService.ShowError(StringTable.Lookup(1419686715) + ex.Message, null);
      }
    }

    public WorkspaceView GetEditingPanel()
    {
      return editingPanel;
    }

    private void SetEditingPanel(WorkspaceView value)
    {
      editingPanel = value;
    }

    public bool IsInDetailMode()
    {
      return detailMode;
    }

    /// <summary>
    /// Entering maximizes the active panel and switches the side panel and main window to their
    /// detail views; leaving reverses these steps.
    /// </summary>
    public void SetDetailMode(bool value)
    {
      // Calls that would not change the mode do nothing, so it is safe to call
      // SetDetailMode(false) repeatedly.
      if (detailMode == value)
        return;
      // The flag is stored before the checks below, so leaving without an editing panel still
      // turns the mode off.
      detailMode = value;
      if (detailMode)
      {
        ActivityLog.DetailModeEntered();
        tabListBox.EnterDetailMode();
        SetEditingPanel(GetActivePanel());
        GetEditingPanel().SetMaximized(true);
        GetSidePanel().PrepareCurrentView();
        AppServices.GetMainWindow().ShowChartsTab();
        return;
      }
      if (GetEditingPanel() == null)
        return;
      ActivityLog.DetailModeExited();
      tabListBox.ExitDetailMode();
      GetEditingPanel().SetMaximized(false);
      SetEditingPanel(null);
      GetSidePanel().ReleaseCurrentView();
      AppServices.GetMainWindow().ShowFormulaTab();
    }

    /// <summary>
    /// Null outside detail mode; otherwise the object the editing panel is resizing.
    /// </summary>
    public WorkspaceObjectControl GetEditingObjectControl()
    {
      if (GetEditingPanel() != null)
        return GetEditingPanel().GetResizingObject();
      return null;
    }

    public bool IsLocked()
    {
      return locked;
    }

    /// <summary>
    /// Propagates the new locked state to every tab item; unchanged values are ignored.
    /// </summary>
    public void SetLocked(bool value)
    {
      if (locked == value)
        return;
      locked = value;
      GetTabItems().ForEach(item => item.SetLocked(locked));
    }

    /// <summary>
    /// Shows the page setup dialog and refreshes pages when it is confirmed, marking the project
    /// changed only when the setup actually differs.
    /// </summary>
    public void ApplyPageSetup()
    {
      // The clone keeps the pre-dialog setup, since the dialog edits the project's setup in place.
      PageSetup previous = GetProject().PageSetup.Clone();
      if (PageSetupDialog.ShowPageSetupDialog(GetProject().PageSetup))
      {
        if (!previous.Equals(GetProject().PageSetup))
          MarkChanged();
        RefreshPages();
      }
    }

    /// <summary>
    /// Flips page borders, then refreshes pages, which only has an effect in locked mode.
    /// </summary>
    public void TogglePageBorders()
    {
      GetProject().ShowPageBorders = !GetProject().ShowPageBorders;
      MarkChanged();
      RefreshPages();
    }

    /// <summary>
    /// Adds a report object to the selected tab, optionally at position; without a report panel
    /// (locked mode) or with a null object nothing happens.
    /// </summary>
    public void AddReportObject(ReportObject reportObject, Point? position, bool select)
    {
      if (GetReportPanel() != null && reportObject != null)
      {
        ActivityLog.ReportObjectAdded(reportObject, GetSelectedTabItem().GetTab());
        // The command is pushed before the position is applied.
        PushCommand(new AddReportObjectCommand(this, reportObject));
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

    public void DeleteSelectedReportObject()
    {
      DeleteReportObject(GetSelectedReportObject());
    }

    /// <summary>
    /// Removes a report object and, for a model-backed one, flags its model object as having its
    /// report object removed.
    /// </summary>
    public void DeleteReportObject(ReportObject reportObject)
    {
      if (reportObject != null)
      {
        ActivityLog.ReportObjectRemoved(reportObject);
        PushCommand(new RemoveReportObjectCommand(this, reportObject));
        if (reportObject is ReportModelObject)
          ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved = true;
        RemoveReportObject(reportObject);
        MarkChanged();
      }
    }

    /// <summary>
    /// Report panels exist only in locked mode with a sheet item selected.
    /// </summary>
    internal ReportPageEditor GetReportPanel()
    {
      if (IsLocked() && tabListBox.SelectedItem != null && tabListBox.SelectedItem is SheetObject)
        return ((SheetObject)tabListBox.SelectedItem).GetReportEditor();
      return null;
    }

    /// <summary>
    /// In locked mode selects the tab whose report editor is the given one.
    /// </summary>
    internal void SelectReportPanel(ReportPageEditor editor)
    {
      if (IsLocked())
        SelectTabItem(tabListBox.GetTabs().Cast<SheetObject>().SingleOrDefault(item => item.GetReportEditor() == editor));
    }

    internal ReportObject GetSelectedReportObject()
    {
      if (GetReportPanel() != null)
        return GetReportPanel().GetSelectedReportObject();
      return null;
    }

    internal void SetSelectedReportObject(ReportObject reportObject)
    {
      if (GetReportPanel() != null)
        GetReportPanel().SelectReportObject(reportObject);
    }

    #region Context menu handlers

    /// <summary>
    /// Enables tab menu items each time the menu opens; the duplicate item follows CanDeleteTab, so
    /// it needs at least two tabs.
    /// </summary>
    private void TabContextMenu_Opened(object sender, RoutedEventArgs e)
    {
      ContextMenu menu = (ContextMenu)sender;
      ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "_menuItem_moveup")).IsEnabled = CanMoveTabLeft();
      ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "_menuItem_movedown")).IsEnabled = CanMoveTabRight();
      ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "_menuItem_pastetabfromclipboard")).IsEnabled = ClipboardHasTable();
      ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "_menuItem_duplicatetab")).IsEnabled = CanDeleteTab();
    }

    private void AddTab_Click(object sender, RoutedEventArgs e)
    {
      tabListBox.AddNewTab();
    }

    private void MoveTabLeft_Click(object sender, RoutedEventArgs e)
    {
      MoveTabLeft();
    }

    private void MoveTabRight_Click(object sender, RoutedEventArgs e)
    {
      MoveTabRight();
    }

    private void CopyTab_Click(object sender, RoutedEventArgs e)
    {
      CopyTable();
    }

    /// <summary>
    /// Pastes the clipboard tab before the active tab.
    /// </summary>
    private void PasteTab_Click(object sender, RoutedEventArgs e)
    {
      PasteTable(GetActiveTab());
    }

    private void RemoveTab_Click(object sender, RoutedEventArgs e)
    {
      tabListBox.RemoveSelectedTab();
    }

    #endregion

    /// <summary>
    /// True when the active panel has visible objects to hide.
    /// </summary>
    public bool CanUndoPanel()
    {
      return GetActivePanel() != null && GetActivePanel().HasVisibleObjects();
    }

    public bool CanRedoPanel()
    {
      return GetActivePanel() != null && GetActivePanel().HasHiddenObjects();
    }

    /// <summary>
    /// Hides every object in the active panel and marks the project changed; RedoPanel shows them
    /// again.
    /// </summary>
    public void UndoPanel()
    {
      GetActivePanel().HideAllObjects();
      MarkChanged();
    }

    public void RedoPanel()
    {
      GetActivePanel().ShowAllObjects();
      MarkChanged();
    }

    /// <summary>
    /// Adds a control for table to the workspace view of its tab, registers the table with the tab,
    /// selects it and returns the control; restoreReport also reattaches its report view.
    /// </summary>
    public WorkspaceTableControl AddTableControl(Table table, bool restoreReport)
    {
      SheetObject item = FindTabItem(table.Tab);
      WorkspaceTableControl control = item.GetWorkspaceView().AddTable(table, true);
      UniqueNameGenerator.AddTableToTab(table.Tab, table);
      AppServices.RefreshCommands();
      control.UpdateLayout();
      UpdateTableViews();
      SetDetailMode(false);
      // When restoring, dependents of the table's source action are invalidated so they recompute.
      if (restoreReport)
        ModelServices.InvalidateDependentTransformations(GetProject(), table.SourceAction);
      RefreshActionButtons();
      item.GetWorkspaceView().SelectTable(control);
      // The report view is restored only for tables whose report object exists and was not
      // removed; otherwise, in locked mode, the report layout is refreshed.
      if (restoreReport && !table.IsReportObjectRemoved && table.ReportObject != null)
        item.GetReportEditor().AddObjectView(table.ReportObject, true);
      else if (IsLocked())
        item.GetReportEditor().RefreshLayout();
      return control;
    }

    /// <summary>
    /// Detaches a table's control and report view and removes the table from the project, then
    /// selects the tab's last remaining object if there is one.
    /// </summary>
    public void RemoveTableControl(Table table)
    {
      SheetObject item = FindTabItem(table.Tab);
      WorkspaceObjectControl control = item.GetWorkspaceView().FindObjectControl(table);
      item.GetWorkspaceView().DetachObject(control);
      if (!table.IsReportObjectRemoved && table.ReportObject != null)
        item.GetReportEditor().RemoveObjectView(table.ReportObject);
      UniqueNameGenerator.RemoveTable(GetProject(), table);
      RefreshActionButtons();
      RefreshObjects();
      AppServices.RefreshCommands();
      UpdateTableViews();
      SetDetailMode(false);
      if (CollectionChecks.IsNotEmpty(item.GetWorkspaceView().GetObjects()))
        item.GetWorkspaceView().SetSelectedObject(item.GetWorkspaceView().GetObjects().Last());
    }

    /// <summary>
    /// Chart counterpart of AddTableControl: adds and selects the chart window, refreshes it and
    /// restores its report view when asked.
    /// </summary>
    public void AddChartControl(Chart chart, bool restoreReport)
    {
      SheetObject item = FindTabItem(chart.Tab);
      ChartWindow chartWindow = item.GetWorkspaceView().AddChart(chart, true);
      UniqueNameGenerator.AddChartToTab(chart.Tab, chart);
      chartWindow.UpdateLayout();
      UpdateTableViews();
      SetDetailMode(false);
      item.GetWorkspaceView().SetSelectedObject(chartWindow);
      chartWindow.Refresh();
      if (restoreReport && !chart.IsReportObjectRemoved && chart.ReportObject != null)
      {
        item.GetReportEditor().AddObjectView(chart.ReportObject, true);
        return;
      }
      if (IsLocked())
        item.GetReportEditor().RefreshLayout();
    }

    /// <summary>
    /// Chart counterpart of RemoveTableControl.
    /// </summary>
    public void RemoveChartControl(Chart chart)
    {
      SheetObject item = FindTabItem(chart.Tab);
      WorkspaceObjectControl control = item.GetWorkspaceView().FindObjectControl(chart);
      item.GetWorkspaceView().DetachObject(control);
      if (!chart.IsReportObjectRemoved && chart.ReportObject != null)
        item.GetReportEditor().RemoveObjectView(chart.ReportObject);
      UniqueNameGenerator.RemoveChart(GetProject(), chart);
      UpdateTableViews();
      SetDetailMode(false);
      if (CollectionChecks.IsNotEmpty(item.GetWorkspaceView().GetObjects()))
        item.GetWorkspaceView().SetSelectedObject(item.GetWorkspaceView().GetObjects().Last());
    }

    /// <summary>
    /// Moves an object between tabs by reusing its existing control: detached from the source view,
    /// the model tab changed, then attached to the target view.
    /// </summary>
    public void MoveObjectToTab(ModelObject modelObject, Tab tab)
    {
      SheetObject source = FindTabItem(modelObject.Tab);
      SheetObject target = FindTabItem(tab);
      WorkspaceObjectControl control = FindObjectControl(modelObject);
      source.GetWorkspaceView().DetachObject(control);
      if (!modelObject.IsReportObjectRemoved && modelObject.ReportObject != null)
        source.GetReportEditor().RemoveObjectView(modelObject.ReportObject);
      UniqueNameGenerator.MoveObjectToTab(modelObject, tab);
      // The same control is attached, so its state carries over to the new tab.
      target.GetWorkspaceView().AttachObject(control);
      UpdateTableViews();
      SetDetailMode(false);
      SelectObjectControl(control);
      if (IsLocked())
        target.GetReportEditor().RefreshLayout();
    }

    /// <summary>
    /// Adds the tab to the project at index and creates its sheet item there, locked like the
    /// current state and wired through InitializeSheet.
    /// </summary>
    public void InsertTab(Tab tab, int index)
    {
      UniqueNameGenerator.AddTab(GetProject(), tab, index);
      SheetObject item = new SheetObject(this, tab, IsLocked());
      item.SetContextMenu((ContextMenu)FindResource("TabListViewContextMenu"));
      tabListBox.InsertTab(item, index, true);
      InitializeSheet(item, tab);
      AppServices.RefreshCommands();
      UpdateTableViews();
      SetDetailMode(false);
      if (IsLocked())
        item.GetReportEditor().UpdatePageLayout();
    }

    /// <summary>
    /// Removes a tab's sheet item and project entry, unhooking the same handlers InitializeSheet
    /// added.
    /// </summary>
    public void RegisterTab(Tab tab)
    {
      SheetObject item = FindTabItem(tab);
      WorkspaceView view = item.GetWorkspaceView();
      // Fresh delegates for the same instance method compare equal in .NET, so they match the ones
      // added earlier.
      view.RemoveSelectionChangingHandler(new CancelObjectEventHandler(WorkspaceView_SelectionChanging));
      view.RemoveSelectionChangedHandler(new EventHandler(WorkspaceView_SelectionChanged));
      view.RemoveRenamingHandler(new EditingEventHandler(WorkspaceView_Renaming));
      view.RemoveRenamedHandler(new EventHandler(WorkspaceView_Renamed));
      view.RemoveContentDroppedHandler(new ContentDroppedEventHandler(WorkspaceView_ContentDropped));
      ReportPageEditor editor = item.GetReportEditor();
      editor.RemoveObjectChanging(new CancelObjectEventHandler(ReportEditor_ObjectChanging));
      editor.RemoveChanged(new EventHandler(ReportEditor_Changed));
      editor.RemoveObjectPainted(new ObjectEventHandler(ReportEditor_ObjectPainted));
      tabListBox.RemoveTab(item, true);
      UniqueNameGenerator.RemoveTab(GetProject(), tab);
      AppServices.RefreshCommands();
      UpdateTableViews();
      SetDetailMode(false);
    }

    /// <summary>
    /// Reorders the tab in the project first and then in the tab list.
    /// </summary>
    public void MoveTab(Tab tab, int index)
    {
      UniqueNameGenerator.MoveTab(GetProject(), tab, index);
      SheetObject item = FindTabItem(tab);
      tabListBox.MoveTab(item, index);
      SetDetailMode(false);
    }

    /// <summary>
    /// Renames in the project first, which is where a rejected name throws before the tab item
    /// changes.
    /// </summary>
    public void RenameTab(Tab tab, string name)
    {
      UniqueNameGenerator.RenameTab(GetProject(), tab, name);
      FindTabItem(tab).SetName(name);
      UpdateTableViews();
      SetDetailMode(false);
    }

    /// <summary>
    /// Renames in the project, then updates the control title, the report view, action buttons and
    /// layouts.
    /// </summary>
    public void RenameObject(ModelObject modelObject, string name)
    {
      UniqueNameGenerator.RenameObject(GetProject(), modelObject, name);
      // A model object without a control makes this throw after the project rename.
      FindObjectControl(modelObject).Title = name;
      ReportObjectView view = FindReportControl(modelObject);
      if (view != null)
        view.Redraw();
      RefreshActionButtons();
      AppServices.RefreshCommands();
      UpdateTableViews();
      if (modelObject.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetTableToolbar().ActivatePanel();
    }

    /// <summary>
    /// Adds actions to a table's model and control at index, optionally selecting the table first,
    /// then refreshes the views.
    /// </summary>
    public void AddActionsToTable(Table table, List<ActionBase> actions, int index, bool? select, bool toSandbox)
    {
      WorkspaceTableControl control = FindTableControl(table);
      // An index equal to the action count is turned into -1, the value used elsewhere here for
      // appending.
      if (index == table.Actions.Count)
        index = -1;
      UniqueNameGenerator.AddActions(table, actions, index, true, toSandbox);
      // Only an explicit true selects the table; select is also passed on to the control.
      if (select == true)
        SelectObjectControl(control);
      control.AddActions(actions, index, select);
      RefreshActionButtons();
      RefreshObjects();
      if (GetSidePanel().IsActionView())
        GetSidePanel().CommitCurrentView();
      AppServices.RefreshCommands();
      UpdateTableViews();
      if (table.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetTableToolbar().ActivatePanel();
    }

    /// <summary>
    /// Removes actions from their table's model and control; all actions are assumed to belong to
    /// the table of the first one.
    /// </summary>
    public void RemoveActions2(List<ActionBase> actions)
    {
      Table table = actions[0].Table;
      WorkspaceTableControl control = FindTableControl(table);
      // Computed before removal, since LastAction changes once the actions are gone.
      bool removesLastAction = actions.Any(action => action == table.LastAction);
      UniqueNameGenerator.RemoveActions(GetProject(), actions, true);
      control.RemoveActions(actions);
      RefreshActionButtons();
      // When the last action was removed and the table is shown in a report, totals are
      // recalculated for the new last action.
      if (removesLastAction && table.ReportObject != null)
        Totals.Calculate(table.LastAction);
      RefreshObjects();
      if (GetSidePanel().IsActionView())
        GetSidePanel().CommitCurrentView();
      AppServices.RefreshCommands();
      UpdateTableViews();
      if (table.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetTableToolbar().ActivatePanel();
    }

    /// <summary>
    /// Moves actions out of their current table into table, adding table to its tab and workspace
    /// and selecting its active action.
    /// </summary>
    public void ReattachActions(List<ActionBase> actions, Table table, bool restoreReport)
    {
      RemoveActions2(actions);
      UniqueNameGenerator.AddTableToTab(table.Tab, table);
      UniqueNameGenerator.AddActions(table, actions, -1, true, false);
      SheetObject item = FindTabItem(table.Tab);
      item.GetWorkspaceView().AddTable(table, true).SelectActiveAction(true, true);
      if (restoreReport && !table.IsReportObjectRemoved && table.ReportObject != null)
        item.GetReportEditor().AddObjectView(table.ReportObject, true);
      else if (IsLocked())
        item.GetReportEditor().RefreshLayout();
      SetDetailMode(false);
    }

    /// <summary>
    /// Derive actions can never be disabled.
    /// </summary>
    public bool IsDisableable(ActionBase action)
    {
      return action != null && !(action is DeriveTableTransformation);
    }

    /// <summary>
    /// Applies a disabled state to one action and invalidates its dependents; ignored for derive
    /// actions or when the state already matches.
    /// </summary>
    public void SetActionDisabledState(ActionBase action, bool disabled)
    {
      if (!IsDisableable(action))
        return;
      if (action.IsDisabled == disabled)
        return;
      action.IsDisabled = disabled;
      ModelServices.InvalidateDependentTransformations(GetProject(), action);
      RefreshObjects();
      RefreshActionButtons();
      GetTableToolbar().UpdateWarningCount(null);
      GetTableToolbar().UpdateErrorCount(null);
      if (action.Table != null && action.Table.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetTableToolbar().ActivatePanel();
    }

    /// <summary>
    /// Enables and disables two lists of actions in one step, returning false when both are empty;
    /// undo and redo pass isUndoRedo so that no command, log entry or run is added.
    /// </summary>
    public bool ToggleActionsDisabled(List<ActionBase> toDisable, List<ActionBase> toEnable, bool isUndoRedo)
    {
      bool enabling = !CollectionUtil.IsListNullOrEmpty(toEnable);
      bool disabling = !CollectionUtil.IsListNullOrEmpty(toDisable);
      if (!enabling && !disabling)
        return false;
      if (!isUndoRedo)
        PushCommand(new ToggleActionsCommand(this, toDisable, toEnable));
      if (enabling)
      {
        foreach (ActionBase action in toEnable)
        {
          // Actions already enabled, or not disableable, are skipped.
          if (IsDisableable(action) && action.IsDisabled)
          {
            action.IsDisabled = false;
            ModelServices.InvalidateDependentTransformations(GetProject(), action);
            if (!isUndoRedo)
              ActivityLog.ActionEnabled(action);
          }
        }
      }
      if (disabling)
      {
        foreach (ActionBase action in toDisable)
        {
          if (IsDisableable(action) && !action.IsDisabled)
          {
            action.IsDisabled = true;
            ModelServices.InvalidateDependentTransformations(GetProject(), action);
            if (!isUndoRedo)
              ActivityLog.ActionDisabled(action);
          }
        }
      }
      RefreshObjects();
      RefreshActionButtons();
      GetTableToolbar().UpdateWarningCount(null);
      GetTableToolbar().UpdateErrorCount(null);
      // The first action of the disable list, else of the enable list, names the table to check.
      Table table = disabling ? toDisable[0].Table : null;
      if (table == null)
        table = enabling ? toEnable[0].Table : null;
      // Detail mode survives only when every action belongs to that one table and the table is
      // maximized; mixed tables always leave it.
      bool sameTable = table != null;
      if (sameTable && disabling)
        sameTable = toDisable.All(action => action.Table == table);
      if (sameTable && enabling)
        sameTable = toEnable.All(action => action.Table == table);
      if (sameTable)
      {
        if (table.State != ModelObjectState.Maximized)
          SetDetailMode(false);
      }
      else
      {
        SetDetailMode(false);
      }
      if (!isUndoRedo)
      {
        MarkChanged();
        GetSidePanel().CommitCurrentView();
        // This reads AutoRun from the project, like the other methods.
        if (GetProject().AutoRun)
          AutoRunController.RunProject();
      }
      GetTableToolbar().ActivatePanel();
      return true;
    }

    /// <summary>
    /// Moves actions one step left in their table's control first, then in the model, and refreshes
    /// views; all actions are assumed to be in one table.
    /// </summary>
    public void MoveActionsLeft(List<ActionBase> actions)
    {
      Table table = actions[0].Table;
      WorkspaceView panel = FindPanelForObject(table);
      panel.FindTableControl(table).MoveLeftActions(actions);
      UniqueNameGenerator.MoveActionsLeft(GetProject(), actions);
      RefreshActionButtons();
      RefreshObjects();
      if (GetSidePanel().IsActionView() || GetSidePanel().IsValueView())
        GetSidePanel().CommitCurrentView();
      panel.RefreshLayout();
      AppServices.RefreshCommands();
      if (table.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetTableToolbar().ActivatePanel();
    }

    /// <summary>
    /// Right-hand counterpart of MoveActionsLeft.
    /// </summary>
    public void MoveActionsRight(List<ActionBase> actions)
    {
      Table table = actions[0].Table;
      WorkspaceView panel = FindPanelForObject(table);
      panel.FindTableControl(table).MoveRightActions(actions);
      UniqueNameGenerator.MoveActionsRight(GetProject(), actions);
      RefreshActionButtons();
      RefreshObjects();
      if (GetSidePanel().IsActionView() || GetSidePanel().IsValueView())
        GetSidePanel().CommitCurrentView();
      panel.RefreshLayout();
      AppServices.RefreshCommands();
      if (table.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetTableToolbar().ActivatePanel();
    }

    /// <summary>
    /// Moves actions within their table to index, control first and model second.
    /// </summary>
    public void MoveActionsTo(List<ActionBase> actions, int index)
    {
      Table table = actions[0].Table;
      WorkspaceView panel = FindPanelForObject(table);
      panel.FindTableControl(table).MoveActions(actions, index);
      UniqueNameGenerator.MoveActions(GetProject(), actions, index);
      RefreshActionButtons();
      RefreshObjects();
      if (GetSidePanel().IsActionView() || GetSidePanel().IsValueView())
        GetSidePanel().CommitCurrentView();
      panel.RefreshLayout();
      AppServices.RefreshCommands();
      if (table.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetTableToolbar().ActivatePanel();
    }

    /// <summary>
    /// Moves actions into another table; when they are all of the source's actions, the source
    /// table's control is removed instead of just the actions.
    /// </summary>
    public void MoveActionsToTableControl(List<ActionBase> actions, Table target, int index)
    {
      Table source = actions[0].Table;
      WorkspaceView sourcePanel = FindPanelForObject(source);
      WorkspaceTableControl sourceControl = sourcePanel.FindTableControl(source);
      if (actions.Count == source.Actions.Count)
        RemoveTableControl(source);
      else
        sourceControl.RemoveActions(actions);
      WorkspaceView targetPanel = FindPanelForObject(target);
      WorkspaceTableControl targetControl = targetPanel.FindTableControl(target);
      // An index equal to the target's count becomes -1 for appending.
      if (index == target.Actions.Count)
        index = -1;
      targetControl.AddActions(actions, index, true);
      UniqueNameGenerator.MoveActionsToTable(GetProject(), actions, target, index);
      RefreshActionButtons();
      RefreshObjects();
      if (GetSidePanel().IsActionView() || GetSidePanel().IsValueView())
        GetSidePanel().CommitCurrentView();
      sourcePanel.RefreshLayout();
      // The target panel is refreshed separately only when it is a different tab.
      if (targetPanel != sourcePanel)
        targetPanel.RefreshLayout();
      AppServices.RefreshCommands();
      SetDetailMode(false);
    }

    /// <summary>
    /// Like MoveActionsToTableControl, but the source table is never removed, even when it is left
    /// empty.
    /// </summary>
    public void ReturnActionsToTable(List<ActionBase> actions, Table target, int index)
    {
      Table source = actions[0].Table;
      WorkspaceView sourcePanel = FindPanelForObject(source);
      sourcePanel.FindTableControl(source).RemoveActions(actions);
      WorkspaceView targetPanel = FindPanelForObject(target);
      WorkspaceTableControl targetControl = targetPanel.FindTableControl(target);
      if (index == target.Actions.Count)
        index = -1;
      targetControl.AddActions(actions, index, true);
      UniqueNameGenerator.MoveActionsToTable(GetProject(), actions, target, index);
      RefreshActionButtons();
      RefreshObjects();
      if (GetSidePanel().IsActionView() || GetSidePanel().IsValueView())
        GetSidePanel().CommitCurrentView();
      sourcePanel.RefreshLayout();
      if (targetPanel != sourcePanel)
        targetPanel.RefreshLayout();
      AppServices.RefreshCommands();
      SetDetailMode(false);
    }

    /// <summary>
    /// Copies actions into target at index through the model and adds the copies to the target
    /// control; the copies are returned for the undo command.
    /// </summary>
    public List<ActionBase> CopyActionsToTableList(List<ActionBase> actions, Table target, int index)
    {
      WorkspaceView panel = FindPanelForObject(target);
      WorkspaceTableControl control = panel.FindTableControl(target);
      if (index == target.Actions.Count)
        index = -1;
      List<ActionBase> copies = UniqueNameGenerator.CopyActionsToTable(GetProject(), actions, target, index);
      control.AddActions(copies, index, true);
      RefreshActionButtons();
      RefreshObjects();
      if (GetSidePanel().IsActionView() || GetSidePanel().IsValueView())
        GetSidePanel().CommitCurrentView();
      panel.RefreshLayout();
      AppServices.RefreshCommands();
      if (target.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetTableToolbar().ActivatePanel();
      return copies;
    }

    /// <summary>
    /// Splits table at index: derived takes table's name and a derive action on table, table gets
    /// newName, every reference to table moves to derived, and the actions after index move to
    /// derived.
    /// </summary>
    public void ReplaceTableWithDerived(Table table, Table derived, DeriveTableTransformation derive, int index, string newName)
    {
      // derived takes over the name first, then table is renamed, so references by name now point
      // at derived.
      derived.Name = table.Name;
      WorkspaceTableControl control = FindTableControl(table);
      // With no name given, a new default table name is generated.
      if (string.IsNullOrEmpty(newName))
        newName = UniqueNameGenerator.NewTableName(GetProject(), StringTable.Lookup(1419660225), true);
      UniqueNameGenerator.RenameObject(GetProject(), table, newName);
      control.Title = table.Name;
      WorkspaceTableControl derivedControl = FindPanelForTab(derived.Tab).AddTable(derived, true);
      UniqueNameGenerator.AddTableToTab(derived.Tab, derived);
      UniqueNameGenerator.AddAction(derived, derive, -1, true);
      derivedControl.AddAction(derive, -1, null);
      derived.Columns = table.Columns.Clone();
      // GetDerivedTables now includes derived itself, through its new derive action; skipping it
      // keeps derived pointing at table instead of at itself.
      foreach (Table dependent in UniqueNameGenerator.GetDerivedTables(GetProject(), table))
      {
        if (dependent != derived)
          ((DeriveTableTransformation)dependent.SourceAction).SourceTable = derived;
      }
      foreach (Chart chart in UniqueNameGenerator.GetDependentCharts(GetProject(), table))
        chart.SourceTable = derived;
      foreach (ActionBase action in UniqueNameGenerator.GetReferencingActions(table))
        action.SecondTable = derived;
      // Actions after index move; for 5 actions and index 2, actions 3 and 4 go to derived.
      List<ActionBase> following = new List<ActionBase>();
      for (int i = index + 1; i <= table.Actions.Count - 1; i++)
        following.Add(table.Actions[i]);
      if (!CollectionUtil.IsListNullOrEmpty(following))
      {
        UniqueNameGenerator.RemoveActions(GetProject(), following, false);
        control.RemoveActions(following);
      }
      // Invalidation starts from the derive action before the following actions are re-added.
      AutoRunController.InvalidateFrom(derive);
      foreach (ActionBase action in following)
      {
        UniqueNameGenerator.AddAction(derived, action, -1, false);
        derivedControl.AddAction(action, -1, null);
      }
      // A minimized table leaves derived minimized, and in that case no report view is added for
      // it.
      if (table.State == ModelObjectState.Minimized)
        derivedControl.State = ModelObjectState.Minimized;
      if (table.State != ModelObjectState.Minimized && !derived.IsReportObjectRemoved && derived.ReportObject != null)
        FindChartPanelForTab(derived.Tab).AddObjectView(derived.ReportObject, true);
      // The result table role moves to derived.
      if (GetProject().IsResultTable(table))
      {
        GetProject().ResultTable = new FSharpOption<Table>(derived);
        UpdateResultFlags();
      }
      RefreshActionButtons();
      RefreshObjects();
      AppServices.RefreshCommands();
      derivedControl.UpdateLayout();
      UpdateTableViews();
      SetDetailMode(false);
    }

    /// <summary>
    /// Folds derived back into table: references to derived move to table, derived's actions after
    /// its derive action are appended to table, missing columns are added, and table takes
    /// derived's name.
    /// </summary>
    public void MergeTables(Table table, Table derived)
    {
      WorkspaceTableControl control = FindTableControl(table);
      WorkspaceTableControl derivedControl = FindTableControl(derived);
      // Every table, chart and action that referred to derived is pointed at table.
      foreach (Table dependent in UniqueNameGenerator.GetDerivedTables(GetProject(), derived))
        ((DeriveTableTransformation)dependent.SourceAction).SourceTable = table;
      foreach (Chart chart in UniqueNameGenerator.GetDependentCharts(GetProject(), derived))
        chart.SourceTable = table;
      foreach (ActionBase action in UniqueNameGenerator.GetReferencingActions(derived))
        action.SecondTable = table;
      if (GetProject().IsResultTable(derived))
        GetProject().ResultTable = new FSharpOption<Table>(table);
      UniqueNameGenerator.RemoveTable(GetProject(), derived);
      // Starting at 1 skips derived's derive action, which pointed at table.
      for (int i = 1; i < derived.Actions.Count; i++)
      {
        ActionBase action = derived.Actions[i];
        UniqueNameGenerator.AddAction(table, action, -1, false);
        control.AddAction(action, -1, null);
      }
      derived.Actions.Clear();
      // Only columns whose names are not already in table are added.
      foreach (Column column in derived.Columns)
      {
        if (!table.Columns.KeyExists(column.Name))
          table.Columns.Add(column);
      }
      derivedControl.Workspace.DetachObject(derivedControl);
      if (!derived.IsReportObjectRemoved && derived.ReportObject != null)
        FindChartPanelForTab(derived.Tab).RemoveObjectView(derived.ReportObject);
      // Table takes derived's name after derived is removed from the project.
      UniqueNameGenerator.RenameObject(GetProject(), table, derived.Name);
      control.Title = table.Name;
      if (GetProject().IsResultTable(table))
        UpdateResultFlags();
      RefreshActionButtons();
      RefreshObjects();
      AppServices.RefreshCommands();
      control.UpdateLayout();
      UpdateTableViews();
      SetDetailMode(false);
    }

    /// <summary>
    /// Moves actions 1 to index out of a sandbox table and makes the output of action index the
    /// sandbox's dataset; returns the removed actions.
    /// </summary>
    public List<ActionBase> ExtractSandboxActions(Table table, int index, bool invalidate)
    {
      WorkspaceTableControl control = FindPanelForObject(table).FindTableControl(table);
      // The dataset is read before removal; for index 3, actions 1, 2 and 3 go and the sandbox
      // takes action 3's output. A null dataset becomes an empty one.
      Dataset dataset = table.Actions[index].FirstOutput.Dataset;
      if (dataset == null)
        dataset = new Dataset();
      List<ActionBase> actions = new List<ActionBase>();
      for (int i = 1; i <= index; i++)
        actions.Add(table.Actions[i]);
      UniqueNameGenerator.RemoveActions(GetProject(), actions, true);
      control.RemoveActions(actions);
      // The table's source action must be a sandbox, or this cast throws.
      SandboxTransformation sandbox = (SandboxTransformation)table.SourceAction;
      sandbox.Dataset = dataset;
      // When invalidate is set, the sandbox and the removed actions drop their outputs.
      if (invalidate)
      {
        sandbox.InvalidateOutput();
        actions.ForEach(action => action.InvalidateOutput());
      }
      RefreshActionButtons();
      RefreshObjects();
      if (GetSidePanel().IsActionView())
        GetSidePanel().CommitCurrentView();
      UpdateTableViews();
      if (table.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetTableToolbar().ActivatePanel();
      return actions;
    }

    /// <summary>
    /// Inserts actions right after the source action, at positions 1, 2 and so on in list order,
    /// the positions ExtractSandboxActions takes them from.
    /// </summary>
    public void AppendActions(Table table, List<ActionBase> actions)
    {
      WorkspaceTableControl control = FindPanelForObject(table).FindTableControl(table);
      int index = 1;
      foreach (ActionBase action in actions)
      {
        UniqueNameGenerator.AddAction(table, action, index, true);
        control.AddAction(action, index, null);
        index++;
      }
      RefreshActionButtons();
      RefreshObjects();
      if (GetSidePanel().IsActionView())
        GetSidePanel().CommitCurrentView();
      UpdateTableViews();
      if (table.State != ModelObjectState.Maximized)
        SetDetailMode(false);
      GetTableToolbar().ActivatePanel();
    }

    /// <summary>
    /// Adds a report object to a tab's model and report editor and clears the removed flag of its
    /// model object.
    /// </summary>
    public void AddReportObjectToTab(ReportObject reportObject, Tab tab, bool select)
    {
      tab.ReportObjects.Add(reportObject);
      FindChartPanelForTab(tab).AddObjectView(reportObject, select);
      if (reportObject is ReportModelObject)
        ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved = false;
      SetDetailMode(false);
    }

    /// <summary>
    /// Removes a report object from its tab and report editor and sets the removed flag of its
    /// model object.
    /// </summary>
    public void RemoveReportObject(ReportObject reportObject)
    {
      reportObject.Tab.ReportObjects.Remove(reportObject);
      FindChartPanelForTab(reportObject.Tab).RemoveObjectView(reportObject);
      if (reportObject is ReportModelObject)
        ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved = true;
      SetDetailMode(false);
    }

    /// <summary>
    /// Inserts action right after the active action, flagged as edited; with no active table
    /// nothing happens.
    /// </summary>
    public void AppendAction(ActionBase action)
    {
      if (GetActiveTable() == null)
        return;
      InsertEditedAction(action, GetActiveTable().ActiveActionIndex + 1, true);
      // With AutoRun on, the insert has already started a project run, so only the other case runs
      // to the new action.
      if (!GetProject().AutoRun)
        AutoRunController.RunTo(action);
    }

    /// <summary>
    /// Records the active action and control before inserting, so the run-finished callback can
    /// restore the scroll position afterwards.
    /// </summary>
    private void InsertEditedAction(ActionBase action, int index, bool edited)
    {
      if (edited)
        action.IsEdited = true;
      lastAction = GetActiveAction();
      lastTableControl = GetActiveTableControl();
      InsertAction(GetActiveTable(), action, index);
    }

    /// <summary>
    /// Applies a recorded edit to an existing action: logs, pushes the change record, validates,
    /// invalidates dependents and runs.
    /// </summary>
    public void ApplyChangeRecord(ActionBase action, ChangeRecorder changes, bool reselect)
    {
      ActivityLog.ActionEdited(action, changes);
      // The change record is pushed without a chart.
      PushCommand(new ChartUndoCommand(this, changes, (object)null));
      action.ValidateProperties(GetProject());
      ModelServices.InvalidateDependentTransformations(GetProject(), action);
      MarkChanged();
      // The scroll position is captured before the run, as in InsertEditedAction.
      lastAction = GetActiveAction();
      lastTableControl = GetActiveTableControl();
      if (GetProject().AutoRun)
        AutoRunController.RunProject();
      else
        AutoRunController.RunTo(action);
      // The action is selected again only if it is still the active action after the run started.
      if (reselect && GetActiveAction() == action)
        SetActionSelected(true);
    }

    /// <summary>
    /// Appends an add-columns action with one new column per entry in columns, placed after the
    /// last entry; the entries set the count and the position, not the names.
    /// </summary>
    public void AddColumns(List<string> columns)
    {
      if (CollectionUtil.IsListNullOrEmpty(columns))
        return;
      AddColumnsTransformation transformation = new AddColumnsTransformation();
      List<string> existingNames = new List<string>();
      // Names are made unique only when the active output is valid; otherwise they stay empty.
      if (GetActiveAction().IsOutputValid)
        existingNames = GetActiveAction().FirstOutput.Dataset.FieldNames.ToList();
      for (int i = 0; i < columns.Count; i++)
      {
        string name = string.Empty;
        if (GetActiveAction().IsOutputValid)
        {
          // Each name comes from the same fixed base, made unique against existing names and the
          // names taken so far.
          name = MorphUtil.SanitizeColumnName(StringTable.Lookup(1419664905), existingNames);
          existingNames.Add(name);
        }
        // The new action already holds one column entry, which is filled rather than adding a new
        // one.
        if (i == 0)
          transformation.Columns[0].Name = name;
        else
          transformation.Columns.Add(new NameExpressionPair(name, (string)null, TypifiedExpressionType.Expression));
      }
      // If the last entry is the dataset's last field, columns go to the end; for fields X, A, B
      // and entries A, B that holds. Otherwise they go after the last entry.
      string lastColumn = columns[columns.Count - 1];
      if (GetActiveAction().IsOutputValid && GetActiveAction().FirstOutput.Dataset.Fields.Length != 0 && GetActiveAction().FirstOutput.Dataset.Fields[GetActiveAction().FirstOutput.Dataset.Fields.Length - 1].Name == lastColumn)
        transformation.InsertPosition = new ColumnPositionRule { Position = ColumnPosition.End };
      else
        transformation.InsertPosition = new ColumnPositionRule { Position = ColumnPosition.After, AfterColumnName = lastColumn };
      AppendAction(transformation);
    }

    /// <summary>
    /// Appends an add-columns action that copies each listed column under a unique name, placed by
    /// position.
    /// </summary>
    public void AddColumnsAtPosition(List<string> columns, ColumnPositionRule position)
    {
      if (CollectionUtil.IsListNullOrEmpty(columns))
        return;
      AddColumnsTransformation transformation = new AddColumnsTransformation();
      List<string> existingNames = new List<string>();
      if (GetActiveAction().IsOutputValid)
        existingNames = GetActiveAction().FirstOutput.Dataset.FieldNames.ToList();
      for (int i = 0; i < columns.Count; i++)
      {
        string name = string.Empty;
        if (GetActiveAction().IsOutputValid)
        {
          // Names derive from the source column names, made unique against existing and earlier
          // names.
          name = MorphUtil.SanitizeColumnName(columns[i], existingNames);
          existingNames.Add(name);
        }
        // Each new column's expression refers to its source column in brackets.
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
      AppendAction(transformation);
    }

    /// <summary>
    /// Appends a select-columns action naming the columns in order.
    /// </summary>
    public void SelectColumns(List<string> columns)
    {
      if (CollectionUtil.IsListNullOrEmpty(columns))
        return;
      SelectColumnsTransformation transformation = new SelectColumnsTransformation();
      columns.ForEach(column => transformation.ColumnNames.Add(column));
      AppendAction(transformation);
    }

    /// <summary>
    /// Inserts the filter after the active action through InsertAction, without the edited flag,
    /// scroll capture or run-to that AppendAction adds.
    /// </summary>
    public void FilterBySelection(string expression)
    {
      if (string.IsNullOrEmpty(expression))
        return;
      SelectionFilterTransformation transformation = new SelectionFilterTransformation(expression);
      InsertAction(GetActiveTable(), transformation, GetActiveTable().ActiveActionIndex + 1);
    }

    /// <summary>
    /// Wraps a single cell into a cell set and filters by it.
    /// </summary>
    public void FilterByCell(string columnName, Cell cell, bool remove)
    {
      if (string.IsNullOrEmpty(columnName) || cell == null)
        return;
      FilterByCells(columnName, new CellSet(new Cell[] { cell }), remove);
    }

    /// <summary>
    /// Appends a filter on the column's selected cell values; remove decides whether matching rows
    /// are kept or removed.
    /// </summary>
    public void FilterByCells(string columnName, CellSet cells, bool remove)
    {
      if (string.IsNullOrEmpty(columnName) || cells == null)
        return;
      SelectionFilterTransformation transformation = new SelectionFilterTransformation
      {
        ColumnName = columnName,
        Values = cells,
        RemoveSelectedValues = remove
      };
      AppendAction(transformation);
    }

    /// <summary>
    /// Appends a search filter; empty column or search text adds nothing.
    /// </summary>
    public void FilterBySearch(string columnName, string searchText, bool remove)
    {
      if (string.IsNullOrEmpty(columnName) || string.IsNullOrEmpty(searchText))
        return;
      SearchFilterTransformation transformation = new SearchFilterTransformation
      {
        ColumnName = columnName,
        SearchString = new TypifiedText(searchText, TypifiedTextType.Expression),
        RemoveMatching = remove
      };
      AppendAction(transformation);
    }

    /// <summary>
    /// Appends an expression filter without checking the expression.
    /// </summary>
    public void FilterByExpression(string expression)
    {
      ExpressionFilterTransformation transformation = new ExpressionFilterTransformation(expression);
      AppendAction(transformation);
    }

    /// <summary>
    /// Inserts a replace-columns action with one entry per column, optionally filling each
    /// expression from expressionFormat.
    /// </summary>
    public void ReplaceColumns(List<string> columns, string expressionFormat)
    {
      if (CollectionUtil.IsListNullOrEmpty(columns))
        return;
      NameExpressionPairCollection pairs = new NameExpressionPairCollection();
      columns.ForEach(column => pairs.Add(new NameExpressionPair(column, (string)null, TypifiedExpressionType.Expression)));
      // Each expression is string.Format of expressionFormat with {0} receiving
      // ContractsUtil.ColumnName of the pair's name.
      if (!string.IsNullOrEmpty(expressionFormat))
      {
        foreach (NameExpressionPair pair in pairs)
          pair.Expression.Value = string.Format(expressionFormat, ContractsUtil.ColumnName(pair.Name));
      }
      ReplaceColumnsTransformation transformation = new ReplaceColumnsTransformation(pairs);
      InsertEditedAction(transformation, GetActiveTable().ActiveActionIndex + 1, true);
    }

    /// <summary>
    /// Inserts a rule action set to replace the existing column, not flagged as edited.
    /// </summary>
    public void ReplaceColumn(string columnName)
    {
      if (string.IsNullOrEmpty(columnName))
        return;
      RuleTransformation transformation = new RuleTransformation();
      transformation.AddReplaceColumn.ColumnName = columnName;
      transformation.AddReplaceColumn.IsNewColumn = false;
      InsertEditedAction(transformation, GetActiveTable().ActiveActionIndex + 1, false);
    }

    /// <summary>
    /// Extends the active rename action with the columns when none of its Name2 values is among
    /// them; otherwise inserts a new rename action after it.
    /// </summary>
    public void RenameColumns(List<string> columns)
    {
      if (CollectionUtil.IsListNullOrEmpty(columns))
        return;
      RenameColumnsTransformation rename = GetActiveAction() as RenameColumnsTransformation;
      // The clone of the names is taken before adding, so the change record holds old and new
      // collections.
      if (rename != null && !rename.Names.Select(pair => pair.Name2).Intersect(columns).Any())
      {
        NamePairCollection previous = rename.Names.Clone();
        columns.ForEach(column => rename.Names.Add(new NamePair(column, string.Empty)));
        ChangeRecorder changes = new ChangeRecorder();
        changes.SetAction(rename);
        changes.AddChange(StringTable.Lookup(1419692394), previous, rename.Names);
        ApplyChangeRecord(rename, changes, true);
        return;
      }
      NamePairCollection pairs = new NamePairCollection();
      columns.ForEach(column => pairs.Add(new NamePair(column, string.Empty)));
      InsertEditedAction(new RenameColumnsTransformation(pairs), GetActiveTable().ActiveActionIndex + 1, false);
    }

    /// <summary>
    /// Extends the active reorder action with new position rules, or inserts a new reorder action
    /// when the active one is of another kind.
    /// </summary>
    public void ReorderColumns(List<string> columns, string anchorColumn, ColumnPosition position)
    {
      if (CollectionUtil.IsListNullOrEmpty(columns))
        return;
      ReorderColumnsTransformation reorder = GetActiveAction() as ReorderColumnsTransformation;
      if (reorder != null)
      {
        // Two clones: one keeps the old rules for the change record, the other is edited and
        // assigned back.
        ColumnPositionRuleCollection previous = reorder.PositionRules.Clone();
        ColumnPositionRuleCollection rules = reorder.PositionRules.Clone();
        AddPositionRules(rules, columns, anchorColumn, position);
        reorder.PositionRules = rules;
        ChangeRecorder changes = new ChangeRecorder();
        changes.SetAction(reorder);
        changes.AddChange(StringTable.Lookup(1419692611), previous, reorder.PositionRules);
        ApplyChangeRecord(reorder, changes, true);
        return;
      }
      ColumnPositionRuleCollection newRules = new ColumnPositionRuleCollection();
      AddPositionRules(newRules, columns, anchorColumn, position);
      InsertEditedAction(new ReorderColumnsTransformation(newRules), GetActiveTable().ActiveActionIndex + 1, true);
    }

    /// <summary>
    /// Turns a column list into chained position rules: the first column is placed by position
    /// relative to anchorColumn, each later one after its predecessor.
    /// </summary>
    private void AddPositionRules(ColumnPositionRuleCollection rules, List<string> columns, string anchorColumn, ColumnPosition position)
    {
      for (int i = 0; i <= columns.Count - 1; i++)
      {
        // For columns C, D with anchor A this gives (position, C, A) and (After, D, C).
        ColumnPosition columnPosition = i == 0 ? position : ColumnPosition.After;
        string afterColumn = i == 0 ? anchorColumn : columns[i - 1];
        rules.Add(new ColumnPositionRule(columnPosition, columns[i], afterColumn));
      }
    }

    /// <summary>
    /// Appends a sort action with every column in the same order.
    /// </summary>
    public void SortByColumns(List<string> columns, SortOrder order)
    {
      if (CollectionUtil.IsListNullOrEmpty(columns))
        return;
      SortColumnCollection sortColumns = new SortColumnCollection();
      columns.ForEach(column => sortColumns.Add(new SortColumn(column, order)));
      SortTransformation transformation = new SortTransformation(sortColumns);
      AppendAction(transformation);
    }

    /// <summary>
    /// Builds a row filter from a kind: duplicate and type kinds map to dedicated actions; the
    /// remaining kinds turn into per-column conditions joined into one expression filter; keep
    /// decides keep or remove.
    /// </summary>
    private void AddRowFilter(List<string> columns, string filterKind, bool keep)
    {
      if (CollectionUtil.IsListNullOrEmpty(columns))
        return;
      List<string> conditions = new List<string>();
      StringCollection columnNames = new StringCollection(columns);
      ActionBase action;
      // Kinds are compared with fixed lookup entries; the first match wins.
      if (filterKind == StringTable.Lookup(1419687247))
      {
        if (keep)
          action = new KeepDuplicatesTransformation(columnNames);
        else
          action = new DeduplicateTransformation(columnNames);
      }
      else if (filterKind == StringTable.Lookup(1419687262))
      {
        action = new FilterByTypeTransformation { ColumnNames = columnNames, FilterAllColumns = false, FilterError = true, RemoveSelectedValues = !keep };
      }
      else if (filterKind == StringTable.Lookup(1419687273))
      {
        action = new FilterByTypeTransformation { ColumnNames = columnNames, FilterAllColumns = false, FilterText = true, RemoveSelectedValues = !keep };
      }
      else if (filterKind == StringTable.Lookup(1419687290))
      {
        action = new FilterByTypeTransformation { ColumnNames = columnNames, FilterAllColumns = false, FilterNumber = true, RemoveSelectedValues = !keep };
      }
      else
      {
        // Each column is formatted into a condition; a kind with no match throws before any action
        // is added.
        foreach (string column in columns)
        {
          string format;
          if (filterKind == StringTable.Lookup(1419687177))
            format = StringTable.Lookup(1419687527);
          else if (filterKind == StringTable.Lookup(1419687198))
            format = StringTable.Lookup(1419687449);
          else if (filterKind == StringTable.Lookup(1419687223))
            format = StringTable.Lookup(1419687634);
          else if (filterKind == StringTable.Lookup(1419687379))
            format = StringTable.Lookup(1419687571);
          else if (filterKind == StringTable.Lookup(1419687388))
            format = StringTable.Lookup(1419687613);
          else if (filterKind == StringTable.Lookup(1419687405))
            format = StringTable.Lookup(1419687791);
          else if (filterKind == StringTable.Lookup(1419687423))
            format = StringTable.Lookup(1419687723);
          else if (filterKind == StringTable.Lookup(1419687309))
            format = StringTable.Lookup(1419687910);
          else if (filterKind == StringTable.Lookup(1419687333))
            format = StringTable.Lookup(1419687861);
          else if (filterKind == StringTable.Lookup(1419687494))
            format = StringTable.Lookup(1419683872);
          else
            throw new Exception(StringTable.Lookup(1419683986));
          // {0} in the chosen format receives the column name.
          conditions.Add(string.Format(format, column));
        }
        // Keeping joins the conditions with one separator; removing joins them with another and
        // wraps the whole with a prefix and suffix.
        if (keep)
          action = new ExpressionFilterTransformation(string.Join(Environment.NewLine + StringTable.Lookup(1419684020), conditions));
        else
          action = new ExpressionFilterTransformation(StringTable.Lookup(1419684162) + string.Join(Environment.NewLine + StringTable.Lookup(1419684174), conditions) + StringTable.Lookup(1419684187));
      }
      AppendAction(action);
    }

    /// <summary>
    /// Keeps the rows matched by filterKind.
    /// </summary>
    public void KeepDuplicateRows(List<string> columns, string filterKind)
    {
      AddRowFilter(columns, filterKind, true);
    }

    /// <summary>
    /// Removes the rows matched by filterKind.
    /// </summary>
    public void RemoveDuplicateRows(List<string> columns, string filterKind)
    {
      AddRowFilter(columns, filterKind, false);
    }

    /// <summary>
    /// Adds the columns to the active remove-columns action as a recorded change, or appends a new
    /// remove action when the active one is of another kind.
    /// </summary>
    public void RemoveColumns(List<string> columns)
    {
      if (CollectionUtil.IsListNullOrEmpty(columns))
        return;
      RemoveColumnsTransformation existing = GetActiveAction() as RemoveColumnsTransformation;
      if (existing != null)
      {
        StringCollection previous = existing.ColumnNames.Clone();
        columns.ForEach(column => existing.ColumnNames.Add(column));
        ChangeRecorder changes = new ChangeRecorder();
        changes.SetAction(existing);
        changes.AddChange(StringTable.Lookup(1419643843), previous, existing.ColumnNames);
        ApplyChangeRecord(existing, changes, true);
        return;
      }
      RemoveColumnsTransformation transformation = new RemoveColumnsTransformation();
      columns.ForEach(column => transformation.ColumnNames.Add(column));
      AppendAction(transformation);
    }

    /// <summary>
    /// Inserts an aggregate action: one column is aggregated alone, several columns are split into
    /// groups and aggregates by their suggested type.
    /// </summary>
    public void AggregateColumns(List<string> columns, Aggregation aggregation)
    {
      if (CollectionUtil.IsListNullOrEmpty(columns))
        return;
      AggregateColumnCollection aggregateColumns = new AggregateColumnCollection();
      StringCollection groupColumns = new StringCollection();
      // A single column is aggregated, and for COUNT or CONCAT it also serves as the group column.
      if (columns.Count == 1)
      {
        aggregateColumns.Add(new AggregateColumn(columns[0], aggregation));
        if (HelperUtil.IsOneOf((object)aggregation, new object[] { Aggregation.COUNT, Aggregation.CONCAT }))
          groupColumns.Add(columns[0]);
      }
      else
      {
        // Text columns become group columns and the others are aggregated; columns not found in
        // the active output are skipped.
        foreach (string column in columns)
        {
          FSharpOption<Field> field = GetActiveAction().FirstOutput.Dataset.FindField(column);
          if (field != null && field != FSharpOption<Field>.None)
          {
            if (TypeDetector.SuggestColumnType(field.Value) == ColumnType.Text)
              groupColumns.Add(column);
            else
              aggregateColumns.Add(new AggregateColumn(column, aggregation));
          }
        }
      }
      AggregateTransformation transformation = new AggregateTransformation(aggregateColumns, groupColumns);
      InsertEditedAction(transformation, GetActiveTable().ActiveActionIndex + 1, true);
    }

    /// <summary>
    /// Adds a type conversion for the columns, chosen by conversion; does nothing when the active
    /// output is invalid or for other conversion values.
    /// </summary>
    public void ConvertDataTypes(List<string> columns, DataTypeConversion conversion, ColumnFormat format)
    {
      if (!GetActiveAction().IsOutputValid)
        return;
      switch (conversion)
      {
        // A detected date format is used directly; otherwise a warning is shown and an edited
        // action without a format is inserted at index -1.
        case DataTypeConversion.ToDate:
          Tuple<bool, string> detected = Morph.Engine.ConvertDataTypes.detectFormats(GetActiveAction().FirstOutput.Dataset, columns, conversion);
          if (detected.Item1)
          {
            AppendAction(new ConvertDataTypesTransformation(columns, conversion) { Format = detected.Item2 });
            return;
          }
          MessageService.ShowWarning(StringTable.Lookup(1419684195), null);
          InsertEditedAction(new ConvertDataTypesTransformation(columns, conversion), -1, true);
          return;
        case DataTypeConversion.ToNumber:
          // The decimal separator follows the current culture, POINT when its separator equals a
          // fixed lookup entry and COMMA otherwise.
          DecimalSeparator separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == StringTable.Lookup(1419704775) ? DecimalSeparator.POINT : DecimalSeparator.COMMA;
          InsertEditedAction(new ConvertDataTypesTransformation(columns, conversion) { DecimalSeparator = separator }, -1, true);
          return;
        // Text conversion uses the number format passed in.
        case DataTypeConversion.ToText:
          AppendAction(new ConvertDataTypesTransformation(columns, conversion) { NumberFormat = format });
          return;
      }
    }

    /// <summary>
    /// Appends a trim action for rowCount rows, top or bottom, removing or keeping them.
    /// </summary>
    public void TrimRows(int rowCount, bool bottomRows, bool removeRows)
    {
      TrimTableTransformation transformation = new TrimTableTransformation
      {
        RowCount = new TypifiedNumber(rowCount),
        ProcessBottomRows = bottomRows,
        RemoveRows = removeRows
      };
      AppendAction(transformation);
    }

    /// <summary>
    /// Appends a trim-by-condition action comparing the column with the cell's value; null column
    /// or cell adds nothing.
    /// </summary>
    public void TrimRowsByCondition(Column column, Cell cell, bool deleteBelow)
    {
      if (column == null || cell == null)
        return;
      // The condition is the bracketed column name, a fixed operator entry and the cell value
      // turned into an expression.
      TrimByConditionTransformation transformation = new TrimByConditionTransformation
      {
        Condition = StringUtil.InBrackets(column.Name) + StringTable.Lookup(1419671312) + ContractsUtil.CellValueToExpression(cell, column),
        DeleteRowsBelow = deleteBelow
      };
      AppendAction(transformation);
    }

    /// <summary>
    /// Adds an SQL import as a new table at a free position on the active panel.
    /// </summary>
    public void ImportSql(Query query, string name, Dataset dataset)
    {
      GetTableToolbar().RestoreSplitLayout(true);
      ImportSqlTransformation transformation = new ImportSqlTransformation(query);
      // A given dataset becomes the first output and the action counts as not edited; without one
      // it is flagged edited.
      if (dataset != null)
        transformation.FirstOutput.Dataset = dataset;
      transformation.IsEdited = dataset == null;
      AddTransformation(transformation, ActionStyles.GetFreePosition(GetActivePanel(), null), name, true, false, false);
    }

    /// <summary>
    /// Appends a clean-up action that removes the given value; removeSelected chooses removing the
    /// selected value or the others.
    /// </summary>
    public void CleanUpValue(string columnName, Cell cell, bool removeSelected)
    {
      if (string.IsNullOrEmpty(columnName) || cell == null)
        return;
      CleanUpTransformation transformation = new CleanUpTransformation
      {
        ColumnName = columnName,
        Values = new CellSet(new Cell[] { cell }),
        RemoveParticularValues = true,
        RemoveSelectedParticularValues = removeSelected
      };
      AppendAction(transformation);
    }

    /// <summary>
    /// Appends a type filter on one column with the chosen type flags.
    /// </summary>
    public void FilterByType(string columnName, bool text, bool number, bool boolean, bool error, bool empty)
    {
      if (string.IsNullOrEmpty(columnName))
        return;
      FilterByTypeTransformation transformation = new FilterByTypeTransformation
      {
        ColumnNames = new StringCollection(columnName),
        FilterAllColumns = false,
        FilterText = text,
        FilterNumber = number,
        FilterBoolean = boolean,
        FilterError = error,
        FilterEmpty = empty
      };
      AppendAction(transformation);
    }

    /// <summary>
    /// Event raisers; the ?. invocation skips events with no subscribers, and cancel flags set by
    /// subscribers stay in the passed arguments.
    /// </summary>
    protected void OnTabChanging(CancelObjectEventArgs e)
    {
      TabChanging?.Invoke(this, e);
    }

    protected void OnTabsChanged()
    {
      TabsChanged?.Invoke(this, EventArgs.Empty);
    }

    protected void OnObjectCopying(CancelObjectEventArgs e)
    {
      ObjectCopying?.Invoke(this, e);
    }

    protected void OnObjectDeleting(CancelObjectEventArgs e)
    {
      ObjectDeleting?.Invoke(this, e);
    }

    protected void OnTabCommandRequested(PointerEventArgs e)
    {
      TabCommandRequested?.Invoke(this, e);
    }

    protected void OnObjectSelected(ObjectEventArgs e)
    {
      ObjectSelected?.Invoke(this, e);
    }
  }
}
