/*
 * Event-bus handler that takes space-related user-action events (task, file, folder, connector and
 * repository password changes) and holds a journal service and serializer for them.
 */
using System;
using Morph.Server.FSLogic.ActionsJournal;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.EventBusHandlers
{

    [Serializable]
    public sealed class JournalSpaceRelatedUserActionsCatcherEventHandler : QueuedSingleEventHandlerBase<UserActionsSpaceRelatedEvent>
    {

        /// <summary>
        /// A new array is built on each read. To journal another action, add its event type here,
        /// grouped with its kind: tasks, files and folders, then connectors and repository
        /// passwords.
        /// </summary>
        public override Type[] KnownMessageTypes => new[] {
            typeof(TaskUpdatedEvent),
            typeof(TaskCreatedEvent),
            typeof(TaskDeletedEvent),
            typeof(TaskEnabledEvent),
            typeof(TaskDisabledEvent),
            typeof(TaskCanceledEvent),
            typeof(TaskTriggeredEvent),

            typeof(FileUploadFinishedEvent),
            typeof(FileDownloadStartedEvent),
            typeof(FileRenamedEvent),
            typeof(FileDeletedEvent),
            typeof(FolderCreatedEvent),
            typeof(FolderRenamedEvent),
            typeof(FolderDeletedEvent),

            typeof(ConnectorCreatedEvent),
            typeof(ConnectorUpdatedEvent),
            typeof(ConnectorDeletedEvent),
            typeof(RepositoryWritePasswordChangedEvent),
            typeof(RepositoryReadPasswordChangedEvent),
        };

        /// <summary>
        /// Internal fields, not constructor arguments: nothing in this class sets them, so they
        /// must be assigned before the handler is used.
        /// </summary>
        internal IActionsJournalService actionsJournalService;
        internal UserActionsSpaceRelatedEventSerializer serializer;
    }
}
