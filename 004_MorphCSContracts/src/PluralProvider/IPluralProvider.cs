/*
 * Maps a decimal number to the plural category that selects wording for it.
 */
namespace Morph.CSContracts.PluralProvider
{
    public interface IPluralProvider
    {
        PluralTypeEnum ComputePlural(decimal n);
    }
}
