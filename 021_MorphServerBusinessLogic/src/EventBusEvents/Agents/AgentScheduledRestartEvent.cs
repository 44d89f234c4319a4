using System;

namespace Morph.Server.BusinessLogic.EventBusEvents.Agents;

/// <summary>
/// The restart of a failed worker's run-as account, scheduled by AgentsWatchdogEventHub to fire
/// RestartDelay after the failure (at RestartAtUtc).
/// </summary>
public sealed class AgentScheduledRestartEvent : AgentsEventBase
{
    public Guid RunAsAccountId { get; }
    public TimeSpan RestartDelay { get; }
    public DateTime RestartAtUtc { get; }

    public AgentScheduledRestartEvent(Guid runAsAccountId, TimeSpan restartDelay, DateTime restartAtUtc)
    {
        RunAsAccountId = runAsAccountId;
        RestartDelay   = restartDelay;
        RestartAtUtc   = restartAtUtc;
    }
}
