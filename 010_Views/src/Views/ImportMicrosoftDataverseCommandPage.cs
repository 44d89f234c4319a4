/*
 * Edits a Dataverse import command through a WPF page. LoadContent copies the command's entity
 * name, OData filters, column selection and top-row settings into controls. It then builds a
 * driver through Apply and loads the chosen entity's column names. The Connection picker fetches
 * the entity list through ImportEntities and cancels it through HandleStop, while
 * LoadAttributesAsync fills the filter editor and the column selector. RefreshView derives enabled
 * and visible state from the controls and the IsInitializing flag; GetPropertyChanges reports
 * control-versus-command differences, and ShowProperties writes control values back into the
 * command.
 */
#pragma warning disable
#pragma warning disable 1591
#pragma warning disable 1573
#pragma warning disable 8019
#pragma warning disable 1570
#pragma warning disable 1587
#pragma warning disable 419
#pragma warning disable 8002
#nullable enable
namespace Views
{
    /// <summary>
    /// ImportMicrosoftDataverseCommandPage
    /// </summary>
    internal sealed partial class ImportMicrosoftDataverseCommandPage : ImportDataverseControlBase {
        
        /// <summary>
        /// Built by Apply from the connector. It is null when the factory returns no connector or
        /// creation throws; then ImportEntities returns an empty tuple and LoadAttributesAsync only
        /// ends loading.
        /// </summary>
        private Morph.DataDrivers.MicrosoftDataverse.MicrosoftDataverseDriver _dataverseDriver;
        
        /// <summary>
        /// RefreshView also reads this field: the entity picker is enabled only when it is non-null
        /// and WasAuthorized is true.
        /// </summary>
        private Morph.CSContracts.DataConnectors.MicrosoftDataverseDataConnector MicrosoftDataverseDataConnector;
        
        /// <summary>
        /// Token source of the current entity-list request. Each ImportEntities call cancels and
        /// disposes the previous source before replacing it.
        /// </summary>
        private System.Threading.CancellationTokenSource _importCancellation;
        
        /// <summary>
        /// True between BeginLoading and EndLoading; while set, RefreshView shows Loader, disables
        /// MainTabs and hides EntityHint.
        /// </summary>
        private bool IsInitializing;
        
        /// <summary>
        /// Token source of the newest column-list request. LoadAttributesAsync compares its own
        /// local source with this field to decide whether it may end loading.
        /// </summary>
        private System.Threading.CancellationTokenSource _attributesCancellation;
        
        /// <summary>
        /// Sorted column names of the current entity, reset to an empty list when a load fails;
        /// RefreshView feeds it to both the filter editor and the column selector.
        /// </summary>
        private System.Collections.Generic.List<string> _attributeCollection = new System.Collections.Generic.List<string>();
        
        /// <summary>Инициализирует новый экземпляр класса</summary>
        /// <param name="command">Команда</param>
        public ImportMicrosoftDataverseCommandPage(Morph.CSContracts.Commands.ImportMicrosoftDataverseCommandEntity command) : 
                base(command) {
            InitializeComponent();
            Connection.HideListOption();
            Connection.SetParameterKind(HelperKind.Pick);
            Connection.SetPattern(ResourceStrings.ResolveString(548568065));
            // The picker gets its items from ImportEntities, and its pick action is HandleStop, so
            // a pick cancels any entity-list request still running.
            Connection.SetDataLoader(ImportEntities);
            Connection.SetPickAction(HandleStop);
        }
        
        /// <summary>Возвращает команду</summary>
        public Morph.CSContracts.Commands.ImportMicrosoftDataverseCommandEntity GetCommandEntity() {
            return ((Morph.CSContracts.Commands.ImportMicrosoftDataverseCommandEntity)(this.GetCommand()));
        }
        
