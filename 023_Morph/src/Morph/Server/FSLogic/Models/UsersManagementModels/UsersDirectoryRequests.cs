using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// Users whose name starts with the given one, a page of them (no name: every user).
    /// </summary>
    [Serializable]
    public sealed class AutoSuggestUsersRequest
    {
        public AutoSuggestUsersRequest(FSharpOption<UserName> userName, int limit, int offset)
        {
            this.userName = userName;
            this.limit = limit;
            this.offset = offset;
        }

        public FSharpOption<UserName> userName { get; }
        public int limit { get; }
        public int offset { get; }
    }

    /// <summary>
    /// Users whose search text holds the query, a page of them (no query: every user).
    /// </summary>
    [Serializable]
    public sealed class AdvancedSearchUsersRequest
    {
        public AdvancedSearchUsersRequest(FSharpOption<string> query, int limit, int offset)
        {
            this.query = query;
            this.limit = limit;
            this.offset = offset;
        }

        public FSharpOption<string> query { get; }
        public int limit { get; }
        public int offset { get; }
    }

    [Serializable]
    public sealed class LookupUsersRequest
    {
        public LookupUsersRequest(UserId id)
        {
            this.id = id;
        }

        public UserId id { get; }
    }

    /// <summary>
    /// The users who sign in with an identity provider, a page of them.
    /// </summary>
    [Serializable]
    public sealed class FindManyUsersByIdPIdRequest
    {
        public FindManyUsersByIdPIdRequest(IdPId idPId, int limit, int offset)
        {
            this.idPId = idPId;
            this.limit = limit;
            this.offset = offset;
        }

        public IdPId idPId { get; }
        public int limit { get; }
        public int offset { get; }
    }

    /// <summary>
    /// A page of users and whether more follow.
    /// </summary>
    [Serializable]
    public sealed class SearchUsersResult
    {
        public SearchUsersResult(UserAccountEntity[] userAccounts, bool hasMore)
        {
            this.userAccounts = userAccounts;
            this.hasMore = hasMore;
        }

        public UserAccountEntity[] userAccounts { get; }
        public bool hasMore { get; }
    }

    /// <summary>
    /// A page of the users dashboard and whether more follow.
    /// </summary>
    [Serializable]
    public sealed class QueryUsersDashboardResult
    {
        public QueryUsersDashboardResult(UserAccountEntity[] items, bool hasMore)
        {
            this.items = items;
            this.hasMore = hasMore;
        }

        public UserAccountEntity[] items { get; }
        public bool hasMore { get; }
    }
}
