/*
 * Declares a disposable service tied to one agent instance id. It uploads a file stream with its
 * metadata, or a benchmark stream with benchmark metadata.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels;

namespace Morph.Server.BusinessLogic.AgentSdk.FastLine;

public interface IAgentFastLineService : IDisposable
{
    void Init(Guid agentInstanceId);
    Guid AgentInstanceId { get; }

    Task UploadFileAsync(Stream dataStream, FileUploadMetadata metadata, CancellationToken ct = default);

    /// <summary>
    /// Unlike UploadFileAsync, the benchmark upload returns a result DTO to its caller.
    /// </summary>
    Task<StreamTransferBenchmarkResultDto> UploadBenchmarkAsync(
        Stream dataStream,
        BenchmarkUploadMetadata metadata,
        CancellationToken ct = default);
}
