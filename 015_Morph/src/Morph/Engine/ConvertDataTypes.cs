using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataServices.Aux.DateTimeFormat;
using Morph.DataServices.Aux.DecimalProcessing;
using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.FSContracts;

namespace Morph.Engine
{
    /// <summary>
    /// Module for the Convert data type action as the desktop sets it up.
    /// </summary>
    public static class ConvertDataTypes
    {
        /// <summary>
        /// Up to this many non-empty cells of each column are read as samples.
        /// </summary>
        private const int SampleRowCount = 100;

        /// <summary>
        /// Detects the one date/time format that reads the text cells of the named columns (columns
        /// the dataset has not are skipped). Item1 tells whether such a format was found and Item2
        /// holds it; with no text, or with no format or more than one reading them, Item1 is false
        /// and Item2 empty.
        /// </summary>
        public static Tuple<bool, string> detectFormats(Dataset dataset, IEnumerable<string> columnNames, DataTypeConversion conversion)
        {
            var samples = new List<string>();
            foreach (string columnName in columnNames)
            {
                var field = dataset.FindField(columnName);
                if (OptionExt.IsNone(field))
                {
                    continue;
                }

                foreach (Cell cell in field.Value.Sample(SampleRowCount, false))
                {
                    if (cell is Cell.Text text && !string.IsNullOrWhiteSpace(text.Item))
                    {
                        samples.Add(text.Item);
                    }
                }
            }

            return DateTimeFormatDetector.DetectFormat(samples.ToArray(), true, out string format) == FormatDetectionResult.Success
                ? Tuple.Create(true, format)
                : Tuple.Create(false, string.Empty);
        }

        /// <summary>
        /// Runs the Convert data type step: the named columns are converted in place, the other
        /// columns pass through. Text to date reads the text cells in the step's format (none given:
        /// detected per value), text to number reads them with the step's decimal and thousand
        /// separators, everything to text writes numbers in the step's number format (a date format
        /// for date numbers) and other values as they read, and empty to a value fills the empty
        /// cells with the step's value. A text that does not convert keeps its value, becomes an
        /// error value or halts the run, as the failure option says.
        /// </summary>
        internal static Field[] Run(EvaluationContext context, ConvertDataTypesAction action)
        {
            MetaDataset input = action.FirstInput;
            Func<Cell, Cell> convert;
            ColumnFormat? format = null;
            switch (action.Conversion)
            {
                case DataTypeConversion.TextToDate:
                    string dateFormat = action.Format.GetTextValue(context.Model.Parameters, input);
                    Cell formatCell = string.IsNullOrEmpty(dateFormat) ? Cell.Nothing : Cell.NewText(dateFormat);
                    convert = cell => cell is Cell.Text && !cell.IsBlank ? FunctionsDateTime.funDate(cell, formatCell) : cell;
                    break;
                case DataTypeConversion.TextToNumber:
                    char decimalSeparator = action.DecimalSeparator.DecimalSeparatorToChar();
                    char thousandSeparator = action.ThousandSeparator.ThousandSeparatorToChar(action.DecimalSeparator);
                    convert = cell => !(cell is Cell.Text text) || cell.IsBlank ? cell
                        : DecimalParser.TryParse(text.Item, decimalSeparator, thousandSeparator, out decimal number) ? Cell.NewNumber(number)
                        : Cell.NewError("'" + text.Item + "' cannot be read as a number");
                    break;
                case DataTypeConversion.EverythingToText:
                    ColumnFormat textFormat = action.NumberFormat;
                    format = ColumnFormat.NoFormat;
                    convert = cell => ToText(cell, textFormat);
                    break;
                default:
                    Cell value = action.Value.GetValueAsCell(context.Model.Parameters, input, false);
                    convert = cell => cell.IsBlank ? value : cell;
                    break;
            }

            Field[] fields = input.Dataset.Fields;
            var result = new Field[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                Field field = fields[i];
                if (!action.ColumnNames.Contains(field.Name))
                {
                    result[i] = field;
                    continue;
                }
                var builder = new ColumnBuilder(field.Name);
                for (int row = 0; row < field.Length; row++)
                {
                    context.CancellationToken.ThrowIfCancellationRequested();
                    Cell cell = field[row];
                    Cell converted = convert(cell);
                    if (converted is Cell.Error error && !(cell is Cell.Error))
                    {
                        switch (action.FailureOption)
                        {
                            case DataTypeConversionFailureOption.Halt:
                                throw new Exception(error.Item + " (column " + field.Name + ", row " + (row + 1) + ")");
                            case DataTypeConversionFailureOption.KeepOriginal:
                                converted = cell;
                                break;
                        }
                    }
                    builder.Add(converted);
                }
                result[i] = action.NewField(field.Name, builder.ToColumn(), null, null, format);
            }
            return result;
        }

        // A number as a column of the number format shows it (004 ContractsUtil.GetCellText: a date format writes the
        // date it stands for); an empty cell stays empty, an error stays an error, and any other value is its text.
        private static Cell ToText(Cell cell, ColumnFormat numberFormat)
        {
            if (cell.IsBlank || cell is Cell.Error || cell is Cell.Text)
            {
                return cell;
            }
            return Cell.NewText(cell is Cell.Number ? cell.GetCellText(numberFormat, CultureInfo.InvariantCulture) : cell.Content);
        }
    }
}
