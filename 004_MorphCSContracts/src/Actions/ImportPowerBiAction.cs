/*
 * Configures an import from a Power BI semantic model through a referenced data connector. The
 * settings are a workspace, the model name, an import mode, a table name, an optional top-row
 * limit and a custom DAX query. In documentation, Simple mode describes the table and row limit,
 * and CustomDax mode shows the query. ReadOverride and Save store every setting whatever the mode,
 * so switching modes keeps the other mode's values. Validation checks the connector, workspace,
 * model name and table name every time, and TopRows only for Simple mode with UseTopRows set.
 */
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using static Morph.CSContracts.Constants;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// This action imports data from Power BI.
    /// </summary>
    [DisplayName("Import from Power BI")]
    [HelpTopic("importpowerbi")]
    [MiniHelp("Import data from an existing Power BI semantic model.")]
    [ActionCategory(CoreConstants.ACTION_CATEGORY_IMPORT, CoreConstants.ACTION_CATEGORY_IMPORT_APP)]
    [ActionCapability(ActionCapability.ImportData)]
    public class ImportPowerBiAction : ActionBase, IActionWithDataConnector<PowerBiDataConnector>
    {
        #region data members

        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        private PowerBiWorkspaceDefinition workspaceDefinition = new PowerBiWorkspaceDefinition();
        private TypifiedText semanticModelName = new TypifiedText(TypifiedTextType.Text);
        private PowerBiImportMode importMode;
        private TypifiedText tableName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Off by default. When it is off, documentation states that all rows are taken.
        /// </summary>
        private bool useTopRows = false;
        /// <summary>
        /// Starts at 100. It matters only in Simple mode with UseTopRows on.
        /// </summary>
        private TypifiedNumber topRows = new TypifiedNumber(100);
        /// <summary>
        /// Kept as plain text, not a typified value, so no column or parameter names are collected
        /// from it.
        /// </summary>
        private string customDaxQuery = string.Empty;
        
        #endregion

        /// <summary>
        /// The constructor.
        /// </summary>
        public ImportPowerBiAction() : base(1, 1)
        {
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return dataConnectorDefinition; }
            set { dataConnectorDefinition = value; }
        }
        
        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }
        
        public DependencyKind DependencyKind
        {
            get { return DependencyKind.Inbound; }
        }
        
        public PowerBiWorkspaceDefinition WorkspaceDefinition
        {
            get { return workspaceDefinition; }
            set { workspaceDefinition = value; }
        }

        public TypifiedText SemanticModelName
        {
            get { return semanticModelName; }
            set { semanticModelName = value; }
        }

        public PowerBiImportMode ImportMode
        {
            get { return importMode; }
            set { importMode = value; }
        }

        public TypifiedText TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        public bool UseTopRows
        {
            get { return useTopRows; }
            set { useTopRows = value; }
        }

        public TypifiedNumber TopRows
        {
            get { return topRows; }
            set { topRows = value; }
        }

        public string CustomDaxQuery
        {
            get { return customDaxQuery; }
            set { customDaxQuery = value; }
        }

        /// <summary>
        /// This method is called after all input properties have been initialized, so that properties can be
        /// initialized that depend on input properties.
        /// </summary>
        /// <param name="table"></param>
        public override void InitializeProperties(Table table)
        {
            // Adds nothing beyond the base initialization.
            base.InitializeProperties(table);
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Data connector");
            WorkspaceDefinition.ValidateProperties(res, Module.Parameters, FirstInput);
            this.SemanticModelName.ValidateProperties(res, "Semantic model name", true, Module.Parameters, FirstInput);
            this.TableName.ValidateProperties(res, "Table name", true, Module.Parameters, FirstInput);
            // The row limit is validated only when it can apply: for example, CustomDax mode with
            // UseTopRows true skips this check.
            if (this.ImportMode == PowerBiImportMode.Simple && this.UseTopRows)
            {
                this.TopRows.ValidateProperties(res, "Top rows", true, Module.Parameters, FirstInput, 0);
            }
        }

        public override string Description
        {
            get
            {
                if (!ArePropertiesValid)
                {
                    return null;
                }
                else
                {
                    // The model name renders as a literal name or as the variable that supplies
                    // it.
                    return "Import data from semantic model " + this.SemanticModelName.ToString("with name ", "with name given in variable ", false, string.Empty) + " with " + DataConnectorDefinition.Description;
                }
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // As in the other import actions, only connector validity decides the flag.
                // Workspace and model errors do not affect it.
                if (!DataConnectorDefinition.ArePropertiesValid(Module.Parameters))
                {
                    return new InputOutputDescription("Output data", string.Empty, false);
                }
                else
                {
                    return new InputOutputDescription("Output data", DataConnectorDefinition.Description, true);
                }
            }
        }

        /// <summary>
        /// Reports that the action causes no side effects.
        /// </summary>
        public override bool CausesSideEffects => false;

        public override void CollectColumnNames()
        {
            // Column references are gathered from the workspace, model name, table name and top
            // rows whatever the import mode. The DAX query contributes none.
            this.WorkspaceDefinition.CollectColumnNames(RefColumnNames);
            this.SemanticModelName.CollectColumnNames(RefColumnNames);
            this.TableName.CollectColumnNames(RefColumnNames);
            this.TopRows.CollectColumnNames(RefColumnNames);
        }

        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            WorkspaceDefinition.CollectParameterNames(RefParameterNames);
            SemanticModelName.CollectParameterNames(RefParameterNames);
            TableName.CollectParameterNames(RefParameterNames);
            TopRows.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            this.DataConnectorDefinition.Read(data.Element(CoreConstants.TAG_DATA_CONNECTOR_DEFINITION));
            this.WorkspaceDefinition.Read(data.Element(CoreConstants.TAG_WORKSPACE_DEFINITION));
            this.SemanticModelName.Read(data.Element(CoreConstants.TAG_SEMANTIC_MODEL_NAME));
            // Simple is the fallback when the attribute is absent.
            this.ImportMode = XmlUtil.GetXAttributeEnumValue<PowerBiImportMode>(data, CoreConstants.ATTRIBUTE_IMPORT_MODE, PowerBiImportMode.Simple);
            this.TableName.Read(data.Element(CoreConstants.TAG_TABLE_NAME));
            this.UseTopRows = XmlUtil.GetXAttributeBoolValue(data, CoreConstants.ATTRIBUTE_USE_TOP_ROWS, false);
            this.TopRows.Read(data.Element(CoreConstants.TAG_TOP_ROWS));
            // A missing DAX element reads as an empty string.
            this.CustomDaxQuery = XmlUtil.GetXElementValue(data, CoreConstants.TAG_CUSTOM_DAX_QUERY, string.Empty);
        }

        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            // All settings are saved regardless of mode, so the table name and row limit survive
            // while CustomDax mode is selected.
            data.Add(DataConnectorDefinition.Save(CoreConstants.TAG_DATA_CONNECTOR_DEFINITION),
                WorkspaceDefinition.Save(CoreConstants.TAG_WORKSPACE_DEFINITION),
                SemanticModelName.Save(CoreConstants.TAG_SEMANTIC_MODEL_NAME),
                XmlUtil.CreateAttribute(CoreConstants.ATTRIBUTE_IMPORT_MODE, ImportMode),
                XmlUtil.CreateAttribute(CoreConstants.ATTRIBUTE_USE_TOP_ROWS, UseTopRows),
                TopRows.Save(CoreConstants.TAG_TOP_ROWS),
                TableName.Save(CoreConstants.TAG_TABLE_NAME));
            // An empty query writes no element. Because ReadOverride falls back to string.Empty,
            // the empty value is still restored on reading.
            XmlUtil.AddStringElementIfNotEmpty(data, CoreConstants.TAG_CUSTOM_DAX_QUERY, CustomDaxQuery);

            return data;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<ImportPowerBiAction>();
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();
            res.WorkspaceDefinition = WorkspaceDefinition.Clone();
            res.SemanticModelName = SemanticModelName.Clone();
            res.ImportMode = ImportMode;
            res.TableName = TableName.Clone();
            res.UseTopRows = UseTopRows;
            res.TopRows = TopRows.Clone();
            res.CustomDaxQuery = CustomDaxQuery;

            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // The connector documentation is wrapped between the model-name prefix and a closing
            // period.
            DataConnectorDefinition.GenerateDocumentation<PowerBiDataConnector>(step.Description, Project, sharedDataConnectors, Module.Parameters,
                "The data is imported from semantic model " + SemanticModelName.ToString("named ", "given in variable ", false, string.Empty) + " on " ,
                ".");
            // The workspace then adds its own documentation to the step.
            WorkspaceDefinition.GenerateDocumentation(step);

            // Only CustomDax and Simple add further paragraphs. Any other mode stops after the
            // workspace text.
            if (ImportMode == PowerBiImportMode.CustomDax)
            {
                step.AddParagraph("Execute the following " + CoreConstants.DAX + " query:");
                // The paragraph starts with an HTML comment that carries a source-language hint,
                // followed by the query text.
                step.AddParagraph(@"<!--<source language=""sql"">-->" + CustomDaxQuery.ToString() + ".");
            }
            else if (ImportMode == PowerBiImportMode.Simple)
            {
                if (UseTopRows)
                {
                    // TopRows renders its number, with "the top rows" passed as the text for the
                    // value.
                    step.AddParagraph("Only the first " + TopRows.ToString("the top rows") + " are imported.");
                }
                else
                {
                    step.AddParagraph("Take all rows.");
                }
                // The table name renders as a literal name or as the variable that supplies it.
                step.AddParagraph("Get data from Power BI table " + TableName.ToString("named ", "given in variable ", false, string.Empty) + ".");
            }

        }
    }
}
