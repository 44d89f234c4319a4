/*
 * Routes queued role-assignment commands to the matching IRoleAssignmentCommandsHandler method and
 * completes each command's awaitable with that method's result. HandleAsync picks the handler
 * method by the command's runtime type and passes both to the inherited Q helper. Q skips the call
 * if the command was already cancelled. KnownMessageTypes names the same seven command types the
 * switch handles. LogException decides which failures reach the base logger.
 */
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers;

public class RoleAssignmentAwaitableHandler : ValdelioEventHandlerBase<AwaitableCommandBase>
{
    /// <summary>
    /// Does the actual role-assignment work; every case in HandleAsync delegates to one of its
    /// methods.
    /// </summary>
    private readonly IRoleAssignmentCommandsHandler _roleAssignmentCommandsHandler;

    public RoleAssignmentAwaitableHandler(IRoleAssignmentCommandsHandler roleAssignmentCommandsHandler,
                                          IMailboxQueue<AwaitableCommandBase> queue,
                                          IServerLogger directLogger,
                                          IEventBusService eventBus)
        : base(queue, directLogger, eventBus)
    {
        _roleAssignmentCommandsHandler = roleAssignmentCommandsHandler;
    }

    public override async Task HandleAsync(AwaitableCommandBase message)
    {
        // A message whose type has no case falls through, and this handler sets no result,
        // cancellation or exception on it.
        switch (message)
        {
            // --------------------- role assignment

            case SetUserRoleAssignmentAwaitableCommand setRoleAssignmentV2Request:
                // The method group converts to QCallback, so the handler method must take
                // (InitiatorContext, request, CancellationToken) and return a Task of the
                // command's result type. A mismatch fails at compile time.
                await Q(setRoleAssignmentV2Request,
                    _roleAssignmentCommandsHandler.SetUserRoleAssignmentAsync).ConfigureAwait(false);
                break;

            case SetUserGroupRoleAssignmentAwaitableCommand setUserGroupRoleAssignmentV2Request:
                await Q(setUserGroupRoleAssignmentV2Request, _roleAssignmentCommandsHandler.SetUserGroupRoleAssignmentAsync)
                    .ConfigureAwait(false);
                break;

            case DeleteUserRoleAssignmentAwaitableCommand deleteRoleAssignmentV2Request:
                await Q(deleteRoleAssignmentV2Request, _roleAssignmentCommandsHandler.DeleteUserRoleAssignmentAsync)
                    .ConfigureAwait(false);
                break;

            case DeleteUserGroupRoleAssignmentAwaitableCommand deleteUserGroupRoleAssignmentV2Request:
                await Q(deleteUserGroupRoleAssignmentV2Request,
                    _roleAssignmentCommandsHandler.DeleteUserGroupRoleAssignmentAsync).ConfigureAwait(false);
                break;

            case DeleteEntireSpaceRoleAssignmentsAwaitableCommand deleteEntireSpaceRoleAssignmentsV2Request:
                await Q(deleteEntireSpaceRoleAssignmentsV2Request,
                    _roleAssignmentCommandsHandler.DeleteEntireSpaceRoleAssignmentsAsync).ConfigureAwait(false);
                break;

            case EnrollUserMultipleSpacesAwaitableCommand request:
                await Q(request, _roleAssignmentCommandsHandler.EnrollUserIntoMultipleSpacesAsync).ConfigureAwait(false);
                break;

            case DeleteUserGroupRoleAssignmentInAllSpacesAwaitableCommand request:
                await Q(request, _roleAssignmentCommandsHandler.DeleteUserGroupAssignmentInAllSpacesAsync).ConfigureAwait(false);
                break;
        }
    }
    
    public override void LogException(AwaitableCommandBase evnt, Exception ex)
    {
        // Identity-management failures other than WrongUserAccountStateException are dropped
        // without logging, and every other exception goes to the base logger.
        switch (ex)
        {
            // Kept above the IdentityManagementException case so that, if this type derives from
            // it, it is still logged instead of silenced.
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
    /// Mirrors the switch cases in HandleAsync one for one. A type listed here without a case would
    /// be accepted but not acted on.
    /// </summary>
    public override Type[] KnownMessageTypes => [
        typeof(SetUserRoleAssignmentAwaitableCommand),
        typeof(SetUserGroupRoleAssignmentAwaitableCommand),
        typeof(DeleteUserRoleAssignmentAwaitableCommand),
        typeof(DeleteUserGroupRoleAssignmentAwaitableCommand),
        typeof(DeleteEntireSpaceRoleAssignmentsAwaitableCommand),
        typeof(EnrollUserMultipleSpacesAwaitableCommand),
        typeof(DeleteUserGroupRoleAssignmentInAllSpacesAwaitableCommand)
    ];
}
