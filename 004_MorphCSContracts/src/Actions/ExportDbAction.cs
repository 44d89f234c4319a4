/*
 * Holds the settings of a step that writes the current dataset into a database table through a
 * data connector. These cover the table name, optional custom SQL, batch size, how column type
 * mismatches and failed batches are handled, and whether columns map automatically or through an
 * explicit mapping list. ValidatePropertiesOverride checks them, ReadOverride and Save turn them
 * into XML and back under matching names, and Clone copies them. The collect and documentation
 * members report the connector, table, SQL parameters and mappings. The mapping list is validated,
 * read, saved and scanned only in Explicit mode.
 */
using System;
using System.Linq;
using Morph.CSContracts.Errors;
using System.Xml.Linq;
using System.Xml;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Res = Morph.CSContracts.Strings;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Export Dataset into a database table
    /// </summary>
    [DisplayName("Export to database")]
    [HelpTopic("exportdb")]
    [MiniHelp("Export current dataset into a database table.")]
    [ActionCategory("Export", "Database")]
    [ActionCapability(ActionCapability.ExportToDatabase)]
    [System(SystemAttributeMode.Exclude, KnownSystem.AnyODBC, KnownSystem.ApacheHive, KnownSystem.AwsAthena, KnownSystem.Databricks, KnownSystem.Denodo, KnownSystem.GenericSql2003)]
    [LogicOwner(CodeOwners.BelriRo)]
    public class ExportDbAction : ActionBase, IActionWithDataConnector<DbDataConnectorBase>
    {


        /// <summary>
        /// Unlike a mode-dependent connector, this one is validated, saved, read and scanned in
        /// every case.
        /// </summary>
        DataConnectorDefinition connectionDefinition = new DataConnectorDefinition();

        /// <summary>
        /// Gets or sets the database connection definition
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition { get => connectionDefinition; set => connectionDefinition = value; }

        /// <summary>
        /// Only updates the reference; there is no mode to switch.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            this.DataConnectorDefinition.SetReference(name, isShared);
        }

        /// <summary>
        /// Dependencies
        /// </summary>
        public DependencyKind DependencyKind { get { return DependencyKind.Outbound; } }

        /// <summary>
        /// Name of the table to export data into
        /// </summary>
        TypifiedText tableName = new TypifiedText();

        /// <summary>
        /// Gets Name of the table to export data into
        /// </summary>
        public TypifiedText TableName { get { return tableName; } set { tableName = value; } }

        /// <summary>
        /// Gets or sets the value determining whether custom SQL is used for export.
        /// </summary>
        bool useCustomSql = false;
        public bool UseCustomSql { get { return useCustomSql; } set { useCustomSql = value; } }

        /// <summary>
        /// Always saved and read, but required and scanned for parameter names only while
        /// UseCustomSql is true.
        /// </summary>
        string customSql = String.Empty;
        public string CustomSql { get { return customSql; } set { customSql = value; } }

        /// <summary>
        /// Default 100. Allowed values are 1, 10, 100, 1000 and 10000: validation reports any other
        /// as an error, while ReadOverride throws on it.
        /// </summary>
        int batchSize = 100;
        public int BatchSize { get { return batchSize; } set { batchSize = value; } }

        /// <summary>
        /// The documentation prints Paragraph6 for FailBatch and Paragraph7 for any other value.
        /// </summary>
        ExportDbColumnTypeMismatchOption columnTypeMismatchOption = ExportDbColumnTypeMismatchOption.FailBatch;
        public ExportDbColumnTypeMismatchOption ColumnTypeMismatchOption { get { return columnTypeMismatchOption; } set { columnTypeMismatchOption = value; } }

        /// <summary>
        /// Serialized under the attribute name 'FailureOption', not the property name.
        /// </summary>
        ExportDbBatchFailureOption batchFailureOption = ExportDbBatchFailureOption.Halt;
        public ExportDbBatchFailureOption BatchFailureOption { get { return batchFailureOption; } set { batchFailureOption = value; } }

        // Indicates whether target table columns are automatically mapped to our dataset columns (default) or mapped explicitly
        ExportDbColumnMappingMode columnMappingMode = ExportDbColumnMappingMode.Automatic;
        public ExportDbColumnMappingMode ColumnMappingMode { get { return columnMappingMode; } set { columnMappingMode = value; } }

        /// <summary>
        /// Each mapping's Name1 is collected as a dataset column, and Name1/Name2 appear side by
        /// side in the documentation table.
        /// </summary>
        ColumnMappingCollection columnMappings = new ColumnMappingCollection();
        public ColumnMappingCollection ColumnMappings { get { return columnMappings; } set { columnMappings = value; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportDbAction"/> class.
        /// </summary>
        public ExportDbAction() : base(1, 1) { }


        /// <summary>
        /// Validates the properties
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The connector and the table name are required in every configuration.
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, Res.General_ServerConnectionField);
            TableName.ValidateProperties(res, Res.ExportDbAction_ActionField, true, Module.Parameters);

            if (UseCustomSql)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, this.CustomSql, Res.ExportDbAction_SqlText);
            }

            // For example, 50 or 500 adds an InvalidPropertyValueError, while 1000 passes.
            if (!HelperUtil.IsOneOf(batchSize, 1, 10, 100, 1000, 10000))
                res.AddError(new InvalidPropertyValueError(Res.ExportDbAction_BatchSizeField, Res.ExportDbAction_BatchSizeMustBeOneOfTheFollowingValues));


            if (columnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                // Explicit mappings are checked against FirstInput, the dataset that feeds this
                // action.
                ColumnMappings.ValidateProperties(res, FirstInput);
            }
        }

        /// <summary>
        /// Returns null while any property is invalid; otherwise it gives the table followed by the
        /// connector's description.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    return Res.ExportDbAction_Description + TableName.ToString(Res.ByServerFileAddress_InputOutputDescriptionSourceFilepathText, Res.ByServerFileAddress_ServerFilePathField) + Res.ExportDbAction_Description2 + DataConnectorDefinition.Description;
                }
                return null;
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // Shows the connection, not the table. A connection picked from the list appears by its plain
                // name; any other type appears with the name formatted as a parameter name.
                if (DataConnectorDefinition.ArePropertiesValid(Module.Parameters))
                {
                    string text = DataConnectorDefinition.Type == DataConnectorDefinitionType.List ? DataConnectorDefinition.Name : DataConnectorDefinition.Name.ParameterName();
                    return new InputOutputDescription(Res.ExportDbAction_ExportAction, text, true);
                }
                return new InputOutputDescription(Res.ExportDbAction_ExportAction, String.Empty, false);
            }
        }

        public override bool CausesSideEffects { get { return true; } }

        public override void CollectColumnNames()
        {
            // Automatic mapping references no columns by name. Only explicit mappings add column
            // names, taken from each mapping's Name1.
            if(ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                CollectColumnNames(ColumnMappings.Select(t => t.Name1));
            }
        }

        /// <summary>
        /// Parameter names come from the connector, the table name and, only while custom SQL is
        /// enabled, the SQL text.
        /// </summary>
        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            TableName.CollectParameterNames(RefParameterNames);
            if(UseCustomSql)
            {
                // FormulaModule.CollectParamNames extracts the parameter references from the raw
                // SQL string.
                var parameterNames = Morph.DataServices.Expressions.FormulaModule.CollectParamNames(CustomSql);
                CollectParameterNames(parameterNames);
            }
        }

        /// <summary>
        /// Reads the action from specified <strong>XElement</strong> object
        /// </summary>
        /// <param name="data">Xml element</param>
        public override void ReadOverride(XElement data)
        {

            // The connector and the table elements are read whatever the other settings are.
            DataConnectorDefinition.Read(data.Element("DbConnection"));
            TableName.Read(data.Element("TableName"));
            UseCustomSql = XmlUtil.GetXAttributeBoolValue(data, "UseCustomSql", false);
            CustomSql = XmlUtil.GetXAttributeValue(data, "CustomSql", true, false);

            // The current batchSize is the fallback, so a missing attribute keeps 100 on a fresh
            // instance. A value outside the allowed set aborts reading with an exception rather
            // than a validation error; for example, BatchSize="500" throws.
            batchSize = XmlUtil.GetXAttributeIntValue(data, "BatchSize", batchSize);
            if (!HelperUtil.IsOneOf(batchSize, 1, 10, 100, 1000, 10000))
                throw new Exception("Maximum batch size must be set between 1-10 and 10-1000 with a step of 100");

            ColumnTypeMismatchOption =
                XmlUtil.GetXAttributeEnumValue<ExportDbColumnTypeMismatchOption>(data, "ColumnTypeMismatchOption",
                    ExportDbColumnTypeMismatchOption.FailBatch);

            // The attribute name must stay 'FailureOption' to match Save.
            BatchFailureOption =
                XmlUtil.GetXAttributeEnumValue<ExportDbBatchFailureOption>(data, "FailureOption",
                    ExportDbBatchFailureOption.Halt);

            ColumnMappingMode = XmlUtil.GetXAttributeEnumValue<ExportDbColumnMappingMode>(data, "ColumnMappingMode",
                    ExportDbColumnMappingMode.Automatic);

            // In Automatic mode the mapping element is ignored and the collection keeps its
            // current contents.
            if(ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                ColumnMappings.Read(data.Element("ColumnMappings"));
            }
        }

        /// <summary>
        /// Saves the action as <strong>XElement</strong> object
        /// </summary>
        public override XElement Save(string name)
        {
            // Everything except the mappings is written unconditionally, so an unused CustomSql
            // still round-trips.
            XElement res = base.Save(name);
            res.Add(
                DataConnectorDefinition.Save("DbConnection"),
                TableName.Save("TableName"),
                XmlUtil.CreateAttribute("UseCustomSql", UseCustomSql),
                XmlUtil.CreateAttribute("CustomSql", CustomSql),
                XmlUtil.CreateAttribute("BatchSize", batchSize),
                XmlUtil.CreateAttribute("ColumnTypeMismatchOption", columnTypeMismatchOption),
                XmlUtil.CreateAttribute("FailureOption", batchFailureOption),
                XmlUtil.CreateAttribute("ColumnMappingMode", columnMappingMode)
            );
            // Mappings are written only in Explicit mode, mirroring ReadOverride.
            if(ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                res.Add(ColumnMappings.Save("ColumnMappings"));
            }
            return res;
        }


        /// <summary>
        /// Creates and returns a copy of this action
        /// </summary>
        public override ActionBase Clone()
        {
            // Mappings are cloned even in Automatic mode, so switching the copy to Explicit keeps
            // them.
            ExportDbAction res = base.Clone<ExportDbAction>();
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();
            res.TableName = TableName.Clone();
            res.UseCustomSql = UseCustomSql;
            res.CustomSql = CustomSql;
            res.BatchSize = BatchSize;
            res.ColumnTypeMismatchOption = ColumnTypeMismatchOption;
            res.BatchFailureOption = BatchFailureOption;
            res.ColumnMappingMode = ColumnMappingMode;
            res.ColumnMappings = ColumnMappings.Clone();
            return res;
        }

        /// <summary>
        /// Writes a sentence naming the connector, table and batch size, then paragraphs for the
        /// mismatch and failure options, the optional SQL and the mapping mode.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, Project, sharedDataConnectors, Module.Parameters, Res.ExportDbAction_Message1);
            step.Description.AddText(Res.ExportDbAction_Description3, null);
            // Uses the raw TableName.Value rather than a formatted string.
            step.Description.AddTableName(TableName.Value);
            // For example, with the default batch size the sentence ends in "100" followed by
            // General_Period.
            step.Description.AddText($"{Res.ExportDbAction_Description4} {BatchSize}{Res.General_Period}", null);
            step.AddParagraph($"{Res.ExportDbAction_Paragraph5} {(ColumnTypeMismatchOption == ExportDbColumnTypeMismatchOption.FailBatch ? Res.ExportDbAction_Paragraph6 : Res.ExportDbAction_Paragraph7)}");
            // Halt prints Paragraph2; any other failure option prints Paragraph3.
            step.AddParagraph($"{Res.ExportDbAction_Paragraph4} {(BatchFailureOption == ExportDbBatchFailureOption.Halt ? Res.ExportDbAction_Paragraph2 : Res.ExportDbAction_Paragraph3)}");
            if (UseCustomSql)
            {
                step.AddParagraph(Res.ExportDbAction_Message3);
                // appendices is used only here, together with the threshold from
                // Table.Group.Project.DocumentationAppendixThreshold.
                this.CustomSql.AddDocumentationTextBlockPreformatted(step, appendices, Table.Group.Project.DocumentationAppendixThreshold);
            }

            // Automatic mode gets one fixed paragraph; any other mode lists each mapping as a row
            // of two column names under a header row.
            if(ColumnMappingMode == ExportDbColumnMappingMode.Automatic)
            {
                step.AddParagraph(Res.ExportDbAction_Paragraph8);
            }
            else
            {
                step.AddParagraph(Res.ExportDbAction_Message4);
                var table = new Documentation.Table(2);
                table.AddRow(Res.ExportDbAction_HeaderExportAction, Res.MergeAction_MergeOnColumnLabelText1);
                foreach(var pair in ColumnMappings)
                {
                    table.AddRow(pair.Name1.ColumnName(), pair.Name2.ColumnName());
                }
                step.Items.Add(table);
            }
        }
    }

}
