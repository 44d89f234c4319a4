using System.IO.Pipelines;
using System.Security.Cryptography;
using Morph.AgentContracts.FastLine.Exceptions;
using Morph.AgentContracts.FastLine.Protocol;
using Morph.AgentContracts.Faults;

namespace Morph.AgentContracts.FastLine.Internal;

/// <summary>
/// Reads the Data frames of a chunked transfer as one forward-only stream, up to the End frame. An Error frame from
/// the other side is thrown as the exception its fault maps to (and kept in <see cref="ErrorPayload"/>), a Cancel
/// frame as <see cref="TransferCancelledException"/>. The End frame's byte count and hash are checked against what
/// was read.
/// </summary>
internal sealed class ChunkedStreamReader : Stream
{
    private readonly PipeReader _reader;
    private readonly IFaultSerializer _faultSerializer;
    private readonly IFaultMapper _faultMapper;
    private readonly TimeSpan? _inactivityTimeout;
    private readonly CancellationToken _ct;
    private readonly FastLineConnectionContext? _context;
    private readonly IncrementalHash? _hash;
    private byte[]? _hashValue;
    private PooledBuffer _current;
    private int _offset;
    private bool _disposed;

    public ChunkedStreamReader(
        PipeReader reader,
        IFaultSerializer faultSerializer,
        IFaultMapper faultMapper,
        bool computeHash,
        TimeSpan? inactivityTimeout,
        CancellationToken ct,
        FastLineConnectionContext? context = null)
    {
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        _faultSerializer = faultSerializer ?? throw new ArgumentNullException(nameof(faultSerializer));
        _faultMapper = faultMapper ?? throw new ArgumentNullException(nameof(faultMapper));
        _inactivityTimeout = inactivityTimeout;
        _ct = ct;
        _context = context;
        _hash = computeHash ? IncrementalHash.CreateHash(HashAlgorithmName.SHA256) : null;
        _current = new PooledBuffer(0);
    }

    /// <summary>Set once the End frame has been read.</summary>
    public EndPayload? EndPayload { get; private set; }

    /// <summary>Set when the other side sent an Error frame.</summary>
    public ErrorPayload? ErrorPayload { get; private set; }

    public long TotalBytesRead { get; private set; }

    /// <summary>
    /// SHA-256 of the data read; null when no hash was requested or the End frame has not been read yet.
    /// </summary>
    public byte[]? GetHash()
    {
        if (_hash is null || EndPayload is null)
            return null;

        return _hashValue ??= _hash.GetHashAndReset();
    }

    public override bool CanRead => !_disposed;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => TotalBytesRead; set => throw new NotSupportedException(); }

    public override int Read(byte[] buffer, int offset, int count) =>
        ReadAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
        ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (buffer.Length == 0)
            return 0;

        while (_offset >= _current.Length)
        {
            if (EndPayload is not null)
                return 0;

            await ReadNextFrameAsync(cancellationToken).ConfigureAwait(false);
        }

        var count = Math.Min(buffer.Length, _current.Length - _offset);
        _current.Memory.Slice(_offset, count).CopyTo(buffer);
        _offset += count;
        return count;
    }

    private async ValueTask ReadNextFrameAsync(CancellationToken cancellationToken)
    {
        _current.Dispose();
        _current = new PooledBuffer(0);
        _offset = 0;

        using var linked = CancellationTokenSource.CreateLinkedTokenSource(_ct, cancellationToken);
        if (_inactivityTimeout is { } timeout)
            linked.CancelAfter(timeout);

        try
        {
            var header = await FrameReader.ReadFrameHeaderAsync(_reader, linked.Token).ConfigureAwait(false);
            if (!header.HasValue)
                throw new ProtocolException("Connection closed before the End frame", TotalBytesRead);

            var (type, length) = header.Value;
            switch (type)
            {
                case FrameType.Data:
                    var data = await FrameReader.ReadDataPayloadAsync(_reader, length, linked.Token).ConfigureAwait(false);
                    _hash?.AppendData(data.Span);
                    TotalBytesRead += data.Length;
                    if (data.Length > 0)
                        _context?.AddBytesTransferred(data.Length);
                    _current = data;
                    break;

                case FrameType.End:
                    var end = await FrameReader.ReadEndPayloadAsync(_reader, length, linked.Token).ConfigureAwait(false);
                    EndPayload = end;
                    if (end.TotalBytes != TotalBytesRead)
                        throw new ProtocolException($"End frame reports {end.TotalBytes} bytes, {TotalBytesRead} were received", TotalBytesRead);
                    if (end.Hash is not null && GetHash() is { } hash && !hash.AsSpan().SequenceEqual(end.Hash))
                        throw new ProtocolException("Hash of the received data does not match the End frame", TotalBytesRead);
                    break;

                case FrameType.Error:
                    var error = await FrameReader.ReadErrorPayloadAsync(_reader, length, _faultSerializer, linked.Token).ConfigureAwait(false);
                    ErrorPayload = error;
                    throw error.Fault is not null
                        ? _faultMapper.ToException(error.Fault)
                        : new ProtocolException("The other side reported an error without a fault", error.BytesTransferred);

                case FrameType.Cancel:
                    var cancel = await FrameReader.ReadCancelPayloadAsync(_reader, length, linked.Token).ConfigureAwait(false);
                    throw new TransferCancelledException(cancel.Reason ?? "Transfer cancelled by the other side", cancel.BytesTransferred);

                default:
                    throw new ProtocolException($"Unexpected {type} frame during a chunked transfer", TotalBytesRead);
            }
        }
        catch (OperationCanceledException) when (linked.IsCancellationRequested && !_ct.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            throw new TransferTimeoutException($"No data received for {_inactivityTimeout}");
        }
    }

    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing && !_disposed)
        {
            _disposed = true;
            _current.Dispose();
            _hash?.Dispose();
        }

        base.Dispose(disposing);
    }
}
