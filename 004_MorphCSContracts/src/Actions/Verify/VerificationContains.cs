/*
 * Whether verified values may contain only a given set of items, or must contain none of them.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Actions.Verify
{
    public enum VerificationContains
    {
        [Description("Only contains")]
        Contains = 0,
        [Description("Doesn't contain any of")]
        DoesNotContain = 1
    }
}
