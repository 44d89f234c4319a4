using System;
using Morph.AgentContracts.RPCModels;

namespace Morph.Server.BusinessLogic.AgentSdk.Benchmarks;

/// <summary>
/// A stream transfer benchmark against one worker (its run-as account id): the cases are every
/// transport, direction, sink mode and payload size given (all of them where a list is empty), each
/// warmed up, then run Iterations times on ParallelismDegree workers; Seed fixes the payloads.
/// </summary>
public sealed class StreamTransferBenchmarkRequestDto
{
    public Guid WorkerId { get; set; }
    public StreamTransferBenchmarkTransportDto[]? Transports { get; set; }
    public StreamTransferBenchmarkDirectionDto[]? Directions { get; set; }
    public StreamTransferBenchmarkSinkModeDto[]? SinkModes { get; set; }
    public long[]? PayloadSizes { get; set; }
    public int Iterations { get; set; }
    public int WarmupIterations { get; set; }
    public int ParallelismDegree { get; set; }
    public int Seed { get; set; }
}

/// <summary>
/// Every measured run, and one summary per case.
/// </summary>
public sealed class StreamTransferBenchmarkResponseDto
{
    public StreamTransferBenchmarkRunDto[] Runs { get; set; } = Array.Empty<StreamTransferBenchmarkRunDto>();
    public StreamTransferBenchmarkSummaryDto[] Summaries { get; set; } = Array.Empty<StreamTransferBenchmarkSummaryDto>();
}

/// <summary>
/// One measured transfer: what the agent measured, or the error that stopped it.
/// </summary>
public sealed class StreamTransferBenchmarkRunDto
{
    public StreamTransferBenchmarkTransportDto Transport { get; set; }
    public StreamTransferBenchmarkDirectionDto Direction { get; set; }
    public StreamTransferBenchmarkSinkModeDto SinkMode { get; set; }
    public long PayloadSize { get; set; }
    public int Iteration { get; set; }
    public int WorkerIndex { get; set; }
    public long BytesTransferred { get; set; }
    public double ElapsedMilliseconds { get; set; }
    public double ThroughputMegabytesPerSecond { get; set; }
    public bool Success { get; set; }
    public string? Error { get; set; }
}

/// <summary>
/// The runs of one case: how many succeeded and failed, and the averages of the successful ones.
/// </summary>
public sealed class StreamTransferBenchmarkSummaryDto
{
    public StreamTransferBenchmarkTransportDto Transport { get; set; }
    public StreamTransferBenchmarkDirectionDto Direction { get; set; }
    public StreamTransferBenchmarkSinkModeDto SinkMode { get; set; }
    public long PayloadSize { get; set; }
    public int SuccessCount { get; set; }
    public int FailureCount { get; set; }
    public long AverageBytesTransferred { get; set; }
    public double AverageElapsedMilliseconds { get; set; }
    public double AverageThroughputMegabytesPerSecond { get; set; }
}
