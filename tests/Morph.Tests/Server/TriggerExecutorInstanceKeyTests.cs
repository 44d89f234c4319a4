using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Xunit;

namespace Morph.Tests.Server;

// The executor key travels between the server and the trigger host as text: it must come back as the same key
// (space, hook id, task or service owner), and a text that is no key is refused.
public class TriggerExecutorInstanceKeyTests
{
    [Fact]
    public void Executor_keys_round_trip_through_their_text()
    {
        var taskKey = new TriggerExecutorInstanceKey("sales:eu", CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(Guid.NewGuid())));
        var serviceKey = new TriggerExecutorInstanceKey("default", CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service));

        var taskBack = TriggerExecutorInstanceKey.FromString(taskKey.AsString());
        Assert.Equal(taskKey, taskBack);
        Assert.Equal("sales:eu", taskBack.SpaceNameNormalized);
        Assert.True(TriggerExecutorInstanceKey.FromString(serviceKey.AsString()).TriggerHookId.TriggerOwner.IsService);
        Assert.Throws<FormatException>(() => TriggerExecutorInstanceKey.FromString("not-a-key"));
    }
}
