using System.ServiceModel;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels.MutableState;
using Morph.AgentContracts.RPCModels.Repository;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace Morph.AgentContracts.RPCContracts.Dispatcher {

	/// <summary>
	/// Interface that encapsulates contract called from Agent towards push/pop online storage
	/// for Dispatcher owned mutable state
	/// involved parties:
	/// Agent, Dispatcher, MutableState online store.
	/// </summary>
	[Service ("grpc/mutable")]
	[ServiceContract]
	public interface IMutableStateRPCController {
		/// <summary>
		/// Reads one record and returns the same MutableStateDto shape that SetMutableState
		/// returns.
		/// </summary>
		[OperationContract]
		Task<MutableStateDto> GetMutableState (GetMutableStateRequestDto request, CallContext context = default);


		/// <summary>
		/// Replies with the stored state after the write instead of an empty acknowledgement.
		/// </summary>
		[OperationContract]
		Task<MutableStateDto> SetMutableState (SetMutableStateRequestDto request, CallContext context = default);


		/// <summary>
		/// The single and batch deletes share DeleteMutableStateResponseDto, so both report their
		/// results in one shape.
		/// </summary>
		[OperationContract]
		Task<DeleteMutableStateResponseDto> DeleteMutableState (DeleteMutableStateRequestDto request,
			CallContext context = default);


		[OperationContract]
		Task<DeleteMutableStateResponseDto> DeleteMutableStates (DeleteMutableStatesRequestDto request,
			CallContext context = default);


		/// <summary>
		/// Returns keys only; values come from GetMutableState or a snapshot.
		/// </summary>
		[OperationContract]
		Task<MutableStateKeyListDto> ListRecords (ListRecordsRequestDto request, CallContext context = default);


		/// <summary>
		/// Returns the whole state as one snapshot DTO rather than record by record.
		/// </summary>
		[OperationContract]
		Task<MutableStateSnapshotDto> GetMutableStateSnapshot (GetMutableStateSnapshotRequestDto request,
			CallContext context = default);


		/// <summary>
		/// Gets all credential-free-to-optionally-credentialed runtime connectors with their credential availability status.
		/// </summary>
		[OperationContract]
		Task<GetRepositoryConnectorsListResponseDto> GetRepositoryConnectors (
			GetRepositoryConnectorsListRequestDto request, CallContext context = default);
	}
}
