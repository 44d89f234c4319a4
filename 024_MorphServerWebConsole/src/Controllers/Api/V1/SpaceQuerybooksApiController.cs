/*
 * Exposes the querybooks of one space over HTTP: listing, reading, creating, renaming, saving
 * queries, cloning, running SQL and deleting, plus a list of SQL connector names. Each action
 * first asks the authorization service whether the initiator may perform a given operation on the
 * current space, and returns a Challenge before doing any work if not. Allowed requests go to the
 * querybook service or to the credential capsule projection service, and the results are turned
 * into DTOs by the builder classes. Both the space and the initiator come from the shared
 * ICurrentContext. Exceptions are caught per action and go through BuildErrorResponse, which turns
 * them into HTTP errors.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Querybooks;
using Morph.Server.BusinessLogic.Capsules;
using Morph.Server.BusinessLogic.Services.Querybooks;
using Morph.Server.Dto.V1;
using Morph.Server.Dto.V1.Querybooks;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Controller for handling the querybooks per space.
    /// </summary>
    [Route("api/v1/space/{spaceid}/querybooks")]
    public class SpaceQuerybooksApiController : FeatureBaseApiController
    {
        /// <summary>
        /// Supplies the space and the initiator for every action; all authorization checks and
        /// service calls read them from here instead of from route or query values.
        /// </summary>
        private ICurrentContext currentContext;
        private readonly ISpaceQuerybooksService querybooksService;
        private readonly ICredentialCapsuleProjectionService capsuleProjectionService;
        private readonly IAuthorizationService authorizationService;

        /// <summary>
        /// Only stores the injected services; no work happens until an action runs.
        /// </summary>
        public SpaceQuerybooksApiController (
            ICurrentContext currentContext,
            ISpaceQuerybooksService querybooksService,
            ICredentialCapsuleProjectionService capsuleProjectionService,
            IAuthorizationService authorizationService
        )
        {
            this.currentContext = currentContext;
            this.querybooksService = querybooksService;
            this.capsuleProjectionService = capsuleProjectionService;
            this.authorizationService = authorizationService;
        }

        /// <summary>
        /// Lists the querybooks by applying server-side pagination.
        /// </summary>
        /// <param name="offset">The number of querybooks to skip.</param>
        /// <param name="limit">The number of querybooks to take.</param>
        /// <returns>The slice of the querybook collection and supplied information (for instance, total count).</returns>
        [HttpGet("list")]
        [ProducesResponseType(typeof(QuerybookListDto), 200)]
        public async Task<IActionResult> GetList(CancellationToken token, [FromQuery] int offset = 0, [FromQuery] int limit = 30,
            [FromQuery(Name = "orderBy")] QuerybookSortFieldDto orderBy = QuerybookSortFieldDto.Name,
            [FromQuery (Name="order")] SortOrderDto order = SortOrderDto.Ascending)
        {
            // Listing needs the same OpenQuerybookAndRunQueries permission as Get and
            // RunSavedQuery. Listing, reading and running saved queries therefore share one access
            // level.
            var authzResult = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext, 
                new SpaceResource(currentContext.Space), QuerybookOperations.OpenQuerybookAndRunQueries, token);
            
            if (!authzResult.Succeeded)
            {
                // Returning here means the service is never called for an unauthorized initiator;
                // the message is handed to the base controller's Challenge helper.
                return Challenge(currentContext, "Reading querybooks is forbidden.");
            }
            
            try
            {
                // Offset and limit are passed on as received, with no checks in this action. The
                // defaults 0 and 30 ask for the first 30 querybooks; offset 60 with limit 30 asks
                // for the third page of 30. The sort field and order enums are mapped from their
                // DTO form to the model form before the call.
                var result = await querybooksService.List
                (
                    space: currentContext.Space,
                    offset: offset,
                    limit: limit,
                    sortField: QuerybookSortFieldDtoBuilder.ToModel(orderBy),
                    sortOrder: SortOrderDtoBuilder.ToModel(order),
                    initiatorContext: currentContext.InitiatorContext,
                    token: token
                );

                // The builder wraps the returned slice together with its extra information, such
                // as the total count, into the list DTO.
                return Ok (QuerybookDtoBuilder.ToListDto(result));
            }
            catch (Exception exc)
            {
                // Every failure in listing, including sort-value mapping inside the try, is mapped
                // by BuildErrorResponse with this text as the prefix.
                return BuildErrorResponse("Listing querybooks failed", exc);
            }
        }

        /// <summary>
        /// Lists connectors in a space that can be used for querying the databases.
        /// </summary>
        /// <returns>Connector names.</returns>
        [HttpGet("sql-connectors/list")]
        [ProducesResponseType(typeof(string [] ), 200)]
        public async Task<IActionResult> GetListAsync()
        {
            // This check uses the shared-connector ListConnectors operation, not a querybook
            // operation. The action takes no cancellation token, so CancellationToken.None is used
            // and an aborted request does not cancel the check.
            var auth = await this.authorizationService.AuthorizeAsync(this.currentContext.InitiatorContext, new SpaceResource(this.currentContext.Space),
                SpaceSharedConnectorsCrudOperations.ListConnectors, CancellationToken.None);
            
            if (!auth.Succeeded)
            {
                return Challenge(currentContext, "Getting a list of sql connectors for current space is forbidden.");
            }

            try
            {
                // The call is synchronous and returns the connectors as projected for this
                // initiator in this space.
                var connectors = capsuleProjectionService.GetProjectedConnectors(currentContext.Space,
                    currentContext.InitiatorContext);

                // Only connectors whose Class is exactly "SQL" are kept, compared with ordinal,
                // case-sensitive string equality, so a class of "sql" is left out. The result is
                // an array of names, and it is empty when nothing matches.
                return Ok
                (
                    connectors.Items.Where(conn => conn.Original.ConnectorData.Class == "SQL").Select(conn => conn.Original.ConnectorData.Name).ToArray()
                );

            } catch(Exception e)
            {
                // A failure while projecting or filtering becomes an error response instead of
                // escaping the action.
                return BuildErrorResponse("Get sql connector list failed", e);
            }

        }

        /// <summary>
        /// Returns the querybook by identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the querybook.</param>
        [HttpGet("item/{id:guid}")]
        [ProducesResponseType(typeof(QuerybookDto), 200)]
        public async Task<IActionResult> Get(Guid id, CancellationToken token)
        {
            // Reading a single querybook needs the same permission as listing.
            var authzResult = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext,
                new SpaceResource(currentContext.Space), QuerybookOperations.OpenQuerybookAndRunQueries, token);

            if (!authzResult.Succeeded)
            {
                return Challenge(currentContext, "Reading the querybook is forbidden.");
            }
            
            try
            {
                var querybook = await querybooksService.Get(currentContext.Space, id, currentContext.InitiatorContext,
                    token);

                // A null result from the service gives a bare 404 with no message. A
                // KeyNotFoundException thrown by the service also ends as a 404, but through
                // BuildErrorResponse and with its own message.
                if (querybook == null)
                {
                    return NotFound();
                }

                return Ok (QuerybookDtoBuilder.ToDto(querybook));
            }
            catch (Exception exc)
            {
                return BuildErrorResponse("Reading the querybook failed", exc);
            }
        }
        /// <summary>
        /// Creates a new querybook in the specified space.
        /// </summary>
        /// <param name="dto">A querybook information.</param>
        [HttpPost("item")]
        [ProducesResponseType(typeof(QuerybookDto), 200)]
        public async Task<IActionResult> Create([FromBody] QuerybookCreateRequestDto dto, CancellationToken token)
        {
            // Create, Update, UpdateQueries, Clone and Delete all require ModifyAndSaveQuerybook.
            var authzResult = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext,
                new SpaceResource(currentContext.Space), QuerybookOperations.ModifyAndSaveQuerybook, token);

            if (!authzResult.Succeeded)
            {
                return Challenge(currentContext, "Creating querybooks is forbidden.");
            }
            
            try
            {
                // The name and connector name are passed straight from the request body. Any
                // validation is left to the service, whose DataValidationError becomes a
                // bad-arguments response below.
                var querybook = await querybooksService.Create(currentContext.Space, dto.Name, dto.ConnectorName,
                    currentContext.InitiatorContext, token);

                return Ok (QuerybookDtoBuilder.ToDto(querybook));
            }
            catch (Exception exc)
            {
                return BuildErrorResponse("Creating the querybook failed", exc);
            }
        }

        /// <summary>
        /// Updates the querybook in the specified space.
        /// </summary>
        /// <param name="id">The unique identifier of the querybook.</param>
        /// <param name="dto">A querybook information.</param>
        [HttpPut("item/{id:guid}")]
        [ProducesResponseType(typeof(QuerybookDto), 200)]
        public async Task<IActionResult> Update(Guid id, [FromBody] QuerybookUpdateRequestDto dto, CancellationToken token)
        {
            var authzResult = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext,
                new SpaceResource(currentContext.Space), QuerybookOperations.ModifyAndSaveQuerybook, token);

            if (!authzResult.Succeeded)
            {
                return Challenge(currentContext, "Editing querybooks is forbidden.");
            }
            
            try
            {
                var querybook = await querybooksService.Update(currentContext.Space, id, dto.Name, dto.ConnectorName,
                    currentContext.InitiatorContext, token);

                // The response is built with ToListItemDto, the list-item shape, while Create, Get
                // and Clone answer with ToDto.
                return Ok(QuerybookDtoBuilder.ToListItemDto(querybook));
            }
            catch (Exception exc)
            {
                return BuildErrorResponse("Updating the querybook failed", exc);
            }
        }
        
        /// <summary>
        /// Updates the querybook queries in the specified space.
        /// </summary>
        /// <param name="id">The unique identifier of the querybook.</param>
        /// <param name="dto">A querybook information.</param>
        [HttpPut("item/{id:guid}/queries")]
        [ProducesResponseType(typeof(QuerybookDto), 200)]
        public async Task<IActionResult> UpdateQueries(Guid id, [FromBody] QuerybookUpdateQueriesRequestDto dto, CancellationToken token)
        {
            var authzResult = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext,
                new SpaceResource(currentContext.Space), QuerybookOperations.ModifyAndSaveQuerybook, token);

            if (!authzResult.Succeeded)
            {
                return Challenge(currentContext, "Editing querybooks is forbidden.");
            }

            try
            {
                // ExpectedUpdatedUtc and Overwrite let the service detect that the querybook
                // changed since the client loaded it, and decide whether to overwrite it anyway.
                // The query list is converted from the request DTO before the call.
                var querybook = await querybooksService.UpdateQueries(
                    currentContext.Space,
                    id,
                    QuerybookDtoBuilder.ToQuerybookQueries(dto),
                    dto.ExpectedUpdatedUtc,
                    dto.Overwrite,
                    currentContext.InitiatorContext,
                    token
                );

                return Ok(QuerybookDtoBuilder.ToDto(querybook));
            }
            catch (QuerybookConcurrencyConflictException conflict)
            {
                // A concurrency conflict is answered as a Conflict with the exception's own
                // message and no prefix. This catch has to stay above the general catch, because
                // C# rejects a more specific catch placed after one that already catches its base
                // type.
                return ErrorResponseBuilder.Conflict(conflict.Message);
            }
            catch (Exception exc)
            {
                return BuildErrorResponse("Updating querybook queries failed", exc);
            }
        }

        /// <summary>
        /// Clones the querybook in the specified space.
        /// </summary>
        /// <param name="id">The unique identifier of the querybook.</param>
        /// <param name="dto">Clone request.</param>
        [HttpPost("item/{id:guid}/clone")]
        [ProducesResponseType(typeof(QuerybookDto), 200)]
        public async Task<IActionResult> Clone(Guid id, [FromBody] QuerybookCloneRequestDto dto, CancellationToken token)
        {
            var authzResult = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext,
                new SpaceResource(currentContext.Space), QuerybookOperations.ModifyAndSaveQuerybook, token);
            
            if (!authzResult.Succeeded)
            {
                return Challenge(currentContext, "Cloning querybooks is forbidden.");
            }
            
            try
            {
                // The clone gets the new name from the request, and the service receives the
                // source querybook's id.
                var querybook = await querybooksService.Clone(currentContext.Space, id, dto.NewName, 
                    currentContext.InitiatorContext, token);

                return Ok(QuerybookDtoBuilder.ToDto(querybook));
            }
            catch (Exception exc)
            {
                return BuildErrorResponse("Cloning the querybook failed", exc);
            }
        }
        
        /// <summary>
        /// Runs the query in a specified querybook.
        /// </summary>
        /// <param name="id">The unique identifier of the querybook.</param>
        /// <param name="dto">A SQL query.</param>
        [HttpPost("item/{id:guid}/run-query")]
        [ProducesResponseType(typeof(ComputationItemDto), 200)]
        public async Task<IActionResult> Run(Guid id, [FromBody] QuerybookRunQueryRequestDto dto, CancellationToken token)
        {
            // Running ad-hoc SQL text needs ModifyQuerybook. RunSavedQuery below needs only
            // OpenQuerybookAndRunQueries, so running a stored query takes a lower permission than
            // running free SQL.
            var authzResult = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext,
                new SpaceResource(currentContext.Space), QuerybookOperations.ModifyQuerybook, token);
            
            if (!authzResult.Succeeded)
            {
                return Challenge(currentContext, "Running queries is forbidden.");
            }

            try
            {
                // The query name, connector, SQL text and MaxRows come straight from the body; any
                // row cap is applied by the service.
                var computation = await querybooksService.RunQuery(currentContext.Space, id, dto.QueryName, dto.ConnectorName,
                    dto.SqlText, dto.MaxRows, currentContext.InitiatorContext, token);

                // The client's ComputationRetryState feature flag is passed to the DTO builder, so
                // the computation DTO can differ between clients for the same computation.
                return Ok(ComputationItemDtoBuilder.ToDto(computation, currentContext.InitiatorContext.ClientDetails.features.ComputationRetryState));
            }
            catch (Exception exc)
            {
                return BuildErrorResponse("Running the query failed", exc);
            }
        }

        /// <summary>
        /// Runs the saved query in a specified querybook.
        /// </summary>
        /// <param name="dto">A request.</param>
        [HttpPost("run-saved-query")]
        [ProducesResponseType(typeof(ComputationItemDto), 200)]
        public async Task<IActionResult> RunSavedQuery([FromBody] QuerybookRunSavedQueryRequestDto dto, CancellationToken token)
        {
            // This route has no querybook id; the saved query is located only by QueryId within
            // the current space.
            var authzResult = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext,
                new SpaceResource(currentContext.Space), QuerybookOperations.OpenQuerybookAndRunQueries, token);
            
            if (!authzResult.Succeeded)
            {
                return Challenge(currentContext, "Running queries is forbidden.");
            }

            try
            {
                var computation = await querybooksService.RunSavedQuery(
                    currentContext.Space,
                    dto.QueryId,
                    dto.MaxRows,
                    currentContext.InitiatorContext,
                    token);

                // As with Run, the computation DTO depends on the client's ComputationRetryState
                // feature.
                return Ok(ComputationItemDtoBuilder.ToDto(computation, currentContext.InitiatorContext.ClientDetails.features.ComputationRetryState));
            }
            catch (Exception exc)
            {
                return BuildErrorResponse("Running the saved query failed", exc);
            }
        }

        /// <summary>
        /// Deletes the querybook in the specified space.
        /// </summary>
        /// <param name="id">The unique identifier of the querybook.</param>
        [HttpDelete("item/{id:guid}")]
        public async Task<IActionResult> Delete(Guid id, CancellationToken token)
        {
            var authzResult = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext,
                new SpaceResource(currentContext.Space), QuerybookOperations.ModifyAndSaveQuerybook, token);
            
            if (!authzResult.Succeeded)
            {
                return Challenge(currentContext, "Deleting querybooks is forbidden.");
            }
            
            try
            {
                // The service signals a missing querybook by returning false. That case gives a
                // 404 with a message, unlike Get's bare NotFound.
                if (!await querybooksService.Delete(currentContext.Space, id, currentContext.InitiatorContext, token))
                {
                    return ErrorResponseBuilder.NotFound("Querybook was not found");
                }

                // A successful delete returns 200 with an empty body.
                return Ok();
            }
            catch (Exception exc)
            {
                return BuildErrorResponse("Deleting the querybook failed", exc);
            }
        }
        
        /// <summary>
        /// Turns a caught exception into an HTTP error response. It checks the exception types in
        /// order: validation errors first, then missing keys, then everything else. Only the
        /// general case uses the preamble. For example, with "Deleting the querybook failed" and an
        /// exception message "Disk busy", the text is "Deleting the querybook failed. Disk busy";
        /// with a null or empty preamble it is just "Disk busy".
        /// </summary>
        private IActionResult BuildErrorResponse(string preamble, Exception error)
        {
            if (error is DataValidationError dve)
            {
                // The list of validation errors is passed through as it is, with null as the
                // second argument, so the caller's preamble is dropped for this case.
                return ErrorResponseBuilder.BadArguments(dve.ValidationErrors, null);
            }

            if (error is KeyNotFoundException knfe)
            {
                // A missing key gives a 404 carrying the exception's message.
                return ErrorResponseBuilder.NotFound(knfe.Message);
            }

            return ErrorResponseBuilder.GeneralError((String.IsNullOrEmpty(preamble) ? error.Message : preamble + ". " + error.Message));
        }
    }
}
