/*
 * Turns a data field into pivoted columns. Each distinct value of a pivot field becomes a label,
 * and each label gets a new column with one entry per row group produced by RowGrouping.
 * CreateLabelsInfo maps rows to label numbers and label numbers back to Cells. The aggregation
 * helpers fill jagged arrays indexed [label][group], then turn each inner array into a column
 * paired with its label Cell. Most work runs through F# Array.Parallel calls with small closure
 * classes; a parallel pass over groups writes only slots at its own group index, so workers never
 * share an array element. ValidateField rejects a pivot field whose values contain an error cell.
 */
using Morph.DataServices.Aux;
using Morph.DataServices.Aux.Containers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.PivotingConfig;

namespace Morph.DataServices
{
  /// <summary>
  /// Module representing the pivoting stage.
  /// </summary>
  public static partial class Pivoting
  {
    /// <summary>
    /// Same value as the distinct-label limit that CreateLabelsInfo checks with a literal.
    /// </summary>
    public static int MAX_PIVOTED_COLUMNS => 100000;

    /// <summary>
    /// Finds an error cell in the pivot field and throws its text; returns normally when there is
    /// none.
    /// </summary>
    internal static void ValidateField(Field field)
    {
      ColumnBase column = field.Column;
      FSharpOption<string> errorText;
      // For an exact-vocabulary compressed column, only the vocabulary is scanned, not every row,
      // so the cost depends on distinct values rather than on dataset length.
      if (column is CompressedColumn && ((CompressedColumn)column).IsVocabularyExact)
      {
        CompressedColumn compressed = (CompressedColumn)column;
        // TryFind returns the first error cell in vocabulary order, or null as F# None, so only
        // one error message is ever reported.
        FSharpOption<Cell> found = ArrayModule.TryFind(ErrorCellPredicate.Instance, compressed.Vocabulary);
        if (found != null)
        {
          Cell cell = found.Value;
          string errorMessage;
          // The predicate only accepts Error cells, so the systemfail branch is reached only if
          // that predicate and this tag test disagree.
          if (cell.Tag == Cell.Tags.Error) errorMessage = ((Cell.Error)cell).Item;
          else errorMessage = Helper.systemfail<string>("impossible");
          errorText = FSharpOption<string>.Some(errorMessage);
        }
        else errorText = null;
      }
      else if (column is ConstantColumn)
      {
        ConstantColumn constant = (ConstantColumn)column;
        Cell cell = constant.Constant;
        if (cell.Tag == Cell.Tags.Error)
        {
          Cell.Error error = (Cell.Error)cell;
          errorText = FSharpOption<string>.Some(error.Item);
        }
        else errorText = null;
      }
      else errorText = Helper.systemfail<FSharpOption<string>>("internal representation invariant violation: broken column must be compressed or constant");
      // Only the first error found is reported; the exception text embeds that cell's own message.
      if (errorText != null)
      {
        string text = errorText.Value;
        string message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Error cell in the Pivot Columns column: %s")).Invoke(text);
        throw new Exception(message);
      }
    }

    /// <summary>
    /// Builds the row-to-label and label-to-Cell mappings for a pivot field. It throws when the
    /// field has more than 100000 distinct values.
    /// </summary>
    internal static LabelsInfo CreateLabelsInfo(Field field)
    {
      ColumnBase column = field.Column;
      if (column is CompressedColumn && ((CompressedColumn)column).IsVocabularyExact)
      {
        CompressedColumn compressed = (CompressedColumn)column;
        // When HasNothing is false, vocabulary slot 0 is not counted as a label, so labels run
        // from 0 to Length-2. Example: Length 4 and HasNothing false gives 3 labels.
        int distinctCount = compressed.HasNothing ? compressed.Vocabulary.Length : compressed.Vocabulary.Length - 1;
        if (distinctCount > 100000)
        {
          string message = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>("Cannot pivot this data field because there are more than %d distinct values to use as pivoted columns. Remove the offending field and begin a new Pivoting clause if you want to pivot it later.")).Invoke(100000);
          throw new Exception(message);
        }
        int count = distinctCount;
        FSharpFunc<int, int> getLabelNo;
        // The offset pair stays consistent. The offset decoder subtracts 1 from a stored code, and
        // the offset selector adds 1 back. Example: code 2 maps to label 1, and label 1 maps to
        // Vocabulary[2].
        if (compressed.HasNothing) getLabelNo = new VocabularyIndexDecoder(compressed);
        else getLabelNo = new OffsetVocabularyIndexDecoder(compressed);
        FSharpFunc<int, Cell> getLabelCell;
        if (compressed.HasNothing) getLabelCell = new VocabularyCellSelector(compressed);
        else getLabelCell = new OffsetVocabularyCellSelector(compressed);
        return new LabelsInfo(count, getLabelNo, getLabelCell);
      }
      else if (column is ConstantColumn)
      {
        ConstantColumn constant = (ConstantColumn)column;
        // A constant column has exactly one label, 0, and every row maps to it.
        return new LabelsInfo(1, ConstantLabelNumber.Instance, new ConstantCellSelector(constant));
      }
      else return Helper.systemfail<LabelsInfo>("internal representation invariant violation: broken column must be compressed or constant");
    }

    /// <summary>
    /// Generic fold into a [label][group] grid. Each slot starts at default(T), which is null for
    /// the nullable types used by the Min, Max and count aggregators. aggrFun folds each row's cell
    /// into the slot for that row's label and group.
    /// </summary>
    internal static T[][] AggregateGroups<T>(CancellationToken token, int[][] groups, Field dataField, LabelsInfo labelsInfo, Func<T, Cell, T> aggrFun)
    {
      // One array per label, each with one zeroed slot per group.
      T[][] newDataColumns = ArrayModule.Parallel.Initialize<T[]>(labelsInfo.GroupCount, new GroupArrayFactory<T>(groups));
      // Parallel over groups. Each invocation writes only index groupIdx of every label array, so
      // concurrent writes never touch the same element.
      ArrayModule.Parallel.IterateIndexed<int[]>(new AggregateFunctionApplier<T>(token, dataField, labelsInfo, aggrFun, newDataColumns), groups);
      return newDataColumns;
    }

