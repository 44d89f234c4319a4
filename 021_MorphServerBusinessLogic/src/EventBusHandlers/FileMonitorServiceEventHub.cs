/*
 * Routes two kinds of queued events to the file monitor service manager: a deleted space has its
 * monitoring removed, and a fired file monitor trigger has its notification invoked by space id
 * and trigger id.
 */
using Morph.Server.BusinessLogic.Services.FileMonitorService;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Events.FileMonitor;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public class FileMonitorServiceEventHub : QueuedSingleEventHandlerBase<EventBase>
    {
        private readonly IFileMonitorServiceManager _fileMonitorService;

        public FileMonitorServiceEventHub(
            IMailboxQueue<EventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus,
            IFileMonitorServiceManager fileMonitorService) : base(queue, directLogger, eventBus)
        {
            _fileMonitorService = fileMonitorService;
        }

        public override async Task HandleAsync(EventBase message)
        {
            // Each call is awaited before HandleAsync returns; events of any other type fall
            // through and do nothing.
            switch (message)
            {
                case SpaceDeletedEvent @event:
                    await _fileMonitorService.RemoveSpace(@event.SpaceName).ConfigureAwait(false);
                
                    break;

                // The trigger event carries both ids needed to find the notification to run.
                case FileMonitorTriggeredEvent fileChangedEvent:
                    await _fileMonitorService.InvokeNotificationAsync(fileChangedEvent.SpaceId,fileChangedEvent.TriggerId);

                    break;
            }
        }

        /// <summary>
        /// Declares the two event types the switch handles.
        /// </summary>
        public override Type[] KnownMessageTypes => new[]
        {
            typeof(FileMonitorTriggeredEvent),
            typeof(SpaceDeletedEvent)
        };
    }
}
