/*
 * Converts one identity-provider integration into its list item DTO: the definition goes through
 * IdPDefinitionDtoBuilder, the group and user capability flags are copied, and each group and user
 * form field becomes a field DTO whose identifier is translated by an explicit enum switch.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.IdentityManagement.Providers;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Providers
{
    public static class ConfiguredProvidersListItemDtoBuilder
    {
        public static ConfiguredProvidersListItemDto ToDto(IIdPIntegration integration)
        {
            if (integration == null)
            {
                throw new ArgumentNullException(nameof(integration));
            }

            // Both GroupFields and UserFields go through ToGroupDto, so a null entry in either
            // list throws ArgumentNullException and the whole item fails.
            return new ConfiguredProvidersListItemDto()
            {
                IdPDefinition = IdPDefinitionDtoBuilder.ToDto(integration.IdPIdDefinition),
                SupportGroups = integration.CanResolveGroup,
                SupportUsers = integration.CanResolveUser,
                GroupFields = integration.GroupFields.Select(ToGroupDto).ToArray(),
                UserFields = integration.UserFields.Select(ToGroupDto).ToArray(),
            };
        }

        private static FormFieldConfigurationDto ToGroupDto(IdPFormFieldConfiguration fieldConfiguration)
        {
            if (fieldConfiguration == null)
            {
                throw new ArgumentNullException(nameof(fieldConfiguration));
            }

            return new FormFieldConfigurationDto()
            {
                Hint = fieldConfiguration.Hint,
                Label = fieldConfiguration.Label,
                FieldId = ToFieldIdDto(fieldConfiguration.FieldId),
                PlaceholderText = fieldConfiguration.PlaceholderText
            };
        }

        /// <summary>
        /// Maps by case rather than by numeric value: UserPrincipalName becomes
        /// UserConfigurationName and GroupPrincipalName becomes GroupConfigurationName.
        /// </summary>
        private static ConfiguredProviderFormFieldIdDto ToFieldIdDto(ConfiguredProviderFormFieldId fieldConfigurationFieldId)
        {
            switch (fieldConfigurationFieldId)
            {
                case ConfiguredProviderFormFieldId.UserPrincipalName:
                    return ConfiguredProviderFormFieldIdDto.UserConfigurationName;
                case ConfiguredProviderFormFieldId.GroupPrincipalName:
                    return ConfiguredProviderFormFieldIdDto.GroupConfigurationName;
                default:
                    // Any other identifier value throws NotImplementedException, which fails the
                    // whole provider list built from it.
                    throw new NotImplementedException();
            }
        }
    }
}
