using System;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.Tests.CSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

// The SDK sends a shared connector's update with the save time the list gave it; the server takes it for its own
// stored (UTC) time to the second.
[Collection(LocalTimeZoneCollection.Name)]
public class SharedConnectorMapperTests
{
    [Fact]
    public void A_listed_connector_is_sent_back_with_its_utc_save_time_away_from_utc()
    {
        var zone = Environment.GetEnvironmentVariable("TZ");
        try
        {
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();

            var listed = SharedConnectorMapper.ToSharedConnector(new SharedConnectorDto { Id = Guid.NewGuid(), LastUpdated = "2026-12-16T10:00:00.123Z" });
            var sent = SharedConnectorMapper.ToUpdateRequestDto(new SharedConnectorUpdateRequest { ConnectorData = listed.ConnectorData, LastUpdated = listed.LastUpdated });

            Assert.Equal("2026-12-16T10:00:00", sent.LastUpdated);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }
}
