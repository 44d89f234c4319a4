using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.EventBusHandlers
{
    /// <summary>
    /// Writes the log lines the services send over the bus (their event bus pipes) to the server log,
    /// at the time they were written and under the name of the service that wrote them.
    /// </summary>
    public sealed class ServerLogEventHub : QueuedSingleEventHandlerBase<ServerLogMessageEvent>
    {
        public ServerLogEventHub(IMailboxQueue<ServerLogMessageEvent> queue, IServerLogger directLogger, IEventBusService eventBus)
            : base(queue, directLogger, eventBus)
        {
        }

        public override Task HandleAsync(ServerLogMessageEvent message)
        {
            this.Logger.LogObjectWithDateTime(message.Timestamp.ToLocalTime(), message.LogObject, message.Source);
            return Task.CompletedTask;
        }
    }
}
