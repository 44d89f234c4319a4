/*
 * A gRPC controller that exchanges an agent's one-time bootstrap code for a session token through
 * the remote-agent session manager.
 */
using System.Threading.Tasks;
using Grpc.Core;
using Morph.AgentContracts.Authentication;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.AgentAuth;
using Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;
using ProtoBuf.Grpc;

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers
{
    public class AgentAuthRpcController : IAgentAuthRpcController
    {
        private readonly IRemoteRemoteAgentsSessionManager sessionManager;

        public AgentAuthRpcController(IRemoteRemoteAgentsSessionManager remoteRemoteAgentsSessionManager)
        {
            sessionManager = remoteRemoteAgentsSessionManager;
        }

        public Task<AgentAuthResponseDto> ExchangeOtpForSession(AgentAuthRequestDto request, CallContext context = default)
        {
            // On success the token is returned hex-encoded. On any failed exchange the method
            // throws PermissionDenied synchronously, because it is not async, rather than
            // returning a faulted task.
            if (sessionManager.TryExchangeBootstrap(request.AgentId, request.BootstrapCode, out var sessionToken))
            {
                return Task.FromResult(new AgentAuthResponseDto { SessionToken = sessionToken.ToHexString() });
            }

            throw new RpcException(new Status(StatusCode.PermissionDenied, "Invalid bootstrap code"));
        }
    }
}
