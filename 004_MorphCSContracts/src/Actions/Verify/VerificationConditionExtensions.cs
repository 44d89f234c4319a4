namespace Morph.CSContracts.Actions.Verify;

/// <summary>
/// Clone in the form the verifications call it without a type argument (NoErrors.Clone(result)): the
/// condition's own type is the clone's type.
/// </summary>
public static class VerificationConditionExtensions
{
    public static T Clone<T>(this T condition, VerificationBase verification)
        where T : VerificationCondition, new()
    {
        return condition.Clone<T>(verification);
    }
}
