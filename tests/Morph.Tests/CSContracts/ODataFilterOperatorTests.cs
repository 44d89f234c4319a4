using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Xunit;

namespace Morph.Tests.CSContracts;

// ODataFilter links its condition with "and" for And, nothing for None and "or" for the third operator.
public sealed class ODataFilterOperatorTests
{
    [Fact]
    public void Filter_linked_by_or_reads_or()
    {
        var filter = new ODataFilter
        {
            SelectedField = "Id",
            Condition = ODataFilterComparisonOperator.GreaterThan,
            ComparisonValue = new TypifiedTextDate("2", TypifiedTextDateType.Text),
            FilterOperator = ODataFilterOperator.Or,
        };

        Assert.Equal("or Id gt 2L", filter.GetQueryPart(null, ODataColumnType.Int64));
    }

    // Before OData V4 a Contains condition is the substringof(value, field) call.
    [Fact]
    public void Contains_before_odata_v4_is_a_substringof_call()
    {
        var filter = new ODataFilter
        {
            SelectedField = "Name",
            Condition = ODataFilterComparisonOperator.Contains,
            ComparisonValue = new TypifiedTextDate("abc", TypifiedTextDateType.Text),
            FilterOperator = ODataFilterOperator.And,
        };

        Assert.Equal("and substringof('abc', Name)", filter.GetQueryPart(null, ODataColumnType.String, false));
    }

    // A group is linked by its own operator, and its children, each led by theirs, are joined by a space.
    [Fact]
    public void Group_of_filters_keeps_each_child_operator_apart()
    {
        var group = new ODataFilter
        {
            FilterType = ODataFilterType.GroupOfFilters,
            FilterOperator = ODataFilterOperator.And,
            GroupFilter =
            [
                new ODataFilter { SelectedField = "Id", Condition = ODataFilterComparisonOperator.GreaterThan, ComparisonValue = new TypifiedTextDate("2", TypifiedTextDateType.Text), FilterOperator = ODataFilterOperator.None },
                new ODataFilter { SelectedField = "Id", Condition = ODataFilterComparisonOperator.LessThan, ComparisonValue = new TypifiedTextDate("5", TypifiedTextDateType.Text), FilterOperator = ODataFilterOperator.Or },
            ],
        };

        Assert.Equal("and ( Id gt 2L or Id lt 5L)", group.GetQueryPart(null, ODataColumnType.Int64));
    }
}
