/*
 * Declares the coordinator of per-space API server modules, which through IApiServerRoutedModules
 * also resolves a web API URL to a runnable module.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface IApiServerModulesOrchestrator : IApiServerRoutedModules
{
    /// <summary>
    /// Lookups by space or by space name return an F# option, so a space may have no module.
    /// </summary>
    FSharpOption<ApiServerModule> GetFor (IServerSpace serverSpace);
    FSharpOption<ApiServerModule> GetFor (string spaceName);
    Task InitAsync();
    Task RefreshStatesAsync();

    /// <summary>
    /// The remaining members initialise, refresh states, reconfigure, switch on or off, replace or
    /// restart modules per space.
    /// </summary>
    Task<ApiServerModule> UpdateConfigurationAsync (InitiatorContext initiatorContext, IServerSpace space, UpdateEnvironmentRequest request);

    Task TurnOnOffConfiguration(IServerSpace space, ApiServerFeatureConfiguration apiServerConfiguration);

    Task<ApiServerModule> ReplaceModuleAsync(IServerSpace space, ApiServerModule apiServerModule);

    Task RestartAsync(IServerSpace space);
    
    
}
