/*
 * Translates the ACL role between model and DTO. Developer and User are the only two roles
 * handled, and either direction throws NotSupportedException for anything else.
 */
using System;
using Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class WebSpaceAclRoleDtoMapper
{
    public static WebSpaceAclRoleDto ToDto(WebSpaceAclRole webSpaceAclRole)
    {
        // Developer is tested before User, so a role value reporting both flags would map to
        // Developer.
        if (webSpaceAclRole.IsDeveloper)
            return WebSpaceAclRoleDto.Developer;

        if (webSpaceAclRole.IsUser)
            return WebSpaceAclRoleDto.User;

        throw new NotSupportedException();
    }

    public static WebSpaceAclRole ToModel(WebSpaceAclRoleDto dto)
    {
        switch (dto)
        {
            case WebSpaceAclRoleDto.User:
                return WebSpaceAclRole.User;

            case WebSpaceAclRoleDto.Developer:
                return WebSpaceAclRole.Developer;

            default:
                throw new NotSupportedException();
        }
    }
}
