/*
 * Computes hierarchical roll-up totals for a dataset in which each row names its parent through a
 * parent-key column. ExecuteRollUp first maps every primary key to its row, rejecting duplicate
 * keys and non-numeric amounts. It then walks up each row's ancestor chain and adds that row's own
 * amount into every ancestor's total. Each row thus ends with its own amount plus the amounts of
 * all its descendants. The totals either replace the amounts column or become a new column, and
 * missing parents, cycles, duplicate keys and bad amounts abort by raising a formatted failure
 * that carries 1-based row numbers.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;

[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class RollUpOperations {
  /// <summary>
  /// Changes cells[index] only when amount is a number: a numeric cell is summed with it, an empty
  /// cell takes it over, and any other content is left as is. An empty or non-numeric amount
  /// changes nothing.
  /// </summary>
  internal static void AccumulateCell(Cell[] cells, int index, Cell amount) {
    Cell existing = cells[index];
    if (existing.IsNumber) {
      if (amount.IsNumber) {
        decimal amountValue = ((Cell.Number)amount).Item;
        decimal existingValue = ((Cell.Number)existing).Item;
        cells[index] = Cell.NewNumber(existingValue+amountValue);
      }
    } else if (existing.IsEmpty) {
      if (amount.IsNumber)
        cells[index] = amount;
    }
  }

  internal static bool CellEquals(Cell left, Cell right) {
    return left.Equals(right, LanguagePrimitives.GenericEqualityComparer);
  }

  /// <summary>
  /// Walks the F# list node by node; the empty list is the node whose TailOrNull is null, so an
  /// empty list yields false.
  /// </summary>
  internal static bool ListContainsCell<T>(Cell cell, T state, FSharpList<Cell> list) {
    for (; ;) {
      if (list.TailOrNull==null)
        return false;
      if (CellEquals(cell, list.HeadOrDefault))
        return true;
      list = list.TailOrNull;
    }
  }

  /// <summary>
  /// Adds amount to every ancestor of row, following parentKey through keyIndex until an empty
  /// parent key marks the root. visited holds the primary keys already on this chain, starting with
  /// the row's own key. Example: A (root, 10), B (parent A, 5), C (parent B, 2); walking from C
  /// adds 2 to B and A, and walking from B adds 5 to A, giving 17, 7, 2.
  /// </summary>
  internal static void WalkParentChain(CancellationToken cancelToken, Cell[] cells, Dictionary<Cell, int> keyIndex, Field primaryKeyField, Field parentKeyField, FSharpList<Cell> visited, Cell parentKey, Cell amount, int row) {
    for (; ;) {
      cancelToken.ThrowIfCancellationRequested();
      if (parentKey.IsEmpty)
        return;
      int parentRow = 0;
      // A parent key that matches no primary key leaves the loop and fails with the 1-based number
      // of the row that named it.
      if (!keyIndex.TryGetValue(parentKey, out parentRow))
        break;
      Cell key = primaryKeyField[parentRow];
      // Reaching a key already on the chain means the hierarchy loops back on itself; the failure
      // reports the 1-based parent row.
      if (ListContainsCell<Cell>(key, key, visited)) {
        global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>(StringLookup.LookupString(-1667739245))).Invoke(parentRow+1);
        return;
      }
      AccumulateCell(cells, parentRow, amount);
      visited = FSharpList<Cell>.Cons(key, visited);
      parentKey = parentKeyField[parentRow];
      // row tracks the latest child, so a missing parent is reported against the row that points
      // to it.
      row = parentRow;
    }
    global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>(StringLookup.LookupString(-1667720863))).Invoke(row+1);
  }

  /// <summary>
  /// Indexing must finish over all rows before any parent walk starts, because a walk may look up a
  /// parent that appears later in the data.
  /// </summary>
  [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
  internal static ActionResult ExecuteRollUp(EvaluationContext context, RollUpAction action) {
    Tuple<Dataset, Field[], int> properties = action.Properties;
    int rowCount = properties.Item3;
    Field[] fields = properties.Item2;
    CancellationToken cancelToken = context.CancellationToken;
    Field valueField = DatasetModule.TrySelectField(action.AmountsColumnName, fields);
    // Starts each total as the row's own amount; the parent walks then add descendants' amounts
    // into this array.
    Cell[] cells = FieldModule.mapToArray<Cell>(IdentityCellFunc.Instance, cancelToken, valueField);
    // With no rows, the index and walks are skipped and the result column holds the mapped amounts
    // as they are.
    if (rowCount>0) {
      Dictionary<Cell, int> keyIndex = new global::System.Collections.Generic.Dictionary<Cell, int>();
      Field primaryKeyField = DatasetModule.TrySelectField(action.PrimaryKeyColumnName, fields);
      Field parentKeyField = DatasetModule.TrySelectField(action.ParentKeyColumnName, fields);
      FieldModule.iteri(new IndexRegistrar(valueField, keyIndex), primaryKeyField);
      FieldModule.iteri(new ParentKeyVisitor(cancelToken, valueField, cells, keyIndex, primaryKeyField, parentKeyField), parentKeyField);
    }
    ColumnBase column = new UncompressedColumn(cells);
    int? optionalInt = null;
    ColumnFormat? columnFormat = null;
    Field[] resultFields;
    // UpdateColumn swaps the totals into the amounts field, NewColumn appends them under
    // NewColumnName, and any other result type fails.
    switch (action.ResultType) {
    case Morph.CSContracts.RollUpResultType.UpdateColumn:
      resultFields = DatasetModule.ReplaceField(action.InvolvedField(new Field(valueField, column)), fields);
      break;
    case Morph.CSContracts.RollUpResultType.NewColumn:
      resultFields = DatasetModule.AppendField(action.NewField(action.NewColumnName, column, null, optionalInt, columnFormat), fields);
      break;
    default:
      resultFields = Helper.systemfail<Field[]>(StringLookup.LookupString(-1667739145));
      break;
    }
    return new ActionResult(resultFields, new string[]{}, new Warning[]{}, null);
  }

  [Serializable]
  internal sealed class IdentityCellFunc : FSharpFunc<Cell, Cell> {
    [DebuggerNonUserCode]
    internal IdentityCellFunc() {}

    /// <summary>
    /// Shared single instance; the function holds no state.
    /// </summary>
    internal static readonly IdentityCellFunc Instance = new IdentityCellFunc();

    public override Cell Invoke(Cell cell) {
      return cell;
    }
  }

  /// <summary>
  /// Adapts a curried two-int function: applying the first int yields an IndexActionWrapper around
  /// the remaining one-int function. This lets InvokeFast pass both row numbers to the
  /// duplicate-key failure.
  /// </summary>
  [Serializable]
  internal sealed class NestedIndexAction : FSharpFunc<int, FSharpFunc<int, Unit>> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<int, FSharpFunc<int, Unit>> Inner;

    [DebuggerNonUserCode]
    internal NestedIndexAction(FSharpFunc<int, FSharpFunc<int, Unit>> inner) {
      Inner = inner;
    }

    public override FSharpFunc<int, Unit> Invoke(int value) {
      FSharpFunc<int, Unit> next = Inner.Invoke(value);
      return new IndexActionWrapper(next);
    }
  }

  [Serializable]
  internal sealed class IndexRegistrar : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, Cell, Unit> {
    public Field ValueField;

    public Dictionary<Cell, int> KeyIndex;

    [DebuggerNonUserCode]
    internal IndexRegistrar(Field valueField, Dictionary<Cell, int> keyIndex) {
      ValueField = valueField;
      KeyIndex = keyIndex;
    }

    /// <summary>
    /// Records the row of each primary key and rejects a repeated key with both 1-based row
    /// numbers. It also checks the same row's amount, which must be empty or a number.
    /// </summary>
    public override Unit Invoke(int row, Cell key) {
      int existingRow;
      bool found = KeyIndex.TryGetValue(key, out existingRow);
      if (found) {
        Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>> fail = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, FSharpFunc<int, Unit>>, Unit>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, Unit>>, Unit, string, Unit, Tuple<int, int>>(StringLookup.LookupString(-1667721051)));
        FSharpFunc<int, int>.InvokeFast<Unit>(new NestedIndexAction(fail), existingRow+1, row+1);
      } else  KeyIndex.Add(key, row);
      Cell value = ValueField[row];
      if (value.IsEmpty||value.IsNumber)
        return null;
      return global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>(StringLookup.LookupString(-1667739607))).Invoke(row+1);
    }
  }

  /// <summary>
  /// Forwards each call to Inner with the same argument.
  /// </summary>
  [Serializable]
  internal sealed class IndexActionWrapper : FSharpFunc<int, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<int, Unit> Inner;

    [DebuggerNonUserCode]
    internal IndexActionWrapper(FSharpFunc<int, Unit> inner) {
      Inner = inner;
    }

    public override Unit Invoke(int value) {
      return Inner.Invoke(value);
    }
  }

  [Serializable]
  internal sealed class ParentKeyVisitor : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, Cell, Unit> {
    public CancellationToken CancelToken;

    public Field ValueField;

    public Cell[] Cells;

    public Dictionary<Cell, int> KeyIndex;

    public Field PrimaryKeyField;

    public Field ParentKeyField;

    [DebuggerNonUserCode]
    internal ParentKeyVisitor(CancellationToken cancelToken, Field valueField, Cell[] cells, Dictionary<Cell, int> keyIndex, Field primaryKeyField, Field parentKeyField) {
      CancelToken = cancelToken;
      ValueField = valueField;
      Cells = cells;
      KeyIndex = keyIndex;
      PrimaryKeyField = primaryKeyField;
      ParentKeyField = parentKeyField;
    }

    /// <summary>
    /// Starts the chain's visited list with the row's own key. It passes the row's original amount
    /// from ValueField rather than its running total in Cells, so each amount is added exactly once
    /// to each ancestor.
    /// </summary>
    public override Unit Invoke(int row, Cell parentKey) {
      RollUpOperations.WalkParentChain(CancelToken, Cells, KeyIndex, PrimaryKeyField, ParentKeyField, FSharpList<Cell>.Cons(PrimaryKeyField[row], FSharpList<Cell>.Empty), parentKey, ValueField[row], row);
      return null;
    }
  }
}
