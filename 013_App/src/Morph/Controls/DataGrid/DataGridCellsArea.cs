/*
 * Draws a scrollable, virtualized grid of cells, column headers and optional row numbers straight
 * into a DrawingContext, taking each cell's text, alignment and colors from host callbacks instead
 * of storing data. It implements IScrollInfo itself: offset, extent and viewport live in private
 * fields, every offset change goes through SetScrollOffset, which clamps it, snaps the vertical
 * part to a row boundary and recomputes the first and last visible row and column that OnRender
 * loops over. Mouse and keyboard handlers keep the active cell, the sorted set of selected columns
 * and column-resize or drag state, and report changes through the callback properties. Column drag
 * and drop inside the same grid shows an insertion adorner and auto-scrolls near the edges with a
 * timer. A static constructor measures text truncation length and line height once for the default
 * font.
 */
#region -- Using declarations ------------------

using Morph.Adorners;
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
using Morph.CSContracts.Util;
using Morph.Controls;
using Morph.Util;

#endregion

namespace Morph.Controls.DataGrid
{
    /// <summary>
    /// Data grid control with cell selection based solely on WPF's drawing context
    /// to maximize drawing performance even for large data sets.
    /// <para />
    /// This is the container that renders the grid (columns and cells) and supports the
    /// virtualizing scroll infrastructure. Its parent, DataGridContainer, is responsible for
    /// rendering and synchronizing the row header and the column header at the side and top
    /// of the grid so it looks like one grid with headers.
    /// </summary>
    internal class DataGridCellsArea : Canvas, IScrollInfo
    {
        /// <summary>
        /// Number of characters treated as filling 1000 units of width; FormatText scales it by the
        /// column width to cut long strings before they are measured. The static constructor
        /// replaces the initial 1000 with a value measured for the default font.
        /// </summary>
        public static int TextTruncationLength { get; set; } = 1000;
        public const string DefaultFontName = "Segoe UI";
        public const int DefaultFontSize = 11;
        /// <summary>
        /// Rows moved per mouse wheel step; with the default row height of 19 one step moves 114
        /// units.
        /// </summary>
        private const int MouseWheelScrollRowCount = 6;
        /// <summary>
        /// Horizontal step in units for LineLeft, LineRight and for each auto-scroll timer tick
        /// during a column drag.
        /// </summary>
        private const int HorizontalLineScrollAmout = 10;

        /// <summary>
        /// Column definitions; their widths, summed after the row header width, drive every
        /// horizontal position in this class.
        /// </summary>
        private DataGridColumnCollection _columns;
        /// <summary>
        /// Height of one data row; HeaderHeight returns the same value, so the header row is
        /// exactly one row tall.
        /// </summary>
        private double _rowHeight;
        /// <summary>
        /// Width of the row number column, 0 while ShowRowHeaders is off; every content X
        /// coordinate of a column starts after it.
        /// </summary>
        private double _rowHeaderWidth;
        /// <summary>
        /// Backing field for RowCount; GetRowHeaderWidth reads it directly to size the row number
        /// column.
        /// </summary>
        private int _rowCount;

        // Scroll data.
        private Point _offset = new Point(0, 0);
        /// <summary>
        /// Scrollable content size: all column widths plus the row header width, and RowCount rows
        /// plus the header height (0 when there are no columns). The _offset declared above is kept
        /// within extent minus viewport by SetScrollOffset, with its Y part on a row boundary.
        /// </summary>
        private Size _extent = new Size(0, 0);
        /// <summary>
        /// Size last handed to MeasureOverride; the ViewportWidth and ViewportHeight properties
        /// read it.
        /// </summary>
        private Size _viewport = new Size(0, 0);

        // Column resizing.
        private int _resizeColumn = -1;
        /// <summary>
        /// Width of the resized column when the drag began; the live width is this plus the
        /// pointer's travel since _resizeStartX. _resizeColumn above stays -1 whenever no resize is
        /// in progress.
        /// </summary>
        private double _resizeSaveWidth;
        /// <summary>
        /// Pointer X, in viewport coordinates, at the press on a column splitter.
        /// </summary>
        private double _resizeStartX;

        // Column clicking.
        private int _clickColumn = -1;
        /// <summary>
        /// Anchor column for SHIFT range selection by mouse or keyboard; -1 means no anchor, so the
        /// next SHIFT action starts from the clicked or active column. _clickColumn above records
        /// the header pressed on mouse down so mouse up can report it as a click.
        /// </summary>
        private int _selectionStartColumn = -1;

        // Context menu.
        private ContextMenu _columnContextMenu;

        // Virtualization data.
        private int _visibleRowCount;
        /// <summary>
        /// Number of columns touching the viewport, computed as last minus first plus one.
        /// </summary>
        private int _visibleColumnCount;
        /// <summary>
        /// Index of the first row drawn: floor of VerticalOffset divided by RowHeight, clamped to
        /// RowCount - 1, so -1 when there are no rows.
        /// </summary>
        private int _firstVisibleRow;
        /// <summary>
        /// Inclusive index of the last row drawn, one past the rows that fit fully so a partial row
        /// at the bottom is painted; clamped to RowCount - 1, and a negative value tells OnRender
        /// to skip the cell loop.
        /// </summary>
        private int _lastVisibleRow;
        /// <summary>
        /// Index of the column at the viewport's left edge, found with the clamping column lookup
        /// so it is 0 when the edge lies in the row header.
        /// </summary>
        private int _firstVisibleColumn;
        /// <summary>
        /// Index of the column at the viewport's right edge; when content is narrower than the
        /// viewport it is the last column.
        /// </summary>
        private int _lastVisibleColumn;

        // Start position to detect drag gestures.
        private Point? _ptStartMove;

        // Data grid hosting this container.
        private DataGridControl _dataGrid;

        // Automatic scrolling when dragging near the edge.
        private DispatcherTimer _timerAutoScroll;
        /// <summary>
        /// -1 scrolls left, +1 right, 0 holds still; OnDragOver sets it and each timer tick reads
        /// it.
        /// </summary>
        private int _autoScrollDirection;
        /// <summary>
        /// Width in units of the strips at the left and right viewport edges where a column drag
        /// starts auto-scrolling.
        /// </summary>
        private const int AutoScrollOffset = 30;

        // Column menu.
        private bool _isMenuHovered;
        /// <summary>
        /// Column whose header the pointer is over while HasColumnHoverMenu is on; OnRender draws
        /// the menu button only for this column, -1 for none. _isMenuHovered above is true when the
        /// pointer is on the button itself.
        /// </summary>
        private int _hoveredMenuColumn = -1;
        /// <summary>
        /// Gap in units around the header menu button and the arrow glyph.
        /// </summary>
        public const int ColumnMenuMargin = 4;

        /// <summary>
        /// Behavior and appearance options.
        /// </summary>
        public bool AllowColumnSelection { get; set; }

        /// <summary>
        /// Lets selected columns be dragged from OnMouseMove; a drag also needs HasSelectedColumns,
        /// i.e. an active header rather than an active cell.
        /// </summary>
        public bool AllowColumnDrag { get; set; }

        /// <summary>
        /// Adds a numbered column at the left. CalculateExtent reads it, so a change needs Update
        /// or a layout pass before sizes and hit tests follow.
        /// </summary>
        public bool ShowRowHeaders { get; set; }

        /// <summary>
        /// Draws a dashed SelectedCellPen border around the active cell, or around the active
        /// header when no row is active.
        /// </summary>
        public bool ShowActiveRectangle { get; set; }

        /// <summary>
        /// Draws fixed grid lines along the top and left edges and moves header rectangles and the
        /// top-left corner down and right by one unit.
        /// </summary>
        public bool ShowTopLeftGridLines { get; set; }

        /// <summary>
        /// Puts a checkbox into column 0 of every row; its state comes from IsRowCheckedCallback
        /// and clicks go to RowCheckedChangedCallback.
        /// </summary>
        public bool HasCheckBoxes { get; set; }

        /// <summary>
        /// Shows a menu button on the right of the hovered header, whose click opens
        /// ColumnContextMenu; the arrow glyph then moves to the header's left side.
        /// </summary>
        public bool HasColumnHoverMenu { get; set; }

        /// <summary>
        /// Callbacks.
        /// </summary>
        public Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> GetCellTextAlignmentColorCallback { get; set; }

        /// <summary>
        /// Takes column then row, like GetCellTextAlignmentColorCallback, whose tuple supplies the
        /// cell text, alignment, background brush and text brush; true draws the cell text bold.
        /// </summary>
        public Func<int, int, bool> GetFontBoldCallback { get; set; }

        /// <summary>
        /// Header text brush per column; when set it is used for every header, selected or not, in
        /// place of the built-in header brushes.
        /// </summary>
        public Func<int, Brush> GetColumnHeaderTextColorCallback { get; set; }

        /// <summary>
        /// Called with column and new width on every pointer move during a resize, and from
        /// FitColumn when a width changes.
        /// </summary>
        public Action<int, int> ColumnResizingCallback { get; set; }

        /// <summary>
        /// Called once on the left button release that ends a resize, with the final stored width.
        /// </summary>
        public Action<int, int> ColumnResizedCallback { get; set; }

        /// <summary>
        /// Called with column and row before a press would move the active cell; returning false
        /// cancels the press. It is asked only when columns exist and the target differs from the
        /// current active cell.
        /// </summary>
        public Func<int, int, bool> SelectionChangingCallback { get; set; }

        /// <summary>
        /// Raised after ActiveRow or ActiveColumn changes through mouse, keyboard or
        /// ActivateColumnAndRow.
        /// </summary>
        public Action ActiveCellChangedCallback { get; set; }

        /// <summary>
        /// Raised after SelectedColumns changes or, from the keyboard, after the active column
        /// moves.
        /// </summary>
        public Action SelectedColumnsChangedCallback { get; set; }

        /// <summary>
        /// Raised on left button release for the header pressed on mouse down, unless the press
        /// started a resize or opened the hover menu.
        /// </summary>
        public Action<int> ColumnClickCallback { get; set; }

        /// <summary>
        /// Raised on a double click when the first click left a header active and the pointer is
        /// not over the menu button.
        /// </summary>
        public Action<int> ColumnDoubleClickCallback { get; set; }

        /// <summary>
        /// Raised on SPACE without CTRL while a data cell is active.
        /// </summary>
        public Action CellClickCallback { get; set; }

        /// <summary>
        /// Raised on a double click that neither hits a splitter nor qualifies as a header double
        /// click.
        /// </summary>
        public Action CellDoubleClickCallback { get; set; }

        /// <summary>
        /// Receives the selected column indices in ascending order and returns extra objects for
        /// the drag DataObject; a Tuple&lt;string, object&gt; is stored under Item1 as the format
        /// name, anything else under its own type.
        /// </summary>
        public Func<List<int>, IEnumerable> GetColumnsDragObjectsCallback { get; set; }

        /// <summary>
        /// Receives the dropped columns and the index of the column they should follow; -1 means in
        /// front of the first column.
        /// </summary>
        public Action<List<DataGridColumn>, int> ColumnsDropCallback { get; set; }

        /// <summary>
        /// Runs just before the blocking DoDragDrop call; ColumnsDragCompletedCallback runs right
        /// after it returns.
        /// </summary>
        public Action ColumnsDragStartingCallback { get; set; }

        public Action ColumnsDragCompletedCallback { get; set; }

        /// <summary>
        /// Checked state of a row's checkbox; without it every box is drawn empty.
        /// </summary>
        public Func<int, bool> IsRowCheckedCallback { get; set; }

        /// <summary>
        /// Receives the row whose checkbox was clicked; the control redraws afterwards but keeps no
        /// checked state itself.
        /// </summary>
        public Action<int> RowCheckedChangedCallback { get; set; }

        /// <summary>
        /// Called for each drawn cell after its optional callback background and before its text,
        /// so the host can paint extra background inside the cell rectangle.
        /// </summary>
        public Action<DrawingContext, int, int, Rect> RenderCellBackgroundCallback { get; set; }

        /// <summary>
        /// Selection state.
        /// </summary>
        public int ActiveRow { get; set; }

        /// <summary>
        /// -1 when no column is active. With ActiveRow -1 and a column set, the header itself is
        /// active, which is the column-selection mode used by highlighting, dragging and column
        /// menus.
        /// </summary>
        public int ActiveColumn { get; set; }

        /// <summary>
        /// Selected column indices in ascending order. OnRender highlights them only while
        /// ActiveRow is -1; in cell mode mouse and keyboard code keep the active cell's column
        /// here.
        /// </summary>
        public SortedSet<int> SelectedColumns { get; set; }

        /// <summary>
        /// Cell menu.
        /// </summary>
        public ContextMenu CellContextMenu { get; set; }

        /// <summary>
        /// Default font settings.
        /// </summary>
        public string FontName { get; set; } = DefaultFontName;

        /// <summary>
        /// Used for all text measurement; the constructor derives the row height once as FontSize +
        /// 8.
        /// </summary>
        public int FontSize { get; set; } = DefaultFontSize;

        /// <summary>
        /// Colors.
        /// </summary>
        private Color _backColor;
        /// <summary>
        /// Each color has a matching public property whose setter also rebuilds the cached brush
        /// below.
        /// </summary>
        private Color _cellBackColor;
        private Color _cellTextColor;
        private Color _headerTextColor;
        private Color _headerBackColor;
        private Color _gridLineColor;
        private Color _hoverBackColor;
        private Color _glyphColor;
        private Color _activeColumnBackColor;
        private Color _selectedColumnBackColor;
        private Color _activeCellBackColor;
        private Color _selectedCellBackColor;
        private Color _selectedHeaderTextColor;
        private Color _selectedCellTextColor;

