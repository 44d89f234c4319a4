/*
 * Edits a create-table command. RefreshUi loads the command's table name, table-exists action,
 * data-types mode and columns into the controls. SetValuesForValidation records each field that
 * differs into a ChangeRecorder, and SetValuesToCommand writes the control values back. Only one
 * of the two column editors, simple or advanced, is shown at a time, and switching mode carries
 * the selected column names across. mPreviousSqlDialectName tracks the last dialect seen, so a
 * dialect change raises a banner that hides the advanced columns until the user resets data types.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.SqlDialects;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.CSContracts;
using Morph.Controls;
using Morph.CSContracts.AdvancedDataTypes;
using ExplorerResources = Resources.Model.Explorer.Resources;

namespace Views
{
	internal sealed partial class CreateTableView : CommandEditorBase4
	{
		/// <summary>
		/// Empty means no dialect has been recorded yet; SqlDialectSetUiState then resets advanced
		/// data types without raising a banner.
		/// </summary>
		private string mPreviousSqlDialectName = string.Empty;

		public CreateTableView()
		{
			this.InitializeComponent();
			this.SqlText.SelectParameterLabel();
			// The banner's button clears the banner text, which lets UpdateVisibility show the
			// advanced column list again.
			StatusBanner.AddRowButton(ExplorerResources.ClickValidate, 100d, new RoutedEventHandler(ResetDataTypes_Click));
		}

		public SqlCommandCreate GetCommand()
		{
			return (SqlCommandCreate)this.GetCommandBase();
		}

		public override void RefreshUi()
		{
			WpfUtil.SetVisibility(!this.GetCommandBase().Action.IsFirstInputCalculated, FirstInputWarning);
			SetTableName(GetCommand().TableName.Clone());
			TableExistsCombo.Initialize<Morph.CSContracts.SqlCreateTableExistsAction>(GetCommand().TableExistsAction);
			SetDataTypesMode(GetCommand().DataTypesMode);

			SimpleColumns.LoadColumns(GetCommand().SimpleColumns, GetCommand().Action.FirstInput);
			// The command takes a clone of the columns as the control resolved them against the
			// first input, so the command and the control do not hold the same list object.
			GetCommand().SimpleColumns = SimpleColumns.GetSelectedExportColumns().Clone();

            AdvancedColumns.LoadColumns(GetCommand().AdvancedColumns, GetCommand().Action.FirstInput);

			UpdateVisibility();
            // Set from the command before SqlDialectSetUiState, so a connector whose dialect
            // matches the stored name raises no banner, a different dialect raises one, and an
            // empty stored name triggers a data type reset.
            mPreviousSqlDialectName = GetCommand().SqlDialectName;
            StatusBanner.Text = string.Empty;

            SqlDialectSetUiState();
		}

		public override void SetValuesForValidation(ChangeRecorder traceData)
		{
		    // Each differing field is recorded with the command's value as old and the control's
		    // value as new; unchanged fields add nothing.
		    if (!GetTableName().Equals(GetCommand().TableName))
			{
				traceData.AddPropertyChange(GetCommand(), ExplorerResources.TableName, GetCommand().TableName, GetTableName());
			}
			if (GetTableExistsAction() != GetCommand().TableExistsAction)
			{
				traceData.AddPropertyChange(GetCommand(), ExplorerResources.TableExistsAction, GetCommand().TableExistsAction, GetTableExistsAction());
			}
			if (GetDataTypesMode() != GetCommand().DataTypesMode)
			{
				traceData.AddPropertyChange(GetCommand(), ExplorerResources.DataTypesMode, GetCommand().DataTypesMode, GetDataTypesMode());
			}
			// Only the active mode's column list is compared, and SetValuesToCommand writes only
			// that list, so the other mode's list in the command stays as it was.
			if (GetDataTypesMode() == CreateTableDataTypesMode.Simple)
			{
				// A null selection records nothing, and SequenceEqual with the comparer is
				// order-sensitive, so reordered columns count as a change.
				if (SimpleColumns.GetSelectedExportColumns() != null && !SimpleColumns.GetSelectedExportColumns().SequenceEqual(GetCommand().SimpleColumns, new ExportColumnComparer()))
				{
					traceData.AddPropertyChange(GetCommand(), ExplorerResources.Columns, GetCommand().SimpleColumns,
						SimpleColumns.GetSelectedExportColumns());
				}
			}
			else if (AdvancedColumns.GetColumns() != null && !AdvancedColumns.GetColumns().SequenceEqual(GetCommand().AdvancedColumns, new AdvancedColumnComparer()))
			{
				traceData.AddPropertyChange(GetCommand(), ExplorerResources.AdvancedColumns, GetCommand().AdvancedColumns,
				AdvancedColumns.GetColumns());
			}
		}

		public override void SetValuesToCommand()
		{
		    GetCommand().TableName = GetTableName();
            GetCommand().TableExistsAction = GetTableExistsAction();
			GetCommand().DataTypesMode = GetDataTypesMode();
			if (GetDataTypesMode() == CreateTableDataTypesMode.Simple)
			{
				GetCommand().SimpleColumns = SimpleColumns.GetSelectedExportColumns();
			}
			else
			{
				GetCommand().AdvancedColumns = AdvancedColumns.GetColumns();
			}
			// Without a dialect the stored dialect name is left unchanged, which
			// SqlDialectSetUiState compares against on the next refresh.
			SqlDialectBase dialect = GetSqlDialect();
			if (dialect != null)
			{
				GetCommand().SqlDialectName = dialect.GetDisplayName();
			}
			if (GetConnectorControl() != null)
			{
				GetCommand().DataConnectorDisplayName = ContractsUtil.GetDisplayName(GetConnectorControl().GetType());
				GetCommand().DriverName = GetConnectorControl().DriverName;
			}
		}

		public override bool ValidateInputs()
		{
			// Checks run in order (table name, then the active mode's columns) and stop at the
			// first failure.
			if (!SqlText.Validate(StringTable.Lookup(1419660359), null))
			{
				return false;
			}
			if (GetDataTypesMode() == CreateTableDataTypesMode.Simple)
			{
				if (!SimpleColumns.ValidateHasSelection())
				{
					return false;
				}
			}
			else if (!AdvancedColumns.ValidateColumns())
			{
				return false;
			}
			return true;
		}

		public override void OnDataConnectorChanged(DbDataConnectorBase dataConnector)
		{
			UpdateTableExistsWarning();
			AdvancedColumns.SetDataConnector(dataConnector);
			SqlDialectSetUiState();
		}

		private void SqlDialectSetUiState()
		{
			if (GetConnectorControl() != null && GetSqlDialect() != null)
			{
				// For example, a previous name "A" and a current name "B" build the banner from
				// the looked-up text, "A", warning part 1, "B" and warning part 2.
				var changedDialectName = GetSqlDialect().GetDisplayName();
				if (string.IsNullOrEmpty(mPreviousSqlDialectName))
				{
					AdvancedColumns.ResetDataTypes();
				}
				else if (mPreviousSqlDialectName != changedDialectName)
				{
					StatusBanner.Text = StringTable.Lookup(1419650777) + mPreviousSqlDialectName + ExplorerResources.DialectWarningPart1 + changedDialectName + ExplorerResources.DialectWarningPart2;
				}
				else
				{
					// A pending banner stays until the user resets the data types.
				}
				// Updated in every branch, so each change raises the banner only once; a later
				// refresh with the same dialect takes the empty branch and leaves an existing
				// banner in place.
				mPreviousSqlDialectName = changedDialectName;
			}
			// Runs even without a connector or dialect, so visibility always follows the current
			// mode and banner text.
			UpdateVisibility();
		}


		private void TableExistsAction_Changed(object sender, SelectionChangedEventArgs e)
		{
			UpdateTableExistsWarning();
		}

		private void DataTypesMode_Changed(object sender, ValueChangedEventArgs e)
		{
			UpdateVisibility();
			// Entering Advanced selects the names chosen in the simple list; entering Simple
			// copies the advanced selection back.
			if (GetDataTypesMode() == CreateTableDataTypesMode.Advanced)
			{
				AdvancedColumns.SelectColumnsByName(SimpleColumns.GetSelectedColumnNames());
				return;
			}

			SimpleColumns.SetSelectedColumns(AdvancedColumns.GetSelectedColumnNames());
		}

		private void ResetDataTypes_Click(object sender, RoutedEventArgs e)
		{
			AdvancedColumns.ResetDataTypes();
			StatusBanner.Text = string.Empty;
			UpdateVisibility();
		}

		private string GetTableExistsWarning()
		{
			var dialect = GetSqlDialect();
			if (dialect == null)
			{
				return string.Empty;
			}
			// The checks run in order and return only the first warning that matches.
			// TruncateTable always returns a message, either that the dialect does not support it
			// or a caution.
			if (GetTableExistsAction() == SqlCreateTableExistsAction.CreateTableIfNotExists && !dialect.IsCreateTableIfNotExistsSupported)
			{
				return ExplorerResources.SqlCreateTableIfNotExistsNotSupported;
			}
			if (GetTableExistsAction() == SqlCreateTableExistsAction.DropTableIfExists && !dialect.IsDropTableIfExistsSupported)
			{
				return ExplorerResources.SqlDropTableIfExistsNotSupported;
			}
			if (GetTableExistsAction() == SqlCreateTableExistsAction.TruncateTable)
			{
				if (!dialect.IsTruncateSupported)
				{
					return ExplorerResources.SqlTruncateNotSupported;
				}
				else
				{
					return ExplorerResources.TruncateTableWarning;
				}
			}
			return string.Empty;
		}

		private void UpdateVisibility()
		{
			WpfUtil.SetVisibility(GetDataTypesMode() == CreateTableDataTypesMode.Simple, SimpleColumns);
			// In Advanced mode, non-empty banner text replaces the column list. In Simple mode
			// both are hidden, but the text is kept.
			var statusBannerVisibility = !string.IsNullOrEmpty(StatusBanner.Text);
			WpfUtil.SetVisibility(GetDataTypesMode() == CreateTableDataTypesMode.Advanced && !statusBannerVisibility, AdvancedColumns);
			WpfUtil.SetVisibility(GetDataTypesMode() == CreateTableDataTypesMode.Advanced && statusBannerVisibility, StatusBanner);
			// The parent panel re-lays out its rows after visibility changes, so collapsed
			// controls free their space.
			GetParentPanel().SetPanelRowHeightAndSplitterVisibility();			
		}

		private void UpdateTableExistsWarning()
		{
			DataTypesWarning.Text = GetTableExistsWarning();
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(DataTypesWarning.Text), DataTypesWarning);		
			GetParentPanel().SetPanelRowHeightAndSplitterVisibility();			
		}

		private TypifiedText GetTableName()
		{
			return SqlText.TypifiedText;
		}

		private void SetTableName(TypifiedText value)
		{
			SqlText.TypifiedText = value;
		}

		public SqlCreateTableExistsAction GetTableExistsAction()
		{
			return TableExistsCombo.SelectedEnumValue<Morph.CSContracts.SqlCreateTableExistsAction>();
		}

		public void SetTableExistsAction(SqlCreateTableExistsAction value)
		{
			TableExistsCombo.SelectedValue = value;
		}

		public CreateTableDataTypesMode GetDataTypesMode()
		{
			// The selector index is cast straight to the enum, so the selector's item order must
			// match the enum values.
			return (CreateTableDataTypesMode)DataTypesSelector.SelectedIndex;
		}

		public void SetDataTypesMode(CreateTableDataTypesMode value)
		{
			DataTypesSelector.SelectedIndex = (int)value;
		}
	}
}
