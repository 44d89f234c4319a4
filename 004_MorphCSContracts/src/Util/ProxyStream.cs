using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Passes every call through to the stream it wraps, and runs the actions registered with
    /// AfterClose and AfterDispose once the wrapped stream has been closed or disposed.
    /// </summary>
    public sealed class ProxyStream : Stream
    {
        private readonly Stream _source;
        private readonly List<Action> _afterClose = new List<Action>();
        private readonly List<Action> _afterDispose = new List<Action>();
        private bool _closed;
        private bool _disposed;

        private ProxyStream(Stream source)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public static ProxyStream Of(Stream source) => new ProxyStream(source);

        public ProxyStream AfterClose(Action action)
        {
            _afterClose.Add(action ?? throw new ArgumentNullException(nameof(action)));
            return this;
        }

        public ProxyStream AfterDispose(Action action)
        {
            _afterDispose.Add(action ?? throw new ArgumentNullException(nameof(action)));
            return this;
        }

        public override bool CanRead => _source.CanRead;
        public override bool CanSeek => _source.CanSeek;
        public override bool CanWrite => _source.CanWrite;
        public override bool CanTimeout => _source.CanTimeout;
        public override long Length => _source.Length;

        public override long Position
        {
            get => _source.Position;
            set => _source.Position = value;
        }

        public override int ReadTimeout
        {
            get => _source.ReadTimeout;
            set => _source.ReadTimeout = value;
        }

        public override int WriteTimeout
        {
            get => _source.WriteTimeout;
            set => _source.WriteTimeout = value;
        }

        public override void Flush() => _source.Flush();
        public override Task FlushAsync(CancellationToken cancellationToken) => _source.FlushAsync(cancellationToken);
        public override int Read(byte[] buffer, int offset, int count) => _source.Read(buffer, offset, count);
        public override int Read(Span<byte> buffer) => _source.Read(buffer);
        public override int ReadByte() => _source.ReadByte();
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => _source.ReadAsync(buffer, offset, count, cancellationToken);
        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) => _source.ReadAsync(buffer, cancellationToken);
        public override long Seek(long offset, SeekOrigin origin) => _source.Seek(offset, origin);
        public override void SetLength(long value) => _source.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => _source.Write(buffer, offset, count);
        public override void Write(ReadOnlySpan<byte> buffer) => _source.Write(buffer);
        public override void WriteByte(byte value) => _source.WriteByte(value);
        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => _source.WriteAsync(buffer, offset, count, cancellationToken);
        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default) => _source.WriteAsync(buffer, cancellationToken);

        public override void Close()
        {
            if (!_closed)
            {
                _closed = true;
                _source.Close();
                foreach (var action in _afterClose)
                    action();
            }
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                _source.Dispose();
                foreach (var action in _afterDispose)
                    action();
            }
            base.Dispose(disposing);
        }
    }
}
