/*
 * Exposes the pull benchmark as an RPC endpoint by handing each request to the injected benchmark
 * service and returning that service's result task unchanged.
 */
namespace Morph.Agent.RPCControllers;

using Morph.Agent.Benchmarks;
using ProtoBuf.Grpc;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;

public sealed class AgentBenchmarkRpcController: IAgentBenchmarkRPCController
{
	private readonly IAgentStreamTransferBenchmarkService _benchmarkService;

	public AgentBenchmarkRpcController(IAgentStreamTransferBenchmarkService benchmarkService)
	{
		// A null service is rejected here, so the RPC method can call it without a check.
		this._benchmarkService = benchmarkService ?? throw new ArgumentNullException(nameof(benchmarkService));
	}

	public System.Threading.Tasks.Task<StreamTransferBenchmarkResultDto> RunPullBenchmark(
		StreamTransferPullBenchmarkRequestDto request,
		CallContext context = default)
	{
		// The call's cancellation token is passed on, so cancelling the RPC can stop the
		// benchmark.
		return this._benchmarkService.RunPullBenchmarkAsync(request, context.CancellationToken);
	}
}
