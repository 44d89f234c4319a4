/*
 * Measures how fast a byte stream arrives over one of two transports, gRPC or FastLine, and how
 * much a chosen sink adds to that time. RunPullBenchmarkAsync checks the request, builds a
 * BenchmarkDataRequestDto and hands it to the method for the chosen transport. That method opens
 * the stream and passes it to BenchmarkStreamDrain.ConsumeAsync. The drain reads the stream to its
 * end through a pooled buffer, writes each chunk to a temporary file in File mode, and times the
 * loop. It returns the byte count, elapsed time and throughput. The transport methods own and
 * dispose the stream, while the drain only reads it.
 */
using Morph.Agent.FastLine;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels;
using System.Buffers;
using System.Diagnostics;
using System.IO;

namespace Morph.Agent.Benchmarks;

/// <summary>
/// Benchmarks only the upstream download transport.
/// It does not execute or download real session data, so the measured value
/// reflects transport behavior rather than workload materialization.
/// </summary>
public sealed class AgentStreamTransferBenchmarkService : IAgentStreamTransferBenchmarkService
{
    /// <summary>
    /// Used only by the gRPC path to obtain the controller client; the FastLine path uses the field
    /// below instead.
    /// </summary>
    private readonly IDispatcherRPCServicesProxyPool _dispatcherRpcServicesProxyPool;
    private readonly IDispatcherFastLineService _fastLineService;

    /// <summary>
    /// Initializes a new instance of the <see cref="AgentStreamTransferBenchmarkService"/> class.
    /// </summary>
    public AgentStreamTransferBenchmarkService(
        IDispatcherRPCServicesProxyPool dispatcherRpcServicesProxyPool,
        IDispatcherFastLineService fastLineService)
    {
        _dispatcherRpcServicesProxyPool = dispatcherRpcServicesProxyPool ?? throw new ArgumentNullException(nameof(dispatcherRpcServicesProxyPool));
        _fastLineService = fastLineService ?? throw new ArgumentNullException(nameof(fastLineService));
    }

    public async Task<StreamTransferBenchmarkResultDto> RunPullBenchmarkAsync(
        StreamTransferPullBenchmarkRequestDto request,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Zero is accepted and copied into the request unchanged; only negative sizes are rejected
        // here.
        if (request.TotalSize < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(request.TotalSize), "TotalSize cannot be negative.");
        }

        // Checked here as well as in the drain, so a bad sink mode fails before any transport
        // connection is opened.
        if (request.SinkMode == StreamTransferBenchmarkSinkModeDto.Unknown)
        {
            throw new ArgumentOutOfRangeException(nameof(request.SinkMode), "Unknown sink mode is not supported.");
        }

        // Only TotalSize and Seed come from the caller; RequestVersion is fixed at 1 for every
        // request built here.
        var benchmarkRequest = new BenchmarkDataRequestDto
        {
            TotalSize = request.TotalSize,
            Seed = request.Seed,
            RequestVersion = 1,
        };

        // Any transport value other than the two named ones, including an unnamed enum value,
        // throws after validation but before anything is fetched.
        return request.Transport switch
        {
            StreamTransferBenchmarkTransportDto.Grpc =>
                await RunGrpcPullAsync(benchmarkRequest, request.SinkMode, cancellationToken).ConfigureAwait(false),
            StreamTransferBenchmarkTransportDto.FastLine =>
                await RunFastLinePullAsync(benchmarkRequest, request.SinkMode, cancellationToken).ConfigureAwait(false),
            _ => throw new ArgumentOutOfRangeException(nameof(request.Transport), request.Transport, null)
        };
    }

    private async Task<StreamTransferBenchmarkResultDto> RunGrpcPullAsync(
        BenchmarkDataRequestDto request,
        StreamTransferBenchmarkSinkModeDto sinkMode,
        CancellationToken cancellationToken)
    {
        var client = _dispatcherRpcServicesProxyPool.Get<IAgentDispatcherFetchStreamRPCController>();
        var source = client.FetchBenchmarkData(request);
        // The first element of the unpacked pair is discarded; only the second, a readable stream,
        // is drained.
        var (_, source1) = await ChunkedStreamHelper.UnpackAsync<BenchmarkDataChunk, BenchmarkDataMetadata>(
            source,
            cancellationToken).ConfigureAwait(false);

        // Disposal at the end of the method closes the gRPC stream after the drain has finished or
        // thrown.
        await using Stream stream = source1!;
        return await BenchmarkStreamDrain.ConsumeAsync(stream, sinkMode, cancellationToken).ConfigureAwait(false);
    }

    private async Task<StreamTransferBenchmarkResultDto> RunFastLinePullAsync(
        BenchmarkDataRequestDto request,
        StreamTransferBenchmarkSinkModeDto sinkMode,
        CancellationToken cancellationToken)
    {
        var stream = await _fastLineService.RetrieveBenchmarkDataAsync(request, cancellationToken).ConfigureAwait(false);
        // The discard variable only ties the stream's lifetime to this method, so it is disposed
        // after ConsumeAsync returns or throws.
        await using Stream _ = stream;

        return await BenchmarkStreamDrain.ConsumeAsync(stream, sinkMode, cancellationToken).ConfigureAwait(false);
    }
}

