/*
 * Serves HTTP endpoints for one space's metric catalog entries: listing metric keys, creating,
 * previewing, updating and patching metric metadata, and reading, setting and incrementing metric
 * values. Every action follows the same order. It reads the current space from the injected
 * context and authorizes the initiator for a specific operation. If authorization fails it returns
 * a challenge response; otherwise it calls the metric or catalog service inside a try block and
 * maps the result to a DTO. Constraint failures on write actions become a display-name field
 * error, and any other exception becomes a metrics error prefixed with an action-specific
 * preamble.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts.MutableStates;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.Catalog;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using IAuthorizationService = Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces.IAuthorizationService;
using IncrementMetricValueDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.IncrementMetricValueDto;
using SetMetricValueDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.SetMetricValueDto;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Metric management API for the space entity catalog.
    /// </summary>
    [Route("api/v1/space/{spaceid}/metrics")]
    [TrackRecentSection(TrackedFeature.DataMetrics)]
    public class SpaceMetricsApiController : FeatureBaseApiController
    {
        /// <summary>
        /// Called first by every action; no service call runs until this check has succeeded.
        /// </summary>
        private readonly IAuthorizationService _authorizationService;
        /// <summary>
        /// Used only by the patch action, to load the stored entity that the patch document is
        /// applied to.
        /// </summary>
        private readonly ISpaceCatalogService _catalogService;
        /// <summary>
        /// Supplies the space each action works on and the initiator context used for authorization
        /// and passed on to the service requests.
        /// </summary>
        private readonly ICurrentContext _currentContext;
        /// <summary>
        /// Does the actual work for listing, create, preview, update, patch and value operations;
        /// the controller only authorizes, validates and maps DTOs around these calls.
        /// </summary>
        private readonly ISpaceCatalogMetricService _metricService;

        //-----------------------------------------------------------------------------------------
        // constructors
        //-----------------------------------------------------------------------------------------
        public SpaceMetricsApiController(IAuthorizationService authorizationService,
            ISpaceCatalogService catalogService, ICurrentContext currentContext,
            ISpaceCatalogMetricService metricService)
        {
            // The constructor only stores the injected services; it does no work of its own.
            _authorizationService = authorizationService;
            _catalogService = catalogService;
            _currentContext = currentContext;
            _metricService = metricService;
        }


        //-----------------------------------------------------------------------------------------
        // Read actions.
        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// List existing metric ids.
        /// </summary>
        /// <param name="token">A cancellation token to cancel the API operation.</param>
        /// <param name="startsWith">String prefix metric ids must start with.</param>
        /// <param name="offset">Start taking metric ids from this zero-based offset.</param>
        /// <param name="limit">Total amount of metric ids to take.</param>
        [HttpGet("listKeys")]
        public async Task<IActionResult> GetListAsync(CancellationToken token,
            [FromQuery] string startsWith = "", [FromQuery] int offset = 0, [FromQuery] int limit = 100)
        {
            // The space is read once per request, and the same instance is used for both the
            // authorization resource and the service call.
            IServerSpace space = _currentContext.Space;

            // validate input
            if (limit < 1)
            {
                // The limit is checked before authorization, so a caller without rights who sends
                // limit=0 gets a bad-arguments response, not a challenge. Offset and the prefix
                // are passed through unchecked.
                return ErrorResponseBuilder.BadArguments(new FieldError("limit",
                    "Limit should be greater than 0", FieldErrorType.Validation));
            }

            // authorize user for listing metrics
            AuthorizationResult authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsList,
                token);

            // Listing is authorized against the whole space with the list operation, while the
            // item and value actions authorize against the metric entity kind.
            if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult,
                    "Catalog is disabled or permissions are insufficient");

            try
            {
                // take one item more than requested to detect if the request has returned all results.
                List<SharedMemoryListRecord> keys = await _metricService.ListKeys(space, startsWith, offset, limit + 1, token);
                // The builder receives the requested limit, not the fetched count. With limit=100
                // the service is asked for up to 101 keys, and the builder can compare the result
                // against 100 to tell whether more keys remain.
                return Ok(MetricsDtoBuilder.ToKeylistDto(keys, limit));
            }
            catch (Exception e)
            {
                // Every failure here, cancellation included since it is also an Exception,
                // produces a metrics error such as "Get list failed. <exception message>".
                return BuildErrorResponse("Get list failed", e);
            }
        }

        //-----------------------------------------------------------------------------------------
        // Write actions
        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// Create a new metric entry in the space data catalog.
        /// </summary>
        [HttpPost("item")]
        public async Task<IActionResult> CreateItemAsync([FromBody] MetricsDto dto, CancellationToken token)
        {
            // Unlike the listing action, the authorization calls from here on pass no cancellation
            // token.
            IServerSpace space = _currentContext.Space;

            // authorize user for creating metrics
            AuthorizationResult authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext, new CatalogItemResource(space,
                    CatalogItemHelper.GetCatalogEntityKind(
                        CatalogEntityType.Metric)), CatalogItemOperations.CatalogItemCreate);
            // Creation needs the create operation on the metric entity kind, not on a specific
            // item, because the item does not exist yet.
            if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult,
                    "Catalog is disabled or permissions are insufficient");

            try
            {
                // The request combines the body with a user name derived from the identity and the
                // remote IP address, plus the initiator context. Unlike update and patch, no
                // explicit model validation runs first.
                CreateMetricEntityRequest request = MetricsDtoBuilder.ToCreateMetricRequest(
                    dto, IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress),
                    _currentContext.InitiatorContext);
                // The service returns the stored catalog entity, which is mapped with the general
                // catalog DTO builder rather than a metric-specific one.
                CatalogEntity catalogEntity = await _metricService.CreateMetricEntity(space, request, token);
                return Ok(CatalogDtoBuilder.ToDto(catalogEntity));
            }
            catch (ConstraintException cE)
            {
                // Any constraint violation is reported against the DisplayName field, whatever
                // constraint actually failed; the exception message becomes the field error text.
                return BuildCreateMetricErrorResponse(nameof(MetricsDto.DisplayName), cE);
            }
            catch (Exception e)
            {
                // Other failures produce "Writing data catalog metrics entry failed. <exception
                // message>".
                return BuildErrorResponse(
                    "Writing data catalog metrics entry failed", e);
            }
        }
        
        /// <summary>
        /// Computes a metric content based on the given parameters, but does not persist the metric.
        /// </summary>
        /// <remarks>
        /// This API is used to preview the computation result before the creation step.
        /// </remarks>
        [HttpPost("previewItem")]
        public async Task<IActionResult> PreviewItemAsync([FromBody] CatalogEntityDto entityTemplate, CancellationToken token)
        {
            // Preview needs the same permission as creation, because it computes what a created
            // metric would produce.
            IServerSpace space = _currentContext.Space;

            // authorize user for creating metrics
            AuthorizationResult authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext, new CatalogItemResource(space,
                    CatalogItemHelper.GetCatalogEntityKind(
                        CatalogEntityType.Metric)), CatalogItemOperations.CatalogItemCreate);
            // A failed check takes the same path as create, including the catalog-disabled
            // short-circuit in the overridden challenge method.
            if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult,
                    "Catalog is disabled or permissions are insufficient");

            try
            {
                // The template DTO is converted to a domain entity only to feed the computation;
                // nothing is stored.
                CatalogEntity entity = CatalogDtoBuilder.FromDto(entityTemplate);
                // The result is a computed metric rather than a catalog entity, so it is mapped
                // with the computed-metric builder, the same one the value endpoints use.
                CatalogEntityComputedMetric computed = await _metricService.PreviewMetricEntity(space, entity, token);
                return Ok(CatalogDtoBuilder.ToComputedMetricDto(computed));
            }
            catch (ConstraintException cE)
            {
                // Constraint violations found during preview are reported on the display name,
                // just as they are for create.
                return BuildCreateMetricErrorResponse(nameof(MetricsDto.DisplayName), cE);
            }
            catch (Exception e)
            {
                // The preamble differs from the write actions, so clients can tell a failed
                // preview from a failed save.
                return BuildErrorResponse(
                    "Previewing data catalog metrics entry failed", e);
            }
        }

        /// <summary>
        /// Update metric metadata, but not its computation logic or runtime data sources.
        /// </summary>
        /// <param name="id">Metric identifier.</param>
        /// <param name="dto">Metric update contents.</param>
        /// <param name="token">A cancellation token to cancel the API operation.</param>
        [HttpPut("item/{id:guid}")]
        public async Task<IActionResult> UpdateItemAsync(Guid id, [FromBody] UpdateMetricsDto dto,
            CancellationToken token)
        {
            // Update and patch both require the update operation on the metric kind, while value
            // reads and writes require execute.
            IServerSpace space = _currentContext.Space;

            // authorize user for updating metrics
            AuthorizationResult authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext, new CatalogItemResource(space,
                    CatalogItemHelper.GetCatalogEntityKind(
                        CatalogEntityType.Metric)), CatalogItemOperations.CatalogItemUpdate);
            // The challenge runs before the body is validated, so an unauthorized caller never
            // sees validation errors.
            if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult,
                    "Catalog is disabled or permissions are insufficient");

            // modify catalog entry
            try
            {
                // validate body
                TryValidateModel(dto);
                // TryValidateModel adds attribute validation errors to ModelState and its return
                // value is ignored; this IsValid check is what stops the request. Because
                // validation sits inside the try block, exceptions it throws become metrics
                // errors.
                if (!ModelState.IsValid)
                {
                    // The whole ModelState is returned, so every invalid field is reported in one
                    // response.
                    return ErrorResponseBuilder.BadArguments(ModelState);
                }

                // The metric id comes from the route segment, which the guid constraint has
                // already checked, not from the body.
                UpdateMetricEntityRequest request = MetricsDtoBuilder.ToUpdateMetricRequest(id, dto,
                    IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress),
                    _currentContext.InitiatorContext);
                // The service returns the updated entity, and that is what the response carries.
                CatalogEntity catalogEntity = await _metricService.UpdateMetricEntity(space, request, token);
                return Ok(CatalogDtoBuilder.ToDto(catalogEntity));
            }
            catch (ConstraintException cE)
            {
                // As with create, a constraint violation is reported on the display name field.
                return BuildCreateMetricErrorResponse(nameof(MetricsDto.DisplayName), cE);
            }
            catch (Exception e)
            {
                // Any other update failure shares its message with create, so the preamble alone
                // does not say which write action failed.
                return BuildErrorResponse(
                    "Writing data catalog metrics entry failed", e);
            }
        }

        /// <summary>
        /// Patch metric metadata, but not its computation logic or runtime data sources.
        /// </summary>
        /// <param name="id">Metric identifier.</param>
        /// <param name="patchDoc">JSON patch document for revision.</param>
        /// <param name="token">A cancellation token to cancel the API operation.</param>
        [HttpPatch("item/{id:guid}")]
        public async Task<IActionResult> PatchItemAsync(Guid id,
            [FromBody] JsonPatchDocument<UpdateMetricsDto> patchDoc,
            CancellationToken token)
        {
            // Patching follows a read, modify, validate, save sequence. The current entity must be
            // loaded first, because the JSON patch is applied to a complete DTO.
            IServerSpace space = _currentContext.Space;

            // authorize user for updating metrics
            AuthorizationResult authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext, new CatalogItemResource(space,
                    CatalogItemHelper.GetCatalogEntityKind(
                        CatalogEntityType.Metric)), CatalogItemOperations.CatalogItemUpdate);
            // The check happens before the entity is loaded, so an unauthorized caller learns
            // nothing about whether the id exists.
            if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult,
                    "Catalog is disabled or permissions are insufficient");

            // modify catalog entry
            try
            {
                // apply patch
                CatalogEntity catalogEntity = await _catalogService.GetItem(space, id, CatalogRetrievalOptions.None, token);
                // Catalog ids can belong to other entity types. A non-metric id is refused with an
                // Id field error instead of being patched as if it were a metric.
                if (catalogEntity.Type != CatalogEntityType.Metric)
                {
                    ModelState.AddModelError("Id", "Entity is not a metric");
                    return ErrorResponseBuilder.BadArguments(ModelState);
                }
                
                // The DTO is seeded from the stored entity so that fields the patch does not touch
                // keep their current values. For example, a patch that replaces only the display
                // name leaves every other metadata field unchanged.
                UpdateMetricsDto dto = MetricsDtoBuilder.ToUpdateMetricDto(catalogEntity);
                // Passing ModelState makes ApplyTo record patch errors, such as a path that does
                // not exist on the DTO, as model errors instead of throwing. The IsValid check
                // below catches them.
                patchDoc.ApplyTo(dto, ModelState);

                // validate changes
                TryValidateModel(dto);
                // At this point ModelState holds both patch-application errors and attribute
                // validation errors for the patched DTO.
                if (!ModelState.IsValid)
                {
                    return ErrorResponseBuilder.BadArguments(ModelState);
                }

                // save result
                PatchMetricEntityRequest request =
                    MetricsDtoBuilder.ToPatchMetricRequest(catalogEntity, dto,
                        IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress),
                        _currentContext.InitiatorContext);
                // The request carries both the loaded entity and the patched DTO, so the service
                // receives the original state alongside the changes.
                CatalogEntity result = await _metricService.PatchMetricEntity(space, request, token);
                return Ok(CatalogDtoBuilder.ToDto(result));
            }
            catch (ConstraintException cE)
            {
                // Constraint violations found while saving the patch are reported on the display
                // name, as for create and update.
                return BuildCreateMetricErrorResponse(nameof(MetricsDto.DisplayName), cE);
            }
            catch (Exception e)
            {
                // A failure during the lookup, the patch or the save all end up here with the same
                // message.
                return BuildErrorResponse(
                    "Writing data catalog metrics entry failed", e);
            }
        }


        /// <summary>
        /// Set metric value in the shared memory database.
        /// </summary>
        /// <param name="valueDto">The dto with the metric ID and new value.</param>
        /// <param name="token">Cancellation token.</param>
        [HttpPut("value")]
        public async Task<IActionResult> SetMetricValueAsync([FromBody] SetMetricValueDto valueDto, CancellationToken token)
        {
            // Value changes require the execute operation rather than update, so permission to set
            // values is separate from permission to edit metadata.
            IServerSpace space = _currentContext.Space;

            // authorize user for updating metrics
            AuthorizationResult authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext, new CatalogItemResource(space,
                    CatalogItemHelper.GetCatalogEntityKind(
                        CatalogEntityType.Metric)), CatalogItemOperations.CatalogItemExecute);
            // The challenge path is the same as for the metadata actions.
            if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult,
                    "Catalog is disabled or permissions are insufficient");

            // change metric
            try
            {
                // The item id and the new value both come from the body. A null body throws inside
                // the try block and is returned as a metrics error.
                CatalogEntityComputedMetric computedMetric = await _metricService.SetMetricValue(space, valueDto.ItemId,
                    valueDto.Value,
                    _currentContext.InitiatorContext, token);
                // The response is the computed metric after the change, not the catalog entity.
                return Ok(CatalogDtoBuilder.ToComputedMetricDto(computedMetric));
            }
            catch (Exception e)
            {
                // Value writes have no ConstraintException branch, so every failure is reported as
                // a metrics error.
                return BuildErrorResponse("Writing metric value failed", e);
            }
        }

        /// <summary>
        /// Get the current value of a metric.
        /// </summary>
        /// <param name="id">The identifier of the metric.</param>
        /// <param name="token">Cancellation token.</param>
        [HttpGet("value")]
        public async Task<IActionResult> GetMetricValueAsync(Guid id, CancellationToken token)
        {
            // The route has no id placeholder, so the id is bound from the query string.
            IServerSpace space = _currentContext.Space;

            // authorize user for reading metrics
            AuthorizationResult authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext, new CatalogItemResource(space,
                    CatalogItemHelper.GetCatalogEntityKind(
                        CatalogEntityType.Metric)), CatalogItemOperations.CatalogItemExecute);
            // Reading a value needs execute permission, the same as setting or incrementing it.
            if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult,
                    "Catalog is disabled or permissions are insufficient");

            // read metric
            try
            {
                // The service returns the computed metric, which includes its current value.
                CatalogEntityComputedMetric computedMetric = await _metricService.GetMetricValue(space, id, token);
                return Ok(CatalogDtoBuilder.ToComputedMetricDto(computedMetric));
            }
            catch (Exception e)
            {
                // Every failure, including an unknown id, produces "Reading metric value failed.
                // <exception message>".
                return BuildErrorResponse("Reading metric value failed", e);
            }
        }

        /// <summary>
        /// Increments a metric by the provided value.
        /// </summary>
        /// <param name="valueDto">Item id and increment value.</param>
        /// <param name="token">Cancellation token.</param>
        [HttpPost("incrementValue")]
        public async Task<IActionResult> IncrementMetricValueAsync([FromBody] IncrementMetricValueDto valueDto,
            CancellationToken token)
        {
            // Incrementing uses the same space lookup and execute permission as setting a value.
            IServerSpace space = _currentContext.Space;

            // authorize user for updating metrics
            AuthorizationResult authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext, new CatalogItemResource(space,
                    CatalogItemHelper.GetCatalogEntityKind(
                        CatalogEntityType.Metric)), CatalogItemOperations.CatalogItemExecute);
            // A failed check returns the challenge before the body is touched.
            if (!authorizationResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, authorizationResult,
                    "Catalog is disabled or permissions are insufficient");

            // change metric
            try
            {
                // The increment amount is passed to the service, which applies it to the stored
                // value and returns the resulting computed metric.
                CatalogEntityComputedMetric computedMetric = await _metricService.IncrementMetricValue(space,
                    valueDto.ItemId,
                    valueDto.Value,
                    _currentContext.InitiatorContext, token);
                // The caller gets back the metric after the increment, so no separate read is
                // needed to learn the new value.
                return Ok(CatalogDtoBuilder.ToComputedMetricDto(computedMetric));
            }
            catch (Exception e)
            {
                // As with setting, every failure becomes a metrics error with this preamble.
                return BuildErrorResponse("Incrementing metric value failed", e);
            }
        }

        //-----------------------------------------------------------------------------------------
        // protected method and function section
        //-----------------------------------------------------------------------------------------
        /// <inheritdoc />
        protected override IActionResult AuthorizationChallengeResponse(ICurrentContext currentContext,
            AuthorizationResult authorizationResult, string defaultForbiddenMessage)
        {
            // A disabled data catalog takes precedence over the authorization outcome: the caller
            // gets a fixed "Catalog is disabled." forbidden response whatever the reason for the
            // failure.
            if (!currentContext.Space.SpaceFeatures.DataCatalog.IsEnabled)
                return ErrorResponseBuilder.Forbidden("Catalog is disabled.");
            // With the catalog enabled, the base class builds the response and receives the
            // default message each action passed in.
            return base.AuthorizationChallengeResponse(currentContext, authorizationResult, defaultForbiddenMessage);
        }

        //-----------------------------------------------------------------------------------------
        // internal and private method and function section
        //-----------------------------------------------------------------------------------------
        internal IActionResult BuildErrorResponse(string preamble, Exception error)
        {
            // A null or empty preamble leaves the exception message alone. Otherwise the two are
            // joined, for example "Reading metric value failed" and "Not found" give "Reading
            // metric value failed. Not found". Every caller here passes a non-empty preamble.
            return ErrorResponseBuilder.MetricsError((string.IsNullOrEmpty(preamble)
                ? error.Message
                : $"{preamble}. {error.Message}"));
        }

        /// <summary>
        /// Turns a constraint failure into a single validation field error; every caller passes the
        /// DisplayName field name.
        /// </summary>
        private IActionResult BuildCreateMetricErrorResponse(string fieldName, ConstraintException constraintException)
        {
            // The exception message is used unchanged as the field error text.
            return ErrorResponseBuilder.BadArguments(new FieldError(fieldName, constraintException.Message,
                FieldErrorType.Validation));
        }
    }
}
