using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace Morph.AgentContracts.RPCContracts.Dispatcher {

	/// <summary>
	/// Looks similar to <see cref="IAgentDispatcherFetchStreamRPCController">FetchingRPCContracts</see>
	/// but in this case these requests will be initiated from the Agent to the dispatcher.
	/// <para>
	/// See sequence diagram for more details about how Agent integrates with the Dispatcher.
	/// </para>
	/// </summary>
	[Service ("grpc/dispatcher-stream")]
	[ServiceContract]
	public interface IAgentDispatcherStreamingRPCController {
		/// <summary>
		/// Upload run session result to the Dispatcher using streaming (chunk based approach).
		/// NOTE: Specially when uploading results this chunk based approach
		/// is the desired way for DataTransfer between Dispatcher &lt;--&gt; Agent.
		/// This approach should not open up new network connections, already open tunnels
		/// for communication are being re-used and to lower down number of open connections.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		[OperationContract]
		Task<RunSessionResultPushDataTransferResponseDto> UploadRunSessionResult (
			IAsyncEnumerable<RunSessionResultChunk> stream,
			CallContext context = default);


		/// <summary>
		/// Runs Session Preview allows full result end to send a preview only version
		/// of the result which is used afterwards in diff creation and in viewing preview
		/// result in Dispatcher (knows about preview length etc.).
		/// </summary>
		[OperationContract]
		Task<RunSessionResultPushDataTransferResponseDto> UploadRunSessionResultWithPreview (
			IAsyncEnumerable<RunSessionResultChunk> stream, CallContext context = default);


		/// <summary>
		/// Think of PartialResults as result fragments which are supposed to be uploaded
		/// during Run execution, stitched together and sent to client at the end of the run.
		/// Partial results are used when downloading catalog items in Run scope, in that case
		/// downloaded data is split into fragments and sent gradually to the dispatcher (back to the client).
		/// </summary>
		[OperationContract]
		Task<RunSessionPartialResultTransferResponseDto> UploadRunSessionPartialResult (
			IAsyncEnumerable<PartialResultChunk> stream, CallContext context = default);


		/// <summary>
		/// Retrieves a dataset from a downloaded catalog item referencing its ticket
		/// and uploads it to the Dispatcher (or some other authenticated sink processor).
		/// The downloaded datasets are a way of feeding back big amounts of data to the client
		/// via M1 project.
		/// </summary>
		/// <param name="request">downloaded request setups the stage for request catalog item fetching</param>
		/// <param name="context"></param>
		/// <returns>datasets in bytes</returns>
		[OperationContract]
		IAsyncEnumerable<CatalogResultDatasetDownloadChunk?> DownloadCatalogResultDataset (
			CatalogResultDatasetDownloadRequestDto request, CallContext context = default);


		/// <summary>
		/// Returns a file dataset input dataset given a ticket assigned to it.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		[OperationContract]
		IAsyncEnumerable<InputDatasetDownloadChunk?> DownloadInputDatasetByTicket (
			InputDatasetDownloadRequestDto request, CallContext context = default);
	}
}
