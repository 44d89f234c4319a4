/*
 * Configures a step that compares its table with a second table, keeping a link to that table and
 * its name. Setting OtherTable connects the second input to that table's output and copies its
 * name. The SecondTable and SecondTableName overrides forward to these properties. Description and
 * ImageNameSuffix depend on validation and output state, and the documentation ends with a list of
 * four column names.
 */
using System.Collections.Generic;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Compare tables")]
    [ActionCategory("Transform", new string[] { "Advanced" })]
    [MiniHelp("Find the differences with another table.")]
    [HelpTopic("compare")]
    [ActionCapability(ActionCapability.CompareTables)]
    public class CompareTablesAction : ActionBase
    {
        private Table otherTable;

        // Fallback name used while no Table object is linked.
        private string tableName = string.Empty;
                
        // Constructors
        public CompareTablesAction()
            : base(2, 1)
        {
        }
     
        public Table OtherTable
        {
            get { return this.otherTable; }
            // Clearing the table also clears SecondInput but keeps tableName, so TableName still
            // returns the last linked table's name.
            set
            {
                this.otherTable = value;
                if (this.otherTable != null)
                {
                    this.SecondInput = this.otherTable.Output;
                    this.TableName = this.otherTable.Name;
                }
                else
                    this.SecondInput = null;
            }
        }

        public string TableName
        {
            // A linked table's current Name takes precedence over the stored field.
            get { return this.otherTable != null ? this.otherTable.Name : this.tableName; }
            set { this.tableName = value; }
        }        

        public override Table SecondTable
        {
            get { return OtherTable; }
            set { OtherTable = value; }
        }

        public override string SecondTableName
        {
            get { return TableName; }
            set { TableName = value; }
        }

        public override string SecondTablePropertyName { get { return dw.alr(14768225); } }

        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Reference equality means only a rename of the exact linked instance updates the
            // stored name, which keeps the fallback current if the link is cleared later.
            if (ReferenceEquals(table, SecondTable))
                TableName = newName;
        }

        public override string ImageNameSuffix
        {
            get
            {
                // A non-empty first output dataset and an empty one give different suffixes; the
                // base suffix applies while the output is invalid.
                if (this.IsOutputValid)
                {
                    if (!this.FirstOutput.Dataset.IsEmpty)
                        return dw.alr(14771965);
                    return dw.alr(14771916);
                }
                return base.ImageNameSuffix;
            }            
        }

        public override void InitializeProperties(Table table)
        {
            base.InitializeProperties(table);            
            // The step counts as edited only when a second table is already set.
            this.IsEdited = this.SecondTable != null;
        }

        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                    return dw.alr(14771928) + ContractsUtil.TableName(this.TableName);
                return null;
            }
        }

        public override ActionBase Clone()
        {
            return this.Clone<CompareTablesAction>();            
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {            
            step.Description.AddText(dw.alr(14772012), null);
            step.Description.AddTableName(this.TableName, true);            
            step.Description.AddText(dw.alr(14771992), null);
            step.Items.Add(new List(ListType.Unordered, new List<string> { 
                       ContractsUtil.ColumnName(dw.alr(14772213)), 
                       ContractsUtil.ColumnName(dw.alr(14769715)), 
                       ContractsUtil.ColumnName(dw.alr(14772163)), 
                       ContractsUtil.ColumnName(dw.alr(14772180)) }));
        }
    }
}
