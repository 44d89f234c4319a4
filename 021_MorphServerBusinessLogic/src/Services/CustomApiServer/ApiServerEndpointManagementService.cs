/*
 * Adapts a generic endpoint-management base to custom API server endpoints by supplying the hooks
 * it calls. These hooks read names, ids and versions from a module, build new or updated
 * configurations, rebuild the module after a change and publish the matching event. Create and
 * update both compile the one endpoint's configuration, fold the result into the module's mass
 * compilation result, and rebuild the module with its environment and OData endpoints unchanged.
 * Delete removes the stored configuration through the base's writer, then rebuilds the module from
 * the compilation result without that id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ApiServerEndpointManagementService : EndpointManagementServiceBase<
  ApiServerEndpoint,
  ApiEndpointId,
  ApiServerEndpointDefinition,
  ApiServerEndpointConfiguration,
  CreateEndpointRequest,
  UpdateEndpointRequest,
  DeleteEndpointRequest>, IApiServerEndpointManagementService
    {
        private readonly IApiEndpointModelCompiler _apiEndpointModelCompiler;
        private readonly IApiServerModuleBuilder _apiServerModuleBuilder;
        private readonly IEventBusPipe<ApiServerEndpointManagementService> _eventBusPipe;

        public ApiServerEndpointManagementService(
            IApiServerModulesOrchestrator apiServerModulesOrchestrator,
            IApiEndpointsConfigurationsWriter apiEndpointsConfigurationsWriter,
            IApiEndpointModelCompiler apiEndpointModelCompiler,
            IApiServerModuleBuilder apiServerModuleBuilder,
            IEventBusPipe<ApiServerEndpointManagementService> eventBusPipe)
            : base(apiServerModulesOrchestrator, apiEndpointsConfigurationsWriter)
        {
            _apiEndpointModelCompiler = apiEndpointModelCompiler;
            _apiServerModuleBuilder = apiServerModuleBuilder;
            _eventBusPipe = eventBusPipe;
        }

        protected override string DefaultEndpointName => Morph.Server.FSLogic.Models.CustomApiServer.ApiEndpointFileHelper.DefaultEndpointName;
        protected override string DefaultUrlPath => "url";

        /// <summary>
        /// This returns the configured names as they are, not normalized, unlike the duplicate
        /// check in FailIfDuplicate.
        /// </summary>
        protected override string[] GetExistingEndpointNames(ApiServerModule module) =>
            module.Endpoints.Items.Select(x => x.Configuration.Definition.EndpointName).ToArray();

        protected override FSharpOption<ApiServerEndpoint> FindEndpoint(ApiServerModule module, ApiEndpointId id) =>
            module.Endpoints.TryGetEndpointOption(id);

        protected override IHasDocumentVersion GetVersionSource(ApiServerEndpoint endpoint) =>
            endpoint.Configuration;

        protected override ApiEndpointId GetEndpointId(ApiServerEndpointConfiguration config) =>
            config.Definition.EndpointId;

        protected override bool IsStateChangeOnly(UpdateEndpointRequest request) =>
            request.stateChangeOnly;

        /// <summary>
        /// The check compares normalized names and skips the endpoint whose id matches the request,
        /// so an update may keep its own name. It throws a DataValidationError on the endpointName
        /// field only when another endpoint already has the normalized name.
        /// </summary>
        protected override void FailIfDuplicate(ApiServerModule module, UpdateEndpointRequest request)
        {
            var newName = ApiServerEndpointHelper.NormalizeName(request.EndpointName);
            if (module.Endpoints.Items.Any(x =>
                    x.Configuration.Definition.EndpointNameNormalized == newName &&
                    !x.Configuration.Definition.EndpointId.Equals(request.Id)))
            {
                throw new Morph.Server.FSLogic.Models.Exceptions.DataValidationError("endpointName",
                    "Endpoint with the same name already exists.");
            }
        }

        /// <summary>
        /// A new endpoint id and document version are generated here. When the request has no
        /// handler, an empty handler is used, with no method bindings and None for its optional
        /// string. The editor timestamp is UTC.
        /// </summary>
        protected override ApiServerEndpointConfiguration CreateConfiguration(string endpointName, string url, CustomApiEndpointToggle state, CreateEndpointRequest request) =>
            new ApiServerEndpointConfiguration(
                new ApiServerEndpointDefinition(ApiEndpointId.GenerateNew(), endpointName, url),
                state,
                request.Handler.DefaultValue(new ApiEndpointHandlerConfiguration(Array.Empty<HttpActionMethodBindingConfiguration>(), FSharpOption<string>.None)),
                DocumentVersion.GenerateNew(),
                new ApiEndpointDocumentInfoEditor(DateTime.UtcNow));

        /// <summary>
        /// The current endpoint id is kept, while the URL path, state and handler all come from the
        /// request. A new document version is generated on every update, including state-only
        /// changes.
        /// </summary>
        protected override ApiServerEndpointConfiguration UpdateConfiguration(ApiServerEndpoint currentEndpoint, string endpointName, UpdateEndpointRequest request) =>
            new ApiServerEndpointConfiguration(
                new ApiServerEndpointDefinition(currentEndpoint.EndpointId, endpointName, request.UrlPath),
                request.State,
                request.Handler,
                DocumentVersion.GenerateNew(),
                new ApiEndpointDocumentInfoEditor(DateTime.UtcNow));

        protected override async Task<ApiServerModule> BuildModuleForCreateAsync(IServerSpace space, ApiServerModule existingModule, ApiServerEndpointConfiguration config)
        {
            // Only the single changed configuration is compiled, against the module's existing
            // environment; the other endpoints' compiled results are reused from the mass result.
            var compiled = await _apiEndpointModelCompiler
                .CompileEndpointModelAsync(space, existingModule.Environment, config)
                .ConfigureAwait(false);

            var massReplaced = existingModule.MassEndpointCompilationResult.AddOrReplace(compiled);
            return await _apiServerModuleBuilder.BuildFor(space, existingModule.Environment, massReplaced, existingModule.ODataEndpoints);
        }

        /// <summary>
        /// Update shares the create path. Because UpdateConfiguration keeps the endpoint's id, the
        /// compiled result passed to AddOrReplace carries the same id as before.
        /// </summary>
        protected override Task<ApiServerModule> BuildModuleForUpdateAsync(IServerSpace space, ApiServerModule existingModule, ApiServerEndpointConfiguration config, ApiEndpointId replacingId) =>
            BuildModuleForCreateAsync(space, existingModule, config);

        protected override async Task DeleteConfigAsync(IServerSpace space, ApiServerModule module, ApiServerEndpoint endpoint)
        {
            // Only the stored configuration is deleted here; the module rebuild happens separately
            // in RebuildModuleAfterDelete.
            await ConfigurationsWriter.DeleteConfigurationAsync(space, module.Environment, endpoint.Configuration);
        }

        protected override async Task<ApiServerModule> RebuildModuleAfterDelete(IServerSpace space, ApiServerModule module, ApiEndpointId id)
        {
            // The removal is by endpoint id; the rebuilt module keeps the current environment and
            // OData endpoints.
            var masssReplaced = module.MassEndpointCompilationResult.Remove(id);
            return await _apiServerModuleBuilder.BuildFor(space, module.Environment, masssReplaced, module.ODataEndpoints);
        }

        protected override void FireCreatedEvent(InitiatorContext ctx, IServerSpace space, ApiServerEndpoint endpoint, ApiServerModule module) =>
            _eventBusPipe.EnqueueEvent(new CustomApiServerEndpointCreated(ctx, space, endpoint, module));

        protected override void FireUpdatedEvent(InitiatorContext ctx, IServerSpace space, ApiServerEndpoint updated, ApiServerEndpoint previous, ApiServerModule module) =>
            _eventBusPipe.EnqueueEvent(new CustomApiServerEndpointUpdated(ctx, space, updated, previous.Definition, module));

        protected override void FireDeletedEvent(InitiatorContext ctx, IServerSpace space, ApiServerEndpoint endpoint, ApiServerModule module) =>
            _eventBusPipe.EnqueueEvent(new CustomApiServerEndpointDeleted(ctx, space, endpoint, module));
    }
}
