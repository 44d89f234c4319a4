/*
 * A WPF list control that shows the query-builder items that stand for expressions. It lets the
 * user add, edit and delete SqlExpression objects through a dialog, and set sort order and
 * aggregation on an item through its context menu. When the control loads, every button and menu
 * entry is registered by command name with a ShortcutManager. Four callbacks then answer, for each
 * name, availability, visibility and toggle state, and run the matching action. Opening an item's
 * context menu stores that item and the dialect's supported aggregations in fields that the later
 * callbacks read, so menu states and actions refer to the item last opened. Expression changes and
 * filter or condition requests go out through events, errors in actions are reported through
 * OperationException, and QueryBuilderItems must be set before the list is refreshed or edited.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Queries;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.Server.Sdk.Client;
using Microsoft.Win32;

namespace Morph.Queries
{
    /// <summary>
    /// Interaction logic for QueryExpressionsControl.xaml
    /// </summary>
    internal partial class QueryExpressionsControl
    {
        // Fields...
        private QueryBuilderItemCollection _queryBuilderItems;
        /// <summary>
        /// Item whose context menu was opened last. It is set in
        /// lstExpressions_ItemContextMenuOpening and kept after the menu closes, so the filter,
        /// condition, sort and aggregate commands act on it. It is null until a menu first opens.
        /// </summary>
        private QueryBuilderItem _contextQueryBuilderItem;
        /// <summary>
        /// Aggregations the SqlDialect supports for the context item's column type, fetched when
        /// its menu opens. It stays null when SqlDialect is null, and then every CanAggregate(type)
        /// check returns false.
        /// </summary>
        private SqlAggregationType[] _aggregationTypes = null;
        /// <summary>
        /// Holds command registrations by name; it is filled on Loaded and passed to Clear3 on
        /// Unloaded.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();
      

        // Constructors...
        public QueryExpressionsControl()
        {
            InitializeComponent();
            lstExpressions.ItemContextMenu = (ContextMenu)lstExpressions.Resources["ItemContextMenu"];
           
        }

        // Properties...
        public SqlExpressionCollection Expressions { get; set; }
        /// <summary>
        /// Supplies the parameter list handed to the expression dialog and is read on every add and
        /// edit. A null provider makes those actions throw, and the exception is reported through
        /// OperationException.
        /// </summary>
        public ParameterEditorBase ParametersProvider { get; set; }
        public DbTable DbTable { get; set; }
        public List<DbColumn> Columns { get; set; }
        public SqlDialectBase SqlDialect { get; set; }
        /// <summary>
        /// Decides per context item whether the filter and add-condition entries are enabled; when
        /// it is null, both stay disabled.
        /// </summary>
        public Func<QueryBuilderItem, bool> CanAddConditionsCallback { get; set; }


        // Events...
        public event ObjectEventHandler<SqlExpression> ExpressionAdded;
        /// <summary>
        /// Arguments carry the edited expression and the name it had before the dialog opened.
        /// </summary>
        public event ObjectEventHandler<Tuple<SqlExpression, string>> ExpressionChanged;
        public event StringEventHandler ExpressionDeleted;
        public event EventHandler ShowExpressionsChanged;
        public event ErrorEventHandler OperationException;
        public event MouseEventHandler BigMouseMove;
        
        /// <summary>
        /// Both request events carry the context QueryBuilderItem as their object; this control
        /// makes no change of its own for add-condition or filter requests.
        /// </summary>
        public event ObjectEventHandler AddConditionRequest;
        public event ObjectEventHandler FilterColumnRequest;


        // Event raisers...
        protected virtual void OnExpressionAdded(SqlExpression obj)
        {
            ExpressionAdded?.Invoke(this, new ObjectEventArgs<SqlExpression>(obj));
        }

        protected virtual void OnExpressionChanged(SqlExpression obj, string oldName)
        {
            ExpressionChanged?.Invoke(this, new ObjectEventArgs<Tuple<SqlExpression, string>>(new Tuple<SqlExpression, string>(obj, oldName)));
        }

        protected virtual void OnExpressionDeleted(string name)
        {
            ExpressionDeleted?.Invoke(this, new StringEventArgs(name));
        }

        protected virtual void OnShowExpressionsChanged()
        {
            ShowExpressionsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnOperationException(ExceptionEventArgs2 e)
        {
            OperationException?.Invoke(this, e);
        }

        /// <summary>
        /// Each caller in this class passes only the exception, so operation stays null.
        /// </summary>
        protected virtual void OnOperationException(Exception ex, string operation = null)
        {
            OnOperationException(new ExceptionEventArgs2(ex, operation));
        }

        protected virtual void OnBigMouseMove(MouseEventArgs e)
        {
            BigMouseMove?.Invoke(this, e);
        }

        protected virtual void OnAddConditionRequest(ObjectEventArgs e)
        {
            AddConditionRequest?.Invoke(this, e);
        }

        protected virtual void OnAddConditionRequest(QueryBuilderItem item)
        {
            OnAddConditionRequest(new ObjectEventArgs(item));
        }

        protected virtual void OnFilterColumnRequest(ObjectEventArgs e)
        {
            FilterColumnRequest?.Invoke(this, e);
        }

        protected virtual void OnFilterColumnRequest(QueryBuilderItem item)
        {
            OnFilterColumnRequest(new ObjectEventArgs(item));
        }

        // Private methods...
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, for example when the control is re-added to the
            // visual tree, so registration runs on every load, starting with a Reset of the
            // manager.
            InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            CommandManager.Clear3();
        }

        private void InitializeCommands()
        {
            CommandManager.Reset();
            // Command names registered here must match the constants used in the four switch
            // callbacks below; a name missing from a switch falls to its default branch.
            CommandManager.Register(ShowExpressionsCommandName, chkExpressions, null);
            CommandManager.Register(AddExpressionCommandName, btnAddExpression, null);
            CommandManager.Register(EditExpressionCommandName, btnEditExpression, null);
            CommandManager.Register(DeleteExpressionCommandName, btnDeleteExpression, null);

            CommandManager.Register(AddFilterCommandName, mnuFilter, null);
            CommandManager.Register(AddConditionCommandName, mnuAddCondition, null);

            CommandManager.Register(SortCommandName, mnuSort, null);
            CommandManager.Register(SortAscCommandName, mnuSortAsc, null);
            CommandManager.Register(SortDescCommandName, mnuSortDesc, null);
            CommandManager.Register(SortNoneCommandName, mnuSortNone, null);

            CommandManager.Register(AggregateCommandName, mnuAggregate, null);
            CommandManager.Register(AggregateNoneCommandName, mnuAggregateNone, null);
            CommandManager.Register(AggregateSumCommandName, mnuAggregateSum, null);
            CommandManager.Register(AggregateCountCommandName, mnuAggregateCount, null);
            CommandManager.Register(AggregateCountDistinctCommandName, mnuAggregateCountDistinct, null);
            CommandManager.Register(AggregateMinCommandName, mnuAggregateMin, null);
            CommandManager.Register(AggregateMaxCommandName, mnuAggregateMax, null);
            CommandManager.Register(AggregateAvgCommandName, mnuAggregateAvg, null);

            // Host element and the four callbacks are attached after all registrations, and then
            // UpdateCommands asks for the states of every command at once.
            CommandManager.SetHostElement(this);
            CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
            CommandManager.AddDependencyRequestedHandler(new CommandIsVisibleHandler(commandManager_CommandIsVisible));
            CommandManager.AddLayoutRequestedHandler(new CommandIsToggledHandler(commandManager_CommandIsToggled));
            CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));
            UpdateCommands();
        }

        public virtual void UpdateCommands()
        {
            // RequestAll re-queries the registered commands through the callbacks. Call it
            // whenever the selection, the context item or ShowExpressions changes, so that
            // enabled, visible and toggled states follow.
            CommandManager.RequestAll();
        }

        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            // Maps each command name to a flag passed to SetIsHandled. Names not listed, such as
            // the individual sort and aggregate entries and ShowExpressions, get true.
            switch (e.GetMessage())
            {
                case EditExpressionCommandName:
                    e.SetIsHandled(CanEdit);
                    break;
                case DeleteExpressionCommandName:
                    e.SetIsHandled(CanDelete);
                    break;
                case AddFilterCommandName:
                    e.SetIsHandled(CanAddFilter);
                    break;
                case AddConditionCommandName:
                    e.SetIsHandled(CanAddCondition);
                    break;
                case SortCommandName:
                    e.SetIsHandled(CanSort);
                    break;
                case AggregateCommandName:
                    // This overload checks only that the context item is included; which specific
                    // aggregations appear is decided by the visibility callback.
                    e.SetIsHandled(CanAggregate());
                    break;
                default:
                    e.SetIsHandled(true);
                    break;
            }
        }

        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            // Add, edit and delete are shown only while ShowExpressions is on, and each
            // aggregation entry only when CanAggregate confirms support. Example: if
            // GetSupportedAggregations returned Count and CountDistinct, the Sum, Min, Max and Avg
            // entries are hidden, and AggregateNone, being unlisted, stays visible.
            switch (e.GetMessage())
            {
                case AddExpressionCommandName:
                    e.SetProceed(ShowExpressions);
                    break;
                case EditExpressionCommandName:
                    e.SetProceed(ShowExpressions);
                    break;
                case DeleteExpressionCommandName:
                    e.SetProceed(ShowExpressions);
                    break;
                case AggregateSumCommandName:
                    e.SetProceed(CanAggregate(SqlAggregationType.Sum));
                    break;
                case AggregateCountCommandName:
                    e.SetProceed(CanAggregate(SqlAggregationType.Count));
                    break;
                case AggregateCountDistinctCommandName:
                    e.SetProceed(CanAggregate(SqlAggregationType.CountDistinct));
                    break;
                case AggregateMinCommandName:
                    e.SetProceed(CanAggregate(SqlAggregationType.Min));
                    break;
                case AggregateMaxCommandName:
                    e.SetProceed(CanAggregate(SqlAggregationType.Max));
                    break;
                case AggregateAvgCommandName:
                    e.SetProceed(CanAggregate(SqlAggregationType.Avg));
                    break;
                default:
                    e.SetProceed(true);
                    break;
            }
        }

        private void commandManager_CommandIsToggled(object sender, MessageEventArgs e)
        {
            // Property patterns are false for a null context item, so before any menu opens no
            // sort or aggregate entry is toggled. At most one sort entry and one aggregation entry
            // match, because each case compares against a different value.
            switch (e.GetMessage())
            {
                case SortAscCommandName:
                    e.SetHandled(_contextQueryBuilderItem is { SortOrder: SqlSortOrder.Ascending });
                    break;
                case SortDescCommandName:
                    e.SetHandled(_contextQueryBuilderItem is { SortOrder: SqlSortOrder.Descending });
                    break;
                case SortNoneCommandName:
                    e.SetHandled(_contextQueryBuilderItem is { SortOrder: SqlSortOrder.None });
                    break;
                case AggregateNoneCommandName:
                    e.SetHandled(_contextQueryBuilderItem is { Aggregation: SqlAggregationType.None });
                    break;
                case AggregateSumCommandName:
                    e.SetHandled(_contextQueryBuilderItem is { Aggregation: SqlAggregationType.Sum });
                    break;
                case AggregateCountCommandName:
                    e.SetHandled(_contextQueryBuilderItem is { Aggregation: SqlAggregationType.Count });
                    break;
                case AggregateCountDistinctCommandName:
                    e.SetHandled(_contextQueryBuilderItem is { Aggregation: SqlAggregationType.CountDistinct });
                    break;
                case AggregateMinCommandName:
                    e.SetHandled(_contextQueryBuilderItem is { Aggregation: SqlAggregationType.Min });
                    break;
                case AggregateMaxCommandName:
                    e.SetHandled(_contextQueryBuilderItem is { Aggregation: SqlAggregationType.Max });
                    break;
                case AggregateAvgCommandName:
                    e.SetHandled(_contextQueryBuilderItem is { Aggregation: SqlAggregationType.Avg });
                    break;
                default:
                    e.SetHandled(false);
                    break;
            }
        }

        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            // Dispatches by name to the action; names with no case here, such as Sort and
            // Aggregate, do nothing.
            switch (e.GetName())
            {
                case ShowExpressionsCommandName:
                    // Visibility is updated first, then listeners are told, then commands are
                    // re-queried, so the add, edit and delete buttons follow the new
                    // ShowExpressions value.
                    SetAvailabilityOfControls();
                    OnShowExpressionsChanged();
                    UpdateCommands();
                    break;
                case AddExpressionCommandName:
                    AddExpression();
                    break;
                case EditExpressionCommandName:
                    EditExpression();
                    break;
                case DeleteExpressionCommandName:
                    DeleteExpression();
                    break;
                case AddFilterCommandName:
                    AddFilter();
                    break;
                case AddConditionCommandName:
                    AddCondition();
                    break;
                case SortAscCommandName:
                    Sort(SqlSortOrder.Ascending);
                    break;
                case SortDescCommandName:
                    Sort(SqlSortOrder.Descending);
                    break;
                case SortNoneCommandName:
                    Sort(SqlSortOrder.None);
                    break;
                case AggregateNoneCommandName:
                    Aggregate(SqlAggregationType.None);
                    break;
                case AggregateSumCommandName:
                    Aggregate(SqlAggregationType.Sum);
                    break;
                case AggregateCountCommandName:
                    Aggregate(SqlAggregationType.Count);
                    break;
                case AggregateCountDistinctCommandName:
                    Aggregate(SqlAggregationType.CountDistinct);
                    break;
                case AggregateMinCommandName:
                    Aggregate(SqlAggregationType.Min);
                    break;
                case AggregateMaxCommandName:
                    Aggregate(SqlAggregationType.Max);
                    break;
                case AggregateAvgCommandName:
                    Aggregate(SqlAggregationType.Avg);
                    break;
            }
        }

        private void lstExpressions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Edit and delete availability depends on the selected item, so every selection change
            // re-queries commands.
            UpdateCommands();
        }

        private void lstExpressions_CheckedChanged(object sender, ObjectEventArgs e)
        {
            try
            {
                // If the event object is not a QueryBuilderItem, the cast throws; the exception is
                // caught and reported through OperationException instead of propagating.
                var queryBuilderItem = (QueryBuilderItem)e.Object;
                // Only items whose ModelOrdinal is zero are passed to MoveToBottom on the
                // collection; other items keep their position.
                if (queryBuilderItem.ModelOrdinal == 0)
                {
                    _queryBuilderItems.MoveToBottom(queryBuilderItem);
                }
                UpdateCommands();
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }

        private void lstExpressions_BigMouseMove(object sender, MouseEventArgs e)
        {
            OnBigMouseMove(e);
        }

        private void lstExpressions_ItemContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var listBoxItem = (ListBoxItem)sender;
            // The ListBoxItem's content is the QueryBuilderItem that Refresh placed in the list.
            _contextQueryBuilderItem = (QueryBuilderItem)listBoxItem.Content;
            // Must be fetched before UpdateCommands, because the aggregation visibility checks
            // read _aggregationTypes; with no SqlDialect the array becomes null.
            _aggregationTypes = SqlDialect?.GetSupportedAggregations(_contextQueryBuilderItem.ColumnType);
            UpdateCommands();
        }

        private void AddExpression()
        {
            try
            {
                // Passing null as the first argument opens the dialog without an existing
                // expression, whereas EditExpression passes the selected one. A null result leaves
                // the query-builder items unchanged and raises no event.
                var expression = QueryExpressionDialog.ShowQueryExpressionDialog(null, Expressions, ParametersProvider.GetParameters(), DbTable, Columns, SqlDialect, Window.GetWindow(this));
                if (expression != null)
                {
                    _queryBuilderItems.AddExpression(expression.Name, expression.Expression);
                    OnExpressionAdded(expression);
                }
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }
        
        private void EditExpression()
        {
            try
            {
                if (SelectedExpression != null)
                {
                    // Captured before the dialog so ExpressionChanged listeners receive the name
                    // the expression had beforehand, even when the returned expression carries a
                    // different name.
                    string oldName = SelectedExpression.Name;
                    var expression = QueryExpressionDialog.ShowQueryExpressionDialog(SelectedExpression, Expressions, ParametersProvider.GetParameters(), DbTable, Columns, SqlDialect, Window.GetWindow(this));
                    if (expression != null)
                    {
                        OnExpressionChanged(expression, oldName);
                    }
                }
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }
        
        private void DeleteExpression()
        {
            try
            {
                if (SelectedExpression != null)
                {
                    // The name is read before removal because SelectedExpression looks the
                    // expression up by name in Expressions, and after Remove that lookup would
                    // give null. The Remove call itself evaluates SelectedExpression before
                    // anything is removed.
                    string name = SelectedExpression.Name;
                    // Confirmation text is built from the expression name; declining leaves both
                    // collections untouched and raises no event.
                    if (MessageDialogs.ConfirmYesNo("Usunąć " + name + "?", Window.GetWindow(this)))
                    {
                        Expressions.Remove(SelectedExpression);
                        _queryBuilderItems.RemoveExpression(name);
                        OnExpressionDeleted(name);
                    }
                }
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }
        
        private bool CanEdit
        {
            get
            {
                return SelectedExpression != null;
            }
        }
        
        private bool CanDelete
        {
            get
            {
                return SelectedExpression != null;
            }
        }
        
        public void SetAvailabilityOfControls()
        {
            // Ties the list's visibility to the ShowExpressions flag.
            WpfUtil.SetVisibility(ShowExpressions, lstExpressions);
        }

        public void Refresh()
        {
            // Rebuilds the list from scratch with the collection's expression items sorted by
            // Name; clearing the items also drops the current selection.
            lstExpressions.Items.Clear();
            foreach (var qbi in _queryBuilderItems.Expressions.OrderBy(b => b.Name))
                lstExpressions.Items.Add(qbi);
        }
        
        /// <summary>
        /// Get/set if user can see Expressions.
        /// </summary>
        public bool ShowExpressions
        {
            get
            {
                // The cast requires IsChecked to hold a value; a null would throw
                // InvalidOperationException.
                return (bool)chkExpressions.IsChecked;
            }
            set
            {
                chkExpressions.IsChecked = value;
            }
        }

        public QueryBuilderItemCollection QueryBuilderItems
        {
            set
            {
                // Setting the collection immediately rebuilds the list, so the value must not be
                // null; there is no getter.
                _queryBuilderItems = value;
                Refresh();
            }
        }

        public QueryBuilderItem SelectedQueryBuilderItem
        {
            get
            {
                if (lstExpressions.SelectedItem == null)
                    return null;
                return (QueryBuilderItem)lstExpressions.SelectedItem;
            }
        }

        public SqlExpression SelectedExpression
        {
            get
            {
                if (SelectedQueryBuilderItem == null)
                    return null;
                // Items and expressions are linked only by name: the selected item's Name is the
                // key looked up in Expressions. An item with no matching expression yields null,
                // which disables edit and delete.
                return Expressions.FindByKey(SelectedQueryBuilderItem.Name);
            }
        }
        
        private bool CanAddFilter
        {
            get
            {
                // Same rule as CanAddCondition: it needs a context item and a callback returning
                // true, and a null callback counts as false.
                return _contextQueryBuilderItem != null && (CanAddConditionsCallback?.Invoke(_contextQueryBuilderItem) ?? false);
            }
        }

        private void AddFilter()
        {
            try
            {
                // Rechecked here so the request is raised only while the rule that enables the
                // entry still holds.
                if (CanAddFilter)
                {
                    OnFilterColumnRequest(_contextQueryBuilderItem);
                }
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }

        private bool CanAddCondition
        {
            get
            {
                return _contextQueryBuilderItem != null && (CanAddConditionsCallback?.Invoke(_contextQueryBuilderItem) ?? false);
            }
        }

        private void AddCondition()
        {
            try
            {
                if (CanAddCondition)
                {
                    OnAddConditionRequest(_contextQueryBuilderItem);
                }
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }

        private bool CanSort
        {
            get
            {
                // Sorting is offered only for items whose IsIncluded is true; a null context item
                // gives false.
                return _contextQueryBuilderItem?.IsIncluded ?? false;
            }
        }

        private void Sort(SqlSortOrder sortOrder)
        {
            try
            {
                if (_contextQueryBuilderItem != null)
                {
                    // The sort order is applied directly to the item, and this control raises no
                    // event for it.
                    _contextQueryBuilderItem.SortOrder = sortOrder;
                }
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }

        private bool CanAggregate()
        {
            return _contextQueryBuilderItem?.IsIncluded ?? false;
        }

        private bool CanAggregate(SqlAggregationType aggregation)
        {
            // Three conditions must all hold: a dialect, an included context item, and the
            // aggregation listed in _aggregationTypes. Example: with SqlDialect set, an included
            // item and _aggregationTypes holding Sum and Avg, Avg gives true and Min gives false.
            // With SqlDialect null, every type gives false.
            if (SqlDialect != null)
            {
                if (_contextQueryBuilderItem?.IsIncluded ?? false)
                {
                    return _aggregationTypes?.Contains(aggregation) ?? false;
                }
            }
            return false;
        }

        private void Aggregate(SqlAggregationType aggregation)
        {
            try
            {
                if (_contextQueryBuilderItem != null)
                {
                    // Set directly on the context item. Apart from AggregateNone, which is always
                    // visible, menu visibility from CanAggregate limits which types reach this
                    // call.
                    _contextQueryBuilderItem.Aggregation = aggregation;
                }
            }
            catch (Exception ex)
            {
                OnOperationException(ex);
            }
        }


        /// <summary>
        /// These names serve both to register each control with CommandManager and as the switch
        /// keys in the callbacks, so one constant drives both places.
        /// </summary>
        public const string ShowExpressionsCommandName = "ShowExpressions";
        public const string AddExpressionCommandName = "AddExpression";
        public const string EditExpressionCommandName = "EditExpression";
        public const string DeleteExpressionCommandName = "DeleteExpression";
        public const string AddFilterCommandName = "AddFilter";
        public const string AddConditionCommandName = "AddCondition";
        public const string SortCommandName = "Sort";
        public const string SortAscCommandName = "SortAsc";
        public const string SortDescCommandName = "SortDesc";
        public const string SortNoneCommandName = "SortNone";
        public const string AggregateCommandName= "Aggregate";
        public const string AggregateNoneCommandName = "AggregateNone";
        public const string AggregateSumCommandName= "AggregateSum";
        public const string AggregateCountCommandName = "AggregateCount";
        public const string AggregateCountDistinctCommandName = "AggregateCountDistinct";
        public const string AggregateMinCommandName = "AggregateMin";
        public const string AggregateMaxCommandName = "AggregateMax";
        public const string AggregateAvgCommandName = "AggregateAvg";
    }
}
