/*
 * Returns ONE for numbers from 0 up to but not including 2, and OTHER for all others, including
 * negatives.
 */
namespace Morph.CSContracts.PluralProvider;

public class ZeroToTwoExcludedProvider : IPluralProvider
{
    public ZeroToTwoExcludedProvider() { }

    /// <summary>
    /// IC Source: https://en-iso639.com/br
    /// </summary>
    public PluralTypeEnum ComputePlural(decimal n) => IsInRange(n, 0M, 2M) ? PluralTypeEnum.ONE : PluralTypeEnum.OTHER;

    /// <summary>
    /// The lower bound is inclusive and the upper is exclusive: 0 and 1.5 give true, 2 gives false.
    /// </summary>
    private bool IsInRange(decimal value, decimal min, decimal maxExclusive) => min <= value && value < maxExclusive;
}