        /// <summary>
        /// Brushes and pens are cached for performance.
        /// </summary>
        private Brush _backBrush;
        /// <summary>
        /// Brushes are replaced, never changed, by the color setters; they are frozen, so they can
        /// be reused on every render without change notifications.
        /// </summary>
        private Brush _cellBackBrush;
        private Brush _cellTextBrush;
        private Brush _headerTextBrush;
        private Brush _headerBackBrush;
        private Brush _gridLineBrush;
        private Brush _hoverBackBrush;
        private Brush _glyphBrush;
        private Brush _activeColumnBackBrush;
        private Brush _selectedColumnBackBrush;
        private Brush _activeCellBackBrush;
        private Brush _selectedCellBackBrush;
        private Brush _selectedHeaderTextBrush;
        private Brush _selectedCellTextBrush;
        /// <summary>
        /// Built lazily from a resource by the SelectedCellPen property.
        /// </summary>
        private Pen _selectedCellPen;
        /// <summary>
        /// One-unit pen for all grid lines, rebuilt by the GridLineColor setter.
        /// </summary>
        private Pen _gridLinePen;
        /// <summary>
        /// One-unit pen for the checkbox outline and check mark, rebuilt by the GlyphColor setter.
        /// </summary>
        private Pen _glyphPen;

        /// <summary>
        /// Text font is cached.
        /// </summary>
        private Typeface _typeface;

        /// <summary>
        /// Drag and drop indicator.
        /// </summary>
        private VerticalInsertionAdorner _insertionAdorner;

        /// <summary>
        /// Message to display when there are no rows.
        /// </summary>
        public string NoDataMessage { get; set; } = "No data to display.";

        /// <summary>
        /// Images.
        /// </summary>
        public Lazy<ImageSource> ColumnMenuImage = new Lazy<ImageSource>(() => ResourceHelper.GetImageSource("ColumnMenu"));
        /// <summary>
        /// Shared shapes built on first use; RenderCheckBox clones them before setting a transform
        /// so the shared instances never carry a position.
        /// </summary>
        public Lazy<Geometry> CheckMarkGeometry = new Lazy<Geometry>(() => Geometry.Parse("M0,3 L2,5 L6,1 L6,2 L2,6 L0,4 Z"));
        public Lazy<Geometry> CheckBorderGeometry = new Lazy<Geometry>(() => Geometry.Parse("M0,0 L0,12 L12,12 L12,0 Z"));

        /// <summary>
        /// ToolTip for cell value display
        /// </summary>
        private ToolTip _toolTip = new ToolTip() { Placement = PlacementMode.Mouse };
        /// <summary>
        /// Cell whose tooltip was last evaluated; ShowToolTip works only when the hovered cell
        /// differs from it, so the tooltip is not reopened on every mouse move.
        /// </summary>
        private int _toolTipRow = -1;
        private int _toolTipColumn = -1;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DataGridCellsArea(DataGridControl dataGrid)
        {
            // Kept so the column collection gets its owner and so OnDragOver can reject columns
            // dragged from another grid.
            _dataGrid = dataGrid;
            _columns = new DataGridColumnCollection(_dataGrid);
            // Sets the field rather than RowHeight so no extent calculation runs before the object
            // is ready; with the default size 11 this gives 19, which is also the header height.
            _rowHeight = this.FontSize + 8;
            // Brushes must exist before any render; the colors come from FindResource, which
            // throws when a key cannot be resolved from here.
            InitializeAppearance();
            // Focus is needed to receive OnKeyDown; OnMouseDown takes it on every press.
            this.Focusable = true;
            this.FocusVisualStyle = null;
            // Grid lines are drawn one unit wide at half-unit coordinates, and pixel snapping
            // keeps them on single device pixels.
            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = true;
            TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);
            // -1 for both means neither a cell nor a header is active.
            this.ActiveRow = -1;
            this.ActiveColumn = -1;
            this.SelectedColumns = new SortedSet<int>();
            // ScrollOwner is set by the hosting ScrollViewer and is available by Loaded. Loaded
            // can fire again when the control re-enters the tree, so removing the handler first
            // keeps exactly one subscription.
            this.Loaded += (s1, e1) =>
            {
                this.ScrollOwner.ScrollChanged -= scrollOwner_ScrollChanged;
                this.ScrollOwner.ScrollChanged += scrollOwner_ScrollChanged;
            };

