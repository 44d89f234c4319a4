/*
 * Draws a scrollable data grid directly in OnRender instead of using child elements, and acts as
 * the IScrollInfo of a hosting ScrollViewer, which scrolls it by changing `offset`.
 * MeasureOverride stores the available size as the viewport, clamps the offset to the extent and
 * recomputes the visible row and column range that OnRender walks. The mouse and keyboard handlers
 * share one selection state: the current row and column (-1 for none), the sorted sets of selected
 * rows and columns, and the Shift anchors. After each change they redraw and report back through
 * the owner's callbacks. Mouse moves drive column resizing (with mouse capture) and start column
 * or row drag-and-drop once the pointer passes a drag threshold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using App.Controls;
using Morph.Controls.DataGrid;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

internal sealed partial class DataGridCanvas : Canvas, IScrollInfo
{
#region Private Member Variables *******************************************************************************************
/// <summary>
/// Grid control that owns this canvas; it is handed to the column collection and to the
/// ItemIndexSet built for row drags.
/// </summary>
private readonly ScrollingGridControl owner;
/// <summary>
/// Stopped on mouse up, on drop and on drag leave, so auto-scrolling never outlives the gesture
/// that started it.
/// </summary>
private readonly DispatcherTimer autoScrollTimer;
#endregion *******************************************************************************************

#region Public Constructor *******************************************************************************************
public DataGridCanvas(ScrollingGridControl e)
{
#region Initialization
owner = e;
columns = new DataGridColumnCollection(owner);
InitializeColors();
InitializeResources();
// Must be focusable so OnKeyDown receives keys; the default focus visual is removed because
// OnRender draws its own focus rectangle around the current cell.
Focusable = true;
FocusVisualStyle = null;
// Grid lines are drawn at half-pixel positions with a one-pixel pen; pixel snapping and
// display-mode text keep those lines and the small text sharp.
SnapsToDevicePixels = true;
UseLayoutRounding = true;
TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);
Loaded += OnLoaded;
autoScrollTimer = ControlFactory.CreateTimer(100, false, OnAutoScrollTimerTick);
InitializeToolTip();
#endregion
}
#endregion *******************************************************************************************

#region Protected Method Overrides *******************************************************************************************
/// <summary>
/// Drawing order matters: background, cells, outer border, column headers, header underline, then
/// row headers. Headers come after the cells, so a row partly scrolled above the header band is
/// painted over instead of showing through.
/// </summary>
protected override void OnRender(DrawingContext e)
{
if (WpfUtil.IsDesignMode())
{
return;
}

// An unconstrained measure can give an infinite viewport; nothing is drawn until a finite size is
// known.
if (double.IsInfinity(ViewportWidth) || double.IsInfinity(ViewportHeight))
{
return;
}

// This is a hack to ensure proper mouse interaction with scrollbars
GetRenderHook()?.Invoke();
// Draw Default Background
e.DrawRectangle(backgroundBrush, null, new Rect(0, 0, ViewportWidth, ViewportHeight));

// With no columns, only the empty-grid message is drawn, inset 10 px on each side.
if (columns.IsListNullOrEmpty())
{
// Draw empty message
var emptyText = WpfUtil.FormatText(GetEmptyText(), GetTypeface(), GetFontSize(), false, false, ViewportWidth - 20, ViewportHeight, TextAlignment.Center, foregroundBrush, true);
e.DrawText(emptyText, new Point(10, 5));
return;
}

// Screen x of the first visible column. It can be negative when that column is partly scrolled
// off: a column offset of 300 with HorizontalOffset 320 gives -20.
double startX = GetColumnOffset(firstVisibleColumn) - HorizontalOffset;
double x = startX;
// Draw Cells
if (lastVisibleRow >= 0)
{
// Draw the background of the visible cell area
double cellsWidth = GetColumnOffset(lastVisibleColumn) + columns[lastVisibleColumn].DisplayWidth - HorizontalOffset;
double cellsHeight = ((lastVisibleRow - firstVisibleRow) + 1) * GetRowHeight() - 1;
if (cellsWidth > 0 && cellsHeight > 0)
{
e.DrawRectangle(cellBackgroundBrush, null, new Rect(0, GetHeaderHeight(), cellsWidth, cellsHeight));
}

// Columns form the outer loop, so x advances once per column while y is recomputed for each row.
for (int column = firstVisibleColumn;column <= lastVisibleColumn;column++)
{
for (int row = firstVisibleRow;row <= lastVisibleRow;row++)
{
Tuple<string, TextAlignment, Brush, Brush> content;
if (GetCellContentProvider() != null)
{
content = GetCellContentProvider().Invoke(column, row);
}
else
{
content = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
}

bool isBold = false;
if (GetCellBoldProvider() != null)
{
isBold = GetCellBoldProvider().Invoke(column, row);
}

// Row top in viewport coordinates: row 10, row height 20, header 24 and VerticalOffset 150 give
// 200 + 24 - 150 = 74.
double y = row * GetRowHeight() + GetHeaderHeight() - VerticalOffset;
Rect cellRect = CreateCellRect(x, y, columns[column].DisplayWidth, GetRowHeight());
bool hasIcon = HasIconColumn(column);
// Text is pushed right by 17 px for an icon and by the indicator size plus 4 for an indicator, and
// the text width shrinks by the same amounts.
int iconOffset = hasIcon ? 17 : 0;
bool hasIndicator = HasIndicatorColumn(column);
int indicatorOffset = hasIndicator ? GetIndicatorSize() + 4 : 0;
bool isCurrentCell = column == GetSelectedColumn() && row == GetSelectedRow();
// A cell counts as selected when its column is selected at header level (no current row), or its
// row is selected while there is no current column or full-row highlighting is on.
bool isSelected = (GetSelectedColumns().Contains(column) && GetSelectedRow() == -1) || (GetSelectedRows().Contains(row) && (GetSelectedColumn() == -1 || IsFullRowHighlight()));
// Cell is neither the current cell nor part of a selection
if (!isCurrentCell && !isSelected)
{
// Item3 of the provider tuple is the cell background and Item4 its text brush; a null foreground
// falls back to the grid default.
if (content.Item3 != null)
{
e.DrawRectangle(content.Item3, null, cellRect);
}

GetCellRenderer()?.Invoke(e, column, row, cellRect);

if (GetCornerIndicatorProvider()?.Invoke(column, row) ?? false)
{
Geometry cornerGeometry = DataGridColumn.CornerIndicatorGeometry.Value.Clone();
cornerGeometry.Transform = new TranslateTransform(x + columns[column].DisplayWidth - cornerGeometry.Bounds.Width, y);
e.DrawGeometry(cornerIndicatorBrush, null, cornerGeometry);
}

Brush textBrush = content.Item4 ?? foregroundBrush;
// Available text width is the column width minus 4 px padding and any icon and indicator space; a
// null result means no text is drawn.
var cellText = FormatCellText(content.Item1, isBold, columns[column].DisplayWidth - 4 - iconOffset - indicatorOffset, GetRowHeight() - 1, content.Item2, textBrush);
if (cellText != null)
{
// Centres the text vertically: row height 20 and text height 14 put the text 3 px below the row
// top.
double textY = (y + (GetRowHeight() - GetTextHeight()) / 2);
e.DrawText(cellText, new Point((x + 1.5) + iconOffset + indicatorOffset, textY));
}
}
else
{
Brush selectionBrush = null;
if (isCurrentCell)
{
// A transparent selection colour means "no highlight", so the cell keeps its own background from
// the provider.
selectionBrush = selectedCellColor != Colors.Transparent ? selectedCellBrush : content.Item3;
}
else if (isSelected)
{
selectionBrush = selectedRowColor != Colors.Transparent ? selectedRowBrush : content.Item3;
}

if (selectionBrush != null)
{
e.DrawRectangle(selectionBrush, null, cellRect);
}

GetCellRenderer()?.Invoke(e, column, row, cellRect);

if (GetCornerIndicatorProvider()?.Invoke(column, row) ?? false)
{
Geometry cornerGeometry = DataGridColumn.CornerIndicatorGeometry.Value.Clone();
cornerGeometry.Transform = new TranslateTransform(x + columns[column].DisplayWidth - cornerGeometry.Bounds.Width, y);
e.DrawGeometry(cornerIndicatorBrush, null, cornerGeometry);
}

Brush selectedTextBrush = content.Item4 ?? selectedForegroundBrush;
var cellText = FormatCellText(content.Item1, isBold, columns[column].DisplayWidth - 4 - iconOffset - indicatorOffset, GetRowHeight() - 1, content.Item2, selectedTextBrush);
if (cellText != null)
{
double textY = (y + (GetRowHeight() - GetTextHeight()) / 2);
e.DrawText(cellText, new Point((x + 1.5) + iconOffset + indicatorOffset, textY));
}

// The focus rectangle is drawn only around the current cell, never around other selected cells.
if (IsFocusRectangleVisible() && isCurrentCell)
{
e.DrawRectangle(null, GetFocusPen(), CreateFocusRect(x, y, columns[column].DisplayWidth, GetRowHeight()));
}
}

if (hasIcon)
{
DrawIcon(e, x, y, row);
}

if (hasIndicator)
{
DrawIndicator(e, x + iconOffset, y, row);
}

y += GetRowHeight();
// The horizontal line under each row is drawn only during the first visible column's pass, across
// the full scrolled width, so each row line is drawn once and not once per column.
if (column == firstVisibleColumn)
{
e.DrawLine(gridLinePen, new Point(0, y - 0.5), new Point(ExtentWidth - HorizontalOffset, y - 0.5));
}
}

x += columns[column].DisplayWidth;
}
}

if (IsBorderVisible())
{
// Left and top border lines; the 0.5 offset centres the one-pixel pen on a pixel.
e.DrawLine(gridLinePen, new Point(0.5, 0), new Point(0.5, ExtentHeight - VerticalOffset - 1));
e.DrawLine(gridLinePen, new Point(0, 0.5), new Point(ExtentWidth - HorizontalOffset, 0.5));
}

x = startX;
// Draw Columns
for (int column = firstVisibleColumn;column <= lastVisibleColumn;column++)
{
// A header is "focused" only when it is the current column at header level (current row -1) and
// column selection is allowed.
var isFocusedHeader = IsColumnSelectionEnabled() && GetSelectedColumn() == column && GetSelectedRow() == -1;
var isSelectedHeader = GetSelectedColumns().Contains(column) && GetSelectedRow() == -1;

Brush headerBrush;
if (isFocusedHeader)
{
headerBrush = focusedHeaderBrush;
}
else if (isSelectedHeader)
{
headerBrush = selectedHeaderBrush;
}
else
{
headerBrush = headerBackgroundBrush;
}

// The header starts one pixel down when the border is shown, so it does not cover the top border
// line.
Rect headerRect = new Rect(x, IsBorderVisible() ? 1 : 0, columns[column].DisplayWidth, GetHeaderHeight() - 1);
e.DrawRectangle(headerBrush, null, headerRect);

Brush headerTextBrush;
// A header foreground provider overrides the selection colours for header text.
if (GetHeaderForegroundProvider() != null)
{
headerTextBrush = GetHeaderForegroundProvider().Invoke(column);
}
else if (isFocusedHeader || isSelectedHeader)
{
headerTextBrush = selectedHeaderForegroundBrush;
}
else
{
headerTextBrush = headerForegroundBrush;
}

double sortIndicatorWidth = 0;
if (columns[column].SortIndicatorType != SortDirection.None)
{
Geometry sortGeometry = columns[column].SortIndicatorType == SortDirection.Ascending ? DataGridColumn.ArrowUpGeometry.Value.Clone() : DataGridColumn.ArrowDownGeometry.Value.Clone();
// When sort buttons are shown, the right edge is taken by the button, so the sort arrow moves to
// the left edge; otherwise it is right-aligned with a 4 px margin. Its width plus 8 is then
// reserved from the text.
double sortX = AreSortButtonsVisible() ? x + 4 : x + columns[column].DisplayWidth - (sortGeometry.Bounds.Width + 4);
double sortY = (GetHeaderHeight() - sortGeometry.Bounds.Height) / 2;
sortGeometry.Transform = new TranslateTransform(sortX, sortY);
Brush sortBrush = columns[column].SortIndicatorBrush ?? sortIndicatorBrush;
e.DrawGeometry(sortBrush, null, sortGeometry);
sortIndicatorWidth = sortGeometry.Bounds.Width + 8;
}

double highlightHeight = 0;
if (columns[column].HighlightType != ColumnHighlightType.None)
{
// Highlighted columns get a line along the header top; its 2 px are kept out of the sort-button
// background below.
e.DrawLine(columns[column].HighlightPen, new Point(x, 1), new Point(x + columns[column].DisplayWidth, 1));
highlightHeight = 2;
}

if (columns[column].HasCornerIndicator)
{
Geometry cornerGeometry = DataGridColumn.CornerIndicatorGeometry.Value.Clone();
cornerGeometry.Transform = new TranslateTransform(x + columns[column].DisplayWidth - cornerGeometry.Bounds.Width, 0);
e.DrawGeometry(cornerIndicatorBrush, null, cornerGeometry);
}

double sortButtonWidth = 0;
// The sort button appears only on the header under the pointer; its background is filled only
// while the pointer is over the button itself.
if (AreSortButtonsVisible() && hoveredHeaderColumn == column)
{
var sortButtonImage = sortImage.Value;
sortButtonWidth = (int)sortButtonImage.Width + 8;
// Draw sort sort background
if (isOverSortButton)
{
double sortButtonTop = IsBorderVisible() ? 1 : 0;
sortButtonTop += highlightHeight;
Rect sortButtonRect = new Rect(x + columns[column].DisplayWidth - sortButtonWidth, sortButtonTop, sortButtonWidth, GetHeaderHeight() - highlightHeight - 1);
e.DrawRectangle(sortButtonBackgroundBrush, null, sortButtonRect);
}

// Draw sort image
double imageY = Math.Ceiling((GetHeaderHeight() - sortButtonImage.Height) / 2);
double imageX = x + columns[column].DisplayWidth - (sortButtonImage.Width + 4);
e.DrawImage(sortButtonImage, new Rect(imageX, imageY, sortButtonImage.Width, sortButtonImage.Height));
}

var headerText = FormatCellText(columns[column].Name, true, columns[column].DisplayWidth - sortButtonWidth - sortIndicatorWidth - 4, GetHeaderHeight() - 1, TextAlignment.Left, headerTextBrush);
if (headerText != null)
{
// With the arrow on the left, the header text starts after the reserved arrow width.
double textX = AreSortButtonsVisible() && columns[column].SortIndicatorType != SortDirection.None ? x + sortIndicatorWidth : x + 1.5;
double textY = (GetHeaderHeight() - GetTextHeight()) / 2;
e.DrawText(headerText, new Point(textX, textY));

// Focus rectangle for a header that is the current column with no current row; it starts below the
// highlight line.
if (IsFocusRectangleVisible() && column == GetSelectedColumn() && GetSelectedRow() == -1)
{
e.DrawRectangle(null, GetFocusPen(), CreateFocusRect(x, highlightHeight, columns[column].DisplayWidth, GetHeaderHeight() - highlightHeight));
}
}

x += columns[column].DisplayWidth;

// Vertical line at the right edge of each column, through the full scrolled height.
e.DrawLine(gridLinePen, new Point(x - 0.5, 0), new Point(x - 0.5, ExtentHeight - VerticalOffset - 1));
}

e.DrawLine(gridLinePen, new Point(0, GetHeaderHeight() - 0.5), new Point(ExtentWidth - HorizontalOffset, GetHeaderHeight() - 0.5));

// Row headers are drawn last, over the left part of the cells, with a blank corner cell above
// them.
if (AreRowHeadersVisible())
{
double rowHeaderLeft = IsBorderVisible() ? 1 : 0;
Rect cornerRect = new Rect(rowHeaderLeft, rowHeaderLeft, rowHeaderWidth, GetHeaderHeight() - 1);
e.DrawRectangle(headerBackgroundBrush, null, cornerRect);

if (lastVisibleRow >= 0)
{
for (int row = firstVisibleRow;row <= lastVisibleRow;row++)
{
bool isFocusedRow = IsRowSelectionEnabled() && GetSelectedRow() == row && GetSelectedColumn() == -1;
bool isSelectedRow = GetSelectedRows().Contains(row) && GetSelectedColumn() == -1;

Brush rowHeaderBrush;
if (isFocusedRow)
{
rowHeaderBrush = focusedHeaderBrush;
}
else if (isSelectedRow)
{
rowHeaderBrush = selectedHeaderBrush;
}
else
{
rowHeaderBrush = headerBackgroundBrush;
}

double rowY = row * GetRowHeight() + GetHeaderHeight() - VerticalOffset;
Rect rowHeaderRect = new Rect(rowHeaderLeft, rowY, rowHeaderWidth, GetRowHeight() - 1);
e.DrawRectangle(rowHeaderBrush, null, rowHeaderRect);

// Row numbers are shown one-based.
var rowNumberText = WpfUtil.FormatText((row + 1).ToString(), GetTypeface(), GetFontSize(), false, false, rowHeaderWidth, GetRowHeight() - 1, TextAlignment.Center, headerForegroundBrush, true);
double textY = rowY + (GetRowHeight() - GetTextHeight()) / 2;
e.DrawText(rowNumberText, new Point(0, textY));
}

e.DrawLine(gridLinePen, new Point(rowHeaderWidth - 0.5, 0), new Point(rowHeaderWidth - 0.5, ExtentHeight - VerticalOffset - 1));
}
}
}
#endregion *******************************************************************************************

#region Public Member Variables & Property Getters/Setters *******************************************************************************************
// Properties
public DataGridColumnCollection Columns
{
get
{
return columns;
}

// Replacing the collection recomputes layout metrics at once so widths and extent match the new
// columns.
set
{
columns = value;
UpdateLayoutMetrics();
}
}

public bool CanVerticallyScroll
{
get
{
return canVerticallyScroll;
}

set
{
canVerticallyScroll = value;
}
}

public bool CanHorizontallyScroll
{
get
{
return canHorizontallyScroll;
}

set
{
canHorizontallyScroll = value;
}
}

/// <summary>
/// Extent, viewport and offset are the IScrollInfo values read by the ScrollViewer; offset is
/// changed only through SetScrollOffset.
/// </summary>
public double ExtentWidth => extent.Width;
public double ExtentHeight => extent.Height;

public double ViewportWidth => viewport.Width;
public double ViewportHeight => viewport.Height;

public double HorizontalOffset => offset.X;
public double VerticalOffset => offset.Y;
public ScrollViewer ScrollOwner
{
get
{
return scrollOwner;
}

set
{
scrollOwner = value;
}
}
#endregion *******************************************************************************************

#region Protected Method Overrides *******************************************************************************************
/// <summary>
/// Clamps the offset whenever the size changes. With extent width 1000, viewport 400 and offset
/// 700, 700 + 400 exceeds 1000, so the offset becomes 600. A viewport at least as wide as the
/// extent resets it to 0. The visible range is recomputed only after clamping, so OnRender walks
/// rows and columns that really lie in view.
/// </summary>
protected override Size MeasureOverride(Size e)
{
viewport = e;
UpdateExtent();
double viewportWidth = ViewportWidth;
if (viewportWidth >= extent.Width)
{
SetHorizontalOffset(0);
}
else if ((offset.X + viewportWidth) >= extent.Width)
{
SetHorizontalOffset(extent.Width - viewportWidth);
}

double viewportHeight = ViewportHeight;
if (viewportHeight >= extent.Height)
{
SetVerticalOffset(0);
}
else if ((offset.Y + viewportHeight) >= extent.Height)
{
SetVerticalOffset(extent.Height - viewportHeight);
}

UpdateVisibleRange();

return base.MeasureOverride(e);
}

/// <summary>
/// Recomputes metrics and asks the ScrollViewer to re-read the scroll values; ScrollOwner has to be
/// assigned before the first arrange.
/// </summary>
protected override Size ArrangeOverride(Size e)
{
UpdateLayoutMetrics();
ScrollOwner.InvalidateScrollInfo();
return base.ArrangeOverride(e);
}

/// <summary>
/// Lets the owner veto a change of the current cell before OnMouseDown changes any selection. A
/// left press on a column resize edge skips the check. A press on the same cell is also checked
/// when keyboard focus is outside, because that click would move focus in. Marking the preview
/// handled keeps the paired MouseDown from reaching OnMouseDown.
/// </summary>
protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
{
if (!e.ChangedButton.IsOneOf(MouseButton.Left, MouseButton.Right))
{
return;
}

// Let the owner cancel a change of the current cell, except when a column is being resized
if (!columns.IsListNullOrEmpty() && GetCellChangingHandler() != null)
{
var position = e.GetPosition(this);
if (GetResizeColumnAt(position) <= -1 || e.ChangedButton != MouseButton.Left)
{
int row, column;
GetCellAt(position.X, position.Y, out row, out column);

// Check if cell state is going to be updated
if (GetSelectedRow() != row || GetSelectedColumn() != column || !IsKeyboardFocusWithin)
{
if (!GetCellChangingHandler().Invoke(column, row))
{
e.Handled = true;
return;
}
}
}
}
else
{
base.OnPreviewMouseDown(e);
}
}

/// <summary>
/// Double-clicks are handled first and return early: on a resize edge the column is auto-sized,
/// otherwise editing is tried, then a header-level column double-click or the general double-click.
/// The first click of the pair has already set the selection.
/// </summary>
protected override void OnMouseDown(MouseButtonEventArgs e)
{
if (!e.ChangedButton.IsOneOf(MouseButton.Left, MouseButton.Right))
{
return;
}

Focus();
var position = e.GetPosition(this);
int resizeColumn = GetResizeColumnAt(position);

// Handle selection
if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
{
if (resizeColumn > -1)
{
AutoSizeColumn(resizeColumn, 1000);
NotifyColumnWidthsChanged();
}
else
{
if (IsEditable())
{
BeginEdit();
if (isEditing)
{
return;
}
}

if (GetSelectedRow() == -1 && GetSelectedColumn() != -1 && GetColumnDoubleClickHandler() != null && !isOverSortButton)
{
GetColumnDoubleClickHandler().Invoke(GetSelectedColumn());
}
else
{
GetDoubleClickHandler()?.Invoke();
}
}

return;
}

// Any single click ends an edit in progress before selection changes.
EndEdit();

// Starts a resize: start x and width are kept for OnMouseMove, and the mouse is captured so moves
// outside the canvas still arrive.
if (resizeColumn > -1 && e.ChangedButton == MouseButton.Left)
{
resizingColumn = resizeColumn;
resizeStartX = position.X;
resizeStartWidth = columns[resizingColumn].DisplayWidth;
CaptureMouse();
return;
}
else
{
if (GetHeaderClickHandler() != null)
{
// The header click itself fires on mouse up, not here.
clickedHeaderColumn = GetHeaderColumnAt(position);
}
}

int row, column;
GetCellAt(position.X, position.Y, out row, out column);

// Compared before the selection is touched, so it reflects the cell that was current when the
// press began.
bool currentCellChanged = GetSelectedRow() != row || GetSelectedColumn() != column;
bool columnSelectionChanged = false;
bool rowSelectionChanged = false;

// Header clicks (row -1) change the column set. Ctrl+left toggles one column; Shift fills from the
// anchor, e.g. anchor 2 and click 5 give {2,3,4,5}. A plain click on an unselected column replaces
// the set. A plain click on an already selected column keeps the set so several columns can be
// dragged; OnMouseUp narrows it later if no drag happened.
if (IsColumnSelectionEnabled())
{
if (row == -1)
{
if (AreSortButtonsVisible())
{
hoveredHeaderColumn = GetHeaderColumnAt(position);
isOverSortButton = (hoveredHeaderColumn > -1) && GetSortButtonColumnAt(position) == hoveredHeaderColumn;
}

if (Keyboard.Modifiers.IsOneOf(ModifierKeys.Control, ModifierKeys.Shift))
{
if (Keyboard.Modifiers == ModifierKeys.Control && e.ChangedButton == MouseButton.Left)
{
if (column > -1)
{
if (GetSelectedColumns().Contains(column))
{
GetSelectedColumns().Remove(column);
}
else
{
GetSelectedColumns().Add(column);
}

columnSelectionAnchor = column;
}
else
{
GetSelectedColumns().Clear();
}

columnSelectionChanged = true;
}
else if (Keyboard.Modifiers == ModifierKeys.Shift)
{
GetSelectedColumns().Clear();

if (column > -1)
{
// Without an anchor, Shift+click selects just the clicked column and makes it the anchor.
if (columnSelectionAnchor == -1)
{
columnSelectionAnchor = column;
}

// Fill in columns
if (column > columnSelectionAnchor)
{
for (int index = columnSelectionAnchor;index <= column;index++)
{
GetSelectedColumns().Add(index);
}
}
else if (column < columnSelectionAnchor)
{
for (int index = column;index <= columnSelectionAnchor;index++)
{
GetSelectedColumns().Add(index);
}
}
else
{
GetSelectedColumns().Add(column);
}
}

columnSelectionChanged = true;
}
}
else if (!GetSelectedColumns().Contains(column))
{
GetSelectedColumns().Clear();

if (column > -1)
{
GetSelectedColumns().Add(column);
}

columnSelectionAnchor = column;
columnSelectionChanged = true;
}
}
else if (GetSelectedColumns().Count > 1 || !GetSelectedColumns().Contains(column))
{
GetSelectedColumns().Clear();

if (column > -1)
{
GetSelectedColumns().Add(column);
}

columnSelectionChanged = true;
}
}

// Tells OnMouseUp whether this press already changed the column set.
columnSelectionHandled = columnSelectionChanged;
// Row-header clicks (column -1) mirror the column rules. A plain left click always resets the set
// to the clicked row; a right click on a row that is already selected keeps the set, so a context
// menu can act on all of them.
if (IsRowSelectionEnabled())
{
if (column == -1)
{
if (Keyboard.Modifiers.IsOneOf(ModifierKeys.Control, ModifierKeys.Shift))
{
if (Keyboard.Modifiers == ModifierKeys.Control && e.ChangedButton == MouseButton.Left)
{
if (row > -1)
{
if (GetSelectedRows().Contains(row))
{
GetSelectedRows().Remove(row);
}
else
{
GetSelectedRows().Add(row);
}

rowSelectionAnchor = row;
}
else
{
GetSelectedRows().Clear();
}

rowSelectionChanged = true;
}
else if (Keyboard.Modifiers == ModifierKeys.Shift)
{
GetSelectedRows().Clear();

if (row > -1)
{
if (rowSelectionAnchor == -1)
{
rowSelectionAnchor = row;
}

// Fill in rows
if (row > rowSelectionAnchor)
{
for (int index = rowSelectionAnchor;index <= row;index++)
{
GetSelectedRows().Add(index);
}
}
else if (row < rowSelectionAnchor)
{
for (int index = row;index <= rowSelectionAnchor;index++)
{
GetSelectedRows().Add(index);
}
}
else
{
GetSelectedRows().Add(row);
}
}

rowSelectionChanged = true;
}
}
else if ((e.ChangedButton == MouseButton.Left) || !GetSelectedRows().Contains(row))
{
GetSelectedRows().Clear();

if (row > -1)
{
GetSelectedRows().Add(row);
}

rowSelectionAnchor = row;
rowSelectionChanged = true;
}
}
else if (GetSelectedRows().Count != 1 || !GetSelectedRows().Contains(row))
{
GetSelectedRows().Clear();

if (row > -1)
{
GetSelectedRows().Add(row);
}

rowSelectionChanged = true;
}
}

// The current cell is set after the sets, so callbacks below see a consistent state.
SetSelectedRow(row);
SetSelectedColumn(column);

if (GetCellActivatedHandler() != null && GetSelectedRow() > -1 && GetSelectedColumn() > -1)
{
GetCellActivatedHandler().Invoke();
}

// One redraw covers every change; callbacks then fire in the order current cell, columns, rows.
if ((currentCellChanged || columnSelectionChanged) || rowSelectionChanged)
{
InvalidateVisual();

if (currentCellChanged)
{
GetCurrentCellChangedHandler()?.Invoke();
}

if (columnSelectionChanged)
{
GetColumnSelectionChangedHandler()?.Invoke();
}

if (rowSelectionChanged)
{
GetRowSelectionChangedHandler()?.Invoke();
}
}

// The button test uses the new current cell, so a single click both selects a cell and presses its
// button.
if (IsOverCellButton(position.X, position.Y, GetSelectedColumn(), GetSelectedRow()) && GetCellButtonClickHandler() != null)
{
GetCellButtonClickHandler().Invoke(GetSelectedRow());
InvalidateVisual();
}

// Kept until mouse up or drop; OnMouseMove measures the drag threshold from here.
dragStartPoint = e.GetPosition(this);
}

/// <summary>
/// Runs in one of two modes: a column resize is in progress (resizingColumn is not -1), or normal
/// hover and drag detection.
/// </summary>
protected override void OnMouseMove(MouseEventArgs e)
{
var position = e.GetPosition(this);
if (resizingColumn == -1)
{
Cursor = GetResizeColumnAt(position) > -1 ? Cursors.SizeWE : Cursors.Arrow;

// Starting drag and drop?
if (e.LeftButton == MouseButtonState.Pressed)
{
// Column dragging takes priority; rows are dragged only when column dragging is not enabled or not
// currently possible. Pressing on a sort button never starts a column drag.
if (dragStartPoint != null && WpfHelpers.IsDragBeyondThreshold(e.GetPosition(this), dragStartPoint.Value, GetDragThreshold(), GetDragThreshold()))
{
// Start dragging columns?
if (IsColumnDragEnabled() && CanDragColumns())
{
if (!isOverSortButton)
{
DataObject columnData = new DataObject();

// Get data for the selected columns
if (GetColumnDragDataProvider() != null)
{
// The provider receives the selected column indexes; an item that is a Tuple<string, object> is
// stored under its format name, and any other item under its own type.
var dragItems = GetColumnDragDataProvider().Invoke(GetSelectedColumns().ToList());

if (dragItems != null)
{
foreach (object dragItem in dragItems)
{
if (dragItem is Tuple<string, object> formattedItem)
{
columnData.SetData(formattedItem.Item1, formattedItem.Item2);
}
else
{
columnData.SetData(dragItem);
}
}
}
}

// Get Columns
List<DataGridColumn> draggedColumns = new List<DataGridColumn>();
// Columns travel in ascending index order, whatever order they were selected in.
foreach (int columnIndex in GetSelectedColumns().OrderBy(index => index))
{
draggedColumns.Add(columns[columnIndex]);
}

columnData.SetData(draggedColumns);

GetDragStartedHandler()?.Invoke();
// DoDragDrop blocks until the drop ends, so the completed callback runs only after the whole drag.
DragDrop.DoDragDrop(this, columnData, DragDropEffects.Copy | DragDropEffects.Move);
GetDragCompletedHandler()?.Invoke();
}
}
// Start dragging rows?
else if (IsRowDragEnabled() && CanDragRows())
{
DataObject rowData = new DataObject();
ItemIndexSet draggedRows = new ItemIndexSet(owner, GetSelectedRows());
rowData.SetData(draggedRows);

DragDrop.DoDragDrop(this, rowData, DragDropEffects.Move);
}
}
}
else if (AreSortButtonsVisible())
{
// This will get the sort button hover effects going
int previousHoveredColumn = hoveredHeaderColumn;
bool wasOverSortButton = isOverSortButton;
int headerColumn = GetHeaderColumnAt(position);
if (headerColumn > -1)
{
hoveredHeaderColumn = headerColumn;
isOverSortButton = GetSortButtonColumnAt(position) == headerColumn;
}
else
{
hoveredHeaderColumn = -1;
isOverSortButton = false;
}

if (hoveredHeaderColumn != previousHoveredColumn || isOverSortButton != wasOverSortButton)
{
InvalidateVisual();
}
}

UpdateToolTip(position);
}
else
{
// New width is the start width plus pointer travel: start 120, pressed at x 400, now at 370 gives
// 90.
double delta = position.X - resizeStartX;
double newWidth = resizeStartWidth + delta;
newWidth.MakeBetween(GetMinimumColumnWidth(resizingColumn), 1000);

if (columns[resizingColumn].DisplayWidth != newWidth)
{
// newWidth is in display units; dividing by WidthAdjustmentRatio gives the stored Width, e.g. 150
// / 1.25 = 120, truncated to an int.
columns[resizingColumn].Width = (int)(newWidth / columns[resizingColumn].WidthAdjustmentRatio);
}

// Layout, scroll info and measure are refreshed on every move, so neighbouring columns and the
// scrollbar follow the drag live.
UpdateLayoutMetrics();
ScrollOwner.InvalidateScrollInfo();
InvalidateMeasure();
GetColumnResizingHandler()?.Invoke(resizingColumn, (int)newWidth);
}

base.OnMouseMove(e);
}

/// <summary>
/// Capture and auto-scroll are always released, whichever button is lifted.
/// </summary>
protected override void OnMouseUp(MouseButtonEventArgs e)
{
ReleaseMouseCapture();
autoScrollSteps = 0;
autoScrollTimer.Stop();

var position = e.GetPosition(this);
if (e.ChangedButton == MouseButton.Left)
{
// Handle Column sizing events first
if (resizingColumn > -1)
{
GetColumnResizedHandler()?.Invoke(resizingColumn, columns[resizingColumn].Width);
resizingColumn = -1;
resizeStartX = 0;
resizeStartWidth = 0;
return;
}

int row, column;
GetCellAt(position.X, position.Y, out row, out column);

// Completes the deferred case from OnMouseDown: a plain press on an already selected header that
// did not become a drag narrows the set to that column.
if (!columnSelectionHandled && row == -1 && GetSelectedColumns().Contains(column))
{
GetSelectedColumns().Clear();
if (column > -1)
{
GetSelectedColumns().Add(column);
}

InvalidateVisual();
GetColumnSelectionChangedHandler()?.Invoke();
}

// Releasing over a header's sort button opens the header context menu.
if (AreSortButtonsVisible())
{
hoveredHeaderColumn = GetHeaderColumnAt(position);
isOverSortButton = (hoveredHeaderColumn > -1) && GetSortButtonColumnAt(position) == hoveredHeaderColumn;

if (hoveredHeaderColumn > -1 && isOverSortButton)
{
// Show context menu if this wasn't a sizing event
if (GetHeaderContextMenu() != null)
{
GetHeaderContextMenu().IsOpen = true;
}
}
}

// Header Single Click event being used to do quick sorting
if (resizingColumn == -1)
{
// The quick-sort header click is suppressed while the header menu is open, so one release cannot
// both sort and open the menu.
if (!(GetHeaderContextMenu()?.IsOpen ?? false))
{
if (GetHeaderClickHandler() != null && clickedHeaderColumn > -1)
{
GetHeaderClickHandler().Invoke(clickedHeaderColumn);
clickedHeaderColumn = -1;
}
}
}
}
else if (e.ChangedButton == MouseButton.Right)
{
// Is a column current?
if (GetSelectedColumn() > -1)
{
// Is a cell current or only the column?
if (GetSelectedRow() > -1 && GetCellContextMenu() != null)
{
GetCellContextMenu().IsOpen = true;
}
else if (GetSelectedRow() == -1 && GetHeaderContextMenu() != null)
{
GetHeaderContextMenu().IsOpen = true;
}
}
// Is a row current?
else if (GetSelectedRow() > -1 && GetRowContextMenu() != null)
{
GetRowContextMenu().IsOpen = true;
}
}

// Clears per-press state so the next press starts fresh.
dragStartPoint = null;
columnSelectionHandled = false;
base.OnMouseUp(e);
}

protected override void OnMouseLeave(MouseEventArgs e)
{
toolTip.IsOpen = false;

if (AreSortButtonsVisible())
{
// While the header menu is open, hover state is kept so the sort button stays drawn as hovered
// under the menu.
if (!GetHeaderContextMenu().IsOpen)
{
if (hoveredHeaderColumn != -1 || isOverSortButton)
{
hoveredHeaderColumn = -1;
isOverSortButton = false;
InvalidateVisual();
}
}
}

base.OnMouseLeave(e);
}

/// <summary>
/// Ignored when there are no rows or navigation is off. The counts and indexes saved here are
/// compared after the switch to decide which callbacks fire.
/// </summary>
protected override void OnKeyDown(KeyEventArgs e)
{
if (GetRowCount() == 0)
{
return;
}

if (!IsKeyboardNavigationEnabled())
{
return;
}

int index;
int previousRow = GetSelectedRow();
int previousColumn = GetSelectedColumn();
int previousColumnCount = GetSelectedColumns().Count;
int previousRowCount = GetSelectedRows().Count;

switch (e.Key)
{
case Key.Down:
{
e.Handled = true;
// Set row when not rendered
if (GetSelectedColumn() == -1 && !IsRowSelectionEnabled())
{
SetSelectedColumn(0);
GetSelectedColumns().Clear();
GetSelectedColumns().Add(GetSelectedColumn());
}

// At the last row Down does nothing.
if (GetSelectedRow() + 1 <= GetRowCount() - 1)
{
// Enter Multi Cell Selection, if possible
if (GetSelectedColumn() == -1 && e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
{
// Do nothing when empty
if (rowSelectionAnchor == -1)
{
rowSelectionAnchor = GetSelectedRow();
GetSelectedRows().Clear();
GetSelectedRows().Add(rowSelectionAnchor);
}
// Contract selection if necessary
else if (GetSelectedRows().Contains(GetSelectedRow()) && GetSelectedRow() < rowSelectionAnchor)
{
GetSelectedRows().Remove(GetSelectedRow());
index = GetSelectedRow();
SetSelectedRow(index + 1);
GetSelectedRows().Add(GetSelectedRow());
}
else
{
index = GetSelectedRow();
SetSelectedRow(index + 1);
GetSelectedRows().Add(GetSelectedRow());
}
}
// Drop multi cell selection in place
else if (GetSelectedColumn() == -1 && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
{
index = GetSelectedRow();
SetSelectedRow(index + 1);
}
else
{
index = GetSelectedRow();
SetSelectedRow(index + 1);
// Clear cell selection
if (IsRowSelectionEnabled())
{
GetSelectedRows().Clear();
GetSelectedRows().Add(GetSelectedRow());
}
}
}
}
break;

case Key.Up:
{
e.Handled = true;
if (GetSelectedColumn() == -1 && !IsRowSelectionEnabled())
{
SetSelectedColumn(0);
}
if (GetSelectedColumn() > -1 && !GetSelectedColumns().Contains(GetSelectedColumn()))
{
GetSelectedColumns().Clear();
GetSelectedColumns().Add(GetSelectedColumn());
}

// At row 0, Up moves to header level when column selection is allowed, clearing the row set and
// making column 0 current if none was.
if (GetSelectedRow() - 1 >= 0)
{
// Enter Multi Cell Selection, if possible
if (GetSelectedColumn() == -1 && e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
{
// Do nothing when empty
if (rowSelectionAnchor == -1)
{
rowSelectionAnchor = GetSelectedRow();
GetSelectedRows().Clear();
GetSelectedRows().Add(rowSelectionAnchor);
}
// Contract selection if necessary
else if (GetSelectedRows().Contains(GetSelectedRow()) && GetSelectedRow() > rowSelectionAnchor)
{
GetSelectedRows().Remove(GetSelectedRow());
index = GetSelectedRow();
SetSelectedRow(index - 1);
GetSelectedRows().Add(GetSelectedRow());
}
else
{
index = GetSelectedRow();
SetSelectedRow(index - 1);
GetSelectedRows().Add(GetSelectedRow());
}
}
// Drop multi cell selection in place
else if (GetSelectedColumn() == -1 && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
{
index = GetSelectedRow();
SetSelectedRow(index - 1);
}
else
{
index = GetSelectedRow();
SetSelectedRow(index - 1);
// Clear cell selection
if (IsRowSelectionEnabled())
{
GetSelectedRows().Clear();
GetSelectedRows().Add(GetSelectedRow());
}
}
}
else if (IsColumnSelectionEnabled())
{
SetSelectedRow(-1);
GetSelectedRows().Clear();
if (GetSelectedColumn() == -1)
{
SetSelectedColumn(0);
}
}

e.Handled = true;
}
break;

// Same Shift, Ctrl and plain rules as Up and Down, for columns. A plain move also moves the
// anchor, so a later Shift+Left or Shift+Right extends from the new column.
case Key.Left:
{
if (GetSelectedColumn() - 1 >= 0)
{
// Begin cell selection?
if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
{
if (columnSelectionAnchor == -1)
{
columnSelectionAnchor = GetSelectedColumn();
GetSelectedColumns().Clear();
GetSelectedColumns().Add(columnSelectionAnchor);
}
// Contract selection if necessary
else if (GetSelectedColumns().Contains(GetSelectedColumn()) && GetSelectedColumn() > columnSelectionAnchor)
{
GetSelectedColumns().Remove(GetSelectedColumn());
index = GetSelectedColumn();
SetSelectedColumn(index - 1);
GetSelectedColumns().Add(GetSelectedColumn());
}
else
{
index = GetSelectedColumn();
SetSelectedColumn(index - 1);
GetSelectedColumns().Add(GetSelectedColumn());
}
}
// Un-do cell selection?
else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
{
index = GetSelectedColumn();
SetSelectedColumn(index - 1);
}
else
{
GetSelectedColumns().Clear();
index = GetSelectedColumn();
SetSelectedColumn(index - 1);
GetSelectedColumns().Add(GetSelectedColumn());
columnSelectionAnchor = GetSelectedColumn();
}
}
else if (IsRowSelectionEnabled() && GetSelectedRow() > -1)
{
SetSelectedColumn(-1);
GetSelectedRows().Clear();
GetSelectedRows().Add(GetSelectedRow());
}

e.Handled = true;
}
break;

case Key.Right:
{
// At the last column Right does nothing.
if (GetSelectedColumn() + 1 <= columns.Count - 1)
{
// Begin cell selection?
if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
{
if (columnSelectionAnchor == -1)
{
columnSelectionAnchor = GetSelectedColumn();
GetSelectedColumns().Clear();
GetSelectedColumns().Add(columnSelectionAnchor);
}
// Contract selection if necessary
else if (GetSelectedColumns().Contains(GetSelectedColumn()) && GetSelectedColumn() < columnSelectionAnchor)
{
GetSelectedColumns().Remove(GetSelectedColumn());
index = GetSelectedColumn();
SetSelectedColumn(index + 1);
GetSelectedColumns().Add(GetSelectedColumn());
}
else
{
index = GetSelectedColumn();
SetSelectedColumn(index + 1);
GetSelectedColumns().Add(GetSelectedColumn());
}
}
// Un-do cell selection?
else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
{
index = GetSelectedColumn();
SetSelectedColumn(index + 1);
}
else
{
GetSelectedColumns().Clear();
index = GetSelectedColumn();
SetSelectedColumn(index + 1);
GetSelectedColumns().Add(GetSelectedColumn());
columnSelectionAnchor = GetSelectedColumn();
}
}

e.Handled = true;
}
break;

case Key.PageDown:
{
// Jumps one page of rows, clamped to the last row: 100 rows, row 95 and a page of 10 give 99. The
// selected-row set is not changed.
if (GetSelectedRow() + pageRowCount <= GetRowCount() - 1)
{
SetSelectedRow(GetSelectedRow() + pageRowCount);
}
else
{
SetSelectedRow(GetRowCount() - 1);
}

e.Handled = true;
}
break;

case Key.PageUp:
{
if (GetSelectedRow() - pageRowCount >= 0)
{
SetSelectedRow(GetSelectedRow() - pageRowCount);
}
else
{
SetSelectedRow(0);
}

e.Handled = true;
}
break;

// Home and End change only the row; the current column stays.
case Key.Home:
{
SetSelectedRow(0);
e.Handled = true;
}
break;

case Key.Enter:
{
BeginEdit();

e.Handled = true;
}
break;

case Key.End:
{
SetSelectedRow(GetRowCount() - 1);
e.Handled = true;
}
break;

case Key.Space:
{
// Ctrl+Space first steps from a cell to its header or row-header level; the next press toggles
// that column or row in the set and clears the anchor, so the next Shift move starts a new range.
if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
{
if (IsColumnSelectionEnabled() && GetSelectedColumn() > -1)
{
if (GetSelectedRow() > -1)
{
SetSelectedRow(-1);
}
else
{
if (GetSelectedColumns().Contains(GetSelectedColumn()))
{
GetSelectedColumns().Remove(GetSelectedColumn());
}
else
{
GetSelectedColumns().Add(GetSelectedColumn());
}

columnSelectionAnchor = -1;
}
}
else if (IsRowSelectionEnabled() && GetSelectedRow() > -1)
{
if (GetSelectedColumn() > -1)
{
SetSelectedColumn(-1);
}
else
{
if (GetSelectedRows().Contains(GetSelectedRow()))
{
GetSelectedRows().Remove(GetSelectedRow());
}
else
{
GetSelectedRows().Add(GetSelectedRow());
}

rowSelectionAnchor = -1;
}
}
}
else if (GetCellActivatedHandler() != null && GetSelectedRow() > -1 && GetSelectedColumn() > -1)
{
GetCellActivatedHandler().Invoke();
}
e.Handled = true;
break;
}

// Tab is taken only when the grid is editable; otherwise it stays unhandled and focus moves on as
// usual. It wraps from the last column to column 0 of the next row and stops at the last cell.
case Key.Tab:
{
if (IsEditable())
{
EndEdit();

if (GetSelectedColumn() + 1 > Columns.Count - 1)
{
// move to the first col
if (GetSelectedRow() + 1 < GetRowCount())
{
SetSelectedColumn(0);
index = GetSelectedRow();
SetSelectedRow(index + 1);
}
}
else
{
index = GetSelectedColumn();
SetSelectedColumn(index + 1);
}

e.Handled = true;
}
break;
}
}

var columnSelectionChanged = GetSelectedColumns().Count != previousColumnCount || GetSelectedColumn() != previousColumn;
var rowSelectionChanged = GetSelectedRows().Count != previousRowCount || GetSelectedRow() != previousRow;

if (columnSelectionChanged || rowSelectionChanged)
{
if (!ScrollIntoView(GetSelectedColumn(), GetSelectedRow()))
{
InvalidateVisual();
}

// The current-cell callback fires for any row or column change, before the column and row
// callbacks.
GetCurrentCellChangedHandler()?.Invoke();
}
if (columnSelectionChanged)
{
GetColumnSelectionChangedHandler()?.Invoke();
}
if (rowSelectionChanged)
{
GetRowSelectionChangedHandler()?.Invoke();
}

base.OnKeyDown(e);
}

protected override void OnDrop(DragEventArgs e)
{
if (!(IsColumnDropEnabled() || IsRowDropEnabled()))
{
return;
}

autoScrollTimer.Stop();
// Both drop handlers receive the same context; each can act on the drag data in turn.
DropContext dropContext;
dropContext.Canvas = this;
dropContext.Args = e;
HandleColumnDrop(ref dropContext);
HandleRowDrop(ref dropContext);
dragStartPoint = null;
}

protected override void OnDragLeave(DragEventArgs e)
{
autoScrollTimer.Stop();
HideColumnDropIndicator();
HideRowDropIndicator();
e.Handled = true;
}
#endregion *******************************************************************************************

#region IScrollInfo Methods
/// <summary>
/// Each setter keeps the other axis and routes through SetScrollOffset.
/// </summary>
public void SetHorizontalOffset(double e)
{
SetScrollOffset(e, offset.Y);
}

public void SetVerticalOffset(double e)
{
SetScrollOffset(offset.X, e);
}

/// <summary>
/// Returns the rectangle unchanged, so child visuals never scroll the grid; cells are brought into
/// view through ScrollIntoView.
/// </summary>
public Rect MakeVisible(Visual e, Rect r)
{
return r;
}
#endregion *******************************************************************************************

#region IScrollInfo Actions
/// <summary>
/// Line steps are one row vertically and 10 px horizontally; wheel steps are six rows or 30 px;
/// page steps are one viewport. Each is ignored when the ScrollViewer has turned scrolling off on
/// that axis.
/// </summary>
public void LineDown()
{
if (CanVerticallyScroll)
{
SetVerticalOffset(VerticalOffset + GetRowHeight());
}
}

public void LineLeft()
{
if (CanHorizontallyScroll)
{
SetHorizontalOffset(HorizontalOffset - 10);
}
}

public void LineRight()
{
if (CanHorizontallyScroll)
{
SetHorizontalOffset(HorizontalOffset + 10);
}
}

public void LineUp()
{
if (CanVerticallyScroll)
{
SetVerticalOffset(VerticalOffset - GetRowHeight());
}
}

public void MouseWheelDown()
{
if (CanVerticallyScroll)
{
SetVerticalOffset(VerticalOffset + (GetRowHeight() * 6));
}
}

public void MouseWheelLeft()
{
if (CanHorizontallyScroll)
{
SetHorizontalOffset(HorizontalOffset - 30);
}
}

public void MouseWheelRight()
{
if (CanHorizontallyScroll)
{
SetHorizontalOffset(HorizontalOffset + 30);
}
}

public void MouseWheelUp()
{
if (CanVerticallyScroll)
{
SetVerticalOffset(VerticalOffset - (GetRowHeight() * 6));
}
}

public void PageDown()
{
if (CanVerticallyScroll)
{
SetVerticalOffset(VerticalOffset + ViewportHeight);
}
}

public void PageLeft()
{
if (CanHorizontallyScroll)
{
SetHorizontalOffset(HorizontalOffset - ViewportWidth);
}
}

public void PageRight()
{
if (CanHorizontallyScroll)
{
SetHorizontalOffset(HorizontalOffset + ViewportWidth);
}
}

public void PageUp()
{
if (CanVerticallyScroll)
{
SetVerticalOffset(VerticalOffset - ViewportHeight);
}
}
#endregion

#region Nested Types
/// <summary>
/// Bundles the canvas and drag arguments for the drop handlers.
/// </summary>
private struct DropContext
{
public DataGridCanvas Canvas;
public DragEventArgs Args;
}
#endregion

#region Private Member Variables *******************************************************************************************
private bool allowColumnSelection;
private bool allowColumnDrag;
private bool allowColumnDrop;
private bool allowRowSelection;
private bool allowRowDrag;
private bool allowRowDrop;
private bool showRowHeaders;
private bool showFocusRectangle;
private bool showBorder;
private bool showSortButtons;
private bool fullRowHighlight;
private bool keyboardNavigationEnabled;
private bool editable;
private int cellPadding = 2;
private int iconSize = 16;
/// <summary>
/// Scroll position, total grid size and visible size, in pixels, behind the IScrollInfo properties.
/// </summary>
private Point offset = new Point(0, 0);
private Size extent = new Size(0, 0);
private Size viewport = new Size(0, 0);
private double rowHeaderWidth;
private int rowCount;
/// <summary>
/// -1 means none; a row of -1 with a current column is header level, and a column of -1 with a
/// current row is row-header level.
/// </summary>
private int selectedRow = -1;
private int selectedColumn = -1;
/// <summary>
/// Sorted sets keep ranges in index order and ignore repeated adds during Shift fills.
/// </summary>
private SortedSet<int> selectedColumns = new SortedSet<int>();
private SortedSet<int> selectedRows = new SortedSet<int>();
/// <summary>
/// Tuple items are cell text, alignment, background brush and text brush.
/// </summary>
private Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> cellContentProvider;
private Func<int, int, bool> cellBoldProvider;
private Func<int, Brush> headerForegroundProvider;
private Action<int, int> columnResizing;
private Action<int, int> columnResized;
private Func<int, int, bool> cellChanging;
private Action currentCellChanged;
private Action columnSelectionChanged;
private Action rowSelectionChanged;
private Action<int> headerClick;
private Action<int> columnDoubleClick;
private Action doubleClick;
private Action cellActivated;
private Func<List<int>, IEnumerable> columnDragDataProvider;
private Action<List<DataGridColumn>, int> columnsDropped;
private Action<ItemIndexSet, int> rowsDropped;
private Action dragStarted;
private Action dragCompleted;
private Func<int, bool> iconColumnProvider;
private Action<int> cellButtonClick;
private Action<DrawingContext, int, int, Rect> cellRenderer;
private Func<int, int, bool> cornerIndicatorProvider;
private Func<int, ImageSource> iconProvider;
private Action renderHook;
private Action columnWidthsChanged;
private DataGridColumnCollection columns;
private double resizeStartWidth;
private double resizeStartX;
private ContextMenu cellContextMenu;
private ContextMenu rowContextMenu;
/// <summary>
/// Rows moved by PageUp and PageDown.
/// </summary>
private int pageRowCount;
private int visibleRowCount = 0;
/// <summary>
/// Inclusive range walked by OnRender; lastVisibleRow below 0 means no rows to draw.
/// </summary>
private int firstVisibleRow;
private int lastVisibleRow;
private int firstVisibleColumn;
private int lastVisibleColumn;
private Point? dragStartPoint;
private bool isDragging;
private int autoScrollSteps = 0;
/// <summary>
/// -1 when no resize is in progress; otherwise the column whose width follows the mouse.
/// </summary>
private int resizingColumn = -1;
/// <summary>
/// Header pressed in OnMouseDown, clicked in OnMouseUp, then reset to -1.
/// </summary>
private int clickedHeaderColumn = -1;
/// <summary>
/// Start of Shift range selection; -1 means the next Shift move or click sets a new anchor.
/// </summary>
private int columnSelectionAnchor = -1;
private int rowSelectionAnchor = -1;
private string title = ScrollingGridControl.Title;
private int hoveredHeaderColumn = -1;
private bool isOverSortButton = false;
/// <summary>
/// True when the current press already changed the column set, so OnMouseUp leaves it alone.
/// </summary>
private bool columnSelectionHandled;
private ContextMenu headerContextMenu;
/// <summary>
/// Looked up once on first use; TryFindResource gives null for an unknown key.
/// </summary>
public Lazy<ImageSource> sortImage = new Lazy<ImageSource>(() => Application.Current.TryFindResource("A.16.ImageUp") as DrawingImage);
private string fontFamilyName = "Segoe UI";
private int fontSize = 11;
private int textMargin = 2;
private double textHeight;
private double characterWidth;
private int maxColumnWidth = 1000;
private bool canVerticallyScroll;
private bool canHorizontallyScroll;
private bool isEditing;
private bool isEditCancelled;
private Func<int, int, string, bool> cellValueValidator;
private ScrollViewer scrollOwner;
private Color backgroundColor;
private Color cellBackgroundColor;
private Color foregroundColor;
private Color headerForegroundColor;
private Color headerBackgroundColor;
private Color alternateBackgroundColor;
private Color sortButtonBackgroundColor;
private Color sortIndicatorColor;
private Color cornerIndicatorColor;
private Color focusedHeaderColor;
private Color selectedHeaderColor;
private Color selectedCellColor;
private Color selectedRowColor;
private Color selectedHeaderForegroundColor;
private Color selectedForegroundColor;
private Brush backgroundBrush;
private Brush cellBackgroundBrush;
private Brush foregroundBrush;
private Brush headerForegroundBrush;
private Brush headerBackgroundBrush;
private Brush alternateBackgroundBrush;
private Brush sortButtonBackgroundBrush;
private Brush sortIndicatorBrush;
private Brush cornerIndicatorBrush;
private Brush focusedHeaderBrush;
private Brush selectedHeaderBrush;
private Brush selectedCellBrush;
private Brush selectedRowBrush;
private Brush selectedHeaderForegroundBrush;
private Brush selectedForegroundBrush;
public Lazy<Geometry> cornerIndicatorGeometry = new Lazy<Geometry>(() => Application.Current.TryFindResource("A.Shape.PopupClose") as Geometry);
public Lazy<Geometry> sortIndicatorGeometry = new Lazy<Geometry>(() => Application.Current.TryFindResource("A.Shape.Pin") as Geometry);
private bool isFirstLayout = true;
private ActionTextBox editor;
private Pen borderPen;
private Pen gridLinePen;
private Pen dropIndicatorPen;
private Typeface typeface;
/// <summary>
/// Placed at the pointer; toolTipRow and toolTipColumn hold the cell it shows, -1 for none.
/// </summary>
private readonly ToolTip toolTip = new ToolTip
{
Placement = PlacementMode.Mouse
};
private int toolTipRow = -1;
private int toolTipColumn = -1;
private HorizontalLineAdorner rowDropAdorner;
private DashedLineAdorner columnDropAdorner;
#endregion
}
