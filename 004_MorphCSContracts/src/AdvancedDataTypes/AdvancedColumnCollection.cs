/*
 * Keeps advanced column definitions keyed by column name, with the duplicate-name check placed in
 * InsertItem so that every insertion reaching it, including those from AddRange and Clone, rejects
 * a second column of the same name.
 */
using System.Collections.Generic;
using System.Linq;

using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.AdvancedDataTypes
{
    /// <summary>
    /// Represents a set of AdvancedColumn objects, each of which is a column definition in an AdvancedDataTable's
    /// ColumnCollection.
    /// </summary>
    public class AdvancedColumnCollection : XmlPersistableKeyedCollection<string, AdvancedColumn>
    {
        public AdvancedColumnCollection()
        { }

        public AdvancedColumnCollection(IEnumerable<AdvancedColumn> items)
        {
            AddRange(items);
        }

        protected override string ElementName
        {
            get { return "Columns"; }
        }

        /// <summary>
        /// The key is read from the column's Name when the item is inserted.
        /// </summary>
        protected override string GetKeyForItem(AdvancedColumn item)
        {
            return item.Name;
        }

        /// <summary>
        /// Throws before inserting, so the collection is unchanged when a duplicate name is added.
        /// </summary>
        protected override void InsertItem(int index, AdvancedColumn item)
        {
            if (KeyExists(item.Name))
                throw new System.Exception("Failed to add a column to an advanced data table because another column with the same name is already defined.");

            base.InsertItem(index, item);
        }

        public IEnumerable<string> Names
        {
            get { return this.Select(i => i.Name); }
        }

        /// <summary>
        /// Builds a new collection from clones of each column, so edits to the copy do not reach
        /// these columns.
        /// </summary>
        public AdvancedColumnCollection Clone()
        {
            return new AdvancedColumnCollection(this.Select(i => i.Clone()));
        }
    }
}
