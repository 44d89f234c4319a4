using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Paragraph=Morph.CSContracts.Documentation.Paragraph;
using Text=Morph.CSContracts.Documentation.Text;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents a ReplaceColumnsAction.
    /// </summary>
    [DisplayName("Modify column(s)")]
    [HelpTopic("replacecolumns")]
    [MiniHelp("Replace values in one or more columns using expressions.")]
    [ActionCategory("Transform", "Basic")]
    [ActionCapability(ActionCapability.ModifyColumn)]
    [ActionCapability(ActionCapability.Formula)]
    public class ReplaceColumnsAction : ActionBase, IActionWithInitializableColumn
    {
        NameExpressionPairCollection _columns;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplaceColumnsAction "/> class.
        /// </summary>
        public ReplaceColumnsAction()
            : base(1, 1)
        {
            // The default instance starts with one pair with no name, so InitializeColumnName has
            // a slot to fill; until then, validation reports the missing name.
            this.Columns = new NameExpressionPairCollection(new NameExpressionPair[] { new NameExpressionPair() });
        }

        /// <summary>
        /// Creates a new ReplaceColumnsAction instance
        /// </summary>
        public ReplaceColumnsAction(NameExpressionPairCollection columns)
            : base(1, 1)
        {
            this.Columns = columns;
        }

        /// <summary>
        /// the columns
        /// </summary>
        public NameExpressionPairCollection Columns
        {
            get {
                return _columns;
            }
            set {
                _columns = value;
            }
        }

        /// <summary>
        /// Initialize the column name if there is no name
        /// </summary>
        /// <param name="columnName"></param>
        public void InitializeColumnName(string columnName)
        {
            // Fills the name only when there is exactly one pair and its name is null or empty, so
            // a name the user set, or a list of several columns, is never overwritten.
            if (Columns.Count==1 && string.IsNullOrEmpty(Columns[0].Name))
            {
                Columns[0].Name = columnName;
            }
        }

        /// <summary>
        /// Validate the properties of the action
        /// </summary>
        /// <param name="res"></param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Check the columns
            if (CollectionUtil.IsListNullOrEmpty(Columns))
            {
                // An empty list records the error; the loop below then adds nothing.
                res.Add(MorphText.NoColumns);
            }
            foreach (NameExpressionPair col in Columns)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, col.Name, MorphText.PropColumnName, false);
            }

            // Duplicate names
            ValidationUtil.ValidateDuplicateNames(res, Columns.Names, MorphText.PropColumnName, false);

            // Target names are checked against the input dataset only when its metadata is
            // calculated; otherwise no existence check is made.
            if (MetaDataset.IsCalculated(FirstInput))
            {
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, Columns.Names, null);
            }
        }

        /// <summary>
        /// Gets a string describing the current action
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid) {
                    // Columns
                    if (!CollectionUtil.IsListNullOrEmpty(Columns)) {
                        string propDescription = MorphText.DescReplaceColumnsBegin;
                        if (Columns.Count == 1)
                        {
                            // Only the single-column form shows the expression; with two or more
                            // columns just the names appear.
                            propDescription += ContractsUtil.ColumnName(Columns[0].Name)+MorphText.DescColumnWith+Columns[0].Expression.Value;
                        }
                        else if (Columns.Count == 2)
                        {
                            propDescription += ContractsUtil.ColumnName(Columns[0].Name) + MorphText.DescColumnAnd + ContractsUtil.ColumnName(Columns[1].Name);
                        }
                        else
                        {
                            // With three or more columns only the first two names are shown, then
                            // a count of the rest. Five columns give the count "3 ", but with
                            // exactly three the count is dropped and only a space is added.
                            propDescription += ContractsUtil.ColumnName(Columns[0].Name) + MorphText.DescColumnAndCommaBetween + ContractsUtil.ColumnName(Columns [1].Name)
                                    + MorphText.DescColumnCommaOtherColumns + (Columns.Count - 2 == 1 ? " " : (Columns.Count - 2).ToString() + " ");
                        }
                        return propDescription;
                    }
                    else
                    {
                        return DisplayName + MorphText.DescNoColumns;
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// Collect all the parameter names referenced by the action
        /// </summary>
        public override void CollectParameterNames()
        {
            Columns.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Collect all the column names references by the action.
        /// </summary>
        public override void CollectColumnNames()
        {
            foreach (NameExpressionPair pair in Columns) {
                CollectColumnNames(pair.Name);
                // Both the target column and every column the expression refers to are recorded.
                pair.Expression.CollectColumnNames(RefColumnNames);
            }
        }

        /// <summary>
        /// read the properties of this action from xml
        /// </summary>
        /// <param name="data"></param>
        public override void ReadOverride(XElement data)
        {
            // Reads into the existing collection instead of assigning a new one.
            Columns.Read(data.Element(MorphText.PropColumns));
        }

        /// <summary>
        /// save this action to xml
        /// </summary>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(Columns.Save(MorphText.PropColumns));
            return res;
        }

        /// <summary>
        /// clone this action
        /// </summary>
        /// <returns></returns>
        public override ActionBase Clone()
        {
            ReplaceColumnsAction res = base.Clone<ReplaceColumnsAction>();
            // The clone gets its own collection from Columns.Clone() rather than this action's
            // reference.
            res.Columns = Columns.Clone();
            return res;
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">
        /// The step to add documentation to.
        /// </param>
        public override void GenerateDocumentation(Step step, Appendices appendices,DataConnectorCollection sharedDataConnectors) {
            step.Description.AddText(MorphText.DocDocumentationActionReplace,null);

            // Columns
            Documentation.Table columnsTable = new Documentation.Table(2);
            columnsTable.AddRow(MorphText.DocColumnName, MorphText.DocColumnExpression);

            // Populate the columns to the table
            foreach (NameExpressionPair pair in Columns) {
                // The second argument tells ExpressionText whether the expression is a constant.
                columnsTable.AddRow(new Paragraph(ContractsUtil.ColumnName(pair.Name)), new Paragraph(new ExpressionText(pair.Expression.Value,pair.Expression.Type==TypifiedExpressionType.Constant)));
            }

            step.Items.Add(columnsTable);
        }
    }
}
