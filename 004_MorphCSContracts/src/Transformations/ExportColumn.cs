using System;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
    public class ExportColumn : IXmlPersistable
    {
        /// <summary>
        /// Creates new instance of the class.
        /// </summary>
        public ExportColumn()
        {
        }

        /// <summary>
        /// Creates new instance of the class with provided property values
        /// </summary>
        /// <param name="name"><c>Name</c> property Value</param>
        /// <param name="type"><c>Type</c> property Value</param>
        public ExportColumn(string name, ColumnType type)
        {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Column name
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Column type
        /// </summary>
        public ColumnType Type { get; set; }

        /// <summary>
        /// Deserializes the specific steps properties from the XML defining them.
        /// Not supposed to be called by external systems.
        /// </summary>
        /// <param name="data">The container XML element.</param>
        public void Read(XElement data)
        {
            // Name is required; a missing attribute throws when Value is read from null.
            Name = data.Attribute(nameof(Name)).Value;
            // Type falls back to Text when absent.
            Type = data.GetXAttributeEnumValue<ColumnType>(nameof(Type), ColumnType.Text);
        }

        /// <summary>
        /// Deserializes references to other steps from the XML defining them.
        /// </summary>
        /// <param name="data">The container XML element.</param>
        /// <param name="proj">The project.</param>
        public void ReadReferences(XElement data, Project proj)
        {
        }

        /// <summary>
        /// Serializes the operation properties in XML.
        /// Not supposed (and almost certainly not able) to be called from external code.
        /// </summary>
        /// <param name="name">Name of the element to wrap the operation properties.</param>
        /// <returns>XML element with serialized operation properties.</returns>
        public XElement Save(string name)
        {
            return new XElement(name, new XAttribute(nameof(Name), Name), new XAttribute(nameof(Type), Type));
        }
           
        /// <summary>
        /// Creates a deep copy of the object
        /// </summary>
        /// <returns>The deep copy.</returns>
        public ExportColumn Clone()
        {
            // A memberwise copy is enough because both fields are immutable: a string and an enum.
            return (ExportColumn)this.MemberwiseClone();
        }
     
    }
}
