using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Morph.CSContracts.Controls;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Execution;
using Morph.CSContracts.Presentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Changes the order of columns in the table.
    /// </summary>
    [Tags("Basic")]
    [DisplayName("Reorder columns")]
    [HelpTopic("reorder")]
    [MiniHelp("Re-order columns in table.")]
    public class ReorderColumnsTransformation : TransformationBase
    {
        /// <summary>
        /// Creates empty transformation.
        /// </summary>
        public ReorderColumnsTransformation()
            : base(1, 1)
        {
            // Starts with one default rule, so a new step fails validation until that rule is
            // filled in.
            PositionRules = new ColumnPositionRuleCollection(new[] { new ColumnPositionRule() });
        }

        /// <summary>
        /// Creates transformation with specificed position rules.
        /// </summary>
        /// <param name="positionRules">Position rules.</param>
        public ReorderColumnsTransformation(ColumnPositionRuleCollection positionRules)
            : base(1, 1)
        {
            PositionRules = positionRules;
        }

        /// <summary>
        /// Returns position rules.
        /// </summary>
        public ColumnPositionRuleCollection PositionRules { get; set; }

        /// <summary>
        /// Checks if properties in the transformation are valid.
        /// </summary>
        /// <param name="proj">Project.</param>
        /// <param name="res">Result with errors.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // All checks are delegated to the rule collection, which is given the input itself
            // rather than its dataset. The input may be uncalculated, and how that case is handled
            // is up to the collection.
            PositionRules.ValidateProperties(res, FirstInput);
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
                    // Gives no detail per rule. Every valid non-empty rule set gets the same fixed
                    // description.
                    if (PositionRules.Any())
                    {
                        return Captions.ColumnsAreRepositioned;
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
        /// Collects column names used by transformations.
        /// </summary>
        public override void CollectColumnNames()
        {
            // Only the rule names are collected. Any other column a rule refers to is not included
            // here.
            CollectColumnNames(PositionRules.Select(c => c.Name));
        }

        /// <summary>
        /// Read attributes from xml.
        /// </summary>
        /// <param name="data">XML element in the configuration file with information about transformations.</param>
        public override void ReadOverride(XElement data)
        {
            PositionRules.Read(data.Element(XmlTags.ColumnPositionRulesTag));
        }

        /// <summary>
        /// Save attributes in the xml.
        /// </summary>
        /// <param name="name">Name of the element in xml.</param>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            res.Add(PositionRules.Save(XmlTags.ColumnPositionRulesTag));

            return res;
        }

        /// <summary>
        /// Creates a copy of the transformation.
        /// </summary>
        public override TransformationBase Clone()
        {
            // Only the position rules are deep-copied.
            return new ReorderColumnsTransformation
            {
                PositionRules = PositionRules.Clone()
            };
        }

        /// <summary>
        /// Generates documentation for the step.
        /// </summary>
        /// <param name="step">Documentation step.</param>
        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText(Captions.OrderColumnIsChangedWith);

            step.Items.Add(new List(ListType.Unordered, PositionRules.GetDescriptions()));
        }
    }
}
