using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Actions
    {
    /// <summary>
    /// Describes a collection of export columns.
    /// </summary>
    public class ExportColumnCollection : XmlPersistableKeyedCollection<string, ExportColumn>
        {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportColumnCollection"/> class.
        /// </summary>
        public ExportColumnCollection()
            : base()
            {
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportColumnCollection"/> class.
        /// </summary>
        /// <param name="items">Initial items for the collection.</param>
        public ExportColumnCollection(IEnumerable<ExportColumn> items)
            : this()
            {
            // Chains to the parameterless constructor first, then adds the items in order.
            AddRange(items);
            }

        /// <summary>
        /// Gets element name to be used when storing values in project file.
        /// </summary>
        protected override string ElementName
            {
            // Every column is stored as a "Column" child element.
            get { return "Column"; }
            }

        /// <summary>
        /// Gets the key to be used when saving item to the file.
        /// This key is also used to recover item after deserialization
        /// without the need to read new item.
        /// </summary>
        protected override string GetKeyForItem(ExportColumn item)
            {
            // The column name is the key, so each name may appear only once.
            return item.Name;
            }

        /// <summary>
        /// Inserts an item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The item.</param>
        protected override void InsertItem(int index, ExportColumn item)
            {
            // A duplicate name throws before insertion, which leaves the collection unchanged.
            if (KeyExists(item.Name))
                throw new Exception("Cannot add a column, a column with the same name already exists.");
            base.InsertItem(index, item);
            }

        /// <summary>
        /// Gets names of the columns defined in the collections.
        /// </summary>
        public IEnumerable<string> Names
            {
            get
                {
                // Deferred LINQ query: it reflects the contents at the time it is enumerated.
                return this.Select(x => x.Name);
                }
            }

        /// <summary>
        /// Creates a clone of the collection.
        /// </summary>
        /// <returns>Cloned collection.</returns>
        public ExportColumnCollection Clone()
            {
            // Each column is cloned, so the copy shares no column objects with this collection.
            return new ExportColumnCollection(this.Select(x => x.Clone()));
            }
        }
    }
