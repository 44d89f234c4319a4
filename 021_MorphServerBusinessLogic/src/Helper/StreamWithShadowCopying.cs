using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// A request body that can give back, as text, what was read from it.
    /// </summary>
    public interface ICanRetrieveShadowCopyAsText
    {
        Task<string> GetShadowCopyAsString(Encoding encoding, IHttpStreamCopierAdapter httpStreamCopierAdapter);
    }

    /// <summary>
    /// A read-only stream over a request body that keeps a copy of every byte read through it, so
    /// the body can be recorded after the workflow consumed it.
    /// </summary>
    public sealed class StreamWithShadowCopying : Stream, ICanRetrieveShadowCopyAsText
    {
        private readonly Stream _source;
        private MemoryStream _shadow = new MemoryStream();

        public StreamWithShadowCopying(Stream source)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        /// <summary>
        /// Releases the copy; the source belongs to the request and is not disposed here.
        /// </summary>
        public IDisposable CreateDisposableContainer() => new ShadowRelease(this);

        /// <summary>
        /// Reads what the workflow left unread (so the copy holds the whole body), then decodes the
        /// copy.
        /// </summary>
        public async Task<string> GetShadowCopyAsString(Encoding encoding, IHttpStreamCopierAdapter httpStreamCopierAdapter)
        {
            if (httpStreamCopierAdapter == null) throw new ArgumentNullException(nameof(httpStreamCopierAdapter));
            var shadow = _shadow ?? throw new ObjectDisposedException(nameof(StreamWithShadowCopying));
            await httpStreamCopierAdapter.CopyToAsync(this, Stream.Null, null, 81920, CancellationToken.None);
            return (encoding ?? Encoding.UTF8).GetString(shadow.GetBuffer(), 0, (int)shadow.Length);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = _source.Read(buffer, offset, count);
            _shadow?.Write(buffer, offset, read);
            return read;
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            var read = await _source.ReadAsync(buffer, offset, count, cancellationToken);
            _shadow?.Write(buffer, offset, read);
            return read;
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            var read = await _source.ReadAsync(buffer, cancellationToken);
            _shadow?.Write(buffer.Span.Slice(0, read));
            return read;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => _source.Length;

        public override long Position
        {
            get => _source.Position;
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        private sealed class ShadowRelease : IDisposable
        {
            private readonly StreamWithShadowCopying _owner;

            public ShadowRelease(StreamWithShadowCopying owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                _owner._shadow?.Dispose();
                _owner._shadow = null;
            }
        }
    }
}
