/*
 * Implements a WPF drop-down whose toggle button shows the chosen item's text and opens a popup
 * holding optional command buttons, a category filter combo, a search box and a list of T items
 * with a category column and a value column. Callers set the property-name strings first and then
 * call Initialize, because columns, filtering and pinning read and write item data through
 * FastPropertyGetter and FastPropertySetter keyed by those names. Opening the popup records the
 * current selection, and hovering moves the list's active item. Only Enter or a click accepts that
 * item; any other close restores the recorded one. Filter and search changes rebuild ItemsSource
 * from _items through FilterValues, which also recomputes pinned counts and column widths. Derived
 * classes supply pin persistence and commands through the virtual overrides and AddCommand.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Morph.Controls
{
    /// <summary>
    /// T must be a reference type because selection, the missing item and pinning compare and store
    /// items by reference and use null for "no selection".
    /// </summary>
    abstract class TwoColumnComboBox<T> : UserControl where T : class
    {
        /// Constants
        /// 
        private const int MaxVisibleItemCount = 20;
        /// <summary>
        /// The popup is never narrower than this, and the same value limits the filter column's
        /// measured fit width.
        /// </summary>
        private const int PopupMinWidth = 300;
        /// <summary>
        /// Height of the filter and search row.
        /// </summary>
        private const int FilterHeight = 34;
        /// <summary>
        /// Height added to the popup when command buttons exist; each command button is 5 less so
        /// it fits with its top margin.
        /// </summary>
        private const int CommandPanelHeight = 29;
        private const string StrMissing = "Missing";

        /// UI Elements
        /// 
        private ToggleButton _btnButton;
        private Image _imgImage;
        private TextBlockEx _tbText;
        private TextBlock _tbFilter;
        private TextBlock _tbSearch;
        private Popup _popup;
        private StackPanel _pnlButtons;        
        private ComboBoxEx _cboFilter;
        private FilterBox _ctlSearch;
        private ListViewControl.ListViewControl _lvwItems;

        private ListViewControl.ListViewColumn _colFilter;
        private ListViewControl.ListViewColumn _colValue;
        /// <summary>
        /// Measured widths; 0 for the filter column means it has not been measured yet, so
        /// SetUpColumnsAfterFiltering measures it once.
        /// </summary>
        private double _filterColumnFitWidth = 0;
        private double _valueColumnFitWidth = 0;

        private FastPropertyGetter _propertyGetter;
        private FastPropertySetter _propertySetter;

        /// <summary>
        /// Full unfiltered list. With pinning it holds each pinned object twice: once in a sorted
        /// section at the front and once at its regular position.
        /// </summary>
        private List<T> _items = new List<T>();
        /// <summary>
        /// Selected item passed to Initialize that was not among the items; it is appended, flagged
        /// and drawn with a warning image.
        /// </summary>
        public T MissingItem { get; set; }

        /// <summary>
        /// Optional equality used to find the selected item in the items and in the filtered list;
        /// null falls back to Equals.
        /// </summary>
        private IEqualityComparer<T> _comparer = null;

        public string FilterColumnName { get; set; } = string.Empty;
        public string FilterPropertyName { get; set; } = string.Empty;
        public string ValueColumnName { get; set; } = string.Empty;
        public string ValuePropertyName { get; set; } = string.Empty;
        public string DisplayValuePropertyName { get; set; } = string.Empty;
        public string IsPinnedPropertyName { get; set; } = string.Empty;
        public string IsMissingPropertyName { get; set; } = string.Empty;
        public string OrderingPropertyName { get; set; } = string.Empty;

        private bool _isPinnable;
        private int _pinnedCount = 0;       // It turns out this count is not updated after filtering.
        private int _filteredPinnedCount = 0;       // Pin button is managed from filtered item index.
        /// <summary>
        /// Selection recorded when the popup opens and after each accepted change; used to detect
        /// changes and to restore the selection on cancel.
        /// </summary>
        protected T _prevSelectedItem = null;
        /// <summary>
        /// Set by AcceptAndClosePopup just before closing so popup_Closed can tell an accepted
        /// close from a cancelled one.
        /// </summary>
        private bool _isSelectionAccepted = false;


        /// TwoColumnComboBox()
        /// 
        public TwoColumnComboBox()
        {
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;

            // Item properties are read and written by name through these helpers, so the
            // property-name strings must match members of T.
            _propertyGetter = new FastPropertyGetter(typeof(T));
            _propertySetter = new FastPropertySetter(typeof(T));

            {
                _btnButton = new ToggleButton();
                // The control template and brushes are looked up with FindResource, so these
                // resource keys must be reachable from the control.
                _btnButton.Template = (ControlTemplate)FindResource("MorphCustomToggleButton");
                _btnButton.Checked += new RoutedEventHandler(btnButton_Checked);
                _btnButton.Unchecked += new RoutedEventHandler(btnButton_Unchecked);
                this.Content = _btnButton;

                Grid grdTextPanel = new Grid();
                // Auto column for the optional status image, star column for the text.
                WpfUtil.AddGridColumns(grdTextPanel, GridLength.Auto, new GridLength(1.0, GridUnitType.Star));

                _imgImage = ControlFactories.CreateImage(null, 16, 16, new Thickness(5, 0, 0, 0),
                    HorizontalAlignment.Left, VerticalAlignment.Center);
                _imgImage.Visibility = Visibility.Collapsed;
                _imgImage.AddToGrid(grdTextPanel, 0, 0);

                _tbText = ControlFactories.CreateTextBlockEx(string.Empty, new Thickness(5, 0, 0, 0),
                    HorizontalAlignment.Stretch, VerticalAlignment.Center, isSelectable: false, isEditable: true);
                _tbText.Background = (Brush)FindResource("NormalBackgroundBrush");
                _tbText.AddToGrid(grdTextPanel, 1, 0);

                _btnButton.Content = grdTextPanel;
            }

            {
                _popup = new Popup();
                // StaysOpen false makes the popup close on a click outside it, which raises
                // popup_Closed.
                _popup.StaysOpen = false;
                _popup.PlacementTarget = _btnButton;
                _popup.Placement = PlacementMode.Bottom;
                _popup.HorizontalAlignment = HorizontalAlignment.Left;
                _popup.Width = PopupMinWidth;
                _popup.Height = 300;
                _popup.Focusable = false;
                _popup.IsOpen = false;
                _popup.Visibility = Visibility.Collapsed;
                _popup.Closed += new EventHandler(popup_Closed);

                Grid grdMain = new Grid();
                // Row 0 holds command buttons across all four columns, row 1 holds filter label,
                // filter combo, search label and search box, and row 2 holds the item list across
                // all columns.
                WpfUtil.AddGridColumns(grdMain, GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1.0, GridUnitType.Star));
                WpfUtil.AddGridRows(grdMain, GridLength.Auto, GridLength.Auto, new GridLength(1.0, GridUnitType.Star));

                Border bdrMain = ControlFactories.CreateBorder(grdMain, "NormalBackgroundBrush", "NormalBorderBrush");
                _popup.Child = bdrMain;

                _pnlButtons = ControlFactories.CreateStackPanel(Orientation.Horizontal);
                _pnlButtons.AddToGrid(grdMain, 0, 0, 4);

                _tbFilter = ControlFactories.CreateTextBlock(string.Empty, new Thickness(5), HorizontalAlignment.Stretch,
                    VerticalAlignment.Center, wrapText: false);
                _tbFilter.AddToGrid(grdMain, 0, 1);

                _cboFilter = ControlFactories.CreateComboBox(width: 100, margin: new Thickness(5), horizontalAlignment: HorizontalAlignment.Stretch,
                    verticalAlignment: VerticalAlignment.Center);
                _cboFilter.AddToGrid(grdMain, 1, 1);

                _tbSearch = ControlFactories.CreateTextBlock("Find", new Thickness(5), HorizontalAlignment.Stretch,
                    VerticalAlignment.Center, wrapText: false);
                _tbSearch.AddToGrid(grdMain, 2, 1);

                _ctlSearch = new FilterBox();
                _ctlSearch.Height = 24;
                _ctlSearch.Margin = new Thickness(5);
                _ctlSearch.VerticalAlignment = VerticalAlignment.Center;
                _ctlSearch.TextChanged += new TextChangedEventHandler(ctlSearch_TextChanged);
                _ctlSearch.AddToGrid(grdMain, 3, 1);

                _lvwItems = new ListViewControl.ListViewControl();
                _lvwItems.ShowColumnHeaders = false;
                _lvwItems.IsHorizontalScrollingEnabled = false;
                // Hover mode moves the active item as the mouse moves, so the active item while
                // open is only a candidate until it is accepted.
                _lvwItems.MouseSelectionMode = ListViewControl.MouseSelectionMode.Hover;
                _lvwItems.KeepSelectionWithin = true;
                _lvwItems.ShowSelectionBorder = false;
                _lvwItems.Margin = new Thickness(3);
                _lvwItems.ImageSize = 16;
                _lvwItems.GetImageCallback = GetImageCallback;
                _lvwItems.GetImageToolTipCallback = GetImageToolTipCallback;
                _lvwItems.ImageClickCallback = ImageClickCallback;
                _lvwItems.ItemClickCallback = ItemClickCallback;
                _lvwItems.ShouldDrawSeparatorCallback = ShouldDrawSeparatorCallback;
                // The callbacks are assigned before Initialize so the list has them from its first
                // use.
                _lvwItems.Initialize(typeof(T));
                _lvwItems.KeyUp += new KeyEventHandler(lvwItems_KeyUp);
                _lvwItems.AddToGrid(grdMain, 0, 2, 4);
                _lvwItems.MouseDown += new MouseButtonEventHandler(lvwItems_MouseDown);
            }
        }

        /// <summary>
        /// Adds a command button to the popup's top row; a click raises CommandButtonClick with the
        /// button's text as the command name.
        /// </summary>
        protected void AddCommand(string name, string toolTip, ImageSource image)
        {
            ImageTextButton btn = ControlFactories.CreateImageTextButton(name, image, height: CommandPanelHeight - 5, imageHeight: 16,
                imageWidth: 16, margin: new Thickness(5, 5, 5, 0));

            btn.ImageMargin = 3;
            btn.ToolTip = toolTip;
            btn.Click += (s, e) => { OnCommandButtonClick(btn.Text); };

            _pnlButtons.Children.Add(btn);
        }

        protected void EnableCommand(string name, bool isEnabled)
        {
            // SingleOrDefault requires command names to be unique among buttons; an unknown name
            // is ignored.
            ImageTextButton btn = _pnlButtons.Children.OfType<ImageTextButton>().SingleOrDefault(obj => obj.Text == name);
            if (btn != null)
            {
                WpfUtil.EnableControls(isEnabled, btn);
            }
        }

        /// <summary>
        /// Loads the items and rebuilds filter values, columns, pinned items and selection. The
        /// caller's list is kept, not copied, and is changed in place by the missing item and
        /// pinning. Example: categories "B", "A" and one empty give filter values All, N/A, A, B.
        /// </summary>
        protected void Initialize(List<T> items, T selectedItem = null, IEqualityComparer<T> comparer = null,
            bool isPinnable = false, int imageCount = 0)
        {
            // Detaching the handler keeps the ItemsSource and SelectedIndex changes below from
            // running FilterValues mid-setup; removing before the later add also keeps a single
            // subscription across repeated calls.
            _cboFilter.SelectionChanged -= new SelectionChangedEventHandler(cboFilter_SelectionChanged);
            _lvwItems.DisplayValuePropertyName = string.IsNullOrEmpty(DisplayValuePropertyName) ? ValuePropertyName : DisplayValuePropertyName;

            Clear();

            this._comparer = comparer;
            this._items = items;
            this._isPinnable = isPinnable;

            // A selected item not found in the list is appended so it can still be shown, and is
            // marked as missing.
            if (selectedItem != null && !_items.Contains(selectedItem, _comparer))
            {
                _items.Add(selectedItem);
                MissingItem = selectedItem;

                if (!string.IsNullOrEmpty(IsMissingPropertyName))
                {
                    SetPropertyValue(MissingItem, IsMissingPropertyName, true);
                }

                // The missing item needs at least one image slot for its warning image.
                _lvwItems.ImageCount = imageCount == 0 ? 1 : imageCount;
            }
            else
            {
                _lvwItems.ImageCount = imageCount;
            }

            if (_isPinnable)
            {
                // Pinning adds its own image slot in front, so the pin image is index 0 and the
                // others shift by one.
                _lvwItems.ImageCount++;
            }

            List<string> filterValues = _items.Select(obj => GetPropertyValue(obj, FilterPropertyName))
                .Where(obj => !string.IsNullOrEmpty(obj)).Distinct().OrderBy(obj => obj).ToList();

            if (_items.Any(obj => string.IsNullOrEmpty(GetPropertyValue(obj, FilterPropertyName))))
            {
                // "N/A" stands for items with an empty category; FilterValues maps it back to an
                // empty string.
                filterValues.Insert(0, "N/A");
            }

            // With a single value there is nothing to choose between, so "All" is only added for
            // two or more values.
            if (filterValues.Count > 1)
            {
                filterValues.Insert(0, "All");
            }

            _cboFilter.ItemsSource = filterValues;
            _cboFilter.SelectedIndex = 0;
            _cboFilter.SelectionChanged += new SelectionChangedEventHandler(cboFilter_SelectionChanged);

            _lvwItems.Columns.Clear();
            _colFilter = null;
            // The value column shows DisplayValuePropertyName when set, otherwise
            // ValuePropertyName; search always uses ValuePropertyName.
            _colValue = new ListViewControl.ListViewColumn(ValueColumnName, string.IsNullOrEmpty(DisplayValuePropertyName) ? ValuePropertyName : DisplayValuePropertyName);
            _lvwItems.Columns.Add(_colValue);

            if (_isPinnable)
            {
                // Pinned items must be placed at the front of _items before FilterValues counts
                // them.
                ReadPinnedItems();
            }

            FilterValues();

            WpfUtil.SetVisibility(!IsEmpty, _tbSearch, _ctlSearch, _tbFilter, _cboFilter);

            if (_popup.IsOpen)
            {
                SetPopupHeight();
                SetPopupWidth();
            }

            // Set after FilterValues because the setter looks the item up in the filtered
            // ItemsSource and does nothing when it is empty.
            SelectedItem = selectedItem;
            SetToggleButtonImage();
        }

        /// <summary>
        /// Lets the closed control change its selection from the keyboard; each change goes through
        /// SelectedItem and so raises SelectionChanged.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == Key.F4)
            {
                OpenPopup();
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                // With no active item, SelectedIndex is -1 and Down selects the first row; with
                // one row, -1 < 0 holds, so row 0 is chosen.
                if (!CollectionUtil.IsListNullOrEmpty(_lvwItems.ItemsSource) && SelectedIndex < _lvwItems.ItemsSource.Count - 1)
                {
                    SelectedItem = (T)_lvwItems.ItemsSource[SelectedIndex + 1];
                }

                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                if (!CollectionUtil.IsListNullOrEmpty(_lvwItems.ItemsSource) && SelectedIndex > 0)
                {
                    SelectedItem = (T)_lvwItems.ItemsSource[SelectedIndex - 1];
                }

                e.Handled = true;
            }
        }

        /// Callbacks
        /// 
        private void ItemClickCallback(int itemIndex)
        {
            AcceptAndClosePopup();
        }

        /// <summary>
        /// Returns images in slot order: pin image then missing image when pinnable, otherwise just
        /// the missing image; a null entry draws nothing.
        /// </summary>
        protected virtual ImageSource[] GetImageCallback(int itemIndex)
        {
            ImageSource pinnedImage = null;        // First, contains state
            ImageSource missingImage = null;       // Second, contains state

            T item = (T)_lvwItems.ItemsSource[itemIndex];

            // Reference comparison, so only the exact object stored as MissingItem gets the
            // warning.
            if (item == MissingItem)
            {
                missingImage = ResourceHelper.GetImageSource("Warning");
            }

            if (_isPinnable)
            {
                // The hovered active row shows a hover version of the pin so it reads as
                // clickable; other pinned rows show the plain pinned image.
                if (itemIndex == _lvwItems.ActiveIndex && _lvwItems.IsActiveItemHovered())
                {
                    pinnedImage = IsItemPinned(item) ? ResourceHelper.GetImageSource("Pin/Pinned_Hover") : ResourceHelper.GetImageSource("Pin/Pin_Hover");
                }
                else if (IsItemPinned(item))
                {
                    pinnedImage = ResourceHelper.GetImageSource("Pin/Pinned");
                }

                return new ImageSource[] { pinnedImage, missingImage };
            }
            else
            {
                return new ImageSource[] { missingImage };  
            }
        }

        /// <summary>
        /// The missing image's slot is 1 when pinnable and 0 otherwise, matching the array built by
        /// GetImageCallback.
        /// </summary>
        protected virtual string GetImageToolTipCallback(int itemIndex, int imageIndex)
        {
            if ((T)_lvwItems.ItemsSource[itemIndex] == MissingItem)
            {
                if (_isPinnable)
                {
                    if (imageIndex == 1)
                    {
                        return StrMissing;
                    }
                }
                else
                {
                    if (imageIndex == 0)
                    {
                        return StrMissing;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Handles a click on the pin image (slot 0), toggles the pin, rebuilds the filtered list
        /// and keeps the active row on the same item where possible.
        /// </summary>
        private void ImageClickCallback(int itemIndex, int imageIndex)
        {
            if (!_isPinnable)
            {
                return;
            }

            if (imageIndex == 0)
            {
                int filteredPinnedCountBefore = _filteredPinnedCount;
                bool wasPinned = TogglePin(itemIndex);

                // A click below the pinned section: pinning inserts a copy above, shifting the row
                // down by one, while unpinning removes the front copy, shifting it up by one.
                // Example: 2 pinned rows, click row 5 to pin gives active row 6.
                if (itemIndex > filteredPinnedCountBefore - 1)
                {
                    if (wasPinned)
                    {
                        _lvwItems.ActiveIndex++;
                    }
                    else
                    {
                        _lvwItems.ActiveIndex--;
                    }
                }
                else
                {
                    // A click inside the pinned section removes that row itself, so no row stays
                    // active.
                    _lvwItems.ActiveIndex = -1;
                }

                FilterValues();

                if (wasPinned)
                {
                    _lvwItems.ScrollDown();
                }
                else
                {
                    _lvwItems.ScrollUp();
                }

                _lvwItems.Update();
                SetPopupHeight();
            }
        }

        /// <summary>
        /// Draws a separator under the last pinned row of the filtered list; with no pinned rows
        /// the index is -1 and no row matches.
        /// </summary>
        private bool ShouldDrawSeparatorCallback(int itemIndex)
        {
            if (!_isPinnable)
            {
                return false;
            }

            return itemIndex == _filteredPinnedCount - 1;
        }

        /// Events
        /// 
        private void btnButton_Checked(object sender, RoutedEventArgs e)
        {
            OpenPopup();
        }

        private void btnButton_Unchecked(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        /// <summary>
        /// Keeps the toggle button in step with the closed popup and restores the selection unless
        /// it was accepted.
        /// </summary>
        private void popup_Closed(object sender, EventArgs e)
        {
            // Detached so setting IsChecked false here does not run ClosePopup again.
            _btnButton.Unchecked -= new RoutedEventHandler(btnButton_Unchecked);

            // When the popup closed because of a click on the button itself, it is left checked so
            // that click unchecks it rather than checking it again and reopening the popup.
            if (_btnButton != Mouse.DirectlyOver)
            {
                _btnButton.IsChecked = false;
            }

            _btnButton.Unchecked += new RoutedEventHandler(btnButton_Unchecked);

            if (!_isSelectionAccepted)
            {
                // Undoes the hover-driven change of the active item when the popup closed without
                // Enter or a click.
                _lvwItems.ActiveItem = _prevSelectedItem;
            }

            _btnButton.Focus();
        }

        private void cboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterValues();
            _lvwItems.EnsureVisible(_lvwItems.ActiveItem);
        }

        private void ctlSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterValues();
            // Filtering moves rows under a stationary pointer, so the hover selection is re-synced
            // to whatever row is now under it.
            _lvwItems.SelectItemAtMousePointer();
        }

        private void lvwItems_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AcceptAndClosePopup();
            }
            else if (e.Key == Key.Escape)
            {
                ClosePopup();
            }
        }

        private void lvwItems_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking an empty list closes the popup, since there is nothing to choose.
            if (_lvwItems.ItemCount == 0)
            {
                ClosePopup();
            }
        }

        /// Properties
        /// 
        public bool ShowColumnHeaders { get { return _lvwItems.ShowColumnHeaders; } set { _lvwItems.ShowColumnHeaders = value; } }
        public string FilterTitle { get { return _tbFilter.Text; } set { _tbFilter.Text = value; } }
        public IList ItemsSource { get { return _lvwItems.ItemsSource; } set { _lvwItems.ItemsSource = value; } }
        /// <summary>
        /// Checks the unfiltered items, so a search with no matches does not count as empty.
        /// </summary>
        public bool IsEmpty { get { return CollectionUtil.IsListNullOrEmpty(_items); } }

        /// <summary>
        /// Getting returns the list's active item. Setting looks the value up in the filtered
        /// ItemsSource by the comparer or Equals and shows its text and image, or clears the
        /// selection when it is null or not found. It raises SelectionChanged when the active item
        /// differs by reference from the last recorded one, and records the new one.
        /// </summary>
        public T SelectedItem
        {
            get { return _lvwItems.ActiveItem as T; }
            set
            {
                if (value == null)
                {
                    _lvwItems.ActiveItem = null;
                    _tbText.Text = string.Empty;
                    WpfUtil.SetVisibility(false, _imgImage);
                }
                else
                {
                    // With no rows nothing is found, so the call returns without changing the
                    // selection or raising an event.
                    if (CollectionUtil.IsListNullOrEmpty(ItemsSource))
                    {
                        return;
                    }

                    T item = null;

                    if (value != null)
                    {
                        if (_comparer != null)
                        {
                            item = (ItemsSource as IEnumerable<T>).FirstOrDefault(obj => _comparer.Equals(obj, value));
                        }
                        else
                        {
                            item = (ItemsSource as IEnumerable<T>).FirstOrDefault(obj => obj.Equals(value));
                        }
                    }

                    if (item != null)
                    {
                        _lvwItems.ActiveItem = item;
                        _tbText.Text = _lvwItems.ActiveString;
                        SetToggleButtonImage();
                    }
                    else
                    {
                        _lvwItems.ActiveItem = null;
                        _tbText.Text = string.Empty;
                        WpfUtil.SetVisibility(false, _imgImage);
                    }
                }

                // Updating _prevSelectedItem before raising keeps a handler that sets SelectedItem
                // again from raising a second event for the same change.
                if (_prevSelectedItem != _lvwItems.ActiveItem)
                {
                    SelectionChangedEventArgs e = new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new ArrayList() { _prevSelectedItem }, new ArrayList() { _lvwItems.ActiveItem });
                    _prevSelectedItem = _lvwItems.ActiveItem as T;
                    OnSelectionChanged(e);
                }
            }
        }

        public int SelectedIndex { get { return _lvwItems.ActiveIndex; } }

        /// ValidateRequired()
        /// 
        public bool ValidateRequired(string fieldName, Action beforeMessageCallback = null)
        {
            if (SelectedItem == null)
            {
                if (beforeMessageCallback != null)
                {
                    beforeMessageCallback();
                }

                Focus();
                MessageBoxHelper.ErrorMessageBox(fieldName + " is not specified.");
                return false;
            }

            return true;
        }

        /// Focus()
        /// 
        public void Focus()
        {
            _btnButton.Focus();
        }

        /// <summary>
        /// Asks the derived class which items are pinned, flags them and inserts them at the front
        /// sorted by the ordering property's string value, ahead of their regular positions.
        /// </summary>
        private void ReadPinnedItems()
        {
            List<T> pinnedItems = ReadPinnedItemsOverride(_items);

            if (!CollectionUtil.IsListNullOrEmpty(pinnedItems))
            {
                foreach (T item in pinnedItems)
                {
                    SetPropertyValue(item, IsPinnedPropertyName, true);
                }

                _items.InsertRange(0, pinnedItems.OrderBy(obj => GetPropertyValue(obj, OrderingPropertyName)));
            }
        }

        protected void SavePinnedItems()
        {
            // Passes the whole list and the pinned count; the pinned items are the first
            // _pinnedCount entries.
            SavePinnedItemsOverride(_items, _pinnedCount);
        }

        /// <summary>
        /// Default has no pins; a derived class returns the items to pin.
        /// </summary>
        protected virtual List<T> ReadPinnedItemsOverride(List<T> items)
        {
            return new List<T>();
        }

        protected virtual void SavePinnedItemsOverride(List<T> item, int pinnedCount)
        {
        }

        /// TogglePin()
        /// 
        private bool TogglePin(int itemIndex)
        {
            T item = (T)_lvwItems.ItemsSource[itemIndex];

            if (IsItemPinned(item))
            {
                SetPropertyValue(item, IsPinnedPropertyName, false);

                int index = _items.IndexOf(item);
                _items.RemoveAt(index);
                _pinnedCount--;
                _filteredPinnedCount--;

                SavePinnedItems();

                return false;
            }
            else
            {
                SetPropertyValue(item, IsPinnedPropertyName, true);

                string itemOrderingValue = GetPropertyValue(item, OrderingPropertyName);
                int index = -1;

                // Inserts before the first pinned item whose ordering value compares greater.
                // Example: pinned "A", "C" and new "B" gives index 1; new "D" finds none and goes
                // to the end, index 2.
                if (_pinnedCount > 0)
                {
                    for (int i = 0; i <= _pinnedCount - 1; i++)
                    {
                        if (GetPropertyValue(_items[i], OrderingPropertyName).CompareTo(itemOrderingValue) > 0)
                        {
                            index = i;
                            break;
                        }
                    }

                    if (index == -1)
                    {
                        index = _pinnedCount;
                    }

                    _items.Insert(index, item);
                }
                else
                {
                    _items.Insert(0, item);
                }

                _pinnedCount++;
                _filteredPinnedCount++;

                SavePinnedItems();

                return true;
            }
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Raises CommandButtonClick; the string overload below wraps the command name and calls
        /// this one.
        /// </summary>
        protected virtual void OnCommandButtonClick(StringEventArgs e)
        {
            CommandButtonClick?.Invoke(this, e);
        }

        public event StringEventHandler CommandButtonClick;

        protected virtual void OnCommandButtonClick(string command)
        {
            OnCommandButtonClick(new StringEventArgs(command));
        }

        /// FilterValues()
        /// 
        private void FilterValues()
        {
            string search = _ctlSearch.Text;
            string filter = (_cboFilter.SelectedItem != null) ? _cboFilter.SelectedItem.ToString() : string.Empty;
            var items = _items;
            
            if (_isPinnable)
            {
                // Each pinned object appears twice in _items, so the count of pinned entries is
                // halved. Example: 3 pinned items give 6 entries and a count of 3.
                _pinnedCount = items.Count(obj => IsItemPinned(obj)) / 2;
            }
            else
            {
                _pinnedCount = 0;
            }

            // Index 0 is either "All" or the only value there is, so filtering by category happens
            // only for a later index. Choosing "N/A" compares against an empty value.
            if (_cboFilter.SelectedIndex > 0)
            {
                items = _items.Where(obj => GetPropertyValue(obj, FilterPropertyName) == (filter == "N/A" ? string.Empty : filter)).ToList();
            }

            if (!string.IsNullOrWhiteSpace(search))
            {
                // Search matches ValuePropertyName as a case-insensitive substring; blank or
                // whitespace text leaves the list unfiltered.
                items = items.Where(obj => (GetPropertyValue(obj, ValuePropertyName)).StringContainsCaseInsensitive(search)).ToList();
            }

            ItemsSource = items;

            if (_isPinnable)
            {
                // Halved for the same reason; this count drives the separator and the pin-click
                // index arithmetic.
                _filteredPinnedCount = items.Count(obj => IsItemPinned(obj)) / 2;
            }
            else
            {
                _filteredPinnedCount = 0;
            }

            SetUpColumnsAfterFiltering();

            // Contains uses default equality here, not _comparer.
            if (_prevSelectedItem != null && items.Contains(_prevSelectedItem))
            {
                SelectedItem = _prevSelectedItem;
            }
        }

        /// <summary>
        /// Shows the gray category column only when "All" is chosen among several categories;
        /// otherwise every row shares one category and the value column takes the whole width.
        /// </summary>
        private void SetUpColumnsAfterFiltering()
        {
            if (_cboFilter.ItemsSource == null)
            {
                return;
            }

            if (_cboFilter.SelectedIndex > 0 || _cboFilter.Items.Count == 1)
            {
                if (_colFilter != null)
                {
                    _lvwItems.Columns.Remove(_colFilter);
                    _colFilter = null;
                }

                // A scrollbar appears only beyond 20 rows, since the popup height stops there.
                // Example: popup 300 wide, 12 rows gives value width 300 - 0 - 6 - 4 = 290.
                double vertScrollBarWidth = (ItemsSource.Count > MaxVisibleItemCount) ? _lvwItems.VerticalScrollBarWidth : 0;
                int spacer1 = 4;
                int spacer2 = 6;

                _colValue.Width = _popup.Width - vertScrollBarWidth - spacer2 - spacer1;
            }
            else
            {
                if (_colFilter == null)
                {
                    _colFilter = new ListViewControl.ListViewColumn(FilterColumnName, FilterPropertyName);
                    _colFilter.TextBrush = Brushes.Gray;
                    _lvwItems.Columns.Insert(0, _colFilter);

                    // The filter column's fit width is measured once and reused until
                    // SetPopupWidth measures it again.
                    if (_filterColumnFitWidth == 0)
                    {
                        _filterColumnFitWidth = _lvwItems.GetColumnFitWidth(_colFilter, PopupMinWidth);
                    }

                    _colFilter.Width = _filterColumnFitWidth;
                }

                double vertScrollBarWidth = (ItemsSource != null && ItemsSource.Count > MaxVisibleItemCount) ? _lvwItems.VerticalScrollBarWidth : 0;
                int spacer1 = 4;
                int spacer2 = 6;

                double spacer = _filterColumnFitWidth + _valueColumnFitWidth + vertScrollBarWidth + spacer2 + spacer1;

                // The value column fills the space left after the filter column when the popup is
                // wider than both fit widths together; otherwise it keeps its fit width.
                if (_popup.Width > spacer && _colValue != null)
                {
                    _colValue.Width = _popup.Width - _filterColumnFitWidth - vertScrollBarWidth - spacer2 - spacer1;
                }
                else
                {
                    _colValue.Width = _valueColumnFitWidth;
                }
            }
        }

        /// <summary>
        /// Measures both columns and the command row, then makes the popup the widest of the
        /// control, 300, the list and the buttons, widening the value column into any extra space.
        /// Example: control 250, filter 80, value 150, no scrollbar gives list 240 and buttons 200,
        /// so popup 300 and value 300 - 80 - 10 = 210.
        /// </summary>
        private void SetPopupWidth()
        {
            double vertScrollBarWidth = (ItemsSource != null && ItemsSource.Count > MaxVisibleItemCount) ? _lvwItems.VerticalScrollBarWidth : 0;
            int spacer1 = 4;
            int spacer2 = 6;

            if (_colFilter != null)
            {
                _filterColumnFitWidth = _lvwItems.GetColumnFitWidth(_colFilter, 300);
                _colFilter.Width = _filterColumnFitWidth;
            }

            if (_colValue != null)
            {
                _valueColumnFitWidth = _lvwItems.GetColumnFitWidth(_colValue, 500);
                _colValue.Width = _valueColumnFitWidth;
            }

            double filterColumnWidth = (_colFilter != null) ? _colFilter.Width : 0;
            double valueColumnWidth = (_colValue != null) ? _colValue.Width : 0;

            // Measuring with unlimited space gives the panel's natural width, not one limited by
            // the current popup.
            _pnlButtons.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double pnlButtonPanelWidth = _pnlButtons.DesiredSize.Width;

            double listViewWidth = filterColumnWidth + valueColumnWidth + vertScrollBarWidth + spacer2 + spacer1;
            _popup.Width = new double[] { ActualWidth, PopupMinWidth, listViewWidth, pnlButtonPanelWidth }.Max();

            if (_popup.Width > listViewWidth && _colValue != null)
            {
                _colValue.Width = _popup.Width - filterColumnWidth - vertScrollBarWidth - spacer2 - spacer1;
            }
        }

        /// <summary>
        /// Sizes the popup for up to 20 rows of the unfiltered list plus a fixed base and the
        /// command row when commands exist. Example: 5 items at height 20, no header or commands
        /// gives 43 + 100 = 143. With no items it uses a fixed 99.
        /// </summary>
        private void SetPopupHeight()
        {
            if (!IsEmpty)
            {
                double popuHeight = 43;

                if (_pnlButtons.Children.Count > 0)
                {
                    popuHeight += CommandPanelHeight;
                }

                if (_items.Count <= MaxVisibleItemCount)
                {
                    popuHeight += (_items.Count * _lvwItems.ItemHeight) + _lvwItems.HeaderHeight;
                }
                else
                {
                    popuHeight += (MaxVisibleItemCount * _lvwItems.ItemHeight) + _lvwItems.HeaderHeight;
                }

                _popup.Height = popuHeight;
            }
            else
            {
                _popup.Height = 99;
            }
        }

        /// <summary>
        /// Clears the list and shown text but leaves _items, MissingItem and the filter combo
        /// unchanged.
        /// </summary>
        public void Clear()
        {
            _lvwItems.Clear(true);
            _lvwItems.ItemsSource = null;
            _tbText.Text = string.Empty;
            WpfUtil.SetVisibility(false, _imgImage);
        }

        /// <summary>
        /// Copies the active row's status image to the closed button; with pinning it takes slot 1,
        /// so the pin image is never shown there.
        /// </summary>
        private void SetToggleButtonImage()
        {
            if (_lvwItems.ActiveItem != null)
            {
                ImageSource[] imageFile = GetImageCallback(_lvwItems.ActiveIndex);
                int textBlockItemImageIndex = _isPinnable ? 1 : 0;

                if (!CollectionUtil.IsListNullOrEmpty(imageFile) && imageFile[textBlockItemImageIndex] != null)
                {
                    string toolTip = GetImageToolTipCallback(_lvwItems.ActiveIndex, textBlockItemImageIndex);
                    _imgImage.Source = imageFile[textBlockItemImageIndex];
                    _imgImage.ToolTip = toolTip;
                    WpfUtil.SetVisibility(true, _imgImage);
                }
                else
                {
                    WpfUtil.SetVisibility(false, _imgImage);
                }
            }
            else
            {
                WpfUtil.SetVisibility(false, _imgImage);
            }
        }

        /// <summary>
        /// Commits the hovered row: shows its text, raises SelectionChanged when it differs from
        /// the recorded item, and marks the close as accepted before closing so popup_Closed keeps
        /// it.
        /// </summary>
        private void AcceptAndClosePopup()
        {
            _tbText.Text = _lvwItems.ActiveString;

            if (_prevSelectedItem != _lvwItems.ActiveItem)
            {
                SelectionChangedEventArgs e = new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new ArrayList() { _prevSelectedItem }, new ArrayList() { _lvwItems.ActiveItem });
                _prevSelectedItem = SelectedItem;
                SetToggleButtonImage();
                OnSelectionChanged(e);
            }

            _isSelectionAccepted = true;
            _popup.IsOpen = false;
        }

        /// <summary>
        /// Sizes the popup before opening, records the selection that a cancel restores, and clears
        /// the accepted flag from any earlier close.
        /// </summary>
        private void OpenPopup()
        {
            SetPopupWidth();
            SetPopupHeight();

            _isSelectionAccepted = false;
            _prevSelectedItem = SelectedItem;
            _popup.IsOpen = true;

            // Scrolls the current selection into view and focuses the list so Enter and Escape
            // reach lvwItems_KeyUp.
            _lvwItems.EnsureVisible(_lvwItems.ActiveItem, true);
            _lvwItems.Update();
            _lvwItems.Focus();
        }

        private void ClosePopup()
        {
            _popup.IsOpen = false;
        }

        private string GetPropertyValue(T item, string propertyName)
        {
            // A null property value is returned as an empty string, which filtering treats as the
            // "N/A" category.
            object val = _propertyGetter.Get(item, propertyName);
            return (val != null) ? val.ToString() : string.Empty;
        }

        private bool GetBoolPropertyValue(T item, string propertyName)
        {
            object val = _propertyGetter.Get(item, propertyName);
            // A null value reads as not pinned; a non-null value must be a bool.
            return val != null ? (bool)val : false;
        }

        private void SetPropertyValue(object obj, string propertyName, object value)
        {
            _propertySetter.Set(obj, propertyName, value);
        }

        private bool IsItemPinned(T item)
        {
            return GetBoolPropertyValue(item, IsPinnedPropertyName);
        }
    }
}
