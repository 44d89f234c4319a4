/*
 * Holds one immutable summary of a column's contents: per-kind value counts, a bucket array,
 * uniqueness figures, numeric and text-length extremes, and an optional sum and average. It is
 * marked as an F# record, so its members take their field order from CompilationMapping indices 0
 * to 19. All values come in through the single constructor and are read back through get-only
 * properties. Equality and hashing compare field contents, not references: they first compare the
 * bucket array element by element and then pass the remaining fields to
 * FSharpClosures.ColumnProfileStructural. ToString renders the record with F# structured printing.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace Morph.FSContracts
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [global::System.Serializable]
    public sealed partial class ColumnProfile : global::System.IEquatable<ColumnProfile>, global::System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// Backing store for Counts and the first field that both Equals overloads compare, so
        /// arrays with different contents end the comparison early.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int[] CountBuckets;

        /// <summary>
        /// Equals(ColumnProfile, IEqualityComparer) compares this field directly after the bucket
        /// array and before the remaining fields; Equals(ColumnProfile) leaves it to the
        /// remaining-field call.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int MaxCountValue;

        /// <summary>
        /// These int counters, through UniqueCountValue, are stored exactly as given; this type
        /// does not check that they are non-negative or that they add up to any total.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int TextCountValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int NumCountValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int IntegerCountValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int NonIntegerCountValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int DateCountValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int DateTimeCountValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int BoolCountValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int ErrorCountValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int NullCountValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int UniqueCountValue;

        /// <summary>
        /// Kept apart from IsUniqueFlag, and the constructor does not derive either one from
        /// UniqueCountValue, so the caller must keep the three consistent.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal decimal UniquenessValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IsUniqueFlag;

        /// <summary>
        /// Unlike the sum and average, the extremes are non-nullable, so a profile always carries
        /// some minimum and maximum; nothing checks that the minimum is at most the maximum.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal decimal MinNumberValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal decimal MaxNumberValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int MinTextLengthValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int MaxTextLengthValue;

        /// <summary>
        /// Nullable, so a caller can leave the sum and average absent while still supplying every
        /// other field.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal decimal? NumSumValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal decimal? NumAvgValue;

        /// <summary>
        /// Names public and non-public fields and properties of ColumnProfile as members that must
        /// stay reachable for code that reads them by reflection.
        /// </summary>
        [global::DynamicMemberRequirementAttribute(
            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields |
            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields |
            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties |
            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties,
        typeof(ColumnProfile))]
        public ColumnProfile(int[] counts, int maxCount, int textCount, int numCount, int integerCount, int nonIntegerCount, int dateCount, int dateTimeCount, int boolCount, int errorCount, int nullCount, int uniqueCount, decimal uniqueness, bool isUnique, decimal minNumber, decimal maxNumber, int minTextLength, int maxTextLength, decimal? numSum, decimal? numAvg)
        {
            // Stores the caller's array reference rather than a copy, so later writes to that
            // array change what Counts, Equals and GetHashCode see.
            CountBuckets = counts;
            MaxCountValue = maxCount;
            TextCountValue = textCount;
            NumCountValue = numCount;
            IntegerCountValue = integerCount;
            NonIntegerCountValue = nonIntegerCount;
            DateCountValue = dateCount;
            DateTimeCountValue = dateTimeCount;
            BoolCountValue = boolCount;
            ErrorCountValue = errorCount;
            NullCountValue = nullCount;
            UniqueCountValue = uniqueCount;
            UniquenessValue = uniqueness;
            IsUniqueFlag = isUnique;
            MinNumberValue = minNumber;
            MaxNumberValue = maxNumber;
            MinTextLengthValue = minTextLength;
            MaxTextLengthValue = maxTextLength;
            NumSumValue = numSum;
            NumAvgValue = numAvg;
        }

        /// <summary>
        /// The index in each CompilationMapping matches the constructor parameter position: counts
        /// is 0, maxCount is 1, and so on up to numAvg at 19.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public int[] Counts
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                // Returns the stored array itself, so two profiles built from one array share its
                // contents.
                return CountBuckets;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public int MaxCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return MaxCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public int TextCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return TextCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public int NumCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return NumCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
        public int IntegerCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return IntegerCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
        public int NonIntegerCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return NonIntegerCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
        public int DateCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return DateCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
        public int DateTimeCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return DateTimeCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
        public int BoolCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return BoolCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
        public int ErrorCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return ErrorCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
        public int NullCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return NullCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
        public int UniqueCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return UniqueCountValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 12)]
        public decimal Uniqueness
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return UniquenessValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 13)]
        public bool IsUnique
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return IsUniqueFlag;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 14)]
        public decimal MinNumber
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return MinNumberValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 15)]
        public decimal MaxNumber
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return MaxNumberValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 16)]
        public int MinTextLength
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return MinTextLengthValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 17)]
        public int MaxTextLength
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return MaxTextLengthValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 18)]
        public decimal? NumSum
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return NumSumValue;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 19)]
        public decimal? NumAvg
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return NumAvgValue;
            }
        }

        public override string ToString()
        {
            // The %+A format prints the record structurally, listing each field by name, instead
            // of the default type name that object.ToString returns.
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ColumnProfile, string>, global::Microsoft.FSharp.Core.Unit, string, string, ColumnProfile>("%+A")).Invoke(this);
        }

        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            // When the instance is present, the whole hash is computed by the helper, which
            // receives the comparer so that nested values are hashed the same way
            // Equals(ColumnProfile, IEqualityComparer) compares them.
            if (this != null)
            {
                return global::FSharpClosures.ColumnProfileStructural.HashFields(comp, this, null);
            }
            else
            {
                return 0;
            }
        }

        public override int GetHashCode()
        {
            // Uses F#'s generic equality comparer, so this hash follows the same structural rules
            // as the comparer-based overload; two profiles with equal bucket contents but
            // different array instances can hash alike.
            return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(ColumnProfile obj, global::System.Collections.IEqualityComparer comp)
        {
            // A null receiver counts as equal only to a null argument, which keeps the null case
            // symmetric.
            if (this == null)
            {
                return obj == null;
            }
            else if (obj == null)
            {
                return false;
            }
            else if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, CountBuckets, obj.CountBuckets))
            {
                // Order matters only for speed: the array and MaxCountValue are checked here, and
                // the helper is reached only when both match. For example, equal buckets but
                // MaxCount 5 against 7 return false without visiting any other field.
                if (MaxCountValue == obj.MaxCountValue)
                {
                    // The comparer is passed on, so custom equality rules also apply to the fields
                    // compared inside the helper.
                    return global::FSharpClosures.ColumnProfileStructural.EqualsRemainingFields(this, obj, comp, null);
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

        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            // The as cast yields null both for a null argument and for any other type, and either
            // case returns false rather than throwing.
            ColumnProfile other = (obj as ColumnProfile);
            if (other != null)
            {
                return Equals(other, comp);
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Used through IEquatable&lt;ColumnProfile&gt;, for example by generic collections. It
        /// uses F#'s ER equality instead of a supplied comparer, and it checks MaxCountValue inside
        /// the helper rather than here.
        /// </summary>
        public bool Equals(ColumnProfile obj)
        {
            if (this == null)
            {
                return obj == null;
            }
            else if (obj == null)
            {
                return false;
            }
            else if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(CountBuckets, obj.CountBuckets))
            {
                // ER equality treats floating NaN as equal to itself; for the int array it is an
                // element-by-element comparison, so [1,2] equals a separate [1,2].
                return global::FSharpClosures.ColumnProfileStructural.EqualsRemainingFields(this, obj, null);
            }
            else
            {
                return false;
            }

        }

        public override bool Equals(object obj)
        {
            // Sends typed arguments to Equals(ColumnProfile), so object-based callers such as
            // non-generic collections get the same field-by-field result.
            ColumnProfile other = (obj as ColumnProfile);
            if (other != null)
            {
                return Equals(other);
            }
            else
            {
                return false;
            }

        }
    }
}
