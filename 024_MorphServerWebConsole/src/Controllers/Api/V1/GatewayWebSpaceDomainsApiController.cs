/*
 * Serves one read-only GET endpoint that returns the permitted-domain list of the gateway web
 * space linked to the current space. The action reads the space and the caller from the injected
 * current context, not from the spaceid route value. It first authorizes the RetrieveCurrentConfig
 * operation, then resolves the web automation environment to find the linked web space. Next it
 * fetches that web space from the gateway through the sync client and maps the result to a domain
 * list DTO. Any failed step ends the request before the next step runs, so the gateway is
 * contacted only for authorized callers whose space is linked.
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


[Route("api/v1/space/{spaceid}/web-automation/web-space-domains")]
[TrackRecentSection(TrackedFeature.WebAutomation)]
public class GatewayWebSpaceDomainsApiController : FeatureBaseApiController
{
    /// <summary>
    /// The current context supplies both the space that is checked and returned and the initiator
    /// used for authorization.
    /// </summary>
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;
    private readonly IEventBusPipe<GatewayWebSpaceDomainsApiController> _eventBusPipe;
    private readonly IWebAutomationFeatureResolver _webAutomationFeatureResolver;
    private readonly IWebAutomationConfigurationRetriever _webAutomationConfigurationRetriever;
    private readonly IWebSpaceSyncClient _webSpaceSyncClient;

    public GatewayWebSpaceDomainsApiController(
        ICurrentContext currentContext,
        IAuthorizationService authorizationService,
        IEventBusPipe<GatewayWebSpaceDomainsApiController> eventBusPipe,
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
    public async Task<IActionResult> GetList(CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var authResult = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext,
            new WebSpaceResource(space),
            WebSpacePermittedDomainsOperations.RetrieveCurrentConfig,
            cancellationToken);

        if (!authResult.Succeeded)
        {
            // Returning here happens before the environment lookup or any gateway traffic.
            return Challenge(_currentContext);
        }

        var envCtx =
            _webAutomationConfigurationRetriever.RetrieveEnvironment(space, cancellationToken);

        // This check runs before WebSpaceEntity.Value is read below, so the linked entity is read
        // only once the environment reports a configured web space.
        if (!envCtx.IsWebSpaceConfigured)
        {
            return ErrorResponseBuilder.GeneralError("This space has no linked web space on the gateway.");
        }

        var response = await _webSpaceSyncClient.GetWebSpaceAsync(
            envCtx.WebSpaceEntity.Value.GatewayWebSpaceFqn,
            cancellationToken).ConfigureAwait(false);

        // Either keeps the success value as it is. On the error branch it throws a plain Exception
        // carrying err.AsMessage(), so a gateway failure leaves the action as an exception instead
        // of becoming an error response here.
        var dto = response.Either(
            ok => ok,
            err => throw new Exception(err.AsMessage()));

        // The same fetched web space is also mapped with ToBlockListDto by the block list
        // controller. This endpoint projects only the domain list.
        var result = WebSpacePermittedDomainsDtoMapper.ToDomainListDto(dto);

        return Ok(result);
    }
}
