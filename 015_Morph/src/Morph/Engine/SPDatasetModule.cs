/*
 * Implements two column operations over an array of fields. Repeat-rows reads a numeric counts
 * column and checks each count and the running total. It builds an index that repeats each source
 * row count times, selects those rows from every field, and overwrites the counts column with each
 * copy's 1-based ordinal. Replace maps every cell of one column through a cell-to-cell dictionary.
 * When the missing-value option is Fail, a side dictionary tracks which keys were never matched,
 * and the first unmatched key raises an error once the whole column has been mapped.
 */
#nullable disable
namespace Morph.Engine
{
  using global::System;
  using global::System.Collections.Generic;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using global::Morph.FSContracts;

  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class RepeatRows
  {
    
    /// <summary>
    /// Predicate used by getCounts to reject counts with a fractional part.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static Microsoft.FSharp.Core.FSharpFunc<decimal, bool> isWholeNumber
    {
      get
      {
        return global::Morph.Engine.ao.cdj;
      }
    }
    
    /// <summary>
    /// Per-row limit; getCounts compares each count against it before casting the decimal to int.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static decimal maxRepeatCount
    {
      get
      {
        return global::Morph.Engine.ao.cdk;
      }
    }

    /// <summary>
    /// Checks every cell of the counts field in row order and returns the sum with a per-row count
    /// array. A cell must be a number, whole and at least 0; a zero is accepted and drops that row
    /// from the output. For cells 2, 0, 3 the result is (5, [2, 0, 3]).
    /// </summary>
    internal static global::System.Tuple<int, int[]> getCounts(global::Morph.FSContracts.Field field)
    {
      int total = 0;
      int[] counts = ArrayModule.ZeroCreate<int>(field.Length);
      for (int row = 0; row < field.Length; row = row + 1)
      {
        Cell cell = field[row];
        bool valid = false;
        if (cell.IsNumber)
        {
          decimal value = ((Cell.Number)cell).Item;
          if (isWholeNumber.Invoke(value) && value >= 0m)
          {
            // Tested before the cast on the next lines, so a single oversized count fails here
            // rather than at the int conversion.
            if (value > maxRepeatCount)
            {
              throw new global::System.Exception("The total number of rows exceeds the allowed maximum.");
            }
            int count = (int)value;
            total = total + count;
            // The running total is tested after each addition, so this error can come from a later
            // row even when every single count is within the per-row limit.
            if (total > 536870897)
            {
              throw new global::System.Exception("The total number of rows exceeds the allowed maximum.");
            }
            counts[row] = count;
            valid = true;
          }
        }
        // Text or other non-number cells, fractions such as 2.5 and negatives all reach this
        // branch.
        if (!valid)
        {
          // Formats the message and throws; the row is reported 1-based, so the first data row
          // reads as row 1.
          Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, int>("Invalid repeat count in row %d")).Invoke(row + 1);
        }
      }
      return new global::System.Tuple<int, int[]>(total, counts);
    }

