using System;

namespace Morph.CSContracts.Util
{
    public static partial class DateTimeUtil
    {
        /// <summary>
        /// The date an OLE Automation date number stands for (whole part days from 1899-12-30, fraction the time
        /// of day); false, and the date left as it was, for a number outside the date range.
        /// </summary>
        public static bool TryConvertOADate(decimal number, ref DateTime value)
        {
            if (!ContractsUtil.IsOADate(number))
            {
                return false;
            }
            value = DateTime.FromOADate((double)number);
            return true;
        }

        /// <summary>
        /// The date the numeric text of an OLE Automation date stands for (see ParseOADateNullable); false, and
        /// the date left as it was, for a text that is no number in the date range.
        /// </summary>
        public static bool TryParseOADate(string text, ref DateTime value)
        {
            DateTime? date = ParseOADateNullable(text);
            if (date == null)
            {
                return false;
            }
            value = date.Value;
            return true;
        }
    }
}