/// <summary>
/// Drains source with chosen sink cost and produces throughput result.
/// </summary>
internal static class BenchmarkStreamDrain
{
    /// <summary>
    /// 128 KiB, used both as the size of every read and as the temp file's internal buffer size.
    /// </summary>
    private const int BufferSize = 128 * 1024;

    public static async Task<StreamTransferBenchmarkResultDto> ConsumeAsync(
        Stream source,
        StreamTransferBenchmarkSinkModeDto sinkMode,
        CancellationToken cancellationToken)
    {
        if (source is null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        if (sinkMode == StreamTransferBenchmarkSinkModeDto.Unknown)
        {
            throw new ArgumentOutOfRangeException(nameof(sinkMode), "Unknown sink mode is not supported.");
        }

        // Timing starts before the temp file is created, so file creation, every read and write
        // and the final flush are measured; disposal and deletion come after Stop and are
        // excluded.
        var stopwatch = Stopwatch.StartNew();
        // The rented array may be longer than requested, which is why every read is sliced to
        // exactly BufferSize.
        var buffer = ArrayPool<byte>.Shared.Rent(BufferSize);
        string? tempFilePath = null;
        Stream? destination = null;
        long bytesTransferred = 0;

        try
        {
            // In any mode other than File the sink is Stream.Null, and the reference checks below
            // skip writing and flushing, so that mode measures the transport alone.
            destination = sinkMode == StreamTransferBenchmarkSinkModeDto.File
                ? CreateTempFile(out tempFilePath)
                : Stream.Null;

            while (true)
            {
                int read = await source.ReadAsync(buffer.AsMemory(0, BufferSize), cancellationToken).ConfigureAwait(false);
                // A zero-byte read marks the end of the stream; a source that never ends keeps the
                // loop running until cancellation.
                if (read == 0)
                {
                    break;
                }

                // Kept as long so transfers beyond 2 GiB do not overflow the count.
                bytesTransferred += read;

                if (!ReferenceEquals(destination, Stream.Null))
                {
                    await destination.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                }
            }

            if (!ReferenceEquals(destination, Stream.Null))
            {
                await destination.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            // Runs on success, failure and cancellation alike; if the loop threw, the exception
            // propagates after cleanup and no result is built.
            stopwatch.Stop();
            ArrayPool<byte>.Shared.Return(buffer);

            if (destination is not null)
            {
                await destination.DisposeAsync().ConfigureAwait(false);
            }

            // Set only in File mode. It is already set even if opening the file failed, because
            // the out parameter is assigned before the FileStream is constructed.
            if (!string.IsNullOrEmpty(tempFilePath))
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch
                {
                    // Best-effort cleanup only; benchmark result stays valid.
                }
            }
        }

        // Elapsed is read after Stop, so the milliseconds and the throughput both use the same
        // stopped interval.
        return new StreamTransferBenchmarkResultDto
        {
            BytesTransferred = bytesTransferred,
            ElapsedMilliseconds = stopwatch.Elapsed.TotalMilliseconds,
            ThroughputMegabytesPerSecond = CalculateThroughput(bytesTransferred, stopwatch.Elapsed),
            SinkMode = sinkMode,
        };
    }

    private static Stream CreateTempFile(out string path)
    {
        // The N format gives 32 hex digits with no hyphens, and CreateNew throws rather than
        // overwrite an existing file.
        path = Path.Combine(Path.GetTempPath(), $"morph-transfer-benchmark-{Guid.NewGuid():N}.bin");
        return new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, BufferSize, FileOptions.Asynchronous);
    }

    private static double CalculateThroughput(long bytesTransferred, TimeSpan elapsed)
    {
        // Avoids dividing by zero: an elapsed time of zero reports zero throughput rather than
        // infinity.
        if (elapsed <= TimeSpan.Zero)
        {
            return 0;
        }

        // Divides by 1024 twice, so 268,435,456 bytes become 256 units, and over 2 seconds the
        // result is 128.
        double mib = bytesTransferred / 1024.0 / 1024.0;
        return mib / elapsed.TotalSeconds;
    }
}
