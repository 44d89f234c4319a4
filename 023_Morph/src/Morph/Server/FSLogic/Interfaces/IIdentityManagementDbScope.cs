using System;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// DB Scope over Identity management storage, responsible for users, user groups, user logins, roles, etc.
/// </summary>
public interface IIdentityManagementDbScope
    : IDisposable, IDbScope
{
    /// <summary>
    /// Exposes repository for users
    /// </summary>
    IUserAccountsRepository UsersRepository { get; }
    /// <summary>
    /// Exposes repository for integrated identities
    /// </summary>
    IUserIntIdentitiesRepository UserIntIdentitiesRepository { get; }
    /// <summary>
    /// Exposes repository for integrated password hsitory
    /// </summary>
    IUserIntPasswordHistoryRepository UserIntPasswordHistoryRepository { get; }
    /// <summary>
    /// Exposes repository for user logins
    /// </summary>
    IUserLoginsRepository UserLoginsRepository { get; }
    /// <summary>
    /// Exposes repository for user groups
    /// </summary>
    IUserGroupsRepository UserGroupsRepository { get; }
    /// <summary>
    /// Exposes repository for roles 
    /// </summary>
    IRolesRepository RolesRepository { get; }
    /// <summary>
    /// Exposes repository for user an user-group role assignments
    /// </summary>
    IRoleAssignmentsRepository RoleAssignmentsRepository { get; }

    /// <summary>
    /// Exposes repository for user sessions
    /// </summary>
    IUserSessionsRepository UserSessionsRepository { get; }
    /// <summary>
    /// Storage versions for the identity store, with the same contract as in the configurations
    /// scope.
    /// </summary>
    IConfigurationsStorageVersionsRepository StorageVersionsRepository { get; }
}
