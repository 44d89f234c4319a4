/// <summary>
/// Owns the floating helper windows of the workflow editor; each field is null while its window is
/// closed.
/// </summary>
internal sealed class WorkflowWindowManager {
  private Morph.Workflow.WorkflowAppControl workflowControl;

  private Morph.Workflow.FindActions.FindActionsWindow findActionsWindow;
  private Morph.CellProfilerWindow cellProfilerWindow;
  private Morph.Workflow.FilterProfileColumn.FilterProfileColumnWindow filterColumnWindow;
  private Morph.FilterProfileColumn.LineageWindow lineageWindow;
  private WorkspaceDataGridPanel searchDatasetWindow;

  public WorkflowWindowManager(Morph.Workflow.WorkflowAppControl control) {
    SetWorkflowControl(control);
    // Helper windows are disabled while any launcher or message dialog is shown and enabled again
    // when it closes.
    DialogLauncher.SetShowingCallback(DisableWindows);
    DialogLauncher.SetHiddenCallback(EnableWindows);
    MessageDialogs.AddDialogOpening(OnDialogOpening);
    MessageDialogs.AddDialogClosing(OnDialogClosing);
  }

  public Morph.Workflow.WorkflowAppControl WorkflowControl() {
    return workflowControl;
  }
  private void SetWorkflowControl(Morph.Workflow.WorkflowAppControl control) {
    workflowControl = control;
  }

  public Morph.Workflow.WorkArea.WorkAreaControl WorkArea() {
    return WorkflowControl().WorkArea;
  }
  public Morph.MainWindow MainWindow() {
    return WorkflowControl().MainWindow;
  }

  public Morph.Workflow.FindActions.FindActionsWindow FindActionsWindow() {
    return findActionsWindow;
  }
  public void SetFindActionsWindow(Morph.Workflow.FindActions.FindActionsWindow window) {
    findActionsWindow = window;
  }

  public Morph.CellProfilerWindow CellProfilerWindow() {
    return cellProfilerWindow;
  }
  public void SetCellProfilerWindow(Morph.CellProfilerWindow window) {
    cellProfilerWindow = window;
  }

  public Morph.Workflow.FilterProfileColumn.FilterProfileColumnWindow FilterColumnWindow() {
    return filterColumnWindow;
  }
  public void SetFilterColumnWindow(Morph.Workflow.FilterProfileColumn.FilterProfileColumnWindow window) {
    filterColumnWindow = window;
  }

  public Morph.FilterProfileColumn.LineageWindow LineageWindow() {
    return lineageWindow;
  }
  public void SetLineageWindow(Morph.FilterProfileColumn.LineageWindow window) {
    lineageWindow = window;
  }

  public WorkspaceDataGridPanel SearchDatasetWindow() {
    return searchDatasetWindow;
  }
  public void SetSearchDatasetWindow(WorkspaceDataGridPanel window) {
    searchDatasetWindow = window;
  }

  public void ShowWindows() {
    FindActionsWindow()?.Show();
    CellProfilerWindow()?.Show();
    FilterColumnWindow()?.Show();
    LineageWindow()?.Show();
    SearchDatasetWindow()?.Show();
  }

  public void HideWindows() {
    FindActionsWindow()?.Hide();
    CellProfilerWindow()?.Hide();
    FilterColumnWindow()?.Hide();
    LineageWindow()?.Hide();
    SearchDatasetWindow()?.Hide();
  }

  public void CloseWindows() {
    FindActionsWindow()?.Close();
    CellProfilerWindow()?.Close();
    FilterColumnWindow()?.Close();
    LineageWindow()?.Close();
    // This window is only hidden, so its field stays set and it survives a close of the others.
    SearchDatasetWindow()?.Hide();
  }

  public void DisableWindows() {
    if (FindActionsWindow() != null) {
      FindActionsWindow().IsEnabled = false;
    }
    if (CellProfilerWindow() != null) {
      CellProfilerWindow().IsEnabled = false;
    }
    if (FilterColumnWindow() != null) {
      FilterColumnWindow().IsEnabled = false;
    }
    if (LineageWindow() != null) {
      LineageWindow().IsEnabled = false;
    }
    if (SearchDatasetWindow() != null) {
      SearchDatasetWindow().IsEnabled = false;
    }
  }

  public void EnableWindows() {
    if (FindActionsWindow() != null) {
      FindActionsWindow().IsEnabled = true;
    }
    if (CellProfilerWindow() != null) {
      CellProfilerWindow().IsEnabled = true;
    }
    if (FilterColumnWindow() != null) {
      FilterColumnWindow().IsEnabled = true;
    }
    if (LineageWindow() != null) {
      LineageWindow().IsEnabled = true;
    }
    if (SearchDatasetWindow() != null) {
      SearchDatasetWindow().IsEnabled = true;
    }
  }

  public void CloseSearchDatasetWindow() {
    if (SearchDatasetWindow() != null) {
      // Closing raises Closing, whose handler clears the field and activates the main window.
      SearchDatasetWindow().Close();
    }
  }

