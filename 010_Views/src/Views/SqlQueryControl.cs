/*
 * Hosts the WPF query-builder editor that turns a table choice, column picks, named expressions
 * and either a condition tree or raw WHERE text into a SqlQueryModel, and runs previews through a
 * DataReaderDispatcher. LoadQueryModel pushes a model into the child editors. RefreshTables,
 * RefreshColumns and RefreshExpressionTypes fetch metadata asynchronously. BuildItems merges
 * fetched columns, saved select items and expressions into one QueryBuilderModel, and BindItems
 * hands that model to every child editor. BuildQueryModel writes the UI state back into the same
 * model instance before a preview or SQL generation. Most work returns early until both a
 * dispatcher (SetDataConnector) and a query model (LoadQueryModel) are set, and isLoading silences
 * previews, table-change resets and cache writes while a model is being applied.
 */
namespace Views {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    internal sealed partial class SqlQueryControl : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Set false at the start of every RefreshColumns call and set true only after both the
        /// column fetch and the expression-type fetch succeed; RunPreview copies it into the
        /// model's AreColumnAndExpressionTypesValid before querying.
        /// </summary>
        private bool areTypesValid;
        
        /// <summary>
        /// The table being edited. ApplyQueryModel builds it from the model's schema and name, and
        /// OnTableSelected replaces it with the browser selection. While it is null, AutoPreview
        /// only clears the result panel.
        /// </summary>
        private Morph.CSContracts.DataConnectors.DbTable table;
        
        /// <summary>
        /// Created, cancelled and disposed only by SetDataConnector. It is null when no connector
        /// is set or when the constructor threw, and nearly every fetch, preview and build path
        /// returns early in that case.
        /// </summary>
        private Morph.DataDrivers.Database.DataReaderDispatcher dispatcher;
        
        /// <summary>
        /// Together with connectorFlag, the table schema and the table name, this forms the key
        /// under which itemCache stores and restores items; an empty name turns off
        /// StoreItemsInCache.
        /// </summary>
        private string connectorName;
        
        private bool connectorFlag;
        
        /// <summary>
        /// One shared instance: BuildQueryModel mutates it in place and returns it, so anything
        /// holding the reference sees every rebuild.
        /// </summary>
        private Morph.CSContracts.Queries.SqlQueryModel queryModel;
        
        /// <summary>
        /// Replaced with a new instance on every BuildItems call. The PropertyChanged handler is
        /// moved from the old instance to the new one, so only the current model can trigger
        /// expression previews.
        /// </summary>
        private QueryBuilderModel items;
        
        private System.Collections.Generic.List<Morph.CSContracts.DataConnectors.DbTable> tables;
        
        private System.Collections.Generic.List<Morph.CSContracts.DataConnectors.DbColumn> columns;
        
        /// <summary>
        /// Maps expression name to the type reported by the dispatcher; BuildItems reads it to type
        /// expression items, and missing names leave the item's type unset.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Morph.CSContracts.DbColumnType> expressionTypes;
        
        /// <summary>
        /// True only while ApplyQueryModel runs its synchronous part, so table-selection, distinct,
        /// limit and column-edit handlers skip their previews and resets, and nothing is cached.
        /// </summary>
        private bool isLoading;
        
        /// <summary>
        /// Set by the show-values handlers just before ShowDistinctValues, which reads it together
        /// with the fetch and cancel helpers below.
        /// </summary>
        private Morph.Queries.QueryBuilderItem selectedItem;

        private QueryItemCache itemCache = new QueryItemCache();
        
        /// <summary>
        /// Starts with the expression panel hidden (AutoPreviewCheck off) and row limiting on. Any
        /// failure is routed to ErrorRaised instead of escaping the constructor.
        /// </summary>
        public SqlQueryControl() {
            try {
                this.InitializeComponent();
                this.AutoPreviewCheck.IsChecked = new System.Nullable<bool>(false);
                this.LimitRowsCheck.IsChecked = new System.Nullable<bool>(true);
                // The column editor calls this after its own edits. Passing false for
                // autoSelectAll skips the auto-select decision and no preview is triggered by
                // binding, and false for forceRefresh keeps the existing column list on screen
                // while refetching; the explicit AutoPreview then runs once.
                this.ColumnEditor.SetRefreshAction(new System.Action(() => {
                    this.RefreshColumns(new System.Nullable<bool>(false), false);
                    this.AutoPreview();
                    return;
                }));
                // GetConditionType casts the selected index straight to QueryConditionType, so
                // these options must stay in the same order as the enum values they stand for.
                this.ConditionTypeSelector.SetOptions(new string[] {
                            "Rows",
                            "Conditions"});
                // Registering these three panels lets columns, result cells and expressions be
                // dragged into the condition editor.
                this.ConditionEditor.RegisterDragSource(this.ColumnEditor);
                this.ConditionEditor.RegisterDragSource(this.ResultPanel);
                this.ConditionEditor.RegisterDragSource(this.ExpressionPanel);
                // Sets initial visibility and enablement before any connector or model has been
                // supplied.
                this.UpdateControlStates();
            }
            catch (System.Exception e)
            {
                this.ReportException(e, null);
            }
        }
        
        public bool GetAreTypesValid() {
            return this.areTypesValid;
        }
        
        private void SetAreTypesValid(bool e) {
            this.areTypesValid = e;
        }
        
