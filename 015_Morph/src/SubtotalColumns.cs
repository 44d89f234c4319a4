using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataServices.Aux.Containers;
using Morph.Engine;
using Morph.FSContracts;
using Morph.FSContracts.AggregationTypes;
using System;
using System.Collections.Generic;
using System.Threading;
using Aggregate = Morph.DataServices.Aggregate;
using RowGrouping = Morph.DataServices.RowGrouping;

internal static class SubtotalColumns
{
  /// <summary>
  /// Maps the table's total mode to the engine's aggregation mode. Count is created with false. Any
  /// value outside the five listed ends in a system failure.
  /// </summary>
  internal static AggregationMode ToAggregationMode(TotalMode mode)
  {
    switch (mode)
    {
      case TotalMode.Sum:
        return AggregationMode.Sum;
      case TotalMode.Count:
        return AggregationMode.NewCount(false);
      case TotalMode.Average:
        return AggregationMode.Average;
      case TotalMode.Min:
        return AggregationMode.Min;
      case TotalMode.Max:
        return AggregationMode.Max;
      default:
        return Helper.systemfail<AggregationMode>(StringLookup.LookupString(-1667741810));
    }
  }

  /// <summary>
  /// Fills one value per row, where every row in a group gets that group's aggregate. Rows that no
  /// group covers keep the array default: null text, no number or Cell.Nothing.
  /// </summary>
  internal static ColumnBase AggregateColumn(
  CancellationToken ct,
  TotalMode mode,
  Field field,
  int[][] groups)
  {
    AggregationMode aggregationMode = SubtotalColumns.ToAggregationMode(mode);
    // The aggregation function's case decides the column type below. Tag 0 is text, 1 is decimal,
    // 2 is integer, and any other tag is treated as a general cell aggregation.
    AggregationType aggregationFunction = Aggregate.getAggregationFunction(ct, aggregationMode, field);
    switch (aggregationFunction.Tag)
    {
      case 0:
        AggregationType.TextAggregation textAggregation = (AggregationType.TextAggregation) aggregationFunction;
        FSharpFunc<int[], string> textAggregate = textAggregation.Item;
        string[] values = new string[field.Length];
        // Groups are filled in parallel. This only works if no row index appears in two groups;
        // otherwise two workers would write the same slot and the result would depend on timing.
        ArrayModule.Parallel.Iterate<int[]>(new SubtotalColumns.TextFillAction(textAggregate, values), groups);
        ProtoColumn textColumn = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(field.Length));
        // Values are added in row order, so row i of the new column lines up with row i of the
        // target field.
        for (int index = 0; index < values.Length; ++index)
          ((ColumnAssembler) textColumn).Add(values[index]);
        return textColumn.ToField().Column;
      case 1:
        AggregationType.NumberAggregation numberAggregation = (AggregationType.NumberAggregation) aggregationFunction;
        FSharpFunc<int[], Decimal?> numberAggregate = numberAggregation.Item;
        Decimal?[] nullableArray = new Decimal?[field.Length];
        ArrayModule.Parallel.Iterate<int[]>(new SubtotalColumns.DecimalFillAction(numberAggregate, nullableArray), groups);
        ProtoColumn protoColumn1 = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(field.Length));
        for (int index = 0; index < nullableArray.Length; ++index)
        {
          Decimal? nullable = nullableArray[index];
          if (nullable.HasValue)
            ((ColumnAssembler) protoColumn1).Add(nullable.Value);
          else
            ((ColumnAssembler) protoColumn1).AddNothing();
        }
        return protoColumn1.ToField().Column;
      case 2:
        AggregationType.IntAggregation intAggregation = (AggregationType.IntAggregation) aggregationFunction;
        FSharpFunc<int[], int?> intAggregate = intAggregation.Item;
        int?[] nullableArray1 = new int?[field.Length];
        // Integer results are widened to decimal when added, so the column holds numbers the same
        // way as the decimal case.
        ArrayModule.Parallel.Iterate<int[]>(new SubtotalColumns.IntFillAction(intAggregate, nullableArray1), groups);
        ProtoColumn protoColumn2 = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(field.Length));
        for (int index = 0; index < nullableArray1.Length; ++index)
        {
          int? nullable = nullableArray1[index];
          if (nullable.HasValue)
            ((ColumnAssembler) protoColumn2).Add(Convert.ToDecimal(nullable.Value));
          else
            ((ColumnAssembler) protoColumn2).AddNothing();
        }
        return protoColumn2.ToField().Column;
      default:
        AggregationType.CellAggregation cellAggregation = (AggregationType.CellAggregation) aggregationFunction;
        FSharpFunc<int[], Cell> cellAggregate = cellAggregation.Item;
        // Cells start as Cell.Nothing, so rows outside every group come out empty rather than
        // null.
        Cell[] cells = ArrayModule.Create<Cell>(field.Length, Cell.Nothing);
        ArrayModule.Parallel.Iterate<int[]>(new SubtotalColumns.CellFillAction(cellAggregate, cells), groups);
        // The cell case builds a compressed column directly, because it can hold mixed cell kinds.
        return Compression.compressCells(ct, cells);
    }
  }

  /// <summary>
  /// Aggregates the whole field at once and repeats the single result on every row. For example,
  /// with Sum over 3 rows holding 2, 5 and 1, the result is a constant column of length 3 filled
  /// with 8.
  /// </summary>
  internal static ColumnBase AggregateConstantColumn(
  CancellationToken ct,
  TotalMode mode,
  Field field)
  {
    AggregationMode aggregationMode = SubtotalColumns.ToAggregationMode(mode);
    AggregationType aggregationFunction = Aggregate.getAggregationFunction(ct, aggregationMode, field);
    int length = field.Length;
    // The index list covers every row, 0 through length - 1, so the single group is the whole
    // field.
    int[] indexes = new int[length];
    for (int index = 0; index < indexes.Length; ++index)
      indexes[index] = index;
    Cell cell;
    switch (aggregationFunction.Tag)
    {
      case 0:
        AggregationType.TextAggregation textAggregation = (AggregationType.TextAggregation) aggregationFunction;
        cell = Cell.NewText(textAggregation.Item.Invoke(indexes));
        break;
      case 1:
        AggregationType.NumberAggregation numberAggregation = (AggregationType.NumberAggregation) aggregationFunction;
        Decimal? number = numberAggregation.Item.Invoke(indexes);
        // A missing number becomes Cell.Nothing rather than zero.
        cell = number.HasValue ? Cell.NewNumber(number.Value) : Cell.Nothing;
        break;
      case 2:
        AggregationType.IntAggregation intAggregation = (AggregationType.IntAggregation) aggregationFunction;
        int? integer = intAggregation.Item.Invoke(indexes);
        cell = integer.HasValue ? Cell.NewNumber(Convert.ToDecimal(integer.Value)) : Cell.Nothing;
        break;
      default:
        AggregationType.CellAggregation cellAggregation = (AggregationType.CellAggregation) aggregationFunction;
        cell = cellAggregation.Item.Invoke(indexes);
        break;
    }
    return new ConstantColumn(field.Length, cell);
  }

  /// <summary>
  /// Adds the subtotal column under the action's new column name and returns the extended field
  /// list.
  /// </summary>
  internal static Field[] ApplySubtotal(EvaluationContext context, SubtotalAction action)
  {
    Tuple<Dataset, Field[], int> properties = action.Properties;
    int num = properties.Item3;
    Field[] fieldArray = properties.Item2;
    CancellationToken ct = context.CancellationToken;
    // With zero rows, nothing is aggregated and only an empty column is appended, so the target
    // and group columns are not looked up.
    if (num == 0)
      return DatasetModule.AppendField(action.NewEmptyField(action.NewColumnName, 0), fieldArray);
    Field targetField = DatasetModule.TrySelectField(action.TargetColumnName, fieldArray);
    ColumnBase column;
    if (!action.SubtotalInsideGroups)
    {
      column = SubtotalColumns.AggregateConstantColumn(ct, action.Mode, targetField);
    }
    else
    {
      // Rows are grouped by the values of the group columns. Each inner array lists the row
      // indexes of one group.
      Field[] fields = DatasetModule.SelectFields(action.GroupColumns, fieldArray);
      int[][] arrays = RowGrouping.groupFields(num, ct, fields);
      column = SubtotalColumns.AggregateColumn(ct, action.Mode, targetField, arrays);
    }
    // The column is compressed once more before it is wrapped as a field, whichever way it was
    // built.
    return DatasetModule.AppendField(action.NewField(action.NewColumnName, Compression.compressColumn(false, ct, column), null, new int?(), new ColumnFormat?()), fieldArray);
  }

  /// <summary>
  /// Writes the group's decimal aggregate into every row index of that group. One instance is
  /// shared across parallel calls, each call with its own group.
  /// </summary>
  internal sealed class DecimalFillAction : FSharpFunc<int[], Unit>
  {
    public FSharpFunc<int[], Decimal?> Source;
    public Decimal?[] Destination;

    internal DecimalFillAction(FSharpFunc<int[], Decimal?> source, Decimal?[] destination)
    {
      this.Source = source;
      this.Destination = destination;
    }

    public override Unit Invoke(int[] rows)
    {
      Decimal? value = this.Source.Invoke(rows);
      if (rows == null)
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      for (int index = 0; index < rows.Length; ++index)
        this.Destination[rows[index]] = value;
      return null;
    }
  }

  /// <summary>
  /// Cell version of the group fill. It writes one aggregate cell to every row of the group.
  /// </summary>
  internal sealed class CellFillAction : FSharpFunc<int[], Unit>
  {
    public FSharpFunc<int[], Cell> Source;
    public Cell[] Destination;

    internal CellFillAction(FSharpFunc<int[], Cell> source, Cell[] destination)
    {
      this.Source = source;
      this.Destination = destination;
    }

    public override Unit Invoke(int[] rows)
    {
      Cell value = this.Source.Invoke(rows);
      if (rows == null)
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      for (int index = 0; index < rows.Length; ++index)
        this.Destination[rows[index]] = value;
      return null;
    }
  }

  /// <summary>
  /// Integer version of the group fill. Rows not covered keep null.
  /// </summary>
  internal sealed class IntFillAction : FSharpFunc<int[], Unit>
  {
    public FSharpFunc<int[], int?> Source;
    public int?[] Destination;

    internal IntFillAction(FSharpFunc<int[], int?> source, int?[] destination)
    {
      this.Source = source;
      this.Destination = destination;
    }

    public override Unit Invoke(int[] rows)
    {
      int? value = this.Source.Invoke(rows);
      if (rows == null)
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      for (int index = 0; index < rows.Length; ++index)
        this.Destination[rows[index]] = value;
      return null;
    }
  }

  /// <summary>
  /// Text version of the group fill. Rows not covered keep null.
  /// </summary>
  internal sealed class TextFillAction : FSharpFunc<int[], Unit>
  {
    public FSharpFunc<int[], string> Source;
    public string[] Destination;

    internal TextFillAction(FSharpFunc<int[], string> source, string[] destination)
    {
      this.Source = source;
      this.Destination = destination;
    }

    public override Unit Invoke(int[] rows)
    {
      string value = this.Source.Invoke(rows);
      if (rows == null)
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      for (int index = 0; index < rows.Length; ++index)
        this.Destination[rows[index]] = value;
      return null;
    }
  }
}
