using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// The groups of a module, keyed by name. Adding a group attaches it to the module.
    /// </summary>
    public class GroupCollection : KeyedCollection<string, Group>, IXmlPersistable
    {
        public GroupCollection()
        {
        }

        public GroupCollection(Module module)
        {
            Module = module;
        }

        /// <summary>
        /// A collection of the module's groups in the given order (the group tabs reorder a copy and set it).
        /// </summary>
        public GroupCollection(Module module, IEnumerable<Group> groups)
            : this(module)
        {
            foreach (Group group in groups)
            {
                Add(group);
            }
        }

        public Module Module { get; set; }

        public IEnumerable<string> Names => this.Select(g => g.Name);

        protected override string GetKeyForItem(Group item)
        {
            return item.Name;
        }

        public Group FindByKey(string key)
        {
            return key != null && Contains(key) ? this[key] : null;
        }

        public bool KeyExists(string key)
        {
            return key != null && Contains(key);
        }

        public void ChangeKey(Group item, string newKey)
        {
            ChangeItemKey(item, newKey);
            item.Name = newKey;
        }

        /// <summary>
        /// Moves the group to the given position.
        /// </summary>
        public void MoveItem(Group item, int newIndex)
        {
            int oldIndex = IndexOf(item);
            if (oldIndex < 0 || oldIndex == newIndex)
            {
                return;
            }

            RemoveAt(oldIndex);
            Insert(newIndex, item);
        }

        protected override void InsertItem(int index, Group item)
        {
            if (Contains(item.Name))
            {
                throw new Exception("A group cannot be added, because a group with the specified name already exists.");
            }

            if (Module != null)
            {
                item.Module = Module;
            }

            base.InsertItem(index, item);
        }

        public void ReadReferences()
        {
            foreach (Group group in this)
            {
                group.ReadReferences();
            }
        }

        public void Read(XElement data)
        {
            Clear();

            foreach (XElement element in data.Elements("Group"))
            {
                Group group = new Group();
                group.Module = Module;
                group.Read(element);
                Add(group);
            }
        }

        public XElement Save(string name)
        {
            XElement result = new XElement(name);
            foreach (Group group in this)
            {
                result.Add(group.Save("Group"));
            }
            return result;
        }
    }
}
