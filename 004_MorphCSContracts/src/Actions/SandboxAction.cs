/*
 * Holds a hand-edited dataset as the output of an action that supports pasting data and snapshots,
 * with a fixed description and documentation text. Assigning a dataset and invalidating the output
 * are linked, so the order of those calls decides whether the rows survive.
 */
using System.Linq;
using Morph.FSContracts;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Sandbox")]
    [HelpTopic("sandbox")]
    [MiniHelp("Temporary table for ad hoc data manipulations.")]
    [ActionCategory("Create", new string[] { "Input" })]
    [ActionCapability(ActionCapability.PasteData)]
    [ActionCapability(ActionCapability.Snapshot)]
    public class SandboxAction : ActionBase
    {
        private Dataset dataset;

        public SandboxAction()
            : base(0, 1)
        {
            this.IsEdited = true;
        }

        public SandboxAction(Dataset dataset)
            : this()
        {
            Dataset = dataset;
        }

        public Dataset Dataset
        {
            get { return dataset; }
            set
            {
                // The setter calls base.InvalidateOutput directly, not this class's override,
                // because the override would throw away the dataset just assigned.
                dataset = value;
                base.InvalidateOutput();
            }
        }

        public override void InvalidateOutput()
        {
            base.InvalidateOutput();
            // The stored dataset is dropped after the base invalidation, so any invalidation
            // through this override clears the sandbox rows.
            dataset = null;
        }

        public override string Description
        {
            get
            {
                return "Sandbox table with ad hoc rows";
            }
        }

        public override ActionBase Clone()
        {
            SandboxAction res = base.Clone<SandboxAction>();
            // The copy receives this.Dataset through its setter, which also runs the base
            // invalidation on the copy.
            res.Dataset = this.Dataset;
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText("You want to manually add, delete, edit and reorder the rows and columns or copy and paste content from Excel into the table.");
        }
    }
}
