using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Properties;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views
{
	sealed class TableListModel : FilterableDropDown<Table>
	{
		private bool isGrouped;
		protected Table placeholderTable;
		private string newTableName = string.Empty;

		public TableListModel()
		{
			SetItemProperty(ResourceStrings.ResolveString(548613903));
			SetItemHeader(ResourceStrings.ResolveString(548647704));
			SetGroupHeader(ResourceStrings.ResolveString(548578105));
			SetGroupProperty(ResourceStrings.ResolveString(548597318));
			SetHeaderText(ResourceStrings.ResolveString(548578105));
			SetIsMultiSelect(true);
		}

		public bool IsGrouped()
		{
			return isGrouped;
		}

		private void SetGrouped(bool b)
		{
			isGrouped = b;
		}

		public void LoadTables(IEnumerable<Table> input, Table basedOnTable, Table excludedTable, Table reference)
		{
			SetGrouped(false);
			LoadSortedTables(input, basedOnTable, excludedTable, reference);
		}

		public void LoadTables(IEnumerable<Table> input, string newTableName, Table excludedTable, bool addPlaceholder, Table reference)
		{
			SetGrouped(true);

			// The excluded table is removed before sorting, so it never appears even when it
			// equals the reference; tables are ordered by group name, then by name.
			List<Table> tables = input != null ? input.Except(new SingleItemList<Table>(excludedTable)).ToList() : new List<Table>();
			tables = tables.OrderBy(t => t.GroupName).ThenBy(v => v.Name).ToList();

			this.newTableName = newTableName;
			// The placeholder is built even when addPlaceholder is false, so GetSelectedTable and
			// GetSelectedTableName compare against a table that is not in the list and fall
			// through to the normal selection.
			placeholderTable = new Table { Name = this.newTableName + (addPlaceholder ? Res.AddDatasetVirtualTable : string.Empty) };
			if (addPlaceholder)
				tables.Insert(0, placeholderTable);

			// The reference table is moved to the top, ahead of the placeholder; Remove is a no-op
			// when it is absent, so a reference not in the input is still inserted.
			if (reference != null)
			{
				tables.Remove(reference);
				tables.Insert(0, reference);
			}

			// Passing null for the excluded and reference tables keeps LoadSortedTables from
			// sorting again away from the front; only the placeholder is passed as the
			// basedOnTable argument.
			LoadSortedTables(tables, placeholderTable, null, null);
		}

		private void LoadSortedTables(IEnumerable<Table> input, Table basedOnTable, Table excludedTable, Table reference)
		{
			// Sorting here re-orders everything, so any reference table is moved to the front only
			// after the sort.
			List<Table> tables = (excludedTable != null ? input.Except(new SingleItemList<Table>(excludedTable)) : input)
				.OrderBy(t => t.GroupName)
				.ThenBy(v => v.Name)
				.ToList();

			if (reference != null)
			{
				tables.Remove(reference);
				tables.Insert(0, reference);
			}

			SetItems(tables.Cast<Table>().ToList(), basedOnTable, null, false, 0);
		}

		public Table GetSelectedTable()
		{
			if (GetCurrentSelection() == null)
				return null;

			// Placeholder identity only counts in grouped mode; in the ungrouped load the field
			// may still hold a table from an earlier grouped load.
			if (IsGrouped() && GetCurrentSelection() == placeholderTable)
				return null; // they want to create a virtual table

			return GetCurrentSelection();
		}

		/// <summary>
		/// Fails when no table is selected: the callback runs first, then the list takes the focus
		/// and the error names it ('Foo is not specified.'), as the required combo box check does.
		/// </summary>
		public bool ValidateSelection(string name, Action beforeMessageCallback)
		{
			if (GetSelectedTable() != null)
				return true;

			beforeMessageCallback?.Invoke();
			Focus();
			MessageDialogs.ShowError($"{name} {Morph.CSContracts.Localization.Localizer.Localize("is not specified")}.", this);
			return false;
		}

		public string GetSelectedTableName()
		{
			if (GetCurrentSelection() == null)
				return null;

			// Returns the typed name without the placeholder suffix appended for display.
			if (IsGrouped() && GetCurrentSelection() == placeholderTable)
				return newTableName; // they want to create a virtual table

			return GetCurrentSelection().Name;
		}
	}
}
