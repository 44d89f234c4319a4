/*
 * Declares the gateway calls for listing, creating, updating and deleting web tasks. Every member
 * returns an F# Result with GatewayWebSyncError as the error side, and each write returns a
 * GatewayWebTask on success.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
    public interface IWebTaskSyncClient
    {
        /// <summary>gets all Web Tasks in Web Space</summary>
        Task<FSharpResult<GatewayWebTask[], GatewayWebSyncError>> GetAllInWebSpaceAsync(
            GatewayWebSpaceFqn gatewayWebSpaceFqn,
            CancellationToken cancellationToken);

        /// <summary>
        /// Creates a Gateway Web Task using the specified command.
        /// </summary>
        Task<FSharpResult<GatewayWebTask, GatewayWebSyncError>> CreateWebTaskAsync(
            CreateGatewayWebTask command,
            CancellationToken cancellationToken);

        Task<FSharpResult<GatewayWebTask, GatewayWebSyncError>> UpdateWebTaskAsync(
            UpdateGatewayWebTask command,
            CancellationToken cancellationToken);

        /// <summary>
        /// Deletion also yields a GatewayWebTask on success, not a unit value.
        /// </summary>
        Task<FSharpResult<GatewayWebTask, GatewayWebSyncError>> DeleteWebTaskAsync(
            DeleteGatewayWebTask command,
            CancellationToken cancellationToken);
    }
}
