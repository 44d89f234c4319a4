using System.ServiceModel;
using Morph.AgentContracts.RPCModels.AgentAuth;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace Morph.AgentContracts.RPCContracts.Dispatcher;

/// <summary>
/// Route name uses a dot form, unlike the "g/" prefix the other services use.
/// </summary>
[Service("grpc.agent-auth")]
[ServiceContract]
public interface IAgentAuthRpcController
{
    /// <summary>
    /// Exchange a one-time password (OTP from agent config) for a session token.
    /// This is the bootstrap authentication step before FastLine protocol.
    /// </summary>
    [OperationContract]
    Task<AgentAuthResponseDto> ExchangeOtpForSession(AgentAuthRequestDto request, CallContext context = default);
}
