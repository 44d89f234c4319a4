/*
 * Shifts one column of a dataset up or down by a number of rows, then either replaces that column
 * or appends the shifted copy as a new column. ShiftColumn reads the row count, shift amount and
 * field from the action. It handles a dataset with no rows, and it falls back to an all-empty
 * column when the shift reaches the row count. BuildShiftedColumn moves data in two ways: for
 * constant columns it writes vocabulary indices, and for compressed columns it copies a range of
 * the bit vector.
 */
using System;
using System.Diagnostics;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;
using IntCompressor = Morph.DataServices.Aux.IntCompressor;

#nullable disable
#pragma warning disable 109

[CompilationMapping(SourceConstructFlags.Module)]
internal static class ColumnShifter
{
  internal static ColumnBase BuildShiftedColumn(
    ShiftColumnAction parameters,
    int rowCount,
    int blockSize,
    Field inputField,
    Unit unitVar0)
  {
    // These are the rows that keep a value after the shift; the other blockSize rows become empty.
    // Shifting up reads from row blockSize into row 0, and shifting down reads from row 0 into row
    // blockSize.
    int movedCount = rowCount - blockSize;
    int sourceOffset;
    int targetOffset;
    if (parameters.UpDirection)
    {
      sourceOffset = blockSize;
      targetOffset = 0;
    }
    else
    {
      sourceOffset = 0;
      targetOffset = blockSize;
    }
    ColumnBase column = inputField.Column;
    if (column is ConstantColumn constantColumn)
    {
      Cell cell1 = constantColumn.Constant;
      Cell cell2 = Cell.Nothing;
      // An empty constant stays empty wherever it moves, so no index vector is needed.
      if (cell1.Equals(cell2, LanguagePrimitives.GenericEqualityComparer))
      {
        return ConstantColumn.createEmpty(rowCount);
      }
      Cell[] vocabulary = constantColumn.GetVocabulary();
      // The largest index is vocabulary.Length - 1. The loops write 0 for the first targetOffset
      // rows, 1 for the movedCount rows and 0 for the tail. For example, 5 rows shifted down by 2
      // give 0,0,1,1,1, and shifted up by 2 give 1,1,1,0,0.
      IntCompressor intCompressor = new IntCompressor(rowCount, vocabulary.Length - 1);
      int leadIndex = 0;
      int leadLast = targetOffset - 1;
      if (leadLast >= leadIndex)
      {
        do
        {
          intCompressor.Add(0);
          leadIndex += 1;
        }
        while (leadIndex != leadLast + 1);
      }
      int moveIndex = 0;
      int moveLast = movedCount - 1;
      if (moveLast >= moveIndex)
      {
        do
        {
          intCompressor.Add(1);
          moveIndex += 1;
        }
        while (moveIndex != moveLast + 1);
      }
      int tailIndex = 0;
      int tailLast = rowCount - targetOffset - movedCount - 1;
      if (tailLast >= tailIndex)
      {
        do
        {
          intCompressor.Add(0);
          tailIndex += 1;
        }
        while (tailIndex != tailLast + 1);
      }
      Cell[] data = vocabulary;
      CompressionResult compressionResult = ((IntCompressorBase) intCompressor).FinishCompression(IntCompressorBase.TrimmingMode.NoTrimming);
      return (ColumnBase) new CompressedColumn(data, CompressedBitArray.create(compressionResult.Data, compressionResult.BitWidth, compressionResult.Count), true, true);
    }
    // Only constant and compressed columns are handled here; any other kind ends in a system
    // failure.
    if (!(column is CompressedColumn cc))
      return Helper.systemfail<ColumnBase>(StringLookup.LookupString(-1667707438));
    CompressedBitArray compressedBitArray = ColumnVector.blit(false, cc.Vocabulary.Length - 1, cc.Vector, sourceOffset, rowCount, targetOffset, movedCount);
    return (ColumnBase) new CompressedColumn(cc.Vocabulary, compressedBitArray, true, false);
  }

  [CompilationArgumentCounts(new int[] {1, 1})]
  internal static Field[] ShiftColumn([In] Model model, [In] ShiftColumnAction parameters)
  {
    Tuple<Dataset, Field[], int> properties = parameters.Properties;
    int count = properties.Item3;
    Dataset dataset = properties.Item1;
    Field[] fields = properties.Item2;
    int intValue = parameters.RowCount.GetIntValue(model.Parameters, (MetaDataset) parameters.FirstInput).Value;
    bool flag = !parameters.CreateNewColumn;
    Field field = dataset.GetField(parameters.ColumnName);
    // With zero rows there is nothing to shift, so the field is only marked as involved, or an
    // empty new field is appended.
    if (count == 0)
    {
      if (flag)
      {
        parameters.InvolvedField(field);
        return fields;
      }
      Field newField = parameters.NewEmptyField(parameters.NewColumnName, 0);
      return DatasetModule.AppendField(newField, fields);
    }
    // A shift equal to or above the row count leaves nothing to move. For example, shifting 5 rows
    // by 7 gives an all-empty column.
    ColumnBase c = intValue < count ? ColumnShifter.BuildShiftedColumn(parameters, count, intValue, field, (Unit) null) : (ColumnBase) ConstantColumn.createEmpty(count);
    if (flag)
    {
      Field field1 = parameters.InvolvedField(field.Name, c, field.MetaColumn);
      return DatasetModule.ReplaceField(field1, fields);
    }
    Field field2 = parameters.NewField(parameters.NewColumnName, c, (string) null, new int?(), new ColumnFormat?());
    return DatasetModule.AppendField(field2, fields);
  }
}