    /// <summary>
    /// Expands the counts into output order: rowIndex[i] is the source row of output row i, and
    /// proto receives i's copy number. Counts [2, 0, 3] give total 5, rowIndex [0, 0, 2, 2, 2],
    /// copy numbers 1, 2, 1, 2, 3 and maxCount 3. ArrayModule.Max throws on an empty array, so
    /// counts must be non-empty; repeat only calls this when total is positive.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
    internal static global::System.Tuple<int, global::Morph.FSContracts.CompressedBitArray, int[]> buildIndex(int total, int[] counts)
    {
      int[] rowIndex = ArrayModule.ZeroCreate<int>(total);
      int maxCount = ArrayModule.Max<int>(counts);
      // Created with the total length and the largest copy number it will receive.
      global::Morph.FSContracts.CompressedBitProtoArray proto = new global::Morph.FSContracts.CompressedBitProtoArray(total, maxCount);
      int position = 0;
      for (int row = 0; row < counts.Length; row = row + 1)
      {
        int count = counts[row];
        for (int copy = 1; copy <= count; copy = copy + 1)
        {
          rowIndex[position] = row;
          proto.Add(copy);
          position = position + 1;
        }
      }
      return new global::System.Tuple<int, global::Morph.FSContracts.CompressedBitArray, int[]>(maxCount, proto.ToColumnVector(), rowIndex);
    }

    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1, 1})]
    public static global::Morph.FSContracts.Field[] repeat(global::System.Threading.CancellationToken token, global::Morph.FSContracts.Field selectedField, global::Morph.FSContracts.Field[] fields)
    {
      global::System.Tuple<int, int[]> countInfo = getCounts(selectedField);
      int total = countInfo.Item1;
      int[] counts = countInfo.Item2;
      // All counts zero, or an empty counts field, leaves no rows. The fields go through trim
      // instead, which also avoids calling buildIndex, whose Max would fail on an empty counts
      // array.
      if (total == 0)
      {
        return global::Morph.DataServices.DatasetModule.trim(fields);
      }
      global::System.Tuple<int, global::Morph.FSContracts.CompressedBitArray, int[]> index = buildIndex(total, counts);
      global::Morph.FSContracts.CompressedBitArray bits = index.Item2;
      int[] rowIndex = index.Item3;
      int maxCount = index.Item1;
      // Value table for the compressed column. Slot k holds the number k for 1 ≤ k ≤ maxCount, and
      // slot 0, which buildIndex never emits, holds Nothing; with maxCount 3 it is [Nothing, 1, 2,
      // 3].
      Cell[] values = ArrayModule.Create<Cell>(maxCount + 1, Cell.Nothing);
      for (int copy = 1; copy <= maxCount; copy = copy + 1)
      {
        values[copy] = Cell.NewNumber(global::System.Convert.ToDecimal(copy));
      }
      // The counts field is rebuilt from selectedField with a new column of copy ordinals, so a
      // source row repeated three times reads 1, 2, 3 in this column.
      global::Morph.FSContracts.Field newField = new global::Morph.FSContracts.Field(selectedField, new global::Morph.FSContracts.CompressedColumn(values, bits, false, true));
      // SelectRows duplicates every field along rowIndex under the cancellation token. The rebuilt
      // counts field then replaces the selected one, which would otherwise just hold its original
      // counts repeated.
      return global::Morph.DataServices.DatasetModule.ReplaceFieldsIn(global::Morph.DataServices.DatasetModule.SelectRows(rowIndex, token, fields), new Morph.FSContracts.Field[] {newField});
    }

    /// <summary>
    /// Resolves the counts column by name, reports it to the action as involved, then runs repeat
    /// on the action's fields.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
    public static global::Morph.FSContracts.Field[] Run(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.RepeatRowsAction action)
    {
      string countsColumnName = action.CountsColumnName;
      global::System.Tuple<global::Morph.FSContracts.Dataset, global::Morph.FSContracts.Field[], int> properties = action.Properties;
      global::Morph.FSContracts.Field[] fields = properties.Item2;
      global::System.Threading.CancellationToken token = context.CancellationToken;
      global::Morph.FSContracts.Field selectedField = global::Morph.DataServices.DatasetModule.TrySelectField(countsColumnName, fields);
      action.InvolvedField(selectedField);
      return repeat(token, selectedField, fields);
    }
    
    /// <summary>
    /// decimal.Truncate drops the fraction toward zero, so -2.0 also counts as whole; getCounts
    /// therefore tests the sign separately.
    /// </summary>
    [global::System.Serializable]
    internal sealed class IsWholeNumber : FSharpFunc<decimal, bool>
    {
      
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal IsWholeNumber()
      {
      }

      /// <summary>
      /// True when the value has no fractional part, such as 3 or 3.0 (not 2.5).
      /// </summary>
      public override bool Invoke(decimal value)
      {
        return decimal.Truncate(value) == value;
      }
      
      internal static readonly global::Morph.Engine.RepeatRows.IsWholeNumber Instance = new global::Morph.Engine.RepeatRows.IsWholeNumber();
    }
  }

  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  internal static class Replace
  {
    /// <summary>
    /// Replaces cells of one column by dictionary lookup and keeps the column's MetaColumn. Under
    /// the Fail option, every dictionary key must match at least one cell, or the run fails.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
    internal static global::Morph.FSContracts.Field[] Run(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.ReplaceAction action)
    {
      global::System.Tuple<global::Morph.FSContracts.Dataset, global::Morph.FSContracts.Field[], int> properties = action.Properties;
      global::Morph.FSContracts.Field[] fields = properties.Item2;
      global::System.Threading.CancellationToken token = context.CancellationToken;
      global::System.Collections.Generic.Dictionary<Cell, Cell> values = action.CalculatedValues;
      bool shouldFail = action.MissingValueOption == global::Morph.CSContracts.ReplaceMissingValueOption.Fail;
      global::System.Collections.Generic.Dictionary<Cell, bool> checkDict = new global::System.Collections.Generic.Dictionary<Cell, bool>(new global::Morph.FSContracts.CellEqualityComparer());
      // Every key starts as true, meaning not yet matched; ReplaceCell flips a key to false when a
      // cell hits it.
      if (shouldFail)
      {
        SeqModule.Iterate<KeyValuePair<Cell, Cell>>(new RegisterKey(token, checkDict), values);
      }
      FSharpFunc<Cell, Cell> replaceCell = new ReplaceCell(values, shouldFail, checkDict);
      global::Morph.FSContracts.Field field = global::Morph.DataServices.DatasetModule.TrySelectField(action.ColumnName, fields);
      global::Morph.FSContracts.Field mapped = global::Morph.DataServices.FieldModule.map(token, true, replaceCell, field);
      // Must come after map, since mapping is what clears the flags; checking earlier would report
      // every key as missing.
      if (shouldFail)
      {
        SeqModule.Iterate<KeyValuePair<Cell, bool>>(new FailOnUnused(action), checkDict);
      }
      // The result is rebuilt under the action's column name with the mapped cells, and returned
      // through InvolvedField before it goes back into the field array.
      global::Morph.FSContracts.Field result = action.InvolvedField(new global::Morph.FSContracts.Field(action.ColumnName, mapped.Column, field.MetaColumn));
      return global::Morph.DataServices.DatasetModule.ReplaceFieldsIn(fields, new Morph.FSContracts.Field[] {result});
    }
    
    /// <summary>
    /// Copies one dictionary key into checkDict as unmatched, checking for cancellation per key.
    /// Dictionary.Add throws if two keys are equal under CellEqualityComparer.
    /// </summary>
    [global::System.Serializable]
    internal sealed class RegisterKey : FSharpFunc<KeyValuePair<Cell, Cell>, Unit>
    {
      public global::System.Threading.CancellationToken token;
      public global::System.Collections.Generic.Dictionary<Cell, bool> checkDict;
      
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal RegisterKey(global::System.Threading.CancellationToken token, Dictionary<Cell, bool> checkDict)
      {
        this.token = token;
        this.checkDict = checkDict;
      }
      
      public override Microsoft.FSharp.Core.Unit Invoke(KeyValuePair<Cell, Cell> pair)
      {
        this.token.ThrowIfCancellationRequested();
        this.checkDict.Add(pair.Key, true);
        return null;
      }
    }
    
    /// <summary>
    /// Raises the failure for a key still flagged true, naming the key's content and the formatted
    /// column name. Because the failure throws, only the first unmatched key met in enumeration
    /// order is reported.
    /// </summary>
    [global::System.Serializable]
    internal sealed class FailOnUnused : FSharpFunc<KeyValuePair<Cell, bool>, Unit>
    {
      public global::Morph.CSContracts.Actions.ReplaceAction action;
      
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal FailOnUnused(global::Morph.CSContracts.Actions.ReplaceAction action)
      {
        this.action = action;
      }
      
      public override Microsoft.FSharp.Core.Unit Invoke(KeyValuePair<Cell, bool> pair)
      {
        if (pair.Value)
        {
          FSharpFunc<string, FSharpFunc<string, Unit>> fail = Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, global::System.Tuple<string, string>>("Value \"%s\" was not found in column %s"));
          return Microsoft.FSharp.Core.FSharpFunc<string, string>.InvokeFast<Microsoft.FSharp.Core.Unit>(new FailFirstArgument(fail), pair.Key.Content, global::Morph.CSContracts.Util.ContractsUtil.ColumnName(this.action.ColumnName));
        }
        else
        {
          return null;
        }
      }
    }
    
    /// <summary>
    /// Curried adapter over the two-argument format function: it applies the first string and wraps
    /// the result, so the failure fires once the second string is supplied.
    /// </summary>
    [global::System.Serializable]
    internal sealed class FailFirstArgument : FSharpFunc<string, FSharpFunc<string, Unit>>
    {
      
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>> clo1;
      
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal FailFirstArgument(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>> func)
      {
        this.clo1 = func;
      }
      
      public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> Invoke(string value)
      {
        Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> next = this.clo1.Invoke(value);
        return new FailSecondArgument(next);
      }
    }
    
    [global::System.Serializable]
    internal sealed class FailSecondArgument : FSharpFunc<string, Unit>
    {
      
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> clo2;
      
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal FailSecondArgument(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> func)
      {
        this.clo2 = func;
      }
      
      public override Microsoft.FSharp.Core.Unit Invoke(string value)
      {
        return this.clo2.Invoke(value);
      }
    }
    
    /// <summary>
    /// Mapping function applied to each cell: a cell found in dict yields its replacement, and any
    /// other cell passes through unchanged.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ReplaceCell : FSharpFunc<global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>
    {
      public global::System.Collections.Generic.Dictionary<Cell, Cell> dict;
      public bool shouldFail;
      public global::System.Collections.Generic.Dictionary<Cell, bool> checkDict;
      
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ReplaceCell(Dictionary<Cell, Cell> dict, bool shouldFail, Dictionary<Cell, bool> checkDict)
      {
        this.dict = dict;
        this.shouldFail = shouldFail;
        this.checkDict = checkDict;
      }

      public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell)
      {
        global::Morph.FSContracts.Cell replacement;
        bool found = this.dict.TryGetValue(cell, out replacement);
        if (found && this.shouldFail)
        {
          // Marks the key as matched in checkDict so that FailOnUnused skips it; this happens only
          // under the Fail option.
          this.checkDict[cell] = false;
          return replacement;
        }
        else
        {
          if (found)
          {
            return replacement;
          }
          else
          {
            return cell;
          }
        }
      }
    }
  }
}
