/*
 * Converts the guest-access flag of web space authentication between model and DTO. A null
 * argument throws ArgumentNullException in either direction.
 */
using System;
using Morph.Server.Dto.V1.WebAutomation.WebSpaces;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class WebSpaceAuthenticationDtoMapper
{
    public static WebSpaceAuthenticationDto ToDto(WebSpaceAuthentication authentication)
    {
        if (authentication is null) throw new ArgumentNullException(nameof(authentication));

        return new WebSpaceAuthenticationDto
        {
            AllowGuestUsers = authentication.allowGuestUsers
        };
    }

    public static WebSpaceAuthentication ToModel(WebSpaceAuthenticationDto dto)
    {
        if (dto is null) throw new ArgumentNullException(nameof(dto));
        
        return new WebSpaceAuthentication(dto.AllowGuestUsers);
    }
}
