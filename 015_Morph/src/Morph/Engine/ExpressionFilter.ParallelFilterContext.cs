using System;
using System.Threading.Tasks;
using Morph.FSContracts;

namespace Morph.Engine
{
  public static partial class ExpressionFilter
  {
    internal sealed partial class ParallelFilterContext
    {
      /// <summary>
      /// The body of the parallel pass of FilterCompressedColumn: evaluates the condition for each
      /// vocabulary entry of the half-open range and keeps its result in ValidRows; a result that is
      /// not boolean fails with the first row holding that entry.
      /// </summary>
      internal void FilterRange(Tuple<int, int> range, ParallelLoopState state)
      {
        for (int index = range.Item1; index < range.Item2; index++)
        {
          Token.ThrowIfCancellationRequested();
          Cell cell = Formula.Execute.Invoke(index, Dataset);
          ValidRows[index] = cell.IsBoolean ? ((Cell.Boolean)cell).Item : EvaluateVocabularyIndex(Column, index, cell, null);
        }
      }
    }
  }
}
