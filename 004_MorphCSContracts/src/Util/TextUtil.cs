/*
 * Converts between the DecimalSeparator and ThousandSeparator enums and their characters, and
 * builds a CultureInfo whose number format uses a chosen pair of separators. The enum overloads
 * reduce to characters and then call CreateCultureInfo(char, char). That method is the one place
 * that rejects equal separators or an unsupported decimal character. A Default thousand separator
 * is resolved from the decimal character, so the two are always chosen together.
 */
using System.Globalization;
using Morph.CSContracts.Exceptions;

namespace Morph.CSContracts.Util;

public static partial class TextUtil
{
    public static string DecimalSeparatorToString(DecimalSeparator separator)
    {
        return DecimalSeparatorToChar(separator).ToString();
    }

    public static char DecimalSeparatorToChar(this DecimalSeparator separator)
    {
        // Every value other than Comma maps to '.'.
        return separator == DecimalSeparator.Comma ? ',' : '.';
    }

    public static DecimalSeparator DecimalSeparatorFromChar(char ch, DecimalSeparator defaultSep)
    {
        if (ch == ',')
        {
            return DecimalSeparator.Comma;
        }

        // Characters other than ',' and '.' fall back to defaultSep rather than failing.
        return ch == '.' ? DecimalSeparator.Point : defaultSep;
    }

    public static string ThousandSeparatorToString(ThousandSeparator thousandSeparator, DecimalSeparator decimalSeparator)
    {
        return ThousandSeparatorToChar(thousandSeparator, decimalSeparator).ToString();
    }

    public static ThousandSeparator ThousandSeparatorFromChar(char ch, ThousandSeparator defaultSep)
    {
        if (ch == ',')
        {
            return ThousandSeparator.Comma;
        }

        if (ch == '.')
        {
            return ThousandSeparator.Point;
        }

        if (ch == ' ')
        {
            return ThousandSeparator.Space;
        }

        // Any character other than ',', '.' or ' ' yields defaultSep.
        return defaultSep;
    }

    public static char ThousandSeparatorToChar(this ThousandSeparator thousandSeparator,
                        DecimalSeparator decimalSeparator)
    {
        return ThousandSeparatorToChar(thousandSeparator, DecimalSeparatorToChar(decimalSeparator));
    }

    public static char ThousandSeparatorToChar(ThousandSeparator thousandSeparator, char decimalSeparator)
    {
        switch (thousandSeparator)
        {
            // Default picks the grouping that pairs with the decimal character: ',' gives ' ' (as
            // in 1 234,5) and '.' gives ',' (as in 1,234.5).
            case ThousandSeparator.Default:
                if (decimalSeparator == ',')
                {
                    return ' ';
                }

                if (decimalSeparator == '.')
                {
                    return ',';
                }

                // No default can be chosen for any other decimal character, so the call throws
                // instead of guessing.
                throw new ArgumentException(StringUtil.InQuotes(decimalSeparator.ToString()) + ThomNotSupported, ArgName);

            case ThousandSeparator.Comma:
                return ',';

            case ThousandSeparator.Point:
                return '.';

            case ThousandSeparator.Space:
                return ' ';

            // No thousand separator: a character no number text holds, so digits are never grouped.
            case ThousandSeparator.None:
                return '\0';

            default:
                throw new UnsupportedEnumValueException(thousandSeparator);
        }
    }

    public static CultureInfo CreateCultureInfo(DecimalSeparator decimalSeparator,
                                                ThousandSeparator thousandSeparator)
    {
        return CreateCultureInfo(DecimalSeparatorToChar(decimalSeparator),
                                 ThousandSeparatorToChar(thousandSeparator, decimalSeparator));
    }

    public static CultureInfo CreateCultureInfo(char decimalSeparator, ThousandSeparator thousandSeparator)
    {
        return CreateCultureInfo(decimalSeparator,
                                 ThousandSeparatorToChar(thousandSeparator, decimalSeparator));
    }

    public static CultureInfo CreateCultureInfo(char decimalSeparator, char thousandSeparator)
    {
        // This check runs first, so a Point decimal with a Point thousand separator ('.' and '.')
        // throws before any culture is built; identical separators would make grouped numbers
        // ambiguous.
        if (decimalSeparator == thousandSeparator)
        {
            throw new ArgumentException(DecimalSepEqualsThomSepMsg);
        }

        // The '.' and ',' pair matches the invariant culture's number format, so that shared
        // instance is returned instead of a new one.
        if (decimalSeparator == '.' && thousandSeparator == ',')
        {
            return CultureInfo.InvariantCulture;
        }

        // Other pairs get a fresh culture with its own NumberFormatInfo; for example, Comma with
        // Default becomes ',' for decimals and ' ' for groups. A None thousand separator puts '\0'
        // into NumberGroupSeparator.
        if (decimalSeparator == ',' || decimalSeparator == '.')
        {
            return new CultureInfo(string.Empty)
            {
                NumberFormat =
                    new NumberFormatInfo
                    {
                        NumberDecimalSeparator = decimalSeparator.ToString(),
                        NumberGroupSeparator = thousandSeparator.ToString()
                    }
            };
        }

        // A decimal character other than ',' or '.' is rejected, and the message quotes that
        // character.
        throw new ArgumentException(UnsupportedDecimalSepMsg
                                    + StringUtil.InDoubleQuotes(decimalSeparator.ToString()));
    }
}
