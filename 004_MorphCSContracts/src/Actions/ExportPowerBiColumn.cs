/*
 * Holds one Power BI column as a name and type pair, stored as an XML element with Name and Type
 * attributes. A missing Name attribute makes Read throw, because it reads .Value directly, whereas
 * a missing Type falls back to Boolean. Clone uses MemberwiseClone; with only a string and an enum
 * field, the copy shares no mutable state.
 */
using Morph.DataDrivers.PowerBi;
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Power BI export column.
    /// </summary>
    public class ExportPowerBiColumn : IXmlPersistable
    {
        PowerBiColumnType _type;
        string _name = string.Empty;


        /// <summary>
        /// Leaves Name empty; this is the form Read fills in.
        /// </summary>
        public ExportPowerBiColumn()
        {
        }

        public ExportPowerBiColumn(string name, PowerBiColumnType type)
        {
            this.Name = name;
            this.Type = type;
        }


        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public PowerBiColumnType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public void Read(XElement data)
        {
            Name = data.Attribute(XmlTagNames.Name).Value;
            Type = XmlUtil.GetXAttributeEnumValue<PowerBiColumnType>(data, XmlTagNames.Type, PowerBiColumnType.Boolean);
        }

        public XElement Save(string name)
        {
            return new XElement(name, XmlUtil.CreateAttribute(XmlTagNames.Name, this.Name), XmlUtil.CreateAttribute(XmlTagNames.Type, this.Type));
        }

        public ExportPowerBiColumn Clone()
        {
            return (ExportPowerBiColumn)this.MemberwiseClone();
        }

    }
}
