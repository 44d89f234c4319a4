/*
 * Declares the gateway calls that read and change a web space's ACL entries. Reads return plain
 * values or an F# option. Most writes return an F# Result with GatewayWebSyncError as the error
 * side, so callers must match on both cases. UpdateWebSpaceAclAsync differs and returns the item
 * directly.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
    public interface IWebSpaceAclSyncClient
    {
        /// <summary>gets an ACL by id</summary>
        Task<FSharpOption<WebSpaceAclItem>> GetById(GatewayWebSpaceAclFqn gatewayWebSpaceAclFqn, CancellationToken cancellationToken);

        Task<WebSpaceAclItem[]> GetAllWebSpaceUsersAsync(
            GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken);

        /// <summary>
        /// The result is a dictionary keyed by string, and nothing in this signature says that
        /// every requested id appears in it.
        /// </summary>
        Task<IDictionary<string, WebSpaceAclItem>> GetByIds(
            GatewayWebSpaceFqn gatewayWebSpaceFqn, string[] aclIds, CancellationToken cancellationToken);

        Task<FSharpResult<WebSpaceAclItem, GatewayWebSyncError>> AddWebUserAsync(
            GatewayWebSpaceFqn gatewayWebSpaceFqn, AddWebSpaceAclEmailData data, CancellationToken cancellationToken);

        Task<WebSpaceAclItem> UpdateWebSpaceAclAsync(
            UpdateGatewayWebSpaceAcl command, CancellationToken cancellationToken);

        Task<FSharpResult<BatchUpsertWebSpaceAclEmailResult, GatewayWebSyncError>> BatchUpsertWebSpaceAclAsync(
            GatewayWebSpaceFqn gatewayWebSpaceFqn, BatchAddWebSpaceAclEmailData data, CancellationToken cancellationToken);

        Task<FSharpResult<Unit, GatewayWebSyncError>> BatchDeleteAclAsync(
            GatewayWebSpaceFqn gatewayWebSpaceFqn, BatchAclIds data, CancellationToken cancellationToken);

        /// <summary>
        /// The suspension reason is an F# option, so None stands for no reason.
        /// </summary>
        Task<FSharpResult<Unit, GatewayWebSyncError>> BatchUserSuspendAsync(
            GatewayWebSpaceFqn gatewayWebSpaceFqn, BatchAclIds data, FSharpOption<string> suspensionReason, CancellationToken cancellationToken);

        Task<FSharpResult<Unit, GatewayWebSyncError>> BatchUserActivateAsync(
            GatewayWebSpaceFqn gatewayWebSpaceFqn, BatchAclIds data, CancellationToken cancellationToken);
    }
}
