/*
 * Filters a dataset's rows by the kinds of values their cells hold. FilterRows picks the columns
 * to inspect, either all fields or the involved fields for the named columns. It then gives
 * DatasetModule.Filter a row predicate that keeps matching rows, or the inverse predicate when
 * RemoveSelectedValues is set. For each row, RowMatchesFilter tests every enabled cell kind with
 * AnyCellMatches and a shared per-kind cell predicate. Filtering runs over all input fields, while
 * only the inspected columns decide which rows pass.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class RowFilter
{
    /// <summary>
    /// Stops at the first cell that satisfies the predicate, and returns false when columnCount is
    /// 0. For example, with three columns where column 1 matches, only columns 0 and 1 are tested.
    /// </summary>
    internal static bool AnyCellMatches(Field[] columns, int columnCount, int row, FSharpFunc<Cell, bool> predicate)
    {
        int index = 0;
        bool flag;
        for (flag = false; !flag && index < columnCount; flag = predicate.Invoke(columns[index][row]), ++index)
            ;
        return flag;
    }

    internal static bool RowMatchesFilter(FilterByTypeAction action, Field[] columns, int columnCount, int row)
    {
        // Each enabled kind scans the row on its own, so a row may be read up to five times;
        // disabled kinds are never evaluated.
        bool flag1 = action.FilterText ? AnyCellMatches(columns, columnCount, row, RowFilter.TextCellPredicate.Instance) : false;
        bool flag2 = action.FilterNumber ? AnyCellMatches(columns, columnCount, row, RowFilter.NumberCellPredicate.Instance) : false;
        bool flag3 = action.FilterBoolean ? AnyCellMatches(columns, columnCount, row, RowFilter.BooleanCellPredicate.Instance) : false;
        bool flag4 = action.FilterError ? AnyCellMatches(columns, columnCount, row, RowFilter.ErrorCellPredicate.Instance) : false;
        bool flag5 = action.FilterEmpty ? AnyCellMatches(columns, columnCount, row, RowFilter.EmptyCellPredicate.Instance) : false;
        // A row matches when any enabled kind finds a cell. For example, with FilterText and
        // FilterEmpty set, a row holding a number and an empty-tagged cell matches through the
        // empty check alone.
        if (flag1 || flag2 || flag3 || flag4)
            return true;
        return flag5;
    }

    internal static Field[] FilterRows(EvaluationContext context, FilterByTypeAction action)
    {
        Field[] fieldArray1 = action.Properties.Item2;
        CancellationToken cancellationToken = context.CancellationToken;
        // With FilterAllColumns off, only the fields picked by ColumnNames and passed through
        // InvolvedFields are inspected.
        Field[] fieldArray2 = action.FilterAllColumns ? fieldArray1 : action.InvolvedFields(DatasetModule.SelectFields(action.ColumnNames, fieldArray1));
        int length = fieldArray2.Length;
        // The context's cancellation token is passed on to the filter.
        return action.RemoveSelectedValues ? DatasetModule.Filter(new RowFilter.InverseRowPredicate(action, fieldArray2, length), cancellationToken, fieldArray1) : DatasetModule.Filter(new RowFilter.RowPredicate(action, fieldArray2, length), cancellationToken, fieldArray1);
    }

    [global::System.Serializable]
    internal sealed class ErrorCellPredicate : FSharpFunc<Cell, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ErrorCellPredicate()
        {
        }

        /// <summary>
        /// One shared instance is enough because the predicate holds no state.
        /// </summary>
        internal static readonly RowFilter.ErrorCellPredicate Instance = new RowFilter.ErrorCellPredicate();

        public override bool Invoke(Cell cell)
        {
            // Only tag 0 matches; RowMatchesFilter uses this predicate for FilterError.
            switch (cell.Tag)
            {
                case 0:
                    return true;
                default:
                    return false;
            }
        }
    }

    [global::System.Serializable]
    internal sealed class RowPredicate : FSharpFunc<int, bool>
    {
        /// <summary>
        /// The action and the inspected columns are stored once, so one instance serves every row
        /// index.
        /// </summary>
        public FilterByTypeAction Filter;
        public Field[] Columns;
        public int ColumnCount;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal RowPredicate(FilterByTypeAction filter, Field[] columns, int columnCount)
        {
            this.Filter = filter;
            this.Columns = columns;
            this.ColumnCount = columnCount;
        }

        /// <summary>
        /// Keeps a row when any enabled kind matches in the inspected columns.
        /// </summary>
        public override bool Invoke(int row) => RowFilter.RowMatchesFilter(this.Filter, this.Columns, this.ColumnCount, row);
    }

    [global::System.Serializable]
    internal sealed class InverseRowPredicate : FSharpFunc<int, bool>
    {
        public FilterByTypeAction Filter;
        public Field[] Columns;
        public int ColumnCount;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal InverseRowPredicate(FilterByTypeAction filter, Field[] columns, int columnCount)
        {
            this.Filter = filter;
            this.Columns = columns;
            this.ColumnCount = columnCount;
        }

        /// <summary>
        /// Negates the match, so rows with a selected kind are dropped and all others are kept.
        /// </summary>
        public override bool Invoke(int row) => !RowFilter.RowMatchesFilter(this.Filter, this.Columns, this.ColumnCount, row);
    }

    [global::System.Serializable]
    internal sealed class BooleanCellPredicate : FSharpFunc<Cell, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal BooleanCellPredicate()
        {
        }

        internal static readonly RowFilter.BooleanCellPredicate Instance = new RowFilter.BooleanCellPredicate();

        public override bool Invoke(Cell cell)
        {
            // Only tag 2 matches; RowMatchesFilter uses this predicate for FilterBoolean.
            switch (cell.Tag)
            {
                case 2:
                    return true;
                default:
                    return false;
            }
        }
    }

    [global::System.Serializable]
    internal sealed class EmptyCellPredicate : FSharpFunc<Cell, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal EmptyCellPredicate()
        {
        }

        internal static readonly RowFilter.EmptyCellPredicate Instance = new RowFilter.EmptyCellPredicate();

        public override bool Invoke(Cell cell)
        {
            // Only tag 1 matches; RowMatchesFilter uses this predicate for FilterEmpty.
            switch (cell.Tag)
            {
                case 1:
                    return true;
                default:
                    return false;
            }
        }
    }

    [global::System.Serializable]
    internal sealed class NumberCellPredicate : FSharpFunc<Cell, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal NumberCellPredicate()
        {
        }

        internal static readonly RowFilter.NumberCellPredicate Instance = new RowFilter.NumberCellPredicate();

        public override bool Invoke(Cell cell)
        {
            // Only tag 4 matches; RowMatchesFilter uses this predicate for FilterNumber.
            switch (cell.Tag)
            {
                case 4:
                    return true;
                default:
                    return false;
            }
        }
    }

    [global::System.Serializable]
    internal sealed class TextCellPredicate : FSharpFunc<Cell, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal TextCellPredicate()
        {
        }

        internal static readonly RowFilter.TextCellPredicate Instance = new RowFilter.TextCellPredicate();

        public override bool Invoke(Cell cell)
        {
            // Only tag 3 matches; RowMatchesFilter uses this predicate for FilterText.
            switch (cell.Tag)
            {
                case 3:
                    return true;
                default:
                    return false;
            }
        }
    }
}
