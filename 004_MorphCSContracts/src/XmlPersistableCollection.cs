using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A list of persistable items, saved as one element holding one child element per item. ElementName is the
    /// name of each item's element (encoded as an XML name: the VBA macro command's arguments are named "Macro
    /// argument"); Read takes the children of that name, in order.
    /// </summary>
    public abstract class XmlPersistableCollection<T> : ObservableCollection<T>, IXmlPersistable
        where T : IXmlPersistable, new()
    {
        protected XmlPersistableCollection()
        {
        }

        protected XmlPersistableCollection(IEnumerable<T> items)
        {
            AddRange(items);
        }

        protected abstract string ElementName { get; }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                return;

            foreach (T item in items.ToList())
                Add(item);
        }

        public virtual void Read(XElement data)
        {
            Clear();

            if (data == null)
                return;

            foreach (XElement element in data.Elements(XmlConvert.EncodeLocalName(ElementName)))
            {
                T item = new T();
                item.Read(element);
                Add(item);
            }
        }

        public virtual XElement Save(string name)
        {
            XElement result = new XElement(name);

            foreach (T item in this)
                result.Add(item.Save(XmlConvert.EncodeLocalName(ElementName)));

            return result;
        }
    }
}
