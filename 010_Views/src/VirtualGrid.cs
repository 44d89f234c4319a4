/*
 * VirtualGrid is a Canvas that paints an entire data grid itself in OnRender and acts as the
 * IScrollInfo for its ScrollViewer, so no WPF element exists per cell or per header. All data
 * comes from delegates supplied by the host: text and brushes per (column, row), custom painting,
 * icons, and callbacks for clicks, selection, resizing and dragging. ForceInvalidate first
 * recomputes the extent and then the first and last visible rows and columns, and each render pass
 * draws only that range. Mouse and keyboard handlers change the focus fields and the two selection
 * sets, then redraw and raise callbacks in a fixed order. Editing reuses a single ActionTextBox
 * child that is positioned over the focused cell. ScrollOwner must be assigned before Loaded,
 * measure or arrange run, because those paths use it directly.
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
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

internal sealed partial class VirtualGrid : Canvas, IScrollInfo
{
    #region Member Variables

    /// <summary>
    /// Feature switches read through the Get/Set pairs below. Setting one only stores the flag and
    /// does not redraw, so a caller that changes a flag at runtime has to call Refresh to see the
    /// effect.
    /// </summary>
    private bool allowSort;
    private bool allowReorder;
    private bool allowRowSelect;
    private bool allowColumnSelect;
    private bool allowEdit;
    private bool allowResize;
    private bool showRowHeader;
    private bool showFocusRect;
    private bool showGridLines;
    private bool showRowExpander;
    private bool showHoverIcons;
    private bool showRowIcons;
    private bool showSelectionMarks;

    /// <summary>
    /// Column definitions. The sum of their DisplayWidth values plus rowHeaderWidth is the extent
    /// width, and every x-to-column conversion walks this collection from index 0.
    /// </summary>
    private DataGridColumnCollection columns;
    /// <summary>
    /// Recomputed by UpdateExtent on each ForceInvalidate, and zero while the row header is hidden.
    /// GetColumnOffset, GetColumnAt and GetColumnNear add it before column 0, so every column
    /// position is in content coordinates that include it.
    /// </summary>
    private double rowHeaderWidth;
    /// <summary>
    /// Read and written only through GetScrollToColumn/SetScrollToColumn, and used everywhere as
    /// the number of data rows: extent height, clamping of the visible range, keyboard bounds, hit
    /// testing and the digit count of the row header.
    /// </summary>
    private int rowCount;

    /// <summary>
    /// Called with (column, row). It returns the text, its alignment, an optional cell background
    /// (Item3) and an optional text brush (Item4). When it is null, rendering, editing and
    /// auto-size use an empty left-aligned tuple instead.
    /// </summary>
    private Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> cellTextProvider;
    /// <summary>
    /// Its result for (column, row) is passed to text formatting as the isClickable flag. Header
    /// names are always formatted with that flag set to true.
    /// </summary>
    private Func<int, int, bool> cellBackgroundFunc;
    /// <summary>
    /// When set, it is called with the header column index and its brush is used for the header
    /// text, overriding both the focused/selected header text brush and the normal one.
    /// </summary>
    private Func<int, Brush> rowBrushFunc;
    /// <summary>
    /// Invoked on every mouse move during a column resize, with the column index and the new width
    /// in pixels, so it fires many times per drag.
    /// </summary>
    private Action<int, int> onCellClick;
    /// <summary>
    /// Invoked once on mouse-up at the end of a resize with the stored Width, and by AutoSizeColumn
    /// whenever the width it computes differs from the current one.
    /// </summary>
    private Action<int, int> onColumnResized;
    /// <summary>
    /// A veto for mouse presses. OnPreviewMouseDown asks it before focus moves, and a false result
    /// marks the event handled so OnMouseDown never runs.
    /// </summary>
    private Func<int, int, bool> onBeforeClick;
    /// <summary>
    /// Raised when the focused cell changes. onRowClick is raised when selectedRows or the focused
    /// column changes, and onRowActivated when selectedColumns or the focused row changes.
    /// </summary>
    private Action onSelectionChanged;
    private Action onRowClick;
    private Action onRowActivated;
    private Action<int> onHeaderClick;
    private Action<int> onHeaderDoubleClick;
    /// <summary>
    /// Invoked when a left or right press, or a plain Space key, lands on a data cell (both focus
    /// indexes at least 0), even when that cell was already focused.
    /// </summary>
    private Action onColumnDrop;
    /// <summary>
    /// Last choice for a double-click that was not used to resize a column, to start an edit or as
    /// a header double-click.
    /// </summary>
    private Action onRefresh;
    /// <summary>
    /// Receives the selected header column indexes when a header drag starts. Items it returns that
    /// are Tuple&lt;string, object&gt; are stored in the DataObject under their name; other items
    /// are stored under their own type.
    /// </summary>
    private Func<List<int>, IEnumerable> dragDataFactory;
    private Action<List<DataGridColumn>, int> onColumnsReordered;
    private Action<TableSelection, int> onRowsDropped;
    /// <summary>
    /// Raised right before and after DragDrop.DoDragDrop. That call blocks until the drag ends, so
    /// the end callback follows a drop or a cancel.
    /// </summary>
    private Action onDragStarted;
    private Action onDragEnded;
    /// <summary>
    /// Decides per row whether the filled mark is drawn inside the expander outline.
    /// </summary>
    private Func<int, bool> rowHasIcon;
    /// <summary>
    /// Invoked with the focused row when a press lands inside the 13 px expander box of column 0.
    /// </summary>
    private Action<int> onIconClick;
    /// <summary>
    /// Custom drawing hook called for each visible cell after its background fill and before the
    /// corner indicator and text, so anything it draws sits under the text.
    /// </summary>
    private Action<DrawingContext, int, int, Rect> cellPainter;
    /// <summary>
    /// When it returns true for (column, row), the shared corner-indicator geometry is drawn at the
    /// cell's top-right corner.
    /// </summary>
    private Func<int, int, bool> cellHasIndicator;
    /// <summary>
    /// Supplies the image drawn in column 0 when row icons are shown. A null delegate or a null
    /// result leaves the icon slot empty.
    /// </summary>
    private Func<int, ImageSource> rowImageFactory;
    /// <summary>
    /// Invoked at the start of each render pass that actually draws, after the design-mode and
    /// infinite-viewport checks.
    /// </summary>
    private Action onLayoutUpdated;
    private Action onBeforeRender;

    /// <summary>
    /// Captured when a resize press starts. During the drag the new width is resizeStartWidth plus
    /// the horizontal distance moved since resizeStartX.
    /// </summary>
    private double resizeStartWidth;
    private double resizeStartX;

    /// <summary>
    /// The row menu opens on a right click over a data cell. The column menu opens on a right click
    /// in the row header, where the focused column is -1 and the focused row is at least 0.
    /// </summary>
    private ContextMenu rowContextMenu;
    private ContextMenu columnContextMenu;

    /// <summary>
    /// Set by UpdateVisibleRange. With zero rows, firstVisibleRow and lastVisibleRow both become
    /// -1, and OnRender skips the cell and row-header loops because lastVisibleRow is below 0.
    /// </summary>
    private int visibleRowCount;
    private int visibleColumnCount;
    private int firstVisibleRow;
    private int lastVisibleRow;
    private int firstVisibleColumn;
    private int lastVisibleColumn;
    /// <summary>
    /// Position of the last press, used as the origin of the drag threshold. It is null between
    /// presses and is reset after a mouse-up or a drop.
    /// </summary>
    private Point? mouseDownPosition;

    private readonly GridHostControl host;
    /// <summary>
    /// Its tick scrolls by scrollDirection. OnMouseUp, OnDrop and OnDragLeave stop it and OnMouseUp
    /// resets the direction to 0.
    /// </summary>
    private readonly DispatcherTimer scrollTimer;
    /// <summary>
    /// scrollHorizontally picks the axis for a timer tick. The sign of scrollDirection gives the
    /// direction and its size multiplies the step, and 0 makes a tick do nothing.
    /// </summary>
    private bool scrollHorizontally;
    private int scrollDirection;
    /// <summary>
    /// True while the pointer is over the 16 px icon zone at the right end of the hovered header.
    /// It blocks header drags and header double-clicks, and a mouse-up over it opens the header
    /// menu.
    /// </summary>
    private bool isOverHeaderIcon;
    /// <summary>
    /// Records whether the last press already changed selectedRows. A plain press on a header that
    /// is already in a multi-column selection keeps the selection so it can be dragged, and
    /// mouse-up collapses it to that one column only when this is false.
    /// </summary>
    private bool rowsChangedOnMouseDown;
    private ContextMenu headerContextMenu;
    /// <summary>
    /// rowHeight is lineSpacing plus twice cellPadding, as computed in SetFonts. GetHeaderHeight
    /// returns the same value, so the header band is exactly one row tall.
    /// </summary>
    private double rowHeight;
    private double lineSpacing;

    /// <summary>
    /// Set by the owning ScrollViewer. When one is false, the Line, Page and MouseWheel methods for
    /// that axis do nothing.
    /// </summary>
    private bool canVerticallyScroll;
    private bool canHorizontallyScroll;
    private ScrollViewer scrollOwner;

    /// <summary>
    /// Each color has a matching frozen brush, and every Set*Color method rebuilds that brush.
    /// Changes show on the next render, because the setters do not invalidate.
    /// </summary>
    private Color backgroundColor;
    private Color evenRowColor;
    private Color foregroundColor;
    private Color headerForegroundColor;
    private Color headerBackgroundColor;
    private Color lineColor;
    private Color focusBorderColor;
    private Color sortPenColor;
    private Color cornerColor;
    private Color highlightColor;
    private Color hoverColor;
    private Color rowHighlightColor;
    private Color columnHighlightColor;
    private Color headerTextColor;
    private Color sortColor;

    private Brush backgroundBrush;
    private Brush evenRowBrush;
    private Brush foregroundBrush;
    private Brush headerForegroundBrush;
    private Brush headerBackgroundBrush;
    private Brush lineBrush;
    private Brush focusBorderBrush;
    private Brush sortPenBrush;
    private Brush cornerBrush;
    private Brush highlightBrush;
    private Brush hoverBrush;
    private Brush rowHighlightBrush;
    private Brush columnHighlightBrush;
    private Brush headerTextBrush;
    private Brush sortBrush;

    /// <summary>
    /// linePen and sortPen are rebuilt by SetPenColor and SetSortPenColor. dashedPen and typeface
    /// are created lazily and cached.
    /// </summary>
    private Pen dashedPen;
    private Pen linePen;
    private Pen sortPen;
    private Typeface typeface;

    /// <summary>
    /// isEditable allows editing at all, while isEditing is true only while the edit box is open
    /// over the focused cell.
    /// </summary>
    private bool isEditable;
    private bool isEditing;
    private Func<int, int, string, bool> editValidator;
    private ActionTextBox editBox;

    /// <summary>
    /// Each adorner is added at most once. Show does nothing while its field is non-null, so the
    /// marker moves only after a Hide.
    /// </summary>
    private OffsetMarkerAdorner columnAdorner;
    private ResizeGuideAdorner rowAdorner;

    /// <summary>
    /// Passed as both the horizontal and the vertical drag threshold to IsDragBeyondThreshold in
    /// OnMouseMove.
    /// </summary>
    private int iconSize = 2;
    /// <summary>
    /// Pixel size of row icons. Column 0 indents its text by this value plus 4 when icons are
    /// shown, and the minimum width of that column grows by the same amount.
    /// </summary>
    private int iconSizeValue = 16;
    /// <summary>
    /// Scroll state in pixels. offset.Y is kept at a multiple of rowHeight by ScrollTo, extent
    /// comes from UpdateExtent, and viewport is the constraint from the last measure pass.
    /// </summary>
    private Point offset = new Point(0, 0);
    private Size extent = new Size(0, 0);
    private Size viewport = new Size(0, 0);

    /// <summary>
    /// -1 means no focus on that axis. Row -1 with a column of 0 or more means a header cell has
    /// focus, and column -1 with a row of 0 or more means a row-header cell has focus.
    /// </summary>
    private int focusedRow = -1;
    private int focusedColumn = -1;
    /// <summary>
    /// selectedRows holds column indexes, filled by header clicks and the Left/Right keys.
    /// selectedColumns holds row indexes, filled by row-header clicks and the Up/Down keys.
    /// SortedSet keeps them ascending and ignores duplicate adds.
    /// </summary>
    private SortedSet<int> selectedRows = new SortedSet<int>();
    private SortedSet<int> selectedColumns = new SortedSet<int>();
    /// <summary>
    /// Index of the column being resized, or -1. While it is set, OnMouseMove resizes instead of
    /// hovering or dragging.
    /// </summary>
    private int resizingColumn = -1;

    /// <summary>
    /// Header column under the last press, recorded only when a header click handler is set. The
    /// click fires on mouse-up and then this field is reset.
    /// </summary>
    private int pressedHeaderColumn = -1;
    /// <summary>
    /// Fixed ends of Shift ranges. selectedRowsAnchor is a column index and selectedColumnsAnchor
    /// is a row index, and -1 means the next Shift action sets the anchor at the current position.
    /// </summary>
    private int selectedRowsAnchor = -1;
    private int selectedColumnsAnchor = -1;

    private string emptyText = GridHostControl._title;
    /// <summary>
    /// Header column under the pointer while hover icons are shown, or -1. The hover image and the
    /// icon hit zone are drawn and tested only for this column.
    /// </summary>
    private int hoveredHeaderColumn = -1;
    /// <summary>
    /// Loaded the first time a hovered header is drawn. Its width plus 8 is the space reserved at
    /// the right of that header.
    /// </summary>
    public Lazy<ImageSource> sortArrowImage = new Lazy<ImageSource>(() => ResourceLoader.GetImage(ResourceStrings.ResolveString(548569363)));
    private string fontFamilyName = ResourceStrings.ResolveString(548664302);
    /// <summary>
    /// Starting values for SetFonts. maxTextLength is replaced by SetFonts, which runs in the
    /// constructor.
    /// </summary>
    private int fontSize = 11;
    private int cellPadding = 2;
    private int maxTextLength = 1000;

    /// <summary>
    /// Parsed once on first use. Every draw clones the geometry before setting Transform, so the
    /// shared instance is never moved.
    /// </summary>
    public Lazy<Geometry> expanderMark = new Lazy<Geometry>(() => Geometry.Parse(ResourceStrings.ResolveString(548569346)));
    public Lazy<Geometry> expanderOutline = new Lazy<Geometry>(() => Geometry.Parse(ResourceStrings.ResolveString(548569308)));
    /// <summary>
    /// Controls only the tooltips for data cells. Header tooltips do not check it.
    /// </summary>
    private bool showTooltips = true;

    //Tool Tips
    private readonly ToolTip toolTip = new ToolTip() { Placement = PlacementMode.Mouse };
    /// <summary>
    /// Cell that the current tooltip belongs to. UpdateToolTip does its work only when the pointer
    /// enters a different cell, so the tooltip is not rebuilt on every move.
    /// </summary>
    private int toolTipRow = -1;
    private int toolTipColumn = -1;

    #endregion //Member Variables

    #region Constructors

    /// <summary>
    /// Construction order matters. columns must exist before SetFonts, because SetRowHeight calls
    /// ForceInvalidate and that reads columns.Count. The edit box comes last because its height is
    /// taken from the row height.
    /// </summary>
    public VirtualGrid(GridHostControl host)
    {
        this.host = host;
        columns = new DataGridColumnCollection(this.host);

        // Reads the colors from resources through FindResource and builds their frozen brushes and
        // pens before any render can use them.
        InitializeColors();
        SetFonts();

        // Focusable lets OnKeyDown and text input reach the grid. The default focus visual is
        // removed because OnRender draws its own dashed focus rectangle.
        Focusable = true;
        FocusVisualStyle = null;

        // Pixel snapping and display-mode text keep the 1 px grid lines drawn at half-pixel
        // offsets crisp.
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;

        TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
        TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);

        // The Loaded handler subscribes to ScrollOwner.ScrollChanged, so ScrollOwner must already
        // be set by then.
        this.Loaded += new RoutedEventHandler(VirtualGrid_Loaded);

        scrollTimer = ControlFactory.CreateTimer(100, false, new EventHandler(OnDispatcherTimerTick));

        // Runs after SetFonts so the edit box gets the final row height and font.
        SetupCellEditBox();
    }

    #endregion //Constructors

    #region Settings

    public bool GetAllowSort()
    {
        return allowSort;
    }

    public void SetAllowSort(bool value)
    {
        allowSort = value;
    }

    public bool GetAllowReorder()
    {
        return allowReorder;
    }

    public void SetAllowReorder(bool value)
    {
        allowReorder = value;
    }

    public bool GetAllowRowSelect()
    {
        return allowRowSelect;
    }

    public void SetAllowRowSelect(bool value)
    {
        allowRowSelect = value;
    }

    public int GetIconSize()
    {
        return iconSize;
    }

    public void SetIconSize(int value)
    {
        iconSize = value;
    }

    public bool GetAllowColumnSelect()
    {
        return allowColumnSelect;
    }

    public void SetAllowColumnSelect(bool value)
    {
        allowColumnSelect = value;
    }

    public bool GetAllowEdit()
    {
        return allowEdit;
    }

    public void SetAllowEdit(bool value)
    {
        allowEdit = value;
    }

    public bool GetAllowResize()
    {
        return allowResize;
    }

    public void SetAllowResize(bool value)
    {
        allowResize = value;
    }

    public bool GetShowRowHeader()
    {
        return showRowHeader;
    }

    /// <summary>
    /// rowHeaderWidth only changes on the next ForceInvalidate, so a Refresh is needed before the
    /// column offsets include or drop the row header.
    /// </summary>
    public void SetShowRowHeader(bool value)
    {
        showRowHeader = value;
    }

    public bool GetShowFocusRect()
    {
        return showFocusRect;
    }

    public void SetShowFocusRect(bool value)
    {
        showFocusRect = value;
    }

    public bool GetShowGridLines()
    {
        return showGridLines;
    }

    public void SetShowGridLines(bool value)
    {
        showGridLines = value;
    }

    public bool GetShowRowExpander()
    {
        return showRowExpander;
    }

    /// <summary>
    /// The expander applies only to column 0 (see HasRowExpander), and it adds 17 px of indent and
    /// minimum width there.
    /// </summary>
    public void SetShowRowExpander(bool value)
    {
        showRowExpander = value;
    }

    public bool GetShowHoverIcons()
    {
        return showHoverIcons;
    }

    public void SetShowHoverIcons(bool value)
    {
        showHoverIcons = value;
    }

    public bool GetShowRowIcons()
    {
        return showRowIcons;
    }

    public void SetShowRowIcons(bool value)
    {
        showRowIcons = value;
    }

    public int GetIconSizeValue()
    {
        return iconSizeValue;
    }

    public void SetIconSizeValue(int value)
    {
        iconSizeValue = value;
    }

    public bool GetShowSelectionMarks()
    {
        return showSelectionMarks;
    }

    public void SetShowSelectionMarks(bool value)
    {
        showSelectionMarks = value;
    }

    #endregion //Settings

    #region Delegates

    public Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> GetCellTextProvider()
    {
        return cellTextProvider;
    }

    /// <summary>
    /// The provider runs for every visible cell on each render, and also for editing, auto-size and
    /// tooltips.
    /// </summary>
    public void SetCellTextProvider(Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> value)
    {
        cellTextProvider = value;
    }

    public Func<int, int, bool> GetCellBackgroundFunc()
    {
        return cellBackgroundFunc;
    }

    public void SetCellBackgroundFunc(Func<int, int, bool> value)
    {
        cellBackgroundFunc = value;
    }

    public Func<int, Brush> GetRowBrushFunc()
    {
        return rowBrushFunc;
    }

    public void SetRowBrushFunc(Func<int, Brush> value)
    {
        rowBrushFunc = value;
    }

    public Action<int, int> GetOnCellClick()
    {
        return onCellClick;
    }

    public void SetOnCellClick(Action<int, int> value)
    {
        onCellClick = value;
    }

    public Action<int, int> GetOnColumnResized()
    {
        return onColumnResized;
    }

    public void SetOnColumnResized(Action<int, int> value)
    {
        onColumnResized = value;
    }

    public Func<int, int, bool> GetOnBeforeClick()
    {
        return onBeforeClick;
    }

    public void SetOnBeforeClick(Func<int, int, bool> value)
    {
        onBeforeClick = value;
    }

    public Action GetOnSelectionChanged()
    {
        return onSelectionChanged;
    }

    public void SetOnSelectionChanged(Action value)
    {
        onSelectionChanged = value;
    }

    public Action GetOnRowClick()
    {
        return onRowClick;
    }

    public void SetOnRowClick(Action value)
    {
        onRowClick = value;
    }

    public Action GetOnRowActivated()
    {
        return onRowActivated;
    }

    public void SetOnRowActivated(Action value)
    {
        onRowActivated = value;
    }

    public Action<int> GetOnHeaderClick()
    {
        return onHeaderClick;
    }

    public void SetOnHeaderClick(Action<int> value)
    {
        onHeaderClick = value;
    }

    public Action<int> GetOnHeaderDoubleClick()
    {
        return onHeaderDoubleClick;
    }

    public void SetOnHeaderDoubleClick(Action<int> value)
    {
        onHeaderDoubleClick = value;
    }

    public Action GetOnColumnDrop()
    {
        return onColumnDrop;
    }

    public void SetOnColumnDrop(Action value)
    {
        onColumnDrop = value;
    }

    public Action GetOnRefresh()
    {
        return onRefresh;
    }

    public void SetOnRefresh(Action value)
    {
        onRefresh = value;
    }

    public Func<List<int>, IEnumerable> GetDragDataFactory()
    {
        return dragDataFactory;
    }

    public void SetDragDataFactory(Func<List<int>, IEnumerable> value)
    {
        dragDataFactory = value;
    }

    public Action<List<DataGridColumn>, int> GetOnColumnsReordered()
    {
        return onColumnsReordered;
    }

    public void SetOnColumnsReordered(Action<List<DataGridColumn>, int> value)
    {
        onColumnsReordered = value;
    }

    public Action<TableSelection, int> GetOnRowsDropped()
    {
        return onRowsDropped;
    }

    public void SetOnRowsDropped(Action<TableSelection, int> value)
    {
        onRowsDropped = value;
    }

    public Action GetOnDragStarted()
    {
        return onDragStarted;
    }

    public void SetOnDragStarted(Action value)
    {
        onDragStarted = value;
    }

    public Action GetOnDragEnded()
    {
        return onDragEnded;
    }

    public void SetOnDragEnded(Action value)
    {
        onDragEnded = value;
    }

    public Func<int, bool> GetRowHasIcon()
    {
        return rowHasIcon;
    }

    public void SetRowHasIcon(Func<int, bool> value)
    {
        rowHasIcon = value;
    }

    public Action<int> GetOnIconClick()
    {
        return onIconClick;
    }

    public void SetOnIconClick(Action<int> value)
    {
        onIconClick = value;
    }

    public Action<DrawingContext, int, int, Rect> GetCellPainter()
    {
        return cellPainter;
    }

    public void SetCellPainter(Action<DrawingContext, int, int, Rect> value)
    {
        cellPainter = value;
    }

    public Func<int, int, bool> GetCellHasIndicator()
    {
        return cellHasIndicator;
    }

    public void SetCellHasIndicator(Func<int, int, bool> value)
    {
        cellHasIndicator = value;
    }

    public Func<int, ImageSource> GetRowImageFactory()
    {
        return rowImageFactory;
    }

    public void SetRowImageFactory(Func<int, ImageSource> value)
    {
        rowImageFactory = value;
    }

    public Action GetOnLayoutUpdated()
    {
        return onLayoutUpdated;
    }

    public void SetOnLayoutUpdated(Action value)
    {
        onLayoutUpdated = value;
    }

    public Action GetOnBeforeRender()
    {
        return onBeforeRender;
    }

    public void SetOnBeforeRender(Action value)
    {
        onBeforeRender = value;
    }

    #endregion //Delegates

    #region Selection

    public int GetFocusedRow()
    {
        return focusedRow;
    }

    /// <summary>
    /// Stores the value without a range check or a redraw. SetFocus is the checked path that also
    /// keeps the selection sets, the scrolling and the callbacks in step.
    /// </summary>
    public void SetFocusedRow(int value)
    {
        focusedRow = value;
    }

    public int GetFocusedColumn()
    {
        return focusedColumn;
    }

    public void SetFocusedColumn(int value)
    {
        focusedColumn = value;
    }

    public SortedSet<int> GetSelectedRows()
    {
        return selectedRows;
    }

    /// <summary>
    /// Replaces the set instance. GetSelectedRows returns the live set, which the mouse and key
    /// handlers change in place.
    /// </summary>
    public void SetSelectedRows(SortedSet<int> value)
    {
        selectedRows = value;
    }

    public SortedSet<int> GetSelectedColumns()
    {
        return selectedColumns;
    }

    public void SetSelectedColumns(SortedSet<int> value)
    {
        selectedColumns = value;
    }

    #endregion //Selection

    #region ContextMenus

    public ContextMenu GetRowContextMenu()
    {
        return rowContextMenu;
    }

    public void SetRowContextMenu(ContextMenu value)
    {
        rowContextMenu = value;
    }

    public ContextMenu GetColumnContextMenu()
    {
        return columnContextMenu;
    }

    public void SetColumnContextMenu(ContextMenu value)
    {
        columnContextMenu = value;
    }

    public string GetEmptyText()
    {
        return emptyText;
    }

    public void SetEmptyText(string value)
    {
        emptyText = value;
    }

    public ContextMenu GetHeaderContextMenu()
    {
        return headerContextMenu;
    }

    /// <summary>
    /// Passing null throws here, because the Closed subscription dereferences the menu. Each call
    /// adds the handler to the menu passed in, so the menu's closing triggers a fresh hover check.
    /// </summary>
    public void SetHeaderContextMenu(ContextMenu value)
    {
        headerContextMenu = value;
        headerContextMenu.Closed += new RoutedEventHandler(OnTest);
    }

    #endregion //ContextMenus

    #region Events

    /// <summary>
    /// Every scroll change redraws the grid. ScrollTo relies on this, since it recomputes the
    /// visible range but does not call InvalidateVisual itself.
    /// </summary>
    private void VirtualGrid_Loaded(object sender, RoutedEventArgs e)
    {
        this.ScrollOwner.ScrollChanged += new ScrollChangedEventHandler(OnScrollOwnerScrollChanged);
    }

    /// <summary>
    /// One tick scrolls horizontally by 10 px times scrollDirection, or vertically by whole rows
    /// times scrollDirection. ScrollTo then clamps the offset to the extent.
    /// </summary>
    private void OnDispatcherTimerTick(object sender, EventArgs e)
    {
        if (scrollDirection == 0)
        {
            return;
        }

        if (scrollHorizontally)
        {
            //Scrolled Left or Right
            SetHorizontalOffset(HorizontalOffset + (scrollDirection * 10));
            return;
        }

        //Scrolled Up or Down
        SetVerticalOffset(VerticalOffset + (scrollDirection * GetRowHeight()));
    }

    /// <summary>
    /// Runs when the header menu closes. OnMouseLeave keeps the hover highlight while that menu is
    /// open, so the hovered column and icon state are recomputed here from the current pointer
    /// position and the grid is redrawn.
    /// </summary>
    private void OnTest(object sender, RoutedEventArgs e)
    {
        if (GetShowHoverIcons())
        {
            var mousePosition = Mouse.GetPosition(this);

            hoveredHeaderColumn = GetHeaderColumnAt(mousePosition);

            isOverHeaderIcon = hoveredHeaderColumn > -1 &&
                GetHeaderIconColumnAt(mousePosition) == hoveredHeaderColumn;

            this.InvalidateVisual();
        }
    }

    private void OnScrollOwnerScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        InvalidateVisual();
    }

    #endregion //Events

    #region Refresh

    /// <summary>
    /// Marks arrange and measure dirty, tells the ScrollViewer to re-read the scroll values,
    /// recomputes the extent and visible range at once so code running right after sees current
    /// values, and then asks for a redraw.
    /// </summary>
    public void Refresh()
    {
        InvalidateArrange();
        InvalidateMeasure();
        ScrollOwner.InvalidateScrollInfo();
        ForceInvalidate();
        InvalidateVisual();
    }

    /// <summary>
    /// Setting the row count to 0 first shrinks the extent, so the offset resets below fall to 0.
    /// Any open edit is cancelled without validation.
    /// </summary>
    public void Reset(bool clearColumns, bool refresh)
    {
        SetScrollToColumn(0);
        if (clearColumns)
        {
            columns.Clear();
        }

        SetFocusedColumn(-1);
        SetFocusedRow(-1);
        GetSelectedRows().Clear();
        GetSelectedColumns().Clear();
        SetHorizontalOffset(0);
        SetVerticalOffset(0);

        if (IsEditing())
        {
            CancelEdit();
        }

        resizingColumn = -1;

        if (refresh)
        {
            Refresh();
        }
    }

    #endregion //Refresh

    #region Rendering

    /// <summary>
    /// Paints in layers, each over the previous: background, alternate fill for the visible rows,
    /// cells column by column with a horizontal line per row, outer borders, headers with sort
    /// arrows and hover image, and finally the row-number column, which covers any cells scrolled
    /// beneath it.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        if (WpfUtil.IsDesignMode())
        {
            return;
        }

        // An unconstrained measure gives an infinite viewport, and nothing can be laid out against
        // that.
        if (double.IsInfinity(this.ViewportWidth) || double.IsInfinity(this.ViewportHeight))
        {
            return;
        }

        GetOnLayoutUpdated()?.Invoke();

        // Clears the whole viewport with the background brush, so areas beyond the last row or
        // column show this color.
        dc.DrawRectangle(backgroundBrush, null, new Rect(0, 0, this.ViewportWidth, this.ViewportHeight));

        // With no columns only the empty text is drawn, centered within a width of 20 px less than
        // the viewport and starting at (10, 5).
        if (CollectionUtil.IsListNullOrEmpty(columns))
        {
            FormattedText emptyFormattedText = WpfUtil.FormatText(GetEmptyText(), GetTypeface(), GetFontSize(), false, false,
                ViewportWidth - 20, ViewportHeight, TextAlignment.Center, foregroundBrush, true);
            dc.DrawText(emptyFormattedText, new Point(10, 5));
            return;
        }

        // Left edge of the first visible column in viewport coordinates. Example: row header 30,
        // columns 100 wide, HorizontalOffset 150 gives firstVisibleColumn 1 (content range 130 to
        // 230), so scrollX is 130 - 150 = -20 and column 1 starts 20 px left of the viewport.
        double scrollX = GetColumnOffset(firstVisibleColumn) - HorizontalOffset;
        double x = scrollX;

        // lastVisibleRow is -1 when there are no rows, which skips the cell area entirely.
        if (lastVisibleRow >= 0)
        {
            // The even-row fill spans from the viewport's left edge to the right edge of the last
            // visible column and covers the visible rows, minus 1 px so the last grid line stays
            // visible.
            double areaWidth = GetColumnOffset(lastVisibleColumn) + columns[lastVisibleColumn].DisplayWidth - HorizontalOffset;
            double areaHeight = (lastVisibleRow - firstVisibleRow + 1) * GetRowHeight() - 1;
            if (areaWidth > 0 && areaHeight > 0)
            {
                dc.DrawRectangle(evenRowBrush, null, new Rect(0, GetHeaderHeight(), areaWidth, areaHeight));
            }

            // Columns form the outer loop so x advances once per column, and each inner pass draws
            // that column's visible rows.
            for (int column = firstVisibleColumn; column <= lastVisibleColumn; column++)
            {
                for (int row = firstVisibleRow; row <= lastVisibleRow; row++)
                {
                    Tuple<string, TextAlignment, Brush, Brush> formattedCell;
                    if (GetCellTextProvider() != null)
                    {
                        formattedCell = GetCellTextProvider().Invoke(column, row);
                    }
                    else
                    {
                        formattedCell = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
                    }

                    bool isClickable = false;
                    if (GetCellBackgroundFunc() != null)
                    {
                        isClickable = GetCellBackgroundFunc().Invoke(column, row);
                    }

                    // Top of the row in viewport coordinates. Example: row 5, rowHeight 20, header
                    // 20, VerticalOffset 40 gives 100 + 20 - 40 = 80.
                    double yStart = (row * GetRowHeight()) + GetHeaderHeight() - VerticalOffset;

                    // One pixel is trimmed from the right and the bottom so fills leave the
                    // grid-line pixels untouched.
                    Rect bounds = CreateCellBoundingRectangle(x, yStart, columns[column].DisplayWidth, GetRowHeight());

                    // Only column 0 can carry an expander (17 px) and an icon (icon size + 4).
                    // Both shift the text to the right and narrow its width.
                    bool hasExpander = HasRowExpander(column);
                    int expanderIndent = hasExpander ? 17 : 0;
                    bool hasIcon = HasRowIcon(column);
                    int iconIndent = hasIcon ? GetIconSizeValue() + 4 : 0;

                    // Because && binds tighter than ||, a cell counts as selected when its column
                    // is in selectedRows while the header row has focus, or when its row is in
                    // selectedColumns while the row header has focus or selection marks are shown.
                    bool isFocused = column == GetFocusedColumn() && row == GetFocusedRow();
                    bool isSelected = GetSelectedRows().Contains(column) && GetFocusedRow() == -1 ||
                        GetSelectedColumns().Contains(row) && (GetFocusedColumn() == -1 || GetShowSelectionMarks());

                    // Plain cell: the provider's background, custom painting, the indicator and
                    // the text in the provider's text brush or the default foreground.
                    if (!isFocused && !isSelected)
                    {
                        if (formattedCell.Item3 != null)
                        {
                            dc.DrawRectangle(formattedCell.Item3, null, bounds);
                        }

                        GetCellPainter()?.Invoke(dc, column, row, bounds);

                        if (GetCellHasIndicator()?.Invoke(column, row) ?? false)
                        {
                            Geometry indicator = DataGridColumn.CornerIndicatorGeometry.Value.Clone();
                            indicator.Transform = new TranslateTransform(x + columns[column].DisplayWidth - indicator.Bounds.Width, yStart);
                            dc.DrawGeometry(cornerBrush, null, indicator);
                        }

                        Brush textBrush = formattedCell.Item4 ?? foregroundBrush;
                        // The text gets 4 px of padding plus any expander and icon indent taken
                        // from the column width. A width with no room for even one character
                        // returns null and no text is drawn.
                        FormattedText formattedText = MakeFormattedTextForCell(formattedCell.Item1, isClickable,
                            columns[column].DisplayWidth - 4 - expanderIndent - iconIndent,
                            GetRowHeight() - 1, formattedCell.Item2, textBrush);

                        if (formattedText != null)
                        {
                            double y = yStart + ((GetRowHeight() - GetLineSpacing()) / 2);
                            dc.DrawText(formattedText, new Point(x + 1.5 + expanderIndent + iconIndent, y));
                        }
                    }
                    else
                    {
                        // Focused or selected cell: its highlight fill replaces the normal
                        // background. Its text falls back to sortBrush, and the focused cell may
                        // also get a dashed rectangle.
                        Brush b = null;

                        if (isFocused)
                        {
                            // A transparent highlight color, which is the default set by
                            // InitializeColors, means the provider's own cell background is used
                            // instead of a highlight fill.
                            b = rowHighlightColor != Colors.Transparent ?
                                rowHighlightBrush :
                                formattedCell.Item3;
                        }
                        else if (isSelected)
                        {
                            b = columnHighlightColor != Colors.Transparent ?
                                columnHighlightBrush :
                                formattedCell.Item3;
                        }

                        if (b != null)
                        {
                            dc.DrawRectangle(b, null, bounds);
                        }

                        GetCellPainter()?.Invoke(dc, column, row, bounds);

                        if (GetCellHasIndicator()?.Invoke(column, row) ?? false)
                        {
                            Geometry indicator = DataGridColumn.CornerIndicatorGeometry.Value.Clone();
                            indicator.Transform = new TranslateTransform(x + columns[column].DisplayWidth - indicator.Bounds.Width, yStart);
                            dc.DrawGeometry(cornerBrush, null, indicator);
                        }

                        Brush brushColor = formattedCell.Item4 ?? sortBrush;
                        FormattedText formattedText = MakeFormattedTextForCell(formattedCell.Item1, isClickable,
                            columns[column].DisplayWidth - 4 - expanderIndent - iconIndent,
                            GetRowHeight() - 1, formattedCell.Item2, brushColor);

                        if (formattedText != null)
                        {
                            double y = yStart + ((GetRowHeight() - GetLineSpacing()) / 2);
                            dc.DrawText(formattedText, new Point(x + 1.5 + expanderIndent + iconIndent, y));
                        }

                        // The dashed rectangle is inset by 0.5 px so its 1 px stroke falls on
                        // whole pixels inside the trimmed cell bounds.
                        if (GetShowFocusRect() && isFocused)
                        {
                            dc.DrawRectangle(null, GetDashedPen(), CreateCellBoundingRectangleInflated(
                                x, yStart, columns[column].DisplayWidth, GetRowHeight()));
                        }
                    }

                    // Drawn after the text so the expander and icon sit on top. The icon starts
                    // after the expander's indent.
                    if (hasExpander)
                    {
                        DrawRowExpander(dc, x, yStart, row);
                    }
                    if (hasIcon)
                    {
                        DrawRowIcon(dc, x + expanderIndent, yStart, row);
                    }

                    // Each row line is drawn only while painting the first visible column, so it
                    // is drawn once per row yet spans the full extent width. The -0.5 centers the
                    // 1 px stroke on a pixel row.
                    yStart += GetRowHeight();
                    if (column == firstVisibleColumn)
                    {
                        dc.DrawLine(linePen, new Point(0, yStart - 0.5), new Point(this.ExtentWidth - this.HorizontalOffset, yStart - 0.5));
                    }
                }

                x += columns[column].DisplayWidth;
            }
        }

        // The outer top and left borders are drawn only when grid lines are enabled. The
        // per-column vertical lines and the header bottom line are drawn regardless.
        if (GetShowGridLines())
        {
            //print the top and left borders of the whole grid
            dc.DrawLine(linePen, new Point(0.5, 0), new Point(0.5, this.ExtentHeight - VerticalOffset - 1));
            dc.DrawLine(linePen, new Point(0, 0.5), new Point(this.ExtentWidth - HorizontalOffset, 0.5));
        }

        // Second pass over the same columns for the header band, starting again from scrollX.
        x = scrollX;
        for (int column = firstVisibleColumn; column <= lastVisibleColumn; column++)
        {
            // A header shows as focused only when sorting is allowed and focus is on that header
            // with no row focused. A header selected through selectedRows uses the hover brush.
            bool isFocusedHeader = GetAllowSort() && GetFocusedColumn() == column && GetFocusedRow() == -1;
            bool isSelectedHeader = GetSelectedRows().Contains(column) && GetFocusedRow() == -1;
            Brush fillBrush;
            if (isFocusedHeader)
            {
                fillBrush = highlightBrush;
            }
            else if (isSelectedHeader)
            {
                fillBrush = hoverBrush;
            }
            else
            {
                fillBrush = headerBackgroundBrush;
            }

            // With grid lines the header fill starts at y = 1, so the top border line drawn at 0.5
            // stays visible.
            Rect bounds = new Rect(x, GetShowGridLines() ? 1 : 0, columns[column].DisplayWidth, GetHeaderHeight() - 1);
            dc.DrawRectangle(fillBrush, null, bounds);

            Brush foreBrush = null;

            if (GetRowBrushFunc() != null)
            {
                foreBrush = GetRowBrushFunc().Invoke(column);
            }
            else if (isFocusedHeader || isSelectedHeader)
            {
                foreBrush = headerTextBrush;
            }
            else
            {
                foreBrush = headerForegroundBrush;
            }

            // Width reserved at the left for the sort arrow, used only when hover icons move the
            // arrow there.
            double xStart = 0;

            // The sort arrow is normally right-aligned 4 px from the edge. With hover icons the
            // right edge holds the hover image, so the arrow goes 4 px from the left and the text
            // starts after it, at arrow width + 8.
            if (columns[column].SortIndicatorType != SortIndicator.None)
            {
                Geometry geometry = columns[column].SortIndicatorType == SortIndicator.Ascending ?
                    DataGridColumn.ArrowUpGeometry.Value.Clone() :
                    DataGridColumn.ArrowDownGeometry.Value.Clone();

                double gX;
                if (!GetShowHoverIcons())
                {
                    gX = x + columns[column].DisplayWidth - (geometry.Bounds.Width + 4);
                }
                else
                {
                    gX = x + 4;
                }

                //Anchor geometry vertically to center
                double gY = (GetHeaderHeight() - geometry.Bounds.Height) / 2;

                geometry.Transform = new TranslateTransform(gX, gY);

                Brush b = columns[column].SortIndicatorBrush ?? sortPenBrush;

                dc.DrawGeometry(b, null, geometry);
                xStart = geometry.Bounds.Width + 8;
            }

            double yPosition = 0;
            // A column with a highlight type gets a line along the top of its header, and
            // yPosition moves the focus rectangle and the icon backdrop down by 2 px so they do
            // not cover it.
            if (columns[column].HighlightType != default)
            {
                dc.DrawLine(columns[column].HighlightPen, new Point(x, 1),
                    new Point(x + columns[column].DisplayWidth, 1));

                yPosition = 2;
            }

            if (columns[column].HasCornerIndicator)
            {
                Geometry geometry = DataGridColumn.CornerIndicatorGeometry.Value.Clone();
                geometry.Transform = new TranslateTransform(x + columns[column].DisplayWidth - geometry.Bounds.Width, 0);
                dc.DrawGeometry(cornerBrush, null, geometry);
            }

            // Only the hovered header shows the hover image. The header text loses the image width
            // plus 8, truncated to whole pixels.
            double indexImageWidth = 0;
            if (GetShowHoverIcons() && hoveredHeaderColumn == column)
            {
                ImageSource indexImage = sortArrowImage.Value;
                indexImageWidth = (int)indexImage.Width + 8;

                // The backdrop behind the image is drawn only while the pointer is over the icon
                // zone, and it starts under the highlight line when there is one.
                if (isOverHeaderIcon)
                {
                    double yPosition2 = GetShowGridLines() ? 1 : 0;
                    yPosition2 = yPosition2 + yPosition;

                    Rect mouseOverIndicatorRect = new Rect(
                        x + columns[column].DisplayWidth - indexImageWidth,
                        yPosition2,
                        indexImageWidth,
                        GetHeaderHeight() - yPosition - 1);

                    dc.DrawRectangle(focusBorderBrush, null, mouseOverIndicatorRect);
                }

                // Centers the image vertically, rounding up to a whole pixel.
                double imageHeight = Math.Ceiling((GetHeaderHeight() - indexImage.Height) / 2);

                double imageXPosition = x + columns[column].DisplayWidth - (indexImage.Width + 4);

                dc.DrawImage(indexImage, new Rect(imageXPosition, imageHeight, indexImage.Width, indexImage.Height));
            }

            // Header text width is the column width minus the hover image reserve, the left arrow
            // reserve and 4 px of padding.
            FormattedText formattedText = MakeFormattedTextForCell(columns[column].Name, true, columns[column].DisplayWidth - indexImageWidth - xStart - 4,
                GetHeaderHeight() - 1, TextAlignment.Left, foreBrush);

            if (formattedText != null)
            {
                double xPosition = GetShowHoverIcons() && columns[column].SortIndicatorType != SortIndicator.None ? x + xStart : x + 1.5;
                double yPosition3 = (GetHeaderHeight() - GetLineSpacing()) / 2;
                dc.DrawText(formattedText, new Point(xPosition, yPosition3));

                if (GetShowFocusRect() && column == GetFocusedColumn() &&
                    GetFocusedRow() == -1)
                {
                    dc.DrawRectangle(null, GetDashedPen(), CreateCellBoundingRectangleInflated(x, yPosition, columns[column].DisplayWidth,
                        GetHeaderHeight() - yPosition));
                }
            }

            // After each header, a vertical line is drawn at the column's right edge, down through
            // all rows of the extent.
            x += columns[column].DisplayWidth;
            dc.DrawLine(linePen, new Point(x - 0.5, 0), new Point(x - 0.5, this.ExtentHeight - VerticalOffset - 1));
        }

        //print the bottom border of headers
        dc.DrawLine(linePen, new Point(0, GetHeaderHeight() - 0.5), new Point(this.ExtentWidth - HorizontalOffset, GetHeaderHeight() - 0.5));

        // Drawn last so the row numbers cover the cells and headers that scroll horizontally
        // beneath them.
        if (GetShowRowHeader())
        {
            double topLeftSelectorWidth = GetShowGridLines() ? 1 : 0;
            Rect topLeftBounds = new Rect(topLeftSelectorWidth, topLeftSelectorWidth, rowHeaderWidth, GetHeaderHeight() - 1);
            dc.DrawRectangle(headerBackgroundBrush, null, topLeftBounds);

            if (lastVisibleRow >= 0)
            {
                for (int row = firstVisibleRow; row <= lastVisibleRow; row++)
                {
                    // A row-header cell shows as focused only when column selection is allowed and
                    // focus is on that row with no column focused.
                    bool isFocusedRow = GetAllowColumnSelect() && GetFocusedRow() == row && GetFocusedColumn() == -1;
                    bool isSelectedRow = GetSelectedColumns().Contains(row) && GetFocusedColumn() == -1;
                    Brush fillBrush;
                    if (isFocusedRow)
                    {
                        fillBrush = highlightBrush;
                    }
                    else if (isSelectedRow)
                    {
                        fillBrush = hoverBrush;
                    }
                    else
                    {
                        fillBrush = headerBackgroundBrush;
                    }

                    double yStart = row * GetRowHeight() + GetHeaderHeight() - VerticalOffset;

                    Rect bounds = new Rect(topLeftSelectorWidth, yStart, rowHeaderWidth, GetRowHeight() - 1);

                    dc.DrawRectangle(fillBrush, null, bounds);

                    // Row numbers are 1-based and centered in rowHeaderWidth.
                    // ComputeRowHeaderWidth sizes that width from the digit count of the row
                    // count.
                    FormattedText formattedText = WpfUtil.FormatText((row + 1).ToString(), GetTypeface(),
                        GetFontSize(), false,
                        false, rowHeaderWidth, GetRowHeight() - 1, TextAlignment.Center, headerForegroundBrush, true);

                    double y = yStart + ((GetRowHeight() - GetLineSpacing()) / 2);

                    dc.DrawText(formattedText, new Point(0, y));
                }

                //print the left border of numbers
                dc.DrawLine(linePen, new Point(rowHeaderWidth - 0.5, 0),
                    new Point(rowHeaderWidth - 0.5, this.ExtentHeight - VerticalOffset - 1));
            }
        }
    }

    /// <summary>
    /// Returns null for empty text or when the width allows no characters. Otherwise it cuts the
    /// text to a character budget, abbreviates multi-line text with an ellipsis, and formats it
    /// within the given box.
    /// </summary>
    private FormattedText MakeFormattedTextForCell(string rawCellValue,
        bool isClickable, double textMaxWidth, double maxLineHeight,
        TextAlignment alignment, Brush foreBrush)
    {
        if (string.IsNullOrEmpty(rawCellValue))
        {
            return null;
        }

        // The cast applies to the width before the multiplication. With the default maxTextLength
        // of 1000, a width of 80.6 gives 80 * 1000 / 1000 = 80 characters; any width below 1,
        // including the negative widths of very narrow column-0 cells, gives 0.
        int maxChars = (int)textMaxWidth * GetMaxTextLength() / 1000;

        if (maxChars <= 0)
        {
            return null;
        }

        if (rawCellValue.Length > maxChars)
        {
            rawCellValue = rawCellValue.Substring(0, maxChars);
        }

        return WpfUtil.FormatText(
            StringUtil.AbbreviateMultilineTextWithEllipsis(rawCellValue),
            GetTypeface(), GetFontSize(), isClickable,
            false, textMaxWidth, maxLineHeight, alignment, foreBrush, true);
    }

    /// <summary>
    /// Trims the right and bottom pixel so the cell's fill leaves its grid lines visible.
    /// </summary>
    private Rect CreateCellBoundingRectangle(double x, double y, double columnWidth, double FinalCellHeight)
    {
        return new Rect(x, y, columnWidth - 1, FinalCellHeight - 1);
    }

    /// <summary>
    /// Example: (10, 20, 100, 20) is trimmed to (10, 20, 99, 19) and then inflated by -0.5 to
    /// (10.5, 20.5, 98, 18).
    /// </summary>
    private Rect CreateCellBoundingRectangleInflated(double x, double y, double columnWidth, double FinalCellHeight)
    {
        Rect rectangle = CreateCellBoundingRectangle(x, y, columnWidth, FinalCellHeight);
        rectangle.Inflate(-0.5, -0.5);
        return rectangle;
    }

    #endregion //Rendering

    #region Properties

    /// <summary>
    /// Replacing the collection recomputes the extent and visible range but does not redraw.
    /// Callers follow it with Refresh.
    /// </summary>
    public DataGridColumnCollection Columns
    {
        get { return columns; }
        set
        {
            columns = value;

            ForceInvalidate();
        }
    }

    /// <summary>
    /// The value stored here is the row count. Example: 1000 rows at rowHeight 20 give an extent
    /// height of 1000 * 20 + 20 = 20020.
    /// </summary>
    public int GetScrollToColumn()
    {
        return rowCount;
    }

    public void SetScrollToColumn(int column)
    {
        rowCount = column;
        ForceInvalidate();
    }

    /// <summary>
    /// Returns the focused column's name, or an empty string when there are no columns or the focus
    /// is outside 0 to Count - 1, including -1 during row-header focus.
    /// </summary>
    public string GetFocusedColumnName()
    {
        if (!CollectionUtil.IsListNullOrEmpty(columns) &&
            NumberUtil.IsBetween(GetFocusedColumn(), 0, columns.Count - 1, true, true))
        {
            return columns[GetFocusedColumn()].Name;
        }

        return string.Empty;
    }

    public string GetFontFamilyName()
    {
        return fontFamilyName;
    }

    /// <summary>
    /// Clearing typeface makes GetTypeface build a new one for the new family. SetFonts then
    /// recomputes the text budget, line spacing and row height.
    /// </summary>
    public void SetFontFamilyName(string value)
    {
        fontFamilyName = value;
        typeface = null;
        SetFonts();
    }

    public int GetFontSize()
    {
        return fontSize;
    }

    public void SetFontSize(int value)
    {
        fontSize = value;
        SetFonts();
    }

    public int GetCellPadding()
    {
        return cellPadding;
    }

    public void SetCellPadding(int value)
    {
        cellPadding = value;
        SetFonts();
    }

    public double GetRowHeight()
    {
        return rowHeight;
    }

    /// <summary>
    /// Also changes the header height, which returns the same value, and recomputes the extent and
    /// visible range.
    /// </summary>
    public void SetRowHeight(double value)
    {
        rowHeight = value;
        ForceInvalidate();
    }

    public double GetLineSpacing()
    {
        return lineSpacing;
    }

    /// <summary>
    /// Only SetFonts derives the row height from this value. Setting it directly changes text
    /// centering but not the row height.
    /// </summary>
    public void SetLineSpacing(double value)
    {
        lineSpacing = value;
    }

    public int GetMaxTextLength()
    {
        return maxTextLength;
    }

    public void SetMaxTextLength(int value)
    {
        maxTextLength = value;
    }

    /// <summary>
    /// Order matters: the row height uses the line spacing computed just before it. Example: line
    /// spacing 15 and padding 2 give a row height of 15 + 2 * 2 = 19.
    /// </summary>
    private void SetFonts()
    {
        SetMaxTextLength(VirtualGrid2.GetFittingCharCount(GetFontFamilyName(), GetFontSize()));
        SetLineSpacing(WpfUtil.CalculateTextLineHeight(GetFontFamilyName(), GetFontSize()));
        SetRowHeight(GetLineSpacing() + GetCellPadding() * 2);
    }

    public int GetVisibleRowCount()
    {
        return visibleRowCount;
    }

    public int GetVisibleColumnCount()
    {
        return visibleColumnCount;
    }

    public int GetFirstVisibleRow()
    {
        return firstVisibleRow;
    }

    public int GetLastVisibleRow()
    {
        return lastVisibleRow;
    }

    public int GetFirstVisibleColumn()
    {
        return firstVisibleColumn;
    }

    public int GetLastVisibleColumn()
    {
        return lastVisibleColumn;
    }

    #endregion //Properties

    #region Offsets

    /// <summary>
    /// Clamps each axis only when its requested value differs from the current one. A negative
    /// value, or content that fits the viewport, gives 0, and a value past the end gives extent
    /// minus viewport.
    /// </summary>
    public void ScrollTo(double horizontalOffset, double verticalOffset)
    {
        bool changed = false;

        if (offset.X != horizontalOffset)
        {
            changed = true;
            if (horizontalOffset < 0 || viewport.Width >= extent.Width)
            {
                horizontalOffset = 0;
            }
            else if (horizontalOffset + viewport.Width >= extent.Width)
            {
                horizontalOffset = extent.Width - viewport.Width;
            }
            offset.X = horizontalOffset;
        }

        if (offset.Y != verticalOffset)
        {
            changed = true;
            if (verticalOffset < 0 || viewport.Height >= extent.Height)
            {
                verticalOffset = 0;
            }
            else if (verticalOffset + viewport.Height >= extent.Height)
            {
                verticalOffset = extent.Height - viewport.Height;
            }
            // The vertical offset is rounded up to a whole row, so the top visible row is never
            // cut. Example: rowHeight 20 and a requested offset of 45 give 20 * ceil(2.25) = 60.
            offset.Y = GetRowHeight() * Math.Ceiling(verticalOffset / GetRowHeight());
        }

        // There is no InvalidateVisual here. The redraw comes through the arrange pass, which
        // notifies the ScrollViewer, and the ScrollChanged handler.
        if (changed)
        {
            InvalidateArrange();
            ForceInvalidate();
        }
    }

    /// <summary>
    /// The extent comes first because it refreshes rowHeaderWidth, which GetColumnAt uses when the
    /// visible columns are computed.
    /// </summary>
    private void ForceInvalidate()
    {
        UpdateExtent();
        UpdateVisibleRange();
    }

    private void UpdateExtent()
    {
        // The row header is sized from the digit count of the row count, so crossing from 99 to
        // 100 rows widens it.
        rowHeaderWidth = GetShowRowHeader() ? ComputeRowHeaderWidth() : 0;
        // No columns means an extent height of 0, whatever the row count. Otherwise it is the
        // height of all rows plus one header row.
        double height = columns.Count > 0 ? GetScrollToColumn() * GetRowHeight() + GetHeaderHeight() : 0;
        extent = new Size(ComputeTotalWidth(), height);
    }

    /// <summary>
    /// Example: viewport height 220, header 20, rowHeight 20 give visibleRowCount 10. An offset of
    /// 100 gives first 5 and last 15, which is one row more than fits, to include the partly
    /// visible row. Both are then clamped to the last row index.
    /// </summary>
    private void UpdateVisibleRange()
    {
        visibleRowCount = (int)Math.Floor((ViewportHeight - GetHeaderHeight()) / GetRowHeight());
        firstVisibleRow = (int)Math.Floor(VerticalOffset / GetRowHeight());
        lastVisibleRow = firstVisibleRow + visibleRowCount;

        if (firstVisibleRow > GetScrollToColumn() - 1)
        {
            firstVisibleRow = GetScrollToColumn() - 1;
        }

        if (lastVisibleRow > GetScrollToColumn() - 1)
        {
            lastVisibleRow = GetScrollToColumn() - 1;
        }

        // Clamped lookups turn x positions in the row header into column 0 and positions past the
        // last column into the last column. With no columns both become -1.
        firstVisibleColumn = GetColumnAt(HorizontalOffset, true);
        lastVisibleColumn = GetColumnAt(HorizontalOffset + ViewportWidth, true);
        visibleColumnCount = lastVisibleColumn - firstVisibleColumn + 1;
    }

    /// <summary>
    /// Scrolls just far enough to show the cell and returns true if any offset setter was called,
    /// even one the clamp left unchanged. Either axis can be skipped by passing -1.
    /// </summary>
    public bool ScrollIntoView(int column, int row)
    {
        bool scrolled = false;

        if (column != -1)
        {
            double left = GetColumnOffset(column);
            double width = columns[column].DisplayWidth;

            // For a column hidden behind the row header, the column is placed just to the right of
            // it. The right-edge check runs afterwards, so for a column wider than the viewport
            // the right-aligned offset is the one that remains.
            if (left < HorizontalOffset + rowHeaderWidth)
            {
                SetHorizontalOffset(left - rowHeaderWidth);
                scrolled = true;
            }

            if (left + width > HorizontalOffset + ViewportWidth)
            {
                SetHorizontalOffset(left + width - ViewportWidth);
                scrolled = true;
            }
        }

        if (row != -1)
        {
            // Content y of the row's top. The bottom test adds GetHeaderHeight, which equals one
            // row height. Example: row 20, height 20, viewport 220, offset 0 gives top 420, and
            // 440 > 220, so the offset becomes 220.
            double top = row * GetRowHeight() + GetHeaderHeight();

            if (top < VerticalOffset + GetHeaderHeight())
            {
                SetVerticalOffset(top - GetHeaderHeight());
                scrolled = true;
            }

            if (top + GetHeaderHeight() > VerticalOffset + ViewportHeight)
            {
                SetVerticalOffset(top + GetHeaderHeight() - ViewportHeight);
                scrolled = true;
            }
        }

        return scrolled;
    }

    /// <summary>
    /// True only when rows and columns exist and a data cell, not a header or row-header cell, has
    /// focus.
    /// </summary>
    public bool HasColumnSelection()
    {
        return GetScrollToColumn() > 0 && !CollectionUtil.IsListNullOrEmpty(Columns) && GetFocusedRow() > -1 && GetFocusedColumn() > -1;
    }

    /// <summary>
    /// Stores the new viewport, then pulls the offsets back when the viewport has grown, either to
    /// 0 when the content now fits or to extent minus viewport. Example: extent width 800, viewport
    /// 600, offset 300 becomes 200.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        viewport = constraint;
        UpdateExtent();

        double width = ViewportWidth;
        if (width >= extent.Width)
        {
            SetHorizontalOffset(0);
        }
        else if (offset.X + width >= extent.Width)
        {
            SetHorizontalOffset(extent.Width - width);
        }

        double height = ViewportHeight;
        if (height >= extent.Height)
        {
            SetVerticalOffset(0);
        }
        else if (offset.Y + height >= extent.Height)
        {
            SetVerticalOffset(extent.Height - height);
        }

        UpdateVisibleRange();
        return base.MeasureOverride(constraint);
    }

    /// <summary>
    /// Recomputes the layout state and tells the ScrollViewer to re-read the extent, viewport and
    /// offsets so the scrollbars match. ScrollOwner must be set at this point.
    /// </summary>
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        ForceInvalidate();
        ScrollOwner.InvalidateScrollInfo();
        return base.ArrangeOverride(arrangeSize);
    }

    /// <summary>
    /// Each single-axis setter passes the current value of the other axis, so ScrollTo leaves that
    /// axis untouched.
    /// </summary>
    public void SetHorizontalOffset(double horizontalOffset)
    {
        ScrollTo(horizontalOffset, offset.Y);
    }

    public void SetVerticalOffset(double verticalOffset)
    {
        ScrollTo(offset.X, verticalOffset);
    }

    /// <summary>
    /// Returns the rectangle unchanged and scrolls nothing, so child visuals such as the edit box
    /// do not bring themselves into view.
    /// </summary>
    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        return rectangle;
    }

    #endregion //Offsets

    #region IScrollInfo Properties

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

    public double ExtentWidth
    {
        get { return extent.Width; }
    }

    public double ExtentHeight
    {
        get { return extent.Height; }
    }

    public double ViewportWidth
    {
        get { return viewport.Width; }
    }

    public double ViewportHeight
    {
        get { return viewport.Height; }
    }

    public double HorizontalOffset
    {
        get { return offset.X; }
    }

    public double VerticalOffset
    {
        get { return offset.Y; }
    }

    public ScrollViewer ScrollOwner
    {
        get { return scrollOwner; }
        set { scrollOwner = value; }
    }

    #endregion IScrollInfo Properties

    #region IScrollInfo Methods

    /// <summary>
    /// One line is one row. ScrollTo keeps the result on a row boundary.
    /// </summary>
    public void LineDown()
    {
        if (CanVerticallyScroll)
        {
            SetVerticalOffset(this.VerticalOffset + GetRowHeight());
        }
    }

    /// <summary>
    /// Horizontal line steps are a fixed 10 px.
    /// </summary>
    public void LineLeft()
    {
        if (CanHorizontallyScroll)
        {
            SetHorizontalOffset(this.HorizontalOffset - 10);
        }
    }

    public void LineRight()
    {
        if (CanHorizontallyScroll)
        {
            SetHorizontalOffset(this.HorizontalOffset + 10);
        }
    }

    public void LineUp()
    {
        if (CanVerticallyScroll)
        {
            SetVerticalOffset(this.VerticalOffset - GetRowHeight());
        }
    }

    /// <summary>
    /// A wheel notch scrolls 6 rows vertically, or 30 px horizontally in the sideways variants.
    /// </summary>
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

    /// <summary>
    /// A page is the viewport height, which includes the header band. ScrollTo then rounds the
    /// result up to a whole row.
    /// </summary>
    public void PageDown()
    {
        if (CanVerticallyScroll)
        {
            SetVerticalOffset(this.VerticalOffset + this.ViewportHeight);
        }
    }

    public void PageLeft()
    {
        if (CanHorizontallyScroll)
        {
            SetHorizontalOffset(this.HorizontalOffset - this.ViewportWidth);
        }
    }

    public void PageRight()
    {
        if (CanHorizontallyScroll)
        {
            SetHorizontalOffset(this.HorizontalOffset + this.ViewportWidth);
        }
    }

    public void PageUp()
    {
        if (CanVerticallyScroll)
        {
            SetVerticalOffset(this.VerticalOffset - this.ViewportHeight);
        }
    }

    #endregion IScrollInfo Methods

    #region Mouse

    /// <summary>
    /// Only left and right presses are checked. When columns and a veto delegate exist, the
    /// delegate is asked for the target cell unless the press is a left press on a resize edge.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        if (!HelperUtil.IsOneOf(e.ChangedButton, MouseButton.Left, MouseButton.Right))
        {
            return;
        }

        if (!CollectionUtil.IsListNullOrEmpty(columns) && GetOnBeforeClick() != null)
        {
            Point position = e.GetPosition(this);
            if (GetResizeColumnAt(position) <= -1 || e.ChangedButton != MouseButton.Left)
            {
                int row, column;
                HitTest(position.X, position.Y, out row, out column);
                // The veto is asked only when the press would move focus or the grid does not yet
                // have keyboard focus. Re-clicking the focused cell of a focused grid is never
                // vetoed.
                if ((GetFocusedRow() != row || GetFocusedColumn() != column || !IsKeyboardFocusWithin) &&
                    !GetOnBeforeClick().Invoke(column, row))
                {
                    e.Handled = true;
                    return;
                }
            }
        }
        else
        {
            base.OnPreviewMouseDown(e);
        }
    }

    /// <summary>
    /// Left/right presses only. The grid takes keyboard focus first; double-clicks branch off
    /// early, then any open edit is committed, a resize may start, and otherwise focus and
    /// selection follow the hit cell before callbacks fire.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        if (!HelperUtil.IsOneOf(e.ChangedButton, MouseButton.Left, MouseButton.Right))
        {
            return;
        }

        Focus();

        int row, column;
        Point position = e.GetPosition(this);
        int resizeColumn = GetResizeColumnAt(position);

        // The second press of a double-click returns before hit testing, so it acts on the cell
        // focused by the first press. Its order is: auto-size the column on a resize edge (up to
        // 1000 px), start an edit, header double-click, and finally onRefresh.
        if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
        {
            if (resizeColumn > -1)
            {
                AutoSizeColumn(resizeColumn, 1000, null);
                Refresh();
                return;
            }

            if (IsEditable)
            {
                BeginEdit();
                // BeginEdit leaves editing off for header and row-header cells, so those
                // double-clicks fall through to the header and refresh handling.
                if (IsEditing())
                {
                    return;
                }
            }

            if (GetFocusedRow() == -1 && GetFocusedColumn() != -1 && GetOnHeaderDoubleClick() != null && !isOverHeaderIcon)
            {
                GetOnHeaderDoubleClick().Invoke(GetFocusedColumn());
                return;
            }

            GetOnRefresh()?.Invoke();
            return;
        }

        // A validator rejection keeps the edit open and swallows the press, so focus cannot leave
        // a cell whose text is invalid.
        if (!CommitEdit())
        {
            return;
        }

        // Starting a resize captures the mouse, so moves and the release outside the grid still
        // reach OnMouseMove and OnMouseUp.
        if (resizeColumn > -1 && e.ChangedButton == MouseButton.Left)
        {
            resizingColumn = resizeColumn;
            resizeStartX = position.X;
            resizeStartWidth = columns[resizingColumn].DisplayWidth;
            CaptureMouse();
            return;
        }

        if (GetOnHeaderClick() != null)
        {
            pressedHeaderColumn = GetHeaderColumnAt(position);
        }

        // From here row -1 means the header band, column -1 means the row header, and both are -1
        // below the last row.
        HitTest(position.X, position.Y, out row, out column);

        bool focusChanged = GetFocusedRow() != row || GetFocusedColumn() != column;
        bool rowsChanged = false;
        bool columnsChanged = false;

        // Header clicks maintain selectedRows, which is a set of column indexes, and only while
        // sorting is allowed.
        if (GetAllowSort())
        {
            if (row == -1)
            {
                if (GetShowHoverIcons())
                {
                    hoveredHeaderColumn = GetHeaderColumnAt(position);
                    isOverHeaderIcon = hoveredHeaderColumn > -1 && GetHeaderIconColumnAt(position) == hoveredHeaderColumn;
                }

                if (HelperUtil.IsOneOf(Keyboard.Modifiers, ModifierKeys.Control, ModifierKeys.Shift))
                {
                    // Ctrl+left click on a header toggles that column and moves the anchor to it.
                    // Ctrl+click outside any column clears the set.
                    if (Keyboard.Modifiers == ModifierKeys.Control && e.ChangedButton == MouseButton.Left)
                    {
                        if (column > -1)
                        {
                            if (GetSelectedRows().Contains(column))
                            {
                                GetSelectedRows().Remove(column);
                            }
                            else
                            {
                                GetSelectedRows().Add(column);
                            }
                            selectedRowsAnchor = column;
                        }
                        else
                        {
                            GetSelectedRows().Clear();
                        }
                        rowsChanged = true;
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        GetSelectedRows().Clear();
                        if (column > -1)
                        {
                            if (selectedRowsAnchor == -1)
                            {
                                selectedRowsAnchor = column;
                            }

                            if (column > selectedRowsAnchor)
                            {
                                for (int i = selectedRowsAnchor; i <= column; i++)
                                {
                                    GetSelectedRows().Add(i);
                                }
                            }
                            else if (column < selectedRowsAnchor)
                            {
                                for (int i = column; i <= selectedRowsAnchor; i++)
                                {
                                    GetSelectedRows().Add(i);
                                }
                            }
                            else
                            {
                                GetSelectedRows().Add(column);
                            }
                        }
                        rowsChanged = true;
                    }
                }
                else if (!GetSelectedRows().Contains(column))
                {
                    GetSelectedRows().Clear();
                    if (column > -1)
                    {
                        GetSelectedRows().Add(column);
                    }
                    selectedRowsAnchor = column;
                    rowsChanged = true;
                }
            }
            else if (GetSelectedRows().Count > 1 || !GetSelectedRows().Contains(column))
            {
                GetSelectedRows().Clear();
                if (column > -1)
                {
                    GetSelectedRows().Add(column);
                }
                rowsChanged = true;
            }
        }

        rowsChangedOnMouseDown = rowsChanged;

        // Row-header clicks maintain selectedColumns, which is a set of row indexes, and use the
        // same Ctrl-toggle and Shift-range rules as the headers, keyed by row.
        if (GetAllowColumnSelect())
        {
            if (column == -1)
            {
                if (HelperUtil.IsOneOf(Keyboard.Modifiers, ModifierKeys.Control, ModifierKeys.Shift))
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control && e.ChangedButton == MouseButton.Left)
                    {
                        if (row > -1)
                        {
                            if (GetSelectedColumns().Contains(row))
                            {
                                GetSelectedColumns().Remove(row);
                            }
                            else
                            {
                                GetSelectedColumns().Add(row);
                            }
                            selectedColumnsAnchor = row;
                        }
                        else
                        {
                            GetSelectedColumns().Clear();
                        }
                        columnsChanged = true;
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        GetSelectedColumns().Clear();
                        if (row > -1)
                        {
                            if (selectedColumnsAnchor == -1)
                            {
                                selectedColumnsAnchor = row;
                            }

                            if (row > selectedColumnsAnchor)
                            {
                                for (int i = selectedColumnsAnchor; i <= row; i++)
                                {
                                    GetSelectedColumns().Add(i);
                                }
                            }
                            else if (row < selectedColumnsAnchor)
                            {
                                for (int i = row; i <= selectedColumnsAnchor; i++)
                                {
                                    GetSelectedColumns().Add(i);
                                }
                            }
                            else
                            {
                                GetSelectedColumns().Add(row);
                            }
                        }
                        columnsChanged = true;
                    }
                }
                else if (e.ChangedButton == MouseButton.Left || !GetSelectedColumns().Contains(row))
                {
                    GetSelectedColumns().Clear();
                    if (row > -1)
                    {
                        GetSelectedColumns().Add(row);
                    }
                    selectedColumnsAnchor = row;
                    columnsChanged = true;
                }
            }
            else if (GetSelectedColumns().Count != 1 || !GetSelectedColumns().Contains(row))
            {
                GetSelectedColumns().Clear();
                if (row > -1)
                {
                    GetSelectedColumns().Add(row);
                }
                columnsChanged = true;
            }
        }

        // Focus is set only after the selection logic, which compared against the old focus
        // through focusChanged.
        SetFocusedRow(row);
        SetFocusedColumn(column);

        if (GetOnColumnDrop() != null && GetFocusedRow() > -1 && GetFocusedColumn() > -1)
        {
            GetOnColumnDrop().Invoke();
        }

        // One redraw, then the callbacks in a fixed order: focus, column selection (onRowClick),
        // row selection (onRowActivated).
        if (focusChanged || rowsChanged || columnsChanged)
        {
            InvalidateVisual();

            if (focusChanged)
            {
                GetOnSelectionChanged()?.Invoke();
            }
            if (rowsChanged)
            {
                GetOnRowClick()?.Invoke();
            }
            if (columnsChanged)
            {
                GetOnRowActivated()?.Invoke();
            }
        }

        // Uses the newly set focus. A press inside the expander box of column 0 reports the row to
        // onIconClick and redraws.
        if (IsOnRowExpander(position.X, position.Y, GetFocusedColumn(), GetFocusedRow()) && GetOnIconClick() != null)
        {
            GetOnIconClick().Invoke(GetFocusedRow());
            InvalidateVisual();
        }

        mouseDownPosition = e.GetPosition(this);
    }

    /// <summary>
    /// While a column resize is active, moves change its width. Otherwise they may start a drag,
    /// update header hover state when no button is down, and refresh the tooltip.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        Point position = e.GetPosition(this);

        if (resizingColumn == -1)
        {
            Cursor = GetResizeColumnAt(position) > -1 ? Cursors.SizeWE : Cursors.Arrow;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A drag starts only after the pointer has moved beyond the iconSize threshold
                // from the recorded press.
                if (mouseDownPosition.HasValue &&
                    WpfHelpers.IsDragBeyondThreshold(e.GetPosition(this), mouseDownPosition.Value, GetIconSize(), GetIconSize()))
                {
                    // Header-column drag: reordering must be allowed, some header columns must be
                    // selected while no row has focus, and the press must not have been on the
                    // hover icon.
                    if (GetAllowReorder() && HasRowSelection() && !isOverHeaderIcon)
                    {
                        DataObject data = new DataObject();

                        if (GetDragDataFactory() != null)
                        {
                            IEnumerable items = GetDragDataFactory().Invoke(GetSelectedRows().ToList());
                            if (items != null)
                            {
                                foreach (object item in items)
                                {
                                    Tuple<string, object> namedItem = item as Tuple<string, object>;
                                    if (namedItem != null)
                                    {
                                        data.SetData(namedItem.Item1, namedItem.Item2);
                                    }
                                    else
                                    {
                                        data.SetData(item);
                                    }
                                }
                            }
                        }

                        // The selected DataGridColumn objects are added in ascending index order
                        // and stored under their list type, next to whatever the factory supplied.
                        List<DataGridColumn> draggedColumns = new List<DataGridColumn>();
                        foreach (int index in GetSelectedRows().OrderBy(i => i))
                        {
                            draggedColumns.Add(columns[index]);
                        }

                        data.SetData(draggedColumns);
                        GetOnDragStarted()?.Invoke();
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Move);
                        GetOnDragEnded()?.Invoke();
                    }
                    else if (GetAllowEdit() && HasColumnSelectionAny())
                    {
                        DataObject data = new DataObject();
                        TableSelection selection = new TableSelection(host, GetSelectedColumns());
                        data.SetData(selection);
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                    }
                }
            }
            else if (GetShowHoverIcons())
            {
                int previousHoveredColumn = hoveredHeaderColumn;
                bool previousOverIcon = isOverHeaderIcon;

                int headerColumn = GetHeaderColumnAt(position);
                if (headerColumn > -1)
                {
                    hoveredHeaderColumn = headerColumn;
                    isOverHeaderIcon = GetHeaderIconColumnAt(position) == headerColumn;
                }
                else
                {
                    hoveredHeaderColumn = -1;
                    isOverHeaderIcon = false;
                }

                if (hoveredHeaderColumn != previousHoveredColumn || isOverHeaderIcon != previousOverIcon)
                {
                    InvalidateVisual();
                }
            }

            UpdateToolTip(position);
        }
        else
        {
            // Example: start width 120 and a move of 150 px to the left give -30, which the clamp
            // raises to the column's minimum (25 for a plain column). The upper limit is 1000.
            double delta = position.X - resizeStartX;
            double width = resizeStartWidth + delta;
            NumberUtil.MakeBetween(ref width, GetMinimumColumnWidth(resizingColumn), 1000d);

            if (columns[resizingColumn].DisplayWidth != width)
            {
                // The comparison uses DisplayWidth, but the value stored is Width, which is the
                // pixel width divided by WidthAdjustmentRatio and truncated. For example 150 px at
                // ratio 1.25 is stored as 120.
                columns[resizingColumn].Width = (int)(width / columns[resizingColumn].WidthAdjustmentRatio);
            }

            // Recomputes the extent and updates the scrollbars and layout on every move, so the
            // resize is live. onCellClick gets the pixel width, not the stored Width.
            ForceInvalidate();
            ScrollOwner.InvalidateScrollInfo();
            InvalidateMeasure();
            GetOnCellClick()?.Invoke(resizingColumn, (int)width);
        }

        base.OnMouseMove(e);
    }

    /// <summary>
    /// Any button release ends mouse capture and stops the auto-scroll timer.
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        ReleaseMouseCapture();
        scrollDirection = 0;
        scrollTimer.Stop();

        Point position = e.GetPosition(this);

        if (e.ChangedButton == MouseButton.Left)
        {
            // Ending a resize reports the stored Width once, clears the resize state and returns,
            // so the release does not also count as a header click.
            if (resizingColumn > -1)
            {
                GetOnColumnResized()?.Invoke(resizingColumn, columns[resizingColumn].Width);
                resizingColumn = -1;
                resizeStartX = 0;
                resizeStartWidth = 0;
                return;
            }

            int row, column;
            HitTest(position.X, position.Y, out row, out column);

            // Completes a plain press on a header that was already selected and did not start a
            // drag: the multi-selection collapses to that column and the column-selection callback
            // fires.
            if (!rowsChangedOnMouseDown && row == -1 && GetSelectedRows().Contains(column))
            {
                GetSelectedRows().Clear();
                if (column > -1)
                {
                    GetSelectedRows().Add(column);
                }
                InvalidateVisual();
                GetOnRowClick()?.Invoke();
            }

            // Releasing over the hover icon of a header opens the header menu.
            if (GetShowHoverIcons())
            {
                hoveredHeaderColumn = GetHeaderColumnAt(position);
                isOverHeaderIcon = hoveredHeaderColumn > -1 && GetHeaderIconColumnAt(position) == hoveredHeaderColumn;

                if (hoveredHeaderColumn > -1 && isOverHeaderIcon && GetHeaderContextMenu() != null)
                {
                    GetHeaderContextMenu().IsOpen = true;
                }
            }

            if (resizingColumn == -1)
            {
                // The header click fires only when the header menu did not open, so a release on
                // the hover icon opens the menu without also firing a click. The release position
                // is not compared with the pressed column.
                if (GetHeaderContextMenu()?.IsOpen != true && GetOnHeaderClick() != null && pressedHeaderColumn > -1)
                {
                    GetOnHeaderClick().Invoke(pressedHeaderColumn);
                    pressedHeaderColumn = -1;
                }
            }
        }
        else if (e.ChangedButton == MouseButton.Right)
        {
            if (GetFocusedColumn() > -1)
            {
                if (GetFocusedRow() > -1 && GetRowContextMenu() != null)
                {
                    GetRowContextMenu().IsOpen = true;
                }
                else if (GetFocusedRow() == -1 && GetHeaderContextMenu() != null)
                {
                    GetHeaderContextMenu().IsOpen = true;
                }
            }
            else if (GetFocusedRow() > -1 && GetColumnContextMenu() != null)
            {
                GetColumnContextMenu().IsOpen = true;
            }
        }

        // Clears the press state so the next move without a new press cannot start a drag.
        mouseDownPosition = null;
        rowsChangedOnMouseDown = false;
        base.OnMouseUp(e);
    }

    /// <summary>
    /// Closes the tooltip. The hover highlight is cleared unless the header menu is open, and the
    /// menu must exist whenever hover icons are shown because it is dereferenced here.
    /// </summary>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        toolTip.IsOpen = false;

        if (GetShowHoverIcons() && !GetHeaderContextMenu().IsOpen)
        {
            if (hoveredHeaderColumn != -1 || isOverHeaderIcon)
            {
                hoveredHeaderColumn = -1;
                isOverHeaderIcon = false;
                InvalidateVisual();
            }
        }

        base.OnMouseLeave(e);
    }

    #endregion //Mouse

    #region Keyboard

    /// <summary>
    /// Ignored when there are no rows or no columns. Focus and the set sizes are captured first,
    /// and after the switch any differences decide the redraw, scroll and callbacks.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (GetScrollToColumn() == 0 || !HasColumns())
        {
            return;
        }

        int previousRow = GetFocusedRow();
        int previousColumn = GetFocusedColumn();
        int previousSelectedRowsCount = GetSelectedRows().Count;
        int previousSelectedColumnsCount = GetSelectedColumns().Count;

        switch (e.Key)
        {
            case Key.Down:
                e.Handled = true;
                // When nothing is focused and column selection is off, Down first moves focus to
                // column 0, selects it in selectedRows, and then moves from row -1 down to row 0.
                if (GetFocusedColumn() == -1 && !GetAllowColumnSelect())
                {
                    SetFocusedColumn(0);
                    GetSelectedRows().Clear();
                    GetSelectedRows().Add(GetFocusedColumn());
                }

                // A step is taken only if the next row exists. On the last row Down does nothing.
                if (GetFocusedRow() + 1 <= GetScrollToColumn() - 1)
                {
                    if (GetFocusedColumn() == -1)
                    {
                        // Shift in the row header: the first press only sets the anchor at the
                        // current row. After that, moving down from a row above the anchor shrinks
                        // the range and any other move extends it. Example: anchor 5, focus 3,
                        // selection {3, 4, 5} become focus 4 and {4, 5}.
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                        {
                            if (selectedColumnsAnchor == -1)
                            {
                                selectedColumnsAnchor = GetFocusedRow();
                                GetSelectedColumns().Clear();
                                GetSelectedColumns().Add(selectedColumnsAnchor);
                                break;
                            }

                            if (GetSelectedColumns().Contains(GetFocusedRow()) && GetFocusedRow() < selectedColumnsAnchor)
                            {
                                GetSelectedColumns().Remove(GetFocusedRow());
                                SetFocusedRow(GetFocusedRow() + 1);
                                GetSelectedColumns().Add(GetFocusedRow());
                                break;
                            }

                            SetFocusedRow(GetFocusedRow() + 1);
                            GetSelectedColumns().Add(GetFocusedRow());
                            break;
                        }

                        // Ctrl moves focus in the row header without changing the selection.
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                        {
                            SetFocusedRow(GetFocusedRow() + 1);
                            break;
                        }
                    }

                    // A plain step moves focus and, when column selection is allowed, selects only
                    // the new row.
                    SetFocusedRow(GetFocusedRow() + 1);
                    if (GetAllowColumnSelect())
                    {
                        GetSelectedColumns().Clear();
                        GetSelectedColumns().Add(GetFocusedRow());
                    }
                }
                break;

            case Key.Up:
                e.Handled = true;
                // Same start as Down when nothing is focused, but only the focused column changes,
                // and the selection is fixed just below.
                if (GetFocusedColumn() == -1 && !GetAllowColumnSelect())
                {
                    SetFocusedColumn(0);
                }

                // Keeps selectedRows on the focused column, replacing a selection that does not
                // contain it.
                if (GetFocusedColumn() > -1 && !GetSelectedRows().Contains(GetFocusedColumn()))
                {
                    GetSelectedRows().Clear();
                    GetSelectedRows().Add(GetFocusedColumn());
                }

                if (GetFocusedRow() - 1 >= 0)
                {
                    if (GetFocusedColumn() == -1)
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                        {
                            if (selectedColumnsAnchor == -1)
                            {
                                selectedColumnsAnchor = GetFocusedRow();
                                GetSelectedColumns().Clear();
                                GetSelectedColumns().Add(selectedColumnsAnchor);
                                break;
                            }

                            // Mirror of Down: moving up from a row below the anchor shrinks the
                            // range. Example: anchor 2, focus 4, {2, 3, 4} become focus 3 and {2,
                            // 3}.
                            if (GetSelectedColumns().Contains(GetFocusedRow()) && GetFocusedRow() > selectedColumnsAnchor)
                            {
                                GetSelectedColumns().Remove(GetFocusedRow());
                                SetFocusedRow(GetFocusedRow() - 1);
                                GetSelectedColumns().Add(GetFocusedRow());
                                break;
                            }

                            SetFocusedRow(GetFocusedRow() - 1);
                            GetSelectedColumns().Add(GetFocusedRow());
                            break;
                        }

                        if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                        {
                            SetFocusedRow(GetFocusedRow() - 1);
                            break;
                        }
                    }

                    SetFocusedRow(GetFocusedRow() - 1);
                    if (GetAllowColumnSelect())
                    {
                        GetSelectedColumns().Clear();
                        GetSelectedColumns().Add(GetFocusedRow());
                    }
                }
                else if (GetAllowSort())
                {
                    SetFocusedRow(-1);
                    GetSelectedColumns().Clear();
                    if (GetFocusedColumn() == -1)
                    {
                        SetFocusedColumn(0);
                    }
                }
                e.Handled = true;
                break;

            case Key.Left:
                if (GetFocusedColumn() - 1 >= 0)
                {
                    // Shift over header columns: the first press sets the anchor at the current
                    // column. Moving left from a column right of the anchor shrinks the range,
                    // otherwise it extends it. Example: anchor 2, focus 4, {2, 3, 4} become focus
                    // 3 and {2, 3}.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    {
                        if (selectedRowsAnchor == -1)
                        {
                            selectedRowsAnchor = GetFocusedColumn();
                            GetSelectedRows().Clear();
                            GetSelectedRows().Add(selectedRowsAnchor);
                        }
                        else if (GetSelectedRows().Contains(GetFocusedColumn()) && GetFocusedColumn() > selectedRowsAnchor)
                        {
                            GetSelectedRows().Remove(GetFocusedColumn());
                            SetFocusedColumn(GetFocusedColumn() - 1);
                            GetSelectedRows().Add(GetFocusedColumn());
                        }
                        else
                        {
                            SetFocusedColumn(GetFocusedColumn() - 1);
                            GetSelectedRows().Add(GetFocusedColumn());
                        }
                    }
                    else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        SetFocusedColumn(GetFocusedColumn() - 1);
                    }
                    else
                    {
                        // A plain Left selects only the new column and makes it the anchor.
                        GetSelectedRows().Clear();
                        SetFocusedColumn(GetFocusedColumn() - 1);
                        GetSelectedRows().Add(GetFocusedColumn());
                        selectedRowsAnchor = GetFocusedColumn();
                    }
                }
                else if (GetAllowColumnSelect() && GetFocusedRow() > -1)
                {
                    SetFocusedColumn(-1);
                    GetSelectedColumns().Clear();
                    GetSelectedColumns().Add(GetFocusedRow());
                }
                e.Handled = true;
                break;

            case Key.Right:
                // From the row header, where the column is -1, Right moves focus into column 0.
                // Plain Right replaces the selection with the new column.
                if (GetFocusedColumn() + 1 <= columns.Count - 1)
                {
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    {
                        if (selectedRowsAnchor == -1)
                        {
                            selectedRowsAnchor = GetFocusedColumn();
                            GetSelectedRows().Clear();
                            GetSelectedRows().Add(selectedRowsAnchor);
                        }
                        else if (GetSelectedRows().Contains(GetFocusedColumn()) && GetFocusedColumn() < selectedRowsAnchor)
                        {
                            GetSelectedRows().Remove(GetFocusedColumn());
                            SetFocusedColumn(GetFocusedColumn() + 1);
                            GetSelectedRows().Add(GetFocusedColumn());
                        }
                        else
                        {
                            SetFocusedColumn(GetFocusedColumn() + 1);
                            GetSelectedRows().Add(GetFocusedColumn());
                        }
                    }
                    else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        SetFocusedColumn(GetFocusedColumn() + 1);
                    }
                    else
                    {
                        GetSelectedRows().Clear();
                        SetFocusedColumn(GetFocusedColumn() + 1);
                        GetSelectedRows().Add(GetFocusedColumn());
                        selectedRowsAnchor = GetFocusedColumn();
                    }
                }
                e.Handled = true;
                break;

            case Key.PageDown:
                // Moves focus by the number of whole visible rows and stops at the last row.
                // Example: 100 rows, focus 95 and 10 visible rows give 99.
                if (GetFocusedRow() + visibleRowCount <= GetScrollToColumn() - 1)
                {
                    SetFocusedRow(GetFocusedRow() + visibleRowCount);
                }
                else
                {
                    SetFocusedRow(GetScrollToColumn() - 1);
                }
                e.Handled = true;
                break;

            case Key.PageUp:
                if (GetFocusedRow() - visibleRowCount >= 0)
                {
                    SetFocusedRow(GetFocusedRow() - visibleRowCount);
                }
                else
                {
                    SetFocusedRow(0);
                }
                e.Handled = true;
                break;

            // Home, End and the page keys move only the focused row. Column focus and selection
            // stay as they are.
            case Key.Home:
                SetFocusedRow(0);
                e.Handled = true;
                break;

            case Key.Enter:
                BeginEdit();
                e.Handled = true;
                break;

            case Key.End:
                SetFocusedRow(GetScrollToColumn() - 1);
                e.Handled = true;
                break;

            // Ctrl+Space first moves focus from a data cell up to its header (or out to the row
            // header), and on the next press toggles that column or row in its set and clears the
            // anchor. Plain Space on a data cell invokes onColumnDrop.
            case Key.Space:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    if (GetAllowSort() && GetFocusedColumn() > -1)
                    {
                        if (GetFocusedRow() > -1)
                        {
                            SetFocusedRow(-1);
                        }
                        else
                        {
                            if (GetSelectedRows().Contains(GetFocusedColumn()))
                            {
                                GetSelectedRows().Remove(GetFocusedColumn());
                            }
                            else
                            {
                                GetSelectedRows().Add(GetFocusedColumn());
                            }
                            selectedRowsAnchor = -1;
                        }
                    }
                    else if (GetAllowColumnSelect() && GetFocusedRow() > -1)
                    {
                        if (GetFocusedColumn() > -1)
                        {
                            SetFocusedColumn(-1);
                        }
                        else
                        {
                            if (GetSelectedColumns().Contains(GetFocusedRow()))
                            {
                                GetSelectedColumns().Remove(GetFocusedRow());
                            }
                            else
                            {
                                GetSelectedColumns().Add(GetFocusedRow());
                            }
                            selectedColumnsAnchor = -1;
                        }
                    }
                }
                else if (GetOnColumnDrop() != null && GetFocusedRow() > -1 && GetFocusedColumn() > -1)
                {
                    GetOnColumnDrop().Invoke();
                }
                e.Handled = true;
                break;

            // Tab is handled only when editing is enabled. It commits, stays put if validation
            // fails, and otherwise moves to the next column, wrapping to column 0 of the next row.
            // On the very last cell focus stays where it is.
            case Key.Tab:
                if (IsEditable)
                {
                    if (!CommitEdit())
                    {
                        e.Handled = true;
                        break;
                    }
                    if (GetFocusedColumn() + 1 > Columns.Count - 1)
                    {
                        if (GetFocusedRow() + 1 < GetScrollToColumn())
                        {
                            SetFocusedColumn(0);
                            SetFocusedRow(GetFocusedRow() + 1);
                        }
                    }
                    else
                    {
                        SetFocusedColumn(GetFocusedColumn() + 1);
                    }
                    e.Handled = true;
                }
                break;
        }

        // A change in the focused column counts as a column-selection change and a change in the
        // focused row as a row-selection change, even when the set sizes stay the same.
        bool rowsChanged = GetSelectedRows().Count != previousSelectedRowsCount || GetFocusedColumn() != previousColumn;
        bool columnsChanged = GetSelectedColumns().Count != previousSelectedColumnsCount || GetFocusedRow() != previousRow;

        if (rowsChanged || columnsChanged)
        {
            // A scroll redraws through the ScrollChanged handler, so an explicit redraw is needed
            // only when ScrollIntoView did not scroll.
            if (!ScrollIntoView(GetFocusedColumn(), GetFocusedRow()))
            {
                InvalidateVisual();
            }
            GetOnSelectionChanged()?.Invoke();
        }

        if (rowsChanged)
        {
            GetOnRowClick()?.Invoke();
        }

        if (columnsChanged)
        {
            GetOnRowActivated()?.Invoke();
        }

        base.OnKeyDown(e);
    }

    #endregion //Keyboard

    #region Focus

    /// <summary>
    /// Indexes outside -1 to Count - 1, or outside -1 to rows - 1, make the call a silent no-op.
    /// Focus a header with row -1 and the row header with column -1.
    /// </summary>
    public void SetFocus(int column, int row)
    {
        if (!NumberUtil.IsBetween(column, -1, columns.Count - 1, true, true))
        {
            return;
        }

        if (!NumberUtil.IsBetween(row, -1, GetScrollToColumn() - 1, true, true))
        {
            return;
        }

        bool focusChanged = GetFocusedRow() != row || GetFocusedColumn() != column;
        bool rowsChanged = false;
        bool columnsChanged = false;

        SetFocusedColumn(column);
        SetFocusedRow(row);

        // Selection follows the focus. Example: SetFocus(3, -1) leaves selectedRows as {3} unless
        // 3 was already in it, in which case the existing set is kept. A data cell clears both
        // sets unless they already contain its column and row.
        if (column == -1 || !GetSelectedRows().Contains(column))
        {
            GetSelectedRows().Clear();
            if (row == -1 && column > -1 && columns.Count > 0)
            {
                GetSelectedRows().Add(column);
            }
            rowsChanged = true;
        }

        if (row == -1 || !GetSelectedColumns().Contains(row))
        {
            GetSelectedColumns().Clear();
            if (column == -1 && row > -1 && GetScrollToColumn() > 0)
            {
                GetSelectedColumns().Add(row);
            }
            columnsChanged = true;
        }

        // Refresh is needed only when no scroll happened, because a scroll already triggers the
        // arrange pass and the redraw.
        if (!ScrollIntoView(column, row))
        {
            Refresh();
        }

        if (focusChanged)
        {
            GetOnSelectionChanged()?.Invoke();
        }

        if (rowsChanged)
        {
            GetOnRowClick()?.Invoke();
        }

        if (columnsChanged)
        {
            GetOnRowActivated()?.Invoke();
        }
    }

    public bool HasColumns()
    {
        return !CollectionUtil.IsListNullOrEmpty(columns);
    }

    /// <summary>
    /// Here "row selection" means header columns selected while no row has focus. This gates header
    /// drags and ClearFocus.
    /// </summary>
    public bool HasRowSelection()
    {
        return GetSelectedRows() != null && GetSelectedRows().Any() && GetFocusedRow() == -1;
    }

    public bool HasSingleRowSelected()
    {
        return HasRowSelection() && GetSelectedRows().Count == 1;
    }

    public bool HasMultiRowSelection()
    {
        return HasRowSelection() && GetSelectedRows().Count > 1;
    }

    /// <summary>
    /// A single entry counts as contiguous. Larger sets are checked for adjacent indexes by
    /// CollectionUtil.
    /// </summary>
    public bool IsRowSelectionContiguous()
    {
        if (HasRowSelection())
        {
            if (HasSingleRowSelected())
            {
                return true;
            }

            return CollectionUtil.IsSortedSetAdjacent(GetSelectedRows());
        }

        return false;
    }

    /// <summary>
    /// Acts only when header columns are selected. SetFocus(-1, -1) clears the focus and both
    /// selection sets.
    /// </summary>
    public void ClearFocus()
    {
        if (HasRowSelection())
        {
            SetFocus(-1, -1);
            Refresh();
        }
    }

    /// <summary>
    /// The column's left edge, which already includes rowHeaderWidth, goes to viewport x 0. That
    /// spot lies beneath the row header when it is shown.
    /// </summary>
    public void ScrollToColumn(int column)
    {
        double left = GetColumnOffset(column);
        SetHorizontalOffset(left);
    }

    /// <summary>
    /// The product is already a whole number of rows, so ScrollTo's rounding leaves it unchanged
    /// unless the clamp applies.
    /// </summary>
    public void ScrollToRow(int row)
    {
        SetVerticalOffset(row * GetRowHeight());
    }

    /// <summary>
    /// True when rows are selected through the row header, which keeps the focused column at -1.
    /// </summary>
    public bool HasColumnSelectionAny()
    {
        return GetSelectedColumns() != null && GetSelectedColumns().Any() && GetFocusedColumn() == -1;
    }

    public bool IsColumnSelectionContiguous()
    {
        if (HasColumnSelectionAny())
        {
            if (GetSelectedColumns().Count == 1)
            {
                return true;
            }

            return CollectionUtil.IsSortedSetAdjacent(GetSelectedColumns());
        }

        return false;
    }

    #endregion //Focus

    #region Geometry

    /// <summary>
    /// Measures a run of zeros as long as the row count's digit count and adds 10 px. Example: 1234
    /// rows measure "0000". Zero rows still measure one digit.
    /// </summary>
    private double ComputeRowHeaderWidth()
    {
        int digits = rowCount.ToString().Length;
        return WpfUtil.FormatText(new string('0', digits), GetTypeface(), GetFontSize(), false, headerForegroundBrush).Width + 10;
    }

    /// <summary>
    /// Includes rowHeaderWidth, so this is the full content width used as the extent.
    /// </summary>
    public double ComputeTotalWidth()
    {
        double width = rowHeaderWidth;
        for (int i = 0; i <= columns.Count - 1; i++)
        {
            width += columns[i].DisplayWidth;
        }
        return width;
    }

    /// <summary>
    /// Returns the content x of the column's left edge. Example: row header 30 and widths 100 and
    /// 80 give 30, 130 and 210 for columns 0, 1 and 2. A column of -1 or less returns
    /// rowHeaderWidth.
    /// </summary>
    public double GetColumnOffset(int column)
    {
        double left = rowHeaderWidth;
        for (int i = 0; i <= column; i++)
        {
            if (i == column)
            {
                return left;
            }
            left += columns[i].DisplayWidth;
        }
        return left;
    }

    /// <summary>
    /// x is in content coordinates. Both ends are inclusive, so a shared border belongs to the left
    /// column. Example: row header 30, widths 100 and 80: x 130 gives 0, x 131 gives 1, and x 300
    /// gives -1, or 1 when clamped.
    /// </summary>
    public int GetColumnAt(double x, bool clamp)
    {
        int result = -1;

        // Positions inside the row header map to column 0 when clamping and to -1 otherwise.
        if (x < rowHeaderWidth)
        {
            if (clamp)
            {
                result = 0;
            }
            return result;
        }

        double left = rowHeaderWidth;
        for (int i = 0; i <= columns.Count - 1; i++)
        {
            double right = left + columns[i].DisplayWidth;
            if (NumberUtil.IsBetween(x, left, right, true, true))
            {
                result = i;
                break;
            }
            left = right;
        }

        if (result == -1 && clamp)
        {
            result = columns.Count - 1;
        }

        return result;
    }

    /// <summary>
    /// Returns the first column whose right edge lies within tolerance of x. Example: edges at 130
    /// and 210 with tolerance 3: x 128 gives 0, x 212 gives 1, x 170 gives -1.
    /// </summary>
    public int GetColumnNear(double x, int tolerance)
    {
        int result = -1;

        if (x >= 0)
        {
            double right = rowHeaderWidth;
            for (int i = 0; i <= columns.Count - 1; i++)
            {
                right += columns[i].DisplayWidth;
                if (NumberUtil.IsBetween(x, right - tolerance, right + tolerance, true, true))
                {
                    result = i;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Resize grips exist only in the header band, 3 px on either side of a column's right edge,
    /// and the viewport x is shifted into content coordinates first.
    /// </summary>
    private int GetResizeColumnAt(Point point)
    {
        if (!IsInHeader(point))
        {
            return -1;
        }

        return GetColumnNear(point.X + HorizontalOffset, 3);
    }

    private int GetHeaderColumnAt(Point point)
    {
        if (!IsInHeader(point))
        {
            return -1;
        }

        return GetColumnAt(point.X + HorizontalOffset, false);
    }

    private bool IsInHeader(Point point)
    {
        return NumberUtil.IsBetween(point.Y, 0d, GetHeaderHeight(), true, true);
    }

    /// <summary>
    /// The icon zone is the rightmost 16 px of the header column under the pointer. A point outside
    /// any header column gives -1.
    /// </summary>
    private int GetHeaderIconColumnAt(Point point)
    {
        int column = GetHeaderColumnAt(point);
        if (column > -1)
        {
            double iconWidth = 16;
            double iconLeft = GetColumnOffset(column) + columns[column].DisplayWidth - iconWidth;
            if (NumberUtil.IsBetween(point.X + HorizontalOffset, iconLeft, iconLeft + iconWidth, true, true))
            {
                return column;
            }
        }

        return -1;
    }

    /// <summary>
    /// Row index from viewport y. The y = 20 boundary belongs to the header, and each row's bottom
    /// boundary belongs to that row. Example: rowHeight 20, header 20, offset 0: y 10 and 20 give
    /// -1, y 25 and 40 give 0, y 41 gives 1. Points right of the extent give -1.
    /// </summary>
    private int GetRowAt(double x, double y)
    {
        if (NumberUtil.IsBetween(x, 0d, extent.Width, true, true))
        {
            return (int)Math.Ceiling((y + VerticalOffset - GetHeaderHeight()) / GetRowHeight()) - 1;
        }

        return -1;
    }

    /// <summary>
    /// Returns the row from GetRowAt and the column from the content x, with column -1 inside a
    /// visible row header.
    /// </summary>
    private void HitTest(double x, double y, out int row, out int column)
    {
        row = GetRowAt(x, y);

        if (GetShowRowHeader() && NumberUtil.IsBetween(x, 0d, rowHeaderWidth, true, true))
        {
            column = -1;
        }
        else
        {
            column = GetColumnAt(x + HorizontalOffset, false);
        }

        // The header band is drawn over scrolled rows, so a header press can compute a row above
        // the first visible one. Example: offset 100, y 10 gives row 4 while first visible is 5,
        // and the row becomes -1.
        if (row < firstVisibleRow)
        {
            row = -1;
        }

        // A press below the last row hits nothing, so both indexes become -1.
        if (row + 1 > GetScrollToColumn())
        {
            column = -1;
            row = -1;
        }
    }

    /// <summary>
    /// Content y of the row's top edge. Subtract VerticalOffset to get viewport coordinates.
    /// </summary>
    public double GetRowOffset(int row)
    {
        return GetHeaderHeight() + row * GetRowHeight();
    }

    /// <summary>
    /// 25 px plus the indents column 0 needs. Example: with the expander and 16 px icons the
    /// minimum is 25 + 17 + 20 = 62.
    /// </summary>
    private int GetMinimumColumnWidth(int column)
    {
        int width = 25;

        if (HasRowExpander(column))
        {
            width += 17;
        }

        if (HasRowIcon(column))
        {
            width += GetIconSizeValue() + 4;
        }

        return width;
    }

    public double GetHeaderHeight()
    {
        return GetRowHeight();
    }

    #endregion //Geometry

    #region Color Settings

    /// <summary>
    /// Returns the color behind the full-viewport background fill, which SetGridLineColor sets.
    /// </summary>
    public Color dummyColor()
    {
        return backgroundColor;
    }

    /// <summary>
    /// Sets the background drawn across the whole viewport at the start of each render.
    /// </summary>
    public void SetGridLineColor(Color value)
    {
        backgroundColor = value;
        backgroundBrush = new SolidColorBrush(backgroundColor); backgroundBrush.Freeze();
    }

    public Color GetEvenRowColor()
    {
        return evenRowColor;
    }

    public void SetEvenRowColor(Color value)
    {
        evenRowColor = value;
        evenRowBrush = new SolidColorBrush(evenRowColor); evenRowBrush.Freeze();
    }

    public Color GetForegroundColor()
    {
        return foregroundColor;
    }

    public void SetForegroundColor(Color value)
    {
        foregroundColor = value;
        foregroundBrush = new SolidColorBrush(foregroundColor); foregroundBrush.Freeze();
    }

    /// <summary>
    /// defaultBackground and defaultColor return the header background and header text colors,
    /// which SetDefaultBackground and SetDefaultColor set.
    /// </summary>
    public Color defaultBackground()
    {
        return headerBackgroundColor;
    }

    public void SetDefaultBackground(Color value)
    {
        headerBackgroundColor = value;
        headerBackgroundBrush = new SolidColorBrush(headerBackgroundColor); headerBackgroundBrush.Freeze();
    }

    public Color defaultColor()
    {
        return headerForegroundColor;
    }

    public void SetDefaultColor(Color value)
    {
        headerForegroundColor = value;
        headerForegroundBrush = new SolidColorBrush(headerForegroundColor); headerForegroundBrush.Freeze();
    }

    public Color GetSelectionColor()
    {
        return lineColor;
    }

    /// <summary>
    /// Rebuilds the 1 px pen used for all grid lines and borders. GetSelectionColor returns the
    /// same color.
    /// </summary>
    public void SetPenColor(Color value)
    {
        lineColor = value;
        lineBrush = new SolidColorBrush(lineColor); lineBrush.Freeze();
        linePen = new Pen(lineBrush, 1); linePen.Freeze();
    }

    public Color GetHighlightColor()
    {
        return highlightColor;
    }

    public void SetHighlightColor(Color value)
    {
        highlightColor = value;
        highlightBrush = new SolidColorBrush(highlightColor); highlightBrush.Freeze();
    }

    public Color GetHoverColor()
    {
        return hoverColor;
    }

    public void SetHoverColor(Color value)
    {
        hoverColor = value;
        hoverBrush = new SolidColorBrush(hoverColor); hoverBrush.Freeze();
    }

    public Color GetRowHighlightColor()
    {
        return rowHighlightColor;
    }

    public void SetRowHighlightColor(Color value)
    {
        rowHighlightColor = value;
        rowHighlightBrush = new SolidColorBrush(rowHighlightColor); rowHighlightBrush.Freeze();
    }

    public Color GetColumnHighlightColor()
    {
        return columnHighlightColor;
    }

    public void SetColumnHighlightColor(Color value)
    {
        columnHighlightColor = value;
        columnHighlightBrush = new SolidColorBrush(columnHighlightColor); columnHighlightBrush.Freeze();
    }

    public Color GetHeaderTextColor()
    {
        return headerTextColor;
    }

    public void SetHeaderTextColor(Color value)
    {
        headerTextColor = value;
        headerTextBrush = new SolidColorBrush(headerTextColor); headerTextBrush.Freeze();
    }

    public Color GetSortColor()
    {
        return sortColor;
    }

    public void SetSortColor(Color value)
    {
        sortColor = value;
        sortBrush = new SolidColorBrush(sortColor); sortBrush.Freeze();
    }

    public Color GetFocusBorderColor()
    {
        return focusBorderColor;
    }

    public void SetFocusBorderColor(Color value)
    {
        focusBorderColor = value;
        focusBorderBrush = new SolidColorBrush(focusBorderColor); focusBorderBrush.Freeze();
    }

    public Color GetSortPenColor()
    {
        return sortPenColor;
    }

    /// <summary>
    /// sortPen strokes the expander outline and mark, and sortPenBrush fills the sort arrows and
    /// the expander mark.
    /// </summary>
    public void SetSortPenColor(Color value)
    {
        sortPenColor = value;
        sortPenBrush = new SolidColorBrush(sortPenColor); sortPenBrush.Freeze();
        sortPen = new Pen(sortPenBrush, 1); sortPen.Freeze();
    }

    public Color GetCornerColor()
    {
        return cornerColor;
    }

    public void SetCornerColor(Color value)
    {
        cornerColor = value;
        cornerBrush = new SolidColorBrush(cornerColor); cornerBrush.Freeze();
    }

    /// <summary>
    /// Built on first use from a brush found in resources, with 2 px dashes and 2 px gaps, then
    /// frozen and cached. FindResource throws if the key is not found.
    /// </summary>
    public Pen GetDashedPen()
    {
        if (dashedPen == null)
        {
            Pen pen = new Pen((Brush)FindResource(ResourceStrings.ResolveString(548571885)), 1);
            pen.DashCap = PenLineCap.Square;
            pen.DashStyle = new DashStyle(new double[] { 2, 2 }, 0);
            dashedPen = pen;
            dashedPen.Freeze();
        }

        return dashedPen;
    }

    /// <summary>
    /// Cached until SetFontFamilyName clears it, because every cell and header format call uses it.
    /// </summary>
    public Typeface GetTypeface()
    {
        if (typeface == null)
        {
            typeface = new Typeface(GetFontFamilyName());
        }

        return typeface;
    }

    /// <summary>
    /// Order matters: highlight and hover copy the header background, the sort color copies the
    /// foreground, and the header text copies the header foreground, so those sources are set
    /// first. The transparent row and column highlights make focused and selected cells keep the
    /// provider's background.
    /// </summary>
    private void InitializeColors()
    {
        SetGridLineColor((Color)FindResource(ResourceStrings.ResolveString(548569340)));
        SetEvenRowColor((Color)FindResource(ResourceStrings.ResolveString(548569340)));
        SetForegroundColor((Color)FindResource(ResourceStrings.ResolveString(548569312)));
        SetDefaultBackground((Color)FindResource(ResourceStrings.ResolveString(548569225)));
        SetDefaultColor((Color)FindResource(ResourceStrings.ResolveString(548569312)));
        SetPenColor((Color)FindResource(ResourceStrings.ResolveString(548569261)));
        SetFocusBorderColor((Color)FindResource(ResourceStrings.ResolveString(548569174)));
        SetSortPenColor((Color)FindResource(ResourceStrings.ResolveString(548569211)));
        SetCornerColor((Color)FindResource(ResourceStrings.ResolveString(548569194)));
        SetHighlightColor(defaultBackground());
        SetHoverColor(defaultBackground());
        SetRowHighlightColor(Colors.Transparent);
        SetColumnHighlightColor(Colors.Transparent);
        SetSortColor(GetForegroundColor());
        SetHeaderTextColor(defaultColor());
    }

    #endregion //Color Settings

    #region Edit CellEdit TextBox

    public bool IsEditable
    {
        get { return isEditable; }
        set { isEditable = value; }
    }

    public bool IsEditing()
    {
        return isEditing;
    }

    private void SetEditing(bool value)
    {
        isEditing = value;
    }

    public Func<int, int, string, bool> GetEditValidator()
    {
        return editValidator;
    }

    public void SetEditValidator(Func<int, int, string, bool> value)
    {
        editValidator = value;
    }

    /// <summary>
    /// One hidden text box is added as a Canvas child and reused for every edit. Enter commits and,
    /// when valid and not on the last row, moves focus down one row; Escape cancels. Typed text on
    /// the grid is routed to OnCellTextInput.
    /// </summary>
    private void SetupCellEditBox()
    {
        double height = GetRowHeight() - 1;
        editBox = ControlFactory.CreateActionTextBox(null, null, height, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
        editBox.BorderThickness = new Thickness(0);
        editBox.FontFamily = new FontFamily(GetFontFamilyName());
        editBox.FontSize = GetFontSize();
        editBox.KeyDown += (sender, e) =>
        {
            if (e.Key == Key.Enter)
            {
                bool committed = CommitEdit();
                // Unlike CommitEdit alone, this path also advances focus, redraws and raises the
                // focus callback itself.
                if (committed && GetFocusedRow() < GetScrollToColumn() - 1)
                {
                    SetFocusedRow(GetFocusedRow() + 1);
                    Refresh();
                    GetOnSelectionChanged()?.Invoke();
                }
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Escape)
            {
                CancelEdit();
                e.Handled = true;
            }
        };
        editBox.SetCornerRadius(0);
        Children.Add(editBox);
        WpfUtil.SetVisibility(false, editBox);
        TextCompositionManager.AddTextInputHandler(this, new TextCompositionEventHandler(OnCellTextInput));
    }

    /// <summary>
    /// Typing on a focused, editable grid starts an edit that replaces the cell text with the typed
    /// characters. Control characters below a space are swallowed so they never start an edit.
    /// </summary>
    private void OnCellTextInput(object sender, TextCompositionEventArgs e)
    {
        if (!IsEditable)
        {
            return;
        }

        if (e.Text.Any(c => c < ' '))
        {
            e.Handled = true;
            return;
        }

        string text = e.Text;
        BeginEdit(text);
        e.Handled = true;
    }

    /// <summary>
    /// Needs editing enabled and a data cell focused; otherwise editing stays off. Empty text loads
    /// the cell's current value and alignment, and typed text starts the box left-aligned with the
    /// caret after it.
    /// </summary>
    private void BeginEdit(string text)
    {
        if (!IsEditable)
        {
            return;
        }

        if (GetFocusedColumn() == -1 || GetFocusedRow() == -1)
        {
            return;
        }

        SetEditing(true);
        // The width is set before the position because the position step may hide the box for a
        // row under the header.
        UpdateEditBoxWidth();
        UpdateEditBoxPosition();
        editBox.Focus();

        if (string.IsNullOrEmpty(text))
        {
            if (GetCellTextProvider() != null)
            {
                Tuple<string, TextAlignment, Brush, Brush> formattedCell = GetCellTextProvider().Invoke(GetFocusedColumn(), GetFocusedRow());
                editBox.Text = formattedCell.Item1;
                editBox.TextAlignment = formattedCell.Item2;
            }
        }
        else
        {
            editBox.Text = text;
            editBox.SelectionStart = text.Length;
            editBox.TextAlignment = TextAlignment.Left;
        }
    }

    /// <summary>
    /// Same preconditions as the typed variant, but it always loads the current cell text and puts
    /// the caret at its end. Callers check IsEditing afterwards to learn whether the edit started.
    /// </summary>
    private void BeginEdit()
    {
        if (!IsEditable)
        {
            return;
        }

        if (GetFocusedColumn() == -1 || GetFocusedRow() == -1)
        {
            return;
        }

        SetEditing(true);
        UpdateEditBoxWidth();
        UpdateEditBoxPosition();
        editBox.Focus();

        if (GetCellTextProvider() != null)
        {
            Tuple<string, TextAlignment, Brush, Brush> formattedCell = GetCellTextProvider().Invoke(GetFocusedColumn(), GetFocusedRow());
            editBox.Text = formattedCell.Item1;
            editBox.TextAlignment = formattedCell.Item2;
        }

        editBox.SelectionStart = editBox.Text.Length;
    }

    /// <summary>
    /// One pixel narrower than the column so the column's right grid line stays visible.
    /// </summary>
    private void UpdateEditBoxWidth()
    {
        if (IsEditing() && GetFocusedColumn() != -1)
        {
            editBox.Width = columns[GetFocusedColumn()].DisplayWidth - 1;
        }
    }

    /// <summary>
    /// The box is shown only when the row's top is at least one row height down, meaning below the
    /// header. Example: row 2, height 20, offset 60 gives a top of 0, so the box stays hidden while
    /// editing remains on.
    /// </summary>
    private void UpdateEditBoxPosition()
    {
        if (IsEditing())
        {
            double top = GetFocusedRow() * GetRowHeight() + GetHeaderHeight() - VerticalOffset;
            if (top >= GetRowHeight())
            {
                WpfUtil.SetVisibility(true, editBox);
                Canvas.SetLeft(editBox, GetColumnOffset(GetFocusedColumn()) - HorizontalOffset);
                Canvas.SetTop(editBox, top);
                return;
            }

            WpfUtil.SetVisibility(false, editBox);
        }
    }

    /// <summary>
    /// Returns true when no edit is open, so callers can call it unconditionally. The text leaves
    /// the box only through the validator, and a false result keeps the edit open and returns
    /// false.
    /// </summary>
    public bool CommitEdit()
    {
        if (IsEditing())
        {
            if (GetEditValidator() != null && !GetEditValidator().Invoke(GetFocusedColumn(), GetFocusedRow(), editBox.Text))
            {
                return false;
            }

            WpfUtil.SetVisibility(false, editBox);
            Focus();
            SetEditing(false);
            Refresh();
        }

        return true;
    }

    /// <summary>
    /// Closes the box without consulting the validator and gives keyboard focus back to the grid.
    /// </summary>
    private void CancelEdit()
    {
        if (IsEditing())
        {
            WpfUtil.SetVisibility(false, editBox);
            Focus();
            SetEditing(false);
            Refresh();
        }
    }

    #endregion //Edit CellEdit TextBox

    #region Row Expander and Icons

    private bool HasRowExpander(int column)
    {
        return column == 0 && GetShowRowExpander();
    }

    /// <summary>
    /// The expander box is 13 px square, 4 px from column 0's left edge and centered in the row,
    /// tested in content coordinates. Example: row 3, height 20, header 20 give a top of 20 + 60 +
    /// 3.5 = 83.5.
    /// </summary>
    private bool IsOnRowExpander(double x, double y, int column, int row)
    {
        if (row == -1 || !HasRowExpander(column))
        {
            return false;
        }

        double left = GetColumnOffset(column) + 4;
        double size = 13;
        double top = GetHeaderHeight() + GetRowHeight() * row + (GetRowHeight() - size) / 2;

        return NumberUtil.IsBetween(x + HorizontalOffset, left, left + 13, true, true) &&
            NumberUtil.IsBetween(y + VerticalOffset, top, top + size, true, true);
    }

    /// <summary>
    /// The outline is centered in the row and offset 3.5 px into the cell. The filled mark goes 3
    /// px further right and down, but only when rowHasIcon returns true for the row.
    /// </summary>
    private void DrawRowExpander(DrawingContext dc, double x, double y, int row)
    {
        Geometry geometry = expanderOutline.Value.Clone();
        double top = Math.Floor((GetRowHeight() - geometry.GetRenderBounds(null).Height) / 2);
        geometry.Transform = new TranslateTransform(x + 3.5, y + top - 0.5);
        dc.DrawGeometry(null, sortPen, geometry);

        if (GetRowHasIcon()?.Invoke(row) ?? false)
        {
            geometry = expanderMark.Value.Clone();
            top += 3;
            geometry.Transform = new TranslateTransform(x + 3.5 + 3, y + top - 0.5);
            dc.DrawGeometry(sortPenBrush, sortPen, geometry);
        }
    }

    private bool HasRowIcon(int column)
    {
        return column == 0 && GetShowRowIcons();
    }

    /// <summary>
    /// The icon starts 2 px after the given x and is snapped to whole pixels to stay sharp. It is
    /// centered vertically at iconSizeValue square.
    /// </summary>
    private void DrawRowIcon(DrawingContext dc, double x, double y, int row)
    {
        x += 2;
        double left = Math.Floor(x);
        double top = Math.Floor(y + (GetRowHeight() - GetIconSizeValue()) / 2);
        ImageSource image = GetRowImageFactory()?.Invoke(row);
        if (image != null)
        {
            dc.DrawImage(image, new Rect(left, top, GetIconSizeValue(), GetIconSizeValue()));
        }
    }

    #endregion //Row Expander and Icons

    #region Auto Size

    /// <summary>
    /// Sizes every column from the rows currently in view, then refreshes once at the end.
    /// </summary>
    public void AutoSizeAllColumns(int maxWidth, int? minWidth)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            AutoSizeColumn(i, maxWidth, minWidth);
        }

        Refresh();
    }

    /// <summary>
    /// Width is the widest of the header text plus its reserve and the cell texts of the visible
    /// rows, divided by the width ratio and clamped to the minimum and 1000. Indents, maxWidth
    /// (when above 0) and minWidth are applied afterwards. Out-of-range column indexes are ignored.
    /// </summary>
    public void AutoSizeColumn(int column, int maxWidth, int? minWidth)
    {
        if (column > columns.Count - 1)
        {
            return;
        }

        // Measures at most one screen height of rows starting at the first visible row. Example:
        // virtual screen 1080 and rowHeight 20 give 54 rows, and lastRow is the smaller of
        // lastVisibleRow and first + 54.
        int screenRows = (int)(SystemParameters.VirtualScreenHeight / GetRowHeight());
        int lastRow = firstVisibleRow + screenRows > lastVisibleRow ? lastVisibleRow : firstVisibleRow + screenRows;

        // The header reserves 4 px, or 24 px with a sort arrow, plus 6 px. Example: a 60 px name
        // without an arrow needs 70 px.
        double widest = WpfUtil.FormatText(StringUtil.AbbreviateMultilineTextWithEllipsis(columns[column].Name), GetTypeface(), GetFontSize(), true, foregroundBrush).Width +
            (columns[column].SortIndicatorType == SortIndicator.None ? 4 : 24) + 6;

        // With no rows, first and last are -1, so the loop does not run and only the header
        // decides the width.
        for (int row = Math.Max(firstVisibleRow, 0); row <= lastRow; row++)
        {
            Tuple<string, TextAlignment, Brush, Brush> formattedCell = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
            if (GetCellTextProvider() != null)
            {
                formattedCell = GetCellTextProvider().Invoke(column, row);
            }

            bool isClickable = false;
            if (GetCellBackgroundFunc() != null)
            {
                isClickable = GetCellBackgroundFunc().Invoke(column, row);
            }

            double textWidth = WpfUtil.FormatText(StringUtil.AbbreviateMultilineTextWithEllipsis(formattedCell.Item1), GetTypeface(), GetFontSize(), isClickable, foregroundBrush).Width + 6;
            if (textWidth > widest)
            {
                widest = textWidth;
            }
        }

        int width = (int)(widest / columns[column].WidthAdjustmentRatio);
        NumberUtil.MakeBetween(ref width, GetMinimumColumnWidth(column), 1000);

        // The indents are added after the clamp, so column 0 can end up above 1000 px unless
        // maxWidth caps it.
        if (HasRowExpander(column))
        {
            width += 17;
        }

        if (HasRowIcon(column))
        {
            width += GetIconSizeValue() + 4;
        }

        if (maxWidth > 0 && width > maxWidth)
        {
            width = maxWidth;
        }

        if (minWidth.HasValue && width < minWidth.Value)
        {
            width = minWidth.Value;
        }

        // The width is written and reported only when it changed, so repeated auto-sizing raises
        // no extra resize callbacks.
        if (columns[column].Width != width)
        {
            columns[column].Width = width;
            GetOnColumnResized()?.Invoke(column, width);
        }
    }

    #endregion //Auto Size

    #region Tool Tips

    public bool GetShowTooltips()
    {
        return showTooltips;
    }

    public void SetShowTooltips(bool value)
    {
        showTooltips = value;
    }

    /// <summary>
    /// Recomputed only when the pointer enters a different cell, closing the old tooltip first.
    /// Row-header and empty areas show nothing. Headers show their name and cells their text, first
    /// as TruncateLines with the arguments 3 and 150, and only when that is empty through a width
    /// check with AbbreviateWithEllipsis.
    /// </summary>
    private void UpdateToolTip(Point position)
    {
        int row, column;
        HitTest(position.X, position.Y, out row, out column);

        if (toolTipRow != row || toolTipColumn != column)
        {
            toolTip.IsOpen = false;
            toolTipRow = row;
            toolTipColumn = column;

            if (toolTipColumn == -1)
            {
                return;
            }

            if (toolTipRow == -1)
            {
                string truncated = WpfHelpers.TruncateLines(columns[toolTipColumn].Name, 3, 150);
                if (!string.IsNullOrEmpty(truncated))
                {
                    toolTip.Content = truncated;
                    toolTip.IsOpen = true;
                    return;
                }

                // The header reserve is 16 px when a sort arrow or the hover image can take space,
                // and 4 px otherwise.
                int reserved = columns[toolTipColumn].SortIndicatorType == SortIndicator.None && column != hoveredHeaderColumn ? 4 : 16;
                int available = columns[toolTipColumn].DisplayWidth - reserved;
                if (WpfUtil.FormatText(columns[toolTipColumn].Name, GetTypeface(), GetFontSize(), true, foregroundBrush).Width > available)
                {
                    toolTip.Content = StringUtil.AbbreviateWithEllipsis(columns[toolTipColumn].Name, 150);
                    toolTip.IsOpen = true;
                    return;
                }
            }
            else
            {
                // Cell tooltips depend on showTooltips. Header tooltips above do not.
                if (!GetShowTooltips())
                {
                    return;
                }

                Tuple<string, TextAlignment, Brush, Brush> formattedCell = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
                if (GetCellTextProvider() != null)
                {
                    formattedCell = GetCellTextProvider().Invoke(toolTipColumn, toolTipRow);
                }

                if (!string.IsNullOrEmpty(formattedCell.Item1))
                {
                    string truncated = WpfHelpers.TruncateLines(formattedCell.Item1, 3, 150);
                    if (!string.IsNullOrEmpty(truncated))
                    {
                        toolTip.Content = truncated;
                        toolTip.IsOpen = true;
                        return;
                    }

                    int available = columns[toolTipColumn].DisplayWidth - 4;
                    if (WpfUtil.FormatText(formattedCell.Item1, GetTypeface(), GetFontSize(), false, foregroundBrush).Width > available)
                    {
                        toolTip.Content = StringUtil.AbbreviateWithEllipsis(formattedCell.Item1, 150);
                        toolTip.IsOpen = true;
                    }
                }
            }
        }
    }

    #endregion //Tool Tips

    #region Adorners

    /// <summary>
    /// Marker at the column's left edge, or its right edge when after is true, in viewport
    /// coordinates. It is added to the parent's adorner layer only when inside the viewport, but
    /// the field is set either way, so later calls do nothing until HideColumnAdorner.
    /// </summary>
    public void ShowColumnAdorner(int column, bool after)
    {
        if (columnAdorner == null)
        {
            double position = GetColumnOffset(column) - HorizontalOffset;
            if (after)
            {
                position += Columns[column].DisplayWidth;
            }

            columnAdorner = new OffsetMarkerAdorner(this, false, position, null);
            if (NumberUtil.IsBetween(position, 0d, viewport.Width, true, true))
            {
                AdornerLayer.GetAdornerLayer((Visual)Parent).Add(columnAdorner);
            }
        }
    }

    public void HideColumnAdorner()
    {
        if (columnAdorner != null)
        {
            AdornerLayer.GetAdornerLayer((Visual)Parent).Remove(columnAdorner);
            columnAdorner = null;
        }
    }

    /// <summary>
    /// Viewport y of the row's top, or its bottom when after is true. Because offsets are whole
    /// rows, (row - firstVisibleRow) * height equals row * height - offset. Example: row 7, first
    /// 5, height 20 give 2 * 20 + 20 = 60, or 80 when after.
    /// </summary>
    public void ShowRowAdorner(int row, bool after)
    {
        if (rowAdorner == null)
        {
            double position = (row - firstVisibleRow) * GetRowHeight() + GetHeaderHeight();
            if (after)
            {
                position += GetRowHeight();
            }

            rowAdorner = new ResizeGuideAdorner(this, false, 0, position, null);
            if (NumberUtil.IsBetween(position, 0d, viewport.Height, true, true))
            {
                AdornerLayer.GetAdornerLayer((Visual)Parent).Add(rowAdorner);
            }
        }
    }

    public void HideRowAdorner()
    {
        if (rowAdorner != null)
        {
            AdornerLayer.GetAdornerLayer((Visual)Parent).Remove(rowAdorner);
            rowAdorner = null;
        }
    }

    #endregion //Adorners

    #region Drag and Drop

    /// <summary>
    /// Drops are ignored unless row selection or resizing is allowed. Otherwise the timer stops,
    /// the payload passes by reference to the column handler and then the row handler, and the
    /// press state is cleared so no new drag starts.
    /// </summary>
    protected override void OnDrop(DragEventArgs e)
    {
        DropPayload payload;
        payload.Grid = this;
        payload.DropArgs = e;

        if (!GetAllowRowSelect() && !GetAllowResize())
        {
            return;
        }

        scrollTimer.Stop();
        HandleColumnDrop(ref payload);
        HandleRowDrop(ref payload);
        mouseDownPosition = null;
    }

    /// <summary>
    /// Leaving the grid mid-drag stops the auto-scroll and removes both insertion markers.
    /// </summary>
    protected override void OnDragLeave(DragEventArgs e)
    {
        scrollTimer.Stop();
        HideColumnAdorner();
        HideRowAdorner();
        e.Handled = true;
    }

    /// <summary>
    /// C# requires both fields to be assigned before the struct local is passed by ref, which is
    /// why OnDrop sets them before its early return check.
    /// </summary>
    private struct DropPayload
    {
        public VirtualGrid Grid;
        public DragEventArgs DropArgs;
    }

    #endregion //Drag and Drop
}
