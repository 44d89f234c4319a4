/*
 * Compiles one endpoint configuration within a server space and API environment, returning an
 * EndpointCompilationResult asynchronously.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface IApiEndpointModelCompiler
{
    Task<EndpointCompilationResult> CompileEndpointModelAsync(IServerSpace serverSpace,
        ApiServerEnvironment apiServerEnvironment, ApiServerEndpointConfiguration endpointConfiguration);
}
