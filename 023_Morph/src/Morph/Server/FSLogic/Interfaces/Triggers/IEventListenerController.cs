/*
 * Controls event listener triggers in a server space. It covers initialization, creating or
 * updating from a listener configuration, hosted executor messages, handover, worker failure and
 * shutdown.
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
public interface IEventListenerController : ITriggerSourceController
{
    Task InitializeAsync(IServerSpace space);
    Task<TriggerDataModel> CreateNewOrUpdate(ListenerConfiguration listenerConfiguration, CancellationToken ct);
    ValueTask ReceiveHostedExecutorMessageAsync(HostedExecutorMessageEnvelope msg);
    ValueTask InitiateHandoverAsync(InitiateHandoverReason reason);
    /// <summary>
    /// Identifies the failed worker by its agent instance id.
    /// </summary>
    ValueTask WorkerFailedAsync(Guid agentInstanceId);
    ValueTask ShutdownAsync();
}
