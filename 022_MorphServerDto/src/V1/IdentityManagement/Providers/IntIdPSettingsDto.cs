/*
 * Read view of the internal identity provider: status, last use and error, and session count. It
 * also holds separate lockout settings for admins and for other users, and the password history
 * settings.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class IntIdPSettingsDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsEnabled { get; set; }
    public DateTime? LastUsedAtUtc { get; set; }
    public string? LastError { get; set; }
    public int ActiveSessionsCount { get; set; }
    public AccountLockParametersDto AdminAccountLock { get; set; }
    public AccountLockParametersDto GenericUserAccountLock { get; set; }
    public PasswordHistoryParametersDto PasswordHistory { get; set; }
}
