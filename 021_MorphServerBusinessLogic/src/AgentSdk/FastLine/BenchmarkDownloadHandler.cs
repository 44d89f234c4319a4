/*
 * Serves benchmark downloads for the "BenchmarkDownload" FastLine operation. It deserializes and
 * checks the request, then answers with a DeterministicRandomStream built from the requested size
 * and seed, reporting that size as ExpectedSize.
 */
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.AgentSdk.Benchmarks;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.AgentSdk.FastLine
{
    [FastLineOperation("BenchmarkDownload")]
    public sealed class BenchmarkDownloadHandler : IFastLineDownloadHandler
    {
        public Task<DownloadResponse> HandleAsync(
            StreamMetadata metadata,
            byte[] requestPayload,
            FastLineConnectionContext context,
            CancellationToken ct)
        {
            // A payload that deserializes to null is rejected before any field is read.
            var request = RequestSerializer.Deserialize<BenchmarkDataRequestDto>(requestPayload)
                ?? throw new InvalidOperationException("BenchmarkDataRequest is required");

            // Zero passes this check; only negative sizes are refused.
            if (request.TotalSize < 0)
                throw new InvalidOperationException("BenchmarkDataRequest.TotalSize cannot be negative");
            // Only version 1 is accepted; any other value fails the download.
            if (request.RequestVersion != 1)
                throw new InvalidOperationException("BenchmarkDataRequest.RequestVersion is invalid");

            // The stream is returned inside the response without being disposed here, so whoever
            // consumes the response owns it.
            var stream = new DeterministicRandomStream(request.TotalSize, request.Seed);
            return Task.FromResult(new DownloadResponse
            {
                Metadata = new StreamMetadata
                {
                    ExpectedSize = request.TotalSize,
                    OperationType = "BenchmarkDownload",
                },
                Stream = stream,
            });
        }
    }
}
