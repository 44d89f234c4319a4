using System;
using System.Globalization;
using Morph.DataDrivers.ExtendedMorphSdk.Mappers;
using Xunit;

namespace Morph.Tests.Drivers;

public class DtoMapperUtilTests
{
    [Fact]
    public void A_local_date_is_written_year_month_day()
    {
        var saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var date = new DateTime(2024, 12, 31, 12, 0, 0, DateTimeKind.Local);

            Assert.Equal("2024/12/31", DtoMapperUtil.ToLocalDateString(date));
        }
        finally { CultureInfo.CurrentCulture = saved; }
    }
}
