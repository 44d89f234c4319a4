using Morph.FSContracts;
using MorphActions = Morph.CSContracts.Actions;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Diagnostics;
using System.Threading;
using Morph.DataServices;

[CompilationMapping(SourceConstructFlags.Module)]
internal static class MinMaxFilter
{
    /// <summary>
    /// Uses decimal math so the product cannot lose precision. Halves round away from zero: 50% of
    /// 1 is 0.5 and gives 1, as the constant-column rule selects its value at 50%, and 50% of 5 is
    /// 2.5 and gives 3. Percent is 0..100, so the result never exceeds total.
    /// </summary>
    internal static int ApplyPercent(int percent, int total)
    {
        return (int)Math.Round(Convert.ToDecimal(total) * Convert.ToDecimal(percent) / new decimal(100, 0, 0, false, 0), MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Whole-table path. Each distinct vocabulary value gets a rank, and each row is judged by the
    /// rank of its packed code. Rows are never sorted. Only valid when the vocabulary holds exactly
    /// the values present, so a rank counts real distinct values.
    /// </summary>
    internal static Field[] FilterByVocabularyRank(MorphActions.FilterMinMaxAction action, Field[] fields, CancellationToken cancellation, int amount, ColumnBase column, Unit unit)
    {
        CompressedColumn compressed = (CompressedColumn)column;
        Cell[] vocabulary = compressed.Vocabulary;
        // Pairs each vocabulary entry with its position, which is also the code stored in the bit
        // vector. The position must survive the sort so ranks can be mapped back to codes.
        Tuple<int, Cell>[] indexed = ArrayModule.MapIndexed<Cell, Tuple<int, Cell>>(MakeCellPair.Instance, vocabulary);
        int rank = -1;
        FSharpFunc<Tuple<int, int>, int> indexKey = RowSecondItem.Instance;
        Tuple<int, Cell>[] sorted;
        // Bottom sorts ascending by cell; top sorts with a reversed comparer. Either way, rank 0
        // is the first value to select.
        if (action.ProcessBottomRows)
        {
            sorted = ArrayModule.SortBy<Tuple<int, Cell>, Cell>(SelectCellFromPair.Instance, indexed);
        }
        else
        {
            if (indexed == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            sorted = ArrayModule.SortWith<Tuple<int, Cell>>(CellComparerDescending.Instance, indexed);
        }
        if (sorted == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        Tuple<int, int>[] ranked = new Tuple<int, int>[sorted.Length];
        for (int i = 0; i < ranked.Length; i++)
        {
            Tuple<int, Cell> entry = sorted[i];
            int index = entry.Item1;
            // Only Tag 4 entries take consecutive ranks, so the limit counts just those values.
            // Every other entry gets int.MaxValue. It never passes "rank < limit", so it is never
            // kept, and always passes "rank >= limit", so it always survives removal.
            if (entry.Item2.Tag == 4)
            {
                rank++;
                ranked[i] = new Tuple<int, int>(rank, index);
            }
            else
            {
                ranked[i] = new Tuple<int, int>(int.MaxValue, index);
            }
        }
        // Re-sorting by vocabulary position makes rankMap[code] give that code's rank. Example:
        // vocabulary [c, a, b], bottom order a, b, c, ranks 0, 1, 2 give rankMap = [2, 0, 1].
        Tuple<int, int>[] byIndex = ArrayModule.SortBy<Tuple<int, int>, int>(indexKey, ranked);
        if (byIndex == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        int[] rankMap = new int[byIndex.Length];
        for (int i = 0; i < rankMap.Length; i++)
        {
            rankMap[i] = byIndex[i].Item1;
        }
        int limit;
        if (action.UsePercent)
        {
            if (vocabulary == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            // The percentage is taken of distinct Tag 4 values, not of rows. 10 such values at 30%
            // give a limit of 3 values, however many rows share them.
            int tagged = 0;
            for (int i = 0; i < vocabulary.Length; i++)
            {
                tagged = checked(tagged + (vocabulary[i].Tag == 4 ? 1 : 0));
            }
            limit = ApplyPercent(amount, tagged);
        }
        else
        {
            limit = amount;
        }
        FSharpFunc<int, bool> predicate;
        // Removal keeps rows at or beyond the limit, and keeping keeps rows below it. The two
        // predicates must stay exact complements over Tag 4 values.
        if (action.RemoveRows)
        {
            predicate = new BitPackedRankAtLeastLimit(compressed, rankMap, limit);
        }
        else
        {
            predicate = new BitPackedRankBelowLimit(compressed, rankMap, limit);
        }
        return DatasetModule.Filter(predicate, cancellation, fields);
    }

    internal static Cell ReadCell(CancellationToken cancellation, Field field, int row)
    {
        cancellation.ThrowIfCancellationRequested();
        return field[row];
    }

    internal static Cell ReadCellSecond(CancellationToken cancellation, Field field, int row)
    {
        cancellation.ThrowIfCancellationRequested();
        return field[row];
    }

    /// <summary>
    /// In count mode, amount is returned unchanged as the number of distinct values to select. In
    /// percent mode, rows must already be sorted by cell. Each change of packed code starts a new
    /// run, and a run is counted only if the row that starts it has a Tag 4 cell. The percentage
    /// then applies to that count. The row array is returned as is.
    /// </summary>
    internal static Tuple<int, Tuple<int, int>[]> CountSelectedRanks(MorphActions.FilterMinMaxAction action, CancellationToken cancellation, Field field, int amount, CompressedBitArray bits, Tuple<int, int>[] rows)
    {
        int groups = 0;
        int lastValue = -1;
        if (!action.UsePercent)
        {
            return new Tuple<int, Tuple<int, int>[]>(amount, rows);
        }
        if (rows == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        for (int i = 0; i < rows.Length; i++)
        {
            int row = rows[i].Item2;
            cancellation.ThrowIfCancellationRequested();
            ulong position = (ulong)row;
            // The bounds check must precede the word arithmetic. Otherwise a row past the end
            // could read stray bits from the last word instead of failing.
            if (position >= bits.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            // Bit offset of this row's code. word = offset / 64 and shift = offset % 64. Example:
            // width 5, row 12 gives offset 60, word 0, shift 60, with 4 bits left in the word.
            ulong bitOffset = position * bits.BitWidthUL;
            int shift = (int)(bitOffset & 63);
            int word = (int)(bitOffset >> 6);
            ulong[] words = bits.Array;
            ulong mask = bits.Mask;
            int width = bits.BitWidth;
            int remaining = 64 - shift;
            ulong value;
            // The code straddles two 64-bit words. The low part comes from the top of this word,
            // and the remaining overflow bits from the bottom of the next word. With width 5 and
            // shift 60, 4 bits come from word 0 and 1 bit from word 1. No mask is needed on the
            // low part because the shift already drops the other bits.
            if (width > remaining)
            {
                ulong low = words[word] >> shift;
                ulong next = words[word + 1];
                int overflow = width - remaining;
                ulong high = next & ((1UL << overflow) - 1UL);
                value = low | (high << remaining);
            }
            else
            {
                value = (words[word] >> shift) & mask;
            }
            // Equal codes mean equal values, so ties form one run and are counted once. lastValue
            // starts at -1, which no code can equal, so the first row always opens a run.
            if ((int)value != lastValue)
            {
                position = (ulong)row;
                if (position >= bits.CountUL)
                {
                    throw new IndexOutOfRangeException();
                }
                bitOffset = position * bits.BitWidthUL;
                shift = (int)(bitOffset & 63);
                word = (int)(bitOffset >> 6);
                words = bits.Array;
                mask = bits.Mask;
                width = bits.BitWidth;
                remaining = 64 - shift;
                ulong current;
                if (width > remaining)
                {
                    ulong low = words[word] >> shift;
                    ulong next = words[word + 1];
                    int overflow = width - remaining;
                    ulong high = next & ((1UL << overflow) - 1UL);
                    current = low | (high << remaining);
                }
                else
                {
                    current = (words[word] >> shift) & mask;
                }
                lastValue = (int)current;
                if (field[row].Tag == 4)
                {
                    groups = groups + 1;
                }
            }
        }
        return new Tuple<int, Tuple<int, int>[]>(ApplyPercent(amount, groups), rows);
    }

    internal static Cell ReadCellWithRank(CancellationToken cancellation, Field field, int row)
    {
        cancellation.ThrowIfCancellationRequested();
        return field[row];
    }

    /// <summary>
    /// Selects rows for keeping. After sorting, leading rows whose cell is not Tag 4 are dropped.
    /// The prefix that follows is kept while it stays within the first limit runs. Counter state is
    /// created fresh per call because the predicate mutates it and depends on rows arriving in
    /// order.
    /// </summary>
    internal static Tuple<int, int>[] TakeRanksWhile(CancellationToken cancellation, Field field, CompressedBitArray bits, int limit, Tuple<int, int>[] rows)
    {
        FSharpRef<int> groupCount = new FSharpRef<int>(0);
        FSharpRef<int> lastValue = new FSharpRef<int>(-1);
        BitPackedPrefixPredicate takeWhile = new BitPackedPrefixPredicate(cancellation, field, bits, limit, groupCount, lastValue);
        FSharpFunc<Tuple<int, int>, Cell> cellSelector = new RowCellLookup(cancellation, field);
        FSharpFunc<Tuple<int, int>, bool> isTagged = new HasTagFourCellPredicate(cellSelector);
        // SkipWhile and TakeWhile visit elements front to back. The shared counters rely on that
        // order, so neither may be replaced by an unordered or parallel operation.
        return ArrayModule.TakeWhile<Tuple<int, int>>(takeWhile, ArrayModule.SkipWhile<Tuple<int, int>>(new NegatedPredicate(isTagged), rows));
    }

    internal static Cell ReadIndexedCell(CancellationToken cancellation, Field field, int row)
    {
        cancellation.ThrowIfCancellationRequested();
        return field[row];
    }

    /// <summary>
    /// Moves heads from rest onto taken until the head's cell is Tag 4, or until rest is the empty
    /// list (TailOrNull null). Items accumulate on taken in reverse order. The tagged head stays at
    /// the front of rest.
    /// </summary>
    internal static Tuple<FSharpList<Tuple<T, int>>, FSharpList<Tuple<T, int>>> SplitWhileTagged<T>(CancellationToken cancellation, Field field, FSharpList<Tuple<T, int>> taken, FSharpList<Tuple<T, int>> rest)
    {
        while (rest.TailOrNull != null)
        {
            FSharpList<Tuple<T, int>> tail = rest.TailOrNull;
            Tuple<T, int> head = rest.HeadOrDefault;
            FSharpFunc<Tuple<T, int>, Cell> cellSelector = new IndexedCellSelector<T>(cancellation, field);
            if (cellSelector.Invoke(head).Tag == 4)
            {
                return new Tuple<FSharpList<Tuple<T, int>>, FSharpList<Tuple<T, int>>>(taken, rest);
            }
            taken = FSharpList<Tuple<T, int>>.Cons(head, taken);
            rest = tail;
        }
        return new Tuple<FSharpList<Tuple<T, int>>, FSharpList<Tuple<T, int>>>(taken, rest);
    }

    internal static Cell ReadCellFromPair(CancellationToken cancellation, Field field, int row)
    {
        cancellation.ThrowIfCancellationRequested();
        return field[row];
    }

    /// <summary>
    /// Selects rows for removal. Rows before the first Tag 4 cell are kept. From there on, rows are
    /// skipped while they belong to the first limit runs, and everything after is kept. If no Tag 4
    /// cell exists, all rows are kept.
    /// </summary>
    internal static Tuple<int, int>[] SplitRanksAtFirstMatch(CancellationToken cancellation, Field field, CompressedBitArray bits, int limit, Tuple<int, int>[] rows)
    {
        FSharpRef<int> groupCount = new FSharpRef<int>(0);
        FSharpRef<int> lastValue = new FSharpRef<int>(-1);
        FSharpFunc<Tuple<int, int>, Cell> cellSelector = new CellSelector(cancellation, field);
        FSharpOption<int> firstTagged = ArrayModule.TryFindIndex<Tuple<int, int>>(new IsTaggedCellPredicate(cellSelector), rows);
        FSharpOption<Tuple<Tuple<int, int>[], Tuple<int, int>[]>> split;
        if (firstTagged == null)
        {
            split = null;
        }
        else
        {
            split = FSharpOption<Tuple<Tuple<int, int>[], Tuple<int, int>[]>>.Some(ArrayModule.SplitAt<Tuple<int, int>>(firstTagged.Value, rows));
        }
        Tuple<Tuple<int, int>[], Tuple<int, int>[]> parts;
        if (split == null)
        {
            parts = new Tuple<Tuple<int, int>[], Tuple<int, int>[]>(rows, Array.Empty<Tuple<int, int>>());
        }
        else
        {
            parts = split.Value;
        }
        Tuple<int, int>[] remainder = parts.Item2;
        // Fresh counters again. CountRanksUntilLimit carries state across calls, so it must see
        // the remainder once and in sorted order.
        return ArrayModule.Append<Tuple<int, int>>(parts.Item1, ArrayModule.SkipWhile<Tuple<int, int>>(new CountRanksUntilLimit(cancellation, field, bits, limit, groupCount, lastValue), remainder));
    }

    /// <summary>
    /// Item1 is the row's position within its group before sorting. Sorting on it restores the
    /// group's original row order before the row numbers in Item2 are returned.
    /// </summary>
    internal static int[] ExtractRankOrder(CancellationToken cancellation, Tuple<int, int>[] rows)
    {
        Tuple<int, int>[] sorted = ArrayModule.SortBy<Tuple<int, int>, int>(new RowIndexKey(cancellation), rows);
        if (sorted == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        int[] order = new int[sorted.Length];
        for (int i = 0; i < order.Length; i++)
        {
            int row = sorted[i].Item2;
            cancellation.ThrowIfCancellationRequested();
            order[i] = row;
        }
        return order;
    }

    /// <summary>
    /// Per-group path. It is also used for the whole table when the vocabulary is not exact. Each
    /// group is sorted by the cell, trimmed to its first or remaining runs, and returned in
    /// original order.
    /// </summary>
    internal static Field[] FilterRowsByRank(MorphActions.FilterMinMaxAction action, int rowCount, Field[] fields, CancellationToken cancellation, Field field, Field[] groupFields, int amount, ColumnBase column, Unit unit)
    {
        CompressedColumn compressed = (CompressedColumn)column;
        CompressedBitArray bits = compressed.Vector;
        FSharpFunc<int, FSharpFunc<int, Tuple<int, int>>> pairFactory = MakeIndexPair.Instance;
        FSharpFunc<int[], Tuple<int, int>[]> groupRows = new MapIndexedRows(pairFactory);
        FSharpFunc<Tuple<int, int>, Cell> cellSelector = new RowCellSelector(cancellation, field);
        // Top uses a comparer with its arguments reversed to get descending order; bottom uses a
        // plain sort by cell. Both read the row number from Item2.
        FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> sortDescending = new RowSortWithCellComparer(cellSelector);
        cellSelector = new RowCellSelectorByIndex(cancellation, field);
        FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> sortAscending = new RowSortByCell(cellSelector);
        bool removeRows = action.RemoveRows;
        bool bottomRows = action.ProcessBottomRows;
        FSharpFunc<int[], int[]> selectRows;
        // Four cases: removal pairs with SplitRanksAtFirstMatch, keeping pairs with
        // TakeRanksWhile, and top or bottom picks the descending or ascending sort.
        if (removeRows)
        {
            if (!bottomRows)
            {
                selectRows = new TopRowsSelector(action, cancellation, field, amount, bits, groupRows, sortDescending);
            }
            else
            {
                selectRows = new BottomRowsSelectorAlt(action, cancellation, field, amount, bits, groupRows, sortAscending);
            }
        }
        else if (bottomRows)
        {
            selectRows = new BottomRowsSelector(action, cancellation, field, amount, bits, groupRows, sortAscending);
        }
        else
        {
            selectRows = new TopRowsSelectorAlt(action, cancellation, field, amount, bits, groupRows, sortDescending);
        }
        // Groups are ordered by their first row, so the concatenated output follows the order of
        // each group's first row. RowFirstKey reads index 0, so an empty group would throw here.
        int[][] groups = ArrayModule.SortBy<int[], int>(RowFirstKey.Instance, Morph.DataServices.RowGrouping.groupFields(rowCount, cancellation, groupFields));
        if (groups == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        int[][] selected = new int[groups.Length][];
        for (int i = 0; i < selected.Length; i++)
        {
            selected[i] = selectRows.Invoke(groups[i]);
        }
        return DatasetModule.SelectRows(ArrayModule.Concat<int>(selected), cancellation, fields);
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Field[] ApplyMinMaxFilter(Morph.Engine.EvaluationContext context, MorphActions.FilterMinMaxAction action)
    {
        Tuple<Morph.FSContracts.Dataset, Field[], int> properties = action.Properties;
        int rowCount = properties.Item3;
        Field[] fields = properties.Item2;
        CancellationToken cancellation = context.CancellationToken;
        Field selected = DatasetModule.TrySelectField(action.ColumnName, fields);
        Field field = FieldModule.Compress(true, cancellation, selected);
        Morph.CSContracts.StringCollection groupColumns = action.GroupColumns;
        Field[] groupFields = DatasetModule.TrySelectFields(groupColumns, fields);
        int amount;
        if (action.UsePercent)
        {
            // Percent must be an integer from 0 through 100. Otherwise, including when it cannot
            // be evaluated, the action fails before any row is read.
            int? percent = action.Percent.GetIntValue(context.Model.Parameters, action.FirstInput);
            if (!(percent.HasValue && percent.Value >= 0 && percent.Value <= 100))
            {
                throw new Exception(StringLookup.LookupString(-1667723941));
            }
            amount = percent.Value;
        }
        else
        {
            // Count must be non-negative. Zero is allowed and selects no values.
            int? count = action.Count.GetIntValue(context.Model.Parameters, action.FirstInput);
            if (!(count.HasValue && count.Value >= 0))
            {
                throw new Exception(StringLookup.LookupString(-1667723631));
            }
            amount = count.Value;
        }
        ColumnBase column = field.Column;
        // Every row holds the same value, so the whole table is either selected or not. The
        // cut-offs are 50% or a count of 1: 50 percent or more, or any count of 1 or more, selects
        // it. Removal then returns DatasetModule.trim(fields), and keeping returns the fields
        // unchanged, and the reverse below the cut-off.
        if (column is ConstantColumn)
        {
            bool reached = amount >= (action.UsePercent ? 50 : 1);
            if (action.RemoveRows)
            {
                return reached ? DatasetModule.trim(fields) : fields;
            }
            return reached ? fields : DatasetModule.trim(fields);
        }
        CompressedColumn compressed = column as CompressedColumn;
        if (compressed == null)
        {
            return Helper.systemfail<Field[]>(StringLookup.LookupString(-1667707438));
        }
        // The vocabulary shortcut is skipped when grouping, because ranks must be counted
        // separately in each group.
        bool vocabularyOnly = !action.ProcessInsideGroups && compressed.IsVocabularyExact;
        if (vocabularyOnly)
        {
            return FilterByVocabularyRank(action, fields, cancellation, amount, column, null);
        }
        return FilterRowsByRank(action, rowCount, fields, cancellation, field, groupFields, amount, column, null);
    }

    [Serializable]
    internal sealed class RowSortWithCellComparer : FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Tuple<int, int>, Cell> CellSelector;

        [DebuggerNonUserCode]
        internal RowSortWithCellComparer(FSharpFunc<Tuple<int, int>, Cell> cellSelector)
        {
            this.CellSelector = cellSelector;
        }

        public override Tuple<int, int>[] Invoke(Tuple<int, int>[] rows)
        {
            if (rows == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667723988));
            }
            return ArrayModule.SortWith<Tuple<int, int>>(new CellOrderComparer(this.CellSelector), rows);
        }
    }

    [Serializable]
    internal sealed class RowSortByCell : FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Tuple<int, int>, Cell> CellSelector;

        [DebuggerNonUserCode]
        internal RowSortByCell(FSharpFunc<Tuple<int, int>, Cell> cellSelector)
        {
            this.CellSelector = cellSelector;
        }

        public override Tuple<int, int>[] Invoke(Tuple<int, int>[] rows)
        {
            return ArrayModule.SortBy<Tuple<int, int>, Cell>(this.CellSelector, rows);
        }
    }

    [Serializable]
    internal sealed class MakeIndexPair : OptimizedClosures.FSharpFunc<int, int, Tuple<int, int>>
    {
        internal static readonly MakeIndexPair Instance = new MakeIndexPair();

        [DebuggerNonUserCode]
        internal MakeIndexPair()
        {
        }

        public override Tuple<int, int> Invoke(int index, int row)
        {
            return new Tuple<int, int>(index, row);
        }
    }

    [Serializable]
    internal sealed class HasTagFourCellPredicate : FSharpFunc<Tuple<int, int>, bool>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Tuple<int, int>, Cell> CellSelector;

        [DebuggerNonUserCode]
        internal HasTagFourCellPredicate(FSharpFunc<Tuple<int, int>, Cell> cellSelector)
        {
            this.CellSelector = cellSelector;
        }

        public override bool Invoke(Tuple<int, int> entry)
        {
            return this.CellSelector.Invoke(entry).Tag == 4;
        }
    }

    [Serializable]
    internal sealed class BitPackedRankBelowLimit : FSharpFunc<int, bool>
    {
        public CompressedColumn Column;

        public int[] RankMap;

        public int Limit;

        [DebuggerNonUserCode]
        internal BitPackedRankBelowLimit(CompressedColumn column, int[] rankMap, int limit)
        {
            this.Column = column;
            this.RankMap = rankMap;
            this.Limit = limit;
        }

        public override bool Invoke(int row)
        {
            int[] rankMap = this.RankMap;
            CompressedBitArray bits = this.Column.Vector;
            ulong position = (ulong)row;
            if (position >= bits.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            ulong bitOffset = position * bits.BitWidthUL;
            int shift = (int)(bitOffset & 63);
            int word = (int)(bitOffset >> 6);
            ulong[] words = bits.Array;
            ulong mask = bits.Mask;
            int width = bits.BitWidth;
            int remaining = 64 - shift;
            ulong value;
            if (width > remaining)
            {
                ulong low = words[word] >> shift;
                ulong next = words[word + 1];
                int overflow = width - remaining;
                ulong high = next & ((1UL << overflow) - 1UL);
                value = low | (high << remaining);
            }
            else
            {
                value = (words[word] >> shift) & mask;
            }
            return rankMap[(int)value] < this.Limit;
        }
    }

    [Serializable]
    internal sealed class CountRanksUntilLimit : FSharpFunc<Tuple<int, int>, bool>
    {
        public CancellationToken Cancellation;

        public Field Cells;

        public CompressedBitArray Bits;

        public int MaxGroups;

        public FSharpRef<int> GroupCount;

        public FSharpRef<int> LastValue;

        [DebuggerNonUserCode]
        internal CountRanksUntilLimit(CancellationToken cancellation, Field cells, CompressedBitArray bits, int maxGroups, FSharpRef<int> groupCount, FSharpRef<int> lastValue)
        {
            this.Cancellation = cancellation;
            this.Cells = cells;
            this.Bits = bits;
            this.MaxGroups = maxGroups;
            this.GroupCount = groupCount;
            this.LastValue = lastValue;
        }

        /// <summary>
        /// Stateful: it advances the shared run counter as each row is seen in sorted order. It
        /// returns true, meaning skip, only for Tag 4 rows inside the first MaxGroups runs. A row
        /// that is not Tag 4 stops the skipping, and so does the first run past the limit.
        /// </summary>
        public override bool Invoke(Tuple<int, int> entry)
        {
            int row = entry.Item2;
            this.Cancellation.ThrowIfCancellationRequested();
            bool tagged = this.Cells[row].Tag == 4;
            ulong position = (ulong)row;
            if (position >= this.Bits.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            ulong bitOffset = position * this.Bits.BitWidthUL;
            int shift = (int)(bitOffset & 63);
            int word = (int)(bitOffset >> 6);
            ulong[] words = this.Bits.Array;
            ulong mask = this.Bits.Mask;
            int width = this.Bits.BitWidth;
            int remaining = 64 - shift;
            ulong value;
            if (width > remaining)
            {
                ulong low = words[word] >> shift;
                ulong next = words[word + 1];
                int overflow = width - remaining;
                ulong high = next & ((1UL << overflow) - 1UL);
                value = low | (high << remaining);
            }
            else
            {
                value = (words[word] >> shift) & mask;
            }
            // The second decode reads the same row and yields the same code as value. It only
            // stores that code as the new run marker.
            if ((int)value != this.LastValue.contents)
            {
                FSharpRef<int> last = this.LastValue;
                position = (ulong)row;
                if (position >= this.Bits.CountUL)
                {
                    throw new IndexOutOfRangeException();
                }
                bitOffset = position * this.Bits.BitWidthUL;
                shift = (int)(bitOffset & 63);
                word = (int)(bitOffset >> 6);
                words = this.Bits.Array;
                mask = this.Bits.Mask;
                width = this.Bits.BitWidth;
                remaining = 64 - shift;
                ulong current;
                if (width > remaining)
                {
                    ulong low = words[word] >> shift;
                    ulong next = words[word + 1];
                    int overflow = width - remaining;
                    ulong high = next & ((1UL << overflow) - 1UL);
                    current = low | (high << remaining);
                }
                else
                {
                    current = (words[word] >> shift) & mask;
                }
                last.contents = (int)current;
                if (tagged)
                {
                    this.GroupCount.contents = this.GroupCount.contents + 1;
                }
            }
            // The counter starts at 0 and the first Tag 4 run makes it 1, so a limit of 0 skips
            // nothing. Ties stay in their run, so every tied row goes with it.
            if (this.GroupCount.contents <= this.MaxGroups)
            {
                return tagged;
            }
            return false;
        }
    }

    [Serializable]
    internal sealed class SelectCellFromPair : FSharpFunc<Tuple<int, Cell>, Cell>
    {
        internal static readonly SelectCellFromPair Instance = new SelectCellFromPair();

        [DebuggerNonUserCode]
        internal SelectCellFromPair()
        {
        }

        public override Cell Invoke(Tuple<int, Cell> entry)
        {
            return entry.Item2;
        }
    }

    [Serializable]
    internal sealed class TopRowsSelector : FSharpFunc<int[], int[]>
    {
        public MorphActions.FilterMinMaxAction Action;

        public CancellationToken Cancellation;

        public Field Cells;

        public int Threshold;

        public CompressedBitArray Bits;

        public FSharpFunc<int[], Tuple<int, int>[]> GroupRows;

        public FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> SortRows;

        [DebuggerNonUserCode]
        internal TopRowsSelector(MorphActions.FilterMinMaxAction action, CancellationToken cancellation, Field cells, int threshold, CompressedBitArray bits, FSharpFunc<int[], Tuple<int, int>[]> groupRows, FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> sortRows)
        {
            this.Action = action;
            this.Cancellation = cancellation;
            this.Cells = cells;
            this.Threshold = threshold;
            this.Bits = bits;
            this.GroupRows = groupRows;
            this.SortRows = sortRows;
        }

        public override int[] Invoke(int[] rows)
        {
            CancellationToken cancellation = this.Cancellation;
            Tuple<int, Tuple<int, int>[]> counted = CountSelectedRanks(this.Action, this.Cancellation, this.Cells, this.Threshold, this.Bits, this.SortRows.Invoke(this.GroupRows.Invoke(rows)));
            return ExtractRankOrder(cancellation, SplitRanksAtFirstMatch(this.Cancellation, this.Cells, this.Bits, counted.Item1, counted.Item2));
        }
    }

    [Serializable]
    internal sealed class BitPackedRankAtLeastLimit : FSharpFunc<int, bool>
    {
        public CompressedColumn Column;

        public int[] RankMap;

        public int Limit;

        [DebuggerNonUserCode]
        internal BitPackedRankAtLeastLimit(CompressedColumn column, int[] rankMap, int limit)
        {
            this.Column = column;
            this.RankMap = rankMap;
            this.Limit = limit;
        }

        public override bool Invoke(int row)
        {
            int[] rankMap = this.RankMap;
            CompressedBitArray bits = this.Column.Vector;
            ulong position = (ulong)row;
            if (position >= bits.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            ulong bitOffset = position * bits.BitWidthUL;
            int shift = (int)(bitOffset & 63);
            int word = (int)(bitOffset >> 6);
            ulong[] words = bits.Array;
            ulong mask = bits.Mask;
            int width = bits.BitWidth;
            int remaining = 64 - shift;
            ulong value;
            if (width > remaining)
            {
                ulong low = words[word] >> shift;
                ulong next = words[word + 1];
                int overflow = width - remaining;
                ulong high = next & ((1UL << overflow) - 1UL);
                value = low | (high << remaining);
            }
            else
            {
                value = (words[word] >> shift) & mask;
            }
            return rankMap[(int)value] >= this.Limit;
        }
    }

    [Serializable]
    internal sealed class IsTaggedCellPredicate : FSharpFunc<Tuple<int, int>, bool>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Tuple<int, int>, Cell> CellSelector;

        [DebuggerNonUserCode]
        internal IsTaggedCellPredicate(FSharpFunc<Tuple<int, int>, Cell> cellSelector)
        {
            this.CellSelector = cellSelector;
        }

        public override bool Invoke(Tuple<int, int> entry)
        {
            return this.CellSelector.Invoke(entry).Tag == 4;
        }
    }

    [Serializable]
    internal sealed class MakeCellPair : OptimizedClosures.FSharpFunc<int, Cell, Tuple<int, Cell>>
    {
        internal static readonly MakeCellPair Instance = new MakeCellPair();

        [DebuggerNonUserCode]
        internal MakeCellPair()
        {
        }

        public override Tuple<int, Cell> Invoke(int index, Cell cell)
        {
            return new Tuple<int, Cell>(index, cell);
        }
    }

    [Serializable]
    internal sealed class BottomRowsSelector : FSharpFunc<int[], int[]>
    {
        public MorphActions.FilterMinMaxAction Action;

        public CancellationToken Cancellation;

        public Field Cells;

        public int Threshold;

        public CompressedBitArray Bits;

        public FSharpFunc<int[], Tuple<int, int>[]> GroupRows;

        public FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> SortRows;

        [DebuggerNonUserCode]
        internal BottomRowsSelector(MorphActions.FilterMinMaxAction action, CancellationToken cancellation, Field cells, int threshold, CompressedBitArray bits, FSharpFunc<int[], Tuple<int, int>[]> groupRows, FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> sortRows)
        {
            this.Action = action;
            this.Cancellation = cancellation;
            this.Cells = cells;
            this.Threshold = threshold;
            this.Bits = bits;
            this.GroupRows = groupRows;
            this.SortRows = sortRows;
        }

        public override int[] Invoke(int[] rows)
        {
            CancellationToken cancellation = this.Cancellation;
            Tuple<int, Tuple<int, int>[]> counted = CountSelectedRanks(this.Action, this.Cancellation, this.Cells, this.Threshold, this.Bits, this.SortRows.Invoke(this.GroupRows.Invoke(rows)));
            return ExtractRankOrder(cancellation, TakeRanksWhile(this.Cancellation, this.Cells, this.Bits, counted.Item1, counted.Item2));
        }
    }

    [Serializable]
    internal sealed class RowFirstKey : FSharpFunc<int[], int>
    {
        internal static readonly RowFirstKey Instance = new RowFirstKey();

        [DebuggerNonUserCode]
        internal RowFirstKey()
        {
        }

        public override int Invoke(int[] rows)
        {
            return rows[0];
        }
    }

    [Serializable]
    internal sealed class RowIndexKey : FSharpFunc<Tuple<int, int>, int>
    {
        public CancellationToken Cancellation;

        [DebuggerNonUserCode]
        internal RowIndexKey(CancellationToken cancellation)
        {
            this.Cancellation = cancellation;
        }

        public override int Invoke(Tuple<int, int> entry)
        {
            int index = entry.Item1;
            this.Cancellation.ThrowIfCancellationRequested();
            return index;
        }
    }

    [Serializable]
    internal sealed class CellComparerDescending : OptimizedClosures.FSharpFunc<Tuple<int, Cell>, Tuple<int, Cell>, int>
    {
        internal static readonly CellComparerDescending Instance = new CellComparerDescending();

        [DebuggerNonUserCode]
        internal CellComparerDescending()
        {
        }

        public override int Invoke(Tuple<int, Cell> left, Tuple<int, Cell> right)
        {
            // Arguments are swapped to sort descending.
            return right.Item2.CompareTo(left.Item2);
        }
    }

    [Serializable]
    internal sealed class BottomRowsSelectorAlt : FSharpFunc<int[], int[]>
    {
        public MorphActions.FilterMinMaxAction Action;

        public CancellationToken Cancellation;

        public Field Cells;

        public int Threshold;

        public CompressedBitArray Bits;

        public FSharpFunc<int[], Tuple<int, int>[]> GroupRows;

        public FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> SortRows;

        [DebuggerNonUserCode]
        internal BottomRowsSelectorAlt(MorphActions.FilterMinMaxAction action, CancellationToken cancellation, Field cells, int threshold, CompressedBitArray bits, FSharpFunc<int[], Tuple<int, int>[]> groupRows, FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> sortRows)
        {
            this.Action = action;
            this.Cancellation = cancellation;
            this.Cells = cells;
            this.Threshold = threshold;
            this.Bits = bits;
            this.GroupRows = groupRows;
            this.SortRows = sortRows;
        }

        public override int[] Invoke(int[] rows)
        {
            CancellationToken cancellation = this.Cancellation;
            Tuple<int, Tuple<int, int>[]> counted = CountSelectedRanks(this.Action, this.Cancellation, this.Cells, this.Threshold, this.Bits, this.SortRows.Invoke(this.GroupRows.Invoke(rows)));
            return ExtractRankOrder(cancellation, SplitRanksAtFirstMatch(this.Cancellation, this.Cells, this.Bits, counted.Item1, counted.Item2));
        }
    }

    [Serializable]
    internal sealed class RowCellSelector : FSharpFunc<Tuple<int, int>, Cell>
    {
        public CancellationToken Cancellation;

        public Field Cells;

        [DebuggerNonUserCode]
        internal RowCellSelector(CancellationToken cancellation, Field cells)
        {
            this.Cancellation = cancellation;
            this.Cells = cells;
        }

        public override Cell Invoke(Tuple<int, int> entry)
        {
            return ReadCell(this.Cancellation, this.Cells, entry.Item2);
        }
    }

    [Serializable]
    internal sealed class RowCellSelectorByIndex : FSharpFunc<Tuple<int, int>, Cell>
    {
        public CancellationToken Cancellation;

        public Field Cells;

        [DebuggerNonUserCode]
        internal RowCellSelectorByIndex(CancellationToken cancellation, Field cells)
        {
            this.Cancellation = cancellation;
            this.Cells = cells;
        }

        public override Cell Invoke(Tuple<int, int> entry)
        {
            return ReadCellSecond(this.Cancellation, this.Cells, entry.Item2);
        }
    }

    [Serializable]
    internal sealed class RowSecondItem : FSharpFunc<Tuple<int, int>, int>
    {
        internal static readonly RowSecondItem Instance = new RowSecondItem();

        [DebuggerNonUserCode]
        internal RowSecondItem()
        {
        }

        public override int Invoke(Tuple<int, int> entry)
        {
            return entry.Item2;
        }
    }

    [Serializable]
    internal sealed class RowCellLookup : FSharpFunc<Tuple<int, int>, Cell>
    {
        public CancellationToken Cancellation;

        public Field Cells;

        [DebuggerNonUserCode]
        internal RowCellLookup(CancellationToken cancellation, Field cells)
        {
            this.Cancellation = cancellation;
            this.Cells = cells;
        }

        public override Cell Invoke(Tuple<int, int> entry)
        {
            return ReadCellWithRank(this.Cancellation, this.Cells, entry.Item2);
        }
    }

    [Serializable]
    internal sealed class CellOrderComparer : OptimizedClosures.FSharpFunc<Tuple<int, int>, Tuple<int, int>, int>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Tuple<int, int>, Cell> CellSelector;

        [DebuggerNonUserCode]
        internal CellOrderComparer(FSharpFunc<Tuple<int, int>, Cell> cellSelector)
        {
            this.CellSelector = cellSelector;
        }

        public override int Invoke(Tuple<int, int> left, Tuple<int, int> right)
        {
            // Arguments are swapped, so rows sort by descending cell value.
            return this.CellSelector.Invoke(right).CompareTo(this.CellSelector.Invoke(left));
        }
    }

    [Serializable]
    internal sealed class IndexedCellSelector<T> : FSharpFunc<Tuple<T, int>, Cell>
    {
        public CancellationToken Cancellation;

        public Field Cells;

        [DebuggerNonUserCode]
        internal IndexedCellSelector(CancellationToken cancellation, Field cells)
        {
            this.Cancellation = cancellation;
            this.Cells = cells;
        }

        public override Cell Invoke(Tuple<T, int> entry)
        {
            return ReadIndexedCell(this.Cancellation, this.Cells, entry.Item2);
        }
    }

    [Serializable]
    internal sealed class MapIndexedRows : FSharpFunc<int[], Tuple<int, int>[]>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpFunc<int, Tuple<int, int>>> IndexPairFactory;

        [DebuggerNonUserCode]
        internal MapIndexedRows(FSharpFunc<int, FSharpFunc<int, Tuple<int, int>>> indexPairFactory)
        {
            this.IndexPairFactory = indexPairFactory;
        }

        public override Tuple<int, int>[] Invoke(int[] rows)
        {
            return ArrayModule.MapIndexed<int, Tuple<int, int>>(this.IndexPairFactory, rows);
        }
    }

    [Serializable]
    internal sealed class NegatedPredicate : FSharpFunc<Tuple<int, int>, bool>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Tuple<int, int>, bool> Predicate;

        [DebuggerNonUserCode]
        internal NegatedPredicate(FSharpFunc<Tuple<int, int>, bool> predicate)
        {
            this.Predicate = predicate;
        }

        public override bool Invoke(Tuple<int, int> entry)
        {
            return !this.Predicate.Invoke(entry);
        }
    }

    [Serializable]
    internal sealed class TopRowsSelectorAlt : FSharpFunc<int[], int[]>
    {
        public MorphActions.FilterMinMaxAction Action;

        public CancellationToken Cancellation;

        public Field Cells;

        public int Threshold;

        public CompressedBitArray Bits;

        public FSharpFunc<int[], Tuple<int, int>[]> GroupRows;

        public FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> SortRows;

        [DebuggerNonUserCode]
        internal TopRowsSelectorAlt(MorphActions.FilterMinMaxAction action, CancellationToken cancellation, Field cells, int threshold, CompressedBitArray bits, FSharpFunc<int[], Tuple<int, int>[]> groupRows, FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> sortRows)
        {
            this.Action = action;
            this.Cancellation = cancellation;
            this.Cells = cells;
            this.Threshold = threshold;
            this.Bits = bits;
            this.GroupRows = groupRows;
            this.SortRows = sortRows;
        }

        public override int[] Invoke(int[] rows)
        {
            CancellationToken cancellation = this.Cancellation;
            Tuple<int, Tuple<int, int>[]> counted = CountSelectedRanks(this.Action, this.Cancellation, this.Cells, this.Threshold, this.Bits, this.SortRows.Invoke(this.GroupRows.Invoke(rows)));
            return ExtractRankOrder(cancellation, TakeRanksWhile(this.Cancellation, this.Cells, this.Bits, counted.Item1, counted.Item2));
        }
    }

    [Serializable]
    internal sealed class CellSelector : FSharpFunc<Tuple<int, int>, Cell>
    {
        public CancellationToken Cancellation;

        public Field Cells;

        [DebuggerNonUserCode]
        internal CellSelector(CancellationToken cancellation, Field cells)
        {
            this.Cancellation = cancellation;
            this.Cells = cells;
        }

        public override Cell Invoke(Tuple<int, int> entry)
        {
            return ReadCellFromPair(this.Cancellation, this.Cells, entry.Item2);
        }
    }

    [Serializable]
    internal sealed class BitPackedPrefixPredicate : FSharpFunc<Tuple<int, int>, bool>
    {
        public CancellationToken Cancellation;

        public Field Cells;

        public CompressedBitArray Bits;

        public int Threshold;

        public FSharpRef<int> GroupCount;

        public FSharpRef<int> LastValue;

        [DebuggerNonUserCode]
        internal BitPackedPrefixPredicate(CancellationToken cancellation, Field cells, CompressedBitArray bits, int threshold, FSharpRef<int> groupCount, FSharpRef<int> lastValue)
        {
            this.Cancellation = cancellation;
            this.Cells = cells;
            this.Bits = bits;
            this.Threshold = threshold;
            this.GroupCount = groupCount;
            this.LastValue = lastValue;
        }

        /// <summary>
        /// Mirror of CountRanksUntilLimit, used with TakeWhile. True keeps the row. The first row
        /// that is not Tag 4, or the first row of run Threshold+1, ends the taken prefix. With
        /// Threshold 2 and codes 7, 7, 3, 5, the rows with 7, 7 and 3 are kept.
        /// </summary>
        public override bool Invoke(Tuple<int, int> entry)
        {
            int row = entry.Item2;
            this.Cancellation.ThrowIfCancellationRequested();
            bool tagged = this.Cells[row].Tag == 4;
            ulong position = (ulong)row;
            if (position >= this.Bits.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            ulong bitOffset = position * this.Bits.BitWidthUL;
            int shift = (int)(bitOffset & 63);
            int word = (int)(bitOffset >> 6);
            ulong[] words = this.Bits.Array;
            ulong mask = this.Bits.Mask;
            int width = this.Bits.BitWidth;
            int remaining = 64 - shift;
            ulong value;
            if (width > remaining)
            {
                ulong low = words[word] >> shift;
                ulong next = words[word + 1];
                int overflow = width - remaining;
                ulong high = next & ((1UL << overflow) - 1UL);
                value = low | (high << remaining);
            }
            else
            {
                value = (words[word] >> shift) & mask;
            }
            if ((int)value != this.LastValue.contents)
            {
                FSharpRef<int> last = this.LastValue;
                position = (ulong)row;
                if (position >= this.Bits.CountUL)
                {
                    throw new IndexOutOfRangeException();
                }
                bitOffset = position * this.Bits.BitWidthUL;
                shift = (int)(bitOffset & 63);
                word = (int)(bitOffset >> 6);
                words = this.Bits.Array;
                mask = this.Bits.Mask;
                width = this.Bits.BitWidth;
                remaining = 64 - shift;
                ulong current;
                if (width > remaining)
                {
                    ulong low = words[word] >> shift;
                    ulong next = words[word + 1];
                    int overflow = width - remaining;
                    ulong high = next & ((1UL << overflow) - 1UL);
                    current = low | (high << remaining);
                }
                else
                {
                    current = (words[word] >> shift) & mask;
                }
                last.contents = (int)current;
                if (tagged)
                {
                    this.GroupCount.contents = this.GroupCount.contents + 1;
                }
            }
            // Counter is 1-based after the first run, so <= keeps exactly Threshold runs, ties
            // included.
            if (this.GroupCount.contents <= this.Threshold)
            {
                return tagged;
            }
            return false;
        }
    }
}
