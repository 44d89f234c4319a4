/*
 * Stops a pipeline by throwing when a halt action's condition is met, and otherwise passes the
 * input dataset's fields through unchanged. HaltAndGetFields settles the two row-count modes
 * itself and hands the condition modes to ExecuteHalt. ExecuteHalt parses the condition and then
 * either evaluates it once or, when it references columns, checks it row by row through
 * ValidateAllRowsTrue or ValidateNoRowsTrue. Every halt goes through FailWithMessage, so a custom
 * ErrorMessage on the action replaces each default halt text. Errors from non-boolean results are
 * thrown directly, so a custom message never hides them.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts;
using HaltAction = Morph.CSContracts.Actions.HaltAction;
using Morph.CSContracts.Actions;

namespace Morph.Engine {
     static class Halt {
        /// Throw with the currently set error message, or the default one.
        internal static T FailWithMessage<T>(HaltAction a, string s) { 
            string msg = string.IsNullOrEmpty(a.ErrorMessage) ? s : a.ErrorMessage;
            throw new Exception(msg);
        }

        /// <summary>
        /// Halts only when every row evaluates to true. The first false row ends the check without
        /// halting.
        /// </summary>
        internal static void ValidateAllRowsTrue(HaltAction a, Dataset table, int length, ExpressionLambda condition, Unit u) { 
            // An empty table can never have all rows true, so HaltIfTableIsEmpty alone decides
            // whether an empty table halts.
            if ((length == 0) && a.HaltIfTableIsEmpty) { FailWithMessage<Unit>(a, "Halt condition is met, because dataset has zero rows."); }
            if ((length == 0) && (!(a.HaltIfTableIsEmpty))) { return; }
            bool found = true;
            int index = 0;
            // found stays true only while each row evaluated so far is true.
            while ((index < length) && found) { 
                var x = FSharpFunc<Dataset, int>.InvokeFast<Cell>(condition.expr, table, index);
                if ((x is Cell.Boolean) && ((Cell.Boolean)x).Item) { index++; continue; }
                if ((x is Cell.Boolean) && (!(((Cell.Boolean)x).Item))) { found = false; break; }
                // Any result that is not a Cell.Boolean aborts at once. The row is reported
                // 1-based, so index 4 is shown as row '5'.
                string err = FSharpFunc<int, string>.InvokeFast<string>(
                    PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(
                        new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("Halt action error:\nexpression evaluation returned a value on row '%d', which is not boolean ('%s').")
                    ), index + 1, x.ToString());
                throw new Exception(err);
            };
            // Reached with found true only after all length rows were true.
            if (found) { FailWithMessage<Unit>(a, "Halt condition is met, because expression has evaluated to 'true'."); return; }
        }

        /// <summary>
        /// Halts at the first row that evaluates to true. If every row is false, it returns without
        /// halting.
        /// </summary>
        internal static void ValidateNoRowsTrue(HaltAction a, Dataset table, int length, ExpressionLambda condition, Unit u) { 
            if ((length == 0) && a.HaltIfTableIsEmpty) { FailWithMessage<Unit>(a, "Halt condition is met, because dataset has zero rows."); }
            if ((length == 0) && (!(a.HaltIfTableIsEmpty))) { return; }
            int index = 0;
            while (index < length) { 
                var x = FSharpFunc<Dataset, int>.InvokeFast<Cell>(condition.expr, table, index);
                // FailWithMessage throws, so the break is never reached.
                if ((x is Cell.Boolean) && ((Cell.Boolean)x).Item) { FailWithMessage<Unit>(a, "Halt condition is met, because expression has evaluated to 'true'."); break; }
                if ((x is Cell.Boolean) && (!(((Cell.Boolean)x).Item))) { index++; continue; }
                // Same 1-based row report as in ValidateAllRowsTrue, so the first non-boolean row
                // stops the scan.
                string err = FSharpFunc<int, string>.InvokeFast<string>(
                    PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(
                        new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("Halt action error:\nexpression evaluation returned a value on row '%d', which is not boolean ('%s').")
                    ), index + 1, x.ToString());
                throw new Exception(err); 
            };
            return;
        }

        /// <summary>
        /// Modes other than the two condition modes fall to default and do nothing. This includes
        /// the row-count modes whose count test did not fire in HaltAndGetFields.
        /// </summary>
        internal static void ExecuteHalt(
            HaltAction a, 
            Dataset table, 
            int length, 
            Model m,
            HaltMode mode,
            Unit u) { 
            ExpressionLambda condition;
            Cell x;
            string err;
            switch (mode) { 
                case HaltMode.IfAllRowsMatch:
                    condition = ExpressionParser.parse(table, m, a.Condition);
                    // A non-empty ReferencedColumns list has a non-null TailOrNull, so only
                    // conditions that read columns are checked per row.
                    if (condition.ExpressionText.ReferencedColumns.TailOrNull != null) { ValidateAllRowsTrue(a, table, length, condition, null); break; }                    
                    // A condition that references no columns gives the same value on any row, so
                    // it is evaluated once at row 0.
                    x = FSharpFunc<Dataset, int>.InvokeFast<Cell>(condition.expr, table, 0);
                    if ((x is Cell.Boolean) && ((Cell.Boolean)x).Item) { FailWithMessage<Unit>(a, "Halt condition is met, because expression has evaluated to 'true'."); break; }
                    if ((x is Cell.Boolean) && (!(((Cell.Boolean)x).Item))) { break; }
                    err = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(
                        new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Halt action error:\nexpression evaluation returned a value which is not boolean ('%s').")
                        ).Invoke(x.ToString());
                    throw new Exception(err);
                // Mirrors IfAllRowsMatch, but a column-dependent condition halts if any single row
                // is true.
                case HaltMode.IfAnyRowMatches:
                    condition = ExpressionParser.parse(table, m, a.Condition);
                    if (condition.ExpressionText.ReferencedColumns.TailOrNull != null) { ValidateNoRowsTrue(a, table, length, condition, null); break; }                    
                    x = FSharpFunc<Dataset, int>.InvokeFast<Cell>(condition.expr, table, 0);
                    if ((x is Cell.Boolean) && ((Cell.Boolean)x).Item) { FailWithMessage<Unit>(a, "Halt condition is met, because expression has evaluated to 'true'."); break; }
                    if ((x is Cell.Boolean) && (!(((Cell.Boolean)x).Item))) { break; }
                    err = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(
                        new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Halt action error:\nexpression evaluation returned a value which is not boolean ('%s').")
                        ).Invoke(x.ToString());
                    throw new Exception(err);
                default: break;
            }
        }

        internal static Field[] HaltAndGetFields(EvaluationContext context, HaltAction action) {
            var table = action.FirstInput.Dataset;
            var count = table.Length;
            var model = context.Model;
            var mode = action.Mode;
            // The empty and not-empty modes are decided from the row count alone, without parsing
            // any condition.
            if ((mode == HaltMode.IfTableIsEmpty) && (count == 0)) {
                FailWithMessage<Unit>(action, "Halt condition is met, because dataset has zero rows.");
            } else { 
                if ((mode == HaltMode.IfTableIsNotEmpty) && (count > 0)) { 
                FailWithMessage<Unit>(action, "Halt condition is met, because dataset has more than zero rows.");
                } else { 
                    ExecuteHalt(action, table, count, model, mode, null);                
                }
            }
            // When no halt occurs, the input's fields are returned as the output.
            return table.Fields;
        }

    }
}
