/*
 * Chooses the time bucket for grouping dates, from year down to single date; YearWeekISO uses ISO
 * weeks.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Facets
{
    public enum TimePeriodsMode
    {
        [Description("Year")]
        Year = 0,

        [Description("Year-Quarter")]
        YearQuarter,

        [Description("Year-Month")]
        YearMonth,

        [Description("Year-Week ISO")]
        YearWeekISO,

        [Description("Date")]
        Date
    }
}
