/*
 * Defines a workflow action that stops the project with an error, or warns and continues, when its
 * execution condition holds. Most of the logic is handed to the ExecutionCondition object:
 * validation, parameter and column collection, reading, saving, cloning and documentation all call
 * into it. The message type decides which of three settings counts: literal text, an expression,
 * or a column whose first value is used. Validation, name collection, persistence and
 * documentation each branch on the message type and look only at the matching setting. Save
 * writes, and Read restores, only that one setting, so the other two are never persisted.
 */
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices.Expressions;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Action that quits/warns workflow if execution condition is true.
    /// </summary>
    [DisplayName("Halt/warn on condition")]
    [HelpTopic("halt")]
    [MiniHelp("Stop executing project with an error or warn and continue if condition is true.")]
    [ActionCategory("Workflow", new[] { "Internal" })]
    [Capabilities.ActionCapabilityAttribute(Capabilities.ActionCapability.StopWorkflow)]
    [Capabilities.ActionCapabilityAttribute(Capabilities.ActionCapability.Formula)]
    public class HaltAction : ActionBase, IActionWithExecutionCondition
    {
        #region Data members

        /// <summary>
        /// HaltWarnMode.
        /// </summary>
        private HaltWarnMode haltWarnMode;

        /// <summary>
        /// Execution condition.
        /// </summary>
        private ExecutionCondition executionCondition = new ExecutionCondition();

        /// <summary>
        /// Message type.
        /// </summary>
        private HaltWarnMessageType errorMessageType;

        /// <summary>
        /// Error message.
        /// </summary>
        private string errorMessage = string.Empty;

        /// <summary>
        /// Expression to calculate error message.
        /// </summary>
        private string errorExpression = string.Empty;

        /// <summary>
        /// Error column name.
        /// </summary>
        private string errorColumnName = string.Empty;

        #endregion Data members

        #region Constructor and properties

        /// <summary>
        /// Initializes a new instance of the HaltAction class.
        /// </summary>
        public HaltAction() : base(1, 1)
        {
            IsEdited = true;
        }

        /// <summary>
        /// Halt or warn mode.
        /// </summary>
        public HaltWarnMode HaltWarnMode
        {
            get
            {
                return haltWarnMode;
            }
            set
            {
                haltWarnMode = value;
            }
        }

        /// <summary>
        /// Execution condition.
        /// </summary>
        public ExecutionCondition ExecutionCondition
        {
            get
            {
                return executionCondition;
            }
            set
            {
                // Must not be set to null: validation, the description, name collection, reading,
                // saving, cloning and documentation all call members of this object without a null
                // check.
                executionCondition = value;
            }
        }

        /// <summary>
        /// Message type.
        /// </summary>
        public HaltWarnMessageType ErrorMessageType
        {
            get
            {
                return errorMessageType;
            }
            set
            {
                errorMessageType = value;
            }
        }

        /// <summary>
        /// Message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
            }
        }

        /// <summary>
        /// Expression
        /// </summary>
        public string ErrorExpression
        {
            get
            {
                return errorExpression;
            }
            set
            {
                errorExpression = value;
            }
        }

        /// <summary>
        /// Error column name.
        /// </summary>
        public string ErrorColumnName
        {
            get
            {
                return errorColumnName;
            }
            set
            {
                errorColumnName = value;
            }
        }

        #endregion Constructor and properties

        #region Validation

        /// <summary>
        /// Gets action errors. Override to validate specific settings.
        /// </summary>
        /// <param name="res">Result.</param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The condition is validated whatever the message type is. The Text type has no
            // required-string check, so an empty literal message passes validation.
            ExecutionCondition.ValidateProperties(res);

            if (ErrorMessageType == HaltWarnMessageType.Expression)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, ErrorExpression, Resources.ErrorExpression, false);
            }
            else if (ErrorMessageType == HaltWarnMessageType.FirstValue)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, ErrorColumnName, Resources.ErrorColumn, false);
                // The column can only be checked against the input's columns once
                // IsFirstInputCalculated is true, because the check reads FirstInput.Dataset.
                // Before that, only the non-empty rule applies.
                if (IsFirstInputCalculated)
                {
                    ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ErrorColumnName);
                }
            }
        }

        #endregion Validation

        #region Properties

        /// <summary>
        /// Description.
        /// </summary>
        public override string Description
        {
            get
            {
                // While any property is invalid the description is null, not partial text.
                if (ArePropertiesValid)
                {
                    // The text is built by appending resource fragments. For example, Warn mode
                    // with ConditionAnyRow and the condition x > 5 gives Resources.Warn + "x > 5"
                    // + Resources.WhenAnyRow. A condition type not listed in the switch leaves
                    // only the Halt or Warn prefix.
                    string description = this.HaltWarnMode == HaltWarnMode.Halt
                        ? Resources.Halt
                        : Resources.Warn;

                    switch (this.ExecutionCondition.ConditionType)
                    {
                        case ExecutionConditionType.TableEmpty:
                            description += Resources.WhenTableEmpty;
                            break;

                        case ExecutionConditionType.TableNotEmpty:
                            description += Resources.WhenTableNotEmpty;
                            break;

                        case ExecutionConditionType.ConditionAllRows:
                            description = description + this.ExecutionCondition.Condition + Resources.WhenAllRows;
                            break;

                        case ExecutionConditionType.ConditionAnyRow:
                            description = description + this.ExecutionCondition.Condition + Resources.WhenAnyRow;
                            break;
                    }

                    return description;
                }

                return null;
            }
        }

        /// <summary>
        /// Collects parameter names that this action uses.
        /// </summary>
        public override void CollectParameterNames()
        {
            this.ExecutionCondition.CollectParameterNames(RefParameterNames);

            // Expression parameters are collected only for the Expression type. A non-empty stored
            // expression under another type contributes nothing.
            if (ErrorMessageType == HaltWarnMessageType.Expression)
            {
                RefParameterNames.AddRange(FormulaModule.CollectParamNames(ErrorExpression));
            }
        }

        /// <summary>
        /// Collects action column names that this action uses.
        /// </summary>
        public override void CollectColumnNames()
        {
            this.ExecutionCondition.CollectColumnNames(RefColumnNames);

            if (ErrorMessageType == HaltWarnMessageType.FirstValue)
            {
                // The error column counts as a used column only for FirstValue. A stored column
                // name under another type is ignored.
                CollectColumnNames(ErrorColumnName);
            }
        }

        /// <summary>
        /// Suffix to be added to the image when rendered in the workflow editor.
        /// </summary>
        public override string ImageNameSuffix
        {
            get
            {
                // Only Warn mode gets a suffix. Halt and any other mode render the plain image.
                if (this.HaltWarnMode != CSContracts.HaltWarnMode.Warn)
                {
                    return string.Empty;
                }

                return Resources.WarnSuffix;
            }
        }

        #endregion Properties

        #region Reading and writing

        /// <summary>
        /// Reads data from the given Xml element.
        /// </summary>
        /// <param name="data">Xml element with data.</param>
        public override void ReadOverride(XElement data)
        {
            // Missing attributes fall back to Halt mode and the Text message type.
            this.HaltWarnMode = XmlUtil.GetXAttributeEnumValue<HaltWarnMode>(data, Resources.HaltWarnMode, HaltWarnMode.Halt);
            this.ExecutionCondition.Read(data.Element(Resources.ExecutionCondition));

            ErrorMessageType = XmlUtil.GetXAttributeEnumValue<HaltWarnMessageType>(data, Resources.ErrorMessageType, HaltWarnMessageType.Text);
            // The message type must be read before the branch, because only the setting for that
            // type is read. The other two settings keep their current values, which are empty on a
            // fresh instance.
            if (ErrorMessageType == HaltWarnMessageType.Text)
            {
                ErrorMessage = XmlUtil.GetXAttributeValue(data, "ErrorMessage", true, false);
            }
            else if (ErrorMessageType == HaltWarnMessageType.Expression)
            {
                ErrorExpression = XmlUtil.GetXAttributeValue(data, Resources.ErrorExpression, true, false);
            }
            else
            {
                // This branch handles FirstValue and any other value that is neither Text nor
                // Expression.
                ErrorColumnName = XmlUtil.GetXAttributeValue(data, Resources.ErrorColumnName, true, false);
            }
        }

        /// <summary>
        /// Saves data to a XDocument object.
        /// </summary>
        /// <param name="name">Name of the root element.</param>
        /// <returns>XDocument with data.</returns>
        public override XElement Save(string name)
        {
            // The base data comes first. The mode and message type are added as attributes and the
            // condition as a child element, under the same names Read looks up.
            XElement res = base.Save(name);

            res.Add(
                XmlUtil.CreateAttribute(Resources.HaltWarnMode, HaltWarnMode),
                this.ExecutionCondition.Save(Resources.ExecutionCondition));

            res.Add(XmlUtil.CreateAttribute(Resources.ErrorMessageType, ErrorMessageType));

            // Only the setting for the current type is written. After a save and read round trip,
            // a message, expression or column stored under another type comes back empty.
            if (ErrorMessageType == HaltWarnMessageType.Text)
            {
                res.Add(XmlUtil.CreateAttribute("ErrorMessage", ErrorMessage));
            }
            else if (ErrorMessageType == HaltWarnMessageType.Expression)
            {
                res.Add(XmlUtil.CreateAttribute(Resources.ErrorExpression, ErrorExpression));
            }
            else
            {
                res.Add(XmlUtil.CreateAttribute(Resources.ErrorColumnName, ErrorColumnName));
            }

            return res;
        }

        #endregion Reading and writing

        #region Duplicate

        /// <summary>
        /// Clones an action with its properties. It does not clone input and output metadata.
        /// </summary>
        /// <returns>Cloned action.</returns>
        public override ActionBase Clone()
        {
            HaltAction res = base.Clone<HaltAction>();

            res.HaltWarnMode = this.HaltWarnMode;
            // The condition is cloned rather than shared, so editing the copy's condition leaves
            // the original unchanged. The strings can be copied directly.
            res.ExecutionCondition = this.ExecutionCondition.Clone();
            res.ErrorMessageType = ErrorMessageType;
            res.ErrorMessage = ErrorMessage;
            res.ErrorExpression = ErrorExpression;
            res.ErrorColumnName = ErrorColumnName;

            return res;
        }

        #endregion Duplicate

        #region Documentation

        /// <summary>
        /// Generates documentation for an action.
        /// </summary>
        /// <param name="step">Documentation step that corresponds to the action.</param>
        /// <param name="appendices">Documentation appendices.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // The condition sentence uses the resource strings for the current mode. A mode that
            // is neither Halt nor Warn adds no condition sentence.
            if (this.HaltWarnMode == CSContracts.HaltWarnMode.Halt)
            {
                string ifDescription = Resources.DocumentHaltIsTrue;
                this.ExecutionCondition.GenerateDocumentation(step, ifDescription, Resources.DocumentHaltTableIsEmpty, Resources.DocumentHaltTableIsNotEmpty, string.Empty);
            }
            else if (this.HaltWarnMode == CSContracts.HaltWarnMode.Warn)
            {
                string ifDescription = Resources.DocumentWarnIsTrue;
                this.ExecutionCondition.GenerateDocumentation(step, ifDescription, Resources.DocumentWarnTableIsEmpty, Resources.DocumentWarnTableIsNotEmpty, string.Empty);
            }

            // Any mode other than Halt gets the warning prefix here. So the message line is
            // written even when the condition sentence above was skipped.
            string message = (this.HaltWarnMode == CSContracts.HaltWarnMode.Halt)
                ? Resources.DocumentErrorMessageErrorMessageIs
                : Resources.DocumentErrorMessageWarnMessageIs;

            // A whitespace-only literal message produces no paragraph. The expression branch tests
            // only null or empty, so an expression of spaces is still documented.
            if (ErrorMessageType == HaltWarnMessageType.Text && !string.IsNullOrWhiteSpace(ErrorMessage))
            {
                step.AddParagraph(message + " \"" + ErrorMessage + "\".");
            }
            else if (ErrorMessageType == HaltWarnMessageType.Expression && !string.IsNullOrEmpty(ErrorExpression))
            {
                // The expression goes in as a separate ExpressionText piece after the prefix, not
                // concatenated into one string, so the document can format it as an expression.
                step.AddParagraph(
                    new Documentation.Text(message + Resources.DocumentHaltcalculatedAsExpressionColan)
                    , new Documentation.ExpressionText(ErrorExpression));
            }
            else if (ErrorMessageType != HaltWarnMessageType.Text && ErrorMessageType != HaltWarnMessageType.Expression && !string.IsNullOrWhiteSpace(ErrorColumnName))
            {
                // This branch is reached for FirstValue or any other non-Text, non-Expression type
                // that has a non-blank column name. The name is formatted with ColumnName().
                step.AddParagraph(message + " " + ErrorColumnName.ColumnName() + ".");
            }
        }

        #endregion Documentation
    }
}