            // Ticks every 100 ms; OnDragOver starts or stops it, and OnDrop, OnDragLeave and
            // OnMouseUp stop it.
            _timerAutoScroll = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 100) };
            _timerAutoScroll.Tick += timerAutoScroll_Tick;
        }

        /// <summary>
        /// Redraws the content when the scroll owner scrolls.
        /// </summary>
        private void scrollOwner_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Offsets are owned here, but ScrollViewer raises ScrollChanged after rereading them,
            // which makes this the redraw point for scrollbar and wheel scrolling.
            this.InvalidateVisual();
        }

        /// <summary>
        /// Automatic scrolling right or left when dragging near side edge 
        /// </summary>
        private void timerAutoScroll_Tick(object sender, EventArgs e)
        {
            // The timer may keep running while the direction is 0 between drag events; no
            // scrolling happens then.
            if (_autoScrollDirection == 0)
            {
                return;
            }

            // Each tick moves 10 units in the drag direction; SetScrollOffset stops it at either
            // end of the content.
            SetHorizontalOffset(HorizontalOffset + _autoScrollDirection * HorizontalLineScrollAmout);
        }

        /// <summary>
        /// Triggers extent calculation and geometry update on the container.
        /// </summary>
        public void Update()
        {
            // Requires ScrollOwner to be set. InvalidateMeasure reruns MeasureOverride, which
            // clamps offsets to the new extent, and InvalidateScrollInfo makes the ScrollViewer
            // reread extent, viewport and offsets for its scrollbars.
            this.InvalidateArrange();
            this.InvalidateMeasure();
            this.ScrollOwner.InvalidateScrollInfo();
            // Recomputed at once so a render before the next layout pass already uses the new
            // visible range.
            CalculateExtentAndVisibleRange();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Reset grid.
        /// </summary>
        public void Clear(bool clearColumns = true, bool update = true)
        {
            // Goes through the property so extent and visible range follow the empty row count
            // immediately.
            this.RowCount = 0;

            if (clearColumns)
            {
                _columns.Clear();
            }

            // Both indices -1 and an empty selection means nothing is active or highlighted.
            this.ActiveColumn = -1;
            this.ActiveRow = -1;
            this.SelectedColumns.Clear();
            // Offsets reset through SetScrollOffset, which also recomputes the visible range.
            this.SetHorizontalOffset(0);
            this.SetVerticalOffset(0);
            // Drops any resize that was in progress, so a later mouse move does not keep resizing
            // a column.
            _resizeColumn = -1;

            // Passing false lets a caller batch several changes and run Update once afterwards.
            if (update)
            {
                Update();
            }
        }

        /// <summary>
        /// Column menu.
        /// </summary>
        public ContextMenu ColumnContextMenu
        {
            set
            {
                // Each assignment subscribes columnContextMenu_Closed on the new menu.
                _columnContextMenu = value;
                _columnContextMenu.Closed += columnContextMenu_Closed;
            }

            get
            {
                return _columnContextMenu;
            }
        }

        private void columnContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // The pointer may have moved while the menu was open, so hover state is rebuilt from
            // the current mouse position and the headers redrawn to match.
            if (this.HasColumnHoverMenu)
            {
                Point pt = Mouse.GetPosition(this);
                _hoveredMenuColumn = GetColumnHeaderIndex(pt);
                _isMenuHovered = _hoveredMenuColumn > -1 && GetHoveredMenuColumnIndex(pt) == _hoveredMenuColumn;
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Repaints the whole viewport in a fixed order: background, cells with their horizontal
        /// grid lines, top-left corner, column headers with vertical grid lines, header underline,
        /// then row numbers. Row numbers, drawn last, cover cells that are scrolled left beneath
        /// them. Only the row and column range from CalculateVisibleRange is visited, so cost
        /// follows the viewport size, not the data size.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            // Viewport filled with the back color first; any area right of the last column or
            // below the last row keeps this color.
            dc.DrawRectangle(_backBrush, null, new Rect(0, 0, this.ViewportWidth, this.ViewportHeight));

            double columnStart;

            // The no-data message depends on having no columns; with columns but no rows the
            // headers are still drawn. The message is laid out in the viewport width minus 10
            // units on each side.
            if (_columns.IsListNullOrEmpty())
            {
                // No data to display.
                FormattedText ft =
                    WpfUtil.FormatText(NoDataMessage, this.Typeface, this.FontSize, false, this.ViewportWidth - 20, this.ViewportHeight, TextAlignment.Center, _cellTextBrush);

                dc.DrawText(ft, new Point(10, 0));
                return;
            }

            // Viewport X of the first visible column: its content position, which includes the row
            // header width, minus the horizontal offset. With a 30-unit row header, column 0 at
            // 100 wide and offset 50, this is -20, so the column starts partly hidden.
            columnStart = GetColumnLocationByIndex(_firstVisibleColumn) - this.HorizontalOffset;
            double columnX = columnStart;

            // _lastVisibleRow is -1 when RowCount is 0, so the cell loop is skipped and only
            // headers follow.
            if (_lastVisibleRow >= 0)
            {
                // Right edge of the last visible column and height of the visible rows, each one
                // unit short so the fill stops before the last grid line.
                double width = GetColumnLocationByIndex(_lastVisibleColumn) + _columns[_lastVisibleColumn].Width - this.HorizontalOffset;
                double height = (_lastVisibleRow - _firstVisibleRow + 1) * this.RowHeight - 1;

                // Draw background for nonexisting rows.
                if (width > 0 && height > 0)
                {
                    dc.DrawRectangle(_cellBackBrush, null, new Rect(0, HeaderHeight, width, height));
                }

                // Loops column by column; columnX moves right only after all rows of a column are
                // drawn.
                for (int col = _firstVisibleColumn; col <= _lastVisibleColumn; col++)
                {
                    for (int row = _firstVisibleRow; row <= _lastVisibleRow; row++)
                    {
                        // Get text alignment, color and bold.
                        Tuple<string, TextAlignment, Brush, Brush> cellProperties;
                        // Without the callback every cell gets empty text and left alignment, so
                        // only backgrounds and grid lines appear.
                        if (this.GetCellTextAlignmentColorCallback != null)
                        {
                            cellProperties = this.GetCellTextAlignmentColorCallback.Invoke(col, row);
                        }
                        else
                        {
                            cellProperties = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
                        }

                        bool fontIsBold = false;

                        if (this.GetFontBoldCallback != null)
                        {
                            fontIsBold = this.GetFontBoldCallback.Invoke(col, row);
                        }

                        // Row top in viewport coordinates. Because VerticalOffset is always a
                        // whole number of rows, the first visible row starts right below the
                        // header; with height 19, row 12 and offset 190 this gives 228 + 19 - 190
                        // = 57.
                        double rowY = (row * this.RowHeight) + this.HeaderHeight - this.VerticalOffset;
                        // GetCellRect keeps one unit free on the right and bottom for grid lines.
                        Rect cellRect = GetCellRect(columnX, rowY, _columns[col].Width, this.RowHeight);

                        bool hasCheckBox = ColumnHasCheckBox(col);
                        // In column 0 with checkboxes the text moves 17 units right, past the box.
                        int baseColumnAdjust = hasCheckBox ? 17 : 0;

                        bool isActiveCell = col == this.ActiveColumn && row == this.ActiveRow;

                        // Selected-column highlighting applies only in column-selection mode, i.e.
                        // with no active row, and then covers every visible cell of each selected
                        // column.
                        bool isSelectedCell = this.SelectedColumns.Contains(col) && this.ActiveRow == -1;

                        // Plain cell: optional callback background, host background hook, then
                        // text in the callback brush or the default cell text brush.
                        if (!(isActiveCell || isSelectedCell))
                        {
                            if (cellProperties.Item3 != null)
                            {
                                dc.DrawRectangle(cellProperties.Item3, null, cellRect);
                            }
                            this.RenderCellBackgroundCallback?.Invoke(dc, col, row, cellRect);

                            var textColor = cellProperties.Item4 == null ? _cellTextBrush : cellProperties.Item4;
                            // Text width is the column width minus 4 units of padding minus the
                            // checkbox shift; FormatText returns null for empty text or a too
                            // narrow column and nothing is drawn.
                            FormattedText ft = FormatText(cellProperties.Item1, fontIsBold, _columns[col].Width - 4 - baseColumnAdjust, this.RowHeight - 1, cellProperties.Item2, textColor);

                            if (ft != null)
                            {
                                // Centers one line vertically with the static TextLineHeight; with
                                // row height 19 and a line height of 15 the text starts 2 units
                                // below the row top.
                                double yOffset = rowY + (this.RowHeight - TextLineHeight) / 2;
                                dc.DrawText(ft, new Point(columnX + 1.5 + baseColumnAdjust, yOffset));
                            }
                        }
                        else
                        {
                            // Active or selected cell: an own highlight background if configured,
                            // otherwise the callback's background.
                            Brush backBrush = null;

                            if (isActiveCell)
                            {
                                // A Transparent highlight color, which InitializeAppearance sets
                                // by default, means no own highlight, so the active cell keeps the
                                // host's background unless a color is assigned.
                                backBrush = _activeCellBackColor != Colors.Transparent ? _activeCellBackBrush :
                                    cellProperties.Item3;
                            }
                            else if (isSelectedCell)
                            {
                                backBrush = _selectedCellBackColor != Colors.Transparent ? _selectedCellBackBrush :
                                    cellProperties.Item3;
                            }

                            if (backBrush != null)
                            {
                                dc.DrawRectangle(backBrush, null, cellRect);
                            }
                            this.RenderCellBackgroundCallback?.Invoke(dc, col, row, cellRect);

                            // A text brush from the host still wins; otherwise the selected-cell
                            // text brush is used.
                            var textColor = cellProperties.Item4 == null ? _selectedCellTextBrush : cellProperties.Item4;
                            FormattedText ft = FormatText(cellProperties.Item1, fontIsBold, _columns[col].Width - 4 - baseColumnAdjust, this.RowHeight - 1, cellProperties.Item2, textColor);

                            if (ft != null)
                            {
                                double yOffset = rowY + (this.RowHeight - TextLineHeight) / 2;
                                dc.DrawText(ft, new Point(columnX + 1.5 + baseColumnAdjust, yOffset));
                            }

                            // GetSelectedCellBorderRect insets the rectangle by half a unit so the
                            // dashed one-unit pen lands on whole pixels.
                            if (this.ShowActiveRectangle && isActiveCell)
                            {
                                dc.DrawRectangle(null, SelectedCellPen,
                                    GetSelectedCellBorderRect(columnX, rowY, _columns[col].Width, this.RowHeight));
                            }
                        }

                        // Drawn after the text and background so the box stays on top.
                        if (hasCheckBox)
                        {
                            RenderCheckBox(dc, columnX, rowY, row);
                        }

                        // rowY now holds the bottom of the row; the grid line sits half a unit
                        // above it, inside the unit GetCellRect left free.
                        rowY += this.RowHeight;

                        // The horizontal line spans the full content width, so drawing it only
                        // while walking the first visible column yields one line per row.
                        if (col == _firstVisibleColumn)
                        {
                            dc.DrawLine(_gridLinePen, new Point(0, rowY - 0.5),
                                new Point(this.ExtentWidth - this.HorizontalOffset, rowY - 0.5));
                        }
                    }

                    // Columns are laid out without gaps; the grid line space lies inside each
                    // column's width.
                    columnX += _columns[col].Width;
                }
            }

            // Top left.
            int gridLineOffset = this.ShowTopLeftGridLines ? 1 : 0;

            // Fills the corner above the row numbers with the header background, one unit in from
            // the edges when fixed grid lines are drawn.
            if (this.ShowRowHeaders)
            {
                Rect topLeftRect = new Rect(gridLineOffset, gridLineOffset, _rowHeaderWidth, this.HeaderHeight - 1);
                dc.DrawRectangle(_headerBackBrush, null, topLeftRect);
            }

            // First vertical grid line.
            if (this.ShowTopLeftGridLines)
            {
                columnX++;

                // Vertical line on left side not scrolling with content.
                dc.DrawLine(_gridLinePen, new Point(0.5, 0), new Point(0.5, this.ExtentHeight - this.VerticalOffset - 1));

                // Horizontal line on top not scrolling with content.
                dc.DrawLine(_gridLinePen, new Point(0, 0.5), new Point(this.ExtentWidth - this.HorizontalOffset, 0.5));
            }

            // The header pass walks the columns again from columnStart, independent of the X
            // reached by the cell loop.
            double columnHeaderX = columnStart;
            for (int col = _firstVisibleColumn; col <= _lastVisibleColumn; col++)
            {
                // The active-header look needs AllowColumnSelection and no active row; the
                // selected look only needs no active row.
                bool isActiveColumn = this.AllowColumnSelection &&
                                      this.ActiveColumn == col &&
                                      this.ActiveRow == -1;

                bool isSelectedColumn = this.SelectedColumns.Contains(col) &&
                                        this.ActiveRow == -1;

                Brush backBrush = null;

                // Priority is active, then selected, then the normal header background.
                if (isActiveColumn)
                {
                    backBrush = _activeColumnBackBrush;
                }
                else if (isSelectedColumn)
                {
                    backBrush = _selectedColumnBackBrush;
                }
                else
                {
                    backBrush = _headerBackBrush;
                }

                // Header rectangle width is truncated to whole units; the height stops one unit
                // above the underline.
                Rect columnHeaderRect = new Rect(columnHeaderX, ShowTopLeftGridLines ? 1 : 0,
                        (int)_columns[col].Width, this.HeaderHeight - 1);

                dc.DrawRectangle(backBrush, null, columnHeaderRect);

                // Column name.
                Brush textBrush = null;

                // A header color callback overrides the selection-dependent text brushes for every
                // header.
                if (GetColumnHeaderTextColorCallback != null)
                {
                    textBrush = GetColumnHeaderTextColorCallback.Invoke(col);
                }
                else if (isActiveColumn | isSelectedColumn)
                {
                    textBrush = _selectedHeaderTextBrush;
                }
                else
                {
                    textBrush = _headerTextBrush;
                }

                // Section: Draw glyph geometry.
                double contentAdjustLeft = 0;
                // Arrow glyph cloned from the shared DataGridColumn geometries. With the hover
                // menu on it sits at the header's left after the margin, otherwise it is
                // right-aligned with one margin of space.
                if (_columns[col].AdditionalContentType != DataGridAdditionalContentType.None)
                {
                    Geometry geometry = _columns[col].AdditionalContentType == DataGridAdditionalContentType.ArrowUp ?
                        DataGridColumn.ArrowUpGeometry.Value.Clone() : DataGridColumn.ArrowDownGeometry.Value.Clone();

                    double xOffset = this.HasColumnHoverMenu ? columnHeaderX + ColumnMenuMargin :
                        columnHeaderX + _columns[col].Width - (geometry.Bounds.Width + ColumnMenuMargin);

                    // Centered vertically in the header using the glyph's own bounds.
                    double yOffset = (this.HeaderHeight - geometry.Bounds.Height) / 2.0;
                    geometry.Transform = new TranslateTransform(xOffset, yOffset);

                    Brush fillBrush = _columns[col].AdditionalContentBrush ?? _glyphBrush;
                    dc.DrawGeometry(fillBrush, null, geometry);

                    // Reserves the glyph width plus 8 units, which the header text width then
                    // gives up.
                    contentAdjustLeft = geometry.Bounds.Width + 8;
                }

                // Section: Column highlighted.
                double highlightBasedOffset = 0;
                // Draws a one-unit-high band at the top of the header with the column's own pen;
                // the hover background below starts 2 units lower to leave it visible.
                if (_columns[col].AdditionalHighlightType != DataGridAdditionalHighlightType.None)
                {
                    dc.DrawLine(_columns[col].AdditionalHighlightPen, new Point(columnHeaderX, 1), new Point(columnHeaderX + _columns[col].Width, 1));
                    highlightBasedOffset = 2;
                }

                // Section: Column menu button
                double buttonBasedOffset = 0;
                // The button appears only on the hovered header. It reserves the image width plus
                // a margin on each side, so a 12-unit image takes 20 units at the header's right
                // end.
                if (this.HasColumnHoverMenu && _hoveredMenuColumn == col)
                {
                    ImageSource menuImage = ColumnMenuImage.Value;
                    buttonBasedOffset = (int)menuImage.Width + ColumnMenuMargin * 2;

                    // change background color on hover
                    if (_isMenuHovered)
                    {
                        // The hover background fills the reserved strip at the right end of the
                        // header, below any highlight band.
                        double yOffset = ShowTopLeftGridLines ? 1 : 0;
                        yOffset += highlightBasedOffset;

                        Rect rect = new Rect(columnHeaderX + _columns[col].Width - buttonBasedOffset, yOffset,
                            buttonBasedOffset, HeaderHeight - highlightBasedOffset - 1);

                        dc.DrawRectangle(_hoverBackBrush, null, rect);
                    }

                    // Image centered vertically, rounded up to a whole unit, and placed one margin
                    // in from the header's right edge.
                    double yMargin = Math.Ceiling((this.HeaderHeight - menuImage.Height) / 2);
                    double xMargin = columnHeaderX + _columns[col].Width - (menuImage.Width + ColumnMenuMargin);

                    dc.DrawImage(menuImage, new Rect(xMargin, yMargin, menuImage.Width, menuImage.Height));
                }
                // Section; Draw column name
                var text = _columns[col].Name;
                // Header text is bold, with its width reduced by the menu button, the glyph
                // reservation and one margin.
                FormattedText ft = FormatText(text, true,
                    _columns[col].Width - buttonBasedOffset - contentAdjustLeft - ColumnMenuMargin,
                    this.HeaderHeight - 1, TextAlignment.Left, textBrush);

                if (ft != null)
                {
                    // Text starts after the glyph only when the glyph is on the left, i.e. with
                    // the hover menu on; otherwise it starts 1.5 units in.
                    double xOffset = (this.HasColumnHoverMenu && _columns[col].AdditionalContentType != DataGridAdditionalContentType.None) ?
                        columnHeaderX + contentAdjustLeft : columnHeaderX + 1.5;

                    double yOffset = (this.HeaderHeight - TextLineHeight) / 2;

                    dc.DrawText(ft, new Point(xOffset, yOffset));

                    // The active header's dashed border is drawn only when header text was drawn,
                    // and starts below any highlight band.
                    if (this.ShowActiveRectangle && col == this.ActiveColumn && this.ActiveRow == -1)
                    {
                        dc.DrawRectangle(null, SelectedCellPen,
                            GetSelectedCellBorderRect(columnHeaderX, highlightBasedOffset,
                                _columns[col].Width, this.HeaderHeight - highlightBasedOffset));
                    }
                }

                // Vertical grid line at each visible column's right edge, half a unit inside it,
                // running from the top to the bottom of the content.
                columnHeaderX += _columns[col].Width;
                dc.DrawLine(_gridLinePen, new Point(columnHeaderX - 0.5, 0),
                    new Point(columnHeaderX - 0.5, this.ExtentHeight - this.VerticalOffset - 1));
            }

            // Section: Draw underline
            dc.DrawLine(_gridLinePen, new Point(0, this.HeaderHeight - 0.5), new Point(this.ExtentWidth - this.HorizontalOffset, this.HeaderHeight - 0.5));

            // Row headers.
            if (this.ShowRowHeaders && _lastVisibleRow >= 0)
            {
                for (int row = _firstVisibleRow; row <= _lastVisibleRow; row++)
                {
                    double y = (row * this.RowHeight) + this.HeaderHeight - this.VerticalOffset;

                    Rect r = new Rect(gridLineOffset, y, _rowHeaderWidth, this.RowHeight - 1);

                    dc.DrawRectangle(_headerBackBrush, null, r);

                    // Row numbers are one-based and centered in the row header width; the cell
                    // text brush is not used here.
                    FormattedText ftRow = WpfUtil.FormatText((row + 1).ToString(), this.Typeface, this.FontSize, false, _rowHeaderWidth,
                        this.RowHeight - 1, TextAlignment.Center, _headerTextBrush);

                    double yOffset = y + (this.RowHeight - TextLineHeight) / 2;
                    dc.DrawText(ftRow, new Point(0, yOffset));
                    y += this.RowHeight;
                }

                // Vertical line after row header column.
                dc.DrawLine(_gridLinePen, new Point(_rowHeaderWidth - 0.5, 0),
                    new Point(_rowHeaderWidth - 0.5, this.ExtentHeight - this.VerticalOffset - 1));
            }
        }

        /// <summary>
        /// Draw checkbox.
        /// </summary>
        private void RenderCheckBox(DrawingContext dc, double x, double y, int row)
        {
            // Box.
            Geometry geo = CheckBorderGeometry.Value.Clone();
            // Centers the box vertically, rounded down to a whole unit; GetRenderBounds with a
            // null pen gives the geometry's own size. The half-unit shifts align the one-unit pen
            // with pixels.
            double yMargin = Math.Floor((this.RowHeight - geo.GetRenderBounds(null).Height) / 2);
            // The box sits 3.5 units from the column's left edge, inside the 17 units by which the
            // cell text is moved right.
            geo.Transform = new TranslateTransform(x + 3.5, y + yMargin - 0.5);
            dc.DrawGeometry(null, _glyphPen, geo);

            // Check.
            if (this.IsRowCheckedCallback != null && this.IsRowCheckedCallback.Invoke(row))
            {
                // The mark is drawn only when the callback reports the row as checked.
                geo = CheckMarkGeometry.Value.Clone();

                // The mark sits 3 units further right and down, inside the box.
                yMargin = yMargin + 3;
                geo.Transform = new TranslateTransform(x + 3.5 + 3, y + yMargin - 0.5);
                dc.DrawGeometry(_glyphBrush, _glyphPen, geo);
            }
        }

        /// <summary>
        /// Returns a formatted text element for a cell.
        /// </summary>
        /// <returns>can return null if text exceeds predefined length</returns>
        private FormattedText FormatText(string text, bool isFontBold, double w, double h, TextAlignment alignment, Brush textBrush)
        {
            // Empty or null text returns null, and every caller skips drawing then.
            if (string.IsNullOrEmpty(text))
                return null;

            // Character cap proportional to width; with TextTruncationLength 250 and a 120-unit
            // width the cap is 120 * 250 / 1000 = 30. Widths of only a few units can give 0, which
            // returns null.
            int textMaxLength = (int)w * TextTruncationLength / 1000;
            if (textMaxLength <= 0)
                return null; // resizing column can lead to max length 0

            // Cutting before measuring keeps very long strings from being laid out in full; the
            // remainder then goes through AbbreviateMultilineTextWithEllipsis and
            // WpfUtil.FormatText with the width and height limits.
            if (text.Length > textMaxLength)
                text = text.Substring(0, textMaxLength);

            return WpfUtil.FormatText(text.AbbreviateMultilineTextWithEllipsis(), this.Typeface, this.FontSize, isFontBold, w, h, alignment, textBrush);
        }

        private Rect GetCellRect(double x, double y, double w, double h)
        {
            // One unit narrower and shorter than the column slot, leaving the right and bottom
            // pixels for grid lines.
            return new Rect(x, y, w - 1, h - 1);
        }

        private Rect GetSelectedCellBorderRect(double x, double y, double w, double h)
        {
            Rect rect = GetCellRect(x, y, w, h);
            // Inflate by -0.5 moves each side in by half a unit: a 99 x 18 rectangle at (30, 19)
            // becomes 98 x 17 at (30.5, 19.5), which centers a one-unit pen on whole pixels.
            rect.Inflate(-0.5, -0.5);
            return rect;
        }

        /// <summary>
        /// Columns collection.
        /// </summary>
        public DataGridColumnCollection Columns
        {
            set
            {
                // Recomputes extent and visible range at once, but requests neither layout nor
                // redraw; Update does both.
                _columns = value;
                CalculateExtentAndVisibleRange();
            }

            get
            {
                return _columns;
            }
        }

        /// <summary>
        /// Row count.
        /// </summary>
        public int RowCount
        {
            set
            {
                // Recomputes extent and visible range, which also resizes the row header because
                // its width depends on the number of digits.
                _rowCount = value;
                CalculateExtentAndVisibleRange();
            }

            get
            {
                return _rowCount;
            }
        }

        /// <summary>
        /// Row height.
        /// </summary>
        public double RowHeight
        {
            set
            {
                // Recomputes extent and visible range; HeaderHeight follows since it returns this
                // value.
                _rowHeight = value;
                CalculateExtentAndVisibleRange();
            }

            get
            {
                return _rowHeight;
            }
        }

        /// <summary>
        /// Override a scroll position after recalculating extent and offset bounds.
        /// <para />
        /// Horizontal offset and vertical offset are sanitized to be inside
        /// the available extent that is being calculated according to the content.
        /// </summary>
        /// <param name="offsetX">horizontal offset (maybe out of bounds)</param>
        /// <param name="offsetY">vertical offset (maybe out of bounds)</param>
        public void SetScrollOffset(double offsetX, double offsetY)
        {
            // Each axis is processed only when the requested value differs from the current one,
            // so equal requests cause no relayout.
            bool changed = false;

            if (_offset.X != offsetX)
            {
                changed = true;
                // Negative values, or content that fits in the viewport, give 0; values past the
                // end give extent minus viewport. With extent width 1000 and viewport 400, a
                // request of 700 becomes 600.
                if (offsetX < 0 || _viewport.Width >= _extent.Width)
                {
                    offsetX = 0;
                }
                else if (offsetX + _viewport.Width >= _extent.Width)
                {
                    offsetX = _extent.Width - _viewport.Width;
                }

                _offset.X = offsetX;
            }

            if (_offset.Y != offsetY)
            {
                changed = true;
                if (offsetY < 0 || _viewport.Height >= _extent.Height)
                {
                    offsetY = 0;
                }
                else if (offsetY + _viewport.Height >= _extent.Height)
                {
                    offsetY = _extent.Height - _viewport.Height;
                }

                // Rounded up to a whole row: with RowHeight 19, 45 becomes ceiling(2.37) = 3 rows
                // = 57. OnRender and GetRowAndColumnByLocation rely on the first visible row
                // starting right below the header.
                _offset.Y = RowHeight * Math.Ceiling(offsetY / RowHeight);
            }

            if (changed)
            {
                // InvalidateArrange leads to ArrangeOverride, which reports the new offsets to the
                // ScrollViewer; the visible range is updated now for the next render.
                this.InvalidateArrange();
                CalculateExtentAndVisibleRange();
            }
        }

        /// <summary>
        /// Recalculate extent and redefine visible range.
        /// </summary>
        private void CalculateExtentAndVisibleRange()
        {
            // Order matters: CalculateExtent refreshes _rowHeaderWidth, which the column lookups
            // in CalculateVisibleRange use.
            CalculateExtent();
            CalculateVisibleRange();
        }

        /// <summary>
        /// Calculate size in pixel. The extent size is the size of grid's content, which needs to be scrolled.
        /// </summary>
        private void CalculateExtent()
        {
            // Row header width is recomputed from the current row count each time.
            _rowHeaderWidth = this.ShowRowHeaders ? GetRowHeaderWidth() : 0;
            // Height is 0 when there are no columns, even with rows, so vertical scrolling needs
            // at least one column.
            double h = _columns.Count > 0 ? this.RowCount * this.RowHeight + this.HeaderHeight : 0;
            _extent = new Size(GetTotalWidthOfColumns(), h);
        }

        /// <summary>
        /// Calculate visible range of columns and rows.
        /// </summary>
        private void CalculateVisibleRange()
        {
            // Rows that fit fully below the header: viewport 400, header 19, row 19 gives
            // floor(381 / 19) = 20.
            _visibleRowCount = (int)Math.Floor((this.ViewportHeight - this.HeaderHeight) / this.RowHeight);

            // With offset 190 the first row is 10 and the last is 30 inclusive, 21 rows, the extra
            // one covering a partial row at the bottom.
            _firstVisibleRow = (int)Math.Floor(this.VerticalOffset / this.RowHeight);
            _lastVisibleRow = _firstVisibleRow + _visibleRowCount;
            // With RowCount 0 both indices end at -1.
            if (_firstVisibleRow > this.RowCount - 1)
            {
                _firstVisibleRow = this.RowCount - 1;
            }

            if (_lastVisibleRow > this.RowCount - 1)
            {
                _lastVisibleRow = this.RowCount - 1;
            }

            // The clamping lookup yields 0 or the last index when the position lies in the row
            // header or beyond the content; the right edge is the viewport width past the offset
            // in content coordinates.
            _firstVisibleColumn = GetColumnIndexByLocation(this.HorizontalOffset, true);
            _lastVisibleColumn = GetColumnIndexByLocation(this.HorizontalOffset + this.ViewportWidth, true);
            _visibleColumnCount = _lastVisibleColumn - _firstVisibleColumn + 1;
        }

        /// <summary>
        /// Make sure that a cell is visible. Otherwise scroll it into the visible area (if necessary).
        /// </summary>
        public bool EnsureVisible(int column, int row)
        {
            // Returns true when any offset was set, letting callers skip their own redraw.
            bool isScrolled = false;

            // Column visible?
            if (column != -1)
            {
                // Column position in content coordinates, row header width included.
                double columnX = GetColumnLocationByIndex(column);
                double columnW = _columns[column].Width;

                // Left of current range?
                if (columnX < this.HorizontalOffset + _rowHeaderWidth)
                {
                    SetHorizontalOffset(columnX - _rowHeaderWidth);
                    isScrolled = true;
                }

                // Right of current range?
                if (columnX + columnW > this.HorizontalOffset + this.ViewportWidth)
                {
                    SetHorizontalOffset(columnX + columnW - this.ViewportWidth);
                    isScrolled = true;
                }
            }

            // Row visible?
            if (row != -1)
            {
                // Row top in content coordinates, header height included.
                double rowY = (row * this.RowHeight) + this.HeaderHeight;

                // Above current range?
                if (rowY < this.VerticalOffset + this.HeaderHeight)
                {
                    // The row becomes the first row under the header: the offset equals row times
                    // RowHeight.
                    SetVerticalOffset(rowY - this.HeaderHeight);
                    isScrolled = true;
                }

                // Below current range?
                if (rowY + this.HeaderHeight > this.VerticalOffset + this.ViewportHeight)
                {
                    SetVerticalOffset(rowY + this.HeaderHeight - this.ViewportHeight);
                    isScrolled = true;
                }
            }

            return isScrolled;
        }

        /// <summary>
        /// Get cell text for row and column.
        /// </summary>
        public string GetActiveCellText()
        {
            // Only a data cell has text: an active header (row -1), no active cell or no callback
            // gives null.
            if (this.GetCellTextAlignmentColorCallback != null && this.ActiveColumn > -1 && this.ActiveRow > -1)
            {
                return this.GetCellTextAlignmentColorCallback.Invoke(this.ActiveColumn, this.ActiveRow).Item1;
            }
            else
            {
                return null;
            }
        }

        public string GetActiveColumnName()
        {
            // Returns an empty string when no valid column is active.
            if (!_columns.IsListNullOrEmpty() && NumberUtil.IsBetween(this.ActiveColumn, 0, _columns.Count - 1))
            {
                return _columns[this.ActiveColumn].Name;
            }

            return string.Empty;
        }

        /// <summary>
        /// Count of actually visible rows.
        /// </summary>
        public int VisibleRowCount
        {
            get { return _visibleRowCount; }
        }

        /// <summary>
        /// Count of actually visible columns.
        /// </summary>
        public int VisibleColumnCount
        {
            get { return _visibleColumnCount; }
        }

        /// <summary>
        /// Index of first visible row (included).
        /// </summary>
        public int FirstVisibleRow
        {
            get { return _firstVisibleRow; }
        }

        /// <summary>
        /// Index of last visible row (included).
        /// </summary>
        public int LastVisibleRow
        {
            get { return _lastVisibleRow; }
        }

        /// <summary>
        /// Index of first visible column (included).
        /// </summary>
        public int FirstVisibleColumn
        {
            get { return _firstVisibleColumn; }
        }

        /// <summary>
        /// Index of last visible column (included).
        /// </summary>
        public int LastVisibleColumn
        {
            get { return _lastVisibleColumn; }
        }

        #region IScrollInfo implementation 

        /// <summary>
        /// Mesure frame width and height.
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // The viewport is the size offered by the parent ScrollViewer; extent is refreshed
            // first so the clamping below uses current content.
            _viewport = availableSize;
            CalculateExtent();

            // Keeps the offset valid after a resize: a viewport at least as wide as the content
            // resets to 0, one that now reaches past the end pulls back to extent minus viewport.
            double vw = this.ViewportWidth;
            if (vw >= _extent.Width)
            {
                SetHorizontalOffset(0);
            }
            else if (_offset.X + vw >= _extent.Width)
            {
                SetHorizontalOffset(_extent.Width - vw);
            }

            double vh = this.ViewportHeight;
            if (vh >= _extent.Height)
            {
                SetVerticalOffset(0);
            }
            else if (_offset.Y + vh >= _extent.Height)
            {
                SetVerticalOffset(_extent.Height - vh);
            }

            // Visible range is computed last, after the offsets have settled.
            CalculateVisibleRange();
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // After every arrange the ScrollViewer rereads extent, viewport and offsets; this is
            // how offset changes from SetScrollOffset reach the scrollbars.
            CalculateExtentAndVisibleRange();
            this.ScrollOwner.InvalidateScrollInfo();
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Also the entry the ScrollViewer uses when its scrollbar moves; the value is clamped by
        /// SetScrollOffset.
        /// </summary>
        public void SetHorizontalOffset(double offsetX)
        {
            this.SetScrollOffset(offsetX, _offset.Y);
        }

        /// <summary>
        /// Vertical requests are clamped and rounded up to a whole row by SetScrollOffset.
        /// </summary>
        public void SetVerticalOffset(double offsetY)
        {
            this.SetScrollOffset(_offset.X, offsetY);
        }

        /// <summary>
        /// Returns the rectangle unchanged, so requests to bring child content into view cause no
        /// scrolling here.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        /// <summary>
        /// Stored for the ScrollViewer; nothing in this class reads it.
        /// </summary>
        public bool CanVerticallyScroll { set; get; }

        public bool CanHorizontallyScroll { set; get; }

        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        public double ViewportWidth
        {
            get { return _viewport.Width; }
        }

        public double ViewportHeight
        {
            get { return _viewport.Height; }
        }

        public double HorizontalOffset
        {
            get { return _offset.X; }
        }

        public double VerticalOffset
        {
            get { return _offset.Y; }
        }

        /// <summary>
        /// Assigned by the hosting ScrollViewer; Update, ArrangeOverride, the resize path and the
        /// Loaded handler use it without a null check.
        /// </summary>
        public ScrollViewer ScrollOwner { set; get; }

        /// <summary>
        /// Moves one row down, subject to clamping.
        /// </summary>
        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + this.RowHeight);
        }

        /// <summary>
        /// Moves 10 units left, subject to clamping.
        /// </summary>
        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - HorizontalLineScrollAmout);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + HorizontalLineScrollAmout);
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - this.RowHeight);
        }

        /// <summary>
        /// Moves six rows down per wheel step.
        /// </summary>
        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + (this.RowHeight * MouseWheelScrollRowCount));
        }

        /// <summary>
        /// Horizontal wheel steps use a fixed 30 units, separate from the 10-unit line step.
        /// </summary>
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
            SetVerticalOffset(VerticalOffset - (this.RowHeight * MouseWheelScrollRowCount));
        }

        /// <summary>
        /// Moves by the full viewport height, header included, then rounds up to a row: from offset
        /// 0 with a 400-unit viewport and rows of 19, 400 becomes 418.
        /// </summary>
        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + this.ViewportHeight);
        }

        /// <summary>
        /// Moves one viewport width to the left.
        /// </summary>
        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - this.ViewportWidth);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + this.ViewportWidth);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - this.ViewportHeight);
        }

        #endregion

        #region Control events

        /// <summary>
        /// Manage user selection here.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Only left and right presses take part in selection; other buttons return before any
            // handling.
            if (!HelperUtil.IsOneOf(e.ChangedButton, new object[] { MouseButton.Left, MouseButton.Right }))
            {
                return;
            }

            // The veto check runs only when columns exist and a SelectionChangingCallback is set.
            if (_columns.IsListNullOrEmpty() == false && this.SelectionChangingCallback != null)
            {
                var pt = e.GetPosition(this);

                // A left press on a splitter starts a resize rather than a selection change, so
                // the callback is not asked.
                if (!(GetColumnHeaderEdgeIndex(pt) > -1 && e.ChangedButton == MouseButton.Left))
                {
                    GetRowAndColumnByLocation(pt.X, pt.Y, out int row, out int column);

                    // The callback is asked only for a different target; returning false marks the
                    // preview handled, which suppresses the bubbling MouseDown, so OnMouseDown
                    // does not run.
                    bool selectionChanged = (this.ActiveRow != row || this.ActiveColumn != column);
                    if (selectionChanged && this.SelectionChangingCallback.Invoke(column, row) == false)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            else
            {
                // Base preview handling runs only when no veto check applies.
                base.OnPreviewMouseDown(e);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Other buttons are ignored, as in the preview handler.
            if (!HelperUtil.IsOneOf(e.ChangedButton, new object[] { MouseButton.Left, MouseButton.Right }))
            {
                return;
            }

            // Takes keyboard focus so arrow keys work after a click.
            this.Focus();
            var pt = e.GetPosition(this);

            // Check mouse down on column header splitter.
            int columnBeforeEdgeDown = GetColumnHeaderEdgeIndex(pt);

            // Double clicks are handled first and end the method; the first click of the pair
            // already passed the normal path below, so the active cell is already set.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                // Double click on splitter fits column width.
                if (columnBeforeEdgeDown > -1)
                {
                    // Fits the column under the splitter to its content, then relays out.
                    FitColumn(columnBeforeEdgeDown);
                    this.Update();
                }
                else
                {
                    // A header double click needs an active header left by the first click, a
                    // callback, and the pointer off the menu button.
                    if (this.ActiveRow == -1 && this.ActiveColumn != -1 && this.ColumnDoubleClickCallback != null && !_isMenuHovered)
                    {
                        // Header double click.
                        this.ColumnDoubleClickCallback.Invoke(this.ActiveColumn);
                    }
                    else
                    {
                        this.CellDoubleClickCallback?.Invoke();
                    }
                }

                return;
            }

            // A left press on a splitter starts a resize; capturing the mouse keeps move events
            // coming outside the control until OnMouseUp releases it.
            if (columnBeforeEdgeDown > -1 && e.ChangedButton == MouseButton.Left)
            {
                // Start resizing.
                _resizeColumn = columnBeforeEdgeDown;
                _resizeStartX = pt.X;
                // The starting width is kept so each move computes the new width from the total
                // travel.
                _resizeSaveWidth = _columns[_resizeColumn].Width;

                // Capture mouse pointer for column resizing.
                this.CaptureMouse();
                return;
            }

            // We did no click on column header splitter. Check
            // if we clicked on a column (for sorting).
            if (ColumnClickCallback != null)
            {
                // Header index under the pointer, -1 below the header; it is recorded only when a
                // click callback exists.
                _clickColumn = GetColumnHeaderIndex(pt);
            }

            // Identify row and column where the user clicked.
            GetRowAndColumnByLocation(pt.X, pt.Y, out int row, out int column);

            // Compared before ActiveRow and ActiveColumn are overwritten, to decide which
            // callbacks to raise.
            bool indexChanged = this.ActiveRow != row || this.ActiveColumn != column;
            bool columnIndexChanged = false;

            // Distinguish column header and data area.
            if (row == -1)
            {
                // User clicked column header.

                if (HelperUtil.IsOneOf(Keyboard.Modifiers, new object[] { ModifierKeys.Control, ModifierKeys.Shift }))
                {
                    // User holds SHIFT or CONTROL keys.
                    if (Keyboard.Modifiers == ModifierKeys.Control && e.ChangedButton == MouseButton.Left)
                    {
                        // User holds CONTROL key, continuing a selection manually.
                        if (column > -1)
                        {
                            // CTRL with the left button toggles the clicked column and moves the
                            // anchor there; a CTRL click without a column clears the selection.
                            if (this.SelectedColumns.Contains(column))
                            {
                                this.SelectedColumns.Remove(column);
                            }
                            else
                            {
                                this.SelectedColumns.Add(column);
                            }

                            _selectionStartColumn = column;
                        }
                        else
                        {
                            this.SelectedColumns.Clear();
                        }

                        columnIndexChanged = true;
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        // User holds SHIFT key, scoping a selection from one column to the other
                        this.SelectedColumns.Clear();

                        // SHIFT selects from the anchor to the clicked column inclusive: anchor 2
                        // and click 5 gives 2, 3, 4, 5; click 0 gives 0, 1, 2. Without an anchor
                        // the clicked column becomes the anchor.
                        if (column > -1)
                        {
                            if (_selectionStartColumn == -1)
                            {
                                _selectionStartColumn = column;
                            }

                            if (column > _selectionStartColumn)
                            {
                                for (var col = _selectionStartColumn; col <= column; col++)
                                {
                                    this.SelectedColumns.Add(col);
                                }
                            }
                            else if (column < _selectionStartColumn)
                            {
                                for (var col = column; col <= _selectionStartColumn; col++)
                                {
                                    this.SelectedColumns.Add(col);
                                }
                            }
                            else
                            {
                                this.SelectedColumns.Add(column);
                            }
                        }

                        columnIndexChanged = true;
                    }
                }
                else if (e.ChangedButton == MouseButton.Left || this.SelectedColumns.Contains(column) == false)
                {
                    // User clicks without CONTROL or SHIFT key. Reset the
                    // multiselection, if necessary (right button keeps a selection that contains the column).
                    this.SelectedColumns.Clear();
                    // A plain click selects only the clicked column and makes it the anchor; a
                    // right click on an already selected column keeps the selection so a context
                    // menu acts on all of it.
                    if (column > -1)
                    {
                        this.SelectedColumns.Add(column);
                    }

                    _selectionStartColumn = column;
                    columnIndexChanged = true;
                }

                if (this.HasColumnHoverMenu)
                {
                    // Hover state is refreshed so the button highlight matches the pressed
                    // position.
                    _hoveredMenuColumn = GetColumnHeaderIndex(pt);
                    _isMenuHovered = _hoveredMenuColumn > -1 && GetHoveredMenuColumnIndex(pt) == _hoveredMenuColumn;
                }
            }
            else
            {
                // User clicked data area: simple click sets selection to one column.
                if (this.SelectedColumns.Count != 1 || this.SelectedColumns.Contains(column) == false)
                {
                    // A data click reduces the selection to the clicked column unless it is
                    // already exactly that; a click on the row number column gives column -1 and
                    // an empty selection.
                    this.SelectedColumns.Clear();
                    if (column > -1)
                    {
                        this.SelectedColumns.Add(column);
                    }

                    columnIndexChanged = true;
                }
            }

            // The active cell takes the clicked position even when it is a header (row -1) or
            // outside the data (-1, -1).
            this.ActiveRow = row;
            this.ActiveColumn = column;

            if (indexChanged || columnIndexChanged)
            {
                // One redraw for both changes; the active-cell callback runs before the
                // selected-columns callback.
                this.InvalidateVisual();
                if (indexChanged)
                {
                    this.ActiveCellChangedCallback?.Invoke();
                }

                if (columnIndexChanged)
                {
                    this.SelectedColumnsChangedCallback?.Invoke();
                }
            }

            // Handle checkbox click.
            if (LocationBelongsToCheckBox(pt.X, pt.Y, this.ActiveColumn, this.ActiveRow) && this.RowCheckedChangedCallback != null)
            {
                // Checked with the just-updated active cell; a click inside the box reports the
                // row to the host and redraws.
                this.RowCheckedChangedCallback.Invoke(this.ActiveRow);
                this.InvalidateVisual();
            }

            // Prepare for possible drag'n'drop.
            _ptStartMove = e.GetPosition(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Pointer position in viewport coordinates.
            Point pt = e.GetPosition(this);

            // Without a resize in progress this handles cursor shape, column dragging, menu hover
            // and tooltips.
            if (_resizeColumn == -1)
            {
                // Change cursor symbol
                this.Cursor = GetColumnHeaderEdgeIndex(pt) > -1 ? Cursors.SizeWE : Cursors.Arrow;

                // Eventually handle dragging.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // A drag starts only with AllowColumnDrag, an active header with selected
                    // columns, a press recorded in this control, movement beyond the 2 and 2
                    // thresholds passed to IsBigMouseMove, and the pointer off the menu button.
                    if (this.AllowColumnDrag && this.HasSelectedColumns &&
                        _ptStartMove != null &&
                        e.GetPosition(this).IsBigMouseMove(_ptStartMove.Value, 2, 2) &&
                        !_isMenuHovered)
                    {
                        // User is dragging columns. Ask to build data object.
                        DataObject dataObject = new DataObject();

                        if (GetColumnsDragObjectsCallback != null)
                        {
                            // The host can add further data formats for the selected columns.
                            IEnumerable dragObjects = this.GetColumnsDragObjectsCallback.Invoke(this.SelectedColumns.ToList());

                            if (dragObjects != null)
                            {
                                foreach (object o in dragObjects)
                                {
                                    // Tuples give their own format name in Item1; other objects
                                    // are stored under their type.
                                    if (o is Tuple<string, object>)
                                    {
                                        Tuple<string, object> tuple = (Tuple<string, object>)o;
                                        dataObject.SetData(tuple.Item1, tuple.Item2);
                                    }
                                    else
                                    {
                                        dataObject.SetData(o);
                                    }
                                }
                            }
                        }

                        // The DataGridColumn objects themselves go in as List<DataGridColumn>, the
                        // format OnDragOver and OnDrop read, in ascending column order.
                        List<DataGridColumn> dragColumns = new List<DataGridColumn>();

                        foreach (int index in this.SelectedColumns.OrderBy(index => index))
                        {
                            dragColumns.Add(_columns[index]);
                        }

                        dataObject.SetData(dragColumns);

                        // Column drag and drop.
                        this.ColumnsDragStartingCallback?.Invoke();

                        // DoDragDrop blocks until the drop or cancel, so the completed callback
                        // runs after OnDrop has handled a drop here.
                        DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move | DragDropEffects.Copy);

                        this.ColumnsDragCompletedCallback?.Invoke();
                    }
                }
                else
                {
                    // With the button up, hover over header menu buttons is tracked and redrawn
                    // only on change.
                    if (this.HasColumnHoverMenu)
                    {
                        // Track hovered column menu button.
                        int currentColumnHoveredBeforeMove = _hoveredMenuColumn;
                        bool wasMenuHoveredBeforeMove = _isMenuHovered;

                        int columnHovered = GetColumnHeaderIndex(pt);
                        if (columnHovered > -1)
                        {
                            _hoveredMenuColumn = columnHovered;
                            // The button counts as hovered only when GetHoveredMenuColumnIndex
                            // finds the same column the pointer is over.
                            _isMenuHovered = GetHoveredMenuColumnIndex(pt) == columnHovered;
                        }
                        else
                        {
                            _hoveredMenuColumn = -1;
                            _isMenuHovered = false;
                        }

                        if (_hoveredMenuColumn != currentColumnHoveredBeforeMove ||
                            _isMenuHovered != wasMenuHoveredBeforeMove)
                        {
                            this.InvalidateVisual();
                        }
                    }
                }

                // Display tooltip if necessary.
                ShowToolTip(pt);
            }
            else
            {
                // User is currently resizing; keep the column width
                // within its limits.
                double diff = pt.X - _resizeStartX;
                // New width is the saved width plus travel: saved 100, start X 230, pointer at 180
                // gives 50, then MakeBetween bounds it with 25 and 1000.
                double w = _resizeSaveWidth + diff;
                NumberUtil.MakeBetween(ref w, 25, 1000);

                if (_columns[_resizeColumn].Width != w)
                {
                    // Stored as a whole number, dropping any fraction.
                    _columns[_resizeColumn].Width = (int)w;
                }

                // Extent and scroll info update on every move so scrollbars follow;
                // InvalidateMeasure lets MeasureOverride clamp the offset to the new extent.
                CalculateExtentAndVisibleRange();
                this.ScrollOwner.InvalidateScrollInfo();
                this.InvalidateMeasure();
                // The host hears the live width on every move; ColumnResizedCallback reports the
                // final one on release.
                this.ColumnResizingCallback?.Invoke(_resizeColumn, (int)w);
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Releases any capture taken when a resize started.
            this.ReleaseMouseCapture();

            // Automatic scrolling left or right when dragging near side edge
            _autoScrollDirection = 0;
            // Any button release ends edge auto-scrolling.
            _timerAutoScroll.Stop();

            if (e.ChangedButton == MouseButton.Left)
            {
                bool keyClicked = false;

                // Ends the resize and reports the final width; clearing _clickColumn keeps the
                // release from also counting as a header click.
                if (_resizeColumn > -1)
                {
                    // End column resizing.
                    this.ColumnResizedCallback?.Invoke(_resizeColumn, _columns[_resizeColumn].Width);
                    _resizeColumn = -1;
                    _resizeStartX = 0;
                    _resizeSaveWidth = 0;
                    _clickColumn = -1;
                }
                else
                {
                    if (this.HasColumnHoverMenu)
                    {
                        // Hover state is recomputed at the release point; a release on the menu
                        // button opens ColumnContextMenu and suppresses the header click.
                        var pt = e.GetPosition(this);
                        _hoveredMenuColumn = GetColumnHeaderIndex(pt);
                        _isMenuHovered = _hoveredMenuColumn > -1 && GetHoveredMenuColumnIndex(pt) == _hoveredMenuColumn;

                        // Show the context menu if the user clicked the menu image
                        if (_hoveredMenuColumn > -1 && _isMenuHovered && this.ColumnContextMenu != null)
                        {
                            // Show context menu
                            this.ColumnContextMenu.IsOpen = true;
                            keyClicked = true;
                        }
                    }
                }

                // A header click fires only when a header was pressed on mouse down and no menu
                // was opened.
                if (_resizeColumn == -1 && !keyClicked)
                {
                    if (this.ColumnClickCallback != null && _clickColumn > -1)
                    {
                        // Click on column header.
                        this.ColumnClickCallback.Invoke(_clickColumn);
                        _clickColumn = -1;
                    }
                }
            }

            else if (e.ChangedButton == MouseButton.Right)
            {
                // Makes WPF re-evaluate command states so context menu items reflect the new
                // selection.
                CommandManager.InvalidateRequerySuggested();

                // A cell menu opens for an active data cell, the column menu for an active header;
                // with no active column neither opens.
                if (this.ActiveColumn > -1)
                {
                    if (this.ActiveRow > -1 && this.CellContextMenu != null)
                    {
                        this.CellContextMenu.IsOpen = true;
                    }
                    else if (this.ActiveRow == -1 && this.ColumnContextMenu != null)
                    {
                        this.ColumnContextMenu.IsOpen = true;
                    }
                }
            }

            // Clears the drag start so later moves without a fresh press cannot begin a drag.
            _ptStartMove = null;
            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Leaving the control always closes the tooltip.
            _toolTip.IsOpen = false;

            // Hover is kept while the column menu is open so its button stays highlighted;
            // columnContextMenu_Closed rebuilds it afterwards.
            if (this.HasColumnHoverMenu && (this.ColumnContextMenu == null || !this.ColumnContextMenu.IsOpen))
            {
                // Stop hovering over aggregate menu buttons (if available)
                if (_hoveredMenuColumn != -1 || _isMenuHovered)
                {
                    _hoveredMenuColumn = -1;
                    _isMenuHovered = false;
                    this.InvalidateVisual();
                }
            }

            base.OnMouseLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Without rows or columns the method returns before any key or base handling.
            if (this.RowCount == 0 || _columns.IsListNullOrEmpty())
            {
                return;
            }

            // Snapshot of the state, compared at the end to decide scrolling and callbacks.
            int currentActiveRow = this.ActiveRow;
            int currentActiveColumn = this.ActiveColumn;
            int currentSelectedColumnsCount = this.SelectedColumns.Count;

            switch (e.Key)
            {
                case Key.Down:
                    // DOWN with no active column starts in column 0 with only it selected; the row
                    // advances unless it is already the last, and from a header (row -1) it goes
                    // to row 0.
                    if (this.ActiveColumn == -1)
                    {
                        this.ActiveColumn = 0;
                        this.SelectedColumns.Clear();
                        this.SelectedColumns.Add(this.ActiveColumn);
                    }

                    if (this.ActiveRow + 1 <= this.RowCount - 1)
                    {
                        this.ActiveRow++;
                    }

                    e.Handled = true;
                    break;

                case Key.Up:
                    // UP makes sure the active column is selected; above row 0 it moves into the
                    // header when AllowColumnSelection is on, otherwise it stays on row 0.
                    if (this.ActiveColumn == -1)
                    {
                        this.ActiveColumn = 0;
                    }

                    if (this.SelectedColumns.Contains(this.ActiveColumn) == false)
                    {
                        this.SelectedColumns.Clear();
                        this.SelectedColumns.Add(this.ActiveColumn);
                    }

                    if (this.ActiveRow - 1 >= 0)
                    {
                        this.ActiveRow--;
                    }
                    else if (this.AllowColumnSelection == true)
                    {
                        this.ActiveRow = -1;
                    }

                    e.Handled = true;
                    break;

                case Key.Left:
                    // At column 0 nothing moves. With SHIFT, the first press only fixes the anchor
                    // and selects the active column; moving back toward the anchor removes the
                    // column being left; otherwise the selection grows. Anchor 3, active 5,
                    // selection 3 to 5: SHIFT+LEFT leaves 3 and 4 with 4 active.
                    if (this.ActiveColumn - 1 >= 0)
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                        {
                            if (_selectionStartColumn == -1)
                            {
                                _selectionStartColumn = this.ActiveColumn;
                                this.SelectedColumns.Clear();
                                this.SelectedColumns.Add(_selectionStartColumn);
                            }
                            else if (this.SelectedColumns.Contains(this.ActiveColumn) && this.ActiveColumn > _selectionStartColumn)
                            {
                                this.SelectedColumns.Remove(this.ActiveColumn);
                                this.ActiveColumn--;
                                this.SelectedColumns.Add(this.ActiveColumn);
                            }
                            else
                            {
                                this.ActiveColumn--;
                                this.SelectedColumns.Add(this.ActiveColumn);
                            }
                        }
                        else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                        {
                            // CTRL moves the active column without touching the selection.
                            this.ActiveColumn--;
                        }
                        else
                        {
                            // Plain LEFT selects only the new column and makes it the anchor.
                            this.SelectedColumns.Clear();
                            this.ActiveColumn--;
                            this.SelectedColumns.Add(this.ActiveColumn);

                            _selectionStartColumn = this.ActiveColumn;
                        }
                    }

                    e.Handled = true;
                    break;

                case Key.Right:
                    // Mirrors LEFT: stops at the last column, and SHIFT shrinks when moving back
                    // toward an anchor on the right.
                    if (this.ActiveColumn + 1 <= _columns.Count - 1)
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                        {
                            if (_selectionStartColumn == -1)
                            {
                                _selectionStartColumn = this.ActiveColumn;
                                this.SelectedColumns.Clear();
                                this.SelectedColumns.Add(_selectionStartColumn);
                            }
                            else if (this.SelectedColumns.Contains(this.ActiveColumn) && this.ActiveColumn < _selectionStartColumn)
                            {
                                this.SelectedColumns.Remove(this.ActiveColumn);
                                this.ActiveColumn++;
                                this.SelectedColumns.Add(this.ActiveColumn);
                            }
                            else
                            {
                                this.ActiveColumn++;
                                this.SelectedColumns.Add(this.ActiveColumn);
                            }
                        }
                        else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                        {
                            this.ActiveColumn++;
                        }
                        else
                        {
                            this.SelectedColumns.Clear();
                            this.ActiveColumn++;
                            this.SelectedColumns.Add(this.ActiveColumn);

                            _selectionStartColumn = this.ActiveColumn;
                        }
                    }

                    e.Handled = true;
                    break;

                case Key.PageDown:
                    // Moves down by the count of fully visible rows, stopping at the last row:
                    // active 5, 20 visible, 100 rows gives 25; active 90 gives 99.
                    if (this.ActiveRow + _visibleRowCount <= this.RowCount - 1)
                    {
                        this.ActiveRow += _visibleRowCount;
                    }
                    else
                    {
                        this.ActiveRow = this.RowCount - 1;
                    }

                    e.Handled = true;
                    break;

                case Key.PageUp:
                    // Moves up by the same count, stopping at row 0.
                    if (this.ActiveRow - _visibleRowCount >= 0)
                    {
                        this.ActiveRow -= _visibleRowCount;
                    }
                    else
                    {
                        this.ActiveRow = 0;
                    }

                    e.Handled = true;
                    break;

                case Key.Home:
                    // HOME and END change only the row; the column stays as it is, possibly -1.
                    this.ActiveRow = 0;
                    e.Handled = true;
                    break;

                case Key.End:
                    this.ActiveRow = this.RowCount - 1;
                    e.Handled = true;
                    break;

                case Key.Space:
                    // CTRL+SPACE from a data cell drops the row, leaving the column's header
                    // active; with a header already active it toggles that column in the selection
                    // and clears the anchor.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && this.AllowColumnSelection && this.ActiveColumn > -1)
                    {
                        // Unselect active cell set column selection with Ctrl+Space
                        if (this.ActiveRow > -1)
                        {
                            this.ActiveRow = -1;
                        }
                        else
                        {
                            if (this.SelectedColumns.Contains(this.ActiveColumn))
                            {
                                this.SelectedColumns.Remove(this.ActiveColumn);
                            }
                            else
                            {
                                this.SelectedColumns.Add(this.ActiveColumn);
                            }

                            _selectionStartColumn = -1;
                        }
                    }
                    else if (this.CellClickCallback != null && this.ActiveRow > -1 && this.ActiveColumn > -1)
                    {
                        // Execute cell client action
                        this.CellClickCallback.Invoke();
                    }

                    e.Handled = true;
                    break;
            }

            // Check for changes to invoke callback
            if (this.ActiveRow != currentActiveRow || this.ActiveColumn != currentActiveColumn)
            {
                // Scrolls the new active cell into view; only when nothing scrolled is an explicit
                // redraw needed.
                if (this.EnsureVisible(this.ActiveColumn, this.ActiveRow) == false)
                {
                    this.InvalidateVisual();
                }

                // Notify of changes.
                this.ActiveCellChangedCallback?.Invoke();
            }

            // Compares only the selection count and the active column, so a change that keeps both
            // is not reported.
            if (this.SelectedColumns.Count != currentSelectedColumnsCount ||
                this.ActiveColumn != currentActiveColumn)
                // e.g., SHIFT-ARROW none selected, changing active column without new selection
            {
                SelectedColumnsChangedCallback?.Invoke();
            }

            base.OnKeyDown(e);
        }

        #endregion

        /// <summary>
        /// Activate one cell by column and row index.
        /// </summary>
        public void ActivateColumnAndRow(int col, int row)
        {
            // Each index may be -1 up to its last valid value, so (-1, -1) clears; anything else
            // returns without change.
            if (!NumberUtil.IsBetween(col, -1, _columns.Count - 1) || !NumberUtil.IsBetween(row, -1, this.RowCount - 1))
            {
                return;
            }

            // Compared before the new values are stored, to decide the callbacks.
            bool activeIndexChanged = (this.ActiveRow != row || this.ActiveColumn != col);
            bool activeSelectedColumnIndexChanged = false;

            this.ActiveColumn = col;
            this.ActiveRow = row;

            // When the new column is -1 or not yet selected, the selection is reset: to that
            // column if a header is activated (row -1), otherwise empty. An already selected
            // column keeps a multi-selection.
            if (col == -1 || this.SelectedColumns.Contains(col) == false)
            {
                this.SelectedColumns.Clear();
                if (row == -1 && col > -1 && _columns.Count > 0)
                {
                    this.SelectedColumns.Add(col);
                }

                activeSelectedColumnIndexChanged = true;
            }

            // Scrolling already triggers relayout and redraw, so Update runs only when
            // EnsureVisible did not scroll.
            if (this.EnsureVisible(col, row) == false)
            {
                this.Update();
            }

            if (activeIndexChanged)
            {
                this.ActiveCellChangedCallback?.Invoke();
            }

            if (activeSelectedColumnIndexChanged)
            {
                // E.g., moving cell active column without modifying selected colums.
                this.SelectedColumnsChangedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Get whether there are selected columns
        /// </summary>
        public bool HasSelectedColumns
        {
            // Selected columns count only in column mode, i.e. with a non-empty set and no active
            // row.
            get { return this.SelectedColumns != null && this.SelectedColumns.Any() && ActiveRow == -1; }
        }

        /// <summary>
        /// Set no column selected
        /// </summary>
        public void UnselectColumns()
        {
            // Does nothing outside column mode; otherwise ActivateColumnAndRow(-1, -1) clears the
            // active header and selection and raises their callbacks before the relayout.
            if (!HasSelectedColumns)
            {
                return;
            }

            ActivateColumnAndRow(-1, -1);
            this.Update();
        }

        /// <summary>
        /// Scroll grid so column header is visible.
        /// </summary>
        public void ScrollToColumn(int col)
        {
            // Uses the column's content X, row header width included, as the offset;
            // SetScrollOffset clamps it.
            double offset = GetColumnLocationByIndex(col);
            SetHorizontalOffset(offset);
        }

        /// <summary>
        /// Scroll grid so row is visible.
        /// </summary>
        public void ScrollToRow(int row)
        {
            // Sets the offset to the row's position so it becomes the first visible row, subject
            // to clamping.
            SetVerticalOffset(row * RowHeight);
        }

        /// <summary>
        /// Size of row header.
        /// </summary>
        private double GetRowHeaderWidth()
        {
            // Width follows the digit count of RowCount: 1234 rows measure "0000" in the regular
            // weight, plus 10 units of padding.
            int w = _rowCount.ToString().Length;
            string s = new string('0', w);
            return WpfUtil.FormatText(s, this.Typeface, this.FontSize, false, _headerTextBrush).Width + 10;
        }

        /// <summary>
        /// Calculate width of all columns together.
        /// </summary>
        /// <returns>total width</returns>
        public double GetTotalWidthOfColumns()
        {
            // Starts from the row header width so the extent covers the row number column too.
            double totalWidth = _rowHeaderWidth;
            for (int col = 0; col <= _columns.Count - 1; col++)
            {
                totalWidth += _columns[col].Width;
            }

            return totalWidth;
        }

        /// <summary>
        /// Calculate X offset of a column.
        /// </summary>
        /// <param name="index">The column index of which the offset is to be calculated.</param>
        /// <returns>The X offset.</returns>
        public double GetColumnLocationByIndex(int index)
        {
            // Sums widths before the index after the row header: with header 30 and widths 100 and
            // 80, index 0 gives 30 and index 2 gives 210; a negative index gives the row header
            // width.
            double offset = _rowHeaderWidth;
            for (int col = 0; col <= index; col++)
            {
                if (col == index)
                {
                    return offset;
                }

                offset += _columns[col].Width;
            }

            return offset;
        }

        /// <summary>
        /// Get column for given X offset.
        /// </summary>
        /// <param name="x">x-offset</param>
        /// <param name="returnFirstOrLastIndexIfNotWithin"></param>
        public int GetColumnIndexByLocation(double x, bool returnFirstOrLastIndexIfNotWithin = false)
        {
            // x is in content coordinates. Left of the row header the result is -1, or 0 when
            // clamping is asked for.
            int index = -1;

            if (x < _rowHeaderWidth)
            {
                if (returnFirstOrLastIndexIfNotWithin)
                {
                    index = 0;
                }

                return index;
            }

            double offset = _rowHeaderWidth;

            // Walks column spans in order, checking x against each with NumberUtil.IsBetween: with
            // header 30 and widths 100 and 80, x = 150 falls in 130 to 210, column 1.
            for (int col = 0; col <= _columns.Count - 1; col++)
            {
                double nextOffset = offset + _columns[col].Width;
                if (NumberUtil.IsBetween(x, offset, nextOffset))
                {
                    index = col;
                    break;
                }

                offset = nextOffset;
            }

            // Past the last column the clamping form returns the last index instead of -1.
            if (index == -1 & returnFirstOrLastIndexIfNotWithin)
            {
                index = _columns.Count - 1;
            }

            return index;
        }

        /// <summary>
        /// Get column index for given X offset (column separators).
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="resizeOffset"></param>
        /// <returns>0..n-1 if offset is on a column separator, -1 otherwise</returns>
        public int GetColumnIndexByEdgeLocation(double x, int resizeOffset = 3)
        {
            // Tests x against each column's right edge plus or minus resizeOffset; with edges at
            // 130 and 210 and offset 3, x = 128 gives 0, x = 212 gives 1, and the first matching
            // edge wins.
            int index = -1;

            if (x >= 0)
            {
                double offset = _rowHeaderWidth;
                for (int col = 0; col <= _columns.Count - 1; col++)
                {
                    offset += _columns[col].Width;
                    if (NumberUtil.IsBetween(x, offset - resizeOffset, offset + resizeOffset))
                    {
                        index = col;
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Get index of column header splitter at the given point.
        /// </summary>
        private int GetColumnHeaderEdgeIndex(Point pt)
        {
            // Splitters exist only in the header row, which does not scroll vertically.
            if (IsMouseOverColumnHeaderRow(pt) == false)
            {
                return -1;
            }

            // Viewport X becomes content X by adding the horizontal offset.
            return GetColumnIndexByEdgeLocation(pt.X + HorizontalOffset, 3);
        }

        /// <summary>
        /// Get column header at given point.
        /// </summary>
        private int GetColumnHeaderIndex(Point pt)
        {
            // Outside the header row no header index is returned.
            if (IsMouseOverColumnHeaderRow(pt) == false)
            {
                return -1;
            }

            return GetColumnIndexByLocation(pt.X + HorizontalOffset);
        }

        /// <summary>
        /// Check whether mouse is over column header.
        /// </summary>
        private bool IsMouseOverColumnHeaderRow(Point pt)
        {
            // The header row occupies Y from 0 to HeaderHeight in viewport coordinates at every
            // scroll position.
            return NumberUtil.IsBetween(pt.Y, 0, this.HeaderHeight);
        }

        /// <summary>
        /// Get the hovered column header's menu button
        /// </summary>
        private int GetHoveredMenuColumnIndex(Point pt)
        {
            // The button hit zone is the header's last 16 units: a column spanning 130 to 210 in
            // content coordinates reacts from 194 to 210.
            var index = GetColumnHeaderIndex(pt);
            if (index > -1)
            {
                double buttonBasedOffset = 16; // Width of button
                double columnMenuOffset = GetColumnLocationByIndex(index) + _columns[index].Width - buttonBasedOffset;

                var pointer = pt.X + HorizontalOffset;
                if (NumberUtil.IsBetween(pointer, columnMenuOffset, columnMenuOffset + buttonBasedOffset))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Column and row for given point.
        /// </summary>
        /// <param name="x">x-coordinate</param>
        /// <param name="y">y-coordinate</param>
        /// <param name="row">-1, 0..n-1</param>
        /// <param name="column">-1, 0..n-1</param>
        private void GetRowAndColumnByLocation(double x, double y, out int row, out int column)
        {
            // Row from Y: ceiling((y + offset - header) / RowHeight) - 1. With offset 0 and rows
            // of 19, y = 30 gives ceiling(11 / 19) - 1 = 0, and y = 10 gives ceiling(-0.47) - 1 =
            // -1, the header.
            row = (int)Math.Ceiling((y + this.VerticalOffset - this.HeaderHeight) / this.RowHeight) - 1;
            // A point over the row number column has no column.
            if (this.ShowRowHeaders && NumberUtil.IsBetween(x, 0, _rowHeaderWidth))
            {
                column = -1;
            }
            else
            {
                column = GetColumnIndexByLocation(x + this.HorizontalOffset);
            }

            // When scrolled, header Y maps to the row just above the first visible one: offset 190
            // and y = 10 give ceiling(181 / 19) - 1 = 9, below first row 10, so it becomes -1 and
            // stays a header hit.
            if (row < _firstVisibleRow)
            {
                row = -1;
            }

            // Without column selection a header point hits no column either.
            if (this.AllowColumnSelection == false && row == -1)
            {
                column = -1;
            }

            // A point below the last row yields -1 for both: with 5 rows, computed row 5 fails the
            // test.
            if (row + 1 > this.RowCount) /* row can be -1 */
            {
                column = -1;
                row = -1;
            }
        }

        /// <summary>
        /// Indicates whether the given mouse location points to a checkbox in the cell.
        /// </summary>
        private bool LocationBelongsToCheckBox(double x, double y, int col, int row)
        {
            // Only data rows of column 0 with HasCheckBoxes have a box.
            if (row == -1 || !ColumnHasCheckBox(col))
            {
                return false;
            }

            // The hit box is a 13-unit square starting 4 units after the row header and centered
            // in the row, compared in content coordinates by adding both offsets to the pointer.
            double xBox = _rowHeaderWidth + 4;
            double wBox = 13;
            double hBox = wBox;
            double yBox = this.HeaderHeight + (RowHeight * row) + (RowHeight - hBox) / 2;

            return NumberUtil.IsBetween(x + HorizontalOffset, xBox, xBox + wBox)
                && NumberUtil.IsBetween(y + VerticalOffset, yBox, yBox + hBox);

        }

        /// <summary>
        /// Calculate height of header rows. Currently returns the height of a regular row.
        /// </summary>
        public double HeaderHeight
        {
            // Header height equals the row height, so every row-based calculation also fits the
            // header.
            get { return this.RowHeight; }
        }

        /// <summary>
        /// Colors.
        /// </summary>
        public Color BackColor
        {
            set
            {
                // Each color setter stores the color and replaces its brush with a new frozen
                // SolidColorBrush; the setters do not redraw, so the change shows at the next
                // OnRender.
                _backColor = value;
                _backBrush = new SolidColorBrush(_backColor);
                _backBrush.Freeze();
            }

            get { return _backColor; }
        }

        public Color CellBackColor
        {
            set
            {
                _cellBackColor = value;
                _cellBackBrush = new SolidColorBrush(_cellBackColor);
                _cellBackBrush.Freeze();
            }

            get { return _cellBackColor; }
        }

        public Color CellTextColor
        {
            set
            {
                _cellTextColor = value;
                _cellTextBrush = new SolidColorBrush(_cellTextColor);
                _cellTextBrush.Freeze();
            }

            get { return _cellTextColor; }
        }

        public Color HeaderBackColor
        {
            set
            {
                _headerBackColor = value;
                _headerBackBrush = new SolidColorBrush(_headerBackColor);
                _headerBackBrush.Freeze();
            }

            get { return _headerBackColor; }
        }

        public Color HeaderTextColor
        {
            set
            {
                _headerTextColor = value;
                _headerTextBrush = new SolidColorBrush(_headerTextColor);
                _headerTextBrush.Freeze();
            }

            get { return _headerTextColor; }
        }

        public Color GridLineColor
        {
            set
            {
                _gridLineColor = value;
                _gridLineBrush = new SolidColorBrush(_gridLineColor);
                _gridLineBrush.Freeze();
                // The pen is one unit wide and frozen; OnRender draws lines at half-unit
                // coordinates so each covers one pixel row or column.
                _gridLinePen = new Pen(_gridLineBrush, 1);
                _gridLinePen.Freeze();
            }

            get { return _gridLineColor; }
        }

        public Color ActiveColumnBackColor
        {
            set
            {
                _activeColumnBackColor = value;
                _activeColumnBackBrush = new SolidColorBrush(_activeColumnBackColor);
                _activeColumnBackBrush.Freeze();
            }

            get { return _activeColumnBackColor; }
        }

        public Color SelectedColumnBackColor
        {
            set
            {
                _selectedColumnBackColor = value;
                _selectedColumnBackBrush = new SolidColorBrush(_selectedColumnBackColor);
                _selectedColumnBackBrush.Freeze();
            }

            get { return _selectedColumnBackColor; }
        }

        public Color ActiveCellBackColor
        {
            set
            {
                // Transparent means OnRender uses the callback background for the active cell
                // instead of this brush.
                _activeCellBackColor = value;
                _activeCellBackBrush = new SolidColorBrush(_activeCellBackColor);
                _activeCellBackBrush.Freeze();
            }

            get { return _activeCellBackColor; }
        }

        public Color SelectedCellBackColor
        {
            set
            {
                // Transparent means selected cells keep the callback background.
                _selectedCellBackColor = value;
                _selectedCellBackBrush = new SolidColorBrush(_selectedCellBackColor);
                _selectedCellBackBrush.Freeze();
            }

            get { return _selectedCellBackColor; }
        }

        public Color SelectedHeaderTextColor
        {
            set
            {
                _selectedHeaderTextColor = value;
                _selectedHeaderTextBrush = new SolidColorBrush(_selectedHeaderTextColor);
                _selectedHeaderTextBrush.Freeze();
            }

            get { return _selectedHeaderTextColor; }
        }

        public Color SelectedCellTextColor
        {
            set
            {
                _selectedCellTextColor = value;
                _selectedCellTextBrush = new SolidColorBrush(_selectedCellTextColor);
                _selectedCellTextBrush.Freeze();
            }

            get { return _selectedCellTextColor; }
        }

        public Color HoverBackColor
        {
            set
            {
                _hoverBackColor = value;
                _hoverBackBrush = new SolidColorBrush(_hoverBackColor);
                _hoverBackBrush.Freeze();
            }

            get { return _hoverBackColor; }
        }

        public Color GlyphColor
        {
            set
            {
                _glyphColor = value;
                _glyphBrush = new SolidColorBrush(_glyphColor);
                _glyphBrush.Freeze();
                // This pen outlines the checkbox and the check mark; the brush fills the mark and
                // default arrow glyphs.
                _glyphPen = new Pen(_glyphBrush, 1);
                _glyphPen.Freeze();
            }

            get { return _glyphColor; }
        }

        public Pen SelectedCellPen
        {
            get
            {
                // Built on first use from the SelectedBorderBrush resource with square caps and a
                // dash pattern of 2 on, 2 off, then frozen; later resource changes are not picked
                // up.
                if (_selectedCellPen == null)
                {
                    _selectedCellPen = new Pen((Brush)this.FindResource("SelectedBorderBrush"), 1);
                    _selectedCellPen.DashCap = PenLineCap.Square;
                    _selectedCellPen.DashStyle = new DashStyle(new DoubleCollection { 2, 2 }, 0);
                    _selectedCellPen.Freeze();
                }
                return _selectedCellPen;
            }
        }

        /// <summary>
        /// Get typeface using font settings.
        /// </summary>
        public Typeface Typeface
        {
            get
            {
                // Created from FontName on first access and reused afterwards.
                if (_typeface == null)
                {
                    _typeface = new Typeface(FontName);
                }
                return _typeface;
            }
        }

        /// <summary>
        /// Initialize appearance colors (currently not configurable).
        /// </summary>
        private void InitializeAppearance()
        {
            // Resource colors for the base look; the assignments below derive from values set
            // here, so their order matters.
            this.BackColor = (Color)this.FindResource("NormalBackgroundColor");
            this.CellBackColor = (Color)this.FindResource("NormalBackgroundColor");
            this.CellTextColor = (Color)this.FindResource("ControlTextColor");
            this.HeaderBackColor = (Color)this.FindResource("HeaderBackgroundColor");
            this.HeaderTextColor = (Color)this.FindResource("ControlTextColor");
            this.GridLineColor = (Color)this.FindResource("LightBorderColor");
            this.HoverBackColor = (Color)this.FindResource("MouseOverBackgroundColor");
            this.GlyphColor = (Color)this.FindResource("GlyphColor");
            // Active and selected headers look like normal headers, and the Transparent cell
            // colors mean no own highlight until a host assigns other colors.
            this.ActiveColumnBackColor = this.HeaderBackColor;
            this.SelectedColumnBackColor = this.HeaderBackColor;
            this.ActiveCellBackColor = Colors.Transparent;
            this.SelectedCellBackColor = Colors.Transparent;
            this.SelectedCellTextColor = this.CellTextColor;
            this.SelectedHeaderTextColor = this.HeaderTextColor;
        }

        private bool ColumnHasCheckBox(int col)
        {
            // Only column 0 ever has a checkbox, and only with HasCheckBoxes.
            return (col == 0 && this.HasCheckBoxes);
        }

        /// <summary>
        /// Resize all columns so that the content fits without cuts.
        /// </summary>
        /// <param name="limitWidth">Max width a column should have</param>
        public void FitColumns(int limitWidth = 1000)
        {
            // Fits every column, then relays out once at the end instead of per column.
            for (int i = 0; i < _columns.Count; i++)
            {
                FitColumn(i, limitWidth);
            }

            this.Update();
        }

        /// <summary>
        /// Resize a column so that the content fits without cuts.
        /// </summary>
        /// <param name="col">Index of column to be resized.</param>
        /// <param name="limitWidth">Max width a column should have</param>
        public void FitColumn(int col, int limitWidth = 1000)
        {
            // Size of header.
            int visibleRows = (int)(SystemParameters.VirtualScreenHeight / RowHeight);
            // Measures the visible rows, capped to as many as would fill the virtual screen
            // height; offscreen rows do not affect the width.
            int lastRow = _firstVisibleRow + visibleRows > _lastVisibleRow
                ? _lastVisibleRow
                : _firstVisibleRow + visibleRows;

            // Start value is the bold header name plus 4 units, or 16 when a glyph is shown.
            double minimum = WpfUtil.FormatText(_columns[col].Name.AbbreviateMultilineTextWithEllipsis(),
                this.Typeface, this.FontSize, true, _cellTextBrush).Width + (_columns[col].AdditionalContentType == DataGridAdditionalContentType.None ? 4 : 16);

            // Size of visible rows.
            for (int row = _firstVisibleRow; row <= lastRow; row++)
            {
                // Without the callback a cell counts as empty text.
                Tuple<string, TextAlignment, Brush, Brush> cellProperties = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
                if (GetCellTextAlignmentColorCallback != null)
                {
                    cellProperties = GetCellTextAlignmentColorCallback.Invoke(col, row);
                }

                // Each cell's text in regular weight plus 5 units; the widest value wins.
                double offset = WpfUtil.FormatText(cellProperties.Item1.AbbreviateMultilineTextWithEllipsis(), this.Typeface, this.FontSize, false,
                    _cellTextBrush).Width + 5;

                if (offset > minimum)
                {
                    minimum = offset;
                }
            }

            // Truncated to whole units and passed through MakeBetween with 25 and 1000; a positive
            // limitWidth then caps it, so a measured 480 with limitWidth 300 becomes 300.
            int width = (int)(minimum);
            NumberUtil.MakeBetween(ref width, 25, 1000);

            if (limitWidth > 0 && width > limitWidth) width = limitWidth;

            // The callback runs only on an actual change; FitColumn does not relayout, which
            // callers do with Update.
            if (_columns[col].Width != width)
            {
                // Notify resize.
                _columns[col].Width = width;
                ColumnResizingCallback?.Invoke(col, width);
            }
        }

        /// <summary>
        /// Show tooltip if cell value is too long to be completely visible.
        /// </summary>
        private void ShowToolTip(Point pt)
        {
            // Evaluated per hovered cell; staying on the same cell leaves the tooltip as it is.
            GetRowAndColumnByLocation(pt.X, pt.Y, out int row, out int column);

            if (_toolTipRow != row || _toolTipColumn != column)
            {
                // Close last tooltip.
                _toolTip.IsOpen = false;

                _toolTipRow = row;
                _toolTipColumn = column;
                // Without a column nothing opens, but the remembered position is still updated.
                if (_toolTipColumn == -1) return;

                if (_toolTipRow == -1)
                {
                    // Mouse over column header row.
                    var tooltip = _columns[_toolTipColumn].Name.GetMultilineToolTip();
                    if (!string.IsNullOrEmpty(tooltip))
                    {
                        _toolTip.Content = tooltip;
                        _toolTip.IsOpen = true;
                    }
                    else
                    {
                        // Otherwise the bold name opens a tooltip only when wider than the column
                        // minus 4 units, or minus 16 when a glyph is present or the column is the
                        // hovered menu column.
                        int columnOffset = _columns[_toolTipColumn].AdditionalContentType == DataGridAdditionalContentType.None && column != _hoveredMenuColumn ? 4 : 16;
                        int columnWidth = _columns[_toolTipColumn].Width - columnOffset;
                        FormattedText ft = WpfUtil.FormatText(_columns[_toolTipColumn].Name, this.Typeface, this.FontSize, true,
                            _cellTextBrush);

                        if (ft.Width > columnWidth)
                        {
                            _toolTip.Content = (_columns[_toolTipColumn].Name);
                            _toolTip.IsOpen = true;
                        }
                    }
                }
                else
                {
                    // Mouse over normal cell.
                    var cellProperties = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
                    // For a data cell, the text comes from the host callback, or is empty without
                    // it.
                    if (GetCellTextAlignmentColorCallback != null)
                    {
                        cellProperties = GetCellTextAlignmentColorCallback.Invoke(_toolTipColumn, _toolTipRow);
                    }

                    var tooltip = cellProperties.Item1.GetMultilineToolTip();
                    if (!string.IsNullOrEmpty(tooltip))
                    {
                        _toolTip.Content = tooltip;
                        _toolTip.IsOpen = true;
                    }
                    else
                    {
                        // A single-line text wider than the column minus 4 units shows a tooltip
                        // shortened by AbbreviateWithEllipsis with 150.
                        int columnWidth = _columns[_toolTipColumn].Width - 4;
                        FormattedText ft = WpfUtil.FormatText(cellProperties.Item1, this.Typeface, this.FontSize, false, _cellTextBrush);

                        if (ft.Width > columnWidth)
                        {
                            _toolTip.Content = (cellProperties.Item1.AbbreviateWithEllipsis(150));
                            _toolTip.IsOpen = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add an insertion mark before or below a column.
        /// </summary>
        /// <param name="index">The column index.</param>
        /// <param name="after">True to insertion mark after the column. False for before.</param>
        public void AddInsertionAdorner(int index, bool after)
        {
            // Only one adorner exists at a time; OnDragOver removes the old one before calling
            // this.
            if (_insertionAdorner == null)
            {
                // Viewport X of the column's left edge, or right edge when after is true: a column
                // at 210 and 80 wide with offset 50 gives 240 for after.
                double x = GetColumnLocationByIndex(index) - HorizontalOffset;
                if (after)
                    x += Columns[index].Width;
                _insertionAdorner = new VerticalInsertionAdorner(this, false, x);
                // The adorner goes into the parent's adorner layer only when its X lies within the
                // viewport; the field is set either way.
                if (NumberUtil.IsBetween(x, 0, _viewport.Width))
                {
                    AdornerLayer.GetAdornerLayer((Visual)this.Parent).Add(_insertionAdorner);
                }
            }
        }

        /// <summary>
        /// Remove insertion adorner if not null.
        /// </summary>
        public void RemoveInsertionAdorner()
        {
            if (_insertionAdorner != null)
            {
                // Removed from the parent's adorner layer and the field cleared so a new one can
                // be added.
                AdornerLayer.GetAdornerLayer((Visual)this.Parent).Remove(_insertionAdorner);
                _insertionAdorner = null;
            }
        }

        /// <summary>
        /// Drop target OnDragOver change cursor symbol during drag'n'drop and remove insertion adorner if no drop possible.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            // Refuses the drop unless every check below passes.
            e.Effects = DragDropEffects.None; // Set to none as default.
            // Only the column list that OnMouseMove puts into the DataObject is accepted.
            if (e.Data.GetDataPresent(typeof(List<DataGridColumn>)))
            {
                List<DataGridColumn> columns = ControlsUtil.SafeGetFromDataObject<List<DataGridColumn>>(e.Data);
                if (columns.IsListNullOrEmpty())
                {
                    return;
                }

                // Columns from another grid are refused.
                if (columns[0].DataGrid != _dataGrid)
                {
                    // drag and drop outside grid not allowed
                    return;
                }

                // CTRL turns a move into a copy.
                bool copy = Keyboard.Modifiers == ModifierKeys.Control;
                Point pt = e.GetPosition(this);

                // Find target column.
                int targetColumn = GetColumnIndexByLocation(pt.X + HorizontalOffset, true);
                // The clamping lookup returns -1 only when there are no columns.
                if (targetColumn == -1)
                {
                    return;
                }

                // Left edge of the target column in viewport coordinates, used for the half test
                // below.
                double x = GetColumnLocationByIndex(targetColumn) - HorizontalOffset;

                // Remove previous insertion adorner.
                RemoveInsertionAdorner();

                // Automatic scrolling left or right when dragging near side edge
                if (pt.X < AutoScrollOffset)
                {
                    // Within 30 units of an edge the timer scrolls that way: in a 400-wide
                    // viewport X 380 gives +1; anywhere in between stops it.
                    _autoScrollDirection = -1;
                }
                else if (pt.X > _viewport.Width - AutoScrollOffset)
                {
                    _autoScrollDirection = +1;
                }
                else
                {
                    _autoScrollDirection = 0;
                }

                if (_autoScrollDirection != 0)
                {
                    _timerAutoScroll.Start();
                }
                else
                {
                    _timerAutoScroll.Stop();
                }

                // Check whether it's forbidden to drop there.
                if (!copy && SelectedColumns.Contains(targetColumn))
                {
                    // Column is being dragged, can't drop on top of selected columns
                    // unless user is copying.
                    return;
                }

                // The drop goes after the target when the pointer is in its right half: a target
                // at X 100 and 80 wide means after for X above 140.
                bool after = pt.X > x + Columns[targetColumn].Width / 2;

                if (!copy)
                {
                    // A move is refused when it would leave a column in place: dragging column 3,
                    // target 3 is refused, target 2 in its right half is refused, and target 4 in
                    // its left half is refused.
                    foreach (DataGridColumn column in columns)
                    {
                        int columnIndex = _columns.IndexOf(column);
                        if (targetColumn == columnIndex || (targetColumn == columnIndex - 1 && after) || (targetColumn == columnIndex + 1 && !after))
                        {
                            // Can't drop next to myself when not copying.
                            return;
                        }
                    }
                }

                // Display insertion indicator.
                AddInsertionAdorner(targetColumn, after);

                // Accepted: the insertion mark is shown and the effect follows the CTRL state.
                e.Effects = copy ? DragDropEffects.Copy : DragDropEffects.Move;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Drop target OnDrop
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            // Stop auto-scrolling when dragging
            _timerAutoScroll.Stop();

            // Result of drag'n'drop operation.
            List<DataGridColumn> columns = ControlsUtil.SafeGetFromDataObject<List<DataGridColumn>>(e.Data);
            // Null when the data has no column list, and the drop is left unhandled.
            if (columns == null)
            {
                return;
            }

            // Marked handled even when the checks below reject the position.
            e.Handled = true;
            bool copy = Keyboard.Modifiers == ModifierKeys.Control;
            Point pt = e.GetPosition(this);

            // Find target column.
            int targetColumn = GetColumnIndexByLocation(pt.X + HorizontalOffset, true);
            if (targetColumn == -1)
            {
                return;
            }

            double x = GetColumnLocationByIndex(targetColumn) - HorizontalOffset;
            // Same half test as in OnDragOver for the target column.
            bool after = pt.X > x + Columns[targetColumn].Width / 2;

            if (!copy)
            {
                // Run checks on being able to drop into position.
                foreach (DataGridColumn column in columns)
                {
                    // Repeats the OnDragOver adjacency rule for moves.
                    int columnIndex = _columns.IndexOf(column);
                    if (targetColumn == columnIndex || (targetColumn == columnIndex - 1 && after) || (targetColumn == columnIndex + 1 && !after))
                    {
                        // Can't drop next to myself when not copying.
                        return;
                    }
                }
            }

            // Index of the column to insert after: the target itself for its right half, the
            // column before it for its left half, so dropping before column 0 gives -1.
            int newIndex = after ? targetColumn : targetColumn - 1;

            // Remove InsertionAdorner.
            RemoveInsertionAdorner();

            // The control does not reorder columns itself; the host does this in the callback.
            ColumnsDropCallback?.Invoke(columns, newIndex);
            _ptStartMove = null;
        }

        /// <summary>
        /// Drop target - remove InsertionAdorner when no drop in progress
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            // Stop auto-scrolling when dragging
            _timerAutoScroll.Stop();

            // Leaving the control stops auto-scroll and removes the insertion mark.
            RemoveInsertionAdorner();
            e.Handled = true;
        }

        #region -- Text truncation for performance ------------------

        /// <summary>
        /// Calculate text truncation length (#chars) based on font and font size.
        /// </summary>
        public static int CalculateTextTruncationLength(string fontName, double fontSize, Brush brush)
        {
            // Binary search over prefixes of 1000 dots for the length whose measured width matches
            // 1000 units in the given font; the result tells how many characters fill 1000 units.
            string s = new string('.', 1000);
            int pos = HelperUtil.BinarySearch(0, s.Length, 1000, (int idxValue1, int value2) =>
            WpfUtil.FormatText(s.Substring(0, idxValue1 + 1), fontName, fontSize, false, brush).Width.CompareTo(value2));

            // A non-negative result is a zero-based match position, so one is added; a negative
            // result is bitwise complemented back to a count.
            if (pos >= 0)
                return pos + 1;
            else
                return ~pos;
        }

        #endregion

        #region -- Text height for rendering ------------------

        /// <summary>
        /// Calculate text height based on font and font size.
        /// </summary>
        public static double CalculateTextLineHeight(string fontName, double fontSize)
        {
            // Font size times the family's line spacing, rounded up: size 11 with a spacing of
            // 1.33 gives 14.63, then 15.
            var fontFamily = new FontFamily(fontName);
            return Math.Ceiling(fontSize * fontFamily.LineSpacing);
        }

        /// <summary>
        /// Runs once before first use; the property initializer of 1000 runs first and is replaced
        /// here. Both values follow the default font only, so changing FontName or FontSize on an
        /// instance does not recompute them.
        /// </summary>
        static DataGridCellsArea()
        {
            // The brush is needed only because text measurement takes one.
            TextTruncationLength = CalculateTextTruncationLength(DefaultFontName, DefaultFontSize, new SolidColorBrush(Colors.Black));
            TextLineHeight = CalculateTextLineHeight(DefaultFontName, DefaultFontSize);
        }

        /// <summary>
        /// Since calculating text height requires quite some time, the results for the
        /// default font are stored statically. However, if user changes the font, the
        /// text height can be calculated for the new font.
        /// </summary>
        public static double TextLineHeight;
        #endregion
    }
}
