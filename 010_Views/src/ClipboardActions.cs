/*
 * Static handlers that copy parts of a grid to the clipboard, each paired with a check that
 * decides whether its command is available. The copy methods gather row or column indexes from the
 * grid's selection, turn them into text through GridExporter, and pass that text to
 * WinFormsUtil.CopyToClipboard. The multi-row path exports on a background task behind a blocking
 * dialog and a wait cursor, and asks the user first when the work is large. Each call catches its
 * own failures, clears the cursor override and shows a localized error that includes the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

internal static class ClipboardActions
{
    public static bool CanCopyItem(GridHostControl grid)
    {
        return grid.IsDirty();
    }

    public static void CopyItem(GridHostControl grid)
    {
        try
        {
            // A null result means there is no cell text, so nothing is copied.
            string text = GridExporter.GetCurrentCellText(grid);
            if (text != null)
            {
                WinFormsUtil.CopyToClipboard(text, 10, 10);
            }
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            ShowCopyError(grid, ex);
        }
    }

    public static bool CanCopySelection(GridHostControl grid)
    {
        return HasCurrentSelection(grid) && grid.GetRowCount() > 0;
    }

    /// <summary>
    /// Being async void, this cannot be awaited by callers. The availability check is repeated here
    /// so that a stale command cannot start a copy.
    /// </summary>
    public static async void CopySelection(GridHostControl grid, bool includeHeaders)
    {
        if (CanCopySelection(grid))
        {
            await CopyRowsAsync(grid, includeHeaders, grid.GetSelectedRows().ToList());
        }
    }

    public static async Task CopyRowsAsync(GridHostControl grid, bool includeHeaders, List<int> rowIndexes)
    {
        // A null or empty index list, or any index of -1, ends the copy with the clipboard
        // untouched.
        if (CollectionUtil.IsListNullOrEmpty(rowIndexes) || rowIndexes.Any(index => index == -1))
        {
            return;
        }

        // The cost is total rows times selected rows. For example, 500 rows with 200 selected
        // gives 100000, which reaches the limit and prompts the user; a No answer ends the copy.
        if (grid.GetRowCount() * rowIndexes.Count >= 100000 &&
            !MessageDialogs.ConfirmYesNo(Localizer.Localize(ResourceStrings.ResolveString(548538669)), grid))
        {
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The blocking dialog opens before the export starts and is closed after it finishes,
            // on both the success path and the error path.
            DialogLauncher.ShowBlockingDialog(Localizer.Localize(ResourceStrings.ResolveString(548569103)), null, Window.GetWindow(grid), 200);
            // The export runs on the thread pool. When this is called on the UI thread, the await
            // resumes there, so the dialog, clipboard and cursor are handled on that thread.
            string text = await Task.Run(() => GridExporter.ExportToText(grid, rowIndexes, includeHeaders));
            DialogLauncher.OnDialogClosed();
            // An empty export leaves the clipboard unchanged.
            if (!string.IsNullOrEmpty(text))
            {
                WinFormsUtil.CopyToClipboard(text, 10, 10);
            }
            Mouse.OverrideCursor = null;
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            DialogLauncher.OnDialogClosed();
            ShowCopyError(grid, ex);
        }
    }

    public static bool HasCurrentSelection(GridHostControl grid)
    {
        // True only when row selection is enabled, the footer row count is not negative, and that
        // count is one of the selected row indexes.
        return grid.CanSelectRows() && grid.GetFooterRowCount() > -1 && grid.GetSelectedRows().Contains(grid.GetFooterRowCount());
    }

    public static void CopySelectedRows(GridHostControl grid)
    {
        if (!HasCurrentSelection(grid))
        {
            return;
        }
        CopyRowList(grid, grid.GetSelectedRows().ToList());
    }

    public static void CopyRowList(GridHostControl grid, List<int> rowIndexes)
    {
        if (CollectionUtil.IsListNullOrEmpty(rowIndexes) || rowIndexes.Any(index => index == -1))
        {
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The copied text is what GridExporter.BuildHeaderRow produces for the given rows.
            WinFormsUtil.CopyToClipboard(GridExporter.BuildHeaderRow(grid, rowIndexes), 10, 10);
            Mouse.OverrideCursor = null;
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            ShowCopyError(grid, ex);
        }
    }

    public static bool CanCopyFocused(GridHostControl grid)
    {
        // When row headers are hidden, a non-negative header row count is enough. Otherwise
        // columns must be reorderable and the selected columns must include that count.
        return grid.GetHeaderRowCount() > -1 &&
            (!grid.GetShowRowHeaders() || grid.CanReorderColumns() && grid.GetSelectedColumns().Contains(grid.GetHeaderRowCount()));
    }

    public static bool CanCopyWithHeader(GridHostControl grid)
    {
        // This is the same test as CanCopyFocused, with the added condition that the grid is
        // read-only.
        return grid.GetIsReadOnly() && grid.GetHeaderRowCount() > -1 &&
            (!grid.GetShowRowHeaders() || grid.CanReorderColumns() && grid.GetSelectedColumns().Contains(grid.GetHeaderRowCount()));
    }

    public static void CopyFocused(GridHostControl grid)
    {
        if (!CanCopyFocused(grid))
        {
            return;
        }

        try
        {
            // Without row headers, the only index used is the header row count. With row headers,
            // every selected column is used.
            List<int> columns = !grid.GetShowRowHeaders()
                ? [grid.GetHeaderRowCount()]
                : grid.GetSelectedColumns().ToList();
            WinFormsUtil.CopyToClipboard(GridExporter.BuildDataRows(grid, columns), 10, 10);
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            ShowCopyError(grid, ex);
        }
    }

    public static void CopyRowNumbers(GridHostControl grid)
    {
        if (!CanCopyWithHeader(grid))
        {
            return;
        }

        // Selected column indexes are shifted to one-based numbers, so a selection of 0 and 2 is
        // copied as 1 and 3.
        List<int> numbers = grid.GetSelectedColumns().Select(index => index + 1).ToList();
        if (CollectionUtil.IsListNullOrEmpty(numbers))
        {
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            WinFormsUtil.CopyToClipboard(GridExporter.BuildIndexList(numbers), 10, 10);
            Mouse.OverrideCursor = null;
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            ShowCopyError(grid, ex);
        }
    }

    private static void ShowCopyError(GridHostControl grid, Exception ex)
    {
        // The exception message is inserted into the localized template as its first format
        // argument.
        MessageDialogs.ShowError(string.Format(Localizer.Localize(ResourceStrings.ResolveString(548571470)), ex.Message), (DependencyObject)grid);
    }
}
