using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers;
using Xunit;

namespace Morph.Tests.Server;

// A server task starts a workflow only while it is enabled and under its simultaneous-run limit (the API gives the
// limit as -1 for unlimited); a trigger keeps its data between runs in the space's trigger data store.
public class ServerJobTests
{
    [Fact]
    public void A_task_is_runnable_while_enabled_and_under_its_run_limit()
    {
        var job = new ServerJob();
        job.Enable();
        job.SimultaneousRuns = SimultaneousRuns.ParseRaw(2);
        Assert.True(job.IsRunnable(1));
        Assert.False(job.IsRunnable(2));

        job.SimultaneousRuns = SimultaneousRuns.ParseRaw(-1);
        Assert.Equal(-1, job.SimultaneousRuns.AsRawValue());
        Assert.True(job.IsRunnable(100));

        job.Disable();
        Assert.False(job.IsRunnable(0));
    }

    [Fact]
    public async Task A_trigger_recalls_what_it_remembered_until_it_is_removed()
    {
        var store = new TriggersDataStore();
        var hook = CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(Guid.NewGuid()));
        var other = CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(Guid.NewGuid()));
        var execution = TriggerExecutionId.FromString(Guid.NewGuid().ToString());

        await store.RememberAsync(hook, execution, "cursor-1", CancellationToken.None);
        await store.RememberAsync(hook, execution, "cursor-2", CancellationToken.None);

        var recalled = await store.TryRecallAsync(hook, execution, Guid.Empty, CancellationToken.None);
        Assert.Equal("cursor-2", Assert.IsType<DataStoreRecallResult.Data>(recalled).raw);
        Assert.True((await store.TryRecallAsync(other, execution, Guid.Empty, CancellationToken.None)).IsNoData);

        await store.RemoveAsync(hook, CancellationToken.None);
        Assert.True((await store.TryRecallAsync(hook, execution, Guid.Empty, CancellationToken.None)).IsNoData);
    }
}
