/*
 * Holds the settings for an action that sets the project status text in one of three ways chosen
 * by Mode: fixed text, an expression, or the value of a cell picked by column name and row number.
 * Validation, the description, XML read and save, and documentation each switch on Mode, and only
 * the fields of the current mode are checked, loaded or written. In those switches any Mode other
 * than Text or Expression falls to the cell-value branch. CollectParameterNames and
 * CollectColumnNames, by contrast, test for CellValue by name.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using Morph.FSContracts;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Tables;

namespace Morph.CSContracts.Transformations
{
    [MiniHelp("Update project execution status.")]
    [ActionCategory("Workflow", "Internal")]
    [DisplayName("Status")]
    [HelpTopic("status")]
    public class StatusTransformation : ActionBase
    {
        private StatusMode m_mode;
        private string m_text = string.Empty;
        private string m_expression = string.Empty;
        private string m_columnName = string.Empty;
        /// <summary>
        /// Starts from 1, so a new cell-value status points at the first row.
        /// </summary>
        private TypifiedNumber m_rowNumber = new TypifiedNumber(1);

        public StatusTransformation()
            : base(1, 1)
        {
        }

        public StatusMode Mode
        {
            get
            {
                return this.m_mode;
            }
            set
            {
                this.m_mode = value;
            }
        }

        public string Text
        {
            get
            {
                return this.m_text;
            }
            set
            {
                this.m_text = value;
            }
        }

        public string Expression
        {
            get
            {
                return this.m_expression;
            }
            set
            {
                this.m_expression = value;
            }
        }

        public string ColumnName
        {
            get
            {
                return this.m_columnName;
            }
            set
            {
                this.m_columnName = value;
            }
        }

        public TypifiedNumber RowNumber
        {
            get
            {
                return this.m_rowNumber;
            }
            set
            {
                this.m_rowNumber = value;
            }
        }

        /// <summary>
        /// Each mode requires only its own field. The cell-value branch also validates RowNumber
        /// and, when the input is available, checks that the column exists.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            switch (Mode)
            {
                case StatusMode.Text:
                    ValidationUtil.ValidateRequiredStringProperty(res, Text,
                        PropertyNames.Text);
                    break;
                case StatusMode.Expression:
                    ValidationUtil.ValidateRequiredStringProperty(res, Expression,
                        PropertyNames.Expression);
                    break;
                default:
                    ValidationUtil.ValidateRequiredStringProperty(res, ColumnName,
                        PropertyNames.ColumnName);
                    // The call passes 1 as the lowest value and null where an upper value would
                    // go, along with the project parameters and the message reported for a row
                    // number of zero.
                    RowNumber.ValidateProperties(res,
                        PropertyNames.RowNumber, true, proj.Parameters,
                        1, null, false, "Row number must be greater than zero.");

                    // Column existence is checked only once the first input's dataset is
                    // calculated. Before that, the column name only has to be non-empty.
                    if (IsFirstInputCalculated)
                    {
                        ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName);
                    }
                    break;
            }
        }

        public override string Description
        {
            get
            {
                // Returns null when invalid. Text mode embeds the literal text, for example "Set
                // Text project status to Done.", while the other modes use fixed sentences.
                if (ArePropertiesValid)
                {
                    switch (Mode)
                    {
                        case StatusMode.Text:
                            return "Set Text project status to " + Text + ".";
                        case StatusMode.Expression:
                            return "Calculate Text project status as expression.";
                        default:
                            return "Set Text project status to one of the cells in input dataset.";
                    }
                }
                return null;
            }
        }

        public override void CollectParameterNames()
        {
            // In Expression mode, the names found by Syntax.CollectFieldNames in the expression
            // are added to the parameter names. Text mode adds none.
            if (Mode == StatusMode.Expression)
            {
                RefParameterNames.AddRange(Syntax.CollectFieldNames(Expression));
            }
            else if (Mode == StatusMode.CellValue)
            {
                RowNumber.CollectParameterNames(RefParameterNames);
            }
        }

        public override void CollectColumnNames()
        {
            // Only the cell-value mode references a column.
            if (Mode == StatusMode.CellValue)
            {
                CollectColumnNames(ColumnName);
            }
        }

        public override void ReadOverride(XElement data)
        {
            // A missing Mode attribute reads as Text. Mode is read first because it decides which
            // other attributes are loaded, and fields of other modes keep their current values.
            Mode = XmlUtil.GetXAttributeEnumValue<StatusMode>(data, PropertyNames.Mode, StatusMode.Text);

            switch (Mode)
            {
                case StatusMode.Text:
                    Text = XmlUtil.GetXAttributeValue(data, PropertyNames.Text, true, false);
                    break;
                case StatusMode.Expression:
                    Expression = XmlUtil.GetXAttributeValue(data, PropertyNames.Expression, true, false);
                    break;
                default:
                    ColumnName = XmlUtil.GetXAttributeValue(data, PropertyNames.ColumnName, true, false);
                    RowNumber.Read(data.Element(PropertyNames.RowNumber));
                    break;
            }
        }

        public override XElement Save(string name)
        {
            var elem = base.Save(name);

            // The mode is written first, then only that mode's fields. Text kept while in
            // Expression mode is therefore not written here.
            elem.Add(new XAttribute(PropertyNames.Mode, Mode));

            switch (Mode)
            {
                case StatusMode.Text:
                    elem.Add(new XAttribute(PropertyNames.Text, Text));
                    break;
                case StatusMode.Expression:
                    elem.Add(new XAttribute(PropertyNames.Expression, Expression));
                    break;
                default:
                    elem.Add(new XAttribute(PropertyNames.ColumnName, ColumnName));
                    elem.Add(RowNumber.Save(PropertyNames.RowNumber));
                    break;
            }

            return elem;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            switch (Mode)
            {
                case StatusMode.Text:
                    step.Description.AddText("Set Text project status to " + Text + ".");
                    break;
                case StatusMode.Expression:
                    step.Description.AddText("Calculate Text project status as expression.");
                    step.Items.Add(new Paragraph(new ExpressionText(Expression)));
                    break;
                // The cell-value case names the column and shows the row number through
                // RowNumber.ToString().
                default:
                    step.Description.AddText("Set text project status to one of the cells in ");
                    step.Description.AddColumnName(ColumnName);
                    step.Description.AddText(" on line " + RowNumber.ToString() + ".");
                    break;
            }
        }
    }
}
