/*
 * Edits a command that creates an SQL table: the table name, what to do when the table already
 * exists, and the column list. PopulateFromCommand must run first, because it loads the command
 * into the controls. After that, ValidateInput checks the controls, ReportChanges lists
 * differences from the command, and ApplyToCommand writes the controls back. A warning below the
 * exists-action choice is recomputed whenever the selection or the database connection changes,
 * based on what the connection's SQL dialect supports.
 */
namespace Views {
    using System.Linq;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.DataConnectors.SqlDialects;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Interaction logic for CreateSqlTableEditorControl.xaml
    /// </summary>
    internal sealed partial class CreateSqlTableEditorControl : CommandEditorBase2 {
        public CreateSqlTableEditorControl() {
            this.InitializeComponent();

            this.TableNameBox.ShowTextAndParameter();
        }

        public SqlCommandCreate GetCommand() {
            return (SqlCommandCreate)this.GetItem();
        }

        public override void PopulateFromCommand() {
            // The pending-input notice shows only while the first input of the owning
            // transformation has not been calculated yet.
            WpfUtil.SetVisibility(!this.GetCommand().Transformation.IsFirstInputCalculated, this.InputPendingNotice);

            // A clone goes into the box instead of the command's own name instance, so
            // ReportChanges can still compare the edited value with the stored one.
            this.SetTableName(this.GetCommand().TableName.Clone());
            this.TableExistsCombo.Initialize<SqlCreateTableExistsAction>(this.GetCommand().TableExistsAction);
            this.ColumnsEditor.Initialize(this.GetCommand().Columns, this.GetCommand().Transformation.FirstInput);
            // After the column editor is initialized from the stored columns and the first input,
            // its column list is written back into the command. Whatever Initialize adjusted
            // becomes the baseline and is not later reported as a change by the user.
            this.GetCommand().Columns = this.ColumnsEditor.GetColumns().Clone();
        }

        public override void ReportChanges(ChangeList result) {
            if (!this.GetTableName().Equals(this.GetCommand().TableName))
                result.Changed(this.GetCommand(), nameof(SqlCommandCreate.TableName), this.GetCommand().TableName, this.GetTableName());

            if (this.GetTableExistsAction() != this.GetCommand().TableExistsAction)
                result.Changed(this.GetCommand(), nameof(SqlCommandCreate.TableExistsAction), this.GetCommand().TableExistsAction, this.GetTableExistsAction());

            // A null column list from the editor reports nothing. Otherwise the columns are
            // compared item by item in order with ExportColumnComparer, so a reordering alone
            // counts as a change.
            if (this.ColumnsEditor.GetColumns() != null && !this.ColumnsEditor.GetColumns().SequenceEqual(this.GetCommand().Columns, new ExportColumnComparer()))
                result.Changed(this.GetCommand(), nameof(SqlCommandCreate.Columns), this.GetCommand().Columns, this.ColumnsEditor.GetColumns());
        }

        public override void ApplyToCommand() {
            this.GetCommand().TableName = this.GetTableName();
            this.GetCommand().TableExistsAction = this.GetTableExistsAction();
            this.GetCommand().Columns = this.ColumnsEditor.GetColumns();
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, so column validation is skipped
        /// while the table name is invalid.
        /// </summary>
        public override bool ValidateInput() {
            if (!this.TableNameBox.IsInputValid(StringTable.Get(-891085592)))
                return false;
            if (!this.ColumnsEditor.Validate())
                return false;

            return true;
        }

        /// <summary>
        /// The warning depends on the dialect of the new connection, so it is recomputed here.
        /// </summary>
        public override void OnConnectionChanged(DbDataConnectorBase opener) {
            this.UpdateExistsWarning();
        }

        private TypifiedText GetTableName() {
            return this.TableNameBox.TypifiedText;
        }

        private void SetTableName(TypifiedText value) {
            this.TableNameBox.TypifiedText = value;
        }

        public SqlCreateTableExistsAction GetTableExistsAction() {
            return this.TableExistsCombo.SelectedEnumValue<SqlCreateTableExistsAction>();
        }

        public void SetTableExistsAction(SqlCreateTableExistsAction value) {
            this.TableExistsCombo.SelectedValue = value;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.UpdateExistsWarning();
        }

        private string GetExistsWarningText() {
            var dialect = this.GetSqlDialect();
            // Without a dialect no support can be checked, and no warning is shown.
            if (null == dialect) return string.Empty;

            if (this.GetTableExistsAction() == SqlCreateTableExistsAction.CreateTableIfNotExists && !dialect.IsCreateTableIfNotExistsSupported)
                return Strings.SqlCreateTableExistsActionNotSupported;

            if (this.GetTableExistsAction() == SqlCreateTableExistsAction.DropTableIfExists && !dialect.IsDropTableIfExistsSupported)
                return Strings.SqlCreateTableExistsActionNotSupported;

            // Deleting rows always gives a non-empty text when a dialect exists: a note when
            // truncation is supported, otherwise a not-supported message.
            if (this.GetTableExistsAction() == SqlCreateTableExistsAction.DeleteRowsInTable)
                return dialect.IsTruncateSupported ? StringTable.Get(-891060756) : Strings.SqlCreateYableDeleteRowsNotSupported;

            return string.Empty;
        }

        private void UpdateExistsWarning() {
            var warning = this.GetExistsWarningText();
            this.ExistsWarning.Text = warning;
            // Visibility follows the text, so an empty string hides the warning; the host dialog's
            // validation link is refreshed afterwards.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.ExistsWarning.Text), this.ExistsWarning);
            this.GetHostDialog().UpdateValidationLink();
        }
    }
}
