/*
 * Edits the table name and no-table action of a SQL drop or truncate command in a WPF panel.
 * ShowProperties loads the command's values into the table-name control and the selector,
 * GetPropertyChanges reports what differs, and Apply writes the values back. Setting a data
 * connector uses the dialect it creates to show or hide two warning labels, then initializes the
 * table-name control asynchronously. That control's success and failure events update an error
 * label, and each visibility change ends with GetActions().Resize() so the panel refits its
 * contents.
 */
using System;

using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database.SqlDialects;
using static Morph.CSContracts.Language;
using Morph.Wpf.Common.Utils;


namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for SqlCommandDropTruncateControl.xaml
    /// </summary>
    internal partial class SqlCommandDropTruncateControl : DataPanelBase
    {
        #region Constructors

        public SqlCommandDropTruncateControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// A hard cast, so it throws if GetSqlCommand returns a command that is not a
        /// SqlCommandDropTruncateBase.
        /// </summary>
        public SqlCommandDropTruncateBase CastedCommand => (SqlCommandDropTruncateBase) GetSqlCommand();


        #endregion


        #region Methods

        /// <summary>
        /// This is async void, so the caller is not made to wait. NoTableAction and the label
        /// layout are set only after the table name has been set.
        /// </summary>
        public override async void ShowProperties()
        {
            await SetTableName(CastedCommand.TableName.Clone());
            NoTableAction = CastedCommand.NoTableAction;
            SetAvailabilityOfControls();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Only values that differ are recorded, each with its old and new value, so an
            // unchanged panel adds nothing.
            if (!TableName.Equals(CastedCommand.TableName))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.TableName), CastedCommand.TableName,
                                        TableName);
            }
            if (NoTableAction != CastedCommand.NoTableAction)
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.NoTableAction),
                                        CastedCommand.NoTableAction, NoTableAction);
            }
        }

        /// <summary>
        /// Writes both values unconditionally, without the comparison GetPropertyChanges makes.
        /// </summary>
        public override void Apply()
        {
            CastedCommand.TableName = TableName;
            CastedCommand.NoTableAction = NoTableAction;
        }

        /// <summary>
        /// A null connector leaves the labels and the table-name control as they were. The warnings
        /// are refreshed before the asynchronous initialization starts.
        /// </summary>
        public override async void SetDataConnectorOverride(DbDataConnectorBase dataConnector)
        {
            if (dataConnector != null)
            {
                SetCommandNotSupportedMessageVisibility();
                SetActionNotSupportedMessageVisibility();

                await ctlTableName.InitializeAsync(dataConnector, null);
            }
        }

        public override void Dispose()
        {
            ctlTableName.Dispose();
        }

        /// <summary>
        /// Keeps the action warning in step with the selected option.
        /// </summary>
        private void rsNoTableAction_SelectionChanged(object sender, StringEventArgs e)
        {
            SetActionNotSupportedMessageVisibility();
        }

        private void ctlTableName_ShowTablesSuccess(object sender, EventArgs e)
        {
            lblMessage.Text = string.Empty;
            SetAvailabilityOfControls();
        }

        private void ctlTableName_ShowTablesException(object sender, ExceptionEventArgs e)
        {
            // Puts the exception into lblMessage, which makes its text non-empty, so the next call
            // shows the label.
            lblMessage.ShowError(e.GetException(), null, string.Empty);
            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            // The label is visible only while it has text. The success handler clears the text,
            // which hides the label.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
            GetActions().Resize();
        }

        /// <summary>
        /// Returns empty when no dialect is available or the option is fine. For example, a
        /// truncate command with DoAction on a dialect without truncate support gets the
        /// alternative-action message, and with truncate support it gets the other truncate
        /// message.
        /// </summary>
        private string GetCurrentActionNotSupportedMessage()
        {
            SqlDialectBase dialect = CreateSqlDialect();
            if (dialect == null)
            {
                return string.Empty;
            }
            if (CastedCommand is SqlCommandDrop)
            {
                if (NoTableAction == SqlDropTruncateNoTableAction.DoAction && !dialect.IsDropTableIfExistsSupported)
                {
                    return Resources.ACTION_NOT_SUPPORTED_FOR_COMMAND_DROP;
                }
            }
            else if (CastedCommand is SqlCommandTruncate)
            {
                if (NoTableAction == SqlDropTruncateNoTableAction.DoAction)
                {
                    if (dialect.IsTruncateSupported)
                    {
                        return Resources.ACTION_NOT_SUPPORTED_FOR_COMMAND_TRUNCATE;
                    }
                    return Resources.ALTERNATIVE_ACTION_NOT_SUPPORTED_FOR_COMMAND_TRUNCATE;
                }
            }
            return string.Empty;
        }

        private void SetCommandNotSupportedMessageVisibility()
        {
            SqlDialectBase dialect = CreateSqlDialect();
            if (dialect == null)
            {
                WpfUtil.SetVisibility(false, lblNotSupported);
            }
            else
            {
                // Only a truncate command on a dialect without truncate support shows this label,
                // and a drop command never does.
                WpfUtil.SetVisibility(CastedCommand is SqlCommandTruncate && !dialect.IsTruncateSupported, lblNotSupported);
            }
            GetActions().Resize();
        }

        private void SetActionNotSupportedMessageVisibility()
        {
            string actionNotSupportedMessage = GetCurrentActionNotSupportedMessage();
            lblActionMessage.Text = actionNotSupportedMessage;
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblActionMessage.Text), lblActionMessage);
            GetActions().Resize();
        }

        private TypifiedText TableName => ctlTableName.GetTypifiedText();

        private async Task SetTableName(TypifiedText tableName)
        {
            await ctlTableName.SetTypifiedTextAsync(tableName);
        }


        /// <summary>
        /// The selector index is cast directly to the enum, so the order of the selector's items
        /// must match the enum's numeric values.
        /// </summary>
        private SqlDropTruncateNoTableAction NoTableAction
        {
            get { return (SqlDropTruncateNoTableAction) rsNoTableAction.SelectedIndex; }
            set { rsNoTableAction.SelectedIndex = (int) value; }
        }


        #endregion
    }
}
