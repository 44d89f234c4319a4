/*
 * Journal filter option for finished workflows; only HasWarnings, valued zero.
 */
namespace Morph.Server.Dto.V1.Journal.Filters
{
    public enum FinishedWorkflowsFilterOptionsDto
    {
        HasWarnings = 0
    }
}
