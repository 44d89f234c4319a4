/*
 * Editor for number-type verification conditions; the generic base supplies everything.
 */
namespace Views;

using Morph.CSContracts.Actions.Verify;

internal sealed class VerificationNumberTypeEditor : VerificationConditionEditor4<VerificationNumberType>
{
    public VerificationNumberTypeEditor()
    {
    }
}
