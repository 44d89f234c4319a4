/*
 * Draws a whole data grid itself in OnRender, with no child elements, and implements IScrollInfo
 * so a hosting ScrollViewer drives its offsets. Rows come from the items list and columns from an
 * ItemCollection; cell text, images, colours, font style, group lines, check state, menus and
 * tooltips come from delegate fields. MeasureOverride stores the viewport, updates the extent,
 * clamps the offsets and calls UpdateVisibleRange; OnRender draws only rows and columns inside the
 * first/last visible bounds. The mouse handlers share state from press to release: the column
 * being resized and its start values, the drag start point and the double-click and autofit flags.
 * Key presses compute a target row and hand it to SelectRow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

/// <summary>
///     Represents the columns grid control.
/// </summary>
internal sealed partial class GridCanvas : Canvas, IScrollInfo
{
    #region Private Members
    /// <summary>
    /// The rows. OnRender indexes this list by row, and when it is null or empty it draws the
    /// empty-text message instead.
    /// </summary>
    private IList items;
    private double rowHeight;
    /// <summary>
    /// When null, cell text is limited to rowHeight - 1 in height.
    /// </summary>
    private double? textHeight;
    /// <summary>
    /// Step used by PageUp and PageDown. With selection 5, pageRowCount 20 and 12 items, PageDown
    /// lands on row 11, the last one.
    /// </summary>
    private int pageRowCount;
    private int visibleRowCount;
    /// <summary>
    /// This and the next three fields are inclusive bounds, used as-is by the row and column loops
    /// in OnRender.
    /// </summary>
    private int firstVisibleRow;
    private int lastVisibleRow;
    private int firstVisibleColumn;
    private int lastVisibleColumn;
    private int visibleColumnCount;
    private bool isLayoutValid;
    /// <summary>
    /// Captured when a column edge is pressed. While moving, the new width is resizeStartWidth + (x
    /// - resizeStartX): a 120 start width pressed at x 300 and moved to x 340 gives 160.
    /// </summary>
    private double resizeStartWidth;
    private double resizeStartX;
    /// <summary>
    /// Set by a single left press that is not on a column edge, and cleared on every mouse up. A
    /// drag starts only once the mouse has moved far enough from it.
    /// </summary>
    private Point? dragStartPoint;
    /// <summary>
    /// Read only when the matching provider is null and the array length equals the image count.
    /// </summary>
    private string[] imageColumns;
    private string[] overlayColumns;
    private Func<int, ImageSource[]> imageProvider;
    private Func<int, ImageSource[]> overlayProvider;
    private Func<int, double> rowHeightProvider;
    private Func<int, int, string> cellTextProvider;
    private Func<int, Brush> foregroundProvider;
    private Func<int, FontStyle> fontStyleProvider;
    private Action<int, int> cellClickAction;
    private Action<int> rowDoubleClickAction;
    private Action<int> rowClickAction;
    private Func<int, bool> lastInGroupProvider;
    private Func<int, bool> checkedProvider;
    private Action selectionChangedAction;
    private Action sortChangedAction;
    private Action dragCompletedAction;
    private Action<DataObject> dragStartingAction;
    private Action itemsChangedAction;
    private ContextMenu contextMenu;
    private Func<int, ContextMenu> contextMenuProvider;
    private Func<int, int, FrameworkElement> toolTipProvider;
    private bool allowDrag;
    private FastPropertyGetter propertyGetter;
    /// <summary>
    /// Set when a double click invoked the row double-click action. The mouse up of that click then
    /// skips its single-click selection and callbacks.
    /// </summary>
    private bool doubleClickHandled;
    private double defaultRowHeight;
    private int imageCount;
    private bool multiSelect;
    private GridSelectionMode selectionMode;
    private bool showFocusRectangle;
    private bool checkMode;
    /// <summary>
    /// Set by a double click on a column edge, so the release of that click does not also sort.
    /// Reset on every left release.
    /// </summary>
    private bool columnAutoFitted;
    private Color backgroundColor;
    private Color foregroundColor;
    private Color selectedBackgroundColor;
    private Color selectedForegroundColor;
    private Color inactiveSelectionColor;
    private Color alternateRowColor;
    private Color headerBackgroundColor;
    private Color headerForegroundColor;
    private Color gridLineColor;
    private Color sortSymbolColor;
    private Brush backgroundBrush;
    private Brush foregroundBrush;
    private Brush selectedBackgroundBrush;
    private Brush selectedForegroundBrush;
    private Brush inactiveSelectionBrush;
    private Brush alternateRowBrush;
    private Brush disabledForegroundBrush;
    private Brush headerBackgroundBrush;
    private Brush headerForegroundBrush;
    private Brush hoverBrush;
    private Pen focusPen;
    private Pen groupLinePen;
    private Pen gridLinePen;
    private Pen borderPen;
    private Brush sortSymbolBrush;
    private Typeface typeface;
    private Func<int, bool> alternateRowProvider;
    private bool isLoaded;
    private static int largeDataThreshold = 1000;
    private static double defaultLineHeight;
    private static readonly Dictionary<(string, double), int> rowHeightCache = new Dictionary<(string, double), int>(5);
    private double paddingTop = 2;
    private double paddingLeft = 5;
    private double paddingBottom = 2;
    private string fontFamily = StringTable.Get(-1182742662);
    private int fontSize = 12;
    private ItemCollection columns = new ItemCollection();
    /// <summary>
    /// These three back the IScrollInfo offset, extent and viewport properties.
    /// </summary>
    private Point offset = new Point(0, 0); // holds the offsets
    private Size extent = new Size(0, 0); // extent size
    private Size viewport = new Size(0, 0); // viewport size
    private int imageSize = 16;
    private int checkBoxSize = 16;
    /// <summary>
    /// -1 means no resize is in progress. Any other value switches OnMouseMove to resizing that
    /// column.
    /// </summary>
    private int resizingColumn = -1;
    /// <summary>
    /// -1 means no row is hovered. Mouse leave resets it and repaints.
    /// </summary>
    private int hoverRow = -1;
    private string captionText = GridHostControl.HeaderText;
    private bool showHeaders = true;
    private int selectedIndex = -1;
    /// <summary>
    /// Holds item objects, not indices, and OnRender tests membership with the row's item.
    /// </summary>
    private HashSet<object> selectedItems = new HashSet<object>();
    private bool allowSort = true;
    private string searchText = string.Empty;
    private string statusText = string.Empty;

    /// <summary>
    /// Each geometry is parsed on first use and frozen. The sort symbols are cloned before a
    /// transform is set, because a frozen geometry cannot be changed.
    /// </summary>
    private readonly Lazy<Geometry> collapsedGeometry = new Lazy<Geometry>(() =>
    {
        var geometry = Geometry.Parse(StringTable.Get(-1182741755));
        geometry.Freeze();
        return geometry;
    });

    private readonly Lazy<Geometry> expandedGeometry = new Lazy<Geometry>(() =>
    {
        var geometry = Geometry.Parse(StringTable.Get(-1182741493));
        geometry.Freeze();
        return geometry;
    });

    private readonly Lazy<Geometry> sortAscendingGeometry = new Lazy<Geometry>(() =>
    {
        var geometry = Geometry.Parse(StringTable.Get(-1182741370));
        geometry.Freeze();
        return geometry;
    });

    private readonly Lazy<Geometry> sortDescendingGeometry = new Lazy<Geometry>(() =>
    {
        var geometry = Geometry.Parse(StringTable.Get(-1182741521));
        geometry.Freeze();
        return geometry;
    });

    private readonly ToolTip toolTip = new ToolTip
    {
        Placement = PlacementMode.Mouse
    }; // tooltip object

    private int lastColumnIndex = -1;
    private int toolTipRow = -1;
    private int toolTipColumn = -1;
    #endregion
    #region Ctor
    /// <summary>
    /// Computes the default row height and line height once, for all instances, from the default
    /// font at size 12.
    /// </summary>
    static GridCanvas()
    {
        SetDefaultRowHeight(CalculateRowHeight(StringTable.Get(-1182742662), 12d));
        SetDefaultLineHeight(WpfUtil.CalculateTextLineHeight(StringTable.Get(-1182742662), 12d));
    }

    /// <summary>
    /// The focus visual style is removed because OnRender draws its own focus rectangle. The row
    /// height starts at font size + 8 (20 for size 12) and is kept as defaultRowHeight.
    /// </summary>
    public GridCanvas()
    {
        Focusable = true;
        FocusVisualStyle = null;
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
        TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
        TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);
        TextCompositionManager.AddTextInputHandler(this, OnTextInput);
        rowHeight = GetFontSize() + 8;
        defaultRowHeight = rowHeight;
        LoadResources();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }
    #endregion
    #region Public Properties
    /// <summary>
    /// Assigning a new collection recalculates layout. Changing columns inside the existing
    /// collection does not pass through this setter.
    /// </summary>
    public ItemCollection Columns
    {
        get
        {
            return columns;
        }
        set
        {
            columns = value;
            Recalculate();
        }
    }
    /// <summary>
    /// Repaints because selected rows use a different brush when keyboard focus is within, and the
    /// focus rectangle is drawn only then.
    /// </summary>
    protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
    {
        InvalidateVisual();
        base.OnIsKeyboardFocusWithinChanged(e);
    }
    #endregion
    #region Overrides
    protected override void OnRender(DrawingContext drawingContext)
    {
        // Return if not visible or design mode
        if (WpfUtil.IsDesignMode())
        {
            return;
        }
        // An infinite viewport means the control was measured without bounds, so nothing can be
        // laid out.
        if (ViewportWidth == double.PositiveInfinity || ViewportHeight == double.PositiveInfinity)
        {
            return;
        }
        // Draw background
        drawingContext.DrawRectangle(backgroundBrush, null, new Rect(0, 0, ViewportWidth, ViewportHeight));
        // Return if there are no columns
        if (CollectionUtil.IsListNullOrEmpty((IList)columns))
        {
            return;
        }
        // The x of the first visible column on screen: its left edge in the extent minus the
        // horizontal scroll offset.
        var columnsLeft = GetColumnLeft(firstVisibleColumn) - HorizontalOffset;
        // If no data is provided, draw standard message
        if (CollectionUtil.IsListNullOrEmpty(items))
        {
            if (!string.IsNullOrEmpty(GetEmptyText()))
            {
                var messageHeight = ViewportHeight - GetHeaderHeight();
                var message = WpfUtil.FormatText(GetEmptyText(), typeface, GetFontSize(), false, false, ViewportWidth - 20, messageHeight, TextAlignment.Center, foregroundBrush, true);
                // The message is drawn only if it fits below the header. Its top is centred using
                // one line height, not the wrapped message height.
                if (message.Height < messageHeight)
                {
                    var messageTop = GetHeaderHeight() + (messageHeight - GetLineHeight()) / 2;
                    drawingContext.DrawText(message, new Point(10, messageTop));
                }
            }
        }
        else
        {
            // Draw rows
            for (var row = firstVisibleRow; row <= lastVisibleRow; row++)
            {
                var rowRect = GetRowRect(row);
                // && binds tighter than ||, so a row is selected if it is the selected index, or
                // if it is in selectedItems while multi-select or check mode is on.
                var isSelected = row == GetSelectedIndex() || (IsMultiSelect() || IsCheckMode()) && GetSelectedItems().Contains(GetItems()[row]);
                // Alternate shading applies only to unselected rows.
                var isAlternate = !isSelected && IsAlternateRow(row);
                if (isSelected)
                {
                    drawingContext.DrawRectangle(IsKeyboardFocusWithin ? selectedBackgroundBrush : inactiveSelectionBrush, null, rowRect);
                }
                else if (isAlternate)
                {
                    drawingContext.DrawRectangle(alternateRowBrush, null, rowRect);
                }
                else
                {
                    drawingContext.DrawRectangle(backgroundBrush, null, rowRect);
                }
                if (row == GetSelectedIndex() && ShowFocusRectangle() && IsKeyboardFocusWithin)
                {
                    drawingContext.DrawRectangle(null, GetFocusPen(), GetFocusRect(rowRect));
                }
                var cellLeft = columnsLeft;
                for (var column = firstVisibleColumn; column <= lastVisibleColumn; column++)
                {
                    var cellText = GetCellText(row, column);
                    // The image strip width is reserved only in column 0, and only when the image
                    // count is above zero.
                    var imagesWidth = GetImageCount() * GetImageSize() + GetImagePadding() + GetImageMargin();
                    var textWidth = columns[column].GetWidth() - 1;
                    var hasCheckBox = HasCheckBox(column);
                    var checkBoxWidth = hasCheckBox ? 21 : 0;
                    var textLeft = cellLeft + GetCellPadding();
                    ImageSource[] images = null;
                    ImageSource[] overlays = null;
                    // A row provider wins over image columns. When neither applies, images stay
                    // null and overlays become an array of nulls of the same length.
                    if (column == 0 && GetImageCount() > 0)
                    {
                        textLeft += imagesWidth;
                        textWidth -= imagesWidth;
                        if (GetImageProvider() != null)
                        {
                            images = GetImageProvider()(row);
                        }
                        else if (GetImageColumns() != null && GetImageColumns().Length == GetImageCount())
                        {
                            images = new ImageSource[GetImageCount()];
                            for (var i = 0; i <= GetImageCount() - 1; i++)
                            {
                                images[i] = GetCellValue(row, GetImageColumns()[i]) as ImageSource;
                            }
                        }
                        if (GetOverlayProvider() != null)
                        {
                            overlays = GetOverlayProvider()(row);
                        }
                        else if (GetOverlayColumns() != null && GetOverlayColumns().Length == GetImageCount())
                        {
                            overlays = new ImageSource[GetImageCount()];
                            for (var i = 0; i <= GetImageCount() - 1; i++)
                            {
                                overlays[i] = GetCellValue(row, GetOverlayColumns()[i]) as ImageSource;
                            }
                        }
                        else
                        {
                            overlays = new ImageSource[GetImageCount()];
                        }
                    }
                    Brush foreground = null;
                    // Foreground precedence: row provider, then column foreground, then the
                    // selected brush for the selected index only, otherwise the default brush.
                    if (GetForegroundProvider() != null)
                    {
                        foreground = GetForegroundProvider()(row);
                    }
                    else if (columns[column].GetForeground() != null)
                    {
                        foreground = columns[column].GetForeground();
                    }
                    if (foreground == null)
                    {
                        foreground = row == GetSelectedIndex() ? selectedForegroundBrush : foregroundBrush;
                    }
                    if (hasCheckBox)
                    {
                        textLeft += checkBoxWidth;
                        textWidth -= checkBoxWidth;
                        // The check box is drawn only for checked rows, but the 21-pixel space is
                        // reserved either way so text stays aligned.
                        if (IsChecked(row))
                        {
                            DrawCheckBox(drawingContext, cellLeft, rowRect.Top, row);
                        }
                    }
                    DrawImages(drawingContext, row, images, overlays, cellLeft + checkBoxWidth, rowRect.Top, rowRect.Height);
                    var maxTextHeight = textHeight ?? rowHeight - 1;
                    var fontStyle = FontStyles.Normal;
                    if (GetFontStyleProvider() != null)
                    {
                        fontStyle = GetFontStyleProvider()(row);
                    }
                    var formattedText = FormatCellText(cellText, false, fontStyle == FontStyles.Italic, textWidth - GetCellPadding(), maxTextHeight, columns[column].GetAlignment(), foreground);
                    if (formattedText != null)
                    {
                        // Centres text vertically in the row: a 20-high row with 16-high text puts
                        // the text 2 pixels below the row top.
                        var textTop = rowRect.Top + (rowRect.Height - formattedText.Height) / 2;
                        drawingContext.DrawText(formattedText, new Point(textLeft, textTop));
                    }
                    cellLeft += columns[column].GetWidth();
                }
                if (GetLastInGroupProvider() != null && GetLastInGroupProvider()(row))
                {
                    // The group line spans the full extent width. It sits 0.5 above the row bottom
                    // so the 1-pixel pen covers exactly one pixel row.
                    drawingContext.DrawLine(groupLinePen, new Point(0, rowRect.Bottom - 0.5), new Point(ExtentWidth - HorizontalOffset, rowRect.Bottom - 0.5));
                }
            }
        }
        // Draw column headers
        if (showHeaders)
        {
            var headerLeft = columnsLeft;
            var headerRect = GetHeaderRect();
            drawingContext.DrawRectangle(headerBackgroundBrush, null, headerRect);
            for (var index = firstVisibleColumn; index <= lastVisibleColumn; index++)
            {
                // Text keeps a 4-pixel gap without a sort symbol. With one, the symbol sits 4
                // pixels from the right edge and takes its width + 8: an 8-wide symbol leaves
                // column width - 16 for text.
                var sortSymbolSpace = 4.0;
                var column = columns[index];
                Geometry sortSymbol = null;
                if (column.GetSortDirection() == ListSortDirection.Ascending)
                {
                    sortSymbol = GetSortAscendingGeometry().Value.Clone();
                }
                else if (column.GetSortDirection() == ListSortDirection.Descending)
                {
                    sortSymbol = GetSortDescendingGeometry().Value.Clone();
                }
                if (sortSymbol != null)
                {
                    var symbolTop = (GetHeaderHeight() - sortSymbol.Bounds.Height) / 2;
                    var columnRight = headerLeft + columns[index].GetWidth();
                    var symbolLeft = columnRight - (sortSymbol.Bounds.Width + 4);
                    sortSymbol.Transform = new TranslateTransform(symbolLeft, symbolTop);
                    drawingContext.DrawGeometry(sortSymbolBrush, null, sortSymbol);
                    sortSymbolSpace = sortSymbol.Bounds.Width + 8;
                }
                var headerTextWidth = column.GetWidth() - sortSymbolSpace;
                var headerText = FormatCellText(column.Name, true, false, headerTextWidth, GetHeaderHeight() - 1, TextAlignment.Left, headerForegroundBrush);
                if (headerText != null)
                {
                    // Header text is centred using one line height, like the empty-text message.
                    var headerTextTop = (GetHeaderHeight() - GetLineHeight()) / 2;
                    drawingContext.DrawText(headerText, new Point(headerLeft + GetCellPadding(), headerTextTop));
                }
                headerLeft += column.GetWidth();
                // Column dividers are drawn only when columns can be resized, snapped to a device
                // pixel to stay sharp.
                if (CanResizeColumns())
                {
                    var lineX = ItemsControlHelpers.SnapToDevicePixel(headerLeft);
                    drawingContext.DrawLine(gridLinePen, new Point(lineX, headerRect.Top), new Point(lineX, headerRect.Bottom));
                }
            }
        }
    }
    protected override void OnKeyDown(KeyEventArgs e)
    {
        var index = GetSelectedIndex();
        // True only when Control alone is held; Ctrl+Shift+A does not select all.
        var isControl = Keyboard.Modifiers == ModifierKeys.Control;
        switch (e.Key)
        {
            case Key.A when isControl:
                {
                    SelectAll();
                    e.Handled = true;
                    return;
                }
            case Key.Down:
                {
                    if (GetSelectedIndex() + 1 <= GetItemCount() - 1)
                    {
                        index = GetSelectedIndex() + 1;
                    }
                    e.Handled = true;
                    break;
                }
            case Key.Up:
                {
                    if (GetSelectedIndex() - 1 >= 0)
                    {
                        index = GetSelectedIndex() - 1;
                    }
                    e.Handled = true;
                    break;
                }
            case Key.PageDown:
                {
                    // Clamps to the last row: with selection 5, a page of 20 rows and 12 items,
                    // the target is 11.
                    index = GetSelectedIndex() + pageRowCount <= GetItemCount() - 1 ? GetSelectedIndex() + pageRowCount : GetItemCount() - 1;
                    e.Handled = true;
                    break;
                }
            case Key.PageUp:
                {
                    index = GetSelectedIndex() - pageRowCount >= 0 ? GetSelectedIndex() - pageRowCount : 0;
                    e.Handled = true;
                    break;
                }
            case Key.Home:
                {
                    index = 0;
                    e.Handled = true;
                    break;
                }
            case Key.End:
                {
                    index = GetItemCount() - 1;
                    e.Handled = true;
                    break;
                }
            case Key.Space:
                {
                    e.Handled = true;
                    break;
                }
        }
        if (e.Handled)
        {
            // Every handled key ends in SelectRow; index is unchanged for Space, which passes true
            // as the third argument. Unhandled keys reach only the base handler.
            SelectRow(index, null, e.Key == Key.Space);
        }
        base.OnKeyDown(e);
    }
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // Focus is taken for any button before the left-button filter, so keyboard navigation
        // works after a right click too.
        Focus();
        // We handle left button only
        if (e.ChangedButton != MouseButton.Left)
        {
            return;
        }
        var position = e.GetPosition(this);
        var resizeColumn = GetResizeColumnAt(position);
        doubleClickHandled = false;
        // Double click: Select row or autofit column
        if (e.ClickCount == 2)
        {
            if (resizeColumn > -1)
            {
                AutoFitColumn(resizeColumn);
                columnAutoFitted = true;
            }
            if (IsInHeader(position))
            {
                return;
            }
            if (!SelectRowAt(position, GetModifierState()))
            {
                return;
            }
            // Execute the callback (this might fire an event for clients to act upon)
            if (GetSelectedIndex() > -1)
            {
                GetRowDoubleClickAction()?.Invoke(GetSelectedIndex());
                doubleClickHandled = true;
            }
        }
        else
        {
            // Single click: Start column resizing, if any
            if (CanResizeColumns() && resizeColumn > -1)
            {
                resizingColumn = resizeColumn;
                resizeStartX = position.X;
                resizeStartWidth = columns[resizingColumn].GetWidth();
                // Capture keeps move events coming while the pointer leaves the control during a
                // resize. OnMouseUp releases it.
                CaptureMouse();
            }
            // ... or prepare for drag drop
            else
            {
                dragStartPoint = position;
            }
        }
        base.OnMouseDown(e);
    }
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        var position = e.GetPosition(this);
        // Are we not resizing a column?
        if (resizingColumn == -1)
        {
            Cursor = CanResizeColumns() && GetResizeColumnAt(position) > -1 ? Cursors.SizeWE : Cursors.Arrow;
            // In hover mode the selection follows the pointer without clicking, and drag is not
            // attempted.
            if (GetSelectionMode() == GridSelectionMode.Hover)
            {
                SelectRowAt(position, GetModifierState());
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                // We only need to intervene if a drag event from our source is to start
                if (CanDrag())
                {
                    // ... and if there was a mouse down event far enough from the cursor
                    if (dragStartPoint.HasValue && WpfHelpers.IsDragBeyondThreshold(e.GetPosition(this), dragStartPoint.Value, 4, 4))
                    {
                        // Find the row under the mouse
                        var row = HitTestRow(position, GetModifierState(), false);
                        // Row exists, but is it selected?
                        if (GetItemCount() > 0 && NumberUtil.IsBetween(row, 0, GetItemCount() - 1, true, true)
                                      && !GetSelectedItems().Contains(GetItems()[row]))
                        {
                            // Nope select the row under the mouse
                            SelectRowAt(position, GetModifierState());
                        }
                        // If there is a selection after all this, we can start drag drop
                        if (GetSelectedItems().Any())
                        {
                            // The selected items go into the data object as an ArrayList.
                            // DoDragDrop returns only when the drop ends, so the completed action
                            // runs after it.
                            var dataObject = new DataObject();
                            var dragItems = new ArrayList();
                            foreach (var item in GetSelectedItems())
                            {
                                dragItems.Add(item);
                            }
                            dataObject.SetData(dragItems);
                            GetDragStartingAction()?.Invoke(dataObject);
                            DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);
                            GetDragCompletedAction()?.Invoke();
                        }
                    }
                }
            }
            else
            {
                UpdateHover(position);
            }
            // The tooltip is updated on every move while no column is being resized.
            UpdateToolTip(position);
        }
        else
        {
            // See if we are resizing a column
            var delta = position.X - resizeStartX;
            var width = resizeStartWidth + delta;
            // Width is clamped to 25..1000 and then truncated to an int when stored.
            NumberUtil.MakeBetween(ref width, 25d, 1000d);
            if (columns[resizingColumn].GetWidth() != width)
            {
                columns[resizingColumn].SetWidth((int)width);
            }
            // Every move during a resize recalculates layout and refreshes the scroll bars,
            // measure and arrange.
            Recalculate();
            ScrollOwner.InvalidateScrollInfo();
            InvalidateMeasure();
            InvalidateArrange();
        }
    }
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        // Capture is released on any button release, whether or not a resize was running.
        ReleaseMouseCapture();
        var position = e.GetPosition(this);
        var resizeColumn = GetResizeColumnAt(position);
        var headerColumn = GetHeaderColumnAt(position);
        if (e.ChangedButton == MouseButton.Left)
        {
            if (resizingColumn > -1)
            {
                resizingColumn = -1;
                resizeStartX = 0;
                resizeStartWidth = 0;
            }
            else if (CanSort() && !columnAutoFitted && headerColumn > -1 && resizeColumn == -1)
            {
                var column = Columns[headerColumn];
                var sortedColumn = GetSortedColumn();
                if (sortedColumn != null && !ReferenceEquals(sortedColumn, column))
                {
                    sortedColumn.SetSortDirection(null);
                }
                if (!column.GetSortDirection().HasValue)
                {
                    column.SetSortDirection(ListSortDirection.Ascending);
                }
                else
                {
                    column.SetSortDirection(column.GetSortDirection() == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
                }
                SortByColumn(column);
            }
            else if (!doubleClickHandled)
            {
                SelectRowAt(position, GetModifierState());
                // Do callback (this might fire an event for clients to act upon)
                var cellColumn = GetColumnAt(position.X);
                // With a cell click action and a column hit, the row click action is skipped. The
                // state resets are repeated here because the early return skips the common tail.
                if (cellColumn > -1 && GetCellClickAction() != null)
                {
                    GetCellClickAction()(GetSelectedIndex(), cellColumn);
                    columnAutoFitted = false;
                    dragStartPoint = null;
                    base.OnMouseUp(e);
                    return;
                }
                GetRowClickAction()?.Invoke(GetSelectedIndex());
            }
            columnAutoFitted = false;
        }
        else if (e.ChangedButton == MouseButton.Right)
        {
            SelectRowAt(position, GetModifierState());
            GetRowClickAction()?.Invoke(GetSelectedIndex());
            // The menu opens only if the selected item is in selectedItems. A fixed context menu
            // wins over the provider.
            if (GetSelectedIndex() > -1 && GetSelectedItems().Contains(GetSelectedItem()))
            {
                var menu = GetContextMenu() ?? GetContextMenuProvider()?.Invoke(GetSelectedIndex());
                if (menu != null)
                {
                    menu.IsOpen = true;
                }
            }
        }
        dragStartPoint = null;
        base.OnMouseUp(e);
    }
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        HideToolTip();
        if (hoverRow > -1)
        {
            hoverRow = -1;
            InvalidateVisual();
        }
        base.OnMouseLeave(e);
    }
    /// <summary>
    /// Clamps offsets so the view never runs past the end: with extent height 500, viewport 200 and
    /// offset 400, the vertical offset becomes 300.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        viewport = availableSize;
        UpdateExtent();
        var viewportWidth = ViewportWidth;
        if (viewportWidth >= extent.Width)
        {
            SetHorizontalOffset(0);
        }
        else if (offset.X + viewportWidth >= extent.Width)
        {
            SetHorizontalOffset(extent.Width - viewportWidth);
        }
        var viewportHeight = ViewportHeight;
        if (viewportHeight >= extent.Height)
        {
            SetVerticalOffset(0);
        }
        else if (offset.Y + viewportHeight >= extent.Height)
        {
            SetVerticalOffset(extent.Height - viewportHeight);
        }
        UpdateVisibleRange();
        return base.MeasureOverride(availableSize);
    }
    protected override Size ArrangeOverride(Size finalSize)
    {
        Recalculate();
        ScrollOwner.InvalidateScrollInfo();
        return base.ArrangeOverride(finalSize);
    }
    #endregion
    #region IScrollInfo Members
    public void SetHorizontalOffset(double offset)
    {
        SetScrollOffset(offset, this.offset.Y);
    }
    public void SetVerticalOffset(double offset)
    {
        SetScrollOffset(this.offset.X, offset);
    }
    /// <summary>
    /// Returns the rectangle unchanged, so the owner is never scrolled to show a child.
    /// </summary>
    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        return rectangle;
    }
    #region IScrollInfo - Properties
    public bool CanVerticallyScroll { get; set; }
    public bool CanHorizontallyScroll { get; set; }
    public double ExtentWidth
    {
        get
        {
            return extent.Width;
        }
    }
    public double ExtentHeight
    {
        get
        {
            return extent.Height;
        }
    }
    public double ViewportWidth
    {
        get
        {
            return viewport.Width;
        }
    }
    public double ViewportHeight
    {
        get
        {
            return viewport.Height;
        }
    }
    public double HorizontalOffset
    {
        get
        {
            return offset.X;
        }
    }
    public double VerticalOffset
    {
        get
        {
            return offset.Y;
        }
    }
    public ScrollViewer ScrollOwner { get; set; }
    #endregion
    #region IScrollInfo - Methods
    /// <summary>
    /// Line steps are one row vertically and 10 pixels horizontally. Wheel steps are 6 rows or 30
    /// pixels, and page steps are one viewport.
    /// </summary>
    public void LineDown()
    {
        SetVerticalOffset(VerticalOffset + GetRowHeight());
    }
    public void LineLeft()
    {
        SetHorizontalOffset(HorizontalOffset - 10);
    }
    public void LineRight()
    {
        SetHorizontalOffset(HorizontalOffset + 10);
    }
    public void LineUp()
    {
        SetVerticalOffset(VerticalOffset - GetRowHeight());
    }
    /// <summary>
    /// In hover mode, scrolling moves rows under a still pointer, so the row now beneath it is
    /// selected.
    /// </summary>
    public void MouseWheelDown()
    {
        SetVerticalOffset(VerticalOffset + GetRowHeight() * 6);
        var position = Mouse.GetPosition(this);
        if (GetSelectionMode() == GridSelectionMode.Hover)
        {
            SelectRowAt(position, GetModifierState());
        }
    }
    public void MouseWheelLeft()
    {
        SetHorizontalOffset(HorizontalOffset - 30);
    }
    public void MouseWheelRight()
    {
        SetHorizontalOffset(HorizontalOffset + 30);
    }
    public void MouseWheelUp()
    {
        SetVerticalOffset(VerticalOffset - GetRowHeight() * 6);
        var position = Mouse.GetPosition(this);
        if (GetSelectionMode() == GridSelectionMode.Hover)
        {
            SelectRowAt(position, GetModifierState());
        }
    }
    public void PageDown()
    {
        SetVerticalOffset(VerticalOffset + ViewportHeight);
    }
    public void PageLeft()
    {
        SetHorizontalOffset(HorizontalOffset - ViewportWidth);
    }
    public void PageRight()
    {
        SetHorizontalOffset(HorizontalOffset + ViewportWidth);
    }
    public void PageUp()
    {
        SetVerticalOffset(VerticalOffset - ViewportHeight);
    }
    #endregion
    #endregion
}
