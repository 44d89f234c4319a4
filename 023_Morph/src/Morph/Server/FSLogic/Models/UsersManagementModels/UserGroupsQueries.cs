using System;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// The user group linked to a group of an identity provider, by the provider and the group's object id.
    /// </summary>
    [Serializable]
    public sealed class FindUserGroupByObjectIdRequest
    {
        public FindUserGroupByObjectIdRequest(IdPId idPId, StrictIdPObjectId strictObjectId)
        {
            this.IdPId = idPId;
            this.strictObjectId = strictObjectId;
        }

        public IdPId IdPId { get; }

        public StrictIdPObjectId strictObjectId { get; }
    }

    /// <summary>
    /// A page of the user groups dashboard, and whether more groups follow.
    /// </summary>
    [Serializable]
    public sealed class QueryAggregatedUserGroupsResult
    {
        public QueryAggregatedUserGroupsResult(UserGroupEntity[] items, bool hasMore)
        {
            this.items = items;
            this.hasMore = hasMore;
        }

        public UserGroupEntity[] items { get; }

        public bool hasMore { get; }
    }

    /// <summary>
    /// A page of the user groups of an identity provider found in the directory, and whether more follow.
    /// </summary>
    [Serializable]
    public sealed class SearchUserGroupsResult
    {
        public SearchUserGroupsResult(UserGroupEntity[] userGroups, bool hasMore)
        {
            this.userGroups = userGroups;
            this.hasMore = hasMore;
        }

        public UserGroupEntity[] userGroups { get; }

        public bool hasMore { get; }
    }

    /// <summary>
    /// A page (limit, offset) of the user groups of an identity provider in the directory.
    /// </summary>
    [Serializable]
    public sealed class FindManyUserGroupsByIdPIdRequest
    {
        public FindManyUserGroupsByIdPIdRequest(IdPId idPId, int limit, int offset)
        {
            this.idPId = idPId;
            this.limit = limit;
            this.offset = offset;
        }

        public IdPId idPId { get; }

        public int limit { get; }

        public int offset { get; }
    }
}

