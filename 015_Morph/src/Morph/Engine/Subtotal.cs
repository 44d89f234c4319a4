/*
 * Builds a subtotal column and appends it to a dataset's fields. evaluate either groups the rows
 * by the action's group columns and calls subtotalGroups, or calls subtotalAll over every row.
 * Both helpers turn the TotalMode into an AggregationMode and ask Aggregate for a typed
 * aggregation function. In the grouped path, Array.Parallel.iter runs one of the four FSharpFunc
 * subclasses per group, and each writes its group's result into a shared output array. The
 * finished column is compressed and appended as a new field.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using System;

using Morph.CSContracts;
using Morph.CSContracts.Actions;

using Morph.FSContracts;
using Morph.FSContracts.UX;

using System.Threading;

using Morph.DataServices;

using AggregationMode = Morph.FSContracts.AggregationTypes.AggregationMode;
using AggregationFunction = Morph.Engine.AggregationType;

namespace Morph.Engine
{
    static class Subtotal
    {
        /// <summary>
        /// Maps each supported TotalMode to its AggregationMode; RowCount becomes a Count built
        /// with false, and any other value goes to Helper.systemfail instead of returning.
        /// </summary>
        internal static AggregationMode toAggregationMode(TotalMode mode)

        {
        switch (mode) {

          case TotalMode.Sum:
          return AggregationMode.Sum;

          case TotalMode.RowCount:
          return AggregationMode.NewCount(false);

          case TotalMode.Average:
          return AggregationMode.Average;

          case TotalMode.Minimum:
          return AggregationMode.Min;

          case TotalMode.Maximum:
          return AggregationMode.Max;

          default:
          return Helper.systemfail<AggregationMode>("_a_startswith_TotalMode_Generated119__variable");

        }

        }


        /// <summary>
        /// groups holds arrays of row indices, and each group's aggregate is copied to every row it
        /// lists, so the result has field.Length rows. For example, Sum over values 5, 3, 7 with
        /// groups [[0,2],[1]] yields 12, 3, 12.
        /// </summary>
        internal static ColumnBase subtotalGroups(CancellationToken cancelToken, TotalMode mode, Field field, int[][] groups)

        {
        AggregationMode aggrMode = toAggregationMode(mode);
        AggregationFunction aggrFunction = Aggregate.getAggregationFunction(cancelToken, aggrMode, field);

        // The tag picks which typed function and output array are used; the default branch casts
        // to CellAggregation, so the three other tags must be handled above it.
        switch (aggrFunction.Tag) {

          case AggregationFunction.Tags.TextAggregation:
          {
          FSharpFunc<int[], string> aggrFn = ((AggregationFunction.TextAggregation)aggrFunction).Item;
          string[] cells = new string[field.Length];
          // Each parallel call aggregates one group and fills that group's rows in cells; rows
          // listed in no group stay null.
          ArrayModule.Parallel.Iterate<int[]>(new textSubtotal(aggrFn, cells), groups);

          // The ProtoColumn gets an empty name and a capacity of field.Length, because the name is
          // only set later by NewField in evaluate.
          ProtoColumn protoCol = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(field.Length));
          for (int i = 0; i < cells.Length; i ++) {
          string cell = cells[i];
          protoCol.Add(cell);
          }

          ColumnBase result = protoCol.ToField().Column;
          return result;
          }

          case AggregationFunction.Tags.NumberAggregation:
          {
          FSharpFunc<int[], decimal?> aggrFn = ((AggregationFunction.NumberAggregation)aggrFunction).Item;
          decimal?[] cells = new decimal?[field.Length];
          ArrayModule.Parallel.Iterate<int[]>(new numberSubtotal(aggrFn, cells), groups);

          ProtoColumn protoCol = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(field.Length));
          for (var i = 0; i < cells.Length; i++) {
          decimal? value = cells[i];

          // A null aggregate becomes an empty cell through AddNothing rather than a zero.
          if (value != null)
          {
          protoCol.Add(value.Value);
          }
          else {
          protoCol.AddNothing();
          }
          }
          
          ColumnBase result = protoCol.ToField().Column;
          return result;
          }

          case AggregationFunction.Tags.IntAggregation:
          {
          FSharpFunc<int[], int?> aggrFn = ((AggregationFunction.IntAggregation)aggrFunction).Item;
          int?[] cells = new int?[field.Length];
          ArrayModule.Parallel.Iterate<int[]>(new intSubtotal(aggrFn, cells), groups);

          ProtoColumn protoCol = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(field.Length));
          for (var i = 0; i < cells.Length; i++) {
          int? value = cells[i];

          if (value != null) {
          // Int results are widened to decimal before they are added, so count-style results end
          // up in a numeric column like the decimal branch.
          protoCol.Add(Convert.ToDecimal(value.Value));
          }
          else {
          protoCol.AddNothing();
          }
          }

          ColumnBase result = protoCol.ToField().Column;
          return result;
          }

          default:
          {
          FSharpFunc<int[], Cell> aggrFn = ((AggregationFunction.CellAggregation)aggrFunction).Item;
          // Pre-filling with Cell.Nothing leaves rows outside every group empty, and compressCells
          // then builds the column straight from the cell array.
          Cell[] cells = ArrayModule.Create(field.Length, Cell.Nothing);
          ArrayModule.Parallel.Iterate<int[]>(new cellSubtotal(aggrFn, cells), groups);

          ColumnBase result = Morph.FSContracts.Compression.compressCells(cancelToken, cells);
          return result;
          }

        }

        }
            

        /// <summary>
        /// Aggregates once over all rows and repeats the value in a ConstantColumn of field.Length.
        /// For example, Average over 2, 4, 6 gives three cells of 4.
        /// </summary>
        internal static ColumnBase subtotalAll(CancellationToken cancelToken, TotalMode mode, Field field)
        {
        AggregationMode aggrMode = toAggregationMode(mode);

        AggregationFunction aggrFunction = Aggregate.getAggregationFunction(cancelToken, aggrMode, field);
        var dim = field.Length; 

        // A negative length is rejected with an ArgumentException that uses F#'s standard
        // non-negative input message.
        if (dim < 0){ 
        string message = string.Format("{0} {1} = {2}", new object[] { LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, "_a_startswith_c_Generated111_end_a_Generated114_end_end__variable", dim });
        throw new ArgumentException(message, "_a_startswith_c_Generated111_end_a_Generated114_end_end__variable");    
        }

        // Builds the identity index array, so dim 3 gives [0,1,2]; this single group of every row
        // is what each aggregation function receives.
        int[] Cells1 = new int[dim];

        for (int c3 = 0; c3 < Cells1.Length; c3++) {
        var index = c3;
        Cells1[index] = c3;
        }

        int[] Cells100 = Cells1;

            
        switch (aggrFunction.Tag) {
                
        case AggregationFunction.Tags.IntAggregation:
        {
        
        var aggrFn = ((AggregationFunction.IntAggregation)aggrFunction).Item;
        var result = aggrFn.Invoke(Cells100);

        // A null int aggregate becomes Cell.Nothing; otherwise the value is stored as a decimal
        // number cell.
        if (result != null)
        {
        return new ConstantColumn(field.Length, Cell.NewNumber(Convert.ToDecimal(result.Value)));
        }

        return new ConstantColumn(field.Length, Cell.Nothing);
        }

        case AggregationFunction.Tags.NumberAggregation:
        {
        var aggrFn = ((AggregationFunction.NumberAggregation)aggrFunction).Item;
        var result = aggrFn.Invoke(Cells100);

        if (result != null)
        {return new ConstantColumn(field.Length, Cell.NewNumber(result.Value));}

        return new ConstantColumn(field.Length, Cell.Nothing);
        }

        case AggregationFunction.Tags.TextAggregation:
        {
        
        var aggrFn = ((AggregationFunction.TextAggregation)aggrFunction).Item;
        // The text result is wrapped with Cell.NewText without a null check, unlike the numeric
        // branches.
        return new ConstantColumn(field.Length, Cell.NewText(aggrFn.Invoke(Cells100)));
        }

        default:
        {
        
        var aggrFn = ((AggregationFunction.CellAggregation)aggrFunction).Item;
        return new ConstantColumn(field.Length, aggrFn.Invoke(Cells100));
        }

        }

        
        }
        
        /// <summary>
        /// Item2 of the action's Properties tuple holds the input fields and Item3 the row count.
        /// The result is the input fields plus one new field named NewColumnName.
        /// </summary>
        internal static Field[] evaluate(EvaluationContext context, SubtotalAction action) {
        var tupledArg = ((ActionBase)action).Properties;
        var rowCount = tupledArg.Item3;
        Field[] fields = tupledArg.Item2;
        CancellationToken cancelToken = context.CancellationToken;

        // With no rows there is nothing to aggregate, so a zero-length empty field is appended
        // instead.
        if (rowCount == 0) {
        var emptyField = ((ActionBase)action).NewEmptyField(action.NewColumnName, 0);

        return ArrayModule.Append<Field>(fields, new[] {
            emptyField});
        }
        Field targetField = DatasetModule.TrySelectField(action.TargetColumnName, fields);
        
        ColumnBase col;

        if (action.SubtotalInsideGroups) {
        var groupingFields = DatasetModule.SelectFields(action.GroupColumns, fields);
        // groupColumns works on the compressed grouping columns and yields the int[][] row groups
        // that subtotalGroups expects.
        var grouping = RowGrouping.groupColumns(rowCount, cancelToken, FieldModule.selectCompressedColumns(groupingFields));

        col = subtotalGroups(cancelToken, action.Mode, targetField, grouping);
        }
        else {
            
        col = subtotalAll(cancelToken, action.Mode, targetField);
        }
        var newFields = fields;
        // The computed column is compressed once more, with false as the flag, before NewField
        // wraps it under the new column name.
        Field newField = ((ActionBase)action).NewField(action.NewColumnName, Compression.compressColumn(false, cancelToken, col));

        // Append returns a new array, so the caller's fields array is left unchanged.
        return ArrayModule.Append<Field>(newFields, new[] {newField});
        }

        /// <summary>
        /// Closure handed to Array.Parallel.iter: it holds the cell aggregation function and the
        /// shared output array, and each call handles one group of row indices.
        /// </summary>
        [Serializable]
        internal sealed class cellSubtotal : FSharpFunc<int[], Unit>
        {
            public FSharpFunc<int[], Cell> aggrFn;
            public Cell[] cells;

            [System.Diagnostics.DebuggerNonUserCode]
            internal cellSubtotal(
              FSharpFunc<int[], Cell> x,
              Cell[] x2) 
            {
                this.aggrFn = x;
                this.cells = x2;
            }

            public override Unit Invoke(int[] rows)
            {
                var v = this.aggrFn.Invoke(rows);

                // A null group throws ArgumentNullException before any cell is written.
                if (rows == null)
                {
                   throw new System.ArgumentNullException("_rows_not_null_114__variable");
                }

                int rows1 = 0;
                while (rows1 < rows.Length) {
                // Every row index in the group receives the same aggregate, so a group of three
                // rows writes v three times.
                this.cells[rows[rows1]] = v;
                rows1 = rows1 + 1;
                }    
  
                // F# represents unit as null in .NET, so null is the normal return value here.
                return null;
            }
        }

        /// <summary>
        /// Same per-group writer as cellSubtotal, but for nullable decimal results; null aggregates
        /// stay null and later become empty cells.
        /// </summary>
        [Serializable]
        internal sealed class numberSubtotal : FSharpFunc<int[], Unit>
        {
            public FSharpFunc<int[], decimal?> aggrFn;
            public decimal?[] cells;

            [System.Diagnostics.DebuggerNonUserCode]
            internal numberSubtotal(
              FSharpFunc<int[], decimal?> x,
              decimal?[] x2)
            {
                this.aggrFn = x;
                this.cells = x2;
            }

            public override Unit Invoke(int[] rows)
            {
                var v = this.aggrFn.Invoke(rows);

                if (rows == null)
                {
                    throw new System.ArgumentNullException("_rows_not_null_162__variable");
                }

                int rows1 = 0;
                while (rows1 < rows.Length) {
                this.cells[rows[rows1]] = v;
                rows1 = rows1 + 1;
                }

                return null;
            }
        }

        /// <summary>
        /// Per-group writer for nullable int results; subtotalGroups converts them to decimals
        /// after all groups finish.
        /// </summary>
        [Serializable]
        internal sealed class intSubtotal : FSharpFunc<int[], Unit>
        {
            public FSharpFunc<int[], int?> aggrFn;
            public int?[] cells;

            [System.Diagnostics.DebuggerNonUserCode]
            internal intSubtotal(
              FSharpFunc<int[], int?> x,
              int?[] x2)
            {
                this.aggrFn = x;
                this.cells = x2;
            }

            public override Unit Invoke(int[] rows)
            {
                var v = this.aggrFn.Invoke(rows);

                if (rows == null)
                {
                   throw new System.ArgumentNullException("_rows_not_null_138__variable");
                }

                int rows1 = 0;
                while (rows1 < rows.Length) {
               this.cells[rows[rows1]] = v;
               rows1 = rows1 + 1;
                }
    
                return null;
            }
        }

        /// <summary>
        /// Per-group writer for text results; the string array is copied into a ProtoColumn once
        /// the parallel pass completes.
        /// </summary>
        [Serializable]
        internal sealed class textSubtotal : FSharpFunc<int[], Unit>
        {
            public FSharpFunc<int[], string> aggrFn;
            public string[] cells;

            [System.Diagnostics.DebuggerNonUserCode]
            internal textSubtotal(
              FSharpFunc<int[], string> x,
              string[] x2) 
            {
                this.aggrFn = x;
                this.cells = x2;
            }

            public override Unit Invoke(int[] rows)
            {
                var v = this.aggrFn.Invoke(rows);
   
                if (rows == null)
                {
                    throw new System.ArgumentNullException("_rows_not_null_150__variable");
                }

                int rows1 = 0;
                while (rows1 < rows.Length) {
                this.cells[rows[rows1]] = v;
                rows1 = rows1 + 1;
                }

                return null;
            }
        }
    }
}
