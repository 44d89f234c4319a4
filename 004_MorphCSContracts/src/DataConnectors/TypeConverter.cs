/*
 * Converts raw values read from data sources into Cell values, and maps .NET column types to
 * connector column types and display formats. ObjectToCell converts a single value. The
 * ObjectsToCells overloads fill a reusable Cell buffer from a row, sending float and double
 * through ConvertFloat and ConvertDouble with an error option the caller chooses.
 * CreateErrorMessage builds a message after reading a field from a DbDataReader has already
 * failed. TypeToFormat chains TypeToDbColumnType into DbColumnTypeToFormat.
 */
using Morph.FSContracts;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;

namespace Morph.CSContracts.DataConnectors;

public static class TypeConverter
{
    /// <summary>
    /// Returns a number when ConverterHelper allows the decimal conversion; otherwise the value's
    /// invariant-culture text becomes either a text cell or an error. The text option is checked
    /// before NaN, so with ConvertToText a NaN value gives the text "NaN" rather than an error.
    /// </summary>
    public static Cell ConvertFloat(float value, FloatingPointConversionErrorOption floatingPointConversionErrorOption)
    {
        if (ConverterHelper.floatCanBeConvertedToDecimal(value))
        { return Cell.NewNumber(Convert.ToDecimal(value)); }

        var valueAsString = value.ToString(CultureInfo.InvariantCulture);

        if (floatingPointConversionErrorOption == FloatingPointConversionErrorOption.ConvertToText)
        { return Cell.NewText(valueAsString); }

        if (float.IsNaN(value))
        { return Cell.NewError("{LNG|DataConnector|FloatingPointConversionError1|Value is undefined (NaN):}" + valueAsString); }

        // Any value that reaches this line and isn't NaN gets the "infinite" message.
        return Cell.NewError("{LNG|DataConnector|FloatingPointConversionError2|Value is infinite (too large):}" + valueAsString);
    }

    /// <summary>
    /// Same steps as ConvertFloat, applied to a double.
    /// </summary>
    public static Cell ConvertDouble(double value, FloatingPointConversionErrorOption floatingPointConversionErrorOption)
    {
        if (ConverterHelper.doubleCanBeConvertedToDecimal(value))
        { return Cell.NewNumber(Convert.ToDecimal(value)); }

        var valueAsString = value.ToString(CultureInfo.InvariantCulture);

        if (floatingPointConversionErrorOption == FloatingPointConversionErrorOption.ConvertToText)
        { return Cell.NewText(valueAsString); }

        if (double.IsNaN(value))
        { return Cell.NewError("{LNG|DataConnector|FloatingPointConversionError1|Value is undefined (NaN):}" + valueAsString); }

        return Cell.NewError("{LNG|DataConnector|FloatingPointConversionError2|Value is infinite (too large):}" + valueAsString);
    }

    /// <summary>
    /// Turns a failed field read into a message. It always returns a string, even when probing the
    /// reader fails, because the outer catch returns the message of that new exception.
    /// </summary>
    public static string CreateErrorMessage(Exception initialException, System.Data.Common.DbDataReader reader, int ordinal)
    {
        try
        {
            // A cast failure on a decimal or int column is read again as a double so the message
            // can show the value.
            if (initialException is InvalidCastException &&
                (reader.GetFieldType(ordinal) == typeof(decimal) || reader.GetFieldType(ordinal) == typeof(int)))
            {
                var doubleValue = reader.GetDouble(ordinal);

                if (!ConverterHelper.doubleCanBeConvertedToDecimal(doubleValue))
                { return "{LNG|DataConnector|FloatingPointConversionError2|Value is infinite (too large):}" + doubleValue.ToString(); }
                else
                { return "{LNG|DataConnector|CellValueIsNonNumeric1}" + doubleValue.ToString() + "{LNG|DataConnector|CellValueIsNonNumeric2}"; }
            }

            // When a decimal column overflows, the raw value is tried first as text and then as a
            // double.
            if (initialException is OverflowException &&
                reader.GetFieldType(ordinal) == typeof(decimal))
            {
                try
                {
                    var value = reader.GetString(ordinal);
                    return "{LNG|DataConnector|FloatingPointConversionError2|Value is infinite (too large):}" + value;
                }
                catch (Exception)
                {
                    // If the double read also fails, the original exception is rethrown, and the
                    // outer catch returns its message.
                    try
                    {
                        var doubleValue = reader.GetDouble(ordinal);
                        return "{LNG|DataConnector|FloatingPointConversionError2|Value is infinite (too large):}" + doubleValue.ToString();
                    }
                    catch (Exception)
                    { throw initialException; }
                }
            }

            if (initialException is ArgumentOutOfRangeException && reader.GetFieldType(ordinal) == typeof(DateTime))
            { return "{LNG|DataConnector|InvalidDateTimeValueInDataSource}"; }

            return initialException.Message;
        }
        catch (Exception generatedException)
        { return generatedException.Message; }
    }

