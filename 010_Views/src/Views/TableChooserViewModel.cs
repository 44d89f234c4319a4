/*
 * Fills a table chooser list that can also offer one made-up entry for a name the user typed.
 * LoadTables fills it in plain mode. BeginNewTable turns on add mode and puts a placeholder Table
 * at the top. GetSelectedTable and GetSelectedName then tell the placeholder from real tables by
 * reference: for it they return null, or the typed name. The add-mode flag and the placeholder are
 * state set by the two load methods, so the getters reflect whichever load ran last.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class TableChooserViewModel
        : ColumnListBase<Table>
    {
        // Whether the custom name entry has been shown / should be shown
        private bool _customNameEntryShown;

        // The table created for the custom text box
        private Table _tableCreatedForCustomTextBox;

        // The table name typed in by the user (if manually entering a table name)
        private string _customTypedInTableName = string.Empty;

        public TableChooserViewModel()
        {
            SetDisplayMemberPath(StringTable.Lookup(1419660225));
            SetSecondaryMemberPath(StringTable.Lookup(1419670717));
            SetGroupMemberPath(StringTable.Lookup(1419648851));
            SetSortMemberPath(StringTable.Lookup(1419648857));
            SetSearchMemberPath(StringTable.Lookup(1419648851));
            SetAllowCustomEntry(true);
        }

        public bool IsAddMode()
        {
            return _customNameEntryShown;
        }

        private void SetAddMode(bool addMode)
        {
            _customNameEntryShown = addMode;
        }

        public void LoadTables(IEnumerable<Table> tables, Table selected, Table excluded, Table pinned)
        {
            SetAddMode(false);
            // Except yields a distinct set, so duplicate tables are dropped as well as the
            // excluded one. The result is sorted by TabName, then by Name.
            var items = (excluded != null ? tables.Except(new[] {excluded}) : tables).OrderBy(t => t.TabName).ThenBy(t => t.Name)
                .ToList();
            // Moves pinned to the front whatever its sort position: [A,B,C] with pinned C becomes
            // [C,A,B]. It is inserted even if it was not in the list.
            if (pinned != null)
            {
                items.Remove(pinned);
                items.Insert(0, pinned);
            }

            SetItems(items, selected, null, false, 0);
        }

        public void BeginNewTable(IEnumerable<Table> tables, string name, Table excluded, bool unknown,
            Table pinned)
        {
            SetAddMode(true);
            var items = tables != null ? tables.Except(new[] {excluded}).ToList() : new List<Table>();
            items = items.OrderBy(t => t.TabName).ThenBy(t => t.Name).ToList();
            _customTypedInTableName = name;

            // The typed name is kept apart from the placeholder's Name, so GetSelectedName returns
            // the raw text without the suffix added when unknown is true.
            _tableCreatedForCustomTextBox = new Table {Name = _customTypedInTableName + (unknown ? StringTable.Lookup(1419648875) : string.Empty)};
            items.Insert(0, _tableCreatedForCustomTextBox);
            // Pinned is inserted after the placeholder, so pinned ends up first and the
            // placeholder second.
            if (pinned != null)
            {
                items.Remove(pinned);
                items.Insert(0, pinned);
            }

            // The placeholder starts out as the selection.
            SetItems(items, _tableCreatedForCustomTextBox, null, false, 0);
        }

        public Table GetSelectedTable()
        {
            if (GetSelectedItem() == null)
            {
                return null;
            }

            // The reference test against the placeholder keeps a made-up Table from being returned
            // as a real one.
            if (IsAddMode() && GetSelectedItem() == _tableCreatedForCustomTextBox)
            {
                return null;
            }

            return GetSelectedItem();
        }

        public string GetSelectedName()
        {
            if (GetSelectedItem() == null)
            {
                return null;
            }

            if (IsAddMode() && GetSelectedItem() == _tableCreatedForCustomTextBox)
            {
                return _customTypedInTableName;
            }

            return GetSelectedItem().Name;
        }
    }
}