  /// <summary>
  /// An open window is reused; otherwise one is created, owned by the main window so it stays above
  /// it.
  /// </summary>
  /// <summary>ShowFindActions under the name the chart view's find commands call (the actions that use the category or series column).</summary>
  public void ShowTool(string searchText) => ShowFindActions(searchText);

  public void ShowFindActions(string searchText) {
    if (FindActionsWindow() != null) {
      FindActionsWindow().ShowAndFind(searchText);
    } else {
      SetFindActionsWindow(new Morph.Workflow.FindActions.FindActionsWindow(searchText) {
        Owner = MainWindow()
      });
      // The closing handler nulls the field so the next request builds a new window, and returns
      // focus to the main window.
      FindActionsWindow().Closing += new System.ComponentModel.CancelEventHandler((object sender, System.ComponentModel.CancelEventArgs e) => {
        SetFindActionsWindow(null);
        MainWindow().Activate();
      } );
      FindActionsWindow().Show();
    }
  }
  public void ShowCellProfiler() {
    if (CellProfilerWindow() != null) {
      CellProfilerWindow().ShowData(WorkArea().ActiveCell, WorkArea().ActiveColumnFormat);
    } else {
      SetCellProfilerWindow(new Morph.CellProfilerWindow(WorkArea().ActiveCell, WorkArea().ActiveColumnFormat, Morph.Global.Configuration.CellProfilerWindowLocationAndSize) {
        Owner = MainWindow()
      });
      CellProfilerWindow().Closing += new System.ComponentModel.CancelEventHandler((object sender, System.ComponentModel.CancelEventArgs e) => {
        SetCellProfilerWindow(null);
        MainWindow().Activate();
      } );
      CellProfilerWindow().Show();
    }
  }

  /// <summary>
  /// Needs an active action with valid output and an active column; otherwise nothing opens. A null
  /// mode means 0 for a new window but is passed through as-is to an open one.
  /// </summary>
  public void ShowFilterColumn(int? mode) {
    Morph.CSContracts.Actions.ActionBase activeAction = WorkArea().ActiveAction;
    if (activeAction == null) {
      return;
    }
    if (!activeAction.IsOutputValid) {
      return;
    }
    if (string.IsNullOrEmpty(WorkArea().ActiveColumnName)) {
      return;
    }
    if (FilterColumnWindow() != null) {
      FilterColumnWindow().ShowAndUpdate(WorkArea().SelectedTableControl, mode);
    } else {
      SetFilterColumnWindow(new Morph.Workflow.FilterProfileColumn.FilterProfileColumnWindow(WorkArea().SelectedTableControl, mode ?? 0) {
        Owner = MainWindow()
      });
      FilterColumnWindow().Closing += new System.ComponentModel.CancelEventHandler((object sender, System.ComponentModel.CancelEventArgs e) => {
        SetFilterColumnWindow(null);
        MainWindow().Activate();
      } );
      FilterColumnWindow().Show();
    }
  }
  public void ShowFilterColumnMode1() {
    ShowFilterColumn(1);
  }
  public void ShowFilterColumnMode0() {
    ShowFilterColumn(0);
  }
  public void ShowFilterColumnMode3() {
    ShowFilterColumn(3);
  }
  public void ShowFilterColumnMode4() {
    ShowFilterColumn(4);
  }

  /// <summary>ShowFilterColumn under the name the table view's column commands call (mode = tab index, null as there).</summary>
  public void ShowColumnProfile(int? mode) => ShowFilterColumn(mode);
  /// <summary>The column bar's Values, Suggestions and Metadata buttons: the filter column window on that tab.</summary>
  public void ShowDataProfiler() => ShowFilterColumn(Morph.Workflow.FilterProfileColumn.FilterProfileColumnWindow.TabIndexValues);
  public void ShowSuggestions() => ShowFilterColumn(Morph.Workflow.FilterProfileColumn.FilterProfileColumnWindow.TabIndexSuggestions);
  public void ShowMetadataEditor() => ShowFilterColumn(Morph.Workflow.FilterProfileColumn.FilterProfileColumnWindow.TabIndexMetadata);
  /// <summary>ShowCellProfiler under the name the table view's cell command calls.</summary>
  public void ShowProfiler() => ShowCellProfiler();

  public void ShowLineage2() {
    Morph.CSContracts.Actions.ActionBase activeAction = WorkArea().ActiveAction;
    if (activeAction == null) {
      return;
    }
    if (!activeAction.IsOutputValid) {
      return;
    }
    if (string.IsNullOrEmpty(WorkArea().ActiveColumnName)) {
      return;
    }
    if (LineageWindow() != null) {
      LineageWindow().ShowLineage(WorkArea().ActiveAction, WorkArea().ActiveColumnName);
    } else {
      SetLineageWindow(new Morph.FilterProfileColumn.LineageWindow(WorkArea().ActiveAction, WorkArea().ActiveColumnName) {
        Owner = MainWindow()
      });
      LineageWindow().Closing += new System.ComponentModel.CancelEventHandler(OnLineageWindowClosing);
      LineageWindow().Show();
    }
  }

