namespace Morph.CSContracts.Commands
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Util;
    using Parameters;
    using Errors;
    using Documentation;
    using Morph.DataDrivers.PowerBi;

    ///<summary>Represent a PowerBI filter to apply on a table, column and value</summary>
    public class PowerBiFilter: IXmlPersistable
    {
        bool multipleValues;
        TypifiedText tableName = new TypifiedText(TypifiedTextType.Text);
        TypifiedText columnName = new TypifiedText(TypifiedTextType.Text);
        TypifiedTextNumberDate value = new TypifiedTextNumberDate(TypifiedTextNumberDateType.Text);
        string separator = string.Empty;
        
        public PowerBiFilter()
        {
        }
        
        ///<summary>table name</summary>
        public TypifiedText Table
        {
            get { return tableName; }
            set { tableName = value; }
        }
        ///<summary>name of the column</summary>
        public TypifiedText Name
        {
            get { return columnName; }
            set { columnName = value; }
        }
        ///<summary>filter</summary>
        public TypifiedTextNumberDate Value
        {
            get { return value; }
            set { this.value = value; }
        }
        ///<summary>do we have multiple values or not</summary>
        public bool MultipleValues
        {
            get { return multipleValues; }
            set { multipleValues = value; }
        }
        ///<summary>the separator to use if we have multiple values</summary>
        public string Separator
        {
            get { return separator; }
            set { separator = value; }
        }
        ///<summary>The type of the column</summary>
        public PowerBiColumnType ColumnType => GetColumnType();
        public PowerBiColumnType GetColumnType(ParameterCollection parameters = null)
        {
            // A filter without a value is treated as a string column rather than throwing.
            if(Value == null)
            {
                return PowerBiColumnType.String;
            }
            // Without parameters the type comes from the value alone; with them the value type can
            // be resolved through the parameters it refers to.
            return GetColumnType(parameters == null ? Value.GetValueType() : Value.GetValueType(parameters));
        }
        /// <summary>
        /// Only Number and DateTime map to other column types; every other value type, including
        /// any added later, falls back to String.
        /// </summary>
        private static PowerBiColumnType GetColumnType(TypifiedTextNumberDateValueType valueType)
        {
            if (valueType == TypifiedTextNumberDateValueType.Number)
            {
                return PowerBiColumnType.Double;
            }
            if (valueType == TypifiedTextNumberDateValueType.DateTime)
            {
                return PowerBiColumnType.Datetime;
            }

            return PowerBiColumnType.String;
        }
        ///<summary>Do the validation of the properties</summary>
        ///<param name="res">results of validation</param>
        ///<param name="metaDataset">metadataset</param>
        ///<param name="parameters">function parameters</param>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            // Each part reports its own errors into the shared collection under its XML element
            // name, so messages identify which part failed.
            this.Value.ValidateProperties(res, "value", true, parameters, metaDataset);
            this.Name.ValidateProperties(res, "name", true, parameters, metaDataset);
            this.Table.ValidateProperties(res, "table", true, parameters, metaDataset);
        }
        ///<summary>Collection all parameter names used inside this command</summary>
        ///<returns>a collection of all parameter names used inside this command</returns>
        public void CollectParameterNames(List<string> refParameterNames)
        {
            this.Value.CollectParameterNames(refParameterNames);
            this.Name.CollectParameterNames(refParameterNames);
            this.Table.CollectParameterNames(refParameterNames);
        }
        ///<summary>Collection all column names used inside this command</summary>
        ///<returns>a collection of all column names used inside this command</returns>
        public void CollectColumnNames(List<string> refColumnNames)
        {
            this.Value.CollectColumnNames(refColumnNames);
            this.Name.CollectColumnNames(refColumnNames);
            this.Table.CollectColumnNames(refColumnNames);
        }

        ///<summary>Read data for this element from XML XDocument</summary>
        ///<param name="data">XML XDocument for this element</param>
        public virtual void Read(XElement data)
        {
            // Element names must match those written by Save; Separator and MultipleValues live in
            // attributes, not elements.
            this.Table.Read(data.Element("table"));
            this.Name.Read(data.Element("name"));
            this.Value.Read(data.Element("value"));
            this.Separator = XmlUtil.GetXAttributeValue(data, "separator", true, false);
            // An absent isMultiple attribute reads as false, so older XML without it loads as
            // single-valued.
            this.MultipleValues = XmlUtil.GetXAttributeBoolValue(data, "isMultiple", false);
        }
        
        ///<summary>Save the data of this element to XML XDocument</summary>
        ///<param name="name">name of the node</param>
        ///<returns>An XElement corresponding to this object for persistence</returns>
        public virtual XElement Save(string name)
        {
            // The layout must stay in step with Read: three child elements plus the separator and
            // isMultiple attributes.
            return new XElement(name,
                this.Table.Save("table"),
                this.Name.Save("name"),
                this.Value.Save("value"),
                XmlUtil.CreateAttribute("separator", this.Separator),
                XmlUtil.CreateAttribute("isMultiple", this.MultipleValues) );
        }
        ///<summary>Clone this object</summary>
        ///<returns>A deep copy of this object</returns>
        public PowerBiFilter Clone()
        {
            // Value is cloned null-conditionally because it may be null; Table and Name are cloned
            // unconditionally. Separator is a string, so sharing it is enough.
            return new PowerBiFilter()
            {
                Table = this.Table.Clone(),
                Name = this.Name.Clone(),
                Value = this.Value?.Clone(),
                MultipleValues = this.MultipleValues,
                Separator = this.Separator
            };
        }

        ///<summary>the presentation of the filter</summary>
        public string DisplayName
        {
            get
            {
                // With either side missing the display is empty, which also makes ToString empty
                // in the tree.
                if(this.Name != null && this.Value != null)
                {
                    var left = this.Name.ToString(string.Empty, "col_name", false, string.Empty);
                    var right = this.Value.ToString("text", "text");
                    // Only when both sides are empty does the display stay blank; otherwise the
                    // empty side gets the placeholder text.
                    if(string.IsNullOrEmpty(left) && string.IsNullOrEmpty(right))
                    {
                        return string.Empty;
                    }
                    
                    if(string.IsNullOrEmpty(left))
                    {
                        left = "Col name";
                    }
                    else if(string.IsNullOrEmpty(right))
                    {
                        right = "Col name";
                    }
                    return left + " = " + right;
                }

                return string.Empty;
            }
        }
        ///<summary>override ToString to have proper tree presentation</summary>
        public override string ToString()
        {
            return this.DisplayName;
        }
    }

    ///<summary>Collection of filter items</summary>
    public class PowerBiFilterCollection : XmlPersistableCollection<PowerBiFilter>
    {
        public PowerBiFilterCollection()
        {
        }

        /// <summary>
        /// Items are added in enumeration order, so Clone keeps the original order.
        /// </summary>
        public PowerBiFilterCollection(IEnumerable<PowerBiFilter> items)
        {
            this.AddRange(items);
        }

        ///<summary>collection element name</summary>
        protected override string ElementName => "filters";

        ///<summary>Do the validation of the properties</summary>
        ///<param name="res">parameter used to store validation result</param>
        ///<param name="parameters">function parameters</param>
        ///<param name="metaDataset">meta dataset, if available or else null</param>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            // Every filter is validated and all errors accumulate in res; validation never stops
            // at the first failing item.
            foreach (var item in this)
            {
                item.ValidateProperties(res, parameters, metaDataset);
            }
        }
        
        ///<summary>Collection all column names used inside this command</summary>
        ///<returns>a collection of all column names used inside this command</returns>
        public void CollectColumnNames(List<string> refColumnNames)
        {
            foreach (var item in this)
            {
                item.CollectColumnNames(refColumnNames);
            }
        }

        ///<summary>Collection all parameter names used inside this command</summary>
        ///<returns>a collection of all parameter names used inside this command</returns>
        public void CollectParameterNames(List<string> refParameterNames)
        {
            foreach (var item in this)
            {
                item.CollectParameterNames(refParameterNames);
            }
        }

        ///<summary>Clone this object</summary>
        ///<returns>A deep copy of this object</returns>
        public PowerBiFilterCollection Clone()
        {
            // Each filter is cloned, so the copy shares no filter instances with this collection.
            return new PowerBiFilterCollection(this.Select(i => i.Clone()));
        }

        public void GenerateDocumentation(Step step)
        {
            // One three-column row per filter, after a header row; an empty collection still adds
            // a table with only the header.
            var table = new Table(3);
            table.AddRow("name", "data type", "value");
            foreach (var item in this)
            {
                table.AddRow
                    (
                        item.Name.ToString(string.Empty, "col_name"),
                        item.ColumnType.GetEnumDescription(),
                        item.Value.ToString("value", "col_name")
                    );
            }

            step.Items.Add(table);
        }
    }
    
    ///<summary>Comparer that compares all filter properties</summary>
    public class PowerBiFilterComparer : IEqualityComparer<PowerBiFilter>
    {
        public bool Equals(PowerBiFilter leftFilter, PowerBiFilter rightFilter)
        {
            // The same instance, including two nulls, counts as equal before any field is read.
            if (ReferenceEquals(leftFilter, rightFilter))
            {
                return true;
            }

            // Only one side is null here, because the two-null case has already returned.
            if (leftFilter == null || rightFilter == null)
            {
                return false;
            }

            // Table, Name and Value go through object.Equals, so their own Equals overrides
            // decide; Separator uses ordinal string comparison, where null and empty differ.
            return Equals(leftFilter.Table,rightFilter.Table)
                && Equals(leftFilter.Name, rightFilter.Name)
                && Equals(leftFilter.Value, rightFilter.Value)
                && leftFilter.MultipleValues == rightFilter.MultipleValues
                && string.Equals(leftFilter.Separator, rightFilter.Separator);
        }
        
        /// <inheritdoc/>
        public int GetHashCode(PowerBiFilter filter)
        {
            // Combines all five compared fields so filters equal under Equals hash alike; a null
            // Table, Name, Value or Separator adds 0 instead of throwing. Multiplying by 397
            // before each XOR keeps field order significant.
            return (((((filter.Table?.GetHashCode() ?? 0) * 397) ^ (filter.Name?.GetHashCode() ?? 0)) * 397 ^ (filter.Value?.GetHashCode() ?? 0)) * 397 ^ filter.MultipleValues.GetHashCode()) * 397 ^ (filter.Separator?.GetHashCode() ?? 0);
        }
    }
}
