/*
 * Declares a code-first gRPC service contract for protobuf-net.Grpc with three calls: report a
 * stage, resolve a server file, and dismiss an input dataset ticket.
 */
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.ServiceModel;
using Morph.AgentContracts.RPCModels.Configuration;
using Morph.AgentContracts.RPCModels.DatasetExchange;


namespace Morph.AgentContracts.RPCContracts.Dispatcher
{
    /// <summary>
    /// This name forms the gRPC route, so clients and server must both use it.
    /// </summary>
    [Service("grpc/dispatcher")]
    [ServiceContract]
    public interface IAgentDispatcherRPCController
    {
        /// <summary>
        /// CallContext defaults, so callers may omit it and still pass headers or cancellation when
        /// needed.
        /// </summary>
        [OperationContract]
        Task ReportAgentStage(ReportAgentStageRequest reportAgentStageRequest, CallContext context = default);

        [OperationContract]
        Task<ResolveServerFileResponse> ResolveServerFile(ResolveServerFileRequest resolveServerFileRequest, CallContext context = default);

        [OperationContract]
        Task DismissInputDatasetTicket(DismissInputDatasetTicketRequestDto request, CallContext context = default);
    }
}
