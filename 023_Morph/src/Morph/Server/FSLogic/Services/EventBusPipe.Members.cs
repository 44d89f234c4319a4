using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.Scheduler;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Services
{
    public partial class EventBusPipe
    {
        public EventBusPipe(string serviceName, IEventBusService eventBusService)
        {
            this.serviceName = serviceName;
            this.eventBusService = eventBusService;
        }

        public void EnqueueEvent(EventBase evnt) => eventBusService.EnqueueEvent(evnt);

        public Task<AwaitableCommandResult<TResultData>> AwaitEvent<TResultData>(AwaitableCommandBase<TResultData> evnt) => eventBusService.AwaitCommand(evnt);

        internal void enqueueLogEvent(Morph.Scheduler.LogObject logObject) => eventBusService.EnqueueEvent(new ServerLogMessageEvent(serviceName, logObject));

        public void LogInfo(string message) => enqueueLogEvent(Morph.Scheduler.LogObject.NewText(LogLevel.NewRegular(LogDomainType.Info), message));

        public void LogError(string message) => enqueueLogEvent(Morph.Scheduler.LogObject.NewText(LogLevel.Error, message));

        public void LogException(Exception ex, string message) => enqueueLogEvent(Morph.Scheduler.LogObject.NewException(LogLevel.Error, ex, message));

        public void LogDebug(string message) => enqueueLogEvent(Morph.Scheduler.LogObject.NewText(LogLevel.Debug, message));

        public void LogMulti(LogLevel level, IEnumerable<string> lines) => enqueueLogEvent(Morph.Scheduler.LogObject.NewText(level, string.Join(Environment.NewLine, lines)));

        public void LogWarn(string message) => enqueueLogEvent(Morph.Scheduler.LogObject.NewText(LogLevel.Warning, message));

        public void LogObject(Morph.Scheduler.LogObject logObject) => enqueueLogEvent(logObject);
    }

    public partial class EventBusPipe<T>
    {
        public EventBusPipe(IEventBusService eventBusService) : base(typeof(T).Name, eventBusService)
        {
            this.eventBusService = eventBusService;
        }
    }
}
