using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Morph.CSContracts.Util;
using Morph.Engine;
using Views;

/// <summary>
/// Exports grid contents as delimited text.
/// </summary>
internal static class GridExporter
{
    /// <summary>
    /// Determines whether the column and row indexes are within the grid.
    /// </summary>
    /// <param name="matrix">The grid.</param>
    /// <param name="colIndex">Index of the col.</param>
    /// <param name="rowIndex">Index of the row.</param>
    /// <returns>
    /// 	<c>true</c> if both indexes are valid; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsValidCell(GridHostControl matrix, int colIndex, int rowIndex)
    {
        // The column list is checked before the column bounds are read. The row range is 0 to
        // GetRowCount() - 1 inclusive, so an empty grid gives false.
        return NumberUtil.IsBetween<int>(rowIndex, 0, matrix.GetRowCount() - 1, true, true) && !CollectionUtil.IsListNullOrEmpty((IList)matrix.Columns) && NumberUtil.IsBetween<int>(colIndex, 0, matrix.Columns.Count - 1, true, true);
    }

    /// <summary>
    /// Gets the text of the cell in the grid
    /// </summary>
    /// <param name="matrix">The grid.</param>
    /// <param name="colIndex">Index of the col.</param>
    /// <param name="rowIndex">Index of the row.</param>
    /// <returns>
    /// A string value represent a snapshot of the cell value
    /// </returns>
    public static string GetCellText(GridHostControl matrix, int colIndex, int rowIndex)
    {
        if (matrix.GetCellStyleProvider() != null)
        {
            // If the cell is out of range or no style provider is set, the result is null.
            return IsValidCell(matrix, colIndex, rowIndex) ? matrix.GetCellStyleProvider().Invoke(colIndex, rowIndex).Item1 : null;
        }
       
        return null;  
    }


    /// <summary>
    /// Gets the text of the current cell in the grid
    /// </summary>
    /// <param name="matrix">The grid.</param>        
    /// <returns>
    /// A string value represent a snapshot of the cell value
    /// </returns>
    public static string GetCurrentCellText(GridHostControl matrix)
    {
        // The footer row count is passed as the column index and the header row count as the row
        // index.
        return GetCellText(matrix, matrix.GetFooterRowCount(), matrix.GetHeaderRowCount());
    }

    /// <summary>
    /// Copies the values from the specified columns into a string separated by tabs.
    /// </summary>
    /// <param name="matrix">The grid.</param>
    /// <param name="columnIndexes">The column indexes.</param>
    /// <param name="includeHeader">if set to <c>true</c> [include header].</param>
    /// <returns>A string with values separated by tabs.</returns>
    public static string ExportToText(GridHostControl matrix, List<int> columnIndexes, bool includeHeader)
    {
        StringBuilder sb = new StringBuilder(); 
        if (includeHeader)
        {
             CopyHeader(sb, matrix, columnIndexes, "\t");
        }
   
        CopyRows(sb, matrix, columnIndexes);
        return sb.ToString();
    }

    /// <summary>
    /// Builds the header row of the specified columns.
    /// </summary>
    /// <param name="matrix">The grid.</param>
    /// <param name="columnIndexes">The column indexes.</param>
    public static string BuildHeaderRow(GridHostControl matrix, List<int> columnIndexes)
    {
        StringBuilder sb = new StringBuilder();
        CopyHeader(sb, matrix, columnIndexes, "\t");
        return sb.ToString();
    }

    /// <summary>
    /// Copies the selected rows.
    /// </summary>
    /// <param name="matrix">The grid.</param>
    /// <param name="rowIndexes">The row indexes.</param>
    public static string BuildDataRows(GridHostControl matrix, List<int> rowIndexes)
    {
        StringBuilder sb = new StringBuilder();
        CopySelectedRows(sb, matrix, rowIndexes);
        return sb.ToString();
    }

