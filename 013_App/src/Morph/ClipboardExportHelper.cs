/*
 * Turns dataset columns, grid cells, rows, headers, arbitrary cell sequences, bitmaps and
 * format-tagged objects into clipboard payloads, and hands each one to
 * WinFormsUtil.CopyToClipboard. Single cells, rows and headers are copied at once. The
 * column-value and cell-list paths first ask for confirmation at 100000 cells, then show a wait
 * cursor and a footprint window, and build the text on a thread-pool task before writing it. Each
 * clipboard write catches its exception, passes it to the shared ExceptionCallback when one is
 * set, and logs a localized message. The Can methods check the active cell and the selection that
 * the matching Copy methods rely on.
 */
namespace Morph
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;

    /// <summary>
    /// Dataset data may be copied to the clipboard, as text or tab-separated cell values or images.
    /// 
    /// Cell data may also be copied to the clipboard, one cell per line.
    /// </summary>
    internal static class ClipboardExportHelper
    {
        /// <summary>
        /// Static and shared by every method, so a single assignment affects all callers; when it
        /// is null, failures are only logged.
        /// </summary>
        public static Action<Exception> ExceptionCallback { get; set; }

        #region Clipboard

        /// <summary>
        /// Failures are reported through the callback and the log instead of being thrown, so
        /// callers need no try block.
        /// </summary>
        public static void CopyToClipboard(string text)
        {
            try
            {
                WinFormsUtil.CopyToClipboard(text, 10, 10);
            }
            catch (Exception e)
            {
                ExceptionCallback?.Invoke(e);
                UiUtil.SearchDockLogger(string.Format(Localizer.Localize("Clipboard Export (ctl0041)\r\n{0}"), e.Message));
            }
        }

        #endregion

        #region Active Cell

        /// <summary>
        /// Answers can copy active data grid cell.
        /// </summary>
        /// <param name="dataGrid">The data grid.</param>
        /// <returns>System.Boolean.</returns>
        public static bool CanCopyActiveDataGridCell(IDataGrid dataGrid)
        {
            // Both indexes use -1 to mean no active cell, so any non-negative pair passes, for
            // example row 0 and column 3.
            return dataGrid.ActiveCellRow > -1 && dataGrid.ActiveCellColumn > -1;
        }

        /// <summary>
        /// Copies the active data grid cell.
        /// </summary>
        /// <param name="dataGrid">The data grid.</param>
        public static void CopyActiveDataGridCell(IDataGrid dataGrid)
        {
            string? text = dataGrid.CopyActiveCellToString();
            // A null result means there is nothing to copy, and the clipboard is left untouched.
            if (text != null)
            {
                CopyToClipboard(text);
            }
        }

        #endregion

        #region Active Row

        /// <summary>
        /// Copies the active data grid row.
        /// </summary>
        /// <param name="dataGrid">The data grid.</param>
        public static void CopyActiveDataGridRow(IDataGrid dataGrid)
        {
            string[]? row = dataGrid.CopyActiveRowToStrings();
            // A null or empty row skips the copy; otherwise the cells become a single tab-joined
            // line, so {"a","b"} becomes "a\tb".
            if (!CollectionUtil.IsListNullOrEmpty(row))
            {
                CopyToClipboard(string.Join("\t", row));
            }
        }

        #endregion

        #region DataGrid Selected Column

        public static bool CanCopyDataGridColumnValues(IDataGrid dataGrid)
        {
            // Needs lightweight data, at least one visible row, and an active column that is among
            // the selected columns.
            return dataGrid.HasLightweightData && dataGrid.MaxVisibleRows > 0 && dataGrid.ActiveCellColumn > -1 && dataGrid.GetSelectColumns().Contains(dataGrid.ActiveCellColumn);
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it. The text comes from the
        /// dataset's full rows, not from the grid's visible rows.
        /// </summary>
        public static async void CopyDataGridColumnValues(IDataset? ds, List<int> columnIndexes, Window? owner)
        {
            if (ds == null || ds.Fields.Length == 0  ||  CollectionUtil.IsListNullOrEmpty(columnIndexes)) return;
            // The threshold counts every row times every requested column, so 20000 rows by 5
            // columns equals 100000 and brings up the prompt. Declining returns before the cursor
            // changes.
            if ((ds.Length * columnIndexes.Count) >= 100000)
            {
                bool ok = UiUtil.Prompt(Localizer.Localize("Are you sure you want to copy this large number of cells to the clipboard?"), owner);
                if (!ok) return;
            }

            // The cursor and footprint are set before the try block, and both the success path and
            // the catch path reset them.
            Mouse.OverrideCursor = Cursors.Wait;
            FootprintInfoWindow.ShowFootprint(Localizer.Localize("Copying to clipboard..."),  null, owner, 500);
            try
            {
                // The string is built off the UI thread, and the await resumes on the calling
                // context before the clipboard is written.
                string ret = await Task.Run(() => DatasetToString(ds, columnIndexes));
                FootprintInfoWindow.CloseCurrentFootprintWindow();

                if (!string.IsNullOrEmpty(ret))
                {
                    // This calls WinFormsUtil directly instead of CopyToClipboard, so a failure
                    // here is logged under this method's catch with code ctl0043.
                    WinFormsUtil.CopyToClipboard(ret, 10, 10);
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                FootprintInfoWindow.CloseCurrentFootprintWindow();
                ExceptionCallback?.Invoke(e);
                UiUtil.SearchDockLogger(string.Format(Localizer.Localize("Clipboard Export (ctl0043)\r\n{0}"), e.Message), owner);
            }
        }



        #endregion

        #region DataGrid Column Headers

        public static bool CanCopyDataGridColumnHeaders(IDataGrid dataGrid)
        {
            // Same as the column-values check but with no visible-row requirement, because headers
            // exist even when there are no rows.
            return dataGrid.HasLightweightData && dataGrid.ActiveCellColumn > -1 && dataGrid.GetSelectColumns().Contains(dataGrid.ActiveCellColumn);
        }

        public static void CopyDataGridColumnHeaders(List<string> selectedColumnNames)
        {
            if (!CollectionUtil.IsListNullOrEmpty(selectedColumnNames))
            {
                // Writes one selected header name per CRLF-separated line.
                CopyToClipboard(string.Join("\r\n", selectedColumnNames));
            }
        }

        #endregion

        #region Dataset

        /// <summary>
        /// Builds a tab-separated table: a header line of field names in columnIndexes order, then
        /// one CRLF-separated line per dataset row. For example, indexes [2,0] over fields A,B,C
        /// with two rows give "C\tA\r\nc0\ta0\r\nc1\ta1". A repeated index repeats its column.
        /// </summary>
        internal static string DatasetToString(IDataset ds, List<int> columnIndexes)
        {
            StringBuilder sb = new StringBuilder();

            // Each MetaColumn is stored at the same position as its index, so the row loop can
            // find a column's Format by loop position.
            List<MetaColumn> ourMetaColumns = new List<MetaColumn>();

            for (int currentColumn = 0; currentColumn <= (columnIndexes.Count - 1); currentColumn++)
            {
                int columnIndex = columnIndexes[currentColumn];
                MetaColumn meta = ds.Fields[columnIndex].MetaColumn;

                sb.Append(ds.Fields[columnIndex].Name);

                // Tabs go only between columns, so no line ends with a trailing tab.
                if (currentColumn < (columnIndexes.Count - 1))
                {
                    sb.Append('\t');
                }

                ourMetaColumns.Add(meta);
            }

            for (int currentRow = 0; currentRow <= (ds.Length - 1); currentRow++)
            {
                // A CRLF is written only after some text already exists, which keeps the output
                // from starting with a blank line.
                if (sb.Length > 0)
                {
                    sb.Append("\r\n");
                }

                string value;

                for (int  currentColumn = 0; currentColumn <= (columnIndexes.Count - 1); currentColumn++)
                {
                    int columnIndex = columnIndexes[currentColumn];
                    Cell cell = ContractsUtil.GetCell(ds, columnIndex, currentRow);

                    // Each value is formatted with its column's Format and a null culture.
                    value = ContractsUtil.GetCellText(cell, ourMetaColumns[currentColumn].Format, (CultureInfo)null);

                    // Embedded tabs become three spaces so that one value cannot split into two
                    // pasted columns.
                    value = value.Replace("\t", "   ");

                    sb.Append(value);

                    if (currentColumn < (columnIndexes.Count - 1))
                    {
                        sb.Append('\t');
                    }
                }
            }

            return sb.ToString();
        }


        #endregion

        #region Static Selected Cells

        /// <summary>
        /// Puts one Cell.ToString per CRLF-separated line; a null or empty sequence gives an empty
        /// string.
        /// </summary>
        public static string CellsToString(IEnumerable<Cell> cells)
        {
            if (CollectionUtil.IsEnumerableNullOrEmpty(cells))
            {
                return String.Empty;
            }

            StringBuilder sb = new StringBuilder();

            foreach (Cell cell in cells)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\r\n");
                }

                sb.Append(cell.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Works like the column-value copy, but both the prompt and the footprint get a null
        /// owner. The sequence is enumerated by Count() here and again by CellsToString on the
        /// worker thread.
        /// </summary>
        public static async void CopyCells(IEnumerable<Cell> cells)
        {
            if (CollectionUtil.IsEnumerableNullOrEmpty(cells))
            {
                return;
            }

            if (cells.Count() >= 100000)
            {
                bool ok = UiUtil.Prompt(Localizer.Localize("Are you sure you want to copy this large number of cells to the clipboard?"), null);
                if (!ok)
                {
                    return;
                }
            }

            Mouse.OverrideCursor = Cursors.Wait;
            FootprintInfoWindow.ShowFootprint(Localizer.Localize("Copying to clipboard..."), null, null, 500);
            try
            {
                string result = await Task.Run(() => CellsToString(cells));
                FootprintInfoWindow.CloseCurrentFootprintWindow();

                if (!string.IsNullOrEmpty(result))
                {
                    WinFormsUtil.CopyToClipboard(result, 10, 10);
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                FootprintInfoWindow.CloseCurrentFootprintWindow();
                ExceptionCallback?.Invoke(e);
                UiUtil.SearchDockLogger(string.Format(Localizer.Localize("Clipboard Export (ctl0043)\r\n{0}"), e.Message));
            }
        }

        #endregion

        /// <summary>
        /// The bitmap goes straight to the clipboard, and a failure is logged under code ctl0045.
        /// </summary>
        public static void CopyBitmap(Bitmap image)
        {
            try
            {
                WinFormsUtil.CopyToClipboard(image, 10, 10);
            }
            catch (Exception e)
            {
                ExceptionCallback?.Invoke(e);
                UiUtil.SearchDockLogger(string.Format(Localizer.Localize("Clipboard Export (ctl0045)\r\n{0}"), e.Message));
            }
        }
        /// <summary>
        /// Copies the specified format.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="data"></param>
        public static void Copy(string format, object data)
        {
            try
            {
                // Stores the data under the given clipboard format name, and a failure is logged
                // under code ctl0041.
                WinFormsUtil.CopyToClipboard(format, data, 10, 10);
            }
            catch (Exception e)
            {
                ExceptionCallback?.Invoke(e);
                UiUtil.SearchDockLogger(string.Format(Localizer.Localize("Clipboard Export (ctl0041)\r\n{0}"), e.Message));
            }
        }
    }
}
