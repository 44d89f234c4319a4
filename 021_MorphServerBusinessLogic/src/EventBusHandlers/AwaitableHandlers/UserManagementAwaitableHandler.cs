/*
 * Dispatches user-management requests that arrive through the event bus mailbox. HandleAsync
 * matches the message type and hands the request, together with the matching command handler
 * method, to Q, awaiting it before returning. Account, login, internal-identity, batch-state and
 * permission commands are split across five injected command handlers. LogException narrows the
 * base class's logging so that identity-management failures stay out of the log while
 * wrong-account-state failures are still written.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers;

/// <summary>
/// Routes the account, login, internal password and server-wide permissions requests to their command handlers and completes each waiting
/// request with the handler's result. Messages not in KnownMessageTypes are ignored; succeeded sign-ins are
/// registered by IdPSucceededSigninEventHandler, wrong passwords by the password provider itself.
/// </summary>
public class UserManagementAwaitableHandler : ValdelioEventHandlerBase<EventBase>
{
    private readonly IIdPSignInRegistrationService         _idPSignInRegistrationService;
    private readonly IUserAccountCommandsHandler           _userAccountCommandsHandler;
    private readonly IUserLoginsCommandsHandler            _userLoginsCommandsHandler;
    private readonly IUserIntIdentityCommandsHandler       _userIntIdentityCommandsHandler;
    private readonly IUserAccountBatchOperationsCommandsHandler _userAccountBatchOperationsCommandsHandler;
    private readonly IUserPermissionsCommandsHandler       _userPermissionsCommandsHandler;

    /// <summary>
    /// The queue, logger and event bus go to the base class; the six services are stored as given.
    /// </summary>
    public UserManagementAwaitableHandler(IIdPSignInRegistrationService idPSignInRegistrationService, IUserAccountCommandsHandler userAccountCommandsHandler,
        IUserLoginsCommandsHandler userLoginsCommandsHandler,
        IUserIntIdentityCommandsHandler userIntIdentityCommandsHandler,
        IUserAccountBatchOperationsCommandsHandler userAccountBatchOperationsCommandsHandler,
        IUserPermissionsCommandsHandler userPermissionsCommandsHandler,
        IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus) : base(queue, directLogger, eventBus)
    {
        _idPSignInRegistrationService = idPSignInRegistrationService;
        _userAccountCommandsHandler   = userAccountCommandsHandler;
        _userLoginsCommandsHandler    = userLoginsCommandsHandler;
        _userIntIdentityCommandsHandler = userIntIdentityCommandsHandler;
        _userAccountBatchOperationsCommandsHandler = userAccountBatchOperationsCommandsHandler;
        _userPermissionsCommandsHandler = userPermissionsCommandsHandler;
    }


    /// <summary>
    /// Each request type maps to a single command method. Because every branch awaits Q, the
    /// returned task finishes only after Q's task for that request has completed.
    /// </summary>
    public override async Task HandleAsync(EventBase message)
    {
        switch (message)
        {
            case DeleteUserAccountAwaitableRequest request:
                await Q(request, _userAccountCommandsHandler.DeleteUserAsync).ConfigureAwait(false);
                break;
            case CreateUserAccountAwaitableRequest request:
                await Q(request, _userAccountCommandsHandler.CreateUserAsync).ConfigureAwait(false);
                break;
            case PatchUserAccountAwaitableRequest request:
                await Q(request, _userAccountCommandsHandler.PatchUserAccountAsync).ConfigureAwait(false);
                break;
            case BatchUserAccountStateChangeAwaitableRequest request:
                await Q(request, _userAccountBatchOperationsCommandsHandler.MassUserAccountStateChange).ConfigureAwait(false);
                break;
            case AddUserLoginAwaitableRequest request:
                await Q(request, _userLoginsCommandsHandler.AddUserLoginAsync).ConfigureAwait(false);
                break;
            case AddDeferredUserLoginAwaitableRequest request:
                await Q(request, _userLoginsCommandsHandler.AddDeferredUserLogin).ConfigureAwait(false);
                break;
            case DeleteUserLoginAwaitableRequest request:
                await Q(request, _userLoginsCommandsHandler.DeleteUserLoginAsync).ConfigureAwait(false);
                break;
            case DeleteUserLoginsByIdPAwaitableRequest request:
                await Q(request, _userLoginsCommandsHandler.DeleteUserLoginsByIdPAsync).ConfigureAwait(false);
                break;
            case SetUserIntIdentityAwaitableRequest request:
                await Q(request, _userIntIdentityCommandsHandler.SetUserIntIdentityAsync).ConfigureAwait(false);
                break;
            case RemoveUserIntIdentityAwaitableRequest request:
                await Q(request, _userIntIdentityCommandsHandler.DeleteUserIntIdentityAsync).ConfigureAwait(false);
                break;
            case SetUserPermissionsAwaitableRequest request:
                await Q(request, _userPermissionsCommandsHandler.SetUserPermissionsAsync).ConfigureAwait(false);
                break;
            // A message matching no case completes without action and without error.
            default:
                break;
        }

    }

    /// <summary>
    /// Decides which handler failures reach base.LogException: WrongUserAccountStateException is
    /// logged, any other IdentityManagementException is dropped, and every other exception is
    /// logged.
    /// </summary>
    public override void LogException(EventBase evnt, Exception ex)
    {
        switch (ex)
        {
            // Tested ahead of the IdentityManagementException case, so if this type derives from
            // it, it is still logged rather than dropped.
            case WrongUserAccountStateException _:
                base.LogException(evnt, ex);
                break;
            case IdentityManagementException _:
                break;
            default:
                base.LogException(evnt, ex);
                break;
        }
    }

    /// <summary>
    /// Builds a new array on each read. Its eleven types match the eleven cases of HandleAsync one
    /// to one, so a request type added to the switch needs a matching entry here as well.
    /// </summary>
    [SuppressMessage("ReSharper", "CoVariantArrayConversion")]
    public override Type[] KnownMessageTypes => new Type[] {
        typeof(DeleteUserAccountAwaitableRequest), typeof(CreateUserAccountAwaitableRequest), typeof(PatchUserAccountAwaitableRequest),
        typeof(BatchUserAccountStateChangeAwaitableRequest), typeof(AddUserLoginAwaitableRequest), typeof(DeleteUserLoginAwaitableRequest),
        typeof(AddDeferredUserLoginAwaitableRequest), typeof(DeleteUserLoginsByIdPAwaitableRequest),
        typeof(SetUserIntIdentityAwaitableRequest), typeof(RemoveUserIntIdentityAwaitableRequest), typeof(SetUserPermissionsAwaitableRequest)
    }; 
}
