/*
 * A user control that lists tables in a two-row grid, with a group combo box and a name search box
 * above the list. LoadTables stores the tables and builds the group names and the initial
 * selection. ApplyFilter then narrows the tables by the selected group and by case-insensitive
 * name text, hands the result to the list and rebuilds its columns. UpdateColumns shows the group
 * column only when no single group is chosen. UpdateColumnWidths divides the width between the two
 * columns on load, on resize and after each rebuild. List activations are passed on as Activated
 * and IndexActivated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed class TableFilterPanel : UserControl
    {
        public event System.EventHandler Activated;
        public event ObjectEventHandler<int> IndexActivated;
        
        /// <summary>
        /// Written by UpdateColumns and read by UpdateColumnWidths, which gives the group column
        /// zero width when this is false.
        /// </summary>
        private bool showGroupColumn;
        
        /// <summary>
        /// The unfiltered source for ApplyFilter. LoadTables replaces the reference, so the
        /// caller's own list is the one filtered.
        /// </summary>
        private List<Table> tables = new List<Table>();

        private readonly SelectorComboBox groupComboBox;
        private readonly SelectableItemList tableList;
        private readonly SearchTextBox searchBox;
        private readonly ColumnSlot groupColumn;
        private readonly ColumnSlot nameColumn;

        public TableFilterPanel()
        {
            var grid = new Grid();
            // The top row holds the group label, combo box, filter label and search box in four
            // columns. The bordered list spans all four in the star-height second row.
            grid.AddGridColumns(GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));
            grid.AddGridRows(GridLength.Auto, new GridLength(1, GridUnitType.Star));

            this.Content = grid;

            grid.AddToGrid(new TextBlock()
            {
                Margin = new Thickness( 5 ),
                VerticalAlignment = VerticalAlignment.Center,
                Text = "Group"
            }, 0, 0, 1, 1);
            
            this.groupComboBox = ControlFactory.epm(null, 150, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, null);
            grid.AddToGrid(this.groupComboBox, 1, 0, 1, 1);

           grid.AddToGrid(new TextBlock()
            {
                Margin =  new Thickness(5),
                VerticalAlignment = VerticalAlignment.Center,
                Text = "Table Name Filter"
            }, 2, 0, 1, 1);
                
            this.searchBox = new SearchTextBox()
            {
                Height = 24,
                Margin = new Thickness( 5 ),
                VerticalAlignment = VerticalAlignment.Center
            };
            this.searchBox.TextChanged += this.OnSearchTextChanged;
            grid.AddToGrid(this.searchBox, 3, 0, 1, 1);

            var border = new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = (System.Windows.Media.Brush)this.FindResource("BorderBrushDark"),
                Background = (System.Windows.Media.Brush)this.FindResource("DataGridCellBackground"),
                Focusable = false,
                Margin = new Thickness(5)
            };
            grid.AddToGrid(border, 0, 1, 4, 1);

            this.tableList = new SelectableItemList();
            this.tableList.ogo(ListMode.Default);
            this.tableList.ogq(true);
            this.tableList.oid(this.OnListActivated);
            this.tableList.ohz(this.OnListItemActivated);

            this.tableList.ofe(typeof(Table));
            // Both column slots are created once and added back to the list each time
            // UpdateColumns rebuilds its columns.
            this.groupColumn = new ColumnSlot("Group", "Status");
            this.nameColumn = new ColumnSlot("Table Name", "Name");
            
            border.Child = this.tableList;
            this.SizeChanged += this.OnSizeChanged;
            this.Loaded += this.OnLoaded;
        }
        public void LoadTables(List<Table> tables, IEnumerable<Group> groups, Table selectedTable, string selectedGroup)
        {
            // The handler is detached while ItemsSource and SelectedIndex are replaced, so
            // filtering does not run against half-built state. ApplyFilter is then called once
            // explicitly after reattaching.
            this.groupComboBox.SelectionChanged -= this.OnGroupSelectionChanged;
            this.ResetTables();
            
            this.tables = tables;

            var groupNames = new List<string>();
            foreach (var group in groups)
            {
                groupNames.Add(group.Name);
            }

            // For groups A and B plus one table with no group name, this gives [Ungrouped Tables,
            // A, B], and the next step makes it [(all), Ungrouped Tables, A, B].
            if (this.tables.Any(table => string.IsNullOrEmpty(table.GroupName)))
            {
                groupNames.Insert(0, "Ungrouped Tables");
            }

            // With a single name, such as [A], no "(all)" entry is added and index 0 is that
            // group.
            if (groupNames.Count > 1)
            {
                groupNames.Insert(0, "(all)");
            }

            this.groupComboBox.ItemsSource = groupNames;
            if (string.IsNullOrEmpty(selectedGroup))
            {
                this.groupComboBox.SelectedIndex = 0;
            }
            else
            {
                // A group name not in the list gives IndexOf -1, which leaves nothing selected.
                // ApplyFilter then applies no group filter, because SelectedIndex is not above 0.
                this.groupComboBox.SelectedIndex = groupNames.IndexOf(selectedGroup);
            }
            this.groupComboBox.SelectionChanged += this.OnGroupSelectionChanged;

            this.ApplyFilter();
            // The selection is set after ApplyFilter, so it is looked up in the filtered list.
            this.tableList.ofz(selectedTable);
            this.tableList.oij(this.tableList.ofu(), false);
        }
        
        public void ResetTables()
        {
            this.tableList.ohn(true);
            this.tableList.ofk(null);
        }
        
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateColumnWidths();
        }
        
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateColumnWidths();
        }
        
        private void UpdateColumnWidths()
        {
            // Skipped while the list has no columns, so widths are computed only after
            // UpdateColumns has added them.
            if (CollectionUtil.IsListNullOrEmpty(this.tableList.ogd()) == false)
            {
                // When the row count from ofj() exceeds oil(), the width from ogk() is reserved.
                // For ActualWidth 400, nothing reserved and the group column hidden, the name
                // column gets 400 - 0 - 0 - 1 = 399.
                var num = this.tableList.ofj().Count > this.tableList.oil() ? this.tableList.ogk() : 0.0;
                this.groupColumn.Width = this.showGroupColumn ? this.tableList.oir(0, 200.0) : 0.0;
                this.nameColumn.Width = (this.tableList.ActualWidth - num) - this.groupColumn.Width - 1.0;
                this.tableList.oho();
            }
        }
        
        private void OnGroupSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ApplyFilter();
            this.tableList.ogg();
        }
        
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            this.ApplyFilter();
            this.tableList.ogg();
        }
        
        private void OnListActivated()
        {
            this.OnActivated();
        }
        
        private void OnListItemActivated(int index)
        {
            this.OnIndexActivated(index);
        }
        
        private void ApplyFilter()
        {
            var text = this.searchBox.Text;
            var text2 = this.groupComboBox.SelectedItem == null ? string.Empty : this.groupComboBox.SelectedItem.ToString();
            var list = this.tables;
            // Index 0 is either "(all)" or the only group name, so it never filters by group.
            if (this.groupComboBox.SelectedIndex > 0)
            {
                // "Ungrouped Tables" matches tables whose GroupName is null or empty.
                list = text2 == "Ungrouped Tables"
                    ? this.tables.Where(table => string.IsNullOrEmpty(table.GroupName)).ToList()
                    : this.tables.Where(table => table.GroupName == text2).ToList();
            }

            // Whitespace-only search text counts as empty and does not filter.
            if (string.IsNullOrWhiteSpace(text) == false)
            {
                list = list.Where(table => table.Name.StringContainsCaseInsensitive(text)).ToList();
            }

            this.tableList.ofk(list);
            this.UpdateColumns();
        }

        private void UpdateColumns()
        {
            // Before the first LoadTables the combo box has no items, so the column list is left
            // alone.
            if (this.groupComboBox.ItemsSource == null)
            {
                return;
            }

            this.tableList.ogd().Clear();
            // The group column is hidden when a specific group is selected or the combo box holds
            // just one entry, since every listed table would then show the same group.
            if (this.groupComboBox.SelectedIndex > 0 || this.groupComboBox.Items.Count == 1)
            {
                this.showGroupColumn = false;
            }
            else
            {
                this.showGroupColumn = true;
                this.tableList.ogd().Add(this.groupColumn);
            }

            // The name column is always added last, so it follows the group column whenever that
            // one is shown.
            this.tableList.ogd().Add(this.nameColumn);
            this.UpdateColumnWidths();
        }
        
        public Table GetSelectedTable()
        {
            return this.tableList.ofy() as Table;
        }
        
        public void SelectTable(Table table)
        {
            this.tableList.ofz(table);
        }

        protected void OnActivated()
        {
            this.Activated?.Invoke(this, System.EventArgs.Empty);
        }
        
        protected void OnIndexActivated(ObjectEventArgs<int> e)
        {
            this.IndexActivated?.Invoke(this, e);
        }
        
        /// <summary>
        /// Wraps the index in ObjectEventArgs so IndexActivated subscribers receive the position
        /// reported by the list.
        /// </summary>
        protected void OnIndexActivated(int index)
        {
            this.OnIndexActivated(new ObjectEventArgs<int>(index));
        }
    }
}
