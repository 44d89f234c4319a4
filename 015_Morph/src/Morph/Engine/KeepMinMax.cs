/*
 * Applies a min/max row filter on one column. Apply checks the count or percent, settles constant
 * columns without ranking, and sends compressed columns either to a whole-table path that ranks
 * the column's vocabulary or to a per-group path. The whole-table path gives each WHOLE vocabulary
 * entry a dense rank in sort order, then filters rows by comparing the rank of each row's decoded
 * code with the limit. The per-group path numbers each group's rows and sorts them by cell. It
 * turns a percent into a number of distinct WHOLE values, then takes or skips the leading run of
 * rows within that many values before restoring group order. Row codes are read inline from a
 * bit-packed CompressedBitArray by the same word/offset arithmetic in several nested FSharpFunc
 * classes. The take and skip predicates share mutable FSharpRef counters, so each must see one
 * sorted array, in order, in a single pass.
 */
namespace Morph.Engine
{
  using System;
  using System.Threading;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using Morph.CSContracts;
  using Morph.CSContracts.Actions;
  using Morph.FSContracts;
  using Morph.DataServices;

  /// <summary>
  /// Apply is the entry point; the methods and nested function classes below carry out its
  /// vocabulary-rank and group-rank paths.
  /// </summary>
  internal static class KeepMinMax
  {
    #region Solution method implementations

