using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Actions
    {
    /// <summary>
    /// Describes a column of action's output schema (i.e. a column
    /// of the output table)
    /// </summary>
    public class ExportColumn : IXmlPersistable
        {
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        string _name = string.Empty;
        ColumnType _type;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportColumn"/> class.
        /// </summary>
        public ExportColumn()
            {
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportColumn"/> class.
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <param name="type">Column data type.</param>
        public ExportColumn(string name, ColumnType type)
            {
            this.Name = name;
            this.Type = type;
            }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        public string Name
            {
            get { return _name; }
            set { _name = value; }
            }

        /// <summary>
        /// Gets or sets the data type of the column.
        /// </summary>
        public ColumnType Type
            {
            get { return _type; }
            set { _type = value; }
            }
        
		/// <summary>
		/// Reads column data from an XML element.
		/// </summary>
		/// <param name="data">XML element.</param>
        public void Read(XElement data)
            {
            // The name attribute is mandatory. When it is absent, reading Value throws
            // NullReferenceException.
            this.Name = data.Attribute("name").Value;
            // A missing type attribute gives default(ColumnType), the enum's zero value.
            this.Type = XmlUtil.GetXAttributeEnumValue<ColumnType>(data, "type", default(ColumnType));
            }

        /// <summary>
        /// Saves column data to an XML element.
        /// </summary>
        /// <param name="name">Name of the XML element to save data to.</param>
        /// <returns>XML element.</returns>
        public XElement Save(string name)
            {
            // Only the name and type are persisted.
            return new XElement(name,
                XmlUtil.CreateAttribute("name", this.Name),
                XmlUtil.CreateAttribute("type", this.Type));
            }

        /// <summary>
        /// Creates a clone of this column.
        /// </summary>
        /// <returns>Cloned column.</returns>
        public ExportColumn Clone()
            {
            // A shallow copy is independent because the fields are a string and an enum.
            return (ExportColumn)MemberwiseClone();
            }
        }
    }
