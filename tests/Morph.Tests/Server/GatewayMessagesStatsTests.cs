using System;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.WebHooks;
using Xunit;

namespace Morph.Tests.Server;

// The gateway message stats of a run session: the request is recorded, a confirmation is attached to it,
// a confirmation for an unknown run is dropped, and Forget hands the stats back and removes them.
public class GatewayMessagesStatsTests
{
    [Fact]
    public void Request_then_confirmation_are_kept_per_run_until_forgotten()
    {
        using var store = new TTLConcurrentDictionary<Guid, GatewayMessagesUsage>();
        var stats = new WebHookGatewayMessagesStatsService(store, TimeSpan.FromMinutes(5));
        var run = Guid.NewGuid();
        var unknownRun = Guid.NewGuid();

        stats.SaveRequestInfo(run, new RequestedMessagesUsageData("ep-1", 10, 3, false));
        stats.SaveConfirmationInfo(run, new ConfirmationMessagesUsageData("ep-1", 3, 3));
        stats.SaveConfirmationInfo(unknownRun, new ConfirmationMessagesUsageData("ep-1", 1, 1));

        var kept = stats.GetStats(run).Value;
        Assert.Equal(3, kept.Messages.Value.ReceivedMessagesCount);
        Assert.Equal(3, kept.Confirmation.Value.ACKMessagesCount);
        Assert.Null(stats.GetStats(unknownRun));

        Assert.NotNull(stats.Forget(run));
        Assert.Null(stats.GetStats(run));
    }
}
