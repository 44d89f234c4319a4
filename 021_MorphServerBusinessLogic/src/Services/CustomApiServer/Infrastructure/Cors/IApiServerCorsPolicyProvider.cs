/*
 * Declares asynchronous lookup of a named CORS policy for the current API server request context.
 */
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.BusinessLogic.Services.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Infrastructure.Cors
{
    public interface IApiServerCorsPolicyProvider
    {
        Task<CorsPolicy> GetPolicyAsync(ApiServerContext apiServerContext, string policyName);
    }
}
