/*
 * Declares loading of API server modules, either all of them or one per space.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public interface IApiServerModulesLoader
    {
        Task<List<ApiServerModule>> LoadAll();
        /// <summary>
        /// This applies an update request to an existing module and returns the resulting module.
        /// </summary>
        Task<ApiServerModule> ApplyNewConfigurationAsync (IServerSpace space, ApiServerModule existingModule, UpdateEnvironmentRequest updateEnvironmentRequest);

        /// <summary>
        /// When a space has no existing module, a default one is created instead.
        /// </summary>
        Task<ApiServerModule> LoadExistingOrCreateDefaultAsync(IServerSpace space);
        Task<ApiServerModule> BuildForSpaceAsync(IServerSpace space, ApiServerEnvironmentSettings environmentConfiguration);
    }
}
