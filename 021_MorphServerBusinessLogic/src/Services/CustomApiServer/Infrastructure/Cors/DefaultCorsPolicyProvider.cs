using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Infrastructure.Cors
{
    /// <summary>
    /// The CORS policy provider the custom API server registers. No settings or file of the server
    /// define a policy (the environment settings hold none), so it knows none: every name answers
    /// null, and the CORS middleware then writes no CORS headers (same-origin callers only).
    /// </summary>
    public class DefaultCorsPolicyProvider : IApiServerCorsPolicyProvider
    {
        public Task<CorsPolicy> GetPolicyAsync(ApiServerContext apiServerContext, string policyName)
        {
            return Task.FromResult<CorsPolicy>(null);
        }
    }
}
