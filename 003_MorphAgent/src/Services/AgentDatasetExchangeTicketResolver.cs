/*
 * Opens and dismisses input dataset tickets by routing on the ticket prefix. "agt." tickets are
 * served by the agent's local exchange store, and "wcx." tickets are served by the dispatcher:
 * reads stream through the FastLine download, and dismissals go through the RPC controller. A
 * remote read wraps the downloaded stream in a container, or returns an empty not-found container
 * when the dispatcher reports the ticket as missing. The caller owns the returned container, and
 * disposing it disposes any stream it holds.
 */
using Grpc.Core;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.DatasetExchange;
using Morph.Agent.FastLine;
using Morph.Agent.ServicesProxy;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using ProtoBuf.Grpc;

namespace Morph.Agent.Services;

/// <summary>
///   Resolves input dataset tickets on the agent: local agt.* exchange files or remote wcx.* via dispatcher FastLine / RPC controller.
/// </summary>
internal sealed class AgentDatasetExchangeTicketResolver : IDatasetExchangeTicketResolver
{
  private readonly IAgentLocalDatasetExchangeStore                _agentLocalDatasetExchangeStore;
  private readonly IDispatcherFastLineService                     _dispatcherFastLineService;
  private readonly IDispatcherRPCServicesProxyPool                _dispatcherRpcServicesProxyPool;

  public AgentDatasetExchangeTicketResolver(
    IAgentLocalDatasetExchangeStore                agentLocalDatasetExchangeStore,
    IDispatcherFastLineService                     dispatcherFastLineService,
    IDispatcherRPCServicesProxyPool                dispatcherRpcServicesProxyPool)
  {
    _agentLocalDatasetExchangeStore = agentLocalDatasetExchangeStore;
    _dispatcherFastLineService      = dispatcherFastLineService;
    _dispatcherRpcServicesProxyPool = dispatcherRpcServicesProxyPool;
  }


  /// <inheritdoc />
  public Task<IDatasetExchangeContainer> OpenReadAsync(string ticket, string spaceNameNormalized,
                                                       CancellationToken token)
  {
    // Null, empty or whitespace tickets are rejected here, whereas DismissAsync silently ignores
    // them.
    if (string.IsNullOrWhiteSpace(ticket))
      throw new ArgumentException("Dataset ticket is required.", nameof(ticket));

    // The prefix checks are ordinal and case-sensitive, so a ticket such as "AGT.1" matches
    // neither branch and ends in the unsupported-format exception.
    if (ticket.StartsWith("agt.", StringComparison.Ordinal))
      return _agentLocalDatasetExchangeStore.OpenReadAsync(ticket, spaceNameNormalized, token);

    if (ticket.StartsWith("wcx.", StringComparison.Ordinal))
      return OpenRemoteAsync(ticket, spaceNameNormalized, token);

    // The method is not async, so this exception, like the argument check above, is thrown
    // synchronously to the caller rather than returned as a faulted task.
    throw new InvalidOperationException($"Unsupported dataset ticket format '{ticket}'.");
  }


  /// <inheritdoc />
  public async Task DismissAsync(string ticket, string spaceNameNormalized, CancellationToken token)
  {
    // Dismissal is lenient: a blank ticket is a no-op, and a ticket with an unknown prefix falls
    // past both branches without any call or exception.
    if (string.IsNullOrWhiteSpace(ticket))
      return;

    if (ticket.StartsWith("agt.", StringComparison.Ordinal))
    {
      // The local store's dismiss call takes no cancellation token.
      await _agentLocalDatasetExchangeStore.DismissAsync(ticket, spaceNameNormalized).ConfigureAwait(false);
      return;
    }

    // The cancellation token reaches the gRPC call only through the CallOptions inside the
    // CallContext.
    if (ticket.StartsWith("wcx.", StringComparison.Ordinal))
      await _dispatcherRpcServicesProxyPool
            .Get<IAgentDispatcherRPCController>()
            .DismissInputDatasetTicket(
                                       new DismissInputDatasetTicketRequestDto
                                       {
                                         SpaceName = spaceNameNormalized,
                                         Ticket    = ticket
                                       },
                                       new CallContext(new CallOptions(cancellationToken: token)))
            .ConfigureAwait(false);
  }


  /// <summary>
  /// The FastLine download returns metadata and a stream together, and the metadata decides which
  /// container the caller gets.
  /// </summary>
  private async Task<IDatasetExchangeContainer> OpenRemoteAsync(string ticket, string spaceNameNormalized,
                                                                  CancellationToken token)
  {
    InputDatasetDownloadRequestDto requestDto = new()
    {
      SpaceName = spaceNameNormalized,
      Ticket    = ticket
    };

    (InputDatasetDownloadMetadataDto metadata, Stream stream) =
      await _dispatcherFastLineService.DownloadInputDatasetByTicketAsync(requestDto, token).ConfigureAwait(false);

    if (metadata.IsNotFound)
    {
      // The not-found container exposes Stream.Null and owns nothing, so the downloaded stream
      // must be disposed here or it would be left open.
      await stream.DisposeAsync().ConfigureAwait(false);
      return new NotFoundDatasetExchangeContainer();
    }

    // Ownership of the stream passes to the container, and the stream is released when the caller
    // disposes the container.
    return new ForwardOnlyDatasetExchangeContainer(stream, metadata.EstimatedSize);
  }


  /// <summary>
  /// Exposes the downloaded stream unchanged, with the size estimate taken from the download
  /// metadata, which may be null.
  /// </summary>
  private sealed class ForwardOnlyDatasetExchangeContainer : IDatasetExchangeContainer
  {
    public ForwardOnlyDatasetExchangeContainer(Stream stream, long? estimatedSize)
    {
      EstimatedSize = estimatedSize;
      Stream        = stream;
    }


    public bool IsNotFound => false;


    public long? EstimatedSize { get; }


    public Stream Stream { get; }


    public ValueTask DisposeAsync()
    {
      return Stream.DisposeAsync();
    }


    public void Dispose()
    {
      // Synchronous disposal blocks on the stream's asynchronous disposal until it finishes.
      Stream.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
  }


  /// <summary>
  /// Stands in for a missing remote ticket: the stream reads as empty, and the dispose methods do
  /// nothing because the container holds no resources.
  /// </summary>
  private sealed class NotFoundDatasetExchangeContainer : IDatasetExchangeContainer
  {
    public bool IsNotFound => true;


    public long? EstimatedSize => null;


    public Stream Stream => Stream.Null;


    public void Dispose()
    {
    }


    public ValueTask DisposeAsync()
    {
      return ValueTask.CompletedTask;
    }
  }
}
