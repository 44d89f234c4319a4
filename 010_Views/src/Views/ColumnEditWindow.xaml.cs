/*
 * Edits one table column in a modal dialog, either as a typed column with data type, not-null and
 * unique flags and per-type property values, or as a custom column given by definition text. Edit
 * sets the column and SQL dialect and then shows the window; its Loaded handler copies the column
 * into the controls, and OK validates and writes them back only when every check passes. The
 * stored type's property values are cloned on load and reused whenever that type is selected
 * again.
 */
namespace Views {
    internal sealed partial class ColumnEditWindow : DialogWindowBase {
        private ColumnItem column;
        private Morph.CSContracts.DataConnectors.SqlDialects.SqlDialectBase dialect;
        private Morph.CSContracts.AdvancedDataTypes.DataTypePropertyValueCollection originalPropertyValues;
        private Morph.CSContracts.AdvancedDataTypes.DataTypePropertyValueCollection currentPropertyValues;
        public ColumnEditWindow() {
            this.InitializeComponent();
        }
        public ColumnItem Column {
            get {
                return this.column;
            }
            set {
                this.column = value;
            }
        }
        public Morph.CSContracts.DataConnectors.SqlDialects.SqlDialectBase GetDialect() {
            return this.dialect;
        }
        public void SetDialect(Morph.CSContracts.DataConnectors.SqlDialects.SqlDialectBase e) {
            this.dialect = e;
        }
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            // Runs after base initialisation, so it overrides any SizeToContent set in markup and
            // the window keeps its set size instead of growing with its content.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
        }
        private void Window_Loaded(object e, System.Windows.RoutedEventArgs v) {
            try {
                this.LoadColumn();
            }
            catch (System.Exception @as) {
                ReportError(@as, null);
            }
        }
        private void LoadColumn() {
            // Detached while the combo is cleared, refilled and preselected, so those changes do
            // not rebuild property values; ShowPropertyEditors is called explicitly instead, and
            // the handler is attached again at the end.
            this.DataTypeCombo.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.DataTypeCombo_SelectionChanged);
            this.FillDataTypes();
            this.NameText.Text = this.Column.ColumnName;
            this.SetIsCustom(this.Column.IsCustom);
            if(this.Column.IsCustom) {
                this.SetDefinition(this.Column.Definition);
            }
            else {
                // The clone keeps the editors from touching Column.PropertyValues before OK;
                // current starts as the same instance, so the editors are bound to the clone.
                this.originalPropertyValues = this.Column.PropertyValues.Clone();
                this.currentPropertyValues = this.originalPropertyValues;
                this.SetIsNotNull(this.Column.IsNotNull);
                this.SetIsUnique(this.Column.IsUnique);
                this.SetDataTypeName(this.Column.DataTypeName);
                this.ShowPropertyEditors();
            }
            this.UpdateVisibility();
            this.DataTypeCombo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.DataTypeCombo_SelectionChanged);
        }
        private bool ValidateInput() {
            if(this.IsCustom()) {
                // Custom columns check only the definition text and skip the data type and
                // property checks.
                return ColumnNameValidator.ValidateTextBox(this.DefinitionText, StringTable.Lookup(1419671825), false, null);
            }
            // Checks stop at the first failure: the data type selection first, then the property
            // editors.
            if(this.DataTypeCombo.ValidateSelection(StringTable.Lookup(1419671840), null) == false) {
                return false;
            }
            if(this.PropertyValues.ValidateAll() == false) {
                return false;
            }
            return true;
        }
        private bool SaveColumn() {
            // Validation runs before any assignment, so a rejected input leaves the column
            // unchanged.
            if(this.ValidateInput() == false) {
                return false;
            }
            this.Column.IsCustom = this.IsCustom();
            if(this.IsCustom()) {
                // A custom column keeps its previous data type, flags and property values; only
                // the definition is replaced.
                this.Column.Definition = this.GetDefinition();
            }
            else {
                this.Column.DataTypeName = this.GetDataTypeName();
                this.Column.IsNotNull = this.GetIsNotNull();
                this.Column.IsUnique = this.GetIsUnique();
                // CommitAll runs on the editors before currentPropertyValues, the collection they
                // were given in ShowPropertyEditors, is stored on the column.
                this.PropertyValues.CommitAll();
                this.Column.PropertyValues = this.currentPropertyValues;
            }
            return true;
        }
        private void FillDataTypes() {
            // Needs SetDialect before Loaded; without a dialect this throws, and Window_Loaded
            // reports it.
            Morph.CSContracts.AdvancedDataTypes.DataType[] by = this.GetDialect().GetDataTypes();
            this.DataTypeCombo.Items.Clear();
            foreach (Morph.CSContracts.AdvancedDataTypes.DataType @as in by) {
                this.DataTypeCombo.Items.Add(@as);
            }
        }
        private void UpdatePropertyValues() {
            // Column.DataTypeName changes only in SaveColumn, so this compares against the stored
            // type: for a column stored as int, choosing varchar builds fresh values for varchar,
            // and choosing int again restores the loaded clone. Custom columns have no clone, so
            // every change gets fresh values.
            if(this.originalPropertyValues != null && this.Column.DataTypeName == this.GetDataTypeName()) {
                this.currentPropertyValues = this.originalPropertyValues;
            }
            else {
                this.currentPropertyValues = Morph.CSContracts.AdvancedDataTypes.DataTypePropertyValueCollection.FromDataType(this.GetDataType());
            }
        }
        private void ShowPropertyEditors() {
            // With no selected data type, for example when the stored name is not among the
            // dialect's types, the editors are cleared.
            if(this.GetDataType() != null) {
                this.PropertyValues.SetProperties(this.GetDataType().Props, this.currentPropertyValues);
            }
            else {
                this.PropertyValues.ClearEditors();
            }
        }
        private void UpdateVisibility() {
            // The two groups are toggled in opposite ways, so either the definition fields or the
            // typed-column fields are visible, never both.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.IsCustom(), new System.Windows.UIElement[] {
                        this.DefinitionLabel,
                        this.DefinitionText,
                        this.DefinitionHelpLabel});
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.IsCustom() == false, new System.Windows.UIElement[] {
                        this.DataTypeLabel,
                        this.DataTypeCombo,
                        this.NotNullCheck,
                        this.UniqueCheck,
                        this.PropertyValues});
        }
        private void ColumnKind_ValueChanged(object e, ValueChangedEventArgs v) {
            this.UpdateVisibility();
        }
        private void DataTypeCombo_SelectionChanged(object e, System.Windows.Controls.SelectionChangedEventArgs v) {
            try {
                this.UpdatePropertyValues();
                this.ShowPropertyEditors();
            }
            catch (System.Exception @as) {
                ReportError(@as, null);
            }
        }
        private void OkButton_Click(object e, System.Windows.RoutedEventArgs v) {
            try {
                if(this.SaveColumn()) {
                    this.DialogResult = new System.Nullable<bool>(true);
                }
            }
            catch (System.Exception @as) {
                ReportError(@as, null);
            }
        }
        private bool IsCustom() {
            // Index 1 means custom; any other index, including no selection, counts as a typed
            // column.
            return (this.ColumnKindRadio.SelectedIndex == 1);
        }
        private void SetIsCustom(bool e) {
            this.ColumnKindRadio.SelectedIndex = e ? 1 : 0;
        }
        private bool GetIsNotNull() {
            return this.NotNullCheck.IsChecked.Value;
        }
        private void SetIsNotNull(bool e) {
            this.NotNullCheck.IsChecked = new System.Nullable<bool>(e);
        }
        private bool GetIsUnique() {
            return this.UniqueCheck.IsChecked.Value;
        }
        private void SetIsUnique(bool e) {
            this.UniqueCheck.IsChecked = new System.Nullable<bool>(e);
        }
        private string GetDataTypeName() {
            return (this.DataTypeCombo.SelectedValue as string);
        }
        private void SetDataTypeName(string e) {
            this.DataTypeCombo.SelectedValue = e;
        }
        private Morph.CSContracts.AdvancedDataTypes.DataType GetDataType() {
            return (this.DataTypeCombo.SelectedItem as Morph.CSContracts.AdvancedDataTypes.DataType);
        }
        private string GetDefinition() {
            // Trimmed, so leading and trailing whitespace is not saved.
            return this.DefinitionText.Text.Trim();
        }
        private void SetDefinition(string e) {
            this.DefinitionText.Text = e;
        }
        public static bool Edit(ColumnItem e, Morph.CSContracts.DataConnectors.SqlDialects.SqlDialectBase v) {
            ColumnEditWindow by = new ColumnEditWindow();
            by.Column = e;
            by.SetDialect(v);
            // ShowDialog returns true only after OkButton_Click saves and sets DialogResult;
            // closing the window any other way gives false.
            return by.ShowDialog().Value;
        }
    }
}
