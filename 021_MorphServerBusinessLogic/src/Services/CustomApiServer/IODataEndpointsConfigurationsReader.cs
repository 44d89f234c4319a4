/*
 * Declares reading every OData endpoint configuration of a space from a given endpoints location,
 * returned as an array.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public interface IODataEndpointsConfigurationsReader
    {
        Task<ODataEndpointConfiguration[]> ReadConfigurationsAsync(IServerSpace space, EndpointsLocationPath endpointsLocationPath);
    }
}
