using System;
using System.IO;
using System.Threading;

namespace Morph.Server.BusinessLogic.AgentSdk.FastLine
{
    /// <summary>
    /// A read-only stream over the stream of a result that also owns the result: disposing it
    /// disposes the stream, then the owner. A failure of the owner's disposal while the transfer is
    /// cancelled goes to the given callback; any other failure is thrown.
    /// </summary>
    public sealed class OwningStream : Stream
    {
        private readonly Stream _inner;
        private IDisposable _owner;
        private readonly CancellationToken _cancellationToken;
        private readonly Action<Exception> _onCancelledDisposeError;

        public OwningStream(Stream inner, IDisposable owner, CancellationToken cancellationToken, Action<Exception> onCancelledDisposeError)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            _owner = owner;
            _cancellationToken = cancellationToken;
            _onCancelledDisposeError = onCancelledDisposeError;
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => _inner.Length;
        public override long Position { get => _inner.Position; set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);

        public override System.Threading.Tasks.Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            _inner.ReadAsync(buffer, offset, count, cancellationToken);

        public override System.Threading.Tasks.ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
            _inner.ReadAsync(buffer, cancellationToken);

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                var owner = Interlocked.Exchange(ref _owner, null);
                try
                {
                    try { _inner.Dispose(); }
                    finally { owner?.Dispose(); }
                }
                catch (Exception ex) when (_cancellationToken.IsCancellationRequested && _onCancelledDisposeError != null)
                {
                    _onCancelledDisposeError(ex);
                }
            }
            base.Dispose(disposing);
        }
    }
}
