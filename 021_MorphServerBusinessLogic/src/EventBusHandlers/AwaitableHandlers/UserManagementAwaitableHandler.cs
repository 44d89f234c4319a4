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
/// Routes account, login, permission and sign-in messages to their command handlers. Messages not
/// in KnownMessageTypes are ignored.
/// </summary>
public class UserManagementAwaitableHandler : ValdelioEventHandlerBase<EventBase>
{
    private readonly IIdPSignInRegistrationService         _idPSignInRegistrationService;
    private readonly IUserAccountCommandsHandler           _userAccountCommandsHandler;
    private readonly IUserLoginsCommandsHandler            _userLoginsCommandsHandler;
    private readonly IUserIntIdentityCommandsHandler       _userIntIdentityCommandsHandler;
    private readonly IUserAccountBatchOperationsCommandsHandler _userAccountBatchOperationsCommandsHandler;
    private readonly IUserPermissionsCommandsHandler       _userPermissionsCommandsHandler;
    private readonly ICreateUserAccountWithLoginCommandHandler _createUserAccountWithLoginCommandHandler;

    public UserManagementAwaitableHandler(IIdPSignInRegistrationService idPSignInRegistrationService, IUserAccountCommandsHandler userAccountCommandsHandler, 
        IUserLoginsCommandsHandler userLoginsCommandsHandler, IUserIntIdentityCommandsHandler userIntIdentityCommandsHandler,
        IUserAccountBatchOperationsCommandsHandler userAccountBatchOperationsCommandsHandler, IUserPermissionsCommandsHandler userPermissionsCommandsHandler,
        ICreateUserAccountWithLoginCommandHandler createUserAccountWithLoginCommandHandler,
        IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus) : base(queue, directLogger, eventBus)
    {
        _idPSignInRegistrationService = idPSignInRegistrationService;
        _userAccountCommandsHandler   = userAccountCommandsHandler;
        _userLoginsCommandsHandler    = userLoginsCommandsHandler;
        _userIntIdentityCommandsHandler = userIntIdentityCommandsHandler;
        _userAccountBatchOperationsCommandsHandler = userAccountBatchOperationsCommandsHandler;
        _userPermissionsCommandsHandler = userPermissionsCommandsHandler;
        _createUserAccountWithLoginCommandHandler = createUserAccountWithLoginCommandHandler;
    }


    /// <summary>
    /// Every account or login request goes to all six command handlers in turn, so each handler
    /// must ignore messages it does not own.
    /// </summary>
    public override async Task HandleAsync(EventBase message)
    {
        switch (message)
        {
            case DeleteUserAccountAwaitableRequest _:
            case CreateUserAccountAwaitableRequest _:
            case PatchUserAccountAwaitableRequest _:
            case BatchUserAccountStateChangeAwaitableRequest _:
            case AddUserLoginAwaitableRequest _:
            case DeleteUserLoginAwaitableRequest _:
            case AddDeferredUserLoginAwaitableRequest _:
            case UpgradeToStrictUserLoginAwaitableRequest _:
            case DeleteUserLoginsByIdPAwaitableRequest _:
            case SetUserIntIdentityAwaitableRequest _:
            case RemoveUserIntIdentityAwaitableRequest _:
            case SetUserPermissionsAwaitableRequest _:
            case CreateUserAccountWithLoginAwaitableRequest _:
                // The handlers run one after another, not in parallel. An exception from one stops
                // the ones after it from seeing the message.
                await _userIntIdentityCommandsHandler.HandleAsync(message).ConfigureAwait(false);
                await _userAccountCommandsHandler.HandleAsync(message).ConfigureAwait(false);
                await _userLoginsCommandsHandler.HandleAsync(message).ConfigureAwait(false);
                await _userAccountBatchOperationsCommandsHandler.HandleAsync(message).ConfigureAwait(false);
                await _userPermissionsCommandsHandler.HandleAsync(message).ConfigureAwait(false);
                // The return value is discarded. Only completion or an exception matters to the
                // caller.
                _ = await _createUserAccountWithLoginCommandHandler.HandleAsync(message).ConfigureAwait(false);
                break;
            case IntIdPWrongPasswordEvent _:
            case IdPSucceededSigninEvent _:
                // Wrong-password and successful sign-in events are only registered, and the result
                // is discarded.
                _ = await _idPSignInRegistrationService.RegisterSignInWithIdPAsync(message).ConfigureAwait(false);
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// IdentityManagementException is not logged, but WrongUserAccountStateException is. The
    /// WrongUserAccountStateException case must stay before it because a switch takes the first
    /// matching case.
    /// </summary>
    public override void LogException(EventBase evnt, Exception ex)
    {
        switch (ex)
        {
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
    /// This list must match the cases in HandleAsync. A type listed here but missing from the
    /// switch reaches the default branch and is dropped.
    /// </summary>
    [SuppressMessage("ReSharper", "CoVariantArrayConversion")]
    public override Type[] KnownMessageTypes => new Type[] {
        typeof(DeleteUserAccountAwaitableRequest), typeof(CreateUserAccountAwaitableRequest), typeof(PatchUserAccountAwaitableRequest),
        typeof(BatchUserAccountStateChangeAwaitableRequest), typeof(AddUserLoginAwaitableRequest), typeof(DeleteUserLoginAwaitableRequest),
        typeof(AddDeferredUserLoginAwaitableRequest), typeof(UpgradeToStrictUserLoginAwaitableRequest), typeof(DeleteUserLoginsByIdPAwaitableRequest),
        typeof(SetUserIntIdentityAwaitableRequest), typeof(RemoveUserIntIdentityAwaitableRequest), typeof(SetUserPermissionsAwaitableRequest),
        typeof(CreateUserAccountWithLoginAwaitableRequest),
        typeof(IntIdPWrongPasswordEvent), typeof(IdPSucceededSigninEvent)
    }; 
}
