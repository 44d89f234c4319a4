/*
 * Hosts the condition-tree editor control named presenter and connects it to the rest of the
 * application. The constructor gives the presenter three context menus and callbacks that load
 * column or expression values through the current DataReaderDispatcher and table. The class turns
 * QueryBuilderItem objects into ConditionColumn objects for the presenter, and it re-raises
 * presenter events as its own QueryChanged, Refreshed and ErrorOccurred events. The query model,
 * table and dispatcher are set from outside through plain setters. The loaders return null, and
 * TryGenerateWhere returns false, while the pieces they need are unset. Most mutating actions call
 * UpdateMenuState afterwards, which recomputes toolbar and menu enabled flags from presenter
 * queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;
using Morph.FSContracts;
using Morph.Queries;

namespace Views
{
    internal sealed partial class QueryBuilderView : UserControl
    {
        /// <summary>
        /// Read only by TryGenerateWhere, which returns false while this is null.
        /// </summary>
        private Morph.CSContracts.Queries.SqlQueryModel queryModel;
        /// <summary>
        /// The table that both value loaders query; while it is null they return null without
        /// calling the dispatcher.
        /// </summary>
        private Morph.CSContracts.DataConnectors.DbTable sourceTable;
        /// <summary>
        /// Runs value loads, their cancellation and WHERE generation; null disables all three.
        /// </summary>
        private Morph.DataDrivers.Database.DataReaderDispatcher dataDispatcher;
        /// <summary>
        /// Columns that conditions can be built on. SetSelectedItems also hands them to the
        /// presenter as a lookup.
        /// </summary>
        private QueryDefinition selectedItems;

        /// <summary>
        /// Filled in the constructor by name lookup. The first four come from the item menu, the
        /// next three from the group menu and the last three from the canvas menu.
        /// </summary>
        private MenuItem noteMenuItem;
        private MenuItem groupTypeMenuItem;
        private MenuItem negateMenuItem;
        private MenuItem deleteMenuItem;
        private MenuItem groupNoteMenuItem;
        private MenuItem groupNegateMenuItem;
        private MenuItem groupDeleteMenuItem;
        private MenuItem copyMenuItem;
        private MenuItem pasteMenuItem;
        private MenuItem resetMenuItem;
        /// <summary>
        /// True between BeginBusy and EndBusy; while set, UpdateMenuState keeps openButton disabled
        /// whatever the selection.
        /// </summary>
        private bool isEditorControlDisabled;

        /// <summary>
        /// Occurs when the condition query changes.
        /// </summary>
        public event System.EventHandler QueryChanged;

        /// <summary>
        /// Raised after a presenter tree change, once the menu state has already been updated for
        /// the new tree.
        /// </summary>
        public event System.EventHandler Refreshed;

        /// <summary>
        /// Raised both for presenter errors and for exceptions caught by this view's click
        /// handlers.
        /// </summary>
        public event ErrorEventHandler2 ErrorOccurred;

        public QueryBuilderView()
        {
            // Keeps the user control itself out of keyboard focus, so focus lands on its child
            // controls.
            Focusable = false;
            // Must run before FindResource and before presenter is used, because the menus and the
            // presenter control come from the XAML.
            InitializeComponent();

            // Each menu is taken from resources, and its items are found by name in that menu's
            // logical tree. FindResource throws if the key is absent; an item name that is not
            // found leaves the field null.
            var menu = (ContextMenu)FindResource(ResourceStrings.Lookup(1419719269));
            noteMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419719285));
            groupTypeMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419719182));
            negateMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419719201));
            deleteMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419719220));
            var menu2 = (ContextMenu)FindResource(ResourceStrings.Lookup(1419719375));
            groupNoteMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu2, ResourceStrings.Lookup(1419719391));
            groupNegateMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu2, ResourceStrings.Lookup(1419719408));
            groupDeleteMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu2, ResourceStrings.Lookup(1419719307));
            var menu3 = (ContextMenu)FindResource(ResourceStrings.Lookup(1419719326));
            copyMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu3, ResourceStrings.Lookup(1419679886));
            pasteMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu3, ResourceStrings.Lookup(1419684435));
            resetMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu3, ResourceStrings.Lookup(1419719346));
            // The presenter gets the three menus for items, groups and the canvas respectively.
            presenter.SetItemMenu(menu);
            presenter.SetGroupMenu(menu2);
            presenter.SetCanvasMenu(menu3);
            presenter.SetDatasetLoader(LoadColumnValues);
            // Cancels a pending column-value load. The null-conditional makes this a no-op while
            // no dispatcher is set.
            presenter.SetRefreshAction(delegate
            {
                GetDataReader()?.CancelGetColumnValues();
            });
            // Wraps the column name and expression in a SqlExpression and evaluates it against the
            // current table, using the application's default parameters.
            presenter.SetDatasetLoaderWithSchema(async delegate(string columnName, string expression)
            {
                if (GetDataReader() != null && GetTable() != null)
                {
                    try
                    {
                        return await GetDataReader().GetExpressionValuesAsync(GetTable(),
                            new SqlExpression(columnName, expression),
                            AppServices.GetDefault().Parameters);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
                return null;
            });
            // Cancels a pending expression-value load; like the loaders, it does nothing while no
            // dispatcher is set.
            presenter.SetResetAction(delegate
            {
                if (GetDataReader() != null)
                {
                    GetDataReader().CancelGetExpressionValues();
                }
            });
        }

        public SqlQueryModel GetQueryModel()
        {
            return queryModel;
        }

        /// <summary>
        /// Plain assignment with no event or presenter call, so the editor shows nothing different
        /// until a later operation reads the model.
        /// </summary>
        public void SetQueryModel(SqlQueryModel value)
        {
            queryModel = value;
        }

        public DbTable GetTable()
        {
            return sourceTable;
        }

        /// <summary>
        /// Affects only loads started after this call, because the loaders read the table when they
        /// start.
        /// </summary>
        public void SetTable(DbTable value)
        {
            sourceTable = value;
        }

        public DataReaderDispatcher GetDataReader()
        {
            return dataDispatcher;
        }

        public void SetDataReader(DataReaderDispatcher value)
        {
            dataDispatcher = value;
        }

        /// <summary>
        /// Every click handler follows the same pattern: run one action, and turn any exception
        /// into ErrorOccurred with a null message, so failures are reported instead of leaving the
        /// handler.
        /// </summary>
        private void OnSelectColumnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing null means no particular item, so SelectColumn adds every selected
                // column and marks the first one.
                SelectColumn(null);
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnGroupSelectedClick(object sender, RoutedEventArgs e)
        {
            try
            {
                presenter.GroupSelected();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnMoveUpClick(object sender, RoutedEventArgs e)
        {
            try
            {
                presenter.MoveUp();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        /// <summary>
        /// Through RemoveCondition, this toggles negation on the current selection.
        /// </summary>
        private void OnRemoveConditionClick(object sender, RoutedEventArgs e)
        {
            try
            {
                RemoveCondition();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        /// <summary>
        /// Through ClearConditions, this deletes the selected nodes, not necessarily the whole
        /// tree.
        /// </summary>
        private void OnClearConditionsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearConditions();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnWrapInGroupClick(object sender, RoutedEventArgs e)
        {
            try
            {
                presenter.WrapInGroup();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnUndoClick(object sender, RoutedEventArgs e)
        {
            try
            {
                presenter.Undo();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnRedoClick(object sender, RoutedEventArgs e)
        {
            try
            {
                presenter.Redo();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnCopyConditionsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                CopyConditions();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnPasteConditionsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                PasteConditions();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnResetConditionsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ResetConditions();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnEditNoteMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                presenter.EditNote();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnToggleGroupTypeMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                presenter.ToggleGroupType();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        /// <summary>
        /// The context-menu handlers from here on call the same methods as the matching toolbar
        /// handlers above.
        /// </summary>
        private void OnClearConditionsMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearConditions();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnRemoveConditionMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                RemoveCondition();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnCopyConditionsMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                CopyConditions();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnPasteConditionsMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                PasteConditions();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnResetConditionsMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ResetConditions();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        /// <summary>
        /// A selection change only alters which commands apply, so only the menu state is
        /// recomputed.
        /// </summary>
        private void OnPresenterSelectionChanged(object sender, EventArgs e)
        {
            UpdateMenuState();
        }

        private void OnPresenterTreeChanged(object sender, EventArgs e)
        {
            // Menu state is updated before Refreshed fires, so listeners see enabled flags that
            // match the new tree.
            UpdateMenuState();
            RaiseRefreshed(e);
        }

        private void OnPresenterQueryChanged(object sender, EventArgs e)
        {
            RaiseQueryChanged(e);
        }

        private void OnPresenterErrorOccurred(object sender, ErrorEventArgs e)
        {
            RaiseErrorOccurred(e);
        }

        /// <summary>
        /// Converts items to ConditionColumns and hands them to the presenter. When the tree has no
        /// root and an item is given, that single item becomes the root instead.
        /// </summary>
        public void SelectColumn(QueryBuilderItem item)
        {
            ConditionColumn col;
            if (presenter.GetTree().Root == null && item != null)
            {
                // Expression items use the expression constructor. Every other type uses the
                // column constructor, which carries the missing flag and the native type.
                col = item.Type == SqlSelectItemType.Expression ? new ConditionColumn(item.Name, item.Expression, item.ColumnType, item.Image) : new ConditionColumn(item.Name, item.ColumnType, item.IsMissing, item.ColumnNativeType, item.Image);
                presenter.SetRootFromColumn(col);
                return;
            }

            // Needs GetSelectedItems to be non-null, because LINQ Select throws
            // ArgumentNullException on a null source.
            List<ConditionColumn> lcol = GetSelectedItems().Select(t => t.Type == SqlSelectItemType.Expression ? new ConditionColumn(t.Name, t.Expression, t.ColumnType, t.Image) : new ConditionColumn(t.Name, t.ColumnType, t.IsMissing, t.ColumnNativeType, t.Image)).ToList();

            if (item != null)
            {
                // Matches on both the name and the expression flag. For example, a standard
                // "Price" and an expression "Price" stay distinct: an expression item picks only
                // the second. SingleOrDefault throws if two entries match both.
                ConditionColumn currentCol = lcol.SingleOrDefault(ds => ds.Name == item.Name && ds.IsExpression == (item.Type == SqlSelectItemType.Expression));

                if (currentCol != null)
                {
                    currentCol.IsSelected = true;
                }
            }
            else if (CollectionChecks.HasItems(lcol))
            {
                lcol[0].IsSelected = true;
            }

            this.presenter.AddColumns(lcol);
        }

        /// <summary>
        /// The presenter builds an IN-style condition for the column from the values in row.
        /// </summary>
        public void AddColumnWithValues(QueryBuilderItem col, CellSet row)
        {
            ConditionColumn colitem = col.Type == SqlSelectItemType.Expression ? new ConditionColumn(col.Name, col.Expression, col.ColumnType, col.Image) : new ConditionColumn(col.Name, col.ColumnType, col.IsMissing, col.ColumnNativeType, col.Image);
            presenter.AddInCondition(colitem, row);
        }

        /// <summary>
        /// Deletes the selected nodes, then recomputes menu state because both the tree and the
        /// selection changed.
        /// </summary>
        public void ClearConditions()
        {
            this.presenter.DeleteSelected();
            UpdateMenuState();
        }

        /// <summary>
        /// Toggles negation of the selected conditions, then recomputes menu state.
        /// </summary>
        public void RemoveCondition()
        {
            presenter.ToggleNegation();
            UpdateMenuState();
        }

        public void ResetConditions()
        {
            presenter.ResetTree();
            UpdateMenuState();
        }

        public void CopyConditions()
        {
            // Changes no tree state, and this method does not call UpdateMenuState.
            presenter.CopyTreeToClipboard();
        }

        public void PasteConditions()
        {
            presenter.PasteTree();
            UpdateMenuState();
        }

        /// <summary>
        /// Adds an equality condition comparing the item with value; negate is passed straight to
        /// the presenter.
        /// </summary>
        public void AddCondition(QueryBuilderItem item, string value, bool negate)
        {
            ConditionColumn colitem = item.Type == SqlSelectItemType.Expression ? new ConditionColumn(item.Name, item.Expression, item.ColumnType, item.Image) : new ConditionColumn(item.Name, item.ColumnType, item.IsMissing, item.ColumnNativeType, item.Image);
            presenter.AddEqualsCondition(colitem, value, negate);
        }

        /// <summary>
        /// Also used as the presenter's dataset loader. It returns null when the reader or table is
        /// missing, or when the refresh action cancels the load.
        /// </summary>
        public async Task<Dataset> LoadColumnValues(string columnName)
        {
            if (GetDataReader() != null && GetTable() != null)
            {
                try
                {
                    return await GetDataReader().GetColumnValuesAsync(GetTable(), columnName);
                }
                catch (OperationCanceledException)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Pairs each toolbar button with one presenter query. For example, groupButton follows
        /// HasTree and sortButton follows CanRedo. Menu items then copy button states so that they
        /// stay in step.
        /// </summary>
        public void UpdateMenuState()
        {
            // Needs both not busy and a non-null, non-empty column list; with no columns, the
            // button stays disabled.
            this.openButton.IsEnabled = !this.isEditorControlDisabled && !CollectionUtil.IsListNullOrEmpty(GetSelectedItems());
            this.saveButton.IsEnabled = this.presenter.CanGroupSelection();
            this.runButton.IsEnabled = this.presenter.CanMoveUp();
            this.cutButton.IsEnabled = this.presenter.SelectionCanUngroup();
            this.redoButton.IsEnabled = this.presenter.HasSelection();
            this.undoButton.IsEnabled = this.presenter.IsSelectionSet();
            this.filterButton.IsEnabled = this.presenter.CanUndo();
            this.sortButton.IsEnabled = this.presenter.CanRedo();
            this.groupButton.IsEnabled = this.presenter.HasTree();
            this.limitButton.IsEnabled = this.presenter.HasClipboardTree();
            this.refreshButton.IsEnabled = this.presenter.HasRoot();
            // These lines read the button flags set above, so they must stay after them.
            this.copyMenuItem.IsEnabled = this.groupButton.IsEnabled;
            this.pasteMenuItem.IsEnabled = this.limitButton.IsEnabled;
            this.resetMenuItem.IsEnabled = this.refreshButton.IsEnabled;
            this.negateMenuItem.IsEnabled = this.redoButton.IsEnabled;
            this.deleteMenuItem.IsEnabled = this.undoButton.IsEnabled;
            this.groupNegateMenuItem.IsEnabled = this.redoButton.IsEnabled;
            this.groupDeleteMenuItem.IsEnabled = this.undoButton.IsEnabled;
            this.groupTypeMenuItem.IsEnabled = this.presenter.IsGroupSelected();
            // The header is a fixed prefix plus one of two strings, chosen by whether the selected
            // group's type is And. With no group selected, the header keeps its previous text.
            if (this.presenter.GetSelectedGroup() != null)
            {
                var type = this.presenter.GetSelectedGroup().Type == ConditionGroupType.And ? ResourceStrings.Lookup(1419719523) : ResourceStrings.Lookup(1419719509);
                this.groupTypeMenuItem.Header = ResourceStrings.Lookup(1419719491) + type;
            }
        }

        public ConditionTree GetConditionTree()
        {
            return this.presenter.GetTree();
        }

        public void SetConditionTree(ConditionTree value)
        {
            this.presenter.SetTree(value);
        }

        public void ApplyConditions()
        {
            // Applying conditions here only clears the presenter's selection.
            presenter.DeselectAll();
        }

        public void ValidateConditions()
        {
            this.presenter.RebuildLayout();
        }

        /// <summary>
        /// Same as ValidateConditions, followed by RefreshIfChanged, which runs after the layout
        /// rebuild.
        /// </summary>
        public void PrepareConditions()
        {
            presenter.RebuildLayout();
            presenter.RefreshIfChanged();
        }

        /// <summary>
        /// Refreshes first and then returns AllItemsEmpty. HasValidQuery returns the same test
        /// without the refresh.
        /// </summary>
        public bool TryCommitConditions()
        {
            this.presenter.RefreshIfChanged();
            return this.presenter.AllItemsEmpty();
        }

        public void SetFocusControl(System.Windows.Controls.Control control)
        {
            // The given control is registered with the presenter as a drop control.
            this.presenter.RegisterDropControl(control);
        }

        /// <summary>
        /// BeginBusy and EndBusy only flip the flag and recompute menus; calls are not counted, so
        /// one EndBusy ends any number of BeginBusy calls.
        /// </summary>
        public void BeginBusy()
        {
            isEditorControlDisabled = true;
            UpdateMenuState();
        }

        public void EndBusy()
        {
            isEditorControlDisabled = false;
            UpdateMenuState();
        }

        public bool HasValidQuery()
        {
            return presenter.AllItemsEmpty();
        }

        /// <summary>
        /// where is the empty string on every false path. Exceptions from GenerateWhere are turned
        /// into false and are not raised through ErrorOccurred.
        /// </summary>
        public bool TryGenerateWhere(out string where)
        {
            where = string.Empty;
            if (GetDataReader() == null || GetQueryModel() == null)
                return false;
            try
            {
                // gets a where clause from the condition editor
                where = GetDataReader().GenerateWhere(
                    GetQueryModel(),
                    AppServices.GetDefault().Parameters,
                    false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region public members
        public QueryDefinition GetSelectedItems()
        {
            return selectedItems;
        }

        /// <summary>
        /// Replaces the column list and immediately gives the presenter a lookup keyed by name and
        /// expression flag.
        /// </summary>
        public void SetSelectedItems(QueryDefinition value)
        {
            selectedItems = value;
            presenter.ApplyColumns(ColumnsToDict());
        }

        /// <summary>
        /// Keys are (name, false) for Standard items and (name, true) for any other type; a
        /// standard "Qty", for instance, becomes ("Qty", false). Images are dropped. Dictionary.Add
        /// throws on a repeated key, so two items with the same name and kind make SetSelectedItems
        /// throw. A null or empty list gives an empty dictionary.
        /// </summary>
        System.Collections.Generic.Dictionary<System.Tuple<string, bool>, ConditionColumn> ColumnsToDict()
        {
            var ex = new System.Collections.Generic.Dictionary<System.Tuple<string, bool>, Morph.CSContracts.Conditions.ConditionColumn>();
            if (!CollectionUtil.IsListNullOrEmpty(this.selectedItems))
            {
                foreach (QueryBuilderItem ds in this.selectedItems)
                {
                    if (ds.Type == SqlSelectItemType.Standard)
                    {
                        ex.Add(new System.Tuple<string, bool>(ds.Name, false), new ConditionColumn(ds.Name, ds.ColumnType, ds.IsMissing, ds.ColumnNativeType, null));
                    }
                    else
                    {
                        ex.Add(new System.Tuple<string, bool>(ds.Name, true), new ConditionColumn(ds.Name, ds.Expression, ds.ColumnType, default(System.Windows.Media.ImageSource)));
                    }
                }
            }
            return ex;
        }

        public void SetParameter(string colName, string expression)
        {
            // Passes the column name and its new expression to the presenter.
            presenter.RenameColumnExpression(colName, expression);
        }

        /// <summary>
        /// CanFilter and ApplyFilter map to the presenter's undo, and CanSort and ApplySort map to
        /// its redo.
        /// </summary>
        public bool CanFilter()
        {
            return this.presenter.CanUndo();
        }

        public void ApplyFilter()
        {
            this.presenter.Undo();
        }

        public bool CanSort()
        {
            return this.presenter.CanRedo();
        }

        public void ApplySort()
        {
            this.presenter.Redo();
        }
        #endregion

        #region protected events
        protected void RaiseQueryChanged(EventArgs e)
        {
            // The handler is copied to a local before the null check, so a handler removed between
            // the check and the call cannot cause a NullReferenceException.
            var handler = QueryChanged;
            if (handler != null)
                handler(this, e);
        }

        protected void RaiseRefreshed(EventArgs e)
        {
            var handler = Refreshed;
            if (handler != null)
                handler(this, e);
        }

        protected void RaiseErrorOccurred(ErrorEventArgs e)
        {
            var handler = ErrorOccurred;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// su becomes the second ErrorEventArgs argument; every handler in this class passes null.
        /// </summary>
        protected void ReportError(Exception e, string su)
        {
            RaiseErrorOccurred(new ErrorEventArgs(e, su));
        }
        #endregion
    }
}
