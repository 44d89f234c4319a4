/*
 * Contract for picking the endpoint of an API module that serves a given HTTP method and relative
 * URL.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public interface IServerCustomApiEndpointMatchFinder
    {
        CustomRouteMatchResult FindMatch(ApiServerModule apiServerModule, string httpMethod, string relativeUrl);
    }
}
