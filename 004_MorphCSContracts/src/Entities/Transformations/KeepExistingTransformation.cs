/*
 * Holds the settings for a step that compares ColumnName1 of its first input with ColumnName2 of a
 * second table. The second table is kept in two forms: a stored name and a resolved Table.
 * ReadOverride loads the name, and ReadReferences then resolves it through the project. The Table2
 * setter links that table's Output to SecondInput. Validation, description, persistence, cloning
 * and documentation all work from these same three settings.
 */
using System.ComponentModel;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Keep records only with values that exist in another table.
    /// </summary>
    [Tags(new[] { "Filters" })]
    [DisplayName("Keep matching")]
    [HelpTopic("keepexisting")]
    [MiniHelp("Keep only rows with values that exist in another table.")]
    public class KeepExistingTransformation : TransformationBase
    {
        // Column of the first input; validation checks it against FirstInput.Dataset.
        private string _columnName;
        // Column of the second table; validation checks it against Table2.Output.Dataset.
        private string _column2;
        // Stored second-table name, used while _table2 is null, for example between ReadOverride
        // and ReadReferences.
        private string _tableName2;
        private Table _table2;

        #region Constructor

        // Passes 2 and 1 to the base, where single-table steps such as LabelColumnsTransformation
        // pass 1 and 1. Empty strings keep the names non-null until they are set or read.
        public KeepExistingTransformation()
            : base(2, 1)
        {
			_columnName = string.Empty;
			_column2 = string.Empty;
            _tableName2 = string.Empty;
        }

        #endregion

        #region Properties

        public string ColumnName1
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        public string ColumnName2
        {
            get { return _column2; }
            set { _column2 = value; }
        }

        public Table Table2
        {
            get { return _table2; }
            set
            {
                // Linking a table overwrites the stored name, so TableName2 keeps that name if the
                // table is later cleared. Null clears SecondInput but leaves the last name in
                // place.
                _table2 = value;
                if (_table2 != null)
                {
                    SecondInput = _table2.Output;
                    TableName2 = _table2.Name;
                }
                else
                    SecondInput = null;
            }
        }

        public string TableName2
        {
            // Prefers the linked table's name, so a renamed table shows under its current name;
            // the stored value is only a fallback.
            get { return _table2 != null ? _table2.Name : _tableName2; }
            set { _tableName2 = value; }
        }

        public override Table SecondTable
        {
            get { return Table2; }
            set { Table2 = value; }
        }

        public override string SecondTableName
        {
            get { return TableName2; }
            set { TableName2 = value; }
        }

        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Compares by reference, so only a rename of this step's own second table updates the
            // stored name.
            if (table == SecondTable)
                TableName2 = newName;
        }

        #endregion

        #region Validation

        #region Overrides of TransformationBase

        protected override void ValidatePropertiesOverride(Project proj, Errors.ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName1, r.ia(-1102608010), false);
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName2, r.ia(-1102640076), false);

            // Column existence is checked only once the matching input is calculated; before that,
            // only the required-string checks run.
            if (IsFirstInputCalculated)
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName1, null);
            if (IsSecondInputCalculated)
                ValidationUtil.ValidateColumnExistence(res, Table2.Output.Dataset, ColumnName2, Table2.Name);
        }

        #endregion
        #endregion

        #region Overrides

        public override string Description
        {
            get
            {
                // A null Description means the settings failed validation. Otherwise the text
                // joins both column names and the second table's name.
                if (!ArePropertiesValid)
                    return null;
                return r.ia(-1102640105) + ContractsUtil.ColumnName(ColumnName1) + r.ia(-1102642504) + ContractsUtil.ColumnName(ColumnName2) + r.ia(-1102588183) + ContractsUtil.TableName(TableName2);
            }
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(new[] { ColumnName1, ColumnName2 });
        }

        public override void ReadOverride(XElement data)
        {
            ColumnName1 = XmlUtil.GetXAttributeValue(data, r.ia(-1102640057), true);
            ColumnName2 = XmlUtil.GetXAttributeValue(data, r.ia(-1102640047), true);
            // Only the name is read here; the Table2 link is made later in ReadReferences.
            TableName2 = XmlUtil.GetXAttributeValue(data, r.ia(-1102639709), true);
        }

        public override void ReadReferences(XElement data, Project proj)
        {
            // Depends on TableName2 already holding the saved key, so ReadOverride must run first.
            Table2 = proj.ModelObjects.FindTableByKey(TableName2);
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            // Uses the same keys as ReadOverride; empty values are not written at all.
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102640057), ColumnName1);
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102640047), ColumnName2);
            XmlUtil.AddStringAttributeIfNotEmpty(res, r.ia(-1102639709), TableName2);
            return res;
        }

        public override TransformationBase Clone()
        {
            // Table2 is assigned after TableName2. A linked table's setter then rewrites the name
            // and SecondInput, while a null table leaves the copied stored name. The table is
            // shared by reference, not copied.
            return new KeepExistingTransformation
                       {
                           ColumnName1 = ColumnName1,
                           ColumnName2 = ColumnName2,
                           TableName2 = TableName2,
                           Table2 = Table2,
                       };
        }

        public override void GenerateDocumentation(Step step)
        {
            var description = step.Description;
            // Text pieces alternate with the first column, the second table's name and the second
            // column, in that order.
            description.AddText(r.ia(-1102639684));
            description.AddColumnName(ColumnName1);
            description.AddText(r.ia(-1102642550));
            description.AddColumnName(TableName2);
            description.AddText(r.ia(-1102639674));
            description.AddColumnName(ColumnName2);
            description.AddText(r.ia(-1102639659));
        }

        #endregion
    }
}
