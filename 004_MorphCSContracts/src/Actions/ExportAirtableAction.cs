using System;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
    {
    /// <summary>
    /// Constitutes an action for exporting dataset data into an Airtable-accessible table.
    /// </summary>
    [DisplayName("Export to Airtable")]
    [HelpTopic("exportairtable")]
    [MiniHelp("Export dataset into an Airtable table.")]
    [ActionCategory("Export", "App/Cloud")]
    [ActionCapability(ActionCapability.ExportData)]
    public class ExportAirtableAction : ActionBase, IActionWithDataConnector<AirtableDataConnector>
        {
        /// <summary>
        /// A new action starts with a blank connector definition and table name and an empty
        /// mapping list, so validation reports them until they are set.
        /// </summary>
        DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        TypifiedText _tableName = new TypifiedText(TypifiedTextType.Text);
        bool _disableAutomaticTypecast;
        /// <summary>
        /// Holds the enum's zero value until set. ReadOverride uses Automatic when the attribute is
        /// absent.
        /// </summary>
        ExportDbColumnMappingMode _columnMappingMode;
        ColumnMappingCollection _columnMappings = new ColumnMappingCollection();

        /// <summary>
        /// Constructs the ExportAirtableAction item.
        /// </summary>
        public ExportAirtableAction()
            : base(1, 1)
            {
            }

        /// <summary>
        /// Gets or sets the description of the Airtable connection.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
            {
            get { return _dataConnectorDefinition; }
            set { _dataConnectorDefinition = value; }
            }

        /// <summary>
        /// Sets the data connector reference.
        /// </summary>
        /// <param name="name">name of the current data connector
        /// itself or of a parameter that will specify the name of the
        /// data connector.</param>
        /// <param name="isShared">true, if the name of the shared data
        /// connector is used.</param>
        public void SetDataConnectorReference(string name, bool isShared)
            {
            // Records either a connector name or the name of a parameter that supplies it, and
            // marks whether it refers to a shared connector.
            DataConnectorDefinition.SetReference(
                dataConnectorDefinition: DataConnectorDefinition,
                name: name,
                isShared: isShared
                );
            }

        /// <summary>
        /// Gets the kind of dependency of this action.
        /// </summary>
        public DependencyKind DependencyKind
            {
            get { return DependencyKind.Outbound; }
            }

        /// <summary>
        /// Gets or sets the name of the table to be populated.
        /// </summary>
        public TypifiedText TableName
            {
            get { return _tableName; }
            set { _tableName = value; }
            }

        /// <summary>
        /// Gets or sets whether automatic data type fields and
        /// actions are disabled. If the property is false, all
        /// cells of a dataset are subject to automatic data type
        /// recognition during export.
        /// </summary>
        public bool DisableAutomaticTypecast
            {
            get { return _disableAutomaticTypecast; }
            set { _disableAutomaticTypecast = value; }
            }

        /// <summary>
        /// Gets or sets the mode by which dataset columns are mapped into
        /// Airtable table columns.
        /// </summary>
        public ExportDbColumnMappingMode ColumnMappingMode
            {
            get { return _columnMappingMode; }
            set { _columnMappingMode = value; }
            }

        /// <summary>
        /// Gets or sets mappings of dataset columns into Airtable table columns.
        /// </summary>
        public ColumnMappingCollection ColumnMappings
            {
            get { return _columnMappings; }
            set { _columnMappings = value; }
            }

        /// <summary>
        /// Validates the properties of the action.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
            {
            // The table name is required. Mappings are checked only in Explicit mode, so mappings
            // kept while in Automatic mode never produce errors.
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Data Service");
            TableName.ValidateProperties(res, "Table", isRequired: true, Module.Parameters, FirstInput);
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
                ColumnMappings.ValidateProperties(res, FirstInput);
            }

        /// <summary>
        /// Gets the description of the action.
        /// </summary>
        public override string Description
            {
            get
                {
                // Callers get null instead of a partial sentence while any setting is invalid.
                if (ArePropertiesValid == false)
                    return null;

                return
                    "Export into Table " +
                    TableName.ToString(quoted: true) +
                    " of Airtable Base " +
                    DataConnectorDefinition.Description;
                }
            }

        /// <summary>
        /// Gets a description of the input and output of this action.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
            {
            get
                {
                // With an unusable connector this still returns a description, with an empty name
                // and a false flag, rather than null.
                if (DataConnectorDefinition.ArePropertiesValid(Module.Parameters) == false)
                    return new InputOutputDescription("DataService", string.Empty, false);

                // A shared connector is shown by its own name. Otherwise the name is formatted by
                // ContractsUtil.ParameterName as a parameter reference.
                string outputName =
                    DataConnectorDefinition.Type == DataConnectorDefinitionType.SharedDataConnector ? DataConnectorDefinition.Name :
                    ContractsUtil.ParameterName(DataConnectorDefinition.Name);

                return new InputOutputDescription("DataService", outputName, true);
                }
            }

        /// <summary>
        /// Gets whether the action causes side effects.
        /// </summary>
        public override bool CausesSideEffects
            {
            // Writing rows to an external table is a side effect, so this is always true.
            get { return true; }
            }

        /// <summary>
        /// Collects the names of columns referenced by the action.
        /// </summary>
        public override void CollectColumnNames()
            {
            TableName.CollectColumnNames(RefColumnNames);
            // Only the dataset side of each mapping (Name1) is a dataset column. Name2 names a
            // column of the target table.
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
                CollectColumnNames(ColumnMappings.Select(x => x.Name1));
            }

        /// <summary>
        /// Collects the names of parameters referenced by the action.
        /// </summary>
        public override void CollectParameterNames()
            {
            // Column mappings are not scanned for parameter references. Only the connector and the
            // table name are.
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            TableName.CollectParameterNames(RefParameterNames);
            }

        /// <summary>
        /// Loads the action's settings from Project Xml.
        /// </summary>
        /// <param name="data">Xml representation.</param>
        public override void ReadOverride(XElement data)
            {
            DataConnectorDefinition.Read(data.Element("DataService"));
            TableName.Read(data.Element("Table"));
            // Missing attributes fall back to defaults, so project XML written without them still
            // loads.
            DisableAutomaticTypecast = XmlUtil.GetXAttributeBoolValue(data, "disableautomatictypecast", false);

            // The mode must be read first because it decides whether the mappings element is read.
            // In Automatic mode the mapping collection keeps whatever it held before this call.
            ColumnMappingMode = XmlUtil.GetXAttributeEnumValue(data, "columnmappingmode", ExportDbColumnMappingMode.Automatic);
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
                ColumnMappings.Read(data.Element("ColumnMappings"));
            }

        /// <summary>
        /// Creates an Xml representation of action's data.
        /// </summary>
        /// <param name="name">Xml element name.</param>
        /// <returns>Xml representation.</returns>
        public override XElement Save(string name)
            {
            XElement el = base.Save(name);
            el.Add(
                DataConnectorDefinition.Save("DataService"),
                TableName.Save("Table"),
                XmlUtil.CreateAttribute("disableautomatictypecast", DisableAutomaticTypecast),
                XmlUtil.CreateAttribute("columnmappingmode", ColumnMappingMode)
                );
            // Mappings are written only in Explicit mode, which mirrors ReadOverride. Saving in
            // Automatic mode drops any mappings the action still holds.
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
                el.Add(ColumnMappings.Save("ColumnMappings"));

            return el;
            }

        /// <summary>
        /// Clones the action.
        /// </summary>
        /// <returns>Cloned action.</returns>
        public override ActionBase Clone()
            {
            // Each reference-typed setting is replaced by its own Clone() result. Mappings are
            // copied even in Automatic mode, unlike Save.
            var res = Clone<ExportAirtableAction>();
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();
            res.TableName = TableName.Clone();
            res.DisableAutomaticTypecast = DisableAutomaticTypecast;
            res.ColumnMappingMode = ColumnMappingMode;
            res.ColumnMappings = ColumnMappings.Clone();

            return res;
            }

        /// <summary>
        /// Generates documentation on the action.
        /// </summary>
        /// <param name="step">Documentation step for the action.</param>
        /// <param name="appendices">Documentation appendices.</param>
        /// <param name="sharedDataConnectors">Shared data connectors
        /// declared in the project.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
            {
            // Adds the connector part of the step description, with the given text before it and a
            // full stop after it.
            DataConnectorDefinition.GenerateDocumentation<AirtableDataConnector>(
                step.Description,
                Project,
                sharedDataConnectors,
                Module.Parameters,
                "exports the dataset data into Airtable Base ",
                "."
                );

            step.Description.AddText(
                " The target is Table " +
                TableName.ToString(quoted: true) +
                ".",
                null
                );

            if (_disableAutomaticTypecast == true)
                step.AddParagraph("Any automatic recognition of data types is disabled.");

            // Automatic mode ends the documentation here, so no mapping table is produced.
            if (ColumnMappingMode == ExportDbColumnMappingMode.Automatic)
                {
                step.AddParagraph("Columns of the dataset are mapped to table columns automatically, based on column names.");
                return;
                }

            step.AddParagraph("Columns of the dataset are mapped into table columns based on the following settings.");
            // Two columns: a header row, then one row per mapping with the dataset column followed
            // by the table column.
            Documentation.Table table = new Documentation.Table(2);
            table.AddRow("Dataset Column Name", "Table Column Name");

            foreach (var pair in ColumnMappings)
                table.AddRow(ContractsUtil.ColumnName(pair.Name1), ContractsUtil.ColumnName(pair.Name2));

            step.Items.Add(table);
            }
        }
    }
