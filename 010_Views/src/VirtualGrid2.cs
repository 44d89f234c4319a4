/*
 * Paints a scrollable table straight onto a canvas in OnRender and acts as its own IScrollInfo for
 * a hosting ScrollViewer. Rows are items of an IList, and each cell's text is read through a
 * property path with a FastPropertyGetter or reflection. The offset, extent and viewport fields
 * feed UpdateExtent and UpdateRenderedRange, which fix the inclusive row and column range that
 * OnRender walks. Mouse and keyboard handlers funnel through SetListSelectionState, which keeps a
 * current row index apart from a set of selected items. Caller-supplied delegates provide icons,
 * brushes, tooltips and menus and are told of clicks, sorting, drags and selection changes.
 * ScrollOwner must be assigned before the control loads or lays out, since several methods
 * dereference it.
 */
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using MouseButtonState = System.Windows.Input.MouseButtonState;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using ScrollChangedEventArgs = System.Windows.Controls.ScrollChangedEventArgs;


/// <summary>
/// A virtualized grid that draws its rows and columns directly on a canvas.
/// </summary>
internal sealed class VirtualGrid2 : Canvas, IScrollInfo
{

	#region Fields

	/// <summary>
	/// Side length in pixels of the checkbox hit area tested by IsPointOnCheckBox. With
	/// ChecklistsLeftOffset 4 and a 3 pixel tolerance, a hit spans content x from 1 to 20.
	/// </summary>
	private const int ChecklistCheckboxSize = 13;

	private const int ChecklistsLeftOffset = 4;

	/// <summary>
	/// Character limit passed to TruncateLines and AbbreviateWithEllipsis when building cell and
	/// header tooltips.
	/// </summary>
	private const int ColumnHoverTooltipMaxLength = 150;

	/// <summary>
	/// Distance in pixels on either side of a column's right edge within which the header acts as a
	/// resize grip; for an edge at 100 the grip covers x 97 to 103.
	/// </summary>
	private const int ColumnResizingPixThreshold = 3;

	/// <summary>
	/// Movement in pixels, on both axes, that the pointer must exceed after a left press before
	/// OnMouseMove starts a drag.
	/// </summary>
	private const int MousePositionBuffer = 4;

	/// <summary>
	/// Lower clamp for widths set by dragging a header grip or by fitting a column to its content.
	/// </summary>
	private const double MinColumnWidth = 25;

	/// <summary>
	/// Upper clamp for the same two width paths; MeasureColumnWidth applies its own optional hard
	/// maximum after this one.
	/// </summary>
	private const double MaxColumnWidth = 1000;

	/// <summary>
	/// Count of '.' characters that fit in 1000 pixels at the default font, set once by the static
	/// constructor and shared by every instance. GetFormattedText scales it to a column width to
	/// cap how many characters are sent to text formatting.
	/// </summary>
	private static int textScale;

	/// <summary>
	/// Height of one text line at the default font, used to centre header text and the empty-list
	/// text vertically.
	/// </summary>
	private static double textLineHeight;

	/// <summary>
	/// Cache of GetFittingCharCount results per font family and size, so each pair is measured
	/// once.
	/// </summary>
	private static readonly Dictionary<(string FontFamily, double FontSize), int> fittingCharCounts;

	/// <summary>
	/// Row data; row numbers throughout the class are indices into this list. Null counts as zero
	/// rows in GetItemCount.
	/// </summary>
	private IList itemsSource;

	/// <summary>
	/// Height of every row in pixels; all row geometry, hit testing and scrolling use it. The
	/// constructor sets it to font size plus 8, so 20 at size 12.
	/// </summary>
	private double rowHeight;

	/// <summary>
	/// When set, it replaces only the maximum text height passed to formatting in OnRender; row
	/// positions still come from rowHeight.
	/// </summary>
	private double? rowHeightOverride;

	private double iconLeftPadding = 2;

	private double iconRightPadding = 5;

	private double textLeftPadding = 2;

	/// <summary>
	/// Family name used by the measuring calls and by the typeface that InitializeColors builds
	/// once.
	/// </summary>
	private string fontFamilyName = ResourceStrings.ResolveString(548664302);

	private int fontSize = 12;

	/// <summary>
	/// Column definitions, read as ColumnSpec entries; their widths in order define the horizontal
	/// layout.
	/// </summary>
	private ListEntryCollection columns = new();

	/// <summary>
	/// Scroll position in pixels. Y is measured in row space: row i starts at content y i *
	/// rowHeight, while the header stays fixed on top.
	/// </summary>
	private Point offset = new Point(0, 0);

	/// <summary>
	/// Total scrollable size: the sum of column widths by item count times row height plus header
	/// height, with height zero when there are no columns.
	/// </summary>
	private Size extent = new Size(0, 0);

	/// <summary>
	/// Size last handed to MeasureOverride; it can be infinite, in which case OnRender draws
	/// nothing.
	/// </summary>
	private Size viewport = new Size(0, 0);

	#region Fields used for column resizing

	/// <summary>
	/// Index of the column being resized by a header drag, or -1. While it is not -1, OnMouseMove
	/// resizes instead of hovering or dragging.
	/// </summary>
	private int currentlyResizedColumn = -1;

	/// <summary>
	/// Pointer x at the start of a resize; the new width is the start width plus the pointer's
	/// travel from here.
	/// </summary>
	private double columnResizeInitialX;

	private double columnResizeInitialWidth;

	#endregion

	/// <summary>
	/// Number of whole rows that fit below the header; used for PageUp and PageDown steps and for
	/// centring in EnsureRowVisible.
	/// </summary>
	private int visibleRowCountFull;

	private int renderedColumnCount;

	/// <summary>
	/// Inclusive range of rows and columns OnRender draws; the row bounds become -1 when the list
	/// is empty.
	/// </summary>
	private int firstRenderedRow;

	private int lastRenderedRow;

	private int firstRenderedColumn;

	private int lastRenderedColumn;

	/// <summary>
	/// Number of icon slots drawn at the left of column 0; zero disables icon drawing, icon hit
	/// testing and icon tooltips.
	/// </summary>
	private int iconCount;

	/// <summary>
	/// Square size in pixels of each primary icon; slots advance by this plus one pixel.
	/// </summary>
	private int iconSize = 16;

	/// <summary>
	/// Size of the overlay icon drawn near the bottom of a primary icon.
	/// </summary>
	private int secondaryIconSize = 16;

	private bool allowColumnResize;

	/// <summary>
	/// Where a left press began outside a resize grip; a drag starts only while this has a value,
	/// and mouse-up clears it.
	/// </summary>
	private Point? dragStartPoint;

	/// <summary>
	/// Row under the pointer while no button is pressed, or -1; drives the hover fill and checkbox
	/// outline.
	/// </summary>
	private int hoveredRow = -1;

	/// <summary>
	/// Per-slot property paths for icons, used only when no icons provider is set and the array
	/// length equals the icon count.
	/// </summary>
	private string[] iconPropertyPaths;

	private string[] secondaryIconPropertyPaths;

	/// <summary>
	/// Per-row icon source that takes precedence over the property paths.
	/// </summary>
	private Func<int, ImageSource[]> iconsProvider;

	private Func<int, ImageSource[]> secondaryIconsProvider;

	private Func<int, double> opacityProvider;

	private Func<int, int, string> tooltipProvider;

	/// <summary>
	/// Per-row text brush that overrides a column's foreground and the default text brushes.
	/// </summary>
	private Func<int, Brush> cellBrushProvider;

	private Func<int, FontStyle> fontStyleProvider;

	private Action<int, int> cellClicked;

	private Action<int> rowClicked;

	private Action<int> rowDoubleClicked;

	/// <summary>
	/// Rows for which this returns true get a line drawn along their bottom edge.
	/// </summary>
	private Func<int, bool> rowSeparatorPredicate;

	/// <summary>
	/// Veto on changing the current row; TrySelectRow refuses any index for which it returns false.
	/// </summary>
	private Func<int, bool> selectionFilter;

	private Action selectionChanged;

	private Action beforeSort;

	private Action afterSort;

	private Action<DataObject> dragDataPopulator;

	private Action dragCompleted;

	/// <summary>
	/// Menu shown on right-click in preference to the per-row context menu provider.
	/// </summary>
	private ContextMenu contextMenuOverride;

	private Func<int, ContextMenu> contextMenuProvider;

	private Func<int, int, FrameworkElement> cellContentProvider;

	/// <summary>
	/// Text shown centred below the header when the grid has columns but no rows.
	/// </summary>
	private string emptyText = Views.GridHost.DefaultLabel;

	private bool allowDrag;

	/// <summary>
	/// Stays null until SetPropertyGetterType is called; GetValue then falls back to reflection,
	/// and the sort comparer receives the null as given.
	/// </summary>
	private FastPropertyGetter fastPropertyGetter;

	/// <summary>
	/// Set when a double-click raised the row double-click callback, so the next left mouse-up does
	/// not reselect and raise a click as well.
	/// </summary>
	private bool isMouseDownOnCell;

	private double columnHeaderHeight;

	private bool showColumnHeader = true;

	/// <summary>
	/// Anchor row for Shift range selection, or -1 when there is none.
	/// </summary>
	private int clickedIndex;

	/// <summary>
	/// Current row: the one with the focus rectangle and the target of keyboard navigation. It is
	/// tracked apart from the selected item set.
	/// </summary>
	private int selectedIndex = -1;

	/// <summary>
	/// Selected or checked items, held as item objects rather than indices, so membership follows
	/// the items across sorting and moves.
	/// </summary>
	private HashSet<object> selectedValues = new();

	private bool allowMultiSelect;

	/// <summary>
	/// In HoverSelect mode, mouse movement and wheel scrolling select the row under the pointer.
	/// </summary>
	private ListSelectionMode interaction;

	/// <summary>
	/// Passed as the clamp flag when mapping the pointer to a row, so points outside the drawn rows
	/// snap to the nearest drawn row instead of -1.
	/// </summary>
	private bool isExtendingSelection;

	private bool focusRectangleEnabled = true;

	private bool sortOnHeaderClick;

	private string collationName = string.Empty;

	/// <summary>
	/// Set by a double-click on a header grip so the following mouse-up does not also count as a
	/// header click that sorts.
	/// </summary>
	private bool wasDoubleClickOnColWidthSep;

	/// <summary>
	/// Property path compared against typed text; an empty path turns type-ahead off.
	/// </summary>
	private string typeAheadPath = string.Empty;

	private bool canVerticallyScroll;

	private bool canHorizontallyScroll;

	/// <summary>
	/// ScrollViewer hosting the grid, assigned through the IScrollInfo property. OnGridLoaded,
	/// RefreshLayout, ArrangeOverride and resize dragging dereference it.
	/// </summary>
	private ScrollViewer scrollOwner;

	private Color backgroundColor;

	private Color textColor;

	private Color selectedRowColor;

	private Color selectedTextColor;

	private Color selectedInactiveColor;

	private Color hoverColor;

	private Color gridLineColor;

	private Color headerColor;

	private Color headerTextColor;

	private Color separatorColor;

	/// <summary>
	/// Brushes built and frozen by the colour setters; frozen brushes can be shared by render calls
	/// without change tracking.
	/// </summary>
	private Brush backgroundBrush;

	private Brush textBrush;

	private Brush selectedRowBrush;

	private Brush selectedTextBrush;

	private Brush selectedInactiveBrush;

	private Brush hoverBrush;

	private Brush gridLineBrush;

	private Brush headerBrush;

	private Brush headerTextBrush;

	private Brush separatorBrush;

	/// <summary>
	/// Dashed pen for the current row's outline, built on first use by GetFocusRectanglePen.
	/// </summary>
	private Pen focusRectanglePen;

	private Pen gridLinePen;

	private Pen separatorPen;

	/// <summary>
	/// Accent pen and brush draw sort arrows and the checkbox marker and check mark.
	/// </summary>
	private Pen accentPen;

	private Brush accentBrush;

	private Typeface typeface;

	/// <summary>
	/// Shape geometries parsed from resource strings on first use. Draw code clones them before
	/// setting a transform, so the shared instances keep no position.
	/// </summary>
	private readonly Lazy<Geometry> ascendingIcon =
		new(() => Geometry.Parse(ResourceStrings.ResolveString(548569148)));

	private readonly Lazy<Geometry> descendingIcon =
		new(() => Geometry.Parse(ResourceStrings.ResolveString(548571101)));

	private readonly Lazy<Geometry> checkIcon =
		new(() => Geometry.Parse(ResourceStrings.ResolveString(548569346)));

	private readonly Lazy<Geometry> rowMarkerIcon =
		new(() => Geometry.Parse(ResourceStrings.ResolveString(548569308)));

	/// <summary>
	/// Rows for which this returns false get no checkbox even while checkboxes are shown; null
	/// allows every row.
	/// </summary>
	private Func<int, bool> checkBoxFilter;

