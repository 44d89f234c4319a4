/*
 * Builds a text column that gives each row of a dataset the path from its topmost ancestor down to
 * the row itself, following parent-key links between rows. BuildHierarchyColumn first indexes
 * every primary-key cell by row, rejecting duplicate keys and path values that already contain the
 * separator. It then calls ResolvePath once per row with that index. ResolvePath climbs parent
 * links until it meets an empty parent, collecting either labels or primary keys, and fails on a
 * missing parent or a cycle. Failures are raised through F# printf formats that carry 1-based row
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.Types;

internal static class HierarchyPathBuilder
{
    /// <summary>
    /// Compares cells with F# structural equality through the generic equality comparer.
    /// </summary>
    internal static bool IsEqualCell(Cell left, Cell right)
    {
        return left.Equals(right, LanguagePrimitives.GenericEqualityComparer);
    }

    internal static bool ContainsCell(Cell cell, FSharpList<Cell> cells)
    {
        // Linear scan that returns true on the first equal cell and false for an empty list.
        foreach (var item in cells)
        {
            if (IsEqualCell(cell, item))
            {
                return true;
            }
        }
        return false;
    }

    internal static Cell ResolvePath(
        HierarchyPathAction action,
        CancellationToken token,
        Dictionary<Cell, int> cellIx,
        Field parentFld,
        Field indexFld,
        FSharpList<Cell> uppers,
        Cell value,
        int ix)
    {
        // visited holds the rows already on this path, starting with the row the path was
        // requested for, so a row that names itself as parent is caught on the first step.
        var visited = new HashSet<int> { ix };
        while (true)
        {
            token.ThrowIfCancellationRequested();

            // An empty parent marks the root. Each step conses the ancestor onto the front, so
            // uppers reads root first. For rows A (no parent), B (parent A) and C (parent B), row
            // C gets A, B, C joined with the separator, or C, B, A when ReversePaths is set.
            if (value.IsEmpty)
            {
                var sep = StringLookup.LookupString(-1667721192);
                var orderedUppers = action.ReversePaths ? ListModule.Reverse(uppers) : uppers;
                var resultStr = string.Join(sep, orderedUppers.Select(x => x.Content));
                return Cell.NewText(resultStr);
            }

            int currentValue;
            // A parent key that matches no primary key fails, reporting the 1-based number of the
            // row whose parent could not be found.
            if (!cellIx.TryGetValue(value, out currentValue))
            {
                return FailWithIndex<Cell>(StringLookup.LookupString(-1667720863), ix + 1);
            }

            // check for loop
            var currentCellValue = indexFld[currentValue];
            // Seeing a row already on the path means the parent links form a cycle; the walk would
            // otherwise never end.
            if (!visited.Add(currentValue))
            {
                // The reported number is the 1-based row at which the repeat was detected, and the
                // message depends on the path type.
                switch (action.PathType)
                {
                    case HierarchyPathType.Labels:
                        return FailWithIndex<Cell>(StringLookup.LookupString(-1667720943), currentValue + 1);
                    case HierarchyPathType.PrimaryKeys:
                        return FailWithIndex<Cell>(StringLookup.LookupString(-1667720818), currentValue + 1);
                    default:
                        return Helper.systemfail<Cell>(StringLookup.LookupString(-1667721106));
                }
            }

            // Step up: record the ancestor's path value, then continue from that ancestor's parent
            // key and row.
            uppers = FSharpList<Cell>.Cons(currentCellValue, uppers);
            value = parentFld[currentValue];
            ix = currentValue;
        }
    }

    internal static ActionResult BuildHierarchyColumn(EvaluationContext c, HierarchyPathAction action)
    {
        ActionBase baseAction = action;
        var properties = baseAction.Properties;
        var fields = properties.Item2;
        var count = properties.Item3;
        var token = c.CancellationToken;

        ColumnBase pathCol;
        // With no rows, the path column is an empty constant column and no fields are looked up.
        if (count == 0)
        {
            pathCol = ConstantColumn.empty;
        }
        else
        {
            // Maps each primary-key cell to its 0-based row. It is filled completely before any
            // path is resolved, because ResolvePath looks every parent key up in it.
            var cellIx = new Dictionary<Cell, int>();

            var primaryKeyFld = DatasetModule.TrySelectField(action.PrimaryKeyColumnName, fields);
            var parentFld = DatasetModule.TrySelectField(action.ParentKeyColumnName, fields);

            Field indexFld;
            // indexFld supplies the value recorded for each row on a path: either the labels
            // column or the primary keys themselves.
            switch (action.PathType)
            {
                case HierarchyPathType.Labels:
                    indexFld = DatasetModule.TrySelectField(action.LabelsColumnName, fields);
                    break;
                case HierarchyPathType.PrimaryKeys:
                    indexFld = primaryKeyFld;
                    break;
                default:
                    indexFld = Helper.systemfail<Field>(StringLookup.LookupString(-1667721106));
                    break;
            }

            FieldModule.iteri(FuncConvert.FromAction<int, Cell>((ix, cell) =>
            {
                int previousIx;
                // A key seen before fails, reporting both the first row and the repeated row,
                // 1-based.
                if (cellIx.TryGetValue(cell, out previousIx))
                {
                    FailWithIndices(StringLookup.LookupString(-1667721051), previousIx + 1, ix + 1);
                }
                else
                {
                    cellIx.Add(cell, ix);
                }

                // A path value that already contains the join separator would make the joined path
                // ambiguous, so it is rejected here before any path is built.
                if (indexFld[ix] is Cell.Text text && text.Item.Contains(StringLookup.LookupString(-1667721192)))
                {
                    switch (action.PathType)
                    {
                        case HierarchyPathType.Labels:
                            FailWithIndex<Unit>(StringLookup.LookupString(-1667721128), ix + 1);
                            break;
                        case HierarchyPathType.PrimaryKeys:
                            FailWithIndex<Unit>(StringLookup.LookupString(-1667721216), ix + 1);
                            break;
                        default:
                            Helper.systemfail<Unit>(StringLookup.LookupString(-1667721106));
                            break;
                    }
                }
            }), primaryKeyFld);

            // Each row starts its walk with its own path value already in uppers and its parent
            // key as the first value to resolve.
            var cells = FieldModule.mapToArrayI<Cell>(FuncConvert.FromFunc<int, Cell, Cell>((ix, value) =>
                ResolvePath(action, token, cellIx, parentFld, indexFld, FSharpList<Cell>.Cons(indexFld[ix], FSharpList<Cell>.Empty), value, ix)), parentFld);
            pathCol = new UncompressedColumn(cells);
        }

        // The path column is appended after the existing fields under a looked-up name, and the
        // result carries no warnings.
        var newFields = DatasetModule.AppendField(baseAction.NewField(StringLookup.LookupString(-1667720494), pathCol, null, null, null), fields);

        return new ActionResult(newFields, Array.Empty<string>(), Array.Empty<Warning>(), null);
    }

    /// <summary>
    /// Formats the index into the message and throws through F# failwithf-style printing. T is
    /// never actually returned; it only lets callers use the call as an expression of any type.
    /// </summary>
    private static T FailWithIndex<T>(string format, int index)
    {
        var printFormat = new PrintfFormat<FSharpFunc<int, T>, Unit, string, T, int>(format);
        return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, T>, T>(printFormat).Invoke(index);
    }

    /// <summary>
    /// Two-index form used for duplicate keys. The curried format function is invoked with both
    /// indices at once and throws.
    /// </summary>
    private static void FailWithIndices(string format, int first, int second)
    {
        var printFormat = new PrintfFormat<FSharpFunc<int, FSharpFunc<int, Unit>>, Unit, string, Unit, Tuple<int, int>>(format);
        FSharpFunc<int, int>.InvokeFast(PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, FSharpFunc<int, Unit>>, Unit>(printFormat), first, second);
    }
}