    /// <summary>
    /// Null and DBNull become Cell.Nothing. Float and double always use ProduceError. An empty
    /// string becomes Nothing only when convertEmptyStringToNothing is set. Every integer type goes
    /// through decimal. Byte arrays become an error cell, and an incoming Cell.Error is kept as it
    /// is. Any other object becomes its ToString text.
    /// </summary>
    public static void ObjectToCell(object? o, ref Cell cell, bool convertEmptyStringToNothing)
    {
        if (o == null || o is DBNull) { cell = Cell.Nothing; }
        else if (o is float)
        {
            var floatValue = (float)o;
            cell = ConvertFloat(floatValue, FloatingPointConversionErrorOption.ProduceError);
        }
        else if (o is double)
        {
            var doubleValue = (double)o;
            cell = ConvertDouble(doubleValue, FloatingPointConversionErrorOption.ProduceError);
        }
        else if (o is decimal) { cell = Cell.NewNumber((decimal)o); }
        else if (o is string sourceValue) { cell = sourceValue == string.Empty && convertEmptyStringToNothing ? Cell.Nothing : Cell.NewText(sourceValue); }
        else if (o is byte || o is sbyte || o is short || o is int || o is long || o is ushort || o is uint || o is ulong) { cell = Cell.NewNumber(Convert.ToDecimal(o)); }
        else if (o is DateOnly dateOnlyValue) { cell = ConverterHelper.convertDateOnly(dateOnlyValue); }
        else if (o is DateTime dateTimeValue) { cell = ConverterHelper.convertDateTime(dateTimeValue); }
        else if (o is DateTimeOffset dateTimeOffsetValue) { cell = ConverterHelper.convertDateTimeOffset(dateTimeOffsetValue); }
        else if (o is bool) { cell = Cell.NewBoolean((bool)o); }
        else if (o is BigInteger bigIntegerValue) { cell = ConverterHelper.convertBigInteger(bigIntegerValue, false); }
        else if (o is byte[]) { cell = Cell.NewError("{LNG|DataConnector|ByteArrayConversion1}"); }
        else if (o is Cell.Error errorValue) { cell = errorValue; }
        else { cell = Cell.NewText(o.ToString()); }
    }

    /// <summary>
    /// Reuses cells when it is long enough and allocates only when it is null or too short, so
    /// slots past the returned count can hold old cells. Example: cells of length 10 with 4 values
    /// fills cells[0..3] and returns 4, so callers should use the return value, not cells.Length.
    /// </summary>
    public static int ObjectsToCells(IList<object?> values, ref Cell[] cells, bool convertEmptyStringToNothing)
    {
        if (cells == null || values.Count > cells.Length)
        { cells = new Cell[values.Count]; }

        for (var i = 0; i < values.Count; i++)
        { ObjectToCell(values[i], ref cells[i], convertEmptyStringToNothing); }

        return values.Count;
    }

