/*
 * Backs the trigger data store with RPC calls to the dispatcher. Each operation gets a triggers
 * controller client from the pool and sends the trigger instance key and execution id as strings.
 * Remember sends raw string data and returns an etag Guid. Recall sends that etag back and
 * converts the response into a DataStoreRecallResult, and forget sends only the two ids.
 */
using Microsoft.Extensions.Options;
using Morph.Agent.Model;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.Triggers;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Services.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers;
using System;
using System.Threading.Tasks;

namespace Morph.Agent.Services;
internal class AgentTriggersDataStoreClient(IOptions<AgentStartupParameters> agentStartupParameters, IDispatcherRPCServicesProxyPool dispatherRpcClientsPool) : ITriggersDataStoreClient
{
    private readonly IOptions<AgentStartupParameters> _agentStartupParameters = agentStartupParameters;
    private readonly IDispatcherRPCServicesProxyPool _dispatherRpcClientsPool = dispatherRpcClientsPool;

    /// <summary>
    /// The returned Guid is the response's Etag. Callers pass it to TryRecall to name the stored
    /// version they expect.
    /// </summary>
    public async Task<Guid> RememberAsync(TriggerExecutorInstanceKey triggerInstanceId, TriggerExecutionId triggerExecutionId, string rawString, System.Threading.CancellationToken ct)
    {
        var rpcClient = _dispatherRpcClientsPool.Get<ITriggersRPCController>();
        var rpcRequest = new DataStoreRememberRequestDto
        {
            TriggerInstanceKey = triggerInstanceId.AsString(),
            TriggerExecutionId = triggerExecutionId.AsString(),
            Data = rawString
        };
        var response = await rpcClient.DataStoreRemember(rpcRequest).ConfigureAwait(false);
        return response.Etag;
    }

    /// <summary>
    /// Nothing is returned. The task completes once the dispatcher answers, and RPC errors
    /// propagate.
    /// </summary>
    public async Task ForgetAsync(TriggerExecutorInstanceKey triggerInstanceId, TriggerExecutionId triggerExecutionId, System.Threading.CancellationToken ct)
    {
        var rpcClient = _dispatherRpcClientsPool.Get<ITriggersRPCController>();
        var rpcRequest = new DataStoreForgetRequestDto
        {
            TriggerInstanceKey = triggerInstanceId.AsString(),
            TriggerExecutionId = triggerExecutionId.AsString()
        };
        await rpcClient.DataStoreForget(rpcRequest).ConfigureAwait(false);
    }

    /// <summary>
    /// The ids are turned into strings once and reused for both the format check and the request,
    /// so the checked text is exactly what gets sent.
    /// </summary>
    public async Task<DataStoreRecallResult> TryRecall(TriggerExecutorInstanceKey triggerInstanceId, TriggerExecutionId triggerExecutionId, Guid etag, System.Threading.CancellationToken ct)
    {
        var rpcClient = _dispatherRpcClientsPool.Get<ITriggersRPCController>();
        var triggerInstanceIdStr = triggerInstanceId.AsString();
        // The parsed value is discarded. If parsing throws, the exception leaves the method before
        // any request is sent.
        _ = TriggerExecutorInstanceKey.FromString(triggerInstanceIdStr); // Validate format
        var triggerExecutionIdStr = triggerExecutionId.AsString();
        _ = TriggerExecutionId.FromString(triggerExecutionIdStr); // Validate format
        var rpcRequest = new DataStoreRecallRequestDto
        {
            TriggerInstanceKey = triggerInstanceIdStr,
            TriggerExecutionId = triggerExecutionIdStr,
            Etag = etag
        };
        var response = await rpcClient.DataStoreRecall(rpcRequest).ConfigureAwait(false);
        // The caller's etag travels in the request. How a mismatch or a missing entry is reported
        // depends on the response that ToModel converts.
        return DataStoreRecallResultDtoBuilder.ToModel(response);
    }
}
