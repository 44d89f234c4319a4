using System.Diagnostics;
using System.IO.Pipelines;
using System.IO.Pipes;
using System.Security.Cryptography;
using Morph.AgentContracts.FastLine.Exceptions;
using Morph.AgentContracts.FastLine.Internal;
using Morph.AgentContracts.FastLine.Protocol;
using Morph.AgentContracts.Faults;

namespace Morph.AgentContracts.FastLine.Client;

/// <summary>
/// The client end of the FastLine protocol: each call opens its own connection to a FastLine server's pipe, sends
/// the session token with the first frame, and either uploads a stream (<see cref="SendAsync"/>) or requests one
/// (<see cref="RequestAsStreamAsync"/>). Small uploads of known length go in one inline frame.
/// </summary>
public sealed class FastLineClient
{
    private readonly FastLineClientOptions _options;
    private readonly IFaultSerializer _faultSerializer = ProtobufFaultSerializer.Instance;
    private readonly IFaultMapper _faultMapper = FastLineFaultMapper.Instance;

    public FastLineClient(FastLineClientOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        if (options.SessionToken.IsEmpty)
            throw new ArgumentException("A session token is required.", nameof(options));
    }

    /// <summary>
    /// Uploads <paramref name="data"/> with the request payload. Failures do not throw: the result says how the
    /// transfer ended (with the local exception, or the fault the server sent).
    /// </summary>
    public async Task<StreamTransferResult> SendAsync(
        string pipeName,
        StreamMetadata metadata,
        byte[] requestPayload,
        Stream data,
        IProgress<long>? progress = null,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(pipeName);
        ArgumentNullException.ThrowIfNull(data);
        metadata ??= new StreamMetadata();

        var stopwatch = Stopwatch.StartNew();
        long bytesSent = 0;
        PipeReader? reader = null;
        PipeWriter? writer = null;
        NamedPipeClientStream? pipe = null;
        try
        {
            pipe = await ConnectAsync(pipeName, ct).ConfigureAwait(false);
            reader = PipeReader.Create(pipe, new StreamPipeReaderOptions(leaveOpen: true));
            writer = PipeWriter.Create(pipe, new StreamPipeWriterOptions(leaveOpen: true));

            var token = _options.SessionToken.ToReadOnlyMemory();
            var flags = _options.ComputeHash ? HeaderFlags.RequestHash : HeaderFlags.None;

            try
            {
                if (InlineTransferHelper.TryGetKnownLength(data, out var length) && InlineTransferHelper.CanInlineUpload(metadata, requestPayload, length))
                {
                    var inline = await ReadAllAsync(data, length, ct).ConfigureAwait(false);
                    var hash = _options.ComputeHash ? SHA256.HashData(inline) : null;
                    await FrameWriter.WriteInlineUploadFrameAsync(
                        writer, token, Guid.NewGuid(), metadata, requestPayload, inline, inline.Length, hash!, flags, ct).ConfigureAwait(false);
                    bytesSent = inline.Length;
                    progress?.Report(bytesSent);
                    return await ReadInlineUploadReplyAsync(reader, bytesSent, hash, stopwatch, ct).ConfigureAwait(false);
                }

                await FrameWriter.WriteHeaderFrameAsync(writer, token, Guid.NewGuid(), metadata, requestPayload, flags, ct).ConfigureAwait(false);
                var chunkSize = ProtocolConstants.GetOptimalChunkSize(metadata.ExpectedSize);
                var (written, sentHash) = await ChunkedStreamWriter.WriteStreamAsync(
                    data, writer, _options.ComputeHash, chunkSize, Array.Empty<IFastLineInterceptor>(), null, progress,
                    stopwatch, metadata.ExpectedSize, ct, CancellationToken.None, _options.InactivityTimeout).ConfigureAwait(false);
                bytesSent = written;
                await FrameWriter.WriteEndFrameAsync(writer, written, sentHash!, ct).ConfigureAwait(false);
                return await ReadUploadReplyAsync(reader, bytesSent, sentHash, stopwatch, ct).ConfigureAwait(false);
            }
            catch (IOException ex)
            {
                // The server closes the pipe after refusing a transfer; its Error frame may still be waiting.
                return await TryReadRemoteErrorAsync(reader, ex, bytesSent, stopwatch).ConfigureAwait(false)
                    ?? StreamTransferResult.Error(ex, bytesSent, stopwatch.Elapsed);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            return StreamTransferResult.Cancelled(bytesSent, stopwatch.Elapsed);
        }
        catch (Exception ex)
        {
            return StreamTransferResult.Error(ex, bytesSent, stopwatch.Elapsed);
        }
        finally
        {
            await CloseAsync(reader, writer, pipe).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Requests a stream: returns the metadata and response payload the server sent with it, and the data. The data
    /// stream holds the connection until it is disposed. A fault the server sends is thrown as its exception.
    /// </summary>
    public async Task<(StreamMetadata Header, byte[] ResponsePayload, Stream Content)> RequestAsStreamAsync(
        string pipeName,
        StreamMetadata metadata,
        byte[] requestPayload,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(pipeName);
        metadata ??= new StreamMetadata();

        var pipe = await ConnectAsync(pipeName, ct).ConfigureAwait(false);
        var reader = PipeReader.Create(pipe, new StreamPipeReaderOptions(leaveOpen: true));
        var writer = PipeWriter.Create(pipe, new StreamPipeWriterOptions(leaveOpen: true));
        var handedOver = false;
        try
        {
            var flags = HeaderFlags.IsDownloadRequest | (_options.ComputeHash ? HeaderFlags.RequestHash : HeaderFlags.None);
            await FrameWriter.WriteHeaderFrameAsync(writer, _options.SessionToken.ToReadOnlyMemory(), Guid.NewGuid(), metadata, requestPayload, flags, ct).ConfigureAwait(false);

            var header = await FrameReader.ReadFrameHeaderAsync(reader, ct).ConfigureAwait(false)
                ?? throw new ProtocolException("Connection closed before the server answered");
            var (type, length) = header;
            switch (type)
            {
                case FrameType.InlineDownload:
                    var inline = await FrameReader.ReadInlineDownloadPayloadAsync(reader, length, ct).ConfigureAwait(false);
                    if (_options.ComputeHash && inline.Hash is not null && !SHA256.HashData(inline.Data.Span).AsSpan().SequenceEqual(inline.Hash))
                    {
                        inline.Dispose();
                        throw new ProtocolException("Hash of the received data does not match", inline.TotalBytes);
                    }

                    return (inline.Metadata ?? new StreamMetadata(), inline.Response ?? [], new PooledReadOnlyStream(inline.Data));

                case FrameType.Ack:
                    var ack = await FrameReader.ReadAckPayloadAsync(reader, length, ct).ConfigureAwait(false);
                    var content = new ConnectionStream(
                        new ChunkedStreamReader(reader, _faultSerializer, _faultMapper, _options.ComputeHash, _options.InactivityTimeout, CancellationToken.None),
                        reader, writer, pipe);
                    handedOver = true;
                    return (ack.Metadata ?? new StreamMetadata(), ack.Response ?? [], content);

                case FrameType.Error:
                    var error = await FrameReader.ReadErrorPayloadAsync(reader, length, _faultSerializer, ct).ConfigureAwait(false);
                    throw error.Fault is not null
                        ? _faultMapper.ToException(error.Fault)
                        : new ProtocolException("The server reported an error without a fault", error.BytesTransferred);

                default:
                    throw new ProtocolException($"Unexpected {type} frame in reply to a download request");
            }
        }
        finally
        {
            if (!handedOver)
                await CloseAsync(reader, writer, pipe).ConfigureAwait(false);
        }
    }

    private async Task<NamedPipeClientStream> ConnectAsync(string pipeName, CancellationToken ct)
    {
        var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, System.IO.Pipes.PipeOptions.Asynchronous);
        try
        {
            await pipe.ConnectAsync(_options.ConnectTimeout, ct).ConfigureAwait(false);
            return pipe;
        }
        catch
        {
            await pipe.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    private async Task<StreamTransferResult> ReadUploadReplyAsync(
        PipeReader reader, long bytesSent, byte[]? sentHash, Stopwatch stopwatch, CancellationToken ct)
    {
        byte[]? response = null;
        while (true)
        {
            var header = await FrameReader.ReadFrameHeaderAsync(reader, ct).ConfigureAwait(false)
                ?? throw new ProtocolException("Connection closed before the server confirmed the upload", bytesSent);
            var (type, length) = header;
            switch (type)
            {
                case FrameType.Ack:
                    response = (await FrameReader.ReadAckPayloadAsync(reader, length, ct).ConfigureAwait(false)).Response;
                    continue;

                case FrameType.End:
                    var end = await FrameReader.ReadEndPayloadAsync(reader, length, ct).ConfigureAwait(false);
                    CheckConfirmation(end.TotalBytes, end.Hash, bytesSent, sentHash);
                    return StreamTransferResult.Success(bytesSent, stopwatch.Elapsed, end.Hash ?? sentHash, ToResponse(response));

                case FrameType.Error:
                    return await ReadRemoteErrorAsync(reader, length, bytesSent, stopwatch, ct).ConfigureAwait(false);

                default:
                    throw new ProtocolException($"Unexpected {type} frame in reply to an upload", bytesSent);
            }
        }
    }

    private async Task<StreamTransferResult> ReadInlineUploadReplyAsync(
        PipeReader reader, long bytesSent, byte[]? sentHash, Stopwatch stopwatch, CancellationToken ct)
    {
        var header = await FrameReader.ReadFrameHeaderAsync(reader, ct).ConfigureAwait(false)
            ?? throw new ProtocolException("Connection closed before the server confirmed the upload", bytesSent);
        var (type, length) = header;
        switch (type)
        {
            case FrameType.UploadResult:
                var result = await FrameReader.ReadUploadResultPayloadAsync(reader, length, ct).ConfigureAwait(false);
                CheckConfirmation(result.BytesTransferred, result.Hash, bytesSent, sentHash);
                return StreamTransferResult.Success(bytesSent, stopwatch.Elapsed, result.Hash ?? sentHash, ToResponse(result.Response));

            case FrameType.Error:
                return await ReadRemoteErrorAsync(reader, length, bytesSent, stopwatch, ct).ConfigureAwait(false);

            default:
                throw new ProtocolException($"Unexpected {type} frame in reply to an inline upload", bytesSent);
        }
    }

    private static void CheckConfirmation(long confirmedBytes, byte[]? confirmedHash, long bytesSent, byte[]? sentHash)
    {
        if (confirmedBytes != bytesSent)
            throw new ProtocolException($"The server confirmed {confirmedBytes} bytes, {bytesSent} were sent", bytesSent);
        if (sentHash is not null && confirmedHash is not null && !sentHash.AsSpan().SequenceEqual(confirmedHash))
            throw new ProtocolException("The server's hash of the upload does not match", bytesSent);
    }

    private static UploadResponse? ToResponse(byte[]? response) =>
        response is { Length: > 0 } ? new UploadResponse { Payload = response } : null;

    private async Task<StreamTransferResult> ReadRemoteErrorAsync(
        PipeReader reader, int length, long bytesSent, Stopwatch stopwatch, CancellationToken ct)
    {
        var error = await FrameReader.ReadErrorPayloadAsync(reader, length, _faultSerializer, ct).ConfigureAwait(false);
        var fault = error.Fault ?? new GenericFault("Unknown error", GenericFaultCodes.Generic);
        return StreamTransferResult.RemoteError(fault, _faultMapper.ToException(fault), bytesSent, stopwatch.Elapsed);
    }

    private async Task<StreamTransferResult?> TryReadRemoteErrorAsync(PipeReader reader, Exception writeError, long bytesSent, Stopwatch stopwatch)
    {
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            var header = await FrameReader.ReadFrameHeaderAsync(reader, timeout.Token).ConfigureAwait(false);
            if (header is { Type: FrameType.Error } h)
                return await ReadRemoteErrorAsync(reader, h.Length, bytesSent, stopwatch, timeout.Token).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Nothing readable is left; the write error stands.
        }

        return null;
    }

    private static async Task<byte[]> ReadAllAsync(Stream source, long length, CancellationToken ct)
    {
        var buffer = new byte[checked((int)length)];
        var total = 0;
        while (total < buffer.Length)
        {
            var read = await source.ReadAsync(buffer.AsMemory(total), ct).ConfigureAwait(false);
            if (read == 0)
                throw new EndOfStreamException($"Source ended after {total} bytes, expected {buffer.Length}");
            total += read;
        }

        return buffer;
    }

    private static async ValueTask CloseAsync(PipeReader? reader, PipeWriter? writer, Stream? pipe)
    {
        try
        {
            if (reader is not null) await reader.CompleteAsync().ConfigureAwait(false);
            if (writer is not null) await writer.CompleteAsync().ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException)
        {
            // The other side is gone already.
        }
        finally
        {
            if (pipe is not null) await pipe.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The data stream of a chunked download; closes the connection when disposed.
    /// </summary>
    private sealed class ConnectionStream : Stream
    {
        private readonly ChunkedStreamReader _inner;
        private readonly PipeReader _reader;
        private readonly PipeWriter _writer;
        private readonly Stream _pipe;
        private bool _disposed;

        public ConnectionStream(ChunkedStreamReader inner, PipeReader reader, PipeWriter writer, Stream pipe)
        {
            _inner = inner;
            _reader = reader;
            _writer = writer;
            _pipe = pipe;
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => _inner.Position; set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            _inner.ReadAsync(buffer, offset, count, cancellationToken);
        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
            _inner.ReadAsync(buffer, cancellationToken);

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                _inner.Dispose();
                CloseAsync(_reader, _writer, _pipe).AsTask().GetAwaiter().GetResult();
            }

            base.Dispose(disposing);
        }

        public override async ValueTask DisposeAsync()
        {
            if (!_disposed)
            {
                _disposed = true;
                await _inner.DisposeAsync().ConfigureAwait(false);
                await CloseAsync(_reader, _writer, _pipe).ConfigureAwait(false);
            }

            await base.DisposeAsync().ConfigureAwait(false);
        }
    }
}
