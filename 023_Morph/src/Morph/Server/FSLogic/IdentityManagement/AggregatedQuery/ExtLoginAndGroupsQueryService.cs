using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.IdentityManagement.AggregatedQuery;

/// <summary>
/// Finds the user account of an identity provider's user through its login (by the strict object id, else by the
/// deferred id of a user not synced yet), and the provider's groups the user is a member of, in one scope of the
/// identities database.
/// </summary>
public sealed class ExtLoginAndGroupsQueryService : IExtLoginAndGroupsQueryService
{
    private readonly IIdentityManagementDbContext dbContext;

    public ExtLoginAndGroupsQueryService(IIdentityManagementDbContext dbContext)
    {
        this.dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
    }

    public Task<FindUserAndExtGroupsByObjectIdResult> FindUserAndExtGroupsAsync(FindUserAndExtGroupsByObjectId request, CancellationToken cancellationToken)
    {
        using var scope = this.dbContext.CreateScope();
        return Task.FromResult(new FindUserAndExtGroupsByObjectIdResult(
            tryFindUserAccount(request.ObjectId, request.DeferredObjectId, scope, request.IdPId),
            scope.UserGroupsRepository.GetByObjectIds(request.IdPId, request.GroupObjectIds)));
    }

    public Task<FSharpResult<FSharpOption<UserAccountWithLogin>, Exception>> FindUserAsync(FindUserLoginByObjectId request, CancellationToken cancellationToken)
    {
        using var scope = this.dbContext.CreateScope();
        return Task.FromResult(tryFindUserAccount(request.ObjectId, request.DeferredObjectId, scope, request.IdPId));
    }

    public Task<FSharpResult<FSharpOption<UserAccountWithLogin>, Exception>> FindUserByDeferredIdAsync(IdPId idPId, DeferredIdPObjectId deferredObjectId, CancellationToken cancellationToken)
    {
        using var scope = this.dbContext.CreateScope();
        return Task.FromResult(tryFindUserAccount(FSharpOption<StrictIdPObjectId>.None, FSharpOption<DeferredIdPObjectId>.Some(deferredObjectId), scope, idPId));
    }

    /// <summary>
    /// None where the provider has no such login; an error where the ids match several logins, where the login's
    /// account no longer stands, or where the database fails.
    /// </summary>
    private static FSharpResult<FSharpOption<UserAccountWithLogin>, Exception> tryFindUserAccount(FSharpOption<StrictIdPObjectId> objectId,
        FSharpOption<DeferredIdPObjectId> deferredObjectId, IIdentityManagementDbScope dbScope, IdPId idPId)
    {
        try
        {
            var logins = dbScope.UserLoginsRepository.QueryUserLogins(new QueryUserLoginsDbRequest(idPId, objectId, deferredObjectId));
            if (logins.Length == 0)
                return FSharpResult<FSharpOption<UserAccountWithLogin>, Exception>.NewOk(FSharpOption<UserAccountWithLogin>.None);
            if (logins.Length > 1)
                return FSharpResult<FSharpOption<UserAccountWithLogin>, Exception>.NewError(
                    new IdentityManagementException($"{logins.Length} user logins of identity provider {idPId} match the user"));
            var user = dbScope.UsersRepository.GetById(logins[0].UserId);
            return user == null
                ? FSharpResult<FSharpOption<UserAccountWithLogin>, Exception>.NewError(
                    new IdentityManagementException($"User account {logins[0].UserId} of user login {logins[0].UserLoginId} not found"))
                : FSharpResult<FSharpOption<UserAccountWithLogin>, Exception>.NewOk(FSharpOption<UserAccountWithLogin>.Some(new UserAccountWithLogin(user.Value, logins[0])));
        }
        catch (Exception ex)
        {
            return FSharpResult<FSharpOption<UserAccountWithLogin>, Exception>.NewError(ex);
        }
    }
}
