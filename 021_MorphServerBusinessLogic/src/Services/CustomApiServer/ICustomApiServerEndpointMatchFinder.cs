/*
 * Declares a finder that matches an HTTP method and relative URL against an endpoints collection.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface ICustomApiServerEndpointMatchFinder
{
    /// <summary>
    /// The outcome comes back as a CustomRouteMatchResult.
    /// </summary>
    CustomRouteMatchResult FindMatch (ApiServerEndpointsCollection endpointsCollection, string httpMethod, string relativeUrl);
}
