/*
 * Serves journal records: a single record's details plus four admin-only, paged listings of
 * finished workflow runs and user actions. The details action polls the journal service for up to
 * about eleven seconds, because the record may not exist yet. It then authorizes the caller
 * against that record and shapes the response by event name. Each listing action builds a query
 * from a filter, a page size, an optional continuation token and a direction, then runs it through
 * a fetcher over the same journal service. The GET listings pass null as the filter, and the POST
 * listings map the optional request body instead.
 */
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.Dto.V1.Journal.Filters;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Provides API for viewing journal; filtering; and paging journal records.
    /// </summary>
    [Route("api/v1/journal")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class JournalApiController : BaseApiController
    {
        /// <summary>
        /// Shared by the details lookup and by every fetcher that the listing actions create.
        /// </summary>
        private readonly IActionsJournalService _actionsJournalService;
        private readonly IAuthorizationService _authorizationService;

        /// <summary />
        public JournalApiController(IActionsJournalService actionsJournalService, IAuthorizationService authorizationService)
        {
            _actionsJournalService = actionsJournalService;
            _authorizationService = authorizationService;
        }

        /// <summary>
        /// For workflow completion event return event detail and URI for getting input and output documents data.
        /// </summary>
        /// <remarks>
        /// For other event types return event detail.
        /// </remarks>
        [AllowNoLicenceAccess]
        [ServiceFilter(typeof(RequireSpaceContextAttribute))]
        [HttpGet("details/{id}")]
        public async Task<IActionResult> GetFinishedRunDetails([FromRoute(Name = "id")] string idRaw, CancellationToken cancellationToken, [FromServices] ICurrentInitiatorContext currentInitiatorContext)
        {
            // A non-numeric id produces a 404.
            if (!long.TryParse(idRaw, out var id))
            {
                return ErrorResponseBuilder.NotFound("Event not found");
            }
            // Starting from None makes the loop query at least once unless cancellation was
            // already requested.
            var record = Microsoft.FSharp.Core.FSharpOption<FSLogic.Models.JournalEventFullRecord>.None;
            var startRequest = DateTime.UtcNow;

            // pause if workflow does not exist yet
            while (!cancellationToken.IsCancellationRequested && record.IsNone() && DateTime.UtcNow - startRequest < TimeSpan.FromSeconds(11))
            {
                record = await _actionsJournalService.GetEventByIdAsync(id, cancellationToken);

                if (record.IsNone())
                {
                    // The delay observes the request token, so cancellation during a pause throws
                    // out of the action instead of returning 404.
                    await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
                }
            }

            if (record.IsNone())
            {
                return ErrorResponseBuilder.NotFound("Event not found");
            }

            // Authorization runs against the found record and only after it exists, so a caller
            // without access to an existing id gets a challenge rather than 404.
            var resourceAndRequirement = new JournalEntityResource(record.Value, this._authorizationService);
            var authResult = await this._authorizationService.AuthorizeAsync(currentInitiatorContext.InitiatorContext, resourceAndRequirement, JournalOperations.RetrieveJournalListRequirements, cancellationToken);
            if (!authResult.Succeeded)
            {
                return Challenge(currentInitiatorContext, "Obtaining the specified journal entity is forbidden.");
            }

            // Only the "computation.finished" event name gets the workflow-details shape; every
            // other event uses the user-action item shape.
            if (record.Value.EventMetadata.EventName == "computation.finished")
            {
                var dto = FinishedWorkflowDetailsDtoBuilder.ToDto(record.Value);
                return Ok(dto);
            }

            var userActionDto = JournalUserActionsItemDtoBuilder.ToDto(record.Value);
            return Ok(userActionDto);
        }

        /// <summary>
        /// Gets all finished runs that match the parameters from <paramref name="continuationToken"/>
        /// </summary>
        [AuthorizeAccessRoles(Policy = "AdminAccess")]
        [HttpGet("workflows/all/{direction}/{continuationToken?}")]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> GetFinishedRuns(CancellationToken cancellationToken, [FromRoute] string continuationToken, [FromRoute] NavigationDirectionDto direction = NavigationDirectionDto.Forward, [FromQuery] ushort maxItems = 50)
        {
            // The filter, page size, continuation token and direction are all set on the builder
            // before Build produces the query. maxItems is a ushort defaulting to 50, and a
            // missing token segment binds as null.
            var builder = new WorkflowsJournalQueryBuilder();
            builder.WithFilter(JournalFiltersMapper.MapFinishedWorkflowsFilter(null)).WithMaxItems(maxItems).WithContinuationToken(continuationToken).WithDirection(direction);

            var preparedQuery = builder.Build();
            // A new fetcher is created per request over the injected journal service.
            var fetcher = new WorkflowsJournalRecordsFetcher(_actionsJournalService);
            var data = await fetcher.FetchData(preparedQuery, cancellationToken);

            return Ok(data);
        }

        /// <summary>
        /// Gets all finished runs that match the parameters from <paramref name="continuationToken"/>
        /// </summary>
        [AuthorizeAccessRoles(Policy = "AdminAccess")]
        [HttpPost("workflows/filter/{direction}/{continuationToken?}")]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> FilterFinishedRuns(CancellationToken cancellationToken, [FromBody] FinishedWorkflowsFilterSetDto? requestDto, [FromRoute] string continuationToken, [FromRoute] NavigationDirectionDto direction = NavigationDirectionDto.Forward, [FromQuery] ushort maxItems = 50)
        {
            var builder = new WorkflowsJournalQueryBuilder();
            // The body is nullable, so a POST without a body reaches the mapper with null, the
            // same value the GET variant passes.
            builder.WithFilter(JournalFiltersMapper.MapFinishedWorkflowsFilter(requestDto)).WithMaxItems(maxItems).WithContinuationToken(continuationToken).WithDirection(direction);

            var preparedQuery = builder.Build();
            var fetcher = new WorkflowsJournalRecordsFetcher(_actionsJournalService);
            var data = await fetcher.FetchData(preparedQuery, cancellationToken);

            return Ok(data);
        }

        /// <summary>
        /// Gets user actions that match the parameters from <paramref name="continuationToken"/>
        /// </summary>
        [AuthorizeAccessRoles(Policy = "AdminAccess")]
        [HttpGet("user-actions/all/{direction}/{continuationToken?}")]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> GetUserActions(CancellationToken cancellationToken, [FromRoute] string continuationToken, [FromRoute] NavigationDirectionDto direction = NavigationDirectionDto.Forward, [FromQuery] ushort maxItems = 50)
        {
            // The user-action listings follow the workflow pattern but use their own builder,
            // filter mapper and fetcher types.
            var builder = new UserActionsJournalQueryBuilder();
            builder.WithFilter(JournalFiltersMapper.MapUserActionsFilter(null)).WithMaxItems(maxItems).WithContinuationToken(continuationToken).WithDirection(direction);

            var preparedQuery = builder.Build();
            var fetcher = new UserActionsJournalRecordsFetcher(_actionsJournalService);
            var data = await fetcher.FetchData(preparedQuery, cancellationToken);
            return Ok(data);
        }

        /// <summary>
        /// Gets user actions that match the parameters from <paramref name="continuationToken"/>
        /// </summary>
        [AuthorizeAccessRoles(Policy = "AdminAccess")]
        [HttpPost("user-actions/filter/{direction}/{continuationToken?}")]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> FilterUserActions(CancellationToken cancellationToken, [FromBody] UserActionsFilterSetDto? requestDto, [FromRoute] string continuationToken, [FromRoute] NavigationDirectionDto direction = NavigationDirectionDto.Forward, [FromQuery] ushort maxItems = 50)
        {
            var builder = new UserActionsJournalQueryBuilder();
            // The optional body filter is mapped exactly as in FilterFinishedRuns, but through the
            // user-actions mapper.
            builder.WithFilter(JournalFiltersMapper.MapUserActionsFilter(requestDto)).WithMaxItems(maxItems).WithContinuationToken(continuationToken).WithDirection(direction);

            var preparedQuery = builder.Build();
            var fetcher = new UserActionsJournalRecordsFetcher(_actionsJournalService);
            var data = await fetcher.FetchData(preparedQuery, cancellationToken);

            return Ok(data);
        }
    }
}
