/*
 * Exposes one POST endpoint that previews the public URL a slug would give a web space. The
 * request is first authorized for the current space. Only when that succeeds is the slug sent to
 * the sync client. Its result becomes either a 200 response holding the URL or a bad-arguments
 * error tied to the Slug field.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.Dto.V1.WebAutomation.WebSpaceRoutines;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/web-automation/web-space-routines")]
    [TrackRecentSection(Server.BusinessLogic.Services.UsageTracker.TrackedFeature.WebAutomation)]
    public class GatewayWebTasksRoutinesController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        public GatewayWebTasksRoutinesController(
            ICurrentContext currentContext, IAuthorizationService authorizationService)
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
            // Authorization is checked with the preview-public-url operation against the space
            // taken from the current request context, before any call to the sync client.
            var authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                WebSpaceOperations.PreviewPublicUrl);

            if (!authorizationResult.Succeeded)
            {
                // Denied callers stop here, so the slug is never forwarded.
                return Challenge(_currentContext);
            }

            // Only the slug from the body is passed on, and the request's cancellation token lets
            // an aborted request stop the lookup.
            var urlResult = await spaceSyncClient.PreviewPublicUrlAsync(
                new FSLogic.Models.WebTasks.PreviewWebSpacePublicUrl(requestDto.Slug),
                cancellationToken);
            
            // Either runs exactly one branch. A URL becomes an OkObjectResult. An error's message
            // is reported against the field named Slug, so the client can show it next to that
            // input.
            return 
                urlResult.Either(
                    url => new OkObjectResult(new PreviewPublicUrlResponseDto
                    {
                        PublicUrl = url
                    }),
                    err => ErrorResponseBuilder.BadArguments(
                        new FSLogic.Models.Exceptions.FieldError(
                            nameof(PreviewPublicUrlRequestDto.Slug),
                            err.AsMessage())));
        }
    }
}
