/*
 * Client for run sessions on a remote agent. It starts a project, fails or cancels one session by
 * its token, or fails all sessions, each through the run-session controller taken from the proxy
 * pool. Arguments are checked for null before any call is sent.
 */
using System;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Services.ComputingAgents;


namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy;

internal class RunSessionsRemoteClient : IRunSessionsClient
{
    private readonly IAgentsRPCServicesProxyPool servicesProxyPool;
    
    public RunSessionsRemoteClient(IAgentsRPCServicesProxyPool servicesProxyPool)
    {
        this.servicesProxyPool = servicesProxyPool;
    }


    /// <summary>
    /// The reason may be null and is passed on unchanged. The token is sent as the request's
    /// ComputationId.
    /// </summary>
    public async Task<RunSessionInfo> Fail(string runSessionToken, string? reason)
    {
        if (runSessionToken == null)
        {
            throw new ArgumentNullException(nameof(runSessionToken));
        }
        FailRunSessionRequestDto failRunSessionRequest = new FailRunSessionRequestDto
        {
            ComputationId = runSessionToken,
            Reason = reason
        };
        await servicesProxyPool.Get<IRunSessionRPCController>().Fail(failRunSessionRequest).ConfigureAwait(false);
        // The returned info is built locally from the input token and does not come from the
        // agent's reply.
        return new RunSessionInfo
        {
            RunSessionToken = runSessionToken
        };
    }

    /// <summary>
    /// Although the parameter is declared nullable, a null reason throws ArgumentNullException
    /// before anything is sent.
    /// </summary>
    public async Task ForceAllToFail(string? reason)
    {
        if (reason == null)
        {
            throw new ArgumentNullException(nameof(reason));
        }
        ForceAllToFailRequestDto forceAllToFailRequest = new ForceAllToFailRequestDto
        {
            Reason = reason
        };
        await servicesProxyPool.Get<IRunSessionRPCController>().ForceAllToFail(forceAllToFailRequest).ConfigureAwait(false);
    }

    public async Task<RunSessionInfo> Cancel(string runSessionToken)
    {
        if (runSessionToken == null)
        {
            throw new ArgumentNullException(nameof(runSessionToken));
        }
        CancelRunSessionRequestDto cancelRunSessionRequest = new CancelRunSessionRequestDto
        {
            ComputationId = runSessionToken
        };
        await servicesProxyPool.Get<IRunSessionRPCController>().Cancel(cancelRunSessionRequest).ConfigureAwait(false);
        return new RunSessionInfo
        {
            RunSessionToken = runSessionToken
        };
    }

    public async Task<RunSessionStartResponse> Start(RunSessionStartRequest runSessionStartRequest)
    {
        if (runSessionStartRequest == null)
        {
            throw new ArgumentNullException(nameof(runSessionStartRequest));
        }
        RunSessionStartRequestDto runSessionStartRequestDto = RunSessionStartRequestDtoBuilder.ToDto(runSessionStartRequest);
        // The request is converted by RunSessionStartRequestDtoBuilder, and the only value kept
        // from the reply is its ComputationId.
        RunSessionStartResponseDto runSessionStartResponseDto = await servicesProxyPool.Get<IRunSessionRPCController>().StartProject(runSessionStartRequestDto).ConfigureAwait(false);
        return new RunSessionStartResponse(runSessionStartResponseDto.ComputationId);
    }
}
