/*
 * Keeps export columns keyed by column name in a collection that refuses duplicate names on
 * insert. It is saved under the element name Constants.Columns. A list can be replaced in one
 * call, and the whole set can be copied with each column cloned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Entities.Transformations {
    public class ExportColumnCollection : XmlPersistableKeyedCollection<string, ExportColumn> {

        #region Construction

        public ExportColumnCollection() {
        }

        public ExportColumnCollection(IEnumerable<ExportColumn> items)
            : this() {
            AddRange(items);
        }

        #endregion

        #region Base class overrides

        protected override string ElementName {
            get { return Constants.Columns; }
        }

        /// <summary>
        /// Columns are keyed by Name, so two columns with the same name cannot both be stored.
        /// </summary>
        protected override string GetKeyForItem(ExportColumn item) {
            return item.Name;
        }

        #endregion

        #region Override of KeyedCollection<ExportColumn> methods

        protected override void InsertItem(int index, ExportColumn item) {
            // The check runs before the base insert, so a duplicate throws and leaves the
            // collection as it was for that item.
            if (KeyExists(item.Name))
                throw new Exception(Constants.CannotAddTwoItemsWithTheSameName);

            base.InsertItem(index, item);
        }

        #endregion

        #region Methods

        public IEnumerable<string> Names {
            // Names are produced lazily and reflect the collection's contents at the time they are
            // enumerated.
            get { return this.Select(x => x.Name); }
        }

        public void SetItems(IEnumerable<ExportColumn> items) {
            this.Clear();
            AddRange(items);
        }

        public ExportColumnCollection Clone() {
            // Each column is cloned, so the copy's items are separate objects from the originals.
            return new ExportColumnCollection(this.Select(x => x.Clone()));
        }

        #endregion
    }
}
