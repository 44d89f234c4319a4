/*
 * Holds an in-memory Dataset that the user edits directly. It starts empty and is marked edited
 * from construction. Assigning Dataset invalidates the step's output so later results are worked
 * out from the new table. The class has no Read or Save override, and its documentation says the
 * results are not saved with the project.
 */
using System.Linq;
using Morph.CSContracts.Attributes;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
    [ActionCategory(Create.Input)]
    [DisplayName("Sandbox")]
    [HelpTopic("sandbox")]
    [MiniHelp("Temporary table for ad hoc data manipulations.")]
    public class SandboxTransformation : ActionBase
    {
        //==============================================================================
        public SandboxTransformation() : base(0, 1)
        {
            // Starts from the empty dataset, so a dataset is present before any assignment.
            Dataset = DatasetModule.empty;
            IsEdited = true;
        }

        Dataset _dataset;

        public Dataset Dataset
        {
            get { return _dataset; }
            // Every assignment calls InvalidateOutput, even when the same instance is assigned
            // again.
            set { _dataset = value; InvalidateOutput(); }
        }

        public override string Description
        {
            get
            {
                return "Temporary table for drag and drop data manipulations";
            }
        }

        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Morph.CSContracts.Documentation.Appendices appendices)
        {
            step.Description.AddText("Use this transform to experiment with data and action settings. The results are temporary and do not get saved with the project. To make this table permanent change its properties from Sandbox to Dataset.");
        }
    }
}
