using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Defines the parameter table transformation.
    /// </summary>
    [MiniHelp("Create a 1-line table with project parameters values as columns.")]
    [HelpTopic("parametertable")]
    [ActionCategory("Create", new string[] { "Generate" })]
    [DisplayName("Parameter table")]
    public class ParameterTableTransformation : ActionBase
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public ParameterTableTransformation()
            : base(0, 1)
        {
            // The step has no settings to edit, so it is marked as edited from the start rather
            // than waiting for user input.
            IsEdited = true;
        }

        /// <summary>
        /// Collects the column names.
        /// </summary>
        public override void CollectColumnNames()
        {
            // Every project parameter name becomes a column, so adding or renaming a parameter
            // changes this table's columns.
            CollectColumnNames(Parent.Tab.Project.Parameters.Names);
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get
            {
                return "The resulting table contains all project parameters as columns.";
            }
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="appendices">The collection of appendices. Use this to add long queries or code snippets to the documentation.</param>
        public override void GenerateDocumentation(Step step, Documentation.Appendices appendices)
        {
            // The table has zero inputs and one output, and always exactly one row holding the
            // parameter values.
            step.Description.AddText("The result is a table with one row. Every column contains an individual variable value.", null);
        }
    }
}
