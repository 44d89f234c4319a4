/*
 * Implements a drop-down button whose popup holds optional command buttons, a category filter, a
 * search box and a grid of items, for either single selection or checkbox-style multiple
 * selection. Callers configure the property names through the setters, then call SetItems, which
 * builds the category list and columns and then runs FilterSearchBox to fill the grid. Opening the
 * popup records the current selection in selectedValue; Enter or a row action confirms it through
 * ConfirmSelection, while closing without confirming restores it. In multiple mode, checked items
 * are kept in a sorted block at the head of lstAll, and intCountSelected and
 * intVisibleCountSelected track that block. Items are read and written through property names by
 * reflection-style getters and setters.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;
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
using Views;

internal abstract class FilterableDropDown<T> : UserControl where T : class
{
	private readonly ToggleButton btnDropDown;
	private readonly Image imgCommandIcon;
	private readonly EllipsisTextBlock txtDisplay;
	private readonly TextBlock txtListFilterLabel;
	private readonly TextBlock txtLabel;

	private readonly Popup popConfigPopup;
	private readonly StackPanel giCommandsPanel;
	private readonly GroupedComboBox cboCategoryFilter;
	private readonly ValidatedTextBox txtSearch;
	private readonly GridHost lstSearch;

	/// <summary>
	/// The group column exists only while the grid shows every category; UpdateColumnWidths adds
	/// and removes it, so it is null whenever a single category is shown.
	/// </summary>
	private ColumnSpec groupTextColumn;
	private ColumnSpec valueTextColumn;
	/// <summary>
	/// Measured widths cached by UpdateConfigPopupWidth; zero means not yet measured.
	/// </summary>
	private double dblGroupColumnWidth;
	private double dblValueColumnWidth;

	private readonly FastPropertyGetter propertyGetter;
	private readonly FastPropertySetter propertySetter;
	private IEqualityComparer<T> equalityComparer;

	/// <summary>
	/// In multiple mode, checking an item inserts a second reference to it into the sorted block at
	/// the head, leaving the original in place, so each checked item is found twice; the counts
	/// below are halved for that reason.
	/// </summary>
	private List<T> lstAll = new();
	private bool blnMultipleMode;
	/// <summary>
	/// intCountSelected counts checked items across all of lstAll, and intVisibleCountSelected
	/// counts them within the filtered rows. Both stay zero in single mode.
	/// </summary>
	private int intCountSelected;
	private int intVisibleCountSelected;
	private bool blnHasAll;
	private bool blnHasEmpties;
	private T currentObject;
	/// <summary>
	/// Selection as last reported to SelectedItemChanged listeners, and the value restored when the
	/// popup closes unconfirmed.
	/// </summary>
	protected T selectedValue;
	/// <summary>
	/// Set by ConfirmSelection and cleared by ShowConfigPopup, so popConfigPopup_Closed can tell a
	/// confirmed close from a cancelled one.
	/// </summary>
	private bool blnConfirmed;

	private StringEventHandler commandClick;

	private string groupHeader = string.Empty;
	private string groupProperty = string.Empty;
	private string itemHeader = string.Empty;
	private string itemProperty = string.Empty;
	private string searchProperty = string.Empty;
	private string checkedProperty = string.Empty;
	private string selectedProperty = string.Empty;
	private string sortProperty = string.Empty;

	public FilterableDropDown()
	{
		SnapsToDevicePixels = true;
		UseLayoutRounding = false;
		propertyGetter = new FastPropertyGetter(typeof(T));
		propertySetter = new FastPropertySetter(typeof(T));
		btnDropDown = new ToggleButton
		{
			Template = (ControlTemplate)FindResource(ResourceStrings.ResolveString(548573411))
		};

		btnDropDown.Checked += btnDropDown_Checked;
		btnDropDown.Unchecked += btnDropDown_Unchecked;

		Content = btnDropDown;

		var giAllGrid = new Grid();
		WpfUtil.AddGridColumns(giAllGrid, GridLength.Auto, new GridLength(1, GridUnitType.Star));

		imgCommandIcon = ControlFactory.CreateImage(null, 16, 16, new Thickness(5, 0, 0, 0), HorizontalAlignment.Left, VerticalAlignment.Center, null);
		imgCommandIcon.Visibility = Visibility.Collapsed;
		WpfUtil.AddToGrid(imgCommandIcon, giAllGrid, 0, 0, 1, 1);

		txtDisplay = ControlFactory.CreateTextLabel(string.Empty, new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null);
		txtDisplay.Background = (Brush)FindResource(ResourceStrings.ResolveString(548603395));
		WpfUtil.AddToGrid(txtDisplay, giAllGrid, 1, 0, 1, 1);

		btnDropDown.Content = giAllGrid;

		popConfigPopup = new Popup
		{
			StaysOpen = false,
			PlacementTarget = btnDropDown,
			Placement = PlacementMode.Bottom,
			HorizontalAlignment = HorizontalAlignment.Left,
			Width = 300,
			Height = 300,
			Focusable = false,
			IsOpen = false,
			Visibility = Visibility.Collapsed
		};

		popConfigPopup.Closed += popConfigPopup_Closed;

		// Popup layout: row 0 holds the command buttons across all four columns, row 1 holds the
		// filter label, category box, search label and search box, and row 2 holds the grid across
		// all columns.
		var giPopupGrid = new Grid();
		WpfUtil.AddGridColumns(giPopupGrid, GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));
		WpfUtil.AddGridRows(giPopupGrid, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));

		var bdrBorder = ControlFactory.CreateBorder(giPopupGrid, ResourceStrings.ResolveString(548603395), ResourceStrings.ResolveString(548603512), null, null, null, null);
		popConfigPopup.Child = bdrBorder;

		giCommandsPanel = ControlFactory.CreateStackPanel(Orientation.Horizontal, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
		WpfUtil.AddToGrid(giCommandsPanel, giPopupGrid, 0, 0, 4, 1);

		txtListFilterLabel = ControlFactory.CreateTextBlock(string.Empty, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null);
		WpfUtil.AddToGrid(txtListFilterLabel, giPopupGrid, 0, 1, 1, 1);

		cboCategoryFilter = ControlFactory.CreateItemComboBox(null, 100, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, null);
		WpfUtil.AddToGrid(cboCategoryFilter, giPopupGrid, 1, 1, 1, 1);

		txtLabel = ControlFactory.CreateTextBlock(Localizer.Localize(ResourceStrings.ResolveString(548655591)), new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null);
		WpfUtil.AddToGrid(txtLabel, giPopupGrid, 2, 1, 1, 1);

		txtSearch = new ValidatedTextBox
		{
			Height = 24,
			Margin = new Thickness(5),
			VerticalAlignment = VerticalAlignment.Center
		};

		txtSearch.TextChanged += txtSearch_TextChanged;

		WpfUtil.AddToGrid(txtSearch, giPopupGrid, 3, 1, 1, 1);

		lstSearch = new GridHost
		{
			HasGridLines = false
		};
		lstSearch.SetHorizontalScrollVisible(false);
		lstSearch.SetSortOrder(ListSelectionMode.Single);
		lstSearch.SetGroupingEnabled(true);
		lstSearch.SetFilterBarVisible(false);
		lstSearch.Margin = new Thickness(3);
		lstSearch.HeaderRowCount = 16;
		lstSearch.SetCellImages(GetImageCallback);
		lstSearch.SetCellTextFormatter(GetImageToolTipCallback);
		lstSearch.SetCellActionHandler(lstSearch_CellAction);
		lstSearch.SetRowActionHandler(lstSearch_RowAction);
		// Reports true only for the last row of the checked block at the top of the visible rows.
		// In single mode, or when no visible row is checked, it reports true for no row.
		lstSearch.SetRowVisibilityRule((row) =>
		{
			if (!blnMultipleMode)
			{
				return false;
			}
			return row == intVisibleCountSelected - 1;
		});
		lstSearch.SetItemType(typeof(T));

		lstSearch.KeyUp += lstSearch_KeyUp;
		// Clicking an empty grid closes the popup, because there is nothing to pick.
		lstSearch.MouseDown += (b, d) =>
		{
			if (lstSearch.GetRowCount() == 0)
			{
				EndSearch();
			}
		};

		WpfUtil.AddToGrid(lstSearch, giPopupGrid, 0, 2, 4, 1);

		IsEnabledChanged += FilterableDropDown_IsEnabledChanged;
	}

	public T GetCurrentItem()
	{
		return currentObject;
	}

	public void SetCurrentItem(T value)
	{
		currentObject = value;
	}

	public string GetGroupHeader()
	{
		return groupHeader;
	}

	public void SetGroupHeader(string value)
	{
		groupHeader = value;
	}

	public string GetGroupProperty()
	{
		return groupProperty;
	}

	public void SetGroupProperty(string value)
	{
		groupProperty = value;
	}

	public string GetItemHeader()
	{
		return itemHeader;
	}

	public void SetItemHeader(string value)
	{
		itemHeader = value;
	}

	public string GetItemProperty()
	{
		return itemProperty;
	}

	public void SetItemProperty(string value)
	{
		itemProperty = value;
	}

	public string GetSearchProperty()
	{
		return searchProperty;
	}

	public void SetSearchProperty(string value)
	{
		searchProperty = value;
	}

	public string GetCheckedProperty()
	{
		return checkedProperty;
	}

	public void SetCheckedProperty(string value)
	{
		checkedProperty = value;
	}

	public string GetSelectedProperty()
	{
		return selectedProperty;
	}

	public void SetSelectedProperty(string value)
	{
		selectedProperty = value;
	}

	public string GetSortProperty()
	{
		return sortProperty;
	}

	public void SetSortProperty(string value)
	{
		sortProperty = value;
	}

	private void FilterableDropDown_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		txtDisplay.Background = IsEnabled ? (Brush)FindResource(ResourceStrings.ResolveString(548603395)) : (Brush)FindResource(ResourceStrings.ResolveString(548552561));
	}

	protected void AddCommandButton(string text, string toolTip, ImageSource image)
	{
		var btnCommand = ControlFactory.CreateImageTextButton(text, image, null, 24, 16, 16, new Thickness(5, 5, 5, 0), null, HorizontalAlignment.Left, VerticalAlignment.Center, null, Orientation.Horizontal, null, CommandButton_Click);
		btnCommand.IconSpacing = 3;
		btnCommand.ToolTip = toolTip;

		giCommandsPanel.Children.Add(btnCommand);
	}

	protected void EnableCommandButton(string text, bool enabled)
	{
		// Buttons are found by their text; SingleOrDefault throws if two buttons share a text.
		var btn = giCommandsPanel.Children.OfType<IconLabel>().SingleOrDefault((button) => { return button.Text == text; });

		if (btn is not null)
		{
			WpfUtil.EnableControls(enabled, btn);
		}
	}

	protected void ShowCommandButton(string text, bool visible)
	{
		var btn = giCommandsPanel.Children.OfType<IconLabel>().SingleOrDefault((button) => { return button.Text == text; });

		if (btn is not null)
		{
			WpfUtil.SetVisibility(visible, btn);
		}
	}

	/// <summary>
	/// Rebuilds everything from a new list. lstAll becomes the caller's list object, so the selItem
	/// append and later check toggling change that list. The category handler is detached first so
	/// that setting ItemsSource and SelectedIndex below does not run a filter pass part-way through
	/// the rebuild; it is reattached once the list is ready.
	/// </summary>
	protected void SetItems(List<T> lstItems, T selItem, IEqualityComparer<T> comparer, bool multipleMode, int intFrozenColumnCount)
	{
		cboCategoryFilter.SelectionChanged -= cboCategoryFilter_SelectionChanged;

		lstSearch.SetBindingPath(string.IsNullOrEmpty(GetSearchProperty()) ? GetItemProperty() : GetSearchProperty());

		ResetState();

		equalityComparer = comparer;

		lstAll = lstItems;
		blnMultipleMode = multipleMode;

		// A selected item missing from the list is appended and marked current, and at least one
		// column is frozen for it. A frozen count of 0 becomes 1.
		if (selItem is not null && !lstAll.Contains(selItem, equalityComparer))
		{
			lstAll.Add(selItem);

			SetCurrentItem(selItem);

			if (!string.IsNullOrEmpty(GetSelectedProperty()))
			{
				SetMemberValue(GetCurrentItem(), GetSelectedProperty(), true);
			}

			lstSearch.FrozenColumnCount = intFrozenColumnCount == 0 ? 1 : intFrozenColumnCount;
		}
		else
		{
			lstSearch.FrozenColumnCount = intFrozenColumnCount;
		}

		// The extra column in multiple mode holds the check image.
		if (blnMultipleMode)
		{
			lstSearch.FrozenColumnCount += 1;
		}

		// Category entries are the distinct non-empty group texts, sorted. For groups {"B", "A",
		// ""}, this gives [A, B], then the entry for ungrouped items is inserted at index 0, then
		// the first entry is inserted, giving four entries. Index 0 is the unfiltered view
		// whenever more than one entry exists.
		var lstDistinct = lstAll
			.Select((c) => { return GetMemberText(c, GetGroupProperty()); })
			.Where((v) => { return !string.IsNullOrEmpty(v); })
			.Distinct().OrderBy((v) => { return v; }).ToList();

		if (lstAll.Any((c) => { return string.IsNullOrEmpty(GetMemberText(c, GetGroupProperty())); }))
		{
			lstDistinct.Insert(0, ResourceStrings.ResolveString(548597291));
			blnHasEmpties = true;
		}

		if (lstDistinct.Count > 1)
		{
			lstDistinct.Insert(0, ResourceStrings.ResolveString(548597281));
			blnHasAll = true;
		}

		cboCategoryFilter.ItemsSource = lstDistinct;
		cboCategoryFilter.SelectedIndex = 0;
		cboCategoryFilter.SelectionChanged += cboCategoryFilter_SelectionChanged;

		lstSearch.Columns.Clear();

		groupTextColumn = null;
		valueTextColumn = new ColumnSpec(GetItemHeader(), string.IsNullOrEmpty(GetSearchProperty()) ? GetItemProperty() : GetSearchProperty());
		lstSearch.Columns.Add(valueTextColumn);

		if (blnMultipleMode)
		{
			InsertPinnedItems();
		}

		FilterSearchBox();

		// The filter and search controls are hidden when lstAll is null or empty.
		WpfUtil.SetVisibility(!HasNoItems(), txtLabel, txtSearch, txtListFilterLabel, cboCategoryFilter);

		if (popConfigPopup.IsOpen)
		{
			UpdateConfigPopupHeight();
			UpdateConfigPopupWidth();
		}

		SelectItem(selItem);

		UpdateSelectedImage();
	}

	/// <summary>
	/// F4 opens the popup. Up and Down move the selection through the currently filtered rows
	/// without opening it, and stop at the first and last row instead of wrapping.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);

		if (e.Key == Key.F4)
		{
			ShowConfigPopup();
			e.Handled = true;
		}
		else if (e.Key == Key.Down)
		{
			if (!CollectionUtil.IsListNullOrEmpty(lstSearch.GetItemsSource()))
			{
				if (GetSelectedIndex() < lstSearch.GetItemsSource().Count - 1)
				{
					SelectItem((T)lstSearch.GetItemsSource()[GetSelectedIndex() + 1]);
				}
			}
			e.Handled = true;
		}
		else if (e.Key == Key.Up)
		{
			if (!CollectionUtil.IsListNullOrEmpty(lstSearch.GetItemsSource()))
			{
				if (GetSelectedIndex() > 0)
				{
					SelectItem((T)lstSearch.GetItemsSource()[GetSelectedIndex() - 1]);
				}
			}
			e.Handled = true;
		}
	}

	private void lstSearch_RowAction(int row)
	{
		ConfirmSelection();
	}

	/// <summary>
	/// Returns one image per image column: [check, current] in multiple mode, [current] otherwise.
	/// The current item is matched by reference. In multiple mode, the selected row shows one of
	/// two images depending on its check state, and other checked rows show a third image.
	/// </summary>
	protected virtual ImageSource[] GetImageCallback(int row)
	{
		ImageSource imgChecked = null;
		ImageSource imgCurrent = null;
		T item = (T)lstSearch.GetItemsSource()[row];

		if (item == GetCurrentItem())
		{
			imgCurrent = ResourceLoader.GetImage(ResourceStrings.ResolveString(548664447));
		}

		if (blnMultipleMode)
		{
			if (row == lstSearch.GetSelectedIndex())
			{
				imgChecked = IsChecked(item) ? ResourceLoader.GetImage(ResourceStrings.ResolveString(548594264)) : ResourceLoader.GetImage(ResourceStrings.ResolveString(548594348));
			}
			else if (IsChecked(item))
			{
				imgChecked = ResourceLoader.GetImage(ResourceStrings.ResolveString(548594241));
			}
			return new ImageSource[] { imgChecked, imgCurrent };
		}

		return new ImageSource[] { imgCurrent };
	}

	/// <summary>
	/// The tooltip goes only on the current-item image column, which is column 1 in multiple mode
	/// and column 0 in single mode.
	/// </summary>
	protected virtual string GetImageToolTipCallback(int row, int column)
	{
		if ((T)lstSearch.GetItemsSource()[row] == GetCurrentItem())
		{
			if (blnMultipleMode)
			{
				if (column == 1)
				{
					return ResourceStrings.ResolveString(548547850);
				}
			}
			else if (column == 0)
			{
				return ResourceStrings.ResolveString(548547850);
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Only column 0, the check column, reacts, and only in multiple mode.
	/// </summary>
	private void lstSearch_CellAction(int row, int column)
	{
		if (!blnMultipleMode)
		{
			return;
		}

		if (column == 0)
		{
			int intPinnedCount = intVisibleCountSelected;
			bool blnChecked = ToggleChecked(row);

			// For a row below the checked block, checking inserts a row above it and unchecking
			// removes one, so the selected index moves by one to stay on the same item. Inside the
			// block the rows shift unpredictably, so the selection is cleared.
			if (row > intPinnedCount - 1)
			{
				if (blnChecked)
				{
					lstSearch.SetSelectedIndex(lstSearch.GetSelectedIndex() + 1);
				}
				else
				{
					lstSearch.SetSelectedIndex(lstSearch.GetSelectedIndex() - 1);
				}
			}
			else
			{
				lstSearch.SetSelectedIndex(-1);
			}

			FilterSearchBox();

			if (blnChecked)
			{
				lstSearch.ScrollDown();
			}
			else
			{
				lstSearch.ScrollUp();
			}

			lstSearch.RefreshFocusVisuals();
			UpdateConfigPopupHeight();
		}
	}

	private void btnDropDown_Checked(object sender, RoutedEventArgs e)
	{
		ShowConfigPopup();
	}

	private void btnDropDown_Unchecked(object sender, RoutedEventArgs e)
	{
		EndSearch();
	}

	/// <summary>
	/// The Unchecked handler is detached while the button is reset so that EndSearch does not run
	/// on a popup that is already closed. When the mouse is directly over the button, the button is
	/// left checked so that the click landing on it unchecks it instead of reopening the popup.
	/// </summary>
	private void popConfigPopup_Closed(object sender, EventArgs e)
	{
		btnDropDown.Unchecked -= btnDropDown_Unchecked;
		if (btnDropDown != Mouse.DirectlyOver)
		{
			btnDropDown.IsChecked = false;
		}
		btnDropDown.Unchecked += btnDropDown_Unchecked;

		// A close without confirmation puts the grid selection back to the value captured when the
		// popup opened.
		if (!blnConfirmed)
		{
			lstSearch.SetSelectedItem(selectedValue);
		}

		btnDropDown.Focus();
	}

	private void cboCategoryFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		FilterSearchBox();
		lstSearch.SetItemSelected(lstSearch.GetSelectedItem(), false);
	}

	private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
	{
		FilterSearchBox();
		lstSearch.ResetLayout();
	}

	private void lstSearch_KeyUp(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Enter)
		{
			ConfirmSelection();
			return;
		}

		if (e.Key == Key.Escape)
		{
			EndSearch();
		}
	}

	/// <summary>
	/// Filters lstAll by category and then by case-insensitive search text, pushes the result to
	/// the grid, and re-selects selectedValue if it survived the filter.
	/// </summary>
	private void FilterSearchBox()
	{
		string strSearchText = txtSearch.Text;
		string strCategory = cboCategoryFilter.SelectedItem is not null ? cboCategoryFilter.SelectedItem.ToString() : string.Empty;

		// The ungrouped-items entry is recognised both by its text and by its expected index: 1
		// when the first entry is present, else 0. Its filter text becomes empty, so it matches
		// items whose group text is empty.
		if (strCategory == ResourceStrings.ResolveString(548597291) && blnHasEmpties)
		{
			int intNoneIndex = blnHasAll ? 1 : 0;
			if (cboCategoryFilter.SelectedIndex == intNoneIndex)
			{
				strCategory = string.Empty;
			}
		}

		List<T> lstFiltered = lstAll;
		// The checked count is taken over the unfiltered list, before the category and search
		// filters narrow it.
		intCountSelected = blnMultipleMode ? lstFiltered.Count(IsChecked) / 2 : 0;

		// Index 0 is the first entry, so no category filter is applied.
		if (cboCategoryFilter.SelectedIndex > 0)
		{
			lstFiltered = lstAll.Where((c) => { return GetMemberText(c, GetGroupProperty()) == strCategory; }).ToList();
		}

		if (!string.IsNullOrWhiteSpace(strSearchText))
		{
			string strFilterProperty = string.IsNullOrEmpty(GetSearchProperty()) ? GetItemProperty() : GetSearchProperty();
			lstFiltered = lstFiltered.Where((c) => { return StringUtil.StringContainsCaseInsensitive(GetMemberText(c, strFilterProperty), strSearchText); }).ToList();
		}

		SetGridItems(lstFiltered);
		intVisibleCountSelected = blnMultipleMode ? lstFiltered.Count(IsChecked) / 2 : 0;

		UpdateColumnWidths();

		if (selectedValue is not null && lstFiltered.Contains(selectedValue))
		{
			SelectItem(selectedValue);
		}
	}

	/// <summary>
	/// Layout budget: popup width minus a scroll bar when more than 20 rows are shown, minus a 6
	/// margin and a 4 border. With a 300-wide popup, 25 rows and a scroll bar width of 17, the
	/// value column gets 300 - 17 - 6 - 4 = 273.
	/// </summary>
	private void UpdateColumnWidths()
	{
		if (cboCategoryFilter.ItemsSource is null)
		{
			return;
		}

		const int intBorder = 4;
		const int intMargin = 6;

		// When one category is chosen, or only one entry exists, every visible row shares a group,
		// so the group column is dropped.
		if (cboCategoryFilter.SelectedIndex > 0 || cboCategoryFilter.Items.Count == 1)
		{
			if (groupTextColumn is not null)
			{
				lstSearch.Columns.Remove(groupTextColumn);
				groupTextColumn = null;
			}

			double dblScrollWidth = GetGridItems().Count > 20 ? GridHost.GetScrollBarWidth() : 0;
			valueTextColumn.Width = popConfigPopup.Width - dblScrollWidth - intMargin - intBorder;
			return;
		}

		if (groupTextColumn is null)
		{
			var column = new ColumnSpec(GetGroupHeader(), GetGroupProperty());
			column.SetForeground(Brushes.Gray);
			groupTextColumn = column;
			lstSearch.Columns.Insert(0, groupTextColumn);

			// The group width is measured once, capped at 300, and reused after that.
			if (dblGroupColumnWidth == 0)
			{
				dblGroupColumnWidth = lstSearch.GetColumnWidth(groupTextColumn, 300);
			}

			groupTextColumn.Width = dblGroupColumnWidth;
		}

		double dblScrollBarWidth = GetGridItems() is not null && GetGridItems().Count > 20 ? GridHost.GetScrollBarWidth() : 0;
		double dblMinWidth = dblGroupColumnWidth + dblValueColumnWidth + dblScrollBarWidth + intMargin + intBorder;

		// The value column stretches to fill any slack. Otherwise it keeps its measured width and
		// the grid overflows horizontally.
		if (popConfigPopup.Width > dblMinWidth && valueTextColumn is not null)
		{
			valueTextColumn.Width = popConfigPopup.Width - dblGroupColumnWidth - dblScrollBarWidth - intMargin - intBorder;
			return;
		}

		valueTextColumn.Width = dblValueColumnWidth;
	}

	/// <summary>
	/// Measures both columns (capped at 300 and 500) and sets the popup width to the largest of the
	/// control's own width, a localized minimum defaulting to 300, the total column width and the
	/// command bar width. Any leftover width goes to the value column.
	/// </summary>
	private void UpdateConfigPopupWidth()
	{
		double dblScrollBarWidth = GetGridItems() is not null && GetGridItems().Count > 20 ? GridHost.GetScrollBarWidth() : 0;
		const int intBorder = 4;
		const int intMargin = 6;

		if (groupTextColumn is not null)
		{
			dblGroupColumnWidth = lstSearch.GetColumnWidth(groupTextColumn, 300);
			groupTextColumn.Width = dblGroupColumnWidth;
		}

		if (valueTextColumn is not null)
		{
			dblValueColumnWidth = lstSearch.GetColumnWidth(valueTextColumn, 500);
			valueTextColumn.Width = dblValueColumnWidth;
		}

		double dblGroupWidth = groupTextColumn is not null ? groupTextColumn.Width : 0;
		double dblValueWidth = valueTextColumn is not null ? valueTextColumn.Width : 0;

		giCommandsPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
		double dblCommandsWidth = giCommandsPanel.DesiredSize.Width;
		double dblColumnsWidth = dblGroupWidth + dblValueWidth + dblScrollBarWidth + intMargin + intBorder;

		popConfigPopup.Width = new double[] { ActualWidth, Localizer.LocalizeDouble(ResourceStrings.ResolveString(548594288), 300), dblColumnsWidth, dblCommandsWidth }.Max();

		if (popConfigPopup.Width > dblColumnsWidth && valueTextColumn is not null)
		{
			valueTextColumn.Width = popConfigPopup.Width - dblGroupWidth - dblScrollBarWidth - intMargin - intBorder;
		}
	}

	/// <summary>
	/// Height = 43, plus 29 when command buttons exist, plus one ScrollStep per item up to 20
	/// items, plus ItemSpacing. For 5 items with ScrollStep 20, ItemSpacing 2 and commands present:
	/// 43 + 29 + 100 + 2 = 174. An empty list gives 99. The count is taken from lstAll, not from
	/// the filtered rows.
	/// </summary>
	private void UpdateConfigPopupHeight()
	{
		if (!HasNoItems())
		{
			double dblHeight = 43;

			if (giCommandsPanel.Children.Count > 0)
			{
				dblHeight += 29;
			}

			if (lstAll.Count <= 20)
			{
				dblHeight += lstAll.Count * lstSearch.ScrollStep + lstSearch.ItemSpacing;
			}
			else
			{
				dblHeight += 20d * lstSearch.ScrollStep + lstSearch.ItemSpacing;
			}

			popConfigPopup.Height = dblHeight;
			return;
		}

		popConfigPopup.Height = 99;
	}

	public void ResetState()
	{
		lstSearch.SetAutoScrollEnabled(true);
		lstSearch.SetItemsSource(null);
		txtDisplay.Text = string.Empty;
		blnHasAll = false;
		blnHasEmpties = false;
		WpfUtil.SetVisibility(false, imgCommandIcon);
	}

	/// <summary>
	/// Shows the current-item marker next to the displayed text. It takes image index 1 in multiple
	/// mode and 0 otherwise, matching the layout returned by GetImageCallback.
	/// </summary>
	private void UpdateSelectedImage()
	{
		if (lstSearch.GetSelectedItem() is not null)
		{
			ImageSource[] images = GetImageCallback(lstSearch.GetSelectedIndex());
			int intImageIndex = blnMultipleMode ? 1 : 0;

			if (!CollectionUtil.IsListNullOrEmpty(images) && images[intImageIndex] is not null)
			{
				string strToolTip = GetImageToolTipCallback(lstSearch.GetSelectedIndex(), intImageIndex);
				imgCommandIcon.Source = images[intImageIndex];
				imgCommandIcon.ToolTip = strToolTip;
				WpfUtil.SetVisibility(true, imgCommandIcon);
				return;
			}

			WpfUtil.SetVisibility(false, imgCommandIcon);
			return;
		}

		WpfUtil.SetVisibility(false, imgCommandIcon);
	}

	/// <summary>
	/// The event arguments are built before selectedValue is overwritten, so the removed items hold
	/// the previous value. The event is raised only when the grid selection differs by reference.
	/// </summary>
	private void ConfirmSelection()
	{
		txtDisplay.Text = lstSearch.GetSelectedText();

		if (selectedValue != lstSearch.GetSelectedItem())
		{
			var args = new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new ArrayList { selectedValue }, new ArrayList { lstSearch.GetSelectedItem() });
			selectedValue = GetCurrentSelection();
			UpdateSelectedImage();
			RaiseSelectionChanged(args);
		}

		blnConfirmed = true;
		popConfigPopup.IsOpen = false;
	}

	/// <summary>
	/// Widths are computed before heights, and selectedValue is captured before opening, because it
	/// is the baseline that an unconfirmed close restores.
	/// </summary>
	private void ShowConfigPopup()
	{
		UpdateConfigPopupWidth();
		UpdateConfigPopupHeight();
		blnConfirmed = false;
		selectedValue = GetCurrentSelection();
		popConfigPopup.IsOpen = true;
		lstSearch.SetItemSelected(lstSearch.GetSelectedItem(), true);
		lstSearch.RefreshFocusVisuals();
		lstSearch.FocusGrid();
	}

	private void EndSearch()
	{
		popConfigPopup.IsOpen = false;
	}

	/// <summary>
	/// Reads and writes the grid's HasGridLines flag; blnMultipleMode is set only through SetItems.
	/// </summary>
	public bool GetIsMultiSelect()
	{
		return lstSearch.HasGridLines;
	}

	public void SetIsMultiSelect(bool value)
	{
		lstSearch.HasGridLines = value;
	}

	public string GetHeaderText()
	{
		return txtListFilterLabel.Text;
	}

	public void SetHeaderText(string value)
	{
		txtListFilterLabel.Text = value;
	}

	public IList GetGridItems()
	{
		return lstSearch.GetItemsSource();
	}

	public void SetGridItems(IList value)
	{
		lstSearch.SetItemsSource(value);
	}

	public bool HasNoItems()
	{
		return CollectionUtil.IsListNullOrEmpty(lstAll);
	}

	public T GetCurrentSelection()
	{
		return lstSearch.GetSelectedItem() as T;
	}

	/// <summary>
	/// A non-null value is looked up in the currently shown rows, using the comparer from SetItems
	/// or Equals otherwise, so an item hidden by the filter is cleared from the selection. An empty
	/// grid returns early with no change and no event. The cast requires the items source to be a
	/// List&lt;T&gt;, as FilterSearchBox supplies.
	/// </summary>
	public void SelectItem(T value)
	{
		if (value is null)
		{
			lstSearch.SetSelectedItem(null);
			txtDisplay.Text = string.Empty;
			WpfUtil.SetVisibility(false, imgCommandIcon);
		}
		else
		{
			if (CollectionUtil.IsListNullOrEmpty(GetGridItems()))
			{
				return;
			}

			T selectedObject = equalityComparer is not null
				? ((List<T>)GetGridItems()).FirstOrDefault((c) => { return equalityComparer.Equals(c, value); })
				: ((List<T>)GetGridItems()).FirstOrDefault((c) => { return c.Equals(value); });

			if (selectedObject is not null)
			{
				lstSearch.SetSelectedItem(selectedObject);
				txtDisplay.Text = lstSearch.GetSelectedText();
				UpdateSelectedImage();
			}
			else
			{
				lstSearch.SetSelectedItem(null);
				txtDisplay.Text = string.Empty;
				WpfUtil.SetVisibility(false, imgCommandIcon);
			}
		}

		if (selectedValue != lstSearch.GetSelectedItem())
		{
			var args = new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new ArrayList { selectedValue }, new ArrayList { lstSearch.GetSelectedItem() });
			selectedValue = lstSearch.GetSelectedItem() as T;
			RaiseSelectionChanged(args);
		}
	}

	public int GetSelectedIndex()
	{
		return lstSearch.GetSelectedIndex();
	}

	/// <summary>
	/// Throws when value is outside the shown rows; a non-T entry selects nothing.
	/// </summary>
	public void SelectIndex(int value)
	{
		SelectItem(GetGridItems()[value] as T);
	}

	public double GetPopupHeight()
	{
		return popConfigPopup.Height;
	}

	public void SetPopupHeight(double value)
	{
		popConfigPopup.Height = value;
	}

	/// <summary>
	/// When nothing is selected, it runs the optional callback, focuses the button, shows an error
	/// whose text starts with strObjectTypeName, and returns false.
	/// </summary>
	public bool EnsureSelected(string strObjectTypeName, Action callback)
	{
		if (GetCurrentSelection() is null)
		{
			if (callback is not null)
			{
				callback();
			}
			FocusDropDown();
			MessageDialogs.ShowError(strObjectTypeName + ResourceStrings.ResolveString(548578393), this);
			return false;
		}
		return true;
	}

	public void FocusDropDown()
	{
		btnDropDown.Focus();
	}

	/// <summary>
	/// Unchecking clears the flag and removes the first occurrence of the item, which is its copy
	/// in the head block, so the original stays in place. Checking inserts a copy into the head
	/// block in order of the sort property's text. With block [Apple, Cherry], checking Banana
	/// stops at Cherry (index 1); if no entry in the block compares greater, the copy goes at the
	/// end of the block.
	/// </summary>
	private bool ToggleChecked(int row)
	{
		T item = (T)lstSearch.GetItemsSource()[row];

		if (IsChecked(item))
		{
			SetMemberValue(item, GetCheckedProperty(), false);
			lstAll.RemoveAt(lstAll.IndexOf(item));
			intCountSelected--;
			intVisibleCountSelected--;
			NotifyItemsChanged();
			return false;
		}

		SetMemberValue(item, GetCheckedProperty(), true);

		int intInsertIndex = -1;

		if (intCountSelected > 0)
		{
			string strSortValue = GetMemberText(item, GetSortProperty());

			for (int i = 0; i <= intCountSelected - 1; i++)
			{
				if (GetMemberText(lstAll[i], GetSortProperty()).CompareTo(strSortValue) > 0)
				{
					intInsertIndex = i;
					break;
				}
			}

			if (intInsertIndex == -1)
			{
				intInsertIndex = intCountSelected;
			}

			lstAll.Insert(intInsertIndex, item);
		}
		else
		{
			lstAll.Insert(0, item);
		}

		intCountSelected++;
		intVisibleCountSelected++;
		NotifyItemsChanged();
		return true;
	}

	/// <summary>
	/// Marks each pinned item checked and inserts them at the head in sort order. This seeds the
	/// block that ToggleChecked maintains.
	/// </summary>
	private void InsertPinnedItems()
	{
		List<T> lstPinned = GetPinnedItems(lstAll);

		if (!CollectionUtil.IsListNullOrEmpty(lstPinned))
		{
			foreach (T item in lstPinned)
			{
				SetMemberValue(item, GetCheckedProperty(), true);
			}

			lstAll.InsertRange(0, lstPinned.OrderBy((c) => { return GetMemberText(c, GetSortProperty()); }));
		}
	}

	protected void NotifyItemsChanged()
	{
		OnItemsUpdated(lstAll, intCountSelected);
	}

	/// <summary>
	/// Default pins nothing; derived classes supply the items to show checked at the top.
	/// </summary>
	protected virtual List<T> GetPinnedItems(List<T> items)
	{
		return new List<T>();
	}

	protected virtual void OnItemsUpdated(List<T> items, int checkedCount)
	{
	}

	private string GetMemberText(T item, string propertyName)
	{
		object value = propertyGetter.Get(item, propertyName);
		if (value is not null)
		{
			return value.ToString();
		}
		return string.Empty;
	}

	/// <summary>
	/// A null value reads as false; a non-bool value makes the cast throw.
	/// </summary>
	private bool GetMemberFlag(T item, string propertyName)
	{
		object value = propertyGetter.Get(item, propertyName);
		return value is not null && (bool)value;
	}

	private void SetMemberValue(object item, string propertyName, object value)
	{
		propertySetter.Set(item, propertyName, value);
	}

	private bool IsChecked(T item)
	{
		return GetMemberFlag(item, GetCheckedProperty());
	}

	public event SelectionChangedEventHandler SelectedItemChanged;

	public void AddCommandClickHandler(StringEventHandler handler)
	{
		commandClick += handler;
	}

	public void RemoveCommandClickHandler(StringEventHandler handler)
	{
		commandClick -= handler;
	}

	protected virtual void RaiseSelectionChanged(SelectionChangedEventArgs e)
	{
		SelectedItemChanged?.Invoke(this, e);
	}

	protected virtual void RaiseCommandClick(StringEventArgs e)
	{
		commandClick?.Invoke(this, e);
	}

	protected virtual void OnCommandButtonClick(string text)
	{
		RaiseCommandClick(new StringEventArgs(text));
	}

	/// <summary>
	/// Clicks are identified to listeners by the button's text, which AddCommandButton sets.
	/// </summary>
	private void CommandButton_Click(object sender, RoutedEventArgs e)
	{
		OnCommandButtonClick(((IconLabel)sender).Text);
	}
}
