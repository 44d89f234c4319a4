/*
 * Serves run-session requests for a remote computing agent over RPC. Each call fetches an
 * IRunSessionRPCController from the shared proxy pool, runs inside the base class's
 * UnMapResultAsync wrapper, and converts between server models and RPC DTOs. Arguments are
 * null-checked before any remote call is made.
 */
using System;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCContracts.Shared;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Services.ComputingAgents;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy
{
    class RunSessions: RemoteAgentInteractionBase, IRunSessions
    {
        private readonly IAgentsRPCServicesProxyPool servicesProxyPool;

        public RunSessions(IAgentsRPCServicesProxyPool servicesProxyPool)
        {
            this.servicesProxyPool = servicesProxyPool;
        }

        public async Task<RunSessionInfo> Cancel(string runSessionToken)
        {
            // The check sits outside the wrapper, so a null token raises ArgumentNullException
            // directly and never reaches the RPC layer.
            if (runSessionToken == null) throw new ArgumentNullException(nameof(runSessionToken));

            return await UnMapResultAsync(async () =>
            {
                await this.servicesProxyPool.Get<IRunSessionRPCController>().Cancel(runSessionToken);

                // The RPC Cancel result is not read, so the returned info carries only the token
                // that was passed in; other fields keep their defaults.
                return  new RunSessionInfo { RunSessionToken = runSessionToken  };
            });
        }

        public RunSessionInfo GetInfo(Guid runSessionId)
        {
            throw new NotSupportedException();
        }

        public async Task<RunSessionStartResponse> Start(RunSessionStartRequest runSessionStartRequest)
        {
            if (runSessionStartRequest == null) throw new ArgumentNullException(nameof(runSessionStartRequest));

            return await UnMapResultAsync(async () =>
            {
                // Maps the server request to its RPC DTO; only RunSessionToken and Tag from the
                // RPC response are kept in the returned object.
                var dto = RunSessionStartRequestDtoBuilder.ToDto(runSessionStartRequest);
                var runSessionStartResponseDto = await this.servicesProxyPool.Get<IRunSessionRPCController>().StartProject(dto);
                return new RunSessionStartResponse(runSessionStartResponseDto.RunSessionToken, runSessionStartResponseDto.Tag);
            });
        }
    }
}
