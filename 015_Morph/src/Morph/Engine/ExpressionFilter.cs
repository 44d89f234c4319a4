/*
 * Filters the rows of a dataset by a parsed condition formula, choosing the cheapest of three
 * routes. A constant formula is evaluated once and keeps or trims every row. A deterministic
 * formula over a single column evaluates once per distinct value of the compressed column, and
 * rows are then kept by looking up their code. Any other formula is evaluated row by row. The
 * nested classes are the F# predicates and the shared state handed to the dataset filter and to
 * `Parallel.ForEach`.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.DataServices.Expressions;
using Morph.Engine.Types;
using Morph.FSContracts;

namespace Morph.Engine
{
  public static partial class ExpressionFilter
  {
    #region Filter with special-cased formulae

    /// <summary>
    /// Reads the `index`-th packed value from a bit-packed vector of 64-bit words. A negative index
    /// turns into a huge `ulong` and also throws.
    /// </summary>
    static ulong ReadVectorValue(CompressedBitArray vector, int index)
    {
      ulong position = (ulong)index;
      if (position >= vector.CountUL)
        throw new IndexOutOfRangeException();
      // Example with a bit width of 5: index 12 gives bit offset 60, so word 0 and shift 60. Only
      // 4 bits remain in that word, so the top 4 bits of word 0 are joined with the low bit of
      // word 1.
      ulong bitOffset = position * vector.BitWidthUL;
      int shift = (int)(bitOffset & 63UL);
      int word = (int)(bitOffset >> 6);
      ulong[] words = vector.Array;
      int bitWidth = vector.BitWidth;
      int available = 64 - shift;
      // When the value crosses a word boundary, `words[word] >> shift` already holds exactly
      // `available` bits. Only the part taken from the next word needs masking.
      if (bitWidth > available)
        return (words[word] >> shift) | ((words[word + 1] & ((1UL << (bitWidth - available)) - 1UL)) << available);
      return (words[word] >> shift) & vector.Mask;
    }

    /// <summary>
    /// Runs the formula on one row. A non-boolean result raises an F# failure naming the 1-based
    /// row and the cell's text.
    /// </summary>
    internal static bool EvaluateRow(Dataset input, Formula formula, int row)
    {
      Cell cell = formula.Execute.Invoke(row, input);

      if (cell.IsBoolean)
        return ((Cell.Boolean)cell).Item;
      else
      {
        var fail = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, FSharpFunc<string, bool>>, bool>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, bool>>, Unit, string, bool, Tuple<int, string>>("row:%d\r\n%s"));
        return FSharpFunc<int, string>.InvokeFast(fail, row + 1, cell.ToString());
      }
    }

    /// <summary>
    /// Finds the first row whose code is 0, the entry evaluated alone when the column has nothing
    /// values. It then fails, reporting that row (1-based) and the non-boolean cell.
    /// </summary>
    internal static bool EvaluateCellInVocabulary(CompressedColumn column, Cell cell, Unit unit)
    {
      CompressedBitArray vector = column.Vector;
      FSharpOption<int> found = null;
      int row = 0;
      while (row < vector.Length && found == null)
      {
        if ((int)ReadVectorValue(vector, row) == 0)
          found = FSharpOption<int>.Some(row);
        row++;
      }
      var fail = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, FSharpFunc<string, bool>>, bool>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, bool>>, Unit, string, bool, Tuple<int, string>>("row:%d\r\n%s"));
      return FSharpFunc<int, string>.InvokeFast(fail, found.Value + 1, cell.ToString());
    }

    /// <summary>
    /// Like the method above but for any vocabulary index: it locates the first row using that
    /// value so the failure can name a real source row.
    /// </summary>
    internal static bool EvaluateVocabularyIndex(CompressedColumn column, int vocabularyIndex, Cell cell, Unit unit)
    {
      CompressedBitArray vector = column.Vector;
      FSharpOption<int> found = null;
      int row = 0;
      while (row < vector.Length && found == null)
      {
        if ((int)ReadVectorValue(vector, row) == vocabularyIndex)
          found = FSharpOption<int>.Some(row);
        row++;
      }
      var fail = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, FSharpFunc<string, bool>>, bool>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, bool>>, Unit, string, bool, Tuple<int, string>>("row:%d\r\n%s"));
      return FSharpFunc<int, string>.InvokeFast(fail, found.Value + 1, cell.ToString());
    }

    // Special case 2: evaluate the condition once per vocabulary value, then map the results back to the rows.
    internal static Field[] FilterCompressedColumn(CancellationToken ct, Dataset input, Formula formula, int fieldsCount, Field field, ColumnBase compressed, Unit unit)
    {
      var compressed2 = (CompressedColumn)compressed;
      bool ve = compressed2.IsVocabularyExact;

      // The largest code is the vocabulary length minus one, passed to the compressor as its
      // maximum value.
      int siz = compressed2.Vocabulary.Length - 1;
      int count = compressed2.Vocabulary.Length;

      CompressedBitArray cvec;
      if (ve)
      {
        var compressor = new IntCompressor(count, siz);
        for (int i = 0; i < count; i++)
          compressor.Add(i);
        CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
        cvec = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
      }
      else
      {
        var compressor = new IntCompressor(count, siz);
        int max = 0;
        for (int i = 0; i < count; i++)
        {
          compressor.Add(i);
          if (i > max)
            max = i;
        }
        cvec = ColumnVector.compactBuilderAndConvertToBitArray(max, compressor);
      }
      var cc = new CompressedColumn(compressed2.Vocabulary, cvec, compressed2.HasNothing, true);
      var replicate = new Field(field, cc);
      // `fieldsCount` is the column's index in the source, from `FilterDataset`. Replicating it
      // plus one times puts the identity column at that same position.
      Field[] fa = ArrayModule.Replicate(fieldsCount + 1, replicate);

      var input1 = new Dataset(fa);
      // One flag per vocabulary entry, indexed by code; entries that are not evaluated stay false.
      bool[] resvec = ArrayModule.ZeroCreate<bool>(replicate.Length);
      // Entry 0 is evaluated here on the calling thread. The parallel loop below starts at 1.
      if (compressed2.HasNothing)
      {
        Cell cell = formula.Execute.Invoke(0, input1);
        resvec[0] = cell.IsBoolean ? ((Cell.Boolean)cell).Item : EvaluateCellInVocabulary(compressed2, cell, null);
      }
      // The range is [1, vocabulary length). Each worker writes only the flags for its own
      // sub-range, so no two threads write the same slot.
      var part = Partitioner.Create(1, compressed2.Vocabulary.Length);
      Parallel.ForEach(part, new Action<Tuple<int, int>, ParallelLoopState>(new ParallelFilterContext(ct, formula, compressed2, input1, resvec).FilterRange));
      // Each source row is kept when the flag for its code is true.
      return DatasetModule.Filter(new CompressedColumnRowFilter(compressed2, resvec), ct, input.Fields);
    }

    internal static Field[] FilterDataset(CancellationToken token, Dataset input, Formula formula)
    {
      // The formula refers to exactly one field here, so the head of its field set is that field's
      // name.
      string head = ListModule.Head(SetModule.ToList(formula.MetaInfo.Fields));
      int i;
      var some = ArrayModule.TryFindIndex(new FieldNameMatcher(head), input.Fields);
      if (some != null)
        i = some.Value;
      else
        i = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, int>, int>(new PrintfFormat<FSharpFunc<string, int>, Unit, string, int, string>("No such column: %s")).Invoke(head);

      var field = input.Fields[i];
      // Compression picks the route. A constant column needs one evaluation; a compressed column
      // goes per vocabulary value. Any other result is a system failure.
      var compressed = Compression.compressColumn(true, token, field.Column);
      if (compressed is ConstantColumn)  // Special case 3
      {
        // Every row holds the same value, so row 0 decides for all of them.
        return EvaluateRow(input, formula, 0) ? input.Fields : DatasetModule.trim(input.Fields);
      }
      else if (compressed is CompressedColumn)
      {
        return FilterCompressedColumn(token, input, formula, i, field, compressed, null);
      }
      else
      {
        return Helper.systemfail<Field[]>("new column type");
      }
    }

    /// <summary>
    /// An empty dataset is returned as is with no warnings, before the condition is even parsed.
    /// Parsing with an action collects warnings; without one the warning list is empty.
    /// </summary>
    public static ActionResult RunWith<TAction>(FSharpOption<TAction> action, string condition, Model model, Dataset input, CancellationToken token) where TAction : ActionBase
    {
      if (DatasetModule.length(input.Fields) == 0)
        return new ActionResult(input.Fields, Array.Empty<string>(), Array.Empty<Warning>(), null);

      Field[] fa;
      Formula formula;

      Tuple<Formula, string[]> tuple;
      if (action != null)
        tuple = Expressions.Formula.parseWithWarnings(action.Value, input, model, condition);
      else
        tuple = new Tuple<Formula, string[]>(Expressions.Formula.parse(null, input, model, condition), Array.Empty<string>());

      string[] warnings = tuple.Item2;
      formula = tuple.Item1;
      if (formula.MetaInfo.IsConstant)  // Special case 1
      {
        if (EvaluateRow(input, formula, 0))
          fa = input.Fields;
        else
          fa = DatasetModule.trim(input.Fields);
      }
      else if (formula.MetaInfo.Fields.Count == 1 && formula.MetaInfo.IsDeterministic)
      {
        fa = FilterDataset(token, input, formula);
      }
      else
      {
        // Fallback: the formula is evaluated for every row.
        fa = DatasetModule.Filter(new FormulaRowFilter(input, formula), token, input.Fields);
      }
      return new ActionResult(fa, warnings, Array.Empty<Warning>(), null);
    }

    #endregion

    internal static ActionResult RunFilterAction(EvaluationContext context, ExpressionFilterAction action)
    {
      return RunWith<ExpressionFilterAction>(FSharpOption<ExpressionFilterAction>.Some(action), action.Condition, context.Model, action.FirstInput.Dataset, context.CancellationToken);
    }

    /// <summary>
    /// Predicate for `DatasetModule.Filter` that evaluates the formula on each row index.
    /// </summary>
    internal sealed class FormulaRowFilter : FSharpFunc<int, bool>
    {
      public Dataset SourceDataset;
      public Formula FilterFormula;

      internal FormulaRowFilter(Dataset sourceDataset, Formula filterFormula)
      {
        SourceDataset = sourceDataset;
        FilterFormula = filterFormula;
      }

      public override bool Invoke(int row)
      {
        return EvaluateRow(SourceDataset, FilterFormula, row);
      }
    }

    /// <summary>
    /// Predicate that maps a row to its vocabulary code and returns the precomputed flag for that
    /// code.
    /// </summary>
    internal sealed class CompressedColumnRowFilter : FSharpFunc<int, bool>
    {
      public CompressedColumn Column;
      public bool[] KeepFlags;

      internal CompressedColumnRowFilter(CompressedColumn column, bool[] keepFlags)
      {
        Column = column;
        KeepFlags = keepFlags;
      }

      public override bool Invoke(int row)
      {
        return KeepFlags[(int)ReadVectorValue(Column.Vector, row)];
      }
    }

    /// <summary>
    /// Matches a field by its exact name, ordinal and case-sensitive.
    /// </summary>
    internal sealed class FieldNameMatcher : FSharpFunc<Field, bool>
    {
      public string FieldName;

      internal FieldNameMatcher(string fieldName)
      {
        FieldName = fieldName;
      }

      public override bool Invoke(Field f)
      {
        return string.Equals(f.Name, FieldName);
      }
    }

    internal sealed partial class ParallelFilterContext
    {
      public CancellationToken Token;
      public Formula Formula;
      public CompressedColumn Column;
      public Dataset Dataset;
      public bool[] ValidRows;

      public ParallelFilterContext(CancellationToken token, Formula formula, CompressedColumn column, Dataset dataset, bool[] validRows)
      {
        Token = token;
        Formula = formula;
        Column = column;
        Dataset = dataset;
        ValidRows = validRows;
      }
    }
  }
}
