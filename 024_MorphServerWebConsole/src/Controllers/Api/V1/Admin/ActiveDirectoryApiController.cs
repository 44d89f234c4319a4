/*
 * Serves the admin endpoints for the seamless Active Directory identity provider: reading its
 * settings, testing candidate connection settings, and applying a JSON Patch to them. Each action
 * accepts only the ADSeamless id and looks the provider up through the providers manager,
 * returning 404 when either step fails. Test and patch build a credentials model from request data
 * and, when no password was sent, try to carry the stored password over. Read and patch responses
 * go through ToDto, which adds the provider's active-session count.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.Dto.V1.IdentityManagement.Providers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System.Runtime.InteropServices;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin
{
    [Route("api/v1/admin/idp/activedirectory")]
    public class ActiveDirectoryApiController: BaseIdPApiController
    {
        /// <summary>
        /// Resolves configured identity providers by id and saves changed settings through
        /// UpdateProvider.
        /// </summary>
        private readonly IIdPIntegrationProvidersManager _providersManager;
        private readonly IUserSessionService _sessionService;
        private readonly ICurrentInitiatorContext _currentInitiatorContext;

        public ActiveDirectoryApiController(IIdPIntegrationProvidersManager providersManager, IUserSessionService sessionService,
            ICurrentInitiatorContext currentInitiatorContext)
        {
            _providersManager = providersManager;
            _sessionService = sessionService;
            _currentInitiatorContext = currentInitiatorContext;
        }

        [HttpGet("{idp:idp}/settings")]
        [AllowNoLicenceAccess]
        public IActionResult GetSettings([FromRoute] string idp)
        {
            // The route value is parsed and compared with the one supported id, so any other id
            // yields 404 here even when the route template accepted it.
            if (!IdPId.FromString(idp).Equals(WellKnownIdPId.ADSeamless))
                return NotFound();

            var provider = _providersManager.TryGetFor<ActiveDirectorySeamlessIdP>(WellKnownIdPId.ADSeamless);
            if (provider.IsNone())
                return NotFound();

            return Ok(ToDto(provider.Value));
        }

        [HttpPost("{idp:idp}/settings/test")]
        public IActionResult TestProviderSettings([FromRoute] string idp, [FromBody] UpsertActiveDirectorySettingsDto dto,
            [FromServices] IActiveDirectoryIntegrationService integrationService)
        {
            if (!IdPId.FromString(idp).Equals(WellKnownIdPId.ADSeamless))
                return NotFound();

            var provider = _providersManager.TryGetFor<ActiveDirectorySeamlessIdP>(WellKnownIdPId.ADSeamless);
            if (provider.IsNone())
                return NotFound();

            var currentCreds = provider.Value.Credentials;
            // testCreds comes from the request body alone, so a password the client left out
            // arrives as null rather than as the stored value.
            var testCreds = dto.ToModel();

            // if the password is not changed, use the current one
            if (!string.IsNullOrEmpty(currentCreds.Password) && testCreds.Password == null &&
                !testCreds.TryUsePasswordFrom(currentCreds) && testCreds.RequiresPassword())
            {
                // Reached only when a password is stored, none was sent, the stored one cannot be
                // reused for the new settings, and the new settings need one; with nothing stored,
                // a null password goes straight on to validation.
                return ErrorResponseBuilder.MalformedValue(nameof(UpsertActiveDirectorySettingsDto.Password),
                    "Connection test failed. The Server or Account has been changed, but no new password was provided. Please fill in the password field.");
            }

            try
            {
                integrationService.ValidateConnectionSettings(testCreds);
            }
            catch (COMException comException) when (comException.ErrorCode == unchecked((int)0x8007203A))
            {
                // Only a COMException carrying the error code filtered above becomes this
                // response; other exceptions from validation propagate out of the action.
                return ErrorResponseBuilder.GeneralError($"Domain is not valid: {comException.Message}");
            }

            return Ok();
        }

        [HttpPatch("{idp:idp}/settings")]
        public IActionResult PatchSettings([FromRoute] string idp,
            [FromBody] JsonPatchDocument<UpsertActiveDirectorySettingsDto> patch)
        {
            if (!IdPId.FromString(idp).Equals(WellKnownIdPId.ADSeamless))
                return NotFound();

            var provider = _providersManager.TryGetFor<ActiveDirectorySeamlessIdP>(WellKnownIdPId.ADSeamless);
            if (provider.IsNone())
                return NotFound();


            var dtoToPatch = provider.Value.AsUpsertDto();
            dtoToPatch.Password = null; // Do not allow existing password patch
            // ApplyTo writes patch errors such as a bad path into ModelState instead of throwing,
            // and TryValidateModel reports the overall ModelState validity, so those errors also
            // fail the check below.
            patch.ApplyTo(dtoToPatch, ModelState);

            if (!TryValidateModel(dtoToPatch))
                return ErrorResponseBuilder.BadArguments(ModelState);

            var patchedSettings = dtoToPatch.ToModel();

            // A null password here means the patch did not set one; the stored password is copied
            // when TryUsePasswordFrom allows it, and the update goes ahead whether or not it does.
            if (patchedSettings.Password == null)
            {
                patchedSettings.TryUsePasswordFrom(provider.Value.Credentials);
            }

            // The saved provider is written back into provider so that ToDto reports the updated
            // settings, not the ones read at the start.
            provider = (ActiveDirectorySeamlessIdP)_providersManager.UpdateProvider(_currentInitiatorContext.InitiatorContext, patchedSettings);

            return Ok(ToDto(provider.Value));
        }

        private ActiveDirectorySettingsDto ToDto(ActiveDirectorySeamlessIdP idP)
        {
            return ActiveDirectoryDtoBuilder.ToDto(idP, _sessionService.CountActiveByIdPId(idP.Credentials.IdPIdDefinition.IdPId));
        }
    }
}
