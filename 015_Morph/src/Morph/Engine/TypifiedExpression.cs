/*
 * Turns a typed expression, either a formula or a constant, into something the engine can use.
 * toFormula builds a Formula, parsing formulas against a dataset or wrapping a parsed constant.
 * evaluateOrFail instead yields a string result at once, running formulas with no dataset and
 * throwing when they produce an error. Any other expression type goes to systemfail.
 */
using System;
using System.Globalization;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataServices.Expressions;
using Morph.FSContracts;

namespace Morph.Engine
{
    public static class TypifiedExpression
    {
        public static Tuple<Formula, string[]> toFormula(ActionBase action, Dataset dataset, Model model, CSContracts.TypifiedExpression tt)
        {
            // A null Value becomes an empty string before parsing or trimming.
            var expression = tt.Value ?? string.Empty;
            switch (tt.Type)
            {
                case CSContracts.TypifiedExpressionType.Expression:
                    return Expressions.Formula.parseWithWarnings(action, dataset, model, expression);
                case CSContracts.TypifiedExpressionType.Constant:
                    var trimExpression = expression.Trim();
                    // The trimmed text is parsed with the invariant culture and '.' as the decimal
                    // mark, so " 3.5 " is read the same under any user locale; constants add no
                    // warnings.
                    return Tuple.Create(FormulaModule.fromCell(Cell.ParseNew(trimExpression, CultureInfo.InvariantCulture, '.')), new string[0]);
                default:
                    return Helper.systemfail<Tuple<Formula, string[]>>("unreachable");
            }
        }

        public static Tuple<string, string[]> evaluateOrFail(ActionBase action, CSContracts.TypifiedExpression expression, Model model)
        {
            switch (expression.Type)
            {
                case CSContracts.TypifiedExpressionType.Expression:
                    string[] warnings;
                    Cell str;
                    try
                    {
                        // This is parsed without a dataset and executed with no argument. If
                        // parsing or execution throws, the exception becomes an Error cell, so it
                        // fails through the same path below and drops any parse warnings.
                        var tupledArg = Expressions.Formula.parseGlobalWithWarnings(action, model, expression.Value);
                        warnings = tupledArg.Item2;
                        var f = tupledArg.Item1;
                        str = f.Execute.Invoke();
                    }
                    catch (Exception ex)
                    {
                        str = Cell.NewError(ex.Message);
                        warnings = new string[0];
                    }
                    // An Error cell, whether returned by the formula or made from a caught
                    // exception, is rethrown with its text in the message; any other cell returns
                    // its Content with the parse warnings.
                    switch (str.Tag)
                    {
                        case Cell.Tags.Error:
                            throw new Exception("Could not evaluate Formula " + ((Cell.Error) str).Item);
                        default:
                            return Tuple.Create(str.Content, warnings);
                    }
                case CSContracts.TypifiedExpressionType.Constant:
                    // Constants come back exactly as stored, neither trimmed nor parsed, unlike in
                    // toFormula.
                    return Tuple.Create(expression.Value, new string[0]);
                default:
                    return Helper.systemfail<Tuple<string, string[]>>("unreachable");
            }
        }
    }    
}
