/*
 * Lets the user edit a SQL create-table command: table name, the action to take when the table
 * already exists, the data-types mode, and either a simple or an advanced column list. OnViewShow
 * copies the command into the controls, ValidateChanges records each difference between the
 * controls and the command, and SaveToCommand writes the controls back. For the column lists, only
 * the one for the currently selected mode is compared and saved. oldDialectName holds the dialect
 * display name between connector changes, so a switch to a different dialect raises a clickable
 * warning that replaces the advanced column grid until it is clicked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;
using Morph.Controls;

namespace AnalysisViews
{
    internal sealed partial class CreateTableEditor : EditorPageBase
    {
        private string oldDialectName = string.Empty; // display name of the SQL dialect last seen; used in the warning message when the dialect changes

        public CreateTableEditor()
        {
            InitializeComponent();
            TableNameEditor.AllowQuotedLiteral();
            TableNameEditor.TrackSizeChanges();

            // Registers OnErrorTextClicked, so clicking the dialect-change warning clears it and
            // brings the advanced grid back.
            ErrorText.Initialize(AnalysisViews.Resources.GetString(-1667739942), 100, HorizontalAlignment.Center, OnErrorTextClicked);
        }

        public SqlCommandCreate GetCommand() => (SqlCommandCreate)GetCommandBase();

        public override void OnViewShow()
        {
            // The first-input notice is shown only while the action's first input is not
            // calculated.
            WpfUtil.SetVisibility(!GetCommandBase().Action.IsFirstInputCalculated, FirstInputNotice);

            // The editor gets a clone, and ValidateChanges later compares the editor's value with
            // the command's TableName through Equals.
            SetTableName(GetCommand().TableName.Clone());
            TableExistsCombo.Initialize<SqlCreateTableExistsAction>(GetCommand().TableExistsAction);
            SetDataTypesMode(GetCommand().DataTypesMode);

            SimpleColumns.SetColumns(GetCommand().SimpleColumns, GetCommand().Action.FirstInput);
            // Resets the command's simple list to a clone of what the control holds after loading,
            // so ValidateChanges compares against what the user first sees; the advanced list is
            // not resynced this way.
            GetCommand().SimpleColumns = SimpleColumns.GetColumns().Clone();
            AdvancedColumns.SetColumns(GetCommand().AdvancedColumns, GetCommand().Action.FirstInput);

            UpdateColumnsVisibility();
            // The stored dialect name becomes the baseline for the call below. For example, if the
            // command was saved with dialect 'A' and the connector now resolves to 'B', the
            // warning appears as soon as the view opens.
            oldDialectName = GetCommand().SqlDialectName;
            ErrorText.Text = string.Empty;

            OnSqlDialectChanged();
        }

        public override void ValidateChanges(ChangeRecorder c)
        {
            if (!GetTableName().Equals(GetCommand().TableName))
                c.AddModification(GetCommand(), "Table name", GetCommand().TableName, GetTableName());

            if (GetTableExistsAction() != GetCommand().TableExistsAction)
                c.AddModification(GetCommand(), "Table exists action", GetCommand().TableExistsAction, GetTableExistsAction());

            if (GetDataTypesMode() != GetCommand().DataTypesMode)
                c.AddModification(GetCommand(), "Data types mode", GetCommand().DataTypesMode, GetDataTypesMode());

            // Only the active mode's list is compared, so edits left in the hidden list are not
            // recorded; a null list from the control records nothing.
            if (GetDataTypesMode() == CreateTableDataTypesMode.Simple)
            {
                // SequenceEqual is order-sensitive, so reordering columns counts as a modification
                // even when ExportColumnComparer finds every column equal.
                if (SimpleColumns.GetColumns() != null && !SimpleColumns.GetColumns().SequenceEqual(GetCommand().SimpleColumns, new ExportColumnComparer()))
                    c.AddModification(GetCommand(), "Simple columns", GetCommand().SimpleColumns, SimpleColumns.GetColumns());
            }
            else
            {
                if (AdvancedColumns.GetColumns() != null && !AdvancedColumns.GetColumns().SequenceEqual(GetCommand().AdvancedColumns, new AdvancedColumnComparer()))
                    c.AddModification(GetCommand(), "Advanced columns", GetCommand().AdvancedColumns, AdvancedColumns.GetColumns());
            }
        }

        public override void SaveToCommand()
        {
            GetCommand().TableName = GetTableName();
            GetCommand().TableExistsAction = GetTableExistsAction();
            GetCommand().DataTypesMode = GetDataTypesMode();

            // The list for the inactive mode keeps whatever the command already held.
            if (GetDataTypesMode() == CreateTableDataTypesMode.Simple)
            {
                GetCommand().SimpleColumns = SimpleColumns.GetColumns();
            }
            else
            {
                GetCommand().AdvancedColumns = AdvancedColumns.GetColumns();
            }

            // When no dialect resolves, the command keeps its previous dialect name.
            SqlDialectBase dialect = GetSqlDialect();
            if (dialect != null)
                GetCommand().SqlDialectName = dialect.GetDisplayName();

            if (GetConnector() != null)
            {
                GetCommand().DataConnectorDisplayName = ContractsUtil.GetDisplayName(GetConnector().GetType());
                GetCommand().DriverName = GetConnector().DriverName;
            }
        }

        public override bool IsValid()
        {
            // Checks stop at the first failure: the table name first, then the column list of the
            // active mode only.
            if (TableNameEditor.ValidateForCommandBuilder("Table name", null) == false)
                return false;

            if (GetDataTypesMode() == CreateTableDataTypesMode.Simple)
            {
                if (SimpleColumns.ValidateColumns() == false)
                    return false;
            }
            else
            {
                if (AdvancedColumns.ValidateColumns() == false)
                    return false;
            }

            return true;
        }

        public override void ApplyConnector(DbDataConnectorBase connector)
        {
            // Reruns the exists-action capability checks against the new connector's dialect,
            // remaps advanced column types, and then checks whether the dialect changed.
            SetWarningLabel();

            AdvancedColumns.UpdateConnectorTypeMapping(connector);

            OnSqlDialectChanged();
        }

        /// <summary>
        /// Compares the current dialect's display name with oldDialectName. No previous name clears
        /// the advanced warning label, a different name sets the warning text, and the same name
        /// leaves any pending warning in place. Without a connector or dialect, nothing is recorded
        /// and only the visibility is refreshed.
        /// </summary>
        private void OnSqlDialectChanged()
        {
            if (GetConnector() != null)
            {
                SqlDialectBase dialect = GetSqlDialect();
                if (dialect != null)
                {
                    string newDialectName = dialect.GetDisplayName();

                    if (string.IsNullOrEmpty(oldDialectName))
                    {
                        AdvancedColumns.ClearWarnLabel();
                    }
                    else if (oldDialectName != newDialectName)
                    {
                        // Once ErrorText is non-empty, UpdateColumnsVisibility below hides the
                        // advanced grid and shows this text instead while in Advanced mode.
                        ErrorText.Text = "⚠ Selected SQL Dialect has changed from '" + oldDialectName + "' to '" + newDialectName + "'.\r\nThe new dialect will be used when creating the table. Column mappings might be inappropriate.\r\n(Click here to remove all column mappings.)";
                    }
                    else
                    {
                        // A pending warning stays until the user removes the column mappings.
                    }

                    oldDialectName = newDialectName;
                }
            }

            UpdateColumnsVisibility();
        }

        private void TableExistsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each exists action is checked against a different dialect capability, so the notice
            // must be recomputed on every selection.
            SetWarningLabel();
        }

        private void DataTypesMode_Changed(object sender, StringEventArgs e)
        {
            // Visibility is updated first, then column names from the list being left are merged
            // into the list being shown.
            UpdateColumnsVisibility();
            if (GetDataTypesMode() == CreateTableDataTypesMode.Advanced)
            {
                AdvancedColumns.MergeColumns(SimpleColumns.GetColumnNames());
            }
            else
            {
                SimpleColumns.MergeColumns(AdvancedColumns.GetColumnNames());
            }
        }

        private void OnErrorTextClicked(object sender, RoutedEventArgs e)
        {
            AdvancedColumns.ClearWarnLabel();
            // With ErrorText empty, UpdateColumnsVisibility shows the advanced grid again and
            // hides the warning.
            ErrorText.Text = string.Empty;

            UpdateColumnsVisibility();
        }

        /// <summary>
        /// Returns the first matching message for the selected action. For TruncateIfExists, the
        /// result is a plain note when truncation is supported and a warning when it is not. Any
        /// other action, or no dialect, yields an empty string, which SetWarningLabel uses to hide
        /// the notice.
        /// </summary>
        private string GetSqlDialectWarning()
        {
            SqlDialectBase dialect = GetSqlDialect();
            if (dialect == null)
                return string.Empty;

            if (GetTableExistsAction() == SqlCreateTableExistsAction.CreateIfNotExists && !dialect.IsCreateTableIfNotExistsSupported)
                return "⚠ Selected SQL Dialect does not support 'Create Table If Not Exists'. The table will be created without this property.";
            if (GetTableExistsAction() == SqlCreateTableExistsAction.OverwriteIfExists && !dialect.IsDropTableIfExistsSupported)
                return "⚠ Selected SQL Dialect does not support 'Drop Table If Exists'. The table must already exists before running the job!";
            if (GetTableExistsAction() == SqlCreateTableExistsAction.TruncateIfExists)
            {
                if (!dialect.IsTruncateSupported)
                    return "⚠ Selected SQL Dialect does not support 'Truncate Table'. The action will fail if the table exists.";
                else
                    return "Note: All existing rows of the table will be deleted, then new rows will be inserted if the table exists.";
            }
            return string.Empty;
        }

        /// <summary>
        /// In Simple mode, only the simple grid shows. In Advanced mode, exactly one of the
        /// advanced grid or the warning shows, depending on whether ErrorText has text. A pending
        /// warning is kept while in Simple mode and reappears after switching back.
        /// </summary>
        private void UpdateColumnsVisibility()
        {
            CreateTableDataTypesMode m = GetDataTypesMode();
            WpfUtil.SetVisibility(m == CreateTableDataTypesMode.Simple, SimpleColumns);
            bool warnLabelVisible = !string.IsNullOrEmpty(ErrorText.Text);
            WpfUtil.SetVisibility(m == CreateTableDataTypesMode.Advanced && !warnLabelVisible, AdvancedColumns);
            WpfUtil.SetVisibility(m == CreateTableDataTypesMode.Advanced && warnLabelVisible, ErrorText);

            GetContainerWindow().SetDefaultButtonEnabled();
        }

        private void SetWarningLabel()
        {
            SqlDialectNotice.Text = GetSqlDialectWarning();
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(SqlDialectNotice.Text), SqlDialectNotice);

            GetContainerWindow().SetDefaultButtonEnabled();
        }

        private TypifiedText GetTableName()
        {
            return TableNameEditor.TypifiedText;
        }

        private void SetTableName(TypifiedText value)
        {
            TableNameEditor.TypifiedText = value;
        }

        private SqlCreateTableExistsAction GetTableExistsAction()
        {
            return TableExistsCombo.SelectedEnumValue<SqlCreateTableExistsAction>();
        }

        private void SetTableExistsAction(SqlCreateTableExistsAction value)
        {
            TableExistsCombo.SelectedValue = value;
        }

        private CreateTableDataTypesMode GetDataTypesMode()
        {
            // The mode comes straight from the selected index, so the order of the DataTypesMode
            // items must match the enum's numeric values.
            return (CreateTableDataTypesMode)DataTypesMode.SelectedIndex;
        }

        private void SetDataTypesMode(CreateTableDataTypesMode value)
        {
            DataTypesMode.SelectedIndex = (int)value;
        }
    }
}
