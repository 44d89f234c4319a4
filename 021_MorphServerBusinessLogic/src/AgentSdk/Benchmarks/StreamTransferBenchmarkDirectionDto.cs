/*
 * Lists the two benchmark directions, Push and Pull, for stream transfers.
 */
namespace Morph.Server.BusinessLogic.AgentSdk.Benchmarks;

public enum StreamTransferBenchmarkDirectionDto
{
    Push,
    Pull,
}
