/*
 * Handles the FastLine BenchmarkUpload operation: it reads the sink mode from the request payload,
 * drains the incoming data stream through BenchmarkStreamDrain in that mode, and returns the
 * resulting byte count, time and throughput as the upload response.
 */
using Morph.Agent.Benchmarks;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.RPCModels;
using System.IO;

namespace Morph.Agent.FastLine;

/// <summary>
/// FastLine daemon handler that consumes an inbound benchmark stream and answers with throughput stats.
/// </summary>
[FastLineOperation("BenchmarkUpload")]
public sealed class BenchmarkUploadHandler : IFastLineUploadHandler
{
    /// <inheritdoc />
    public async Task<UploadResponse> HandleAsync(
        StreamMetadata metadata,
        byte[] requestPayload,
        Stream dataStream,
        FastLineConnectionContext context,
        CancellationToken ct)
    {
        var uploadMetadata = RequestSerializer.Deserialize<BenchmarkUploadMetadata>(requestPayload)
            ?? throw new InvalidOperationException("BenchmarkUploadMetadata is required");
        // A missing payload and an Unknown sink mode both fail before any data is read; the data
        // stream is not disposed here.
        if (uploadMetadata.SinkMode == StreamTransferBenchmarkSinkModeDto.Unknown)
        {
            throw new InvalidOperationException("BenchmarkUploadMetadata.SinkMode is required");
        }

        var result = await BenchmarkStreamDrain
            .ConsumeAsync(dataStream, uploadMetadata.SinkMode, ct)
            .ConfigureAwait(false);

        return UploadResponse.From(result);
    }
}