        /// <summary>Загружает значения команды в контролы страницы</summary>
        public override async void LoadContent() {
            this.Filters.FirstInput = this.InputDataset;
            this.Filters.ShowProperties();
            // Stored columns serve as both item list and selection, so a saved selection shows
            // before the entity's columns arrive; an empty collection leaves the selector
            // untouched.
            if ((this.GetCommandEntity().AttributeCollections.Count > 0)) {
                this.Attributes.Initialize(this.GetCommandEntity().AttributeCollections, this.GetCommandEntity().AttributeCollections, true);
            }
            SetEntityNameControl(this.GetCommandEntity().EntityName.Clone());
            SetODataFilters(this.GetCommandEntity().ODataFilters.Clone());
            SetImportSelectedColumns(this.GetCommandEntity().ImportSelectedColumns);
            SetImportTopRows(this.GetCommandEntity().ImportOnlyTopRows);
            SetTopRowsCount(this.GetCommandEntity().TopRowsCount.Clone());
            // Apply must run before LoadAttributesAsync, because the column request uses the
            // driver that Apply builds.
            Apply();
            if ((this.EntityNameControl != null)) {
                await LoadAttributesAsync();
            }
            RefreshView();
        }
        
        /// <summary>Отслеживает внесённые страницей в команду изменения</summary>
        /// <param name="changes">Изменения</param>
        public override void GetPropertyChanges(NamedItemCollection changes) {
            // Each difference is recorded with the old command value and the new control value.
            // Entity name and row count use Equals, filters an ordered comparison with
            // ODataFilterComparer, and columns go through CollectionUtil.AreSetsEqual.
            if ((!this.EntityNameControl.Equals(this.GetCommandEntity().EntityName))) {
                changes.AddItem(this.GetCommandEntity(), ResourceStrings.ResolveString(548568100), this.GetCommandEntity().EntityName, this.EntityNameControl);
            }
            if ((!System.Linq.Enumerable.SequenceEqual<Morph.CSContracts.Actions.ODataFilter>(this.ODataFilters, this.GetCommandEntity().ODataFilters, new Morph.CSContracts.Actions.ODataFilterComparer()))) {
                changes.AddItem(this.GetCommandEntity(), ResourceStrings.ResolveString(548565943), this.GetCommandEntity().ODataFilters, this.ODataFilters);
            }
            if ((Morph.CSContracts.Util.CollectionUtil.AreSetsEqual<string>(this.GetCommandEntity().AttributeCollections, this.Attributes.SelectedItems, null) == false)) {
                changes.AddItem(ResourceStrings.ResolveString(548610787), this.GetCommandEntity().AttributeCollections, new Morph.CSContracts.StringCollection(this.Attributes.SelectedItems));
            }
            if ((this.ImportSelectedColumns != this.GetCommandEntity().ImportSelectedColumns)) {
                changes.AddItem(this.GetCommandEntity(), ResourceStrings.ResolveString(548565924), this.GetCommandEntity().ImportSelectedColumns, this.ImportSelectedColumns);
            }
            if ((this.ImportTopRows != this.GetCommandEntity().ImportOnlyTopRows)) {
                changes.AddItem(this.GetCommandEntity(), ResourceStrings.ResolveString(548565832), this.GetCommandEntity().ImportOnlyTopRows, this.ImportTopRows);
            }
            if ((this.TopRowsCount.Equals(this.GetCommandEntity().TopRowsCount) == false)) {
                changes.AddItem(this.GetCommandEntity(), ResourceStrings.ResolveString(548565872), this.GetCommandEntity().TopRowsCount, this.TopRowsCount);
            }
            // The filter editor then adds its own changes to the same collection.
            this.Filters.GetPropertyChanges(changes);
        }
        
        /// <summary>Применяет значения контролов страницы</summary>
        public override void ShowProperties() {
            // Writes every control value into the command; the column list is stored as a new
            // StringCollection built from the selector's current selection.
            this.GetCommandEntity().EntityName = this.EntityNameControl;
            this.Filters.Apply();
            this.GetCommandEntity().ODataFilters = this.ODataFilters;
            this.GetCommandEntity().AttributeCollections = new Morph.CSContracts.StringCollection(this.Attributes.SelectedItems);
            this.GetCommandEntity().ImportSelectedColumns = this.ImportSelectedColumns;
            this.GetCommandEntity().ImportOnlyTopRows = this.ImportTopRows;
            this.GetCommandEntity().TopRowsCount = this.TopRowsCount;
        }
        
