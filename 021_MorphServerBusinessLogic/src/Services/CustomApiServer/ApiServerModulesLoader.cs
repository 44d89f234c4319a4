/*
 * Loads, creates and rebuilds the API server module of each space. For a space with stored
 * environment settings, it builds the environment and reads API and OData endpoint configurations
 * from the environment's endpoint location. The module builder then compiles them, and
 * post-processing turns a fatal read error into a fatal load state. Spaces without settings get
 * default settings that are saved before the same read-and-build steps run. Configuration updates
 * rebuild the module only when forced or when the base path changes. A failure while loading a
 * space is logged and replaced by a placeholder module in a fatal load state.
 */
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.CustomRouting;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ApiServerModulesLoader : IApiServerModulesLoader
    {
        private readonly ISpacesManager _spacesManager;
        private readonly IApiServerModuleBuilder _apiServerModuleBuilder;
        private readonly IApiEnvironmentsConfigurationsAccessLayer _configurationsAccessLayer;
        private readonly IApiEndpointsConfigurationsReader _endpointsConfigurationsReader;
        private readonly IODataEndpointsConfigurationsReader _odataEndpointsConfigurationsReader;
        private readonly ICustomApiRouteParser _customApiRouteParser;
        private readonly IApiServerEnvironmentBuilder _apiServerEnvironmentBuilder;
        private readonly IEventBusPipe<ApiServerModulesLoader> _eventBusPipe;

        public ApiServerModulesLoader(
            ISpacesManager spacesManager,
            IApiServerModuleBuilder apiServerModuleBuilder,
            IApiEnvironmentsConfigurationsAccessLayer configurationsAccessLayer,
            IApiEndpointsConfigurationsReader endpointsConfigurationsReader,
            IODataEndpointsConfigurationsReader odataEndpointsConfigurationsReader,
            ICustomApiRouteParser customApiRouteParser,
            IApiServerEnvironmentBuilder apiServerEnvironmentBuilder, 
            IEventBusPipe<ApiServerModulesLoader> eventBusPipe)
        {
            _spacesManager = spacesManager;
            _apiServerModuleBuilder = apiServerModuleBuilder;
            _configurationsAccessLayer = configurationsAccessLayer;
            _endpointsConfigurationsReader = endpointsConfigurationsReader;
            _odataEndpointsConfigurationsReader = odataEndpointsConfigurationsReader;
            _customApiRouteParser = customApiRouteParser;
            _apiServerEnvironmentBuilder = apiServerEnvironmentBuilder;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// Spaces are handled one after another, and only those whose API server switch is enabled
        /// get a module. A failing space still adds its failed placeholder rather than stopping the
        /// loop.
        /// </summary>
        public async Task<List<ApiServerModule>> LoadAll()
        {
            var modules = new List<ApiServerModule>();
            var spaces = _spacesManager.Spaces;
            
            foreach (IServerSpace space in spaces)
            {
                if (space.SpaceFeatures.ApiServer.Switch.IsEnabled)
                {
                    ApiServerModule module = await LoadExistingOrCreateDefaultAsync(space).ConfigureAwait(false);
                    modules.Add(module);
                }
            }

            return modules;
        }

        public async Task<ApiServerModule> LoadExistingOrCreateDefaultAsync(IServerSpace space)
        {
            try
            {
                FSharpOption<ApiServerEnvironmentSettings> configuration = await _configurationsAccessLayer.GetAsync(space).ConfigureAwait(false);
                
                // With no stored settings the space falls back to defaults, which
                // CreateDefaultForSpace also saves.
                if (configuration.IsSome())
                {
                    return await BuildForSpaceAsync(space, configuration.Value).ConfigureAwait(false);
                }
                else
                {
                    return await CreateDefaultForSpace(space).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Errors from reading settings, building or creating defaults are logged and not
                // rethrown; the caller gets a module whose state is a fatal load error.
                _eventBusPipe.LogException(e, "Failed to initialize API Server module.");
                return await BuildFailedModule(space, e);
            }
        }
        
        /// <summary>
        /// Unlike CreateDefaultForSpace, this path does not save the settings; it only builds from
        /// the ones given.
        /// </summary>
        public async Task<ApiServerModule> BuildForSpaceAsync(IServerSpace space, ApiServerEnvironmentSettings environmentConfiguration)
        {
            if (environmentConfiguration == null) 
                throw new ArgumentNullException(nameof(environmentConfiguration));

            // Create Environment
            ApiServerEnvironment environment = _apiServerEnvironmentBuilder.BuildFor(space, environmentConfiguration);
            
            // Discover and verify API Endpoints
            var endpointConfigurations = await _endpointsConfigurationsReader.ReadConfigurationsAsync(space, environment.EndpointsLocationPath).ConfigureAwait(false);
            
            // Discover and verify OData Endpoints
            var odataEndpoints = await ReadODataEndpointsAsync(space, environment.EndpointsLocationPath);
            
            // Compile API Server Module with these endpoints
            var apiModule = await _apiServerModuleBuilder.BuildFor(space, environment, endpointConfigurations, odataEndpoints).ConfigureAwait(false);
            
            // Must run after the builder, because the builder sets the Initializing state that a
            // fatal read error then overrides.
            await PostProcess(apiModule, endpointConfigurations);
            
            // Only this build path logs compilation and file read errors; they are reported but do
            // not fail the load or change the module state.
            foreach (var x in apiModule.MassEndpointCompilationResult.errors)
            {
                _eventBusPipe.LogError($"Space '{space.Name}'. Failed to build endpoint model {x.Message}");
            }
            
            foreach (var x in endpointConfigurations.readErrors)
            {
                _eventBusPipe.LogError($"Space '{space.Name}'. Failed to load endpoint file {x.Message}");
            }
            
            return apiModule;
        }
        
        /// <summary>
        /// Maps a fatal error from the endpoint configuration reader onto the module state.
        /// </summary>
        private async Task PostProcess(ApiServerModule apiModule, ApiEndpointConfigurationsContent endpointConfigurations)
        {
            if (apiModule == null) 
                throw new ArgumentNullException(nameof(apiModule));
            if (endpointConfigurations == null) 
                throw new ArgumentNullException(nameof(endpointConfigurations));

            // The callback runs only when the reader reported a fatal error; otherwise the module
            // keeps the state the builder gave it.
            await endpointConfigurations.fatalError.MatchSomeAsync(async err =>
            {
                await apiModule.SetStateAsync(
                    SpaceFeatureState<object>.NewFatalLoadError(new GeneriсRetryableFeatureInitializationException(err.Message, err)));
            });

        }
        
        /// <summary>
        /// Builds default settings: a base name derived from the space name, the space's public
        /// folder, JSON error responses, no authentication and a fresh document version.
        /// </summary>
        public async Task<ApiServerModule> CreateDefaultForSpace(IServerSpace space)
        {
            // Removes every run of characters other than ASCII letters, digits, apostrophe and
            // hyphen, so a name like "Sales Team #1" becomes "SalesTeam1".
            string nameNormalized = Regex.Replace(space.NameNormalized, "[^0-9A-Za-z'-]+", "");
            if (string.IsNullOrEmpty(nameNormalized))
            {
                // A name made only of removed characters, for example "###", would leave an empty
                // base name, so a fixed fallback is used.
                nameNormalized = "api-space";
            }
            
            ApiServerEnvironmentSettings environment = new ApiServerEnvironmentSettings(
                nameNormalized, 
                space.SpaceSettings.PublicFolder,
                new CustomApiErrorHandlingOptions(true, true, ErrorResponseFormat.Json),
                RequestSamples.Both, 
                EndpointEditing.Enabled, 
                AuthenticationMode.None,
                DocumentVersion.GenerateNew(),
                new ApiEnvironmentDocumentInfoEditor(DateTime.UtcNow),
                new ApiProxyOptions(ProxyHeadersHandling.Auto));
            
            // The defaults are saved first with no version condition. The module is then built
            // from the same settings object rather than from what the store returns.
            await _configurationsAccessLayer.UpdateAsync(space, new UpdateEnvironmentRequest(environment, DocumentVersionMatchCondition.NotSpecified, false));
            
            ApiServerEnvironment environmentObject = _apiServerEnvironmentBuilder.BuildFor(space, environment);
            
            var endpointConfigurations = await _endpointsConfigurationsReader.ReadConfigurationsAsync(space, environmentObject.EndpointsLocationPath);
            // OData endpoints are read from the same endpoint location as the API endpoint files.
            var odataEndpoints = await ReadODataEndpointsAsync(space, environmentObject.EndpointsLocationPath);
            
            ApiServerModule newModule = await _apiServerModuleBuilder.BuildFor(space, environmentObject, endpointConfigurations, odataEndpoints);

            await PostProcess(newModule, endpointConfigurations);
            
            return newModule;
        }
        
        /// <summary>
        /// Saves the update first and builds the new environment from the settings the store
        /// returns, not from the request.
        /// </summary>
        public async Task<ApiServerModule> ApplyNewConfigurationAsync(IServerSpace space, ApiServerModule existingModule, UpdateEnvironmentRequest updateEnvironmentRequest)
        {
            if (existingModule == null) 
                throw new ArgumentNullException(nameof(existingModule));
            if (updateEnvironmentRequest == null)
                throw new ArgumentNullException(nameof(updateEnvironmentRequest));
            
            // Create Environment to describe the Endpoints location path and API Server base url path
            ApiServerEnvironmentSettings updateResult = await _configurationsAccessLayer.UpdateAsync(space, updateEnvironmentRequest);
            ApiServerEnvironment environment = _apiServerEnvironmentBuilder.BuildFor(space, updateResult);
            
            // Example: a request that changes only settings other than EnvironmentBasePath,
            // without ForceApiModuleReload, skips re-reading and recompiling endpoints.
            if (updateEnvironmentRequest.ForceApiModuleReload || updateResult.EnvironmentBasePath != existingModule.Environment.Settings.EnvironmentBasePath)
            {
                // Discover and verify Endpoints of that type
                var endpointConfigurations = await _endpointsConfigurationsReader.ReadConfigurationsAsync(space, environment.EndpointsLocationPath);

                var odataEndpoints = await ReadODataEndpointsAsync(space, environment.EndpointsLocationPath);
            
                // Compile API Server Module with these endpoints
                var apiModule = await _apiServerModuleBuilder.BuildFor(space, environment, endpointConfigurations, odataEndpoints);

                await PostProcess(apiModule, endpointConfigurations);
                
                return apiModule;
            }
            
            // The existing endpoints, OData endpoints, compilation result and state are reused
            // under the new environment, so endpoints keep their earlier compile and conflict
            // states.
            return new ApiServerModule(
                environment: environment, 
                endpoints:  existingModule.Endpoints, 
                odataEndpoints: existingModule.ODataEndpoints,
                spaceName: existingModule.SpaceName, 
                massEndpointCompilationResult: existingModule.MassEndpointCompilationResult, 
                state: existingModule.State);
        }
        
        /// <summary>
        /// Builds a placeholder module for a space whose load failed, with a fixed "failed" base
        /// name, default options and no endpoints.
        /// </summary>
        private async Task<ApiServerModule> BuildFailedModule(IServerSpace space, Exception exception)
        {
            ApiServerEnvironmentSettings environment = new ApiServerEnvironmentSettings(
                "failed", 
                space.SpaceSettings.PublicFolder,
                new CustomApiErrorHandlingOptions(true, true, ErrorResponseFormat.Json),
                RequestSamples.Both, 
                EndpointEditing.Enabled, 
                AuthenticationMode.None,
                DocumentVersion.GenerateNew(),
                new ApiEnvironmentDocumentInfoEditor(DateTime.UtcNow),
                new ApiProxyOptions(ProxyHeadersHandling.Auto));
            
            ApiServerEnvironment environmentObject = _apiServerEnvironmentBuilder.BuildFor(space, environment);
            
            var newModule = new ApiServerModule(
                environmentObject, 
                new ApiServerEndpointsCollection(Array.Empty<ApiServerEndpoint>()), 
                ODataEndpointsCollection.Empty,
                space.Name, 
                new MassEndpointCompilationResult(Array.Empty<EndpointCompilationResult>(), Array.Empty<Exception>()), 
                SpaceFeatureState<object>.Initializing);
            
            // Switches the state from Initializing to a fatal load error carrying a generic
            // retryable-initialization exception.
            await newModule.SetStateAsync(SpaceFeatureState<object>.NewFatalLoadError(
                new GeneriсRetryableFeatureInitializationException("Failed to initialize API Server module.")));
            
            return newModule;
        }
        
        /// <summary>
        /// Reads OData endpoint configurations and parses each URL path into route info the same
        /// way the module builder does for API endpoints.
        /// </summary>
        private async Task<ODataEndpointsCollection> ReadODataEndpointsAsync(IServerSpace space, EndpointsLocationPath endpointsLocationPath)
        {
            ODataEndpointConfiguration[] configurations = await _odataEndpointsConfigurationsReader.ReadConfigurationsAsync(space, endpointsLocationPath).ConfigureAwait(false);
            // With no configurations the shared empty collection is returned and no route parsing
            // happens.
            if (configurations.Length == 0)
            {
                return ODataEndpointsCollection.Empty;
            }

            ODataServerEndpoint[] odataEndpoints = configurations.Select(config =>
            {
                var routeInfo = _customApiRouteParser.Parse(config.Definition.UrlPath, false);
                return new ODataServerEndpoint(config, routeInfo);
            }).ToArray();

            return new ODataEndpointsCollection(odataEndpoints);
        }
    }
}
