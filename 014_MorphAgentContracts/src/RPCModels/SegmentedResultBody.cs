using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// A run session result body made of segments (<see cref="ResultSegmentKind"/>) sent one after another in one
    /// stream; the metadata's Segments give the kind and byte length of each, in order. A segment whose length is
    /// not known when the body is built (<see cref="UnknownLength"/>) runs to the end of the body, so only the last
    /// one may have it. The receiver reads the whole body before its segments are used; disposing releases them.
    /// </summary>
    public sealed class SegmentedResultBody : IDisposable
    {
        /// <summary>
        /// The byte length written for a segment that runs to the end of the body.
        /// </summary>
        public const long UnknownLength = -1;

        private const int BufferSize = 81920;

        /// <summary>
        /// One segment to send: its kind, the stream read from its current position, and its length when given
        /// (the stream is then read for exactly that many bytes).
        /// </summary>
        public sealed record SegmentSource(ResultSegmentKind Kind, Stream Stream, long? Length = null);

        private readonly List<(ResultSegmentKind Kind, Stream Stream)> _segments;
        private bool _disposed;

        private SegmentedResultBody(List<(ResultSegmentKind Kind, Stream Stream)> segments)
        {
            _segments = segments;
        }

        /// <summary>
        /// The segment layout to put in the metadata and the body stream that sends the sources one after another.
        /// A source without a length takes the stream's remaining length when it can seek.
        /// </summary>
        public static (List<ResultSegment> Segments, Stream Body) Build(IEnumerable<SegmentSource> sources)
        {
            if (sources == null) throw new ArgumentNullException(nameof(sources));

            var list = sources.ToList();
            var segments = new List<ResultSegment>(list.Count);
            for (var i = 0; i < list.Count; i++)
            {
                var source = list[i] ?? throw new ArgumentException("A segment source is null.", nameof(sources));
                if (source.Stream == null)
                    throw new ArgumentException($"The {source.Kind} segment has no stream.", nameof(sources));
                if (source.Length < 0)
                    throw new ArgumentOutOfRangeException(nameof(sources), $"The {source.Kind} segment length is negative.");

                var length = source.Length ?? ChunkedStreamHelper.GetStreamLength(source.Stream) ?? UnknownLength;
                if (length == UnknownLength && i != list.Count - 1)
                    throw new ArgumentException(
                        $"The {source.Kind} segment has no known length; only the last segment may run to the end.",
                        nameof(sources));

                segments.Add(new ResultSegment { Kind = source.Kind, ByteLength = length });
            }

            return (segments, new ConcatenatedSegmentsStream(list, segments));
        }

        /// <summary>
        /// Reads the whole body into its segments, as the layout gives them. Throws when the body ends before a
        /// segment of known length is complete or goes on after the last one.
        /// </summary>
        public static async Task<SegmentedResultBody> ReadAsync(
            IReadOnlyList<ResultSegment> segments,
            Stream body,
            CancellationToken cancellationToken = default)
        {
            if (segments == null) throw new ArgumentNullException(nameof(segments));
            if (body == null) throw new ArgumentNullException(nameof(body));

            var read = new List<(ResultSegmentKind Kind, Stream Stream)>(segments.Count);
            var result = new SegmentedResultBody(read);
            try
            {
                var buffer = new byte[BufferSize];
                for (var i = 0; i < segments.Count; i++)
                {
                    var segment = segments[i];
                    var toEnd = segment.ByteLength == UnknownLength;
                    if (toEnd && i != segments.Count - 1)
                        throw new InvalidDataException(
                            $"The {segment.Kind} segment has no length but is not the last segment.");
                    if (segment.ByteLength < UnknownLength)
                        throw new InvalidDataException($"The {segment.Kind} segment length is negative.");

                    var target = CreateSegmentStore();
                    read.Add((segment.Kind, target));

                    var left = segment.ByteLength;
                    while (toEnd || left > 0)
                    {
                        var want = toEnd ? buffer.Length : (int)Math.Min(buffer.Length, left);
                        var n = await body.ReadAsync(buffer.AsMemory(0, want), cancellationToken).ConfigureAwait(false);
                        if (n == 0)
                        {
                            if (toEnd) break;
                            throw new InvalidDataException(
                                $"The result body ended {left} bytes before the end of the {segment.Kind} segment.");
                        }

                        await target.WriteAsync(buffer.AsMemory(0, n), cancellationToken).ConfigureAwait(false);
                        left -= n;
                    }

                    await target.FlushAsync(cancellationToken).ConfigureAwait(false);
                    target.Position = 0;
                }

                if (segments.Count == 0 || segments[^1].ByteLength != UnknownLength)
                {
                    var n = await body.ReadAsync(buffer.AsMemory(0, 1), cancellationToken).ConfigureAwait(false);
                    if (n != 0)
                        throw new InvalidDataException("The result body goes on after its last segment.");
                }

                return result;
            }
            catch
            {
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The stream of the first segment of that kind, at its start; null when the body has none.
        /// </summary>
        public Stream? Get(ResultSegmentKind kind)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);

            foreach (var (segmentKind, stream) in _segments)
            {
                if (segmentKind == kind)
                    return stream;
            }

            return null;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            foreach (var (_, stream) in _segments)
                stream.Dispose();
            _segments.Clear();
        }

        // Segments can be large: each is kept in a temporary file removed when it is closed.
        private static FileStream CreateSegmentStore() => new(
            Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()),
            FileMode.CreateNew,
            FileAccess.ReadWrite,
            FileShare.None,
            BufferSize,
            FileOptions.DeleteOnClose | FileOptions.Asynchronous);

        /// <summary>
        /// Reads the sources one after another, each for its given length or, the last without one, to its end.
        /// </summary>
        private sealed class ConcatenatedSegmentsStream : Stream
        {
            private readonly List<SegmentSource> _sources;
            private readonly List<ResultSegment> _segments;
            private int _index;
            private long _leftInSegment;

            public ConcatenatedSegmentsStream(List<SegmentSource> sources, List<ResultSegment> segments)
            {
                _sources = sources;
                _segments = segments;
                _leftInSegment = segments.Count > 0 ? segments[0].ByteLength : 0;
            }

            public override bool CanRead => true;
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
                if (buffer.Length == 0) return 0;

                while (_index < _sources.Count)
                {
                    var toEnd = _segments[_index].ByteLength == UnknownLength;
                    if (toEnd || _leftInSegment > 0)
                    {
                        var want = toEnd ? buffer.Length : (int)Math.Min(buffer.Length, _leftInSegment);
                        var n = await _sources[_index].Stream.ReadAsync(buffer[..want], cancellationToken).ConfigureAwait(false);
                        if (n > 0)
                        {
                            if (!toEnd) _leftInSegment -= n;
                            return n;
                        }

                        if (!toEnd)
                            throw new EndOfStreamException(
                                $"The {_segments[_index].Kind} segment stream ended {_leftInSegment} bytes before its given length.");
                    }

                    _index++;
                    _leftInSegment = _index < _segments.Count ? _segments[_index].ByteLength : 0;
                }

                return 0;
            }

            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
