/*
 * Serves admin endpoints for an Entra identity provider chosen by the route id: reading its
 * settings, test-connecting with candidate settings, and applying a JSON Patch. Unlike the Active
 * Directory controller, it checks no fixed id; whatever TryGetFor<EntraIdP> finds for the id is
 * used. Test and patch both build credentials from the route id and the DTO and reuse the stored
 * client secret when the request leaves it null; a refused reuse of a stored secret returns a
 * validation error instead of proceeding.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.Authentication.Entra;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.Dto.V1.IdentityManagement.Providers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Providers;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin
{
    [Route("api/v1/admin/idp/entra")]
    public class EntraApiController: BaseIdPApiController
    {
        private readonly IdPIntegrationProvidersManager _providersManager;
        private readonly IUserSessionService _sessionService;
        private readonly ICurrentInitiatorContext _currentInitiatorContext;

        public EntraApiController(IdPIntegrationProvidersManager providersManager, IUserSessionService sessionService,
            ICurrentInitiatorContext currentInitiatorContext)
        {
            _providersManager = providersManager;
            _sessionService = sessionService;
            _currentInitiatorContext = currentInitiatorContext;
        }

        [HttpGet("{idp:idp}/settings")]
        [AllowNoLicenceAccess]
        public IActionResult GetProviderSettings([FromRoute] string idp)
        {
            // An empty result maps to 404, so only ids that yield an EntraIdP reach ToDto.
            var provider = _providersManager.TryGetFor<EntraIdP>(IdPId.FromString(idp));
            if (provider.IsNone())
                return NotFound();

            return Ok(ToDto(provider.Value));
        }

        [HttpPost("{idp:idp}/settings/test")]
        public async Task<IActionResult> TestProviderSettings([FromRoute] string idp, [FromBody] UpsertEntraSettingsDto dto,
            [FromServices] IIdPProvidersFactory idPFactory, CancellationToken cancellationToken)
        {
            var provider = _providersManager.TryGetFor<EntraIdP>(IdPId.FromString(idp));
            if(provider.IsNone())
                return NotFound();

            var currentCreds = provider.Value.Credentials;
            // The model takes its id from the route rather than the body, so the test runs under
            // the provider's own id.
            var testCreds = EntraDtoBuilder.ToModel(IdPId.FromString(idp), dto);

            // if the secret is not changed, use the current one
            if (!string.IsNullOrEmpty(currentCreds.ClientSecret) && testCreds.ClientSecret == null &&
                !testCreds.TryUseSecretFrom(currentCreds))
            {
                // There is no secret-required check here as in the Active Directory controller:
                // any refused reuse of a stored, non-empty secret ends the test.
                return ErrorResponseBuilder.MalformedValue(nameof(UpsertEntraSettingsDto.ClientSecret), 
                    "Connection test failed. The Tenant or Client ID has been changed, but no new secret was provided. Please fill in the secret field.");
            }

            // A separate provider is built from the test credentials only for this call, leaving
            // the stored one unchanged; the awaited result is not inspected, so only an exception
            // alters the outcome.
            await ((EntraIdP)idPFactory.CreateProvider(testCreds, null)).TestClientConnection(cancellationToken);

            return Ok();
        }

        [HttpPatch("{idp:idp}/settings")]
        public IActionResult PatchProviderSettings([FromRoute] string idp, [FromBody] JsonPatchDocument<UpsertEntraSettingsDto> patch)
        {
            var provider = _providersManager.TryGetFor<EntraIdP>(IdPId.FromString(idp));
            if(provider.IsNone())
                return NotFound();

            var dtoToPatch = provider.Value.AsUpsertDto();
            dtoToPatch.ClientSecret = null; // Do not allow existing secret patch
            // Patch errors are recorded in ModelState, which makes TryValidateModel below return
            // false.
            patch.ApplyTo(dtoToPatch, ModelState);

            if (!TryValidateModel(dtoToPatch))
                return ErrorResponseBuilder.BadArguments(ModelState);

            var patchedSettings = EntraDtoBuilder.ToModel(IdPId.FromString(idp), dtoToPatch);

            // No new secret in the patch, so the stored one is carried over when the credentials
            // allow it; a refused reuse stops the update, as in the test action.
            if (patchedSettings.ClientSecret == null &&
                !patchedSettings.TryUseSecretFrom(provider.Value.Credentials) &&
                !string.IsNullOrEmpty(provider.Value.Credentials.ClientSecret))
            {
                return ErrorResponseBuilder.MalformedValue(nameof(UpsertEntraSettingsDto.ClientSecret),
                    "The Tenant or Client ID has been changed, but no new secret was provided. Please fill in the secret field.");
            }

            // The saved provider is cast to EntraIdP so that ToDto describes the updated settings
            // rather than the ones read first.
            var updatedProvider = (EntraIdP)_providersManager.UpdateProvider(_currentInitiatorContext.InitiatorContext, patchedSettings);

            return Ok(ToDto(updatedProvider));
        }

        private EntraSettingsDto ToDto(EntraIdP idP)
        {
            // Active sessions are counted by the IdP id held in the provider's credentials.
            return EntraDtoBuilder.ToDto(idP, _sessionService.CountActiveByIdPId(idP.Credentials.IdPIdDefinition.IdPId));
        }
    }
}
