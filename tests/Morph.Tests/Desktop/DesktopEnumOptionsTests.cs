using Morph.CSContracts;
using Morph.CSContracts.Util;
using Xunit;

namespace Morph.Tests.Desktop;

// The desktop's option boxes list an enum's values by their descriptions (007 and 013 EnumComboBox.Initialize, 010
// RadioButtonGroup.SetEnumOptions, SdVerificationControl), and some select the option at the value's number; a value
// that the enum names more than once (the decimal separator's Dot also as Point and Period) is one option.
public class DesktopEnumOptionsTests
{
    [Fact]
    public void A_value_named_more_than_once_is_one_option_at_its_number()
    {
        Assert.Equal(new[] { "Dot", "Comma", "AdhereTo_AUX_StandardSetting" }, EnumUtil.GetEnumDescriptions<DecimalSeparator>());
        string[] options = LocalizedEnumUtil.GetEnumDescriptions<DecimalSeparator>();
        Assert.Equal(DecimalSeparator.Comma, EnumUtil.GetEnumFromDescription(options[(int)DecimalSeparator.Comma], typeof(DecimalSeparator)));
    }
}
