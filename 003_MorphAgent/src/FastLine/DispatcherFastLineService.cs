/*
 * Client side of the FastLine named-pipe link to the dispatcher, which the agent uses to push run
 * results and to pull input, catalog and benchmark data. Every public method serializes its
 * request DTO into a payload tagged with an operation name. It then goes through one of two
 * private helpers: SendStreamAsync for uploads and RequestStreamAsync for downloads. Each helper
 * creates a fresh client from the factory and addresses the pipe name fixed at construction.
 * Upload methods turn the reply payload into a DTO, and download methods return a content stream
 * that the caller must dispose.
 */
using Microsoft.Extensions.Options;
using Morph.Agent.Model;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.FastLine.Client;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model.RunSessionResult;
using System.IO;

namespace Morph.Agent.FastLine;

/// <summary>
/// Keeps only the pipe name and the factory and holds no per-call state, so concurrent calls each
/// work with their own client.
/// </summary>
public sealed class DispatcherFastLineService : IDispatcherFastLineService
{
    private readonly IFastLineClientFactory _clientFactory;
    private readonly string _pipeName;

    public DispatcherFastLineService(
        IOptions<AgentStartupParameters> startupParams,
        IFastLineClientFactory clientFactory)
    {
        ArgumentNullException.ThrowIfNull(startupParams);
        ArgumentNullException.ThrowIfNull(clientFactory);

        var dispatcherId = startupParams.Value.AgentDispatcherId;
        // The pipe name is derived once from the dispatcher id in the startup options; later
        // changes to the options do not reach an existing instance.
        _pipeName = FastLinePipeNames.ForDispatcher(dispatcherId);
        _clientFactory = clientFactory;
    }

    public async Task<ResultTicket> UploadRunSessionResultAsync(
        Stream dataStream,
        RunSessionResultMetadata request,
        CancellationToken ct = default)
    {
        // The same operation string serves as the serializer label here and as the operation type
        // sent in the stream metadata below.
        byte[] requestPayload = RequiredRequestPayloadSerializer.Serialize(request, "RunSessionResult");
        var sendResult = await SendStreamAsync(dataStream, "RunSessionResult", requestPayload, ct).ConfigureAwait(false);
        // When the result carries no response, the conditional access yields null and the check
        // below throws.
        var response = sendResult.Response?.Deserialize<RunSessionResultPushDataTransferResponseDto>();

        if (response is null)
        {
            throw new InvalidOperationException("FastLine RunSessionResult: server returned no response payload");
        }

        return new ResultTicket(response.TicketId);
    }

    public async Task<ResultTicket> UploadRunSessionResultWithPreviewAsync(
        Stream dataStream,
        RunSessionResultMetadata request,
        CancellationToken ct = default)
    {
        byte[] requestPayload = RequiredRequestPayloadSerializer.Serialize(request, "RunSessionResultWithPreview");
        var sendResult = await SendStreamAsync(dataStream, "RunSessionResultWithPreview", requestPayload, ct).ConfigureAwait(false);
        var response = sendResult.Response?.Deserialize<RunSessionResultPushDataTransferResponseDto>();


        if (response is null)
        {
            throw new InvalidOperationException("FastLine RunSessionResultWithPreview: server returned no response payload");
        }

        return new ResultTicket(response.TicketId);
    }

    public async Task<RunSessionPartialResultTransferResponseDto> SavePartialResultAsync(
        Stream dataStream,
        PartialResultMetadata request,
        CancellationToken ct = default)
    {
        byte[] requestPayload = RequiredRequestPayloadSerializer.Serialize(request, "PartialResult");
        var sendResult = await SendStreamAsync(dataStream, "PartialResult", requestPayload, ct).ConfigureAwait(false);
        // Unlike the two upload methods above, a missing response is not turned into an exception;
        // the caller receives null.
        return sendResult.Response?.Deserialize<RunSessionPartialResultTransferResponseDto>();
    }

