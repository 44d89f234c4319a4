/*
 * Drives a visual SQL query designer for one SqlQueryModel. It loads a connector's tables, and the
 * selected table's columns and expression types, through a DataReaderDispatcher, then merges them
 * with the model's saved select items and expressions into one items collection. That collection
 * is shared with the columns panel, expressions panel, WHERE and HAVING editors and results view.
 * Edits coming back from those parts rebuild items, recompute aggregated types or call
 * RefreshPreview, which writes the UI into the model with FillModel and runs a preview query.
 * SetModule should come first, because column loading, previews, FillModel and SQL generation read
 * module.Parameters; SetConnectorAsync and LoadModelAsync each end by rebuilding items once tables
 * and columns have loaded.
 */
namespace Editors {
    internal sealed partial class QueryDesignerControl : System.Windows.Controls.UserControl {
        /// <summary>
        /// Set false at the start of every LoadColumnsAsync and true only after both columns and
        /// expression types arrive; FillModel copies it into AreColumnAndExpressionTypesValid.
        /// </summary>
        private bool columnsReady;
        /// <summary>
        /// Its Name and IsShared flag key both the table list and the items cache.
        /// </summary>
        private Morph.CSContracts.DataConnectors.DbDataConnectorBase dataConnector;
        /// <summary>
        /// LoadModelAsync sets this from the model before the table list exists, and
        /// OnTableSelectionChanged replaces it with the list's selection; column and
        /// expression-type loads do nothing while it is null or has an empty name.
        /// </summary>
        private Morph.CSContracts.Database.DbTable table;
        /// <summary>
        /// Replaced on each SetConnectorAsync, and null when no connector is set or creating one
        /// failed; loads, previews and SQL generation check for null first.
        /// </summary>
        private Morph.DataDrivers.Database.DataReaderDispatcher dispatcher;
        /// <summary>
        /// OnTableSelectionChanged sets this to null, so BuildItems makes no column items until the
        /// new table's columns arrive.
        /// </summary>
        private System.Collections.Generic.List<Morph.CSContracts.Database.DbColumn> columns;
        /// <summary>
        /// Keyed by expression name; BuildItems uses it to set each expression item's ColumnType.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Morph.CSContracts.DbColumnType> expressionTypes;
        /// <summary>
        /// Keyed by item name and recomputed by UpdateAggregatedTypes; left empty when that fails
        /// or its preconditions are not met.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Morph.CSContracts.DbColumnType> aggregatedTypes;
        /// <summary>
        /// FillModel writes into this model before each preview and before each aggregated-type
        /// update.
        /// </summary>
        private Morph.CSContracts.Queries.SqlQueryModel model;
        /// <summary>
        /// True while LoadModelAsync runs. It stops change handlers from starting previews, stops
        /// CacheItems, and keeps OnTableSelectionChanged from clearing the model's saved select
        /// items.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Holds the merged column and expression items built by BuildItems; its PropertyChanged is
        /// routed to OnItemPropertyChanged.
        /// </summary>
        private wj items;
        private Morph.CSContracts.Module module;
        /// <summary>
        /// Item sets saved per connector name, shared flag, schema and table name, so returning to
        /// a table can restore them.
        /// </summary>
        private ry itemCache = new ry();

