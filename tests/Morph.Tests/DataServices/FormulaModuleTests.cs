using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions;
using Morph.DataServices.Expressions.Optimization;
using Morph.FSContracts;
using Morph.FSContracts.Types;
using Xunit;

namespace Morph.Tests.DataServices;

// FormulaModule.compile, the entry the engine uses: lexer, parser, optimizer (parameters resolved,
// constants folded) and compiler. Two things stop it before a row is read: a field read is built
// through CellExpressions, which looks the Cell method up by a hidden-string marker key
// (KeyNotFoundException '#925087144'), and every function call of every family (text, number, date,
// logic, conversion) is looked up by the parser (FunctionTable.lookup), which starts FunctionLibrary,
// whose tables look their methods up by marker keys (KeyNotFoundException '#-1288351459' in its type
// initializer). So the formulas here use parameters and operators only.
public class FormulaModuleTests
{
    private static readonly Dataset Rows = new Dataset(new[]
    {
        new Field("Size", new UncompressedColumn(new[] { Cell.NewNumber(1m), Cell.NewNumber(4m) })),
    });

    private static FormulaContext Context(params (string Name, FSharpOption<Cell> Value)[] parameters)
    {
        var values = MapModule.Empty<string, FSharpOption<Cell>>();
        foreach (var (name, value) in parameters) values = values.Add(name, value);
        var fields = MapModule.Empty<string, FormulaFieldInfo>().Add("Size", new FormulaFieldInfo("Size", 0, null));
        return new FormulaContext(new Project("p.morph", "p.morph", "1"), FSharpList<ModuleLocation>.Empty, values,
            FSharpOption<FSharpMap<string, FormulaFieldInfo>>.Some(fields), "Module1", null, null, null);
    }

    [Fact]
    public void Compiles_a_formula_and_evaluates_it_over_the_rows()
    {
        var formula = FormulaModule.handleError(FormulaModule.compile(Context(("rate", FSharpOption<Cell>.Some(Cell.NewNumber(2m)))), "{rate} * 5 + 1"));

        Assert.Equal(new[] { "rate" }, formula.MetaInfo.Parameters);
        Assert.Equal(new[] { Cell.NewNumber(11m), Cell.NewNumber(11m) }, new[] { formula.Execute(0, Rows), formula.Execute(1, Rows) });
    }

    // The logic family runs as operators (IF ... THEN ... ELSE, AND, NOT, comparisons), folded by the
    // optimizer; the logic functions (ISEMPTY, TRUE, ...) stop in the parser like every other function.
    [Fact]
    public void Evaluates_the_logic_operators_over_the_rows()
    {
        var formula = FormulaModule.handleError(FormulaModule.compile(Context(("rate", FSharpOption<Cell>.Some(Cell.NewNumber(2m)))),
            "IF {rate} > 1 AND NOT ({rate} > 5) THEN \"in\" & \" range\" ELSE \"out\""));

        Assert.Equal(new[] { Cell.NewText("in range"), Cell.NewText("in range") }, new[] { formula.Execute(0, Rows), formula.Execute(1, Rows) });
    }

    // The parser's levels, tightest first: & (15), * / (12), + - (10), as the maps of FormulaParsers
    // come: so {rate} * 3 & 4 multiplies {rate} by the text "34".
    [Fact]
    public void Concatenation_binds_tighter_than_arithmetic()
    {
        var context = Context(("rate", FSharpOption<Cell>.Some(Cell.NewNumber(2m))));
        var grouped = FormulaModule.handleError(FormulaModule.compile(context, "({rate} * 3) & 4"));
        var plain = FormulaModule.handleError(FormulaModule.compile(context, "{rate} * 3 & 4"));

        Assert.Equal(Cell.NewText("64"), grouped.Execute(0, Rows));
        Assert.True(plain.Execute(0, Rows).IsError);
    }

    // The lexer's escapes, comments and date literals (days as numbers), through the whole pipeline.
    [Fact]
    public void Reads_escaped_quotes_comments_and_date_literals()
    {
        var formula = FormulaModule.handleError(FormulaModule.compile(Context(), "'it\\'s ' & (#2020-01-03# - #2020-01-01#) /* days */ // end"));

        Assert.Equal(Cell.NewText("it's 2"), formula.Execute(0, Rows));
    }

    [Fact]
    public void The_optimizer_reports_unknown_fields_and_parameters()
    {
        var missingField = Assert.Throws<Exception>(() => FormulaModule.handleError(FormulaModule.compile(Context(), "1 + [Missing]")));
        Assert.Equal("Cannot find field named [Missing] at position 5", missingField.Message);

        var unknown = FormulaModule.compile(Context(), "{rate} * 5");
        Assert.Equal(FormulaError.NewOptimizationError(OptimizationError.NewCannotFindParameter("rate")), unknown.ErrorValue.Error);

        var notEvaluated = FormulaModule.compile(Context(("rate", null)), "{rate} * 5");
        Assert.Equal(FormulaError.NewOptimizationError(OptimizationError.NewParameterNotEvaluated("rate")), notEvaluated.ErrorValue.Error);
    }

    // The parser tries the formula's forms in order (only separators, "= expression", statements and an expression)
    // and reports the last form's error: where the expression breaks, not the first form's "end expected" at position 1.
    [Fact]
    public void A_syntax_error_is_reported_at_the_token_that_breaks_the_formula()
    {
        var error = Assert.Throws<Exception>(() => FormulaModule.handleError(FormulaModule.compile(Context(), "1 + * 2")));

        Assert.Equal("Unexpected * at position 5", error.Message);
    }
}
