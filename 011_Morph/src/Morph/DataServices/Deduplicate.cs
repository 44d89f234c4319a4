/*
 * Removes duplicate rows from a dataset of columns and keeps the first row of each distinct key
 * combination. The public entry points choose which fields form the key and pass them to
 * DeduplicateFields. That method sends a dataset with a single field down a per-column path and a
 * dataset with several fields down a row-hashing path. The per-column path works on vocabulary
 * codes alone and rebuilds a column that holds each distinct value once, in vocabulary order. The
 * row path hashes each row's codes, checks candidates for real equality, and rebuilds the
 * dataset's fields from the surviving row indices.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux;
using Morph.DataServices.Aux.Containers;
using Morph.DataServices.Aux.Utils;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Threading;
namespace Morph.DataServices
{
    public static class Deduplicate
    {
        /// <summary>
        /// Used when the column's vocabulary is exact, so no scan of the vector is done and the
        /// result gets one row per vocabulary slot. With HasNothing the codes are 0..n-1. Otherwise
        /// slot 0 is left out and codes start at 1, so a vocabulary of 4 gives three rows with
        /// codes 1, 2, 3. The compressor's second argument is the largest code, n-1 in both cases.
        /// </summary>
        internal static Field[] DeduplicateSingleColumnField(Field field, CompressedColumn column, Unit unit)
        {
            int vocabularyLength = column.Vocabulary.Length;
            IntCompressor compressor;
            if (column.HasNothing)
            {
                compressor = new IntCompressor(vocabularyLength, vocabularyLength - 1);
                for (int index = 0; index < vocabularyLength; index++)
                {
                    compressor.Add(index);
                }
            }
            else
            {
                compressor = new IntCompressor(vocabularyLength - 1, vocabularyLength - 1);
                for (int index = 0; index < vocabularyLength - 1; index++)
                {
                    compressor.Add(index + 1);
                }
            }
            CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.LengthPreservingShortening);
            CompressedBitArray vector = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
            return new Field[] { new Field(field.Name, new CompressedColumn(column.Vocabulary, vector, column.HasNothing, true), field.MetaColumn) };
        }
        internal static Field[] CompactColumnVocabulary(CancellationToken token, Field field, CompressedColumn column, Unit unit)
        {
            // One flag per vocabulary code, set by a batched scan of the packed vector.
            // Cancellation is checked for every code read.
            bool[] used = ArrayModule.ZeroCreate<bool>(column.Vocabulary.Length);
            CompressedBitArray sourceVector = column.Vector;
            BatchCompressedIntReader reader = new BatchCompressedIntReader(sourceVector.Array, sourceVector.BitWidth, sourceVector.Length);
            int[] buffer = reader.Buffer;
            while (reader.CanRead())
            {
                int batchLength = reader.ReadBatch();
                for (int index = 0; index < batchLength; index++)
                {
                    int code = buffer[index];
                    token.ThrowIfCancellationRequested();
                    used[code] = true;
                }
            }
            List<Cell> cells = new List<Cell>();
            // Slot 0 becomes Cell.Nothing when the column has no nothing value, so the codes
            // emitted below, which start at 1 in that case, land on the used values. Used values
            // keep their original vocabulary order.
            if (!column.HasNothing)
            {
                cells.Add(Cell.Nothing);
            }
            for (int index = 0; index < used.Length; index++)
            {
                if (used[index])
                {
                    token.ThrowIfCancellationRequested();
                    cells.Add(column.Vocabulary[index]);
                }
            }
            Cell[] vocabulary = cells.ToArray();
            // The new vocabulary holds only used entries, so the code sequence has the same layout
            // as in DeduplicateSingleColumnField: one row per remaining value.
            IntCompressor compressor;
            if (column.HasNothing)
            {
                compressor = new IntCompressor(vocabulary.Length, vocabulary.Length - 1);
                for (int index = 0; index < vocabulary.Length; index++)
                {
                    compressor.Add(index);
                }
            }
            else
            {
                compressor = new IntCompressor(vocabulary.Length - 1, vocabulary.Length - 1);
                for (int index = 0; index < vocabulary.Length - 1; index++)
                {
                    compressor.Add(index + 1);
                }
            }
            CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.LengthPreservingShortening);
            CompressedBitArray vector = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
            CompressedColumn compacted = new CompressedColumn(vocabulary, vector, column.HasNothing, true);
            return new Field[] { new Field(field.Name, compacted, field.MetaColumn) };
        }
        /// <summary>
        /// Keeps the first row of each distinct combination of codes across the given columns, in
        /// row order. Columns must be non-null and non-empty, and each vector must hold at least
        /// rowCount entries or IndexOutOfRangeException is thrown.
        /// </summary>
        internal static Field[] SelectUniqueRows(CancellationToken token, Dataset dataset, int rowCount, CompressedColumn[] columns, Unit unit)
        {
            if (columns == null)
            {
                throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
            }
            if (columns.Length == 0)
            {
                throw new ArgumentException(LanguagePrimitives.ErrorStrings.InputArrayEmptyString, FormatStringSource.awh(-1288351416));
            }
            // The largest vocabulary only sizes the hash map and the initial capacity of the
            // result list.
            CompressedColumn largest = columns[0];
            int largestLength = largest.Vocabulary.Length;
            for (int index = 1; index < columns.Length; index++)
            {
                int length = columns[index].Vocabulary.Length;
                if (length > largestLength)
                {
                    largestLength = length;
                    largest = columns[index];
                }
            }
            CompressedColumnsRowEquality equality = new CompressedColumnsRowEquality(columns);
            RowHashMap rowMap = new RowHashMap(largest.Vocabulary.Length);
            List<int> uniqueRows = new List<int>(largest.Vocabulary.Length);
            for (int row = 0; row < rowCount; row++)
            {
                token.ThrowIfCancellationRequested();
                int hash = 0;
                // Columns are folded from last to first as hash = hash * 2 + code + 631 *
                // columnIndex in int arithmetic. Collisions do not merge distinct rows, because
                // Exists compares the actual codes.
                for (int columnIndex = columns.Length - 1; columnIndex >= 0; columnIndex--)
                {
                    CompressedBitArray vector = columns[columnIndex].Vector;
                    ulong position = (ulong)row;
                    if (position >= vector.CountUL)
                    {
                        throw new IndexOutOfRangeException();
                    }
                    // The code is read inline from the packed words: the bit offset row * bitWidth
                    // splits into word offset / 64 and shift offset % 64. For example, width 5 and
                    // row 12 give offset 60, word 0 and shift 60. Only 4 bits remain in word 0, so
                    // the fifth comes from the low bit of word 1.
                    ulong bitOffset = position * vector.BitWidthUL;
                    int shift = (int)(bitOffset & 63ul);
                    int wordIndex = (int)(bitOffset >> 6);
                    ulong[] words = vector.Array;
                    ulong mask = vector.Mask;
                    int bitWidth = vector.BitWidth;
                    int bitsInWord = 64 - shift;
                    ulong code;
                    if (bitWidth > bitsInWord)
                    {
                        ulong low = words[wordIndex] >> shift;
                        ulong high = words[wordIndex + 1] & ((1ul << (bitWidth - bitsInWord)) - 1ul);
                        code = low | (high << bitsInWord);
                    }
                    else
                    {
                        code = (words[wordIndex] >> shift) & mask;
                    }
                    hash = (hash << 1) + (int)code + 631 * columnIndex;
                }
                // A row is kept only when no earlier kept row with the same hash is equal across
                // all columns, so later copies of it are dropped.
                if (!rowMap.Exists(ref equality, hash, row))
                {
                    rowMap.Add(hash, row);
                    uniqueRows.Add(row);
                }
            }
            // Output rows are built from every field of the dataset, not only the key columns.
            return DatasetModule.Build(token, uniqueRows.ToArray(), dataset.Fields);
        }
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static Field[] DeduplicateFields(CancellationToken token, Dataset dataset, Field[] selectedFields)
        {
            Field[] fields = dataset.Fields;
            int rowCount = dataset.Length;
            // When DatasetModule.length reports zero or there are no key fields, the fields are
            // returned unchanged.
            if (DatasetModule.length(fields) == 0)
            {
                return fields;
            }
            if (selectedFields.Length == 0)
            {
                return fields;
            }
            // A dataset with one field is deduplicated directly on that field. A constant column
            // collapses to a single row, a compressed column goes through the vocabulary paths,
            // and any other column type is passed to Helper.systemfail.
            if (fields.Length == 1)
            {
                Field field = fields[0];
                ColumnBase column = field.Column;
                ConstantColumn constantColumn = column as ConstantColumn;
                if (constantColumn != null)
                {
                    return new Field[] { new Field(field.Name, new ConstantColumn(1, constantColumn.Constant), field.MetaColumn) };
                }
                CompressedColumn compressedColumn = column as CompressedColumn;
                if (compressedColumn == null)
                {
                    return Helper.systemfail<Field[]>(FormatStringSource.awh(-1288353789));
                }
                // An exact vocabulary needs no scan of the vector. Otherwise the used codes are
                // found first.
                if (compressedColumn.IsVocabularyExact)
                {
                    return DeduplicateSingleColumnField(field, compressedColumn, null);
                }
                return CompactColumnVocabulary(token, field, compressedColumn, null);
            }
            CompressedColumn[] compressedColumns = FieldModule.selectCompressedColumns(selectedFields);
            // With no compressed key columns, every row matches on the key, so only row 0 is kept.
            if (ArrayModule.IsEmpty<CompressedColumn>(compressedColumns))
            {
                return DatasetModule.SelectRows(new int[] { 0 }, token, dataset.Fields);
            }
            return SelectUniqueRows(token, dataset, rowCount, compressedColumns, null);
        }
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static Field[] AllColumns(CancellationToken token, Dataset dataset)
        {
            return DeduplicateFields(token, dataset, dataset.Fields);
        }
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static Field[] SelectedColumns(CancellationToken token, Dataset dataset, IEnumerable<string> columnNames)
        {
            return DeduplicateFields(token, dataset, DatasetModule.TrySelectFields(columnNames, dataset.Fields));
        }
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static Field[] CalcUniqueTuples(CancellationToken token, Dataset dataset, IEnumerable<string> columnNames)
        {
            Field[] selected = DatasetModule.SelectFields(columnNames, dataset.Fields);
            return DeduplicateFields(token, new Dataset(selected), selected);
        }
    }
}