    /// <summary>
    /// Joins the indexes into a string.
    /// </summary>
    /// <param name="rowIndexes">The row indexes.</param>
    public static string BuildIndexList(List<int> rowIndexes)
    {
        StringBuilder sb = new StringBuilder();
        CopyAllRows(sb, rowIndexes, "\t");
        return sb.ToString();
    }        

    /// <summary>
    /// Copies the header names of the specified columns.
    /// </summary>
    /// <param name="sb">The sb.</param>
    /// <param name="matrix">The grid.</param>
    /// <param name="columnIndexes">The column indexes.</param>
    /// <param name="delimiter">The delimiter.</param>
    private static void CopyHeader(StringBuilder sb, GridHostControl matrix, List<int> columnIndexes, string delimiter)
    {
        for (int n = 0; n <= columnIndexes.Count - 1; n++)
        {
            int colIdx = columnIndexes[n];
            
                // The header loop does not check the indexes, so an index outside Columns throws.
                sb.Append(matrix.Columns[colIdx].Name);
                if (n < columnIndexes.Count - 1)
                {
                    sb.Append(delimiter);
                }
            

        }
    }


    /// <summary>
    /// Copies the data into a StringBuilder from the specified columns.
    /// </summary>
    /// <param name="sb">The sb.</param>
    /// <param name="matrix">The grid.</param>
    /// <param name="columnIndexes">The column indexes.</param>
    private static void CopyRows(StringBuilder sb, GridHostControl matrix, List<int> columnIndexes)
    {
        for (int row = 0; row <= matrix.GetRowCount() - 1; row++)
        {

            // A newline is only added when the builder already holds text, so a header row is
            // followed by a line break and there is no trailing newline.
            if (sb.Length > 0) sb.Append(Environment.NewLine);

            for (int n = 0; n <= columnIndexes.Count - 1; n++)
            {

                int colIdx = columnIndexes[n];
                string value = GetCellText(matrix, colIdx, row);
                // Line breaks inside a cell become spaces so each grid row stays one line of text.
                value = (value ?? string.Empty).Replace(Environment.NewLine, " ");
                sb.Append(value);

                if (n < columnIndexes.Count - 1)
                {
                    // The tab is written as the character 0x09, the same separator the header gets
                    // as "\t".
                    sb.Append((char)0x09);
                }
            }
        }
    }

    /// <summary>
    /// Copies the data into a StringBuilder from the specified rows.
    /// </summary>
    /// <param name="sb">The sb.</param>
    /// <param name="matrix">The grid.</param>
    /// <param name="rowIndexes">The row indexes.</param>
    private static void CopySelectedRows(StringBuilder sb, GridHostControl matrix, List<int> rowIndexes)
    {
        for (int n = 0; n <= rowIndexes.Count - 1; n++)
        {
            if (sb.Length > 0) sb.Append(Environment.NewLine);

            int rowIdx = rowIndexes[n];

            for (int colIdx = 0; colIdx <= matrix.Columns.Count-1; colIdx++)
            {

                string value = GetCellText(matrix, colIdx, rowIdx);
                // This calls Replace on the result of GetCellText; a cell that gives null is
                // written as empty text.
                value = (value ?? string.Empty).Replace(Environment.NewLine, " ");
                sb.Append(value);

                if (colIdx < matrix.Columns.Count - 1)
                {
                    sb.Append((char)0x09);
                }
            }
        }
    }

    /// <summary>
    /// Copies all indexes.
    /// </summary>
    /// <param name="sb">The sb.</param>
    /// <param name="indexes">The indexes.</param>
    /// <param name="delimiter">The delimiter.</param>
    private static void CopyAllRows(StringBuilder sb, List<int> indexes, string delimiter)
    {
        // Indexes are written in list order, separated by the delimiter, with no delimiter after
        // the last one.
        for (int n = 0; n <= indexes.Count - 1; n++)
        {
            sb.Append(indexes[n]);
            if (n < indexes.Count - 1)
            {
                sb.Append(delimiter);
            }
        }
    }        
}
