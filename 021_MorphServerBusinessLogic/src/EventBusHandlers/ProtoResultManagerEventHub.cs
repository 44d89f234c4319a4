/*
 * For each finished computation, asks the proto result manager to process the result and then
 * posts a ResultUploadedInResultManagerEvent to the computations mailbox. The posted event carries
 * the finished event's space name and computation id along with the processed result. Processing
 * and posting run strictly in that order inside one handler call.
 */
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Services;
using Morph.Server.BusinessLogic.Services;


namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public sealed class ProtoResultManagerEventHub : QueuedSingleEventHandlerBase<ComputationFinishedEvent>
    {
        private readonly IComputationsMailboxService _computationsMailboxService;
        private readonly IProtoResultManager _protoResultManager;

        public ProtoResultManagerEventHub(IMailboxQueue<ComputationFinishedEvent> queue, IServerLogger directLogger, IEventBusService eventBus, 
            IComputationsMailboxService computationsMailboxService, IProtoResultManager protoResultManager) : base(queue, directLogger, eventBus)
        {
            _computationsMailboxService = computationsMailboxService;
            _protoResultManager = protoResultManager;
        }

        /// <summary>
        /// Runs once for each ComputationFinishedEvent taken from the queue.
        /// </summary>
        public override async Task HandleAsync(ComputationFinishedEvent computationFinishedEvent)
        {
            // Process is synchronous; if it throws, no upload event is enqueued for this
            // computation.
            var result = _protoResultManager.Process(computationFinishedEvent);

            // The space name and computation id are copied from the incoming event, so the
            // follow-up event refers to the same computation. Awaiting makes an enqueue failure
            // fault this handler's task.
            await _computationsMailboxService.EnqueueAsync(new ResultUploadedInResultManagerEvent(computationFinishedEvent.SpaceName, computationFinishedEvent.ComputationId, result));
        }
    }
}
