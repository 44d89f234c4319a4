/*
 * Turns a dataset selection (per-field sets of chosen vocabulary indices plus an optional sort)
 * into projected fields. ReadSelectionFromBase64 decodes such a selection from a base64 binary
 * payload. ProjectSelection maps each field selection to a row bit vector in parallel through
 * SelectionMapper and CalculateVocabVector, ANDs the vectors together with BitArrayAndFolder, and
 * sorts rows of a compressed column with VocabularyComparer. It then hands the filter and the
 * sorting to calculateViewVector for the row view. The nested closure classes subclass F# function
 * types so the ArrayModule functions can call them, and the shared cancellation token is checked
 * inside the fold and the comparisons.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.FSContracts;
using FSProfiling = Morph.FSContracts.Profiling;
using FieldProfileInfoModule = Morph.FSContracts.Profiling.Domain.FieldProfileInfoModule;
using DatasetProfileInfoModule = Morph.FSContracts.Profiling.Domain.DatasetProfileInfoModule;

namespace Morph.DataServices
{
    public static class SelectionFiltering
    {
        /// <summary>
        /// Builds the bit vector of the selected vocabulary entries and calculates the row selection of the field from it.
        /// </summary>
        /// <param name="token">The cancelation token</param>
        /// <param name="field">Field the selection applies to</param>
        /// <param name="selection">Vocabulary index selection of the field</param>
        /// <returns></returns>
        internal static FSharpOption<BitArrayInline> CalculateVocabVector(CancellationToken token, Field field, VocabIndexSelection selection)
        {
            BitArrayInline vector;
            int length = selection.vocabLength;
            int words;
            if (length > 0)
            {
                // Number of 32-bit words needed to hold one bit per vocabulary entry; shift binds
                // looser than subtraction, so length 33 gives (32>>5)+1 = 2 words and length 32
                // gives 1.
                words = (length - 1 >> 5) + 1;
            }
            else
            {
                words = 0;
            }
            vector = new BitArrayInline(ArrayModule.ZeroCreate<uint>(words), length);
            int[] indices = selection.selectedIndices;
            if (indices == null)
            {
                throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
            }
            // Each index sets bit index&31 of word index>>5, so index 37 sets bit 5 of word 1;
            // duplicate indices set the same bit again with no effect. Indices are expected to lie
            // in 0..length-1, which ReadVocabIndexSelection enforces for decoded selections.
            for (int k = 0; k < indices.Length; k = k + 1)
            {
                int index = indices[k];
                vector.Array[index >> 5] = vector.Array[index >> 5] | (1u << (index & 31));
            }
            // The vector is wrapped as a partial vocabulary selection and turned into the field's
            // row selection; a None result is later dropped by ProjectSelection's Choose step.
            return FieldProfileInfoModule.calculateVectorSelection(token, FSProfiling.Domain.VocabularySelection.NewPartial(vector), field);
        }

        /// <summary>
        /// For a compressed column, sorts the identity permutation 0..length-1 with
        /// VocabularyComparer, so the result lists row numbers in the order of their vocabulary
        /// values.
        /// </summary>
        internal static FSharpOption<int[]> SortIndices(CancellationToken token, Field field, FSProfiling.Domain.SortInfo sortInfo)
        {
            int index;
            ColumnBase column;
            int length;
            int[] indices;
            FSProfiling.Domain.SortOrder order = sortInfo.sortOrder;
            column = field.Column;
            if (column is CompressedColumn)
            {
                CompressedColumn compressed = (CompressedColumn)column;
                VocabularyComparer comparer = new VocabularyComparer(token, order, compressed);
                length = field.Length;
                // Negative lengths are rejected with an ArgumentException before the index array
                // is allocated.
                if (length < 0)
                {
                    object[] args =
                    {
                        LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, FormatStringSource.awh(-1288353294),
                        length
                    };
                    string msg = string.Format(FormatStringSource.awh(-1288353282), args);
                    throw new ArgumentException(msg, FormatStringSource.awh(-1288353294));
                }
                indices = new int[length];
                FSharpFunc<int, FSharpFunc<int, int>> compare = comparer;
                for (index = 0; index < indices.Length; index = index + 1)
                {
                    indices[index] = index;
                }
                return FSharpOption<int[]>.Some(ArrayModule.SortWith<int>(compare, indices));
            }
            // A constant column gives None, which F# represents as null, so ProjectSelection
            // applies no sorting for it.
            if (column is ConstantColumn)
            {
                return null;
            }
            // Any other column type ends in Helper.systemfail.
            return Helper.systemfail<FSharpOption<int[]>>(FormatStringSource.awh(-1288353789));
        }

        /// <summary>
        /// Accepts values from 0 to bound-1: with bound 4, a stored 3 is returned while 4 or -1
        /// throws.
        /// </summary>
        internal static int ReadBoundedIndex(System.IO.BinaryReader reader, int bound, int position)
        {
            int value = reader.ReadInt32();
            if (value < 0 || value >= bound)
            {
                throw new Exception(FormatStringSource.awh(-1288371275));
            }
            return value;
        }
        /// <summary>
        /// Reads a vocabulary index selection from the binary reader.
        /// </summary>
        /// <param name="reader">The reader</param>
        /// <param name="fieldCount">Not used by the reading</param>
        /// <returns></returns>
        internal static VocabIndexSelection ReadVocabIndexSelection(System.IO.BinaryReader reader, int fieldCount)
        {
            int position, count;
            int[] indices;
            int vocabLength;
            int fieldIndex = reader.ReadInt32();
            vocabLength = reader.ReadInt32();
            count = reader.ReadInt32();
            object[] args;
            string msg;
            // A negative count throws before any allocation; a count larger than the remaining
            // data makes a later ReadInt32 fail at the end of the stream.
            if (count < 0)
            {
                args = new object[]{LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, FormatStringSource.awh(-1288353294),
            count};
                msg = string.Format(FormatStringSource.awh(-1288353282), args);
                throw new ArgumentException(msg, FormatStringSource.awh(-1288353294));
            }
            indices = new int[count];
            for (position = 0; position < indices.Length; position = position + 1)
            {
                indices[position] = ReadBoundedIndex(reader, vocabLength, position);
            }
            return new VocabIndexSelection(fieldIndex, vocabLength, indices);
        }
        /// <summary>
        /// Reads the selection a result conversion takes as base64 (ComputationResultConverter's filter), written as a
        /// binary writer writes it: the dataset width and length, whether it is sorted and then the sort's field index and
        /// order tag (0 ascending, 1 descending), the number of field selections and each of them as
        /// ReadVocabIndexSelection reads it.
        /// </summary>
        public static DatasetIndexSelection ReadSelectionFromBase64(string base64)
        {
            // Convert.FromBase64String throws a FormatException on malformed input; the using
            // declaration disposes the reader and its stream when the method returns.
            using var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(Convert.FromBase64String(base64)));
            int width = reader.ReadInt32();
            int length = reader.ReadInt32();
            FSharpOption<FSProfiling.Domain.SortInfo> sorting = null;
            if (reader.ReadBoolean())
            {
                int sortField = reader.ReadInt32();
                // Any order tag other than 1 is read as ascending.
                sorting = FSharpOption<FSProfiling.Domain.SortInfo>.Some(new FSProfiling.Domain.SortInfo(sortField,
                    reader.ReadInt32() == 1 ? FSProfiling.Domain.SortOrder.Desc : FSProfiling.Domain.SortOrder.Asc));
            }
            var selections = new VocabIndexSelection[reader.ReadInt32()];
            for (int i = 0; i < selections.Length; i++)
            {
                selections[i] = ReadVocabIndexSelection(reader, width);
            }
            return new DatasetIndexSelection(sorting, selections, width, length);
        }

        /// <summary>
        /// Applies the filters and the sort order of the selection to the fields of the dataset.
        /// </summary>
        /// <param name="dset">dataset provider</param>
        /// <param name="selection">current selection object</param>
        /// <param name="token">The cancelation token</param>
        /// <returns></returns>
        public static Field[] ProjectSelection(CancellationToken token, Dataset dset, DatasetIndexSelection selection)
        {
            FSharpOption<int[]> view;
            Field[] fields;
            BitArrayInline[] vectors;
            int length = dset.Length;
            fields = dset.Fields;
            // The selection is validated against the dataset before its field indices are used to
            // look up fields.
            if (false == selection.IsValid(dset))
            {
                throw new Exception(FormatStringSource.awh(-1288371513));
            }
            // Each field selection becomes a row vector in parallel, and Choose with
            // IdentityOption keeps only the Some results.
            vectors = ArrayModule.Choose<FSharpOption<BitArrayInline>, BitArrayInline>(IdentityOption.Instance,
                                      ArrayModule.Parallel.Map<VocabIndexSelection, FSharpOption<BitArrayInline>>(new SelectionMapper(token, fields), selection.vocabSelections));
            FSharpOption<BitArrayInline> filter;
            // With several vectors, an all-ones accumulator sized to the dataset length is ANDed
            // with each one, so a row survives only if every selection keeps it. For example, rows
            // {0,2} and {2,3} leave {2}.
            if (vectors.Length > 1)
            {
                int words;
                if (length > 0)
                {
                    words = (length - 1 >> 5) + 1;
                }
                else
                {
                    words = 0;
                }
                var accumulator = new BitArrayInline(ArrayModule.Create<uint>(words, uint.MaxValue), length);
                // The folder mutates the accumulator in place and returns it, so the fold's return
                // value can be ignored.
                ArrayModule.Fold<BitArrayInline, BitArrayInline>(new BitArrayAndFolder(token), accumulator, vectors);
                filter = FSharpOption<BitArrayInline>.Some(accumulator);
            }
            else if (vectors.Length == 1)
            {
                filter = FSharpOption<BitArrayInline>.Some(vectors[0]);
            }
            else
            {
                // With no vectors no filter is passed on.
                filter = null;
            }
            FSharpOption<FSProfiling.Domain.SortInfo> sortInfo = selection.sorting;
            FSharpOption<Tuple<Field, FSProfiling.Domain.SortInfo>> sortField = null;
            FSharpOption<FSProfiling.Domain.DatasetSorting> sorting = null;
            if (sortInfo != null)
            {
                FSProfiling.Domain.SortInfo sort = sortInfo.Value;
                // A sort field index outside the field array is ignored and the rows stay
                // unsorted.
                if (sort.fieldIndex >= 0 && sort.fieldIndex < fields.Length)
                {
                    sortField = FSharpOption<Tuple<Field, FSProfiling.Domain.SortInfo>>.Some(new Tuple<Field, FSProfiling.Domain.SortInfo>(fields[sort.fieldIndex], sort));
                }
            }
            // compute the sorted vector of rows 
            if (sortField != null)
            {
                Tuple<Field, FSProfiling.Domain.SortInfo> target = sortField.Value;
                FSharpOption<int[]> order = SortIndices(token, target.Item1, target.Item2);
                // SortIndices returns None for constant columns, and then no sorting is built.
                if (order != null)
                {
                    sorting = FSharpOption<FSProfiling.Domain.DatasetSorting>.Some(new FSProfiling.Domain.DatasetSorting(target.Item2, order.Value));
                }
            }
            view = DatasetProfileInfoModule.calculateViewVector(token, filter, sorting);
            // When no view vector is produced, the dataset's fields are returned as they are.
            if (view != null)
            {
                int[] rows = view.Value;
                return (new DatasetProjection(rows, dset) as IDataset).ToFields(token);
            }
            return fields;
        }

        /// <summary>
        /// Fold step that ANDs one row vector into the accumulator word by word and checks for
        /// cancellation once per vector. The loop runs over the accumulator's words, so each vector
        /// needs at least that many.
        /// </summary>
        internal sealed class BitArrayAndFolder : OptimizedClosures.FSharpFunc<BitArrayInline, BitArrayInline, BitArrayInline>
        {
            public CancellationToken token;

            internal BitArrayAndFolder(CancellationToken token)
            {
                this.token = token;
            }

            public override BitArrayInline Invoke(BitArrayInline accumulator, BitArrayInline vector)
            {
                token.ThrowIfCancellationRequested();
                for (int k = 0; k < accumulator.Array.Length; k = k + 1)
                {
                    accumulator.Array[k] = accumulator.Array[k] & vector.Array[k];
                }
                return accumulator;
            }
        }

        internal sealed class VocabularyComparer : OptimizedClosures.FSharpFunc<int, int, int>
        {
            public CancellationToken token;
            public FSProfiling.Domain.SortOrder sortOrder;
            public CompressedColumn Column;

            internal VocabularyComparer(CancellationToken token, FSProfiling.Domain.SortOrder sortOrder, CompressedColumn column)
            {
                this.token = token;
                this.sortOrder = sortOrder;
                Column = column;
            }

            /// <summary>
            /// Reads a row's fixed-width code from the packed ulong array. With width 5 and row 13,
            /// the bit offset 65 gives word 1 and shift 1, and the code fits in one word and is
            /// masked. With row 12, the offset 60 leaves 4 bits in word 0, so the low 4 bits come
            /// from word 0 and the fifth bit from word 1, shifted left by 4.
            /// </summary>
            private static int ReadCode(CompressedBitArray vector, int row)
            {
                ulong position = (ulong)row;
                // Rows at or beyond the vector's count throw before any word is read.
                if (position >= vector.CountUL)
                {
                    throw new IndexOutOfRangeException();
                }
                ulong bitOffset = position * vector.BitWidthUL;
                int shift = (int)(bitOffset & 63UL);
                int word = (int)(bitOffset >> 6);
                ulong[] words = vector.Array;
                int width = vector.BitWidth;
                int available = 64 - shift;
                ulong value;
                if (width > available)
                {
                    ulong low = words[word] >> shift;
                    ulong high = words[word + 1] & ((1UL << (width - available)) - 1UL);
                    value = low | (high << available);
                }
                else
                {
                    value = (words[word] >> shift) & vector.Mask;
                }
                return (int)value;
            }

            /// <summary>
            /// Equal codes return 0 without a vocabulary lookup; otherwise the rows compare by the
            /// vocabulary values their codes point to.
            /// </summary>
            public override int Invoke(int lhs, int rhs)
            {
                int left = ReadCode(Column.Vector, lhs);
                int right = ReadCode(Column.Vector, rhs);
                token.ThrowIfCancellationRequested();
                if (left == right)
                {
                    return 0;
                }
                else if (sortOrder.Tag == 1)
                {
                    return Column.Vocabulary[right].CompareTo(Column.Vocabulary[left]);
                }
                else
                {
                    return Column.Vocabulary[left].CompareTo(Column.Vocabulary[right]);
                }
            }
        }

        /// <summary>
        /// Finds the field by the selection's field index in the dataset's fields. It is called
        /// concurrently by Parallel.Map and only reads its fields.
        /// </summary>
        internal sealed class SelectionMapper : FSharpFunc<VocabIndexSelection, FSharpOption<BitArrayInline>>
        {
            public CancellationToken token;
            public Field[] origFields;

            internal SelectionMapper(CancellationToken token, Field[] origFields)
            {
                this.token = token;
                this.origFields = origFields;
            }

            public override FSharpOption<BitArrayInline> Invoke(VocabIndexSelection selection)
            {
                return CalculateVocabVector(token, origFields[selection.fieldIndex], selection);
            }
        }

        /// <summary>
        /// Returns the option unchanged, so Choose keeps Some values and drops None; one shared
        /// instance serves every call.
        /// </summary>
        internal sealed class IdentityOption : FSharpFunc<FSharpOption<BitArrayInline>, FSharpOption<BitArrayInline>>
        {
            internal static readonly IdentityOption Instance = new IdentityOption();

            internal IdentityOption()
            {
            }

            public override FSharpOption<BitArrayInline> Invoke(FSharpOption<BitArrayInline> option)
            {
                return option;
            }
        }
    }
}
