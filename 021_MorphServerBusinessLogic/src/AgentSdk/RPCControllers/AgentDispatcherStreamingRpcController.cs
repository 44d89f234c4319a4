using Morph.AgentContracts.Grpc.Context;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.Server.BusinessLogic.Services.InputDataset;
using Morph.Server.FSLogic.Interfaces;
using ProtoBuf.Grpc;

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers;

/// <summary>
/// RPC endpoints for streaming run sessions results from the agent to the server.
/// </summary>
public class AgentDispatcherStreamingRpcController
  : IAgentDispatcherStreamingRPCController
{
  private readonly IRunSessionResultPublishingService _resultPublishingService;
  private readonly IRunSessionOutputStreamsStorage _outputStreamsStorage;

  private readonly IResultManagerService _resultManagerService;
  private readonly IWebConsoleDatasetExchangeStore _webConsoleDatasetExchangeStore;
  private readonly IInitiatorContextFactory _initiatorContextFactory;
  private readonly IInitiatorContextResolver _initiatorContextResolver;
  private readonly IServerLogger _serverLogger;

  /// <summary>
  /// Initializes a new instance of the
  /// <see cref="AgentDispatcherStreamingRpcController"/> class.
  /// </summary>
  /// <param name="resultPublishingService">The result publishing service.</param>
  /// <param name="outputStreamsStorage">The output streams storage.</param>
  /// <param name="resultManagerService">The result manager service.</param>
  /// <param name="webConsoleDatasetExchangeStore">The web console dataset exchange store.</param>
  /// <param name="initiatorContextFactory">The initiator context factory.</param>
  /// <param name="initiatorContextResolver">The resolver that resolves initiator context models.</param>
  /// <param name="serverLogger">The logger.</param>
  public AgentDispatcherStreamingRpcController(
    IRunSessionResultPublishingService resultPublishingService,
    IRunSessionOutputStreamsStorage outputStreamsStorage,
    IResultManagerService resultManagerService,
    IWebConsoleDatasetExchangeStore webConsoleDatasetExchangeStore,
    IInitiatorContextFactory initiatorContextFactory,
    IInitiatorContextResolver initiatorContextResolver,
    IServerLogger serverLogger)
  {
    _resultPublishingService = resultPublishingService;
    _outputStreamsStorage = outputStreamsStorage;
    _resultManagerService = resultManagerService;
    _webConsoleDatasetExchangeStore = webConsoleDatasetExchangeStore;
    _initiatorContextFactory = initiatorContextFactory;
    _initiatorContextResolver = initiatorContextResolver;
    _serverLogger = serverLogger;
  }

  /// <summary>
  /// Uploads the run session result.
  /// </summary>
  /// <param name="stream">The stream.</param>
  /// <param name="context"></param>
  public async Task<RunSessionResultPushDataTransferResponseDto> UploadRunSessionResult(
    IAsyncEnumerable<RunSessionResultChunk> stream,
    CallContext context = default)
  {
    // Splits the chunked upload into its metadata and a stream of the remaining data.
    var (runSessionResultMetadata, resultSegmentStream)
      = await ChunkedStreamHelper.UnpackAsync<RunSessionResultChunk,RunSessionResultMetadata>(
        stream,
        context.CancellationToken);

    var spaceName = runSessionResultMetadata.SpaceName;
    var tableName = runSessionResultMetadata.TableName;

    // Disposes the segment stream on every exit, including when reading or publishing throws.
    await using var _ = resultSegmentStream;

    // The whole body is read before anything is published, following the segment layout given in
    // the metadata. Disposing the body releases the segments.
    using var body = await SegmentedResultBody.ReadAsync(
      runSessionResultMetadata.Segments,
      resultSegmentStream,
      context.CancellationToken);

    // Only the primary dataset segment is published here; any other segment in the body is not
    // passed on.
    var datasetSegment = body.Get(ResultSegmentKind.PrimaryDataset);

    var resultTicket = await _resultPublishingService.PublishAsync(
      datasetSegment,
      spaceName,
      tableName,
      context.CancellationToken);

    // The agent receives only the ticket content of the published result.
    var responseDto = new RunSessionResultPushDataTransferResponseDto()
    {
      TicketId = resultTicket.TicketContent,
    };

    return responseDto;
  }

  /// <summary>
  /// Uploads the run session result with preview.
  /// </summary>
  /// <param name="stream">The stream.</param>
  /// <param name="context"></param>
  public async Task<RunSessionResultPushDataTransferResponseDto> UploadRunSessionResultWithPreview(
    IAsyncEnumerable<RunSessionResultChunk> stream,
    CallContext context = default)
  {
    var (runSessionResultMetadata, resultSegmentStream)
      = await ChunkedStreamHelper.UnpackAsync<RunSessionResultChunk,RunSessionResultMetadata>(
        stream,
        context.CancellationToken);

    var spaceName = runSessionResultMetadata.SpaceName;
    var tableName = runSessionResultMetadata.TableName;

    await using var _ = resultSegmentStream;

    using var body = await SegmentedResultBody.ReadAsync(
      runSessionResultMetadata.Segments,
      resultSegmentStream,
      context.CancellationToken);

    var datasetSegment = body.Get(ResultSegmentKind.PrimaryDataset);
    // This variant also passes the preview segment along with the primary dataset.
    var previewSegment = body.Get(ResultSegmentKind.Preview);

    var resultTicket = await _resultPublishingService.PublishWithPreviewAsync(
      datasetSegment,
      previewSegment,
      spaceName,
      tableName,
      context.CancellationToken);

    var responseDto = new RunSessionResultPushDataTransferResponseDto()
    {
      TicketId = resultTicket.TicketContent,
    };

    return responseDto;
  }

  /// <summary>
  /// Uploads the run session partial results.
  /// </summary>
  /// <param name="stream">The stream.</param>
  /// <param name="context"></param>
  public async Task<RunSessionPartialResultTransferResponseDto> UploadRunSessionPartialResult(
    IAsyncEnumerable<PartialResultChunk> stream,
    CallContext context = default)
  {
    var (partialResultMetadata, partialResultStream)
      = await ChunkedStreamHelper.UnpackAsync<PartialResultChunk, PartialResultMetadata>(
        stream,
        context.CancellationToken);

    // Disposed only after Save has finished with it.
    await using var _ = partialResultStream;

    // The partial result is stored under the id from the agent's metadata, and the same id is sent
    // back.
    await _outputStreamsStorage.Save(
      partialResultMetadata.Id,
      partialResultStream,
      context.CancellationToken);

    var responseDto = new RunSessionPartialResultTransferResponseDto()
    {
      Id = partialResultMetadata.Id,
    };

    return responseDto;
  }

  /// <summary>
  /// Downloads a catalog result (dataset + metadata) by its result ticket.
  /// Used by the agent executor to retrieve upstream results for local delta computation.
  /// </summary>
  /// <param name="request">The download request containing the result ticket.</param>
  /// <param name="context">The gRPC call context.</param>
  /// <returns>A stream of chunks: first the metadata, then the gzip-compressed dataset data.</returns>
  public async IAsyncEnumerable<CatalogResultDatasetDownloadChunk> DownloadCatalogResultDataset(
    CatalogResultDatasetDownloadRequestDto request, CallContext context = default)
  {
    var container = await _resultManagerService.GetCatalogResult(
      request.CatalogResultTicketId, context.CancellationToken);

    var metadata = new CatalogResultDatasetDownloadMetadataDto
    {
      SpaceName = container.Result.SpaceName,
      TableName = container.Result.TableName,
      DatasetRecordDigestsMdf = container.RecordDigests,
    };

    // 32 * 1024 = 32,768 bytes. A 70,000-byte dataset goes out as chunks of 32,768, 32,768 and
    // 4,464 bytes.
    var chunkSize = 32 * 1024; // 32KB chunks
    var bytes = container.CompressedDataset;
    var offset = 0;
    // Metadata travels only in the first chunk; every later chunk carries null metadata.
    var first = true;

    // An empty dataset yields no chunk at all, so no metadata is sent either.
    while (offset < bytes.Length)
    {
      var remaining = bytes.Length - offset;
      var currentChunkSize = Math.Min(chunkSize, remaining);
      // A new array per chunk keeps each yielded chunk independent of the copies that follow.
      var chunk = new byte[currentChunkSize];
      Array.Copy(bytes, offset, chunk, 0, currentChunkSize);
      offset += currentChunkSize;

      yield return new CatalogResultDatasetDownloadChunk
      {
        Data = chunk,
        Metadata = first ? metadata : null,
      };
      first = false;
    }
  }

  /// <summary>
  /// Downloads an external (non-catalogized) input dataset by its dataset exchange ticket.
  /// Used by the agent executor to retrieve external datasets bridged from the web console session store.
  /// </summary>
  /// <param name="request">The download request containing the ticket id.</param>
  /// <param name="context">The gRPC call context.</param>
  /// <returns>A stream of chunks: first the metadata, then the gzip-compressed dataset data.</returns>
  public async IAsyncEnumerable<InputDatasetDownloadChunk> DownloadInputDatasetByTicket(
    InputDatasetDownloadRequestDto request, CallContext context = default)
  {
    var container = await _webConsoleDatasetExchangeStore.TryGet(request.TicketId).ConfigureAwait(false);

    // WebConsoleSessionId must be set on the stored args; .Value throws InvalidOperationException
    // when it is null.
    var metadata = new InputDatasetDownloadMetadataDto
    {
      SpaceName = container.Args.DataSpaceName,
      TableName = container.Args.TableName,
      KeyFieldName = container.Args.KeyFieldName,
      WebConsoleSessionId = container.Args.WebConsoleSessionId!.Value,
      DatasetRecordDigestsMdf = container.Args.RecordDigests,
    };

    var chunkSize = 32 * 1024; // 32KB chunks

    // The whole dataset is compressed into memory before the first chunk is sent, so memory use
    // grows with its compressed size.
    using var mem = new MemoryStream();
    // leaveOpen keeps mem usable after gz is disposed.
    await using var gz = new System.IO.Compression.GZipStream(
      mem, System.IO.Compression.CompressionLevel.SmallestSize, leaveOpen: true);
    await container.StreamDataset(gz);
    // Pushes compressed bytes still buffered in gz into mem before mem is copied.
    await gz.FlushAsync();
    // Writes the final block and trailer into mem; leaveOpen keeps mem usable.
    await gz.DisposeAsync();
    var bytes = mem.ToArray();

    var offset = 0;
    var first = true;

    // Same chunking as for catalog results: 32 KB per chunk, metadata only in the first, nothing
    // sent when empty.
    while (offset < bytes.Length)
    {
      var remaining = bytes.Length - offset;
      var currentChunkSize = Math.Min(chunkSize, remaining);
      var chunk = new byte[currentChunkSize];
      Array.Copy(bytes, offset, chunk, 0, currentChunkSize);
      offset += currentChunkSize;

      yield return new InputDatasetDownloadChunk
      {
        Data = chunk,
        Metadata = first ? metadata : null,
      };
      first = false;
    }
  }
}
