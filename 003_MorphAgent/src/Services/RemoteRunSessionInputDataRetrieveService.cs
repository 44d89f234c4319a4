/*
 * Fetches a run session's input data from the dispatcher over FastLine, given an input data token.
 * RetrieveInputAsync wraps the token in a transfer request DTO and returns whatever stream the
 * FastLine service yields for it.
 */
using Morph.Agent.FastLine;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.RPCModels;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Agent.Services;

/// <summary>
/// Service for retrieving run session input data via FastLine.
/// </summary>
internal class RemoteRunSessionInputDataRetrieveService : IRunSessionInputDataRetrieveService
{
    private readonly IDispatcherRPCServicesProxyPool _agentDispatherRpcClientsPool;
    private readonly IDispatcherFastLineService _fastLineService;

    public RemoteRunSessionInputDataRetrieveService(
        IDispatcherRPCServicesProxyPool agentDispatherRpcClientsPool,
        IDispatcherFastLineService fastLinePool)
    {
        _agentDispatherRpcClientsPool = agentDispatherRpcClientsPool;
        _fastLineService = fastLinePool;
    }

    public async Task<Stream> RetrieveInputAsync(
        string inputDataToken,
        CancellationToken cancellationToken)
    {
        // Only null is rejected here; an empty or whitespace token is still sent to the
        // dispatcher.
        if (inputDataToken == null)
            throw new ArgumentNullException(nameof(inputDataToken));

        var dto = new RunSessionInputDataTransferRequestDto
        {
            InputDataToken = inputDataToken
        };

        // ConfigureAwait(false) lets the continuation run without the caller's synchronization
        // context.
        return await _fastLineService.RetrieveInputDataAsync(dto, cancellationToken).ConfigureAwait(false);
    }
}
