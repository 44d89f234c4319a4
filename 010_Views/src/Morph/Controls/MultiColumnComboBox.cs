/*
 * Provides a drop-down selector whose toggle button shows the chosen item's text and an optional
 * image. Checking the button opens a popup holding optional command buttons, a sort bar, a filter
 * box and a GridHost list. Subclasses call Initialize with the items, the selected item, a
 * comparer and an image count, and call SetColumns to define the grid columns. Opening the popup
 * stores the current selection in _prevSelectedItem; accepting copies the grid's selected text to
 * the button and raises events, while any other close restores that selection. Filtering and the
 * "None" sort replace the grid's source, so grid row indexes can differ from Items indexes.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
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
using Views;

namespace Morph.Controls
{
    internal class MultiColumnComboBox<T> : UserControl where T : class
    {
        /// <summary>
        /// Row cap for the popup list: with more items the list height stays at 20 rows, and
        /// SetPopupWidth reserves room for a scroll bar.
        /// </summary>
        private const int MaxVisibleItemCount = 20;
        /// <summary>
        /// Lower bound for the popup width, taken together with the control's own width, the list
        /// width and the command panel width.
        /// </summary>
        private const int PopupMinWidth = 100;
        /// <summary>
        /// Fixed heights that SetPopupHeight adds for the command, filter and sort panels when each
        /// of them is shown.
        /// </summary>
        private const int CommandPanelHeight = 29;
        private const int FilterPanelHeight = 34;
        private const int SortPanelHeight = 25;
        /// <summary>
        /// Tooltip text that GetImageToolTipCallback returns for the image on the missing item's
        /// row.
        /// </summary>
        private const string StrMissing = "Missing";

        private readonly DragToggleButton _btnButton;
        private readonly Image _imgImage;
        private readonly EllipsisTextBlock _tbText;
        private readonly Popup _popup;
        private readonly StackPanel _pnlButtons;
        private readonly ValidatedTextBox _ctlFilter;
        private readonly StackPanel _pnlSort;
        private readonly GridHost _lvwItems;
        /// <summary>
        /// Used by Initialize's containment check and by the SelectedItem setter to match items;
        /// when null, default equality is used instead.
        /// </summary>
        private IEqualityComparer<T>? _comparer;
        /// <summary>
        /// Number of image columns; Initialize uses it to set FrozenColumnCount.
        /// </summary>
        private int _imageCount;
        /// <summary>
        /// Copy of Items in its original order, taken by Initialize only when AllowSort is set; the
        /// "None" sort and FilterValues rebuild the unsorted list from it.
        /// </summary>
        private List<T>? _unsortedItems;
        /// <summary>
        /// Grid row indexes passed to InsertSeparator; only Clear empties this list.
        /// </summary>
        private readonly List<int> _separatorIndexes = new();
        /// <summary>
        /// Selection at the moment the popup opened, or the last selection that was reported. It is
        /// compared by reference to decide whether to raise SelectionChanged, and popup_Closed
        /// restores it on cancel.
        /// </summary>
        protected object? _prevSelectedItem;
        /// <summary>
        /// Reset when the popup opens and set by AcceptAndClosePopup; popup_Closed reads it to
        /// choose between keeping and restoring the selection.
        /// </summary>
        private bool _isSelectionAccepted;

        #region Properties

        /// <summary>
        /// Initialize assigns the caller's list itself, so appending a missing selected item also
        /// changes the caller's list.
        /// </summary>
        public List<T> Items { get; private set; } = new();

        /// <summary>
        /// Binding path for the grid and the value that the filter matches on; it must be set
        /// before Initialize runs.
        /// </summary>
        public string DisplayValuePropertyName { get; set; } = string.Empty;

        /// <summary>
        /// When this is non-empty, Initialize sets the named property of the missing item to true
        /// through reflection.
        /// </summary>
        public string IsMissingPropertyName { get; set; } = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the visual tree: a toggle button with an image and text, plus a popup holding the
        /// panels and the grid. FindResource throws if the template key cannot be resolved.
        /// </summary>
        public MultiColumnComboBox()
        {
            SnapsToDevicePixels = true;
            UseLayoutRounding = false;

            _btnButton = new DragToggleButton
            {
                Template = (ControlTemplate)FindResource("MultiColumnComboBoxToggleButtonControlTemplate")
            };
            _btnButton.Checked += btnButton_Checked;
            _btnButton.Unchecked += btnButton_Unchecked;

            Content = _btnButton;

            // The auto-width column holds the image and the star column gives the text all
            // remaining width.
            Grid grdContent = new();
            WpfUtil.AddGridColumns(grdContent,
                new GridLength(0, GridUnitType.Auto),
                new GridLength(1, GridUnitType.Star));

            _imgImage = ControlFactory.CreateImage(null, 16, 16, new Thickness(5, 0, 0, 0),
                HorizontalAlignment.Left, VerticalAlignment.Center, null);
            // Hidden until SetToggleButtonImage finds an image for the selected row.
            _imgImage.Visibility = Visibility.Collapsed;
            WpfUtil.AddToGrid(_imgImage, grdContent, 0, 0);

            _tbText = ControlFactory.CreateTextLabel(string.Empty, new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch,
                VerticalAlignment.Center, false, true, false, null);
            WpfUtil.AddToGrid(_tbText, grdContent, 1, 0);
        
            _btnButton.Content = grdContent;

            // Because StaysOpen is false, a click outside closes the popup and runs popup_Closed
            // without acceptance. The 300 by 300 size is only a starting value, because OpenPopup
            // recomputes it.
            _popup = new Popup
            {
                StaysOpen = false,
                PlacementTarget = _btnButton,
                Placement = PlacementMode.Bottom,
                HorizontalAlignment = HorizontalAlignment.Left,
                Width = 300,
                Height = 300,
                Focusable = false,
                IsOpen = false,
                Visibility = Visibility.Collapsed
            };
            _popup.KeyDown += popup_KeyDown;
            _popup.Closed += popup_Closed;
            // Rows from top to bottom hold the commands, the sort bar, the filter and the list;
            // the list row takes the remaining height.
            Grid grdPopup = new ();
            WpfUtil.AddGridRows(grdPopup,
                new GridLength(0, GridUnitType.Auto),
                new GridLength(0, GridUnitType.Auto),
                new GridLength(0, GridUnitType.Auto),
                new GridLength(1, GridUnitType.Star));

            Border bdr = ControlFactory.CreateBorder(grdPopup, System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(200, 200, 200)),
                System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(225, 225, 200)), null, null, null, null);
            _popup.Child = bdr;

            // AddCommand fills this panel. Its measured width feeds SetPopupWidth, and having any
            // children adds CommandPanelHeight.
            _pnlButtons = ControlFactory.CreateStackPanel(Orientation.Horizontal, null, null,
                HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            WpfUtil.AddToGrid(_pnlButtons, grdPopup, 0, 0);

            // Sort bar, made visible by OpenPopup only when AllowSort is set and there are items.
            _pnlSort = ControlFactory.CreateStackPanel(Orientation.Horizontal, new Thickness(0, 5, 0, 0), null,
                HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            _pnlSort.Children.Add(ControlFactory.CreateTextBlock(Localizer.Localize("Sort :"),
                new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null));

            _pnlSort.Children.Add(ControlFactory.CreateLinkTextBlock("Asc", new Thickness(5, 0, 0, 0),
                lnkSortAsc_Click, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, false, false, null));
            _pnlSort.Children.Add(ControlFactory.CreateLinkTextBlock(Localizer.Localize("None"), new Thickness(5, 0, 0, 0),
                lnkSortNone_Click, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, false, false, null));
            WpfUtil.AddToGrid(_pnlSort, grdPopup, 0, 1);

            // Each text change refilters the grid through ctlFilter_TextChanged.
            _ctlFilter = new ValidatedTextBox
            {
                Height = 24,
                Margin = new Thickness(5),
                VerticalAlignment = VerticalAlignment.Center
            };
            _ctlFilter.TextChanged += ctlFilter_TextChanged;
            WpfUtil.AddToGrid(_ctlFilter, grdPopup, 0, 2);

            _lvwItems = new GridHost();
            _lvwItems.HasGridLines = true;
            _lvwItems.SetHorizontalScrollVisible(false);
            _lvwItems.SetSortOrder(ListSelectionMode.Single);
            _lvwItems.SetGroupingEnabled(true);
            _lvwItems.SetFilterBarVisible(false);
            _lvwItems.Margin = new Thickness(3);
            _lvwItems.HeaderRowCount = 16;
            _lvwItems.SetDefaultWidth(5);
            _lvwItems.RowHeight = 5;
            _lvwItems.ColumnSpacing = 2;
            _lvwItems.ScrollStep = 22;
            // Wires the grid's per-row image, per-cell text, row-action and separator callbacks to
            // the methods of this class.
            _lvwItems.SetCellImages(GetImageCallback);
            _lvwItems.SetCellTextFormatter(GetImageToolTipCallback);
            _lvwItems.SetRowActionHandler(ItemClickCallback);
            _lvwItems.SetRowVisibilityRule(ShouldDrawSeparatorCallback);
            _lvwItems.SetItemType(typeof(T));
            // Used only to close the popup when the list has no rows.
            _lvwItems.MouseDown += lvwItems_MouseDown;
            WpfUtil.AddToGrid(_lvwItems, grdPopup, 0, 3);
        }

        #endregion
        #region Public Methods and Properties
        /// <summary>
        /// Selected item that Initialize appended because it was not among the given items. The
        /// image callbacks compare rows against it by reference to mark it.
        /// </summary>
        public T? MissingItem { get; set; }

        /// <summary>
        /// The order matters: the binding path is set before the source, and the source is set
        /// before SelectedItem so the setter can find the row. For example, with items [A, B] and C
        /// selected, Items becomes [A, B, C], C becomes MissingItem, and at least one column is
        /// frozen.
        /// </summary>
        protected void Initialize(List<T> items, T? selectedItem = null, IEqualityComparer<T>? comparer = null, int imageCount = 0)
        {
            _lvwItems.SetBindingPath(DisplayValuePropertyName);

            _imageCount = imageCount;
            _comparer = comparer;
            Items = items;

            //add any item to combo that does not exist anymore in items
            if (selectedItem != null && !Items.Contains(selectedItem, _comparer))
            {
                Items.Add(selectedItem);
                MissingItem = selectedItem;
                if (!string.IsNullOrEmpty(IsMissingPropertyName))
                {
                    ReflectionUtil.SetPropertyValue(MissingItem, IsMissingPropertyName, true);
                }
                _lvwItems.FrozenColumnCount = _imageCount == 0 ? 1 : _imageCount;
            }
            else
            {
                _lvwItems.FrozenColumnCount = _imageCount;
            }


            _lvwItems.SetItemsSource(Items);

            // The snapshot is taken after any missing item is appended, so the unsorted order
            // includes it last.
            if (AllowSort)
            {
                _unsortedItems = Items.ToList();
            }

            //this is set after SetItemsSource because we need _imageCount set first
            SelectedItem = selectedItem;
            SetToggleButtonImage();

            // When the popup is closed nothing is sized here, because OpenPopup sizes it on each
            // opening.
            if (_popup.IsOpen)
            {
                SetPopupHeight();
                SetPopupWidth();
            }

            // The handler is detached so that clearing the text does not run FilterValues; the
            // grid keeps the full Items set above.
            if (ShouldShowFilter)
            {
                _ctlFilter.TextChanged -= ctlFilter_TextChanged;
                _ctlFilter.Text = string.Empty;
                _ctlFilter.TextChanged += ctlFilter_TextChanged;
            }

        }

        /// <summary>
        /// Hands the column specifications straight to the grid.
        /// </summary>
        protected void SetColumns(List<ColumnSpec> columns)
        {
            _lvwItems.SetColumns(columns);
        }

        /// <summary>
        /// The columns as the 013 combo boxes give them (FilterComboBox): the same name, bound path, width and alignment.
        /// </summary>
        protected void SetColumns(List<GridColumnDefinition> columns)
        {
            SetColumns(columns.ConvertAll(c => new ColumnSpec(c.Name, c.GetBindingPath(), c.GetWidth(), c.GetTextAlignment())));
        }

        /// <summary>
        /// Adds an image button whose click raises CommandButtonClick with the given name as its
        /// string. Buttons are only added here.
        /// </summary>
        public void AddCommand(string name, string toolTip, ImageSource image)
        {
            var b = ControlFactory.CreateImageTextButton(name, image, null, 24, 16, 16, new Thickness(5, 5, 0, 0), null,
                HorizontalAlignment.Left, VerticalAlignment.Center, null, Orientation.Horizontal, null,
                (_, _) => OnCommandButtonClick(name));
            b.ToolTip = toolTip;
            b.IconSpacing = 3;
            _pnlButtons.Children.Add(b);
        }

        /// <summary>
        /// F4 opens the popup. Up and Down move through the grid's current rows without opening it.
        /// Because they go through SelectedItem, they raise SelectionChanged. For example, with
        /// five rows and row 2 selected, Down selects row 3, while at row 4 Down does nothing.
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
                if (!_lvwItems.GetItemsSource().IsListNullOrEmpty() && SelectedIndex < _lvwItems.GetItemsSource().Count - 1)
                {
                    SelectedItem = (T)_lvwItems.GetItemsSource()[SelectedIndex + 1];
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                if (!_lvwItems.GetItemsSource().IsListNullOrEmpty() && SelectedIndex > 0)
                {
                    SelectedItem = (T)_lvwItems.GetItemsSource()[SelectedIndex - 1];
                }
                e.Handled = true;
            }
        }

        #endregion

        #region Event Handlers and Callbacks
        /// <summary>
        /// The clicked index is ignored; whatever row the grid has selected is accepted.
        /// </summary>
        private void ItemClickCallback(int itemIndex)
        {
            AcceptAndClosePopup();
        }

        /// <summary>
        /// Returns one slot holding the missing marker image for the MissingItem row and null for
        /// any other row. With T constrained to class, == compares references here.
        /// </summary>
        protected virtual ImageSource?[] GetImageCallback(int itemIndex)
        {
            ImageSource? m = null;
            if ((T)_lvwItems.GetItemsSource()[itemIndex] == MissingItem)
            {
                m = ResourceLoader.GetImage("MissingX.gif");
            }
            return new[] { m };
        }

        /// <summary>
        /// Returns the "Missing" text only for image index 0 on the missing item's row, and an
        /// empty string otherwise. The range check keeps out-of-range rows from being read.
        /// </summary>
        protected virtual string GetImageToolTipCallback(int itemIndex, int imageIndex)
        {
            // The index is a row of the grid's current source, which a filter or sort reorders.
            if (!_lvwItems.GetItemsSource().IsListNullOrEmpty() && NumberUtil.IsBetween(itemIndex, 0, _lvwItems.GetItemsSource().Count - 1, true, true) &&
                (T)_lvwItems.GetItemsSource()[itemIndex] == MissingItem && imageIndex == 0)
            {
                return StrMissing;
            }
            return string.Empty;
        }

        /// <summary>
        /// True only for rows whose index was passed to InsertSeparator.
        /// </summary>
        private bool ShouldDrawSeparatorCallback(int itemIndex)
        {
            return !_separatorIndexes.IsListNullOrEmpty() && _separatorIndexes.Contains(itemIndex);
        }


        private void btnButton_Checked(object sender, RoutedEventArgs e)
        {
            OpenPopup();
        }

        private void btnButton_Unchecked(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        /// <summary>
        /// The Unchecked handler is detached while IsChecked is reset so that ClosePopup is not
        /// entered again; the reset is skipped while the mouse is directly over the button. A close
        /// without acceptance puts back the grid selection and button text from when the popup
        /// opened, and focus returns to the button.
        /// </summary>
        private void popup_Closed(object? sender, EventArgs e)
        {
            _btnButton.Unchecked -= btnButton_Unchecked;
            if (_btnButton != Mouse.DirectlyOver)
            {
                _btnButton.IsChecked = false;
            }
            _btnButton.Unchecked += btnButton_Unchecked;

            if (!_isSelectionAccepted)
            {
                _lvwItems.SetSelectedItem(_prevSelectedItem!);
                _tbText.Text = _lvwItems.GetSelectedText();
            }

            _btnButton.Focus();
        }


        /// <summary>
        /// Enter accepts the selected row. Escape only closes, so popup_Closed restores the earlier
        /// selection.
        /// </summary>
        private void popup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                AcceptAndClosePopup();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                ClosePopup();
            }

        }

        /// <summary>
        /// Clicking an empty list closes the popup.
        /// </summary>
        private void lvwItems_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_lvwItems.GetRowCount() == 0)
            {
                ClosePopup();
            }
        }

        /// <summary>
        /// Sorts the first column ascending and clears the grid selection.
        /// </summary>
        private void lnkSortAsc_Click(object sender, RoutedEventArgs e)
        {
            _lvwItems.Columns[0].SetSortDirection(ListSortDirection.Ascending);
            _lvwItems.ResetSelection();
        }

        /// <summary>
        /// Restores the original order by loading a fresh copy of the snapshot, so later filtering
        /// never changes _unsortedItems. It then reapplies the filter and reselects the previous
        /// item by its index in the new source. Requires that Initialize ran with AllowSort set.
        /// </summary>
        private void lnkSortNone_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = _lvwItems.GetSelectedItem();
            _lvwItems.Columns[0].SetSortDirection(null);
            _lvwItems.SetItemsSource(new List<T>(_unsortedItems!));
            FilterValues();
            if (selectedItem != null)
            {
                _lvwItems.GetSelectedItems().Add(selectedItem!);
                _lvwItems.SetSelectedIndex(_lvwItems.GetItemsSource().IndexOf(selectedItem!));
                _lvwItems.SetItemSelected(_lvwItems.GetSelectedIndex(), false);
            }
        }

        private void ctlFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterValues();
            _lvwItems.ResetLayout();
        }

        /// <summary>
        /// With sorting off or a sort direction set, the base list is Items; with no sort direction
        /// it is a copy of the unsorted snapshot. Matching is a case-insensitive substring test on
        /// the display value, so the filter "ab" keeps "Cab" and "ABC". A blank or whitespace-only
        /// filter keeps every item. The remembered selection is reselected only if it survived the
        /// filter.
        /// </summary>
        private void FilterValues()
        {
            if (!HasItems)
            {
                return;
            }

            var filter = _ctlFilter.Text;
            // Start with all items
            var filteredItems = !AllowSort || _lvwItems.Columns[0].GetSortDirection() != null ? Items : _unsortedItems!.ToList();

            // Apply filter if filter text exists
            if (!string.IsNullOrWhiteSpace(filter))
            {
                filteredItems = filteredItems.Where(b => GetPropertyValue(b, DisplayValuePropertyName).StringContainsCaseInsensitive(filter)).ToList();
            }
            _lvwItems.SetItemsSource(filteredItems);

            // Reapply selection if still valid
            if (_prevSelectedItem != null && filteredItems.Contains<object>(_prevSelectedItem))
            {
                _lvwItems.SetSelectedItem(_prevSelectedItem);
            }
        }

        /// <summary>
        /// Reads the cell value through the grid and turns null into an empty string so the filter
        /// test always has text.
        /// </summary>
        private string GetPropertyValue(T item, string propertyName) 
        {
            var value = _lvwItems.GetCellValue(item, propertyName);

            if (value == null)
            {
                return string.Empty;
            }
            return value.ToString()!;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the popup width to the largest of the control width, 100, the list width and the
        /// command panel width plus 5, then gives any surplus to the last column. For example, a
        /// control width of 250 and a list width of 180 give a popup width of 250 and widen the
        /// last column by 70.
        /// </summary>
        private void SetPopupWidth()
        {
            var scrollBarWidth = Items != null! && Items.Count > MaxVisibleItemCount ? GridHost.GetScrollBarWidth() : 0;
            int extraMargin = 4;
            int popupMargin = 6;
            foreach (var column in _lvwItems.Columns)
            {
                column.Width = _lvwItems.GetColumnWidth(column, 200);
            }
            _pnlButtons.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var filterWidth = _pnlButtons.DesiredSize.Width + 5;
            var maxListWidth = _lvwItems.GetTotalHeight() + scrollBarWidth + extraMargin + popupMargin;
            _popup.Width = new[] { ActualWidth, PopupMinWidth, maxListWidth, filterWidth }.Max();
            if (_popup.Width > maxListWidth && _lvwItems.Columns.Count > 0)
            {
                _lvwItems.Columns[_lvwItems.Columns.Count - 1].Width += _popup.Width - maxListWidth;
            }
        }

        /// <summary>
        /// Adds a base of 9 to the heights of the visible panels and the height of up to 20 rows.
        /// For example, with 10 items, ScrollStep 22, commands and filter shown, the height is 9 +
        /// 29 + 34 + 220 + ItemSpacing. Assumes the control is hosted in a Window.
        /// </summary>
        private void SetPopupHeight()
        {
            if (HasItems)
            {
                var optionHeight = (double)9;
                if (_pnlButtons.Children.Count > 0)
                {
                    optionHeight += CommandPanelHeight;
                }
                if (ShouldShowFilter)
                {
                    optionHeight += FilterPanelHeight;
                }
                if (AllowSort && HasItems)
                {
                    optionHeight += SortPanelHeight;
                }
                double itemListHeight;
                if (Items.Count <= MaxVisibleItemCount)
                {
                    itemListHeight = Items.Count * _lvwItems.ScrollStep + _lvwItems.ItemSpacing;
                }
                else
                {
                    itemListHeight = MaxVisibleItemCount * _lvwItems.ScrollStep + _lvwItems.ItemSpacing;
                }
                var dpiScale = VisualTreeHelper.GetDpi(Window.GetWindow(this)!);
                // The cap is one third of the virtual screen height in device-independent units.
                var maxHeight = SystemParameters.VirtualScreenHeight / dpiScale.DpiScaleY / 3;

                // Calculate max list height based on visible rows
                if (optionHeight + itemListHeight > maxHeight )
                {
                    // Rounds down to whole rows: a cap of 360 with a step of 22 gives 16 rows, or
                    // 352.
                    itemListHeight = (int)(maxHeight / _lvwItems.ScrollStep) * _lvwItems.ScrollStep; 
                }
                optionHeight += itemListHeight;

                _popup.Height = optionHeight;
            }
            else 
            {
                // Fixed height used when there are no items.
                _popup.Height = 99;
            }
        }

        /// <summary>
        /// Empties the grid, the button text, the separators and the image, and passes the flag to
        /// SetAutoScrollEnabled. Items and the remembered selection are left unchanged.
        /// </summary>
        public void Clear(bool clearColumns)
        {
            _lvwItems.SetAutoScrollEnabled(clearColumns);
            _lvwItems.SetItemsSource(null!);
            _tbText.Text = string.Empty;
            _separatorIndexes.Clear();
            WpfUtil.SetVisibility(false, _imgImage);
        }

        /// <summary>
        /// Looks up the image by the grid's selected index, so the image reflects the row in the
        /// current source.
        /// </summary>
        private void SetToggleButtonImage()
        {
            if (_lvwItems.GetSelectedItem() is not null)
            {
                var im = GetImageCallback(_lvwItems.GetSelectedIndex());
                if (!im.IsListNullOrEmpty() && im[0] is not null)
                {
                    var tt = GetImageToolTipCallback(_lvwItems.GetSelectedIndex(), 0);
                    _imgImage.Source = im[0];
                    _imgImage.ToolTip = tt;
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

        public void SetToggleButtonBackground(Brush background)
        {
            _btnButton.ApplyBackground(background);
        }

        /// <summary>
        /// The flag is set before IsOpen is cleared so that popup_Closed keeps the new selection.
        /// Events fire only when the selected reference changed, with the old item as removed and
        /// the new one as added.
        /// </summary>
        private void AcceptAndClosePopup()
        {
            _tbText.Text = _lvwItems.GetSelectedText();
            _isSelectionAccepted = true;
            _popup.IsOpen = false;
            if (_prevSelectedItem != _lvwItems.GetSelectedItem())
            {
                var args = new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
                    new ArrayList { _prevSelectedItem! },
                    new ArrayList { _lvwItems.GetSelectedItem() });

                _prevSelectedItem = _lvwItems.GetSelectedItem();

                SetToggleButtonImage();
                OnSelectionChanged(args);
                OnSelectionPopupAccepted(args);
            }
        }

        /// <summary>
        /// Sizes the popup before showing it and applies the same filter rule as ShouldShowFilter.
        /// It remembers the selection for a later cancel, then highlights the selected row and
        /// focuses the grid so that keys reach the list.
        /// </summary>
        private void OpenPopup()
        {
            SetPopupWidth();
            SetPopupHeight();

            // Show filter only if there are enough items
            var showFilter = AllowFilter && HasItems;
            if (MinItemsForFilter > 0)
            {
                showFilter &= Items.Count >= MinItemsForFilter;
            }
            WpfUtil.SetVisibility(showFilter, _ctlFilter);
            WpfUtil.SetVisibility(AllowSort && HasItems, _pnlSort);
            _isSelectionAccepted = false;
            _prevSelectedItem = _lvwItems.GetSelectedItem();
            _popup.IsOpen = true;
            _lvwItems.SetItemSelected(_lvwItems.GetSelectedIndex(), true);
            _lvwItems.RefreshFocusVisuals();
            _lvwItems.FocusGrid();
        }

        /// <summary>
        /// Closing this way leaves _isSelectionAccepted unset, so popup_Closed restores the earlier
        /// selection.
        /// </summary>
        public void ClosePopup()
        {
            if (_popup.IsOpen)
            {
                _popup.IsOpen = false;
            }
        }

        /// <summary>
        /// The index refers to a row in the grid's current source and is not adjusted when
        /// filtering or sorting changes the rows.
        /// </summary>
        public void InsertSeparator(int afterIndex)
        {
            _separatorIndexes.Add(afterIndex);
        }

        #endregion

        #region Properties
        public bool AllowFilter { get; set; }

        public bool AllowSort { get; set; }

        public int MinItemsForFilter { get; set; }

        /// <summary>
        /// A MinItemsForFilter of 0 or less means no minimum. For example, a minimum of 10 with 8
        /// items hides the filter.
        /// </summary>
        private bool ShouldShowFilter 
        { 
            get
            {
                var shouldShow = AllowFilter && HasItems;
                if (MinItemsForFilter > 0)
                {
                    shouldShow &= Items.Count >= MinItemsForFilter;
                }
                return shouldShow;
            } 
        }
        public bool ShowColumnHeaders
        {
            get { return _lvwItems.HasGridLines; }
            set { _lvwItems.HasGridLines = value; }
        }

        public double ItemHeight
        {
            get { return _lvwItems.ScrollStep; }
            set { _lvwItems.ScrollStep = value; }
        }

        public bool HasItems
        {
            get { return Items.IsListNullOrEmpty() == false; }
        }

        /// <summary>
        /// The setter maps the value to the matching instance in Items so the grid selects the
        /// object it holds; a value with no match clears the selection. When Items is empty, a
        /// non-null value returns early without raising any event. SelectionChanged fires whenever
        /// the grid's selected reference differs from _prevSelectedItem.
        /// </summary>
        public T? SelectedItem
        {
            get { return _lvwItems.GetSelectedItem() as T; }
            set
            {
                if (value == null)
                {
                    _lvwItems.SetSelectedItem(null);
                    _tbText.Text = string.Empty;
                    WpfUtil.SetVisibility(false, _imgImage);
                }
                else
                {
                    if (Items.IsListNullOrEmpty())
                    {
                        return;
                    }

                    T? p = null;
                    if (value != null)
                    {
                        p = _comparer != null
                            ? Items.FirstOrDefault(b => _comparer.Equals(b, value))
                            : Items.FirstOrDefault(b => b.Equals(value));
                    }

                    if (p != null)
                    {
                        _lvwItems.SetSelectedItem(p);
                        _tbText.Text = _lvwItems.GetSelectedText();
                        SetToggleButtonImage();
                    }
                    else
                    {
                        _lvwItems.SetSelectedItem(null);
                        _tbText.Text = string.Empty;
                        WpfUtil.SetVisibility(false, _imgImage);
                    }
                }

                if (_prevSelectedItem != _lvwItems.GetSelectedItem())
                {
                    var args = new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
                        new ArrayList { _prevSelectedItem! },
                        new ArrayList { _lvwItems.GetSelectedItem() });

                    _prevSelectedItem = _lvwItems.GetSelectedItem();
                    OnSelectionChanged(args);
                }
            }
        }

        /// <summary>
        /// An index outside the grid's current rows clears the selection. With 3 rows, for example,
        /// a value of 3 sets SelectedItem to null.
        /// </summary>
        public int SelectedIndex
        {
            get { return _lvwItems.GetSelectedIndex(); }
            set
            {
                // The index is a row of the grid's current source, which a filter may narrow.
                if ((value < 0 || !NumberUtil.IsBetween(value, 0, _lvwItems.GetRowCount() - 1, true, true)))
                {
                    SelectedItem = null;
                    return;
                }
                SelectedItem = (T)_lvwItems.GetItemsSource()[value];
            }
        }

        public string NoItemsMessage
        {
            get { return _lvwItems.GetEmptyText(); }
            set { _lvwItems.SetEmptyText(value); }
        }

        /// <summary>
        /// With no selection, runs the optional callback first, then focuses the button, shows an
        /// error naming the field and returns false.
        /// </summary>
        public bool ValidateRequired(string fieldName, Action? beforeMessageCallback = null)
        {
            if (SelectedItem == null)
            {
                if (beforeMessageCallback != null)
                {
                    beforeMessageCallback();
                }
                Focus();
                MessageDialogs.ShowError(fieldName + " is a required field so you must specify a value for " + Localizer.Localize("this field") + ".", this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hides UIElement.Focus, so the call reaches the button only through a reference of this
        /// type.
        /// </summary>
        public new void Focus()
        {
            _btnButton.Focus();
        }

        #endregion

        #region Events
        /// <summary>
        /// SelectionChanged is raised by both the SelectedItem setter and acceptance, while
        /// SelectionPopupAccepted is raised only by acceptance in the popup.
        /// </summary>
        public event SelectionChangedEventHandler? SelectionChanged;
        public event SelectionChangedEventHandler? SelectionPopupAccepted;
        public event StringEventHandler? CommandButtonClick;

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        protected virtual void OnSelectionPopupAccepted(SelectionChangedEventArgs e)
        {
            SelectionPopupAccepted?.Invoke(this, e);
        }

        protected virtual void OnCommandButtonClick(StringEventArgs e)
        {
            CommandButtonClick?.Invoke(this, e);
        }
        /// <summary>
        /// Wraps the command name in StringEventArgs for the overload above.
        /// </summary>
        protected virtual void OnCommandButtonClick(string command)
        {
            OnCommandButtonClick(new StringEventArgs(command));
        }
        #endregion
    }
}
