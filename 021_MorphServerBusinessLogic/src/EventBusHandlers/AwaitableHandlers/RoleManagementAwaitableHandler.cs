/*
 * Dispatches queued role commands to IRolesCommandsHandler through the shared Q helper, which
 * completes or cancels each command's awaitable. The commands cover create, patch and delete,
 * deleting all roles of a space, and recreating missing space roles. Failure logging uses the same
 * rule as the role-assignment handler: IdentityManagementException is silenced unless it is a
 * WrongUserAccountStateException.
 */
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers;

public class RoleManagementAwaitableHandler : ValdelioEventHandlerBase<AwaitableCommandBase>
{
    /// <summary>
    /// Target of every role command routed by HandleAsync.
    /// </summary>
    private readonly IRolesCommandsHandler _rolesCommandsHandler;

    public RoleManagementAwaitableHandler(IRolesCommandsHandler rolesCommandsHandler,
                                          IMailboxQueue<AwaitableCommandBase> queue,
                                          IServerLogger directLogger,
                                          IEventBusService eventBus)
        : base(queue, directLogger, eventBus)
    {
        _rolesCommandsHandler = rolesCommandsHandler;
    }

    public override async Task HandleAsync(AwaitableCommandBase message)
    {
        // Only the five listed command types are handled, and any other message returns without
        // its awaitable being touched.
        switch (message)
        {
            // ---------- roles

            case CreateRoleAwaitableCommand createRoleRequest:
                // Whatever CreateRoleAsync returns becomes the command's result. If it throws, the
                // exception leaves Q and HandleAsync and the command is not completed here.
                await Q(createRoleRequest, _rolesCommandsHandler.CreateRoleAsync).ConfigureAwait(false);
                break;

            case PatchRoleAwaitableCommand patchRoleRequest:
                await Q(patchRoleRequest, _rolesCommandsHandler.PatchRoleAsync).ConfigureAwait(false);
                break;

            case DeleteRoleAwaitableCommand deleteRoleRequest:
                await Q(deleteRoleRequest, _rolesCommandsHandler.DeleteRoleAsync).ConfigureAwait(false);
                break;

            case DeleteEntireSpaceRolesAwaitableCommand deleteEntireSpaceRolesRequest:
                await Q(deleteEntireSpaceRolesRequest, _rolesCommandsHandler.DeleteEntireSpaceRolesAsync)
                    .ConfigureAwait(false);
                break;

            case RecreateMissingSpaceRolesAwaitableCommand recreateMissingSpaceRolesRequest:
                // The space-roles command is routed to RecreateMissingRolesAsync, and its request
                // data passes through unchanged.
                await Q(recreateMissingSpaceRolesRequest, _rolesCommandsHandler.RecreateMissingRolesAsync)
                    .ConfigureAwait(false);
                break;
        }
    }
    
    public override void LogException(AwaitableCommandBase evnt, Exception ex)
    {
        switch (ex)
        {
            // Ordered before the IdentityManagementException case so this exception stays logged
            // even if it is a subtype of that one.
            case WrongUserAccountStateException:
                base.LogException(evnt, ex);
                break;
            case IdentityManagementException:
                break;
            default:
                base.LogException(evnt, ex);
                break;
        }
    }

    /// <summary>
    /// Must stay in step with the cases in HandleAsync.
    /// </summary>
    public override Type[] KnownMessageTypes => [
        typeof(CreateRoleAwaitableCommand),
        typeof(PatchRoleAwaitableCommand),
        typeof(DeleteRoleAwaitableCommand),
        typeof(DeleteEntireSpaceRolesAwaitableCommand),
        typeof(RecreateMissingSpaceRolesAwaitableCommand)
    ];
}
