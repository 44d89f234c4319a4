/*
 * Declares a trigger coordinator's lifecycle and intake: initialization with a server space and a
 * trigger data store, start of processing, shutdown, and methods that enqueue hosted executor
 * messages, worker failures and events or begin a handover.
 */
using System;
using System.Threading.Tasks;

using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.FSLogic.Interfaces.Triggers
{
    public interface ITriggerCoordinator
    {
        Task InitializeAsync(IServerSpace space, ITriggersDataStore triggerDataStore);
        Task StartProcessingAsync(); // start processing coordinator events in a queue
        Task ShutdownAsync();
        Task EnqueueHostedExecutorMessageAsync(HostedExecutorMessageEnvelope envelope);
        Task EnqueueWorkerFailed(Guid agentInstanceId);
        Task InitiateHandoverAsync(InitiateHandoverReason reason);
        Task EnqueueEvent(EventBase @event);
    }
}
