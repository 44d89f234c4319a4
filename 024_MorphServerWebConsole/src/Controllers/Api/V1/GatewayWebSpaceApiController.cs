/*
 * Exposes HTTP endpoints that read, create and patch the gateway web space linked to the current
 * space, and that upload and remove its logo. Every action first authorizes the request's
 * initiator against the current space and returns Challenge on failure. Reads and logo calls
 * resolve the space's gateway link and then call IWebSpaceSyncClient directly, rethrowing any sync
 * error as an exception. Create and patch instead send awaitable requests through the event bus
 * pipe and resume with the completing event's data. Gateway web spaces are turned into response
 * DTOs by WebSpaceDtoMapper.
 */
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.WebAutomation.WebSpaces;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;
using Morph.Server.WebConsole.Services;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using System;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Actions do not bind the spaceid route segment themselves; the space they work on is always
    /// read from _currentContext.
    /// </summary>
    [Route("api/v1/space/{spaceid}/web-automation/web-space")]
    [TrackRecentSection(TrackedFeature.WebAutomation)]
    public class GatewayWebSpaceApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IWebAutomationConfigurationRetriever _webAutomationConfigurationRetriever;
        /// <summary>
        /// Typed by this controller; Post and Patch send awaitable requests through it and get back
        /// the data of the event that completes them.
        /// </summary>
        private readonly IEventBusPipe<GatewayWebSpaceApiController> _eventBusPipe;

        public GatewayWebSpaceApiController(
            ICurrentContext currentContext,
            IAuthorizationService authorizationService,
            IWebAutomationConfigurationRetriever webAutomationConfigurationRetriever,
            IEventBusPipe<GatewayWebSpaceApiController> eventBusPipe)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _webAutomationConfigurationRetriever = webAutomationConfigurationRetriever;
            _eventBusPipe = eventBusPipe;
        }

        [HttpGet]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> Get([FromServices] IWebSpaceSyncClient webSpaceSyncClient, System.Threading.CancellationToken cancellationToken)
        {
            // The web space is read live from the gateway, so the response shows what the gateway
            // currently holds rather than any locally stored copy.
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebSpaceManagementOperations.RetrieveWebSpaceConfig,
                System.Threading.CancellationToken.None);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // A space with no linked web space gets a general error response. WebSpaceEntity.Value
            // is read below only after IsWebSpaceConfigured has been checked.
            var environment = _webAutomationConfigurationRetriever.RetrieveEnvironment(space, cancellationToken);
            if (!environment.IsWebSpaceConfigured)
            {
                return ErrorResponseBuilder.GeneralError("This space has no linked web space on the gateway.");
            }

            var syncResult = await webSpaceSyncClient.GetWebSpaceAsync(environment.WebSpaceEntity.Value.GatewayWebSpaceFqn, cancellationToken).ConfigureAwait(false);
            // Either unwraps the success value. A sync error is rethrown as a plain Exception
            // carrying its message, so gateway failures propagate out of the action instead of
            // becoming a response here.
            var gatewayWebSpace = syncResult.Either(
                ok => ok,
                err => throw new Exception(err.AsMessage()));

            var result = WebSpaceDtoMapper.ToDto(gatewayWebSpace);

            return Ok(result);
        }

        [HttpPost]
        public async Task<IActionResult> Post([FromBody] WebSpaceCreateRequestDto requestDto, System.Threading.CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // Unlike the other actions, creation is authorized against a SpaceResource with a
            // space-level WebSpaceOperations permission.
            var authResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                WebSpaceOperations.CreateWebSpace,
                System.Threading.CancellationToken.None);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // The command carries the space name together with the requested name and slug.
            // AwaitEvent sends it and resumes with the event, whose GatewayWebSpace is mapped for
            // the response.
            var command = new CreateWebSpace(space.Name, requestDto.Name, requestDto.Slug);
            var request = new CreateWebSpaceAwaitableRequest(_currentContext.InitiatorContext, command, cancellationToken);
            var awaitedEvent = await _eventBusPipe.AwaitEvent(request);
            var result = WebSpaceDtoMapper.ToDto(awaitedEvent.Data.GatewayWebSpace);

            return Ok(result);
        }

        [HttpPatch]
        public async Task<IActionResult> Patch([FromBody] JsonPatchDocument<WebSpaceUpdateRequestDto> patchDocument, System.Threading.CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebSpaceManagementOperations.UpdateWebSpace,
                System.Threading.CancellationToken.None);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // The patch is not applied directly. PatchWebSpace gets a callback that receives the
            // aggregated web space, and the callback applies the JSON patch to an update DTO built
            // from that state. Errors from both ApplyTo and TryValidateModel collect in the
            // controller's ModelState, and that ModelState is returned as the error value.
            var command = new PatchWebSpace(
                space.Name,
                webSpaceAggregated =>
                {
                    var updateModel = WebSpaceUpdateDtoMapper.ToUpdateDto(webSpaceAggregated);
                    // Because ModelState is passed, ApplyTo records invalid operations such as a
                    // bad path as model errors instead of throwing.
                    patchDocument.ApplyTo(updateModel, ModelState);
                    TryValidateModel(updateModel);
                    if (!ModelState.IsValid)
                    {
                        return Microsoft.FSharp.Core.FSharpResult<WebSpaceUpdateData, object>.NewError(ModelState);
                    }

                    // On success the patched DTO is combined with the aggregated web space into
                    // WebSpaceUpdateData.
                    return Microsoft.FSharp.Core.FSharpResult<WebSpaceUpdateData, object>.NewOk(WebSpaceUpdateDtoMapper.ToContentData(webSpaceAggregated, updateModel));
                });
            var request = new PatchWebSpaceAwaitableRequest(_currentContext.InitiatorContext, command, cancellationToken);

            try
            {
                var awaitedEvent = await _eventBusPipe.AwaitEvent(request);
                // The awaited data is the callback's FSharpResult. Its error side is the
                // ModelState object, cast back to ModelStateDictionary so that BadArguments can
                // report per-field errors.
                if (awaitedEvent.Data.IsError)
                {
                    return ErrorResponseBuilder.BadArguments(awaitedEvent.Data.ErrorValue as ModelStateDictionary, null);
                }

                var result = WebSpaceDtoMapper.ToDto(awaitedEvent.Data.ResultValue.GatewayWebSpace);
                return Ok(result);
            }
            catch (Exception)
            {
                throw;
            }
        }

        [HttpPost("appearance/logo")]
        [DisableFormValueModelBinding]
        [DisableRequestSizeLimit]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> UploadAppearanceLogo([FromServices] IWebSpaceSyncClient webSpaceSyncClient, System.Threading.CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebSpaceManagementOperations.UploadLogo,
                System.Threading.CancellationToken.None);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // The logo targets the linked gateway web space by its FQN. The link is looked up by
            // space name, and a lookup error becomes a general error response.
            var linkRes = await _webAutomationConfigurationRetriever.RetrieveWebSpaceLinkAsync(space.Name, cancellationToken);
            if (linkRes.IsError)
            {
                return ErrorResponseBuilder.GeneralError(linkRes.ErrorValue.Message);
            }

            var link = linkRes.ResultValue;

            // This is a pre-set failure result. If StreamFiles never invokes the callback, for
            // example because the request has no file, this error remains and the Either below
            // throws with its message.
            FSharpResult<GatewayWebSpace, GatewayWebSyncError> uploadFileResult = FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewError(
                GatewayWebSyncError.NewUnreachable(new GatewayUnreachableError(new[] { "Input data has no content" })));

            await FileStreamingHelper.StreamFiles(Request, async (inputStream, filename, fileSize, contentType, metadata, _) =>
            {
                // When the streamed file carries no size, the client-sent X-Files-Size header is
                // used. It only feeds the early check; the copy loop below enforces the limit
                // either way.
                if (!fileSize.HasValue
                    && Request.Headers.TryGetValue("X-Files-Size", out var fileSizeHeader))
                {
                    var parsedFileSize = long.Parse(fileSizeHeader[0]);
                    fileSize = parsedFileSize;
                }

                // The limit is 10,000,000 bytes. For example, a declared size of 12,000,000 is
                // rejected before any content is read.
                if (fileSize.HasValue && fileSize.Value > 10 * 1000 * 1000)
                {
                    throw new Exception("File too large");
                }

                // The upload is buffered in memory so its length can be counted while copying. The
                // check runs after each write of up to 81,920 bytes, so at most 10,081,920 bytes
                // are held before the exception is thrown.
                using (var limitedStream = new System.IO.MemoryStream())
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await inputStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                    {
                        limitedStream.Write(buffer, 0, read);
                        if (limitedStream.Length > 10 * 1000 * 1000)
                        {
                            throw new Exception("File too large");
                        }
                    }

                    // Rewinds the buffer so UploadLogoAsync reads from the start. Otherwise the
                    // stream would sit at its end after the copy.
                    limitedStream.Position = 0;
                    uploadFileResult = await webSpaceSyncClient.UploadLogoAsync(
                        link.gatewayWebSpaceFqn,
                        limitedStream,
                        cancellationToken);
                }
            });

            // The gateway returns the whole updated web space, but only its appearance image's
            // original URL goes back to the client. A missing image is turned into an exception
            // with the given message.
            var imageDto = uploadFileResult.Either(
                    ok => ok,
                    err => throw new Exception(err.AsMessage()))
                .appearance.image
                .OptionMap(
                    x => new ImageDto
                    {
                        OriginalUrl = x.originalUrl
                    })
                .ValueOrThrowException("Gateway returned an empty image url");

            return Ok(imageDto);
        }

        [HttpDelete("appearance/logo")]
        public async Task<IActionResult> DeleteAppearanceLogo([FromServices] IWebSpaceSyncClient webSpaceSyncClient, System.Threading.CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebSpaceManagementOperations.RemoveLogo,
                System.Threading.CancellationToken.None);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // The link is resolved exactly as in the upload action, and a lookup error becomes a
            // general error response.
            var linkRes = await _webAutomationConfigurationRetriever.RetrieveWebSpaceLinkAsync(space.Name, cancellationToken);
            if (linkRes.IsError)
            {
                return ErrorResponseBuilder.GeneralError(linkRes.ErrorValue.Message);
            }

            var link = linkRes.ResultValue;

            var syncResult = await webSpaceSyncClient.RemoveLogoAsync(link.gatewayWebSpaceFqn, cancellationToken);
            FSharpResult<GatewayWebSpace, GatewayWebSyncError> removeResult = syncResult;
            // Either is called only for its throw on error, and the returned web space is
            // discarded. A successful removal therefore answers 204 No Content.
            removeResult.Either(
                ok => ok,
                err => throw new Exception(err.AsMessage()));

            return NoContent();
        }

        [HttpDelete]
        public async Task<IActionResult> Delete()
        {
            var space = _currentContext.Space;
            var authResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebSpaceManagementOperations.RemoveWebSpace,
                System.Threading.CancellationToken.None);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext);
            }

            throw new NotImplementedException("Web space removal flow is not implemented yet.");
        }
    }
}
