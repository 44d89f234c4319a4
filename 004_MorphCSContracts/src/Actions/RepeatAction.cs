/*
 * Holds the settings of a workflow step that calls another module or project repeatedly, and
 * supplies the validation, text description, parameter and column discovery, XML persistence,
 * cloning and documentation that ActionBase asks of it. RepeatType decides which settings are
 * live. The until mode belongs to RepeatUntil, and the while mode and delay belong to RepeatWhile.
 * The unit definition, output table, iteration cap and call parameters apply to both. ReadOverride
 * and Save test the same flags under the same conditions, so nothing Save leaves out is looked for
 * on read. Validation and name collection skip the delay and iteration cap under matching
 * conditions, while Clone copies every setting, live or not.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Repeat"), HelpTopic("repeat"), MiniHelp("Recursively call another module/project until its result table becomes empty."), ActionCategory("Workflow", "Internal")]
    [ActionCapability(ActionCapability.ManageWorkflow)]
    [ActionCapability(ActionCapability.Loop)]
    [ActionCapability(ActionCapability.Call)]
    public partial class RepeatAction : ActionBase, IProgramUnitCaller
    {
        public RepeatAction() : base(1, 1) { }

        CallableUnitDefinition _unitDefinition = new CallableUnitDefinition();
        public CallableUnitDefinition CallableUnitDefinition { get { return _unitDefinition; } set { _unitDefinition = value; } }
        /// <summary>
        /// Reports CallAndReturn for three pairings: RepeatUntil with AppendAndReturnAllResults,
        /// RepeatUntil with ReturnLastNotEmptyResult, and RepeatWhile with
        /// ReturnFirstNotEmptyResult. Every other pairing gives Call. For example, RepeatWhile with
        /// DontReturnResult gives Call even if UntilRepeatMode still holds
        /// AppendAndReturnAllResults, because the until mode is tested only under RepeatUntil.
        /// </summary>
        public DependencyKind DependencyKind
        {
            get
            {
                // && binds tighter than ||, so the two groups are alternatives and the conditional
                // operator applies to their combined result.
                return (RepeatType == RepeatType.RepeatUntil
                    && (UntilRepeatMode == UntilRepeatMode.AppendAndReturnAllResults
                    || UntilRepeatMode == UntilRepeatMode.ReturnLastNotEmptyResult)) ||
                    (RepeatType == RepeatType.RepeatWhile && WhileRepeatMode == WhileRepeatMode.ReturnFirstNotEmptyResult) ?
                    DependencyKind.CallAndReturn : DependencyKind.Call;
            }
        }

        //whether output is defined as the default Result table
        bool _useDefaultResultTable = true;
        /// <summary>
        /// When true, ResultTableName is not validated, read, saved or used in the description and
        /// documentation, though Clone still copies it.
        /// </summary>
        public bool UseDefaultResultTable { get { return _useDefaultResultTable; } set { _useDefaultResultTable = value; } }
        string _resultTableName = string.Empty;
        //not empty if and only if (DT is defined as output ===> UseDefaultResultTable == false)
        public string ResultTableName { get { return _resultTableName; } set { _resultTableName = value; } }

        RepeatType _repeatType;
        /// <summary>
        /// ReadOverride falls back to RepeatUntil when the attribute is missing; a newly
        /// constructed instance holds the enum's zero value until something sets it.
        /// </summary>
        public RepeatType RepeatType { get { return _repeatType; } set { _repeatType = value; } }
        UntilRepeatMode _untilRepeatMode;
        /// <summary>
        /// Read, saved and documented only under RepeatUntil; under RepeatWhile it keeps whatever
        /// value it had. A missing attribute on read gives DontReturnResult.
        /// </summary>
        public UntilRepeatMode UntilRepeatMode { get { return _untilRepeatMode; } set { _untilRepeatMode = value; } }
        WhileRepeatMode _whileRepeatMode;
        /// <summary>
        /// Read, saved and documented only under RepeatWhile, with DontReturnResult when the
        /// attribute is missing on read; under RepeatUntil it keeps its previous value.
        /// </summary>
        public WhileRepeatMode WhileRepeatMode { get { return _whileRepeatMode; } set { _whileRepeatMode = value; } }

        //indicates whether Delay is used
        bool _useDelay = true;
        /// <summary>
        /// Matters only under RepeatWhile, where it gates validation, name collection, reading and
        /// saving of Delay. ReadOverride leaves both this flag and Delay untouched for RepeatUntil,
        /// so a fresh instance keeps true and 1.
        /// </summary>
        public bool UseDelay { get { return _useDelay; } set { _useDelay = value; } }
        TypifiedNumber _delay = new TypifiedNumber(1);
        /// <summary>
        /// Validated against the range 1 to 99999. In documentation a FirstValue type is rendered
        /// as a column name taken from Value, and any other type as its own text.
        /// </summary>
        public TypifiedNumber Delay { get { return _delay; } set { _delay = value; } }

        //indicates if to fail after given number of iterations
        bool _useFailAfterIterations = true;
        /// <summary>
        /// True by default, both here and when the attribute is missing on read.
        /// </summary>
        public bool UseFailAfterIterations { get { return _useFailAfterIterations; } set { _useFailAfterIterations = value; } }
        TypifiedNumber _failAfterIterations = new TypifiedNumber(1000);
        /// <summary>
        /// Starts at 1000; validation gives it a minimum of 1 and passes null where the delay check
        /// passes its maximum.
        /// </summary>
        public TypifiedNumber FailAfterIterations { get { return _failAfterIterations; } set { _failAfterIterations = value; } }

        CallParameterCollection _callParameters = new CallParameterCollection(false);
        public CallParameterCollection CallParameters { get { return _callParameters; } set { _callParameters = value; } }

        #region ActionBase Members
        /// <summary>
        /// Appends problems to res instead of throwing. The unit definition and call parameters are
        /// always checked. The result table name is checked only when a custom table is chosen, the
        /// delay only for RepeatWhile with UseDelay, and the iteration cap only when enabled.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            const int CONSTANT_MINIMUM_RANGE = 1;
            const int CONSTANT_MAAXIMUM_RANGE = 99999;

            CallableUnitDefinition.ValidateProperties(res, Module, Project, ErrorMessages.DefCallInput);
            if (!this.UseDefaultResultTable)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, this.ResultTableName, ErrorMessages.ResCallOutput, false);
            }
            if (RepeatType == RepeatType.RepeatWhile && UseDelay)
            {
                this.Delay.ValidateProperties(res, ErrorMessages.DelayDefaultProperty, true, Module.Parameters, FirstInput, CONSTANT_MINIMUM_RANGE, CONSTANT_MAAXIMUM_RANGE);
            }
            if (UseFailAfterIterations)
            {
                this.FailAfterIterations.ValidateProperties(res, ErrorMessages.FailAfterIterationsDefaultProperty, true,
                     Module.Parameters, FirstInput, CONSTANT_MINIMUM_RANGE, null, false, ErrorMessages.FailAfterIterationsShouldBePositive);
            }
            CallParameters.ValidateProperties(res, Module.Parameters, FirstInput);
        }

        /// <summary>
        /// Returns null while properties are invalid. Otherwise it joins the call text, a newline,
        /// a condition phrase that differs between RepeatUntil and RepeatWhile, and an output
        /// phrase naming either the default result or the target table.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    string res = ErrorMessages.DescriptionStepPropertyCall + " " + this.CallableUnitDefinition.Description + "." + XlfConst.NL;
                    string output = (UseDefaultResultTable ? ErrorMessages.ReturnAccRes : ErrorMessages.ReturnToTargetTable + " " + ContractsUtil.TableName(ResultTableName));
                    if (RepeatType == RepeatType.RepeatUntil)
                    {
                        res += ErrorMessages.DescriptionStepEndPropertyWithWaitingCondition + output + ErrorMessages.DescriptionStepProgress;
                    }
                    else
                    {
                        res += ErrorMessages.DescriptionStepWhile + output + ErrorMessages.DescriptionStepProgress;
                    }
                    return res;
                }
                return null;
            }
        }

        /// <summary>
        /// Gathers referenced parameter names into RefParameterNames under the same conditions
        /// validation uses, so a disabled delay or iteration cap contributes none.
        /// </summary>
        public override void CollectParameterNames()
        {
            CallableUnitDefinition.CollectParameterNames(this.RefParameterNames);
            if (this.UseFailAfterIterations)
            {
                FailAfterIterations.CollectParameterNames(this.RefParameterNames);
            }
            if (RepeatType == RepeatType.RepeatWhile && UseDelay)
            {
                Delay.CollectParameterNames(this.RefParameterNames);
            }
            CallParameters.CollectParameterNames(this.RefParameterNames);
        }

        /// <summary>
        /// Follows CollectParameterNames, except that the unit definition is not asked for column
        /// names.
        /// </summary>
        public override void CollectColumnNames()
        {
            if (this.UseFailAfterIterations)
            {
                FailAfterIterations.CollectColumnNames(this.RefColumnNames);
            }
            if (RepeatType == RepeatType.RepeatWhile && UseDelay)
            {
                Delay.CollectColumnNames(this.RefColumnNames);
            }
            CallParameters.CollectColumnNames(this.RefColumnNames);
        }

        /// <summary>
        /// Reads back what Save wrote. A missing attribute falls back to its default: RepeatUntil
        /// for the type, DontReturnResult for either mode, and true for each flag. Settings
        /// belonging to the other repeat type are left as they were, not reset.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            CallableUnitDefinition.Read(data.Element(XlfConst.CallableDefinitionElement));
            this.UseDefaultResultTable = Morph.CSContracts.Util.XmlUtil.GetXAttributeBoolValue(data, _useDefaultResultTableAttributeName, true);
            if (!this.UseDefaultResultTable)
            {
                // Not read when the default table is used, so ResultTableName keeps its previous
                // value.
                this.ResultTableName = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, _resultTableNameAttributeName);
            }
            this.RepeatType = XmlUtil.GetXAttributeEnumValue<RepeatType>(data, _condType, RepeatType.RepeatUntil);
            if (RepeatType == RepeatType.RepeatUntil)
                this.UntilRepeatMode = XmlUtil.GetXAttributeEnumValue<UntilRepeatMode>(data, _resultMode, UntilRepeatMode.DontReturnResult);
            else
            {
                this.WhileRepeatMode = XmlUtil.GetXAttributeEnumValue<WhileRepeatMode>(data, _whileResultMode, WhileRepeatMode.DontReturnResult);
                this.UseDelay = Morph.CSContracts.Util.XmlUtil.GetXAttributeBoolValue(data, _useDelayAttributeName, true);
                // Delay is read only when enabled, so with UseDelay false it keeps its prior
                // value, 1 for a fresh instance.
                if (this.UseDelay) Delay.Read(data.Element(XlfConst.DelayElement));
            }

            this.UseFailAfterIterations = Util.XmlUtil.GetXAttributeBoolValue(data, _useFailAfterIterationsAttributeName, true);
            if (UseFailAfterIterations)
                this.FailAfterIterations.Read(data.Element(XlfConst.FailAfterIterationsElement));

            CallParameters.Read(data.Element(XlfConst.CallParametersElement));
        }

        /// <summary>
        /// Extends the base element with attributes and child elements that ReadOverride finds by
        /// name. Each conditional write matches the condition ReadOverride uses, so a round trip
        /// restores the live settings. An empty ResultTableName is not written even when a custom
        /// table is chosen.
        /// </summary>
        public override XElement Save(string name)
        {
            var res = base.Save(name);
            res.Add(this.CallableUnitDefinition.Save(XlfConst.CallableDefinitionElement));

            res.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute(_useDefaultResultTableAttributeName, this.UseDefaultResultTable));
            if (!this.UseDefaultResultTable)
            {
                Util.XmlUtil.AddStringAttributeIfNotEmpty(res, _resultTableNameAttributeName, this.ResultTableName);
            }
            res.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute(_condType, RepeatType));
            if (RepeatType == RepeatType.RepeatUntil)
                res.Add(XmlUtil.CreateAttribute(_resultMode, this.UntilRepeatMode));
            else
            {
                res.Add(XmlUtil.CreateAttribute(_whileResultMode, this.WhileRepeatMode));
                res.Add(Util.XmlUtil.CreateAttribute(_useDelayAttributeName, this.UseDelay));
                if (this.UseDelay)
                    res.Add(Delay.Save(XlfConst.DelayElement));
            }
            res.Add(Util.XmlUtil.CreateAttribute(_useFailAfterIterationsAttributeName, UseFailAfterIterations));
            if (UseFailAfterIterations)
            {
                res.Add(FailAfterIterations.Save(XlfConst.FailAfterIterationsElement));
            }
            res.Add(CallParameters.Save(XlfConst.CallParametersElement));
            return res;
        }

        /// <summary>
        /// Copies every setting, including those inactive for the current RepeatType, so changing
        /// the clone's type exposes the same values; nested objects go through their own Clone
        /// methods.
        /// </summary>
        public override ActionBase Clone()
        {
            var res = base.Clone<RepeatAction>();
            res.CallableUnitDefinition = this.CallableUnitDefinition.Clone();
            res.UseDefaultResultTable = UseDefaultResultTable;
            res.ResultTableName = this.ResultTableName;

            res.RepeatType = RepeatType;
            res.UntilRepeatMode = this.UntilRepeatMode;
            res.WhileRepeatMode = this.WhileRepeatMode;
            res.UseDelay = this.UseDelay;
            res.Delay = this.Delay.Clone();

            res.UseFailAfterIterations = UseFailAfterIterations;
            res.FailAfterIterations = this.FailAfterIterations.Clone();

            res.CallParameters = CallParameters.Clone();
            return res;
        }

        /// <summary>
        /// Writes the step text in order: unit input, where results go, the repeat condition from
        /// the mode's enum description, optional delay and iteration cap paragraphs, then a
        /// three-column table of call parameters.
        /// </summary>
        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step,
            Morph.CSContracts.Documentation.Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            this.CallableUnitDefinition.GenerateDocumentation(step.Description, ErrorMessages.DocInputParameter, string.Empty);
            if (UseDefaultResultTable)
            {
                if (RepeatType == RepeatType.RepeatUntil)
                {
                    step.Description.AddText(ErrorMessages.DocResultTable, null);
                }
                else
                {
                    step.Description.AddText(ErrorMessages.DocWhileCallResult, null);
                }
            }
            else
            {
                if (RepeatType == RepeatType.RepeatUntil)
                {
                    step.Description.AddText(ErrorMessages.DocResultTableIsAppended, null);
                }
                else
                {
                    step.Description.AddText(ErrorMessages.DocWhileResultTableIsAppended, null);
                }
                step.Description.AddTableName(ResultTableName, true);
                step.Description.AddText(ErrorMessages.DocResultWill, null);
            }
            if (RepeatType == RepeatType.RepeatUntil)
                step.Description.AddText(ErrorMessages.DocRepeatCondition + EnumUtil.GetEnumDescription(UntilRepeatMode) + ErrorMessages.DocEndSentence, null);
            else
            {
                step.Description.AddText(ErrorMessages.DocRepeatCondition + EnumUtil.GetEnumDescription(WhileRepeatMode) + ErrorMessages.DocEndSentence, null);
                if (UseDelay)
                {
                    // A FirstValue delay is documented as the column named by Value; any other
                    // type is written out as its text followed by the minutes phrase.
                    if (Delay.Type == TypifiedNumberType.FirstValue)
                    {
                        step.AddParagraph(ErrorMessages.DocDelayUsed + ContractsUtil.ColumnName(Delay.Value) + ErrorMessages.DocEndSentence);
                    }
                    else
                    {
                        step.AddParagraph(ErrorMessages.DocDelay + Delay.ToString(string.Empty) + ErrorMessages.DocMinutes);
                    }
                }
            }
            if (UseFailAfterIterations)
            {
                if (FailAfterIterations.Type == TypifiedNumberType.FirstValue)
                {
                    step.AddParagraph(ErrorMessages.DocFailAfter + ContractsUtil.ColumnName(FailAfterIterations.Value) + ErrorMessages.DocEndSentence);
                }
                else
                {
                    step.AddParagraph(ErrorMessages.DocFailAfterStatic + FailAfterIterations.ToString(string.Empty) + ErrorMessages.DocEndSentence);
                }
            }
            step.AddParagraph(ErrorMessages.DocCallProgramUnit + this.CallableUnitDefinition.TypeName + ErrorMessages.DocFollowingParameters);
            var table = new Morph.CSContracts.Documentation.Table(3);
            // The header row's location reads as this project when the project has exactly one
            // module, and otherwise as the module's display name.
            table.AddRow(ErrorMessages.DocParameterName + this.CallableUnitDefinition.UnitName, ErrorMessages.DocLocation + (Project.Modules.Count == 1 ? ErrorMessages.DocThisProject : Module.DisplayName), ErrorMessages.DocValue);
            foreach (var cp in CallParameters)
            {
                // Text-typed values go as they are into the third column; every other type is
                // rendered into the second column with the third left empty.
                if (cp.Value.Type == TypifiedTextType.Text)
                {
                    table.AddRow(cp.ParameterName, string.Empty, cp.Value.Value);
                }
                else
                {
                    table.AddRow(cp.ParameterName, cp.Value.ToString(string.Empty, ErrorMessages.DocCallParameterValue, false, string.Empty), string.Empty);
                }
            }
            step.Items.Add(table);
        }
        #endregion
    }
}
