/*
 * Update request for the internal identity provider. Validate checks both lockout thresholds and
 * the password history depth against an inclusive range of 1 to 10. Each check runs on its own, so
 * one request can produce up to three errors.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class UpsertIntIdPSettingsDto : IValidatableObject
{
    public bool IsEnabled { get; set; }
    public AccountLockParametersDto AdminAccountLock { get; set; }
    public AccountLockParametersDto GenericUserAccountLock { get; set; }
    public PasswordHistoryParametersDto PasswordHistory { get; set; }
    /// <summary>
    /// All three nested settings must be non-null, because Validate reads their members directly
    /// without null checks.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Both bounds are inclusive: a threshold of 0 or 11 fails, while 1 and 10 pass.
        if (AdminAccountLock.Threshold < 1 || AdminAccountLock.Threshold > 10)
        {
            // The interpolated {1} and {10} render as "between 1 and 10". Both lockout checks
            // report the same message and the member name Threshold.
            yield return new ValidationResult($"Lock threshold must be between {1} and {10}",
                [nameof(AccountLockParametersDto.Threshold)]);
        }
        
        if (GenericUserAccountLock.Threshold < 1 || GenericUserAccountLock.Threshold > 10)
        {
            yield return new ValidationResult($"Lock threshold must be between {1} and {10}",
                [nameof(AccountLockParametersDto.Threshold)]);
        }
        
        // The same 1 to 10 rule applies to the depth; for example, a depth of 12 yields an error
        // tied to CheckDepth.
        if (PasswordHistory.CheckDepth < 1 || PasswordHistory.CheckDepth > 10)
        {
            yield return new ValidationResult($"Password history check depth must be between {1} and {10}",
                [nameof(PasswordHistoryParametersDto.CheckDepth)]);
        }
    }
}
