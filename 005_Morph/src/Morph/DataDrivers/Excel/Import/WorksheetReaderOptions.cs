/*
 * Settings for reading a worksheet. ColumnIndexes is null when the struct is default-constructed.
 */
namespace Morph.DataDrivers.Excel.Import;

using Morph.CSContracts;

public struct WorksheetReaderOptions
{
    public FloatingPointConversionErrorOption FloatingPointConversionErrorOption;

    public int[] ColumnIndexes;
}
