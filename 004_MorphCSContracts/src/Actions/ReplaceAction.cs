/*
 * Stores the column to replace values in, a set of old-to-new value pairs, and an option for
 * values absent from that set. It also keeps a lookup of cells derived from those pairs. Calculate
 * rebuilds the lookup and runs after reading and after cloning, so both paths leave it matching
 * Values; assigning Values directly does not refresh it. The remaining members check that the
 * column is named, describe the step, persist it to XML, clone it and document it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Replace"), HelpTopic("replace"), MiniHelp("Replace selected values in a column with new ones."), ActionCategory("Transform", "Basic")]
    [ActionCapability(ActionCapability.CleanseData)]
    [ActionCapability(ActionCapability.ReplaceValues)]
    public partial class ReplaceAction : ActionBase, IActionWithInitializableColumn
    {
        public ReplaceAction() : this(string.Empty)
        {
        }

        ReplaceMissingValueOption _missingValueOption;
        public ReplaceMissingValueOption MissingValueOption { get { return _missingValueOption; } set { _missingValueOption = value; } }

        string _columnName = string.Empty;
        public string ColumnName { get { return _columnName; } set { _columnName = value; } }

        ReplaceSet _values = new ReplaceSet();
        public ReplaceSet Values { get { return _values; } set { _values = value; } }

        /// <summary>
        /// Keyed with CellEqualityComparer and rebuilt from Values by Calculate.
        /// </summary>
        Dictionary<Cell, Cell> _calculatedValues = new Dictionary<Cell, Cell>(CellEqualityComparer.Instance);
        public Dictionary<Cell, Cell> CalculatedValues { get { return _calculatedValues; } set { _calculatedValues = value; } }

        /// <summary>
        /// Swaps in a new empty lookup before filling it, so repeated calls never accumulate
        /// entries, and with no values it stays empty. Each new value becomes a cell through
        /// Cell.New. If an exception is raised partway, for example Add meeting a key already
        /// present under the comparer, the loop stops and entries added before it remain.
        /// </summary>
        public override void Calculate()
        {
            CalculatedValues = new Dictionary<Cell, Cell>(CellEqualityComparer.Instance);
            if (CollectionUtil.IsDictionaryNullOrEmpty(Values))
                return;
            try
            {
                foreach (var kvp in Values)
                {
                    CalculatedValues.Add(kvp.Key, Morph.FSContracts.Cell.New(kvp.Value));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the column only while it is empty, so a chosen column is never overwritten; unlike
        /// some other actions it leaves the edit flag alone.
        /// </summary>
        public void InitializeColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(ColumnName))
            {
                ColumnName = columnName;
            }
        }


        #region ActionBase Members
        /// <summary>
        /// The parameterless constructor routes here with an empty name, leaving the column to be
        /// set later, for example through InitializeColumnName.
        /// </summary>
        public ReplaceAction(string columnName)
            : base(1, 1)
        {
            this.ColumnName = columnName;
        }
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, ErrorMessages.NameToBeReplaced, false);
        }


        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    return ErrorMessages.DocReplace + ContractsUtil.QuantityString(Values.Count,ErrorMessages.Value) + ErrorMessages.OfInTheColumn + ContractsUtil.ColumnName(ColumnName);
                }
                return null;
            }
        }


        public override void CollectColumnNames()
        {
            this.CollectColumnNames(ColumnName);
        }


        public override void ReadOverride(XElement data)
        {
            ColumnName = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, _columnNameAttributeName);
            // A missing attribute yields Fail.
            MissingValueOption = Morph.CSContracts.Util.XmlUtil.GetXAttributeEnumValue<ReplaceMissingValueOption>(data, _missingValueOptionAttributeName, ReplaceMissingValueOption.Fail);
            Values.Read(data.Element(XlfConst.ReplaceSetElement));
            // Rebuilds the lookup so it matches the values just read.
            Calculate();
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            Morph.CSContracts.Util.XmlUtil.AddStringAttributeIfNotEmpty(res, _columnNameAttributeName, this.ColumnName);
            // MissingValueOption is always written, whereas the column name is skipped when empty.
            res.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute(_missingValueOptionAttributeName, MissingValueOption));
            res.Add(Values.Save(XlfConst.ReplaceSetElement));
            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<ReplaceAction>();
            res.ColumnName = this.ColumnName;
            res.Values = this.Values.Clone();
            res.MissingValueOption = this.MissingValueOption;
            // Recomputes the lookup from the cloned values instead of taking over the original's
            // dictionary.
            res.Calculate();
            return res;
        }

        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Morph.CSContracts.Documentation.Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText(ErrorMessages.DocReplace + ContractsUtil.QuantityString(Values.Count, ErrorMessages.Value) + ErrorMessages.OfInTheColumn + ContractsUtil.ColumnName(ColumnName) + ErrorMessages.DocEndSentence, null);
            // Ignore is documented as ignoring the row. Every other option, Fail included,
            // is documented as using an empty value.
            step.Description.AddText((MissingValueOption == ReplaceMissingValueOption.Ignore ? ErrorMessages.IgnoreRow : ErrorMessages.UseEmptyValue) + ErrorMessages.DocEndSentence, null);
            var table = new Morph.CSContracts.Documentation.Table(2);
            table.AddRow(ErrorMessages.DocOldValue, ErrorMessages.DocNewValue);
            foreach (var kvp in Values)
            {
                // Old values are written through ToString and new values as they are stored.
                table.AddRow(new Paragraph(kvp.Key.ToString()), new Paragraph(kvp.Value));
            }
            step.Items.Add(table);
        }
        #endregion

    }
}
