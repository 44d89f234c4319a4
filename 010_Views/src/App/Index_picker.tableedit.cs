/*
 * Feeds a selectable list of tables, sorted by group name and then by name, in one of two modes.
 * The first SetTables overload sets plain selection. The second sets new-table mode, where a
 * placeholder table stands for a table that does not exist yet. GetSelectedTable and
 * GetSelectedName turn a selected placeholder into null or into the typed name. Call one of the
 * SetTables overloads first, so that the mode flag and the placeholder match the list that was
 * shown.
 */
namespace App
{
    using Morph.CSContracts;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class TableSelectionModel : SelectableListBase<Table>
    {
        /// <summary>
        /// True only after the new-table overload of SetTables has run; the first overload resets
        /// it to false.
        /// </summary>
        private bool newTableMode;
        private Table placeholderTable;
        private string newTableName = string.Empty;

        public TableSelectionModel()
        {
            SetItemText("Name");
            SetItemName("Table Name");
            SetItemSuppress("Tables, Charts, & Data Views");
            SetItemAugmentAs("Create new table");
            SetItemFilterBy("Tables, Charts, & Data Views");
            SetItemAugment(true);
        }

        public bool IsNewTableSelected()
        {
            return newTableMode;
        }

        private void SetNewTableMode(bool value)
        {
            newTableMode = value;
        }

        public void SetTables(IEnumerable<Table> tables, Table selected, Table excluded, Table pinned)
        {
            SetNewTableMode(false);

            var items =
                (from item in (excluded != null ? tables.Except(new Table[] { excluded }) : tables) orderby item.GroupName, item.Name select item).ToList();
            if (pinned != null)
            {
                // If pinned is not in the list, Remove simply returns false and the table is still
                // inserted at the top.
                items.Remove(pinned);
                items.Insert(0, pinned);
            }

            Items(items, selected, null, false, 0);
        }

        public void SetTables(IEnumerable<Table> tables, string newName, Table excluded, bool addNew, Table sourceTable)
        {
            SetNewTableMode(true);

            // A null tables argument gives an empty list rather than an exception.
            var items = tables != null ? tables.Except(new Table[] { excluded }).ToList() : new List<Table>();
            items =
                (from item in items orderby item.GroupName, item.Name select item).ToList();
            newTableName = newName;
            // For example, newName "Sales" with addNew true gives a placeholder named "Sales
            // (Loading...)". With addNew false the name is "Sales", and the placeholder is not put
            // in the list.
            placeholderTable = new Table { Name = (newTableName + (addNew ? " (Loading...)" : string.Empty)) };
            if (addNew)
            {
                items.Insert(0, placeholderTable);
            }
            if (sourceTable != null)
            {
                items.Remove(sourceTable);
                // This runs after the placeholder insert, so the list order becomes sourceTable,
                // then the placeholder, then the sorted tables.
                items.Insert(0, sourceTable);
            }

            // The placeholder is requested as the selection, so a new-table dialog opens on the
            // table to be created.
            Items(items, placeholderTable, null, false, 0);
        }

        public Table GetSelectedTable()
        {
            if (GetSelectedValue() == null) { return null; }
            // Selecting the placeholder yields null, so callers see no existing table chosen.
            if (IsNewTableSelected() && GetSelectedValue() == placeholderTable) { return null; } // 'placeholderTable' is the fake table when augmenting.
            return GetSelectedValue();
        }

        public string GetSelectedName()
        {
            if (GetSelectedValue() == null) { return null; }
            // The name is returned without the " (Loading...)" suffix that the placeholder's own
            // Name may carry.
            if (IsNewTableSelected() && GetSelectedValue() == placeholderTable) { return newTableName; } // 'placeholderTable' is the fake table when augmenting.
            return GetSelectedValue().Name;
        }
    }
}
