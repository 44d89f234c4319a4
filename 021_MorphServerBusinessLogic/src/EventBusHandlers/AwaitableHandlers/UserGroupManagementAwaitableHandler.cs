/*
 * Dispatches queued user-group commands to IUserGroupCommandsHandler through the shared Q helper,
 * which completes or cancels each command's awaitable. The commands add an external group, patch
 * or delete one group, or delete groups by IdP. Logging silences IdentityManagementException
 * unless it is a WrongUserAccountStateException.
 */
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers;

public class UserGroupManagementAwaitableHandler : ValdelioEventHandlerBase<AwaitableCommandBase>
{
    /// <summary>
    /// Performs all user-group work; this class only routes requests to it.
    /// </summary>
    private readonly IUserGroupCommandsHandler _userGroupCommandsHandler;

    public UserGroupManagementAwaitableHandler(IUserGroupCommandsHandler userGroupCommandsHandler,
                                               IMailboxQueue<AwaitableCommandBase> queue,
                                               IServerLogger directLogger,
                                               IEventBusService eventBus)
        : base(queue, directLogger, eventBus)
    {
        _userGroupCommandsHandler = userGroupCommandsHandler;
    }

    public override async Task HandleAsync(AwaitableCommandBase message)
    {
        // Messages of any type not matched below return without result or cancellation being set.
        switch (message)
        {
            // ---------- user groups

            case AddExtUserGroupAwaitableRequest addExtUserGroupRequest:
                await Q(addExtUserGroupRequest, _userGroupCommandsHandler.AddExtUserGroupAsync).ConfigureAwait(false);
                break;

            case PatchUserGroupAwaitableRequest patchUserGroupRequest:
                await Q(patchUserGroupRequest, _userGroupCommandsHandler.PatchUserGroupAsync).ConfigureAwait(false);
                break;

            case DeleteUserGroupAwaitableRequest deleteUserGroupRequest:
                await Q(deleteUserGroupRequest, _userGroupCommandsHandler.DeleteUserGroupAsync).ConfigureAwait(false);
                break;

            // One request can remove several groups. MassDeleteUserGroups lacks the Async suffix
            // but must still return a Task of the result type to fit QCallback.
            case DeleteUserGroupsByIdPAwaitableRequest massDeleteUserGroupsRequest:
                await Q(massDeleteUserGroupsRequest, _userGroupCommandsHandler.MassDeleteUserGroups).ConfigureAwait(false);
                break;
        }
    }
    
    public override void LogException(AwaitableCommandBase evnt, Exception ex)
    {
        // Only IdentityManagementException that is not a WrongUserAccountStateException skips
        // logging.
        switch (ex)
        {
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
    /// Same four types as the switch in HandleAsync.
    /// </summary>
    public override Type[] KnownMessageTypes => [
        typeof(AddExtUserGroupAwaitableRequest),
        typeof(PatchUserGroupAwaitableRequest),
        typeof(DeleteUserGroupAwaitableRequest),
        typeof(DeleteUserGroupsByIdPAwaitableRequest)
    ];
}
