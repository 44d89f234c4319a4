/*
 * Builds a role reference DTO from a stored role entity. It combines the role's id and name, its
 * kind and type (each mapped by its own builder), and whether the role's state has a valid
 * signature.
 */
using Morph.Server.Dto.V1.IdentityManagement;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement
{
    using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles;

    public static class RoleRefMapper
    {
        public static RoleRefDto ToDto(string spaceName, RoleEntity role)
        {
            return new RoleRefDto()
            {
                RoleId = role.RoleId.AsString(),
                RoleKind = RoleKindDtoBuilder.ToDto(role.RoleKind),
                Name = role.RoleName,
                IsSignatureValid = role.State.IsSignatureValid(),
                RoleType = RoleTypeDtoBuilder.ToDto(role.RoleType)
            };
        }
    }
}
