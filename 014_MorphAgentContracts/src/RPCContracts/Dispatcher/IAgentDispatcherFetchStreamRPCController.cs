using System.Collections.Generic;
using System.ServiceModel;
using Morph.AgentContracts.RPCModels;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace Morph.AgentContracts.RPCContracts.Dispatcher {

	/// <summary>
	/// The grpc/dispatcher-fetch name is the gRPC route both sides bind to, so renaming it breaks
	/// calls. Streamed items are nullable, so consumers must handle null chunks.
	/// </summary>
	[Service ("grpc/dispatcher-fetch")]
	[ServiceContract]
	public interface IAgentDispatcherFetchStreamRPCController {


		/// <summary>
		/// Set up chunked data fetching given the request, which will be processed from the dispatcher.
		/// </summary>
		/// <param name="request"></param>
		/// <param name="context"></param>
		/// <returns>
		/// <see cref="InputDataChunk"/> carrying metadata or bytes
		/// </returns>
		[OperationContract]
		IAsyncEnumerable<InputDataChunk?> FetchRunSessionInputData (
			RunSessionInputDataTransferRequestDto request, CallContext context = default);


		/// <summary>
		/// Set up chunked data fetching of a given benchmark dataset.
		/// </summary>
		/// <param name="request"></param>
		/// <param name="context"></param>
		/// <returns>
		/// <see cref="BenchmarkDataChunk"/> carrying metadata or bytes
		/// </returns>
		[OperationContract]
		IAsyncEnumerable<BenchmarkDataChunk?> FetchBenchmarkData (BenchmarkDataRequestDto request,
			CallContext context = default);
	}
}
