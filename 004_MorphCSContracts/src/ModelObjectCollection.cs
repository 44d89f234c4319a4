using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// The model objects of a worksheet tab, keyed by name. Adding an object puts it on the tab. Saved as one
    /// child element per object, named after its kind (Table, Chart).
    /// </summary>
    public class ModelObjectCollection : KeyedCollection<string, ModelObject>, IXmlPersistable
    {
        public ModelObjectCollection(Tab tab)
        {
            Tab = tab;
        }

        public ModelObjectCollection(Tab tab, IEnumerable<ModelObject> items)
            : this(tab)
        {
            foreach (ModelObject item in items)
            {
                Add(item);
            }
        }

        public Tab Tab { get; set; }

        public IEnumerable<string> Names
        {
            get { return this.Select(o => o.Name); }
        }

        public ModelObject FindByKey(string key)
        {
            return key != null && Contains(key) ? this[key] : null;
        }

        public Table FindTableByKey(string key)
        {
            return FindByKey(key) as Table;
        }

        protected override string GetKeyForItem(ModelObject item)
        {
            return item.Name;
        }

        protected override void InsertItem(int index, ModelObject item)
        {
            if (Contains(item.Name))
                throw new Exception("An object cannot be added, because an object with the specified name already exists.");

            if (Tab != null)
                item.Tab = Tab;

            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, ModelObject item)
        {
            if (Tab != null)
                item.Tab = Tab;

            base.SetItem(index, item);
        }

        /// <summary>
        /// A table read with the tab is a copy of one the module holds: it is replaced by the module's table of
        /// that name, so the tab shows (and saves) the table the project runs. A table the module does not hold
        /// keeps the read copy.
        /// </summary>
        public void ReadReferences()
        {
            for (int i = 0; i < Count; i++)
            {
                if (!(this[i] is Table table))
                    continue;

                Table moduleTable = Tab?.Module?.FindTableByName(table.Name);
                if (moduleTable != null)
                {
                    if (!ReferenceEquals(moduleTable, table))
                        SetItem(i, moduleTable);
                }
                else
                {
                    table.ReadReferences();
                }
            }
        }

        /// <summary>
        /// An element of a kind this model does not know is skipped.
        /// </summary>
        public void Read(XElement data)
        {
            Clear();
            if (data == null)
                return;

            foreach (XElement element in data.Elements())
            {
                IXmlPersistable item = Create(element.Name.LocalName);
                if (item != null)
                {
                    item.Read(element);
                    Add((ModelObject)item);
                }
            }
        }

        public XElement Save(string name)
        {
            XElement result = new XElement(name);
            foreach (ModelObject item in this)
            {
                if (item is IXmlPersistable persistable)
                    result.Add(persistable.Save(item.GetType().Name));
            }
            return result;
        }

        public ModelObjectCollection Clone(Tab tab)
        {
            return new ModelObjectCollection(tab, this.Select(Clone));
        }

        private static ModelObject Clone(ModelObject item)
        {
            switch (item)
            {
                case Table table:
                    return table.Clone();
                case Chart chart:
                    return chart.Clone();
                default:
                    throw new NotSupportedException(item.GetType().Name);
            }
        }

        private static IXmlPersistable Create(string kind)
        {
            switch (kind)
            {
                case nameof(Table):
                    return new Table();
                case nameof(Chart):
                    return new Chart();
                default:
                    return null;
            }
        }
    }
}
