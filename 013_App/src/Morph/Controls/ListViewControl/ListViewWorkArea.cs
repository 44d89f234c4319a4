/*
 * Draws a scrollable, virtualized list with a column header row straight into OnRender on a
 * Canvas, and implements IScrollInfo so an owning ScrollViewer drives the scroll offsets. Items
 * come from an IList, and each cell's text is read through the column's property name. Only rows
 * and columns inside the computed visible range are drawn. CalculateExtentAndVisibleRange
 * recomputes the extent and that range whenever columns, sizes, items or offsets change, and
 * rendering, hit testing, paging and tooltips all read the result. Mouse and keyboard input move
 * ActiveIndex, edit the SelectedItems set, run the host callbacks, and also resize, fit and sort
 * columns.
 */
using Morph.Controls.DataGrid;
using Morph.CSContracts.Util;
using Morph.Util;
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

namespace Morph.Controls.ListViewControl
{
    /// <summary>
    /// The hosting ScrollViewer is expected to assign ScrollOwner before Loaded, Update or
    /// ArrangeOverride run, because those members use it directly.
    /// </summary>
    internal class ListViewWorkArea : Canvas, IScrollInfo
    {
        /// <summary>
        /// Backing list of items; null means no items, and ItemCount then returns 0. ActiveIndex,
        /// the visible range and row hit testing all refer to positions in this list.
        /// </summary>
        private IList _itemsSource = null;

        private ListViewControl _listView = null;

        private ListViewColumnCollection _columns = new ListViewColumnCollection();

        /// <summary>
        /// Row height in pixels. The constructor sets it to FontSize + 8, so 20 with the default
        /// size of 12. All row-index math divides by it, so it must stay positive.
        /// </summary>
        private double _itemHeight = 0;

        /// <summary>
        /// Optional cap on cell text height; when null, rendering uses one pixel less than the row
        /// height.
        /// </summary>
        private double? _maxTextHeight = null;

        /// <summary>
        /// Number of whole rows that fit below the header. It is also the step for Page Up/Down
        /// keys and the basis for centering in EnsureVisible.
        /// </summary>
        private int _visibleItemCount;

        private int _visibleColumnCount;

        /// <summary>
        /// First and last rows drawn, both inclusive. Both are clamped to ItemCount - 1, so they
        /// become -1 when the list is empty.
        /// </summary>
        private int _firstVisibleItem;

        private int _lastVisibleItem;

        /// <summary>
        /// First and last columns drawn, both inclusive. They are computed with the fallback flag,
        /// so they clamp to 0 or the last column instead of -1 when columns exist.
        /// </summary>
        private int _firstVisibleColumn;

        private int _lastVisibleColumn;

        /// <summary>
        /// Index of the column being dragged to a new width, or -1 when no drag is in progress.
        /// OnMouseMove switches from hover handling to resizing while this is not -1.
        /// </summary>
        private int _resizeColumn = -1;

        /// <summary>
        /// Column width saved when the drag started; the new width is this value plus the mouse X
        /// delta from _resizeStartX.
        /// </summary>
        private double _resizeSaveWidth = 0;

        private double _resizeStartX = 0;

        /// <summary>
        /// Scroll position in pixels. SetScrollOffset keeps Y on a multiple of _itemHeight.
        /// </summary>
        private Point _offset = new Point(0, 0);

        /// <summary>
        /// Total scrollable size: the summed column widths by the item rows plus the header.
        /// </summary>
        private Size _extent = new Size(0, 0);

        /// <summary>
        /// Size available to the control, captured in MeasureOverride. It can be infinite, which
        /// OnRender treats as nothing to draw.
        /// </summary>
        private Size _viewport = new Size(0, 0);

        /// <summary>
        /// Built by Initialize for one item type. While null, property reads fall back to
        /// ReflectionUtil, and sorting passes null to the comparer.
        /// </summary>
        private FastPropertyGetter _propertyGetter = null;

        /// <summary>
        /// Number of image slots drawn at the left of the first column; each slot is ImageSize
        /// pixels wide.
        /// </summary>
        public int ImageCount { get; set; }
        public int ImageSize { get; set; } = 16;
        public double BeforeImageMargin { get; set; } = 2;
        public double AfterImageMargin { get; set; } = 5;
        public double TextMargin { get; set; } = 2;
        public string FontName { get; set; } = DefaultFontName;
        public int FontSize { get; set; } = DefaultFontSize;
        public bool AllowColumnResizing { get; set; }
        /// <summary>
        /// Per-item property names read to get the images when GetImageCallback is not set. They
        /// are used only when the array length equals ImageCount.
        /// </summary>
        public string[] ImagePropertyNames { get; set; }
        /// <summary>
        /// Returns the images for an item index; takes precedence over ImagePropertyNames both when
        /// drawing and for image tooltips.
        /// </summary>
        public Func<int, ImageSource[]> GetImageCallback { get; set; }
        /// <summary>
        /// Gets tooltip text for an item index and image index. The tooltip opens only when that
        /// image slot holds an image and the text is not empty.
        /// </summary>
        public Func<int, int, string> GetImageToolTipCallback { get; set; }
        /// <summary>
        /// Invoked on a left-button release over an image slot of the now-active row. When it runs,
        /// ItemClickCallback is skipped for that click.
        /// </summary>
        public Action<int, int> ImageClickCallback { get; set; }
        public Action<int> ItemClickCallback { get; set; }
        public Action<int> ItemDoubleClickCallback { get; set; }
        /// <summary>
        /// Asked once for each drawn row whether to draw a one-pixel line along the row's bottom
        /// edge.
        /// </summary>
        public Func<int, bool> ShouldDrawSeparatorCallback { get; set; }
        /// <summary>
        /// Called with the proposed new ActiveIndex before it changes; returning false cancels both
        /// the index change and the selection update in SelectItem.
        /// </summary>
        public Func<int, bool> SelectionChangingCallback { get; set; }
        /// <summary>
        /// Raised after selection changes from SelectItem, SelectAll, UnselectAll, the ActiveItem
        /// setter, and item add and remove.
        /// </summary>
        public Action SelectionChangedCallback { get; set; }
        public ContextMenu ItemContextMenu { get; set; }

        public string NoItemsMessage { get; set; } = "The list is empty.";

        /// <summary>
        /// Characters allowed per 1000 pixels of cell width. FormatText scales it by the available
        /// width to cut long text before layout. It is static, so all instances share it.
        /// </summary>
        public static int TextTruncationLength { get; set; } = 1000;

        /// <summary>
        /// Computes the truncation length and the single-line height once, for the default font,
        /// using the data grid helpers. Instances with another FontName or FontSize still use these
        /// values for truncation and vertical centering.
        /// </summary>
        static ListViewWorkArea()
        {
            TextTruncationLength = DataGridCellsArea.CalculateTextTruncationLength(DefaultFontName, DefaultFontSize, new SolidColorBrush(Colors.Black));
            TextLineHeight = DataGridCellsArea.CalculateTextLineHeight(DefaultFontName, DefaultFontSize);
        }

        /// <summary>
        /// Sets up a focusable, pixel-snapped drawing surface and hooks text input for
        /// type-to-find. It derives row and header height from FontSize, then resolves theme
        /// colors. FontSize and FontName are read here, so later changes to them do not change
        /// _itemHeight or _typeface.
        /// </summary>
        public ListViewWorkArea(ListViewControl listView)
        {
            Focusable = true;
            FocusVisualStyle = null;

            SnapsToDevicePixels = true;
            UseLayoutRounding = true;

            TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);

            // Typed characters go to Find, which activates the next item whose search property
            // starts with the typed text.
            TextCompositionManager.AddTextInputHandler(this, textCompositionManager_TextInput);

            _listView = listView;
            // With the default font size of 12, rows are 20 pixels high; the header starts at the
            // same height.
            _itemHeight = this.FontSize + 8;
            _headerHeight = _itemHeight;

            InitializeAppearance();

