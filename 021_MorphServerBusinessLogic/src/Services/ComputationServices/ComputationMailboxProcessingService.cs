/*
 * Consumes messages from the computations mailbox and passes each one to the handlers registered
 * for its runtime type. Handlers are resolved from the service provider once in the constructor,
 * and then the service registers itself as the mailbox consumer. Agent report events are unwrapped
 * to their inner run session event, and computation session messages are used as they are; both
 * are handled against the Computation looked up by id. Any other message goes to the mailbox
 * handlers with no computation. A message is dropped silently if the computation is unknown or no
 * handler matches.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    /// <summary>
    /// Сервис для обработки событий из почтового ящика вычислительных сессий
    /// </summary>
    public class ComputationMailboxProcessingService
    : ICanConsumeAsync<ComputationMessageBase>
    {
        private readonly IComputationsCollection _computationsCollection;
        private readonly IComputationsMailboxService _computationsMailboxService;
        private readonly IEventBusPipe<ComputationMailboxProcessingService> _eventBusPipe;
        /// <summary>
        /// Both maps are keyed by message type and hold every handler for that type; they are built
        /// once and only read afterwards.
        /// </summary>
        private readonly IDictionary<Type, IComputationMessageHandler[]> _computationHandlers;
        private readonly IDictionary<Type, IComputationMailboxMessageHandler[]> _mailBoxHandlers;

        public ComputationMailboxProcessingService(IComputationsCollection computationsCollection
        , IComputationsMailboxService computationsMailboxService
        , [NotNull] IServiceProvider serviceProvider
        , [NotNull] IEventBusPipe<ComputationMailboxProcessingService> eventBusPipe)
        {
            _computationsCollection = computationsCollection;
            _computationsMailboxService = computationsMailboxService;
            _eventBusPipe = eventBusPipe;
            _computationHandlers = ServicesResolveHelper<IComputationMessageHandler>.ResolveAll(serviceProvider.GetServices<IComputationMessageHandler>());
            _mailBoxHandlers = ServicesResolveHelper<IComputationMailboxMessageHandler>.ResolveAll(serviceProvider.GetServices<IComputationMailboxMessageHandler>());

            // Registration comes last, after every field is assigned, so messages delivered right
            // away already find the handlers.
            computationsMailboxService.SetConsumer(this);
        }

        public async Task HandleAsync(ComputationMessageBase evt)
        {
            switch (evt)
            {
                // Handlers are looked up by the type of the inner RunSessionEvent, not by the type
                // of the report wrapper.
                case AgentRunSessionReportEvent reportEvent:
                    // The property pattern skips events that carry no computation id.
                    if (reportEvent.RunSessionEvent.ComputationId is { } computationId &&
                        _computationsCollection.TryGet(computationId, out Computation session) &&
                        _computationHandlers.TryGetValue(reportEvent.RunSessionEvent.GetType(), out IComputationMessageHandler[] handlers))
                    {
                        // Handlers run one at a time in array order, each awaited before the next,
                        // so an exception stops the handlers after it.
                        foreach (var handler in handlers)
                        {
                            await handler.HandleAsync(session, reportEvent.RunSessionEvent);
                        }
                    }

                    break;
                case ComputationSessionMessage computationSessionMessage:
                    if (_computationsCollection
                            .TryGet(computationSessionMessage.ComputationId, out Computation session2) &&
                        _computationHandlers.TryGetValue(evt.GetType(), out IComputationMessageHandler[] handlerz))
                    {
                        foreach (var handler in handlerz)
                        {
                            await handler.HandleAsync(session2, evt);
                        }
                    }

                    break;
                default:
                    // Messages that are neither reports nor session messages need no computation
                    // and go to the mailbox handlers.
                    if (_mailBoxHandlers.TryGetValue(evt.GetType(), out IComputationMailboxMessageHandler[] mailHandlers))
                    {
                        foreach (var handler in mailHandlers)
                        {
                            await handler.HandleAsync(evt);
                        }
                    }

                    break;
            }
        }

        public Task HandleException(ComputationMessageBase value, Exception ex)
        {
            // The exception is logged with the message type name and not rethrown, and a completed
            // task is returned.
            _eventBusPipe.LogException(ex, $"Error during {value.GetType().Name} message handling");
            return Task.CompletedTask;
        }
    }
}
