using Morph.AgentContracts.RPCModels;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Agent.Benchmarks;

/// <summary>
/// Runs a worker-driven stream pull benchmark and returns timing metrics.
/// </summary>
public interface IAgentStreamTransferBenchmarkService
{
    /// <summary>
    /// The cancellation token has no default here, unlike the other agent interfaces.
    /// </summary>
    Task<StreamTransferBenchmarkResultDto> RunPullBenchmarkAsync(
        StreamTransferPullBenchmarkRequestDto request,
        CancellationToken cancellationToken);
}
