/*
 * Compiles a whole set of endpoint configurations for one space and environment in a single call,
 * returning one combined result.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface IApiEndpointsMassCompiler
{
    Task<MassEndpointCompilationResult> MassCompileAsync(IServerSpace serverSpace,
        ApiServerEnvironment apiServerEnvironment, ApiEndpointConfigurationsContent configurationsContent);
}
