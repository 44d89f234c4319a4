/*
 * Maps a model role kind to its DTO value by testing its flags in turn.
 */
using Morph.Server.Dto.V1.IdentityManagement;
using System;
using _ModelRoleKind = Morph.Server.FSLogic.Models.RoleKind;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles;

public static class RoleKindDtoBuilder
{
    public static RoleKindDto ToDto(_ModelRoleKind roleKind)
    {
        if (roleKind is null)
        {
            throw new ArgumentNullException(nameof(roleKind));
        }

        // Flags are tested in the order anonymous, system default, user defined, so the first that
        // holds wins. A kind with none of them throws NotSupportedException naming its runtime
        // type.
        _ModelRoleKind kind = roleKind;

        if (kind.IsAnonymous)
        {
            return RoleKindDto.Anonymous;
        }
        else if (kind.IsSystemDefault)
        {
            return RoleKindDto.SystemDefault;
        }
        else if (kind.IsUserDefined)
        {
            return RoleKindDto.UserDefined;
        }

        throw new NotSupportedException("Role kind not supported:  " + roleKind.GetType().Name);
    }
}
