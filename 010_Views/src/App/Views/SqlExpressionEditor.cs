/*
 * Lets the user manage named SQL expressions in a list and set per-item options through a context
 * menu. SetSource binds a QueryColumnSource whose Expressions fill the list. The add, edit and
 * delete buttons open an ExpressionFactory dialog or a confirmation, copy the change into that
 * source, and raise ExpressionAdded, ExpressionEdited or ExpressionDeleted. The setters supply the
 * expression collection, module, table, columns, dialect and item filter that the dialogs and
 * menus read, so SetSource, SetModule and SetExpressions must be called before the buttons or list
 * selection are used. The add, edit, delete, drop and menu-click paths catch exceptions and report
 * them through ErrorRaised.
 */
using Morph.Controls;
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

namespace App.Views
{
    /// <summary>
    /// Interaction logic for SqlExpressionEditor.xaml
    /// </summary>
    internal sealed partial class SqlExpressionEditor :
        UserControl
    {
        /// <summary>
        /// Collection that selected list items are looked up in by name, and that delete removes
        /// from; it is also handed to the expression dialogs.
        /// </summary>
        SqlExpressionCollection _filterExpressions           ;
        Module                  _module                      ;
        DbTable                 _table                       ;
        List<DbColumn>          _columns                     ;
        SqlDialectBase          _sqlDialect                  ;
        /// <summary>
        /// Source of the listed expressions and target of every add, remove and drop; it stays null
        /// until SetSource runs, so any of those paths fails before then.
        /// </summary>
        QueryColumnSource       _queryBuilderModel           ;
        /// <summary>
        /// Predicate exposed as the item filter; its result decides whether the include and choose
        /// menu entries are enabled for an item.
        /// </summary>
        Func<QueryBuilderItem, bool> _canAggregateColumnTest ;

        public SqlExpressionEditor()
        {
            InitializeComponent();
        }

        public SqlExpressionCollection GetExpressions() => _filterExpressions;
        public void SetExpressions(SqlExpressionCollection value) =>
                _filterExpressions = value;

        public Module GetModule() => _module;
        public void SetModule(Module value) =>
                _module = value;

        public DbTable GetTable() => _table;
        public void SetTable(DbTable value) =>
                _table = value;

        public List<DbColumn> GetColumns() => _columns;
        public void SetColumns(List<DbColumn> value) =>
                _columns = value;

        public SqlDialectBase GetDialect() => _sqlDialect;
        public void SetDialect(SqlDialectBase value) =>
                _sqlDialect = value;

        /// <summary>
        /// The filter may be left null; the context menu then treats every item as failing it.
        /// </summary>
        public Func<QueryBuilderItem, bool> GetItemFilter() => _canAggregateColumnTest;
        public void SetItemFilter(Func<QueryBuilderItem, bool> value) => _canAggregateColumnTest = value;

        #region Code Interface

        /// <summary>
        /// Item whose context menu was opened last; the include, choose, sort and aggregation
        /// handlers act on it. It is null until a menu first opens and then keeps the last item.
        /// </summary>
        QueryBuilderItem selectedQueryBuilderItem = null;
        #endregion

        #region Event Handlers

        #region User Interface Events

        /// <summary>
        /// Selection decides whether edit and delete are enabled, so their state is refreshed on
        /// each change.
        /// </summary>
        private void OnExpressionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateControlVisibility();
        }

        private void OnItemDropped(object sender, ObjectEventArgs e)
        {
            try
            {
                // A payload that is not a QueryBuilderItem throws on this cast; the catch reports
                // it through ErrorRaised.
                QueryBuilderItem qb = (QueryBuilderItem)e.Object;
                // Only dropped items whose ModelOrdinal is 0 are added to the source; all others
                // are ignored.
                if (qb.ModelOrdinal == 0)
                {
                    _queryBuilderModel.AddItem(qb);

                }
            }
            catch (Exception exc)
            {
                OnException(exc, null);

            }
        }