    /// usage: PercentOf(percent, total) -> total * percent / 100, rounded
    internal static int PercentOf(int percent, int total)
    {
      // Works in decimal so the product is exact before rounding, and rounds halves away from
      // zero: 25 percent of 10 is 2.5 and gives 3, and 50 percent of 3 gives 2. Apply has already
      // checked that the percent lies in 0..100.
      return (int)Math.Round(
        Convert.ToDecimal(total) * Convert.ToDecimal(percent) / 100M,
        MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Whole-table path for a column with an exact vocabulary. Each vocabulary entry is ranked
    /// once, then rows are filtered by the rank of their code, so the sort covers the vocabulary,
    /// not the rows. limit is a count or a percent, as tran.UsePercent says.
    /// </summary>
    internal static Field[] KeepByVocabularyRank(
        FilterMinMaxAction tran,
        Field[] tabledata, 
        CancellationToken token,
        int limit, 
        CompressedColumn cc, 
        Unit dummy)
    {
      int index;
      Cell[] cellArray = cc.Vocabulary;
      // Pairs each vocabulary entry with its vocabulary index so the index survives the sort that
      // follows.
      Tuple<int, Cell>[] tupleArray = 
        ArrayModule.MapIndexed(PairWithIndex.Instance, cellArray);
      // Rank counter shared with AssignRank. It starts at -1 because AssignRank increments before
      // reading, so the first WHOLE entry gets rank 0.
      FSharpRef<int> ord = new FSharpRef<int>(-1);
      FSharpFunc<Tuple<int, int>, int> projection = 
        VocabularyIndexOfRank.Instance;
      Tuple<int, Cell>[] priorityArray;
      // Bottom rows sort entries ascending by cell; otherwise CompareCellsDescending puts the
      // largest first. Either way, rank 0 goes to the first WHOLE entry in the chosen order.
      if (tran.ProcessBottomRows)
      {
        priorityArray = ArrayModule.SortBy(CellOfPair.Instance, tupleArray);
      }
      else
      {
        if (tupleArray == null)
        {
          throw new ArgumentNullException(fp.cja(-1604468466));
        }
        priorityArray = 
          ArrayModule.SortWith(CompareCellsDescending.Instance, tupleArray);
      }
      if (priorityArray == null)
      {
        throw new ArgumentNullException(fp.cja(-1604468466));
      }
      // Walks entries in priority order, so WHOLE entries get ranks 0, 1, 2, … and any other entry
      // gets Int32.MaxValue; each result is (rank, vocabulary index). Example: descending entries
      // 9, a non-WHOLE entry, then 7 give ranks 0, MaxValue and 1.
      Tuple<int, int>[] tupleArray7 = new Tuple<int, int>[priorityArray.Length];
      for (index = 0; index < tupleArray7.Length; ++index)
      {
        Tuple<int, int>[] tupleArray3 = tupleArray7;
        int ix = index;
        Tuple<int, Cell> tupleA = priorityArray[index];
        tupleArray3[ix] = AssignRank(ord, tupleA.Item1, tupleA.Item2);
      }
      // Re-sorting by vocabulary index turns the pairs into a lookup: with MapIndexed indices
      // 0..n-1, position k afterwards holds the rank of vocabulary entry k.
      Tuple<int, int>[] tupleArray8 = ArrayModule.SortBy(projection, tupleArray7);
      if (tupleArray8 == null)
      {
        throw new ArgumentNullException(fp.cja(-1604468466));
      }
      // rankVector[code] is the rank that the row predicates read.
      int[] valueArray = new int[tupleArray8.Length];
      for (index = 0; index < valueArray.Length; ++index)
      {
        valueArray[index] = tupleArray8[index].Item1;
      }
      int[] rankVector = valueArray;
      int intermediate;
      // In percent mode the base is the number of WHOLE vocabulary entries, not rows: 30 percent
      // of 7 WHOLE entries gives PercentOf(30, 7) = 2 (2.1 rounded). The checked addition throws
      // OverflowException on overflow.
      if (tran.UsePercent)
      {
        int cellscount = limit;
        if (cellArray == null)
        {
          throw new ArgumentNullException(fp.cja(-1604468466));
        }
        int num = 0;
        for (int i_22u = 0; i_22u < cellArray.Length; ++i_22u)
        {
          int n = num;
          int i;
          if (cellArray[i_22u].Tag == Cell.tagcode.WHOLE)
          {
            i = 1;
          }
          else
          {
            i = 0;
          }
          num = checked(n + i);
        }
        intermediate = PercentOf(cellscount, num);
      }
      else
      {
        intermediate = limit;
      }
      // index is reused here to carry the resolved limit into the predicate.
      index = intermediate;
      FSharpFunc<int, bool> filterfun;
      // RemoveRows keeps codes ranked at or above the limit, which drops the top limit ranks; keep
      // mode retains only ranks below it. Non-WHOLE entries carry Int32.MaxValue, so they survive
      // removal and are dropped when keeping. Example: limit 2 in keep mode retains codes ranked 0
      // and 1.
      if (tran.RemoveRows)
      {
        filterfun = new KeepIfRankAtLeast(cc, rankVector, index);
      }
      else
      {
        filterfun = new KeepIfRankBelow(cc, rankVector, index);
      }
      // The predicate takes an index into cc.Vector, decodes that entry's code and looks up its
      // rank.
      return DatasetModule.Filter(filterfun, token, tabledata);
    }

    /// <summary>
    /// Per-group path. It splits rows into groups by the group columns, lets one of four solution
    /// objects choose the surviving row indices in each group, then selects those rows from the
    /// table. Apply sends here any compressed column that is grouped or lacks an exact vocabulary.
    /// </summary>
    internal static Field[] KeepByGroupRank(
        FilterMinMaxAction tran, 
        int workingfieldcount, 
        Field[] tabledata, 
        CancellationToken token, 
        Field field, 
        Field[] groupfields, 
        int limit, 
        CompressedColumn cc, 
        Unit dummy)
    {
      int index;
      // Bit-packed codes per row, shared with the chosen solution for counting distinct values.
      CompressedBitArray vector = cc.Vector;
      // Turns a group's row array into (position in group, row) pairs; RecordIndices later uses
      // the position to restore group order.
      FSharpFunc<int[], Tuple<int, int>[]> mapping = 
        new NumberRecords(PairPositionWithRecord.Instance);
      // Both orders are built up front and only one is handed to the chosen solution. biggestfirst
      // sorts with CompareDescending, and smallestfirst sorts ascending by the row's cell through
      // CellOfRecord.
      FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> 
        biggestfirst = new SortBiggestFirst(token, field);
      FSharpFunc<Tuple<int, int>, Cell> projection = 
        new CellOfRecord(token, field);
      FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> 
        smallestfirst = new SortSmallestFirst(projection);
      FSharpFunc<int[], int[]> solution;
      // RemoveRows selects the RemoveTop-based solutions and keep mode the TakeTop-based ones.
      // ProcessBottomRows selects the ascending order, so "top" then means the smallest values.
      if (tran.RemoveRows)
      {
        if (tran.ProcessBottomRows)
        {
          solution = new RemoveSmallest(tran, token, field, limit, vector, 
            mapping, smallestfirst);
        }
        else
        {
          solution = new RemoveLargest(tran, token, field, limit, vector, 
            mapping, biggestfirst);
        }
      }
      else
      {
        if (tran.ProcessBottomRows)
        {
          solution = new KeepSmallest(tran, token, field, limit, vector, 
            mapping, smallestfirst);
        }
        else
        {
          solution = new KeepLargest(tran, token, field, limit, vector, 
            mapping, biggestfirst);
        }
      }
      // Groups are ordered by their first row, so they appear in the result in that order.
      // FirstElement throws on an empty group.
      int[][] arg00 = ArrayModule.SortBy(FirstElement.Instance,
        RowGrouping.groupColumns(workingfieldcount, token, 
          FieldModule.selectCompressedColumns(groupfields)));
      if (arg00 == null)
      {
        throw new ArgumentNullException(fp.cja(-1604468466));
      }
      // Each group is solved on its own with fresh counters, so the limit or percent applies per
      // group; for example, limit 1 keeps the rows of one value in every group.
      int[][] sortGroupsByRank = new int[arg00.Length][];
      for (index = 0; index < sortGroupsByRank.Length; ++index)
      {
        sortGroupsByRank[index] = solution.Invoke(arg00[index]);
      }
      // Concat joins the per-group row indices, each group already back in its own order, before
      // the rows are selected.
      return DatasetModule.SelectRows(ArrayModule.Concat(sortGroupsByRank), 
        token, tabledata);
    }

    #endregion Solution method implementations

    #region Solution method implementations - helpers

    /// <summary>
    /// Issues the next dense rank for a WHOLE cell and Int32.MaxValue for any other cell, paired
    /// with index j. The counter only advances on WHOLE cells, so ranks stay contiguous across the
    /// skipped entries.
    /// </summary>
    internal static Tuple<int, int> AssignRank(FSharpRef<int> ord, int j, Cell cell)
    {
      if (cell.Tag == Cell.tagcode.WHOLE)
      {
        ord.contents += 1;
        return new Tuple<int, int>(ord.contents, j);
      }
      else
      {
        return new Tuple<int, int>(Int32.MaxValue, j);
      }
    }

    /// <summary>
    /// Returns the cell of row record and checks cancellation on each call, because it runs inside
    /// sort comparisons.
    /// </summary>
    internal static Cell RankCell(
        CancellationToken token, 
        Field field, 
        int position, 
        int record)
    {
      token.ThrowIfCancellationRequested();
      return field[record];
    }

    /// usage: ResolveLimit(tran, token, field, limit, vector, records) -> 
    ///          (limit in rows, records)
    internal static Tuple<int, Tuple<int, int>[]> ResolveLimit(
        FilterMinMaxAction tran, 
        CancellationToken token, 
        Field field, 
        int limit, 
        CompressedBitArray vector, 
        Tuple<int, int>[] records)
    {
      // In percent mode the limit becomes a number of distinct WHOLE values: the records are
      // scanned once with fresh counters, then PercentOf(limit, n) is taken. Example: values 9, 9,
      // 7, 5 give n = 3, and 50 percent gives 2 (1.5 rounded up). Count mode returns limit
      // unchanged. Records pass through untouched in both modes.
      FSharpRef<int> n = new FSharpRef<int>(0);
      FSharpRef<int> prevPtr = new FSharpRef<int>(-1);
      if (tran.UsePercent)
      {
        if (records == null)
        {
          throw new ArgumentNullException(fp.cja(-1604468466));
        }
        // Records must already be sorted by cell so that rows with the same code are adjacent; a
        // value that reappears after a different code is counted again.
        for (int index = 0; index < records.Length; ++index)
        {
          Tuple<int, int> record = records[index];
          CountDistinctWhole(token, field, vector, n, prevPtr, 
            record.Item1, record.Item2);
        }
        return new Tuple<int, Tuple<int, int>[]>(
          PercentOf(limit, n.contents), records);
      }
      return new Tuple<int, Tuple<int, int>[]>(limit, records);
    }

    /// usage: TakeTop(CancellationToken, Field, CompressedBitArray, int, Tuple<int, int>[]) -> 
    ///          Tuple<int, int>[] 
    internal static Tuple<int, int>[] TakeTop(
        CancellationToken token, 
        Field field, 
        CompressedBitArray vector, 
        int limit, 
        Tuple<int, int>[] records)
    {
      // Fresh counters for this array. n counts distinct WHOLE values seen, and prevPtr holds the
      // last code, starting at -1 so the first record registers as new.
      FSharpRef<int> intitalization = new FSharpRef<int>(0);
      FSharpRef<int> intialization0 = new FSharpRef<int>(-1);
      FSharpFunc<Tuple<int, int>, bool> 
        func3 = new TakeWithinLimit(token, field, vector, limit, 
          intitalization, intialization0);
      FSharpFunc<Tuple<int, int>, bool> 
        func1 = new IsWholeRecord(token, field);
      FSharpFunc<Tuple<int, int>, bool> func0 = 
        new Not(func1);
      // Leading non-WHOLE records are skipped, then records are taken while each is WHOLE and
      // within the first limit distinct values, so ties at the boundary are kept. Example: limit 2
      // over 9, 9, 7, 5 takes 9, 9, 7, and limit 0 takes nothing. The take also stops at the first
      // non-WHOLE record.
      return ArrayModule.TakeWhile(func3, 
        ArrayModule.SkipWhile(func0, records));
    }

    /// usage: RemoveTop(CancellationToken, Field, CompressedBitArray, int, Tuple<int, int>[]) -> 
    ///          Tuple<int, int>[] 
    internal static Tuple<int, int>[] RemoveTop(
        CancellationToken token, 
        Field field, 
        CompressedBitArray vector, 
        int limit, 
        Tuple<int, int>[] records)
    {
      // Counters start fresh, as in TakeTop, for the skip predicate.
      FSharpRef<int> intitalization = 
        new FSharpRef<int>(0);
      FSharpRef<int> intitalization0 = 
        new FSharpRef<int>(-1);
      // Splits at the first WHOLE record and keeps the prefix before it as is. If there is no
      // WHOLE record, NoSplit puts every record in the prefix and leaves nothing to skip.
      Tuple<Tuple<int, int>[], Tuple<int, int>[]> tuple = 
        OptionModule.DefaultWith(new NoSplit(records), 
          OptionModule.Map(new SplitAtIndex(records), 
            ArrayModule.TryFindIndex(new IsWholeAtSplit(token, field), records)));
      Tuple<int, int>[] rest = tuple.Item2;
      // From the split point, records are skipped while WHOLE and within limit distinct values,
      // and everything after is kept. Example: limit 1 over [x, 9, 9, 7], with x non-WHOLE, keeps
      // [x, 7].
      return ArrayModule.Append(tuple.Item1, 
        ArrayModule.SkipWhile(new SkipWithinLimit(token, field, vector, 
          limit, intitalization, intitalization0), rest));
    }

    /// usage: RecordIndices(CancellationToken, Tuple<int, int>[]) -> int[] 
    internal static int[] RecordIndices(
        CancellationToken token, 
        Tuple<int, int>[] records)
    {
      // Sorting by position undoes the cell order, then only the row numbers are kept, so the
      // group's rows come back in the order they arrived.
      FSharpFunc<Tuple<int, int>, int> projection = 
        new RecordPosition(token);
      Tuple<int, int>[] tupleArray = ArrayModule.SortBy(projection, records);
      if (tupleArray == null)
      {
        throw new ArgumentNullException(fp.cja(-1604468466));
      }
      int[] values = new int[tupleArray.Length];
      for (int index = 0; index < values.Length; ++index)
      {
        int[] valueArray = values;
        int i_202u = index;
        Tuple<int, int> tuple1 = tupleArray[index];
        int item = tuple1.Item2;
        token.ThrowIfCancellationRequested();
        valueArray[i_202u] = item;
      }
      return values;
    }

    /// usage: CountDistinctWhole(token, field, vector, n, prevPtr, position, i) -> unit 
    internal static void CountDistinctWhole(
        CancellationToken token, 
        Field field, 
        CompressedBitArray vector, 
        FSharpRef<int> n, 
        FSharpRef<int> prevPtr, 
        int position, 
        int i)
    {
      // Decodes row i's code from the packed vector. The bit position is v = i * BitWidth, the
      // word is v >> 6 and the offset is v & 63. Example: width 5 and row 13 give v = 65, word 1,
      // offset 1. An i at or past CountUL throws IndexOutOfRangeException.
      token.ThrowIfCancellationRequested();
      int bit_offset;
      int great_index;
      ulong[] array;
      int width;
      int num;
      ulong V = (ulong)i;
      ulong v;
      if (V >= vector.CountUL)
        throw new IndexOutOfRangeException();
      v = V * vector.BitWidthUL;
      bit_offset = (int)(v & 63UL);
      great_index = (int)(v >> 6);
      array = vector.Array;
      width = vector.BitWidth;
      num = 64 - bit_offset;
      ulong n7;
      // A code that crosses a word boundary takes its low bits from the top of this word and its
      // remaining high bits from the low bits of the next. Example: width 5 and row 12 give offset
      // 60, so 4 bits come from word 0 and 1 bit from word 1, shifted left by 4.
      if (width > num)
      {
        ulong n1 = array[great_index] >> bit_offset;
        ulong n2 = array[great_index + 1];
        int n3 = width - num;
        ulong n4 = n2 & (ulong)((1L << (n3 & 63)) - 1L);
        ulong n5 = n4 << (num & 63);
        ulong n6 = n1 | n5;
        n7 = n6;
      }
      else
        n7 = (array[great_index] >> bit_offset) & vector.Mask;
      // Only a change of code counts. prevPtr takes the new code and n grows only if the row's
      // cell is WHOLE, so a run of equal codes adds at most one. A non-WHOLE row still updates
      // prevPtr, which splits runs without being counted.
      if ((int)n7 != prevPtr.contents)
      {
        FSharpRef<int> n8 = prevPtr;
        V = (ulong)i;
        if (V >= vector.CountUL)
          throw new IndexOutOfRangeException();
        v = V * vector.BitWidthUL;
        bit_offset = (int)(v & 63UL);
        great_index = (int)(v >> 6);
        array = vector.Array;
        width = vector.BitWidth;
        num = 64 - bit_offset;
        ulong u9;
        if (width > num)
        {
          ulong u1 = array[great_index] >> bit_offset;
          ulong u2 = array[great_index + 1];
          int u3 = width - num;
          ulong u4 = u2 & (ulong)((1L << (u3 & 63)) - 1L);
          ulong u5 = u4 << (num & 63);
          ulong u6 = u1 | u5;
          u9 = u6;
        }
        else
          u9 = (array[great_index] >> bit_offset) & vector.Mask;
        n8.contents = (int)u9;
        if (field[i].Tag == Cell.tagcode.WHOLE)
        {
          FSharpRef<int> n9 = n;
          n9.contents += 1;
        }
      }
    }

    /// <summary>
    /// Same lookup as RankCell; IsWholeRecord uses it for its WHOLE test.
    /// </summary>
    internal static Cell RecordCell(
        CancellationToken token, 
        Field field, 
        int position, 
        int record)
    {
      token.ThrowIfCancellationRequested();
      return field[record];
    }

    /// usage: SpanUntilWhole<T>(token, field, skipped, remaining) -> 
    ///          (skipped, remaining from the first whole cell on)
    internal static Tuple<FSharpList<Tuple<T, int>>, FSharpList<Tuple<T, int>>> 
    SpanUntilWhole<T>(
        CancellationToken token, 
        Field field, 
        FSharpList<Tuple<T, int>> skipped, 
        FSharpList<Tuple<T, int>> remaining)
    {
      // TailOrNull is null only for the empty F# list, so the loop runs while elements remain.
      // Non-WHOLE heads are moved onto skipped with Cons, which reverses them: with skipped empty
      // and remaining [a, b, W], the result is ([b, a], [W]).
      while (remaining.TailOrNull != null)
      {
        FSharpList<Tuple<T, int>> @this = remaining;
        FSharpList<Tuple<T, int>> tailOrNull = @this.TailOrNull;
        Tuple<T, int> headOrDefault = @this.HeadOrDefault;
        // Stops at the first WHOLE head and returns remaining starting with that element.
        if (KeyCell<T>(token, field, headOrDefault.Item1, headOrDefault.Item2).Tag == Cell.tagcode.WHOLE)
          return new Tuple<FSharpList<Tuple<T, int>>, FSharpList<Tuple<T, int>>>(skipped, remaining);
        skipped = FSharpList<Tuple<T, int>>.Cons(headOrDefault, skipped);
        remaining = tailOrNull;
      }
      return new Tuple<FSharpList<Tuple<T, int>>, FSharpList<Tuple<T, int>>>(skipped, remaining);
    }

    /// <summary>
    /// Same lookup as RankCell; IsWholeAtSplit uses it.
    /// </summary>
    internal static Cell SplitCell(
        CancellationToken token, 
        Field field, int position, 
        int record)
    {
      token.ThrowIfCancellationRequested();
      return field[record];
    }

    /// usage: KeyCell<T>(token:CancellationToken, field: Field, left:T, right:int) -> Cell
    internal static Cell KeyCell<T>(
        CancellationToken token, 
        Field field, 
        T left, 
        int right)
    {
      // The cell comes from row right; checks cancellation on each call.
      token.ThrowIfCancellationRequested();
      return field[right];
    }

    #endregion Solution method implementations - helpers

    #region Dispatch predicates and case setup

    /// <summary>
    /// Entry point. It checks the amount, then dispatches on the column's runtime type. Constant
    /// columns are settled without ranking. Compressed columns go to the vocabulary path only when
    /// not grouping and the vocabulary is exact, and to the group path otherwise. Any other column
    /// type ends in Helper.systemfail.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Field[] Apply(EvaluationContext ctxt, 
                                  FilterMinMaxAction tran)
    {
      // Item2 holds the table's fields, and Item3 is the working field count passed on to the row
      // grouping.
      Tuple<Dataset, Field[], int> properties = tran.Properties;
      Field[] tabledata = properties.Item2;
      CancellationToken token = ctxt.CancellationToken;
      Field field = DatasetModule.TrySelectField(tran.ColumnName, 
                                                 tabledata);
      StringCollection strcoll = tran.GroupColumns;
      Field[] groupFields = DatasetModule.TrySelectFields(strcoll, 
                                                          tabledata);
      int? num;
      int antecedent2;
      int item;
      if (tran.UsePercent)
      {
        // A percent must resolve to 0..100 inclusive; a null result or anything outside that range
        // throws before any data is touched.
        num = tran.Percent.GetIntValue(
          ctxt.Model.Parameters, (MetaDataset)tran.FirstInput);
        if (num != null && num.Value >= 0 && num.Value <= 100)
            antecedent2 = num.Value;
        else
          throw 
            new Exception(fp.cja(-1604481305));
      }
      else
      {
        // A count must resolve to a non-null, non-negative value, or it throws.
        num = tran.Count.GetIntValue(
          ctxt.Model.Parameters, (MetaDataset)tran.FirstInput);
        if (num == null || num.Value < 0)
          throw new Exception(fp.cja(-1604481379));
        antecedent2 = num.Value;
      }
      item = antecedent2;
      ColumnBase columnResult = field.Column;
      ConstantColumn constantSubject = columnResult as ConstantColumn;
      // A ConstantColumn is settled without ranking. In percent mode 50 or more is the threshold:
      // with RemoveRows it returns trim(tabledata), and below 50 the table unchanged. Keep mode is
      // the reverse; for example, keeping 40 percent returns trim(tabledata).
      if (constantSubject != null && tran.UsePercent)
      {
        bool removeRows = tran.RemoveRows;
        bool item3 = item >= 50;
        if (removeRows)
        {
         if (item3)
            return DatasetModule.trim(tabledata);
         else
            return tabledata;
        }
        else if (item3)
          return tabledata;
        else
          return DatasetModule.trim(tabledata);
      }
      ConstantColumn cc2 = columnResult as ConstantColumn;
      // Count mode uses 1 as the threshold: a count of 1 or more selects the trim or keep outcome
      // in the same pattern as percent mode.
      if (cc2 != null && (!tran.UsePercent))
      {
        bool removeRows = tran.RemoveRows;
        bool item3 = item >= 1;
        if (removeRows)
        {
          if (item3)
            return DatasetModule.trim(tabledata);
          else
            return tabledata;
        }
        else if (item3)
          return tabledata;
        else
          return DatasetModule.trim(tabledata);
      }
      CompressedColumn cc = (columnResult as CompressedColumn);
      // Both conditions are needed for the vocabulary path: ProcessInsideGroups must be false and
      // the vocabulary exact. The conditional is true only in that case.
      if (cc != null && (!tran.ProcessInsideGroups ? cc.IsVocabularyExact : false))
      {
        CompressedColumn cc1 = cc;
        return KeepMinMax.KeepByVocabularyRank(tran, tabledata, token, item, 
          cc1, null);
      }
      // The remaining compressed columns, grouped or not, go to the per-row sorting of the group
      // path.
      CompressedColumn cc0 = columnResult as CompressedColumn;
      if (cc0 != null)
      {
        CompressedColumn cc1 = cc0;
        return KeepMinMax.KeepByGroupRank(tran, properties.Item3, tabledata, 
          token, field, groupFields, item, cc1, null);
      }
      return Helper.systemfail<Field[]>(fp.cja(-1604463892));
    }

    #endregion Dispatch predicates and case setup

    #region Solution method implementations - FunctionUnions

    /// <summary>
    /// Sort key for groups: their first row index. Indexing throws on an empty group.
    /// </summary>
    [Serializable]
    internal sealed class FirstElement : FSharpFunc<int[], int>
    {
      [System.Diagnostics.DebuggerNonUserCode]
      internal FirstElement() { }

      internal static readonly FirstElement Instance = 
        new FirstElement();

      public override int Invoke(int[] group)
      {
        return group[0];
      }
    }

    /// <summary>
    /// Row predicate for vocabulary removal: true when the rank of the row's code is at least
    /// count, so the top count ranks are dropped.
    /// </summary>
    [Serializable]
    internal sealed class KeepIfRankAtLeast : FSharpFunc<int, bool>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CompressedColumn cc;
      public int[] rankVector;
      public int count;

      [System.Diagnostics.DebuggerNonUserCode]
      internal KeepIfRankAtLeast(
          CompressedColumn cc, 
          int[] rankVector, 
          int count)
      {
        this.cc = cc;
        this.rankVector = rankVector;
        this.count = count;
      }

      public override bool Invoke(int j)
      {
        // Same packed-code decode as in CountDistinctWhole; the decoded code indexes rankVector,
        // so it must be below the vocabulary length.
        int[] ranks = rankVector;
        CompressedBitArray vector = cc.Vector;
        int index, s1;
        ulong[] s;
        int width;
        ulong V = (ulong)j;
        ulong v;
        if (V >= vector.CountUL)
          throw new IndexOutOfRangeException();
        v = V * vector.BitWidthUL;
        index = (int)(v & 63UL);
        s1 = (int)(v >> 6);
        s = vector.Array;
        width = vector.BitWidth;
        int s0 = 64 - index;
        ulong s7;
        if (width > s0)
        {
          ulong s1_0 = (s[s1] >> index);
          ulong s2 = s[s1 + 1];
          int s3 = width - s0;
          ulong s4 = s2 & (ulong)((1L << (s3 & 63)) - 1L);
          ulong s5 = s4 << (s0 & 63);
          ulong s6 = s1_0 | s5;
          s7 = s6;
        }
        else
          s7 = ((s[s1] >> index) & vector.Mask);
        // Non-WHOLE codes carry Int32.MaxValue and pass here.
        return ranks[(int)s7] >= count;
      }
    }

