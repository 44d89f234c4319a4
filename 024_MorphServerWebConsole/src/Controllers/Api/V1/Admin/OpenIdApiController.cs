/*
 * Admin endpoints for reading, testing and patching one OpenID identity provider's settings, found
 * by the route's idp value through IdPIntegrationProvidersManager. The test and patch actions keep
 * the stored client secret when the request omits one, using TryUseSecretFrom. They reject the
 * request with a malformed-value error when that reuse is refused and a secret is stored. Settings
 * responses include the number of active sessions for the provider.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.BusinessLogic.Services.IdP.OpenId;
using Morph.Server.Dto.V1.IdentityManagement.Providers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdPIntegration;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Providers;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin;

[Route("api/v1/admin/idp/openid")]
public class OpenIdApiController : BaseIdPApiController
{
    private readonly IdPIntegrationProvidersManager _providersManager;
    private readonly IUserSessionService _sessionService;
    private readonly ICurrentInitiatorContext _currentInitiatorContext;

    public OpenIdApiController(IdPIntegrationProvidersManager providersManager, IUserSessionService sessionService, ICurrentInitiatorContext currentInitiatorContext)
    {
        _providersManager = providersManager;
        _sessionService = sessionService;
        _currentInitiatorContext = currentInitiatorContext;
    }

    [HttpGet("{idp:idp}/settings")]
    [AllowNoLicenceAccess]
    public IActionResult GetProviderSettings([FromRoute] string idp)
    {
        if (!_providersManager.TryGetFor(IdPId.FromString(idp), out var result))
        {
            return NotFound();
        }
        
        // A provider that exists but is not OpenID gets the same 404 as one that does not exist.
        if (result is not OpenIdIdP idPCredentials)
        {
            return NotFound();
        }

        return Ok(ToDto(idPCredentials));
    }

    [HttpPost("{idp:idp}/settings/test")]
    public async Task<IActionResult> TestProviderSettings(
        [FromRoute] string idp, 
        [Microsoft.AspNetCore.Mvc.FromBody] 
        UpsertOpenIdSettingsDto dto,
        [Microsoft.AspNetCore.Mvc.FromServices] IIdPProvidersFactory idPFactory,
        CancellationToken cancellationToken
    )
    {
        var idPId = IdPId.FromString(idp);
        if (!_providersManager.TryGetFor<OpenIdIdP>(idPId, out var credentialsProvider))
        {
            return NotFound();
        }
        
        // The provider lookup runs before validation, so an unknown provider gets 404 even when
        // the body is invalid.
        if (!TryValidateModel(dto))
        {
            return ErrorResponseBuilder.BadArguments(ModelState);
        }
        
        var currentCredentials = credentialsProvider.Credentials;
        var newCredentials = OpenIdDtoBuilder.ToModel(idPId, dto);
        // The error fires only when all three conditions hold: a secret is stored, the request
        // sends none, and reuse is refused. With no stored secret, the test runs without a secret.
        // An empty string in the request is not null, so it is used as given.
        if (!string.IsNullOrEmpty(currentCredentials.ClientSecret) 
            && newCredentials.ClientSecret == null 
            && !newCredentials.TryUseSecretFrom(currentCredentials))
        {
            return ErrorResponseBuilder.MalformedValue(
                nameof(newCredentials.ClientSecret),
                "Connection test failed. The Authority url or Client ID has been changed, but no new secret was provided. Please fill in the secret field."
            );
        }

        // The temporary provider is never saved. Ok is returned only if TestClientConnection
        // completes without throwing.
        var tempProvider = (OpenIdIdP)idPFactory.CreateProvider(newCredentials);
        await tempProvider.TestClientConnection(cancellationToken);
        return Ok();
    }

    [HttpPatch("{idp:idp}/settings")]
    public IActionResult PatchProviderSettings([FromRoute] string idp, [FromBody] JsonPatchDocument<UpsertOpenIdSettingsDto> patch)
    {
        if (!_providersManager.TryGetFor(IdPId.FromString(idp), out OpenIdIdP credentialsProvider))
        {
            return NotFound();
        }
        
        var dto = credentialsProvider.AsUpsertDto();
        // The secret is not returned from service and always null
        dto.ClientSecret = null;
        // ApplyTo records patch errors in ModelState. TryValidateModel returns ModelState.IsValid,
        // so a bad patch operation also ends in BadArguments.
        patch.ApplyTo(dto, ModelState);

        if (!TryValidateModel(dto))
        {
            return ErrorResponseBuilder.BadArguments(ModelState);
        }
        
        var newCredentials = OpenIdDtoBuilder.ToModel(IdPId.FromString(idp), dto);
        // As in the test action, a refused secret reuse stops the update with a malformed-value
        // error rather than saving without a secret.
        if (newCredentials.ClientSecret == null)
        {
            // PATCH operation did not specify a new secret, so we need to use the current one
            if (!newCredentials.TryUseSecretFrom(credentialsProvider.Credentials)
                && !string.IsNullOrEmpty(credentialsProvider.Credentials.ClientSecret))
            {
                return ErrorResponseBuilder.MalformedValue(
                    nameof(newCredentials.ClientSecret),
                    "The Authority url or Client ID has been changed, but no new secret was provided. Please fill in the secret field."
                );
            }
        }
        // The acting admin's initiator context is passed with the update.
        var initiator = _currentInitiatorContext.InitiatorContext;
        // The response is built from the provider that UpdateProvider returns, so it reflects the
        // saved state rather than the patched DTO.
        credentialsProvider = (OpenIdIdP)_providersManager.UpdateProvider(initiator, newCredentials);
        
        return Ok(ToDto(credentialsProvider));
    }

    private OpenIdSettingsDto ToDto(OpenIdIdP idP)
    {
        // The session count is looked up on each call, so it reflects active sessions at the time
        // of the request.
        return OpenIdDtoBuilder.ToDto(
            idP,
            _sessionService.CountActiveByIdPId(idP.IdPIdDefinition.IdPId)
        );
    }
}
