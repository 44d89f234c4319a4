/*
 * When a repository changes, asks the space mutable state service to drop the provider it holds
 * for that space. Handling is synchronous and returns a completed task.
 */
using Morph.Server.BusinessLogic.Services;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public sealed class RepositoryChangedEventHandler : QueuedSingleEventHandlerBase<RepositoryChangedEvent>
    {
        private readonly ISpaceMutableStateService _mutableStateService;

        public RepositoryChangedEventHandler(IMailboxQueue<RepositoryChangedEvent> queue, IServerLogger directLogger, IEventBusService eventBus,
            ISpaceMutableStateService mutableStateService
        ) : base(queue, directLogger, eventBus)
        {
            _mutableStateService = mutableStateService;
        }

        public override Task HandleAsync(RepositoryChangedEvent message)
        {
            // Any result of TryRemoveProvider is discarded, so the handler completes the same way
            // whether or not something was removed.
            _mutableStateService.TryRemoveProvider(message.Space);

            return Task.CompletedTask;
        }
    }
}
