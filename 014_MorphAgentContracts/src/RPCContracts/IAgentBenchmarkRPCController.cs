/*
 * Declares a code-first gRPC service, named by the Service attribute, with one call that runs a
 * pull benchmark and returns its result.
 */
using Morph.AgentContracts.RPCModels;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCContracts;

[Service("g/agent-benchmark")]
[ServiceContract]
public interface IAgentBenchmarkRPCController
{
    [OperationContract]
    Task<StreamTransferBenchmarkResultDto> RunPullBenchmark(StreamTransferPullBenchmarkRequestDto request, CallContext context = default);
}
