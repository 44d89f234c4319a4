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
}
