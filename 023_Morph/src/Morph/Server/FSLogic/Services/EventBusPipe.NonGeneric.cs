using System;
using System.Collections.Concurrent;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// Event bus pipe that can be used by services as their local event handling facility
    /// and forward events to the global event bus.
    /// </summary>
    [Serializable]
    public partial class EventBusPipe : IEventBusPipe
    {
        // ReSharper disable InconsistentNaming
        internal string serviceName;
        /// <summary>
        /// This is where events go on to the global bus, and serviceName marks them with their
        /// source.
        /// </summary>
        internal IEventBusService eventBusService;
        // ReSharper restore InconsistentNaming
    }
}
