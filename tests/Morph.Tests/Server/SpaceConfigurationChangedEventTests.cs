using System;
using Morph.Server.FSLogic.Events;
using Xunit;

namespace Morph.Tests.Server;

// A space configuration change carries both sides, so the hubs can compare the old and the new settings.
public class SpaceConfigurationChangedEventTests
{
    [Fact]
    public void Change_event_gives_the_space_the_time_and_both_configurations()
    {
        var before = new SpaceConfigurationsData(null, null, null, null);
        var after = new SpaceConfigurationsData(null, null, null, null);
        var at = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        var e = new SpaceConfigurationChangedEvent(before, after, at, "sales", null);

        Assert.Equal("sales", e.SpaceName);
        Assert.Equal(at, e.Timestamp);
        Assert.Same(before, e.Old);
        Assert.Same(after, e.New);
    }
}
