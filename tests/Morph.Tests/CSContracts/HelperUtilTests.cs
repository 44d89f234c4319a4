using Morph.CSContracts.Util;
using Xunit;

namespace Morph.Tests.CSContracts;

// The e-mail boxes (ValidateEmail of the text boxes) ask IsValidEmail about their trimmed text, which is empty when
// the box was left empty: that is an invalid address, not an error.
public sealed class HelperUtilTests
{
    [Fact]
    public void An_empty_email_box_is_an_invalid_address()
    {
        Assert.False(HelperUtil.IsValidEmail(""));
    }
}
