/*
 * Declares a handler, generic over the kind of route match, that turns a match into an action
 * result for the request.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers
{
    /// <summary>
    /// Finds and instantiates subroutine corresponding the found matched endpoint.
    /// </summary>
    public interface ICustomRouteMatchHandler<in TMatch> 
        where TMatch : ICanExecuteMatchResultAsync 
    {
        /// <summary>
        /// The constraint means every match can also produce its own action result, and the in
        /// modifier lets a handler for a broader match type serve narrower ones.
        /// </summary>
        Task<IApiServerActionResult> HandleEndpointMatch(ApiServerContext apiServerContext, TMatch matchResult, CancellationToken cancellationToken);
    }
}
