/*
 * Builds the text for a Status action and passes it to a notification callback, leaving the
 * columns unchanged. The text is literal, the result of a global formula, or one cell picked by a
 * 1-based row number, and formula warnings are returned with the result.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine.Expressions;
using Morph.Engine.Types;
using Morph.FSContracts;
using CS = Morph.CSContracts.Actions;

namespace Morph.Engine
{
    /// <summary>
    /// "Status" action implementation.
    /// </summary>
    internal static class Status {

        /// <summary>
        /// "Status" action implementation.
        /// </summary>
        internal static ActionResult status(EvaluationContext cx, FSharpFunc<bool, FSharpFunc<string, Microsoft.FSharp.Core.Unit>> onShowNotification, CS.StatusAction act) {
            var props = act.Properties;
            // Item3 of the properties is the column length that row numbers are checked against,
            // and Item2 holds the columns that are returned unchanged at the end.
            var foundColumnIndex = props.Item3;
            var columns = props.Item2;
            var warnings = new List<string>();
            string text;
            switch (act.Mode) {
                case Morph.CSContracts.StatusMode.Text:
                    text = act.Text;
                    break;
                case Morph.CSContracts.StatusMode.Expression:
                    // Formula parse warnings are collected so they reach the ActionResult, and the
                    // parsed expression is executed at once to give a single value.
                    var globalsWarnings = Formula.parseGlobalWithWarnings(act, cx.Model, act.Expression);
                    var warning = globalsWarnings.Item2;
                    var expr = globalsWarnings.Item1;
                    warnings.AddRange(warning);
                    text = expr.Execute.Invoke().Content;
                    break;
                case Morph.CSContracts.StatusMode.CellValue:
                    var sourceField = act.InvolvedField(DatasetModule.TrySelectField(act.ColumnName, columns));
                    var rowNumberOpt = act.RowNumber.GetIntValue(cx.Model.Parameters, act.FirstInput);
                    if (rowNumberOpt != null) {
                        var rowNumber = rowNumberOpt.Value;
                        if (rowNumber < 1)
                            throw new Exception("Row number must be greater than zero.");
                        if (rowNumber > foundColumnIndex) {
                            // A row number past the column length raises a formatted failure; for
                            // example, row 12 on a 10-row column reports (12 > 10).
                            text = Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToStringThenFail(
                                new PrintfFormat<FSharpFunc<int, FSharpFunc<int, string>>, Microsoft.FSharp.Core.Unit, string, string, Tuple<int, int>>(
                                    "Row number cannot be greater than entire column length (%i > %i).")).Invoke(rowNumber).Invoke(foundColumnIndex);
                            break;
                        }
                        var idxArr = rowNumberOpt;
                        var idx = idxArr.Value;
                        // Rows are 1-based for the user, so row 3 reads the item at index 2.
                        text = sourceField.Column.GetItem(idx - 1).Content;
                    } else
                        throw new Exception("Row number is blank.");
                    break;
                default:
                    text = Helper.systemfail<string>("Undefined status mode.");
                    break;
            }
            // Null or empty text becomes an empty string; any other text has its newlines removed
            // and is then cut by StringUtil.Left to 1000 characters.
            var trimmedOpt = String.IsNullOrEmpty(text) ? String.Empty : StringUtil.Left(StringUtil.RemoveNewLines(text),1000);
            // The curried callback receives the ShowNotification flag first and the text second.
            onShowNotification.Invoke(act.ShowNotification).Invoke(trimmedOpt);
            return new ActionResult(columns, warnings.ToArray(), new Morph.CSContracts.Errors.Warning[0], null);
        }
    }
}
