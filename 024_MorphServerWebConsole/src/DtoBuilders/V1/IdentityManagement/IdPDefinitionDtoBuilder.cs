/*
 * Converts an identity provider definition from the logic model into its API DTO. The provider id
 * becomes a string, and the type mapping is handed to IdPTypeDtoBuilder.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement
{
    using System;
    using Morph.Server.Dto.V1.IdentityManagement;
    using Morph.Server.FSLogic.Models;

    public static class IdPDefinitionDtoBuilder
    {
        public static IdPDefinitionDto ToDto(IdPIdDefinition definition)
        {
            if (definition == null) throw new ArgumentNullException(nameof(definition));

            return new IdPDefinitionDto()
            {
                IdPId = definition.IdPId.AsString(),
                IdPDisplayName = definition.DisplayName,
                IdPType = IdPTypeDtoBuilder.ToIdPTypeDto(definition.IdPType)
            };
        }
    }
}
