using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using System;

namespace Morph.DataDrivers.GoogleApi.Sheets
{
    /// <summary>
    /// The settings of an export into a new spreadsheet (<see cref="GoogleSheetsExportDriver.CreateNewSpreadsheet"/>),
    /// read off the action as <see cref="ReplaceExistingSheetOptions"/> reads its own.
    /// </summary>
    public struct CreateNewSpreadsheetOptions
    {
        public string FolderPath;
        public string FileName;
        public NewGoogleSpreadsheetExistsOption SpreadsheetExistsOption;
        public string SheetName;

        public CreateNewSpreadsheetOptions(ExportGoogleSheetsAction tran, ParameterCollection parameters)
        {
            if (tran.Mode != ExportGoogleSheetsMode.CreateNewSpreadsheet)
                throw new ArgumentException($"mode {tran.Mode}", nameof(tran));

            FolderPath = tran.NewSpreadsheetDefinition.FolderPath.GetTextValue(parameters, tran.FirstInput, false);
            FileName = tran.NewSpreadsheetDefinition.FileName.GetTextValue(parameters, tran.FirstInput, false);
            SpreadsheetExistsOption = tran.NewSpreadsheetDefinition.SpreadsheetExistsOption;
            SheetName = tran.NewSpreadsheetDefinition.SheetName.GetTextValue(parameters, tran.FirstInput, false);
        }
    }
}
