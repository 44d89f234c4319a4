/*
 * Builds the index vectors and selection bits that filter a field's vocabulary of unique values.
 * mapViaArray rewrites a compressed vector of indices by sending each one through a lookup array.
 * The three text predicates test one vocabulary entry per call and check for cancellation on every
 * call. InitFilterVectorIgnoreCase returns every index when there is no filter text and otherwise
 * hands off to ComputeFilterVector. FillSelectionVector sets bits for the unique values that match
 * a metadata category, using the caller's lookup delegates and, for the extreme-value cases, the
 * field's profile.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux;
using Morph.DataServices.Aux.Utils;
using Morph.FSContracts.Profiling.Views;

namespace Morph.FSContracts.Profiling
{
    public static partial class FieldFiltering
    {

        /// <summary>
        /// Вычислить новый вектор индексов, связанных с
        /// постобработанными данными.
        /// </summary>
        public static CompressedBitArray mapViaArray(CompressedBitArray bitVector, int maxInt, int[] array)
        {
            // Reads the stored integers in batches rather than one at a time. For example, if the
            // vector holds [2,0,1] and array is [5,7,9], the output holds [9,5,7]. Each stored
            // value must be a valid index into array.
            var reader = new BatchCompressedIntReader(bitVector.Array, bitVector.BitWidth, bitVector.Length);

            // The output always has the same count as the input, because every input value
            // produces exactly one output value. maxInt is passed to the compressor as its value
            // bound.
            var compressor = new IntCompressor(bitVector.Length, maxInt);
            // The buffer reference is taken once, before the loop. After each ReadBatch only the
            // first readCnt entries are read, so this code relies on ReadBatch refilling this same
            // array.
            var buffer = reader.Buffer;

            while (reader.CanRead())
            {
                var readCnt = reader.ReadBatch();

                for (int i = 0; i < readCnt; i++)
                {
                    compressor.Add(array[buffer[i]]);
                }

            }

            // Trim mode is requested when packing finishes. The returned data, bit width and count
            // are then wrapped into the result.
            var compressionResult = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            return CompressedBitArray.create(
                compressionResult.Data,
                compressionResult.BitWidth,
                compressionResult.Count
                );
        }


        /// <summary>
        /// Checks cancellation before every lookup, so a caller that runs this predicate over many
        /// indices can be stopped between items. The match is an ordinal substring search that
        /// ignores case. An empty filterText matches every entry, because IndexOf of an empty
        /// string returns 0.
        /// </summary>
        internal static bool MatchesLoweredFilter(CancellationToken token, IFacetVocabularyProxy vocabulary, string filterText, int index)
        {
            token.ThrowIfCancellationRequested();
            return vocabulary.UsedVocabCellByIdx(index).Content.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
        }


        /// <summary>
        /// Uses the same cancellation check and the same case-insensitive ordinal substring test as
        /// MatchesLoweredFilter.
        /// </summary>
        internal static bool ContainsFilterText(CancellationToken token, IFacetVocabularyProxy vocabulary, string filterText, int index)
        {
            token.ThrowIfCancellationRequested();
            return vocabulary.UsedVocabCellByIdx(index).Content.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
        }


        /// <summary>
        /// Works like ContainsFilterText, but any cell tagged as a number is rejected before its
        /// text is searched.
        /// </summary>
        internal static bool ContainsTextNonNumeric(CancellationToken token, IFacetVocabularyProxy vocabulary, string filterText, int index)
        {
            token.ThrowIfCancellationRequested();
            var cell = vocabulary.UsedVocabCellByIdx(index);
            return cell.Tag != Cell.Tags.Number && cell.Content.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
        }


        /// <summary>
        /// Application of a filter to a field.
        /// </summary>
        /// <param name="token">Cancellation token.</param>
        /// <param name="filter">The filter to apply.</param>
        /// <param name="fld">The Field.</param>
        /// <returns>New vector of indices.</returns>
        public static int[] InitFilterVectorIgnoreCase(
            CancellationToken token,
            string filter,
            IFacetVocabularyProxy fld)
        {
            /// Приводим к нижнему регистру разбираемый текст, это необходимо для того,
            /// чтобы искать фильтр в тексте независимо от регистра
            var filterLowered = filter?.ToLowerInvariant();
            // maxSize bounds the identity vector that is returned when no filter is given, and it
            // is also passed on to ComputeFilterVector.
            var maxSize = fld.UsedVocabularySize;
            // A null or empty filter selects every entry. Because of this check, filterLowered is
            // only used when it is non-null.
            if (string.IsNullOrEmpty(filter))
            {
                // A negative vocabulary size is rejected with an ArgumentException instead of
                // failing later at array allocation.
                if (maxSize < 0)
                {
                    var str1 = string.Format(FormatStringSource.awh(-1288353282), LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, FormatStringSource.awh(-1288353294), maxSize);
                    throw new ArgumentException(str1, FormatStringSource.awh(-1288353294));
                }
                else
                {
                    // Builds the identity mapping. For example, a maxSize of 3 gives [0,1,2], and
                    // a maxSize of 0 gives an empty array.
                    var result = new int[maxSize];
                    for (var it = 0; it < result.Length; it++)
                    {
                        result[it] = it;
                    }
                    return result;
                }
            }
            else
            {

                // The final argument to ComputeFilterVector is passed as null.
                return ComputeFilterVector(token, filter, fld, filterLowered, maxSize, null);
            }
        }


        /// <summary>
        /// Установить признак выбранности элемента выборки по метаданным.
        /// Element of selection is selected by this function if it has some property(a state) of metadataSelection
        /// and the result of this function will be marked it as isSelected.
        /// </summary>
        /// <param name="field">Selected field.</param>
        /// <param name="uniqueValuesCount">Count of unique values.</param>
        /// <param name="selVec">Selection indicator vector.</param>
        /// <param name="metadataSelection">Parameters of metadata selection.</param>
        /// <param name="isSelected">The indicator of selection: if it's true then
        /// for all elements with given metadata will be set an indicator is on, otherwise off. </param>
        /// <param name="getCellByUniqueValueIndex">Function to get Cell by unique values index</param>
        /// <param name="totalCountGetter">Function to get total count by unique values index</param>
        public static void FillSelectionVector(Field field, BitSet selVec, TableMetadataSelection metadataSelection,
            bool isSelected, int uniqueValuesCount,
            Func<int, Cell> getCellByUniqueValueIndex,
            Func<int, int> totalCountGetter)
        {
            // No cancellation token is supplied here, so the profile lookups in cases 8 to 11
            // cannot be cancelled.
            var token = CancellationToken.None;
            // Each case scans unique-value indices from 0 to uniqueValuesCount-1 and writes
            // isSelected only where the condition holds. Bits for values that do not match are
            // left unchanged, so repeated calls build up on earlier selections. Tag 2 and any tag
            // not listed fall through to the default case.
            switch (metadataSelection.Tag)
            {

                // Tags 0 and 1 are handled the same way: a value is chosen when its total count is
                // exactly 1.
                case 0:
                case 1:
                    {
                        for (var it = 0; it < uniqueValuesCount; it++)
                        {
                            var tc = totalCountGetter(it);
                            if ((tc == 1))
                            {
                                selVec.Set(it, isSelected);
                            }
                        }

                        break;
                    }

                case 3:
                    {
                        for (var it = 0; it < uniqueValuesCount; it++)
                        {
                            var cell = getCellByUniqueValueIndex(it);
                            // Chooses only cells tagged as text, so numbers, errors and empty
                            // cells are skipped.
                            if ((cell.Tag == Cell.Tags.Text))
                            {
                                selVec.Set(it, isSelected);
                            }
                        }

                        break;
                    }

                case 4:
                    {
                        for (var it = 0; it < uniqueValuesCount; it++)
                        {
                            var cell = getCellByUniqueValueIndex(it);
                            // Chooses only cells tagged as errors.
                            if ((cell.Tag == Cell.Tags.Error))
                            {
                                selVec.Set(it, isSelected);
                            }
                        }

                        break;
                    }

                case 5:
                    {
                        for (var it = 0; it < uniqueValuesCount; it++)
                        {
                            var cell = getCellByUniqueValueIndex(it);
                            // Chooses every numeric cell, whether integral or fractional.
                            if ((cell.Tag == Cell.Tags.Number))
                            {
                                selVec.Set(it, isSelected);
                            }
                        }

                        break;
                    }

                case 6:
                    {
                        for (var it = 0; it < uniqueValuesCount; it++)
                        {
                            var cell = getCellByUniqueValueIndex(it);
                            if ((cell.Tag == Cell.Tags.Number))
                            {
                                // Chooses a numeric cell only when Helper.isIntegral accepts its
                                // decimal value.
                                if (Helper.isIntegral(((Cell.Number)cell).Item))
                                {
                                    selVec.Set(it, isSelected);
                                }
                            }
                        }

                        break;
                    }

                case 7:
                    {
                        for (var it = 0; it < uniqueValuesCount; it++)
                        {
                            var cell = getCellByUniqueValueIndex(it);
                            if ((cell.Tag == Cell.Tags.Number))
                            {
                                var d = ((Cell.Number)cell).Item;
                                // A value has a fractional part when truncating it changes it. For
                                // example, 2.5 truncates to 2 and is chosen, while -1.0 truncates
                                // to -1 and is not.
                                if ((decimal.Truncate(d) != d))
                                {
                                    selVec.Set(it, isSelected);
                                }
                            }
                        }

                        break;
                    }

                case 8:
                    {

                        {
                            // The profile's maximum is fetched once, before the loop, and wrapped
                            // as a Number cell so that it can be compared structurally with each
                            // unique value.
                            var max = Cell.NewNumber(field.GetProfile(token).MaxNumber);
                            for (var it = 0; it < uniqueValuesCount; it++)
                            {
                                if ((getCellByUniqueValueIndex(it).Equals(max, LanguagePrimitives.GenericEqualityComparer)))
                                {
                                    selVec.Set(it, isSelected);
                                }
                            }
                        }
                        break;
                    }

                case 9:
                    {

                        {
                            // Works like the maximum case, but compares each unique value with the
                            // profile's minimum number.
                            var min = Cell.NewNumber(field.GetProfile(token).MinNumber);
                            for (var it = 0; it < uniqueValuesCount; it++)
                            {
                                if ((getCellByUniqueValueIndex(it).Equals(min, LanguagePrimitives.GenericEqualityComparer)))
                                {
                                    selVec.Set(it, isSelected);
                                }
                            }
                        }
                        break;
                    }

                case 10:
                    {
                        // Chooses text cells whose length equals the profile's maximum text
                        // length. For example, with a maximum of 5, "apple" is chosen and "pear"
                        // is not.
                        var len = field.GetProfile(token).MaxTextLength;
                        for (var it = 0; it < uniqueValuesCount; it++)
                        {
                            var cell = getCellByUniqueValueIndex(it);
                            if ((cell.Tag == Cell.Tags.Text))
                            {
                                if ((((Cell.Text)cell).Item.Length == len))
                                {
                                    selVec.Set(it, isSelected);
                                }
                            }
                        }

                        break;
                    }

                case 11:
                    {
                        // Works like case 10, but compares each text length with the profile's
                        // minimum text length.
                        var len = field.GetProfile(token).MinTextLength;
                        for (var it = 0; it < uniqueValuesCount; it++)
                        {
                            var cell = getCellByUniqueValueIndex(it);
                            if ((cell.Tag == Cell.Tags.Text))
                            {
                                if ((((Cell.Text)cell).Item.Length == len))
                                {
                                    selVec.Set(it, isSelected);
                                    selVec.Set(it, isSelected);
                                }
                            }
                        }

                        break;
                    }


                default:
                    {
                        for (var it = 0; it < uniqueValuesCount; it++)
                        {
                            var cell = getCellByUniqueValueIndex(it);
                            // Chooses unique values that are equal to Cell.Nothing under F#
                            // structural equality.
                            if (cell.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
                            {
                                selVec.Set(it, isSelected);
                            }
                        }

                        break;
                    }
            }
        }
    }
}
