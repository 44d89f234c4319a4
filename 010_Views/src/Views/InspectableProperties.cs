using Morph.CSContracts.Actions.Verify;

namespace Views;

/// <summary>
/// The property names the verification condition editor logs its changes under (as VerificationConditionCompareNumbersControl
/// logs IsUsed through nameof).
/// </summary>
internal static class InspectableProperties
{
    public const string IsUsed = nameof(VerificationCondition.IsUsed);

    public const string Contains = nameof(VerificationConditionCharacters.Contains);

    public const string Characters = nameof(VerificationConditionCharacters.Characters);
}
