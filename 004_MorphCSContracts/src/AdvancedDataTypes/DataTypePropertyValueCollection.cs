/*
 * Holds an ordered list of property values and stores it as XML. Save writes one child element for
 * each value, named after that value's runtime type. Read passes each child element's name to
 * DataTypePropertyValueBase.Create and lets the new value read its own content. FromDataType
 * builds one value for each property of a DataType, and Clone builds a new collection from a clone
 * of each item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.AdvancedDataTypes
{
    public class DataTypePropertyValueCollection : Collection<DataTypePropertyValueBase>, IXmlPersistable
    {
        public DataTypePropertyValueCollection()
        {
        }

        public DataTypePropertyValueCollection(IEnumerable<DataTypePropertyValueBase> items)
        {
            this.AddRange(items);
        }

        public void AddRange(IEnumerable<DataTypePropertyValueBase> items)
        {
            foreach (var item in items) this.Add(item);
        }

        public DataTypePropertyValueBase FindByPropertyName(string propertyName)
        {
            // Returns null when no value has this name, and SingleOrDefault throws if two or more
            // values share it.
            return this.SingleOrDefault(x => x.PropertyName == propertyName);
        }

        public void Read(XElement data)
        {
            // Adds to the items already present without clearing them first.
            foreach (var xe in data.Elements())
            {
                var dataValue = DataTypePropertyValueBase.Create(xe.Name.ToString());
                dataValue.Read(xe);
                this.Add(dataValue);
            }
        }

        public XElement Save(string name)
        {
            var root = new XElement(XName.Get(name));
            foreach (var xe in this)
            {
                root.Add(xe.Save(xe.GetType().Name));
            }
            return root;
        }

        public DataTypePropertyValueCollection Clone()
        {
            return new DataTypePropertyValueCollection(this.Select(item => item.Clone()));
        }

        public static DataTypePropertyValueCollection FromDataType(DataType dataType)
        {
            var d = new DataTypePropertyValueCollection();
            // Values are added in the same order as dataType.Props.
            foreach (DataTypePropertyBase prop in dataType.Props)
            {
                d.Add(prop.CreatePropertyValue());
            }
            return d;
        }
    }

    // Classes and functions/methods for comparing data type property values.
    public class DataTypePropertyValueComparer : IEqualityComparer<DataTypePropertyValueBase>
    {
        public bool Equals(DataTypePropertyValueBase x, DataTypePropertyValueBase y)
        {
            // Two nulls compare unequal, and so does a null against any value.
            return x != null && y != null && x.Equals(y);
        }

        public int GetHashCode(DataTypePropertyValueBase obj)
        {
            return obj.GetHashCode();
        }
    }
}
