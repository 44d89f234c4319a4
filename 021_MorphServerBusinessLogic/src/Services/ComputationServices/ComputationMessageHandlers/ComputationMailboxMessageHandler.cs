using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers
{
    /// <summary>
    ///     Base class for message handlers.
    /// </summary>
    public abstract class
        ComputationMailboxMessageHandler<TEvent> : MessageHandlerBase<TEvent>, IComputationMailboxMessageHandler
        where TEvent : class
    {
        /// <summary>
        /// The cast uses "as", so a message of another type reaches the typed handler as null
        /// instead of throwing here.
        /// </summary>
        public async Task HandleAsync(object message)
        {
            // Callers are expected to route only types listed in KnownMessageTypes.
            await HandleTypedAsync(message as TEvent);
        }

        /// <summary>
        ///     Handles the typed asynchronous.
        /// </summary>
        /// <param name="message">The message.</param>
        protected abstract Task HandleTypedAsync(TEvent message);
    }
}
