/*
 * Declares the service that hands out a credentials manager per server space, with asynchronous
 * initialisation and shutdown.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;

public interface IApiServerCredentialsService
{
    Task InitAsync();

    IApiServerCredentialsManager GetForSpace(IServerSpace serverSpace);
    Task ServiceShutdownAsync(CancellationToken cancellationToken);
}
