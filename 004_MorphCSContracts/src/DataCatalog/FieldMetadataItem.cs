using System.Xml;
using System.Xml.Linq;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataCatalog
{
    /// <summary>
    /// Describes one column of a catalog result: name, description, optionality, role and data
    /// type.
    /// </summary>
    public class FieldMetadataItem : IXmlPersistable
    {
        public FieldMetadataItem()
        {
            this.coz = string.Empty;
            this.cpa = string.Empty;
            this.cpb = false;
            this.cpc = FieldDataRole.Dimension;
            this.cpd = FieldDataType.Number;
        }
        public string ColumnName
        {
            get
            {
                return this.coz;
            }
            set
            {
                this.coz = value;
            }
        }
        public string Description
        {
            get
            {
                return this.cpa;
            }
            set
            {
                this.cpa = value;
            }
        }
        public bool IsOptional
        {
            get
            {
                return this.cpb;
            }
            set
            {
                this.cpb = value;
            }
        }
        public FieldDataRole DataRole
        {
            get
            {
                return this.cpc;
            }
            set
            {
                this.cpc = value;
            }
        }
        public FieldDataType DataType
        {
            get
            {
                return this.cpd;
            }
            set
            {
                this.cpd = value;
            }
        }
        /// <summary>
        /// A missing attribute falls back to the constructor defaults: not optional, Dimension,
        /// Number.
        /// </summary>
        public void Read(System.Xml.Linq.XElement data)
        {
            this.ColumnName = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, bs.vg(-496190127), true, false);
            this.Description = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, bs.vg(-496130068), true, false);
            this.IsOptional = Morph.CSContracts.Util.XmlUtil.GetXAttributeBoolValue(data, bs.vg(-496130113), false);
            this.DataRole = Morph.CSContracts.Util.XmlUtil.GetXAttributeEnumValue<FieldDataRole>(data, bs.vg(-496130162), FieldDataRole.Dimension);
            this.DataType = Morph.CSContracts.Util.XmlUtil.GetXAttributeEnumValue<FieldDataType>(data, bs.vg(-496182702), FieldDataType.Number);
        }
        /// <summary>
        /// Attribute names must match those in Read; the bool and enums are written as their text
        /// values.
        /// </summary>
        public System.Xml.Linq.XElement Save(string name)
        {
            return new XElement(name, new object[]
            {
                new XAttribute(bs.vg(-496190127), this.ColumnName),
                new XAttribute(bs.vg(-496130068), this.Description),
                new XAttribute(bs.vg(-496130113), this.IsOptional),
                new XAttribute(bs.vg(-496130162), this.DataRole),
                new XAttribute(bs.vg(-496182702), this.DataType)
            });
        }
        private string coz = string.Empty;
        private string cpa = string.Empty;
        private bool cpb = false;
        private FieldDataRole cpc = FieldDataRole.Dimension;
		private FieldDataType cpd = FieldDataType.Number;

    }
}
