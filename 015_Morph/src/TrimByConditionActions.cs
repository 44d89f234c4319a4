/*
 * Evaluates a trim action. It parses the condition formula and scans rows from the top until the
 * formula first yields true. It then keeps either the rows above that point or the rows from it
 * downward, and the matched row itself can be dropped. If no row matches, the fields come back
 * unchanged, together with the sources collected while parsing.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

/// <summary>
/// Evaluation of the action that cuts a dataset at the first row matching a condition.
/// </summary>
internal static class TrimByConditionActions
{
    internal static ActionResult ApplyTrimByCondition(EvaluationContext context, TrimByConditionAction action)
    {
        var properties = action.Properties;
        var dataset = properties.Item1;
        var fields = properties.Item2;
        int rowCount = properties.Item3;
        var sources = new List<string>();
        var cancel = context.CancellationToken;
        // An offset of 1 shifts the kept range boundary past the matched row, so that row is
        // removed.
        int matchedRowOffset = action.DeleteFirstMatchingRow ? 1 : 0;

        var parsed = Morph.Engine.Expressions.Formula.parseWithWarnings(action, dataset, context.Model, action.Condition);
        var formula = parsed.Item1;
        sources.AddRange(parsed.Item2);

        int row = 0;
        bool found = false;
        while (!found && row < rowCount)
        {
            // Cancellation is checked once per evaluated row.
            cancel.ThrowIfCancellationRequested();

            var cell = formula.Execute.Invoke(row, dataset);
            // Any non-Boolean result aborts the scan with a message formatted from the row index
            // and the cell text.
            if (!(cell is Cell.Boolean boolean))
            {
                var format = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(
                    new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>(
                        StringLookup.LookupString(-1667701223)));
                throw new Exception(FSharpFunc<int, string>.InvokeFast(format, row, cell.ToString()));
            }

            if (boolean.Item)
                found = true;
            else
                row++;
        }

        Field[] result;
        if (found)
        {
            int firstRow;
            int lastRow;
            // With 10 rows and a match at row 3: keeping the rows above gives 0..3, or 0..2 when
            // the matched row is deleted. Keeping the rows below gives 3..9, or 4..9.
            if (action.DeleteRowsBelow)
            {
                firstRow = 0;
                lastRow = row - matchedRowOffset;
            }
            else
            {
                firstRow = row + matchedRowOffset;
                lastRow = rowCount - 1;
            }

            result = DatasetModule.keepRows(firstRow, lastRow, fields);
        }
        else
        {
            // When nothing matched, every row is kept.
            result = fields;
        }

        return new ActionResult(result, sources.ToArray(), Array.Empty<Warning>(), null);
    }
}
