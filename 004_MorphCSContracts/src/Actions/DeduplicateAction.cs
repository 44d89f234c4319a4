/*
 * Holds the settings of an action that removes duplicate rows, comparing either all columns or a
 * chosen set. CompareAllColumns picks the mode and ColumnNames holds the chosen set, which is
 * validated, read, saved and documented only when the flag is false. The two constructors start in
 * opposite modes: the parameterless one compares all columns and marks the action as edited, the
 * other takes a given column list.
 */
namespace Morph.CSContracts.Actions
{
    using Attributes;
    using Capabilities;
    using Errors;
    using System.Linq;
    using System.Xml.Linq;
    using DataConnectors;
    using Util;
    using Documentation;

    [DisplayName("Deduplicate rows")]
    [HelpTopic("deduplicate")]
    [MiniHelp("Remove duplicate rows in entire table based on all or selected columns.")]
    [ActionCategory("Transform", new[] { "Filters" })]
    [ActionCapability(ActionCapability.FilterData)]
    [ActionCapability(ActionCapability.CleanseData)]
    public class DeduplicateAction : ActionBase
    {
        // A freshly created action is ready to use as is, so it starts comparing all columns and
        // is already marked edited.
        public DeduplicateAction() : base(1, 1)
        {
            this.CompareAllColumns = true;
            this.ColumnNames = new StringCollection();
            this.IsEdited = true;
        }

        // Stores the passed collection itself, so later changes to that collection are seen by
        // this action.
        public DeduplicateAction(StringCollection columns) : base(1, 1)
        {
            this.CompareAllColumns = false;
            this.ColumnNames = columns;
        }
        
        private bool compareAllColumns;

        public bool CompareAllColumns
        {
            get => this.compareAllColumns;
            set => this.compareAllColumns = value;
        }

        private StringCollection columnNames;

        public StringCollection ColumnNames
        {
            get => this.columnNames;
            set => this.columnNames = value;
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            if (!this.CompareAllColumns)
            {
                // Selecting columns while leaving the list empty is reported as an error.
                if (!this.ColumnNames.Any<string>())
                {
                    res.Add(GenUtil.RefLCName(14768336L));
                }
                // Column existence is checked only after the first input's dataset has been
                // calculated.
                if (this.IsFirstInputCalculated)
                {
                    ValidationUtil.ValidateColumnsExistence(res, this.FirstInput.Dataset, this.ColumnNames);
                }
            }
        }

        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    if (!this.CompareAllColumns)
                    {
                        // Reports the number of chosen columns, for example a quantity of 2 when
                        // two columns are selected.
                        return $"{GenUtil.RefLCName(14776243L)}{ContractsUtil.QuantityString(this.ColumnNames.Count, GenUtil.RefLCName(14768412L))}";
                    }
                    return GenUtil.RefLCName(14776214L);
                }
                else
                {
                    return null;
                }
            }
        }

        public override void CollectColumnNames()
        {
            // Collects the list in both modes, unlike the cross merge action, which skips it when
            // all columns are used.
            this.CollectColumnNames(this.ColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            // A missing attribute means all columns are compared.
            this.CompareAllColumns = data.GetXAttributeBoolValue(GenUtil.RefLCName(14776260L), true);
            // The list element may be absent even in selection mode; then ColumnNames keeps its
            // current contents, which is an empty list for an action built by the parameterless
            // constructor.
            if (!this.CompareAllColumns && data.Element(GenUtil.RefLCName(14768621L)) != null)
            {
                this.ColumnNames.Read(data.Element(GenUtil.RefLCName(14768621L)));
            }
        }

        public override XElement Save(string name)
        {
            XElement xelement = base.Save(name);
            xelement.Add(XmlUtil.CreateAttribute(GenUtil.RefLCName(14776260L), this.CompareAllColumns));
            if (!this.CompareAllColumns)
            {
                // Written only in selection mode, mirroring ReadOverride.
                xelement.Add(this.ColumnNames.Save(GenUtil.RefLCName(14768621L)));
            }
            return xelement;
        }

        public override ActionBase Clone()
        {
            DeduplicateAction deduplicateAction = this.Clone<DeduplicateAction>();
            deduplicateAction.CompareAllColumns = this.CompareAllColumns;
            deduplicateAction.ColumnNames = this.ColumnNames.Clone();
            return deduplicateAction;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // One of two texts follows the shared opening depending on the mode; the column list
            // is added below only in selection mode.
            step.Description.AddText($"{GenUtil.RefLCName(14776284L)}{(this.CompareAllColumns ? GenUtil.RefLCName(14770519L) : GenUtil.RefLCName(14747668L))}");
            if (!this.CompareAllColumns)
            {
                step.Items.Add(new Morph.CSContracts.Documentation.List(ListType.Unordered, this.ColumnNames.ToColumnNames()));
            }
        }
    }
}
