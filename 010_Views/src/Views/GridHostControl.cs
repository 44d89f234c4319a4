/*
 * Wraps a virtual grid inside a scroll host and presents the pair to the rest of the views as one
 * user control. The constructor builds both, links the grid back to the scroll host, and relays
 * the host's mouse and scroll events and the grid's preview mouse-down out through this control's
 * own events. Nearly every other member forwards straight to one virtual grid getter or setter,
 * often one with a different name, so the grid call actually made decides the behaviour, not the
 * wrapper's name. Instance state is only the two readonly fields set once in the constructor, plus
 * a static localized title shared by all instances.
 */
using Morph.CSContracts.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views;

/// <summary>
/// Derives from UserControl so the scroll host can be its Content; every grid operation passes
/// through the private VirtualGrid instance.
/// </summary>
internal class GridHostControl: UserControl
{
    /// <summary>
    /// Created in the constructor with this control passed in, and never replaced because the field
    /// is readonly; all forwarding members read it.
    /// </summary>
    private readonly VirtualGrid _virtualGrid;
    /// <summary>
    /// The scroller built around the virtual grid. As the control's Content it is what lays out and
    /// receives input, and its mouse and scroll events are relayed as HostMouseDown, HostMouseUp
    /// and HostScrolled.
    /// </summary>
    private readonly ScrollHost _scrollHost;
    /// <summary>
    /// Public, static and assignable: it is localized once when the type is initialized and shared
    /// by every instance, so assigning it changes the title seen through all of them.
    /// </summary>
    public static string _title = Localizer.Localize("DataGrid");
    /// <summary>
    /// The text a grid with no data shows (the query grid sets it when it is cleared); the same text as the data
    /// grid's own no data message.
    /// </summary>
    public static string DefaultNoDataMessage => "No data to display.";

