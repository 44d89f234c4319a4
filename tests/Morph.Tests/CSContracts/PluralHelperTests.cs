using System.Globalization;
using Morph.CSContracts.PluralProvider;
using Xunit;

namespace Morph.Tests.CSContracts;

// GetPlural words a count by the plural form the chooser of the resource culture gives: French counts zero and
// fractions below two as one, Danish counts only one as one.
public sealed class PluralHelperTests
{
    [Fact]
    public void A_count_of_zero_is_singular_in_French_and_plural_in_Danish()
    {
        Assert.Equal(PluralTypeEnum.ONE, PluralHelper.GetPluralChooser(new CultureInfo("fr-FR")).ComputePlural(0M));
        Assert.Equal(PluralTypeEnum.ONE, PluralHelper.GetPluralChooser(new CultureInfo("fr-FR")).ComputePlural(1.5M));
        Assert.NotEqual(PluralTypeEnum.ONE, PluralHelper.GetPluralChooser(new CultureInfo("da-DK")).ComputePlural(0M));
        Assert.Equal(PluralTypeEnum.ONE, PluralHelper.GetPluralChooser(new CultureInfo("da-DK")).ComputePlural(1M));
    }
}
