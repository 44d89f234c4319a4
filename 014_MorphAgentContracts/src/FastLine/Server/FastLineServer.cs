/*
 * Runs a named-pipe file-transfer server in which each client connection carries one upload or one
 * download. AcceptLoopAsync creates a fresh server pipe instance for each client and passes every
 * connected pipe to HandleConnectionAsync. That method reads the first frame, lets interceptors
 * authenticate the caller, then sends the work to the chunked upload, inline upload or download
 * path, each of which writes its own reply frames. Connection tasks sit in a list guarded by a
 * semaphore so StopAsync can wait for them. Cancelling the shared token source stops accepting,
 * and the same token is passed into every connection.
 */
using System.Diagnostics;
using System.IO.Pipelines;
using System.IO.Pipes;
using System.Security.Cryptography;
using Morph.AgentContracts.FastLine.Exceptions;
using Morph.AgentContracts.FastLine.Internal;
using Morph.AgentContracts.FastLine.Protocol;
using Morph.CSContracts.Logging;

namespace Morph.AgentContracts.FastLine.Server;

/// <summary>
/// Register interceptors and handlers with the fluent methods, then call StartAsync; DisposeAsync
/// stops the server and releases its token source and lock.
/// </summary>
public sealed class FastLineServer : IAsyncDisposable
{
    private readonly FastLineServerOptions _options;
    /// <summary>
    /// Every connection walks this list in order; UseInterceptor re-sorts it by Order after each
    /// add, so lower Order values run first.
    /// </summary>
    private readonly List<IFastLineInterceptor> _interceptors = [];
    /// <summary>
    /// StopAsync cancels this source; its token ends the accept loop and reaches every connection
    /// as serverCt.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Holds tasks of connections still running; completed ones are pruned on each new accept, and
    /// StopAsync awaits the rest. It is only touched while _connectionLock is held.
    /// </summary>
    private readonly List<Task> _connectionTasks = [];
    /// <summary>
    /// A single-slot semaphore that serializes the accept loop's edits to _connectionTasks with
    /// StopAsync's wait on them.
    /// </summary>
    private readonly SemaphoreSlim _connectionLock = new(1, 1);
    /// <summary>
    /// Set by StartAsync; a non-null value makes a second StartAsync call throw.
    /// </summary>
    private Task? _acceptTask;
    /// <summary>
    /// Makes DisposeAsync do its work only on the first call.
    /// </summary>
    private bool _disposed;

    // Handlers
    private UploadHandler? _uploadHandler;
    /// <summary>
    /// When null, download requests are answered with a "Downloads not supported" error frame; a
    /// null upload handler makes uploads drain the data, hashing it if the client asked for a hash.
    /// </summary>
    private DownloadRequestHandler? _downloadHandler;

    /// <summary>
    /// Only the pipe name, the chunk size (1 to 1048576 bytes) and the pipe buffer size are checked
    /// here; all other options are used as given.
    /// </summary>
    public FastLineServer(FastLineServerOptions options)
    {
        ArgumentException.ThrowIfNullOrEmpty(options.PipeName);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(options.ChunkSize);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(options.ChunkSize, 1048576); // Max 1MB
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(options.PipeBufferSize);

        _options = options;
    }

    #region Configuration

    /// <summary>
    /// List.Sort is not stable, so interceptors with equal Order may not stay in the order they
    /// were added.
    /// </summary>
    public FastLineServer UseInterceptor(IFastLineInterceptor interceptor)
    {
        _interceptors.Add(interceptor);
        _interceptors.Sort((a, b) => a.Order.CompareTo(b.Order));
        return this;
    }

    /// <summary>
    /// Replaces any handler set before; only one upload handler is kept.
    /// </summary>
    public FastLineServer OnUpload(UploadHandler handler)
    {
        _uploadHandler = handler;
        return this;
    }

