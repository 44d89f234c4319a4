/*
 * Holds profiling results as two record-like classes. DatasetSorting pairs a SortInfo with an int
 * array, and FieldProfileInfo bundles a profiled Field with optional selection bits, two count
 * arrays, a Cell vocabulary, an optional vocabulary vector and a flag. Both compare their members
 * through F# LanguagePrimitives generic equality and hashing, so arrays and options are matched by
 * content rather than by reference. DatasetSorting also defines an ordering: SortInfo decides
 * first and the int array only breaks ties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Profiling.Domain {
    /// <summary>
    /// Supports equality, hashing and ordering, so instances can be sorted and used as dictionary
    /// or set keys as long as their members are not changed meanwhile.
    /// </summary>
    [Serializable]
    public sealed class DatasetSorting : IEquatable<DatasetSorting>, IStructuralEquatable, IComparable<DatasetSorting>, IComparable, IStructuralComparable {

        /// <summary>
        /// Both fields are internal, so code in the same assembly can replace them; every
        /// comparison, equality and hash reads them again through the properties.
        /// </summary>
        internal SortInfo sortInfo;
        internal int[] sortVector;

        /// <summary>
        /// Stores the array reference as given, so later writes to that array by the caller change
        /// this instance's equality, ordering and hash.
        /// </summary>
        public DatasetSorting(SortInfo sortInfo, int[] sortVector) {
            this.sortInfo = sortInfo;
            this.sortVector = sortVector;
        }

        public SortInfo SortInfo => sortInfo;

        public int[] SortVector => sortVector;

        /// <summary>
        /// Builds text through F# printf formatting with a format taken from FormatStringSource;
        /// FieldProfileInfo passes the same key.
        /// </summary>
        public override string ToString()
            => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DatasetSorting, string>>(
                new PrintfFormat<FSharpFunc<DatasetSorting, string>, Unit, string, string, DatasetSorting>(FormatStringSource.awh(-1288353767))).Invoke(this);

        /// <summary>
        /// Returns a negative, zero or positive result, as IComparable requires, using F#'s generic
        /// comparer for both members.
        /// </summary>
        public int CompareTo(DatasetSorting obj) {
            if (this != null) {
                if (obj != null) {
                    DatasetSorting datasetSorting = obj;
                    // Any nonzero result from SortInfo is returned unchanged, so the sort vectors
                    // are never looked at unless the SortInfo values tie.
                    int num = this.SortInfo.CompareTo(datasetSorting.SortInfo, LanguagePrimitives.GenericComparer);
                    if (num < 0) {
                        return num;
                    }
                    if (num > 0) {
                        return num;
                    }
                    // Ties on SortInfo are settled by comparing the int arrays with F# generic
                    // array comparison.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(LanguagePrimitives.GenericComparer, this.SortVector, datasetSorting.SortVector);
                }
                // A null other sorts before any instance, so this instance counts as greater.
                return 1;
            }
            if (obj != null)
                return -1;
            return 0;
        }

        /// <summary>
        /// The cast throws InvalidCastException for objects of another type; null passes through
        /// and yields 1 from the typed overload.
        /// </summary>
        public int CompareTo(object obj)
            => this.CompareTo((DatasetSorting)obj);

        /// <summary>
        /// Same ordering as the typed CompareTo, but the caller's comparer is handed down to both
        /// the SortInfo and the array comparison instead of GenericComparer.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) {
            DatasetSorting datasetSorting = (DatasetSorting)obj;
            if (!(this is null)) {
                if (datasetSorting != null) {
                    int num = this.SortInfo.CompareTo(datasetSorting.SortInfo, comp);
                    if (num < 0) {
                        return num;
                    }
                    if (num > 0) {
                        return num;
                    }
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(comp, this.SortVector, datasetSorting.SortVector);
                }
                return 1;
            }
            if (datasetSorting != null)
                return -1;
            return 0;
        }

        /// <summary>
        /// Mixes member hashes into a running value, SortVector first and SortInfo second, so
        /// swapping the members' values changes the result.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) {
            if (this != null) {
                int num = 0;
                // With num at 0 both shifts give 0, so after this step num is the fixed constant
                // plus the array's content hash; the next step adds the SortInfo hash to the
                // constant, num shifted left by 6 and num shifted right by 2.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, this.SortVector) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this.SortInfo.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return num;
            }
            return 0;
        }

        /// <summary>
        /// Uses F#'s generic equality comparer so the array is hashed by its contents, matching the
        /// content-based Equals.
        /// </summary>
        public override int GetHashCode()
            => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// The as-cast turns null and objects of other types into null, so both return false rather
        /// than throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) {
            DatasetSorting datasetSorting = obj as DatasetSorting;
            if (!(datasetSorting is null))
                return this.Equals(datasetSorting, comp);
            return false;
        }

        /// <summary>
        /// Compares SortInfo first and only then the arrays element by element, both with the
        /// supplied comparer.
        /// </summary>
        public bool Equals(DatasetSorting obj, IEqualityComparer comp) {
            if (this != null) {
                if (obj != null) {
                    DatasetSorting datasetSorting = obj;
                    if (this.SortInfo.Equals((object)datasetSorting.SortInfo, comp))
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, this.SortVector, datasetSorting.SortVector);
                    return false;
                }
                return false;
            }
            if (obj == null)
                return true;
            return false;
        }

        /// <summary>
        /// Uses the equivalence-relation form of F# generic equality for the arrays, the form used
        /// by plain Equals calls.
        /// </summary>
        public bool Equals(DatasetSorting obj) {
            if (this != null) {
                if (obj != null) {
                    DatasetSorting datasetSorting = obj;
                    if (this.SortInfo.Equals((object)datasetSorting.SortInfo))
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(this.SortVector, datasetSorting.SortVector);
                    return false;
                }
                return false;
            }
            if (obj == null)
                return true;
            return false;
        }

        /// <summary>
        /// Null and objects of other types give false; anything else goes to the typed overload.
        /// </summary>
        public override bool Equals(object obj) {
            DatasetSorting datasetSorting = obj as DatasetSorting;
            if (!(datasetSorting is null))
                return this.Equals(datasetSorting);
            return false;
        }
    }



    /// <summary>
    /// Offers equality and hashing but no ordering, so instances can act as keys but cannot be
    /// sorted through IComparable.
    /// </summary>
    [Serializable]
    public sealed class FieldProfileInfo : IEquatable<FieldProfileInfo>, IStructuralEquatable {

        /// <summary>
        /// VectorSelection and VocabularyVector are F# options; None on one side and Some on the
        /// other makes two instances unequal.
        /// </summary>
        internal Field profiledField;
        internal FSharpOption<BitArrayInline> vectorSelection;
        internal int[] uniqueCounts;
        internal int[] totalCounts;
        internal Cell[] vocabulary;
        internal FSharpOption<int[]> vocabularyVector;
        internal bool isOriginalUnique;

        /// <summary>
        /// Keeps every array reference as passed, so whoever builds the instance shares those
        /// arrays with it.
        /// </summary>
        public FieldProfileInfo(Field @field, FSharpOption<BitArrayInline> vectorSelection, int[] uniqueCounts, int[] totalCounts, Cell[] vocabulary, FSharpOption<int[]> vocabularyVector, bool isOriginalUnique) {
            profiledField = @field;
            this.vectorSelection = vectorSelection;
            this.uniqueCounts = uniqueCounts;
            this.totalCounts = totalCounts;
            this.vocabulary = vocabulary;
            this.vocabularyVector = vocabularyVector;
            this.isOriginalUnique = isOriginalUnique;
        }

        public Field Field => profiledField;

        public FSharpOption<BitArrayInline> VectorSelection => vectorSelection;

        public int[] UniqueCounts => uniqueCounts;

        public int[] TotalCounts => totalCounts;

        public Cell[] Vocabulary => vocabulary;

        public FSharpOption<int[]> VocabularyVector => vocabularyVector;

        public bool IsOriginalUnique => isOriginalUnique;

        public override string ToString()
            => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FieldProfileInfo, string>>(
                new PrintfFormat<FSharpFunc<FieldProfileInfo, string>, Unit, string, string, FieldProfileInfo>(FormatStringSource.awh(-1288353767))).Invoke(this);

        /// <summary>
        /// Mixes member hashes in reverse order of declaration: the flag first and Field last,
        /// using the same shift-and-add step as DatasetSorting.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) {
            if (this != null) {
                int num = 0;
                // The flag adds 1 when true and 0 when false; starting from num 0 this step leaves
                // either the constant plus 1 or the constant itself.
                num = -1640531527 + ((this.IsOriginalUnique ? 1 : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<int[]>>(comp, this.VocabularyVector) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Cell[]>(comp, this.Vocabulary) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, this.TotalCounts) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, this.UniqueCounts) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<BitArrayInline>>(comp, this.VectorSelection) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Field>(comp, this.Field) + ((num << 6) + (num >> 2)));
                return num;
            }
            return 0;
        }

        public override int GetHashCode()
            => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(FieldProfileInfo obj, IEqualityComparer comp) {
            if (this != null) {
                if (obj != null) {
                    FieldProfileInfo other = obj;
                    // Checks members in declaration order and stops at the first mismatch, so the
                    // cheap flag test runs only after every array has matched.
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Field>(comp, this.Field, other.Field)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<BitArrayInline>>(comp, this.VectorSelection, other.VectorSelection)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, this.UniqueCounts, other.UniqueCounts)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, this.TotalCounts, other.TotalCounts)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Cell[]>(comp, this.Vocabulary, other.Vocabulary)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<int[]>>(comp, this.VocabularyVector, other.VocabularyVector))
                        return this.IsOriginalUnique == other.IsOriginalUnique;
                    return false;
                }
                return false;
            }
            if (obj == null)
                return true;
            return false;
        }

        /// <summary>
        /// An object that is not a FieldProfileInfo, including null, gives false instead of an
        /// exception.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) {
            FieldProfileInfo self = this;
            FieldProfileInfo other = obj as FieldProfileInfo;
            if (!(other is null))
                return self.Equals(other, comp);
            return false;
        }

        /// <summary>
        /// Same member order as the comparer overload, but with F#'s equivalence-relation equality
        /// and no caller comparer.
        /// </summary>
        public bool Equals(FieldProfileInfo obj) {
            if (this != null) {
                if (obj != null) {
                    FieldProfileInfo other = obj;
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Field>(this.Field, other.Field)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<BitArrayInline>>(this.VectorSelection, other.VectorSelection)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(this.UniqueCounts, other.UniqueCounts)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(this.TotalCounts, other.TotalCounts)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Cell[]>(this.Vocabulary, other.Vocabulary)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<int[]>>(this.VocabularyVector, other.VocabularyVector))
                        return this.IsOriginalUnique == other.IsOriginalUnique;
                    return false;
                }
                return false;
            }
            if (obj == null)
                return true;
            return false;
        }

        /// <summary>
        /// Routes to the typed Equals after a type test; a failed as-cast returns false.
        /// </summary>
        public override bool Equals(object obj) {
            FieldProfileInfo other = obj as FieldProfileInfo;
            if (!(other is null))
                return this.Equals(other);
            return false;
        }
    }
}
