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
}
