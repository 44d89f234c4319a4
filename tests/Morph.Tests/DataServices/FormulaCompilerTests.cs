using Microsoft.FSharp.Collections;
using Morph.DataServices.Expressions;
using Morph.DataServices.Expressions.Compilation;
using Morph.DataServices.Expressions.Parsing;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.DataServices;

// The engine's compiler, from its entry point, with the formula as the parser builds it (the whole
// pipeline from text runs in FormulaModuleTests).
public class FormulaCompilerTests
{
    private static readonly FormulaLocation At = new FormulaLocation(0, 0);

    private static AstNodeInfo Node(AstNode node) => new AstNodeInfo(node, At);

    // size := 30; total := size; total, through compileGlobal: the statements run in order and each
    // variable carries its value on. This is as far as the compiler goes: any operator (3 * 10, 3 > 2,
    // a field of the dataset's rows read through compile) is built through CellExpressions, which looks
    // the Cell method up by a hidden-string marker key and throws KeyNotFoundException.
    [Fact]
    public void Compiles_statements_and_evaluates_the_result()
    {
        var formula = new ParsedFormula(
            ListModule.OfSeq(new[]
            {
                Statement.NewAssign("size", Node(AstNode.NewArgument(Cell.NewNumber(30m)))),
                Statement.NewAssign("total", Node(AstNode.NewVariable("size"))),
            }),
            Node(AstNode.NewVariable("total")));

        var evaluate = Compiler.compileGlobal(formula);

        Assert.Equal(Cell.NewNumber(30m), evaluate());
    }
}
