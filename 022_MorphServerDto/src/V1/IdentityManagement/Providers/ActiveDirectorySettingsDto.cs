/*
 * Read view of an Active Directory provider. It reports only whether a password is set, not the
 * password itself, along with last use, last error and active sessions.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public sealed class ActiveDirectorySettingsDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsEnabled { get; set; }
    public string Server { get; set; }
    public string UserLogin { get; set; }
    public bool IsPasswordSet { get; set; }
    public DateTime? LastUsedAtUtc { get; set; }
    public string? LastError { get; set; }

    public int ActiveSessionsCount { get; set; }
}
