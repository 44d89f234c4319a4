/*
 * Edits a database connector's schema filter: the on/off flag, the mode and the schema name list.
 * BindConnector stores the connector and loads its values. The list is bound as a clone of
 * connector.Schemas, and the panel edits that bound collection directly. SaveToConnector writes
 * the values back. ValidateSchemas should pass before saving, since it checks the mode and the
 * list contents. The import button reads the schema names from the connector itself, so a
 * connector must be bound first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Editors {
    /// <summary>
    /// Interaction logic for SchemaFilterPanel.xaml
    /// </summary>

    internal sealed partial class SchemaFilterPanel : UserControl {
        private DbDataConnectorBase connector;

        public SchemaFilterPanel() {
            InitializeComponent();

            // The order of these two calls sets the item index that GetFilterMode and
            // SetFilterMode cast to and from FilterSchemasMode.
            FilterModeSelector.fux(ResourceStrings.ade(-272398638), null, null, null, null);
            FilterModeSelector.fux(ResourceStrings.ade(-272398654), null, null, null, null);

            UpdateAddButton();
        }

        public void LoadFromConnector() {
            // With no connector bound, the controls keep their current values.
            if (connector != null) {
                SetFilterEnabled(connector.FilterSchemas);
                SetFilterMode(connector.FilterSchemasMode);
                SetSchemas(connector.Schemas.Clone());
            }
        }

        /// <summary>
        /// A disabled filter always passes. Exclude mode with an empty list fails, and so does any
        /// blank entry. Every failure calls onError, if given, before it shows a message.
        /// </summary>
        public bool ValidateSchemas(Action onError) {
            if (!IsFilterEnabled()) {
                return true;
            }

            if (GetFilterMode() == Morph.CSContracts.FilterSchemasMode.Exclude && !GetSchemas2().Any()) {
                if (onError != null) {
                    onError();
                }

                NewSchemaTextBox.Focus();
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272398606));

                return false;
            }

            foreach (string l_schema in GetSchemas2()) {
                if (string.IsNullOrWhiteSpace(l_schema)) {
                    if (onError != null) {
                        onError();
                    }

                    ControlHelpers.cct(SchemasList, l_schema, ResourceStrings.ade(-272398710));
                    MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272398662));

                    return false;
                }
            }

            // The last check goes through ValidationHelper.cbe, which gets FindSchemaControl to
            // locate the text box for a schema.
            if (!ValidationHelper.cbe(GetSchemas2(), this.FindSchemaControl, ResourceStrings.ade(-272399015), onError)) {
                return false;
            }

            return true;
        }

        public void SaveToConnector() {
            SaveToConnector(connector);
        }

        /// <summary>
        /// Writes a copy of the bound list, so later edits in the panel do not reach the target.
        /// </summary>
        public void SaveToConnector(DbDataConnectorBase target) {
            target.FilterSchemas = IsFilterEnabled();
            target.FilterSchemasMode = GetFilterMode();
            target.Schemas = GetSchemas2().Clone();
        }

        private void FilterCheckBox_CheckedChanged(object sender, System.Windows.RoutedEventArgs e) {
            WpfUtil.SetVisibility(IsFilterEnabled(), SchemaListPanel, SchemaScrollHost);
        }

        /// <summary>
        /// Finds the row's index through its ContentPresenter container and writes the trimmed text
        /// into the bound collection. The value is written only when it differs, so an unchanged
        /// entry is not reassigned.
        /// </summary>
        private void SchemaTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox l_textBox = (TextBox)sender;
            ContentPresenter l_presenter = WpfUtil.FindParentByType<ContentPresenter>(l_textBox);
            int l_index = SchemasList.ItemContainerGenerator.IndexFromContainer(l_presenter);
            string l_text = l_textBox.Text.Trim();

            if (GetSchemas2()[l_index] != l_text) {
                GetSchemas2()[l_index] = l_text;
            }
        }

        private void RemoveButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            ImageButton l_button = (ImageButton)sender;
            // The button's Tag holds the schema string, and that value is removed from the
            // collection.
            GetSchemas2().Remove((string)l_button.Tag);
        }

        private void AddButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (!ValidationHelper.cbe(NewSchemaTextBox, ResourceStrings.ade(-272425125), false)) {
                return;
            }

            // The duplicate check ignores case, so "Sales" is rejected when "sales" is already
            // listed.
            if (GetSchemas2().Any(this.IsSameAsNewSchemaName)) {
                NewSchemaTextBox.Focus();
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272399025));
                return;
            }

            GetSchemas2().Add(GetNewSchemaName());
            // Clearing the box fires NewSchemaTextBox_TextChanged, which disables the add button
            // again.
            NewSchemaTextBox.Text = string.Empty;
        }

        private void ImportButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            try {
                // Runs synchronously with no cancellation, and needs a bound connector.
                List<string> l_availableSchemas = DataAccessorsFactory.CreateReader(connector).GetSchemas(CancellationToken.None);
                List<string> l_selectedSchemas = new List<string>();

                if (!SchemaPicker.gpp(l_availableSchemas, ref l_selectedSchemas, ResourceStrings.ade(-272399078), ResourceStrings.ade(-272399089), WpfUtil.FindParentByType<System.Windows.Window>(this))) {
                    return;
                }

                // Existing names are matched without regard to case, and names added in this loop
                // count too. With ["dbo"] listed and ["DBO", "sales"] picked, only "sales" is
                // added.
                foreach (string l_schema in l_selectedSchemas) {
                    if (!GetSchemas2().Contains(l_schema, StringComparer.InvariantCultureIgnoreCase)) {
                        GetSchemas2().Add(l_schema);
                    }
                }
            } catch (Exception l_e) {
                // A failure is logged and shown, and the list keeps whatever was added before it.
                ErrorLogger.brn(l_e);
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272399066) + l_e.Message);
            }
        }

        private void NewSchemaTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            UpdateAddButton();
        }

        private void UpdateAddButton() {
            // The add button is enabled only when the new name has text left after trimming.
            AddButton.IsEnabled = !string.IsNullOrEmpty(GetNewSchemaName());
        }

        private Control FindSchemaControl(string schema) {
            return WpfUtil.FindItemControl<TextBox>(SchemasList, schema, ResourceStrings.ade(-272398710));
        }

        public DbDataConnectorBase GetConnector() {
            return connector;
        }

        public void BindConnector(DbDataConnectorBase value) {
            connector = value;
            this.LoadFromConnector();
        }

        public bool IsFilterEnabled() {
            // Assumes the check box never holds an indeterminate (null) state.
            return FilterCheckBox.IsChecked.Value;
        }

        public void SetFilterEnabled(bool value) {
            FilterCheckBox.IsChecked = value;
        }

        public Morph.CSContracts.FilterSchemasMode GetFilterMode() {
            return (Morph.CSContracts.FilterSchemasMode)FilterModeSelector.jti();
        }

        public void SetFilterMode(Morph.CSContracts.FilterSchemasMode value) {
            FilterModeSelector.fux((int)value);
        }

        /// <summary>
        /// Casts the list's ItemsSource, so the list must be bound to a StringCollection, as
        /// SetSchemas does.
        /// </summary>
        public StringCollection GetSchemas2() {
            return (StringCollection)SchemasList.ItemsSource;
        }

        public void SetSchemas(StringCollection value) {
            SchemasList.ItemsSource = value;
        }

        public string GetNewSchemaName() {
            return NewSchemaTextBox.Text.Trim();
        }

        private bool IsSameAsNewSchemaName(string schema) {
            return StringUtil.AreStringsEqualCaseInsensitive(schema, this.GetNewSchemaName());
        }
    }
}
