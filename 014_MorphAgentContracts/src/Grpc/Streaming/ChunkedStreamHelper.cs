namespace Morph.AgentContracts.Grpc.Streaming;

/// <summary>
/// Both ends of a chunked gRPC stream: the sender cuts a stream into chunks (the first one carries the metadata),
/// the receiver takes the metadata from the first chunk and reads the data of all chunks as one stream.
/// </summary>
public static class ChunkedStreamHelper
{
    /// <summary>
    /// The bytes left to read in <paramref name="stream"/>; null when it cannot seek, so its size is unknown.
    /// </summary>
    public static long? GetStreamLength(Stream stream)
    {
        if (stream == null) throw new ArgumentNullException(nameof(stream));
        return stream.CanSeek ? stream.Length - stream.Position : null;
    }

    /// <inheritdoc cref="StreamChunker.ChunkStreamAsync{TChunk,TMetadata}"/>
    public static IAsyncEnumerable<TChunk> ChunkStreamAsync<TChunk, TMetadata>(
        Stream source,
        Func<byte[], TMetadata, TChunk> chunkFactory,
        TMetadata firstChunkMetadata,
        int chunkSize = StreamChunker.DefaultChunkSize,
        bool disposeSource = false,
        CancellationToken cancellationToken = default)
        => StreamChunker.ChunkStreamAsync(source, chunkFactory, firstChunkMetadata, chunkSize, disposeSource, cancellationToken);

    /// <summary>
    /// Reads the first chunk and returns its metadata (default when the sequence is empty or the first chunk has
    /// none) with a stream over the data of that chunk and all that follow. The stream pulls the remaining chunks as
    /// it is read; disposing it stops the sequence.
    /// </summary>
    public static async Task<(TMetadata Metadata, Stream Data)> UnpackAsync<TChunk, TMetadata>(
        IAsyncEnumerable<TChunk> chunks,
        CancellationToken cancellationToken = default)
        where TChunk : IChunkedResponse<TMetadata>
        where TMetadata : IHasTotalSize
    {
        if (chunks == null) throw new ArgumentNullException(nameof(chunks));

        var enumerator = chunks.GetAsyncEnumerator(cancellationToken);
        try
        {
            if (!await enumerator.MoveNextAsync().ConfigureAwait(false))
            {
                await enumerator.DisposeAsync().ConfigureAwait(false);
                return (default!, Stream.Null);
            }

            var first = enumerator.Current;
            var stream = new ChunkSequenceStream<TChunk, TMetadata>(enumerator, first?.Data ?? Array.Empty<byte>());
            return (first is null ? default! : first.Metadata, stream);
        }
        catch
        {
            await enumerator.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// A forward-only stream over the data of a chunk sequence.
    /// </summary>
    private sealed class ChunkSequenceStream<TChunk, TMetadata> : Stream
        where TChunk : IChunkedResponse<TMetadata>
        where TMetadata : IHasTotalSize
    {
        private readonly IAsyncEnumerator<TChunk> _enumerator;
        private byte[] _current;
        private int _offset;
        private bool _ended;
        private bool _disposed;

        public ChunkSequenceStream(IAsyncEnumerator<TChunk> enumerator, byte[] firstData)
        {
            _enumerator = enumerator;
            _current = firstData;
        }

        public override bool CanRead => !_disposed;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count) =>
            ReadAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (buffer.Length == 0) return 0;

            // Empty chunks are skipped; the stream ends with the sequence.
            while (_offset >= _current.Length)
            {
                if (_ended) return 0;
                cancellationToken.ThrowIfCancellationRequested();
                if (!await _enumerator.MoveNextAsync().ConfigureAwait(false))
                {
                    _ended = true;
                    return 0;
                }

                _current = _enumerator.Current?.Data ?? Array.Empty<byte>();
                _offset = 0;
            }

            var count = Math.Min(buffer.Length, _current.Length - _offset);
            _current.AsMemory(_offset, count).CopyTo(buffer);
            _offset += count;
            return count;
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
                _enumerator.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }

            base.Dispose(disposing);
        }

        public override async ValueTask DisposeAsync()
        {
            if (!_disposed)
            {
                _disposed = true;
                await _enumerator.DisposeAsync().ConfigureAwait(false);
            }

            await base.DisposeAsync().ConfigureAwait(false);
        }
    }
}
