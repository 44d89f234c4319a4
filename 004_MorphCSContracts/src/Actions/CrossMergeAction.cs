/*
 * Holds the settings of an action that joins every row of its input with every row of a second
 * table, optionally keeping only chosen columns of that table. The second table is held both as a
 * live Table reference and as a stored name, and setting the reference also sets the second input
 * and the name. Columns only matter when MergeAllColumns is false; only then are they validated,
 * collected, read and saved. Renames of the second table are passed in through
 * HandleSecondTableRename.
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

    [DisplayName("Cross merge")]
    [HelpTopic("crossmerge")]
    [MiniHelp("Create a table with all possible combinations (i.e. Cartesian product) of rows in two tables.")]
    [ActionCategory("Transform", new[] { "Advanced" })]
    [ActionCapability(ActionCapability.MergeData)]
    public class CrossMergeAction : ActionBase
    {
        private Table secondTable;
        private string secondTableName = string.Empty;
        // Defaults to true, and ReadOverride also falls back to true, so an action with no saved
        // attribute merges all columns.
        private bool mergeAllColumns = true;
        private StringCollection columns = new StringCollection();

        public CrossMergeAction() : base(2, 1) {}

        public bool MergeAllColumns
        {
            get => this.mergeAllColumns;
            set => this.mergeAllColumns = value;
        }

        public StringCollection Columns
        {
            get => this.columns;
            set => this.columns = value;
        }

        // Setting a table makes its Output the second input and records its name; setting null
        // clears the second input but keeps the last stored name.
        public override Table SecondTable
        {
            get => this.secondTable;
            set
            {
                this.secondTable = value;
                if (this.secondTable != null)
                {
                    this.SecondInput = this.secondTable.Output;
                    this.SecondTableName = this.secondTable.Name;
                    return;
                }
                this.SecondInput = null;
            }
        }

        public override string SecondTableName
        {
            get
            {
                // The live table's name wins, so the stored name is only returned once no table is
                // attached.
                if (this.secondTable != null)
                {
                    return this.secondTable.Name;
                }
                return this.secondTableName;
            }
            set => this.secondTableName = value;
        }

        // Updates the stored name only when the renamed table is the one attached, keeping the
        // fallback name current for when the reference is later cleared.
        public override void HandleSecondTableRename(Table table, string newName)
        {
            if (table == this.SecondTable)
            {
                this.SecondTableName = newName;
            }
        }

        public override void InitializeProperties(Table table)
        {
            base.InitializeProperties(table);
            // The action counts as edited only with a second table attached and either all columns
            // merged or at least one column chosen.
            this.IsEdited = (this.SecondTable != null && (this.MergeAllColumns || !this.Columns.IsListNullOrEmpty()));
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            if (!this.MergeAllColumns)
            {
                // Choosing columns but leaving the list empty is reported as an error.
                if (this.Columns.IsListNullOrEmpty())
                {
                    res.Add(GenUtil.RefLCName(14768336L));
                }
                // Chosen columns are checked against the second table's dataset, not the first
                // input, and only after that dataset has been calculated.
                if (this.IsSecondInputCalculated)
                {
                    ValidationUtil.ValidateColumnsExistence(res, this.SecondInput.Dataset, this.Columns);
                }
            }
        }

        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    // The summary names only the second table, not the column selection.
                    return $"{GenUtil.RefLCName(14776038L)}{ContractsUtil.TableName(this.SecondTableName)}";
                }
                else
                {
                    return null;
                }
            }
        }

        public override void CollectColumnNames()
        {
            // In merge-all mode no column names are collected, even if Columns still holds
            // entries.
            if (!this.MergeAllColumns)
            {
                this.CollectColumnNames(this.Columns);
            }
        }

        public override void ReadOverride(XElement data)
        {
            this.MergeAllColumns = data.GetXAttributeBoolValue(GenUtil.RefLCName(14776063L), true);
            // The column list is read only in selection mode; otherwise Columns keeps whatever it
            // held before.
            if (!this.MergeAllColumns)
            {
                this.Columns.Read(data.Element(GenUtil.RefLCName(14763074L)));
            }
        }

        public override XElement Save(string name)
        {
            XElement xelement = base.Save(name);
            xelement.Add(XmlUtil.CreateAttribute(GenUtil.RefLCName(14776063L), this.MergeAllColumns));
            // The list is saved only in selection mode, so a list kept while merge-all is on does
            // not survive a save and reload.
            if (!this.MergeAllColumns)
            {
                xelement.Add(this.Columns.Save(GenUtil.RefLCName(14763074L)));
            }
            return xelement;
        }

        public override ActionBase Clone()
        {
            CrossMergeAction crossMergeAction = this.Clone<CrossMergeAction>();
            crossMergeAction.MergeAllColumns = this.MergeAllColumns;
            // The copy gets the result of Columns.Clone() rather than the same collection
            // reference.
            crossMergeAction.Columns = this.Columns.Clone();
            return crossMergeAction;
        }

        public override void GenerateDocumentation(Documentation.Step step, Documentation.Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText(GenUtil.RefLCName(14776021L));
            step.Description.AddTableName(this.SecondTableName, true);
            step.Description.AddText(GenUtil.RefLCName(14763319L));
            // The selected columns are listed only when a selection is in use.
            if (!this.MergeAllColumns && this.Columns.Any<string>())
            {
                step.AddParagraph(GenUtil.RefLCName(14776164L));
                step.Items.Add(new Morph.CSContracts.Documentation.List(Documentation.ListType.Unordered, this.Columns.ToColumnNames()));
                return;
            }
            // Reached both in merge-all mode and when selection mode has an empty list, so both
            // get the same closing text.
            step.Description.AddText(GenUtil.RefLCName(14776153L));
        }
    }
}
