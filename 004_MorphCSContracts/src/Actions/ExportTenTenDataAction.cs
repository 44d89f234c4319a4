/*
 * Defines the pipeline action that writes its single input to a TenTenData table through a data
 * connector, using one of the TenTenDataExportMode modes. Its state has three parts: the connector
 * definition, the mode, and a TenTenDataTableDefinition holding the table path, texts and columns.
 * InitializeProperties fills the column list from the input's fields while that list is still
 * empty. Validation, XML persistence, cloning and name collection each delegate to the connector
 * and table definitions in turn. ReadOverride and Save must agree on the "connector" and "table"
 * elements and the "mode" attribute.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Morph.FSContracts;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    [MiniHelp("Export to a 1010data cloud database.")]
    [DisplayName("Export to 1010data")]
    [ActionCategory("Export", new[] { "Database" })]
    [HelpTopic("export1010data")]
    [HiddenFeature]
    public partial class ExportTenTenDataAction : ActionBase, IActionWithDataConnector
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportTenTenDataAction"/> class.
        /// </summary>
        public ExportTenTenDataAction()
            : base(1, 1)
        {
        }

        #endregion
        #region Private Fields

        private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        // Starts at the enum's default value, but ReadOverride falls back to Append when the saved
        // XML has no mode attribute.
        private TenTenDataExportMode _mode;
        private TenTenDataTableDefinition _tableDefinition = new TenTenDataTableDefinition();

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the definition of the connector that defines the database to use.
        /// </summary>
        /// <value>The definition of the 10:10  data connector.</value>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return _dataConnectorDefinition; }
            set { _dataConnectorDefinition = value; }
        }

        /// <summary>
        /// Gets or sets the export mode.
        /// </summary>
        /// <value>The mode.</value>
        public TenTenDataExportMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Gets or sets the definition of the table that will be created.
        /// </summary>
        /// <value>The definition of the table.</value>
        public TenTenDataTableDefinition TableDefinition
        {
            get { return _tableDefinition; }
            set { _tableDefinition = value; }
        }

        public override void InitializeProperties(Table table)
        {
            base.InitializeProperties(table);
            // Initialize the columns collection with types and formats.
            if (CollectionUtil.IsListNullOrEmpty(TableDefinition.Columns) && MetaDataset.IsCalculated(FirstInput))
            {
                // Runs only when no columns exist yet and the first input is calculated, so
                // columns already set by the user or read from XML are never overwritten. For each
                // field, TypeDetector suggests a type and ContractsUtil maps it to a
                // TenTenDataColumnType. The field then becomes one column with a fresh default
                // TenTenDataFormat.
                foreach (var column in FirstInput.Dataset.Fields)
                {
                    var type = ContractsUtil.GetTenTenDataColumnType(TypeDetector.SuggestColumnType(column));
                    TableDefinition.Columns.Add(new TenTenDataColumn(column.Name, type, new TenTenDataFormat()));
                }
            }
        }

        #endregion
        #region Protected Methods

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The connector is validated under the label "connector". The table definition checks
            // its path and its non-empty column list, and checks that each column exists once the
            // input is calculated.
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "connector");
            TableDefinition.ValidateProperties(res, Module.Parameters, FirstInput);
        }

        #endregion
        #region Public Methods

        public override string Description
        {
            get
            {
                // Gives null until the properties validate, so the text is composed only from a
                // checked configuration.
                return ArePropertiesValid
                    ? "exports to table " + TableDefinition.TablePath.ToString("'") + " with " + DataConnectorDefinition.Description
                    : null;
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // A connector of type List is shown by its own name; any other type has its
                    // name passed through ContractsUtil.ParameterName first.
                    var connectorName = DataConnectorDefinition.Type == DataConnectorDefinitionType.List
                    ? DataConnectorDefinition.Name
                    : ContractsUtil.ParameterName(DataConnectorDefinition.Name);
                    return new InputOutputDescription("to data connector {0}", connectorName);
                }
                return null;
            }
        }

        public override bool CausesSideEffects
        {
            get { return true; }
        }

        public override void CollectColumnNames() 
        {
            // Only Create mode reports the table definition's column names; in any other mode
            // nothing is added here.
            if (Mode == TenTenDataExportMode.Create)
            {
                TableDefinition.CollectColumnNames(RefColumnNames);
            }
        }

        public override void CollectParameterNames() 
        {
            // The connector and the table path can each hold parameter references, so both add
            // theirs to the shared RefParameterNames list.
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            TableDefinition.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data) 
        {
            DataConnectorDefinition.Read(data.Element("connector"));
            // Mode is parsed by enum name, and a missing attribute gives Append, not the field's
            // default.
            Mode = XmlUtil.GetXAttributeEnumValue<TenTenDataExportMode>(data, "mode", TenTenDataExportMode.Append);
            TableDefinition.Read(data.Element("table"));
        }

        public override XElement Save(string name) 
        {
            var res = base.Save(name);
            // Appends to the element built by the base Save. XAttribute writes the mode by its
            // enum name, which ReadOverride parses back.
            res.Add(DataConnectorDefinition.Save("connector"),
                new XAttribute("mode", Mode),
                TableDefinition.Save("table"));
            return res;
        }
        
        public override ActionBase Clone()
        {
            var cloned = this.Clone<ExportTenTenDataAction>();
            // The connector and table definitions are replaced by clones, so editing the copy
            // never changes this action's definitions; Mode is a value and is copied as is.
            cloned.DataConnectorDefinition = DataConnectorDefinition.Clone();
            cloned.Mode = Mode;
            cloned.TableDefinition = TableDefinition.Clone();
            return cloned;
        }

        public override void GenerateDocumentation(
            Step step, 
            Appendices appendices, 
            DataConnectorCollection sharedDataConnectors) 
        {
            // Documentation is delegated to the connector definition, which writes into the step
            // description using the project, the shared connectors and the module parameters.
            this.DataConnectorDefinition.GenerateDocumentation<TenTenDataConnector>(
                step.Description,
                this.Project,
                sharedDataConnectors, 
                this.Module.Parameters,
                "Export to",
                "10:10 data database");
        }

        #endregion

    }

}