    /// <summary>
    /// Converts values starting at firstValueIndex into cells starting at index 0. Example: 5
    /// values with firstValueIndex 2 give l = 3, and cells[0..2] come from values[2..4].
    /// </summary>
    public static int ObjectsToCells(IList<object> values, ref Cell[] cells, int firstValueIndex, bool convertEmptyStringToNothing, FloatingPointConversionErrorOption floatingPointConversionErrorOption)
    {
        var l = values.Count - firstValueIndex;

        if (cells == null || l > cells.Length)
        { cells = new Cell[l]; }

        for (var i = 0; i < l; i++)
        {
            var o = values[i + firstValueIndex];

            // Unlike ObjectToCell, floating-point values here follow the caller's error option.
            if (o is float)
            {
                var floatValue = (float)o;
                cells[i] = ConvertFloat(floatValue, floatingPointConversionErrorOption);
            }
            else if (o is double)
            {
                var doubleValue = (double)o;
                cells[i] = ConvertDouble(doubleValue, floatingPointConversionErrorOption);
            }
            else { ObjectToCell(o, ref cells[i], convertEmptyStringToNothing); }
        }

        return l;
    }

    /// <summary>
    /// Picks values by the indexes in vector, so cells[i] comes from values[vector[i]], and the
    /// returned count is vector.Length.
    /// </summary>
    public static int ObjectsToCells(IList<object?> values, ref Cell[] cells, int[] vector, bool convertEmptyStringToNothing, FloatingPointConversionErrorOption floatingPointConversionErrorOption)
    {
        if (cells == null || vector.Length > cells.Length)
        { cells = new Cell[vector.Length]; }

        for (var i = 0; i < vector.Length; i++)
        {
            // An index at or past the end of values gives null, which becomes Cell.Nothing.
            // Example: with 5 values, vector [3, 0, 7] sets cells[2] to Nothing.
            var o = values.Count > vector[i] ? values[vector[i]] : null;

            if (o is float)
            {
                var floatValue = (float)o;
                cells[i] = ConvertFloat(floatValue, floatingPointConversionErrorOption);
            }
            else if (o is double)
            {
                var doubleValue = (double)o;
                cells[i] = ConvertDouble(doubleValue, floatingPointConversionErrorOption);
            }
            else { ObjectToCell(o, ref cells[i], convertEmptyStringToNothing); }
        }

        return vector.Length;
    }

    /// <summary>
    /// Types are compared exactly, so a nullable type such as int? doesn't equal typeof(int) and
    /// falls through to Other.
    /// </summary>
    public static DbColumnType TypeToDbColumnType(Type t)
    {
        if (t == typeof(short) || t == typeof(int) || t == typeof(long) ||
            t == typeof(ushort) || t == typeof(uint) || t == typeof(ulong) ||
            t == typeof(decimal) || t == typeof(float) || t == typeof(double) ||
            t == typeof(byte) || t == typeof(sbyte))
        { return DbColumnType.Number; }

        if (t == typeof(bool))
        { return DbColumnType.Boolean; }

        // Date is never returned here, so TypeToFormat maps DateTime and DateTimeOffset to
        // the date-and-time format.
        if (t == typeof(DateTime) || t == typeof(DateTimeOffset))
        { return DbColumnType.DateTime; }

        if (t == typeof(Guid))
        { return DbColumnType.UUID; }

        if (t == typeof(char) || t == typeof(string) || t == typeof(Guid))
        { return DbColumnType.Text; }

        return DbColumnType.Other;
    }

    public static ColumnFormat DbColumnTypeToFormat(DbColumnType dbColumnType)
    {
        switch (dbColumnType)
        {
            case DbColumnType.Date: return ColumnFormat.DateYYYYMMDD_DashSeparated;
            case DbColumnType.DateTime: return ColumnFormat.DateDDMMMYYYYHHMMSS;
            default: return ColumnFormat.NoFormat;
        }
    }

    /// <summary>
    /// Example: typeof(DateTime) maps to DbColumnType.DateTime and then to DateDDMMMYYYYHHMMSS,
    /// while typeof(string) maps to Text and then to NoFormat.
    /// </summary>
    public static ColumnFormat TypeToFormat(Type type) => DbColumnTypeToFormat(TypeToDbColumnType(type));
}
