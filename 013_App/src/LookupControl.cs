/*
 * Implements a drop-down picker: a toggle button shows the chosen item's text and icon, and
 * opening it shows a popup with action chips, a group filter combo, a search box and a grid of
 * items of type T. LoadItems fills the list, builds the filter entries and columns, then runs
 * FilterItems, which narrows the list by group and search text and pushes the result into the
 * grid. Selection moves through SelectItem or CommitSelection, and both raise SelectionChanged
 * when the selected reference differs from lastSelectedItem. With the add column on, rows can be
 * checked, and ToggleChecked keeps checked items in a sorted block at the front of the list. Item
 * properties are read and written by path string, so the path setters need to run before
 * LoadItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using App.Controls;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Image = System.Windows.Controls.Image;

/// <summary>
/// T must be a reference type because items are compared by reference against the current and last
/// selected items, and the grid's selection is cast back with "as T".
/// </summary>
internal abstract class LookupControl<T> : UserControl where T : class
{
    private readonly ToggleButton __button;
    private readonly Image __imgDisplay;
    private readonly EllipsisTextBlock __txtDisplay;
    private readonly TextBlock __lblHeading;
    private readonly TextBlock __lblSearch;
    private readonly Popup __pop;
    private readonly StackPanel __btnPanel;
    private readonly GroupedComboBox __cmbFilter;
    private readonly ClearableTextBox __txtSearch;

    private readonly GridHostControl __dgdList;

    /// <summary>
    /// Optional leading column that shows each item's label; it is null whenever UpdateColumnWidths
    /// has dropped it because a single group is shown.
    /// </summary>
    private GridColumnDefinition __colLabel;

    private GridColumnDefinition __colText;

    /// <summary>
    /// Measured width of the label column; UpdateColumnWidths measures it only while it is still 0,
    /// and later calls reuse the cached value.
    /// </summary>
    private double __colLabelWidth;

    private double __colTextWidth;

    /// <summary>
    /// Reads and writes properties of T by path string, so the label, value, checked, flag and sort
    /// paths need no compiled accessors.
    /// </summary>
    private readonly FastPropertyGetter getter;
    private readonly FastPropertySetter setter;

    /// <summary>
    /// Optional comparer from LoadItems; when it is null, SelectItem falls back to the items' own
    /// Equals.
    /// </summary>
    private IEqualityComparer<T> __valueComparer;

    /// <summary>
    /// Working list behind the grid; with the add column on, its front holds the checked block kept
    /// by ToggleChecked and InsertPinnedItems.
    /// </summary>
    private List<T> __columnValues = new();

    private bool __hasAdd;

    /// <summary>
    /// Number of checked items across the whole list, which is also the size of the sorted block at
    /// the front of __columnValues.
    /// </summary>
    private int __valueCount;

    /// <summary>
    /// Number of checked items among the currently filtered rows; IsLastCheckedRow and
    /// OnGridCellClicked use it as the filtered block's size.
    /// </summary>
    private int __selectedCount;

    /// <summary>
    /// Set when LoadItems inserted a leading catch-all filter entry, which shifts the empty-group
    /// entry to index 1.
    /// </summary>
    private bool __hasMixedDisplayText;

    private bool __hasEmptyDisplayText;

    /// <summary>
    /// The item flagged as current; it gets a distinct icon and tooltip and is matched by
    /// reference, not by the comparer.
    /// </summary>
    private T __currentItem;

    /// <summary>
    /// The item whose selection was last reported; OpenDrop snapshots it so OnPopClosed can restore
    /// it when the popup closes without a commit.
    /// </summary>
    protected T lastSelectedItem;

    /// <summary>
    /// Cleared by OpenDrop and set by CommitSelection, so OnPopClosed can tell a committed pick
    /// from a dismissed popup.
    /// </summary>
    private bool __selectionCommitted;

    private StringEventHandler valueChanged;

    private string __labelHeader = string.Empty;
    private string __labelBindingPath = string.Empty;
    private string __valueHeader = string.Empty;
    private string __fallbackValuePath = string.Empty;
    private string __primaryValuePath = string.Empty;
    private string __checkedBindingPath = string.Empty;
    private string __currentFlagPath = string.Empty;
    private string __sortBindingPath = string.Empty;

    public event SelectionChangedEventHandler SelectionChanged;

    public LookupControl()
    {
        SnapsToDevicePixels = true;
        UseLayoutRounding = false;

        getter = new FastPropertyGetter(typeof(T));
        setter = new FastPropertySetter(typeof(T));

        // The toggle button is the control's whole content; its checked state drives the popup
        // through OnButtonChecked and OnButtonUnchecked.
        var btn = new ToggleButton
        {
            Template = (ControlTemplate)FindResource(StringTable.aau(-1182738660))
        };

        __button = btn;
        __button.Checked += OnButtonChecked;
        __button.Unchecked += OnButtonUnchecked;
        Content = __button;

        var grdButton = new Grid();
        // Auto column for the small icon, star column for the text, so the text takes whatever
        // width is left beside the icon.
        WpfUtil.AddGridColumns(grdButton,
            GridLength.Auto,
            new GridLength(1, GridUnitType.Star));

        __imgDisplay = ControlFactory.acn((ImageSource)null, 16d, 16d, new Thickness(5, 0, 0, 0), HorizontalAlignment.Left, VerticalAlignment.Center, (string)null);
        // Hidden until UpdateDisplayImage finds an icon for the selected row.
        __imgDisplay.Visibility = Visibility.Collapsed;
        WpfUtil.AddToGrid(__imgDisplay, grdButton, 0, 0, 1, 1);

        __txtDisplay = ControlFactory.acn(string.Empty, new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, (double?)null);
        __txtDisplay.Background = (Brush)FindResource(StringTable.aau(-1182742828));
        WpfUtil.AddToGrid(__txtDisplay, grdButton, 1, 0, 1, 1);

        __button.Content = grdButton;

        // create popup

        var pop = new Popup
        {
            StaysOpen = false,
            PlacementTarget = __button,
            Placement = PlacementMode.Bottom,
            HorizontalAlignment = HorizontalAlignment.Left,
            Width = 300,
            Height = 300,
            Focusable = false,
            IsOpen = false,
            Visibility = Visibility.Collapsed
        };

        __pop = pop;
        __pop.Closed += OnPopClosed;

        var grd = new Grid();
        // Popup layout: row 0 holds the chips across all four columns, row 1 holds heading,
        // filter, search label and search box, and row 2 holds the grid across all four columns.
        WpfUtil.AddGridColumns(grd, GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));
        WpfUtil.AddGridRows(grd, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));

        Border bdrDrop = ControlFactory.acn(grd, StringTable.aau(-1182742828), StringTable.aau(-1182743248), (Thickness?)null, (Thickness?)null, (CornerRadius?)null, (Thickness?)null);
        __pop.Child = bdrDrop;

        __btnPanel = ControlFactory.acn(Orientation.Horizontal, (Thickness?)null, (Brush)null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
        WpfUtil.AddToGrid(__btnPanel, grd, 0, 0, 4, 1);

        __lblHeading = ControlFactory.acn(string.Empty, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, (Brush)null, (double?)null);
        WpfUtil.AddToGrid(__lblHeading, grd, 0, 1, 1, 1);

        __cmbFilter = ControlFactory.acn((IEnumerable)null, (double?)100, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, (SelectionChangedEventHandler)null);
        WpfUtil.AddToGrid(__cmbFilter, grd, 1, 1, 1, 1);

        __lblSearch = ControlFactory.acn(Localizer.Localize(StringTable.aau(-1182736878)), new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, (Brush)null, (double?)null);
        WpfUtil.AddToGrid(__lblSearch, grd, 2, 1, 1, 1);

        __txtSearch = new ClearableTextBox { Height = 24, Margin = new Thickness(5), VerticalAlignment = VerticalAlignment.Center };
        __txtSearch.TextChanged += OnSearchTextChanged;
        WpfUtil.AddToGrid(__txtSearch, grd, 3, 1, 1, 1);

        var dgd = new GridHostControl();
        dgd.pt(false);
        dgd.qc(false);
        dgd.pt(GridSelectionMode.Single);
        dgd.pu(true);
        dgd.pv(false);
        dgd.Margin = new Thickness(3);
        dgd.pw(16);
        // The grid calls back into this control for row icons, tooltips, cell clicks, row
        // activation and whether a row ends the checked block.
        dgd.pt(new Func<int, ImageSource[]>(GetRowIcons));
        dgd.pt(new Func<int, int, string>(GetRowToolTip));
        dgd.pt(new Action<int, int>(OnGridCellClicked));
        dgd.pt(new Action<int>(OnGridRowActivated));
        dgd.pu(new Func<int, bool>(IsLastCheckedRow));
        __dgdList = dgd;
        __dgdList.pt(typeof(T));
        __dgdList.KeyUp += OnGridKeyUp;
        __dgdList.MouseDown += OnGridMouseDown;
        WpfUtil.AddToGrid(__dgdList, grd, 0, 2, 4, 1);

        // Switches the display text's background between two brushes as the control is enabled or
        // disabled.
        IsEnabledChanged += OnIsEnabledChanged;
    }

    public T GetCurrentItem()
    {
        return __currentItem;
    }

    public void SetCurrentItem(T value)
    {
        __currentItem = value;
    }

    public string GetLabelHeader()
    {
        return __labelHeader;
    }

    public void SetLabelHeader(string value)
    {
        __labelHeader = value;
    }

    public string GetLabelBindingPath()
    {
        return __labelBindingPath;
    }

    public void SetLabelBindingPath(string value)
    {
        __labelBindingPath = value;
    }

    public string GetValueHeader()
    {
        return __valueHeader;
    }

    public void SetValueHeader(string value)
    {
        __valueHeader = value;
    }

    public string GetFallbackValuePath()
    {
        return __fallbackValuePath;
    }

    public void SetFallbackValuePath(string value)
    {
        __fallbackValuePath = value;
    }

    public string GetPrimaryValuePath()
    {
        return __primaryValuePath;
    }

    public void SetPrimaryValuePath(string value)
    {
        __primaryValuePath = value;
    }

    public string GetCheckedBindingPath()
    {
        return __checkedBindingPath;
    }

    public void SetCheckedBindingPath(string value)
    {
        __checkedBindingPath = value;
    }

    public string GetCurrentFlagPath()
    {
        return __currentFlagPath;
    }

    public void SetCurrentFlagPath(string value)
    {
        __currentFlagPath = value;
    }

    public string GetSortBindingPath()
    {
        return __sortBindingPath;
    }

    public void SetSortBindingPath(string value)
    {
        __sortBindingPath = value;
    }

    private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
        __txtDisplay.Background = IsEnabled
            ? (Brush)FindResource(StringTable.aau(-1182742828)) : (Brush)FindResource(StringTable.aau(-1182740720));
    }

    /// <summary>
    /// Chips are later found by their text, so each chip's text has to be unique; a click raises
    /// the value-changed event with that text.
    /// </summary>
    protected void AddActionChip(string text, string toolTip, ImageSource image)
    {
        IconTextControl chip = ControlFactory.acn(text, image, (double?)null, (double?)24, 16d, 16d, new Thickness(5, 5, 5, 0), (Thickness?)null, HorizontalAlignment.Left, VerticalAlignment.Center, (string)null, Orientation.Horizontal, (object)null, new RoutedEventHandler(OnChipClicked));
        chip.IconSpacing = 3;
        chip.ToolTip = toolTip;
        __btnPanel.Children.Add(chip);
    }

    protected void EnableChip(string text, bool isEnabled)
    {
        // SingleOrDefault throws when two chips share the same text; with none, the call does
        // nothing.
        IconTextControl chip = __btnPanel.Children.OfType<IconTextControl>().SingleOrDefault(c => c.Text == text);
        if (chip != null)
        {
            WpfUtil.EnableControls(isEnabled, chip);
        }
    }

    /// <summary>
    /// The flag means hidden, so it is inverted before being passed on as visibility.
    /// </summary>
    protected void SetChipVisible(string text, bool isHidden)
    {
        IconTextControl chip = __btnPanel.Children.OfType<IconTextControl>().SingleOrDefault(c => c.Text == text);
        if (chip != null)
        {
            WpfUtil.SetVisibility(!isHidden, chip);
        }
    }

    /// <summary>
    /// Rebuilds the whole list. The filter handler is detached first so resetting ItemsSource and
    /// SelectedIndex below does not run FilterItems on a half-built state, and it is reattached
    /// once the combo is filled.
    /// </summary>
    protected void LoadItems(List<T> items, T selectedValue, IEqualityComparer<T> selectedValueComparer, bool hasAddColumn, int selectedIndex)
    {
        __cmbFilter.SelectionChanged -= OnFilterChanged;
        __dgdList.pt(string.IsNullOrEmpty(GetPrimaryValuePath()) ? GetFallbackValuePath() : GetPrimaryValuePath());
        ResetState();

        __valueComparer = selectedValueComparer;
        __columnValues = items;
        __hasAdd = hasAddColumn;

        // A selected value missing from the list is appended and becomes the current item, so the
        // picker can still show it.
        if (selectedValue != null && !__columnValues.Contains(selectedValue, __valueComparer))
        {
            __columnValues.Add(selectedValue);
            SetCurrentItem(selectedValue);

            if (!string.IsNullOrEmpty(GetCurrentFlagPath()))
            {
                SetPropertyValue(GetCurrentItem(), GetCurrentFlagPath(), true);
            }

            // An index of 0 is bumped to 1 in this branch; any other index passes through
            // unchanged.
            __dgdList.pv(selectedIndex == 0 ? 1 : selectedIndex);
        }
        else
        {
            __dgdList.pv(selectedIndex);
        }

        if (__hasAdd)
        {
            __dgdList.pv(__dgdList.cxt() + 1);
        }

        // Filter entries are the distinct, non-empty labels in order. Example: labels A, B and one
        // empty label give A, B, then an empty-group entry is put in front, then a catch-all entry
        // ahead of that, giving catch-all, empty, A, B.
        List<string> comboItems = __columnValues
            .Select(n => GetString(n, GetLabelBindingPath()))
            .Where(x => !string.IsNullOrEmpty(x))
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        if (__columnValues.Any(n => string.IsNullOrEmpty(GetString(n, GetLabelBindingPath()))))
        {
            comboItems.Insert(0, StringTable.aau(-1182736865));
            __hasEmptyDisplayText = true;
        }

        // The catch-all entry is added only when there is more than one entry, so a single label
        // or a lone empty group gets no extra leading entry.
        if (comboItems.Count > 1)
        {
            comboItems.Insert(0, StringTable.aau(-1182736791));
            __hasMixedDisplayText = true;
        }

        __cmbFilter.ItemsSource = comboItems;
        // Index 0 means no group filter in FilterItems, because only SelectedIndex greater than 0
        // narrows the list.
        __cmbFilter.SelectedIndex = 0;
        __cmbFilter.SelectionChanged += OnFilterChanged;

        __dgdList.Columns.Clear();
        // The label column is dropped here and rebuilt on demand by UpdateColumnWidths, which
        // decides from the filter state whether it is shown.
        __colLabel = null;
        __colText = new GridColumnDefinition(GetValueHeader(), string.IsNullOrEmpty(GetPrimaryValuePath()) ? GetFallbackValuePath() : GetPrimaryValuePath());
        __dgdList.Columns.Add(__colText);

        if (__hasAdd)
        {
            InsertPinnedItems();
        }

        FilterItems();

        WpfUtil.SetVisibility(!HasNoItems(), __lblSearch, __txtSearch, __lblHeading, __cmbFilter);

        // Sizes are only recomputed for a popup already open; otherwise OpenDrop sizes it when it
        // next opens.
        if (__pop.IsOpen)
        {
            ResizePopupHeight();
            ResizePanel();
        }

        SelectItem(selectedValue);
        UpdateDisplayImage();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        // F4 opens the popup; Up and Down move the selection by one grid row without opening it,
        // and are marked handled even at the first or last row.
        if (e.Key == Key.F4)
        {
            OpenDrop();
            e.Handled = true;
        }
        else if (e.Key == Key.Down)
        {
            if (!CollectionUtil.IsListNullOrEmpty(__dgdList.cwd()) && GetSelectedIndex() < __dgdList.cwd().Count - 1)
            {
                SelectItem((T)__dgdList.cwd()[GetSelectedIndex() + 1]);
            }
            e.Handled = true;
        }
        else if (e.Key == Key.Up)
        {
            if (!CollectionUtil.IsListNullOrEmpty(__dgdList.cwd()) && GetSelectedIndex() > 0)
            {
                SelectItem((T)__dgdList.cwd()[GetSelectedIndex() - 1]);
            }
            e.Handled = true;
        }
    }

    private void OnGridRowActivated(int rowIdx)
    {
        CommitSelection();
    }

    /// <summary>
    /// With the add column the array has two slots, check-state icon first and current-item icon
    /// second; without it there is one slot, so callers pick index 1 or 0 by __hasAdd.
    /// </summary>
    protected virtual ImageSource[] GetRowIcons(int rowIdx)
    {
        ImageSource imgSelected = null;
        ImageSource imgCurrent = null;

        var item = (T)__dgdList.cwd()[rowIdx];

        // Reference equality, so only the exact current-item instance gets the current icon.
        if (item == GetCurrentItem())
        {
            imgCurrent = ImageLoader.aga(StringTable.aau(-1182738598));
        }

        if (__hasAdd)
        {
            // The selected row gets a different checked or unchecked icon than other rows;
            // unselected rows that are not checked get none.
            if (rowIdx == __dgdList.pv())
            {
                imgSelected = IsChecked(item)
                    ? ImageLoader.aga(StringTable.aau(-1182736825))
                    : ImageLoader.aga(StringTable.aau(-1182736781));
            }
            else if (IsChecked(item))
            {
                imgSelected = ImageLoader.aga(StringTable.aau(-1182736804));
            }

            return [imgSelected, imgCurrent];
        }

        return [imgCurrent];
    }

    /// <summary>
    /// The tooltip appears only on the current item's row, in the icon column that holds the
    /// current icon: column 1 with the add column, column 0 without.
    /// </summary>
    protected virtual string GetRowToolTip(int rowIdx, int colIdx)
    {
        if ((T)__dgdList.cwd()[rowIdx] == GetCurrentItem())
        {
            if (__hasAdd)
            {
                if (colIdx == 1)
                {
                    return StringTable.aau(-1182738520);
                }
            }
            else if (colIdx == 0)
            {
                return StringTable.aau(-1182738520);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Only a click on the check column with the add column on does anything: it toggles the row,
    /// refilters, and adjusts the grid's selected index because the toggle added or removed a row
    /// in the checked block above.
    /// </summary>
    private void OnGridCellClicked(int rowIdx, int colIdx)
    {
        if (!__hasAdd)
        {
            return;
        }

        if (colIdx == 0)
        {
            // The block size is read before ToggleChecked changes it, so the test below sees the
            // block as it was when the user clicked.
            int pinnedCount = __selectedCount;
            bool isChecked = ToggleChecked(rowIdx);

            // A row below the block has a row added above it when checked and removed when
            // unchecked, so the selected index, as GetSelectedIndex reads it, moves by one; a row
            // inside the block passes -1.
            if (rowIdx > pinnedCount - 1)
            {
                if (isChecked)
                {
                    __dgdList.pu(__dgdList.pv() + 1);
                }
                else
                {
                    __dgdList.pu(__dgdList.pv() - 1);
                }
            }
            else
            {
                __dgdList.pu(-1);
            }

            FilterItems();

            if (isChecked)
            {
                __dgdList.px();
            }
            else
            {
                __dgdList.pw();
            }

            __dgdList.cyc();
            ResizePopupHeight();
        }
    }

    /// <summary>
    /// True only for the final row of the filtered checked block; false for every row when the add
    /// column is off.
    /// </summary>
    private bool IsLastCheckedRow(int rowIdx)
    {
        if (!__hasAdd)
        {
            return false;
        }

        return rowIdx == __selectedCount - 1;
    }

    private void OnButtonChecked(object sender, RoutedEventArgs e)
    {
        OpenDrop();
    }

    private void OnButtonUnchecked(object sender, RoutedEventArgs e)
    {
        ClosePopup();
    }

    /// <summary>
    /// Unchecked is detached while the button is reset so that step does not call ClosePopup again;
    /// when the mouse is directly over the button the state is left alone, so the button's own
    /// click handles the toggle.
    /// </summary>
    private void OnPopClosed(object sender, EventArgs args)
    {
        __button.Unchecked -= OnButtonUnchecked;
        if (__button != Mouse.DirectlyOver)
        {
            __button.IsChecked = false;
        }
        __button.Unchecked += OnButtonUnchecked;

        // restore the selection that was active when the popup opened
        if (!__selectionCommitted)
        {
            __dgdList.pt((object)lastSelectedItem);
        }

        // Focus goes back to the button so the keyboard handlers in OnKeyDown keep working after
        // the popup closes.
        __button.Focus();
    }

    /// <summary>
    /// Refilters and then hands the grid's selected item back to it, since the filtered list has
    /// been replaced.
    /// </summary>
    private void OnFilterChanged(object sender, SelectionChangedEventArgs args)
    {
        FilterItems();
        __dgdList.pt(__dgdList.cxc(), false);
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs args)
    {
        FilterItems();
        __dgdList.cwj();
    }

    private void OnGridKeyUp(object sender, KeyEventArgs args)
    {
        if (args.Key == Key.Enter)
        {
            CommitSelection();
        }
        else if (args.Key == Key.Escape)
        {
            ClosePopup();
        }
    }

    private void OnGridMouseDown(object sender, MouseButtonEventArgs args)
    {
        if (__dgdList.cxa() == 0)
        {
            ClosePopup();
        }
    }

    /// <summary>
    /// Group filter first, then the search text on the value path, then the result is pushed to the
    /// grid, the filtered checked count is taken, widths are refitted, and the last reported item
    /// is reselected if it survived the filter.
    /// </summary>
    private void FilterItems()
    {
        string searchText = __txtSearch.Text;
        string selectedGroup = __cmbFilter.SelectedItem != null ? __cmbFilter.SelectedItem.ToString() : string.Empty;

        // The empty-group entry stands for items whose label is empty, so the group text becomes
        // empty to match them; the index check tells the inserted entry from a real label with the
        // same text.
        if (selectedGroup == StringTable.aau(-1182736865) && __hasEmptyDisplayText)
        {
            int emptyIndex = __hasMixedDisplayText ? 1 : 0;
            if (__cmbFilter.SelectedIndex == emptyIndex)
            {
                selectedGroup = string.Empty;
            }
        }

        List<T> items = __columnValues;
        // ToggleChecked puts a checked item into the list a second time, so each checked reference
        // is counted twice here and the count is halved.
        __valueCount = __hasAdd ? items.Count(IsChecked) / 2 : 0;

        if (__cmbFilter.SelectedIndex > 0)
        {
            items = __columnValues.Where(n => GetString(n, GetLabelBindingPath()) == selectedGroup).ToList();
        }

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            string searchPath = string.IsNullOrEmpty(GetPrimaryValuePath()) ? GetFallbackValuePath() : GetPrimaryValuePath();
            // The search is case-insensitive on the value path and uses the fallback path when no
            // primary path is set.
            items = items.Where(n => StringUtil.StringContainsCaseInsensitive(GetString(n, searchPath), searchText)).ToList();
        }

        SetGridItems(items);

        __selectedCount = __hasAdd ? items.Count(IsChecked) / 2 : 0;

        UpdateColumnWidths();

        if (lastSelectedItem != null && items.Contains(lastSelectedItem))
        {
            SelectItem(lastSelectedItem);
        }
    }

    /// <summary>
    /// Fits column widths to the popup. Example: when one group is selected, a popup 300 wide with
    /// 20 or fewer rows gives the text column 300 - 0 - 6 - 4 = 290.
    /// </summary>
    private void UpdateColumnWidths()
    {
        if (__cmbFilter.ItemsSource == null)
        {
            return;
        }

        double scrollBarWidth;

        // A single group or a single entry makes every label the same, so the label column is
        // removed.
        if (__cmbFilter.SelectedIndex > 0 || __cmbFilter.Items.Count == 1)
        {
            if (__colLabel != null)
            {
                // Remove the label column, to free up space for the text column
                __dgdList.Columns.Remove(__colLabel);
                __colLabel = null;
            }

            // A scroll bar is allowed for only when the grid holds more than 20 rows, matching the
            // 20-row cap in ResizePopupHeight.
            scrollBarWidth = GetGridItems().Count > 20 ? GridHostControl.cwk() : 0.0;
            __colText.lb(__pop.Width - scrollBarWidth - 6 - 4);
            return;
        }

        if (__colLabel == null)
        {
            var colLabel = new GridColumnDefinition(GetLabelHeader(), GetLabelBindingPath());
            colLabel.lb(Brushes.Gray);
            __colLabel = colLabel;
            __dgdList.Columns.Insert(0, __colLabel);

            if (__colLabelWidth == 0)
            {
                __colLabelWidth = __dgdList.pt(__colLabel, 300d);
            }

            __colLabel.lb(__colLabelWidth);
        }

        scrollBarWidth = GetGridItems() != null && GetGridItems().Count > 20 ? GridHostControl.cwk() : 0.0;
        int innerMargin = 4;
        int outerMargin = 6;
        // When the popup is wider than both columns plus margins, the text column absorbs the
        // extra; otherwise it keeps its measured width.
        double minTotalWidth = __colLabelWidth + __colTextWidth + scrollBarWidth + outerMargin + innerMargin;

        if (__pop.Width > minTotalWidth && __colText != null)
        {
            // Just match the width of the popup, minus inner and outer padding.
            __colText.lb(__pop.Width - __colLabelWidth - scrollBarWidth - outerMargin - innerMargin);
            return;
        }

        __colText.lb(__colTextWidth);
    }

    /// <summary>
    /// Remeasures both columns, caps them at 300 and 500 in the measure call, then widens the popup
    /// to the largest of the control width, a localized width with 300 as its default, the columns'
    /// total and the chip panel.
    /// </summary>
    private void ResizePanel()
    {
        double scrollBarWidth = GetGridItems() != null && GetGridItems().Count > 20 ? GridHostControl.cwk() : 0.0;
        int innerMargin = 4;
        int outerMargin = 6;

        if (__colLabel != null)
        {
            __colLabelWidth = __dgdList.pt(__colLabel, 300d);
            __colLabel.lb(__colLabelWidth);
        }

        if (__colText != null)
        {
            __colTextWidth = __dgdList.pt(__colText, 500d);
            __colText.lb(__colTextWidth);
        }

        double labelWidth = __colLabel != null ? __colLabel.cve() : 0.0;
        double textWidth = __colText != null ? __colText.cve() : 0.0;

        // Measuring with unlimited space gives the chip panel's natural width, so the popup is
        // never narrower than its chips.
        __btnPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        double panelWidth = __btnPanel.DesiredSize.Width;
        double minWidth = labelWidth + textWidth + scrollBarWidth + outerMargin + innerMargin;

        __pop.Width = new[] { ActualWidth, Localizer.LocalizeDouble(StringTable.aau(-1182736721), 300), minWidth, panelWidth }.Max();

        if (__pop.Width > minWidth && __colText != null)
        {
            // Stretch the text column to the new size
            __colText.lb(__pop.Width - labelWidth - scrollBarWidth - outerMargin - innerMargin);
        }
    }

    /// <summary>
    /// Height is 43, plus 29 when chips exist, plus one row height per item up to 20 rows, plus a
    /// fixed extra from the grid. Example: chips and 30 items give 43 + 29 + 20 rows; an empty list
    /// gets a fixed 99.
    /// </summary>
    private void ResizePopupHeight()
    {
        if (!HasNoItems())
        {
            double height = 43;

            if (__btnPanel.Children.Count > 0)
            {
                height += 29;
            }

            if (__columnValues.Count <= 20)
            {
                height += __columnValues.Count * __dgdList.cwe() + __dgdList.cxb();
            }
            else
            {
                height += 20 * __dgdList.cwe() + __dgdList.cxb();
            }

            __pop.Height = height;
            return;
        }

        __pop.Height = 99;
    }

    /// <summary>
    /// Clears the grid, the display text, the filter flags and the icon, but leaves the list, the
    /// comparer and the selection bookkeeping for LoadItems to replace.
    /// </summary>
    public void ResetState()
    {
        __dgdList.qb(true);
        __dgdList.pt((IList)null);
        __txtDisplay.Text = string.Empty;

        __hasMixedDisplayText = false;
        __hasEmptyDisplayText = false;
        WpfUtil.SetVisibility(false, __imgDisplay);
    }

    private void UpdateDisplayImage()
    {
        if (__dgdList.cxc() != null)
        {
            ImageSource[] icons = GetRowIcons(__dgdList.pv());
            // Chooses the current-item slot of GetRowIcons, so the button shows only the
            // current-item icon, never the check-state icon.
            int colIdx = __hasAdd ? 1 : 0;

            if (!CollectionUtil.IsListNullOrEmpty(icons) && icons[colIdx] != null)
            {
                string toolTip = GetRowToolTip(__dgdList.pv(), colIdx);
                __imgDisplay.Source = icons[colIdx];
                __imgDisplay.ToolTip = toolTip;
                WpfUtil.SetVisibility(true, __imgDisplay);
                return;
            }

            WpfUtil.SetVisibility(false, __imgDisplay);
            return;
        }

        WpfUtil.SetVisibility(false, __imgDisplay);
    }

    /// <summary>
    /// The event args are built before lastSelectedItem is updated, so the old item lands in the
    /// removed list and the new one in the added list.
    /// </summary>
    private void CommitSelection()
    {
        __txtDisplay.Text = __dgdList.cxl();

        if (lastSelectedItem != __dgdList.cxc())
        {
            var args = new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new ArrayList { lastSelectedItem }, new ArrayList { __dgdList.cxc() });
            lastSelectedItem = GetSelectedItem();
            UpdateDisplayImage();
            OnSelectionChanged(args);
        }

        // Marking the pick committed keeps OnPopClosed from rolling the selection back when the
        // popup closes next.
        __selectionCommitted = true;
        __pop.IsOpen = false;
    }

    /// <summary>
    /// Sizes are computed before opening, and lastSelectedItem is snapshotted so a popup closed
    /// without a commit can restore it.
    /// </summary>
    private void OpenDrop()
    {
        ResizePanel();
        ResizePopupHeight();
        __selectionCommitted = false;
        lastSelectedItem = GetSelectedItem();
        __pop.IsOpen = true;
        __dgdList.pt(__dgdList.cxc(), true);
        __dgdList.cyc();
        __dgdList.cyg();
    }

    private void ClosePopup()
    {
        __pop.IsOpen = false;
    }

    public bool IsGridFlagSet()
    {
        return __dgdList.cwg();
    }

    public void SetGridFlag(bool value)
    {
        __dgdList.pt(value);
    }

    public string GetSummaryText()
    {
        return __lblHeading.Text;
    }

    public void SetSummaryText(string value)
    {
        __lblHeading.Text = value;
    }

    public IList GetGridItems()
    {
        return __dgdList.cwd();
    }

    public void SetGridItems(IList items)
    {
        __dgdList.pt(items);
    }

    public bool HasNoItems()
    {
        return CollectionUtil.IsListNullOrEmpty(__columnValues);
    }

    /// <summary>
    /// Returns null when nothing is selected or the grid's selection is not a T.
    /// </summary>
    public T GetSelectedItem()
    {
        return __dgdList.cxc() as T;
    }

    /// <summary>
    /// Selects the grid item that equals the value, by comparer if set, else by Equals, and updates
    /// text and icon; a null or unmatched value clears the selection. SelectionChanged fires
    /// whenever the resulting selection differs by reference from lastSelectedItem.
    /// </summary>
    public void SelectItem(T selectedValue)
    {
        if (selectedValue == null)
        {
            __dgdList.pt((object)null);
            __txtDisplay.Text = string.Empty;
            WpfUtil.SetVisibility(false, __imgDisplay);
        }
        else
        {
            // With no grid items nothing changes and no event is raised, even for a value that
            // differs from the current selection.
            if (CollectionUtil.IsListNullOrEmpty(GetGridItems()))
            {
                return;
            }

            // The cast needs the grid items to be a List<T>, which holds as long as they come from
            // FilterItems.
            var gridItems = (List<T>)GetGridItems();
            T match = __valueComparer != null
                ? gridItems.FirstOrDefault(n => __valueComparer.Equals(n, selectedValue))
                : gridItems.FirstOrDefault(n => n.Equals(selectedValue));

            if (match != null)
            {
                __dgdList.pt((object)match);
                __txtDisplay.Text = __dgdList.cxl();
                UpdateDisplayImage();
            }
            else
            {
                __dgdList.pt((object)null);
                __txtDisplay.Text = string.Empty;
                WpfUtil.SetVisibility(false, __imgDisplay);
            }
        }

        if (lastSelectedItem != __dgdList.cxc())
        {
            var args = new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new ArrayList { lastSelectedItem }, new ArrayList { __dgdList.cxc() });
            lastSelectedItem = __dgdList.cxc() as T;
            OnSelectionChanged(args);
        }
    }

    public int GetSelectedIndex()
    {
        return __dgdList.pv();
    }

    /// <summary>
    /// The index must be within the current grid items, since it is used directly as a list index.
    /// </summary>
    public void SelectIndex(int index)
    {
        SelectItem(GetGridItems()[index] as T);
    }

    public double GetPopupHeight()
    {
        return __pop.Height;
    }

    public void SetPopupHeight(double value)
    {
        __pop.Height = value;
    }

    /// <summary>
    /// Returns true when something is selected; otherwise runs the optional callback, focuses the
    /// button, shows a message built from the request text and returns false.
    /// </summary>
    public bool RequireSelection(string request, Action setPopupProperties)
    {
        if (GetSelectedItem() == null)
        {
            setPopupProperties?.Invoke();
            FocusDropDown();
            MessageBoxHelper.asb(request + StringTable.aau(-1182741612), this);
            return false;
        }

        return true;
    }

    public void FocusDropDown()
    {
        __button.Focus();
    }

    /// <summary>
    /// Returns the new checked state. Unchecking clears the flag and removes the first occurrence,
    /// which is the block copy. Checking inserts the item into the block by sort text. Example:
    /// block b, d and item c stop at i = 1 and give b, c, d; item e finds no larger value and lands
    /// at index 2.
    /// </summary>
    private bool ToggleChecked(int rowIdx)
    {
        var item = (T)__dgdList.cwd()[rowIdx];

        if (IsChecked(item))
        {
            SetPropertyValue(item, GetCheckedBindingPath(), false);
            int idx = __columnValues.IndexOf(item);
            __columnValues.RemoveAt(idx);
            __valueCount--;
            __selectedCount--;
            NotifyItemsChanged();
            return false;
        }

        SetPropertyValue(item, GetCheckedBindingPath(), true);
        int insertIdx = -1;

        if (__valueCount > 0)
        {
            string sortValue = GetString(item, GetSortBindingPath());

            // The loop covers only the block, indexes 0 to __valueCount - 1, so the rest of the
            // list does not affect where the item goes.
            for (int i = 0; i <= __valueCount - 1; i++)
            {
                if (GetString(__columnValues[i], GetSortBindingPath()).CompareTo(sortValue) > 0)
                {
                    insertIdx = i;
                    break;
                }
            }

            if (insertIdx == -1)
            {
                insertIdx = __valueCount;
            }

            __columnValues.Insert(insertIdx, item);
        }
        else
        {
            __columnValues.Insert(0, item);
        }

        __valueCount++;
        __selectedCount++;
        NotifyItemsChanged();
        return true;
    }

    /// <summary>
    /// Items returned by GetPinnedItems are marked checked and inserted, ordered by sort text,
    /// ahead of everything else; the base returns none, so nothing changes unless a subclass
    /// overrides it.
    /// </summary>
    private void InsertPinnedItems()
    {
        List<T> pinned = GetPinnedItems(__columnValues);

        if (!CollectionUtil.IsListNullOrEmpty(pinned))
        {
            foreach (T item in pinned)
            {
                SetPropertyValue(item, GetCheckedBindingPath(), true);
            }

            __columnValues.InsertRange(0, pinned.OrderBy(n => GetString(n, GetSortBindingPath())));
        }
    }

    protected void NotifyItemsChanged()
    {
        OnItemsUpdated(__columnValues, __valueCount);
    }

    protected virtual List<T> GetPinnedItems(List<T> items)
    {
        return new List<T>();
    }

    /// <summary>
    /// Called after each toggle with the full list and the checked count, so a subclass can persist
    /// or react to the checked block.
    /// </summary>
    protected virtual void OnItemsUpdated(List<T> items, int checkedCount)
    {
    }

    /// <summary>
    /// A null property value becomes an empty string, which the filter treats as the empty group.
    /// </summary>
    private string GetString(T item, string path)
    {
        object value = getter.Get(item, path);
        if (value != null)
        {
            return value.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// A null value counts as false; a non-null value that is not a bool throws on the cast.
    /// </summary>
    private bool GetBool(T item, string path)
    {
        object value = getter.Get(item, path);
        return value != null && (bool)value;
    }

    private void SetPropertyValue(object item, string path, object value)
    {
        setter.Set(item, path, value);
    }

    private bool IsChecked(T item)
    {
        return GetBool(item, GetCheckedBindingPath());
    }

    public void AddValueChangedHandler(StringEventHandler handler)
    {
        valueChanged += handler;
    }

    public void RemoveValueChangedHandler(StringEventHandler handler)
    {
        valueChanged -= handler;
    }

    protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }

    protected virtual void OnValueChanged(StringEventArgs e)
    {
        valueChanged?.Invoke(this, e);
    }

    protected virtual void RaiseValueChanged(string value)
    {
        OnValueChanged(new StringEventArgs(value));
    }

    /// <summary>
    /// A chip click reports the chip's text through the value-changed handlers rather than
    /// SelectionChanged.
    /// </summary>
    private void OnChipClicked(object sender, RoutedEventArgs e)
    {
        RaiseValueChanged(((IconTextControl)sender).Text);
    }
}
