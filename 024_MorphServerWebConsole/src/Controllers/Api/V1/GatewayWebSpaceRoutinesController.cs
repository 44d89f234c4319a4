/*
 * Provides one POST endpoint that previews the public URL the gateway would give a web space slug.
 * The action authorizes PreviewPublicUrl against the plain space resource, not a web space
 * resource. It then asks the sync client, which is injected into this action alone, to compute the
 * URL. Success returns the URL in a response DTO. A gateway error becomes a Slug field error
 * response instead of an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.WebAutomation.WebSpaceRoutines;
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


[Route("api/v1/space/{spaceid}/web-automation/web-space-routines")]
[TrackRecentSection(TrackedFeature.WebAutomation)]
public class GatewayWebSpaceRoutinesController : FeatureBaseApiController
{
    /// <summary>
    /// Only the context and authorization service are held by the controller. The sync client
    /// arrives per call through FromServices.
    /// </summary>
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;

    public GatewayWebSpaceRoutinesController(
        ICurrentContext currentContext,
        IAuthorizationService authorizationService)
    {
        _currentContext = currentContext;
        _authorizationService = authorizationService;
    }

    [HttpPost("preview-public-url")]
    public async Task<IActionResult> PreviewPublicUrl(
        [FromBody] PreviewPublicUrlRequestDto requestDto,
        [FromServices] IWebSpaceSyncClient spaceSyncClient,
        CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        // Authorization receives CancellationToken.None, so aborting the request does not cancel
        // the permission check. Only the gateway call below uses the request's token.
        var authResult = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext,
            new SpaceResource(space),
            WebSpaceOperations.PreviewPublicUrl,
            CancellationToken.None);

        if (!authResult.Succeeded)
        {
            return Challenge(_currentContext);
        }

        // The type arguments to Either are spelled out so that both lambdas, one returning
        // OkObjectResult and one returning the error builder's result, share the ObjectResult
        // return type. The gateway error message is attached to the "Slug" field as a Malformed
        // error.
        return (await spaceSyncClient.PreviewPublicUrlAsync(
            new PreviewWebSpacePublicUrl(requestDto.Slug),
            cancellationToken))
            .Either<string, GatewayWebSyncError, ObjectResult>(
                url => new OkObjectResult(new PreviewPublicUrlResponseDto { PublicUrl = url }),
                err => ErrorResponseBuilder.BadArguments(
                    new FieldError("Slug", err.AsMessage(), FieldErrorType.Malformed)));
    }
}
