using System;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.AggregationTypes;
using Morph.FSContracts.PivotingConfig;
using Morph.FSContracts.SortTypes;

namespace Morph.DataServices
{
  public static partial class Pivoting
  {
    /// <summary>
    /// Pivots the grouped rows: one row per group, holding the group fields' values of the
    /// group's first row, and one data column per label of the labels field, named after the
    /// label, holding the data field's cells of that group and label aggregated by the
    /// configured aggregation (without one, each group and label must hold a single value). The
    /// data columns come in label order, or sorted as ColumnOrder says; the sort vector is then
    /// the first item (Some), giving for each output column the label it shows. The last item is
    /// newLabelsField, handed through.
    /// </summary>
    internal static Tuple<FSharpOption<int[]>, int[][], Field[], Field[], FSharpOption<Field>> PivotGroupedRows(PivotingConfig config, CancellationToken token, int[][] groups, FSharpOption<Field> newLabelsField)
    {
      int[] firstRows = ArrayModule.Map<int[], int>(FSharpFunc<int[], int>.FromConverter(rows => rows[0]), groups);
      Field[] groupFields = DatasetModule.Build(token, firstRows, config.GroupFields);
      if (config.DataField == null || config.LabelsField == null)
        return new Tuple<FSharpOption<int[]>, int[][], Field[], Field[], FSharpOption<Field>>(null, groups, groupFields, new Field[] { }, newLabelsField);

      Field labelsField = newLabelsField != null ? newLabelsField.Value : config.LabelsField.Value;
      ValidateField(labelsField);
      LabelsInfo labelsInfo = CreateLabelsInfo(labelsField);
      Field dataField = config.DataField.Value;
      Tuple<Cell, ColumnBase>[] columns = PivotColumns(token, config.Aggregation, groups, dataField, labelsInfo);

      FSharpOption<int[]> columnSortVector = null;
      if (config.ColumnOrder != null)
      {
        int[] labels = Enumerable.Range(0, columns.Length).ToArray();
        SortOrderEx order = config.ColumnOrder.Value;
        int[] vector;
        if (order.IsFirstMention)
        {
          int[] firstMention = Enumerable.Repeat(int.MaxValue, columns.Length).ToArray();
          for (int row = config.DatasetLength - 1; row >= 0; row--)
            firstMention[labelsInfo.LabelNoFunction.Invoke(row)] = row;
          vector = labels.OrderBy(label => firstMention[label]).ToArray();
        }
        else if (order.IsDescending)
          vector = labels.OrderByDescending(label => columns[label].Item1, CellComparer).ToArray();
        else
          vector = labels.OrderBy(label => columns[label].Item1, CellComparer).ToArray();
        columnSortVector = FSharpOption<int[]>.Some(vector);
        columns = vector.Select(label => columns[label]).ToArray();
      }

      bool counts = config.Aggregation != null && (config.Aggregation.Value.IsCount || config.Aggregation.Value.IsCountDistinct);
      Field[] dataFields = columns.Select(column =>
      {
        string name = column.Item1.ToString();
        return config.PreserveFormatting && !counts
          ? new Field(name, column.Item2, new MetaColumn(name, dataField.MetaColumn.Format))
          : new Field(name, column.Item2);
      }).ToArray();
      return new Tuple<FSharpOption<int[]>, int[][], Field[], Field[], FSharpOption<Field>>(columnSortVector, groups, groupFields, dataFields, newLabelsField);
    }

    private static readonly System.Collections.Generic.IComparer<Cell> CellComparer =
      System.Collections.Generic.Comparer<Cell>.Create((x, y) => x.CompareTo(y, LanguagePrimitives.GenericComparer));

    /// <summary>One column per label (with its label cell), one row per group.</summary>
    internal static Tuple<Cell, ColumnBase>[] PivotColumns(CancellationToken token, FSharpOption<MetricAggregation> aggregation, int[][] groups, Field dataField, LabelsInfo labelsInfo)
    {
      if (aggregation == null)
        return CompressNullableCells(token, groups, dataField, labelsInfo);
      switch (aggregation.Value.Tag)
      {
        case MetricAggregation.Tags.Sum:
          return BuildColumns(labelsInfo, DecimalColumnAdder, AggregateGroups<decimal?>(token, groups, dataField, labelsInfo,
            (sum, cell) => cell.IsNumber ? sum.GetValueOrDefault() + ((Cell.Number)cell).Item : sum));
        case MetricAggregation.Tags.Count:
          return BuildColumns(labelsInfo, IntColumnAdder, AggregateGroups<int?>(token, groups, dataField, labelsInfo, NonNullCountAggregator.CountNonNothing));
        case MetricAggregation.Tags.CountDistinct:
          return GroupColumns(token, groups, dataField, labelsInfo);
        case MetricAggregation.Tags.Average:
          return AverageByGroup(token, groups, dataField, labelsInfo);
        case MetricAggregation.Tags.Median:
          FSharpList<decimal>[][] numbers = AggregateGroups<FSharpList<decimal>>(token, groups, dataField, labelsInfo,
            (list, cell) => cell.IsNumber ? FSharpList<decimal>.Cons(((Cell.Number)cell).Item, list ?? FSharpList<decimal>.Empty) : list);
          decimal?[][] medians = numbers.Select(perGroup => perGroup.Select(list =>
          {
            if (list == null || list.IsEmpty) return (decimal?)null;
            decimal[] sorted = list.OrderBy(n => n).ToArray();
            int middle = sorted.Length / 2;
            return sorted.Length % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
          }).ToArray()).ToArray();
          return BuildColumns(labelsInfo, DecimalColumnAdder, medians);
        case MetricAggregation.Tags.Min:
          return BuildColumns(labelsInfo, DecimalColumnAdder, AggregateGroups<decimal?>(token, groups, dataField, labelsInfo, MinDecimalAggregator.MinDecimal));
        case MetricAggregation.Tags.Max:
          return BuildColumns(labelsInfo, DecimalColumnAdder, AggregateGroups<decimal?>(token, groups, dataField, labelsInfo, MaxDecimalAggregator.MaxDecimal));
        default:
          // First and Any keep the first cell of each group and label.
          return CompressGroupCells(token, groups, dataField, labelsInfo);
      }
    }

    private static Tuple<Cell, ColumnBase>[] BuildColumns<T>(LabelsInfo labelsInfo, Action<ProtoColumn, T?> add, T?[][] values) where T : struct
    {
      return ArrayModule.MapIndexed<T?[], Tuple<Cell, ColumnBase>>(new GenericColumnBuilder<T>(add, labelsInfo), values);
    }
  }
}
