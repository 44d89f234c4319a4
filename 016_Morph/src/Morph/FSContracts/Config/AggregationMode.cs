using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.AggregationTypes
{
    /// <summary>
    /// How the values of one column are aggregated over a group of rows. Count counts the values
    /// (only the distinct ones when IsDistinct); Concatenate joins them with Separator (none when
    /// None), keeping each value once when IsDistinct and skipping empty ones when IgnoreEmpty.
    /// Modes order by case, then by their fields (AggregationComparers).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class AggregationMode : IEquatable<AggregationMode>, IStructuralEquatable, IComparable<AggregationMode>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Sum = 0;
            public const int Count = 1;
            public const int Average = 2;
            public const int Median = 3;
            public const int Min = 4;
            public const int Max = 5;
            public const int Any = 6;
            public const int Concatenate = 7;
        }

        internal readonly int _tag;

        internal AggregationMode(int tag)
        {
            _tag = tag;
        }

        internal static readonly AggregationMode _unique_Sum = new AggregationMode(Tags.Sum);
        internal static readonly AggregationMode _unique_Average = new AggregationMode(Tags.Average);
        internal static readonly AggregationMode _unique_Median = new AggregationMode(Tags.Median);
        internal static readonly AggregationMode _unique_Min = new AggregationMode(Tags.Min);
        internal static readonly AggregationMode _unique_Max = new AggregationMode(Tags.Max);
        internal static readonly AggregationMode _unique_Any = new AggregationMode(Tags.Any);

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static AggregationMode Sum => _unique_Sum;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static AggregationMode NewCount(bool isDistinct) => new Count(isDistinct);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static AggregationMode Average => _unique_Average;

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static AggregationMode Median => _unique_Median;

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static AggregationMode Min => _unique_Min;

        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static AggregationMode Max => _unique_Max;

        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        public static AggregationMode Any => _unique_Any;

        [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
        public static AggregationMode NewConcatenate(FSharpOption<string> separator, bool isDistinct, bool ignoreEmpty) => new Concatenate(separator, isDistinct, ignoreEmpty);

        /// <summary>A Concatenate that keeps empty values.</summary>
        public static AggregationMode NewConcatenate(FSharpOption<string> separator, bool isDistinct) => new Concatenate(separator, isDistinct, false);

        public bool IsSum => _tag == Tags.Sum;
        public bool IsCount => _tag == Tags.Count;
        public bool IsAverage => _tag == Tags.Average;
        public bool IsMedian => _tag == Tags.Median;
        public bool IsMin => _tag == Tags.Min;
        public bool IsMax => _tag == Tags.Max;
        public bool IsAny => _tag == Tags.Any;
        public bool IsConcatenate => _tag == Tags.Concatenate;

        public bool Equals(AggregationMode obj) => obj is not null && AggregationComparers.Compare(this, obj, null) == 0;

        public override bool Equals(object obj) => Equals(obj as AggregationMode);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as AggregationMode);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            switch (this)
            {
                case Count c:
                    return -1640531527 + ((c.IsDistinct ? 1 : 0) + ((_tag << 6) + (_tag >> 2)));
                case Concatenate c:
                    int num = 0;
                    num = -1640531527 + ((c.IgnoreEmpty ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((c.IsDistinct ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((c.Separator == null ? 0 : c.Separator.Value?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
                    return -1640531527 + (num + ((_tag << 6) + (_tag >> 2)));
                default:
                    return _tag;
            }
        }

        public int CompareTo(AggregationMode obj) => obj is null ? 1 : AggregationComparers.Compare(this, obj, null);

        public int CompareTo(object obj) => CompareTo((AggregationMode)obj);

        public int CompareTo(object obj, IComparer comp) => obj is null ? 1 : AggregationComparers.Compare(comp, this, (AggregationMode)obj, null);

        [Serializable]
        public sealed class Count : AggregationMode
        {
            internal readonly bool isDistinct;

            internal Count(bool isDistinct) : base(Tags.Count)
            {
                this.isDistinct = isDistinct;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public bool IsDistinct => isDistinct;
        }

        [Serializable]
        public sealed class Concatenate : AggregationMode
        {
            internal readonly FSharpOption<string> separator;
            internal readonly bool isDistinct;
            internal readonly bool ignoreEmpty;

            internal Concatenate(FSharpOption<string> separator, bool isDistinct, bool ignoreEmpty) : base(Tags.Concatenate)
            {
                this.separator = separator;
                this.isDistinct = isDistinct;
                this.ignoreEmpty = ignoreEmpty;
            }

            [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
            public FSharpOption<string> Separator => separator;

            [CompilationMapping(SourceConstructFlags.Field, 7, 1)]
            public bool IsDistinct => isDistinct;

            [CompilationMapping(SourceConstructFlags.Field, 7, 2)]
            public bool IgnoreEmpty => ignoreEmpty;
        }
    }
}
