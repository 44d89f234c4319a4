using System;
using System.Data.Common;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.FSContracts;

namespace Morph.DataDrivers.Common.ProtoDataset;

/// <summary>
/// Extension methods for <see cref="IProtoColumn"/> to enable smoother DataDriver writing in C#.
/// </summary>
public static class ProtoColumnExtensions
{
    /// <summary>
    /// Adds a cell to this proto column.
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="cell"></param>
    public static void AddFromCell(this IProtoColumn protoColumn, Cell cell)
    {
        // Text, number, boolean and error map one to one. Any other case is accepted only if it is
        // nothing and otherwise throws.
        switch (cell)
        {
            case Cell.Text txt:
                protoColumn.Add(txt.Item);
                break;
            case Cell.Number n:
                protoColumn.Add(n.Item);
                break;
            case Cell.Boolean b:
                protoColumn.Add(b.Item);
                break;
            case Cell.Error e:
                protoColumn.AddError(e.Item);
                break;
            default:
                if (cell.IsNothing)
                    protoColumn.AddNothing();
                else 
                    throw new UnsupportedCellTypeException(cell);
                break;
        }
    }

    /// <summary>
    /// <para>Parses the string in to numeric value (if possible) and adds it to proto column. If a text string is provided and can not be
    /// recognized as numeric, it adds the string as it is.</para>
    /// <para>Use this method if the engine supports weakly-typed conventions and values.</para>
    /// <para>Leading and trailing whitespaces are allowed.</para>
    /// <para>Empty strings are translated to nothing.</para>
    /// <para>Numbers with leading zeros that take more than one character are added as text, for example 00001000 will be kept as text.
    /// An exception is zero with a decimal separator, which will be kept as 0.0</para>
    /// <para>Parsing is performed by invariant culture and dot (.) is supported as decimal separator.</para>
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="str"></param>
    public static void AddParse(this IProtoColumn protoColumn, string str)
    {
        // This overload uses the invariant culture with '.' as the separator, so results do not
        // depend on the machine's culture.
        AddParse(protoColumn, str, System.Globalization.CultureInfo.InvariantCulture, '.');
    }


    /// <summary>
    /// <para>Parses the string in to numeric value (if possible) and adds it to proto column. If a text string is provided and can not be
    /// recognized as numeric, it adds the string as it is.</para>
    /// <para>Use this method if the engine supports weakly-typed conventions and values.</para>
    /// <para>Leading and trailing whitespaces are allowed.</para>
    /// <para>Empty strings are translated to nothing.</para>
    /// <para>Numbers with leading zeros that take more than one character are added as text, for example 00001000 will be kept as text.
    /// An exception is zero with a decimal separator, which will be kept as 0.0</para>
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="str"></param>
    /// <param name="culture">The culture used to parse numbers.</param>
    /// <param name="separatorChar">The decimal separator character.</param>
    public static void AddParse(this IProtoColumn protoColumn, string str, System.Globalization.CultureInfo culture, char separatorChar)
    {
        // Null and empty both become nothing, but a string of spaces only reaches the parse, fails
        // and is kept as text.
        if (string.IsNullOrEmpty(str))
            protoColumn.AddNothing();
        else
        {
            char chr = str[0];
            // Only strings that start like a number are parsed; anything else stays text. A
            // leading zero followed by another digit keeps codes such as "00001000" as text, while
            // "0.5" and "0" still parse.
            if ((char.IsDigit(chr) || chr == '-' || chr == separatorChar || chr == ' ') && !(chr == '0' && str.Length > 1 && char.IsDigit(str[1])))
            {
                // Exponents, currency symbols and parentheses are not allowed, so "1e5" stays
                // text. Thousands separators are accepted, so "1,000" becomes 1000 under the
                // invariant culture.
                if (decimal.TryParse(str, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign
                    | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, culture, out decimal result))
                    protoColumn.Add(result);
                else
                    protoColumn.Add(str);
            }
            else
                protoColumn.Add(str);
        }
    }

    /// <summary>
    /// Adds an object, depending on its type, including DBNull values.
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="obj"></param>
    /// <param name="convertEmptyStringToNothing"></param>
    public static void AddObject(this IProtoColumn protoColumn, object obj, bool convertEmptyStringToNothing)
    {
        AddObject(protoColumn, obj, convertEmptyStringToNothing, false);
    }

