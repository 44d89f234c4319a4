/*
 * Turns spreadsheet-style cells and evaluated parameters into SQL literal text for a given
 * dialect. It works in two stages. CellToLiteralValue picks the bare value text from the cell's
 * kind and the target column type, and the Mode decides how far mismatches are tolerated.
 * CellToLiteral and StringToLiteral then wrap that text as a number, date, boolean or quoted text
 * literal. The parameter methods add evaluation and error checks and route date parameters bound
 * to non-date columns through text. The ConditionValueDataType overloads only map the type through
 * ConvertDataType and delegate.
 */
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Globalization;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Morph.CSContracts.Database
{
    /// <summary>
    /// Generate SQuirrel literals (formatted according to data types and sql syntax) from <see cref="Morph.FSContracts.Cell"/>s or <see cref="ParameterBase"/> and their resolved literal values
    /// </summary>
    public static class LiteralsGenerator
    {
        /// <summary>
        /// Strict yields no value for a mismatched cell. AllowTextDates also accepts text, or
        /// positive whole numbers, in date columns. Loose falls back to the cell's raw content for
        /// anything else.
        /// </summary>
        public enum Mode
        {
            Strict,
            AllowTextDates,
            /// <summary>
            /// Generates literals regardless of value compatibility with datatypes
            /// </summary>
            Loose
        }

        /// <summary>
        /// Empty cells count as compatible with every column type and error cells with none. Text
        /// and Other columns accept any non-error cell because they fall to the default branch.
        /// </summary>
        public static bool IsCellCompatible(Morph.FSContracts.Cell cell, DbColumnType columnType)
        {
            var result = true;
            if (cell.IsError)
            {
                result = false;
            }
            else if (!cell.IsNothing)
            {
                switch (columnType)
                {
                    case DbColumnType.Number:
                        // Number columns also accept booleans, matching CellToLiteralValue, which
                        // writes them as -1 or 0.
                        if(!(cell.IsNumber || cell.IsBoolean))
                            result = false;
                        break;

                    case DbColumnType.Date:
                    case DbColumnType.DateTime:
                        if (!ContractsUtil.IsCellOADate(cell))
                            result = false;
                        break;

                    case DbColumnType.Boolean:
                        if(!cell.IsBoolean)
                            result = false;
                        break;
                    case DbColumnType.UUID:
                        if (!cell.IsText)
                            result = false;
                        break;
                    
                    default:
                        break;
                }
            }

            return result;
        }


        /// <summary>
        /// Returns null for empty or error cells and for mismatches outside Loose mode. The caller
        /// decides what null means: CellToLiteral writes NULL, while ParameterToLiteralValue either
        /// throws or uses an empty string.
        /// </summary>
        public static string? CellToLiteralValue(SqlDialectBase dialect, Morph.FSContracts.Cell cell, DbColumnType columnType, Mode mode)
        {
            if (cell.IsNothing || cell.IsError)
                return null;

            string? value;
            switch (columnType)
            {
                case DbColumnType.Number:
                    if (cell.IsNumber)
                    {
                        value = ((Morph.FSContracts.Cell.Number)cell).Item.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (cell.IsBoolean)
                    {
                        // For example, a true boolean in a Number column becomes "-1" and false
                        // becomes "0", whatever the dialect's TrueLiteral is.
                        value = ((Morph.FSContracts.Cell.Boolean)cell).Item ? "-1" : "0";
                    }
                    else
                    {
                        value = null;
                    }
                    break;

                case DbColumnType.Date:
                case DbColumnType.DateTime:
                    value = null;
                    if (ContractsUtil.IsCellOADate(cell))
                    {
                        // The date-only format is used for Date columns, and also for DateTime
                        // columns when the dialect treats timestamps with a zero time as dates and
                        // this cell's time part is zero.
                        var format = columnType == DbColumnType.Date || (dialect.TreatTimestampsWithZeroTimeAsDate && DateTimeUtil.IsZeroTime(cell)) ? dialect.DateLiteralFormat : dialect.DateTimeLiteralFromat;
                        value = ContractsUtil.FormatNumberAsDateUnsafe(cell, format);
                    }
                    else if (mode == Mode.AllowTextDates || mode == Mode.Loose)
                    {
                        if (cell.IsText)
                        {
                            value = cell.Content;
                        }
                        else if ((cell is Morph.FSContracts.Cell.Number number) && NumberUtil.IsWholeNumber(number.Item) && number.Item > 0) // whole numbers might be intended to be datetime serial numbers without being formatted as dates.
                        {
                            value = number.Item.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                    break;

                case DbColumnType.Boolean:
                    if (cell.IsBoolean)
                    {
                        value = ((Morph.FSContracts.Cell.Boolean)cell).Item ? dialect.TrueLiteral : dialect.FalseLiteral;
                    }
                    else
                    {
                        value = null;
                    }
                    break;
                case DbColumnType.UUID:
                    if (cell.IsText)
                    {
                        value = cell.Content;
                    }
                    else
                    {
                        value = null;
                    }
                    break;

                case DbColumnType.Other:
                case DbColumnType.Text:
                    value = cell.Content;
                    break;
                default:
                    throw new UnsupportedEnumValueException(columnType); 
            }

            // Loose fallback: a Number cell 3 in a Boolean column produced null above and now
            // becomes the cell's content.
            if (value == null && mode == Mode.Loose)
                value = cell.Content;
            return value;
        }

#nullable disable
        public static string CellToLiteral(SqlDialectBase dialect, Morph.FSContracts.Cell cell, DbColumnType columnType, Mode mode)
        {
            var value = CellToLiteralValue(dialect, cell, columnType, mode);
            if(value == null)
            {
                return "NULL";
            }
            // Continuing that example, the Loose content for a Number or Boolean column is quoted
            // as text, because writing it bare would not be a valid number or boolean literal.
            if (mode == Mode.Loose && (columnType == DbColumnType.Number || columnType == DbColumnType.Boolean) && !IsCellCompatible(cell, columnType))
                return dialect.TextLiteral(value, true);
            return StringToLiteral(dialect, value, columnType, true);
        }

#nullable disable
        /// <summary>
        /// Expects value already in the form CellToLiteralValue produces. Number and Boolean text
        /// is returned unchanged, so it is not quoted or checked here.
        /// </summary>
        public static string StringToLiteral(SqlDialectBase dialect, string value, DbColumnType columnType, bool escapeQuotesInText)
        {
            switch (columnType)
            {
                case DbColumnType.Number:
                    return value;

                case DbColumnType.Date:
                case DbColumnType.DateTime:
                    // Length is the only hint of a time part here. A 10-character yyyy-MM-dd
                    // string is shorter than 14 and becomes a date literal, while the same date
                    // with HH:mm:ss appended is 19 characters and becomes a datetime literal.
                    if (columnType == DbColumnType.Date || (dialect.TreatTimestampsWithZeroTimeAsDate && value.Length < 14))
                        return dialect.DateLiteral(value);
                    else
                        return dialect.DateTimeLiteral(value);

                case DbColumnType.Boolean:
                    return value;

                case DbColumnType.Other:
                case DbColumnType.Text:
                case DbColumnType.UUID:
                    return dialect.TextLiteral(value, escapeQuotesInText);
                default:
                    throw new UnsupportedEnumValueException(columnType);
            }
        }

        /// <summary>
        /// Infers the column type from the evaluated cell, so it returns only the bare value with
        /// no quoting. An empty result returns an empty string, and a value Strict mode rejects
        /// throws.
        /// </summary>
        public static string ParameterToLiteralValue(SqlDialectBase dialect, ParameterBase parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));
            if (!parameter.IsEvaluated)
                throw new Exception("Parameter " + parameter.Name + " is not evaluated");
            var cell = parameter.Result.Value;
            DbColumnType columnType;
            // Checked first, so a date parameter is always formatted as a Date, whatever kind of
            // cell it holds.
            if (parameter is DateParameter)
            {
                columnType = DbColumnType.Date;
            }
            else if (cell.IsNothing) columnType = DbColumnType.Other;
            else if (cell.IsNumber) columnType = DbColumnType.Number;
            else if (cell.IsBoolean) columnType = DbColumnType.Boolean;
            else if (cell.IsText) columnType = DbColumnType.Text;
            else if (cell.IsError) throw new Exception($"Parameter {parameter.Name} evaluates to error \"{parameter.EvaluatedErrorValue}\"!");
            else columnType = DbColumnType.Other;

            // The Other type chosen above for an empty cell is not used, because this returns
            // before conversion.
            if(cell.IsNothing) return string.Empty;

            var result = CellToLiteralValue(dialect, cell, columnType, Mode.Strict);
            if (result == null)
                throw new Exception("Parameter " + parameter.Name + " does not have a valid literal value");
            return result;
        }

        /// <summary>
        /// Uses Loose mode, so any non-empty, non-error cell gives some text. Empty and error cells
        /// give an empty string rather than an exception.
        /// </summary>
        public static string ParameterToLiteralValue(SqlDialectBase dialect, ParameterBase parameter, DbColumnType columnType)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));
            if (!parameter.IsEvaluated)
                throw new Exception("Parameter " + parameter.Name + " is not evaluated");
            var cell = parameter.Result.Value;
            // A date parameter bound to a non-date column is replaced by its own string form, so
            // it converts as text instead of as a date serial.
            if (parameter is DateParameter p)
            {
                if (columnType != DbColumnType.Date && columnType != DbColumnType.DateTime)
                    cell = Morph.FSContracts.Cell.NewText(p.EvaluatedValueToString());
            }

            var result = CellToLiteralValue(dialect, cell, columnType, Mode.Loose);
            if (result == null)
                result = string.Empty;
            return result;
        }

        /// <summary>
        /// Unlike ParameterToLiteralValue, this rejects error results up front and returns a
        /// complete literal, with NULL for an empty value. It uses AllowTextDates so text date
        /// parameters still reach date columns.
        /// </summary>
        public static string ParameterToLiteral(SqlDialectBase dialect, ParameterBase parameter, DbColumnType columnType)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));
            if (!parameter.IsEvaluated)
                throw new Exception("Parameter " + parameter.Name + " is not evaluated");
            if (parameter.IsEvaluatedError) throw new Exception($"Parameter {parameter.Name} evaluates to error \"{parameter.EvaluatedErrorValue}\"!");
            var cell = parameter.Result.Value;
            if (parameter is DateParameter p)
            {
                if (columnType != DbColumnType.Date && columnType != DbColumnType.DateTime)
                    // This doesnt even have to be a date string
                    cell = Morph.FSContracts.Cell.NewText(p.EvaluatedValueToString());
            }
            return CellToLiteral(dialect, cell, columnType, Mode.AllowTextDates);
        }

        public static string? CellToLiteralValue(SqlDialectBase dialect, Morph.FSContracts.Cell cell, ConditionValueDataType dataType, Mode mode)
        {
            return CellToLiteralValue(dialect, cell, ConvertDataType(dataType), mode);
        }

        public static string CellToLiteral(SqlDialectBase dialect, Morph.FSContracts.Cell cell, ConditionValueDataType dataType, Mode mode)
        {
            return CellToLiteral(dialect, cell, ConvertDataType(dataType), mode);
        }

        public static string StringToLiteral(SqlDialectBase diallect, string value, ConditionValueDataType dataType, bool escapeQuotesInText)
        {
            return StringToLiteral(diallect, value, ConvertDataType(dataType), escapeQuotesInText);
        }

        public static string ParameterToLiteralValue(SqlDialectBase dialect, ParameterBase parameter, ConditionValueDataType dataType)
        {
            return ParameterToLiteralValue(dialect, parameter, ConvertDataType(dataType));
        }

        /// <summary>
        /// Only these six condition types are mapped; any other value throws
        /// UnsupportedEnumValueException.
        /// </summary>
        [SuppressMessage("Style", "IDE0072:Add missing cases", Justification = "Other is specified below")]
        internal static DbColumnType ConvertDataType(ConditionValueDataType conditionDataType)
        {
            return conditionDataType switch
            {
                ConditionValueDataType.Number => DbColumnType.Number,
                ConditionValueDataType.Date => DbColumnType.Date,
                ConditionValueDataType.DateTime => DbColumnType.DateTime,
                ConditionValueDataType.Text => DbColumnType.Text,
                ConditionValueDataType.UUID => DbColumnType.UUID,
                ConditionValueDataType.Unknown => DbColumnType.Other,
                _ => throw new UnsupportedEnumValueException(conditionDataType)
            };
        }
    }
}
