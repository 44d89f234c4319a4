/*
 * Sets up an action that runs a project or module once per row of its single input table, passing
 * table columns, module parameters or fixed text as call parameters. The callable unit, iteration
 * mode, result table choice, parameters and failure option are plain settings that validation,
 * description, XML read/save, cloning and documentation all read. The result table settings matter
 * only in IterateAndAppendResults mode: they are validated, read, saved and documented only in
 * that mode. ReadOverride and Save must stay in step, since each attribute is read back only under
 * the same conditions under which it was written.
 */
using System;
using System.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents an iterate action.
    /// </summary>
    [DisplayName("Iterate")]
    [HelpTopic("iterate")]
    [MiniHelp("Iterate through table values passing them to another TordaNix project or module as parameters.")]
    [ActionCategory("Workflow", "Internal")]
    [ActionCapability(ActionCapability.ManageWorkflow)]
    [ActionCapability(ActionCapability.Loop)]
    [ActionCapability(ActionCapability.Call)]
    public class IterateAction : ActionBase, IProgramUnitCaller
    {
        #region Fields

        /// <summary>
        /// Initialised to new instances, so ReadOverride can call Read on them without a null
        /// check.
        /// </summary>
        private CallableUnitDefinition _callableUnitDefinition = new CallableUnitDefinition();
        private IterationMode _iterationMode;
        private bool _useDefaultResultTable = true;
        private string _resultTableName = string.Empty;
        /// <summary>
        /// Created with allowColumns set to true; CollectColumnNames and the Description treat
        /// List-typed values in it as column references.
        /// </summary>
        private CallParameterCollection _callParameters = new CallParameterCollection(allowColumns: true);
        private IterationFailureOption _failureOption;

        #endregion

        #region Construction

        /// <summary>
        /// One input table and one output.
        /// </summary>
        public IterateAction() : base(inputCount: 1, outputCount: 1)
        {
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the definition of the callable unit used in the action.
        /// </summary>
        public CallableUnitDefinition CallableUnitDefinition
        {
            get => _callableUnitDefinition;
            set => _callableUnitDefinition = value;
        }

        /// <summary>
        /// Appending results needs the called unit to return data, so that mode reports
        /// CallAndReturn; every other mode reports Call.
        /// </summary>
        public DependencyKind DependencyKind => IterationMode == IterationMode.IterateAndAppendResults ? 
            DependencyKind.CallAndReturn : DependencyKind.Call;

        /// <summary>
        /// Gets/sets the iteration mode used in the action.
        /// </summary>
        public IterationMode IterationMode
        {
            get => _iterationMode;
            set => _iterationMode = value;
        }

        /// <summary>
        /// Gets/sets a value that indicates whether the name of the result table should be derived from 
        /// the name of the action.
        /// </summary>
        public bool UseDefaultResultTable
        {
            get => _useDefaultResultTable;
            set => _useDefaultResultTable = value;
        }

        /// <summary>
        /// Gets/sets the name of the result table.
        /// </summary>
        public string ResultTableName
        {
            get => _resultTableName;
            set => _resultTableName = value;
        }

        /// <summary>
        /// Gets/sets the parameters used in the action.
        /// </summary>
        public CallParameterCollection CallParameters
        {
            get => _callParameters;
            set => _callParameters = value;
        }
        
        /// <summary>
        /// Gets/sets how errors should be handled during iteration
        /// </summary>
        public IterationFailureOption FailureOption
        {
            get => _failureOption;
            set => _failureOption = value;
        }
        #endregion

        #region ActionBase Overrides

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // validate the callable unit
            CallableUnitDefinition.ValidateProperties(res, Module, Project, "Callable unit");
            // validate the result table name
            if (IterationMode == IterationMode.IterateAndAppendResults && !UseDefaultResultTable)
            {
                // A custom result table name is required only when results are appended and the
                // default name, taken from the action, is turned off.
                ValidationUtil.ValidateRequiredStringProperty(res, ResultTableName, "Result table name", false);
            }
            // validate the parameters
            CallParameters.ValidateProperties(res, Module.Parameters, FirstInput);
        }

        public override string Description
        {
            get
            {
                // Builds the text from the unit's description, the column of the first List-typed
                // parameter if there is one, and " with result" in append mode; invalid properties
                // give null.
                if (ArePropertiesValid)
                {
                    var tableName = CallableUnitDefinition.Description;
                    // Only the first List-typed parameter is named, even when several parameters
                    // take their values from columns.
                    var tableParameter = CallParameters.FirstOrDefault(p => p.Value?.Type == TypifiedTextType.List);
                    if (tableParameter != null)
                        tableName += " (by " + tableParameter.Value.Value.ColumnName();

                    if (IterationMode == IterationMode.IterateAndAppendResults)
                        tableName += " with result";

                    return tableName;
                }
                return null;
            }
        }

        public override void CollectColumnNames()
        {
            // Only List-typed parameter values are column names; Parameter and Text values are
            // left out.
            CollectColumnNames(CallParameters.Where(p => p.Value?.Type == TypifiedTextType.List).Select(c => c.Value.Value));
        }

        public override void CollectParameterNames()
        {
            CallableUnitDefinition.CollectParameterNames(RefParameterNames);
            CallParameters.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            CallableUnitDefinition.Read(data.Element("CallableUnit"));
            // Falls back to plain Iterate when the attribute is absent.
            IterationMode = data.GetXAttributeEnumValue<IterationMode>("IterationMode", Morph.CSContracts.IterationMode.Iterate);
            if (IterationMode == IterationMode.IterateAndAppendResults)
            {
                // These two settings are read only in append mode, matching Save; in other modes
                // they keep their current values, which for a new action are true and an empty
                // string.
                UseDefaultResultTable = data.GetXAttributeBoolValue("UseDefaultResultTable");
                if (!UseDefaultResultTable)
                {
                    ResultTableName = data.GetXAttributeValue("ResultTableName", makeTrim: true);
                }
            }
            CallParameters.Read(data.Element("CallParameters"));
            // A missing FailureOption attribute falls back to Halt.
            FailureOption = data.GetXAttributeEnumValue("FailureOption", IterationFailureOption.Halt);
        }

        public override XElement Save(string name)
        {
            var xData = base.Save(name);
            xData.Add(CallableUnitDefinition.Save("CallableUnit"));
            xData.Add(XmlUtil.CreateAttribute("IterationMode", IterationMode));
            // The result table attributes are written only in append mode, and the name only when
            // the default is off and the name is not empty.
            if (IterationMode == IterationMode.IterateAndAppendResults)
            {
                xData.Add(XmlUtil.CreateAttribute("UseDefaultResultTable", UseDefaultResultTable));
                if (!UseDefaultResultTable)
                {
                    xData.AddStringAttributeIfNotEmpty("ResultTableName", ResultTableName);
                }
            }
            xData.Add(CallParameters.Save("CallParameters"));
            xData.Add(XmlUtil.CreateAttribute("FailureOption", FailureOption));
            return xData;
        }

        public override ActionBase Clone()
        {
            var clone = Clone<IterateAction>();
            // The definition and the parameter collection take the result of their own Clone
            // methods, while the enums, the bool and the string are assigned directly.
            clone.CallableUnitDefinition = CallableUnitDefinition.Clone();
            clone.IterationMode = IterationMode;
            clone.UseDefaultResultTable = UseDefaultResultTable;
            clone.ResultTableName = ResultTableName;
            clone.CallParameters = CallParameters.Clone();
            clone.FailureOption = FailureOption;
            return clone;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            CallableUnitDefinition.GenerateDocumentation(step.Description, "Callable unit", "Perform the iterate action");
            
            // 1. Callable unit
            var table = new Documentation.Table(2);
            // The header row names the callable unit; each following row pairs a parameter name
            // with a description of where its value comes from.
            table.AddRow(new[] { "Callable unit " + CallableUnitDefinition.UnitName, "Value" });
            foreach (var parameter in CallParameters)
            {
                var value = string.Empty;
                // A parameter whose value type is not one of these three gets an empty value cell.
                switch (parameter.Value.Type)
                {
                    case TypifiedTextType.Parameter:
                        value = "parameter " + ContractsUtil.ParameterName(parameter.Value.Value);
                        break;
                    case TypifiedTextType.List:
                        value = "column " + ContractsUtil.ColumnName(parameter.Value.Value);
                        break;
                    case TypifiedTextType.Text:
                        // Fixed text is shown in angle brackets, and null or empty text as
                        // "empty".
                        value = string.IsNullOrEmpty(parameter.Value.Value) ? "empty" : StringUtil.InAngleBrackets(parameter.Value.Value);
                        break;
                }
                table.AddRow(new[] { parameter.ParameterName, value });
            }
            step.Items.Add(table);

            if (IterationMode == IterationMode.IterateAndAppendResults)
            {
                // Project units are described as giving "output" results and all other unit types
                // as giving "returned" results.
                string tableText = "dataset table " + (CallableUnitDefinition.Type == CallableUnitType.Project ? "output" : "returned") + " results";
                string last = " column added in the beginning";
                if (UseDefaultResultTable)
                {
                    step.AddParagraph(tableText + " named as the action" + last);
                }
                else
                {
                    step.AddParagraph(new ParagraphItemBase[]
                    {
                        new Text(tableText + " named "),
                        new TableNameText(ResultTableName, false),
                        new Text(last)
                    });
                }
            }

            // Halt picks the wording about the current worksheet branch; every other failure
            // option picks the wording about moving on to the next worksheet.
            string option = FailureOption == IterationFailureOption.Halt ? 
                "on the current worksheet branch the current worksheet" :
                "to the next worksheet";
            step.AddParagraph("If a run of the project or module fails, abort  run of " + option + ".");
        }

        #endregion
    }
}
