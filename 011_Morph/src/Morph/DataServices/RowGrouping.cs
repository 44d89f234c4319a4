/*
 * Groups row indices of a table stored as bit-packed compressed columns so that each group holds
 * rows whose values agree in every column. groupColumns is the entry point: with no columns it
 * returns every row as one group, with one column it buckets rows by value through groupOneColumn,
 * and with more it hashes each row through getHashGroups. When the summed bit widths of the
 * columns fit in 64 bits, the hash map is turned straight into groups; otherwise rows sharing a
 * hash are split into exact groups in parallel through hashGroupsToEqualityGroups, GroupMapper and
 * BuildEqualityGroups. Every value read repeats the same inline bit extraction, and a
 * CancellationToken is checked inside the loops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux.Containers;
using Morph.DataServices.Aux.Utils;
using Morph.FSContracts;

namespace Morph.DataServices
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class RowGrouping
    {
        /// <summary>
        /// Returns true when the rows identified by left and right hold the same value in every
        /// column; each side is converted to a ulong row index through ExplicitDynamic once per
        /// column, and an empty columns array yields true because the loop never runs.
        /// </summary>
        internal static bool AreColumnValuesEqual<TLeft, TRight>(CompressedColumn[] columns, TLeft left, TRight right)
        {
            int i = 0;
            while (i < columns.Length)
            {
                CompressedBitArray vector = columns[i].Vector;
                ulong index = LanguagePrimitives.ExplicitDynamic<TLeft, ulong>(left);
                // A row index at or past the vector's element count throws
                // IndexOutOfRangeException before any word is read.
                if (index >= vector.CountUL)
                {
                    throw new IndexOutOfRangeException();
                }
                // Values are packed back to back, BitWidth bits each, in 64-bit words: a value
                // starts at bit index * BitWidth, whose low six bits give the offset inside a word
                // and whose remaining bits give the word. For BitWidth 5, index 13 starts at bit
                // 65, so word 1, offset 1.
                ulong bitPosition = index * vector.BitWidthUL;
                int bitOffset = (int)(bitPosition & 63ul);
                int wordIndex = (int)(bitPosition >> 6);
                ulong[] words = vector.Array;
                ulong mask = vector.Mask;
                int bitWidth = vector.BitWidth;
                int bitsLeft = 64 - bitOffset;
                ulong leftValue;
                // A value that runs past the end of its word is split: bitsLeft bits come from the
                // top of this word and the other bitWidth - bitsLeft bits from the bottom of the
                // next. For BitWidth 5 and index 12, bit 60 leaves 4 bits in word 0 and takes 1
                // bit from word 1, joined as low | high << 4.
                if (bitWidth > bitsLeft)
                {
                    ulong low = words[wordIndex] >> bitOffset;
                    ulong high = words[wordIndex + 1] & (1ul << (bitWidth - bitsLeft)) - 1ul;
                    leftValue = low | high << bitsLeft;
                }
                else
                {
                    // When the value fits in its word, shifting down to the offset and masking
                    // with the vector's Mask keeps just its BitWidth bits.
                    leftValue = words[wordIndex] >> bitOffset & mask;
                }

                // The right side repeats the same extraction on the same column for its own row
                // index.
                vector = columns[i].Vector;
                index = LanguagePrimitives.ExplicitDynamic<TRight, ulong>(right);
                if (index >= vector.CountUL)
                {
                    throw new IndexOutOfRangeException();
                }
                bitPosition = index * vector.BitWidthUL;
                bitOffset = (int)(bitPosition & 63ul);
                wordIndex = (int)(bitPosition >> 6);
                words = vector.Array;
                mask = vector.Mask;
                bitWidth = vector.BitWidth;
                bitsLeft = 64 - bitOffset;
                ulong rightValue;
                if (bitWidth > bitsLeft)
                {
                    ulong low = words[wordIndex] >> bitOffset;
                    ulong high = words[wordIndex + 1] & (1ul << (bitWidth - bitsLeft)) - 1ul;
                    rightValue = low | high << bitsLeft;
                }
                else
                {
                    rightValue = words[wordIndex] >> bitOffset & mask;
                }

                // Values are compared after a cast to int, so only their low 32 bits take part;
                // the first mismatch stops the loop and leaves i below columns.Length.
                if ((int)leftValue != (int)rightValue)
                {
                    break;
                }
                i++;
            }
            // i reaches columns.Length only when no column broke the loop.
            return i == columns.Length;
        }

        /// <summary>
        /// Same comparison as AreColumnValuesEqual, but each side's row index comes from the
        /// supplied F# function rather than a conversion; both functions are invoked again for
        /// every column compared.
        /// </summary>
        internal static bool AreProjectedValuesEqual<TLeft, TRight>(FSharpFunc<TLeft, ulong> leftIndex, FSharpFunc<TRight, ulong> rightIndex, CompressedColumn[] columns, TLeft left, TRight right)
        {
            int i = 0;
            while (i < columns.Length)
            {
                CompressedBitArray vector = columns[i].Vector;
                ulong index = leftIndex.Invoke(left);
                if (index >= vector.CountUL)
                {
                    throw new IndexOutOfRangeException();
                }
                ulong bitPosition = index * vector.BitWidthUL;
                int bitOffset = (int)(bitPosition & 63ul);
                int wordIndex = (int)(bitPosition >> 6);
                ulong[] words = vector.Array;
                ulong mask = vector.Mask;
                int bitWidth = vector.BitWidth;
                int bitsLeft = 64 - bitOffset;
                ulong leftValue;
                if (bitWidth > bitsLeft)
                {
                    ulong low = words[wordIndex] >> bitOffset;
                    ulong high = words[wordIndex + 1] & (1ul << (bitWidth - bitsLeft)) - 1ul;
                    leftValue = low | high << bitsLeft;
                }
                else
                {
                    leftValue = words[wordIndex] >> bitOffset & mask;
                }

                vector = columns[i].Vector;
                index = rightIndex.Invoke(right);
                if (index >= vector.CountUL)
                {
                    throw new IndexOutOfRangeException();
                }
                bitPosition = index * vector.BitWidthUL;
                bitOffset = (int)(bitPosition & 63ul);
                wordIndex = (int)(bitPosition >> 6);
                words = vector.Array;
                mask = vector.Mask;
                bitWidth = vector.BitWidth;
                bitsLeft = 64 - bitOffset;
                ulong rightValue;
                if (bitWidth > bitsLeft)
                {
                    ulong low = words[wordIndex] >> bitOffset;
                    ulong high = words[wordIndex + 1] & (1ul << (bitWidth - bitsLeft)) - 1ul;
                    rightValue = low | high << bitsLeft;
                }
                else
                {
                    rightValue = words[wordIndex] >> bitOffset & mask;
                }

                if ((int)leftValue != (int)rightValue)
                {
                    break;
                }
                i++;
            }
            return i == columns.Length;
        }

        /// <summary>
        /// Splits rows into groups of identical column values, ordering groups by first appearance
        /// and keeping input order inside each group. rows must hold at least one entry, since
        /// rows[0] is read at once. Cost grows with rows times distinct groups, because each row is
        /// compared against every group's representative until one matches.
        /// </summary>
        internal static int[][] BuildEqualityGroups(CompressedColumn[] columns, CancellationToken token, int[] rows, Unit unit)
        {
            CompressedBitArray vector;
            ulong index;
            ulong bitPosition;
            int bitOffset;
            int wordIndex;
            ulong[] words;
            ulong mask;
            int bitWidth;
            int bitsLeft;

            // Phase one walks forward while rows match rows[0]; firstDifferent stays -1 if every
            // row matches, and otherwise becomes the position of the first mismatch.
            int firstDifferent = -1;
            int position = 1;
            int firstRow = rows[0];
            while (firstDifferent == -1 && position < rows.Length)
            {
                int row = rows[position];
                // In this phase cancellation is checked once per row.
                token.ThrowIfCancellationRequested();
                int col = 0;
                while (col < columns.Length)
                {
                    vector = columns[col].Vector;
                    index = (ulong)firstRow;
                    if (index >= vector.CountUL)
                    {
                        throw new IndexOutOfRangeException();
                    }
                    bitPosition = index * vector.BitWidthUL;
                    bitOffset = (int)(bitPosition & 63ul);
                    wordIndex = (int)(bitPosition >> 6);
                    words = vector.Array;
                    mask = vector.Mask;
                    bitWidth = vector.BitWidth;
                    bitsLeft = 64 - bitOffset;
                    ulong firstValue;
                    if (bitWidth > bitsLeft)
                    {
                        ulong low = words[wordIndex] >> bitOffset;
                        ulong high = words[wordIndex + 1] & (1ul << (bitWidth - bitsLeft)) - 1ul;
                        firstValue = low | high << bitsLeft;
                    }
                    else
                    {
                        firstValue = words[wordIndex] >> bitOffset & mask;
                    }

                    vector = columns[col].Vector;
                    index = (ulong)row;
                    if (index >= vector.CountUL)
                    {
                        throw new IndexOutOfRangeException();
                    }
                    bitPosition = index * vector.BitWidthUL;
                    bitOffset = (int)(bitPosition & 63ul);
                    wordIndex = (int)(bitPosition >> 6);
                    words = vector.Array;
                    mask = vector.Mask;
                    bitWidth = vector.BitWidth;
                    bitsLeft = 64 - bitOffset;
                    ulong rowValue;
                    if (bitWidth > bitsLeft)
                    {
                        ulong low = words[wordIndex] >> bitOffset;
                        ulong high = words[wordIndex + 1] & (1ul << (bitWidth - bitsLeft)) - 1ul;
                        rowValue = low | high << bitsLeft;
                    }
                    else
                    {
                        rowValue = words[wordIndex] >> bitOffset & mask;
                    }

                    if ((int)firstValue != (int)rowValue)
                    {
                        break;
                    }
                    col++;
                }
                // col equals columns.Length only when all columns matched, so the row joins the
                // leading run.
                if (col == columns.Length)
                {
                    position++;
                }
                else
                {
                    firstDifferent = position;
                }
            }

            // All rows share rows[0]'s values, so the input array itself is returned as the only
            // group, without copying.
            if (firstDifferent == -1)
            {
                return new int[][] { rows };
            }

            // groupOfRow is indexed by position in rows, not by row id. Being zero-filled, it
            // already puts the leading run, positions 0 to firstDifferent - 1, in group 0; only
            // the first mismatch needs setting to group 1.
            int[] groupOfRow = ArrayModule.ZeroCreate<int>(rows.Length);
            groupOfRow[firstDifferent] = 1;
            // Each entry holds a group's representative row, whose values every member shares, and
            // its member count. For rows [4, 8, 2] where 4 and 8 match and 2 differs,
            // firstDifferent is 2 and the list starts as (4, 2) and (2, 1).
            List<(int, int)> groups = new List<(int, int)>();
            groups.Add((firstRow, firstDifferent));
            groups.Add((rows[firstDifferent], 1));
            // Phase two compares each later row with the representatives in creation order and
            // puts it in the first group that matches; a row matching none starts a new group
            // numbered groups.Count.
            for (int j = firstDifferent + 1; j < rows.Length; j++)
            {
                int row = rows[j];
                int groupIndex = 0;
                bool found = false;
                while (groupIndex < groups.Count && !found)
                {
                    var (representative, count) = groups[groupIndex];
                    int col = 0;
                    while (col < columns.Length)
                    {
                        vector = columns[col].Vector;
                        index = (ulong)row;
                        if (index >= vector.CountUL)
                        {
                            throw new IndexOutOfRangeException();
                        }
                        bitPosition = index * vector.BitWidthUL;
                        bitOffset = (int)(bitPosition & 63ul);
                        wordIndex = (int)(bitPosition >> 6);
                        words = vector.Array;
                        mask = vector.Mask;
                        bitWidth = vector.BitWidth;
                        bitsLeft = 64 - bitOffset;
                        ulong rowValue;
                        if (bitWidth > bitsLeft)
                        {
                            ulong low = words[wordIndex] >> bitOffset;
                            ulong high = words[wordIndex + 1] & (1ul << (bitWidth - bitsLeft)) - 1ul;
                            rowValue = low | high << bitsLeft;
                        }
                        else
                        {
                            rowValue = words[wordIndex] >> bitOffset & mask;
                        }

                        vector = columns[col].Vector;
                        index = (ulong)representative;
                        if (index >= vector.CountUL)
                        {
                            throw new IndexOutOfRangeException();
                        }
                        bitPosition = index * vector.BitWidthUL;
                        bitOffset = (int)(bitPosition & 63ul);
                        wordIndex = (int)(bitPosition >> 6);
                        words = vector.Array;
                        mask = vector.Mask;
                        bitWidth = vector.BitWidth;
                        bitsLeft = 64 - bitOffset;
                        ulong representativeValue;
                        if (bitWidth > bitsLeft)
                        {
                            ulong low = words[wordIndex] >> bitOffset;
                            ulong high = words[wordIndex + 1] & (1ul << (bitWidth - bitsLeft)) - 1ul;
                            representativeValue = low | high << bitsLeft;
                        }
                        else
                        {
                            representativeValue = words[wordIndex] >> bitOffset & mask;
                        }

                        if ((int)rowValue != (int)representativeValue)
                        {
                            break;
                        }
                        col++;
                    }
                    if (col == columns.Length)
                    {
                        found = true;
                        groupOfRow[j] = groupIndex;
                        // Tuples read from a List are copies, so the raised count must be written
                        // back into the slot.
                        groups[groupIndex] = (representative, count + 1);
                    }
                    else
                    {
                        groupIndex++;
                    }
                }
                if (!found)
                {
                    // In this phase cancellation is checked only when a new group is created, not
                    // on each row.
                    token.ThrowIfCancellationRequested();
                    groupOfRow[j] = groups.Count;
                    groups.Add((row, 1));
                }
            }

            // fill holds each group's next free slot, and each result array is sized exactly to
            // its group's count, so the scatter below fills every slot. Walking groupOfRow by
            // position keeps members in input order; for rows [4, 8, 2] the result is [[4, 8],
            // [2]].
            int[] fill = ArrayModule.ZeroCreate<int>(groups.Count);
            int groupCount = groups.Count;
            int[][] result = new int[groupCount][];
            for (int m = 0; m < result.Length; m++)
            {
                result[m] = ArrayModule.ZeroCreate<int>(groups[m].Item2);
            }
            for (int n = 0; n < groupOfRow.Length; n++)
            {
                int group = groupOfRow[n];
                int row = rows[n];
                int slot = fill[group];
                result[group][slot] = row;
                fill[group] = slot + 1;
            }
            return result;
        }

        /// <summary>
        /// A one-row input is returned as its own single group without any comparison; larger
        /// inputs go to BuildEqualityGroups.
        /// </summary>
        internal static int[][] GroupEqualRows(CompressedColumn[] columns, CancellationToken token, int[] rows)
        {
            if (rows.Length == 1)
            {
                return new int[][] { rows };
            }
            return BuildEqualityGroups(columns, token, rows, null);
        }

        /// <summary>
        /// Hashes a row by walking the columns from last to first, doubling the running hash and
        /// adding the column's value plus 631 times the column number. For two columns holding 5
        /// and 3, column 1 gives 3 + 631 = 634, then column 0 gives 2 * 634 + 5 = 1273. Different
        /// rows can share a hash, so equal hashes do not prove equal values.
        /// </summary>
        internal static ulong ComputeValueHash<TRow>(TRow row, CompressedColumn[] columns)
        {
            int col = columns.Length - 1;
            ulong hash = 0uL;
            for (; col >= 0; col--)
            {
                ulong shifted = hash << 1;
                CompressedBitArray vector = columns[col].Vector;
                // The row is converted to a ulong index through ExplicitDynamic inside the loop,
                // once per column.
                ulong index = LanguagePrimitives.ExplicitDynamic<TRow, ulong>(row);
                if (index >= vector.CountUL)
                {
                    throw new IndexOutOfRangeException();
                }
                ulong bitPosition = index * vector.BitWidthUL;
                int bitOffset = (int)(bitPosition & 63uL);
                int wordIndex = (int)(bitPosition >> 6);
                ulong[] words = vector.Array;
                ulong mask = vector.Mask;
                int bitWidth = vector.BitWidth;
                int bitsLeft = 64 - bitOffset;
                ulong value;
                if (bitWidth > bitsLeft)
                {
                    ulong low = words[wordIndex] >> bitOffset;
                    ulong high = words[wordIndex + 1] & (1uL << (bitWidth - bitsLeft)) - 1uL;
                    value = low | high << bitsLeft;
                }
                else
                {
                    value = words[wordIndex] >> bitOffset & mask;
                }
                // The value is cast to int before widening to ulong, so a value with bit 31 set
                // would be sign-extended into the high bits.
                hash = shifted + (ulong)(int)value + 631uL * (ulong)col;
            }
            return hash;
        }

        /// <summary>
        /// Same hash as ComputeValueHash, with the row index taken from rowIndex, which is invoked
        /// once per column.
        /// </summary>
        internal static ulong ComputeProjectedHash<TRow>(FSharpFunc<TRow, ulong> rowIndex, TRow row, CompressedColumn[] columns)
        {
            int col = columns.Length - 1;
            ulong hash = 0uL;
            for (; col >= 0; col--)
            {
                ulong shifted = hash << 1;
                CompressedBitArray vector = columns[col].Vector;
                ulong index = rowIndex.Invoke(row);
                if (index >= vector.CountUL)
                {
                    throw new IndexOutOfRangeException();
                }
                ulong bitPosition = index * vector.BitWidthUL;
                int bitOffset = (int)(bitPosition & 63uL);
                int wordIndex = (int)(bitPosition >> 6);
                ulong[] words = vector.Array;
                ulong mask = vector.Mask;
                int bitWidth = vector.BitWidth;
                int bitsLeft = 64 - bitOffset;
                ulong value;
                if (bitWidth > bitsLeft)
                {
                    ulong low = words[wordIndex] >> bitOffset;
                    ulong high = words[wordIndex + 1] & (1uL << (bitWidth - bitsLeft)) - 1uL;
                    value = low | high << bitsLeft;
                }
                else
                {
                    value = words[wordIndex] >> bitOffset & mask;
                }
                hash = shifted + (ulong)(int)value + 631uL * (ulong)col;
            }
            return hash;
        }

        /// <summary>
        /// Writes row into the next free slot of groups[group] and advances that group's cursor in
        /// fill; the target array must already be sized for every row counted in the group.
        /// Cancellation is checked on each call, so every appended row is a cancellation point.
        /// </summary>
        internal static void AppendRowToGroup(CancellationToken token, int[] fill, int[][] groups, int row, int group)
        {
            token.ThrowIfCancellationRequested();
            int slot = fill[group];
            groups[group][slot] = row;
            fill[group] = slot + 1;
        }

        /// <summary>
        /// Buckets rows by one column's value in two passes: the first counts the rows holding each
        /// value and allocates an exactly sized array per count, the second reads the column again
        /// in batches and places each row into the array picked by its value. Rows land in
        /// ascending order, and a value held by no row leaves an empty array.
        /// </summary>
        public static int[][] groupOneColumn(CancellationToken token, CompressedColumn column)
        {
            CompressedBitArray vector = column.Vector;
            int b;
            int[] array = new BatchCompressedIntReader(vector.Array, vector.BitWidth, vector.Length).CountOccurrences(column.Vocabulary.Length);
            token.ThrowIfCancellationRequested();
            if (array == null) throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
            int[][] array2 = new int[array.Length][];
            for (b = 0; b < array2.Length; b++) {
                array2[b] = ArrayModule.ZeroCreate<int>(array[b]);
            }
            int[][] array3 = array2;
            token.ThrowIfCancellationRequested();
            // The counts array is cleared and reused as the per-group fill cursor for
            // AppendRowToGroup, so from here on it no longer holds counts.
            Array.Clear(array, 0, array.Length);
            vector = column.Vector;
            BatchCompressedIntReader batchCompressedIntReader = new BatchCompressedIntReader(vector.Array, vector.BitWidth, vector.Length);
            int[] buffer = batchCompressedIntReader.Buffer;
            while (batchCompressedIntReader.CanRead())
            {
                // CountRead is taken before ReadBatch, so b is the row number of buffer[0];
                // buffer[i] then serves as the group index for row b + i.
                b = batchCompressedIntReader.CountRead;
                int num = batchCompressedIntReader.ReadBatch();
                int i = 0;
                for (int num2 = num - 1; i <= num2; i++) AppendRowToGroup(token, array, array3, b + i, buffer[i]);
            }
            return array3;
        }

        /// <summary>
        /// Hashing path used when the columns' summed bit widths exceed 64: for each row 0 to
        /// rowCount - 1 it computes the same shift-and-add hash as ComputeValueHash, inlined, and
        /// passes that hash with the row number to map.GetOrAdd. Cancellation is checked once per
        /// row.
        /// </summary>
        internal static void MapRowHashes(CancellationToken token, CompressedColumn[] columns, RowGroupingMap map, int rowCount, Unit unit)
        {
            int i = 0;
            for (; i < rowCount; i++)
            {
                token.ThrowIfCancellationRequested();
                int j = i;
                int num = columns.Length - 1;
                ulong num2 = 0uL;
                for (; num >= 0; num--)
                {
                    ulong num3 = num2 << 1;
                    var vector = columns[num].Vector;
                    ulong num4 = (ulong)j;
                    if (num4 >= vector.CountUL) {
                        throw new IndexOutOfRangeException();
                    }
                    ulong num5 = num4 * vector.BitWidthUL;
                    int num6 = (int)(num5 & 63uL);
                    int num7 = (int)(num5 >> 6);
                    ulong[] array = vector.Array;
                    ulong mask = vector.Mask;
                    int bitWidth = vector.BitWidth;
                    int num8 = 64 - num6;
                    ulong num9;
                    if (bitWidth > num8) {
                        ulong num10 = (array[num7] >> num6);
                        ulong num11 = array[num7 + 1];
                        int num12 = bitWidth - num8;
                        ulong num13 = num11 & ((1uL << num12) - 1uL);
                        num9 = num10 | (num13 << num8);
                    } else {
                        num9 = ((array[num7] >> num6) & mask);
                    }
                    // Same step as in ComputeValueHash: double the running hash, add the value
                    // cast to int, and add 631 times the column number.
                    num2 = num3 + (ulong)(int)num9 + 631uL * (ulong)num;
                }
                ulong key = num2;
                map.GetOrAdd(key, i);
            }
        }

        /// <summary>
        /// Builds hash groups for two or more columns. It first estimates the bits each column
        /// needs from its vocabulary size and sums them, and the sum decides the path: at most 64
        /// keys rows through RowIdentityHashReader and returns the map as EqualityGroups, otherwise
        /// rows are keyed through MapRowHashes and returned as HashGroups, which groupColumns still
        /// splits by exact comparison.
        /// </summary>
        public static HashGroupingResult getHashGroups(CancellationToken token, CompressedColumn[] columns)
        {
            if (columns == null) throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
            int[] bitWidths = new int[columns.Length];
            for (int i = 0; i < bitWidths.Length; i++)
            {
                CompressedColumn compressedColumn = columns[i];
                int length = compressedColumn.Vocabulary.Length;
                int[] array = bitWidths;
                int num = i;
                int length2;
                // The case split keeps Math.Log away from zero, whose logarithm is negative
                // infinity; an empty vocabulary counts as 1 bit.
                switch (length)
                {
                    case 0:
                        length2 = 1;
                        break;
                    default:
                        length2 = (int)Math.Floor(Math.Log(length) / BitUtils.Log2) + 1;
                        break;
                }
                array[num] = length2;
            }
            int[] premade = bitWidths;
            int num2 = 0;
            int j = 0;
            for (; j < premade.Length; j++) {
                // checked makes an overflowing total throw OverflowException instead of wrapping.
                num2 = checked(num2 + premade[j]);
            }
            int num3 = num2;
            bool flag = num3 <= 64;
            // An empty columns array is rejected only here, after the width loop has run over
            // nothing.
            if (columns.Length == 0) throw new ArgumentException(global::Microsoft.FSharp.Core.LanguagePrimitives.ErrorStrings.InputArrayEmptyString, FormatStringSource.awh(-1288351416));
            // The column with the longest vocabulary, the first one on ties since only a strictly
            // longer one replaces it, supplies the length passed to the RowGroupingMap
            // constructor.
            CompressedColumn largest = columns[0];
            int largestLength = largest.Vocabulary.Length;
            for (int k = 1; k < columns.Length; k++)
            {
                CompressedColumn candidate = columns[k];
                int candidateLength = candidate.Vocabulary.Length;
                if (candidateLength > largestLength)
                {
                    largestLength = candidateLength;
                    largest = candidate;
                }
            }
            RowGroupingMap rowGroupingMap = new RowGroupingMap(largest.Vocabulary.Length);
            // The row count for the MapRowHashes path is taken from the first column.
            int num4 = columns[0].Length;
            if (flag)
            {
                BatchCompressedIntReader[] array3 = new BatchCompressedIntReader[columns.Length];
                for (int n = 0; n < array3.Length; n++)
                {
                    CompressedColumn compressedColumn = columns[n];
                    array3[n] = new BatchCompressedIntReader(compressedColumn.Vector.Array, compressedColumn.Vector.BitWidth, compressedColumn.Vector.Length);
                }
                BatchCompressedIntReader[] reader = array3;
                RowIdentityHashReader rowIdentityHashReader = new RowIdentityHashReader(reader);
                ulong[] hashBuffer = rowIdentityHashReader.HashBuffer;
                // num7 counts rows consumed by earlier batches, so hashBuffer[k] belongs to row
                // num7 + k of the batch just read.
                int num7 = 0;
                while (rowIdentityHashReader.CanRead())
                {
                    token.ThrowIfCancellationRequested();
                    int num8 = rowIdentityHashReader.ReadBatch();
                    int k = 0;
                    for (int num9 = num8 - 1; k <= num9; k++) {
                        rowGroupingMap.GetOrAdd(hashBuffer[k], num7 + k);
                    }
                    num7 += num8;
                }
            }
            else
            {
                MapRowHashes(token, columns, rowGroupingMap, num4, null);
            }
            if (flag)
            {
                return HashGroupingResult.NewEqualityGroups(rowGroupingMap.ToArrayOfArrays());
            }
            return HashGroupingResult.NewHashGroups(rowGroupingMap);
        }

        /// <summary>
        /// Refines hash groups into exact groups: GroupMapper runs GroupEqualRows on each bucket's
        /// row array through Array.Parallel.collect, and the per-bucket group arrays are joined
        /// into one result. Buckets are handled concurrently and share the same token and columns,
        /// which this code only reads.
        /// </summary>
        public static int[][] hashGroupsToEqualityGroups(CancellationToken token, CompressedColumn[] columns, KeyValuePair<ulong, int[]>[] hashGroups)
        {
            return ArrayModule.Parallel.Collect<KeyValuePair<ulong, int[]>, int[]>(new GroupMapper(token, columns), hashGroups);
        }

        /// <summary>
        /// Picks a grouping path by column count. length matters only when there are no columns,
        /// where every row 0 to length - 1 forms one group; a negative length throws
        /// ArgumentException and zero yields one empty group.
        /// </summary>
        public static int[][] groupColumns(int length, CancellationToken token, CompressedColumn[] columns)
        {
            switch (columns.Length)
            {
                case 0:
                    {
                        int[][] array3 = new int[1][];
                        if (length < 0) throw new ArgumentException(string.Format(FormatStringSource.awh(-1288353282), global::Microsoft.FSharp.Core.LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, FormatStringSource.awh(-1288353294), length), FormatStringSource.awh(-1288353294));
                        int[] array = new int[length];
                        int i = 0;
                        for (int num = array.Length - 1; i <= num; i++) {
                            array[i] = i;
                        }
                        int[] value = array;
                        int[][] array2 = array3;
                        int num3 = 0;
                        array2[num3] = value;
                        return array3;
                    }
                case 1:
                    // groupOneColumn leaves an empty array for each value no row holds, so those
                    // arrays are filtered out here.
                    return ArrayModule.Filter<int[]>(NonEmptyGroupFilter.Instance, groupOneColumn(token, columns[0]));
                default:
                    {
                        HashGroupingResult hashGroups = getHashGroups(token, columns);
                        HashGroupingResult hashGroupingResult = hashGroups;
                        // A HashGroups result can join distinct rows under one hash, so its
                        // buckets go through exact comparison; EqualityGroups are returned as they
                        // are.
                        if (!(hashGroupingResult is HashGroupingResult.EqualityGroups))
                        {
                            HashGroupingResult.HashGroups hashGroups2 = (HashGroupingResult.HashGroups)hashGroupingResult;
                            RowGroupingMap map = hashGroups2.Item;
                            return hashGroupsToEqualityGroups(token, columns, map.ToKeyValueArray());
                        }
                        HashGroupingResult.EqualityGroups equalityGroups = (HashGroupingResult.EqualityGroups)hashGroups;
                        return equalityGroups.Item;
                    }
            }
        }

        /// <summary>
        /// Predicate for Array.filter that keeps only groups with at least one row; Instance is
        /// shared because the object holds no state.
        /// </summary>
        internal sealed class NonEmptyGroupFilter : FSharpFunc<int[], bool>
        {
            internal static readonly NonEmptyGroupFilter Instance = new NonEmptyGroupFilter();

            internal NonEmptyGroupFilter()
            {
            }

            public override bool Invoke(int[] group)
            {
                return group.Length > 0;
            }
        }

        /// <summary>
        /// Closure object for Array.Parallel.collect that carries the token and columns so that
        /// each hash bucket's rows can be split by GroupEqualRows.
        /// </summary>
        internal sealed class GroupMapper : FSharpFunc<KeyValuePair<ulong, int[]>, int[][]>
        {
            public CancellationToken token;
            public CompressedColumn[] columns;

            internal GroupMapper(CancellationToken token, CompressedColumn[] columns)
            {
                this.token = token;
                this.columns = columns;
            }

            public override int[][] Invoke(KeyValuePair<ulong, int[]> pair)
            {
                return GroupEqualRows(columns, token, pair.Value);
            }
        }
    }
}
