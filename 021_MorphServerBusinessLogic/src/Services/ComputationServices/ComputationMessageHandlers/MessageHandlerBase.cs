/*
 * Gives the handler registry KnownMessageTypes, which by default holds only TEvent; derived
 * classes may override it.
 */
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers
{
    public abstract class MessageHandlerBase<TEvent> : IHasKnowMessageTypes
        where TEvent : class
    {
        public virtual Type[] KnownMessageTypes { get; } = [typeof(TEvent)];
    }
}
