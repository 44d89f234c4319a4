/*
 * Handles single-account commands: creating, deleting and patching a user account. Each command
 * opens its own identity database scope and loads or checks the account through the repository or
 * the users query service. It then writes through the scope's repositories, commits, and queues
 * account events on the event bus pipe. Exceptions raised during create or patch go to
 * HandleSqlCases together with case tables for unique-constraint failures on normalized user name
 * or email. User-name checks reject taken names, reserved names and restricted characters. An
 * initiator can't suspend their own active account.
 */
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement;

using FSLogic.Models;
using FSLogic.IdentityManagement.Interfaces;
using FSLogic.IdentityManagement.Executors;
using FSLogic.Interfaces;

using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Exceptions;
using FSLogic.IdentityManagement;
using FSLogic.IdentityManagement.Exceptions;
using System.Security;
using FSLogic.Models.IdentitiesEntities;
using FSLogic.Models.UserPermissions;
using FSLogic.Models.UsersRepositoryDbRequests;
using FSLogic.Models.UsersManagementModels;
using FSLogic.IdentityManagement.Models.Users;
using ConstraintErrorCase = FSLogic.IdentityManagement.Executors.ConstraintErrorCase<FSLogic.Models.IdentitiesEntities.UserAccountEntity>;
using FSLogic.Events;

public class UserAccountCommandsHandler : CommandsHandlerBase, IUserAccountCommandsHandler
{
    #region Dependencies
    private readonly IServiceUsersCollection _serviceUsersCollection;
    private readonly IUsersQueryService _usersQueryService;
    private readonly IIdentityManagementDbContext _dbContext;
    private readonly ISpacesService _spacesService;
    private readonly IEventBusPipe<UserAccountCommandsHandler> _eventBusPipe;
    #endregion
    public UserAccountCommandsHandler(
        IServiceUsersCollection serviceUsersCollection,
        IUsersQueryService usersQueryService,
        IIdentityManagementDbContext dbContext,
        ISpacesService spacesService,
        IEventBusPipe<UserAccountCommandsHandler> eventBusPipe)
    {
        _serviceUsersCollection = serviceUsersCollection;
        _usersQueryService = usersQueryService;
        _dbContext = dbContext;
        _spacesService = spacesService;
        _eventBusPipe = eventBusPipe;
    }

    /// <summary>
    /// Each case pairs text fragments of a unique-constraint failure with a factory for the
    /// exception to throw. Email isn't checked before the insert, so a duplicate email is reported
    /// only through this table.
    /// </summary>
    private readonly ConstraintErrorCase[] _createUserAccountCases = new[]
    {
        new ConstraintErrorCase(
            new [] {"UNIQUE constraint failed", nameof(UserAccountEntity.UserNameNormalized) },
            (u,dbScope) => new UserNameAlreadyUsedException("A user with this user name already exists.")),
        new ConstraintErrorCase(
            new [] {"UNIQUE constraint failed", nameof(UserAccountEntity.EmailNormalized) },
            (u,dbScope) => new UserEmailAlreadyUsedException("Another user already has a specified email.")),
    };

