/*
 * Provides the action that appends expression-calculated columns, plus a small helper for naming a
 * column that is either new or already exists. AddColumnsTransformation holds a list of
 * name/expression pairs and a ColumnPositionRule. It validates the pairs, builds its description
 * from them, collects referenced parameter and column names, persists them to XML, and documents
 * each calculation. AddReplaceColumn holds a single column name and a new-or-existing flag, and
 * checks them against a calculated input dataset.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Transformations
{
    /// <summary> Calculates new column(s)</summary>
    [DisplayName("Calculate new column(s)")]
    [MiniHelp("Add one or more columns calculated as expressions.")]
    [ActionCategory("Transform", new[] { "Basic" })]
    [HelpTopic("addcolumn")]
    public class AddColumnsTransformation : ActionBase
    {
        // One input and one output. InsertPosition is assigned through its property so the rule's
        // Action back-reference points to this instance.
        public AddColumnsTransformation()
            : base(1, 1)
        {
            this.InsertPosition = new ColumnPositionRule();
            this.IsEdited = true;
        }

        // Starts with one blank pair, so a new action has a single calculation row to fill in.
        private NameExpressionPairCollection _columns = new NameExpressionPairCollection(new[] { new NameExpressionPair() });
        public NameExpressionPairCollection Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        private ColumnPositionRule _insertPosition;
        public ColumnPositionRule InsertPosition
        {
            get { return _insertPosition; }
            // The setter writes the back-reference onto the assigned rule, so a null value would
            // throw here.
            set
            {
                _insertPosition = value; 
                _insertPosition.Action = this;
            }
        }

        /// <summary> Validate the calculations are valid and the new column(s) are not names of existing
        /// columns in the dataset.</summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // An empty list adds the error, and the loop below then adds nothing more.
            if (!this.Columns.Any())
                res.Add("There are no calculations to perform");
            
            foreach (var column in this.Columns)
                ValidationUtil.ValidateColumnName(res, column.Name, ", for new column");
        }

        public override string Description
        {
            get
            {
                // Returns null while properties are invalid, so LongDisplayName falls back. With
                // four columns a and b first, it gives "Calculate a, b, and 2 other columns"; with
                // three, it ends in "another column".
                if (ArePropertiesValid)
                    if (Columns.Any())
                    {
                        string res = "Calculate ";
                        if (Columns.Count == 1)
                            res += ContractsUtil.ColumnName(Columns[0].Name) + " = " + Columns[0].Expression.Value;
                        else if (Columns.Count == 2)
                            res += ContractsUtil.ColumnName(Columns[0].Name) + " and " + ContractsUtil.ColumnName(Columns[1].Name);
                        else
                            res += ContractsUtil.ColumnName(Columns[0].Name) + ", " + ContractsUtil.ColumnName(Columns[1].Name) + ", and " + ((Columns.Count - 2 == 1) ? "another column" : (Columns.Count - 2).ToString() + " other columns");

                        return res;
                    }
                    else
                        return DisplayName + " which doesn't do anything (yet)";
                else
                    return null;
            }
        }

        public override void CollectParameterNames()
        { 
            Columns.CollectParameterNames(this.RefParameterNames);
        }

        // Records each new column's name and the column names referred to inside its expression.
        public override void CollectColumnNames()
        {
            foreach (var column in this.Columns)
            {
                CollectColumnNames(column.Name);
                column.Expression.CollectColumnNames(this.RefColumnNames);
            }
        }

        public override void ReadOverride(XElement data)
        {
            Columns.Read(data.Element("Columns"));
            // The InsertPosition element is optional; when it is absent, the rule created in the
            // constructor is kept.
            var positionElement = data.Element("InsertPosition");
            if(positionElement != null)
                InsertPosition.Read(positionElement); 
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(Columns.Save("Columns"));
            res.Add(InsertPosition.Save("InsertPosition"));
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Adds one or more columns to the input");
            // A two-column table with a header row, then one row per calculation; constant
            // expressions are flagged in the expression text.
            var table = new Documentation.Table(2);
            table.AddRow("Column", "As calculated by");
            foreach (var column in Columns)
                table.AddRow(new Paragraph(column.Name), new Paragraph(new ExpressionText(column.Expression.Value, column.Expression.Type == TypifiedExpressionType.Constant)));
            step.Items.Add(table);
        }
    }

    /// <summary> A base for classes that contain a dialog for renaming or creating a column.</summary>
    public class AddReplaceColumn
    {
        public AddReplaceColumn(ActionBase action) { Set_action(action); }

        private ActionBase _action;
        public ActionBase Action { get { return _action; } }
        void Set_action(ActionBase a) { _action = a; }

        private string _columnName = string.Empty;
        public string ColumnName { 
            get =>
                _columnName;
            set =>
                _columnName = value;
        }

        private bool _isNewColumn = true;
        public bool IsNewColumn { 
            get =>
                _isNewColumn;
            set =>
                _isNewColumn = value;
        }

        /// <summary>
        /// The required-name check always runs, but existence checks happen only once the input
        /// dataset is calculated. A new column must pass the name rules and must not already exist;
        /// a duplicate adds a DuplicateColumnError and stops. An existing column must be present in
        /// the dataset.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, MetaDataset metaDataset, string name)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, name, false);

            if (MetaDataset.IsCalculated(metaDataset))
            {
                if (IsNewColumn)
                {
                    ValidationUtil.ValidateColumnName(res, ColumnName, name);

                    if (ContractsUtil.ColumnExists(ColumnName, metaDataset.Dataset))
                    {
                        res.AddError(new DuplicateColumnError(ColumnName, null));
                        return;
                    }
                }
                else
                    ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, ColumnName, null);
            }
        }

        public void Read(XElement data)
        {
            // IsNewColumn defaults to true when the attribute is missing.
            IsNewColumn = XmlUtil.GetXAttributeBoolValue(data, "IsNewColumn", true);
            ColumnName = XmlUtil.GetXAttributeValue(data, "ColumnName", true, false);
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("ColumnName", ColumnName),
                new XAttribute("IsNewColumn", IsNewColumn));
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same Action reference.
        /// </summary>
        public AddReplaceColumn Clone()
        {
            return (AddReplaceColumn)this.MemberwiseClone();
        }
    }
}
