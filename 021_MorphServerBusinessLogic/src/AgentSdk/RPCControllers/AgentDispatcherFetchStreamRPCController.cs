/*
 * Serves two server-streamed gRPC calls that send data to an agent in chunks: stored run-session
 * input looked up by token, and generated benchmark data built from a requested size and seed.
 * Each public method returns a local async iterator, so its checks and lookups run only when the
 * caller starts enumerating. StreamChunker.ChunkStreamAsync then turns the source stream and one
 * metadata object into chunk messages, using the same chunk size in both calls.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.AgentSdk.Benchmarks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using ProtoBuf.Grpc;

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers;

public class AgentDispatcherFetchStreamRPCController : IAgentDispatcherFetchStreamRPCController
{
    private readonly IRunSessionInputDataStorage _runSessionInputDataStorage;

    public AgentDispatcherFetchStreamRPCController(IRunSessionInputDataStorage runSessionInputDataStorage)
    {
        _runSessionInputDataStorage = runSessionInputDataStorage;
    }

    /// <summary>
    /// Return a streaming enumerable for chunked input data transfer.
    /// </summary>
    public IAsyncEnumerable<InputDataChunk> FetchRunSessionInputData(
        RunSessionInputDataTransferRequestDto request,
        CallContext context = default)
    {
        // StreamingLogic is an async iterator, so none of its body runs here; the storage lookup
        // and any exception happen on the first MoveNextAsync of the returned sequence.
        return StreamingLogic(request, context);

        async IAsyncEnumerable<InputDataChunk> StreamingLogic(
        RunSessionInputDataTransferRequestDto request,
        CallContext context = default
    )
        {
            // 1. Retrieve the actual input data bytes from repository
            var inputStream = _runSessionInputDataStorage.Retrieve(request.InputDataToken);

            // A null result means nothing is stored for the token, and the exception ends the
            // stream before any chunk is sent.
            if (inputStream == null)
            {
                throw new InvalidOperationException($"Input data not found for token: {request.InputDataToken}");
            }

            // 2. Prepare metadata
            var metadata = new InputDataMetadata
            {
                TotalSize = ChunkedStreamHelper.GetStreamLength(inputStream)
            };

            // 3. Delegate chunking to common helper
            await foreach (var chunk in StreamChunker.ChunkStreamAsync<InputDataChunk, InputDataMetadata>(
                inputStream,
                (data, meta) => new InputDataChunk { Data = data, Metadata = meta },
                metadata,
                65536,
                disposeSource: true,
                cancellationToken: context.CancellationToken).ConfigureAwait(false))
            {
                // Each chunk from the chunker is passed on as is, and cancelling the call reaches
                // the chunker through context.CancellationToken.
                yield return chunk;
            }
        }
    }

    /// <summary>
    /// Streams TotalSize bytes read from a DeterministicRandomStream built from Seed, with both
    /// values also placed in the metadata so each chunk carries the parameters that produced its
    /// data.
    /// </summary>
    public IAsyncEnumerable<BenchmarkDataChunk> FetchBenchmarkData(
        BenchmarkDataRequestDto request,
        CallContext context = default)
    {
        return StreamingLogic(request, context);

        async IAsyncEnumerable<BenchmarkDataChunk> StreamingLogic(
            BenchmarkDataRequestDto request,
            CallContext context = default)
        {
            // These checks also run lazily, on first enumeration rather than when the method is
            // called; a TotalSize of zero passes, and only RequestVersion 1 is accepted.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (request.TotalSize < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(request.TotalSize), "TotalSize cannot be negative.");
            }

            if (request.RequestVersion != 1)
            {
                throw new ArgumentOutOfRangeException(nameof(request.RequestVersion), "RequestVersion is invalid.");
            }

            // The using declaration owns the stream and disposes it when the iterator finishes or
            // is disposed, which is why disposeSource is false below, unlike the stored input
            // stream above.
            using var inputStream = new DeterministicRandomStream(request.TotalSize, request.Seed);
            var metadata = new BenchmarkDataMetadata
            {
                TotalSize = request.TotalSize,
                Seed = request.Seed
            };

            await foreach (var chunk in StreamChunker.ChunkStreamAsync<BenchmarkDataChunk, BenchmarkDataMetadata>(
                inputStream,
                (data, meta) => new BenchmarkDataChunk { Data = data, Metadata = meta },
                metadata,
                65536,
                disposeSource: false,
                cancellationToken: context.CancellationToken).ConfigureAwait(false))
            {
                yield return chunk;
            }
        }
    }
}
