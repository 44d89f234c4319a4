/*
 * Exposes a space's shared database connectors for schema browsing: one endpoint lists tables, the
 * other lists a table's columns. Both require the querybook open-and-run permission on the current
 * space. Each then resolves the named connector from the space's shared connector collection and
 * accepts it only if it is a database connector. Tables, columns, wrapped names for use in queries
 * and each column's type category come from the introspection service. Errors raised while
 * resolving or reading go through one mapper that turns validation errors into bad-argument
 * responses, unknown connectors into not-found and anything else into a general error.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.Connectors;
using Morph.Server.Dto.V1.Querybooks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/connectors/{connectorName}")]
    public class SpaceConnectorIntrospectionApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext currentContext;
        private readonly ISpaceSharedConnectorsService sharedConnectorsService;
        private readonly IConnectorIntrospectionService connectorIntrospectionService;
        private readonly IAuthorizationService authorizationService;

        public SpaceConnectorIntrospectionApiController(
            ICurrentContext currentContext,
            ISpaceSharedConnectorsService sharedConnectorsService,
            IConnectorIntrospectionService connectorIntrospectionService,
            IAuthorizationService authorizationService)
        {
            this.currentContext = currentContext;
            this.sharedConnectorsService = sharedConnectorsService;
            this.connectorIntrospectionService = connectorIntrospectionService;
            this.authorizationService = authorizationService;
        }

        [HttpGet("tables")]
        [ProducesResponseType(typeof(ConnectorTablesDto), 200)]
        public async Task<IActionResult> GetTables(string connectorName, CancellationToken token)
        {
            // Authorization runs outside the try block, so a refusal ends in a challenge and never
            // reaches the error mapper.
            var isAccessAuthorized = (await this.authorizationService.AuthorizeAsync(
                this.currentContext.InitiatorContext, new SpaceResource(this.currentContext.Space),
                QuerybookOperations.OpenQuerybookAndRunQueries, token)).Succeeded;
            if (!isAccessAuthorized)
                return Challenge(this.currentContext, "Reading connector metadata is forbidden.");

            try
            {
                var connector = this.ResolveDbConnector(connectorName);
                var tables = await this.connectorIntrospectionService.GetTables(connector, token);
                // Each table gets a wrapped full name from the same connector used to read it,
                // sent alongside the raw schema, name and full name.
                return Ok(new ConnectorTablesDto
                {
                    Values = tables.Select(t => new ConnectorTableDto
                    {
                        Schema = t.Schema,
                        Name = t.Name,
                        FullName = t.FullName,
                        WrappedFullName = this.connectorIntrospectionService.WrapTableName(connector, t),
                    }).ToList(),
                });
            }
            catch (Exception ex)
            {
                return this.BuildErrorResponse("Listing connector tables failed", ex);
            }
        }

        [HttpGet("columns")]
        [ProducesResponseType(typeof(ConnectorColumnsDto), 200)]
        public async Task<IActionResult> GetColumns(string connectorName, [FromQuery] string table, CancellationToken token)
        {
            var isAccessAuthorized = (await this.authorizationService.AuthorizeAsync(
                this.currentContext.InitiatorContext, new SpaceResource(this.currentContext.Space),
                QuerybookOperations.OpenQuerybookAndRunQueries, token)).Succeeded;
            if (!isAccessAuthorized)
                return Challenge(this.currentContext, "Reading connector metadata is forbidden.");

            try
            {
                // The table check sits inside the try so its DataValidationError reaches
                // BuildErrorResponse as a bad-arguments response. It runs before the connector is
                // resolved, so a missing table name is reported even when the connector name is
                // also wrong.
                if (string.IsNullOrWhiteSpace(table))
                    throw new DataValidationError(nameof(table), "Table name is required.");

                var connector = this.ResolveDbConnector(connectorName);
                var columns = await this.connectorIntrospectionService.GetColumns(connector, table, token);
                return Ok(new ConnectorColumnsDto
                {
                    Values = columns.Select(c => new ConnectorColumnDto
                    {
                        ColumnName = c.Name,
                        WrappedColumnName = this.connectorIntrospectionService.WrapColumnName(connector, c.Name),
                        ColumnType = c.NativeType,
                        TypeCategory = this.connectorIntrospectionService.GetColumnTypeCategory(c.DataType).ToString(),
                    }).ToList(),
                });
            }
            catch (Exception ex)
            {
                return this.BuildErrorResponse("Listing connector columns failed", ex);
            }
        }

        /// <summary>
        /// Used by both endpoints. It throws instead of returning null, so every failure is
        /// classified by BuildErrorResponse through the exception type.
        /// </summary>
        private DbDataConnectorBase ResolveDbConnector(string connectorName)
        {
            if (string.IsNullOrWhiteSpace(connectorName))
                throw new DataValidationError(nameof(connectorName), "Connector name is required.");

            var connectorCollection = this.sharedConnectorsService.GetDataConnectorsCollection(this.currentContext.Space).GetOrThrow();
            var resolved = connectorCollection.FindByKey(connectorName);
            // An unknown name becomes KeyNotFoundException, which the error mapper reports as
            // not-found.
            if (resolved == null)
                throw new KeyNotFoundException($"Connector '{connectorName}' not found.");

            // A connector that exists but is not database-backed counts as a bad argument, not as
            // not-found.
            if (resolved is not DbDataConnectorBase dbConnector)
                throw new DataValidationError(nameof(connectorName), $"Connector '{connectorName}' is not a database connector.");

            return dbConnector;
        }

        /// <summary>
        /// Maps an exception to a response by its type. Only the general branch uses the preamble.
        /// For example, preamble "Listing connector tables failed" and message "timeout" give
        /// "Listing connector tables failed. timeout", and an empty preamble gives the message
        /// alone.
        /// </summary>
        private IActionResult BuildErrorResponse(string preamble, Exception error)
        {
            if (error is DataValidationError dataValidationError)
                return ErrorResponseBuilder.BadArguments(dataValidationError.ValidationErrors);

            // Not-found responses carry the exception message unchanged, such as "Connector 'x'
            // not found.", without the preamble.
            if (error is KeyNotFoundException keyNotFound)
                return ErrorResponseBuilder.NotFound(keyNotFound.Message);

            return ErrorResponseBuilder.GeneralError(string.IsNullOrEmpty(preamble) ? error.Message : $"{preamble}. {error.Message}");
        }
    }
}
