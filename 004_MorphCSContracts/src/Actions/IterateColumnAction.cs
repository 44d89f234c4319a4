/*
 * Sets up an action that passes a named column of its single input dataset to a project or module,
 * optionally with extra call parameters and a list of columns to leave out, and can collect the
 * results back as a column. Its settings are plain properties that validation, description, name
 * collection, XML read/save, cloning and documentation all read. The result table name is used
 * only in IterateAndAppendResults mode, and the excluded column names only while ExcludeColumns is
 * on, so these methods check those flags before touching them. ReadOverride and Save have to apply
 * the same conditions, or saved settings would be lost on reload.
 */
using System.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents an iterate action.
    /// </summary>
    [DisplayName("Iterate column")]
    [HelpTopic("iteratecolumn")]
    [MiniHelp("Pass a dataset column by column into another module/project and append results back into one dataset.")]
    [ActionCategory("Workflow", "Internal")]
    [ActionCapability(ActionCapability.ManageWorkflow)]
    [ActionCapability(ActionCapability.Loop)]
    [ActionCapability(ActionCapability.Call)]
    public class IterateColumnAction : ActionBase, IProgramUnitCaller
    {
        #region Fields

        private CallableUnitDefinition _callableUnitDefinition = new CallableUnitDefinition();
        private string _colName = string.Empty;
        private IterationMode _iterationMode;
        private bool _useDefaultResultTable = true;
        private string _resultTableName = string.Empty;
        /// <summary>
        /// Created with false as its only constructor argument; in this action, call parameter
        /// values are documented as Parameter, FirstValue or Text.
        /// </summary>
        private CallParameterCollection _callParameters = new CallParameterCollection(false);
        /// <summary>
        /// Turns ExcludeColumnNames on or off; while it is off, the list is not validated,
        /// collected, saved or read.
        /// </summary>
        private bool _excludeColumns;
        private StringCollection _excludeColumnNames = new StringCollection();

        #endregion

        #region Construction

        public IterateColumnAction() : base(1, 1)
        {
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the definition of a callable unit used in the action.
        /// </summary>
        public CallableUnitDefinition CallableUnitDefinition
        {
            get => _callableUnitDefinition;
            set => _callableUnitDefinition = value;
        }

        /// <summary>
        /// Appending results needs data back from the called unit, so that mode reports
        /// CallAndReturn and every other mode reports Call.
        /// </summary>
        public DependencyKind DependencyKind => IterationMode == IterationMode.IterateAndAppendResults ? 
            DependencyKind.CallAndReturn : DependencyKind.Call;

        /// <summary>
        /// Gets/sets the name of a column that should be iterated through. 
        /// </summary>
        public string ColumnName
        {
            get => _colName;
            set => _colName = value;
        }

        /// <summary>
        /// Gets/sets the iteration mode which defines how called project/module should be called.  
        /// </summary>
        public IterationMode IterationMode
        {
            get => _iterationMode;
            set => _iterationMode = value;
        }

        /// <summary>
        /// Gets/sets a value that indicates whether to use default result columns name or not.
        /// </summary>
        public bool UseDefaultResultTable
        {
            get => _useDefaultResultTable;
            set => _useDefaultResultTable = value;
        }

        /// <summary>
        /// Gets/sets a name of a result column.
        /// </summary>
        public string ResultTableName
        {
            get => _resultTableName;
            set => _resultTableName = value;
        }

        /// <summary>
        /// Gets/sets the collection of parameters the callable unit must be called with.
        /// </summary>
        public CallParameterCollection CallParameters
        {
            get => _callParameters;
            set => _callParameters = value;
        }

        /// <summary>
        /// Gets/sets a value that indicates whether some columns should be excluded from passing into the callable unit or not.
        /// </summary>
        public bool ExcludeColumns
        {
            get => _excludeColumns;
            set => _excludeColumns = value;
        }

        /// <summary>
        /// Gets/sets column names that must be excluded from passing into the called project/module.
        /// </summary>
        public StringCollection ExcludeColumnNames
        {
            get => _excludeColumnNames;
            set => _excludeColumnNames = value;
        }
        #endregion

        #region ActionBase Overrides

        /// <summary>
        /// The column name gets two checks in turn: that it is filled in, then that it is a valid
        /// column name.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // validate the callable unit
            CallableUnitDefinition.ValidateProperties(res, Module, Project, "Callable unit");
            // validate the column name
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name", false);
            // validate the column name
            ValidationUtil.ValidateColumnName(res, ColumnName, "Column name");
            // validate the result table name
            if (IterationMode == IterationMode.IterateAndAppendResults && !UseDefaultResultTable)
            {
                // A custom result name is required only in append mode with the default name
                // turned off.
                ValidationUtil.ValidateRequiredStringProperty(res, ResultTableName, "Result table name", false);
            }
            // validate the parameters
            CallParameters.ValidateProperties(res, Module.Parameters, FirstInput);
            // validate the names of excluded columns
            if (ExcludeColumns)
            {
                // An empty exclusion list is an error once exclusion is switched on.
                if (!ExcludeColumnNames.Any())
                {
                    res.Add("List of excluded columns is empty");
                }
                // Whether the excluded columns exist can only be checked once the first input's
                // dataset has been calculated; before that, this check is skipped.
                if (IsFirstInputCalculated)
                {
                    ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ExcludeColumnNames, null);
                }
            }
        }

        public override string Description
        {
            get
            {
                // Returns null while properties are invalid.
                if (ArePropertiesValid)
                {
                    // For example, a unit described as "Calc" and column "Amount" give "Calc for
                    // column " plus the formatted "Amount", then " with result" in append mode or
                    // " (without result)" in Iterate mode.
                    var tableName = CallableUnitDefinition.Description + " for column " + ColumnName.ColumnName();

                    // A mode other than these two adds no suffix.
                    if (IterationMode == IterationMode.IterateAndAppendResults)
                    {
                        tableName += " with result";
                    } else if (IterationMode == IterationMode.Iterate)
                    {
                        tableName += " (without result)";
                    }

                    return tableName;
                }
                return null;
            }
        }

        public override void CollectColumnNames()
        {
            // The iterated column is always collected; the excluded columns are collected only
            // when exclusion is on.
            CollectColumnNames(ColumnName);
            if (ExcludeColumns)
            {
                CollectColumnNames(ExcludeColumnNames);
            }
            CallParameters.CollectColumnNames(RefColumnNames);
        }

        public override void CollectParameterNames()
        {
            CallableUnitDefinition.CollectParameterNames(RefParameterNames);
            CallParameters.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            CallableUnitDefinition.Read(data.Element("CallableUnit"));
            // The column name is trimmed when read, and Save omits it when empty, so an empty name
            // comes back as whatever the helper returns for a missing attribute.
            ColumnName = data.GetXAttributeValue("ColumnName", makeTrim: true);
            IterationMode = data.GetXAttributeEnumValue<IterationMode>("IterationMode", Morph.CSContracts.IterationMode.Iterate);
            if (IterationMode == IterationMode.IterateAndAppendResults)
            {
                // These settings are read only in append mode, matching Save; otherwise they keep
                // their current values.
                UseDefaultResultTable = data.GetXAttributeBoolValue("UseDefaultResultTable");
                if (!UseDefaultResultTable)
                {
                    ResultTableName = data.GetXAttributeValue("ResultTableName", makeTrim: true);
                }
            }
            CallParameters.Read(data.Element("CallParameters"));
            // The excluded names are read only when the flag is set, so a list saved while the
            // flag was off is not restored.
            ExcludeColumns = data.GetXAttributeBoolValue("ExcludeColumns");
            if (ExcludeColumns)
            {
                ExcludeColumnNames.Read(data.Element("ExcludeColumnNames"));
            }
        }

        public override XElement Save(string name)
        {
            var xData = base.Save(name);
            xData.Add(CallableUnitDefinition.Save("CallableUnit"));
            // The ColumnName attribute is written only when not empty.
            xData.AddStringAttributeIfNotEmpty("ColumnName", ColumnName);
            xData.Add(XmlUtil.CreateAttribute("IterationMode", IterationMode));
            if (IterationMode == IterationMode.IterateAndAppendResults)
            {
                xData.Add(XmlUtil.CreateAttribute("UseDefaultResultTable", UseDefaultResultTable));
                if (!UseDefaultResultTable)
                {
                    xData.AddStringAttributeIfNotEmpty("ResultTableName", ResultTableName);
                }
            }
            xData.Add(CallParameters.Save("CallParameters"));
            xData.Add(XmlUtil.CreateAttribute("ExcludeColumns", ExcludeColumns));
            // The exclusion list element is written only while exclusion is on, matching
            // ReadOverride.
            if (ExcludeColumns)
            {
                xData.Add(ExcludeColumnNames.Save("ExcludeColumnNames"));
            }
            return xData;
        }

        public override ActionBase Clone()
        {
            var clone = Clone<IterateColumnAction>();
            // The definition, parameter collection and exclusion list take the result of their own
            // Clone methods; the strings, bools and enum are assigned directly.
            clone.CallableUnitDefinition = CallableUnitDefinition.Clone();
            clone.ColumnName = ColumnName;
            clone.IterationMode = IterationMode;
            clone.UseDefaultResultTable = UseDefaultResultTable;
            clone.ResultTableName = ResultTableName;
            clone.CallParameters = CallParameters.Clone();
            clone.ExcludeColumns = ExcludeColumns;
            clone.ExcludeColumnNames = ExcludeColumnNames.Clone();
            return clone;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            string description = "Iterate through values in column";
            // Whether any call parameters exist decides both the heading text ("and parameters" or
            // "only") and whether the parameter table is added.
            var hasParameters = !CallParameters.IsListNullOrEmpty();
            if (hasParameters)
            {
                description += " and parameters";
            }
            else
            {
                description +=" only";
            }
            CallableUnitDefinition.GenerateDocumentation(step.Description, "Callable unit", description);
            
            if (hasParameters)
            {
                // 1. Callable unit
                var table = new Documentation.Table(2);
                table.AddRow(new[] { "Callable unit " + CallableUnitDefinition.UnitName, "Value" });
                foreach (var parameter in CallParameters)
                {
                    var value = string.Empty;
                    switch (parameter.Value.Type)
                    {
                        case TypifiedTextType.Parameter:
                            value = "parameter " + ContractsUtil.ParameterName(parameter.Value.Value);
                            break;
                        // FirstValue parameters are described as the first value of the named
                        // column; a type not handled here gets an empty cell.
                        case TypifiedTextType.FirstValue:
                            value = "first value of column " + ContractsUtil.ColumnName(parameter.Value.Value);
                            break;
                        case TypifiedTextType.Text:
                            value = string.IsNullOrEmpty(parameter.Value.Value) ? "empty" : StringUtil.InAngleBrackets(parameter.Value.Value);
                            break;
                    }
                    table.AddRow(new[] { parameter.ParameterName, value });
                }
                step.Items.Add(table);
            }
            // Column name
            step.AddParagraph("Pass column " + ColumnName.ColumnName() + " as a parameter specified by the respective row.");

            // Iterate and IterateAndAppendResults each get one paragraph; any other mode adds
            // none.
            if (IterationMode == IterationMode.Iterate)
            {
                step.AddParagraph("Run the project or module without results collection.");
            }
            else if (IterationMode == IterationMode.IterateAndAppendResults)
            {
                // With the default on, the result column is described as named after the iterator;
                // otherwise the custom table name is added to the paragraph.
                if (UseDefaultResultTable)
                {
                    step.AddParagraph("Add column for results named as the iterator.");
                }
                else
                {
                    var par = step.AddParagraph("Add column for results named");
                    par.AddTableName(ResultTableName);
                    par.AddText(".");
                }
            }
            
            // excluded columns
            if (ExcludeColumns && !ExcludeColumnNames.IsListNullOrEmpty())
            {
                // One excluded name gives "column" and several give "columns"; nothing is written
                // when exclusion is off or the list is empty.
                step.AddParagraph("From the dataset " + (ExcludeColumnNames.Count == 1 ? "column" : "columns") +
                                  " specified below should not be passed when the project is called.");
                // The excluded names are added as an unordered list, formatted as column names.
                step.Items.Add(new List(ListType.Unordered, ExcludeColumnNames.ToColumnNames()));
            }
        }

        #endregion
    }
}
