/*
 * Admin HTTP endpoints for reading and changing how the server connects to the web hook gateway,
 * and for managing the key pairs it uses. The read endpoints combine the keystore's key pair
 * containers with the current configuration. Each write endpoint checks the bound model, builds a
 * request object for the configuration service and answers 204 with no body. ReloadKeystore
 * re-reads the keystore and then answers with the same list GetKeyPairs builds, so callers see the
 * reloaded state in one round trip.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Admin.WebHookGateway;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin
{
    /// <summary>
    /// Every action here needs the AdminAccess policy under the apiSite scheme; only the two GET
    /// endpoints also carry AllowNoLicenceAccess.
    /// </summary>
    [Route("api/v1/admin/gateway/configuration")]
    [Authorize(Policy = "AdminAccess", AuthenticationSchemes = "apiSite")]
    public class WebHooksGatewayConnectionConfigurationAdminApiController : BaseApiController
    {
        private readonly IHandleEncoder _handleEncoder;
        private readonly IWebhookGatewayKeystore _gatewayKeystore;
        private readonly IWebHookGatewayConnectionConfigurationService _configurationService;

        public WebHooksGatewayConnectionConfigurationAdminApiController(IHandleEncoder handleEncoder, IWebhookGatewayKeystore gatewayKeystore, IWebHookGatewayConnectionConfigurationService configurationService)
        {
            _handleEncoder = handleEncoder;
            _gatewayKeystore = gatewayKeystore;
            _configurationService = configurationService;
        }

        [AllowNoLicenceAccess]
        [HttpGet("keypairs")]
        public IActionResult GetKeyPairs()
        {
            // Both the keystore and the configuration are read again on each call, and the
            // configuration's KeyPairId is handed to the builder for every keypair, not just one
            // of them.
            var keypairs = _gatewayKeystore.GetGatewayKeyPairContainers();
            var config = _configurationService.GetCurrentConfiguration();
            var keyPairsDto = keypairs.Select(x => GatewayKeychainDtoBuilder.ToDto(x, config.KeyPairId)).ToArray();

            var response = new KeyPairsListResponseDto()
            {
                Values = keyPairsDto
            };

            return Ok(response);
        }

        [HttpPost("reloadKeystore")]
        public IActionResult ReloadKeystore()
        {
            // Reload must come first: GetKeyPairs reads the keystore again, so the returned list
            // reflects whatever the reload loaded.
            _gatewayKeystore.Reload();
            return GetKeyPairs();
        }

        [AllowNoLicenceAccess]
        [HttpGet]
        public IActionResult GetConfiguration()
        {
            var config = _configurationService.GetCurrentConfiguration();
            var configDto  = GatewayAdminDtoBuilder.ToDto(config);
            return Ok(configDto);
        }

        [HttpPost]
        public async Task<IActionResult> ChangeWebHookGatewayConfigurationAsync(
            [FromBody] ChangeWebHookGatewayConfigurationRequestDto requestDto, CancellationToken cancellationToken)
        {
            // An invalid body is rejected with BadArguments before the configuration service is
            // touched; the same check guards the other POST actions that take a body.
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }
            // When GatewayUrl is not an absolute URI, TryCreate sets gatewayUrl to null, and that
            // null is what reaches SomeIfNotNull; TenantId likewise goes through
            // SomeIfNotNullOrWhiteSpace.
            Uri.TryCreate(requestDto.GatewayUrl, UriKind.Absolute, out var gatewayUrl);
            await _configurationService.ChangeGatewayConnectionAsync(new ChangeGatewayConnectionRequest(gatewayUrl.SomeIfNotNull(), requestDto.TenantId.SomeIfNotNullOrWhiteSpace()), cancellationToken);
            return NoContent();
        }

        [HttpPost("setprimarykeypair")]
        public async Task<IActionResult> ChangePrimaryKeyPairAsync(
            [FromBody] ChangeWebHookGatewayPrimaryKeyPairRequestDto requestDto, CancellationToken cancellationToken)
        {
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }

            // Both the public key pair hash and the key pair id from the body go to the service
            // together.
            await _configurationService.ChangePrimaryKeyPairAsync(
                new ChangePrimaryKeyPairRequest(requestDto.ChosenPublicKeyPairHash, requestDto.ChosenKeyPairId),
                cancellationToken);
            return NoContent();
        }

        [HttpPost("deletekeypair")]
        public async Task<IActionResult> DeleteKeyPairAsync(
            [FromBody] DeleteWebHookGatewayKeyPairRequestDto requestDto, CancellationToken cancellationToken)
        {
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }

            await _configurationService.RemoveKeyPairAsync(new RemoveKeyPairRequest(requestDto.KeyPairId),
                cancellationToken);
            return NoContent();
        }

        [HttpPost("generateKeyPair")]
        public async Task<IActionResult> GenerateKeyPairAsync(CancellationToken cancellationToken)
        {
            // The new key pair is not returned; a client reads it back through the keypairs
            // endpoint.
            await _configurationService.GenerateNewKeyPairAsync(cancellationToken);
            return NoContent();
        }
    }
}
