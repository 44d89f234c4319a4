/*
 * Reads a column's distinct values and how often each occurs, turns verification conditions into
 * condition–description pairs, maps periods to time offsets, and resolves typed parameters to
 * numbers. A column is handled in two shapes: compressed, with a vocabulary plus a packed vector
 * of vocabulary indexes, or constant, with one cell repeated Length times; any other shape throws.
 * BuildVocabCounts yields counts and first positions indexed like the vocabulary, and
 * PairWithCounts passes that same vocabulary, or a one-cell array for a constant, to a caller's
 * check, so entry i always lines up with count i.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions.Verify;
using Morph.CSContracts.Parameters;
using Morph.DataServices.Aux.Utils;
using Morph.Engine;
using Morph.FSContracts;
using System;
using System.Threading;

[CompilationMapping(SourceConstructFlags.Module)]
internal static class VerificationHelpers
{
  /// <summary>
  /// Returns the cell contents in vocabulary order, checking for cancellation once per entry; a
  /// constant column yields a single-element array.
  /// </summary>
  [CompilationArgumentCounts(new int[] { 1, 1 })]
  internal static string[] ColumnValues(CancellationToken c, Field field)
  {
    ColumnBase column = field.Column;
    if (column is CompressedColumn)
    {
      CompressedColumn compressedColumn = (CompressedColumn)column;
      Cell[] vocabulary = compressedColumn.Vocabulary;
      if (vocabulary == null)
        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      string[] contents = new string[vocabulary.Length];
      for (int i = 0; i < contents.Length; i++)
      {
        Cell cell = vocabulary[i];
        c.ThrowIfCancellationRequested();
        contents[i] = cell.Content;
      }
      return contents;
    }
    else if (column is ConstantColumn)
    {
      ConstantColumn constantColumn = (ConstantColumn)column;
      return new string[] { constantColumn.Constant.Content };
    }
    else
    {
      throw new Exception("Unknown ColumnBase case");
    }
  }

  /// <summary>
  /// Returns null (F# None) for an unused condition; otherwise the condition is paired with its
  /// verdict, or with the default description when the verdict is null, empty or whitespace.
  /// </summary>
  [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
  internal static FSharpOption<Tuple<T, string>> VerificationDescription<T>(T vc, ParameterCollection ps, MetaDataset mdn) where T : VerificationCondition
  {
    if (vc.IsUsed)
    {
      string str;
      if (!string.IsNullOrWhiteSpace(vc.Verdict))
        str = vc.Verdict;
      else
        str = vc.GetDefaultDescription(ps, mdn);
      string str1 = str;
      return FSharpOption<Tuple<T, string>>.Some(new Tuple<T, string>(vc, str1));
    }
    else
      return null;
  }

  /// <summary>
  /// Wraps the count unchanged in the time-offset case matching the period; any other period value
  /// throws.
  /// </summary>
  [CompilationArgumentCounts(new int[] { 1, 1 })]
  internal static VerificationChecks.TimeOffset TimeOffsetFor(int nbr, VerificationPeriod period)
  {
    switch (period)
    {
      case VerificationPeriod.Day:
        return VerificationChecks.TimeOffset.NewDays(nbr);
      case VerificationPeriod.Week:
        return VerificationChecks.TimeOffset.NewWeeks(nbr);
      case VerificationPeriod.Month:
        return VerificationChecks.TimeOffset.NewMonths(nbr);
      case VerificationPeriod.Year:
        return VerificationChecks.TimeOffset.NewYears(nbr);
      default:
        throw new Exception("Unknown VerificationPeriod case");
    }
  }

  /// <summary>
  /// idx must be a valid index into both arrays. The first position is stored 1-based and only
  /// while the count is still zero, so later occurrences never overwrite it.
  /// </summary>
  internal static void IncrementCount(CancellationToken c, int[] counts, int[] firsts, int nextFirst, int idx)
  {
    c.ThrowIfCancellationRequested();
    if (counts[idx] == 0)
      firsts[idx] = nextFirst + 1;
    counts[idx] = counts[idx] + 1;
  }

  internal static VerificationChecks.VocabCounts BuildVocabCounts(CancellationToken c, ColumnBase src)
  {
    if (src is CompressedColumn)
    {
      CompressedColumn compressedColumn = (CompressedColumn)src;
      // numArray holds counts and numArray1 first positions, both aligned with vocabulary indexes
      // and starting at zero.
      int[] numArray = ArrayModule.ZeroCreate<int>(compressedColumn.Vocabulary.Length);
      int[] numArray1 = ArrayModule.ZeroCreate<int>(compressedColumn.Vocabulary.Length);
      CompressedBitArray vector = compressedColumn.Vector;
      BatchCompressedIntReader _batchCompressedIntReader = new BatchCompressedIntReader(vector.Array, vector.BitWidth, vector.Length);
      int[] _buffer = _batchCompressedIntReader.Buffer;
      while (_batchCompressedIntReader.CanRead())
      {
        // CountRead is captured before ReadBatch, so countRead + num1 is the row position of each
        // buffered value; e.g. after 5 rows, the second value of a batch is row 6 and is stored as
        // first position 7 if new.
        int countRead = _batchCompressedIntReader.CountRead;
        int num = _batchCompressedIntReader.ReadBatch();
        int num1 = 0;
        int num2 = num - 1;
        // An empty batch gives num2 = -1, so this guard skips the loop rather than running it
        // once.
        if (num2 >= num1)
        {
          do
          {
            VerificationHelpers.IncrementCount(c, numArray, numArray1, countRead + num1, _buffer[num1]);
            num1 = num1 + 1;
          }
          while (num1 != num2 + 1);
        }
      }
      // The constructor takes first positions before counts.
      return new VerificationChecks.VocabCounts(numArray1, numArray);
    }
    else if (src is ConstantColumn)
    {
      ConstantColumn constantColumn = (ConstantColumn)src;
      // The single constant value is first seen at position 1 and counted once per row.
      return new VerificationChecks.VocabCounts(new int[] { 1 }, new int[] { constantColumn.Length });
    }
    else
    {
      throw new Exception("Unknown ColumnBase case");
    }
  }

  internal static (T1, T2) PairWithCounts<T1, T2>(T1 name, ColumnBase src, VerificationChecks.VocabCounts vc, FSharpFunc<Cell[], FSharpFunc<VerificationChecks.VocabCounts, T2>> verifyOneField)
  {
    if (src is CompressedColumn)
    {
      CompressedColumn compressedColumn = (CompressedColumn)src;
      // The curried check is applied to the vocabulary and the counts in one call, and its result
      // is paired with the name.
      return new ValueTuple<T1, T2>(name, FSharpFunc<Cell[], VerificationChecks.VocabCounts>.InvokeFast<T2>(verifyOneField, compressedColumn.Vocabulary, vc));
    }
    else if (src is ConstantColumn)
    {
      ConstantColumn constantColumn = (ConstantColumn)src;
      return new ValueTuple<T1, T2>(name, FSharpFunc<Cell[], VerificationChecks.VocabCounts>.InvokeFast<T2>(verifyOneField, new Cell[] { constantColumn.Constant }, vc));
    }
    else
    {
      throw new Exception("Unknown ColumnBase case");
    }
  }

  internal static decimal GetDecimalValue(EvaluationContext rt, ModelMetaDataset mdn, TypifiedNumber tn)
  {
    decimal? decimalValue;
    decimalValue = tn.GetDecimalValue(rt.Model.Parameters, mdn);
    // Value throws InvalidOperationException when the parameter resolves to no number.
    return decimalValue.Value;
  }

  internal static int GetIntValue(EvaluationContext rt, ModelMetaDataset mdn, TypifiedNumber tn)
  {
    int? intValue;
    intValue = tn.GetIntValue(rt.Model.Parameters, mdn);
    return intValue.Value;
  }

  internal static decimal GetDateAsDecimal(EvaluationContext rt, ModelMetaDataset mdn, TypifiedDate td)
  {
    DateTime oaDate;
    DateTime? dateValue;
    dateValue = td.GetDateValue(rt.Model.Parameters, mdn);
    oaDate = dateValue.Value;
    // Converts via an OLE Automation date, days since 30 December 1899 with the time of day as a
    // fraction, so noon adds 0.5.
    return Convert.ToDecimal(oaDate.ToOADate());
  }
}

internal static class DecimalConstants
{
  internal static readonly FSharpFunc<decimal, bool> IsNonNegative = RepeatIndexing.DecimalPredicate.Instance;
  internal static readonly decimal MaxRowIndex = Convert.ToDecimal(268435446);
  /// <summary>
  /// Mutable and shared by every caller, unlike the readonly fields above.
  /// </summary>
  internal static int ReservedCount;
}
