using System;
using System.Collections.Generic;
using System.Linq;


namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// A collection of TenTenDataColumn objects.
    /// </summary>
    public class TenTenDataColumnCollection : XmlPersistableKeyedCollection<string, TenTenDataColumn>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public TenTenDataColumnCollection()
        {
        }

        /// <summary>
        /// Constructor for clone.
        /// </summary>
        public TenTenDataColumnCollection(IEnumerable<TenTenDataColumn> items)
        {
            // Items go through InsertItem, so a duplicate name in the source makes the constructor
            // throw.
            AddRange(items);
        }


        /// <summary>
        /// Root element name for this collection (used for XML reads).
        /// </summary>
        protected override string ElementName
        {
            get { return GatewayDataElement; }
        }

        /// <summary>
        /// Retrieve the key for a specific item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>A key.</returns>
        protected override string GetKeyForItem(TenTenDataColumn item)
        {
            // Columns are keyed by name, so names must be unique within a collection.
            return item.Name;
        }

        /// <summary>
        /// Insert item at the specified index. Perform validation of item.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item to insert.</param>
        protected override void InsertItem(int index, TenTenDataColumn item)
        {
            // criteria: key already exists
            if (KeyExists(item.Name))
            {
                // Duplicate names are rejected with an exception, so callers adding columns must
                // check for name clashes first.
                throw new Exception(ContractsPhrases.ColumnNameAlreadyUsed);
            }

            // do insertion
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Column names.
        /// </summary>
        public IEnumerable<string> Names
        {
            get { return this.Select(item => item.Name); }
        }


        /// <summary>
        /// Clone this instance
        /// </summary>
        public TenTenDataColumnCollection Clone()
        {
            // Each column is cloned, so edits to the copy do not affect this collection.
            return new TenTenDataColumnCollection(this.Select(item => item.Clone()));
        }
    }
}
