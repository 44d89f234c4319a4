using System;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// OLE Automation dates (days from 1899-12-30, as dates are stored in number cells) read from a decimal.
    /// </summary>
    public static class DecimalOADateExtensions
    {
        /// <summary>
        /// True for a number that is a valid OLE Automation date (see ContractsUtil.IsOADate).
        /// </summary>
        public static bool IsOADate(this decimal number)
        {
            return ContractsUtil.IsOADate(number);
        }

        /// <summary>
        /// The date the number stands for; null for a number outside the date range.
        /// </summary>
        public static DateTime? OADateToDateTimeNullable(this decimal number)
        {
            return ContractsUtil.IsOADate(number) ? DateTime.FromOADate((double)number) : null;
        }
    }
}
