/*
 * Forwards shared-memory operations (store, read, delete, list, increment and batch read) from the
 * agent to the dispatcher over RPC. Each method takes a shared-memory controller client from the
 * injected pool and turns the optional F# space name into a string or null. It then converts the
 * cell values and enum options into request DTOs, awaits the remote call and converts the reply
 * back into model types. The pool is the only state, so calls are independent and need no set
 * order.
 */
using Microsoft.FSharp.Core;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.SharedMemory;
using Morph.CSContracts;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.MutableStateProvider;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using AgentSharedMem = Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders.SharedMemoryDtoBuilder;

namespace Morph.Agent.Services;

public class AgentSharedMemoryShim(IDispatcherRPCServicesProxyPool agentDispatcherRpcClientsPool) : ISharedMemoryShim
{
    /// <summary>
    /// The pool is the only dependency kept. Each method asks it for a client per call instead of
    /// holding one across calls.
    /// </summary>
    private readonly IDispatcherRPCServicesProxyPool _agentDispatcherRpcClientsPool = agentDispatcherRpcClientsPool;


    /// <summary>
    /// This overload nests a ShareMemoryRememberRequestDto inside the RPC request, while the other
    /// Remember overload sends the same fields flat through RememberValue.
    /// </summary>
    public async Task<Cell> Remember(FSharpOption<string> spaceName, ShareMemoryRememberRequest request, CancellationToken token)
    {
        var client = _agentDispatcherRpcClientsPool.Get<ISharedMemoryRPCController>();

        // Some "orders" is sent as "orders" and None is sent as null, so the request then names no
        // space.
        var spaceNameStr = spaceName.IsSome() ? spaceName.Value : null;
        var rememberRequest = new ShareMemoryRememberRequestDto
        {
            Key = request.Key,
            Value = SharedMemoryDtoBuilder.ToCellDto(request.Value),
            OverwriteBehavior = request.OverwriteBehavior.ToString()
        };
        var rpcRequest = new RememberRequestDto
        {
            SpaceName = spaceNameStr,
            Request = rememberRequest
        };

        // The returned cell is whatever the dispatcher reports after the write, converted back
        // from its DTO. No local copy of the value is used.
        var result = await client.Remember(rpcRequest).ConfigureAwait(false);
        return AgentSharedMem.FromCellDto(result);
    }

    /// <summary>
    /// This is the flat form of Remember. Key, value and overwrite option sit directly on
    /// RememberValueRequestDto beside the space name.
    /// </summary>
    public async Task<Cell> Remember(FSharpOption<string> spaceName, string key, Cell value, OverwriteBehavior overwriteBehavior, CancellationToken token)
    {

        var client = _agentDispatcherRpcClientsPool.Get<ISharedMemoryRPCController>();

        var spaceNameStr = spaceName.IsSome() ? spaceName.Value : null;
        var cellDto = SharedMemoryDtoBuilder.ToCellDto(value);
        var request = new RememberValueRequestDto
        {
            SpaceName = spaceNameStr,
            Key = key,
            Value = cellDto,
            OverwriteBehavior = overwriteBehavior.ToString()
        };

        var result = await client.RememberValue(request).ConfigureAwait(false);
        return AgentSharedMem.FromCellDto(result);
    }

    /// <summary>
    /// failIfMissing is passed through unchanged. What happens when the key is absent is decided by
    /// the dispatcher's reply, not here.
    /// </summary>
    public async Task<Cell> Recall(FSharpOption<string> spaceName, string key, bool failIfMissing, CancellationToken token)
    {
        var client = _agentDispatcherRpcClientsPool.Get<ISharedMemoryRPCController>();
        var spaceNameStr = spaceName.IsSome() ? spaceName.Value : null;
        var request = new RecallRequestDto
        {
            SpaceName = spaceNameStr,
            Key = key,
            FailIfMissing = failIfMissing
        };
        var cellDto = await client.Recall(request).ConfigureAwait(false);
        return AgentSharedMem.FromCellDto(cellDto);
    }

    /// <summary>
    /// The result is the count field of the dispatcher's response, returned as is.
    /// </summary>
    public async Task<long> Forget(FSharpOption<string> spaceName, string key, bool failIfMissing, CancellationToken token)
    {
        var client = _agentDispatcherRpcClientsPool.Get<ISharedMemoryRPCController>();
        var spaceNameStr = spaceName.IsSome() ? spaceName.Value : null;
        var request = new ForgetRequestDto
        {
            SpaceName = spaceNameStr,
            Key = key,
            FailIfMissing = failIfMissing
        };
        var response = await client.Forget(request).ConfigureAwait(false);
        return response.Count;
    }

    /// <summary>
    /// offset and maxCount default to 0 and are copied into the request unchanged. No paging or
    /// limit is applied on this side.
    /// </summary>
    public async Task<List<SharedMemoryListRecord>> List(FSharpOption<string> spaceName, string keyPrefix, CancellationToken token, int offset = 0, int maxCount = 0)
    {
        var client = _agentDispatcherRpcClientsPool.Get<ISharedMemoryRPCController>();
        var spaceNameStr = spaceName.IsSome() ? spaceName.Value : null;
        var request = new ListRequestDto
        {
            SpaceName = spaceNameStr,
            KeyPrefix = keyPrefix,
            Offset = offset,
            MaxCount = maxCount
        };
        var response = await client.List(request).ConfigureAwait(false);
        return AgentSharedMem.FromListResponseDto(response);
    }

    /// <summary>
    /// The increment amount travels as a cell DTO and the missing-key option travels by its enum
    /// name. The returned cell comes from the dispatcher's response.
    /// </summary>
    public async Task<Cell> Increment(FSharpOption<string> spaceName, string key, Cell value, MissingKeyBehavior missingKeyBehavior, CancellationToken token)
    {
        var client = _agentDispatcherRpcClientsPool.Get<ISharedMemoryRPCController>();
        var spaceNameStr = spaceName.IsSome() ? spaceName.Value : null;
        var cellDto = SharedMemoryDtoBuilder.ToCellDto(value);
        var request = new IncrementRequestDto
        {
            SpaceName = spaceNameStr,
            Key = key,
            Value = cellDto,
            MissingKeyBehavior = missingKeyBehavior.ToString()
        };
        var result = await client.Increment(request).ConfigureAwait(false);
        return AgentSharedMem.FromCellDto(result);
    }

    /// <summary>
    /// Unlike the other methods, the space name goes on the outer wrapper, while the keys and the
    /// not-found option sit on the inner request.
    /// </summary>
    public async Task<List<SharedMemoryListRecord>> RecallList(FSharpOption<string> spaceName, string[] keys, SharedMemoryRecallKeyNotFoundOption keyNotFoundOption, CancellationToken token)
    {
        var client = _agentDispatcherRpcClientsPool.Get<ISharedMemoryRPCController>();
        var spaceNameStr = spaceName.IsSome() ? spaceName.Value : null;
        var recallListRequestDto = new SharedMemoryRecallListRequestDto
        {
            Keys = keys,
            KeyNotFoundOption = keyNotFoundOption.ToString()
        };
        var request = new RecallListRequestWrapperDto
        {
            SpaceName = spaceNameStr,
            Request = recallListRequestDto
        };
        var response = await client.RecallList(request).ConfigureAwait(false);
        // This uses the same list-response converter as List, so both methods return records in
        // the same shape.
        return AgentSharedMem.FromListResponseDto(response);
    }
}
