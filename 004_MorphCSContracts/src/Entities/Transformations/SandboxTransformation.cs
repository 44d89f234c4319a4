/*
 * Defines a start step holding a scratch table for ad hoc edits. The Dataset setter pushes each
 * assigned dataset to FirstOutput, so the output carries the same instance the step stores.
 */
using Morph.CSContracts.Entities.Dialogs;
using Morph.CSContracts.Entities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations
{
    [DisplayName("Sandbox"), Tags("Create"), StartTransformation, HelpTopic("sandbox"), MiniHelp("Temporary table for ad hoc data manipulations.")]
    public class SandboxTransformation : TransformationBase
    {
        private Dataset dataset;

        public SandboxTransformation()
          : base(0, 1)
        {
            // Goes through the Dataset setter, so FirstOutput is populated during construction;
            // the step is also marked as edited from the start.
            Dataset = new Dataset();
            IsEdited = true;
        }

        private Dataset GetDataset()
        {
            return dataset;
        }

        private void SetDataset(Dataset value)
        {
            dataset = value;
        }

        public Dataset Dataset
        {
            get
            {
                return GetDataset();
            }
            set
            {
                SetDataset(value);
                // Relies on FirstOutput already existing once the base constructor has run.
                FirstOutput.Dataset = GetDataset();
            }
        }

        public override string Description { get { return "Sandbox"; } }

        public override TransformationBase Clone()
        {
            return new SandboxTransformation();
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Sandbox is a temporary output table, which does not do anything and can be used as a scratchpad to test things.");
        }
    }
}
