using System;
using System.Globalization;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Library.Evaluation.Functions
{
    public static partial class FunctionsDateTime
    {
        /// <summary>
        /// The abbreviated name of the month (1 to 12) in the current culture, the local
        /// counterpart of the English names the English display type gives.
        /// </summary>
        internal static string localMonth(int month) =>
            CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(month);

        /// <summary>
        /// The date of dateCell written with a .NET date format; a cell that is no valid date goes
        /// to defaultValueFn, and a format .NET refuses gives an error cell.
        /// </summary>
        public static Cell funFormatString(FSharpFunc<Unit, Cell> defaultValueFn, string format, Cell dateCell)
        {
            if (dateCell is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var date = DateTime.FromOADate(Convert.ToDouble(n1.Item));
                try
                {
                    return Cell.NewText(date.ToString(format, CultureInfo.InvariantCulture));
                }
                catch (FormatException)
                {
                    return Cell.NewError("'format' function: invalid format string");
                }
            }
            return defaultValueFn.Invoke(null);
        }
    }
}
