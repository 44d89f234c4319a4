/*
 * A generic drop-down selector: a toggle button shows the chosen item's display text and optional
 * icon, and opens a popup holding command links, a sort bar, a filter box and a single-select grid
 * of T items. Initialize loads the items; a selected item absent from the list is appended and
 * flagged as missing with a warning icon. Setting SelectedItem or SelectedIndex, or pressing
 * Up/Down, commits at once and raises SelectionChanged. Choices made inside the popup count only
 * when accepted by an item click or Enter, which also raises SelectionPopupAccepted; any other
 * close restores the selection held when the popup opened. _prevSelectedItem and
 * _isSelectionAccepted carry that state between opening, accepting and closing.
 */
using App.Controls;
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
using TextBox = System.Windows.Controls.TextBox;

namespace Morph.Controls
{
  /// <summary>
  /// T is limited to reference types so that null can mean "no selection" and items can be compared
  /// by reference with MissingItem.
  /// </summary>
  internal class MultiColumnComboBox<T> : UserControl where T : class
  {
    /// <summary>
    /// Above this many items SetPopupWidth reserves room for a vertical scrollbar and
    /// SetPopupHeight stops growing the list.
    /// </summary>
    private const int MaxVisibleItemCount = 20;
    private const int PopupMinWidth = 100;
    /// <summary>
    /// Heights that SetPopupHeight adds for each optional popup panel that is shown.
    /// </summary>
    private const int CommandPanelHeight = 29;
    private const int FilterPanelHeight = 34;
    private const int SortPanelHeight = 25;
    private const string StrMissing = "Missing";

    private readonly DragToggleButton _btnButton;
    private readonly Image _imgImage;
    private readonly EllipsisTextBlock _tbText;
    private readonly Popup _popup;
    private readonly StackPanel _pnlButtons;
    private readonly ClearableTextBox _ctlFilter;
    private readonly StackPanel _pnlSort;
    private readonly GridHostControl _lvwItems;
    /// <summary>
    /// When null, SelectedItem matches items with their own Equals.
    /// </summary>
    private IEqualityComparer<T> _comparer;
    /// <summary>
    /// Stored as row positions, not items, so after sorting or filtering a separator stays at the
    /// same row. Cleared only by Clear.
    /// </summary>
    private readonly List<int> _separatorIndexes = [];
    private int _imageCount;
    /// <summary>
    /// Copy of Items in load order, taken in Initialize only when AllowSort is set; the "no sort"
    /// link and unsorted filtering rebuild the list from it.
    /// </summary>
    private List<T> _unsortedItems;
    public List<T> Items { get; private set; } = [];
    public string DisplayValuePropertyName { get; set; } = string.Empty;
    public string IsMissingPropertyName { get; set; } = string.Empty;
    /// <summary>
    /// The selection last reported to listeners. It is compared by reference with the grid's
    /// selection to decide whether to raise SelectionChanged, and restored when the popup closes
    /// without acceptance.
    /// </summary>
    protected object _prevSelectedItem;
    /// <summary>
    /// Cleared when the popup opens and set only by AcceptAndClosePopup; popup_Closed reads it to
    /// choose between keeping and reverting the selection.
    /// </summary>
    private bool _isSelectionAccepted;

