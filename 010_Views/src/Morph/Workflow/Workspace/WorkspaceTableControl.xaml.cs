/*
 * Hosts one workspace table and shows its data as one of three views: a data grid (TableView), a
 * chart (ChartView) or a cross table (CrossTableView), chosen by ViewMode. Most members forward to
 * TableView. Selection, TableState and font size are pushed into the views and the title bar. The
 * title bar's mouse, rename and button events are raised again as this control's own events, so
 * the workspace can handle dragging, selection vetoes and renaming. The table constructor chains
 * to the workspace constructor and ends with SetView, which picks the view from
 * Table.ActiveAnalysisObject. Column suggestions for the active dataset are computed in the
 * background through SuggestionRunner, under a cancellation source that each new request or
 * deselection cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.FSContracts;
using Morph.Filters;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Suggestions;
using Morph.CSContracts.Util;
using System.Threading;
using Views;

namespace Morph.Workflow.Workspace;

/// <summary>
/// Interaction logic for WorkspaceTableControl.xaml
/// </summary>
internal partial class WorkspaceTableControl : UserControl {
  /// <summary>
  /// Backing field for IsSelected. The setter copies it into the title bar and all three views.
  /// </summary>
  private bool _isSelected;
  /// <summary>
  /// Token source for the suggestion run in progress. UpdateSuggestions replaces it, and
  /// ClearSuggestions cancels it. It is null until the first request.
  /// </summary>
  private CancellationTokenSource? _ctsSuggestions;

  /// <summary>
  /// Wires the deselect action and the row filter of all three views. Table is not assigned here;
  /// the table constructor sets it.
  /// </summary>
  public WorkspaceTableControl(WorkspaceControl workspace) {
    InitializeComponent();
    Workspace = workspace;
    SelectedBorderEffect = ControlFactory.CreateBorderEffect(2, 1.0);

    // Hook up the events that the table views need to handle on their own
    TableView.SetDeselectAction(OnSelectionChanged);
    // A view calls HandleSelectionChanging with the object about to be selected. A true result
    // means a SelectionChanging handler set Cancel.
    TableView.SetRowFilter(HandleSelectionChanging);

    ChartView.SetDeselectAction(OnSelectionChanged);
    ChartView.SetRowFilter(HandleSelectionChanging);

    CrossTableView.SetDeselectAction(OnSelectionChanged);
    CrossTableView.SetRowFilter(HandleSelectionChanging);
  }

  /// <summary>
  /// Table is assigned first because UpdateTitleBar, SetInitialSize (through State) and SetView all
  /// read it. The views are initialized before their select actions are hooked.
  /// </summary>
  public WorkspaceTableControl(CSContracts.Table table, WorkspaceControl workspace) : this(workspace) {
    Table = table;
    // The handler moves the title bar update onto this control's dispatcher.
    Table.IsSkippedChanged += table_IsSkippedChanged;
    UpdateTitleBar();
    SetInitialSize(Table);
    TableView.Initialize(this);
    ChartView.Initialize(this);
    CrossTableView.Initialize(this);
    TableView.SetSelectAction(HandleLayoutChanged);
    ChartView.SetSelectAction(HandleLayoutChanged);
    CrossTableView.SetSelectAction(HandleLayoutChanged);

    // A null active analysis object makes SetView choose the data grid.
    SetView(Table.ActiveAnalysisObject);
  }

  public CSContracts.Table Table { get; private set; }

  public WorkspaceControl Workspace { get; set; }

  public WorkAreaControl? WorkArea => Workspace?.WorkArea;

  public Effect SelectedBorderEffect { get; private set; }

  public double SidebarVerticalScrollOffset { get; set; }

  /// <summary>
  /// InvokeAsync queues the highlight change on the dispatcher, so the title bar is only touched on
  /// its own thread, whatever thread raises IsSkippedChanged.
  /// </summary>
  private async void table_IsSkippedChanged(object? sender, EventArgs e) {
    await Dispatcher.InvokeAsync(() => titleBar.SetHighlighted(Table.IsSkipped));
  }

  /// <summary>
  /// Sets the initial Width and Height of this control's content according to the specified table's size and state.
  /// Note that the width of this control itself is set in WorkspaceControl.FillControls().
  /// </summary>
  public void SetInitialSize(CSContracts.Table obj) {
    // Assigning State goes through the property setter, which writes the value back into the table
    // and also pushes it to the three views and the title bar.
    Width = obj.Width;
    State = obj.State;
    // Minimized collapses to title plus minimum content height, and Maximized uses the stored
    // table height. Any other state leaves Height as it is.
    if (State == TableState.Minimized)
      Height = MinHeight;
    else if (State == TableState.Maximized)
      Height = obj.Height;
  }

  /// <summary>
  /// async void, so callers cannot await it. Only the view that matches ViewMode is updated.
  /// </summary>
  public async void Refresh() {
    if (ViewMode == TableViewMode.DataGrid)
      await TableView.Update();
    else if (ViewMode == TableViewMode.Chart)
      await ChartView.Update();
    else if (ViewMode == TableViewMode.CrossTable)
      await CrossTableView.Update();
  }

  /// <summary>
  /// Action editing always goes to the data grid view, even while a chart or cross table is
  /// showing.
  /// </summary>
  public void AddActions(List<ActionBase> actions, int index = -1, bool? isSelected = null) { TableView.AddActions(actions, index, isSelected); }
  public void RemoveActions(List<ActionBase> actions) { TableView.RemoveActions(actions); }
  public void MoveLeftActions(List<ActionBase> actions) { TableView.MoveLeftActions(actions); }
  public void MoveRightActions(List<ActionBase> actions) { TableView.MoveRightActions(actions); }
  public void MoveActions(List<ActionBase> actions, int newIndex) { TableView.MoveActions(actions, newIndex); }

  public bool HasSelectedActions { get { return TableView.HasSelectedActions; } }
  public List<ActionBase> SelectedActions { get { return TableView.SelectedActions; } }

  public ActionBase? ActiveAction { get { return TableView.ActiveAction; } }
  public void SetActiveAction(ActionBase action, bool? isSelected) { TableView.SetActiveAction(action, isSelected); }
  public bool IsActiveActionSelected {
    get { return TableView.IsActiveActionSelected; }
    set { TableView.IsActiveActionSelected = value; }
  }
  public SelectableImageTile? ActiveActionButton { get { return TableView.ActiveActionButton; } }
  public void InitializeDragDropHelper() { TableView.InitializeDragDropHelper(); }
  public void ShowActionDropZone(bool multipleActions) { TableView.ShowActionDropZone(multipleActions); }
  public void HideActionDropZone() { TableView.HideActionDropZone(); }

  /// <summary>
  /// Setting this updates the title bar and all three views before the border and the suggestions
  /// change.
  /// </summary>
  public bool IsSelected {
    get { return _isSelected; }
    set {
      _isSelected = value;
      titleBar.IsSelected = _isSelected;

      // Inform the view control of the change
      TableView.IsTableControlSelected = _isSelected;
      ChartView.IsTableControlSelected = _isSelected;
      CrossTableView.IsTableControlSelected = _isSelected;

      // Selecting adds the border effect, focuses the grid and requests suggestions;
      // UpdateSuggestions does nothing outside DataGrid mode. Deselecting cancels any pending
      // suggestion run and hides the warning.
      if (_isSelected) {
        bdrContent.Effect = SelectedBorderEffect;
        TableView.Focus();
        // Only show suggestions if the user is looking at the table (not a chart or matrix).
        UpdateSuggestions();
      } else {
        bdrContent.Effect = null;
        ClearSuggestions();
      }
    }
  }

  public Cell? ActiveCell { get { return TableView.ActiveCell; } }

  /// <summary>
  /// This int property hides the inherited MinWidth. It is the first action button's actual width
  /// plus 30, for example 120 gives 150, or 50 when there are no buttons.
  /// </summary>
  public int MinWidth {
    get {
      SelectableImageTile? ab = ActionButtons.FirstOrDefault();
      if (ab is not null)
        return (int)ab.ActualWidth + 30;
      else return 50;
    }
  }
  /// <summary>
  /// Also hides the inherited MinHeight. It is title height plus the grid's minimum content height,
  /// for example 24 + 60 = 84.
  /// </summary>
  public int MinHeight {
    get {
      // UpdateLayout() seems to fix a strange rendering problem that occurs when showing more than a few tables:
      if (TitleHeight == 0) UpdateLayout();
      return TitleHeight + MinContentHeight;
    }
  }
  public int MinContentHeight { get { return TableView.MinContentHeight; } }
  /// <summary>
  /// Without a view control, the connector sits halfway down the minimum content, for example 60
  /// gives 30.
  /// </summary>
  public int ConnectorTop => ViewControl?.ConnectorTop ?? MinContentHeight / 2;
  /// <summary>
  /// Represents whether the table is in 'Maximized', 'Minimized', or 
  /// 'Normal' mode.
  /// </summary>
  public TableState State {
    // Reads straight from Table, so Table must already be set.
    get { return Table.State; }
    // The new state is written to the model first, then to each view, then to the title bar.
    set {
      Table.State = value;
      TableView.State = value;
      ChartView.State = value;
      CrossTableView.State = value;
      titleBar.SetTableState(value);
    }
  }

  /// <summary>
  /// Applies the state, recomputes the height, raises LayoutChanged and refreshes the work area's
  /// selection bar for this table.
  /// </summary>
  public void SetState(TableState state) {
    State = state;
    HandleLayoutChanged();
    WorkArea.UpdateSelectionBar(this);
  }

  /// <summary>
  /// Uses the same height rule as SetInitialSize but takes Table.Height. The views also call this
  /// as their select action, so a selection inside a view raises LayoutChanged as well.
  /// </summary>
  private void HandleLayoutChanged() {
    if (State == TableState.Minimized)
      Height = MinHeight;
    else if (State == TableState.Maximized)
      Height = Table.Height;
    OnLayoutChanged();
  }

  public void SetScrollOffset(Point offset) { TableView.SetScrollOffset(offset); }

  /// <summary>
  /// Removes both the border and any selection glow.
  /// </summary>
  public void HideBorder() {
    bdrContent.BorderThickness = new Thickness(0);
    bdrContent.Effect = null;
  }

  /// <summary>
  /// Restores a one-unit border; the glow comes back only if the table is selected.
  /// </summary>
  public void ShowBorder() {
    bdrContent.BorderThickness = new Thickness(1);
    bdrContent.Effect = _isSelected ? SelectedBorderEffect : null;
  }

  /// <summary>
  /// The pinned marker shows whenever the table's AnalysisView is not null or empty by
  /// AnalysisView.IsNullOrEmpty.
  /// </summary>
  public void UpdateTitleBar() {
    Title = Table.Name;
    titleBar.SetPinned(!AnalysisView.IsNullOrEmpty(Table.AnalysisView));
  }

  /// <summary>
  /// Updates all buttons and menu items in the main window to represent the current actions to add.
  /// </summary>
  public void UpdateCommands() { if (ViewMode == TableViewMode.DataGrid) TableView.UpdateCommands(); }

  /// <summary>
  /// This parameterless Focus hides the inherited one. It always focuses the DataGrid inside
  /// TableView, whichever view is showing.
  /// </summary>
  public void Focus() {
    TableView.DataGrid.Focus();
  }

  /// <summary>
  /// Determines whether a specific meta column is in the table.
  /// </summary>
  public bool UsesMetaColumn(MetaColumn metaColumn) { return ViewControl?.ContainsColumn(metaColumn) ?? false; }
  /// <summary>
  /// Forwards to the grid view only.
  /// </summary>
  public void ResizeColumn(MetaColumn metaColumn) { TableView.ResizeColumn(metaColumn); }

  public void EditNote() { TableView.EditActionNote(); }

  /// <summary>
  /// The getter reads only the grid. The setter also passes the value to
  /// CrossTableView.SetSelection.
  /// </summary>
  public FontSizeSetting TableFontSize {
    get { return TableView.TableFontSize; }
    set {
      TableView.TableFontSize = value; CrossTableView.SetSelection(value);
    }
  }

  public List<WorkspaceTableColumn> SelectedTableColumns { get { return TableView.SelectedTableColumns; } }
  public WorkspaceTableColumn? ActiveTableColumn { get { return TableView.ActiveTableColumn; } }
  public void SelectMetaColumn(MetaColumn metaColumn) { TableView.SelectMetaColumn(metaColumn); }
  /// <summary>
  /// Always false when minimized or in chart mode. In cross table mode it means a filter is active,
  /// and FitColumns then clears that filter instead of resizing columns.
  /// </summary>
  public bool CanFitColumns {
    get {
      if (State != TableState.Minimized) {
        if (ViewMode == TableViewMode.DataGrid)
          return TableView.CanFitColumns;
        else if (ViewMode == TableViewMode.CrossTable)
          return CrossTableView.HasActiveFilter();
      }
      return false;
    }
  }

  /// <summary>
  /// Does nothing unless CanFitColumns holds, so a minimized table or a chart is never changed.
  /// </summary>
  public void FitColumns() {
    if (CanFitColumns) {
      if (ViewMode == TableViewMode.DataGrid)
        TableView.FitColumns();
      else if (ViewMode == TableViewMode.CrossTable)
        CrossTableView.ClearActiveFilter();
    }
  }

  public ColumnFormat ActiveColumnFormat { get { return TableView.ActiveColumnFormat; } }
  public string? ActiveColumnName { get { return TableView.ActiveColumnName; } }

  public bool HasSelectedColumns { get { return TableView.HasSelectedColumns; } }

  public List<SelectableImageTile> ActionButtons { get { return TableView.ActionButtons; } }
  public int VisibleActionButtonCount { get { return TableView.VisibleActionButtonCount; } }
  public ToggleButton OverflowButton { get { return TableView.OverflowButton; } }

  public SelectableImageTile? FindActionButton(ActionBase action) { return TableView.FindActionButton(action); }

  /// <summary>
  /// Shows a dialog window that allows the user to send the currently selected action's result, or save it to a file or relate.
  /// </summary>
  public void ShowSendSaveDialog() =>
    RepositoryProgressController.LoadRepository(() => {
      // Runs inside the repository-load callback, and only when the active action's first output
      // dataset is present.
      if (ActiveAction?.FirstOutput.Dataset is IDataset activeDataset) {
        IDataset? outputDataset = null;
        // analysis view
        if (WorkArea.AnalysisMode) {
          // Filters are applied before OverrideDataset is read, so the dataset passed on reflects
          // them. It is passed only when the filters panel has a projection; otherwise the output
          // dataset stays null.
          WorkArea.AnalysisPanel.GetWorkspaceFiltersPanel().ApplyFilters();
          outputDataset = WorkArea.AnalysisPanel.GetWorkspaceFiltersPanel().HasProjection ? OverrideDataset : null;
        }
        SendSaveDialog.Open(activeDataset, outputDataset, Table.AnalysisView, Table.Name, Table.Group.Project.FilePath, Window.GetWindow(this));
      }
    }, true, null);

  /// <summary>
  /// Needs a dataset, output or override, with a positive Width.
  /// </summary>
  public bool CanSendDataset {
    get {
      IDataset? ds = TableView.GetOutputOrOverrideDataset();
      return ds is not null && ds.Width > 0;
    }
  }

  /// <summary>
  /// Only possible in data grid mode, with an active dataset of positive Width.
  /// </summary>
  public bool CanShowTableMetadata {
    get {
      if (ViewMode != TableViewMode.DataGrid) return false;
      var ds = TableView.GetActiveDataset();
      return ds is not null && ds.Width > 0;
    }
  }

  public void ShowTableMetadata() {
    if (!CanShowTableMetadata) return;
    // The null-forgiving operator rests on the CanShowTableMetadata check just above.
    TableMetadataDialog.ShowTableMetadataDialog(TableView.GetActiveDataset()!, Global.Configuration.TableMetadataDialogLocationAndSize, Window.GetWindow(this));
  }

  /// <summary>
  /// IsOutputValid must be exactly true; a null value counts as invalid.
  /// </summary>
  public bool CanShowSuggestionsDialog {
    get {
      if (ViewMode != TableViewMode.DataGrid) return false;
      if (TableView.ActiveAction is not ActionBase activeAction || activeAction.IsOutputValid != true)
        return false;
      return activeAction.FirstOutput.Dataset.Width > 0;
    }
  }

  public void ShowSuggestionsDialog() {
    if (!CanShowSuggestionsDialog) return;
    SuggestionsDialog.ShowSuggestionsDialog(TableView, Window.GetWindow(this));
  }

  /// <summary>
  /// Cancels the current token without replacing the source, then hides the title bar warning.
  /// </summary>
  public void ClearSuggestions() {
    _ctsSuggestions?.Cancel();
    titleBar.HideWarning();
  }

  /// <summary>
  /// Does nothing outside data grid mode or when the ShowSuggestions preference is off. With a
  /// concrete Dataset of positive Width it starts a new background run; otherwise it clears
  /// suggestions.
  /// </summary>
  public void UpdateSuggestions() {
    if (ViewMode == TableViewMode.DataGrid && Global.Configuration.Preferences.ShowSuggestions) {
      if (ActiveAction?.FirstOutput.Dataset is Dataset ds && ds.Width > 0) {
        Action<Dataset> updateTitleWithSuggestions = (dataset) => {
          // Dispatcher.Invoke blocks the calling thread until ShowSuggestions has run on the UI
          // thread. The dataset argument is ignored because ShowSuggestions reads the active
          // dataset again.
          Dispatcher.Invoke(ShowSuggestions);  // run in main thread
        };
        DatasetCallbacks callbacks = new DatasetCallbacks() { DatasetChanged = updateTitleWithSuggestions };
        // The previous run's token is cancelled before a new source replaces it, so only the
        // latest request keeps an uncancelled token.
        _ctsSuggestions?.Cancel();
        _ctsSuggestions = new CancellationTokenSource();
        SuggestionRunner.EnqueueDataset(ds, callbacks, _ctsSuggestions.Token);
      } else ClearSuggestions();
    }
  }

  /// <summary>
  /// Builds the title bar warning from each field whose column holds a non-empty suggestion list.
  /// Each pair records the field name and how many suggestions it has.
  /// </summary>
  private void ShowSuggestions() {
    Dataset? activeDataset = TableView.GetActiveDataset();
    List<Tuple<string, int>> suggestions = [];
    if (activeDataset is not null) {
      foreach (Field field in activeDataset.Fields) {
        if (field.Column.Suggestions.IsSome() && field.Column.Suggestions.Value.Length > 0) {
          suggestions.Add(new Tuple<string, int>(field.Name, field.Column.Suggestions.Value.Length));
        }
      }
    }
    StringBuilder sb = new StringBuilder();
    // Writes at most eleven lines. With 14 fields, i reaches 10 on the eleventh line. The
    // remaining 3 fields are then summed into one summary line, and the loop stops.
    for (int i = 0; i < suggestions.Count; i++) {
      sb.AppendLine($"{suggestions[i].Item2}#.{ContractsUtil.ColumnName(suggestions[i].Item1)}");
      // With exactly 11 fields, i == 10 is also the last index, so no summary line is added.
      if (i == 10 && i < suggestions.Count-1) {
        int rankRemain = suggestions.Count - 11;
        // The printed lines are the first eleven entries, so TakeLast picks exactly the hidden
        // ones. For example, counts 2, 5 and 1 give 8.
        int hiddenRankSuggestions = suggestions.TakeLast(rankRemain).Sum(b => b.Item2);
        sb.AppendLine($" plus {hiddenRankSuggestions} more suggestions across {ContractsUtil.QuantityString(rankRemain, ResourceStrings.ResolveString(548569909))}");
        break;
      }
    }
    // The text is trimmed of the resolved resource suffix when it ends with it. An empty list
    // hides the warning.
    if (sb.Length > 0)
      titleBar.ShowWarning($"{StringUtil.RemoveIfEndsWith(sb.ToString(), ResourceStrings.ResolveString(548604065))}");
    else 
      titleBar.HideWarning();
  }


  /// <summary>
  /// The active view handles the click before TitleMouseDown is raised.
  /// </summary>
  private void titleBar_MouseDown(object sender, MouseButtonEventArgs e) {
    ViewControl.HandleTitleMouseDown();
    OnTitleMouseDown(e);
  }

  private void titleBar_MouseMove(object sender, MouseEventArgs e) {
    OnTitleMouseMove(e);
  }

  private void titleBar_MouseUp(object sender, MouseButtonEventArgs e) {
    OnTitleMouseUp(e);
  }

  /// <summary>
  /// Setting Handled on the preview event when a handler cancels stops the ordinary MouseDown from
  /// reaching titleBar_MouseDown, so no drag or title handling follows a vetoed selection.
  /// </summary>
  private void titleBar_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
    // Handle a request by the user to change which control is selected, allowing the handler to cancel
    CancelObjectEventArgs cArgs = new(this);
    OnSelectionChanging(cArgs);
    e.Handled = cArgs.Cancel;
  }

  /// <summary>
  /// The table is attached as the event's object so Renaming handlers know which table is being
  /// renamed.
  /// </summary>
  private void titleBar_Renaming(object sender, ValueChangingEventArgs e) {
    e.Object = Table;
    OnRenaming(e);
  }

  private void titleBar_Renamed(object sender, EventArgs e) {
    OnRenamed();
  }

  private void titleBar_RenamingCanceled(object sender, EventArgs e) {
    OnRenamingCanceled();
  }

  /// <summary>
  /// Changing the state also marks the project as changed.
  /// </summary>
  private void titleBar_MinimizeButtonClick(object sender, EventArgs e) {
    SetState(TableState.Minimized);
    WorkArea.Project.IsChanged = true;
  }

  /// <summary>
  /// The maximize button opens the analysis view rather than setting TableState.Maximized.
  /// </summary>
  private void titleBar_MaximizeButtonClick(object sender, EventArgs e) {
    OpenInAnalysisView();
  }

  /// <summary>
  /// Restore sets the Maximized state, which means the full stored height. It marks the project
  /// changed and leaves analysis mode if it is on.
  /// </summary>
  private void titleBar_RestoreButtonClick(object sender, EventArgs e) {
    SetState(TableState.Maximized);
    WorkArea.Project.IsChanged = true;
    if (WorkArea.AnalysisMode) {
      WorkArea.SwitchFromAnalysisMode();
    }
  }

  private void titleBar_SuggestionsButtonClick(object sender, EventArgs e) {
    ShowSuggestionsDialog();
  }

  /// <summary>
  /// Hides all tip buttons in the work area before showing the tip for the tip button.
  /// </summary>
  private void titleBar_TipButtonClick(object sender, EventArgs e) {
    WorkArea.HideTipButtons();
    QuickTutorialManager.TryShowTip(ActionItem.TipButton, null);
  }

  /// <summary>
  /// Turns on editing mode for this control's title.
  /// </summary>
  public void StartEditingTitle() {
    // A second call while editing does nothing, so StartRenaming is raised once per edit.
    if (!IsEditingTitle) {
      titleBar.BeginEdit();
      OnStartRenaming();
    }
  }
  public bool IsEditingTitle { get => titleBar.IsEditing(); }
  /// <summary>
  /// Returns true when no edit is in progress; otherwise it returns the result of committing the
  /// edit.
  /// </summary>
  public bool AcceptEditingTitle() { return !IsEditingTitle || titleBar.CommitEdit(); }
  public void CancelEditingTitle() { if (titleBar.IsEditing()) titleBar.CancelEdit(); }

  public void CaptureMouseOnTitle() { titleBar.CaptureMouse(); }
  public void ReleaseMouseCaptureOnTitle() { titleBar.ReleaseMouseCapture(); }

  public string Title {
    get { return titleBar.Title; }
    set { titleBar.Title = value; }
  }
  public bool ShowResultTableFlag {
    get { return titleBar.IsIconVisible(); }
    set { titleBar.SetIconVisible(value); }
  }
  /// <summary>
  /// Truncates the title bar's Height to an int. MinHeight relies on this value.
  /// </summary>
  public int TitleHeight {
    get { return (int)titleBar.Height; }
  }

  /// <summary>
  /// Contains the data representation mode (tabular, chart or cross) that is showing.
  /// </summary>
  public TableViewMode ViewMode { get; private set; }
  /// <summary>
  /// Contains a link to the currently active content view (active meaning it has been rendered - that is, 
  /// chart and cross views.)
  /// </summary>
  public WorkspaceTableViewBase? ViewControl { get; private set; }

  /// <summary>
  /// Adds analysis objects to table control's title bar context menu.
  /// </summary>
  void cmnuView_Opened(object sender, RoutedEventArgs e) {
    // The analysis object items are rebuilt each time the menu opens, so they match the table's
    // current objects.
    SetUpViewMenu();
  }

  void mnuViewAddChart_Click(object sender, RoutedEventArgs e) {
    AddChart();
  }

  void mnuViewAddCrossTable_Click(object sender, RoutedEventArgs e) {
    AddCrossTable();
  }

  void mnuViewPasteChart_Click(object sender, RoutedEventArgs e) {
    PasteAnalysisObject();
  }

  void mnuViewDataGrid_Click(object sender, RoutedEventArgs e) {
    SetView();  // null means data grid
  }

  void mnuViewAnalysisObject_Click(object sender, RoutedEventArgs e) {
    // The Tag holds the analysis object placed there by SetUpViewMenu.
    AnalysisObject analysisObj = (AnalysisObject)((MenuItem)sender).Tag;
    if (analysisObj is AnalysisChart analysisChart) {
      SetView(analysisChart);
    } else if (analysisObj is AnalysisCrossTable analysisCrossTable) {
      SetView(analysisCrossTable);
    }
    // The project is marked changed after switching views.
    WorkArea.Project.IsChanged = true;
  }

  /// <summary>
  /// Removes every analysis object item, shows or hides the named separator, and inserts one item
  /// per object. It then checks the item for the view now showing and enables paste only when the
  /// clipboard holds an analysis object.
  /// </summary>
  private void SetUpViewMenu() {
    ContextMenu cmnu = titleBar.Menu;
    // Remove all (but first items) analysis objects:
    for (int i = cmnu.Items.Count - 1; i >= 0; i--) {
      if (cmnu.Items[i] is MenuItem mnuItem && mnuItem.Tag is AnalysisObject) {
        cmnu.Items.RemoveAt(i);
      }
    }
    // (Re)create new MenuItem for each analysis object:
    WpfUtil.SetVisibility(Table.AnalysisView.HasAnalysisObjects, [WpfHelpers.FindSeparator(cmnu, ResourceStrings.ResolveString(548466006))]);
    if (Table.AnalysisView.HasAnalysisObjects) {
      for (int i = 0; i < Table.AnalysisView.AnalysisObjects.Count; i++) {
        AnalysisObject analysis = Table.AnalysisView.AnalysisObjects[i];
        var mnuItemAnalysis = new IconMenuItem() {
          ToolTip = analysis.Name,
          Tag = analysis,
          Template = (ControlTemplate)FindResource("cmnuItemViewWrappable")
        };
        mnuItemAnalysis.SetHeader(analysis.Name, 150, false);
        mnuItemAnalysis.Click += mnuViewAnalysisObject_Click;
        // The offset of 2 keeps the fixed leading items first. Three objects land at positions 2,
        // 3 and 4.
        cmnu.Items.Insert(i + 2, mnuItemAnalysis);
        if (ViewControl is ChartViewControl cv && cv.AnalysisChart == analysis) {
          mnuItemAnalysis.IsChecked = true;
        } else if (ViewControl is CrossTableControl2 ctv && ctv.GetAnalysisTable() == analysis) {
          mnuItemAnalysis.IsChecked = true;
        }
      }
    }
    // The data grid item is found by its resolved header text and checked only while TableView is
    // the active view.
    mnuViewDataGrid = WpfHelpers.FindMenuItem(cmnu, ResourceStrings.ResolveString(548465986));
    mnuViewDataGrid.IsChecked = ViewControl is TableViewControl;
    WpfUtil.EnableControls(CanPasteAnalysisObject, [mnuPasteChart]);
  }

  /// <summary>
  /// async void: the view switch, title bar menu, side bar, selection bar and height change happen
  /// right away, while the final Update is not awaited by callers. Passing null selects the data
  /// grid and clears the table's active analysis object.
  /// </summary>
  public async void SetView(AnalysisObject? aObj = null) {
    if (aObj is AnalysisChart) ViewMode = TableViewMode.Chart;
    else if (aObj is AnalysisCrossTable) ViewMode = TableViewMode.CrossTable;
    else ViewMode = TableViewMode.DataGrid;
    Table.ActiveAnalysisObject = aObj;

    // Hide/show controls and activate menu items based on which view is set:
    switch (ViewMode) {
      case TableViewMode.DataGrid:
        ViewControl = TableView;
        WpfUtil.SetVisibility(true, [TableView]);
        WpfUtil.SetVisibility(false, [ChartView, CrossTableView]);
        // Shows suggestions already stored on the columns without starting a new background run.
        if (Global.Configuration.Preferences.ShowSuggestions) ShowSuggestions(); else titleBar.HideWarning();
        break;
      case TableViewMode.Chart:
        ViewControl = ChartView;
        // The cast holds because Chart mode is only chosen when aObj is an AnalysisChart.
        ChartView.SetAnalysisChart((AnalysisChart)aObj!);
        WpfUtil.SetVisibility(true, [ChartView]);
        WpfUtil.SetVisibility(false, [TableView, CrossTableView]);
        titleBar.HideWarning();
        break;
      case TableViewMode.CrossTable:
        ViewControl = CrossTableView;
        // Likewise, CrossTable mode is only chosen for an AnalysisCrossTable.
        CrossTableView.LoadAnalysisTable((AnalysisCrossTable)aObj!);
        WpfUtil.SetVisibility(true, [CrossTableView]);
        WpfUtil.SetVisibility(false, [TableView, ChartView]);
        titleBar.HideWarning();
        break;
    }
    titleBar.ContextMenu = ViewControl.GetContextMenu();
    WorkArea.SideBar.CloseCurrentSideViewNow();
    WorkArea.UpdateSelectionBar(this);
    HandleLayoutChanged();
    await ViewControl.Update();
  }

  public Dictionary<ActionBase, Point> ActionScrollOffsets {
    get { return TableView.ActionScrollOffsets; }
  }

  /// <summary>
  /// Wraps the candidate object in cancel args and returns whether any SelectionChanging handler
  /// vetoed it.
  /// </summary>
  private bool HandleSelectionChanging(object? obj) {
    CancelObjectEventArgs cArgs = new CancelObjectEventArgs(obj);
    OnSelectionChanging(cArgs);
    return cArgs.Cancel;
  }

  /// <summary>
  /// Gets or sets the current filtered dataset. If it's not null, it takes priority over the output of the selected action,
  /// to be displayed and charted in this table control.
  /// </summary>
  public IDataset? OverrideDataset {
    get { return TableView.OverrideDataset; }
    set { TableView.OverrideDataset = value; }
  }

  public string EmptyOverrideDatasetMessage {
    get { return TableView.EmptyOverrideDatasetMessage; }
    set { TableView.EmptyOverrideDatasetMessage = value; }
  }

  /// <summary>
  /// Prefers the override dataset as decided by the grid view.
  /// </summary>
  public IDataset? GetDataset() => TableView.GetActiveOrOverrideDataset();

  private void tableView_HScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e) { OnScrollBarPreviewMouseDown(e); }
  private void tableView_VScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e) { OnScrollBarPreviewMouseDown(e); }

  /// <summary>
  /// The active analysis object is captured before the state changes, then shown in the analysis
  /// panel once analysis mode is on.
  /// </summary>
  public async void OpenInAnalysisView() {
    AnalysisObject? analysisObject = Table.ActiveAnalysisObject;
    SetState(TableState.Active);
    // The analysis panel needs to know a table just switch to active in order to update filtered datasets,
    // so set the SelectedTableControl:
    Workspace.SelectedTableControl = this;
    await WorkArea.SwitchToAnalysisMode();
    // If there is an analysis object for this table, make sure it's being shown in the analysis view:
    if (analysisObject is not null) {
      // A closed analysis panel is switched to the Free layout before the object is selected in
      // it.
      if (!WorkArea.AnalysisPanel.IsOpen)
        WorkArea.AnalysisViewLayoutMode = AnalysisViewLayoutMode.Free;
      WorkArea.AnalysisPanel.GetObjectsPanel().SetSelectedObject(analysisObject);
      await WorkArea.AnalysisPanel.GetObjectsPanel().UpdateControlsAsync();
    }
  }

  /// <summary>
  /// Leaves analysis mode first, then switches to the diagram and selects this table there.
  /// </summary>
  public void ShowInModuleDiagram() {
    if (WorkArea.AnalysisMode) {
      WorkArea.SwitchFromAnalysisMode();
    }
    WorkArea.AppControl.SwitchToDiagramMode();
    WorkArea.ModuleDiagram.SelectedTable = Table;
  }

  /// <summary>
  /// Redraws a table legend labels minus the specified item. Required when a legend name is changed, or when an item is deleted from the legend listbox.
  /// </summary>
  /// <param name="legendItem">The label item to be removed</param>
  public void RemoveFromLegend(ItemChipControl legendItem) {
    // In data grid mode nothing happens.
    if (ViewMode == TableViewMode.Chart)
      ChartView.RemoveFromLegend(legendItem);
    else if (ViewMode == TableViewMode.CrossTable)
      CrossTableView.ApplyLegendTag(legendItem);
  }


  /// <summary>
  /// With no argument, a new chart is created in the table's analysis view. Outside analysis mode
  /// the chart replaces the grid in this control; SetView is not awaited. An undo entry is pushed,
  /// and an open side view is refreshed.
  /// </summary>
  public void AddChart(AnalysisChart? analysisChart = null) {
    analysisChart ??= Table.AnalysisView.AnalysisObjects.AddChart();
    if (!WorkArea.AnalysisMode) {
      // Instead of adding a chart to the Analysis Panel, just show the chart in the main table view
      SetView(analysisChart);
    }
    UndoRedoManager.Push(new AnalysisObjectUndoCommand(analysisChart));
    if (WorkArea.SideBar.IsOpen)
      WorkArea.SideBar.CurrentSideView.Refresh();
  }

  /// <summary>
  /// Follows the same steps as AddChart, for a cross table.
  /// </summary>
  public void AddCrossTable(AnalysisCrossTable? analysisCrossTable = null) {
    analysisCrossTable ??= Table.AnalysisView.AnalysisObjects.AddCrossTable();
    if (!WorkArea.AnalysisMode) {
      // Instead of adding a cross to the Analysis Panel, just show the cross in the main table view
      SetView(analysisCrossTable);
    }
    UndoRedoManager.Push(new AnalysisObjectUndoCommand(analysisCrossTable));
    if (WorkArea.SideBar.IsOpen)
      WorkArea.SideBar.CurrentSideView.Refresh();
  }

  /// <summary>
  /// The index is read before removal so the undo action can reinsert the object at its old
  /// position. The view then returns to the data grid.
  /// </summary>
  public void RemoveAnalysisObject(AnalysisObject aObj) {
    int index = Table.AnalysisView.AnalysisObjects.IndexOf(aObj);
    Table.AnalysisView.AnalysisObjects.Remove(aObj);
    UndoRedoManager.Push(new AddAnalysisObjectAction(aObj, Table.AnalysisView, index));

    SetView();
    if (WorkArea.SideBar.IsOpen)
      WorkArea.SideBar.CurrentSideView.Refresh();
  }

  public bool AllowBringIntoView { get; set; }

  /// <summary>
  /// Hides the inherited BringIntoView. AllowBringIntoView is true only during the base call and is
  /// reset to false right after it.
  /// </summary>
  public void BringIntoView() {
    Workspace.UpdateLayout();  // This is necessary to allow BringIntoView to actually bring the table into view.
    AllowBringIntoView = true;
    base.BringIntoView();
    AllowBringIntoView = false;
  }

  /// <summary>
  /// Checks whether the table data is currently in a condition to be copied to the clipboard
  /// </summary>
  public bool CanCopy { get { return TableView.CanCopy; } }

  public bool CanCopyAnalysisObject {
    get {
      return Table.ActiveAnalysisObject is not null;
    }
  }

  /// <summary>
  /// Checks for a custom clipboard format whose name comes from a resource string.
  /// </summary>
  public bool CanPasteAnalysisObject => Clipboard.ContainsData(ResourceStrings.ResolveString(548665259));

  public void Copy() {
    TableView.Copy();
  }

  /// <summary>
  /// Serializes the active object under an element named after its runtime type name.
  /// PasteAnalysisObject uses that root name to recreate the type, so the two must stay in step.
  /// Failures go to Global.HandleException.
  /// </summary>
  public void CopyAnalysisObject() {
    if (!CanCopyAnalysisObject) return;
    try {
      var xdoc = new XDocument();
      xdoc.Add(Table.ActiveAnalysisObject!.Save(Table.ActiveAnalysisObject!.GetType().Name));
      var xml = xdoc.ToString();
      ClipboardHelper.Copy(ResourceStrings.ResolveString(548665259), xml, Window.GetWindow(this));
    } catch (Exception ex) {
      Global.HandleException(ex, "Copying an analysis object to the clipboard", "Morph can't copy this analysis object.");
    };
  }

  /// <summary>
  /// Parses the clipboard XML, recreates the object by its root element name, reads its data and
  /// references, and gives it a name unique within this table. It then adds the object and shows it
  /// through AddCrossTable or AddChart. Returns false when no data is present or parsing fails.
  /// </summary>
  public bool PasteAnalysisObject() {
    if (!CanPasteAnalysisObject) return false;
    try {
      XDocument xDoc = XDocument.Parse(Clipboard.GetData(ResourceStrings.ResolveString(548665259))!.ToString()!);
      AnalysisObject? analysisObj = AnalysisObject.Create(xDoc.Root!.Name.LocalName);
      analysisObj.Read(xDoc.Root);
      analysisObj.ReadReferences();
      if (analysisObj is not null) {
        // The name is compared against the existing object names so a pasted copy does not repeat
        // an existing name.
        analysisObj.Name = ContractsUtil.GetUniqueName(analysisObj.Name, Table.AnalysisView.AnalysisObjects.Names, false);
        Table.AnalysisView.AnalysisObjects.Add(analysisObj);
        // A non-null argument makes AddCrossTable and AddChart skip creating a new object, so the
        // pasted one is only shown and registered for undo.
        if (analysisObj is AnalysisCrossTable analysisCrossTable)
          AddCrossTable(analysisCrossTable);
        else if (analysisObj is AnalysisChart analysisChart)
          AddChart(analysisChart);
        return true;
      }
    } catch (Exception ex) {
      Global.HandleException(ex, "Parsing an analysis object from the clipboard", "Morph can't paste this analysis object.");
    }
    return false;
  }

  // ***** EVENTS *****

  /// <summary>
  /// Raised when the user clicks somewhere in the content box's title bar
  /// </summary>
  public event MouseButtonEventHandler? TitleMouseDown;
  /// <summary>
  /// Raised when the mouse moves in the content box's title bar
  /// </summary>
  public event MouseEventHandler? TitleMouseMove;
  /// <summary>
  /// Raised when the mouse button is released in the content box's title bar
  /// </summary>
  public event MouseButtonEventHandler? TitleMouseUp;
  public event EventHandler? StartRenaming;
  public event NoteChangedEventHandler? Renaming;
  public event EventHandler? Renamed;
  public event EventHandler? RenamingCanceled;
  /// <summary>
  /// Handlers set Cancel to veto a selection. It is raised from both the title bar preview click
  /// and the views' row filter.
  /// </summary>
  public event CancelObjectEventHandler? SelectionChanging;
  /// <summary>
  /// Raised when the value of IsSelected changes.
  /// </summary>
  public event EventHandler? SelectionChanged;
  /// <summary>
  /// Raised when the dimensions or visibility of part of the control changes.
  /// </summary>
  public event EventHandler? LayoutChanged;
  /// <summary>
  /// Raised for both the horizontal and the vertical scroll bar of the grid.
  /// </summary>
  public event MouseButtonEventHandler? ScrollBarPreviewMouseDown;

  // ***** EVENT HANDLERS *****

  protected virtual void OnTitleMouseDown(MouseButtonEventArgs e) {
    TitleMouseDown?.Invoke(this, e);
  }

  protected virtual void OnTitleMouseMove(MouseEventArgs e) {
    TitleMouseMove?.Invoke(this, e);
  }

  protected virtual void OnTitleMouseUp(MouseButtonEventArgs e) {
    TitleMouseUp?.Invoke(this, e);
  }

  protected virtual void OnStartRenaming() {
    StartRenaming?.Invoke(this, EventArgs.Empty);
  }

  protected virtual void OnRenaming(ValueChangingEventArgs e) {
    Renaming?.Invoke(this, e);
  }

  protected virtual void OnRenamed() {
    Renamed?.Invoke(this, EventArgs.Empty);
  }

  protected virtual void OnRenamingCanceled() {
    RenamingCanceled?.Invoke(this, EventArgs.Empty);
  }

  protected virtual void OnSelectionChanging(CancelObjectEventArgs e) {
    SelectionChanging?.Invoke(this, e);
  }
  /// <summary>
  /// The views call this as their deselect action.
  /// </summary>
  protected virtual void OnSelectionChanged() {
    SelectionChanged?.Invoke(this, EventArgs.Empty);
  }

  protected virtual void OnLayoutChanged() {
    LayoutChanged?.Invoke(this, EventArgs.Empty);
  }

  protected virtual void OnScrollBarPreviewMouseDown(MouseButtonEventArgs e) {
    ScrollBarPreviewMouseDown?.Invoke(this, e);
  }

  /// <summary>
  /// Uses the title bar text.
  /// </summary>
  public override string ToString() => Title;

}
