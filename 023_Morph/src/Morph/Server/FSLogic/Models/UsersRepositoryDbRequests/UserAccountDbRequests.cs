using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models.UsersRepositoryDbRequests
{
    /// <summary>
    /// A new user account as the accounts repository writes it.
    /// </summary>
    [Serializable]
    public sealed class CreateUserAccountDbRequest
    {
        public CreateUserAccountDbRequest(UserId userId, UserAccountContent content, string SearchLookup, UserPermissionConfiguration permissions)
        {
            this.userId = userId;
            this.content = content;
            this.SearchLookup = SearchLookup;
            this.permissions = permissions;
        }

        public UserId userId { get; }
        public UserAccountContent content { get; }
        public string SearchLookup { get; }
        public UserPermissionConfiguration permissions { get; }
    }

    [Serializable]
    public sealed class DropUserAccountDbRequest
    {
        public DropUserAccountDbRequest(UserId userId)
        {
            this.userId = userId;
        }

        public UserId userId { get; }
    }

    /// <summary>
    /// The new content of a user account and the search text built from it.
    /// </summary>
    [Serializable]
    public sealed class UpdateUserAccountDbRequest
    {
        public UpdateUserAccountDbRequest(UserId userId, UserAccountContent content, string searchLookup)
        {
            this.userId = userId;
            this.content = content;
            this.searchLookup = searchLookup;
        }

        public UserId userId { get; }
        public UserAccountContent content { get; }
        public string searchLookup { get; }
    }

    /// <summary>
    /// The identity providers a user signs in with, and the search text built with them.
    /// </summary>
    [Serializable]
    public sealed class UpdateUserProvidersDbRequest
    {
        public UpdateUserProvidersDbRequest(UserId userId, IdPId[] providers, string searchLookup)
        {
            this.userId = userId;
            this.providers = providers;
            this.searchLookup = searchLookup;
        }

        public UserId userId { get; }
        public IdPId[] providers { get; }
        public string searchLookup { get; }
    }

    [Serializable]
    public sealed class UpdateUserPermissionsDbRequest
    {
        public UpdateUserPermissionsDbRequest(UserId userId, UserPermissionConfiguration permissions)
        {
            this.userId = userId;
            this.permissions = permissions;
        }

        public UserId userId { get; }
        public UserPermissionConfiguration permissions { get; }
    }

    [Serializable]
    public sealed class UpdateUserLastSignInDbRequest
    {
        public UpdateUserLastSignInDbRequest(UserId userId, DateTime lastSignIn)
        {
            this.userId = userId;
            this.lastSignIn = lastSignIn;
        }

        public UserId userId { get; }
        public DateTime lastSignIn { get; }
    }

    /// <summary>
    /// Columns to order the users lookup by.
    /// </summary>
    [Serializable]
    public enum UsersLookupListOrderBy
    {
        UserName = 1
    }
}

namespace Morph.Server.FSLogic.Models.UsersRepositoryDbRequests
{
    /// <summary>
    /// Columns to order the users dashboard by.
    /// </summary>
    [Serializable]
    public enum UsersDashboardListOrderBy
    {
        UserName = 1,
        FullName = 2,
        Email = 3,
        LastSignin = 4,
        UserAccountState = 5,
        // The names the users dashboard query (021 QueryUserAccountsSqlBuilder) reads: no order given (the default), and
        // the last sign-in and state orders
        IfNoneProvided = 0,
        LastLogin = LastSignin,
        State = UserAccountState
    }
}