        /// <summary>
        /// Hooks the panels up to this control's accept callbacks and to ReloadColumns, gives both
        /// condition selectors the same two entries, and hands both editors the columns panel,
        /// results view and expressions panel; failures go to OnErrorRaised rather than escaping
        /// the constructor.
        /// </summary>
        public QueryDesignerControl() {
            try {
                InitializeComponent();
                expressionsPanel.oxl(false);
                expressionsPanel.oxc(IsItemAccepted);
                // The check box is read inverted: checked means a row limit applies
                // (GetSelectAllRows returns false), so the designer starts with the rows box
                // shown.
                selectAllRowsCheck.IsChecked = true;
                columnsPanel.kux(IsItemAccepted);
                columnsPanel.kuz(IsColumnTypeAccepted);
                columnsPanel.kvb(ReloadColumns);
                // Entry order matters, because SetWhereConditionType and GetWhereConditionType use
                // the QueryConditionType integer value as the position in this list.
                whereOperatorSelector.nly(new string[]
                {
                    "Таблица",
                    "Конструктор"
                });
                havingOperatorSelector.nly(new string[]
                {
                    "Таблица",
                    "Конструктор"
                });
                whereEditor.aamh(new System.Windows.Controls.Control[]
                {
                    columnsPanel,
                    resultsView,
                    expressionsPanel
                });
                havingEditor.aamh(new System.Windows.Controls.Control[]
                {
                    columnsPanel,
                    resultsView,
                    expressionsPanel
                });
                resultsView.aapo(IsItemAccepted);
                resultsView.aapq(IsColumnTypeAccepted);
                // Applies the visibility rules before any model or connector is loaded.
                UpdateControlVisibility();
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// True only after LoadColumnsAsync has fetched both the columns and the expression types
        /// for the current table.
        /// </summary>
        public bool AreColumnsReady() {
            return columnsReady;
        }

        private void SetColumnsReady(bool flag) {
            columnsReady = flag;
        }

        /// <summary>
        /// Keeps the right column and the preview row at least at their minimum sizes when the
        /// control shrinks. Example: width 800, splitter 5 and right MinWidth 200 give a left
        /// MaxWidth of 595; a left column 650 wide (650 + 5 + 200 = 855, more than 800) is then set
        /// to 595.
        /// </summary>
        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            try {
                double num = e.NewSize.Width - splitterColumn.ActualWidth - rightColumn.MinWidth;
                leftColumn.MaxWidth = num;
                if (e.NewSize.Width < leftColumn.ActualWidth + splitterColumn.ActualWidth + rightColumn.MinWidth) {
                    leftColumn.Width = new System.Windows.GridLength(num);
                }
                // Clamped at zero. Example: height 600, toolbar 30 and preview MinHeight 100 give
                // a results MaxHeight of 470; a height of 100 gives 0, not a negative value.
                double num2 = System.Math.Max(0, e.NewSize.Height - toolbarRow.ActualHeight - previewRow.MinHeight);
                resultsRow.MaxHeight = num2;
                if (e.NewSize.Height < resultsRow.ActualHeight + toolbarRow.ActualHeight + previewRow.MinHeight) {
                    resultsRow.Height = new System.Windows.GridLength(num2);
                }
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// The dispatcher is cancelled and disposed only when an asynchronous operation is still
        /// running at unload.
        /// </summary>
        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e) {
            try {
                if (dispatcher != null && dispatcher.IsAsyncOperationInProgress()) {
                    dispatcher.CancelAll();
                    dispatcher.Dispose();
                }
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// Swaps the connector: it stops and disposes the old dispatcher, clears results, and
        /// creates a new one (null on failure, which is reported through ExceptionRaised). It then
        /// passes the dialect and aggregation support to the panels, loads tables and columns in
        /// parallel and rebuilds items. Because it is async void, callers cannot await it.
        /// </summary>
        public async void SetConnectorAsync(Morph.CSContracts.DataConnectors.DbDataConnectorBase connector) {
            dataConnector = connector;
            if (dispatcher != null && dispatcher.IsAsyncOperationInProgress()) {
                dispatcher.CancelAll();
            }
            dispatcher?.Dispose();
            resultsView.aaqa();
            if (dataConnector == null) {
                dispatcher = null;
            } else {
                try {
                    dispatcher = new Morph.DataDrivers.Database.DataReaderDispatcher(dataConnector);
                }
                catch (System.Exception ex) {
                    dispatcher = null;
                    OnExceptionRaised(ex);
                }
            }
            // With no dispatcher, the panels get a null dialect.
            columnsPanel.kut(dispatcher?.SqlDialect);
            expressionsPanel.oxa(dispatcher?.SqlDialect);
            whereEditor.gtj(dispatcher);
            havingEditor.gtj(dispatcher);
            resultsView.aapk(dispatcher?.SqlDialect);
            columnsPanel.kvj();
            // IsAggregationSupported is true when there is no dispatcher, so aggregation stays
            // available without a connector.
            columnsPanel.kuv(IsAggregationSupported());
            resultsView.aapm(IsAggregationSupported());
            // RebuildItems waits for both loads, so the items reflect the fetched columns and
            // expression types.
            await System.Threading.Tasks.Task.WhenAll(LoadTableListAsync(), LoadColumnsAsync());
            RebuildItems();
        }

        /// <summary>
        /// Refills tableList with the connector's tables and views and preselects the model's saved
        /// table. On failure the list is refilled empty and the error goes to ExceptionRaised.
        /// Without a connector, dispatcher or model, only tableList.icb runs.
        /// </summary>
        private async System.Threading.Tasks.Task LoadTableListAsync() {
            tableList.icb();
            if (dataConnector == null || dispatcher == null || model == null) {
                return;
            }
            // An empty TableName means nothing is preselected.
            Morph.CSContracts.Database.DbTable selectedTable = !string.IsNullOrEmpty(model.TableName) ? new Morph.CSContracts.Database.DbTable(model.Schema, model.TableName) : null;
            try {
                // A fetch already running is cancelled, so only the latest request fills the list.
                if (dispatcher.IsGetTablesInProgress()) {
                    dispatcher.CancelGetTablesAndViews(false);
                }
                loadingIndicator.mgf();
                // aami here and aamj in the finally block bracket the fetch on both editors,
                // whether it succeeds, fails or is cancelled.
                whereEditor.aami();
                havingEditor.aami();
                System.Collections.Generic.List<Morph.CSContracts.Database.DbTable> tables = await dispatcher.GetTablesAndViewsAsync();
                // OnTableSelectionChanged is detached while vlk refills the list, so selection
                // changes raised by the refill do not clear select items or start another column
                // load.
                tableList.dje_zXC8BHCS8_ejd -= OnTableSelectionChanged;
                tableList.vlk(dataConnector.Name, dataConnector.IsShared, tables, selectedTable);
                tableList.dje_zXC8BHCS8_ejd += OnTableSelectionChanged;
                // ColumnsLoaded also fires after the table list loads, so subscribers can receive
                // it more than once per connector or model change.
                OnColumnsLoaded();
            }
            catch (System.OperationCanceledException) {
            }
            catch (System.Exception ex) {
                OnExceptionRaised(new System.Exception(ResourceLookup.aus(167693938) + ex.Message, ex.InnerException));
                loadingIndicator.mgg();
                tableList.dje_zXC8BHCS8_ejd -= OnTableSelectionChanged;
                // The list is still refilled, with no tables but the same saved selection.
                tableList.vlk(dataConnector.Name, dataConnector.IsShared, new System.Collections.Generic.List<Morph.CSContracts.Database.DbTable>(), selectedTable);
                tableList.dje_zXC8BHCS8_ejd += OnTableSelectionChanged;
            }
            finally {
                loadingIndicator.mgg();
                whereEditor.aamj();
                havingEditor.aamj();
                // Visibility depends on the selected table, which the refill may have changed.
                UpdateControlVisibility();
            }
        }

        /// <summary>
        /// Fetches the selected table's columns, hands them to expressionsPanel, then evaluates
        /// expression types for the model with module.Parameters and computes aggregated types.
        /// columnsReady becomes true only after both fetches succeed, so an early return,
        /// cancellation or failure leaves it false.
        /// </summary>
        private async System.Threading.Tasks.Task LoadColumnsAsync() {
            SetColumnsReady(false);
            if (model == null || dispatcher == null || table == null || string.IsNullOrEmpty(table.Name)) {
                return;
            }
            // Reset only after the precondition check, so a failed or cancelled fetch leaves empty
            // collections rather than the previous table's data.
            columns = new System.Collections.Generic.List<Morph.CSContracts.Database.DbColumn>();
            expressionTypes = new System.Collections.Generic.Dictionary<string, Morph.CSContracts.DbColumnType>();
            try {
                // In-flight fetches of both kinds are cancelled, so an older request cannot
                // overwrite this one's results.
                if (dispatcher.IsGetColumnsInProgress()) {
                    dispatcher.CancelGetColumns(false);
                }
                if (dispatcher.IsGetExpressionTypesInProgress()) {
                    dispatcher.CancelGetExpressionTypes(false);
                }
                columnsPanel.kvh();
                whereEditor.aami();
                havingEditor.aami();
                columns = await dispatcher.GetColumnsAsync(table);
                expressionsPanel.owy(columns);
                // module must already be set here, because its Parameters are read for the type
                // evaluation.
                expressionTypes = await dispatcher.GetExpressionTypesAsync(model, module.Parameters);
                SetColumnsReady(true);
                // Aggregated types are computed synchronously from the model once both fetches are
                // done.
                UpdateAggregatedTypes();
                OnColumnsLoaded();
            }
            catch (System.OperationCanceledException) {
            }
            catch (System.Exception ex) {
                columnsPanel.kvi();
                OnExceptionRaised(new System.Exception(ResourceLookup.aus(167693879) + ex.Message, ex.InnerException));
            }
            finally {
                // kvh before the fetch and kvi here bracket the load on columnsPanel, whatever the
                // outcome.
                columnsPanel.kvi();
                whereEditor.aamj();
                havingEditor.aamj();
            }
        }

        /// <summary>
        /// Re-evaluates only the expression types after an expression is added, renamed or edited;
        /// columns and columnsReady are left as they are.
        /// </summary>
        private async System.Threading.Tasks.Task LoadExpressionTypesAsync() {
            // Reset before the precondition check, so with no table or dispatcher the old types
            // are cleared rather than kept.
            expressionTypes = new System.Collections.Generic.Dictionary<string, Morph.CSContracts.DbColumnType>();
            if (model == null || dispatcher == null || table == null || string.IsNullOrEmpty(table.Name)) {
                return;
            }
            try {
                if (dispatcher.IsGetExpressionTypesInProgress()) {
                    dispatcher.CancelGetExpressionTypes(false);
                }
                whereEditor.aami();
                havingEditor.aami();
                expressionTypes = await dispatcher.GetExpressionTypesAsync(model, module.Parameters);
                OnColumnsLoaded();
            }
            catch (System.OperationCanceledException) {
            }
            catch (System.Exception ex) {
                columnsPanel.kvi();
                // expressionTypes stays empty after a failure, so BuildItems gives expression
                // items no ColumnType from it.
                OnExceptionRaised(new System.Exception(ResourceLookup.aus(167693898) + ex.Message, ex.InnerException));
            }
            finally {
                whereEditor.aamj();
                havingEditor.aamj();
            }
        }

        /// <summary>
        /// Asks the dispatcher for the result types of aggregated items in the current model. The
        /// dictionary is replaced with an empty one first, so a failure or a missing table leaves
        /// no stale entries.
        /// </summary>
        private void UpdateAggregatedTypes() {
            aggregatedTypes = new System.Collections.Generic.Dictionary<string, Morph.CSContracts.DbColumnType>();
            if (model == null || dispatcher == null || table == null || string.IsNullOrEmpty(table.Name)) {
                return;
            }
            try {
                aggregatedTypes = dispatcher.GetAggregatedColumnTypes(model);
            }
            catch (System.Exception e) {
                OnExceptionRaised(new System.Exception("Ошибка при автоматическом определении типов колонок над агрегатными выражениями: " + e.Message, e.InnerException));
            }
        }

        /// <summary>
        /// Trims the text and removes any number of leading copies of the keyword followed by one
        /// space, ignoring case; text equal to the keyword alone becomes empty. Example: keyword
        /// "WHERE" and text " where WHERE a = 1 " give "WHERE a = 1" after one pass and "a = 1"
        /// after the next. A keyword followed by a tab is not stripped, and null text throws.
        /// </summary>
        public string StripRepeatedPrefix(string keyword, string text) {
            string value = keyword + " ";
            text = text.Trim();
            if (Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(text, keyword)) {
                text = string.Empty;
            } else {
                while (text.StartsWith(value, System.StringComparison.InvariantCultureIgnoreCase)) {
                    text = text.Substring(value.Length).Trim();
                }
            }
            return text;
        }

        /// <summary>
        /// Recomputes visibility from the current state and is called after most state changes.
        /// Columns, expressions and the bottom grid need a selected table; the rows box follows the
        /// inverted check box; the where info panel shows in Table mode; the aggregation info and
        /// reorder button depend on items.
        /// </summary>
        public void UpdateControlVisibility() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(GetSelectedTable() != null, new System.Windows.UIElement[]
            {
                columnsPanel,
                expressionsPanel,
                bottomGrid
            });
            Morph.CSContracts.Util.WpfUtil.SetVisibility(selectAllRowsCheck.IsChecked.Value, new System.Windows.UIElement[]
            {
                rowsNumberBox,
                rowsLabel
            });
            Morph.CSContracts.Util.WpfUtil.SetVisibility(GetWhereConditionType() == Morph.CSContracts.QueryConditionType.Table, new System.Windows.UIElement[]
            {
                whereInfoPanel
            });
            Morph.CSContracts.Util.WpfUtil.SetVisibility(items != null && items.HasAggregations, new System.Windows.UIElement[]
            {
                aggregationInfoPanel
            });
            Morph.CSContracts.Util.WpfUtil.SetVisibility(items != null && items.CanReorder, new System.Windows.UIElement[]
            {
                reorderButton
            });
            expressionsPanel.oxi();
            whereEditor.__n4f157c4539ee9aea48a710e8();
            havingEditor.__n4f157c4539ee9aea48a710e8();
        }

        /// <summary>
        /// Commits pending condition edits through aame on each editor that is in Table mode. When
        /// a row limit applies and showMessage is true, rowsNumberBox.vap must succeed first,
        /// otherwise nothing is committed and false is returned. With showMessage false no row
        /// validation happens and the result is always true.
        /// </summary>
        public bool ApplyPendingConditions(bool showMessage) {
            if (!GetSelectAllRows() && showMessage && !rowsNumberBox.vap("Не удалось преобразовать выбранное значение в число строк", null)) {
                return false;
            }
            if (GetWhereConditionType() == Morph.CSContracts.QueryConditionType.Table) {
                whereEditor.aame();
            }
            if (GetHavingConditionType() == Morph.CSContracts.QueryConditionType.Table) {
                havingEditor.aame();
            }
            return true;
        }

        /// <summary>
        /// Points the expressions panel and both editors at the new table. On a user change it
        /// clears columns and the model's select items so nothing carries over from the old table,
        /// then either restores the items cached for the new table or builds them from the model's
        /// expressions alone. It then loads the new columns and rebuilds again. During
        /// LoadModelAsync the saved select items are kept.
        /// </summary>
        private async void OnTableSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                table = GetSelectedTable();
                expressionsPanel.oww(table);
                whereEditor.gth(table);
                havingEditor.gth(table);
                if (!isLoading) {
                    columns = null;
                    model.SelectItems.Clear();
                    if (!RestoreCachedItems()) {
                        RebuildItems();
                    }
                }
                UpdateControlVisibility();
                columnsPanel.kvj();
                await LoadColumnsAsync();
                RebuildItems();
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnReloadTablesClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                ReloadTables();
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// Option toggles rerun the preview unless a model load is filling the controls.
        /// </summary>
        private void OnOptionChanged(object sender, System.Windows.RoutedEventArgs e) {
            try {
                if (!isLoading) {
                    RefreshPreview();
                }
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnRowsNumberChanged(object sender, System.EventArgs e) {
            try {
                if (!isLoading) {
                    RefreshPreview();
                }
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// Visibility is updated even during a load, because the rows box follows the check box.
        /// </summary>
        private void OnSelectAllRowsChanged(object sender, System.Windows.RoutedEventArgs e) {
            try {
                UpdateControlVisibility();
                if (!isLoading) {
                    RefreshPreview();
                }
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// The IsInitialized check skips selection events raised before initialization completes.
        /// The count HelperUtil.Choose gives for the index is written back through
        /// SetPreviewRowCount, which looks it up in SqlQueryModel.PreviewRowsValues.
        /// </summary>
        private void OnPreviewRowsSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                if (IsInitialized && !isLoading) {
                    SetPreviewRowCount(Morph.CSContracts.Util.HelperUtil.Choose(previewRowsSelector.SelectedIndex, 100, 1000, 10000, 100000));
                    RefreshPreview();
                }
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// Does nothing until items exist; after jvj, the aggregation info and the preview are
        /// refreshed.
        /// </summary>
        private void OnClearAggregationsClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                if (items != null) {
                    items.jvj();
                    UpdateControlVisibility();
                    RefreshPreview();
                }
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// The included items go to InputDialog.bhu along with the image and type-name callbacks;
        /// only when bhu returns true is the same list handed to items.jvg and the preview
        /// refreshed.
        /// </summary>
        private void OnReorderClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Collections.Generic.List<Morph.Queries.QueryBuilderItem> list = items.IncludedItems;
            if (InputDialog<Morph.Queries.QueryBuilderItem>.bhu(list, "Колонки", null, "Тип значения", GetItemImage, GetItemTypeName, System.Windows.Window.GetWindow(this))) {
                items.jvg(list);
                RefreshPreview();
            }
        }

        /// <summary>
        /// Aggregated items show their aggregated image and others their plain one; GetItemTypeName
        /// follows the same rule for type names.
        /// </summary>
        private System.Windows.Media.ImageSource GetItemImage(Morph.Queries.QueryBuilderItem qbi) {
            if (!qbi.HasAggregation) {
                return qbi.Image;
            }
            return qbi.AggregatedImage;
        }

        private string GetItemTypeName(Morph.Queries.QueryBuilderItem qbi) {
            if (!qbi.HasAggregation) {
                return qbi.ColumnTypeName;
            }
            return qbi.AggregatedTypeName;
        }

        /// <summary>
        /// Reloads only the table list, then refreshes the preview; because it is async void,
        /// OnReloadTablesClick returns before the reload finishes.
        /// </summary>
        private async void ReloadTables() {
            await LoadTableListAsync();
            RefreshPreview();
        }

        /// <summary>
        /// Passed to columnsPanel in the constructor; it refetches columns and expression types for
        /// the current table, then rebuilds items and refreshes the preview.
        /// </summary>
        private async void ReloadColumns() {
            try {
                await LoadColumnsAsync();
                RebuildItems();
                RefreshPreview();
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private Morph.CSContracts.Database.DbTable GetSelectedTable() {
            return tableList.icn();
        }

        private void SetSelectedTable(Morph.CSContracts.Database.DbTable value) {
            tableList.ico(value);
        }

        /// <summary>
        /// Returns the negation of the check box: true means every row is selected.
        /// SetSelectAllRows inverts the same way.
        /// </summary>
        private bool GetSelectAllRows() {
            return !selectAllRowsCheck.IsChecked.Value;
        }

        private void SetSelectAllRows(bool value) {
            selectAllRowsCheck.IsChecked = !value;
        }

        private Morph.CSContracts.TypifiedNumber GetRowsNumber() {
            return rowsNumberBox.TypifiedNumber;
        }

        private void SetRowsNumber(Morph.CSContracts.TypifiedNumber value) {
            rowsNumberBox.TypifiedNumber = value;
        }

        /// <summary>
        /// The selector position is turned into a count by HelperUtil.Choose over 100, 1000, 10000
        /// and 100000, while SetPreviewRowCount goes the other way through
        /// SqlQueryModel.PreviewRowsValues; both lists need the same values in the same order for a
        /// count to round-trip.
        /// </summary>
        public int GetPreviewRowCount() {
            return Morph.CSContracts.Util.HelperUtil.Choose(previewRowsSelector.SelectedIndex, 100, 1000, 10000, 100000);
        }

        /// <summary>
        /// A value missing from PreviewRowsValues gives IndexOf -1, which leaves the selector with
        /// no selection.
        /// </summary>
        public void SetPreviewRowCount(int value) {
            previewRowsSelector.SelectedIndex = System.Array.IndexOf(Morph.CSContracts.Queries.SqlQueryModel.PreviewRowsValues, value);
        }

        /// <summary>
        /// The width is turned into a string by uw.jno; SetColumnsPaneWidth converts it back with
        /// uw.jnn.
        /// </summary>
        public string GetColumnsPaneWidth() {
            return uw.jno(leftColumn.Width);
        }

        /// <summary>
        /// A null or empty string keeps the current width; SetResultsPaneHeight applies the same
        /// rule to the results row.
        /// </summary>
        public void SetColumnsPaneWidth(string value) {
            if (!string.IsNullOrEmpty(value)) {
                leftColumn.Width = uw.jnn(value);
            }
        }

        public string GetResultsPaneHeight() {
            return uw.jno(resultsRow.Height);
        }

        public void SetResultsPaneHeight(string value) {
            if (!string.IsNullOrEmpty(value)) {
                resultsRow.Height = uw.jnn(value);
            }
        }

        /// <summary>
        /// Returns the editor of the selected conditions tab, but only while that editor is in
        /// Table mode; any tab other than whereTab counts as HAVING. A null result turns the
        /// activation, drop and drag handlers into no-ops and makes the accept callbacks return
        /// false.
        /// </summary>
        private mq GetActiveConditionEditor() {
            mq mq;
            if (conditionsTabs.SelectedItem == whereTab) {
                if (GetWhereConditionType() != Morph.CSContracts.QueryConditionType.Table) {
                    mq = null;
                } else {
                    mq = whereEditor;
                }
            } else if (GetHavingConditionType() != Morph.CSContracts.QueryConditionType.Table) {
                mq = null;
            } else {
                mq = havingEditor;
            }
            return mq;
        }

        /// <summary>
        /// The panels call this to ask whether an item may go to the active condition editor; it is
        /// false when none is active.
        /// </summary>
        private bool IsItemAccepted(Morph.Queries.QueryBuilderItem qbi) {
            mq mq = GetActiveConditionEditor();
            return mq != null && mq.__n1f29f632868d97ed1f64d84b(qbi);
        }

        private bool IsColumnTypeAccepted(Morph.CSContracts.DbColumnType t) {
            mq mq = GetActiveConditionEditor();
            return mq != null && mq.gtk(t);
        }

        /// <summary>
        /// Reported as supported when there is no dispatcher; otherwise the dispatcher decides.
        /// </summary>
        private bool IsAggregationSupported() {
            return dispatcher == null || dispatcher.IsColumnAggregationSupported();
        }

        /// <summary>
        /// Clears the results when no table is selected. Otherwise it previews only when
        /// model.AutoPreview is set, after FillModel writes the UI into the model with rows capped
        /// for preview; model must be non-null whenever a table is selected.
        /// </summary>
        private void RefreshPreview() {
            if (table == null) {
                resultsView.aaqa();
            } else if (model.AutoPreview) {
                FillModel(model, true);
                RunPreview(model);
            }
        }

        /// <summary>
        /// Previews whatever AutoPreview says, after committing Table-mode condition edits; with
        /// showMessage false, ApplyPendingConditions always returns true.
        /// </summary>
        public void ApplyAndPreview() {
            if (ApplyPendingConditions(false)) {
                FillModel(model, true);
                RunPreview(model);
            }
        }

        /// <summary>
        /// Runs the model as a query and shows the dataset, cancelling any older run first. When
        /// the model has no select items, no query runs: the results view gets a null dataset and
        /// the row label is cleared.
        /// </summary>
        private async void RunPreview(Morph.CSContracts.Queries.SqlQueryModel cloned) {
            if (dispatcher == null || cloned == null) {
                return;
            }
            try {
                if (dispatcher != null) {
                    dispatcher.CancelRunQuery();
                }
                // aaqv here and aaqw after the run bracket it on resultsView, in both the success
                // and error paths.
                resultsView.aaqv();
                OnPreviewStarted(System.EventArgs.Empty);
                Morph.FSContracts.Dataset dataset = null;
                if (System.Linq.Enumerable.Any(cloned.SelectItems)) {
                    // module must be set, because its Parameters are passed with the query.
                    dataset = (await dispatcher.RunQueryAsync(new Morph.CSContracts.Queries.Query(cloned.Clone()), module.Parameters)).Dataset;
                }
                resultsView.aaqd(items);
                resultsView.aaqe(dataset);
                resultsView.aaqw();
                if (dataset != null) {
                    // Example: a dataset with Length 250 gives "строк: 250" before
                    // StringUtil.InParentheses formats it for the label.
                    rowCountLabel.Text = Morph.CSContracts.Util.StringUtil.InParentheses(string.Format("строк: {0}", dataset.Length));
                } else {
                    rowCountLabel.Text = string.Empty;
                }
                OnPreviewCompleted(System.EventArgs.Empty);
            }
            catch (System.OperationCanceledException) {
            }
            catch (System.Exception ex) {
                // On failure, the results are cleared and ex.Message is passed to aaqc;
                // PreviewCompleted still fires, matching the PreviewStarted raised earlier.
                resultsView.aaqw();
                resultsView.aaqa();
                resultsView.aaqc(ex.Message);
                rowCountLabel.Text = string.Empty;
                OnPreviewCompleted(System.EventArgs.Empty);
            }
            finally {
                UpdateControlVisibility();
            }
        }

        /// <summary>
        /// Cancels a running preview, clears results and raises PreviewCompleted; does nothing
        /// without a dispatcher.
        /// </summary>
        public void CancelPreview() {
            if (dispatcher != null) {
                dispatcher.CancelRunQuery();
                resultsView.aaqw();
                resultsView.aaqa();
                OnPreviewCompleted(System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Cancels every dispatcher operation (table, column, type and query loads) but keeps the
        /// dispatcher.
        /// </summary>
        public void CancelAllOperations() {
            if (dispatcher != null) {
                dispatcher.CancelAll();
            }
        }

        /// <summary>
        /// Loads a saved model into the controls. It sets the table from the model's schema and
        /// name, restores the WHERE and HAVING settings, row options, distinct flag and
        /// expressions, then loads tables and columns in parallel and rebuilds items. A null model
        /// leaves the controls unchanged.
        /// </summary>
        public async void LoadModelAsync(Morph.CSContracts.Queries.SqlQueryModel instance) {
            model = instance;
            if (model == null) {
                return;
            }
            // bmc here and bmb at the end bracket the load over mainGrid's children with
            // OnRefreshed.
            GridMath.bmc(mainGrid.Children, OnRefreshed, System.Array.Empty<string>());
            isLoading = true;
            // Set before the lists load, so LoadColumnsAsync can fetch the saved table's columns
            // alongside the table list.
            table = new Morph.CSContracts.Database.DbTable(model.Schema, model.TableName);
            SetWhereConditionType(model.WhereConditionType);
            whereTextBox.Text = model.Where;
            // Each editor gets the model, its saved condition tree and the table, then aamd;
            // HAVING below repeats the same order.
            whereEditor.gtd(model);
            whereEditor.aalv(model.WhereConditionTree);
            whereEditor.gth(table);
            whereEditor.aamd();
            SetSelectAllRows(model.SelectAllRows);
            SetRowsNumber(model.Rows.Clone());
            SetPreviewRowCount(model.PreviewRows);
            distinctCheck.IsChecked = model.UseDistinct;
            SetHavingConditionType(model.HavingConditionType);
            havingTextBox.Text = model.Having;
            havingEditor.gtd(model);
            havingEditor.aalv(model.HavingConditionTree);
            havingEditor.gth(table);
            havingEditor.aamd();
            expressionsPanel.oww(table);
            expressionsPanel.ows(model.Expressions);
            // oxl gets true only when the model has expressions; the constructor starts it with
            // false.
            expressionsPanel.oxl(!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(model.Expressions));
            columnsPanel.kvj();
            await System.Threading.Tasks.Task.WhenAll(LoadTableListAsync(), LoadColumnsAsync());
            // isLoading is still true here, so CacheItems skips this result, but ApplyItems still
            // calls RefreshPreview.
            RebuildItems();
            isLoading = false;
            GridMath.bmb(mainGrid.Children, OnRefreshed, System.Array.Empty<string>());
        }

        /// <summary>
        /// Writes the designer's state into instance and does nothing until items exist. With
        /// forMaterialization true (the preview form), rows are capped at the preview count and
        /// SelectAllRows is stored as false. With false, the user's own row settings are kept, as
        /// used for aggregated types and SQL generation.
        /// </summary>
        public void FillModel(Morph.CSContracts.Queries.SqlQueryModel instance, bool forMaterialization) {
            if (items != null) {
                instance.Schema = ((table != null) ? table.Schema : string.Empty);
                instance.TableName = ((table != null) ? table.Name : string.Empty);
                instance.SelectItems.Clear();
                // Only included items are written, in ModelOrdinal order, so ModelOrdinal fixes
                // each item's position in SelectItems.
                foreach (Morph.Queries.QueryBuilderItem queryBuilderItem in System.Linq.Enumerable.OrderBy(items, (ds) => ds.ModelOrdinal)) {
                    if (queryBuilderItem.IsIncluded) {
                        instance.SelectItems.Add(new Morph.CSContracts.Queries.SqlSelectItem(queryBuilderItem.Type, queryBuilderItem.Name, queryBuilderItem.ColumnWidth, queryBuilderItem.SortOrder, queryBuilderItem.Aggregation, queryBuilderItem.ColumnType));
                    }
                }

                instance.Expressions = expressionsPanel.owr();
                instance.WhereConditionType = GetWhereConditionType();
                // Only one form of the condition is stored: Presentation keeps the text without a
                // leading WHERE and an empty tree; any other type keeps the editor's tree and an
                // empty text.
                if (GetWhereConditionType() == Morph.CSContracts.QueryConditionType.Presentation) {
                    instance.Where = StripRepeatedPrefix("WHERE", whereTextBox.Text);
                    instance.WhereConditionTree = new Morph.CSContracts.Conditions.ConditionTree();
                } else {
                    instance.WhereConditionTree = whereEditor.aalu();
                    instance.Where = string.Empty;
                }
                instance.PreviewRows = GetPreviewRowCount();
                // The row limit is resolved against module parameters. If that yields no value
                // while the number is a plain Value, it is reset to 100 and vas is called, but num
                // stays null, so the branches below fall through to GetRowsNumber().
                int? num = GetRowsNumber().SafeGetIntValue(GetModule().Parameters);
                if (!num.HasValue && GetRowsNumber().Type == Morph.CSContracts.TypifiedNumberType.Value) {
                    GetRowsNumber().IntNumberValue = 100;
                    rowsNumberBox.vas();
                }
                // Example with PreviewRows 1000: no row limit gives 1000, a limit of 250 gives
                // 250, a limit of 5000 gives 1000, and an unresolved or negative limit stores the
                // row number as it stands.
                if (forMaterialization) {
                    if (GetSelectAllRows()) {
                        instance.Rows = new Morph.CSContracts.TypifiedNumber(instance.PreviewRows);
                    } else if (num.HasValue && num.Value >= 0) {
                        instance.Rows = new Morph.CSContracts.TypifiedNumber((num.Value < instance.PreviewRows) ? num.Value : instance.PreviewRows);
                    } else {
                        instance.Rows = GetRowsNumber();
                    }
                    instance.SelectAllRows = false;
                } else {
                    instance.SelectAllRows = GetSelectAllRows();
                    // When every row is selected, the instance's existing Rows is left untouched.
                    if (!GetSelectAllRows()) {
                        instance.Rows = GetRowsNumber();
                    }
                }
                instance.UseDistinct = distinctCheck.IsChecked.Value;
                instance.HavingConditionType = GetHavingConditionType();
                // Same single-form rule as WHERE, with a leading HAVING stripped from the text.
                if (GetHavingConditionType() == Morph.CSContracts.QueryConditionType.Presentation) {
                    instance.Having = StripRepeatedPrefix("HAVING", havingTextBox.Text);
                    instance.HavingConditionTree = new Morph.CSContracts.Conditions.ConditionTree();
                } else {
                    instance.HavingConditionTree = havingEditor.aalu();
                    instance.Having = string.Empty;
                }
                instance.AreColumnAndExpressionTypesValid = AreColumnsReady();
            }
        }

        /// <summary>
        /// An IsIncluded or ColumnType change triggers a full aggregated-type recomputation, which
        /// also refreshes the preview; an Aggregation change only refreshes the preview. Refreshed
        /// fires for every item property change.
        /// </summary>
        private void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (Morph.CSContracts.Util.HelperUtil.IsOneOf(e.PropertyName, "IsIncluded", "ColumnType")) {
                UpdateAggregatedItemTypes();
            } else if (e.PropertyName == "Aggregation") {
                RefreshPreview();
            }
            OnRefreshed(System.EventArgs.Empty);
        }

        /// <summary>
        /// BuildItems builds the collection; ApplyItems then hands it out, caches it and previews.
        /// </summary>
        private void RebuildItems() {
            BuildItems();
            ApplyItems();
        }

        /// <summary>
        /// Merges the fetched columns, saved column selections without a matching column, and the
        /// model's expressions into one collection ordered by ModelOrdinal. With no dispatcher or
        /// model, the result is empty.
        /// </summary>
        private void BuildItems() {
            if (dispatcher == null || model == null) {
                items = new wj();
                return;
            }
            // Keys pair a name with the item type, so a column and an expression with the same
            // name can coexist; a repeated name of the same type makes Add throw
            // ArgumentException.
            var itemsByKey = new System.Collections.Generic.Dictionary<System.Tuple<string, Morph.CSContracts.SqlSelectItemType>, Morph.Queries.QueryBuilderItem>();
            int num = 1;
            if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(columns)) {
                foreach (Morph.CSContracts.Database.DbColumn dbColumn in columns) {
                    Morph.Queries.QueryBuilderItem queryBuilderItem = new Morph.Queries.QueryBuilderItem {
                        Name = dbColumn.Name,
                        ColumnType = dbColumn.DataType,
                        ColumnNativeType = dbColumn.NativeType,
                        Ordinal = num++
                    };
                    // Example: columns A, B and C with SelectItems [C, A] give C a ModelOrdinal of
                    // 0, A 1, and B excluded. With empty SelectItems, all three are included with
                    // ModelOrdinal 1, 2 and 3 copied from Ordinal.
                    Morph.CSContracts.Queries.SqlSelectItem sqlSelectItem = model.SelectItems.FindColumn(dbColumn.Name);
                    if (sqlSelectItem != null) {
                        queryBuilderItem.ModelOrdinal = model.SelectItems.IndexOf(sqlSelectItem);
                        queryBuilderItem.IsIncluded = true;
                        queryBuilderItem.SortOrder = sqlSelectItem.SortOrder;
                        queryBuilderItem.Aggregation = sqlSelectItem.Aggregation;
                        queryBuilderItem.ColumnWidth = sqlSelectItem.ColumnWidth;
                    } else if (model.SelectItems.Count > 0) {
                        queryBuilderItem.IsIncluded = false;
                    } else {
                        queryBuilderItem.ModelOrdinal = queryBuilderItem.Ordinal;
                        queryBuilderItem.IsIncluded = true;
                    }
                    if (aggregatedTypes != null && aggregatedTypes.ContainsKey(queryBuilderItem.Name)) {
                        queryBuilderItem.AggregatedType = aggregatedTypes[queryBuilderItem.Name];
                    }
                    itemsByKey.Add(new System.Tuple<string, Morph.CSContracts.SqlSelectItemType>(queryBuilderItem.Name, Morph.CSContracts.SqlSelectItemType.Column), queryBuilderItem);
                }
            }
            // Saved column selections with no matching table column are kept as included items
            // marked IsMissing, numbered after the fetched columns and keeping their saved
            // settings.
            foreach (Morph.CSContracts.Queries.SqlSelectItem sqlSelectItem2 in model.SelectItems.Columns) {
                if (!itemsByKey.ContainsKey(new System.Tuple<string, Morph.CSContracts.SqlSelectItemType>(sqlSelectItem2.Name, Morph.CSContracts.SqlSelectItemType.Column))) {
                    Morph.Queries.QueryBuilderItem queryBuilderItem = new Morph.Queries.QueryBuilderItem {
                        Name = sqlSelectItem2.Name,
                        IsIncluded = true,
                        IsMissing = true,
                        Ordinal = num++,
                        SortOrder = sqlSelectItem2.SortOrder,
                        Aggregation = sqlSelectItem2.Aggregation,
                        ColumnWidth = sqlSelectItem2.ColumnWidth,
                        ModelOrdinal = model.SelectItems.IndexOf(sqlSelectItem2)
                    };
                    itemsByKey.Add(new System.Tuple<string, Morph.CSContracts.SqlSelectItemType>(queryBuilderItem.Name, Morph.CSContracts.SqlSelectItemType.Column), queryBuilderItem);
                }
            }
            // Expression ordinals restart at 1, separate from the column numbering.
            num = 1;
            foreach (Morph.CSContracts.Queries.SqlExpression sqlExpression in model.Expressions) {
                Morph.CSContracts.Queries.SqlSelectItem sqlSelectItem3 = model.SelectItems.FindExpression(sqlExpression.Name);
                Morph.Queries.QueryBuilderItem queryBuilderItem = new Morph.Queries.QueryBuilderItem {
                    Name = sqlExpression.Name,
                    Type = Morph.CSContracts.SqlSelectItemType.Expression,
                    Expression = sqlExpression.Expression,
                    Ordinal = num++
                };
                // Expressions take their type from expressionTypes when it is known, and are
                // included only when the model's select items name them.
                if (expressionTypes != null && expressionTypes.ContainsKey(queryBuilderItem.Name)) {
                    queryBuilderItem.ColumnType = expressionTypes[queryBuilderItem.Name];
                }
                if (aggregatedTypes != null && aggregatedTypes.ContainsKey(queryBuilderItem.Name)) {
                    queryBuilderItem.AggregatedType = aggregatedTypes[queryBuilderItem.Name];
                }
                if (sqlSelectItem3 != null) {
                    queryBuilderItem.ModelOrdinal = model.SelectItems.IndexOf(sqlSelectItem3);
                    queryBuilderItem.IsIncluded = true;
                    queryBuilderItem.SortOrder = sqlSelectItem3.SortOrder;
                    queryBuilderItem.Aggregation = sqlSelectItem3.Aggregation;
                    queryBuilderItem.ColumnWidth = sqlSelectItem3.ColumnWidth;
                } else {
                    queryBuilderItem.IsIncluded = false;
                }
                itemsByKey.Add(new System.Tuple<string, Morph.CSContracts.SqlSelectItemType>(queryBuilderItem.Name, Morph.CSContracts.SqlSelectItemType.Expression), queryBuilderItem);
            }
            // The old collection is detached before being replaced, so its item changes no longer
            // reach OnItemPropertyChanged.
            if (items != null) {
                items.PropertyChanged -= OnItemPropertyChanged;
            }
            // OrderBy is stable, so items with equal ModelOrdinal keep their insertion order:
            // fetched columns, then missing columns, then expressions.
            items = new wj(System.Linq.Enumerable.OrderBy(itemsByKey.Values, (e) => e.ModelOrdinal));
            items.PropertyChanged += OnItemPropertyChanged;
        }

        /// <summary>
        /// Every panel and both editors get the same items instance; it is then cached for the
        /// current table and the preview is refreshed.
        /// </summary>
        private void ApplyItems() {
            columnsPanel.kve(items);
            columnsPanel.kvg();
            expressionsPanel.oxm(items);
            whereEditor.gtn(items);
            havingEditor.gtn(items);
            resultsView.aaqd(items);
            CacheItems();
            RefreshPreview();
        }

        /// <summary>
        /// Writes the UI into the model without materialization, so GetAggregatedColumnTypes sees
        /// the current included items and types. It then reassigns each item's AggregatedType,
        /// falling back to Unknown so stale types are cleared, notifies the HAVING editor through
        /// gtl, and updates visibility and the preview.
        /// </summary>
        private void UpdateAggregatedItemTypes() {
            FillModel(model, false);
            UpdateAggregatedTypes();
            foreach (Morph.Queries.QueryBuilderItem queryBuilderItem in items) {
                if (aggregatedTypes != null && aggregatedTypes.ContainsKey(queryBuilderItem.Name)) {
                    queryBuilderItem.AggregatedType = aggregatedTypes[queryBuilderItem.Name];
                } else {
                    queryBuilderItem.AggregatedType = Morph.CSContracts.DbColumnType.Unknown;
                }
            }
            havingEditor.gtl();
            UpdateControlVisibility();
            RefreshPreview();
        }

        /// <summary>
        /// Assigns the lookup result to items even when it is null; true means a cached set was
        /// found. Returns false without a connector or table.
        /// </summary>
        private bool RestoreCachedItems() {
            if (dataConnector != null && table != null) {
                items = itemCache.iro(dataConnector.Name, dataConnector.IsShared, table.Schema, table.Name);
                return items != null;
            }
            return false;
        }

        /// <summary>
        /// Skipped during LoadModelAsync and when there is no connector or table.
        /// </summary>
        private void CacheItems() {
            if (!isLoading && dataConnector != null && table != null) {
                itemCache.irp(dataConnector.Name, dataConnector.IsShared, table.Schema, table.Name, items);
            }
        }

        /// <summary>
        /// When switching to Presentation, the editor's condition text is copied into the text box
        /// first. The selector's change handler is detached while SetWhereConditionType writes the
        /// same value back, so nml cannot re-enter this handler.
        /// </summary>
        private void OnWhereConditionTypeChanged(object sender, System.EventArgs e) {
            try {
                if (GetWhereConditionType() == Morph.CSContracts.QueryConditionType.Presentation) {
                    CopyWhereConditionToText();
                }
                whereOperatorSelector.dje_zQA443KHW52AAU6Z_ejd -= OnWhereConditionTypeChanged;
                SetWhereConditionType((Morph.CSContracts.QueryConditionType)whereOperatorSelector.nmk());
                whereOperatorSelector.dje_zQA443KHW52AAU6Z_ejd += OnWhereConditionTypeChanged;
                UpdateControlVisibility();
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnWhereEditorChanged(object sender, System.EventArgs e) {
            OnChanged(e);
        }

        /// <summary>
        /// Refreshed always fires; the preview reruns only when whereEditor.aalw returns true.
        /// </summary>
        private void OnWhereConditionsChanged(object sender, System.EventArgs e) {
            try {
                OnRefreshed(System.EventArgs.Empty);
                if (whereEditor.aalw()) {
                    RefreshPreview();
                }
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnWhereEditorNotification(object sender, System.EventArgs e) {
        }

        private void OnWhereEditorError(object sender, ErrorEventArgs e) {
            OnErrorRaised(e);
        }

        private void OnWhereTextError(object sender, ErrorEventArgs e) {
            OnErrorRaised(e.clo(), e.clq());
        }

        /// <summary>
        /// Does nothing unless pxj yields non-empty text. Existing text that differs is replaced
        /// only after MessageService.gvt returns true. Example: a box holding "a &gt; 1" with
        /// editor text "b = 2" asks first; an empty box, or identical text, is written without
        /// asking.
        /// </summary>
        private void CopyWhereConditionToText() {
            string text;
            if (whereEditor.pxj(out text) && !string.IsNullOrEmpty(text)) {
                if (!string.IsNullOrEmpty(whereTextBox.Text) && whereTextBox.Text != text && !MessageService.gvt("Горячее условие Where будет перезаписано выбранным условием фильтра", this)) {
                    return;
                }
                whereTextBox.Text = text;
            }
        }

        public Morph.CSContracts.QueryConditionType GetWhereConditionType() {
            return (Morph.CSContracts.QueryConditionType)whereOperatorSelector.nmk();
        }

        /// <summary>
        /// Stores the type as the selector position, then shows the condition editor for Table, or
        /// the text box, border and label for Presentation; any other value hides both groups.
        /// </summary>
        public void SetWhereConditionType(Morph.CSContracts.QueryConditionType value) {
            whereOperatorSelector.nml((int)value);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(value == Morph.CSContracts.QueryConditionType.Table, new System.Windows.UIElement[]
            {
                whereEditor
            });
            Morph.CSContracts.Util.WpfUtil.SetVisibility(value == Morph.CSContracts.QueryConditionType.Presentation, new System.Windows.UIElement[]
            {
                whereBorder,
                whereTextBox,
                whereLabel
            });
        }

        private void OnWhereHelpClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                df.cpu("http://docs.example/wiki/Where-%D1%83%D1%81%D0%BB%D0%BE%D0%B2%D0%B8%D0%B5_SQL-%D0%B7%D0%B0%D0%BF%D1%80%D0%BE%D1%81%D0%B0", ResourceLookup.aus(167693457), 3, 730d, 485d, null, System.Windows.Window.GetWindow(this));
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// Works like the WHERE handler for HAVING: it copies the editor text when switching to
        /// Presentation and writes the selector value back with its handler detached.
        /// </summary>
        private void OnHavingConditionTypeChanged(object sender, System.EventArgs e) {
            try {
                if (GetHavingConditionType() == Morph.CSContracts.QueryConditionType.Presentation) {
                    CopyHavingConditionToText();
                }
                havingOperatorSelector.dje_zQA443KHW52AAU6Z_ejd -= OnHavingConditionTypeChanged;
                SetHavingConditionType((Morph.CSContracts.QueryConditionType)havingOperatorSelector.nmk());
                havingOperatorSelector.dje_zQA443KHW52AAU6Z_ejd += OnHavingConditionTypeChanged;
                UpdateControlVisibility();
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnHavingTextError(object sender, ErrorEventArgs e) {
            OnErrorRaised(e.clo(), e.clq());
        }

        /// <summary>
        /// Refreshed always fires; the preview reruns only when havingEditor.aalw returns true.
        /// </summary>
        private void OnHavingConditionsChanged(object sender, System.EventArgs e) {
            try {
                OnRefreshed(System.EventArgs.Empty);
                if (havingEditor.aalw()) {
                    RefreshPreview();
                }
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnHavingEditorNotification(object sender, System.EventArgs e) {
        }

        private void OnHavingEditorChanged(object sender, System.EventArgs e) {
            OnChanged(e);
        }

        private void OnHavingEditorError(object sender, ErrorEventArgs e) {
            OnErrorRaised(e);
        }

        /// <summary>
        /// Follows the same rules as CopyWhereConditionToText, using havingEditor.yjo and the
        /// HAVING text box.
        /// </summary>
        private void CopyHavingConditionToText() {
            string text;
            if (havingEditor.yjo(out text) && !string.IsNullOrEmpty(text)) {
                if (!string.IsNullOrEmpty(havingTextBox.Text) && havingTextBox.Text != text && !MessageService.gvt("Горячее условие Where будет перезаписано выбранным условием фильтра", this)) {
                    return;
                }
                havingTextBox.Text = text;
            }
        }

        public Morph.CSContracts.QueryConditionType GetHavingConditionType() {
            return (Morph.CSContracts.QueryConditionType)havingOperatorSelector.nmk();
        }

        /// <summary>
        /// Same layout rule as SetWhereConditionType, applied to the HAVING editor and text
        /// controls.
        /// </summary>
        public void SetHavingConditionType(Morph.CSContracts.QueryConditionType value) {
            havingOperatorSelector.nml((int)value);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(value == Morph.CSContracts.QueryConditionType.Table, new System.Windows.UIElement[]
            {
                havingEditor
            });
            Morph.CSContracts.Util.WpfUtil.SetVisibility(value == Morph.CSContracts.QueryConditionType.Presentation, new System.Windows.UIElement[]
            {
                havingBorder,
                havingTextBox,
                havingLabel
            });
        }

        /// <summary>
        /// Detaches OnItemPropertyChanged for the length of a batch update, so each item change
        /// does not recompute aggregated types and rerun the preview; OnItemsUpdated reattaches it
        /// and refreshes once.
        /// </summary>
        private void OnItemsUpdating(object sender, System.EventArgs e) {
            if (items != null) {
                items.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        private void OnItemsUpdated(object sender, System.EventArgs e) {
            if (items != null) {
                items.PropertyChanged += OnItemPropertyChanged;
            }
            UpdateControlVisibility();
            if (!isLoading) {
                RefreshPreview();
            }
            OnRefreshed(System.EventArgs.Empty);
        }

        /// <summary>
        /// Passes the activated item to the active condition editor; with no editor in Table mode,
        /// the item is ignored.
        /// </summary>
        private void OnColumnsItemActivated(object sender, Morph.CSContracts.ObjectEventArgs e) {
            try {
                GetActiveConditionEditor()?.__nc730b9352c6487444086cf7b((Morph.Queries.QueryBuilderItem)e.Object);
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnColumnsItemDropped(object sender, Morph.CSContracts.ObjectEventArgs e) {
            try {
                GetActiveConditionEditor()?.gto((Morph.Queries.QueryBuilderItem)e.Object);
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnColumnsError(object sender, ErrorEventArgs e) {
            OnErrorRaised(e);
        }

        private void OnColumnsRefreshRequested(object sender, System.EventArgs e) {
            RefreshPreview();
        }

        /// <summary>
        /// Drag start and completion go to the active editor as aamf and aamg; drags from the
        /// results view and the expressions panel use the same pair.
        /// </summary>
        private void OnColumnsDragStarted(object sender, System.EventArgs e) {
            try {
                GetActiveConditionEditor()?.aamf();
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnColumnsDragCompleted(object sender, System.EventArgs e) {
            try {
                GetActiveConditionEditor()?.aamg();
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// A new expression needs a type, so expression types are reloaded before items are
        /// rebuilt; OnExpressionStringChanged does the same.
        /// </summary>
        private async void OnExpressionAdded(object sender, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Queries.SqlExpression> e) {
            await LoadExpressionTypesAsync();
            RebuildItems();
        }

        /// <summary>
        /// Before types are reloaded, the Table-mode editors and model.SelectItems.RenameExpression
        /// receive the old and new names; BuildItems later searches select items by the new name.
        /// </summary>
        private async void OnExpressionRenamed(object sender, Morph.CSContracts.ObjectEventArgs<System.Tuple<Morph.CSContracts.Queries.SqlExpression, string>> e) {
            string name = e.Object.Item1.Name;
            string previousName = e.Object.Item2;
            // With an unchanged name, only the types are reloaded and the items rebuilt.
            if (name != previousName) {
                if (GetWhereConditionType() == Morph.CSContracts.QueryConditionType.Table) {
                    whereEditor.aamc(previousName, name);
                }
                if (GetHavingConditionType() == Morph.CSContracts.QueryConditionType.Table) {
                    havingEditor.aamc(previousName, name);
                }
                model.SelectItems.RenameExpression(previousName, name);
            }
            await LoadExpressionTypesAsync();
            RebuildItems();
        }

        private async void OnExpressionStringChanged(object sender, Morph.CSContracts.StringEventArgs e) {
            await LoadExpressionTypesAsync();
            RebuildItems();
        }

        /// <summary>
        /// The row is 110 high with MinHeight 90 while oxk is true, otherwise 30 and 0; the
        /// splitter is enabled only in the first case.
        /// </summary>
        private void OnExpressionsPanelToggled(object sender, System.EventArgs e) {
            if (expressionsPanel.oxk()) {
                expressionsRow.Height = new System.Windows.GridLength(110.0);
                expressionsRow.MinHeight = 90.0;
            } else {
                expressionsRow.Height = new System.Windows.GridLength(30.0);
                expressionsRow.MinHeight = 0.0;
            }
            columnsSplitter.IsEnabled = expressionsPanel.oxk();
        }

        /// <summary>
        /// Starts a drag for the item that expressionsPanel.oxn returns, carrying the expression as
        /// text through StringUtil.InParentheses and the item itself under a ResourceLookup format.
        /// DoDragDrop blocks until the drop ends, so aamf and aamg on the active editor bracket the
        /// whole drag.
        /// </summary>
        private void OnExpressionMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            try {
                Morph.Queries.QueryBuilderItem queryBuilderItem = expressionsPanel.oxn();
                if (queryBuilderItem != null) {
                    System.Windows.DataObject dataObject = new System.Windows.DataObject();
                    dataObject.SetData(Morph.CSContracts.Util.StringUtil.InParentheses(queryBuilderItem.Expression));
                    dataObject.SetData(ResourceLookup.aus(167755061), queryBuilderItem);
                    GetActiveConditionEditor()?.aamf();
                    System.Windows.DragDrop.DoDragDrop(expressionsPanel, dataObject, System.Windows.DragDropEffects.Move);
                    GetActiveConditionEditor()?.aamg();
                }
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnExpressionsError(object sender, ErrorEventArgs e) {
            OnErrorRaised(e);
        }

        private void OnExpressionItemActivated(object sender, Morph.CSContracts.ObjectEventArgs e) {
            try {
                GetActiveConditionEditor()?.__nc730b9352c6487444086cf7b((Morph.Queries.QueryBuilderItem)e.Object);
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnExpressionItemDropped(object sender, Morph.CSContracts.ObjectEventArgs e) {
            try {
                GetActiveConditionEditor()?.gto((Morph.Queries.QueryBuilderItem)e.Object);
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// Column changes made in the results view are pushed back to columnsPanel through kvg,
        /// followed by visibility, the preview (unless a load is running) and Refreshed.
        /// </summary>
        private void OnResultsColumnsChanged(object sender, System.EventArgs e) {
            try {
                columnsPanel.kvg();
                UpdateControlVisibility();
                if (!isLoading) {
                    RefreshPreview();
                }
                OnRefreshed(System.EventArgs.Empty);
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnResultsDragStarted(object sender, System.EventArgs e) {
            try {
                GetActiveConditionEditor()?.aamf();
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnResultsDragCompleted(object sender, System.EventArgs e) {
            try {
                GetActiveConditionEditor()?.aamg();
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnResultsItemActivated(object sender, Morph.CSContracts.ObjectEventArgs e) {
            try {
                GetActiveConditionEditor()?.__nc730b9352c6487444086cf7b((Morph.Queries.QueryBuilderItem)e.Object);
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnResultsItemDropped(object sender, Morph.CSContracts.ObjectEventArgs e) {
            try {
                GetActiveConditionEditor()?.gto((Morph.Queries.QueryBuilderItem)e.Object);
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        /// <summary>
        /// Sends the item and value to the active editor with true; OnResultsValueExcluded passes
        /// false for the same pair.
        /// </summary>
        private void OnResultsValueIncluded(object sender, Morph.CSContracts.ObjectEventArgs<System.Tuple<Morph.Queries.QueryBuilderItem, string>> e) {
            try {
                GetActiveConditionEditor()?.__n46f40579e4ff2d00e93e13da(e.Object.Item1, e.Object.Item2, true);
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnResultsValueExcluded(object sender, Morph.CSContracts.ObjectEventArgs<System.Tuple<Morph.Queries.QueryBuilderItem, string>> e) {
            try {
                GetActiveConditionEditor()?.__n46f40579e4ff2d00e93e13da(e.Object.Item1, e.Object.Item2, false);
            }
            catch (System.Exception exception) {
                OnErrorRaised(exception, null);
            }
        }

        private void OnResultsError(object sender, ErrorEventArgs e) {
            OnErrorRaised(e);
        }

        public void ClearResults() {
            resultsView.aapz();
        }

        public Morph.FSContracts.Dataset GetResultDataset() {
            return resultsView.aaph();
        }

        /// <summary>
        /// Shows formatted SQL only when TryGenerateSql succeeds; any message for a failure has
        /// already been shown there.
        /// </summary>
        public void ShowGeneratedSql() {
            string text;
            if (TryGenerateSql(out text, true)) {
                dje_zV3BUJBK925JDMSPZJVWUQ_ejd.zqo(text, "Сформированный SQL-запрос:", false, System.Windows.Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Fails with an empty query when there is no dispatcher, the row number fails validation,
        /// or no named table is selected. A fresh SqlQueryModel is filled without materialization,
        /// so the SQL carries the user's row settings rather than the preview cap and the edited
        /// model is left alone. Generation errors are shown through MessageService.gvs and return
        /// false.
        /// </summary>
        public bool TryGenerateSql(out string query, bool withFormatting) {
            query = string.Empty;
            if (dispatcher == null) {
                return false;
            }
            // With showMessage true, an invalid row number makes vap show a message and stops
            // generation.
            if (!ApplyPendingConditions(true)) {
                return false;
            }
            if (table == null || string.IsNullOrEmpty(table.Name)) {
                return false;
            }
            try {
                Morph.CSContracts.Queries.SqlQueryModel sqlQueryModel = new Morph.CSContracts.Queries.SqlQueryModel();
                FillModel(sqlQueryModel, false);
                query = dispatcher.GenerateSql(new Morph.CSContracts.Queries.Query(sqlQueryModel), module.Parameters, withFormatting);
                return true;
            }
            catch (System.Exception ex) {
                MessageService.gvs(ex.Message, this);
                return false;
            }
        }

        public Morph.CSContracts.Module GetModule() {
            return module;
        }

        /// <summary>
        /// Passes the module to both editors and the expressions panel; call this before loading a
        /// model or connector, since later steps read its Parameters.
        /// </summary>
        public void SetModule(Morph.CSContracts.Module pbv) {
            module = pbv;
            whereEditor.gtf(module);
            havingEditor.gtf(module);
            expressionsPanel.owu(module);
        }

        /// <summary>
        /// Raised from the WHERE and HAVING editors' change handlers.
        /// </summary>
        public event System.EventHandler Changed;

        /// <summary>
        /// Raised after item, condition and results-column changes.
        /// </summary>
        public event System.EventHandler Refreshed;

        /// <summary>
        /// Each PreviewStarted from RunPreview is followed by PreviewCompleted, unless the run is
        /// cancelled by a newer one.
        /// </summary>
        public event System.EventHandler PreviewStarted;

        public event System.EventHandler PreviewCompleted;

        /// <summary>
        /// Carries table, column, type and connector failures wrapped in pb; failures in UI
        /// handlers go to ErrorRaised instead.
        /// </summary>
        public event dx ExceptionRaised;

        /// <summary>
        /// Raised after the table list, columns or expression types load, so it can fire several
        /// times for one connector or model change.
        /// </summary>
        public event System.EventHandler ColumnsLoaded;

        public event ErrorEventHandler ErrorRaised;

        protected void OnChanged(System.EventArgs e) {
            Changed?.Invoke(this, e);
        }

        protected void OnRefreshed(System.EventArgs e) {
            Refreshed?.Invoke(this, e);
        }

        protected void OnPreviewStarted(System.EventArgs e) {
            PreviewStarted?.Invoke(this, e);
        }

        protected void OnPreviewCompleted(System.EventArgs e) {
            PreviewCompleted?.Invoke(this, e);
        }

        protected void OnExceptionRaised(pb e) {
            ExceptionRaised?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps a plain exception in pb before raising ExceptionRaised.
        /// </summary>
        protected void OnExceptionRaised(System.Exception ex) {
            ExceptionRaised?.Invoke(this, new pb(ex));
        }

        protected void OnColumnsLoaded(System.EventArgs e) {
            ColumnsLoaded?.Invoke(this, e);
        }

        protected void OnColumnsLoaded() {
            OnColumnsLoaded(System.EventArgs.Empty);
        }

        protected void OnErrorRaised(ErrorEventArgs e) {
            ErrorRaised?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps an exception and an optional title in ErrorEventArgs; the handlers here pass a
        /// null title.
        /// </summary>
        protected void OnErrorRaised(System.Exception ex, string title) {
            OnErrorRaised(new ErrorEventArgs(ex, title));
        }
    }
}
