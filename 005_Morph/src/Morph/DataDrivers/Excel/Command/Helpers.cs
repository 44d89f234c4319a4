using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Common.Model;
using Morph.DataDrivers.Excel.Import;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.DataServices;
using ExcelInterop = Microsoft.Office.Interop.Excel;

namespace Morph.DataDrivers.Excel.Command;

public static partial class Helpers
{
    public static List<IWorkbookEntry> GetWorkbookEntriesFromDriver(
        string fileName,
        ExcelCommandListSheetsRangesMode mode,
        bool showHiddenEntries,
        CancellationToken cancellationToken
    )
    {
        using ExcelImportDriver excelDriver = ExcelImportDriverFactory.OpenFile(fileName, cancellationToken);
        IEnumerable<IWorkbookEntry> entries = excelDriver.GetWorkbookEntries(mode, cancellationToken);
        // When hidden entries are not wanted they are filtered here, after the driver has returned
        // them all.
        return showHiddenEntries ? entries.ToList() : entries.Where(a => !a.IsHidden).ToList();
    }

    [SupportedOSPlatform("windows")]
    public static List<IWorkbookEntry> GetWorkbookEntriesFromCom(
        string fileName,
        ExcelCommandListSheetsRangesMode mode,
        bool showNonDataSheets,
        bool showHiddenEntries,
        CancellationToken cancellationToken
    )
    {
        var result = new List<IWorkbookEntry>();
        OpenWorkbookAndRun(
            fileName,
            false,
            cancellationToken,
            (_, workbook, worksheets) =>
            {
                // Sheets and named ranges are appended to one list, so in All mode every sheet
                // comes before every named range.
                if (mode == ExcelCommandListSheetsRangesMode.Sheets || mode == ExcelCommandListSheetsRangesMode.SheetsAndNamedRanges)
                {
                    // Obtaining sheets
                    ExcelInterop.Sheets sheets = showNonDataSheets ? workbook.Sheets : workbook.Worksheets;
                    try
                    {
                        for (int i = 1; i <= sheets.Count; i++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // The collection holds chart sheets as well as worksheets when
                            // non-data sheets are requested, so the item is read through dynamic
                            // late binding rather than cast to Worksheet.
                            dynamic sheet = sheets[i];
                            // Only -1 (xlSheetVisible) counts as visible, so both hidden and very
                            // hidden sheets are reported as hidden.
                            var sheetState = sheet.Visible == -1 ? SheetState.Visible : SheetState.Hidden;
                            if (sheetState == SheetState.Visible || showHiddenEntries)
                            {
                                result.Add(new WorksheetEntry(sheet.Name, i, sheetState));
                            }

                            // A matched sheet is released here as well; its name and index have
                            // already been copied into the entry.
                            ReleaseComObject(ref sheet);
                        }
                    }
                    finally
                    {
                        ReleaseComObject(ref sheets);
                    }
                }

                if (mode == ExcelCommandListSheetsRangesMode.NamedRanges || mode == ExcelCommandListSheetsRangesMode.SheetsAndNamedRanges)
                {
                    // Obtaining named ranges
                    ExcelInterop.Names names = workbook.Names;
                    try
                    {
                        for (int i = 1; i <= names.Count; i++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // COM collections are 1-based; each Name is released after use so that
                            // Excel can quit once the work is done.
                            ExcelInterop.Name name = names.Item(i, Type.Missing, Type.Missing);

                            // Any failure while reading a name skips only that name, so one broken
                            // reference does not stop the listing.
                            try
                            {
                                // This line can fail if a named range points to a name in a deleted sheet
                                // (which may remain in the workbook until the next save).
                                _ = name.RefersToRange;

                                string workbookName = name.Name;
                                // A name with a "[...]" prefix loses everything up to and
                                // including the first "]", so "[Book1.xlsx]Total" becomes "Total".
                                int indexOfSquareBracket = workbookName.IndexOf("]", StringComparison.Ordinal);
                                if (indexOfSquareBracket != -1)
                                {
                                    workbookName = workbookName.Substring(indexOfSquareBracket + 1);
                                }

                                if (showHiddenEntries || name.Visible)
                                {
                                    result.Add(new NamedRangeEntry(workbookName, !name.Visible));
                                }
                            }
                            // ReSharper disable once EmptyGeneralCatchClause
                            catch (Exception)
                            {
                            }

                            // This sits outside the try so that names skipped by the catch are
                            // still released.
                            ReleaseComObject(ref name);
                        }
                    }
                    finally
                    {
                        ReleaseComObject(ref names);
                    }
                }
            }
        );

        return result;
    }

