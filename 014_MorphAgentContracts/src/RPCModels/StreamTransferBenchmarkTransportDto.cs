/*
 * Benchmark transport choices; Grpc is 0 and FastLine is 1, implicitly numbered.
 */
namespace Morph.AgentContracts.RPCModels {

	public enum StreamTransferBenchmarkTransportDto {
		Grpc,
		FastLine
	}
}
