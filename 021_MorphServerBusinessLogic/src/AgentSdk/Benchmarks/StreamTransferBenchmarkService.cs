/*
 * Runs a stream transfer benchmark against the agent behind one worker, covering every combination
 * of transport, direction, sink mode and payload size, and returns each measured run plus averages
 * for each combination. RunAsync validates the request, maps the worker id to an agent instance id
 * and checks that the agent is running. It then walks the combinations one at a time, running
 * unmeasured warmups first and measured iterations second. Within one combination, iterations run
 * on up to ParallelismDegree concurrent workers that draw iteration numbers from a shared counter.
 * Each iteration branches on direction, then on transport: a push streams generated data from this
 * side, while a pull asks the agent over RPC to run the transfer and report its own result.
 */
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.AgentSdk.FastLine;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy;
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.AgentSdk.Benchmarks
{
    public sealed class StreamTransferBenchmarkService : IStreamTransferBenchmarkService
    {
        /// <summary>
        /// Payload sizes used when the request gives none: 1L &lt;&lt; 20 is 1,048,576 bytes (1
        /// MiB), so the defaults are 1 MiB, 64 MiB and 512 MiB.
        /// </summary>
        private static readonly long[] DefaultPayloadSizes =
        [
            1L << 20,
            64L << 20,
            512L << 20
        ];

        /// <summary>
        /// Used to resolve a new RPC proxy pool or FastLine service for each iteration, which that
        /// iteration's using statement then disposes.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly IAgentsOrchestrator _agentsOrchestrator;
        private readonly IRunAsAccountsManager _runAsAccountsManager;

        public StreamTransferBenchmarkService(
            IServiceProvider serviceProvider,
            IAgentsOrchestrator agentsOrchestrator,
            IRunAsAccountsManager runAsAccountsManager)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _agentsOrchestrator = agentsOrchestrator ?? throw new ArgumentNullException(nameof(agentsOrchestrator));
            _runAsAccountsManager = runAsAccountsManager ?? throw new ArgumentNullException(nameof(runAsAccountsManager));
        }

        /// <summary>
        /// Validation runs before any lookup, so malformed input fails without touching the worker
        /// or agent registries. Agent readiness is checked once here rather than per iteration, so
        /// an exception thrown later by a measured transfer is recorded as a failed run instead of
        /// aborting. A cancellation seen by RunIterationsAsync's loop check throws out of this
        /// method, and all results gathered so far are discarded.
        /// </summary>
        public async Task<StreamTransferBenchmarkResponseDto> RunAsync(StreamTransferBenchmarkRequestDto request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            ValidateRequest(request);

            var agentInstanceId = ResolveAgentInstanceId(request.WorkerId);
            EnsureAgentReady(agentInstanceId);

            // A null or empty array means every enum value. For directions, any value other than
            // Push or Pull reaches the default arm in ExecuteAsync, and in a measured run that is
            // recorded as a failed run.
            var transports = request.Transports is { Length: > 0 }
                ? request.Transports
                : Enum.GetValues<StreamTransferBenchmarkTransportDto>();
            var directions = request.Directions is { Length: > 0 }
                ? request.Directions
                : Enum.GetValues<StreamTransferBenchmarkDirectionDto>();
            // Unknown is left out of the default sink modes, which matches ValidateRequest
            // rejecting it when it is listed explicitly.
            var sinkModes = request.SinkModes is { Length: > 0 }
                ? request.SinkModes
                : Enum.GetValues<StreamTransferBenchmarkSinkModeDto>().Where(mode => mode != StreamTransferBenchmarkSinkModeDto.Unknown).ToArray();
            var payloadSizes = request.PayloadSizes is { Length: > 0 }
                ? request.PayloadSizes
                : DefaultPayloadSizes;

            var runs = new List<StreamTransferBenchmarkRunDto>();
            // Numbers each combination in nesting order so that ComputeSeed gives each one its own
            // seed series. For example, 2 transports × 2 directions × 2 sink modes × 3 sizes gives
            // 24 cases, indexed 0 to 23.
            var caseIndex = 0;

            foreach (var transport in transports)
            {
                foreach (var direction in directions)
                {
                    foreach (var sinkMode in sinkModes)
                    {
                        foreach (var payloadSize in payloadSizes)
                        {
                            // Combinations run one after another, and warmups finish before the
                            // measured iterations of the same combination begin, so only
                            // iterations inside a single phase overlap.
                            await RunWarmupsAsync(
                                    request,
                                    agentInstanceId,
                                    caseIndex,
                                    transport,
                                    direction,
                                    sinkMode,
                                    payloadSize,
                                    cancellationToken)
                                .ConfigureAwait(false);

                            var measuredRuns = await RunMeasuredIterationsAsync(
                                    request,
                                    agentInstanceId,
                                    caseIndex,
                                    transport,
                                    direction,
                                    sinkMode,
                                    payloadSize,
                                    cancellationToken)
                                .ConfigureAwait(false);

                            runs.AddRange(measuredRuns);
                            caseIndex++;
                        }
                    }
                }
            }

            // Runs are sorted here because ConcurrentBag gives no order. Enum keys sort by their
            // underlying numeric value. BuildSummaries receives the unsorted list and does its own
            // ordering.
            return new StreamTransferBenchmarkResponseDto
            {
                Runs = runs
                    .OrderBy(run => run.Transport)
                    .ThenBy(run => run.Direction)
                    .ThenBy(run => run.SinkMode)
                    .ThenBy(run => run.PayloadSize)
                    .ThenBy(run => run.Iteration)
                    .ThenBy(run => run.WorkerIndex)
                    .ToArray(),
                Summaries = BuildSummaries(runs)
            };
        }

        private async Task RunWarmupsAsync(
            StreamTransferBenchmarkRequestDto request,
            Guid agentInstanceId,
            int caseIndex,
            StreamTransferBenchmarkTransportDto transport,
            StreamTransferBenchmarkDirectionDto direction,
            StreamTransferBenchmarkSinkModeDto sinkMode,
            long payloadSize,
            CancellationToken cancellationToken)
        {
            // When WarmupIterations is 0, RunIterationsAsync returns at once and no warmup runs.
            await RunIterationsAsync(
                    request.WarmupIterations,
                    request.ParallelismDegree,
                    async (iteration, _) =>
                    {
                        // Warmup iterations 1..W use seed offsets 0..W-1, while measured iteration
                        // i uses W+i. With W=2 and 3 measured runs, the offsets are 0,1 and then
                        // 3,4,5, so the two phases never reuse an offset within a case.
                        var seed = ComputeSeed(request.Seed, caseIndex, iteration - 1);
                        // Every warmup failure is swallowed, including a cancellation exception
                        // from the transfer. Cancellation still stops the run at the next loop
                        // check in RunIterationsAsync.
                        try
                        {
                            await ExecuteAsync(
                                    agentInstanceId,
                                    transport,
                                    direction,
                                    sinkMode,
                                    payloadSize,
                                    seed,
                                    cancellationToken)
                                .ConfigureAwait(false);
                        }
                        catch
                        {
                        }
                    },
                    cancellationToken)
                .ConfigureAwait(false);
        }

        private async Task<IReadOnlyCollection<StreamTransferBenchmarkRunDto>> RunMeasuredIterationsAsync(
            StreamTransferBenchmarkRequestDto request,
            Guid agentInstanceId,
            int caseIndex,
            StreamTransferBenchmarkTransportDto transport,
            StreamTransferBenchmarkDirectionDto direction,
            StreamTransferBenchmarkSinkModeDto sinkMode,
            long payloadSize,
            CancellationToken cancellationToken)
        {
            // A concurrent bag is needed because handlers on several workers add results at the
            // same time.
            var runs = new ConcurrentBag<StreamTransferBenchmarkRunDto>();

            await RunIterationsAsync(
                    request.Iterations,
                    request.ParallelismDegree,
                    async (iteration, workerIndex) =>
                    {
                        var seed = ComputeSeed(request.Seed, caseIndex, request.WarmupIterations + iteration);

                        try
                        {
                            // Any exception from the transfer, cancellation included, is caught
                            // below and becomes a failed run rather than ending the benchmark.
                            var result = await ExecuteAsync(
                                    agentInstanceId,
                                    transport,
                                    direction,
                                    sinkMode,
                                    payloadSize,
                                    seed,
                                    cancellationToken)
                                .ConfigureAwait(false);

                            runs.Add(new StreamTransferBenchmarkRunDto
                            {
                                Transport = transport,
                                Direction = direction,
                                SinkMode = sinkMode,
                                PayloadSize = payloadSize,
                                Iteration = iteration,
                                WorkerIndex = workerIndex,
                                BytesTransferred = result.BytesTransferred,
                                ElapsedMilliseconds = result.ElapsedMilliseconds,
                                ThroughputMegabytesPerSecond = result.ThroughputMegabytesPerSecond,
                                Success = true
                            });
                        }
                        catch (Exception ex)
                        {
                            // Bytes, elapsed time and throughput keep their defaults on failure.
                            // BuildSummaries leaves failed runs out of every average, and Error
                            // carries the exception message.
                            runs.Add(new StreamTransferBenchmarkRunDto
                            {
                                Transport = transport,
                                Direction = direction,
                                SinkMode = sinkMode,
                                PayloadSize = payloadSize,
                                Iteration = iteration,
                                WorkerIndex = workerIndex,
                                Success = false,
                                Error = ex.Message
                            });
                        }
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            return runs.ToArray();
        }

        /// <summary>
        /// A simple worker pool. Iteration numbers are 1-based and so are worker indices. Which
        /// worker handles which iteration depends on timing. If a handler throws, that worker's
        /// task faults and Task.WhenAll rethrows only after the other workers finish.
        /// </summary>
        private static async Task RunIterationsAsync(
            int totalIterations,
            int parallelismDegree,
            Func<int, int, Task> iterationHandler,
            CancellationToken cancellationToken)
        {
            if (totalIterations <= 0)
            {
                return;
            }

            // No more workers than iterations. For example, 10 iterations at parallelism 4 start
            // workers 1 to 4, and 3 iterations at parallelism 8 start only 3 workers.
            var workerCount = Math.Min(totalIterations, parallelismDegree);
            // A shared counter is claimed with Interlocked.Increment, so each number from 1 to
            // totalIterations goes to exactly one worker. A worker stops at the first number above
            // the total.
            var nextIteration = 0;

            await Task.WhenAll(Enumerable.Range(1, workerCount).Select(async workerIndex =>
            {
                while (true)
                {
                    // Checked before each claim, so a handler that is already running is not
                    // interrupted by this check.
                    cancellationToken.ThrowIfCancellationRequested();

                    var iteration = Interlocked.Increment(ref nextIteration);
                    if (iteration > totalIterations)
                    {
                        break;
                    }

                    await iterationHandler(iteration, workerIndex).ConfigureAwait(false);
                }
            })).ConfigureAwait(false);
        }

        /// <summary>
        /// Groups runs by combination and averages only the successful ones, falling back to 0 when
        /// a group has no success. For example, successes taking 100, 120 and 140 ms plus one
        /// failure give SuccessCount 3, FailureCount 1 and an average of 120. Convert.ToInt64
        /// rounds the average byte count to the nearest whole value, with ties going to the even
        /// number.
        /// </summary>
        private StreamTransferBenchmarkSummaryDto[] BuildSummaries(List<StreamTransferBenchmarkRunDto> runs)
        {
            return runs
                .GroupBy(run => new { run.Transport, run.Direction, run.SinkMode, run.PayloadSize })
                .Select(group =>
                {
                    var successfulRuns = group.Where(run => run.Success).ToArray();

                    return new StreamTransferBenchmarkSummaryDto
                    {
                        Transport = group.Key.Transport,
                        Direction = group.Key.Direction,
                        SinkMode = group.Key.SinkMode,
                        PayloadSize = group.Key.PayloadSize,
                        SuccessCount = successfulRuns.Length,
                        FailureCount = group.Count(run => !run.Success),
                        AverageBytesTransferred = successfulRuns.Length == 0
                            ? 0
                            : Convert.ToInt64(successfulRuns.Average(run => run.BytesTransferred)),
                        AverageElapsedMilliseconds = successfulRuns.Length == 0
                            ? 0
                            : successfulRuns.Average(run => run.ElapsedMilliseconds),
                        AverageThroughputMegabytesPerSecond = successfulRuns.Length == 0
                            ? 0
                            : successfulRuns.Average(run => run.ThroughputMegabytesPerSecond)
                    };
                })
                .OrderBy(summary => summary.Transport)
                .ThenBy(summary => summary.Direction)
                .ThenBy(summary => summary.SinkMode)
                .ThenBy(summary => summary.PayloadSize)
                .ToArray();
        }

        /// <summary>
        /// Maps the worker id to the agent instance it runs on, and throws
        /// InvalidOperationException when no worker has that id.
        /// </summary>
        private Guid ResolveAgentInstanceId(Guid workerId)
        {
            var workerRef = RunAsAccountRef.FromId(workerId);
            if (!_runAsAccountsManager.TryGetById(workerRef, out var worker))
            {
                throw new InvalidOperationException($"Worker {workerId:D} was not found.");
            }

            return worker.AgentInstanceId;
        }

        /// <summary>
        /// The agent must both exist in the orchestrator and report Running; any other status is
        /// refused before the benchmark starts.
        /// </summary>
        private void EnsureAgentReady(Guid agentInstanceId)
        {
            if (!_agentsOrchestrator.TryFindAgent(agentInstanceId, out var agent))
            {
                throw new InvalidOperationException($"Agent {agentInstanceId:D} was not found.");
            }

            if (agent.Status is not AgentStatus.Running)
            {
                throw new InvalidOperationException($"Agent {agentInstanceId:D} is not running.");
            }
        }

        /// <summary>
        /// Iterations and ParallelismDegree must be at least 1, while WarmupIterations and payload
        /// sizes may be 0. Null or empty arrays pass this check and are replaced with defaults in
        /// RunAsync.
        /// </summary>
        private static void ValidateRequest(StreamTransferBenchmarkRequestDto request)
        {
            if (request.WorkerId == Guid.Empty)
            {
                throw new ArgumentException("WorkerId is required.", nameof(request));
            }

            if (request.Iterations <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(request.Iterations), "Iterations must be positive.");
            }

            if (request.ParallelismDegree <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(request.ParallelismDegree), "ParallelismDegree must be positive.");
            }

            if (request.WarmupIterations < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(request.WarmupIterations), "WarmupIterations cannot be negative.");
            }

            if (request.PayloadSizes is not null && request.PayloadSizes.Any(size => size < 0))
            {
                throw new ArgumentOutOfRangeException(nameof(request.PayloadSizes), "Payload sizes cannot be negative.");
            }

            if (request.SinkModes is not null && request.SinkModes.Any(mode => mode == StreamTransferBenchmarkSinkModeDto.Unknown))
            {
                throw new ArgumentOutOfRangeException(nameof(request.SinkModes), "Unknown sink mode is not supported.");
            }
        }

        /// <summary>
        /// Branches on direction only. Transport selection happens inside the push or pull method.
        /// </summary>
        private async Task<StreamTransferBenchmarkResultDto> ExecuteAsync(
            Guid agentInstanceId,
            StreamTransferBenchmarkTransportDto transport,
            StreamTransferBenchmarkDirectionDto direction,
            StreamTransferBenchmarkSinkModeDto sinkMode,
            long payloadSize,
            int seed,
            CancellationToken cancellationToken)
        {
            return direction switch
            {
                StreamTransferBenchmarkDirectionDto.Push => await ExecutePushAsync(
                    agentInstanceId,
                    transport,
                    sinkMode,
                    payloadSize,
                    seed,
                    cancellationToken).ConfigureAwait(false),
                StreamTransferBenchmarkDirectionDto.Pull => await ExecutePullAsync(
                    agentInstanceId,
                    transport,
                    sinkMode,
                    payloadSize,
                    seed,
                    cancellationToken).ConfigureAwait(false),
                _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, null)
            };
        }

        /// <summary>
        /// The source stream of payloadSize bytes is built from the seed on this side. The metadata
        /// gives the receiver the sink mode and the total size. Because of the using declaration,
        /// the source is disposed only after the awaited transport call completes.
        /// </summary>
        private async Task<StreamTransferBenchmarkResultDto> ExecutePushAsync(
            Guid agentInstanceId,
            StreamTransferBenchmarkTransportDto transport,
            StreamTransferBenchmarkSinkModeDto sinkMode,
            long payloadSize,
            int seed,
            CancellationToken cancellationToken)
        {
            using var source = new DeterministicRandomStream(payloadSize, seed);
            var metadata = new BenchmarkUploadMetadata
            {
                SinkMode = sinkMode,
                TotalSize = payloadSize
            };

            return transport switch
            {
                StreamTransferBenchmarkTransportDto.Grpc => await ExecuteGrpcPushAsync(
                    agentInstanceId,
                    source,
                    metadata,
                    cancellationToken).ConfigureAwait(false),
                StreamTransferBenchmarkTransportDto.FastLine => await ExecuteFastLinePushAsync(
                    agentInstanceId,
                    source,
                    metadata,
                    cancellationToken).ConfigureAwait(false),
                _ => throw new ArgumentOutOfRangeException(nameof(transport), transport, null)
            };
        }

        /// <summary>
        /// No data is streamed from here. The agent receives the transport, sink mode, size and
        /// seed, and returns the result it measured itself. The proxy pool is resolved and bound to
        /// the agent for this call alone, then disposed at the end of the method.
        /// </summary>
        private async Task<StreamTransferBenchmarkResultDto> ExecutePullAsync(
            Guid agentInstanceId,
            StreamTransferBenchmarkTransportDto transport,
            StreamTransferBenchmarkSinkModeDto sinkMode,
            long payloadSize,
            int seed,
            CancellationToken cancellationToken)
        {
            using var grpcPool = _serviceProvider.GetRequiredService<IAgentsRPCServicesProxyPool>();
            grpcPool.Init(agentInstanceId);

            var benchmarkRpc = grpcPool.Get<IAgentBenchmarkRPCController>();
            var request = new StreamTransferPullBenchmarkRequestDto
            {
                Transport = transport,
                SinkMode = sinkMode,
                TotalSize = payloadSize,
                Seed = seed
            };

            return await benchmarkRpc.RunPullBenchmark(request, cancellationToken.AsCallContext()).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the source over the agent's incoming streaming RPC. Each chunk pairs the data
        /// with the metadata through the factory lambda, and the agent's reply becomes the run
        /// result.
        /// </summary>
        private async Task<StreamTransferBenchmarkResultDto> ExecuteGrpcPushAsync(
            Guid agentInstanceId,
            Stream source,
            BenchmarkUploadMetadata metadata,
            CancellationToken cancellationToken)
        {
            using var grpcPool = _serviceProvider.GetRequiredService<IAgentsRPCServicesProxyPool>();
            grpcPool.Init(agentInstanceId);

            var uploadRpc = grpcPool.Get<IAgentIncomingStreamingRPCController>();
            return await StreamingUploadHelper.UploadStreamAsync<BenchmarkUploadChunk, BenchmarkUploadMetadata, StreamTransferBenchmarkResultDto>(
                    source,
                    metadata,
                    uploadRpc.UploadBenchmarkStream,
                    (data, meta) => new BenchmarkUploadChunk { Data = data, Metadata = meta },
                    cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The FastLine service has to be bound to the agent with Init before uploading. It is
        /// disposed once the upload's result is available.
        /// </summary>
        private async Task<StreamTransferBenchmarkResultDto> ExecuteFastLinePushAsync(Guid agentInstanceId, Stream source, BenchmarkUploadMetadata metadata, CancellationToken cancellationToken)
        {
            using var fastLineService = _serviceProvider.GetRequiredService<IAgentFastLineService>();
            fastLineService.Init(agentInstanceId);
            return await fastLineService.UploadBenchmarkAsync(source, metadata, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Mixes the base seed, case index and iteration offset with XOR. With baseSeed 1,
        /// caseIndex 2 and offset 3, the result is 397 ^ 34 ^ 3 = 428. The unchecked block lets the
        /// multiplications wrap around instead of throwing in a checked build.
        /// </summary>
        private static int ComputeSeed(int baseSeed, int caseIndex, int iteration)
        {
            unchecked
            {
                return ((baseSeed * 397) ^ (caseIndex * 17) ^ iteration);
            }
        }
    }
}
