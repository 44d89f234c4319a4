using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.Actions.AdvancedDataTypes;
using Morph.Wpf.Common.Utils;

namespace Morph.Commands
{
    /// <summary>
    /// User control to specify the properties of a SQL CREATE TABLE command.
    /// </summary>
    internal partial class SqlCommandCreateControl : DataPanelBase
    {
        #region Constructors

        /// <summary>
        /// Prepares all the GUI stuff.
        /// </summary>
        public SqlCommandCreateControl()
        {
            this.InitializeComponent();
            ctlTableName.HideListOption();
            ctlTableName.HideFilterOption();
            // The tile's row button is wired to btnResetAdvanced_Click, which is the only way to
            // clear a dialect-change warning from within the panel.
            lblResetAdvanced.AddRowButton(MorphResx.SqlCreateMessages.CLICK_HERE_TO_RESOLVE_ADVANCED, 100, 5, HorizontalAlignment.Center, btnResetAdvanced_Click);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Type-casted version of the data model.
        /// </summary>
        public SqlCommandCreate CastedCommand => (SqlCommandCreate)GetSqlCommand();

        #endregion

        #region Overridables

        /// <summary>
        /// Applies the settings from the data object's public properties to the global controls.
        /// </summary>
        public override void ShowProperties()
        {
            // The prevalidation label is shown only when the first input is not calculated.
            WpfUtil.SetVisibility(!CastedCommand.Action.IsFirstInputCalculated, lblPrevalidation);

            // A clone is used so edits in the editor do not reach the model before Apply.
            // GetPropertyChanges relies on the two staying separate.
            TableName = CastedCommand.TableName.Clone();
            cboTableExistsAction.Initialize(CastedCommand.TableExistsAction);
            DataTypesMode = CastedCommand.DataTypesMode;
            ctlSimpleColumns.Initialize(CastedCommand.SimpleColumns, CastedCommand.Action.FirstInput);
            // The control's view of the columns is written back to the model. GetPropertyChanges
            // then compares against the same baseline, so opening the panel does not by itself
            // count as a change.
            CastedCommand.SimpleColumns = ctlSimpleColumns.Columns.Clone();
            ctlAdvancedColumns.Initialize(CastedCommand.AdvancedColumns, CastedCommand.Action.FirstInput);
            SetVisibilityOfControls();

            // This must be set before CheckNeedsResetAdvancedDataTypes. That way the dialect saved
            // with the command is compared with the current connector's dialect.
            _prevSqlDialectName = CastedCommand.SqlDialectName;
            lblResetAdvanced.Text = string.Empty;
            CheckNeedsResetAdvancedDataTypes();
        }

        /// <summary>
        /// Collects the changes that were made compared to the data model.
        /// </summary>
        /// <remarks>Does not change the data model.</remarks>
        /// <param name="propertyChanges">Collector of changed properties.</param>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!TableName.Equals(CastedCommand.TableName))
            {
                propertyChanges.AddItem(CastedCommand, Properties.Resources.SQLCOMMANDCREATECONTROL_TABLENAME, CastedCommand.TableName, TableName);
            }
            if (TableExistsAction != CastedCommand.TableExistsAction)
            {
                propertyChanges.AddItem(CastedCommand, Properties.Resources.SQLCOMMANDCREATECONTROL_TABLEEXISTSACTION, CastedCommand.TableExistsAction, TableExistsAction);
            }
            if (DataTypesMode != CastedCommand.DataTypesMode)
            {
                propertyChanges.AddItem(CastedCommand, Properties.Resources.SQLCOMMANDCREATECONTROL_DATATYPESMODE, CastedCommand.DataTypesMode, DataTypesMode);
            }
            // Only the columns of the active mode are compared. Edits made in the other mode are
            // neither reported nor applied.
            if (DataTypesMode == CreateTableDataTypesMode.Simple)
            {
                // If the control has no column list, no change is recorded for the columns.
                if (ctlSimpleColumns.Columns != null && !ctlSimpleColumns.Columns.SequenceEqual(CastedCommand.SimpleColumns, new ExportColumnComparer()))
                {
                    propertyChanges.AddItem(CastedCommand, Properties.Resources.SQLCOMMANDCREATECONTROL_SIMPLECOLUMNS, CastedCommand.SimpleColumns, ctlSimpleColumns.Columns);
                }
            }
            else
            {
                if (ctlAdvancedColumns.AdvancedColumns != null && !ctlAdvancedColumns.AdvancedColumns.SequenceEqual(CastedCommand.AdvancedColumns, new AdvancedColumnComparer()))
                {
                    propertyChanges.AddItem(CastedCommand, Properties.Resources.SQLCOMMANDCREATECONTROL_ADVANCEDCOLUMNS, CastedCommand.AdvancedColumns, ctlAdvancedColumns.AdvancedColumns);
                }
            }
        }