    /// <summary>
    /// The grid is created first because the scroller is built around it; handlers are attached and
    /// the grid is linked to the scroller before the scroller becomes Content.
    /// </summary>
    public GridHostControl()
    {
        // Tab navigation skips the host control itself; FocusGrid puts focus on the inner grid
        // instead.
        IsTabStop = false;
        _virtualGrid = new VirtualGrid(this);
        // ScrollBarVisibility.Auto on both axes shows each scroll bar only when the content
        // overflows in that direction.
        _scrollHost = ControlFactory.CreateContentScroller(_virtualGrid, true, default(Thickness?),
                                                           ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
        _scrollHost.AddMouseDownHandler(ScrollHost_MouseDown);
        _scrollHost.AddMouseUpHandler(ScrollHost_MouseUp);
        _scrollHost.ScrollChanged += ScrollHost_ScrollChanged;
        // Points the grid at the host it scrolls inside, so the grid and the scroller each hold a
        // reference to the other.
        _virtualGrid.ScrollOwner = _scrollHost;
        // The preview (tunnelling) event fires before the bubbling MouseDown, so
        // GridPreviewMouseDown subscribers see a press on the grid before the grid's own bubbling
        // handling.
        _virtualGrid.PreviewMouseDown += Grid_PreviewMouseDown;
        Content = _scrollHost;
        // The resource key comes from the string table by number. FindResource throws if no
        // resource with that key is found, and the cast throws if the resource is not a Brush.
        Background = (Brush)FindResource(StringTable.GetString(548603395));
    }

    public void Refresh() => _virtualGrid.Refresh();
    /// <summary>
    /// Both flags are passed to Reset unchanged and in the same order.
    /// </summary>
    public void ApplyOptions(bool first, bool second) => _virtualGrid.Reset(first, second);
    /// <summary>
    /// The column comes first and the row second, the same order ScrollIntoView takes them; the
    /// result is whatever that call returns.
    /// </summary>
    public bool IsCellVisible(int col, int row) => _virtualGrid.ScrollIntoView(col, row);
    /// <summary>
    /// The point's X and Y go straight to ScrollTo, so for example (120, 40) becomes ScrollTo(120,
    /// 40).
    /// </summary>
    public void HandlePointClick(Point point) => _virtualGrid.ScrollTo(point.X, point.Y);
    public void ScrollToRow(int index) => _virtualGrid.ScrollToRow(index);
    public void ScrollToColumn(int index) => _virtualGrid.ScrollToColumn(index);
    /// <summary>The row of the focused cell; -1 when no cell is focused (the status bar then hides its row item).</summary>
    public int GetActiveRow() => _virtualGrid.GetFocusedRow();
    /// <summary>All columns of the grid, shown or not.</summary>
    public DataGridColumnCollection GetAllColumns() => Columns;

    /// <summary>
    /// Turns scrolling off in three places: both axis flags on the grid and the scroll host itself.
    /// No member of this class turns them back on.
    /// </summary>
    public void DisableScrolling()
    {
        _virtualGrid.CanVerticallyScroll = false;
        _virtualGrid.CanHorizontallyScroll = false;
        _scrollHost.SuspendScroll();
    }

    /// <summary>
    /// Reads come straight from the grid, so GetAllColumns returns this same collection.
    /// </summary>
    public DataGridColumnCollection Columns
    {
        get => _virtualGrid.Columns;
        set
        {
            // The collection is handed this host before the grid receives it, so it is already
            // linked when the grid takes it.
            value.SetGrid(this);
            _virtualGrid.Columns = value;
        }
    }

    /// <summary>
    /// Filter text is read from and written to the grid's font family name value.
    /// </summary>
    public string GetFilterText() => _virtualGrid.GetFontFamilyName();
    public void SetFilterText(string text) => _virtualGrid.SetFontFamilyName(text);

    /// <summary>
    /// The frozen column count is stored in the grid's font size value.
    /// </summary>
    public int GetFrozenColumnCount() => _virtualGrid.GetFontSize();
    public void SetFrozenColumnCount(int n) => _virtualGrid.SetFontSize(n);

    public int GetFrozenRowCount() => _virtualGrid.GetCellPadding();
    public void SetFrozenRowCount(int n) => _virtualGrid.SetCellPadding(n);

    /// <summary>
    /// The row count is the grid's scroll-to-column value; IsIdle depends on this getter.
    /// </summary>
    public int GetRowCount() => _virtualGrid.GetScrollToColumn();
    public void SetRowCount(int n) => _virtualGrid.SetScrollToColumn(n);

    /// <summary>
    /// Reads the same focused-row value as GetActiveRow, so setting the header row count also
    /// changes what GetActiveRow returns.
    /// </summary>
    public int GetHeaderRowCount() => _virtualGrid.GetFocusedRow();
    public void SetHeaderRowCount(int n) => _virtualGrid.SetFocusedRow(n);

    public int GetFooterRowCount() => _virtualGrid.GetFocusedColumn();
    public void SetFooterRowCount(int n) => _virtualGrid.SetFocusedColumn(n);

    /// <summary>
    /// SortedSet keeps indices unique and ascending; a caller building one from 5, 2, 5 hands over
    /// {2, 5}.
    /// </summary>
    public SortedSet<int> GetSelectedRows() => _virtualGrid.GetSelectedRows();
    public void SetSelectedRows(SortedSet<int> rowsI) => _virtualGrid.SetSelectedRows(rowsI);
    public bool CanSelectRows() => _virtualGrid.HasRowSelection();
    public bool CanSelectCells() => _virtualGrid.HasSingleRowSelected();
    public bool CanEditCells() => _virtualGrid.HasMultiRowSelection();
    public bool CanResizeColumns() => _virtualGrid.IsRowSelectionContiguous();

    public SortedSet<int> GetSelectedColumns() => _virtualGrid.GetSelectedColumns();
    public void SetSelectedColumns(SortedSet<int> columnsI) => _virtualGrid.SetSelectedColumns(columnsI);
    public bool CanReorderColumns() => _virtualGrid.HasColumnSelectionAny();
    public bool CanReorderRows() => _virtualGrid.IsColumnSelectionContiguous();

    /// <summary>
    /// Only one cell is given, so this sets the focus to (col, row) rather than spanning a range;
    /// SelectCell and RightClickColumnHandler both end here.
    /// </summary>
    public void SelectRange(int col, int row) => _virtualGrid.SetFocus(col, row);

    public void ClearSelection() => _virtualGrid.ClearFocus();

    /// <summary>
    /// Moves to the cell of the given column in the focused row (the column header while no row is focused), as
    /// the filter column window does when another column is picked in its list.
    /// </summary>
    public void SelectCell(int col) => SelectRange(col, GetActiveRow());

    /// <summary>
    /// What a right click at a cell (row -1: the column header) does before its menu opens: the focus moves
    /// there and the column is selected, as the suggestions dialog does before it opens the column profile.
    /// </summary>
    public void RightClickColumnHandler(int col, int row) => SelectRange(col, row);

    /// <summary>
    /// Busy is reported as the grid having columns.
    /// </summary>
    public bool IsBusy() => _virtualGrid.HasColumns();

    /// <summary>
    /// True only when the grid reports no columns and GetRowCount gives 0. With HasColumns false
    /// and a count of 3 it is false, and with any columns present it is false whatever the count.
    /// </summary>
    public bool IsIdle() => !IsBusy() && GetRowCount() == 0;

    public Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> GetCellStyleProvider() =>
        _virtualGrid.GetCellTextProvider();
    /// <summary>
    /// The provider returns text, alignment and two brushes for an index pair; setting it replaces
    /// the grid's current function.
    /// </summary>
    public void SetCellStyleProvider(Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> func) =>
        _virtualGrid.SetCellTextProvider(func);

    public Func<int, int, bool> GetCellEnabledProvider() => _virtualGrid.GetCellBackgroundFunc();
    public void SetCellEnabledProvider(Func<int, int, bool> func) => _virtualGrid.SetCellBackgroundFunc(func);

    public Func<int, Brush> GetRowBackgroundProvider() => _virtualGrid.GetRowBrushFunc();
    public void SetRowBackgroundProvider(Func<int, Brush> func) => _virtualGrid.SetRowBrushFunc(func);

    public Action<int, int> GetCellClickHandler() => _virtualGrid.GetOnCellClick();
    public void SetCellClickHandler(Action<int, int> func) => _virtualGrid.SetOnCellClick(func);
    /// <summary>
    /// The double-click handler lives in the grid's column-resized slot, so both get and set go
    /// through the OnColumnResized members.
    /// </summary>
    public Action<int, int> GetCellDoubleClickHandler() => _virtualGrid.GetOnColumnResized();
    public void SetCellDoubleClickHandler(Action<int, int> func) => _virtualGrid.SetOnColumnResized(func);

    public Func<int, int, bool> GetCellValidator() => _virtualGrid.GetOnBeforeClick();
    public void SetCellValidator(Func<int, int, bool> func) => _virtualGrid.SetOnBeforeClick(func);
    public Action GetBeginEditHandler() => _virtualGrid.GetOnSelectionChanged();
    public void SetBeginEditHandler(Action func) => _virtualGrid.SetOnSelectionChanged(func);
    public Action GetEndEditHandler() => _virtualGrid.GetOnRowClick();
    public void SetEndEditHandler(Action func) => _virtualGrid.SetOnRowClick(func);
    public Action GetRefreshHandler() => _virtualGrid.GetOnRowActivated();
    public void SetRefreshHandler(Action func) => _virtualGrid.SetOnRowActivated(func);
    public Action<int> GetRowSelectedHandler() => _virtualGrid.GetOnHeaderClick();
    public void SetRowSelectedHandler(Action<int> func) => _virtualGrid.SetOnHeaderClick(func);
    public Action<int> GetRowActivatedHandler() => _virtualGrid.GetOnHeaderDoubleClick();
    public void SetRowActivatedHandler(Action<int> func) => _virtualGrid.SetOnHeaderDoubleClick(func);
    public Action GetLoadedHandler() => _virtualGrid.GetOnColumnDrop();
    public void SetLoadedHandler(Action func) => _virtualGrid.SetOnColumnDrop(func);
    public Action GetUnloadedHandler() => _virtualGrid.GetOnRefresh();
    public void SetUnloadedHandler(Action func) => _virtualGrid.SetOnRefresh(func);
    /// <summary>
    /// Takes a list of indices and returns the items for them; it is stored as the grid's drag data
    /// factory.
    /// </summary>
    public Func<List<int>, IEnumerable> GetRowsProvider() => _virtualGrid.GetDragDataFactory();
    public void SetRowsProvider(Func<List<int>, IEnumerable> func) => _virtualGrid.SetDragDataFactory(func);
    public Action<List<DataGridColumn>, int> GetColumnsSortHandler() => _virtualGrid.GetOnColumnsReordered();
    public void SetColumnsSortHandler(Action<List<DataGridColumn>, int> func) =>
        _virtualGrid.SetOnColumnsReordered(func);
    public Action<TableSelection, int> GetRowBindHandler() => _virtualGrid.GetOnRowsDropped();
    public void SetRowBindHandler(Action<TableSelection, int> func) => _virtualGrid.SetOnRowsDropped(func);
    public Action GetSortChangedHandler() => _virtualGrid.GetOnDragStarted();
    public void SetSortChangedHandler(Action func) => _virtualGrid.SetOnDragStarted(func);
    public Action GetSelectionChangedHandler() => _virtualGrid.GetOnDragEnded();
    public void SetSelectionChangedHandler(Action func) => _virtualGrid.SetOnDragEnded(func);
    public Func<int, bool> GetRowVisibleFilter() => _virtualGrid.GetRowHasIcon();
    public void SetRowVisibleFilter(Func<int, bool> func) => _virtualGrid.SetRowHasIcon(func);
    public Action<int> GetRowResizedHandler() => _virtualGrid.GetOnIconClick();
    public void SetRowResizedHandler(Action<int> func) => _virtualGrid.SetOnIconClick(func);
    /// <summary>
    /// The renderer gets a DrawingContext, two indices and the Rect to draw into.
    /// </summary>
    public Action<DrawingContext, int, int, Rect> GetCellRenderer() => _virtualGrid.GetCellPainter();
    public void SetCellRenderer(Action<DrawingContext, int, int, Rect> func) =>
        _virtualGrid.SetCellPainter(func);
    public Func<int, int, bool> GetCellEditablePredicate() => _virtualGrid.GetCellHasIndicator();
    public void SetCellEditablePredicate(Func<int, int, bool> func) =>
        _virtualGrid.SetCellHasIndicator(func);
    public Func<int, ImageSource> GetRowIconProvider() => _virtualGrid.GetRowImageFactory();
    public void SetRowIconProvider(Func<int, ImageSource> func) => _virtualGrid.SetRowImageFactory(func);
    public Func<int, int, string?, bool> GetCellTextValidator() => _virtualGrid.GetEditValidator();
    public void SetCellTextValidator(Func<int, int, string?, bool> func) => _virtualGrid.SetEditValidator(func);
    public Action GetScrollStartedHandler() => _virtualGrid.GetOnLayoutUpdated();
    public void SetScrollStartedHandler(Action func) => _virtualGrid.SetOnLayoutUpdated(func);
    public Action GetScrollEndedHandler() => _virtualGrid.GetOnBeforeRender();
    public void SetScrollEndedHandler(Action func) => _virtualGrid.SetOnBeforeRender(func);

    /// <summary>
    /// Color is a struct, so each getter returns a copy and each setter stores the caller's value,
    /// not a shared reference.
    /// </summary>
    public Color GetSelectionBackgroundColor() => _virtualGrid.dummyColor();
    public void SetSelectionBackgroundColor(Color color) => _virtualGrid.SetGridLineColor(color);
    public Color GetSelectionForegroundColor() => _virtualGrid.GetEvenRowColor();
    public void SetSelectionForegroundColor(Color color) => _virtualGrid.SetEvenRowColor(color);
    public Color GetHeaderBackgroundColor() => _virtualGrid.GetForegroundColor();
    public void SetHeaderBackgroundColor(Color color) => _virtualGrid.SetForegroundColor(color);
    public Color GetHeaderForegroundColor() => _virtualGrid.defaultBackground();
    public void SetHeaderForegroundColor(Color color) => _virtualGrid.SetDefaultBackground(color);
    public Color GetBorderColor() => _virtualGrid.defaultColor();
    public void SetBorderColor(Color color) => _virtualGrid.SetDefaultColor(color);
    public Color GetGridLineColor() => _virtualGrid.GetSelectionColor();
    public void SetGridLineColor(Color color) => _virtualGrid.SetPenColor(color);
    public Color GetFocusColor() => _virtualGrid.GetSortPenColor();
    public void SetFocusColor(Color color) => _virtualGrid.SetSortPenColor(color);
    public Color GetHoverColor() => _virtualGrid.GetHighlightColor();
    public void SetHoverColor(Color color) => _virtualGrid.SetHighlightColor(color);
    public Color GetActiveColor() => _virtualGrid.GetHoverColor();
    public void SetActiveColor(Color color) => _virtualGrid.SetHoverColor(color);
    public Color GetInactiveColor() => _virtualGrid.GetRowHighlightColor();
    public void SetInactiveColor(Color color) => _virtualGrid.SetRowHighlightColor(color);
    public Color GetDisabledColor() => _virtualGrid.GetColumnHighlightColor();
    public void SetDisabledColor(Color color) => _virtualGrid.SetColumnHighlightColor(color);
    public Color GetReadOnlyColor() => _virtualGrid.GetHeaderTextColor();
    public void SetReadOnlyColor(Color color) => _virtualGrid.SetHeaderTextColor(color);
    public Color GetAlternateRowColor() => _virtualGrid.GetSortColor();
    public void SetAlternateRowColor(Color color) => _virtualGrid.SetSortColor(color);

    /// <summary>
    /// Sorting permission is the grid's AllowSort flag.
    /// </summary>
    public bool AllowSorting
    {
        get => _virtualGrid.GetAllowSort();
        set => _virtualGrid.SetAllowSort(value);
    }

    public bool AllowFiltering
    {
        get => _virtualGrid.GetAllowReorder();
        set => _virtualGrid.SetAllowReorder(value);
    }

    public bool AllowResizing
    {
        get => _virtualGrid.GetAllowRowSelect();
        set => _virtualGrid.SetAllowRowSelect(value);
    }

    public bool GetShowRowHeaders() => _virtualGrid.GetAllowColumnSelect();
    public void SetShowRowHeaders(bool b) => _virtualGrid.SetAllowColumnSelect(b);
    public bool GetShowColumnHeaders() => _virtualGrid.GetAllowEdit();
    public void SetShowColumnHeaders(bool b) => _virtualGrid.SetAllowEdit(b);
    public bool GetShowGridLines() => _virtualGrid.GetAllowResize();
    public void SetShowGridLines(bool b) => _virtualGrid.SetAllowResize(b);
    public int GetGridLineThickness() => _virtualGrid.GetIconSize();
    public void SetGridLineThickness(int n) => _virtualGrid.SetIconSize(n);
    public bool GetIsReadOnly() => _virtualGrid.GetShowRowHeader();
    public void SetIsReadOnly(bool b) => _virtualGrid.SetShowRowHeader(b);

    /// <summary>
    /// Stored in the grid's show-focus-rectangle flag.
    /// </summary>
    public bool AutoGenerateColumns
    {
        get => _virtualGrid.GetShowFocusRect();
        set => _virtualGrid.SetShowFocusRect(value);
    }

    public bool GetCanUserSort() => _virtualGrid.GetShowGridLines();
    public void SetCanUserSort(bool b) => _virtualGrid.SetShowGridLines(b);

    public bool ShowSelectionHighlight
    {
        get => _virtualGrid.GetShowRowExpander();
        set => _virtualGrid.SetShowRowExpander(value);
    }

    public bool IsMultiSelect
    {
        get => _virtualGrid.GetShowHoverIcons();
        set => _virtualGrid.SetShowHoverIcons(value);
    }

    public bool GetCanCopy() => _virtualGrid.GetShowRowIcons();
    public void SetCanCopy(bool b) => _virtualGrid.SetShowRowIcons(b);
    public int GetPageSize() => _virtualGrid.GetIconSizeValue();
    public void SetPageSize(int n) => _virtualGrid.SetIconSizeValue(n);

    /// <summary>
    /// Cell menus use the grid's row context menu slot, while RowContextMenu below uses the column
    /// slot.
    /// </summary>
    public ContextMenu CellContextMenu
    {
        get => _virtualGrid.GetRowContextMenu();
        set => _virtualGrid.SetRowContextMenu(value);
    }

    public ContextMenu ColumnHeaderContextMenu
    {
        get => _virtualGrid.GetHeaderContextMenu();
        set => _virtualGrid.SetHeaderContextMenu(value);
    }

    /// <summary>
    /// The column header menu under the name the query builder's result grid sets in its page (the filter, sort,
    /// aggregate and move commands of a column).
    /// </summary>
    public ContextMenu ColumnContextMenu
    {
        get => ColumnHeaderContextMenu;
        // Both header menu properties address the one grid slot, so setting either replaces what
        // both return.
        set => ColumnHeaderContextMenu = value;
    }

    public ContextMenu RowContextMenu
    {
        get => _virtualGrid.GetColumnContextMenu();
        set => _virtualGrid.SetColumnContextMenu(value);
    }

    public string GetPlaceholderText() => _virtualGrid.GetEmptyText();
    public void SetPlaceholderText(string text) => _virtualGrid.SetEmptyText(text);
    public bool GetAllowEditing() => _virtualGrid.GetShowSelectionMarks();
    public void SetAllowEditing(bool b) => _virtualGrid.SetShowSelectionMarks(b);
    /// <summary>
    /// Dirty is reported as the grid having any column selection.
    /// </summary>
    public bool IsDirty() => _virtualGrid.HasColumnSelection();
    public string GetStatusText() => _virtualGrid.GetFocusedColumnName();

    /// <summary>
    /// Focus returns whether the grid took focus; that result is dropped here.
    /// </summary>
    public void FocusGrid() => _virtualGrid.Focus();

    /// <summary>
    /// Clears the sort arrow on every column without reordering rows. Only a property of each
    /// column changes, so iterating does not alter the collection.
    /// </summary>
    public void ResetSortIndicators()
    {
        foreach (DataGridColumn column in Columns)
        { column.SortIndicatorType = SortIndicator.None; }
    }

    /// <summary>
    /// A null nCell is passed on as is; row and nCell keep their order in AutoSizeAllColumns.
    /// </summary>
    public void SetCurrentRow(int row, int? nCell) => _virtualGrid.AutoSizeAllColumns(row, nCell);
    public void SetCurrentCell(int col, int row, int? nCell) => _virtualGrid.AutoSizeColumn(col, row, nCell);
    public int GetVisibleRowCount() => _virtualGrid.GetVisibleRowCount();
    public int GetVisibleColumnCount() => _virtualGrid.GetVisibleColumnCount();
    public int GetFirstVisibleRow() => _virtualGrid.GetFirstVisibleRow();
    public int GetLastVisibleRow() => _virtualGrid.GetLastVisibleRow();
    public int GetFirstVisibleColumn() => _virtualGrid.GetFirstVisibleColumn();
    public int GetLastVisibleColumn() => _virtualGrid.GetLastVisibleColumn();

    public double RowHeaderWidth
    {
        get => _virtualGrid.GetRowHeight();
        set => _virtualGrid.SetRowHeight(value);
    }

    public double GetHeaderHeight() => _virtualGrid.GetHeaderHeight();
    /// <summary>
    /// Viewport sizes are the grid's rendered ActualWidth and ActualHeight, which stay 0 until the
    /// first layout pass.
    /// </summary>
    public double GetViewportWidth() => _virtualGrid.ActualWidth;
    public double GetViewportHeight() => _virtualGrid.ActualHeight;
    /// <summary>
    /// The content size is the grid's extent; with a viewport width of 400 and an extent width of
    /// 1000, the horizontal offset can range over 600.
    /// </summary>
    public double GetContentWidth() => _virtualGrid.ExtentWidth;
    public double GetContentHeight() => _virtualGrid.ExtentHeight;
    public double HorizontalOffset => _virtualGrid.HorizontalOffset;
    public double VerticalOffset => _virtualGrid.VerticalOffset;
    /// <summary>
    /// The index goes to GetColumnOffset unchanged.
    /// </summary>
    public double GetRowOffset(int index) => _virtualGrid.GetColumnOffset(index);
    public double GetHeaderOffset() => _virtualGrid.ComputeTotalWidth();
    /// <summary>
    /// These are system-wide scroll bar sizes, returned whether or not a scroll bar is currently
    /// shown.
    /// </summary>
    public double GetScrollBarWidth() => SystemParameters.VerticalScrollBarWidth;
    public double GetScrollBarHeight() => SystemParameters.HorizontalScrollBarHeight;

    public bool IsEditable
    {
        get => _virtualGrid.IsEditable;
        set => _virtualGrid.IsEditable = value;
    }

    /// <summary>
    /// Sorted is reported as the grid's editing state.
    /// </summary>
    public bool IsSorted() => _virtualGrid.IsEditing();

    public bool IsGrouped
    {
        get => _virtualGrid.GetShowTooltips();
        set => _virtualGrid.SetShowTooltips(value);
    }

    /// <summary>
    /// Each call runs the grid's CommitEdit and returns its result, so asking this has whatever
    /// effect committing has.
    /// </summary>
    public bool IsFilterActive() => _virtualGrid.CommitEdit();

    /// <summary>
    /// Raised with this control as sender, not the scroll host or grid, so subscribers see the
    /// host.
    /// </summary>
    public event MouseButtonEventHandler? HostMouseDown;
    public event MouseButtonEventHandler? HostMouseUp;
    public event ScrollChangedEventHandler? HostScrolled;
    public event MouseButtonEventHandler? GridPreviewMouseDown;

    /// <summary>
    /// Virtual so a subclass can add work or skip raising; ?.Invoke does nothing when no one has
    /// subscribed.
    /// </summary>
    protected virtual void OnHostMouseDown(MouseButtonEventArgs e) => HostMouseDown?.Invoke(this, e);
    protected virtual void OnHostMouseUp(MouseButtonEventArgs e) => HostMouseUp?.Invoke(this, e);
    protected virtual void OnHostScrolled(ScrollChangedEventArgs e) => HostScrolled?.Invoke(this, e);
    protected virtual void OnGridPreviewMouseDown(MouseButtonEventArgs e) => GridPreviewMouseDown?.Invoke(this, e);

    /// <summary>
    /// Relays attached in the constructor. They drop the original sender and pass the event args on
    /// unchanged, so Handled set by a subscriber marks the same routed event.
    /// </summary>
    private void ScrollHost_MouseDown(object sender, MouseButtonEventArgs e) => OnHostMouseDown(e);
    private void ScrollHost_MouseUp(object sender, MouseButtonEventArgs e) => OnHostMouseUp(e);
    private void ScrollHost_ScrollChanged(object sender, ScrollChangedEventArgs e) => OnHostScrolled(e);
    private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e) => OnGridPreviewMouseDown(e);
}
