/*
 * Builds F# closure objects that either find, for a span of rows, which target indices each row
 * matches, or rebuild a Field's compressed column through such a row map. The finders
 * (RowHashMatchRanges through a MatcherKey, RangeMatchFinder through sorted cell intervals) emit
 * (row, index) pairs and use -1 when a row has no match. The remappers (FieldRemapper,
 * IntervalMergeRemapper) read the vocabulary index at each mapped position out of a packed bit
 * array and repack the indices into a new CompressedColumn that keeps the source vocabulary.
 * Constant columns are first turned into a bit array by ConstantVocabularyBits. The async wrappers
 * map every field in parallel and hand the finished array back through an async that completes at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;

internal static partial class CompressionFunctions
{
    /// <summary>
    /// Returns a curried (start, end, context) function; because the object derives from
    /// OptimizedClosures, F# callers that pass all three arguments together invoke it without
    /// building intermediate closures.
    /// </summary>
    internal static FSharpFunc<int, FSharpFunc<int, FSharpFunc<T, List<ValueTuple<int, int>>>>>
    CreateRowRangeFinder<T>(CancellationToken token, MatcherKey matcher)
    {
        return new CompressionFunctions.RowHashMatchRanges<T>(token, matcher);
    }

    /// <summary>
    /// length must be greater than every target index stored in ranges, because RangeMatchFinder
    /// uses it to size its per-row flag array.
    /// </summary>
    internal static FSharpFunc<int, FSharpFunc<int, FSharpFunc<T, List<ValueTuple<int, int>>>>>
    CreateFieldRemapper<T>(int length, CancellationToken token, Field cells, ValueTuple<Cell, Cell, int>[] ranges)
    {
        return new CompressionFunctions.RangeMatchFinder<T>(length, token, cells, ranges);
    }

    /// <summary>
    /// Gives a constant column a bit array so the remappers can decode it like a CompressedColumn.
    /// A two-entry vocabulary whose first cell has tag 1 gives a vector built with value 1, the
    /// second entry. A one-entry vocabulary with tag 1 gives a vector built with value 0. Any other
    /// shape, including a two-entry vocabulary whose first tag is not 1, ends in Helper.systemfail.
    /// </summary>
    internal static CompressedBitArray
    ConstantVocabularyBits(ConstantColumn column)
    {
        Cell[] vocabulary = column.GetVocabulary();
        IntCompressor compressor;
        CompressionResult compression;
        if (vocabulary != null && vocabulary.Length == 2)
        {
            if (vocabulary[0].Tag == 1)
            {
                compressor = ColumnVectorBuilder.create(column.Length, 1);
                compression = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
                return CompressedBitArray.create(compression.Data, compression.BitWidth, compression.Count);
            }
        }
        else if (vocabulary != null && vocabulary.Length == 1 && vocabulary[0].Tag == 1)
        {
            compressor = ColumnVectorBuilder.create(column.Length, 0);
            compression = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            return CompressedBitArray.create(compression.Data, compression.BitWidth, compression.Count);
        }
        return Helper.systemfail<CompressedBitArray>(StringLookup.LookupString(-1667722829));
    }

    /// <summary>
    /// Reads the packed element at interval.Item1. A negative index becomes a huge ulong after the
    /// cast, so it fails the count check and throws IndexOutOfRangeException rather than reading
    /// outside the array.
    /// </summary>
    internal static int
    DecodeIntervalValue<T>(CancellationToken token, CompressedBitArray bits, ValueTuple<int, T> interval)
    {
        int index = interval.Item1;
        token.ThrowIfCancellationRequested();
        ulong position = (ulong)index;
        if (position >= bits.CountUL)
            throw new IndexOutOfRangeException();
        // The product is taken in ulong so large row counts times the bit width cannot overflow an
        // int.
        ulong bitPosition = position * bits.BitWidthUL;
        int offset = (int)(bitPosition & 63UL);
        int word = (int)(bitPosition >> 6);
        ulong[] data = bits.Array;
        ulong mask = bits.Mask;
        int width = bits.BitWidth;
        int available = 64 - offset;
        ulong value;
        // Handles an element that straddles two words. Example with width 5 and index 12:
        // bitPosition 60, offset 60, word 0, available 4. The low 4 bits come from data[0] >> 60,
        // the next 1 bit from data[1] & 1, and value = low | (high << 4). With index 13 instead,
        // bitPosition 65 gives offset 1 in word 1, and the else branch masks (data[1] >> 1).
        if (width > available)
        {
            ulong lowPart = data[word] >> offset;
            ulong highPart = data[word + 1] & ((1UL << (width - available)) - 1UL);
            // lowPart needs no mask: shifting right by offset leaves exactly the available high
            // bits of the word.
            value = lowPart | (highPart << available);
        }
        else
            value = (data[word] >> offset) & mask;
        return (int)value;
    }

    internal static FSharpFunc<Field, Field>
    CreateIntervalRemapper<T>(CancellationToken token, ValueTuple<int, T>[] intervals)
    {
        return new CompressionFunctions.FieldRemapper<T>(token, intervals);
    }

    /// <summary>
    /// Same decoding as DecodeIntervalValue but keyed on Item2. A negative index, the -1 that the
    /// finders emit for an unmatched row, returns 0 and sets hasNothing. A decoded index of 0 also
    /// sets the flag, so vocabulary index 0 is counted the same way as a missing row.
    /// </summary>
    internal static int
    DecodeRangeValue<T>(CancellationToken token, CompressedBitArray bits, FSharpRef<bool> hasNothing, ValueTuple<T, int> range)
    {
        int index = range.Item2;
        token.ThrowIfCancellationRequested();
        if (index < 0)
        {
            hasNothing.contents = true;
            return 0;
        }
        ulong position = (ulong)index;
        if (position >= bits.CountUL)
            throw new IndexOutOfRangeException();
        ulong bitPosition = position * bits.BitWidthUL;
        int offset = (int)(bitPosition & 63UL);
        int word = (int)(bitPosition >> 6);
        ulong[] data = bits.Array;
        ulong mask = bits.Mask;
        int width = bits.BitWidth;
        int available = 64 - offset;
        ulong value;
        if (width > available)
        {
            ulong lowPart = data[word] >> offset;
            ulong highPart = data[word + 1] & ((1UL << (width - available)) - 1UL);
            value = lowPart | (highPart << available);
        }
        else
            value = (data[word] >> offset) & mask;
        int result = (int)value;
        if (result == 0)
            hasNothing.contents = true;
        return result;
    }

    internal static FSharpFunc<Field, Field>
    CreateMergeRemapper<T>(IntervalMergeAction merger, CancellationToken token, ValueTuple<T, int>[] ranges)
    {
        return new CompressionFunctions.IntervalMergeRemapper<T>(merger, token, ranges);
    }

    /// <summary>
    /// Rebuilds a field's column so that output row i holds the vocabulary index of source row
    /// Intervals[i].Item1. The output length is therefore Intervals.Length, and the row order
    /// follows the intervals. Item2 is never read.
    /// </summary>
    [Serializable]
    internal sealed class FieldRemapper<T> : FSharpFunc<Field, Field>
    {
        public CancellationToken Token;
        public ValueTuple<int, T>[] Intervals;

        internal FieldRemapper(CancellationToken token, ValueTuple<int, T>[] intervals) : base()
        {
            this.Token = token;
            this.Intervals = intervals;
        }

        public override Field
        Invoke(Field field)
        {
            Cell[] vocabulary = field.Column.GetVocabulary();
            ColumnBase column = field.Column;
            Tuple<bool, CompressedBitArray, bool> source;
            // The tuple holds (vocabulary is exact, packed vector, has nothing). Constant columns
            // are always treated as exact.
            if (column is CompressedColumn compressed)
                source = new Tuple<bool, CompressedBitArray, bool>(compressed.IsVocabularyExact, compressed.Vector, compressed.HasNothing);
            else if (column is ConstantColumn constant)
                source = new Tuple<bool, CompressedBitArray, bool>(true, CompressionFunctions.ConstantVocabularyBits(constant), constant.HasNothing);
            else
                source = Helper.systemfail<Tuple<bool, CompressedBitArray, bool>>(StringLookup.LookupString(-1667723164));
            CompressedBitArray vector = source.Item2;
            bool isExact = source.Item1;
            bool hasNothing = source.Item3;
            // For an empty vocabulary this is -1.
            int maxValue = vocabulary.Length - 1;
            IntCompressor compressor;
            CompressedBitArray result;
            // With an exact vocabulary the compressor is sized from the full vocabulary range.
            // Otherwise the largest index actually copied is tracked and passed to
            // compactBuilderAndConvertToBitArray instead.
            if (isExact)
            {
                compressor = new IntCompressor(this.Intervals.Length, maxValue);
                for (int i = 0; i < this.Intervals.Length; i++)
                    compressor.Add(CompressionFunctions.DecodeIntervalValue<T>(this.Token, vector, this.Intervals[i]));
                CompressionResult compression = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
                result = CompressedBitArray.create(compression.Data, compression.BitWidth, compression.Count);
            }
            else
            {
                compressor = new IntCompressor(this.Intervals.Length, maxValue);
                int max = 0;
                for (int i = 0; i < this.Intervals.Length; i++)
                {
                    int value = CompressionFunctions.DecodeIntervalValue<T>(this.Token, vector, this.Intervals[i]);
                    compressor.Add(value);
                    if (value > max)
                        max = value;
                }
                result = ColumnVector.compactBuilderAndConvertToBitArray(max, compressor);
            }
            // The new column reuses the original vocabulary array and carries over the source's
            // exactness and has-nothing flags unchanged.
            return new Field(field, new CompressedColumn(vocabulary, result, hasNothing, isExact));
        }
    }

    /// <summary>
    /// Async body that completes immediately with fields computed before the async was created; it
    /// does no work when the async runs.
    /// </summary>
    [Serializable]
    internal sealed class FieldsAsyncFromMerge : FSharpFunc<AsyncActivation<Field[]>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Field[] Fields;

        internal FieldsAsyncFromMerge(Field[] fields) : base()
        {
            this.Fields = fields;
        }

        public override AsyncReturn
        Invoke(AsyncActivation<Field[]> activation)
        {
            return AsyncActivation<Field[]>.Success(activation, this.Fields);
        }
    }

    [Serializable]
    internal partial struct MatcherKey :
                             IEquatable<MatcherKey>,
                             IStructuralEquatable, ITwoRowsMapPredicate
    {
        /// <summary>
        /// Pairs a row-hash matcher with the field triple it reads from. Equality and hashing
        /// combine both parts, so keys with equal matchers over different sources stay distinct.
        /// </summary>
        internal RowHashMatcherGeneric Matcher;
        internal FieldTriple Source;

        public MatcherKey(RowHashMatcherGeneric matcher, FieldTriple source)
        {
            this.Matcher = matcher;
            this.Source = source;
        }

        public int
        GetHashCode(IEqualityComparer comparer)
        {
            int hash = 0;
            // Because hash starts at 0, the shifted terms add nothing in this first step. Source
            // is mixed in first and Matcher second, so swapping the steps would change every hash
            // value.
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FieldTriple>(comparer, this.Source) + ((hash << 6) + (hash >> 2)));
            RowHashMatcherGeneric matcher = this.Matcher;
            hash = -1640531527 + (matcher.GetHashCode(comparer) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int
        GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool
        Equals(object obj, IEqualityComparer comparer)
        {
            if (obj is MatcherKey other)
                return EqualsWithComparer(other, comparer);
            else
                return false;
        }

        /// <summary>
        /// The matcher is compared first, and the structural comparison of Source runs only when
        /// the matchers are equal.
        /// </summary>
        public bool
        Equals(MatcherKey other)
        {
            RowHashMatcherGeneric matcher = this.Matcher;
            if (matcher.Equals(other.Matcher))
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FieldTriple>(this.Source, other.Source);
            else
                return false;
        }

        public override bool
        Equals(object obj)
        {
            if (obj is MatcherKey other)
                return Equals(other);
            else
                return false;
        }
    }

    /// <summary>
    /// For each row it collects the target indices of every [start, end) cell range containing the
    /// row's cell. The binary search requires Ranges to be sorted ascending by start (Item1).
    /// </summary>
    [Serializable]
    internal sealed class RangeMatchFinder<T> : OptimizedClosures.FSharpFunc<int, int, T, List<ValueTuple<int, int>>>
    {
        public int Length;
        public CancellationToken Token;
        public Field Cells;
        public ValueTuple<Cell, Cell, int>[] Ranges;

        internal RangeMatchFinder(int length, CancellationToken token, Field cells, ValueTuple<Cell, Cell, int>[] ranges) : base()
        {
            this.Length = length;
            this.Token = token;
            this.Cells = cells;
            this.Ranges = ranges;
        }

        public override List<ValueTuple<int, int>>
        Invoke(int start, int end, T context)
        {
            // Allocated once per call and reused for every row; the emit loop clears each flag it
            // reads, so the array is all false again before the next row.
            bool[] matched = ArrayModule.ZeroCreate<bool>(this.Length);
            // Capacity assumes about one pair per row; rows with several matches simply grow the
            // list. The loop stops before end, so end is exclusive.
            List<ValueTuple<int, int>> result = new List<ValueTuple<int, int>>(end - start + 1);
            for (int row = start; row < end; row++)
            {
                Cell value = this.Cells[row];
                int low = 0;
                int high = this.Ranges.Length;
                // Upper-bound search: afterwards low equals the number of ranges whose start is <=
                // the cell, so only Ranges[0..low) can contain it. Example with starts 1, 3, 6 and
                // cell 4: the result is low = 2.
                while (low < high)
                {
                    int middle = (low + high) >> 1;
                    Cell rangeStart = this.Ranges[middle].Item1;
                    if (rangeStart.CompareTo(value) <= 0)
                        low = middle + 1;
                    else
                        high = middle;
                }
                int candidateCount = low;
                int minIndex = this.Length;
                int maxIndex = -1;
                this.Token.ThrowIfCancellationRequested();
                for (int i = 0; i < candidateCount; i++)
                {
                    ValueTuple<Cell, Cell, int> range = this.Ranges[i];
                    Cell rangeEnd = range.Item2;
                    int index = range.Item3;
                    // The end bound is exclusive. Continuing the example with ranges (1,5,2) and
                    // (3,8,0), the cell 4 is below both ends, so indices 2 and 0 are flagged, with
                    // minIndex 0 and maxIndex 2.
                    if (value.CompareTo(rangeEnd) < 0)
                    {
                        matched[index] = true;
                        minIndex = Math.Min(minIndex, index);
                        maxIndex = Math.Max(maxIndex, index);
                    }
                }
                // A row with no containing range gets a single (row, -1) pair, which
                // DecodeRangeValue later turns into index 0 and the has-nothing flag.
                if (maxIndex < 0)
                    result.Add(new ValueTuple<int, int>(row, -1));
                else
                {
                    // Scanning from minIndex to maxIndex emits the matches in ascending index
                    // order: (row, 0) and then (row, 2) in the example. A target index reached
                    // from several ranges is emitted only once.
                    for (int i = minIndex; i <= maxIndex; i++)
                    {
                        if (matched[i])
                        {
                            result.Add(new ValueTuple<int, int>(row, i));
                            matched[i] = false;
                        }
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Returns the first field, in array order, whose name equals pair.Name1, or None if no field
    /// matches.
    /// </summary>
    [Serializable]
    internal sealed class Name1FieldLookup :
                             FSharpFunc<NamePair, FSharpOption<Field>>
    {
        public Field[] Fields;

        internal Name1FieldLookup(Field[] fields) : base()
        {
            this.Fields = fields;
        }

        public override FSharpOption<Field>
        Invoke(NamePair pair)
        {
            return SeqModule.TryFind<Field>(new CompressionFunctions.Name1Matcher(pair), this.Fields);
        }
    }

    /// <summary>
    /// Projects a range triple to its start cell; the shared Instance avoids allocating a closure
    /// per use.
    /// </summary>
    [Serializable]
    internal sealed class FirstCellSelector :
                             FSharpFunc<ValueTuple<Cell, Cell, int>, Cell>
    {
        internal FirstCellSelector() : base()
        {
        }

        internal static readonly FirstCellSelector Instance = new FirstCellSelector();

        public override Cell
        Invoke(ValueTuple<Cell, Cell, int> range)
        {
            return range.Item1;
        }
    }

    /// <summary>
    /// Same immediate-success async as FieldsAsyncFromMerge, used for the plain interval remap.
    /// </summary>
    [Serializable]
    internal sealed class FieldsAsyncFromRemap : FSharpFunc<AsyncActivation<Field[]>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Field[] Fields;

        internal FieldsAsyncFromRemap(Field[] fields) : base()
        {
            this.Fields = fields;
        }

        public override AsyncReturn
        Invoke(AsyncActivation<Field[]> activation)
        {
            return AsyncActivation<Field[]>.Success(activation, this.Fields);
        }
    }

    /// <summary>
    /// Returns the first field whose name equals pair.Name2, or None if no field matches.
    /// </summary>
    [Serializable]
    internal sealed class Name2FieldLookup :
                             FSharpFunc<NamePair, FSharpOption<Field>>
    {
        public Field[] Fields;

        internal Name2FieldLookup(Field[] fields) : base()
        {
            this.Fields = fields;
        }

        public override FSharpOption<Field>
        Invoke(NamePair pair)
        {
            return SeqModule.TryFind<Field>(new CompressionFunctions.Name2Matcher(pair), this.Fields);
        }
    }

    [Serializable]
    internal sealed class Name1Matcher : FSharpFunc<Field, bool>
    {
        public NamePair Pair;

        internal Name1Matcher(NamePair pair) : base()
        {
            this.Pair = pair;
        }

        public override bool
        Invoke(Field field)
        {
            // The static string.Equals is ordinal and treats two nulls as equal, so a null field
            // name matches a null Name1.
            return string.Equals(field.Name, this.Pair.Name1);
        }
    }

    [Serializable]
    internal sealed class Name2Matcher : FSharpFunc<Field, bool>
    {
        public NamePair Pair;

        internal Name2Matcher(NamePair pair) : base()
        {
            this.Pair = pair;
        }

        public override bool
        Invoke(Field field)
        {
            // Ordinal comparison against Name2, with the same null handling as Name1Matcher.
            return string.Equals(field.Name, this.Pair.Name2);
        }
    }

    /// <summary>
    /// Remaps every field through IntervalMergeRemapper when invoked. The parallel map runs inside
    /// Invoke, so the work happens when the function is called, not when the returned async is
    /// started.
    /// </summary>
    [Serializable]
    internal sealed class IntervalMergeAsync :
                             FSharpFunc<Unit, FSharpAsync<Field[]>>
    {
        public IntervalMergeAction Merger;
        public CancellationToken Token;
        public Field[] Fields;
        public ValueTuple<int, int>[] Intervals;

        internal IntervalMergeAsync(IntervalMergeAction merger, CancellationToken token, Field[] fields, ValueTuple<int, int>[] intervals) : base()
        {
            this.Merger = merger;
            this.Token = token;
            this.Fields = fields;
            this.Intervals = intervals;
        }

        public override FSharpAsync<Field[]>
        Invoke(Unit unit)
        {
            Field[] fields = ArrayModule.Parallel.Map<Field, Field>(CompressionFunctions.CreateMergeRemapper<int>(this.Merger, this.Token, this.Intervals), this.Fields);
            return AsyncPrimitives.MakeAsync<Field[]>(new CompressionFunctions.FieldsAsyncFromMerge(fields));
        }
    }

    /// <summary>
    /// Like FieldRemapper, but it reads the source row from Item2 and accepts -1 as a missing row.
    /// The result is always marked non-exact, and the new field is passed through
    /// Merger.InvolvedField before it is returned.
    /// </summary>
    [Serializable]
    internal sealed class IntervalMergeRemapper<T> : FSharpFunc<Field, Field>
    {
        public IntervalMergeAction Merger;
        public CancellationToken Token;
        public ValueTuple<T, int>[] Ranges;

        internal IntervalMergeRemapper(IntervalMergeAction merger, CancellationToken token, ValueTuple<T, int>[] ranges) : base()
        {
            this.Merger = merger;
            this.Token = token;
            this.Ranges = ranges;
        }

        public override Field
        Invoke(Field field)
        {
            Cell[] vocabulary = field.Column.GetVocabulary();
            ColumnBase column = field.Column;
            CompressedBitArray vector;
            if (column is CompressedColumn compressed)
                vector = compressed.Vector;
            else if (column is ConstantColumn constant)
                vector = CompressionFunctions.ConstantVocabularyBits(constant);
            else
                vector = Helper.systemfail<CompressedBitArray>(StringLookup.LookupString(-1667723164));
            // A ref cell, so that DecodeRangeValue can set it from any element. The flag starts
            // false rather than copying the source column's flag, and it becomes true only if some
            // decoded row is missing or decodes to index 0.
            FSharpRef<bool> hasNothing = new FSharpRef<bool>(false);
            int maxValue = vocabulary.Length - 1;
            IntCompressor compressor = new IntCompressor(this.Ranges.Length, maxValue);
            int max = 0;
            for (int i = 0; i < this.Ranges.Length; i++)
            {
                int value = CompressionFunctions.DecodeRangeValue<T>(this.Token, vector, hasNothing, this.Ranges[i]);
                compressor.Add(value);
                if (value > max)
                    max = value;
            }
            // The packed width is derived from the largest decoded index, not from the vocabulary
            // size.
            CompressedBitArray result = ColumnVector.compactBuilderAndConvertToBitArray(max, compressor);
            return this.Merger.InvolvedField(new Field(field, new CompressedColumn(vocabulary, result, hasNothing.contents, false)));
        }
    }

    /// <summary>
    /// Emits (row, target) for every target row that the matcher reports for each row in [start,
    /// end), or (row, -1) when it reports none.
    /// </summary>
    [Serializable]
    internal sealed class RowHashMatchRanges<T> :
                             OptimizedClosures.FSharpFunc<int, int, T, List<ValueTuple<int, int>>>
    {
        public CancellationToken Token;
        public MatcherKey Matcher;

        internal RowHashMatchRanges(CancellationToken token, MatcherKey matcher) : base()
        {
            this.Token = token;
            this.Matcher = matcher;
        }

        public override List<ValueTuple<int, int>>
        Invoke(int start, int end, T context)
        {
            List<ValueTuple<int, int>> result = new List<ValueTuple<int, int>>(end - start + 1);
            // A 256-slot buffer shared by all rows of this call. It is passed by ref, so
            // FindMatchingRows can replace it, and only the first count entries returned for a row
            // are read.
            int[] matches = ArrayModule.ZeroCreate<int>(256);
            for (int row = start; row < end; row++)
            {
                this.Token.ThrowIfCancellationRequested();
                CompressionFunctions.MatcherKey matcher = this.Matcher;
                int count = matcher.FindMatchingRows(row, ref matches);
                if (count == 0)
                    result.Add(new ValueTuple<int, int>(row, -1));
                else
                {
                    for (int i = 0; i < count; i++)
                        result.Add(new ValueTuple<int, int>(row, matches[i]));
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Interval-remap counterpart of IntervalMergeAsync: each field is remapped in parallel during
    /// Invoke, and the finished array is wrapped in an async that completes immediately.
    /// </summary>
    [Serializable]
    internal sealed class RangeRemapAsync :
                             FSharpFunc<Unit, FSharpAsync<Field[]>>
    {
        public Field[] Fields;
        public CancellationToken Token;
        public ValueTuple<int, int>[] Ranges;

        internal RangeRemapAsync(Field[] fields, CancellationToken token, ValueTuple<int, int>[] ranges) : base()
        {
            this.Fields = fields;
            this.Token = token;
            this.Ranges = ranges;
        }

        public override FSharpAsync<Field[]>
        Invoke(Unit unit)
        {
            Field[] fields = ArrayModule.Parallel.Map<Field, Field>(CompressionFunctions.CreateIntervalRemapper<int>(this.Token, this.Ranges), this.Fields);
            return AsyncPrimitives.MakeAsync<Field[]>(new CompressionFunctions.FieldsAsyncFromRemap(fields));
        }
    }

    /// <summary>
    /// Returns true only when the start cell is strictly less than the end cell under F# generic
    /// comparison, that is, for non-empty half-open ranges.
    /// </summary>
    [Serializable]
    internal sealed class CellLessThan :
                             FSharpFunc<ValueTuple<Cell, Cell, int>, bool>
    {
        internal CellLessThan() : base()
        {
        }

        internal static readonly CellLessThan Instance = new CellLessThan();

        public override bool
        Invoke(ValueTuple<Cell, Cell, int> range)
        {
            return LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<Cell>(range.Item1, range.Item2);
        }
    }

    /// <summary>
    /// Plain holder of three fields; it is the Source part of a MatcherKey.
    /// </summary>
    [Serializable]
    [AllowNullLiteral]
    internal sealed class FieldTriple
    {
        internal Field First;
        internal Field Second;
        internal Field Third;
    }
}
