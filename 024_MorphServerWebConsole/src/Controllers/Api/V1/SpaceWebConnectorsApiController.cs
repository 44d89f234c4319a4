/*
 * Exposes HTTP endpoints under a space route for listing web connectors, saving and deleting a
 * connector's capsule values through a web form, listing the jobs that use a connector, and
 * returning the capsule profile catalog. Actions read the current space and initiator from the
 * injected request context. The list and usage actions call the authorization service before
 * reading data. The save and delete actions leave access decisions to the capsule write service
 * and translate its outcome into an HTTP result. After a successful save or delete, the connector
 * is projected again so the response carries its current editor policy and save token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Capsules;
using Morph.Server.BusinessLogic.Services.ConnectorUsages;
using Morph.Server.Dto.V1.SharedConnectors;
using Morph.Server.Dto.V1.SpaceWebConnectors;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Space Web Connectors Api controller.
    /// </summary>
    [Route("api/v1/space/{spaceid}/web-connectors")]
    public class SpaceWebConnectorsApiController : FeatureBaseApiController
    {
        /// <summary>
        /// Injected services are assigned once in the constructor. The context supplies the space
        /// and initiator used by every action except GetProfiles.
        /// </summary>
        private readonly IAuthorizationService _authorizationService;
        private readonly ICurrentContext _currentContext;
        private readonly IConnectorUsageService _connectorUsageService;
        private readonly ICredentialCapsuleProjectionService _capsuleProjectionService;
        private readonly ICredentialCapsuleWriteService _capsuleWriteService;

        /// <summary>
        /// Creates a new SpaceWebConnectorsApiController instance.
        /// </summary>
        /// <param name="authorizationService">System authorization service</param>
        /// <param name="currentContext">Contextual info</param>
        /// <param name="connectorUsageService">Inspects space jobs for connector usage</param>
        /// <param name="capsuleProjectionService">Projects connectors with their capsules</param>
        /// <param name="capsuleWriteService">Saves and deletes connector capsules</param>
        public SpaceWebConnectorsApiController(
            IAuthorizationService authorizationService,
            ICurrentContext currentContext,
            IConnectorUsageService connectorUsageService,
            ICredentialCapsuleProjectionService capsuleProjectionService,
            ICredentialCapsuleWriteService capsuleWriteService)
        {
            // References are stored as given, with no null checks.
            _authorizationService = authorizationService;
            _currentContext = currentContext;
            _connectorUsageService = connectorUsageService;
            _capsuleProjectionService = capsuleProjectionService;
            _capsuleWriteService = capsuleWriteService;
        }

        /// <summary>
        /// Returns the capsule profile catalog. This action makes no authorization call and does
        /// not read the space from the context.
        /// </summary>
        [HttpGet("capsule-profiles")]
        [AllowNoLicenceAccess]
        public IActionResult GetProfiles()
        {
            return Ok(SharedConnectorsDtoBuilder.GetCapsuleProfileCatalog());
        }


        /// <summary>
        /// Gets a list of all web connectors in a space.
        /// </summary>
        /// <param name="class">Filter the result by connector class</param>
        [HttpGet]
        public async Task<IActionResult> GetListAsync([FromQuery] string @class = null)
        {
            var space = _currentContext.Space;

            // The space-level list operation must succeed before any connector is read. On
            // failure, every failure reason message is joined with a semicolon separator into the
            // challenge text.
            var authorizationResult = await _authorizationService
                .AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), SpaceWebConnectorsOperations.SpaceWebConnectorsList);

            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, string.Join("; ", authorizationResult.GetFailureReasons().Select(fr => fr.Message)));
            }

            try
            {
                // The projection yields connectors together with their capsule data for the
                // initiator. The filtered sequence is only enumerated by ToList below, inside this
                // try block, so errors from filtering or DTO mapping are caught here too.
                var connectors = _capsuleProjectionService
                    .GetProjectedConnectors(space, _currentContext.InitiatorContext)
                    .Items
                    .AsEnumerable();

                // A null or empty class means no filtering. Matching ignores case under the
                // invariant culture, so class=REST also matches a connector whose class is rest.
                if (!string.IsNullOrEmpty(@class))
                {
                    connectors = connectors.Where(p => string.Equals(
                        p.Original.ConnectorData.Class,
                        @class,
                        StringComparison.InvariantCultureIgnoreCase));
                }

                var result = new SpaceWebConnectorsListDto
                {
                    Values = connectors.Select(SpaceWebConnectorsDtoBuilder.ToSpaceWebConnectorDto).ToList()
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                // Any exception from projection, filtering or mapping becomes a shared-connectors
                // error response instead of propagating.
                return ErrorResponseBuilder.ComposeSharedConnectorsError("Get connectors failed", ex);
            }
        }

         /// <summary>
        /// Updates capsule-backed fields for a connector.
        /// </summary>
        [HttpPost("{recordId:guid}/capsule")]
        public async Task<IActionResult> SaveCapsuleByWebForm([FromBody] SharedConnectorCapsuleSaveRequestDto requestDto, Guid recordId)
        {
            // A null body is reported through the error builder as an ArgumentException and never
            // reaches the write service.
            if (requestDto == null)
            {
                return ErrorResponseBuilder.ComposeSharedConnectorsError(
                    "Save capsule failed",
                    new ArgumentException("Request body is required."));
            }

            var space = _currentContext.Space;
            // A null profile key becomes an empty string and null values become an empty
            // dictionary, so the write service never receives null for either. The save token is
            // passed through unchanged, even when null.
            var request = new CapsuleByFormSaveRequest
            {
                ConnectorId = recordId,
                UiProfileKey = requestDto.UiProfileKey ?? string.Empty,
                CapsuleSaveToken = requestDto.CapsuleSaveToken,
                Values = requestDto.Values ?? new Dictionary<string, string>()
            };

            // No authorization call is made in this action. The write service decides access and
            // reports a refusal as the Forbidden outcome.
            var result = await _capsuleWriteService
                .SaveCapsuleByWebFormAsync(space, request, _currentContext.InitiatorContext);

            switch (result.Outcome)
            {
                case CapsuleSaveOutcome.Success:
                    // The connector is projected again after the write so the response reflects
                    // the stored state. If it cannot be found, 404 is returned even though the
                    // save itself succeeded.
                    var sharedConnector = _capsuleProjectionService.GetProjectedConnector(space, recordId, _currentContext.InitiatorContext);
                    if (sharedConnector == null)
                    {
                        return NotFound();
                    }

                    var policyDto = SharedConnectorsDtoBuilder.ToEditorPolicyDto(sharedConnector);
                    // The returned save token comes from the fresh policy, giving the client the
                    // current token for its next save or delete.
                    return Ok(new SharedConnectorCapsuleFormSaveResponseDto
                    {
                        CapsuleSaveToken = policyDto.CapsuleSaveToken,
                        EditorPolicy = policyDto
                    });

                case CapsuleSaveOutcome.Forbidden:
                    return Challenge(_currentContext, result.ErrorMessage ?? "Not authorized");

                // A concurrency conflict reaches the error builder as a ResyncRequiredException
                // carrying the service message, distinct from the plain Exception used for the
                // other failures.
                case CapsuleSaveOutcome.OptimisticConcurrency:
                    return ErrorResponseBuilder.ComposeSharedConnectorsError(
                        "Save capsule failed",
                        new Morph.DataDrivers.RepositoryProviders.ResyncRequiredException(result.ErrorMessage));

                case CapsuleSaveOutcome.NotFound:
                    return NotFound(result.ErrorMessage);

                // Any other outcome ends up here, and a null message is replaced by fixed fallback
                // text.
                default:
                    return ErrorResponseBuilder.ComposeSharedConnectorsError(
                        "Save capsule failed",
                        new Exception(result.ErrorMessage ?? "Unknown save error"));
            }
        }

        /// <summary>
        /// Deletes the capsule of a connector.
        /// </summary>
        [HttpDelete("{recordId:guid}/capsule")]
        public async Task<IActionResult> DeleteCapsuleByWebForm(Guid recordId)
        {
            // This action takes no request body, so only the route id is passed to the write
            // service.
            var space = _currentContext.Space;
            var result = await _capsuleWriteService
                .DeleteCapsuleAsync(space, recordId, _currentContext.InitiatorContext);

            switch (result.Outcome)
            {
                case CapsuleSaveOutcome.Success:
                    // This is the same post-write projection as in save, so delete also answers
                    // with the connector's editor policy and current save token.
                    var sharedConnector = _capsuleProjectionService.GetProjectedConnector(space, recordId, _currentContext.InitiatorContext);
                    if (sharedConnector == null)
                    {
                        return NotFound();
                    }

                    var policyDto = SharedConnectorsDtoBuilder.ToEditorPolicyDto(sharedConnector);
                    return Ok(new SharedConnectorCapsuleFormSaveResponseDto
                    {
                        CapsuleSaveToken = policyDto.CapsuleSaveToken,
                        EditorPolicy = policyDto
                    });

                case CapsuleSaveOutcome.Forbidden:
                    return Challenge(_currentContext, result.ErrorMessage ?? "Not authorized");

                case CapsuleSaveOutcome.NotFound:
                    return NotFound(result.ErrorMessage);

                // The cases are ordered differently from save, but the mapping is the same apart
                // from the delete-specific error titles.
                case CapsuleSaveOutcome.OptimisticConcurrency:
                    return ErrorResponseBuilder.ComposeSharedConnectorsError(
                        "Delete capsule failed",
                        new Morph.DataDrivers.RepositoryProviders.ResyncRequiredException(result.ErrorMessage));

                default:
                    return ErrorResponseBuilder.ComposeSharedConnectorsError(
                        "Delete capsule failed",
                        new Exception(result.ErrorMessage ?? "Unknown delete error"));
            }
        }

        /// <summary>
        /// Lists jobs that use the specified connector.
        /// </summary>
        /// <param name="connectorName">Connector name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        [HttpGet("{connectorName}/usages")]
        public async Task<IActionResult> GetUsagesAsync(string connectorName, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;

            // Authorization uses the shared-connectors ListConnectors operation, not the
            // web-connectors list operation used by GetListAsync. It also receives the request's
            // cancellation token.
            var authorizationResult = await _authorizationService
                .AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), SpaceSharedConnectorsCrudOperations.ListConnectors, cancellationToken);

            if (!authorizationResult.Succeeded)
            {
                // The challenge message is fixed here; unlike GetListAsync, it does not include
                // the individual failure reasons.
                return Challenge(_currentContext, "Listing connector usages is forbidden for current space.");
            }

            // This check runs after authorization, so an unauthorized caller gets a challenge even
            // for a blank name. Whitespace-only names, such as three spaces, are rejected as well
            // as empty ones.
            if (string.IsNullOrWhiteSpace(connectorName))
            {
                return BadRequest("Connector name must be provided.");
            }

            var report = await _connectorUsageService
                .FindUsagesAsync(space, connectorName, cancellationToken);

            // The space name is passed to the builder alongside the usage report.
            var dto = ConnectorUsageReportDtoBuilder.ToDto(report, space.Name);

            return Ok(dto);
        }
    }
}