    /// <summary>
    /// Keep-mode counterpart: true only for ranks below count. Int32.MaxValue never passes, so
    /// non-WHOLE rows are excluded, and count 0 keeps no row.
    /// </summary>
    [Serializable]
    internal sealed class KeepIfRankBelow : FSharpFunc<int, bool>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CompressedColumn cc;
      public int[] rankVector;
      public int count;

      [System.Diagnostics.DebuggerNonUserCode]
      internal KeepIfRankBelow(
          CompressedColumn cc, 
          int[] rankVector, 
          int count)
      {
        this.cc = cc;
        this.rankVector = rankVector;
        this.count = count;
      }

      public override bool Invoke(int j)
      {
        int[] ranks = 
          rankVector;
        CompressedBitArray vector = cc.Vector;
        int index, s1;
        ulong[] s;
        int width;
        ulong V = (ulong)j;
        ulong v;
        if (V >= vector.CountUL)
          throw new IndexOutOfRangeException();
        v = V * vector.BitWidthUL;
        index = (int)(v & 63UL);
        s1 = (int)(v >> 6);
        s = vector.Array;
        width = vector.BitWidth;
        int s0 = 64 - index;
        ulong s7;
        if (width > s0)
        {
          ulong s1_0 = (s[s1] >> index);
          ulong s2 = s[s1 + 1];
          int s3 = width - s0;
          ulong s4 = s2 & (ulong)((1L << (s3 & 63)) - 1L);
          ulong s5 = s4 << (s0 & 63);
          ulong s6 = s1_0 | s5;
          s7 = s6;
        }
        else
          s7 = ((s[s1] >> index) & vector.Mask);
        return ranks[(int)s7] < count;
      }
    }

