/*
 * Defines a hidden test action with no inputs and one output whose only setting is a dataset name.
 * It starts out edited with the name "test". Validation requires the name, and both the
 * description and the generated documentation repeat it. The input/output text is available only
 * while the properties are valid.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using System;
using System.Windows.Forms;
using Morph.FSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts;

namespace Morph.CSContracts.Transformations
{
    [MiniHelp("Create a table with a dummy dataset.")]
    [HiddenFeature]
    [ActionCategory("Create", "Generate")]
    [HelpTopic("test")]
    [DisplayName("Test")]

    public class TestTransformation : ActionBase
    {

        #region Properties

        private string _datasetName;
        public string DatasetName
        {
            get => _datasetName;
            set => _datasetName = value;
        }

        /// <summary>
        /// Recomputed on every read, so renaming the dataset changes the text at once.
        /// </summary>
        public override string Description => "Write dataset '" + DatasetName + "'.";

        /// <summary>
        /// Null while the properties are invalid, so callers must allow for a missing description.
        /// </summary>
        public override InputOutputDescription InputOutputDescription =>
            ArePropertiesValid ? new InputOutputDescription("Apply a transformation to return a number.",
                String.Empty) : null;
            #endregion
        #region Native methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public TestTransformation()
            : base(0, 1)
        {
            // Marked edited and given a default name at creation, so the required-name check is
            // met from the start.
            this.IsEdited = true;
            this.DatasetName = "test";
        }

        /// <summary>
        /// The actual implementation of the properties validation.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, this.DatasetName, "Dataset Name");
        }
        #endregion

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Write dataset '" + DatasetName + "'.", null);
        }
    }
}
