using System;
using System.Text;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// A set of helper functions used globally in the application to encode values
    /// to a certain format.
    /// </summary>
    public static class ConvertHelper
    {
        private const int Base36 = 36;
        private const string Chars36Upper = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private static readonly string Chars36Lower = Chars36Upper.ToLower(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Converts value to a string representation using 36-based numbering system
        /// </summary>
        public static string ToBase36Upper(long value)
        {
            return _ToBase36(Chars36Upper, value);
        }

        /// <summary>
        /// Converts value to a string representation using 36-based numbering system
        /// </summary>
        public static string ToBase36Lower(long value)
        {
            return _ToBase36(Chars36Lower, value);
        }

        /// <summary>
        /// Emits digits most-significant first. For example, 35 gives "Z", 36 gives "10" and 1295
        /// gives "ZZ". Zero and negative values give an empty string.
        /// </summary>
        private static string _ToBase36(string set, long value)
        {
            var sb = new StringBuilder();
            while (value > 0)
            {
                sb.Insert(0, set[(int)(value % Base36)]);
                value /= Base36;
            }

            return sb.ToString();
        }

        private static readonly char[] padding = new char[] { '=' };

        /// <summary>
        /// Encodes a byte array to a string using URL-safe Base64 encoding
        /// </summary>
        /// <param name="input">Input byte array to encode</param>
        public static string ToBase64StringUrlSafe(this byte[] input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Trailing '=' padding is dropped, so one byte encodes as two characters ("AA")
            // instead of four ("AA==").
            return Convert.ToBase64String(input).TrimEnd(padding).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Decodes a string using URL-safe Base64 encoding into a byte array
        /// </summary>
        /// <param name="input">Input string to decode</param>
        public static byte[] FromBase64StringUrlSafe(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            input = input.Replace('_', '/').Replace('-', '+');
            // Restores the padding removed by the encoder: a remainder of 2 needs "==" and 3 needs
            // "=". A remainder of 1 is never valid base64 and makes FromBase64String throw
            // FormatException.
            switch (input.Length % 4)
            {
                case 2: input += "=="; break;
                case 3: input += "="; break;
            }

            return Convert.FromBase64String(input);
        }
    }
}
