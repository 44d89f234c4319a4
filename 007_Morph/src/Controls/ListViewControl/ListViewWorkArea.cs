using Morph.CSContracts.Util;
using Morph.Util;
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

namespace Morph.Controls.ListViewControl
{
    /// <summary>
    /// Positions live in two spaces: screen points from mouse events, and content coordinates where
    /// column x starts at 0 and rows start below the header; converting adds HorizontalOffset and
    /// VerticalOffset. Rows are drawn at index * ItemHeight + header height - VerticalOffset, so
    /// rows scrolled above the viewport top pass beneath the header, which OnRender paints last.
    /// </summary>
    internal class ListViewWorkArea : Canvas, IScrollInfo
    {
        public const string DefaultFontName = "Segoe UI";
        public const int DefaultFontSize = 12;
        private const int MouseWheelScrollRowCount = 6; // how many rows to move when scrolling using scroll wheel
        private const int HorizontalLineScrollAmount = 10; // in pixels
        public const int ItemDragDistance = 4; // need to move by more than this amount to start dragging

        /// <summary>
        /// Scroll position in pixels, kept by SetScrollOffset within 0 to extent minus viewport on
        /// each axis. The vertical extent includes the header, so with 50 rows of 20 px, a 20 px
        /// header and a 220 px viewport, the largest VerticalOffset is 1020 - 220 = 800.
        /// </summary>
        private Point _offset = new Point(0, 0);
        private Size _extent = new Size(0, 0);
        private Size _viewport = new Size(0, 0);

        /// <summary>
        /// Read by index during rendering and changed in place by AddItem, RemoveItem, ReplaceItem,
        /// Sort, MoveUp and MoveDown. SelectedItems holds references to these items, so selection
        /// follows an item when its index changes, and duplicates in the list share one selection
        /// entry.
        /// </summary>
        private IList _itemsSource;
        private double _itemHeight;
        /// <summary>
        /// When null, cell text is limited to ItemHeight - 1 in height; a value here replaces that
        /// limit for every cell.
        /// </summary>
        private double? _maxTextHeight;

        private int _visibleItemCount; // how many items (rows) are visible at any given time
        private int _visibleColumnCount; // how many columns are visible at any given time
        private int _firstVisibleItem; // index into itemsource array
        private int _lastVisibleItem; // index into itemsource array
        private int _firstVisibleColumn; // index into column collection
        private int _lastVisibleColumn; // index into column collection

        /// <summary>
        /// Column-resize drag state: _resizeColumn is -1 when no drag is in progress. While it is 0
        /// or more, OnMouseMove resizes that column to _resizeSaveWidth plus the pointer's
        /// horizontal travel since _resizeStartX instead of hovering, dragging or showing tooltips.
        /// </summary>
        private int _resizeColumn = -1;
        private double _resizeSaveWidth;
        private double _resizeStartX;
        /// <summary>
        /// Point of the last plain left press; OnMouseMove starts an item drag only once the
        /// pointer has moved far enough from it, and OnMouseUp clears it so a later move with the
        /// button still held cannot start a drag.
        /// </summary>
        private Point? _ptStartMove;

        /// <summary>
        /// Null until Initialize is called; GetPropertyValue then reads properties through it
        /// instead of ReflectionUtil, and Sort hands it to FastObjectComparer.
        /// </summary>
        private FastPropertyGetter _propertyGetter;
        /// <summary>
        /// Set when a double-click has already selected a row and raised ItemDoubleClickCallback,
        /// so the mouse-up that follows does not select again or raise ItemClickCallback.
        /// </summary>
        private bool _isDoubleClickHandled = false;
        private double _headerHeight;
        /// <summary>
        /// Row under the pointer, or -1; it only changes the background while the control has
        /// keyboard focus, as IsItemHovered requires.
        /// </summary>
        private int _hoveredIndex = -1;
        /// <summary>
        /// Anchor for shift-click ranges: set by plain clicks, checkbox toggles and Space, left
        /// alone by shift- and ctrl-clicks, set to -1 when the selection is cleared and to 0 by
        /// AddItem and RemoveItem.
        /// </summary>
        private int _selectionStartIndex;

        private const int SortIndicatorMargin = 4; //Space between the sort arrow indicator and left / right side of header
        private bool _suppressColumnSorting; // used when user is dbl clicking to resize a column, we don't want the sort to fire on that second click
        /// <summary>
        /// Horizontal space reserved at the left of column 0 when HasCheckBoxes is set; images and
        /// text in that column shift right by this amount.
        /// </summary>
        private const int CheckBoxOffset = 21;

        private Color _itemBackColor = new Color();
        private Color _itemTextColor = new Color();
        private Color _selectedBackColor = new Color();
        private Color _selectedTextColor = new Color();
        private Color _inactiveSelectedBackColor = new Color();
        private Color _hoveredBackColor = new Color();
        private Color _separatorColor = new Color();
        private Color _headerBackColor = new Color();
        private Color _headerTextColor = new Color();
        private Color _headerDividerColor = new Color();

        /// <summary>
        /// Each brush is created and frozen by the matching Color property setter, which
        /// InitializeAppearance calls from the constructor; OnRender reads only these brushes and
        /// pens, never the colors.
        /// </summary>
        private Brush _itemBackBrush = null;
        private Brush _itemTextBrush = null;
        private Brush _selectedBackBrush = null;
        private Brush _selectedTextBrush = null;
        private Brush _inactiveSelectedBackBrush = null;
        private Brush _hoveredBackBrush = null;
        private Brush _separatorBrush = null;
        private Brush _headerBackBrush = null;
        private Brush _headerTextBrush = null;
        private Brush _headerDividerBrush = null;

        /// <summary>
        /// The selected-border pen is built lazily by SelectedBorderPen, the separator and divider
        /// pens by their color setters, and the glyph pen and brush by InitializeAppearance.
        /// </summary>
        private Pen _selectedBorderPen = null;
        private Pen _separatorPen = null;
        private Pen _headerDividerPen = null;
        private Pen _glyphPen = null;
        private Brush _glyphBrush = null;

        /// <summary>
        /// Built once in InitializeAppearance from FontName and used by FormatText for all cell and
        /// header text drawn in OnRender.
        /// </summary>
        private Typeface _typeface;

        public int ImageCount { get; set; } = 0;
        public bool AllowColumnResizing { get; set; } = false;
        public string[] ImagePropertyNames { get; set; }
        public string[] OverlayImagePropertyNames { get; set; }
        public int ImageSize { get; set; } = 16;
        public int OverlayImageSize { get; set; } = 16;
        public double BeforeImageMargin { get; set; } = 2;
        public double AfterImageMargin { get; set; } = 5;
        public double TextMargin { get; set; } = 2;
        public string FontName { get; set; } = DefaultFontName;
        public int FontSize { get; set; } = DefaultFontSize;
        /// <summary>
        /// Row-indexed hooks: when GetImageCallback or GetOverlayImageCallback is set it takes
        /// precedence over ImagePropertyNames or OverlayImagePropertyNames, and the returned arrays
        /// are read slot by slot, one slot per image position in column 0.
        /// </summary>
        public Func<int, ImageSource[]> GetImageCallback { get; set; }
        public Func<int, ImageSource[]> GetOverlayImageCallback { get; set; }
        public Func<int, double> GetImageOpacityCallback { get; set; }
        public Func<int, int, string> GetImageToolTipCallback { get; set; }
        public Func<int, Brush> GetTextBrushCallback { get; set; }
        public Func<int, FontStyle> GetFontStyleCallback { get; set; }
        public Action<int, int> ImageClickCallback { get; set; }
        public Action<int> ItemClickCallback { get; set; }
        public Action<int> ItemDoubleClickCallback { get; set; }
        /// <summary>
        /// Without this callback no row separators are drawn at all.
        /// </summary>
        public Func<int, bool> ShouldDrawSeparatorCallback { get; set; }
        /// <summary>
        /// Receives the proposed ActiveIndex before it changes; returning false makes
        /// ChangeActiveIndex refuse the change, which aborts the whole selection step in
        /// SelectItem.
        /// </summary>
        public Func<int, bool> SelectionChangingCallback { get; set; }
        public Action SelectionChangedCallback { get; set; }
        public Action BeforeSortCallback { get; set; }
        public Action AfterSortCallback { get; set; }
        public Action<DataObject> ItemsDragStartingCallback { get; set; }
        public Action ItemsDragCompletedCallback { get; set; }
        public ContextMenu ItemContextMenu { get; set; }
        public Func<int, ContextMenu> GetItemContextMenuCallback { get; set; }
        public Func<int, int, FrameworkElement> GetCustomContentCallback { get; set; }
        public bool AllowItemDrag { get; set; }

        /// <summary>
        /// Replacing this collection through Columns recomputes the extent, but changing a width
        /// inside the existing collection does not until Update, arrangement or a scroll runs.
        /// </summary>
        private ListViewColumnCollection _columns = new ListViewColumnCollection();

        #region geometry
        //triangle pointing up
        public Lazy<Geometry> ArrowUpGeometry = new Lazy<Geometry>(() => Geometry.Parse("M 0,5 L 10,5 L 5,0 L 0,5"));

        //triangle pointing down
        public Lazy<Geometry> ArrowDownGeometry = new Lazy<Geometry>(() => Geometry.Parse("M 0,0 L 5,5 L 10,0 L 0,0"));

        public Lazy<Geometry> CheckMarkGeometry = new Lazy<Geometry>(() => Geometry.Parse("M0,3 L2,5 L6,1 L6,2 L2,6 L0,4 Z"));
        public Lazy<Geometry> CheckBorderGeometry = new Lazy<Geometry>(() => Geometry.Parse("M0,0 L0,12 L12,12 L12,0 Z"));
        #endregion

        /// <summary>
        /// One tooltip instance is reused for cells, images and headers; opening it with Placement
        /// Mouse places it at the pointer.
        /// </summary>
        private readonly ToolTip _toolTip = new ToolTip { Placement = PlacementMode.Mouse };
        /// <summary>
        /// Cell and image last examined by ShowToolTip; while the pointer stays on the same row,
        /// column and image slot, the tooltip is left as it is.
        /// </summary>
        private int _toolTipRow = -1;
        private int _toolTipColumn = -1;
        private int _toolTipImageIndex = -1;
        //==================================================================================================
        public ListViewWorkArea()
        {
            // Focusable lets the control receive key and text input; the default focus rectangle
            // is removed because focus is shown through the selection colors and the dashed
            // active-row border.
            Focusable = true;
            FocusVisualStyle = null;
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;

            // Display formatting and fixed hinting apply to every FormattedText drawn in OnRender.
            TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);

            // Typed characters go to Find for type-ahead search; attaching through
            // TextCompositionManager delivers text input rather than raw key presses.
            TextCompositionManager.AddTextInputHandler(this, textCompositionManager_TextInput);

            // The backing field is set directly so no extent calculation runs before columns
            // exist; with the default font size 12 rows are 20 px high, and the header starts at
            // the same height.
            _itemHeight = FontSize + 8;
            _headerHeight = ItemHeight;

            // Must run before the first render, because OnRender draws with brushes that stay null
            // until these color setters run.
            InitializeAppearance();

