/*
 * Edits a drop or truncate SQL command, holding its table name in TableSource and its no-table
 * action as ActionSelector's selected index. InitializeAsync copies the command's values into
 * these controls. Validate records each value that differs from the command, and ApplyToCommand
 * writes both values back. Connect, given a non-null connector, uses the dialect from GetDialect
 * to set the truncate warning and hint labels, then loads the table names. The event handlers and
 * private helpers switch label and text box visibility and refresh the parent panel after each
 * change.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for DropTruncateBehavior.xaml
    /// </summary>
    internal sealed partial class DropTruncateBehavior : CommandEditorBase5
    {
        public DropTruncateBehavior()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts the base command, so it throws if the editor was given a command that is neither
        /// drop nor truncate.
        /// </summary>
        public SqlCommandDropTruncateBase Command()
        {
            return (SqlCommandDropTruncateBase)GetSqlCommand();
        }

        public override async void InitializeAsync()
        {
            // The table name is awaited first, so the action selector and visibility are only set
            // after TableSource has selected the name.
            await setTableName(Command().TableName.Clone());
            setNoTableAction(Command().NoTableAction);
            adjustNoTableActionVisibility();
        }

        public override void Validate(ButtonState recorder)
        {
            // Each property is recorded on its own with its old and new value, so an unchanged
            // property adds nothing to the recorder.
            if (!GetTableName().Equals(Command().TableName))
            {
                recorder.RecordChange(Command(), StringTable.Get(1647298026), Command().TableName, GetTableName());
            }

            if (GetNoTableAction() != Command().NoTableAction)
            {
                recorder.RecordChange(Command(), StringTable.Get(1647231735), Command().NoTableAction, GetNoTableAction());
            }
        }

        public override void ApplyToCommand()
        {
            Command().TableName = GetTableName();
            Command().NoTableAction = GetNoTableAction();
        }

        public override bool CanApply()
        {
            // Applying is refused while TableSource reports an invalid table selection.
            if (!TableSource.ValidateSelection(StringTable.Get(1647298051), null))
                return false;

            return true;
        }

        public override async void Connect(DbDataConnectorBase connector)
        {
            // A null connector leaves the labels and table list as they are.
            if (connector != null)
            {
                // Both labels are set before the awaited table load, so they are correct while the
                // names are still loading.
                adjustIfExistsVisibilityAndText();
                showWarningQuery();
                await TableSource.LoadTableNamesAsync(connector, null);
            }
        }

        public override void ReleaseResources()
        {
            TableSource.Dispose();
        }

        #region Event Handlers

        private void onReload(object sender, StringEventArgs e)
        {
            showWarningQuery();
        }

        private void onDestinationTableNameChanged(object sender, EventArgs e)
        {
            // Clearing the text here makes the following visibility update hide the text box.
            TableNameTextBox.Text = string.Empty;
            adjustNoTableActionVisibility();
        }

        private void onNoTableActionChanged(object sender, SearchTextEventArgs e)
        {
            TableNameTextBox.SetText(e.GetSearchText(), null);
            adjustNoTableActionVisibility();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The text box is shown only while it holds text. The parent panel is then refreshed so
        /// that its layout follows the change.
        /// </summary>
        private void adjustNoTableActionVisibility()
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(TableNameTextBox.Text), TableNameTextBox);
            GetParentPanel().Refresh();
        }

        private void showWarningQuery()
        {
            string msg = generateWarningMessage();

            ActionHintLabel.Text = msg;

            WpfUtil.SetVisibility(!string.IsNullOrEmpty(ActionHintLabel.Text), ActionHintLabel);
            GetParentPanel().Refresh();
        }

        /// <summary>
        /// An empty result hides ActionHintLabel in showWarningQuery. A message is returned only
        /// when the action is Ignore: for a drop it needs a dialect without drop-if-exists support,
        /// and for a truncate the message depends on whether the dialect supports truncate.
        /// </summary>
        private string generateWarningMessage()
        {
            SqlDialectBase dialect = GetDialect();

            if (dialect == null)
            {
                return string.Empty;
            }

            if (GetSqlCommand() is SqlCommandDrop)
            {
                if (GetNoTableAction() == SqlDropTruncateNoTableAction.Ignore && !dialect.IsDropTableIfExistsSupported)
                {
                    return "The SQL Server database does not support DROP TABLE IF EXISTS prior to SQL Server 2016.  Consider using a SQL Server Management Object with this expression to avoid problems.";
                }
            }
            else if (GetSqlCommand() is SqlCommandTruncate)
            {
                if (GetNoTableAction() == SqlDropTruncateNoTableAction.Ignore)
                {
                    if (dialect.IsTruncateSupported)
                    {
                        return "The Truncate command is supported for this database; however, the scope and constraints differ from database to database.  Review the documentation for Truncate and / or test prior to use.  For instance, PostgreSQL supports truncating tables regardless of whether foreign key referential integrity exists.  However, if used with the ChildFirst or ParentFirst subscriptions, there is no guarantee that all rows will be deleted irrespective of the setting for postgresql.truncate.cascade property.  Consider manually setting a drop value of true to avoid this problem.";
                    }
                    else
                    {
                        return "The Truncate command isn't reliably supported for this database and will produce errors during exection; try Drop instead.  Also, consider using a SQL Server Management Object with this expression to avoid problems.";
                    }
                }
            }

            return string.Empty;
        }

        private void adjustIfExistsVisibilityAndText()
        {
            // With no dialect the warning is hidden, because truncate support cannot be checked.
            SqlDialectBase dialect = GetDialect();

            if (dialect == null)
            {
                WpfUtil.SetVisibility(false, TruncateWarningLabel);
            }
            else
            {
                // Shown only for a truncate command on a dialect that does not support truncate.
                // Drop commands never show it.
                WpfUtil.SetVisibility(GetSqlCommand() is SqlCommandTruncate && !dialect.IsTruncateSupported, TruncateWarningLabel);
            }

            GetParentPanel().Refresh();
        }

        private TypifiedText GetTableName()
        {
            return TableSource.GetCurrentValue();
        }

        private async Task setTableName(TypifiedText text)
        {
            await TableSource.SelectValue(text);
        }

        private SqlDropTruncateNoTableAction GetNoTableAction()
        {
            // The combo box index is read directly as the enum value, so item order must match the
            // enum's numbering, for example index 0 maps to value 0.
            return (SqlDropTruncateNoTableAction)ActionSelector.SelectedIndex;
        }

        private void setNoTableAction(SqlDropTruncateNoTableAction action)
        {
            ActionSelector.SelectedIndex = (int)action;
        }

        #endregion
    }
}
