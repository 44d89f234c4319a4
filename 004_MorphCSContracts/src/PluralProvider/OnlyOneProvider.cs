/*
 * Returns ONE only when the number equals exactly 1 (so 1.0 counts too), and MANY otherwise.
 */
namespace Morph.CSContracts.PluralProvider;

public class OnlyOneProvider : IPluralProvider
{
    public OnlyOneProvider() { }

    public PluralTypeEnum ComputePlural(decimal n) => n == 1M ? PluralTypeEnum.ONE : PluralTypeEnum.MANY;
}
