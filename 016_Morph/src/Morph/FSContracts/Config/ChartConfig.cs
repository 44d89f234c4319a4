using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.FSContracts.AggregationTypes;
using Morph.FSContracts.SortTypes;

namespace Morph.FSContracts.ChartConfig
{
    /// <summary>
    /// How the values of a chart category are ordered: by the category values themselves, by the
    /// values of the series named SeriesName, or by the column ColumnName aggregated with
    /// Aggregation.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class ChartCategorySortType : IEquatable<ChartCategorySortType>, IStructuralEquatable, IComparable<ChartCategorySortType>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Values = 0;
            public const int Series = 1;
            public const int Column = 2;
        }

        internal readonly int _tag;

        internal ChartCategorySortType(int tag)
        {
            _tag = tag;
        }

        internal static readonly ChartCategorySortType _unique_Values = new ChartCategorySortType(Tags.Values);

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static ChartCategorySortType Values => _unique_Values;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static ChartCategorySortType NewSeries(string seriesName) => new Series(seriesName);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static ChartCategorySortType NewColumn(string columnName, AggregationMode aggregation) => new Column(columnName, aggregation);

        public bool IsValues => _tag == Tags.Values;

        public bool IsSeries => _tag == Tags.Series;

        public bool IsColumn => _tag == Tags.Column;

        public bool Equals(ChartCategorySortType obj) => obj is not null && CompareTo(obj) == 0;

        public override bool Equals(object obj) => Equals(obj as ChartCategorySortType);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ChartCategorySortType);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            switch (this)
            {
                case Series s:
                    return -1640531527 + ((s.seriesName?.GetHashCode() ?? 0) + ((_tag << 6) + (_tag >> 2)));
                case Column c:
                    int num = 0;
                    num = -1640531527 + ((c.aggregation?.GetHashCode(comp) ?? 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((c.columnName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
                    return -1640531527 + (num + ((_tag << 6) + (_tag >> 2)));
                default:
                    return _tag;
            }
        }

        /// <summary>Cases order by tag, then by their fields in order.</summary>
        public int CompareTo(ChartCategorySortType obj)
        {
            if (obj is null) return 1;
            if (_tag != obj._tag) return _tag < obj._tag ? -1 : 1;
            switch (this)
            {
                case Series s:
                    return string.CompareOrdinal(s.seriesName, ((Series)obj).seriesName);
                case Column c:
                    Column o = (Column)obj;
                    int r = string.CompareOrdinal(c.columnName, o.columnName);
                    if (r != 0) return r;
                    return c.aggregation is null ? (o.aggregation is null ? 0 : -1) : c.aggregation.CompareTo(o.aggregation);
                default:
                    return 0;
            }
        }

        public int CompareTo(object obj) => CompareTo((ChartCategorySortType)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((ChartCategorySortType)obj);

        [Serializable]
        public sealed class Series : ChartCategorySortType
        {
            internal readonly string seriesName;

            internal Series(string seriesName) : base(Tags.Series)
            {
                this.seriesName = seriesName;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public string Item => seriesName;
        }

        [Serializable]
        public sealed class Column : ChartCategorySortType
        {
            internal readonly string columnName;
            internal readonly AggregationMode aggregation;

            internal Column(string columnName, AggregationMode aggregation) : base(Tags.Column)
            {
                this.columnName = columnName;
                this.aggregation = aggregation;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public string Item1 => columnName;

            [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
            public AggregationMode Item2 => aggregation;
        }
    }

    /// <summary>
    /// The category (X axis) of a chart: the source column ColumnName, the column it becomes in the
    /// result (ResultColumnName), the result column the sort is computed into (SortColumn), and
    /// the order and kind of the sort.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ChartCategory : IEquatable<ChartCategory>, IStructuralEquatable, IComparable<ChartCategory>, IComparable, IStructuralComparable
    {
        internal readonly string columnName;
        internal readonly string resultColumnName;
        internal readonly string sortColumn;
        internal readonly SortOrder sortOrder;
        internal readonly ChartCategorySortType sortType;

        public ChartCategory(string columnName, string resultColumnName, string sortColumn, SortOrder sortOrder, ChartCategorySortType sortType)
        {
            this.columnName = columnName;
            this.resultColumnName = resultColumnName;
            this.sortColumn = sortColumn;
            this.sortOrder = sortOrder;
            this.sortType = sortType;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ColumnName => columnName;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string ResultColumnName => resultColumnName;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string SortColumn => sortColumn;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public SortOrder SortOrder => sortOrder;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public ChartCategorySortType SortType => sortType;

        public bool Equals(ChartCategory obj) => obj is not null && CompareTo(obj) == 0;

        public override bool Equals(object obj) => Equals(obj as ChartCategory);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ChartCategory);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + ((sortType?.GetHashCode(comp) ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((sortOrder?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((sortColumn?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((resultColumnName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + ((columnName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }

        public int CompareTo(ChartCategory obj)
        {
            if (obj is null) return 1;
            int c = string.CompareOrdinal(columnName, obj.columnName);
            if (c != 0) return c;
            c = string.CompareOrdinal(resultColumnName, obj.resultColumnName);
            if (c != 0) return c;
            c = string.CompareOrdinal(sortColumn, obj.sortColumn);
            if (c != 0) return c;
            c = sortOrder is null ? (obj.sortOrder is null ? 0 : -1) : sortOrder.CompareTo(obj.sortOrder);
            if (c != 0) return c;
            return sortType is null ? (obj.sortType is null ? 0 : -1) : sortType.CompareTo(obj.sortType);
        }

        public int CompareTo(object obj) => CompareTo((ChartCategory)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((ChartCategory)obj);
    }

    /// <summary>
    /// One series (Y values) of a chart: the source column ColumnName, the column it becomes in the
    /// result (ResultColumnName), and how its values are aggregated per category value.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ChartSeries : IEquatable<ChartSeries>, IStructuralEquatable, IComparable<ChartSeries>, IComparable, IStructuralComparable
    {
        internal readonly string columnName;
        internal readonly string resultColumnName;
        internal readonly MetricAggregation aggregation;

        public ChartSeries(string columnName, string resultColumnName, MetricAggregation aggregation)
        {
            this.columnName = columnName;
            this.resultColumnName = resultColumnName;
            this.aggregation = aggregation;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ColumnName => columnName;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string ResultColumnName => resultColumnName;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public MetricAggregation Aggregation => aggregation;

        public bool Equals(ChartSeries obj) => obj is not null && CompareTo(obj) == 0;

        public override bool Equals(object obj) => Equals(obj as ChartSeries);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ChartSeries);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + ((aggregation?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((resultColumnName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + ((columnName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }

        public int CompareTo(ChartSeries obj)
        {
            if (obj is null) return 1;
            int c = string.CompareOrdinal(columnName, obj.columnName);
            if (c != 0) return c;
            c = string.CompareOrdinal(resultColumnName, obj.resultColumnName);
            if (c != 0) return c;
            return aggregation is null ? (obj.aggregation is null ? 0 : -1) : aggregation.CompareTo(obj.aggregation);
        }

        public int CompareTo(object obj) => CompareTo((ChartSeries)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((ChartSeries)obj);
    }

    /// <summary>
    /// What a chart computes: its series and its category. Series is a sequence, so equality
    /// compares it by reference, as F# does for seq fields; there is no ordering.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ChartConfig : IEquatable<ChartConfig>, IStructuralEquatable
    {
        internal readonly IEnumerable<ChartSeries> series;
        internal readonly ChartCategory category;

        public ChartConfig(IEnumerable<ChartSeries> series, ChartCategory category)
        {
            this.series = series;
            this.category = category;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public IEnumerable<ChartSeries> Series => series;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public ChartCategory Category => category;

        public bool Equals(ChartConfig obj) => obj is not null && Equals(series, obj.series) && Equals(category, obj.category);

        public override bool Equals(object obj) => Equals(obj as ChartConfig);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ChartConfig);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + ((category?.GetHashCode(comp) ?? 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + ((series?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }
    }
}
