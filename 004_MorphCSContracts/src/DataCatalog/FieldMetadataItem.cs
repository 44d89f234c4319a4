/*
 * Holds the metadata of one column (name, description, optional flag, data role and data type) and
 * persists it as a single XML element whose values are all attributes. Read and Save use the same
 * attribute names. The description attribute uses the same bs.vg key as DataCatalogItem's
 * description.
 */
using System.Xml;
using System.Xml.Linq;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataCatalog
{
    public class FieldMetadataItem : IXmlPersistable
    {
        public FieldMetadataItem()
        {
            this._columnName = string.Empty;
            this._description = string.Empty;
            this._isOptional = false;
            this._dataRole = FieldDataRole.Dimension;
            this._dataType = FieldDataType.Number;
        }
        public string ColumnName
        {
            get
            {
                return this._columnName;
            }
            set
            {
                this._columnName = value;
            }
        }
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }
        public bool IsOptional
        {
            get
            {
                return this._isOptional;
            }
            set
            {
                this._isOptional = value;
            }
        }
        public FieldDataRole DataRole
        {
            get
            {
                return this._dataRole;
            }
            set
            {
                this._dataRole = value;
            }
        }
        public FieldDataType DataType
        {
            get
            {
                return this._dataType;
            }
            set
            {
                this._dataType = value;
            }
        }
        /// <summary>
        /// The defaults passed here for IsOptional, DataRole and DataType match the constructor's
        /// values: false, Dimension and Number.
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
        /// Writes all five properties as attributes of a new element. The bool is stored by
        /// XAttribute as lowercase true or false, and the enums as member names such as Metric or
        /// UID. ColumnName and Description must be non-null, since XAttribute rejects null values.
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
        private string _columnName = string.Empty;
        private string _description = string.Empty;
        private bool _isOptional = false;
        private FieldDataRole _dataRole = FieldDataRole.Dimension;
		private FieldDataType _dataType = FieldDataType.Number;

    }
}
