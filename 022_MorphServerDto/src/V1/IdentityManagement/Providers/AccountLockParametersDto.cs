/*
 * Lockout flag and threshold. UpsertIntIdPSettingsDto accepts thresholds from 1 to 10.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class AccountLockParametersDto
{
    public bool IsApplicable { get; set; }
    public int Threshold { get; set; }
}
