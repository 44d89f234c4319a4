/*
 * Turns a typed expression into either a formula bound to a dataset and model, or a single
 * evaluated string, each paired with the warnings raised while parsing. Both methods branch on the
 * expression type. An Expression goes through the engine's formula parser, a Constant is taken as
 * literal text, and any other type ends in a system failure. Evaluation uses the global parser
 * without a dataset, runs the formula at once, and turns an error result into a thrown exception.
 */
using System;
using System.Runtime.CompilerServices;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices.Expressions;
using Morph.Engine;
using TypifiedExpression = Morph.CSContracts.TypifiedExpression;

internal static class ExpressionCompiler
{
    internal static Tuple<Formula, string[]> ParseFormula(
        ActionBase action,
        Dataset dataset,
        Model model,
        TypifiedExpression expr)
    {
        // A null value is treated as empty text, so both branches below can read it without a null
        // check.
        var value = expr.Value == null ? string.Empty : expr.Value;

        switch (expr.Type)
        {
            case TypifiedExpressionType.Expression:
                return Morph.Engine.Expressions.Formula.parseWithWarnings(action, dataset, model, value);
            case TypifiedExpressionType.Constant:
                // outputFormat = constant -> expression = plain text value
                var textValue = value.Trim();
                // The trimmed text becomes a one-cell constant formula, so "  42 " yields a
                // formula over the cell made from "42". Constants never produce warnings.
                var newFormula = FormulaModule.fromCell(Cell.New(textValue));
                return new Tuple<Formula, string[]>(newFormula, Array.Empty<string>());
            default:
                return Helper.systemfail<Tuple<Formula, string[]>>(StringLookup.LookupString(-1667719146));
        }
    }

    internal static Tuple<string, string[]> EvaluateExpression(
        ActionBase action,
        TypifiedExpression expr,
        Model model)
    {
        switch (expr.Type)
        {
            case TypifiedExpressionType.Expression:
                Tuple<Cell, string[]> evaluated;
                try
                {
                    // Parsing and execution share the try block, so a failure in either one ends
                    // as an error cell instead of escaping.
                    var parsed = Morph.Engine.Expressions.Formula.parseGlobalWithWarnings(action, model, expr.Value);
                    var parsedSuccess = parsed.Item1;
                    evaluated = new Tuple<Cell, string[]>(parsedSuccess.Execute(), parsed.Item2);
                }
                catch (Exception exc)
                {
                    // A RuntimeWrappedException carries a thrown object that is not an Exception,
                    // so the text comes from that object rather than from the wrapper's message.
                    var message = exc is RuntimeWrappedException wrapped
                        ? Convert.ToString(wrapped.WrappedException)
                        : exc.Message;
                    evaluated = new Tuple<Cell, string[]>(Cell.NewError(message), Array.Empty<string>());
                }

                var cell = evaluated.Item1;
                // Error cells, whether from execution or from the catch above, are rethrown as a
                // plain Exception whose message is a looked-up prefix followed by the error text.
                // Any warnings from the parse are dropped in that case.
                if (cell is Cell.Error error)
                {
                    var newMsg = StringLookup.LookupString(-1667727538) + error.Item;
                    throw new Exception(newMsg);
                }
                return new Tuple<string, string[]>(cell.Content, evaluated.Item2);
            case TypifiedExpressionType.Constant:
                // Constants are returned as given, without the trimming that ParseFormula applies.
                return new Tuple<string, string[]>(expr.Value, Array.Empty<string>());
            default:
                return Helper.systemfail<Tuple<string, string[]>>(StringLookup.LookupString(-1667719146));
        }
    }
}
