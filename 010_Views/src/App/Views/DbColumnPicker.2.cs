using System;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Database;
using Morph.CSContracts.Localization;

namespace App.Views
{
    /// <summary>
    /// DbColumnPicker is a picker for selecting a 'DbColumn'.
    /// </summary>
    internal sealed class DbColumnPicker : ColumnPickerBase<DbColumn>
    {
        #region Fields
        /// <summary>
        /// Column equality for the selection is decided by this comparer, so a selection built from
        /// a name alone can match an item in the list.
        /// </summary>
        private DbColumnComparer columnComparer = new DbColumnComparer();
        #endregion

        #region Constructors

        public DbColumnPicker()
        {
            hyk(StringResources.bcp(1620348514));
            hym(StringResources.bcp(1620347279));
            hyg(StringResources.bcp(1620318535));
            hyi(StringResources.bcp(1620414902));
            hys(StringResources.bcp(1620414887));
            hzu(StringResources.bcp(1620318535));
            hzs(true);
        }

        #endregion

        #region Methods
        public void SetColumns(System.Collections.Generic.List<DbColumn> columns, string selectedName)
        {
            // A null or empty name means nothing is preselected; the same list, comparer and flags
            // are passed as in the named case.
            if (string.IsNullOrEmpty(selectedName))
            {
                hyx(columns, null, columnComparer, false, 1);
                return;
            }
            // The selection is a new column holding only the name; it matches a listed column only
            // if the comparer treats equal names as equal.
            DbColumn selected = new DbColumn(selectedName);
            hyx(columns, selected, columnComparer, false, 1);
        }
        /// <summary>
        /// Returns the image sources for the column at the specified index.
        /// </summary>
        /// <param name="index">Index of column.</param>
        protected override ImageSource[] GetItemImages(int index)
        {
            // The index is assumed to be within the item list; the cast fails if an item is not a
            // DbColumn.
            DbColumn column = (DbColumn)hzv()[index];

            // This is a reference comparison, so only the exact object returned by hyd gets the
            // special image; any other column gets the image for its data type.
            if (column == hyd())
                return new ImageSource[] { AppContext2.bxd() };

            return new ImageSource[] { AppContext2.bxg(column.DataType) };
        }

        /// <summary>
        /// Returns the text for the column at the specified index, falling back to the column's native type.
        /// </summary>
        /// <param name="index">Index of column.</param>
        protected override string GetItemText(int index, int subIndex)
        {
            string text = base.GetItemText(index, subIndex);

            // Columns with no text from the base class, for example on an unknown type, show their
            // native type instead, so no row is blank.
            if (string.IsNullOrEmpty(text))
            {
                DbColumn column = (DbColumn)hzv()[index];
                return column.NativeType;
            }

            return text;
        }
        #endregion
    }
}