        /// <summary>
        /// Applies the visible state of the controls to the model.
        /// </summary>
        public override void Apply()
        {
            CastedCommand.TableName = TableName;
            CastedCommand.TableExistsAction = TableExistsAction;
            CastedCommand.DataTypesMode = DataTypesMode;
            // The mode that is not active keeps its previous value in the model.
            if (DataTypesMode == CreateTableDataTypesMode.Simple)
            {
                CastedCommand.SimpleColumns = ctlSimpleColumns.Columns;
            }
            else
            {
                CastedCommand.AdvancedColumns = ctlAdvancedColumns.AdvancedColumns;
            }
            // The dialect name is stored with the command so a later ShowProperties can detect
            // that the connector's dialect has changed. Without a dialect, the old name stays.
            SqlDialectBase dialect = CreateSqlDialect();
            if (dialect != null)
            {
                CastedCommand.SqlDialectName = dialect.GetDisplayName();
            }
            // The connector's display name and driver are recorded only when a connector exists;
            // otherwise the previous values remain.
            if (GetDataConnector() != null)
            {
                CastedCommand.DataConnectorDisplayName = GetDataConnector().GetType().GetDisplayName();
                CastedCommand.DriverName = GetDataConnector().DriverName;
            }
        }

        /// <summary>
        /// Reacts to an update of the data connector.
        /// </summary>
        /// <param name="dataConnector">New data connector.</param>
        public override void SetDataConnectorOverride(DbDataConnectorBase dataConnector)
        {
            // The message is refreshed first, the connector is then passed to the advanced grid,
            // and the reset check runs last against the new dialect.
            SetActionNotSupportedMessageVisibility();
            ctlAdvancedColumns.DataConnector = dataConnector;
            CheckNeedsResetAdvancedDataTypes();
        }

        #endregion

        #region Event handler registrations

        /// <summary>
        /// Help method for the event handlers to reset the dialect-dependent components.
        /// </summary>
        private void CheckNeedsResetAdvancedDataTypes()
        {
            if (GetDataConnector() != null)
            {
                SqlDialectBase dialect = CreateSqlDialect();
                if (dialect != null)
                {
                    string dialectName = dialect.GetDisplayName();
                    // An empty previous name means no dialect has been recorded yet. The advanced
                    // columns are then reset quietly, without a warning.
                    if (string.IsNullOrEmpty(_prevSqlDialectName))
                    {
                        ctlAdvancedColumns.Reset();
                    }
                    else
                        if (_prevSqlDialectName != dialectName)
                    {
                        // The dialect differs from the one the advanced types were made for. The
                        // warning text is kept until the user resets, and it also hides the
                        // advanced grid.
                        lblResetAdvanced.Text = $"{MorphResx.SqlCreateMessages.WARNING_SQL_DIALECT_CHANGED}{dialectName}{MorphResx.SqlCreateMessages.FROM}{_prevSqlDialectName}{MorphResx.SqlCreateMessages.RESET_ADVANCED}";
                    }
                    else
                    {
                        // A pending warning stays until the user resets the advanced columns.
                    }
                    // The current name is stored so that a later call with the same connector
                    // does not build the warning again.
                    _prevSqlDialectName = dialectName;
                }
            }
            // Visibility is refreshed even when there is no connector or dialect, so the mode
            // switch still takes effect.
            SetVisibilityOfControls();
        }

        /// <summary>
        /// Switch controls when table exists option is changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Arguments.</param>
        private void cboTableExistsAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetActionNotSupportedMessageVisibility();
        }

        /// <summary>
        /// Switch controls when data types mode is changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Arguments.</param>
        private void rsDataTypesMode_SelectionChanged(object sender, StringEventArgs e)
        {
            SetVisibilityOfControls();
            // The column selection is carried over between modes, so switching does not lose which
            // columns are chosen.
            if (DataTypesMode == CreateTableDataTypesMode.Advanced)
            {
                ctlAdvancedColumns.SelectColumns(ctlSimpleColumns.SelectedColumnNames);
            }
            else
            {
                ctlSimpleColumns.SelectColumns(ctlAdvancedColumns.SelectedColumnNames);
            }
        }

