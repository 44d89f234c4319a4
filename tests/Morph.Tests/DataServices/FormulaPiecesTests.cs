using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions;
using Morph.DataServices.Expressions.Library;
using Morph.DataServices.Expressions.Lexing;
using Morph.DataServices.Expressions.Library.Evaluation;
using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.DataServices.Expressions.Optimization;
using Morph.DataServices.Expressions.Parsing;
using Morph.FSContracts;
using Xunit;
using EvalOperators = Morph.DataServices.Expressions.Library.Evaluation.Operators;

namespace Morph.Tests.DataServices;

// A formula with fields and functions can't be run end to end (a field read and the function table
// stop at hidden-string marker keys, see FormulaModuleTests): these tests take the pieces, the lexer,
// the missing-field check of the optimizer, the operator table and the evaluation functions, in the
// order the engine uses them.
public class FormulaPiecesTests
{
    private static List<TokenInfo> Lex(string text)
    {
        var tokens = new List<TokenInfo>();
        var lexer = LexerModule.create(text);
        while (true)
        {
            var step = LexerModule.next(lexer);
            Assert.True(step.IsOk, text);
            if (step.ResultValue == null)
                return tokens;
            lexer = step.ResultValue.Value.Item1;
            if (!Equals(step.ResultValue.Value.Item2.Token, Token.Whitespace))
                tokens.Add(step.ResultValue.Value.Item2);
        }
    }

    // An operator as the evaluator takes it from the operator table.
    private static Cell Op(Operator op, params Cell[] args) => OperatorTable.getOperation(op).Evaluate.Invoke(args);

    // IF LEFT([City], 2) = "Os" AND ASNUMBER([Size]) > 0 THEN ROUND(ASNUMBER([Size]), 1) ELSE 0, over
    // three rows whose Size is text.
    [Fact]
    public void Lexes_checks_and_evaluates_a_formula_over_rows()
    {
        const string formula = "IF left([City], 2) = \"Os\" AND asNumber([Size]) > 0 THEN ROUND(asNumber([Size]), 1) ELSE 0";
        var tokens = Lex(formula).Select(t => t.Token).ToArray();
        Assert.Equal(new[]
        {
            Token.IF, Token.NewFunction("left"), Token.LParen, Token.NewField("City"), Token.Comma, Token.NewNumber(2m), Token.RParen,
            Token.EQ, Token.NewText("Os"), Token.AND, Token.NewFunction("asNumber"), Token.LParen, Token.NewField("Size"), Token.RParen, Token.GT, Token.NewNumber(0m),
            Token.THEN, Token.NewFunction("ROUND"), Token.LParen, Token.NewFunction("asNumber"), Token.LParen, Token.NewField("Size"), Token.RParen, Token.Comma, Token.NewNumber(1m), Token.RParen,
            Token.ELSE, Token.NewNumber(0m),
        }, tokens);

        // LEFT([City], 2) as the parser builds it; the optimizer finds both fields of the dataset.
        var left = new AstNodeInfo(AstNode.NewRegularOperationCall(
            new OperationCallInfo(OperationType.NewFunctionType("LEFT"), 2, false, null, null),
            new[]
            {
                new AstNodeInfo(AstNode.NewRefField("City"), new FormulaLocation(8, 13)),
                new AstNodeInfo(AstNode.NewArgument(Cell.NewNumber(2m)), new FormulaLocation(16, 16)),
            }), new FormulaLocation(3, 17));
        var fields = MapModule.OfSeq(new[]
        {
            System.Tuple.Create("City", new FormulaFieldInfo("City", 0, null)),
            System.Tuple.Create("Size", new FormulaFieldInfo("Size", 1, null)),
        });
        Assert.Null(MissingFieldUsageVisitor.visitAST(fields, left));

        var rows = new[]
        {
            new[] { Cell.NewText("Oslo"), Cell.NewText("2.25") },
            new[] { Cell.NewText("Rome"), Cell.NewText("3.5") },
            new[] { Cell.NewText("Osaka"), Cell.NewText("-1") },
        };
        var results = rows.Select(row =>
        {
            Cell size = FunctionsMisc.funAsNumber(row[1]);
            Cell condition = Op(Operator.And,
                Op(Operator.Equal, FunctionsText.funLeft(row[0], Cell.NewNumber(2m)), Cell.NewText("Os")),
                Op(Operator.Greater, size, Cell.NewNumber(0m)));
            return Op(Operator.If, condition, FunctionsNumber.funRound(size, Cell.NewNumber(1m)), Cell.NewNumber(0m));
        }).ToArray();

        // ROUND rounds the midpoint 2.25 to even.
        Assert.Equal(new[] { Cell.NewNumber(2.2m), Cell.NewNumber(0m), Cell.NewNumber(0m) }, results);
    }

    [Fact]
    public void A_text_left_open_is_a_lexer_error()
    {
        var step = LexerModule.next(LexerModule.create("\"Oslo"));

        Assert.True(step.IsError);
        Assert.Equal(LexerError.EndOfInputInString, step.ErrorValue.Error);
    }

    [Fact]
    public void Functions_give_error_cells_on_bad_arguments()
    {
        Assert.True(EvalOperators.opIf(Cell.Nothing, Cell.NewNumber(1m), Cell.NewNumber(2m)).IsError);
        Assert.True(FunctionsText.funLeft(Cell.NewText("Oslo"), Cell.NewNumber(-1m)).IsError);
        Assert.True(FunctionsNumber.funRound(Cell.NewNumber(1m), Cell.NewNumber(29m)).IsError);
        Assert.True(FunctionsMisc.funAsNumber(Cell.NewText("1e3")).IsError);
    }

    // SQUARE of a number whose square is past the decimal range gives an error cell, as the other
    // number functions do on overflow, not an OverflowException that stops the run.
    [Fact]
    public void Square_past_the_decimal_range_is_an_error_cell()
    {
        Assert.Equal(Cell.NewNumber(16m), FunctionsNumber.funSquare(Cell.NewNumber(4m)));
        Assert.True(FunctionsNumber.funSquare(Cell.NewNumber(1000000000000000m)).IsError);
    }
}
