/*
 * Holds the settings for splitting a dataset column into fixed-width columns, taken either from a
 * split action or from explicit arguments. Both constructors fix TabSize at 8 and build the
 * culture from the decimal and thousand separators. They also keep the decimal separator as a
 * character for the parse processor and swap a null column list for an empty one. Being a struct,
 * it is copied into the split driver, and a default instance has none of these values set.
 */
using System;
using System.Globalization;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text
{
    public struct FixedWidthTextSplitDriverOptions
    {
        public int TabSize;
        public string SourceColumnName;
        /// <summary>
        /// NoFormat makes the split driver read the cell's raw content instead of formatted text.
        /// </summary>
        public ColumnFormat SourceColumnFormat;
        public CultureInfo CultureInfo;
        public char DecimalSeparator;
        public bool TreatNumericAsText;
        public bool KeepOriginalColumn;
        public FixedWidthColumnCollection Columns;
        public bool PutRemainingSymbolsIntoColumn;
        public string RemainingSymbolsColumnName;

        public FixedWidthTextSplitDriverOptions(SplitFixedWidthTextAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            TabSize = 8;
            SourceColumnName = action.ColumnName;
            // The format of the source column is looked up from the action by the column name. The
            // driver renders cells with this format unless it is NoFormat.
            SourceColumnFormat = ContractsUtil.GetInputColumnFormat(action, SourceColumnName);
            CultureInfo = TextUtil.CreateCultureInfo(action.DecimalSeparator, action.ThousandSeparator);
            DecimalSeparator = TextUtil.DecimalSeparatorToChar(action.DecimalSeparator);
            TreatNumericAsText = action.NumericValuesTreatmentOption == NumericValuesTreatmentOption.GuessType;
            KeepOriginalColumn = action.KeepOriginalColumn;
            // A null column list becomes empty, so the driver can read Columns without checking
            // for null.
            Columns = action.Columns ?? new FixedWidthColumnCollection();
            PutRemainingSymbolsIntoColumn = action.PutRemainingSymbolsIntoColumn;
            RemainingSymbolsColumnName = action.RemainingSymbolsColumnName;
        }

        public FixedWidthTextSplitDriverOptions(string columnName,
                                                ColumnFormat columnFormat,
                                                DecimalSeparator decimalSeparator,
                                                ThousandSeparator thousandSeparator,
                                                NumericValuesTreatmentOption treatNumericAsText,
                                                bool keepOriginalColumn,
                                                FixedWidthColumnCollection columns,
                                                bool putRemainingSymbolsIntoColumn,
                                                string remainingSymbolsColumnName)
        {
            TabSize = 8;
            SourceColumnName = columnName;
            SourceColumnFormat = columnFormat;
            CultureInfo = TextUtil.CreateCultureInfo(decimalSeparator, thousandSeparator);
            DecimalSeparator = TextUtil.DecimalSeparatorToChar(decimalSeparator);
            TreatNumericAsText = treatNumericAsText == NumericValuesTreatmentOption.GuessType;
            KeepOriginalColumn = keepOriginalColumn;
            Columns = columns ?? new FixedWidthColumnCollection();
            PutRemainingSymbolsIntoColumn = putRemainingSymbolsIntoColumn;
            RemainingSymbolsColumnName = remainingSymbolsColumnName;
        }
    }
}
