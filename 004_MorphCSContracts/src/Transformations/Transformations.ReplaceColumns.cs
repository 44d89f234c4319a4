/*
 * Replaces values in one or more existing columns with the results of expressions. Each
 * NameExpressionPair names a target column and the expression that computes its new value. The
 * collection is validated, summarised in a short description, persisted under a Columns element
 * and rendered as a two-column table. CollectParameterNames and CollectColumnNames pass the names
 * used by the expressions into the base class's RefParameterNames and RefColumnNames.
 */
namespace Morph.CSContracts.Transformations
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;

    [ActionCategory("Transform", "Basic")]
    [DisplayName("Modify column(s)")]
    [HelpTopic("replacecolumns")]
    [MiniHelp("Replace values in one or more columns using expressions.")]
    public class ReplaceColumnsTransformation : ActionBase
    {
        public ReplaceColumnsTransformation()
            : base(1, 1)
        {
            // A new step starts with a single blank pair rather than an empty collection.
            this.Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair() });
        }

        public ReplaceColumnsTransformation(NameExpressionPairCollection columns)
            : base(1, 1)
        {
            this.Columns = columns;
        }

        /// <summary>
        /// Gets or sets the name of the column and an expression used to calculate values.
        /// </summary>
        public NameExpressionPairCollection Columns { get; set; }

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // An empty collection is reported here; the name checks below then simply run over
            // zero items.
            if (!Columns.Any())
            {
                res.Add(@"No columns are specified.");
            }

            foreach (NameExpressionPair columnExpr in this.Columns)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, columnExpr.Name, @"Name");
            }

            // Reports any name listed more than once, so two expressions cannot target the same
            // column.
            ValidationUtil.ValidateDuplicateNames(res, Columns.Names, @"New column name");

            // If the data source exists, make sure that the specified column actually exists in the data source.
            if (this.FirstInput.IsCalculated())
            {
                // Runs only when the first input has been calculated, because until then there is
                // no dataset to check the names against.
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, Columns.Names);
            }
        }

        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    // Trace: one pair gives "Replace A with expr", two give "Replace A and B",
                    // three give "Replace A, B and another one", and five give "Replace A, B and 3
                    // more", with each name formatted by ColumnName().
                    if (Columns.Any())
                    {
                        string s = "Replace ";
                        if (Columns.Count == 1)
                        {
                            s += Columns[0].Name.ColumnName() + " with " + Columns[0].Expression.Value;
                        }
                        else if (Columns.Count == 2)
                        {
                            s += Columns[0].Name.ColumnName() + " and " + Columns[1].Name.ColumnName();
                        }
                        else
                        {
                            s += Columns[0].Name.ColumnName() + ", " + Columns[1].Name.ColumnName();
                            s += " and " + (Columns.Count - 2 == 1 ? "another one" : (Columns.Count - 2) + " more");
                        }

                        return s;
                    }

                    // Reached only when the properties count as valid yet the collection holds no
                    // pairs.
                    return this.DisplayName + " step";
                }
                // Invalid properties yield no description at all.
                return null;
            }
        }

        public override void CollectParameterNames()
        {
            Columns.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            foreach (NameExpressionPair columnExpr in Columns)
            {
                // The target name is registered as an output column, while the columns the
                // expression reads go into RefColumnNames.
                CollectColumnNames(columnExpr.Name);    // out field
                columnExpr.Expression.CollectColumnNames(RefColumnNames);
            }
        }

        public override void ReadOverride(XElement data)
        {
            // Loads into the existing Columns instance rather than replacing it.
            this.Columns.Read(data.Element(@"Columns"));
        }

        public override XElement Save(string name)
        {
            var element = base.Save(name);
            element.Add(this.Columns.Save(@"Columns"));
            return element;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText(@"The following column(s) will be modified:");

            var table = new Table(2);
            table.AddRow(@"Column name", @"New value");
            foreach (NameExpressionPair nameExpr in this.Columns)
            {
                // The expression is flagged as constant only when its type is Constant, which
                // decides how ExpressionText presents it.
                table.AddRow(
                    new Paragraph(nameExpr.Name), 
                    new Paragraph(new ExpressionText(nameExpr.Expression.Value, nameExpr.Expression.Type == TypifiedExpressionType.Constant)));
            }

            step.Items.Add(table);
        }
    }
}
