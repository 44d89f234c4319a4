using System.ServiceModel;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels.Triggers;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace Morph.AgentContracts.RPCContracts.Dispatcher {

	/// <summary>
	/// Group of contracts related to Triggers functionality.
	/// </summary>
	[Service ("grpc/triggers")]
	[ServiceContract]
	public interface ITriggersRPCController {
		/// <summary>
		/// Send messages to query events from the Agent's Message Queue.
		/// </summary>
		[OperationContract]
		Task ReceiveMessage (HostedExecutorMessageEnvelopeDto envelopeDto, CallContext context = default);

		/// <summary>
		/// The DataStore calls travel on the grpc/triggers route, separate from the shared-memory
		/// service.
		/// </summary>
		[OperationContract]
		Task<DataStoreRememberResponseDto> DataStoreRemember (DataStoreRememberRequestDto request,
			CallContext context = default);


		[OperationContract]
		Task<DataStoreRecallResultDto> DataStoreRecall (DataStoreRecallRequestDto request,
			CallContext context = default);


		/// <summary>
		/// Unlike Remember and Recall, this returns no payload, so only a faulted Task reports
		/// failure.
		/// </summary>
		[OperationContract]
		Task DataStoreForget (DataStoreForgetRequestDto request, CallContext context = default);
	}
}
