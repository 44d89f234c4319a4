using System;
using System.Globalization;

namespace Morph.CSContracts.Util
{
    public static partial class DateTimeUtil
    {
        /// <summary>
        /// Writes the round-trip ("o") form that <see cref="ParseISO8601Date"/> reads.
        /// </summary>
        public static string ToISO8601Date(this DateTime value)
        {
            return value.ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
