/*
 * Carries an Active Directory server, login and nullable password to validate, and implements
 * IHandeEncodedContentModel.
 */
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.Dto.V1.Settings;

public class ActiveDirectoryValidateSettingsRequestDto : IHandeEncodedContentModel
{
    public string Server { get; set; }
    public string UserLogin { get; set; }

    public string? Password { get; set; }
}
