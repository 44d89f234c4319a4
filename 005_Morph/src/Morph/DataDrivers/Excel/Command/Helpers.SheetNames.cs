using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Morph.CSContracts;

namespace Morph.DataDrivers.Excel.Command;

public static partial class Helpers
{
    /// <summary>
    /// Returns the list of sheet names of the input file for using as cascading script command property values.
    /// </summary>
    /// <param name="fileName">File path and name</param>
    /// <param name="commandType"><see cref="ExcelCommandType" />.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
    /// <returns>List of sheet names.</returns>
    public static List<string> GetSheetNamesForCommandProperties(
        string fileName,
        ExcelCommandType commandType,
        CancellationToken cancellationToken
    )
    {
        if (fileName == null)
        {
            throw new ArgumentNullException(nameof(fileName));
        }

        // For certain types of files, we can use native drivers.
        var useCOM = commandType == ExcelCommandType.WriteRawData;
        // Hidden sheets are never offered as command property values, and the result is filtered
        // again below to keep that rule on both paths.
        var showHiddenEntries = false;
        // WriteRawData commands and .xls files go through Excel automation, which only runs on
        // Windows. Every other command and extension uses the native import driver. The extension
        // check ignores case, so ".XLS" also takes the automation path.
        return (
            !useCOM && !string.Equals(Path.GetExtension(fileName), ".xls", StringComparison.OrdinalIgnoreCase)
                ? GetWorkbookEntriesFromDriver(fileName, ExcelCommandListSheetsRangesMode.SheetsOnly, showHiddenEntries, cancellationToken)
                : !OperatingSystem.IsWindows()
                    ? throw new PlatformNotSupportedException("Legacy XLS files are supported on the Windows OS only.")
                    : GetWorkbookEntriesFromCom(fileName, ExcelCommandListSheetsRangesMode.SheetsOnly, useCOM, showHiddenEntries, cancellationToken)
        )
            .Where(a => !a.IsHidden)
            .Select(a => a.Name)
            .ToList();
    }
}
