/*
 * Hosts a WPF designer in which the user picks a database table, chooses and orders columns and
 * computed expressions, writes a condition either as a condition tree or as raw WHERE text, and
 * previews the query results. The SqlQueryModel passed to LoadQueryModel is the shared state: the
 * UI is loaded from it, BuildQueryModel writes the UI state back into it, and the preview and SQL
 * generation read it from there. A DataReaderDispatcher set through SetDataConnector runs all
 * database work, and the child panels receive the same dispatcher. The async void methods
 * RefreshTables, ComputeColumns, ComputeExpressionTypes and RefreshPreview each cancel any earlier
 * run of the same kind, await the dispatcher, and then rebuild the QueryDefinition item list that
 * every panel shares. Table-selection and toggle handlers are detached while code sets those
 * controls, so programmatic changes do not start a second reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
    /// <summary>
    /// Designer that assists in building sql queries.
    /// </summary>
    internal sealed partial class QueryDesignerControl : UserControl
    {
        /// <summary>
        /// True when columns and expression types were loaded
        /// </summary>
        private bool areColumnsValid;

        /// <summary>
        /// Table selected for query
        /// </summary>
        private DbTable table;

        /// <summary>
        /// Used to dispatch and execute database commands
        /// </summary>
        private DataReaderDispatcher connection;

        /// <summary>
        /// Name of data connector to be used to connect to database
        /// </summary>
        private string dataConnectorName;

        /// <summary>
        /// Flag given with the data connector, used to store the column layout
        /// </summary>
        private bool prefsDataConnectorIsSavedConnection;

        /// <summary>
        /// SQL query model that is being edited now
        /// </summary>
        private SqlQueryModel queryModel;

        /// <summary>
        /// List of columns that are being selected or expressions are being built upon
        /// </summary>
        private QueryDefinition queryItems;

        /// <summary>
        /// Stores the column layout per data connector and table
        /// </summary>
        private readonly QueryLayoutStore layoutStore = new QueryLayoutStore();

        /// <summary>
        /// List of tables retrieved from database
        /// </summary>
        private List<DbTable> tables;

        /// <summary>
        /// List of columns retrieved for selected table
        /// </summary>
        private List<DbColumn> dbColumns;

        /// <summary>
        /// List of data types for computed expressions
        /// </summary>
        private Dictionary<string, DbColumnType> mapExpressionColumnNameDataTypes;

        /// <summary>
        /// Used to indicate that model is being loaded into UI
        /// </summary>
        private bool isLoadingModel;

        /// <summary>
        /// Item that has been added to dataset preview
        /// </summary>
        private QueryBuilderItem datasetPreviewItem;

        #region Events
        /// <summary>
        /// Each event is raised through a matching Raise method that checks for subscribers first,
        /// so raising with no listeners does nothing.
        /// </summary>
        public event EventHandler QueryUpdated;
        public event EventHandler QueryChanged;
        public event EventHandler QueryStarted;
        public event EventHandler QueryFinished;
        public event ErrorEventHandler ErrorOccurred;
        public event EventHandler StateRefreshed;
        public event ErrorEventHandler2 Notification;
        #endregion
        #region Constructors

        public QueryDesignerControl()
        {
            // Every failure during construction is turned into a Notification event rather than
            // thrown to the XAML loader.
            try
            {
                InitializeComponent();

                // Condition mode starts off, so the expression panel and its buttons are hidden
                // until SetConditionMode turns them on.
                this.conditionModeToggle.IsChecked = false;
                // With this toggle checked, IsSelectAllRowsChecked returns false, so the custom
                // row box is shown and used by default.
                this.selectAllRowsToggle.IsChecked = true;

                // Whenever the item grid invokes this callback, the columns are recomputed with
                // hasChanges false, so the views are not forced to refresh, and then the model is
                // rebuilt and previewed.
                this.itemGrid.SetCallback(() =>
                {
                    this.ComputeColumns(false, false);
                    this.UpdateSqlPreview();
                });

                // Only two entries are added; GetConditionType and SetConditionType convert
                // between the selector's index and QueryConditionType by casting.
                this.conditionTypeSelector.AddItems(new[] { "Build", "Edit" });

                // The same call is made for three controls, registering each one with the
                // condition tree editor.
                this.conditionTreeEditor.SetFocusControl(this.itemGrid);
                this.conditionTreeEditor.SetFocusControl(this.previewResultPanel);
                this.conditionTreeEditor.SetFocusControl(this.queryBuilderPanel);

                // Run once here so that panels which depend on a selected table start hidden and
                // the button states match the empty expression panel.
                this.UpdateControlVisibility();
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }

        #endregion
        #region AreColumnsValid
        public bool AreColumnsValid()
        {
            // The flag is cleared at the start of every ComputeColumns run and set again only
            // after both the columns and the expression types have been fetched.
            return this.areColumnsValid;
        }

        private void SetColumnsValid(bool value)
        {
            areColumnsValid = value;
        }
        #endregion
        #region QueryWizard_Unloaded
        private void QueryWizard_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The connection is cancelled and disposed here only while an async operation is
                // still running; when nothing is running it is left as it is.
                if (connection != null && connection.IsAsyncOperationInProgress())
                {
                    connection.CancelAll();
                    connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, null);
            }
        }
        #endregion
        #region ctrlQueryItemsEditor_PropertyChanged
        private void ctrlQueryItemsEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the QueryItems property triggers a preview; changes to other
            // properties of the definition are ignored.
            if (e.PropertyName == "QueryItems")
            {
                this.UpdateSqlPreview();
            }
        }
        #endregion
        #region BuildQueryModel
        /// <summary>
        /// Builds and returns SQL query model representing the current state of the designer
        /// </summary>
        /// <param name="forRun">True if generated model will be used to run a query against database</param>
        /// <returns>SQL query model</returns>
        public SqlQueryModel BuildQueryModel(bool forRun)
        {
            // If there is no model, no item list or no connection, the model is returned as it
            // stands; a null model comes back as null.
            if (queryModel == null || queryItems == null || connection == null)
            {
                return queryModel;
            }

            // When no table is set, schema and name become empty strings rather than keeping the
            // previous table.
            queryModel.Schema = table != null ? table.Schema : String.Empty;
            queryModel.TableName = table != null ? table.Name : String.Empty;
            
            // The select list is rebuilt from scratch, so it holds only the included items, in the
            // order of the shared item list.
            queryModel.SelectItems.Clear();
            foreach (QueryBuilderItem item in queryItems)
            {
                if (item.IsIncluded)
                {
                    queryModel.SelectItems.Add(new SqlSelectItem(item.Type, item.Name, item.ColumnWidth, item.SortOrder, item.ColumnType));
                }
            }

            queryModel.ConditionType = this.GetConditionType();
            // Only one form of condition is kept: SQL mode stores the where text with an empty
            // tree, and tree mode stores the tree with an empty where string.
            if (queryModel.ConditionType == QueryConditionType.Sql)
            {
                // The keyword prefix is removed from the editor text before it is read, so the
                // stored Where holds only the condition itself.
                this.StripWherePrefix();
                queryModel.Where = this.whereEditor.GetText();
                queryModel.ConditionTree = new ConditionTree();
            }
            else
            {
                queryModel.ConditionTree = this.conditionTreeEditor.GetConditionTree();
                queryModel.Where = string.Empty;
            }

            queryModel.PreviewRows = this.GetPreviewRowsLimit();
            
            // An empty row box is filled with 100 here because the branches below read
            // GetRowsValue().Value, which needs a value.
            if (!this.GetRowsValue().HasValue)
            {
                this.SetRowsValue(100);
            }

            if (forRun)
            {
                // IsSelectAllRowsChecked is true when the toggle is unchecked, so in a run the
                // preview limit alone decides the row count.
                if (IsSelectAllRowsChecked())
                {
                    queryModel.Rows = queryModel.PreviewRows;
                }
                else
                {
                    // With a custom limit, the smaller of the box value and the preview limit is
                    // used: a box value of 250 with a preview limit of 1000 gives 250, and 5000
                    // with 1000 gives 1000.
                    queryModel.Rows = this.GetRowsValue().Value < queryModel.PreviewRows ?
                        this.GetRowsValue().Value :
                        queryModel.PreviewRows;
                }

                // In a run the rows are always capped by the values above, so SelectAllRows is
                // forced to false.
                queryModel.SelectAllRows = false;
            }
            else
            {
                // Outside a run the model keeps the user's choice, and Rows is overwritten only
                // when a custom limit is active; otherwise it keeps its earlier value.
                queryModel.SelectAllRows = IsSelectAllRowsChecked();
                if (!IsSelectAllRowsChecked())
                {
                    queryModel.Rows = this.GetRowsValue().Value;
                }
            }

            queryModel.UseDistinct = this.distinctToggle.IsChecked.Value;

            return queryModel;
        }
        #endregion
        #region LoadQueryModel

        /// <summary>
        /// Use this method to load the designer with the model.
        /// </summary>
        /// <param name="model"></param>
        public void LoadQueryModel(SqlQueryModel model)
        {
            // The model is stored before loading so that the helpers called during loading, all of
            // which read this.queryModel, see the new one.
            this.queryModel = model;
            this.SQLQueryWizard_ModelLoaded();
        }
        #endregion
        #region SQLQueryWizard_ModelLoaded
        private void SQLQueryWizard_ModelLoaded()
        {
            // With no model there is nothing to show, and the change handlers are left attached or
            // detached as they were.
            if (this.queryModel == null)
            {
                return;
            }

            // The change handlers are detached so that setting the controls below does not raise
            // QueryChanged; they are attached again at the end of this method.
            ClipboardHelper.DetachChangeHandlers(this.rootGrid.Children, this.RaiseQueryChanged, Array.Empty<string>());

            // While this flag is set, SaveLayout stores nothing and several handlers skip their
            // preview refresh.
            this.isLoadingModel = true;
            // A table object built from the model's schema and name is set before the async
            // fetches, which return early when no table name is present.
            this.table = new DbTable(
                this.queryModel.Schema, 
                this.queryModel.TableName);
            // RefreshTables and ComputeColumns are async void and return at their first await, so
            // their fetches keep running after isLoadingModel is reset below.
            this.RefreshTables(false);
            // Passing null lets ComputeColumns decide whether the views need a refresh, by
            // comparing the model's stored column and expression types with the fetched ones.
            this.ComputeColumns(default(bool?), true);
            this.SetConditionType(queryModel.ConditionType);
            this.whereEditor.SetText(queryModel.Where);
            // The editor receives the model before the tree and the table, so it already has the
            // model when the tree is set.
            this.conditionTreeEditor.SetQueryModel(queryModel);
            this.conditionTreeEditor.SetConditionTree(queryModel.ConditionTree);
            this.conditionTreeEditor.SetTable(this.table);
            this.previewResultPanel.SetSourceTable(this.table);
            this.SelectPreviewRowsOption(queryModel.PreviewRows);
            this.SetSelectAllRows(queryModel.SelectAllRows);
            this.SetRowsValue(queryModel.Rows);
            this.distinctToggle.IsChecked = queryModel.UseDistinct;

            this.queryBuilderPanel.SetTable(this.table);

            this.queryBuilderPanel.SetSqlExpressions(this.queryModel.Expressions);
            // Condition mode, which shows the expression panel, is switched on only when the model
            // already contains expressions.
            this.SetConditionMode(!CollectionUtil.IsListNullOrEmpty(this.queryModel.Expressions));

            // The item list is rebuilt from the model at once, with whatever columns are known so
            // far, and the preview is refreshed; ComputeColumns rebuilds it again once its fetch
            // completes.
            this.UpdateQueryItems(true);

            if (queryModel.ConditionType == QueryConditionType.UserInterface)
            {
                // Conditions are prepared only in tree mode; SQL mode uses the plain where text.
                this.conditionTreeEditor.PrepareConditions();
            }

            this.isLoadingModel = false;

            // The change handlers are attached again only after every control has been set, so
            // user edits from now on raise QueryChanged.
            ClipboardHelper.AttachChangeHandlers(this.rootGrid.Children, this.RaiseQueryChanged, Array.Empty<string>());
        }
        #endregion

        #region UpdateQueryItems

        /// <summary>
        /// Rebuilds the query items from the model and refreshes the views using them.
        /// </summary>
        /// <param name="refresh">True to also refresh the preview</param>
        private void UpdateQueryItems(bool refresh)
        {
            // Order matters: the item list must be rebuilt before the views receive it, or they
            // would show the previous list.
            this.UpdateQueryItemsFromModel();
            this.UpdateUiFromQueryItems(refresh);
        }

        /// <summary>
        /// Passes the current query items to the views and stores the column layout.
        /// </summary>
        /// <param name="refresh">True to also refresh the preview</param>
        private void UpdateUiFromQueryItems(bool refresh)
        {
            // Every panel gets the same QueryDefinition instance, so edits made in one panel are
            // seen by the others.
            this.itemGrid.SetQueryBuilder(this.queryItems);
            this.itemGrid.RefreshItems();
            this.queryBuilderPanel.SetQuery(this.queryItems);
            this.previewResultPanel.AttachQueryDefinition(this.queryItems);
            this.conditionTreeEditor.SetSelectedItems(this.queryItems);
            // The layout is stored after each rebuild, but SaveLayout does nothing while a model
            // is loading.
            this.SaveLayout();

            if (refresh)
            {
                this.UpdateSqlPreview();
            }
        }

        #endregion

        #region SetDataConnector
        /// <summary>
        /// Sets the data connector used to read tables, columns and data.
        /// </summary>
        public void SetDataConnector(DbDataConnectorBase dataConnector, bool isSavedConnection, bool reload)
        {
            // A null connector clears the name and the saved-connection flag, so SaveLayout stores
            // nothing until a connector is set again.
            if (dataConnector != null)
            {
                this.dataConnectorName = dataConnector.Name;
                this.prefsDataConnectorIsSavedConnection = isSavedConnection;
            }
            else
            {
                this.dataConnectorName = string.Empty;
                this.prefsDataConnectorIsSavedConnection = false;
            }

            // Any running operation on the old dispatcher is cancelled before it is disposed, and
            // the preview is cleared because its data came from that connection.
            if (this.connection != null && this.connection.IsAsyncOperationInProgress())
            {
                this.connection.CancelAll();
            }
            this.connection?.Dispose();

            this.previewResultPanel.Clear();

            if (dataConnector == null)
            {
                this.connection = null;
            }
            else
            {
                try
                {
                    // If the dispatcher cannot be created, the connection stays null and the error
                    // is raised, so the panels below receive null as well.
                    this.connection = new DataReaderDispatcher(dataConnector);
                }
                catch (Exception ex)
                {
                    this.connection = null;
                    this.RaiseErrorOccurred(ex);
                }
            }

            // Every child panel is given the new dispatcher, or null, so none of them keeps using
            // the disposed one.
            this.itemGrid.SetDataReader(this.connection);
            this.queryBuilderPanel.SetDataReader(this.connection);
            this.conditionTreeEditor.SetDataReader(this.connection);
            this.previewResultPanel.SetReaderDispatcher(this.connection);

            // The tables, columns and items are reloaded only when a dispatcher exists and the
            // caller asked for a reload.
            if (this.connection != null & reload)
            {
                this.RefreshTables(false);
                this.ComputeColumns(false, true);
                this.UpdateQueryItems(true);
                return;
            }

            // In every other case the cached tables are dropped and the selector is emptied,
            // leaving the designer without a table list.
            this.tables = null;
            this.tableSelector.Reset();
        }
        #endregion

        #region RefreshTables
        private async void RefreshTables(bool refreshViews)
        {
            if (this.connection == null || this.queryModel == null)
            {
                return;
            }

            // The model's table is captured before the fetch so that the selector can select it
            // again once the list arrives; an empty table name gives no selection.
            DbTable selectedTable = !string.IsNullOrEmpty(this.queryModel.TableName) ? 
                new DbTable(this.queryModel.Schema, this.queryModel.TableName) : 
                null;

            try
            {
                // A table fetch that is still running is cancelled first, so only the newest fetch
                // updates the selector.
                if (this.connection != null && this.connection.IsGetTablesInProgress())
                {
                    this.connection.CancelGetTablesAndViews(false);
                }

                this.columnsPanel.StartSpinning();
                this.tableSelector.Reset();
                // The list is cleared before the await, so while the fetch runs this.tables holds
                // null.
                this.tables = null;
                this.tables = await this.connection.GetTablesAndViewsAsync();
                this.columnsPanel.StopSpinning();

                // The refreshViews argument decides whether rebuilding the items also refreshes
                // the preview.
                this.UpdateQueryItems(refreshViews);

                // The selector's handler is detached while the selection is applied, so restoring
                // the table does not run TableList_SelectedTableChanged, which would clear the
                // model's select items.
                this.tableSelector.SelectedTableChanged -= this.TableList_SelectedTableChanged;
                this.tableSelector.ApplySelection(this.dataConnectorName, this.prefsDataConnectorIsSavedConnection, this.tables, selectedTable);
                this.tableSelector.SelectedTableChanged += this.TableList_SelectedTableChanged;

                this.RaiseStateRefreshedDefault();
            }
            catch (OperationCanceledException)
            {
                /* do nothing - it's cancelled */
            }
            catch (Exception ex)
            {
                // The error is reported with a new message, the spinner is stopped, and the
                // selector is given an empty list together with the remembered table.
                this.RaiseErrorOccurred(new Exception("Update of table attribute unsuccessful: " + ex.Message, ex.InnerException));
                this.columnsPanel.StopSpinning();

                this.tableSelector.SelectedTableChanged -= this.TableList_SelectedTableChanged;
                this.tableSelector.ApplySelection(this.dataConnectorName, this.prefsDataConnectorIsSavedConnection, new List<DbTable>(), selectedTable);
                this.tableSelector.SelectedTableChanged += this.TableList_SelectedTableChanged;
            }
            finally
            {
                // This runs on success, on cancellation and on failure, so the panels' visibility
                // always follows the selector's current table.
                this.UpdateControlVisibility();
            }
        }
        #endregion

        #region ComputeColumns/ComputeExpressionTypes Async

        /// <summary>
        /// Compute the columns and expression types for the current table and update UI.
        /// </summary>
        /// <param name="hasChanges">True forces the views to refresh; null lets the method detect changed column types</param>
        /// <param name="refreshTypes">True clears the column filter first</param>
        private async void ComputeColumns(bool? hasChanges, bool refreshTypes)
        {
            // The flag is cleared even when the method returns early below, so a preview started
            // meanwhile reports the types as not valid.
            this.SetColumnsValid(false);

            // Nothing is fetched without a model, a connection or a named table.
            if (queryModel == null || this.connection == null || this.table == null || string.IsNullOrEmpty(this.table.Name))
            {
                return;
            }

            // Both collections are replaced before any fetch, so a failed run leaves them empty
            // rather than holding another table's data.
            this.dbColumns = new List<DbColumn>();
            this.mapExpressionColumnNameDataTypes = new Dictionary<string, DbColumnType>();

            try
            {
                // Earlier column and expression-type fetches are cancelled, so their results
                // cannot overwrite those of this run.
                if (this.connection.IsGetColumnsInProgress())
                {
                    this.connection.CancelGetColumns(false);
                }

                if (this.connection.IsGetExpressionTypesInProgress())
                {
                    this.connection.CancelGetExpressionTypes(false);
                }

                // The grid's filter is cleared only when refreshTypes is true; the item-grid
                // callback passes false and keeps the filter.
                if (refreshTypes)
                {
                    this.itemGrid.ClearFilter();
                }

                this.itemGrid.ShowFirstPanel();
                this.conditionTreeEditor.BeginBusy();

                // Columns are fetched first and handed to the expression panel before the
                // expression types are requested.
                this.dbColumns = await this.connection.GetColumnsAsync(this.table);
                this.queryBuilderPanel.SetColumns(this.dbColumns);

                this.mapExpressionColumnNameDataTypes = await this.connection.GetExpressionTypesAsync(this.queryModel, AppServices.GetDefault().Parameters);
          
                // if query has no columns we assume it's a newly selected table and update the UI automatically
                if (!hasChanges.HasValue)
                {
                    // A model with no selected columns and a table that returned columns counts as
                    // a change, so the views refresh and show every column included.
                    hasChanges = this.queryModel.SelectItems.Columns.Count == 0 && !CollectionUtil.IsListNullOrEmpty(this.dbColumns);

                    // Further type checks run only in tree mode; in SQL mode the result above
                    // stands.
                    if (this.GetConditionType() == QueryConditionType.UserInterface)
                    {
                        // The check stops at the first column whose stored type differs from the
                        // database type; for example, a column stored as text that the database
                        // now reports as a number sets hasChanges to true.
                        if (hasChanges == false && !CollectionUtil.IsListNullOrEmpty(this.dbColumns))
                        {
                            foreach (var dbColumn in this.dbColumns)
                            {
                                var selectItem = this.queryModel.SelectItems.FindColumn(dbColumn.Name);
                                if (selectItem != null && selectItem.ColumnType != dbColumn.DataType)
                                {
                                    hasChanges = true;
                                    break;
                                }
                            }
                        }

                        // Expression types are compared only against the expression columns used
                        // in the condition tree; expressions that no condition uses are not
                        // checked.
                        if (hasChanges == false && !CollectionUtil.IsDictionaryNullOrEmpty(this.mapExpressionColumnNameDataTypes))
                        {
                            //If the column is in conditions then make sure the type has not changed
                            foreach (var typeItem in this.mapExpressionColumnNameDataTypes)
                            {
                                // The first token whose column is an expression with this name is
                                // used; when no condition uses the expression, column is null and
                                // nothing is compared.
                                var column = this.queryModel.ConditionTree.GetAllTokens().Where(t => t.Column.IsExpression && t.Column.Name == typeItem.Key).Select(t => t.Column).FirstOrDefault();
                                if (column != null && column.Type != typeItem.Value)
                                {
                                    hasChanges = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The order is required: the items are rebuilt, the valid flag is set, and then
                // the UI update may run a preview, which copies that flag into the model.
                this.UpdateQueryItemsFromModel();
                this.SetColumnsValid(true);
                this.UpdateUiFromQueryItems(hasChanges.Value);

                // Here the condition type is read from the model, unlike the check above, which
                // reads the selector.
                if (this.queryModel.ConditionType == QueryConditionType.UserInterface)
                {
                    this.conditionTreeEditor.PrepareConditions();
                }

                this.itemGrid.ShowSecondPanel();
                this.conditionTreeEditor.EndBusy();
                this.RaiseStateRefreshedDefault();
            }
            catch (OperationCanceledException)
            {
                /* do nothing - it's cancelled */
            }
            catch (Exception ex)
            {
                // On failure the editors leave their busy state, the error is raised, and the
                // items are rebuilt from whatever was fetched; a detection that never finished
                // counts as no change.
                this.itemGrid.ShowSecondPanel();
                this.conditionTreeEditor.EndBusy();
                this.RaiseErrorOccurred(new Exception("Update of columns unsuccessful: " + ex.Message, ex.InnerException));
                this.UpdateQueryItems(hasChanges.HasValue ? hasChanges.Value : false);
            }
        }

        /// <summary>
        /// Fetch expression types for all expression columns and update the query items accordingly
        /// </summary>
        private async void ComputeExpressionTypes()
        {
            // The same guard as ComputeColumns; only expression types are fetched here, and the
            // cached columns are kept.
            if (queryModel == null || this.connection == null || this.table == null || string.IsNullOrEmpty(this.table.Name))
            {
                return;
            }

            try
            {
                // A type fetch that is still running is cancelled, so repeated expression edits
                // leave only the newest result in use.
                if (this.connection.IsGetExpressionTypesInProgress())
                {
                    this.connection.CancelGetExpressionTypes(false);
                }

                this.conditionTreeEditor.BeginBusy();
                this.mapExpressionColumnNameDataTypes = await this.connection.GetExpressionTypesAsync(this.queryModel, AppServices.GetDefault().Parameters);

                // The item list is rebuilt so that the expression items pick up their new types,
                // and the preview is refreshed.
                this.UpdateQueryItems(true);

                if (this.queryModel.ConditionType == QueryConditionType.UserInterface)
                {
                    this.conditionTreeEditor.PrepareConditions();
                }

                this.conditionTreeEditor.EndBusy();
                this.RaiseStateRefreshedDefault();
            }
            catch (OperationCanceledException)
            {
                /* do nothing - it's cancelled */
            }
            catch (Exception ex)
            {
                this.itemGrid.ShowSecondPanel();
                this.conditionTreeEditor.EndBusy();
                this.RaiseErrorOccurred(new Exception("Update of column types unsuccessful: " + ex.Message, ex.InnerException));
                // On failure the type map is emptied, so the rebuilt expression items carry no
                // fetched type.
                this.mapExpressionColumnNameDataTypes = new Dictionary<string, DbColumnType>();
                this.UpdateQueryItems(true);
            }
        }
        #endregion

        #region UpdateSqlPreview
        /// <summary>
        /// Updates the query model and runs the preview when auto preview is on.
        /// </summary>
        private void UpdateSqlPreview()
        {
            // Without a table the preview panel is cleared and the model is not rebuilt.
            if (this.table == null)
            {
                this.previewResultPanel.Clear();
                return;
            }

            // The model is always rebuilt for a run, capping its rows by the preview limit, but
            // the query itself runs only when the model has AutoPreview set.
            this.BuildQueryModel(true);

            if (this.queryModel != null && this.queryModel.AutoPreview)
            {
                this.RefreshPreview();
            }
        }

        /// <summary>
        /// Runs the preview if the input is valid.
        /// </summary>
        public void PreviewIfAllowed()
        {
            // Validation may ask the user to fix the row box and also commits pending tree
            // conditions; nothing runs if it fails.
            if (!this.CanRunQuery())
            {
                return;
            }

            // Unlike UpdateSqlPreview, this runs the preview whatever the AutoPreview setting is.
            this.BuildQueryModel(true);

            if (this.queryModel != null)
            {
                this.RefreshPreview();
            }
        }
        #endregion

        #region RefreshPreview
        /// <summary>
        /// Refreshes the data in the preview.
        /// </summary>
        private async void RefreshPreview()
        {
            if (this.connection == null || this.queryModel == null)
            {
                return;
            }

            try
            {
                this.previewResultPanel.ShowBusy();

                if (this.connection != null)
                {
                    // Any query already running is cancelled, so only the newest preview fills the
                    // panel.
                    this.connection.CancelRunQuery();
                }

                this.RaiseQueryStarted(EventArgs.Empty);

                Dataset dataset = null;
                // When no items are selected, no query is sent and the dataset stays null, which
                // clears the panel and the count text.
                if (this.queryModel.SelectItems.Any())
                {
                    // The model carries the current valid flag, so the dispatcher knows whether
                    // the column and expression types came from a fetch that completed.
                    this.queryModel.AreColumnAndExpressionTypesValid = this.AreColumnsValid();
                    var result = await this.connection.RunQueryAsync(new Query(this.queryModel), AppServices.GetDefault().Parameters);
                    dataset = result.Dataset;
                }

                this.SetResultDataset(dataset);
                this.previewResultPanel.HideBusy();

                if (dataset != null)
                {
                    // The resource text is used as a format string with the dataset's length as
                    // its only argument, and the result is put in parentheses.
                    this.resultCountText.Text = StringUtil.InParentheses(string.Format(ResourceStrings.Lookup(1419718663), dataset.Length));
                }
                else
                {
                    this.resultCountText.Text = string.Empty;
                }

                this.RaiseQueryFinished(EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                /* do nothing - it's cancelled */
            }
            catch (Exception ex)
            {
                // On failure the panel shows the exception message as its caption, and
                // QueryFinished is raised so listeners waiting since QueryStarted are released.
                this.previewResultPanel.HideBusy();
                this.previewResultPanel.Clear();
                this.previewResultPanel.SetCaption(ex.Message);
                this.SetResultDataset(null);
                this.resultCountText.Text = string.Empty;
                this.RaiseQueryFinished(EventArgs.Empty);
            }
        }

        public void CancelRunningQuery()
        {
            if (this.connection == null)
            {
                return;
            }

            // The panel is cleared and QueryFinished is raised here, because the cancelled
            // RefreshPreview skips both in its cancellation handler.
            this.connection.CancelRunQuery();
            this.previewResultPanel.HideBusy();
            this.previewResultPanel.Clear();
            this.RaiseQueryFinished(EventArgs.Empty);
        }

        public void CancelAllOperations()
        {
            if (this.connection == null)
            {
                return;
            }

            // Cancels every operation of the dispatcher but, unlike CancelRunningQuery, leaves the
            // preview panel and the events alone.
            this.connection.CancelAll();
        }
        #endregion

        #region UpdateQueryItemsFromModel

        /// <summary>
        /// Update the query items using the current table columns and query's columns.
        /// The table columns will contain the list of all available columns for the current 
        /// table.  The query's columns contain the preferred columns to include.
        /// </summary>
        /// <remarks>
        /// If the query has any columns selected, use that list and their order to select
        /// columns for the UI list. Otherwise select all of the columns.
        /// </remarks>
        private void UpdateQueryItemsFromModel()
        {
            // Without a connection or a model the list becomes an empty definition, and the old
            // list keeps its PropertyChanged subscription.
            if (connection == null || queryModel == null)
            {
                queryItems = new QueryDefinition();
                return;
            }

            // Keys pair the name with an is-expression flag, so a column and an expression may
            // share a name while two columns may not; Dictionary.Add throws on a duplicate key.
            var tableColumnsByName = new Dictionary<Tuple<string, bool>, QueryBuilderItem>();

            /*
             * Build the list of available table columns
             */
            var ordinal = 1;
            // Ordinal numbers table columns from 1 in the order the database returned them, and
            // missing columns continue the count.
            if (dbColumns != null)
            {
                foreach (var dbColumn in dbColumns)
                {
                    var queryItem = new QueryBuilderItem
                                     {
                                         Name = dbColumn.Name,
                                         ColumnType = dbColumn.DataType,
                                         ColumnNativeType = dbColumn.NativeType,
                                         Ordinal = ordinal++
                                     };

                    // A column already in the query takes its position in the select list as
                    // ModelOrdinal, which sets the final order; for example, with table columns A,
                    // B, C and select list C, A, item C gets 0 and A gets 1.
                    var existingSqlSelectItem = queryModel.SelectItems.FindColumn(dbColumn.Name);
                    if (existingSqlSelectItem != null)
                    {
                        /*
                         * Column is in the query, update data with existing query item
                         */
                        queryItem.ModelOrdinal = queryModel.SelectItems.IndexOf(existingSqlSelectItem);
                        queryItem.IsIncluded = true;
                        queryItem.SortOrder = existingSqlSelectItem.SortOrder;
                        queryItem.ColumnWidth = existingSqlSelectItem.ColumnWidth;
                    }
                    else if (queryModel.SelectItems.Count > 0)
                    {
                        /*
                         * Column is missing from query, set up as an available column
                         */
                        queryItem.IsIncluded = false;
                    }
                    else
                    {
                        /*
                         * Query has no columns, make all columns included
                        */
                        queryItem.ModelOrdinal = queryItem.Ordinal;
                        queryItem.IsIncluded = true;
                    }

                    tableColumnsByName.Add(new Tuple<string, bool>(queryItem.Name, false), queryItem);
                }
            }
            
            /*
             * Build the list of missing columns
             */
            foreach (SqlSelectItem column in queryModel.SelectItems.Columns)
            {
                if (tableColumnsByName.ContainsKey(new Tuple<string, bool>(column.Name, false)) == false)
                {
                    var queryItem = new QueryBuilderItem
                    {
                        Name = column.Name,
                        IsIncluded = true,
                        /* Mark as missing if the column fetch has completed */
                        IsMissing = dbColumns != null && !connection.IsGetColumnsInProgress(),
                        Ordinal = ordinal++,
                        SortOrder = column.SortOrder,
                        ColumnWidth = column.ColumnWidth
                    };
                    tableColumnsByName.Add(new Tuple<string, bool>(queryItem.Name, false), queryItem);
                }
            }

            /*
             * Build the list of expressions
             */
            ordinal = 1;
            foreach (SqlExpression expression in queryModel.Expressions)
            {
                var sqlSelectItem = queryModel.SelectItems.FindExpression(expression.Name);

                var queryItem = new QueryBuilderItem
                {
                    Name = expression.Name,
                    Type = SqlSelectItemType.Expression,
                    Expression = expression.Expression,
                    Ordinal = ordinal++,
                };

                // An expression takes a column type only when the last type fetch returned one for
                // its name; otherwise the property keeps its default.
                if (this.mapExpressionColumnNameDataTypes != null && this.mapExpressionColumnNameDataTypes.ContainsKey(queryItem.Name))
                {
                    queryItem.ColumnType = this.mapExpressionColumnNameDataTypes[queryItem.Name];
                }

                // Expressions in the select list are included at their list position; all others
                // are offered but not included.
                if (sqlSelectItem != null)
                {
                    queryItem.ModelOrdinal = queryModel.SelectItems.IndexOf(sqlSelectItem);
                    queryItem.IsIncluded = true;
                    queryItem.SortOrder = sqlSelectItem.SortOrder;
                    queryItem.ColumnWidth = sqlSelectItem.ColumnWidth;
                }
                else
                {
                    queryItem.IsIncluded = false;
                }

                tableColumnsByName.Add(new Tuple<string, bool>(queryItem.Name, true), queryItem);
            }

            // The handler is taken off the old list before it is replaced, so the old list can no
            // longer trigger previews.
            if (queryItems != null)
            {
                queryItems.PropertyChanged -= ctrlQueryItemsEditor_PropertyChanged;
            }

            // OrderBy is a stable sort: items sharing a ModelOrdinal, such as all unselected ones,
            // stay in the order they were added, columns before expressions.
            queryItems = new QueryDefinition(tableColumnsByName.Values.OrderBy(c => c.ModelOrdinal));
            queryItems.PropertyChanged += ctrlQueryItemsEditor_PropertyChanged;
        }
        #endregion

        #region StripWherePrefix

        /// <summary>
        /// Removes the leading WHERE keyword from the where clause, so that only the
        /// customizable portion of the where clause is shown to the user.
        /// </summary>
        public void StripWherePrefix()
        {           
            // The text is trimmed first, so surrounding whitespace does not hide the keyword from
            // the checks below.
            var whereClauseText = this.whereEditor.GetText().Trim();

            /*
             * if the where clause is "where" set it to an empty string
             */
            if (StringUtil.AreStringsEqualCaseInsensitive(whereClauseText, ResourceStrings.Lookup(1419718998)))
            {
                // When the text is nothing but the looked-up keyword, in any letter case, the
                // condition becomes empty.
                whereClauseText = string.Empty;
            }

            /*
             * Correction 'WHERE' keyword is not allowed in the user input area.
             */
            while (whereClauseText.StartsWith(ResourceStrings.Lookup(1419719010), StringComparison.InvariantCultureIgnoreCase))
            {
                // The first six characters are dropped and the rest is trimmed, and this repeats
                // while the text still starts with the looked-up prefix, so a keyword entered
                // twice is removed both times.
                whereClauseText = whereClauseText.Substring(6).Trim();
            }

            // The cleaned text is written back to the editor, so callers that read the editor
            // afterwards get it without the prefix.
            this.whereEditor.SetText(whereClauseText);
        }
        #endregion
        #region UpdateControlVisibility
        /// <summary>
        /// Updates visibility and enabled state of the controls
        /// </summary>
        public void UpdateControlVisibility()
        {
            //Show/hide panels
            WpfUtil.SetVisibility(this.GetTable() != null, this.itemGrid, this.leftPanel, this.lowerGrid);

            // The two buttons are enabled according to what the expression panel reports for its
            // current selection.
            this.removeButton.IsEnabled = this.queryBuilderPanel.CanUpdateExpression();
            this.helpButton.IsEnabled = this.queryBuilderPanel.CanDeleteExpression();

            //custom rows
            WpfUtil.SetVisibility(this.selectAllRowsToggle.IsChecked.Value, this.previewRowsBox, this.previewRowsSlider);

            this.conditionTreeEditor.UpdateMenuState();
        }
        #endregion
        #region CanRunQuery

        /// <summary>
        /// Call before executing a query. 
        /// Will do validation, ask the user to correct it otherwise will return true.
        /// </summary>
        /// <returns></returns>
        public bool CanRunQuery()
        {
            // The row box is validated only when it is in use; the message passed to Validate
            // comes from the resource table.
            if (!IsSelectAllRowsChecked() && !previewRowsBox.Validate(ResourceStrings.Lookup(1419719021), null))
            {
                return false;
            }

            if (this.GetConditionType() == QueryConditionType.UserInterface)
            {
                // In tree mode the pending conditions are committed, and their result does not
                // change the return value.
                this.conditionTreeEditor.TryCommitConditions();
            }

            return true;
        }
        #endregion

        #region ClearPreview
        public void ClearPreview()
        {
            // Despite the name, the preview data is kept and only the view is scrolled to the top.
            this.previewResultPanel.ScrollToTop();
        }
        #endregion

        #region ShowGeneratedSql
        public void ShowGeneratedSql()
        {
            string sql;
            // Nothing is shown when generation fails; TryGenerateSql has then already shown the
            // error, or it returned before trying.
            if (this.TryGenerateSql(out sql, true))
            {
                TextDisplayDialog.ShowTextDialog(sql, "Sql Preview", false, WpfUtil.FindParentByType<Window>(this));
            }
        }
        #endregion

        #region Layout
        private bool LoadLayout()
        {
            // A stored layout replaces the item list for this connector and table; a null result
            // from the store means none was saved, and the method returns false.
            if (this.table != null)
            {
                this.queryItems = this.layoutStore.Load(this.dataConnectorName, this.prefsDataConnectorIsSavedConnection, this.table.Schema, this.table.Name);
                return this.queryItems != null;
            }

            return false;
        }

        private void SaveLayout()
        {
            // Nothing is saved during model loading, without a connector name or without a table,
            // so a layout is never saved under an empty key.
            if (!this.isLoadingModel && !string.IsNullOrEmpty(this.dataConnectorName) && this.table != null)
            {
                this.layoutStore.Save(this.dataConnectorName, this.prefsDataConnectorIsSavedConnection, this.table.Schema, this.table.Name, this.queryItems);
            }
        }
        #endregion

        #region TableList
        private void TableList_SelectedTableChanged(object sender, EventArgs e)
        {
            try
            {
                // Visibility is updated first, from the selector's new selection, before the table
                // field is changed.
                this.UpdateControlVisibility();

                // The new table is passed to every panel that builds or shows SQL for a table.
                this.table = this.GetTable();
                this.queryBuilderPanel.SetTable(this.table);
                this.conditionTreeEditor.SetTable(this.table);
                this.previewResultPanel.SetSourceTable(this.table);

                // During loading the model's column selection is kept; otherwise the old columns
                // and the model's select list are cleared for the new table.
                if (!this.isLoadingModel)
                {
                    this.dbColumns = null;
                    this.queryModel.SelectItems.Clear();

                    // A stored layout for this table is used when one exists; otherwise the items
                    // are rebuilt from the now empty model, which offers no columns until the
                    // fetch completes.
                    if (!this.LoadLayout())
                    {
                        this.UpdateQueryItems(true);
                    }
                }

                // Passing true forces the views to refresh and clears the grid filter once the new
                // table's columns arrive.
                this.ComputeColumns(true, true);
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        #endregion

        #region RefreshButton_Click
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reload refreshes the tables without refreshing the views and then rebuilds and
                // previews the model.
                this.Reload();
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        #endregion

        #region Expressions
        private void AddExpression_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // AddExpression reports whether an expression was added; types are fetched again
                // only in that case.
                if (this.queryBuilderPanel.AddExpression())
                {
                    this.ComputeExpressionTypes();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void EditExpression_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The old name is read before the update, because UpdateExpression may rename the
                // selected expression.
                string oldName = this.queryBuilderPanel.GetSelectedExpression().Name;
                if (this.queryBuilderPanel.UpdateExpression())
                {
                    string newName = this.queryBuilderPanel.GetSelectedExpression().Name;
                    // A rename is passed to the condition tree in tree mode and to the model's
                    // select list, so neither keeps the old name.
                    if (newName != oldName)
                    {
                        if (this.GetConditionType() == QueryConditionType.UserInterface)
                        {
                            this.conditionTreeEditor.SetParameter(oldName, newName);
                        }

                        this.queryModel.SelectItems.RenameExpression(oldName, newName);
                    }

                    this.ComputeExpressionTypes();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void DeleteExpression_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // After a deletion the types are fetched again, which also rebuilds the item list
                // without the removed expression.
                if (this.queryBuilderPanel.DeleteExpression())
                {
                    this.ComputeExpressionTypes();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        #endregion

        #region ItemGrid
        private void ItemGrid_BulkUpdateStarted(object sender, EventArgs e)
        {
            if (this.queryItems != null)
            {
                // The item list's handler is detached for the whole bulk update, so per-item
                // changes do not start one preview each.
                this.queryItems.PropertyChanged -= ctrlQueryItemsEditor_PropertyChanged;
            }
        }

        private void ItemGrid_BulkUpdateFinished(object sender, EventArgs e)
        {
            if (this.queryItems != null)
            {
                // The handler is attached again and one preview follows, unless a model is being
                // loaded.
                this.queryItems.PropertyChanged += ctrlQueryItemsEditor_PropertyChanged;
            }

            if (!this.isLoadingModel)
            {
                this.UpdateSqlPreview();
            }
        }

        private void ItemGrid_ColumnSelected(object sender, ObjectEventArgs e)
        {
            try
            {
                // The event object must be a QueryBuilderItem; any other type fails the cast and
                // is reported as a notification.
                var item = (QueryBuilderItem)e.Object;
                this.conditionTreeEditor.SelectColumn(item);
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void ItemGrid_PreviewRequested(object sender, ObjectEventArgs e)
        {
            try
            {
                // The item is kept in a field because the dialog later calls GetItemData and
                // ComputeItemDataCancel, which read it from there.
                this.datasetPreviewItem = (QueryBuilderItem)e.Object;
                this.AddItemToDatasetPreview();
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void ItemGrid_Notification(object sender, ErrorEventArgs e)
        {
            // Notifications from the grid are passed on unchanged to this control's Notification
            // subscribers.
            this.RaiseNotification(e);
        }

        private void ItemGrid_ItemsChanged(object sender, EventArgs e)
        {
            // Any change of the grid's items rebuilds the model and runs the preview when
            // AutoPreview is on.
            this.UpdateSqlPreview();
        }

        private void ItemGrid_DragStarted(object sender, EventArgs e)
        {
            try
            {
                if (this.GetConditionType() == QueryConditionType.UserInterface)
                {
                    // In tree mode the conditions are applied before a drag starts, and validated
                    // again when it completes.
                    this.conditionTreeEditor.ApplyConditions();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void ItemGrid_DragCompleted(object sender, EventArgs e)
        {
            try
            {
                if (this.GetConditionType() == QueryConditionType.UserInterface)
                {
                    this.conditionTreeEditor.ValidateConditions();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        #endregion

        #region ConditionModeToggle_CheckedChanged
        private void ConditionModeToggle_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Toggling the checkbox shows or hides the expression panel; SetConditionMode detaches
            // this handler while it sets the toggle, so the call does not run it again.
            this.SetConditionMode(this.conditionModeToggle.IsChecked.Value);
        }
        #endregion

        #region ExpressionList
        private void ExpressionList_StateChanged(object sender, EventArgs e)
        {
            // State changes of the expression list only update the button and panel states.
            this.UpdateControlVisibility();
        }

        /// <summary>
        /// OpenQueryItems_SelectionChanged
        /// </summary>
        private void OpenQueryItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateControlVisibility();
        }

        /// <summary>
        /// OpenQueryItems_PreviewMouseDown
        /// </summary>
        private void OpenQueryItems_PreviewMouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Pressing the mouse on a selected expression starts a drag for it; with no
                // selection nothing happens.
                var queryItem = this.queryBuilderPanel.GetSelectedItem();
                if (queryItem != null)
                {
                    var dataObject = new DataObject();
                    // The data object carries two formats: the expression text in parentheses, for
                    // text targets, and a ConditionColumn for the condition tree.
                    dataObject.SetData(StringUtil.InParentheses(queryItem.Expression));
                    dataObject.SetData(new ConditionColumn(queryItem.Name, queryItem.Expression, queryItem.ColumnType, null));

                    if (this.GetConditionType() == QueryConditionType.UserInterface)
                    {
                        this.conditionTreeEditor.ApplyConditions();
                    }
                    // DragDrop.DoDragDrop blocks until the drop completes, so the conditions are
                    // applied before it and validated after it.
                    DragDrop.DoDragDrop(this.queryBuilderPanel, dataObject, DragDropEffects.Move);
                    if (this.GetConditionType() == QueryConditionType.UserInterface)
                    {
                        this.conditionTreeEditor.ValidateConditions();
                    }
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void ExpressionList_Notification(object sender, ErrorEventArgs e)
        {
            // Notifications from the expression list are passed on unchanged.
            this.RaiseNotification(e);
        }
        #endregion

        #region PreviewGrid
        private void PreviewGrid_ColumnsChanged(object sender, EventArgs e)
        {
            try
            {
                // A change to the preview's columns is reflected in the item grid first, then the
                // model is rebuilt and previewed.
                this.itemGrid.RefreshItems();
                this.UpdateSqlPreview();
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void PreviewGrid_DragStarted(object sender, EventArgs e)
        {
            try
            {
                if (this.GetConditionType() == QueryConditionType.UserInterface)
                {
                    this.conditionTreeEditor.ApplyConditions();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void PreviewGrid_DragCompleted(object sender, EventArgs e)
        {
            try
            {
                if (this.GetConditionType() == QueryConditionType.UserInterface)
                {
                    this.conditionTreeEditor.ValidateConditions();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void PreviewGrid_ColumnSelected(object sender, ObjectEventArgs e)
        {
            try
            {
                var item = (QueryBuilderItem)e.Object;
                this.conditionTreeEditor.SelectColumn(item);
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void PreviewGrid_PreviewRequested(object sender, ObjectEventArgs e)
        {
            try
            {
                this.datasetPreviewItem = (QueryBuilderItem)e.Object;
                this.AddItemToDatasetPreview();
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void PreviewGrid_AddCondition(object sender, ObjectEventArgs<Tuple<QueryBuilderItem, string>> e)
        {
            try
            {
                // The last argument tells the two add-condition handlers apart: this one passes
                // true and the alternate one passes false.
                this.conditionTreeEditor.AddCondition(e.Object.Item1, e.Object.Item2, true);
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void PreviewGrid_AddConditionAlternate(object sender, ObjectEventArgs<Tuple<QueryBuilderItem, string>> e)
        {
            try
            {
                this.conditionTreeEditor.AddCondition(e.Object.Item1, e.Object.Item2, false);
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void PreviewGrid_Notification(object sender, ErrorEventArgs e)
        {
            this.RaiseNotification(e);
        }

        private void PreviewGrid_ErrorOccurred(object sender, ErrorEventArgs e)
        {
            // Errors from the preview grid are reported as notifications with their message, not
            // through ErrorOccurred.
            this.ReportException(e.GetException(), e.GetMessage());
        }
        #endregion

        #region chkDistinct_Checked
        /// <summary>
        /// chkDistinct_Checked
        /// </summary>
        private void chkDistinct_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // A change of the distinct toggle refreshes the preview, but not while a model is
                // being loaded.
                if (!this.isLoadingModel)
                {
                    this.UpdateSqlPreview();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        #endregion

        #region PreviewRowsChanged
        /// <summary>
        /// PreviewRowsChanged
        /// </summary>
        private void PreviewRowsChanged(object sender, EventArgs e)
        {
            try
            {
                // A negative index means the slider has no selection, and then neither the box nor
                // the preview changes.
                if (this.previewRowsSlider.SelectedIndex >= 0)
                {
                    // The slider's index and the four row counts are passed to HelperUtil.Choose,
                    // and the result becomes the box value.
                    this.previewRowsBox.Value = HelperUtil.Choose<decimal>(this.previewRowsSlider.SelectedIndex, 100, 1000, 10000, 100000);
                    this.UpdateSqlPreview();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        /// <summary>
        /// PreviewRowsEvent
        /// </summary>
        private void PreviewRowsEvent(object sender, EventArgs e)
        {
            if (this.previewRowsBox.ToNullableInt().HasValue)
            {
                // The inverse lookup uses List.IndexOf: a box value of 10000 selects index 2,
                // while a value not in the list, such as 500, gives -1 and clears the slider's
                // selection.
                this.previewRowsSlider.SelectedIndex = new List<int> { 100, 1000, 10000, 100000 }.IndexOf(this.previewRowsBox.ToNullableInt().Value);
            }
        }
        #endregion

        #region SelectAllRows_CheckedChanged
        private void SelectAllRows_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Visibility is updated even during loading, so the row box follows the toggle at
                // once.
                this.UpdateControlVisibility();
                if (!this.isLoadingModel)
                {
                    this.UpdateSqlPreview();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        #endregion

        #region HelpButton_Click
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The help window is opened with two looked-up resource strings and fixed numeric
                // arguments.
                HelpWindowLauncher.Show(ResourceStrings.Lookup(1419718943), ResourceStrings.Lookup(1419719104), 3, 730, 485, null, null);
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        #endregion

        #region ConditionEditorModeCheckChangedEventHandler
        private void ConditionEditorModeCheckChangedEventHandler(object sender, EventArgs e)
        {
            try
            {
                // GetConditionType reads the selector's new value, so on a switch to SQL mode the
                // where clause generated from the tree is copied into the editor.
                if (this.GetConditionType() == QueryConditionType.Sql)
                {
                    this.SelectedWhereClauseFromEditor();
                }

                // The handler is detached around SetConditionType because that method sets the
                // selector's index, which would raise this event again.
                this.conditionTypeSelector.SelectionChanged -= new EventHandler(this.ConditionEditorModeCheckChangedEventHandler);
                this.SetConditionType((QueryConditionType)this.conditionTypeSelector.GetSelectedIndex());
                this.conditionTypeSelector.SelectionChanged += new EventHandler(this.ConditionEditorModeCheckChangedEventHandler);

                // Items can be added to and removed from the preview only in tree mode; the remove
                // setting copies the add setting.
                this.previewResultPanel.SetCanAddItems(this.GetConditionType() == QueryConditionType.UserInterface);
                this.previewResultPanel.SetCanRemoveItems(this.previewResultPanel.GetCanAddItems());
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        #endregion

        #region ConditionTree
        private void QueryBuilder_QueryUpdated(object sender, EventArgs e)
        {
            // QueryUpdated from the query builder is passed on with the same event arguments.
            this.RaiseQueryUpdated(e);
        }

        /// <summary>
        /// DataGridConditionsUpdated
        /// </summary>
        private void DataGridConditionsUpdated(object sender, EventArgs e)
        {
            try
            {
                // Conditions that are not yet valid do not trigger a preview.
                if (this.conditionTreeEditor.HasValidQuery())
                {
                    this.UpdateSqlPreview();
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }

        private void ConditionTree_Notification(object sender, ErrorEventArgs e)
        {
            this.RaiseNotification(e);
        }
        #endregion

        #region cboPreviewRows_SelectionChanged
        /// <summary>
        /// cboPreviewRows_SelectionChanged
        /// </summary>
        private void cboPreviewRows_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //during load the below attributes and event handlers are unknown
                if (!this.IsInitialized)
                {
                    return;
                }

                // The preview is rebuilt first, then the combo is set again to the option that
                // matches its chosen row count.
                this.UpdateSqlPreview();

                this.SelectPreviewRowsOption(HelperUtil.Choose<int>(this.previewRowsCombo.SelectedIndex, 100, 1000, 10000, 100000));
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        #endregion

        #region QueryDesignerControl_SizeChanged
        /// <summary>
        /// Cap sizing to window size boundaries
        /// </summary>
        private void QueryDesignerControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The left column may use the width left after the middle column and the right
                // column's minimum: at a width of 1000, with a middle column of 400 and a minimum
                // of 200, it may grow to 400, and Math.Max keeps the value from going below 0.
                double delta = Math.Max(0, e.NewSize.Width - this.middleColumn.ActualWidth - this.rightColumn.MinWidth);

                this.leftColumn.MaxWidth = delta;

                // The left column is shrunk only when the three columns no longer fit; with a left
                // column of 500 the total is 1100, more than 1000, so it is set to 400.
                if (e.NewSize.Width < (this.leftColumn.ActualWidth + this.middleColumn.ActualWidth + this.rightColumn.MinWidth))
                {
                    this.leftColumn.Width = new GridLength(delta);
                }

                // The same rule caps the preview row by the height left after the middle row and
                // the bottom row's minimum.
                delta = Math.Max(0, e.NewSize.Height - this.middleRow.ActualHeight - this.bottomRow.MinHeight);

                this.previewRow.MaxHeight = delta;

                if (e.NewSize.Height < (this.previewRow.ActualHeight + this.middleRow.ActualHeight + this.bottomRow.MinHeight))
                {
                    this.previewRow.Height = new GridLength(delta);
                }
            }
            catch (Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        #endregion

        #region Private Methods
        private void Reload()
        {
            // RefreshTables is async void, so the preview below is built from the current state
            // before the new table list arrives.
            this.RefreshTables(false);
            this.UpdateSqlPreview();
        }

        private DbTable GetTable()
        {
            return this.tableSelector.GetSelectedTable();
        }

        private void SetTable(DbTable value)
        {
            this.tableSelector.SetSelectedTable(value);
        }

        private bool IsSelectAllRowsChecked()
        {
            // Returns true when the toggle is unchecked, which is when the custom row box is
            // hidden.
            return !this.selectAllRowsToggle.IsChecked.Value;
        }

        private void SetSelectAllRows(bool value)
        {
            // Stores the negated value, so SetSelectAllRows(true) unchecks the toggle and
            // IsSelectAllRowsChecked then returns true.
            this.selectAllRowsToggle.IsChecked = new bool?(!value);
        }

        private int? GetRowsValue()
        {
            // Returns null when the box holds no integer; BuildQueryModel fills in 100 in that
            // case.
            return this.previewRowsBox.ToNullableInt();
        }

        private void SetRowsValue(int? value)
        {
            this.previewRowsBox.Value = value;
        }
        #endregion

        /// <summary>
        /// The number of rows to retrieve in preview mode.
        /// </summary>
        public int GetPreviewRowsLimit()
        {
            // The combo's index and the four row counts are passed to HelperUtil.Choose to get the
            // limit.
            return HelperUtil.Choose<int>(this.previewRowsCombo.SelectedIndex, 100, 1000, 10000, 100000);
        }

        public void SelectPreviewRowsOption(int n)
        {
            // The option is found by position in SqlQueryModel.PreviewRowsValues; a count not in
            // that array gives -1, which clears the combo's selection.
            this.previewRowsCombo.SelectedIndex = Array.IndexOf(SqlQueryModel.PreviewRowsValues, n);
        }

        public QueryConditionType GetConditionType()
        {
            return (QueryConditionType)this.conditionTypeSelector.GetSelectedIndex();
        }

        public void SetConditionType(QueryConditionType type)
        {
            // Setting the index may raise the selector's SelectionChanged event;
            // ConditionEditorModeCheckChangedEventHandler detaches itself before calling this
            // method.
            this.conditionTypeSelector.SetSelectedIndex((int)type);

            //show/hide the appropriate pane
            WpfUtil.SetVisibility(type == QueryConditionType.UserInterface, this.conditionTreeEditor);
            // Only the pane for the chosen mode is shown: the tree editor for UserInterface, the
            // where editor and its label for Sql.
            WpfUtil.SetVisibility(type == QueryConditionType.Sql, this.whereBorder, this.whereEditor, this.whereLabel);
        }

        public bool IsConditionModeChecked()
        {
            return this.conditionModeToggle.IsChecked.Value;
        }

        public void SetConditionMode(bool value)
        {
            // Both handlers are detached while IsChecked is set, so code that sets the mode does
            // not run ConditionModeToggle_CheckedChanged, which would call this method again.
            this.conditionModeToggle.Checked -= this.ConditionModeToggle_CheckedChanged;
            this.conditionModeToggle.Unchecked -= this.ConditionModeToggle_CheckedChanged;
            this.conditionModeToggle.IsChecked = value;
            this.conditionModeToggle.Checked += this.ConditionModeToggle_CheckedChanged;
            this.conditionModeToggle.Unchecked += this.ConditionModeToggle_CheckedChanged;

            WpfUtil.SetVisibility(value, this.queryBuilderPanel, this.addButton, this.removeButton, this.helpButton);

            // With the expression panel shown, the top row gets 110 pixels and a minimum of 90;
            // without it, 30 and no minimum, and the splitter is disabled.
            if (value)
            {
                this.topRow.Height = new GridLength(110);
                this.topRow.MinHeight = 90;
            }
            else
            {
                this.topRow.Height = new GridLength(30);
                this.topRow.MinHeight = 0;
            }

            this.leftSplitter.IsEnabled = value;
        }

        public string GetLeftPaneWidth()
        {
            // The width is stored as a string through WindowPlacement, so SetLeftPaneWidth can
            // restore it later.
            return WindowPlacement.GetGridLength(this.leftColumn.Width);
        }

        public void SetLeftPaneWidth(string columnWidth)
        {
            // An empty or null string leaves the current width unchanged.
            if (!string.IsNullOrEmpty(columnWidth))
            {
                this.leftColumn.Width = WindowPlacement.GetGridLengthFromString(columnWidth);
            }
        }

        public string GetTopPaneHeight()
        {
            return WindowPlacement.GetGridLength(this.previewRow.Height);
        }

        public void SetTopPaneHeight(string rowHeight)
        {
            if (!string.IsNullOrEmpty(rowHeight))
            {
                this.previewRow.Height = WindowPlacement.GetGridLengthFromString(rowHeight);
            }
            else
            {
                // Without a stored height the preview row falls back to half a star of the grid's
                // height.
                this.previewRow.Height = new GridLength(0.5, GridUnitType.Star);
            }
        }

        public bool TryGenerateSql(out string sql, bool forRun)
        {
            // sql is set to an empty string first, so every false return leaves it empty.
            sql = string.Empty;

            if (connection == null)
            {
                return false;
            }

            // Validation comes before the table check, so the user may be asked to correct the row
            // box even when no table is selected.
            if (!CanRunQuery())
            {
                return false;
            }

            if (table == null || string.IsNullOrEmpty(table.Name))
            {
                return false;
            }

            try
            {
                // The prefix is removed before the model is built; BuildQueryModel(false) keeps
                // the user's row settings instead of capping them by the preview limit.
                StripWherePrefix();
                sql = connection.GenerateSql(new Query(BuildQueryModel(false)), AppServices.GetDefault().Parameters, forRun);
                return true;
            }
            catch (Exception ex)
            {
                // A generation error is shown to the user directly instead of being raised as an
                // event, and the method returns false.
                MessageService.ShowError(ex.Message, null);
                return false;
            }
        }

        #region SelectedWhereClauseFromEditor
        /// <summary>
        /// Copies the where clause built from the conditions into the where editor
        /// </summary>
        private void SelectedWhereClauseFromEditor()
        {
            string where;
            // Nothing is copied when the tree cannot produce a where clause or produces an empty
            // one.
            if (this.conditionTreeEditor.TryGenerateWhere(out where) && !string.IsNullOrEmpty(where))
            {
                /*
                 * Overwrite existing where clause
                 */
                if (!string.IsNullOrEmpty(this.whereEditor.GetText()) && this.whereEditor.GetText() != where && !MessageService.Confirm(ResourceStrings.Lookup(1419719129), null))
                {
                    return;
                }

                this.whereEditor.SetText(where);
            }
        }
        #endregion

        #region ResultDataset
        public Dataset GetResultDataset()
        {
            // The dataset comes from the preview panel, so it is whatever the last preview run or
            // SetResultDataset put there.
            return this.previewResultPanel.GetDataset();
        }

        public void SetResultDataset(Dataset dataset)
        {
            this.previewResultPanel.SetDataset(dataset);
        }
        #endregion
        #region AddItemToDatasetPreview
        /// <summary>
        /// AddItemToDatasetPreview
        /// </summary>
        private void AddItemToDatasetPreview()
        {
            // Nothing happens until a grid has requested a preview and set this item.
            if (this.datasetPreviewItem == null)
            {
                return;
            }

            var pop = WpfUtil.FindParentByType<Window>(this);
            var dataset = new CellSet();
            var needReset = false;
            // The format depends on the item's type: LongText maps to Clob, Number to Base36, and
            // every other type to String.
            ColumnFormat columnType = ColumnFormat.String;
            if (this.datasetPreviewItem.ColumnType == DbColumnType.LongText)
            {
                columnType = ColumnFormat.Clob;
            }
            else if (this.datasetPreviewItem.ColumnType == DbColumnType.Number)
            {
                columnType = ColumnFormat.Base36;
            }

            // The dialog gets the loader and the cancel callback, both of which read
            // datasetPreviewItem; when it returns true, the column and the values it collected are
            // added to the condition tree.
            if (DatasetPreviewDialog.EditColumnFormat(this.GetItemData, this.ComputeItemDataCancel, this.datasetPreviewItem.Name, ref dataset, ref needReset, columnType, pop, "Column add to dataset"))
            {
                this.conditionTreeEditor.AddColumnWithValues(this.datasetPreviewItem, dataset);
            }
        }
        #endregion
        #region GetColumnValuesAsync
        /// <summary>
        /// Reads the values of a column of the current table
        /// </summary>       
        public async Task<Dataset> GetColumnValuesAsync(string column)
        {
            // Without a connection or a table, and after a cancellation, null is returned; all
            // other exceptions reach the caller.
            if (this.connection != null && this.table != null)
            {
                try
                {
                    return await this.connection.GetColumnValuesAsync(this.table, column);
                }
                catch (OperationCanceledException)
                {
                    /* do nothing - it's cancelled */
                }
            }

            return null;
        }
        #endregion
        #region CancelColumnValues
        /// <summary>
        /// Cancels reading the column values
        /// </summary>
        public void CancelColumnValues()
        {
            if (this.connection != null)
            {
                // Cancels only a column-value read; other operations of the dispatcher keep
                // running.
                this.connection.CancelGetColumnValues();
            }
        }
        #endregion
        #region GetExpressionValuesAsync
        /// <summary>
        /// Reads the values of an expression over the current table
        /// </summary>
        public async Task<Dataset> GetExpressionValuesAsync(string name, string expression)
        {
            if (this.connection != null && this.table != null)
            {
                try
                {
                    // A temporary SqlExpression is built from the name and text, so the expression
                    // need not be saved in the model to be read.
                    return await this.connection.GetExpressionValuesAsync(this.table, new SqlExpression(name, expression), AppServices.GetDefault().Parameters);
                }
                catch (OperationCanceledException)
                {
                    /* do nothing - it's cancelled */
                }
            }

            return null;
        }
        #endregion
        #region CancelExpressionValues
        /// <summary>
        /// Cancels reading the expression values
        /// </summary>
        public void CancelExpressionValues()
        {
            if (this.connection != null)
            {
                // Cancels only an expression-value read.
                this.connection.CancelGetExpressionValues();
            }
        }
        #endregion
        #region GetItemData
        /// <summary>
        /// Reads the values of the previewed item, either as a column or as an expression
        /// </summary>
        private Task<Dataset> GetItemData()
        {
            if (this.datasetPreviewItem != null)
            {
                // Any item that is not an expression is read as a table column by its name;
                // expressions are evaluated from their text.
                if (this.datasetPreviewItem.Type != SqlSelectItemType.Expression)
                {
                    return this.GetColumnValuesAsync(this.datasetPreviewItem.Name);
                }

                return this.GetExpressionValuesAsync(this.datasetPreviewItem.Name, this.datasetPreviewItem.Expression);
            }

            return new Task<Dataset>(() => null);
        }
        #endregion
        #region ComputeItemDataCancel
        private void ComputeItemDataCancel()
        {
            if (this.datasetPreviewItem != null)
            {
                // Cancels the same kind of read that GetItemData started for the current item.
                if (this.datasetPreviewItem.Type != SqlSelectItemType.Expression)
                {
                    this.CancelColumnValues();
                    return;
                }

                this.CancelExpressionValues();
            } 
        }
        #endregion

        #region Notifications

        private void RaiseQueryUpdated(EventArgs e)
        {
            // Every Raise method invokes the event only when it has subscribers and passes this
            // control as the sender.
            if (this.QueryUpdated != null)
            {
                this.QueryUpdated(this, e);
            }
        }

        private void RaiseQueryChanged(EventArgs e)
        {
            if (this.QueryChanged != null)
            {
                this.QueryChanged(this, e);
            }
        }

        private void RaiseQueryStarted(EventArgs e)
        {
            if (this.QueryStarted != null)
            {
                this.QueryStarted(this, e);
            }
        }

        private void RaiseQueryFinished(EventArgs e)
        {
            if (this.QueryFinished != null)
            {
                this.QueryFinished(this, e);
            }
        }

        private void RaiseErrorOccurred(ExceptionEventArgs e)
        {
            if (this.ErrorOccurred != null)
            {
                this.ErrorOccurred(this, e);
            }
        }

        private void RaiseErrorOccurred(Exception e)
        {
            // This overload wraps a plain exception in ExceptionEventArgs before raising
            // ErrorOccurred.
            if (this.ErrorOccurred != null)
            {
                this.ErrorOccurred(this, new ExceptionEventArgs(e));
            }
        }

        private void RaiseStateRefreshed(EventArgs e)
        {
            if (this.StateRefreshed != null)
            {
                this.StateRefreshed(this, e);
            }
        }

        private void RaiseStateRefreshedDefault()
        {
            // StateRefreshed is raised after successful table, column and type fetches, always
            // with empty arguments.
            this.RaiseStateRefreshed(EventArgs.Empty);
        }

        private void RaiseNotification(ErrorEventArgs e)
        {
            if (this.Notification != null)
            {
                this.Notification(this, e);
            }
        }

        /// <summary>
        /// Passes an exception and an optional message to the subscribers
        /// </summary>
        private void ReportException(Exception ex, string message)
        {
            // Exceptions reported here reach subscribers as Notification events; ErrorOccurred is
            // kept for connection and fetch failures.
            this.RaiseNotification(new ErrorEventArgs(ex, message));
        }

        #endregion
    }
}
