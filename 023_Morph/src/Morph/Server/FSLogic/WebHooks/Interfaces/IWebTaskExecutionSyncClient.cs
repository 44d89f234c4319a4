/*
 * Declares the gateway calls that record a web task execution's progress and read executions back.
 * The Mark methods and SetStatusTextAsync address one execution by its fully qualified name. All
 * of them return an F# Result holding a string on success, except MarkStartedAsync, which returns
 * the execution as a DTO. Reads cover either one execution or all executions in one web space.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
    public interface IWebTaskExecutionSyncClient
    {
        Task<FSharpResult<WebTaskExecutionDto, GatewayWebSyncError>> MarkStartedAsync(
            GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn,
            CancellationToken cancellationToken);

        Task<FSharpResult<string, GatewayWebSyncError>> MarkCompletedAsync(
            GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn,
            WebTaskExecutionCompletedResult webTaskExecutionCompletedResult,
            CancellationToken cancellationToken);

        /// <summary>
        /// Failures are passed as MorphError values, while MarkValidationFailedAsync takes
        /// parameter-level MorphParameterError values instead.
        /// </summary>
        Task<FSharpResult<string, GatewayWebSyncError>> MarkFailedAsync(
            GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn,
            MorphError[] errors,
            CancellationToken cancellationToken);

        Task<FSharpResult<string, GatewayWebSyncError>> SetStatusTextAsync(
            GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn,
            string statusText,
            CancellationToken cancellationToken);

        Task<FSharpResult<string, GatewayWebSyncError>> MarkValidationFailedAsync(
            GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn,
            MorphParameterError[] errors,
            CancellationToken cancellationToken);

        /// <summary>
        /// Cancellation carries no data beyond the execution's name.
        /// </summary>
        Task<FSharpResult<string, GatewayWebSyncError>> MarkCancelledAsync(
            GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn,
            CancellationToken cancellationToken);

        Task<FSharpResult<GatewayWebTaskExecution, GatewayWebSyncError>> GetByIdAsync(
            GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn,
            CancellationToken cancellationToken);

        Task<FSharpResult<GatewayWebTaskExecution[], GatewayWebSyncError>> GetAllAsync(
            GatewayWebSpaceFqn gatewayWebSpaceFqn,
            CancellationToken cancellationToken);

        /// <summary>
        /// Returns the same element type as GetAllAsync, and this signature leaves open which
        /// executions count as active.
        /// </summary>
        Task<FSharpResult<GatewayWebTaskExecution[], GatewayWebSyncError>> GetAllActiveAsync(
            GatewayWebSpaceFqn gatewayWebSpaceFqn,
            CancellationToken cancellationToken);

        /// <summary>Fails all IN_PROGRESS WebTask Executions in a GatewayWebSpace</summary>
        Task FailAllInProgressAsync(
            GatewayWebSpaceFqn GatewayWebSpaceFqn,
            CancellationToken cancellationToken);
    }
}