            Loaded += control_Loaded;
            Unloaded += control_Unloaded;
        }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps a single subscription when Loaded fires more than once.
            ScrollOwner.ScrollChanged -= scrollOwner_ScrollChanged;
            ScrollOwner.ScrollChanged += scrollOwner_ScrollChanged;
        }

        private void scrollOwner_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only redraws. The IScrollInfo setters have already stored the offsets and recomputed
            // the visible range.
            Refresh();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ScrollOwner != null)
            {
                ScrollOwner.ScrollChanged -= scrollOwner_ScrollChanged;
            }
            // Closes the tooltip so it does not stay open after the control leaves the visual
            // tree.
            CloseToolTip();
        }

        /// <summary>
        /// Call with the item type so that property reads and sorting use the cached getter; until
        /// then, reflection is used.
        /// </summary>
        public void Initialize(Type t)
        {
            _propertyGetter = new FastPropertyGetter(t);
        }

        /// <summary>
        /// Looks up the item by list index, then reads the property. The index must lie within
        /// ItemsSource.
        /// </summary>
        public object GetPropertyValue(int itemIndex, string? propertyName)
        {
            object item = _itemsSource[itemIndex];
            return GetPropertyValue(item, propertyName);
        }

        /// <summary>
        /// A null or empty property name returns the item itself, so a column without a
        /// PropertyName shows the item's ToString().
        /// </summary>
        public object? GetPropertyValue(object item, string? propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return item;
            }
            else if (_propertyGetter != null)
            {
                return _propertyGetter.Get(item, propertyName);
            }
            else
            {
                return ReflectionUtil.GetPropertyValue(item, propertyName);
            }
        }

        /// <summary>
        /// Redraw only. It does not recalculate the extent or the visible range.
        /// </summary>
        public void Refresh()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Invalidates layout, tells the ScrollViewer its scroll info changed, and recomputes the
        /// extent and range at once. This lets a render that happens before layout still use fresh
        /// values.
        /// </summary>
        public void Update(bool refresh = false)
        {
            InvalidateArrange();
            InvalidateMeasure();
            ScrollOwner.InvalidateScrollInfo();
            CalculateExtentAndVisibleRange();
            if (refresh)
            {
                Refresh();
            }
        }

        /// <summary>
        /// ActiveIndex and SelectedItems are reset here as well, because the ItemsSource setter
        /// returns early when the list is already null.
        /// </summary>
        public void Clear(bool clearColumns)
        {
            ItemsSource = null;
            ActiveIndex = -1;
            SelectedItems.Clear();
            if (clearColumns)
            {
                _columns.Clear();
            }
            _resizeColumn = -1;
        }

        /// <summary>
        /// Clears every column's sort direction, so SortColumn becomes null. MoveUp and MoveDown
        /// call it because the order is then manual.
        /// </summary>
        public void ResetSort()
        {
            foreach (ListViewColumn col in _columns)
            {
                col.SortDirection = null;
            }
        }

        /// <summary>
        /// Replacing the collection recomputes the extent and range but does not redraw; callers
        /// use Refresh or Update for that.
        /// </summary>
        public ListViewColumnCollection Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                CalculateExtentAndVisibleRange();
            }
        }

        public double ItemHeight
        {
            get { return _itemHeight; }
            set
            {
                _itemHeight = value;
                CalculateExtentAndVisibleRange();
            }
        }

        public double? MaxTextHeight
        {
            get { return _maxTextHeight; }
            set
            {
                _maxTextHeight = value;
                CalculateExtentAndVisibleRange();
            }
        }

        public int ItemCount
        {
            get { return (_itemsSource != null) ? _itemsSource.Count : 0; }
        }

        /// <summary>
        /// Assigning the same reference is ignored. Otherwise the selection is cleared and a layout
        /// pass plus a redraw are requested through Update(true).
        /// </summary>
        public IList? ItemsSource
        {
            get { return _itemsSource; }
            set
            {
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

        /// <summary>
        /// Clamps each changed axis to the range from 0 to extent minus viewport, and rounds Y up
        /// to a whole row. Example: rows of 20 and a requested Y of 45 give 20 * ceil(2.25) = 60.
        /// An axis equal to its current offset is left untouched and unclamped.
        /// </summary>
        public void SetScrollOffset(double offsetX, double offsetY)
        {
            bool scrollChanged = false;
            if (_offset.X != offsetX)
            {
                scrollChanged = true;
                // When the whole extent fits in the viewport, the offset is forced to 0.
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
                scrollChanged = true;

                if (offsetY < 0 || _viewport.Height >= _extent.Height)
                {
                    offsetY = 0;
                }
                else if (offsetY + _viewport.Height >= _extent.Height)
                {
                    offsetY = _extent.Height - _viewport.Height;
                }

                // Because Y is rounded up, the stored offset can exceed the clamped value by less
                // than one row. For example, a clamped 95 becomes 100.
                _offset.Y = _itemHeight * Math.Ceiling(offsetY / _itemHeight);
            }

            // Only when an axis changed does it rearrange, recompute the visible range and redraw.
            if (scrollChanged)
            {
                InvalidateArrange();
                CalculateExtentAndVisibleRange();
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Recomputes the scroll extent, then the visible row and column range. It is called after
        /// any change to sizes, columns, items or offsets.
        /// </summary>
        private void CalculateExtentAndVisibleRange()
        {
            CalculateExtent();
            CalculateVisibleRange();
        }

        private void CalculateExtent()
        {
            // With no columns, the height is 0 even when items exist. Example: 50 items at 20
            // pixels plus a 20-pixel header give 1020.
            double height = (_columns.Count > 0) ? (ItemCount * ItemHeight) + ActualHeaderHeight : 0;
            double width = GetTotalWidthOfColumns();

            if (height < 0)
            {
                height = 0;
            }

            if (width < 0)
            {
                width = 0;
            }

            _extent = new Size(width, height);
        }

        private void CalculateVisibleRange()
        {
            // Example: viewport 210, header 20 and rows of 20 give floor(9.5) = 9 whole rows. The
            // last row is first + count, which includes the partly visible row below the whole
            // ones.
            _visibleItemCount = (int)Math.Floor((ViewportHeight - ActualHeaderHeight) / ItemHeight);
            _firstVisibleItem = (int)Math.Floor(VerticalOffset / ItemHeight);
            _lastVisibleItem = _firstVisibleItem + _visibleItemCount;
            // Clamping to ItemCount - 1 makes both values -1 for an empty list, so OnRender's row
            // loop does not run.
            if (_firstVisibleItem > ItemCount - 1)
            {
                _firstVisibleItem = ItemCount - 1;
            }

            if (_lastVisibleItem > ItemCount - 1)
            {
                _lastVisibleItem = ItemCount - 1;
            }

            // With the fallback flag, positions left of zero map to column 0 and positions past
            // the last column map to the last one.
            _firstVisibleColumn = GetColumnIndexByLocation(HorizontalOffset, true);
            _lastVisibleColumn = GetColumnIndexByLocation(HorizontalOffset + ViewportWidth, true);
            _visibleColumnCount = _lastVisibleColumn - _firstVisibleColumn + 1;
        }

        /// <summary>
        /// Redraws because the dashed border on the active row is drawn only while keyboard focus
        /// is within the control.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            InvalidateVisual();
            base.OnIsKeyboardFocusWithinChanged(e);
        }

        /// <summary>
        /// Paints the background, then the header for the visible columns. After that it draws
        /// either the empty-list message or each visible row with its fill, focus border, images,
        /// cell text and optional separator. All drawing is in viewport coordinates, found by
        /// subtracting the scroll offsets.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            // Skips drawing when measured with unlimited space, since the background and message
            // sizes depend on a finite viewport.
            if (ViewportWidth == double.PositiveInfinity || ViewportHeight == double.PositiveInfinity)
            {
                return;
            }

            dc.DrawRectangle(_itemBackBrush, null, new Rect(0, 0, ViewportWidth, ViewportHeight));
            if (CollectionUtil.IsListNullOrEmpty(_columns))
            {
                return;
            }

            // X of the first visible column in viewport coordinates. It is negative when that
            // column is scrolled partly off the left edge.
            double firstColumnOffset = GetColumnLocationByIndex(_firstVisibleColumn) - HorizontalOffset;
            double nextOffsetX = firstColumnOffset;

            // Render Header

            if (_showColumnHeaders)
            {
                Rect headerRect = GetHeaderRect();
                dc.DrawRectangle(_headerBackBrush, null, headerRect);

                for (int fvc = _firstVisibleColumn; fvc <= _lastVisibleColumn; fvc++)
                {
                    // Space reserved at the header's right edge for the sort arrow; only the
                    // margin is reserved when the column is unsorted.
                    double headerReserveWidth = SortIndicatorMargin;
                    ListViewColumn col = _columns[fvc];
                    Geometry sortGeo = null;

                    if (col.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                    {
                        // Cloned because the Lazy geometry is shared, and a transform is assigned
                        // to the copy below.
                        sortGeo = ArrowUpGeometry.Value.Clone();
                    }
                    else if (col.SortDirection == System.ComponentModel.ListSortDirection.Descending)
                    {
                        sortGeo = ArrowDownGeometry.Value.Clone();
                    }

                    if (sortGeo != null)
                    {
                        // Centers the arrow vertically and places it SortIndicatorMargin pixels in
                        // from the column's right edge.
                        double sortGeoOffsetY = (ActualHeaderHeight - sortGeo.Bounds.Height) / 2;
                        double sortGeoOffsetX = nextOffsetX + _columns[fvc].Width - (sortGeo.Bounds.Width + SortIndicatorMargin);
                        sortGeo.Transform = new TranslateTransform(sortGeoOffsetX, sortGeoOffsetY);
                        dc.DrawGeometry(_glyphBrush, null, sortGeo);
                        // With the 10-pixel-wide arrow and a margin of 4, the header text loses 18
                        // pixels of width.
                        headerReserveWidth = sortGeo.Bounds.Width + (2 * SortIndicatorMargin);
                    }

                    double cellWidth = col.Width - headerReserveWidth;
                    // Bold header text, limited to one pixel less than the header height.
                    // FormatText returns null when the name is empty or the width leaves no room.
                    var ft = FormatText(col.Name, true, cellWidth, ActualHeaderHeight - 1, TextAlignment.Left, _headerTextBrush);
                    if (ft != null)
                    {
                        double ftOffsetY = (ActualHeaderHeight - TextLineHeight) / 2;
                        dc.DrawText(ft, new Point(nextOffsetX + TextMargin, ftOffsetY));
                    }

                    // Advances to the next column's left edge before drawing the divider, so the
                    // line sits on this column's right edge.
                    nextOffsetX += col.Width;
                    if (AllowColumnResizing == false)
                    {
                        continue;
                    }

                    double lineX = ControlsUtil.AddHalfIfWhole(nextOffsetX);
                    dc.DrawLine(_headerDividerPen, new Point(lineX, headerRect.Top), new Point(lineX, headerRect.Bottom));
                }
            }

            // Render Items

            if (CollectionUtil.IsListNullOrEmpty(_itemsSource))
            {
                // Display empty message
                if (string.IsNullOrEmpty(NoItemsMessage) == false)
                {
                    // The message area is the viewport below the header, with 10 pixels of side
                    // padding. The message is drawn only when its formatted height fits.
                    double emptyMessageTotalHeight = ViewportHeight - ActualHeaderHeight;
                    FormattedText text = WpfUtil.FormatText(NoItemsMessage, _typeface, FontSize,
                        false, ViewportWidth - (2 * 10), emptyMessageTotalHeight, TextAlignment.Center, _itemTextBrush, true);
                    if (text.Height < emptyMessageTotalHeight)
                    {
                        // Vertically centered using the single-line height, not the formatted
                        // height.
                        double textOffset = ActualHeaderHeight + ((emptyMessageTotalHeight - TextLineHeight) / 2);
                        dc.DrawText(text, new Point(10, textOffset));
                    }
                }
            }
            else
            {
                for (int fvi = _firstVisibleItem; fvi <= _lastVisibleItem; fvi++)
                {
                    Rect itemRect = GetItemRect(fvi);
                    // Selection fill: with multi-select, any row in SelectedItems gets it;
                    // otherwise only the active row can, so other entries in the set are not
                    // shown.
                    if ((AllowMultiSelect || fvi == ActiveIndex) && SelectedItems.Contains(ItemsSource[fvi]))
                    {
                        dc.DrawRectangle(_selectedBackBrush, null, itemRect);
                    }
                    else
                    {
                        dc.DrawRectangle(_itemBackBrush, null, itemRect);
                    }

                    // The dashed focus rectangle appears only on the active row while keyboard
                    // focus is within the control.
                    if (fvi == ActiveIndex && ShowSelectionBorder && IsKeyboardFocusWithin)
                    {
                        dc.DrawRectangle(null, SelectedBorderPen, GetBorderRect(itemRect));
                    }

                    double offsetX = firstColumnOffset;
                    for (int fivc = _firstVisibleColumn; fivc <= _lastVisibleColumn; fivc++)
                    {
                        string cellText = GetCellText(fvi, fivc);
                        // The image strip is ImageCount * ImageSize plus both margins. For
                        // example, 2 images of 16 with margins 2 and 5 take 39 pixels, which shift
                        // and narrow the first column's text.
                        double singleImageWidth = ImageCount * ImageSize;
                        double shrinkImageWidth = singleImageWidth + BeforeImageMargin + AfterImageMargin;
                        double cellWidth = _columns[fivc].Width - 1;
                        double textOffsetX = offsetX + TextMargin;
                        ImageSource[] imgs = null;

                        // Images appear only in column 0. The callback is used first; property
                        // names are used only when their count matches ImageCount.
                        if (fivc == 0 && ImageCount > 0)
                        {
                            textOffsetX += shrinkImageWidth;
                            cellWidth -= shrinkImageWidth;

                            if (GetImageCallback != null)
                            {
                                imgs = GetImageCallback(fvi);
                            }
                            else if (ImagePropertyNames != null && ImagePropertyNames.Length == ImageCount)
                            {
                                imgs = new ImageSource[ImageCount];
                                for (int i = 0; i <= ImageCount - 1; i++)
                                {
                                    imgs[i] = GetPropertyValue(fvi, ImagePropertyNames[i]) as ImageSource;
                                }
                            }
                        }

                        // Allow view code to specify distinct cell colors
                        Brush? txtBrush = null;
                        // A column's own TextBrush wins. Otherwise the active row uses the
                        // selected text brush, whether or not it is filled as selected.
                        if (_columns[fivc].TextBrush != null)
                        {
                            txtBrush = _columns[fivc].TextBrush;
                        }
                        else
                        {
                            txtBrush = fvi == ActiveIndex ? _selectedTextBrush : _itemTextBrush;
                        }

                        RenderImages(dc, imgs, offsetX, itemRect.Top, itemRect.Height);

                        // MaxTextHeight, when set, replaces the default of one pixel less than the
                        // row height.
                        double maxTextHeight = _maxTextHeight ?? _itemHeight - 1;
                        FormattedText ft = FormatText(cellText, false, cellWidth - TextMargin, maxTextHeight, _columns[fivc].Alignment, txtBrush);
                        if (ft != null)
                        {
                            // Centered with the static single-line height, so text that wraps to
                            // several lines is still positioned as one line.
                            double offsetY = itemRect.Top + ((itemRect.Height - TextLineHeight) / 2);
                            dc.DrawText(ft, new Point(textOffsetX, offsetY));
                        }

                        offsetX += _columns[fivc].Width;
                    }

                    // The separator is drawn half a pixel above the row bottom and runs to the
                    // right end of the columns as seen in the viewport.
                    if (ShouldDrawSeparatorCallback != null && ShouldDrawSeparatorCallback(fvi))
                    {
                        dc.DrawLine(_separatorPen, new Point(0, itemRect.Bottom - 0.5),
                            new Point(ExtentWidth - HorizontalOffset, itemRect.Bottom - 0.5));
                    }
                }
            }
        }

        /// <summary>
        /// Draws each non-null image from left to right, starting BeforeImageMargin into the cell
        /// and centered vertically. Slots advance by ImageSize + 1 even for null entries, so each
        /// image keeps its position. Height is forced to ImageSize, while width is the image's own
        /// width.
        /// </summary>
        private void RenderImages(DrawingContext dc, ImageSource[]? images, double x, double y, double itemHeight)
        {
            if (images != null)
            {
                x += BeforeImageMargin;
                // Floor and ceiling snap the first image to whole pixels.
                double imgX = Math.Floor(x);
                double imgY = Math.Ceiling(y + ((itemHeight - ImageSize) / 2));

                for (int i = 0; i <= images.Length - 1; i++)
                {
                    if (images[i] != null)
                    {
                        dc.DrawImage(images[i], new Rect(imgX, imgY, images[i].Width, ImageSize));
                    }

                    imgX += ImageSize + 1;
                }
            }
        }

        /// <summary>
        /// Returns empty text for an out-of-range row or column and for a null property value;
        /// otherwise it returns the value's ToString().
        /// </summary>
        private string? GetCellText(int row, int col)
        {
            if (NumberUtil.IsBetween(row, 0, ItemCount - 1) == false || NumberUtil.IsBetween(col, 0, _columns.Count - 1) == false)
            {
                return string.Empty;
            }

            object o = GetPropertyValue(row, _columns[col].PropertyName);
            if (o == null)
            {
                o = string.Empty;
            }

            return o.ToString();
        }

        /// <summary>
        /// Returns null for empty text or when the width allows no characters. Long text is cut to
        /// a width-based length before formatting, so very long values are never laid out in full.
        /// </summary>
        private FormattedText? FormatText(string? text, bool isFontBold, double w, double h,
            TextAlignment alignment, Brush textBrush)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // The width is cast to int before multiplying. Example: w 150.7 with the default
            // length of 1000 allows 150 characters.
            int textTruncationLength = (int)w * TextTruncationLength / 1000;
            if (textTruncationLength <= 0)
            {
                return null;
            }

            if (text.Length > textTruncationLength)
            {
                text = text.Substring(0, textTruncationLength);
            }

            return WpfUtil.FormatText(StringUtil.AbbreviateMultilineTextWithEllipsis(text), _typeface, FontSize,
                isFontBold, w, h, alignment, textBrush, true);
        }

        /// <summary>
        /// Maps navigation keys to a new active index and passes it to SelectItem, so Ctrl and
        /// Shift toggle or extend the selection. Space keeps the index and toggles membership.
        /// Ctrl+A selects all and returns before base handling. Left and Right are left unhandled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            int newActiveIndex = ActiveIndex;
            bool isControl = Keyboard.Modifiers == ModifierKeys.Control;

            switch (e.Key)
            {
                case Key.Down:
                    if (ActiveIndex + 1 <= ItemCount - 1)
                    {
                        newActiveIndex = ActiveIndex + 1;
                    }
                    e.Handled = true;
                    break;

                case Key.Up:
                    if (ActiveIndex - 1 >= 0)
                    {
                        newActiveIndex = ActiveIndex - 1;
                    }
                    e.Handled = true;
                    break;

                // Page Down moves by the visible row count, clamped to the last item.
                case Key.Next:
                    if (ActiveIndex + _visibleItemCount <= ItemCount - 1)
                    {
                        newActiveIndex = ActiveIndex + _visibleItemCount;
                    }
                    else
                    {
                        newActiveIndex = ItemCount - 1;
                    }
                    e.Handled = true;
                    break;

                case Key.Prior:
                    if (ActiveIndex - _visibleItemCount >= 0)
                    {
                        newActiveIndex = ActiveIndex - _visibleItemCount;
                    }
                    else
                    {
                        // Math.Min(0, ItemCount - 1) gives 0, or -1 for an empty list, which
                        // SelectItem treats as clearing the selection.
                        newActiveIndex = Math.Min(0, ItemCount - 1);
                    }
                    e.Handled = true;
                    break;

                case Key.Home:
                    newActiveIndex = Math.Min(0, ItemCount - 1);
                    e.Handled = true;
                    break;

                case Key.End:
                    newActiveIndex = ItemCount - 1;
                    e.Handled = true;
                    break;

                case Key.Space:
                    e.Handled = true;
                    break;

                case Key.Left:
                    break;

                case Key.Right:
                    break;

                case Key.A:
                    if (isControl)
                    {
                        SelectAll();
                        e.Handled = true;
                        return;
                    }
                    break;
            }

            // Only handled keys change the selection. The toggle flag is true only for Space, so
            // Ctrl+Space flips membership while Ctrl+arrow only moves the active row.
            if (e.Handled)
            {
                SelectItem(newActiveIndex, e.Key == Key.Space);
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Takes focus for any button. For the left button, a double-click on a header edge fits
        /// that column, and a double-click on a row selects it and raises ItemDoubleClickCallback.
        /// A single press on a header edge starts a resize drag.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            Focus();

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            Point pt = e.GetPosition(this);
            int headerEdgeIndex = GetColumnHeaderEdgeIndex(pt);
            if (e.ClickCount == 2)
            {
                if (headerEdgeIndex > -1)
                {
                    FitColumn(headerEdgeIndex);
                    // FitColumn moves the edge away from the pointer, so the mouse-up that follows
                    // would land inside a header and sort it. This flag blocks that for one click.
                    _suppressColumnSorting = true;
                }

                if (IsPointOverColumnHeaderRow(pt))
                {
                    return;
                }

                // handle double click on the item
                if (SelectItemAtPoint(pt, KeepSelectionWithin, false) == false)
                {
                    return;
                }

                if (ActiveIndex > -1)
                {
                    ItemDoubleClickCallback?.Invoke(ActiveIndex);
                }
            }
            else
            {
                // begin column resizing
                if (AllowColumnResizing == true && headerEdgeIndex > -1)
                {
                    _resizeColumn = headerEdgeIndex;
                    _resizeStartX = pt.X;
                    _resizeSaveWidth = _columns[_resizeColumn].Width;
                    // Capture keeps mouse-move events arriving while the drag leaves the control.
                    CaptureMouse();
                }
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Without a drag, it sets the resize cursor over header edges, selects under the pointer
        /// in hover mode and updates the tooltip. During a drag, the width is the saved width plus
        /// the X delta. Example: saved 100, start X 200 and pointer now at 260 give 160.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Point pt = e.GetPosition(this);
            if (_resizeColumn == -1)
            {
                if (AllowColumnResizing && GetColumnHeaderEdgeIndex(pt) > -1)
                {
                    // hit test to resize
                    Cursor = Cursors.SizeWE;
                }
                else
                {
                    Cursor = Cursors.Arrow;
                }

                if (MouseSelectionMode == MouseSelectionMode.Hover)
                {
                    SelectItemAtPoint(pt, KeepSelectionWithin, false);
                }
                ShowToolTip(pt);

                return;
            }

            double diffX = pt.X - _resizeStartX;
            double newWidth = _resizeSaveWidth + diffX;
            // Width is clamped to 25 through 1000 pixels, then stored truncated to an int.
            NumberUtil.MakeBetween(ref newWidth, 25, 1000);
            if (_columns[_resizeColumn].Width != newWidth)
            {
                _columns[_resizeColumn].Width = (int)newWidth;
            }

            CalculateExtentAndVisibleRange();

            ScrollOwner.InvalidateScrollInfo();
            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Ends any drag. For the left button, a click inside a header but not on an edge sorts
        /// that column when sorting is allowed. Any other left click selects with toggle on, then
        /// runs the image or item callback. For the right button, an empty or single selection is
        /// replaced by the row under the pointer before ItemContextMenu opens, while a
        /// multi-selection is kept.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Released for every button so that a resize drag always ends on mouse-up.
            ReleaseMouseCapture();

            Point pt = e.GetPosition(this);
            int headerEdgeIndex = GetColumnHeaderEdgeIndex(pt);
            int headerIndex = GetColumnHeaderIndex(pt);

            if (e.ChangedButton == MouseButton.Left)
            {
                if (_resizeColumn > -1)
                {
                    // Drag is complete
                    _resizeColumn = -1;
                    _resizeStartX = 0;
                    _resizeSaveWidth = 0;
                }
                else if (AllowColumnSorting && !_suppressColumnSorting && headerIndex > -1 && headerEdgeIndex == -1)
                {
                    ListViewColumn col = Columns[headerIndex];
                    // Only one column carries a direction at a time; SortColumn uses
                    // SingleOrDefault, which throws if several did.
                    if (SortColumn != null && SortColumn != col)
                    {
                        SortColumn.SortDirection = null;
                    }

                    if (col.SortDirection == null)
                    {
                        col.SortDirection = ListSortDirection.Ascending;
                    }
                    else
                    {
                        // Clicking toggles between ascending and descending; clicking never
                        // returns a column to unsorted.
                        col.SortDirection = col.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                    }

                    Sort(col);
                }
                else
                {
                    // Reset here too because the early return below skips the reset after this
                    // branch.
                    _suppressColumnSorting = false;

                    if (SelectItemAtPoint(pt, KeepSelectionWithin, true) == false)
                    {
                        return;
                    }

                    if (ActiveIndex > -1)
                    {
                        // An image slot hit runs ImageClickCallback and skips ItemClickCallback.
                        int imgIndex = GetImageIndexByLocation(pt.X);
                        if (imgIndex > -1 && ImageClickCallback != null)
                        {
                            ImageClickCallback(ActiveIndex, imgIndex);
                            return;
                        }

                        ItemClickCallback?.Invoke(ActiveIndex);
                    }
                }

                // Cleared after every left-button release, so the suppression lasts for one click
                // only.
                _suppressColumnSorting = false;
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                if (SelectedItems.Count <= 1)
                {
                    // if the selection was anything but a multiple-selection, select the item
                    if (SelectItemAtPoint(pt, KeepSelectionWithin, false) == false)
                    {
                        return;
                    }
                }

                // The context menu opens only when the active item is part of the selection.
                if (ActiveIndex > -1 && SelectedItems.Contains(ActiveItem))
                {
                    if (ItemContextMenu != null)
                    {
                        ItemContextMenu.IsOpen = true;
                    }
                }
            }

            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            CloseToolTip();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Scrolls vertically only when the index is outside the visible range, and returns whether
        /// it scrolled; callers redraw themselves when it returns false. With tryCenter, it moves
        /// half the visible rows further, limited by the list ends. Example: 10 visible rows and
        /// index 3 above first row 8 would move by 5, but that passes 0, so it moves by 3 and
        /// scrolls to the top.
        /// </summary>
        public bool EnsureVisible(int index, bool tryCenter)
        {
            bool scrollUpdated = false;
            if (ViewportHeight > 0 && index != -1)
            {
                if (index < _firstVisibleItem)
                {
                    int moveItemCount = 0;
                    if (tryCenter)
                    {
                        moveItemCount = _visibleItemCount / 2;
                        if (index - moveItemCount < 0)
                        {
                            moveItemCount = index;
                        }
                    }
                    double offsetY = ((index - moveItemCount) * ItemHeight) + ActualHeaderHeight;
                    // Adding and then subtracting the header puts the target row at the top of the
                    // item area.
                    SetVerticalOffset(offsetY - ActualHeaderHeight);
                    scrollUpdated = true;
                }
                else if (index > _lastVisibleItem)
                {
                    int moveItemCount = 0;
                    if (tryCenter)
                    {
                        moveItemCount = _visibleItemCount / 2;
                        if (index + moveItemCount > ItemCount - 1)
                        {
                            moveItemCount = ItemCount - index - 1;
                        }
                    }
                    double offsetY = ((index + moveItemCount) * ItemHeight) + ActualHeaderHeight;
                    // Puts the target row's bottom at the viewport bottom. Example: index 30, rows
                    // of 20, header 20 and viewport 210 give 620 + 20 - 210 + 1 = 431, which
                    // SetScrollOffset rounds up to 440, showing rows 22 through 31.
                    SetVerticalOffset(offsetY + ActualHeaderHeight - ViewportHeight + 1);
                    scrollUpdated = true;
                }
            }

            return scrollUpdated;
        }

        /// <summary>
        /// HeaderHeight and ActualHeaderHeight both return 0 while headers are hidden, so hidden
        /// headers take no space in the extent, hit testing or drawing. The stored height is kept
        /// for when headers are shown again.
        /// </summary>
        private double _headerHeight;
        public double HeaderHeight
        {
            get
            {
                if (_showColumnHeaders == false)
                {
                    return 0;
                }

                return _headerHeight;
            }
            set
            {
                _headerHeight = value;
                CalculateExtentAndVisibleRange();
            }
        }
        private double ActualHeaderHeight
        {
            get
            {
                if (_showColumnHeaders == false)
                {
                    return 0;
                }

                return _headerHeight;
            }
        }

        private bool _showColumnHeaders = true;
        public bool ShowColumnHeaders
        {
            get { return _showColumnHeaders; }
            set
            {
                _showColumnHeaders = value;
                CalculateExtentAndVisibleRange();
            }
        }

        /// <summary>
        /// With AllowMultiSelect off, Ctrl and Shift are ignored in SelectItem and only the active
        /// row is filled.
        /// </summary>
        public bool AllowMultiSelect { get; set; }

        /// <summary>
        /// In Hover mode, mouse moves and wheel scrolls select the row under the pointer.
        /// </summary>
        public MouseSelectionMode MouseSelectionMode { get; set; }

        /// <summary>
        /// When true, a point above or below the drawn rows selects the first or last visible row
        /// instead of nothing.
        /// </summary>
        public bool KeepSelectionWithin { get; set; }

        /// <summary>
        /// -1 means no active item. Setting it directly bypasses SelectionChangingCallback, unlike
        /// ChangeActiveIndex.
        /// </summary>
        public int ActiveIndex { get; set; } = -1;

        /// <summary>
        /// Holds the item objects, not indices, so membership uses the items' own equality, and
        /// equal items count as one entry.
        /// </summary>
        public HashSet<object> SelectedItems { get; set; } = new HashSet<object>();

        /// <summary>
        /// Returns false both when the index is unchanged and when SelectionChangingCallback
        /// refuses the change.
        /// </summary>
        public bool ChangeActiveIndex(int value)
        {
            if (ActiveIndex == value)
            {
                return false;
            }

            if (SelectionChangingCallback != null &&
                SelectionChangingCallback(value) == false)
            {
                return false;
            }

            ActiveIndex = value;
            return true;
        }

        /// <summary>
        /// The getter maps ActiveIndex to the item. The setter finds the index with IndexOf, which
        /// gives -1 for an absent item, and adds the item to SelectedItems. It always raises
        /// SelectionChangedCallback but never consults SelectionChangingCallback.
        /// </summary>
        public object? ActiveItem
        {
            get { return (ActiveIndex == -1) ? null : ItemsSource[ActiveIndex]; }
            set
            {
                if (value != null)
                {
                    ActiveIndex = ItemsSource.IndexOf(value);
                    if (SelectedItems.Contains(value) == false)
                    {
                        SelectedItems.Add(value);
                    }
                }
                else
                {
                    ActiveIndex = -1;
                }

                SelectionChangedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Compares the current mouse position with the active row's rectangle in viewport
        /// coordinates.
        /// </summary>
        public bool IsActiveItemHovered()
        {
            if (ActiveIndex == -1)
            {
                return false;
            }

            Rect activeItemRect = GetItemRect(ActiveIndex);
            Point pt = Mouse.GetPosition(this);
            return activeItemRect.Contains(pt);
        }

        public void SelectItemAtMousePointer()
        {
            Point pt = Mouse.GetPosition(this);
            SelectItemAtPoint(pt, false, true);
        }

        /// <summary>
        /// Points inside the header row return false and change nothing.
        /// </summary>
        private bool SelectItemAtPoint(Point pt, bool keepSelectionWithin, bool toggle)
        {
            if (pt.Y < ActualHeaderHeight)
            {
                return false;
            }

            int newActiveIndex = GetItemIndexByLocation(pt.Y, keepSelectionWithin);
            return SelectItem(newActiveIndex, toggle);
        }

        public bool ShowSelectionBorder { get; set; } = true;

        private int _selectionStartIndex = 0;

        /// <summary>
        /// Applies a new active index according to the modifier keys and returns false if the
        /// change was refused. The value -1 clears the selection unless Ctrl or Shift is held.
        /// Modifiers are compared for equality, so Ctrl and Shift held together count as neither
        /// and act like a plain click. After a change, the active row is scrolled into view or
        /// redrawn, then SelectionChangedCallback runs.
        /// </summary>
        private bool SelectItem(int newActiveIndex, bool toggle)
        {
            bool selectionChanged = false;
            bool isControl = Keyboard.Modifiers == ModifierKeys.Control;
            bool isShift = Keyboard.Modifiers == ModifierKeys.Shift;

            if (newActiveIndex == -1)
            {
                if (isControl || isShift)
                {
                    return false;
                }

                if (ChangeActiveIndex(newActiveIndex) == false)
                {
                    return false;
                }

                SelectedItems.Clear();
                selectionChanged = true;

                _selectionStartIndex = 0;
            }
            else if (AllowMultiSelect == false || (AllowMultiSelect && isControl == false && isShift == false))
            {
                // Skipped when the row is already the single selection, so repeated clicks raise
                // no callback.
                if (ActiveIndex != newActiveIndex || SelectedItems.Count != 1)
                {
                    if (ChangeActiveIndex(newActiveIndex) == false)
                    {
                        return false;
                    }

                    SelectedItems.Clear();
                    // The new active row becomes the anchor for a later Shift range.
                    _selectionStartIndex = ActiveIndex;
                    SelectedItems.Add(ItemsSource[ActiveIndex]);
                    selectionChanged = true;
                }
            }
            else if (isControl)
            {
                if (ChangeActiveIndex(newActiveIndex) == false)
                {
                    return false;
                }

                if (toggle)
                {
                    if (SelectedItems.Contains(ItemsSource[ActiveIndex]))
                    {
                        SelectedItems.Remove(ItemsSource[ActiveIndex]);
                    }
                    else
                    {
                        SelectedItems.Add(ItemsSource[ActiveIndex]);
                    }
                }

                selectionChanged = true;
            }
            else if (isShift)
            {
                if (ChangeActiveIndex(newActiveIndex) == false)
                {
                    return false;
                }

                SelectedItems.Clear();

                // Example: anchor 2 and new row 5 select items 2 through 5; anchor 5 and new row 2
                // are swapped to give the same range.
                int startIndex = _selectionStartIndex;
                int endIndex = ActiveIndex;
                if (startIndex > endIndex)
                {
                    HelperUtil.Swap(ref startIndex, ref endIndex);
                }

                for (int i = startIndex; i <= endIndex; i++)
                {
                    SelectedItems.Add(ItemsSource[i]);
                }

                selectionChanged = true;
            }

            if (selectionChanged)
            {
                if (EnsureVisible(ActiveIndex, false) == false)
                {
                    Refresh();
                }

                SelectionChangedCallback?.Invoke();
            }

            return true;
        }

        /// <summary>
        /// Adds every item, makes row 0 active when none was, redraws and notifies. A null
        /// ItemsSource leaves the selection empty. SelectionChangingCallback is not consulted.
        /// </summary>
        public void SelectAll()
        {
            SelectedItems.Clear();
            foreach (object obj in ItemsSource ?? Array.Empty<object>())
            {
                SelectedItems.Add(obj);
            }

            if (ActiveIndex == -1 && SelectedItems.Any())
            {
                ActiveIndex = 0;
            }

            Refresh();
            SelectionChangedCallback?.Invoke();
        }

        /// <summary>
        /// SelectionChangedCallback runs even when refresh is false.
        /// </summary>
        public void UnselectAll(bool refresh = true)
        {
            SelectedItems.Clear();
            ActiveIndex = -1;

            if (refresh)
            {
                Refresh();
            }

            SelectionChangedCallback?.Invoke();
        }

        /// <summary>
        /// Appends the item, then re-sorts by the current SortColumn, so the item may not end up
        /// last; its index is looked up after sorting. A null ItemsSource or item does nothing. The
        /// Shift anchor is reset to 0.
        /// </summary>
        public void AddItem(object item, bool select, bool unselectAll, bool makeActive, bool refresh)
        {
            if (ItemsSource != null && item != null)
            {
                ItemsSource.Add(item);
                Sort();

                if (unselectAll)
                {
                    SelectedItems.Clear();
                }

                bool selectionChanged = false;
                if (select == true && SelectedItems.Contains(item) == false)
                {
                    SelectedItems.Add(item);
                    selectionChanged = true;
                }

                if (makeActive)
                {
                    // Set directly, so SelectionChangingCallback is not consulted.
                    ActiveIndex = ItemsSource.IndexOf(item);
                }

                if (refresh)
                {
                    if (EnsureVisible(ActiveIndex, false) == false)
                    {
                        Refresh();
                    }
                }

                _selectionStartIndex = 0;

                if (selectionChanged && SelectionChangedCallback != null)
                {
                    SelectionChangedCallback();
                }
            }
        }

        /// <summary>
        /// Remembers the active item before removal so that its index can be found again
        /// afterwards. Assigning ActiveItem always raises SelectionChangedCallback, and a second
        /// call follows when the removed item was selected.
        /// </summary>
        public void RemoveItem(object item, bool refresh)
        {
            if (ItemsSource != null && item != null && ItemsSource.IndexOf(item) > -1)
            {
                object? currentActiveItem = ActiveItem;
                ItemsSource.Remove(item);

                bool selectionChanged = false;
                if (SelectedItems.Contains(item))
                {
                    SelectedItems.Remove(item);
                    selectionChanged = true;
                }

                // Reference comparison: removing the active item leaves ActiveIndex at -1.
                if (currentActiveItem == item)
                {
                    ActiveItem = null;
                }
                else
                {
                    ActiveItem = currentActiveItem;
                }

                if (refresh)
                {
                    Refresh();
                }

                _selectionStartIndex = 0;

                if (selectionChanged && SelectionChangedCallback != null)
                {
                    SelectionChangedCallback();
                }
            }
        }

        /// <summary>
        /// Keeps the position and selection membership. ActiveIndex is unchanged, so it now points
        /// at newItem if oldItem was active. No callbacks run.
        /// </summary>
        public void ReplaceItem(object oldItem, object newItem, bool refresh)
        {
            if (ItemsSource != null && oldItem != null && newItem != null)
            {
                int oldItemIndex = ItemsSource.IndexOf(oldItem);
                if (oldItemIndex > -1)
                {
                    ItemsSource.Remove(oldItem);
                    ItemsSource.Insert(oldItemIndex, newItem);

                    if (SelectedItems.Contains(oldItem))
                    {
                        SelectedItems.Remove(oldItem);
                        SelectedItems.Add(newItem);
                    }

                    if (refresh)
                    {
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Applies only a positive fit width; GetColumnFitWidth returns 0 when there are no items,
        /// leaving the width as it was.
        /// </summary>
        private void FitColumn(int col)
        {
            double fitWidth = GetColumnFitWidth(col);
            if (fitWidth > 0) _columns[col].Width = fitWidth;
            Refresh();
        }

        /// <summary>
        /// Takes the widest of the bold header text, when headers are shown, and every cell's text,
        /// each plus twice TextMargin; column 0 also adds the image strip. The result is clamped to
        /// 25 through 1000, then to limitWidth when that is positive. Every item is measured, so
        /// the cost grows with the list.
        /// </summary>
        public double GetColumnFitWidth(int col, double limitWidth = 0)
        {
            double padding = TextMargin * 2;
            if (_itemsSource == null)
            {
                return 0;
            }

            double w = 0;
            if (ShowColumnHeaders)
            {
                w = WpfUtil.FormatText(_columns[col].Name, FontName, FontSize, true, _itemTextBrush).Width + padding;
            }

            // Example: 2 images of 16 with margins 2 and 5 add 39 pixels to every cell width in
            // column 0.
            double imagesWidth = (col == 0) ? (ImageCount * ImageSize) + BeforeImageMargin + AfterImageMargin : 0;
            for (int i = 0; i <= _itemsSource.Count - 1; i++)
            {
                double nextW = WpfUtil.FormatText(GetCellText(i, col), FontName, FontSize, false, _itemTextBrush).Width + padding + imagesWidth;
                if (nextW > w)
                {
                    w = nextW;
                }
            }

            double finalWidth = w;
            NumberUtil.MakeBetween(ref finalWidth, 25, 1000);

            if (limitWidth > 0 && finalWidth > limitWidth)
            {
                finalWidth = limitWidth;
            }

            return finalWidth;
        }

        public bool AllowColumnSorting { get; set; }

        public void Sort()
        {
            Sort(SortColumn);
        }

        /// <summary>
        /// Sorts ItemsSource in place through an ArrayList adapter, so the caller's list itself is
        /// reordered. Nothing happens unless the column has a direction. The active item is tracked
        /// by reference, its index is restored afterwards, and it is scrolled into view.
        /// </summary>
        private void Sort(ListViewColumn? column)
        {
            if (ItemsSource == null)
            {
                return;
            }

            if (column != null && column.SortDirection != null)
            {
                object? activeItem = ActiveItem;

                ArrayList lst = ArrayList.Adapter(ItemsSource);
                // The comparer receives the property name, the cached getter (which may be null)
                // and whether to sort descending.
                lst.Sort(new FastObjectComparer(column.PropertyName, _propertyGetter, column.SortDirection == ListSortDirection.Descending));

                if (activeItem != null)
                {
                    ActiveIndex = ItemsSource.IndexOf(activeItem);
                    if (EnsureVisible(ActiveIndex, false) == false)
                    {
                        Refresh();
                    }
                }
                else
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Null when no column is sorted.
        /// </summary>
        public ListViewColumn? SortColumn
        {
            get { return _columns.SingleOrDefault(obj => obj.SortDirection != null); }
        }

        /// <summary>
        /// Moving requires exactly one selected item and a neighbor in that direction.
        /// </summary>
        public bool CanMoveUp
        {
            get
            {
                return SelectedItems.Count == 1 && ActiveIndex > 0;
            }
        }

        public bool CanMoveDown
        {
            get
            {
                return SelectedItems.Count == 1 && ActiveIndex < ItemsSource.Count - 1;
            }
        }

        /// <summary>
        /// Moves the active item one place up by removing and re-inserting it. It then re-activates
        /// the item through ActiveItem, which raises SelectionChangedCallback, and clears the sort
        /// indicators.
        /// </summary>
        public void MoveUp()
        {
            if (CanMoveUp == false)
            {
                return;
            }

            object item = ActiveItem;
            int oldItemIndex = ItemsSource.IndexOf(item);
            ItemsSource.Remove(item);
            ItemsSource.Insert(oldItemIndex - 1, item);
            ActiveItem = item;
            ResetSort();
            Refresh();
        }

        public void MoveDown()
        {
            if (CanMoveDown == false)
            {
                return;
            }

            object item = ActiveItem;
            int oldItemIndex = ItemsSource.IndexOf(item);
            ItemsSource.Remove(item);
            ItemsSource.Insert(oldItemIndex + 1, item);
            ActiveItem = item;
            ResetSort();
            Refresh();
        }

        private void textCompositionManager_TextInput(object sender, TextCompositionEventArgs e)
        {
            Find(e.Text);
            // Marked handled so the typed text does not reach parent elements.
            e.Handled = true;
        }

        public string SearchPropertyName { get; set; } = string.Empty;

        /// <summary>
        /// Searches from the row after the active one to the end, then wraps from the top to just
        /// before the active row; the first match is activated. Each text input event is searched
        /// on its own, with no accumulated prefix. Without a SearchPropertyName, nothing happens.
        /// </summary>
        private void Find(string text)
        {
            if (string.IsNullOrEmpty(SearchPropertyName))
            {
                return;
            }

            int from = ActiveIndex == -1 ? 0 : ActiveIndex + 1;
            if (FindInternal(text, from, ItemCount - 1) == false)
            {
                if (ActiveIndex > -1)
                {
                    FindInternal(text, 0, ActiveIndex - 1);
                }
            }
        }

        private bool FindInternal(string text, int from, int to)
        {
            for (int i = from; i <= to; i++)
            {
                object o = GetPropertyValue(i, SearchPropertyName);
                // string.StartsWith(string) is a culture-sensitive prefix match. Only ActiveIndex
                // changes; SelectedItems and the callbacks are not touched.
                if (o != null && o.ToString().StartsWith(text))
                {
                    ActiveIndex = i;
                    if (EnsureVisible(ActiveIndex, false) == false)
                    {
                        Refresh();
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the available size as the viewport and recomputes the extent. It pulls the
        /// offsets back into range when the viewport grew or the extent shrank, then recomputes the
        /// visible range. The base Canvas measure is returned unchanged.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            _viewport = availableSize;
            CalculateExtent();

            double viewportWidth = ViewportWidth;
            if (viewportWidth >= _extent.Width)
            {
                SetHorizontalOffset(0);
            }
            else if (_offset.X + viewportWidth >= _extent.Width)
            {
                SetHorizontalOffset(_extent.Width - viewportWidth);
            }

            double viewportHeight = ViewportHeight;
            if (viewportHeight >= _extent.Height)
            {
                SetVerticalOffset(0);
            }
            else if (_offset.Y + viewportHeight >= _extent.Height)
            {
                SetVerticalOffset(_extent.Height - viewportHeight);
            }

            CalculateVisibleRange();

            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Recomputes the range after arrange and tells the ScrollViewer to re-read the extent,
        /// viewport and offsets.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            CalculateExtentAndVisibleRange();
            ScrollOwner.InvalidateScrollInfo();

            return base.ArrangeOverride(finalSize);
        }

        public int VisibleItemCount
        {
            get { return _visibleItemCount; }
        }

        public int VisibleColumnCount
        {
            get { return _visibleColumnCount; }
        }

        public int FirstVisibleItem
        {
            get { return _firstVisibleItem; }
        }

        public int LastVisibleItem
        {
            get { return _lastVisibleItem; }
        }

        public int FirstVisibleColumn
        {
            get { return _firstVisibleColumn; }
        }

        public int LastVisibleColumn
        {
            get { return _lastVisibleColumn; }
        }

        public void SetHorizontalOffset(double offsetX)
        {
            SetScrollOffset(offsetX, _offset.Y);
        }

        public void SetVerticalOffset(double offsetY)
        {
            SetScrollOffset(_offset.X, offsetY);
        }

        /// <summary>
        /// Returns the rectangle unchanged and does no scrolling.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        /// <summary>
        /// Stored only; the offset setters do not read these flags.
        /// </summary>
        public bool CanVerticallyScroll { get; set; }

        public bool CanHorizontallyScroll { get; set; }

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

        public ScrollViewer ScrollOwner { get; set; }

        /// <summary>
        /// Scrolls by one row.
        /// </summary>
        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + ItemHeight);
        }

        /// <summary>
        /// Horizontal line scrolling moves 10 pixels.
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
            SetVerticalOffset(VerticalOffset - ItemHeight);
        }

        /// <summary>
        /// The wheel scrolls 6 rows. In hover mode, the row now under the pointer is selected,
        /// since the content moved beneath it.
        /// </summary>
        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + ItemHeight * MouseWheelScrollRowCount);
            Point pt = Mouse.GetPosition(this);
            if (MouseSelectionMode == MouseSelectionMode.Hover)
            {
                SelectItemAtPoint(pt, KeepSelectionWithin, false);
            }
        }

        /// <summary>
        /// Horizontal wheel steps are 30 pixels.
        /// </summary>
        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - HorizontalLineScrollAmout * 3);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + HorizontalLineScrollAmout * 3);
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - ItemHeight * MouseWheelScrollRowCount);
            Point pt = Mouse.GetPosition(this);
            if (MouseSelectionMode == MouseSelectionMode.Hover)
            {
                SelectItemAtPoint(pt, KeepSelectionWithin, false);
            }
        }

        /// <summary>
        /// Pages by the full viewport height, header included; SetScrollOffset then clamps the
        /// offset and rounds it to a whole row.
        /// </summary>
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

        public double GetTotalWidthOfColumns()
        {
            double width = 0;
            for (int i = 0; i <= _columns.Count - 1; i++)
            {
                width += _columns[i].Width;
            }

            return width;
        }

        /// <summary>
        /// Sum of the widths of the columns before index. Example: widths 100, 80 and 120 give 180
        /// for index 2 and 0 for index 0.
        /// </summary>
        public double GetColumnLocationByIndex(int index)
        {
            double width = 0;
            for (int i = 0; i <= index; i++)
            {
                if (i == index)
                {
                    return width;
                }

                width += _columns[i].Width;
            }

            return width;
        }

        /// <summary>
        /// Walks the cumulative column widths and returns the first column whose span contains x.
        /// Example: widths 100 and 80 give 0 for x = 50 and 1 for x = 150. For x = 250, it returns
        /// -1, or the last column when the fallback flag is set.
        /// </summary>
        public int GetColumnIndexByLocation(double x, bool returnFirstOrLastIndexIfNotWithin = false)
        {
            int retValue = -1;
            if (x < 0)
            {
                if (returnFirstOrLastIndexIfNotWithin)
                {
                    retValue = 0;
                }

                return retValue;
            }

            double cumulativeWidth = 0;
            for (int i = 0; i <= _columns.Count - 1; i++)
            {
                double prevWidth = cumulativeWidth;
                cumulativeWidth += _columns[i].Width;
                if (NumberUtil.IsBetween(x, prevWidth, cumulativeWidth, true, true))
                {
                    retValue = i;
                    break;
                }
            }

            if (retValue == -1 & returnFirstOrLastIndexIfNotWithin)
            {
                retValue = _columns.Count - 1;
            }

            return retValue;
        }

        /// <summary>
        /// Returns the first column whose right edge lies within resizeOffset pixels of x. Example:
        /// widths 100 and 80 give 0 for x = 99 and 1 for x = 181.
        /// </summary>
        public int GetColumnIndexByEdgeLocation(double x, int resizeOffset = 3)
        {
            int retValue = -1;
            if (x >= 0)
            {
                double totalWidth = 0;
                for (int i = 0; i <= _columns.Count - 1; i++)
                {
                    totalWidth += _columns[i].Width;
                    if (NumberUtil.IsBetween(x, totalWidth - resizeOffset, totalWidth + resizeOffset, true, true))
                    {
                        retValue = i;
                        break;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Converts viewport X to content X by adding HorizontalOffset before the edge search.
        /// </summary>
        private int GetColumnHeaderEdgeIndex(Point pt)
        {
            if (IsPointOverColumnHeaderRow(pt) == false)
            {
                return -1;
            }

            return GetColumnIndexByEdgeLocation(pt.X + HorizontalOffset);
        }

        private int GetColumnHeaderIndex(Point pt)
        {
            if (IsPointOverColumnHeaderRow(pt) == false)
            {
                return -1;
            }

            return GetColumnIndexByLocation(pt.X + HorizontalOffset);
        }

        /// <summary>
        /// The header row spans Y from 0 to the header height; with headers hidden, it is only the
        /// line Y = 0.
        /// </summary>
        private bool IsPointOverColumnHeaderRow(Point pt)
        {
            return NumberUtil.IsBetween(pt.Y, 0, ActualHeaderHeight);
        }

        /// <summary>
        /// Example: header 20, rows of 20, offset 0 and y = 45 give ceil(25 / 20) - 1 = 1. Results
        /// outside the visible range become -1, or the nearest visible row when keepSelectionWithin
        /// is set.
        /// </summary>
        private int GetItemIndexByLocation(double y, bool keepSelectionWithin)
        {
            int retValue = (int)Math.Ceiling((y + VerticalOffset - ActualHeaderHeight) / ItemHeight) - 1;
            if (retValue < _firstVisibleItem)
            {
                retValue = keepSelectionWithin ? _firstVisibleItem : -1;
            }

            if (retValue > _lastVisibleItem)
            {
                retValue = keepSelectionWithin ? _lastVisibleItem : -1;
            }

            return retValue;
        }

        /// <summary>
        /// Uses only the X coordinate plus the scroll offset. Example: ImageSize 16 and x = 20 give
        /// ceil(20 / 16) - 1 = 1, while x = 0 gives -1.
        /// </summary>
        private int GetImageIndexByLocation(double x)
        {
            if (ImageCount > 0)
            {
                int retValue = (int)Math.Ceiling((x + HorizontalOffset) / ImageSize) - 1;
                if (NumberUtil.IsBetween(retValue, 0, ImageCount - 1))
                {
                    return retValue;
                }
            }

            return -1;
        }

        /// <summary>
        /// Spans the full extent width; drawing clips it to the control.
        /// </summary>
        private Rect GetHeaderRect()
        {
            return new Rect(0, 0, _extent.Width, ActualHeaderHeight);
        }

        /// <summary>
        /// Row rectangle in viewport coordinates: header height plus index times row height, minus
        /// the vertical offset.
        /// </summary>
        private Rect GetItemRect(int index)
        {
            double itemOffset = index * ItemHeight + ActualHeaderHeight - VerticalOffset;
            return new Rect(0, itemOffset, _extent.Width, ItemHeight);
        }

        /// <summary>
        /// Insets by half a pixel so that the 1-pixel dashed pen stays inside the row.
        /// </summary>
        private Rect GetBorderRect(Rect rect)
        {
            Rect retRect = rect;
            retRect.Inflate(-0.5, -0.5);
            return retRect;
        }

        public const string DefaultFontName = "Segoe UI";
        public const int DefaultFontSize = 12;
        private const int MouseWheelScrollRowCount = 6;
        private const int HorizontalLineScrollAmout = 10;

        /// <summary>
        /// Set once by the static constructor and used for vertical centering of all text.
        /// </summary>
        public static double TextLineHeight;
        private const int SortIndicatorMargin = 4;

        /// <summary>
        /// Upward triangle 10 pixels wide and 5 tall, used for ascending columns.
        /// </summary>
        public Lazy<Geometry> ArrowUpGeometry = new Lazy<Geometry>(() =>
        {
            Geometry geometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 L 0,5");
            return geometry;
        });

        /// <summary>
        /// Downward triangle of the same size, used for descending columns.
        /// </summary>
        public Lazy<Geometry> ArrowDownGeometry = new Lazy<Geometry>(() =>
        {
            Geometry geometry = Geometry.Parse("M 0,0 L 5,5 L 10,0 L 0,0");
            return geometry;
        });

        /// <summary>
        /// Set by a header-edge double-click to block the sort on the next left-button release.
        /// </summary>
        private bool _suppressColumnSorting;

        #region Appearance

        private Color _itemBackColor;
        private Color _itemTextColor;

        private Color _selectedBackColor;
        private Color _selectedTextColor;

        private Color _separatorColor;

        private Color _headerBackColor;
        private Color _headerTextColor;
        private Color _headerDividerColor;

        private Brush _itemBackBrush;
        private Brush _itemTextBrush;
        private Brush _selectedBackBrush;
        private Brush _selectedTextBrush;
        private Brush _separatorBrush;

        private Brush _headerBackBrush;
        private Brush _headerTextBrush;
        private Brush _headerDividerBrush;

        private Pen? _selectedBorderPen;
        private Pen _separatorPen;
        private Pen _headerDividerPen;

        private Brush _glyphBrush;
        private Typeface _typeface;

        /// <summary>
        /// Each color setter builds a matching brush, plus a pen where one is needed, and freezes
        /// it. A frozen brush cannot change and can be reused across every OnRender call.
        /// </summary>
        public Color ItemBackColor
        {
            get { return _itemBackColor; }
            set
            {
                _itemBackColor = value;
                _itemBackBrush = new SolidColorBrush(_itemBackColor);
                _itemBackBrush.Freeze();
            }
        }

        public Color ItemTextColor
        {
            get { return _itemTextColor; }
            set
            {
                _itemTextColor = value;
                _itemTextBrush = new SolidColorBrush(_itemTextColor);
                _itemTextBrush.Freeze();
            }
        }

        public Color SelectedBackColor
        {
            get { return _selectedBackColor; }
            set
            {
                _selectedBackColor = value;
                _selectedBackBrush = new SolidColorBrush(_selectedBackColor);
                _selectedBackBrush.Freeze();
            }
        }

        public Color SelectedTextColor
        {
            get { return _selectedTextColor; }
            set
            {
                _selectedTextColor = value;
                _selectedTextBrush = new SolidColorBrush(_selectedTextColor);
                _selectedTextBrush.Freeze();
            }
        }

        public Color SeparatorColor
        {
            get { return _separatorColor; }
            set
            {
                _separatorColor = value;
                _separatorBrush = new SolidColorBrush(_separatorColor);
                _separatorBrush.Freeze();

                // A 1-pixel pen for the row separator lines, built from the frozen brush.
                _separatorPen = new Pen(_separatorBrush, 1);
                _separatorPen.Freeze();
            }
        }

        public Color HeaderDividerColor
        {
            get { return _headerDividerColor; }
            set
            {
                _headerDividerColor = value;
                _headerDividerBrush = new SolidColorBrush(_headerDividerColor);
                _headerDividerBrush.Freeze();

                _headerDividerPen = new Pen(_headerDividerBrush, 1);
                _headerDividerPen.Freeze();
            }
        }

        public Color HeaderBackColor
        {
            get { return _headerBackColor; }
            set
            {
                _headerBackColor = value;
                _headerBackBrush = new SolidColorBrush(_headerBackColor);
                _headerBackBrush.Freeze();
            }
        }

        public Color HeaderTextColor
        {
            get { return _headerTextColor; }
            set
            {
                _headerTextColor = value;
                _headerTextBrush = new SolidColorBrush(_headerTextColor);
                _headerTextBrush.Freeze();
            }
        }

        /// <summary>
        /// Created on first use from the SelectedBorderBrush resource, with 2-on and 2-off dashes.
        /// FindResource throws when the key is not found.
        /// </summary>
        public Pen? SelectedBorderPen
        {
            get
            {
                if (_selectedBorderPen == null)
                {
                    _selectedBorderPen = new Pen((Brush)FindResource("SelectedBorderBrush"), 1);
                    _selectedBorderPen.DashCap = PenLineCap.Square;
                    _selectedBorderPen.DashStyle = new DashStyle(new DoubleCollection(new[] { 2d, 2 }), 0);
                    _selectedBorderPen.Freeze();
                }

                return _selectedBorderPen;
            }
        }

        /// <summary>
        /// Reads theme colors and brushes by resource key; FindResource throws when a key is
        /// missing. Selected text reuses the item text color. The typeface is built from FontName
        /// as it is at this point.
        /// </summary>
        private void InitializeAppearance()
        {
            Background = (Brush)FindResource("NormalBackgroundBrush");

            ItemBackColor = (Color)FindResource("NormalBackgroundColor");
            ItemTextColor = (Color)FindResource("ControlTextColor");

            SelectedBackColor = (Color)FindResource("SelectedBackgroundColor");
            SelectedTextColor = ItemTextColor;

            SeparatorColor = (Color)FindResource("NormalBorderColor");

            HeaderBackColor = (Color)FindResource("HeaderBackgroundColor");
            HeaderTextColor = (Color)FindResource("ControlTextColor");
            HeaderDividerColor = (Color)FindResource("LightBorderColor");

            _glyphBrush = (Brush)FindResource("GlyphBrush");
            _typeface = new Typeface(FontName);
        }

        #endregion Appearance

        #region ToolTip

        /// <summary>
        /// The tooltip follows the mouse. The row, column and image index of its current target are
        /// remembered so that it is rebuilt only when the target changes.
        /// </summary>
        private ToolTip _toolTip = new ToolTip { Placement = PlacementMode.Mouse };
        private int _toolTipRow = -1;
        private int _toolTipColumn = -1;
        private int _toolTipImageIndex = -1;

        /// <summary>
        /// Closes the old tooltip on any change of target, then picks one of three sources. Over an
        /// image slot, it uses the image tooltip callback. Outside any row, it shows the header
        /// name when that is multiline or wider than its cell. Over a cell, it shows the text when
        /// that is multiline or wider than the cell.
        /// </summary>
        private void ShowToolTip(Point pt)
        {
            int row = GetItemIndexByLocation(pt.Y, KeepSelectionWithin);
            int col = GetColumnIndexByLocation(pt.X + HorizontalOffset);
            int imgIndex = GetImageIndexByLocation(pt.X);
            if (_toolTipRow == row && _toolTipColumn == col && _toolTipImageIndex == imgIndex)
            {
                return;
            }

            _toolTip.IsOpen = false;

            _toolTipRow = row;
            _toolTipColumn = col;
            _toolTipImageIndex = imgIndex;
            if (_toolTipColumn == -1)
            {
                return;
            }

            // An image tooltip needs a row, an image slot and the callback; the image slot must
            // also hold an image.
            if (_toolTipRow > -1 && imgIndex > -1 && GetImageToolTipCallback != null)
            {
                ImageSource? imgSrc = null;
                if (GetImageCallback != null)
                {
                    ImageSource[] imgSrcs = GetImageCallback(row);
                    if (!CollectionUtil.IsListNullOrEmpty(imgSrcs))
                    {
                        imgSrc = imgSrcs[imgIndex];
                    }
                }
                else
                {
                    // This branch indexes ImagePropertyNames with the slot index.
                    imgSrc = GetPropertyValue(row, ImagePropertyNames[imgIndex]) as ImageSource;
                }

                if (imgSrc != null)
                {
                    string? toolTip = GetImageToolTipCallback(row, imgIndex);
                    if (string.IsNullOrEmpty(toolTip) == false)
                    {
                        _toolTip.Content = toolTip;
                        _toolTip.IsOpen = true;
                        return;
                    }
                }
            }
            else if (_toolTipRow == -1)
            {
                string? toolTip = ControlsUtil.GetMultilineToolTip(_columns[_toolTipColumn].Name);
                if (string.IsNullOrEmpty(toolTip) == false)
                {
                    _toolTip.Content = toolTip;
                    _toolTip.IsOpen = true;
                    return;
                }

                // The reserve grows when the column is sorted, for the arrow and its margins.
                double headerReserveWidth = _columns[_toolTipColumn].SortDirection == null ? SortIndicatorMargin : SortIndicatorMargin + 12;
                double cellWidth = _columns[_toolTipColumn].Width - headerReserveWidth;
                double headerTextWidth = WpfUtil.FormatText(_columns[_toolTipColumn].Name, FontName, FontSize, true, _headerTextBrush).Width;
                if (headerTextWidth > cellWidth)
                {
                    _toolTip.Content = _columns[_toolTipColumn].Name;
                    _toolTip.IsOpen = true;
                    return;
                }
            }
            else
            {
                string? toolTip = GetCellText(row, col);
                if (string.IsNullOrEmpty(toolTip) == false)
                {
                    string? multilineToolTip = ControlsUtil.GetMultilineToolTip(toolTip);
                    if (string.IsNullOrEmpty(multilineToolTip) == false)
                    {
                        _toolTip.Content = multilineToolTip;
                        _toolTip.IsOpen = true;
                        return;
                    }

                    // The cell width is estimated with SortIndicatorMargin taken off, and column 0
                    // also loses the image strip. When the text is wider, the tooltip shows it
                    // abbreviated to 150 characters.
                    double cellWidth = _columns[_toolTipColumn].Width - SortIndicatorMargin;
                    if (col == 0)
                    {
                        double singleImageWidth = ImageCount * ImageSize;
                        double shrinkImageWidth = singleImageWidth + BeforeImageMargin + AfterImageMargin;
                        cellWidth -= shrinkImageWidth;
                    }

                    if (WpfUtil.FormatText(toolTip, FontName, FontSize, false, _itemTextBrush).Width > cellWidth)
                    {
                        _toolTip.Content = StringUtil.AbbreviateWithEllipsis(toolTip, 150);
                        _toolTip.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Also called on mouse leave and unload so that no tooltip stays open.
        /// </summary>
        protected void CloseToolTip()
        {
            if (_toolTip != null)
            {
                _toolTip.IsOpen = false;
            }
        }

        #endregion ToolTip
    }
}
