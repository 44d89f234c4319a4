/*
 * Turns each incoming context-carrying event into a full journal record and hands it to the
 * actions journal service, which queues it for the audit trail. The hub reads messages from a
 * typed mailbox queue supplied to its base class. HandleAsync does the conversion and enqueue for
 * every message it receives, with no filtering of its own. KnownMessageTypes names the user-facing
 * events this hub declares: tasks, local, SFTP and remote file and folder actions, connectors,
 * repository passwords, catalog items and results, issues, boards, sessions, gateway endpoints,
 * webhooks, web automation and custom API endpoints.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Boards.Issues.Events;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.ActionsJournal;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Events.ConnectorEvents;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    /// <summary>
    /// Handler which journals (persists) user related actions on server to talk with auditing functions.
    /// </summary>
    public class JournalUserActionsEventHandlerHub : QueuedSingleEventHandlerBase<EventBaseWithContext>
    {
        /// <summary>
        /// Builds the journal record from an event and its context; it is used only inside
        /// HandleAsync.
        /// </summary>
        private readonly EventBaseWithContextSerializer _serializer;
        /// <summary>
        /// Receives finished journal records; records are enqueued rather than written inline, so
        /// handling returns once the record is queued.
        /// </summary>
        private readonly IActionsJournalService _actionsJournalService;

        /// <summary>
        /// Queue, logger and event bus go to the base class; only the serializer and journal
        /// service are kept here.
        /// </summary>
        public JournalUserActionsEventHandlerHub(IMailboxQueue<EventBaseWithContext> queue, IServerLogger directLogger, EventBaseWithContextSerializer serializer, IActionsJournalService actionsJournalService, IEventBusService eventBus) : base(queue, directLogger, eventBus)                
        {
            _serializer = serializer;
            _actionsJournalService = actionsJournalService;
        }


        /// <summary>
        /// Serialization runs synchronously before the enqueue, so a serializer exception faults
        /// the task and nothing is queued; an enqueue failure also surfaces through the awaited
        /// task.
        /// </summary>
        public override async Task HandleAsync(EventBaseWithContext message)
        {
            await _actionsJournalService.EnqueueEventRecordAsync(_serializer.ToJournalEventFullRecord(message));
        }

        /// <summary>
        /// Each read returns a new array. HandleAsync does not check types, so this list is the
        /// only place in the class where the journaled event types are named.
        /// </summary>
        public override Type[] KnownMessageTypes
        {
            get
            {
                // The order of entries has no effect within this class; the blank lines only group
                // events by area.
                return new Type[]
                {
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
                    typeof(FolderHiddenEvent),
                    typeof(FolderUnhiddenEvent),


                    typeof(SftpFileUploadStartedEvent),
                    typeof(SftpFileUploadFinishedEvent),
                    typeof(SftpFileDownloadStartedEvent),                    
                    typeof(SftpFileRenamedEvent),
                    typeof(SftpFileDeletedEvent),
                    typeof(SftpFolderCreatedEvent),
                    typeof(SftpFolderRenamedEvent),
                    typeof(SftpFolderDeletedEvent),

                    typeof(RemoteFileUploadFinishedEvent),
                    typeof(RemoteFileDownloadStartedEvent),
                    typeof(RemoteFileRenamedEvent),
                    typeof(RemoteFileDeletedEvent),
                    typeof(RemoteFolderCreatedEvent),
                    typeof(RemoteFolderRenamedEvent),
                    typeof(RemoteFolderDeletedEvent),

                    typeof(ConnectorCreatedEvent),
                    typeof(ConnectorUpdatedEvent),
                    typeof(ConnectorDeletedEvent),                    

                    typeof(RepositoryWritePasswordChangedEvent),
                    typeof(RepositoryReadPasswordChangedEvent),
                    
                    typeof(CatalogItemCanceledEvent),
                    typeof(CatalogItemTriggeredEvent),
                    
                    typeof(IssueCreatedEvent),
                    typeof(IssueDeletedEvent),
                    typeof(IssueUpdatedEvent),

                    typeof(CatalogItemCreatedEvent),
                    typeof(CatalogItemDeletedEvent),
                    typeof(CatalogItemUpdatedEvent),

                    typeof(CatalogDirectoryCreatedEvent),
                    typeof(CatalogDirectoryDeletedEvent),
                    typeof(CatalogDirectoryUpdatedEvent),
                    
                    typeof(CatalogResultDatasetRetrievedEvent),
                    typeof(CatalogResultDatasetDownloadStartedEvent),
                    typeof(CatalogResultFileDownloadStartedEvent),
                    
                    typeof(SqlQueryResultDatasetRetrievedEvent),

                    typeof(BoardOpenedEvent),

                    typeof(UserSessionStartedEvent),
                    typeof(UserSessionClosedEvent),

                    typeof(GatewayEndpointCreatedEvent),
                    typeof(GatewayEndpointUpdatedEvent),
                    typeof(GatewayEndpointDeletedEvent),
                    typeof(GatewayEndpointTaskBoundChangedEvent),
                    typeof(GatewayEndpointQueueClearedEvent),

                    typeof(WebhookReceivedEvent),
                    
                    typeof(WebAutomationWebTaskCreated),
                    typeof(WebAutomationWebTaskUpdated),
                    typeof(WebAutomationWebTaskDeleted),
                    typeof(WebAutomationOrphanWebTaskDeleted),
                    typeof(WebAutomationWebTaskSynced),

                    typeof(CustomApiServerEndpointCreated),
                    typeof(CustomApiServerEndpointUpdated),
                    typeof(CustomApiServerEndpointDeleted),
                    typeof(CustomApiServerEnvironmentChangedEvent),
                    typeof(CustomApiServerEndpointEnabled),
                    typeof(CustomApiServerEndpointDisabled)
                };
            }
        }


    }
}