    /// <summary>
    /// Replaces any handler set before; only one download handler is kept.
    /// </summary>
    public FastLineServer OnDownloadRequest(DownloadRequestHandler handler)
    {
        _downloadHandler = handler;
        return this;
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// Starts AcceptLoopAsync without awaiting it and returns at once, so the loop runs in the
    /// background until _cts is cancelled.
    /// </summary>
    public Task StartAsync(CancellationToken ct = default)
    {
        if (_acceptTask != null)
            throw new InvalidOperationException("Server already started");

        Loggers.Wcf.Information("Starting pipe server on {PipeName}, secured: {Secured}", _options.PipeName, _options.PipeSecurity != null);

        _acceptTask = AcceptLoopAsync(_cts.Token);
        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken ct = default)
    {
        Loggers.Wcf.Information("Stopping pipe server");

        // Cancelling first makes the pending WaitForConnectionAsync and every connection's
        // serverCt observe shutdown before the waits below.
        _cts.Cancel();

        // Wait for accept loop to stop (accepting new connections)
        if (_acceptTask != null)
        {
            try
            {
                // The loop normally ends with break rather than throwing, so this catch is mostly
                // defensive.
                await _acceptTask.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Expected
            }
        }

        // Wait for active connections
        await _connectionLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The accept loop has already exited, so no task can be added while this waits.
            // WhenAll faults if any connection task faulted, and the catch below swallows that.
            if (_connectionTasks.Count > 0)
            {
                await Task.WhenAll(_connectionTasks).ConfigureAwait(false);
            }
        }
        catch
        {
            // Ignore exceptions during shutdown of connections
        }
        finally
        {
            _connectionLock.Release();
        }
    }

    #endregion

    #region Accept Loop

    /// <summary>
    /// Each iteration creates one pipe instance capped at MaxConnections instances, waits for a
    /// client, registers its handler task, then loops straight away to open the next instance. Only
    /// one instance waits for a client at a time while the earlier ones serve theirs.
    /// </summary>
    private async Task AcceptLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            NamedPipeServerStream? pipe = null;

