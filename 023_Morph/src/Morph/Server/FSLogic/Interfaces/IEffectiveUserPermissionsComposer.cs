using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using System.Threading.Tasks;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Implements evaluation of user permissions based on resolved permissions for user and user groups
/// </summary>
public interface IEffectiveUserPermissionsComposer
{
    /// <summary>
    /// Turns user roles per scope into effective permissions for each space, limited to the sign-in
    /// scopes given.
    /// </summary>
    Task<SpaceEffectivePermissions[]> ComposeEffectivePermissionsAsync(UserRolesPerScope userRolesPerScope, SignInScopes signInScopes);
}