        /// <summary>
        /// Only an expression change on an item triggers a preview here; every other property name
        /// is ignored.
        /// </summary>
        private void OnItemsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if ((e.PropertyName == "QueryBuilderItem.Expression")) {
                this.AutoPreview();
            }
        }
        
        /// <summary>
        /// Copies the UI into queryModel and returns it. If the model, items or dispatcher is
        /// missing, it returns the model unchanged, which may be null. forPreview caps the row
        /// count at the preview size and never asks for all rows.
        /// </summary>
        public Morph.CSContracts.Queries.SqlQueryModel BuildQueryModel(bool forPreview) {
            if (((this.queryModel != null) 
                        && ((this.items != null) 
                        && (this.dispatcher != null)))) {
                // Empty strings rather than null are stored when no table is chosen.
                this.queryModel.Schema = ((this.table != null) ? this.table.Schema : string.Empty);
                this.queryModel.TableName = ((this.table != null) ? this.table.Name : string.Empty);
                // SelectItems is rebuilt from the included items in the order of items, which
                // BuildItems sorts by ModelOrdinal, so the column order on screen becomes the
                // SELECT order.
                this.queryModel.SelectItems.Clear();
                foreach (Morph.Queries.QueryBuilderItem item in this.items) {
                    if (item.IsIncluded) {
                        this.queryModel.SelectItems.Add(new Morph.CSContracts.Queries.SqlSelectItem(item.Type, item.Name, item.ColumnWidth, item.SortOrder, item.ColumnType));
                    }
                }
                this.queryModel.ConditionType = this.GetConditionType();
                // Exactly one form of the condition is kept: in Sql mode the WHERE text is stored
                // and the tree is reset to empty, while in the other mode the tree is stored and
                // Where is cleared.
                if ((this.queryModel.ConditionType == Morph.CSContracts.QueryConditionType.Sql)) {
                    // Strips leading SELECT words so only the condition text is saved.
                    this.NormalizeWhereText();
                    this.queryModel.Where = this.WhereEditor.GetText();
                    this.queryModel.ConditionTree = new Morph.CSContracts.Conditions.ConditionTree();
                } else {
                    this.queryModel.ConditionTree = this.ConditionEditor.GetConditionTree();
                    this.queryModel.Where = string.Empty;
                }
                this.queryModel.PreviewRows = this.GetPreviewRowCount();
                // GetRowLimit().Value is read below, so an empty limit box is filled with 100
                // first to keep .Value from throwing on null.
                if ((this.GetRowLimit() == null)) {
                    this.SetRowLimit(new System.Nullable<int>(100));
                }
                // Preview rows example: preview count 1000 with limit 100 gives Rows 100, limit
                // 5000 gives 1000, and limiting switched off gives 1000. SelectAllRows is then
                // forced false, so a preview never requests every row.
                if (forPreview) {
                    if (this.GetSelectAllRows()) {
                        this.queryModel.Rows = this.queryModel.PreviewRows;
                    } else {
                        this.queryModel.Rows = ((this.GetRowLimit().Value < this.queryModel.PreviewRows) 
                                    ? this.GetRowLimit().Value : this.queryModel.PreviewRows);
                    }
                    this.queryModel.SelectAllRows = false;
                } else {
                    // For a real query the checkbox decides. Rows is only overwritten when
                    // limiting is on, so with all rows selected it keeps its previous value.
                    this.queryModel.SelectAllRows = this.GetSelectAllRows();
                    if (!this.GetSelectAllRows()) {
                        this.queryModel.Rows = this.GetRowLimit().Value;
                    }
                }
                this.queryModel.UseDistinct = this.DistinctCheck.IsChecked.Value;
            }
            return this.queryModel;
        }
        
        /// <summary>
        /// Replaces the model reference and pushes it into the UI; the control keeps and mutates
        /// this instance from then on.
        /// </summary>
        public void LoadQueryModel(Morph.CSContracts.Queries.SqlQueryModel e) {
            this.queryModel = e;
            this.ApplyQueryModel();
        }
        
        /// <summary>
        /// Pushes queryModel into every child editor inside a CellFormatter BeginUpdate/EndUpdate
        /// bracket that is given RaiseConditionsChanged. RefreshTables and RefreshColumns are async
        /// void, so they return at their first await. The rest of this method, including resetting
        /// isLoading, runs before their fetched data arrives.
        /// </summary>
        private void ApplyQueryModel() {
            if ((this.queryModel == null)) {
                return;
            }
            CellFormatter.BeginUpdate(this.MainGrid.Children, new System.Action<System.EventArgs>(this.RaiseConditionsChanged), new string[0]);
            this.isLoading = true;
            // The table comes from the model, not the browser, so columns are fetched for the
            // saved table even before the table list has loaded.
            this.table = new Morph.CSContracts.DataConnectors.DbTable(this.queryModel.Schema, this.queryModel.TableName);
            this.RefreshTables(false);
            // A null autoSelectAll lets RefreshColumns decide whether to preview after binding,
            // and true for forceRefresh clears the column editor first.
            this.RefreshColumns(default(System.Nullable<bool>), true);
            this.SetConditionType(this.queryModel.ConditionType);
            this.WhereEditor.SetText(this.queryModel.Where);
            this.ConditionEditor.SetQueryModel(this.queryModel);
            this.ConditionEditor.SetConditionTree(this.queryModel.ConditionTree);
            this.ConditionEditor.SetTable(this.table);
            this.ResultPanel.SetTable(this.table);
            this.SetPreviewRowCount(this.queryModel.PreviewRows);
            this.SetSelectAllRows(this.queryModel.SelectAllRows);
            this.SetRowLimit(new System.Nullable<int>(this.queryModel.Rows));
            this.DistinctCheck.IsChecked = new System.Nullable<bool>(this.queryModel.UseDistinct);
            this.ExpressionPanel.SetTable(this.table);
            this.ExpressionPanel.SetExpressions(this.queryModel.Expressions);
            // Turns the checkbox on exactly when the model has expressions, and
            // SetAutoPreviewChecked uses that state to show or hide the expression panel and its
            // buttons.
            this.SetAutoPreviewChecked(!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.queryModel.Expressions));
            // Builds items from whatever columns are held right now, which may still be empty or
            // stale because the column fetch is pending, and previews; RefreshColumns rebuilds
            // again once the fetch completes.
            this.RebuildItems(true);
            if ((this.queryModel.ConditionType == Morph.CSContracts.QueryConditionType.Xml)) {
                this.ConditionEditor.RefreshConditions();
            }
            this.isLoading = false;
            CellFormatter.EndUpdate(this.MainGrid.Children, new System.Action<System.EventArgs>(this.RaiseConditionsChanged), new string[0]);
        }
        
        /// <summary>
        /// Rebuilds the item model and then distributes it; preview decides whether AutoPreview
        /// runs afterwards.
        /// </summary>
        private void RebuildItems(bool preview) {
            this.BuildItems();
            this.BindItems(preview);
        }
        
        /// <summary>
        /// Gives the same items instance to all four child editors, so a change made in one is seen
        /// by the others, then caches it for the current connector and table.
        /// </summary>
        private void BindItems(bool preview) {
            this.ColumnEditor.SetItems(this.items);
            this.ColumnEditor.RefreshView();
            this.ExpressionPanel.SetItems(this.items);
            this.ResultPanel.SetQueryBuilder(this.items);
            this.ConditionEditor.SetItems(this.items);
            this.StoreItemsInCache();
            if (preview) {
                this.AutoPreview();
            }
        }
        
        /// <summary>
        /// Swaps the data source. The old dispatcher is cancelled if busy and then disposed, and a
        /// new one is created from the connector. A constructor failure leaves it null without
        /// reporting. Every child editor receives the same dispatcher, possibly null. The table
        /// list, columns and items are reloaded only when refresh is true and a dispatcher exists;
        /// otherwise the table list is cleared.
        /// </summary>
        public void SetDataConnector(Morph.CSContracts.DataConnectors.DbDataConnectorBase e, bool v, bool refresh) {
            if ((e != null)) {
                this.connectorName = e.Name;
                this.connectorFlag = v;
            } else {
                this.connectorName = string.Empty;
                this.connectorFlag = false;
            }
            // Running operations are cancelled before disposal so they end before the dispatcher
            // goes away.
            if (((this.dispatcher != null) 
                        && this.dispatcher.IsAsyncOperationInProgress())) {
                this.dispatcher.CancelAll();
            }
            if ((this.dispatcher != null)) {
                this.dispatcher.Dispose();
            }
            // Results from the previous connection are cleared whatever the new connector turns
            // out to be.
            this.ResultPanel.ResetDataset();
            if ((e == null)) {
                this.dispatcher = null;
            } else {
                try {
                    this.dispatcher = new Morph.DataDrivers.Database.DataReaderDispatcher(e);
                }
                catch (System.Exception) {
                    this.dispatcher = null;
                }
            }
            this.ColumnEditor.SetDispatcher(this.dispatcher);
            this.ExpressionPanel.SetDispatcher(this.dispatcher);
            this.ConditionEditor.SetDispatcher(this.dispatcher);
            this.ResultPanel.SetReaderDispatcher(this.dispatcher);
            if (((this.dispatcher != null) 
                        && refresh)) {
                this.RefreshTables(false);
                // False for autoSelectAll skips the select-all check; the following
                // RebuildItems(true) does the preview instead.
                this.RefreshColumns(new System.Nullable<bool>(false), true);
                this.RebuildItems(true);
            } else {
                this.tables = null;
                this.TableBrowser.Clear();
            }
        }
        
        /// <summary>
        /// Reloads the browser's table list. The table named in the model is reselected when the
        /// list loads. Cancellation ends silently, and other errors become a status message with an
        /// empty list. UpdateControlStates runs in the finally block on every outcome.
        /// </summary>
        private async void RefreshTables(bool refreshColumns) {
            if (((this.dispatcher == null) 
                        || (this.queryModel == null))) {
                return;
            }
            // The table to reselect comes from the model; it is null when the model names no
            // table.
            Morph.CSContracts.DataConnectors.DbTable selectedTable = ((string.IsNullOrEmpty(this.queryModel.TableName) == false) 
                        ? new Morph.CSContracts.DataConnectors.DbTable(this.queryModel.Schema, this.queryModel.TableName) : null);
            try {
                try {
                    // Cancels an earlier table fetch still in flight. If that call ends in
                    // OperationCanceledException, the catch below ignores it, so only the newer
                    // call updates the browser.
                    if (((this.dispatcher != null) 
                                && (this.dispatcher.IsGetTablesInProgress() == true))) {
                        this.dispatcher.CancelGetTablesAndViews(false);
                    }
                    this.LoadingIndicator.Start();
                    this.TableBrowser.Clear();
                    // The list is dropped before awaiting, so nothing reads the previous
                    // connection's tables during the fetch.
                    this.tables = null;
                    this.tables = await this.dispatcher.GetTablesAndViewsAsync();
                    this.LoadingIndicator.Stop();
                    // refreshColumns is passed on as the preview flag for the rebuild.
                    this.RebuildItems(refreshColumns);
                    // The selection handler is detached around LoadTables, so selection changes
                    // raised while the list is filled do not reach OnTableSelected, which would
                    // clear the select items and refetch columns.
                    this.TableBrowser.SelectedTableChanged -= new System.EventHandler(this.OnTableSelected);
                    this.TableBrowser.LoadTables(this.connectorName, this.connectorFlag, this.tables, selectedTable);
                    this.TableBrowser.SelectedTableChanged += new System.EventHandler(this.OnTableSelected);
                    this.RaiseAfterRefresh();
                }
                catch (System.OperationCanceledException) {
                }
                catch (System.Exception ex) {
                    // On failure the browser still gets an empty list with the same selection, so
                    // it stays usable and shows the chosen table.
                    this.RaiseStatusText(StringTable.GetString(-891146586) + ex.Message);
                    this.LoadingIndicator.Stop();
                    this.TableBrowser.SelectedTableChanged -= new System.EventHandler(this.OnTableSelected);
                    this.TableBrowser.LoadTables(this.connectorName, this.connectorFlag, new System.Collections.Generic.List<Morph.CSContracts.DataConnectors.DbTable>(), selectedTable);
                    this.TableBrowser.SelectedTableChanged += new System.EventHandler(this.OnTableSelected);
                }
            }
            finally {
                this.UpdateControlStates();
            }
        }
        
        /// <summary>
        /// Fetches columns, then expression types, for the current table, rebuilds and binds items,
        /// and refreshes conditions in Xml mode. autoSelectAll true or false is used as given. When
        /// it is null, the method decides from the model and the fetched types. If there is no
        /// model, dispatcher or table name, it returns early and areTypesValid stays false.
        /// </summary>
        private async void RefreshColumns(System.Nullable<bool> autoSelectAll, bool forceRefresh) {
            this.SetAreTypesValid(false);
            if (((this.queryModel == null) 
                        || ((this.dispatcher == null) 
                        || ((this.table == null) 
                        || (string.IsNullOrEmpty(this.table.Name) == true))))) {
                return;
            }
            // Both collections are reset to empty before fetching, so a rebuild during the fetch
            // sees no columns and no expression types.
            this.columns = new System.Collections.Generic.List<Morph.CSContracts.DataConnectors.DbColumn>();
            this.expressionTypes = new System.Collections.Generic.Dictionary<string, Morph.CSContracts.DbColumnType>();
            try {
                // Pending column and expression-type fetches are cancelled so an older result
                // cannot overwrite this one.
                if ((this.dispatcher.IsGetColumnsInProgress() == true)) {
                    this.dispatcher.CancelGetColumns(false);
                }
                if ((this.dispatcher.IsGetExpressionTypesInProgress() == true)) {
                    this.dispatcher.CancelGetExpressionTypes(false);
                }
                if (forceRefresh) {
                    this.ColumnEditor.ClearColumns();
                }
                this.ColumnEditor.ShowLoading();
                this.ConditionEditor.BeginRefresh();
                // The two fetches run one after the other. The expression types are requested with
                // the whole query model and the application parameters.
                this.columns = await this.dispatcher.GetColumnsAsync(this.table);
                this.ExpressionPanel.SetColumns(this.columns);
                this.expressionTypes = await this.dispatcher.GetExpressionTypesAsync(this.queryModel, AppContext.GetInstance().Parameters);
                // Resolves the null case. The flag is true when the model selects no columns and
                // the table returned some; for example, a new model on a five-column table gives
                // true. In Xml mode it also becomes true if a saved column's type differs from its
                // fetched type, or if a condition-tree expression column's stored type differs
                // from the fetched expression type.
                if ((autoSelectAll.HasValue == false)) {
                    autoSelectAll = ((this.queryModel.SelectItems.Columns.Count == 0) 
                                && (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.columns) == false));
                    if ((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Xml)) {
                        if (((autoSelectAll == false) 
                                    && (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.columns) == false))) {
                            foreach (Morph.CSContracts.DataConnectors.DbColumn column in this.columns) {
                                Morph.CSContracts.Queries.SqlSelectItem selectItem = this.queryModel.SelectItems.FindColumn(column.Name);
                                if (((selectItem != null) 
                                            && (selectItem.ColumnType != column.DataType))) {
                                    autoSelectAll = true;
                                    break;
                                }
                            }
                        }
                        if (((autoSelectAll == false) 
                                    && (Morph.CSContracts.Util.CollectionUtil.IsDictionaryNullOrEmpty(this.expressionTypes) == false))) {
                            foreach (System.Collections.Generic.KeyValuePair<string, Morph.CSContracts.DbColumnType> pair in this.expressionTypes) {
                                Morph.CSContracts.Conditions.ConditionColumn conditionColumn = this.queryModel.ConditionTree.GetAllTokens()
                                            .Where(token => token.Column.IsExpression && token.Column.Name == pair.Key)
                                            .Select(token => token.Column)
                                            .FirstOrDefault();
                                if (((conditionColumn != null) 
                                            && (conditionColumn.Type != pair.Value))) {
                                    autoSelectAll = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                // The resolved flag is used only as BindItems' preview argument, so it decides
                // whether an automatic preview runs once items are bound. areTypesValid is set
                // before binding, so that preview reports the types as valid.
                this.BuildItems();
                this.SetAreTypesValid(true);
                this.BindItems(autoSelectAll.Value);
                // This check reads the model's ConditionType, not the selector.
                if ((this.queryModel.ConditionType == Morph.CSContracts.QueryConditionType.Xml)) {
                    this.ConditionEditor.RefreshConditions();
                }
                this.ColumnEditor.HideLoading();
                this.ConditionEditor.EndRefresh();
                this.RaiseAfterRefresh();
            }
            catch (System.OperationCanceledException) {
            }
            catch (System.Exception ex) {
                this.ColumnEditor.HideLoading();
                this.ConditionEditor.EndRefresh();
                this.RaiseStatusText(StringTable.GetString(-891146527) + ex.Message);
                this.RebuildItems(autoSelectAll.GetValueOrDefault());
            }
        }
        
        /// <summary>
        /// Refetches only the expression types after an expression is added, edited or deleted.
        /// Columns are kept, and items are rebuilt with a preview. On failure the types are
        /// emptied, so expression items lose their column type, and items are rebuilt anyway.
        /// </summary>
        private async void RefreshExpressionTypes() {
            if (((this.queryModel == null) 
                        || ((this.dispatcher == null) 
                        || ((this.table == null) 
                        || (string.IsNullOrEmpty(this.table.Name) == true))))) {
                return;
            }
            try {
                if ((this.dispatcher.IsGetExpressionTypesInProgress() == true)) {
                    this.dispatcher.CancelGetExpressionTypes(false);
                }
                this.ConditionEditor.BeginRefresh();
                this.expressionTypes = await this.dispatcher.GetExpressionTypesAsync(this.queryModel, AppContext.GetInstance().Parameters);
                this.RebuildItems(true);
                if ((this.queryModel.ConditionType == Morph.CSContracts.QueryConditionType.Xml)) {
                    this.ConditionEditor.RefreshConditions();
                }
                this.ConditionEditor.EndRefresh();
                this.RaiseAfterRefresh();
            }
            catch (System.OperationCanceledException) {
            }
            catch (System.Exception ex) {
                this.ColumnEditor.HideLoading();
                this.ConditionEditor.EndRefresh();
                this.RaiseStatusText(StringTable.GetString(-891146594) + ex.Message);
                this.expressionTypes = new System.Collections.Generic.Dictionary<string, Morph.CSContracts.DbColumnType>();
                this.RebuildItems(true);
            }
        }
        
        /// <summary>
        /// Rebuilds the model for preview even when no preview follows. Whether it runs is read
        /// from the model's AutoPreview property, which BuildQueryModel never writes, not from
        /// AutoPreviewCheck.
        /// </summary>
        private void AutoPreview() {
            if ((this.table == null)) {
                this.ResultPanel.ResetDataset();
                return;
            }
            this.BuildQueryModel(true);
            if (((this.queryModel != null) 
                        && this.queryModel.AutoPreview)) {
                this.RunPreview();
            }
        }
        
        /// <summary>
        /// An explicit preview. It validates the row limit, applies pending condition edits, and
        /// then runs the query whatever the model's AutoPreview setting.
        /// </summary>
        public void TryPreview() {
            if (!this.ValidateForPreview()) {
                return;
            }
            this.BuildQueryModel(true);
            if ((this.queryModel != null)) {
                this.RunPreview();
            }
        }
        
        /// <summary>
        /// Runs the current model as a preview query. Any earlier query is cancelled first, so only
        /// the latest preview fills the panel. A cancelled run returns silently; CancelRunningQuery
        /// hides the overlay and raises PreviewFinished itself. Any other error is shown in the
        /// result panel's search text.
        /// </summary>
        private async void RunPreview() {
            if (((this.dispatcher == null) 
                        || (this.queryModel == null))) {
                return;
            }
            try {
                this.ResultPanel.ShowOverlay();
                if ((this.dispatcher != null)) {
                    this.dispatcher.CancelRunQuery();
                }
                this.RaisePreviewStarted(System.EventArgs.Empty);
                Morph.FSContracts.Dataset result = null;
                // With no select items no query is sent; a null dataset is shown and the count
                // label is cleared.
                if (System.Linq.Enumerable.Any(this.queryModel.SelectItems)) {
                    this.queryModel.AreColumnAndExpressionTypesValid = this.GetAreTypesValid();
                    result = (await this.dispatcher.RunQueryAsync(new Morph.CSContracts.Queries.Query(this.queryModel), AppContext.GetInstance().Parameters)).Dataset;
                }
                this.SetResultDataset(result);
                this.ResultPanel.HideOverlay();
                if ((result != null)) {
                    // The label shows the row count and a localized suffix in parentheses; for
                    // example, 250 rows gives "(250" followed by the suffix and ")".
                    this.ResultCountLabel.Text = Morph.CSContracts.Util.StringUtil.InParentheses((result.Length.ToString() + StringTable.GetString(-891146516)));
                }
                else {
                    this.ResultCountLabel.Text = string.Empty;
                }
                this.RaisePreviewFinished(System.EventArgs.Empty);
            }
            catch (System.OperationCanceledException) {
            }
            catch (System.Exception ex) {
                this.ResultPanel.HideOverlay();
                this.ResultPanel.ResetDataset();
                this.ResultPanel.SetSearchText(ex.Message);
                this.SetResultDataset(null);
                this.ResultCountLabel.Text = string.Empty;
                this.RaisePreviewFinished(System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Stops only the preview query and clears results; PreviewFinished is raised here because
        /// the cancelled RunPreview raises nothing.
        /// </summary>
        public void CancelRunningQuery() {
            if ((this.dispatcher == null)) {
                return;
            }
            this.dispatcher.CancelRunQuery();
            this.ResultPanel.HideOverlay();
            this.ResultPanel.ResetDataset();
            this.RaisePreviewFinished(System.EventArgs.Empty);
        }
        
        public void CancelAllOperations() {
            if ((this.dispatcher == null)) {
                return;
            }
            this.dispatcher.CancelAll();
        }
        
        /// <summary>
        /// Merges three sources into one list: the fetched table columns, saved column selections
        /// not found among them, and every model expression. Keys are (name, isExpression), so a
        /// column and an expression may share a name. Two expressions with the same name would make
        /// Dictionary.Add throw. Columns and placeholders share one ordinal sequence from 1, and
        /// expressions restart at 1.
        /// </summary>
        private void BuildItems() {
            if (((this.dispatcher == null) 
                        || (this.queryModel == null))) {
                this.items = new QueryBuilderModel();
                return;
            }
            int ordinal;
            System.Collections.Generic.Dictionary<System.Tuple<string, bool>, Morph.Queries.QueryBuilderItem> itemsByKey = new System.Collections.Generic.Dictionary<System.Tuple<string, bool>, Morph.Queries.QueryBuilderItem>();
            ordinal = 1;
            Morph.CSContracts.Queries.SqlSelectItem selectItem;
            if ((this.columns != null)) {
                foreach (Morph.CSContracts.DataConnectors.DbColumn column in this.columns) {
                    Morph.Queries.QueryBuilderItem item = new Morph.Queries.QueryBuilderItem();
                    item.Name = column.Name;
                    item.ColumnType = column.DataType;
                    item.ColumnNativeType = column.NativeType;
                    item.Ordinal = ordinal++;
                    selectItem = this.queryModel.SelectItems.FindColumn(column.Name);
                    // A column the model selects is included at its SelectItems index, with its
                    // sort order and width. If the model selects other things, the column is
                    // excluded. If the model selects nothing, every column is included in table
                    // order; for example, columns A, B, C get ModelOrdinal 1, 2, 3.
                    if ((selectItem != null)) {
                        item.ModelOrdinal = this.queryModel.SelectItems.IndexOf(selectItem);
                        item.IsIncluded = true;
                        item.SortOrder = selectItem.SortOrder;
                        item.ColumnWidth = selectItem.ColumnWidth;
                    } else if ((this.queryModel.SelectItems.Count > 0)) {
                        item.IsIncluded = false;
                    } else {
                        item.ModelOrdinal = item.Ordinal;
                        item.IsIncluded = true;
                    }
                    itemsByKey.Add(new System.Tuple<string, bool>(item.Name, false), item);
                }
            }
            Morph.CSContracts.Queries.SqlSelectItem expressionItem;
            // Saved columns that the table no longer reports get placeholder items that stay
            // included, so the selection survives. IsMissing is false only while columns is null
            // and a column fetch is still running; for example, right after a table switch.
            foreach (Morph.CSContracts.Queries.SqlSelectItem columnItem in this.queryModel.SelectItems.Columns) {
                if (!itemsByKey.ContainsKey(new System.Tuple<string, bool>(columnItem.Name, false))) {
                    Morph.Queries.QueryBuilderItem missing = new Morph.Queries.QueryBuilderItem();
                    missing.Name = columnItem.Name;
                    missing.ModelOrdinal = this.queryModel.SelectItems.IndexOf(columnItem);
                    missing.IsIncluded = true;
                    missing.IsMissing = ((this.columns != null) 
                                || (this.dispatcher.IsGetColumnsInProgress() == false));
                    missing.Ordinal = ordinal++;
                    missing.SortOrder = columnItem.SortOrder;
                    missing.ColumnWidth = columnItem.ColumnWidth;
                    itemsByKey.Add(new System.Tuple<string, bool>(missing.Name, false), missing);
                }
            }
            ordinal = 1;
            // Every model expression becomes an item. It is included only if a select item names
            // it, and it is typed only when expressionTypes has an entry for its name.
            foreach (Morph.CSContracts.Queries.SqlExpression expression in this.queryModel.Expressions) {
                Morph.Queries.QueryBuilderItem item;
                expressionItem = this.queryModel.SelectItems.FindExpression(expression.Name);
                item = new Morph.Queries.QueryBuilderItem();
                item.Name = expression.Name;
                item.Type = Morph.CSContracts.SqlSelectItemType.Expression;
                item.Expression = expression.Expression;
                item.Ordinal = ordinal++;
                if (((this.expressionTypes != null) 
                            && this.expressionTypes.ContainsKey(item.Name))) {
                    item.ColumnType = this.expressionTypes[item.Name];
                }
                if ((expressionItem != null)) {
                    item.ModelOrdinal = this.queryModel.SelectItems.IndexOf(expressionItem);
                    item.IsIncluded = true;
                    item.SortOrder = expressionItem.SortOrder;
                    item.ColumnWidth = expressionItem.ColumnWidth;
                } else {
                    item.IsIncluded = false;
                }
                itemsByKey.Add(new System.Tuple<string, bool>(item.Name, true), item);
            }
            // Detaches from the old model, so a discarded model cannot trigger previews.
            if ((this.items != null)) {
                this.items.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnItemsPropertyChanged);
            }
            // OrderBy is stable, so items with equal ModelOrdinal keep the order in which
            // itemsByKey.Values enumerates them.
            this.items = new QueryBuilderModel(from e in itemsByKey.Values
                    orderby e.ModelOrdinal
                    select e);
            this.items.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnItemsPropertyChanged);
        }
        
        /// <summary>
        /// Remove any initial SELECT text from the current text in the new query text editing control
        /// </summary>
        public void NormalizeWhereText() {
            // Trimmed first, so leading whitespace does not hide a SELECT word.
            string e = this.WhereEditor.GetText().Trim();
            if (Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(e, "SELECT")) {
                e = string.Empty;
            }
            // Removes repeated leading SELECT words only when each stands alone. "select  select a
            // = 1" becomes "a = 1", while "SELECTED = 1" is kept because its seventh character is
            // not whitespace.
            while (e.StartsWith("SELECT", System.StringComparison.InvariantCultureIgnoreCase) 
                        && ((e.Length == 6) || char.IsWhiteSpace(e[6]))) {
                e = e.Substring(6).Trim();
            }
            this.WhereEditor.SetText(e);
        }
        
        /// <summary>
        /// Update the UI
        /// </summary>
        public void UpdateControlStates() {
            // The column editor, column dock and bottom grid are shown only while the browser has
            // a selected table. ApplyButton follows ExpressionPanel.CanEdit and ShowSqlButton
            // follows CanDelete.
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.GetSelectedTable() != null), this.ColumnEditor, this.ColumnsDock, this.BottomGrid);
            this.ApplyButton.IsEnabled = this.ExpressionPanel.CanEdit();
            this.ShowSqlButton.IsEnabled = this.ExpressionPanel.CanDelete();
            // The row limit box and slider are visible only while row limiting is checked.
            Morph.CSContracts.Util.WpfUtil.SetVisibility((bool)this.LimitRowsCheck.IsChecked, this.RowLimitBox, this.RowLimitSliderControl);
            this.ConditionEditor.UpdateState();
        }
        
        /// <summary>
        /// Before executing query, ensure all changes are applied to the control fields
        /// </summary>
        public bool ValidateForPreview() {
            // The limit box is validated, with "1" passed, only when rows are limited. In Xml mode
            // pending condition edits are applied as a side effect, so the following
            // BuildQueryModel reads them.
            if (((this.GetSelectAllRows() == false) 
                        && (this.RowLimitBox.Validate("1", null) == false))) {
                return false;
            }
            if ((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Xml)) {
                this.ConditionEditor.ApplyChanges();
            }
            return true;
        }
        
        public void ClearResults() {
            // Only moves the result panel's selection to its first column; the dataset itself is
            // not removed.
            this.ResultPanel.SelectFirstColumn();
        }
        
        /// <summary>
        /// Generate a SQL query and display it in a new window
        /// </summary>
        public void ShowGeneratedSql() {
            string e;
            // Formatted SQL is shown in a dialog owned by the enclosing window; nothing is shown
            // when generation fails.
            if (this.TryGenerateSql(out e, true)) {
                SqlDialogHelper.ShowText(e, "SQL", false, Morph.CSContracts.Util.WpfUtil.FindParentByType<System.Windows.Window>(this));
            }
        }
        
        private bool TryRestoreCachedItems() {
            if ((this.table != null)) {
                // Looks items up by connector name, flag, schema and table; a null result means
                // nothing was cached, and the method then returns false.
                this.items = this.itemCache.Load(this.connectorName, this.connectorFlag, this.table.Schema, this.table.Name);
                return (this.items != null);
            }
            return false;
        }
        
        private void StoreItemsInCache() {
            // Nothing is cached while a model is loading or without a connector name and table, so
            // a half-applied model never overwrites a cache entry.
            if (((this.isLoading == false) 
                        && (string.IsNullOrEmpty(this.connectorName) == false) 
                        && (this.table != null))) {
                this.itemCache.Store(this.connectorName, this.connectorFlag, this.table.Schema, this.table.Name, this.items);
            }
        }
        
        /// <summary>
        /// Fires when the user picks a table. The table reference is updated in the child panels.
        /// Outside loading, the model's select items are cleared so the new table starts fresh.
        /// Cached items for the table are restored if present, otherwise items are rebuilt. A
        /// forced column fetch with autoSelectAll true always follows, so a preview runs once it
        /// completes.
        /// </summary>
        private void OnTableSelected(object sender, System.EventArgs e) {
            try {
                this.UpdateControlStates();
                this.table = this.GetSelectedTable();
                this.ExpressionPanel.SetTable(this.table);
                this.ConditionEditor.SetTable(this.table);
                this.ResultPanel.SetTable(this.table);
                if ((this.isLoading == false)) {
                    this.columns = null;
                    // Clearing here makes BuildItems include every column of the new table,
                    // because an empty selection selects all.
                    this.queryModel.SelectItems.Clear();
                    if ((this.TryRestoreCachedItems() == false)) {
                        this.RebuildItems(true);
                    }
                }
                this.RefreshColumns(new System.Nullable<bool>(true), true);
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnRefreshClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                this.RefreshAll();
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnAddExpressionClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                if (this.ExpressionPanel.AddExpression()) {
                    this.RefreshExpressionTypes();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnEditExpressionClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                // The name is captured before the edit, so a rename can be followed through the
                // conditions and select items.
                string oldName = this.ExpressionPanel.GetSelectedExpression().Name;
                if (this.ExpressionPanel.EditExpression()) {
                    string newName = this.ExpressionPanel.GetSelectedExpression().Name;
                    // On a rename, condition references (Xml mode only) and select items are moved
                    // to the new name before the types are refetched; otherwise BuildItems would
                    // leave the renamed expression excluded.
                    if ((newName != oldName)) {
                        if ((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Xml)) {
                            this.ConditionEditor.RenameExpression(oldName, newName);
                        }
                        this.queryModel.SelectItems.RenameExpression(oldName, newName);
                    }
                    this.RefreshExpressionTypes();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnDeleteExpressionClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                if (this.ExpressionPanel.DeleteExpression()) {
                    this.RefreshExpressionTypes();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        /// <summary>
        /// The item handler is detached for the length of a column edit, so each expression change
        /// made during it does not trigger its own preview.
        /// </summary>
        private void OnColumnsEditStarting(object sender, System.EventArgs e) {
            if ((this.items != null)) {
                this.items.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnItemsPropertyChanged);
            }
        }
        
        /// <summary>
        /// Reattaches the handler and previews once for the whole edit, unless a model is loading.
        /// </summary>
        private void OnColumnsEditFinished(object sender, System.EventArgs e) {
            if ((this.items != null)) {
                this.items.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnItemsPropertyChanged);
            }
            if ((this.isLoading == false)) {
                this.AutoPreview();
            }
        }
        
        private void OnChildStatusChanged(object sender, ConnectorErrorEventArgs e) {
            this.RaiseStatus(e);
        }
        
        private void OnColumnAddCondition(object sender, ConnectorSelectedEventArgs e) {
            try {
                Morph.Queries.QueryBuilderItem item = ((Morph.Queries.QueryBuilderItem)(e.GetItem()));
                this.ConditionEditor.AddCondition(item);
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnColumnShowValues(object sender, ConnectorSelectedEventArgs e) {
            try {
                this.selectedItem = ((Morph.Queries.QueryBuilderItem)(e.GetItem()));
                this.ShowDistinctValues();
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnColumnEditorError(object sender, ErrorEventArgs e) {
            this.RaiseError(e);
        }
        
        private void OnPreviewRequested(object sender, System.EventArgs e) {
            this.AutoPreview();
        }
        
        private void OnColumnDragStarted(object sender, System.EventArgs e) {
            try {
                if ((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Xml)) {
                    this.ConditionEditor.ShowDropTargets();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnColumnDragFinished(object sender, System.EventArgs e) {
            try {
                if ((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Xml)) {
                    this.ConditionEditor.HideDropTargets();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnAutoPreviewToggled(object sender, System.Windows.RoutedEventArgs e) {
            this.SetAutoPreviewChecked((bool)this.AutoPreviewCheck.IsChecked);
        }
        
        private void OnExpressionsChanged(object sender, System.EventArgs e) {
            this.UpdateControlStates();
        }
        
        private void OnExpressionSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.UpdateControlStates();
        }
        
        /// <summary>
        /// Starts a drag whenever the mouse moves with an expression selected. The data object
        /// carries the expression text in parentheses for text drops and a ConditionColumn for the
        /// condition editor. DoDragDrop blocks until the drop ends, so drop targets are shown in
        /// Xml mode only for that span.
        /// </summary>
        private void OnExpressionMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            try {
                Morph.Queries.QueryBuilderItem item = this.ExpressionPanel.GetSelectedItem();
                if ((item != null)) {
                    System.Windows.DataObject data = new System.Windows.DataObject();
                    data.SetData(Morph.CSContracts.Util.StringUtil.InParentheses(item.Expression));
                    data.SetData(new Morph.CSContracts.Conditions.ConditionColumn(item.Name, item.Expression, item.ColumnType, null));
                    if ((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Xml)) {
                        this.ConditionEditor.ShowDropTargets();
                    }
                    System.Windows.DragDrop.DoDragDrop(this.ExpressionPanel, data, System.Windows.DragDropEffects.Move);
                    if ((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Xml)) {
                        this.ConditionEditor.HideDropTargets();
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnExpressionPanelError(object sender, ErrorEventArgs e) {
            this.RaiseError(e);
        }
        
        private void OnExpressionsApplied(object sender, System.EventArgs e) {
            try {
                this.ColumnEditor.RefreshView();
                this.AutoPreview();
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnResultDragStarted(object sender, System.EventArgs e) {
            try {
                if ((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Xml)) {
                    this.ConditionEditor.ShowDropTargets();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnResultDragFinished(object sender, System.EventArgs e) {
            try {
                if ((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Xml)) {
                    this.ConditionEditor.HideDropTargets();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnResultAddCondition(object sender, ConnectorSelectedEventArgs e) {
            try {
                Morph.Queries.QueryBuilderItem item = ((Morph.Queries.QueryBuilderItem)(e.GetItem()));
                this.ConditionEditor.AddCondition(item);
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnResultShowValues(object sender, ConnectorSelectedEventArgs e) {
            try {
                this.selectedItem = ((Morph.Queries.QueryBuilderItem)(e.GetItem()));
                this.ShowDistinctValues();
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnResultValueInclude(object sender, ItemEventArgs<System.Tuple<Morph.Queries.QueryBuilderItem,string>> e) {
            try {
                this.ConditionEditor.AddValueCondition(e.GetValue().Item1, e.GetValue().Item2, true);
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnResultValueExclude(object sender, ItemEventArgs<System.Tuple<Morph.Queries.QueryBuilderItem,string>> e) {
            try {
                this.ConditionEditor.AddValueCondition(e.GetValue().Item1, e.GetValue().Item2, false);
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnResultPanelError(object sender, ErrorEventArgs e) {
            this.RaiseError(e);
        }
        
        private void OnDistinctToggled(object sender, System.Windows.RoutedEventArgs e) {
            try {
                if ((this.isLoading == false)) {
                    this.AutoPreview();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnRowLimitSliderChanged(object sender, System.EventArgs e) {
            try {
                if ((this.RowLimitSliderControl.SelectedIndex >= 0)) {
                    // Slider notches 0 to 3 map to limits 100, 1000, 10000 and 100000; a negative
                    // index, meaning no notch, is ignored so that no feedback loop starts from
                    // OnRowLimitValueChanged.
                    this.RowLimitBox.Value = new System.Nullable<decimal>(Morph.CSContracts.Util.HelperUtil.Choose<decimal>(this.RowLimitSliderControl.SelectedIndex, new decimal[] { 100, 1000, 10000, 100000 }));
                    this.AutoPreview();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnRowLimitValueChanged(object sender, System.EventArgs e) {
            if (this.RowLimitBox.GetValueAsInt().HasValue) {
                // Moves the slider to the matching notch; a value off the list, such as 2500,
                // gives index -1, so no notch is selected.
                this.RowLimitSliderControl.SelectedIndex = new System.Collections.Generic.List<int> {
                            100,
                            1000,
                            10000,
                            100000}.IndexOf(this.RowLimitBox.GetValueAsInt().Value);
            }
        }
        
        private void OnLimitRowsToggled(object sender, System.Windows.RoutedEventArgs e) {
            try {
                this.UpdateControlStates();
                if ((this.isLoading == false)) {
                    this.AutoPreview();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnRowNumberHelpClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                ImageViewerDialog.ShowImages("Query_Source_Label", "SqlQueryControl_RowNumber_Help", 3, 730, 485);
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        /// <summary>
        /// By the time this runs, the selector already shows the new mode, so switching to Sql
        /// regenerates the WHERE text from the condition tree. The handler is detached while
        /// SetConditionType sets the index again, to avoid re-entry. Result-panel add and remove
        /// are enabled only in Xml mode.
        /// </summary>
        private void OnConditionTypeChanged(object sender, System.EventArgs e) {
            try {
                if ((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Sql)) {
                    this.UpdateWhereFromConditions();
                }
                this.ConditionTypeSelector.SelectedIndexChanged -= new System.EventHandler(this.OnConditionTypeChanged);
                this.SetConditionType(((Morph.CSContracts.QueryConditionType)(this.ConditionTypeSelector.GetSelectedIndex())));
                this.ConditionTypeSelector.SelectedIndexChanged += new System.EventHandler(this.OnConditionTypeChanged);
                this.ResultPanel.SetCanAdd((this.GetConditionType() == Morph.CSContracts.QueryConditionType.Xml));
                this.ResultPanel.SetCanRemove(this.ResultPanel.GetCanAdd());
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnConditionEditorQueryChanged(object sender, System.EventArgs e) {
            this.RaiseQueryChanged(e);
        }
        
        private void OnConditionsEdited(object sender, System.EventArgs e) {
            try {
                // A preview runs only if the condition editor reports a real change.
                if (this.ConditionEditor.IsChanged()) {
                    this.AutoPreview();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnConditionEditorError(object sender, ErrorEventArgs e) {
            this.RaiseError(e);
        }
        
        private void OnPreviewRowsChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                // Guards against selection changes raised during InitializeComponent, before the
                // other controls exist.
                if ((this.IsInitialized == false)) {
                    return;
                }
                this.AutoPreview();
                this.SetPreviewRowCount(Morph.CSContracts.Util.HelperUtil.Choose<int>(this.PreviewRowsBox.SelectedIndex, new int[] { 100, 1000, 10000, 100000 }));
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnTableBrowserError(object sender, ErrorEventArgs e) {
            this.ReportException(e.GetException(), e.GetMessage());
        }
        
        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e) {
            try {
                // Cancels and disposes only when an operation is still running.
                if (((this.dispatcher != null) 
                            && this.dispatcher.IsAsyncOperationInProgress())) {
                    this.dispatcher.CancelAll();
                    this.dispatcher.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            try {
                // Keeps the right column at its minimum width. For example, width 800, splitter 5
                // and right minimum 300 give the left column a maximum of 495; a current left
                // width of 600 needs 905, so it shrinks to 495.
                double maxWidth = System.Math.Max(0, e.NewSize.Width - this.SplitterColumn.ActualWidth - this.RightColumn.MinWidth);
                this.LeftColumn.MaxWidth = maxWidth;
                if ((e.NewSize.Width < this.LeftColumn.ActualWidth + this.SplitterColumn.ActualWidth + this.RightColumn.MinWidth)) {
                    this.LeftColumn.Width = new System.Windows.GridLength(maxWidth);
                }
                // Same rule vertically: height 600, middle row 200 and footer minimum 50 allow the
                // bottom row at most 350, and it shrinks only when the rows no longer fit.
                double maxHeight = System.Math.Max(0, e.NewSize.Height - this.MiddleRow.ActualHeight - this.FooterRow.MinHeight);
                this.BottomRow.MaxHeight = maxHeight;
                if ((e.NewSize.Height < this.BottomRow.ActualHeight + this.MiddleRow.ActualHeight + this.FooterRow.MinHeight)) {
                    this.BottomRow.Height = new System.Windows.GridLength(maxHeight);
                }
            }
            catch (System.Exception ex)
            {
                this.ReportException(ex, null);
            }
        }
        
        private void RefreshAll() {
            // RefreshTables returns at its first await, so AutoPreview runs with the current table
            // before the new list arrives.
            this.RefreshTables(false);
            this.AutoPreview();
        }
        
        private Morph.CSContracts.DataConnectors.DbTable GetSelectedTable() {
            return this.TableBrowser.GetSelectedTable();
        }
        
        private void SetSelectedTable(Morph.CSContracts.DataConnectors.DbTable e) {
            this.TableBrowser.SetSelectedTable(e);
        }
        
        private bool GetSelectAllRows() {
            // Selecting all rows is the inverse of the limit checkbox; a null IsChecked would make
            // the cast throw.
            return !((bool)(this.LimitRowsCheck.IsChecked));
        }
        
        private void SetSelectAllRows(bool e) {
            this.LimitRowsCheck.IsChecked = new System.Nullable<bool>(!e);
        }
        
        private System.Nullable<int> GetRowLimit() {
            return this.RowLimitBox.GetValueAsInt();
        }
        
        private void SetRowLimit(System.Nullable<int> e) {
            // A null limit empties the box; BuildQueryModel later refills an empty box with 100.
            this.RowLimitBox.Value = ((e.HasValue) ? new System.Nullable<decimal>(((decimal)(e.GetValueOrDefault()))) : default(System.Nullable<decimal>));
        }
        
        public int GetPreviewRowCount() {
            // The selected index picks one of the four preview sizes from this array.
            return Morph.CSContracts.Util.HelperUtil.Choose<int>(this.PreviewRowsBox.SelectedIndex, new int[] { 100, 1000, 10000, 100000 });
        }
        
        public void SetPreviewRowCount(int e) {
            // Looks the count up in SqlQueryModel.PreviewRowsValues; a count not in that array
            // gives index -1, leaving no size selected.
            this.PreviewRowsBox.SelectedIndex = System.Array.IndexOf<int>(Morph.CSContracts.Queries.SqlQueryModel.PreviewRowsValues, e);
        }
        
        public Morph.CSContracts.QueryConditionType GetConditionType() {
            return ((Morph.CSContracts.QueryConditionType)(this.ConditionTypeSelector.GetSelectedIndex()));
        }
        
        /// <summary>
        /// Sets the selector and shows either the condition editor (Xml) or the WHERE editor with
        /// its border and label (Sql), never both.
        /// </summary>
        public void SetConditionType(Morph.CSContracts.QueryConditionType e) {
            this.ConditionTypeSelector.SetSelectedIndex(((int)(e)));
            Morph.CSContracts.Util.WpfUtil.SetVisibility((e == Morph.CSContracts.QueryConditionType.Xml), this.ConditionEditor);
            Morph.CSContracts.Util.WpfUtil.SetVisibility((e == Morph.CSContracts.QueryConditionType.Sql), this.WhereBorder, this.WhereEditor, this.WhereLabel);
        }
        
        public bool IsAutoPreviewChecked() {
            return ((bool)(this.AutoPreviewCheck.IsChecked));
        }
        
        /// <summary>
        /// Checked and Unchecked are detached while IsChecked is set, so setting it here does not
        /// call OnAutoPreviewToggled back. The state shows or hides the expression panel and its
        /// buttons. The top row becomes 110 pixels with a 90 minimum when shown, or 30 pixels with
        /// no minimum when hidden. The splitter is usable only when shown.
        /// </summary>
        public void SetAutoPreviewChecked(bool e) {
            this.AutoPreviewCheck.Checked -= new System.Windows.RoutedEventHandler(this.OnAutoPreviewToggled);
            this.AutoPreviewCheck.Unchecked -= new System.Windows.RoutedEventHandler(this.OnAutoPreviewToggled);
            this.AutoPreviewCheck.IsChecked = new System.Nullable<bool>(e);
            this.AutoPreviewCheck.Checked += new System.Windows.RoutedEventHandler(this.OnAutoPreviewToggled);
            this.AutoPreviewCheck.Unchecked += new System.Windows.RoutedEventHandler(this.OnAutoPreviewToggled);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(e, this.ExpressionPanel, this.ExpandButton, this.ApplyButton, this.ShowSqlButton);
            if (e) {
                this.TopRow.Height = new System.Windows.GridLength(110, System.Windows.GridUnitType.Pixel);
                this.TopRow.MinHeight = 90D;
            } else {
                this.TopRow.Height = new System.Windows.GridLength(30, System.Windows.GridUnitType.Pixel);
                this.TopRow.MinHeight = 0;
            }
            this.SizeSplitter.IsEnabled = e;
        }
        
        public string GetLeftColumnWidth() {
            return ConnectorBindingHelper.GridLengthToString(this.LeftColumn.Width);
        }
        
        public void SetLeftColumnWidth(string e) {
            if (string.IsNullOrEmpty(e)) {
                return;
            }
            this.LeftColumn.Width = ConnectorBindingHelper.GridLengthFromString(e);
        }
        
        /// <summary>
        /// Reads BottomRow's height; SetTopRowHeight below writes the same row.
        /// </summary>
        public string GetTopRowHeight() {
            return ConnectorBindingHelper.GridLengthToString(this.BottomRow.Height);
        }
        
        public void SetTopRowHeight(string e) {
            if (!string.IsNullOrEmpty(e)) {
                this.BottomRow.Height = ConnectorBindingHelper.GridLengthFromString(e);
            } else {
                // With no stored value the row falls back to half a star.
                this.BottomRow.Height = new System.Windows.GridLength(0.5, System.Windows.GridUnitType.Star);
            }
        }
        
        /// <summary>
        /// Generate a SQL query from the UI selections
        /// </summary>
        /// <param name="sql">Sql query text</param>
        /// <param name="formatted">True to include carriage returns and indenting in the Sql query</param>
        /// <returns>True when the query was generated</returns>
        public bool TryGenerateSql(out string sql, bool formatted) {
            // Checks run in order: dispatcher, then validation (which also applies pending
            // condition edits), then table. The model is built with forPreview false, so the real
            // row settings go into the SQL. A generation error is shown in a dialog and reported
            // as false.
            sql = string.Empty;
            if ((this.dispatcher == null)) {
                return false;
            }
            if ((this.ValidateForPreview() == false)) {
                return false;
            }
            if (((this.table == null) 
                        || string.IsNullOrEmpty(this.table.Name))) {
                return false;
            }
            try {
                this.NormalizeWhereText();
                sql = this.dispatcher.GenerateSql(new Morph.CSContracts.Queries.Query(this.BuildQueryModel(false)), AppContext.GetInstance().Parameters, formatted);
                return true;
            }
            catch (System.Exception ex)
            {
                DialogService.ShowError(ex.Message, null);
                return false;
            }
        }
        
        /// <summary>
        /// Update the Sql query text to match the Condition Tree in the UI
        /// </summary>
        private void UpdateWhereFromConditions() {
            string e;
            // Only a non-empty SQL string from the condition editor is used. Existing WHERE text
            // that differs is replaced only after the user confirms; declining keeps the old text.
            if ((this.ConditionEditor.TryGetSql(out e) && !string.IsNullOrEmpty(e))) {
                if (((string.IsNullOrEmpty(this.WhereEditor.GetText()) == false) 
                            && ((this.WhereEditor.GetText() != e) 
                            && (DialogService.Confirm(StringTable.GetString(-891146817), null) == false)))) {
                    return;
                }
                this.WhereEditor.SetText(e);
            }
        }
        
        /// <summary>
        /// Return the query results
        /// </summary>
        public Morph.FSContracts.Dataset GetResultDataset() {
            return this.ResultPanel.GetDataset();
        }
        
        public void SetResultDataset(Morph.FSContracts.Dataset e) {
            this.ResultPanel.SetDataset(e);
        }
        
        private void ShowDistinctValues() {
            if ((this.selectedItem == null)) {
                return;
            }
            // The value format follows the item type: Date shows as DateTime, Int as Numeric, and
            // anything else as Text. The dialog receives fetch and cancel delegates bound to
            // selectedItem, and the values chosen on confirm are added as one condition.
            System.Windows.Window owner = Morph.CSContracts.Util.WpfUtil.FindParentByType<System.Windows.Window>(this);
            Morph.CSContracts.CellSet values = new Morph.CSContracts.CellSet();
            bool option = false;
            Morph.FSContracts.ColumnFormat format = Morph.FSContracts.ColumnFormat.Text;
            if ((this.selectedItem.ColumnType == Morph.CSContracts.DbColumnType.Date)) {
                format = Morph.FSContracts.ColumnFormat.DateTime;
            } else if ((this.selectedItem.ColumnType == Morph.CSContracts.DbColumnType.Int)) {
                format = Morph.FSContracts.ColumnFormat.Numeric;
            }
            if (CellDetailDialog.ShowValues(new System.Func<System.Threading.Tasks.Task<Morph.FSContracts.Dataset>>(this.GetSelectedItemValuesAsync), new System.Action(this.CancelSelectedItemValues), this.selectedItem.Name, ref values, ref option, format, owner, StringTable.GetString(-891084141))) {
                this.ConditionEditor.AddValuesCondition(this.selectedItem, values);
            }
        }
        
        /// <summary>
        /// Returns null when there is no dispatcher or table, or when the fetch is cancelled; any
        /// other exception reaches the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<Morph.FSContracts.Dataset> GetColumnValuesAsync(string columnName) {
            if (((this.dispatcher == null) 
                        || (this.table == null))) {
                return null;
            }
            try {
                return await this.dispatcher.GetColumnValuesAsync(this.table, columnName);
            }
            catch (System.OperationCanceledException) {
                return null;
            }
        }
        
        public void CancelColumnValues() {
            if ((this.dispatcher != null)) {
                this.dispatcher.CancelGetColumnValues();
            }
        }
        
        /// <summary>
        /// Same contract as GetColumnValuesAsync, but runs the named expression text against the
        /// current table with the application parameters.
        /// </summary>
        public async System.Threading.Tasks.Task<Morph.FSContracts.Dataset> GetExpressionValuesAsync(string expressionName, string expressionText) {
            if (((this.dispatcher == null) 
                        || (this.table == null))) {
                return null;
            }
            try {
                return await this.dispatcher.GetExpressionValuesAsync(this.table, new Morph.CSContracts.Queries.SqlExpression(expressionName, expressionText), AppContext.GetInstance().Parameters);
            }
            catch (System.OperationCanceledException) {
                return null;
            }
        }
        
        public void CancelExpressionValues() {
            if ((this.dispatcher != null)) {
                this.dispatcher.CancelGetExpressionValues();
            }
        }
        
        /// <summary>
        /// Chooses the column or the expression path from the selected item's type, so the dialog
        /// fetches the right kind of values.
        /// </summary>
        private System.Threading.Tasks.Task<Morph.FSContracts.Dataset> GetSelectedItemValuesAsync() {
            if ((this.selectedItem != null)) {
                if ((this.selectedItem.Type != Morph.CSContracts.SqlSelectItemType.Expression)) {
                    return this.GetColumnValuesAsync(this.selectedItem.Name);
                } else {
                    return this.GetExpressionValuesAsync(this.selectedItem.Name, this.selectedItem.Expression);
                }
            }
            return new System.Threading.Tasks.Task<Morph.FSContracts.Dataset>(() => null);
        }
        
        /// <summary>
        /// Cancels the fetch that GetSelectedItemValuesAsync would have started for the same item.
        /// </summary>
        private void CancelSelectedItemValues() {
            if ((this.selectedItem != null)) {
                if ((this.selectedItem.Type != Morph.CSContracts.SqlSelectItemType.Expression)) {
                    this.CancelColumnValues();
                } else {
                    this.CancelExpressionValues();
                }
            }
        }
        
        public event System.EventHandler QueryChanged;
        
        public event System.EventHandler ConditionsChanged;
        
        public event System.EventHandler PreviewStarted;
        
        public event System.EventHandler PreviewFinished;
        
        public event SelectionChangedHandler StatusChanged;
        
        public event System.EventHandler AfterRefresh;
        
        public event ErrorEventHandler ErrorRaised;
        
        protected void RaiseQueryChanged(System.EventArgs e) {
            this.QueryChanged?.Invoke(this, e);
        }
        
        protected void RaiseConditionsChanged(System.EventArgs e) {
            this.ConditionsChanged?.Invoke(this, e);
        }
        
        protected void RaisePreviewStarted(System.EventArgs e) {
            this.PreviewStarted?.Invoke(this, e);
        }
        
        protected void RaisePreviewFinished(System.EventArgs e) {
            this.PreviewFinished?.Invoke(this, e);
        }
        
        protected void RaiseStatus(ConnectorErrorEventArgs e) {
            this.StatusChanged?.Invoke(this, e);
        }
        
        /// <summary>
        /// Plain text is wrapped in ConnectorErrorEventArgs, so status messages and child status
        /// events share the StatusChanged event.
        /// </summary>
        protected void RaiseStatusText(string e) {
            this.RaiseStatus(new ConnectorErrorEventArgs(e));
        }
        
        protected void RaiseAfterRefresh(System.EventArgs e) {
            this.AfterRefresh?.Invoke(this, e);
        }
        
        protected void RaiseAfterRefresh() {
            this.RaiseAfterRefresh(System.EventArgs.Empty);
        }
        
        protected void RaiseError(ErrorEventArgs e) {
            this.ErrorRaised?.Invoke(this, e);
        }
        
        /// <summary>
        /// Handler and constructor exceptions are turned into ErrorRaised events. With no
        /// subscriber, the null-conditional invoke drops them.
        /// </summary>
        protected void ReportException(System.Exception e, string message) {
            this.RaiseError(new ErrorEventArgs(e, message));
        }
    }
}
