/*
 * Exposes admin endpoints for identity providers. IdPApiController lists, adds and removes
 * providers through IIdPIntegrationProvidersManager. IntIdPApiController reads and patches the
 * internal IdP's settings through the concrete manager and adds the provider's count of active
 * sessions to each response. A patch flows from the current settings into an upsert DTO, then
 * through JSON Patch, model validation and a model conversion, and ends with UpdateProvider.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.Providers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Providers;
using Morph.Server.WebConsole.Filters;
using System.Linq;

using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin
{
    /// <summary>
    /// Listing and adding use the route base, and removal appends the provider id.
    /// </summary>
    [Route("api/v1/admin/idp")]
    public class IdPApiController : BaseIdPApiController
    {
        private readonly IIdPIntegrationProvidersManager _providersManager;
        private readonly Services.ICurrentInitiatorContext _currentInitiatorContext;

        public IdPApiController(IIdPIntegrationProvidersManager providersManager, Services.ICurrentInitiatorContext currentInitiatorContext)
        {
            _providersManager = providersManager;
            _currentInitiatorContext = currentInitiatorContext;
        }

        [HttpGet]
        [AllowNoLicenceAccess]
        public IActionResult GetAllProviders()
        {
            // Passing false to the enumeration is kept as is. Providers that do not implement
            // IConfigurableIdPIntegration are filtered out, so they never appear in the list.
            ConfigurableIdPDto[] dtos = _providersManager.EnumerateExternalAndInternal(false)
                .OfType<IConfigurableIdPIntegration>()
                .Select(IdPDtoBuilder.ToDto)
                .ToArray();
            return Ok(dtos);
        }

        [HttpPost]
        public IActionResult AddProvider(
            [FromServices] ISettingsManager settingsManager,
            [FromBody] AddIdPDto dto)
        {
            // The new credentials are built from the request together with the current server
            // settings fetched per request.
            IIdPCredentials newIdPCredentials = IdPDtoBuilder.ToModel(dto, settingsManager.CurrentSettings);
            var newProvider = _providersManager.AddProvider(newIdPCredentials);
            // The added provider is cast to IConfigurableIdPIntegration so it goes through the
            // same ToDto as the list.
            return Ok(IdPDtoBuilder.ToDto((IConfigurableIdPIntegration)newProvider));
        }

        /// <summary>
        /// The id segment must satisfy the route constraint registered as "idp".
        /// </summary>
        [HttpDelete("{idp:idp}")]
        public IActionResult RemoveProvider([FromRoute]string idp)
        {
            try
            {
                _providersManager.RemoveProvider(
                    _currentInitiatorContext.InitiatorContext, IdPId.FromString(idp));
                return NoContent();
            }
            catch (BusinessLogic.Services.IdentityManagement.Exceptions.IdPCannotBeDeletedException)
            {
                return Conflict();
            }
        }
    }

    [Route("api/v1/admin/idp/int")]
    public class IntIdPApiController : BaseIdPApiController
    {
        /// <summary>
        /// The concrete manager is injected because the generic TryGetFor lookup is called on it.
        /// </summary>
        private readonly BusinessLogic.Services.IdP.IdPIntegrationProvidersManager _providersManager;
        private readonly IUserSessionService _sessionService;
        private readonly Services.ICurrentInitiatorContext _currentInitiatorContext;

        public IntIdPApiController(
            BusinessLogic.Services.IdP.IdPIntegrationProvidersManager providersManager,
            IUserSessionService sessionService,
            Services.ICurrentInitiatorContext currentInitiatorContext)
        {
            _providersManager = providersManager;
            _sessionService = sessionService;
            _currentInitiatorContext = currentInitiatorContext;
        }

        [HttpGet("{idp:idp}/settings")]
        [AllowNoLicenceAccess]
        public IActionResult GetProviderSettings(
            [FromRoute] string idp)
        {
            // None here answers 404 with no body.
            Microsoft.FSharp.Core.FSharpOption<BusinessLogic.Services.IdP.IntIdP> intProvider = _providersManager.TryGetFor<BusinessLogic.Services.IdP.IntIdP>(IdPId.FromString(idp));
            if (intProvider.IsNone()) return NotFound();
            return Ok(ToDto(intProvider.Value));
        }

        [HttpPatch("{idp:idp}/settings")]
        public IActionResult PatchProviderSettings(
            [FromRoute] string idp,
            [FromBody] Microsoft.AspNetCore.JsonPatch.JsonPatchDocument<UpsertIntIdPSettingsDto> patch)
        {
            Microsoft.FSharp.Core.FSharpOption<BusinessLogic.Services.IdP.IntIdP> intProvider = _providersManager.TryGetFor<BusinessLogic.Services.IdP.IntIdP>(IdPId.FromString(idp));
            if (intProvider.IsNone()) return NotFound();

            // The patch is applied to a DTO built from the current provider, so fields the patch
            // leaves alone keep their existing values.
            UpsertIntIdPSettingsDto forPatchDto =
                IntIdPDtoBuilder.AsUpsertDto(intProvider.Value);
            // Errors while applying operations are recorded in ModelState and not thrown.
            patch.ApplyTo(forPatchDto, ModelState);

            // Validation runs on the patched DTO. On failure, ModelState, which may also hold the
            // patch errors, is returned through BadArguments.
            if (!TryValidateModel(forPatchDto))
            {
                return Helper.ErrorResponseBuilder.BadArguments(ModelState);
            }

            BusinessLogic.Authentication.IntIdPSettings newSettings = IntIdPDtoBuilder.ToModel(forPatchDto);
            // The provider returned by the update replaces the looked-up one, so the response
            // shows the saved settings.
            intProvider = (BusinessLogic.Services.IdP.IntIdP)_providersManager.UpdateProvider(
                _currentInitiatorContext.InitiatorContext, newSettings);

            return Ok(ToDto(intProvider.Value));
        }

        /// <summary>
        /// Each settings DTO includes the number of active sessions counted for this provider's IdP
        /// id.
        /// </summary>
        private IntIdPSettingsDto ToDto(BusinessLogic.Services.IdP.IntIdP intIdpProvider) =>
            IntIdPDtoBuilder.ToDto(
                intIdpProvider, _sessionService.CountActiveByIdPId(intIdpProvider.IdPIdDefinition.IdPId));
    }
}
