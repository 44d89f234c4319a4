using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A keyed list of persistable items, saved as one element holding one child element per item (named
    /// ElementName). The key of each item is given by GetKeyForItem.
    /// </summary>
    public abstract class XmlPersistableKeyedCollection<TKey, T> : KeyedCollection<TKey, T>, IXmlPersistable
        where T : IXmlPersistable, new()
    {
        protected XmlPersistableKeyedCollection()
        {
        }

        protected abstract string ElementName { get; }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                return;

            foreach (T item in items.ToList())
                Add(item);
        }

        public bool KeyExists(TKey key)
        {
            return key != null && Contains(key);
        }

        public T FindByKey(TKey key)
        {
            return KeyExists(key) ? this[key] : default(T);
        }

        public void ChangeKey(T item, TKey newKey)
        {
            ChangeItemKey(item, newKey);
        }

        public virtual void Read(XElement data)
        {
            Clear();

            if (data == null)
                return;

            foreach (XElement element in data.Elements(ElementName))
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
                result.Add(item.Save(ElementName));

            return result;
        }
    }
}
