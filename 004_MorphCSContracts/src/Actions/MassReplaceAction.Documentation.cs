using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Actions
{
    public partial class MassReplaceAction
    {
        /// <summary>
        /// The step is documented by its description (what is replaced, by what, in which columns).
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText(Description);
        }
    }
}
