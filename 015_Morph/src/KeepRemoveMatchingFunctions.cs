/*
 * Keeps or removes dataset rows by whether a left field's value appears among a right field's
 * values. KeepOrRemoveMatchingFields picks a path by column kind: two constants compare once, and
 * a constant against a compressed column searches its vocabulary. Compressed left columns are
 * scanned row by row, decoding bit-packed codes with ReadPacked. Row paths fill an index array
 * with each kept row's number and -1 for dropped rows, then hand it to DatasetModule.Build.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

using Field = Morph.FSContracts.Field;
using Cell = Morph.FSContracts.Cell;
using FsHelper = Morph.FSContracts.Helper;

internal static partial class KeepRemoveMatchingFunctions
{
    /// <summary>
    /// One decision for the whole dataset. Keep returns the fields untouched when matched and
    /// trimmed otherwise, and Remove does the reverse; any other mode goes to systemfail.
    /// </summary>
    internal static Field[] ApplyKeepRemoveMode(bool matched, KeepRemoveMatchingMode mode, Field[] fields)
    {
        switch (mode)
        {
            case KeepRemoveMatchingMode.Keep:
                return matched ? fields : DatasetModule.trim(fields);
            case KeepRemoveMatchingMode.Remove:
                return matched ? DatasetModule.trim(fields) : fields;
            default:
                return FsHelper.systemfail<Field[]>(StringLookup.LookupString(-1667724021));
        }
    }

    /// <summary>
    /// Curried ApplyKeepRemoveMode with matched fixed to false, for when no row can match: Keep
    /// trims the fields and Remove returns them as they are.
    /// </summary>
    internal static FSharpFunc<KeepRemoveMatchingMode, FSharpFunc<Field[], Field[]>> KeepRemoveModeFunction { get; } =
        FuncConvert.FromFunc<KeepRemoveMatchingMode, Field[], Field[]>(
            (mode, fields) => ApplyKeepRemoveMode(false, mode, fields));

    /// <summary>
    /// True only when first has exactly one field and second's first column is constant, or
    /// compressed with IsVocabularyExact set; any other column kind raises InvalidCastException at
    /// the cast.
    /// </summary>
    internal static bool IsSingleExactColumn(Field[] first, Field[] second)
    {
        if (first.Length != 1)
            return false;

        var column = second[0].Column;
        if (column is ConstantColumn)
            return true;

        return ((CompressedColumn)column).IsVocabularyExact;
    }

    /// <summary>
    /// Entries are BitWidth bits each, laid end to end across 64-bit words; an index at or past
    /// CountUL throws IndexOutOfRangeException.
    /// </summary>
    private static int ReadPacked(CompressedBitArray bits, int index)
    {
        var position = (ulong)index;
        if (position >= bits.CountUL)
            throw new IndexOutOfRangeException();

        // word is the bit offset divided by 64 and shift the position inside it, so width 5 and
        // index 13 give offset 65, word 1, shift 1.
        var bitOffset = position * bits.BitWidthUL;
        var shift = (int)(bitOffset & 63ul);
        var word = (int)(bitOffset >> 6);
        var array = bits.Array;
        var width = bits.BitWidth;
        var available = 64 - shift;

        ulong value;
        // An entry that crosses a word boundary is joined from two words: with width 5 and index
        // 12, offset 60 leaves 4 bits in word 0 for low, and high takes the lowest bit of word 1,
        // shifted up by 4.
        if (width > available)
        {
            var low = array[word] >> shift;
            var high = array[word + 1] & ((1ul << (width - available)) - 1ul);
            value = low | high << available;
        }
        else
            value = array[word] >> shift & bits.Mask;

        return (int)value;
    }

    /// <summary>
    /// map turns the row and its decoded code into an output index, -1 meaning the row is dropped.
    /// </summary>
    internal static int ApplyPackedIndexMap(Func<int, int, int> map, CompressedBitArray bits, int index)
    {
        var code = ReadPacked(bits, index);
        return map(index, code);
    }

    internal static Field[] KeepOrRemoveMatchingFields(CancellationToken cancel, KeepRemoveMatchingMode mode,
        Field[] fields, Field left, Field right)
    {
        var leftColumn = left.Column;
        var rightColumn = right.Column;

        if (leftColumn is ConstantColumn leftConstant)
        {
            // Two constant columns match on every row or on none, so one comparison decides the
            // whole result.
            if (rightColumn is ConstantColumn rightConstant)
                return ApplyKeepRemoveMode(
                    leftConstant.Constant.Equals(rightConstant.Constant, LanguagePrimitives.GenericEqualityComparer),
                    mode, fields);

            if (rightColumn is CompressedColumn rightCompressed)
            {
                var constant = leftConstant.Constant;
                bool found;
                // A Nothing constant is found through HasNothing; any other constant is searched
                // for in the right vocabulary with F# generic equality.
                if (constant.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
                    found = rightCompressed.HasNothing;
                else
                    found = Array.Exists(rightCompressed.Vocabulary,
                        cell => constant.Equals(cell, LanguagePrimitives.GenericEqualityComparer));

                return ApplyKeepRemoveMode(found, mode, fields);
            }
        }
        else if (leftColumn is CompressedColumn leftCompressed)
        {
            if (rightColumn is ConstantColumn constantRight)
            {
                var constantIndex = Array.IndexOf(leftCompressed.Vocabulary, constantRight.Constant);
                // Vocabulary slot 0 counts only when HasNothing is set, the same rule the Tail
                // skip below applies; if the constant is absent no row can match.
                if (constantIndex == -1 || (constantIndex == 0 && !leftCompressed.HasNothing))
                    return KeepRemoveModeFunction.Invoke(mode).Invoke(fields);

                // Each row's code is compared with the constant's slot, and cancellation is
                // checked on every row.
                Func<int, int, int> map;
                switch (mode)
                {
                    case KeepRemoveMatchingMode.Keep:
                        map = (row, code) =>
                        {
                            cancel.ThrowIfCancellationRequested();
                            return code != constantIndex ? -1 : row;
                        };
                        break;
                    case KeepRemoveMatchingMode.Remove:
                        map = (row, code) =>
                        {
                            cancel.ThrowIfCancellationRequested();
                            return code == constantIndex ? -1 : row;
                        };
                        break;
                    default:
                        map = FsHelper.systemfail<Func<int, int, int>>(StringLookup.LookupString(-1667724021));
                        break;
                }

                var vector = leftCompressed.Vector;
                var indexes = new int[vector.Length];
                for (int i = 0; i < indexes.Length; i++)
                    indexes[i] = ApplyPackedIndexMap(map, vector, i);

                return DatasetModule.Build(cancel, indexes, fields);
            }

            if (rightColumn is CompressedColumn compressedRight)
            {
                var count = leftCompressed.Length;
                // Without Nothing the right vocabulary's first slot is left out of the set.
                var vocabularySet = compressedRight.HasNothing
                    ? new HashSet<Cell>(compressedRight.Vocabulary, CellEqualityComparer.Instance)
                    : new HashSet<Cell>(SeqModule.Tail<Cell>(compressedRight.Vocabulary), CellEqualityComparer.Instance);

                var vector = leftCompressed.Vector;
                var vocabulary = leftCompressed.Vocabulary;

                Func<int, int> filter;
                switch (mode)
                {
                    case KeepRemoveMatchingMode.Keep:
                        filter = row =>
                        {
                            cancel.ThrowIfCancellationRequested();
                            return vocabularySet.Contains(vocabulary[ReadPacked(vector, row)]) ? row : -1;
                        };
                        break;
                    case KeepRemoveMatchingMode.Remove:
                        filter = row =>
                        {
                            cancel.ThrowIfCancellationRequested();
                            return vocabularySet.Contains(vocabulary[ReadPacked(vector, row)]) ? -1 : row;
                        };
                        break;
                    default:
                        filter = FsHelper.systemfail<Func<int, int>>(StringLookup.LookupString(-1667724021));
                        break;
                }

                // Rows are tested in parallel; each call only reads the shared set, vector and
                // vocabulary and returns its own row or -1.
                var indexes = ArrayModule.Parallel.Initialize<int>(count, FuncConvert.FromFunc<int, int>(filter));
                return DatasetModule.Build(cancel, indexes, fields);
            }
        }

        // Reached for any pair of column kinds not handled above.
        return FsHelper.systemfail<Field[]>(StringLookup.LookupString(-1667707438));
    }

    /// <summary>
    /// Fills indexes from fromRow up to but not including toRow: a row keeps its number when
    /// ExistsImpl reports a match under Keep, or no match under Remove, and gets -1 otherwise. The
    /// same matcher is returned.
    /// </summary>
    internal static RowHashMatcherGeneric FillMatchMask(KeepRemoveMatchingMode mode, int[] indexes,
        int fromRow, int toRow, ParallelLoopState loopState, RowHashMatcherGeneric matcher)
    {
        switch (mode)
        {
            case KeepRemoveMatchingMode.Keep:
                for (int row = fromRow; row < toRow; row++)
                    indexes[row] = matcher.ExistsImpl(row) ? row : -1;
                break;
            case KeepRemoveMatchingMode.Remove:
                for (int row = fromRow; row < toRow; row++)
                    indexes[row] = matcher.ExistsImpl(row) ? -1 : row;
                break;
            default:
                FsHelper.systemfail<Unit>(StringLookup.LookupString(-1667724021));
                break;
        }
        return matcher;
    }

    /// <summary>
    /// The second item of each properties tuple gives the left and right fields, and InvolvedFields
    /// is wrapped as an F# function for KeepOrRemoveMatchingRows.
    /// </summary>
    internal static Field[] EvaluateKeepRemoveMatching(EvaluationContext context, KeepRemoveMatchingAction action)
    {
        var leftFields = action.Properties.Item2;
        var rightFields = action.Properties2.Item2;

        return KeepOrRemoveMatchingRows(context.CancellationToken, action.Mode,
            FuncConvert.FromFunc<Field[], Field[]>(f => action.InvolvedFields(f)),
            leftFields, rightFields, action.MatchingColumns);
    }
}
