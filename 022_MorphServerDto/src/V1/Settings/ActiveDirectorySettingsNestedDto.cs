/*
 * Returns Active Directory settings with a flag for whether a password is set, not the password
 * itself.
 */
namespace Morph.Server.Dto.V1.Settings;

public sealed class ActiveDirectorySettingsNestedDto
{
    public string Server { get; set; }
    public string UserLogin { get; set; }

    public bool IsPasswordSet { get; set; }
}
