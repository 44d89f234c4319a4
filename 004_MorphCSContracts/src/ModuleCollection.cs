using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// The modules of a project, keyed by name. Adding a module attaches it to the project.
    /// </summary>
    public class ModuleCollection : KeyedCollection<string, Module>, IXmlPersistable
    {
        public ModuleCollection()
        {
        }

        public ModuleCollection(Project project)
        {
            Project = project;
        }

        /// <summary>
        /// A collection of the project's modules in the given order (the module bar reorders a copy and sets it).
        /// </summary>
        public ModuleCollection(Project project, IEnumerable<Module> modules)
            : this(project)
        {
            foreach (Module module in modules)
            {
                Add(module);
            }
        }

        public Project Project { get; set; }

        public IEnumerable<string> Names => this.Select(m => m.Name);

        protected override string GetKeyForItem(Module item)
        {
            return item.Name;
        }

        public Module FindByKey(string key)
        {
            return key != null && Contains(key) ? this[key] : null;
        }

        /// <summary>
        /// The module of the given name, or null.
        /// </summary>
        public Module FindModule(string name) => FindByKey(name);

        public bool KeyExists(string key)
        {
            return key != null && Contains(key);
        }

        public void ChangeKey(Module item, string newKey)
        {
            ChangeItemKey(item, newKey);
            item.Name = newKey;
        }

        protected override void InsertItem(int index, Module item)
        {
            if (Contains(item.Name))
            {
                throw new Exception("A module cannot be added, because a module with the specified name already exists.");
            }

            if (Project != null)
            {
                item.Project = Project;
            }

            base.InsertItem(index, item);
        }

        public void Read(XElement data)
        {
            Clear();

            foreach (XElement element in data.Elements("Module"))
            {
                Module module = new Module();
                module.Project = Project;
                module.Read(element);
                Add(module);
            }

            foreach (Module module in this)
            {
                module.ReadReferences();
            }
        }

        public XElement Save(string name)
        {
            XElement result = new XElement(name);
            foreach (Module module in this)
            {
                result.Add(module.Save("Module"));
            }
            return result;
        }
    }
}
