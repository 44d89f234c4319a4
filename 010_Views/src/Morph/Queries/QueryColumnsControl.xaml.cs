/*
 * Shows a WPF list of query-builder columns. The user can filter the list by name, include or
 * exclude columns in bulk, drag a column out as its name, and use a context menu to filter, add a
 * condition, sort or aggregate one column. The host assigns QueryBuilderItems, SqlDialect and the
 * callbacks, and the setter runs Filter, which rebuilds _filteredItems and binds it to the list.
 * Opening a checkbox's context menu stores that column and its supported aggregations, then
 * refreshes CommandManager, whose handlers read those fields to enable, show, check and run
 * commands. Exceptions from operations are raised through OperationException instead of
 * propagating.
 */
using Views;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Morph.Queries
{
   /// <summary>
   /// Query columns control.
   /// </summary>
   internal partial class QueryColumnsControl : UserControl
   {
      #region Constants

      /// <summary>
      /// Shown by Aggregate when a non-expression column gets a real aggregation while
      /// IsColumnAggregationSupported is false; expression items are exempt, which is why the
      /// message points to expressions.
      /// </summary>
      public const string MsgAggregationNotSupported = "Column aggregation is not supported for the current connector. " +
                                                       "As a workaround, you can create and aggregate an expression.";

      /// <summary>
      /// Command names are the keys that link each registered control to the switch cases in the
      /// four command handlers, so a renamed constant changes both sides together.
      /// </summary>
      public const string SelectAllCommandName = "SelectAll";
      public const string UnselectAllCommandName = "UnselectAll";
      public const string RefreshCommandName = "Refresh";
      public const string AddFilterCommandName = "AddFilter";
      public const string AddConditionCommandName = "AddCondition";
      
      public const string SortCommandName = "Sort";
      public const string SortAscCommandName = "SortAsc";
      public const string SortDescCommandName = "SortDesc";
      public const string SortNoneCommandName = "SortNone";
      
      public const string AggregateCommandName = "Aggregate";
      public const string AggregateNoneCommandName = "AggregateNone";
      public const string AggregateSumCommandName = "AggregateSum";
      public const string AggregateCountCommandName = "AggregateCount";
      public const string AggregateCountDistinctCommandName = "AggregateCountDistinct";
      public const string AggregateMinCommandName = "AggregateMin";
      public const string AggregateMaxCommandName = "AggregateMax";
      public const string AggregateAvgCommandName = "AggregateAvg";
   
      #endregion

      #region Fields

      /// <summary>
      /// The full column collection assigned through QueryBuilderItems; Filter, ValidateRequired
      /// and the SelectAll/UnselectAll can-execute check all read it.
      /// </summary>
      private QueryBuilderItemCollection _items;
      /// <summary>
      /// The subset currently bound to ctlItems after applying the filter text; SelectUnselect
      /// changes only these items, not hidden ones.
      /// </summary>
      private List<QueryBuilderItem> _filteredItems;

      #endregion

      #region Construction

      /// <summary>
      /// Constructor.
      /// </summary>
      public QueryColumnsControl()
      {
         // The context menu is looked up from the control's resources, so it must run after
         // InitializeComponent has loaded the XAML, and before Loaded registers the menu items as
         // commands.
         this.InitializeComponent();
         this.InitializeContextMenu();
      }
      
      #endregion

      #region Properties
      
      /// <summary>
      /// Gets query columns.
      /// </summary>
      public List<DbColumn> Columns { get; private set; }

      /// <summary>
      /// Gets or sets the SQL model.
      /// </summary>
      public SqlQueryModel Model { get; set; }

      /// <summary>
      /// Gets or sets the SQL dialect.
      /// </summary>
      public SqlDialectBase SqlDialect { get; set; }
      
      /// <summary>
      /// Gets or sets is the column aggregation supported.
      /// </summary>
      public bool IsColumnAggregationSupported { get; set; }

      /// <summary>
      /// Gets or sets can add conditions check function.
      /// </summary>
      public Func<QueryBuilderItem, bool> CanAddConditionsCallback { get; set; }
      
      /// <summary>
      /// Gets or sets is column type supported in the filter check function.
      /// </summary>
      public Func<DbColumnType, bool> IsColumnTypeSupportedInFilterCallback { get; set; }
      
      /// <summary>
      /// Gets or sets refresh method.
      /// </summary>
      public Action RefreshCallback { get; set; }
      
      #endregion

      #region Event handlers
      
      /// <summary>
      /// Commands are wired on each load rather than in the constructor, pairing with the clearing
      /// done on unload.
      /// </summary>
      private void control_Loaded(object sender, RoutedEventArgs e)
      {
         this.InitializeCommands();
      }

      private void control_Unloaded(object sender, RoutedEventArgs e)
      {
         // Releases the command registrations made in InitializeCommands; the next Loaded event
         // registers them again from a Reset manager.
         this.CommandManager.Clear3();
      }

      #endregion
      
      #region Commands

      /// <summary>
      /// Shared command manager that binds command names to the links, refresh button and
      /// context-menu items, and calls back into the handlers below.
      /// </summary>
      public ShortcutManager CommandManager = new ShortcutManager();

      /// <summary>
      /// Initializes commands.
      /// </summary>
      private void InitializeCommands()
      {
         // Reset runs first each time the control loads, because Loaded can fire again after an
         // Unloaded.
         this.CommandManager.Reset();

         // Add your controls to manage
         this.CommandManager.Register(SelectAllCommandName, this.lnkSelectAll, null);
         this.CommandManager.Register(UnselectAllCommandName, this.lnkUnselectAll, null);
         this.CommandManager.Register(RefreshCommandName, this.btnRefresh, null);
         this.CommandManager.Register(AddFilterCommandName, this._mnuFilter, null);
         this.CommandManager.Register(AddConditionCommandName, this._mnuAddCondition, null);
         this.CommandManager.Register(SortCommandName, this._mnuSort, null);
         this.CommandManager.Register(SortAscCommandName, this._mnuSortAsc, null);
         this.CommandManager.Register(SortDescCommandName, this._mnuSortDesc, null);
         this.CommandManager.Register(SortNoneCommandName, this._mnuSortNone, null);
         this.CommandManager.Register(AggregateCommandName, this._mnuAggregate, null);
         this.CommandManager.Register(AggregateNoneCommandName, this._mnuAggregateNone, null);
         this.CommandManager.Register(AggregateSumCommandName, this._mnuAggregateSum, null);
         this.CommandManager.Register(AggregateCountCommandName, this._mnuAggregateCount, null);
         this.CommandManager.Register(AggregateCountDistinctCommandName, this._mnuAggregateCountDistinct, null);
         this.CommandManager.Register(AggregateMinCommandName, this._mnuAggregateMin, null);
         this.CommandManager.Register(AggregateMaxCommandName, this._mnuAggregateMax, null);
         this.CommandManager.Register(AggregateAvgCommandName, this._mnuAggregateAvg, null);

         // This call MUST come after commands, controls are added and before event handlers!
         this.CommandManager.SetHostElement(this);

         // Add command event handlers
         this.CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(this.commandManager_CommandCanExecute));
         // The four handlers are registered separately: availability, visibility, checked state
         // and execution, each switching on the command name.
         this.CommandManager.AddDependencyRequestedHandler(new CommandIsVisibleHandler(this.commandManager_CommandIsVisible));
         this.CommandManager.AddLayoutRequestedHandler(new CommandIsToggledHandler(this.commandManager_CommandIsToggled));
         // Execution handler; it performs the action for the command name it receives.
         this.CommandManager.AddTriggeredHandler(new CommandExecutedHandler(this.commandManager_CommandExecuted));

         // Force update
         this.UpdateCommands();
      }
      
      /// <summary>
      /// Called from InitializeCommands, the context-menu opening handler and the QueryBuilderItems
      /// setter, that is, whenever _items, _item or _aggregationTypes has changed and the handlers'
      /// answers may differ.
      /// </summary>
      public virtual void UpdateCommands()
      {
         this.CommandManager.RequestAll();
      }

      #region Event Handlers
      
      /// <summary>
      /// Decides whether each command is enabled. Bulk selection needs a non-empty item collection;
      /// filter, condition, sort and the Aggregate submenu depend on the column under the context
      /// menu.
      /// </summary>
      private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
      {
         switch (e.GetMessage())
         {
            case SelectAllCommandName:
            case UnselectAllCommandName:
               // With no items assigned or an empty collection, both links are disabled.
               e.SetIsHandled(!CollectionUtil.IsListNullOrEmpty(this._items));
               break;
            case AddFilterCommandName:
               e.SetIsHandled(this.CanAddFilter);
               break;
            case AddConditionCommandName:
               e.SetIsHandled(this.CanAddCondition);
               break;
            case SortCommandName:
               e.SetIsHandled(this.CanSort);
               break;
            case AggregateCommandName:
               // Only the parameterless overload applies here, so the Aggregate parent is enabled
               // for any included column; the individual aggregation entries are further limited
               // by visibility.
               e.SetIsHandled(this.CanAggregate());
               break;
            default:
               // Every other command can execute
               e.SetIsHandled(true);
               break;
         }
       }

      /// <summary>
      /// Decides visibility. Only the specific aggregation entries can be hidden, each shown only
      /// when the dialect lists that aggregation for the current column's type; AggregateNone falls
      /// to the default and stays visible.
      /// </summary>
      private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
      {
         switch (e.GetMessage())
         {
            case AggregateSumCommandName:
               e.SetProceed(this.CanAggregate(SqlAggregationType.Sum));
               break;
            case AggregateCountCommandName:
               e.SetProceed(this.CanAggregate(SqlAggregationType.Count));
               break;
            case AggregateCountDistinctCommandName:
               e.SetProceed(this.CanAggregate(SqlAggregationType.CountDistinct));
               break;
            case AggregateMinCommandName:
               e.SetProceed(this.CanAggregate(SqlAggregationType.Min));
               break;
            case AggregateMaxCommandName:
               e.SetProceed(this.CanAggregate(SqlAggregationType.Max));
               break;
            case AggregateAvgCommandName:
               e.SetProceed(this.CanAggregate(SqlAggregationType.Avg));
               break;
            default:
               // Every other command is visible
               e.SetProceed(true);
               break;
         }
      }

      /// <summary>
      /// Decides the checked mark on sort and aggregation entries by comparing them with the
      /// current column. When _item is null, each lifted comparison is false, so nothing is
      /// checked.
      /// </summary>
      private void commandManager_CommandIsToggled(object sender, MessageEventArgs e)
      {
         switch (e.GetMessage())
         {
            case SortAscCommandName:
               e.SetHandled(this._item?.SortOrder == SqlSortOrder.Ascending);
               break;
            case SortDescCommandName:
               e.SetHandled(this._item?.SortOrder == SqlSortOrder.Descending);
               break;
            case SortNoneCommandName:
               e.SetHandled(this._item?.SortOrder == SqlSortOrder.None);
               break;
            case AggregateNoneCommandName:
               e.SetHandled(this._item?.Aggregation == SqlAggregationType.None);
               break;
            case AggregateSumCommandName:
               e.SetHandled(this._item?.Aggregation == SqlAggregationType.Sum);
               break;
            case AggregateCountCommandName:
               e.SetHandled(this._item?.Aggregation == SqlAggregationType.Count);
               break;
            case AggregateCountDistinctCommandName:
               e.SetHandled(this._item?.Aggregation == SqlAggregationType.CountDistinct);
               break;
            case AggregateMinCommandName:
               e.SetHandled(this._item?.Aggregation == SqlAggregationType.Min);
               break;
            case AggregateMaxCommandName:
               e.SetHandled(this._item?.Aggregation == SqlAggregationType.Max);
               break;
            case AggregateAvgCommandName:
               e.SetHandled(this._item?.Aggregation == SqlAggregationType.Avg);
               break;
            default:
               e.SetHandled(false);
               break;
         }
      }

      /// <summary>
      /// Runs the chosen command. The parent Sort and Aggregate entries have no case and fall to
      /// the default, which does nothing.
      /// </summary>
      private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
      {
         switch (e.GetName())
         {
            case SelectAllCommandName:
               this.SelectUnselect(true);
               break;
            case UnselectAllCommandName:
               this.SelectUnselect(false);
               break;
            case RefreshCommandName:
               // Refreshing is left to the host; with no RefreshCallback assigned the button does
               // nothing.
               this.RefreshCallback?.Invoke();
               break;
            case AddFilterCommandName:
               this.AddFilter();
               break;
            case AddConditionCommandName:
               this.AddCondition();
               break;
            case SortAscCommandName:
               this.Sort(SqlSortOrder.Ascending);
               break;
            case SortDescCommandName:
               this.Sort(SqlSortOrder.Descending);
               break;
            case SortNoneCommandName:
               this.Sort(SqlSortOrder.None);
               break;
            case AggregateNoneCommandName:
               this.Aggregate(SqlAggregationType.None);
               break;
            case AggregateSumCommandName:
               this.Aggregate(SqlAggregationType.Sum);
               break;
            case AggregateCountCommandName:
               this.Aggregate(SqlAggregationType.Count);
               break;
            case AggregateCountDistinctCommandName:
               this.Aggregate(SqlAggregationType.CountDistinct);
               break;
            case AggregateMinCommandName:
               this.Aggregate(SqlAggregationType.Min);
               break;
            case AggregateMaxCommandName:
               this.Aggregate(SqlAggregationType.Max);
               break;
            case AggregateAvgCommandName:
               this.Aggregate(SqlAggregationType.Avg);
               break;
            default:
               break;
         }
      }

      #endregion

      #endregion

      #region Filtering

      #region Event Handlers
      
      /// <summary>
      /// Each keystroke in the filter box re-filters the list; errors are reported through
      /// OperationException instead of being thrown from the handler.
      /// </summary>
      private void ctlFilter_TextChanged(object sender, TextChangedEventArgs e)
      {
         try
         {
            this.Filter(this.ctlFilter.Text);
         }
         catch (Exception ex)
         {
            this.OnOperationException(ex);
         }
      }

      #endregion

      /// <summary>
      /// Rebuilds _filteredItems from _items.Columns and rebinds the list, so QueryBuilderItems
      /// must be assigned before this runs. A null or empty value keeps every column; otherwise a
      /// column is kept when StringContainsCaseInsensitive matches its Name against the value.
      /// </summary>
      public void Filter(string value)
      {
         this._filteredItems = new List<QueryBuilderItem>();

         foreach (QueryBuilderItem item in this._items.Columns)
         {
            if(String.IsNullOrEmpty(value) ||
               StringUtil.StringContainsCaseInsensitive(item.Name, value))
            {
               this._filteredItems.Add(item);
            }
         }

         // A new list is bound each time, so the items control picks up the new contents without
         // needing change notification.
         this.ctlItems.ItemsSource = this._filteredItems;
      }
      
      /// <summary>
      /// Sets IsIncluded on the visible items only. For example, with columns Id, Name and UserId
      /// and filter text "Id", only the items kept by the filter change and the rest keep their
      /// state. The Started and Completed events bracket the change.
      /// </summary>
      public void SelectUnselect(bool isSelected)
      {
         var isSelectedFinal = isSelected;

         try
         {
            this.OnSelectUnselectStarted(EventArgs.Empty);

            // set selected value
            this._filteredItems.ForEach(item => item.IsIncluded = isSelectedFinal);

            // update UI
            WpfUtil.RefreshItemsControl(this.ctlItems);

            this.OnSelectUnselectCompleted(EventArgs.Empty);
         }
         catch (Exception ex)
         {
            this.OnOperationException(ex);
         }
      }

      /// <summary>
      /// Re-renders the item list after the host changes item state directly.
      /// </summary>
      public void RefreshView()
      {
         WpfUtil.RefreshItemsControl(this.ctlItems);
      }

      public void StartRefreshButtonAnimation()
      {
         this.btnRefresh.ActivateIcon();
      }

      public void StopRefreshButtonAnimation()
      {
         this.btnRefresh.DeactivateIcon();
      }
      
      /// <summary>
      /// The handler is detached around the reset so clearing the text does not run Filter;
      /// _filteredItems and the bound list stay as they were until the next Filter call, for
      /// example through the QueryBuilderItems setter.
      /// </summary>
      public void ClearFilter()
      {
         this.ctlFilter.TextChanged -= this.ctlFilter_TextChanged;
         this.ctlFilter.Text = String.Empty;
         this.ctlFilter.TextChanged += this.ctlFilter_TextChanged;
      }
      
      #endregion
      
      #region Drag & Drop

      /// <summary>
      /// Starts a drag from a column checkbox whose Tag holds its QueryBuilderItem. The payload
      /// carries the name, wrapped by the dialect when one is set, as text, plus the item itself
      /// under the "item" format.
      /// </summary>
      private void chkIsIncluded_BigMouseMove(object sender, MouseEventArgs e)
      {
         try
         {
            QuickDragDropCheckBox quickDragDropCheckBox = (QuickDragDropCheckBox)sender;

            QueryBuilderItem item = (QueryBuilderItem)quickDragDropCheckBox.Tag;
            string text = this.SqlDialect != null
                             ? this.SqlDialect.WrapName(item.Name)
                             : item.Name;

            DataObject dragData = new DataObject();
            dragData.SetData(text);
            dragData.SetData("item", item);

            this.OnDragStarting(EventArgs.Empty);
            // DragDrop.DoDragDrop blocks until the drop finishes or is cancelled, so DragCompleted
            // is raised after the whole operation.
            DragDrop.DoDragDrop(quickDragDropCheckBox, dragData, DragDropEffects.Move);
            this.OnDragCompleted(EventArgs.Empty);
         }
         catch (Exception ex)
         {
            this.OnOperationException(ex);
         }
      }
      
      #endregion

      #region Input Parameters

      /// <summary>
      /// Returns false and shows an error when no item in _items is included; this is checked
      /// against the whole collection, not just the filtered view.
      /// </summary>
      public bool ValidateRequired()
      {
         if (!this._items.Any(item => item.IsIncluded))
         {
            MessageDialogs.ShowError(MorphGlobals.ValidationNoSelectedColumns, this);
            return false;
         }

         return true;
      }

      #endregion
      
      #region Context Menu
      
      /// <summary>
      /// Caches the menu items of the shared context menu resource by name, so InitializeCommands
      /// can register them with CommandManager.
      /// </summary>
      private void InitializeContextMenu()
      {
         ContextMenu contextMenu = (ContextMenu)this.FindResource("correMenu");

         this._mnuFilter = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuFilter");
         this._mnuAddCondition = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuAddCondition");
         this._mnuSort = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuSort");
         this._mnuSortAsc = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuSortAzc");
         this._mnuSortDesc = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuSortDesc");
         this._mnuSortNone = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuSortNone");
         this._mnuAggregate = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuAggregate");
         this._mnuAggregateNone = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuAggregateNona");
         this._mnuAggregateSum = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuAggregateSum");
         this._mnuAggregateCount = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuAggregateCount");
         this._mnuAggregateCountDistinct = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuAggregateCountDistinct");
         this._mnuAggregateMin = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuAggregateMin");
         this._mnuAggregateMax = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuAggregateMax");
         this._mnuAggregateAvg = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "correMenuAggregateAvg");
      }

      #region Member var(s)

      /// <summary>
      /// The column whose checkbox last opened the context menu; every per-column command acts on
      /// it, and it stays set after the menu closes.
      /// </summary>
      private QueryBuilderItem _item;
      /// <summary>
      /// Aggregations the dialect supports for _item's column type, captured when the menu opens;
      /// null when no dialect is set.
      /// </summary>
      private SqlAggregationType[] _aggregationTypes;

      private MenuItem _mnuFilter;
      private MenuItem _mnuAddCondition;
      private MenuItem _mnuSort;
      private MenuItem _mnuSortAsc;
      private MenuItem _mnuSortDesc;
      private MenuItem _mnuSortNone;
      private MenuItem _mnuAggregate;
      private MenuItem _mnuAggregateNone;
      private MenuItem _mnuAggregateSum;
      private MenuItem _mnuAggregateCount;
      private MenuItem _mnuAggregateCountDistinct;
      private MenuItem _mnuAggregateMin;
      private MenuItem _mnuAggregateMax;
      private MenuItem _mnuAggregateAvg;

      #endregion

      #region Event Handlers

      /// <summary>
      /// Records the target column and its supported aggregations before calling UpdateCommands, so
      /// the handlers evaluate enabled, visible and checked state for this column.
      /// </summary>
      private void chkIsIncluded_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
         QuickDragDropCheckBox quickDragDropCheckBox = (QuickDragDropCheckBox)sender;

         this._item = (QueryBuilderItem)quickDragDropCheckBox.Tag;
         this._aggregationTypes = this.SqlDialect?.GetSupportedAggregations(this._item.ColumnType);

         this.UpdateCommands();
      }

      #endregion

      #region Add Filter

      private bool CanAddFilter
      {
         get
         {
            // Requires that a condition could be added and that the host's type callback accepts
            // the column type; a missing callback yields false. Because of the && order,
            // _item.ColumnType is read only after CanAddCondition has confirmed _item is non-null.
            return this.CanAddCondition && (this.IsColumnTypeSupportedInFilterCallback?.Invoke(this._item.ColumnType) ?? false);
         }
      }

      /// <summary>
      /// Does not filter by itself; it raises FilterColumnRequest with the current column for the
      /// host to handle.
      /// </summary>
      private void AddFilter()
      {
         try
         {
            if(this._item != null)
            {
               this.OnFilterColumnRequest(this._item);
            }
         }
         catch (Exception ex)
         {
            this.OnOperationException(ex);
         }
      }

      #endregion

      #region Add Condition

      private bool CanAddCondition
      {
         get
         {
            // Without a CanAddConditionsCallback the answer is false, so both Add Condition and
            // Add Filter stay disabled.
            return this._item != null && (this.CanAddConditionsCallback?.Invoke(this._item) ?? false);
         }
      }

      /// <summary>
      /// Raises AddConditionRequest with the current column; the host builds the condition.
      /// </summary>
      private void AddCondition()
      {
         try
         {
            if (this._item != null)
            {
               this.OnAddConditionRequest(this._item);
            }
         }
         catch (Exception ex)
         {
            this.OnOperationException(ex);
         }
      }

      #endregion

      #region Sort

      /// <summary>
      /// Sorting is offered only for a column that is currently included; a null _item gives false.
      /// </summary>
      private bool CanSort => this._item?.IsIncluded == true;

      /// <summary>
      /// Writes the sort order straight onto the item.
      /// </summary>
      private void Sort(SqlSortOrder sortOrder)
      {
         try
         {
            if (this._item != null)
            {
               this._item.SortOrder = sortOrder;
            }
         }
         catch (Exception ex)
         {
            this.OnOperationException(ex);
         }
      }

      #endregion

      #region Aggregate

      /// <summary>
      /// Enables the Aggregate submenu for any included column, regardless of dialect.
      /// </summary>
      private bool CanAggregate()
      {
         return this._item?.IsIncluded == true;
      }

      /// <summary>
      /// A specific aggregation needs a dialect, an included column and that type in the cached
      /// list. For example, if the dialect returned only Count and Max for the column, Sum stays
      /// hidden.
      /// </summary>
      private bool CanAggregate(SqlAggregationType aggregation)
      {
         if (this.SqlDialect != null)
         {
            return (this._item?.IsIncluded == true) && this._aggregationTypes != null
                                                   && this._aggregationTypes.Contains(aggregation);
         }

         return false;
      }

      /// <summary>
      /// Applies the aggregation unless the connector lacks column aggregation. Setting None, or
      /// aggregating an Expression item, is always applied. For example, Sum on a plain column with
      /// IsColumnAggregationSupported false shows the error and leaves Aggregation unchanged.
      /// </summary>
      private void Aggregate(SqlAggregationType aggregation)
      {
         try
         {
            if (this._item == null)
            {
               return;
            }

            if(!this.IsColumnAggregationSupported && 
               this._item.Type != SqlSelectItemType.Expression && 
               aggregation != SqlAggregationType.None)
            {
               MessageDialogs.ShowError(MsgAggregationNotSupported, this);
            }
            else
            {
               this._item.Aggregation = aggregation;
            }
         }
         catch (Exception ex)
         {
            this.OnOperationException(ex);
         }
      }

      #endregion

      #endregion

      /// <summary>
      /// Assigning the collection re-applies the current filter text and refreshes command state,
      /// which is what first fills the list.
      /// </summary>
      public QueryBuilderItemCollection QueryBuilderItems
      {
         get
         {
            return _items;
         }
         set
         {
            _items = value;

            this.Filter(this.ctlFilter.Text);

            this.UpdateCommands();
         }
      }

      #region Events

      public event EventHandler SelectUnselectStarted;
      public event EventHandler SelectUnselectCompleted;
      public event EventHandler ColumnsRetrieved;

      public event EventHandler DragStarting;
      public event EventHandler DragCompleted;

      /// <summary>
      /// Request events carry the affected QueryBuilderItem wrapped in ObjectEventArgs.
      /// </summary>
      public event ObjectEventHandler AddConditionRequest;
      public event ObjectEventHandler FilterColumnRequest;

      /// <summary>
      /// Receives exceptions caught by the control's operations; with no subscriber they are
      /// dropped silently.
      /// </summary>
      public event ErrorEventHandler OperationException;

      protected virtual void OnSelectUnselectStarted(EventArgs e)
      {
         this.SelectUnselectStarted?.Invoke(this, e);
      }

      protected virtual void OnSelectUnselectCompleted(EventArgs e)
      {
         this.SelectUnselectCompleted?.Invoke(this, e);
      }

      protected virtual void OnColumnsRetrieved(EventArgs e)
      {
         this.ColumnsRetrieved?.Invoke(this, e);
      }

      protected virtual void OnDragStarting(EventArgs e)
      {
         this.DragStarting?.Invoke(this, e);
      }

      protected virtual void OnDragCompleted(EventArgs e)
      {
         this.DragCompleted?.Invoke(this, e);
      }

      protected virtual void OnAddConditionRequest(ObjectEventArgs e)
      {
         AddConditionRequest?.Invoke(this, e);
      }

      /// <summary>
      /// Wraps the item in ObjectEventArgs and forwards it to the event-raising overload.
      /// </summary>
      protected virtual void OnAddConditionRequest(QueryBuilderItem item)
      {
         this.OnAddConditionRequest(new ObjectEventArgs(item));
      }

      protected virtual void OnFilterColumnRequest(ObjectEventArgs e)
      {
         FilterColumnRequest?.Invoke(this, e);
      }

      protected virtual void OnFilterColumnRequest(QueryBuilderItem item)
      {
         this.OnFilterColumnRequest(new ObjectEventArgs(item));
      }

      protected virtual void OnOperationException(ExceptionEventArgs2 e)
      {
         OperationException?.Invoke(this, e);
      }

      /// <summary>
      /// Wraps the exception and optional operation name in ExceptionEventArgs2 for the
      /// OperationException event.
      /// </summary>
      protected virtual void OnOperationException(Exception ex, string operation = null)
      {
         this.OnOperationException(new ExceptionEventArgs2(ex, operation));
      }

      #endregion
   }
}
