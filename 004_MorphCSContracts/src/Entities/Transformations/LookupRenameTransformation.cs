/*
 * Holds the settings for a step that renames columns by means of a lookup table, where
 * OldColumnName and NewColumnName name two columns of that table. The lookup table is kept both as
 * a stored name and as a resolved Table. ReadOverride loads the name, ReadReferences resolves it
 * through the project, and the LookupTable setter links the table's Output to SecondInput.
 * Validation requires both names, rejects equal ones, and checks that both exist in the lookup
 * table once it is calculated.
 */
using System.Xml.Linq;
using System.ComponentModel;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Renames columns based on a lookup table.
    /// </summary>
    [MiniHelp("Rename multiple columns using a lookup table.")]
    [DisplayName("Rename columns with lookup")]
    [Tags(new[] { "Advanced" })]
    [HelpTopic("lookuprename")]
    public class LookupRenameTransformation : TransformationBase
    {
        // Column of the lookup table; validated against LookupTable.Output.Dataset, not against
        // the first input.
        private string _oldColumnName;
        private string _newColumnName;
        // Stored lookup-table name, used while _lookupTable is null.
        private string _lookupTableName;
        private Table _lookupTable;

        #region Constructor

        // Same two-table base setup as KeepExistingTransformation. Because both column fields
        // start empty, the equality check in validation compares two empty strings until they are
        // set.
        public LookupRenameTransformation()
            : base(2, 1)
        {
			_oldColumnName = string.Empty;
			_newColumnName = string.Empty;
            _lookupTableName = string.Empty;
        }

        #endregion

        #region Properties

        public string OldColumnName
        {
            get { return _oldColumnName; }
            set { _oldColumnName = value; }
        }

        public string NewColumnName
        {
            get { return _newColumnName; }
            set { _newColumnName = value; }
        }

        public Table LookupTable
        {
            get { return _lookupTable; }
            set
            {
                // Linking a table copies its name into the stored field. Null clears SecondInput
                // but keeps that name.
                _lookupTable = value;
                if (_lookupTable != null)
                {
                    SecondInput = _lookupTable.Output;
                    LookupTableName = _lookupTable.Name;
                }
                else
                    SecondInput = null;
            }
        }

        public string LookupTableName
        {
            // The linked table's name wins over the stored one, so renames show up without a
            // separate update.
            get { return _lookupTable != null ? _lookupTable.Name : _lookupTableName; }
            set { _lookupTableName = value; }
        }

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

        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Compares by reference against the current lookup table; renames of any other table
            // are ignored.
            if (table == SecondTable)
                LookupTableName = newName;
        }

        #endregion

        #region Validation

        #region Overrides of TransformationBase

        protected override void ValidatePropertiesOverride(Project proj, Errors.ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, OldColumnName, r.ia(-1102642245), false);
            ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, r.ia(-1102642273), false);

            // This is ordinal equality. Name and Name add an error, while Name and name do not.
            // Two empty values also match here, on top of the required-field errors.
            if (OldColumnName == NewColumnName)
                res.AddError(new Errors.Error(r.ia(-1102642189)));

            // Both columns are looked up in the lookup table's dataset; the first input is not
            // checked here.
            if (IsSecondInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, OldColumnName, LookupTable.Name);
                ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, NewColumnName, LookupTable.Name);
            }
        }

        #endregion
        #endregion

        #region Overrides

        public override string Description
        {
            get
            {
                // Returns null for invalid settings; otherwise only the lookup table's name goes
                // into the text.
                if (!ArePropertiesValid)
                    return null;
                return r.ia(-1102642369) + ContractsUtil.TableName(LookupTableName);
            }
        }

        public override void CollectColumnNames()
        {
            // Both lookup-table columns are reported through the base overload.
            CollectColumnNames(new[] { OldColumnName, NewColumnName });
        }

        public override void ReadOverride(XElement data)
        {
            OldColumnName = XmlUtil.GetXAttributeValue(data, r.ia(-1102642413), true);
            NewColumnName = XmlUtil.GetXAttributeValue(data, r.ia(-1102642321), true);
            // Only the name is read; LookupTable is resolved afterwards by ReadReferences.
            LookupTableName = XmlUtil.GetXAttributeValue(data, r.ia(-1102642309), true);
        }

        public override void ReadReferences(XElement data, Project proj)
        {
            // Needs LookupTableName from ReadOverride. A found table then rewrites the name and
            // sets SecondInput through the setter.
            LookupTable = proj.ModelObjects.FindTableByKey(LookupTableName);
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            // Keys match those in ReadOverride; empty names are not written.
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102642413), OldColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102642321), NewColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102642309), LookupTableName);
            return res;
        }

        public override TransformationBase Clone()
        {
            // LookupTable is set before LookupTableName, so the copied stored name replaces the
            // one the setter wrote. With a linked table, the getter still returns the table's own
            // name. The table is shared by reference.
            return new LookupRenameTransformation
                       {
                           OldColumnName = OldColumnName,
                           NewColumnName = NewColumnName,
                           LookupTable = LookupTable,
                           LookupTableName = LookupTableName
                       };
        }

        public override void GenerateDocumentation(Step step)
        {
            var description = step.Description;
            description.AddText(r.ia(-1102642369));
            // Uses LookupTableName, so a stored name is used when no table is resolved.
            description.AddTableName(LookupTableName, true);
            // The remaining text places the old and then the new column name.
            description.AddText(r.ia(-1102642351));
            description.AddColumnName(OldColumnName);
            description.AddText(r.ia(-1102643060));
            description.AddColumnName(NewColumnName);
            description.AddText(r.ia(-1102609413));
        }

        #endregion
    }
}
