using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using Morph.Util;

namespace Morph.Controls.ListViewControl
{
    /// <summary>
    /// Custom control that renders a list of items.
    /// </summary>
    //==========================================================================================
    internal class ListViewControl : UserControl
    {
        /// <summary>
        /// The text to display when the list is empty.
        /// </summary>
        public static string DefaultNoItemsMessage = Localizer.Localize("The list is empty.");

        /// <summary>
        /// Property name in the item that has the value for
        /// the item name shown to the user.
        /// </summary>
        public string DisplayValuePropertyName { get; set; } = string.Empty;

        protected readonly ScrollViewerEx _scrollViewer;
        protected readonly ListViewWorkArea _workArea = new ();

        /// <summary>
        /// Instantiate a new ListView instance.
        /// </summary>
        public ListViewControl()
        {
            // The outer control takes no tab stop. Keyboard focus belongs to the work area, which
            // Focus forwards to.
            IsTabStop = false;
            // The scroll viewer wraps the work area, which does the actual rendering and
            // scrolling.
            _scrollViewer = ControlFactories.CreateScrollViewerEx(_workArea);
            // The work area scrolls itself, so it is given its owner to report extent and offset
            // changes to.
            _workArea.ScrollOwner = _scrollViewer;
            // The scroll viewer, not the work area, is the direct content, so the scroll bars
            // surround the rendered items.
            Content = _scrollViewer;
            // FindResource throws if the brush resource is not reachable from this control.
            Background = (Brush)FindResource("NormalBackgroundBrush");

            // A change in width must re-stretch a filling column, so every size change goes
            // through Resize.
            SizeChanged += (s, e) => { Resize(); };
        }

        /// <summary>
        /// When the keyboard focus within us changes, do a full update.
        /// </summary>
        /// <param name="e">The event data</param>
        //------------------------------------------------------------------------------------------
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // The view is fully redrawn both when focus enters and when it leaves, since focus can
            // change how items are painted.
            Update();
            base.OnIsKeyboardFocusWithinChanged(e);
        }

        /// <summary>
        /// Initializes the control states based on a list of objects of non-primitive data type.
        /// </summary>
        /// <param name="t">A type for items in the source list.</param> 
        /// <remarks>
        /// This method checks the item type and retrieves its property info using reflection.
        /// The list view will later use this information to display the items coordinated with 
        /// column properties.
        /// </remarks>
        public void Initialize(Type t) => _workArea.Initialize(t);

        /// <summary>
        /// Gets or sets the font name property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public string FontName
        {
            get => _workArea.FontName;
            set => _workArea.FontName = value;
        }

        /// <summary>
        /// Gets or sets the font size property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public int FontSize
        {
            get => _workArea.FontSize;
            set => _workArea.FontSize = value;
        }

        /// <summary>
        /// Gets or sets the collection of objects to render in the list.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public IList ItemsSource
        {
            get => _workArea.ItemsSource;

            set
            {
                _workArea.ItemsSource = value;
                // The new source can change whether the vertical scroll bar shows, so a filling
                // column is resized.
                Resize();
            }
        }

        /// <summary>
        /// Gets the count of items in the current list source collection.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public int ItemCount => _workArea.ItemCount;

        /// <summary>
        /// Gets or sets the height of item render area.
        /// </summary>
        /// <remarks>
        /// If a value larger than the minimum height required for the font 
        /// size is specified, the text will be vertically centered.
        /// </remarks>
        //------------------------------------------------------------------------------------------
        public double ItemHeight
        {
            get => _workArea.ItemHeight;
            set => _workArea.ItemHeight = value;
        }

        /// <summary>
        /// Gets or sets the height of text render area.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public double? MaxTextHeight
        {
            get => _workArea.MaxTextHeight;
            set => _workArea.MaxTextHeight = value;
        }

        /// <summary>
        /// Gets or sets the height of column header render area.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public double HeaderHeight
        {
            get => _workArea.HeaderHeight;
            set => _workArea.HeaderHeight = value;
        }

        /// <summary>
        /// Gets or sets the column header visibility status.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool ShowColumnHeaders
        {
            get => _workArea.ShowColumnHeaders;
            set => _workArea.ShowColumnHeaders = value;
        }

        /// <summary>
        /// Gets or sets the index of the active item in the source list.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public int ActiveIndex
        {
            get => _workArea.ActiveIndex;
            set => _workArea.ActiveIndex = value;
        }

