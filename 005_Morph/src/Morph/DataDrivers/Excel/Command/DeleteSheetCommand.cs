/*
 * Deletes one named worksheet from an Excel workbook file through Excel interop. The constructor
 * rejects empty file or sheet names. Run is Windows only and hands DeleteSheet to
 * Helpers.RunOnWritableWorkbook, passing the cancellation token along. That helper supplies the
 * application, workbook and sheets objects.
 */
using Morph.CSContracts.Util;
using Workbook=Microsoft.Office.Interop.Excel.Workbook;
using Sheets=Microsoft.Office.Interop.Excel.Sheets;
using Microsoft.Office.Interop.Excel;
using System.Threading;
using System.Runtime.Versioning;

namespace Morph.DataDrivers.Excel.Command
{
  public class DeleteSheetCommand
  {
    private readonly string fileName;
    
    private readonly string sheetName;

    public DeleteSheetCommand(
      string fileName,
      string sheetName)
    {
      StringUtil.EnsureNonEmptyStringArgument(fileName, "fileName");
      StringUtil.EnsureNonEmptyStringArgument(sheetName, "sheetName");
      this.fileName = fileName;
      this.sheetName = sheetName;
    }

    [SupportedOSPlatform("windows")]
    public void Run(CancellationToken cancellationToken)
    {
      Helpers.RunOnWritableWorkbook(fileName, cancellationToken, DeleteSheet);
    }

    private void DeleteSheet(Application excel, Workbook workbook, Sheets wsheets)
    {
      Workbook workBook = workbook;
      Sheets workSheets = workBook.Sheets;

      // Declared outside the try block so that finally can release it even when the lookup or
      // Delete throws. It stays null if the lookup fails before assignment.
      object worksheetObj = null;  

      try
      {
        worksheetObj = Helpers.FindSheetByName(workSheets, sheetName);
        ((dynamic)worksheetObj).Delete();
      }
      finally
      {
        // Release COM objects to fully kill Excel process from running in the background
        Helpers.ReleaseComObject(ref worksheetObj);
        Helpers.ReleaseComObject(ref workSheets);
      }  
    }
  }
}
