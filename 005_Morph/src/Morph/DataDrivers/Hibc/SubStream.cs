using System;
using System.IO;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// A read-only view of a stream from its current position up to an absolute end position. Reading stops
    /// at the end; disposing the view leaves the stream open.
    /// </summary>
    public sealed class SubStream : Stream
    {
        private readonly Stream baseStream;
        private readonly long endPosition;

        public SubStream(Stream baseStream, long endPosition)
        {
            this.baseStream = baseStream ?? throw new ArgumentNullException(nameof(baseStream));
            this.endPosition = endPosition;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var left = endPosition - baseStream.Position;
            if (left <= 0)
            {
                return 0;
            }
            return baseStream.Read(buffer, offset, (int)Math.Min(count, left));
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
