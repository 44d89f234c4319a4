/*
 * Maps role types both ways between the domain RoleType object and the RoleTypeDto enum,
 * supporting only the regular and extension kinds.
 */
using System;
using Morph.Server.Dto.V1.IdentityManagement;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles
{
    public static class RoleTypeDtoBuilder
    {
        public static RoleTypeDto ToDto(RoleType roleType)
        {
            if (roleType == null)
            {
                throw new ArgumentNullException(nameof(roleType));
            }

            // Extension is tested first, so a role type reporting both flags maps to Extension;
            // one reporting neither falls through to NotSupportedException.
            if (roleType.IsExtension)
            {
                return RoleTypeDto.Extension;
            }

            if (roleType.IsRegular)
            {
                return RoleTypeDto.Regular;
            }

            throw new NotSupportedException();
        }

        public static RoleType FromDto(RoleTypeDto roleTypeDto)
        {
            // Returns the RoleType.Regular or RoleType.Extension instance; any other enum value
            // throws NotSupportedException.
            switch (roleTypeDto)
            {
                case RoleTypeDto.Regular:
                    return RoleType.Regular;
                case RoleTypeDto.Extension:
                    return RoleType.Extension;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
