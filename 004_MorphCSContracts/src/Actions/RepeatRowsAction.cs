/*
 * Stores the name of the column that holds per-row repeat counts, and provides the validation,
 * description, column collection, XML persistence, cloning and documentation for that one setting.
 * The name is required: validation reports it when empty, and Description then returns null.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Repeat rows"), HelpTopic("repeatrows"), MiniHelp("Repeat each row as many times as specified in given column."), ActionCategory("Transform", "Advanced")]
    [ActionCapability(ActionCapability.GenerateData)]
    public partial class RepeatRowsAction : ActionBase, IActionWithInitializableColumn
    {
        public RepeatRowsAction() : base(1, 1) { }

        string _countsColumn = string.Empty;
        //name of column containing the counts of a row repilications
        public string CountsColumnName { get { return _countsColumn; } set { _countsColumn = value; } }

        /// <summary>
        /// Fills the column name only while it is still empty and marks the step as edited when it
        /// does, so a name already chosen is never overwritten.
        /// </summary>
        public void InitializeColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(CountsColumnName))
            {
                CountsColumnName = columnName;
                IsEdited = true;
            }
        }

        #region ActionBase Members
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, this.CountsColumnName, ErrorMessages.RepeatCountsColumnName, false);
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                    return ErrorMessages.DocRepeatRows + ContractsUtil.ColumnName(CountsColumnName);
                return null;
            }
        }

        public override void CollectColumnNames()
        {
            this.CollectColumnNames(CountsColumnName);
        }

        public override void ReadOverride(XElement data)
        {
            // Save omits the attribute when the name is empty, so an unset name round-trips as a
            // missing attribute.
            CountsColumnName = Util.XmlUtil.GetXAttributeValue(data, _columnNameAttributeName);
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            Util.XmlUtil.AddStringAttributeIfNotEmpty(res, _columnNameAttributeName, this.CountsColumnName);
            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<RepeatRowsAction>();
            res.CountsColumnName = this.CountsColumnName;
            return res;
        }

        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Morph.CSContracts.Documentation.Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // Repeats the Description text with a sentence ending added; unlike Description it
            // does not check ArePropertiesValid.
            step.Description.AddText(ErrorMessages.DocRepeatRows + ContractsUtil.ColumnName(CountsColumnName) + ErrorMessages.DocEndSentence, null);
        }
        #endregion
    }
}
