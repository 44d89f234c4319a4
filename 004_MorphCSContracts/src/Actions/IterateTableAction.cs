/*
 * Defines a workflow action that calls a project or module once for each row of a second table,
 * passing call parameters whose values are constants, module parameters or columns of the current
 * row. The second table is tracked both as a Table object and as a name: setting OtherTable also
 * wires SecondInput, and the name getter prefers the live table's name. IterationMode decides
 * whether results are appended, and that in turn sets the dependency kind and whether the
 * result-table settings are validated, read and saved. Description, documentation and column name
 * collection all read the same CallParameters.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Iterate table")]
    [HelpTopic("iteratetable")]
    [MiniHelp("Iterate through table values passing them to another TordaNix project or module as parameters together with another table.")]
    [ActionCategory("Workflow", "Internal")]
    [ActionCapability(CSContracts.Capabilities.ActionCapability.ManageWorkflow)]
    [ActionCapability(CSContracts.Capabilities.ActionCapability.Loop)]
    [ActionCapability(CSContracts.Capabilities.ActionCapability.Call)]
    public class IterateTableAction : ActionBase, IProgramUnitCaller
    {
        #region Fields (7) 

        // ACTIONS DEFINITION START 
        private IterationMode iterationMode;
        /// <summary>
        /// The live reference to the iterated table; while it is null, OtherTableName falls back to
        /// otherTableName.
        /// </summary>
        private Table otherTable;
        private CallableUnitDefinition callableUnitDefinition = new CallableUnitDefinition();
        /// <summary>
        /// The result-table settings matter only in IterateAndAppendResults mode; in other modes
        /// they are neither validated, read nor saved.
        /// </summary>
        private bool useDefaultResultTable = true;
        private string resultTableName = string.Empty;
        /// <summary>
        /// Each entry pairs a ParameterName with a typed Value; a List-type value holds a column
        /// name whose current-row value is passed.
        /// </summary>
        private CallParameterCollection callParameters = new CallParameterCollection(true);
        private string otherTableName = string.Empty;
        // ACTIONS DEFINITION END 
        #endregion Fields 

        #region Constructors (1) 

        public IterateTableAction() : base(2, 1) { }

        #endregion Constructors 

        #region Properties (12) 

        public CallableUnitDefinition CallableUnitDefinition
        {
            get { return callableUnitDefinition; }
            set { callableUnitDefinition = value; }
        }

        public IterationMode IterationMode
        {
            get { return iterationMode; }
            set { iterationMode = value; }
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
            get
            {
                // Only IterateAndAppendResults yields CallAndReturn; every other mode yields Call.
                return IterationMode == CSContracts.IterationMode.IterateAndAppendResults
                           ? DependencyKind.CallAndReturn
                           : DependencyKind.Call;
            }
        }

        public Table OtherTable
        {
            get { return otherTable; }
            // Setting a table also points SecondInput at its output and records its name; setting
            // null clears SecondInput but keeps the stored name.
            set {
                otherTable = value;
                if (otherTable != null)
                {
                    SecondInput = otherTable.Output;
                    OtherTableName = otherTable.Name;
                }
                else SecondInput = null;
            }
        }

        public string OtherTableName
        {
            // A live table's current name wins over the stored one, so a renamed table is reported
            // by its new name even before HandleSecondTableRename runs.
            get { return otherTable != null ? otherTable.Name : otherTableName; }
            set { otherTableName = value; }
        }

        public override Table SecondTable
        {
            get { return OtherTable; }
            set { OtherTable = value; }
        }

        public override string SecondTableName
        {
            get { return OtherTableName; }
            set { OtherTableName = value; }
        }

        public override string SecondTablePropertyName
        {
            get { return "OtherTable"; }
        }

        public override string SecondTablePropertyDisplayName
        {
            get { return "another table"; }
        }

        #endregion Properties 

        #region Methods (8) 

        // ACTIONS IMPLEMENTATION START 
        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Only a rename of this action's own second table updates the stored name; renames of
            // other tables are ignored.
            if (table == SecondTable)
                OtherTableName = newName;
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            CallableUnitDefinition.ValidateProperties(res, Module, Project, "Module/project");
            // A result table name is required only when appending results into a non-default
            // table.
            if (IterationMode == CSContracts.IterationMode.IterateAndAppendResults && !UseDefaultResultTable)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, ResultTableName, "Name of result table", false);
            }
            // Call parameters are checked against the module's parameters and the first input.
            CallParameters.ValidateProperties(res, Module.Parameters, FirstInput);
        }

        public override string Description
        {
            get
            {
                string res = null;
                if (ArePropertiesValid)
                {
                    res = "Call " + CallableUnitDefinition.Description + " for each row of " + this.OtherTableName.TableName();                    
                    
                    // Only the first List-type parameter is named, so with two column mappings the
                    // sentence mentions just the first column.
                    var row1mapping = CallParameters.FirstOrDefault(p => p.Value.Type == TypifiedTextType.List);
                    if (row1mapping != null)
                        res += " with current row from " + row1mapping.Value.Value.ColumnName();
                    

                    if (this.IterationMode == CSContracts.IterationMode.IterateAndAppendResults)
                        res += " and append results";
                }
                return res;
            }
        }

        public override void CollectColumnNames()
        {
            // Only List-type values are column references; Parameter and Text values are skipped
            // here, and parameter names are gathered in CollectParameterNames.
            CollectColumnNames(CallParameters.Where(p => p.Value.Type == TypifiedTextType.List).Select(param => param.Value.Value));
        }

        public override void CollectParameterNames()
        {
            CallableUnitDefinition.CollectParameterNames(RefParameterNames);
            CallParameters.CollectParameterNames(RefParameterNames);

        }

        public override void ReadOverride(XElement data)
        {
            CallableUnitDefinition.Read(data.Element("module"));
            // A missing mode attribute reads as plain Iterate.
            IterationMode = data.GetXAttributeEnumValue("mode", CSContracts.IterationMode.Iterate);
            // Result-table attributes are read only in append mode, mirroring Save; in other modes
            // the properties keep their current values.
            if (IterationMode == CSContracts.IterationMode.IterateAndAppendResults)
            {
                // A missing useDefaultResultTable attribute reads as true, matching the field's
                // initial value.
                UseDefaultResultTable = data.GetXAttributeBoolValue("useDefaultResultTable", true);
                if (!UseDefaultResultTable)
                    ResultTableName = data.GetXAttributeValue("resultTableName");


            }
            CallParameters.Read(data.Element("parameters"));
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(CallableUnitDefinition.Save("module"));
            res.Add(XmlUtil.CreateAttribute("mode", IterationMode));
            // Result-table attributes are written only in append mode, and the name only when it
            // is non-empty, so ReadOverride has to apply the same conditions.
            if (IterationMode == CSContracts.IterationMode.IterateAndAppendResults)
            {
                res.Add(XmlUtil.CreateAttribute("useDefaultResultTable", UseDefaultResultTable));
                if (!UseDefaultResultTable)
                    res.AddStringAttributeIfNotEmpty("resultTableName", ResultTableName);
            }
            res.Add(CallParameters.Save("parameters"));
            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<IterateTableAction>();
            res.CallableUnitDefinition = this.CallableUnitDefinition.Clone();
            res.IterationMode = this.IterationMode;
            res.UseDefaultResultTable = UseDefaultResultTable;
            res.ResultTableName = ResultTableName;
            res.CallParameters = CallParameters.Clone();
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            CallableUnitDefinition.GenerateDocumentation(step.Description, "Available TordaNix", string.Empty);
            step.Description.AddText(", iterate row by row through data in ");
            step.Description.AddTableName(this.OtherTableName, true);
            step.Description.AddText(" passing the following parameters:");
            var t = new Documentation.Table(2);
            // The first row acts as a header, setting the called unit's name against the value
            // source.
            t.AddRow("TordaNix " + this.CallableUnitDefinition.UnitName, "Value or parameter");
            foreach (CallParameter cp in CallParameters)
            {
                // Stays empty for any value Type not handled below, which leaves a blank source
                // cell.
                string stype=String.Empty;
                switch (cp.Value.Type)
                {
                    case TypifiedTextType.Parameter:
                        stype = "Value of parameter " + cp.Value.Value.ParameterName();
                        break;
                    case TypifiedTextType.List:
                        stype = "Current value of column " + cp.Value.Value.ColumnName();
                        break;
                    case TypifiedTextType.Text:
                        // Empty text shows as "No value"; any other text is shown in angle
                        // brackets.
                        stype = string.IsNullOrEmpty(cp.Value.Value) ? "No value" : cp.Value.Value.InAngleBrackets();
                        break;
                }
                t.AddRow(cp.ParameterName, stype);
                
            }
            step.Items.Add(t);
            if (this.IterationMode == CSContracts.IterationMode.IterateAndAppendResults)
            {
                // Starts with a line break so the result note begins on a new line, and the
                // wording picks project or module from the unit type.
                string endpart = "\nResults of the " + (this.CallableUnitDefinition.Type == CallableUnitType.Project ? "project" : "module") + " execution will be added to a table calculated from ";
                const string ending = ".";
                const string todefault = "the default results interpretation (the last table created)";
                // The default result table is described in plain text, while a named result table
                // is emitted as a TableNameText item between two text pieces.
                if (UseDefaultResultTable)
                    step.AddParagraph(endpart +
                                      todefault + ending);
                else
                    step.AddParagraph(new ParagraphItemBase[]{new Text(endpart + "table "), new TableNameText(ResultTableName, false), new Text(ending) });


            }
        }

        // ACTIONS IMPLEMENTATION END
        #endregion Methods 
    }

}
