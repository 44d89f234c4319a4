/*
 * Runs another module or project, named by a CallableUnitDefinition, passing it CallParameters and
 * optionally taking back a result dataset. Mode drives the behaviour. ReturnResultTable makes the
 * dependency CallAndReturn and enables the result-table settings. In this class CaptureErrors
 * changes only the generated documentation. The result-table fields are validated, read and saved
 * only in ReturnResultTable mode. ResultTableName is handled only when the default result table is
 * not used.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using System;

using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Call another module/project")]
    [HelpTopic("call")]
    [MiniHelp("Run another module or project. Optionally, return a result dataset.")]
    [ActionCategory("Workflow", "Internal")]
    [ActionCapability(ActionCapability.Call)]
    public class CallAction : ActionBase, IProgramUnitCaller
    {
        private CallableUnitDefinition callableUnitDefinition = new CallableUnitDefinition();
        private CallMode mode;
        /// <summary>
        /// True on a new action, matching the fallback ReadOverride uses when the attribute is
        /// missing.
        /// </summary>
        private bool useDefaultResultTable = true;
        private string resultTableName = string.Empty;
        private CallParameterCollection callParameters = new CallParameterCollection(false);

        public CallAction()
            : base(1, 1)
        {
        }

        public CallableUnitDefinition CallableUnitDefinition
        {
            get { return callableUnitDefinition; }
            set { callableUnitDefinition = value; }
        }

        public CallMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public bool UseDefaultResultTable
        {
            get { return useDefaultResultTable; }
            set { useDefaultResultTable = value; }
        }

        public string ResultTableName
        {
            get { return resultTableName; }
            set { resultTableName = value; }
        }

        public CallParameterCollection CallParameters
        {
            get { return callParameters; }
            set { callParameters = value; }
        }

        public DependencyKind DependencyKind
        {
            // Only ReturnResultTable reports CallAndReturn; every other mode, including
            // CaptureErrors, reports Call.
            get { return Mode == CallMode.ReturnResultTable ? DependencyKind.CallAndReturn : DependencyKind.Call; }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            CallableUnitDefinition.ValidateProperties(res, Module, Project, "Called program unit");
            // A result table name is required only when a result is returned into a table other
            // than the preselected one.
            if (Mode == CallMode.ReturnResultTable && !UseDefaultResultTable)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, ResultTableName, "Result table name", false);
            }
            // Call parameters are validated in every mode, against the module parameters and the
            // first input.
            CallParameters.ValidateProperties(res, Module.Parameters, FirstInput);
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    var res = "calling " + CallableUnitDefinition.Description;
                    if (Mode == CallMode.ReturnResultTable)
                    {
                        res += ", returning a result set and having it in ";
                        // In the named case the name is passed through ContractsUtil.TableName
                        // before being added to the description.
                        res += UseDefaultResultTable ? "preselected result table" : "result named " + ContractsUtil.TableName(ResultTableName);
                    };
                    return res;
                }
                else
                {
                    return null;
                }
            }
        }

        public override void CollectColumnNames()
        {
            CallParameters.CollectColumnNames(RefColumnNames);
        }

        public override void CollectParameterNames()
        {
            CallableUnitDefinition.CollectParameterNames(RefParameterNames);
            CallParameters.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            CallableUnitDefinition.Read(data.Element("CallableUnitDefinition"));
            // Outside ReturnResultTable mode the two result-table settings are not read and keep
            // their current values.
            Mode = data.GetXAttributeEnumValue<CallMode>("Mode", CallMode.NoResultTable);
            if (Mode == CallMode.ReturnResultTable)
            {
                UseDefaultResultTable = data.GetXAttributeBoolValue("UseDefaultResultTable", true);
                if (!UseDefaultResultTable)
                {
                    ResultTableName = data.GetXAttributeValue("ResultTableName", true, false);
                }
            }
            CallParameters.Read(data.Element("CallParameters"));
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(CallableUnitDefinition.Save("CallableUnitDefinition"));
            res.Add(XmlUtil.CreateAttribute("Mode", Mode));
            if (Mode == CallMode.ReturnResultTable)
            {
                res.Add(XmlUtil.CreateAttribute("UseDefaultResultTable", UseDefaultResultTable));
                if (!UseDefaultResultTable)
                {
                    // An empty ResultTableName is not written at all.
                    res.AddStringAttributeIfNotEmpty("ResultTableName", ResultTableName);
                }
            }
            res.Add(CallParameters.Save("CallParameters"));
            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<CallAction>();
            res.CallableUnitDefinition = CallableUnitDefinition.Clone();
            res.Mode = Mode;
            res.UseDefaultResultTable = UseDefaultResultTable;
            res.ResultTableName = ResultTableName;
            res.CallParameters = CallParameters.Clone();
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            CallableUnitDefinition.GenerateDocumentation(step.Description, "calling", "of");
            var table = new Documentation.Table(3);
            // The second column is headed "project" when the project has exactly one module,
            // otherwise with the calling module's display name.
            table.AddRow("Name of parameter in " + CallableUnitDefinition.UnitName, "Name of parameter in " + (Project.Modules.Count == 1 ? "project" : Module.DisplayName), "Parameter Value");
            foreach (var p in CallParameters)
            {
                // A Text-typed value is a literal and goes into the third column, e.g. the literal
                // 5 gives the row (name, "", "5"); any other type puts the value in the second
                // column as the calling side's parameter name.
                if (p.Value.Type == TypifiedTextType.Text)
                {
                    table.AddRow(p.ParameterName, string.Empty, p.Value.Value);
                }
                else
                {
                    table.AddRow(p.ParameterName, p.Value.Value, string.Empty);
                }
            }

            step.Items.Add(table);
            if (Mode == CallMode.ReturnResultTable)
            {
                if (UseDefaultResultTable)
                {
                    step.AddParagraph("Result returned from called action appears in result table selected for the step.");
                }
                else
                {
                    // In this case the result becomes a new dataset with its own name instead of
                    // filling the step's result table.
                    step.AddParagraph(new Text("The called module returns result as a NEW dataset, named "), new TableNameText(ResultTableName), new Text("."));
                }
            }
            else if (Mode == CallMode.CaptureErrors)
            {
                step.AddParagraph("If called " + CallableUnitDefinition.TypeName + " contains an error, the error is NOT propagated up the call stack.");
            }
        }
    }

}
