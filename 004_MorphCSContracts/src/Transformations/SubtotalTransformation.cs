using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;



namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Calculate row subtotals, with optional grouping.
    /// </summary>
    [ActionCategory("Transform", "Basic")]
    [MiniHelp("Column total or group subtotals added as a new column.")]
    [HelpTopic("subtotal")]
    [DisplayName("Total/subtotals")]
    public class SubtotalTransformation : ActionBase
    {
        private string _newColumnName = string.Empty;
        private string _targetColumnName = string.Empty;
        private TotalMode _mode;

        private bool _subtotalInsideGroups;
        private StringCollection _groupColumns = new StringCollection();

        /// <summary>
        /// Constructor.
        /// </summary>
        public SubtotalTransformation()
            : base(1, 1)
        {
        }

        /// <summary>
        /// New column name property. Name for the new column that will be created to contain subtotals.
        /// </summary>
        public string NewColumnName
        {
            get { return _newColumnName; }
            set { _newColumnName = value; }
        }

        /// <summary>
        /// Target column name property. Name of the column to aggregate for the subtotals.
        /// </summary>
        public string TargetColumnName
        {
            get { return _targetColumnName; }
            set { _targetColumnName = value; }
        }

        /// <summary>
        /// Total mode property. The calculation to use for the aggregation of the target column.
        /// </summary>
        public TotalMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Column subtotals flag property. Indicates whether total is calculated for whole table (flat) or for groups (nested).
        /// </summary>
        public bool SubtotalInsideGroups
        {
            get { return _subtotalInsideGroups; }
            set { _subtotalInsideGroups = value; }
        }

        /// <summary>
        /// Group column names property. Names of the columns used to group the rows when aggregating the target column.
        /// </summary>
        public StringCollection GroupColumns
        {
            get { return _groupColumns; }
            set { _groupColumns = value; }
        }

        /// <summary>
        /// Validates action specific properties.
        /// </summary>
        /// <param name="proj">The project being validated.</param>
        /// <param name="res">Validation results.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // validate new column name property
            ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, ContractsPhrases.PaneNewColumn);
            // validate target column name property
            ValidationUtil.ValidateRequiredStringProperty(res, TargetColumnName, ContractsPhrases.PaneTargetColumn);

            // validate new column name syntax property
            ValidationUtil.ValidateColumnName(res, NewColumnName, ContractsPhrases.NewColumnName);

            // validate group columns property
            if (SubtotalInsideGroups && !GroupColumns.Any())
            {
                // Grouping with an empty column list is rejected here, before the input is
                // calculated, so this check does not depend on a dataset being available.
                res.Add(ContractsPhrases.NoColumnsToGroupByHaveBeenSpecified);
            }

            // The existence checks run only once the first input has a calculated dataset; before
            // that, only the name and syntax rules above apply.
            if (IsFirstInputCalculated)
            {
                // validate target column name property
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, TargetColumnName, null);

                // validate group columns property
                if (SubtotalInsideGroups)
                {
                    // Group columns are only checked when grouping is on, so a stale list left
                    // over from an earlier grouped setup does not produce errors.
                    ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, GroupColumns, null);
                }
            }
        }

        /// <summary>
        /// Describes the action.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Built only from valid properties, so Mode and both column names are known to
                    // be set. For example, Sum over all rows yields the phrase sequence with "sum"
                    // lower-cased from the enum description.
                    return ContractsPhrases.CalculateTotalsInNewColumn + ContractsUtil.ColumnName(NewColumnName) + ContractsPhrases.ColumnWord +
                        (SubtotalInsideGroups ? ContractsPhrases.ByGroup : ContractsPhrases.OverAllRows) +
                        ContractsPhrases.UsingMode + EnumUtil.GetEnumDescription(Mode).ToLower() +
                        ContractsPhrases.ForValuesIn + ContractsUtil.ColumnName(TargetColumnName);
                }

                // Returning null signals that no description is available while the properties are
                // invalid.
                return null;
            }
        }

        /// <summary>
        /// Collects all column names used by the action.
        /// </summary>
        public override void CollectColumnNames()
        {
            List<string> group = new List<string>() { NewColumnName, TargetColumnName };
            // Group columns count as used only while grouping is on, which matches what Save
            // writes and what Read restores.
            if (SubtotalInsideGroups){group.AddRange(GroupColumns);}
            CollectColumnNames(group);
        }

        /// <summary>
        /// Reads action specific data from an XML element.
        /// </summary>
        /// <param name="data">The XML element to read data from.</param>
        public override void ReadOverride(XElement data)
        {
            NewColumnName = XmlUtil.GetXAttributeValue(data, NameAttribName, true, false);
            TargetColumnName = XmlUtil.GetXAttributeValue(data, TargetAttribName, true, false);
            // A missing mode attribute falls back to Sum.
            Mode = XmlUtil.GetXAttributeEnumValue<TotalMode>(data, ModeAttribName, TotalMode.Sum);
            SubtotalInsideGroups = XmlUtil.GetXAttributeBoolValue(data, GroupedAttribName, false);
            // The group list is read only when the grouped flag is true. Otherwise the existing
            // collection is left as it is rather than cleared.
            if (SubtotalInsideGroups) GroupColumns.Read(data.Element(ByAttribName));
        }


        /// <summary>
        /// Writes the action's properties into XML.
        /// </summary>
        /// <param name="name">The element name to use for the data written.</param>
        /// <returns>Action data as an XML element.</returns>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            // Empty names are left out of the XML. Read allows the attribute to be missing, so an
            // empty name round-trips as empty.
            XmlUtil.AddStringAttributeIfNotEmpty(data, NameAttribName, NewColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(data, TargetAttribName, TargetColumnName);
            // Mode and the grouped flag are always written, so Read's defaults only apply to data
            // that lacks them.
            data.Add(new XAttribute(ModeAttribName, Mode), new XAttribute(GroupedAttribName, SubtotalInsideGroups));
            // The group element is written only when grouping is on, matching the condition in
            // Read.
            if (SubtotalInsideGroups) data.Add(GroupColumns.Save(ByAttribName));
            return data;
        }

        /// <summary>
        /// Generates the HTML for the step in the documentation for this action.
        /// </summary>
        /// <param name="step">The step element in the documentation to add information to.</param>
        /// <param name="appendices">The documentation appendices that more detail can be added to if required.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            Paragraph description = step.Description;
            description.AddText("This task calculates the subtotao of values in the");
            description.AddColumnName(NewColumnName);
            description.AddText(ContractsPhrases.ColumnWord + (SubtotalInsideGroups ? ContractsPhrases.ByGroup : ContractsPhrases.OverAllRows));
            description.AddText(ContractsPhrases.UsingMode + EnumUtil.GetEnumDescription(Mode).ToLower() + ContractsPhrases.ForValuesIn);
            description.AddColumnName(TargetColumnName);
            description.AddText("column. The task will " +
                   (SubtotalInsideGroups ? "create subtotals for each of the following columns combinations:" : "create a total"));
            if (SubtotalInsideGroups)
            {
                // Each group column name becomes one bullet in the generated documentation.
                step.Items.Add(new List(ListType.Unordered, GroupColumns));
            }
        }
    }
}