    public async Task<UserAccountEntity> CreateUserAsync(
        InitiatorContext initiatorContext, CreateUserAccount createAccount, CancellationToken cancellationToken)
    {
        using (var scope = _dbContext.CreateScope())
        {
            var userName = createAccount.content.userName;
                
            // A taken name is rejected before validation runs, so it reports
            // UserNameAlreadyUsedException rather than a validation error.
            var existingUserId = scope.UsersRepository.GetByUserName(userName);
            if (existingUserId.IsSome())
            {
                throw new UserNameAlreadyUsedException("A user with this user name already exists or reserved.");
            }
                
            ValidateUserNameOrFail(userName);

            // The id is generated once here, so the insert, the search lookup and space enrollment
            // all use the same value; new accounts start with empty permissions.
            var newUserId = UserId.GenerateNew();
            var permissions = UserPermissionConfiguration.Empty();

            try
            {

                var userAccount = scope.UsersRepository.CreateUser(new CreateUserAccountDbRequest(
                    userId: newUserId,
                    content: createAccount.content,
                    SearchLookup: UserAccountLookupStringComposer.BuildSearchLookup(newUserId, createAccount.content),
                    permissions: permissions));

                // The account is committed before its event is queued and before any space
                // enrollment starts, so enrollment runs against a saved user.
                await scope.CommitAsync().ConfigureAwait(false);
                _eventBusPipe.EnqueueEvent(new UserAccountCreatedEvent(initiatorContext, userAccount));

                if (createAccount.autoEnrollIntoSpaces.IsSome())
                {
                    var spaces = new EnrollUserMultipleSpaces(
                        userId: newUserId,
                        createAccount.autoEnrollIntoSpaces.Value.Select(x => x.Name).ToArray());

                    // Enrollment is awaited through the event bus; an exception from it also goes
                    // through HandleSqlCases below, by which time the account is already
                    // committed.
                    await _eventBusPipe.AwaitEvent(
                        new EnrollUserMultipleSpacesAwaitableCommand(initiatorContext, spaces, cancellationToken)).ConfigureAwait(false);
                }

                return userAccount;
            }  
            catch (Exception e)
            {
                // HandleSqlCases returns the exception to throw; no user entity is passed, and the
                // create cases ignore both lambda arguments.
                throw HandleSqlCases(e, scope, null, _createUserAccountCases);
            }
        }
    }

    private bool IsReservedUserName(UserName userName)
    {
        // Reserved names are compared against the normalized form of the given name.
        return _serviceUsersCollection.GetReservedUserNames().Contains(userName.AsNormalized());
    }

    private void ValidateUserNameOrFail(UserName userName)
    {
        // Reserved names reuse the "already exists or reserved" wording, so a caller can't tell a
        // reserved name from a taken one.
        if (IsReservedUserName(userName))
        {
            throw new WrongUserNameValue($"A user with this user name already exists or reserved.");
        }
        if (userName.HasRestrictedCharactersOrWrong())
        {
            throw new WrongUserNameValue($"A user name can't start with at sign (@) and can't contain space ( ), quote ('), double quote (\"), pipe (|), comma(,), semicolon (;), tab, and tilde (~).");
        }
    }

    /// <summary>
    /// Returns false for an unknown user and true after deletion; only accounts whose aggregated
    /// state is suspended or illegal may be deleted.
    /// </summary>
    public async Task<bool> DeleteUserAsync(InitiatorContext initiatorContext, DeleteUserAccountRequest deleteUserAccountRequest,
        CancellationToken cancellationToken)
    {
        using (var scope = _dbContext.CreateScope())
        {
            var existingUserRoot = await _usersQueryService.TryFindAggregatedUser(deleteUserAccountRequest.userId, scope).ConfigureAwait(false);
            if (existingUserRoot.IsNone())
            {
                return false;
            }

            var user = existingUserRoot.Value;
            
            if (!user.AggregatedState.IsSuspendedOrIllegal())
            {
                throw new UserCantBeDeletedException("Only suspended or illegal accounts can be deleted.");
            }

            // Password history and the internal identity are removed and committed first; the
            // account row, logins and role assignments are dropped and committed in a second step.
            // If the second commit fails, the first step stays committed.
            scope.UserIntPasswordHistoryRepository.ClearHistoryForUser(deleteUserAccountRequest.userId);
            scope.UserIntIdentitiesRepository.DeleteUserIntIdentity(new DeleteUserIntIdentityDbRequest(deleteUserAccountRequest.userId));
            await scope.CommitAsync().ConfigureAwait(false);
            
            scope.UsersRepository.DropUser(new DropUserAccountDbRequest(deleteUserAccountRequest.userId));
            scope.UserLoginsRepository.DeleteAllUserLogins(deleteUserAccountRequest.userId);
            scope.RoleAssignmentsRepository.DeleteAssignments(deleteUserAccountRequest.userId);
            
            await scope.CommitAsync().ConfigureAwait(false);

            // Login events come from the aggregate loaded before deletion, one per login, followed
            // by a single account-deleted event.
            foreach (var userLoginEntity in existingUserRoot.Value.AllUserLogins)
            {
                _eventBusPipe.EnqueueEvent(new UserLoginDeletedEvent(initiatorContext, user.User, userLoginEntity));
            }
            _eventBusPipe.EnqueueEvent(new UserAccountDeletedEvent(initiatorContext, user.User));
            
            return true;
        }
    }

