/*
 * Wraps a readable stream in a fixed-size ring buffer that is filled from the source ahead of or
 * during reads. Two running byte totals, produced and consumed, define the buffered region. Buffer
 * positions are those totals modulo capacity, and their difference is the number of bytes waiting.
 * Every fill goes through TryFillBuffer, which lets one filler run at a time and returns 0 to any
 * other caller, so Prefetch and Read never block on each other. Read drains buffered bytes first,
 * then fills the buffer itself, spinning whenever nothing could be added.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Morph.CSContracts.Util
{
    public sealed partial class PrefetchProxyStream : Stream
    {
        /// <summary>
        /// The wrapped stream, read only by FillBuffer and disposed when this stream is disposed.
        /// </summary>
        private readonly Stream _source;
        /// <summary>
        /// Ring storage whose length is the capacity used by every modulo and free-space
        /// calculation.
        /// </summary>
        private readonly byte[] _buffer;

        // Separate cache lines to prevent false sharing between threads
        [StructLayout(LayoutKind.Explicit, Size = 64)]
        private partial struct PaddedCounter
        {
            /// <summary>
            /// Value sits at offset 0 of a 64-byte struct, so each counter fills its own 64-byte
            /// block.
            /// </summary>
            [FieldOffset(0)]
            internal long Value;
        }

        /// <summary>
        /// Grows only in FillBuffer and is never reset or wrapped; only its remainder modulo
        /// capacity is a buffer index.
        /// </summary>
        private PaddedCounter _producedCount; // Total bytes prefetched (Producer)
        /// <summary>
        /// Grows only in ReadFromBuffer and cannot pass _producedCount, because a read copies at
        /// most their difference.
        /// </summary>
        private PaddedCounter _consumedCount; // Total bytes read by user (Consumer)
        /// <summary>
        /// Used as a try-lock around FillBuffer, so at most one thread writes into the ring at a
        /// time.
        /// </summary>
        private PaddedCounter _producerLock; // Lock for the single producer.

        /// <summary>
        /// Set when the source returns no bytes or on Dispose; after that TryFillBuffer adds
        /// nothing and Read only drains what remains.
        /// </summary>
        private volatile bool _endOfSource;
        private volatile bool _disposed;

        /// <summary>
        /// HPC Prefetching Stream.
        /// OPTIMIZATION: Ring Buffer with Zero GC.
        /// </summary>
        public PrefetchProxyStream(Stream source, int bufferSize = 1024 * 1024)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!source.CanRead) throw new ArgumentException("Source stream must be readable.", nameof(source));
            if (bufferSize <= 0) throw new ArgumentOutOfRangeException(nameof(bufferSize));

            _source = source;
            _buffer = new byte[bufferSize];
        }

        private int BufferCapacity()
        {
            return _buffer.Length;
        }

        private bool IsDrained()
        {
            long total = _producedCount.Read();
            long consumed = _consumedCount.Read();
            return total == consumed;
        }

        public override bool CanRead => _source.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }
        public override void Flush()
        {
        }

        /// <summary>
        /// Reads ahead from the source stream into the buffer.
        /// </summary>
        /// <param name="maxPrefetchByteCount">The maximum number of bytes to prefetch. -1 = fill buffer (default), 0 = no-op, positive = up to that many bytes.</param>
        /// <returns>The number of bytes prefetched in this call. Returns 0 if prefetching isn't possible.</returns>
        public int Prefetch(int maxPrefetchByteCount = -1)
        {
            ThrowIfDisposed();
            if (_endOfSource || maxPrefetchByteCount == 0)
                return 0;

            // A negative value asks for the full capacity, but FillBuffer still caps the request
            // by free space. With a 1 MiB buffer half full, at most 512 KiB are read.
            if (maxPrefetchByteCount < 0)
                maxPrefetchByteCount = BufferCapacity();

            return TryFillBuffer(maxPrefetchByteCount);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            SpinWait spinner = default(SpinWait);
            if (count == 0)
                return 0;

            ThrowIfDisposed();
            if (offset + count > buffer.Length)
                ThrowOutOfRange();

            Span<byte> destSpan = buffer.AsSpan(offset, count);

            while (true)
            {
                // 1. Try to read from buffer
                int read = ReadFromBuffer(destSpan);
                // Returns as soon as any bytes are buffered, even fewer than count, rather than
                // waiting for more.
                if (read > 0)
                    return read;

                // 2. Buffer empty. Check EOF.
                if (_endOfSource)
                {
                    if (IsDrained()) return 0; // True EOF

                    // Data published between check and now?
                    read = ReadFromBuffer(destSpan);
                    return read;
                }

                // 3. Pull data if buffer is free
                if (TryFillBuffer(destSpan.Length) > 0)
                {
                    // Restarts the spin sequence so the next wait begins with short spins again.
                    spinner.Reset();
                }
                else
                {
                    // Buffer full? Wait.
                    spinner.SpinOnce();
                }
            }
        }

        /// <summary>
        /// Copies up to destStart.Length waiting bytes, splitting at the ring's end. For example,
        /// with capacity 8, consumed 6, produced 11 and a 4-byte destination: total is 4 and the
        /// read starts at 6. Two bytes come from indices 6–7, then two from 0–1, and consumed
        /// becomes 10.
        /// </summary>
        private int ReadFromBuffer(Span<byte> destStart)
        {
            long t = this._producedCount.Read();
            int total, firstChunk;
            long consumed = this._consumedCount.Read();
            long avail = t - consumed;
            if (avail <= 0) return 0;
            if (avail > destStart.Length) avail = destStart.Length;
            total = (int)avail;

            // Calculate split for wrap-around
            int myStart = (int)(consumed % this.BufferCapacity());
            firstChunk = this.BufferCapacity() - myStart;
            if (firstChunk > total) firstChunk = total;

            // Copy part 1
            new Span<byte>(this._buffer, myStart, firstChunk).CopyTo(destStart);

            // Copy part 2 (wrap around)
            int remaining = total - firstChunk;
            if (remaining > 0)
            {
                Span<byte> destPart2 = destStart.Slice(firstChunk);
                new Span<byte>(this._buffer, 0, remaining).CopyTo(destPart2);
            }

            // Publish new read pos
            _consumedCount.Write(consumed + total);
            return total;
        }

        private int TryFillBuffer(int maxPrefetchByteCount)
        {
            if (_endOfSource || _disposed) return 0;

            int prefetched;
            // Losers of the race return 0 instead of waiting for the current filler.
            if (_producerLock.TryLock())
            {
                try
                {
                    prefetched = FillBuffer(maxPrefetchByteCount);
                }
                finally
                {
                    // Runs even if the source Read throws, so later fills are not locked out.
                    _producerLock.Unlock();
                }
            }
            else
            {
                // contention.
                return 0;
            }

            return prefetched;
        }

        /// <summary>
        /// Each loop pass reads one contiguous segment, so a request crossing the ring's end takes
        /// two passes.
        /// </summary>
        private int FillBuffer(int maxPrefetchByteCount)
        {
            int bufferSize = this.BufferCapacity();
            int prefetched = 0;

            while (prefetched < maxPrefetchByteCount && !_endOfSource)
            {
                long intVal = this._producedCount.Read();

                // Calculate Free Space
                int free;
                long occupied;
                // With capacity 8, produced 11 and consumed 6: pos is 3, occupied 5 and free 3, so
                // at most 3 bytes go into indices 3–5.
                int pos = (int)(intVal % bufferSize);
                long t2 = this._consumedCount.Read();
                occupied = intVal - t2;
                free = bufferSize - (int)occupied;

                if (free <= 0)
                    break;

                // Determine request size
                int toRead = maxPrefetchByteCount - prefetched;
                if (toRead > free) toRead = free;

                int linearLen = bufferSize - pos;
                if (linearLen > toRead) linearLen = toRead;

                // Read from Source directly into Ring Buffer
                int readBytes = _source.Read(_buffer, pos, linearLen);
                // A zero-byte source read marks the end of data for every later call.
                if (readBytes <= 0)
                {
                    _endOfSource = true;
                    break;
                }

                prefetched += readBytes;
                intVal += readBytes;
                // Published after the bytes are in the ring, so readers never see unwritten data.
                _producedCount.Write(intVal);

                // If we didn't fill the linear segment, stop reading
                if (readBytes < linearLen) break;
            }

            return prefetched;
        }

        protected override void Dispose(System.Boolean disposing)
        {
            if (disposing)
            {
                // Set before disposing the source so no new fill starts against it.
                _endOfSource = true;
                if (!_disposed)
                {
                    _disposed = true;
                    _source.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(PrefetchProxyStream));
        }

        private void ThrowOutOfRange()
        {
            throw new IndexOutOfRangeException("Offset and count exceed the buffer length.");
        }
    }
}
