namespace Morph.CSContracts.Transformations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Morph.CSContracts;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;

    /// <summary>
    /// An action that exports data into a database table.
    /// </summary>
    [HelpTopic("exportdb")]
    [DisplayName("Export to database")]
    [ActionCategory("Export", "Database")]
    [MiniHelp("Export current dataset into a database table.")]
    public class ExportDbTransformation : ActionBase, IActionWithDataConnector
    {
        /// <summary>
        /// The definition.
        /// </summary>
        private DataConnectorDefinition definition = new DataConnectorDefinition();

        /// <summary>
        /// The table name.
        /// </summary>
        private TypifiedText tableName = new TypifiedText();

        /// <summary>
        /// The custom Sql.
        /// </summary>
        private string customSql = string.Empty;

        /// <summary>
        /// Size of the batch.
        /// </summary>
        private int batchSize = 100;

        /// <summary>
        /// True if custom SQL should be used.
        /// </summary>
        private bool useCustomSql;

        /// <summary>
        /// The column type mismatch option.
        /// </summary>
        private ExportDbColumnTypeMismatchOption columnTypeMismatchOption;

        /// <summary>
        /// The batch failure option
        /// </summary>
        private ExportDbBatchFailureOption batchFailureOption;

        /// <summary>
        /// The column mapping mode.
        /// </summary>
        private ExportDbColumnMappingMode columnMappingMode;

        /// <summary>
        /// The column mappings.
        /// </summary>
        private NamePairCollection columnMappings = new NamePairCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportDbTransformation"/> class.
        /// </summary>
        public ExportDbTransformation() : base(1, 1)
        {
        }

        /// <summary>
        /// Gets or sets the data connector definition.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return definition; }
            set { definition = value; }
        }

        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        public TypifiedText TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether custom SQL should be used.
        /// </summary>
        /// <value><c>true</c> if custom SQL should be used; otherwise, <c>false</c>.</value>
        public bool UseCustomSql
        {
            get { return useCustomSql; }
            set { useCustomSql = value; }
        }

        /// <summary>
        /// Gets or sets the custom Sql.
        /// </summary>
        public string CustomSql
        {
            get { return customSql; }
            set { customSql = value; }
        }

        /// <summary>
        /// Gets or sets the size of the batch.
        /// </summary>
        public int BatchSize
        {
            get { return batchSize; }
            set { batchSize = value; }
        }

        /// <summary>
        /// Gets or sets the column type mismatch option.
        /// </summary>
        public ExportDbColumnTypeMismatchOption ColumnTypeMismatchOption
        {
            get { return columnTypeMismatchOption; }
            set { columnTypeMismatchOption = value; }
        }

        /// <summary>
        /// Gets or sets the batch failure option.
        /// </summary>
        public ExportDbBatchFailureOption BatchFailureOption
        {
            get { return batchFailureOption; }
            set { batchFailureOption = value; }
        }

        /// <summary>
        /// Gets or sets the column mapping mode.
        /// </summary>
        public ExportDbColumnMappingMode ColumnMappingMode
        {
            get { return columnMappingMode; }
            set { columnMappingMode = value; }
        }

        /// <summary>
        /// Gets or sets the column mappings.
        /// </summary>
        public NamePairCollection ColumnMappings
        {
            get { return columnMappings; }
            set { columnMappings = value; }
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="proj">The project.</param>
        /// <param name="res">List of errors.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // The connector is validated first so that its errors are listed before those of the
            // table name and later settings.
            DataConnectorDefinition.ValidateProperties(res, proj.Parameters, "Database");
            TableName.ValidateProperties(res, "Table name", true, proj.Parameters);
            if (UseCustomSql)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, CustomSql, "Custom SQL", false);
            }

            // Batch size is restricted to three values; the same check in ReadOverride throws, so
            // a saved project with any other value cannot be loaded at all.
            if (!HelperUtil.IsOneOf(BatchSize, 10, 100, 1000))
            {
                res.AddError(new InvalidPropertyValueError("Batch size", "Valid batch sizes are 10, 100 and 1000.", null));
            }

            // Mappings are required only in explicit mode; in automatic mode an empty collection
            // is valid and is neither saved nor read.
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit && CollectionUtil.IsListNullOrEmpty(ColumnMappings))
            {
                res.Add("There must be at least one column mapping.");
            }
        }

        /// <summary>
        /// Gets the description of this step.
        /// </summary>
        /// <returns></returns>
        public override string Description
        {
            get
            {
                // Returns null while any property is invalid, so callers must handle a missing
                // description rather than a partial one.
                if (ArePropertiesValid)
                {
                    return "Write to table " + TableName.ToString("\"") + " in " + DataConnectorDefinition.Description;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the input/output description.
        /// </summary>
        /// <value>The input/output description.</value>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // A picked connection is shown by its own name, while any other connection
                    // type is shown as the parameter named by DataConnectorDefinition.Name.
                    string source = (DataConnectorDefinition.Type == DataConnectionDefinitionType.Pick) ? DataConnectorDefinition.Name : ContractsUtil.ParameterName(DataConnectorDefinition.Name);
                    return new InputOutputDescription("Current dataset", source);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the transformation has side effects.
        /// </summary>
        /// <value>
        ///   <c>True</c> if the results must be completely evaluated.
        /// </value>
        public override bool CausesSideEffects => !IsSkipped;

        /// <summary>
        /// Collects the column names referenced by this step.
        /// </summary>
        public override void CollectColumnNames()
        {
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                // Only the current-dataset side of each pair (Name1) is collected; Name2 refers to
                // a column in the database, not in the dataset.
                CollectColumnNames(ColumnMappings.Select(x => x.Name1));
            }
        }

        /// <summary>
        /// Collects the parameter names.
        /// </summary>
        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            TableName.CollectParameterNames(RefParameterNames);
            if (UseCustomSql)
            {
                // Parameter references inside the SQL text are collected only when custom SQL is
                // enabled, even though the text is always saved.
                this.CollectParameterNames(Morph.FSContracts.Syntax.CollectParamNames(CustomSql));
            }
        }

        /// <summary>
        /// Reads the transformation properties of derived classes from XML.
        /// </summary>
        /// <param name="data">The XML data to read from.</param>
        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("Connection"));
            TableName.Read(data.Element("TableName"));
            UseCustomSql = XmlUtil.GetXAttributeBoolValue(data, "use-custom-sql", false);
            // The SQL is read even when custom SQL is disabled, so text typed earlier survives a
            // save and load round trip.
            CustomSql = XmlUtil.GetXAttributeValue(data, "sql", true, false);
            // The current BatchSize (100 for a new instance) is the default when the attribute is
            // absent.
            BatchSize = XmlUtil.GetXAttributeIntValue(data, "batch", BatchSize);
            // This rejects the whole project on load rather than adding a validation error, unlike
            // ValidatePropertiesOverride.
            if (!HelperUtil.IsOneOf(BatchSize, 10, 100, 1000))
            {
                throw new Exception("Illegal value for batch size.");
            }

            ColumnTypeMismatchOption = XmlUtil.GetXAttributeEnumValue(data, "mm", ExportDbColumnTypeMismatchOption.ExportNull);
            BatchFailureOption = XmlUtil.GetXAttributeEnumValue(data, "bfo", ExportDbBatchFailureOption.Halt);
            ColumnMappingMode = XmlUtil.GetXAttributeEnumValue(data, "map", ExportDbColumnMappingMode.Automatic);
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                // The mapping node is read only in explicit mode, matching Save, which writes it
                // only in that mode.
                ColumnMappings.Read(data.Element(nameNodeMap));
            }
        }

        /// <summary>
        /// Saves the transformation properties of derived classes into XML.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The XML element.</returns>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            // Enums are written by name, so renaming an enum member makes older saved projects
            // fall back to the read defaults.
            data.Add(DataConnectorDefinition.Save("Connection"), TableName.Save("TableName"), new XAttribute("use-custom-sql", UseCustomSql), new XAttribute("sql", CustomSql), new XAttribute("batch", BatchSize), new XAttribute("mm", ColumnTypeMismatchOption), new XAttribute("bfo", BatchFailureOption), new XAttribute("map", ColumnMappingMode));
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                data.Add(ColumnMappings.Save(nameNodeMap));
            }

            return data;
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">The step to which the documentation should be appended.</param>
        /// <param name="appendices">The documentation appendices.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, Project, "Then export it to ", ".");
            step.Description.AddText(" using ", null);
            step.Description.AddTableName(TableName.Value, false);
            step.Description.AddText($" with batch size {BatchSize}.", null);
            // Any option other than ExportNull is described as a default value.
            step.AddParagraph("If the data type of a column is not compatible with the corresponding column in the database, the conversion is " + ((ColumnTypeMismatchOption == ExportDbColumnTypeMismatchOption.ExportNull) ? "null value" : "default value"));
            // Any option other than AttemptIndividual is described as halting.
            step.AddParagraph("If an entire batch fails to export, we will " + ((BatchFailureOption == ExportDbBatchFailureOption.AttemptIndividual) ? "attempt to write rows from the failing batch individually." : "halt all further writes and stop programme execution."));
            if (UseCustomSql)
            {
                step.AddParagraph("A custom SQL query will be used:");
                // Long SQL may be moved to an appendix according to the project's line-count
                // setting.
                StepHelper.AddSql(CustomSql, step, appendices, base.Table.Tab.Project.DocumentationQueryAppendixLineCount);
            }
            if (ColumnMappingMode == ExportDbColumnMappingMode.Automatic)
            {
                step.AddParagraph("Column mappings will be created automatically (case-insensitive wherever possible).");
            }
            else
            {
                step.AddParagraph("Column names have been explicitly mapped:");
                Morph.CSContracts.Documentation.Table obj = new Morph.CSContracts.Documentation.Table(2);
                obj.AddRow("In current dataset", "In data source");
                foreach (NamePair current in ColumnMappings)
                {
                    obj.AddRow(new Paragraph(current.Name1), new Paragraph(current.Name2));
                }
                step.Items.Add(obj);
            }         
        }
    }
}
