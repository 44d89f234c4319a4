/*
 * Serves two admin-only GET endpoints that list identity providers: the configured external
 * providers, and the providers that support group resolving. The controller holds no state. The
 * provider manager is injected per action, and both lists go through the same DTO builder. Only
 * the external list carries AllowNoLicenceAccess.
 */
namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    using System.Linq;
    using FSLogic.Interfaces.IdP;
    using Dto.V1.IdentityManagement.Providers;
    using DtoBuilders.V1.IdentityManagement.Providers;
    using Filters;
    using FSContracts;
    using Microsoft.AspNetCore.Mvc;
    using Services;

    /// <summary>
    /// IdentityManagementProvidersApiController
    /// </summary>
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [Route("api/v1/identity-management/providers")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class IdentityManagementProvidersApiController : BaseApiController
    {
        /// <summary>
        /// IdentityManagementProvidersApiController
        /// </summary>
        public IdentityManagementProvidersApiController()
        {
        }

        /// <summary>
        /// Get configured external providers
        /// </summary>
        [HttpGet("list-configured-external")]
        [AllowNoLicenceAccess]
        public IActionResult GetExternalProvidersList(
            [FromServices] IIdPIntegrationProvidersManager integrationProvidersManager)
        {
            // EnumerateExternal is called with true, and its result is materialized with ToArray
            // before mapping.
            var providersList = ConfiguredProvidersListDtoBuilder.ToDto(integrationProvidersManager.EnumerateExternal(true).ToArray());
            return Ok(providersList);
        }

        /// <summary>
        /// Get resolver providers
        /// </summary>
        [HttpGet("list-resolving-providers")]
        public IActionResult GetProvidersSupportingResolving(
            [FromServices] IIdPIntegrationProvidersManager integrationProvidersManager)
        {
            // The resolving-capable providers are passed to the same builder, so both endpoints
            // return the same DTO shape.
            var providersList = ConfiguredProvidersListDtoBuilder.ToDto(integrationProvidersManager.GetResolvingSupportedProviders());
            return Ok(providersList);
        }
    }
}
