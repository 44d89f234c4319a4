/*
 * Declares user account storage. Accounts can be created, dropped, or changed through several
 * targeted updates, and read by id, by ids, by user name, or by identity provider. It also offers
 * suggest and lookup searches and usage metrics. The paged reads return a tuple of an account
 * array and a boolean.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.Interfaces;

public interface IUserAccountsRepository
{
    UserAccountEntity CreateUser(CreateUserAccountDbRequest request);

    IEnumerable<UserAccountEntity> GetAll();

    FSharpOption<UserAccountEntity> GetById(Models.UserId id);

    UserAccountEntity[] GetByIds(IEnumerable<Models.UserId> id);

    /// <summary>
    /// Pages the accounts of one identity provider with ordered skip/take paging.
    /// </summary>
    Tuple<UserAccountEntity[], bool> GetManyByIdPId(Models.IdPId idPId, Models.OrderedSkipTakePaging<UsersLookupListOrderBy> paging);

    FSharpOption<UserAccountEntity> GetByUserName(Models.UserName userName);

    void DropUser(DropUserAccountDbRequest request);

    UserAccountEntity UpdateUser(UpdateUserAccountDbRequest request);

    UserAccountEntity UpdateUserProviders(UpdateUserProvidersDbRequest request);

    UserAccountEntity UpdateUserPermissions(UpdateUserPermissionsDbRequest request);

    UserAccountEntity UpdateLastSignIn(UpdateUserLastSignInDbRequest request);

    /// <summary>
    /// Pages by a raw offset and limit, unlike the ordered paging used by GetManyByIdPId and
    /// Lookup.
    /// </summary>
    Tuple<UserAccountEntity[], bool> AutoSuggest(
        FSharpOption<Models.UserName> userName,
        int offset,
        int limit);

    Tuple<UserAccountEntity[], bool> Lookup(
        FSharpOption<string> query,
        Models.OrderedSkipTakePaging<UsersLookupListOrderBy> paging);

    UsersMetrics GetMetrics();
}
