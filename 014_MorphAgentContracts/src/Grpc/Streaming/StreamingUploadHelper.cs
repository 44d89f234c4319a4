using Grpc.Core;
using Morph.AgentContracts.Grpc.Streaming;
using ProtoBuf.Grpc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.AgentContracts.Grpc.Streaming;
public static class StreamingUploadHelper
{
    /// <summary>
    /// Relative to call start; a 30 minute default lets large uploads finish before the call is cut
    /// off.
    /// </summary>
    private static readonly TimeSpan DefaultDeadline = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Helper method that streams chunked content to a client-streaming gRPC call.
    /// It continues until the entire stream has been sent or an error occurs.
    /// </summary>
    /// <typeparam name="TChunk">Type of the chunk message.</typeparam>
    /// <typeparam name="TMetadata">Type of the initial file metadata (must implement IHasTotalSize).</typeparam>
    /// <typeparam name="TResponse">Type of the response from the gRPC call.</typeparam>
    public static async Task<TResponse> UploadStreamAsync<TChunk, TMetadata, TResponse>(
        Stream sourceStream,
        TMetadata metadata,
        Func<IAsyncEnumerable<TChunk>, CallContext, Task<TResponse>> grpcMethod,
        Func<byte[], TMetadata, TChunk> chunkFactory,
        CancellationToken cancellationToken = default,
        int chunkSize = StreamChunker.DefaultChunkSize,
        TimeSpan? deadline = null,
        bool disposeSource = true)
        where TMetadata : IHasTotalSize
    {
        // Unlike the chunker's checks, these throw before any gRPC call starts.
        if (sourceStream == null) throw new ArgumentNullException(nameof(sourceStream));
        if (metadata == null) throw new ArgumentNullException(nameof(metadata));
        if (grpcMethod == null) throw new ArgumentNullException(nameof(grpcMethod));
        if (chunkFactory == null) throw new ArgumentNullException(nameof(chunkFactory));
        if (chunkSize <= 0) throw new ArgumentOutOfRangeException(nameof(chunkSize), "Chunk size must be positive.");

        // Populate the TotalSize based on stream capabilities.
        PopulateTotalSize(metadata, sourceStream);

        // Create an async enumerable that chunks the source stream.
        // The first chunk carries the provided metadata.
        var chunkStream = StreamChunker.ChunkStreamAsync(
            source: sourceStream,
            chunkFactory: chunkFactory,
            firstChunkMetadata: metadata,
            chunkSize: chunkSize,
            disposeSource: disposeSource,
            cancellationToken: cancellationToken);


        // Set the absolute deadline for the call.
        // Defaults to 30 minutes to allow for large file processing.
        var effectiveDeadline = DateTime.UtcNow.Add(deadline ?? DefaultDeadline);

        // Create a CallContext with the deadline and cancellation token.
        var callOptionsContext = new CallOptions(
            headers: null,
            deadline: effectiveDeadline,
            cancellationToken: cancellationToken);
        // The deadline is fixed here, so time spent before grpcMethod enumerates chunks counts
        // against it. For example, a 10 minute deadline at 12:00 UTC ends the call at 12:10
        // whatever the upload rate.
        var callContext = new CallContext(callOptionsContext);

        // Invoke the gRPC method. The grpcMethod should be designed to accept an IAsyncEnumerable<TChunk>.
        try
        {
            return await grpcMethod(chunkStream, callContext).ConfigureAwait(false);
        }
        catch
        {
            // The chunk iterator's finally block never runs if enumeration did not start.
            if (disposeSource)
            {
                sourceStream.Dispose();
            }

            throw;
        }
    }

    /// <summary>
    /// Sets TotalSize before chunking starts, so the first chunk's metadata already holds it.
    /// </summary>
    private static void PopulateTotalSize<TMetadata>(TMetadata metadata, Stream stream) where TMetadata : IHasTotalSize
    {
        // Unreachable from UploadStreamAsync, which rejects null metadata earlier.
        if (metadata is null)
        {
            return;
        }

        metadata.TotalSize = ChunkedStreamHelper.GetStreamLength(stream);
    }
}
