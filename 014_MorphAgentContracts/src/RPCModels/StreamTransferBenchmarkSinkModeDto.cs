/*
 * Benchmark sink modes numbered implicitly; Unknown, as 0, is the default.
 */
namespace Morph.AgentContracts.RPCModels {

	public enum StreamTransferBenchmarkSinkModeDto {
		Unknown,
		Null,
		File
	}
}