    /// <summary>
    /// Writer for int? results: a value is stored as a decimal, and null becomes a Nothing cell.
    /// </summary>
    internal static Action<ProtoColumn, int?> IntColumnAdder => IntColumnWriter.AddIntAsDecimalOrNothing;

    /// <summary>
    /// Writer for decimal? results: null becomes a Nothing cell.
    /// </summary>
    internal static Action<ProtoColumn, decimal?> DecimalColumnAdder => DecimalColumnWriter.AddDecimalOrNothing;

    /// <summary>
    /// For each label and group, keeps the first non-Nothing cell seen in row order. Each label
    /// column is then compressed and paired with its label Cell.
    /// </summary>
    internal static Tuple<Cell, ColumnBase>[] CompressGroupCells(CancellationToken token, int[][] groups, Field dataField, LabelsInfo labelsInfo)
    {
      // Slots start as Cell.Nothing, because UnsetCellFiller uses Nothing to mean "not yet set".
      Cell[][] newDataColumns = ArrayModule.Parallel.Initialize<Cell[]>(labelsInfo.GroupCount, new NothingCellArrayFactory(groups));
      // A Nothing cell in the data leaves the slot unset, so a later row in the same group and
      // label can still fill it.
      ArrayModule.Parallel.IterateIndexed<int[]>(new UnsetCellFiller(token, dataField, labelsInfo, newDataColumns), groups);
      // MapIndexed passes the label index, so each compressed column is paired with the Cell for
      // that index.
      return ArrayModule.Parallel.MapIndexed<Cell[], Tuple<Cell, ColumnBase>>(new CompressedCellColumnBuilder(token, labelsInfo), newDataColumns);
    }

    /// <summary>
    /// Per label and group, averages the numeric cells, but Boolean and Text cells still add to the
    /// divisor. Example: cells 2, 4 and a text give sum 6, count 3, result 2. A slot with no
    /// counted cell becomes Nothing.
    /// </summary>
    internal static Tuple<Cell, ColumnBase>[] AverageByGroup(CancellationToken token, int[][] groups, Field dataField, LabelsInfo labelsInfo)
    {
      decimal[][] sumColumns = ArrayModule.Parallel.Initialize<decimal[]>(labelsInfo.GroupCount, new DecimalArrayFactory(groups));
      int[][] countColumns = ArrayModule.Parallel.Initialize<int[]>(labelsInfo.GroupCount, new GroupCountArrayFactory(groups));
      // Sums and counts are filled in one parallel pass over groups. Each pass writes only its own
      // group index in both grids.
      ArrayModule.Parallel.IterateIndexed<int[]>(new SumCountAccumulator(token, dataField, labelsInfo, sumColumns, countColumns), groups);
      // Runs only after the accumulation pass has completed, so every sum and count is final
      // before division.
      return ArrayModule.Parallel.Initialize<Tuple<Cell, ColumnBase>>(labelsInfo.GroupCount, new AverageColumnBuilder(labelsInfo, sumColumns, countColumns));
    }

    /// <summary>
    /// Returns 1 if any row in the group maps to labelIdx, otherwise 0. It serves as the distinct
    /// count for a significant constant column, where a group can hold at most one distinct value.
    /// </summary>
    internal static int CountLabelOccurrences(CancellationToken token, LabelsInfo labelsInfo, int[] rows, int labelIdx)
    {
      token.ThrowIfCancellationRequested();
      if (rows == null) throw new ArgumentNullException("array");
      bool found = false;
      // Stops at the first match; one hit is enough.
      for (int i = 0; !found && i < rows.Length; i++)
        found = labelIdx == labelsInfo.LabelNoFunction.Invoke(rows[i]);
      return found ? 1 : 0;
    }

    /// <summary>
    /// Counts the distinct vocabulary entries that are significant among the group's rows with
    /// labelIdx. Only entries whose Cell.IsSignificant returns true are counted.
    /// </summary>
    internal static int CountSignificantDistinct(CancellationToken token, LabelsInfo labelsInfo, Dictionary<int, bool> seenVocabularyCells, CompressedColumn compC, int[] rows, int labelIdx)
    {
      token.ThrowIfCancellationRequested();
      // The dictionary is reused across groups by one label's sequential pass, so it must be
      // cleared before each group. Otherwise values seen in earlier groups would be skipped.
      seenVocabularyCells.Clear();
      // Uses the unshifted decoder, so vocabularyIdx indexes compC.Vocabulary directly, whatever
      // HasNothing is.
      VocabularyIndexDecoder decoder = new VocabularyIndexDecoder(compC);
      int count = 0;
      for (int i = 0; i < rows.Length; i++)
      {
        int row = rows[i];
        if (labelIdx != labelsInfo.LabelNoFunction.Invoke(row)) continue;
        int vocabularyIdx = decoder.Invoke(row);
        // A repeated vocabulary entry is counted once per group.
        if (seenVocabularyCells.ContainsKey(vocabularyIdx)) continue;
        token.ThrowIfCancellationRequested();
        seenVocabularyCells[vocabularyIdx] = true;
        if (Cell.IsSignificant(compC.Vocabulary[vocabularyIdx])) count++;
      }
      return count;
    }

    /// <summary>
    /// Builds one count column per label. Labels run in parallel, and each label walks the groups
    /// sequentially with its own dictionary.
    /// </summary>
    internal static Tuple<Cell, ColumnBase>[] GroupColumns(CancellationToken token, int[][] groups, Field dataField, LabelsInfo labelsInfo)
    {
      return ArrayModule.Parallel.Initialize<Tuple<Cell, ColumnBase>>(labelsInfo.GroupCount, new GroupColumnBuilder(token, groups, dataField, labelsInfo));
    }

