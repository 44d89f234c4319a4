/*
 * Turns a space's endpoint configurations into an ApiServerModule. The async overload first
 * mass-compiles the raw configurations, then passes the result to the second overload, which can
 * also be called directly with a finished compilation result. That overload finds cross-links
 * among the compiled models. It then walks every processed result in order, parsing each URL path
 * into route info and giving each endpoint a state. Compilation failures become error endpoints,
 * while compiled endpoints get their state from BuildEndpointState. The finished module starts in
 * the Initializing state.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomRouting;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ApiServerModuleBuilder : IApiServerModuleBuilder
    {
        private readonly IApiEndpointsMassCompiler _apiEndpointsMassCompiler;
        private readonly IApiEndpointCrossLinkFinder _apiEndpointCrossLinkFinder;
        private readonly ICustomApiRouteParser _customApiRouteParser;

        public ApiServerModuleBuilder(
            IApiEndpointsMassCompiler apiEndpointsMassCompiler, 
            IApiEndpointCrossLinkFinder apiEndpointCrossLinkFinder, 
            ICustomApiRouteParser customApiRouteParser)
        {
            _apiEndpointsMassCompiler = apiEndpointsMassCompiler;
            _apiEndpointCrossLinkFinder = apiEndpointCrossLinkFinder;
            _customApiRouteParser = customApiRouteParser;
        }

        public async Task<ApiServerModule> BuildFor(
            IServerSpace serverSpace, 
            ApiServerEnvironment apiServerEnvironment, 
            ApiEndpointConfigurationsContent configurationsContent, 
            ODataEndpointsCollection odataEndpoints)
        {
            if (serverSpace == null) 
                throw new ArgumentNullException(nameof(serverSpace));
            if (apiServerEnvironment == null) 
                throw new ArgumentNullException(nameof(apiServerEnvironment));
            if (configurationsContent == null) 
                throw new ArgumentNullException(nameof(configurationsContent));

            // Per-endpoint failures come back as Error entries in the result's processed list,
            // which the second overload turns into error endpoints rather than dropping them.
            MassEndpointCompilationResult massEndpointCompilationResult = 
                await _apiEndpointsMassCompiler.MassCompileAsync(serverSpace, apiServerEnvironment, configurationsContent).ConfigureAwait(false);
            
            return await BuildFor(serverSpace, apiServerEnvironment, massEndpointCompilationResult, odataEndpoints);
        }
        
        public Task<ApiServerModule> BuildFor(
            IServerSpace serverSpace, 
            ApiServerEnvironment apiServerEnvironment, 
            MassEndpointCompilationResult massEndpointCompilationResult,
            ODataEndpointsCollection odataEndpoints)
        {
            if (serverSpace == null) 
                throw new ArgumentNullException(nameof(serverSpace));
            if (apiServerEnvironment == null) 
                throw new ArgumentNullException(nameof(apiServerEnvironment));
            if (massEndpointCompilationResult == null) 
                throw new ArgumentNullException(nameof(massEndpointCompilationResult));
            
            // Cross-links are searched only among successfully compiled models, so an endpoint
            // that failed to compile is not among the models given to the finder as a possible
            // conflict partner.
            var crossLinks = _apiEndpointCrossLinkFinder.FindCrossLinks(
                massEndpointCompilationResult.processed
                    .OfType<EndpointCompilationResult.Ok>()
                    .Select(x => x.model)
                    .ToArray());
            
            var setupEndpointsList = new List<ApiServerEndpoint>();
            // Each processed result yields one endpoint in the same order, so the module lists
            // failed endpoints alongside working ones.
            foreach (EndpointCompilationResult r in massEndpointCompilationResult.processed)
            {
                if (r is EndpointCompilationResult.Ok okResult)
                {
                    var routeInfo = _customApiRouteParser.Parse(okResult.model.Configuration.Definition.UrlPath, false);
                    var localId = okResult.model.Configuration.Definition.EndpointId;
                    // When the map has no entry for this id, an empty cross-link set for the same
                    // id is used, so ApiServerEndpoint always receives a value.
                    var crossLink = crossLinks.TryGetValueOption(localId).DefaultValue(ApiEndpointCrossLinks.Empty(localId));
                    var computedState = BuildEndpointState(okResult.model, crossLink);
                    var endpoint = new ApiServerEndpoint(okResult.model.Configuration, crossLink, computedState, routeInfo);
                    setupEndpointsList.Add(endpoint);
                }
                else if (r is EndpointCompilationResult.Error errorResult)
                {
                    var routeInfo = _customApiRouteParser.Parse(errorResult.configuration.Definition.UrlPath, false);
                    var localId = errorResult.configuration.Definition.EndpointId;
                    var crossLink = crossLinks.TryGetValueOption(localId).DefaultValue(ApiEndpointCrossLinks.Empty(localId));
                    // The compiler's error is wrapped as a compilation-error state and
                    // BuildEndpointState is skipped, so no URL conflict is ever reported for such
                    // an endpoint.
                    var computedState = CustomApiEndpointState.NewError(CustomApiEndpointStateError.NewCompilationError(errorResult.err));
                    var endpoint = new ApiServerEndpoint(errorResult.configuration, crossLink, computedState, routeInfo);
                    setupEndpointsList.Add(endpoint);
                }
                else
                {
                    // Any other subtype of the compilation result aborts the whole build.
                    throw new NotSupportedException();
                }
            }
            
            var setupEndpoints = new ApiServerEndpointsCollection(setupEndpointsList.ToArray());
            // The module starts as Initializing; the loader's post-processing may later switch it
            // to a fatal load error.
            var module = new ApiServerModule(
                apiServerEnvironment, 
                setupEndpoints, 
                odataEndpoints,
                serverSpace.Name, 
                massEndpointCompilationResult, 
                SpaceFeatureState<object>.Initializing);
            return Task.FromResult(module);
        }

        private CustomApiEndpointState BuildEndpointState(ApiEndpointCompiledModel compiledModel, ApiEndpointCrossLinks crossLink)
        {
            if (compiledModel == null) 
                throw new ArgumentNullException(nameof(compiledModel));
            if (crossLink == null) 
                throw new ArgumentNullException(nameof(crossLink));

            // The disabled check comes first, so a disabled endpoint is reported as disabled even
            // when it shares a URL path and methods with other endpoints.
            if (compiledModel.Configuration.Switch.IsDisabled)
            {
                return CustomApiEndpointState.NewDisabled(compiledModel);
            }
            
            if (compiledModel.Configuration.Switch.IsEnabled)
            {
                if (crossLink.SameURLPathEndpoints.Any())
                {
                    // Example: one conflicting endpoint named Orders gives "...with endpoint
                    // 'Orders'.", while Orders and Items give "...with endpoints: 'Orders',
                    // 'Items'" with no trailing period.
                    string errMessage = crossLink.SameURLPathEndpoints.Length == 1
                        ? $"Conflicting URL path and HTTP methods with endpoint '{crossLink.SameURLPathEndpoints.First().EndpointName}'."
                        : $"Conflicting URL path and HTTP methods with endpoints: {string.Join(", ",crossLink.SameURLPathEndpoints.Select(x => $"'{x.EndpointName}'"))}";
                    // The conflicting endpoints are kept in the error state next to the message.
                    return CustomApiEndpointState.NewError(CustomApiEndpointStateError.NewConflictingURLPath(errMessage, crossLink.SameURLPathEndpoints));
                }
                
                return CustomApiEndpointState.NewConfigured(compiledModel);
            }

            // Reached only when the switch is neither disabled nor enabled.
            throw new NotSupportedException();
        }
    }
}
