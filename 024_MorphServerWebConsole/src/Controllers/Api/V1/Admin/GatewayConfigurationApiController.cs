/*
 * Serves the admin HTTP endpoints for the webhook gateway. Listing, exporting and importing key
 * pairs go to the keystore, while reading and changing the connection, choosing the primary pair,
 * removing pairs and generating a new pair go to the configuration service. The class-level
 * attributes apply the AdminAccess policy and the initiator-context filter to every action, and
 * export and import also check the AdminAccessViaMonitor policy while they run. The two GET
 * actions carry AllowNoLicenceAccess, and the mutating actions return 204 No Content once the
 * awaited service call finishes.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.Dto.V1.Admin.WebHookGateway;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.Services;
using Microsoft.FSharp.Core;
using Microsoft.AspNetCore.Http;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.Dto.V1.FileUpload;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin;

[Route("api/v1/admin/gateway/configuration")]
[AuthorizeAccessRoles(Policy = "AdminAccess")]
[ServiceFilter(typeof(RequireInitiatorContextAttribute))]
public class GatewayConfigurationApiController : BaseApiController
{
    private readonly IWebhookGatewayKeystore _gatewayKeystore;
    private readonly IWebHookGatewayConnectionConfigurationService _configurationService;
    private readonly IAuthorizationService _authorizationService;

    public GatewayConfigurationApiController(
        IWebhookGatewayKeystore gatewayKeystore,
        IWebHookGatewayConnectionConfigurationService configurationService,
        IAuthorizationService authorizationService)
    {
        _gatewayKeystore = gatewayKeystore;
        _configurationService = configurationService;
        _authorizationService = authorizationService;
    }

    /// <summary>
    /// Get all keypairs
    /// </summary>
    [AllowNoLicenceAccess]
    [HttpGet("keypairs")]
    public IActionResult GetKeyPairs()
    {
        var keyPairContainers = _gatewayKeystore.GetGatewayKeyPairContainers();
        var config = _configurationService.GetCurrentConfiguration();

        // The configuration is read once, so every container is built with the same PublicKeyHash.
        // The whole list is therefore compared against one snapshot of the current configuration.
        var dtos = keyPairContainers.Select(x => GatewayKeychainDtoBuilder.ToDto(x, config.PublicKeyHash)).ToArray();
        var responseDto = new KeyPairsListResponseDto { Values = dtos };
        return Ok(responseDto);
    }

    /// <summary>
    /// Get configuration
    /// </summary>
    [AllowNoLicenceAccess]
    [HttpGet]
    public IActionResult GetConfiguration()
    {
        var responseDto = GatewayAdminDtoBuilder.ToDto(_configurationService.GetCurrentConfiguration());
        return Ok(responseDto);
    }

    /// <summary>
    /// Change WebHook Gateway Configuration
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> ChangeWebHookGatewayConfigurationAsync(
        [FromBody] ChangeWebHookGatewayConfigurationRequestDto requestDto,
        [FromServices] ICurrentInitiatorContext initiator,
        CancellationToken cancellationToken)
    {


        // The result of TryCreate is ignored, so a null, relative or malformed GatewayUrl leaves
        // url null. SomeIfNotNull then turns it into an empty option instead of rejecting the
        // request.
        System.Uri? url = null;
        System.Uri.TryCreate(requestDto.GatewayUrl, UriKind.Absolute, out url);

        // TenantId is trimmed before the check, so null, empty or whitespace-only input becomes an
        // empty option. An input of " abc " is sent as Some "abc".
        await _configurationService.ChangeGatewayConnectionAsync(
            initiator.InitiatorContext,
            new ChangeGatewayConnectionRequest(
                OptionExt.SomeIfNotNull(url),
                OptionExt.SomeIfNotNullOrWhiteSpace(requestDto.TenantId?.Trim())
                ),
            cancellationToken);

        return NoContent();
    }

    /// <summary>
    /// Make key pair the primary keypair
    /// </summary>
    [HttpPost("setprimarykeypair")]
    public async Task<IActionResult> ChangePrimaryKeyPairAsync(
        [FromBody] ChangeWebHookGatewayPrimaryKeyPairRequestDto requestDto,
        CancellationToken cancellationToken)
    {
        // The chosen hash is passed on unchanged, and this action adds no check of its own before
        // calling the service.
        await _configurationService.ChangePrimaryKeyPairAsync(
            new ChangePrimaryKeyPairRequest(requestDto.ChosenPublicKeyPairHash), 
            cancellationToken);

        return NoContent();
    }

    /// <summary>
    /// Remove keypair
    /// </summary>
    [HttpPost("deletekeypair")]
    public async Task<IActionResult> DeleteKeyPairAsync(
        [FromBody] DeleteWebHookGatewayKeyPairRequestDto requestDto,
        CancellationToken cancellationToken)
    {
        await _configurationService.RemoveKeyPairAsync(
            new RemoveKeyPairRequest(requestDto.KeyPairId), 
            cancellationToken);

        return NoContent();
    }

    /// <summary>
    /// Generate new keypair
    /// </summary>
    [HttpPost("generateKeyPair")]
    public async Task<IActionResult> GenerateKeyPairAsync(CancellationToken cancellationToken)
    {
        // The request has no body, so the only input the service gets is the cancellation token.
        await _configurationService.GenerateNewKeyPairAsync(cancellationToken);
        return NoContent();
    }

    /// <summary>
    /// Exports keypair
    /// </summary>
    [HttpPost("exportKeyPair")]
    public async Task<IActionResult> ExportKeyPairAsync([FromServices] ICurrentInitiatorContext currentContext, [FromBody] ExportWebHookGatewayKeyPairRequestDto requestDto)
    {
        var initiatorContext = currentContext.InitiatorContext;
        // CancellationToken.None is used because the action takes no token, so an aborted request
        // cannot cancel this check.
        var authorizationResult = await _authorizationService
            .AuthorizeAsync(initiatorContext, Policy.AdminAccessViaMonitor, CancellationToken.None);

        if (!authorizationResult.Succeeded)
        {
            return ErrorResponseBuilder.Forbidden("Please use the rescue logging in for exporting keys");
        }

        // Export yields either a data record or an exception. On success the bytes go back as a
        // file download, and on failure a general error carries the exception message.
        return _gatewayKeystore.Export(requestDto.KeyPairId)
            .Either(data => {
                var contentBytes = data.Content;

                var dataStream = new MemoryStream(contentBytes);
                var fileResult = File(dataStream, data.MimeType, data.FileName);
                // The length is set from the byte array, so a 1,200-byte export sends
                // Content-Length 1200.
                Response.ContentLength = contentBytes.Length;

                return fileResult as IActionResult;
            }, e => ErrorResponseBuilder.GeneralError(e.Message));
    }

    /// <summary>
    /// Imports keypair
    /// </summary>
    [HttpPost("importKeyPair")]
    [DisableFormValueModelBinding]
    [DisableRequestSizeLimit]
    public async Task<IActionResult> ImportKeyPairAsync([FromServices] ICurrentInitiatorContext initiator)
    {
        var initiatorContext = initiator.InitiatorContext;
        var authorizationResult = await _authorizationService
            .AuthorizeAsync(initiatorContext, Policy.AdminAccessViaMonitor, CancellationToken.None);

        if (!authorizationResult.Succeeded)
        {
            return ErrorResponseBuilder.Forbidden("Please use the rescue logging in for importing keys");
        }

        // The result starts as an error so that a request with no file, where the callback never
        // runs, answers with a general error reading "Not completed". If several files are
        // streamed, each one overwrites this value, and only the outcome of the last import is
        // returned.
        var importResult = FSharpResult<WebhookGatewayKeyPair, Exception>.NewError(new Exception("Not completed"));

        await FileStreamingHelper.StreamFiles(Request, async (inputStream, filename, fileSize, contentType, metadata, _) =>
            {
                // The limit is 2,000,000 bytes and applies only when the size is known. A file of
                // unknown size is copied into memory in full. Throwing here leaves the streaming
                // call instead of setting importResult.
                if (fileSize.HasValue && fileSize.Value > 2*1000*1000)
                {
                    throw new Exception("File too large");
                }

                await using var stream = new MemoryStream();
                await inputStream.CopyToAsync(stream);

                // The keystore receives the buffered copy rather than the request stream, and it
                // returns the success or error that replaces the initial value.
                importResult = _gatewayKeystore.Import(stream);
            });

        return importResult
            .Either(ok =>
            {
                // On success, only the generation date and public key hash of the imported pair
                // are returned.
                var response = new ImportWebHookGatewayKeyPairResponseDto()
                {
                    GenerationDate = ok.GenerationDate,
                    PublicKeyHash = ok.PublicKeyHash
                };
                return Ok(response);

            }, e => ErrorResponseBuilder.GeneralError(e.Message));
    }
}
