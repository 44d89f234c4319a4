/*
 * Direction of a comparison in verification; each Description reads as a phrase, such as "greater
 * than".
 */
using System.ComponentModel;

namespace Morph.CSContracts.Actions.Verify
{
    public enum VerificationComparison
    {
        [Description("greater than")]
        Greater = 0,
        [Description("less than")]
        Less = 1
    }
}
