/*
 * Builds a WPF panel that lists model objects, with a group filter combo box and a search box
 * above a single-selection list. Initialize stores the full item list and fills the combo box.
 * FilterValues then narrows that list by the chosen group and the search text, hands the result to
 * the list view and rebuilds its columns, which in turn resizes them to the control width. Filter
 * and search changes rerun FilterValues, while list selection and double-clicks are forwarded as
 * the SelectionChanged and ItemDoubleClick events. Initialize must run before filtering or
 * resizing has any effect, because both do nothing while the combo box has no source or the list
 * has no columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AnalysisPanel;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
  internal class ModelObjectList: UserControl
  {
    private FilterComboBox _cboFilter;
    private SearchTextBox _ctlSearch;
    private ItemListView _lvwItems;
    private ListColumn _colGroup;
    private ListColumn _colName;
    private bool _showGroupColumn;
    /// <summary>
    /// Full, unfiltered set passed to Initialize; FilterValues always starts from it, so successive
    /// filters never narrow an already filtered list.
    /// </summary>
    private List<ModelObject> _items = new List<ModelObject>();

    public ModelObjectList()
    {
      InitializeContent();

      // Resize runs on both Loaded and SizeChanged; until SetUpColumnsAfterFiltering has added
      // columns it does nothing.
      this.SizeChanged += control_SizeChanged;
      this.Loaded += control_Loaded;
    }


    public void InitializeContent()
    {
      var grid = new Grid();
      // Row 0 holds the filter label, combo box, search label and search box, with the star column
      // giving spare width to the search box; row 1 holds the list, spanning all four columns.
      WpfUtil.AddGridColumns(grid, new GridLength[] { GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star) });
      WpfUtil.AddGridRows(grid, new GridLength[] { GridLength.Auto, new GridLength(1, GridUnitType.Star) });
      this.Content = grid;

      WpfUtil.AddToGrid(ControlFactory.CreateLabel(Localizer.Localize(ResourceStrings.Get(-472180223)), new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center), grid, 0, 0, 1, 1);

      _cboFilter = ControlFactory.CreateFilterComboBox(null, 150, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center);
      WpfUtil.AddToGrid(_cboFilter, grid, 1, 0, 1, 1);

      WpfUtil.AddToGrid(ControlFactory.CreateLabel(Localizer.Localize(ResourceStrings.Get(-472226095)), new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center), grid, 2, 0, 1, 1);

      _ctlSearch = new SearchTextBox { Height = 24, Margin = new Thickness(5), VerticalAlignment = VerticalAlignment.Center };
      _ctlSearch.TextChanged += ctlSearch_TextChanged;
      WpfUtil.AddToGrid(_ctlSearch, grid, 3, 0, 1, 1);

      _lvwItems = new ItemListView
      {
        ListSelectionMode = ListSelectionMode.Single,
        FullRowSelect = true,
        ImageCount = 1,
        SelectionChangedHandler = HandleSelectionChanged,
        ItemDoubleClickHandler = HandleItemDoubleClick,
        ImageGetter = GetImage,
        ImageToolTipGetter = GetImageToolTip
      };
      _lvwItems.SetItemType(typeof(ModelObject));

      // Both columns are created once and reused; SetUpColumnsAfterFiltering only adds or removes
      // them from the list view, so their names persist between filters.
      _colGroup = new ListColumn(Localizer.Localize(ResourceStrings.Get(-472180223)), ResourceStrings.Get(-472180171));
      _colName = new ListColumn(Localizer.Localize(ResourceStrings.Get(-472180140)), ResourceStrings.Get(-472218987));

      WpfUtil.AddToGrid(ControlFactory.CreateBorder(_lvwItems, ResourceStrings.Get(-472208742), ResourceStrings.Get(-472208817), null, new Thickness(5)), grid, 0, 1, 4, 1);
    }


    public void Initialize(List<ModelObject> items, IEnumerable<Group> groups, ModelObject selectedItem = null, string selectedGroupName = "")
    {
      // Detaching the handler while the list, source and index are reset stops the combo box from
      // running FilterValues on a half-set state; FilterValues is called once explicitly below
      // instead.
      _cboFilter.SelectionChanged -= cboFilter_SelectionChanged;
      Clear();

      _items = items;

      var groupNames = new List<string>();
      foreach (Group group in groups)
      {
        groupNames.Add(group.Name);
      }

      // The no-group entry is inserted only when at least one item has a null or empty GroupName,
      // and it goes ahead of all real group names.
      if (_items.Any(item => string.IsNullOrEmpty(item.GroupName)))
      {
        groupNames.Insert(0, ResourceStrings.Get(-472180157));
      }

      // With more than one entry a leading entry is added at index 0, and FilterValues does not
      // filter at index 0; with a single entry, index 0 is that entry and the list again stays
      // unfiltered.
      if (groupNames.Count > 1)
      {
        groupNames.Insert(0, ResourceStrings.Get(-472218124));
      }

      _cboFilter.ItemsSource = groupNames;

      if (string.IsNullOrEmpty(selectedGroupName))
      {
        _cboFilter.SelectedIndex = 0;
      }
      else
      {
        // A name that is not in the list gives IndexOf -1, which FilterValues also treats as
        // unfiltered.
        _cboFilter.SelectedIndex = groupNames.IndexOf(selectedGroupName);
      }

      _cboFilter.SelectionChanged += cboFilter_SelectionChanged;

      FilterValues();
      // Selection is restored only after filtering, because FilterValues replaces the list view's
      // objects.
      _lvwItems.SelectedObject = selectedItem;
      _lvwItems.EnsureVisible(_lvwItems.FocusedObject, false);
    }


    public void Clear()
    {
      _lvwItems.ClearSelection(true);
      _lvwItems.Objects = null;
    }


    private void control_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Resize();
    }


    private void control_Loaded(object sender, RoutedEventArgs e)
    {
      Resize();
    }


    private void Resize()
    {
      if (!CollectionUtil.IsListNullOrEmpty(_lvwItems.Columns))
      {
        // Example: a list 400 wide with more rows than fit, a scroll bar of 17 and a group column
        // of 120 gives a name column of 400 - 17 - 120 - 1 = 262.
        double scrollBarWidth = _lvwItems.Objects.Count > _lvwItems.GetVisibleItemCount() ? _lvwItems.VerticalScrollBarWidth : 0;
        _colGroup.Width = _showGroupColumn ? _lvwItems.GetColumnContentWidth(0, 200) : 0;
        _colName.Width = _lvwItems.ActualWidth - scrollBarWidth - _colGroup.Width - 1;
        _lvwItems.RefreshColumns();
      }
    }


    private void cboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      FilterValues();
      _lvwItems.ScrollToTop();
    }


    private void ctlSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
      FilterValues();
      _lvwItems.ScrollToTop();
    }


    private void HandleSelectionChanged()
    {
      OnSelectionChanged();
    }


    private void HandleItemDoubleClick(int itemIndex)
    {
      OnItemDoubleClick(itemIndex);
    }


    private ImageSource[] GetImage(int index)
    {
      // The index refers to the currently shown, filtered list, so the lookup goes through the
      // list view's objects rather than _items; an index outside that list gets no image.
      var items = _lvwItems.Objects as List<ModelObject>;
      if (!CollectionUtil.IsListNullOrEmpty(items) && NumberUtil.IsBetween(index, 0, items.Count - 1, true, true))
      {
        // The icon is chosen by the item's runtime type name.
        return new ImageSource[] { IconLibrary.GetImage(items[index].GetType().Name) };
      }

      return null;
    }


    private string GetImageToolTip(int itemIndex, int imageIndex)
    {
      var items = _lvwItems.Objects as List<ModelObject>;
      if (!CollectionUtil.IsListNullOrEmpty(items) && NumberUtil.IsBetween(itemIndex, 0, items.Count - 1, true, true))
      {
        return StringUtil.UppercaseFirst(items[itemIndex].TypeName);
      }

      return string.Empty;
    }


    private void FilterValues()
    {
      string searchText = _ctlSearch.Text;
      string groupName = _cboFilter.SelectedItem != null ? _cboFilter.SelectedItem.ToString() : string.Empty;

      List<ModelObject> items = _items;

      // Index 0 and -1 mean no group filter.
      if (_cboFilter.SelectedIndex > 0)
      {
        // Objects without a group have a null or empty GroupName, so the no-group entry matches
        // them instead of its name.
        bool noGroupSelected = groupName == ResourceStrings.Get(-472180157);
        items = _items.Where(item => noGroupSelected ? string.IsNullOrEmpty(item.GroupName) : item.GroupName == groupName).ToList();
      }

      // Whitespace-only search text is ignored; otherwise names are matched as case-insensitive
      // substrings within the group-filtered result.
      if (!string.IsNullOrWhiteSpace(searchText))
      {
        items = items.Where(item => StringUtil.StringContainsCaseInsensitive(item.Name, searchText)).ToList();
      }

      _lvwItems.Objects = items;
      SetUpColumnsAfterFiltering();
    }


    private void SetUpColumnsAfterFiltering()
    {
      // Before Initialize sets the combo box source there is nothing to decide, so the columns are
      // left as they are.
      if (_cboFilter.ItemsSource == null)
      {
        return;
      }

      _lvwItems.Columns.Clear();

      // The group column is hidden when a single group is filtered, where every row has the same
      // group, or when only one entry exists. Example: groups A and B with no ungrouped items give
      // three entries; index 0 shows the group and name columns, choosing A shows only the name
      // column.
      if (_cboFilter.SelectedIndex > 0 || _cboFilter.Items.Count == 1)
      {
        _showGroupColumn = false;
      }
      else
      {
        _showGroupColumn = true;
        _lvwItems.Columns.Add(_colGroup);
      }

      _lvwItems.Columns.Add(_colName);
      // Widths are recomputed because the group column may just have been added or removed.
      Resize();
    }


    public ModelObject SelectedItem
    {
      get { return _lvwItems.SelectedObject as ModelObject; }
      set { _lvwItems.SelectedObject = value; }
    }


    public string ModelObjectNameColumnText
    {
      get { return _colName.Name; }
      set { _colName.Name = value; }
    }


    public event EventHandler SelectionChanged;
    public event ObjectEventHandler<int> ItemDoubleClick;


    protected virtual void OnSelectionChanged()
    {
      SelectionChanged?.Invoke(this, EventArgs.Empty);
    }


    protected virtual void OnItemDoubleClick(ObjectEventArgs<int> e)
    {
      ItemDoubleClick?.Invoke(this, e);
    }


    /// <summary>
    /// Wraps the raw list index in event args, so subclasses can override either virtual overload.
    /// </summary>
    protected virtual void OnItemDoubleClick(int index)
    {
      OnItemDoubleClick(new ObjectEventArgs<int>(index));
    }
  }
}