	private bool showCheckBoxes;

	/// <summary>
	/// One tooltip reused for cells, headers and icons, placed at the pointer.
	/// </summary>
	private readonly ToolTip toolTip = new ToolTip { Placement = PlacementMode.Mouse };

	/// <summary>
	/// Row, column and icon slot for which the tooltip was last evaluated; UpdateToolTip does
	/// nothing while the pointer stays in the same triple.
	/// </summary>
	private int toolTipRow = -1;

	private int toolTipColumn = -1;

	private int toolTipIcon = -1;

	#endregion

	#region  Constructors and destructors

	/// <summary>
	/// Makes the grid focusable for keyboard input and turns off the default focus visual, since
	/// OnRender draws its own focus outline. Text uses display formatting with fixed hinting to
	/// suit the pixel-snapped drawing.
	/// </summary>
	public VirtualGrid2()
		: base()
	{
		this.Focusable = true;
		this.FocusVisualStyle = null;
		this.SnapsToDevicePixels = true;
		this.UseLayoutRounding = true;

		TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
		TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
		TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);

		// Typed characters arrive here through TextCompositionManager and drive the type-ahead
		// search.
		TextCompositionManager.AddTextInputHandler(this, this.OnTextCompositionEntry);

		// Row and header height start at font size plus 8; changing the font size later does not
		// change them.
		this.rowHeight = this.GetFontSize() + 8;
		this.columnHeaderHeight = this.rowHeight;

		// Colours come from FindResource, so the resource keys must resolve while the control is
		// being constructed, or FindResource throws.
		this.InitializeColors();

