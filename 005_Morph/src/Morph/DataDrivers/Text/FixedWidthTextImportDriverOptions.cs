/*
 * Collects the settings that the fixed-width import driver reads, built either from an import
 * action with its parameter values or from explicit arguments. Both constructors set TabSize to 8
 * and derive the decimal separator character before the culture that is built from it. Both also
 * replace a null column list with an empty collection. As a struct it is copied whenever it is
 * passed or assigned, and a default instance has none of these values filled in.
 */
using System;
using System.Globalization;
using System.Text;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Text;

namespace Morph.DataDrivers.Text
{
    public struct FixedWidthTextImportDriverOptions
    {
        public int TabSize;
        public Encoding Encoding;
        public char DecimalSeparator;
        public CultureInfo Culture;
        public int SkipLines;
        /// <summary>
        /// For the import driver, zero means no row limit and a positive value caps the number of
        /// rows read.
        /// </summary>
        public int MaxLines;
        public bool TreatNumericAsText;
        public bool FirstLineContainsHeaders;
        public FixedWidthColumnCollection Columns;
        public bool PutRemainingSymbolsIntoColumn;
        public string RemainingSymbolsColumnName;

        public FixedWidthTextImportDriverOptions(ImportFixedWidthTextAction action, ParameterCollection parameters)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            TabSize = 8;
            Encoding = Encoding = action.Encoding.ToEncoding();
            DecimalSeparator = TextUtil.DecimalSeparatorToChar(action.DecimalSeparator);
            // Set after DecimalSeparator because the culture is created from that character
            // together with the thousand separator.
            Culture = TextUtil.CreateCultureInfo(DecimalSeparator, action.ThousandSeparator);
            // SkipLines and MaxLines can come from parameters resolved against the action's first
            // input. A missing value becomes 0, which for MaxLines means no limit.
            SkipLines = action.SkipLines.GetIntValue(parameters, action.FirstInput).GetValueOrDefault();
            MaxLines = action.MaxLines.GetIntValue(parameters, action.FirstInput).GetValueOrDefault();
            TreatNumericAsText = action.NumericValuesTreatmentOption == NumericValuesTreatmentOption.GuessType;
            FirstLineContainsHeaders = action.FirstLineContainsHeaders;
            // A null column list becomes empty, so code that reads Columns.Count never meets null.
            // With no columns and no remaining-symbols column, a line yields no cells.
            Columns = action.Columns ?? new FixedWidthColumnCollection();
            PutRemainingSymbolsIntoColumn = action.PutRemainingSymbolsIntoColumn;
            RemainingSymbolsColumnName = action.RemainingSymbolsColumnName;
        }

        public FixedWidthTextImportDriverOptions(Encoding encoding,
                                                 DecimalSeparator decimalSeparator,
                                                 ThousandSeparator thousandSeparator,
                                                 int skipLines,
                                                 int? maxLines,
                                                 NumericValuesTreatmentOption treatNumericAsText,
                                                 bool firstLineContainsHeaders,
                                                 FixedWidthColumnCollection columns,
                                                 bool putRemainingSymbolsIntoColumn,
                                                 string remainingSymbolsColumnName)
        {
            TabSize = 8;
            Encoding = encoding;
            DecimalSeparator = TextUtil.DecimalSeparatorToChar(decimalSeparator);
            Culture = TextUtil.CreateCultureInfo(DecimalSeparator, thousandSeparator);
            SkipLines = skipLines;
            // A null maxLines becomes 0, the no-limit value.
            MaxLines = maxLines.GetValueOrDefault();
            TreatNumericAsText = treatNumericAsText == NumericValuesTreatmentOption.GuessType;
            FirstLineContainsHeaders = firstLineContainsHeaders;
            Columns = columns ?? new FixedWidthColumnCollection();
            PutRemainingSymbolsIntoColumn = putRemainingSymbolsIntoColumn;
            RemainingSymbolsColumnName = remainingSymbolsColumnName;
        }

    }
}
