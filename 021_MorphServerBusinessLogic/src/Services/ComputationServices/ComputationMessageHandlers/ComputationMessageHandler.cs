using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers
{
    /// <summary>
    ///     Base class for message handlers.
    /// </summary>
    public abstract class ComputationMessageHandler<TEvent> : MessageHandlerBase<TEvent>, IComputationMessageHandler
        where TEvent : class
    {
        /// <summary>
        /// The computation is passed alongside the message; a mismatched message type arrives in
        /// the typed handler as null.
        /// </summary>
        public async Task HandleAsync(Model.Computation computation, object message)
        {
            await HandleTypedAsync(computation, message as TEvent);
        }

        /// <summary>
        ///     Handles the typed asynchronous.
        /// </summary>
        /// <param name="message">The message.</param>
        protected abstract Task HandleTypedAsync(Model.Computation computation, TEvent message);
    }
}
