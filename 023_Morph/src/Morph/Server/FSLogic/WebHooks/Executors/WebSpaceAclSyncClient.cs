/*
 * Exposes web-space access-list operations, such as listing, fetching by id, adding, batch
 * upserting, deleting, suspending, activating and updating, as Task-returning calls. Each public
 * method builds an operation object from WebSpaceAclSyncFlows and runs it through Ply's
 * TplPrimitives.runAsTask. Most operations receive this client, so they reach the client's own
 * state and base-class members. The exception is getAllUsers, which receives an API client passed
 * in by the caller. Reads return plain values, options or dictionaries. Writes other than
 * UpdateWebSpaceAclAsync return an FSharpResult whose error side is GatewayWebSyncError.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using App.Connectors;
using Ply;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.WebHook.Client;
using SyncClientBase = Morph.Server.FSLogic.WebHooks.Executors.SyncClientBase;
using IWebSpaceAclSyncClient = Morph.Server.FSLogic.WebHooks.Interfaces.IWebSpaceAclSyncClient;
using AddWebSpaceAclEmailData = Morph.Server.FSLogic.Models.WebTasks.AddWebSpaceAclEmailData;
using BatchAclIds = Morph.Server.FSLogic.Models.WebTasks.BatchAclIds;
using BatchAddWebSpaceAclEmailData = Morph.Server.FSLogic.Models.WebTasks.BatchAddWebSpaceAclEmailData;
using BatchUpsertWebSpaceAclEmailResult = Morph.Server.FSLogic.Models.WebTasks.BatchUpsertWebSpaceAclEmailResult;
using GatewayWebSpaceAclFqn = Morph.Server.FSLogic.Models.WebTasks.GatewayWebSpaceAclFqn;
using UpdateGatewayWebSpaceAcl = Morph.Server.FSLogic.Models.WebTasks.UpdateGatewayWebSpaceAcl;
using WebSpaceAclItem = Morph.Server.FSLogic.Models.WebTasks.WebSpaceAclItem;

namespace Morph.Server.FSLogic.WebHooks.Executors
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public sealed class WebSpaceAclSyncClient : SyncClientBase, IWebSpaceAclSyncClient
  {
    /// <summary>
    /// This factory is not read anywhere in this class. It stays reachable to the flow operations,
    /// which receive the client instance.
    /// </summary>
    internal IWebHookApiClientFactory webHookApiClientFactory;

    /// <summary>
    /// The result is a bare array with no error case, so a failed fetch can only surface through
    /// the returned task.
    /// </summary>
    public Task<WebSpaceAclItem[]> GetAllWebSpaceUsersAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<WebSpaceAclItem[]>(new WebSpaceAclSyncFlows.GetAllWebSpaceUsersOperation(this, gatewayWebSpaceFqn, cancellationToken));
    }

    /// <summary>
    /// An absent entry comes back as None, distinct from a failed call, which has no value in this
    /// type and surfaces through the task.
    /// </summary>
    public Task<FSharpOption<WebSpaceAclItem>> GetById(GatewayWebSpaceAclFqn gatewayWebSpaceAclFqn, CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<FSharpOption<WebSpaceAclItem>>(new WebSpaceAclSyncFlows.GetWebSpaceAclByIdOperation(this, gatewayWebSpaceAclFqn, cancellationToken));
    }

    /// <summary>
    /// A rejected add comes back as the Error case rather than as a thrown exception, as far as the
    /// result type allows.
    /// </summary>
    public Task<FSharpResult<WebSpaceAclItem, GatewayWebSyncError>> AddWebUserAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, AddWebSpaceAclEmailData data, CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<FSharpResult<WebSpaceAclItem, GatewayWebSyncError>>(new WebSpaceAclSyncFlows.AddWebUserOperation(this, gatewayWebSpaceFqn, data, cancellationToken));
    }

    /// <summary>
    /// The batch variant takes the whole email list in one call and reports one combined result
    /// value on success.
    /// </summary>
    public Task<FSharpResult<BatchUpsertWebSpaceAclEmailResult, GatewayWebSyncError>> BatchUpsertWebSpaceAclAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, BatchAddWebSpaceAclEmailData data, CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<FSharpResult<BatchUpsertWebSpaceAclEmailResult, GatewayWebSyncError>>(new WebSpaceAclSyncFlows.BatchUpsertWebSpaceAclOperation(this, gatewayWebSpaceFqn, data, cancellationToken));
    }

    /// <summary>
    /// On success the result carries F# Unit, so the only information is whether it succeeded or
    /// which GatewayWebSyncError occurred.
    /// </summary>
    public Task<FSharpResult<Unit, GatewayWebSyncError>> BatchDeleteAclAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, BatchAclIds data, CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<FSharpResult<Unit, GatewayWebSyncError>>(new WebSpaceAclSyncFlows.BatchDeleteAclOperation(this, gatewayWebSpaceFqn, data, cancellationToken));
    }

    /// <summary>
    /// The suspension reason is an F# option: None passes no reason, and Some carries the text into
    /// the operation.
    /// </summary>
    public Task<FSharpResult<Unit, GatewayWebSyncError>> BatchUserSuspendAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, BatchAclIds data, FSharpOption<string> suspensionReason, CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<FSharpResult<Unit, GatewayWebSyncError>>(new WebSpaceAclSyncFlows.BatchUserSuspendOperation(this, gatewayWebSpaceFqn, data, suspensionReason, cancellationToken));
    }

    /// <summary>
    /// Unlike the other writes, this one has no Result wrapper. Its failures cannot be returned as
    /// GatewayWebSyncError values and reach the caller only through the task.
    /// </summary>
    public Task<WebSpaceAclItem> UpdateWebSpaceAclAsync(UpdateGatewayWebSpaceAcl command, CancellationToken cancellationToken) => TplPrimitives.runAsTask<WebSpaceAclItem>(new WebSpaceAclSyncFlows.UpdateWebSpaceAclOperation(this, command, cancellationToken));

    public Task<FSharpResult<Unit, GatewayWebSyncError>> BatchUserActivateAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, BatchAclIds data, CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<FSharpResult<Unit, GatewayWebSyncError>>(new WebSpaceAclSyncFlows.BatchUserActivateOperation(this, gatewayWebSpaceFqn, data, cancellationToken));
    }

    /// <summary>
    /// The returned dictionary is keyed by string; how the keys relate to the requested ids is
    /// decided inside the operation.
    /// </summary>
    public Task<IDictionary<string, WebSpaceAclItem>> GetByIds(GatewayWebSpaceFqn gatewayWebSpaceFqn, string[] aclIds, CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<IDictionary<string, WebSpaceAclItem>>(new WebSpaceAclSyncFlows.GetWebSpaceAclsByIdsOperation(this, gatewayWebSpaceFqn, aclIds, cancellationToken));
    }

    /// <summary>
    /// The attribute marks three curried groups of one argument each for F# callers. The operation
    /// here gets the given apiClient instead of this client.
    /// </summary>
    [CompilationArgumentCounts(new int[] {1, 1, 1})]
    internal Task<WebSpaceAclItem[]> getAllUsers(IWebSpaceUserClient apiClient, GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<WebSpaceAclItem[]>(new WebSpaceAclSyncFlows.GetAllUsersOperation(apiClient, gatewayWebSpaceFqn, cancellationToken));
    }
  }
}
