namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Wraps a stream that might be seekable or temporary storage.
    /// Encapsulates safe disposal of cleanup resources like temp files.
    /// Disposal deletes any temp scratch if it was used.
    /// Thread-safe with Interlocked checks.
    /// It can be used with "using" automatically or with manual disposal according
    /// to is calling methods requirements and restrictions.
    /// </summary>
    public class SeekableWrapper : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// The stream to read/write from.
        /// </summary>
        private Stream? stream;

        /// <summary>
        /// If true, disposes the stream (and any temp file behind it) on dispose.
        /// </summary>
        private bool shouldDispose;

        /// <summary>
        /// Thread-lock for single usage of calling this class.
        /// </summary>
        private int IsDisposed;

        /// <summary>
        /// Remains non-null after disposal; an owned stream is then closed and must not be used.
        /// </summary>
        public Stream Stream
        {
            get
            {
                return stream;
            }
        }

        /// <summary>
        /// Constructor setting up the stream and cleanup flag.
        /// </summary>
        /// <param name="stream">Stream to access.</param>
        /// <param name="shouldDispose">
        /// Whether to let the stream dispose gracefully prior disposing.
        /// </param>
        public SeekableWrapper(Stream stream, bool shouldDispose)
        {
            // The stream is not checked for null; a null stream is only tolerated by disposal.
            this.stream = stream;
            this.shouldDispose = shouldDispose;
        }

        /// <summary>
        /// Disposes safely: releases stream resources and deletes temp file if used.
        /// Suppresses finalization since no unmanaged handles left.
        /// </summary>
        public void Dispose()
        {
            // Exchange makes only the first of concurrent or repeated Dispose and DisposeAsync
            // calls do the cleanup.
            if (Interlocked.Exchange(ref IsDisposed, 1) != 0)
            {
                return;
            }

            // A caller-owned stream is left open; only streams this wrapper created are disposed.
            if (shouldDispose)
            {
                stream?.Dispose();
            }

            GC.SuppressFinalize(this);            
        }

        /// <summary>
        /// Async version for awaiting non-blocking cleanup.
        /// Awaits stream disposal properly without sync fallback.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // Shares the flag with Dispose, so mixing the two still disposes the stream at most
            // once.
            if (Interlocked.Exchange(ref IsDisposed, 1) != 0)
            {
                return;
            }

            if (shouldDispose && stream != null)
            {
                // For a DeleteOnClose FileStream this disposal also removes the temp file.
                await stream.DisposeAsync().ConfigureAwait(false);
            }
            
            GC.SuppressFinalize(this);
        }
    }
}
