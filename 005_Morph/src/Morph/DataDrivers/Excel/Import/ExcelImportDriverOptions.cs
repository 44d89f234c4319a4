using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Morph.DataDrivers.Excel.Import
{
    /// <summary>
    /// What the Excel import driver loads: which sheets or named ranges, the header and column
    /// settings. The driver copies every value when it is created.
    /// </summary>
    public sealed class ExcelImportDriverOptions
    {
        public ImportExcelWorksheetSource WorksheetSource { get; set; }

        public StringCollection WorksheetNames { get; set; }

        public StringCollection RangeNames { get; set; }

        public IntCollection WorksheetPositions { get; set; }

        public string WorksheetNameFromParameter { get; set; }

        public bool AddColumnWithSheetName { get; set; }

        public int SkipLines { get; set; }

        public bool ColumnsDontHaveHeaders { get; set; }

        public bool LoadAllColumns { get; set; }

        public List<string> ColumnNames { get; set; }

        public FloatingPointConversionErrorOption FloatingPointConversionErrorOption { get; set; }

        public bool OffsetRange { get; set; }

        /// <summary>
        /// The settings of a new import action: worksheets by name (none listed), all columns, headers
        /// in the first row, nothing skipped.
        /// </summary>
        public static ExcelImportDriverOptions CreateDefault()
        {
            return new ExcelImportDriverOptions
            {
                WorksheetSource = ImportExcelWorksheetSource.WorksheetNames,
                WorksheetNames = new StringCollection(),
                RangeNames = new StringCollection(),
                WorksheetPositions = new IntCollection(),
                WorksheetNameFromParameter = null,
                AddColumnWithSheetName = false,
                SkipLines = 0,
                ColumnsDontHaveHeaders = false,
                LoadAllColumns = true,
                ColumnNames = new List<string>(),
                FloatingPointConversionErrorOption = FloatingPointConversionErrorOption.ProduceError,
                OffsetRange = false,
            };
        }
    }
}
