using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.DataServices;

// Text functions of the formula library, called directly as the evaluator calls them (the function
// table stops at hidden-string marker keys, see FormulaModuleTests).
public class FormulaTextFunctionsTests
{
    // ISEMAIL matches the address pattern of FunctionsText, which the module's shared state holds.
    [Fact]
    public void IsEmail_tells_an_address_from_plain_text()
    {
        Assert.Equal(Cell.NewBoolean(true), FunctionsText.funIsEmail(Cell.NewText("Ann <ann@example.org>")));
        Assert.Equal(Cell.NewBoolean(false), FunctionsText.funIsEmail(Cell.NewText("no address here")));
    }

    // PARSEFLOAT reads an invariant number; a text that is none gives an error cell, not a throw.
    [Fact]
    public void ParseFloat_gives_an_error_cell_for_a_text_that_is_no_number()
    {
        Assert.Equal(Cell.NewNumber(-1500m), FunctionsText.funParseFloat(Cell.NewText(" -1.5e3 ")));
        Assert.True(FunctionsText.funParseFloat(Cell.NewText("1,5")).IsError);
    }

    // FIND, KEEPBEFORE and KEEPAFTER count the nth occurrence from the start, or from the end when
    // n is negative; n = 0 is refused.
    [Fact]
    public void Occurrences_count_from_the_end_for_a_negative_n()
    {
        var text = Cell.NewText("a,b,c");
        var comma = Cell.NewText(",");

        Assert.Equal(Cell.NewNumber(2m), FunctionsText.funFind(text, comma, Cell.NewNumber(-2m)));
        Assert.Equal(Cell.NewText("a,b"), FunctionsText.funKeepBefore(text, comma, Cell.NewNumber(-1m)));
        Assert.Equal(Cell.NewText("c"), FunctionsText.funKeepAfter(text, comma, Cell.NewNumber(2m)));
        Assert.True(FunctionsText.funFind(text, comma, Cell.NewNumber(0m)).IsError);
    }

    // The set functions split on the separator, trim and drop blank tags; the result keeps the
    // first list's order.
    [Fact]
    public void Set_functions_work_on_separated_tags()
    {
        var comma = Cell.NewText(",");

        Assert.Equal(Cell.NewText("a,b,c"), FunctionsText.funSetUnion(Cell.NewText("a, b"), Cell.NewText("b,c,"), comma));
        Assert.Equal(Cell.NewText("a,c"), FunctionsText.funSetIntersection(Cell.NewText("a,b,c"), Cell.NewText("c,a"), comma));
        Assert.Equal(Cell.NewText("a,c"), FunctionsText.funSetDifference(Cell.NewText("a,b,c"), Cell.NewText("b"), comma));
        Assert.Equal(Cell.NewBoolean(true), FunctionsText.funSetContainsAll(Cell.NewText("a,b,c"), Cell.NewText("c,a"), comma));
    }
}
