/*
 * Builds one page of the users dashboard from account entities and a hasMore flag supplied by the
 * caller. Each account becomes a list item with its identity fields and last sign-in. Its state
 * and signature flag come from UserAccountStateDtoBuilder, and its permissions come from
 * UserPermissionsConfigurationDtoBuilder.
 */
using Dtos = Morph.Server.Dto.V1.IdentityManagement.UsersDashboard;
using Model = Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.FSContracts;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UsersDashboard;

public static class UsersDashboardListDtoBuilder
{
    /// <summary>
    /// The caller must compute hasMore, for example by fetching one row more than the page size.
    /// This method only copies the flag.
    /// </summary>
    public static Dtos.UsersDashboardDto ToDto(
        Model.UserAccountEntity[] userAccountEntities,
        bool hasMore)
    {
        if (userAccountEntities is null)
        {
            throw new ArgumentNullException(nameof(userAccountEntities));
        }

        return new Dtos.UsersDashboardDto
        {
            HasMore = hasMore,
            Values = userAccountEntities
                .Select(ToItemDto)
                .ToArray()
        };
    }

    /// <summary>
    /// A null entry in the array throws ArgumentNullException here, which fails the whole page
    /// rather than skipping that row.
    /// </summary>
    private static Dtos.UsersDashboardListItemDto ToItemDto(Model.UserAccountEntity userAccountEntity)
    {
        if (userAccountEntity is null)
        {
            throw new ArgumentNullException(nameof(userAccountEntity));
        }

        // The state builder's tuple is split so that a failed signature check still lists the
        // account, with IsSignatureValid set to false.
        var (dtoState, isValid) = UserAccountStateDtoBuilder.ToDto(userAccountEntity.State);

        return new Dtos.UsersDashboardListItemDto
        {
            UserName = userAccountEntity.UserName.AsString(),
            UserId = userAccountEntity.UserId.AsString(),
            Email = userAccountEntity.Email.NoneAsEmptyString(),
            FullName = userAccountEntity.FullName.AsNullableString(),
            UserAccountState = dtoState,
            LastSignin = userAccountEntity.LastSignIn.AsNullable(),
            IsSignatureValid = isValid,
            PermissionsConfiguration = UserPermissions.UserPermissionsConfigurationDtoBuilder.ToDto(userAccountEntity.UserPermissionConfiguration),
        };
    }
}
