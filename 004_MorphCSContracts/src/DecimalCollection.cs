using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// Notifies clients that a collection has changed.(non-unique values)
    /// </summary>
    public class DecimalCollection : ObservableCollection<decimal>, IXmlPersistable
    {
        /// <summary>
        /// Overloaded constructor for DecimalCollection
        /// </summary>
        public DecimalCollection() : base() {}

        /// <summary>
        /// Overloaded constructor for DecimalCollection
        /// </summary>
        /// <param name="item"></param>
        public DecimalCollection(decimal item) : base()
        {
            AddRange(new decimal[] { item });
        }


        /// <summary>
        /// Overloaded constructor for DecimalCollection
        /// </summary>
        /// <param name="items"></param>
        public DecimalCollection(IEnumerable<decimal> items) : base()
        {
            AddRange(items);
        }

        /// <summary>
        /// Add all items from a collection
        /// </summary>
        /// <param name="items"></param>
        public void AddRange(IEnumerable<decimal> items)
        {
            foreach (var s in items) {
                // Items are added one at a time, so each raises its own CollectionChanged event;
                // duplicates are kept.
                Add(s);
            }
        }

        #region IXmlPersistable Members

        /// <summary>
        /// Fill in all parameters of target object from XHTML section
        /// </summary>
        /// <param name="data">XHTML section</param>
        public void Read(XElement data)
        {
            // Existing items are dropped first. If a value fails to parse, the collection is left
            // with only the items read before it.
            Clear();

            // Only direct child elements named value are read; other children are ignored.
            foreach (var e in data.Elements("value")) {
                Add(System.Convert.ToDecimal(e.Value, System.Globalization.CultureInfo.InvariantCulture));
            }


        }

        /// <summary>
        /// Serialize object to XML
        /// </summary>
        /// <param name="name">Tag name for saving object</param>
        /// <returns></returns>
        public XElement Save(string name)
        {
            var e = new XElement(name);

            foreach (var s in this) {
                // Writes one value child per item, in collection order; an empty collection gives
                // an empty element.
                e.Add(new XElement("value", s));
            }

            return e;
        }

        /// <summary>
        /// Deep clone object
        /// </summary>
        /// <returns></returns>
        public DecimalCollection Clone()
        {
            // Copies the values only; event handlers attached to this collection are not carried
            // over.
            return new DecimalCollection(this);
        }


        #endregion
    }
}
