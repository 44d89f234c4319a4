/*
 * Compares two tables and builds a four-column difference report. CompareTables reads each side's
 * fields and row count. It writes rows for column names found on one side only, for names that
 * match as sets but differ in order or repetition, and for differing row counts. It then pairs
 * same-named columns and runs ColumnPairComparer on every pair in parallel. Each comparer threads
 * an F# list of (message, column name, left value, right value) tuples through the
 * CollectCellMismatches overloads and the list-prepending closures. The tuples are appended row by
 * row into four ProtoColumns, and the evaluation context's cancellation token is polled between
 * steps and every 4096 items in the longer loops.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux.Containers;

[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static partial class ColumnDiffs {
  /// <summary>
  /// Reads the same property from both profiles through prop and adds at most one message to the
  /// front of res. It adds nothing when the values are equal, numMsg when the second profile's
  /// value is lower, and textMsg when it is higher. Example: fp 10 and cur 7 give
  /// Decimal.Compare(7, 10) &lt; 0, so (numMsg, name, 10, 7) is consed onto res. The first
  /// profile's value is always stored before the second's.
  /// </summary>
  internal static global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T1, string, decimal, decimal>> PrependBoundCase<T1>(global::Morph.FSContracts.ColumnProfile pp1, global::Morph.FSContracts.ColumnProfile pp2, string name, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> prop, T1 numMsg, T1 textMsg, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T1, string, decimal, decimal>> res) {
    decimal @fp = prop.Invoke(pp1);
    
    decimal @cur = prop.Invoke(pp2);
    
    int i = global::System.Decimal.Compare(@cur, @fp);
    switch (i) {
      case 0 : {
        return res;
        }
      
      default : {
        if (i < 0) {
          return global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T1, string, decimal, decimal>>.Cons(global::System.Tuple.Create(numMsg, name, @fp, @cur), res);
        }
        else {
          return global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T1, string, decimal, decimal>>.Cons(global::System.Tuple.Create(textMsg, name, @fp, @cur), res);
        }
        }
      }
    
  }
  
  /// <summary>
  /// Returns a list-to-list closure instead of applying the check at once, so the caller can apply
  /// it to whatever list it holds later. The closure adds a message only when one side's value is
  /// zero and the other's is positive (see ZeroSidedPairFilter).
  /// </summary>
  internal static global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T1, string, decimal, decimal>>, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T1, string, decimal, decimal>>> CreateBoundFilter<T1>(global::Morph.FSContracts.ColumnProfile pp1, global::Morph.FSContracts.ColumnProfile pp2, string name, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> prop, T1 numMsg, T1 textMsg) {
    return new ZeroSidedPairFilter<T1>(pp1, pp2, name, prop, numMsg, textMsg);
  }
  
  /// <summary>
  /// Wraps one conditional message in a closure. Applying it to a list prepends (key, label,
  /// firstCount, secondCount) when include is true and otherwise returns the list untouched. The
  /// key lands in the first tuple slot and the label in the second, which is the (message, column
  /// name) order the report rows use.
  /// </summary>
  internal static global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>>, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>>> PrependIfFlagged(string label, bool include, string key, decimal firstCount, decimal secondCount) {
    return new PrependPairClosure(label, include, key, firstCount, secondCount);
  }
  
  /// <summary>
  /// Compares the distinct values of two fields as sets and reports how many values each side has
  /// that the other lacks. hs1 is filled from field2's unique values and hs2 from field1's, so
  /// lhsOnly holds values seen only in field2 and rhsOnly values seen only in field1. Example:
  /// field2 unique {a, b, c} and field1 unique {b, d} give lhsOnly {a, c} with count 2 and rhsOnly
  /// {d} with count 1. A message is produced only for a count above zero, and each one is prepended
  /// to res.
  /// </summary>
  internal static global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>> CollectCellMismatches(global::Morph.Engine.EvaluationContext ec, global::Morph.FSContracts.Field field1, global::Morph.FSContracts.Field field2, string name, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>> res) {
    global::Morph.FSContracts.Cell[] values2 = field2.GetUniqueValues(ec.CancellationToken);
    
    global::Morph.FSContracts.Cell[] values1 = field1.GetUniqueValues(ec.CancellationToken);
    
    // Both sets are presized from values2.Length; the capacity affects only allocation, not the
    // result. FSharpRef wraps each set so the collector closures reach the same instance.
    FSharpRef<global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>> hs1 = new FSharpRef<global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>>(new global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>(values2.Length));
    
    FSharpRef<global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>> hs2 = new FSharpRef<global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>>(new global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>(values2.Length));
    
    // Checked once before the two fills, which then poll the token themselves every 4096 cells.
    ec.CancellationToken.ThrowIfCancellationRequested();
    global::Microsoft.FSharp.Collections.ArrayModule.IterateIndexed<global::Morph.FSContracts.Cell>(new LeftCellCollector(ec, hs1), values2);
    
    global::Microsoft.FSharp.Collections.ArrayModule.IterateIndexed<global::Morph.FSContracts.Cell>(new RightCellCollector(ec, hs2), values1);
    
    // hs1 is copied before ExceptWith because the rhsOnly difference below still needs it whole.
    // Subtracting in place would strip the shared values from hs1, and rhsOnly would then keep
    // them.
    global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell> lhsOnly = new global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>(hs1.contents);
    lhsOnly.ExceptWith(hs2.contents);
    ec.CancellationToken.ThrowIfCancellationRequested();
    global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell> rhsOnly = new global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>(hs2.contents);
    rhsOnly.ExceptWith(hs1.contents);
    ec.CancellationToken.ThrowIfCancellationRequested();
    // Set sizes are ints and are converted so they fit the decimal slots of the message tuples.
    decimal rc1 = global::System.Convert.ToDecimal(rhsOnly.Count);
    
    decimal lc1 = global::System.Convert.ToDecimal(lhsOnly.Count);
    
    // The rhsOnly message is built first, with 0 in the first count slot and rc1 in the second. In
    // the example it is (key, name, 0, 1), consed onto res.
    global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>> msg1 = ColumnDiffs.PrependIfFlagged(name, rc1 > new decimal(0), StringLookup.LookupString(-1667710615), new decimal(0), rc1).Invoke(res);
    
    // The lhsOnly message carries (lc1, 0) in its first slot, so in the example it holds
    // (2, 0). It is prepended last and so sits ahead of the rhsOnly message in the list.
    return ColumnDiffs.PrependIfFlagged(name, lc1 > new decimal(0), StringLookup.LookupString(-1667710304), lc1, new decimal(0)).Invoke(msg1);
  }
  
  /// <summary>
  /// Walks both fields position by position over their common length and reports only the first
  /// position where the cells differ. done stays true while every cell so far has matched, and i is
  /// not advanced on a mismatch, so after the loop it indexes the differing cell. If the shared
  /// prefix matches, including when the lengths differ, res is returned unchanged.
  /// </summary>
  internal static global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>> CollectCellMismatches(global::Morph.Engine.EvaluationContext ec, global::Morph.FSContracts.Field field1, global::Morph.FSContracts.Field field2, string name, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>> res) {
    bool done = true;
    
    int i = 0;
    while (done && i < field2.Length && i < field1.Length) {
      global::Morph.FSContracts.Cell c = field1[i];
      
      // Cells are compared with F# generic structural equality.
      if (!(field2[i].Equals(c, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer))) {
        done = false;
      }
      else {
        i = i + 1;
      }
      
      // The token is polled when i reaches 4096, 8192 and so on. It is also polled when a mismatch
      // is found at such an index, including index 0.
      if (i % 4096 == 0) {
        ec.CancellationToken.ThrowIfCancellationRequested();
      }
      
    }
    if (!(done)) {
      // The reported position is one-based. For field1 [x, y, z] and field2 [x, q, z], the
      // mismatch at index 1 appends "2" to the looked-up text and stores field2's cell q before
      // field1's cell y.
      return global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>.Cons(global::System.Tuple.Create(StringLookup.LookupString(-1667710220) + (i + 1).ToString(), name, field2[i], field1[i]), res);
    }
    
    return res;
  }
  
  /// <summary>
  /// Appends one cell to a report column, choosing the typed Add overload by the cell's case.
  /// Number, text and boolean cells keep their payload; every other case, such as Cell.Nothing,
  /// becomes an empty entry. Every row in CompareTables adds exactly one entry to each of the four
  /// columns, so they stay aligned.
  /// </summary>
  internal static void AppendCell(global::Morph.FSContracts.ProtoColumn msg, global::Morph.FSContracts.Cell cell) {
    if (cell.IsNumber) {
      global::Morph.FSContracts.Cell.Number x = (global::Morph.FSContracts.Cell.Number)cell;
      
      ((ColumnAssembler)msg).Add(x.Item);
    }
    else if (cell.IsText) {
      global::Morph.FSContracts.Cell.Text x0 = (global::Morph.FSContracts.Cell.Text)cell;
      
      ((ColumnAssembler)msg).Add(x0.Item);
    }
    else if (cell.IsBoolean) {
      global::Morph.FSContracts.Cell.Boolean x1 = (global::Morph.FSContracts.Cell.Boolean)cell;
      
      ((ColumnAssembler)msg).Add(x1.Item);
    }
    else {
      ((ColumnAssembler)msg).AddNothing();
    }
    
  }
  
  /// <summary>
  /// Builds the whole difference report for two tables. Each side's properties tuple supplies its
  /// fields in Item2 and its row count in Item3. Rows are written in a fixed order: columns only in
  /// the first table, columns only in the second, one row when the name sets match but the name
  /// arrays do not, one row when row counts differ, then the per-column content messages.
  /// </summary>
  internal static global::Morph.FSContracts.Field[] CompareTables(global::Morph.Engine.EvaluationContext ec, global::Morph.CSContracts.Actions.CompareTablesAction args) {
    global::System.Tuple<global::Morph.FSContracts.Dataset, global::Morph.FSContracts.Field[], int> patternInput = args.Properties;
    
    int count1 = patternInput.Item3;
    global::Morph.FSContracts.Field[] fields1 = patternInput.Item2;
    
    global::System.Tuple<global::Morph.FSContracts.Dataset, global::Morph.FSContracts.Field[], int> patternInput1 = args.Properties2;
    
    global::Morph.FSContracts.Field[] fields2 = patternInput1.Item2;
    int count2 = patternInput1.Item3;
    
    // These are the four report columns, and their names come from LookupString. Every row below
    // writes one entry to each of them.
    global::Morph.FSContracts.ProtoColumn msgName = new global::Morph.FSContracts.ProtoColumn(StringLookup.LookupString(-1667695535));
    
    global::Morph.FSContracts.ProtoColumn msgType = new global::Morph.FSContracts.ProtoColumn(StringLookup.LookupString(-1667695549));
    
    global::Morph.FSContracts.ProtoColumn msgLhs = new global::Morph.FSContracts.ProtoColumn(StringLookup.LookupString(-1667695540));
    
    global::Morph.FSContracts.ProtoColumn msgRhs = new global::Morph.FSContracts.ProtoColumn(StringLookup.LookupString(-1667695491));
    
    // A null field array on either side raises ArgumentNullException before any row is written.
    if (fields1 == null) {
      throw new global::System.ArgumentNullException(StringLookup.LookupString(-1667703484));
    }
    // Names of the first table in field order. This is kept as an array rather than only a set,
    // because the order check further down compares the arrays.
    string[] map = new string[fields1.Length];
    
    for (int _i1 = 0; _i1 < fields1.Length; ++_i1) {
      map[_i1] = fields1[_i1].Name;
    }
    
    if (fields2 == null) {
      throw new global::System.ArgumentNullException(StringLookup.LookupString(-1667703484));
    }
    string[] names2 = new string[fields2.Length];
    
    for (int _i2 = 0; _i2 < fields2.Length; ++_i2) {
      names2[_i2] = fields2[_i2].Name;
    }
    
    FSharpSet<string> first = SetModule.OfArray<string>(map);
    
    FSharpSet<string> second = SetModule.OfArray<string>(names2);
    
    // F# set difference gives the names in the first table that the second lacks, and rhsOnlyNames
    // holds the reverse. F# sets iterate in ascending order, so the writers below emit these rows
    // sorted by name.
    FSharpSet<string> lhsOnlyNames = first - second;
    
    FSharpSet<string> rhsOnlyNames = second - first;
    
    // The writers take the columns as msgName, msgType, msgLhs, msgRhs. Their first field
    // therefore receives the message text and their second the column name, matching the content
    // rows below.
    global::Microsoft.FSharp.Collections.SetModule.Iterate<string>(new LeftOnlyKeyWriter(msgName, msgType, msgLhs, msgRhs), lhsOnlyNames);
    
    global::Microsoft.FSharp.Collections.SetModule.Iterate<string>(new RightOnlyKeyWriter(msgName, msgType, msgLhs, msgRhs), rhsOnlyNames);
    
    // Equal name sets with unequal arrays mean the names are reordered or repeated. Both [a, b]
    // against [b, a] and [a, a, b] against [a, b] take this branch and write one row with an empty
    // type and no values. GenericEqualityIntrinsic compares the arrays element by element.
    if (lhsOnlyNames.IsEmpty && rhsOnlyNames.IsEmpty && !global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<string[]>(map, names2)) {
      string msg1Type = string.Empty;
      
      ((ColumnAssembler)msgName).Add(StringLookup.LookupString(-1667695213));
      ((ColumnAssembler)msgType).Add(msg1Type);
      ((ColumnAssembler)msgLhs).AddNothing();
      ((ColumnAssembler)msgRhs).AddNothing();
    }
    
    // For each left field, the first right field with the same name is found. Unmatched left
    // fields get None (null here) and are dropped by Array.choose, so pairs keeps left-table
    // order.
    FSharpOption<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>>[] candidates = new FSharpOption<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>>[fields1.Length];
    
    for (int _i3 = 0; _i3 < candidates.Length; ++_i3) {
      global::Morph.FSContracts.Field field1 = fields1[_i3];
      
      FSharpOption<global::Morph.FSContracts.Field> matchValue = global::Microsoft.FSharp.Collections.ArrayModule.TryFind<global::Morph.FSContracts.Field>(new NameMatcher(field1), fields2);
      
      if (matchValue != null) {
        candidates[_i3] = FSharpOption<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>>.Some(global::System.Tuple.Create(field1, matchValue.Value));
      }
      else {
        candidates[_i3] = null;
      }
    }
    
    global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>[] pairs = global::Microsoft.FSharp.Collections.ArrayModule.Choose<FSharpOption<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>>, global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>>(OptionPassthrough.Instance, candidates);
    
    // countsDiffer becomes ColumnPairComparer's SkipValueChecks. Unequal row counts therefore turn
    // off the positional cell comparison and the PrependBoundCase step for every pair.
    bool countsDiffer = count1 != count2;
    
    // The row-count row is written only when at least one column pair exists. For example, count1
    // 100 and count2 120 take the first branch with 100 and 120 in the value columns; equal counts
    // write nothing.
    if (pairs.Length > 0) {
      if (count1 < count2) {
        string msg1Type1 = string.Empty;
        
        decimal lhsNbCount = global::System.Convert.ToDecimal(count1);
        
        decimal rhsNbCount = global::System.Convert.ToDecimal(count2);
        
        ((ColumnAssembler)msgName).Add(StringLookup.LookupString(-1667695174));
        ((ColumnAssembler)msgType).Add(msg1Type1);
        ((ColumnAssembler)msgLhs).Add(lhsNbCount);
        ((ColumnAssembler)msgRhs).Add(rhsNbCount);
      }
      else if (count1 > count2) {
        string msg1Type3 = string.Empty;
        
        decimal lhsNbCount1 = global::System.Convert.ToDecimal(count1);
        
        decimal rhsNbCount1 = global::System.Convert.ToDecimal(count2);
        
        ((ColumnAssembler)msgName).Add(StringLookup.LookupString(-1667695139));
        ((ColumnAssembler)msgType).Add(msg1Type3);
        ((ColumnAssembler)msgLhs).Add(lhsNbCount1);
        ((ColumnAssembler)msgRhs).Add(rhsNbCount1);
      }
    }
    
    FSharpFunc<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>, global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>[]> pairComparer = new ColumnPairComparer(ec, countsDiffer);
    
    // Array.Parallel.collect runs the comparer for each pair on worker threads and concatenates
    // the per-pair arrays in pair order. The report columns are written only after it returns, on
    // the calling thread.
    global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>[] contentMsg1 = global::Microsoft.FSharp.Collections.ArrayModule.Parallel.Collect<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>, global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>(pairComparer, pairs);
    if (contentMsg1 == null) {
      throw new global::System.ArgumentNullException(StringLookup.LookupString(-1667703484));
    }
    int _i4 = 0;
    while (_i4 < contentMsg1.Length) {
      global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell> patternInput2 = contentMsg1[_i4];
      
      {
        string msg1Name = patternInput2.Item1;
        
        string msg1Type2 = patternInput2.Item2;
        
        global::Morph.FSContracts.Cell lhsValue = patternInput2.Item3;
        
        global::Morph.FSContracts.Cell rhsValue = patternInput2.Item4;
        ((ColumnAssembler)msgName).Add(msg1Name);
        ((ColumnAssembler)msgType).Add(msg1Type2);
        // Both value cells go through AppendCell, so each cell's case picks the matching Add
        // overload.
        ColumnDiffs.AppendCell(msgLhs, lhsValue);
        ColumnDiffs.AppendCell(msgRhs, rhsValue);
      }
      
      _i4 = _i4 + 1;
    }
    // The columns are returned in the same order the rows filled them: message, column name, first
    // value, second value.
    return args.NewFields(new global::Morph.FSContracts.Field[]{msgName.ToField(), msgType.ToField(), msgLhs.ToField(), msgRhs.ToField()});
  }
  
  /// <summary>
  /// Selector that turns a profile's NonIntegerCount into a decimal, in the shape that
  /// PrependBoundCase and ZeroSidedPairFilter take. It holds no state, so one shared Instance
  /// serves every call.
  /// </summary>
  [global::System.Serializable]
  internal sealed class NonIntegerCountSelector : FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> {
    internal static readonly NonIntegerCountSelector Instance = new NonIntegerCountSelector();
    
    internal NonIntegerCountSelector() {
    }
    
    public override decimal Invoke(global::Morph.FSContracts.ColumnProfile profile) {
      return global::System.Convert.ToDecimal(profile.NonIntegerCount);
    }
  }
  
  /// <summary>
  /// Produces all content messages for one pair of same-named columns. It captures the evaluation
  /// context for cancellation, and SkipValueChecks, which CompareTables sets when the two tables'
  /// row counts differ.
  /// </summary>
  [global::System.Serializable]
  internal sealed class ColumnPairComparer : FSharpFunc<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>, global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>[]> {
    public global::Morph.Engine.EvaluationContext Context;
    
    public bool SkipValueChecks;
    
    internal ColumnPairComparer(global::Morph.Engine.EvaluationContext ec, bool skipValueChecks) {
      Context = ec;
      SkipValueChecks = skipValueChecks;
    }
    
    /// <summary>
    /// The distinct-value comparison always runs. When checks are enabled, PrependBoundCase then
    /// adds to the front of that list. The decimal messages are turned into Cell tuples, and a
    /// uniqueness message may be appended at the end. When checks are enabled, the first positional
    /// mismatch is consed onto the front. The finished list goes through ListExt.toRevArray.
    /// </summary>
    public override global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>[] Invoke(global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field> pair) {
      global::Morph.FSContracts.Field field1 = pair.Item1;
      
      global::Morph.FSContracts.Field field2 = pair.Item2;
      
      // Profiles are fetched with the token so a long profiling run can be cancelled.
      global::Morph.FSContracts.ColumnProfile pp1 = field1.GetProfile(Context.CancellationToken);
      
      global::Morph.FSContracts.ColumnProfile pp2 = field2.GetProfile(Context.CancellationToken);
      
      string name = field1.Name;
      
      Context.CancellationToken.ThrowIfCancellationRequested();
      FSharpTypeFunc comparisons = new ProfileComparisonFactory(pp1, pp2, name);
      
      Context.CancellationToken.ThrowIfCancellationRequested();
      // Each flag is true only when both profiles hold at least one value of that kind.
      bool bothText = pp1.TextCount > 0 && pp2.TextCount > 0;
      
      bool bothNumeric = pp1.NumCount > 0 && pp2.NumCount > 0;
      
      // The fields are passed swapped, so inside the callee hs1 holds this pair's field1 values.
      // The message with its count in the first slot counts values only in field1, and the one
      // with its count in the second slot counts values only in field2. The empty decimal list
      // selects the decimal overload.
      global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>> profileMsgs = ColumnDiffs.CollectCellMismatches(Context, field2, field1, name, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>>.Empty);
      
      if (!SkipValueChecks) {
        profileMsgs = ColumnDiffs.PrependBoundCase(pp1, pp2, name, comparisons, bothText, bothNumeric, profileMsgs);
      }
      
      // PairToCellConverter wraps both decimal values as Cell numbers, so all messages share one
      // tuple type.
      global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>> msgs = global::Microsoft.FSharp.Collections.ListModule.Map<global::System.Tuple<string, string, decimal, decimal>, global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>(PairToCellConverter.Instance, profileMsgs);
      
      // Example: field1 with 5 rows and UniqueCount 5 against field2 with 5 rows and UniqueCount 3
      // takes the first branch. When both sides or neither side is fully distinct, no message is
      // added. The message is appended at the end with Nothing in both value cells.
      if (pp1.UniqueCount == field1.Length && pp2.UniqueCount < field2.Length) {
        msgs = global::Microsoft.FSharp.Core.Operators.op_Append<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>(msgs, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>.Cons(global::System.Tuple.Create(StringLookup.LookupString(-1667710677), name, global::Morph.FSContracts.Cell.Nothing, global::Morph.FSContracts.Cell.Nothing), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>.Empty));
      }
      else if (pp2.UniqueCount == field2.Length && pp1.UniqueCount < field1.Length) {
        msgs = global::Microsoft.FSharp.Core.Operators.op_Append<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>(msgs, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>.Cons(global::System.Tuple.Create(StringLookup.LookupString(-1667710647), name, global::Morph.FSContracts.Cell.Nothing, global::Morph.FSContracts.Cell.Nothing), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>.Empty));
      }
      
      if (!SkipValueChecks) {
        // A Cell-typed list selects the positional overload, whose first mismatch is consed to the
        // front. Because of the swapped arguments, Item3 holds field1's cell and Item4 field2's.
        msgs = ColumnDiffs.CollectCellMismatches(Context, field2, field1, name, msgs);
      }
      
      return global::Morph.FSContracts.ListExt.toRevArray<global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>(msgs);
    }
  }
  
  /// <summary>
  /// Returns the profile's MinNumber as is; no conversion is applied, unlike the count selectors.
  /// </summary>
  [global::System.Serializable]
  internal sealed class MinNumberSelector : FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> {
    internal static readonly MinNumberSelector Instance = new MinNumberSelector();
    
    internal MinNumberSelector() {
    }
    
    public override decimal Invoke(global::Morph.FSContracts.ColumnProfile profile) {
      return profile.MinNumber;
    }
  }
  
  /// <summary>
  /// Writes one report row per column name found only in the second table. Its first column gets a
  /// fixed looked-up message, its second the name, and both value columns get empty entries.
  /// </summary>
  [global::System.Serializable]
  internal sealed class RightOnlyKeyWriter : FSharpFunc<string, Unit> {
    public global::Morph.FSContracts.ProtoColumn TypeColumn;
    
    public global::Morph.FSContracts.ProtoColumn NameColumn;
    
    public global::Morph.FSContracts.ProtoColumn FirstValueColumn;
    
    public global::Morph.FSContracts.ProtoColumn SecondValueColumn;
    
    internal RightOnlyKeyWriter(global::Morph.FSContracts.ProtoColumn typeColumn, global::Morph.FSContracts.ProtoColumn nameColumn, global::Morph.FSContracts.ProtoColumn firstValueColumn, global::Morph.FSContracts.ProtoColumn secondValueColumn) {
      TypeColumn = typeColumn;
      NameColumn = nameColumn;
      FirstValueColumn = firstValueColumn;
      SecondValueColumn = secondValueColumn;
    }
    
    public override Unit Invoke(string columnName) {
      ((ColumnAssembler)TypeColumn).Add(StringLookup.LookupString(-1667710668));
      ((ColumnAssembler)NameColumn).Add(columnName);
      ((ColumnAssembler)FirstValueColumn).AddNothing();
      ((ColumnAssembler)SecondValueColumn).AddNothing();
      // null is the runtime form of F# unit, which Set.iter expects back.
      return null;
    }
  }
  
  /// <summary>
  /// Closure state behind PrependIfFlagged. All five values are fixed at construction, so applying
  /// it again to another list prepends the same tuple.
  /// </summary>
  [global::System.Serializable]
  internal sealed class PrependPairClosure : FSharpFunc<global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>>, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>>> {
    public string Label;
    
    public bool Include;
    
    public string Key;
    
    public decimal FirstCount;
    
    public decimal SecondCount;
    
    internal PrependPairClosure(string label, bool include, string key, decimal firstCount, decimal secondCount) {
      Label = label;
      Include = include;
      Key = key;
      FirstCount = firstCount;
      SecondCount = secondCount;
    }
    
    public override global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>> Invoke(global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>> res) {
      if (Include) {
        return global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>>.Cons(global::System.Tuple.Create(Key, Label, FirstCount, SecondCount), res);
      }
      return res;
    }
  }
  
  /// <summary>
  /// Selector that turns a profile's ErrorCount into a decimal.
  /// </summary>
  [global::System.Serializable]
  internal sealed class ErrorCountSelector : FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> {
    internal static readonly ErrorCountSelector Instance = new ErrorCountSelector();
    
    internal ErrorCountSelector() {
    }
    
    public override decimal Invoke(global::Morph.FSContracts.ColumnProfile profile) {
      return global::System.Convert.ToDecimal(profile.ErrorCount);
    }
  }
  
  /// <summary>
  /// Writes one report row per column name found only in the first table. It follows the same
  /// layout as RightOnlyKeyWriter but uses a different looked-up message.
  /// </summary>
  [global::System.Serializable]
  internal sealed class LeftOnlyKeyWriter : FSharpFunc<string, Unit> {
    public global::Morph.FSContracts.ProtoColumn TypeColumn;
    
    public global::Morph.FSContracts.ProtoColumn NameColumn;
    
    public global::Morph.FSContracts.ProtoColumn FirstColumn;
    
    public global::Morph.FSContracts.ProtoColumn SecondColumn;
    
    internal LeftOnlyKeyWriter(global::Morph.FSContracts.ProtoColumn typeColumn, global::Morph.FSContracts.ProtoColumn nameColumn, global::Morph.FSContracts.ProtoColumn firstColumn, global::Morph.FSContracts.ProtoColumn secondColumn) {
      TypeColumn = typeColumn;
      NameColumn = nameColumn;
      FirstColumn = firstColumn;
      SecondColumn = secondColumn;
    }
    
    public override Unit Invoke(string columnName) {
      ((ColumnAssembler)TypeColumn).Add(StringLookup.LookupString(-1667710717));
      ((ColumnAssembler)NameColumn).Add(columnName);
      ((ColumnAssembler)FirstColumn).AddNothing();
      ((ColumnAssembler)SecondColumn).AddNothing();
      return null;
    }
  }
  
  /// <summary>
  /// Keeps the message and the name and wraps both values with Cell.NewNumber. For example, (m, n,
  /// 0, 1) becomes (m, n, Number 0, Number 1).
  /// </summary>
  [global::System.Serializable]
  internal sealed class PairToCellConverter : FSharpFunc<global::System.Tuple<string, string, decimal, decimal>, global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>> {
    internal static readonly PairToCellConverter Instance = new PairToCellConverter();
    
    internal PairToCellConverter() {
    }
    
    public override global::System.Tuple<string, string, global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell> Invoke(global::System.Tuple<string, string, decimal, decimal> msg) {
      string msgName = msg.Item1;
      
      string msgType = msg.Item2;
      
      decimal lhsValue = msg.Item3;
      
      decimal rhsValue = msg.Item4;
      
      return global::System.Tuple.Create(msgName, msgType, global::Morph.FSContracts.Cell.NewNumber(lhsValue), global::Morph.FSContracts.Cell.NewNumber(rhsValue));
    }
  }
  
  /// <summary>
  /// Array.iteri callback that adds each cell to the shared set, whose Add ignores duplicates. It
  /// polls cancellation at index 0, 4096, 8192 and so on, and in CollectCellMismatches it fills
  /// hs2.
  /// </summary>
  [global::System.Serializable]
  internal sealed class RightCellCollector : OptimizedClosures.FSharpFunc<int, global::Morph.FSContracts.Cell, Unit> {
    public global::Morph.Engine.EvaluationContext Context;
    
    public FSharpRef<global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>> Cells;
    
    internal RightCellCollector(global::Morph.Engine.EvaluationContext ec, FSharpRef<global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>> cells) {
      Context = ec;
      Cells = cells;
    }
    
    public override Unit Invoke(int index, global::Morph.FSContracts.Cell cell) {
      Cells.contents.Add(cell);
      if (index % 4096 == 0) {
        Context.CancellationToken.ThrowIfCancellationRequested();
      }
      return null;
    }
  }
  
  /// <summary>
  /// Selector that turns a profile's BoolCount into a decimal.
  /// </summary>
  [global::System.Serializable]
  internal sealed class BoolCountSelector : FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> {
    internal static readonly BoolCountSelector Instance = new BoolCountSelector();
    
    internal BoolCountSelector() {
    }
    
    public override decimal Invoke(global::Morph.FSContracts.ColumnProfile profile) {
      return global::System.Convert.ToDecimal(profile.BoolCount);
    }
  }
  
  /// <summary>
  /// Closure behind CreateBoundFilter, which reports only a change between zero and a positive
  /// value. First 0 and second 3 cons LeftLabel with (0, 3), and first 5 and second 0 cons
  /// RightLabel with (5, 0). Both positive, both zero, or any negative value leave the list
  /// unchanged.
  /// </summary>
  [global::System.Serializable]
  internal sealed class ZeroSidedPairFilter<T0> : FSharpFunc<global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>>, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>>> {
    public global::Morph.FSContracts.ColumnProfile First;
    
    public global::Morph.FSContracts.ColumnProfile Second;
    
    public string Name;
    
    public FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> Selector;
    
    public T0 LeftLabel;
    
    public T0 RightLabel;
    
    internal ZeroSidedPairFilter(global::Morph.FSContracts.ColumnProfile first, global::Morph.FSContracts.ColumnProfile second, string name, FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> selector, T0 leftLabel, T0 rightLabel) {
      First = first;
      Second = second;
      Name = name;
      Selector = selector;
      LeftLabel = leftLabel;
      RightLabel = rightLabel;
    }
    
    public override global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>> Invoke(global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>> res) {
      decimal @fp = Selector.Invoke(First);
      
      decimal @cur = Selector.Invoke(Second);
      
      if (@fp == new decimal(0) && @cur > new decimal(0)) {
        return global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>>.Cons(global::System.Tuple.Create(LeftLabel, Name, @fp, @cur), res);
      }
      if (@cur == new decimal(0) && @fp > new decimal(0)) {
        return global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>>.Cons(global::System.Tuple.Create(RightLabel, Name, @fp, @cur), res);
      }
      return res;
    }
  }
  
  /// <summary>
  /// Predicate for Array.tryFind. string.Equals on two strings is ordinal and case-sensitive, so
  /// "Id" and "ID" do not pair, while two null names are equal.
  /// </summary>
  [global::System.Serializable]
  internal sealed class NameMatcher : FSharpFunc<global::Morph.FSContracts.Field, bool> {
    public global::Morph.FSContracts.Field Target;
    
    internal NameMatcher(global::Morph.FSContracts.Field target) {
      Target = target;
    }
    
    public override bool Invoke(global::Morph.FSContracts.Field field) {
      return string.Equals(Target.Name, field.Name);
    }
  }
  
  /// <summary>
  /// Selector that turns a profile's MinTextLength into a decimal.
  /// </summary>
  [global::System.Serializable]
  internal sealed class MinTextLengthSelector : FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> {
    internal static readonly MinTextLengthSelector Instance = new MinTextLengthSelector();
    
    internal MinTextLengthSelector() {
    }
    
    public override decimal Invoke(global::Morph.FSContracts.ColumnProfile profile) {
      return global::System.Convert.ToDecimal(profile.MinTextLength);
    }
  }
  
  /// <summary>
  /// Selector that turns a profile's IntegerCount into a decimal.
  /// </summary>
  [global::System.Serializable]
  internal sealed class IntegerCountSelector : FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> {
    internal static readonly IntegerCountSelector Instance = new IntegerCountSelector();
    
    internal IntegerCountSelector() {
    }
    
    public override decimal Invoke(global::Morph.FSContracts.ColumnProfile profile) {
      return global::System.Convert.ToDecimal(profile.IntegerCount);
    }
  }
  
  /// <summary>
  /// Identity chooser for Array.choose. Returning the option unchanged keeps the pair inside each
  /// Some and drops each None.
  /// </summary>
  [global::System.Serializable]
  internal sealed class OptionPassthrough : FSharpFunc<FSharpOption<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>>, FSharpOption<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>>> {
    internal static readonly OptionPassthrough Instance = new OptionPassthrough();
    
    internal OptionPassthrough() {
    }
    
    public override FSharpOption<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>> Invoke(FSharpOption<global::System.Tuple<global::Morph.FSContracts.Field, global::Morph.FSContracts.Field>> candidate) {
      return candidate;
    }
  }
  
  /// <summary>
  /// Selector that turns a profile's MaxTextLength into a decimal.
  /// </summary>
  [global::System.Serializable]
  internal sealed class MaxTextLengthSelector : FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> {
    internal static readonly MaxTextLengthSelector Instance = new MaxTextLengthSelector();
    
    internal MaxTextLengthSelector() {
    }
    
    public override decimal Invoke(global::Morph.FSContracts.ColumnProfile profile) {
      return global::System.Convert.ToDecimal(profile.MaxTextLength);
    }
  }
  
  /// <summary>
  /// Selector that turns a profile's TextCount into a decimal.
  /// </summary>
  [global::System.Serializable]
  internal sealed class TextCountSelector : FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> {
    internal static readonly TextCountSelector Instance = new TextCountSelector();
    
    internal TextCountSelector() {
    }
    
    public override decimal Invoke(global::Morph.FSContracts.ColumnProfile profile) {
      return global::System.Convert.ToDecimal(profile.TextCount);
    }
  }
  
  /// <summary>
  /// F# type function that captures both profiles and the column name. Each Specialize&lt;T&gt;
  /// call builds a new SpecializedComparer&lt;T&gt; for label type T and passes itself along.
  /// </summary>
  [global::System.Serializable]
  internal sealed class ProfileComparisonFactory : FSharpTypeFunc {
    public global::Morph.FSContracts.ColumnProfile Left;
    
    public global::Morph.FSContracts.ColumnProfile Right;
    
    public string Name;
    
    internal ProfileComparisonFactory(global::Morph.FSContracts.ColumnProfile left, global::Morph.FSContracts.ColumnProfile right, string name) {
      Left = left;
      Right = right;
      Name = name;
    }
    
    public override object Specialize<T>() {
      return new SpecializedComparer<T>(Left, Right, Name, this);
    }
  }
  
  /// <summary>
  /// Returns the profile's MaxNumber as is, without conversion.
  /// </summary>
  [global::System.Serializable]
  internal sealed class MaxNumberSelector : FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> {
    internal static readonly MaxNumberSelector Instance = new MaxNumberSelector();
    
    internal MaxNumberSelector() {
    }
    
    public override decimal Invoke(global::Morph.FSContracts.ColumnProfile profile) {
      return profile.MaxNumber;
    }
  }
  
  /// <summary>
  /// Selector that turns a profile's NullCount into a decimal.
  /// </summary>
  [global::System.Serializable]
  internal sealed class NullCountSelector : FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal> {
    internal static readonly NullCountSelector Instance = new NullCountSelector();
    
    internal NullCountSelector() {
    }
    
    public override decimal Invoke(global::Morph.FSContracts.ColumnProfile profile) {
      return global::System.Convert.ToDecimal(profile.NullCount);
    }
  }
  
  [global::System.Serializable]
  internal sealed partial class SpecializedComparer<T0> : OptimizedClosures.FSharpFunc<FSharpFunc<global::Morph.FSContracts.ColumnProfile, decimal>, T0, T0, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>>, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>>> {
    /// <summary>
    /// The comparer is typed as a curried function of a profile selector, two labels of type T0 and
    /// a message list, returning a list. These fields hold the captured profiles, the column name
    /// and the factory that created it.
    /// </summary>
    public global::Morph.FSContracts.ColumnProfile LeftProfile;
    
    public global::Morph.FSContracts.ColumnProfile RightProfile;
    
    public string Name;
    
    public ProfileComparisonFactory Factory;
    
    internal SpecializedComparer(global::Morph.FSContracts.ColumnProfile leftProfile, global::Morph.FSContracts.ColumnProfile rightProfile, string name, ProfileComparisonFactory factory) {
      LeftProfile = leftProfile;
      RightProfile = rightProfile;
      Name = name;
      Factory = factory;
    }
  }
  
  /// <summary>
  /// Same behaviour as RightCellCollector, used in CollectCellMismatches to fill hs1. It adds each
  /// cell to the shared set and polls cancellation at every index that is a multiple of 4096.
  /// </summary>
  [global::System.Serializable]
  internal sealed class LeftCellCollector : OptimizedClosures.FSharpFunc<int, global::Morph.FSContracts.Cell, Unit> {
    public global::Morph.Engine.EvaluationContext Context;
    
    public FSharpRef<global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>> Cells;
    
    internal LeftCellCollector(global::Morph.Engine.EvaluationContext ec, FSharpRef<global::System.Collections.Generic.HashSet<global::Morph.FSContracts.Cell>> cells) {
      Context = ec;
      Cells = cells;
    }
    
    public override Unit Invoke(int index, global::Morph.FSContracts.Cell cell) {
      Cells.contents.Add(cell);
      if (index % 4096 == 0) {
        Context.CancellationToken.ThrowIfCancellationRequested();
      }
      return null;
    }
  }
}
