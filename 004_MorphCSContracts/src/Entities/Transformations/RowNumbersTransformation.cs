using Morph.CSContracts.Errors;
using Morph.CSContracts.Execution;
using Morph.CSContracts.Execution.Indicator;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Controls;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Presentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Implements the 'Enumerate rows' transformation.
    /// Adds a new column with row numbers.
    /// </summary>
    [HelpTopic("enumerate")]
    [DisplayName("Enumerate rows")]
    [Tags("Basic")]
    [MiniHelp("Add new column with row numbers.")]
    public class RowNumbersTransformation : TransformationBase
    {
        /// <summary>
        /// Creates an empty transformation.
        /// </summary>
        public RowNumbersTransformation()
            : base(1, 1)
        {
            // The step has no settings, so it is marked as edited as soon as it is created. No
            // validation, XML fields or column references are overridden.
            IsEdited = true;
        }

        /// <summary>
        /// Returns a description of the transformation.
        /// </summary>
        public override string Description
        {
            get 
            {
                // The description is fixed and does not depend on validity, because there is
                // nothing to configure.
                return Captions.RowsAreAssignedNumbersStartingWith1BasedOnTheirOrder;
            }
        }

        /// <summary>
        /// Creates a copy of the transformation.
        /// </summary>
        public override TransformationBase Clone()
        {
            // There is no state to copy, so a new instance is an exact copy.
            return new RowNumbersTransformation();
        }

        /// <summary>
        /// Generates documentation for the step.
        /// </summary>
        /// <param name="step">Documentation step.</param>
        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText(Captions.Documentation_Enumerate);
        }
    }
}
