/*
 * Wraps role entities into a list DTO, passing the same segments value to RoleDtoBuilder.ToDto for
 * every role.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.IdentityManagement.Roles;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles
{
    public static class RolesListDtoBuilder
    {
        public static RolesListDto ToDto(RoleEntity[] roleEntities, RoleSegmentDto segments)
        {
            return new RolesListDto()
            {
                Values = ToDtoArray(roleEntities, segments)
            };
        }

        private static RoleDto[] ToDtoArray(RoleEntity[] roleEntities, RoleSegmentDto segments)

        {
            // Checked here, so a null array throws before any DTO is created; an empty array
            // yields an empty Values array, and otherwise order is preserved.
            if (roleEntities == null)
            {
                throw new ArgumentNullException(nameof(roleEntities));
            }

            return roleEntities.Select(x => RoleDtoBuilder.ToDto(x, segments)).ToArray();
        }
    }
}
