/*
 * Lists the identity-provider types a space offers, based on its access config and a separate
 * Active Directory flag.
 */
using System;
using System.Collections.Generic;
using Morph.Server.Dto.V1.IdentityManagement;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.WebConsole.DtoBuilders.V1;
public static class AuthenticationProvidersMapper
{
    /// <summary>
    /// Yields lazily in a fixed order: Anonymous, then UserNamePassword, then ActiveDirectory.
    /// Because this is an iterator, the null check throws only when enumeration starts, not at the
    /// call.
    /// </summary>
    public static IEnumerable<IdPTypeDto> EnumerateAuthenticationProviders(ServerSpaceAccessConfig spaceSpaceAccessConfig, bool isActiveDirectoryEnabled)
    {
        if (spaceSpaceAccessConfig == null)
            throw new ArgumentNullException(nameof(spaceSpaceAccessConfig));

        if (spaceSpaceAccessConfig.AllowAnonymousAccess)
            yield return IdPTypeDto.Anonymous;

        if (spaceSpaceAccessConfig.AllowPwdProtectedAccess)
            yield return IdPTypeDto.UserNamePassword;

        if (isActiveDirectoryEnabled)
            yield return IdPTypeDto.ActiveDirectory;
    }
}