    [SupportedOSPlatform("windows")]
    internal static void ReleaseComObject<T>(ref T obj)
        where T : class
    {
        // Null is allowed so that cleanup code can release objects that were never created.
        // Setting the reference to null stops a second release of the same wrapper.
        if (obj != null)
        {
            Marshal.ReleaseComObject(obj);
            obj = null;
        }
    }

    /// <summary>
    /// Checks whether a file can be opened with the given access.
    /// </summary>
    /// <param name="fileName">Input file path and name.</param>
    /// <param name="access"><see cref="FileAccess" />.</param>
    /// <param name="exception">We need this to return the error text.</param>
    /// <returns>True if the file can be opened, false otherwise.</returns>
    internal static bool TryOpenForAccess(string fileName, FileAccess access, out Exception exception)
    {
        exception = null;
        try
        {
            // FileShare.ReadWrite lets the probe succeed even when another reader has the file
            // open. It fails only when the requested access itself is refused.
            File.Open(fileName, FileMode.Open, access, FileShare.ReadWrite).Dispose();
            return true;
        }
        catch (Exception ex)
        {
            exception = ex;
            return false;
        }
    }

    /// <summary>
    /// Opens an Excel file using COM.
    /// </summary>
    /// <param name="fileName">.</param>
    /// <param name="saveOnCloseByDefault">If true, the file is saved when closed, otherwise not.</param>
    /// <param name="cancellationToken">.</param>
    /// <param name="work">.</param>
    [SupportedOSPlatform("windows")]
    internal static void OpenWorkbookAndRun(
        string fileName,
        bool saveOnCloseByDefault,
        CancellationToken cancellationToken,
        Action<ExcelInterop.Application, ExcelInterop.Workbook, ExcelInterop.Sheets> work
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Prep
        FileSystemUtil.CheckFile(fileName, true);

        // Open Excel using COM
        ExcelInterop.Application excel;
        try
        {
            // This CLSID identifies Excel.Application. The COMException code filtered below is the
            // one raised when the class is not registered, meaning Excel is not installed.
            excel = (ExcelInterop.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
        }
        catch (COMException e) when (e.ErrorCode == -2147221164)
        {
            throw new Exception($"Can't connect to Office Excel. Make sure that the software is installed on this computer.", e);
        }

        // Open the workbook
        ExcelInterop.Workbooks workbooks = excel.Workbooks;
        // No dialogs, no visible window and no macros: the instance runs unattended, and a modal
        // prompt would block the call.
        excel.DisplayAlerts = false;
        excel.Visible = false;
        excel.AutomationSecurity = Microsoft.Office.Core.MsoAutomationSecurity.msoAutomationSecurityForceDisable;
        ExcelInterop.Workbook workbook = null;
        ExcelInterop.Sheets worksheets = null;
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            workbook = workbooks.Open(fileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            worksheets = workbook.Worksheets;
            work(excel, workbook, worksheets);

            // Close the workbook
            if (WorkbookIsOpen(workbooks, fileName))
            {
                workbook.Close(saveOnCloseByDefault, Type.Missing, Type.Missing);
            }
        }
        // ReSharper disable once RedundantCatchClause
#pragma warning disable S2737
        catch (Exception)
#pragma warning restore S2737
        {
            // On failure the workbook is closed without saving, even for writable runs, so partial
            // changes are not written to disk.
            if (workbook != null && WorkbookIsOpen(workbooks, fileName))
            {
                workbook.Close(false, Type.Missing, Type.Missing);
            }

            throw;
        }
        finally
        {
            // Quitting Excel
            excel.Quit();

            // Releasing resources
            ReleaseComObject(ref worksheets);
            ReleaseComObject(ref workbook);
            ReleaseComObject(ref workbooks);
            ReleaseComObject(ref excel);
            // Collecting twice with finalizers in between frees the runtime wrappers that still
            // hold COM references, so the Excel process can exit.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    /// <summary>
    /// Opens an Excel file using COM for writting.
    /// </summary>
    /// <param name="fileName">.</param>
    /// <param name="cancellationToken">.</param>
    /// <param name="work">.</param>
    [SupportedOSPlatform("windows")]
    internal static void RunOnWritableWorkbook(
        string fileName,
        CancellationToken cancellationToken,
        Action<ExcelInterop.Application, ExcelInterop.Workbook, ExcelInterop.Sheets> work
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Prep
        FileSystemUtil.CheckFile(fileName, true);
        // This checks write access before Excel starts, so a file locked by another program fails
        // fast and does not end in a failed save on close.
        if (!TryOpenForAccess(fileName, FileAccess.Write, out var exception))
        {
            throw new Exception($"The file {fileName} is now opened in another program. Unable to save you changes.", exception);
        }

        // Actual work
        OpenWorkbookAndRun(fileName, true, cancellationToken, work);
    }

    /// <summary>
    /// Returns the workbook referenced by <paramref name="fileName" /> if it is already open in the <paramref name="workbooks" />.
    /// </summary>
    /// <returns>The open workbook, or null if the workbook referenced by <paramref name="fileName" /> is not open in the <paramref name="workbooks" />.</returns>
    [SupportedOSPlatform("windows")]
    internal static ExcelInterop.Workbook? FindWorkbookByFullName(ExcelInterop.Workbooks workbooks, string fileName)
    {
        for (int i = 1; i <= workbooks.Count; i++)
        {
            ExcelInterop.Workbook workbook = workbooks[i];
            // The comparison is exact and case-sensitive, so fileName must match Excel's FullName
            // form. Otherwise an open workbook is reported as not open.
            if (workbook.FullName == fileName)
            {
                // A match is returned unreleased; the caller owns it and must release it.
                return workbook;
            }

            ReleaseComObject(ref workbook);
        }

        return null;
    }

    /// <summary>
    /// See <see cref="FindWorkbookByFullName" />.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal static bool WorkbookIsOpen(ExcelInterop.Workbooks workbooks, string fileName)
    {
        ExcelInterop.Workbook workbook = FindWorkbookByFullName(workbooks, fileName);
        if (workbook == null)
        {
            return false;
        }

        ReleaseComObject(ref workbook);
        return true;
    }

    /// <summary>
    /// Returns a worksheet by name.
    /// </summary>
    /// <param name="worksheets">Input COM worksheets collection.</param>
    /// <param name="name">The name of the worksheet to search.</param>
    /// <exception cref="Exception">If no worksheet with the given name exists.</exception>
    [SupportedOSPlatform("windows")]
    internal static ExcelInterop.Worksheet FindWorksheetByName(ExcelInterop.Sheets worksheets, string name)
    {
        for (int i = 1; i <= worksheets.Count; i++)
        {
            dynamic worksheet = worksheets[i];
            if (worksheet.Name == name)
            {
                // The match is returned unreleased for the caller to release. The name comparison
                // is exact and case-sensitive.
                return worksheet;
            }

            ReleaseComObject(ref worksheet);
        }

        throw new Exception($"Sheet {name} doesn't exist.");
    }

    /// <summary>
    /// Returns a worksheet by index (1-based).
    /// </summary>
    /// <param name="worksheets">Input COM worksheets collection.</param>
    /// <param name="sheetIndex">1-based index of a worksheet.</param>
    [SupportedOSPlatform("windows")]
    internal static ExcelInterop.Worksheet GetWorksheetByIndex(ExcelInterop.Sheets worksheets, int sheetIndex)
    {
        // Casting fails if the item at this index is a chart sheet. An index outside 1..Count is
        // rejected by Excel.
        return (ExcelInterop.Worksheet)worksheets[sheetIndex];
    }

    /// <summary>
    /// Returns a COM sheet by name.
    /// </summary>
    /// <param name="sheets">Input COM sheets collection.</param>
    /// <param name="name">The name of the sheet to search.</param>
    /// <exception cref="Exception">If no sheet with the given name exists.</exception>
    [SupportedOSPlatform("windows")]
    internal static object FindSheetByName(ExcelInterop.Sheets sheets, string name)
    {
        for (int i = 1; i <= sheets.Count; i++)
        {
            // Unlike FindWorksheetByName, this returns object, so a chart sheet can be returned as
            // well.
            dynamic sheet = sheets[i];
            if (sheet.Name == name)
            {
                return sheet;
            }

            ReleaseComObject(ref sheet);
        }

        throw new Exception($"Sheet or range name {name} doesn't exist.");
    }
}
