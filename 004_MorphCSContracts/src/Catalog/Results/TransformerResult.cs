/*
 * Computed catalog result yielding a dataset; it adds no members to its base.
 */
namespace Morph.CSContracts.Catalog.Results
{
    [System.ComponentModel.Description("This asset executes a project and returns a dataset.")]
    public class TransformerResult : ComputedResultBase
    {
        public TransformerResult()
        {
        }
    }
}
