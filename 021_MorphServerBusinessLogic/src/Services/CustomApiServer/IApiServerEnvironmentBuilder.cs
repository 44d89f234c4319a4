using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

/// <summary>
/// Builds the API environment of a space.
/// </summary>
public interface IApiServerEnvironmentBuilder
{
    /// <summary>
    /// Build location paths for all known modules by analyzing folders under the endpoints folder
    /// </summary>
    ApiServerEnvironment BuildFor(IServerSpace space, ApiServerEnvironmentSettings apiServerEnvironmentSettings);
}
