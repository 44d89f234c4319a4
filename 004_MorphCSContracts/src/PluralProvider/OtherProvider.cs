/*
 * Classifies every number, including zero, fractions and negatives, as OTHER and ignores the input
 * entirely.
 */
namespace Morph.CSContracts.PluralProvider;

public class OtherProvider : IPluralProvider
{
    public OtherProvider() { }

    /// <summary>
    /// IC Source: https://en-iso639.com/eg
    /// </summary>
    public PluralTypeEnum ComputePlural(decimal n) => PluralTypeEnum.OTHER;
}
