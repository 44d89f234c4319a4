/*
 * Configures an action that adds a column of generated GUIDs, one per row. It has no settings of
 * its own, so it has no validation, XML reading or saving overrides, and Clone copies nothing
 * beyond what the base does.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Generates a column with globally unique identifiers (GUIDs)
    /// </summary>
    [DisplayName("Generate unique identifiers")]
    [HelpTopic("generateuids")]
    [MiniHelp("Add a new column with generated global unique identifiers (GUIDs) for each row.")]
    [ActionCategory("Transform", "Advanced")]
    [ActionCapabilityAttribute(ActionCapability.GenerateUniqueIdentifiers)]
    public class GenerateUidsAction : ActionBase
    {
        public GenerateUidsAction() : base(1, 1)
        {
            IsEdited = true;
        }

        public override void CollectColumnNames()
        {
            // This reports UID, the name of the column the action adds.
            CollectColumnNames("UID");
        }

        /// <summary>
        /// Unlike the other actions here, this description is fixed and does not depend on whether
        /// the properties are valid.
        /// </summary>
        public override string Description => "Generate a column with unique IDs (GUIDs)";

        public override ActionBase Clone()
        {
            return Clone<GenerateUidsAction>();
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText("Generate unique IDs as GUIDs.");
        }
    }
}
