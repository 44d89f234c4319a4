using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services.DatasetExchange;

namespace Morph.Server.BusinessLogic.AgentSdk.FastLine
{
    /// <summary>
    /// The dispatcher's side of an agent's result upload: the segmented body (one Full segment) is
    /// published into the space's result store, and the ticket goes back to the agent.
    /// </summary>
    [FastLineOperation(FastLineOperations.RunSessionResult)]
    public sealed class RunSessionResultUploadHandler(IRunSessionResultPublishingService resultPublishingService) : IFastLineUploadHandler
    {
        public async Task<UploadResponse> HandleAsync(StreamMetadata metadata, byte[] requestPayload, Stream stream, FastLineConnectionContext context, CancellationToken ct)
        {
            var request = RequestSerializer.Deserialize<RunSessionResultMetadata>(requestPayload)
                ?? throw new InvalidOperationException("RunSessionResultMetadata is required");
            using var body = await SegmentedResultBody.ReadAsync(request.Segments, stream, ct).ConfigureAwait(false);
            var ticket = await resultPublishingService.PublishAsync(body.Get(ResultSegmentKind.Full)!, request.SpaceName, request.TableName, ct).ConfigureAwait(false);
            return UploadResponse.From(new RunSessionResultPushDataTransferResponseDto { TicketId = ticket.TicketContent });
        }
    }

    /// <summary>
    /// As <see cref="RunSessionResultUploadHandler"/>, with the preview segment that comes before the full one.
    /// </summary>
    [FastLineOperation(FastLineOperations.RunSessionResultWithPreview)]
    public sealed class RunSessionResultWithPreviewUploadHandler(IRunSessionResultPublishingService resultPublishingService) : IFastLineUploadHandler
    {
        public async Task<UploadResponse> HandleAsync(StreamMetadata metadata, byte[] requestPayload, Stream stream, FastLineConnectionContext context, CancellationToken ct)
        {
            var request = RequestSerializer.Deserialize<RunSessionResultMetadata>(requestPayload)
                ?? throw new InvalidOperationException("RunSessionResultMetadata is required");
            using var body = await SegmentedResultBody.ReadAsync(request.Segments, stream, ct).ConfigureAwait(false);
            var ticket = await resultPublishingService.PublishWithPreviewAsync(body.Get(ResultSegmentKind.Full)!, body.Get(ResultSegmentKind.Preview),
                request.SpaceName, request.TableName, ct).ConfigureAwait(false);
            return UploadResponse.From(new RunSessionResultPushDataTransferResponseDto { TicketId = ticket.TicketContent });
        }
    }

    /// <summary>
    /// One part of a streamed response, kept under the id the agent gives; the same id goes back.
    /// </summary>
    [FastLineOperation(FastLineOperations.PartialResult)]
    public sealed class PartialResultUploadHandler(IRunSessionResultPublishingService resultPublishingService) : IFastLineUploadHandler
    {
        public async Task<UploadResponse> HandleAsync(StreamMetadata metadata, byte[] requestPayload, Stream stream, FastLineConnectionContext context, CancellationToken ct)
        {
            var request = RequestSerializer.Deserialize<PartialResultMetadata>(requestPayload)
                ?? throw new InvalidOperationException("PartialResultMetadata is required");
            await resultPublishingService.SavePartialData(stream, request.Id, ct).ConfigureAwait(false);
            return UploadResponse.From(new RunSessionPartialResultTransferResponseDto { Id = request.Id });
        }
    }

    /// <summary>
    /// The input data of a run session, served to the agent from the stream linked under its token.
    /// </summary>
    [FastLineOperation(FastLineOperations.InputData)]
    public sealed class InputDataDownloadHandler(IRunSessionInputDataStorage runSessionInputDataStorage) : IFastLineDownloadHandler
    {
        public Task<DownloadResponse> HandleAsync(StreamMetadata metadata, byte[] requestPayload, FastLineConnectionContext context, CancellationToken ct)
        {
            var request = RequestSerializer.Deserialize<RunSessionInputDataTransferRequestDto>(requestPayload)
                ?? throw new InvalidOperationException("RunSessionInputDataTransferRequest is required");
            var stream = runSessionInputDataStorage.Retrieve(request.InputDataToken);
            return Task.FromResult(new DownloadResponse
            {
                Metadata = new StreamMetadata
                {
                    ExpectedSize = stream.CanSeek ? stream.Length : null,
                    OperationType = FastLineOperations.InputData,
                },
                Stream = stream,
            });
        }
    }

    /// <summary>
    /// An input dataset the web console holds under a ticket, served to the agent that was handed the
    /// ticket; a ticket that is not there is answered as not found, with no content.
    /// </summary>
    [FastLineOperation(FastLineOperations.InputDatasetByTicket)]
    public sealed class InputDatasetByTicketDownloadHandler(IWebConsoleDatasetExchangeStore webConsoleDatasetExchangeStore) : IFastLineDownloadHandler
    {
        public async Task<DownloadResponse> HandleAsync(StreamMetadata metadata, byte[] requestPayload, FastLineConnectionContext context, CancellationToken ct)
        {
            var request = RequestSerializer.Deserialize<InputDatasetDownloadRequestDto>(requestPayload)
                ?? throw new InvalidOperationException("InputDatasetDownloadRequest is required");
            var container = await webConsoleDatasetExchangeStore.OpenReadAsync(request.Ticket, request.SpaceName, ct).ConfigureAwait(false);
            if (container.IsNotFound)
            {
                await container.DisposeAsync().ConfigureAwait(false);
                return DownloadResponse.Create(new StreamMetadata { OperationType = FastLineOperations.InputDatasetByTicket }, Stream.Null,
                    new InputDatasetDownloadMetadataDto { IsNotFound = true });
            }

            // The container's stream goes out as the content; it is disposed once sent.
            return DownloadResponse.Create(
                new StreamMetadata { ExpectedSize = container.EstimatedSize, OperationType = FastLineOperations.InputDatasetByTicket },
                container.Stream,
                new InputDatasetDownloadMetadataDto { EstimatedSize = container.EstimatedSize });
        }
    }
}