            this.Loaded += control_Loaded;
            this.Unloaded += control_Unloaded;
        }
        //==================================================================================================
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            // This is here because we only have a ScrollOwner after the control is loaded.
            ScrollOwner.ScrollChanged -= scrollOwner_ScrollChanged;
            // Removing the handler before adding it keeps a single subscription when Loaded is
            // raised again after the control re-enters the visual tree.
            ScrollOwner.ScrollChanged += scrollOwner_ScrollChanged;
        }
        //==================================================================================================
        private void scrollOwner_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Any scroll change from the owning viewer only repaints; the offsets themselves
            // already went through SetScrollOffset.
            Refresh();
        }
        //==================================================================================================
        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unhooks from the viewer and closes any open tooltip so it does not remain after the
            // control leaves the tree.
            if (ScrollOwner != null) ScrollOwner.ScrollChanged -= scrollOwner_ScrollChanged;
            CloseToolTip();
        }
        //==================================================================================================
        public void Initialize(Type t)
        {
            // After this call every property read goes through the FastPropertyGetter built for
            // type t, so items should be of that type for lookups by name to succeed.
            _propertyGetter = new FastPropertyGetter(t);
        }
        //==================================================================================================
        public object GetPropertyValue(int itemIndex, string propertyName)
        {
            // An empty property name yields the item's ToString text, which lets a column or
            // search display the item itself.
            object item = _itemsSource[itemIndex];
            if (string.IsNullOrEmpty(propertyName))
            {
                return item.ToString();
            }
            return GetPropertyValue(item, propertyName);
        }
        //==================================================================================================
        public object GetPropertyValue(object item, string propertyName)
        {
            // Unlike the index overload, an empty name returns the item object unchanged, not its
            // text.
            if (!string.IsNullOrEmpty(propertyName))
            {
                if (_propertyGetter == null)
                {
                    return ReflectionUtil.GetPropertyValue(item, propertyName);
                }
                return _propertyGetter.Get(item, propertyName);
            }
            return item;
        }
        //==================================================================================================
        public void Refresh()
        {
            // Only schedules a repaint; the extent and visible range are not recomputed, so
            // callers that change item counts or sizes need Update instead.
            InvalidateVisual();
        }
        //==================================================================================================
        public void Update(bool refresh = false)
        {
            // Invalidates layout, tells the viewer its scroll data changed, then recomputes extent
            // and visible range synchronously, so a repaint requested through refresh already uses
            // the new rows.
            InvalidateArrange();
            InvalidateMeasure();
            ScrollOwner.InvalidateScrollInfo();
            CalculateExtentAndVisibleRange(); // calculate before call to refresh if you want items to be read response to changes
            if (refresh) Refresh();
        }
        //==================================================================================================
        public void Clear(bool clearColumns)
        {
            // Goes through the ItemsSource setter, which also clears the selection and calls
            // Update; the remaining lines reset state that the setter skips when the source was
            // already null.
            ItemsSource = null;
            this.ActiveIndex = -1;
            this.SelectedItems.Clear();
            if (clearColumns) _columns.Clear();
            _resizeColumn = -1;
        }
        //==================================================================================================
        public void ResetSort()
        {
            // Clearing every direction leaves SortColumn null, so a later Sort() call does nothing
            // until a header is clicked again.
            foreach (ListViewColumn col in _columns)
            {
                col.SortDirection = null;
            }
        }
        //==================================================================================================
        public ListViewColumnCollection Columns
        {
            get => _columns;
            set
            {
                // Recomputes extent and visible range for the new collection but does not repaint.
                _columns = value;
                CalculateExtentAndVisibleRange();
            }
        }
        //==================================================================================================
        public double ItemHeight
        {
            get => _itemHeight;
            set
            {
                // Extent and visible range depend on the row height, so they are recomputed at
                // once; hit testing, EnsureVisible and the checkbox area all divide or multiply by
                // this value.
                _itemHeight = value;
                CalculateExtentAndVisibleRange();
            }
        }
        //==================================================================================================
        public double? MaxTextHeight
        {
            get => _maxTextHeight;
            set
            {
                _maxTextHeight = value;
                CalculateExtentAndVisibleRange();
            }
        }
        //==================================================================================================
        public IList ItemsSource
        {
            get => _itemsSource;
            set
            {
                //Setting the same object again does nothing.
                //Assigning a new source is treated as a clear call.
                if (_itemsSource == value)
                {
                    return;
                }

                _itemsSource = value;
                SelectedItems.Clear();
                ActiveIndex = -1;
                Update(true);
            }
        }
        //==================================================================================================
        public int ItemCount
        {
            get
            {
                if (_itemsSource != null)
                {
                    return ItemsSource.Count;
                }
                return 0;
            }
        }
        //==================================================================================================
        public void SetScrollOffset(double offsetX, double offsetY)
        {
            // Each axis is clamped only when its requested value differs from the current one.
            // Example: extent height 1020, viewport 220, request 900: 900 + 220 is at least 1020,
            // so Y becomes 800; a request of -10 becomes 0, and any request becomes 0 when the
            // viewport is at least as tall as the extent.
            bool shouldUpdate = false;
            if (_offset.X != offsetX)
            {
                shouldUpdate = true;
                //Ensure that this value never gets smaller than 0, and larger than the content extents.
                if (offsetX < 0 || _viewport.Width >= _extent.Width)
                {
                    offsetX = 0;
                }
                else if ((offsetX + _viewport.Width) >= _extent.Width)
                {
                    offsetX = _extent.Width - _viewport.Width;
                }
                _offset.X = offsetX;
            }
            if (_offset.Y != offsetY)
            {
                shouldUpdate = true;
                //Ensure that this value never gets smaller than 0, and larger than the content extents.
                if (offsetY < 0 || _viewport.Height >= _extent.Height)
                {
                    offsetY = 0;
                }
                else if ((offsetY + _viewport.Height) >= _extent.Height)
                {
                    offsetY = _extent.Height - _viewport.Height;
                }
                _offset.Y = offsetY;
            }

            if (shouldUpdate)
            {
                // Recalculating here keeps the visible range in step with the offset before the
                // repaint, because OnRender draws rows from _firstVisibleItem to _lastVisibleItem.
                InvalidateArrange();
                CalculateExtentAndVisibleRange();
                InvalidateVisual();
            }
        }
        //==================================================================================================
        private void CalculateExtentAndVisibleRange()
        {
            CalculateExtent();
            CalculateVisibleRange();
        }
        //==================================================================================================
        private void CalculateExtent()
        {
            // With no columns the height is 0 even when items exist. Example: 50 items of 20 px
            // with a 20 px header give 1020 px; the width is the sum of all column widths.
            double newExtentHeight = _columns.Count > 0 ? (ItemCount * this.ItemHeight) + this.ActualHeaderHeight : 0;
            double newExtentWidth = GetTotalWidthOfColumns();

            if (newExtentHeight < 0)
            {
                newExtentHeight = 0;
            }
            if (newExtentWidth < 0)
            {
                newExtentWidth = 0;
            }
            _extent = new Size(newExtentWidth, newExtentHeight);
        }
        //==================================================================================================
        private void CalculateVisibleRange()
        {
            //VisibleItemCount is the number of rows on screen, VisibleColumnCount the number of columns on screen.
            _visibleItemCount = (int)Math.Floor((ViewportHeight - ActualHeaderHeight) / ItemHeight);

            //We start the item render cycle from the very top allowing the header to block it out, so we don't incorporate it into the vertical offset
            _firstVisibleItem = (int)Math.Floor(VerticalOffset / ItemHeight);

            // One row beyond the count of fully fitting rows is included to cover a partly visible
            // bottom row. Example: viewport 220, header 20, row 20 gives 10 rows; offset 50 gives
            // first row 2, drawn at y 10 beneath the header, and last row 12, drawn at y 210.
            _lastVisibleItem = _firstVisibleItem + _visibleItemCount;

            // An empty list leaves both ends at -1, so the render loop runs no iterations.
            if (_firstVisibleItem > (ItemCount - 1)) _firstVisibleItem = ItemCount - 1;
            if (_lastVisibleItem > (ItemCount - 1)) _lastVisibleItem = ItemCount - 1;

            // Asking for first or last index when outside keeps both column ends within the
            // collection, so an offset past the last column still yields the last column rather
            // than -1.
            _firstVisibleColumn = GetColumnIndexByLocation(HorizontalOffset, true);
            _lastVisibleColumn = GetColumnIndexByLocation(HorizontalOffset + ViewportWidth, true);
            _visibleColumnCount = _lastVisibleColumn - _firstVisibleColumn + 1;
        }
        //==================================================================================================
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            //This will cause it to refresh and recolor the selection backgrounds.
            InvalidateVisual();
            base.OnIsKeyboardFocusWithinChanged(e);
        }
        //==================================================================================================
        protected override void OnRender(DrawingContext dc)
        {
            // Paint order is the full background, then each visible row's background, active-row
            // border, checkbox, images, text and separator, and finally the header row over
            // everything, so rows scrolled under the header are hidden.
            if (WpfUtil.IsDesignMode()) return; // We get stuck in some sort of loop when rendering in Visual Studio designer.
            // The viewport comes from the measure pass; an unconstrained measure leaves it
            // infinite and nothing is drawn.
            if (this.ViewportWidth == double.PositiveInfinity || this.ViewportHeight == double.PositiveInfinity) return;

            dc.DrawRectangle(_itemBackBrush, null, new Rect(0, 0, this.ViewportWidth, this.ViewportHeight));

            if (CollectionUtil.IsListNullOrEmpty(_columns))
                return;

            //This gets the render pos to the offset.x pos since we can scroll to the left but never past 0
            double columnLocation = GetColumnLocationByIndex(_firstVisibleColumn) - HorizontalOffset;

            // With no items, the optional message is centered in the area below the header and
            // drawn only when its formatted height fits there.
            if (CollectionUtil.IsListNullOrEmpty(_itemsSource))
            {
                if (!string.IsNullOrEmpty(this.NoItemsMessage))
                {
                    var messageHeight = this.ViewportHeight - this.ActualHeaderHeight;

                    var text = WpfUtil.FormatText(this.NoItemsMessage, _typeface, FontSize, false, false, this.ViewportWidth - 20, messageHeight, TextAlignment.Center, _itemTextBrush);
                    if (text.Height < messageHeight)
                    {
                        var y = this.ActualHeaderHeight + (messageHeight - TextLineHeight) / 2;
                        dc.DrawText(text, new Point(10, y));
                    }
                }
            }
            else
            {
                //=========================================================================
                // GET THE RELEVANT ROWS WRITTEN (BACKGROUND COLOR PER ROW AND TEXT)
                //=========================================================================
                for (int rowIndex = _firstVisibleItem; rowIndex <= _lastVisibleItem; rowIndex++)
                {
                    //returns the rect which surface we will use to paint the bg and text on for each row
                    Rect itemRect = GetItemRect(rowIndex);

                    // The active row always shows as selected; other rows use SelectedItems only
                    // in multi-select or checkbox mode, so single-select mode ignores any extra
                    // entries in the set.
                    bool isSelected = rowIndex == ActiveIndex || ((AllowMultiSelect || HasCheckBoxes) && SelectedItems.Contains(ItemsSource[rowIndex]));
                    bool isHovered = !isSelected && IsItemHovered(rowIndex);

                    //=========================================================================
                    //RENDER BACKGROUND (SELECTED OR NORMAL)
                    //=========================================================================
                    if (isSelected)
                    {
                        // The selection color depends on keyboard focus;
                        // OnIsKeyboardFocusWithinChanged repaints so the switch takes effect when
                        // focus moves in or out.
                        dc.DrawRectangle(
                            IsKeyboardFocusWithin ? _selectedBackBrush : _inactiveSelectedBackBrush,
                            null,
                            itemRect);
                    }
                    else if (isHovered)
                    {
                        dc.DrawRectangle(_hoveredBackBrush, null, itemRect);
                    }
                    else
                    {
                        dc.DrawRectangle(_itemBackBrush, null, itemRect);
                    }

                    // The dashed border marks only the active row, and only while the control has
                    // keyboard focus and ShowSelectionBorder is set.
                    if (rowIndex == ActiveIndex && ShowSelectionBorder && IsKeyboardFocusWithin)
                    {
                        dc.DrawRectangle(null, SelectedBorderPen, GetBorderRect(itemRect));
                    }

                    //=========================================================================
                    //RENDER TEXT FOR THIS ROW
                    //=========================================================================
                    //Reset the location to the leftmost point
                    double rowX = columnLocation;

                    //Render images and texts
                    for (int columnIndex = _firstVisibleColumn; columnIndex <= _lastVisibleColumn; columnIndex++)
                    {
                        //Here we trust the listviewcolumn width value rather than the render width
                        string text = GetCellText(rowIndex, columnIndex);

                        //Width of the image area in the first column, including the margins before and after the images
                        double imageColumnWidth = ((this.ImageCount * this.ImageSize) + this.BeforeImageMargin + this.AfterImageMargin);


                        // Space for text starts at the column width less 1 px; column 0 then loses
                        // the image area and checkbox space below, and FormatText later subtracts
                        // TextMargin again.
                        double cellTextWidth = _columns[columnIndex].Width - 1;
                        bool hasCheckBox = ColumnHasCheckBox(columnIndex);
                        int checkBoxSpace = hasCheckBox ? ListViewWorkArea.CheckBoxOffset : 0;

                        //Move the text over by the margin size so that there is some padding from the cell border
                        double textClipPosX = rowX + TextMargin;

                        //This sets up images to be drawn below; only for the cell in the first column
                        ImageSource[] images = null;
                        ImageSource[] overlayImages = null;
                        // Images exist only in column 0. Example: two 16 px images with margins 2
                        // and 5 take 39 px, so text starts 39 px further right and the column's
                        // text space shrinks by 39.
                        if (columnIndex == 0 && ImageCount > 0)
                        {
                            //Make room for the images: number of images * image size +
                            //beforeImage and afterImage margins.
                            textClipPosX += imageColumnWidth;
                            cellTextWidth -= imageColumnWidth;

                            if (GetImageCallback != null)
                            {
                                images = GetImageCallback(rowIndex);
                            }
                            else if (ImagePropertyNames != null && ImagePropertyNames.Length == ImageCount)
                            {
                                // Property names are used only when their count equals ImageCount;
                                // otherwise images stays null and RenderImages draws nothing.
                                images = new ImageSource[ImageCount];
                                for (int i = 0; i <= ImageCount - 1; i++)
                                {
                                    images[i] = GetPropertyValue(rowIndex, ImagePropertyNames[i]) as ImageSource;
                                }
                            }

                            //Get overlay images
                            if (GetOverlayImageCallback != null)
                            {
                                overlayImages = GetOverlayImageCallback(rowIndex);
                            }
                            else if (OverlayImagePropertyNames != null && OverlayImagePropertyNames.Length == ImageCount)
                            {
                                overlayImages = new ImageSource[ImageCount];
                                for (int i = 0; i <= ImageCount - 1; i++)
                                {
                                    overlayImages[i] = GetPropertyValue(rowIndex, OverlayImagePropertyNames[i]) as ImageSource;
                                }
                            }
                            else
                            {
                                // Without any overlay source an all-null array of ImageCount slots
                                // is made, so RenderImages can look up overlayImages[i] for every
                                // base image.
                                overlayImages = new ImageSource[ImageCount];
                            }
                        }

                        //=======================================================================
                        Brush textBrush = null;
                        // Text brush precedence: the row callback, then the column's own
                        // TextBrush, then the selected-text brush for the active row or the normal
                        // text brush.
                        if (GetTextBrushCallback != null)
                        {
                            textBrush = GetTextBrushCallback(rowIndex);
                        }
                        else
                        {
                            var col = _columns[columnIndex];
                            if (col.TextBrush != null)
                            {
                                textBrush = col.TextBrush;
                            }
                        }
                        if (textBrush == null)
                        {
                            textBrush = (rowIndex == ActiveIndex) ? _selectedTextBrush : _itemTextBrush;
                        }

                        //=======================================================================
                        if (hasCheckBox)
                        {
                            // The checkbox space is taken from every row of column 0, even when
                            // ItemHasCheckBoxCallback hides the box for a particular row, so text
                            // lines up across rows.
                            textClipPosX += checkBoxSpace;
                            cellTextWidth -= checkBoxSpace;
                            bool itemHasCheckBox = ItemHasCheckBox(rowIndex);

                            if (itemHasCheckBox)
                            {
                                RenderCheckBox(dc, rowX, itemRect.Top, rowIndex);
                            }
                        }

                        // Images start after the checkbox space; textClipPosX was shifted by both
                        // the image area and the checkbox space, so text lands after both.
                        RenderImages(dc, rowIndex, images, overlayImages, rowX + checkBoxSpace, itemRect.Top, itemRect.Height);

                        // The height limit passed to FormatText is ItemHeight - 1 unless
                        // MaxTextHeight is set.
                        double maxHeight = _maxTextHeight == null ? _itemHeight - 1 : (double)_maxTextHeight;
                        FontStyle fontStyle = FontStyles.Normal;
                        if (GetFontStyleCallback != null)
                        {
                            fontStyle = GetFontStyleCallback(rowIndex);
                        }
                        // A null result means there is nothing to draw: empty text, or a column
                        // too narrow for even one estimated character.
                        FormattedText formattedText = FormatText(text, false, fontStyle == FontStyles.Italic, cellTextWidth - TextMargin, maxHeight, _columns[columnIndex].Alignment, textBrush);
                        if (formattedText != null)
                        {
                            // Text is centered vertically in the row using the formatted text's
                            // own height.
                            double textY = itemRect.Top + ((itemRect.Height - formattedText.Height) / 2);
                            dc.DrawText(formattedText, new Point(textClipPosX, textY));
                        }

                        // Columns are laid out by their Width property alone, so the next cell
                        // begins exactly one column width to the right whatever was drawn.
                        rowX += _columns[columnIndex].Width;
                    }

                    //=========================================================================
                    //RENDER GRID SEPARATOR ON BOTTOM OF ROW (RENDER AFTER BACKGROUND SO IT NEVER GETS OBSCURED BY BACKGROUND PAINTING!)
                    //=========================================================================
                    if (ShouldDrawSeparatorCallback != null && ShouldDrawSeparatorCallback(rowIndex))
                    {
                        // The line runs from x 0 to the right end of the content as seen after
                        // scrolling; the half-pixel y centers the 1 px pen on the row's bottom
                        // pixel row instead of splitting it over two.
                        dc.DrawLine(_separatorPen, new Point(0, itemRect.Bottom - 0.5), new Point(this.ExtentWidth - this.HorizontalOffset, itemRect.Bottom - 0.5));
                    }
                }
            }

            //=========================================================================
            // GET THE HEADERS WRITTEN OVER THE TOP OF EVERYTHING!
            //=========================================================================
            if (_showColumnHeaders)
            {
                // Header cells start at the same scrolled x as the rows, so headers stay aligned
                // with their columns during horizontal scrolling.
                double headerRowX = columnLocation;
                Rect headerRect = GetHeaderRect();

                //Paint background for header row
                dc.DrawRectangle(_headerBackBrush, null, headerRect);

                //=========================================================================
                // NOW RENDER ANY HEADER CELL CONTENT (START WITH SORT INDICATORS) OVER THE TOP
                //=========================================================================
                for (int columnIndex = _firstVisibleColumn; columnIndex <= _lastVisibleColumn; columnIndex++)
                {
                    // Header text width starts with SortIndicatorMargin reserved; a sorted column
                    // reserves the arrow width plus two margins instead.
                    double headerTextX = SortIndicatorMargin;
                    var headerColumn = _columns[columnIndex];

                    Geometry arrowGeom = null;
                    if (headerColumn.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                    {
                        // The shared geometry is cloned so that setting a transform on it does not
                        // alter the instance that other columns and later renders reuse.
                        arrowGeom = ArrowUpGeometry.Value.Clone();
                    }
                    else if (headerColumn.SortDirection == System.ComponentModel.ListSortDirection.Descending)
                    {
                        arrowGeom = ArrowDownGeometry.Value.Clone();
                    }
                    if (arrowGeom != null)
                    {
                        // The arrow sits at the header's right edge, inset by SortIndicatorMargin,
                        // and is centered vertically in the header.
                        double y = (this.ActualHeaderHeight - arrowGeom.Bounds.Height) / 2;
                        double x = headerRowX + _columns[columnIndex].Width - (arrowGeom.Bounds.Width + SortIndicatorMargin);
                        arrowGeom.Transform = new TranslateTransform(x, y);
                        dc.DrawGeometry(_glyphBrush, null, arrowGeom);
                        headerTextX = arrowGeom.Bounds.Width + (SortIndicatorMargin * 2);
                    }

                    // The reserved arrow space only narrows the width available to the header
                    // text; the text itself still starts at TextMargin from the column's left
                    // edge.
                    double headerTextWidth = headerColumn.Width - headerTextX;
                    FormattedText headerFormattedText = FormatText(headerColumn.Name, true, false, headerTextWidth, this.ActualHeaderHeight - 1, TextAlignment.Left, _headerTextBrush);
                    if (headerFormattedText != null)
                    {
                        // Vertical centering uses the static TextLineHeight, which is computed for
                        // the default font, rather than the measured text height.
                        double y = (this.ActualHeaderHeight - TextLineHeight) / 2;
                        dc.DrawText(headerFormattedText, new Point(headerRowX + TextMargin, y));
                    }

                    //get ready to render next header
                    headerRowX += headerColumn.Width;

                    // Divider lines are drawn at each column's right edge only when columns can be
                    // resized, giving the user a visible target for the edge drag.
                    if (AllowColumnResizing)
                    {
                        double x = ControlsUtil.AddHalfIfWhole(headerRowX);
                        dc.DrawLine(_headerDividerPen, new Point(x, headerRect.Top), new Point(x, headerRect.Bottom));
                    }
                }
            }
        }
        //==================================================================================================
        private void RenderImages(DrawingContext dc, int itemIndex, ImageSource[] images, ImageSource[] overlayImages, double x, double y, double itemHeight)
        {
            if (images != null)
            {
                // Opacity from the callback is pushed only when below 1.0, and the same condition
                // pops it afterwards, keeping the push and pop paired.
                double opacity = 1.0;
                if (GetImageOpacityCallback != null)
                {
                    opacity = GetImageOpacityCallback(itemIndex);
                    if (opacity < 1.0)
                    {
                        dc.PushOpacity(opacity);
                    }
                }

                x += BeforeImageMargin;
                // Rounding x down and y up puts the images on whole pixels. Example: row top 40,
                // height 20, image size 16: y = ceiling(40 + 2) = 42.
                double xi = Math.Floor((double)x);
                double yi = Math.Ceiling((double)y + (itemHeight - ImageSize) / 2);

                for (int i = 0; i <= images.Length - 1; i++)
                {
                    if (images[i] != null)
                    {
                        dc.DrawImage(images[i], new Rect(xi, yi, ImageSize, ImageSize));
                        // An overlay is drawn only over a non-null base image. With both sizes 16,
                        // its y equals the base image's y plus 3.
                        if (overlayImages[i] != null)
                        {
                            double yo = yi + ImageSize - OverlayImageSize + 3;
                            dc.DrawImage(overlayImages[i], new Rect(xi, yo, OverlayImageSize, OverlayImageSize));
                        }
                    }
                    // The x position advances for each slot, including empty ones, so each image
                    // index keeps the same horizontal position in every row.
                    xi += ImageSize + 1;
                }

                if (opacity < 1.0)
                {
                    dc.Pop();
                }
            }
        }
        //==================================================================================================
        private string GetCellText(int row, int col)
        {
            // Indexes outside the items or columns yield an empty string rather than an exception,
            // so hit tests and tooltips may pass unchecked indexes.
            if (!NumberUtil.IsBetween(row, 0, ItemCount - 1) || !NumberUtil.IsBetween(col, 0, _columns.Count - 1))
            {
                return string.Empty;
            }
            //row and column are the literal indexes, not "view" indexes
            object propVal = GetPropertyValue(row, _columns[col].DisplayPropertyName);
            // A null property value is shown as empty text.
            return (propVal ?? string.Empty).ToString();
        }
        //==================================================================================================
        private FormattedText FormatText(string text, bool bold, bool italic, double w, double h, TextAlignment alignment, Brush textBrush)
        {
            if (string.IsNullOrEmpty(text)) return null;

            // Estimates how many characters fit from TextTruncationLength, the character count
            // that fits in 1000 px. Example: if that count were 330, a 150 px width allows 150 *
            // 330 / 1000 = 49 characters, and longer text is cut to 49 before WPF measures it. A
            // width under about 4 px would give 0 and no text.
            int maxTextLen = (int)w * TextTruncationLength / 1000;
            if (maxTextLen <= 0) return null;

            if (text.Length > maxTextLen)
            {
                // Quick truncate if more characters than we think can fit. It is faster to do that then to ask WPF.
                text = text.Substring(0, maxTextLen);
            }

            // The cut text passes through StringUtil.AbbreviateMultilineTextWithEllipsis before
            // WpfUtil.FormatText builds the final FormattedText with the width and height limits.
            return WpfUtil.FormatText(StringUtil.AbbreviateMultilineTextWithEllipsis(text), _typeface, FontSize, bold, italic, w, h, alignment, textBrush);
        }
        //==================================================================================================
        protected override void OnKeyDown(KeyEventArgs e)
        {
            int index = ActiveIndex;
            // Equality with Control means Ctrl alone; Ctrl combined with Shift or Alt does not
            // count.
            bool isControlDown = Keyboard.Modifiers == ModifierKeys.Control;
            switch (e.Key)
            {
                case Key.Down:
                    // From ActiveIndex -1, Down moves to row 0; at the last row the index stays
                    // put but the key is still handled.
                    if ((ActiveIndex + 1) <= ItemCount - 1) index = ActiveIndex + 1;
                    e.Handled = true;
                    break;
                case Key.Up:
                    if ((ActiveIndex - 1) >= 0) index = ActiveIndex - 1;
                    e.Handled = true;
                    break;
                case Key.PageDown:
                    // Moves one screen of rows, stopping at the last row. Example: active 5, 10
                    // visible rows, 12 items: 15 exceeds 11, so the result is 11.
                    index = (ActiveIndex + _visibleItemCount) <= ItemCount - 1 ? ActiveIndex + _visibleItemCount : ItemCount - 1;
                    e.Handled = true;
                    break;
                case Key.PageUp:
                    // When the jump would pass row 0, the result is Math.Min(0, ItemCount - 1),
                    // which is 0, or -1 in an empty list; Home uses the same expression.
                    index = ActiveIndex - _visibleItemCount >= 0 ? ActiveIndex - _visibleItemCount : Math.Min(0, ItemCount - 1);
                    e.Handled = true;
                    break;
                case Key.Home:
                    index = Math.Min(0, ItemCount - 1);
                    e.Handled = true;
                    break;
                case Key.End:
                    index = ItemCount - 1;
                    e.Handled = true;
                    break;
                // Space keeps the current index; passing toggle=true to SelectItem flips the
                // active item in and out of SelectedItems.
                case Key.Space:
                    e.Handled = true;
                    break;
                case Key.A:
                    if (isControlDown)
                    {
                        // Returns before base.OnKeyDown and before SelectItem, so Ctrl+A does not
                        // also move the active row.
                        SelectAll();
                        e.Handled = true;
                        return;
                    }
                    break;
            }
            if (e.Handled)
            {
                // Every handled navigation key goes through SelectItem, so Shift and Ctrl held
                // with arrows or paging extend or toggle the selection just as with the mouse.
                SelectItem(index, null, e.Key == Key.Space);
            }
            base.OnKeyDown(e);
        }
        //==================================================================================================
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Focus is taken for any button, before the check, so right and middle clicks also
            // move keyboard focus to the list.
            base.Focus();
            if (e.ChangedButton != MouseButton.Left) return; // handle only left-click; ignore others for now
            Point pt = e.GetPosition(this);
            int colEdgeIndex = GetColumnHeaderEdgeIndex(pt);

            _isDoubleClickHandled = false;
            if (e.ClickCount == 2)
            {
                // Double-clicking a header edge fits that column to its content and blocks the
                // sort that the mouse-up of this second click would otherwise start.
                if (colEdgeIndex > -1)
                {
                    FitColumn(colEdgeIndex);
                    _suppressColumnSorting = true;
                }

                //If its on the header and not the borders between each column then just return.
                if (IsPointOverColumnHeaderRow(pt))
                {
                    return;
                }

                // The second press of a double-click selects the row first; if the selection is
                // vetoed or the point is outside the rows, no double-click callback fires.
                if (!SelectItemAtPoint(pt, KeepSelectionWithin))
                {
                    return;
                }

                if (ActiveIndex > -1)
                {
                    ItemDoubleClickCallback?.Invoke(ActiveIndex);
                    _isDoubleClickHandled = true;
                }
            }
            else if (AllowColumnResizing && colEdgeIndex > -1)
            {
                // The press position and current width are saved so OnMouseMove can compute width
                // from relative travel; capturing the mouse keeps move events arriving when the
                // pointer leaves the control.
                _resizeColumn = colEdgeIndex;
                _resizeStartX = pt.X;
                _resizeSaveWidth = _columns[_resizeColumn].Width;
                CaptureMouse();
            }
            else
            {
                // Recorded for every plain press outside a resize edge, including header presses,
                // so a drag can start from here once the pointer moves far enough.
                _ptStartMove = pt;
            }

            base.OnMouseDown(e);
        }
        //==================================================================================================
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point pt = e.GetPosition(this);

            //If no column is being resized, handle selection, dragging and hovering
            if (_resizeColumn == -1)
            {
                //__________________________________________________________________
                //Show the resize cursor over a column edge
                if (AllowColumnResizing && GetColumnHeaderEdgeIndex(pt) > -1)
                {
                    // The resize cursor appears only over a header edge and only when resizing is
                    // enabled; everywhere else the arrow cursor is set back.
                    Cursor = Cursors.SizeWE;
                }
                else
                {
                    Cursor = Cursors.Arrow;
                }

                //__________________________________________________________________
                // Deal with HoverSelectionMode
                if (MouseSelectionMode == MouseSelectionMode.Hover)
                {
                    // In hover mode the row under the pointer is selected on every move, with no
                    // click needed.
                    SelectItemAtPoint(pt, KeepSelectionWithin);
                }
                //__________________________________________________________________
                // Otherwise, if the left mousebutton is pressed then perform a move operation
                else if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (AllowItemDrag)
                    {
                        //___________________________________________________
                        // If we should actually drag...

                        if (_ptStartMove != null &&
                            ControlsUtil.IsBigMouseMove(e.GetPosition(this), _ptStartMove.Value, ItemDragDistance, ItemDragDistance))
                        {
                            // Hit testing here rejects points to the right of the last column, so
                            // dragging from empty space beyond the columns does not pick up an
                            // unselected row.
                            int newlyDraggedIndex = GetItemIndexByLocation(pt, KeepSelectionWithin, false);
                            if (this.ItemCount > 0 && NumberUtil.IsBetween(newlyDraggedIndex, 0, this.ItemCount - 1))
                            {
                                //dragging an item which is not already selected selects it first
                                object newDraggedItem = this.ItemsSource[newlyDraggedIndex];
                                if (!this.SelectedItems.Contains(newDraggedItem))
                                {
                                    SelectItemAtPoint(pt, KeepSelectionWithin);
                                }
                            }

                            // All selected items are dragged, not just the one under the pointer;
                            // they are packed into an ArrayList inside the DataObject, whose type
                            // is used as the data format.
                            if (SelectedItems.Any())
                            {
                                DataObject dragData = new DataObject();
                                var arrayDraggedItems = new System.Collections.ArrayList();
                                foreach (var item in SelectedItems)
                                {
                                    arrayDraggedItems.Add(item);
                                }
                                dragData.SetData(arrayDraggedItems);
                                ItemsDragStartingCallback?.Invoke(dragData);
                                // DoDragDrop returns only when the drag ends, so
                                // ItemsDragCompletedCallback runs after the drop or cancel.
                                DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
                                ItemsDragCompletedCallback?.Invoke();
                            }
                        }
                    }
                }
                //__________________________________________________________________
                // Otherwise, they're just moving the mouse around, so lets hover stuff
                else
                {
                    // Hover tracking runs only when no button is pressed and hover mode is off.
                    HoverItemAtPoint(pt);
                }
                //__________________________________________________________________
                ShowToolTip(pt);
            }
            else
            {
                //_resizeColumn holds the value for which column to resize

                double offsetX = pt.X - _resizeStartX;
                // Example: width 100 at press, pointer moved 30 px left: 70; results are clamped
                // to 25 through 1000 and then truncated to a whole number.
                double newWidth = _resizeSaveWidth + offsetX;
                NumberUtil.MakeBetween(ref newWidth, 25d, 1000d);

                if (_columns[_resizeColumn].Width != newWidth)
                {
                    _columns[_resizeColumn].Width = (int)newWidth;
                }
                // Extent and range are recomputed at once and the viewer is told the scroll data
                // changed, so scroll bars follow the new total width during the drag.
                CalculateExtentAndVisibleRange();

                ScrollOwner.InvalidateScrollInfo();
                this.InvalidateMeasure();
                this.InvalidateArrange();
            }
        }
        //==================================================================================================
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Released on every button-up, which ends any resize capture taken in OnMouseDown.
            ReleaseMouseCapture();

            Point pt = e.GetPosition(this);
            int colEdgeIndex = GetColumnHeaderEdgeIndex(pt);
            int colHeaderIndex = GetColumnHeaderIndex(pt);
            if (e.ChangedButton == MouseButton.Left)
            {
                // Releasing after a resize only ends the drag; no sort, selection or click
                // callback runs.
                if (_resizeColumn > -1)
                {
                    _resizeColumn = -1;
                    _resizeStartX = 0;
                    _resizeSaveWidth = 0;
                }
                //__________________________________________________________________
                // Sort the Header
                else if (AllowColumnSorting && !_suppressColumnSorting && colHeaderIndex > -1 && colEdgeIndex == -1)
                {
                    //set all columns that are not this one, to null
                    //set this column's direction.
                    ListViewColumn currentSortColumn = this.Columns[colHeaderIndex];
                    // Only one column may carry a sort direction, because SortColumn uses
                    // SingleOrDefault, which throws when more than one matches; the old column is
                    // cleared before the clicked one is set.
                    var oldSortColumn = this.SortColumn;
                    if (oldSortColumn != null && !Object.ReferenceEquals(oldSortColumn, currentSortColumn))
                    {
                        oldSortColumn.SortDirection = null;
                    }

                    var currSortDir = currentSortColumn.SortDirection;
                    // Clicks cycle the clicked column through ascending and descending; an
                    // unsorted column starts at ascending.
                    if (currSortDir == null)
                    {
                        currentSortColumn.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    }
                    else
                    {
                        currentSortColumn.SortDirection =
                            currSortDir == System.ComponentModel.ListSortDirection.Ascending
                            ? System.ComponentModel.ListSortDirection.Descending
                            : System.ComponentModel.ListSortDirection.Ascending;
                    }
                    Sort(currentSortColumn);
                }
                //__________________________________________________________________
                // Otherwise it is clicking somewhere in the control
                else
                {
                    // A plain mouse-up selects the row; a click on an image slot calls
                    // ImageClickCallback with the active row and slot and returns early, skipping
                    // ItemClickCallback.
                    if (!_isDoubleClickHandled)
                    {
                        SelectItemAtPoint(pt, KeepSelectionWithin);
                        int imageIndex = GetImageIndexByLocation(pt.X);
                        if (imageIndex > -1 && ImageClickCallback != null)
                        {
                            ImageClickCallback(ActiveIndex, imageIndex);
                            // The early return repeats the end-of-handler resets so sorting and
                            // dragging state do not leak into the next click.
                            _suppressColumnSorting = false;
                            _ptStartMove = null;
                            base.OnMouseUp(e);
                            return;
                        }
                        ItemClickCallback?.Invoke(ActiveIndex);
                    }
                }
                // Cleared after every left mouse-up, so a header-edge double-click blocks only the
                // one sort that its own second click would cause.
                _suppressColumnSorting = false;
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                // A right-click selects the row under the pointer and raises ItemClickCallback
                // before any context menu opens.
                SelectItemAtPoint(pt, KeepSelectionWithin);
                ItemClickCallback?.Invoke(ActiveIndex);

                // A context menu opens only when the active row is also in SelectedItems; the
                // fixed ItemContextMenu wins over the per-row callback.
                if (ActiveIndex > -1 && SelectedItems.Contains(this.ActiveItem))
                {
                    //Determine what context menu we should use.
                    var menu = this.ItemContextMenu ?? this.GetItemContextMenuCallback?.Invoke(ActiveIndex);
                    if (menu != null)
                    {
                        menu.IsOpen = true;
                    }
                }
            }
            // Any pending drag start point is dropped on every button release.
            _ptStartMove = null;
            base.OnMouseUp(e);
        }
        //==================================================================================================
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Leaving the control closes the tooltip and clears the hover highlight, repainting
            // only if a row was highlighted.
            CloseToolTip();
            if (_hoveredIndex > -1)
            {
                _hoveredIndex = -1;
                InvalidateVisual();
            }
            base.OnMouseLeave(e);
        }
        //==================================================================================================
        public bool EnsureVisible(int index, bool tryCenter)
        {
            bool returnValue = false;
            // Returns true when it asked for a scroll, false when the row was already in range,
            // the index is -1 or the viewport has no height; callers repaint themselves on false,
            // since a scroll repaints through SetScrollOffset when the offset changes.
            if (ViewportHeight > 0 && index != -1)
            {
                if (index < _firstVisibleItem)
                {
                    int dgaltaViaCenter = 0;
                    if (tryCenter)
                    {
                        //for an odd vis items, 15, will produce 7 as the midpoint, i.e. 7
                        //for an even vis items, 14, will also produce 7 as the midpoint, i.e. +7
                        dgaltaViaCenter = _visibleItemCount / 2;

                        if (index - dgaltaViaCenter < 0)
                        {
                            dgaltaViaCenter = index;
                        }
                    }

                    // The header height is added and subtracted again, so the offset is (index -
                    // dgaltaViaCenter) * ItemHeight. Example: index 3, row 20, not centered:
                    // offset 60, placing row 3 right below the header; centered with 10 visible
                    // rows, index 12 gives offset 140, putting row 12 five rows below the top row.
                    double newOffsetY = (index - dgaltaViaCenter) * ItemHeight;
                    newOffsetY = newOffsetY + ActualHeaderHeight;
                    SetVerticalOffset(newOffsetY - ActualHeaderHeight);
                    returnValue = true;
                }
                else if (index > _lastVisibleItem)
                {
                    // A delta of 1 places the bottom of the target row at the viewport's bottom
                    // edge.
                    int dgaltaViaCenter = 1;
                    if (tryCenter)
                    {
                        //for an odd vis items, 15, will produce 7 as the midpoint, i.e. 7
                        //for an even vis items, 14, will also produce 7 as the midpoint, i.e. +7
                        dgaltaViaCenter = _visibleItemCount / 2;

                        // The same limit at the bottom: the delta never points more than one row
                        // past the last item, so the target row ends up as low as the content allows.
                        if (index + dgaltaViaCenter > ItemCount)
                        {
                            dgaltaViaCenter = ItemCount - index;
                        }
                    }

                    // Example: index 20, row 20, header 20, viewport 220: (21 * 20) + 20 - 220 + 1
                    // = 221, so row 20 is drawn from y 199 to 219. Centered with 10 visible rows
                    // and 22 items, the delta drops from 5 to 22 - 20 = 2.
                    double newOffsetY = (index + dgaltaViaCenter) * this.ItemHeight;
                    newOffsetY = newOffsetY + this.ActualHeaderHeight;
                    SetVerticalOffset(newOffsetY - ViewportHeight + 1);
                    returnValue = true;
                }
            }
            return returnValue;
        }
        //==================================================================================================
        public double HeaderHeight
        {
            get
            {
                // Reports 0 while headers are hidden, but the stored height is kept and comes back
                // when headers are shown again.
                if (!_showColumnHeaders) return 0;
                return _headerHeight;
            }
            set
            {
                _headerHeight = value;
                CalculateExtentAndVisibleRange();
            }
        }
        //==================================================================================================
        private double ActualHeaderHeight
        {
            // The height every layout and hit-test calculation subtracts for the header: 0 while
            // headers are hidden.
            get
            {
                if (!_showColumnHeaders) return 0;
                return _headerHeight;
            }
        }
        //==================================================================================================
        public bool ShowColumnHeaders
        {
            get => _showColumnHeaders;
            set
            {
                // Showing or hiding headers moves every row by the header height, so extent and
                // visible range are recomputed.
                _showColumnHeaders = value;
                CalculateExtentAndVisibleRange();
            }
        }
        //==================================================================================================
        public bool AllowMultiSelect { get; set; } = false;
        /// <summary>
        /// In hover mode, pointer movement and mouse wheel scrolling select the row under the
        /// pointer.
        /// </summary>
        public MouseSelectionMode MouseSelectionMode { get; set; }
        /// <summary>
        /// When set, hit tests outside the visible rows snap to the first or last visible row
        /// instead of returning -1, so clicks or hovering there still select a row.
        /// </summary>
        public bool KeepSelectionWithin { get; set; } = false;
        //==================================================================================================
        public bool ChangeActiveIndex(int value)
        {
            // Setting the same index returns false without consulting the callback; a veto from
            // SelectionChangingCallback leaves ActiveIndex unchanged and also returns false.
            if (ActiveIndex == value)
            {
                return false;
            }
            //If the callback returns false, then return false
            if (SelectionChangingCallback != null && !SelectionChangingCallback(value))
            {
                return false;
            }
            //otherwise change the value
            ActiveIndex = value;
            return true;
        }
        //==================================================================================================
        public object ActiveItem
        {
            get
            {
                if (ActiveIndex == -1)
                {
                    return null;
                }
                return ItemsSource[ActiveIndex];
            }
            set
            {
                if (value != null)
                {
                    // An item not in ItemsSource leaves ActiveIndex at -1 but is still added to
                    // SelectedItems.
                    this.ActiveIndex = ItemsSource.IndexOf(value); //this could be -1
                    //Make sure when we set this value, that its also selected

                    if (!this.SelectedItems.Contains(value))
                    {
                        this.SelectedItems.Add(value);
                    }
                }
                else
                {
                    // Setting null clears the whole selection, not just the active row; either
                    // branch raises SelectionChangedCallback.
                    this.SelectedItems.Clear();
                    this.ActiveIndex = -1;
                }

                SelectionChangedCallback?.Invoke();
            }
        }
        //==================================================================================================
        private bool IsItemHovered(int index)
        {
            // Hover is shown only while the control has keyboard focus and the index is a valid
            // row.
            return this.IsKeyboardFocusWithin && NumberUtil.IsBetween(index, 0, this.ItemCount - 1) && index == _hoveredIndex;
        }
        //==================================================================================================
        public bool IsActiveItemHovered()
        {
            if (this.ActiveIndex == -1)
            {
                return false;
            }
            return IsItemHovered(this.ActiveIndex);
        }
        //==================================================================================================
        private void HoverItemAtPoint(Point pt)
        {
            // Hover hit testing ignores KeepSelectionWithin and rejects points to the right of the
            // last column; a repaint runs only when the hovered row changes.
            int index = GetItemIndexByLocation(pt, false, false);
            if (index != _hoveredIndex)
            {
                _hoveredIndex = index;
                Refresh();
            }
        }
        //==================================================================================================
        public void SelectItemAtMousePointer()
        {
            // Reads the current mouse position itself, so it can be called from outside mouse
            // events, and never snaps to the edge rows.
            Point pt = Mouse.GetPosition(this);
            SelectItemAtPoint(pt, false);
        }
        //==================================================================================================
        private bool SelectItemAtPoint(Point pt, bool keepSelectionWithin)
        {
            // Points over the header row select nothing and return false, leaving the current
            // selection alone.
            if (pt.Y < this.ActualHeaderHeight)
            {
                return false;
            }
            // A point below the last row gives -1, which clears the selection unless Ctrl or Shift
            // is held or KeepSelectionWithin snaps it to a row.
            int newActiveIndex = GetItemIndexByLocation(pt, keepSelectionWithin, true);            
            return SelectItem(newActiveIndex, pt);
        }
        //==================================================================================================
        private bool SelectItem(int newActiveIndex, Point? pt, bool toggle = false)
        {
            bool refreshNeeded = false;
            bool isControlDown = Keyboard.Modifiers == ModifierKeys.Control;
            // Modifier tests use equality, so Shift alone or Ctrl alone select the range or toggle
            // behavior; any combination falls through to a plain click.
            bool isShiftDown = Keyboard.Modifiers == ModifierKeys.Shift;
            //===================================================================
            // CLEAR ALL SELECTIONS
            //===================================================================
            if (newActiveIndex == -1)
            {
                // A click on empty space with Ctrl or Shift held keeps the current selection.
                if (isControlDown || isShiftDown) return false;

                // The active index changes first, through the veto callback, so a refused change
                // leaves both ActiveIndex and SelectedItems untouched.
                if (ActiveIndex != newActiveIndex && !ChangeActiveIndex(newActiveIndex))
                {
                    return false;
                }

                this.SelectedItems.Clear();
                refreshNeeded = true;
                _selectionStartIndex = -1;
            }
            //===================================================================
            // SELECT BY INDEX
            //===================================================================
            else
            {
                if (ActiveIndex != newActiveIndex && !ChangeActiveIndex(newActiveIndex))
                {
                    return false;
                }

                object newActiveItem = _itemsSource[newActiveIndex];
                // True when checkboxes are on and the row callback does not return false; a
                // missing callback counts as allowing a checkbox.
                bool canHaveCheckboxes = HasCheckBoxes && ItemHasCheckBoxCallback?.Invoke(newActiveIndex) != false;
                //__________________________________________________
                // Deal with shift key (select a range of items)
                if (isShiftDown && (HasCheckBoxes || AllowMultiSelect))
                {
                    // A shift range replaces the whole selection with every row from the anchor to
                    // the clicked row. Example: anchor 7, shift-click row 4: the rows are swapped
                    // to 4..7 and those four items are selected; without an anchor, or on a row
                    // without a checkbox, only the clicked item is selected.
                    this.SelectedItems.Clear();
                    if (_selectionStartIndex > -1 && (canHaveCheckboxes || !HasCheckBoxes))
                    {
                        int i1 = _selectionStartIndex, i2 = newActiveIndex;
                        if (i1 > i2)
                        {
                            HelperUtil.Swap(ref i1, ref i2);
                        }
                        for (int i = i1; i <= i2; i++)
                        {
                            this.SelectedItems.Add(ItemsSource[i]);
                        }
                    }
                    else
                    {
                        this.SelectedItems.Add(ItemsSource[newActiveIndex]); //no checkbox or no range start, you just add it
                    }
                    refreshNeeded = true;
                }
                //__________________________________________________
                // Deal with control key (toggle selection of a single item)
                else if (isControlDown && this.AllowMultiSelect)
                {
                    // Ctrl toggles only in multi-select mode; in checkbox-only mode a ctrl-click
                    // falls through to the plain-click branch.
                    if (this.SelectedItems.Contains(newActiveItem))
                    {
                        this.SelectedItems.Remove(newActiveItem);
                    }
                    else
                    {
                        this.SelectedItems.Add(newActiveItem);
                    }
                    refreshNeeded = true;
                }
                else
                {
                    //__________________________________________________
                    // Deal with ordinary click (clear all other selected items and select this one)
                    if (!(canHaveCheckboxes && pt != null && LocationBelongsToCheckBox(pt.Value.X, pt.Value.Y, newActiveIndex))
                        && !toggle)
                    {
                        // A plain click replaces the selection with this item; a click inside the
                        // row's checkbox area, or a Space press, instead toggles it, leaving other
                        // selected items in place.
                        this.SelectedItems.Clear();
                        this.SelectedItems.Add(newActiveItem);
                    }
                    else
                    {
                        //__________________________________________________
                        // Deal with clicking a checkbox or toggling
                        if (SelectedItems.Contains(newActiveItem))
                        {
                            this.SelectedItems.Remove(newActiveItem);
                        }
                        else
                        {
                            this.SelectedItems.Add(newActiveItem);
                        }
                    }
                    // Both plain clicks and toggles move the shift-range anchor to this row.
                    _selectionStartIndex = newActiveIndex;
                    refreshNeeded = true;
                }
            }
            //__________________________________________________
            // Refresh and update
            if (refreshNeeded)
            {
                // Every successful selection change brings the active row into view, repaints when
                // no scroll happens and raises SelectionChangedCallback.
                if (!EnsureVisible(ActiveIndex, false))
                {
                    Refresh();
                }
                this.SelectionChangedCallback?.Invoke();
            }
            return true;

        }
        //==================================================================================================
        public void SelectAll()
        {
            // Works on a null ItemsSource by iterating an empty array; the first row becomes
            // active only when nothing was active and items exist.
            SelectedItems.Clear();
            
            foreach (var itm in this.ItemsSource ?? Array.Empty<object>())
            {
                SelectedItems.Add(itm);
            }

            if (ActiveIndex == -1 && SelectedItems.Any())
            {
                ActiveIndex = 0;
            }

            Refresh();
            this.SelectionChangedCallback?.Invoke();
        }
        //==================================================================================================
        public void UnselectAll(bool refresh = true)
        {
            // Passing refresh=false lets a caller batch further changes before one repaint;
            // SelectionChangedCallback fires either way.
            this.SelectedItems.Clear();
            this.ActiveIndex = -1;
            if (refresh)
            {
                Refresh();
            }
            this.SelectionChangedCallback?.Invoke();
        }

        //==================================================================================================
        public void AddItem(object item, bool select, bool unselectAll, bool makeActive, bool update)
        {
            // Nothing happens for a null item or a missing source. The item is appended and the
            // list re-sorted by the current sort column, so makeActive looks the item's index up
            // after sorting.
            bool hasItemsSource = ItemsSource != null;
            bool hasItem = item != null;
            if (hasItemsSource && hasItem)
            {
                ItemsSource.Add(item);
                Sort();

                if (unselectAll)
                {
                    SelectedItems.Clear();
                }

                bool didSelect = false;
                if (select && !SelectedItems.Contains(item))
                {
                    SelectedItems.Add(item);
                    didSelect = true;
                }

                if (makeActive)
                {
                    // ActiveIndex is set directly here, skipping SelectionChangingCallback.
                    ActiveIndex = ItemsSource.IndexOf(item);
                }

                if (update)
                {
                    // With update set, the range is recomputed and the active row scrolled into
                    // view, with a repaint if no scroll was needed.
                    Update(false);

                    if (!EnsureVisible(ActiveIndex, false))
                    {
                        Refresh();
                    }
                }
                // The anchor goes back to 0, and SelectionChangedCallback fires only when this
                // call added the item to the selection, not when unselectAll merely cleared it.
                this._selectionStartIndex = 0;
                if (didSelect) this.SelectionChangedCallback?.Invoke();
            }
        }
        //==================================================================================================
        public void RemoveItem(object item, bool update)
        {
            bool hasItemsSource = ItemsSource != null;
            bool hasItem = item != null;
            bool hasIndex = (ItemsSource?.IndexOf(item) ?? -1) > -1;
            if (hasItemsSource && hasItem && hasIndex)
            {
                // The active item is captured before removal so its new index can be looked up
                // afterwards; assigning it through ActiveItem also re-adds it to SelectedItems and
                // raises SelectionChangedCallback.
                var origActiveItem = ActiveItem;
                ItemsSource.Remove(item);

                bool didSelect = false;
                if (SelectedItems.Contains(item))
                {
                    SelectedItems.Remove(item);
                    didSelect = true;
                }

                //Active item when it exists, must exist in this.ItemsSource.
                ActiveItem = (origActiveItem == item ? null : origActiveItem);
                if (update) Update(true);
                this._selectionStartIndex = 0;
                if (didSelect) this.SelectionChangedCallback?.Invoke();
            }
        }
        //==================================================================================================
        public void ReplaceItem(object oldItem, object newItem, bool refresh)
        {
            bool hasItemsSource = ItemsSource != null;
            bool hasItems = (oldItem != null && newItem != null);
            if (hasItemsSource && hasItems)
            {
                // The new item takes the old item's index, and its selection state carries over;
                // ActiveIndex is left as it is because the position did not change.
                int index = ItemsSource.IndexOf(oldItem);
                if (index > -1)
                {
                    ItemsSource.Remove(oldItem);
                    ItemsSource.Insert(index, newItem);

                    if (SelectedItems.Contains(oldItem))
                    {
                        SelectedItems.Remove(oldItem);
                        SelectedItems.Add(newItem);

                        //ChangeActiveIndex(ItemsSource.IndexOf(newItem)) should not be called,
                        //because the value that we would set it to (listview.selecteditem), 
                        //might be different than itemsource's selected item.  And what would 
                        //happen is an exception would occur
                    }

                    if (refresh)
                    {
                        Refresh();
                    }
                }
            }
        }
        //==================================================================================================
        private void FitColumn(int col)
        {
            // A width of 0, returned when there is no item source, leaves the column unchanged.
            double fitWidth = GetColumnFitWidth(col);
            if (fitWidth > 0) _columns[col].Width = fitWidth;
            Refresh();
        }
        //==================================================================================================
        public double GetColumnFitWidth(int col, double limitWidth = 0)
        {
            // Measures the bold header text, when headers show, and every item's text, not only
            // the visible ones, each with twice TextMargin added and the image area added in
            // column 0; the widest result is clamped to 25 through 1000 and then capped by
            // limitWidth when positive. Example: widest cell 80 px, margin 2: 84.
            double leeway = this.TextMargin * 2;
            if (_itemsSource == null) return 0;

            //Start with column header measurement, if headers are set to show
            double max = 0;
            if (ShowColumnHeaders)
            {
                max = WpfUtil.FormatText(_columns[col].Name, this.FontName, this.FontSize, true, _itemTextBrush).Width + leeway;
            }

            //account for imagecount if we are looking at column[0] only
            var imgWidth = col == 0 ? ((this.ImageCount * this.ImageSize) + this.BeforeImageMargin + this.AfterImageMargin) : 0;
            //Now look at each cell item
            for (int i = 0; i <= _itemsSource.Count - 1; i++)
            {
                double width = WpfUtil.FormatText(this.GetCellText(i, col), this.FontName, this.FontSize, false, _itemTextBrush).Width + leeway + imgWidth;
                if (width > max)
                {
                    max = width;
                }
            }
            double w = max;

            NumberUtil.MakeBetween(ref w, 25d, 1000d);
            if (limitWidth > 0 && w > limitWidth)
            {
                w = limitWidth;
            }
            return w;
        }
        //==================================================================================================
        public bool AllowColumnSorting { get; set; } = false;
        public void Sort()
        {
            // Re-applies the current column's direction; with no sorted column nothing happens.
            Sort(SortColumn);
        }
        private void Sort(ListViewColumn column)
        {
            if (ItemsSource == null)
            {
                return;
            }

            //Now, checking for column sorting
            if (column != null)
            {
                // A column without a direction is not sorted; the before and after callbacks run
                // only around an actual sort.
                if (column.SortDirection != null)
                {
                    BeforeSortCallback?.Invoke();
                    object currentActiveItem = ActiveItem;
                    // FallbackSortPropertyName decides order between items that compare equal on
                    // the column's property.
                    var comparer = new FastObjectComparer(
                        column.PropertyName,
                        _propertyGetter,
                        column.SortDirection == System.ComponentModel.ListSortDirection.Descending,
                        FallbackSortPropertyName);
                    // ArrayList.Adapter wraps the IList without copying, so sorting the wrapper
                    // reorders ItemsSource itself.
                    var adaptedItemsSource = System.Collections.ArrayList.Adapter(ItemsSource);
                    adaptedItemsSource.Sort(comparer);

                    //Redetermine the active index after sorting.
                    if (currentActiveItem != null)
                    {
                        // The active item is found again by reference after sorting and scrolled
                        // into view; SelectedItems holds references, so it needs no update.
                        ActiveIndex = ItemsSource.IndexOf(currentActiveItem);
                        if (!EnsureVisible(ActiveIndex, false))
                        {
                            Refresh();
                        }
                    }
                    else
                    {
                        Refresh();
                    }
                    AfterSortCallback?.Invoke();
                }
            }
        }
        //==================================================================================================
        //Utilized externally
        public ListViewColumn SortColumn
        {
            get
            {
                // SingleOrDefault returns null when no column is sorted and throws if more than
                // one is, so code that sets SortDirection must keep it to one column.
                return _columns.SingleOrDefault(obj => obj.SortDirection != null);
            }
        }
        //==================================================================================================
        //Utilized externally
        public bool CanMoveUp => (SelectedItems.Count == 1 && ActiveIndex > 0);
        //==================================================================================================
        //Utilized externally
        public bool CanMoveDown => (SelectedItems.Count == 1 && ActiveIndex < ItemsSource.Count - 1);
        //==================================================================================================
        //Utilized externally
        public void MoveUp()
        {
            // Moving is allowed only with exactly one selected item, and the move uses the active
            // item's position; ActiveItem then re-locates it at its new index.
            if (!CanMoveUp) return;
            var item = ActiveItem;
            int index = ItemsSource.IndexOf(item);
            ItemsSource.Remove(item);
            ItemsSource.Insert(index - 1, item);
            ActiveItem = item;
            // A manual reorder no longer matches any sort order, so all sort directions are
            // cleared and the header arrows disappear.
            ResetSort();
            Refresh();
        }
        //==================================================================================================
        //Utilized externally
        public void MoveDown()
        {
            if (!CanMoveDown) return;
            var item = ActiveItem;
            int index = ItemsSource.IndexOf(item);
            ItemsSource.Remove(item);
            ItemsSource.Insert(index + 1, item);
            ActiveItem = item;
            ResetSort();
            Refresh();
        }
        //==================================================================================================
        private void textCompositionManager_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Each text input event is searched on its own, so typing two characters quickly
            // searches for the second character, not for both together.
            Find(e.Text);
            e.Handled = true;
        }
        //==================================================================================================
        private void Find(string text)
        {
            if (string.IsNullOrEmpty(SearchPropertyName)) return;

            // The search starts after the active row and wraps to the rows before it. Example:
            // active row 5 of 10: rows 6..9 first, then rows 0..4; the active row itself is never
            // matched again.
            int fromIndex = ActiveIndex == -1 ? 0 : ActiveIndex + 1;
            if (!FindInternal(text, fromIndex, ItemCount - 1))
            {
                if (ActiveIndex > -1)
                {
                    FindInternal(text, 0, ActiveIndex - 1);
                }
            }
        }
        //==================================================================================================
        private bool FindInternal(string text, int from, int to)
        {
            // The first row whose SearchPropertyName value starts with the text, ignoring case,
            // becomes active and is scrolled into view; SelectedItems and the selection callbacks
            // are left unchanged.
            for (int i = from; i <= to; i++)
            {
                object value = GetPropertyValue(i, SearchPropertyName);
                if (value != null)
                {
                    if (StringUtil.StringStartsWithCaseInsensitive(value.ToString(), text))
                    {
                        ActiveIndex = i;
                        if (!EnsureVisible(ActiveIndex, false))
                        {
                            Refresh();
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        //==================================================================================================
        public int VisibleItemCount => _visibleItemCount;
        public int VisibleColumnCount => _visibleColumnCount;
        public int FirstVisibleItem => _firstVisibleItem;
        public int LastVisibleItem => _lastVisibleItem;
        public int FirstVisibleColumn => _firstVisibleColumn;
        public int LastVisibleColumn => _lastVisibleColumn;

        #region IScrollInfo Implementation
        //==================================================================================================
        protected override Size MeasureOverride(Size availableSize)
        {
            // The available size becomes the viewport, and offsets are pulled back inside the new
            // extent. Example: extent 1020, viewport 220, VerticalOffset 900: 900 + 220 reaches
            // 1020, so the offset becomes 800.
            _viewport = availableSize;

            CalculateExtent();

            //Keep the horizontal offset within the content extent
            double w = ViewportWidth;
            if (w >= _extent.Width)
            {
                this.SetHorizontalOffset(0);
            }
            else if ((HorizontalOffset + w >= _extent.Width))
            {
                SetHorizontalOffset(_extent.Width - w);
            }
            
            //Keep the vertical offset within the content extent
            double h = ViewportHeight;
            if (h >= _extent.Height)
            {
                this.SetVerticalOffset(0);
            }
            else if ((VerticalOffset + h >= _extent.Height))
            {
                SetVerticalOffset(_extent.Height - ViewportHeight);
            }

            //Derive visible ranges
            CalculateVisibleRange();

            // Canvas measuring returns a zero desired size regardless of the items, so the owning
            // viewer decides the size.
            return base.MeasureOverride(availableSize);
        }
        //==================================================================================================
        protected override Size ArrangeOverride(Size finalSize)
        {
            // After arrangement the extent and range are recomputed and the viewer is told to
            // re-read extent, viewport and offsets for its scroll bars.
            CalculateExtentAndVisibleRange();
            ScrollOwner.InvalidateScrollInfo();
            return base.ArrangeOverride(finalSize);
        }
        //==================================================================================================
        public void SetHorizontalOffset(double offsetX)
        {
            SetScrollOffset(offsetX, _offset.Y);
        }
        //==================================================================================================
        public void SetVerticalOffset(double offsetY)
        {
            SetScrollOffset(_offset.X, offsetY);
        }
        //==================================================================================================
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Returns the rectangle unchanged without scrolling; rows are brought into view
            // through EnsureVisible instead.
            return rectangle;
        }
        //==================================================================================================
        public bool CanVerticallyScroll { get; set; } = false;
        public bool CanHorizontallyScroll { get; set; } = false;
        public double ExtentWidth => _extent.Width;
        public double ExtentHeight => _extent.Height;
        public double ViewportWidth => _viewport.Width;
        public double ViewportHeight => _viewport.Height;
        public double HorizontalOffset => _offset.X;
        public double VerticalOffset => _offset.Y;
        public ScrollViewer ScrollOwner { get; set; }
        public void LineDown()
        {
            // Line scrolling moves one row height vertically and a fixed 10 px horizontally;
            // SetScrollOffset clamps the result.
            SetVerticalOffset(VerticalOffset + ItemHeight);
        }
        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - HorizontalLineScrollAmount);
        }
        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + HorizontalLineScrollAmount);
        }
        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - this.ItemHeight);
        }
        public void MouseWheelDown()
        {
            // The wheel moves six rows, and in hover mode reselects under the pointer because the
            // row beneath it has changed.
            SetVerticalOffset(VerticalOffset + ItemHeight * MouseWheelScrollRowCount);
            Point pt = Mouse.GetPosition(this);
            if (MouseSelectionMode == MouseSelectionMode.Hover)
            {
                SelectItemAtPoint(pt, KeepSelectionWithin);
            }
        }
        public void MouseWheelLeft()
        {
            // Horizontal wheel scrolling moves a fixed 30 px per notch.
            SetHorizontalOffset(HorizontalOffset - 30);
        }
        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + 30);
        }
        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - (ItemHeight * MouseWheelScrollRowCount));
            Point pt = Mouse.GetPosition(this);
            if (MouseSelectionMode == MouseSelectionMode.Hover)
            {
                SelectItemAtPoint(pt, KeepSelectionWithin);
            }
        }
        public void PageDown()
        {
            // Page scrolling moves one viewport, header included, so a page down moves the rows a
            // header height further than the visible row area.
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
        //==================================================================================================
        public double GetTotalWidthOfColumns()
        {
            // The total is the content width used for the extent, the header rect and row rects.
            double w = 0.0;
            for (int i = 0; i <= _columns.Count - 1; i++)
            {
                w += _columns[i].Width;
            }
            return w;
        }
        //==================================================================================================
        public double GetColumnLocationByIndex(int index)
        {
            // Sums the widths of the columns before index. Example: widths 100, 80 and 120: index
            // 2 starts at 180.
            double w = 0;
            for (int i = 0; i <= index; i++)
            {
                if (i == index)
                {
                    return w;
                }
                w += _columns[i].Width;
            }
            return w;
        }
        //==================================================================================================
        public int GetColumnIndexByLocation(double x, bool returnFirstOrLastIndexIfNotWithin = false)
        {
            // Works in content coordinates. Example: widths 100, 80 and 120: x 150 gives column 1;
            // x 400 gives -1, or column 2 with the flag set; a negative x gives -1, or column 0
            // with the flag set.
            int index = -1;
            if (x < 0)
            {
                if (returnFirstOrLastIndexIfNotWithin)
                {
                    index = 0;
                }
                return index;
            }

            double xprev = 0;
            for (int i = 0; i <= _columns.Count - 1; i++)
            {
                double xnext = xprev + _columns[i].Width;
                if (NumberUtil.IsBetween(x, xprev, xnext))
                {
                    index = i;
                    break;
                }
                xprev = xnext;
            }

            if (index == -1 && returnFirstOrLastIndexIfNotWithin)
            {
                index = _columns.Count - 1;
            }

            return index;
        }
        //==================================================================================================
        public int GetColumnIndexByEdgeLocation(double x, int resizeOffset = 3)
        {
            // Matches a point within resizeOffset pixels of a column's right edge, in content
            // coordinates. Example: widths 100 and 80: x 178 lies within 3 of 180, so column 1 is
            // returned; edge checks start from the first column.
            int index = -1;
            if (x >= 0)
            {
                double w = 0;
                for (int i = 0; i <= _columns.Count - 1; i++)
                {
                    w += _columns[i].Width;
                    if (NumberUtil.IsBetween(x, w - resizeOffset, w + resizeOffset))
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
        //-------------------------------------------------------------------------------------
        // Return -1 if mouse not over the header row, or the column index when mouse is over the edge in the header
        private int GetColumnHeaderEdgeIndex(Point pt)
        {
            if (!IsPointOverColumnHeaderRow(pt))
            {
                return -1;
            }
            // Screen x is converted to content x before the edge test, so resize edges follow
            // horizontal scrolling.
            return GetColumnIndexByEdgeLocation(pt.X + HorizontalOffset);
        }
        //-------------------------------------------------------------------------------------
        // Return -1 if mouse not over the header row, or the column index when mouse is over the header
        private int GetColumnHeaderIndex(Point pt)
        {
            if (!IsPointOverColumnHeaderRow(pt))
            {
                return -1;
            }
            return GetColumnIndexByLocation(pt.X + HorizontalOffset, false);
        }
        //-------------------------------------------------------------------------------------
        // Return true if mouse is over the header row
        private bool IsPointOverColumnHeaderRow(Point pt)
        {
            // Uses the header's displayed height, so with headers hidden this matches only the y
            // range from 0 to 0.
            return NumberUtil.IsBetween(pt.Y, 0, ActualHeaderHeight);
        }
        //-------------------------------------------------------------------------------------
        private int GetItemIndexByLocation(Point pt, bool keepSelectionWithin, bool allowToTheRightOfLastColumn = true)
        {
            // Converts screen y to a row index. Example: y 45, offset 0, header 20, row 20:
            // ceiling(25 / 20) - 1 = 1; a y of exactly 40 gives row 0, so boundaries belong to the
            // row above. Results outside the visible range become -1, or snap to the nearest
            // visible row with keepSelectionWithin.
            int index = (int)Math.Ceiling((pt.Y + VerticalOffset - ActualHeaderHeight) / ItemHeight) - 1;
            if (index < _firstVisibleItem)
                index = keepSelectionWithin ? _firstVisibleItem : -1;
            if (index > _lastVisibleItem)
                index = keepSelectionWithin ? _lastVisibleItem : -1;

            if (!allowToTheRightOfLastColumn && pt.X > _extent.Width - HorizontalOffset)
            {
                return -1;
            }
            return index;
        }
        //-------------------------------------------------------------------------------------
        private int GetImageIndexByLocation(double x)
        {
            if (ImageCount > 0)
            {
                // Divides content x by the image size. Example: x 20, no scroll, size 16:
                // ceiling(1.25) - 1 = 1; only results from 0 to ImageCount - 1 count as an image.
                int index = (int)Math.Ceiling((x + HorizontalOffset) / ImageSize) - 1;
                if (NumberUtil.IsBetween(index, 0, ImageCount - 1))
                {
                    return index;
                }
            }
            return -1;
        }
        //-------------------------------------------------------------------------------------
        private Rect GetHeaderRect()
        {
            // The header spans the full content width at y 0, fixed while rows scroll under it.
            return new Rect(0, 0, _extent.Width, ActualHeaderHeight);
        }
        //-------------------------------------------------------------------------------------
        private Rect GetItemRect(int index)
        {
            // Example: row 3, row height 20, header 20, offset 50: y = 60 + 20 - 50 = 30.
            double y = index * ItemHeight + ActualHeaderHeight - VerticalOffset;
            return new Rect(0, y, _extent.Width, ItemHeight);
        }
        //-------------------------------------------------------------------------------------
        private Rect GetBorderRect(Rect rect)
        {
            Rect r = rect;
            // Shrinking by half a pixel on each side keeps the 1 px dashed border inside the row,
            // centered on its edge pixels.
            r.Inflate(-.5, -.5);
            return r;
        }
        //-------------------------------------------------------------------------------------
        public Color ItemBackColor
        {
            get => _itemBackColor;
            set
            {
                // Each color setter replaces the cached brush with a new frozen SolidColorBrush;
                // frozen brushes cannot be modified, and the change shows at the next repaint.
                _itemBackColor = value;
                _itemBackBrush = new SolidColorBrush(_itemBackColor);
                _itemBackBrush.Freeze();
            }
        }
        //-------------------------------------------------------------------------------------
        public Color ItemTextColor
        {
            get => _itemTextColor;
            set
            {
                _itemTextColor = value;
                _itemTextBrush = new SolidColorBrush(_itemTextColor);
                _itemTextBrush.Freeze();
            }
        }
        //-------------------------------------------------------------------------------------
        public Color SelectedBackColor
        {
            get => _selectedBackColor;
            set
            {
                _selectedBackColor = value;
                _selectedBackBrush = new SolidColorBrush(_selectedBackColor);
                _selectedBackBrush.Freeze();
            }
        }
        //-------------------------------------------------------------------------------------
        public Color InactiveSelectedBackColor
        {
            get => _inactiveSelectedBackColor;
            set
            {
                _inactiveSelectedBackColor = value;
                _inactiveSelectedBackBrush = new SolidColorBrush(_inactiveSelectedBackColor);
                _inactiveSelectedBackBrush.Freeze();
            }
        }
        //-------------------------------------------------------------------------------------
        public Color HoveredBackColor
        {
            get => _hoveredBackColor;
            set
            {
                _hoveredBackColor = value;
                _hoveredBackBrush = new SolidColorBrush(_hoveredBackColor);
                _hoveredBackBrush.Freeze();
            }
        }
        //-------------------------------------------------------------------------------------
        public Color SelectedTextColor
        {
            get => _selectedTextColor;
            set
            {
                _selectedTextColor = value;
                _selectedTextBrush = new SolidColorBrush(_selectedTextColor);
                _selectedTextBrush.Freeze();
            }
        }
        //-------------------------------------------------------------------------------------
        public Color SeparatorColor
        {
            get => _separatorColor;
            set
            {
                _separatorColor = value;
                _separatorBrush = new SolidColorBrush(_separatorColor);
                _separatorBrush.Freeze();

                // The separator and divider setters also rebuild their 1 px pen from the new
                // brush, so the pen never keeps an old color.
                _separatorPen = new Pen(_separatorBrush, 1);
                _separatorPen.Freeze();
            }
        }
        //-------------------------------------------------------------------------------------
        public Color HeaderDividerColor
        {
            get => _headerDividerColor;
            set
            {
                _headerDividerColor = value;
                _headerDividerBrush = new SolidColorBrush(_headerDividerColor);
                _headerDividerBrush.Freeze();

                _headerDividerPen = new Pen(_headerDividerBrush, 1);
                _headerDividerPen.Freeze();
            }
        }
        //-------------------------------------------------------------------------------------
        public Color HeaderBackColor
        {
            get => _headerBackColor;
            set
            {
                _headerBackColor = value;
                _headerBackBrush = new SolidColorBrush(_headerBackColor);
                _headerBackBrush.Freeze();
            }
        }
        //-------------------------------------------------------------------------------------
        public Color HeaderTextColor
        {
            get => _headerTextColor;
            set
            {
                _headerTextColor = value;
                _headerTextBrush = new SolidColorBrush(_headerTextColor);
                _headerTextBrush.Freeze();
            }
        }
        //-------------------------------------------------------------------------------------
        public Pen SelectedBorderPen
        {
            get
            {
                // Built on first use from the SelectedBorderBrush resource, which FindResource
                // throws for if it cannot be found; dashes of 2 on, 2 off scale by the 1 px
                // thickness.
                if (_selectedBorderPen == null)
                {
                    _selectedBorderPen = new Pen((Brush)FindResource("SelectedBorderBrush"), 1);
                    _selectedBorderPen.DashCap = PenLineCap.Round;
                    _selectedBorderPen.DashStyle = new DashStyle(new DoubleCollection { 2, 2 }, 0);
                    _selectedBorderPen.Freeze();
                }
                return _selectedBorderPen;
            }
        }
        //-------------------------------------------------------------------------------------
        private void InitializeAppearance()
        {
            // All colors come from resources found from the control at construction time, and
            // FindResource throws if any key is missing; the selected text color starts equal to
            // the normal text color.
            Background = (Brush)FindResource("NormalBackgroundBrush");
            ItemBackColor = (Color)FindResource("NormalBackgroundColor");
            ItemTextColor = (Color)FindResource("ControlTextColor");
            SelectedBackColor = (Color)FindResource("SelectedBackgroundColor");
            SelectedTextColor = ItemTextColor;
            InactiveSelectedBackColor = (Color)FindResource("InactiveSelectedBackgroundColor");
            HoveredBackColor = (Color)FindResource("HoverBackgroundColor");
            SeparatorColor = (Color)FindResource("NormalBorderColor");
            HeaderBackColor = (Color)FindResource("HeaderBackgroundColor");
            HeaderTextColor = (Color)FindResource("ControlTextColor");
            HeaderDividerColor = (Color)FindResource("LightBorderColor");
            _glyphBrush = (Brush)FindResource("GlyphBrush");
            _glyphPen = new Pen(_glyphBrush, 1);
            _glyphPen.Freeze();

            // FontName is read only here for drawing; GetColumnFitWidth and ShowToolTip measure
            // with FontName directly, so a FontName assigned after construction reaches only those
            // measurements.
            _typeface = new Typeface(FontName);
        }
        //=====================================================================================================
        // checkboxes related code
        //=====================================================================================================
        public Func<int, bool> ItemHasCheckBoxCallback { get; set; }
        /// <summary>
        /// Checkboxes appear only in column 0, and SelectedItems holds their checked state.
        /// </summary>
        public bool HasCheckBoxes { get; set; } = false;
        //-------------------------------------------------------------------------------------
        private bool ColumnHasCheckBox(int col)
        {
            return col == 0 && HasCheckBoxes;
        }
        //-------------------------------------------------------------------------------------
        private bool ItemHasCheckBox(int itemIndex)
        {
            // Every row shows a checkbox unless ItemHasCheckBoxCallback returns false for it.
            return HasCheckBoxes && (ItemHasCheckBoxCallback == null || ItemHasCheckBoxCallback(itemIndex));
        }
        //-------------------------------------------------------------------------------------
        private void RenderCheckBox(DrawingContext dc, double x, double y, int itemIndex)
        {
            // The checked state is SelectedItems membership, so checking a box and selecting a row
            // are the same thing.
            bool hovered = IsItemHovered(itemIndex);
            object item = _itemsSource[itemIndex];
            bool selected = SelectedItems.Contains(item);

            // Render box (need to clone each time because geometry itself can be shared, but transform can't or it gets overwritten)
            Geometry borderClone = CheckBorderGeometry.Value.Clone();
            double yyy = Math.Floor((ItemHeight - borderClone.GetRenderBounds(null).Height) / 2);
            // The box outline is drawn only for hovered or checked rows, so unchecked boxes stay
            // invisible until the pointer is over the row.
            if (hovered || selected)
            {
                borderClone.Transform = new TranslateTransform(x + 5.5, y + yyy - 0.5);
                dc.DrawGeometry(null, _glyphPen, borderClone);
            }

            if (selected)
            {
                // Render checkmark
                Geometry checkMarkClone = CheckMarkGeometry.Value.Clone();
                double yyyy = yyy + 3;
                // The check mark is placed 3 px to the right of and 3 px below the box's top-left
                // corner.
                checkMarkClone.Transform = new TranslateTransform(x + 5.5 + 3, y + yyyy - 0.5);
                dc.DrawGeometry(_glyphBrush, _glyphPen, checkMarkClone);
            }
        }
        //-------------------------------------------------------------------------------------
        private bool LocationBelongsToCheckBox(double x, double y, int itemIndex)
        {
            if (itemIndex == -1 || !HasCheckBoxes)
            {
                return false;
            }

            // The click target is a 13 px square 4 px from the content's left edge, widened by 3
            // px on each side, compared in content coordinates. Example: row 20, header 20, row
            // index 2: top = 20 + 40 + 3.5 = 63.5, so content y 60.5 through 79.5 counts.
            const double startX = 4.0;
            const double w = 13;
            const double h = 13;
            double top = ActualHeaderHeight + (ItemHeight * itemIndex) + ((ItemHeight - h) / 2);
            return
                NumberUtil.IsBetween(x + HorizontalOffset, startX - 3, startX + w + 3) &&
                NumberUtil.IsBetween(y + VerticalOffset, top - 3, top + h + 3);
        }
        //-------------------------------------------------------------------------------------
        private void ShowToolTip(Point pt)
        {
            // The row hit test rejects points right of the last column; when the row, column and
            // image slot are unchanged the method returns early, otherwise any open tooltip is
            // closed first.
            int row = GetItemIndexByLocation(pt, this.KeepSelectionWithin, false);
            int col = GetColumnIndexByLocation(pt.X + HorizontalOffset, false);
            int img = GetImageIndexByLocation(pt.X);

            // Don't process mouse movement next time unless the row or column of focus is different
            if (_toolTipRow == row && _toolTipColumn == col && _toolTipImageIndex == img) return;

            _toolTip.IsOpen = false;
            _toolTipRow = row;
            _toolTipColumn = col;
            _toolTipImageIndex = img;

            // With the pointer outside every column, the tooltip stays closed.
            if (_toolTipColumn == -1) return;

            //Mouse is over an image in a row
            if (_toolTipRow > -1 && img > -1 && GetImageToolTipCallback != null)
            {
                ImageSource imageSource = null;
                // The image is looked up again from the same source that rendering uses, so a
                // tooltip shows only over a slot that actually holds an image and only when the
                // callback returns non-empty text.
                if (GetImageCallback != null)
                {
                    ImageSource[] imageSources = GetImageCallback(row);
                    if (!CollectionUtil.IsListNullOrEmpty(imageSources))
                        imageSource = imageSources[img];
                }
                else
                {
                    imageSource = GetPropertyValue(row, ImagePropertyNames[img]) as ImageSource;
                }

                if (imageSource != null)
                {
                    string toolTipContent = GetImageToolTipCallback(row, img);
                    if (!string.IsNullOrEmpty(toolTipContent))
                    {
                        _toolTip.Content = toolTipContent;
                        _toolTip.IsOpen = true;
                    }
                }
            }
            else if (_toolTipRow == -1) //Mouse is over the column header
            {
                // A multi-line header name is shown as a tooltip; otherwise the name is shown only
                // when it is wider than the space left for it.
                string multiLineToolTip = ControlsUtil.GetMultilineToolTip(_columns[_toolTipColumn].Name, 3, 150);
                if (!string.IsNullOrEmpty(multiLineToolTip))
                {
                    _toolTip.Content = multiLineToolTip;
                    _toolTip.IsOpen = true;
                }
                else
                {
                    //Get header column sorting indicator width if the column is sorted.
                    double sortIndicatorWidth = _columns[_toolTipColumn].SortDirection == null ? ListViewWorkArea.SortIndicatorMargin : 16;
                    // A sorted column reserves 16 px and an unsorted one SortIndicatorMargin.
                    // Example: width 100, sorted: the bold name must be wider than 84 px for a
                    // tooltip.
                    double colTextWidth = _columns[_toolTipColumn].Width - sortIndicatorWidth;

                    if (WpfUtil.FormatText(_columns[_toolTipColumn].Name, this.FontName, this.FontSize, true, _headerTextBrush).Width > colTextWidth)
                    {
                        _toolTip.Content = _columns[_toolTipColumn].Name;
                        _toolTip.IsOpen = true;
                    }
                }
            }
            else  //Mouse is over a cell
            {

                // Empty cells never get a tooltip; multi-line text always does, and single-line
                // text only when it overflows.
                string text = GetCellText(row, col); //Gets the rendered value

                //Dont put a tooltip if there is no cell text in the specific column
                if (!string.IsNullOrEmpty(text))
                {
                    string multiLineToolTip = ControlsUtil.GetMultilineToolTip(text, 3, 150);
                    if (!string.IsNullOrEmpty(multiLineToolTip))
                    {
                        _toolTip.Content = multiLineToolTip;
                        _toolTip.IsOpen = true;
                    }
                    else
                    {
                        // Example: column 0 width 100 with two 16 px images and margins 2 and 5:
                        // 100 - 4 - 39 = 57 px, so text measuring wider than 57 px gets a tooltip
                        // cut to 150 characters.
                        double cellTextWidth = _columns[_toolTipColumn].Width - 4; //4 for 2 on each side for the text left/right of edge
                                                                                   //Subtract the image width * count when its in column 0
                        if (col == 0)
                        {
                            double imageWidth =
                                (this.ImageCount * this.ImageSize) +
                                this.BeforeImageMargin +
                                this.AfterImageMargin;
                            cellTextWidth -= imageWidth;
                        }

                        if (WpfUtil.FormatText(text, this.FontName, this.FontSize, false, _itemTextBrush).Width > cellTextWidth)
                        {
                            _toolTip.Content = text.AbbreviateWithEllipsis(150);
                            _toolTip.IsOpen = true;
                        }
                    }
                }
            }
        }
        //-------------------------------------------------------------------------------------
        protected void CloseToolTip()
        {
            // Closing is safe to call when no tooltip is open; Unloaded and OnMouseLeave both call
            // it.
            if (_toolTip != null)
            {
                _toolTip.IsOpen = false;
            }
        }
        //-------------------------------------------------------------------------------------
        public int ActiveIndex { get; set; } = -1;
        /// <summary>
        /// Holds item references rather than indexes, so selection survives sorting and moving; the
        /// setter allows replacing the set, which rendering and hit testing read directly.
        /// </summary>
        public HashSet<Object> SelectedItems { get; set; } = new HashSet<object>();
        public bool ShowSelectionBorder { get; set; } = true;
        public string FallbackSortPropertyName { get; set; } = string.Empty; //When item values for particular prop name are deemed equal, use the fallback prop name to sort next
        public string SearchPropertyName { get; set; } = string.Empty;

        #region text
        public string NoItemsMessage { get; set; } = ListViewControl.DefaultNoItemsMessage;

        private bool _showColumnHeaders = true;

        /// <summary>
        /// Count of characters that fit in 1000 px, used by FormatText to cut long text before
        /// measuring; only the static constructor assigns it here, for the default font and size.
        /// </summary>
        public static int TextTruncationLength { get; private set; } = 1000;

        /// <summary>
        /// Results are cached per font name and size, so each combination is measured only once.
        /// </summary>
        private static readonly Dictionary<(string fontName, double fontSize), int> s_textTruncationLenCache
            = new Dictionary<(string fontName, double fontSize), int>(5);

        /// <summary>
        /// Runs once before first use of the class, fixing the truncation estimate and header line
        /// height for the default font and size.
        /// </summary>
        static ListViewWorkArea()
        {
            //Set up default text truncation length and line height
            TextTruncationLength = ListViewWorkArea.CalculateTextTruncationLength(ListViewWorkArea.DefaultFontName, ListViewWorkArea.DefaultFontSize, new SolidColorBrush(Colors.Black));
            TextLineHeight = ListViewWorkArea.CalculateTextLineHeight(ListViewWorkArea.DefaultFontName, ListViewWorkArea.DefaultFontSize);
        }

        public static double TextLineHeight { get; private set; }

        public static int CalculateTextTruncationLength(string fontName, double fontSize, Brush brush)
        {
            var key = (fontName, fontSize);
            if (s_textTruncationLenCache.TryGetValue(key, out int textTruncationLength))
            {
                return textTruncationLength;
            }

            //Determine how many dots fit into 1000 px, then derive chars / px.
            string fakeStr = new string('.', 1000);

            // Binary search over the count of '.' characters, comparing the formatted width of the
            // first idxValue1 + 1 of them against 1000 px, finds where the width crosses 1000 px.
            int testIdx = HelperUtil.BinarySearch(
                0,
                fakeStr.Length,
                1000,
                (int idxValue1, int value2) => WpfUtil.FormatText(fakeStr.Substring(0, idxValue1 + 1), fontName, fontSize, false, brush)
                                                      .Width.CompareTo(value2));
            // A negative result is turned into an index with the bitwise complement; an exact
            // match at idx becomes the count idx + 1.
            int avgMaxColWidth = testIdx < 0 ? ~testIdx : testIdx + 1;

            //Cache this calc
            s_textTruncationLenCache[key] = avgMaxColWidth;

            return avgMaxColWidth;
        }

        public static double CalculateTextLineHeight(string fontName, double fontSize)
        {
            // Example: with size 12 and a line spacing of 1.33, 15.96 rounds up to 16 px.
            var fontFamily = new FontFamily(fontName);

            //Line height is the font size scaled by the font family's line spacing, rounded up
            return Math.Ceiling(fontSize * fontFamily.LineSpacing);
        }
        #endregion
    }
}
