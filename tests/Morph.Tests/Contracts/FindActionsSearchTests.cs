using Morph.CSContracts.FindActions;
using Xunit;

namespace Morph.Tests.Contracts;

// The recent searches of the Find Actions window: a search is kept once, whichever condition row was selected.
public class FindActionsSearchTests
{
    [Fact]
    public void Searches_differing_only_in_the_selected_row_are_equal()
    {
        var kept = new ActionSearch(new ActionSearchConditionCollection { new ActionSearchConditionIsDisabled(), new ActionSearchConditionIsFilter { IsNegated = true } });
        var shown = new ActionSearch(new ActionSearchConditionCollection { new ActionSearchConditionIsDisabled { IsSelected = true }, new ActionSearchConditionIsFilter { IsNegated = true } });

        Assert.True(kept.IsEqualTo(shown));
        Assert.Equal("Is disabled; not is filter", shown.ToString());
    }
}
