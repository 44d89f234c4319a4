using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices.Expressions;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Controls when a transformation should be executed based on whether a particular table is empty or not.
    /// </summary>
    public class ExecutionCondition
    {
        /// <summary>
        /// The formula and ExecuteIfTableIsEmpty apply only to ConditionAllRows and
        /// ConditionAnyRow. TableEmpty and TableNotEmpty ignore them in validation, name
        /// collection, reading and saving.
        /// </summary>
        private ExecutionConditionType fConditionType;
        private string fCondition = string.Empty;
        /// <summary>
        /// This defaults to true. Read replaces it only for formula types, and uses true when the
        /// attribute is missing.
        /// </summary>
        private bool fExecuteIfTableIsEmpty = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ExecutionCondition"/> class.
        /// </summary>
        public ExecutionCondition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ExecutionCondition"/> class with the specified condition type.
        /// </summary>
        /// <param name="conditionType">The type of the condition.</param>
        public ExecutionCondition(ExecutionConditionType conditionType)
        {
            ConditionType = conditionType;
        }

        /// <summary>
        /// Gets and sets the <see cref="T:ExecutionConditionType"/> for this ExecutionCondition.
        /// </summary>
        /// <value>The type of the condition.</value>
        public ExecutionConditionType ConditionType
        {
            get { return fConditionType; }
            set { fConditionType = value; }
        }

        /// <summary>
        /// Empty string, or a formula with permanent parameters.
        /// </summary>
        public string Condition
        {
            get { return fCondition; }
            set { fCondition = value; }
        }

        /// <summary>
        /// Indicates whether the action should be executed even if there are no matches at all. If IsEmpty is false, the action is executed if at least one match is found; otherwise, no rows are found and thus the action skipped.
        /// </summary>
        public bool ExecuteIfTableIsEmpty
        {
            get { return fExecuteIfTableIsEmpty; }
            set { fExecuteIfTableIsEmpty = value; }
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">The error list.</param>
        public void ValidateProperties(
            ErrorCollection res)
        {
            if (HasCondition)
            {
                // A non-empty formula is required only for the formula types; TableEmpty with an
                // empty Condition is valid.
                ValidationUtil.ValidateRequiredStringProperty(
                    res, Condition, dw.alr(14746863), false);
            }
        }

        /// <summary>
        /// Collects the input parameter names.
        /// </summary>
        /// <param name="refParameterNames">The list of names.</param>
        public void CollectParameterNames(List<string> refParameterNames)
        {
            if (HasCondition)
            {
                refParameterNames.AddRange(
                    FormulaModule.CollectParamNames(Condition));
            }
        }

        /// <summary>
        /// Collects the column names.
        /// </summary>
        /// <param name="refColumnNames">The list of names.</param>
        public void CollectColumnNames(List<string> refColumnNames)
        {
            if (HasCondition)
            {
                refColumnNames.AddRange(
                    FormulaModule.CollectFieldNames(Condition));
            }
        }

        /// <summary>
        /// Reads this instance from the specified persistent data.
        /// </summary>
        /// <param name="data">The data.</param>
        public void Read(XElement data)
        {
            // The current ConditionType is the fallback, so a missing attribute keeps the value
            // passed to the constructor.
            ConditionType = XmlUtil.GetXAttributeEnumValue(
                data, dw.alr(14746879), ConditionType);
            // For table types, Condition and ExecuteIfTableIsEmpty are not read and keep whatever
            // this instance already held.
            if (HasCondition)
            {
                Condition = XmlUtil.GetXAttributeValue(data, dw.alr(14746863), true, false);
                ExecuteIfTableIsEmpty = XmlUtil.GetXAttributeBoolValue(
                    data, dw.alr(14746835), true);
            }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <returns></returns>
        public XElement Save(string name)
        {
            XElement data = new XElement(name,
                XmlUtil.CreateAttribute(dw.alr(14746879), ConditionType)
                );
            if (HasCondition)
            {
                // An empty formula writes no attribute at all, rather than an empty one.
                XmlUtil.AddStringAttributeIfNotEmpty(data, dw.alr(14746863),
                    Condition, false);
                data.Add(
                    XmlUtil.CreateAttribute(dw.alr(14746835), ExecuteIfTableIsEmpty)
                    );
            }
            return data;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public ExecutionCondition Clone()
        {
            // A shallow copy is enough: the fields are an enum, an immutable string and a bool.
            return (ExecutionCondition)MemberwiseClone();
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a condition defined.
        /// </summary>
        /// <value><c>true</c> if this instance has condition; otherwise, <c>false</c>.</value>
        public bool HasCondition
        {
            get
            {
                // Only these two types carry a formula.
                return ConditionType.IsOneOf(ExecutionConditionType.ConditionAllRows,
                                             ExecutionConditionType.ConditionAnyRow);
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string GetDescription(string prepend = "if",
            string tableName = "")
        {
            string res = prepend;
            string suffix = string.Empty;
            // A non-empty table name is first converted by TableName(). It is then used directly
            // for table types, and inside the suffix for formula types. With no name, table-type
            // text follows prepend directly and formula types get no suffix.
            if (!string.IsNullOrEmpty(tableName))
            {
                tableName = tableName.TableName();
                suffix = dw.alr(14763331) + tableName;
            }

            // An unlisted ConditionType returns prepend unchanged.
            switch (ConditionType)
            {
                case ExecutionConditionType.TableEmpty:
                    res += tableName + dw.alr(14746927);
                    break;
                case ExecutionConditionType.TableNotEmpty:
                    res += tableName + dw.alr(14746885);
                    break;
                case ExecutionConditionType.ConditionAllRows:
                    res += dw.alr(14774246) + Condition + dw.alr(14746910) + suffix;
                    break;
                case ExecutionConditionType.ConditionAnyRow:
                    res += dw.alr(14774246) + Condition + dw.alr(14746994) + suffix;
                    break;
            }

            return res;
        }

        public void GenerateDocumentation(
            Step step, string desc, string strExecuteIfTableIsEmpty,
            string strDontExecuteIfTableIsEmpty, string tableName = "")
        {
            // Without a table name, the text joins the step description. With one, a separate
            // paragraph is built so the name can be added as a formatted table reference.
            if (string.IsNullOrEmpty(tableName))
            {
                switch (ConditionType)
                {
                    case ExecutionConditionType.TableEmpty:
                        desc += 
                            dw.alr(14746948);
                        break;
                    case ExecutionConditionType.TableNotEmpty:
                        desc += dw.alr(14748416);
                        break;
                    case ExecutionConditionType.ConditionAllRows:
                    case ExecutionConditionType.ConditionAnyRow:
                        desc += dw.alr(14748445) +
                                (ConditionType == ExecutionConditionType.ConditionAllRows
                                     ? dw.alr(14748494)
                                     : dw.alr(14748484)) +
                                          dw.alr(14746974);
                        desc += ExecuteIfTableIsEmpty
                                    ? strExecuteIfTableIsEmpty
                                    : strDontExecuteIfTableIsEmpty;
                        // AppendIfNotEndsWith adds the terminator only if the chosen empty-table
                        // text does not already end with it, so it is never doubled.
                        desc = desc.AppendIfNotEndsWith(dw.alr(14763319), false);
                        break;
                }

                step.Description.AddText(desc);
            }
            else
            {
                var p = step.AddParagraph(desc);
                switch (ConditionType)
                {
                    case ExecutionConditionType.TableEmpty:
                        p.AddText(dw.alr(14747115));
                        p.AddTableName(tableName, true);
                        p.AddText(dw.alr(14747132));
                        break;
                    case ExecutionConditionType.TableNotEmpty:
                        p.AddText(dw.alr(14747115));
                        p.AddTableName(tableName, true);
                        p.AddText(dw.alr(14747085));
                        break;
                    case ExecutionConditionType.ConditionAllRows:
                    case ExecutionConditionType.ConditionAnyRow:
                        p.AddText(dw.alr(14748445) +
                                  (ConditionType == ExecutionConditionType.ConditionAllRows
                                       ? dw.alr(14748494)
                                       : dw.alr(14748484)) + dw.alr(14747169));
                        p.AddTableName(tableName, true);
                        p.AddText(dw.alr(14747190) +
                                  (ExecuteIfTableIsEmpty
                                       ? strExecuteIfTableIsEmpty
                                       : strDontExecuteIfTableIsEmpty) + dw.alr(14763319));
                        break;
                }
            }

            // Add formula definition
            if (HasCondition)
            {
                // In both branches the formula follows the description as its own paragraph; table
                // types add nothing here.
                step.Items.Add(
                    new Paragraph(new ExpressionText(Condition, false)));
            }
        }
    }
}
