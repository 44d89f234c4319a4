using System;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// A line of the server log sent over the event bus, tagged with the service that wrote it.
    /// </summary>
    [Serializable]
    public sealed class ServerLogMessageEvent : SystemEventBase
    {
        public ServerLogMessageEvent(string source, LogObject logObject)
        {
            this.Source = source;
            this.LogObject = logObject;
        }

        public string Source { get; }

        public LogObject LogObject { get; }
    }
}
