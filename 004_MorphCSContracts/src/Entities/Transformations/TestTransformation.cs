/*
 * Defines a start step with no inputs and one output that describes an empty dataset with a single
 * field named by DatasetName, which defaults to "Dummy". Validation only requires that name to be
 * non-empty.
 */
using System;
using System.ComponentModel;
using Morph.FSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Creates an empty dataset table with one fixed column.
    /// Used for testing purposes.
    /// </summary>
    [Tags(new[] { "Generate" })]
    [DisplayName("Test")]
    [HiddenTransformation]
    [HelpTopic("test")]
    [StartTransformation]
    [MiniHelp("Create a table with a dummy dataset.")]
    public class TestTransformation : TransformationBase
    {
        public TestTransformation()
            : base(0, 1)
        {
            // Marked edited from the start, so CanAutoRun in the base holds, because
            // CausesSideEffects is not overridden and stays false.
            this.IsEdited = true;
            this.DatasetName = "Dummy";
        }

        private String datasetName;

        public String DatasetName
        {
            get { return datasetName; }
            set { datasetName = value; }
        }


        public override String Description
        {
            get
            {
                return "Creates an empty dataset with one field '" + DatasetName + "'.";
            }
        }

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            //A dataset name must be provided:
            ValidationUtil.ValidateRequiredStringProperty(res, this.DatasetName, "Dataset name", false);
        }

        public override TransformationBase Clone()
        {
            // Only the name is copied; IsEdited comes back true from the constructor.
            return new TestTransformation()
            {
                DatasetName = DatasetName
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            // Same text as Description, but with no validity check, so it is produced even when
            // the name is empty.
            step.Description.AddText("Creates an empty dataset with one field '" + DatasetName + "'.");
        }
    }
}
