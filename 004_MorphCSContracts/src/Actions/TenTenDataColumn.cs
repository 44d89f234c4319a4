using System;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// A TenTenData column.
    /// </summary>
    public class TenTenDataColumn : IXmlPersistable
    {
        #region Private Fields

        private TenTenDataColumnType _type;
        private string _name = string.Empty;
        private TenTenDataFormat _format = new TenTenDataFormat();

        #endregion
        #region Constructors

        /// <summary>
        /// Parameterless constructor used when loading from XML; the name starts empty and the
        /// format starts as a default format.
        /// </summary>
        public TenTenDataColumn()
        {
        }

        public TenTenDataColumn(string name, TenTenDataColumnType type, TenTenDataFormat format)
        {
            Name = name;
            Type = type;
            Format = format;
        }
        
        #endregion
        #region Public Properties
        
        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        /// <summary>
        /// Gets or sets the column type.
        /// </summary>
        /// <value>The type.</value>
        public TenTenDataColumnType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Gets or sets the format of the column.
        /// </summary>
        /// <value>The format.</value>
        public TenTenDataFormat Format
        {
            get { return _format; }
            set { _format = value; }
        }

        #endregion
        #region Xml Persistance
        
        public void Read(XElement data)
        {
            // A column element without a "name" attribute throws here, because the attribute is
            // dereferenced directly.
            Name = data.Attribute("name").Value;
            // A missing type attribute defaults to Integer.
            Type = XmlUtil.GetXAttributeEnumValue<TenTenDataColumnType>(data, "type", TenTenDataColumnType.Integer);
            // Loads into the existing Format instance, so it must not be null before Read is
            // called.
            Format.Read(data.Element("format"));
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("name", Name),
                new XAttribute("type", Type),
                Format.Save("format"));
        }
        
        #endregion
        #region Public Methods
        
        /// <summary>
        /// Creates a copy of this column.
        /// </summary>
        /// <returns>The copy.</returns>
        public TenTenDataColumn Clone()
        {
            return new TenTenDataColumn
                {
                    Name = Name,
                    Type = Type,
                    Format = Format.Clone(),
                };
        }

        #endregion
    }
}
