/*
 * When an identity provider is deleted, removes the user logins and then the user groups tied to
 * its id, by sending two awaitable requests through Pipe on the deleting user's behalf.
 */
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

public class IdPDeletedEventHandler : QueuedSingleEventHandlerBase<IdPDeletedEvent>
{
    public IdPDeletedEventHandler(
        IMailboxQueue<IdPDeletedEvent> queue,
        IServerLogger directLogger,
        IEventBusService eventBus)
        : base(queue, directLogger, eventBus)
    {
    }

    public override async Task HandleAsync(IdPDeletedEvent message)
    {
        // Logins are removed first, and group removal starts only after this await returns;
        // neither request can be cancelled because CancellationToken.None is passed.
        await Pipe
            .AwaitEvent(new DeleteUserLoginsByIdPAwaitableRequest(
                message.InitiatorContext,
                new DeleteUserLoginsByIdP(message.IdPId),
                CancellationToken.None))
            .ConfigureAwait(false);

        await Pipe
            .AwaitEvent(new DeleteUserGroupsByIdPAwaitableRequest(
                message.InitiatorContext,
                new DeleteUserGroupsByIdPRequest(message.IdPId),
                CancellationToken.None))
            .ConfigureAwait(false);
    }
}