    public MultiColumnComboBox()
    {
      SnapsToDevicePixels = true;
      UseLayoutRounding = false;

      _btnButton = new DragToggleButton { Template = (ControlTemplate)FindResource("MultiComboBoxToggleButton") };
      _btnButton.Checked += btnButton_Checked;
      _btnButton.Unchecked += btnButton_Unchecked;
      // The button is the whole visible content; the popup is positioned below it through
      // PlacementTarget rather than placed in the layout.
      Content = _btnButton;

      Grid grdButton = new Grid();
      // Auto column for the icon, star column for the text so the text takes the remaining width.
      grdButton.AddGridColumns(GridLength.Auto, new GridLength(1, GridUnitType.Star));

      _imgImage = ControlFactory.CreateImage(default, 16, 16, new Thickness(5, 0, 0, 0), HorizontalAlignment.Left);
      _imgImage.Visibility = Visibility.Collapsed;
      _imgImage.AddToGrid(grdButton, 0, 0);

      _tbText = ControlFactory.CreateTextBlock(string.Empty, new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch);
      _tbText.AddToGrid(grdButton, 1, 0);

      _btnButton.Content = grdButton;

      // StaysOpen = false makes a click outside close the popup, which goes through popup_Closed
      // and reverts unaccepted choices. Width and Height are only starting values, recomputed on
      // every open.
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

      Grid grdPopup = new Grid();
      // Rows hold, in order, the command links, the sort bar, the filter box and the list, which
      // fills the rest.
      grdPopup.AddGridRows(GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));
      Border brdPopup = ControlFactory.CreateBorder(grdPopup, "ControlDarkColor", "ControlAccentColor");
      _popup.Child = brdPopup;

      _pnlButtons = ControlFactory.CreateStackPanel();
      _pnlButtons.AddToGrid(grdPopup, 0, 0);

      _pnlSort = ControlFactory.CreateStackPanel(default, new Thickness(0, 5, 0, 0));
      _pnlSort.Children.Add(ControlFactory.CreateTextBlock(Localizer.Localize(Constants.StrSort),
        new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false));
      _pnlSort.Children.Add(ControlFactory.CreateHyperlink("↑", new Thickness(5, 0, 0, 0), lnkSortAsc_Click,
        HorizontalAlignment.Left, VerticalAlignment.Center));
      _pnlSort.Children.Add(ControlFactory.CreateHyperlink(Localizer.Localize(Constants.StrNoSort),
        new Thickness(5, 0, 0, 0), lnkSortNone_Click, HorizontalAlignment.Left, VerticalAlignment.Center));
      _pnlSort.AddToGrid(grdPopup, 0, 1);

      _ctlFilter = new ClearableTextBox { Height = 24, Margin = new Thickness(5), VerticalAlignment = VerticalAlignment.Center };
      _ctlFilter.TextChanged += ctlFilter_TextChanged;
      _ctlFilter.AddToGrid(grdPopup, 0, 2);

      _lvwItems = new GridHostControl
      {
        HasFocusRectangle = true,
        RequireSelection = false,
        SelectionMode = GridSelectionMode.Single,
        AutoFitLastColumn = true,
        ShowColumnHeaders = false,
        Margin = new Thickness(3),
        LeftImageMargin = 16,
        LeftTextMargin = 5,
        SelectedImageMargin = 5,
        TextToRightImageMargin = 2,
        ItemHeight = 22,
        GetImageCallback = GetImageCallback,
        GetImageToolTipCallback = GetImageToolTipCallback,
        ItemClickCallback = ItemClickCallback,
        ShouldDrawSeparatorCallback = ShouldDrawSeparatorCallback
      };

      // Columns start out derived from T; SetColumns can replace them.
      _lvwItems.SetGridViewColumns(typeof(T));

      _lvwItems.MouseDown += lvwItems_MouseDown;

      _lvwItems.AddToGrid(grdPopup, 0, 3);
    }

    public T MissingItem { get; set; }

