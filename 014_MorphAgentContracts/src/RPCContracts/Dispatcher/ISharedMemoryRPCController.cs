/*
 * Declares a code-first gRPC service, routed as "grpc/memory" through protobuf-net.Grpc, for
 * storing, reading, listing, incrementing and removing shared memory cells. Every operation is
 * unary: one request DTO plus an optional CallContext go in, and one awaited response DTO comes
 * out; no operation streams.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels.SharedMemory;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace Morph.AgentContracts.RPCContracts.Dispatcher {

	[Service ("grpc/memory")]
	[ServiceContract]
	public interface ISharedMemoryRPCController {
		#region create-like operations

		[OperationContract]
		Task<SharedMemoryCellDto> Remember (RememberRequestDto request, CallContext context = default);


		[OperationContract]
		Task<SharedMemoryCellDto> RememberValue (RememberValueRequestDto request, CallContext context = default);

		#endregion

		#region query operations

		[OperationContract]
		Task<SharedMemoryCellDto> Recall (RecallRequestDto request, CallContext context = default);

		#endregion

		#region destructive operations

		[OperationContract]
		Task<ForgetResponseDto> Forget (ForgetRequestDto request, CallContext context = default);

		#endregion

		#region coordination operations

		[OperationContract]
		Task<SharedMemoryListResponseDto> List (ListRequestDto request, CallContext context = default);


		[OperationContract]
		Task<SharedMemoryCellDto> Increment (IncrementRequestDto request, CallContext context = default);


		/// <summary>
		/// Takes a wrapper DTO and, like List, answers with SharedMemoryListResponseDto rather than
		/// a single cell.
		/// </summary>
		[OperationContract]
		Task<SharedMemoryListResponseDto> RecallList (RecallListRequestWrapperDto request,
			CallContext context = default);

		#endregion
	}
}
