using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.Interfaces
{
    public interface IDelayedEventEmitter
    {
        Task EmitDelayedAsync(EventBase @event, DateTime emitOnUtc, string userTag);

        Task CancelDelayedAsync(string userTag);

        bool IsTaskPending(string userTag);
    }
}
