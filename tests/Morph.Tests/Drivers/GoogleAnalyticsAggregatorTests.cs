using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Analytics;
using Xunit;

namespace Morph.Tests.Drivers;

// The aggregator that holds one Google Analytics driver for the connector in use and switches it with the connector.
public class GoogleAnalyticsAggregatorTests
{
    // A switch to a connector of a service version no driver serves fails, drops the previous driver and is tried
    // again on the next call with that connector.
    [Fact]
    public async Task A_switch_to_a_connector_without_a_driver_leaves_no_driver_and_fails_again_when_repeated()
    {
        using var aggregator = new GoogleAnalyticsAggregator();
        await aggregator.UseConnectorAsync(new GoogleAnalyticsDataConnector { ServiceVersion = GoogleAnalyticsServiceVersion.AnalyticsV4 }, CancellationToken.None);
        var unknownVersion = new GoogleAnalyticsDataConnector { ServiceVersion = (GoogleAnalyticsServiceVersion)2 };

        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => aggregator.UseConnectorAsync(unknownVersion, CancellationToken.None));

        Assert.False(aggregator.IsAvailable);
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => aggregator.UseConnectorAsync(unknownVersion, CancellationToken.None));
    }
}
