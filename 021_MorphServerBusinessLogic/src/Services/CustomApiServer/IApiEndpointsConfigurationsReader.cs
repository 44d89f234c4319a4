/*
 * Reads the endpoint configurations found at an endpoints location path within a space,
 * asynchronously.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface IApiEndpointsConfigurationsReader
{
    Task<ApiEndpointConfigurationsContent> ReadConfigurationsAsync(IServerSpace space, EndpointsLocationPath endpointsLocationPath);
}
