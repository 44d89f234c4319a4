/*
 * Bundles one user's account, local identity, server-wide permission configuration and login list
 * into a single response.
 */
using Morph.Server.Dto.V1.IdentityManagement.InternalIdentity;
using Morph.Server.Dto.V1.IdentityManagement.UserLogins;
using Morph.Server.Dto.V1.IdentityManagement.Users;
using Morph.Server.Dto.V1.IdentityManagement.UserPermissionsConfiguration;

namespace Morph.Server.Dto.V1.IdentityManagement.UserAggregated;

public sealed class UserAggregatedDto
{
    public UserAccountDto Account { get; set; }
    public UserInternalIdentityDto InternalIdentity { get; set; }
    public UserPermissionsConfigurationDto PermissionsConfiguration { get; set; }
    /// <summary>
    /// Starts as an empty array, so a user with no logins yields an empty list rather than null
    /// unless null is assigned.
    /// </summary>
    public UserLoginsListItemDto[] UserLogins { get; set; } = [];
}
