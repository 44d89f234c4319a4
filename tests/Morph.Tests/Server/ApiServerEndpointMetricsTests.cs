using System;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Tests.CSContracts;
using Xunit;

namespace Morph.Tests.Server;

// The API server keeps each endpoint's metrics as XML and, read back, counts the requests of the last 24 hours.
[Collection(LocalTimeZoneCollection.Name)]
public class ApiServerEndpointMetricsTests
{
    [Fact]
    public void A_request_read_back_west_of_utc_still_counts_in_the_last_24_hours()
    {
        var zone = Environment.GetEnvironmentVariable("TZ");
        try
        {
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();

            var now = DateTime.UtcNow;
            var metrics = new ApiServerEndpointMetrics();
            metrics.IncrementLastRequest(now.AddHours(-20));

            var read = ApiServerEndpointMetrics.FromXml(metrics.ToXml());

            Assert.Equal(1, read.GetCalculated(now).Last24H);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }
}
