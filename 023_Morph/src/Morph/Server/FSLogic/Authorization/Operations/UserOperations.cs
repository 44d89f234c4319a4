/*
 * Holds a single requirement set, a parameterless ElevateUserToWebAdminRequirement, for elevating
 * a user to web admin.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

/// <summary>
/// User-related authorization requirements
/// </summary>
public static class UserOperations
{
    public static readonly IAuthorizationRequirement[] ElevateToWebAdminRequirements =
       new IAuthorizationRequirement[]
          {
              new ElevateUserToWebAdminRequirement()
          };
}
