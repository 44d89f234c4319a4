/*
 * Serves the permitted-domain allow list of the current space's gateway web space: listing it,
 * adding one domain and deleting several in one request. Each action authorizes the initiator for
 * ManageAllowList on the space's web space resource and returns Challenge on failure. Listing
 * reads the web space straight from the gateway through the injected IWebSpaceSyncClient. Changes
 * are sent as awaitable requests over the event bus pipe, and validation exceptions are mapped to
 * a malformed-value error on the request field.
 */
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.WebAutomation.WebSpacePermittedDomains;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.FSContracts;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.WebHooks.Exceptions;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/web-automation/web-space-domains/allowlist")]
    [TrackRecentSection(TrackedFeature.WebAutomation)]
    public class GatewayWebSpaceDomainsAllowlistApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IEventBusPipe<GatewayWebSpaceDomainsAllowlistApiController> _eventBusPipe;
        private readonly IWebAutomationFeatureResolver _webAutomationFeatureResolver;
        private readonly IWebAutomationConfigurationRetriever _webAutomationConfigurationRetriever;
        /// <summary>
        /// Injected once through the constructor and used only by GetList.
        /// </summary>
        private readonly IWebSpaceSyncClient _webSpaceSyncClient;

        public GatewayWebSpaceDomainsAllowlistApiController(
            ICurrentContext currentContext,
            IAuthorizationService authorizationService,
            IEventBusPipe<GatewayWebSpaceDomainsAllowlistApiController> eventBusPipe,
            IWebAutomationFeatureResolver webAutomationFeatureResolver,
            IWebAutomationConfigurationRetriever webAutomationConfigurationRetriever,
            IWebSpaceSyncClient webSpaceSyncClient)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _eventBusPipe = eventBusPipe;
            _webAutomationFeatureResolver = webAutomationFeatureResolver;
            _webAutomationConfigurationRetriever = webAutomationConfigurationRetriever;
            _webSpaceSyncClient = webSpaceSyncClient;
        }

        [HttpGet]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> GetList(System.Threading.CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // Reading the list requires the same ManageAllowList operation as changing it; this
            // controller has no separate read permission.
            var authResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebSpacePermittedDomainsOperations.ManageAllowList,
                cancellationToken);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // An unlinked space gets a general error, and WebSpaceEntity.Value is read only after
            // IsWebSpaceConfigured has been confirmed.
            var environment = _webAutomationConfigurationRetriever.RetrieveEnvironment(space, cancellationToken);
            if (!environment.IsWebSpaceConfigured)
            {
                return ErrorResponseBuilder.GeneralError("This space has no linked web space on the gateway.");
            }

            var syncResult = await _webSpaceSyncClient.GetWebSpaceAsync(environment.WebSpaceEntity.Value.GatewayWebSpaceFqn, cancellationToken).ConfigureAwait(false);
            // A gateway sync error becomes a thrown Exception. On success the allow list DTO is
            // built from the full web space.
            var gatewayWebSpace = syncResult.Either(
                ok => ok,
                err => throw new Exception(err.AsMessage()));
            var result = WebSpacePermittedDomainsDtoMapper.ToAllowListDto(gatewayWebSpace);

            return Ok(result);
        }

        [HttpPost]
        public async Task<IActionResult> AddDomain([FromBody] WebSpaceDomainAllowListAddRequestDto requestDto, System.Threading.CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebSpacePermittedDomainsOperations.ManageAllowList,
                cancellationToken);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // The mapper builds the add command from the space name and the request DTO. The
            // completing event carries the stored domainRecord, which is mapped back for the
            // response.
            var command = WebSpacePermittedDomainsDtoMapper.ToAddWebSpaceAllowListDomainCommand(space.Name, requestDto);
            var request = new AddWebSpaceAllowListDomainAwaitableRequest(_currentContext.InitiatorContext, command, cancellationToken);

            try
            {
                var awaitedEvent = await _eventBusPipe.AwaitEvent(request);
                var result = WebSpacePermittedDomainsDtoMapper.MapDomain(
                    awaitedEvent.Data.domainRecord);
                return Ok(result);
            }
            catch (WebSpacePermittedDomainException ex)
            {
                // Both catch blocks attach the error to the Domain field name, so the client sees
                // it as a problem with the submitted domain.
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.Domain), ex.Message);
            }
            catch (GatewayDataValidationException ex)
            {
                // Only the first gateway validation error is reported. If it is an ACL domain
                // validation error, that type's first message is used; otherwise the first message
                // of the first error is used.
                if (ex.Errors[0] is GatewayWebSpaceAclDomainValidationError err)
                    return ErrorResponseBuilder.MalformedValue(nameof(requestDto.Domain), err.ErrorMessage[0]);
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.Domain), ex.Errors[0].ErrorMessage[0]);
            }
        }

        [HttpPost("batch-delete")]
        public async Task<IActionResult> RemoveDomain([FromBody] WebSpaceDomainsBatchDeleteRequestDto requestDto, System.Threading.CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebSpacePermittedDomainsOperations.ManageAllowList,
                cancellationToken);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext);
            }

            var command = WebSpacePermittedDomainsDtoMapper.ToBatchDeleteWebSpaceAllowListDomainsCommand(space.Name, requestDto);
            var request = new BatchDeleteWebSpaceAllowListDomainsAwaitableRequest(_currentContext.InitiatorContext, command, cancellationToken);

            try
            {
                // The event's data is not used; completion of the awaited request alone signals
                // success, which answers 204 No Content.
                var awaitedEvent = await _eventBusPipe.AwaitEvent(request);
                return NoContent();
            }
            catch (WebSpacePermittedDomainException ex)
            {
                // Errors are reported against the Domains field, using the same exception mapping
                // as AddDomain.
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.Domains), ex.Message);
            }
            catch (GatewayDataValidationException ex)
            {
                if (ex.Errors[0] is GatewayWebSpaceAclDomainValidationError err)
                    return ErrorResponseBuilder.MalformedValue(nameof(requestDto.Domains), err.ErrorMessage[0]);
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.Domains), ex.Errors[0].ErrorMessage[0]);
            }
        }
    }
}
