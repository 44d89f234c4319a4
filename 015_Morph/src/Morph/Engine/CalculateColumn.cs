using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.Engine
{
  /// In some cases like AddColumnsAction or ChangeColumnAction create a new column we have to calculate its values based on some expression.
  /// This function performs all basic steps for this action. It is not applicable directly to AddColumnsAction or ChangeColumnAction as they operate pairs of <Name, Expression> (see 1 part of the tuple passed as an input)
  /// And we have to perform several other actions like checking the issues and logging etc.
  /// Basic steps include evaluation of one expression for all cells in a row or column. More optimal way to do it is to analyze the Vocabulary of the given values and 
  /// evaluate a formula only for the distinct values instead of all cells. This operation is performed in parallel
  internal static class CalculateColumn
  {
    /// <summary>
    /// The function takes a new dataset and calculates the values of the columns. 
    /// It returns a column representation whether uncompressed or compressed.
    /// </summary>
    /// <param name="mocked">The dataset that we use to caclulated the results of the given formula. One column usely lacks (that we are going to recalculate)</param>
    /// <param name="formula">wrapped expression that has the information about data types and how the expression is dependent on other column and how to execute it for the given row</param>
    /// <param name="token">token for cancelation</param>
    internal static ColumnBase calculateDependent(Dataset mocked, Morph.DataServices.Expressions.Formula formula, System.Threading.CancellationToken token)
    {
      /// Length of the column
      int length = mocked.Length;
      /// Current formula can depend only on content of one column. Retrieve this column and compress it.
      string head = ListModule.Head<string>(SetModule.ToList<string>(formula.MetaInfo.Fields));
      /// find column that has this name and return index
      int index = OptionModule.DefaultWith<int>(FuncConvert.FromFunc<Unit, int>(unit =>
        PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, int>, int>(new PrintfFormat<FSharpFunc<string, int>, Unit, string, int>("%s")).Invoke(head)),
        ArrayModule.TryFindIndex<Field>(FuncConvert.FromFunc<Field, bool>(f => string.Equals(f.Name, head)), mocked.Fields));
      /// Take the desired column
      Field field = mocked.Fields[index];
      /// Compression of the vector vocabulary
      ColumnBase columnBase = Compression.compressColumn(true, token, field.Column);
      // A constant column holds one value in every row, so one evaluation at row 0 serves for the
      // whole length.
      ConstantColumn constantColumn = columnBase as ConstantColumn;
      if (constantColumn != null)
      {
        /// It is simple constant. No capability of the column to contain other value
        /// type binding in order to understand type of this constant column
        /// in this way we expose the type to caller function
        Cell cell = formula.Execute.Invoke(0, mocked);
        return new ConstantColumn(length, cell);
      }
      else
      {
        CompressedColumn compressedColumn = columnBase as CompressedColumn;
        if (compressedColumn != null)
        {
          /// type binding in order to understand type of uncompressed column
          /// in this way we expose the type to caller function
          return CalculateColumn.calculateCompressed(formula, token, index, field, compressedColumn, null);
        }
        else
        {
          // compressColumn is expected to return either a constant or a compressed column, and any
          // other result is treated as a hard failure.
          return Morph.FSContracts.Helper.systemfail<ColumnBase>("Impossible!");
        }
      }
    }
    /// <summary>
    /// This version of the function is called when a column is compressed.
    /// It executes an expression for the vocabulary and then compresses a result to the column with a new vocabulary
    /// </summary>
    /// <param name="compressedColumn">CompressedColumn of Σ[Dependent Column]</param>
    /// <param name="vocabIndex">index of the column that contributes to the calculation process</param>
    internal static Morph.FSContracts.ColumnBase calculateCompressed(Morph.DataServices.Expressions.Formula formula, System.Threading.CancellationToken token, int vocabIndex, Morph.FSContracts.Field field, Morph.FSContracts.CompressedColumn compressedColumn, Microsoft.FSharp.Core.Unit unit)
    {
      Morph.FSContracts.Cell[] vocabulary;
      CompressedBitArray vector;
      Dataset mockedDataset;
      // Builds an identity vector over the vocabulary, so that row i of the mocked column holds
      // vocabulary entry i. Evaluating the formula at row i therefore evaluates it once for that
      // distinct value instead of once per original row.
      CompressedBitArray identity = ColumnVector.init(compressedColumn.IsVocabularyExact, compressedColumn.Vocabulary.Length - 1, compressedColumn.Vocabulary.Length, FuncConvert.FromFunc<int, int>(i => i));
      CompressedColumn vocabularyColumn = new Morph.FSContracts.CompressedColumn(compressedColumn.Vocabulary, identity, compressedColumn.HasNothing, true);
      Morph.FSContracts.Field mcolumn = new Morph.FSContracts.Field(field, vocabularyColumn);
      // The mocked dataset repeats the same field vocabIndex + 1 times, so the formula finds the
      // dependent column at the same index it had in the real dataset. Every other slot is only a
      // placeholder, which holds because the formula reads a single column.
      Field[] mocked = ArrayModule.Replicate<Morph.FSContracts.Field>(vocabIndex + 1, mcolumn);
      mockedDataset = new Dataset((IEnumerable<Morph.FSContracts.Field>)mocked);
      Microsoft.FSharp.Core.FSharpRef<bool> lacksNothingInCompColumn = new Microsoft.FSharp.Core.FSharpRef<bool>(false);
      Tuple<Morph.FSContracts.Cell[], Morph.FSContracts.CompressedBitArray> tuple;
      // Slot 0 of the vocabulary is treated as the Nothing entry when the column has Nothing.
      // Nothing is evaluated separately here, and the parallel loop below starts at 1.
      if (compressedColumn.HasNothing)
      {
        Cell value = formula.Execute.Invoke(0, mockedDataset);
        if (value.Equals(Morph.FSContracts.Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
        {
          // If the formula maps Nothing to Nothing, the original vector is kept unchanged and slot
          // 0 of the result stays Nothing.
          lacksNothingInCompColumn.contents = true;
          tuple = new Tuple<Morph.FSContracts.Cell[], Morph.FSContracts.CompressedBitArray>(ArrayModule.Create<Morph.FSContracts.Cell>(compressedColumn.Vocabulary.Length, Morph.FSContracts.Cell.Nothing), compressedColumn.Vector);
        }
        else
        {
          /// Replace Nothing with a new value by adding it to the vocabulary
          vocabulary = ArrayModule.Create<Morph.FSContracts.Cell>(compressedColumn.Vocabulary.Length + 1, Morph.FSContracts.Cell.Nothing);
          // A non-Nothing result for Nothing is appended as a new last vocabulary entry. Every row
          // that pointed at slot 0 is remapped to it, and slot 0 itself stays Nothing. With a
          // 4-entry vocabulary, for example, rows pointing at 0 move to index 4.
          vocabulary[compressedColumn.Vocabulary.Length] = value;
          vector = compressedColumn.Vector;
          tuple = new Tuple<Morph.FSContracts.Cell[], Morph.FSContracts.CompressedBitArray>(vocabulary, ColumnVector.map(compressedColumn.IsVocabularyExact, vocabulary.Length - 1, FuncConvert.FromFunc<int, int>(i => i == 0 ? vocabulary.Length - 1 : i), vector));
        }
      }
      else
      {
        // If the column has no Nothing, slot 0 is still skipped by the loop and keeps
        // Cell.Nothing. This relies on vocabulary slot 0 being reserved even when it is unused.
        tuple = new Tuple<Morph.FSContracts.Cell[], Morph.FSContracts.CompressedBitArray>(ArrayModule.Create<Morph.FSContracts.Cell>(compressedColumn.Vocabulary.Length, Morph.FSContracts.Cell.Nothing), compressedColumn.Vector);
      }
      Cell[] res = tuple.Item1;
      CompressedBitArray resultVector = tuple.Item2;
      // The range starts at 1 because slot 0 was handled above. Each index writes only its own res
      // slot, so the parallel writes do not overlap.
      var partitioner = System.Collections.Concurrent.Partitioner.Create(1, compressedColumn.Vocabulary.Length);
      System.Threading.Tasks.Parallel.ForEach(
        partitioner,
        (t, s) =>
        {
          for (var i = t.Item1; i < t.Item2; i++)
          {
            token.ThrowIfCancellationRequested();
            var value = formula.Execute.Invoke(i, mockedDataset);
            // Several threads may set this flag, but they only ever write true, so the order of
            // the writes does not matter.
            if (value.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
              lacksNothingInCompColumn.contents = true;

            res[i] = value;
          }
        }
      );

      /// Deduplicate
      return CompressedColumn.DeduplicateVocabulary(res, resultVector, lacksNothingInCompColumn.contents, true);
    }
    internal static Tuple<ColumnBase, string[]> calculate(Morph.CSContracts.Actions.ActionBase action, string name, Morph.CSContracts.TypifiedExpression expression, EvaluationContext context, Morph.FSContracts.Dataset input)
    {
      if (input.Length > 0)
      {
        /// compression should not depend on the vocabularies of the columns
        Morph.DataServices.Expressions.Formula formula;
        List<string> warnings = new List<string>();
        Tuple<Morph.DataServices.Expressions.Formula, string[]> tuple = TypifiedExpression.toFormula(action, input, context.Model, expression);
        warnings.AddRange(tuple.Item2);
        formula = tuple.Item1;
        int length = input.Length;
        CancellationToken token = context.CancellationToken;
        ColumnBase columnBase;
        // A constant formula does not depend on any row, so row 0 is evaluated once and that value
        // is used for every row.
        if (formula.MetaInfo.IsConstant)
        {
          var cell = formula.Execute.Invoke(0, input);
          columnBase = new ConstantColumn(length, cell);
        }
        else if (formula.MetaInfo.Fields.Count == 1 && formula.MetaInfo.IsDeterministic)
          columnBase = CalculateColumn.calculateDependent(input, formula, token);
        else
        {
          var res = new Cell[length];
          var partitioner = System.Collections.Concurrent.Partitioner.Create(0, length);
          System.Threading.Tasks.Parallel.ForEach(
            partitioner,
            (t, s) =>
            {
              for (var i = t.Item1; i < t.Item2; i++)
              {
                // Cancellation is checked for every row, so a cancelled token surfaces from
                // Parallel.ForEach as an exception.
                token.ThrowIfCancellationRequested();
                res[i] = formula.Execute.Invoke(i, input);
              }
            });

          columnBase = new UncompressedColumn(res);
        }
        var columnData = columnBase;
        OptionModule.Iterate<string>(FuncConvert.FromAction<string>(w => warnings.Add(w)), Morph.Engine.Types.Warnings.getCalculateErrorsWarning(action, columnData, name));
        return new Tuple<ColumnBase, string[]>(columnData, warnings.ToArray());
      }
      // An empty input gets an empty constant column and no warnings, and the formula is never
      // built or checked.
      return new Tuple<ColumnBase, string[]>(ConstantColumn.empty, new string[0]);
    }
    internal static FSharpFunc<FSharpList<Morph.CSContracts.Actions.NameExpressionPair>, Morph.CSContracts.Actions.NameExpressionPair[]> sanitizePairs(FSharpList<Morph.CSContracts.Actions.NameExpressionPair> sanitizedPairs, FSharpList<string> sanitizedNames)
    {
      return FuncConvert.FromFunc<FSharpList<Morph.CSContracts.Actions.NameExpressionPair>, Morph.CSContracts.Actions.NameExpressionPair[]>(e =>
      {
        // The function walks the list recursively, sanitizing each name against the original names
        // plus all names already accepted. This keeps two new columns from receiving the same
        // name.
        if (e.TailOrNull is { } list2)
        {
          var single = e.HeadOrDefault;
          var name = Morph.CSContracts.Util.MorphUtil.SanitizeColumnName(single.Name, sanitizedNames);
          return CalculateColumn.sanitizePairs(FSharpList<Morph.CSContracts.Actions.NameExpressionPair>.Cons(new Morph.CSContracts.Actions.NameExpressionPair(name, single.Expression.Value, single.Expression.Type), sanitizedPairs), FSharpList<string>.Cons(name, sanitizedNames)).Invoke(list2);
        }
        // Pairs were consed in reverse order, so the list is reversed back to keep the user's
        // column order.
        return ListExt.toRevArray<Morph.CSContracts.Actions.NameExpressionPair>(sanitizedPairs);
      });
    }
    /// <summary>
    /// Inserts the new columns into the base-array right after the column at the given index
    /// </summary>
    /// <param name="news">the new columns to be merged into the base-array</param>
    /// <param name="fields">the base-array to add new columns</param>
    /// <param name="index">the insert position is after the column with this index</param>
    /// <param name="unit">func-form for occurs check</param>
    internal static Field[] insertAfter(Field[] news, Field[] fields, int index, Microsoft.FSharp.Core.Unit unit)
    {
      // Clamping lets an index of -1 insert before everything. An index at or past the end appends
      // after all existing fields.
      int start = Math.Max(index + 1, 0);
      Field[] after = new Field[Math.Max(fields.Length - start, 0)];
      /// shallow copy
      for (int i = 0; i < after.Length; i++)
        after[i] = fields[start + i];
      Field[] inserted = ArrayModule.Append<Field>(news, after);
      // end is capped at the last field, so the before slice never reads past the array.
      int end = index < fields.Length ? index : fields.Length - 1;
      Field[] before = new Field[Math.Max(end + 1, 0)];
      for (int i = 0; i < before.Length; i++)
        before[i] = fields[i];
      return ArrayModule.Append<Field>(before, inserted);
    }
    /// <summary>
    /// Calculates a new column based on incoming dataset and given 
    /// <see cref="Morph.CSContracts.Actions.AddColumnsAction" />
    /// </summary>
    /// <param name="action">The action that holds the given dataset and what needs to be calculated</param>
    /// <param name="context">Context for calcuation (can we calculate something in parallel and what is tolerance for errrors)</param>
    internal static Types.ActionResult addColumns(EvaluationContext context, Morph.CSContracts.Actions.AddColumnsAction action)
    {
      Dataset input = ((action).FirstInput).Dataset;
      var createColumn = FuncConvert.FromFunc<Morph.CSContracts.Actions.NameExpressionPair, Tuple<Field, string[]>>(pair =>
      {
        var calculated = CalculateColumn.calculate(action, pair.Name, pair.Expression, context, input);
        return new Tuple<Field, string[]>(action.NewField(pair.Name, calculated.Item1, null, null, null), calculated.Item2);
      });
      FSharpList<Morph.CSContracts.Actions.NameExpressionPair> columns = SeqModule.ToList<Morph.CSContracts.Actions.NameExpressionPair>(action.Columns);
      // Names are sanitized sequentially before the parallel map, because the uniqueness of each
      // name depends on the names that came before it.
      var fields = ArrayModule.Parallel.Map<Morph.CSContracts.Actions.NameExpressionPair, Tuple<Field, string[]>>(createColumn, CalculateColumn.sanitizePairs(FSharpList<Morph.CSContracts.Actions.NameExpressionPair>.Empty, input.FieldNames).Invoke(columns));
      var addedFields = ArrayModule.Map<Tuple<Field, string[]>, Field>(FuncConvert.FromFunc<Tuple<Field, string[]>, Field>(t => t.Item1), fields);
      var warnings = ArrayModule.Collect<Tuple<Field, string[]>, string>(FuncConvert.FromFunc<Tuple<Field, string[]>, string[]>(t => t.Item2), fields);
      string afterName = action.InsertPosition.AfterColumnName;
      Field[] result;
      switch (action.InsertPosition.Position)
      {
        case Morph.CSContracts.ColumnPosition.Rightmost:
          result = ArrayModule.Append<Field>(input.Fields, addedFields);
          break;
        case Morph.CSContracts.ColumnPosition.Leftmost:
          result = ArrayModule.Append<Field>(addedFields, input.Fields);
          break;
        case Morph.CSContracts.ColumnPosition.AfterColumn:
          // Matching the column name is exact and case-sensitive, and an unknown name fails the
          // whole action.
          int index = Array.FindIndex(input.Fields, x => string.Equals(x.Name, afterName));
          if (index < 0)
            throw new Exception(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("%s")).Invoke(afterName));
          result = CalculateColumn.insertAfter(addedFields, input.Fields, index, null);
          break;
        default:
          throw new Exception("never");
      }
      return new Morph.Engine.Types.ActionResult(result, warnings, new Morph.CSContracts.Errors.Warning[0], null);
    }
    internal static Types.ActionResult replaceColumns(EvaluationContext context, Morph.CSContracts.Actions.ReplaceColumnsAction action)
    {
      Tuple<Dataset, Field[], int> properties = action.Properties;
      var input = properties.Item1;
      var current = properties.Item2;
      var map = new FSharpRef<FSharpMap<string, Morph.CSContracts.TypifiedExpression>>(MapModule.OfSeq<string, Morph.CSContracts.TypifiedExpression>(SeqModule.Map<Morph.CSContracts.Actions.NameExpressionPair, Tuple<string, Morph.CSContracts.TypifiedExpression>>(FuncConvert.FromFunc<Morph.CSContracts.Actions.NameExpressionPair, Tuple<string, Morph.CSContracts.TypifiedExpression>>(pair => new Tuple<string, Morph.CSContracts.TypifiedExpression>(pair.Name, pair.Expression)), action.Columns)));
      var replacedFields = ArrayModule.Parallel.Map<Morph.FSContracts.Field, Tuple<Morph.FSContracts.Field, string[]>>(FuncConvert.FromFunc<Field, Tuple<Field, string[]>>(field =>
      {
        var expression = map.contents.TryFind(field.Name);
        if (expression == null)
          return new Tuple<Field, string[]>(field, new string[0]);
        var calculated = CalculateColumn.calculate(action, field.Name, expression.Value, context, input);
        return new Tuple<Field, string[]>(action.InvolvedField(field.Name, calculated.Item1, field.MetaColumn), calculated.Item2);
      }), current);
      // Every key that matches an existing column is removed. Whatever remains names a column that
      // does not exist.
      foreach (Field field in current)
        map.contents = map.contents.Remove(field.Name);
      if (map.contents.IsEmpty)
      {
        /// We successfully replace all columns
        var fields = ArrayModule.Map<Tuple<Morph.FSContracts.Field, string[]>, Morph.FSContracts.Field>(FuncConvert.FromFunc<Tuple<Field, string[]>, Field>(t => t.Item1), replacedFields);
        var warnings = ArrayModule.Collect<Tuple<Morph.FSContracts.Field, string[]>, string>(FuncConvert.FromFunc<Tuple<Field, string[]>, string[]>(t => t.Item2), replacedFields);
        return new Types.ActionResult(fields, warnings, new Morph.CSContracts.Errors.Warning[0], null);
      }
      // Only the first missing name is reported, even when several are missing.
      var head = SeqModule.Head<KeyValuePair<string, Morph.CSContracts.TypifiedExpression>>(map.contents);
      return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Types.ActionResult>, Types.ActionResult>(new PrintfFormat<FSharpFunc<string, Types.ActionResult>, Unit, string, Types.ActionResult>("%s")).Invoke(head.Key);
    }
  }
}
