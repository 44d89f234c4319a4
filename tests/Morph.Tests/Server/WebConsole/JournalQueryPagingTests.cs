using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Helper;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// A journal page asks for one record more than it shows (to tell whether a next page exists): the first page
// (no or an unreadable token) reads the newest records, a token continues below it going back and above it going
// forward.
public class JournalQueryPagingTests
{
    sealed class Builder : JournalQueryBuilder
    {
        public JournalPaging Paging => parsePaging(_parsedContinuationToken, _directionDto, _itemsCount);
    }

    [Theory]
    [InlineData(null, NavigationDirectionDto.Forward, JournalSortOrder.Descending, -1L)]
    [InlineData("120", NavigationDirectionDto.Backward, JournalSortOrder.Descending, 120L)]
    [InlineData("120", NavigationDirectionDto.Forward, JournalSortOrder.Ascending, 120L)]
    public void A_page_continues_from_its_token_in_its_direction(string token, NavigationDirectionDto direction, JournalSortOrder order, long bound)
    {
        var builder = new Builder();
        builder.WithContinuationToken(token).WithDirection(direction).WithMaxItems(20);

        var paging = builder.Paging;

        Assert.Equal(order, paging.SortOrder);
        Assert.Equal(21, paging.ItemsCount);
        if (bound < 0)
        {
            Assert.Null(paging.ContinuationToken);
            return;
        }
        Assert.Equal((ulong)bound, paging.ContinuationToken.Value.Item);
        Assert.Equal(direction == NavigationDirectionDto.Backward, paging.ContinuationToken.Value.IsLT);
    }

    // The largest page size (65535, the most a ushort holds) still asks for records, one more being past its range.
    [Fact]
    public void A_page_of_the_largest_size_asks_for_records()
    {
        var builder = new Builder();
        builder.WithMaxItems(ushort.MaxValue);

        Assert.Equal(ushort.MaxValue, builder.Paging.ItemsCount);
    }
}
