using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.AggregationTypes;
using AggregationType = global::Morph.Engine.AggregationType;

namespace Morph.DataServices
{
    /// <summary>
    /// Aggregation of columns over groups of rows: the rows are grouped by the values of the
    /// group columns, and each aggregate column gets one value per group, computed by its mode.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Aggregate
    {
        /// <summary>The column to aggregate and how; the result column has the same name.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class AggregateColumn : IEquatable<AggregateColumn>, IStructuralEquatable, IComparable<AggregateColumn>, IComparable, IStructuralComparable
        {
            internal readonly string columnName;
            internal readonly AggregationMode aggregationMode;

            public AggregateColumn(string columnName, AggregationMode aggregationMode)
            {
                this.columnName = columnName;
                this.aggregationMode = aggregationMode;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string ColumnName => columnName;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public AggregationMode AggregationMode => aggregationMode;

            public bool Equals(AggregateColumn obj) => obj is not null && CompareTo(obj) == 0;

            public override bool Equals(object obj) => Equals(obj as AggregateColumn);

            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as AggregateColumn);

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + ((aggregationMode?.GetHashCode(comp) ?? 0) + ((num << 6) + (num >> 2)));
                return -1640531527 + ((columnName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            }

            public int CompareTo(AggregateColumn obj)
            {
                if (obj is null) return 1;
                int c = string.CompareOrdinal(columnName, obj.columnName);
                if (c != 0) return c;
                return aggregationMode is null ? (obj.aggregationMode is null ? 0 : -1) : aggregationMode.CompareTo(obj.aggregationMode);
            }

            public int CompareTo(object obj) => CompareTo((AggregateColumn)obj);

            public int CompareTo(object obj, IComparer comp) => CompareTo((AggregateColumn)obj);
        }

        /// <summary>
        /// The function of the mode over the cells of field. Sum, Average, Median, Min and Max
        /// take the number cells only; Count counts the cells that are neither empty nor blank
        /// (each value once when distinct); Any takes the first cell that is not Nothing;
        /// Concatenate joins the cells' texts in row order.
        /// </summary>
        public static AggregationType getAggregationFunction(CancellationToken token, AggregationMode mode, Field field)
        {
            ColumnBase column = field.Column;
            IEnumerable<Cell> cells(int[] rows)
            {
                foreach (int row in rows)
                {
                    token.ThrowIfCancellationRequested();
                    yield return column.GetItem(row);
                }
            }
            IEnumerable<decimal> numbers(int[] rows) => cells(rows).Where(c => c.IsNumber).Select(c => ((Cell.Number)c).Item);

            switch (mode)
            {
                case AggregationMode.Count count:
                    return AggregationType.NewIntAggregation(FSharpFunc<int[], int?>.FromConverter(rows =>
                    {
                        if (!count.IsDistinct)
                        {
                            return cells(rows).Aggregate((int?)null, AggregateFunctions.Count);
                        }
                        HashSet<Cell> seen = new HashSet<Cell>();
                        int? result = null;
                        foreach (Cell cell in cells(rows))
                        {
                            if (seen.Add(cell))
                            {
                                result = AggregateFunctions.Count(result, cell);
                            }
                        }
                        return result;
                    }));
                case AggregationMode.Concatenate concatenate:
                    return AggregationType.NewTextAggregation(FSharpFunc<int[], string>.FromConverter(rows =>
                    {
                        string separator = concatenate.Separator == null ? string.Empty : concatenate.Separator.Value;
                        HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
                        StringBuilder text = new StringBuilder();
                        bool first = true;
                        foreach (Cell cell in cells(rows))
                        {
                            if (concatenate.IgnoreEmpty && cell.IsBlank)
                            {
                                continue;
                            }
                            string content = cell.Content;
                            if (concatenate.IsDistinct && !seen.Add(content))
                            {
                                continue;
                            }
                            if (!first)
                            {
                                text.Append(separator);
                            }
                            text.Append(content);
                            first = false;
                        }
                        return text.ToString();
                    }));
                default:
                    break;
            }

            switch (mode.Tag)
            {
                case AggregationMode.Tags.Sum:
                    return AggregationType.NewNumberAggregation(FSharpFunc<int[], decimal?>.FromConverter(rows =>
                        numbers(rows).Aggregate((decimal?)null, (acc, n) => acc.GetValueOrDefault() + n)));
                case AggregationMode.Tags.Average:
                    return AggregationType.NewNumberAggregation(FSharpFunc<int[], decimal?>.FromConverter(rows =>
                    {
                        decimal[] values = numbers(rows).ToArray();
                        return values.Length == 0 ? null : values.Sum() / values.Length;
                    }));
                case AggregationMode.Tags.Median:
                    return AggregationType.NewNumberAggregation(FSharpFunc<int[], decimal?>.FromConverter(rows =>
                    {
                        decimal[] values = numbers(rows).OrderBy(n => n).ToArray();
                        if (values.Length == 0)
                        {
                            return null;
                        }
                        int middle = values.Length / 2;
                        return values.Length % 2 == 1 ? values[middle] : (values[middle - 1] + values[middle]) / 2;
                    }));
                case AggregationMode.Tags.Min:
                    return AggregationType.NewNumberAggregation(FSharpFunc<int[], decimal?>.FromConverter(rows =>
                        cells(rows).Aggregate((decimal?)null, AggregateFunctions.Min)));
                case AggregationMode.Tags.Max:
                    return AggregationType.NewNumberAggregation(FSharpFunc<int[], decimal?>.FromConverter(rows =>
                        cells(rows).Aggregate((decimal?)null, AggregateFunctions.Max)));
                default:
                    return AggregationType.NewCellAggregation(FSharpFunc<int[], Cell>.FromConverter(rows =>
                        cells(rows).FirstOrDefault(c => !c.IsNothing) ?? Cell.Nothing));
            }
        }

        /// <summary>The one value of each group as a cell; a null result is Nothing.</summary>
        internal static Cell[] aggregateGroups(CancellationToken token, AggregationType function, int[][] groups)
        {
            Cell[] result = new Cell[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                token.ThrowIfCancellationRequested();
                switch (function)
                {
                    case AggregationType.TextAggregation text:
                        result[i] = Cell.ToText(text.Item.Invoke(groups[i]));
                        break;
                    case AggregationType.NumberAggregation number:
                        decimal? value = number.Item.Invoke(groups[i]);
                        result[i] = value.HasValue ? Cell.NewNumber(value.Value) : Cell.Nothing;
                        break;
                    case AggregationType.IntAggregation count:
                        int? n = count.Item.Invoke(groups[i]);
                        result[i] = n.HasValue ? Cell.NewNumber(n.Value) : Cell.Nothing;
                        break;
                    case AggregationType.CellAggregation cell:
                        result[i] = cell.Item.Invoke(groups[i]);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// The field aggregated by the column's mode: one row per group, in the order of groups,
        /// named after the aggregate column.
        /// </summary>
        public static Field buildAggregateField(CancellationToken token, AggregateColumn aggregateColumn, Field field, int[][] groups)
        {
            AggregationType function = getAggregationFunction(token, aggregateColumn.AggregationMode, field);
            return new Field(aggregateColumn.ColumnName, Compression.compressCells(token, aggregateGroups(token, function, groups)), field.MetaColumn);
        }

        /// <summary>
        /// Groups the dataset's rows by the group columns and aggregates the aggregate columns
        /// over each group. The result holds the groups (row indexes) and the fields: the group
        /// columns (the value of each group's first row), then one field per aggregate column,
        /// passed through newField with the format it takes (the source column's, but none for a
        /// count or a concatenation). With groupsInRowOrder the groups come in the order of their
        /// first rows; otherwise in the order the grouping gives.
        /// </summary>
        public static Tuple<int[][], Field[]> RunAggregate(Dataset dataset, AggregateColumn[] columns, IEnumerable<string> groupColumns, CancellationToken token, FSharpFunc<ColumnFormat, FSharpFunc<Field, Field>> newField, bool groupsInRowOrder)
        {
            Field[] fields = dataset.Fields;
            Field[] groupFields = DatasetModule.TrySelectFields(groupColumns, fields);
            int[][] groups = RowGrouping.groupColumns(DatasetModule.length(fields), token, FieldModule.selectCompressedColumns(groupFields));
            if (groupFields.Length > 0)
            {
                // Each group gives the group columns a row: the one empty group that grouping by no
                // compressed column gives (constant group columns of no rows) is no group.
                groups = groups.Where(g => g.Length > 0).ToArray();
            }
            if (groupsInRowOrder)
            {
                groups = groups.OrderBy(g => g.Length == 0 ? int.MaxValue : g[0]).ToArray();
            }
            int[] firstRows = groups.Where(g => g.Length > 0).Select(g => g[0]).ToArray();
            List<Field> result = new List<Field>(DatasetModule.Build(token, firstRows, groupFields));
            foreach (AggregateColumn column in columns)
            {
                Field source = DatasetModule.SelectField(column.ColumnName, fields);
                Field aggregated = buildAggregateField(token, column, source, groups);
                ColumnFormat format = column.AggregationMode.IsCount || column.AggregationMode.IsConcatenate ? ColumnFormat.NoFormat : source.MetaColumn.Format;
                result.Add(FSharpFunc<ColumnFormat, Field>.InvokeFast(newField, format, aggregated));
            }
            return Tuple.Create(groups, result.ToArray());
        }

        /// <summary>RunAggregate with the groups in the order of their first rows.</summary>
        public static Tuple<int[][], Field[]> Execute(Dataset dataset, AggregateColumn[] columns, IEnumerable<string> groupColumns, CancellationToken token, FSharpFunc<ColumnFormat, FSharpFunc<Field, Field>> newField)
        {
            return RunAggregate(dataset, columns, groupColumns, token, newField, true);
        }
    }
}
