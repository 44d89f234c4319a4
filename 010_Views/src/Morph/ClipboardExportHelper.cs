/*
 * Static helpers put grid contents, cell sets, text, bitmaps and custom-format data on the
 * clipboard through WinFormsUtil.CopyToClipboard, always passing 10, 10. Each copy failure goes to
 * ExceptionCallback when one is set and is then shown in an error dialog. The Can* predicates
 * check the grid's active cell and column selection for the matching Copy* method. The two async
 * copies ask for confirmation at 100000 or more values, set a wait cursor and busy indicator,
 * build the text on a worker thread with Task.Run and copy it after the await.
 */
using App;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Morph {
    /// <summary>
    /// Clipboard export helper.
    /// </summary>
    internal static class ClipboardExportHelper
    {
        /// <summary>
        /// Allow client to set a callback for exceptions.
        /// </summary>
        public static Action<Exception> ExceptionCallback { get; set; }

        public static void CopyToClipboard(string text)
        {
            try
            {
                WinFormsUtil.CopyToClipboard(
                  text, 10, 10);
            }
            catch (Exception ex)
            {
                ExceptionCallback?.Invoke(ex);
                MessageDialogs.ShowError(string.Format(
                  Localizer.Localize(ResourceStrings.Get(1471726163)),
                  ex.Message));
            }
        }

        /// <summary>
        /// Helpers method to copy from DataGrid.
        /// </summary>
        public static bool CanCopyActiveDataGridCell(GridControl dataGrid)
        {
            // Both indexes use -1 for none, so a cell is copyable only when a row and a column are
            // active.
            return (dataGrid.GetActiveRowIndex() > -1 && dataGrid.GetActiveColumnIndex() > -1);
        }

        public static void CopyActiveDataGridCell(GridControl dataGrid)
        {
            var value = dataGrid.GetActiveCellText();
            // A null cell text copies nothing; an empty string still reaches the clipboard.
            if (value != null) {
                ClipboardExportHelper.CopyToClipboard(value);
            }
        }

        public static void CopyActiveDataGridRow(GridControl dataGrid)
        {
            var values = dataGrid.GetActiveRowValues();
            // The active row's values are joined by one resource separator; DatasetToString
            // replaces that same string inside cell text.
            if (!CollectionUtil.IsListNullOrEmpty(values)) {
                CopyToClipboard(string.Join(ResourceStrings.Get(1471727579), values));
            }
        }

        public static bool CanCopyDataGridColumnValues(GridControl dataGrid)
        {
            // Needs at least one row and the active column inside the column selection;
            // CanCopyDataGridColumnHeaders drops the row check because headers exist with no rows.
            return dataGrid.HasColumnSelection() &&
              dataGrid.GetRowCount() > 0 &&
              dataGrid.GetActiveColumnIndex() > -1 &&
              dataGrid.GetSelectedColumnIndexes().Contains(dataGrid.GetActiveColumnIndex());
        }

        public static async void CopyDataGridColumnValues(
          IDataset ds,
          List<int> columnIndexes,
          Window owner)
        {
            // Nothing happens for a null dataset, one with no fields, or an empty index list.
            if (ds == null || ds.Fields.Length == 0 || CollectionUtil.IsListNullOrEmpty(columnIndexes)) {
                return;
            }

            // Counts cells, not rows: 20000 rows in 5 columns gives 100000 and triggers the
            // prompt; declining ends before the cursor is changed.
            var num = ds.Length * columnIndexes.Count;
            if (num >= 100000) {
                var message = Localizer.Localize(ResourceStrings.Get(1471727510));
                if (!MessageDialogs.ShowSystemConfirm(message, owner)) {
                    return;
                }
            }

            Mouse.OverrideCursor = Cursors.Wait;

            BusyIndicator.Show(
                Localizer.Localize(ResourceStrings.Get(1471726085)),
                null,
                owner,
                500
            );

            // As an async void method it gives callers nothing to await, so failures from building
            // or copying are caught here; both paths reset the cursor and hide the indicator.
            try
            {
                // The await resumes on the captured UI context, so BusyIndicator.Hide and the
                // clipboard call run on the UI thread.
                var str = await Task.Run(() => DatasetToString(ds, columnIndexes));
                BusyIndicator.Hide();
                if (!string.IsNullOrEmpty(str)) {
                    WinFormsUtil.CopyToClipboard(
                        str, 10, 10);
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                ExceptionCallback?.Invoke(ex);
                var message = string.Format(
                    Localizer.Localize(ResourceStrings.Get(1471726104)), ex.Message);
                MessageDialogs.ShowError(message, owner);
            }
        }

        public static bool CanCopyDataGridColumnHeaders(GridControl dataGrid)
        {
            return dataGrid.HasColumnSelection() &&
              dataGrid.GetActiveColumnIndex() > -1 &&
              dataGrid.GetSelectedColumnIndexes().Contains(dataGrid.GetActiveColumnIndex());
        }

        public static void CopyDataGridColumnHeaders(List<string> selectedColumnNames)
        {
            // Names are joined with the same separator DatasetToString puts between rows.
            if (!CollectionUtil.IsListNullOrEmpty(selectedColumnNames)) {
                CopyToClipboard(string.Join(ResourceStrings.Get(1471680717), selectedColumnNames));
            }
        }

        internal static string DatasetToString(IDataset ds, List<int> columnIndexes)
        {
            // Output is a header of field names followed by one entry per dataset row, each value
            // formatted with its column's MetaColumn format and separated by tabs, with none after
            // the last. Two columns and three rows give a header plus three rows, each of two
            // tab-separated values.
            StringBuilder sb = new StringBuilder();
            var num1 = 0;
            var num2 = 0;
            // Filled in the header loop in columnIndexes order, so metaColumnList[num1] matches
            // columnIndexes[num1] in the row loop.
            List<MetaColumn> metaColumnList = new List<MetaColumn>();
            for (var index = 0; index <= columnIndexes.Count - 1; ++index)
            {
                var columnIndex = columnIndexes[index];
                var metaColumn = ds.Fields[columnIndex].MetaColumn;
                sb.Append(ds.Fields[columnIndex].Name);
                if (index < columnIndexes.Count - 1) {
                    sb.Append('\t');
                }

                metaColumnList.Add(metaColumn);
            }

            while (num2 <= ds.Length - 1)
            {
                // A separator is added before a row only when the builder already holds text,
                // normally the header.
                if (sb.Length > 0) {
                    sb.Append(ResourceStrings.Get(1471680717));
                }

                num1 = 0;
                while (num1 <= columnIndexes.Count - 1)
                {
                    var columnIndex = columnIndexes[num1];
                    var cell = ContractsUtil.GetCell(ds, columnIndex, num2);
                    var cellText = ContractsUtil.GetCellText(cell, metaColumnList[num1].Format, null);

                    // Any occurrence of the row-value separator string inside a cell is swapped
                    // for another resource string before it is appended.
                    cellText = cellText.Replace(ResourceStrings.Get(1471727579), ResourceStrings.Get(1471727395));
                    sb.Append(cellText);
                    if (num1 < columnIndexes.Count - 1) {
                        sb.Append('\t');
                    }

                    ++num1;
                }
                ++num2;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins each cell's ToString with the row separator; null or empty input gives an empty
        /// string.
        /// </summary>
        public static string CellsToString(IEnumerable<Cell> cells)
        {
            if (CollectionUtil.IsEnumerableNullOrEmpty(cells)) {
                return string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var cell in cells) {
                if (stringBuilder.Length > 0) {
                    stringBuilder.Append(ResourceStrings.Get(1471680717));
                }
                stringBuilder.Append(cell.ToString());
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Copy a set of cells to clipboard.
        /// </summary>
        public static async void CopyCells(IEnumerable<Cell> cells)
        {
            if (CollectionUtil.IsEnumerableNullOrEmpty(cells)) {
                return;
            }

            // Count() walks the whole sequence, and CellsToString walks it again on the worker
            // thread; 100000 cells or more need confirmation, with no owner window.
            if (cells.Count() >= 100000) {
                var message = Localizer.Localize(ResourceStrings.Get(1471727510));
                if (!MessageDialogs.ShowSystemConfirm(message, null)) {
                    return;
                }
            }

            Mouse.OverrideCursor = Cursors.Wait;

            BusyIndicator.Show(
                Localizer.Localize(ResourceStrings.Get(1471726085)),
                null,
                null,
                500
            );

            try
            {
                var str = await Task.Run(() => CellsToString(cells));
                BusyIndicator.Hide();
                if (!string.IsNullOrEmpty(str)) {
                    WinFormsUtil.CopyToClipboard(
                        str, 10, 10);
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                ExceptionCallback?.Invoke(ex);
                var message = string.Format(
                    Localizer.Localize(ResourceStrings.Get(1471726104)), ex.Message);
                MessageDialogs.ShowError(message);
            }
        }

        /// <summary>
        /// Copy a bitmap to clipboard.
        /// </summary>
        public static void CopyBitmap(System.Drawing.Bitmap image)
        {
            // Failures are handled as in CopyToClipboard: callback first, then a localized error
            // dialog.
            try
            {
                WinFormsUtil.CopyToClipboard(
                    image, 10, 10);
            }
            catch (Exception ex)
            {
                ExceptionCallback?.Invoke(ex);
                MessageDialogs.ShowError(string.Format(
                    Localizer.Localize(ResourceStrings.Get(1471725959), ex.Message)));
            }
        }

        /// <summary>
        /// Copies data under the named clipboard format rather than as plain text.
        /// </summary>
        public static void Copy(string format, object data)
        {
            try
            {
                WinFormsUtil.CopyToClipboard(
                    format, data, 10, 10);
            }
            catch (Exception ex)
            {
                ExceptionCallback?.Invoke(ex);
                MessageDialogs.ShowError(string.Format(
                  Localizer.Localize(ResourceStrings.Get(1471726163), ex.Message)));
            }
        }
    }
}
