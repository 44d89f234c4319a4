/*
 * Shows a list of tables in a grid that can be narrowed by group through a combo box and by a
 * case-insensitive name search. Initialize stores the full list, builds the combo entries from the
 * groups and runs FilterValues once. After that, each combo or search change reruns FilterValues
 * and resets the grid layout. FilterValues gives the grid a new filtered list and rebuilds its
 * columns, leaving out the group column when one group is picked or the combo holds a single
 * entry. Resize fits the name column to the remaining width on load, on resize and after each
 * column rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Controls;

internal class TableList : System.Windows.Controls.UserControl
{
	#region -- Control State By Initialize

	/// <summary>
	/// Full, unfiltered list from the last Initialize call; FilterValues always starts from this,
	/// never from the grid's current source.
	/// </summary>
	private List<Table> _items = new();

	#endregion

	#region -- Child UI Controls

	private GroupedComboBox _cboFilter;
	private ValidatedTextBox _ctlSearch;
	private GridHost _lvwItems;
	private ColumnSpec _colGroup;
	private ColumnSpec _colName;

	#endregion

	#region -- Child UI Language-Dependent Properties By Initialize

	/// <summary>
	/// Set by SetUpColumnsAfterFiltering and read by Resize, which gives the group column zero
	/// width while it is false.
	/// </summary>
	private bool _showGroupColumn;

	#endregion

	#region -- Evs

	public event EventHandler SelectionChanged;
	/// <summary>
	/// Carries the row index the grid passes to HandleItemDoubleClick.
	/// </summary>
	public event ObjectEventHandler<int> ItemDoubleClick;

	protected virtual void OnSelectionChanged()
		{
		SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

	protected virtual void OnItemDoubleClick(ObjectEventArgs<int> e)
		{
		ItemDoubleClick?.Invoke(this, e);
		}

	protected virtual void OnItemDoubleClick(int index)
		{
		OnItemDoubleClick(new ObjectEventArgs<int>(index));
		}

	#endregion

	#region -- Cons

	public TableList()
		{
		InitializeContent();

		this.SizeChanged += control_SizeChanged;
		this.Loaded += control_Loaded;
		}

	#endregion

	#region -- Init

	public void InitializeContent()
		{
		var layoutGrid = new Grid();

		// Three auto-sized columns hold the filter label, the combo and the search label; the star
		// column lets the search box take the remaining width.
		var columnWidths = new System.Windows.GridLength[]
			{
				GridLength.Auto,
				GridLength.Auto,
				GridLength.Auto,
				new GridLength(1, GridUnitType.Star)
			};
		WpfUtil.AddGridColumns(layoutGrid, columnWidths);

		// The top row holds the filter bar; the table grid fills the rest and spans all four
		// columns.
		var rowHeights = new System.Windows.GridLength[]
			{
				GridLength.Auto,
				new GridLength(1, GridUnitType.Star)
			};
		WpfUtil.AddGridRows(layoutGrid, rowHeights);

		this.Content = layoutGrid;

		// tableFilter

		WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(Localizer.Localize("TableList.LabelFilter"), new Thickness(5),
					HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null), layoutGrid, 0, 0);

		// cboFilter

		_cboFilter = ControlFactory.CreateItemComboBox(null, 150, new Thickness(5),
					HorizontalAlignment.Stretch, VerticalAlignment.Center, null);
		WpfUtil.AddToGrid(_cboFilter, layoutGrid, 1, 0);

		// tableSearch

		WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(Localizer.Localize("TableList.LabelSearch"), new Thickness(5),
					HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null), layoutGrid, 2, 0);

		// ctlSearch

		_ctlSearch = new ValidatedTextBox
			{
				Height = 24,
				Margin = new Thickness(5),
				VerticalAlignment = VerticalAlignment.Center
			};
		// Each text change reruns FilterValues over the full list.
		_ctlSearch.TextChanged += ctlSearch_TextChanged;
		WpfUtil.AddToGrid(_ctlSearch, layoutGrid, 3, 0);

		// lvwTables

		_lvwItems = new GridHost();
		_lvwItems.SetSortOrder(ListSelectionMode.Single);
		_lvwItems.SetGroupingEnabled(true);
		_lvwItems.FrozenColumnCount = 1;
		// The grid calls HandleSelectionChanged through this hook, which is the only place in this
		// class that raises SelectionChanged.
		_lvwItems.SetEmptyAction(HandleSelectionChanged);
		_lvwItems.SetRowClickHandler(HandleItemDoubleClick);
		_lvwItems.SetCellImages(GetImage);
		_lvwItems.SetCellTextFormatter(GetImageToolTip);
		_lvwItems.SetItemType(typeof(Table));
		// Both column specs are created once and re-added on every filter pass, so header and
		// width changes made on them survive the rebuild.
		_colGroup = new ColumnSpec(Localizer.Localize("TableList.ColumnGroup"), "Group");
		_colName = new ColumnSpec(Localizer.Localize("TableList.ColumnName"), "Name");
		WpfUtil.AddToGrid(ControlFactory.CreateBorder(_lvwItems, "Image1", "Name", null, new Thickness(5), null, null),
					layoutGrid, 0, 1, 4, 1);
		}

	#endregion

	#region -- Properties

	public Table SelectedItem
		{
		get => _lvwItems.GetSelectedItem() as Table;
		set => _lvwItems.SetSelectedItem(value);
		}

	/// <summary>
	/// Changes the header on the name column object itself, so the text stays across the column
	/// rebuilds that filtering does.
	/// </summary>
	public string TableNameColumnText
		{
		get => _colName.Name;
		set => _colName.Name = value;
		}

	#endregion

	#region -- Methods

	/// <summary>
	/// Replaces the list and filter choices; items and groups must not be null, as both are
	/// enumerated. The combo handler is detached first so that setting ItemsSource and
	/// SelectedIndex does not run a filter pass on half-built state; the single FilterValues call
	/// after reattaching does that instead.
	/// </summary>
	public void Initialize(List<Table> items, IEnumerable<Group> groups, Table selectedItem = null, string selectedGroupName = "")
		{
		_cboFilter.SelectionChanged -= cboFilter_SelectionChanged;
		Clear();

		// The caller's list is kept by reference, so later edits to it appear at the next filter
		// pass.
		_items = items;

		// filter

		var filterNames = new List<string>();
		foreach (Group group in groups)
			{
			filterNames.Add(group.Name);
			}

		// Example: groups A and B with one ungrouped table give the all key, the no-group key, A,
		// B; group A alone with no ungrouped table gives just A and no all entry.
		if (_items.Any(f => string.IsNullOrEmpty(f.GroupName)))
			{
			filterNames.Insert(0, "TableList.FilterItemNoGroup"); // can't display empty items in a combobox so text it
			}

		if (filterNames.Count > 1)
			{
			filterNames.Insert(0, "TableList.FilterItemAll");
			}
		_cboFilter.ItemsSource = filterNames;
		if (string.IsNullOrEmpty(selectedGroupName))
			{
			_cboFilter.SelectedIndex = 0;
			}
		else
			{
			// A name not in the list gives IndexOf -1 and no selection; FilterValues then applies
			// no group filter and shows every table.
			_cboFilter.SelectedIndex = filterNames.IndexOf(selectedGroupName);
			}
		_cboFilter.SelectionChanged += cboFilter_SelectionChanged;

		// table items

		FilterValues();

		// get it set with the item passed into this method if possible

		_lvwItems.SetSelectedItem(selectedItem);
		_lvwItems.SetItemSelected(_lvwItems.GetSelectedIndex(), false);
		}

	/// <summary>
	/// Empties the grid but keeps _items, so a later search or combo change refills it from the old
	/// list.
	/// </summary>
	public void Clear()
		{
		_lvwItems.SetAutoScrollEnabled(true);
		_lvwItems.SetItemsSource(null);
		}

	// ----- control events

	private void control_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		// this function modifies the column widths of the embedded grid when the user
		// changes the size of this control

		Resize();
		}

	private void control_Loaded(object sender, RoutedEventArgs e)
		{
		Resize();
		}

	/// <summary>
	/// The group column takes the width GetColumnWidth reports when shown, else zero; the name
	/// column gets the rest minus the scroll bar allowance and one pixel. Example: ActualWidth 500,
	/// allowance 17 and group width 200 give the name column 282.
	/// </summary>
	private void Resize()
		{
		// Until the first filter pass builds columns, SizeChanged and Loaded have nothing to size.
		if (CollectionUtil.IsListNullOrEmpty(_lvwItems.Columns))
			{
			return;
			}

		var vertScrollBarWidth = _lvwItems.GetItemsSource().Count > _lvwItems.GetVisibleColumnCount() ?
					GridHost.GetScrollBarWidth() : 0;
		_colGroup.Width = _showGroupColumn ? _lvwItems.GetColumnWidth(0, 200) : 0;
		_colName.Width = _lvwItems.ActualWidth - vertScrollBarWidth - _colGroup.Width - 1;

		_lvwItems.RefreshFocusVisuals();
		}

	// ----- UI events

	private void cboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		FilterValues();
		// The UI handlers reset the grid layout after filtering, which Initialize does not do.
		_lvwItems.ResetLayout();
		}

	private void ctlSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
		FilterValues();
		_lvwItems.ResetLayout();
		}

	private void HandleSelectionChanged()
		{
		OnSelectionChanged();
		}

	private void HandleItemDoubleClick(int itemIndex)
		{
		OnItemDoubleClick(itemIndex);
		}

	// ----- sub logic

	private System.Windows.Media.ImageSource[] GetImage(int index)
		{
		// Reads the grid's current filtered list, so the index is a position among the filtered
		// rows, not in _items; an index outside it or a source that is not a List of Table yields
		// null.
		var items = _lvwItems.GetItemsSource() as List<Table>;
		if (!CollectionUtil.IsListNullOrEmpty(items) && NumberUtil.IsBetween(index, 0, items.Count - 1))
			{
			return new[] { ResourceLoader.GetImage(items[index].ObjectTypeName) };
			}

		return null;
		}

	/// <summary>
	/// Uses the same bounds check as GetImage and returns an empty string outside it; the display
	/// name gets its first letter capitalized.
	/// </summary>
	private string GetImageToolTip(int itemIndex, int imageIndex)
		{
		var items = _lvwItems.GetItemsSource() as List<Table>;
		if (!CollectionUtil.IsListNullOrEmpty(items) && NumberUtil.IsBetween(itemIndex, 0, items.Count - 1))
			{
			return StringUtil.UppercaseFirst(items[itemIndex].ObjectTypeDisplayName);
			}

		return string.Empty;
		}

	private void FilterValues()
		{
		string searchText = _ctlSearch.Text;
		// Combo items are the key strings themselves, so groupName holds the key for the all and
		// no-group entries.
		string groupName = _cboFilter.SelectedItem != null ? _cboFilter.SelectedItem.ToString() : string.Empty;
		var items = _items;
		// Index 0 is either "all" or the only entry, so it is never filtered. When the "no group"
		// entry is chosen, tables with a null or empty GroupName are kept, because its key text
		// would never match an ungrouped table.
		if (_cboFilter.SelectedIndex > 0)
			{
			items = groupName == "TableList.FilterItemNoGroup"
				? _items.Where(f => string.IsNullOrEmpty(f.GroupName)).ToList()
				: _items.Where(f => f.GroupName == groupName).ToList();
			}

		// Whitespace-only text is ignored; otherwise each name must contain the text, ignoring
		// case, within the already group-filtered list.
		if (!string.IsNullOrWhiteSpace(searchText))
			{
			items = items.Where(f => StringUtil.StringContainsCaseInsensitive(f.Name, searchText)).ToList();
			}

		// When neither filter applies, the grid gets _items itself rather than a copy.
		_lvwItems.SetItemsSource(items);

		SetUpColumnsAfterFiltering();
		}

	private void SetUpColumnsAfterFiltering()
		{
		// A search change before Initialize arrives here with no combo entries, and the columns
		// are left as they are.
		if (_cboFilter.ItemsSource is null)
			{
			return;
			}

		_lvwItems.Columns.Clear();

		// The group column is dropped when one entry past the first is picked, since every row
		// then shares a group, or when the combo has a single entry.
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

		// Resize runs here because the column set and _showGroupColumn just changed.
		Resize();
		}

	#endregion
	}
