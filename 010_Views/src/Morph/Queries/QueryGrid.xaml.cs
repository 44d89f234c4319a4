/*
 * Shows a query result Dataset in a WPF grid whose columns come from the included items of a
 * QueryBuilderItemCollection, and lets the user sort, aggregate, reorder, remove and filter those
 * columns through context menus and drag and drop. The constructor hands the grid callbacks for
 * cell text and style, drag payloads, drops, resizing and double clicks. Loaded registers named
 * commands with a ShortcutManager, and four handlers then answer enablement, visibility, checked
 * state and execution per command name. Column edits change the shared item collection (_items)
 * and are announced through the collection's own notification or this control's PropertyChanged
 * event. Requests that need the host (conditions, filters, keep or remove a value) and every
 * caught exception are raised as events instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Controls.DataGrid;
using Views;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Morph.Queries;

/// <summary>
/// Interaction logic for QueryGrid.xaml
/// </summary>
internal partial class QueryGrid : UserControl {
  #region UI Event Handlers
  /// <summary>
  /// Commands are built on every load, not in the constructor, and InitializeCommands starts with
  /// Reset, so a reloaded control does not keep earlier registrations.
  /// </summary>
  private void control_Loaded(object sender, RoutedEventArgs e) {
    InitializeCommands();
  }

  /// <summary>
  /// Runs on every unload; the next Loaded event registers all commands again.
  /// </summary>
  private void control_Unloaded(object sender, RoutedEventArgs e) {
    CommandManager.Clear3();
  }
  #endregion // UI Event Handlers

  #region Construction and Properties
  public QueryGrid() {
    InitializeComponent();

    // Initialize the DataGrid
    dataGrid.SetCellStyleProvider(GetCellTextAlignmentColor);
    // Each delegate here is called back by the grid: the rows provider builds a drag payload from
    // column indexes, the columns-sort handler applies a drop, the sort-changed and
    // selection-changed handlers raise the drag start and completed events, the cell-click handler
    // stores a column width, and the row-activated handler asks for a filter.
    dataGrid.SetRowsProvider(GetColumnsDragObjects);
    dataGrid.SetColumnsSortHandler(HandleColumnsDrop);
    dataGrid.SetSortChangedHandler(HandleColumnsDragStarting);
    dataGrid.SetSelectionChangedHandler(HandleColumnsDragCompleted);
    dataGrid.SetCellClickHandler(HandleColumnResizing);
    dataGrid.SetRowActivatedHandler(HandleColumnDoubleClick);
  }

  /// <summary>
  /// Set by ShowData and cleared by Clear; SetItems also nulls it when the new item list differs
  /// from the last snapshot, so old results are not shown under changed columns.
  /// </summary>
  public Dataset Dataset { get; private set; }
  /// <summary>
  /// When null, CanAggregate is false for every aggregation and the column menu leaves
  /// _aggregationTypes null, so only AggregateNone stays visible.
  /// </summary>
  public SqlDialectBase SqlDialect { get; set; }
  /// <summary>
  /// When false, Aggregate refuses any aggregation other than None if at least one selected item is
  /// not of type Condition.
  /// </summary>
  public bool IsColumnAggregationSupported { get; set; }
  /// <summary>
  /// A null callback turns off conditions: CanAddCondition is false, the keep and remove cell
  /// entries are hidden, and double clicks do nothing.
  /// </summary>
  public Func<QueryBuilderItem, bool> CanAddConditionsCallback { get; set; }
  /// <summary>
  /// A null callback makes CanAddFilter false, whatever the column type.
  /// </summary>
  public Func<DbColumnType, bool> IsColumnTypeSupportedInFilterCallback { get; set; }
  #endregion // Construction and Properties

  #region Command Manager
  /// <summary>
  /// These names are the keys shared by registration and all four handler switches; they are
  /// constants so the switches can use them as case labels, and a new command needs an entry in
  /// each switch that should treat it.
  /// </summary>
  public const string CopyCommandName = "Copy";
  public const string CopyCellCommandName = "CopyCell";
  public const string CopyRowCommandName = "CopyRow";
  public const string KeepCellCommandName = "KeepCell";
  public const string RemoveCellCommandName = "RemoveCell";
  public const string AddFilterCommandName = "AddFilter";
  public const string AddConditionCommandName = "AddCondition";
  public const string SortAscCommandName = "SortAsc";
  public const string SortDescCommandName = "SortDesc";
  public const string SortNoneCommandName = "SortNone";
  public const string AggregateNoneCommandName = "AggregateNone";
  public const string AggregateSumCommandName = "AggregateSum";
  public const string AggregateCountCommandName = "AggregateCount";
  public const string AggregateCountDistinctCommandName = "AggregateCountDistinct";
  public const string AggregateMinCommandName = "AggregateMin";
  public const string AggregateMaxCommandName = "AggregateMax";
  public const string AggregateAvgCommandName = "AggregateAvg";
  public const string MoveCommandName = "Move";
  public const string MoveLeftCommandName = "MoveLeft";
  public const string MoveRightCommandName = "MoveRight";
  public const string MakeLeftmostCommandName = "MakeLeftmost";
  public const string MakeRightmostCommandName = "MakeRightmost";
  public const string RemoveColumnCommandName = "RemoveColumn";

  public ShortcutManager CommandManager
    = new ShortcutManager();

  private void InitializeCommands() {
    // (Re)Register the command handlers and links
    CommandManager.Reset();
    // Copy is bound to Ctrl+C only, while every other command is linked to its menu item.
    CommandManager.Register(CopyCommandName,
      new KeyGesture(Key.C, ModifierKeys.Control));
    CommandManager.Register(CopyCellCommandName, mnuCellCopy);
    CommandManager.Register(CopyRowCommandName, mnuCellCopyRow);
    // The separator is registered with the keep menu item, so both elements belong to the same
    // command.
    CommandManager.Register(KeepCellCommandName, new UIElement[] { mnuCellKeep, sepKeepRemove });
    CommandManager.Register(RemoveCellCommandName, mnuCellRemove);
    CommandManager.Register(AddFilterCommandName, mnuColumnFilter);
    CommandManager.Register(AddConditionCommandName, mnuColumnAddCondition);
    CommandManager.Register(SortAscCommandName, mnuColumnSortAsc);
    CommandManager.Register(SortDescCommandName, mnuColumnSortDesc);
    CommandManager.Register(SortNoneCommandName, mnuColumnSortNone);
    CommandManager.Register(AggregateNoneCommandName, mnuColumnAggregateNone);
    CommandManager.Register(AggregateSumCommandName, mnuColumnAggregateSum);
    CommandManager.Register(AggregateCountCommandName, mnuColumnAggregateCount);
    CommandManager.Register(AggregateCountDistinctCommandName, mnuColumnAggregateCountDistinct);
    CommandManager.Register(AggregateMinCommandName, mnuColumnAggregateMin);
    CommandManager.Register(AggregateMaxCommandName, mnuColumnAggregateMax);
    CommandManager.Register(AggregateAvgCommandName, mnuColumnAggregateAvg);
    CommandManager.Register(MoveCommandName, mnuColumnMove);
    CommandManager.Register(MoveLeftCommandName, mnuColumnMoveLeft);
    CommandManager.Register(MoveRightCommandName, mnuColumnMoveRight);
    CommandManager.Register(MakeLeftmostCommandName, mnuColumnMakeLeftmost);
    CommandManager.Register(MakeRightmostCommandName, mnuColumnMakeRightmost);
    CommandManager.Register(RemoveColumnCommandName, mnuColumnRemove);
    CommandManager.SetHostElement(this);
    // Activate the command handlers
    CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
    // The handlers are added only after every command is registered, and the UpdateCommands call
    // at the end queries them all once, so menu state matches the grid as soon as the control
    // loads.
    CommandManager.AddDependencyRequestedHandler(commandManager_CommandIsVisible);
    CommandManager.AddLayoutRequestedHandler(commandManager_CommandIsToggled);
    CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);
    UpdateCommands();
  }

  /// <summary>
  /// RequestAll asks the handlers again; it runs on load and whenever a cell or column menu opens,
  /// because the answers depend on the active column and on _aggregationTypes at that moment.
  /// </summary>
  public virtual void UpdateCommands() {
    CommandManager.RequestAll();
  }

  /// <summary>
  /// Only commands that depend on the active column or the item collection are gated; every other
  /// name, Copy included, is enabled.
  /// </summary>
  private void commandManager_CommandCanExecute(object sender, StatusEventArgs e) {
    switch (e.GetMessage()) {
      case AddFilterCommandName: e.SetIsHandled(CanAddFilter); break;
      case AddConditionCommandName: e.SetIsHandled(CanAddCondition); break;
      case MoveCommandName: e.SetIsHandled(CanMove); break;
      case MoveLeftCommandName: e.SetIsHandled(CanMoveLeft); break;
      case MoveRightCommandName: e.SetIsHandled(CanMoveRight); break;
      case MakeLeftmostCommandName: e.SetIsHandled(CanMakeLeftmost); break;
      case MakeRightmostCommandName: e.SetIsHandled(CanMakeRightmost); break;
      default: e.SetIsHandled(true); break;
    }
  }

  /// <summary>
  /// Keep and remove cell follow CanAddCondition, and each aggregation entry is shown only if the
  /// dialect lists it for the active column's type; AggregateNone and all others fall to the
  /// default and stay visible.
  /// </summary>
  private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e) {
    switch (e.GetMessage()) {
      case KeepCellCommandName:
      case RemoveCellCommandName: e.SetProceed(CanAddCondition); break;
      case AggregateSumCommandName: e.SetProceed(CanAggregate(SqlAggregationType.Sum)); break;
      case AggregateCountCommandName: e.SetProceed(CanAggregate(SqlAggregationType.Count)); break;
      case AggregateCountDistinctCommandName: e.SetProceed(CanAggregate(SqlAggregationType.CountDistinct)); break;
      case AggregateMinCommandName: e.SetProceed(CanAggregate(SqlAggregationType.Min)); break;
      case AggregateMaxCommandName: e.SetProceed(CanAggregate(SqlAggregationType.Max)); break;
      case AggregateAvgCommandName: e.SetProceed(CanAggregate(SqlAggregationType.Avg)); break;
      default: e.SetProceed(true); break;
    }
  }

  /// <summary>
  /// Checked state mirrors the active column; with no active column the ?. gives null, which equals
  /// no enum value, so nothing is checked. A column with Sum checks only the AggregateSum entry.
  /// </summary>
  private void commandManager_CommandIsToggled(object sender, MessageEventArgs e) {
    switch (e.GetMessage()) {
      case SortAscCommandName: e.SetHandled(ActiveColumnItem?.SortOrder == SqlSortOrder.Ascending); break;
      case SortDescCommandName: e.SetHandled(ActiveColumnItem?.SortOrder == SqlSortOrder.Descending); break;
      case SortNoneCommandName: e.SetHandled(ActiveColumnItem?.SortOrder == SqlSortOrder.None); break;
      case AggregateNoneCommandName: e.SetHandled(ActiveColumnItem?.Aggregation == SqlAggregationType.None); break;
      case AggregateSumCommandName: e.SetHandled(ActiveColumnItem?.Aggregation == SqlAggregationType.Sum); break;
      case AggregateCountCommandName: e.SetHandled(ActiveColumnItem?.Aggregation == SqlAggregationType.Count); break;
      case AggregateCountDistinctCommandName: e.SetHandled(ActiveColumnItem?.Aggregation == SqlAggregationType.CountDistinct); break;
      case AggregateMinCommandName: e.SetHandled(ActiveColumnItem?.Aggregation == SqlAggregationType.Min); break;
      case AggregateMaxCommandName: e.SetHandled(ActiveColumnItem?.Aggregation == SqlAggregationType.Max); break;
      case AggregateAvgCommandName: e.SetHandled(ActiveColumnItem?.Aggregation == SqlAggregationType.Avg); break;
      default: e.SetHandled(false); break;
    }
  }

  /// <summary>
  /// MoveCommandName has no case, so triggering it does nothing here; it is still gated by CanMove
  /// in the enablement handler.
  /// </summary>
  private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e) {
    switch (e.GetName()) {
      case CopyCommandName:
        // Copying a single item is tried first and the selection second; when neither is possible,
        // nothing is copied.
        if (ClipboardActions.CanCopyItem(dataGrid)) {
          ClipboardActions.CopyItem(dataGrid);
        } else if (ClipboardActions.CanCopySelection(dataGrid)) {
          ClipboardActions.CopySelection(dataGrid, true);
        }
        break;
      case CopyCellCommandName: CopyCell(); break;
      case CopyRowCommandName: CopyRow(); break;
      case KeepCellCommandName: KeepCell(); break;
      case RemoveCellCommandName: RemoveCell(); break;
      case AddFilterCommandName: AddFilter(); break;
      case AddConditionCommandName: AddCondition(); break;
      case SortAscCommandName: Sort(SqlSortOrder.Ascending); break;
      case SortDescCommandName: Sort(SqlSortOrder.Descending); break;
      case SortNoneCommandName: Sort(SqlSortOrder.None); break;
      case AggregateNoneCommandName: Aggregate(SqlAggregationType.None); break;
      case AggregateSumCommandName: Aggregate(SqlAggregationType.Sum); break;
      case AggregateCountCommandName: Aggregate(SqlAggregationType.Count); break;
      case AggregateCountDistinctCommandName: Aggregate(SqlAggregationType.CountDistinct); break;
      case AggregateMinCommandName: Aggregate(SqlAggregationType.Min); break;
      case AggregateMaxCommandName: Aggregate(SqlAggregationType.Max); break;
      case AggregateAvgCommandName: Aggregate(SqlAggregationType.Avg); break;
      case MoveLeftCommandName: MoveColumnLeft(); break;
      case MoveRightCommandName: MoveColumnRight(); break;
      case MakeLeftmostCommandName: MakeColumnLeftmost(); break;
      case MakeRightmostCommandName: MakeColumnRightmost(); break;
      case RemoveColumnCommandName: RemoveColumn(); break;
    }
  }
  #endregion // Command Manager

  #region Event Handlers
  /// <summary>
  /// The grid takes the dark theme while it has focus and goes back to the light theme when focus
  /// leaves.
  /// </summary>
  private void dataGrid_GotFocus(object sender, RoutedEventArgs e) {
    DatasetGridControl.ApplyDarkTheme(dataGrid);
  }

  private void dataGrid_LostFocus(object sender, RoutedEventArgs e) {
    DatasetGridControl.ApplyLightTheme(dataGrid);
  }
  #endregion // Event Handlers

  #region Event Definitions
  public event EventHandler PropertyChanged;
  public event EventHandler ColumnDragStarting;
  public event EventHandler ColumnDragCompleted;
  /// <summary>
  /// Condition and filter requests carry the column's QueryBuilderItem; keep and remove requests
  /// carry that item plus the cell's raw, unformatted content, which is null for an empty cell.
  /// </summary>
  public event ObjectEventHandler AddConditionRequest;
  public event ObjectEventHandler FilterColumnRequest;
  public event ObjectEventHandler<Tuple<QueryBuilderItem, string>> KeepValueRequest;
  public event ObjectEventHandler<Tuple<QueryBuilderItem, string>> RemoveValueRequest;
  public event ErrorEventHandler OperationException;
  #endregion // Event Definitions

  #region Event Invokers
  protected virtual void OnPropertyChanged(EventArgs e) {
    PropertyChanged?.Invoke(this, e);
  }

  protected virtual void OnColumnDragStarting(EventArgs e) {
    ColumnDragStarting?.Invoke(this, e);
  }

  protected virtual void OnColumnDragCompleted(EventArgs e) {
    ColumnDragCompleted?.Invoke(this, e);
  }

  protected virtual void OnAddConditionRequest(ObjectEventArgs e) {
    AddConditionRequest?.Invoke(this, e);
  }

  /// <summary>
  /// Each convenience overload only wraps its arguments in the event args type and calls the
  /// overload above, so subclasses can override either form.
  /// </summary>
  protected virtual void OnAddConditionRequest(QueryBuilderItem item) {
    OnAddConditionRequest(new ObjectEventArgs(item));
  }

  protected virtual void OnFilterColumnRequest(ObjectEventArgs e) {
    FilterColumnRequest?.Invoke(this, e);
  }

  protected virtual void OnFilterColumnRequest(QueryBuilderItem item) {
    OnFilterColumnRequest(new ObjectEventArgs(item));
  }

  protected virtual void OnKeepValueRequest(ObjectEventArgs<Tuple<QueryBuilderItem, string>> e) {
    KeepValueRequest?.Invoke(this, e);
  }

  protected virtual void OnKeepValueRequest(QueryBuilderItem item, string value) {
    OnKeepValueRequest(new ObjectEventArgs<Tuple<QueryBuilderItem, string>>(new Tuple<QueryBuilderItem, string>(item, value)));
  }

  protected virtual void OnRemoveValueRequest(ObjectEventArgs<Tuple<QueryBuilderItem, string>> e) {
    RemoveValueRequest?.Invoke(this, e);
  }

  protected virtual void OnRemoveValueRequest(QueryBuilderItem item, string value) {
    OnRemoveValueRequest(new ObjectEventArgs<Tuple<QueryBuilderItem, string>>(new Tuple<QueryBuilderItem, string>(item, value)));
  }

  protected virtual void OnOperationException(ExceptionEventArgs2 e) {
    OperationException?.Invoke(this, e);
  }

  /// <summary>
  /// Every caller in this control passes only the exception, so operation stays null in the raised
  /// event.
  /// </summary>
  protected virtual void OnOperationException(Exception ex, string operation = null) {
    OnOperationException(new ExceptionEventArgs2(ex, operation));
  }
  #endregion // Event Invokers

  #region Drag and Drop Helpers
  /// <summary>
  /// Only the first column index is used, and the payload is a single pair of
  /// UIConstants.ItemFormat and that column's QueryBuilderItem. The result is null when there are
  /// no items or the tag is not an item, and an empty list after a reported exception.
  /// </summary>
  private System.Collections.IEnumerable GetColumnsDragObjects(System.Collections.Generic.List<int> columnIndexes) {
    System.Collections.IEnumerable dragObjects = null;
    try {
      if (_items != null) {
        // We can only drag/drop a single column
        var item = dataGrid.Columns[columnIndexes[0]].Tag as QueryBuilderItem;
        if (item != null) {
          dragObjects = new[] { new Tuple<string, object>(UIConstants.ItemFormat, item) };
        }
      }
    } catch (Exception ex) {
      OnOperationException(ex);
      dragObjects = new System.Collections.ArrayList();
    }
    return dragObjects;
  }

  /// <summary>
  /// Applies a dropped column to the item order: index below 0 moves it to the top, index at or
  /// past Columns.Count - 1 moves it to the bottom, and any other index moves it relative to that
  /// column's item. With 4 columns, index 3 moves to the bottom and index 1 moves relative to
  /// column 1's item.
  /// </summary>
  private void HandleColumnsDrop(System.Collections.Generic.List<DataGridColumn> columns, int index) {
    try {
      if (_items != null) {
        // We can only drag/drop a single column
        var item = columns[0].Tag as QueryBuilderItem;
        if (item != null) {
          if (index < 0) {
            // Move the column to the left-most position in the query output
            _items.MoveToTop(item);
          } else if (index >= (dataGrid.Columns.Count - 1)) {
            // Move the column to the right-most position in the query output
            _items.MoveToBottom(item);
          } else {
            var targetItem = dataGrid.Columns[index].Tag as QueryBuilderItem;
            if (targetItem != null) {
              _items.MoveItem(item, targetItem);
            }
          }
          // Raised after any of the three branches, including when the target column had no item
          // and nothing moved.
          OnPropertyChanged(EventArgs.Empty);
        }
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }

  private void HandleColumnsDragStarting() {
    OnColumnDragStarting(EventArgs.Empty);
  }

  private void HandleColumnsDragCompleted() {
    OnColumnDragCompleted(EventArgs.Empty);
  }

  /// <summary>
  /// The width is stored on the item, so the next ShowData gives the column this width instead of
  /// fitting it.
  /// </summary>
  private void HandleColumnResizing(int col, int width) {
    try {
      var item = dataGrid.Columns[col].Tag as QueryBuilderItem;
      if (item != null) {
        item.ColumnWidth = width;
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }

  /// <summary>
  /// Acts on ActiveColumnItem rather than col, and raises FilterColumnRequest only when the
  /// callback exists and approves that item.
  /// </summary>
  private void HandleColumnDoubleClick(int col) {
    try {
      if (ActiveColumnItem != null
          && CanAddConditionsCallback != null && CanAddConditionsCallback(ActiveColumnItem)) {
        OnFilterColumnRequest(ActiveColumnItem);
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }
  #endregion // Drag and Drop Helpers

  #region Content Formatting
  /// <summary>
  /// NullCellBrush is fetched from ThemeBrushes on every access, while ErrorTextBrush is looked up
  /// once when the type initializes, so the resource must exist in the application's resources by
  /// then.
  /// </summary>
  public static System.Windows.Media.Brush NullCellBrush => ThemeBrushes.GetBrush();
  public static System.Windows.Media.Brush ErrorTextBrush { get; }
    = (System.Windows.Media.Brush)Application.Current.FindResource("SqlQueryResultsError");

  /// <summary>
  /// col indexes both the Dataset and dataGrid.Columns, so the grid columns must follow the
  /// dataset's column order, which ShowData builds from IncludedItems. Both indexes are checked
  /// inclusively: with Width 3 and Length 10, col 3 or row 10 gets empty, left-aligned text. Count
  /// and CountDistinct columns keep NoFormat because their values are counts, not values of the
  /// column's own type.
  /// </summary>
  private Tuple<string, TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush> GetCellTextAlignmentColor(int col, int row) {
    try {
      if (Dataset != null && Dataset.Width > 0 && Dataset.Length > 0
          && NumberUtil.IsBetween(col, 0, Dataset.Width - 1, true, true)
          && NumberUtil.IsBetween(row, 0, Dataset.Length - 1, true, true)) {
        // Get the column format
        var format = ColumnFormat.NoFormat;
        if (_items != null) {
          var item = dataGrid.Columns[col].Tag as QueryBuilderItem;
          if (item != null && !HelperUtil.IsOneOf(item.Aggregation, SqlAggregationType.Count, SqlAggregationType.CountDistinct)) {
            format = item.GetColumnFormat();
          }
        }

        return Wpf.Common.Utils.CellFormatting.GetCellTextAndAlignmentColorWithFormat(Dataset, format, col, row, NullCellBrush, ErrorTextBrush);
      }
      // The same empty, left-aligned, brushless result is used for out-of-range cells, a missing
      // dataset and caught exceptions.
      return new Tuple<string, TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>(string.Empty, TextAlignment.Left, null, null);
    } catch (Exception ex) {
      OnOperationException(ex);
      return new Tuple<string, TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>(string.Empty, TextAlignment.Left, null, null);
    }
  }

  /// <summary>
  /// Returns true whenever a cell exists, even Cell.Nothing, which leaves text null. It returns
  /// false when there is no cell or an exception is reported, and then no keep or remove request is
  /// raised.
  /// </summary>
  private bool GetCellTextWithoutFormat(int col, int row, out string text) {
    text = null;
    try {
      var cell = ContractsUtil.GetCell(Dataset, col, row);
      if (cell != null) {
        if (cell != Cell.Nothing) {
          text = cell.Content;
        }
        return true;
      }
      return false;
    } catch (Exception ex) {
      OnOperationException(ex);
      return false;
    }
  }

  public void FitColumns() {
    dataGrid.SetCurrentRow(1000, null);
  }
  #endregion // Content Formatting

  #region Data Handling
  /// <summary>
  /// Drops both the dataset and the items, so ShowData builds no columns until SetItems runs again;
  /// _savedItems is kept, so the next SetItems still compares against the last snapshot.
  /// </summary>
  public void Clear() {
    Dataset = null;
    _items = null;
    dataGrid.ApplyOptions(true, true);
    dataGrid.SetPlaceholderText(GridHostControl.DefaultNoDataMessage);
  }

  public string NoDataMessage {
    get { return dataGrid.GetPlaceholderText(); }
    set { dataGrid.SetPlaceholderText(value); } 
  }

  /// <summary>
  /// _items is the live collection shared with the host and edited in place by column commands;
  /// _savedItems is a clone made on each SetItems, used to tell whether the columns changed.
  /// </summary>
  private QueryBuilderItemCollection _items;
  private QueryBuilderItemCollection _savedItems;

  /// <summary>
  /// The lists are compared element by element with QueryItemEqualityComparer, so order counts:
  /// swapping two columns makes SequenceEqual false and discards the dataset. On the first call
  /// _savedItems is null and any dataset is kept.
  /// </summary>
  public void SetItems(QueryBuilderItemCollection items) {
    _items = items;
    if (_savedItems != null
        && !(new System.Collections.Generic.List<QueryBuilderItem>(_savedItems)).SequenceEqual(_items, new QueryItemEqualityComparer())) {
      Dataset = null;
    }
    // The snapshot is taken after the comparison, so the next call compares against these items;
    // items must not be null, since both SequenceEqual and Clone need it.
    _savedItems = _items.Clone();
    ShowData(Dataset);
  }

  /// <summary>
  /// Rebuilds the columns from the non-null included items, in order, only when both a dataset and
  /// items exist. Sort order maps to the column indicator, and aggregated columns are highlighted.
  /// Items with a saved width above 0 get that width; the others are recorded by their grid index.
  /// For items A (120), B (0), C (0), the list becomes [1, 2].
  /// </summary>
  public void ShowData(Dataset dataset) {
    Dataset = dataset;
    dataGrid.ApplyOptions(true, true);
    if (Dataset != null && _items != null) {
      var colsWithoutWidth = new System.Collections.Generic.List<int>();
      foreach (var item in _items.IncludedItems) {
        if (item != null) {
          var col = new DataGridColumn(item.Name) { Tag = item };
          if (item.SortOrder == SqlSortOrder.Ascending) {
            col.SortIndicatorType = SortIndicator.Ascending;
          } else if (item.SortOrder == SqlSortOrder.Descending) {
            col.SortIndicatorType = SortIndicator.Descending;
          } else {
            col.SortIndicatorType = SortIndicator.None;
          }
          if (item.HasAggregation) {
            col.HighlightColor = (System.Windows.Media.Color)FindResource("InvertCountColorToNormalColor");
            col.HighlightType = HighlightKind.HighlightColumn;
          }
          if (item.ColumnWidth > 0) {
            col.Width = item.ColumnWidth;
          } else {
            // Columns.Count is read before the Add, so it is the index the new column will get.
            colsWithoutWidth.Add(dataGrid.Columns.Count);
          }
          dataGrid.Columns.Add(col);
        }
      }
      // Layout is updated before the width pass below, so the new columns exist when
      // SetCurrentCell is called for each recorded index.
      dataGrid.SetRowCount(Dataset.Length);
      dataGrid.UpdateLayout();

      for (var i = 0; i < colsWithoutWidth.Count; i++) {
        dataGrid.SetCurrentCell(colsWithoutWidth[i], 300, null);
      }

      dataGrid.Refresh();
    }
  }
  #endregion // Data Handling

  #region Column Menu
  /// <summary>
  /// The value of GetFooterRowCount is used as a column index, and a negative value gives null.
  /// Every Can* property and every single-column command reads it afresh.
  /// </summary>
  private QueryBuilderItem ActiveColumnItem {
    get {
      if (dataGrid.GetFooterRowCount() >= 0) {
        return dataGrid.Columns[dataGrid.GetFooterRowCount()].Tag as QueryBuilderItem;
      }
      return null;
    }
  }

  /// <summary>
  /// The values from GetSelectedRows are used as column indexes into dataGrid.Columns; the result
  /// is null when CanSelectRows is false, which Sort, Aggregate and RemoveColumn treat as nothing
  /// to do.
  /// </summary>
  private System.Collections.Generic.List<QueryBuilderItem> SelectedColumnItems {
    get {
      if (dataGrid.CanSelectRows()) {
        var lst = new System.Collections.Generic.List<QueryBuilderItem>();
        foreach (var col in dataGrid.GetSelectedRows()) {
          lst.Add(dataGrid.Columns[col].Tag as QueryBuilderItem);
        }
        return lst;
      }
      return null;
    }
  }

  /// <summary>
  /// Menu headers show the formatted text of the clicked cell, while KeepCell and RemoveCell later
  /// send its raw content. Empty text, including out-of-range cells, falls back to the generic
  /// headers.
  /// </summary>
  private void dataGrid_CellContextMenuOpened(object sender, RoutedEventArgs e) {
    UpdateCommands();
    if (CanAddCondition) {
      // Set the headers of the Keep and Remove menus to reflect the active cell's value
      var cellVal = GetCellTextAlignmentColor(dataGrid.GetFooterRowCount(), dataGrid.GetHeaderRowCount());
      if (!String.IsNullOrEmpty(cellVal.Item1)) {
        var content = cellVal.Item1;
        ControlFactory.SetMenuItemHeader(mnuCellKeep, UIConstants.KeepCellMenu, content, string.Empty, false);
        ControlFactory.SetMenuItemHeader(mnuCellRemove, UIConstants.RemoveCellMenu, content, string.Empty, false);
      } else {
        mnuCellKeep.Header = UIConstants.KeepValueMenu;
        mnuCellRemove.Header = UIConstants.RemoveValueMenu;
      }
    }
  }

  private void CopyCell() {
    ClipboardActions.CopyItem(dataGrid);
  }

  private void CopyRow() {
    ClipboardActions.CopyFocused(dataGrid);
  }

  /// <summary>
  /// Sends the raw cell content, not the displayed formatted text, so the host receives the stored
  /// value; an empty cell sends null.
  /// </summary>
  private void KeepCell() {
    try {
      if (GetCellTextWithoutFormat(dataGrid.GetFooterRowCount(), dataGrid.GetHeaderRowCount(), out string text)) {
        OnKeepValueRequest(ActiveColumnItem, text);
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }

  private void RemoveCell() {
    try {
      if (GetCellTextWithoutFormat(dataGrid.GetFooterRowCount(), dataGrid.GetHeaderRowCount(), out string text)) {
        OnRemoveValueRequest(ActiveColumnItem, text);
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }

  /// <summary>
  /// The supported aggregations are fetched for the active column's type each time its menu opens,
  /// before UpdateCommands, so CanAggregate sees the current list. An active column is expected
  /// here whenever a dialect is set.
  /// </summary>
  private void dataGrid_ColumnContextMenuOpened(object sender, RoutedEventArgs e) {
    if (SqlDialect != null) {
      _aggregationTypes = SqlDialect.GetSupportedAggregations(ActiveColumnItem.ColumnType);
    } else {
      _aggregationTypes = null;
    }
    UpdateCommands();
  }

  /// <summary>
  /// True only when a column is active and the callback exists and returns true for it.
  /// </summary>
  private bool CanAddCondition => ((ActiveColumnItem != null) && (CanAddConditionsCallback?.Invoke(ActiveColumnItem) == true));

  private void AddCondition() {
    try {
      if (ActiveColumnItem != null) {
        OnAddConditionRequest(ActiveColumnItem);
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }

  /// <summary>
  /// CanAddCondition is checked first, so ActiveColumnItem is known to be non-null before its
  /// ColumnType is read.
  /// </summary>
  private bool CanAddFilter => (CanAddCondition && IsColumnTypeSupportedInFilterCallback?.Invoke(ActiveColumnItem.ColumnType) == true);

  private void AddFilter() {
    try {
      if (ActiveColumnItem != null) {
        OnFilterColumnRequest(ActiveColumnItem);
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }

  /// <summary>
  /// Applies the order to every selected column with notifications suppressed, then raises a single
  /// SortOrder change; selecting three columns gives one notification instead of three.
  /// </summary>
  private void Sort(SqlSortOrder sortOrder) {
    try {
      var lst = SelectedColumnItems;
      if (!CollectionUtil.IsListNullOrEmpty(lst)) {
        _items.SuppressPropertyChanged = true;
        lst.ForEach(b => b.SortOrder = sortOrder);
        _items.SuppressPropertyChanged = false;
        _items.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(QueryBuilderItem.SortOrder)));
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }

  /// <summary>
  /// Refreshed only when a column menu opens, so between openings it holds the list for the last
  /// column whose menu was shown.
  /// </summary>
  private SqlAggregationType[] _aggregationTypes;

  /// <summary>
  /// Needs a dialect and a list from the last column menu, and returns true only when the list
  /// contains the aggregation.
  /// </summary>
  private bool CanAggregate(SqlAggregationType aggregation) {
    return (SqlDialect != null
      && _aggregationTypes != null
      && Array.Exists(_aggregationTypes, x=>x == aggregation));
  }

  /// <summary>
  /// None is always allowed. With IsColumnAggregationSupported false, choosing Sum for a selection
  /// where any item is not a Condition shows an error and changes nothing, even if the other items
  /// are Conditions.
  /// </summary>
  private void Aggregate(SqlAggregationType aggregation) {
    try {
      var lst = SelectedColumnItems;
      if (!CollectionUtil.IsListNullOrEmpty(lst)) {
        if (!IsColumnAggregationSupported
            && lst.Any(b => b.Type != SqlSelectItemType.Condition)
            && aggregation != SqlAggregationType.None) {
          MessageDialogs.ShowError(UIConstants.WarningUnsupportedAggregationInSelection, this);
        } else {
          _items.SuppressPropertyChanged = true;
          lst.ForEach(b => b.Aggregation = aggregation);
          _items.SuppressPropertyChanged = false;
          // A single Aggregation notification is raised after the loop, as in Sort.
          _items.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(QueryBuilderItem.Aggregation)));
        }
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }

  /// <summary>
  /// Moving needs an item collection and is refused while CanEditCells returns true.
  /// </summary>
  private bool CanMove => (_items != null && !dataGrid.CanEditCells());

  /// <summary>
  /// Left and right map to up and down in the collection because item order is column order; the
  /// leftmost and rightmost checks use CanItemMoveUp and CanItemMoveDown.
  /// </summary>
  private bool CanMoveLeft => (CanMove && _items.CanMoveUp(ActiveColumnItem));

  private bool CanMoveRight => (CanMove && _items.CanMoveDown(ActiveColumnItem));

  private bool CanMakeLeftmost => (CanMove && _items.CanItemMoveUp(ActiveColumnItem));

  private bool CanMakeRightmost => (CanMove && _items.CanItemMoveDown(ActiveColumnItem));

  /// <summary>
  /// The move commands act only on the active column, not on the selection, and raise this
  /// control's PropertyChanged rather than the collection's notification.
  /// </summary>
  private void MoveColumnLeft() {
    try {
      var item = ActiveColumnItem;
      if (item != null) {
        _items.MoveUp(item);
        OnPropertyChanged(EventArgs.Empty);
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }

  }

  private void MoveColumnRight() {
    try {
      var item = ActiveColumnItem;
      if (item != null) {
        _items.MoveDown(item);
        OnPropertyChanged(EventArgs.Empty);
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }

  private void MakeColumnLeftmost() {
    try {
      var item = ActiveColumnItem;
      if (item != null) {
        _items.MoveToTop(item);
        OnPropertyChanged(EventArgs.Empty);
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }
  private void MakeColumnRightmost() {
    try {
      var item = ActiveColumnItem;
      if (item != null) {
        _items.MoveToBottom(item);
        OnPropertyChanged(EventArgs.Empty);
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }
  /// <summary>
  /// Selected columns are excluded, not deleted: IsIncluded becomes false, so the next ShowData
  /// skips them while they stay in the collection. One IncludedItems notification follows the loop.
  /// </summary>
  private void RemoveColumn() {
    try {
      var lst = SelectedColumnItems;
      if (!CollectionUtil.IsListNullOrEmpty(lst)) {
        _items.SuppressPropertyChanged = true;
        lst.ForEach(b => b.IsIncluded = false);
        _items.SuppressPropertyChanged = false;
        _items.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(_items.IncludedItems)));
      }
    } catch (Exception ex) {
      OnOperationException(ex);
    }
  }
  #endregion // Column Menu

  #region Progress
  /// <summary>
  /// Delay in milliseconds before the progress indicator appears.
  /// </summary>
  private const int ProgressIndicatorDelay = 250;
  private System.Threading.CancellationTokenSource _cts;

  /// <summary>
  /// Cancels any pending show, then shows the indicator only if 250 ms pass with no HideProgress or
  /// new ShowProgress call, so short operations never show it. A cancelled Task.Delay throws
  /// TaskCanceledException, which the catch handles as an OperationCanceledException.
  /// </summary>
  public async void ShowProgress() {
    try {
      _cts?.Cancel();
      _cts = new System.Threading.CancellationTokenSource();
      var ct = _cts.Token;
      await System.Threading.Tasks.Task.Delay(ProgressIndicatorDelay, ct);
      // Cancellation can still arrive after the delay finishes and before this continuation runs,
      // so the token is checked again.
      if (!ct.IsCancellationRequested) {
        Wpf.Common.Utils.WpfUtil.SetVisibility(true, bdrProgress);
        // Z-index 1 places the border above elements in the same panel that keep the default 0.
        System.Windows.Controls.Panel.SetZIndex(bdrProgress, 1);
        imgRunProgress.StartAnimation();
      }
    } catch (OperationCanceledException) { }
  }

  /// <summary>
  /// Cancels a pending show before hiding, so a delayed ShowProgress cannot bring the indicator
  /// back; _cts?.Cancel also handles ShowProgress never having run.
  /// </summary>
  public void HideProgress() {
    _cts?.Cancel();
    Wpf.Common.Utils.WpfUtil.SetVisibility(false, bdrProgress);
    imgRunProgress.StopAnimation();
  }
  #endregion Progress
}