    /// <summary>
    /// Order matters: the missing item is appended before the unsorted snapshot is taken so it
    /// survives "no sort", and SelectedItem is set after ItemsSource so the lookup finds it.
    /// Example: items A, B with selectedItem C not among them gives Items A, B, C and MissingItem
    /// C.
    /// </summary>
    protected void Initialize(List<T> items, T selectedItem = null, IEqualityComparer<T> comparer = null, int imageCount = 0)
    {
      _lvwItems.DisplayValuePropertyName = DisplayValuePropertyName;
      _imageCount = imageCount;
      _comparer = comparer;
      Items = items;

      // Items refers to the caller's list, so the missing item is added to that list itself.
      if (selectedItem != null && !Items.Contains(selectedItem, _comparer))
      {
        Items.Add(selectedItem);
        MissingItem = selectedItem;

        if (!string.IsNullOrEmpty(IsMissingPropertyName))
          ReflectionUtil.SetPropertyValue(MissingItem, IsMissingPropertyName, true);

        // The warning icon needs at least one image slot even when the derived control uses none.
        _lvwItems.ImageCount = _imageCount == 0 ? 1 : _imageCount;
      }
      else
        _lvwItems.ImageCount = _imageCount;

      _lvwItems.ItemsSource = Items;
      if (AllowSort)
        _unsortedItems = Items.ToList();
      SelectedItem = selectedItem;

      SetToggleButtonImage();

      // A closed popup is sized by OpenPopup instead.
      if (_popup.IsOpen)
      {
        SetPopupHeight();
        SetPopupWidth();
      }

      if (ShouldShowFilter)
      {
        // The handler is detached while clearing the text so the reset does not run FilterValues.
        _ctlFilter.TextChanged -= ctlFilter_TextChanged;
        _ctlFilter.Text = string.Empty;
        _ctlFilter.TextChanged += ctlFilter_TextChanged;
      }
    }

    protected void SetColumns(List<GridColumnDefinition> columns)
    {
      _lvwItems.Columns = columns;
    }

    /// <summary>
    /// The name serves both as the link text and as the string passed with CommandButtonClick.
    /// </summary>
    public void AddCommand(string name, string toolTip, ImageSource image)
    {
      var hlCommand = ControlFactory.CreateImageHyperlink(name, image, null, 24, 16, 16, new Thickness(5, 5, 0, 0),
        click: (_, _) => OnCommandButtonClick(name));
      hlCommand.ToolTip = toolTip;
      hlCommand.IconSpacing = 3;

      _pnlButtons.Children.Add(hlCommand);
    }

    /// <summary>
    /// Up and Down walk the grid's current list, which may be filtered or sorted, without opening
    /// the popup. Example: with 5 rows and SelectedIndex 2, Down selects row 3; at row 4 nothing
    /// changes; with no selection (index -1) Down selects row 0.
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
        if (!_lvwItems.Items.IsListNullOrEmpty() && SelectedIndex < _lvwItems.Items.Count - 1)
          SelectedItem = (T)_lvwItems.Items[SelectedIndex + 1];

