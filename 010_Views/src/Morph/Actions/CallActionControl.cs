namespace Morph.Actions
{
	using System.Collections.Generic;

	using Morph.CSContracts;
	using Morph.CSContracts.Util;

	using Views;

	/// <summary>
	/// The call action's editor: here only its result table box filler, which the call-with-another-table editor
	/// calls (read from the older call and iterate editors' InitializeResultTableComboBox, over the called unit that
	/// the built CallableUnitDefinitionControl resolves).
	/// </summary>
	internal partial class CallActionControl
	{
		/// <summary>
		/// Fills the result table box: first an entry for the called unit's own result table (the default, entry 0),
		/// then the called project's or module's tables. A stored name that no table has is offered as a new table.
		/// </summary>
		public static void InitializeResultTableComboBox(TableListModel cboResultTable, CallableUnitDefinitionControl callableUnitDefinition, bool useDefaultResultTable, string resultTableName)
		{
			Table autoTable = new Table("(Table in called project)");
			List<Table> list = new List<Table>() { autoTable };

			// Without a resolved project or module only the default entry is offered; a stored table name is still
			// shown as a new table so it is not lost while the unit is missing.
			if (callableUnitDefinition.IsEmpty)
			{
				if (!useDefaultResultTable && !string.IsNullOrEmpty(resultTableName))
					cboResultTable.LoadTables(list, resultTableName, null, false, autoTable);
				else
					cboResultTable.LoadTables(list, autoTable, null, autoTable);
				return;
			}

			list.AddRange(callableUnitDefinition.Tables);

			if (useDefaultResultTable)
				cboResultTable.LoadTables(list, autoTable, null, autoTable);
			else if (!string.IsNullOrEmpty(resultTableName))
			{
				Table table = callableUnitDefinition.Tables.FindByKey(resultTableName);
				if (table != null)
					cboResultTable.LoadTables(list, table, null, autoTable);
				else
					cboResultTable.LoadTables(list, resultTableName, null, true, autoTable);
			}
			else
			{
				// With no result table set in the called unit, the first of its tables is preselected.
				Table defaultTable = callableUnitDefinition.ResultTable == null ? CollectionChecks.First(callableUnitDefinition.Tables) : callableUnitDefinition.ResultTable.Value;
				cboResultTable.LoadTables(list, defaultTable, null, autoTable);
			}
		}
	}
}
