using System;

using Morph.CSContracts.Util;
using Morph.FSContracts;

/// <summary>
/// Class for metadata
/// </summary>
/// <remarks>
/// Class initializer.
/// </remarks>
/// <param name="table"> Dataset.</param>
/// <param name="dateFormatId"> DateFormatId.</param>
/// <param name="datetimeFormatId">DateTimeFormatId.</param>
internal sealed class ColumnIndexMap(ColumnMetaCollection table, int dateFormatId, int datetimeFormatId)
{
    /// <summary>
    /// Column indexes come from the table widths, one entry per column.
    /// </summary>
    private int[] columnIndexes=table.GetWidths();
    /// <summary>
    /// Column formats IDs
    /// </summary>
    private int[] formatIndexes=Array.ConvertAll(table.GetFormats(),format =>
        {if(ContractsUtil.IsDateWithoutTimeColumnFormat(format))
                return dateFormatId;
            // Date-only formats map to dateFormatId and date-with-time formats to
            // datetimeFormatId; every other column gets -1. With IDs 5 and 6, the formats date,
            // text, datetime give [5, -1, 6].
            if(ContractsUtil.IsDateWithTimeColumnFormat(format))return datetimeFormatId;return -1;});
    /// <summary>
    /// Returns columns count
    /// </summary>
    /// <returns>Columns count</returns>
    public int Count()
    {return
            columnIndexes.Length;}
        /// <summary>
        /// Returns the internal array, so changes by a caller affect this map.
        /// </summary>
        public int[] ColumnIndexes()
        {return columnIndexes;}
    /// <summary>
    /// Returns the date format ID of each column, or -1 for columns without dates.
    /// </summary>
    /// <returns>Array with date format IDs</returns>
        public int[] FormatIndexes()
        {return formatIndexes;}}
