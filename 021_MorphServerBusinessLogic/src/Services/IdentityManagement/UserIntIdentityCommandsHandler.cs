/*
 * Sets and removes a user's internal-provider password identity, keeping the account's provider
 * list and search lookup in step. Setting a password can first reject a hash found in the user's
 * encrypted password history. It then stores the lowercased hash encrypted with the internal
 * provider key, adds the internal provider to the account and appends to the history, all
 * committed in one scope. Removal deletes the identity and drops the internal provider from the
 * account. Events are enqueued only after a successful commit, and a missing user throws in both
 * operations.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.IdentityManagement.Executors;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement;

public class UserIntIdentityCommandsHandler : CommandsHandlerBase, IUserIntIdentityCommandsHandler
{
    private readonly IUsersQueryService _usersQueryService;
    private readonly ICryptoUtil _cryptoUtil;
    private readonly IDbSignatureKeyConfiguration _signatureKeyConfiguration;
    readonly IEventBusPipe<UserIntIdentityCommandsHandler> _eventBusPipe;
    readonly IIdentityManagementDbContext _dbContext;
    private readonly IPasswordHistoryCheckParamsProvider _passwordHistoryCheckParamsProvider;

    public UserIntIdentityCommandsHandler(IUsersQueryService usersQueryService,
        ICryptoUtil cryptoUtil, IDbSignatureKeyConfiguration signatureKeyConfiguration,
        IEventBusPipe<UserIntIdentityCommandsHandler> eventBusPipe, IIdentityManagementDbContext dbContext,
        IPasswordHistoryCheckParamsProvider passwordHistoryCheckParamsProvider)
    {
        _usersQueryService = usersQueryService;
        _cryptoUtil = cryptoUtil;
        _signatureKeyConfiguration = signatureKeyConfiguration;
        _eventBusPipe = eventBusPipe;
        _dbContext = dbContext;
        _passwordHistoryCheckParamsProvider = passwordHistoryCheckParamsProvider;
    }

    /// <summary>
    /// Reads the user's history, limited by maxPasswordsPerUser, decrypts each entry with the given
    /// key and compares it to the requested hash. The first match throws
    /// PasswordAlreadyUsedException, and an empty history passes without error.
    /// </summary>
    private void VerifyPasswordNotInHistory(
        IIdentityManagementDbScope scope,
        SetUserIntIdentityRequest request,
        byte[] key,
        int maxPasswordsPerUser)
    {
        var history = scope.UserIntPasswordHistoryRepository.GetPasswordHistory(request.userId, maxPasswordsPerUser);
        foreach (var historyEntry in history)
        {
            var decryptedPasswordHash =
                _cryptoUtil.DecryptAes256StringSalted(historyEntry.PasswordHash, key);
            // Ignoring case matches the lowercasing applied before new hashes are encrypted, so a
            // hash that differs only in letter case still counts as reused.
            if (decryptedPasswordHash.Equals(request.passwordHash, StringComparison.OrdinalIgnoreCase))
            {
                throw new PasswordAlreadyUsedException();
            }
        }
    }
    
    public async Task<IntIdentityEntity> SetUserIntIdentityAsync(InitiatorContext initiatorContext, SetUserIntIdentityRequest request,
        CancellationToken cancellationToken)
    {
        using var scope = _dbContext.CreateScope();
        var existingUser = await _usersQueryService.TryFindAggregatedUser(request.userId, scope).ConfigureAwait(false);
        if (existingUser.IsNone())
        {
            throw new UserAccountNotFound(request.userId);
        }

        var aggregatedUser = existingUser.Value;
        
        // The same key encrypts new entries and decrypts history entries, so the history check
        // depends on older entries having been written with this key.
        var signKey = _signatureKeyConfiguration.GetInternalIdPHashCryptKey();
        // The limit is read even when the check is off, because AddPassword below also receives
        // it.
        var maxPasswordsPerUser = _passwordHistoryCheckParamsProvider.GetMaxPasswordsPerUser();
        
        if (_passwordHistoryCheckParamsProvider.ShouldPasswordHistoryBeChecked())
        { 
            VerifyPasswordNotInHistory(scope, request, signKey, maxPasswordsPerUser);
        }
        
        // Lowercasing normalizes the hash before encryption; for example, "AB12" and "ab12" both
        // encrypt from "ab12".
        var tenLowerPasswordHash = request.passwordHash.ToLowerInvariant();
        var tenPasswordHashEncrypted = _cryptoUtil.EncryptAes256StringSalted(tenLowerPasswordHash, signKey);
        var addedBy = UserAccountRefHelper.FromInitiatorContext(initiatorContext);
        
        var dbRequest = new SetUserIntIdentityDbRequest(request.userId,
            tenPasswordHashEncrypted,
            addedBy,
            DateTime.UtcNow);
        try
        {
            var intIdentity = scope.UserIntIdentitiesRepository.SetUserIntIdentity(dbRequest);
            // Provider ids from all existing logins go into a set, so adding the internal id does
            // nothing if it is already present. Logins from providers A and Int give the set {A,
            // Int}.
            var userProviders = new HashSet<IdPId>(aggregatedUser.AllUserLogins.Select(x => x.IdPId));
            userProviders.Add(WellKnownIdPId.IntIdPId);
            
            // The lookup is built from the user as loaded before this change.
            var searchLookup = UserAccountLookupStringComposer.BuildSearchLookup(aggregatedUser);
            
            var updatedAccount = scope.UsersRepository.UpdateUserProviders(
                new UpdateUserProvidersDbRequest(request.userId, userProviders.ToArray(), searchLookup));
            // The new password is appended to history in the same scope, so the identity,
            // providers and history commit together.
            scope.UserIntPasswordHistoryRepository.AddPassword(dbRequest, maxPasswordsPerUser);
            
            await scope.CommitAsync().ConfigureAwait(false);
            _eventBusPipe.EnqueueEvent(new UserIntIdentitySet(initiatorContext, updatedAccount, intIdentity));
            return intIdentity;
        }
        catch (Exception e)
        {
            // A unique-constraint failure on the user id is mapped to an exception naming the
            // user, with aggregatedUser.User passed as the context.
            throw HandleSqlCases(e, scope, aggregatedUser.User, new[]
            {
                new ConstraintErrorCase<UserAccountEntity>(new[]
                    {
                        "UNIQUE constraint failed",
                        nameof(UserAccountEntity.UserId)
                    },
                    static (u, dbScope) =>
                        new Exception($"User '{u.UserName.AsString()}' already has configured internal provider.")),
            });
        }
    }

    public async Task<bool> DeleteUserIntIdentityAsync(InitiatorContext initiatorContext,
        RemoveUserIntIdentityRequest request, CancellationToken cancellationToken)
    {
        using var scope = _dbContext.CreateScope();
        var existingUser = await _usersQueryService.TryFindAggregatedUser(request.userId, scope).ConfigureAwait(false);
        if (existingUser.IsNone())
        {
            // Unlike group deletion, a missing user here throws instead of returning false.
            throw new UserAccountNotFound(request.userId);
        }

        var aggregatedUser = existingUser.Value;
        
        var dbRequest = new DeleteUserIntIdentityDbRequest(request.userId);
        var deletedUserIntIdentity = scope.UserIntIdentitiesRepository.DeleteUserIntIdentity(dbRequest);
        // When no internal identity existed, nothing is committed, no event is sent and the method
        // returns false.
        if (deletedUserIntIdentity.IsSome())
        {
            var userProviders = new HashSet<IdPId>(aggregatedUser.AllUserLogins.Select(x => x.IdPId));
            // HashSet.Remove on an id that is absent does nothing, leaving the set unchanged.
            userProviders.Remove(WellKnownIdPId.IntIdPId);

            var searchLookup = UserAccountLookupStringComposer.BuildSearchLookup(aggregatedUser);
            var updatedAccount = scope.UsersRepository.UpdateUserProviders(
                new UpdateUserProvidersDbRequest(request.userId, userProviders.ToArray(), searchLookup));
            
            await scope.CommitAsync().ConfigureAwait(false);
            _eventBusPipe.EnqueueEvent(new UserIntIdentityDeleted(initiatorContext, updatedAccount, deletedUserIntIdentity.Value));
            return true;
        }

        return false;
    }
}
