using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
    {
    /// <summary>
    /// Describes column of the output parquet file.
    /// </summary>
    public class ExportApacheParquetColumn : IXmlPersistable
        {
        /// <summary>
        /// Starts as an empty string rather than null, so validation reports a missing name instead
        /// of failing.
        /// </summary>
        string _name = string.Empty;
        ApacheParquetColumnType _type;
        bool _canBeNull;
        bool _isAdjustedToUTC;
        bool _unsigned;

        /// <summary>
        /// Constructs the ExportApacheParquetColumn item.
        /// </summary>
        public ExportApacheParquetColumn()
            {
            }

        /// <summary>
        /// Constructs the ExportApacheParquetColumn item.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <param name="type">The column type.</param>
        public ExportApacheParquetColumn(string name, ApacheParquetColumnType type)
            {
            this.Name = name;
            this.Type = type;
            }

        /// <summary>
        /// Gets or sets the column name.
        /// </summary>
        public string Name
            {
            get { return this._name; }
            set { this._name = value; }
            }

        /// <summary>
        /// Gets or sets the column type.
        /// </summary>
        public ApacheParquetColumnType Type
            {
            get { return this._type; }
            set { this._type = value; }
            }

        /// <summary>
        /// Gets or sets whether the column may contain NULL values.
        /// This property is respected if ColumnsMode == ExportApacheParquetColumnsMode.Selected.
        /// </summary>
        public bool CanBeNull
            {
            get { return this._canBeNull; }
            set { this._canBeNull = value; }
            }

        /// <summary>
        /// Gets or sets whether the column contains timestamps adjusted to UTC.
        /// Applicable only to columns of type DateTime.
        /// This property is respected if ColumnsMode == ExportApacheParquetColumnsMode.Selected.
        /// </summary>
        public bool IsAdjustedToUTC
            {
            get { return this._isAdjustedToUTC; }
            set { this._isAdjustedToUTC = value; }
            }

        /// <summary>
        /// Gets or sets whether an integer column contains only positive values.
        /// Applicable only to columns of type Long.
        /// This property is respected if ColumnsMode == ExportApacheParquetColumnsMode.Selected.
        /// </summary>
        public bool Unsigned
            {
            get { return this._unsigned; }
            set { this._unsigned = value; }
            }

        /// <summary>
        /// Validates settings of the export column. Checks integrity and consistency of properties.
        /// </summary>
        /// <param name="res">The error collection where validation errors are accumulated to.</param>
        public void ValidateProperties(ErrorCollection res)
            {
            // The column name is required.
            ValidationUtil.ValidateRequiredStringProperty(res, this.Name, "Column Name", false);
            
            // Unknown is also what Read produces when the type attribute is absent, so such
            // columns are caught here.
            if (this.Type == ApacheParquetColumnType.Unknown)
                res.AddError(new Error("Column type is undefined for export column " + this.Name + "."));
            }

        /// <summary>
        /// Collects the names of columns referenced by the object.
        /// </summary>
        /// <param name="refColumnNames">Collection to add the column names to.</param>
        public void CollectColumnNames(List<string> refColumnNames)
            {
            // The name is added even when empty. Validation reports that case separately.
            refColumnNames.Add(this.Name);
            }

        /// <summary>
        /// Reads the property values from the provided Xml element.
        /// </summary>
        /// <param name="data">The Xml element.</param>
        public void Read(XElement data)
            {
            // The name attribute is mandatory. Attribute returns null when it is absent, and
            // reading Value then throws NullReferenceException.
            this.Name = data.Attribute("name").Value;
            this.Type = XmlUtil.GetXAttributeEnumValue<ApacheParquetColumnType>(data, "type", ApacheParquetColumnType.Unknown);

            this.CanBeNull = XmlUtil.GetXAttributeBoolValue(data, "canbenull", false);
            // Each flag is read only for its type: Unsigned for Int64 and IsAdjustedToUTC for
            // Timestamp. For other types both keep their previous values.
            if (this.Type == ApacheParquetColumnType.Int64)
                {
                this.Unsigned = XmlUtil.GetXAttributeBoolValue(data, "unsigned", false);
                }
            else if (this.Type == ApacheParquetColumnType.Timestamp)
                {
                this.IsAdjustedToUTC = XmlUtil.GetXAttributeBoolValue(data, "adjustedtoutc", false);
                }
            }

        /// <summary>
        /// Saves the column settings into a newly-created Xml element.
        /// </summary>
        /// <param name="name">The name of the new Xml element.</param>
        /// <returns>The new Xml element for holding settings of the column.</returns>
        public XElement Save(string name)
            {
            XElement el = new XElement(
                name,
                XmlUtil.CreateAttribute("name", this.Name),
                XmlUtil.CreateAttribute("type", this.Type),
			    XmlUtil.CreateAttribute("canbenull", this.CanBeNull));

            // This mirrors Read. A flag set on a column of another type is not saved.
            if (this.Type == ApacheParquetColumnType.Int64)
                {
                el.Add(XmlUtil.CreateAttribute("unsigned", this.Unsigned));
                }
            else if (this.Type == ApacheParquetColumnType.Timestamp)
                {
                el.Add(XmlUtil.CreateAttribute("adjustedtoutc", this.IsAdjustedToUTC));
                }

            return el;
            }

        /// <summary>
        /// Copies the object.
        /// </summary>
        /// <returns>The copy of the object.</returns>
        public ExportApacheParquetColumn Clone()
            {
            // A shallow copy is independent here because the fields are a string and value types.
            return (ExportApacheParquetColumn)this.MemberwiseClone();
            }
        }
    }
