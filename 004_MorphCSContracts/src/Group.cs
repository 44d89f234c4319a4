using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Actions;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A named group of tables in a module (a tab of the module's diagram). Saved as an element with the
    /// attributes Name and Note (and Left, Top, Width, Height once the module diagram has placed it) and a Tables
    /// child.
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

        /// <summary>
        /// The tables of the group; the workspace and the module diagram set a reordered collection.
        /// </summary>
        public TableCollection Tables { get; set; }

        /// <summary>
        /// The place and size of the group's box in the module diagram, at normal zoom; null until the diagram
        /// has placed the group.
        /// </summary>
        public double? Left { get; set; }

        public double? Top { get; set; }

        public double? Width { get; set; }

        public double? Height { get; set; }

        public double? Bottom => Top + Height;

        public bool HasLocation => Left.HasValue && Top.HasValue;

        public bool HasTables => Tables.Count > 0;

        /// <summary>
        /// The actions of the group's tables, table by table (a group holds no actions of its own).
        /// </summary>
        public List<ActionBase> Actions => Tables.SelectMany(t => t.Actions).ToList();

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
            Left = (double?)data.Attribute("Left");
            Top = (double?)data.Attribute("Top");
            Width = (double?)data.Attribute("Width");
            Height = (double?)data.Attribute("Height");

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
                Left.HasValue ? new XAttribute("Left", Left.Value) : null,
                Top.HasValue ? new XAttribute("Top", Top.Value) : null,
                Width.HasValue ? new XAttribute("Width", Width.Value) : null,
                Height.HasValue ? new XAttribute("Height", Height.Value) : null,
                Tables.Save("Tables"));
        }

        /// <summary>
        /// A copy of the group and its tables, not yet in a module.
        /// </summary>
        public Group Clone()
        {
            Group group = new Group(Name) { Note = Note, Left = Left, Top = Top, Width = Width, Height = Height };
            group.Tables = Tables.Clone(group);
            return group;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
