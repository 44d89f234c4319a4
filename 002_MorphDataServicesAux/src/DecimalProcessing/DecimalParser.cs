using System;
using System.Globalization;

namespace Morph.DataServices.Aux.DecimalProcessing;

/// <summary>
/// Parses a number written with the given decimal and thousand separators: an optional sign, digits with
/// thousand separators anywhere among those before the decimal separator, and one decimal separator; white
/// space around the number is allowed. Nothing else makes it a number.
/// </summary>
public static class DecimalParser
{
    private const int StackBufferLength = 128;

    public static bool TryParse(ReadOnlySpan<char> value, char decimalSeparator, char thousandSeparator, out decimal result)
    {
        Span<char> buffer = value.Length <= StackBufferLength ? stackalloc char[StackBufferLength] : new char[value.Length];
        int length = 0;
        bool hasDecimalSeparator = false;
        foreach (char c in value)
        {
            if (c == decimalSeparator && !hasDecimalSeparator)
            {
                hasDecimalSeparator = true;
                buffer[length++] = '.';
            }
            else if (c == thousandSeparator && c != decimalSeparator && !hasDecimalSeparator && length > 0 && IsDigit(buffer[length - 1]))
            {
                // a group separator stands only after a digit; it is dropped
            }
            else if (c == '.' || c == ',')
            {
                // a separator the options do not name
                result = 0m;
                return false;
            }
            else
            {
                buffer[length++] = c;
            }
        }

        return decimal.TryParse(buffer.Slice(0, length),
            NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture, out result);
    }

    private static bool IsDigit(char c) => c >= '0' && c <= '9';
}
