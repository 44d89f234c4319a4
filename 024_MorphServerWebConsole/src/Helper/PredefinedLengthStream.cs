using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Helper
{
    /// <summary>
    /// A read-only view of an upload stream whose length the client stated beforehand (the
    /// X-Files-Size header): it reports that length, and reading fails as soon as the content runs
    /// past it or ends short of it.
    /// </summary>
    public sealed class PredefinedLengthStream : Stream
    {
        private readonly Stream _inner;
        private readonly long _length;
        private long _position;

        public PredefinedLengthStream(Stream inner, long length)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "The expected stream length can't be negative");
            }
            _length = length;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
            => Count(_inner.Read(buffer, offset, count), count);

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            => Count(await _inner.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false), count);

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
            => Count(await _inner.ReadAsync(buffer, cancellationToken).ConfigureAwait(false), buffer.Length);

        private int Count(int read, int requested)
        {
            _position += read;
            if (_position > _length)
            {
                throw new InvalidDataException($"The uploaded content is longer than the {_length} bytes stated");
            }
            if (read == 0 && requested > 0 && _position < _length)
            {
                throw new InvalidDataException($"The uploaded content ended after {_position} of the {_length} bytes stated");
            }
            return read;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
