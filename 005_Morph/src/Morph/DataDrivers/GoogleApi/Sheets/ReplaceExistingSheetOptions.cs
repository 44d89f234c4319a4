/*
 * Gathers the settings for writing into a sheet of an existing Google spreadsheet: the file path
 * and sheet name, resolved from parameters, plus what to do when either is not found. The
 * constructor accepts only actions in the existing-spreadsheet, existing-sheet mode.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using System;

namespace Morph.DataDrivers.GoogleApi.Sheets
{
    public struct ReplaceExistingSheetOptions
    {
        public string FilePath;
        public ExistingGoogleSpreadsheetNotFoundOption SpreadsheetNotFoundOption;
        public string SheetName;
        public ExistingGoogleSheetNotFoundOption SheetNotFoundOption;

        public ReplaceExistingSheetOptions(ExportGoogleSheetsAction tran, ParameterCollection parameters)
        {
            // Both mode checks run before any value is read, so an action in any other mode throws
            // ArgumentException instead of producing half-filled options.
            if (tran.Mode != ExportGoogleSheetsMode.SelectExistingSpreadsheet)
                throw new ArgumentException($"mode {tran.Mode}", nameof(tran));
            if (tran.ExistingSpreadsheetDefinition.SheetMode != ExportGoogleSheetsSheetMode.SelectExisting)
                throw new ArgumentException($"sheetMode {tran.ExistingSpreadsheetDefinition.SheetMode}", nameof(tran));

            FilePath = tran.ExistingSpreadsheetDefinition.FilePath.GetTextValue(parameters, tran.FirstInput, false);
            SpreadsheetNotFoundOption = tran.ExistingSpreadsheetDefinition.SpreadsheetNotFoundOption;
            SheetName = tran.ExistingSpreadsheetDefinition.ExistingSheetDefinition.SheetName.GetTextValue(parameters, tran.FirstInput, false);
            SheetNotFoundOption = tran.ExistingSpreadsheetDefinition.ExistingSheetDefinition.SheetNotFoundOption;
        }
    }
}