        e.Handled = true;
      }
      else if (e.Key == Key.Up)
      {
        if (!_lvwItems.Items.IsListNullOrEmpty() && SelectedIndex > 0)
          SelectedItem = (T)_lvwItems.Items[SelectedIndex - 1];

        e.Handled = true;
      }
    }

    #region Callbacks

    private void ItemClickCallback(int itemIndex)
    {
      AcceptAndClosePopup();
    }

    /// <summary>
    /// == on a class-constrained T is reference equality, so only the exact MissingItem instance
    /// gets the warning icon; other rows get a single null image.
    /// </summary>
    protected virtual ImageSource[] GetImageCallback(int itemIndex)
    {
      ImageSource missingImage = null;

      if ((T)_lvwItems.Items[itemIndex] == MissingItem)
        missingImage = ImageLoader.GetImage("Warning16");

      return [missingImage];
    }

    protected virtual string GetImageToolTipCallback(int itemIndex, int imageIndex)
    {
      // The range check gives an empty tooltip for any index outside the current list.
      if (!_lvwItems.Items.IsListNullOrEmpty() && NumberUtil.IsBetween(itemIndex, 0, _lvwItems.Items.Count - 1) &&
          (T)_lvwItems.Items[itemIndex] == MissingItem && imageIndex == 0)
        return Constants.StrMissing;

      return string.Empty;
    }

    private bool ShouldDrawSeparatorCallback(int itemIndex)
    {
      return !_separatorIndexes.IsListNullOrEmpty() && _separatorIndexes.Contains(itemIndex);
    }

    #endregion

    #region Events

    private void btnButton_Checked(object sender, RoutedEventArgs e)
    {
      OpenPopup();
    }

    private void btnButton_Unchecked(object sender, RoutedEventArgs e)
    {
      ClosePopup();
    }

    /// <summary>
    /// Unchecked is detached while IsChecked is reset, otherwise it would call ClosePopup again.
    /// When the pointer is directly over the button, the click that closed the popup toggles the
    /// button itself, so forcing it false here would let that click check it again and reopen.
    /// </summary>
    private void popup_Closed(object sender, EventArgs e)
    {
      _btnButton.Unchecked -= btnButton_Unchecked;
      if (_btnButton != Mouse.DirectlyOver)
        _btnButton.IsChecked = false;
      _btnButton.Unchecked += btnButton_Unchecked;

      // Cancel path: restore the grid selection and text from when the popup opened. The button
      // icon changes only on acceptance, so it needs no reset.
      if (!_isSelectionAccepted)
      {
        _lvwItems.SelectedItem = _prevSelectedItem;
        _tbText.Text = _lvwItems.SelectedValue;
      }

      _btnButton.Focus();
    }

    /// <summary>
    /// Enter accepts the highlighted row; Escape closes without accepting, so popup_Closed reverts
    /// it.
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
    /// A click in an empty list closes the popup.
    /// </summary>
    private void lvwItems_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_lvwItems.ItemCount == 0)
        ClosePopup();
    }

    private void lnkSortAsc_Click(object sender, RoutedEventArgs e)
    {
      _lvwItems.Columns[0].SortDirection = ListSortDirection.Ascending;
      _lvwItems.Sort();
    }

    /// <summary>
    /// The snapshot is copied again so later changes to the grid's list do not change
    /// _unsortedItems. After refiltering, a selected row that the filter removed is added back so
    /// the selection stays visible.
    /// </summary>
    private void lnkSortNone_Click(object sender, RoutedEventArgs e)
    {
      var selectedItem = _lvwItems.SelectedItem;
      _lvwItems.Columns[0].SortDirection = null;
      _lvwItems.ItemsSource = new List<T>(_unsortedItems);

      FilterValues();

      if (selectedItem != null)
      {
        if (!_lvwItems.ItemsList.Contains(selectedItem))
          _lvwItems.ItemsList.Add(selectedItem);
        _lvwItems.SelectedIndex = _lvwItems.Items.IndexOf(selectedItem);
        _lvwItems.SetSelectedItemProperties(_lvwItems.SelectedIndex, false);
      }
    }

    private void ctlFilter_TextChanged(object sender, TextChangedEventArgs e)
    {
      FilterValues();
      _lvwItems.EnsureSelectedItemIsVisible();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Source is Items when sorting is off or a sort direction is set, otherwise a fresh copy of
    /// the unsorted snapshot. Rows whose display value contains the text, ignoring case, remain:
    /// "ab" keeps "Tab" and "ABC". Blank or whitespace text keeps all rows.
    /// </summary>
    private void FilterValues()
    {
      if (!HasItems)
        return;

      var filterValue = _ctlFilter.Text;
      var unfilteredList = !AllowSort || _lvwItems.Columns[0].SortDirection.HasValue ? Items : _unsortedItems.ToList();
      var filteredList = unfilteredList;

      if (!string.IsNullOrWhiteSpace(filterValue))
        filteredList = unfilteredList.Where(i => GetPropertyValue(i, DisplayValuePropertyName).StringContainsCaseInsensitive(filterValue)).ToList();

      _lvwItems.ItemsSource = filteredList;

      // The previous selection is reselected only if it survived the filter.
      if (_prevSelectedItem != null && filteredList.Contains<object>(_prevSelectedItem))
        _lvwItems.SelectedItem = _prevSelectedItem;
    }

    private string GetPropertyValue(T item, string propertyName)
    {
      var value = _lvwItems.GetPropertyValue(item, propertyName);

      // Null values become empty strings so the filter can test them.
      if (value == null)
        return string.Empty;

      return value.ToString();
    }

    /// <summary>
    /// Each column is sized to its content, then the popup takes the widest of the control,
    /// PopupMinWidth, the list and the command links. Extra width goes to the last column: with
    /// ActualWidth 250 and a list width of 180 the popup is 250 and the last column grows by 70.
    /// </summary>
    private void SetPopupWidth()
    {
      var scrollBarWidth = Items != null && Items.Count > MaxVisibleItemCount ? GridHostControl.ScrollBarWidth : 0;
      const int Border1Px = 4;
      const int Border2Px = 6;

      foreach (var column in _lvwItems.Columns)
        column.Width = _lvwItems.GetContentWidth(column, 200);

      // Measuring with unbounded space yields the links' natural width.
      _pnlButtons.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      var panelWidth = _pnlButtons.DesiredSize.Width + 5;

      var listWidth = _lvwItems.TotalColumnWidth + scrollBarWidth + Border1Px + Border2Px;
      _popup.Width = new[] { ActualWidth, PopupMinWidth, listWidth, panelWidth }.Max();

      if (_popup.Width > listWidth && _lvwItems.Columns.Count > 0)
      {
        var lastColumn = _lvwItems.Columns[_lvwItems.Columns.Count - 1];
        lastColumn.Width += _popup.Width - listWidth;
      }
    }

    /// <summary>
    /// Height is a base of 9, plus each shown panel, plus up to MaxVisibleItemCount rows. Example:
    /// 30 items at ItemHeight 22 with only the filter shown give 9 + 34 + 440 plus the horizontal
    /// scrollbar height. If the total exceeds a third of the virtual screen height in
    /// device-independent units, the list is cut to whole rows: 1080 at scale 1 gives 360, which is
    /// 16 rows or 352.
    /// </summary>
    private void SetPopupHeight()
    {
      if (HasItems)
      {
        double height = 9;

        if (_pnlButtons.Children.Count > 0)
          height += CommandPanelHeight;

        if (ShouldShowFilter)
          height += FilterPanelHeight;

        if (AllowSort && HasItems)
          height += SortPanelHeight;

        double listHeight;

        if (Items.Count <= MaxVisibleItemCount)
          listHeight = Items.Count * _lvwItems.ItemHeight + _lvwItems.HorizontalScrollbarHeight;
        else
          listHeight = MaxVisibleItemCount * _lvwItems.ItemHeight + _lvwItems.HorizontalScrollbarHeight;

        var dpiInfo = VisualTreeHelper.GetDpi(Window.GetWindow(this)!);
        var minHeightToAllowScrollbar = SystemParameters.VirtualScreenHeight / dpiInfo.DpiScaleY / 3;

        if (height + listHeight > minHeightToAllowScrollbar)
          listHeight = (int)(minHeightToAllowScrollbar / _lvwItems.ItemHeight) * _lvwItems.ItemHeight;

        height += listHeight;

        _popup.Height = height;
      }
      else
        _popup.Height = 99;
    }

    /// <summary>
    /// Items, MissingItem and _prevSelectedItem stay as they were, so HasItems still reflects the
    /// last Initialize.
    /// </summary>
    public void Clear(bool clearColumns)
    {
      _lvwItems.ClearList(clearColumns);

      _lvwItems.ItemsSource = null;
      _tbText.Text = string.Empty;
      _separatorIndexes.Clear();
      WpfUtil.SetVisibility(false, [_imgImage]);
    }

    /// <summary>
    /// The button shows the selected row's first image with its tooltip, or hides the image when
    /// there is none.
    /// </summary>
    private void SetToggleButtonImage()
    {
      if (_lvwItems.SelectedItem != null)
      {
        var images = GetImageCallback(_lvwItems.SelectedIndex);

        if (!images.IsListNullOrEmpty() && images[0] != null)
        {
          var imageToolTip = GetImageToolTipCallback(_lvwItems.SelectedIndex, 0);

          _imgImage.Source = images[0];
          _imgImage.ToolTip = imageToolTip;
          WpfUtil.SetVisibility(true, [_imgImage]);
        }
        else
          WpfUtil.SetVisibility(false, [_imgImage]);
      }
      else
        WpfUtil.SetVisibility(false, [_imgImage]);
    }

    public void SetToggleButtonBackground(Brush background)
    {
      _btnButton.ButtonBackground = background;
    }

    /// <summary>
    /// The flag is set before IsOpen is cleared so that popup_Closed keeps this choice instead of
    /// reverting it.
    /// </summary>
    private void AcceptAndClosePopup()
    {
      _tbText.Text = _lvwItems.SelectedValue;
      _isSelectionAccepted = true;
      _popup.IsOpen = false;

      // Reference comparison: accepting the item already chosen raises no events. Otherwise
      // SelectionChanged is raised before SelectionPopupAccepted.
      if (_prevSelectedItem != _lvwItems.SelectedItem)
      {
        var e = new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
          new ArrayList { _prevSelectedItem }, new ArrayList { _lvwItems.SelectedItem });
        _prevSelectedItem = _lvwItems.SelectedItem;
        SetToggleButtonImage();
        OnSelectionChanged(e);
        OnSelectionPopupAccepted(e);
      }
    }

    /// <summary>
    /// The popup is sized and its panels shown or hidden before it opens. The current selection is
    /// recorded so that closing without acceptance can restore it.
    /// </summary>
    private void OpenPopup()
    {
      SetPopupWidth();
      SetPopupHeight();

      var showFilter = AllowFilter && HasItems;

      if (MinItemsForFilter > 0)
        showFilter &= Items.Count >= MinItemsForFilter;

      WpfUtil.SetVisibility(showFilter, [_ctlFilter]);
      WpfUtil.SetVisibility(AllowSort && HasItems, [_pnlSort]);

      _isSelectionAccepted = false;

      _prevSelectedItem = _lvwItems.SelectedItem;
      _popup.IsOpen = true;
      _lvwItems.SetSelectedItemProperties(_lvwItems.SelectedIndex, true);
      _lvwItems.ScrollToSelectedItem();
      _lvwItems.Select();
    }

    /// <summary>
    /// Leaves _isSelectionAccepted untouched, so a close through here reverts unless the selection
    /// was already accepted.
    /// </summary>
    public void ClosePopup()
    {
      if (_popup.IsOpen)
      {
        _popup.IsOpen = false;
      }
    }

    #endregion

    #region Public Properties

    public bool AllowFilter { get; set; }
    public bool AllowSort { get; set; }
    public int MinItemsForFilter { get; set; }

    /// <summary>
    /// MinItemsForFilter of 0 or less means no minimum; with 10 and 8 items the filter stays
    /// hidden.
    /// </summary>
    private bool ShouldShowFilter
    {
      get
      {
        var showFilter = AllowFilter && HasItems;

        if (MinItemsForFilter > 0)
          showFilter &= Items.Count >= MinItemsForFilter;

        return showFilter;
      }
    }

    public void InsertSeparator(int afterIndex)
    {
      _separatorIndexes.Add(afterIndex);
    }

    public bool ShowColumnHeaders
    {
      get => _lvwItems.ShowColumnHeaders;
      set => _lvwItems.ShowColumnHeaders = value;
    }

    public double ItemHeight
    {
      get => _lvwItems.ItemHeight;
      set => _lvwItems.ItemHeight = value;
    }

    public bool HasItems => !Items.IsListNullOrEmpty();

    /// <summary>
    /// The setter selects the matching instance from Items, not the value passed, using the
    /// comparer when set. A value that is null or not found clears the selection. Every change that
    /// leaves the grid's selection different from _prevSelectedItem raises SelectionChanged,
    /// including changes made by code and by Initialize.
    /// </summary>
    public T SelectedItem
    {
      get => _lvwItems.SelectedItem as T;
      set
      {
        if (value == null)
        {
          _lvwItems.SelectedItem = null;
          _tbText.Text = string.Empty;
          WpfUtil.SetVisibility(false, [_imgImage]);
        }
        else
        {
          // With no items the current selection is kept and no event is raised.
          if (Items.IsListNullOrEmpty())
            return;

          var selectedItem = default(T);

          if (value != null)
            selectedItem = _comparer != null ? Items.FirstOrDefault(obj => _comparer.Equals(obj, value)) : Items.FirstOrDefault(obj => obj.Equals(value));

          if (selectedItem != null)
          {
            _lvwItems.SelectedItem = selectedItem;
            _tbText.Text = _lvwItems.SelectedValue;
            SetToggleButtonImage();
          }
          else
          {
            _lvwItems.SelectedItem = null;
            _tbText.Text = string.Empty;
            WpfUtil.SetVisibility(false, [_imgImage]);
          }
        }

        if (_prevSelectedItem != _lvwItems.SelectedItem)
        {
          var e = new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
            new ArrayList { _prevSelectedItem }, new ArrayList { _lvwItems.SelectedItem });
          _prevSelectedItem = _lvwItems.SelectedItem;
          OnSelectionChanged(e);
        }
      }
    }

    /// <summary>
    /// Indexes refer to the grid's current, possibly filtered or sorted, list. Any out-of-range
    /// value, such as -1 or ItemCount, clears the selection.
    /// </summary>
    public int SelectedIndex
    {
      get => _lvwItems.SelectedIndex;
      set
      {
        if (value < 0 || !NumberUtil.IsBetween(value, 0, _lvwItems.ItemCount - 1))
          SelectedItem = null;
        else
          SelectedItem = (T)_lvwItems.Items[value];
      }
    }

    public string NoItemsMessage
    {
      get => _lvwItems.NoItemsMessage;
      set => _lvwItems.NoItemsMessage = value;
    }

    /// <summary>
    /// The callback runs before focus moves and the error shows; the result is false only when
    /// nothing is selected.
    /// </summary>
    public bool ValidateRequired(string fieldName, Action beforeMessageCallback = null)
    {
      if (SelectedItem == null)
      {
        beforeMessageCallback?.Invoke();

        Focus();
        MessageBoxHelper.DisplayError(fieldName + " " + Localizer.Localize(Constants.StrMustBeChosen) + Constants.StrHover,
          this);
        return false;
      }

      return true;
    }

    #endregion

    #region Events

    public event SelectionChangedEventHandler SelectionChanged;
    public event SelectionChangedEventHandler SelectionPopupAccepted;

    protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      SelectionChanged?.Invoke(this, e);
    }

    protected virtual void OnSelectionPopupAccepted(SelectionChangedEventArgs e)
    {
      SelectionPopupAccepted?.Invoke(this, e);
    }

    #endregion

    #region Command Button Click Event

    public event StringEventHandler CommandButtonClick;

    protected virtual void OnCommandButtonClick(StringEventArgs e)
    {
      CommandButtonClick?.Invoke(this, e);
    }

    protected virtual void OnCommandButtonClick(string command)
    {
      OnCommandButtonClick(new StringEventArgs(command));
    }

    /// <summary>
    /// Hides UIElement.Focus with new, so a call through a base-typed reference still uses the base
    /// method instead of focusing the button.
    /// </summary>
    public new void Focus()
    {
      _btnButton.Focus();
    }

    #endregion
  }
}