		// Loaded hooks the owner's ScrollChanged event, so ScrollOwner must be set before the grid
		// loads.
		this.Loaded += this.OnGridLoaded;
		this.Unloaded += this.OnGridUnloaded;
	}

	/// <summary>
	/// Measures the default family at size 12 once for all instances; instances using another font
	/// still rely on these static values.
	/// </summary>
	static VirtualGrid2()
	{
		// A scale of 1000 means one character per pixel; it stands until the measurement on the
		// next line replaces it.
		textScale = 1000;

		fittingCharCounts = new Dictionary<(string FontFamily, double FontSize), int>(5);

		SetTextScale(GetFittingCharCount(ResourceStrings.ResolveString(548664302), 12));

		SetTextLineHeight(WpfUtil.CalculateTextLineHeight(ResourceStrings.ResolveString(548664302), 12));
	}

	#endregion

	#region  Public Properties

	public double GetIconLeftPadding()
	{
		return this.iconLeftPadding;
	}

	/// <summary>
	/// Padding setters only store values; they take effect on the next redraw, and column widths
	/// are not recomputed.
	/// </summary>
	public void SetIconLeftPadding(double value)
	{
		this.iconLeftPadding = value;
	}

	public double GetIconRightPadding()
	{
		return this.iconRightPadding;
	}

	public void SetIconRightPadding(double value)
	{
		this.iconRightPadding = value;
	}

	public double GetTextLeftPadding()
	{
		return this.textLeftPadding;
	}

	public void SetTextLeftPadding(double value)
	{
		this.textLeftPadding = value;
	}

	public string GetFontFamilyName()
	{
		return this.fontFamilyName;
	}

	/// <summary>
	/// Only the name used for measuring changes; the drawing typeface was built in InitializeColors
	/// and is not rebuilt here.
	/// </summary>
	public void SetFontFamilyName(string value)
	{
		this.fontFamilyName = value;
	}

	public int GetFontSize()
	{
		return this.fontSize;
	}

	/// <summary>
	/// Row height and header height are not updated from the new size.
	/// </summary>
	public void SetFontSize(int value)
	{
		this.fontSize = value;
	}

	public int GetIconCount()
	{
		return this.iconCount;
	}

	/// <summary>
	/// Changes icon layout in column 0 and icon hit testing; no redraw is triggered.
	/// </summary>
	public void SetIconCount(int value)
	{
		this.iconCount = value;
	}

	public int GetIconSize()
	{
		return this.iconSize;
	}

	public void SetIconSize(int value)
	{
		this.iconSize = value;
	}

	public int GetSecondaryIconSize()
	{
		return this.secondaryIconSize;
	}

	public void SetSecondaryIconSize(int value)
	{
		this.secondaryIconSize = value;
	}

	public bool GetAllowColumnResize()
	{
		return this.allowColumnResize;
	}

	public void SetAllowColumnResize(bool value)
	{
		this.allowColumnResize = value;
	}

	public string[] GetIconPropertyPaths()
	{
		return this.iconPropertyPaths;
	}

	public void SetIconPropertyPaths(string[] value)
	{
		this.iconPropertyPaths = value;
	}

	public string[] GetSecondaryIconPropertyPaths()
	{
		return this.secondaryIconPropertyPaths;
	}

	public void SetSecondaryIconPropertyPaths(string[] value)
	{
		this.secondaryIconPropertyPaths = value;
	}

	public Func<int, ImageSource[]> GetIconsProvider()
	{
		return this.iconsProvider;
	}

	public void SetIconsProvider(Func<int, ImageSource[]> value)
	{
		this.iconsProvider = value;
	}

	public Func<int, ImageSource[]> GetSecondaryIconsProvider()
	{
		return this.secondaryIconsProvider;
	}

	public void SetSecondaryIconsProvider(Func<int, ImageSource[]> value)
	{
		this.secondaryIconsProvider = value;
	}

	public Func<int, double> GetOpacityProvider()
	{
		return this.opacityProvider;
	}

	public void SetOpacityProvider(Func<int, double> value)
	{
		this.opacityProvider = value;
	}

	public Func<int, int, string> GetTooltipProvider()
	{
		return this.tooltipProvider;
	}

	public void SetTooltipProvider(Func<int, int, string> value)
	{
		this.tooltipProvider = value;
	}

	public Func<int, Brush> GetCellBrushProvider()
	{
		return this.cellBrushProvider;
	}

	public void SetCellBrushProvider(Func<int, Brush> value)
	{
		this.cellBrushProvider = value;
	}

	public Func<int, FontStyle> GetFontStyleProvider()
	{
		return this.fontStyleProvider;
	}

	public void SetFontStyleProvider(Func<int, FontStyle> value)
	{
		this.fontStyleProvider = value;
	}

	public Action<int, int> GetCellClicked()
	{
		return this.cellClicked;
	}

	public void SetCellClicked(Action<int, int> value)
	{
		this.cellClicked = value;
	}

	public Action<int> GetRowClicked()
	{
		return this.rowClicked;
	}

	public void SetRowClicked(Action<int> value)
	{
		this.rowClicked = value;
	}

	public Action<int> GetRowDoubleClicked()
	{
		return this.rowDoubleClicked;
	}

	public void SetRowDoubleClicked(Action<int> value)
	{
		this.rowDoubleClicked = value;
	}

	public Func<int, bool> GetRowSeparatorPredicate()
	{
		return this.rowSeparatorPredicate;
	}

	public void SetRowSeparatorPredicate(Func<int, bool> value)
	{
		this.rowSeparatorPredicate = value;
	}

	public Func<int, bool> GetSelectionFilter()
	{
		return this.selectionFilter;
	}

	public void SetSelectionFilter(Func<int, bool> value)
	{
		this.selectionFilter = value;
	}

	public Action GetSelectionChanged()
	{
		return this.selectionChanged;
	}

	public void SetSelectionChanged(Action value)
	{
		this.selectionChanged = value;
	}

	public Action GetBeforeSort()
	{
		return this.beforeSort;
	}

	public void SetBeforeSort(Action value)
	{
		this.beforeSort = value;
	}

	public Action GetAfterSort()
	{
		return this.afterSort;
	}

	public void SetAfterSort(Action value)
	{
		this.afterSort = value;
	}

	public Action<DataObject> GetDragDataPopulator()
	{
		return this.dragDataPopulator;
	}

	public void SetDragDataPopulator(Action<DataObject> value)
	{
		this.dragDataPopulator = value;
	}

	public Action GetDragCompleted()
	{
		return this.dragCompleted;
	}

	public void SetDragCompleted(Action value)
	{
		this.dragCompleted = value;
	}

	public ContextMenu GetContextMenuOverride()
	{
		return this.contextMenuOverride;
	}

	public void SetContextMenuOverride(ContextMenu value)
	{
		this.contextMenuOverride = value;
	}

	public Func<int, ContextMenu> GetContextMenuProvider()
	{
		return this.contextMenuProvider;
	}

	public void SetContextMenuProvider(Func<int, ContextMenu> value)
	{
		this.contextMenuProvider = value;
	}

	public Func<int, int, FrameworkElement> GetCellContentProvider()
	{
		return this.cellContentProvider;
	}

	public void SetCellContentProvider(Func<int, int, FrameworkElement> value)
	{
		this.cellContentProvider = value;
	}

	public string GetEmptyText()
	{
		return this.emptyText;
	}

	public void SetEmptyText(string value)
	{
		this.emptyText = value;
	}

	public bool GetAllowDrag()
	{
		return this.allowDrag;
	}

	public void SetAllowDrag(bool value)
	{
		this.allowDrag = value;
	}

	/// <summary>
	/// Repaints whenever the host scrolls; runs on each Loaded event.
	/// </summary>
	private void OnGridLoaded(object sender, RoutedEventArgs e)
	{
		this.ScrollOwner.ScrollChanged += this.OnScrollChanged;
	}

	/// <summary>
	/// Closes the tooltip so it does not stay open after the grid leaves the tree.
	/// </summary>
	private void OnGridUnloaded(object sender, RoutedEventArgs e)
	{
		this.HideToolTip();
	}

	/// <summary>
	/// Builds a property reader for the item type; from then on GetValue and sorting use it instead
	/// of reflection.
	/// </summary>
	public void SetPropertyGetterType(Type type)
	{
		this.fastPropertyGetter = new FastPropertyGetter(type);
	}

	/// <summary>
	/// Reads a value of the row's item. An empty path yields the item's ToString, which differs
	/// from the object overload, where an empty path yields the item itself.
	/// </summary>
	public object GetValue(int dataOffset, string propName)
	{
		var obj = this.itemsSource[dataOffset];
		if (string.IsNullOrEmpty(propName))
		{
			return obj.ToString();
		}
		return this.GetValue(obj, propName);
	}

	public object GetValue(object obj, string propName)
	{
		if (!string.IsNullOrEmpty(propName))
		{
			if (this.fastPropertyGetter == null)
			{
				return ReflectionUtil.GetPropertyValue(obj, propName);
			}
			return this.fastPropertyGetter.Get(obj, propName);
		}
		return obj;
	}

	/// <summary>
	/// Repaints only; extent and rendered range are not recomputed.
	/// </summary>
	public void Redraw()
	{
		this.InvalidateVisual();
	}

	/// <summary>
	/// Invalidates layout and also recomputes extent and rendered range at once, so a call such as
	/// EnsureRowVisible right after sees current numbers.
	/// </summary>
	public void RefreshLayout(bool invalidateDrawing)
	{
		this.InvalidateArrange();
		this.InvalidateMeasure();
		this.ScrollOwner.InvalidateScrollInfo();
		this.UpdateScrollInfo();
		if (invalidateDrawing)
		{
			this.Redraw();
		}
	}

	/// <summary>
	/// SetItems returns early when the list is already null, so the selection is cleared again here
	/// to cover that case. Any resize in progress is dropped.
	/// </summary>
	public void ResetItems(bool removeAllColumns)
	{
		this.SetItems(null);
		this.SetSelectedRow(-1);
		this.GetSelectedItems().Clear();
		if (removeAllColumns)
		{
			this.columns.Clear();
		}
		this.currentlyResizedColumn = -1;
	}

	/// <summary>
	/// Only resets the markers; the list order is kept, and afterwards ApplySort() has no column to
	/// sort by.
	/// </summary>
	public void ClearSortDirections()
	{
		foreach (ColumnSpec item in this.columns)
		{
			item.SetSortDirection(null);
		}
	}

	public ListEntryCollection Columns
	{
		get
		{
			return this.columns;
		}

		// Recomputes extent and range but does not repaint.
		set
		{
			this.columns = value;
			this.UpdateScrollInfo();
		}
	}

	public double GetRowHeight()
	{
		return this.rowHeight;
	}

	/// <summary>
	/// Changes the geometry used by layout, hit testing and scrolling and recomputes scroll info
	/// right away.
	/// </summary>
	public void SetRowHeight(double value)
	{
		this.rowHeight = value;
		this.UpdateScrollInfo();
	}

	public double? GetRowHeightOverride()
	{
		return this.rowHeightOverride;
	}

	public void SetRowHeightOverride(double? value)
	{
		this.rowHeightOverride = value;
		this.UpdateScrollInfo();
	}

	public IList GetItems()
	{
		return this.itemsSource;
	}

	/// <summary>
	/// The comparison is by reference, so passing the same list after changing its contents does
	/// nothing; RefreshLayout is needed then. A new list clears the set, the anchor and the current
	/// row before repainting.
	/// </summary>
	public void SetItems(IList value)
	{
		if (this.itemsSource == value)
		{
			return;
		}
		this.itemsSource = value;
		this.GetSelectedItems().Clear();
		this.clickedIndex = -1;
		this.SetSelectedRow(-1);
		this.RefreshLayout(true);
	}

	public int GetItemCount()
	{
		return this.itemsSource != null ? this.itemsSource.Count : 0;
	}

	/// <summary>
	/// Each axis is clamped only when its value changes. Example: extent height 500 and viewport
	/// 200 with y = 400 gives 400 + 200 &gt;= 500, so y becomes 300; a viewport at least as tall as
	/// the extent forces 0. Any change recomputes scroll info and repaints.
	/// </summary>
	public void SetScrollPosition(double x, double y)
	{
		var changed = false;

		if (this.offset.X != x)
		{
			changed = true;
			if (x < 0 || this.viewport.Width >= this.extent.Width)
			{
				x = 0;
			}
			else if (x + this.viewport.Width >= this.extent.Width)
			{
				x = this.extent.Width - this.viewport.Width;
			}
			this.offset.X = x;
		}

		if (this.offset.Y != y)
		{
			changed = true;
			if (y < 0 || this.viewport.Height >= this.extent.Height)
			{
				y = 0;
			}
			else if (y + this.viewport.Height >= this.extent.Height)
			{
				y = this.extent.Height - this.viewport.Height;
			}
			this.offset.Y = y;
		}

		if (changed)
		{
			this.InvalidateArrange();
			this.UpdateScrollInfo();
			this.InvalidateVisual();
		}
	}

	#endregion

	private void UpdateScrollInfo()
	{
		this.UpdateExtent();
		this.UpdateRenderedRange();
	}

	/// <summary>
	/// Example: 100 items at row height 20 with a 20 pixel header give a height of 2020. Without
	/// columns the height is zero, so nothing scrolls vertically.
	/// </summary>
	private void UpdateExtent()
	{
		var height = this.columns.Count > 0 ? (this.GetItemCount() * this.GetRowHeight()) + this.GetEffectiveHeaderHeight() : 0;
		var width = this.GetTotalColumnWidth();
		if (height < 0)
		{
			height = 0;
		}
		if (width < 0)
		{
			width = 0;
		}
		this.extent = new Size(width, height);
	}

	/// <summary>
	/// Example: viewport 220, header 20, row 20 gives 10 full rows; offset 95 gives first row 4 and
	/// last row 14, the extra row covering a part-visible one. Both are then capped at count minus
	/// one, so an empty list yields -1 and OnRender skips the row loop. The column bounds come from
	/// the viewport edges, and the total-search flag maps x values past the ends to the first or
	/// last column.
	/// </summary>
	private void UpdateRenderedRange()
	{
		this.visibleRowCountFull = (int)Math.Floor((this.ViewportHeight - this.GetEffectiveHeaderHeight()) / this.GetRowHeight());
		this.firstRenderedRow = (int)Math.Floor(this.VerticalOffset / this.GetRowHeight());
		this.lastRenderedRow = this.firstRenderedRow + this.visibleRowCountFull;
		if (this.firstRenderedRow > this.GetItemCount() - 1)
		{
			this.firstRenderedRow = this.GetItemCount() - 1;
		}
		if (this.lastRenderedRow > this.GetItemCount() - 1)
		{
			this.lastRenderedRow = this.GetItemCount() - 1;
		}
		this.firstRenderedColumn = this.GetColumnAt(this.HorizontalOffset, true);
		this.lastRenderedColumn = this.GetColumnAt(this.HorizontalOffset + this.ViewportWidth, true);
		this.renderedColumnCount = this.lastRenderedColumn - this.firstRenderedColumn + 1;
	}

	/// <summary>
	/// Selection fill, focus outline and hover all depend on keyboard focus, so a focus change
	/// needs a repaint.
	/// </summary>
	protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
	{
		this.InvalidateVisual();
		base.OnIsKeyboardFocusWithinChanged(e);
	}

	/// <summary>
	/// Draws the background, then each rendered row with its cells, then the header last, so the
	/// header covers rows scrolled beneath it. Nothing is drawn in design mode or while the
	/// viewport is infinite.
	/// </summary>
	protected override void OnRender(DrawingContext dc)
	{
		if (WpfUtil.IsDesignMode())
		{
			return;
		}

		if (this.ViewportWidth == double.PositiveInfinity || this.ViewportHeight == double.PositiveInfinity)
		{
			return;
		}

		dc.DrawRectangle(this.backgroundBrush, null, new Rect(0, 0, this.ViewportWidth, this.ViewportHeight));

		// Without columns only the background is drawn, even when there are items.
		if (CollectionUtil.IsListNullOrEmpty(this.columns))
		{
			return;
		}

		double xPos;
		// Left edge of the first rendered column in viewport coordinates. Example: widths 100 and
		// 150 scrolled by 120 make column 1 first, starting at 100 - 120 = -20, so it is cut at
		// the left edge.
		var xPos1 = this.GetColumnOffset(this.firstRenderedColumn) - this.HorizontalOffset;

		// The empty text is drawn only when its formatted height fits below the header. It has 10
		// pixel side margins, and one line height is centred in that area.
		if (CollectionUtil.IsListNullOrEmpty(this.itemsSource))
		{
			if (!string.IsNullOrEmpty(this.GetEmptyText()))
			{
				var textHeight = this.ViewportHeight - this.GetEffectiveHeaderHeight();
				var formText = WpfUtil.FormatText(
					this.GetEmptyText(),
					this.typeface,
					this.GetFontSize(),
					false,
					false,
					this.ViewportWidth - 20,
					textHeight,
					TextAlignment.Center,
					this.textBrush,
					true);
				if (formText.Height < textHeight)
				{
					var textY = this.GetEffectiveHeaderHeight() + ((textHeight - GetTextLineHeight()) / 2);
					dc.DrawText(
						formText,
						new(10, textY));
				}
			}
		}
		else
		{
			for (var i = this.firstRenderedRow; i <= this.lastRenderedRow; i++)
			{
				var rowRect = this.GetRowRect(i);

				// The current row counts as selected on its own; membership in the item set counts
				// only when multi-select or checkboxes are on.
				var isSelected = i == this.GetSelectedRow() ||
					(this.GetAllowMultiSelect() || this.GetShowCheckBoxes()) &&
						this.GetSelectedItems().Contains(this.GetItems()[i]);

				// Hover fill applies only to unselected rows and, through IsRowHovered, only while
				// the grid has keyboard focus.
				var isMouseOver = !isSelected && this.IsRowHovered(i);

				if (isSelected)
				{
					dc.DrawRectangle(this.IsKeyboardFocusWithin ? this.selectedRowBrush : this.selectedInactiveBrush, null, rowRect);
				}
				else if (isMouseOver)
				{
					dc.DrawRectangle(this.hoverBrush, null, rowRect);
				}
				else
				{
					dc.DrawRectangle(this.backgroundBrush, null, rowRect);
				}

				// The dashed outline marks the current row, only while focused and when the focus
				// rectangle is enabled.
				if (i == this.GetSelectedRow() && this.GetFocusRectangleEnabled() && this.IsKeyboardFocusWithin)
				{
					dc.DrawRectangle(null, this.GetFocusRectanglePen(), this.GetBinaryStateBoundingRect(rowRect));
				}

				xPos = xPos1;
				for (var c = this.firstRenderedColumn; c <= this.lastRenderedColumn; c++)
				{
					var text = this.GetDataValue(i, c);

					// Example: 2 icons of size 16 with paddings 2 and 5 reserve 39 pixels at the
					// left of column 0.
					var iconAreaWidth = (this.GetIconCount() * this.GetIconSize()) + this.GetIconLeftPadding() + this.GetIconRightPadding();

					// One pixel is kept free at the cell's right edge; icon and checkbox space are
					// subtracted from this below.
					var width = this.columns[c].Width - 1;
					var hasCheckBox = this.IsCheckboxColumnExisting(c);
					// Checkbox space is reserved in column 0 on every row while checkboxes are
					// shown, even on rows whose checkbox is filtered out.
					var spaceForCb = hasCheckBox ? 21 : 0;
					var textX = xPos + this.GetTextLeftPadding();
					ImageSource[] imageSources = null;
					ImageSource[] imageHoverSources = null;

					if (c == 0 && this.GetIconCount() > 0)
					{
						textX += iconAreaWidth;
						width -= iconAreaWidth;

						// The provider wins over the property paths. When paths are given but
						// their count differs from the icon count, imageSources stays null and no
						// icons are drawn.
						if (this.GetIconsProvider() != null)
						{
							imageSources = this.GetIconsProvider()(i);
						}
						else if (this.GetIconPropertyPaths() != null && this.GetIconPropertyPaths().Length == this.GetIconCount())
						{
							imageSources = new ImageSource[this.GetIconCount()];
							for (var dx = 0; dx < this.GetIconCount(); dx++)
							{
								imageSources[dx] = this.GetValue(i, this.GetIconPropertyPaths()[dx]) as ImageSource;
							}
						}

						if (this.GetSecondaryIconsProvider() != null)
						{
							imageHoverSources = this.GetSecondaryIconsProvider()(i);
						}
						else if (this.GetSecondaryIconPropertyPaths() != null && this.GetSecondaryIconPropertyPaths().Length == this.GetIconCount())
						{
							imageHoverSources = new ImageSource[this.GetIconCount()];
							for (var dx = 0; dx < this.GetIconCount(); dx++)
							{
								imageHoverSources[dx] = this.GetValue(i, this.GetSecondaryIconPropertyPaths()[dx]) as ImageSource;
							}
						}
						else
						{
							// Without any overlay source, an array of nulls lets
							// DrawImagesIntoCells index each slot and skip the overlay.
							imageHoverSources = new ImageSource[this.GetIconCount()];
						}
					}

					// Brush order: the per-row provider, then the column foreground, then the
					// selected or normal text brush chosen by whether this is the current row.
					Brush textColor = null;
					if (this.GetCellBrushProvider() != null)
					{
						textColor = this.GetCellBrushProvider()(i);
					}
					else if (this.columns[c].GetForeground() != null)
					{
						textColor = this.columns[c].GetForeground();
					}

					if (textColor == null)
					{
						textColor = i == this.GetSelectedRow() ? this.selectedTextBrush : this.textBrush;
					}

					if (hasCheckBox)
					{
						textX += spaceForCb;
						width -= spaceForCb;

						if (this.IsCheckboxColumnVisible(i))
						{
							// The checkbox is drawn only for rows that pass the checkbox filter,
							// at the cell's left edge.
							this.DrawChecklistCheckbox(dc, xPos, rowRect.Top, i);
						}
					}

					// Called for every column, but imageSources is null outside column 0, so only
					// column 0 draws icons.
					this.DrawImagesIntoCells(dc, i, imageSources, imageHoverSources, xPos + spaceForCb, rowRect.Top, rowRect.Height);

					// The ?? operator binds after the subtraction, so an override is used as
					// given, while the fallback is the row height minus one.
					var textHeight = this.rowHeightOverride ?? this.rowHeight - 1;

					var fontStyle = FontStyles.Normal;

					if (this.GetFontStyleProvider() != null)
					{
						fontStyle = this.GetFontStyleProvider()(i);
					}

					// Cell text is never bold; italic comes only from the font style provider.
					var formattedText = this.GetFormattedText(text, false, fontStyle == FontStyles.Italic, width - this.GetTextLeftPadding(), textHeight, this.columns[c].GetTextAlignment(), textColor);

					if (formattedText != null)
					{
						// Centres the text block in the row; a 20 pixel row with 16 pixel text
						// starts it 2 pixels below the row top.
						var check = rowRect.Top + ((rowRect.Height - formattedText.Height) / 2);
						dc.DrawText(formattedText, new Point(textX, check));
					}

					xPos += this.columns[c].Width;
				}

				if (this.GetRowSeparatorPredicate() != null && this.GetRowSeparatorPredicate()(i))
				{
					// Drawn half a pixel above the row bottom so the 1 pixel line lands on one
					// pixel row; it spans to the extent's right edge in viewport coordinates.
					dc.DrawLine(this.gridLinePen, new Point(0, rowRect.Bottom - 0.5), new Point(this.ExtentWidth - this.HorizontalOffset, rowRect.Bottom - 0.5));
				}
			}
		}

		if (this.showColumnHeader)
		{
			xPos = xPos1;

			var columnHeaderRect = this.GetListColumnHeaderBoundingRect();
			dc.DrawRectangle(this.headerBrush, null, columnHeaderRect);

			for (var c1 = this.firstRenderedColumn; c1 <= this.lastRenderedColumn; c1++)
			{
				// Right margin kept free for header text; a sort arrow raises it to the arrow
				// width plus 8.
				double offset = 4;
				var column = this.columns[c1];
				Geometry sortImageWithTransform = null;

				var sortDir = column.GetSortDirection();
				if (sortDir is ListSortDirection.Ascending)
				{
					// The lazy geometry is shared by all columns and redraws, so a clone carries
					// this column's transform.
					sortImageWithTransform = this.GetAscendingIcon().Value.Clone();
				}
				else if (sortDir is ListSortDirection.Descending)
				{
					sortImageWithTransform = this.GetDescendingIcon().Value.Clone();
				}

				if (sortImageWithTransform != null)
				{
					// The arrow is centred vertically in the header and set 4 pixels in from the
					// column's right edge.
					var r1 = (this.GetEffectiveHeaderHeight() - sortImageWithTransform.Bounds.Height) / 2;
					sortImageWithTransform.Transform = new TranslateTransform(xPos + this.columns[c1].Width - (sortImageWithTransform.Bounds.Width + 4), r1);
					dc.DrawGeometry(this.accentBrush, null, sortImageWithTransform);

					offset = sortImageWithTransform.Bounds.Width + 8;
				}

				var columnWidth = column.Width - offset;

				var formattedText2 = this.GetFormattedText(
					column.Name,
					true,
					false,
					columnWidth,
					this.GetEffectiveHeaderHeight() - 1,
					TextAlignment.Left,
					this.headerTextBrush);

				if (formattedText2 != null)
				{
					// Header text is centred on the static line height, not on the measured text
					// height.
					var yPos = (this.GetEffectiveHeaderHeight() - GetTextLineHeight()) / 2;
					dc.DrawText(formattedText2, new Point(xPos + this.GetTextLeftPadding(), yPos));
				}

				xPos += column.Width;

				// Separator lines at column right edges are drawn only when resizing is allowed,
				// since they mark the grips.
				if (this.GetAllowColumnResize())
				{
					var x1 = WpfHelpers.OffsetWholeNumber(xPos);
					dc.DrawLine(this.separatorPen, new Point(x1, columnHeaderRect.Top), new Point(x1, columnHeaderRect.Bottom));
				}
			}
		}
	}

	/// <summary>
	/// Draws a row's icon slots left to right, each one icon size plus one pixel apart, with a null
	/// slot leaving a gap. Opacity is pushed only when the provider returns less than 1 and popped
	/// under the same test, so push and pop stay paired.
	/// </summary>
	private void DrawImagesIntoCells(DrawingContext dc, int row, ImageSource[] imageSources, ImageSource[] imageHoverSources, double posX, double posY, double height)
	{
		if (imageSources == null)
		{
			return;
		}

		double opacity = 1;
		if (this.GetOpacityProvider() != null)
		{
			opacity = this.GetOpacityProvider()(row);
			if (opacity < 1)
			{
				dc.PushOpacity(opacity);
			}
		}

		posX += this.GetIconLeftPadding();
		var left = Math.Floor(posX);
		// Example: a 20 pixel row with 16 pixel icons puts the icon top 2 pixels below the row
		// top.
		var top = Math.Ceiling(posY + ((height - this.GetIconSize()) / 2));

		for (var i = 0; i < imageSources.Length; i++)
		{
			if (imageSources[i] != null)
			{
				dc.DrawImage(imageSources[i], new Rect(left, top, this.GetIconSize(), this.GetIconSize()));
				if (imageHoverSources[i] != null)
				{
					// The overlay sits at the bottom of the primary icon, shifted 3 pixels lower;
					// a 16 pixel icon with an 8 pixel overlay puts it 11 pixels below the icon
					// top.
					var secondaryTop = top + this.GetIconSize() - this.GetSecondaryIconSize() + 3;
					dc.DrawImage(imageHoverSources[i], new Rect(left, secondaryTop, this.GetSecondaryIconSize(), this.GetSecondaryIconSize()));
				}
			}
			left += this.GetIconSize() + 1;
		}

		if (opacity < 1)
		{
			dc.Pop();
		}
	}

	/// <summary>
	/// Returns empty text for any row or column outside range and for null values. Display text
	/// comes from the column's sort field, while sorting compares its value field.
	/// </summary>
	private string GetDataValue(int row, int column)
	{
		if (!NumberUtil.IsBetween(row, 0, this.GetItemCount() - 1, true, true) || !NumberUtil.IsBetween(column, 0, this.columns.Count - 1, true, true))
		{
			return string.Empty;
		}
		return (this.GetValue(row, this.columns[column].GetSortField()) ?? string.Empty).ToString();
	}

	/// <summary>
	/// Returns null for empty text or when no character fits, and OnRender then skips drawing.
	/// </summary>
	private FormattedText GetFormattedText(string text, bool isBold, bool isItalic, double maxWidth, double maxHeight, TextAlignment alignment, Brush brush)
	{
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}

		// The cast applies to maxWidth alone and the arithmetic is integer. Example: with a scale
		// of 350, a width of 200.7 allows 200 * 350 / 1000 = 70 characters. The actual fitting is
		// left to the width and height limits of FormatText.
		var maxLength = (int)maxWidth * GetTextScale() / 1000;
		if (maxLength <= 0)
		{
			return null;
		}

		if (text.Length > maxLength)
		{
			text = text.Substring(0, maxLength);
		}

		return WpfUtil.FormatText(StringUtil.AbbreviateMultilineTextWithEllipsis(text), this.typeface, this.GetFontSize(), isBold, isItalic, maxWidth, maxHeight, alignment, brush, true);
	}

	/// <summary>
	/// Works out a target row, then applies it through SetListSelectionState, with toggling only
	/// for Space. Left and Right are not handled and pass to the base class. Ctrl must be the only
	/// modifier for Ctrl+A.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		var selIndex = this.GetSelectedRow();
		var isCtrlPressed = Keyboard.Modifiers == ModifierKeys.Control;

		switch (e.Key)
		{
			case Key.Down:
				// With no current row, -1 + 1 = 0, so Down selects the first row; Up from -1
				// leaves -1, which clears the selection below.
				if (this.GetSelectedRow() + 1 <= this.GetItemCount() - 1)
				{
					selIndex = this.GetSelectedRow() + 1;
				}

				e.Handled = true;
				break;

			case Key.Up:
				if (this.GetSelectedRow() - 1 >= 0)
				{
					selIndex = this.GetSelectedRow() - 1;
				}

				e.Handled = true;
				break;

			case Key.PageDown:
				// Example: current row 5, 10 full rows, 30 items gives 15; from row 25 it stops at
				// 29.
				selIndex = this.GetSelectedRow() + this.visibleRowCountFull <= this.GetItemCount() - 1 ? this.GetSelectedRow() + this.visibleRowCountFull : this.GetItemCount() - 1;
				e.Handled = true;
				break;

			case Key.PageUp:
				selIndex = this.GetSelectedRow() - this.visibleRowCountFull >= 0 ? this.GetSelectedRow() - this.visibleRowCountFull : 0;
				e.Handled = true;
				break;

			case Key.Home:
				selIndex = 0;
				e.Handled = true;
				break;

			case Key.End:
				// On an empty list End yields -1, which clears the selection; Home yields 0, which
				// the count check below skips.
				selIndex = this.GetItemCount() - 1;
				e.Handled = true;
				break;

			case Key.Space:
				e.Handled = true;
				break;

			case Key.Left:
			case Key.Right:
				break;

			case Key.A:
				if (isCtrlPressed)
				{
					this.SelectAll();
					e.Handled = true;
					// Returns before the base handler, unlike the other keys.
					return;
				}

				break;
		}

		// Only handled keys apply a selection, and the count check drops targets past the last
		// row.
		if (e.Handled && selIndex < this.GetItemCount())
		{
			this.SetListSelectionState(selIndex, null, e.Key == Key.Space);
		}

		base.OnKeyDown(e);
	}

	/// <summary>
	/// Any button focuses the grid, but only the left button is processed here. A single click on a
	/// row selects on mouse-up, not here.
	/// </summary>
	protected override void OnMouseDown(MouseButtonEventArgs e)
	{
		this.Focus();

		if (e.ChangedButton != MouseButton.Left)
		{
			return;
		}

		var point = e.GetPosition(this);
		var columnIndexOfScrollbarPointer = this.GetListColumnIndexOfScrollbarPointer(point);
		this.isMouseDownOnCell = false;

		if (e.ClickCount == 2)
		{
			// A double-click on a header grip fits that column to its content; the flag stops the
			// following mouse-up from sorting.
			if (columnIndexOfScrollbarPointer > -1)
			{
				this.ResizeColumnToFitContent(columnIndexOfScrollbarPointer);
				this.wasDoubleClickOnColWidthSep = true;
			}

			// Because the grip lies in the header, a grip double-click also returns here.
			if (this.IsPointingToListColumnHeader(point))
			{
				return;
			}

			// Selection fails above the header line or when the selection filter rejects the row;
			// no double-click callback is raised then.
			if (!this.MakeBinaryStateItemSelection(point, this.GetIsExtendingSelection()))
			{
				return;
			}

			if (this.GetSelectedRow() > -1)
			{
				this.GetRowDoubleClicked()?.Invoke(this.GetSelectedRow());
				this.isMouseDownOnCell = true;
			}
		}
		else if (this.GetAllowColumnResize() && columnIndexOfScrollbarPointer > -1)
		{
			// Starts a resize and captures the mouse so moves outside the grid keep resizing until
			// mouse-up.
			this.currentlyResizedColumn = columnIndexOfScrollbarPointer;
			this.columnResizeInitialX = point.X;
			this.columnResizeInitialWidth = this.columns[this.currentlyResizedColumn].Width;
			this.CaptureMouse();
		}
		else
		{
			this.dragStartPoint = point;
		}

		base.OnMouseDown(e);
	}

	/// <summary>
	/// Without a resize in progress: sets the cursor, then hover-selects, drags or marks the
	/// hovered row, and updates the tooltip. During a resize: sets the column width from the
	/// pointer's travel.
	/// </summary>
	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		var point = e.GetPosition(this);

		if (this.currentlyResizedColumn == -1)
		{
			this.Cursor = this.GetAllowColumnResize() && this.GetListColumnIndexOfScrollbarPointer(point) > -1 ? Cursors.SizeWE : Cursors.Arrow;

			if (this.GetInteraction() == ListSelectionMode.HoverSelect)
			{
				this.MakeBinaryStateItemSelection(point, this.GetIsExtendingSelection());
			}
			else if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (this.GetAllowDrag())
				{
					if (this.dragStartPoint.HasValue && WpfHelpers.IsDragBeyondThreshold(e.GetPosition(this), this.dragStartPoint.Value, MousePositionBuffer, MousePositionBuffer))
					{
						var hoverIndex = this.GetListIndexOfMousePointer(point, this.GetIsExtendingSelection(), false);
						// A drag that begins on an unselected row selects it first, so the dragged
						// data includes it.
						if (this.GetItemCount() > 0 && NumberUtil.IsBetween(hoverIndex, 0, this.GetItemCount() - 1, true, true) && !this.GetSelectedItems().Contains(this.GetItems()[hoverIndex]))
						{
							this.MakeBinaryStateItemSelection(point, this.GetIsExtendingSelection());
						}

						if (this.GetSelectedItems().Any())
						{
							// The data carries an ArrayList of the selected items in set order;
							// the populator can add more formats. DoDragDrop blocks until the drop
							// ends, and the completion callback runs after it.
							var dataObj = new DataObject();
							var list = new ArrayList();
							foreach (var item in this.GetSelectedItems())
							{
								list.Add(item);
							}

							var arrayList = list;
							dataObj.SetData(arrayList);
							this.GetDragDataPopulator()?.Invoke(dataObj);
							DragDrop.DoDragDrop(this, dataObj, DragDropEffects.Move);
							this.GetDragCompleted()?.Invoke();
						}
					}
				}
			}
			else
			{
				this.IndicateMouseOverListItem(point);
			}

			this.UpdateToolTip(point);
			return;
		}

		var xDiff = point.X - this.columnResizeInitialX;
		var newWidth = this.columnResizeInitialWidth + xDiff;
		// Example: start width 120 and a travel of -150 gives -30, clamped to 25; the width is
		// stored truncated to an int.
		NumberUtil.MakeBetween(ref newWidth, MinColumnWidth, MaxColumnWidth);

		if (this.columns[this.currentlyResizedColumn].Width != newWidth)
		{
			this.columns[this.currentlyResizedColumn].Width = (int)newWidth;
		}

		// The width change alters the extent, so scroll info and layout are refreshed; the repaint
		// comes from the layout pass.
		this.UpdateScrollInfo();
		this.ScrollOwner.InvalidateScrollInfo();
		this.InvalidateMeasure();
		this.InvalidateArrange();
	}

	/// <summary>
	/// Releases capture for any button. A left mouse-up ends a resize, sorts on a header click, or
	/// selects and raises the cell or row click. A right mouse-up selects, raises the row click and
	/// may open a context menu.
	/// </summary>
	protected override void OnMouseUp(MouseButtonEventArgs e)
	{
		this.ReleaseMouseCapture();

		var point = e.GetPosition(this);
		var resizeColumnIndex = this.GetListColumnIndexOfScrollbarPointer(point);
		var listColIndex = this.GetListColumnIndexOfMousePointer(point);

		if (e.ChangedButton == MouseButton.Left)
		{
			if (this.currentlyResizedColumn > -1)
			{
				this.currentlyResizedColumn = -1;
				this.columnResizeInitialX = 0;
				this.columnResizeInitialWidth = 0;
			}
			else if (this.GetSortOnHeaderClick() && !this.wasDoubleClickOnColWidthSep && listColIndex > -1 && resizeColumnIndex == -1)
			{
				var col = this.Columns[listColIndex];
				var dg = this.GetSortedColumn();
				// Clearing the previous column keeps at most one sorted column, which
				// GetSortedColumn relies on, since SingleOrDefault throws when several match.
				if (dg != null && dg != col)
				{
					dg.SetSortDirection(null);
				}

				// Cycle: unsorted becomes ascending, then descending and ascending alternate.
				var tupDir = col.GetSortDirection();
				if (tupDir is null)
				{
					col.SetSortDirection(ListSortDirection.Ascending);
				}
				else
				{
					col.SetSortDirection(col.GetSortDirection() == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
				}

				this.ApplySort(col);
			}
			else if (!this.isMouseDownOnCell)
			{
				this.MakeBinaryStateItemSelection(point, this.GetIsExtendingSelection());

				// The icon slot depends only on x; when it lands in a slot and a cell callback
				// exists, that callback gets the current row and the slot instead of the row
				// click.
				var iconIndex = this.GetXListIndexOfMousePointer(point.X);
				if (iconIndex > -1 && this.GetCellClicked() != null)
				{
					this.GetCellClicked()(this.GetSelectedRow(), iconIndex);
				}
				else
				{
					this.GetRowClicked()?.Invoke(this.GetSelectedRow());
				}
			}

			this.wasDoubleClickOnColWidthSep = false;
		}
		else if (e.ChangedButton == MouseButton.Right)
		{
			this.MakeBinaryStateItemSelection(point, this.GetIsExtendingSelection());
			this.GetRowClicked()?.Invoke(this.GetSelectedRow());

			// The menu opens only when the current row is also in the selected set; the override
			// is tried before the provider.
			if (this.GetSelectedRow() > -1 && this.GetSelectedItems().Contains(this.GetSelectedItem()))
			{
				var contextMenu = this.GetContextMenuOverride();
				contextMenu ??= this.GetContextMenuProvider()?.Invoke(this.GetSelectedRow());

				if (contextMenu != null)
				{
					contextMenu.IsOpen = true;
				}
			}
		}

		this.dragStartPoint = null;
		base.OnMouseUp(e);
	}

	/// <summary>
	/// Closes the tooltip and clears the hover mark, repainting only when a row was marked.
	/// </summary>
	protected override void OnMouseLeave(MouseEventArgs e)
	{
		this.HideToolTip();
		if (this.hoveredRow > -1)
		{
			this.hoveredRow = -1;
			this.InvalidateVisual();
		}
		base.OnMouseLeave(e);
	}

	/// <summary>
	/// Scrolls only when the row lies outside the rendered range, which includes a part-visible
	/// last row. Returns true when it scrolled, and callers redraw themselves when it returns
	/// false, since scrolling already repaints.
	/// </summary>
	public bool EnsureRowVisible(int index, bool centerItem)
	{
		var indexHasChanged = false;

		if (this.ViewportHeight > 0 && index != -1)
		{
			if (index < this.firstRenderedRow)
			{
				var centerOffset = 0;
				if (centerItem)
				{
					centerOffset = this.visibleRowCountFull / 2;

					// Near the top the centring is cut to the index. Example: index 3 with 10 full
					// rows wants 5 rows above, but only 3 exist, so the offset becomes 0.
					if (index - centerOffset < 0)
					{
						centerOffset = index;
					}
				}

				var verticalOffset = ((index - centerOffset) * this.GetRowHeight()) + this.GetEffectiveHeaderHeight();
				this.SetVerticalOffset(verticalOffset - this.GetEffectiveHeaderHeight());
				indexHasChanged = true;
			}
			else if (index > this.lastRenderedRow)
			{
				var centerOffset = 1;
				if (centerItem)
				{
					centerOffset = this.visibleRowCountFull / 2;

					if (index + centerOffset > this.GetItemCount() - 1)
					{
						centerOffset = this.GetItemCount() - index - 1;
					}
				}

				// Places the row's bottom at the viewport bottom. Example: row 20, header 20,
				// viewport 220, index 20 gives 21 * 20 + 20 - 220 + 1 = 221; row 20 then spans y
				// 199 to 219.
				var verticalOffset = ((index + centerOffset) * this.GetRowHeight()) + this.GetEffectiveHeaderHeight();
				this.SetVerticalOffset(verticalOffset - this.ViewportHeight + 1);
				indexHasChanged = true;
			}
		}

		return indexHasChanged;
	}

	public double GetHeaderHeight()
	{
		if (!this.showColumnHeader)
		{
			return 0;
		}
		return this.columnHeaderHeight;
	}

	public void SetHeaderHeight(double value)
	{
		this.columnHeaderHeight = value;
		this.UpdateScrollInfo();
	}

	/// <summary>
	/// Same value as GetHeaderHeight; used for all layout and hit testing inside the class.
	/// </summary>
	private double GetEffectiveHeaderHeight()
	{
		if (!this.showColumnHeader)
		{
			return 0;
		}
		return this.columnHeaderHeight;
	}

	public bool GetHeaderVisible()
	{
		return this.showColumnHeader;
	}

	public void SetHeaderVisible(bool value)
	{
		this.showColumnHeader = value;
		this.UpdateScrollInfo();
	}

	public int GetSelectedRow()
	{
		return this.selectedIndex;
	}

	/// <summary>
	/// Stores the index only: no filter, redraw or event. TrySelectRow applies the filter.
	/// </summary>
	public void SetSelectedRow(int value)
	{
		this.selectedIndex = value;
	}

	public HashSet<object> GetSelectedItems()
	{
		return this.selectedValues;
	}

	/// <summary>
	/// Replaces the set instance that drawing, hit testing and callers share.
	/// </summary>
	public void SetSelectedItems(HashSet<object> value)
	{
		this.selectedValues = value;
	}

	public bool GetAllowMultiSelect()
	{
		return this.allowMultiSelect;
	}

	public void SetAllowMultiSelect(bool value)
	{
		this.allowMultiSelect = value;
	}

	public ListSelectionMode GetInteraction()
	{
		return this.interaction;
	}

	public void SetInteraction(ListSelectionMode value)
	{
		this.interaction = value;
	}

	public bool GetIsExtendingSelection()
	{
		return this.isExtendingSelection;
	}

	public void SetIsExtendingSelection(bool value)
	{
		this.isExtendingSelection = value;
	}

	public bool GetFocusRectangleEnabled()
	{
		return this.focusRectangleEnabled;
	}

	public void SetFocusRectangleEnabled(bool value)
	{
		this.focusRectangleEnabled = value;
	}

	/// <summary>
	/// Returns false when the row is already current or the filter rejects it; the filter can
	/// receive -1 when the selection is being cleared.
	/// </summary>
	public bool TrySelectRow(int index)
	{
		if (this.GetSelectedRow() == index)
		{
			return false;
		}

		if (this.GetSelectionFilter() != null && !this.GetSelectionFilter()(index))
		{
			return false;
		}
		this.SetSelectedRow(index);
		return true;
	}

	public object GetSelectedItem()
	{
		return this.GetSelectedRow() == -1 ? null : this.GetItems()[this.GetSelectedRow()];
	}

	/// <summary>
	/// A non-null item becomes current at its list index, -1 if absent, and joins the set without
	/// removing others. Null clears both. The change event is raised in both cases, with no
	/// repaint.
	/// </summary>
	public void SetSelectedItem(object item)
	{
		if (item != null)
		{
			this.SetSelectedRow(this.GetItems().IndexOf(item));
			if (!this.GetSelectedItems().Contains(item))
			{
				this.GetSelectedItems().Add(item);
			}
		}
		else
		{
			this.GetSelectedItems().Clear();
			this.SetSelectedRow(-1);
		}
		this.GetSelectionChanged()?.Invoke();
	}

	/// <summary>
	/// Hover counts only while the grid has keyboard focus and the index is a valid row.
	/// </summary>
	private bool IsRowHovered(int index)
	{
		return this.IsKeyboardFocusWithin && NumberUtil.IsBetween(index, 0, this.GetItemCount() - 1, true, true) && index == this.hoveredRow;
	}

	public bool IsSelectedRowHovered()
	{
		if (this.GetSelectedRow() == -1)
		{
			return false;
		}
		return this.IsRowHovered(this.GetSelectedRow());
	}

	/// <summary>
	/// Right of the last column counts as no row here; a repaint happens only when the hovered row
	/// changes.
	/// </summary>
	private void IndicateMouseOverListItem(Point point)
	{
		var index = this.GetListIndexOfMousePointer(point, false, false);
		if (index != this.hoveredRow)
		{
			this.hoveredRow = index;
			this.Redraw();
		}
	}

	/// <summary>
	/// Selects the row under the current mouse position through the normal selection path, without
	/// clamping.
	/// </summary>
	public void UpdateHoverFromMouse()
	{
		var point = Mouse.GetPosition(this);
		this.MakeBinaryStateItemSelection(point, false);
	}

	/// <summary>
	/// Points above the header's lower edge select nothing and return false.
	/// </summary>
	private bool MakeBinaryStateItemSelection(Point point, bool clampToRenderedRows)
	{
		if (point.Y < this.GetEffectiveHeaderHeight())
		{
			return false;
		}

		var index = this.GetListIndexOfMousePointer(point, clampToRenderedRows, true);
		return this.SetListSelectionState(index, point, false);
	}

	/// <summary>
	/// Central selection logic; modifiers must match exactly, so Ctrl+Shift counts as neither.
	/// Returns false only when a Ctrl or Shift click hits no row or the filter rejects the change;
	/// otherwise it makes the row visible or redraws, raises the change event and returns true.
	/// </summary>
	private bool SetListSelectionState(int index, Point? point, bool toggle)
	{
		var selectionChanged = false;
		var isCtrlPressed = Keyboard.Modifiers == ModifierKeys.Control;
		var isShiftPressed = Keyboard.Modifiers == ModifierKeys.Shift;

		if (index == -1)
		{
			// Clicking empty space with Ctrl or Shift keeps the selection; a plain click there
			// clears the current row, the set and the anchor.
			if (isCtrlPressed || isShiftPressed)
			{
				return false;
			}

			if (this.GetSelectedRow() != index && !this.TrySelectRow(index))
			{
				return false;
			}

			this.GetSelectedItems().Clear();
			selectionChanged = true;
			this.clickedIndex = -1;
		}
		else
		{
			if (this.GetSelectedRow() != index && !this.TrySelectRow(index))
			{
				return false;
			}

			var item = this.itemsSource[index];
			var isCheckable = this.IsCheckboxColumnVisible(index);

			// Shift rebuilds the set from the anchor to the clicked row, leaving the anchor in
			// place. Example: anchor 3, click 7 selects rows 3 to 7; a further Shift-click on 1
			// selects rows 1 to 3.
			if (isShiftPressed && (this.GetShowCheckBoxes() || this.GetAllowMultiSelect()))
			{
				this.GetSelectedItems().Clear();
				// With checkboxes shown, a range needs a checkable clicked row; otherwise only
				// that item is selected.
				if (this.clickedIndex > -1 && (isCheckable || !this.GetShowCheckBoxes()))
				{
					var from = this.clickedIndex;
					var to = index;
					if (from > to)
					{
						HelperUtil.Swap(ref from, ref to);
					}

					for (var i = from; i <= to; i++)
					{
						this.GetSelectedItems().Add(this.GetItems()[i]);
					}
				}
				else
				{
					this.GetSelectedItems().Add(this.GetItems()[index]);
				}

				selectionChanged = true;
			}
			else if (isCtrlPressed && this.GetAllowMultiSelect())
			{
				if (this.GetSelectedItems().Contains(item))
				{
					this.GetSelectedItems().Remove(item);
				}
				else
				{
					this.GetSelectedItems().Add(item);
				}

				selectionChanged = true;
			}
			else
			{
				// A plain click replaces the set with this item, while a click on the row's
				// checkbox or a Space press toggles membership; either way the row becomes the
				// anchor.
				if (!(isCheckable && point.HasValue && this.IsPointOnCheckBox(point.Value.X, point.Value.Y, index)) && !toggle)
				{
					this.GetSelectedItems().Clear();
					this.GetSelectedItems().Add(item);
				}
				else if (this.GetSelectedItems().Contains(item))
				{
					this.GetSelectedItems().Remove(item);
				}
				else
				{
					this.GetSelectedItems().Add(item);
				}

				this.clickedIndex = index;
				selectionChanged = true;
			}
		}

		if (selectionChanged)
		{
			if (!this.EnsureRowVisible(this.GetSelectedRow(), false))
			{
				this.Redraw();
			}

			this.GetSelectionChanged()?.Invoke();
		}

		return true;
	}

	/// <summary>
	/// Puts every item in the set, bypassing the selection filter, and makes row 0 current when no
	/// row was.
	/// </summary>
	public void SelectAll()
	{
		this.GetSelectedItems().Clear();
		if (this.GetItems() != null)
		{
			foreach (var item in this.GetItems())
			{
				this.GetSelectedItems().Add(item);
			}
		}

		if (this.GetSelectedRow() == -1 && this.GetSelectedItems().Any())
		{
			this.SetSelectedRow(0);
		}

		this.Redraw();
		this.GetSelectionChanged()?.Invoke();
	}

	public void ClearSelection(bool invalidate)
	{
		this.GetSelectedItems().Clear();
		this.SetSelectedRow(-1);
		if (invalidate)
		{
			this.Redraw();
		}
		this.GetSelectionChanged()?.Invoke();
	}

	#region Item changes

	/// <summary>
	/// Appends the item and re-sorts by the current sort column, so the item can land anywhere; its
	/// index is looked up after sorting. The change event fires only when the item was added to the
	/// set, and the anchor is reset to 0.
	/// </summary>
	public void AddItem(object itemToAdd, bool isSelected, bool unselectOthers, bool makeCurrent, bool refreshLayout)
	{
		if (this.GetItems() == null || itemToAdd == null)
		{
			return;
		}

		this.GetItems().Add(itemToAdd);
		this.ApplySort();

		if (unselectOthers)
		{
			this.GetSelectedItems().Clear();
		}

		var selectionChanged = false;

		if (isSelected && !this.GetSelectedItems().Contains(itemToAdd))
		{
			this.GetSelectedItems().Add(itemToAdd);
			selectionChanged = true;
		}

		if (makeCurrent)
		{
			this.SetSelectedRow(this.GetItems().IndexOf(itemToAdd));
		}

		if (refreshLayout)
		{
			this.RefreshLayout(false);
			if (!this.EnsureRowVisible(this.GetSelectedRow(), false))
			{
				this.Redraw();
			}
		}

		this.clickedIndex = 0;

		if (selectionChanged)
		{
			this.GetSelectionChanged()?.Invoke();
		}
	}

	/// <summary>
	/// Removes the item and keeps the current row on the same item at its new index.
	/// SetSelectedItem does this, also adding that item to the set and raising its own change
	/// event; removing the current item leaves no current row.
	/// </summary>
	public void RemoveItem(object itemToDelete, bool refreshLayout)
	{
		if (this.GetItems() == null || itemToDelete == null || this.GetItems().IndexOf(itemToDelete) <= -1)
		{
			return;
		}

		var selectedItem = this.GetSelectedItem();
		this.GetItems().Remove(itemToDelete);

		var selectionChanged = false;
		if (this.GetSelectedItems().Contains(itemToDelete))
		{
			this.GetSelectedItems().Remove(itemToDelete);
			selectionChanged = true;
		}

		if (selectedItem == itemToDelete || selectedItem == null)
		{
			this.SetSelectedRow(-1);
		}
		else
		{
			this.SetSelectedItem(selectedItem);
		}

		if (refreshLayout)
		{
			this.RefreshLayout(true);
		}

		this.clickedIndex = 0;

		if (selectionChanged)
		{
			this.GetSelectionChanged()?.Invoke();
		}
	}

	/// <summary>
	/// The new item takes the old one's index and set membership; the current row index is kept, so
	/// it now points to the new item.
	/// </summary>
	public void ReplaceItem(object oldItem, object newItem, bool invalidateDrawing)
	{
		if (this.GetItems() != null && oldItem != null && newItem != null)
		{
			var index = this.GetItems().IndexOf(oldItem);
			if (index > -1)
			{
				this.GetItems().Remove(oldItem);
				this.GetItems().Insert(index, newItem);

				if (this.GetSelectedItems().Contains(oldItem))
				{
					this.GetSelectedItems().Remove(oldItem);
					this.GetSelectedItems().Add(newItem);
				}

				if (invalidateDrawing)
				{
					this.Redraw();
				}
			}
		}
	}

	#endregion

	/// <summary>
	/// Sets the width and repaints without updating extent or scroll info.
	/// </summary>
	private void ResizeColumnToFitContent(int index)
	{
		this.columns[index].Width = this.MeasureColumnWidth(index, 0);
		this.Redraw();
	}

	/// <summary>
	/// Measures the bold header text and every row's text, not only rendered rows, each plus twice
	/// the text padding. Column 0 adds the icon area but not checkbox space. Example: a widest cell
	/// of 1200 is clamped to 1000, and a hard maximum of 300 then lowers it to 300; a null list
	/// gives 0.
	/// </summary>
	public double MeasureColumnWidth(int index, double hardMaxColumnWidth)
	{
		var padding = this.GetTextLeftPadding() * 2;

		if (this.itemsSource == null)
		{
			return 0;
		}

		double maxWidth = 0;
		if (this.GetHeaderVisible())
		{
			maxWidth = WpfUtil.FormatText(this.columns[index].Name, this.GetFontFamilyName(), this.GetFontSize(), true, this.textBrush).Width + padding;
		}

		var iconAreaWidth = index == 0 ? (this.GetIconCount() * this.GetIconSize()) + this.GetIconLeftPadding() + this.GetIconRightPadding() : 0;

		for (var row = 0; row < this.itemsSource.Count; row++)
		{
			var cellWidth = WpfUtil.FormatText(this.GetDataValue(row, index), this.GetFontFamilyName(), this.GetFontSize(), false, this.textBrush).Width + padding + iconAreaWidth;
			if (cellWidth > maxWidth)
			{
				maxWidth = cellWidth;
			}
		}

		var width = maxWidth;

		NumberUtil.MakeBetween(ref width, MinColumnWidth, MaxColumnWidth);

		if (hardMaxColumnWidth > 0 && width > hardMaxColumnWidth)
		{
			width = hardMaxColumnWidth;
		}

		return width;
	}

	public bool GetSortOnHeaderClick()
	{
		return this.sortOnHeaderClick;
	}

	public void SetSortOnHeaderClick(bool value)
	{
		this.sortOnHeaderClick = value;
	}

	public string GetCollationName()
	{
		return this.collationName;
	}

	public void SetCollationName(string value)
	{
		this.collationName = value;
	}

	/// <summary>
	/// Re-sorts by the column that currently holds a direction; with none, nothing happens.
	/// </summary>
	public void ApplySort()
	{
		this.ApplySort(this.GetSortedColumn());
	}

	/// <summary>
	/// Sorts the list in place through ArrayList.Adapter, which lets ArrayList.Sort work on any
	/// IList. Before and after hooks run only when a sort happens, and the current item is looked
	/// up again afterwards.
	/// </summary>
	private void ApplySort(ColumnSpec column)
	{
		if (this.GetItems() == null)
		{
			return;
		}

		if (column != null && column.GetSortDirection().HasValue)
		{
			this.GetBeforeSort()?.Invoke();
			var selectedItem = this.GetSelectedItem();
			var comparer = new FastObjectComparer(column.GetValueField(), this.fastPropertyGetter, column.GetSortDirection() == ListSortDirection.Descending, this.GetCollationName());
			ArrayList.Adapter(this.GetItems()).Sort(comparer);

			if (selectedItem != null)
			{
				this.SetSelectedRow(this.GetItems().IndexOf(selectedItem));
				if (!this.EnsureRowVisible(this.GetSelectedRow(), false))
				{
					this.Redraw();
				}
			}
			else
			{
				this.Redraw();
			}

			this.GetAfterSort()?.Invoke();
		}
	}

	/// <summary>
	/// SingleOrDefault throws when more than one column has a direction, so callers must keep at
	/// most one.
	/// </summary>
	public ColumnSpec GetSortedColumn()
	{
		return this.columns.SingleOrDefault(column => column.GetSortDirection().HasValue);
	}

	/// <summary>
	/// Moving needs exactly one selected item; the checks use the current row.
	/// </summary>
	public bool CanMoveSelectionUp()
	{
		return this.GetSelectedItems().Count == 1 && this.GetSelectedRow() > 0;
	}

	public bool CanMoveSelectionDown()
	{
		return this.GetSelectedItems().Count == 1 && this.GetSelectedRow() < this.GetItems().Count - 1;
	}

	/// <summary>
	/// Swaps the current item with its upper neighbour and clears sort markers, since the list
	/// order no longer matches any sort. SetSelectedItem raises the change event.
	/// </summary>
	public void MoveSelectionUp()
	{
		if (!this.CanMoveSelectionUp())
		{
			return;
		}

		var item = this.GetSelectedItem();
		var index = this.GetItems().IndexOf(item);
		this.GetItems().Remove(item);
		this.GetItems().Insert(index - 1, item);
		this.SetSelectedItem(item);
		this.ClearSortDirections();
		this.Redraw();
	}

	public void MoveSelectionDown()
	{
		if (!this.CanMoveSelectionDown())
		{
			return;
		}

		var item = this.GetSelectedItem();
		var index = this.GetItems().IndexOf(item);
		this.GetItems().Remove(item);
		this.GetItems().Insert(index + 1, item);
		this.SetSelectedItem(item);
		this.ClearSortDirections();
		this.Redraw();
	}

	public string GetTypeAheadPath()
	{
		return this.typeAheadPath;
	}

	public void SetTypeAheadPath(string value)
	{
		this.typeAheadPath = value;
	}

	/// <summary>
	/// Marks the input handled so it does not reach other handlers.
	/// </summary>
	private void OnTextCompositionEntry(
		object sender,
		TextCompositionEventArgs e)
	{
		this.OnTextInput(e.Text);
		e.Handled = true;
	}

	/// <summary>
	/// Each input is matched on its own, without joining earlier keystrokes. The search starts
	/// after the current row and wraps: with 10 rows and row 6 current, rows 7 to 9 are tried, then
	/// 0 to 5, and the current row is never tested.
	/// </summary>
	private void OnTextInput(string text)
	{
		if (string.IsNullOrEmpty(this.GetTypeAheadPath()))
		{
			return;
		}

		var startIndex = this.GetSelectedRow() == -1 ? 0 : this.GetSelectedRow() + 1;
		if (!this.FindTypeAheadMatch(text, startIndex, this.GetItemCount() - 1) && this.GetSelectedRow() > -1)
		{
			this.FindTypeAheadMatch(text, 0, this.GetSelectedRow() - 1);
		}
	}

	/// <summary>
	/// Case-insensitive prefix match on the type-ahead path value. Rows the filter rejects are
	/// skipped; a match becomes the only selected item and the anchor.
	/// </summary>
	private bool FindTypeAheadMatch(string text, int startIndex, int endIndex)
	{
		for (var i = startIndex; i <= endIndex; i++)
		{
			var objValue = this.GetValue(i, this.GetTypeAheadPath());

			if (objValue != null && StringUtil.StringStartsWithCaseInsensitive(objValue.ToString(), text))
			{
				if (!this.TrySelectRow(i))
				{
					continue;
				}

				this.GetSelectedItems().Clear();
				this.GetSelectedItems().Add(this.GetItems()[i]);
				this.clickedIndex = i;
				if (!this.EnsureRowVisible(this.GetSelectedRow(), false))
				{
					this.Redraw();
				}

				this.GetSelectionChanged()?.Invoke();
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// These report the range from the last UpdateRenderedRange call.
	/// </summary>
	public int GetVisibleRowCount()
	{
		return this.visibleRowCountFull;
	}

	public int GetVisibleColumnCount()
	{
		return this.renderedColumnCount;
	}

	public int GetFirstVisibleRow()
	{
		return this.firstRenderedRow;
	}

	public int GetLastVisibleRow()
	{
		return this.lastRenderedRow;
	}

	public int GetFirstVisibleColumn()
	{
		return this.firstRenderedColumn;
	}

	public int GetLastVisibleColumn()
	{
		return this.lastRenderedColumn;
	}

	#region IScrollInfo

	/// <summary>
	/// Records the offered size as the viewport, then pulls offsets back when the viewport has
	/// grown past the content end. Example: extent height 2020, viewport 500, offset 1800 becomes
	/// 1520.
	/// </summary>
	protected override Size MeasureOverride(Size constraint)
	{
		this.viewport = constraint;
		this.UpdateExtent();

		var viewportWidth = this.ViewportWidth;
		if (viewportWidth >= this.extent.Width)
		{
			this.SetHorizontalOffset(0);
		}
		else if (this.offset.X + viewportWidth >= this.extent.Width)
		{
			this.SetHorizontalOffset(this.extent.Width - viewportWidth);
		}

		var viewportHeight = this.ViewportHeight;
		if (viewportHeight >= this.extent.Height)
		{
			this.SetVerticalOffset(0);
		}
		else if (this.offset.Y + viewportHeight >= this.extent.Height)
		{
			this.SetVerticalOffset(this.extent.Height - viewportHeight);
		}

		this.UpdateRenderedRange();
		return base.MeasureOverride(constraint);
	}

	/// <summary>
	/// Recomputes scroll info on each arrange and tells the owner, so its scrollbars follow column
	/// and row changes.
	/// </summary>
	protected override Size ArrangeOverride(Size arrangeSize)
	{
		this.UpdateScrollInfo();
		this.ScrollOwner.InvalidateScrollInfo();
		return base.ArrangeOverride(arrangeSize);
	}

	public void SetHorizontalOffset(double offset)
	{
		this.SetScrollPosition(offset, this.offset.Y);
	}

	public void SetVerticalOffset(double offset)
	{
		this.SetScrollPosition(this.offset.X, offset);
	}

	/// <summary>
	/// Returns the rectangle unchanged without scrolling; row visibility is handled by
	/// EnsureRowVisible.
	/// </summary>
	public Rect MakeVisible(Visual visual, Rect rectangle)
	{
		return rectangle;
	}

	public bool CanVerticallyScroll
	{
		get
		{
			return this.canVerticallyScroll;
		}

		set
		{
			this.canVerticallyScroll = value;
		}
	}

	public bool CanHorizontallyScroll
	{
		get
		{
			return this.canHorizontallyScroll;
		}

		set
		{
			this.canHorizontallyScroll = value;
		}
	}

	public double ExtentWidth
	{
		get
		{
			return this.extent.Width;
		}
	}

	public double ExtentHeight
	{
		get
		{
			return this.extent.Height;
		}
	}

	public double ViewportWidth
	{
		get
		{
			return this.viewport.Width;
		}
	}

	public double ViewportHeight
	{
		get
		{
			return this.viewport.Height;
		}
	}

	public double HorizontalOffset
	{
		get
		{
			return this.offset.X;
		}
	}

	public double VerticalOffset
	{
		get
		{
			return this.offset.Y;
		}
	}

	public ScrollViewer ScrollOwner
	{
		get
		{
			return this.scrollOwner;
		}

		set
		{
			this.scrollOwner = value;
		}
	}

	/// <summary>
	/// Line steps move one row vertically and 10 pixels horizontally; SetScrollPosition clamps the
	/// result.
	/// </summary>
	public void LineDown()
	{
		this.SetVerticalOffset(this.VerticalOffset + this.GetRowHeight());
	}

	public void LineLeft()
	{
		this.SetHorizontalOffset(this.HorizontalOffset - 10);
	}

	public void LineRight()
	{
		this.SetHorizontalOffset(this.HorizontalOffset + 10);
	}

	public void LineUp()
	{
		this.SetVerticalOffset(this.VerticalOffset - this.GetRowHeight());
	}

	/// <summary>
	/// A wheel notch moves six rows, 120 pixels at row height 20. Hover-select is rerun afterwards
	/// because other rows now lie under the pointer.
	/// </summary>
	public void MouseWheelDown()
	{
		this.SetVerticalOffset(this.VerticalOffset + (this.GetRowHeight() * 6));
		var point = Mouse.GetPosition(this);
		if (this.GetInteraction() == ListSelectionMode.HoverSelect)
		{
			this.MakeBinaryStateItemSelection(point, this.GetIsExtendingSelection());
		}
	}

	public void MouseWheelLeft()
	{
		this.SetHorizontalOffset(this.HorizontalOffset - 30);
	}

	public void MouseWheelRight()
	{
		this.SetHorizontalOffset(this.HorizontalOffset + 30);
	}

	public void MouseWheelUp()
	{
		this.SetVerticalOffset(this.VerticalOffset - (this.GetRowHeight() * 6));
		var point = Mouse.GetPosition(this);
		if (this.GetInteraction() == ListSelectionMode.HoverSelect)
		{
			this.MakeBinaryStateItemSelection(point, this.GetIsExtendingSelection());
		}
	}

	/// <summary>
	/// Page steps move by the full viewport height, header included.
	/// </summary>
	public void PageDown()
	{
		this.SetVerticalOffset(this.VerticalOffset + this.ViewportHeight);
	}

	public void PageLeft()
	{
		this.SetHorizontalOffset(this.HorizontalOffset - this.ViewportWidth);
	}

	public void PageRight()
	{
		this.SetHorizontalOffset(this.HorizontalOffset + this.ViewportWidth);
	}

	public void PageUp()
	{
		this.SetVerticalOffset(this.VerticalOffset - this.ViewportHeight);
	}

	#endregion

	public double GetTotalColumnWidth()
	{
		double width = 0;
		for (var j = 0; j < this.columns.Count; j++)
		{
			width += this.columns[j].Width;
		}
		return width;
	}

	/// <summary>
	/// Sums the widths before the index; widths 100, 150, 80 give 250 for index 2, and a negative
	/// index gives 0.
	/// </summary>
	public double GetColumnOffset(int columnIndex)
	{
		double iPosition = 0;

		for (var j = 0; j <= columnIndex; j++)
		{
			if (j == columnIndex)
			{
				return iPosition;
			}

			iPosition += this.columns[j].Width;
		}

		return iPosition;
	}

	/// <summary>
	/// Boundaries are inclusive, so a shared edge belongs to the left column. Example: widths 100
	/// and 150 map x 100 to column 0, x 101 to column 1, and x 300 to -1, or to column 1 with total
	/// search. Negative x gives -1, or 0 with total search.
	/// </summary>
	public int GetColumnAt(double posX, bool totalSearch)
	{
		var columnIndexFromX = -1;
		if (posX < 0)
		{
			if (totalSearch)
			{
				columnIndexFromX = 0;
			}

			return columnIndexFromX;
		}

		double iPosition = 0;
		for (var j = 0; j <= this.columns.Count - 1; j++)
		{
			var num = iPosition + this.columns[j].Width;
			if (NumberUtil.IsBetween(posX, iPosition, num, true, true))
			{
				columnIndexFromX = j;
				break;
			}

			iPosition = num;
		}

		if (columnIndexFromX == -1 & totalSearch)
		{
			columnIndexFromX = this.columns.Count - 1;
		}

		return columnIndexFromX;
	}

	/// <summary>
	/// Matches the first column whose right edge is within the offset. Example: widths 100 and 150
	/// with offset 3 map x 97 to 103 to column 0 and 247 to 253 to column 1.
	/// </summary>
	public int GetColumnNear(double posX, int offset)
	{
		var columnIndexFromX = -1;

		if (posX >= 0)
		{
			double iPosition = 0;
			for (var j = 0; j <= this.columns.Count - 1; j++)
			{
				iPosition += this.columns[j].Width;

				if (NumberUtil.IsBetween(posX, iPosition - offset, iPosition + offset, true, true))
				{
					columnIndexFromX = j;
					break;
				}
			}
		}

		return columnIndexFromX;
	}

	/// <summary>
	/// Grip lookup only in the header, with x shifted into content coordinates.
	/// </summary>
	private int GetListColumnIndexOfScrollbarPointer(Point point)
	{
		if (!this.IsPointingToListColumnHeader(point))
		{
			return -1;
		}

		return this.GetColumnNear(point.X + this.HorizontalOffset, ColumnResizingPixThreshold);
	}

	private int GetListColumnIndexOfMousePointer(Point point)
	{
		if (!this.IsPointingToListColumnHeader(point))
		{
			return -1;
		}

		return this.GetColumnAt(point.X + this.HorizontalOffset, false);
	}

	/// <summary>
	/// Inclusive range; with the header hidden its height is 0, so only y = 0 counts as the header.
	/// </summary>
	private bool IsPointingToListColumnHeader(Point rawPoint)
	{
		return NumberUtil.IsBetween(rawPoint.Y, 0d, this.GetEffectiveHeaderHeight(), true, true);
	}

	/// <summary>
	/// Example: header 20, row 20, no offset: y 45 gives ceil(1.25) - 1 = 1, and y 40 gives 0, so a
	/// boundary pixel belongs to the upper row. Rows outside the rendered range become -1 or are
	/// clamped, and x past the last column gives -1 unless allowed.
	/// </summary>
	private int GetListIndexOfMousePointer(Point point, bool clampToRenderedRows, bool allowBeyondColumns)
	{
		var index = (int)Math.Ceiling((point.Y + this.VerticalOffset - this.GetEffectiveHeaderHeight()) / this.GetRowHeight()) - 1;

		if (index < this.firstRenderedRow)
		{
			index = clampToRenderedRows ? this.firstRenderedRow : -1;
		}

		if (index > this.lastRenderedRow)
		{
			index = clampToRenderedRows ? this.lastRenderedRow : -1;
		}

		if (!allowBeyondColumns && point.X > this.extent.Width - this.HorizontalOffset)
		{
			return -1;
		}

		return index;
	}

	/// <summary>
	/// Works in content coordinates, so the slot refers to column 0's icon area whatever the row;
	/// the 21 pixels mirror the checkbox space reserved in OnRender.
	/// </summary>
	private int GetXListIndexOfMousePointer(double rawPointX)
	{
		if (this.GetIconCount() > 0)
		{
			// Icon slot from x, measured from the first icon, divided by icon size, for example
			// x = 20 with an icon size of 16 gives slot 1. Only slots below the icon count are valid.
			var iconsLeft = (this.GetShowCheckBoxes() ? 21 : 0) + this.GetIconLeftPadding();
			var num = (int)Math.Ceiling((rawPointX + this.HorizontalOffset - iconsLeft) / this.GetIconSize()) - 1;

			if (NumberUtil.IsBetween(num, 0, this.GetIconCount() - 1, true, true))
			{
				return num;
			}
		}

		return -1;
	}

	/// <summary>
	/// Spans the full extent width from the viewport's left edge.
	/// </summary>
	private Rect GetListColumnHeaderBoundingRect()
	{
		return new(0, 0, this.extent.Width, this.GetEffectiveHeaderHeight());
	}

	/// <summary>
	/// Viewport coordinates: index 5, row 20, header 20, offset 30 gives a top of 70.
	/// </summary>
	private Rect GetRowRect(int index)
	{
		var y = (index * this.GetRowHeight()) + this.GetEffectiveHeaderHeight() - this.VerticalOffset;
		return new(0, y, this.extent.Width, this.GetRowHeight());
	}

	/// <summary>
	/// Insets by half a pixel per side so a 1 pixel outline falls inside the row's pixels.
	/// </summary>
	private Rect GetBinaryStateBoundingRect(Rect row)
	{
		var tuple = row;
		tuple.Inflate(-0.5, -0.5);
		return tuple;
	}

	#region Colors

	public Color GetBackgroundColor()
	{
		return this.backgroundColor;
	}

	/// <summary>
	/// Each colour setter stores the colour and builds a new frozen brush; no repaint is triggered.
	/// </summary>
	public void SetBackgroundColor(Color value)
	{
		this.backgroundColor = value;
		this.backgroundBrush = new SolidColorBrush(this.backgroundColor);
		this.backgroundBrush.Freeze();
	}

	public Color GetTextColor()
	{
		return this.textColor;
	}

	public void SetTextColor(Color value)
	{
		this.textColor = value;
		this.textBrush = new SolidColorBrush(this.textColor);
		this.textBrush.Freeze();
	}

	public Color GetSelectedRowColor()
	{
		return this.selectedRowColor;
	}

	public void SetSelectedRowColor(Color value)
	{
		this.selectedRowColor = value;
		this.selectedRowBrush = new SolidColorBrush(this.selectedRowColor);
		this.selectedRowBrush.Freeze();
	}

	public Color GetSelectedInactiveColor()
	{
		return this.selectedInactiveColor;
	}

	public void SetSelectedInactiveColor(Color value)
	{
		this.selectedInactiveColor = value;
		this.selectedInactiveBrush = new SolidColorBrush(this.selectedInactiveColor);
		this.selectedInactiveBrush.Freeze();
	}

	public Color GetHoverColor()
	{
		return this.hoverColor;
	}

	public void SetHoverColor(Color value)
	{
		this.hoverColor = value;
		this.hoverBrush = new SolidColorBrush(this.hoverColor);
		this.hoverBrush.Freeze();
	}

	public Color GetSelectedTextColor()
	{
		return this.selectedTextColor;
	}

	public void SetSelectedTextColor(Color value)
	{
		this.selectedTextColor = value;
		this.selectedTextBrush = new SolidColorBrush(this.selectedTextColor);
		this.selectedTextBrush.Freeze();
	}

	public Color GetGridLineColor()
	{
		return this.gridLineColor;
	}

	/// <summary>
	/// Also builds the 1 pixel pen used for row separator lines.
	/// </summary>
	public void SetGridLineColor(Color value)
	{
		this.gridLineColor = value;
		this.gridLineBrush = new SolidColorBrush(this.gridLineColor);
		this.gridLineBrush.Freeze();

		this.gridLinePen = new Pen(this.gridLineBrush, 1);
		this.gridLinePen.Freeze();
	}

	public Color GetSeparatorColor()
	{
		return this.separatorColor;
	}

	/// <summary>
	/// Also builds the 1 pixel pen used for header separators between columns.
	/// </summary>
	public void SetSeparatorColor(Color value)
	{
		this.separatorColor = value;
		this.separatorBrush = new SolidColorBrush(this.separatorColor);
		this.separatorBrush.Freeze();

		this.separatorPen = new Pen(this.separatorBrush, 1);
		this.separatorPen.Freeze();
	}

	public Color GetHeaderColor()
	{
		return this.headerColor;
	}

	public void SetHeaderColor(Color value)
	{
		this.headerColor = value;
		this.headerBrush = new SolidColorBrush(this.headerColor);
		this.headerBrush.Freeze();
	}

	public Color GetHeaderTextColor()
	{
		return this.headerTextColor;
	}

	public void SetHeaderTextColor(Color value)
	{
		this.headerTextColor = value;
		this.headerTextBrush = new SolidColorBrush(this.headerTextColor);
		this.headerTextBrush.Freeze();
	}

	/// <summary>
	/// Built once from a brush resource, with 2 on and 2 off dashes; the resource must resolve or
	/// FindResource throws.
	/// </summary>
	public Pen GetFocusRectanglePen()
	{
		if (this.focusRectanglePen == null)
		{
			var pen = new Pen((Brush)this.FindResource(ResourceStrings.ResolveString(548571885)), 1)
			{
				DashCap = PenLineCap.Square,
				DashStyle = new DashStyle(new ReadOnlyArrayWrapper<double>(new double[] { 2, 2 }), 0)
			};

			this.focusRectanglePen = pen;

			this.focusRectanglePen.Freeze();
		}
		return this.focusRectanglePen;
	}

	/// <summary>
	/// Applies the resource colours through the setters so every brush and pen exists before the
	/// first render. Selected text takes the normal text colour, and header text uses the same
	/// resource key as cell text. The typeface is built here from the current family name.
	/// </summary>
	private void InitializeColors()
	{
		this.Background = (Brush)this.FindResource(ResourceStrings.ResolveString(548603395));

		this.SetBackgroundColor((Color)this.FindResource(ResourceStrings.ResolveString(548569340)));
		this.SetTextColor((Color)this.FindResource(ResourceStrings.ResolveString(548569312)));
		this.SetSelectedRowColor((Color)this.FindResource(ResourceStrings.ResolveString(548573740)));
		this.SetSelectedTextColor(this.GetTextColor());
		this.SetSelectedInactiveColor((Color)this.FindResource(ResourceStrings.ResolveString(548573646)));
		this.SetHoverColor((Color)this.FindResource(ResourceStrings.ResolveString(548569174)));
		this.SetGridLineColor((Color)this.FindResource(ResourceStrings.ResolveString(548573672)));
		this.SetHeaderColor((Color)this.FindResource(ResourceStrings.ResolveString(548569225)));
		this.SetHeaderTextColor((Color)this.FindResource(ResourceStrings.ResolveString(548569312)));
		this.SetSeparatorColor((Color)this.FindResource(ResourceStrings.ResolveString(548569261)));

		this.accentBrush = (Brush)this.FindResource(ResourceStrings.ResolveString(548576207));
		this.accentPen = new Pen(this.accentBrush, 1d);
		this.accentPen.Freeze();

		this.typeface = new Typeface(this.GetFontFamilyName());
	}

	#endregion

	public Lazy<Geometry> GetAscendingIcon()
	{
		return this.ascendingIcon;
	}

	public Lazy<Geometry> GetDescendingIcon()
	{
		return this.descendingIcon;
	}

	public Lazy<Geometry> GetCheckIcon()
	{
		return this.checkIcon;
	}

	public Lazy<Geometry> GetRowMarkerIcon()
	{
		return this.rowMarkerIcon;
	}

	#region Checklist

	public Func<int, bool> GetCheckBoxFilter()
	{
		return this.checkBoxFilter;
	}

	public void SetCheckBoxFilter(Func<int, bool> value)
	{
		this.checkBoxFilter = value;
	}

	public bool GetShowCheckBoxes()
	{
		return this.showCheckBoxes;
	}

	public void SetShowCheckBoxes(bool value)
	{
		this.showCheckBoxes = value;
	}

	private bool IsCheckboxColumnExisting(int columnIndex)
	{
		return columnIndex == 0 && this.GetShowCheckBoxes();
	}

	/// <summary>
	/// A row shows a checkbox when checkboxes are on and the filter is absent or accepts it.
	/// </summary>
	private bool IsCheckboxColumnVisible(int row)
	{
		return this.GetShowCheckBoxes() && (this.GetCheckBoxFilter() == null || this.GetCheckBoxFilter()(row));
	}

	/// <summary>
	/// Checked state is membership in the selected item set, so checking and selecting share one
	/// state. The marker outline shows on hover or when checked, and the check mark only when
	/// checked; the half-pixel shifts place 1 pixel strokes on whole pixels.
	/// </summary>
	private void DrawChecklistCheckbox(DrawingContext dc, double posX, double posY, int i)
	{
		var isHovering = this.IsRowHovered(i);
		var isChecked = this.GetSelectedItems().Contains(this.itemsSource[i]);

		var geometry = this.GetRowMarkerIcon().Value.Clone();
		var top = Math.Floor((this.GetRowHeight() - geometry.GetRenderBounds(null).Height) / 2);

		if (isHovering || isChecked)
		{
			geometry.Transform = new TranslateTransform(posX + 5.5, posY + top - 0.5);
			dc.DrawGeometry(null, this.accentPen, geometry);
		}

		if (isChecked)
		{
			var geo = this.GetCheckIcon().Value.Clone();
			var markTop = top + 3;
			geo.Transform = new TranslateTransform(posX + 5.5 + 3, posY + markTop - 0.5);
			dc.DrawGeometry(this.accentBrush, this.accentPen, geo);
		}
	}

	/// <summary>
	/// Hit test in content coordinates with 3 pixels of tolerance. Example: row 2, header 20, row
	/// 20: top = 20 + 40 + 3.5 = 63.5, so y 60.5 to 79.5 and x 1 to 20 count.
	/// </summary>
	private bool IsPointOnCheckBox(double x, double y, int row)
	{
		if (row == -1 || !this.GetShowCheckBoxes())
		{
			return false;
		}

		double left = ChecklistsLeftOffset;
		double size = ChecklistCheckboxSize;
		var top = this.GetEffectiveHeaderHeight() + (this.GetRowHeight() * row) + ((this.GetRowHeight() - size) / 2);

		return NumberUtil.IsBetween(x + this.HorizontalOffset, left - 3, left + size + 3, true, true)
			&& NumberUtil.IsBetween(y + this.VerticalOffset, top - 3, top + size + 3, true, true);
	}

	#endregion

	#region ToolTip

	/// <summary>
	/// Re-evaluates only when the row, column or icon slot under the pointer changes, closing the
	/// old tooltip first. Over an icon with an image, the provider's text is shown; with row -1 the
	/// column name is used; otherwise the cell text.
	/// </summary>
	private void UpdateToolTip(Point point)
	{
		var row = this.GetListIndexOfMousePointer(point, this.GetIsExtendingSelection(), false);
		var column = this.GetColumnAt(point.X + this.HorizontalOffset, false);
		var icon = this.GetXListIndexOfMousePointer(point.X);

		if (this.toolTipRow == row && this.toolTipColumn == column && this.toolTipIcon == icon)
		{
			return;
		}

		this.toolTip.IsOpen = false;
		this.toolTipRow = row;
		this.toolTipColumn = column;
		this.toolTipIcon = icon;

		if (this.toolTipColumn == -1)
		{
			return;
		}

		if (this.toolTipRow > -1 && icon > -1 && this.GetTooltipProvider() != null)
		{
			ImageSource image = null;
			if (this.GetIconsProvider() != null)
			{
				var images = this.GetIconsProvider()(row);
				if (!CollectionUtil.IsListNullOrEmpty(images))
				{
					image = images[icon];
				}
			}
			else
			{
				// Without a provider this reads the slot's property path; a null paths array
				// throws here.
				image = this.GetValue(row, this.GetIconPropertyPaths()[icon]) as ImageSource;
			}

			if (image != null)
			{
				var text = this.GetTooltipProvider()(row, icon);
				if (!string.IsNullOrEmpty(text))
				{
					this.toolTip.Content = text;
					this.toolTip.IsOpen = true;
				}
			}
		}
		else if (this.toolTipRow == -1)
		{
			var name = this.columns[this.toolTipColumn].Name;
			var truncated = WpfHelpers.TruncateLines(name, 3, ColumnHoverTooltipMaxLength);
			// When truncation returns text it is shown at once; the width check below runs only
			// when it returns nothing.
			if (!string.IsNullOrEmpty(truncated))
			{
				this.toolTip.Content = truncated;
				this.toolTip.IsOpen = true;
				return;
			}

			// Header space kept free: 4 pixels, or 16 with a sort arrow.
			double sortSpace = !this.columns[this.toolTipColumn].GetSortDirection().HasValue ? 4 : 16;
			var availableWidth = this.columns[this.toolTipColumn].Width - sortSpace;
			if (WpfUtil.FormatText(name, this.GetFontFamilyName(), this.GetFontSize(), true, this.headerTextBrush).Width > availableWidth)
			{
				this.toolTip.Content = name;
				this.toolTip.IsOpen = true;
			}
		}
		else
		{
			var text = this.GetDataValue(row, column);
			if (!string.IsNullOrEmpty(text))
			{
				var truncated = WpfHelpers.TruncateLines(text, 3, ColumnHoverTooltipMaxLength);
				if (!string.IsNullOrEmpty(truncated))
				{
					this.toolTip.Content = truncated;
					this.toolTip.IsOpen = true;
					return;
				}

				// Cell space mirrors OnRender: 4 pixels of margin, plus the icon area in column 0.
				var availableWidth = this.columns[this.toolTipColumn].Width - 4;
				if (column == 0)
				{
					var iconAreaWidth = (this.GetIconCount() * this.GetIconSize()) + this.GetIconLeftPadding() + this.GetIconRightPadding();
					availableWidth -= iconAreaWidth;
				}

				if (WpfUtil.FormatText(text, this.GetFontFamilyName(), this.GetFontSize(), false, this.textBrush).Width > availableWidth)
				{
					this.toolTip.Content = StringUtil.AbbreviateWithEllipsis(text, ColumnHoverTooltipMaxLength);
					this.toolTip.IsOpen = true;
				}
			}
		}
	}

	/// <summary>
	/// Also runs on unload and when the mouse leaves.
	/// </summary>
	protected void HideToolTip()
	{
		if (this.toolTip != null)
		{
			this.toolTip.IsOpen = false;
		}
	}

	#endregion

	#region Text measuring

	public static int GetTextScale()
	{
		return textScale;
	}

	private static void SetTextScale(int value)
	{
		textScale = value;
	}

	public static double GetTextLineHeight()
	{
		return textLineHeight;
	}

	private static void SetTextLineHeight(double value)
	{
		textLineHeight = value;
	}

	/// <summary>
	/// Finds by binary search how many '.' characters fit in 1000 pixels, caching the result per
	/// family and size. The comparer measures a prefix of length + 1 against the target width. A
	/// negative result is complemented, as with Array.BinarySearch, and a hit at index i counts i +
	/// 1 characters.
	/// </summary>
	public static int GetFittingCharCount(string fontFamily, double fontSize)
	{
		var key = (fontFamily, fontSize);
		if (fittingCharCounts.TryGetValue(key, out var count))
		{
			return count;
		}

		var text = new string('.', 1000);
		var index = HelperUtil.BinarySearch<int>(
			0,
			text.Length,
			1000,
			(length, width) => WpfUtil.MeasureTextWidth(text.Substring(0, length + 1), fontFamily, fontSize, false).CompareTo(width));
		count = index < 0 ? ~index : index + 1;
		fittingCharCounts[key] = count;
		return count;
	}

	#endregion

	/// <summary>
	/// Every scroll change from the owner triggers a full repaint.
	/// </summary>
	private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
	{
		this.Redraw();
	}
}
