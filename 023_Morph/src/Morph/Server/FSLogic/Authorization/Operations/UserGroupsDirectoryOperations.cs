/*
 * Supplies requirement sets for two user groups directory operations. Each is a one-element array
 * of UserGroupsDirectoryAuthorizationRequirement keyed by a UserGroupsDirectoryOperationName
 * value.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

/// <summary>
/// User groups directory related authorization requirements
/// </summary>
public static class UserGroupsDirectoryOperations
{
    /// <summary>
    /// Shares its field name with UsersDirectoryOperations.FindByIdPIdRequirements, so references
    /// must name this class to get the groups directory variant.
    /// </summary>
    public static readonly IAuthorizationRequirement[] FindByIdPIdRequirements =
       new IAuthorizationRequirement[]
          {
              new UserGroupsDirectoryAuthorizationRequirement(OperationNames.UserGroupsDirectoryOperationName.FindByIdPId)
          };

    public static readonly IAuthorizationRequirement[] RetrieveMetricsRequirements =
       new IAuthorizationRequirement[]
          {
              new UserGroupsDirectoryAuthorizationRequirement(OperationNames.UserGroupsDirectoryOperationName.RetrieveMetrics)
          };
}