        /// <summary>
        /// Reset advanced data types.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Arguments.</param>
        private void btnResetAdvanced_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text removes the reset flag. The following visibility update shows the
            // advanced grid again.
            ctlAdvancedColumns.Reset();
            lblResetAdvanced.Text = string.Empty;
            SetVisibilityOfControls();
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Computes the correct message for the current action mode.
        /// </summary>
        /// <returns>The message, may be empty if everything is supported.</returns>
        private string GetCurrentActionNotSupportedMessage()
        {
            SqlDialectBase dialect = CreateSqlDialect();
            // Without a dialect, no action can be checked, so no warning is shown.
            if (dialect == null) return string.Empty; // no data connector selected
            // KeepExistingDataAdd needs CREATE TABLE IF NOT EXISTS, and DropExistingDataAdd needs
            // DROP TABLE IF EXISTS. A warning appears only when the dialect lacks the needed one.
            if (TableExistsAction == SqlCreateTableExistsAction.KeepExistingDataAdd && !dialect.IsCreateTableIfNotExistsSupported)
            {
                return MorphResx.SqlCreateMessages.WARNING_DBSYSTEM_NO_IFEXISTS;
            }
            if (TableExistsAction == SqlCreateTableExistsAction.DropExistingDataAdd && !dialect.IsDropTableIfExistsSupported)
            {
                return MorphResx.SqlCreateMessages.WARNING_DBSYSTEM_NO_DROP_IFEXISTS;
            }
            if (TableExistsAction == SqlCreateTableExistsAction.KeepExistingDataDeleteOldData)
            {
                if (!dialect.IsTruncateSupported)
                {
                    return MorphResx.SqlCreateMessages.WARNING_DBSYSTEM_NO_TRUNCATE;
                }
                else
                {
                    return MorphResx.SqlCreateMessages.WARNING_DBSYSTEM_NO_DELETE;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets the visibility of the controls based on the chosen mode.
        /// </summary>
        private void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(DataTypesMode == CreateTableDataTypesMode.Simple, ctlSimpleColumns);
            // A non-empty reset text works as the flag that advanced types must be reset first.
            // While it is set, the advanced grid is hidden and the reset tile is shown instead.
            bool need2Reset = !string.IsNullOrEmpty(lblResetAdvanced.Text);
            WpfUtil.SetVisibility(DataTypesMode == CreateTableDataTypesMode.Advanced && !need2Reset, ctlAdvancedColumns);
            WpfUtil.SetVisibility(DataTypesMode == CreateTableDataTypesMode.Advanced && need2Reset, lblResetAdvanced);
            // The layout is resized after every visibility change because the panel's height
            // depends on which rows are shown.
            GetActions().Resize();
        }

        /// <summary>
        /// Sets the visibility of the message based on the chosen mode.
        /// </summary>
        private void SetActionNotSupportedMessageVisibility()
        {
            lblActionMessage.Text = GetCurrentActionNotSupportedMessage();
            // The label is visible only when there is a message, so the actions that are supported
            // take up no space.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblActionMessage.Text), lblActionMessage);
            GetActions().Resize();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Name of the table to create or update.
        /// </summary>
        private TypifiedText TableName
        {
            get { return ctlTableName.TypifiedText; }
            set { ctlTableName.TypifiedText = value; }
        }

        /// <summary>
        /// Chosen mode to handle existing tables.
        /// </summary>
        private SqlCreateTableExistsAction TableExistsAction
        {
            get { return cboTableExistsAction.SelectedEnumValue<SqlCreateTableExistsAction>(); }
            set { cboTableExistsAction.SelectedValue = value; }
        }

        /// <summary>
        /// Chosen mode of specifying the columns' data types.
        /// </summary>
        private CreateTableDataTypesMode DataTypesMode
        {
            // The enum is cast straight to and from the radio index, so the radio options must
            // stay in the same order as the CreateTableDataTypesMode values.
            get { return (CreateTableDataTypesMode)rsDataTypesMode.SelectedIndex; }
            set { rsDataTypesMode.SelectedIndex = (int)value; }
        }

        /// <summary>
        /// Name of the SQL dialect of the previous data connector.
        /// </summary>
        private string _prevSqlDialectName = string.Empty;
        #endregion


    }
}
