/*
 * Supplies requirement sets for five users directory operations. Each field wraps exactly one
 * UsersDirectoryAuthorizationRequirement, and only the UsersDirectoryOperationName value passed in
 * differs, so the operation name is what tells one check from another.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

/// <summary>
/// User directory related authorization requirements
/// </summary>
public static class UsersDirectoryOperations
{
    /// <summary>
    /// Because the array is static and shared, its element must not be replaced at runtime.
    /// </summary>
    public static readonly IAuthorizationRequirement[] SearchUsersRequirements =
       new IAuthorizationRequirement[]
          {
              new UsersDirectoryAuthorizationRequirement(OperationNames.UsersDirectoryOperationName.SearchUsers)
          };

    public static readonly IAuthorizationRequirement[] AutoSuggestRequirements =
       new IAuthorizationRequirement[]
          {
              new UsersDirectoryAuthorizationRequirement(OperationNames.UsersDirectoryOperationName.AutoSuggest)
          };

    public static readonly IAuthorizationRequirement[] QueryUsersDashboardRequirements =
       new IAuthorizationRequirement[]
          {
              new UsersDirectoryAuthorizationRequirement(OperationNames.UsersDirectoryOperationName.QueryUsersDashboard)
          };

    /// <summary>
    /// Same field name as in UserGroupsDirectoryOperations. The two differ by requirement type and
    /// operation name enum, so choose the class that matches the directory being queried.
    /// </summary>
    public static readonly IAuthorizationRequirement[] FindByIdPIdRequirements =
       new IAuthorizationRequirement[]
          {
              new UsersDirectoryAuthorizationRequirement(OperationNames.UsersDirectoryOperationName.FindByIdPId)
          };

    public static readonly IAuthorizationRequirement[] RetrieveMetricsRequirements =
       new IAuthorizationRequirement[]
          {
              new UsersDirectoryAuthorizationRequirement(OperationNames.UsersDirectoryOperationName.RetrieveMetrics)
          };
}
