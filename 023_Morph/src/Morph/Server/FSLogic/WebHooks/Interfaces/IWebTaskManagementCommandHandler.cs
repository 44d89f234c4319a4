/*
 * Declares the commands that manage web tasks: create, patch, update, delete, sync, and removal of
 * orphaned endpoints. Each takes the initiator's context, a command and a cancellation token.
 * Create, update and sync return the aggregated web task, the two deletes return only a bool, and
 * patch returns an F# Result.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
    public interface IWebTaskManagementCommandHandler
    {
        Task<WebTaskAggregated> CreateWebTaskAsync(
            InitiatorContext initiatorContext,
            CreateWebTask command,
            CancellationToken cancellationToken);

        /// <summary>
        /// The error side of the patch result is typed as object, so callers must check its runtime
        /// type.
        /// </summary>
        Task<FSharpResult<WebTaskAggregated, object>> PatchWebTaskAsync(
            InitiatorContext initiatorContext,
            PatchWebTask command,
            CancellationToken cancellationToken);

        Task<WebTaskAggregated> UpdateWebTaskAsync(
            InitiatorContext initiatorContext,
            UpdateWebTask command,
            CancellationToken cancellationToken);

        Task<bool> DeleteWebTaskAsync(
            InitiatorContext initiatorContext,
            DeleteWebTask command,
            CancellationToken cancellationToken);

        Task<WebTaskAggregated> SyncWebTaskAsync(
            InitiatorContext initiatorContext,
            SyncWebTask command,
            CancellationToken cancellationToken);

        Task<bool> DeleteOrphanWebTaskEndpointAsync(
            InitiatorContext initiatorContext,
            DeleteOrphanWebTaskEndpoint command,
            CancellationToken cancellationToken);
    }
}
