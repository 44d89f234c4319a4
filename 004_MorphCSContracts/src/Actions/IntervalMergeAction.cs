/*
 * Holds and checks the settings of a merge step between two inputs: a match column in the first
 * input, lower and upper boundary columns and a list of columns to take from the second input,
 * plus optional direct column pairs. The second input is set through SecondTable, which keeps
 * SecondInput and the stored table name in step with the linked table. InitializeProperties can
 * pre-fill the pairs only once a second table is linked. Validation, column collection,
 * persistence and documentation use the pairs only when AddDirectMatchingConditions is on, and
 * ReadOverride and Save use the same keys.
 */
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Interval merge")]
    [HelpTopic("intervalmerge")]
    [MiniHelp("Merge two tables based on whether values in one table are within boundaries defined by two columns in another table.")]
    [ActionCategory("Transform", "Advanced")]
    [ActionCapability(ActionCapability.MergeData)]
    public class IntervalMergeAction : ActionBase, IActionWithInitializableColumn
    {
        /// <summary>
        /// Linked second table; while it is set, the SecondTableName getter reads the name from it
        /// instead of from _secondTableName.
        /// </summary>
        private Table _secondTable;
        /// <summary>
        /// Name returned by SecondTableName whenever SecondTable is null.
        /// </summary>
        private string _secondTableName = string.Empty;

        public IntervalMergeAction()
            : base(2, 1)
        {
        }

        private string _matchColumnName = string.Empty;
        public string MatchColumnName
        {
            get { return _matchColumnName; }
            set { _matchColumnName = value; }
        }

        private string _lowerBoundaryColumnName = string.Empty;
        public string LowerBoundaryColumnName
        {
            get { return _lowerBoundaryColumnName; }
            set { _lowerBoundaryColumnName = value; }
        }

        private string _upperBoundaryColumnName = string.Empty;
        public string UpperBoundaryColumnName
        {
            get { return _upperBoundaryColumnName; }
            set { _upperBoundaryColumnName = value; }
        }

        /// <summary>
        /// When false, MatchingColumns is ignored by validation, column collection, persistence and
        /// documentation, though Clone still copies it.
        /// </summary>
        private bool _addDirectMatchingConditions;
        public bool AddDirectMatchingConditions
        {
            get { return _addDirectMatchingConditions; }
            set { _addDirectMatchingConditions = value; }
        }

        private MatchingColumnCollection _matchingColumns = new MatchingColumnCollection();
        public MatchingColumnCollection MatchingColumns
        {
            get { return _matchingColumns; }
            set { _matchingColumns = value; }
        }

        /// <summary>
        /// Columns taken from the second input; validation requires at least one entry, each
        /// non-empty, with no duplicates.
        /// </summary>
        private StringCollection _columns = new StringCollection();
        public StringCollection Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        public override Table SecondTable
        {
            get
            {
                return _secondTable;
            }
            // Setting a table also pushes its Output into SecondInput and stores its current name,
            // so the name survives if the link is later cleared; setting null clears SecondInput
            // but keeps the last stored name.
            set
            {
                _secondTable = value;
                if (_secondTable != null)
                {
                    SecondInput = _secondTable.Output;
                    SecondTableName = _secondTable.Name;
                }
                else
                {
                    SecondInput = null;
                }
            }
        }

        public override string SecondTableName
        {
            // A linked table's live Name wins, so a rename shows up here even before
            // HandleSecondTableRename runs.
            get
            {
                if (_secondTable != null)
                    return _secondTable.Name;
                else
                    return _secondTableName;
            }
            set
            {
                _secondTableName = value;
            }
        }

        /// <summary>
        /// Updates the stored name only when the renamed table is the linked one; renames of other
        /// tables are ignored.
        /// </summary>
        public override void HandleSecondTableRename(Table table, string newName)
        {
            if (table == SecondTable)
                SecondTableName = newName;
        }

        public override void InitializeProperties(Table table)
        {
            // The base call runs first; then, if a second table is linked, the direct pairs are
            // rebuilt from FirstInput and that table's output, replacing any existing pairs. With
            // no second table the pairs stay as they were.
            base.InitializeProperties(table);
            if (SecondTable != null)
            {
                this.MatchingColumns = MorphUtil.InitializeMatchingColumns(FirstInput, SecondTable.Output);
            }
        }

        /// <summary>
        /// Fills the match column only when it is null or empty, so an existing choice is never
        /// overwritten.
        /// </summary>
        public void InitializeColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(MatchColumnName))
                MatchColumnName = columnName;
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, MatchColumnName, dw.alr(14810625));
            ValidationUtil.ValidateRequiredStringProperty(res, LowerBoundaryColumnName, dw.alr(14810644));
            ValidationUtil.ValidateRequiredStringProperty(res, UpperBoundaryColumnName, dw.alr(14810736));
            // Two empty names also compare equal, so with both boundaries unset this error is
            // added on top of the two required-field errors.
            if (LowerBoundaryColumnName == UpperBoundaryColumnName)
                res.AddError(new Error(dw.alr(14810700)));
            
            // An empty list gets its own error here; the loop below then has nothing to check.
            if (CollectionUtil.IsListNullOrEmpty(Columns))
                res.Add(dw.alr(14776456));

            foreach (var column in Columns)
                ValidationUtil.ValidateRequiredStringProperty(res, column, dw.alr(14769715));
            ValidationUtil.ValidateDuplicateNames(res, Columns, dw.alr(14770500));

            // Pairs are checked against both inputs only when direct matching is switched on.
            if (AddDirectMatchingConditions)
                MatchingColumns.ValidateProperties(res, FirstInput, SecondInput, dw.alr(14810783));

            // Existence checks run only for inputs whose datasets are calculated: the match column
            // against the first input, the boundary and output columns against the second.
            if (IsFirstInputCalculated)
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, MatchColumnName);
            if (IsSecondInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, SecondInput.Dataset, LowerBoundaryColumnName);
                ValidationUtil.ValidateColumnExistence(res, SecondInput.Dataset, UpperBoundaryColumnName);
                ValidationUtil.ValidateColumnsExistence(res, SecondInput.Dataset, Columns);
            }
        }
        public override string Description
        {
            get
            {
                // Returns null while properties are invalid; otherwise the text names the columns,
                // the second table and the match column, and an empty Columns list gives the
                // display name with a suffix.
                if (ArePropertiesValid)
                {
                    if (Columns.Any())
                        return $"{dw.alr(14810866)}{ContractsUtil.ColumnNames(Columns)}{dw.alr(14774999)}{ContractsUtil.TableName(SecondTableName)}{dw.alr(14810816)}{ContractsUtil.ColumnName(MatchColumnName)}";
                    else
                        return DisplayName + dw.alr(14763108);
                }
                return null;
            }
        }

        public override void CollectColumnNames()
        {
            // The three single columns are always collected, pair names from both sides only when
            // direct matching is on, and Columns last.
            CollectColumnNames(new[] { MatchColumnName, LowerBoundaryColumnName, UpperBoundaryColumnName });
            if (AddDirectMatchingConditions)
            {
                CollectColumnNames(MatchingColumns.Select(x => x.Name1));
                CollectColumnNames(MatchingColumns.Select(x => x.Name2));
            }
            CollectColumnNames(Columns);
        }

        public override void ReadOverride(XElement data)
        {
            MatchColumnName = XmlUtil.GetXAttributeValue(data, dw.alr(14810912));
            LowerBoundaryColumnName = XmlUtil.GetXAttributeValue(data,dw.alr(14810934));
            UpperBoundaryColumnName = XmlUtil.GetXAttributeValue(data, dw.alr(14810900));
            // A missing flag attribute reads as false, and then the pair element is not read at
            // all, so MatchingColumns keeps whatever it held before. The Columns element is read
            // every time.
            AddDirectMatchingConditions = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14810994), false);
            if (AddDirectMatchingConditions)
                MatchingColumns.Read(data.Element(dw.alr(14748084)));
            Columns.Read(data.Element(dw.alr(14763074)));
        }

        public override XElement Save(string name)
        {
            // Empty column names are left out rather than written as empty attributes, while the
            // flag is always written. Pairs are saved only when the flag is on, so pairs set while
            // it is off are lost on a save and reload.
            var res = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(res, dw.alr(14810912), MatchColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(res, dw.alr(14810934), LowerBoundaryColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(res, dw.alr(14810900), UpperBoundaryColumnName);
            res.Add(XmlUtil.CreateAttribute(dw.alr(14810994), AddDirectMatchingConditions));
            if (AddDirectMatchingConditions)
                res.Add(MatchingColumns.Save(dw.alr(14748084)));
            res.Add(Columns.Save(dw.alr(14763074)));
            return res;
        }

        public override ActionBase Clone()
        {
            // Collections are cloned rather than shared, so editing the copy's pairs or columns
            // leaves this instance unchanged.
            IntervalMergeAction res = base.Clone<IntervalMergeAction>();
            res.MatchColumnName = MatchColumnName;
            res.LowerBoundaryColumnName = LowerBoundaryColumnName;
            res.UpperBoundaryColumnName = UpperBoundaryColumnName;
            res.AddDirectMatchingConditions = AddDirectMatchingConditions;
            res.MatchingColumns = MatchingColumns.Clone();
            res.Columns = Columns.Clone();
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Builds the step text: the second table, an unordered list of the taken columns, then
            // a sentence naming the match column and both boundary columns.
            step.Description.AddText(dw.alr(14810964));
            step.Description.AddTableName(SecondTableName);
            step.Items.Add(new List(ListType.Unordered, Columns.ToColumnNames()));
            step.AddParagraph(dw.alr(14811010) + ContractsUtil.ColumnName(MatchColumnName) + dw.alr(14811106) + ContractsUtil.ColumnName(LowerBoundaryColumnName)+dw.alr(14807073)+ ContractsUtil.ColumnName(UpperBoundaryColumnName) + dw.alr(14763319));
            
            if (AddDirectMatchingConditions)
            {
                step.AddParagraph(dw.alr(14807098));
                // Two-column table: the first row is a header whose second cell ends with the
                // second table's name, then one row per pair with Name1 and Name2.
                var table = new Documentation.Table(2);
                table.AddRow(dw.alr(14749038), dw.alr(14749001) + SecondTableName);
                foreach (var item in MatchingColumns)
                    table.AddRow(ContractsUtil.ColumnName(item.Name1), ContractsUtil.ColumnName(item.Name2));
                step.Items.Add(table);
            }

            // Closing paragraph names the second table again.
            var paragraph = step.AddParagraph(dw.alr(14807146));
            paragraph.AddTableName(SecondTableName);
            paragraph.AddText(dw.alr(14807124));
        }
    }
}
