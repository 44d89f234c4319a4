/*
 * Carries a change to Active Directory settings; the password changes through a flag plus an
 * optional nullable new value.
 */
namespace Morph.Server.Dto.V1.Settings;

public class ActiveDirectorySettingsUpdateRequestDto
{
    public string Server { get; set; }

    public string UserLogin { get; set; }

    public bool ChangeUserPassword { get; set; }

    public string? NewUserPassword { get; set; }
}
