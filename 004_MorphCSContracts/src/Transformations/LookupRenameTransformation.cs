/*
 * Defines a two-input action that renames many columns at once, taking the old and new names from
 * two columns of a separately chosen lookup table. The lookup table is held both as a live Table
 * reference and as a stored name, so the action can still show and document the table while the
 * reference is not set. Assigning LookupTable also wires the table's output in as the second
 * input, and the ActionBase second-table members forward to the same pair. Validation,
 * description, XML read/save and generated documentation all work from the same two column-name
 * properties.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    [HelpTopic("lookuprename"), DisplayName("Rename columns with lookup")]
    [ActionCategory("Transform", "Advanced"), MiniHelp("Rename multiple columns using a lookup table.")]
    public class LookupRenameTransformation : ActionBase
    {
        /// <summary>
        /// Names the lookup-table column that holds the current column names; it is not a column of
        /// the first input.
        /// </summary>
        private string oldColumnName = string.Empty;
        /// <summary>
        /// Names the lookup-table column that holds the names to rename to.
        /// </summary>
        private string newColumnName = string.Empty;
        private Table lookupTable;
        /// <summary>
        /// Keeps the last known name of the lookup table, used by LookupTableName whenever no Table
        /// object is attached.
        /// </summary>
        private string lookupTableName = string.Empty;

        public LookupRenameTransformation() : base(2, 1) { }

        public string OldColumnName
        {
            get { return oldColumnName; }
            set { oldColumnName = value; }
        }

        public string NewColumnName
        {
            get { return newColumnName; }
            set { newColumnName = value; }
        }

        public Table LookupTable
        {
            get { return lookupTable; }
            // Attaching a table feeds its Output in as the second input and copies its name.
            // Detaching only clears the input, so the copied name survives and still shows in
            // descriptions and documentation.
            set
            {
                lookupTable = value;
                
                if (lookupTable != null)
                {
                    SecondInput = lookupTable.Output;
                    LookupTableName = lookupTable.Name;
                }
                else SecondInput = null;
            }
        }

        public string LookupTableName
        {
            // A live table's name always wins, so setting the stored name while a table is
            // attached has no visible effect until the table is detached.
            get { if (lookupTable != null) return lookupTable.Name; else return lookupTableName; }
            set { lookupTableName = value; }
        }

        #region ActionBase members
        public override Table SecondTable
        {
            get { return LookupTable; }
            set { LookupTable = value; }
        }

        public override string SecondTableName
        {
            get { return LookupTableName; }
            set { LookupTableName = value; }
        }

        public override string SecondTablePropertyName
        {
            // Must match the name of the LookupTable property exactly, so renaming that property
            // means updating this string too.
            get { return "LookupTable"; }
        }

        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Compares by reference, so only the table this action actually points to is renamed.
            // The stored copy is updated so the new name survives a later detach.
            if (table == SecondTable) LookupTableName = newName;
        }

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, OldColumnName, "OldColumnName");
            ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, "NewColumnName");
            // With both names left empty they compare equal, so this error is added alongside the
            // two required-property errors.
            if (OldColumnName == NewColumnName) res.AddError(new Error("Old and new column names must not be the same"));
            // Both columns are checked against the lookup table's output, and only once that input
            // has been calculated; before that, column existence is not checked.
            if (IsSecondInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, OldColumnName, LookupTable.Name);
                ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, NewColumnName, LookupTable.Name);
            }
        }

        public override string Description
        {
            get
            {
                // Returns null instead of a partial sentence while any property is invalid.
                if (!ArePropertiesValid) return null;
                return "Lookup old column names from table " + ContractsUtil.TableName(LookupTableName);
            }
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(new string[] { OldColumnName, NewColumnName });
        }

        /// <summary>
        /// Reads only the two column names; nothing here restores the lookup table or its name.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            OldColumnName = data.GetXAttributeValue("oldColumnName", true);
            NewColumnName = data.GetXAttributeValue("newColumnName", true);
        }

        public override XElement Save(string name)
        {
            XElement saveElement = base.Save(name);
            // An empty name writes no attribute at all, so an unset property leaves no trace in
            // the saved element.
            saveElement.AddStringAttributeIfNotEmpty("oldColumnName", OldColumnName, false);
            saveElement.AddStringAttributeIfNotEmpty("newColumnName", NewColumnName, false);
            return saveElement;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // Writes, for example, "Lookup old column names from table Map and rename columns Old
            // to New." for table Map and columns Old and New.
            Paragraph p = step.Description;
            p.AddText("Lookup old column names from table ");
            // Uses LookupTableName, so a stored name is used when no table is attached.
            p.AddTableName(LookupTableName);
            p.AddText(" and rename columns ");
            p.AddColumnName(OldColumnName);
            p.AddText(" to ");
            p.AddColumnName(NewColumnName);
            p.AddText(".");
        }
        #endregion
    }
}
