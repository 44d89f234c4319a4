/*
 * Assembles the full user view for the API from an aggregated user root. The account, logins,
 * internal identity and permission configuration are each handed to their own builder.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement
{
    using System;
    using Morph.FSContracts;
    using Morph.Server.Dto.V1.IdentityManagement.InternalIdentity;
    using Morph.Server.Dto.V1.IdentityManagement.Users;
    using Morph.Server.Dto.V1.IdentityManagement.UserAggregated;
    using Morph.Server.Dto.V1.IdentityManagement.UserLogins;
    using Morph.Server.Dto.V1.IdentityManagement.UserPermissionsConfiguration;
    using Morph.Server.FSLogic.Interfaces.IdP;
    using Morph.Server.FSLogic.Models.Users;

    public static class UserAggregatedDtoBuilder
    {
        public static UserAggregatedDto ToDto(UserAggregatedRoot userAggregatedRoot,
            IIdPDefinitionResolver idPDefinitionResolver)
        {
            // Only the logins builder receives the resolver. The root itself is not checked here,
            // so a null root fails with NullReferenceException on its first member access.
            if (idPDefinitionResolver == null) throw new ArgumentNullException(nameof(idPDefinitionResolver));

            return new UserAggregatedDto()
            {
                Account = UserAccounts.UserAccountDtoBuilder.ToDto(userAggregatedRoot.User),
                UserLogins = UserLogins.UserLoginsListDtoBuilder.ToDtoArray(userAggregatedRoot.AllUserLogins, idPDefinitionResolver),
                InternalIdentity = userAggregatedRoot.IntIdentity
                    .OptionMap<Morph.Server.FSLogic.Models.IdentitiesEntities.IntIdentityEntity, UserInternalIdentityDto>(InternalIdentity.UserInternalIdentityDtoBuilder.ToDto)
                    .DefaultValue(null),
                PermissionsConfiguration =
                    UserPermissions.UserPermissionsConfigurationDtoBuilder.ToDto(userAggregatedRoot.User.UserPermissionConfiguration)
            };
        }
    }
}
