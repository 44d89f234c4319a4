using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// A collection of 10:10 columns.
    /// </summary>
    public class TenTenDataColumnCollection : XmlPersistableKeyedCollection<string, TenTenDataColumn>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TenTenDataColumnCollection"/> class.
        /// </summary>
        public TenTenDataColumnCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TenTenDataColumnCollection"/> class.
        /// </summary>
        public TenTenDataColumnCollection(IEnumerable<TenTenDataColumn> items)
        {
            // Goes through InsertItem, so a repeated name in the items makes this constructor
            // throw.
            AddRange(items);
        }

        #endregion
        #region Protected Methods

        protected override string ElementName
        {
            get { return "cols"; }
        }

        /// <summary>
        /// Columns are keyed by name, so names have to be unique inside a collection.
        /// </summary>
        protected override string GetKeyForItem(TenTenDataColumn item)
        {
            return item.Name;
        }

        protected override void InsertItem(int index, TenTenDataColumn item)
        {
            // Blocks duplicate names with a plain exception before anything is added, so the
            // collection is left unchanged.
            if (KeyExists(item.Name))
            {
                throw new Exception("A column with this name already exists.");
            }
            base.InsertItem(index, item);
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the column names.
        /// </summary>
        /// <value>The names.</value>
        public IEnumerable<string> Names
        {
            get
            {
                return this.Select(c => c.Name);
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Creates a copy of this collection, containing cloned columns.
        /// </summary>
        /// <returns>The copy collection.</returns>
        public TenTenDataColumnCollection Clone()
        {
            // Clones each column, so the copy shares no columns or formats with this collection.
            return new TenTenDataColumnCollection(this.Select(c => c.Clone()));
        }

        #endregion
    }
}
