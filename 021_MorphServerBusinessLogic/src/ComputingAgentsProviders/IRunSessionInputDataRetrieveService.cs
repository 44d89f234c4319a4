/*
 * Resolves an input data token to a Stream asynchronously, with cancellation.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface IRunSessionInputDataRetrieveService
{
    Task<Stream> RetrieveInputAsync(string inputDataToken, CancellationToken cancellationToken);
}
