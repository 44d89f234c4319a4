using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A named group of tables in a module (a tab of the module's diagram). Saved as an element with the
    /// attributes Name and Note and a Tables child.
    /// </summary>
    public class Group : IXmlPersistable
    {
        private string name = string.Empty;
        private string note = string.Empty;

        public Group() : this(string.Empty)
        {
        }

        public Group(string name)
        {
            Name = name;
            Tables = new TableCollection(this);
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? string.Empty; }
        }

        public string Note
        {
            get { return note; }
            set { note = value ?? string.Empty; }
        }

        /// <summary>
        /// The module the group belongs to; set when the group is added to a module's groups.
        /// </summary>
        public Module Module { get; set; }

        public Project Project => Module?.Project;

        public TableCollection Tables { get; private set; }

        /// <summary>
        /// The group's objects that hold actions: its tables.
        /// </summary>
        public IEnumerable<ModelObject> ModelObjects => Tables;

        public string DisplayName => Name;

        public void ReadReferences()
        {
            Tables.ReadReferences();
        }

        public void Read(XElement data)
        {
            Name = (string)data.Attribute("Name") ?? string.Empty;
            Note = (string)data.Attribute("Note") ?? string.Empty;

            XElement tables = data.Element("Tables");
            if (tables != null)
            {
                Tables.Read(tables);
            }
            else
            {
                Tables.Clear();
            }
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("Name", Name),
                new XAttribute("Note", Note),
                Tables.Save("Tables"));
        }

        /// <summary>
        /// A copy of the group and its tables, not yet in a module.
        /// </summary>
        public Group Clone()
        {
            Group group = new Group(Name) { Note = Note };
            group.Tables = Tables.Clone(group);
            return group;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
