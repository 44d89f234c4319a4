/*
 * Decides whether a conditional Derive action fails by evaluating its condition against the first
 * input dataset, either row by row or once. It then marks the action and its parent table and
 * picks the output fields. GetDerivedFields is the entry point and chooses a check by
 * ConditionalDeriveMode. The two row checks share parsing, empty-input and type rules and differ
 * only in which boolean ends the scan. The combiner and applier pairs wrap the curried formatter
 * that builds error messages carrying a row number.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using System;
using System.Diagnostics;

namespace Morph.Engine
{
    /// This class is used to evaluate Derive actions
    internal static class Derive
    {
        /// <summary>
        /// Returns true as soon as a row's condition evaluates to false, and false when rows 0 to
        /// cnt-1 all evaluate true. Example: with cnt 3 and results true, false, true, row 0 moves
        /// num to 1, row 1 sets isSeen and the loop stops, so the result is true and row 2 is never
        /// evaluated.
        /// </summary>
        internal static bool IsConditionSatisfiedByAnyRow(DeriveTableAction controls, Dataset ds, int cnt, Model interpretEnv, bool emptyIn, Unit unitVar)
        {
            Cell value;
            Cell.Boolean boolean;
            // The condition is parsed afresh on every call against this dataset and interpretEnv.
            ExpressionLambda expr = ExpressionParser.parse(ds, interpretEnv, controls.Condition);
            // A non-empty type list on the parsed function selects per-row evaluation; an empty
            // one falls through to a single evaluation at index 0.
            if (expr.func.type_.TailOrNull != null)
            {
                // With no rows the condition is never evaluated, and the action's
                // SkipIfTableIsEmpty setting is returned as the result.
                if (emptyIn)
                {
                    return controls.SkipIfTableIsEmpty;
                }
                bool isSeen = false;
                int num = 0;
                while (num < cnt && !isSeen)
                {
                    // expr.fn is curried over the dataset and a row index; InvokeFast supplies
                    // both in one call.
                    value = FSharpFunc<Dataset, int>.InvokeFast<Cell>(expr.fn, ds, num);
                    boolean = value as Cell.Boolean;
                    if (boolean == null)
                    {
                        // A non-boolean cell ends the scan with an exception whose text carries a
                        // 1-based row number and the cell's text, so index 4 is reported as 5.
                        FSharpFunc<int, FSharpFunc<string, string>> f = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("Expected '%d. %s' at Derive if condition to be of type bool."));
                        string str = FSharpFunc<int, string>.InvokeFast<string>(new Derive.IntMessageCombiner(f), num + 1, value.ToString());
                        throw new Exception(str);
                    }
                    if (boolean.Item)
                    {
                        num++;
                    }
                    else
                    {
                        isSeen = true;
                    }
                }
                return isSeen;
            }
            // Scalar form: evaluated once at row 0 whatever cnt or emptyIn are, and the boolean is
            // negated, so a false condition gives true.
            value = FSharpFunc<Dataset, int>.InvokeFast<Cell>(expr.fn, ds, 0);
            boolean = value as Cell.Boolean;
            if (boolean != null)
            {
                return !boolean.Item;
            }
            string str2 = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Expected '%s' at Derive if condition to be of type bool.")).Invoke(value.ToString());
            throw new Exception(str2);
        }

        /// <summary>
        /// Mirror of the scan above: it stops at the first row that evaluates true and returns the
        /// negation, so the result is true only when every scanned row is false. Example: results
        /// false, true set isSeen at row 1 and give false.
        /// </summary>
        internal static bool IsConditionViolatedByAnyRow(DeriveTableAction controls, Dataset ds, int cnt, Model interpretEnv, bool emptyIn, Unit unitVar)
        {
            Cell value;
            Cell.Boolean boolean;
            ExpressionLambda expr = ExpressionParser.parse(ds, interpretEnv, controls.Condition);
            if (expr.func.type_.TailOrNull != null)
            {
                if (emptyIn)
                {
                    return controls.SkipIfTableIsEmpty;
                }
                bool isSeen = false;
                int num = 0;
                while (num < cnt && !isSeen)
                {
                    value = FSharpFunc<Dataset, int>.InvokeFast<Cell>(expr.fn, ds, num);
                    boolean = value as Cell.Boolean;
                    if (boolean == null)
                    {
                        FSharpFunc<int, FSharpFunc<string, string>> f = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("Expected '%d. %s' at Derive if condition to be of type bool."));
                        string str = FSharpFunc<int, string>.InvokeFast<string>(new Derive.IndexMessageCombiner(f), num + 1, value.ToString());
                        throw new Exception(str);
                    }
                    if (boolean.Item)
                    {
                        isSeen = true;
                    }
                    else
                    {
                        num++;
                    }
                }
                return !isSeen;
            }
            value = FSharpFunc<Dataset, int>.InvokeFast<Cell>(expr.fn, ds, 0);
            boolean = value as Cell.Boolean;
            if (boolean != null)
            {
                return !boolean.Item;
            }
            string str2 = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Expected '%s' at Derive if condition to be of type bool.")).Invoke(value.ToString());
            throw new Exception(str2);
        }

        /// Function for table metadata
        internal static Field[] GetDerivedFields(EvaluationContext context, DeriveTableAction action)
        {
            Model interpretEnv = context.interpretEnv;
            Dataset dataset = action.FirstInput.Dataset;
            int cnt = dataset.Length;
            bool flag2;
            // Non-conditional actions never fail; for conditional ones a true flag2 marks the
            // action as failed.
            if (action.IsConditional)
            {
                bool emptyIn = dataset.Length == 0;
                switch (action.ConditionalMode)
                {
                    // IfAll and IfAny decide on row count alone and never evaluate the condition:
                    // IfAll marks failure for an empty input, IfAny for a non-empty one.
                    case ConditionalDeriveMode.IfAll:
                        {
                            flag2 = dataset.Length == 0;
                            break;
                        }
                    case ConditionalDeriveMode.IfAny:
                        {
                            flag2 = !(dataset.Length == 0);
                            break;
                        }
                    case ConditionalDeriveMode.WhileAny:
                        {
                            flag2 = IsConditionSatisfiedByAnyRow(action, dataset, cnt, interpretEnv, emptyIn, null);
                            break;
                        }
                    case ConditionalDeriveMode.UntilAny:
                        {
                            flag2 = IsConditionViolatedByAnyRow(action, dataset, cnt, interpretEnv, emptyIn, null);
                            break;
                        }
                    // A mode outside the four handled ones throws before any flag is written.
                    default:
                        throw new Exception("Invalid condition mode.");
                }
            }
            else
            {
                flag2 = false;
            }
            bool flagin = flag2;
            object obj2 = action.Parent;
            // Flags are written only when the parent is a Table; otherwise the same field choice
            // is still returned but nothing is marked.
            if (obj2 is Table)
            {
                Table table = (Table)obj2;
                action.IsConditionFailed = flagin;
                table.IsSkipped = flagin;
            }
            // A failed condition returns the fields of DatasetModule.empty instead of the input's;
            // otherwise the first input's fields pass through unchanged.
            if (flagin)
            {
                return DatasetModule.empty.Fields;
            }
            return action.FirstInput.Dataset.Fields;
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class IntMessageCombiner : FSharpFunc<int, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<string, string>> Outer;

            [DebuggerNonUserCode]
            internal IntMessageCombiner(FSharpFunc<int, FSharpFunc<string, string>> outer)
            {
                this.Outer = outer;
            }

            /// <summary>
            /// Applies the formatter to the row number and wraps the partial result, so the
            /// returned function finishes the message once given the cell text.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(int index)
            {
                FSharpFunc<string, string> inner = this.Outer.Invoke(index);
                return new Derive.MessageApplier(inner);
            }
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class MessageApplier : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> Inner;

            [DebuggerNonUserCode]
            internal MessageApplier(FSharpFunc<string, string> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// Passes the cell text to the partially applied formatter and returns the finished
            /// message unchanged.
            /// </summary>
            public override string Invoke(string str)
            {
                return this.Inner.Invoke(str);
            }
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class IndexMessageCombiner : FSharpFunc<int, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<string, string>> Outer;

            [DebuggerNonUserCode]
            internal IndexMessageCombiner(FSharpFunc<int, FSharpFunc<string, string>> outer)
            {
                this.Outer = outer;
            }

            public override FSharpFunc<string, string> Invoke(int index)
            {
                FSharpFunc<string, string> inner = this.Outer.Invoke(index);
                return new Derive.IndexMessageApplier(inner);
            }
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class IndexMessageApplier : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> Inner;

            [DebuggerNonUserCode]
            internal IndexMessageApplier(FSharpFunc<string, string> inner)
            {
                this.Inner = inner;
            }

            public override string Invoke(string str)
            {
                return this.Inner.Invoke(str);
            }
        }
    }
}
