/*
 * Reorders every field of a columnar dataset by one or more sort columns. Execute turns the
 * requested column names and orders into SortField entries, dropping constant columns because they
 * cannot change the order. It then computes a sort vector of row numbers in their new order and
 * rebuilds each field by reading its bit-packed codes in that order and packing them again. A
 * single sort column uses a counting sort over vocabulary codes, while several columns use a
 * comparison sort of row indices with a comparer that walks the fields in priority order. The
 * comparer objects carry the cancellation token, so long sorts can be stopped between comparisons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Threading;
using Morph.DataServices.Aux;
using Morph.FSContracts;
using Morph.FSContracts.SortTypes;

namespace Morph.DataServices
{
    public static class Sorting
    {
        /// <summary>
        /// Builds one SortField for each requested column whose field holds a CompressedColumn, in
        /// request order. SortColumnSelector returns None for constant columns, so Choose skips
        /// them, and it fails for any other column type.
        /// </summary>
        public static Sorting.SortField[] GetSortFields(Field[] fields, IEnumerable<Tuple<string, SortOrder>> sortColumns)
        {
            return SeqModule.ToArray<Sorting.SortField>(SeqModule.Choose<Tuple<string, SortOrder>, Sorting.SortField>(new Sorting.SortColumnSelector(fields), sortColumns));
        }

        /// <summary>
        /// Gathers array elements by index, result[i] = array[sortVector[i]], so the result has
        /// sortVector's length rather than array's. For array [x, y, z] and vector [2, 0] the
        /// result is [z, x]. An index outside array throws IndexOutOfRangeException.
        /// </summary>
        public static T[] SortArrayWithVector<T>(int[] sortVector, T[] array)
        {
            if (sortVector == null)
            {
                throw new ArgumentNullException("sortVector");
            }
            T[] t = new T[sortVector.Length];
            for (int i = 0; i < t.Length; i++)
            {
                t[i] = array[sortVector[i]];
            }
            return t;
        }

        /// <summary>
        /// Returns a permutation of 0..array.Length-1 ordered by the array values; the values
        /// themselves are not moved. Passing that permutation to SortArrayWithVector yields the
        /// sorted array. Descending order swaps the comparer's operands instead of reversing the
        /// result.
        /// </summary>
        public static int[] GetSortVectorForArray<T>(CancellationToken token, SortOrder order, T[] array)
        {
            FSharpFunc<int, FSharpFunc<int, int>> whichComparison;
            if (order.IsDescending)
            {
                whichComparison = new Sorting.DescendingArrayComparer<T>(token, array);
            }
            else
            {
                whichComparison = new Sorting.AscendingArrayComparer<T>(token, array);
            }
            int length = array.Length;
            int[] indices = (length < 0) ? throw new ArgumentException(string.Format("{0}\nParameter name: {1}\nActual value was {2}.", new object[]
            {
            LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString,
            "count",
            length
            }), "count") : new int[length];
            FSharpFunc<int, FSharpFunc<int, int>> comparison = whichComparison;
            // The identity permutation is what gets sorted; the comparer looks the values up by
            // index.
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }
            return ArrayModule.SortWith<int>(comparison, indices);
        }

        /// <summary>
        /// Multi-column path that sorts row indices with SortFieldComparer, which consults the
        /// fields in array order, so the first field is the primary key. The row count is taken
        /// from the first field's column, so fields must be non-empty and all columns must have
        /// equal length. Execute calls this only with two or more fields.
        /// </summary>
        public static int[] GetSortVector(CancellationToken token, Sorting.SortField[] fields)
        {
            Sorting.SortFieldComparer comparison = new Sorting.SortFieldComparer(token, fields);
            int length = fields[0].sortColumn.Length;
            int[] indices = (length < 0) ? throw new ArgumentException(string.Format("{0}\nParameter name: {1}\nActual value was {2}.", new object[]
            {
            LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString,
            "count",
            length
            }), "count") : new int[length];
            FSharpFunc<int, FSharpFunc<int, int>> whichComparison = comparison;
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }
            return ArrayModule.SortWith<int>(whichComparison, indices);
        }

        /// <summary>
        /// Single-column counting sort that compares only the distinct vocabulary entries, never
        /// the rows. It counts how many rows use each code, turns those counts into start offsets
        /// in sorted-vocabulary order, and scatters row numbers into those slots. Rows sharing a
        /// code keep their original relative order.
        /// </summary>
        public static int[] GetSortVectorForOneColumn(CancellationToken token, Sorting.SortField field)
        {
            Cell[] vocabulary = field.sortColumn.Vocabulary;
            Sorting.VocabularyComparer compare = new Sorting.VocabularyComparer(field, vocabulary);
            int length = vocabulary.Length;
            int[] array = (length < 0) ? throw new ArgumentException(string.Format("{0}\nParameter name: {1}\nActual value was {2}.", new object[]
            {
            LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString,
            "count",
            length
            }), "count") : new int[length];
            FSharpFunc<int, FSharpFunc<int, int>> comparison = compare;
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = i;
            }
            // array2 lists the vocabulary codes from first to last in the requested order.
            int[] array2 = ArrayModule.SortWith<int>(comparison, array);
            // array is reused, first as per-code row counts and then, after GroupOffsetAssigner
            // runs, as the next free output slot for each code.
            array = ArrayModule.ZeroCreate<int>(vocabulary.Length);
            FSharpRef<int> offset = new FSharpRef<int>(0);
            for (int i = 0; i < field.sortColumn.Length; i = i + 1)
            {
                int num = field.sortColumn.Vector[i];
                array[num] = array[num] + 1;
            }
            // Example with vocabulary [B, A], row codes [0, 1, 0] and ascending order: array2 =
            // [1, 0] and counts = [2, 1]. Code 1 gets offset 0 and code 0 gets offset 1, leaving
            // array = [1, 0].
            ArrayModule.IterateIndexed<int>(new Sorting.GroupOffsetAssigner(array2, array, offset), array2);
            int[] array3 = ArrayModule.ZeroCreate<int>(field.sortColumn.Length);
            // Scatter pass: each row goes to its code's next slot, which is then advanced.
            // Continuing the example, rows 0, 1 and 2 land in slots 1, 0 and 2, giving [1, 0, 2].
            for (int i = 0; i < field.sortColumn.Length; i = i + 1)
            {
                int num = field.sortColumn.Vector[i];
                int num2 = array[num];
                array3[num2] = i;
                array[num] = num2 + 1;
            }
            return array3;
        }

        /// <summary>
        /// Reads the bit-packed code stored for row rowNumbers[index]. The value starts at bit
        /// position*BitWidth of the ulong array, least significant bit first, and may straddle two
        /// words. Cancellation is checked on every read, which runs once per row per field.
        /// </summary>
        internal static int ReadPackedValue(CancellationToken token, int[] rowNumbers, CompressedBitArray vector, int index)
        {
            token.ThrowIfCancellationRequested();
            ulong position = (ulong) rowNumbers[index];
            if (position >= vector.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            ulong bitOffset = position * vector.BitWidthUL;
            int shift = (int) (bitOffset & 63UL);
            int wordIndex = (int) (bitOffset >> 6);
            ulong[] words = vector.Array;
            ulong mask = vector.Mask;
            int bitWidth = vector.BitWidth;
            int bitsLeft = 64 - shift;
            ulong value;
            // Here the value crosses a word boundary. With BitWidth 5 and position 12, bitOffset
            // is 60, shift is 60 and bitsLeft is 4. The low 4 bits come from the top of word 0,
            // and the remaining bit comes from the bottom of word 1, shifted up by 4.
            if (bitWidth > bitsLeft)
            {
                ulong low = words[wordIndex] >> shift;
                ulong high = words[wordIndex + 1] & ((1UL << (bitWidth - bitsLeft)) - 1UL);
                value = low | (high << bitsLeft);
            }
            else
            {
                // Here the value fits in one word. For example, BitWidth 5 and position 13 give
                // bitOffset 65, word 1 and shift 1, and the mask cuts off the neighbouring values
                // above.
                value = (words[wordIndex] >> shift) & mask;
            }
            return (int) value;
        }

        /// <summary>
        /// Produces a column whose rows follow rowNumbers while keeping the same vocabulary and
        /// flags, so only the packed code vector is rebuilt. Constant columns are returned as they
        /// are because every row holds the same value, and any other column type fails.
        /// </summary>
        internal static ColumnBase RecompressColumn(CancellationToken token, int[] rowNumbers, Field field)
        {
            ColumnBase column = field.Column;
            if (column is CompressedColumn)
            {
                CompressedColumn compressedColumn = (CompressedColumn)column;
                CompressedBitArray vector = compressedColumn.Vector;
                bool isVocabularyExact = compressedColumn.IsVocabularyExact;
                CompressedBitArray newVector;
                // Both branches give the compressor the row count and the vocabulary's largest
                // code. With an exact vocabulary the output is trimmed. Otherwise the largest code
                // actually read is tracked and passed to compactBuilderAndConvertToBitArray to
                // build the bit array.
                if (isVocabularyExact)
                {
                    IntCompressor intCompressor = new IntCompressor(rowNumbers.Length, compressedColumn.Vocabulary.Length - 1);
                    for (int num = 0; num < rowNumbers.Length; num++)
                    {
                        intCompressor.Add(ReadPackedValue(token, rowNumbers, vector, num));
                    }
                    CompressionResult compressionResult = intCompressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
                    newVector = CompressedBitArray.create(compressionResult.Data, compressionResult.BitWidth, compressionResult.Count);
                }
                else
                {
                    IntCompressor intCompressor2 = new IntCompressor(rowNumbers.Length, compressedColumn.Vocabulary.Length - 1);
                    int maxValue = 0;
                    for (int num = 0; num < rowNumbers.Length; num++)
                    {
                        int num3 = ReadPackedValue(token, rowNumbers, vector, num);
                        intCompressor2.Add(num3);
                        if (num3 > maxValue) maxValue = num3;
                    }
                    newVector = ColumnVector.compactBuilderAndConvertToBitArray(maxValue, intCompressor2);
                }
                return new CompressedColumn(compressedColumn.Vocabulary, newVector, compressedColumn.HasNothing, compressedColumn.IsVocabularyExact);
            }
            if (column is ConstantColumn)
            {
                return column;
            }
            return Helper.systemfail<Morph.FSContracts.ColumnBase>("Unknown column type");
        }

        /// <summary>
        /// Rebuilds every field in parallel with ColumnPermuter; each field is processed
        /// independently, and all of them share the same rowNumbers array.
        /// </summary>
        public static Field[] buildPremutation(CancellationToken token, int[] rowNumbers, Field[] fields)
        {
            return ArrayModule.Parallel.Map<Field, Field>(new Sorting.ColumnPermuter(token, rowNumbers), fields);
        }

        /// <summary>
        /// One usable sort column takes the counting-sort path, none returns the input array
        /// unchanged, and two or more take the comparison-sort path. A request naming only constant
        /// columns therefore leaves the data as it was.
        /// </summary>
        public static Field[] Execute(CancellationToken token, IEnumerable<Tuple<string, SortOrder>> sortColumns, Field[] fields)
        {
            Sorting.SortField[] sortFields = Sorting.GetSortFields(fields, sortColumns);
            int length = sortFields.Length;
            if (length == 1)
            {
                return Sorting.buildPremutation(token, Sorting.GetSortVectorForOneColumn(token, sortFields[0]), fields);
            }
            if (sortFields != null && sortFields.Length == 0)
            {
                return fields;
            }
            return Sorting.buildPremutation(token, Sorting.GetSortVector(token, sortFields), fields);
        }

        /// <summary>
        /// Pairs a compressed column with its sort direction. Equality and hashing are structural
        /// over both parts, so two entries for the same column and order compare equal.
        /// </summary>
        [Serializable]
        public sealed class SortField : IEquatable<Sorting.SortField>, IStructuralEquatable
        {
            internal CompressedColumn sortColumn;

            internal SortOrder sortOrder;

            public SortField(CompressedColumn column, SortOrder sortOrder)
            {
                this.sortColumn = column;
                this.sortOrder = sortOrder;
            }

            public CompressedColumn Column
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.sortColumn;
                }
            }

            public SortOrder SortOrder
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.sortOrder;
                }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Sorting.SortField, string>>(new PrintfFormat<FSharpFunc<Sorting.SortField, string>, Unit, string, string, Sorting.SortField>("%+A")).Invoke(this);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                int num = 0;
                // The order's hash is mixed into the running value first and the column's hash
                // second; each step adds the constant and shifted copies of the previous value.
                num = -1640531527 + (this.sortOrder.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<CompressedColumn>(comp, this.sortColumn) + ((num << 6) + (num >> 2)));
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Sorting.SortField obj, IEqualityComparer comp)
            {
                return this == null ? obj == null :
                    obj != null && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<CompressedColumn>(comp, this.sortColumn, obj.sortColumn) && this.sortOrder.Equals(obj.sortOrder, comp));
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                Sorting.SortField sortField = obj as Sorting.SortField;
                return sortField != null && this.Equals(sortField, comp);
            }

            public bool Equals(Sorting.SortField obj)
            {
                return this == null ? obj == null : obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<CompressedColumn>(this.sortColumn, obj.sortColumn) && this.sortOrder.Equals(obj.sortOrder);
            }

            public sealed override bool Equals(object obj)
            {
                Sorting.SortField sortField = obj as Sorting.SortField;
                return sortField != null && this.Equals(sortField);
            }
        }

        /// <summary>
        /// Maps one (name, order) request to an optional SortField for SeqModule.Choose in
        /// GetSortFields, giving Some for a compressed column and None for a constant column.
        /// </summary>
        [Serializable]
        internal sealed class SortColumnSelector : FSharpFunc<Tuple<string, SortOrder>, FSharpOption<Sorting.SortField>>
        {
            public Field[] fields;

            [DebuggerNonUserCode]
            internal SortColumnSelector(Field[] fields)
            {
                this.fields = fields;
            }

            public override FSharpOption<Sorting.SortField> Invoke(Tuple<string, SortOrder> sortColumn)
            {
                string item = sortColumn.Item1;
                SortOrder item2 = sortColumn.Item2;
                Field field = DatasetModule.TrySelectField(item, fields);
                ColumnBase column = field.Column;
                if (column is CompressedColumn)
                {
                    CompressedColumn column2 = (CompressedColumn)column;
                    return FSharpOption<Sorting.SortField>.Some(new SortField(column2, item2));
                }
                if (column is ConstantColumn)
                {
                    return null;
                }
                return Helper.systemfail<FSharpOption<Sorting.SortField>>("Column type must be either CompressedColumn or ConstantColumn");
            }
        }

        /// <summary>
        /// Compares two row indices across all sort fields. Equal codes in a column are treated as
        /// equal values, and the next field is tried. At the first column where the codes differ,
        /// the decoded cells decide, with the operands swapped for descending. It returns 0 when
        /// every field matches; rows with codes (2, 5) and (2, 7) are decided by the second field.
        /// </summary>
        [Serializable]
        internal sealed class SortFieldComparer : OptimizedClosures.FSharpFunc<int, int, int>
        {
            public CancellationToken token;

            public Sorting.SortField[] fields;

            [DebuggerNonUserCode]
            internal SortFieldComparer(CancellationToken token, Sorting.SortField[] fields)
            {
                this.token = token;
                this.fields = fields;
            }

            public override int Invoke(int left, int right)
            {
                this.token.ThrowIfCancellationRequested();
                int i = 0;
                while (i < this.fields.Length &&
                    this.fields[i].sortColumn.Vector[left] == this.fields[i].sortColumn.Vector[right])
                {
                    i++;
                }
                if (i == this.fields.Length)
                {
                    return 0;
                }
                Sorting.SortField sortField = this.fields[i];
                return sortField.sortOrder.IsDescending ? sortField.sortColumn.GetItem(right).CompareTo(sortField.sortColumn.GetItem(left)) : sortField.sortColumn.GetItem(left).CompareTo(sortField.sortColumn.GetItem(right));
            }
        }

        /// <summary>
        /// Compares two indices by the array values they point to, using F# generic comparison. The
        /// token is checked on every call, so cancellation can interrupt the sort.
        /// </summary>
        [Serializable]
        internal sealed class AscendingArrayComparer<T> : OptimizedClosures.FSharpFunc<int, int, int>
        {
            public CancellationToken token;

            public T[] array;

            [DebuggerNonUserCode]
            internal AscendingArrayComparer(CancellationToken token, T[] array)
            {
                this.token = token;
                this.array = array;
            }

            public override int Invoke(int left, int right)
            {
                this.token.ThrowIfCancellationRequested();
                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsic<T>(this.array[left], this.array[right]);
            }
        }

        /// <summary>
        /// Works like the ascending comparer with the operands swapped, so larger values come first
        /// without negating the result.
        /// </summary>
        [Serializable]
        internal sealed class DescendingArrayComparer<T> : OptimizedClosures.FSharpFunc<int, int, int>
        {
            public CancellationToken token;

            public T[] array;

            [DebuggerNonUserCode]
            internal DescendingArrayComparer(CancellationToken token, T[] array)
            {
                this.token = token;
                this.array = array;
            }

            public override int Invoke(int left, int right)
            {
                this.token.ThrowIfCancellationRequested();
                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsic<T>(this.array[right], this.array[left]);
            }
        }

        /// <summary>
        /// Runs as the Array.iteri callback over the sorted vocabulary codes. It replaces each
        /// code's row count with the sum of the counts before it, an exclusive prefix sum taken in
        /// sorted order. The running total is kept in the shared offset reference cell between
        /// calls.
        /// </summary>
        [Serializable]
        internal sealed class GroupOffsetAssigner : OptimizedClosures.FSharpFunc<int, int, Unit>
        {
            public int[] sortedVocab;

            public int[] groups;

            public FSharpRef<int> offset;

            [DebuggerNonUserCode]
            internal GroupOffsetAssigner(int[] sortedVocab, int[] groups, FSharpRef<int> offset)
            {
                this.sortedVocab = sortedVocab;
                this.groups = groups;
                this.offset = offset;
            }

            public override Unit Invoke(int index, int value)
            {
                int num = this.sortedVocab[index];
                int num2 = this.groups[num];
                this.groups[num] = this.offset.contents;
                this.offset.contents = this.offset.contents + num2;
                return null;
            }
        }

        /// <summary>
        /// Rebuilds a field with the same name and meta column but with its column reordered by
        /// rowNumbers.
        /// </summary>
        [Serializable]
        internal sealed class ColumnPermuter : FSharpFunc<Field, Field>
        {
            public CancellationToken token;

            public int[] rowNumbers;

            [DebuggerNonUserCode]
            internal ColumnPermuter(CancellationToken token, int[] rowNumbers)
            {
                this.token = token;
                this.rowNumbers = rowNumbers;
            }

            public override Field Invoke(Field field)
            {
                return new Field(field.Name, Sorting.RecompressColumn(this.token, this.rowNumbers, field), field.MetaColumn);
            }
        }

        /// <summary>
        /// Orders vocabulary indices by the Cell values they name, swapping the operands for
        /// descending. It does not check the token and runs only over the vocabulary, never over
        /// rows.
        /// </summary>
        [Serializable]
        internal sealed class VocabularyComparer : OptimizedClosures.FSharpFunc<int, int, int>
        {
            public Sorting.SortField field;

            public Cell[] vocab;

            [DebuggerNonUserCode]
            internal VocabularyComparer(Sorting.SortField field, Cell[] vocab)
            {
                this.field = field;
                this.vocab = vocab;
            }

            public override int Invoke(int left, int right)
            {
                return this.field.sortOrder.IsDescending ? this.vocab[right].CompareTo(this.vocab[left]) : this.vocab[left].CompareTo(this.vocab[right]);
            }
        }
    }
}
