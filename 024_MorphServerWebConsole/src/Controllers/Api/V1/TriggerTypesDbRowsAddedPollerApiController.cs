/*
 * Serves three read-only lookups for setting up a database rows-added polling trigger in a space:
 * connectors, then the tables of a chosen connector, then the columns of a chosen table. Each
 * action follows the same sequence. It takes the space from the current context and authorizes the
 * initiator for the TasksList operation on that space, stopping with a challenge if refused. It
 * then builds a fresh utilities service for that space through the factory and maps the result to
 * a DTO. Nothing is kept between requests apart from the injected services.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts.Database;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.DtoBuilders.V1.Triggers;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;
using Morph.Engine.Email.Interfaces;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/trigger-types/dbRowsAddedPoller")]
    [TrackRecentSection(TrackedFeature.Tasks)]
    [ServiceFilter(typeof(ForbidLegacyClientsAccessAttribute))]
    public class TriggerTypesDbRowsAddedPollerApiController : FeatureBaseApiController
    {
        /// <summary>
        /// Supplies both the space whose data is read and the initiator whose rights are checked;
        /// every action reads it before anything else.
        /// </summary>
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        /// <summary>
        /// Produces a utilities service bound to one space; a new one is created inside each action
        /// rather than stored, since the space comes from the request context.
        /// </summary>
        private readonly IDbTriggerUtilitiesServiceFactory _dbTriggerUtilitiesServiceFactory;

        public TriggerTypesDbRowsAddedPollerApiController(
            ICurrentContext currentContext,
            IAuthorizationService authorizationService,
            IDbTriggerUtilitiesServiceFactory dbTriggerUtilitiesServiceFactory)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _dbTriggerUtilitiesServiceFactory = dbTriggerUtilitiesServiceFactory;
        }

        // Loads the list of connectors applicable to the space.
        [HttpGet("connectors")]
        [AllowNoLicenceAccess]
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        public async Task<IActionResult> GetConnectors(CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;

            // Reading these lookups is gated by the same permission as listing tasks, checked
            // against the whole space rather than any single task.
            var authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                TasksOperations.TasksList,
                cancellationToken);

            if (!authorizationResult.Succeeded)
            {
                // Returning here means the factory is never called, so no connector or database is
                // touched for a refused caller.
                return Challenge(_currentContext, "Task reading is forbidden.");
            }

            // The connectors the service reports as applicable are passed to the shared mapper
            // unchanged.
            var connectors = await _dbTriggerUtilitiesServiceFactory.Create(space).GetApplicableConnectorsAsync(cancellationToken);

            var connectorsDto = TriggerDataConnectorsDtoMapper.ToDto(connectors);
            return Ok(connectorsDto);
        }

        // Loads the list of tables under trigger connection.
        [HttpGet("tables")]
        [AllowNoLicenceAccess]
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        public async Task<IActionResult> GetTableNames([FromQuery] string connectorName, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;

            var authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                TasksOperations.TasksList,
                cancellationToken);

            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Task reading is forbidden.");
            }

            var tables = await _dbTriggerUtilitiesServiceFactory.Create(space).GetTablesAsync(connectorName, cancellationToken);

            // Each table becomes an entry holding only its FullName, e.g. a table with FullName
            // dbo.Orders yields Name dbo.Orders; an empty result still gives 200 with an empty
            // Values array.
            var tablesDto = new DbTablesDto
            {
                Values = tables.Select(table => new DbTableDto { Name = table.FullName }).ToArray()
            };
            return Ok(tablesDto);
        }

        // Loads the list of columns under specified table.
        [HttpGet("columns")]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> GetColumns([FromQuery] string connectorName, [FromQuery] string tableName, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;

            var authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                TasksOperations.TasksList,
                cancellationToken);

            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Task reading is forbidden.");
            }

            // Both the connector and table names are forwarded exactly as received from the query
            // string, so resolving them is left to the service.
            var columns = await _dbTriggerUtilitiesServiceFactory.Create(space).GetColumnsAsync(connectorName, tableName, cancellationToken);

            // Every column is converted by the trigger-specific mapper, keeping the order the
            // service returned.
            var columnsDto = new DbColumnsDto { Values = columns.Select(DbRowsAddedPollerTriggerDtoMapper.ToDto).ToArray() };
            return Ok(columnsDto);
        }
    }
}
