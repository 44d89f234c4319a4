/*
 * Defines a filtering action that keeps or removes rows according to whether one named column
 * holds any value from a chosen set of cells. Its whole state is the column name, the remove flag
 * and the value set. ReadOverride and Save map that state to and from the XML attributes "column"
 * and "mode" and a child "values" element. Clone deep-copies the value set so that a copy can be
 * edited on its own. Description and GenerateDocumentation render the same state as readable text.
 */
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Filter")]
    [HelpTopic("selectionfilter")]
    [MiniHelp("Remove or leave only rows with selected values in a column.")]
    [ActionCategory("Transform", new[] {"Basic", "Filters"})]
    [ActionCapability(ActionCapability.FilterData)]
    public class SelectionFilterAction :
        ActionBase,
        IActionWithInitializableColumn
    {
        private string _columnName;
        private bool _removeSelectedValues;
        // The cells to match against; the set starts empty and is replaced as a whole by the
        // Values setter or in a clone.
        private CellSet _values;

        public SelectionFilterAction()
            : base(1, 1)
        {
            // The column starts empty so that InitializeColumnName can fill it in later.
            _columnName = string.Empty;
            _values = new CellSet();
        }

        // Unlike the parameterless constructor, this one also marks the action as edited once the
        // column is set.
        public SelectionFilterAction(string columnName)
            : this()
        {
            ColumnName = columnName;
            IsEdited = true;
        }

        public string ColumnName
        {
            get => _columnName;
            set => _columnName = value;
        }

        public bool RemoveSelectedValues
        {
            get => _removeSelectedValues;
            set => _removeSelectedValues = value;
        }

        public CellSet Values
        {
            get => _values;
            set => _values = value;
        }

        #region IActionWithInitializableColumn Implementation

        // Fills the column only while none is set, so a name already chosen, such as "Region", is
        // kept when another name is offered; the action is marked edited only when the name is
        // actually assigned.
        public void InitializeColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(ColumnName))
            {
                ColumnName = columnName;
                IsEdited = true;
            }
        }

        #endregion

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name");
        }

        public override string Description
        {
            get
            {
                // Returns null while validation fails, for example when ColumnName is empty.
                if (!ArePropertiesValid)
                    return null;

                var res = string.Empty;

                res += "Select rows where ";
                res += ContractsUtil.ColumnName(ColumnName);

                // RemoveSelectedValues chooses the phrasing, matching the "Rows without" and "Rows
                // with" wording in GenerateDocumentation.
                res += RemoveSelectedValues ? " has none of the selected values: " : " has any of selected values: ";

                if (Values.Count == 0)
                {
                    res += "No values selected";
                }
                else
                {
                    // At most two values are spelled out; with four values A, B, C and D the text
                    // ends with A and B, then ", and 2 more".
                    res += ContractsUtil.CellValue(Values.First());

                    if (Values.Count > 1)
                        res += "," + ContractsUtil.CellValue(Values.ElementAt(1));

                    if (Values.Count > 2)
                        res += $", and {Values.Count - 2} more";
                }

                return res;
            }
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(ColumnName);
        }

        public override void ReadOverride(XElement data)
        {
            ColumnName = data.GetXAttributeValue("column");
            // A missing "mode" attribute reads as false, the keep-matching mode.
            RemoveSelectedValues = data.GetXAttributeBoolValue("mode", false);

            // The values are read into the existing set rather than into a new one.
            Values.Read(data.Element("values"));
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);

            // The column attribute is left out when empty, and GetXAttributeValue reads it back on
            // load.
            res.AddStringAttributeIfNotEmpty("column", ColumnName);

            res.Add(XmlUtil.CreateAttribute("mode", RemoveSelectedValues));

            res.Add(Values.Save("values"));

            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<SelectionFilterAction>();

            res.ColumnName = ColumnName;
            res.RemoveSelectedValues = RemoveSelectedValues;
            // The value set is cloned, while the string and bool are copied directly.
            res.Values = Values.Clone();

            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            var content = RemoveSelectedValues ? "Rows without column " : "Rows with column ";
            step.Description.AddText(content + ContractsUtil.ColumnName(ColumnName) + " equal to any of following values:");

            step.Items.Add(new List(ListType.Unordered, Values.ToStrings()));
        }
    }
}
