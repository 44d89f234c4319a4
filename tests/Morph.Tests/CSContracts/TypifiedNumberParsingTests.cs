using Morph.CSContracts;
using Xunit;

namespace Morph.Tests.CSContracts;

// A literal number setting is a number only when its whole text reads as one (NumberUtil.ParseTextToNumber, which the
// .xlsx writer also asks whether a header "reads as a number"): a text with a number inside it is no number.
public sealed class TypifiedNumberParsingTests
{
    [Fact]
    public void Literal_is_a_number_only_when_its_whole_text_is_one()
    {
        Assert.Equal(12.5m, new TypifiedNumber("12.5", TypifiedNumberType.Number).DecimalNumberValue);
        Assert.Null(new TypifiedNumber("Column 1", TypifiedNumberType.Number).DecimalNumberValue);
    }
}
