/*
 * Supplies the OData-specific hooks for the generic endpoint management base class: how endpoint
 * names and URL paths are read from a module, how clashes are detected or deduplicated, and how
 * configurations are built for create and update. An existing ApiServerModule is never mutated
 * here. Each create, update or delete builds a new module that keeps every other part and replaces
 * only the OData endpoint collection. Each endpoint is built by parsing its configuration's URL
 * path into a route result. Created, updated and deleted notifications are enqueued on the event
 * bus pipe.
 */
using Morph.Server.BusinessLogic.Services.CustomRouting;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.DataServices;
using System;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// High-level orchestration for managing registered OData endpoints.
    /// </summary>
    public class ODataEndpointManagementService : EndpointManagementServiceBase<
        ODataServerEndpoint, ODataEndpointId, ODataEndpointDefinition,
        ODataEndpointConfiguration, CreateODataEndpointRequest,
        UpdateODataEndpointRequest, DeleteODataEndpointRequest>, IODataEndpointManagementService
    {
        /// <summary>
        /// Used only by BuildEndpoint, to turn a configuration's URL path into the route result
        /// stored with the endpoint.
        /// </summary>
        private readonly ICustomApiRouteParser _customApiRouteParser;
        /// <summary>
        /// Queue that receives the created, updated and deleted endpoint events.
        /// </summary>
        private readonly IEventBusPipe<ODataEndpointManagementService> _eventBusPipe;

        public ODataEndpointManagementService(IApiServerModulesOrchestrator apiServerModulesOrchestrator, IODataEndpointsConfigurationsWriter odataEndpointsConfigurationsWriter, ICustomApiRouteParser customApiRouteParser, IEventBusPipe<ODataEndpointManagementService> eventBusPipe)
            : base(apiServerModulesOrchestrator, odataEndpointsConfigurationsWriter)
        {
            _customApiRouteParser = customApiRouteParser;
            _eventBusPipe = eventBusPipe;
        }

        protected override string DefaultEndpointName => ODataEndpointFileHelper.DefaultEndpointName;
        protected override string DefaultUrlPath => "odata-url";

        protected override string[] GetExistingEndpointNames(ApiServerModule module)
        {
            // Returns names as stored, not normalized; ResolveNewEndpointName compares them
            // ignoring case.
            return module.ODataEndpoints.Items.Select(x => x.Configuration.Definition.EndpointName).ToArray();
        }

        protected override Microsoft.FSharp.Core.FSharpOption<ODataServerEndpoint> FindEndpoint(ApiServerModule module, ODataEndpointId id)
        {
            return module.ODataEndpoints.TryGetEndpointOption(id);
        }

        protected override IHasDocumentVersion GetVersionSource(ODataServerEndpoint endpoint)
        {
            return endpoint.Configuration;
        }

        protected override ODataEndpointId GetEndpointId(ODataEndpointConfiguration config)
        {
            return config.Definition.EndpointId;
        }

        /// <summary>
        /// Skips the endpoint being updated by id, so an update that keeps its own name or path
        /// does not fail against itself. The name check runs first, so if both name and path clash,
        /// the error is reported for endpointName.
        /// </summary>
        protected override void FailIfDuplicate(ApiServerModule module, UpdateODataEndpointRequest request)
        {
            var normalizedName = ApiServerEndpointHelper.NormalizeName(request.EndpointName);
            var normalizedPath = NormalizeUrlPath(request.UrlPath);

            foreach(var ep in module.ODataEndpoints.Items)
            {
                var other = ep.Configuration.Definition;
                if(other.EndpointId.Equals(request.Id))
                    continue;

                // Compares against the stored normalized name, using the same NormalizeName helper
                // applied to the request name above.
                if(other.EndpointNameNormalized == normalizedName)
                    throw new DataValidationError("endpointName", "OData endpoint with the same name already exists.");

                // Leading slashes are trimmed and case is ignored, so "/Sales" and "sales" count
                // as the same path.
                if(string.Equals(NormalizeUrlPath(other.UrlPath), normalizedPath, StringComparison.OrdinalIgnoreCase))
                    throw new DataValidationError("urlPath", "OData endpoint with the same URL path already exists.");
            }
        }

        /// <summary>
        /// Null becomes empty and only leading slashes are removed: "/a/" normalizes to "a/", which
        /// still differs from "a". Case is left alone; callers compare ignoring case.
        /// </summary>
        internal static string NormalizeUrlPath(string urlPath) => (urlPath ?? "").TrimStart('/');

        protected override string ResolveNewEndpointName(string[] existingNames, string desiredName)
        {
            // Delegates to Sanitizer with case-insensitive comparison and the underscore suffix
            // style.
            return Sanitizer.DeduplicateIgnoreCase(existingNames, desiredName, Sanitizer.Suffix.Underscore);
        }

        protected override string ResolveNewUrlPath(ApiServerModule module, string desiredUrlPath)
        {
            // Existing and desired paths are both normalized first, so a leading slash cannot hide
            // a clash; the returned path therefore has no leading slash.
            var existingPaths = module.ODataEndpoints.Items.Select(x => NormalizeUrlPath(x.Configuration.Definition.UrlPath));
            return Sanitizer.DeduplicateIgnoreCase(existingPaths, NormalizeUrlPath(desiredUrlPath), Sanitizer.Suffix.Underscore);
        }

        protected override ODataEndpointConfiguration CreateConfiguration(string endpointName, string url, CustomApiEndpointToggle state, CreateODataEndpointRequest request)
        {
            // A new endpoint gets a freshly generated id and document version and an editor
            // timestamp in UTC. Null Columns becomes an empty array.
            return new ODataEndpointConfiguration(
                new ODataEndpointDefinition(
                    ODataEndpointId.GenerateNew(),
                    endpointName,
                    url),
                state,
                request.DataFilePath,
                request.Columns ?? new ODataColumn[] {},
                DocumentVersion.GenerateNew(),
                new ApiEndpointDocumentInfoEditor(DateTime.UtcNow));
        }

        /// <summary>
        /// Keeps the current endpoint id but takes the URL path, state, data file and columns
        /// straight from the request. The path is not passed through NormalizeUrlPath here. Each
        /// update also gets a new document version.
        /// </summary>
        protected override ODataEndpointConfiguration UpdateConfiguration(ODataServerEndpoint currentEndpoint, string endpointName, UpdateODataEndpointRequest request)
        {
            return new ODataEndpointConfiguration(
                new ODataEndpointDefinition(
                    currentEndpoint.EndpointId,
                    endpointName,
                    request.UrlPath),
                request.State,
                request.DataFilePath,
                request.Columns ?? new ODataColumn[] {},
                DocumentVersion.GenerateNew(),
                new ApiEndpointDocumentInfoEditor(DateTime.UtcNow));
        }

        /// <summary>
        /// Nothing is awaited; the rebuilt module is wrapped in a completed task. The new endpoint
        /// is appended after the existing ones.
        /// </summary>
        protected override System.Threading.Tasks.Task<ApiServerModule> BuildModuleForCreateAsync(IServerSpace space, ApiServerModule existingModule, ODataEndpointConfiguration config)
        {
            var newEndpoint = BuildEndpoint(config);
            return System.Threading.Tasks.Task.FromResult(RebuildModuleWithODataEndpoints(existingModule, existingModule.ODataEndpoints.Items.Append(newEndpoint).ToArray()));
        }

        protected override System.Threading.Tasks.Task<ApiServerModule> BuildModuleForUpdateAsync(IServerSpace space, ApiServerModule existingModule, ODataEndpointConfiguration config, ODataEndpointId replacingId)
        {
            var newEndpoint = BuildEndpoint(config);
            // The old endpoint is removed by id and the new one appended, so an updated endpoint
            // moves to the end of the list.
            return System.Threading.Tasks.Task.FromResult(RebuildModuleWithODataEndpoints(existingModule, existingModule.ODataEndpoints.Items
                .Where(x => !x.EndpointId.Equals(replacingId))
                .Append(newEndpoint).ToArray()));
        }

        protected override async System.Threading.Tasks.Task DeleteConfigAsync(IServerSpace space, ApiServerModule module, ODataServerEndpoint endpoint)
        {
            // Removes the endpoint's stored configuration through the writer, in the module's
            // environment.
            await ConfigurationsWriter.DeleteConfigurationAsync(space, module.Environment, endpoint.Configuration);
        }

        protected override System.Threading.Tasks.Task<ApiServerModule> RebuildModuleAfterDelete(IServerSpace space, ApiServerModule module, ODataEndpointId id)
        {
            // If no endpoint has this id, the rebuilt module holds the same endpoints as before.
            return System.Threading.Tasks.Task.FromResult(RebuildModuleWithODataEndpoints(module, module.ODataEndpoints.Items
                .Where(x => !x.EndpointId.Equals(id)).ToArray()));
        }

        protected override void FireCreatedEvent(InitiatorContext ctx, IServerSpace space, ODataServerEndpoint endpoint, ApiServerModule module)
        {
            _eventBusPipe.EnqueueEvent(new ODataEndpointCreated(ctx, space, endpoint, module));
        }

        protected override void FireUpdatedEvent(InitiatorContext ctx, IServerSpace space, ODataServerEndpoint updated, ODataServerEndpoint previous, ApiServerModule module)
        {
            // The update event carries only the previous definition, not the whole previous
            // endpoint.
            _eventBusPipe.EnqueueEvent(new ODataEndpointUpdated(ctx, space, updated, previous.Definition, module));
        }

        protected override void FireDeletedEvent(InitiatorContext ctx, IServerSpace space, ODataServerEndpoint endpoint, ApiServerModule module)
        {
            _eventBusPipe.EnqueueEvent(new ODataEndpointDeleted(ctx, space, endpoint, module));
        }

        private ODataServerEndpoint BuildEndpoint(ODataEndpointConfiguration config)
        {
            var routeResult = _customApiRouteParser.Parse(config.Definition.UrlPath, false);
            return new ODataServerEndpoint(config, routeResult);
        }

        /// <summary>
        /// Environment, regular endpoints, space name, compilation result and state are carried
        /// over as they are; only the OData collection is replaced.
        /// </summary>
        private static ApiServerModule RebuildModuleWithODataEndpoints(ApiServerModule existingModule, ODataServerEndpoint[] newEndpoints)
        {
            return new ApiServerModule(
                existingModule.Environment,
                existingModule.Endpoints,
                new ODataEndpointsCollection(newEndpoints),
                existingModule.SpaceName,
                existingModule.MassEndpointCompilationResult,
                existingModule.State);
        }
    }
}
