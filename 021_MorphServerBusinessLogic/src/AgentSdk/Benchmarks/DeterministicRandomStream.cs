using System;
using System.IO;

namespace Morph.Server.BusinessLogic.AgentSdk.Benchmarks
{
    /// <summary>
    /// A read-only stream of totalSize pseudo-random bytes: the same size and seed always give the same bytes,
    /// so a transfer benchmark can send data that the other end can generate again to compare.
    /// </summary>
    public sealed class DeterministicRandomStream : Stream
    {
        private readonly Random _random;
        private readonly long _totalSize;
        private long _position;

        public DeterministicRandomStream(long totalSize, int seed)
        {
            if (totalSize < 0) throw new ArgumentOutOfRangeException(nameof(totalSize));
            _totalSize = totalSize;
            _random = new Random(seed);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => _totalSize;

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return Read(buffer.AsSpan(offset, count));
        }

        public override int Read(Span<byte> buffer)
        {
            var count = (int)Math.Min(buffer.Length, _totalSize - _position);
            if (count <= 0) return 0;
            _random.NextBytes(buffer.Slice(0, count));
            _position += count;
            return count;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
