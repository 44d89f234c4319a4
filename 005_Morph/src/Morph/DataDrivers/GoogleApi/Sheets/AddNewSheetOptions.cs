using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using System;

namespace Morph.DataDrivers.GoogleApi.Sheets
{
    /// <summary>
    /// The settings of an export into a new sheet of an existing spreadsheet (<see cref="GoogleSheetsExportDriver.AddNewSheet"/>),
    /// read off the action as <see cref="ReplaceExistingSheetOptions"/> reads its own.
    /// </summary>
    public struct AddNewSheetOptions
    {
        public string FilePath;
        public ExistingGoogleSpreadsheetNotFoundOption SpreadsheetNotFoundOption;
        public string SheetName;
        public NewGoogleSheetExistsOption SheetExistsOption;

        public AddNewSheetOptions(ExportGoogleSheetsAction tran, ParameterCollection parameters)
        {
            if (tran.Mode != ExportGoogleSheetsMode.SelectExistingSpreadsheet)
                throw new ArgumentException($"mode {tran.Mode}", nameof(tran));
            if (tran.ExistingSpreadsheetDefinition.SheetMode != ExportGoogleSheetsSheetMode.CreateNew)
                throw new ArgumentException($"sheetMode {tran.ExistingSpreadsheetDefinition.SheetMode}", nameof(tran));

            FilePath = tran.ExistingSpreadsheetDefinition.FilePath.GetTextValue(parameters, tran.FirstInput, false);
            SpreadsheetNotFoundOption = tran.ExistingSpreadsheetDefinition.SpreadsheetNotFoundOption;
            SheetName = tran.ExistingSpreadsheetDefinition.NewSheetDefinition.SheetName.GetTextValue(parameters, tran.FirstInput, false);
            SheetExistsOption = tran.ExistingSpreadsheetDefinition.NewSheetDefinition.SheetExistsOption;
        }
    }
}
