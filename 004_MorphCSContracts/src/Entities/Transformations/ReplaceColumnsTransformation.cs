using System;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Morph.CSContracts.Controls;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Execution;
using Morph.CSContracts.Presentation;
using Morph.CSContracts.Visitor;
using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Replaces values in the column with calculated expression.
    /// </summary>
    [HelpTopic("replacecolumns")]
    [MiniHelp("Replace values in one or more columns using expressions.")]
    [Tags("Basic")]
    [DisplayName("Modify column(s)")]
    public class ReplaceColumnsTransformation : TransformationBase
    {
        /// <summary>
        /// Creates an empty transformation.
        /// </summary>
        public ReplaceColumnsTransformation()
            : base(1, 1)
        {
            // Starts with one blank name/expression pair. It fails the required-name check until a
            // column is chosen.
            Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair() });
        }

        /// <summary>
        /// Creates an empty transformation with specified columns.
        /// </summary>
        /// <param name="columns">Columns with expression.</param>
        public ReplaceColumnsTransformation(NameExpressionPairCollection columns)
            : base(1, 1)
        {
            Columns = columns;
        }

        /// <summary>
        /// Column pairs.
        /// </summary>
        public NameExpressionPairCollection Columns { get; set; }

        /// <summary>
        /// Checks if properties in the transformation are valid.
        /// </summary>
        /// <param name="proj">Project.</param>
        /// <param name="res">Result with errors.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            if (!Columns.Any())
            {
                res.Add(Captions.TransformationIsEmpty);
            }
            foreach (var pair in Columns)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, pair.Name, Captions.Column, false);
            }

            // A column may be replaced only once per step. A second expression for the same name
            // is reported as a duplicate.
            ValidationUtil.ValidateDuplicateNames(res, Columns.Names, Captions.ReplaceColumnsTransformationUsesDuplicateColumnNames, false);
            // Existence is checked only when the input is calculated, because otherwise the column
            // list is unknown.
            if (MetaDataset.IsCalculated(FirstInput))
            {
                // only do this if the table is calculated 
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, Columns.Names, null);
            }
        }

        /// <summary>
        /// Returns a description of the transformation.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    if (Columns.Any())
                    {
                        // The prefix caption is named ArePropertiesValid but is used here as the
                        // description prefix.
                        string res = Captions.ArePropertiesValid;
                        // One column shows its expression. Two columns show both names. More
                        // columns show two names plus "one more" or a count. For example, four
                        // columns give two names plus "2" more columns.
                        if (Columns.Count == 1)
                        {
                            res += ContractsUtil.ColumnName(Columns[0].Name) + Captions.Equals + Columns[0].Expression.Value;
                        }
                        else if (Columns.Count == 2)
                        {
                            res += ContractsUtil.ColumnName(Columns[0].Name) + Captions.PointSeparator + ContractsUtil.ColumnName(Columns[1].Name);
                        }
                        else
                        {
                            res += ContractsUtil.ColumnName(Columns[0].Name) + Captions.CommaSeparator + ContractsUtil.ColumnName(Columns[1].Name) + Captions.CommaSpace
                                   + ((Columns.Count - 2 == 1) ? Captions.OneMore : (Columns.Count - 2) + Captions.TransformationDescription_MoreColumns);
                        }
                        return res;
                    }
                    else
                    {
                        return DisplayName + Captions.EmptyTransformationResultsInAnUnmodifiedDataset;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Collects parameter names used by transformations.
        /// </summary>
        public override void CollectParameterNames()
        {
            // Parameter names come only from the expressions. Column names are plain names and
            // carry no parameters.
            Columns.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Collects column names used in transformation.
        /// </summary>
        public override void CollectColumnNames()
        {
            foreach (var pair in Columns)
            {
                CollectColumnNames(pair.Name);
                // Both the target column and any column read by its expression are recorded, so a
                // rename or removal upstream is caught in either place.
                pair.Expression.CollectColumnNames(RefColumnNames);
            }
        }

        /// <summary>
        /// Read attributes from xml.
        /// </summary>
        /// <param name="data">XML element in the configuration file with information about transformations.</param>
        public override void ReadOverride(XElement data)
        {
            Columns.Read(data.Element(XmlTags.ColumnsTag));
        }

        /// <summary>
        /// Save attributes in the xml.
        /// </summary>
        /// <param name="name">Name of the element in xml.</param>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            res.Add(Columns.Save(XmlTags.ColumnsTag));

            return res;
        }

        /// <summary>
        /// Creates a copy of the transformation.
        /// </summary>
        public override TransformationBase Clone()
        {
            // Only the pairs are deep-copied.
            return new ReplaceColumnsTransformation
            {
                Columns = Columns.Clone()
            };
        }

        /// <summary>
        /// Generates documentation for the step.
        /// </summary>
        /// <param name="step">Documentation step.</param>
        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText(Captions.ValuesOfTheColumnsBeingRepalcedByResultsOf);

            Table table = new Table(2);
            table.AddRow(Captions.Column, Captions.Expression);
            foreach (var columnExpPair in Columns)
            {
                // A constant expression is flagged so it is shown as a literal value rather than
                // as a formula.
                table.AddRow(new Paragraph(columnExpPair.Name), new Paragraph(new ExpressionText(columnExpPair.Expression.Value, columnExpPair.Expression.Type == TypifiedExpressionType.Constant)));
            }
            step.Items.Add(table);
        }
    }
}