    public async Task<Stream> RetrieveInputDataAsync(
        RunSessionInputDataTransferRequestDto request,
        CancellationToken ct = default)
    {

        byte[] requestPayload = RequiredRequestPayloadSerializer.Serialize(request, "InputData");
        // Only the content stream is returned; the header and the response payload are dropped.
        var result = await RequestStreamAsync("InputData", requestPayload, ct).ConfigureAwait(false);
        return result.Content;
    }

    public async Task<Stream> RetrieveBenchmarkDataAsync(
        BenchmarkDataRequestDto request,
        CancellationToken ct = default)
    {
        byte[] requestPayload = RequiredRequestPayloadSerializer.Serialize(request, "BenchmarkDownload");
        // The FastLine benchmark path calls this and disposes the returned stream after draining
        // it.
        var result = await RequestStreamAsync("BenchmarkDownload", requestPayload, ct).ConfigureAwait(false);

        return result.Content;
    }

    public async Task<(CatalogResultDatasetDownloadMetadataDto metadata, Stream dataStream)> DownloadCatalogResultDatasetAsync(
        CatalogResultDatasetDownloadRequestDto request,
        CancellationToken ct = default)
    {
        byte[] requestPayload = RequiredRequestPayloadSerializer.Serialize(request, "CatalogResultDataset");
        var result = await RequestStreamAsync("CatalogResultDataset", requestPayload, ct).ConfigureAwait(false);
        byte[] headerPayload = result.ResponsePayload;
        Stream content = result.Content;

        // When deserialization yields null, an empty metadata object is used instead, so the
        // caller always gets non-null metadata alongside the stream.
        var metadata = RequestSerializer.Deserialize<CatalogResultDatasetDownloadMetadataDto>(headerPayload)
            ?? new CatalogResultDatasetDownloadMetadataDto();

        return (metadata, content);
    }

    public async Task<(InputDatasetDownloadMetadataDto metadata, Stream dataStream)> DownloadInputDatasetByTicketAsync(
        InputDatasetDownloadRequestDto request,
        CancellationToken ct = default)
    {
        byte[] requestPayload = RequiredRequestPayloadSerializer.Serialize(request, "InputDatasetByTicket");
        var result = await RequestStreamAsync("InputDatasetByTicket", requestPayload, ct).ConfigureAwait(false);
        byte[] headerPayload = result.ResponsePayload;
        Stream content = result.Content;

        // Same fallback as the catalog download: an empty metadata object replaces a null result.
        var metadata = RequestSerializer.Deserialize<InputDatasetDownloadMetadataDto>(headerPayload)
            ?? new InputDatasetDownloadMetadataDto();

        return (metadata, content);
    }

    private async Task<(StreamMetadata Header, byte[] ResponsePayload, Stream Content)> RequestStreamAsync(
        string operationType,
        byte[] requestBytes,
        CancellationToken ct)
    {
        // A new client is created for every request rather than shared between calls.
        FastLineClient client = _clientFactory.CreateClient();

        var metadata = new StreamMetadata
        {
            OperationType = operationType,
        };

        // The tuple is returned unchanged, and the caller takes ownership of its Content stream.
        return await client.RequestAsStreamAsync(_pipeName, metadata, requestBytes, ct).ConfigureAwait(false);
    }

    private async Task<StreamTransferResult> SendStreamAsync(
        Stream dataStream,
        string operationType,
        byte[] requestBytes,
        CancellationToken ct)
    {
        FastLineClient client = _clientFactory.CreateClient();

        var metadata = new StreamMetadata
        {
            OperationType = operationType,
            ExpectedSize = dataStream.CanSeek ? dataStream.Length : null,
        };

        var result = await client.SendAsync(_pipeName, metadata, requestBytes, dataStream, null, ct).ConfigureAwait(false);
        if (!result.IsSuccess)
        {
            // The client's own exception is rethrown when present; otherwise the status value goes
            // into the message of a new InvalidOperationException.
            throw result.Exception ?? new InvalidOperationException($"FastLine {operationType} failed: {result.Status}");
        }

        return result;
    }
}
