/*
 * Lists the plural categories IPluralProvider.ComputePlural can return.
 */
namespace Morph.CSContracts.PluralProvider
{
    public enum PluralTypeEnum
    {
        ZERO,
        ONE,
        TWO,
        OTHER,
        FEW,
        MANY
    }
}
