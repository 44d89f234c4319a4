/*
 * Maps, scans, slices and clones the cells of a Field, choosing a different path for each column
 * kind: constant, bit-packed compressed with a vocabulary, or plain uncompressed. Compressed
 * columns store one integer code per row, and code 0 stands for Cell.Nothing in the vocabulary.
 * Where possible, per-value work runs on the vocabulary instead of on every row. Parallel builders
 * use small FSharpFunc closures, several of which share an FSharpRef<bool> flag that is only ever
 * set to true and is read after the parallel call returns. Mappers that hold a CancellationToken
 * check it once per element.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Reflection;
using System.Threading;
using System.Linq;
using Microsoft.FSharp.Data.UnitSystems.SI.UnitNames;
using Morph.DataServices.Aux;
using Morph.FSContracts;
using static System.Text.RegularExpressions.Regex;
using System.Linq.Expressions;
using Microsoft.FSharp.Linq.RuntimeHelpers;
namespace Morph.DataServices {
/// <summary>
/// 
/// Contains various functions for transforming a <see cref="Field"/> such as mapping, slicing and vectorized transformations.
/// 
/// </summary>
[CompilationRepresentation(CompilationRepresentationFlags.ModuleSuffix)]
[CompilationMapping(SourceConstructFlags.Module)]
public static partial class FieldModule
{
  /// <summary>
  /// Builds an array of field.Length results in parallel, reading each row through
  /// field.Column.GetItem and checking the token before each row.
  /// </summary>
  [CompilationArgumentCounts(new int[] {
    1,
    1,
    1})]
  public static a[] mapToArray<a>(FSharpFunc<Cell, a> fn, System.Threading.CancellationToken token, Field field)
  {
    return ArrayModule.Parallel.Initialize<a>(field.Length, new CancellableCellMapper<a>(fn, token, field));
  }
  /// <summary>
  /// Same as mapToArray, but takes a System.Func for callers outside F#.
  /// </summary>
  [CompilationArgumentCounts(new int[] {
    1,
    1,
    1})]
  public static a[] mapToArrayFunc<a>(System.Func<Cell, a> fn, System.Threading.CancellationToken token, Field field)
  {
    return ArrayModule.Parallel.Initialize<a>(field.Length, new CancellableFuncCellMapper<a>(fn, token, field));
  }
  /// <summary>
  /// Fills an array of field.Length in parallel through IndexedCellMapper, which receives both the
  /// index-aware function and the field; no token is checked here.
  /// </summary>
  [CompilationArgumentCounts(new int[] {
    1,
    1})]
  public static a[] mapToArrayI<a>(FSharpFunc<int, FSharpFunc<Cell, a>> fn, Field field)
  {
    return ArrayModule.Parallel.Initialize<a>(field.Length, new IndexedCellMapper<a>(fn, field));
  }
  /// <summary>
  /// Runs sequentially in row order through the field indexer. For an empty field num is -1, so the
  /// do-while body never runs.
  /// </summary>
  [CompilationArgumentCounts(new int[] {
    1,
    1})]
  public static void iter(FSharpFunc<Cell, Unit> fn, Field field)
  {
    int num;
    int index1 = 0;
    num = field.Length - 1;
    if (num >= index1)
    {
      do
      {
        fn.Invoke(field[index1]);
        index1 = index1 + 1;
      }
      while (index1 != num + 1);
    }
  }
  /// <summary>
  /// Same as iter, but passes the row index and the cell to the curried function in one InvokeFast
  /// call.
  /// </summary>
  [CompilationArgumentCounts(new int[] {
    1,
    1})]
  public static void iteri(FSharpFunc<int, FSharpFunc<Cell, Unit>> fn, Field field)
  {
    int num;
    int index = 0;
    num = field.Length - 1;
    if (num >= index)
    {
      do
      {
        FSharpFunc<int, Cell>.InvokeFast<Unit>(fn, index, field[index]);
        index = index + 1;
      }
      while (index != num + 1);
    }
  }
  
  
  /// <summary>
  /// Decodes the code stored at row offset + startRow of a bit-packed vector, where each code takes
  /// BitWidth bits in a ulong[] array. For example, with BitWidth 5 and position 12, the bit offset
  /// is 60, the word is 0, the shift is 60 and 4 bits are left. The value straddles two words: the
  /// low 4 bits come from word 0 &gt;&gt; 60, and 1 bit comes from word 1 and is shifted left by 4.
  /// A result of 0 marks the slice as containing Nothing.
  /// </summary>
  internal static int ReadCompressedValue(
  int startRow,
  CompressedColumn column,
  FSharpRef<bool> hasNothing,
  int offset)
  {
    CompressedBitArray @vector = column.Vector;
    int index1;
    int index2;
    ulong[] array;
    int num1;
    int num2;
    ulong num3;
    ulong num4;
    int bitWidth;
    int num5 = offset + startRow;
    num3 = (ulong) ((long) num5);
    // Compares as unsigned, so a negative position turns into a huge value and also throws.
    if (num3 >= @vector.CountUL)
    {
      throw new IndexOutOfRangeException();
    }
    num4 = num3 * @vector.BitWidthUL;
    index1 = (int) (num4 & 63UL);
    index2 = (int) (num4 >> 6);
    array = @vector.Array;
    ulong mask = @vector.Mask;
    bitWidth = @vector.BitWidth;
    num1 = 64 - index1;
    ulong num6;
    // The straddling case needs no extra mask on the low part, because the right shift already
    // leaves only bitsLeftInWord significant bits.
    if (bitWidth > num1)
    {
      ulong num7 = array[index2] >> index1;
      ulong num8 = array[index2 + 1];
      ulong num9;
      int num10 = bitWidth - num1;
      num9 = num8 & (1UL << num10) - 1UL;
      num6 = num7 | num9 << num1;
    }
    else
      num6 = array[index2] >> index1 & mask;
    num2 = (int) num6;
    if (num2 == 0)
      hasNothing.contents = true;
    return num2;
  }
  
  /// <summary>
  /// Copies the inclusive row range startRow..endRow into a new column of the same kind, so length
  /// is endRow - startRow + 1. The caller must pass indices that are already in range.
  /// </summary>
  internal static Field SliceField(
  Field field,
  int startRow,
  int endRow,
  Unit unit)
  {
    ColumnBase column1 = field.Column;
    int length = endRow - startRow + 1;
    ColumnBase column2;
    if (column1 is UncompressedColumn)
    {
      UncompressedColumn uncompressedColumn = (UncompressedColumn) column1;
      Cell[] cellArray = ArrayModule.Create<Cell>(length, Cell.Nothing);
      Array.Copy(uncompressedColumn.Cells, startRow, cellArray, 0, length);
      column2 = new UncompressedColumn(cellArray);
    }
    else if (column1 is ConstantColumn)
    {
      ConstantColumn constantColumn = (ConstantColumn) column1;
      column2 = new ConstantColumn(length, constantColumn.Constant);
    }
    else if (column1 is CompressedColumn)
    {
      CompressedColumn compressedColumn = (CompressedColumn) column1;
      FSharpRef<bool> hasNothing = new FSharpRef<bool>(false);
      CompressedBitArray compressedBitArray;
      // The largest code the compressor must hold is the vocabulary's last index. The whole
      // vocabulary is kept, even entries that no row in the slice uses.
      int num = compressedColumn.Vocabulary.Length - 1;
      IntCompressor target = new IntCompressor(length, num);
      int peakCode = 0;
      int row = 0;
      int num1 = length - 1;
      if (num1 >= row)
      {
        do
        {
          // Collects the peak code and whether code 0 (Nothing) occurs, so that the new bit array
          // can be sized to the slice and its HasNothing flag set.
          int code = ReadCompressedValue(startRow, compressedColumn, hasNothing, row);
          target.Add(code);
          if (code > peakCode)
            peakCode = code;
          row = row + 1;
        }
        while (row != num1 + 1);
      }
      compressedBitArray = ColumnVector.compactBuilderAndConvertToBitArray(peakCode, target);
      column2 = new CompressedColumn(compressedColumn.Vocabulary, compressedBitArray, hasNothing.contents, false);
    }
    else
      column2 = Helper.systemfail<ColumnBase>(FormatStringSource.awh(-1288353789));
    ColumnBase column3 = column2;
    return new Field(field.Name, column3, field.MetaColumn);
  }
  /// <summary>
  /// Clamps the requested range to the field. For example, with length 10, trim(-3, 4) keeps rows
  /// 0..4, and trim(12, 20) gives first 12 &gt; last 9, so it returns a zero-length result.
  /// </summary>
  [CompilationArgumentCounts(new int[] {
    1,
    1,
    1})]
  public static Field trim(int startRow, int endRow, Field field)
  {
    int length1 = field.Length;
    
    // An empty field is returned as the same instance, not a copy.
    if (length1 == 0)
      return field;
    
    int first = Math.Max(startRow, 0);
    int last = Math.Min(endRow, length1 - 1);
    
    if (first > last || first >= length1 || last < 0)
      return createZeroLengthColumnFromField(field);
    else
      return SliceField(field, first, last, null);

  }

  /// <summary>
  /// Builds a new Field for each entry from its Name, Column and MetaColumn. A null array throws
  /// ArgumentNullException, and a null entry fails on the Name access.
  /// </summary>
  public static Field[] cloneMany(Field[] fields)
  {
    if (fields == null)
      throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
    Field[] fieldArray = new Field[fields.Length];
    int index = 0;
    for (; index < fieldArray.Length; ++index)
    {
      Field[] field1 = fieldArray;
      int num = index;
      Field field2 = fields[index];
      Field field3 = new Field(field2.Name, field2.Column, field2.MetaColumn);
      field1[num] = field3;
    }
    return fieldArray;
  }
  /// <summary>
  /// Creates codes in parallel and reports whether any code is 0 (Nothing).
  /// </summary>
  [CompilationArgumentCounts(new int[] {
    1,
    1})]
  public static System.Tuple<int[], bool> initVector(int length, FSharpFunc<int, int> fn)
  {
    FSharpRef<bool> hasNothing = new FSharpRef<bool>(false);
    // The flag is read only after Parallel.Initialize returns, because the tuple's arguments are
    // evaluated left to right. Workers may write true concurrently, which is harmless since no
    // worker ever writes false.
    return new System.Tuple<int[], bool>(ArrayModule.Parallel.Initialize<int>(length, new NothingFlaggingIntMapper(fn, hasNothing)), hasNothing.contents);
  }
  [CompilationArgumentCounts(new int[] {
    1,
    1})]
  public static System.Tuple<int[], bool> mapVector<a>(FSharpFunc<a, int> fn, a[] array)
  {
    FSharpRef<bool> hasNothing = new FSharpRef<bool>(false);
    // Same flagging as initVector, but maps an existing array instead of indices.
    return new System.Tuple<int[], bool>(ArrayModule.Parallel.Map<a, int>(new NothingFlaggingMapper<a>(fn, hasNothing), array), hasNothing.contents);
  }
  
  /// <summary>
  /// Keeps compressed columns and skips constant ones. Any other column kind fails inside
  /// CompressedColumnSelector.
  /// </summary>
  public static CompressedColumn[] selectCompressedColumns(Field[] fields)
  {
    return ArrayModule.Choose<Field, CompressedColumn>(CompressedColumnSelector.Instance, fields);
  }
  /// <summary>
  /// For an empty column, returns true without calling the predicate. A constant column needs only
  /// one call, since every row holds the same cell.
  /// </summary>
  [CompilationArgumentCounts(new int[] {
    1,
    1})]
  public static bool ForAll(Func<Cell, bool> predicate, Field field)
  {
    ColumnBase column = field.Column;

    if (column.Length == 0)
      return true;

    if (column is ConstantColumn)
    {
      ConstantColumn constantColumn = (ConstantColumn) column;
      return predicate.Invoke(constantColumn.Constant);
    }

    int num1;
    CompressedColumn compressedColumn = column as CompressedColumn;
    // With an exact vocabulary, each vocabulary entry is tested instead of each row. Index 0 is
    // skipped when no row is Nothing, so that the Nothing slot is not tested. The loop stops at
    // the first false.
    if (compressedColumn != null && compressedColumn.IsVocabularyExact)
    {
      bool flag = true;
      num1 = compressedColumn.HasNothing ? 0 : 1;
      while (num1 < compressedColumn.Vocabulary.Length && flag)
      {
        flag = predicate.Invoke(compressedColumn.Vocabulary[num1]);
        num1 = num1 + 1;
      }
      return flag;
    }

    bool flag2 = true;
    num1 = 0;
    // Fallback row scan for uncompressed columns and compressed columns with an inexact
    // vocabulary, stopping at the first false.
    while (num1 < column.Length && flag2)
    {
      flag2 = predicate.Invoke(column.GetItem(num1));
      num1 = num1 + 1;
    }
    return flag2;
  }
  /// <summary>
  /// Returns null (None) for an empty column or when nothing matches; otherwise it returns Some of
  /// the first cell found.
  /// </summary>
  [CompilationArgumentCounts(new int[] {
    1,
    1})]
  public static FSharpOption<Cell> TryFind(Func<Cell, bool> predicate, Field field)
  {
    ColumnBase column = field.Column;

    if (column.Length == 0)
      return null;

    if (column is ConstantColumn)
    {
      ConstantColumn constantColumn = (ConstantColumn) column;
      Cell constant = constantColumn.Constant;
      if (predicate.Invoke(constant))
        return FSharpOption<Cell>.Some(constant);
      return null;
    }

    int num1;
    FSharpOption<Cell> fsharpOption = null;
    Cell cell;
    CompressedColumn compressedColumn = column as CompressedColumn;
    // On this path the match found is the first in vocabulary order, which need not be the first
    // in row order.
    if (compressedColumn != null && compressedColumn.IsVocabularyExact)
    {
      num1 = compressedColumn.HasNothing ? 0 : 1;
      while (num1 < compressedColumn.Vocabulary.Length && fsharpOption == null)
      {
        cell = compressedColumn.Vocabulary[num1];
        if (predicate.Invoke(cell))
          fsharpOption = FSharpOption<Cell>.Some(cell);
        num1 = num1 + 1;
      }
      return fsharpOption;
    }

    num1 = 0;
    while (num1 < column.Length && fsharpOption == null)
    {
      cell = column.GetItem(num1);
      if (predicate.Invoke(cell))
        fsharpOption = FSharpOption<Cell>.Some(cell);
      num1 = num1 + 1;
    }
    return fsharpOption;
  }

  /// <summary>
  /// Maps a compressed column by mapping only its vocabulary, while keeping or rewriting the code
  /// vector so that each row still points at its mapped value. Slot 0 must remain Nothing
  /// afterwards.
  /// </summary>
  internal static ColumnBase MapCompressedColumn(CancellationToken token, bool deduplicateVocabulary, FSharpFunc<Cell, Cell> fn, CompressedColumn column, Unit unit)
  {
    Cell[] vocabulary;
    CompressedBitArray vector;
    bool needsDeduplication;
    bool hasNothing;
    if (column.HasNothing)
    {
      FSharpRef<bool> nonNothingMappedToNothing = new FSharpRef<bool>(false);
      Cell[] mappedVocabulary = ArrayModule.Parallel.Map<Cell, Cell>(new NothingPreservingMapper(token, fn, nonNothingMappedToNothing), column.Vocabulary);
      // If fn still maps Nothing to Nothing, the codes stay valid and the old vector is reused
      // unchanged.
      if (mappedVocabulary[0].Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
      {
        vocabulary = mappedVocabulary;
        vector = column.Vector;
        needsDeduplication = nonNothingMappedToNothing.contents;
        hasNothing = true;
      }
      else
      {
        // fn turned Nothing into a real value, so a fresh Nothing is put in front and every code
        // is shifted by one. For example, [Nothing, a, b] with Nothing mapped to x becomes
        // [Nothing, x, A, B]; code 0 becomes 1 and code 2 becomes 3. The largest code is then the
        // new length - 1.
        Cell[] cellArray2 = ArrayModule.Concat<Cell>(new Cell[][]
        {
          new Cell[] {Cell.Nothing},
          mappedVocabulary
        });
        CompressedBitArray sourceVector = column.Vector;
        int num1 = cellArray2.Length - 1;
        Aux.Utils.BatchCompressedIntReader batchCompressedIntReader = new Aux.Utils.BatchCompressedIntReader(sourceVector.Array, sourceVector.BitWidth, sourceVector.Length);
        int[] numArray = batchCompressedIntReader.Buffer;
        IntCompressor target = new IntCompressor(sourceVector.Length, num1);
        while (batchCompressedIntReader.CanRead())
        {
          int num2 = 0;
          // ReadBatch fills the shared Buffer and returns how many codes it holds, so only that
          // many entries are re-encoded.
          int num3 = batchCompressedIntReader.ReadBatch() - 1;
          if (num3 >= num2)
          {
            do
            {
              target.Add(numArray[num2] + 1);
              num2 = num2 + 1;
            }
            while (num2 != num3 + 1);
          }
        }
        CompressionResult compressionResult = target.FinishCompression(IntCompressorBase.TrimmingMode.ExactlyVocabulary);
        CompressedBitArray compressedBitArray2 = CompressedBitArray.create(compressionResult.Data, compressionResult.BitWidth, compressionResult.Count);
        vocabulary = cellArray2;
        vector = compressedBitArray2;
        needsDeduplication = nonNothingMappedToNothing.contents;
        // After the shift, no row has code 0, so the column contains Nothing only if some other
        // value was mapped to Nothing.
        hasNothing = nonNothingMappedToNothing.contents;
      }
    }
    else
    {
      FSharpRef<bool> nonNothingMappedToNothing = new FSharpRef<bool>(false);
      // No row uses slot 0 here, so the indexed mapper passes it through unchanged and maps only
      // the real entries.
      Cell[] mappedVocabulary = ArrayModule.Parallel.MapIndexed<Cell, Cell>(new IndexedNothingFlaggingMapper(token, fn, nonNothingMappedToNothing), column.Vocabulary);
      vocabulary = mappedVocabulary;
      vector = column.Vector;
      needsDeduplication = nonNothingMappedToNothing.contents;
      hasNothing = nonNothingMappedToNothing.contents;
    }
    // A value mapped to Nothing duplicates Nothing at a non-zero index, so deduplication is forced
    // even when the caller did not ask for it.
    if (deduplicateVocabulary || needsDeduplication)
      return CompressedColumn.DeduplicateVocabulary(vocabulary, vector, hasNothing, true);
    else
      return new CompressedColumn(vocabulary, vector, hasNothing, true);
  }

  /// <summary>
  /// Maps every cell of a field with fn, keeping the Field's identity through new Field(field,
  /// column). An empty column becomes ConstantColumn.empty without fn being called, and a constant
  /// column calls fn only once.
  /// </summary>
  [CompilationArgumentCounts(new int[] {
    1,
    1,
    1,
    1})]
  public static Field map(
  CancellationToken token,
  bool deduplicateVocabulary,
  FSharpFunc<Cell, Cell> fn,
  Field field)
  {
    CompressedColumn compressedColumn;
    ColumnBase column1 = field.Column;
    ColumnBase column2;
    if (column1.Length == 0)
      column2 = ConstantColumn.empty;
    else if (column1 is ConstantColumn)
    {
      ConstantColumn constantColumn = (ConstantColumn) column1;
      Cell target;
      target = fn.Invoke(constantColumn.Constant);
      column2 = new ConstantColumn(constantColumn.Length, target);
    }
    else if (column1 is CompressedColumn)
    {
      compressedColumn = (CompressedColumn) column1;
      if (compressedColumn.IsVocabularyExact)
      {
        column2 = MapCompressedColumn(token, deduplicateVocabulary, fn, compressedColumn, null);
      }
      else
      {
        Cell[] array;
        int length = compressedColumn.Vocabulary.Length;
        int num = compressedColumn.Vector.Length;
        // When distinct values are fewer than half the rows, for example 10 vocabulary entries
        // over 1000 rows, each entry is mapped on first use and then cached. Otherwise each row is
        // mapped directly. Both paths recompress the resulting cells.
        if (length < num / 2)
        {
          Cell[] cellArray = ArrayModule.ZeroCreate<Cell>(length);
          column2 = Compression.compressCells(token, ArrayModule.Parallel.Initialize<Cell>(compressedColumn.Length, new VocabularyCachingMapper(fn, compressedColumn, cellArray)));
        }
        else
        {
          array = ArrayModule.Parallel.Initialize<Cell>(compressedColumn.Length, new CompressedCellMapper(fn, compressedColumn));
          column2 = Compression.compressCells(token, array);
        }
      }
    }
    else if (column1 is UncompressedColumn)
    {
      UncompressedColumn uncompressedColumn = (UncompressedColumn) column1;
      // The uncompressed path does not check the token.
      column2 = new UncompressedColumn(ArrayModule.Parallel.Map<Cell, Cell>(fn, uncompressedColumn.Cells));
    }
    else
      column2 = Helper.systemfail<ColumnBase>(FormatStringSource.awh(-1288353789));
    ColumnBase column3 = column2;
    return new Field(field, column3);
  }

  /// <summary>
  /// Wraps an int producer and sets the shared flag whenever it yields code 0.
  /// </summary>
  [Serializable]
  internal sealed class NothingFlaggingIntMapper : FSharpFunc<int, int>
  {
    public FSharpFunc<int, int> fn;
    public FSharpRef<bool> hasNothing;

    internal NothingFlaggingIntMapper(FSharpFunc<int, int> fn, FSharpRef<bool> hasNothing)
    {
      this.fn = fn;
      this.hasNothing = hasNothing;
    }

    public override int Invoke(int index)
    {
      int code = fn.Invoke(index);
      if (code == 0)
        hasNothing.contents = true;
      return code;
    }
  }

  /// <summary>
  /// Per-row mapper for mapToArray; it checks cancellation before reading each cell.
  /// </summary>
  [Serializable]
  internal sealed class CancellableCellMapper<a> : FSharpFunc<int, a>
  {
    public FSharpFunc<Cell, a> fn;
    public CancellationToken token;
    public Field field;

    internal CancellableCellMapper(FSharpFunc<Cell, a> fn, CancellationToken token, Field field)
    {
      this.fn = fn;
      this.token = token;
      this.field = field;
    }

    public override a Invoke(int index)
    {
      token.ThrowIfCancellationRequested();
      return fn.Invoke(field.Column.GetItem(index));
    }
  }

  [Serializable]
  internal sealed class CancellableFuncCellMapper<a> : FSharpFunc<int, a>
  {
    public Func<Cell, a> fn;
    public CancellationToken token;
    public Field field;

    internal CancellableFuncCellMapper(Func<Cell, a> fn, CancellationToken token, Field field)
    {
      this.fn = fn;
      this.token = token;
      this.field = field;
    }

    public override a Invoke(int index)
    {
      token.ThrowIfCancellationRequested();
      return fn.Invoke(field.Column.GetItem(index));
    }
  }

  [Serializable]
  internal sealed partial class IndexedCellMapper<a> : FSharpFunc<int, a>
  {
    /// <summary>
    /// The index-aware function and the field are kept for each call made by mapToArrayI.
    /// </summary>
    public FSharpFunc<int, FSharpFunc<Cell, a>> fn;
    public Field field;

    internal IndexedCellMapper(FSharpFunc<int, FSharpFunc<Cell, a>> fn, Field field)
    {
      this.fn = fn;
      this.field = field;
    }
  }

  /// <summary>
  /// Wraps an element-to-code function and sets the shared flag whenever it yields code 0.
  /// </summary>
  [Serializable]
  internal sealed class NothingFlaggingMapper<a> : FSharpFunc<a, int>
  {
    public FSharpFunc<a, int> fn;
    public FSharpRef<bool> hasNothing;

    internal NothingFlaggingMapper(FSharpFunc<a, int> fn, FSharpRef<bool> hasNothing)
    {
      this.fn = fn;
      this.hasNothing = hasNothing;
    }

    public override int Invoke(a item)
    {
      int code = fn.Invoke(item);
      if (code == 0)
        hasNothing.contents = true;
      return code;
    }
  }

  /// <summary>
  /// Maps every vocabulary entry and records when a non-Nothing entry becomes Nothing. Nothing
  /// mapped to Nothing is not flagged.
  /// </summary>
  [Serializable]
  internal sealed class NothingPreservingMapper : FSharpFunc<Cell, Cell>
  {
    public CancellationToken token;
    public FSharpFunc<Cell, Cell> fn;
    public FSharpRef<bool> nonNothingMappedToNothing;

    internal NothingPreservingMapper(CancellationToken token, FSharpFunc<Cell, Cell> fn, FSharpRef<bool> nonNothingMappedToNothing)
    {
      this.token = token;
      this.fn = fn;
      this.nonNothingMappedToNothing = nonNothingMappedToNothing;
    }

    public override Cell Invoke(Cell cell)
    {
      token.ThrowIfCancellationRequested();
      Cell mapped = fn.Invoke(cell);
      if (mapped.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
      {
        if (!cell.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
          nonNothingMappedToNothing.contents = true;
      }
      return mapped;
    }
  }

  /// <summary>
  /// Leaves index 0 unmapped and flags any other entry that becomes Nothing. It is used only for
  /// columns without Nothing, where slot 0 is unused.
  /// </summary>
  [Serializable]
  internal sealed class IndexedNothingFlaggingMapper : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, Cell, Cell>
  {
    public CancellationToken token;
    public FSharpFunc<Cell, Cell> fn;
    public FSharpRef<bool> nonNothingMappedToNothing;

    internal IndexedNothingFlaggingMapper(CancellationToken token, FSharpFunc<Cell, Cell> fn, FSharpRef<bool> nonNothingMappedToNothing)
    {
      this.token = token;
      this.fn = fn;
      this.nonNothingMappedToNothing = nonNothingMappedToNothing;
    }

    public override Cell Invoke(int index, Cell cell)
    {
      token.ThrowIfCancellationRequested();
      if (index == 0)
        return cell;
      Cell mapped = fn.Invoke(cell);
      if (mapped.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
        nonNothingMappedToNothing.contents = true;
      return mapped;
    }
  }

  /// <summary>
  /// Decodes a row's code with the same bit arithmetic as ReadCompressedValue, then maps the
  /// vocabulary entry on first use. A null slot in the shared cache means the entry has not been
  /// mapped yet. Parallel workers can miss each other's writes, so fn may run more than once for
  /// the same entry.
  /// </summary>
  [Serializable]
  internal sealed class VocabularyCachingMapper : FSharpFunc<int, Cell>
  {
    public FSharpFunc<Cell, Cell> fn;
    public CompressedColumn compC;
    public Cell[] mappedVocabulary;

    internal VocabularyCachingMapper(FSharpFunc<Cell, Cell> fn, CompressedColumn compC, Cell[] mappedVocabulary)
    {
      this.fn = fn;
      this.compC = compC;
      this.mappedVocabulary = mappedVocabulary;
    }

    public override Cell Invoke(int row)
    {
      CompressedBitArray vector = compC.Vector;
      ulong position = (ulong) row;
      if (position >= vector.CountUL)
        throw new IndexOutOfRangeException();
      ulong bitOffset = position * vector.BitWidthUL;
      int shift = (int) (bitOffset & 63UL);
      int wordIndex = (int) (bitOffset >> 6);
      ulong[] words = vector.Array;
      ulong mask = vector.Mask;
      int bitWidth = vector.BitWidth;
      int bitsLeftInWord = 64 - shift;
      ulong raw;
      if (bitWidth > bitsLeftInWord)
      {
        ulong low = words[wordIndex] >> shift;
        ulong high = words[wordIndex + 1] & (1UL << (bitWidth - bitsLeftInWord)) - 1UL;
        raw = low | high << bitsLeftInWord;
      }
      else
        raw = words[wordIndex] >> shift & mask;
      int code = (int) raw;
      Cell cached = mappedVocabulary[code];
      if (object.ReferenceEquals(cached, null))
      {
        Cell mapped = fn.Invoke(compC.Vocabulary[code]);
        mappedVocabulary[code] = mapped;
        return mapped;
      }
      return cached;
    }
  }

  /// <summary>
  /// Maps each row independently through GetItem, with no caching and no token checks.
  /// </summary>
  [Serializable]
  internal sealed class CompressedCellMapper : FSharpFunc<int, Cell>
  {
    public FSharpFunc<Cell, Cell> fn;
    public CompressedColumn compC;

    internal CompressedCellMapper(FSharpFunc<Cell, Cell> fn, CompressedColumn compC)
    {
      this.fn = fn;
      this.compC = compC;
    }

    public override Cell Invoke(int row)
    {
      return fn.Invoke(compC.GetItem(row));
    }
  }

  /// <summary>
  /// A stateless singleton used with ArrayModule.Choose; it fails on any column that is neither
  /// compressed nor constant.
  /// </summary>
  [Serializable]
  internal sealed class CompressedColumnSelector : FSharpFunc<Field, FSharpOption<CompressedColumn>>
  {
    internal static readonly CompressedColumnSelector Instance = new CompressedColumnSelector();

    internal CompressedColumnSelector()
    {
    }

    public override FSharpOption<CompressedColumn> Invoke(Field field)
    {
      ColumnBase column = field.Column;
      if (column is CompressedColumn)
        return FSharpOption<CompressedColumn>.Some((CompressedColumn) column);
      if (column is ConstantColumn)
        return null;
      return Helper.systemfail<FSharpOption<CompressedColumn>>(FormatStringSource.awh(-1288353789));
    }
  }

}
}
