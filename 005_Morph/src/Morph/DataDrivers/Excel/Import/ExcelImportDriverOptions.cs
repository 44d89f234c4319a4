using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Parameters;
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

        public ExcelImportDriverOptions()
        {
        }

        /// <summary>
        /// The settings of an import action, with its skip count and the sheet name parameter
        /// resolved against the parameters.
        /// </summary>
        public ExcelImportDriverOptions(ImportExcelAction tran, ParameterCollection parameters)
        {
            if (tran == null) throw new ArgumentNullException(nameof(tran));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            WorksheetSource = tran.WorksheetSource;
            WorksheetNames = tran.WorksheetNames;
            RangeNames = tran.RangeNames;
            WorksheetPositions = tran.WorksheetPositions;
            // The sheet name is the evaluated value of the parameter the action names (a run's assignment, a
            // calculated parameter's result), read as TypifiedText reads a parameter; null when there is none.
            var worksheetParameter = string.IsNullOrEmpty(tran.WorksheetParameterName) ? null : parameters.FindByName(tran.WorksheetParameterName);
            WorksheetNameFromParameter = worksheetParameter == null ? null : worksheetParameter.IsEvaluatedText ? worksheetParameter.EvaluatedTextValue : worksheetParameter.EvaluatedValueToString();
            AddColumnWithSheetName = tran.AddColumnWithSheetName;
            SkipLines = tran.SkipLines.GetIntValue(parameters, tran.FirstInput) ?? 0;
            ColumnsDontHaveHeaders = tran.ColumnsDontHaveHeaders;
            LoadAllColumns = tran.LoadAllColumns;
            ColumnNames = tran.ColumnNames.ToList();
            FloatingPointConversionErrorOption = tran.FloatingPointConversionErrorOption;
            OffsetRange = tran.OffsetRange;
        }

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
