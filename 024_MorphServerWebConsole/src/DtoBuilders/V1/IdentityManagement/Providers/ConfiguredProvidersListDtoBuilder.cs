/*
 * Turns an array of configured identity-provider integrations into a list DTO, mapping each
 * element through ConfiguredProvidersListItemDtoBuilder.ToDto in input order.
 */
using Morph.Server.Dto.V1.IdentityManagement.Providers;
using Morph.Server.FSLogic.Interfaces.IdP;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Providers
{
    /// <summary>
    /// Builds a list of registered, configured IdP Integrations
    /// </summary>
    public static class ConfiguredProvidersListDtoBuilder
    {
        public static ConfiguredProvidersListDto ToDto(IIdPIntegration[] integrationProviders)
        {
            if (integrationProviders == null)
            {
                throw new ArgumentNullException(nameof(integrationProviders));
            }

            // Element order is kept and an empty array gives an empty Values array, while a null
            // element makes the item builder throw ArgumentNullException and aborts the whole
            // list.
            var values = integrationProviders.Select(ConfiguredProvidersListItemDtoBuilder.ToDto).ToArray();
            return new ConfiguredProvidersListDto()
            {
                Values = values
            };
        }
    }
}
