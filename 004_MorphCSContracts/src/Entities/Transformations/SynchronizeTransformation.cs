/*
 * Defines a step with two inputs and one output whose second input is the output of another table,
 * so the step depends on that table being calculated. The link is kept in two forms: a live table
 * reference in OtherTable, and a name in TableName that is used while no reference is set and when
 * saving. Loading is two-phase: ReadOverride restores only the name, and ReadReferences later
 * resolves it to a table through the project. The base class's SecondTable and SecondTableName
 * route to these two properties.
 */
using System.ComponentModel;
using Morph.FSContracts;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using System.Diagnostics.Contracts;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    [DisplayName("Synchronize")]
    [HelpTopic("synchronize")]
    [Tags(new[] { "Workflow" })]
    [MiniHelp("Wait until another table is calculated.")]
    public class SynchronizeTransformation : TransformationBase
    {
        // Two input slots and one output; OtherTable fills the second slot. The name starts empty
        // rather than null.
        public SynchronizeTransformation()
            : base(2, 1)
        {
            this.tableName = string.Empty;
        }

        private Table otherTable;

        public Table OtherTable
        {
            get { return otherTable; }
            // Setting null clears the second input but keeps the stored name, so it can still be
            // shown and saved; a table copies both its output and its name.
            set
            {
                otherTable = value;
                if (otherTable == null)
                    this.SecondInput = null;
                else
                {
                    // The SecondInput setter checks that InputCount is at least 2, which this
                    // constructor guarantees.
                    this.SecondInput = otherTable.Output;
                    this.TableName = otherTable.Name;
                }
            }
        }

        private string tableName;

        public string TableName
        {
            // The linked table's current name wins, so a rename shows up here without updating the
            // field; the stored name is used only while no table is linked, e.g. between
            // ReadOverride and ReadReferences.
            get
            {
                if (otherTable == null)
                    return tableName;
                else
                    return otherTable.Name;
            }
            set { tableName = value; }
        }

        public override Table SecondTable
        {
            get { return this.OtherTable; }
            set { this.OtherTable = value; }
        }

        public override string SecondTableName
        {
            get { return this.TableName; }
            set { this.TableName = value; }
        }

        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Reference comparison, so renaming any other table leaves the name untouched.
            if (table == this.SecondTable)
                this.TableName = newName;
        }

        public override void InitializeProperties(Project proj, Table table)
        {
            base.InitializeProperties(proj, table);
            // The base method links a second table only when the project has exactly two tables;
            // the step counts as edited only if that happened.
            this.IsEdited = this.SecondTable != null;
        }

        public override string Description
        {
            get
            {
                if (!this.ArePropertiesValid)
                    return null;
                return "Wait until " + ContractsUtil.TableName(TableName);
            }
        }

        public override void ReadOverride(XElement data)
        {
            TableName = XmlUtil.GetXAttributeValue(data, "TableName", true);
        }

        public override void ReadReferences(XElement data, Project proj)
        {
            // A null lookup result clears the second input and keeps the name read from XML.
            OtherTable = proj.ModelObjects.FindTableByKey(TableName);
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(result, "TableName", TableName);
            return result;
        }

        public override TransformationBase Clone()
        {
            // OtherTable is assigned first and also sets the name; the following TableName
            // assignment still copies the stored name when no table is linked.
            return new SynchronizeTransformation()
            {
                OtherTable = OtherTable,
                TableName = TableName
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("This step pauses execution until ");
            step.Description.AddTableName(TableName, true);
            step.Description.AddText(" is calculated. This is needed if the calculation is executed in parallel, i.e. there is more than one thread of calculation. In that case this step avoids the situation where the sampling of dataset would produce inconsistent results.");
        }
    }
}