    /// <summary>
    /// <para>Adds an object, depending on its type. </para>
    /// <para>Depending on the data source engine may not all types be supported without running into an error.</para>
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="cell"></param>
    /// <param name="convertEmptyStringToNothing"></param>
    /// <param name="addOutOfRangeAsText"></param>
    /// <param name="dateTimeOffsetConversionMode">Conversion method for <see cref="DateTimeOffset"/> parameters.</param>
    public static void AddObject(this IProtoColumn protoColumn, object cell, bool convertEmptyStringToNothing, bool addOutOfRangeAsText,
        DateTimeOffsetConversionMode dateTimeOffsetConversionMode = DateTimeOffsetConversionMode.ConvertToUtc)
    {
        // Null and DBNull both become nothing, so drivers need not tell a missing value from a
        // database null.
        if (cell == null)
            protoColumn.AddNothing();
        else
        {
            switch (cell)
            {
                case DBNull: protoColumn.AddNothing(); break;
                case bool b: protoColumn.Add(b); break;
                // Binary data has no cell type, so it is stored as an error instead of throwing.
                case byte[]: protoColumn.AddError(SR.UnrecognizedOrUnsupportedValue); break;
                case float fl: AddFloat(protoColumn, fl, addOutOfRangeAsText); break;
                case double db: AddDouble(protoColumn, db, addOutOfRangeAsText); break;
                case decimal dc: protoColumn.Add(dc); break;
                case System.Numerics.BigInteger bi: AddBigInteger(protoColumn, bi, addOutOfRangeAsText); break;
                case string strng:
                    // Only an exact empty string is turned into nothing. Whitespace strings are
                    // kept as text.
                    if (strng == string.Empty && convertEmptyStringToNothing)
                        protoColumn.AddNothing();
                    else
                        protoColumn.Add(strng); break;
                case byte n1: protoColumn.Add(Convert.ToInt64(n1)); break;
                case sbyte n2: protoColumn.Add(Convert.ToInt64(n2)); break;
                case short n3: protoColumn.Add(Convert.ToInt64(n3)); break;
                case int n4: protoColumn.Add(Convert.ToInt64(n4)); break;
                case long n5: protoColumn.Add(Convert.ToInt64(n5)); break;
                case ushort n6: protoColumn.Add(Convert.ToInt64(n6)); break;
                case uint n7: protoColumn.Add(Convert.ToInt64(n7)); break;
                // Convert.ToInt64 throws OverflowException for ulong values above long.MaxValue,
                // so such values are added as decimal instead.
                case ulong n8: if (n8 <= long.MaxValue) protoColumn.Add(Convert.ToInt64(n8)); else protoColumn.Add(Convert.ToDecimal(n8)); break;
                case System.DateOnly d: AddDateOnly(protoColumn, d); break;
                case System.DateTime dt: AddDateTime(protoColumn, dt); break;
                case System.DateTimeOffset dto: AddDateTimeOffset(protoColumn, dto, dateTimeOffsetConversionMode); break;
                // An error cell passed as an object keeps its message instead of falling through
                // to ToString.
                case Cell.Error e: protoColumn.AddError(e.Item); break;

                // Any unmatched type is stored through ToString, which follows the current culture
                // for types that format by culture.
                default: protoColumn.Add(cell.ToString()); break; // other would be simply added as a string
            }
        }
    }


    /// <summary>
    /// Adds double value taking care of double.NaN and double.Infinity or double-s out of decimal range.
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="d"></param>
    /// <param name="addOutOfRangeAsText"></param>
    public static void AddDouble(this IProtoColumn protoColumn, double d, bool addOutOfRangeAsText)
    {
        // Values outside the decimal range cannot be stored as numbers, so they go to the text or
        // error paths below. This includes NaN and both infinities.
        if (ConverterHelper.doubleCanBeConvertedToDecimal(d))
            protoColumn.Add(Convert.ToDecimal(d));
        else
        {
            // The invariant culture keeps the text identical on every machine, for example
            // "Infinity" or "1E+30".
            string dstr = d.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (addOutOfRangeAsText)
                protoColumn.Add(dstr);
            else
            {
                // NaN is reported as not a number, while infinities and too-large values are
                // reported as out of range.
                if (double.IsNaN(d))
                    protoColumn.AddError(SR.CannotBeConvertedToNumber + dstr);
                else
                    protoColumn.AddError(SR.ValueOutOfRangeForDecimal + dstr);
            }
        }
    }

