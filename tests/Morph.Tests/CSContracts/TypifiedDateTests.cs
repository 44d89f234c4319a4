using System;
using System.Globalization;
using Morph.CSContracts;
using Xunit;

namespace Morph.Tests.CSContracts;

// A date picked in a date setting (TypifiedDate.DateValue) is stored as yyyy-MM-dd text and read back with the
// invariant culture, so a culture whose calendar counts other years (Thai Buddhist: 2024 is 2567) must store the
// Gregorian year.
public sealed class TypifiedDateTests
{
    [Fact]
    public void A_date_set_in_a_thai_culture_is_stored_with_its_gregorian_year_and_reads_back()
    {
        var saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            var date = new TypifiedDate(TypifiedDateType.Date) { DateValue = new DateTime(2024, 5, 1) };
            Assert.Equal("2024-05-01", date.Value);
            Assert.Equal(new DateTime(2024, 5, 1), date.DateValue);
        }
        finally { CultureInfo.CurrentCulture = saved; }
    }
}
