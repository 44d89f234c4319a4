/*
 * Event-bus handler that accepts only UserSessionStartedEvent and holds a journal service and
 * serializer for user actions not tied to a space.
 */
using System;
using Morph.Server.FSLogic.ActionsJournal;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.EventBusHandlers
{

    [Serializable]
    public sealed class JournalNonSpaceUserActionsCatcherEventHandler : QueuedSingleEventHandlerBase<EventBaseWithContext>
    {

        /// <summary>
        /// A new array is built on each read, so callers cannot change the handler's list.
        /// </summary>
        public override Type[] KnownMessageTypes => new[] {
            typeof(UserSessionStartedEvent),
        };

        internal IActionsJournalService actionsJournalService;
        internal UserActionsNonSpaceEventSerializer serializer;
    }
}
