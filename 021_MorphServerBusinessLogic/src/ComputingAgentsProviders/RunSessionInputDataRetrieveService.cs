using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// The server's side of input data retrieval (the in-process agent): the stream linked under the
/// token in the run session input data storage.
/// </summary>
public class RunSessionInputDataRetrieveService : IRunSessionInputDataRetrieveService
{
    private readonly IRunSessionInputDataStorage _runSessionInputDataStorage;

    public RunSessionInputDataRetrieveService(IRunSessionInputDataStorage runSessionInputDataStorage)
    {
        _runSessionInputDataStorage = runSessionInputDataStorage ?? throw new ArgumentNullException(nameof(runSessionInputDataStorage));
    }

    public Task<Stream> RetrieveInputAsync(string inputDataToken, CancellationToken cancellationToken) =>
        Task.FromResult(_runSessionInputDataStorage.Retrieve(inputDataToken));
}