    /// <summary>
    /// Throws UserAccountNotFound for an unknown id, returns an error result when the patch action
    /// rejects the change, and otherwise returns the updated entity.
    /// </summary>
    public async Task<FSharpResult<UserAccountEntity, object>> PatchUserAccountAsync(InitiatorContext initiatorContext,
        PatchUserAccount request, CancellationToken cancellationToken)
    {
        using (var scope = _dbContext.CreateScope())
        {
            var existingUserRoot = await _usersQueryService.TryFindAggregatedUser(request.userId, scope).ConfigureAwait(false);
            if (existingUserRoot.IsNone())
            {
                throw new UserAccountNotFound(request.userId);
            }
            
            // The patch action builds new content from the current user; pathUserName tells
            // whether the user name was patched and so must be validated.
            var patchResult = request.patchAction.Invoke(existingUserRoot.Value.User);
            if (patchResult.IsError)
            {
                return FSharpResult<UserAccountEntity, object>.NewError(patchResult.ErrorValue);
            }

            var accountContent = patchResult.ResultValue.content;
            if (patchResult.ResultValue.pathUserName)
            {
                ValidateUserNameOrFail(accountContent.userName); 
            }

            // Unlike the batch handler, which skips the initiator, patching one's own active
            // account to suspended throws.
            if (existingUserRoot.Value.AggregatedState.GetStateRaw().IsActive && accountContent.state.IsSuspended &&
                initiatorContext.UserIdentity.UserId.Equals(request.userId))
            {
                throw new InsufficientUserModifyPermissions($"You can't suspend your account.");
            }

            try
            {
                // The lookup is rebuilt from the patched content, with no login entity or login id
                // supplied.
                var searchLookup = UserAccountLookupStringComposer.BuildSearchLookup(existingUserRoot.Value, accountContent.SomeIfNotNull(),
                    FSharpOption<UserLoginEntity>.None, FSharpOption<UserLoginId>.None);
                var userDbEntity =
                    scope.UsersRepository.UpdateUser(new UpdateUserAccountDbRequest(
                        request.userId, accountContent, searchLookup));

                // The event is queued only after a successful commit, with the user as loaded
                // before the patch and the updated entity.
                await scope.CommitAsync().ConfigureAwait(false);
                _eventBusPipe.EnqueueEvent(new UserAccountUpdatedEvent(initiatorContext, existingUserRoot.Value.User, userDbEntity));

                return FSharpResult<UserAccountEntity, object>
                    .NewOk(userDbEntity);
            }
            catch (Exception e)
            {
                throw HandleSqlCases(e, scope, null, _patchUserAccountCases);
            }
        }
    }

    /// <summary>
    /// Same mapping as for creation, used when a patch sets a user name or email already held by
    /// another account.
    /// </summary>
    private readonly ConstraintErrorCase[] _patchUserAccountCases = new[]
    {
        new ConstraintErrorCase(
            new []{ "UNIQUE constraint failed", nameof(UserAccountEntity.UserNameNormalized)},
            (u,dbScope) => new UserNameAlreadyUsedException("A user with this user name already exists.")),
        new ConstraintErrorCase(
            new []{ "UNIQUE constraint failed", nameof(UserAccountEntity.EmailNormalized)},
            (u,dbScope) => new UserEmailAlreadyUsedException("Another user already has a specified email."))
    };
}