    /// <summary>
    /// Sorts a group's (position, row) pairs by the row's cell, largest first, through
    /// CompareDescending; a null array throws.
    /// </summary>
    [Serializable]
    internal sealed class SortBiggestFirst : FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token;
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field;

      [System.Diagnostics.DebuggerNonUserCode]
      internal SortBiggestFirst(CancellationToken token, Field field) 
      {
        this.token = token;
        this.field = field;
      }

      public override Tuple<int, int>[] Invoke(Tuple<int, int>[] records)
      {
        if (records == null)
        {
          throw new ArgumentNullException(fp.cja(-1604481328));
        }
        return ArrayModule.SortWith(new CompareDescending(token, field), 
          records);
      }
    }

    /// <summary>
    /// Comparer that checks right against left to reverse Cell.CompareTo. It looks cells up by row
    /// (Item2) and checks cancellation on each lookup.
    /// </summary>
    [Serializable]
    internal sealed class CompareDescending : 
        OptimizedClosures.FSharpFunc<Tuple<int, int>, Tuple<int, int>, int>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token;
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CompareDescending(
          CancellationToken token, 
          Field field)
      {
        this.token = token;
        this.field = field;
      }

      public override int Invoke(Tuple<int, int> left,
                     Tuple<int, int> right)
      {
        return KeepMinMax.RankCell(token, 
          field, right.Item1, right.Item2).CompareTo(
            KeepMinMax.RankCell(token, 
          field, left.Item1, left.Item2));
      }
    }

    /// <summary>
    /// Keep-largest solution for one group: number the rows, sort them descending, resolve the
    /// limit, take the leading values and return the row indices in group order.
    /// </summary>
    [Serializable]
    internal sealed class KeepLargest : FSharpFunc<int[], int[]>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public FilterMinMaxAction tran; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public int limit; 
      public CompressedBitArray vector; 
      public FSharpFunc<int[], Tuple<int, int>[]> recordOrder;
      public FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> biggestFirst; 

      [System.Diagnostics.DebuggerNonUserCode]
      internal KeepLargest(
          FilterMinMaxAction tran, 
          CancellationToken token, 
          Field field, 
          int limit, 
          CompressedBitArray vector, 
          FSharpFunc<int[], Tuple<int, int>[]> recordOrder, 
          FSharpFunc<Tuple<int, int>[], 
          Tuple<int, int>[]> biggestFirst)
      {
        this.tran = tran;
        this.token =token;
        this.field =field;
        this.limit = limit;
        this.vector = vector;
        this.recordOrder = recordOrder;
        this.biggestFirst = biggestFirst;
      }

      /// <summary>
      /// ResolveLimit must see the sorted records, and TakeTop gets the same array in the same
      /// order, so both count the same distinct values.
      /// </summary>
      public override int[] Invoke(int[] barr)
      {
        CancellationToken token00 = token;
        Tuple<int, Tuple<int, int>[]> tuple =           
          KeepMinMax.ResolveLimit(tran, token, field, limit, vector, 
          biggestFirst.Invoke(recordOrder.Invoke(barr)));
        return KeepMinMax.RecordIndices(token00, 
          KeepMinMax.TakeTop(token, field, vector, tuple.Item1, 
          tuple.Item2));
      }
    }

    /// <summary>
    /// Same pipeline as KeepLargest but with the ascending order, so the smallest values are kept.
    /// </summary>
    [Serializable]
    internal sealed class KeepSmallest : FSharpFunc<int[], int[]>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public FilterMinMaxAction tran; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public int limit; 
      public CompressedBitArray vector; 
      public FSharpFunc<int[], Tuple<int, int>[]> recordOrder;
      public FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> smallestFirst; 

      [System.Diagnostics.DebuggerNonUserCode]
      internal KeepSmallest(
          FilterMinMaxAction tran, 
          CancellationToken token, 
          Field field, 
          int limit, 
          CompressedBitArray vector, 
          FSharpFunc<int[], Tuple<int, int>[]> recordOrder, 
          FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> smallestFirst)
      {
        this.tran = tran;
        this.token =token;
        this.field =field;
        this.limit = limit;
        this.vector = vector;
        this.recordOrder = recordOrder;
        this.smallestFirst = smallestFirst;
      }

      public override int[] Invoke(int[] barr)
      {
        CancellationToken token00 = token;
        Tuple<int, Tuple<int, int>[]> tuple =           
          KeepMinMax.ResolveLimit(tran, token, field, limit, vector, 
          smallestFirst.Invoke(recordOrder.Invoke(barr)));
        return KeepMinMax.RecordIndices(token00, 
          KeepMinMax.TakeTop(token, field, vector, tuple.Item1, tuple.Item2));
      }
    }

    /// <summary>
    /// Drops the leading limit distinct values in descending order and returns the group's
    /// remaining rows in group order.
    /// </summary>
    [Serializable]
    internal sealed class RemoveLargest : FSharpFunc<int[], int[]>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public FilterMinMaxAction tran; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public int limit; 
      public CompressedBitArray vector; 
      public FSharpFunc<int[], Tuple<int, int>[]> recordOrder;
      public FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> biggestFirst;

      [System.Diagnostics.DebuggerNonUserCode]
      internal RemoveLargest(
          FilterMinMaxAction tran, 
          CancellationToken token, 
          Field field, 
          int limit, 
          CompressedBitArray vector, 
          FSharpFunc<int[], Tuple<int, int>[]> recordOrder, 
          FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> biggestFirst)
      {
        this.tran = tran;
        this.token =token;
        this.field =field;
        this.limit = limit;
        this.vector = vector;
        this.recordOrder = recordOrder;
        this.biggestFirst = biggestFirst;
      }

      public override int[] Invoke(int[] barr)
      {
        CancellationToken token00 = token;
        Tuple<int, Tuple<int, int>[]> tuple =           
          KeepMinMax.ResolveLimit(tran, token, field, limit, vector, 
          biggestFirst.Invoke(recordOrder.Invoke(barr)));
        return KeepMinMax.RecordIndices(token00, 
          KeepMinMax.RemoveTop(token, field, vector, tuple.Item1, 
          tuple.Item2));
      }
    }

    /// <summary>
    /// Ascending counterpart of RemoveLargest: drops the smallest limit distinct values.
    /// </summary>
    [Serializable]
    internal sealed class RemoveSmallest : FSharpFunc<int[], int[]>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public FilterMinMaxAction tran; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public int limit; 
      public CompressedBitArray vector; 
      public FSharpFunc<int[], Tuple<int, int>[]> recordOrder;
      public FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> smallestFirst;

      [System.Diagnostics.DebuggerNonUserCode]
      internal RemoveSmallest(
          FilterMinMaxAction tran, 
          CancellationToken token, 
          Field field, 
          int limit, 
          CompressedBitArray vector, 
          FSharpFunc<int[], Tuple<int, int>[]> recordOrder, 
          FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]> smallestFirst)
      {
        this.tran = tran;
        this.token =token;
        this.field =field;
        this.limit = limit;
        this.vector = vector;
        this.recordOrder = recordOrder;
        this.smallestFirst = smallestFirst;
      }

      public override int[] Invoke(int[] barr)
      {
        CancellationToken token00 = token;
        Tuple<int, Tuple<int, int>[]> tuple =           
          KeepMinMax.ResolveLimit(tran, token, field, limit, vector, 
          smallestFirst.Invoke(recordOrder.Invoke(barr)));
        return KeepMinMax.RecordIndices(token00, 
          KeepMinMax.RemoveTop(token, field, vector, tuple.Item1, 
          tuple.Item2));
      }
    }

    /// <summary>
    /// True when the record's row (Item2) holds a WHOLE cell.
    /// </summary>
    [Serializable]
    internal sealed class IsWholeRecord : FSharpFunc<Tuple<int, int>, bool>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token;
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field;
      
      [System.Diagnostics.DebuggerNonUserCode]
      internal IsWholeRecord(CancellationToken token, Field field ) 
      {
        this.token = token;
        this.field = field;
      }

      public override bool Invoke(
        Tuple<int, int> record)
      {
        return KeepMinMax.RecordCell(token, field, record.Item1, 
                 record.Item2).Tag == Cell.tagcode.WHOLE;
      }
    }

    /// <summary>
    /// Negates the wrapped predicate; TakeTop uses it to skip leading non-WHOLE records.
    /// </summary>
    [Serializable]
    internal sealed class Not : FSharpFunc<Tuple<int, int>, bool>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Tuple<int, int>, bool> func1;

      [System.Diagnostics.DebuggerNonUserCode]
      internal Not(FSharpFunc<Tuple<int, int>, bool> func1) 
      {
        this.func1 = func1;
      }

      public override bool Invoke(
        Tuple<int, int> record)
      {
        return !func1.Invoke(record);
      }
    }

    /// <summary>
    /// Stateful take predicate. n and prevPtr are shared refs changed on each call, so it must be
    /// called once per record in array order, and each array needs a new instance with fresh refs.
    /// </summary>
    [Serializable]
    internal sealed class TakeWithinLimit : FSharpFunc<Tuple<int, int>, bool>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CompressedBitArray vector; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public int limit; 
      public FSharpRef<int> n; 
      public FSharpRef<int> prevPtr; 

      [System.Diagnostics.DebuggerNonUserCode]
      internal TakeWithinLimit(
          CancellationToken token, 
          Field field, 
          CompressedBitArray vector, 
          int limit, 
          FSharpRef<int> n, 
          FSharpRef<int> prevPtr)
      {
        this.token = token;
        this.field = field;
        this.vector = vector;
        this.limit = limit;
        this.n = n;
        this.prevPtr = prevPtr;
      }

      public override bool Invoke(
        Tuple<int, int> record)
      {
        int index, s1;
        ulong[] s;
        int width;
        int i = record.Item2;
        token.ThrowIfCancellationRequested();
        // The WHOLE test comes first; the decode below mirrors CountDistinctWhole.
        bool item2 =    (field[i].Tag == Cell.tagcode.WHOLE);
        ulong V = (ulong)i;
        ulong v;
        if (V >= vector.CountUL)
          throw new IndexOutOfRangeException();
        v = V * vector.BitWidthUL;
        index = (int)(v & 63UL);
        s1 = (int)(v >> 6);
        s = vector.Array;
        width = vector.BitWidth;
        int s0 = 64 - index;
        ulong s7;
        if (width > s0)
        {
          ulong s1_0 = (s[s1] >> index);
          ulong s2 = s[s1 + 1];
          int s3 = width - s0;
          ulong s4 = s2 & (ulong)((1L << (s3 & 63)) - 1L);
          ulong s5 = s4 << (s0 & 63);
          ulong s6 = s1_0 | s5;
          s7 = s6;
        }
        else
          s7 = ((s[s1] >> index) & vector.Mask);
        // A new code raises n only for WHOLE rows, so a run of equal codes counts once.
        if ((int)s7 != prevPtr.contents)
        {
          FSharpRef<int> n8 = prevPtr;
          V = (ulong)i;
          if (V >= vector.CountUL)
            throw new IndexOutOfRangeException();
          v = V * vector.BitWidthUL;
          index = (int)(v & 63UL);
          s1 = (int)(v >> 6);
          s = vector.Array;
          width = vector.BitWidth;
          s0 = 64 - index;
          ulong u9;
          if (width > s0)
          {
            ulong u1 = (s[s1] >> index);
            ulong u2 = s[s1 + 1];
            int u3 = width - s0;
            ulong u4 = u2 & (ulong)((1L << (u3 & 63)) - 1L);
            ulong u5 = u4 << (s0 & 63);
            ulong u6 = u1 | u5;
            u9 = u6;
          }
          else
            u9 = ((s[s1] >> index) & vector.Mask);
          n8.contents = (int)u9;
          if (item2)
          {
            FSharpRef<int> n9 = n;
            n9.contents += 1;
          }
        }
        // Returns true while the record is WHOLE and within the limit: with limit 2 over 9, 9, 7,
        // 5, n goes 1, 1, 2, 3 and the fourth record ends the take. A non-WHOLE record returns
        // false even within the limit.
        if (n.contents <= limit)
          return item2;
        else
          return false;
      }
    }

    /// <summary>
    /// Builds (vocabulary index, cell) pairs for MapIndexed.
    /// </summary>
    [Serializable]
    internal sealed class PairWithIndex : 
        OptimizedClosures.FSharpFunc<int, Cell, Tuple<int, Cell>>
    {
      [System.Diagnostics.DebuggerNonUserCode]
      internal PairWithIndex() { }

      internal static readonly PairWithIndex Instance = new PairWithIndex();

      public override Tuple<int, Cell> Invoke(int i, Cell c)
      {
        return new Tuple<int, Cell>(i, c);
      }
    }

    /// <summary>
    /// Sort key for the ascending vocabulary order.
    /// </summary>
    [Serializable]
    internal sealed class CellOfPair : FSharpFunc<Tuple<int, Cell>, Cell>
    {
      [System.Diagnostics.DebuggerNonUserCode]
      internal CellOfPair() { }

      internal static readonly CellOfPair Instance = 
        new CellOfPair();

      public override Cell Invoke(Tuple<int, Cell> pair)
      {
        return pair.Item2;
      }
    }

    /// <summary>
    /// Reverses Cell.CompareTo by comparing right with left, which gives largest-first vocabulary
    /// order.
    /// </summary>
    [Serializable]
    internal sealed class CompareCellsDescending : 
        OptimizedClosures.FSharpFunc<Tuple<int, Cell>, Tuple<int, Cell>, int>
    {
      [System.Diagnostics.DebuggerNonUserCode]
      internal CompareCellsDescending() { }

      internal static readonly CompareCellsDescending Instance = 
        new CompareCellsDescending();

      public override int Invoke(
          Tuple<int, Cell> left, 
          Tuple<int, Cell> right)
      {
        return right.Item2.CompareTo(left.Item2);
      }
    }

    /// <summary>
    /// Projects the vocabulary index out of (rank, index) so ranks can be put back into vocabulary
    /// order.
    /// </summary>
    [Serializable]
    internal sealed class VocabularyIndexOfRank : FSharpFunc<Tuple<int, int>, int>
    {
      [System.Diagnostics.DebuggerNonUserCode]
      internal VocabularyIndexOfRank() { }

      internal static readonly VocabularyIndexOfRank Instance = 
        new VocabularyIndexOfRank();

      public override int Invoke(Tuple<int, int> rankedPair)
      {
        return rankedPair.Item2;
      }
    }

    /// <summary>
    /// Builds (position in group, row) pairs for MapIndexed.
    /// </summary>
    [Serializable]
    internal sealed class PairPositionWithRecord : 
        OptimizedClosures.FSharpFunc<int, int, Tuple<int, int>>
    {
      [System.Diagnostics.DebuggerNonUserCode]
      internal PairPositionWithRecord() { }

      internal static readonly PairPositionWithRecord Instance = 
        new PairPositionWithRecord();

      public override Tuple<int, int> Invoke(int i, int c)
      {
        return new Tuple<int, int>(i, c);
      }
    }

    /// <summary>
    /// Numbers a group's rows by position; the curried mapping is called with the index first and
    /// the row second.
    /// </summary>
    [Serializable]
    internal sealed class NumberRecords : FSharpFunc<int[], Tuple<int, int>[]>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, Tuple<int, int>>> mapping;

      [System.Diagnostics.DebuggerNonUserCode]
      internal NumberRecords(FSharpFunc<int, FSharpFunc<int, Tuple<int, int>>> 
                   mapping)
      {
        this.mapping = mapping;
      }

      public override Tuple<int, int>[] Invoke(int[] carr)
      {
        return ArrayModule.MapIndexed(mapping, carr);
      }
    }

    /// <summary>
    /// Finds RemoveTop's split point: the first record whose row holds a WHOLE cell.
    /// </summary>
    [Serializable]
    internal sealed class IsWholeAtSplit : FSharpFunc<Tuple<int, int>, bool>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token;
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field;

      [System.Diagnostics.DebuggerNonUserCode]
      internal IsWholeAtSplit(CancellationToken token, Field field) 
      {
        this.token = token;
        this.field = field;
      }

      public override bool Invoke(
        Tuple<int, int> record)
      {
        return KeepMinMax.SplitCell(token, field, record.Item1, 
                 record.Item2).Tag == Cell.tagcode.WHOLE;
      }
    }

    /// <summary>
    /// Splits the captured records at the found index into prefix and rest; index 0 gives an empty
    /// prefix.
    /// </summary>
    [Serializable]
    internal sealed class SplitAtIndex : 
        FSharpFunc<int, Tuple<Tuple<int, int>[], Tuple<int, int>[]>>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Tuple<int, int>[] records;


      [System.Diagnostics.DebuggerNonUserCode]
      internal SplitAtIndex(Tuple<int, int>[] records) 
      {
        this.records = records;
      }

      public override Tuple<Tuple<int, int>[], Tuple<int, int>[]> Invoke(
         int index)
      {
        return ArrayModule.SplitAt(index, records);
      }
    }

    /// <summary>
    /// Fallback when no record is WHOLE: all records go into the prefix and the rest is empty, so
    /// nothing is skipped.
    /// </summary>
    [Serializable]
    internal sealed class NoSplit : 
        FSharpFunc<Unit, 
                   Tuple<Tuple<int, int>[], Tuple<int, int>[]>>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Tuple<int, int>[] records;

      [System.Diagnostics.DebuggerNonUserCode]
      internal NoSplit(Tuple<int, int>[] records) 
      {
        this.records = records;
      }

      public override Tuple<Tuple<int, int>[], Tuple<int, int>[]> Invoke(
         Unit unit)
      {
        return new Tuple<Tuple<int, int>[], 
          Tuple<int, int>[]>(records, new Tuple<int, int>[0]);
      }
    }

    /// <summary>
    /// Skip counterpart of TakeWithinLimit, with the same shared counters and the same
    /// one-call-per-record order rule. RemoveTop applies it from the first WHOLE record on.
    /// </summary>
    [Serializable]
    internal sealed class SkipWithinLimit : FSharpFunc<Tuple<int, int>, bool>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CompressedBitArray vector; 
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public int limit; 
      public FSharpRef<int> n; 
      public FSharpRef<int> prevPtr; 

      [System.Diagnostics.DebuggerNonUserCode]
      internal SkipWithinLimit(
          CancellationToken token, 
          Field field, 
          CompressedBitArray vector, 
          int limit, 
          FSharpRef<int> n, 
          FSharpRef<int> prevPtr)
      {
        this.token = token;
        this.field = field;
        this.vector = vector;
        this.limit = limit;
        this.n = n;
        this.prevPtr = prevPtr;
      }

      public override bool Invoke(
        Tuple<int, int> record)
      {
        int index, s1;
        ulong[] s;
        int width;
        int i = record.Item2;
        token.ThrowIfCancellationRequested();
        bool item2 =    (field[i].Tag == Cell.tagcode.WHOLE);
        ulong V = (ulong)i;
        ulong v;
        if (V >= vector.CountUL)
          throw new IndexOutOfRangeException();
        v = V * vector.BitWidthUL;
        index = (int)(v & 63UL);
        s1 = (int)(v >> 6);
        s = vector.Array;
        width = vector.BitWidth;
        int s0 = 64 - index;
        ulong s7;
        if (width > s0)
        {
          ulong s1_0 = (s[s1] >> index);
          ulong s2 = s[s1 + 1];
          int s3 = width - s0;
          ulong s4 = s2 & (ulong)((1L << (s3 & 63)) - 1L);
          ulong s5 = s4 << (s0 & 63);
          ulong s6 = s1_0 | s5;
          s7 = s6;
        }
        else
          s7 = ((s[s1] >> index) & vector.Mask);
        if ((int)s7 != prevPtr.contents)
        {
          FSharpRef<int> n8 = prevPtr;
          V = (ulong)i;
          if (V >= vector.CountUL)
            throw new IndexOutOfRangeException();
          v = V * vector.BitWidthUL;
          index = (int)(v & 63UL);
          s1 = (int)(v >> 6);
          s = vector.Array;
          width = vector.BitWidth;
          s0 = 64 - index;
          ulong u9;
          if (width > s0)
          {
            ulong u1 = (s[s1] >> index);
            ulong u2 = s[s1 + 1];
            int u3 = width - s0;
            ulong u4 = u2 & (ulong)((1L << (u3 & 63)) - 1L);
            ulong u5 = u4 << (s0 & 63);
            ulong u6 = u1 | u5;
            u9 = u6;
          }
          else
            u9 = ((s[s1] >> index) & vector.Mask);
          n8.contents = (int)u9;
          if (item2)
          {
            FSharpRef<int> n9 = n;
            n9.contents += 1;
          }
        }
        // Records are skipped while WHOLE and within the first limit distinct values. The first
        // record past the limit, or the first non-WHOLE one, ends the skip and is kept. Example:
        // limit 1 over 9, 9, 7 skips 9, 9 and keeps 7.
        if (n.contents <= limit)
          return item2;
        else
          return false;
      }
    }

    /// <summary>
    /// Sort key by position in the group, checking cancellation for each record.
    /// </summary>
    [Serializable]
    internal sealed class RecordPosition : FSharpFunc<Tuple<int, int>, int>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token;

      [System.Diagnostics.DebuggerNonUserCode]
      internal RecordPosition(CancellationToken token) 
      {
        this.token = token;
      }

      public override int Invoke(Tuple<int, int> record)
      {
        int item = record.Item1;
        token.ThrowIfCancellationRequested();
        return item;
      }
    }

    /// <summary>
    /// Sort key for the ascending order: the cell of the record's row.
    /// </summary>
    [Serializable]
    internal sealed class CellOfRecord : FSharpFunc<Tuple<int, int>, Cell>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public CancellationToken token;
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public Field field;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CellOfRecord(CancellationToken token, Field field ) 
      {
        this.token = token;
        this.field = field;
      }

      public override Cell Invoke(Tuple<int, int> record)
      {
        int i = record.Item2;
        token.ThrowIfCancellationRequested();
        return field[i];
      }
    }

    /// <summary>
    /// Sorts (position, row) pairs ascending by the projected cell.
    /// </summary>
    [Serializable]
    internal sealed class SortSmallestFirst : FSharpFunc<Tuple<int, int>[], Tuple<int, int>[]>
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Tuple<int, int>, Cell> projection;

      [System.Diagnostics.DebuggerNonUserCode]
      internal SortSmallestFirst(FSharpFunc<Tuple<int, int>, Cell> projection) 
      {
        this.projection = projection;
      }

      public override Tuple<int, int>[] Invoke(Tuple<int, int>[] records)
      {
        return ArrayModule.SortBy(projection, records);
      }
    }


    #endregion Solution method implementations - FunctionUnions
  }
}
