/*
 * Declares the gRPC contract for driving run sessions: starting a project run, and moving sessions
 * into cancelled or failed states.
 */
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.RunSessions;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Morph.AgentContracts.RPCContracts
{
    [Service("g/run")]
    [ServiceContract]
    public interface IRunSessionRPCController
    {
        [OperationContract]
        Task<RunSessionStartResponseDto> StartProject(RunSessionStartRequestDto runSessionStartRequestDto, CallContext context = default);

        [OperationContract]
        Task<RunSessionInfoDto> Cancel(CancelRunSessionRequestDto request, CallContext context = default);

        /// <summary>
        /// Cancel and Fail each answer with the session's RunSessionInfoDto. ForceAllToFail returns
        /// only a Task, so its caller receives no per-session result.
        /// </summary>
        [OperationContract]
        Task<RunSessionInfoDto> Fail(FailRunSessionRequestDto request, CallContext context = default);

        [OperationContract]
        Task ForceAllToFail(ForceAllToFailRequestDto request, CallContext context = default);
    }
}
