/*
 * Decides which fields survive a remove-empty-columns action, returning only the fields whose
 * columns count as holding data under the chosen mode. FilterEmptyColumns picks one of three
 * predicate objects by mode and filters the field array with it. The predicates answer from
 * constant columns and exact vocabularies where they can, and otherwise fall back to scanning a
 * compressed column's bit-packed vector. The scan helpers decode one packed entry at a time from
 * the ulong words, stop at the first match and honour the cancellation token as they go.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;

[CompilationMapping(SourceConstructFlags.Module)]
internal static class EmptyColumnChecks
{
    /// <summary>
    /// Returns true as soon as an entry in [start, end) is nonzero. Entry i starts at bit
    /// i*BitWidth: the low 6 bits give the offset and the rest give the word. For width 5, index 13
    /// is bit 65, so word 1, offset 1. Each index is checked against CountUL, so an end beyond the
    /// entry count throws IndexOutOfRangeException.
    /// </summary>
    internal static bool AnyBitSetInRange(CancellationToken cancel, CompressedBitArray bits, int end, int start)
    {
        while (start < end)
        {
            ulong index = (ulong)start;
            if (index >= bits.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            ulong bitPosition = index * bits.BitWidthUL;
            int offset = (int)(bitPosition & 63ul);
            int wordIndex = (int)(bitPosition >> 6);
            ulong[] words = bits.Array;
            ulong mask = bits.Mask;
            int width = bits.BitWidth;
            int available = 64 - offset;
            ulong raw;
            // An entry that crosses a word boundary is split. For width 5 and index 12 (bit 60),
            // the word holds 4 bits; the remaining 1 bit is masked from the next word and shifted
            // left by 4.
            if (width > available)
            {
                ulong low = words[wordIndex] >> offset;
                ulong high = words[wordIndex + 1] & (1ul << (width - available)) - 1ul;
                raw = low | high << available;
            }
            else
            {
                raw = words[wordIndex] >> offset & mask;
            }
            int value = (int)raw;
            // Cancellation is checked after every decoded entry, so a long scan can be stopped
            // partway.
            cancel.ThrowIfCancellationRequested();
            if (value != 0)
            {
                return true;
            }
            start++;
        }
        return false;
    }

    /// <summary>
    /// Uses the same decoding as AnyBitSetInRange but compares each entry with expected. It returns
    /// true at the first entry that differs and false if every entry in the range matches.
    /// </summary>
    internal static bool AnyBitDifferentInRange(CancellationToken cancel, int expected, CompressedBitArray bits, int end, int start)
    {
        while (start < end)
        {
            ulong index = (ulong)start;
            if (index >= bits.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            ulong bitPosition = index * bits.BitWidthUL;
            int offset = (int)(bitPosition & 63ul);
            int wordIndex = (int)(bitPosition >> 6);
            ulong[] words = bits.Array;
            ulong mask = bits.Mask;
            int width = bits.BitWidth;
            int available = 64 - offset;
            ulong raw;
            if (width > available)
            {
                ulong low = words[wordIndex] >> offset;
                ulong high = words[wordIndex + 1] & (1ul << (width - available)) - 1ul;
                raw = low | high << available;
            }
            else
            {
                raw = words[wordIndex] >> offset & mask;
            }
            int value = (int)raw;
            cancel.ThrowIfCancellationRequested();
            if (value != expected)
            {
                return true;
            }
            start++;
        }
        return false;
    }

    /// <summary>
    /// Reports whether a compressed column holds more than one distinct value. The caller must pass
    /// a CompressedColumn, because the cast fails on any other column type.
    /// </summary>
    internal static bool ColumnHasValues(CancellationToken cancel, ColumnBase column, Unit unit)
    {
        CompressedColumn compressed = (CompressedColumn)column;
        // With an exact vocabulary whose entry 0 (Nothing) is used, more than one distinct entry
        // means the column holds differing values, so the vector is not scanned; without Nothing,
        // entry 0 is unused and the vector is scanned.
        if (compressed.IsVocabularyExact && compressed.HasNothing)
        {
            return compressed.Vocabulary.Length > 1;
        }
        CompressedBitArray bits = compressed.Vector;
        ulong index = 0ul;
        if (index >= bits.CountUL)
        {
            throw new IndexOutOfRangeException();
        }
        ulong bitPosition = index * bits.BitWidthUL;
        int offset = (int)(bitPosition & 63ul);
        int wordIndex = (int)(bitPosition >> 6);
        ulong[] words = bits.Array;
        ulong mask = bits.Mask;
        int width = bits.BitWidth;
        int available = 64 - offset;
        ulong raw;
        if (width > available)
        {
            ulong low = words[wordIndex] >> offset;
            ulong high = words[wordIndex + 1] & (1ul << (width - available)) - 1ul;
            raw = low | high << available;
        }
        else
        {
            raw = words[wordIndex] >> offset & mask;
        }
        // Entry 0 becomes the reference for the scan. Scanning from 0 compares that entry with
        // itself, which never reports a difference. For entries 3,3,7 the scan returns true at
        // index 2; for 3,3,3 it returns false.
        int first = (int)raw;
        bits = compressed.Vector;
        int length = bits.Length;
        if (length > 0)
        {
            return AnyBitDifferentInRange(cancel, first, bits, length, 0);
        }
        return false;
    }

    /// <summary>
    /// Cells with tag 1 count as empty, and text counts as empty when it is "" or only whitespace.
    /// Every other tag counts as content. For example, "  " gives false and " a" gives true. This
    /// method is also the only cancellation check for the vocabulary-based loops.
    /// </summary>
    internal static bool CellHasContent(CancellationToken cancel, Cell cell)
    {
        cancel.ThrowIfCancellationRequested();
        switch (cell.Tag)
        {
            case 1:
                return false;
            case 3:
                Cell.Text text = (Cell.Text)cell;
                string item = text.Item;
                if (item.Length == 0)
                {
                    return false;
                }
                return !string.IsNullOrWhiteSpace(text.Item);
            default:
                return true;
        }
    }

    /// <summary>
    /// Treats each decoded entry as an index into the column's vocabulary and tests the cell it
    /// refers to. Repeated indices test the same cell again. The method stops at the first cell
    /// with content.
    /// </summary>
    internal static bool AnyVocabularyCellHasContent(CancellationToken cancel, CompressedColumn column, CompressedBitArray bits, int end, int start)
    {
        while (start < end)
        {
            ulong index = (ulong)start;
            if (index >= bits.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            ulong bitPosition = index * bits.BitWidthUL;
            int offset = (int)(bitPosition & 63ul);
            int wordIndex = (int)(bitPosition >> 6);
            ulong[] words = bits.Array;
            ulong mask = bits.Mask;
            int width = bits.BitWidth;
            int available = 64 - offset;
            ulong raw;
            if (width > available)
            {
                ulong low = words[wordIndex] >> offset;
                ulong high = words[wordIndex + 1] & (1ul << (width - available)) - 1ul;
                raw = low | high << available;
            }
            else
            {
                raw = words[wordIndex] >> offset & mask;
            }
            int value = (int)raw;
            if (CellHasContent(cancel, column.Vocabulary[value]))
            {
                return true;
            }
            start++;
        }
        return false;
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Field[] FilterEmptyColumns(EvaluationContext context, RemoveEmptyColumnsAction action)
    {
        // The action supplies the field list in Item2 and the row count in Item3.
        Tuple<Dataset, Field[], int> properties = action.Properties;
        int rowCount = properties.Item3;
        Field[] fields = properties.Item2;
        CancellationToken cancel = context.CancellationToken;
        // All three predicates are built up front, but only the one chosen by the mode is applied.
        FSharpFunc<Field, bool> populatedFilter = new PopulatedFieldFilter(cancel);
        FSharpFunc<Field, bool> dataColumnFilter = new DataColumnFilter(cancel);
        FSharpFunc<Field, bool> contentFilter = new ContentFieldFilter(cancel);
        // With no rows there is nothing to judge, so every field is kept.
        if (rowCount == 0)
        {
            return fields;
        }
        switch (action.Mode)
        {
            // Empty keeps columns with any non-Nothing value. EmptyOrWhitespace also treats blank
            // text as empty. Constant drops columns whose values never vary.
            case RemoveEmptyColumnsMode.Empty:
                return ArrayModule.Filter(populatedFilter, fields);
            case RemoveEmptyColumnsMode.EmptyOrWhitespace:
                return ArrayModule.Filter(contentFilter, fields);
            case RemoveEmptyColumnsMode.Constant:
                return ArrayModule.Filter(dataColumnFilter, fields);
            default:
                // Any mode outside the three handled ones raises a system failure instead of
                // returning a guessed result.
                return Helper.systemfail<Field[]>(StringLookup.LookupString(-1667737926));
        }
    }

    /// <summary>
    /// A true result keeps the field. A constant column is kept unless its constant equals
    /// Cell.Nothing under generic equality. A column type other than compressed, or a compressed
    /// column without Nothing, is kept without scanning.
    /// </summary>
    [Serializable]
    internal sealed class PopulatedFieldFilter : FSharpFunc<Field, bool>
    {
        /// <summary>
        /// The token is stored on the instance so that every Invoke made by the filter can check
        /// for cancellation.
        /// </summary>
        public CancellationToken CancelToken;

        [System.Diagnostics.DebuggerNonUserCode]
        internal PopulatedFieldFilter(CancellationToken cancel)
        {
            CancelToken = cancel;
        }

        public override bool Invoke(Field field)
        {
            ColumnBase column = field.Column;
            if (column is ConstantColumn)
            {
                ConstantColumn constantColumn = (ConstantColumn)column;
                Cell constant = constantColumn.Constant;
                Cell nothing = Cell.Nothing;
                return !constant.Equals(nothing, LanguagePrimitives.GenericEqualityComparer);
            }
            if (!(column is CompressedColumn) || !column.HasNothing)
            {
                return true;
            }
            CompressedColumn compressed = (CompressedColumn)column;
            if (compressed.IsVocabularyExact)
            {
                // An exact vocabulary that contains Nothing keeps the column only if it has at
                // least one other entry.
                return compressed.Vocabulary.Length > 1;
            }
            CompressedBitArray vector = compressed.Vector;
            int length = vector.Length;
            if (length > 0)
            {
                // A nonzero entry refers to a vocabulary slot other than 0, which is enough to
                // keep the column. An empty vector drops it.
                return EmptyColumnChecks.AnyBitSetInRange(CancelToken, vector, length, 0);
            }
            return false;
        }
    }

    /// <summary>
    /// Keeps a field only when its column can vary. A constant column is always dropped, a
    /// compressed column is kept when ColumnHasValues finds two differing entries, and any other
    /// column type is kept.
    /// </summary>
    [Serializable]
    internal sealed class DataColumnFilter : FSharpFunc<Field, bool>
    {
        public CancellationToken CancelToken;

        [System.Diagnostics.DebuggerNonUserCode]
        internal DataColumnFilter(CancellationToken cancel)
        {
            CancelToken = cancel;
        }

        public override bool Invoke(Field field)
        {
            ColumnBase column = field.Column;
            if (column is ConstantColumn)
            {
                return false;
            }
            if (column is CompressedColumn)
            {
                return EmptyColumnChecks.ColumnHasValues(CancelToken, column, null);
            }
            return true;
        }
    }

    /// <summary>
    /// Keeps a field when some value in its column has content by CellHasContent's rules. A
    /// constant column is judged by its single constant. An exact vocabulary is checked entry by
    /// entry without touching the vector, and an inexact one is checked through the entries the
    /// vector actually uses.
    /// </summary>
    [Serializable]
    internal sealed class ContentFieldFilter : FSharpFunc<Field, bool>
    {
        public CancellationToken CancelToken;

        [System.Diagnostics.DebuggerNonUserCode]
        internal ContentFieldFilter(CancellationToken cancel)
        {
            CancelToken = cancel;
        }

        public override bool Invoke(Field field)
        {
            ColumnBase column = field.Column;
            if (column is ConstantColumn)
            {
                ConstantColumn constantColumn = (ConstantColumn)column;
                return EmptyColumnChecks.CellHasContent(CancelToken, constantColumn.Constant);
            }
            if (!(column is CompressedColumn))
            {
                return true;
            }
            CompressedColumn compressed = (CompressedColumn)column;
            if (compressed.IsVocabularyExact)
            {
                Cell[] vocabulary = compressed.Vocabulary;
                // A missing vocabulary raises ArgumentNullException rather than being treated as
                // empty.
                if (vocabulary == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }
                bool found = false;
                int index = 0;
                // The loop stops at the first entry with content. For a vocabulary of [tag-1 cell,
                // "", "  ", "x"], it stops at index 3 and returns true.
                while (!found && index < vocabulary.Length)
                {
                    found = EmptyColumnChecks.CellHasContent(CancelToken, vocabulary[index]);
                    index++;
                }
                return found;
            }
            CompressedBitArray vector = compressed.Vector;
            int length = vector.Length;
            // An empty vector has no cells, so the column is dropped.
            if (length > 0)
            {
                return EmptyColumnChecks.AnyVocabularyCellHasContent(CancelToken, compressed, vector, length, 0);
            }
            return false;
        }
    }
}
