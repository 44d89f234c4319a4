/*
 * Builds the session journal DTO from an active session plus the spaces its user may access,
 * copying the IP addresses and the session id as text.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using System;

using Morph.Server.BusinessLogic.Model.Journal;
using Morph.Server.Dto.V1.Journal;

using static Morph.FSContracts.OptionExt;

public static class UserSessionInfoDtoBuilder
{
    public static UserSessionInfoDto ToDto(ActiveSessionWithAllowedSpaces model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // Space and user names go through AsNullableString, so absent values can reach the DTO as
        // null. AllowedSpaces is assigned directly from the model.
        return new Morph.Server.Dto.V1.Journal.UserSessionInfoDto
        {
            LoginIP = model.UserSession.SigninIp.ToString(),
            LastActivityIP = model.UserSession.LastActivityIpAddress.ToString(),
            SessionId = model.UserSession.Id.AsString(),
            SessionStartTime = model.UserSession.IssuedOn,
            SpaceName = model.SpaceName.AsNullableString(),
            UserName = model.UserName.AsNullableString(),
            AllowedSpaces = model.AllowedSpaces,
        };
    }
}
