/*
 * Chooses which bound of each threshold interval is inclusive; the default (0) includes the lower
 * bound.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Facets
{
    public enum ThresholdsMode
    {
        [Description("Lower inclusive, upper exclusive")]
        LowerInclusiveUpperExclusive = 0,

        [Description("Upper inclusive, lower exclusive")]
        UpperInclusiveLowerExclusive
    }
}
