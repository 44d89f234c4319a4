/*
 * Turns a user search result into the response sent to clients. Each account found becomes an item
 * holding email, user name, full name and user ID as strings, and the flag saying whether more
 * matches exist is passed through. The public single-account ToDto builds the same item shape as
 * the private helper used for lists.
 */
using System;
using System.Linq;
using Morph.FSContracts;
using Morph.Server.Dto.V1.UsersDirectory;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.WebConsole.DtoBuilders.V1.UsersDirectory
{
    public static class UsersDirectorySearchResponseDtoBuilder
    {
        public static UsersDirectorySearchResponseDto ToDto(SearchUsersResult searchUsersResult)
        {
            if (searchUsersResult == null)
            {
                throw new ArgumentNullException(nameof(searchUsersResult));
            }
            
            return new UsersDirectorySearchResponseDto()
            {
                Values = searchUsersResult.userAccounts.Select(ToDtoItem).ToArray(),
                HasMore = searchUsersResult.hasMore
            };
        }

        private static UsersDirectorySearchResultItemDto ToDtoItem(UserAccountEntity userAccountEntity)
        {
            return new UsersDirectorySearchResultItemDto()
            {
                Email = userAccountEntity.Email.NoneAsEmptyString(),
                UserName = userAccountEntity.UserName.AsString(),
                FullName = userAccountEntity.FullName.AsNullableString(),
                UserId = userAccountEntity.UserId.AsString()
            };
        }
        
        public static UsersDirectorySearchResultItemDto ToDto(UserAccountEntity searchUsersResult)
        {
            return new UsersDirectorySearchResultItemDto()
            {
                Email = searchUsersResult.Email.NoneAsEmptyString(),
                UserName = searchUsersResult.UserName.AsString(),
                FullName = searchUsersResult.FullName.AsNullableString(),
                UserId = searchUsersResult.UserId.AsString()
            };
        }
    }
}
