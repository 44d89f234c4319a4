using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.AggregationTypes
{
    /// <summary>How the values of a cross table cell (or total) are aggregated.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class MetricAggregation : IEquatable<MetricAggregation>, IStructuralEquatable, IComparable<MetricAggregation>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Sum = 0;
            public const int Count = 1;
            public const int CountDistinct = 2;
            public const int Average = 3;
            public const int Median = 4;
            public const int Min = 5;
            public const int Max = 6;
            public const int First = 7;
            public const int Any = 8;
        }

        internal readonly int _tag;

        internal MetricAggregation(int tag)
        {
            _tag = tag;
        }

        internal static readonly MetricAggregation _unique_Sum = new MetricAggregation(0);
        internal static readonly MetricAggregation _unique_Count = new MetricAggregation(1);
        internal static readonly MetricAggregation _unique_CountDistinct = new MetricAggregation(2);
        internal static readonly MetricAggregation _unique_Average = new MetricAggregation(3);
        internal static readonly MetricAggregation _unique_Median = new MetricAggregation(4);
        internal static readonly MetricAggregation _unique_Min = new MetricAggregation(5);
        internal static readonly MetricAggregation _unique_Max = new MetricAggregation(6);
        internal static readonly MetricAggregation _unique_First = new MetricAggregation(7);
        internal static readonly MetricAggregation _unique_Any = new MetricAggregation(8);

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static MetricAggregation Sum => _unique_Sum;

        public bool IsSum => _tag == 0;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static MetricAggregation Count => _unique_Count;

        public bool IsCount => _tag == 1;

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static MetricAggregation CountDistinct => _unique_CountDistinct;

        public bool IsCountDistinct => _tag == 2;

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static MetricAggregation Average => _unique_Average;

        public bool IsAverage => _tag == 3;

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static MetricAggregation Median => _unique_Median;

        public bool IsMedian => _tag == 4;

        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static MetricAggregation Min => _unique_Min;

        public bool IsMin => _tag == 5;

        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        public static MetricAggregation Max => _unique_Max;

        public bool IsMax => _tag == 6;

        [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
        public static MetricAggregation First => _unique_First;

        public bool IsFirst => _tag == 7;

        [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
        public static MetricAggregation Any => _unique_Any;

        public bool IsAny => _tag == 8;

        /// <summary>The Average case.</summary>
        public static MetricAggregation Avg => _unique_Average;

        /// <summary>
        /// The aggregation that computes this metric over a group: Count and CountDistinct count
        /// (distinct values for the latter), First takes any value of the group, the others
        /// aggregate alike.
        /// </summary>
        public AggregationMode ToAggregationMode()
        {
            switch (_tag)
            {
                case Tags.Sum: return AggregationMode.Sum;
                case Tags.Count: return AggregationMode.NewCount(false);
                case Tags.CountDistinct: return AggregationMode.NewCount(true);
                case Tags.Average: return AggregationMode.Average;
                case Tags.Median: return AggregationMode.Median;
                case Tags.Min: return AggregationMode.Min;
                case Tags.Max: return AggregationMode.Max;
                default: return AggregationMode.Any;
            }
        }

        public bool Equals(MetricAggregation obj) => obj is not null && obj._tag == _tag;

        public override bool Equals(object obj) => Equals(obj as MetricAggregation);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as MetricAggregation);

        public override int GetHashCode() => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public int CompareTo(MetricAggregation obj) => obj is null ? 1 : _tag.CompareTo(obj._tag);

        public int CompareTo(object obj) => CompareTo((MetricAggregation)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((MetricAggregation)obj);

        public override string ToString()
        {
            switch (_tag)
            {
                case 0: return "Sum";
                case 1: return "Count";
                case 2: return "CountDistinct";
                case 3: return "Average";
                case 4: return "Median";
                case 5: return "Min";
                case 6: return "Max";
                case 7: return "First";
                case 8: return "Any";
                default: return "Any";
            }
        }
    }
}
