using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Xunit;

namespace Morph.Tests.Desktop;

// The desktop's option boxes list an enum's values by their descriptions (007 and 013 EnumComboBox.Initialize, 010
// RadioButtonGroup.SetEnumOptions, SdVerificationControl), and some select the option at the value's number; a value
// that the enum names more than once (the decimal separator's Dot also as Point and Period, the catalog's remote
// folder also as Folder) is one option, under the description of its first name.
public class DesktopEnumOptionsTests
{
    [Fact]
    public void A_value_named_more_than_once_is_one_option_at_its_number_under_its_description()
    {
        Assert.Equal(new[] { "Dot", "Comma", "AdhereTo_AUX_StandardSetting" }, EnumUtil.GetEnumDescriptions<DecimalSeparator>());
        string[] options = LocalizedEnumUtil.GetEnumDescriptions<DecimalSeparator>();
        Assert.Equal(DecimalSeparator.Comma, EnumUtil.GetEnumFromDescription(options[(int)DecimalSeparator.Comma], typeof(DecimalSeparator)));
        Assert.Equal("Remote folder", EnumUtil.GetEnumDescription(CatalogResultType.RemoteFolder));
    }
}
