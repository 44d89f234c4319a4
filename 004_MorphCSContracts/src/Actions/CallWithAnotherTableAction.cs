using System;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents a call to another procedure or module which accepts more than one table in a module which also contains an intermediate table.
    /// </summary>
    [ActionCategory("Workflow", "Internal")]
    [ActionCapability(ActionCapability.Call)]
    [DisplayName("Call with another table")]
    [HelpTopic("callwithanothertable")]
    [MiniHelp("Run another module or project, pass another table, and append output.")]
    public class CallWithAnotherTableAction : ActionBase, IProgramUnitCaller
    {

        //Indicates if the output dataset of the called procedure or module should be appended to the input dataset of this action in the output dataset of this action.
        //If false only the output dataset of the called procedure or module is assigned to the output of this action.
        private bool appendResultDatasetToInput;

        /// <summary>
        /// The second table or null if FirstTable is being used.
        /// </summary>
        private Table otherTable;

        //The procedure or module to call.
        private CallableUnitDefinition callableUnitDefinition = new CallableUnitDefinition();

        //If the default intermediate table should be used instead of ResultTableName.
        private bool useDefaultResultTable = true;

        //Name of the intermediate table.
        private string resultTableName = string.Empty;

        //Called procedure or module parameters.
        private CallParameterCollection callParameters = new CallParameterCollection(false);

        //The name of the input table.
        private string otherTableName = string.Empty;

        //Constructor.
        public CallWithAnotherTableAction() : base(2, 1) { }

        /// <summary>
        /// The module or project being called.
        /// </summary>
        public CallableUnitDefinition CallableUnitDefinition
        {
            get { return callableUnitDefinition; }
            set { callableUnitDefinition = value; }
        }

        /// <summary>
        /// Indicates if the default intermediate table should be used rather than a specific table named ResultTableName.
        /// </summary>
        public bool UseDefaultResultTable
        {
            get { return useDefaultResultTable; }
            set { useDefaultResultTable = value; }
        }

        /// <summary>
        /// Specifies the name of the table that holds data after the first table has completed flow through tasks that are attached to it.
        /// </summary>
        /// <remarks>
        /// This is only used when: UseDefaultResultTableName is false.
        /// </remarks>
        public string ResultTableName
        {
            get { return resultTableName; }
            set { resultTableName = value; }
        }

        //Indicates if the output dataset of the called procedure or module should be appended to the input dataset of this action in the output dataset of this action.
        //If false only the output dataset of the called procedure or module is assigned to the output of this action.
        public bool AppendResultDatasetToInput
        {
            get { return appendResultDatasetToInput; }
            set { appendResultDatasetToInput = value; }
        }

        /// <summary>
        /// Parameter to pass to the module or project being called.
        /// </summary>
        public CallParameterCollection CallParameters
        {
            get { return callParameters; }
            set { callParameters = value; }
        }

        public DependencyKind DependencyKind
        {
            get
            {
                // Always CallAndReturn, whatever the settings.
                return DependencyKind.CallAndReturn;
            }
        }

        /// <summary>
        /// The second table or null if FirstTable is being used.
        /// </summary>
        /// <remarks>
        /// Previously this was stored as OtherTableName and thus only the (unique) Name of the table was stored, and not the actual ID of the table.
        /// </remarks>
        public Table OtherTable
        {
            get
            {
                return otherTable;
            }
            // Setting a table also points SecondInput at its output and copies its name into
            // otherTableName. Setting null clears SecondInput but keeps the last stored name.
            set
            {
                otherTable = value;
                if (otherTable != null)
                {
                    SecondInput = otherTable.Output;
                    OtherTableName = otherTable.Name;
                }
                else
                    SecondInput = null;
            }
        }

        /// <summary>
        /// Name of the module used as source, null if not applicable.
        /// </summary>
        public string OtherTableName
        {
            get
            {
                // A linked table's current name wins over the stored one.
                if (otherTable != null)
                    return otherTable.Name;
                else
                    return otherTableName;
            }
            set
            {
                // Has no visible effect on the getter while a table is set.
                otherTableName = value;
            }
        }

        /// <summary>
        /// Table is db output dataset like [Other task update column] used in this node.
        /// </summary>
        public override Table SecondTable
        {
            // Routing through OtherTable means a SecondTable assigned here also updates
            // SecondInput and the stored name.
            get { return OtherTable; }
            set { OtherTable = value; }
        }

        /// <summary>
        /// Name of SecondTable | Table like [Other task update column], null if not applicable.
        /// </summary>
        public override string SecondTableName
        {
            get { return OtherTableName; }
            set { OtherTableName = value; }
        }

        /// <summary>
        /// Returns the name of the module or project's property that holds the SecondTable | Table.
        /// </summary>
        public override string SecondTablePropertyName
        {
            get { return "OtherTable"; }
        }

        /// <summary>
        /// Sets the value of a property for which a source module or project was handled by the providing workflow during a rename operation for the module selected.
        /// </summary>
		/// <remarks>
		/// Only called when selected module IDs match.
		/// </remarks>
        public override void HandleSecondTableRename(Table table, string newName)
        {
            // If possible update the module or project name.
            if (table == SecondTable)
                OtherTableName = newName;
        }


        // -
        // Underlying implementation of ActionBase
        // --

        //Validates the properties of the object.
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            CallableUnitDefinition.ValidateProperties(res, this.Module, this.Project, "The proc or module being called");
            // ResultTableName is required only when the default table is not used.
            if (!UseDefaultResultTable)
                ValidationUtil.ValidateRequiredStringProperty(res, ResultTableName, "Specific table name", false);
            // Parameter values are validated against the first input's metadata.
            CallParameters.ValidateProperties(res, Module.Parameters, FirstInput);
        }

        //Description of the module, null if not available.
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                    return
                        "Call " + CallableUnitDefinition.Description + " on module passing table other table named " + ContractsUtil.TableName(this.OtherTableName)  +" as input. "+
                        (UseDefaultResultTable ? "Result will be returned in default table." : "Result will be returned to table named " + ContractsUtil.TableName(this.ResultTableName));
                else
                    return null;
            }
        }

        // -
        // Underlying property implementations
        // --		

        //Collects all column names in this module.
        public override void CollectColumnNames()
        {
            // Only the call parameters contribute column names; the callable unit definition adds
            // parameter names only.
            CallParameters.CollectColumnNames(RefColumnNames);
        }

        //Collects all parameter names in this module.
        public override void CollectParameterNames()
        {
            CallableUnitDefinition.CollectParameterNames(RefParameterNames);
            CallParameters.CollectParameterNames(RefParameterNames);
        }

        //Reads the object from XML.
        public override void ReadOverride(XElement data)
        {
            CallableUnitDefinition.Read(data.Element("CallableUnitDefinition"));
            UseDefaultResultTable = XmlUtil.GetXAttributeBoolValue(data, "useDefaultResultTable", true);
            // resultTableName is read only when the default table is off. Otherwise
            // ResultTableName keeps its current value.
            if (!UseDefaultResultTable)
                ResultTableName = XmlUtil.GetXAttributeValue(data, "resultTableName", true, false);
            AppendResultDatasetToInput = XmlUtil.GetXAttributeBoolValue(data, "appendResultDatasetToInput", false);
            // CallParameters was created with columns and lists disallowed, so this throws on any
            // List-typed parameter.
            CallParameters.Read(data.Element("Parameters"));
        }

        //Saves the object to XML.
        public override XElement Save(string name)
        {
            XElement result = base.Save(name);

            result.Add(CallableUnitDefinition.Save("CallableUnitDefinition"),
                XmlUtil.CreateAttribute("useDefaultResultTable", UseDefaultResultTable));
            // The name is saved only when the default table is off and the name is not empty.
            if (!UseDefaultResultTable)
                XmlUtil.AddStringAttributeIfNotEmpty(result, "resultTableName", ResultTableName, false);
            result.Add(XmlUtil.CreateAttribute("appendResultDatasetToInput", AppendResultDatasetToInput),
                CallParameters.Save("Parameters"));

            return result;
        }

        //Clones the module.
        public override ActionBase Clone()
        {
            CallWithAnotherTableAction result = base.Clone<CallWithAnotherTableAction>();

            result.CallableUnitDefinition = this.CallableUnitDefinition.Clone();
            result.UseDefaultResultTable = UseDefaultResultTable;
            // Copied even when the default table is used, unlike Save, which omits it in that
            // case.
            result.ResultTableName = ResultTableName;
            result.AppendResultDatasetToInput = AppendResultDatasetToInput;
            result.CallParameters = this.CallParameters.Clone();

            return result;
        }

        //Performs the actual documentation generation.
		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            CallableUnitDefinition.GenerateDocumentation(step.Description, "The task call", "task call");

            Documentation.Table paramTable = new Documentation.Table(3);
            // The second header reads "module" when the project has exactly one module, and the
            // calling module's display name otherwise.
            paramTable.AddRow("Called " + this.CallableUnitDefinition.UnitName, "Calling " + (this.Project.Modules.Count == 1 ? "module" : Module.DisplayName), "Parameter value or column");
            foreach (CallParameter parameter in CallParameters)
            {
                // Text values go in the third column. Other types go in the second column, leaving
                // the third empty.
                if (parameter.Value.Type == TypifiedTextType.Text)
                    paramTable.AddRow(parameter.ParameterName, String.Empty, parameter.Value.Value);
                else
                    paramTable.AddRow(parameter.ParameterName, parameter.Value.Value, String.Empty);
            }
            step.Items.Add(paramTable);

            // The unit type's enum description is lower-cased so it fits mid-sentence.
            step.AddParagraph(new Text("This operation is a "), new TableNameText(OtherTableName, false), new Text(" " + EnumUtil.GetEnumDescription(this.CallableUnitDefinition.Type).ToLower() + "."));

            if (UseDefaultResultTable)
                step.AddParagraph("Write results to the default table, which is labeled the output table.");
            else
                step.AddParagraph(new Text("Write results to a table named "), new TableNameText(ResultTableName, false), new Text("."));

            if (AppendResultDatasetToInput)
                step.AddParagraph("The data set returned by the module is appended to the unioned table before being written to a new table or the endpoint table.");
        }
    }
}
