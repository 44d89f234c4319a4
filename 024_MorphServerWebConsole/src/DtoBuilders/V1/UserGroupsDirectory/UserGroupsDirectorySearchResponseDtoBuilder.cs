/*
 * Turns a user-group search result into the directory search response DTO. Each group entity
 * becomes an item holding its id rendered as a string and its display name, and the flag showing
 * that more matches exist is carried over unchanged.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.UserGroupsDirectory;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.WebConsole.DtoBuilders.V1.UserGroupsDirectory;

public static class UserGroupsDirectorySearchResponseDtoBuilder
{
    public static UserGroupsDirectorySearchResponseDto ToDto(SearchUserGroupsResult searchUserGroupsResult)
    {
        if (searchUserGroupsResult is null)
            throw new ArgumentNullException(nameof(searchUserGroupsResult));

        // Items keep the order of userGroups, and an empty sequence gives an empty Values array.
        return new UserGroupsDirectorySearchResponseDto()
        {
            Values = searchUserGroupsResult.userGroups.Select(ToDtoItem).ToArray(),
            HasMore = searchUserGroupsResult.hasMore
        };
    }

    private static UserGroupsDirectorySearchResultItemDto ToDtoItem(UserGroupEntity userGroupEntity)
    {
        return new UserGroupsDirectorySearchResultItemDto()
        {
            GroupId = userGroupEntity.UserGroupId.AsString(),
            DisplayName = userGroupEntity.DisplayName
        };
    }
}
