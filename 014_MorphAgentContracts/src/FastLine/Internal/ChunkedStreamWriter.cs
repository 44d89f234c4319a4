using System.Diagnostics;
using System.IO.Pipelines;
using System.Security.Cryptography;
using Morph.AgentContracts.FastLine.Exceptions;
using Morph.AgentContracts.FastLine.Protocol;

namespace Morph.AgentContracts.FastLine.Internal;

/// <summary>
/// Sends a stream as Data frames (the End frame is the caller's).
/// </summary>
internal static class ChunkedStreamWriter
{
    /// <summary>
    /// Writes <paramref name="source"/> in chunks of at most <paramref name="chunkSize"/> bytes until it ends, telling
    /// the interceptors of each chunk. When <paramref name="abortToken"/> fires (the other side cancelled or went away)
    /// it stops and returns what was written so far; <paramref name="ct"/> cancels with an exception. The hash is
    /// null unless <paramref name="computeHash"/> is set or the stream was cut short.
    /// </summary>
    public static async Task<(long BytesWritten, byte[]? Hash)> WriteStreamAsync(
        Stream source,
        PipeWriter writer,
        bool computeHash,
        int chunkSize,
        IReadOnlyList<IFastLineInterceptor> interceptors,
        FastLineConnectionContext? context,
        IProgress<long>? progress,
        Stopwatch stopwatch,
        long? expectedSize,
        CancellationToken ct,
        CancellationToken abortToken,
        TimeSpan? inactivityTimeout)
    {
        if (chunkSize <= 0 || chunkSize > ProtocolConstants.MaxChunkSize)
            throw new ArgumentOutOfRangeException(nameof(chunkSize));

        using var hash = computeHash ? IncrementalHash.CreateHash(HashAlgorithmName.SHA256) : null;
        var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(chunkSize);
        long written = 0;
        try
        {
            while (true)
            {
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, abortToken);
                if (inactivityTimeout is { } timeout)
                    linked.CancelAfter(timeout);

                int read;
                try
                {
                    read = await source.ReadAsync(buffer.AsMemory(0, chunkSize), linked.Token).ConfigureAwait(false);
                    if (read == 0)
                        break;

                    var chunk = buffer.AsMemory(0, read);
                    foreach (var interceptor in interceptors)
                        await interceptor.OnDataSendingAsync(context!, chunk, linked.Token).ConfigureAwait(false);

                    await FrameWriter.WriteDataFrameAsync(writer, chunk, linked.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (abortToken.IsCancellationRequested && !ct.IsCancellationRequested)
                {
                    return (written, null);
                }
                catch (OperationCanceledException) when (linked.IsCancellationRequested && !ct.IsCancellationRequested)
                {
                    throw new TransferTimeoutException($"No data could be sent for {inactivityTimeout}");
                }

                hash?.AppendData(buffer, 0, read);
                written += read;
                context?.AddBytesTransferred(read);
                progress?.Report(written);
            }
        }
        finally
        {
            System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
        }

        return (written, hash?.GetHashAndReset());
    }
}
