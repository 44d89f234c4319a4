using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.Queries;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for DBMetaCheckBoxTree.xaml
    /// </summary>
    internal sealed partial class DBMetaCheckBoxTree : UserControl
    {
        #region Private Fields

        // Current table's columns
        private List<DbColumn> _tableColumns;
        // output query model
        private SqlQueryModel _queryModel;

        private SqlDialectBase _sqlDialect;

        private bool _aggregationEnabled;

        /// <summary>
        /// This decides per item whether the include entries of the context menu are enabled.
        /// </summary>
        private Func<QueryBuilderItem, bool> _itemEnabledFilter;

        /// <summary>
        /// This decides per column type whether the include-filtered entry is enabled.
        /// </summary>
        private Func<DbColumnType, bool> _columnTypeFilter;

        private Action _clearSearchAction;

        private QueryColumnSource _queryBuilder;

        /// <summary>
        /// These are the columns currently shown after search filtering, and the set SetAllIncluded
        /// acts on.
        /// </summary>
        private List<QueryBuilderItem> _currentTableColumns;

        // this is used when dealing with aggregation setting
        // has to be global because of menu strip click events
        private ColumnItemControl _filteredControlForMenu;

        #endregion Private Fields

        #region public Constructors

        public DBMetaCheckBoxTree()
        {
            InitializeComponent();
        }
        #endregion

        #region Accessors

        public List<DbColumn> GetDbColumns()
        {
            return _tableColumns;
        }

        private void SetDbColumns(List<DbColumn> columns)
        {
            _tableColumns = columns;
        }

        public SqlQueryModel GetQueryModel()
        {
            return _queryModel;
        }

        public void SetQueryModel(SqlQueryModel queryModel)
        {
            _queryModel = queryModel;
        }

        public SqlDialectBase GetSqlDialect()
        {
            return _sqlDialect;
        }

        public void SetSqlDialect(SqlDialectBase sqlDialect)
        {
            _sqlDialect = sqlDialect;
        }

        public bool GetAggregationEnabled()
        {
            return _aggregationEnabled;
        }

        public void SetAggregationEnabled(bool aggregationEnabled)
        {
            _aggregationEnabled = aggregationEnabled;
        }

        public Func<QueryBuilderItem, bool> GetItemEnabledFilter()
        {
            return _itemEnabledFilter;
        }

        public void SetItemEnabledFilter(Func<QueryBuilderItem, bool> filter)
        {
            _itemEnabledFilter = filter;
        }

        public Func<DbColumnType, bool> GetColumnTypeFilter()
        {
            return _columnTypeFilter;
        }

        public void SetColumnTypeFilter(Func<DbColumnType, bool> filter)
        {
            _columnTypeFilter = filter;
        }

        public Action GetClearSearchAction()
        {
            return _clearSearchAction;
        }

        public void SetClearSearchAction(Action action)
        {
            _clearSearchAction = action;
        }

        #endregion Accessors

        #region Events

        public event EventHandler SelectionChanging;

        public event EventHandler SelectionChanged;

        public event EventHandler ColumnsRefreshed;

        public event EventHandler DragStarting;

        public event EventHandler DragCompleted;

        public event ObjectEventHandler ColumnSettingsRequested;

        public event ObjectEventHandler ItemDetailsRequested;

        public event ErrorHandler ErrorOccurred;

        #endregion Events

        #region Protected Methods

        /// <summary>
        /// Raises the <see cref="SelectionChanging" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="EventArgs" /> instance containing the event data.
        /// </param>
        protected void OnSelectionChanging(EventArgs e)
        {
            SelectionChanging?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="SelectionChanged" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="EventArgs" /> instance containing the event data.
        /// </param>
        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ColumnsRefreshed" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="EventArgs" /> instance containing the event data.
        /// </param>
        protected void OnColumnsRefreshed(EventArgs e)
        {
            ColumnsRefreshed?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="DragStarting" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="EventArgs" /> instance containing the event data.
        /// </param>
        protected void OnDragStarting(EventArgs e)
        {
            DragStarting?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="DragCompleted" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="EventArgs" /> instance containing the event data.
        /// </param>
        protected void OnDragCompleted(EventArgs e)
        {
            DragCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ColumnSettingsRequested" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="ObjectEventArgs"/> instance containing the event data.
        /// </param>
        protected void OnColumnSettingsRequested(ObjectEventArgs e)
        {
            ColumnSettingsRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ColumnSettingsRequested" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="QueryBuilderItem"/> instance containing the event data.
        /// </param>
        protected void OnColumnSettingsRequested(QueryBuilderItem e)
        {
            // This wraps the item in ObjectEventArgs so subscribers receive it as the event
            // object.
            OnColumnSettingsRequested(new ObjectEventArgs(e));
        }

        /// <summary>
        /// Raises the <see cref="ItemDetailsRequested" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="ObjectEventArgs"/> instance containing the event data.
        /// </param>
        protected void OnItemDetailsRequested(ObjectEventArgs e)
        {
            ItemDetailsRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ItemDetailsRequested" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="QueryBuilderItem"/> instance containing the event data.
        /// </param>
        protected void OnItemDetailsRequested(QueryBuilderItem e)
        {
            // This wraps the item in ObjectEventArgs for ItemDetailsRequested subscribers.
            OnItemDetailsRequested(new ObjectEventArgs(e));
        }

        /// <summary>
        /// Raises the <see cref="ErrorOccurred" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="ErrorEventArgs"/> instance containing the event data.
        /// </param>
        protected void OnError(ErrorEventArgs e)
        {
            ErrorOccurred?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ErrorOccurred" /> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="Exception"/> instance containing the event data.
        /// </param>
        protected void OnError(Exception e, string message)
        {
            OnError(new ErrorEventArgs(e, message));
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Handles the Click event of the selectAllButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnAddAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetAllIncluded(true);
            }
            catch (Exception ex)
            {
                // The error is reported with no message; only the exception is passed on.
                OnError(ex, null);
            }
        }

        /// <summary>
        /// Handles the Click event of the deselectAllButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetAllIncluded(false);
            }
            catch (Exception ex)
            {
                OnError(ex, null);
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Refresh only runs the clear-search action supplied by the owner. If none is set,
                // nothing happens.
                GetClearSearchAction()?.Invoke();
            }
            catch (Exception ex)
            {
                OnError(ex, null);
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the searchBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void TxtSrchTable_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.FilterColumns(searchBox.Text);
            }
            catch (Exception ex)
            {
                OnError(ex, null);
            }
        }

        /// <summary>
        /// Used for filtering control on the form.
        /// </summary>
        /// <param name="searchTHis">The search this.</param>
        public void FilterColumns(string searchTHis)
        {
            // A fresh list is built on every call. Assigning a new instance to ItemsSource makes
            // the ItemsControl rebind to it.
            _currentTableColumns = new List<QueryBuilderItem>();

            // This requires SetSource to have been called first.
            foreach (var col in _queryBuilder.Columns)
            {
                // Null or empty search text shows every column. Otherwise the match is a
                // case-insensitive substring of the column name.
                if (string.IsNullOrEmpty(searchTHis)
                    || StringUtil.StringContainsCaseInsensitive(col.Name, searchTHis))
                {
                    _currentTableColumns.Add(col);
                }
            }

            columnList.ItemsSource = _currentTableColumns;
        }

        /// <summary>
        /// Returns the current column source.
        /// </summary>
        /// <returns>QueryColumnSource.</returns>
        public QueryColumnSource GetSource()
        {
            return _queryBuilder;
        }

        /// <summary>
        /// Sets the column source.
        /// </summary>
        /// <param name="queryBuilderControl">The query builder control.</param>
        public void SetSource(QueryColumnSource queryBuilderControl)
        {
            _queryBuilder = queryBuilderControl;
            // The current search text is reapplied to the new source, so the filter survives a
            // source change.
            this.FilterColumns(searchBox.Text);
        }

        /// <summary>
        /// Include or exclude all shown columns.
        /// </summary>
        /// <param name="filter">if set to <c>true</c> the columns are included.</param>
        public void SetAllIncluded(bool filter)
        {
            // Only the currently shown, filtered columns are changed; hidden columns keep their
            // state.
            bool isIncl = filter;

            // Listeners get SelectionChanging before any item changes and SelectionChanged after
            // the list has been refreshed.
            OnSelectionChanging(EventArgs.Empty);
            _currentTableColumns.ForEach(v => v.IsIncluded = isIncl);
            // A refresh is needed because changing IsIncluded on the items is not picked up by the
            // list by itself.
            WpfUtil.RefreshItemsControl(columnList);
            OnSelectionChanged(EventArgs.Empty);
        }

        public void RefreshItems()
        {
            WpfUtil.RefreshItemsControl(columnList);
        }

        public void IncludeAllColumns()
        {
            commandPanel.StartAnimation();
        }

        public void ExcludeAllColumns()
        {
            commandPanel.StopAnimation();
        }

        public void ClearSearchText()
        {
            // The handler is detached so that clearing the text does not re-run FilterColumns. The
            // shown list keeps its current filter until the next filter call.
            searchBox.TextChanged -= TxtSrchTable_TextChanged;
            searchBox.Text = string.Empty;
            searchBox.TextChanged += TxtSrchTable_TextChanged;
        }

        /// <summary>
        /// Used for dragging the db table column to queryBuilderControlForm.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void SetUpControlForDragOver_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                var control = (ColumnItemControl)sender;
                var item = (QueryBuilderItem)control.Tag;
                // With a dialect set, the name is wrapped by that dialect's quoting rules;
                // otherwise the raw name is dragged.
                var columnString = GetSqlDialect() != null ? GetSqlDialect().WrapName(item.Name) : item.Name;

                var dragData = new DataObject();
                // Two formats are offered: the plain string for text drop targets, and the item
                // itself under the "QueryBuilderItem" key for targets that understand it.
                dragData.SetData(columnString);
                dragData.SetData("QueryBuilderItem", item);
                OnDragStarting(EventArgs.Empty);
                // DoDragDrop blocks until the drop ends, so DragCompleted is raised only after the
                // drop has finished or been cancelled.
                DragDrop.DoDragDrop(control, dragData, DragDropEffects.Move);
                OnDragCompleted(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                OnError(ex, null);
            }
        }

        #endregion Private Methods

        #region menu strip clicks

        private void SetupControlForDragOver_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The row is remembered here because the menu click handlers receive the MenuItem as
            // sender, not the row it was opened on. Every click handler below reads its item from
            // this field.
            _filteredControlForMenu = (ColumnItemControl)sender;
            var item = (QueryBuilderItem)_filteredControlForMenu.Tag;
            // The menu lives inside the item template, so its items have no generated fields and
            // must be found by name in the menu's logical tree. The names must match the XAML.
            var menuItemFiltered = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_includeFilteredName");
            var menuItemIncludeAll = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_includeAllName");

            // With no filter set, the result is false, which disables the include entries.
            var canRemove = GetItemEnabledFilter()?.Invoke(item)
                            ?? false;

            // With no column type filter, the result is also false, so the filtered entry stays
            // disabled.
            var colTypeCanAggregate = GetColumnTypeFilter()?.Invoke(item.ColumnType) ?? false;

            WpfUtil.EnableControls(
                canRemove,
                menuItemIncludeAll);

            // The filtered entry needs both conditions; the include-all entry needs only
            // canRemove.
            WpfUtil.EnableControls(
                canRemove && colTypeCanAggregate,
                menuItemFiltered);

            var menuSortOrder = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_sortOrder");
            var menuAscending = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_ascending");
            var menuDescending = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_descending");
            var menuNoSort = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_noSort");

            WpfUtil.EnableControls(item.IsIncluded, menuSortOrder);

            // Check marks are refreshed only for included items. For excluded items the sort menu
            // is disabled anyway and keeps its previous marks.
            if (item.IsIncluded)
            {
                menuAscending.IsChecked = item.SortOrder == SqlSortOrder.Ascending;
                menuDescending.IsChecked = item.SortOrder == SqlSortOrder.Descending;
                menuNoSort.IsChecked = item.SortOrder == SqlSortOrder.None;
            }

            var menuAggregations = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_aggregationSmSm");

            WpfUtil.EnableControls(item.IsIncluded, menuAggregations);

            // Without a dialect, or for excluded items, the aggregation entries keep whatever
            // visibility and check state they had before.
            if (GetSqlDialect() != null && item.IsIncluded)
            {
                var menuAddToGroupBy = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_addToGroup");
                var menuMinimum = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_minimum");
                var menuMaximum = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_maximum");
                var menuSum = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_summarize");
                var menuAverage = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_average");
                var menuMedian = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_median");
                var menuStdev = (MenuItem)LogicalTreeHelper.FindLogicalNode(_filteredControlForMenu.ContextMenu, "cntxtMn_standardDeviation");

                // The dialect decides which aggregations exist for this column type. Unsupported
                // entries are hidden rather than disabled. "Group by" is never hidden.
                var aggregations = GetSqlDialect().GetSupportedAggregations(item.ColumnType);

                WpfUtil.SetVisibility(aggregations.Contains(SqlAggregationType.Min), menuMinimum);
                WpfUtil.SetVisibility(aggregations.Contains(SqlAggregationType.Max), menuMaximum);
                WpfUtil.SetVisibility(aggregations.Contains(SqlAggregationType.Sum), menuSum);
                WpfUtil.SetVisibility(aggregations.Contains(SqlAggregationType.Avg), menuAverage);
                WpfUtil.SetVisibility(aggregations.Contains(SqlAggregationType.Median), menuMedian);
                WpfUtil.SetVisibility(aggregations.Contains(SqlAggregationType.Stdev), menuStdev);

                // Exactly one entry is checked, the one matching the item's current aggregation.
                menuAddToGroupBy.IsChecked = item.Aggregation == SqlAggregationType.NoAggregation;
                menuMinimum.IsChecked = item.Aggregation == SqlAggregationType.Min;
                menuMaximum.IsChecked = item.Aggregation == SqlAggregationType.Max;
                menuSum.IsChecked = item.Aggregation == SqlAggregationType.Sum;
                menuAverage.IsChecked = item.Aggregation == SqlAggregationType.Avg;
                menuMedian.IsChecked = item.Aggregation == SqlAggregationType.Median;
                menuStdev.IsChecked = item.Aggregation == SqlAggregationType.Stdev;
            }
        }

        private void CntxtMn_includeAllName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The field is null if no context menu has been opened yet.
                if (_filteredControlForMenu == null)
                {
                    return;
                }
                // The include-all entry raises ItemDetailsRequested for the row the menu was
                // opened on.
                OnItemDetailsRequested((QueryBuilderItem)_filteredControlForMenu.Tag);
            }
            catch (Exception ex)
            {
                OnError(ex, null);
            }
        }

        private void CntxtMn_includeFilteredName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_filteredControlForMenu == null)
                {
                    return;
                }
                // The include-filtered entry raises ColumnSettingsRequested for that row.
                OnColumnSettingsRequested((QueryBuilderItem)_filteredControlForMenu.Tag);
            }
            catch (Exception ex)
            {
                OnError(ex, null);
            }
        }

        /// <summary>
        /// Sorts the order.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SortOrder(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_filteredControlForMenu == null)
                {
                    return;
                }

                var item = (QueryBuilderItem)_filteredControlForMenu.Tag;
                // The menu Tag ("Ascending", "Descending", "None") is parsed by name into
                // SqlSortOrder, so renaming either the Tag or the enum member breaks this lookup.
                var order = EnumUtil.GetEnumFromName<SqlSortOrder>(((MenuItem)sender).Tag.ToString());
                item.SortOrder = order;
            }
            catch (Exception ex)
            {
                OnError(ex, null);
            }
        }

        /// <summary>
        /// Sets the aggregation non recursive.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SetAggregation(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_filteredControlForMenu == null)
                {
                    return;
                }

                var item = (QueryBuilderItem)_filteredControlForMenu.Tag;

                // The menu Tag (for example "Avg" or "Stdev") is parsed by name into
                // SqlAggregationType, so every Tag in the XAML must match an enum member exactly.
                var itemType = EnumUtil.GetEnumFromName<SqlAggregationType>(((MenuItem)sender).Tag.ToString());

                // The warning appears only when all three hold: aggregation is disabled, the item
                // is not already an aggregation, and a real aggregation was picked. Picking "Group
                // by" (NoAggregation) always goes through. For example, with aggregation disabled,
                // choosing Sum on a plain column shows the warning and leaves the item unchanged.
                if (!GetAggregationEnabled()
                    && item.Type != SqlSelectItemType.Aggregation
                    && itemType != SqlAggregationType.NoAggregation)
                {
                    Dialogs.DisplayWarning("This function will show duplicate data", this);
                    return;
                }

                item.Aggregation = itemType;
            }
            catch (Exception ex)
            {
                OnError(ex, null);
            }
        }

        #endregion menu strip clicks
    }
}
