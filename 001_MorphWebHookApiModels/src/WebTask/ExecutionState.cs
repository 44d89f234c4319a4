/*
 * Lifecycle states of a WebTask execution, from Draft through completion, failure, cancellation or
 * deletion.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public enum ExecutionState
    {
        None = 0,
        Draft = 1,
        Pending = 2,
        InProgress = 3,
        Failed = 4,
        Completed = 5,
        CancellationRequested = 6,
        Canceled = 7,
        Deleted = 8,
    }
}
