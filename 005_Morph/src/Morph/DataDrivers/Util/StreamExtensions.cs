namespace Morph.DataDrivers.Util
{
    /// <summary>
    /// Extensions for moving a stream's position forward without keeping the skipped data.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Skip required bytes Stream instance
        /// </summary>
        public static void Skip(this Stream stream, long bytesToSkip, CancellationToken cancellationToken)
        {
            // Zero or negative counts do nothing, so the stream is never moved backwards.
            if (bytesToSkip <= 0)
            {
                return;
            }

            //If stream supports seeking
            if (stream.CanSeek)
            {
                // The seek may go past the end of the stream; no check is made here that the bytes
                // exist.
                stream.Seek(bytesToSkip, SeekOrigin.Current);
            }
            //Otherwise, we read buffer size of data until bytesToSkip is zero.
            else
            {
                try
                {
                    SkipCoreWithRead(stream, bytesToSkip, cancellationToken);
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Skips bytes by reading data from the stream.
        /// </summary>
        /// <param name="startStream">Stream instance that reads data from.</param>
        /// <param name="count">Count of bytes to skip</param>
        private static void SkipCoreWithRead(Stream startStream, long count, CancellationToken cancellationToken)
        {
            if (count > 0)
            {
                byte[] buffer = new byte[81920];
                // The buffer size of 81920 caps each read, so the cast to int on the last chunk
                // cannot overflow.
                while (count > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    int readCount = count > 81920 ? 81920 : (int)count;
                    int readedCount = startStream.Read(buffer, 0, readCount);
                    // A read of zero means end of stream; the loop stops quietly, so skipping past
                    // the end leaves the stream at its end without an error.
                    if (readedCount == 0)
                    {
                        break;
                    }
                    count -= readedCount;
                }
            }
        }

    }
}
