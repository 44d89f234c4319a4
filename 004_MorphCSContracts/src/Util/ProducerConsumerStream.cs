using System;
using System.IO;
using System.IO.Pipelines;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// A one-way pipe with two stream ends: what is written to the producer end is read from the consumer end (the
    /// SFTP upload writes into it while the agent reads; a remote download writes into it while the caller reads).
    /// Disposing the producer end ends the data, so the consumer reads to its end; disposing the consumer end ends
    /// the pipe for the producer. SomeBytesSent completes once the producer has written its first bytes (the file
    /// manager answers a download as started then).
    /// </summary>
    public sealed class ProducerConsumerStream
    {
        private readonly Pipe _pipe = new Pipe();
        private readonly TaskCompletionSource _someBytesSent = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>Completes once the producer has written its first bytes.</summary>
        public Task SomeBytesSent => _someBytesSent.Task;

        public Stream GetProducerStream() => new ProducerStream(_pipe.Writer.AsStream(), _someBytesSent);

        public Stream GetConsumerStream() => _pipe.Reader.AsStream();

        private sealed class ProducerStream : Stream
        {
            private readonly Stream _inner;
            private readonly TaskCompletionSource _someBytesSent;

            public ProducerStream(Stream inner, TaskCompletionSource someBytesSent)
            {
                _inner = inner;
                _someBytesSent = someBytesSent;
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() => _inner.Flush();
            public override Task FlushAsync(CancellationToken cancellationToken) => _inner.FlushAsync(cancellationToken);
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();

            public override void Write(byte[] buffer, int offset, int count)
            {
                _inner.Write(buffer, offset, count);
                _inner.Flush();
                Sent(count);
            }

            public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
            {
                await _inner.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
                await _inner.FlushAsync(cancellationToken).ConfigureAwait(false);
                Sent(buffer.Length);
            }

            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
                WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

            private void Sent(int count)
            {
                if (count > 0)
                    _someBytesSent.TrySetResult();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _inner.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
