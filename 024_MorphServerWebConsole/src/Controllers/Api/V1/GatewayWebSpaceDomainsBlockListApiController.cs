/*
 * Manages the block list of the gateway web space linked to the current space. GET reads the list,
 * POST adds one domain, and POST batch-delete removes several domains. Every action first
 * authorizes ManageBlockList on the space's web space resource, so even reading the list needs the
 * manage permission. The read goes straight to the gateway through the sync client. Each write is
 * mapped to a command, wrapped with the initiator and cancellation token into an awaitable
 * request, and sent through the event bus pipe. Known domain and gateway validation exceptions
 * from that pipe are turned into malformed-value responses, and any other exception propagates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.WebAutomation.WebSpacePermittedDomains;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.Enums;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.WebHooks;
using Morph.Server.FSLogic.WebHooks.Exceptions;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Newtonsoft.Json.Linq;
using static Morph.FSContracts.OptionExt;


namespace Morph.Server.WebConsole.Controllers.Api.V1;


[Route("api/v1/space/{spaceid}/web-automation/web-space-domains/blocklist")]
[TrackRecentSection(TrackedFeature.WebAutomation)]
public class GatewayWebSpaceDomainsBlockListApiController : FeatureBaseApiController
{
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;
    private readonly IEventBusPipe<GatewayWebSpaceDomainsBlockListApiController> _eventBusPipe;
    private readonly IWebAutomationFeatureResolver _webAutomationFeatureResolver;
    private readonly IWebAutomationConfigurationRetriever _webAutomationConfigurationRetriever;
    private readonly IWebSpaceSyncClient _webSpaceSyncClient;

    public GatewayWebSpaceDomainsBlockListApiController(
        ICurrentContext currentContext,
        IAuthorizationService authorizationService,
        IEventBusPipe<GatewayWebSpaceDomainsBlockListApiController> eventBusPipe,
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

    /// <summary>
    /// This follows the same steps as the domain list controller's GET, but it demands
    /// ManageBlockList instead of RetrieveCurrentConfig and maps the web space with ToBlockListDto.
    /// </summary>
    [HttpGet]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> GetList(CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var authResult = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext,
            new WebSpaceResource(space),
            WebSpacePermittedDomainsOperations.ManageBlockList,
            cancellationToken);

        if (!authResult.Succeeded)
        {
            return Challenge(_currentContext);
        }

        var envCtx =
            _webAutomationConfigurationRetriever.RetrieveEnvironment(space, cancellationToken);

        if (!envCtx.IsWebSpaceConfigured)
        {
            return ErrorResponseBuilder.GeneralError("This space has no linked web space on the gateway.");
        }

        var response = await _webSpaceSyncClient.GetWebSpaceAsync(
            envCtx.WebSpaceEntity.Value.GatewayWebSpaceFqn,
            cancellationToken).ConfigureAwait(false);

        // A gateway error is thrown as an Exception with the error's message instead of being
        // returned as a response.
        var dto = response.Either(
            ok => ok,
            err => throw new Exception(err.AsMessage()));

        var result = WebSpacePermittedDomainsDtoMapper.ToBlockListDto(dto);

        return Ok(result);
    }

    /// <summary>
    /// The add flow builds the command from the space name and the request body, then waits on the
    /// event bus for the outcome.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> AddDomain(
        [FromBody] WebSpaceDomainBlockListAddRequestDto requestDto,
        CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var authResult = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext,
            new WebSpaceResource(space),
            WebSpacePermittedDomainsOperations.ManageBlockList,
            cancellationToken);

        if (!authResult.Succeeded)
        {
            return Challenge(_currentContext);
        }

        var command =
            WebSpacePermittedDomainsDtoMapper.ToAddWebSpaceBlockListDomainCommand(space.Name, requestDto);

        var request =
            new AddWebSpaceBlockListDomainAwaitableRequest(_currentContext.InitiatorContext, command, cancellationToken);

        try
        {
            // AwaitEvent completes with the stored domain record in result.Data.domainRecord. That
            // record, not the request body, is mapped into the response, so values the handler
            // sets are what the client sees.
            var result = await _eventBusPipe.AwaitEvent(request);
            var dto = WebSpacePermittedDomainsDtoMapper.MapDomain(result.Data.domainRecord);
            return Ok(dto);
        }
        catch (WebSpacePermittedDomainException e)
        {
            // A domain rule failure is reported against the "Domain" field using the exception's
            // own message.
            return ErrorResponseBuilder.MalformedValue("Domain", e.Message);
        }
        catch (GatewayDataValidationException dValidationException)
        {
            // Only the first validation error is reported. Both branches read element 0 of Errors
            // and of ErrorMessage, so they rely on the exception carrying at least one error with
            // at least one message.
            var domainError = dValidationException.Errors[0] as GatewayWebSpaceAclDomainValidationError;
            if (domainError is not null)
            {
                // When the first error is a domain ACL error, its first message is used. Otherwise
                // the generic first error's message below is used, under the same field name.
                return ErrorResponseBuilder.MalformedValue("Domain", domainError.ErrorMessage[0]);
            }

            return ErrorResponseBuilder.MalformedValue("Domain",
                dValidationException.Errors[0].ErrorMessage[0]);
        }
    }

    /// <summary>
    /// The batch delete takes a list of domains in one body and answers with no content on success.
    /// Its errors are reported under the plural field name "Domains".
    /// </summary>
    [HttpPost("batch-delete")]
    public async Task<IActionResult> RemoveDomain(
        [FromBody] WebSpaceDomainsBatchDeleteRequestDto requestDto,
        CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var authResult = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext,
            new WebSpaceResource(space),
            WebSpacePermittedDomainsOperations.ManageBlockList,
            cancellationToken);

        if (!authResult.Succeeded)
        {
            return Challenge(_currentContext);
        }

        var command =
            WebSpacePermittedDomainsDtoMapper.ToBatchDeleteWebSpaceBlockListDomainsCommand(space.Name, requestDto);

        var request =
            new BatchDeleteWebSpaceBlockListDomainsAwaitableRequest(_currentContext.InitiatorContext, command, cancellationToken);

        try
        {
            // The awaited result is discarded because success is signalled only by the absence of
            // an exception.
            await _eventBusPipe.AwaitEvent(request);
            return NoContent();
        }
        catch (WebSpacePermittedDomainException e)
        {
            return ErrorResponseBuilder.MalformedValue("Domains", e.Message);
        }
        catch (GatewayDataValidationException dValidationException)
        {
            // The same first-error rule as in AddDomain applies: element 0 of Errors and of its
            // ErrorMessage must exist.
            var domainError = dValidationException.Errors[0] as GatewayWebSpaceAclDomainValidationError;
            if (domainError is not null)
            {
                return ErrorResponseBuilder.MalformedValue("Domains", domainError.ErrorMessage[0]);
            }

            return ErrorResponseBuilder.MalformedValue("Domains",
                dValidationException.Errors[0].ErrorMessage[0]);
        }
    }
}
