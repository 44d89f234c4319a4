/*
 * Adapts the event bus service to IEventBusPipe through explicit interface members. Events and
 * awaitable commands go straight to the service. Error, debug and warning calls, and exceptions,
 * are wrapped in a Scheduler LogObject with a fixed level and passed to enqueueLogEvent. LogInfo
 * and LogMulti defer to the class's own members.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Events;
using System;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    public partial class EventBusPipe<T> : EventBusPipe, IEventBusPipe<T>
    {
        internal IEventBusService eventBusService;

        void IEventBusPipe.EnqueueEvent(EventBase e) => eventBusService.EnqueueEvent(e);

        /// <summary>
        /// Unlike EnqueueEvent, this returns a task that completes with the command's result, and
        /// it goes through the base class's eventBusService.
        /// </summary>
        Task<AwaitableCommandResult<U>> IEventBusPipe.AwaitEvent<U>(AwaitableCommandBase<U> e) => base.eventBusService.AwaitCommand(e);

        void IEventBusPipe.LogInfo(string message) => LogInfo(message);
        void IEventBusPipe.LogError(string message) => enqueueLogEvent(Morph.Scheduler.LogObject.NewText(Morph.Scheduler.LogLevel.Error, message));
        void IEventBusPipe.LogException(Exception ex, string message) => enqueueLogEvent(Morph.Scheduler.LogObject.NewException(Morph.Scheduler.LogLevel.Error, ex, message));
        void IEventBusPipe.LogDebug(string message) => enqueueLogEvent(Morph.Scheduler.LogObject.NewText(Morph.Scheduler.LogLevel.Debug, message));
        void IEventBusPipe.LogWarn(string message) => enqueueLogEvent(Morph.Scheduler.LogObject.NewText(Morph.Scheduler.LogLevel.Warning, message));
        void IEventBusPipe.LogMulti(Morph.Scheduler.LogLevel level, IEnumerable<string> messages) => LogMulti(level, messages);
        /// <summary>
        /// A prebuilt LogObject is queued as given, keeping whatever level it already carries.
        /// </summary>
        void IEventBusPipe.LogObject(Morph.Scheduler.LogObject o) => enqueueLogEvent(o);
    }
}
