/*
 * Describes one data catalog entry (name, category, icon, descriptions, parameter names and
 * per-column metadata) and converts it to and from an XElement. Read takes each value from an
 * attribute or child element, and Save builds a new element using the same bs.vg names, so the two
 * round-trip. ResultType decides which source is persisted: a WorkflowTable item stores
 * WorkflowTableName as an attribute, and a ServerFile item stores ServerFileName as a child
 * element. Parameter names and field metadata are nested as child elements through their own Read
 * and Save.
 */
using System.Xml;
using System.Xml.Linq;
using System.Collections.Specialized;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataCatalog
{
    public class DataCatalogItem : IXmlPersistable
    {
        /// <summary>
        /// Repeats the field initializers: a WorkflowTable item with empty strings, a TypifiedText
        /// of type Text and empty collections, so no property is null before Read or Save.
        /// </summary>
        public DataCatalogItem()
        {
            this._resultType = DataCatalogResultType.WorkflowTable;
            this._name = string.Empty;
            this._dataViewCategoryName = string.Empty;
            this._iconName = string.Empty;
            this._workflowTableName = string.Empty;
            this._serverFileName = new TypifiedText(TypifiedTextType.Text);
            this._description = string.Empty;
            this._longDescription = string.Empty;
            this._parameterNames = new StringCollection();
            this._fieldMetadata = new FieldMetadataCollection();
        }
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }
        public string DataViewCategoryName
        {
            get
            {
                return this._dataViewCategoryName;
            }
            set
            {
                this._dataViewCategoryName = value;
            }
        }
        public string IconName
        {
            get
            {
                return this._iconName;
            }
            set
            {
                this._iconName = value;
            }
        }
        /// <summary>
        /// Selects which of WorkflowTableName or ServerFileName Read loads and Save writes; the
        /// other stays in memory but is not persisted.
        /// </summary>
        public DataCatalogResultType ResultType
        {
            get
            {
                return this._resultType;
            }
            set
            {
                this._resultType = value;
            }
        }
        public string WorkflowTableName
        {
            get
            {
                return this._workflowTableName;
            }
            set
            {
                this._workflowTableName = value;
            }
        }
        /// <summary>
        /// Read fills this instance in place rather than replacing it, so an object assigned here
        /// receives the values read from XML.
        /// </summary>
        public TypifiedText ServerFileName
        {
            get
            {
                return this._serverFileName;
            }
            set
            {
                this._serverFileName = value;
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
        public string LongDescription
        {
            get
            {
                return this._longDescription;
            }
            set
            {
                this._longDescription = value;
            }
        }
        public StringCollection ParameterNames
        {
            get
            {
                return this._parameterNames;
            }
            set
            {
                this._parameterNames = value;
            }
        }
        public FieldMetadataCollection FieldMetadata
        {
            get
            {
                return this._fieldMetadata;
            }
            set
            {
                this._fieldMetadata = value;
            }
        }
        /// <summary>
        /// Loads the item from an element shaped like Save's output, with WorkflowTable passed as
        /// the default result type. ResultType is read before the branch because it decides whether
        /// the workflow table attribute or the server file child element is consulted.
        /// </summary>
        public void Read(System.Xml.Linq.XElement data)
        {
            this.Name = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, bs.vg(-496202247), true, false);
            this.DataViewCategoryName = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, bs.vg(-496130236), true, false);
            this.IconName = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, bs.vg(-496130271), true, false);
            this.ResultType = Morph.CSContracts.Util.XmlUtil.GetXAttributeEnumValue<DataCatalogResultType>(data, bs.vg(-496130258), DataCatalogResultType.WorkflowTable);
            // Only the value matching the result type is loaded, and the other keeps its previous
            // value. For example, reading a ServerFile element into a reused item leaves its old
            // WorkflowTableName.
            if (this.ResultType == DataCatalogResultType.WorkflowTable)
            {
                this.WorkflowTableName = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, bs.vg(-496130303), true, false);
            }
            else
            {
                if (this.ResultType == DataCatalogResultType.ServerFile)
                {
                    this.ServerFileName.Read(data.Element(bs.vg(-496130279)));
                }
            }
            this.Description = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, bs.vg(-496130068), true, false);
            this.LongDescription = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, bs.vg(-496130050), true, false);
            // Read is called on the collection objects already held here rather than on new ones.
            this.ParameterNames.Read(data.Element(bs.vg(-496130092)));
            this.FieldMetadata.Read(data.Element(bs.vg(-496130133)));
        }
        /// <summary>
        /// Adds the common attributes first, then the value specific to the result type, then the
        /// two collection children. XAttribute rejects null values, so the string properties must
        /// be non-null when saving. ResultType goes through the object overload, which stores the
        /// member name, e.g. WorkflowTable.
        /// </summary>
        public System.Xml.Linq.XElement Save(string name)
        {
            XElement result = new XElement(name, new object[]
            {
                new XAttribute(bs.vg(-496202247), this.Name),
                new XAttribute(bs.vg(-496130236), this.DataViewCategoryName),
                new XAttribute(bs.vg(-496130271), this.IconName),
                new XAttribute(bs.vg(-496130258), this.ResultType),
                new XAttribute(bs.vg(-496130068), this.Description),
                new XAttribute(bs.vg(-496130050), this.LongDescription)
            });
            // Mirrors the branch in Read, so an item saved as ServerFile carries no workflow table
            // attribute, and vice versa.
            if (this.ResultType == DataCatalogResultType.WorkflowTable)
            {
                result.Add(new XAttribute(bs.vg(-496130303), this.WorkflowTableName));
            }
            else
            {
                if (this.ResultType == DataCatalogResultType.ServerFile)
                {
                    result.Add(this.ServerFileName.Save(bs.vg(-496130279)));
                }
            }
            result.Add(this.ParameterNames.Save(bs.vg(-496130092)));
            result.Add(this.FieldMetadata.Save(bs.vg(-496130133)));
            return result;
        }
        private DataCatalogResultType _resultType;
        private string _name = string.Empty;
        private string _dataViewCategoryName = string.Empty;
        private string _iconName = string.Empty;
        private string _workflowTableName = string.Empty;
        private TypifiedText _serverFileName = new TypifiedText(TypifiedTextType.Text);
        private string _description = string.Empty;
        private string _longDescription = string.Empty;
        private StringCollection _parameterNames = new StringCollection();
        private FieldMetadataCollection _fieldMetadata = new FieldMetadataCollection();
    }
}
