using Morph.CSContracts.Util;
using Xunit;

namespace Morph.Tests.CSContracts;

// The SharePoint list import names its missing columns with ItemNamesWithBe(missing, "is", "are", InDoubleQuotes):
// the names come first, then the verb form for one or several.
public sealed class MessagesUtilTests
{
    [Fact]
    public void Missing_names_are_followed_by_the_verb_form_the_caller_passes()
    {
        Assert.Equal("\"A\" is", MessagesUtil.ItemNamesWithBe(new[] { "A" }, "is", "are", StringUtil.InDoubleQuotes));
        Assert.Equal("\"A\", \"B\" are", MessagesUtil.ItemNamesWithBe(new[] { "A", "B" }, "is", "are", StringUtil.InDoubleQuotes));
    }
}
