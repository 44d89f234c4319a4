using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events.FileMonitor
{
    /// <summary>
    /// A file watch of the file monitor service fired in a space (the space named by its id): the id of the service
    /// trigger that watches the file, by which the file monitor finds the subscriptions to notify.
    /// </summary>
    [Serializable]
    public sealed class FileMonitorTriggeredEvent : SystemEventBase
    {
        public FileMonitorTriggeredEvent(string spaceId, CompositeTriggerSourceId triggerId)
        {
            this.SpaceId = spaceId;
            this.TriggerId = triggerId;
        }

        public string SpaceId { get; }

        public CompositeTriggerSourceId TriggerId { get; }
    }
}
