/*
 * Removes rows whose searched cells are all empty from a column-based dataset, optionally limited
 * to leading, trailing or interior empty rows. RemoveEmptyRows chooses an emptiness test from the
 * mode and leaves ignored columns out of the search. It then filters directly when all three flags
 * are set, or slices when only top or only bottom is set. Every other combination goes to
 * SelectRowsToKeep, which builds a row substitution map where -1 marks a removed row and passes it
 * to DatasetModule.Build.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Morph.DataServices;
using Morph.Engine;

internal static class RemoveEmptyRowsActionExecutor
{
    internal static bool RowHasMatchingCell(CancellationToken ct, Field[] fields, int fieldsCount, Func<Cell, bool> hasValue, int row)
    {
        // Cancellation is checked once per row test, so long scans can stop between rows.
        ct.ThrowIfCancellationRequested();

        return Enumerable.Range(0, fieldsCount)
            .Select(fieldIdx => fields[fieldIdx][row])
            .Any(hasValue);
    }

    internal static Field[] SliceRows(int rowsCount, Field[] fields, int first, int last)
    {
        // A range covering every row, such as first 0 and last rowsCount - 1, returns the input
        // array unchanged instead of copying it.
        if (first <= 0 && last >= rowsCount - 1) return fields;
        else return DatasetModule.keepRows(first, last, fields);
    }

    internal static void MarkRemovedRow(Func<int, bool> rowIsEmpty, int[] rowsSubstitution, int row)
    {
        if (rowIsEmpty(row)) rowsSubstitution[row] = -1;
    }

    internal static Field[] SelectRowsToKeep(int rowsCount, Field[] fields, CancellationToken ct, Func<int, bool> rowIsEmpty, bool removeTop, bool removeMiddle, bool removeBottom, Unit u)
    {
        if (rowsCount < 0) throw new ArgumentException(LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, "u");

        var rowsSubstitution = new int[rowsCount];
        // Starts as an identity map, and removed rows are overwritten with -1.
        for (var rowIdx = 0; rowIdx < rowsSubstitution.Length; rowIdx++) rowsSubstitution[rowIdx] = rowIdx;

        int first;
        // Afterwards first holds the index of the first non-empty row, or rowsCount if every row
        // is empty.
        for (first = 0; first < rowsCount && rowIsEmpty(first); first++)
        {
            if (removeTop) rowsSubstitution[first] = -1;
        }

        // If every row is empty, the bottom loop below cannot run because last is less than first,
        // so removeBottom marks all rows here.
        if (first == rowsCount && removeBottom) for (var rowIdx = 0; rowIdx < rowsCount; rowIdx++) rowsSubstitution[rowIdx] = -1;

        int last;
        // The loop stops at first so that row is not tested again. For rows [empty, A, empty, B,
        // empty], first is 1 and last is 3.
        for (last = rowsCount - 1; last > first && rowIsEmpty(last); last--)
        {
            if (removeBottom) rowsSubstitution[last] = -1;
        }

        // The upper bound of Parallel.For is exclusive, so only rows strictly between first and
        // last are tested, and each index writes only its own slot.
        if (removeMiddle && last > first) Parallel.For(first + 1, last, i => MarkRemovedRow(rowIsEmpty, rowsSubstitution, i));

        return DatasetModule.Build(ct, rowsSubstitution, fields);
    }

    internal static Field[] RemoveEmptyRows(EvaluationContext context, RemoveEmptyRowsAction action)
    {
        var (_, fields, rowsCount) = action.Properties;
        var ct = context.CancellationToken;

        DatasetModule.CheckNames(action.IgnoreColumnNames, fields);
        var fieldsWhereToSearch = DatasetModule.RemoveFields(action.IgnoreColumnNames, fields);
        var fieldsCount = fieldsWhereToSearch.Length;

        Func<Cell, bool> hasValue;
        switch (action.Mode)
        {
            case RemoveEmptyRowsMode.Empty: hasValue = c => !c.IsEmpty; break;
            case RemoveEmptyRowsMode.EmptyOrWhitespace:
                hasValue = c => !c.IsEmpty && !(c is Cell.Text text && string.IsNullOrWhiteSpace(text.Item)); break;
            default: hasValue = Helper.systemfail<Func<Cell, bool>>("RemoveEmptyRowsModes:"); break;
        }

        // Ignored columns are left out of the test but stay in the result, because fields rather
        // than fieldsWhereToSearch is filtered or sliced.
        Func<int, bool> rowHasValue = i => RowHasMatchingCell(ct, fieldsWhereToSearch, fieldsCount, hasValue, i);
        Func<int, bool> rowIsEmpty = i => !rowHasValue(i);

        var removeTop = action.RemoveTop;
        var removeMiddle = action.RemoveBetweenFirstAndLastNonEmpty;
        var removeBottom = action.RemoveBottom;

        // quick exit
        if (rowsCount == 0 || fieldsWhereToSearch.Length == 0) return fields;

        // Combinations that do not return in this block, such as middle alone or top with middle,
        // fall through to SelectRowsToKeep.
        if (removeTop)
        {
            if (removeMiddle)
            {
                if (removeBottom) return DatasetModule.Filter(FSharpFunc<int, bool>.FromConverter(i => rowHasValue(i)), ct, fields);
            }
            else if (!removeBottom)
            {
                // The int? cast makes FirstOrDefault return null when no row has a value, rather
                // than 0, which is a real row index.
                var firstFullRowIdx = Enumerable.Range(0, rowsCount).Select(i => (int?)i).FirstOrDefault(i => rowHasValue(i.Value));
                if (firstFullRowIdx.HasValue) return SliceRows(rowsCount, fields, first: firstFullRowIdx.Value, last: rowsCount - 1);
                else return DatasetModule.trim(fields);
            }
        }
        else if (!removeMiddle && removeBottom)
        {
            var lastFullRowIdx = Enumerable.Range(0, rowsCount).Reverse().Select(i => (int?)i).FirstOrDefault(i => rowHasValue(i.Value));
            if (lastFullRowIdx.HasValue) return SliceRows(rowsCount, fields, first: 0, last: lastFullRowIdx.Value);
            else return DatasetModule.trim(fields);
        }

        return SelectRowsToKeep(rowsCount, fields, ct, rowIsEmpty, removeTop, removeMiddle, removeBottom, null);
    }
}
