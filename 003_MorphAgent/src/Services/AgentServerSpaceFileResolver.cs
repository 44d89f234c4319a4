/*
 * Turns a file path inside a server space into a local file path by asking the dispatcher over
 * RPC. The request DTO is built from the initiator context, space name, relative path and access
 * mode. It is then wrapped with this agent's instance id from its startup options, and the
 * response's FilePath is returned as is.
 */
using Morph.Agent.Model;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Microsoft.Extensions.Options;

namespace Morph.Agent.Services;

internal class AgentServerSpaceFileResolver : IServerSpaceFileResolver
{
    private readonly IDispatcherRPCServicesProxyPool _agentDispatherRPCClientsPool;
    /// <summary>
    /// Startup options are read once in the constructor and kept here, so every request uses the
    /// same AgentInstanceId.
    /// </summary>
    private readonly AgentStartupParameters _agentStartupParameters;

    public AgentServerSpaceFileResolver(
        IDispatcherRPCServicesProxyPool agentDispatherRPCClientsPool,
        IOptions<AgentStartupParameters> agentStartupParameters)
    {
        _agentDispatherRPCClientsPool = agentDispatherRPCClientsPool;
        _agentStartupParameters = agentStartupParameters.Value;
    }

    public async Task<string> ResolveServerFileAsLocalFile(
        InitiatorContextDescriptor initiatorContextDescriptor,
        string spaceName,
        string relativeFilePath,
        ServerSpaceFileAccessMode accessMode)
    {
        // The access mode is part of the DTO, so the dispatcher receives it together with the
        // path.
        var rpcRequestDto = ResolveServerFileAsLocalFileRequestDtoBuilder.ToDto(
            initiatorContextDescriptor,
            spaceName,
            relativeFilePath,
            accessMode);

        // Wrap request with AgentInstanceId
        var requestWithInstanceId = new ResolveServerFileRequest
        {
            AgentInstanceId = _agentStartupParameters.AgentInstanceId,
            Payload = rpcRequestDto
        };

        // Unlike the issue operations, this goes to the dispatcher controller rather than the
        // catalog-operations controller.
        var rpcResponseDto = await _agentDispatherRPCClientsPool
            .Get<IAgentDispatcherRPCController>()
            .ResolveServerFile(requestWithInstanceId)
            .ConfigureAwait(false);

        // The path comes back exactly as the dispatcher supplied it, with no check here that the
        // file exists.
        return rpcResponseDto.FilePath;
    }
}
