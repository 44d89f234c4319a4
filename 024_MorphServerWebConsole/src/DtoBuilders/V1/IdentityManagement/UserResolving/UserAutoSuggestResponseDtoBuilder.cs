/*
 * Builds the auto-suggest response for a user search. Each matched account becomes an item that
 * carries only identifying fields: email, user name, full name and id. State, permissions and
 * sign-in data are left out. The search result's hasMore flag is copied across unchanged, so the
 * caller can tell whether more matches exist.
 */
using Dtos = Morph.Server.Dto.V1.IdentityManagement.UsersResolve;
using Model = Morph.Server.FSLogic.Models.IdentitiesEntities;
using UsersManagementModels = Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.FSContracts;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserResolving;

public static class UserAutoSuggestResponseDtoBuilder
{
    public static Dtos.UserAutoSuggestResponseDto ToDto(UsersManagementModels.SearchUsersResult autoSuggestUsersResult)
    {
        if (autoSuggestUsersResult is null)
        {
            throw new ArgumentNullException(nameof(autoSuggestUsersResult));
        }

        return new Dtos.UserAutoSuggestResponseDto
        {
            Values = autoSuggestUsersResult.userAccounts
                .Select(ToDtoItem).ToArray(),
            HasMore = autoSuggestUsersResult.hasMore
        };
    }

    /// <summary>
    /// The email becomes an empty string when absent, but the full name stays nullable. A missing
    /// email therefore shows as "" and a missing full name as null.
    /// </summary>
    private static Dtos.UserAutoSuggestItemDto ToDtoItem(Model.UserAccountEntity userAccountEntity)
    {
        return new Dtos.UserAutoSuggestItemDto
        {
            Email = userAccountEntity.Email.NoneAsEmptyString(),
            UserName = userAccountEntity.UserName.AsString(),
            FullName = userAccountEntity.FullName.AsNullableString(),
            UserId = userAccountEntity.UserId.AsString(),
        };
    }
}
