/*
 * Journal filter outcomes for a computation: success, failure or cancellation.
 */
namespace Morph.Server.Dto.V1.Journal.Filters
{
    public enum ComputationResultDto
    {
        Success = 0,
        Failure = 1,
        Canceled = 2
    }
}
