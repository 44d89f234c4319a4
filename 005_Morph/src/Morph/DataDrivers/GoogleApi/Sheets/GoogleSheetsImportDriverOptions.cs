/*
 * Holds the settings a Google Sheets import reads: rows to skip, header handling, which columns to
 * load, how failed floating-point conversions are handled, and whether the range is offset. The
 * constructor copies them from an import action and resolves the skip count against parameters.
 * CreateDefault builds a fixed set without any action.
 */
using Morph.DataDrivers.Hibc;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using System.Collections.Generic;

namespace Morph.DataDrivers.GoogleApi.Sheets
{
    public struct GoogleSheetsImportDriverOptions
    {
        public int SkipLines;
        public bool ColumnsDontHaveHeaders;
        public bool LoadAllColumns;
        public List<string> ColumnNames;
        public FloatingPointConversionErrorOption FloatingPointConversionErrorOption;
        public bool OffsetRange;

        public GoogleSheetsImportDriverOptions(ImportGoogleSheetsAction tran,
            ParameterCollection parameters)
        {
            // The skip count may come from a parameter; when it resolves to null, no lines are
            // skipped.
            SkipLines = tran.SkipLines.GetIntValue(parameters, tran.FirstInput) ?? 0;
            ColumnsDontHaveHeaders = tran.ColumnsDontHaveHeaders;
            LoadAllColumns = tran.LoadAllColumns;
            // Copies the action's names into a new list, so later changes to either list leave the
            // other alone.
            ColumnNames = new List<string>(tran.ColumnNames);
            FloatingPointConversionErrorOption = tran.FloatingPointConversionErrorOption;
            OffsetRange = tran.OffsetRange;
        }

        public static GoogleSheetsImportDriverOptions CreateDefault()
        {
            var options = new GoogleSheetsImportDriverOptions();
            options.SkipLines = 0;
            options.ColumnsDontHaveHeaders = false;
            options.LoadAllColumns = true;
            options.ColumnNames = null;
            options.FloatingPointConversionErrorOption = FloatingPointConversionErrorOption.ProduceError;
            options.OffsetRange = true;
            return options;
        }
    }
}