  /// <summary>ShowLineage2 under the name the column bar calls: the lineage of the active column.</summary>
  public void ShowLineage() => ShowLineage2();

  /// <summary>ShowSearchDataset under the name the work area's dataset search calls.</summary>
  public void ShowTextSearch(Morph.Workflow.Workspace.WorkspaceTableControl tableControl) => ShowSearchDataset(tableControl);

  public void ShowSearchDataset(Morph.Workflow.Workspace.WorkspaceTableControl tableControl) {
    if (SearchDatasetWindow() != null) {
      SearchDatasetWindow().ApplyWorkspaceTable(tableControl);
    } else {
      // The table is attached only after Show, once the window exists on screen.
      WorkspaceDataGridPanel window = new WorkspaceDataGridPanel(Morph.Global.Configuration.SearchDatasetWindowLocationAndSize);
      window.Owner = MainWindow();
      SetSearchDatasetWindow(window);
      SearchDatasetWindow().Closing += new System.ComponentModel.CancelEventHandler(OnSearchDatasetWindowClosing);
      SearchDatasetWindow().Show();
      SearchDatasetWindow().AttachWorkspaceTable(tableControl);
    }
  }

  public void FindInFindActions() {
    FindActionsWindow()?.Find();
  }
  public void RefreshCellProfiler() {
    CellProfilerWindow()?.ShowData(WorkArea().ActiveCell, WorkArea().ActiveColumnFormat);
  }
  public void RefreshFilterColumn() {
    FilterColumnWindow()?.Update(WorkArea().SelectedTableControl);
  }
  /// <summary>Refreshes the open tool windows that show the work area's selection: the cell profiler and the filter column window.</summary>
  public void RefreshToolWindows() {
    RefreshCellProfiler();
    RefreshFilterColumn();
  }
  public void UpdateFilterColumnWidth(Morph.FSContracts.MetaColumn column) {
    FilterColumnWindow()?.UpdateMetaColumnWidth(column);
  }
  /// <summary>UpdateFilterColumnWidth under the name the work area calls after a column of its tables was resized.</summary>
  public void UpdateColumnMetadata(Morph.FSContracts.MetaColumn column) => UpdateFilterColumnWidth(column);

  /// <summary>RefreshToolWindows under the name the action editor calls after it applied a step's properties or
  /// note (the undo of that change, NavigationCommand, calls RefreshToolWindows): the cell profiler and the filter
  /// column window show the step's output anew, or that it is not available until the step runs again.</summary>
  public void UpdateEnabledStates() => RefreshToolWindows();

  /// <summary>After the work area added, removed or changed a table: the filter column window, the one tool window that shows the columns of the selected table, is refreshed.</summary>
  public void UpdateTableMetadata() => RefreshFilterColumn();

  /// <summary>
  /// After the work area added or removed a group: the search window lets its table go (the table's group may be
  /// closed, and the window cannot stand without a table, so it closes, as when analysis mode ends).
  /// </summary>
  public void DeselectToolWindowTable() => CloseSearchDatasetWindow();

  /// <summary>
  /// After the work area added or removed a group: the filter column window's column list leaves the table it
  /// listed and takes the work area's selection (none: its message says so).
  /// </summary>
  public void DeselectColumnLists() => RefreshFilterColumn();

  /// <summary>
  /// The action's properties are edited in the side bar in this version: its panel follows the selection (the
  /// action editor of a selected step, refreshed in place when the step is the same).
  /// </summary>
  public void UpdateActionProperties() => WorkArea().SideBar.UpdateForSelection();

  /// <summary>The side bar's panel shows the step's warnings and errors anew.</summary>
  public void UpdateActionWarnings() => WorkArea().SideBar.RefreshPanel();

  /// <summary>
  /// A column's information (the cross table's Column info command): the filter column window on its metadata
  /// tab, showing the named column of the selected table.
  /// </summary>
  public void ShowColumnInfo(string columnName) {
    ShowFilterColumn(Morph.Workflow.FilterProfileColumn.FilterProfileColumnWindow.TabIndexMetadata);
    FilterColumnWindow()?.SelectColumn(columnName);
  }

  private void OnDialogOpening(object sender, System.EventArgs e) {
    DisableWindows();
  }
  private void OnDialogClosing(object sender, System.EventArgs e) {
    EnableWindows();
  }

  private void OnLineageWindowClosing(object sender, System.ComponentModel.CancelEventArgs e) {
    SetLineageWindow(null);
    MainWindow().Activate();
  }

  private void OnSearchDatasetWindowClosing(object sender, System.ComponentModel.CancelEventArgs e) {
    SetSearchDatasetWindow(null);
    MainWindow().Activate();
  }
}
