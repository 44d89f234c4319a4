/*
 * Controls poller triggers in a server space. It covers initialization with a trigger data store,
 * creating or updating from a poller configuration, hosted executor messages, handover, worker
 * failure and shutdown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.Triggers;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IPollerController : ITriggerSourceController
{
    /// <summary>
    /// Unlike the event listener controller's InitializeAsync, this one also takes the triggers
    /// data store.
    /// </summary>
    Task InitializeAsync(IServerSpace space, ITriggersDataStore triggerDataStore);
    Task<TriggerDataModel> CreateNewOrUpdate(PollerConfiguration pollerConfiguration, CancellationToken ct);
    ValueTask ReceiveHostedExecutorMessageAsync(HostedExecutorMessageEnvelope msg);
    ValueTask InitiateHandoverAsync(InitiateHandoverReason reason);
    ValueTask WorkerFailedAsync(Guid agentInstanceId);
    ValueTask ShutdownAsync();
}
