/*
 * A combo list of database columns that also offers a null entry. SetSelectedColumn loads the
 * columns and passes a column built from the chosen name, together with the shared comparer. The
 * two overrides then give each row an icon and fill in blank cell text.
 */
namespace Views
{
    using System.Collections.Generic;
    using Morph.CSContracts.Database;
    using System.Windows.Media;
    using Morph.CSContracts.DataConnectors;

    internal sealed class DbColumnComboList : ColumnListBase<DbColumn>
    {
        /// <summary>
        /// One comparer instance is reused for every SetSelectedColumn call.
        /// </summary>
        private DbColumnComparer comparer = new DbColumnComparer();

        public DbColumnComboList()
        {
            this.SetNameHeader(StringTable.Lookup(1419670717));
            this.SetTypeHeader(StringTable.Lookup(1419670872));
            this.SetEmptyText(StringTable.Lookup(1419671840));
            this.SetNoSelectionText(StringTable.Lookup(1419660066));
            this.SetFilterHint(StringTable.Lookup(1419660081));
            this.SetNullItemText(StringTable.Lookup(1419671840));
            this.SetAllowNull(true);
        }

        public void SetSelectedColumn(List<DbColumn> columns, string selectedName)
        {
            // A null or empty name passes null to SetItems instead of a column built from an empty
            // name.
            if (string.IsNullOrEmpty(selectedName))
            {
                this.SetItems(columns, null, this.comparer, false, 1);
                return;
            }

            this.SetItems(columns, new DbColumn(selectedName), this.comparer, false, 1);
        }

        protected override ImageSource[] GetItemImages(int index)
        {
            DbColumn column = (DbColumn)this.GetItems()[index];

            // The casts to object force a reference comparison, so only the list's own null item
            // gets the null icon. A real column that compares equal by value still gets its data
            // type icon.
            if ((object)column == (object)this.GetNullItem())
                return new ImageSource[] { AppServices.GetNullColumnIcon() };

            return new ImageSource[] { AppServices.GetDataTypeIcon(column.DataType) };
        }

        protected override string GetItemText(int index, int column)
        {
            string text = base.GetItemText(index, column);

            // When the base text is null or empty, the row falls back to the column's NativeType
            // string.
            if (string.IsNullOrEmpty(text))
                return ((DbColumn)this.GetItems()[index]).NativeType;

            return text;
        }
    }
}