        /// <summary>
        /// Gets the property value for the active item.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public object ActiveValue
        {
            get
            {
                // An ActiveIndex of -1 means no item is active, so there is no value to read.
                if (ItemsSource == null || ActiveIndex == -1) return null;

                // When no display property is set, the first column's property is used. If there
                // are no columns either, the empty DisplayValuePropertyName is passed through
                // unchanged.
                var propertyName = string.IsNullOrEmpty(DisplayValuePropertyName) &&
                                      !CollectionUtil.IsListNullOrEmpty(Columns)
                                   ? Columns[0].PropertyName
                                   : DisplayValuePropertyName;

                // The value is read by index from the work area, not from the item itself.
                return _workArea.GetPropertyValue(ActiveIndex, propertyName);
            }
        }

        /// <summary>
        /// Gets the active item value as string, if not null.
        /// Otherwise gets an empty string.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public string ActiveString
        {
            get
            {
                var v = ActiveValue;
                // A null value yields an empty string rather than null, so callers can use the
                // result directly.
                return v != null ? v.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets active item.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public object ActiveItem
        {
            get => _workArea.ActiveItem;
            set => _workArea.ActiveItem = value;
        }

        /// <summary>
        /// Checks if the active item is selected.
        /// </summary>
        /// <param name="allowOthersSelected">If it is true, the check is different selected
        /// vs active.</param>
        //------------------------------------------------------------------------------------------
        public bool IsActiveItemSelected(bool allowOthersSelected)
        {
            // This is false whenever there is no active item, even if other items are selected.
            var isItemSelected = ActiveItem is not null && SelectedItems.Contains(ActiveItem);

            if (isItemSelected && !allowOthersSelected)
            {
                // When other selections are not allowed, this is true only if the active item is
                // the one and only selected item.
                isItemSelected = SelectedItems.Count == 1;
            }

            return isItemSelected;
        }

        /// <summary>
        /// Checks if the active item is being hovered by the mouse.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool IsActiveItemHovered() => _workArea.IsActiveItemHovered();

        /// <summary>
        /// Gets or sets the source collection items those are selected.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public HashSet<object> SelectedItems
        {
            get => _workArea.SelectedItems;
            set => _workArea.SelectedItems = value;
        }

        /// <summary>
        /// Checks if any source collection items are selected.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool HasSelectedItems => SelectedItems is not null && SelectedItems.Count != 0;

        /// <summary>
        /// Gets the collection of column objects in the list.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public ListViewColumnCollection Columns
        {
            get => _workArea.Columns;
            set => _workArea.Columns = value;
        }

        /// <summary>
        /// Sets the collection of source items to render in columnar fashion.
        /// </summary>
        /// <param name="columns">The ViewColumn list.</param>
        //------------------------------------------------------------------------------------------
        public void SetColumns(List<ListViewColumn> columns)
        {
            // The existing columns are replaced rather than merged. The given list must not be
            // null.
            Columns.Clear();

            foreach (var c in columns)
            {
                // Columns are added in list order, so the first entry becomes column 0, which
                // FillSingleColumn and ActiveValue rely on.
                Columns.Add(c);
            }
        }

        /// <summary>
        /// Selects item at the current mouse location.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public void SelectItemAtMousePointer() => _workArea.SelectItemAtMousePointer();

        /// <summary>
        /// Selects all items.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public void SelectAll() => _workArea.SelectAll();

        /// <summary>
        /// Unselects all items.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public void UnselectAll() => _workArea.UnselectAll(true);

        //------------------------------------------------------------------------------------------
        public double GetTotalWidthOfColumns() => _workArea.GetTotalWidthOfColumns();

        /// <summary>
        /// Gets the actual width of vertical scrollbar of this control.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public double VerticalScrollBarWidth => SystemParameters.VerticalScrollBarWidth;

        /// <summary>
        /// Scrolls the contents up by one item height.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public void ScrollUp() => _workArea.SetVerticalOffset(_workArea.VerticalOffset - ItemHeight);

        /// <summary>
        /// Scrolls the contents down by one item height.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public void ScrollDown() => _workArea.SetVerticalOffset(_workArea.VerticalOffset + ItemHeight);

        /// <summary>
        /// Gets or sets the MouseSelectionMode property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public MouseSelectionMode MouseSelectionMode
        {
            get => _workArea.MouseSelectionMode;
            set => _workArea.MouseSelectionMode = value;
        }

        /// <summary>
        /// Gets or sets the KeepSelectionWithin property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool KeepSelectionWithin
        {
            get => _workArea.KeepSelectionWithin;
            set => _workArea.KeepSelectionWithin = value;
        }

        /// <summary>
        /// Gets or sets the ShowSelectionBorder property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool ShowSelectionBorder
        {
            get => _workArea.ShowSelectionBorder;
            set => _workArea.ShowSelectionBorder = value;
        }

        /// <summary>
        /// Gets or sets the SearchPropertyName property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public string SearchPropertyName
        {
            get => _workArea.SearchPropertyName;
            set => _workArea.SearchPropertyName = value;
        }

        /// <summary>
        /// Gets or sets the AllowItemDrag property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool AllowItemDrag
        {
            get => _workArea.AllowItemDrag;
            set => _workArea.AllowItemDrag = value;
        }

        /// <summary>
        /// Gets or sets the AllowColumnResizing property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool AllowColumnResizing
        {
            get => _workArea.AllowColumnResizing;
            set => _workArea.AllowColumnResizing = value;
        }

        /// <summary>
        /// Gets or sets the AllowColumnSorting property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool AllowColumnSorting
        {
            get => _workArea.AllowColumnSorting;
            set => _workArea.AllowColumnSorting = value;
        }

        /// <summary>
        /// Gets or sets the FallbackSortPropertyName property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public string FallbackSortPropertyName
        {
            get => _workArea.FallbackSortPropertyName;
            set => _workArea.FallbackSortPropertyName = value;
        }

        /// <summary>
        /// Gets or sets the AllowMultiSelect property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool AllowMultiSelect
        {
            get => _workArea.AllowMultiSelect;
            set => _workArea.AllowMultiSelect = value;
        }

        /// <summary>
        /// Gets or sets the HasCheckBoxes property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool HasCheckBoxes
        {
            get => _workArea.HasCheckBoxes;
            set => _workArea.HasCheckBoxes = value;
        }

        /// <summary>
        /// Gets or sets the ImageCount property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public int ImageCount
        {
            get => _workArea.ImageCount;
            set => _workArea.ImageCount = value;
        }

        /// <summary>
        /// Gets or sets the ImageSize property.
        /// Applies to all images in all columns.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public int ImageSize
        {
            get => _workArea.ImageSize;
            set => _workArea.ImageSize = value;
        }

        /// <summary>
        /// Gets or sets the image size for the overlay
        /// images.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public int OverlayImageSize
        {
            get => _workArea.OverlayImageSize;
            set => _workArea.OverlayImageSize = value;
        }

        /// <summary>
        /// Gets or sets the BeforeImageMargin property.
        /// Applies to all images in all columns.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public double BeforeImageMargin
        {
            get => _workArea.BeforeImageMargin;
            set => _workArea.BeforeImageMargin = value;
        }

        /// <summary>
        /// Gets or sets the AfterImageMargin property.
        /// Applies to all images in all columns.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public double AfterImageMargin
        {
            get => _workArea.AfterImageMargin;
            set => _workArea.AfterImageMargin = value;
        }

        /// <summary>
        /// Gets or sets the TextMargin property.
        /// Applies to all images in all columns.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public double TextMargin
        {
            get => _workArea.TextMargin;
            set => _workArea.TextMargin = value;
        }

        /// <summary>
        /// Gets or sets the ImagePropertyNames property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public string[] ImagePropertyNames
        {
            get => _workArea.ImagePropertyNames;
            set => _workArea.ImagePropertyNames = value;
        }

        /// <summary>
        /// Gets or sets the overlay image property names.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public string[] OverlayImagePropertyNames
        {
            get => _workArea.OverlayImagePropertyNames;
            set => _workArea.OverlayImagePropertyNames = value;
        }

        /// <summary>
        /// Clears out the current item source.
        /// </summary>
        /// <param name="clearColumns">If true, also clears out the columns.</param>
        //------------------------------------------------------------------------------------------
        public void Clear(bool clearColumns) => _workArea.Clear(clearColumns);

        /// <summary>
        /// Refreshes the view.
        /// </summary>
        public void Update() => _workArea.Update(true);

        /// <summary>
        /// Performs a Sort based on each column's sort direction.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public void Sort() => _workArea.Sort();

        /// <summary>
        /// Gets or sets the callback function that gets the image for an item
        /// at a given index and column.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, ImageSource[]> GetImageCallback
        {
            get => _workArea.GetImageCallback;
            set => _workArea.GetImageCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that gets the image for an
        /// overlay image at a given index and column.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, ImageSource[]> GetOverlayImageCallback
        {
            get => _workArea.GetOverlayImageCallback;
            set => _workArea.GetOverlayImageCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that gets the image tooltip text for an item
        /// at a given index and column.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, int, string> GetImageToolTipCallback
        {
            get => _workArea.GetImageToolTipCallback;
            set => _workArea.GetImageToolTipCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that gets the image opacity for an item
        /// at a given index.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, double> GetImageOpacityCallback
        {
            get => _workArea.GetImageOpacityCallback;
            set => _workArea.GetImageOpacityCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that gets the text color for an index.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, Brush> GetTextBrushCallback
        {
            get => _workArea.GetTextBrushCallback;
            set => _workArea.GetTextBrushCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that gets the text font style for an index.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, FontStyle> GetFontStyleCallback
        {
            get => _workArea.GetFontStyleCallback;
            set => _workArea.GetFontStyleCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that is called when an item image is clicked.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Action<int, int> ImageClickCallback
        {
            get => _workArea.ImageClickCallback;
            set => _workArea.ImageClickCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that is called when an item is clicked.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Action<int> ItemClickCallback
        {
            get => _workArea.ItemClickCallback;
            set => _workArea.ItemClickCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that is called when an item is double-clicked.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Action<int> ItemDoubleClickCallback
        {
            get => _workArea.ItemDoubleClickCallback;
            set => _workArea.ItemDoubleClickCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that is called before changing the selection.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, bool> SelectionChangingCallback
        {
            get => _workArea.SelectionChangingCallback;
            set => _workArea.SelectionChangingCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that is called when selected items change.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Action SelectionChangedCallback
        {
            get => _workArea.SelectionChangedCallback;
            set => _workArea.SelectionChangedCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that determines if the item separator should be drawn
        /// at a given index.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, bool> ShouldDrawSeparatorCallback
        {
            get => _workArea.ShouldDrawSeparatorCallback;
            set => _workArea.ShouldDrawSeparatorCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that determines if the item at a given index has a checkbox.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, bool> ItemHasCheckBoxCallback
        {
            get => _workArea.ItemHasCheckBoxCallback;
            set => _workArea.ItemHasCheckBoxCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that determines the context menu 
        /// the item at a given index.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, ContextMenu> GetItemContextMenuCallback
        {
            get => _workArea.GetItemContextMenuCallback;
            set => _workArea.GetItemContextMenuCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that is called before sorting starts.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Action BeforeSortCallback
        {
            get => _workArea.BeforeSortCallback;
            set => _workArea.BeforeSortCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that is called after sorting is done.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Action AfterSortCallback
        {
            get => _workArea.AfterSortCallback;
            set => _workArea.AfterSortCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that is called when dragging items starts.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Action<DataObject> ItemsDragStartingCallback
        {
            get => _workArea.ItemsDragStartingCallback;
            set => _workArea.ItemsDragStartingCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that is called when drag and drop
        /// operation is completed.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Action ItemsDragCompletedCallback
        {
            get => _workArea.ItemsDragCompletedCallback;
            set => _workArea.ItemsDragCompletedCallback = value;
        }

        /// <summary>
        /// Gets or sets the callback function that is called to get the custom content for an item.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public Func<int, int, FrameworkElement> GetCustomContentCallback
        {
            get => _workArea.GetCustomContentCallback;
            set => _workArea.GetCustomContentCallback = value;
        }

        /// <summary>
        /// Gets or sets the ItemContextMenu property.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public ContextMenu ItemContextMenu
        {
            get => _workArea.ItemContextMenu;
            set => _workArea.ItemContextMenu = value;
        }

        /// <summary>
        /// Creates and adds a column to the current columns collection.
        /// </summary>
        /// <param name="name">Column name displayed in the column header</param>
        /// <param name="propertyName">The property name from which the column value is obtained</param>
        /// <param name="width">The width of the column</param>
        //------------------------------------------------------------------------------------------
        public void AddColumn(string name, string propertyName, int width)
        {
            var col = new ListViewColumn(name, propertyName, width);
            // The column is appended, so it is shown after the existing columns.
            Columns.Add(col);
        }

        /// <summary>
        /// Creates and column is added to the current columns collection.
        /// </summary>
        /// <param name="name">The column name displayed in column header</param>
        /// <param name="propertyName">The property name from which the column value is obtained</param>
        /// <param name="displayPropertyName">The property name used for displaying the column value</param>
        /// <param name="width">The width of the column</param>
        /// <param name="alignment">Horizontal text alignment within the column</param>
        //------------------------------------------------------------------------------------------
        public void AddColumn(string name, string propertyName, string displayPropertyName, int width,
            TextAlignment alignment)
        {
            var col = new ListViewColumn(name, propertyName, displayPropertyName, width, alignment);
            // This is the same as the simpler overload, but it also sets a display property and
            // the text alignment.
            Columns.Add(col);
        }

        /// <summary>
        /// Ensures that an item is visible in the list.
        /// If not, performs a re-render of the list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="tryCenter">If true, tries to center the item, else just brings into view.</param>
        //------------------------------------------------------------------------------------------
        public void EnsureVisible(object item, bool tryCenter = false)
        {
            // A null source or a null item makes this a no-op.
            if (ItemsSource is null || item is null) return;

            // IndexOf gives -1 for an item not in the source, and that -1 is passed on to the work
            // area as is.
            int idx = ItemsSource.IndexOf(item);

            // When the work area reports that the item could not be brought into view, the whole
            // view source is recreated. That also resets the sorting info.
            if (!_workArea.EnsureVisible(idx, tryCenter))
            {
                // re-render on the spot
                this.Refresh();
            }
        }

        /// <summary>
        /// Sets a new active item.
        /// </summary>
        /// <param name="item">The item to make active.</param>
        //------------------------------------------------------------------------------------------
        public void SetActiveItem(object item)
        {
            // The selection is cleared first, so the new active item is not left beside old
            // selections. Scrolling comes last, once the active item is set.
            this.UnselectAll();

            ActiveItem = item;

            // This scrolls to ActiveItem as read back from the work area, not to the argument.
            this.EnsureVisible(ActiveItem);
        }

        /// <summary>
        /// Gets the number of items visible in the current viewport.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public int VisibleItemCount => _workArea.VisibleItemCount;

        /// <summary>
        /// Sets/Gets the horizontal scrolling flag.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool IsHorizontalScrollingEnabled
        {
            // Only Auto counts as enabled, so Hidden or Visible set elsewhere reads as false.
            get => _scrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto;

            set
            {
                // Disabled, not Hidden, is used when off, so content is laid out to the viewport
                // width instead of scrolling.
                _scrollViewer.HorizontalScrollBarVisibility
                    = value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            }
        }

        /// <summary>
        /// Gets or sets the text to display when the list source is empty.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public string NoItemsMessage
        {
            get => _workArea.NoItemsMessage;
            set => _workArea.NoItemsMessage = value;
        }

        /// <summary>
        /// Sets the keyboard focus on the control.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public new void Focus() => _workArea.Focus();

        /// <summary>
        /// Gets the width required to display the column contents.
        /// </summary>
        /// <param name="column">The column to calculate width for.</param>
        /// <param name="limitWidth">If > 0, the width will be limited to this width.
        /// </param>
        /// <returns>The width determined.</returns>
        //------------------------------------------------------------------------------------------
        public double GetColumnFitWidth(ListViewColumn column, double limitWidth = 0.0)
        {
            var idx = _workArea.Columns.IndexOf(column);
            // A column that is not in the collection gives -1 instead of a width.
            if (idx == -1) return -1.0;

            // A limitWidth of 0 or less means the fitted width is not capped.
            return _workArea.GetColumnFitWidth(idx, limitWidth);
        }

        /// <summary>
        /// Gets the width required to display the column contents.
        /// </summary>
        /// <param name="col">The index of the column.</param>
        /// <param name="limitWidth">If > 0, the width will be limited to this width.
        /// </param>
        /// <returns>The width determined.</returns>
        //------------------------------------------------------------------------------------------
        public double GetColumnFitWidth(int col, double limitWidth = 0.0)
            => _workArea.GetColumnFitWidth(col, limitWidth);

        /// <summary>
        /// Adds an item to the collection and optionally selects it.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <param name="select">If true, the added item will be selected.</param>
        /// <param name="unselectAll">If true, all items are unselected before adding the new item.</param>
        /// <param name="makeActive">If true, the added item will be made active.</param>
        /// <param name="refresh">If true, perform a display update after the item is added.</param>
        //------------------------------------------------------------------------------------------
        public void AddItem(object item, bool select, bool unselectAll, bool makeActive, bool refresh)
        {
            _workArea.AddItem(item, select, unselectAll, makeActive, refresh);
            // Adding an item can make the vertical scroll bar appear, so the filling column is
            // narrowed afterwards.
            Resize();
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <param name="refresh">If true, refresh the display after the item is removed.</param>
        //------------------------------------------------------------------------------------------
        public void RemoveItem(object item, bool refresh)
        {
            _workArea.RemoveItem(item, refresh);
            // Removing an item can make the vertical scroll bar disappear, so the filling column
            // is widened afterwards.
            Resize();
        }

        /// <summary>
        /// Replaces an item in the current item source collection.
        /// Preserves the selected/inactive status in the old item.
        /// </summary>
        /// <param name="oldItem">Existing item in the current collection.</param>
        /// <param name="newItem">New item with which the old item will be replaced.</param>
        /// <param name="refresh">If true, refreshes the view after replacing the item.</param>
        /// <remarks>
        /// Both, the old and new items, must be present in the display source list.
        /// After the new item is added, the old item will be removed from the collection.
        /// </remarks>
        //------------------------------------------------------------------------------------------
        public void ReplaceItem(object oldItem, object newItem, bool refresh)
            => _workArea.ReplaceItem(oldItem, newItem, refresh);

        /// <summary>
        /// Gets the property value for the item from the given property name.
        /// If the item exists in the source collection, member values will also be updated.
        /// </summary>
        /// <param name="item">The item from which to get property value.</param>
        /// <param name="propertyName">The property name from which the value to read.</param>
        /// <remarks>
        /// Reflection is used to get item property values.
        /// </remarks>
        //------------------------------------------------------------------------------------------
        public object GetPropertyValue(object item, string propertyName)
            => _workArea.GetPropertyValue(item, propertyName);

        /// <summary>
        /// Forces recreation of underlying view source and re-renders.
        /// </summary>
        /// <remarks>Also resets sorting info. Use this if view source needs to be reset.</remarks>
        //------------------------------------------------------------------------------------------
        public void Refresh() => _workArea.Refresh();

        /// <summary>
        /// Removes sorting on columns.
        /// </summary>
        /// <remarks>
        /// The sort description may still remain associated with column.
        /// </remarks>
        //------------------------------------------------------------------------------------------
        public void ResetSort() => _workArea.ResetSort();

        /// <summary>
        /// Gets whether the active item can be moved up.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool CanMoveUp => _workArea.CanMoveUp;

        /// <summary>
        /// Gets whether the active item can be moved down.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public bool CanMoveDown => _workArea.CanMoveDown;

        /// <summary>
        /// Moves the active item up by one index on the underlying source collection.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public void MoveUp() => _workArea.MoveUp();

        /// <summary>
        /// Moves the active item down by one index on the underlying source collection.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public void MoveDown() => _workArea.MoveDown();

        //------------------------------------------------------------------------------------------
        public bool ShouldFillSingleColumn { get; set; }
        /// <summary>
        /// Sizes the first column so that it fills the visible width. Call it again whenever the
        /// width or the item count changes.
        /// </summary>
        public void FillSingleColumn()
        {
            // Room for the vertical scroll bar is reserved only when there are more items than fit
            // in the viewport. With no source, or with every item visible, nothing is reserved, so
            // the column reaches the right edge.
            var scrollBarWidth = ItemsSource is not null && ItemsSource.Count > VisibleItemCount
                                    ? VerticalScrollBarWidth : 0.0;
            // Stretches the first column over the client width, less the borders and one extra
            // unit. There must be at least one column. Example: ActualWidth 400 with a 17-unit
            // scroll bar and 1-unit borders on each side gives 400 - 17 - 1 - 1 - 1 = 380.
            Columns[0].Width = ActualWidth - scrollBarWidth - BorderThickness.Left - BorderThickness.Right - 1;
        }

        //------------------------------------------------------------------------------------------
        void Resize()
        {
            // This is called after size changes, source replacement, and each add or remove. Each
            // of these can change the width or whether the scroll bar shows. It does nothing
            // unless ShouldFillSingleColumn is set.
            if (ShouldFillSingleColumn) FillSingleColumn();
        }
    }
}
