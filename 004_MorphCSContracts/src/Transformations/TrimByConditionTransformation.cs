using System;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.FSContracts;
using Morph.CSContracts;
namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Removes rows above or below the first row where a given condition is satisfied.
    /// </summary>
    [MiniHelp("Remove rows above or below the first row where a condition is satisfied.")]
    [HelpTopic("trimbycondition")]
    [ActionCategory("Transform", "Excel", "Filters")]
    [DisplayName("Trim table by condition")]

    public class TrimByConditionTransformation : ActionBase
    {
        #region Properties
        /// <summary>
        /// Expression text; its parameter and field references are gathered by Syntax when the step
        /// collects names.
        /// </summary>
        private string _condition = String.Empty;
        /// <summary>
        /// Gets or sets the condition to test.
        /// Only single line expressions are supported.
        /// </summary>
        public string Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }
        /// <summary>
        /// False removes rows above the first match, true removes rows below it.
        /// </summary>
        private bool _deleteRowsBelow;
        /// <summary>
        /// Gets or sets the flag indicating whether rows above or below
        /// the first matching row should be deleted.
        /// </summary>
        public bool DeleteRowsBelow
        {
            get { return _deleteRowsBelow; }
            set { _deleteRowsBelow = value; }
        }
        private bool _deleteFirstMatchingRow;
        /// <summary>
        /// Gets or sets the flag indicating whether the first matching row should be deleted.
        /// </summary>
        public bool DeleteFirstMatchingRow
        {
            get { return _deleteFirstMatchingRow; }
            set { _deleteFirstMatchingRow = value; }
        }
        #endregion

        #region Native methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public TrimByConditionTransformation()
            : base(1, 1)
        {
        }

        /// <summary>
        /// The actual implementation of the properties validation.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, this.Condition, "Condition");
        }
        #endregion

        #region General Overrides

        public override string Description
        {
            get
            {
                // Null while the properties are invalid. The text always says the matching row is
                // included, whatever DeleteFirstMatchingRow says.
                return this.ArePropertiesValid ?
                    "Trim the input table by removing all rows " + (DeleteRowsBelow ? "below" : "above") + " and including the first row where the following condition is true:" +
                    "\n" + this.Condition : null;
            }
        }

        public override void CollectParameterNames()
        {
            CollectParameterNames(Syntax.CollectParamNames(Condition));
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(Syntax.CollectFieldNames(Condition));
        }

        public override void ReadOverride(XElement data)
        {
            // A missing condition attribute reads back as empty, which validation then rejects.
            this.Condition = XmlUtil.GetXAttributeValue(data, "condition", true, false);
            // Both flags default to false when their attributes are missing.
            this.DeleteRowsBelow = XmlUtil.GetXAttributeBoolValue(data, "deleteRowsBelow", false);
            this.DeleteFirstMatchingRow = XmlUtil.GetXAttributeBoolValue(data, "deleteFirstMatchingRow", false);
        }
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            // The condition is skipped when empty, while both flags are always written.
            XmlUtil.AddStringAttributeIfNotEmpty(res, "condition", this.Condition, false);
            res.Add(
                new XAttribute("deleteRowsBelow", this.DeleteRowsBelow),
                new XAttribute("deleteFirstMatchingRow", this.DeleteFirstMatchingRow)
            );
            return res;
        }
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Trim the input table by removing all rows " + (DeleteRowsBelow ? "below" : "above") + " and including the first row where the following condition is true:", null);
            step.Items.Add(new Paragraph(new ExpressionText(this.Condition, false)));
            // The note appears only when the matching row is removed as well.
            if (DeleteFirstMatchingRow)
                step.Items.Add(new Paragraph("Note: The first matching row will also be removed."));
        }
        #endregion
    }
}
