/*
 * Declares CORS handling in two steps: a policy is first evaluated against the request context
 * into a result.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Infrastructure.Cors
{
    public interface ICorsService
    {
        CorsResult EvaluatePolicy(ApiServerContext context, CorsPolicy policy);
        /// <summary>
        /// That result is then applied to the adapted HTTP response.
        /// </summary>
        void ApplyResult(CorsResult result, IAdaptedHttpResponse response);
    }
}