        private void OnListMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mouse movement over the list is forwarded to MouseActivity listeners.
            RaiseMouseActivity(e);
        }

        private void OnItemContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var listBoxItem = (ListBoxItem)sender;
            // The item is stored here because the click handlers run later and have no other way
            // to know which item the menu belongs to.
            selectedQueryBuilderItem = (QueryBuilderItem)listBoxItem.Content;
            var menu = listBoxItem.ContextMenu;

            var includeItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(includeMenuItem));
            var chooseItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(chooseMenuItem));
            // With no filter set, the null-conditional yields null and the ?? makes it false, so
            // include and choose stay disabled.
            WpfUtil.EnableControls(GetItemFilter()?.Invoke(selectedQueryBuilderItem) ?? false, includeItem, chooseItem);

            var sortItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(separatorMenuItem));
            var ascendingItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(ascendingMenuItem));
            var descendingItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(descendingMenuItem));
            var noSortItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(noSortMenuItem));
            // Sort entries are enabled only for included items, and their checkmarks are only
            // refreshed then; an excluded item's menu keeps the previous checkmarks.
            WpfUtil.EnableControls(selectedQueryBuilderItem.IsIncluded, sortItem);
            if (selectedQueryBuilderItem.IsIncluded)
            {
                // Exactly one sort entry ends up checked, matching the item's current SortOrder.
                ascendingItem.IsChecked = selectedQueryBuilderItem.SortOrder == SqlSortOrder.Ascending;
                descendingItem.IsChecked = selectedQueryBuilderItem.SortOrder == SqlSortOrder.Descending;
                noSortItem.IsChecked = selectedQueryBuilderItem.SortOrder == SqlSortOrder.None;
            }

            var aggregationItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(sortSeparatorMenuItem));
            WpfUtil.EnableControls(selectedQueryBuilderItem.IsIncluded, aggregationItem);
            // Aggregation entries need a dialect to know what the column type supports, so without
            // a dialect they keep their earlier visibility and checks.
            if (GetDialect() != null && selectedQueryBuilderItem.IsIncluded)
            {
                var noAggregationItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(aggregationMenuItem1));
                var countItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(aggregationMenuItem2));
                var sumItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(aggregationMenuItem3));
                var averageItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(aggregationMenuItem4));
                var minimumItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(aggregationMenuItem5));
                var maximumItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(aggregationMenuItem6));
                var countDistinctItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, nameof(aggregationMenuItem7));

                // Example: if the dialect returns only Count and Sum for this column type, the
                // average, minimum, maximum and count-distinct entries are hidden and the
                // no-aggregation entry is left as it is.
                var supported = GetDialect().GetSupportedAggregations(selectedQueryBuilderItem.ColumnType);
                WpfUtil.SetVisibility(supported.Contains(SqlAggregationType.Count), countItem);
                WpfUtil.SetVisibility(supported.Contains(SqlAggregationType.Sum), sumItem);
                WpfUtil.SetVisibility(supported.Contains(SqlAggregationType.Average), averageItem);
                WpfUtil.SetVisibility(supported.Contains(SqlAggregationType.Minimum), minimumItem);
                WpfUtil.SetVisibility(supported.Contains(SqlAggregationType.Maximum), maximumItem);
                WpfUtil.SetVisibility(supported.Contains(SqlAggregationType.CountDistinct), countDistinctItem);

                // Checkmarks mirror the item's current Aggregation, so at most one entry is
                // checked.
                noAggregationItem.IsChecked = selectedQueryBuilderItem.Aggregation == SqlAggregationType.None;
                countItem.IsChecked = selectedQueryBuilderItem.Aggregation == SqlAggregationType.Count;
                sumItem.IsChecked = selectedQueryBuilderItem.Aggregation == SqlAggregationType.Sum;
                averageItem.IsChecked = selectedQueryBuilderItem.Aggregation == SqlAggregationType.Average;
                minimumItem.IsChecked = selectedQueryBuilderItem.Aggregation == SqlAggregationType.Minimum;
                maximumItem.IsChecked = selectedQueryBuilderItem.Aggregation == SqlAggregationType.Maximum;
                countDistinctItem.IsChecked = selectedQueryBuilderItem.Aggregation == SqlAggregationType.CountDistinct;
            }
        }

        private void OnIncludeClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Guards against a click before any context menu has opened.
                if (selectedQueryBuilderItem == null)
                {
                    return;
                }
                // Toggling is left to ItemToggled listeners; this control does not change the item
                // itself.
                RaiseItemToggled(selectedQueryBuilderItem);
            }
            catch (Exception exc)
            {
                OnException(exc, null);
            }
        }

        private void OnChooseClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedQueryBuilderItem == null)
                {
                    return;
                }
                // Choosing is likewise left to ItemChosen listeners.
                RaiseItemChosen(selectedQueryBuilderItem);
            }
            catch (Exception exc)
            {
                OnException(exc, null);
            }
        }

        private void OnSortOrderClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedQueryBuilderItem == null)
                {
                    return;
                }
                // The clicked menu item's Tag text is turned into a SqlSortOrder, so each sort
                // entry's Tag must name a member of that enum.
                var sortOrder = EnumUtil.GetEnumFromName<SqlSortOrder>(((MenuItem)sender).Tag.ToString());
                selectedQueryBuilderItem.SortOrder = sortOrder;
            }
            catch (Exception exc)
            {
                OnException(exc, null);
            }
        }

        private void OnAggregationClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedQueryBuilderItem == null)
                {
                    return;
                }
                // Same Tag-to-enum mapping as the sort entries, here for SqlAggregationType.
                var aggregation = EnumUtil.GetEnumFromName<SqlAggregationType>(((MenuItem)sender).Tag.ToString());
                selectedQueryBuilderItem.Aggregation = aggregation;
            }
            catch (Exception exc)
            {
                OnException(exc, null);
            }
        }
        #endregion
        #region SqlExpressionListDetails

        private void OnShowHideClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Visibility is updated before listeners hear about the refresh, so they see the new
            // state.
            UpdateControlVisibility();
            RaiseRefreshed();
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            AddNewSqlExpression();
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            HandleEditSqlExpression();
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            HandleRemoveSqlExpression();
            
        }
        #endregion

        void AddNewSqlExpression()
        {
            try
            {
                // A null first argument asks the dialog for a new expression; a null result means
                // nothing was added, and then neither the source nor listeners are touched.
                var sqlExpressionAdded = ExpressionFactory.ShowDialog(
                    null,
                    GetExpressions(),
                    GetModule().Parameters,
                    GetTable(),
                    GetColumns(),
                    GetDialect()
                );
                if (sqlExpressionAdded.IsNotNull())
                {
                    // The source keeps only the name and expression text, not the SqlExpression
                    // object.
                    _queryBuilderModel.AddExpression(sqlExpressionAdded.Name, sqlExpressionAdded.Expression );
                    RaiseExpressionAdded(sqlExpressionAdded);
                };
            }
            catch (Exception exc)
            {
                OnException(exc, null);

            }

        }

        void HandleEditSqlExpression()
        {
            try
            {
                if (GetSelectedExpression() != null)
                {
                    // The name is captured before the dialog, since the dialog may rename the
                    // expression and the source is keyed by the old name.
                    var originalName = GetSelectedExpression().Name;
                    var SqlExpressionAdded = ExpressionFactory.ShowDialog(
                        GetSelectedExpression(),
                        GetExpressions(),
                        GetModule().Parameters,
                        GetTable(),
                        GetColumns(),
                        GetDialect()
                    );
                    if (SqlExpressionAdded.IsNotNull()) {
                        // The old entry is removed by its original name before the new one is
                        // added, so a rename leaves no stale entry; if the name is unchanged, the
                        // entry is simply replaced.
                        _queryBuilderModel.RemoveExpression(originalName);
                        _queryBuilderModel.AddExpression(SqlExpressionAdded.Name, SqlExpressionAdded.Expression);
                        // Listeners get the original name too, so they can find what they stored
                        // under it.
                        RaiseExpressionEdited(SqlExpressionAdded, originalName);
                    };
                }
            }
            catch (Exception exc)
            {
                OnException(exc, null);
            }

        }

        void HandleRemoveSqlExpression()
        {
            try
            {
                if (GetSelectedExpression() != null)
                {
                    // The name is read once and reused for the prompt, the source removal and the
                    // event.
                    var SqlExpressionName = GetSelectedExpression().Name;
                    if (Dialogs.AskUserYesOrNo("Confirm Removal of SqlExpression '" + SqlExpressionName + "' ?", null))
                    {
                        // The expression is removed from the collection and the source by name
                        // only after a Yes; a No leaves both unchanged.
                        GetExpressions().Remove(GetSelectedExpression());
                        _queryBuilderModel.RemoveExpression(SqlExpressionName);
                        RaiseExpressionDeleted(SqlExpressionName);
                    }
                }
            }
            catch (Exception exc)
            {
                OnException(exc, null);
            }
        }
        #endregion

        #region Methods

        bool AnySqlExpressionSelected => GetSelectedExpression() != null;
        bool SelectedSqlExpressionIsEditable => GetSelectedExpression() != null;


        /// <summary>
        /// The list and all three buttons are shown only while the select-all box is checked.
        /// </summary>
        public void UpdateControlVisibility()
        {
            WpfUtil.SetVisibility(
                GetSelectAll(), 
                expressionListBox, addButton, editButton, deleteButton
            );
            // Edit and delete are enabled only when the selected list item matches an expression
            // in the collection by name; a selected item with no match leaves both disabled.
            editButton.IsEnabled = AnySqlExpressionSelected      ;
            deleteButton.IsEnabled = SelectedSqlExpressionIsEditable     ;
        }

        public void RefreshExpressionList()
        {
            // The list is rebuilt from scratch, so entries removed from the source disappear;
            // items are sorted by Name with the default string comparer.
            expressionListBox.Items.Clear();
            foreach (var item in _queryBuilderModel.Expressions.OrderBy( q => q.Name))
            {
                expressionListBox.Items.Add(item);
            }
        }

        public bool GetSelectAll()
        {
            // Value throws if IsChecked is null, so the checkbox must never be left in the
            // indeterminate state.
            return selectAllCheckBox.IsChecked.Value;
        }

        public void SetSelectAll(bool value)
        {
            selectAllCheckBox.IsChecked = value;
        }

        /// <summary>
        /// Binding a source also fills the list right away; a later change to the source shows up
        /// only after RefreshExpressionList.
        /// </summary>
        public void SetSource( QueryColumnSource model )
        {
            _queryBuilderModel = model;
            RefreshExpressionList();
        }

        public QueryBuilderItem GetSelectedItem() => 
            expressionListBox.SelectedItem == null
                ? null
                : (QueryBuilderItem)expressionListBox.SelectedItem;

        /// <summary>
        /// List items are QueryBuilderItems, so the matching SqlExpression is found by name in the
        /// collection; this needs SetExpressions to have run whenever something is selected.
        /// </summary>
        public SqlExpression GetSelectedExpression() =>
            GetSelectedItem() == null
                ? null
                : _filterExpressions.FindByKey(GetSelectedItem().Name);


        #endregion

        #region On-Events
        public event ObjectEventHandler<SqlExpression> ExpressionAdded;
        protected void RaiseExpressionAdded(SqlExpression item)
        {
            ExpressionAdded?.Invoke(this, new ObjectEventArgs<SqlExpression>(item));
        }
        public event ObjectEventHandler<Tuple<SqlExpression, string>> ExpressionEdited;
        protected void RaiseExpressionEdited(SqlExpression item, string originalName)
        {
            // The payload pairs the edited expression with the name it had before the edit.
            ExpressionEdited?.Invoke(this, new ObjectEventArgs<Tuple<SqlExpression, string>>(new Tuple<SqlExpression, string>(item, originalName)));
        }

        public event StringEventHandler ExpressionDeleted;
        protected void RaiseExpressionDeleted( string itemName)
        {
            ExpressionDeleted?.Invoke(this, new StringEventArgs(itemName));
        }

        public event EventHandler Refreshed;
        protected void RaiseRefreshed( )
        {
            Refreshed?.Invoke(this, EventArgs.Empty);
        }

        public event ErrorHandler ErrorRaised;
        protected void OnException(ErrorEventArgs e)
        {
            ErrorRaised?.Invoke(this, e);
        }
        /// <summary>
        /// Every handler in this control passes a null message, so listeners get only the
        /// exception.
        /// </summary>
        protected void OnException(Exception exc, string message)
        {
            OnException(new ErrorEventArgs(exc, message));
        }

        public event System.Windows.Input.MouseEventHandler MouseActivity;
        protected void RaiseMouseActivity(System.Windows.Input.MouseEventArgs e)
        {
            MouseActivity?.Invoke(this, e);
        }

        public event ObjectEventHandler ItemChosen;
        protected void RaiseItemChosen(ObjectEventArgs e)
        {
            ItemChosen?.Invoke(this, e);
        }
        /// <summary>
        /// Wraps the item in ObjectEventArgs so listeners get the QueryBuilderItem as a plain
        /// object.
        /// </summary>
        protected void RaiseItemChosen(QueryBuilderItem queryBuilderItem)
        {
            RaiseItemChosen(new ObjectEventArgs(queryBuilderItem));
        }

        public event ObjectEventHandler ItemToggled;
        protected void RaiseItemToggled(ObjectEventArgs e)
        {
            ItemToggled?.Invoke(this, e);
        }
        /// <summary>
        /// Same wrapping as ItemChosen, for the include toggle.
        /// </summary>
        protected void RaiseItemToggled(QueryBuilderItem queryBuilderItem)
        {
            RaiseItemToggled(new ObjectEventArgs(queryBuilderItem));
        }

        #endregion

    }
}
