/*
 * Declares one asynchronous operation that runs a stream transfer benchmark for a request DTO and
 * returns a response DTO.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.AgentSdk.Benchmarks;

public interface IStreamTransferBenchmarkService
{
    Task<StreamTransferBenchmarkResponseDto> RunAsync(StreamTransferBenchmarkRequestDto request, CancellationToken cancellationToken);
}
