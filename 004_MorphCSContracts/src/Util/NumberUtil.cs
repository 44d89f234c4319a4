using System;
using System.Globalization;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Range checks and number parsing.
    /// </summary>
    public static class NumberUtil
    {
        /// <summary>
        /// True when value lies between min and max; each bound counts as inside unless excluded, so an index check
        /// reads IsBetween(index, 0, count - 1).
        /// </summary>
        public static bool IsBetween<T>(this T value, T min, T max, bool includeMin = true, bool includeMax = true)
            where T : IComparable<T>
        {
            int toMin = value.CompareTo(min);
            int toMax = value.CompareTo(max);
            return (includeMin ? toMin >= 0 : toMin > 0) && (includeMax ? toMax <= 0 : toMax < 0);
        }

        /// <summary>
        /// Moves value into [min, max]: below min it becomes min, above max it becomes max.
        /// </summary>
        public static void MakeBetween<T>(ref T value, T min, T max)
            where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                value = min;
            }
            else if (value.CompareTo(max) > 0)
            {
                value = max;
            }
        }

        /// <summary>
        /// The number the text holds (invariant culture first, then the current one), or null: the whole text must
        /// be the number, as every caller reads it (a header or field name "that reads as a number", a price that is
        /// an error when "non-numeric"); checkWhole is taken in both forms the callers pass.
        /// </summary>
        public static decimal? ParseTextToNumber(string text, bool checkWhole = false)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            return TryParse(text.Trim());
        }

        private static decimal? TryParse(string text)
        {
            const NumberStyles styles = NumberStyles.Float;
            if (decimal.TryParse(text, styles, CultureInfo.InvariantCulture, out decimal result)
                || decimal.TryParse(text, styles, CultureInfo.CurrentCulture, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// True when ParseTextToNumber finds a number in the text.
        /// </summary>
        public static bool IsTextNumeric(string text, bool checkWhole = false)
        {
            return ParseTextToNumber(text, checkWhole).HasValue;
        }

        public static bool IsEvenNumber(int number)
        {
            return number % 2 == 0;
        }

        public static bool IsWholeNumber(this decimal number)
        {
            return decimal.Truncate(number) == number;
        }

        public static bool IsWholeNumber(double number)
        {
            return Math.Truncate(number) == number;
        }

        /// <summary>
        /// The digits after the decimal point, trailing zeros left out: 1.250 gives 2.
        /// </summary>
        public static int CountDecimalPlaces(decimal number)
        {
            string text = (number / 1.0000000000000000000000000000m).ToString(CultureInfo.InvariantCulture);
            int point = text.IndexOf('.');
            return point < 0 ? 0 : text.Length - point - 1;
        }

        /// <summary>
        /// The number without its fractional part (towards zero).
        /// </summary>
        public static decimal TruncateDecimal(decimal number)
        {
            return decimal.Truncate(number);
        }
    }
}