        /// <summary>Устанавливает доступность, видимость и значения контролов страницы</summary>
        public override void RefreshView() {
            // Example: a connector that exists but has not been authorized leaves the picker
            // disabled.
            this.Connection.SetPickEnabled(((this.MicrosoftDataverseDataConnector != null) 
                            && this.MicrosoftDataverseDataConnector.WasAuthorized));
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.IsInitializing, this.Loader);
            // Tabs are enabled only when no load is running and an entity is chosen, and the hint
            // shows only when no load is running and no entity is chosen, so neither appears
            // during loading.
            Morph.Wpf.Common.Utils.WpfUtil.EnableControls((this.IsInitializing == false) 
                            && this.EntityNameControl.HasValue, this.MainTabs);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility((this.IsInitializing == false) 
                            && (this.EntityNameControl.HasValue == false), this.EntityHint);
            // Runs on every refresh, so the filter editor always gets the latest column list,
            // which is empty after a failed load.
            this.Filters.SetAttributesList(_attributeCollection);
            // The column list is rebuilt from the loaded columns only in selected-columns mode,
            // keeping the current selection.
            if (this.ImportSelectedColumns) {
                this.Attributes.Initialize(_attributeCollection, this.Attributes.SelectedItems, true);
            }
            // The column selector shows only in selected-columns mode, and the row-count box is
            // enabled only while OnlyTopRows is checked.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.ImportSelectedColumns, this.Attributes);
            Morph.Wpf.Common.Utils.WpfUtil.EnableControls(this.ImportTopRows, this.TopRowsBox);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.EntityNameControl.HasValue, this.MainTabs);
            this.GetActionContainer().Resize();
        }
        
        /// <summary>Получает коннектор данных</summary>
        public override void Apply() {
            // Rebuilds the driver from a fresh connector on each call; any exception from the
            // factory or the driver constructor leaves the driver null instead of propagating.
            try {
                _dataverseDriver = null;
                this.MicrosoftDataverseDataConnector = this.GetConnectorFactory().Invoke();
                if ((this.MicrosoftDataverseDataConnector != null)) {
                    _dataverseDriver = new Morph.DataDrivers.MicrosoftDataverse.MicrosoftDataverseDriver(this.MicrosoftDataverseDataConnector);
                }
            }
            catch (System.Exception ) {
                _dataverseDriver = null;
            }
        }
        
        /// <summary>
        /// Returns the sorted entity names or an error. Example: names B, A come back as A, B. An
        /// empty or null result becomes an error with a resource message. Cancellation and a
        /// missing driver both yield null for the list and for the error.
        /// </summary>
        private async System.Threading.Tasks.Task<System.Tuple<System.Collections.IEnumerable, System.Exception>> ImportEntities() {
            if ((null != _dataverseDriver)) {
                try {
                    // The previous request is cancelled before its source is disposed and
                    // replaced, so only the newest request holds a live token.
                    HandleStop();
                    _importCancellation?.Dispose();
                    _importCancellation = new System.Threading.CancellationTokenSource();
                    var tables = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.OrderBy<string, string>(await _dataverseDriver.ImportEntities(_importCancellation.Token), ((string v) => v)));
                    if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(tables)) {
                        throw new System.Exception(ResourceStrings.ResolveString(548568164));
                    }
                    return new System.Tuple<System.Collections.IEnumerable, System.Exception>(tables, null);
                }
                catch (System.OperationCanceledException ) {
                }
                catch (System.Exception ex) {
                    return new System.Tuple<System.Collections.IEnumerable, System.Exception>(null, ex);
                }
            }
            return new System.Tuple<System.Collections.IEnumerable, System.Exception>(null, null);
        }
        
        private void HandleStop() {
            _importCancellation?.Cancel();
        }
        
        private Morph.CSContracts.TypifiedText EntityNameControl {
            get {
                return this.Connection.TypifiedText;
            }
        }
        
        private void SetEntityNameControl(Morph.CSContracts.TypifiedText value) {
            this.Connection.SetValueWithColumns(value, this.InputDataset);
        }
        
        private Morph.CSContracts.Actions.ODataFilterCollection ODataFilters {
            get {
                return this.Filters.Items;
            }
        }
        
        private void SetODataFilters(Morph.CSContracts.Actions.ODataFilterCollection value) {
            this.Filters.Items = null;
            this.Filters.Items = value;
        }
        
        private bool ImportSelectedColumns {
            get {
                // Index 1 of ImportMode means selected columns; any other index, including 0 and
                // -1, means all columns.
                return (this.ImportMode.SelectedIndex == 1);
            }
        }
        
        private void SetImportSelectedColumns(bool value) {
            this.ImportMode.SelectedIndex = value ? 1 : 0;
        }
        
        private bool ImportTopRows {
            get {
                // IsChecked is a nullable bool, so Value throws if the check box is in its null
                // state.
                return this.OnlyTopRows.IsChecked.Value;
            }
        }
        
        private void SetImportTopRows(bool value) {
            this.OnlyTopRows.IsChecked = value;
        }
        
        private Morph.CSContracts.TypifiedNumber TopRowsCount {
            get {
                return this.TopRowsBox.TypifiedNumber;
            }
        }
        
        private void SetTopRowsCount(Morph.CSContracts.TypifiedNumber value) {
            this.TopRowsBox.BindTo(value, this.InputDataset);
        }
        
        /// <summary>
        /// Each entity change starts a new column load, which cancels any older load still running.
        /// </summary>
        private async void OnEntityChanged(object s, System.EventArgs e) {
            await LoadAttributesAsync();
        }
        
        private void BeginLoading() {
            this.IsInitializing = true;
            RefreshView();
        }
        
        private void EndLoading() {
            this.IsInitializing = false;
            RefreshView();
        }
        
        /// <summary>
        /// Does nothing while the entity name text is empty. Otherwise it cancels the previous
        /// column request, shows the loader, resolves the entity name against the module parameters
        /// and input dataset, and stores the sorted column names.
        /// </summary>
        private async System.Threading.Tasks.Task LoadAttributesAsync() {
            if ((string.IsNullOrEmpty(this.EntityNameControl.Value) == false)) {
                _attributesCancellation?.Cancel();
                this.BeginLoading();
                if ((null != _dataverseDriver)) {
                    System.Threading.CancellationTokenSource cancellation = null;
                    try {
                        var parameters = ((Morph.CSContracts.Actions.ActionBase)(((Morph.CSContracts.Commands.ImportMicrosoftDataverseCommandBase)(this.GetCommandEntity())).Action)).Module.Parameters;
                        string entityName = this.EntityNameControl.GetTextValue(parameters, this.InputDataset, false);
                        cancellation = new System.Threading.CancellationTokenSource();
                        // The local source is kept so the finally block can tell whether a newer
                        // call has since replaced the field.
                        _attributesCancellation = cancellation;
                        var attributes = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.OrderBy<string, string>(await _dataverseDriver.ImportEntityAttributes(entityName, _attributesCancellation.Token), ((string v) => v)));
                        if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(attributes)) {
                            // An empty column list is treated as a failure and ends up in the
                            // general catch below.
                            throw new System.Exception(ResourceStrings.ResolveString(548568164));
                        }
                        _attributeCollection = attributes;
                        this.Filters.SetAttributesList(_attributeCollection);
                    }
                    catch (System.OperationCanceledException ) {
                        // A cancelled request keeps the current columns. Its finally block still
                        // runs but ends loading only if no newer request has replaced the field.
                        return;
                    }
                    catch (System.Exception ) {
                        // Any other failure leaves an empty column list, so the filters and the
                        // selector show no columns.
                        _attributeCollection = new System.Collections.Generic.List<string>();
                    }
                    finally {
                        // Example: request A starts, then B replaces the field and cancels A; when
                        // A finishes, its source differs from the field, so only B ends loading. A
                        // null local source means the failure came before the source was created,
                        // so loading ends.
                        if (((cancellation == null) 
                                    || (cancellation == _attributesCancellation))) {
                            this.EndLoading();
                        }
                    }
                }
                else {
                    // Without a driver no request is made, so loading ends at once.
                    this.EndLoading();
                }
            }
        }
        
        private void OnImportModeChanged(object s, Morph.CSContracts.StringEventArgs e) {
            // Switching the import mode refreshes the page so the column selector shows or hides.
            this.RefreshView();
        }
        
        public event System.EventHandler Changed;
        
        /// <summary>Вызывает событие Changed</summary>
        protected void RaiseChanged(System.EventArgs e) {
            Changed?.Invoke(this, e);
        }
        
        /// <summary>
        /// Child-control content changes are forwarded as Changed with this page as the sender.
        /// </summary>
        private void OnContentChanged(object s, System.EventArgs e) {
            RaiseChanged(e);
        }
        
        private void OnOptionClicked(object s, System.Windows.RoutedEventArgs e) {
            // Clicking an option refreshes the page so enabled and visible states follow the new
            // option values.
            this.RefreshView();
        }
    }
}

#pragma warning restore 1591
