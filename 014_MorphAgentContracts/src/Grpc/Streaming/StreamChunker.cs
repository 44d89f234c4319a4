using System.Buffers;

namespace Morph.AgentContracts.Grpc.Streaming;

public static class StreamChunker
{
    public const int DefaultChunkSize = 65536;

    /// <summary>
    /// Yields chunks of at most chunkSize bytes; the first carries firstChunkMetadata, later ones
    /// get default. An empty source still yields exactly one empty chunk carrying the metadata.
    /// </summary>
    public static async IAsyncEnumerable<TChunk> ChunkStreamAsync<TChunk, TMetadata>(
        Stream source,
        Func<byte[], TMetadata, TChunk> chunkFactory,
        TMetadata firstChunkMetadata,
        int chunkSize = DefaultChunkSize,
        bool disposeSource = false,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // These checks run only when enumeration starts, not at the call, since this is an async
        // iterator.
        if (source == null) throw new ArgumentNullException(nameof(source));
        if (chunkFactory == null) throw new ArgumentNullException(nameof(chunkFactory));
        if (chunkSize <= 0) throw new ArgumentOutOfRangeException(nameof(chunkSize), "Chunk size must be positive.");

        // Rent a buffer from the pool to read stream data.
        var buffer = ArrayPool<byte>.Shared.Rent(chunkSize);

        // Track if this is the first chunk.
        var isFirstChunk = true;

        try
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Asynchronously read up to chunkSize bytes from the source stream.
                var bytesRead = await source.ReadAsync(buffer, 0, chunkSize, cancellationToken).ConfigureAwait(false);
                // A zero-byte read marks end of stream; partial reads below chunkSize are sent as
                // they are.
                if (bytesRead == 0)
                {
                    // End of stream reached.
                    if (isFirstChunk)
                    {
                        // If this is the first read and the stream is empty,
                        // send an empty chunk with metadata.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Without this chunk an empty source would send nothing and the receiver
                        // would never see the metadata.
                        yield return chunkFactory(Array.Empty<byte>(), firstChunkMetadata);
                    }
                    break;
                }

                // Copy the bytes read into a right-sized array.
                var copy = new byte[bytesRead];
                // Each chunk gets its own array because the pooled buffer is reused on the next
                // read and may be larger than chunkSize.
                Buffer.BlockCopy(buffer, 0, copy, 0, bytesRead);

                // Yield the chunk. Use the metadata only for the first chunk.
                yield return isFirstChunk
                    ? chunkFactory(copy, firstChunkMetadata)
                    : chunkFactory(copy, default!);

                // Cleared only after a yield, so a consumer that stops early leaves the flag
                // unused.
                isFirstChunk = false;
            }
        }
        finally
        {
            // Return the buffer to the pool.
            ArrayPool<byte>.Shared.Return(buffer);

            // Optionally dispose the source stream.
            if (disposeSource)
            {
                // Runs when enumeration finishes, fails or is abandoned, so the stream outlives
                // the upload call setup.
                await source.DisposeAsync().ConfigureAwait(false);
            }
        }
    }
}
