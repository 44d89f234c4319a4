using Morph.Server.FSLogic.Models;
using System.Threading.Tasks;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Rebuilds cache data of effective user permissions
/// </summary>
public interface IEffectivePermissionsReEvaluationService
{
    /// <summary>
    /// Rebuilds all user permissions
    /// </summary>
    Task RebuildAllAsync();
    /// <summary>
    /// Rebuilds all user permissions for all users that are assigned to a space
    /// </summary>
    /// <param name="spaceName"></param>
    Task RebuildSpaceAsync(string spaceName);
    /// <summary>
    /// Rebuilds permissions for all user groups that are members of a role that is assigned to the space
    /// </summary>
    /// <param name="spaceName"></param>
    /// <param name="roleId"></param>
    Task RebuildSpaceRoleMembersAsync(string spaceName, RoleId roleId);
    /// <summary>
    /// Rebuilds all user permissions for a single user
    /// </summary>
    /// <param name="userId"></param>
    Task RebuildUserAsync(UserId userId);
    /// <summary>
    /// Rebuilds all user permissions for a single space, limited to all users that are (indirectly) members of the group
    /// </summary>
    /// <param name="spaceName"></param>
    /// <param name="userGroupId"></param>
    Task RebuildSpaceUserGroupAsync(string spaceName, UserGroupId userGroupId);
}
