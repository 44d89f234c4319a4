/*
 * Keeps a table's columns keyed by their Name and persisted as "Column" elements through the
 * keyed-collection base. Every column inserted gets the collection's current Table, and
 * reassigning Table re-stamps all columns already held, so a column's Table follows its
 * collection. Clone makes a shallow copy of each column into a new collection that has no Table
 * set.
 */
using Morph.FSContracts;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts
{
    public class ColumnCollection : XmlPersistableKeyedCollection<string, Column>
    {
        private Table table;
        public Table Table
        {
            get { return table; }
            set
            {
                // The field is set before the loop, and InsertItem also reads it, so the table
                // stored here and on the columns stays the same.
                table = value;
                foreach (var item in this)
                {
                    item.Table = table;
                }
            }
        }

        public ColumnCollection()
            : base()
        { }

        public ColumnCollection(Table table)
            : this()
        {
            this.Table = table;
        }

        protected override string ElementName
        {
            get { return "Column"; }
        }

        protected override string GetKeyForItem(Column item)
        {
            return item.Name;
        }

        protected override void InsertItem(int index, Column item)
        {
            item.Table = this.Table;
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Gives a name-to-format snapshot; later changes to a column's Format do not change the
        /// returned dictionary.
        /// </summary>
        public Dictionary<string, ColumnFormat> CloneFormats()
        {
            return this.ToDictionary(c => c.Name, c => c.Format);
        }

        /// <summary>
        /// The new collection's Table is null, and each clone is inserted through InsertItem, so
        /// the clones' Table is set to that null value.
        /// </summary>
        public ColumnCollection Clone()
        {
            var r = new ColumnCollection();

            foreach (var item in this)
            {
                r.Add(item.Clone());
            }

            return r;
        }
    }
}
