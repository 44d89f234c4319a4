/*
 * Maps Active Directory identity-provider settings between the server model and the V1 web API
 * DTOs. Outgoing DTOs are built from an ActiveDirectorySeamlessIdP's credentials and its last
 * authentication result. Incoming add and upsert requests become
 * ActiveDirectoryConnectionSettings, with their names trimmed.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.Dto.V1.IdentityManagement.Providers;

namespace Morph.Server.WebConsole.DtoBuilders.V1;
public static class ActiveDirectoryDtoBuilder
{
    /// <summary>
    /// Only the name is copied, and every other setting keeps its default. Trim is called directly,
    /// so a null Name throws.
    /// </summary>
    public static ActiveDirectoryConnectionSettings ToModel(AddIdPDto dto)
    {
        var model = new ActiveDirectoryConnectionSettings();
        model.Name = dto.Name.Trim();
        
        return model;
    }

    public static ActiveDirectorySettingsDto ToDto(
        ActiveDirectorySeamlessIdP? idP,
        int activeSessionsCount)
    {
        // With no provider configured, every caller receives the same shared default instance.
        if (idP == null)
            return DefaultSettingsDto;

        var credentials = idP.Credentials;

        return new ActiveDirectorySettingsDto
        {
            Id = credentials.IdPId.AsString(),
            Name = credentials.Name,
            IsEnabled = credentials.IsEnabled,

            IsPasswordSet = !string.IsNullOrEmpty(credentials.Password),
            Server = credentials.Server,
            UserLogin = credentials.UserLogin,

            LastUsedAtUtc = idP.LastResult.LastAuthenticatedAt.AsNullable(),
            LastError = idP.LastResult.LastError.AsNullableString(),
            ActiveSessionsCount = activeSessionsCount
        };
    }

    /// <summary>
    /// Unlike ToDto, this copies the stored password into the DTO.
    /// </summary>
    public static UpsertActiveDirectorySettingsDto AsUpsertDto(this ActiveDirectorySeamlessIdP idP)
    {
        var credentials = idP.Credentials;

        return new UpsertActiveDirectorySettingsDto
        {
            Name = credentials.Name,
            IsEnabled = credentials.IsEnabled,
            Server = credentials.Server,
            UserLogin = credentials.UserLogin,
            Password = credentials.Password
        };
    }

    /// <summary>
    /// A blank server clears password and login on the request DTO itself before they are copied,
    /// so the caller's object is changed too. A null Name stays null here instead of throwing as it
    /// does in the add path.
    /// </summary>
    public static ActiveDirectoryConnectionSettings ToModel(this UpsertActiveDirectorySettingsDto requestDto)
    {
        // To avoid confusion with entering a domain username/password without specifying the domain itself.
        if (string.IsNullOrWhiteSpace(requestDto.Server))
            (requestDto.Password, requestDto.UserLogin) = (string.Empty, string.Empty);

        var model = new ActiveDirectoryConnectionSettings
        {
            Name = requestDto.Name?.Trim(),
            IsEnabled = requestDto.IsEnabled,

            Password = requestDto.Password,
            Server = requestDto.Server,
            UserLogin = requestDto.UserLogin,
        };

        return model;
    }

    private static readonly ActiveDirectorySettingsDto DefaultSettingsDto = new();
}
