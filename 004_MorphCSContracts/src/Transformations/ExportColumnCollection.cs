using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Represents a collection of <c>ExportColumn</c> class instances
    /// </summary>
    public class ExportColumnCollection : XmlPersistableKeyedCollection<string, ExportColumn>
    {
        /// <summary>
        /// Creates an empty collection
        /// </summary>
        public ExportColumnCollection()
        {}

        /// <summary>
        /// Creates a collection initially containing given items.
        /// </summary>
        /// <param name="items">A sequence to initialize collection items with.</param>
        public ExportColumnCollection(IEnumerable<ExportColumn> items)
        {
            // AddRange goes through InsertItem, so duplicate names throw during construction too.
            AddRange(items);
        }

        /// <summary>
        /// Gets the name of the root element of the XML document the collection is serialized to.
        /// </summary>
        protected override string ElementName => "Columns";
            
        /// <summary>
        /// Returns the key for the provided item
        /// </summary>
        /// <param name="item">Item to get the key for</param>
        /// <returns>Key for the provided item</returns>
        protected override string GetKeyForItem(ExportColumn item) => item.Name;

        /// <summary>
        /// Handles insertion of a new item into connections  collection. 
        /// </summary>
        /// <param name="index">The zero-based index at which the item should be inserted.</param>
        /// <param name="item">The item to insert.</param>
        protected override void InsertItem(int index, ExportColumn item)
        {
            // Names are the keys, so a second column with the same name is rejected instead of
            // replacing the first.
            if( KeyExists(item.Name) )
            {
                throw new System.Exception("Duplicated column name");
            }
            base.InsertItem(index, item);
        }

        /// <summary>
        /// A sequence of column names
        /// </summary>
        public IEnumerable<string> Names => this.Select(x => x.Name);

        /// <summary>
        /// Creates a deep copy of the collection.
        /// </summary>
        /// <returns>Deep copy of the collection.</returns>
        public ExportColumnCollection Clone() => new ExportColumnCollection(this.Select(x => x.Clone()));
    }
}