            try
            {
                // Create pipe with optional security
                if (_options.PipeSecurity != null)
                {
                    // This exception is caught by the general catch below, so the loop logs it and
                    // tries again every 100 ms until cancelled.
                    if (!OperatingSystem.IsWindows())
                        throw new PlatformNotSupportedException("Named pipe security is only supported on Windows.");

                    pipe = NamedPipeServerStreamAcl.Create(
                        _options.PipeName,
                        PipeDirection.InOut,
                        _options.MaxConnections,
                        PipeTransmissionMode.Byte,
                        System.IO.Pipes.PipeOptions.Asynchronous,
                        _options.PipeBufferSize,
                        _options.PipeBufferSize,
                        _options.PipeSecurity);
                }
                else
                {
                    pipe = new NamedPipeServerStream(
                        _options.PipeName,
                        PipeDirection.InOut,
                        _options.MaxConnections,
                        PipeTransmissionMode.Byte,
                        System.IO.Pipes.PipeOptions.Asynchronous,
                        _options.PipeBufferSize,
                        _options.PipeBufferSize);
                }
                // Cancellation here throws OperationCanceledException, which the first catch
                // handles by disposing the pipe and leaving the loop.
                await pipe.WaitForConnectionAsync(ct).ConfigureAwait(false);

                // Handle connection asynchronously
                await _connectionLock.WaitAsync(ct).ConfigureAwait(false);
                try
                {
                    // Prune completed tasks to keep list small
                    _connectionTasks.RemoveAll(t => t.IsCompleted);

                    // Not awaited: the connection runs concurrently and from here on owns the
                    // pipe, disposing it in its own finally block.
                    var connectionTask = HandleConnectionAsync(pipe, ct);
                    _connectionTasks.Add(connectionTask);
                }
                finally
                {
                    _connectionLock.Release();
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Covers cancellation during both waits; if the lock wait is cancelled after a
                // client connected, that pipe is disposed without being served.
                pipe?.Dispose();
                break;
            }
            catch (Exception ex)
            {
                // Any other failure, such as pipe creation failing, is logged and followed by a
                // 100 ms pause so a failure that keeps recurring does not spin the loop.
                pipe?.Dispose();
                Loggers.Wcf.Error(ex, "Error accepting connection");

                try
                {
                    await Task.Delay(100, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Handles exactly one transfer on the pipe. It sets up pipe readers and writers, notifies
    /// interceptors, reads the first frame and dispatches on its type. Every outcome becomes a
    /// StreamTransferResult, which is handed to OnCompletedAsync before the pipe is disposed.
    /// </summary>
    private async Task HandleConnectionAsync(
        NamedPipeServerStream pipe,
        CancellationToken serverCt)
    {
        // Per-connection state shared by the interceptors, the handlers and the byte counter used
        // in cancel and error results.
        var context = new FastLineConnectionContext();
        var stopwatch = Stopwatch.StartNew();
        StreamTransferResult? result = null;

        try
        {
            // leaveOpen keeps completing the reader and writer from closing the pipe, which the
            // outer finally disposes last; each read asks for at least 65536 bytes of buffer.
            var readerOptions = new StreamPipeReaderOptions(
                bufferSize: _options.StreamReaderBufferSize,
                minimumReadSize: 65536,
                leaveOpen: true);

            var reader = PipeReader.Create(pipe, readerOptions);
            // A minimumBufferSize of -1 selects the library's default buffer size.
            var writer = PipeWriter.Create(pipe, new StreamPipeWriterOptions(
                minimumBufferSize: -1,
                leaveOpen: true));

            try
            {
                // Notify interceptors: connection established
                foreach (var interceptor in _interceptors)
                {
                    // A throwing OnConnectedAsync ends the connection through the general catch,
                    // which reports the error to interceptors and attempts an error frame.
                    await interceptor.OnConnectedAsync(context, serverCt).ConfigureAwait(false);
                }

                // Read frame header - enables direct download detection
                var frameHeader = await FrameReader.ReadFrameHeaderAsync(reader, serverCt).ConfigureAwait(false);
                // No frame at all means the client closed first; result stays null, so
                // OnCompletedAsync is not called.
                if (!frameHeader.HasValue)
                {
                    Loggers.Wcf.Debug("Connection closed before header");
                    return;
                }

                // Only the first frame decides the flow: Header leads to a chunked upload or a
                // download, InlineUpload carries all of its data in this one frame, and anything
                // else is a protocol violation.
                switch (frameHeader.Value.Type)
                {
                    case FrameType.Header:
                        // Standard flow: Header present
                        var headerFixed = await FrameReader.ReadHeaderFixedPartAsync(
                            reader, frameHeader.Value.Length, serverCt).ConfigureAwait(false);

                        // These fields are filled from the fixed part before authentication, so
                        // interceptors can inspect the stream id, flags and the "__token" property
                        // without the payload having been read.
                        context.StreamId = headerFixed.StreamId;
                        context.IsDownloadRequest = headerFixed.IsDownloadRequest;
                        context.HashRequested = headerFixed.RequestHash;
                        context.SetProperty("__token", headerFixed.Token.ToArray());

                        // Interceptor authentication check
                        if (!await AuthenticateAsync(context, writer, serverCt).ConfigureAwait(false))
                        {
                            // AuthenticateAsync has already sent the error frame; the metadata and
                            // payload are never read.
                            result = StreamTransferResult.Error(
                                new UnauthorizedAccessException("Authentication failed"),
                                0, stopwatch.Elapsed);
                            break;
                        }

                        // The metadata and request payload are read only after every interceptor
                        // has accepted the header.
                        var (metadata, requestPayload) = await FrameReader.ReadHeaderPayloadAsync(
                            reader, headerFixed.MetadataLength, headerFixed.RequestLength, serverCt).ConfigureAwait(false);

                        context.Metadata = metadata;
                        context.RequestPayload = requestPayload;

                        // Notify interceptors: transfer starting
                        await NotifyTransferStartingAsync(context, serverCt).ConfigureAwait(false);

                        // The header's download flag alone chooses the direction; both paths write
                        // their own reply frames.
                        result = context.IsDownloadRequest
                            ? await HandleDownloadRequestAsync(reader, writer, context, stopwatch, serverCt).ConfigureAwait(false)
                            : await HandleUploadAsync(reader, writer, context, stopwatch, serverCt).ConfigureAwait(false);
                        break;

                    case FrameType.InlineUpload:
                        // Direct inline upload: no Header frame, data follows immediately
                        var inlineFixed = await FrameReader.ReadInlineUploadFixedPartAsync(
                            reader, frameHeader.Value.Length, serverCt).ConfigureAwait(false);

                        // Mirrors the Header case, except the request is always an upload.
                        context.StreamId = inlineFixed.StreamId;
                        context.IsDownloadRequest = false;
                        context.HashRequested = inlineFixed.RequestHash;
                        context.SetProperty("__token", inlineFixed.Token.ToArray());

                        // Interceptor authentication check
                        if (!await AuthenticateAsync(context, writer, serverCt).ConfigureAwait(false))
                        {
                            result = StreamTransferResult.Error(
                                new UnauthorizedAccessException("Authentication failed"),
                                0, stopwatch.Elapsed);
                            break;
                        }

                        var (inlineMetadata, inlineRequestPayload) = await FrameReader.ReadHeaderPayloadAsync(
                            reader, inlineFixed.MetadataLength, inlineFixed.RequestLength, serverCt).ConfigureAwait(false);

                        context.Metadata = inlineMetadata;
                        context.RequestPayload = inlineRequestPayload;

                        // Notify interceptors: transfer starting
                        await NotifyTransferStartingAsync(context, serverCt).ConfigureAwait(false);

                        // Data for this path follows the metadata inside the same frame, so no
                        // chunked reader is needed.
                        result = await HandleInlineUploadAsync(reader, writer, context, inlineFixed, stopwatch, serverCt).ConfigureAwait(false);
                        break;

                    default:
                        // Caught by the ProtocolException handler below, which logs the violation
                        // and attempts an error frame.
                        throw new ProtocolException(
                            $"Expected Header or InlineUpload frame, got {frameHeader.Value.Type}",
                            bytesTransferred: 0);
                }
            }
            catch (OperationCanceledException) when (serverCt.IsCancellationRequested)
            {
                // Applies only when the server token caused the cancellation; any other
                // OperationCanceledException falls through to the general catch and is reported as
                // an error.
                result = StreamTransferResult.Cancelled(context.BytesTransferred, stopwatch.Elapsed);
            }
            catch (TransferCancelledException ex)
            {
                // Thrown with the byte count and reason, which are copied into the Cancelled
                // result.
                result = StreamTransferResult.Cancelled(ex.BytesTransferred, stopwatch.Elapsed, ex.Reason);
            }
            catch (ProtocolException ex)
            {
                // CRITICAL: Protocol violations must close connection
                Loggers.Agent.Warning("Protocol violation on connection {ConnectionId}: {Message}", context.ConnectionId, ex.Message);
                // Unlike the general catch, this path does not call OnErrorAsync. The error frame
                // is written with CancellationToken.None so it is still attempted during shutdown.
                result = StreamTransferResult.Error(ex, context.BytesTransferred, stopwatch.Elapsed);

                // Still attempt to send error frame if possible
                try
                {
                    var fault = _options.FaultMapper.ToFault(ex);
                    await FrameWriter.WriteErrorFrameAsync(writer, context.BytesTransferred, fault, _options.FaultSerializer, CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception sendEx)
                {
                    Loggers.Agent.Debug("Failed to send error frame after protocol violation: {Message}", sendEx.Message);
                }
            }
            catch (Exception ex)
            {
                // Interceptor failures in OnErrorAsync are logged one at a time, so one failing
                // interceptor does not stop the others or the error frame.
                result = StreamTransferResult.Error(ex, context.BytesTransferred, stopwatch.Elapsed);

                foreach (var interceptor in _interceptors)
                {
                    try
                    {
                        await interceptor.OnErrorAsync(context, ex, serverCt).ConfigureAwait(false);
                    }
                    catch (Exception cbEx)
                    {
                        Loggers.Agent.Debug("Interceptor OnError failed: {Message}", cbEx.Message);
                    }
                }

                // Send error frame
                try
                {
                    var fault = _options.FaultMapper.ToFault(ex);
                    await FrameWriter.WriteErrorFrameAsync(writer, context.BytesTransferred, fault, _options.FaultSerializer, CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception sendEx)
                {
                    Loggers.Agent.Debug("Failed to send error frame: {Message}", sendEx.Message);
                }
            }
            finally
            {
                try
                {
                    // The reader and writer are completed separately, each tolerating IO and
                    // disposal errors, so a broken pipe on one does not skip the other or the
                    // completion callbacks.
                    await reader.CompleteAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is IOException or ObjectDisposedException)
                {
                    Loggers.Agent.Debug("Server reader completion: {Message}", ex.Message);
                }

                try
                {
                    await writer.CompleteAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is IOException or ObjectDisposedException)
                {
                    Loggers.Agent.Debug("Server writer completion: {Message}", ex.Message);
                }

                // Notify interceptors: transfer completed
                if (result != null)
                {
                    // Runs with CancellationToken.None so completion is reported even while the
                    // server is stopping; callback errors are logged and ignored.
                    foreach (var interceptor in _interceptors)
                    {
                        try
                        {
                            await interceptor.OnCompletedAsync(context, result, CancellationToken.None).ConfigureAwait(false);
                        }
                        catch (Exception cbEx)
                        {
                            Loggers.Agent.Debug("Interceptor OnCompleted failed: {Message}", cbEx.Message);
                        }
                    }
                }
            }
        }
        finally
        {
            // Disposed last, after the reader and writer are completed, so their completion never
            // runs against a closed pipe.
            await pipe.DisposeAsync();
        }
    }

    #endregion

    #region Upload Handling

    /// <summary>
    /// ChunkedStreamReader parses the data frames that follow the header and exposes them as a
    /// stream to the handler. Afterwards the method drains any unread frames so the byte total and
    /// hash cover the whole upload. It then writes an Ack frame, only when the handler returned a
    /// response, followed by an End frame.
    /// </summary>
    private async Task<StreamTransferResult> HandleUploadAsync(
        PipeReader reader,
        PipeWriter writer,
        FastLineConnectionContext context,
        Stopwatch stopwatch,
        CancellationToken ct)
    {
        // Create chunked stream reader
        using var dataStream = new ChunkedStreamReader(
            reader,
            _options.FaultSerializer,
            _options.FaultMapper,
            context.HashRequested,
            _options.InactivityTimeout,
            ct,
            context);

        try
        {
            UploadResponse? response;

            // The handler receives the live stream and may read all of it, part of it or none of
            // it.
            if (_uploadHandler != null)
            {
                response = await _uploadHandler(
                    context.Metadata!,
                    context.RequestPayload,
                    dataStream,
                    context,
                    ct).ConfigureAwait(false);
            }
            else
            {
                // No handler - consume stream to get hash
                await dataStream.CopyToAsync(Stream.Null, ct).ConfigureAwait(false);
                // With no handler the whole stream is consumed, so the byte count and hash are
                // still produced.
                response = null;
            }

            // Check if EndPayload already received
            var endPayload = dataStream.EndPayload;
            // A handler that stopped reading early leaves frames unread; reading to the end lets
            // the reader reach the End payload and finish its totals.
            if (endPayload == null)
            {
                // Handler completed but EndPayload not yet received
                // We need to consume remaining data to get the remote hash
                // Drain all remaining frames (don't copy to stream)
                var drainBuffer = System.Buffers.ArrayPool<byte>.Shared.Rent(_options.ChunkSize);
                try
                {
                    // Loop until EndPayload received or EOF
                    while (await dataStream.ReadAsync(drainBuffer.AsMemory(), ct).ConfigureAwait(false) > 0)
                    {
                        // Discard data, just drive the state machine
                    }
                }
                finally
                {
                    System.Buffers.ArrayPool<byte>.Shared.Return(drainBuffer);
                }
            }

            // Byte count and hash come from the reader, not the handler, so they reflect every
            // byte received, including drained ones.
            var result = StreamTransferResult.Success(
                dataStream.TotalBytesRead,
                stopwatch.Elapsed,
                dataStream.GetHash(),
                response);

            // Send ack with response - direct typed parameters for efficiency
            if (result.Response != null)
            {
                // The Ack carries empty metadata and only the handler's response payload; the End
                // frame that follows is always sent on success.
                await FrameWriter.WriteAckFrameAsync(
                    writer,
                    new StreamMetadata(),
                    result.Response.Payload,
                    ct).ConfigureAwait(false);
            }
            await FrameWriter.WriteEndFrameAsync(writer, result.BytesTransferred, result.Hash, ct).ConfigureAwait(false);

            // The catch below applies only when the client sent an Error frame during streaming,
            // turning the failure into a RemoteError with the client's fault (or a generic one)
            // and its byte count. Other exceptions propagate to HandleConnectionAsync.
            return result;
        }
        catch (Exception ex) when (dataStream.ErrorPayload.HasValue)
        {
            // Remote error received during streaming
            return StreamTransferResult.RemoteError(
                dataStream.ErrorPayload.Value.Fault ?? new Morph.AgentContracts.Faults.GenericFault("Unknown error", "Generic"),
                ex,
                dataStream.ErrorPayload.Value.BytesTransferred,
                stopwatch.Elapsed);
        }
    }

    /// <summary>
    /// The inline data arrives as one pooled buffer, which is hashed and wrapped in a read-only
    /// stream for the handler. A single UploadResult frame then carries the byte count, the
    /// response payload and the hash in place of an Ack and End pair.
    /// </summary>
    private async Task<StreamTransferResult> HandleInlineUploadAsync(
        PipeReader reader,
        PipeWriter writer,
        FastLineConnectionContext context,
        InlineUploadFixedPart inlineFixed,
        Stopwatch stopwatch,
        CancellationToken ct)
    {
        // PooledReadOnlyStream takes ownership of this buffer and returns it to the pool when
        // disposed at the end of the method.
        var pooledData = await FrameReader.ReadInlineDataPayloadAsync(reader, inlineFixed.DataLength, ct).ConfigureAwait(false);

        // Wrap pooled buffer in a stream for handler compatibility
        // PooledReadOnlyStream owns the PooledBuffer and returns it when disposed
        await using var inlineStream = new PooledReadOnlyStream(pooledData);

        // Invoke handler directly with wrapped stream - no array copies
        if (inlineFixed.TotalBytes > 0)
        {
            // The byte count comes from the declared TotalBytes, not from the buffer length, and
            // is added only when positive.
            context.AddBytesTransferred(inlineFixed.TotalBytes);
        }

        // Compute hash on the pooled data if requested (zero-copy via Span)
        byte[]? hash = context.HashRequested ? SHA256.HashData(pooledData.Span) : null;

        // The hash was computed from the buffer before the handler runs, so it covers the full
        // payload however much of the stream the handler reads.
        UploadResponse? response = null;
        if (_uploadHandler != null)
        {
            response = await _uploadHandler(
                context.Metadata!,
                context.RequestPayload,
                inlineStream,
                context,
                ct).ConfigureAwait(false);
        }

        // Reported as a success even with no handler; in that case the response is null and the
        // frame carries no payload.
        var result = StreamTransferResult.Success(inlineFixed.TotalBytes, stopwatch.Elapsed, hash, response);

        // Send ack with typed parameters for efficiency
        await FrameWriter.WriteUploadResultFrameAsync(writer, result.BytesTransferred, result.Response?.Payload, result.Hash, ct).ConfigureAwait(false);

        return result;
    }

    #endregion

    #region Download Handling

    /// <summary>
    /// Asks the download handler for a stream. A small stream of known length is sent in one inline
    /// frame. Any other stream gets an Ack followed by chunked data and an End frame, while a
    /// background task watches the client for Cancel, Error or disconnect.
    /// </summary>
    private async Task<StreamTransferResult> HandleDownloadRequestAsync(
        PipeReader reader,
        PipeWriter writer,
        FastLineConnectionContext context,
        Stopwatch stopwatch,
        CancellationToken ct)
    {
        // Without a handler the client receives an error frame with zero bytes, and the result
        // records a NotSupportedException.
        if (_downloadHandler == null)
        {
            var err = new Morph.AgentContracts.Faults.GenericFault("Downloads not supported", "Generic");
            await FrameWriter.WriteErrorFrameAsync(writer, 0, err, _options.FaultSerializer, ct).ConfigureAwait(false);
            return StreamTransferResult.Error(new NotSupportedException("Downloads not supported"), 0, stopwatch.Elapsed);
        }

        var downloadResponse = await _downloadHandler(
            context.Metadata!,
            context.RequestPayload,
            context,
            ct).ConfigureAwait(false);

        // A null response from the handler is reported to the client as a file-not-found fault.
        if (downloadResponse == null)
        {
            var err = new Morph.AgentContracts.Faults.FileOperationFault("Resource not found", "FileNotFoundException");
            await FrameWriter.WriteErrorFrameAsync(writer, 0, err, _options.FaultSerializer, ct).ConfigureAwait(false);
            return StreamTransferResult.Error(new FileNotFoundException("Resource not found"), 0, stopwatch.Elapsed);
        }

        var metadata = downloadResponse.Metadata;
        // The handler's stream is disposed when this method exits, on every path.
        await using var dataStream = downloadResponse.Stream;

        // Check if we can inline: known length + small enough + no response payload
        bool canInline = false;
        long inlineLength = -1;

        // Inlining needs a length known up front; InlineTransferHelper then checks size and
        // response payload. A stream without a known length always takes the chunked path.
        if (InlineTransferHelper.TryGetKnownLength(dataStream, out inlineLength))
        {
            canInline = InlineTransferHelper.CanInlineDownload(
                metadata, downloadResponse.Response, inlineLength);
        }

        // The concurrent cancel detector cancels this when the client cancels, errors or
        // disconnects, which aborts ChunkedStreamWriter. This method also cancels it to stop the
        // detector.
        using var abortCts = new CancellationTokenSource();
        Task? concurrentReadTask = null;
        CancelPayload? receivedCancel = null;

        try
        {
            if (canInline)
            {
                // Read all data into memory (we know it's small)
                var data = await ReadExactStreamAsync(dataStream, inlineLength, ct).ConfigureAwait(false);
                var inlineHash = context.HashRequested ? SHA256.HashData(data) : null;

                // Notify interceptors of data being sent
                foreach (var interceptor in _interceptors)
                {
                    // Interceptors see the whole payload once as a single buffer, before the frame
                    // is written.
                    await interceptor.OnDataSendingAsync(context, data, ct).ConfigureAwait(false);
                }

                // Update context with bytes transferred
                if (inlineLength > 0)
                {
                    context.AddBytesTransferred(inlineLength);
                }

                // Write inline download frame - metadata + data in ONE frame
                await FrameWriter.WriteInlineDownloadFrameAsync(
                    writer, metadata, downloadResponse.Response, data, inlineLength, inlineHash, ct).ConfigureAwait(false);

                // The inline path never starts the detector, so the finally block has no task to
                // wait for.
                return StreamTransferResult.Success(inlineLength, stopwatch.Elapsed, inlineHash, response: null);
            }

            // Chunked path: Write Ack frame (metadata from handler)
            await FrameWriter.WriteAckFrameAsync(writer, metadata, downloadResponse.Response, ct).ConfigureAwait(false);

            // Concurrent cancel detection
            concurrentReadTask = DetectConcurrentCancelAsync();

            // Both tokens are passed in, so either server shutdown or a client abort ends the
            // write; the returned hash is null unless one was requested.
            long bytesWritten = 0;
            (bytesWritten, var hash) = await ChunkedStreamWriter.WriteStreamAsync(
                dataStream, writer, context.HashRequested, _options.ChunkSize,
                _interceptors, context, progress: null, stopwatch, metadata.ExpectedSize,
                ct, abortCts.Token, _options.InactivityTimeout).ConfigureAwait(false);

            // Read before the Cancel call below, which is how this method stops the detector and
            // would otherwise always make this true.
            var aborted = abortCts.IsCancellationRequested;
            if (!aborted)
            {
                // An aborted download gets no End frame, since the client has already cancelled,
                // errored or gone away.
                await FrameWriter.WriteEndFrameAsync(writer, bytesWritten, hash, ct).ConfigureAwait(false);
            }

            // Stop concurrent cancel detection
            abortCts.Cancel();
            if (concurrentReadTask != null)
            {
                try { await concurrentReadTask.ConfigureAwait(false); } catch { }
            }

            // A client Cancel takes precedence, so a requested cancel is reported as Cancelled
            // rather than as an abort error.
            if (receivedCancel.HasValue)
            {
                return StreamTransferResult.Cancelled(bytesWritten, stopwatch.Elapsed, receivedCancel.Value.Reason);
            }

            if (aborted)
            {
                return StreamTransferResult.Error(new IOException("Download aborted by client"), bytesWritten, stopwatch.Elapsed);
            }

            return StreamTransferResult.Success(bytesWritten, stopwatch.Elapsed, hash, response: null);

            // Local function: concurrent cancel detection
            async Task DetectConcurrentCancelAsync()
            {
                try
                {
                    using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, abortCts.Token);
                    // Reads the client's next frame while data is streaming; any outcome stops the
                    // download. For example, a Cancel frame stores its payload and cancels
                    // abortCts, then the writer stops and the method returns Cancelled with the
                    // bytes already written.
                    var header = await FrameReader.ReadFrameHeaderAsync(reader, linkedCts.Token).ConfigureAwait(false);
                    if (!header.HasValue)
                    {
                        abortCts.Cancel(); // Client disconnected
                        return;
                    }

                    switch (header.Value.Type)
                    {
                        case FrameType.Error:
                            abortCts.Cancel(); // Abort download
                            return;
                        case FrameType.Cancel:
                            // Only the Cancel case records a payload; the Error, disconnect and
                            // unknown-frame cases just abort.
                            receivedCancel = await FrameReader.ReadCancelPayloadAsync(reader, header.Value.Length, linkedCts.Token).ConfigureAwait(false);
                            abortCts.Cancel();
                            return;
                        default:
                            abortCts.Cancel(); // Invalid frame, abort
                            return;
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception)
                {
                    // Detection failure IS fatal - treat as error
                    abortCts.Cancel();
                }
            }
        }
        finally
        {
            // Ensure read task is stopped before any further operations
            abortCts.Cancel();
            // Also runs after exceptions from the inline path or the writer, making sure the
            // detector has stopped reading before HandleConnectionAsync completes the shared
            // reader.
            if (concurrentReadTask != null)
            {
                try { await concurrentReadTask.ConfigureAwait(false); } catch { }
            }
        }
    }

    /// <summary>
    /// Interceptors run in Order; the first one returning false gets an AuthenticationFailed error
    /// frame sent, and later interceptors are not asked. With no interceptors every connection
    /// passes.
    /// </summary>
    private async Task<bool> AuthenticateAsync(FastLineConnectionContext context, PipeWriter writer, CancellationToken ct)
    {
        // Interceptors see header info before payload is read (token is directly available)
        foreach (var interceptor in _interceptors)
        {
            if (!await interceptor.OnHeaderFixedReceivedAsync(context, ct).ConfigureAwait(false))
            {
                var err = new Morph.AgentContracts.Faults.GenericFault("Authentication failed", "AuthenticationFailed");
                await FrameWriter.WriteErrorFrameAsync(writer, 0, err, _options.FaultSerializer, ct).ConfigureAwait(false);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Exceptions from any interceptor propagate and end the transfer through the general catch in
    /// HandleConnectionAsync.
    /// </summary>
    private async Task NotifyTransferStartingAsync(FastLineConnectionContext context, CancellationToken ct)
    {
        foreach (var interceptor in _interceptors)
        {
            await interceptor.OnTransferStartingAsync(context, ct).ConfigureAwait(false);
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Lengths above int.MaxValue throw OverflowException from the checked cast. The loop repeats
    /// because one read may return fewer bytes than asked; for example, a length of 10 may arrive
    /// as 6 and then 4. A length of 0 returns an empty array.
    /// </summary>
    private static async Task<byte[]> ReadExactStreamAsync(Stream source, long length, CancellationToken ct)
    {
        var lengthInt = checked((int)length);
        var buffer = new byte[lengthInt];
        var totalRead = 0;

        while (totalRead < lengthInt)
        {
            var read = await source.ReadAsync(buffer.AsMemory(totalRead, lengthInt - totalRead), ct).ConfigureAwait(false);
            if (read == 0)
            {
                throw new EndOfStreamException($"Source ended after {totalRead} bytes, expected {lengthInt}");
            }
            totalRead += read;
        }

        return buffer;
    }

    #endregion

    #region Disposal

    /// <summary>
    /// Only the first call stops the server and disposes the token source and lock; later calls
    /// return at once.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _disposed = true;

        await StopAsync().ConfigureAwait(false);

        _cts.Dispose();
        _connectionLock.Dispose();
    }

    #endregion
}
