/*
 * Passes updated outgoing SSL settings on to the agents orchestrator. The hub declares one event
 * type, and HandleAsync ignores any other message without error. It finishes synchronously and
 * returns a completed task.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    /// <summary>
    /// JetBrains annotation that tells code analysis the class is used even though nothing
    /// references it directly.
    /// </summary>
    [UsedImplicitly]
    public sealed class OutgoingSslSettingEventsHub : QueuedSingleEventHandlerBase<EventBase>
    {
        private readonly IAgentsOrchestrator _agentsOrchestrator;
        
        public OutgoingSslSettingEventsHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus, IAgentsOrchestrator agentsOrchestrator) : base(queue, directLogger, eventBus)
        {
            _agentsOrchestrator = agentsOrchestrator;
        }

        public override Task HandleAsync(EventBase message)
        {
            // The pattern match guards the call, so messages of any other type reach no service.
            if(message is OutgoingSslSettingsUpdatedEvent oEvent)
            {
                // Only the New settings from the event are sent; any previous value it may carry
                // is not used.
                _agentsOrchestrator.PropagateOutgoingSslSettings(oEvent.New);
            } 

            return Task.CompletedTask;
        }

        public override Type[] KnownMessageTypes
        {
            get
            {
                return new Type[]
                {
                    typeof(OutgoingSslSettingsUpdatedEvent),
                };
            }
        }
    }
}