    /// <summary>
    /// Turns a zero-based row index into a one-based row number and formats it into the error
    /// message that CompressNullableCells throws.
    /// </summary>
    internal static string FormatLabel(int row)
    {
      int rowNo = row + 1;
      return PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>(FormatStringSource.awh(-1288371334))).Invoke(rowNo);
    }

    /// <summary>
    /// Puts each group's single value per label into a column. It throws when a group holds two
    /// different cells for the same label, reporting the lowest such conflicting row.
    /// </summary>
    internal static Tuple<Cell, ColumnBase>[] CompressNullableCells(CancellationToken token, int[][] groups, Field dataField, LabelsInfo labelsInfo)
    {
      FSharpValueOption<Cell>[][] newDataColumns = ArrayModule.Parallel.Initialize<FSharpValueOption<Cell>[]>(labelsInfo.GroupCount, new NoneValueArrayFactory(groups));
      // Each group yields the row index of its first conflicting cell, or -1 when it has no
      // conflict. Filling and checking happen in the same pass.
      int[] mismatches = ArrayModule.Parallel.MapIndexed<int[], int>(new FirstMismatchFinder(token, dataField, labelsInfo, newDataColumns), groups);
      // Example: mismatches [-1, 7, 3] become [3, 7] after filtering and sorting, so row 3 is
      // reported as row number 4.
      int[] conflictingRows = ArrayModule.Sort<int>(ArrayModule.Filter<int>(NonNegativeLabelFilter.Instance, mismatches));
      if (conflictingRows.Length > 0)
        throw new Exception(FormatLabel(conflictingRows[0]));
      // Slots never set, where no row of that group had the label, become Nothing in
      // CellColumnCompressor.
      return ArrayModule.Parallel.MapIndexed<FSharpValueOption<Cell>[], Tuple<Cell, ColumnBase>>(new CellColumnCompressor(token, labelsInfo), newDataColumns);
    }

    /// <summary>
    /// Records a vocabulary index the first time it appears, shifted by offset so it matches the
    /// label numbering from CreateLabelsInfo.
    /// </summary>
    internal static void MarkIndexSeen(CancellationToken token, bool[] seen, List<int> indices, int offset, int vocabularyIdx)
    {
      token.ThrowIfCancellationRequested();
      if (!seen[vocabularyIdx])
      {
        seen[vocabularyIdx] = true;
        indices.Add(vocabularyIdx + offset);
      }
    }

    /// <summary>
    /// Lists the label numbers that actually occur in the field's rows, in order of first
    /// appearance. Example: stored codes 2, 1, 2, 3 with HasNothing false give [1, 0, 2].
    /// </summary>
    internal static int[] GetDistinctVocabularyIndices(CancellationToken token, Field field)
    {
      ColumnBase column = field.Column;
      if (column is CompressedColumn && ((CompressedColumn)column).IsVocabularyExact)
      {
        CompressedColumn compressed = (CompressedColumn)column;
        Cell[] vocabulary = compressed.GetVocabulary();
        bool[] seen = ArrayModule.ZeroCreate<bool>(vocabulary.Length);
        List<int> indices = new List<int>(vocabulary.Length);
        // Mirrors the decoder choice in CreateLabelsInfo: without HasNothing, codes are shifted
        // down by one.
        int offset = compressed.HasNothing ? 0 : -1;
        CompressedBitArray vector = compressed.Vector;
        // Reads the bit-packed codes in batches into the reader's shared buffer rather than
        // decoding row by row.
        Aux.Utils.BatchCompressedIntReader reader = new Aux.Utils.BatchCompressedIntReader(vector.Array, vector.BitWidth, vector.Length);
        int[] buffer = reader.Buffer;
        // Only the first readCount buffer entries are valid after each ReadBatch.
        while (reader.CanRead())
        {
          int readCount = reader.ReadBatch();
          for (int i = 0; i < readCount; i++)
            MarkIndexSeen(token, seen, indices, offset, buffer[i]);
        }
        return indices.ToArray();
      }
      else if (column is ConstantColumn) return new int[] { 0 };
      else return Helper.systemfail<int[]>("internal representation invariant violation: broken column must be compressed or constant");
    }

    /// <summary>
    /// If the first property is not <c>null</c>, then the dataset was Pivoted and contains the indices of the original rows corresponding to the pivoted rows.
    /// The second property is the array of this data field's grouping columns (be sure to also use the third property when using the second one).
    /// The third property is the array of the data fields after they are pivoted.
    /// The fourth is the array of grouping fields, possibly compressed after pivoting.
    /// The fifth is the new pivoting field if a user-defined function was used, or <c>null</c> otherwise.
    /// </summary>
    /// <param name="config">The arguments for the stage.</param>
    /// <param name="token">Cancellation token for enabling cancellation.</param>
    public static Tuple<FSharpOption<int[]>, int[][], Field[], Field[], FSharpOption<Field>> Execute(PivotingConfig config, CancellationToken token)
    {
      int datasetLength = config.DatasetLength;
      Field[] groupFields = config.GroupFields;
      int[][] groups = RowGrouping.groupColumns(datasetLength, token, FieldModule.selectCompressedColumns(groupFields));
      // With no rows there is nothing to pivot: the pivot option is None, the group fields are
      // returned unchanged, and there are no data fields.
      if (config.DatasetLength == 0)
        return new Tuple<FSharpOption<int[]>, int[][], Field[], Field[], FSharpOption<Field>>(null, groups, config.GroupFields, new Field[] { }, null);
      // The trailing null is F# None for the last parameter.
      return PivotGroupedRows(config, token, groups, null);
    }

    /// <summary>
    /// Represents an object used to calculate new labels for the Cells of specified data field based on the current grouping of the rows.
    /// </summary>
    [Serializable]
    public sealed class LabelsInfo
    {
      /// <summary>
      /// Number of labels; also the number of output columns built per data field.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int GroupCount;

      /// <summary>
      /// Maps a row index to its label number.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpFunc<int, int> LabelNoFunction;

      /// <summary>
      /// Maps a label number to the Cell used as that label.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpFunc<int, Cell> LabelCellFunction;

      public LabelsInfo(int count, FSharpFunc<int, int> getLabelNo, FSharpFunc<int, Cell> getLabelCell)
      {
        GroupCount = count;
        LabelNoFunction = getLabelNo;
        LabelCellFunction = getLabelCell;
      }

      /// <summary>
      /// Gets the number of possible distinct labels after the pivoting. 
      /// </summary>
      public int Count
      {
        [DebuggerNonUserCode]
        get => GroupCount;
      }

      /// <summary>
      /// Gets a function that given the index of a row determines the index of its corresponding label. 
      /// </summary>
      public FSharpFunc<int, int> GetLabelNo
      {
        [DebuggerNonUserCode]
        get => LabelNoFunction;
      }

      /// <summary>
      /// Gets a function that given the index of a label returns the Cell representing that label. 
      /// </summary>
      public FSharpFunc<int, Cell> GetLabelCell
      {
        [DebuggerNonUserCode]
        get => LabelCellFunction;
      }

      /// <inheritdoc />
      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LabelsInfo, string>>(new PrintfFormat<FSharpFunc<LabelsInfo, string>, Unit, string, string, LabelsInfo>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Appends a nullable decimal to a ProtoColumn.
    /// </summary>
    internal static class DecimalColumnWriter
    {
      internal static void AddDecimalOrNothing(ProtoColumn column, decimal? value)
      {
        if (value != null) column.Add((decimal)value);
        else column.AddNothing();
      }
    }

    /// <summary>
    /// Appends a nullable int to a ProtoColumn, converted to decimal.
    /// </summary>
    internal static class IntColumnWriter
    {
      internal static void AddIntAsDecimalOrNothing(ProtoColumn column, int? value)
      {
        if (value != null) column.Add(Convert.ToDecimal(value.Value));
        else column.AddNothing();
      }
    }

    /// <summary>
    /// Allocates one label's zeroed count array, one slot per group. The label index is ignored.
    /// </summary>
    [Serializable]
    internal sealed class GroupCountArrayFactory : FSharpFunc<int, int[]>
    {
      public int[][] groups;

      [DebuggerNonUserCode]
      internal GroupCountArrayFactory(int[][] groups) => this.groups = groups;

      public override int[] Invoke(int labelIdx) => ArrayModule.ZeroCreate<int>(groups.Length);
    }

    /// <summary>
    /// Per group, stores the first cell for each label and returns the first row whose cell differs
    /// from the stored one.
    /// </summary>
    [Serializable]
    internal sealed class FirstMismatchFinder : OptimizedClosures.FSharpFunc<int, int[], int>
    {
      public CancellationToken token;

      public Field dataField;

      public LabelsInfo labelsInfo;

      public FSharpValueOption<Cell>[][] newDataColumns;

      [DebuggerNonUserCode]
      internal FirstMismatchFinder(CancellationToken token, Field dataField, LabelsInfo labelsInfo, FSharpValueOption<Cell>[][] newDataColumns)
      {
        this.token = token;
        this.dataField = dataField;
        this.labelsInfo = labelsInfo;
        this.newDataColumns = newDataColumns;
      }

      /// <summary>
      /// Returns -1 when every row agrees with the first value seen for its label.
      /// </summary>
      public override int Invoke(int groupIdx, int[] rows)
      {
        token.ThrowIfCancellationRequested();
        int mismatchRow = -1;
        for (int i = 0; i < rows.Length && mismatchRow < 0; i++)
        {
          int row = rows[i];
          int labelIdx = labelsInfo.LabelNoFunction.Invoke(row);
          FSharpValueOption<Cell> current = newDataColumns[labelIdx][groupIdx];
          Cell cell = dataField[row];
          // ValueOption tag 0 is ValueNone, meaning no cell has been stored for this label and
          // group yet.
          if (current.Tag == 0) newDataColumns[labelIdx][groupIdx] = FSharpValueOption<Cell>.NewValueSome(cell);
          else
          {
            Cell existing = current.Item;
            // Equality uses F# generic equality, so structurally equal cells do not count as a
            // conflict.
            if (!existing.Equals(cell, LanguagePrimitives.GenericEqualityComparer))
            {
              mismatchRow = row;
              break;
            }
          }
        }
        return mismatchRow;
      }
    }

    /// <summary>
    /// Reads a row's code from the bit-packed vector and returns it as a vocabulary index.
    /// </summary>
    [Serializable]
    internal sealed class VocabularyIndexDecoder : FSharpFunc<int, int>
    {
      public CompressedColumn compC;

      [DebuggerNonUserCode]
      internal VocabularyIndexDecoder(CompressedColumn compC) => this.compC = compC;

      /// <summary>
      /// Example with BitWidth 5: row 12 has bit position 60, word 0, offset 60 and 4 available
      /// bits. The 1 remaining bit comes from word 1 and is shifted left by 4.
      /// </summary>
      public override int Invoke(int row)
      {
        CompressedBitArray vector = compC.Vector;
        ulong index = (ulong)row;
        // Rejects rows past the vector's length before any word is read.
        if (index >= vector.CountUL) throw new IndexOutOfRangeException();
        // Computed in ulong so that row times bit width does not overflow int on long columns.
        ulong bitPos = index * vector.BitWidthUL;
        int bitOffset = (int)(bitPos & 63ul);
        int wordIdx = (int)(bitPos >> 6);
        ulong[] words = vector.Array;
        int bitWidth;
        ulong mask = vector.Mask;
        bitWidth = vector.BitWidth;
        int available = 64 - bitOffset;
        ulong value;
        // Taken when the code straddles two 64-bit words; otherwise one shift and mask extracts
        // it.
        if (bitWidth > available)
        {
          ulong low = words[wordIdx] >> bitOffset;
          ulong next = words[wordIdx + 1];
          int remaining = bitWidth - available;
          ulong high;
          // Keeps only the low remaining bits of the next word.
          high = next & (1ul << remaining) - 1ul;
          value = low | high << available;
        }
        else value = words[wordIdx] >> bitOffset & mask;
        return (int)value;
      }
    }

    /// <summary>
    /// Same bit extraction as VocabularyIndexDecoder. It is used when HasNothing is false, so
    /// labels start at vocabulary slot 1.
    /// </summary>
    [Serializable]
    internal sealed class OffsetVocabularyIndexDecoder : FSharpFunc<int, int>
    {
      public CompressedColumn compC;

      [DebuggerNonUserCode]
      internal OffsetVocabularyIndexDecoder(CompressedColumn compC) => this.compC = compC;

      public override int Invoke(int row)
      {
        CompressedBitArray vector = compC.Vector;
        ulong index = (ulong)row;
        if (index >= vector.CountUL) throw new IndexOutOfRangeException();
        ulong bitPos = index * vector.BitWidthUL;
        int bitOffset = (int)(bitPos & 63ul);
        int wordIdx = (int)(bitPos >> 6);
        ulong[] words = vector.Array;
        int bitWidth;
        ulong mask = vector.Mask;
        bitWidth = vector.BitWidth;
        int available = 64 - bitOffset;
        ulong value;
        if (bitWidth > available)
        {
          ulong low = words[wordIdx] >> bitOffset;
          ulong next = words[wordIdx + 1];
          int remaining = bitWidth - available;
          ulong high;
          high = next & (1ul << remaining) - 1ul;
          value = low | high << available;
        }
        else value = words[wordIdx] >> bitOffset & mask;
        // The shift makes stored code 1 label 0; a stored 0 yields -1.
        return (int)value - 1;
      }
    }

    /// <summary>
    /// Label number equals vocabulary index, used when HasNothing is true.
    /// </summary>
    [Serializable]
    internal sealed class VocabularyCellSelector : FSharpFunc<int, Cell>
    {
      public CompressedColumn compC;

      [DebuggerNonUserCode]
      internal VocabularyCellSelector(CompressedColumn compC) => this.compC = compC;

      public override Cell Invoke(int labelIdx) => compC.Vocabulary[labelIdx];
    }

    /// <summary>
    /// Undoes the decoder's shift: label n is Vocabulary[n + 1].
    /// </summary>
    [Serializable]
    internal sealed class OffsetVocabularyCellSelector : FSharpFunc<int, Cell>
    {
      public CompressedColumn compC;

      [DebuggerNonUserCode]
      internal OffsetVocabularyCellSelector(CompressedColumn compC) => this.compC = compC;

      public override Cell Invoke(int labelIdx) => compC.Vocabulary[labelIdx + 1];
    }

    /// <summary>
    /// Every label number maps to the constant Cell.
    /// </summary>
    [Serializable]
    internal sealed class ConstantCellSelector : FSharpFunc<int, Cell>
    {
      public ConstantColumn constC;

      [DebuggerNonUserCode]
      internal ConstantCellSelector(ConstantColumn constC) => this.constC = constC;

      public override Cell Invoke(int labelIdx) => constC.Constant;
    }

    /// <summary>
    /// Sends every row to label 0, which matches the single label of a constant column.
    /// </summary>
    [Serializable]
    internal sealed class ConstantLabelNumber : FSharpFunc<int, int>
    {
      internal static readonly ConstantLabelNumber Instance = new ConstantLabelNumber();

      [DebuggerNonUserCode]
      internal ConstantLabelNumber()
      {
      }

      public override int Invoke(int row) => 0;
    }

    /// <summary>
    /// Builds one label's column from a nullable result array by passing each value to a writer,
    /// such as IntColumnAdder or DecimalColumnAdder.
    /// </summary>
    [Serializable]
    internal sealed class GenericColumnBuilder<T> : OptimizedClosures.FSharpFunc<int, T?[], Tuple<Cell, ColumnBase>> where T : struct
    {
      public Action<ProtoColumn, T?> addToProtoColumnFn;

      public LabelsInfo labelsInfo;

      [DebuggerNonUserCode]
      internal GenericColumnBuilder(Action<ProtoColumn, T?> addToProtoColumnFn, LabelsInfo labelsInfo)
      {
        this.addToProtoColumnFn = addToProtoColumnFn;
        this.labelsInfo = labelsInfo;
      }

      /// <summary>
      /// values holds one entry per group, in group order, so the column has one row per group.
      /// </summary>
      public override Tuple<Cell, ColumnBase> Invoke(int labelIdx, T?[] values)
      {
        Cell label = labelsInfo.LabelCellFunction.Invoke(labelIdx);
        ProtoColumn column = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(values.Length));
        for (int i = 0; i < values.Length; i++)
        {
          addToProtoColumnFn.Invoke(column, values[i]);
        }
        return new Tuple<Cell, ColumnBase>(label, column.ToField().Column);
      }
    }

    /// <summary>
    /// Per group, fills each label's slot with the first non-Nothing cell.
    /// </summary>
    [Serializable]
    internal sealed class UnsetCellFiller : OptimizedClosures.FSharpFunc<int, int[], Unit>
    {
      public CancellationToken token;

      public Field dataField;

      public LabelsInfo labelsInfo;

      public Cell[][] newDataColumns;

      [DebuggerNonUserCode]
      internal UnsetCellFiller(CancellationToken token, Field dataField, LabelsInfo labelsInfo, Cell[][] newDataColumns)
      {
        this.token = token;
        this.dataField = dataField;
        this.labelsInfo = labelsInfo;
        this.newDataColumns = newDataColumns;
      }

      /// <summary>
      /// Writes only index groupIdx of each label array, which keeps the parallel pass free of
      /// shared writes.
      /// </summary>
      public override Unit Invoke(int groupIdx, int[] rows)
      {
        token.ThrowIfCancellationRequested();
        for (int i = 0; i < rows.Length; i++)
        {
          int row = rows[i];
          int labelIdx = labelsInfo.LabelNoFunction.Invoke(row);
          Cell current = newDataColumns[labelIdx][groupIdx];
          Cell nothing = Cell.Nothing;
          // Only an unset (Nothing) slot is overwritten, so the earliest non-Nothing row in the
          // group wins.
          if (current.Equals(nothing, LanguagePrimitives.GenericEqualityComparer)) newDataColumns[labelIdx][groupIdx] = dataField[row];
        }
        return null;
      }
    }

    /// <summary>
    /// Pairs a label's Cell with its compressed cell column.
    /// </summary>
    [Serializable]
    internal sealed class CompressedCellColumnBuilder : OptimizedClosures.FSharpFunc<int, Cell[], Tuple<Cell, ColumnBase>>
    {
      public CancellationToken token;

      public LabelsInfo labelsInfo;

      [DebuggerNonUserCode]
      internal CompressedCellColumnBuilder(CancellationToken token, LabelsInfo labelsInfo)
      {
        this.token = token;
        this.labelsInfo = labelsInfo;
      }

      public override Tuple<Cell, ColumnBase> Invoke(int labelIdx, Cell[] cells) => new Tuple<Cell, ColumnBase>(labelsInfo.LabelCellFunction.Invoke(labelIdx), Compression.compressCells(token, cells));
    }

    /// <summary>
    /// Per group, adds numeric cells into sums and counts every counted cell for the average.
    /// </summary>
    [Serializable]
    internal sealed class SumCountAccumulator : OptimizedClosures.FSharpFunc<int, int[], Unit>
    {
      public CancellationToken token;

      public Field dataField;

      public LabelsInfo labelsInfo;

      public decimal[][] sumColumns;

      public int[][] countColumns;

      [DebuggerNonUserCode]
      internal SumCountAccumulator(CancellationToken token, Field dataField, LabelsInfo labelsInfo, decimal[][] sumColumns, int[][] countColumns)
      {
        this.token = token;
        this.dataField = dataField;
        this.labelsInfo = labelsInfo;
        this.sumColumns = sumColumns;
        this.countColumns = countColumns;
      }

      /// <summary>
      /// The counts for this group are indexed by groupIdx, so each parallel invocation touches
      /// only its own slots.
      /// </summary>
      public override Unit Invoke(int groupIdx, int[] rows)
      {
        token.ThrowIfCancellationRequested();
        for (int i = 0; i < rows.Length; i++)
        {
          int row = rows[i];
          int labelIdx = labelsInfo.LabelNoFunction.Invoke(row);
          Cell cell = dataField[row];
          // Tags not listed here fall through the switch without changing sums or counts.
          switch (cell.Tag)
          {
            case Cell.Tags.Error:
            case Cell.Tags.Nothing:
              continue;
            // Boolean and text cells increase the divisor but add nothing to the sum.
            case Cell.Tags.Boolean:
            case Cell.Tags.Text:
              countColumns[labelIdx][groupIdx]++;
              break;
            // Only numbers contribute to the sum.
            case Cell.Tags.Number:
              Cell.Number number = (Cell.Number)cell;
              decimal value = number.Item;
              sumColumns[labelIdx][groupIdx] += value;
              countColumns[labelIdx][groupIdx]++;
              break;
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Divides each group's sum by its count to produce one label's average column.
    /// </summary>
    [Serializable]
    internal sealed class AverageColumnBuilder : FSharpFunc<int, Tuple<Cell, ColumnBase>>
    {
      public LabelsInfo labelsInfo;

      public decimal[][] sumColumns;

      public int[][] countColumns;

      [DebuggerNonUserCode]
      internal AverageColumnBuilder(LabelsInfo labelsInfo, decimal[][] sumColumns, int[][] countColumns)
      {
        this.labelsInfo = labelsInfo;
        this.sumColumns = sumColumns;
        this.countColumns = countColumns;
      }

      /// <summary>
      /// Reads finished grids only; it runs after SumCountAccumulator has completed.
      /// </summary>
      public override Tuple<Cell, ColumnBase> Invoke(int labelIdx)
      {
        int[] counts = countColumns[labelIdx];
        decimal[] sums = sumColumns[labelIdx];
        Cell label = labelsInfo.LabelCellFunction.Invoke(labelIdx);
        ProtoColumn column = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(sums.Length));
        for (int i = 0; i < sums.Length; i++)
        {
          int count = counts[i];
          // A zero count becomes Nothing, which also avoids a division by zero.
          if (count > 0) column.Add(sums[i] / Convert.ToDecimal(count));
          else column.AddNothing();
        }
        Field field = column.ToField();
        return new Tuple<Cell, ColumnBase>(label, field.Column);
      }
    }

    /// <summary>
    /// Builds one label's column of distinct significant value counts per group.
    /// </summary>
    [Serializable]
    internal sealed class GroupColumnBuilder : FSharpFunc<int, Tuple<Cell, ColumnBase>>
    {
      public CancellationToken token;

      public int[][] groups;

      public Field dataField;

      public LabelsInfo labelsInfo;

      [DebuggerNonUserCode]
      internal GroupColumnBuilder(CancellationToken token, int[][] groups, Field dataField, LabelsInfo labelsInfo)
      {
        this.token = token;
        this.groups = groups;
        this.dataField = dataField;
        this.labelsInfo = labelsInfo;
      }

      /// <summary>
      /// counts starts at zero for every group, and a group that stays at zero becomes a Nothing
      /// cell.
      /// </summary>
      public override Tuple<Cell, ColumnBase> Invoke(int labelIdx)
      {
        int[] counts = ArrayModule.ZeroCreate<int>(groups.Length);
        ColumnBase column = dataField.Column;
        // A compressed column counts distinct vocabulary entries; a constant column can contribute
        // at most one per group.
        if (column is CompressedColumn)
        {
          CompressedColumn compressed = (CompressedColumn)column;
          // Fresh per label, because labels run in parallel while groups within a label run
          // sequentially and share this dictionary.
          Dictionary<int, bool> seenVocabularyCells = new Dictionary<int, bool>();
          ArrayModule.IterateIndexed<int[]>(new DistinctCountAccumulator(token, labelsInfo, labelIdx, counts, compressed, seenVocabularyCells), groups);
        }
        else if (column is ConstantColumn)
        {
          ConstantColumn constant = (ConstantColumn)column;
          // A constant that is not significant leaves every count at zero, so the whole column
          // becomes Nothing.
          if (Cell.IsSignificant(constant.Constant))
            ArrayModule.IterateIndexed<int[]>(new ConstantCountAccumulator(token, labelsInfo, labelIdx, counts), groups);
        }
        else Helper.systemfail<Unit>("internal representation invariant violation: broken column must be compressed or constant");
        token.ThrowIfCancellationRequested();
        Cell label = labelsInfo.LabelCellFunction.Invoke(labelIdx);
        ProtoColumn newColumn = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(counts.Length));
        for (int i = 0; i < counts.Length; i++)
        {
          int count = counts[i];
          // Counts are written as decimals.
          if (count > 0) newColumn.Add(Convert.ToDecimal(count));
          else newColumn.AddNothing();
        }
        Field field = newColumn.ToField();
        return new Tuple<Cell, ColumnBase>(label, field.Column);
      }
    }

    /// <summary>
    /// Stores CountSignificantDistinct's result for each group under one fixed label.
    /// </summary>
    [Serializable]
    internal sealed class DistinctCountAccumulator : OptimizedClosures.FSharpFunc<int, int[], Unit>
    {
      public CancellationToken token;

      public LabelsInfo labelsInfo;

      public int thisLabelIdx;

      public int[] groupCounts;

      public CompressedColumn compC;

      public Dictionary<int, bool> seenVocabularyCells;

      [DebuggerNonUserCode]
      internal DistinctCountAccumulator(CancellationToken token, LabelsInfo labelsInfo, int thisLabelIdx, int[] groupCounts, CompressedColumn compC, Dictionary<int, bool> seenVocabularyCells)
      {
        this.token = token;
        this.labelsInfo = labelsInfo;
        this.thisLabelIdx = thisLabelIdx;
        this.groupCounts = groupCounts;
        this.compC = compC;
        this.seenVocabularyCells = seenVocabularyCells;
      }

      /// <summary>
      /// Relies on being driven sequentially, because seenVocabularyCells is shared across calls.
      /// </summary>
      public override Unit Invoke(int groupIdx, int[] rows)
      {
        groupCounts[groupIdx] = Pivoting.CountSignificantDistinct(token, labelsInfo, seenVocabularyCells, compC, rows, thisLabelIdx);
        return null;
      }
    }

    /// <summary>
    /// Stores 1 or 0 per group under one fixed label, based on whether any row carries it.
    /// </summary>
    [Serializable]
    internal sealed class ConstantCountAccumulator : OptimizedClosures.FSharpFunc<int, int[], Unit>
    {
      public CancellationToken token;

      public LabelsInfo labelsInfo;

      public int thisLabelIdx;

      public int[] groupCounts;

      [DebuggerNonUserCode]
      internal ConstantCountAccumulator(CancellationToken token, LabelsInfo labelsInfo, int thisLabelIdx, int[] groupCounts)
      {
        this.token = token;
        this.labelsInfo = labelsInfo;
        this.thisLabelIdx = thisLabelIdx;
        this.groupCounts = groupCounts;
      }

      public override Unit Invoke(int groupIdx, int[] rows)
      {
        groupCounts[groupIdx] = Pivoting.CountLabelOccurrences(token, labelsInfo, rows, thisLabelIdx);
        return null;
      }
    }

    /// <summary>
    /// Folding function for a minimum: non-number cells are ignored, and the result stays null when
    /// a slot receives no number.
    /// </summary>
    internal static class MinDecimalAggregator
    {
      /// <summary>
      /// Example: current 3 and cell 5 keep 3; current null and cell 5 give 5.
      /// </summary>
      internal static decimal? MinDecimal(decimal? current, Cell cell)
      {
        if (cell.Tag == Cell.Tags.Number)
        {
          Cell.Number number = (Cell.Number)cell;
          decimal value = number.Item;
          decimal result;
          if (current != null)
          {
            decimal existing = (decimal)current;
            if (existing < value) result = existing;
            else result = value;
          }
          else result = value;
          return result;
        }
        else return current;
      }
    }

    /// <summary>
    /// Folding function for a maximum, with the same null handling as MinDecimal.
    /// </summary>
    internal static class MaxDecimalAggregator
    {
      internal static decimal? MaxDecimal(decimal? current, Cell cell)
      {
        if (cell.Tag == Cell.Tags.Number)
        {
          Cell.Number number = (Cell.Number)cell;
          decimal value = number.Item;
          decimal result;
          if (current != null)
          {
            decimal existing = (decimal)current;
            if (existing < value) result = value;
            else result = existing;
          }
          else result = value;
          return result;
        }
        else return current;
      }
    }

    /// <summary>
    /// Folding function that counts cells other than Error and Nothing.
    /// </summary>
    internal static class NonNullCountAggregator
    {
      /// <summary>
      /// The first counted cell turns null into 1, so slots with nothing counted stay null and
      /// later become Nothing.
      /// </summary>
      internal static int? CountNonNothing(int? current, Cell cell)
      {
        switch (cell.Tag)
        {
          case Cell.Tags.Error:
          case Cell.Tags.Nothing:
            return current;
          default:
            int count;
            if (current != null) count = (int)current + 1;
            else count = 1;
            return count;
        }
      }
    }

    /// <summary>
    /// Allocates one label's zeroed sum array, one slot per group.
    /// </summary>
    [Serializable]
    internal sealed class DecimalArrayFactory : FSharpFunc<int, decimal[]>
    {
      public int[][] groups;

      [DebuggerNonUserCode]
      internal DecimalArrayFactory(int[][] groups) => this.groups = groups;

      public override decimal[] Invoke(int labelIdx) => ArrayModule.ZeroCreate<decimal>(groups.Length);
    }

    /// <summary>
    /// Used with TryFind to locate the first error cell in a vocabulary.
    /// </summary>
    [Serializable]
    internal sealed class ErrorCellPredicate : FSharpFunc<Cell, bool>
    {
      internal static readonly ErrorCellPredicate Instance = new ErrorCellPredicate();

      [DebuggerNonUserCode]
      internal ErrorCellPredicate()
      {
      }

      public override bool Invoke(Cell cell)
      {
        if (cell.Tag == Cell.Tags.Error)
          return true;
        else return false;
      }
    }

    /// <summary>
    /// Drops the -1 "no mismatch" results from FirstMismatchFinder.
    /// </summary>
    [Serializable]
    internal sealed class NonNegativeLabelFilter : FSharpFunc<int, bool>
    {
      internal static readonly NonNegativeLabelFilter Instance = new NonNegativeLabelFilter();

      [DebuggerNonUserCode]
      internal NonNegativeLabelFilter()
      {
      }

      public override bool Invoke(int value) => value >= 0;
    }

    /// <summary>
    /// Converts one label's optional cells into a compressed column.
    /// </summary>
    [Serializable]
    internal sealed class CellColumnCompressor : OptimizedClosures.FSharpFunc<int, FSharpValueOption<Cell>[], Tuple<Cell, ColumnBase>>
    {
      public CancellationToken token;

      public LabelsInfo labelsInfo;

      [DebuggerNonUserCode]
      internal CellColumnCompressor(CancellationToken token, LabelsInfo labelsInfo)
      {
        this.token = token;
        this.labelsInfo = labelsInfo;
      }

      public override Tuple<Cell, ColumnBase> Invoke(int labelIdx, FSharpValueOption<Cell>[] values)
      {
        Cell label = labelsInfo.LabelCellFunction.Invoke(labelIdx);
        // The label lookup above happens before this null check, so LabelCellFunction is always
        // invoked.
        if (values == null)
          throw new ArgumentNullException("array");
        Cell[] cells = new Cell[values.Length];
        for (int i = 0; i < cells.Length; i++)
        {
          FSharpValueOption<Cell> value = values[i];
          Cell cell;
          // Tag 0 is ValueNone, meaning no row in this group carried the label.
          if (value.Tag == 0)
            cell = Cell.Nothing;
          else
          {
            cell = value.Item;
          }
          cells[i] = cell;
        }
        return new Tuple<Cell, ColumnBase>(label, Compression.compressCells(token, cells));
      }
    }

    /// <summary>
    /// Folds each row's cell into the [label][group] slot using the supplied aggregate function.
    /// </summary>
    [Serializable]
    internal sealed class AggregateFunctionApplier<T> : OptimizedClosures.FSharpFunc<int, int[], Unit>
    {
      public CancellationToken token;

      public Field dataField;

      public LabelsInfo labelsInfo;

      public Func<T, Cell, T> aggrFun;

      public T[][] newDataColumns;

      [DebuggerNonUserCode]
      internal AggregateFunctionApplier(CancellationToken token, Field dataField, LabelsInfo labelsInfo, Func<T, Cell, T> aggrFun, T[][] newDataColumns)
      {
        this.token = token;
        this.dataField = dataField;
        this.labelsInfo = labelsInfo;
        this.aggrFun = aggrFun;
        this.newDataColumns = newDataColumns;
      }

      /// <summary>
      /// Each invocation updates only index groupIdx of the label arrays, so parallel calls over
      /// groups do not conflict.
      /// </summary>
      public override Unit Invoke(int groupIdx, int[] rows)
      {
        token.ThrowIfCancellationRequested();
        for (int i = 0; i < rows.Length; i++)
        {
          int row = rows[i];
          int labelIdx = labelsInfo.LabelNoFunction.Invoke(row);
          Cell cell = dataField[row];
          // Read, fold and write back; the slot's previous value is the accumulator.
          newDataColumns[labelIdx][groupIdx] = aggrFun.Invoke(newDataColumns[labelIdx][groupIdx], cell);
        }
        return null;
      }
    }

    /// <summary>
    /// Allocates one label's array of default(T) values, one per group.
    /// </summary>
    [Serializable]
    internal sealed class GroupArrayFactory<T> : FSharpFunc<int, T[]>
    {
      public int[][] groups;

      [DebuggerNonUserCode]
      internal GroupArrayFactory(int[][] groups) => this.groups = groups;

      public override T[] Invoke(int labelIdx) => ArrayModule.ZeroCreate<T>(groups.Length);
    }

    /// <summary>
    /// Allocates one label's array filled with Cell.Nothing, one slot per group.
    /// </summary>
    [Serializable]
    internal sealed class NothingCellArrayFactory : FSharpFunc<int, Cell[]>
    {
      public int[][] groups;

      [DebuggerNonUserCode]
      internal NothingCellArrayFactory(int[][] groups) => this.groups = groups;

      public override Cell[] Invoke(int labelIdx)
      {
        return ArrayModule.Create<Cell>(groups.Length, Cell.Nothing);
      }
    }

    /// <summary>
    /// Allocates one label's array of ValueNone, one slot per group.
    /// </summary>
    [Serializable]
    internal sealed class NoneValueArrayFactory : FSharpFunc<int, FSharpValueOption<Cell>[]>
    {
      public int[][] groups;

      [DebuggerNonUserCode]
      internal NoneValueArrayFactory(int[][] groups) => this.groups = groups;

      public override FSharpValueOption<Cell>[] Invoke(int labelIdx) => ArrayModule.Create<FSharpValueOption<Cell>>(groups.Length, FSharpValueOption<Cell>.ValueNone);
    }
  }
}
