/*
 * Lets the user pick a table by narrowing a grouped details list with a track combo box and a name
 * filter. LoadTables fills the combo from the application's tabs, adding "<Recent data>" and "All
 * tabs" entries when they apply. UpdateFilters then narrows allTables by the chosen entry and by a
 * case-insensitive name match, sets the list source and rebuilds the columns. Later combo or
 * filter changes repeat that step and reload the list. A selection change raises SelectionUpdated,
 * and a double-click raises IndexChanged with the item index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
	/// <summary>
	/// Allows the user to choose between tables by track by filtering it by
	/// selected tab and by a partial string match on the table name.
	/// </summary>
	sealed class TableSelectorPanel : UserControl
	{
		GroupedComboBox tabComboBox;
		ClearableTextBox txtFilter;
		ListControl2 tableList;
		/// <summary>
		/// Holds the list passed to LoadTables by reference, and every filter pass starts again
		/// from it.
		/// </summary>
		List<Table> allTables = new List<Table>();

		// the tab column is only shown when the tables of all tabs are listed
		ResizableColumn tabColumn;
		ResizableColumn nameColumn;
		/// <summary>
		/// Set by UpdateColumns and read by UpdateColumnWidths, which gives the tab column zero
		/// width while this is false.
		/// </summary>
		bool tabColumnVisible = false;

		public event EventHandler SelectionUpdated;
		public event ObjectEventHandler<int> IndexChanged;

		public TableSelectorPanel()
		{
			Grid grid = new Grid();
			// Four columns hold label, combo, label and filter, with the filter taking the
			// remaining width; the list in row 1 spans all four columns.
			WpfUtil.AddGridColumns(grid, GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));
			WpfUtil.AddGridRows(grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
			Content = grid;

			WpfUtil.AddToGrid(new TextBlock()
			{
				Margin = new Thickness(5),
				VerticalAlignment = VerticalAlignment.Center,
				Text = "Track"
			}, grid, 0, 0, 1, 1);

			tabComboBox = new GroupedComboBox()
			{
				Margin = new Thickness(5),
				VerticalAlignment = VerticalAlignment.Center,
				Width = 150,
				Height = 24
			};
			WpfUtil.AddToGrid(tabComboBox, grid, 1, 0, 1, 1);

			WpfUtil.AddToGrid(new TextBlock()
			{
				Margin = new Thickness(5),
				VerticalAlignment = VerticalAlignment.Center,
				Text = "Filter"
			}, grid, 2, 0, 1, 1);

			txtFilter = new ClearableTextBox()
			{
				Height = 24,
				Margin = new Thickness(5),
				VerticalAlignment = VerticalAlignment.Center
			};
			// Each change re-filters all of allTables from scratch and reloads the list.
			txtFilter.TextChanged += (object sender, TextChangedEventArgs e) =>
			{
				this.UpdateFilters();
				tableList.Reload();
			};
			WpfUtil.AddToGrid(txtFilter, grid, 3, 0, 1, 1);

			Border borderTableList = new Border()
			{
				BorderThickness = new Thickness(1),
				BorderBrush = (Brush)FindResource("Brush_CONTROL_BORDER_COLOR"),
				Background = (Brush)FindResource("Brush_CONTROL_BACKGROUND"),
				Focusable = false,
				Margin = new Thickness(5)
			};
			WpfUtil.AddToGrid(borderTableList, grid, 0, 1, 4, 1);

			tableList = new ListControl2();
			tableList.SetLayout(ListLayout.Details);
			tableList.SetIsGrouped(true);
			tableList.SetSelectionChangedHandler(() =>
			{
				this.RaiseSelectionUpdated();
			});
			tableList.SetItemDoubleClickHandler((int index) =>
			{
				this.OnIndexValueChanged(index);
			});
			tableList.SetItemType(typeof(Table));
			tabColumn = new ResizableColumn("Track", ResourceStrings.Lookup(1419648857));
			nameColumn = new ResizableColumn(ResourceStrings.Lookup(1419660225), ResourceStrings.Lookup(1419670717));

			borderTableList.Child = tableList;
			// Column widths derive from ActualWidth, so they are recomputed on resize and once
			// more on load, when a real width first exists.
			this.SizeChanged += (object sender, SizeChangedEventArgs e) =>
			{
				this.UpdateColumnWidths();
			};
			this.Loaded += (object sender, RoutedEventArgs e) =>
			{
				this.UpdateColumnWidths();
			};
		}

		public void LoadTables(List<Table> tables, Table selected, string activeTabName)
		{
			// Detached while the combo is rebuilt, so setting ItemsSource and SelectedIndex does
			// not re-filter part way through. It is attached again once the index is set.
			tabComboBox.SelectionChanged -= this.TabComboBox_SelectionChanged;
			this.ClearTables();
			allTables = tables;
			List<string> tabNames = new List<string>();
			foreach (Tab aggregationTab in AppServices.GetDefault().Tabs)
			{
				tabNames.Add(aggregationTab.Name);
			}
			// Tables with no tab name are the recent data, so that entry appears only when at
			// least one such table exists.
			if (allTables.Any(
				table => String.IsNullOrEmpty(table.TabName)))
			{
				tabNames.Insert(0, "<Recent data>");
			}
			// Example: two tabs plus a nameless table give All tabs, <Recent data>, Tab1, Tab2. A
			// single tab and no nameless tables give just that tab, with no All tabs entry.
			if (tabNames.Count > 1)
			{
				tabNames.Insert(0, "All tabs");
			}
			tabComboBox.ItemsSource = tabNames;

			if (String.IsNullOrEmpty(activeTabName))
			{
				tabComboBox.SelectedIndex = 0;
			}
			else
			{
				// IndexOf gives -1 for an unknown name, which leaves nothing selected.
				// UpdateFilters then applies no tab filter, just as it does for index 0.
				tabComboBox.SelectedIndex = tabNames.IndexOf(activeTabName);
			}
			tabComboBox.SelectionChanged += this.TabComboBox_SelectionChanged;

			// Called directly because the handler was detached while the index was set.
			this.UpdateFilters();
			// The current item is set first because the scroll reads the resulting selected index.
			tableList.SetCurrentItem(selected);
			tableList.ScrollItemIntoView(tableList.GetSelectedIndex());
		}

		public void ClearTables()
		{
			tableList.ClearSelection();
			tableList.SetItemsSource(null);
		}

		void UpdateColumnWidths()
		{
			// GetItems holds the columns, so nothing is sized before UpdateColumns has added them.
			if (CollectionUtil.IsListNullOrEmpty(tableList.GetItems()))
				return;
			double scrollBarWidth = tableList.GetItemsSource().Count > tableList.GetFocusedIndex() ? tableList.GetScrollBarWidth() : 0;
			tabColumn.Width = tabColumnVisible ? tableList.MeasureItemAt(0, 200) : 0;
			// The name column takes what is left. Example: ActualWidth 400, scroll bar 17 and tab
			// column 120 give 400 - 17 - 120 - 1 = 262.
			nameColumn.Width = tableList.ActualWidth - scrollBarWidth - tabColumn.Width - 1;
			tableList.InvalidateVisual();
		}

		void TabComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.UpdateFilters();
			tableList.Reload();
		}

		void UpdateFilters()
		{
			string filterText = txtFilter.Text;
			string selectedItem = tabComboBox.SelectedItem != null ? tabComboBox.SelectedItem.ToString() : String.Empty;
			List<Table> filteredOjects = this.allTables;
			// Index 0 is either "All tabs" or the only entry, so only a later index narrows by
			// tab; "<Recent data>" matches tables with no tab name, and any other entry is
			// compared with TabName as is.
			if (tabComboBox.SelectedIndex > 0)
			{
				filteredOjects =
					this.allTables.Where(
					t => selectedItem == "<Recent data>" ? String.IsNullOrEmpty(t.TabName) : t.TabName == selectedItem).ToList();
			}
			// A filter of only whitespace is ignored and leaves the tab-filtered list unchanged.
			if (!String.IsNullOrWhiteSpace(filterText))
			{
				filteredOjects =
					filteredOjects.Where(
					t => StringUtil.StringContainsCaseInsensitive(t.Name, filterText)).ToList();
			}

			tableList.SetItemsSource(filteredOjects);
			this.UpdateColumns();
		}

		void UpdateColumns()
		{
			// Before the first LoadTables the combo has no source, so no columns are added.
			if (tabComboBox.ItemsSource == null)
				return;
			// The columns are rebuilt each time so that the tab column, when shown, comes before
			// the name column.
			tableList.GetItems().Clear();
			// The tab column is hidden when a later entry narrows the list to one tab, or when the
			// combo has only one entry.
			if (tabComboBox.SelectedIndex > 0 || tabComboBox.Items.Count == 1)
			{
				// tables of a single tab are listed, so the tab column is not needed
				tabColumnVisible = false;
			}
			else
			{
				tabColumnVisible = true;
				tableList.GetItems().Add(tabColumn);
			}
			tableList.GetItems().Add(nameColumn);
			this.UpdateColumnWidths();
		}

		public Table GetSelectedTable()
		{
			// The as cast yields null when there is no current item or it is not a Table.
			return tableList.GetCurrentItem() as Table;
		}

		public void SelectTable(Table table)
		{
			tableList.SetCurrentItem(table);
		}

		protected void RaiseSelectionUpdated()
		{
			SelectionUpdated?.Invoke(this, EventArgs.Empty);
		}

		protected void RaiseIndexChanged(ObjectEventArgs<int> e)
		{
			IndexChanged?.Invoke(this, e);
		}

		protected void OnIndexValueChanged(int index)
		{
			// Wraps the double-clicked item's index so IndexChanged handlers receive it.
			this.RaiseIndexChanged(new ObjectEventArgs<int>(index));
		}
	}
}
