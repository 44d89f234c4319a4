/*
 * An immutable record holding a ulong word array and five size numbers: the bit width and the
 * count, each as int and as ulong, plus a mask. It also has the full set of structural equality,
 * ordering and hashing members. Equals, CompareTo and GetHashCode all read the same six fields, so
 * records that are equal hash alike. The word array is compared and hashed by content through F#'s
 * generic comparers, not by reference. Ordering is lexicographic: the words first, then BitWidth,
 * Count, CountUL, BitWidthUL and Mask.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using LanguagePrimitives = Microsoft.FSharp.Core.LanguagePrimitives;
using HashCompare = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;
using ExtraTopLevelOperators = Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Morph.FSContracts
{
    [Serializable,
     CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CompressedBitArrayRecord :
      IEquatable<CompressedBitArrayRecord>,
      IStructuralEquatable,
      IComparable<CompressedBitArrayRecord>,
      IComparable,
      IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ulong[] words;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int bitWidthValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int countValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ulong countUlValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ulong bitWidthUlValue;
        /// <summary>
        /// Stored exactly as passed; it is not derived from the bit width here.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ulong maskValue;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public ulong[] Array => words;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int BitWidth => bitWidthValue;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int Count => countValue;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public ulong CountUL => countUlValue;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public ulong BitWidthUL => bitWidthUlValue;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public ulong Mask => maskValue;

        /// <summary>
        /// No argument is validated, including whether bitWidth agrees with bitWidthUL and count
        /// with countUL.
        /// </summary>
        public CompressedBitArrayRecord(ulong[] array, int bitWidth, int count, ulong countUL, ulong bitWidthUL, ulong mask)
        {
            words = array;
            bitWidthValue = bitWidth;
            countValue = count;
            countUlValue = countUL;
            bitWidthUlValue = bitWidthUL;
            maskValue = mask;
        }
        public override string ToString()
        {
            // Builds the text with F#'s printf machinery, applying the %+A structured format to
            // this record.
            var format = new PrintfFormat<FSharpFunc<CompressedBitArrayRecord,string>, Unit, string, string, CompressedBitArrayRecord>("%+A");
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CompressedBitArrayRecord, string>>(format).Invoke(this);
        }

        /// <summary>
        /// Returns the first non-zero result in key order (words, bitWidth, count, countUL,
        /// bitWidthUL, mask), or the mask result when all earlier keys tie; a null obj gives 1, so
        /// null sorts before any record.
        /// </summary>
        public int CompareTo(CompressedBitArrayRecord obj)
        {
            if (this as CompressedBitArrayRecord != null)
            {
                if (obj as CompressedBitArrayRecord != null)
                {
                    // A non-zero result for the words decides the order, and no later field is
                    // read.
                    int num = HashCompare.GenericComparisonWithComparerIntrinsic<ulong[]>(LanguagePrimitives.GenericComparer, words, obj.words);

                    if (num >= 0)
                    {
                        if (num <= 0)
                        {
                            int num2;
                            IComparer genericComparer = LanguagePrimitives.GenericComparer;
                            int num3 = bitWidthValue;
                            int num4 = obj.bitWidthValue;
                            // bitWidth uses a direct three-way test rather than the comparer; for
                            // example, 3 against 5 gives -1, which is returned without reading
                            // Count.
                            if (num3 < num4)
                            {
                                num2 = -1;
                            }
                            else
                            {
                                num2 = num3 > num4 ? 1 : 0;
                            }
                            int num5 = num2;

                            if (num5 >= 0)
                            {
                                if (num5 <= 0)
                                {
                                    // The remaining numbers are boxed into
                                    // GenericComparer.Compare, whose sign matches the numeric
                                    // comparison for int and ulong.
                                    num5 = LanguagePrimitives.GenericComparer.Compare(countValue, obj.countValue);

                                    if (num5 >= 0)
                                    {
                                        if (num5 <= 0)
                                        {
                                            num5 = LanguagePrimitives.GenericComparer.Compare(countUlValue, obj.countUlValue);

                                            if (num5 >= 0)
                                            {
                                                if (num5 <= 0)
                                                {
                                                    num5 = LanguagePrimitives.GenericComparer.Compare(bitWidthUlValue, obj.bitWidthUlValue);
                                                    if (num5 >= 0)
                                                    {
                                                        if (num5 <= 0)
                                                        {
                                                            // Mask is the last key, so its result is returned as
                                                            // is, including 0 when the records tie on every
                                                            // field.
                                                            return LanguagePrimitives.GenericComparer.Compare(maskValue, obj.maskValue);
                                                        }
                                                        else
                                                        {
                                                            return num5;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        return num5;
                                                    }
                                                }
                                                else
                                                {
                                                    return num5;
                                                }
                                            }
                                            else
                                            {
                                                return num5;
                                            }
                                        }
                                        else
                                        {
                                            return num5;
                                        }
                                    }
                                    else
                                    {
                                        return num5;
                                    }
                                }
                                else
                                {
                                    return num5;
                                }
                            }
                            else
                            {
                                return num5;
                            }
                        }
                        else
                        {
                            return num;
                        }
                    }
                    else
                    {
                        return num;
                    }
                }
                else
                {
                    // obj is null here, so a non-null record counts as greater.
                    return 1;
                }
            }
            else if (obj as CompressedBitArrayRecord != null)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for an object of another type; null casts to null
        /// and gets 1 from the typed overload.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((CompressedBitArrayRecord)obj);
        }

        /// <summary>
        /// Uses the same key order as the typed CompareTo, but the words and every number except
        /// bitWidth go through the caller's comp; bitWidth is still compared directly.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            // Casting up front means an object of another type throws before anything is compared.
            var tupledArg = ((CompressedBitArrayRecord)obj);
            if (this as CompressedBitArrayRecord != null)
            {
                if ((CompressedBitArrayRecord)obj as CompressedBitArrayRecord != null)
                {
                    int num = HashCompare.GenericComparisonWithComparerIntrinsic<ulong[]>(comp, words, tupledArg.words);
                    if (num >= 0)
                    {
                        if (num <= 0)
                        {
                            int num2;
                            int num3 = bitWidthValue;
                            int num4 = tupledArg.bitWidthValue;
                            if (num3 < num4)
                            {
                                num2 = -1;
                            }
                            else
                            {
                                num2 = num3 > num4 ? 1 : 0;
                            }
                            int num5 = num2;
                            if (num5 >= 0)
                            {
                                if (num5 <= 0)
                                {
                                    num = comp.Compare(countValue, tupledArg.countValue);
                                    if (num >= 0)
                                    {
                                        if (num <= 0)
                                        {
                                            num = comp.Compare(countUlValue, tupledArg.countUlValue);
                                            if (num >= 0)
                                            {
                                                if (num <= 0)
                                                {
                                                    num = comp.Compare(bitWidthUlValue, tupledArg.bitWidthUlValue);
                                                    if (num >= 0)
                                                    {
                                                        if (num <= 0)
                                                        {
                                                            return comp.Compare(maskValue, tupledArg.maskValue);
                                                        }
                                                        else
                                                        {
                                                            return num;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        return num;
                                                    }
                                                }
                                                else
                                                {
                                                    return num;
                                                }
                                            }
                                            else
                                            {
                                                return num;
                                            }
                                        }
                                        else
                                        {
                                            return num;
                                        }
                                    }
                                    else
                                    {
                                        return num;
                                    }
                                }
                                else
                                {
                                    return num5;
                                }
                            }
                            else
                            {
                                return num5;
                            }
                        }
                        else
                        {
                            return num;
                        }
                    }
                    else
                    {
                        return num;
                    }
                }
                else
                {
                    return 1;
                }
            }
            else if ((CompressedBitArrayRecord)obj as CompressedBitArrayRecord != null)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Goes through F#'s generic equality comparer, which for this IStructuralEquatable type
        /// comes back to GetHashCode(IEqualityComparer) below.
        /// </summary>
        public override int GetHashCode()
        {
            return LanguagePrimitives.GenericEqualityComparer.GetHashCode(this);
        }

        /// <summary>
        /// Starts from 0 and folds the six fields in reverse key order; each step sets num =
        /// -1640531527 + (value + (num &lt;&lt; 6) + (num &gt;&gt; 2)), wrapping on overflow in the
        /// default unchecked context.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this as CompressedBitArrayRecord != null)
            {
                int num = 0;
                ulong num2 = maskValue;
                // A ulong enters as the XOR of its low and high 32 bits; a mask of
                // 0x0000000100000002 contributes 2 ^ 1 = 3, so this first step gives -1640531527 +
                // 3 = -1640531524.
                num = -1640531527 + (((int)num2 ^ (int)(num2 >> 32)) + ((num << 6) + (num >> 2)));
                num2 = bitWidthUlValue;
                num = -1640531527 + (((int)num2 ^ (int)(num2 >> 32)) + ((num << 6) + (num >> 2)));
                num2 = countUlValue;
                num = -1640531527 + (((int)num2 ^ (int)(num2 >> 32)) + ((num << 6) + (num >> 2)));
                // The int fields enter unchanged.
                num = -1640531527 + (countValue + ((num << 6) + (num >> 2)));
                num = -1640531527 + (bitWidthValue + ((num << 6) + (num >> 2)));
                // The words are hashed by content through comp and folded in last, so distinct
                // arrays with equal elements give equal hashes, in line with Equals.
                return -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<ulong[]>(comp, words) + ((num << 6) + (num >> 2)));
            }
            return 0;
        }

        /// <summary>
        /// Null or any other type gives false before the typed Equals runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            var tupledArg = obj as CompressedBitArrayRecord;
            if (tupledArg != null)
            {
                CompressedBitArrayRecord obj2 = tupledArg;
                return this.Equals(obj2);
            }
            return false;
        }
        /// <summary>
        /// The caller's comparer applies to the words only; the five numbers are tested with ==,
        /// stopping at the first difference.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this as CompressedBitArrayRecord != null)
            {
                var tupledArg = obj as CompressedBitArrayRecord;
                if (tupledArg != null)
                {
                    if (HashCompare.GenericEqualityWithComparerIntrinsic<ulong[]>(comp, words, tupledArg.words))
                    {
                        if (bitWidthValue == tupledArg.bitWidthValue)
                        {
                            if (countValue == tupledArg.countValue)
                            {
                                if (countUlValue == tupledArg.countUlValue)
                                {
                                    if (bitWidthUlValue == tupledArg.bitWidthUlValue)
                                    {
                                        if (maskValue == tupledArg.maskValue)
                                        {
                                            return true;
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj as CompressedBitArrayRecord == null;
            }
        }

        /// <summary>
        /// Compares the words element by element through F#'s structural equality, so two distinct
        /// arrays with the same elements count as equal; the five numbers follow in key order, and
        /// a null obj gives false.
        /// </summary>
        public bool Equals(CompressedBitArrayRecord obj)
        {
            if (this as CompressedBitArrayRecord != null)
            {
                if (obj as CompressedBitArrayRecord != null)
                {
                    if (HashCompare.GenericEqualityERIntrinsic<ulong[]>(words, obj.words))
                    {
                        if (bitWidthValue == obj.bitWidthValue)
                        {
                            if (countValue == obj.countValue)
                            {
                                if (countUlValue == obj.countUlValue)
                                {
                                    if (bitWidthUlValue == obj.bitWidthUlValue)
                                    {
                                        if (maskValue == obj.maskValue)
                                        {
                                            return true;
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj as CompressedBitArrayRecord == null;
            }
        }
    }
}
