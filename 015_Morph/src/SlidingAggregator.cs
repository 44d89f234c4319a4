/*
 * Computes a new column from a sliding window over a target column: average, sum, minimum, maximum
 * or distinct count. ExecuteSlidingAggregation reads the action, optionally splits rows into
 * groups, checks the window size and calls BuildAggregatedField. BuildAggregatedField allocates a
 * nullable result array with one slot per row and runs one window kernel, over the whole column or
 * in parallel once per group through small FSharpFunc closure classes. Each kernel gets a
 * WindowContext and writes one result per full window into the shared buffer. Slots left null
 * become empty cells when the buffer is turned into a field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;
using ActionResult = Morph.Engine.Types.ActionResult;
using SlidingAggregationAction = Morph.CSContracts.Actions.SlidingAggregationAction;
using Warning = Morph.CSContracts.Errors.Warning;

/// <summary>
/// Holds the window kernels, the dispatch that picks one, and the nested closure types handed to
/// parallel iteration and used as index maps.
/// </summary>
internal static class SlidingAggregator
{
    /// <summary>
    /// Reads one cell after a cancellation check, so kernels that read through this helper notice a
    /// cancel request before every cell read, not only between windows. A canceled token throws
    /// OperationCanceledException.
    /// </summary>
    internal static Cell GetCellAt(CancellationToken cancellationToken, Field field, int index)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return field[index];
    }

    /// <summary>
    /// Sliding extreme kept in a monotonic deque of series positions. These are positions within
    /// the group, not row numbers. When compare(current, last) is true the back entry is dropped: a
    /// less-or-equal comparison leaves the smallest value at the front, a greater-or-equal one the
    /// largest. Non-numeric cells never enter the deque and never evict anything. Example with
    /// compare = &lt;= and window 2 over 3,1,2: at position 1 the 3 is evicted, the deque is [1]
    /// and 1 is emitted. At position 2 it is [1,2] and 1 is emitted again.
    /// </summary>
    internal static void ApplyPredicateWindow(FSharpFunc<decimal, FSharpFunc<decimal, bool>> compare, WindowContext<decimal> context)
    {
        // Series positions in increasing order, with values monotonic from front to back; the
        // front entry is the current window's result.
        LinkedList<int> window = new LinkedList<int>();
        int emitted = 0;
        Field field = context.SourceField;
        int windowSize = context.WindowSize;
        CancellationToken cancellationToken = context.CancelToken;
        // Ref cell holding the group's row list, shared by the index-map closure and the
        // output-target calculation. It holds an empty array when the whole field is one series.
        FSharpRef<int[]> groupRef = new FSharpRef<int[]>(null);
        int length;
        FSharpOption<int[]> groups = context.GroupIndices;
        // With groups, the series is the group's rows in listed order and its length is the group
        // size; otherwise it is every row of the field.
        if (groups != null)
        {
            int[] group = groups.Value;
            length = group.Length;
            groupRef.contents = group;
        }
        else
        {
            length = field.Length;
            groupRef.contents = ArrayModule.Empty<int>();
        }
        // Maps a series position to a row of the field, either through the group list or
        // unchanged.
        FSharpFunc<int, int> indexMap;
        if (context.GroupIndices != null)
        {
            indexMap = new RefIndexMapFour(groupRef);
        }
        else
        {
            indexMap = IdentityOperatorIndex.Instance;
        }
        // Yields the cell at the deque's front, or Cell.Nothing when the window currently holds no
        // number.
        FSharpFunc<Unit, Cell> lastCell = new LastCellProvider(window, field, cancellationToken, indexMap);
        for (int i = 0; i < length; i++)
        {
            Cell current = GetCellAt(cancellationToken, field, indexMap.Invoke(i));
            // At most one entry can expire per step, because positions are added one at a time in
            // increasing order. The window ending at position i starts at i - windowSize + 1, so a
            // front position below that has left.
            if (window.Count > 0 && window.First.Value < i - windowSize + 1)
            {
                window.RemoveFirst();
            }
            // Pops back entries that the current value supersedes according to compare. It stops
            // at the first survivor, on an empty deque, or when either value is not a number; tag
            // 4 is the case the code casts to Cell.Number.
            while (true)
            {
                bool remove = false;
                if (window.Count > 0)
                {
                    Cell last = GetCellAt(cancellationToken, field, indexMap.Invoke(window.Last.Value));
                    if (last.Tag == 4 && current.Tag == 4)
                    {
                        decimal lastValue = ((Cell.Number)last).Item;
                        decimal currentValue = ((Cell.Number)current).Item;
                        remove = FSharpFunc<decimal, decimal>.InvokeFast<bool>(compare, currentValue, lastValue);
                    }
                }
                if (!remove)
                {
                    break;
                }
                window.RemoveLast();
            }
            // Only numeric cells are queued, so a window with no numbers yields Cell.Nothing and
            // its output slot stays null.
            if (current.Tag == 4)
            {
                window.AddLast(i);
            }
            // A result is emitted only once a full window has been seen. The first lands at series
            // position BaseIndex and later ones at the following positions, each mapped to its row
            // through the group list when grouped. Example: window 3, length 5 and BaseIndex 2
            // write positions 2, 3 and 4.
            if (i + 1 >= windowSize)
            {
                Cell first = lastCell.Invoke(null);
                // Ungrouped, the series position is the row itself; grouped, it is looked up in
                // the group's row list.
                int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
                if (first.Tag == 4)
                {
                    context.Buffer[target] = ((Cell.Number)first).Item;
                }
                emitted++;
            }
        }
        // A series shorter than the window never completed one, so a single result over all of it
        // is written at BaseIndex.
        if (emitted == 0)
        {
            Cell first = lastCell.Invoke(null);
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (first.Tag == 4)
            {
                context.Buffer[target] = ((Cell.Number)first).Item;
            }
        }
    }

    /// <summary>
    /// Running-sum kernel parameterised by two functions: read turns a cell into (counts, value),
    /// and finish turns (sum, count) into the result. Sum and count change only by the entering and
    /// leaving cells, so each slide costs two reads whatever the window size. A window whose count
    /// is zero leaves its slot null and finish is not called.
    /// </summary>
    internal static void SumWindowWithCount(FSharpFunc<Cell, ValueTuple<bool, decimal>> read, FSharpFunc<decimal, FSharpFunc<int, decimal>> finish, WindowContext<decimal> context)
    {
        int count = 0;
        int emitted = 0;
        decimal sum = 0M;
        Field field = context.SourceField;
        int windowSize = context.WindowSize;
        decimal?[] results = context.Buffer;
        CancellationToken cancellationToken = context.CancelToken;
        FSharpRef<int[]> groupRef = new FSharpRef<int[]>(null);
        int length;
        FSharpOption<int[]> groups = context.GroupIndices;
        if (groups != null)
        {
            int[] group = groups.Value;
            length = group.Length;
            groupRef.contents = group;
        }
        else
        {
            length = field.Length;
            groupRef.contents = ArrayModule.Empty<int>();
        }
        FSharpFunc<int, int> indexMap;
        if (context.GroupIndices != null)
        {
            indexMap = new RefIndexMapTwo(groupRef);
        }
        else
        {
            indexMap = IdentityOperatorIndexTwo.Instance;
        }
        // When the window is at least as long as the series, one aggregate over the whole series
        // is written at BaseIndex and nothing else.
        if (windowSize >= length)
        {
            for (int i = 0; i < length; i++)
            {
                ValueTuple<bool, decimal> entry = read.Invoke(GetCellAt(cancellationToken, field, indexMap.Invoke(i)));
                count += entry.Item1 ? 1 : 0;
                sum += entry.Item2;
            }
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (count != 0)
            {
                results[target] = FSharpFunc<decimal, int>.InvokeFast<decimal>(finish, sum, count);
            }
            return;
        }
        // Primes the first full window, series positions 0 through windowSize - 1.
        for (int i = 0; i < windowSize; i++)
        {
            ValueTuple<bool, decimal> entry = read.Invoke(GetCellAt(cancellationToken, field, indexMap.Invoke(i)));
            count += entry.Item1 ? 1 : 0;
            sum += entry.Item2;
        }
        int firstTarget = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
        if (count != 0)
        {
            results[firstTarget] = FSharpFunc<decimal, int>.InvokeFast<decimal>(finish, sum, count);
        }
        emitted++;
        // Slides one position per step: position i enters and i - windowSize leaves. Example,
        // window 2 over 5,7,9 with finish returning the sum: the first window gives 12, then 12 +
        // 9 - 5 = 16.
        for (int i = windowSize; i < length; i++)
        {
            ValueTuple<bool, decimal> entering = read.Invoke(GetCellAt(cancellationToken, field, indexMap.Invoke(i)));
            ValueTuple<bool, decimal> leaving = read.Invoke(GetCellAt(cancellationToken, field, indexMap.Invoke(i - windowSize)));
            count = count + (entering.Item1 ? 1 : 0) - (leaving.Item1 ? 1 : 0);
            sum = sum + entering.Item2 - leaving.Item2;
            // Written at the next consecutive series position after the previous result, mapped to
            // a row when grouped.
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (count != 0)
            {
                results[target] = FSharpFunc<decimal, int>.InvokeFast<decimal>(finish, sum, count);
            }
            emitted++;
        }
    }

    /// <summary>
    /// Distinct count of significant values per window; Cell.IsSignificant decides which values
    /// count. A constant column has at most one distinct value, so it is answered without reading
    /// rows. A compressed column is read as integer codes into its vocabulary and counted with a
    /// dictionary of code occurrences. Any other column type goes to Helper.systemfail.
    /// </summary>
    internal static void CountDistinctWindow(WindowContext<int> context)
    {
        int emitted = 0;
        Field field = context.SourceField;
        int windowSize = context.WindowSize;
        CancellationToken cancellationToken = context.CancelToken;
        int?[] results = context.Buffer;
        FSharpRef<int[]> groupRef = new FSharpRef<int[]>(null);
        int length;
        FSharpOption<int[]> groups = context.GroupIndices;
        if (groups != null)
        {
            int[] group = groups.Value;
            length = group.Length;
            groupRef.contents = group;
        }
        else
        {
            length = field.Length;
            groupRef.contents = Array.Empty<int>();
        }
        FSharpFunc<int, int> indexMap;
        if (context.GroupIndices != null)
        {
            indexMap = new RefIndexMapSeven(groupRef);
        }
        else
        {
            indexMap = IdentityIndexTwo.Instance;
        }
        ColumnBase column = field.Column;
        ConstantColumn constantColumn = column as ConstantColumn;
        if (constantColumn != null)
        {
            // 1 when the constant is significant, otherwise 0, which leaves every slot null.
            int constantDistinct = Cell.IsSignificant(constantColumn.Constant) ? 1 : 0;
            if (windowSize >= length)
            {
                int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
                if (constantDistinct != 0)
                {
                    results[target] = constantDistinct;
                }
                return;
            }
            // Emits length - windowSize + 1 results, the same slots a sliding pass would fill.
            for (int i = windowSize - 1; i < length; i++)
            {
                int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
                if (constantDistinct != 0)
                {
                    results[target] = constantDistinct;
                }
                emitted++;
            }
            return;
        }
        CompressedColumn compressedColumn = column as CompressedColumn;
        if (compressedColumn == null)
        {
            Helper.systemfail<Unit>(StringLookup.LookupString(-1667707438));
            return;
        }
        // Single-window case: seen records every code met, significant or not, so each vocabulary
        // entry is tested once and counted at most once.
        if (windowSize >= length)
        {
            Dictionary<int, bool> seen = new Dictionary<int, bool>();
            int distinct = 0;
            for (int i = 0; i < length; i++)
            {
                // Codes are read straight from the bit-packed vector instead of building a cell
                // per row.
                int code = ReadVectorEntry(compressedColumn.Vector, indexMap.Invoke(i));
                if (!seen.ContainsKey(code))
                {
                    // Cancellation is checked only when a new code appears, so a long run of
                    // repeated codes is not interrupted.
                    cancellationToken.ThrowIfCancellationRequested();
                    seen[code] = true;
                    if (Cell.IsSignificant(compressedColumn.Vocabulary[code]))
                    {
                        distinct++;
                    }
                }
            }
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (distinct != 0)
            {
                results[target] = distinct;
            }
            return;
        }
        // Maps each significant code in the current window to its number of occurrences, so the
        // dictionary's Count is the window's distinct count. Insignificant codes are never
        // inserted.
        Dictionary<int, int> counts = new Dictionary<int, int>();
        for (int i = 0; i < windowSize; i++)
        {
            int code = ReadVectorEntry(compressedColumn.Vector, indexMap.Invoke(i));
            int occurrences;
            if (counts.TryGetValue(code, out occurrences))
            {
                counts[code] = occurrences + 1;
            }
            else if (Cell.IsSignificant(compressedColumn.Vocabulary[code]))
            {
                counts[code] = 1;
            }
        }
        int firstDistinct = counts.Count;
        int firstTarget = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
        if (firstDistinct != 0)
        {
            results[firstTarget] = firstDistinct;
        }
        emitted++;
        // Adds the entering code before removing the leaving one. If both are the same code, its
        // count rises and falls back without reaching zero, so the key is not dropped and
        // re-added. Example, window 2 over codes A,B,A: the first window {A:1,B:1} gives 2. Adding
        // A makes A:2, and removing the leaving A makes A:1, so the result stays 2.
        for (int i = windowSize; i < length; i++)
        {
            int code = ReadVectorEntry(compressedColumn.Vector, indexMap.Invoke(i));
            int occurrences;
            if (counts.TryGetValue(code, out occurrences))
            {
                counts[code] = occurrences + 1;
            }
            else if (Cell.IsSignificant(compressedColumn.Vocabulary[code]))
            {
                counts[code] = 1;
            }
            int leaving = ReadVectorEntry(compressedColumn.Vector, indexMap.Invoke(i - windowSize));
            cancellationToken.ThrowIfCancellationRequested();
            int remaining;
            // A leaving code missing from the dictionary was insignificant and needs no update. A
            // count that reaches zero removes the key so Count stays exact.
            if (counts.TryGetValue(leaving, out remaining))
            {
                if (remaining > 1)
                {
                    counts[leaving] = remaining - 1;
                }
                else if (remaining == 1)
                {
                    counts.Remove(leaving);
                }
            }
            int distinct = counts.Count;
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (distinct != 0)
            {
                results[target] = distinct;
            }
            emitted++;
        }
    }

    /// <summary>
    /// Reads one entry from a bit-packed array of 64-bit words in which entry k takes BitWidth bits
    /// starting at bit k * BitWidth. An index at or past CountUL throws IndexOutOfRangeException. A
    /// negative int converts to a huge ulong and fails the same check.
    /// </summary>
    private static int ReadVectorEntry(CompressedBitArray vector, int index)
    {
        ulong position = (ulong)index;
        if (position >= vector.CountUL)
        {
            throw new IndexOutOfRangeException();
        }
        // Splits the bit offset into a word number (offset / 64) and a shift within that word
        // (offset % 64).
        ulong bitOffset = position * vector.BitWidthUL;
        int shift = (int)(bitOffset & 63ul);
        int word = (int)(bitOffset >> 6);
        ulong[] words = vector.Array;
        int bitWidth = vector.BitWidth;
        int available = 64 - shift;
        ulong value;
        // The entry straddles two words when it needs more bits than remain above the shift.
        // Example, BitWidth 5 at index 12: offset 60, shift 60, 4 bits left in word 0. low takes
        // those 4 bits, and high takes the lowest bit of word 1, placed above them by shifting
        // left 4.
        if (bitWidth > available)
        {
            // Shifting right by shift leaves exactly the available bits, so low needs no mask.
            ulong low = words[word] >> shift;
            ulong high = words[word + 1] & ((1ul << (bitWidth - available)) - 1ul);
            value = low | high << available;
        }
        else
        {
            // The entry fits in one word: shift it down and keep its bits with the vector's mask.
            // Example, BitWidth 5 at index 13: offset 65, word 1, shift 1.
            value = words[word] >> shift & vector.Mask;
        }
        return (int)value;
    }

    /// <summary>
    /// Generic driver that allocates one nullable slot per row and runs consumer over the whole
    /// field or in parallel per group. It then builds a field named name in row order: each set
    /// slot becomes a decimal through a dynamic explicit conversion and each null becomes an empty
    /// cell.
    /// </summary>
    internal static Field BuildFieldFromGroups<T>(FSharpFunc<WindowContext<T>, Unit> consumer, CancellationToken cancellationToken, int windowSize, Field field, string name, FSharpOption<int[][]> groups, SlidingAggregationOffset offset) where T : struct
    {
        T?[] results = ArrayModule.ZeroCreate<T?>(field.Length);
        // Turns a series length into its base output index, with the same rule as
        // ComputeWindowStart.
        FSharpFunc<int, int> windowStart = new WindowStartMap(windowSize, offset);
        if (groups != null)
        {
            // Each parallel task writes only the rows listed in its own group, so the shared
            // results array is written without locking; this holds as long as no row belongs to
            // two groups.
            ArrayModule.Parallel.Iterate<int[]>(new FieldGroupAction<T>(consumer, cancellationToken, windowSize, field, results, windowStart), groups.Value);
        }
        else
        {
            int start = windowStart.Invoke(field.Length);
            consumer.Invoke(new WindowContext<T>(cancellationToken, windowSize, field, null, start, results));
        }
        // Capacity is reserved up front for results.Length values. Rows are appended in row order,
        // so output row i corresponds to input row i.
        ProtoColumn builder = new ProtoColumn(name, new MetaColumn(name), FSharpOption<int>.Some(results.Length));
        builder.SetExpectedNumberCapacity(results.Length);
        for (int i = 0; i < results.Length; i++)
        {
            T? value = results[i];
            if (value.HasValue)
            {
                builder.Add(LanguagePrimitives.ExplicitDynamic<T, decimal>(value.Value));
            }
            else
            {
                builder.AddNothing();
            }
        }
        return builder.ToField();
    }

    /// <summary>
    /// Same flow as BuildFieldFromGroups, except each set slot becomes a decimal through the
    /// supplied convert function.
    /// </summary>
    internal static Field BuildMappedField<T>(FSharpFunc<T, decimal> convert, FSharpFunc<WindowContext<T>, Unit> consumer, CancellationToken cancellationToken, int windowSize, Field field, string name, FSharpOption<int[][]> groups, SlidingAggregationOffset offset) where T : struct
    {
        T?[] results = ArrayModule.ZeroCreate<T?>(field.Length);
        FSharpFunc<int, int> windowStart = new WindowStartMapTwo(windowSize, offset);
        if (groups != null)
        {
            ArrayModule.Parallel.Iterate<int[]>(new MappedGroupAction<T>(convert, consumer, cancellationToken, windowSize, field, results, windowStart), groups.Value);
        }
        else
        {
            int start = windowStart.Invoke(field.Length);
            consumer.Invoke(new WindowContext<T>(cancellationToken, windowSize, field, null, start, results));
        }
        ProtoColumn builder = new ProtoColumn(name, new MetaColumn(name), FSharpOption<int>.Some(results.Length));
        builder.SetExpectedNumberCapacity(results.Length);
        for (int i = 0; i < results.Length; i++)
        {
            T? value = results[i];
            if (value.HasValue)
            {
                builder.Add(convert.Invoke(value.Value));
            }
            else
            {
                builder.AddNothing();
            }
        }
        return builder.ToField();
    }

    /// <summary>
    /// Writes the same value into every slot a sliding kernel would fill for this series. That is
    /// one slot at BaseIndex when the window covers the whole series, otherwise length - windowSize
    /// + 1 consecutive slots from BaseIndex. A null value writes null.
    /// </summary>
    internal static void FillWindowValue(decimal? value, WindowContext<decimal> context)
    {
        int emitted = 0;
        Field field = context.SourceField;
        int windowSize = context.WindowSize;
        CancellationToken cancellationToken = context.CancelToken;
        decimal?[] results = context.Buffer;
        int length;
        int[] group;
        FSharpOption<int[]> groups = context.GroupIndices;
        if (groups != null)
        {
            group = groups.Value;
            length = group.Length;
        }
        else
        {
            length = field.Length;
            group = Array.Empty<int>();
        }
        if (windowSize >= length)
        {
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : group[context.BaseIndex + emitted];
            results[target] = value;
            return;
        }
        for (int i = windowSize - 1; i < length; i++)
        {
            // Cancellation is checked per slot because this loop reads no cells through GetCellAt.
            cancellationToken.ThrowIfCancellationRequested();
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : group[context.BaseIndex + emitted];
            results[target] = value;
            emitted++;
        }
    }

    /// <summary>
    /// Forwards unchanged to FillWindowValue.
    /// </summary>
    internal static void FillWindowValueForward(decimal? value, WindowContext<decimal> context)
    {
        FillWindowValue(value, context);
    }

    /// <summary>
    /// Base output index for a series: 0 when results are anchored at the window start, otherwise
    /// the position of the first window's last row, min(length, windowSize) - 1. Example: window 3
    /// over 5 rows gives 2; over 2 rows gives 1.
    /// </summary>
    internal static int ComputeWindowStart(int windowSize, SlidingAggregationOffset offset, int length)
    {
        switch (offset)
        {
            case SlidingAggregationOffset.WindowStart:
                return 0;
            default:
                if (length <= windowSize)
                {
                    return length - 1;
                }
                return windowSize - 1;
        }
    }

    /// <summary>
    /// Shortcut for a constant column under Min or Max: every window's extreme is the constant
    /// itself, so that value fills each output slot a kernel would have written. A constant that is
    /// not a number yields null, so the new field is all empty cells.
    /// </summary>
    internal static Field BuildConstantField(CancellationToken cancellationToken, int windowSize, string name, Field field, FSharpOption<int[][]> groups, SlidingAggregationOffset offset, ConstantColumn column)
    {
        decimal? constant;
        Cell cell = column.Constant;
        if (cell.Tag == Cell.Tags.Number)
        {
            constant = ((Cell.Number)cell).Item;
        }
        else
        {
            constant = null;
        }
        decimal?[] results = ArrayModule.ZeroCreate<decimal?>(field.Length);
        if (groups != null)
        {
            // One fill task per group, each computing its own base index from the group length.
            ArrayModule.Parallel.Iterate<int[]>(new ConstantFillGroupAction(cancellationToken, windowSize, field, offset, constant, results), groups.Value);
        }
        else
        {
            int start = ComputeWindowStart(windowSize, offset, field.Length);
            FillWindowValueForward(constant, new WindowContext<decimal>(cancellationToken, windowSize, field, null, start, results));
        }
        return ToDecimalField(name, results);
    }

    /// <summary>
    /// Turns a nullable decimal buffer into a field in row order, with null slots as empty cells.
    /// </summary>
    private static Field ToDecimalField(string name, decimal?[] values)
    {
        ProtoColumn builder = new ProtoColumn(name, new MetaColumn(name), FSharpOption<int>.Some(values.Length));
        builder.SetExpectedNumberCapacity(values.Length);
        for (int i = 0; i < values.Length; i++)
        {
            decimal? value = values[i];
            if (value.HasValue)
            {
                builder.Add(value.Value);
            }
            else
            {
                builder.AddNothing();
            }
        }
        return builder.ToField();
    }

    /// <summary>
    /// Returns the cell at the deque's front, which is the current window's extreme, or
    /// Cell.Nothing when the deque is empty. The position is mapped to a row and cancellation is
    /// checked before the read.
    /// </summary>
    internal static Cell LastCellOrNothing(LinkedList<int> window, Field field, CancellationToken cancellationToken, FSharpFunc<int, int> indexMap, Unit unit)
    {
        if (window.Count > 0)
        {
            int index = indexMap.Invoke(window.First.Value);
            cancellationToken.ThrowIfCancellationRequested();
            return field[index];
        }
        return Cell.Nothing;
    }

    /// <summary>
    /// Sliding minimum: the deque procedure of ApplyPredicateWindow with the comparison fixed as
    /// current &lt;= last, so the front holds a position of the window's smallest number.
    /// BuildAggregatedField uses this overload for Min.
    /// </summary>
    internal static void CountDistinctWindow(WindowContext<decimal> context)
    {
        LinkedList<int> window = new LinkedList<int>();
        int emitted = 0;
        Field field = context.SourceField;
        int windowSize = context.WindowSize;
        CancellationToken cancellationToken = context.CancelToken;
        FSharpRef<int[]> groupRef = new FSharpRef<int[]>(null);
        int length;
        FSharpOption<int[]> groups = context.GroupIndices;
        if (groups != null)
        {
            int[] group = groups.Value;
            length = group.Length;
            groupRef.contents = group;
        }
        else
        {
            length = field.Length;
            groupRef.contents = Array.Empty<int>();
        }
        FSharpFunc<int, int> indexMap;
        if (context.GroupIndices != null)
        {
            indexMap = new RefIndexMapThree(groupRef);
        }
        else
        {
            indexMap = IdentityIndexThree.Instance;
        }
        for (int i = 0; i < length; i++)
        {
            Cell current = GetCellAt(cancellationToken, field, indexMap.Invoke(i));
            if (window.Count > 0 && window.First.Value < i - windowSize + 1)
            {
                window.RemoveFirst();
            }
            while (true)
            {
                bool remove = false;
                if (window.Count > 0)
                {
                    Cell last = GetCellAt(cancellationToken, field, indexMap.Invoke(window.Last.Value));
                    if (last.Tag == 4 && current.Tag == 4)
                    {
                        decimal lastValue = ((Cell.Number)last).Item;
                        decimal currentValue = ((Cell.Number)current).Item;
                        // Equal values evict as well, so deque values stay strictly increasing
                        // from front to back.
                        remove = currentValue <= lastValue;
                    }
                }
                if (!remove)
                {
                    break;
                }
                window.RemoveLast();
            }
            if (current.Tag == 4)
            {
                window.AddLast(i);
            }
            if (i + 1 >= windowSize)
            {
                // The front of the deque is the window's minimum, or Nothing if the window held no
                // number.
                Cell first = LastCellOrNothing(window, field, cancellationToken, indexMap, null);
                int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
                if (first.Tag == 4)
                {
                    context.Buffer[target] = ((Cell.Number)first).Item;
                }
                emitted++;
            }
        }
        if (emitted == 0)
        {
            Cell first = LastCellOrNothing(window, field, cancellationToken, indexMap, null);
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (first.Tag == 4)
            {
                context.Buffer[target] = ((Cell.Number)first).Item;
            }
        }
    }

    /// <summary>
    /// Same base-index rule as ComputeWindowStart; the Min path uses this one.
    /// </summary>
    internal static int ComputeWindowStartB(int windowSize, SlidingAggregationOffset offset, int length)
    {
        switch (offset)
        {
            case SlidingAggregationOffset.WindowStart:
                return 0;
            default:
                if (length <= windowSize)
                {
                    return length - 1;
                }
                return windowSize - 1;
        }
    }

    /// <summary>
    /// Same as LastCellOrNothing; TrackWindowMax reads its result through this one.
    /// </summary>
    internal static Cell LastCellOrNothingB(LinkedList<int> window, Field field, CancellationToken cancellationToken, FSharpFunc<int, int> indexMap, Unit unit)
    {
        if (window.Count > 0)
        {
            int index = indexMap.Invoke(window.First.Value);
            cancellationToken.ThrowIfCancellationRequested();
            return field[index];
        }
        return Cell.Nothing;
    }

    /// <summary>
    /// Sliding maximum: the deque procedure with current &gt;= last, keeping values strictly
    /// decreasing from front to back so the front is the window's largest number. Example, window 2
    /// over 2,5,4: at position 1 the 2 is evicted and 5 is emitted. At position 2 the 4 queues
    /// behind 5 and 5 is emitted again.
    /// </summary>
    internal static void TrackWindowMax(WindowContext<decimal> context)
    {
        LinkedList<int> window = new LinkedList<int>();
        int emitted = 0;
        Field field = context.SourceField;
        int windowSize = context.WindowSize;
        CancellationToken cancellationToken = context.CancelToken;
        FSharpRef<int[]> groupRef = new FSharpRef<int[]>(null);
        int length;
        FSharpOption<int[]> groups = context.GroupIndices;
        if (groups != null)
        {
            int[] group = groups.Value;
            length = group.Length;
            groupRef.contents = group;
        }
        else
        {
            length = field.Length;
            groupRef.contents = Array.Empty<int>();
        }
        FSharpFunc<int, int> indexMap;
        if (context.GroupIndices != null)
        {
            indexMap = new RefIndexMap(groupRef);
        }
        else
        {
            indexMap = IdentityIndexFive.Instance;
        }
        for (int i = 0; i < length; i++)
        {
            Cell current = GetCellAt(cancellationToken, field, indexMap.Invoke(i));
            if (window.Count > 0 && window.First.Value < i - windowSize + 1)
            {
                window.RemoveFirst();
            }
            while (true)
            {
                bool remove = false;
                if (window.Count > 0)
                {
                    Cell last = GetCellAt(cancellationToken, field, indexMap.Invoke(window.Last.Value));
                    if (last.Tag == 4 && current.Tag == 4)
                    {
                        decimal lastValue = ((Cell.Number)last).Item;
                        decimal currentValue = ((Cell.Number)current).Item;
                        remove = currentValue >= lastValue;
                    }
                }
                if (!remove)
                {
                    break;
                }
                window.RemoveLast();
            }
            if (current.Tag == 4)
            {
                window.AddLast(i);
            }
            if (i + 1 >= windowSize)
            {
                Cell first = LastCellOrNothingB(window, field, cancellationToken, indexMap, null);
                int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
                if (first.Tag == 4)
                {
                    context.Buffer[target] = ((Cell.Number)first).Item;
                }
                emitted++;
            }
        }
        if (emitted == 0)
        {
            Cell first = LastCellOrNothingB(window, field, cancellationToken, indexMap, null);
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (first.Tag == 4)
            {
                context.Buffer[target] = ((Cell.Number)first).Item;
            }
        }
    }

    /// <summary>
    /// Same base-index rule as ComputeWindowStart; the Max path uses this one.
    /// </summary>
    internal static int ComputeWindowStartC(int windowSize, SlidingAggregationOffset offset, int length)
    {
        switch (offset)
        {
            case SlidingAggregationOffset.WindowStart:
                return 0;
            default:
                if (length <= windowSize)
                {
                    return length - 1;
                }
                return windowSize - 1;
        }
    }

    /// <summary>
    /// Returns (true, value) for a number cell and (false, 0) otherwise, so non-numbers add nothing
    /// to a sum and nothing to the count.
    /// </summary>
    internal static ValueTuple<bool, decimal> TryGetNumber(Cell cell)
    {
        if (cell.Tag == Cell.Tags.Number)
        {
            return new ValueTuple<bool, decimal>(true, ((Cell.Number)cell).Item);
        }
        return new ValueTuple<bool, decimal>(false, 0M);
    }

    /// <summary>
    /// Sliding sum of number cells with a running total: add the entering cell and subtract the
    /// leaving one. The count of numbers only decides whether a window with no numbers leaves its
    /// slot null instead of writing 0. Example, window 2 over 1, a non-number, 4: the first window
    /// gives 1. The slide adds 4 and removes 1, giving 4.
    /// </summary>
    internal static void WindowSumDelta(WindowContext<decimal> context)
    {
        int count = 0;
        int emitted = 0;
        decimal sum = 0M;
        Field field = context.SourceField;
        int windowSize = context.WindowSize;
        decimal?[] results = context.Buffer;
        CancellationToken cancellationToken = context.CancelToken;
        FSharpRef<int[]> groupRef = new FSharpRef<int[]>(null);
        int length;
        FSharpOption<int[]> groups = context.GroupIndices;
        if (groups != null)
        {
            int[] group = groups.Value;
            length = group.Length;
            groupRef.contents = group;
        }
        else
        {
            length = field.Length;
            groupRef.contents = Array.Empty<int>();
        }
        FSharpFunc<int, int> indexMap;
        if (context.GroupIndices != null)
        {
            indexMap = new RefIndexMapFive(groupRef);
        }
        else
        {
            indexMap = IdentityIndex.Instance;
        }
        // A series no longer than the window gets one total at BaseIndex.
        if (windowSize >= length)
        {
            for (int i = 0; i < length; i++)
            {
                ValueTuple<bool, decimal> entry = TryGetNumber(GetCellAt(cancellationToken, field, indexMap.Invoke(i)));
                count += entry.Item1 ? 1 : 0;
                sum += entry.Item2;
            }
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (count != 0)
            {
                results[target] = sum;
            }
            return;
        }
        for (int i = 0; i < windowSize; i++)
        {
            ValueTuple<bool, decimal> entry = TryGetNumber(GetCellAt(cancellationToken, field, indexMap.Invoke(i)));
            count += entry.Item1 ? 1 : 0;
            sum += entry.Item2;
        }
        int firstTarget = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
        if (count != 0)
        {
            results[firstTarget] = sum;
        }
        emitted++;
        for (int i = windowSize; i < length; i++)
        {
            ValueTuple<bool, decimal> entering = TryGetNumber(GetCellAt(cancellationToken, field, indexMap.Invoke(i)));
            ValueTuple<bool, decimal> leaving = TryGetNumber(GetCellAt(cancellationToken, field, indexMap.Invoke(i - windowSize)));
            count = count + (entering.Item1 ? 1 : 0) - (leaving.Item1 ? 1 : 0);
            sum = sum + entering.Item2 - leaving.Item2;
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (count != 0)
            {
                results[target] = sum;
            }
            emitted++;
        }
    }

    /// <summary>
    /// Same base-index rule as ComputeWindowStart; the Sum path uses this one.
    /// </summary>
    internal static int ComputeWindowStartD(int windowSize, SlidingAggregationOffset offset, int length)
    {
        switch (offset)
        {
            case SlidingAggregationOffset.WindowStart:
                return 0;
            default:
                if (length <= windowSize)
                {
                    return length - 1;
                }
                return windowSize - 1;
        }
    }

    /// <summary>
    /// Like TryGetNumber, but cells tagged 2 or 3 count as present with value 0. They raise an
    /// average's denominator without raising its sum.
    /// </summary>
    internal static ValueTuple<bool, decimal> TryGetNumberOrZero(Cell cell)
    {
        switch (cell.Tag)
        {
            case 2:
            case 3:
                return new ValueTuple<bool, decimal>(true, 0M);
            case 4:
                return new ValueTuple<bool, decimal>(true, ((Cell.Number)cell).Item);
            default:
                return new ValueTuple<bool, decimal>(false, 0M);
        }
    }

    /// <summary>
    /// Sliding mean with the same running-total scheme as WindowSumDelta, dividing sum by count at
    /// each write. Example, window 3 over 4, a cell tagged 2, 8: sum 12, count 3, mean 4. If the
    /// middle cell were one TryGetNumberOrZero does not count, the count would be 2 and the mean 6.
    /// </summary>
    internal static void WindowAverage(WindowContext<decimal> context)
    {
        int count = 0;
        int emitted = 0;
        decimal sum = 0M;
        Field field = context.SourceField;
        int windowSize = context.WindowSize;
        decimal?[] results = context.Buffer;
        CancellationToken cancellationToken = context.CancelToken;
        FSharpRef<int[]> groupRef = new FSharpRef<int[]>(null);
        int length;
        FSharpOption<int[]> groups = context.GroupIndices;
        if (groups != null)
        {
            int[] group = groups.Value;
            length = group.Length;
            groupRef.contents = group;
        }
        else
        {
            length = field.Length;
            groupRef.contents = Array.Empty<int>();
        }
        FSharpFunc<int, int> indexMap;
        if (context.GroupIndices != null)
        {
            indexMap = new RefIndexMapSix(groupRef);
        }
        else
        {
            indexMap = IdentityIndexFour.Instance;
        }
        if (windowSize >= length)
        {
            for (int i = 0; i < length; i++)
            {
                ValueTuple<bool, decimal> entry = TryGetNumberOrZero(GetCellAt(cancellationToken, field, indexMap.Invoke(i)));
                count += entry.Item1 ? 1 : 0;
                sum += entry.Item2;
            }
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (count != 0)
            {
                // count is non-zero on this path, so the division has a positive denominator.
                results[target] = sum / Convert.ToDecimal(count);
            }
            return;
        }
        for (int i = 0; i < windowSize; i++)
        {
            ValueTuple<bool, decimal> entry = TryGetNumberOrZero(GetCellAt(cancellationToken, field, indexMap.Invoke(i)));
            count += entry.Item1 ? 1 : 0;
            sum += entry.Item2;
        }
        int firstTarget = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
        if (count != 0)
        {
            results[firstTarget] = sum / Convert.ToDecimal(count);
        }
        emitted++;
        for (int i = windowSize; i < length; i++)
        {
            ValueTuple<bool, decimal> entering = TryGetNumberOrZero(GetCellAt(cancellationToken, field, indexMap.Invoke(i)));
            ValueTuple<bool, decimal> leaving = TryGetNumberOrZero(GetCellAt(cancellationToken, field, indexMap.Invoke(i - windowSize)));
            count = count + (entering.Item1 ? 1 : 0) - (leaving.Item1 ? 1 : 0);
            sum = sum + entering.Item2 - leaving.Item2;
            int target = context.GroupIndices == null ? context.BaseIndex + emitted : groupRef.contents[context.BaseIndex + emitted];
            if (count != 0)
            {
                results[target] = sum / Convert.ToDecimal(count);
            }
            emitted++;
        }
    }

    /// <summary>
    /// Same base-index rule as ComputeWindowStart; the Average path uses this one.
    /// </summary>
    internal static int ComputeWindowStartE(int windowSize, SlidingAggregationOffset offset, int length)
    {
        switch (offset)
        {
            case SlidingAggregationOffset.WindowStart:
                return 0;
            default:
                if (length <= windowSize)
                {
                    return length - 1;
                }
                return windowSize - 1;
        }
    }

    /// <summary>
    /// Same base-index rule as ComputeWindowStart; the distinct-count path uses this one.
    /// </summary>
    internal static int ComputeWindowStartF(int windowSize, SlidingAggregationOffset offset, int length)
    {
        switch (offset)
        {
            case SlidingAggregationOffset.WindowStart:
                return 0;
            default:
                if (length <= windowSize)
                {
                    return length - 1;
                }
                return windowSize - 1;
        }
    }

    /// <summary>
    /// Picks the kernel for the aggregation and runs it once over the whole field, or in parallel
    /// once per group, then converts the buffer to a field. Min and Max on a constant column go
    /// through BuildConstantField without a kernel. Distinct counts are produced as ints and
    /// converted to decimals while the field is built. Any other aggregation value goes to
    /// Helper.systemfail.
    /// </summary>
    internal static Field BuildAggregatedField(CancellationToken cancellationToken, int windowSize, string name, Field field, FSharpOption<int[][]> groups, SlidingAggregationOffset offset, SlidingAggregation aggregation)
    {
        int start;
        decimal?[] results;
        ConstantColumn constantColumn;
        switch (aggregation)
        {
            case SlidingAggregation.Average:
                results = ArrayModule.ZeroCreate<decimal?>(field.Length);
                if (groups != null)
                {
                    ArrayModule.Parallel.Iterate<int[]>(new AverageGroupAction(cancellationToken, windowSize, field, offset, results), groups.Value);
                }
                else
                {
                    start = ComputeWindowStartE(windowSize, offset, field.Length);
                    WindowAverage(new WindowContext<decimal>(cancellationToken, windowSize, field, null, start, results));
                }
                return ToDecimalField(name, results);
            case SlidingAggregation.Sum:
                results = ArrayModule.ZeroCreate<decimal?>(field.Length);
                if (groups != null)
                {
                    ArrayModule.Parallel.Iterate<int[]>(new DeltaGroupAction(cancellationToken, windowSize, field, offset, results), groups.Value);
                }
                else
                {
                    start = ComputeWindowStartD(windowSize, offset, field.Length);
                    WindowSumDelta(new WindowContext<decimal>(cancellationToken, windowSize, field, null, start, results));
                }
                return ToDecimalField(name, results);
            // Min uses the decimal CountDistinctWindow overload, which is the fixed <= deque
            // kernel, per group through SumCountGroupAction.
            case SlidingAggregation.Min:
                constantColumn = field.Column as ConstantColumn;
                if (constantColumn != null)
                {
                    return BuildConstantField(cancellationToken, windowSize, name, field, groups, offset, constantColumn);
                }
                results = ArrayModule.ZeroCreate<decimal?>(field.Length);
                if (groups != null)
                {
                    ArrayModule.Parallel.Iterate<int[]>(new SumCountGroupAction(cancellationToken, windowSize, field, offset, results), groups.Value);
                }
                else
                {
                    start = ComputeWindowStartB(windowSize, offset, field.Length);
                    CountDistinctWindow(new WindowContext<decimal>(cancellationToken, windowSize, field, null, start, results));
                }
                return ToDecimalField(name, results);
            // Max uses the >= deque kernel, per group through MaxGroupAction.
            case SlidingAggregation.Max:
                constantColumn = field.Column as ConstantColumn;
                if (constantColumn != null)
                {
                    return BuildConstantField(cancellationToken, windowSize, name, field, groups, offset, constantColumn);
                }
                results = ArrayModule.ZeroCreate<decimal?>(field.Length);
                if (groups != null)
                {
                    ArrayModule.Parallel.Iterate<int[]>(new MaxGroupAction(cancellationToken, windowSize, field, offset, results), groups.Value);
                }
                else
                {
                    start = ComputeWindowStartC(windowSize, offset, field.Length);
                    TrackWindowMax(new WindowContext<decimal>(cancellationToken, windowSize, field, null, start, results));
                }
                return ToDecimalField(name, results);
            case SlidingAggregation.CountDistinct:
                // Distinct counts use an int buffer because the kernel produces whole counts; each
                // set slot becomes a decimal below.
                int?[] counts = ArrayModule.ZeroCreate<int?>(field.Length);
                if (groups != null)
                {
                    ArrayModule.Parallel.Iterate<int[]>(new DistinctCountGroupAction(cancellationToken, windowSize, field, offset, counts), groups.Value);
                }
                else
                {
                    start = ComputeWindowStartF(windowSize, offset, field.Length);
                    CountDistinctWindow(new WindowContext<int>(cancellationToken, windowSize, field, null, start, counts));
                }
                ProtoColumn builder = new ProtoColumn(name, new MetaColumn(name), FSharpOption<int>.Some(counts.Length));
                builder.SetExpectedNumberCapacity(counts.Length);
                for (int i = 0; i < counts.Length; i++)
                {
                    int? value = counts[i];
                    if (value.HasValue)
                    {
                        builder.Add(Convert.ToDecimal(value.Value));
                    }
                    else
                    {
                        builder.AddNothing();
                    }
                }
                return builder.ToField();
            default:
                return Helper.systemfail<Field>(StringLookup.LookupString(-1667740922));
        }
    }

    /// <summary>
    /// Runs a sliding aggregation action and returns the input fields with the new column appended,
    /// plus empty message and warning arrays. A dataset with no rows gets a zero-length column,
    /// without looking up the target column or checking the window size.
    /// </summary>
    internal static ActionResult ExecuteSlidingAggregation(EvaluationContext context, SlidingAggregationAction action)
    {
        // Item2 holds the input fields and Item3 the row count.
        Tuple<Dataset, Field[], int> properties = action.Properties;
        int rowCount = properties.Item3;
        Field[] fields = properties.Item2;
        CancellationToken cancellationToken = context.cancellationTokenForRun;
        Field newColumn;
        if (rowCount == 0)
        {
            newColumn = FieldModule.createZeroLengthColumn(action.NewColumnName);
        }
        else
        {
            Field field = DatasetModule.TrySelectField(action.TargetColumnName, fields);
            FSharpOption<int[][]> groupColumns;
            // With grouping, rows are split by the group columns into arrays of row indices, one
            // per group, and each array is treated as its own series.
            if (action.InGroups)
            {
                groupColumns = FSharpOption<int[][]>.Some(Morph.DataServices.RowGrouping.groupFields(rowCount, cancellationToken, DatasetModule.SelectFields(action.GroupColumns, fields)));
            }
            else
            {
                groupColumns = null;
            }
            string columnName = Sanitizer.sanitizeColumnName(action.NewColumnName);
            SlidingAggregationOffset offset = action.Offset;
            // A window size that cannot be resolved comes back null and becomes 0, so it fails the
            // positive check along with zero and negative sizes.
            int? windowSizeValue = action.WindowSize.GetIntValue(context.metaDatasetNames.tableMain, action.FirstInput);
            int windowSize = windowSizeValue.GetValueOrDefault();
            if (windowSize <= 0)
            {
                throw new Exception(StringLookup.LookupString(-1667740835));
            }
            newColumn = BuildAggregatedField(cancellationToken, windowSize, columnName, field, groupColumns, offset, action.Aggregation);
        }
        // NewField wraps the built column for this action before it is appended to the fields.
        Field newField = action.NewField(newColumn);
        return new ActionResult(DatasetModule.AppendField(newField, fields), Array.Empty<string>(), Array.Empty<Warning>(), null);
    }

    /// <summary>
    /// Maps a series position to a row index through the group array in the shared ref cell;
    /// TrackWindowMax uses it for grouped runs.
    /// </summary>
    [Serializable]
    internal sealed class RefIndexMap : FSharpFunc<int, int>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<int[]> Source;
        [DebuggerNonUserCode]
        internal RefIndexMap(FSharpRef<int[]> source)
        {
            Source = source;
        }
        public override int Invoke(int index)
        {
            return Source.contents[index];
        }
    }

    /// <summary>
    /// Per-group task for BuildFieldFromGroups. IndexMap is applied to the group's length to get
    /// the base output index, then Consumer runs on a context restricted to that group's rows and
    /// writing into the shared Results array.
    /// </summary>
    [Serializable]
    internal sealed class FieldGroupAction<T0> : FSharpFunc<int[], Unit>
        where T0 : struct
    {
        public FSharpFunc<WindowContext<T0>, Unit> Consumer;
        public CancellationToken Token;
        public int Size;
        public Field Column;
        public T0?[] Results;
        public FSharpFunc<int, int> IndexMap;
        [DebuggerNonUserCode]
        internal FieldGroupAction(FSharpFunc<WindowContext<T0>, Unit> consumer, CancellationToken token, int size, Field column, T0?[] results, FSharpFunc<int, int> indexMap)
        {
            Consumer = consumer;
            Token = token;
            Size = size;
            Column = column;
            Results = results;
            IndexMap = indexMap;
        }
        public override Unit Invoke(int[] group)
        {
            int start = IndexMap.Invoke(group.Length);
            WindowContext<T0> context = new WindowContext<T0>(Token, Size, Column, FSharpOption<int[]>.Some(group), start, Results);
            return Consumer.Invoke(context);
        }
    }

    /// <summary>
    /// Group position-to-row lookup used by SumWindowWithCount.
    /// </summary>
    [Serializable]
    internal sealed class RefIndexMapTwo : FSharpFunc<int, int>
    {
        public FSharpRef<int[]> Source;
        [DebuggerNonUserCode]
        internal RefIndexMapTwo(FSharpRef<int[]> source)
        {
            Source = source;
        }
        public override int Invoke(int index)
        {
            return Source.contents[index];
        }
    }

    /// <summary>
    /// Per-group task for Average: computes the group's base index from its length and runs
    /// WindowAverage over it. It returns null as the unit value.
    /// </summary>
    [Serializable]
    internal sealed class AverageGroupAction : FSharpFunc<int[], Unit>
    {
        public CancellationToken Token;
        public int Size;
        public Field Column;
        public SlidingAggregationOffset Mode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public decimal?[] Results;
        [DebuggerNonUserCode]
        internal AverageGroupAction(CancellationToken token, int size, Field column, SlidingAggregationOffset mode, decimal?[] results)
        {
            Token = token;
            Size = size;
            Column = column;
            Mode = mode;
            Results = results;
        }
        public override Unit Invoke(int[] group)
        {
            int start = ComputeWindowStartE(Size, Mode, group.Length);
            WindowAverage(new WindowContext<decimal>(Token, Size, Column, FSharpOption<int[]>.Some(group), start, Results));
            return null;
        }
    }

    /// <summary>
    /// Group position-to-row lookup used by the sliding-minimum kernel.
    /// </summary>
    [Serializable]
    internal sealed class RefIndexMapThree : FSharpFunc<int, int>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<int[]> Source;
        [DebuggerNonUserCode]
        internal RefIndexMapThree(FSharpRef<int[]> source)
        {
            Source = source;
        }
        public override int Invoke(int index)
        {
            return Source.contents[index];
        }
    }

    /// <summary>
    /// Group position-to-row lookup used by ApplyPredicateWindow.
    /// </summary>
    [Serializable]
    internal sealed class RefIndexMapFour : FSharpFunc<int, int>
    {
        public FSharpRef<int[]> Source;
        [DebuggerNonUserCode]
        internal RefIndexMapFour(FSharpRef<int[]> source)
        {
            Source = source;
        }
        public override int Invoke(int index)
        {
            return Source.contents[index];
        }
    }

    /// <summary>
    /// Per-group task for the constant Min/Max shortcut: fills the group's output slots with
    /// Constant, using the group's own base index.
    /// </summary>
    [Serializable]
    internal sealed class ConstantFillGroupAction : FSharpFunc<int[], Unit>
    {
        public CancellationToken Token;
        public int Size;
        public Field Column;
        public SlidingAggregationOffset Mode;
        public decimal? Constant;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public decimal?[] Results;
        [DebuggerNonUserCode]
        internal ConstantFillGroupAction(CancellationToken token, int size, Field column, SlidingAggregationOffset mode, decimal? constant, decimal?[] results)
        {
            Token = token;
            Size = size;
            Column = column;
            Mode = mode;
            Constant = constant;
            Results = results;
        }
        public override Unit Invoke(int[] group)
        {
            int start = ComputeWindowStart(Size, Mode, group.Length);
            FillWindowValueForward(Constant, new WindowContext<decimal>(Token, Size, Column, FSharpOption<int[]>.Some(group), start, Results));
            return null;
        }
    }

    /// <summary>
    /// Ungrouped position-to-row map for WindowSumDelta, where position and row coincide.
    /// </summary>
    [Serializable]
    internal sealed class IdentityIndex : FSharpFunc<int, int>
    {
        [DebuggerNonUserCode]
        internal IdentityIndex() { }
        /// <summary>
        /// Single shared instance, so ungrouped runs do not allocate a new map.
        /// </summary>
        internal static readonly IdentityIndex Instance = new IdentityIndex();
        public override int Invoke(int index)
        {
            return index;
        }
    }

    /// <summary>
    /// Input to one kernel run: cancel token, window size, source field, optional group rows, base
    /// output index and shared result buffer. Buffer is indexed by row across the whole field, so
    /// parallel group runs share one array. Equality and hashing are structural over all six
    /// fields.
    /// </summary>
    [Serializable]
    internal sealed class WindowContext<T0> : IEquatable<WindowContext<T0>>, IStructuralEquatable
        where T0 : struct
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CancellationToken CancelToken;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int WindowSize;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Field SourceField;
        /// <summary>
        /// None for an ungrouped run; otherwise the group's row indices in series order.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<int[]> GroupIndices;
        /// <summary>
        /// Series position of the first result, from the window-start rule applied to the series
        /// length.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int BaseIndex;
        /// <summary>
        /// Result slots for every row of the field. Only slots for full windows, or the single
        /// short-series result, are written.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal T0?[] Buffer;
        internal WindowContext(CancellationToken cancelToken, int windowSize, Field sourceField, FSharpOption<int[]> groupIndices, int baseIndex, T0?[] buffer)
        {
            CancelToken = cancelToken;
            WindowSize = windowSize;
            SourceField = sourceField;
            GroupIndices = groupIndices;
            BaseIndex = baseIndex;
            Buffer = buffer;
        }
        /// <summary>
        /// Read-only accessors exposing the fields under other names.
        /// </summary>
        internal CancellationToken Token
        {
            [DebuggerNonUserCode]
            get
            {
                return CancelToken;
            }
        }
        internal int Size
        {
            [DebuggerNonUserCode]
            get
            {
                return WindowSize;
            }
        }
        internal Field Field
        {
            [DebuggerNonUserCode]
            get
            {
                return SourceField;
            }
        }
        internal FSharpOption<int[]> Groups
        {
            [DebuggerNonUserCode]
            get
            {
                return GroupIndices;
            }
        }
        internal int Offset
        {
            [DebuggerNonUserCode]
            get
            {
                return BaseIndex;
            }
        }
        internal T0?[] Items
        {
            [DebuggerNonUserCode]
            get
            {
                return Buffer;
            }
        }
        /// <summary>
        /// Formats the record through a format string fetched from StringLookup.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WindowContext<T0>, string>>(new PrintfFormat<FSharpFunc<WindowContext<T0>, string>, Unit, string, string, WindowContext<T0>>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }
        /// <summary>
        /// Folds the fields from Buffer back to CancelToken. Each step adds the next field's hash
        /// and a shifted mix of the running value to a fixed constant.
        /// </summary>
        public int GetHashCode(IEqualityComparer comparer)
        {
            if (this != null)
            {
                int hash = 0;
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<T0?[]>(comparer, Buffer) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (BaseIndex + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<int[]>>(comparer, GroupIndices) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Field>(comparer, SourceField) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (WindowSize + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<CancellationToken>(comparer, CancelToken) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            return 0;
        }
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Compares all six fields with the given comparer, stopping at the first mismatch; a null
        /// other is unequal.
        /// </summary>
        internal bool EqualsWithComparer(WindowContext<T0> other, IEqualityComparer comparer)
        {
            if (this != null)
            {
                if (other != null)
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<CancellationToken>(comparer, CancelToken, other.CancelToken)
                        && WindowSize == other.WindowSize
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Field>(comparer, SourceField, other.SourceField)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<int[]>>(comparer, GroupIndices, other.GroupIndices)
                        && BaseIndex == other.BaseIndex
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<T0?[]>(comparer, Buffer, other.Buffer);
                }
                return false;
            }
            return other == null;
        }
        public bool Equals(object obj, IEqualityComparer comparer)
        {
            WindowContext<T0> other = obj as WindowContext<T0>;
            if (other != null)
            {
                return EqualsWithComparer(other, comparer);
            }
            return false;
        }
        /// <summary>
        /// Same field-by-field comparison using F# generic equality without an external comparer.
        /// </summary>
        public bool Equals(WindowContext<T0> other)
        {
            if (this != null)
            {
                if (other != null)
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<CancellationToken>(CancelToken, other.CancelToken)
                        && WindowSize == other.WindowSize
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Field>(SourceField, other.SourceField)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<int[]>>(GroupIndices, other.GroupIndices)
                        && BaseIndex == other.BaseIndex
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<T0?[]>(Buffer, other.Buffer);
                }
                return false;
            }
            return other == null;
        }
        public sealed override bool Equals(object obj)
        {
            WindowContext<T0> other = obj as WindowContext<T0>;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    [Serializable]
    internal sealed class IdentityIndexTwo : FSharpFunc<int, int>
    {
        [DebuggerNonUserCode]
        internal IdentityIndexTwo() { }
        internal static readonly IdentityIndexTwo Instance = new IdentityIndexTwo();
        public override int Invoke(int index)
        {
            return index;
        }
    }

    /// <summary>
    /// Two-case value with Lower as case 0 and Upper as case 1. Ordering, equality and hashing all
    /// use the case index alone, so Lower sorts before Upper.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Auto)]
    internal struct BinaryChoice : IEquatable<BinaryChoice>, IStructuralEquatable, IComparable<BinaryChoice>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int CaseIndex;
        [DebuggerNonUserCode]
        internal BinaryChoice(int caseIndex)
        {
            CaseIndex = caseIndex;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static BinaryChoice Lower
        {
            [DebuggerNonUserCode]
            get
            {
                return new BinaryChoice(0);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool IsLower
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 0;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static BinaryChoice Upper
        {
            [DebuggerNonUserCode]
            get
            {
                return new BinaryChoice(1);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool IsUpper
        {
            [DebuggerNonUserCode]
            get
            {
                return Tag == 1;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                return CaseIndex;
            }
        }
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<BinaryChoice, string>>(new PrintfFormat<FSharpFunc<BinaryChoice, string>, Unit, string, string, BinaryChoice>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }
        /// <summary>
        /// Returns the case-index difference, which is -1, 0 or 1 for the two cases.
        /// </summary>
        public int CompareTo(BinaryChoice other)
        {
            int left = CaseIndex;
            int right = other.CaseIndex;
            if (left == right)
            {
                return 0;
            }
            return left - right;
        }
        public int CompareTo(object obj)
        {
            // Unboxes obj, so an argument that is not a BinaryChoice throws InvalidCastException,
            // and a null one NullReferenceException.
            return CompareTo((BinaryChoice)obj);
        }
        public int CompareTo(object obj, IComparer comparer)
        {
            BinaryChoice other = (BinaryChoice)obj;
            int left = CaseIndex;
            int right = other.CaseIndex;
            if (left == right)
            {
                return 0;
            }
            return left - right;
        }
        public int GetHashCode(IEqualityComparer comparer)
        {
            return CaseIndex;
        }
        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        internal bool EqualsWithComparer(BinaryChoice other, IEqualityComparer comparer)
        {
            return CaseIndex == other.CaseIndex;
        }
        public bool Equals(object obj, IEqualityComparer comparer)
        {
            if (obj is BinaryChoice)
            {
                return EqualsWithComparer((BinaryChoice)obj, comparer);
            }
            return false;
        }
        public bool Equals(BinaryChoice other)
        {
            return CaseIndex == other.CaseIndex;
        }
        public override bool Equals(object obj)
        {
            if (obj is BinaryChoice)
            {
                return Equals((BinaryChoice)obj);
            }
            return false;
        }
    }

    /// <summary>
    /// Group position-to-row lookup used by WindowSumDelta.
    /// </summary>
    [Serializable]
    internal sealed class RefIndexMapFive : FSharpFunc<int, int>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<int[]> Source;
        [DebuggerNonUserCode]
        internal RefIndexMapFive(FSharpRef<int[]> source)
        {
            Source = source;
        }
        public override int Invoke(int index)
        {
            return Source.contents[index];
        }
    }

    /// <summary>
    /// Ungrouped position-to-row map for the sliding-minimum kernel.
    /// </summary>
    [Serializable]
    internal sealed class IdentityIndexThree : FSharpFunc<int, int>
    {
        [DebuggerNonUserCode]
        internal IdentityIndexThree() { }
        internal static readonly IdentityIndexThree Instance = new IdentityIndexThree();
        public override int Invoke(int index)
        {
            return index;
        }
    }

    /// <summary>
    /// Ungrouped identity map for ApplyPredicateWindow, going through Operators.Identity.
    /// </summary>
    [Serializable]
    internal sealed class IdentityOperatorIndex : FSharpFunc<int, int>
    {
        [DebuggerNonUserCode]
        internal IdentityOperatorIndex() { }
        internal static readonly IdentityOperatorIndex Instance = new IdentityOperatorIndex();
        public override int Invoke(int index)
        {
            return Operators.Identity<int>(index);
        }
    }

    /// <summary>
    /// Closure form of the window-start rule. Length holds the window size and the argument is the
    /// series length; the result is 0 for WindowStart, else min(count, Length) - 1. Example: window
    /// 4 and a group of 3 give 2.
    /// </summary>
    [Serializable]
    internal sealed class WindowStartMap : FSharpFunc<int, int>
    {
        public int Length;
        public SlidingAggregationOffset Mode;
        [DebuggerNonUserCode]
        internal WindowStartMap(int length, SlidingAggregationOffset mode)
        {
            Length = length;
            Mode = mode;
        }
        public override int Invoke(int count)
        {
            switch (Mode)
            {
                case SlidingAggregationOffset.WindowStart:
                    return 0;
                default:
                    if (count <= Length)
                    {
                        return count - 1;
                    }
                    return Length - 1;
            }
        }
    }

    /// <summary>
    /// Per-group task for Sum: computes the group's base index and runs WindowSumDelta over it.
    /// </summary>
    [Serializable]
    internal sealed class DeltaGroupAction : FSharpFunc<int[], Unit>
    {
        public CancellationToken Token;
        public int Size;
        public Field Column;
        public SlidingAggregationOffset Mode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public decimal?[] Results;
        [DebuggerNonUserCode]
        internal DeltaGroupAction(CancellationToken token, int size, Field column, SlidingAggregationOffset mode, decimal?[] results)
        {
            Token = token;
            Size = size;
            Column = column;
            Mode = mode;
            Results = results;
        }
        public override Unit Invoke(int[] group)
        {
            int start = ComputeWindowStartD(Size, Mode, group.Length);
            WindowSumDelta(new WindowContext<decimal>(Token, Size, Column, FSharpOption<int[]>.Some(group), start, Results));
            return null;
        }
    }

    /// <summary>
    /// Per-group task for Min: runs the &lt;= deque kernel, the decimal CountDistinctWindow
    /// overload, over its group.
    /// </summary>
    [Serializable]
    internal sealed class SumCountGroupAction : FSharpFunc<int[], Unit>
    {
        public CancellationToken Token;
        public int Size;
        public Field Column;
        public SlidingAggregationOffset Mode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public decimal?[] Results;
        [DebuggerNonUserCode]
        internal SumCountGroupAction(CancellationToken token, int size, Field column, SlidingAggregationOffset mode, decimal?[] results)
        {
            Token = token;
            Size = size;
            Column = column;
            Mode = mode;
            Results = results;
        }
        public override Unit Invoke(int[] group)
        {
            int start = ComputeWindowStartB(Size, Mode, group.Length);
            CountDistinctWindow(new WindowContext<decimal>(Token, Size, Column, FSharpOption<int[]>.Some(group), start, Results));
            return null;
        }
    }

    /// <summary>
    /// Closure form of LastCellOrNothing over one deque. It holds the deque by reference, so each
    /// call sees the kernel's current window contents.
    /// </summary>
    [Serializable]
    internal sealed class LastCellProvider : FSharpFunc<Unit, Cell>
    {
        public LinkedList<int> Items;
        public Field Column;
        public CancellationToken Token;
        public FSharpFunc<int, int> IndexMap;
        [DebuggerNonUserCode]
        internal LastCellProvider(LinkedList<int> items, Field column, CancellationToken token, FSharpFunc<int, int> indexMap)
        {
            Items = items;
            Column = column;
            Token = token;
            IndexMap = indexMap;
        }
        public override Cell Invoke(Unit unit)
        {
            if (Items.Count > 0)
            {
                int index = IndexMap.Invoke(Items.First.Value);
                Token.ThrowIfCancellationRequested();
                return Column[index];
            }
            return Cell.Nothing;
        }
    }

    /// <summary>
    /// Same window-start rule as WindowStartMap, used by BuildMappedField.
    /// </summary>
    [Serializable]
    internal sealed class WindowStartMapTwo : FSharpFunc<int, int>
    {
        public int Length;
        public SlidingAggregationOffset Mode;
        [DebuggerNonUserCode]
        internal WindowStartMapTwo(int length, SlidingAggregationOffset mode)
        {
            Length = length;
            Mode = mode;
        }
        public override int Invoke(int count)
        {
            switch (Mode)
            {
                case SlidingAggregationOffset.WindowStart:
                    return 0;
                default:
                    if (count <= Length)
                    {
                        return count - 1;
                    }
                    return Length - 1;
            }
        }
    }

    /// <summary>
    /// Ungrouped position-to-row map for WindowAverage.
    /// </summary>
    [Serializable]
    internal sealed class IdentityIndexFour : FSharpFunc<int, int>
    {
        [DebuggerNonUserCode]
        internal IdentityIndexFour() { }
        internal static readonly IdentityIndexFour Instance = new IdentityIndexFour();
        public override int Invoke(int index)
        {
            return index;
        }
    }

    /// <summary>
    /// Ungrouped position-to-row map for TrackWindowMax.
    /// </summary>
    [Serializable]
    internal sealed class IdentityIndexFive : FSharpFunc<int, int>
    {
        [DebuggerNonUserCode]
        internal IdentityIndexFive() { }
        internal static readonly IdentityIndexFive Instance = new IdentityIndexFive();
        public override int Invoke(int index)
        {
            return index;
        }
    }

    /// <summary>
    /// Per-group task for BuildMappedField, behaving like FieldGroupAction: base index from the
    /// group length, then Consumer on the group's context.
    /// </summary>
    [Serializable]
    internal sealed class MappedGroupAction<T0> : FSharpFunc<int[], Unit>
        where T0 : struct
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<T0, decimal> Convert;
        public FSharpFunc<WindowContext<T0>, Unit> Consumer;
        public CancellationToken Token;
        public int Size;
        public Field Column;
        public T0?[] Results;
        public FSharpFunc<int, int> IndexMap;
        [DebuggerNonUserCode]
        internal MappedGroupAction(FSharpFunc<T0, decimal> convert, FSharpFunc<WindowContext<T0>, Unit> consumer, CancellationToken token, int size, Field column, T0?[] results, FSharpFunc<int, int> indexMap)
        {
            Convert = convert;
            Consumer = consumer;
            Token = token;
            Size = size;
            Column = column;
            Results = results;
            IndexMap = indexMap;
        }
        public override Unit Invoke(int[] group)
        {
            int start = IndexMap.Invoke(group.Length);
            WindowContext<T0> context = new WindowContext<T0>(Token, Size, Column, FSharpOption<int[]>.Some(group), start, Results);
            return Consumer.Invoke(context);
        }
    }

    /// <summary>
    /// Ungrouped identity map for SumWindowWithCount, going through Operators.Identity.
    /// </summary>
    [Serializable]
    internal sealed class IdentityOperatorIndexTwo : FSharpFunc<int, int>
    {
        [DebuggerNonUserCode]
        internal IdentityOperatorIndexTwo() { }
        internal static readonly IdentityOperatorIndexTwo Instance = new IdentityOperatorIndexTwo();
        public override int Invoke(int index)
        {
            return Operators.Identity<int>(index);
        }
    }

    /// <summary>
    /// Group position-to-row lookup used by WindowAverage.
    /// </summary>
    [Serializable]
    internal sealed class RefIndexMapSix : FSharpFunc<int, int>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<int[]> Source;
        [DebuggerNonUserCode]
        internal RefIndexMapSix(FSharpRef<int[]> source)
        {
            Source = source;
        }
        public override int Invoke(int index)
        {
            return Source.contents[index];
        }
    }

    /// <summary>
    /// Per-group task for Max: computes the group's base index and runs TrackWindowMax over it.
    /// </summary>
    [Serializable]
    internal sealed class MaxGroupAction : FSharpFunc<int[], Unit>
    {
        public CancellationToken Token;
        public int Size;
        public Field Column;
        public SlidingAggregationOffset Mode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public decimal?[] Results;
        [DebuggerNonUserCode]
        internal MaxGroupAction(CancellationToken token, int size, Field column, SlidingAggregationOffset mode, decimal?[] results)
        {
            Token = token;
            Size = size;
            Column = column;
            Mode = mode;
            Results = results;
        }
        public override Unit Invoke(int[] group)
        {
            int start = ComputeWindowStartC(Size, Mode, group.Length);
            TrackWindowMax(new WindowContext<decimal>(Token, Size, Column, FSharpOption<int[]>.Some(group), start, Results));
            return null;
        }
    }

    /// <summary>
    /// Group position-to-row lookup used by the int distinct-count kernel.
    /// </summary>
    [Serializable]
    internal sealed class RefIndexMapSeven : FSharpFunc<int, int>
    {
        public FSharpRef<int[]> Source;
        [DebuggerNonUserCode]
        internal RefIndexMapSeven(FSharpRef<int[]> source)
        {
            Source = source;
        }
        public override int Invoke(int index)
        {
            return Source.contents[index];
        }
    }

    /// <summary>
    /// Per-group task for CountDistinct: writes whole counts into the shared int buffer, which
    /// BuildAggregatedField converts to decimals afterwards.
    /// </summary>
    [Serializable]
    internal sealed class DistinctCountGroupAction : FSharpFunc<int[], Unit>
    {
        public CancellationToken Token;
        public int Size;
        public Field Column;
        public SlidingAggregationOffset Mode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int?[] Results;
        [DebuggerNonUserCode]
        internal DistinctCountGroupAction(CancellationToken token, int size, Field column, SlidingAggregationOffset mode, int?[] results)
        {
            Token = token;
            Size = size;
            Column = column;
            Mode = mode;
            Results = results;
        }
        public override Unit Invoke(int[] group)
        {
            int start = ComputeWindowStartF(Size, Mode, group.Length);
            CountDistinctWindow(new WindowContext<int>(Token, Size, Column, FSharpOption<int[]>.Some(group), start, Results));
            return null;
        }
    }
}
