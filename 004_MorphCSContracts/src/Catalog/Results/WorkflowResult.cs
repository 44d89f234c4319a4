/*
 * Computed catalog result that runs a workflow and returns nothing; it adds no members.
 */
namespace Morph.CSContracts.Catalog.Results
{
    [System.ComponentModel.Description("This asset executes a workflow and returns nothing.")]
    public class WorkflowResult : ComputedResultBase
    {
        public WorkflowResult()
        {
        }
    }
}
