/*
 * Declares the dispatcher transfer calls an agent uses to move run-session data as streams:
 * uploading results and partial results with their metadata, fetching input and benchmark data,
 * and downloading datasets together with their metadata.
 */
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.FastLine;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model.RunSessionResult;
using System.Buffers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ProtoBuf.Grpc;

namespace Morph.Agent.FastLine
{
    public interface IDispatcherFastLineService
    {
        Task<ResultTicket> UploadRunSessionResultAsync(
            Stream dataStream,
            RunSessionResultMetadata metadata,
            CancellationToken ct = default);

        Task<ResultTicket> UploadRunSessionResultWithPreviewAsync(
            Stream dataStream,
            RunSessionResultMetadata metadata,
            CancellationToken ct = default);

        /// <summary>
        /// Partial results answer with a transfer response DTO instead of a ResultTicket.
        /// </summary>
        Task<RunSessionPartialResultTransferResponseDto> SavePartialResultAsync(
            Stream dataStream,
            PartialResultMetadata metadata,
            CancellationToken ct = default);

        /// <summary>
        /// Input and benchmark retrieval return only a stream, with no separate metadata.
        /// </summary>
        Task<Stream> RetrieveInputDataAsync(RunSessionInputDataTransferRequestDto request, CancellationToken ct = default);

        Task<Stream> RetrieveBenchmarkDataAsync(
            BenchmarkDataRequestDto request,
            CancellationToken ct = default);

        /// <summary>
        /// Both download calls return the metadata and the data stream as one tuple, so a caller
        /// gets both from a single await.
        /// </summary>
        Task<(CatalogResultDatasetDownloadMetadataDto metadata, Stream dataStream)> DownloadCatalogResultDatasetAsync(
            CatalogResultDatasetDownloadRequestDto request,
            CancellationToken ct = default);

        Task<(InputDatasetDownloadMetadataDto metadata, Stream dataStream)> DownloadInputDatasetByTicketAsync(
            InputDatasetDownloadRequestDto request,
            CancellationToken ct = default);
    }
}
