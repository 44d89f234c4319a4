/*
 * Describes a pipeline step that imports the rows of one table from an Airtable base through a
 * data connector. It holds the table name, an optional filter text, an optional top-row limit,
 * optional system columns, and either all columns or a named list. Each optional setting is
 * guarded by a flag. That same flag decides whether the value is validated, collected for column
 * and parameter references, written by Save, read back by ReadOverride and mentioned in
 * GenerateDocumentation, so those methods must change together. Clone copies every setting and
 * clones the reference-type ones.
 */
using System.Xml.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.DataServices;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Implements the ImportAirtableAction.
    /// </summary>
    [DisplayName("Import from Airtable")]
    [HelpTopic("importairtable")]
    [MiniHelp("Imports table data from an Airtable base.")]
    [ActionCategory("Import", new string[] { "App/Cloud" })]
    [ActionCapability(ActionCapability.ImportData)]
    public class ImportAirtableAction : ActionBase, IActionWithDataConnector<AirtableDataConnector>, IActionWithDataConnector
    {
        #region Instance Members

        // Connector settings; they are validated, described, saved and cloned along with the
        // action, and SetDataConnectorReference passes this object to the shared resolver.
        private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        private bool _useFilter;
        // Table to import, a TypifiedText of the Text type; it feeds both column and parameter
        // references.
        private TypifiedText _tableName = new TypifiedText(TypifiedTextType.Text);
        // Filter text, consulted only while _useFilter is set; its parameter references are pulled
        // from the raw text.
        private string _filter = string.Empty;
        private bool _useTopRows;
        private bool _enforceResultTableSchema;
        // Row limit, 100 until changed; it is only consulted while _useTopRows is set.
        private TypifiedNumber _topRows = new TypifiedNumber(100);
        private bool _importSystemId;
        private bool _importSystemTimestamp;
        // True on a new action, so every column is imported and _columnNames is ignored until this
        // is cleared.
        private bool _importAllColumns = true;
        // Columns to import when _importAllColumns is false; the list must then hold at least one
        // name to pass validation.
        private StringCollection _columnNames = new StringCollection();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportAirtableAction()
            : base(1, 1)
        {
        }

        #endregion

        #region IActionWithDataConnector<AirtableDataConnector> Members

        /// <inheritdoc/>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                return _dataConnectorDefinition;
            }
            set
            {
                _dataConnectorDefinition = value;
            }
        }

        /// <inheritdoc/>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorReferenceResolver.SetDataConnectorReference(this.DataConnectorDefinition, name, isShared);
        }

        #endregion

        #region Properties

        /// <inheritdoc/>
        public DependencyKind DependencyKind
        {
            get
            {
                // The dependency is reported as inbound for every configuration, whatever the
                // filter, row or column settings.
                return DependencyKind.Inbound;
            }
        }

        /// <summary>
        /// Gets or sets the TableName property.
        /// </summary>
        public TypifiedText TableName
        {
            get
            {
                return _tableName;
            }
            set
            {
                _tableName = value;
            }
        }

        /// <summary>
        /// Gets or sets the UseFilter property.
        /// </summary>
        public bool UseFilter
        {
            get
            {
                return _useFilter;
            }
            set
            {
                _useFilter = value;
            }
        }

        /// <summary>
        /// Gets or sets the Filter property.
        /// </summary>
        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                _filter = value;
            }
        }

        /// <summary>
        /// Gets or sets the UseTopRows property.
        /// </summary>
        public bool UseTopRows
        {
            get
            {
                return _useTopRows;
            }
            set
            {
                _useTopRows = value;
            }
        }

        /// <summary>
        /// Gets or sets the EnforceResultTableSchema property.
        /// </summary>
        public bool EnforceResultTableSchema
        {
            get
            {
                return _enforceResultTableSchema;
            }
            set
            {
                _enforceResultTableSchema = value;
            }
        }

        /// <summary>
        /// Gets or sets the TopRows property.
        /// </summary>
        public TypifiedNumber TopRows
        {
            get
            {
                return _topRows;
            }
            set
            {
                _topRows = value;
            }
        }

        /// <summary>
        /// Gets or sets the ImportSystemId property.
        /// </summary>
        public bool ImportSystemId
        {
            get
            {
                return _importSystemId;
            }
            set
            {
                _importSystemId = value;
            }
        }

        /// <summary>
        /// Gets or sets the ImportSystemTimestamp property.
        /// </summary>
        public bool ImportSystemTimestamp
        {
            get
            {
                return _importSystemTimestamp;
            }
            set
            {
                _importSystemTimestamp = value;
            }
        }

        /// <summary>
        /// Gets or sets the ImportAllColumns property.
        /// </summary>
        public bool ImportAllColumns
        {
            get
            {
                return _importAllColumns;
            }
            set
            {
                _importAllColumns = value;
            }
        }

        /// <summary>
        /// Gets or sets the ColumnNames property.
        /// </summary>
        public StringCollection ColumnNames
        {
            get
            {
                return _columnNames;
            }
            set
            {
                _columnNames = value;
            }
        }

        #endregion

        #region Method implementations

        /// <inheritdoc/>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Errors are appended to res in a fixed order (connector, table name, filter, row
            // limit, column list), so one call can report several problems at once.
            DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, StringConstants.DataConnectorDefinitionCaption);
            this.TableName.ValidateProperties(res, StringConstants.TableNameCaption, true, this.Module.Parameters, this.FirstInput);
            if (this.UseFilter)
            {
                // Checked only while the filter is enabled, so a leftover filter string after
                // disabling it never produces an error.
                ValidationUtil.ValidateRequiredStringProperty(res, this.Filter, StringConstants.FilterCaption, false);
            }
            if (this.UseTopRows)
            {
                // The limit is checked only while UseTopRows is set; a disabled limit holding a
                // bad value is not reported.
                this.TopRows.ValidateProperties(res, StringConstants.TopRowsCaption, true, this.Module.Parameters, this.FirstInput, 0m, null, false, StringConstants.RowCountCaption, null, null);
            }
            // Choosing specific columns with a null or empty list is an error; with
            // ImportAllColumns set, the list is ignored even if empty.
            if (!this.ImportAllColumns && CollectionUtil.IsListNullOrEmpty(this.ColumnNames))
            {
                res.Add(StringConstants.ColumnNamesCannotBeEmpty);
            }
        }

        /// <inheritdoc/>
        public override string Description
        {
            get
            {
                // Returns null instead of text while any property is invalid, so callers must
                // handle a missing description.
                if (this.ArePropertiesValid)
                {
                    // Example: with ImportAllColumns cleared and three names, the count 3 and the
                    // column word go to QuantityString; otherwise the all-columns text is used.
                    string columnsStr = this.ImportAllColumns ? StringConstants.AllColumns : ContractsUtil.QuantityString(this.ColumnNames.Count, StringConstants.Column);
                    // The table name is rendered with the unknown-expression text as its fallback,
                    // then followed by the connector's own description.
                    return $"Import {columnsStr} from table {this.TableName.ToString(string.Empty, StringConstants.UnknownExpression, false, string.Empty)} {this.DataConnectorDefinition.Description}";
                }
                else
                {
                    return null;
                }
            }
        }

        /// <inheritdoc/>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // Only the connector's validity matters here; an invalid table name or filter
                // still yields the connector description with the true flag.
                if (!this.DataConnectorDefinition.ArePropertiesValid(this.Module.Parameters))
                {
                    // Invalid connector: table kind, empty description and the false flag.
                    return new InputOutputDescription(StringConstants.Table, string.Empty, false);
                }
                else
                {
                    return new InputOutputDescription(StringConstants.Table, this.DataConnectorDefinition.Description, true);
                }
            }
        }

        /// <inheritdoc/>
        public override void CollectColumnNames()
        {
            // Gathers every column name the settings refer to into RefColumnNames: the table
            // name's references first, then the chosen columns, the system columns and the row
            // limit's references.
            this.TableName.CollectColumnNames(this.RefColumnNames);
            if (!this.ImportAllColumns)
            {
                // Calls the overload taking a StringCollection, not this method again, to add the
                // selected names.
                this.CollectColumnNames(this.ColumnNames);
            }
            if (this.ImportSystemId)
            {
                // Enabling the record id or the creation timestamp adds that fixed column name to
                // the referenced names.
                this.RefColumnNames.Add(StringConstants.RecordId);
            }
            if (this.ImportSystemTimestamp)
            {
                this.RefColumnNames.Add(StringConstants.RecordCreatedTimestamp);
            }
            // The filter is not scanned here; its text contributes only parameter names.
            if (this.UseTopRows)
            {
                this.TopRows.CollectColumnNames(this.RefColumnNames);
            }
        }

        /// <inheritdoc/>
        public override void CollectParameterNames()
        {
            // Parameter names come from the connector, the table name, the filter text and the row
            // limit, each guarded by the same flag used in validation.
            this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
            this.TableName.CollectParameterNames(this.RefParameterNames);
            if (this.UseFilter)
            {
                // The filter is a text template, so parameter names are extracted from its raw
                // text and handed to the collection overload.
                this.CollectParameterNames(ParameterTextTemplate.CollectParamNamesFromText(this.Filter));
            }
            if (this.UseTopRows)
            {
                this.TopRows.CollectParameterNames(this.RefParameterNames);
            }
        }

        /// <inheritdoc/>
        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element(StringConstants.DataConnectorDefinitionId));
            this.TableName.Read(data.Element(StringConstants.TableNameId));
            // Each boolean attribute reads as false when it is absent.
            this.UseFilter = XmlUtil.GetXAttributeBoolValue(data, StringConstants.UseFilterId, false);
            if (this.UseFilter)
            {
                // Read only when the flag is set; otherwise Filter keeps its current value, which
                // is empty on a new action.
                this.Filter = XmlUtil.GetXAttributeValue(data, StringConstants.FilterId, true, false);
            }
            this.UseTopRows = XmlUtil.GetXAttributeBoolValue(data, StringConstants.UseTopRowsId, false);
            if (this.UseTopRows)
            {
                // TopRows is read into the existing object only when enabled, mirroring Save,
                // which writes the element only in that case.
                this.TopRows.Read(data.Element(StringConstants.TopRowsId));
            }
            this.ImportSystemId = XmlUtil.GetXAttributeBoolValue(data, StringConstants.ImportSystemIdId, false);
            this.ImportSystemTimestamp = XmlUtil.GetXAttributeBoolValue(data, StringConstants.ImportSystemTimestampId, false);
            this.EnforceResultTableSchema = XmlUtil.GetXAttributeBoolValue(data, StringConstants.EnforceResultTableSchemaId, false);
            // An absent attribute reads as false here, while a new action starts with true; when
            // the value is false, the column list element is read next.
            this.ImportAllColumns = XmlUtil.GetXAttributeBoolValue(data, StringConstants.ImportAllColumnsId, false);
            if (!this.ImportAllColumns)
            {
                this.ColumnNames.Read(data.Element(StringConstants.ColumnNamesId));
            }
        }

        /// <inheritdoc/>
        public override XElement Save(string name)
        {
            // The base element carries the common action data; this method appends the connector
            // and table elements and every flag attribute.
            var res = base.Save(name);
            res.Add(
                DataConnectorDefinition.Save(StringConstants.DataConnectorDefinitionId),
                this.TableName.Save(StringConstants.TableNameId),
                XmlUtil.CreateAttribute(StringConstants.UseFilterId, this.UseFilter),
                XmlUtil.CreateAttribute(StringConstants.UseTopRowsId, this.UseTopRows),
                XmlUtil.CreateAttribute(StringConstants.EnforceResultTableSchemaId, this.EnforceResultTableSchema),
                XmlUtil.CreateAttribute(StringConstants.ImportSystemIdId, this.ImportSystemId),
                XmlUtil.CreateAttribute(StringConstants.ImportSystemTimestampId, this.ImportSystemTimestamp),
                XmlUtil.CreateAttribute(StringConstants.ImportAllColumnsId, this.ImportAllColumns));
            // Optional values are written only when their flag is set, so ReadOverride finds them
            // under exactly the same conditions.
            if (this.UseFilter)
            {
                res.Add(XmlUtil.CreateAttribute(StringConstants.FilterId, this.Filter));
            }
            if (this.UseTopRows)
            {
                res.Add(this.TopRows.Save(StringConstants.TopRowsId));
            }
            if (!this.ImportAllColumns)
            {
                res.Add(this.ColumnNames.Save(StringConstants.ColumnNamesId));
            }
            return res;
        }

        /// <inheritdoc/>
        public override ActionBase Clone()
        {
            // Clone<T> creates the copy, and each member is then reassigned; reference-type
            // settings are cloned so the copy can be edited without touching this action.
            var res = this.Clone<ImportAirtableAction>();
            res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            res.TableName = this.TableName.Clone();
            res.UseFilter = this.UseFilter;
            // Strings are immutable, so sharing the filter text is enough.
            res.Filter = this.Filter;
            res.UseTopRows = this.UseTopRows;
            res.TopRows = this.TopRows.Clone();
            res.ImportSystemId = this.ImportSystemId;
            res.ImportSystemTimestamp = this.ImportSystemTimestamp;
            res.ImportAllColumns = this.ImportAllColumns;
            res.EnforceResultTableSchema = this.EnforceResultTableSchema;
            res.ColumnNames = this.ColumnNames.Clone();
            return res;
        }

        /// <inheritdoc/>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // The first sentence has a column part and a source part. The column part is the
            // all-columns text or a quantity (for example three columns) followed by the
            // column-names text. The source part is the table prefix, the table name and the
            // connector description.
            step.Description.AddText(string.Format(StringConstants.ImportColumnsFromFormat, this.ImportAllColumns ? StringConstants.AllColumns : ContractsUtil.QuantityString(this.ColumnNames, StringConstants.Column) + StringConstants.TheColumnNames, StringConstants.TablePrefix + this.TableName.ToString(StringConstants.For, StringConstants.UnknownExpression, false, string.Empty) + StringConstants.Space + this.DataConnectorDefinition.Description));
            if (this.UseFilter)
            {
                step.Description.AddText(StringConstants.ImportRowsUsingFilter + StringUtil.InDoubleQuotes(this.Filter) + StringConstants.Point);
            }
            if (this.UseTopRows)
            {
                // For a FirstValue limit, Value is rendered as a column name rather than as a
                // count.
                if (this.TopRows.Type == TypifiedNumberType.FirstValue)
                {
                    step.Description.AddText(StringConstants.ImportTopRowsUsingValueFrom + ContractsUtil.ColumnName(this.TopRows.Value) + StringConstants.Point);
                }
                else
                {
                    // Otherwise ToQuantityString phrases the limit with the singular or plural row
                    // word.
                    step.Description.AddText(StringConstants.ImportTopRows + this.TopRows.ToQuantityString(StringConstants.Row, StringConstants.Rows) + StringConstants.Point);
                }
            }
            if (this.EnforceResultTableSchema)
            {
                step.Description.AddText(StringConstants.EnforceResultTableSchema);
            }
            if (this.ImportSystemId)
            {
                step.Description.AddText(StringConstants.ImportSystemId);
            }
            if (this.ImportSystemTimestamp)
            {
                step.Description.AddText(StringConstants.ImportSystemTimestamp);
            }
            if (!this.ImportAllColumns)
            {
                // The selected column names go into an unordered list item placed after the
                // description sentences.
                step.Items.Add(new List(ListType.Unordered, this.ColumnNames.ToColumnNames()));
            }
        }

        #endregion
    }
}
