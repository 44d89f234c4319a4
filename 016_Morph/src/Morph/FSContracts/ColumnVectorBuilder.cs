/*
 * Builds IntCompressor instances that collect integers through Add. They can be sized from an
 * existing compressed column, filled from a generator function or a constant, or extended with
 * every row of a CompressedBitArray.
 */
using Exception = System.Exception;
using InvalidOperationException = System.InvalidOperationException;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using Morph.DataServices.Aux;

namespace Morph.FSContracts
{
  public static class ColumnVectorBuilder
  {
    public static IntCompressor createForColumn(CompressedColumn column)
    {
      // The second argument is the largest value allowed, so a vocabulary of 5 entries permits
      // indexes 0 to 4.
      return new IntCompressor(column.vector._length, column.vocabulary.Length - 1);
    }

    public static IntCompressor init(int maxInt, int count, FSharpFunc<int, int> fn)
    {
      var compressor = new IntCompressor(count, maxInt);
      for (int idx = 0; idx < count; idx++)
      {
        // The generator is called once per index, from 0 up to count - 1.
        compressor.Add(fn.Invoke(idx));
      }
      return compressor;
    }

    public static IntCompressor create(int count, int value)
    {
      // The constant is also used as the maximum because it is the only value ever added.
      var compressor = new IntCompressor(count, value);
      for (int idx = 0; idx < count; idx++)
      {
        compressor.Add(value);
      }
      return compressor;
    }

    public static void addVector(CompressedBitArray array, IntCompressor columnVectorBuilder)
    {
      for (int rowIdx = 0; rowIdx < array._length; rowIdx++)
      {
        // Rows are appended in index order after any values already present.
        columnVectorBuilder.Add((int)array._get(rowIdx));
      }
    }
  }
}
