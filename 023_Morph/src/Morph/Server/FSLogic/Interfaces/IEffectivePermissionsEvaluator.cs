using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;
using System.Threading.Tasks;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Evaluates effective permissions of user (app-infraestructure layer)
/// Effective permissions are calculated as union of 
/// </summary>
public interface IEffectivePermissionsEvaluator
{

    /// <summary>
    /// Evaluates effective permissions (those are cached by the app)
    /// </summary>
    /// <param name="userIdentity"></param>
    /// <param name="userAccount"></param>
    /// <param name="signInScope"></param>
    Task<EffectivePermissions> EvaluateAsync(MorphUserIdentityBase userIdentity, UserAccountEntity userAccount, SignInScopes signInScope);

    /// <summary>
    /// Evaluates effective permissions based on given parameters, does not save results into cache
    /// </summary>
    /// <param name="userGroups"></param>
    /// <param name="serverWidePermissions"></param>
    /// <param name="idPType"></param>
    /// <param name="signInScope"></param>
    Task<EffectivePermissions> PreEvaluateAsync(UserGroupId[] userGroups, ServerWideUserPermission[] serverWidePermissions, IdPType idPType, SignInScopes signInScope);
}
