/*
 * Number kind that a verification expects: integer or fractional, with lowercase Description
 * labels.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Actions.Verify
{
    public enum VerificationNumberType
    {
        [Description("integer")]
        Integer = 0,
        [Description("fractional")]
        Fractional = 1
    }
}
