using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts.AggregationTypes;
using Morph.FSContracts.SortTypes;

namespace Morph.FSContracts.CrossTableConfig
{
    /// <summary>The column whose values fill a cross table, and how they are aggregated.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Metric : IEquatable<Metric>, IStructuralEquatable, IComparable<Metric>, IComparable, IStructuralComparable
    {
        internal readonly string columnName;
        internal readonly MetricAggregation aggregation;

        public Metric(string columnName, MetricAggregation aggregation)
        {
            this.columnName = columnName;
            this.aggregation = aggregation;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ColumnName => columnName;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public MetricAggregation Aggregation => aggregation;

        public bool Equals(Metric obj) => obj is not null && string.Equals(columnName, obj.columnName) && Equals(aggregation, obj.aggregation);

        public override bool Equals(object obj) => Equals(obj as Metric);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as Metric);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + ((aggregation?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + ((columnName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }

        public int CompareTo(Metric obj)
        {
            if (obj is null) return 1;
            int c = string.CompareOrdinal(columnName, obj.columnName);
            if (c != 0) return c;
            return aggregation is null ? (obj.aggregation is null ? 0 : -1) : aggregation.CompareTo(obj.aggregation);
        }

        public int CompareTo(object obj) => CompareTo((Metric)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((Metric)obj);
    }

    /// <summary>
    /// How the rows of a cross table are sorted: by the field FieldName (a row column, or the
    /// values aggregated with Aggregation), in SortOrder.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RowsSort : IEquatable<RowsSort>, IStructuralEquatable
    {
        internal readonly SortOrder sortOrder;
        internal readonly string fieldName;
        internal readonly MetricAggregation aggregation;

        public RowsSort(SortOrder sortOrder, string fieldName, MetricAggregation aggregation)
        {
            this.sortOrder = sortOrder;
            this.fieldName = fieldName;
            this.aggregation = aggregation;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public SortOrder SortOrder => sortOrder;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string FieldName => fieldName;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public MetricAggregation Aggregation => aggregation;

        public bool Equals(RowsSort obj)
            => obj is not null && Equals(sortOrder, obj.sortOrder) && string.Equals(fieldName, obj.fieldName) && Equals(aggregation, obj.aggregation);

        public override bool Equals(object obj) => Equals(obj as RowsSort);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as RowsSort);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + ((aggregation?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((fieldName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + ((sortOrder?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }
    }

    /// <summary>
    /// What a cross table shows: the rows grouped by TableRowColumns, one column per value of
    /// TableColumn, cells aggregated by Metric, the sortings, and whether a row of column totals
    /// and a column of row totals are added. Equality is structural (CrossTableConfigComparer).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CrossTableConfig : IEquatable<CrossTableConfig>, IStructuralEquatable
    {
        internal readonly IDataset _inputDataset;
        internal readonly string[] _tableRowColumns;
        internal readonly FSharpOption<string> _tableColumn;
        internal readonly FSharpOption<Metric> _metric;
        internal readonly FSharpOption<SortOrder> _columnsSorting;
        internal readonly FSharpOption<RowsSort> _rowsSorting;
        internal readonly bool _addRowWithColumnTotals;
        internal readonly bool _addColumnWithRowTotals;

        public CrossTableConfig(IDataset inputDataset, string[] tableRowColumns, FSharpOption<string> tableColumn, FSharpOption<Metric> metric,
            FSharpOption<SortOrder> columnsSorting, FSharpOption<RowsSort> rowsSorting, bool addRowWithColumnTotals, bool addColumnWithRowTotals)
        {
            _inputDataset = inputDataset;
            _tableRowColumns = tableRowColumns;
            _tableColumn = tableColumn;
            _metric = metric;
            _columnsSorting = columnsSorting;
            _rowsSorting = rowsSorting;
            _addRowWithColumnTotals = addRowWithColumnTotals;
            _addColumnWithRowTotals = addColumnWithRowTotals;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public IDataset InputDataset => _inputDataset;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string[] TableRowColumns => _tableRowColumns;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpOption<string> TableColumn => _tableColumn;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpOption<Metric> Metric => _metric;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<SortOrder> ColumnsSorting => _columnsSorting;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpOption<RowsSort> RowsSorting => _rowsSorting;

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public bool AddRowWithColumnTotals => _addRowWithColumnTotals;

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public bool AddColumnWithRowTotals => _addColumnWithRowTotals;

        public bool Equals(CrossTableConfig obj) => obj is not null && CrossTableConfigComparer.AreEqual(this, obj, LanguagePrimitives.GenericEqualityComparer, null);

        public override bool Equals(object obj) => Equals(obj as CrossTableConfig);

        public bool Equals(object obj, IEqualityComparer comp) => obj is CrossTableConfig other && CrossTableConfigComparer.AreEqual(this, other, comp, null);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp) => CrossTableConfigComparer.ComputeHashCode(comp, this, null);
    }
}