    /// <summary>
    /// Adds float value taking care of float.NaN and float.Infinity.
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="f">Value to add.</param>
    /// <param name="addOutOfRangeAsText"></param>
    public static void AddFloat(this IProtoColumn protoColumn, float f, bool addOutOfRangeAsText)
    {
        // Float follows the same rules as AddDouble. Values that cannot become a decimal go to
        // text or an error depending on addOutOfRangeAsText.
        if (ConverterHelper.floatCanBeConvertedToDecimal(f))
            protoColumn.Add(Convert.ToDecimal(f));
        else
        {
            string fstr = f.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (addOutOfRangeAsText)
                protoColumn.Add(fstr);
            else
            {
                if (float.IsNaN(f))
                    protoColumn.AddError(SR.CannotBeConvertedToNumber + fstr);
                else
                    protoColumn.AddError(SR.ValueOutOfRangeForDecimal + fstr);
            }
        }
    }

    /// <summary>
    /// Adds a DateTime to this proto column.
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="dt"></param>
    public static void AddDateTime(this IProtoColumn protoColumn, System.DateTime dt)
    {
        // Dates are stored as OLE Automation date numbers, for example noon on 1900-01-01 becomes
        // 2.5. Dates outside that range become an error showing the date.
        if (ConverterHelper.dateTimeCanBeConvertedToOADate(dt))
            protoColumn.Add(Convert.ToDecimal(dt.ToOADate()));
        else
            protoColumn.AddError(SR.DateTimeOutOfOARange + dt.ToString("yyyy-MM-dd HH:mm:ss"));
    }

    /// <summary>
    /// Adds a DateOnly to this proto column.
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="d"></param>
    public static void AddDateOnly(this IProtoColumn protoColumn, System.DateOnly d)
    {
        // The error text uses the ISO date form so it reads the same in any culture.
        if (ConverterHelper.dateOnlyCanBeConvertedToOADate(d))
            protoColumn.Add(ConverterHelper.convertDateOnlyToOADate(d));
        else
            protoColumn.AddError(SR.DateOnlyOutOfOARange + d.ToString("yyyy-MM-dd"));
    }

    /// <summary>
    /// Adds a DateTimeOffset to this proto column.
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="dto"></param>
    /// <param name="dateTimeOffsetConversionMode"></param>
    public static void AddDateTimeOffset(this IProtoColumn protoColumn, System.DateTimeOffset dto, DateTimeOffsetConversionMode dateTimeOffsetConversionMode)
    {
        // The chosen mode decides which wall-clock time is kept. UTC and local convert the
        // instant, while DiscardTimezone drops the offset without shifting the time. Undefined enum
        // values throw.
        var dt = dateTimeOffsetConversionMode switch
        {
            DateTimeOffsetConversionMode.ConvertToUtc => dto.UtcDateTime,
            DateTimeOffsetConversionMode.ConvertToLocalTime => dto.LocalDateTime,
            DateTimeOffsetConversionMode.DiscardTimezone => dto.DateTime,
            _ => throw new UnsupportedEnumValueException(dateTimeOffsetConversionMode)
        };
        // The range is checked after the conversion, because shifting by the offset can move an
        // edge date out of the OLE Automation date range.
        if (ConverterHelper.dateTimeCanBeConvertedToOADate(dt))
            protoColumn.Add(Convert.ToDecimal(dt.ToOADate()));
        else
            protoColumn.AddError(SR.DateTimeOffsetOutOfOARange + dt.ToString("yyyy-MM-dd HH:mm:ss"));
    }

    /// <summary>
    /// Adds BigInteger value taking care of values out of decimal range.
    /// </summary>
    /// <param name="protoColumn"></param>
    /// <param name="bi">Value to add.</param>
    /// <param name="addOutOfRangeAsText"></param>
    public static void AddBigInteger(this IProtoColumn protoColumn, System.Numerics.BigInteger bi, bool addOutOfRangeAsText)
    {
        // This check guards the explicit cast, which would overflow for values beyond decimal's
        // roughly 7.9E28 limit.
        if (ConverterHelper.bigIntegerCanBeConvertedToDecimal(bi))
            protoColumn.Add((decimal)bi);
        else
        {
            string biStr = bi.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (addOutOfRangeAsText)
                protoColumn.Add(biStr);
            else
                protoColumn.AddError(SR.ValueOutOfRangeForDecimal + biStr);
        }
    }
}
