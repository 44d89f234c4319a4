using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;


namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// A column in a 10-10 data table.
    /// </summary>
    public partial class TenTenDataColumn : IXmlPersistable
    {
        private string _name = string.Empty;
        private TenTenDataColumnType _type;
        private TenTenDataFormat _format = new TenTenDataFormat();


        /// <summary>
        /// Constructor.
        /// </summary>
        public TenTenDataColumn()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <param name="type">Column type.</param>
        /// <param name="format">Column format.</param>
        public TenTenDataColumn(string name, TenTenDataColumnType type, TenTenDataFormat format)
        {
            Name = name;
            Type = type;
            Format = format;
        }


        /// <summary>
        /// Name property.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Type property.
        /// </summary>
        public TenTenDataColumnType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Format property.
        /// </summary>
        public TenTenDataFormat Format
        {
            get { return _format; }
            set { _format = value; }
        }


        /// <summary>
        /// Read information persisted in XML.
        /// </summary>
        /// <param name="data">The XML element to read from.</param>
        public void Read(XElement data)
        {
            // The name attribute is required. If it is missing, Value is read on null and an
            // exception is thrown, unlike Type, which defaults to Integer.
            Name = data.Attribute(NameAttribName).Value;
            Type = XmlUtil.GetXAttributeEnumValue<TenTenDataColumnType>(data, TypeAttribName, TenTenDataColumnType.Integer);
            // The format element is read into the existing Format instance rather than a new one.
            Format.Read(data.Element(FormatElement));
        }

        /// <summary>
        /// Read references to external project respurces persisted in XML.
        /// </summary>
        /// <param name="data">The XML element to read from.</param>
        /// <param name="proj">The parent project</param>
        public void ReadReferences(XElement data, Project proj)
        {
            // stub: this can be a NO-OP
        }


        /// <summary>
        /// Persist to an XML element.
        /// </summary>
        /// <param name="name">The XML element name to use.</param>
        /// <returns>An XML element containing all saved fine-grained data.</returns>
        public XElement Save(string name)
        {
            // The name, type and format are always written, so the required name attribute is
            // present for Read.
            return new XElement(name, new XAttribute(NameAttribName, Name),
                new XAttribute(TypeAttribName, Type), Format.Save(FormatElement));
        }


        /// <summary>
        /// Returns a clone of this instance.
        /// </summary>
        /// <returns>A clone.</returns>
        public TenTenDataColumn Clone()
        {
            // The format is cloned so that the copy and the original do not share a mutable
            // format.
            return new TenTenDataColumn() { Name = Name, Type = Type, Format = Format.Clone() };
        }
    }
}
