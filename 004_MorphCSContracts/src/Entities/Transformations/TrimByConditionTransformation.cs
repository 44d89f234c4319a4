/*
 * Defines a one-input step that removes rows above or below the first row meeting a condition
 * expression, and can also drop that matching row. The condition text drives validation,
 * description, and the collection of referenced parameters and columns through Syntax. In XML, the
 * condition is written only when non-empty, while both flags are always written as attributes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Entities;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Removes rows from a table depending on whether condition is met.
    /// </summary>
    [HelpTopic("trimbycondition")]
    [DisplayName("Trim table by condition")]
    [Tags(new[] { "Excel", "Filters" })]
    [MiniHelp("Remove rows above or below first row where a condition is met.")]
    public class TrimByConditionTransformation : TransformationBase
    {
        public TrimByConditionTransformation()
            : base(1, 1)
        {
            // An empty condition fails validation, so Description returns null until the user sets
            // one.
            this.Condition = string.Empty;
        }

        private String condition;

        public String Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        // The default of false means rows above the first match are removed.
        private Boolean deleteRowsBelow = false;

        public Boolean DeleteRowsBelow
        {
            get { return deleteRowsBelow; }
            set { deleteRowsBelow = value; }
        }

        private Boolean deleteFirstMatchingRow;

        public bool DeleteFirstMatchingRow
        {
            get { return deleteFirstMatchingRow; }
            set { deleteFirstMatchingRow = value; }
        }

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, Condition, "Condition", false);
        }

        public override String Description
        {
            get
            {
                if (!this.ArePropertiesValid)
                    return null;
                // Example: DeleteRowsBelow true and Condition "x>5" give "Remove all rows below
                // first row meeting condition x>5". DeleteFirstMatchingRow is not shown here, only
                // in the documentation.
                return "Remove all rows " + (deleteRowsBelow ? "below" : "above") + " first row meeting condition " + Condition;
            }
        }

        public override void CollectParameterNames()
        {
            // Base Read calls this after ReadOverride, so Condition is already loaded, and
            // afterwards removes duplicate parameter names.
            CollectParameterNames(Syntax.CollectParamNames(Condition));
        }

        public override void CollectColumnNames()
        {
            // Column names are appended as found; this class does not remove duplicates.
            CollectColumnNames(Syntax.CollectFieldNames(Condition));
        }


        public override void ReadOverride(XElement data)
        {
            Condition = XmlUtil.GetXAttributeValue(data, "Condition", true);
            DeleteRowsBelow = XmlUtil.GetXAttributeBoolValue(data, "DeleteRowsBelow", false);
            DeleteFirstMatchingRow = XmlUtil.GetXAttributeBoolValue(data, "DeleteFirstMatchingRow", false);
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(result, "Condition", Condition);
            // Both flags are always written, so saved values round-trip regardless of their value.
            result.Add(new XAttribute("DeleteRowsBelow", DeleteRowsBelow));
            result.Add(new XAttribute("DeleteFirstMatchingRow", DeleteFirstMatchingRow));
            return result;
        }


        public override TransformationBase Clone()
        {
            return new TrimByConditionTransformation()
            {
                Condition = Condition,
                DeleteRowsBelow = DeleteRowsBelow,
                DeleteFirstMatchingRow = DeleteFirstMatchingRow
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Remove all rows " + (DeleteRowsBelow ? "below" : "above") + " the first row meeting the condition:");
            // The condition is added as an expression paragraph rather than inline text.
            step.Items.Add(new Paragraph(new ExpressionText(this.Condition,false)));
            if (DeleteFirstMatchingRow)
                step.Items.Add(new Paragraph("The row with the first occurrence is deleted as well."));
        }
    }
}
