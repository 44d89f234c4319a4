/*
 * Shows the columns of a QueryBuilder as a filterable list of check boxes, lets the user tick or
 * untick the visible ones in bulk, and starts drags that carry a column out of the list. The host
 * supplies the query builder, data reader and reset callback through setter methods;
 * SetQueryBuilder must run before SetAllIncluded, because only ApplyFilter creates the filtered
 * list. Results go out through events, not return values. The button, text, mouse and menu
 * handlers catch every exception and report it through ErrorRaised.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.Dispatchers;
using Morph.CSContracts.Database;
using Morph.Queries;

namespace Views
{
    /// <summary>
    /// This control the drag-able column list for query builder widget.
    /// </summary>
    internal sealed partial class ColumnPickerView : UserControl
    {
        private List<DbColumn> availableTableColumns;
        private SqlQueryModel queryModel;
        private DataReaderDispatcher dbDataReader;
        private Action resetTableFilters;
        private QueryBuilder queryBuilder;
        /// <summary>
        /// Holds only the columns that passed the last ApplyFilter call, and stays null until the
        /// first call, so SetAllIncluded before then throws.
        /// </summary>
        private List<QueryBuilderItem> filteredListItems;
        /// <summary>
        /// The check box whose context menu opened last; both menu item handlers act on its Tag,
        /// and it stays set after the menu closes.
        /// </summary>
        private DragAwareCheckBox draggedListItemControl;
        public event EventHandler Refreshing;
        public event EventHandler Refreshed;
        public event EventHandler Opening;
        public event EventHandler DragStarting;
        public event EventHandler DragCompleted;
        public event ObjectEventHandler ColumnAdded;
        public event ObjectEventHandler ColumnRemoved;
        public event ErrorEventHandler2 ErrorRaised;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnPickerView"/> class.
        /// </summary>
        public ColumnPickerView()
        {
            InitializeComponent();
        }

        public List<DbColumn> GetColumns()
        {
            return availableTableColumns;
        }

        public SqlQueryModel GetQueryModel()
        {
            return queryModel;
        }

        public void SetQueryModel(SqlQueryModel value)
        {
            queryModel = value;
        }

        public DataReaderDispatcher GetDataReader()
        {
            return dbDataReader;
        }

        public void SetDataReader(DataReaderDispatcher value)
        {
            dbDataReader = value;
        }

        public Action GetCallback()
        {
            return resetTableFilters;
        }

        public void SetCallback(Action value)
        {
            resetTableFilters = value;
        }

        private void ButtonSelectAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetAllIncluded(true);
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex, null);
            }
        }

        private void ButtonDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetAllIncluded(false);
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex, null);
            }
        }

        private void ButtonResetFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The reset button only delegates to the host callback and does nothing if none
                // was set; it does not clear filterTextBox itself.
                GetCallback()?.Invoke();
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex, null);
            }
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                ApplyFilter(filterTextBox.Text);
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex, null);
            }
        }

        /// <summary>
        /// Show existing columns and filter by search criteria of the <see cref="filterTextBox" />. 
        /// </summary>
        /// <param name="searchStr">The string to search in the column names.</param>
        public void ApplyFilter(string searchStr)
        {
            // A new list is built on each call rather than clearing the old one, so assigning
            // ItemsSource hands the ItemsControl a new reference and the display rebinds.
            filteredListItems = new List<QueryBuilderItem>();
            // queryBuilder must already be set, or this loop throws; the errors reach ErrorRaised
            // only when a UI handler made the call.
            foreach (var column in queryBuilder.Columns)
            {
                // An empty or null search keeps every column, so with columns A and B and a blank
                // box both are shown; otherwise the name must contain the search text as tested by
                // StringUtil.
                if (string.IsNullOrEmpty(searchStr) ||
                    StringUtil.StringContainsCaseInsensitive(column.Name, searchStr))
                {
                    filteredListItems.Add(column);
                }
            }

            columnsItemsControl.ItemsSource = filteredListItems;
        }

        public QueryBuilder GetQueryBuilder()
        {
            return queryBuilder;
        }

        public void SetQueryBuilder(QueryBuilder value)
        {
            queryBuilder = value;
            // Re-applies whatever text is already in the box, so a newly supplied builder appears
            // filtered at once.
            ApplyFilter(filterTextBox.Text);
        }

        /// <summary>
        /// Selects the or deselect all columns.
        /// </summary>
        /// <param name="selectAll">if set to <c>true</c> [select all].</param>
        public void SetAllIncluded(bool selectAll)
        {
            // Refreshing and Refreshed bracket the bulk change so listeners can react once rather
            // than per item.
            OnRefreshing(EventArgs.Empty);
            // Only the visible, filtered items change: if a filter shows 2 of 10 columns, select
            // all ticks those 2 and the other 8 keep their IsIncluded value.
            filteredListItems.ForEach(x => x.IsIncluded = selectAll);
            // Redraws the item controls so the check boxes show the values just written.
            WpfUtil.RefreshItemsControl(columnsItemsControl);
            OnRefreshed(EventArgs.Empty);
        }

        public void RefreshItems()
        {
            WpfUtil.RefreshItemsControl(columnsItemsControl);
        }

        public void ShowFirstPanel()
        {
            columnSelectionPanel.ghu();
        }

        public void ShowSecondPanel()
        {
            columnSelectionPanel.ghv();
        }

        public void ClearFilter()
        {
            // The handler is detached so that blanking the text does not run ApplyFilter; the list
            // keeps its current items until the next ApplyFilter call.
            this.filterTextBox.TextChanged -= TextBox_TextChanged;
            this.filterTextBox.Text = string.Empty;
            this.filterTextBox.TextChanged += TextBox_TextChanged;
        }

        private void ListBoxItem_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            try
            {
                var item = (DragAwareCheckBox)sender;
                var queryBuilderItem = (QueryBuilderItem)item.Tag;
                // With a data reader, the name is passed through its SQL dialect's WrapName before
                // the drag; without one, the raw column name is used.
                string transferableColumnName = GetDataReader() != null ? GetDataReader().SqlDialect.WrapName(queryBuilderItem.Name) : queryBuilderItem.Name;

                // The DataObject carries two formats keyed by type, the name string and a
                // ConditionColumn, so each drop target can take the one it understands.
                DataObject data = new DataObject();
                data.SetData(transferableColumnName);
                data.SetData(new ConditionColumn(queryBuilderItem.Name, queryBuilderItem.ColumnType,
                    queryBuilderItem.IsMissing, queryBuilderItem.ColumnNativeType, null));

                OnDragStarting(EventArgs.Empty);
                // DoDragDrop blocks until the drag ends, so DragCompleted is raised after the drop
                // whether or not it was accepted.
                DragDrop.DoDragDrop(item, data, DragDropEffects.Move);
                OnDragCompleted(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex, null);
            }
        }

        private void ListBoxItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Records the check box the menu belongs to; unlike the other handlers this one has no
            // exception handling.
            draggedListItemControl = (DragAwareCheckBox) sender;
        }

        private void MenuItemAddColumnToModel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns quietly if a menu item is clicked before any context menu has recorded
                // its check box.
                if (draggedListItemControl == null) return;
                RaiseColumnAdded((QueryBuilderItem) draggedListItemControl.Tag);
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex, null);
            }
        }

        private void MenuItemRemoveColumnToModel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (draggedListItemControl == null) return;
                RaiseColumnRemoved((QueryBuilderItem) draggedListItemControl.Tag);
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex, null);
            }
        }

        protected void OnRefreshing(EventArgs e)
        {
            Refreshing?.Invoke(this, e);
        }

        protected void OnRefreshed(EventArgs e)
        {
            Refreshed?.Invoke(this, e);
        }

        protected void OnOpening(EventArgs e)
        {
            Opening?.Invoke(this, e);
        }

        protected void OnDragStarting(EventArgs e)
        {
            DragStarting?.Invoke(this, e);
        }

        protected void OnDragCompleted(EventArgs e)
        {
            DragCompleted?.Invoke(this, e);
        }

        protected void OnColumnAdded(ObjectEventArgs e)
        {
            ColumnAdded?.Invoke(this, e);
        }

        protected void RaiseColumnAdded(QueryBuilderItem item)
        {
            OnColumnAdded(new ObjectEventArgs(item));
        }

        protected void OnColumnRemoved(ObjectEventArgs e)
        {
            ColumnRemoved?.Invoke(this, e);
        }

        protected void RaiseColumnRemoved(QueryBuilderItem item)
        {
            OnColumnRemoved(new ObjectEventArgs(item));
        }

        protected void OnErrorRaised(ErrorEventArgs2 e)
        {
            ErrorRaised?.Invoke(this, e);
        }

        /// <summary>
        /// Every caller here passes a null message and relies on the exception alone.
        /// </summary>
        protected void RaiseErrorEvent(Exception ex, string message)
        {
            OnErrorRaised(new ErrorEventArgs2(ex, message));
        }
    }
}
