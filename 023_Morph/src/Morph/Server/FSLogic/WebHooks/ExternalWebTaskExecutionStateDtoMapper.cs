/*
 * Translates the web-hook API's ExecutionState enum into the server's
 * ExternalWebTaskExecutionState by matching member names one to one. The mapping is a pure switch
 * with no shared state.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using Morph.Server.FSLogic.Models.WebTasks;
    using Morph.WebHook.ApiModels.WebTask;

    internal static class ExternalWebTaskExecutionStateDtoMapper
    {
        internal static ExternalWebTaskExecutionState ToModel(ExecutionState dto)
        {
            switch (dto)
            {
                case ExecutionState.ReservedOrNotSupported: return ExternalWebTaskExecutionState.ReservedOrNotSupported;
                case ExecutionState.Draft: return ExternalWebTaskExecutionState.Draft;
                case ExecutionState.Pending: return ExternalWebTaskExecutionState.Pending;
                case ExecutionState.InProgress: return ExternalWebTaskExecutionState.InProgress;
                case ExecutionState.Failed: return ExternalWebTaskExecutionState.Failed;
                case ExecutionState.Completed: return ExternalWebTaskExecutionState.Completed;
                case ExecutionState.CancellationRequested: return ExternalWebTaskExecutionState.CancellationRequested;
                case ExecutionState.Cancelled: return ExternalWebTaskExecutionState.Cancelled;
                case ExecutionState.Deleted: return ExternalWebTaskExecutionState.Deleted;
                // An enum variable can hold any integer, so a value outside the listed members,
                // such as a number cast to ExecutionState, falls back to ReservedOrNotSupported
                // instead of throwing.
                default: return ExternalWebTaskExecutionState.ReservedOrNotSupported;
            }
        }
    }
}
