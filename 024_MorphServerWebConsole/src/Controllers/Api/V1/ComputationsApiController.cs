/*
 * Exposes HTTP endpoints under a space's computations route for reading, listing, starting,
 * cancelling and dismissing computations. Every action takes the space from the injected current
 * context, checks the caller through the authorization service, then works with the in-memory
 * computations collection or the computations management service. Start actions first resolve what
 * to run (a space task, a catalog item, or a catalog item's command), authorize it, turn request
 * parameters into scheduler job parameters, and return the new computation as a DTO. Each DTO is
 * built with the client's ComputationRetryState feature flag, taken from the initiator context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.Server.WebConsole.Validators.VLatest;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// The spaceid route segment is not bound by any action here; each action reads the space from
    /// the injected current context instead.
    /// </summary>
    [Route("api/v1/space/{spaceid}/computations")]
    public class ComputationsApiController : FeatureBaseApiController
    {
        /// <summary>
        /// Injected collaborators: the current context supplies the space and the initiator, the
        /// collection answers lookups and searches, and the management service starts, cancels and
        /// dismisses computations.
        /// </summary>
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly BusinessLogic.Services.IComputationsManagementService _computationsManagementService;
        private readonly BusinessLogic.Services.IComputationsCollection _computationsCollection;
        private readonly ISpaceTasksService _spaceTasksService;

        /// <summary>
        /// Stores the injected services for use by every action; the catalog service is not
        /// injected here but per action through FromServices.
        /// </summary>
        public ComputationsApiController(
            ICurrentContext currentContext, 
            IAuthorizationService authorizationService,
            BusinessLogic.Services.IComputationsManagementService computationsManagementService,
            BusinessLogic.Services.IComputationsCollection computationsCollection,
            ISpaceTasksService spaceTasksService)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _computationsManagementService = computationsManagementService;
            _computationsCollection = computationsCollection;
            _spaceTasksService = spaceTasksService;
        }

        [HttpGet("{computationId}")]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        [ProducesResponseType(typeof(ComputationItemDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetSingleComputation(string computationId, CancellationToken cancellationToken)
        {
            // The computation is looked up by id alone; the space only enters through the
            // authorization resource.
            var space = _currentContext.Space;

            // An unknown id skips authorization entirely and falls through to the 404 at the end.
            if (_computationsCollection.TryGet(computationId, out var comp))
            {
                var authorizationResult = await _authorizationService.AuthorizeAsync(
                    _currentContext.InitiatorContext, 
                    new ComputationItemResource(space, comp), 
                    ComputationItemOperations.ComputationItemGetSingle, 
                    cancellationToken);

                if (!authorizationResult.Succeeded)
                {
                    // Catalog computations get a catalog-specific denial message; every other
                    // computation type gets the generic one.
                    var errMsg = comp.ComputationType == ComputationType.CatalogItem
                        ? "Catalog is disabled or permissions are insufficient"
                        : "Obtaining the specified computation is forbidden.";

                    return AuthorizationChallengeResponse(_currentContext, authorizationResult, errMsg);
                }

                // The client's ComputationRetryState feature flag is passed to the builder, as in
                // every other DTO conversion in this controller.
                var computationsResponseDto = ComputationItemDtoBuilder.ToDto(comp,
                    _currentContext.InitiatorContext.ClientDetails.features.ComputationRetryState);

                return Ok(computationsResponseDto);
            }

            return ErrorResponseBuilder.NotFound("Computation not found.");
        }

        /// <summary>
        /// Same lookup and authorization flow as GetSingleComputation, but authorized with the
        /// extended-info operation and serialized with the extended DTO builder.
        /// </summary>
        [HttpGet("{computationId}/extended")]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        [ProducesResponseType(typeof(ComputationExtendedItemDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetSingleComputationExtendedData(string computationId, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;

            if (_computationsCollection.TryGet(computationId, out var comp))
            {
                var authorizationResult = await _authorizationService.AuthorizeAsync(
                    _currentContext.InitiatorContext, 
                    new ComputationItemResource(space, comp), 
                    ComputationItemOperations.ComputationItemGetExtendedInfo, 
                    cancellationToken);

                if (!authorizationResult.Succeeded)
                {
                    // Unlike the plain read, the denial message here is the catalog one for every
                    // computation type.
                    return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
                }

                var computationsResponseDto = ComputationExtendedItemDtoBuilder.ToDto(comp,
                    _currentContext.InitiatorContext.ClientDetails.features.ComputationRetryState);

                return Ok(computationsResponseDto);
            }

            return ErrorResponseBuilder.NotFound("Computation not found.");
        }

        /// <summary>
        /// Shows to the user tasks recent computations including runs of cataloged workflows using the given task, but hiding ordinary catalog queries.
        /// </summary>
        [HttpGet("list/task/all")]
        [AllowNoLicenceAccess]
        [ProducesResponseType(typeof(ComputationsListResponseDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetTaskComputationsInCurrentSpace(bool hideOthersWorkflows, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;

            // Authorization is checked against the space with the task-listing operation, not
            // against individual computations.
            var authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space), 
                TasksOperations.TasksList,
                cancellationToken);

            if (!authorizationResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Obtaining a list of task computations is forbidden.");
            }

            // Only TaskRun computations of this space match, which keeps plain catalog queries out
            // of the list; the space is matched by Name here, while GetByTaskId uses
            // NameNormalized.
            var filter = new ComputationsSearchFilter().WithSpaceName(space.Name).WithComputationType(ComputationType.TaskRun);

            // When the flag is false, runs started by every user in the space are returned.
            if (hideOthersWorkflows)
            {
                // Adds the caller's user id to the filter, so only the caller's own task runs
                // match.
                filter.WithUserId(_currentContext.InitiatorContext.UserIdentity.UserId);    
            }

            var comps = _computationsCollection.Search(filter);

            // Passes false for the third argument, which GetMyCatalogComputationsInCurrentSpace
            // sets from extendedMode.
            var computationsListResponseDto = ComputationsListResponseDtoBuilder.ToDto(comps,
                _currentContext.InitiatorContext.ClientDetails.features.ComputationRetryState, false);
            return Ok(computationsListResponseDto);

            
        }

        /// <summary>
        /// The guid route constraint means a non-guid taskId does not match this route at all.
        /// </summary>
        [HttpPost("start/task/{taskId:guid}")]
        [EnableCors("RunTasks")]
        [ProducesResponseType(typeof(ComputationItemDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> StartTask(Guid taskId, [FromQuery][MaxLength(80)] string? causalityId = null)
        {
            // Delegates to the body-based action with only TaskId and CausalityId set, so the task
            // starts without parameters and without an upload context id.
            return await StartTaskWithParameters(new TaskStartRequestDto { TaskId = taskId, CausalityId = causalityId });
        }

        [HttpPost("start/task")]
        [EnableCors("RunTasks")]
        [ProducesResponseType(typeof(ComputationItemDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> StartTaskWithParameters([FromBody] TaskStartRequestDto request)
        {
            var space = _currentContext.Space;
            // A missing task throws ApiNotFoundException instead of returning a result; this
            // happens before the try block, so GeneralError does not catch it.
            var job = _spaceTasksService.GetSpaceTaskOption(space, request.TaskId)
                .Match(
                    j => j,
                    () => throw new ApiNotFoundException($"Task with '{request.TaskId}' not found"));

            // The first check decides whether the task may run at all; a failure answers through
            // Challenge with a fixed message rather than AuthorizationChallengeResponse.
            var authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceTaskResource(space, job), 
                SpecificTaskExecutionOperations.TaskExecution);

            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Task execution is disabled.");
            }

            // Starting from an empty list means the service always receives a non-null parameter
            // list.
            var parameters = new List<Scheduler.JobParameter>();

            // A second, separate check decides whether caller-supplied parameters are honoured.
            var withParametersAuthResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceTaskResource(space, job),
                SpecificTaskExecutionOperations.TaskExecutionWithParameters);

            // Parameters are dropped without an error when the caller lacks the with-parameters
            // right. For example, a caller allowed to execute but not to pass parameters who sends
            // two parameters still starts the task, with zero parameters.
            if (withParametersAuthResult.Succeeded && request.TaskParameters != null)
            {
                // Each name/value pair becomes a JobParameter with an empty third argument.
                parameters = request.TaskParameters.Select(x => new Scheduler.JobParameter(x.Name, x.Value, string.Empty)).ToList();

            }

            // Any exception raised while starting is turned into a general error response carrying
            // only the exception message.
            try
            {
                var ctx = _currentContext.InitiatorContext;
                // NoResultValidator.Instance is passed as the result validator, and the raw upload
                // context and causality strings are converted through their FromString factories.
                var comp = await _computationsManagementService.StartTaskAsync(ctx, space, job, parameters, BusinessLogic.Services.ComputationServices.ResultValidators.NoResultValidator.Instance,
                    UploadContextId.FromString(request.UploadContextId),
                    CausalityId.FromString(request.CausalityId));

                var item = ComputationItemDtoBuilder.ToDto(comp, _currentContext.InitiatorContext.ClientDetails.features.ComputationRetryState);

                return Ok(item);
            }
            catch (Exception ex)
            {
                return ErrorResponseBuilder.GeneralError(ex.Message);
            }
        }

        [HttpPost("start/catalog")]
        [EnableCors("RunTasks")]
        [ProducesResponseType(typeof(ComputationItemDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> StartCatalogItemWithParameters(
            [FromBody] CatalogEntityStartRequestDto request, 
            [FromServices]ISpaceCatalogService catalogService, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;

            // CatalogRetrievalOptions.None is enough here because only the entity itself is
            // needed; a null result becomes a 404.
            var entity = await catalogService.GetItem(space, request.CatalogEntityId,
                CatalogRetrievalOptions.None, 
                cancellationToken);

            if (entity == null)
            {
                return ErrorResponseBuilder.NotFound($"Catalog entry with id {request.CatalogEntityId} not found");
            }

            // Authorization has to follow the lookup, because the resource is built from the
            // entity's catalog kind.
            var authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext, 
                new CatalogItemResource(space, entity.GetCatalogEntityKind()), 
                CatalogItemOperations.CatalogItemExecute, cancellationToken);

            if (!authorizationResult.Succeeded)
            {
                var errMsg = "Catalog is disabled or permissions are insufficient";
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, errMsg);
            }

            // A missing CatalogParameters collection yields an empty list, so the start options
            // never hold a null parameter list.
            var jobsParameters = request.CatalogParameters?.Select(x => new Scheduler.JobParameter(x.Name, x.Value, string.Empty)).ToList() 
                                 ?? new List<Scheduler.JobParameter>();

            try
            {
                var ctx = _currentContext.InitiatorContext;
                // A blank or whitespace QueryXml leaves the query null; any other value is wrapped
                // in a CatalogQuery option.
                var query = !string.IsNullOrWhiteSpace(request.QueryXml)
                ? OptionExt.SomeIfNotNull(new CatalogQuery(request.QueryXml))
                : null;

                // Blank upload context ids map to UploadContextId.NotSet instead of going through
                // FromString as in StartTaskWithParameters.
                var uploadContextId = string.IsNullOrWhiteSpace(request.UploadContextId)
                    ? UploadContextId.NotSet
                    : UploadContextId.NewUploadContextId(request.UploadContextId);

                // ComputationToReplace and InputDatasetTicket become present options only when
                // they are not null or whitespace; otherwise they are absent.
                var catalogStartOptions = new CatalogStartOptions.StartItem(entity, 
                    jobsParameters, query,
                    request.ComputationToReplace.SomeIfNotNullOrWhiteSpace(),
                    request.InputDatasetTicket.SomeIfNotNullOrWhiteSpace(),
                    CausalityId.FromString(request.CausalityId),
                    uploadContextId
                );

                // Starts the catalog item under the initiator's context; failures from here on are
                // reported through the catch below.
                var computation = await _computationsManagementService.StartDataCatalogItemAsync(ctx, space, catalogStartOptions);

                var item = ComputationItemDtoBuilder.ToDto(computation, _currentContext.InitiatorContext.ClientDetails.features.ComputationRetryState);

                return Ok(item);
            }
            catch (Exception ex)
            {
                return ErrorResponseBuilder.GeneralError(ex.Message);
            }
        }

        [HttpPost("start/catalog-command")]
        [EnableCors("RunTasks")]
        [ProducesResponseType(typeof(ComputationItemDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> StartCatalogCommandWithParameters(
            [FromBody] CatalogEntityStartRequestDto request, 
            [FromServices] ISpaceCatalogService catalogService, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;

            // The request is validated before any catalog read, so malformed requests get
            // BadArguments without touching the catalog service.
            var validator = new CatalogItemCommandValidator();
            validator.ValidateRun(space, request);

            if (!validator.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(validator.Errors);
            }

            // Loads the item with ItemWithMetadata, unlike start/catalog, which uses None; the
            // command lookup below reads entity.Commands from this item.
            var entity = await catalogService.GetItem(space, request.CatalogEntityId, CatalogRetrievalOptions.ItemWithMetadata, cancellationToken);

            if (entity == null)
            {
                return ErrorResponseBuilder.NotFound($"Catalog entry with id {request.CatalogEntityId} not found");
            }

            // A null Commands collection and a collection without a matching id both leave command
            // null and lead to the 404 below.
            var command = entity.Commands?
                              .FirstOrDefault(c => c.Id == request.CatalogCommandId);
            if (command == null)
            {
                return ErrorResponseBuilder.NotFound($"Catalog entry {entity.DisplayName} has no command with id {request.CatalogCommandId}");
            }

            // As in StartCatalogItemWithParameters, authorization depends on the entity's kind and
            // therefore comes after the lookups.
            var authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext, 
                new CatalogItemResource(space, entity.GetCatalogEntityKind()), 
                CatalogItemOperations.CatalogItemExecute, cancellationToken);

            if (!authorizationResult.Succeeded)
            {
                var errMsg = "Catalog is disabled or permissions are insufficient";
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, errMsg);
            }

            // Parameter mapping matches StartCatalogItemWithParameters: absent parameters become
            // an empty list.
            var jobsParameters = request.CatalogParameters?
                .Select(x => new Scheduler.JobParameter(x.Name, x.Value, string.Empty))
                .ToList() ?? new List<Scheduler.JobParameter>();

            try
            {
                var ctx = _currentContext.InitiatorContext;
                var query = !string.IsNullOrWhiteSpace(request.QueryXml)
                    ? OptionExt.SomeIfNotNull(new CatalogQuery(request.QueryXml))
                    : null;

                var uploadContextId = string.IsNullOrWhiteSpace(request.UploadContextId)
                    ? UploadContextId.NotSet
                    : UploadContextId.NewUploadContextId(request.UploadContextId);

                // RunCommand carries both the entity and the resolved command, along with the same
                // query, replacement, ticket, causality and upload settings as StartItem.
                var catalogStartOptions = new CatalogStartOptions.RunCommand(
                    jobsParameters, query, request.ComputationToReplace.SomeIfNotNullOrWhiteSpace(),
                    request.InputDatasetTicket.SomeIfNotNullOrWhiteSpace(),
                    entity, command,
                    CausalityId.FromString(request.CausalityId), uploadContextId
                );

                // Starts the command through the management service's catalog-command path, which
                // is separate from StartDataCatalogItemAsync.
                var computation = await _computationsManagementService.StartDataCatalogCommandAsync(ctx,
                    space, catalogStartOptions);

                var item = ComputationItemDtoBuilder.ToDto(computation, _currentContext.InitiatorContext.ClientDetails.features.ComputationRetryState);

                return Ok(item);
            }
            catch (Exception ex)
            {
                return ErrorResponseBuilder.GeneralError(ex.Message);
            }
        }

        [HttpDelete("{computationId}")]
        [EnableCors("RunTasks")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        public async Task<IActionResult> CancelOrDismissComputation(string computationId)
        {
            var space = _currentContext.Space;
            
            // An unknown id skips both authorization and the service call, and still answers 204.
            if (_computationsCollection.TryGet(computationId, out var comp))
            {
                var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, 
                    new ComputationItemResource(space, comp), 
                    ComputationItemOperations.ComputationItemCancellation);

                if (!authorizationResult.Succeeded)
                {
                    // Catalog computations get the catalog denial message; all other types get
                    // "Unable to cancel computation".
                    if (comp.ComputationType == ComputationType.CatalogItem)
                    {
                        var errMsg = comp.ComputationType == ComputationType.CatalogItem
                            ? "Catalog is disabled or permissions are insufficient"
                            : "Unable to cancel computation";
                        return AuthorizationChallengeResponse(_currentContext, authorizationResult, errMsg);
                    }
                    
                    return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Unable to cancel computation");
                }

                // The service receives the route's computationId string, not the resolved
                // computation object.
                await _computationsManagementService
                    .CancelOrDismissComputationAsync(_currentContext.InitiatorContext, _currentContext.Space, computationId);    
            }

            return NoContent();
        }


        [HttpGet("list/task/{taskId:guid}")]
        [ProducesResponseType(typeof(ComputationsListResponseDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetByTaskId(Guid taskId)
        {
            var space = _currentContext.Space;
            // Listing by task is authorized with the TasksRun operation on the space.
            var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), 
                TasksOperations.TasksRun);

            if (!authorizationResult.Succeeded)
            {
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Listing a task computations is forbidden.");
            }

            // Matches computations whose run session source is a regular run of this task id,
            // within the space matched by its normalized name.
            var filter = new ComputationsSearchFilter()
                .WithSpaceName(space.NameNormalized)
                .WithRunSessionSource(RunSessionSourceType.NewRegularTask(taskId));
            
            var comps = _computationsCollection.Search(filter);

            // Passes false for the third argument, the same as the task list above.
            var computationsListResponseDto = ComputationsListResponseDtoBuilder.ToDto(comps,
                _currentContext.InitiatorContext.ClientDetails.features.ComputationRetryState, false);
            return Ok(computationsListResponseDto);
        }

        [HttpGet("list/catalog/my")]
        [AllowNoLicenceAccess]
        [ProducesResponseType(typeof(ComputationsListResponseDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetMyCatalogComputationsInCurrentSpace([FromQuery]bool extendedMode = false)
        {
            var space = _currentContext.Space;

            // Authorized with the catalog-items listing operation on the space.
            var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, 
                new SpaceResource(space), 
                CatalogOperations.CatalogItemsList);

            if (!authorizationResult.Succeeded)
            {
                var errMsg = "Catalog is disabled or permissions are insufficient";
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, errMsg);
            }

            // Only the caller's own catalog computations in this space match.
            var filter = new ComputationsSearchFilter()
                .WithSpaceName(space.Name)
                .WithComputationType(ComputationType.CatalogItem)
                .WithUserId(_currentContext.InitiatorContext.UserIdentity.UserId);

            var comps = _computationsCollection.Search(filter);

            // extendedMode is forwarded as the builder's third argument, which the other list
            // actions fix to false.
            var computationsListResponseDto = ComputationsListResponseDtoBuilder.ToDto(comps,
                _currentContext.InitiatorContext.ClientDetails.features.ComputationRetryState, extendedMode);
            return Ok(computationsListResponseDto);
        }

        [HttpPost("dismiss/catalog/my")]
        [ProducesResponseType(typeof(DismissAllMyCatalogComputationsResponseDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> DismissAllMyCatalogComputations()
        {
            var space = _currentContext.Space;

            // Uses the same listing operation as the catalog list; each computation is also
            // checked individually below.
            var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, 
                new SpaceResource(space), 
                CatalogOperations.CatalogItemsList);

            if (!authorizationResult.Succeeded)
            {
                var errMsg = "Catalog is disabled or permissions are insufficient";
                return AuthorizationChallengeResponse(_currentContext, authorizationResult, errMsg);
            }

            // Only the caller's catalog computations that the search reports as not running are
            // candidates for dismissal.
            var filter = new ComputationsSearchFilter()
                .WithSpaceName(space.Name)
                .WithComputationType(ComputationType.CatalogItem)
                .WithIsRunning(false)
                .WithUserId(_currentContext.InitiatorContext.UserIdentity.UserId);

            var comps = _computationsCollection.Search(filter);

            var affectedComputations = new List<string>();

            foreach (var computation in comps)
            {
                // Each computation is authorized on its own with the cancellation operation, as
                // the DELETE action does.
                var result = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                    new ComputationItemResource(space, computation), ComputationItemOperations.ComputationItemCancellation);

                // Computations that fail authorization are skipped without an error. For example,
                // with three candidates and one denied, two are dismissed and the response lists
                // two ids.
                if (result.Succeeded)
                {
                    // Calls run one after another with no try block, so an exception stops the
                    // loop and the remaining candidates are not processed.
                    await _computationsManagementService
                        .CancelOrDismissComputationAsync(_currentContext.InitiatorContext, _currentContext.Space, computation.ComputationId);
                    affectedComputations.Add(computation.ComputationId);
                }
            }

            // The response holds only the ids actually dismissed; when nothing matches, it holds
            // an empty array with status 200.
            var dto = new DismissAllMyCatalogComputationsResponseDto(affectedComputations.ToArray());
            return Ok(dto);
        }
    }
}
