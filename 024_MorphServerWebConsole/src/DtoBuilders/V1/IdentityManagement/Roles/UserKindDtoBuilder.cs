/*
 * Converts a UserKind object into the matching UserKindDto value by testing its flags one at a
 * time.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.Dto.V1.IdentityManagement;
using System;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles
{
    public static class UserKindDtoBuilder
    {
        public static UserKindDto ToDto(UserKind userKind)
        {
            if (userKind == null)
            {
                throw new ArgumentNullException(nameof(userKind));
            }

            // The first true flag wins, in the order anonymous, system, regular, legacy; a kind
            // matching none throws NotSupportedException naming its runtime type.
            if (userKind.IsAnonymous)
            {
                return UserKindDto.Anonymous;
            }

            if (userKind.IsSystem)
            {
                return UserKindDto.System;
            }

            if (userKind.IsRegular)
            {
                return UserKindDto.Regular;
            }

            if (userKind.IsPwdSpaceLegacy)
            {
                return UserKindDto.PwdSpaceLegacy;
            }

            throw new NotSupportedException("User kind not supported:  " + userKind.GetType().Name);
        }
    }
}
